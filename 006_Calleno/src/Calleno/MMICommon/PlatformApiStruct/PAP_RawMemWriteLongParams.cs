/*
 * One struct serves a whole raw 32-bit write: the address, the value and the returned status.
 */
using Calleno.MMICommon.PlatformApiEnum;

namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_RawMemWriteLongParams
    {
        public PAPI_STATUS hr;
        public uint nAddr;
        public uint nVal;
    };
}
