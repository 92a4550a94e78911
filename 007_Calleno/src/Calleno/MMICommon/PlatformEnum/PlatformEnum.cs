/*
 * Enumerations that classify the running hardware by platform architecture, CPU family, board
 * hardware ID and screen resolution.
 */
namespace Calleno.MMICommon.PlatformEnum
{
    public enum PlatformType
    {
        X86,
        ARM
    }

    public enum CPUType
    {
        Win32,
        /// <summary>
        /// TMS320DM37x
        /// </summary>
        AM35x,
        /// <summary>
        /// AM335X
        /// </summary>
        AM335x,
        /// <summary>
        /// AM3354 
        /// </summary>
        AM3354,
        ATOM,
        LX,
        PCA6773,
        VX,
        Unknow
    }

    /// <summary>
    /// Members take implicit values from zero in declaration order, so inserting or reordering
    /// entries changes any stored or compared integer; Unknow is last.
    /// </summary>
    public enum HW_ID
    {
        _3A6Av1,
        _3A6Av2,
        _3B6Bv1,
        _3B6Bv2,
        _30GM,
        _HHB,
        _21A,
        _11B,
        _21AH,
        _HC,
        _FC,
        _4in1,
        _FCM3,
        Unknow
    }

    public enum ScrResolution
    {
        E800x600,
        E1024x768,
        E800x480,
        Custom
    }
}
