/*
 * Describes a write of nSize bytes from the caller's buffer at lpBuffer into FRAM at nAddr, with
 * the status in hr.
 */
using Calleno.MMICommon;
using Calleno.MMICommon.PlatformApiEnum;

namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_FramWriteByteArrayParams
    {
        public PAPI_STATUS hr;
        public uint nAddr;
        public uint nSize;
        public unsafe byte* lpBuffer;
    };
}
