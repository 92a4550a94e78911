// Stand-in: the kernel's members that CncMon's operation and monitoring screens read (issue 8): the load
// that each axis's drive reports, which a test gives through Cnc.Simulate.AxisLoad.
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
        }
    }
}
