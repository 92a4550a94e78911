/*
 * Gives the address of one FRAM byte and a pointer that receives its value.
 */
using Calleno.MMICommon.PlatformApiEnum;

namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_FramReadByteParams
    {
        public PAPI_STATUS hr;
        public uint nAddr;
        public unsafe byte* lpnVal;
    };
}
