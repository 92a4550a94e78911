/*
 * Save state numbered implicitly as BUSY 0, FINISHED 1 and FAIL 2, unlike EParamResetStatus, where
 * FAIL is 0.
 */
namespace Calleno.OpenCNC.SerialServoEnum
{
    public enum EParamSaveStatus
    {
        BUSY,
        FINISHED,
        FAIL
    }
}
