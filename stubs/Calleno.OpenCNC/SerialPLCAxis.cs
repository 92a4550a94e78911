// Stand-in: the kernel's serial PLC axes. No drive is connected, so there is no axis and every monitor
// reads still (all 0); the axes' parameters (SerialPLCAxis.Param[axis, no]) are kept in memory, a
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

    public static class SerialPLCAxis
    {
        public static readonly AxisParamTable Param = new AxisParamTable();

        public static int NumOfAxis
        {
            get { return 0; }
        }

        /// <summary>The monitor of axis nAxis (from 1); no drive moves, so it is all 0.</summary>
        public static TSPLCAMonitor GetMonitorData(int nAxis)
        {
            return new TSPLCAMonitor();
        }

        public sealed class AxisParamTable
        {
            private readonly Dictionary<long, int> m_Values = new Dictionary<long, int>();

            public int this[int nAxis, int no]
            {
                get { lock (m_Values) { int value; m_Values.TryGetValue(Key(nAxis, no), out value); return value; } }
                set { lock (m_Values) { m_Values[Key(nAxis, no)] = value; } }
            }

            private static long Key(int nAxis, int no)
            {
                return ((long)nAxis << 32) | (uint)no;
            }
        }
    }
}
