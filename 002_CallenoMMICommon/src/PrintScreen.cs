/*
 * Captures the primary screen into a 16-bit bitmap through GDI calls imported from coredll.dll,
 * assembles an in-memory BMP file from it and writes that out as a JPEG. The DoPrintScreen
 * overloads pick the target path, refuse to overwrite an existing file, and call SaveScreenToFile.
 * SaveScreenToFile gets the bytes from GetScreenBitmapArray, decodes them with
 * System.Drawing.Bitmap and saves them. Both public methods report failure as null instead of
 * throwing, and the class keeps no state between calls.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    public class PrintScreen
    {
        #region Platform Invoke Declarations

        /// <summary>
        /// Only the values of this struct are used and it is never marshaled: its three fields are
        /// written by hand at byte offsets 0, 2 and 10 of a 14-byte array, so its in-memory layout
        /// does not matter.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct BITMAPFILEHEADER
        {
            public UInt16 bfType;
            public UInt32 bfSize;
            public UInt32 bfOffBits;
        }

        /// <summary>
        /// With sequential layout these fields give Marshal.SizeOf 40 bytes (3×4 + 2×2 + 6×4), and
        /// the 54-byte pixel offset below depends on that. Changing a field type or adding a field
        /// shifts the pixel data away from where the file header says it is.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct BITMAPINFOHEADER
        {
            public Int32 biSize;
            public Int32 biWidth;
            public Int32 biHeight;
            public UInt16 biPlanes;
            public UInt16 biBitCount;
            public Int32 biCompression;
            public Int32 biSizeImage;
            public Int32 biXPelsPerMeter;
            public Int32 biYPelsPerMeter;
            public UInt32 biClrUsed;
            public UInt32 biClrImportant;
        }

        [DllImport("coredll.dll")]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("coredll.dll")]
        private static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        [DllImport("coredll.dll")]
        private static extern IntPtr LocalAlloc(UInt32 flags, Int32 cb);

        [DllImport("coredll.dll")]
        private static extern IntPtr LocalFree(IntPtr hMem);

        [DllImport("coredll.dll")]
        private static extern IntPtr CreateDIBSection(
                                        IntPtr hdc,
                                        IntPtr hdr,
                                        UInt32 iUsage,
                                        out IntPtr ppvBits,
                                        IntPtr hSection,
                                        UInt32 dwOffset);

        [DllImport("coredll.dll")]
        private static extern IntPtr SelectObject(IntPtr hdc, IntPtr hObj);

        [DllImport("coredll.dll")]
        private static extern void DeleteObject(IntPtr hObj);

        [DllImport("coredll.dll")]
        private static extern Int32 ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("coredll.dll")]
        private static extern void DeleteDC(IntPtr hDC);

        [DllImport("coredll.dll")]
        private static extern Int32 BitBlt(
                                        IntPtr hdcDest, Int32 nXDest,
                                        Int32 nYDest, Int32 nWidth,
                                        Int32 nHeight, IntPtr hdcSrc,
                                        Int32 nXSrc, Int32 nYSrc, UInt32 dwRop);

        [DllImport("coredll.dll")]
        private static extern bool StretchBlt(IntPtr hdcDest,
                                       Int32 nXDest, Int32 nYDest, Int32 nWidthDest,
                                       Int32 nHeightDest, IntPtr hdcSrc, Int32 nXSrc,
                                       Int32 nYSrc, Int32 nWidthSrc, Int32 nHeightSrc, UInt32 dwRop);

        /// <summary>
        /// BI_RGB marks the pixels as uncompressed, and DIB_RGB_COLORS tells CreateDIBSection that
        /// any color entries are RGB values rather than palette indices.
        /// </summary>
        private const Int32 BI_RGB = 0;
        private const UInt32 DIB_RGB_COLORS = 0;

        private const int PelsPerMeter = 2834;

        /// <summary>
        /// Returns 1 on success and -1 if capture, decoding or saving throws; DoPrintScreen treats
        /// any negative value as failure.
        /// </summary>
        private int SaveScreenToFile(string szfileName)
        {
            try
            {
                byte[] byteCapturedScreenBitmap = GetScreenBitmapArray();
                using (Stream Picture = new MemoryStream(byteCapturedScreenBitmap))
                {

                    System.Drawing.Bitmap bp = new System.Drawing.Bitmap(Picture);
                    // the native image writer takes the path with the system's separator
                    bp.Save(szfileName.Replace('\\', System.IO.Path.DirectorySeparatorChar), System.Drawing.Imaging.ImageFormat.Jpeg);
                    bp.Dispose();
                    Picture.Close();
                }
            }
            catch
            {
                return -1;
            }
            return 1;
        }

        private byte[] GetScreenBitmapArray()
        {
            IntPtr hdcScreen, hdcCompatible, hbmScreen, hbmOld, dibpBits;
            // GPTR asks LocalAlloc for fixed, zero-initialized memory, and SRCCOPY makes the blit
            // copy source pixels unchanged.
            const uint GPTR = 64;
            const int SRCCOPY = 13369376;
            BITMAPINFOHEADER bmpHeader, bmpInfo;

            System.Drawing.Rectangle temp = System.Windows.Forms.Screen.PrimaryScreen.Bounds;

            // GetDC with a null window handle gives a DC for the whole screen; the compatible
            // memory DC is where the DIB is selected so that it can receive the blit.
            hdcScreen = GetDC(IntPtr.Zero);
            hdcCompatible = CreateCompatibleDC(hdcScreen);


            bmpHeader = new BITMAPINFOHEADER();
            bmpHeader.biSize = Marshal.SizeOf(bmpHeader);
            bmpHeader.biWidth = temp.Width;
            temp = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            bmpHeader.biHeight = temp.Height;
            bmpHeader.biPlanes = 1;
            // 16 bits per pixel, and a positive height makes the DIB bottom-up, which is the row
            // order a BMP file stores.
            bmpHeader.biBitCount = 16;
            bmpHeader.biClrUsed = 0;
            bmpHeader.biClrImportant = 0;
            bmpHeader.biCompression = BI_RGB;
            // Example: an 800×480 screen gives 480 × 800 × 16 / 8 = 768000 bytes; the same count
            // sizes the pixel copy and the output array.
            int bitmapSize = bmpHeader.biHeight * bmpHeader.biWidth * bmpHeader.biBitCount / 8;
            bmpHeader.biSizeImage = bitmapSize;
            bmpHeader.biXPelsPerMeter = PelsPerMeter;
            bmpHeader.biYPelsPerMeter = PelsPerMeter;




            dibpBits = IntPtr.Zero;
            // Create DIB Section
            IntPtr unmanagedPointer = LocalAlloc(GPTR, bmpHeader.biSize);
            Marshal.StructureToPtr(bmpHeader, unmanagedPointer, false);
            // CreateDIBSection reads the header from the unmanaged buffer and sets dibpBits to the
            // DIB's own pixel memory, which Marshal.Copy later reads directly.
            hbmScreen = CreateDIBSection(IntPtr.Zero, unmanagedPointer, DIB_RGB_COLORS, out dibpBits, IntPtr.Zero, 0);

            // The header is read back from the same buffer, and this copy, not bmpHeader, is what
            // gets written into the file.
            bmpInfo = (BITMAPINFOHEADER)Marshal.PtrToStructure(unmanagedPointer, typeof(BITMAPINFOHEADER));


            hbmOld = SelectObject(hdcCompatible, hbmScreen);
            // Destination and source sizes both come from the primary screen bounds, so the
            // stretch is 1:1 and the whole screen lands in the DIB.
            StretchBlt(hdcCompatible, 0, 0, bmpHeader.biWidth, bmpHeader.biHeight, hdcScreen, 0, 0, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width, System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height, SRCCOPY);


            byte[] bmpData = new byte[bitmapSize];
            // This copy has to run after the blit and before the cleanup deletes the DIB, whose
            // memory dibpBits points into.
            Marshal.Copy(dibpBits, bmpData, 0, bitmapSize);


            BITMAPFILEHEADER fileHeader = new BITMAPFILEHEADER();
            // bfSize counts the whole file, e.g. 768000 + 54 = 768054; bfOffBits 54 is the 14-byte
            // file header plus the 40-byte info header.
            fileHeader.bfSize = (uint)(bitmapSize + 54);
            fileHeader.bfType = 19778;
            fileHeader.bfOffBits = 54;


            int length = 14;
            byte[] photoByte = new byte[length];


            // Offsets 0, 2 and 10 follow the BMP file header layout; bytes 6 to 9 keep the zeros
            // from array creation.
            System.BitConverter.GetBytes(fileHeader.bfType).CopyTo(photoByte, 0);
            System.BitConverter.GetBytes(fileHeader.bfSize).CopyTo(photoByte, 2);
            System.BitConverter.GetBytes(fileHeader.bfOffBits).CopyTo(photoByte, 10);

            byte[] returnPicData = new byte[bitmapSize + fileHeader.bfOffBits];

            photoByte.CopyTo(returnPicData, 0);
            // The array is reused to hold the raw bytes of the info header.
            photoByte = new byte[Marshal.SizeOf(bmpHeader)]; // new byte[40];


            IntPtr unmanagedPointer2 = LocalAlloc(GPTR, Marshal.SizeOf(bmpHeader));
            Marshal.StructureToPtr(bmpInfo, unmanagedPointer2, false);
            // The header is marshaled into temporary unmanaged memory and copied back, which is
            // how its raw bytes are obtained.
            Marshal.Copy(unmanagedPointer2, photoByte, 0, Marshal.SizeOf(bmpHeader)); // 40
            LocalFree(unmanagedPointer2);
            photoByte.CopyTo(returnPicData, length);
            // The pixels start at bfOffBits, right after the two headers, so the three parts sit
            // next to each other with no gap.
            bmpData.CopyTo(returnPicData, (int)fileHeader.bfOffBits);

            // cleanup

            DeleteObject(SelectObject(hdcCompatible, hbmOld));
            DeleteDC(hdcCompatible);
            ReleaseDC(IntPtr.Zero, hdcScreen);
            return returnPicData;
        }

        #endregion

        public PrintScreen()
        {
        }

        public String DoPrintScreen()
        {
            try
            {
                // The name has one-second resolution, so a second capture within the same second
                // finds the file already there and returns null.
                return DoPrintScreen(System.IO.Path.Combine(Paths.Dir.PtrScr, DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".jpg"));
            }
            catch { return null; }
        }


        /// <summary>
        /// Returns szFilename once the JPEG is written. Returns null if the file already exists (it
        /// is never overwritten), if the save reports failure, or if anything throws.
        /// </summary>
        public String DoPrintScreen(String szFilename)
        {
            try
            {
                string szDir = Disk.File.Path(szFilename);
                // The directory is prepared before the existence check and the save, so a target
                // folder that is not there yet does not make the save fail.
                Disk.Dir.CheckAndCreate(szDir);
                if (File.Exists(szFilename))
                    return null;
                int nRet = SaveScreenToFile(szFilename);
                if (nRet < 0)
                    return null;
                else
                    return szFilename;
            }
            catch { return null; }
        }
    }
}
