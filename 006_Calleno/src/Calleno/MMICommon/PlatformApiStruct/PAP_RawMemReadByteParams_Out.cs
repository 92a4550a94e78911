/*
 * Output half of a raw byte read: the status and a pointer that receives the byte.
 */
using Calleno.MMICommon.PlatformApiEnum;

namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_RawMemReadByteParams_Out
    {
        public PAPI_STATUS hr;
        public unsafe byte* lpnVal;
    };
}
