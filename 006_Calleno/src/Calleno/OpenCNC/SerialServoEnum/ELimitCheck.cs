/*
 * Three-way range check: NOT_ENOUGH is 0, OK is 1 and OVER_RANGE is 2.
 */
namespace Calleno.OpenCNC.SerialServoEnum
{
    public enum ELimitCheck
    {
        NOT_ENOUGH = 0,
        OK = 1,
        OVER_RANGE = 2
    }
}
