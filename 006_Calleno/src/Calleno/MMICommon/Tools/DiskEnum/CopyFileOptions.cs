/*
 * Bit flags for copy options, combined with |; All sets every named bit, so 0x1 | 0x2 | 0x8 gives
 * 0xB, and the value 0x4 has no name here.
 */
using System;

namespace Calleno.MMICommon.Tools.DiskEnum
{
    [Flags]
    public enum CopyFileOptions : int
    {
        None = 0,
        FailIfDestinationExists = 0x00000001,
        Restartable = 0x00000002,
        AllowDecryptedDestination = 0x00000008,
        All = (FailIfDestinationExists | Restartable | AllowDecryptedDestination)
    };
}
