/*
 * Output half of a raw byte write, carrying only its status.
 */
using Calleno.MMICommon.PlatformApiEnum;

namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_RawMemWriteByteParams_Out
    {
        public PAPI_STATUS hr;
    };
}
