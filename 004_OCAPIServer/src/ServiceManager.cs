/*
 * Maps a service name to a newly built TCP service on the port from ServiceInfo. Any name other
 * than Dipole or Alarm gives null, so callers must check the result.
 */
namespace OCAPIServer
{
    public static class ServiceManager
    {
        // A new service for each accepted connection.
        public static TCPService GetService(ServiceInfo info)
        {
            switch (info.ServiceName)
            {
                case EServiceName.Dipole:
                    return new TCPDipoleService(info.PortNum);
                case EServiceName.Alarm:
                    return new TCPAlarmService(info.PortNum);
                default:
                    return null;
            }
        }
    }
}
