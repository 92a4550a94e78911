// Stand-in: the PLC's bits (Cnc.PLC.SBit[no]), kept in memory; a bit never written reads 0.
using System.Collections.Generic;

namespace Calleno.OpenCNC
{
    public static partial class Cnc
    {
        public static class PLC
        {
            public static readonly BitTable SBit = new BitTable();
        }

        public sealed class BitTable
        {
            private readonly Dictionary<int, int> m_Values = new Dictionary<int, int>();

            public int this[int no]
            {
                get { lock (m_Values) { int value; m_Values.TryGetValue(no, out value); return value; } }
                set { lock (m_Values) { m_Values[no] = value; } }
            }
        }
    }
}
