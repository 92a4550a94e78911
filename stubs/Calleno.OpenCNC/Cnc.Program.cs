// Stand-in: the kernel's program control. It holds no interpreter: a program is assigned and its
// start line kept, blocks sent for execution are kept in order (ExecutedBlocks), a cycle start ends at once.
using System.Collections.Generic;

namespace Calleno.OpenCNC
{
    public static partial class Cnc
    {
        private static readonly List<string> m_ExecutedBlocks = new List<string>();
        private static readonly Dictionary<int, int> m_BreakLineNo = new Dictionary<int, int>();

        /// <summary>The program open in the editor; the kernel keeps its name in a registry variable (EditProgramNameNo).</summary>
        public static string EditProgramName
        {
            get { return RegistryVar.GetString(EditProgramNameNo); }
            set { RegistryVar.PutString(EditProgramNameNo, value); }
        }

        /// <summary>The blocks given to ExecuteBlocks and DNC.PutBlocks, oldest first.</summary>
        public static string[] ExecutedBlocks
        {
            get { lock (m_ExecutedBlocks) { return m_ExecutedBlocks.ToArray(); } }
        }

        public static void AssignMainProgram(int nGroup, string szProgram, int nMode, int nStartLine)
        {
            State.SetProgram(nGroup, szProgram == null ? "" : szProgram, nStartLine);
        }

        public static void ExecuteBlocks(string szBlocks)
        {
            lock (m_ExecutedBlocks) { m_ExecutedBlocks.Add(szBlocks); }
        }

        public static void PutBreakLineNo(int nGroup, int nNcode, int nLineNo)
        {
            lock (m_BreakLineNo) { m_BreakLineNo[nGroup] = nLineNo; }
            State.SetBlockLineNo(nGroup, nLineNo);
        }

        public static void CycleStart()
        {
        }

        public static void ResetCNC()
        {
            State.CncStatus = ECncStatus.Ready;
            if (Alarm.Clear()) Simulate.AlarmChanged();
            Simulate.ResetHappen();
        }

        public static void Restart(int nMode, int nTimeout, bool bResetParam, bool bWait)
        {
            ResetCNC();
        }

        public static void ClearHint()
        {
        }

        public static void NcStartControlSystem()
        {
            State.CncStatus = ECncStatus.Ready;
        }

        /// <summary>Sets the machine position of axis nAxisID (from 1): state 100 + nAxisID, where the
        /// screens read it.</summary>
        public static void NcSetMachinePosition(int nAxisID, int nPosition)
        {
            State[100 + nAxisID] = nPosition;
        }

        /// <summary>
        /// The kernel's DNC buffer, which the MMI fills while it has room: blocks put in are run at once
        /// (ExecutedBlocks) as a cycle is here, so the buffer's whole room stays free.
        /// </summary>
        public static class DNC
        {
            private const int BufferRoom = 64 * 1024;

            /// <summary>The free room of the buffer, in characters.</summary>
            public static int GetBufferSize()
            {
                return BufferRoom;
            }

            public static void PutBlocks(string szBlocks)
            {
                ExecuteBlocks(szBlocks);
            }

            public static void Reset()
            {
            }
        }
    }
}
