/*
 * Ready flag: NOT_READY is zero and READY is one.
 */
namespace Calleno.OpenCNC.SerialServoEnum
{
    public enum EReadyStatus
    {
        NOT_READY = 0,
        READY = 1,
    }
}
