/*
 * Axis kinds; NORMAL_AXIS and AXIS_TAS are aliases of NormalAxis (0), and SPINDLE is an alias of
 * Spindle (1).
 */
namespace Calleno.OpenCNC.SerialServoEnum
{
    public enum AxisType
    {
        NormalAxis = 0,
        Spindle = 1,
        SPLCA = 2,
        ROT = 3,
        LASER = 4,
        NORMAL_AXIS = NormalAxis,
        SPINDLE = Spindle,
        AXIS_TAS = NormalAxis
    }
}
