/*
 * Parameter categories numbered implicitly, from NORMAL at zero to MOTION_CTRL at four.
 */
namespace Calleno.OpenCNC.SerialServoEnum
{
    public enum EParamDef
    {
        NORMAL,
        COMMON,
        M3_SPECIAL,
        NOT_DISPLAY,
        MOTION_CTRL
    }
}
