/*
 * Output half of a raw 16-bit read: the status and a pointer that receives the value.
 */
using Calleno.MMICommon.PlatformApiEnum;

namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_RawMemReadWordParams_Out
    {
        public PAPI_STATUS hr;
        public unsafe ushort* lpnVal;
    };
}
