/*
 * Passes an ID buffer and its length; the call returns a status and writes the count actually
 * written through lpnLengthWrite.
 */
using System;

namespace Calleno.MMICommon.PlatformApiStruct
{
    public struct PAP_SetExtentionBoardIDParams
    {
        public PlatformApiEnum.PAPI_STATUS hr;
        public IntPtr lpBuffer;
        public uint nIDLength;
        public unsafe uint* lpnLengthWrite;

    }
}
