/*
 * OCAPIServer owns one TCPServer and one UDPServer and starts and stops them together, TCP first
 * in both cases. tPortSetting is a plain value bundle of port, mode and timeout.
 */
namespace OCAPIServer
{
    public struct tPortSetting
    {
        public int nPortNum;
        public int nMode;
        public int nTimeOut;

        public tPortSetting(int port, int mode, int timeout)
        {
            nPortNum = port;
            nMode = mode;
            nTimeOut = timeout;
        }
    }

    public class OCAPIServer
    {
        TCPServer m_TCPServer;
        UDPServer m_UDPServer;

        public OCAPIServer()
        {
            m_TCPServer = new TCPServer();
            m_UDPServer = new UDPServer();
        }

        public void Open()
        {
            m_TCPServer.Start();
            m_UDPServer.Start();
        }

        public void Close()
        {
            m_TCPServer.Stop();
            m_UDPServer.Stop();
        }
    }
}
