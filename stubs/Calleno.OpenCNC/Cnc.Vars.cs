// Stand-in: the kernel's variables, kept in memory: registry variables (Cnc.RegistryVar), system
// variables of each axis group (Cnc.SystemVar), global variables (Cnc.GlobalVar) and debug variables
// (Cnc.DebugVar). A value never written reads 0 (or "" as a string).
using System.Collections.Generic;

namespace Calleno.OpenCNC
{
    public static partial class Cnc
    {
        public enum EDebugVars
        {
            axLIU8_SEND_POSI_CMD_1 = 100
        }

        public static readonly RegistryVarTable RegistryVar = new RegistryVarTable();
        public static readonly SystemVarTable SystemVar = new SystemVarTable();
        public static readonly GlobalVarTable GlobalVar = new GlobalVarTable();

        /// <summary>Numbered values with a string beside each, as the kernel's registers keep them.</summary>
        public class ValueTable<T>
        {
            private readonly Dictionary<int, T> m_Values = new Dictionary<int, T>();
            private readonly Dictionary<int, string> m_Strings = new Dictionary<int, string>();

            public T this[int no]
            {
                get { lock (m_Values) { T value; m_Values.TryGetValue(no, out value); return value; } }
                set { lock (m_Values) { m_Values[no] = value; } }
            }

            public T Polling(int no)
            {
                return this[no];
            }

            public string GetString(int no)
            {
                lock (m_Strings) { string value; return m_Strings.TryGetValue(no, out value) ? value : ""; }
            }

            public void PutString(int no, string szValue)
            {
                lock (m_Strings) { m_Strings[no] = szValue == null ? "" : szValue; }
            }

            public T[] Dump(int nStart, int nCount)
            {
                T[] values = new T[nCount];
                for (int i = 0; i < nCount; i++) values[i] = this[nStart + i];
                return values;
            }
        }

        public sealed class RegistryVarTable : ValueTable<int>
        {
            /// <summary>The version of the registry variables' layout.</summary>
            public int RegistryVersion
            {
                get { return 1; }
            }
        }

        public sealed class GlobalVarTable : ValueTable<double>
        {
        }

        public sealed class SystemVarTable
        {
            private readonly Dictionary<long, object> m_Values = new Dictionary<long, object>();

            public object this[int nGroup, int no]
            {
                get { lock (m_Values) { object value; return m_Values.TryGetValue(Key(nGroup, no), out value) ? value : (object)0.0; } }
                set { lock (m_Values) { m_Values[Key(nGroup, no)] = value; } }
            }

            public object Polling(int nGroup, int no)
            {
                return this[nGroup, no];
            }

            public object[] Dump(int nGroup, int nStart, int nCount)
            {
                object[] values = new object[nCount];
                for (int i = 0; i < nCount; i++) values[i] = this[nGroup, nStart + i];
                return values;
            }

            private static long Key(int nGroup, int no)
            {
                return ((long)nGroup << 32) | (uint)no;
            }
        }

        public static partial class DebugVar
        {
            private static readonly Dictionary<int, int> m_Values = new Dictionary<int, int>();

            public static int[] Dump(int nStart, int nCount)
            {
                int[] values = new int[nCount];
                lock (m_Values)
                {
                    for (int i = 0; i < nCount; i++) { int value; m_Values.TryGetValue(nStart + i, out value); values[i] = value; }
                }
                return values;
            }

        }
    }

    public static partial class Cnc
    {
        /// <summary>The registry variable whose string is the name of the program open in the editor (a page's FileSource L4060).</summary>
        internal const int EditProgramNameNo = 4060;
    }

    public static partial class Cnc
    {
        public static partial class Simulate
        {
            /// <summary>A debug variable of the kernel as it changes (e.g. an axis's command position).</summary>
            public static void DebugVariable(int nVar, int nValue)
            {
                DebugVar.Put(nVar, nValue);
            }
        }

        public static partial class DebugVar
        {
            internal static void Put(int nVar, int nValue)
            {
                lock (m_Values) { m_Values[nVar] = nValue; }
            }
        }
    }
}
