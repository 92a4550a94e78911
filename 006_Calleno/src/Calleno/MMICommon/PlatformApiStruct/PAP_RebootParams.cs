/*
 * Holds only the status returned by a reboot call.
 */
using Calleno.MMICommon;
using Calleno.MMICommon.PlatformApiEnum;

namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_RebootParams
    {
        public PAPI_STATUS hr;
    };
}
