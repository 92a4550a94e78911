/*
 * Returns a status and two 32-bit bit arrays from an I/O call.
 */
namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_IOBitArrayParams_Out
    {
        public PlatformApiEnum.PAPI_STATUS hr;
        public uint nIbitArray1;
        public uint nIbitArray2;
    }
}
