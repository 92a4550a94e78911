using System;
using System.Runtime.InteropServices;

namespace System.MessagingCE
{
    /// <summary>
    /// One end of a named point-to-point message queue of CE: the reading or the writing end, as
    /// the constructor says. A Message travels as its MessageBytes, with IsAlert as the message
    /// flag. The queue stays usable while the other end comes and goes.
    /// </summary>
    public class P2PMessageQueue
    {
        #region Constant
        private const int MaxMessageLength = 4096;
        private const int MSGQUEUE_MSGALERT = 0x1;
        private const int MSGQUEUE_ALLOW_BROKEN = 0x2;

        private const int ERROR_INVALID_HANDLE = 6;
        private const int ERROR_OUTOFMEMORY = 14;
        private const int ERROR_INSUFFICIENT_BUFFER = 122;
        private const int ERROR_PIPE_NOT_CONNECTED = 233;
        private const int ERROR_TIMEOUT = 1460;
        #endregion

        #region Member
        private IntPtr m_hQueue;
        #endregion

        #region Constructor
        /// <summary>
        /// Opens the queue called name, creating it if no end is open yet. A failed open leaves no
        /// handle, and Send and Receive then report InvalidHandle.
        /// </summary>
        public P2PMessageQueue(bool forReading, string name)
        {
            MsgQueueOptions options = new MsgQueueOptions();
            options.dwSize = Marshal.SizeOf(typeof(MsgQueueOptions));
            options.dwFlags = MSGQUEUE_ALLOW_BROKEN;
            options.dwMaxMessages = 0;
            options.cbMaxMessage = MaxMessageLength;
            options.bReadAccess = forReading ? 1 : 0;
            m_hQueue = CreateMsgQueue(name, ref options);
        }
        #endregion

        #region Public Method
        /// <summary>
        /// Writes the message, waiting up to timeoutMs (-1 waits without end) while the queue is
        /// full.
        /// </summary>
        public ReadWriteResult Send(Message msg, int timeoutMs)
        {
            byte[] bytes = msg.MessageBytes;
            if (WriteMsgQueue(m_hQueue, bytes, bytes.Length, timeoutMs, msg.IsAlert ? MSGQUEUE_MSGALERT : 0))
                return ReadWriteResult.OK;
            return ToResult(Marshal.GetLastWin32Error());
        }

        /// <summary>
        /// Waits up to timeoutMs (-1 waits without end) for the next message and puts its bytes and
        /// alert flag into msg. Close from another thread ends the wait with InvalidHandle.
        /// </summary>
        public ReadWriteResult Receive(Message msg, int timeoutMs)
        {
            byte[] buffer = new byte[MaxMessageLength];
            int nRead;
            int flags;
            if (!ReadMsgQueue(m_hQueue, buffer, buffer.Length, out nRead, timeoutMs, out flags))
                return ToResult(Marshal.GetLastWin32Error());

            byte[] bytes = new byte[nRead];
            Buffer.BlockCopy(buffer, 0, bytes, 0, nRead);
            msg.MessageBytes = bytes;
            msg.IsAlert = (flags & MSGQUEUE_MSGALERT) != 0;
            return ReadWriteResult.OK;
        }

        public void Close()
        {
            if (m_hQueue != IntPtr.Zero)
            {
                CloseMsgQueue(m_hQueue);
                m_hQueue = IntPtr.Zero;
            }
        }
        #endregion

        #region Private Method
        private static ReadWriteResult ToResult(int error)
        {
            switch (error)
            {
                case ERROR_TIMEOUT:
                    return ReadWriteResult.Timeout;
                case ERROR_PIPE_NOT_CONNECTED:
                    return ReadWriteResult.Disconnected;
                case ERROR_INSUFFICIENT_BUFFER:
                    return ReadWriteResult.BufferFail;
                case ERROR_OUTOFMEMORY:
                    return ReadWriteResult.OutOfMemory;
                default:
                    return ReadWriteResult.InvalidHandle;
            }
        }
        #endregion

        #region P/Invoke
        [StructLayout(LayoutKind.Sequential)]
        private struct MsgQueueOptions
        {
            public int dwSize;
            public int dwFlags;
            public int dwMaxMessages;
            public int cbMaxMessage;
            public int bReadAccess;
        }

        [DllImport("coredll.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateMsgQueue(string lpszName, ref MsgQueueOptions lpOptions);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool ReadMsgQueue(IntPtr hMsgQ, byte[] lpBuffer, int cbBufferSize,
            out int lpNumberOfBytesRead, int dwTimeout, out int pdwFlags);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool WriteMsgQueue(IntPtr hMsgQ, byte[] lpBuffer, int cbDataSize,
            int dwTimeout, int dwFlags);

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern bool CloseMsgQueue(IntPtr hMsgQ);
        #endregion
    }
}
