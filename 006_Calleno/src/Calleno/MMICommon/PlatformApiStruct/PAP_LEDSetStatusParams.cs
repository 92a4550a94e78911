namespace Calleno.MMICommon.PlatformApiStruct
{
    /// <summary>
    /// nMode uses 0 for on, 1 for off and 2 for blink.
    /// </summary>
    public struct PAP_LEDSetStatusParams
    {
        public PlatformApiEnum.PAPI_STATUS hr;
        public int nID;//according to LED ID
        public int nMode; //0 on,1 off, 2 blink
    }
}
