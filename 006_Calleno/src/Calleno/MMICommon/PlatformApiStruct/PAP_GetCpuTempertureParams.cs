/*
 * Holds the status and a pointer that receives the CPU temperature value.
 */
using Calleno.MMICommon;
using Calleno.MMICommon.PlatformApiEnum;

namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_GetCpuTempertureParams
    {
        public PAPI_STATUS hr;
        public unsafe uint* lpnCpuTemperture;
    };
}
