// Stand-in: the PLC, kept in memory: the bits (Cnc.PLC.SBit[no], CBit, IBit, OBit, ABit), the registers
// (RRegister), the timers and counters. A bit or register never written reads 0. A forced (held) bit
// keeps its forced value until released, whatever is written to it.
using System;
using System.Collections.Generic;

namespace Calleno.OpenCNC
{
    public static partial class Cnc
    {
        public static class PLC
        {
            public static readonly BitTable SBit = new BitTable(1024);
            public static readonly BitTable CBit = new BitTable(1024);
            public static readonly BitTable IBit = new BitTable(1024);
            public static readonly BitTable OBit = new BitTable(1024);
            public static readonly BitTable ABit = new BitTable(1024);
            public static readonly RegisterTable RRegister = new RegisterTable(10000);
            public static readonly TimerTable Timer = new TimerTable(256);
            public static readonly CounterTable Counter = new CounterTable(256);

            static PLC()
            {
                // a controller whose PLC has chosen its first spindle for axes group 1 (R791 holds 1..6)
                RRegister[791] = 1;
            }

            /// <summary>Whether the I/O bits may be forced.</summary>
            public static bool bForceIOEnable;

            /// <summary>Releases every forced bit.</summary>
            public static void ReleaseHoldBits()
            {
                IBit.ReleaseAll();
                OBit.ReleaseAll();
            }
        }

        public sealed class BitTable
        {
            private readonly Dictionary<int, int> m_Values = new Dictionary<int, int>();
            private readonly SortedDictionary<int, int> m_Held = new SortedDictionary<int, int>();
            private readonly int m_nLength;

            public BitTable(int nLength)
            {
                m_nLength = nLength;
            }

            public int Length
            {
                get { return m_nLength; }
            }

            public byte this[int no]
            {
                get
                {
                    lock (m_Values)
                    {
                        int value;
                        if (m_Held.TryGetValue(no, out value)) return (byte)value;
                        m_Values.TryGetValue(no, out value);
                        return (byte)value;
                    }
                }
                set { lock (m_Values) { m_Values[no] = value; } }
            }

            public byte Polling(int no)
            {
                return (byte)this[no];
            }

            public byte[] Dump(int nStart, int nCount)
            {
                byte[] values = new byte[nCount];
                for (int i = 0; i < nCount; i++) values[i] = (byte)this[nStart + i];
                return values;
            }

            public void Put(int nStart, int nCount, byte[] values)
            {
                for (int i = 0; i < nCount && i < values.Length; i++) this[nStart + i] = values[i];
            }

            /// <summary>Forces a bit to a value; held, it keeps that value until released.</summary>
            public void Force(int no, byte value, bool bHold)
            {
                lock (m_Values)
                {
                    m_Values[no] = value;
                    if (bHold) m_Held[no] = value;
                    else m_Held.Remove(no);
                }
            }

            public void ReleaseHold(int no)
            {
                lock (m_Values) { m_Held.Remove(no); }
            }

            /// <summary>The numbers of the held bits, at most nMax of them.</summary>
            public int[] GetHoldArray(int nMax)
            {
                lock (m_Values)
                {
                    List<int> held = new List<int>();
                    foreach (int no in m_Held.Keys)
                    {
                        if (held.Count >= nMax) break;
                        held.Add(no);
                    }
                    return held.ToArray();
                }
            }

            internal void ReleaseAll()
            {
                lock (m_Values) { m_Held.Clear(); }
            }
        }

        public sealed class RegisterTable
        {
            private readonly Dictionary<int, int> m_Values = new Dictionary<int, int>();
            private readonly Dictionary<int, string> m_Strings = new Dictionary<int, string>();
            private readonly int m_nLength;

            public RegisterTable(int nLength)
            {
                m_nLength = nLength;
            }

            public int Length
            {
                get { return m_nLength; }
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

            public int[] Dump(int nStart, int nCount)
            {
                int[] values = new int[nCount];
                for (int i = 0; i < nCount; i++) values[i] = this[nStart + i];
                return values;
            }

            public string GetString(int no)
            {
                lock (m_Strings) { string value; return m_Strings.TryGetValue(no, out value) ? value : ""; }
            }

            public void PutString(int no, string szValue)
            {
                lock (m_Strings) { m_Strings[no] = szValue == null ? "" : szValue; }
            }
        }

        public class TPlcTimer
        {
            public int Setting;
            public int Elapse;
        }

        public class TPlcCounter
        {
            public int Setting;
            public int Count;
        }

        public sealed class TimerTable
        {
            private readonly TPlcTimer[] m_Timers;

            public TimerTable(int nLength)
            {
                m_Timers = new TPlcTimer[nLength];
                for (int i = 0; i < nLength; i++) m_Timers[i] = new TPlcTimer();
            }

            public int Length
            {
                get { return m_Timers.Length; }
            }

            public TPlcTimer this[int no]
            {
                get { return m_Timers[no]; }
            }

            public TPlcTimer[] Dump(int nStart, int nCount)
            {
                TPlcTimer[] values = new TPlcTimer[nCount];
                Array.Copy(m_Timers, nStart, values, 0, nCount);
                return values;
            }
        }

        public sealed class CounterTable
        {
            private readonly TPlcCounter[] m_Counters;

            public CounterTable(int nLength)
            {
                m_Counters = new TPlcCounter[nLength];
                for (int i = 0; i < nLength; i++) m_Counters[i] = new TPlcCounter();
            }

            public int Length
            {
                get { return m_Counters.Length; }
            }

            public TPlcCounter this[int no]
            {
                get { return m_Counters[no]; }
            }

            public TPlcCounter[] Dump(int nStart, int nCount)
            {
                TPlcCounter[] values = new TPlcCounter[nCount];
                Array.Copy(m_Counters, nStart, values, 0, nCount);
                return values;
            }
        }
    }
}
