// Stand-in: the kernel's parameters (Cnc.Param[no]), kept in memory; a parameter never written reads 0.
// The schema lists every parameter the kernel has (numbers 1 to 9999) and any other that has been written or
// defined (Define: the kernel's range and title of a parameter, as it loads its definitions), in number
// order; the specs compare by number, as the screens search them.
using System;
using System.Collections.Generic;

namespace Calleno.OpenCNC
{
    public partial struct TParamSpec : IComparable
    {
        public int No;
        public int LBound;
        public int UBound;
        public string Title;

        public int CompareTo(object obj)
        {
            return No.CompareTo(((TParamSpec)obj).No);
        }
    }

    public static partial class Cnc
    {
        public enum EHSHPParamMode
        {
            EMPM_PrecisionHighSpeed = 0,
            EMPM_CheckDegreeAndLocalSmooth = 1
        }

        public static readonly ParamTable Param = new ParamTable(9999);

        public sealed partial class ParamTable
        {
            private readonly SortedDictionary<int, int> m_Values = new SortedDictionary<int, int>();
            private int m_nSmoothLevel;
            private int m_nSpeedLevel;
            private readonly int m_nCount;

            /// <summary>A table whose schema holds the numbers written or defined.</summary>
            public ParamTable()
            {
            }

            /// <summary>A table whose schema holds the numbers 1 to nCount besides.</summary>
            public ParamTable(int nCount)
            {
                m_nCount = nCount;
            }

            public int this[int no]
            {
                get { lock (m_Values) { int value; m_Values.TryGetValue(no, out value); return value; } }
                set { lock (m_Values) { m_Values[no] = value; } }
            }

            public int Polling(int no)
            {
                return this[no];
            }

            public TParamSpec[] GetSchema()
            {
                lock (m_Values)
                {
                    List<TParamSpec> specs = new List<TParamSpec>();
                    foreach (int no in SchemaNumbers())
                        specs.Add(Spec(no));
                    return specs.ToArray();
                }
            }

            public int SmoothLevel
            {
                get { return m_nSmoothLevel; }
                set { m_nSmoothLevel = value; }
            }

            public int SpeedLevel
            {
                get { return m_nSpeedLevel; }
                set { m_nSpeedLevel = value; }
            }

            public EHSHPParamMode GetHSHPParamDisplayMode(int nGroup)
            {
                return EHSHPParamMode.EMPM_PrecisionHighSpeed;
            }
        }
    }

    public static partial class Cnc
    {
        public sealed partial class ParamTable
        {
            private readonly SortedDictionary<int, TParamSpec> m_Specs = new SortedDictionary<int, TParamSpec>();

            /// <summary>Defines parameter no: its range and title in the schema.</summary>
            public void Define(int no, int nLBound, int nUBound, string szTitle)
            {
                TParamSpec spec = new TParamSpec();
                spec.No = no;
                spec.LBound = nLBound;
                spec.UBound = nUBound;
                spec.Title = szTitle;
                lock (m_Values) { m_Specs[no] = spec; }
            }

            /// <summary>The table's numbers and those defined or written, in order; the caller holds the lock.</summary>
            private IEnumerable<int> SchemaNumbers()
            {
                SortedDictionary<int, bool> nos = new SortedDictionary<int, bool>();
                for (int no = 1; no <= m_nCount; no++) nos[no] = true;
                foreach (int no in m_Values.Keys) nos[no] = true;
                foreach (int no in m_Specs.Keys) nos[no] = true;
                return nos.Keys;
            }

            /// <summary>The spec of no; one never defined is unbounded and has no title.</summary>
            private TParamSpec Spec(int no)
            {
                TParamSpec spec;
                if (m_Specs.TryGetValue(no, out spec))
                    return spec;
                spec.No = no;
                spec.LBound = int.MinValue;
                spec.UBound = int.MaxValue;
                spec.Title = "";
                return spec;
            }
        }
    }
}
