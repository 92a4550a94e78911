namespace Calleno.MMICommon.PlatformApiStruct
{
    /// <summary>
    /// Width and height are mapped onto ScrResolution by the caller.
    /// </summary>
    public struct TWMQ_GetLcdResolutionParams_Out
    {
        public PlatformApiEnum.PAPI_STATUS hr;
        public uint nWidth;         // convert to enumerator ScrResolution
        public uint nHeight;         // convert to enumerator ScrResolution
    }
}
