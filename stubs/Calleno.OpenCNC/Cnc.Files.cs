// Stand-in: the kernel's directories and its listing of a directory. The directories lie under \DiskC
// (the run directory's DiskC at run time); a CE path \DiskC\x is read as the path /DiskC/x.
using System;
using System.Collections.Generic;
using System.IO;

namespace Calleno.OpenCNC
{
    public struct FILETIME
    {
        public int dwLowDateTime;
        public int dwHighDateTime;
    }

    public struct TMyFileInfo
    {
        public uint dwFileAttributes;
        public FILETIME ftLastWriteTime;
        public uint nFileSizeHigh;
        public uint nFileSizeLow;
        public string cFileName;
        public string FileDescription;
    }

    public static partial class Cnc
    {
        private static readonly Dictionary<string, string> m_Dirs = NewDirs();

        private static Dictionary<string, string> NewDirs()
        {
            Dictionary<string, string> dirs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            dirs["Shared"] = "\\DiskC";
            dirs["StdMMIResource"] = "StdMMIRes";
            dirs["System"] = "\\DiskC\\OpenCNC";
            dirs["NcFiles"] = "\\DiskC\\OpenCNC\\NcFiles";
            dirs["RegDir"] = "\\DiskC\\OpenCNC\\User";
            dirs["CncCurDir"] = "";
            return dirs;
        }

        /// <summary>A resource directory of the HMI by name; "" for a name the kernel does not know.</summary>
        public static string LookupDirs(string szName)
        {
            string dir;
            return m_Dirs.TryGetValue(szName, out dir) ? dir : "";
        }

        /// <summary>A directory of the CNC by name; "" for a name the kernel does not know.</summary>
        public static string LookupCncDirs(string szName)
        {
            return LookupDirs(szName);
        }

        /// <summary>The files and folders in szDir, as FindFirstFile gives them; none if it is missing.</summary>
        public static TMyFileInfo[] GetCncDirFilesInfo(string szDir)
        {
            List<TMyFileInfo> infos = new List<TMyFileInfo>();
            DirectoryInfo dir = new DirectoryInfo(LocalPath(szDir));
            if (!dir.Exists) return infos.ToArray();
            foreach (FileSystemInfo entry in dir.GetFileSystemInfos())
            {
                TMyFileInfo info = new TMyFileInfo();
                info.dwFileAttributes = (uint)entry.Attributes;
                info.ftLastWriteTime = FileTime(entry.LastWriteTimeUtc);
                long nSize = entry is FileInfo ? ((FileInfo)entry).Length : 0;
                info.nFileSizeHigh = (uint)(nSize >> 32);
                info.nFileSizeLow = (uint)nSize;
                info.cFileName = entry.Name;
                info.FileDescription = "";
                infos.Add(info);
            }
            return infos.ToArray();
        }

        /// <summary>The local path of a CE path: \DiskC\x is /DiskC/x.</summary>
        internal static string LocalPath(string szPath)
        {
            if (Path.DirectorySeparatorChar == '\\') return szPath;
            return szPath.Replace('\\', '/');
        }

        private static FILETIME FileTime(DateTime time)
        {
            long nTime = time.ToFileTimeUtc();
            FILETIME ft = new FILETIME();
            ft.dwLowDateTime = (int)(nTime & 0xFFFFFFFF);
            ft.dwHighDateTime = (int)(nTime >> 32);
            return ft;
        }
    }
}
