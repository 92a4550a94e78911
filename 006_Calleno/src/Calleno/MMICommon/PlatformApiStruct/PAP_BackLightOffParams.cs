/*
 * Carries only the status that a backlight-off platform call reports back.
 */
namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_BackLightOffParams
    {
        public PlatformApiEnum.PAPI_STATUS hr;
    };
}
