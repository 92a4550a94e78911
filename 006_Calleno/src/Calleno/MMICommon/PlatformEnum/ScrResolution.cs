namespace Calleno.MMICommon.PlatformEnum
{
    /// <summary>
    /// Only E800x480 notes that a reboot is needed on first run.
    /// </summary>
    public enum ScrResolution
    {
        E800x600 = 0,   // Only one mode show
        E1024x768 = 1,  // Only one mode show
        E800x480 = 2,   // First time to run need to reboot to setup.
        Custom = 3      // reserved for special product. ex: 973MT.
    }
}
