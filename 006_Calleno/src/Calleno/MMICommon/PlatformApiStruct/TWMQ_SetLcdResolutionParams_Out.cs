/*
 * Carries only the status of a set-LCD-resolution call.
 */
namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct TWMQ_SetLcdResolutionParams_Out
    {
        public PlatformApiEnum.PAPI_STATUS hr;
    }
}
