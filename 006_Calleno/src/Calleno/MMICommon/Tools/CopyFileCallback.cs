/*
 * Signature of a copy-progress callback that receives both files and their byte counts and returns
 * a CopyFileCallbackAction.
 */
using System.IO;
using Calleno.MMICommon.Tools.DiskEnum;

namespace Calleno.MMICommon.Tools
{
    public delegate CopyFileCallbackAction CopyFileCallback(FileInfo source, FileInfo destination, long totalFileSize, long totalBytesTransferred);

}
