/*
 * Writes the single byte nVal to FRAM address nAddr; the value travels inline, not through a
 * pointer as in the read.
 */
using Calleno.MMICommon;
using Calleno.MMICommon.PlatformApiEnum;

namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_FramWriteByteParams
    {
        public PAPI_STATUS hr;
        public uint nAddr;
        public byte nVal;
    };
}
