// Stand-in: the kernel's huge-program export. The stand-in keeps no edits of a huge program, so Export
// writes the program as it stands to the destination, reporting progress; 0 on success, 1 on failure.
using System;
using System.IO;

namespace Calleno.OpenCNC
{
    public static class HugeFile
    {
        public delegate void ProgressFn(Int64 nFileSize, Int64 nBytesTransferred);

        public static event ProgressFn ProgressEvent;

        public static int Export(string szSrc, string szDst)
        {
            try
            {
                string szFrom = Cnc.LocalPath(szSrc);
                string szTo = Cnc.LocalPath(szDst);
                if (string.Equals(Path.GetFullPath(szFrom), Path.GetFullPath(szTo), StringComparison.OrdinalIgnoreCase)) return 0;
                using (FileStream src = new FileStream(szFrom, FileMode.Open, FileAccess.Read))
                using (FileStream dst = new FileStream(szTo, FileMode.Create, FileAccess.Write))
                {
                    byte[] buffer = new byte[65536];
                    long nDone = 0;
                    int nRead;
                    while ((nRead = src.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        dst.Write(buffer, 0, nRead);
                        nDone += nRead;
                        ProgressFn handler = ProgressEvent;
                        if (handler != null) handler(src.Length, nDone);
                    }
                }
                return 0;
            }
            catch (Exception)
            {
                return 1;
            }
        }
    }
}
