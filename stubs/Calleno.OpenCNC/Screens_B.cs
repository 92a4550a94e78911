// Stand-in: the kernel's names that the screens Scr_M..Scr_Z call: the MMI device types (Device_Type) with
// the state reads that take them, the timer and registry-variable indexes, the CNC modes, the state, PLC
// R-register and parameter numbers that the run screen reads (the numbers are those of this stand-in's
// layout; R21, the active axes group, and State 32, group 1's line, are the ones the other code reads),
// and the spindle synchronisation of each axes group (no spindles are coupled: the phase difference
// reads 0; SetDeltaAngle takes the present difference as the group's delta angle); Vacant, the value of a
// page field that holds none (its name is what CustomApi.CallenoVacant compares with).
using System;
using System.Collections.Generic;

namespace Calleno.OpenCNC
{
    public sealed class Vacant
    {
    }

    public enum Device_Type
    {
        T_MAIN,
        T_TIME,
        T_REG
    }

    public enum CncTimerType
    {
        PowerOnTime = 0
    }

    public enum CncRegistryVarIndex
    {
        USER_REG3 = 4603
    }

    public static class CncCntlEnum
    {
        public enum ECncCntlID
        {
            OpMode = 13
        }
    }

    public static class CncControl
    {
        public enum CncMode
        {
            CNC_MODE_EDIT = 0,
            CNC_MODE_AUTO = 1,
            CNC_MODE_MDI = 2,
            CNC_MODE_JOG = 3
        }
    }

    public enum State_InfoItem
    {
        Curr_Line_G1 = 32
    }

    public enum PLC_R_Reserved_1
    {
        Manual_Speed = 16
    }

    public enum PLC_R_Reserved_2
    {
        Run_Cursor_Coord = 21,
        Work_Accumulated_Time = 1012,
        CCD_TRIG_INT_MASK2 = 1013,
        ToolNo_G1 = 1014,
        ToolNo_G2 = 1015,
        ToolNo_G3 = 1016,
        ToolNo_G4 = 1017
    }

    public enum PLC_P_Reserved_3
    {
        Display_Type = 3860,
        G00_Ovr_Display_Type = 3861
    }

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

    public partial class CncDeviceObject
    {
        public CncDeviceObject(Device_Type eType, int nAddress)
            : this(eType == Device_Type.T_REG ? EDevice_Type.DEV_REGISTRY : EDevice_Type.DEV_STATE, nAddress)
        {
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

        public partial class OPLogReader
        {
            public TOPLog[] ReadNext(uint nCount)
            {
                return ReadNext((int)nCount);
            }
        }
    }
}
