/*
 * Hands a caller-owned buffer and its byte length to an FPGA download call, with the status
 * returned in hr.
 */
using System;

namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_FPGADownloadParams
    {
        public PlatformApiEnum.PAPI_STATUS hr;
        public IntPtr lpBuffer;
        public uint nBufferLength;

    }
}
