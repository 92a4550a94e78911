// Stand-in: the COM ports of the kernel's remote I/O interface: each port's configuration is kept
// in memory and read back as written; a port's debug state is the one the kernel last reported.
using System.Collections.Generic;

namespace Calleno.OpenCNC
{
    public static partial class CallenoRemoteInterfaceAPI
    {
        private static readonly Dictionary<int, CallenoRemoteInterfaceStruct.TComPortConfig> m_ComPorts = new Dictionary<int, CallenoRemoteInterfaceStruct.TComPortConfig>();

        /// <summary>Port nComNo's configuration (all off until one is written); false for no such port.</summary>
        public static bool ReadComPortConfig(int nComNo, ref CallenoRemoteInterfaceStruct.TComPortConfig config)
        {
            if (nComNo < 1 || nComNo > ReadSupportComPortNum()) return false;
            lock (m_ComPorts)
            {
                if (!m_ComPorts.TryGetValue(nComNo, out config))
                    config = new CallenoRemoteInterfaceStruct.TComPortConfig();
            }
            return true;
        }

        public static bool WriteComPortConfig(int nComNo, CallenoRemoteInterfaceStruct.TComPortConfig config)
        {
            if (nComNo < 1 || nComNo > ReadSupportComPortNum()) return false;
            lock (m_ComPorts) { m_ComPorts[nComNo] = config; }
            return true;
        }
    }
}
