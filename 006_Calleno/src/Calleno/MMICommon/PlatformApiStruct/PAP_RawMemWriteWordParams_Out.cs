/*
 * Output half of a raw 16-bit write, carrying only its status.
 */
using Calleno.MMICommon.PlatformApiEnum;

namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_RawMemWriteWordParams_Out
    {
        public PAPI_STATUS hr;
    };
}
