/*
 * Function kinds from zero to two; ROT is 2 here but 3 in AxisType, so the two enums cannot be
 * cast into each other.
 */
namespace Calleno.OpenCNC.SerialServoEnum
{
    public enum EFunctionType
    {
        CNC = 0,
        SPLCAx = 1,
        ROT = 2
    }
}
