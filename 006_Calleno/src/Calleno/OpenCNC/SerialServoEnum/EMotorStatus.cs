/*
 * Motor switch state: off is zero and on is one.
 */
namespace Calleno.OpenCNC.SerialServoEnum
{
    public enum EMotorStatus
    {
        SWITCH_OFF = 0,
        SWITCH_ON = 1,
    }
}
