/*
 * Describes the services the server can offer. The enums name a service and a transport, and
 * ServiceInfo holds one service's name, protocol and port, fixed at construction with no range
 * check on the port.
 */
namespace OCAPIServer
{
    public enum EServiceName
    {
        /// <summary>
        /// ServiceManager.GetService has no case for this name and gives null for it.
        /// </summary>
        AutoConnect,
        Dipole,
        Alarm
    }

    public enum EInternetProtocol
    {
        TCP,
        UDP
    }

    public class ServiceInfo
    {
        private EServiceName m_ServiceName;
        private EInternetProtocol m_Mode;
        private int m_nPortNum;

        public ServiceInfo(EServiceName serviceName, EInternetProtocol mode, int nPortNum)
        {
            m_ServiceName = serviceName;
            m_Mode = mode;
            m_nPortNum = nPortNum;
        }

        public EServiceName ServiceName
        {
            get { return m_ServiceName; }
        }

        public EInternetProtocol Mode
        {
            get { return m_Mode; }
        }

        public int PortNum
        {
            get { return m_nPortNum; }
        }
    }
}
