/*
 * Managed layouts of native structures filled by the store, partition and time calls in WinApi.
 * Sequential layout and fixed-size inline strings keep the field offsets equal to the native ones.
 */
using System.Runtime.InteropServices;

namespace Calleno.MMICommon.WinApiStruct
{
    /// <summary>
    /// The two halves of a 64-bit count: value = ((long)high &lt;&lt; 32) | (uint)low, where the
    /// uint cast stops sign extension.
    /// </summary>
    public struct FILETIME
    {
        public int dwLowDateTime;
        public int dwHighDateTime;
    }

    /// <summary>
    /// szPartitionName, szFileSys and szVolumeName are inline arrays of 32, 32 and 64 characters;
    /// cbSize must equal Marshal.SizeOf before use.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct TPartInfo
    {
        public int cbSize;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string szPartitionName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string szFileSys;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szVolumeName;
        public long snNumSectors;
        public TFileTime ftCreated;
        public TFileTime ftLastModified;
        public uint dwAttributes;
        public byte bPartType;
    }

    /// <summary>
    /// cbSize must also be set here, and names longer than their SizeConst are truncated.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct TStoreInfo
    {
        public int cbSize;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string szDeviceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string szStoreName;
        public uint dwDeviceClass;
        public uint dwDeviceType;
        public TStorageDeviceInfo sdi;
        public uint dwDeviceFlags;
        public ulong snNumSectors;
        public uint dwBytesPerSector;
        public ulong snFreeSectors;
        public ulong snBiggestPartCreatable;
        public TFileTime ftCreated;
        public TFileTime ftLastModified;
        public uint dwAttributes;
        public uint dwPartitionCount;
        public uint dwMountCount;
    }
}
