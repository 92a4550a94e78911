/*
 * Packs a progress value and a byte payload into one buffer for the message queue, with byte 0
 * holding the value and the rest holding the content. The constructors build that buffer from its
 * parts, and setting MessageBytes splits a received buffer back into ProgressVal and MsgContent.
 */
using System;
using OpenNETCF.Win32;

namespace System.MessagingCE
{
	/// <summary>
	/// Represents a WM Datagram.  This class acts in tandem with P2PMessageQueue as a pair.
	/// </summary>
	public class Message
	{
		/// <summary>
		/// Full buffer: one progress byte followed by the content; null when built without content.
		/// </summary>
		private byte[] m_Bytes = null;
        private byte[] m_MsgContentBytes = null;
        private byte m_ProgValBytes = new Byte();
		private bool m_bAlert = false;
        #region --- Constructor ---
		public Message()
			: this( null, false )
		{
		}


        public Message(byte[] bytes)
            : this(bytes, false)
		{
		}


        public Message(byte[] bytes, bool isAlert)
            : this(-1, bytes, isAlert)
		{
		}


        /// <summary>
        /// The percent is cast to a byte, so -1 becomes 255 and larger values wrap. The content
        /// array is kept as given and copied in after the progress byte, e.g. 50 with two content
        /// bytes gives three bytes starting with 50.
        /// </summary>
        public Message(int nPersent, byte[] bytes, bool isAlert)
		{
            this.m_MsgContentBytes = bytes;
            this.m_ProgValBytes = (byte)nPersent;

            int nLen;
            if (bytes == null)
            {
                nLen = 0;
                m_Bytes = null;
            }
            else
            {
                nLen = bytes.Length;
                m_Bytes = new byte[nLen + 1];
                Buffer.BlockCopy(m_MsgContentBytes, 0, m_Bytes, 1, nLen);
                m_Bytes[0] = m_ProgValBytes;
            }
			
			this.m_bAlert = isAlert;
		}
        #endregion
        #region --- Property ---
        /// <summary>
        /// Gets or sets whether this message should put up a message box on the remote box
        /// </summary>
		public bool IsAlert
		{
			get { return m_bAlert; }
			set { m_bAlert = value; }
		}

		public virtual byte[] MessageBytes
		{
			get { return m_Bytes; }
			// Needs at least one byte. Byte 0 becomes the progress value and a new array receives
			// the rest, so a one-byte buffer gives empty content.
			set
			{
                m_Bytes = value;
                this.m_ProgValBytes = m_Bytes[0];
                int nLen = m_Bytes.Length - 1;
                m_MsgContentBytes = new byte[nLen];
                Buffer.BlockCopy( m_Bytes, 1
                                        , m_MsgContentBytes, 0
                                        , nLen);
			}
        }

        /// <summary>
        /// 傳出的訊息內容
        /// </summary>
        public byte[] MsgContent
        {
            get { return m_MsgContentBytes; }
        }

        /// <summary>
        /// 傳出的訊息內容的進度值
        /// </summary>
        public int ProgressVal
        {
            get { return m_ProgValBytes; }
        }
        #endregion
	}
}
