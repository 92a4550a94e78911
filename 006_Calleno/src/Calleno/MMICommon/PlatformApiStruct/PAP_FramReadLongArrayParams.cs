/*
 * Describes a read of 32-bit FRAM values from nAddr into the uint buffer at lpBuffer, sized by
 * nSize.
 */
using Calleno.MMICommon.PlatformApiEnum;

namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_FramReadLongArrayParams
    {
        public PAPI_STATUS hr;
        public uint nAddr;
        public uint nSize;
        public unsafe uint* lpBuffer;
    };
}
