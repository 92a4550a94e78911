/*
 * Gives the address of one 32-bit FRAM value and a pointer that receives it.
 */
using Calleno.MMICommon.PlatformApiEnum;

namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_FramReadLongParams
    {
        public PAPI_STATUS hr;
        public uint nAddr;
        public unsafe uint* lpnVal;
    };
}
