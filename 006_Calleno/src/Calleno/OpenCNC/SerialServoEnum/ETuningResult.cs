/*
 * Tuning state: IN_PROCESS is zero, SUCCESS is one, and the values two to seven name abort, alarm
 * and error outcomes.
 */
namespace Calleno.OpenCNC.SerialServoEnum
{
    public enum ETuningResult
    {
        IN_PROCESS = 0,
        SUCCESS = 1,
        ABORT = 2,
        SERVO_ALARM = 3,
        FAIL = 4,
        OPRATION_ERR = 5,
        INTERRUPT_BY_ABNORMAL = 6,
        INERTIA_ESTIMATE_ERR = 7
    }
}
