/*
 * Base for the protocol servers. It records the protocol and keeps a list of ServiceInfo, which
 * subclasses fill in their constructors through AddService and walk in Start through
 * GetServiceInfoList. That method hands out the live list itself.
 */
using System.Collections.Generic;

namespace OCAPIServer
{
    public abstract class ServerBase
    {
        private EInternetProtocol m_Protocol;
        private List<ServiceInfo> m_ServiceInfoList = new List<ServiceInfo>();

        public ServerBase(EInternetProtocol protocol)
        {
            m_Protocol = protocol;
        }

        public abstract bool Start();
        public abstract bool Stop();

        protected bool AddService(ServiceInfo service)
        {
            if (m_ServiceInfoList == null) m_ServiceInfoList = new List<ServiceInfo>();
            m_ServiceInfoList.Add(service);
            return true;
        }

        protected List<ServiceInfo> GetServiceInfoList()
        {
            return m_ServiceInfoList;
        }
    }
}
