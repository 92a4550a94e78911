/*
 * Request/response service that forwards each client packet to the native KrnlAPI. Run applies the
 * receive timeout and raises static start and stop events around the base receive, process and
 * send loop. It also logs anything that escapes. DispatchPacketByFunctionID reads the command
 * header at the start of the work buffer and passes the bytes after it as input. It supplies an
 * output buffer of the size the header asks for and reports that full size whatever KrnlAPI
 * returns.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Calleno.OpenCNC;

namespace OCAPIServer
{
    public class TCPDipoleService : TCPService
    {
        [DllImport("OCAPI.dll", EntryPoint = "#91", SetLastError = false, CharSet = CharSet.Auto, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
        private static unsafe extern int KrnlAPI(int dwCode, byte* pBufferIn, int dwSizeIn, byte* pBufferOut, int dwSizeOut);

        public static event EventHandler ServiceStartEvent;
        public static event EventHandler ServiceStopEvent;

        public TCPDipoleService(int nPortNum) : base(nPortNum)
        {
            m_ServiceName = "Dipole(5566)";
        }

        public override void Run()
        {
            try
            {
                if (TimeOut > 0)
                {
                    // A positive TimeOut becomes the receive timeout in milliseconds. A timed-out
                    // Receive throws a SocketException that base Run catches, which ends the
                    // connection.
                    WorkSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, TimeOut);
                }

                if (ServiceStartEvent != null)
                {
                    // The start event passes a null sender, while the stop event below passes
                    // this.
                    ServiceStartEvent(null, null);
                }
                base.Run();
                if (ServiceStopEvent != null)
                {
                    ServiceStopEvent(this, null);
                }
            }
            catch (Exception ex)
            {
                ServerLog.LogMsg(string.Format("> {0} - {1} {2}Run Exception -> {3}", RemoteIPEndPoint.Address.ToString(), m_ServiceName,
                    m_bStoped == true ? "" : "unexpected ", ex.Message));
            }
        }

        protected override unsafe uint DispatchPacketByFunctionID(uint nFuncID, out byte[] output)
        {
            CTCPFunctionCmdSend_Header header = ByteArrayToStructure<CTCPFunctionCmdSend_Header>(m_WorkBuffer);
            int nHeaderSize = Marshal.SizeOf(header);
            output = new byte[header.nOutputSize];
            fixed (byte* pIn = &m_WorkBuffer[nHeaderSize], pOut = output)
            {
                // The input size is clamped to what follows the header in the work buffer. For
                // example, a claimed 5,000,000 bytes becomes 2,097,152 minus the header size. The
                // output size comes from nOutputSize unchanged.
                KrnlAPI((int)nFuncID, pIn, Math.Min(header.nInputSize, m_WorkBuffer.Length - nHeaderSize), pOut, output.Length);
            }
            return (uint)output.Length;
        }
    }
}
