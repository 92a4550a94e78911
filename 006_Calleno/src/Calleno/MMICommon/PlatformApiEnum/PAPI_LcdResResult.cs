/*
 * Result codes for LCD resolution requests: success, not supported, or a read/write failure.
 */
namespace Calleno.MMICommon.PlatformApiEnum
{
    public enum PAPI_LcdResResult
    {
        Success = 0,
        NotSupport = 1,
        ReadWriteFail = 2,
    };
}
