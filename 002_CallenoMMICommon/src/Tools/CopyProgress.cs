/*
 * Binds a source and destination file to a CopyFileCallback so it can serve as a progress routine
 * with the nine-argument Routine signature. CallbackHandler passes the two files plus the total
 * file size and total bytes transferred to the callback and returns the callback's result as an
 * int. The stream-level values, the callback reason and the three pointers are ignored.
 */
using System;

using Calleno.OpenCNC;

namespace Calleno.MMICommon.Tools
{
    public class CopyProgress
    {
        #region Constructors
        public CopyProgress(
                System.IO.FileInfo source,
                System.IO.FileInfo destination,
                CopyFileCallback callback)
        {
            this.m_source = source;
            this.m_destination = destination;
            this.m_callback = callback;
        }
        #endregion Constructors

        #region Callback Handler
        /// <summary>
        /// http://msdn.microsoft.com/library/default.asp?url=
        /// /library/en-us/fileio/fs/copyfileex.asp
        /// </summary>
        public delegate int Routine(
            long totalFileSize,
            long totalBytesTransferred,
            long streamSize,
            long streamBytesTransferred,
            int streamNumber,
            int callbackReason,
            IntPtr sourceFile,
            IntPtr destinationFile,
            IntPtr data);

        public int CallbackHandler(
            long totalFileSize,
            long totalBytesTransferred,
            long streamSize,
            long streamBytesTransferred,
            int streamNumber,
            int callbackReason,
            IntPtr sourceFile,
            IntPtr destinationFile,
            IntPtr data)
        {
            // Example: for a 10 MB file with 4 MB copied so far, the callback receives the two
            // FileInfo objects, 10 MB and 4 MB, whatever stream is being copied.
            return (int)this.m_callback(
                this.m_source,
                this.m_destination,
                totalFileSize,
                totalBytesTransferred);
        }
        #endregion Callback Handler

        #region Data
        private System.IO.FileInfo m_source;
        private System.IO.FileInfo m_destination;
        private CopyFileCallback m_callback;
        #endregion Data
    }
}
