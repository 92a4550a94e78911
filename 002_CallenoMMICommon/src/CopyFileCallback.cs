/*
 * Defines the per-file copy progress callback, whose return value steers the copy.
 */
using System.IO;

namespace Calleno.MMICommon
{
    public delegate CopyFileCallbackAction CopyFileCallback(
        FileInfo source,
        FileInfo destination,
        long totalFileSize,
        long totalBytesTransferred);
}
