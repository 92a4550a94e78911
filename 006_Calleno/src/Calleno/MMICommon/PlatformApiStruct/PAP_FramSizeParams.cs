/*
 * Holds the status and a pointer that receives the FRAM size.
 */
using Calleno.MMICommon.PlatformApiEnum;

namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_FramSizeParams
    {
        public PAPI_STATUS hr;
        public unsafe uint* lpnSize;
    };
}
