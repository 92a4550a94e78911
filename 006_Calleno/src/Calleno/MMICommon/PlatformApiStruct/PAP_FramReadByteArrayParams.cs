/*
 * Describes a read of nSize bytes of FRAM, starting at nAddr, into the caller's buffer at
 * lpBuffer, with the status in hr.
 */
using Calleno.MMICommon;
using Calleno.MMICommon.PlatformApiEnum;

namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_FramReadByteArrayParams
    {
        public PAPI_STATUS hr;
        public uint nAddr;
        public uint nSize;
        public unsafe byte* lpBuffer;
    };
}
