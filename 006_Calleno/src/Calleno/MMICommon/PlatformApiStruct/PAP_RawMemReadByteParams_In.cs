/*
 * Input half of a raw one-byte memory read, holding only the address.
 */
using Calleno.MMICommon.PlatformApiEnum;

namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_RawMemReadByteParams_In
    {
        public uint nAddr;
    };
}
