// Stand-in: the kernel's rotary turret axes. No drive is connected unless Cnc.Simulate.ConnectRotAxes
// connects some; a monitor reads what the axis's drive last reported; the
// parameters (Rot.Param[no], GetSchema) are kept in memory as Cnc.Param's are.
using System.Collections.Generic;

namespace Calleno.OpenCNC
{
    public struct TRotMonitor
    {
        public int nMode;
        public int bRunning;
        public int bFeedhold;
        public int bAlarm;
        public int bReady;
        public int bServoOn;
        public int bInPosition;
        public int bHomeLatched;
        public int TarToolNo;
        public int CurToolNo;
        public int CurTorqueLimit;
        public int TorqueLoad;
        public int CurPos;
        public int CurVel;
    }

    public static partial class Rot
    {
        public static readonly Cnc.ParamTable Param = new Cnc.ParamTable();

        public static int NumOfRotAxis
        {
            get { return m_nRotAxes; }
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

    public static partial class Cnc
    {
        public static partial class Simulate
        {
            /// <summary>Turret axis nAxis (from 0) reports its monitor.</summary>
            public static void RotMonitor(int nAxis, TRotMonitor monitor)
            {
                lock (Rot.m_Monitor) { Rot.m_Monitor[nAxis] = monitor; }
            }
        }
    }

    public static partial class Rot
    {
        private static int m_nRotAxes;

        internal static void Connect(int nAxes)
        {
            m_nRotAxes = nAxes;
        }
    }

    public static partial class Cnc
    {
        public static partial class Simulate
        {
            /// <summary>Connects nAxes rotary turret axes (0 disconnects them), as the kernel finds them on its network.</summary>
            public static void ConnectRotAxes(int nAxes)
            {
                Rot.Connect(nAxes);
            }
        }
    }
}
