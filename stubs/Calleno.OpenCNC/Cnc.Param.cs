// Stand-in: the kernel's parameters (Cnc.Param[no]), kept in memory; a parameter never written reads 0.
using System.Collections.Generic;

namespace Calleno.OpenCNC
{
    public static partial class Cnc
    {
        public static readonly ParamTable Param = new ParamTable();

        public sealed class ParamTable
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
