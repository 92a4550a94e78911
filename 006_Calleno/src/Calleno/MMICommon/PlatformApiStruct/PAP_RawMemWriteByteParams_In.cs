/*
 * Input half of a raw byte write: the address and the byte value.
 */
using Calleno.MMICommon.PlatformApiEnum;

namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_RawMemWriteByteParams_In
    {
        public uint nAddr;
        public byte nVal;
    };
}
