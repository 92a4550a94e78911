/*
 * Options and a progress-callback delegate for file copying: overwrite choices for files and
 * directories, the actions a callback can return, and copy flags.
 */
using System;
using System.IO;
using System.Security.Permissions;
namespace Calleno.MMICommon.Tools
{
    namespace DiskEnum
    {
        public enum EFileOP
        {
            OverWrite,
            NonOverWrite,
        }

        public enum EDirectoryOP
        {
            OverWrite,
            NonOverWrite,
        }

        public enum CopyFileCallbackAction
        {
            Continue,
            Cancel,
            Stop,
            Quiet,
        }

        /// <summary>
        /// Each value is a single bit, so values combine with |; All is 0x1 | 0x2 | 0x8 = 0xB, and
        /// None (0) means no option.
        /// </summary>
        [Flags]
        public enum CopyFileOptions
        {
            None = 0x0,
            FailIfDestinationExists = 0x1,
            Restartable = 0x2,
            AllowDecryptedDestination = 0x8,
            All = FailIfDestinationExists | Restartable | AllowDecryptedDestination,
        }

    }
    /// <summary>
    /// Receives both files, the total size and the bytes transferred so far, and returns one
    /// CopyFileCallbackAction.
    /// </summary>
    public delegate DiskEnum.CopyFileCallbackAction CopyFileCallback(FileInfo source, FileInfo destination, long totalFileSize, long totalBytesTransferred);
}
