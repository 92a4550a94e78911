/*
 * One struct serves a whole raw 32-bit read: the address goes in, the value comes out through
 * lpnVal, and the status comes back in hr.
 */
using Calleno.MMICommon.PlatformApiEnum;
namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_RawMemReadLongParams
    {
        public PAPI_STATUS hr;
        public uint nAddr;
        public unsafe uint* lpnVal;
    };
}
