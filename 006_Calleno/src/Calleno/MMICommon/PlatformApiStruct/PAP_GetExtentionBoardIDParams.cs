/*
 * Passes a buffer and its capacity; the call returns a status and writes the count actually read
 * through lpnLengthRead.
 */
using System;

namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_GetExtentionBoardIDParams
    {
        public PlatformApiEnum.PAPI_STATUS hr;
        public IntPtr lpBuffer;
        public uint nBufferLength;
        public unsafe uint* lpnLengthRead;
    }
}
