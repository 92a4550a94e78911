// Stand-in: the kernel's members that CncMon's operation and monitoring screens use (issue 8): what the
// drives and the remote I/O report (an axis's load, a turret axis's or a serial PLC axis's monitor, a COM
// port's and a station's debug state), kept as last reported, which a test reports through Cnc.Simulate.
using System.Collections.Generic;

namespace Calleno.OpenCNC
{
    public static partial class Cnc
    {
        private static readonly Dictionary<int, int> m_AxisLoad = new Dictionary<int, int>();

        /// <summary>The load of an axis as its drive reports it (percent, signed); 0 until it reports one.</summary>
        public static int GetAxisLoad(int nAxisID)
        {
            lock (m_AxisLoad) { int n; m_AxisLoad.TryGetValue(nAxisID, out n); return n; }
        }

        public static partial class Simulate
        {
            public static void AxisLoad(int nAxisID, int nLoad)
            {
                lock (m_AxisLoad) { m_AxisLoad[nAxisID] = nLoad; }
            }

            /// <summary>Turret axis nAxis (from 0) reports its monitor.</summary>
            public static void RotMonitor(int nAxis, TRotMonitor monitor)
            {
                lock (Rot.m_Monitor) { Rot.m_Monitor[nAxis] = monitor; }
            }

            /// <summary>Serial PLC axis nAxis (from 1) reports its monitor; the axes up to it are there.</summary>
            public static void SerialPLCAxisMonitor(int nAxis, TSPLCAMonitor monitor)
            {
                lock (SerialPLCAxis.m_Monitor) { SerialPLCAxis.m_Monitor[nAxis] = monitor; }
            }

            public static void SriComPortState(int nComNo, CallenoRemoteInterfaceStruct.TComPortDbState state)
            {
                lock (CallenoRemoteInterfaceAPI.m_ComPortStates) { CallenoRemoteInterfaceAPI.m_ComPortStates[nComNo] = state; }
            }

            public static void SriStationState(int nComNo, int nStationNo, CallenoRemoteInterfaceStruct.TStationDbState state)
            {
                lock (CallenoRemoteInterfaceAPI.m_StationStates) { CallenoRemoteInterfaceAPI.m_StationStates[nComNo * 100 + nStationNo] = state; }
            }
        }
    }

    public static partial class Rot
    {
        internal static readonly Dictionary<int, TRotMonitor> m_Monitor = new Dictionary<int, TRotMonitor>();

        /// <summary>The monitor of axis nAxis (from 0) as its drive last reported it; all 0 before.</summary>
        public static TRotMonitor GetMonitorData(int nAxis)
        {
            lock (m_Monitor) { TRotMonitor m; m_Monitor.TryGetValue(nAxis, out m); return m; }
        }
    }

    public static partial class SerialPLCAxis
    {
        internal static readonly Dictionary<int, TSPLCAMonitor> m_Monitor = new Dictionary<int, TSPLCAMonitor>();

        /// <summary>The axes up to the highest one whose drive has reported.</summary>
        public static int NumOfAxis
        {
            get { lock (m_Monitor) { int n = 0; foreach (int nAxis in m_Monitor.Keys) n = System.Math.Max(n, nAxis); return n; } }
        }

        /// <summary>The monitor of axis nAxis (from 1) as its drive last reported it; all 0 before.</summary>
        public static TSPLCAMonitor GetMonitorData(int nAxis)
        {
            lock (m_Monitor) { TSPLCAMonitor m; m_Monitor.TryGetValue(nAxis, out m); return m; }
        }
    }

    public static partial class CallenoRemoteInterfaceAPI
    {
        internal static readonly Dictionary<int, CallenoRemoteInterfaceStruct.TComPortDbState> m_ComPortStates = new Dictionary<int, CallenoRemoteInterfaceStruct.TComPortDbState>();
        internal static readonly Dictionary<int, CallenoRemoteInterfaceStruct.TStationDbState> m_StationStates = new Dictionary<int, CallenoRemoteInterfaceStruct.TStationDbState>();

        /// <summary>Port nComNo's debug state as last reported (idle before); false for no such port.</summary>
        public static bool ReadComPortDbState(int nComNo, ref CallenoRemoteInterfaceStruct.TComPortDbState state)
        {
            if (nComNo < 1 || nComNo > ReadSupportComPortNum()) return false;
            lock (m_ComPortStates) { m_ComPortStates.TryGetValue(nComNo, out state); }
            return true;
        }

        /// <summary>A station's debug counters as last reported (all 0 before); false for no such station.</summary>
        public static bool ReadStationDbState(int nComNo, int nStationNo, ref CallenoRemoteInterfaceStruct.TStationDbState stateData)
        {
            if (!IsValid(nComNo, nStationNo)) return false;
            lock (m_StationStates) { m_StationStates.TryGetValue(nComNo * 100 + nStationNo, out stateData); }
            return true;
        }
    }
}
