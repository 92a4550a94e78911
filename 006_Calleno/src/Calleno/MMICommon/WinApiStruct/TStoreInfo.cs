/*
 * Lays out storage-device information for unmanaged calls: device and store names, class and type,
 * a nested TStorageDeviceInfo, flags, sector counts and sector size, timestamps, attributes, and
 * partition and mount counts.
 */
using System.Runtime.InteropServices;
//*****************************
//* StoreInfo
//*****************************
namespace Calleno.MMICommon.WinApiStruct
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct TStoreInfo
    {
        public int cbSize;
        /// <summary>
        /// A SizeConst of 8 leaves room for at most seven characters of device name plus the
        /// terminator.
        /// </summary>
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
