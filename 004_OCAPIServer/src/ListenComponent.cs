/*
 * Accepts clients for one ServiceInfo. The TCP routine binds the port, then loops posting one
 * BeginAccept at a time and waiting on m_allDone. AcceptCallBack gets a TCPService from
 * ServiceManager, gives it the accepted socket and peer endpoint, reports it through
 * AddServiceThread and starts a thread on its Run. The UDP routine reads short datagrams holding
 * "ip:port" text and answers each by connecting back over TCP and sending the serial number from
 * Cnc.OptionProtect. RoutineStop sets the stop flag and closes the socket, so the blocked accept
 * or receive ends and the loop exits.
 */
using System;
using System.Net.Sockets;
using System.Net;
using Opcode = OCAPIServer.OpcodeSignature.EOpcode;
using System.Threading;
using Calleno.OpenCNC;

namespace OCAPIServer
{
    public class ListenComponent
    {
        public delegate void ServiceThreadStartHandler(TCPService tcpService, Thread thread);
        /// <summary>
        /// Raised before the thread starts, so a subscriber has registered the service before its
        /// Run can end and raise TCPService.RemoveServiceThread.
        /// </summary>
        public static event ServiceThreadStartHandler AddServiceThread;

        /// <summary>
        /// Passed to Listen as the length of the queue of pending connections.
        /// </summary>
        private const int MAX_BACKLOG = 100;

        private Socket m_listenSocket;
        private ServiceInfo m_ServiceInfo;
        private bool m_isStop;
        /// <summary>
        /// Reset before each BeginAccept and set by AcceptCallBack, so at most one accept is
        /// pending at a time.
        /// </summary>
        ManualResetEvent m_allDone = new ManualResetEvent(false);

        public ListenComponent(ServiceInfo service)
        {
            m_ServiceInfo = service;
            m_isStop = false;
        }

        public void TCPListenRoutine()
        {
            m_listenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Any, m_ServiceInfo.PortNum);
            ServerLog.LogMsg(string.Format("Start listening to port {0}", m_ServiceInfo.PortNum));
            m_listenSocket.Bind(localEndPoint);
            m_listenSocket.Listen(MAX_BACKLOG);
            try
            {
                while (!m_isStop)
                {
                    m_allDone.Reset();
                    m_listenSocket.BeginAccept(new AsyncCallback(AcceptCallBack), m_listenSocket);
                    // After RoutineStop closes the socket, the pending accept completes and its
                    // callback sets the event. The loop then sees m_isStop and exits.
                    m_allDone.WaitOne();
                }
            }
            catch
            {
                ServerLog.LogMsg("TCP listen routine exception");
            }
        }

        public void UDPListenRoutine()
        {
            m_listenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Any, m_ServiceInfo.PortNum);

            try
            {
                m_listenSocket.Bind(localEndPoint);
            }
            catch (SocketException sE)
            {
                ServerLog.LogMsg(sE.NativeErrorCode.ToString());
            }
            catch(Exception ex)
            {
                ServerLog.LogMsg(string.Format("bind error, Message:{0}", ex.Message));
            }

            // ReceiveFrom needs an EndPoint by ref and fills in the sender, but the reply address
            // is taken from the payload instead.
            IPEndPoint senderEP = new IPEndPoint(IPAddress.Any, 0);
            EndPoint tempRemoteEP = (EndPoint)senderEP;
            ServerLog.LogMsg(string.Format("Start broadcast listen task to port {0}", m_ServiceInfo.PortNum));
            
            try
            {
                while (!m_isStop)
                {
                    byte[] bytes = new byte[64];
                    int iRecCnt = m_listenSocket.ReceiveFrom(bytes, ref tempRemoteEP);
                    string szClientEP = System.Text.Encoding.UTF8.GetString(bytes, 0, iRecCnt);

                    SendSerialNumBack(szClientEP);
                }
            }
            catch
            {
                ServerLog.LogMsg("UDP listen routine exception");
            }
        }

        private void AcceptCallBack(IAsyncResult AsyncResult)
        {
            // Set comes first so the listen loop posts the next accept even when EndAccept or the
            // service setup below throws.
            m_allDone.Set();
            try
            {
                Socket listenSocket = (Socket)AsyncResult.AsyncState;
                Socket rcvSocket = listenSocket.EndAccept(AsyncResult);

                TCPService tcpService = ServiceManager.GetService(m_ServiceInfo);
                tcpService.WorkSocket = rcvSocket;
                tcpService.RemoteIPEndPoint = (IPEndPoint)rcvSocket.RemoteEndPoint;
                ServerLog.LogMsg(string.Format("IP: {0} connected, {1} {2} Service starts",
                    tcpService.RemoteIPEndPoint.Address, m_ServiceInfo.Mode, m_ServiceInfo.ServiceName));

                Thread thread = new Thread(new ThreadStart(tcpService.Run));

                if (AddServiceThread != null)
                {
                    AddServiceThread(tcpService, thread);
                }

                // Started only after AddServiceThread, so registration always comes before Run.
                thread.Start();
            }
            catch (Exception ex)
            {
                ServerLog.LogMsg(string.Format("{0} listen routine AcceptCallBack stopped, Message:{1}", m_ServiceInfo.ServiceName, ex.Message));
            }
        }

        public void RoutineStop()
        {
            m_isStop = true;

            m_listenSocket.Close();
        }

        private void SendSerialNumBack(string szClientAddress)
        {
            int i = szClientAddress.IndexOf(":");
            string ip = szClientAddress.Substring(0, i);
            string port = szClientAddress.Substring(i + 1);

            Socket sendSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            IPAddress RemoteIP = IPAddress.Parse(ip);
            int RemotePort = int.Parse(port);
            IPEndPoint RemoteEP = new IPEndPoint(RemoteIP, RemotePort);
            EndPoint remoteEP = (EndPoint)RemoteEP;
            ServerLog.LogMsg("Connect...");

            sendSocket.Connect(remoteEP);

            // The serial number goes out as raw ASCII with no framing header, and the peer sees
            // its end when the socket is shut down.
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(Cnc.OptionProtect.SerialNo);

            sendSocket.Send(bytes);

            ServerLog.LogMsg(string.Format("Send serial number to IP: {0}:{1}", RemoteIP, RemotePort));

            sendSocket.Shutdown(SocketShutdown.Both);
            sendSocket.Close();
        }  
    }
}
