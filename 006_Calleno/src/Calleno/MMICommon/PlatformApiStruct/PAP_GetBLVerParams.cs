/*
 * Holds the status and a pointer that receives the BL version number.
 */
using Calleno.MMICommon.PlatformApiEnum;

namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_GetBLVerParams
    {
        public PAPI_STATUS hr;
        public unsafe uint* lpnBLVersion;
    };
}
