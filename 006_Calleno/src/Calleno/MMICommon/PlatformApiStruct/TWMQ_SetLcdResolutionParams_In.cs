namespace Calleno.MMICommon.PlatformApiStruct
{
    /// <summary>
    /// The requested width and height should correspond to a ScrResolution mode.
    /// </summary>
    public struct TWMQ_SetLcdResolutionParams_In
    {
        public uint nWidth;         // convert to enumerator ScrResolution
        public uint nHeight;         // convert to enumerator ScrResolution
    }
}
