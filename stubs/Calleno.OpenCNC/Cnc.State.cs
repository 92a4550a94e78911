// Stand-in: the kernel's state (Cnc.State): state variables (Cnc.State[no], Polling(no)), mode, status,
// the programs of each axis group and the relative positions, kept in memory; never written reads 0 or "".
using System.Collections.Generic;
using System;

namespace Calleno.OpenCNC
{
    public static partial class Cnc
    {
        public enum ECncMode
        {
            ProgramEdit = 0,
            Auto = 1,
            AUTO = 1,
            MDI = 2,
            MachineAdjust = 3
        }

        public enum ECncStatus
        {
            Off = 0,
            Ready = 1,
            CycleStart = 2,
            CYCLE_START = 2,
            FeedHold = 3,
            BStop = 4,
            Busy_On = 5
        }

        public enum EState
        {
            stLIU8_PD40_1_AD = 200
        }

        public static readonly StateTable State = new StateTable();

        public sealed partial class StateTable
        {
            private readonly Dictionary<int, int> m_Values = new Dictionary<int, int>();
            private readonly Dictionary<int, string> m_CurrentExeProgram = new Dictionary<int, string>();
            private readonly Dictionary<int, string> m_MainProgram = new Dictionary<int, string>();
            private readonly Dictionary<int, string> m_SysMainProgram = new Dictionary<int, string>();
            private readonly Dictionary<int, int> m_BlockLineNo = new Dictionary<int, int>();
            private ECncMode m_eCncMode = ECncMode.ProgramEdit;
            private ECncStatus m_eCncStatus = ECncStatus.Ready;

            /// <summary>The relative position of each axis.</summary>
            public readonly int[] RelativePosition = new int[32];

            /// <summary>The decimal digits shown for each spindle's speed.</summary>
            public readonly int[] SpindleDispUnit = new int[32];

            public int this[int no]
            {
                get { lock (m_Values) { int value; m_Values.TryGetValue(no, out value); return value; } }
                set { lock (m_Values) { m_Values[no] = value; } }
            }

            public int Polling(int no)
            {
                return this[no];
            }

            public ECncMode CncMode
            {
                get { return m_eCncMode; }
                set { m_eCncMode = value; }
            }

            public ECncStatus CncStatus
            {
                get { return m_eCncStatus; }
                set { m_eCncStatus = value; }
            }

            public string CurrentExeProgram(int nGroup)
            {
                return Get(m_CurrentExeProgram, nGroup);
            }

            public string MainProgram(int nGroup)
            {
                return Get(m_MainProgram, nGroup);
            }

            public string SysMainProgram(int nGroup)
            {
                return Get(m_SysMainProgram, nGroup);
            }

            public int CurrentExecuteBlockLineno(int nGroup)
            {
                lock (m_BlockLineNo) { int value; m_BlockLineNo.TryGetValue(nGroup, out value); return value; }
            }

            internal void SetProgram(int nGroup, string szName, int nLineNo)
            {
                lock (m_MainProgram)
                {
                    m_MainProgram[nGroup] = szName;
                    m_SysMainProgram[nGroup] = szName;
                    m_CurrentExeProgram[nGroup] = szName;
                }
                lock (m_BlockLineNo) { m_BlockLineNo[nGroup] = nLineNo; }
            }

            internal void SetBlockLineNo(int nGroup, int nLineNo)
            {
                lock (m_BlockLineNo) { m_BlockLineNo[nGroup] = nLineNo; }
            }

            private string Get(Dictionary<int, string> table, int nGroup)
            {
                lock (m_MainProgram) { string value; return table.TryGetValue(nGroup, out value) ? value : ""; }
            }
        }
    }

    public static partial class Cnc
    {
        public sealed partial class StateTable
        {
            private static readonly DateTime m_PowerOn = DateTime.Now;

            /// <summary>T_TIME: the seconds since power-on; the other device types read 0.</summary>
            public int this[Device_Type eType]
            {
                get { return eType == Device_Type.T_TIME ? (int)(DateTime.Now - m_PowerOn).TotalSeconds : 0; }
            }

            public int Polling(Device_Type eType)
            {
                return this[eType];
            }

            /// <summary>T_MAIN: the program axes group 1 runs.</summary>
            public string CurrentExeProgram(Device_Type eType)
            {
                return CurrentExeProgram(1);
            }
        }
    }
}
