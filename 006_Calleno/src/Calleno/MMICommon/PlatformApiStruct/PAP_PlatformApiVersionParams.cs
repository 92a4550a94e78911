/*
 * Holds the status and a pointer that receives the platform API version number.
 */
using Calleno.MMICommon;
using Calleno.MMICommon.PlatformApiEnum;

namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_PlatformApiVersionParams
    {
        public PAPI_STATUS hr;
        public unsafe uint* lpnApiVersion;
    };
}
