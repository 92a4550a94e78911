/*
 * Lays out partition information for unmanaged calls: three fixed-length strings, a sector count,
 * two TFileTime stamps, attributes and a type byte.
 */
using System.Runtime.InteropServices;
//*****************************
//* PartInfo
//*****************************
namespace Calleno.MMICommon.WinApiStruct
{
    /// <summary>
    /// With ByValTStr, SizeConst counts characters, including the terminator, not bytes.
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
}
