/*
 * Describes a write of 32-bit values from the uint buffer at lpBuffer into FRAM starting at nAddr,
 * sized by nSize, with the status in hr.
 */
using Calleno.MMICommon;
using Calleno.MMICommon.PlatformApiEnum;

namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_FramWriteLongArrayParams
    {
        public PAPI_STATUS hr;
        public uint nAddr;
        public uint nSize;
        public unsafe uint* lpBuffer;
    };
}
