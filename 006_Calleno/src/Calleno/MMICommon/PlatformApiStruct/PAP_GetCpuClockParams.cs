/*
 * Holds the status and a pointer that receives the CPU clock value.
 */
using Calleno.MMICommon;
using Calleno.MMICommon.PlatformApiEnum;

namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_GetCpuClockParams
    {
        public PAPI_STATUS hr;
        public unsafe uint* lpnCpuClock;
    };
}
