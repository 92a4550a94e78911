/*
 * Pairs a TCP server and a UDP server so that one object starts and stops both. It also defines an
 * abstract base for servers, which keeps a list of registered services and a protocol value.
 * Subclasses supply Start and Stop.
 */
using System.Collections.Generic;
using Calleno.OpenCNC;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Runtime.Remoting;
using MMIOpenCNC;

namespace OCAPIServer
{
    public struct tPortSetting
    {
        public int nPortNum;
        public int nMode;
        public int nTimeOut;
        /// <summary>
        /// Copies the port number, mode and timeout into the fields without checking them.
        /// </summary>
        public tPortSetting(int port,int mode, int timeout )
        {
            this.nPortNum = port;
            this.nMode = mode;
            this.nTimeOut = timeout;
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

        /// <summary>
        /// Starts TCP before UDP, and Close stops them in the same order.
        /// </summary>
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

    abstract public class ServerBase
    {
        protected List<ServiceInfo> GetServiceInfoList()
        {
            return m_ServiceInfoList;
        }
        /// <summary>
        /// Re-creates the list if it is null. Duplicates are appended as new entries, and the
        /// method always returns true.
        /// </summary>
        protected bool AddService(ServiceInfo service)
        {
            if (m_ServiceInfoList == null)
            {
                m_ServiceInfoList = new List<ServiceInfo>();
            }
            m_ServiceInfoList.Add(service);
            return true;
        }
        private List<ServiceInfo> m_ServiceInfoList = new List<ServiceInfo>(); 
        private EInternetProtocol m_Protocol;

        public ServerBase(EInternetProtocol protocol)
        {
            m_Protocol = protocol;
        }
        /// <summary>
        /// Each subclass defines how its server starts and stops, and what the returned bool
        /// reports.
        /// </summary>
        public abstract bool Start();
        public abstract bool Stop();
    }
}
