/*
 * Turns a cumulative copy-progress callback into per-call increments. CallbackHandler takes the
 * same parameters as the Routine delegate and passes the source, the destination, the total size
 * and the bytes copied since the previous call to the stored CopyFileCallback.
 */
using System;
using System.IO;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.Tools
{
	/// <summary>
	/// Summary description for CopyProgress.
	/// </summary>
	public class CopyProgress
	{
		public delegate int
            Routine(long totalFileSize, long totalBytesTransferred, long streamSize, long streamBytesTransferred, int streamNumber, int callbackReason, IntPtr sourceFile, IntPtr destinationFile, IntPtr data);

        private FileInfo m_source;
        private FileInfo m_destination;
        private CopyFileCallback m_callback;
        /// <summary>
        /// Running total from the previous call, starting at 0. For example, totals of 100 and then
        /// 250 give increments of 100 and 150, so one instance serves one copy.
        /// </summary>
        private long m_ByteTransferRecord;

		public CopyProgress(FileInfo source,
			FileInfo destination,
			CopyFileCallback callback)
		{
			m_source = source;
			m_destination = destination;
			m_callback = callback;
        }

        public int CallbackHandler ( long totalFileSize, long totalBytesTransferred, 
            long streamSize,long streamBytesTransferred, int streamNumber, int callbackReason, 
            IntPtr sourceFile, IntPtr destinationFile, IntPtr data)
        {
            long nByteTranfer = totalBytesTransferred - m_ByteTransferRecord;
            m_ByteTransferRecord = totalBytesTransferred;
            return (int)m_callback(m_source, m_destination, totalFileSize, nByteTranfer);
        }

    }
}
