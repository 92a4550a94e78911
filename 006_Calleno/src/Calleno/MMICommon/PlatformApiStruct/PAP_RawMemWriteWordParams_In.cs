/*
 * Input half of a raw 16-bit write: the address and the value.
 */
using Calleno.MMICommon.PlatformApiEnum;

namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_RawMemWriteWordParams_In
    {
        public uint nAddr;
        public ushort nVal;
    };
}
