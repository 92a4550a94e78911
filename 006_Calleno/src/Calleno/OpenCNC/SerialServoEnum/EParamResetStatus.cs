/*
 * Parameter reset state: FAIL is zero, SUCCESS is one and PROCESSING is two.
 */
namespace Calleno.OpenCNC.SerialServoEnum
{
    public enum EParamResetStatus
    {
        FAIL = 0,
        SUCCESS = 1,
        PROCESSING = 2
    }
}
