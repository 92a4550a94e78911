/*
 * Holds a message payload with a one-byte progress value and an alert flag, and keeps two views of
 * the data: the raw content and a framed copy that starts with the progress byte followed by the
 * content. The full constructor builds the framed copy from the content. The MessageBytes setter
 * works the other way, splitting a framed array back into progress byte and content.
 */
using System;

namespace System.MessagingCE
{
    public class Message
    {
        private byte[] m_Bytes;
        private byte[] m_MsgContentBytes;
        private byte m_ProgValBytes;
        private bool m_bAlert;

        public Message()
            : this(null)
        { }

        public Message(byte[] bytes)
            : this(bytes, false)
        { }

        public Message(byte[] bytes, bool isAlert)
            : this(-1, bytes, isAlert)
        { }

        public Message(int nPersent, byte[] bytes, bool isAlert)
        {
            this.m_MsgContentBytes = bytes;
            // The int is cut down to a byte, so the default -1 from the shorter constructors is
            // stored as 255, while 50 stays 50.
            this.m_ProgValBytes = (byte)nPersent;

            int nLength;
            // With null content both arrays stay null, and the progress value is kept only in its
            // field.
            if (bytes == null)
            {
                nLength = 0;
                this.m_Bytes = null;
            }
            else
            {
                nLength = bytes.Length;
                // Framed layout: one progress byte, then the content, so 3 content bytes give a
                // 4-byte array.
                m_Bytes = new byte[nLength + 1];
                Buffer.BlockCopy(this.m_MsgContentBytes, 0, this.m_Bytes, 1, nLength);
                this.m_Bytes[0] = this.m_ProgValBytes;
            }
            this.m_bAlert = isAlert;
        }

        public bool IsAlert
        {
            get { return m_bAlert; }
            set { m_bAlert = value; }
        }

        public virtual byte[] MessageBytes
        {
            get { return this.m_Bytes; }
            set
            {
                this.m_Bytes = value;
                // The setter needs at least one byte; a null or empty array fails here.
                this.m_ProgValBytes = m_Bytes[0];
                int nLength = this.m_Bytes.Length - 1;
                this.m_MsgContentBytes = new byte[nLength];
                Buffer.BlockCopy(this.m_Bytes, 1, this.m_MsgContentBytes, 0, nLength);
            }
        }

        public byte[] MsgContent
        {
            get { return this.m_MsgContentBytes; }
        }

        public int ProgressVal
        {
            get { return this.m_ProgValBytes; }
        }
    }
}
