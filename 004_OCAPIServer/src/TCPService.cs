/*
 * Base for one accepted TCP connection, run on its own thread. Every message starts with a 12-byte
 * CTCPCMD_PacketStart holding payload length, command ID and a reserved value, followed by the
 * payload. Run loops through receive, ProcessPacket and SendResponse until a receive error or
 * exception, then closes the socket and raises RemoveServiceThread. ProcessPacket takes a function
 * ID from the payload's own header and calls the overridable DispatchPacketByFunctionID. Its
 * output is framed back with that ID and the request's reserved value. The work and send buffers
 * are reused for every packet, so one packet is handled at a time.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Runtime.InteropServices; 
using OpSig = OCAPIServer.OpcodeSignature;
using Opcode = OCAPIServer.OpcodeSignature.EOpcode;

namespace OCAPIServer
{
    public class TCPService : IService
    {
        public delegate void ServiceThreadStopHandler(TCPService tcpService);
        /// <summary>
        /// Raised once when Run finishes, so whoever took the service through
        /// ListenComponent.AddServiceThread can drop it.
        /// </summary>
        public static event ServiceThreadStopHandler RemoveServiceThread;

        /// <summary>
        /// Upper bound on a payload: a header Length above this is rejected before any payload is
        /// read.
        /// </summary>
        private const int MAX_BUFFER_SIZE = 2097152; // 2MB
        private const int HEADER_SIZE = 12;

        protected string m_ServiceName = "";
        /// <summary>
        /// Set by Shutdown, so the log lines drop the word "unexpected" when the socket is closed
        /// on purpose.
        /// </summary>
        protected bool m_bStoped;

        /// <summary>
        /// Reserved value of the last received header, which ProcessPacket echoes back in the
        /// reply.
        /// </summary>
        protected uint m_nWtfReserved = 0;

        /// <summary>
        /// Holds only the payload, starting at index 0, because the 12-byte framing header is read
        /// into m_HeaderBuf.
        /// </summary>
        protected byte[] m_WorkBuffer = new byte[MAX_BUFFER_SIZE];
        private byte[] m_SendBuffer = new byte[MAX_BUFFER_SIZE];
        private byte[] m_HeaderBuf = new byte[HEADER_SIZE];

        private int m_nPortNum;
        private int m_nTimeOut;

        private Socket m_WorkSocket;
        private IPEndPoint m_RemoteIPEndPoint;

        /// <summary>
        /// Number of valid bytes in m_SendBuffer, set by PreparePackets and consumed by
        /// SendResponse.
        /// </summary>
        private int m_nSendBufLength = 0;

        public TCPService(int nPortNum)
        {
            m_nPortNum = nPortNum;
        }

        public int Port
        {
            get { return m_nPortNum; }
            set { m_nPortNum = value; }
        }

        public int TimeOut
        {
            get { return m_nTimeOut; }
            set { m_nTimeOut = value; }
        }

        public virtual string ServiceName
        {
            get { return m_ServiceName; }
            set { m_ServiceName = value; }
        }

        public Socket WorkSocket
        {
            get { return m_WorkSocket; }
            set { m_WorkSocket = value; }
        }

        public IPEndPoint RemoteIPEndPoint
        {
            get { return m_RemoteIPEndPoint; }
            set { m_RemoteIPEndPoint = value; }
        }

        public byte[] WorkBuffer
        {
            get { return m_WorkBuffer; }
        }

        public virtual void Run()
        {
            TCPError errRcv = TCPError.S_OK;
            try
            {
                while (true)
                {
                    errRcv = ReceivePackets();
                    if (errRcv == TCPError.S_OK)
                    {
                        ProcessPacket();
                        SendResponse();
                    }
                    else
                    {
                        break;  //break while if the receive packet error
                    }
                }
            }
            catch (SocketException ex)
            {
                // The socket error code is cast to TCPError only so that it can be logged.
                errRcv = (TCPError)ex.ErrorCode;
                ServerLog.LogMsg(string.Format("> {0} - {1} Run SocketError {2} -> {3}", RemoteIPEndPoint.Address.ToString(), m_ServiceName,
                    m_bStoped == true ? "" : "unexpected", errRcv));
            }
            catch (Exception ex)
            {
                ServerLog.LogMsg(string.Format("> {0} - {1} Run Exception {2} -> message : {3}", RemoteIPEndPoint.Address.ToString(), m_ServiceName,
                    m_bStoped == true ? "" : "unexpected", ex.Message));
            }
            CloseSocket();
            ServiceThreadStopEventTrigger();
        }

        /// <summary>
        /// Closing the socket makes a Receive blocked in Run throw, so Run leaves its loop and
        /// raises RemoveServiceThread.
        /// </summary>
        public void Shutdown()
        {
            m_bStoped = true;
            CloseSocket();
        }

        /// <summary>
        /// The array is pinned while the struct is read from offset 0, so the struct must lie at
        /// the start of the array.
        /// </summary>
        public T ByteArrayToStructure<T>(byte[] ary) where T : struct
        {
            GCHandle handle = GCHandle.Alloc(ary, GCHandleType.Pinned);
            T structure = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            handle.Free();
            return structure;
        }

        /// <summary>
        /// retSize must not be smaller than the marshalled size of T, since StructureToPtr writes
        /// the whole struct into the block.
        /// </summary>
        public byte[] StructureToByteArray<T>(T structobj, int retSize) where T : struct
        {
            byte[] ByteArray = new byte[retSize];
            IntPtr ptr = Marshal.AllocHGlobal(retSize);
            Marshal.StructureToPtr(structobj, ptr, false);
            Marshal.Copy(ptr, ByteArray, 0, retSize);
            Marshal.FreeHGlobal(ptr);
            return ByteArray;
        }

        #region protected functions
        protected TCPError ReceivePackets()
        {
            int nContentLength = 0;
            TCPError retErr = RecvPacketStart(ref nContentLength);
            if (retErr != TCPError.S_OK) return retErr;

            // Reached only when the header was accepted, so nContentLength is between 1 and the
            // work buffer size.
            RecvPacketContent(nContentLength);
            return retErr;
        }

        protected virtual void ProcessPacket()
        {
            // This function ID comes from the payload's own header and is separate from the CmdID
            // in the framing header.
            CTCPFunctionCmdSend_Header sendHeader = ByteArrayToStructure<CTCPFunctionCmdSend_Header>(m_WorkBuffer);
            ushort nFuncID = sendHeader.uFuncID;
            byte[] outputData;
            uint nOutputDataLen = DispatchPacketByFunctionID(nFuncID, out outputData);
            PreparePackets(outputData, nOutputDataLen, nFuncID, m_nWtfReserved);
        }

        /// <summary>
        /// For an 8-byte output, Length is 8 and the buffer holds 12 header bytes plus 8 data
        /// bytes, so m_nSendBufLength is 20. When nDataLength is 0 only the header is sent. The
        /// copy uses Data.Length rather than nDataLength.
        /// </summary>
        protected void PreparePackets(byte[] Data, uint nDataLength, ushort nCommandID, uint nReserved)
        {
            int nSendBufferOffset = 0;

            //Start
            CTCPCMD_PacketStart StartPacket = new CTCPCMD_PacketStart();
            StartPacket.Length = nDataLength;
            StartPacket.CmdID = nCommandID;
            StartPacket.Reserved = nReserved;
            byte[] retAry = StructureToByteArray(StartPacket, HEADER_SIZE);
            System.Array.Copy(retAry, 0, m_SendBuffer, 0, HEADER_SIZE);
            nSendBufferOffset += HEADER_SIZE;

            if (nDataLength != 0)
            {
                System.Array.Copy(Data, 0, m_SendBuffer, nSendBufferOffset, Data.Length);
                nSendBufferOffset += Data.Length;
            }

            m_nSendBufLength = nSendBufferOffset;
        }

        protected void SendResponse()
        {
            int nSendBufferOffset = 0;

            // Send may accept fewer bytes than offered, so the loop continues from the new offset
            // until everything is written.
            while (nSendBufferOffset < m_nSendBufLength)
            {
                int nBytesSended = m_WorkSocket.Send(m_SendBuffer, nSendBufferOffset, m_nSendBufLength - nSendBufferOffset, SocketFlags.None);
                nSendBufferOffset += nBytesSended;
            }
        }

        protected virtual uint DispatchPacketByFunctionID(uint nFuncID, out byte[] output)
        {
            // By default there is no output and the length is zero, so PreparePackets frames a
            // reply that is only a header.
            int outputDataLen = 0;
            output = null;
            return (uint)outputDataLen;
        }

        protected void CloseSocket()
        {
            // Returns early when the socket is already closed (null) or no longer connected, so
            // repeated calls do nothing.
            if (m_WorkSocket == null) return;
            if (!m_WorkSocket.Connected) return;

            string sIP = RemoteIPEndPoint.Address.ToString();

            try
            {
                // Shutdown and Close each have their own handlers, so Close still runs when
                // Shutdown throws.
                m_WorkSocket.Shutdown(SocketShutdown.Both);
            }
            catch (SocketException ex)
            {
                ServerLog.LogMsg(string.Format("> {0} - {1} {2}shutdown exception errorCode: {3}",
                    sIP, m_ServiceName, m_bStoped == true ? "" : "unexpected ", ex.ErrorCode));
            }
            catch (Exception ex)
            {
                ServerLog.LogMsg(string.Format("> {0} - {1} {2}shutdown exception. Message: {3}",
                    sIP, m_ServiceName, m_bStoped == true ? "" : "unexpected ", ex.Message));
            }

            try
            {
                m_WorkSocket.Close();
            }
            catch (SocketException ex)
            {
                ServerLog.LogMsg(string.Format("> {0} - {1} {2}close exception errorCode: {3}",
                    sIP, m_ServiceName, m_bStoped == true ? "" : "unexpected ", ex.ErrorCode));
            }
            catch (Exception ex)
            {
                ServerLog.LogMsg(string.Format("> {0} - {1} {2}close exception. Message: {3}",
                    sIP, m_ServiceName, m_bStoped == true ? "" : "unexpected ", ex.Message));
            }

            // Setting the field to null marks the connection as closed for later calls.
            m_WorkSocket = null;

            ServerLog.LogMsg(string.Format("> {0} - {1} connection closed", sIP, m_ServiceName));
        }

        protected void ServiceThreadStopEventTrigger()
        {
            if (RemoveServiceThread != null)
            {
                RemoveServiceThread(this);
            }
        }
        #endregion

        #region private functions
        private TCPError RecvPacketStart(ref int nContentLength)
        {
            // The header is read with a single Receive. Fewer than 12 bytes, including the 0
            // returned when the peer closes, gives ReceiveLengthTooShort and ends the connection.
            int nHeaderReceiveLen = m_WorkSocket.Receive(m_HeaderBuf, 0, HEADER_SIZE, 0);
            if (nHeaderReceiveLen != HEADER_SIZE) return TCPError.ReceiveLengthTooShort;

            CTCPCMD_PacketStart header = ByteArrayToStructure<CTCPCMD_PacketStart>(m_HeaderBuf);
            nContentLength = (int)header.Length;
            m_nWtfReserved = header.Reserved;
            // Length is a uint cast to int, so values of 2^31 and above turn negative. Those,
            // zero, and anything above 2,097,152 (e.g. 3,000,000) all give UnKnownErr.
            if (nContentLength <= 0 || nContentLength > m_WorkBuffer.Length) return TCPError.UnKnownErr;

            return TCPError.S_OK;
        }

        private void RecvPacketContent(int nContentLength)
        {
            int nReceivedBufferOffset = 0;

            while (nReceivedBufferOffset < nContentLength)
            {
                int nBytesReceived = m_WorkSocket.Receive(m_WorkBuffer, nReceivedBufferOffset, nContentLength - nReceivedBufferOffset, SocketFlags.None);
                // Zero bytes in the middle of a payload means the peer closed the connection. It
                // is thrown as ConnectionReset so that Run's SocketException handler logs it.
                if (nBytesReceived == 0) throw new SocketException((int)SocketError.ConnectionReset);
                nReceivedBufferOffset += nBytesReceived;
            }
        }
        #endregion
    }
}
