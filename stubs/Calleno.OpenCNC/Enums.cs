// Stand-in: the kernel's names that the screens Scr_M..Scr_Z call: the MMI device types (Device_Type), the
// timer and registry-variable indexes, the CNC modes, the state, PLC R-register and parameter numbers that the
// run screen reads (the numbers are those of this stand-in's layout; R21, the active axes group, and State 32,
// group 1's line, are the ones the other code reads); Vacant, the value of a page field that holds none (its
// name is what CustomApi.CallenoVacant compares with).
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
}
