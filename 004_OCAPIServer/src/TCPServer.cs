/*
 * Serves Dipole on TCP port 5566 and Alarm on 5568. Start runs one ListenComponent per registered
 * service, each on its own thread. Through two static events, it keeps m_services, the services
 * currently alive, which those threads change under its lock. Stop undoes Start in order.
 */
using System.Collections.Generic;
using System.Threading;

namespace OCAPIServer
{
    public class TCPServer : ServerBase
    {
        List<ListenComponent> m_listenComponents = new List<ListenComponent>();
        List<TCPService> m_services = new List<TCPService>();

        public TCPServer()
            : base(EInternetProtocol.TCP)
        {
            AddService(new ServiceInfo(EServiceName.Dipole, EInternetProtocol.TCP, 5566));
            AddService(new ServiceInfo(EServiceName.Alarm, EInternetProtocol.TCP, 5568));
        }

        public override bool Start()
        {
            // These handlers are subscribed before any listener thread starts, so no service
            // announced by a new connection is missed. The events are static, so each call to
            // Start adds one more subscription.
            ListenComponent.AddServiceThread += OnAddServiceThread;
            TCPService.RemoveServiceThread += OnRemoveServiceThread;

            List<ServiceInfo> serviceInfoList = GetServiceInfoList();
            for (int i = 0; i < serviceInfoList.Count; i++)
            {
                ListenComponent listenComponent = new ListenComponent(serviceInfoList[i]);
                m_listenComponents.Add(listenComponent);
                new Thread(new ThreadStart(listenComponent.TCPListenRoutine)).Start();
            }
            return true;
        }

        public override bool Stop()
        {
            // The handlers are unsubscribed first, so services announced or removed during
            // shutdown no longer touch m_services.
            ListenComponent.AddServiceThread -= OnAddServiceThread;
            TCPService.RemoveServiceThread -= OnRemoveServiceThread;

            for (int i = 0; i < m_listenComponents.Count; i++)
            {
                m_listenComponents[i].RoutineStop();
            }
            m_listenComponents.Clear();

            TCPService[] services;
            lock (m_services)
            {
                // The list is copied and cleared under the lock, then each service is shut down
                // outside it, so Shutdown never runs while m_services is locked.
                services = m_services.ToArray();
                m_services.Clear();
            }
            for (int i = 0; i < services.Length; i++)
            {
                services[i].Shutdown();
            }
            return true;
        }

        private void OnAddServiceThread(TCPService tcpService, Thread thread)
        {
            lock (m_services) m_services.Add(tcpService);
        }

        private void OnRemoveServiceThread(TCPService tcpService)
        {
            lock (m_services) m_services.Remove(tcpService);
        }
    }
}
