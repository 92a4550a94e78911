/*
 * Returns a status and writes the hardware identifier through the lpnHW_ID pointer.
 */
namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_GetHW_IDParams
    {
        public PlatformApiEnum.PAPI_STATUS hr;
        public unsafe uint* lpnHW_ID;//according to Calleno.MMICommon.PlatformEnum.HW_ID
    }
}
