/*
 * Numbers the devices that platform calls can target, from zero to three.
 */
namespace Calleno.MMICommon.PlatformApiEnum
{
    public enum PAPI_Device
    {
        FRAM = 0,
        CNC2 = 1,
        M2 = 2,
        CPLD = 3,
    }
}
