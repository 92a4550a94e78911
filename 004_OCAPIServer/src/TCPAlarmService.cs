/*
 * Forwards alarm events from the native OCAPI library to one TCP client. Run registers
 * OnAlarmHappened with NcAdvise, then receives packets until ReceivePackets reports an error or
 * throws. Each alarm callback builds an event packet and sends it over the shared socket. On exit,
 * Run unregisters the callback with the stored cookie, closes the socket and signals that the
 * service thread has stopped.
 */
using System;
using Calleno.OpenCNC;
using System.Runtime.InteropServices;
using System.Net.Sockets;

namespace OCAPIServer
{
    public class TCPAlarmService : TCPService
    {
        [DllImport("OCAPI.dll", EntryPoint = "#39", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
        private static extern int NcAdvise(RawCncEventHandler lpfnListener, IntPtr objLink, ref int lpdwCookie);
        [DllImport("OCAPI.dll", EntryPoint = "#40", SetLastError = false, CharSet = CharSet.Ansi, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
        private static extern int NcUnadvise(int dwCookie);

        private int m_nHandle;
        /// <summary>
        /// Keeping the delegate in a field keeps it reachable for the garbage collector while
        /// native code holds a pointer to it.
        /// </summary>
        private RawCncEventHandler m_CncEventHadler;

        public TCPAlarmService(int nPortNum) : base(nPortNum)
        {
            m_CncEventHadler = new RawCncEventHandler(OnAlarmHappened);
            m_ServiceName = "Alarm(5568)";
        }

        public override void Run()
        {
            // NcAdvise writes the registration cookie into m_nHandle, and NcUnadvise later uses it
            // to unregister.
            NcAdvise(m_CncEventHadler, IntPtr.Zero, ref m_nHandle);

            // If an exception ends the loop, errRcv keeps its last value, so the log below can
            // report S_OK.
            TCPError errRcv = TCPError.S_OK;
            try
            {
                while ((errRcv = ReceivePackets()) == TCPError.S_OK);
            }
            catch (SocketException ex)
            {
                ServerLog.LogMsg(string.Format("> {0} - {1} {2}Run SocketEeception, ErrorCode:{3}",
                    RemoteIPEndPoint.Address.ToString(), m_ServiceName, m_bStoped == true ? "" : "unexpected ", ex.ErrorCode));
            }
            catch (Exception ex)
            {
                ServerLog.LogMsg(string.Format("> {0} - {1} {2}Run Exception, Message:{3}",
                    RemoteIPEndPoint.Address.ToString(), m_ServiceName, m_bStoped == true ? "" : "unexpected ", ex.Message));
            }
            // This log runs after both a normal loop exit and a caught exception.
            ServerLog.LogMsg(string.Format("> {0} - {1} {2}SocketError, TCPError:{3}",
                RemoteIPEndPoint.Address.ToString(), m_ServiceName, m_bStoped == true ? "" : "unexpected ", errRcv));
            NcUnadvise(m_nHandle);
            CloseSocket();
            ServiceThreadStopEventTrigger();
        }

        private void PrepareAlarmPacket(int nEventID, int nParam)
        {
            MMI_Request_OnEventCallParams eventPacket = new MMI_Request_OnEventCallParams();
            eventPacket.nFuncID = 1;
            eventPacket.nEventID = nEventID;
            eventPacket.nParam = nParam;
            // The struct is serialized to a byte array whose length is its marshalled size.
            byte[] DataAry = StructureToByteArray(eventPacket, Marshal.SizeOf(eventPacket));
            PreparePackets(DataAry, (uint)DataAry.Length, (ushort)1, 0);
        }

        private void OnAlarmHappened(IntPtr lpParam, int nEventID, int nParam)
        {
            // Invoked by the native library with the event ID and parameter, which are logged and
            // sent to the client unchanged.
            ServerLog.LogMsg(string.Format("> Alarm Happen! ID={0} nParam={1}", nEventID, nParam));
            PrepareAlarmPacket(nEventID, nParam);
            SendResponse();
        }
    }
}
