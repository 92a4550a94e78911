/*
 * Separates the two processor families: X86 is zero and ARM is one.
 */
namespace Calleno.MMICommon.PlatformEnum
{
    public enum PlatformType
    {
        X86 = 0,
        ARM = 1,

    }
}
