/*
 * Status codes carried in the hr field of the platform-call parameter structs; S_OK, zero, means
 * success.
 */
namespace Calleno.MMICommon.PlatformApiEnum
{
    public enum PAPI_STATUS
    {
        S_NOSUPPORT = -1,
        S_OK = 0,
        S_FALSE = 1,
        S_FAIL = -2147467259,
    }
}
