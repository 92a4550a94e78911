/*
 * Numbers the known CPU types from zero, with Unknow last at eight.
 */
namespace Calleno.MMICommon.PlatformEnum
{
    public enum CPUType
    {
        Win32 = 0,
        AM35x = 1,
        AM335x = 2,
        AM3354 = 3,
        ATOM = 4,
        LX = 5,
        PCA6773 = 6,
        VX = 7,
        Unknow = 8
    }
}
