/*
 * Classifies and checks CNC part-program (NC) files for the operator interface. Files of 1,000,000
 * bytes or more count as huge. A huge file may have a companion file with the same name and an HMF
 * extension. That companion is accepted only when its first line matches the huge file's current
 * time-and-size signature. The axis-group checks and GetAxisGroupStartLineNo share one static text
 * control, so Initial must run first, and each load replaces the text the previous call left
 * there. MergeHugeNc exports a huge file through HugeFile and forwards progress to the caller's
 * callback.
 */
using System;
using Calleno.OpenCNC;
using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon.WinApiStruct;

namespace Calleno.MMICommon.Tools
{
    public class NcFile
    {
        /// <summary>
        /// The threshold is inclusive. A 1,000,000-byte file is huge, and a 999,999-byte file is
        /// not.
        /// </summary>
        private const int SIZE_HugeFile = 1000000;  // 1MB

        /// <summary>
        /// One shared panel and text control serve every static method here. Each LoadFile call
        /// overwrites the text and StartLine that any earlier call left in the control.
        /// </summary>
        private static Panel NcFilePanel = new Panel();
        private static OpenCNC.Forms.OCText NcFileOCText = new OpenCNC.Forms.OCText();

        /// <summary>
        /// Parents the shared text control to the panel and sets it to browser mode. Call this
        /// before any method that loads a file into NcFileOCText.
        /// </summary>
        public static void Initial()
        {
            NcFilePanel.Controls.Add(NcFileOCText);
            NcFileOCText.OpMode = OpenCNC.Forms.OCText.EOpMode.Broswer;
        }

        /// <summary>
        /// A path that does not exist gives false rather than an exception, so callers can test
        /// paths that may be missing.
        /// </summary>
        public static bool isHugeFile(string szFilename)
        {
            if (!File.Exists(szFilename))
                return false;

            FileInfo file = new FileInfo(szFilename);

            return isHugeFile(file);
        }

        public static bool isHugeFile(FileInfo fFile)
        {
            if (fFile.Exists && fFile.Length >= SIZE_HugeFile)
                return true;

            return false;
        }

        /// <summary>
        /// Adapts HugeFile's progress signature of file size and bytes transferred to
        /// CopyFileCallback. It does this by capturing the source and destination paths and turning
        /// them into FileInfo objects on each progress report.
        /// </summary>
        private class MergeProgressData
        {
            private string _szSrc;
            private string _szDst;
            private CopyFileCallback _callback;

            public MergeProgressData(string szSrc, string szDst, CopyFileCallback callback)
            {
                _szSrc = szSrc;
                _szDst = szDst;
                _callback = callback;
            }

            public void CallbackHandler(Int64 nFileSize, Int64 nBytesTransferred)
            {
                _callback(new FileInfo(_szSrc), new FileInfo(_szDst), nFileSize, nBytesTransferred);
            }
        }

        /// <summary>
        /// Path.ChangeExtension swaps only the extension, so "O1000.NC" becomes "O1000.HMF". The
        /// HMF path is returned only if its first line matches the NC file's signature. Otherwise
        /// the result is null.
        /// </summary>
        public static string GetCorrespondingHMF(string szHugeFilePath)
        {
            string szHMF = Path.ChangeExtension(szHugeFilePath, "HMF");
            
            if (IsHugeFileConnected(szHMF, szHugeFilePath))
                return szHMF;

            return null;
        }

        /// <summary>
        /// Returns false and deletes nothing when the NC file has no matching HMF, including when
        /// the HMF is stale. Returns true once the matched HMF has been handed to CheckAndRemove.
        /// </summary>
        public static bool DeleteHMF(string szNcFile)
        {
            string szHmfFile = GetCorrespondingHMF(szNcFile);

            if (null == szHmfFile)
                return false;

            Disk.File.CheckAndRemove(szHmfFile);
            return true;
        }

        /// <summary>
        /// A missing file yields default(DateTime). For a huge file with a matching HMF, the HMF's
        /// write time is returned instead of the NC file's own time.
        /// </summary>
        public static DateTime LastWriteTime(string szNcFile)
        {
            if (!File.Exists(szNcFile))
                return new DateTime();

            FileInfo file = new FileInfo(szNcFile);

            if (isHugeFile(file))
            {
                string szHmf = GetCorrespondingHMF(szNcFile);
                if (null != szHmf)
                {
                    file = new FileInfo(szHmf);
                }
            }

            return file.LastWriteTime;
        }

        /// <summary>
        /// Valid and NC_File are aliases with the same value as Normal, so all three compare equal.
        /// </summary>
        public enum EFileStatus
        {
            Normal,
            NotFound,
            NameLengthExceed,
            IsBinary,
            Valid = Normal,
            NC_File = Normal,
        }

        /// <summary>
        /// The checks run in a fixed order: name length, then existence in the NC folder, then
        /// binary content. The first failure shows its message box and returns, so at most one
        /// message appears per call.
        /// </summary>
        public static EFileStatus CheckNCFileValid(string szFileName)
        {
            // Check if file name legal
            szFileName = szFileName.Trim();
            int EncodingNum = 0;
            char[] strFolderChars = szFileName.ToCharArray();
            for (int i = 0; i < strFolderChars.Length; i++)
            {
                if (strFolderChars[i] > 256)
                    EncodingNum++;
            }
            // Characters above code 256 count twice. For example, a 26-character name with 6 such
            // characters scores 26 + 6 = 32, which is over 31 and is rejected. A 31-character
            // all-ASCII name scores 31 and passes.
            if (strFolderChars.Length + EncodingNum > 31)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AssignMain::NCNameLimit"));
                return EFileStatus.NameLengthExceed;
            }

            if (false == File.Exists(Paths.CncDir.NC + "\\" + szFileName))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Msg_FileNotFound"));
                return EFileStatus.NotFound;
            }
            if (isBinaryFile(Paths.CncDir.NC + "\\" + szFileName))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AssignMain::IsBinaryFile"));
                return EFileStatus.IsBinary;
            }

            return EFileStatus.Normal;
        }

        /// <summary>
        /// Looks only at the first 1024 characters as decoded by StreamReader. Any NUL character
        /// among them marks the file as binary. An empty file reads 0 characters and is treated as
        /// text.
        /// </summary>
        static private bool isBinaryFile(String szFilename)
        {
            char[] buffer = new char[1024];

            StreamReader NCfile = new StreamReader(szFilename);

            /// Read max 1024 character from NC file.
            int read = NCfile.Read(buffer, 0, 1024);

            for (int i = 0; i < read; i++)
            {
                if (buffer[i] == (char)0x00)
                {
                    NCfile.Close();
                    return true;
                }
            }
            NCfile.Close();

            return false;
        }

        /// <summary>
        /// If either file is missing the answer is false. Otherwise only the HMF's first line is
        /// compared, through Str.Equ, with the NC file's current signature. Any later write or size
        /// change to the NC file therefore breaks the link.
        /// </summary>
        static private bool IsHugeFileConnected(string szHMFFilePath, string szHugeFilePath)
        {
            if (!File.Exists(szHMFFilePath) || !File.Exists(szHugeFilePath))
                return false;
            using (StreamReader sr = File.OpenText(szHMFFilePath))
            {
                string szFileListed = sr.ReadLine();
                sr.Close();
                // If LW and Sizes are the same, we treat it as a legal huge file
                if (Str.Equ(szFileListed, GetFileSignature(szHugeFilePath)))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Concatenates four hex fields with no padding or separators: last-write high, last-write
        /// low, size high and size low. For example, the values 1d5, abc, 0 and f4240 give
        /// "1d5abc0f4240".
        /// </summary>
        static private string GetFileSignature(string szFilePath)
        {

            WIN32_FIND_DATA FindNetFileInfo;
            FindNetFileInfo = new WIN32_FIND_DATA();
            string FileInfo;
            IntPtr intptr = System.IntPtr.Zero;
            intptr = WinApi.FindFirstFile(szFilePath, ref FindNetFileInfo);

            if (intptr != (IntPtr)(-1))
            {
                FileInfo = string.Format("{0:x}{1:x}{2:x}{3:x}",
                    FindNetFileInfo.ftLastWriteTime.dwHighDateTime,
                    FindNetFileInfo.ftLastWriteTime.dwLowDateTime,
                    FindNetFileInfo.nFileSizeHigh,
                    FindNetFileInfo.nFileSizeLow);

                WinApi.FindClose(intptr);
            }
            else
            {
                // When FindFirstFile returns -1 (no match), this placeholder is returned. It is
                // not made of hex digits, so it cannot equal a real signature.
                FileInfo = "\0";
            }

            return FileInfo;

        }

        /// <summary>
        /// Huge files get the cheaper header-only check. All other files have every "$" line
        /// checked.
        /// </summary>
        static public bool isFitAxesGpNumber(String szFilePath)
        {
            if (isHugeFile(szFilePath))
                return isFitAxesGpNumberByFastCheck(szFilePath);

            return isFitAxesGpNumberByCompleteCheck(szFilePath);
        }

        static private bool isFitAxesGpNumberByFastCheck(String szFilePath)
        {
             /// MODE Group 1 this block should not exist.
            /// Other MODE Group this block should have MODE Group number $N following.

            try
            {
                NcFileOCText.LoadFile(szFilePath, "BOF", "EOF");
            }
            catch
            {
                return false;
            }

            /// Check The 1 to 5 lines, if these lines are not blank lines or COMMENT, 
            ///  check whether these lines are axes group number.
            string szAxesGroupNum = "";
            int iCheckCount = 0;

            // Blank lines and lines starting with "//" are skipped without counting. The scan
            // stops at the first line starting with "$" or after 5 other lines. A "$" that appears
            // later in the file is not seen.
            for (int i = 0; i < NcFileOCText.LineCount; i++)
		    {                
			    if ( iCheckCount >= 5) break;

                String szLine = NcFileOCText.LineText[i].Trim();

				if (szLine.StartsWith("//") || szLine.Length == 0) continue;

				if (szLine.StartsWith("$")) {szAxesGroupNum = szLine; break;}

				iCheckCount++;
		    }


            // With one mode group, any "$" header found is rejected. With several, the header must
            // start with "$1". If no header was found, the empty string fails this test.
            if (Calleno.OpenCNC.Cnc.OptionProtect.getModeGroupCoordNumber() == 1)
            {
                if (szAxesGroupNum.Length > 0) return false;
            }
            else
            {
                if (!szAxesGroupNum.StartsWith("$1")) return false;
            }

            return true;
        }

        /// <summary>
        /// Searches the whole loaded text for "$", but only lines whose trimmed text starts with
        /// "$" count as group headers. A "$" in the middle of a line is ignored.
        /// </summary>
        static private bool isFitAxesGpNumberByCompleteCheck(String szFilePath)
        {
            /// MODE Group 1 this block should not exist.
            /// Other MODE Group this block should have MODE Group number $N following.
            
            try
            {
                NcFileOCText.LoadFile(szFilePath, "BOF", "EOF");
            }
            catch
            {
                return false;
            }

            int iAxesCoordAmount = OpenCNC.Cnc.OptionProtect.getModeGroupCoordNumber();
          
			int offset = NcFileOCText.Find("$", 0, int.MaxValue);

            if (iAxesCoordAmount == 1)
            {
                while (offset >= 0)
                {
                    /// Check whether all lines containing $ are meeting the firat find limitation
                    int nLineOffset = offset / 256;
                    string szLine = NcFileOCText.LineText[nLineOffset].Trim();

                    if (szLine.StartsWith("$")) return false;

                    offset = NcFileOCText.Find("$", (nLineOffset + 1) * 256, int.MaxValue);
                }
            }/// _if (iAxesCoordAmount == 1)
            else
            {
                // Headers must appear as $1, $2, … in order. With 2 groups, "$1" then "$2" passes.
                // "$2" first fails, and a third header fails because iAxisGpNum exceeds 2.
                int iAxisGpNum = 0;
                string szAxisGp = ("$" + (iAxisGpNum + 1).ToString());

				int nLineOffset = offset / 256;
				string szLine;

                while (offset >= 0)
                {
					nLineOffset = offset / 256;
					szLine = NcFileOCText.LineText[nLineOffset].Trim();

                    if (szLine.StartsWith("$"))
                    {
                        /// Find "$" is not in order.
                        if (!szLine.StartsWith(szAxisGp)) return false;

                        iAxisGpNum++;
                        if (iAxisGpNum > iAxesCoordAmount) return false;

                        szAxisGp = ("$" + (iAxisGpNum + 1).ToString());
                    }

                    offset = NcFileOCText.Find("$", ((nLineOffset + 1) * 256), int.MaxValue);
                }

                // Having fewer headers than configured groups also fails. For example, only "$1"
                // with 2 groups is rejected.
                if (iAxisGpNum != iAxesCoordAmount)
                    return false;
            }/// Else (iAxesCoordAmount == 1)

            return true;
        }

        /// <summary>
        /// Loads the file from the given mark to "EOF" and reports the control's StartLine. Returns
        /// 0 when loading throws.
        /// </summary>
        static public int GetAxisGroupStartLineNo(String szFilePath, string szAxisGroupMark)
        {
            try
            {
                NcFileOCText.LoadFile(szFilePath, szAxisGroupMark, "EOF");
            }
            catch
            {
                return 0;
            }

            int startLine = NcFileOCText.StartLine;

            return startLine;
        }

        /// <summary>
        /// Returns false without exporting when the source is missing. The destination folder is
        /// created first. A non-zero result from HugeFile.Export shows a message naming the
        /// destination and returns false.
        /// </summary>
        static public bool MergeHugeNc(string szSrc, string szDst, CopyFileCallback callback)
        {
            bool bSuccess = true;

            if (!File.Exists(szSrc))
                return false;

            String DstFolder = Disk.File.Path(szDst);
            Calleno.MMICommon.Tools.Disk.Dir.CheckAndCreate(DstFolder);

            HugeFile.ProgressFn fn = null;

            if (callback != null)
                fn = new HugeFile.ProgressFn(new MergeProgressData(szSrc, szDst, callback).CallbackHandler);

            // The handler stays attached to the static ProgressEvent only for the duration of
            // Export. This limits progress reports to this merge. When callback is null, fn is
            // null and both event statements do nothing.
            HugeFile.ProgressEvent += fn;
            if (HugeFile.Export(szSrc, szDst) != 0)
            {
                bSuccess = false;
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::LstCopyFail") + szDst);
            }
            HugeFile.ProgressEvent -= fn;

            return bSuccess;
        }
    }
}
