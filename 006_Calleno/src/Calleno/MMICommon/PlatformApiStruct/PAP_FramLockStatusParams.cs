/*
 * Holds the status and a pointer that receives the FRAM lock state.
 */
using Calleno.MMICommon.PlatformApiEnum;

namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_FramLockStatusParams
    {
        public PAPI_STATUS hr;
        public unsafe uint* lpbLockStatus;
    };
}
