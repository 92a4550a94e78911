using System;
using System.Runtime.InteropServices;

namespace Calleno.MMICommon.WinApiStruct
{
    /// <summary>
    /// Windows CE FILETIME as the storage structures hold it: two 32-bit halves of a count of
    /// 100 ns intervals.
    /// </summary>
    public struct TFileTime
    {
        public int dwLowDateTime;
        public int dwHighDateTime;
    }

    /// <summary>
    /// STORAGEDEVICEINFO of TStoreInfo: szProfile holds at most 31 characters.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct TStorageDeviceInfo
    {
        public uint cbSize;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string szProfile;
        public uint dwDeviceClass;
        public uint dwDeviceType;
        public uint dwDeviceFlags;
    }

    /// <summary>
    /// SYSTEMTIME of GetLocalTime / SetLocalTime: eight 16-bit fields in this order.
    /// </summary>
    public struct SystemTime
    {
        public short wYear;
        public short wMonth;
        public short wDayOfWeek;
        public short wDay;
        public short wHour;
        public short wMinute;
        public short wSecond;
        public short wMilliseconds;
    }

    /// <summary>
    /// MEMORYSTATUS of GlobalMemoryStatus, sizes in bytes.
    /// </summary>
    public struct MemoryStatus
    {
        public uint Length;
        public uint MemoryLoad;
        public uint TotalPhysical;
        public uint AvailablePhysical;
        public uint TotalPageFile;
        public uint AvailablePageFile;
        public uint TotalVirtual;
        public uint AvailableVirtual;
    }

    /// <summary>
    /// WIN32_FIND_DATA of FindFirstFileW on Windows CE (with dwOID before the name).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WIN32_FIND_DATA
    {
        public uint dwFileAttributes;
        public FILETIME ftCreationTime;
        public FILETIME ftLastAccessTime;
        public FILETIME ftLastWriteTime;
        public uint nFileSizeHigh;
        public uint nFileSizeLow;
        public uint dwOID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string cFileName;
    }

    /// <summary>
    /// SCAN_OPTIONS of TScanParams: which FAT copy to trust and what the scan may fix.
    /// </summary>
    public struct TScanOptions
    {
        public uint dwFatToUse;
        public uint dwFlags;
    }

    /// <summary>
    /// SCAN_RESULTS of fatutil ScanVolumeEx.
    /// </summary>
    public struct TScanResults
    {
        public uint dwTotalErrors;
        public uint dwLostClusters;
        public uint dwLostChains;
        public uint dwInvalidClusters;
        public uint dwInvalidDirs;
        public uint dwInvalidFiles;
        public uint dwPercentFrag;
        public int fErrorNotFixed;
    }

    /// <summary>
    /// SCAN_PARAMS of fatutil ScanVolumeEx: cbSize is Marshal.SizeOf(typeof(TScanParams)); the
    /// two callbacks are function pointers of delegates; sr receives the results.
    /// </summary>
    public struct TScanParams
    {
        public int cbSize;
        public TScanOptions so;
        public TScanResults sr;
        public IntPtr pfnProgress;
        public IntPtr pfnMessage;
    }
}
