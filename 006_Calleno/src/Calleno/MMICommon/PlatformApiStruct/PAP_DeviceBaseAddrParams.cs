/*
 * Passes a device number and a pointer that receives that device's base address, with the status
 * returned in hr.
 */
using Calleno.MMICommon.PlatformApiEnum;

namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_DeviceBaseAddrParams
    {
        public PAPI_STATUS hr;
        public uint nDeviceID;
        public unsafe uint* lpDeviceBaseAddr;
    };
}
