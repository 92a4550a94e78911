// Stand-in: the kernel's serial PLC axes: the axes whose drives report a monitor (Jobs8.cs), none until one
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
}
