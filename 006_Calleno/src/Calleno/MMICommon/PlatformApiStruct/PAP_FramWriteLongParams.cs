/*
 * Writes one 32-bit value, nVal, inline to FRAM address nAddr.
 */
using Calleno.MMICommon.PlatformApiEnum;

namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_FramWriteLongParams
    {
        public PAPI_STATUS hr;
        public uint nAddr;
        public uint nVal;
    };
}
