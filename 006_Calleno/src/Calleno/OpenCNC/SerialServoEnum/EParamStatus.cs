/*
 * Parameter access status; Retrived, Busy and Error are aliases of SUCCESS, BUSY and FAIL.
 */
namespace Calleno.OpenCNC.SerialServoEnum
{
    public enum EParamStatus
    {
        FAIL = 0,
        SUCCESS = 1,
        BUSY = 2,
        EXCEPTION = 3,
        Retrived = SUCCESS,
        Busy = BUSY,
        Error = FAIL
    }
}
