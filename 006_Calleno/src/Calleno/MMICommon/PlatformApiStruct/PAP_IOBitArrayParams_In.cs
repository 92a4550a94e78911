/*
 * Carries two 32-bit bit arrays into an I/O call; it has no status field.
 */
namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_IOBitArrayParams_In
    {
        public uint nObitArray1;
        public uint nObitArray2;
    }
}
