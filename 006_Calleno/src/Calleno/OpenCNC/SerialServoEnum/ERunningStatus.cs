/*
 * Run state: STOP is zero and RUNNING is one.
 */
namespace Calleno.OpenCNC.SerialServoEnum
{
    public enum ERunningStatus
    {
        STOP = 0,
        RUNNING = 1
    }
}
