// Stand-in: the spindle synchronisation of each axes group. No spindles are coupled: the phase difference
// reads 0; SetDeltaAngle takes the present difference as the group's delta angle.
using System.Collections.Generic;

namespace Calleno.OpenCNC
{
    public static class SpindleSync
    {
        private static readonly Dictionary<int, double> m_DeltaAngle = new Dictionary<int, double>();

        /// <summary>The phase difference of the group's spindles: none are coupled, so 0.</summary>
        private static double DiffAngle(int nGroup)
        {
            return 0.0;
        }

        public static void SetDeltaAngle(int nGroup)
        {
            lock (m_DeltaAngle) { m_DeltaAngle[nGroup] = DiffAngle(nGroup); }
        }

        public static void getSyncStatus(int nGroup, ref double deltaAngle, ref double diffAngle)
        {
            lock (m_DeltaAngle)
            {
                double value;
                deltaAngle = m_DeltaAngle.TryGetValue(nGroup, out value) ? value : 0.0;
            }
            diffAngle = DiffAngle(nGroup);
        }
    }
}
