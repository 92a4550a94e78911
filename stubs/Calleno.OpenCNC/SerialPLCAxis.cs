// Stand-in: the kernel's serial PLC axes: the axes whose drives report a monitor, none until one
// does; the axes' parameters (SerialPLCAxis.Param[axis, no], GetSchema) are kept in memory, a
// parameter never written reads 0.
using System.Collections.Generic;

namespace Calleno.OpenCNC
{
    public struct TSPLCAMonitor
    {
        public int nMode;
        public int bRunning;
        public int bFeedhold;
        public int bAlarm;
        public int bReady;
        public int bInPosition;
        public int bAbsMode;
        public int bServoOn;
        public int TargetPosition;
        public int TargetVelocity;
        public int CurPosition;
        public int CurVelocity;
    }

    public static partial class SerialPLCAxis
    {
        public static readonly AxisParamTable Param = new AxisParamTable();

        public sealed class AxisParamTable
        {
            private readonly Dictionary<long, int> m_Values = new Dictionary<long, int>();

            public int this[int nAxis, int no]
            {
                get { lock (m_Values) { int value; m_Values.TryGetValue(Key(nAxis, no), out value); return value; } }
                set { lock (m_Values) { m_Values[Key(nAxis, no)] = value; } }
            }

            /// <summary>The parameters set on any axis, by number, unbounded (as Cnc.Param's schema).</summary>
            public TParamSpec[] GetSchema()
            {
                SortedDictionary<int, bool> nos = new SortedDictionary<int, bool>();
                lock (m_Values) { foreach (long key in m_Values.Keys) nos[(int)(uint)key] = true; }
                List<TParamSpec> specs = new List<TParamSpec>();
                foreach (int no in nos.Keys)
                {
                    TParamSpec spec = new TParamSpec();
                    spec.No = no;
                    spec.LBound = int.MinValue;
                    spec.UBound = int.MaxValue;
                    spec.Title = "";
                    specs.Add(spec);
                }
                return specs.ToArray();
            }

            private static long Key(int nAxis, int no)
            {
                return ((long)nAxis << 32) | (uint)no;
            }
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

    public static partial class Cnc
    {
        public static partial class Simulate
        {
            /// <summary>Serial PLC axis nAxis (from 1) reports its monitor; the axes up to it are there.</summary>
            public static void SerialPLCAxisMonitor(int nAxis, TSPLCAMonitor monitor)
            {
                lock (SerialPLCAxis.m_Monitor) { SerialPLCAxis.m_Monitor[nAxis] = monitor; }
            }
        }
    }
}
