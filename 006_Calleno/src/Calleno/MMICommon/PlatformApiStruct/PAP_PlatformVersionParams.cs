/*
 * Holds the status and a pointer that receives the platform version number.
 */
using Calleno.MMICommon;
using Calleno.MMICommon.PlatformApiEnum;

namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_PlatformVersionParams
    {
        public PAPI_STATUS hr;
        public unsafe uint* lpnVersion;
    };
}
