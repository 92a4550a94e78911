/*
 * UDP side of the server. It registers the AutoConnect service on port 8000, and on Start it runs
 * a ListenComponent's UDPListenRoutine on a new thread for each registered service. Only the last
 * component and thread are kept in fields, so Stop closes that socket and aborts that thread.
 */
using System.Collections.Generic;
using System.Threading;

namespace OCAPIServer
{
    public class UDPServer : ServerBase
    {
        ListenComponent m_listenComponent;
        Thread m_listenRoutine;

        public UDPServer()
            : base(EInternetProtocol.UDP)
        {
            AddService(new ServiceInfo(EServiceName.AutoConnect, EInternetProtocol.UDP, 8000));
        }

        public override bool Start()
        {
            List<ServiceInfo> m_serviceInfoList = GetServiceInfoList();

            for (int i = 0; i < m_serviceInfoList.Count; i++)
            {
                m_listenComponent = new ListenComponent(m_serviceInfoList[i]);
                m_listenRoutine = new Thread(new ThreadStart(m_listenComponent.UDPListenRoutine));
                m_listenRoutine.Start();
            }
            return true;
        }

        public override bool Stop()
        {
            m_listenComponent.RoutineStop();
            m_listenRoutine.Abort();
            return true;
        }
    }
}
