/*
 * Serves installer status to a single TCP client on port 2222. It mirrors the installer's progress
 * and current file name from its events, then answers each received message with a reply built
 * from that cached state. Control runs from StartupListenService to OnConnectRequest, which closes
 * the listener after the first accept. It then loops through WaitRecieve and OnReceivedData into
 * ProcessData and SendData until a Finish message arrives or a receive fails. The socket callbacks
 * read fields that the installer's event handlers write, with no locking between them.
 */
using System;

using System.Net;
using System.Net.Sockets;
using System.Text;



using SYMERIX.OpenInstaller;


namespace SYMERIX.OpenInstaller.Dipole
{
    // this call is not thread safe for event handling....
    class InstallerService
    {
        private const int m_nPort = 2222;			// for recieve socket
        private OpenInstaller m_Installer;
        private int m_nProgress = 0;
        private bool m_isFinish = false;
        public bool isFinish
        {
            get
            {
                return m_isFinish;
            }
        }

        private string m_HandlingFileName = "";


        public InstallerService(OpenInstaller installer)
        {
            m_Installer = installer;
            // These subscriptions keep m_nProgress and m_HandlingFileName current, so ProcessData
            // can answer without calling into the installer.
            m_Installer.ProgressChanged += new OpenInstaller.ProgressChangedEventHandler(Installer_ProgressChanged);
            
            m_Installer.HandlingFileChanged += new OpenInstaller.HandlingFileChangedEventHandler(Installer_HandlingFileChanged);

        }

        void Installer_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            m_nProgress = e.Progress;
        }

        void Installer_HandlingFileChanged(object sender, SYMERIX.OpenInstaller.Packing.FileEventArgs e)
        {
            m_HandlingFileName = e.FileName;
        }

        private Socket m_ListenSocket;

        // TCP Available Service Function
        public void StartupListenService()
        {
            IPHostEntry IPHostEntry = Dns.GetHostEntry(Dns.GetHostName());
            IPAddress[] IpAddrs = IPHostEntry.AddressList;
            if (IpAddrs == null || IpAddrs.Length < 1)
            {
                new Exception("Local IP Address not correct!");

            }

            // Prefers the host's first IPv4 address and falls back to the first address of any
            // family.
            IPAddress bindAddr = Array.Find(IpAddrs, delegate(IPAddress a) { return a.AddressFamily == AddressFamily.InterNetwork; }) ?? IpAddrs[0];
            m_ListenSocket = new Socket(bindAddr.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            m_ListenSocket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);

            m_ListenSocket.Bind(new IPEndPoint(bindAddr, m_nPort));
            // The backlog allows 10 pending connections, but only one BeginAccept is ever issued,
            // so only one client is served.
            m_ListenSocket.Listen(10);
            m_ListenSocket.BeginAccept(new AsyncCallback(OnConnectRequest), m_ListenSocket);

        }

        private void OnConnectRequest(IAsyncResult ar)
        {
            Socket sock = (Socket)ar.AsyncState;
            // Receiving starts before the listener is closed, and once it is closed, later clients
            // cannot connect.
            WaitRecieve(sock.EndAccept(ar));
            m_ListenSocket.Close();
        }

        /// <summary>
        /// A single buffer shared by the one connection. Every receive fills it from offset 0 and
        /// is parsed as one whole message.
        /// </summary>
        byte[] m_Buffer = new byte[2048];
        private void WaitRecieve(Socket sock)
        {
            AsyncCallback callback = new AsyncCallback(OnReceivedData);
            sock.BeginReceive(m_Buffer, 0, m_Buffer.Length, SocketFlags.None, callback, sock);
        }

        // on thread context
        private void OnReceivedData(IAsyncResult ar)
        {
            Socket sock = (Socket)ar.AsyncState;

            int nLen = 0;
            try
            {
                // A failed receive is treated like the peer closing (zero bytes), so the socket is
                // closed below.
                nLen = sock.EndReceive(ar);
            }
            catch
            {
                nLen = 0;
            }

            if (nLen > 0)
            {
                // ProcessData returns true only after replying to Finish; in that case isFinish is
                // set and the loop stops.
                if (ProcessData(sock, m_Buffer, nLen) == false)
                    WaitRecieve(sock);
                else
                {
                    m_isFinish = true;
                    sock.Close();
                }
            }
            else
            {
                sock.Close();                   // bad package
            }
        }

        // on thread context
        private bool ProcessData(Socket sock, byte[] Data, int nLength)
        {
            bool bEnd = false;
            InstallerPDU package = InstallerPDU.Parse(Data, nLength);
            switch (package.FunctionCode)
            {
                case InstallerPDU.EFunctionCode.Porgress:
                    package.Progress = (UInt16)m_nProgress;
                    break;
                case InstallerPDU.EFunctionCode.Finish:
                    bEnd = true;
                    break;
                case InstallerPDU.EFunctionCode.HandlingFileName:
                    package.HandlingFileName = m_HandlingFileName;
                    break;
            }


            byte[] b = package.GetBytes();
            // A reply goes out for every message, Finish included, before the caller closes the
            // socket; the byte count sent is not checked.
            SendData(sock, b, b.Length);
            if (bEnd)
                return true;
            else
                return false;
        }

        // on thread context
        private int SendData(Socket sock, byte[] Buffer, int nSize)
        {
            int nSendLen = 0;
            try
            {
                // Send errors are swallowed and reported as zero bytes sent.
                nSendLen = sock.Send(Buffer, nSize, SocketFlags.None);
            }
            catch
            {
                nSendLen = 0;
            }

            return nSendLen;
        }

    }
}
