/*
 * Builds a filtered, sorted file list for one CNC folder and returns per-row strings (type, name,
 * size, date, description) to a caller by index. SetPathFilter stores the folder and filter and
 * rebuilds at once: BuildFileList clears both lists and calls AddFileList. AddFileList takes the
 * folder listing from the CNC, drops directories and .1, .2 and .HMF files, and keeps files
 * matching any ';'-separated pattern. It then sorts them in the order configured in MMIConfig. The
 * getters index subdirectories first and files after them, and return "" outside that range.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools.DiskEnum;
using Calleno.MMICommon.Tools;
using FILETIME = Calleno.OpenCNC.FILETIME;


namespace Calleno.MMICommon.OBControl
{
    public class OBDipoleFileListData
    {
        /// <summary>
        /// Directory bit of the Win32 file attributes; entries with it set are left out of the file
        /// list.
        /// </summary>
        private const uint FILE_ATTRIBUTE_DIRECTORY = 16;

        /// <summary>
        /// GetFileDate calls these two Coredll.dll functions in sequence: UTC file time to local
        /// file time, then to calendar fields.
        /// </summary>
        [DllImport("Coredll.dll", EntryPoint = "FileTimeToLocalFileTime", SetLastError = true)]
        private static extern int FileTimeToLocalFileTime(ref FILETIME FileTime, ref FILETIME LocalFileTime);
        [DllImport("Coredll.dll", EntryPoint = "FileTimeToSystemTime", SetLastError = true)]
        private static extern int FileTimeToSystemTime(ref FILETIME FileTime, ref SYSTEMTIME SystemTime);

        /// <summary>
        /// Field order and widths follow the Win32 SYSTEMTIME layout, which the native call fills
        /// by reference.
        /// </summary>
        public struct SYSTEMTIME
        {
            public ushort wYear;
            public ushort wMonth;
            public ushort wDayOfWeek;
            public ushort wDay;
            public ushort wHour;
            public ushort wMinute;
            public ushort wSecond;
            public ushort wMilliseconds;
        }

        /// <summary>
        /// Culture-sensitive comparison of file names, giving A to Z order.
        /// </summary>
        public class myNameCompare : IComparer<TMyFileInfo>
        {
            public int Compare(TMyFileInfo x, TMyFileInfo y)
            {
                return String.Compare(x.cFileName, y.cFileName);
            }
        }
        /// <summary>
        /// Orders by nFileSizeHigh * 34 + nFileSizeLow, smallest first, computed in UInt32
        /// arithmetic; GetFileSize shows the same value.
        /// </summary>
        public class mySizeCompare : IComparer<TMyFileInfo>
        {
            public int Compare(TMyFileInfo x, TMyFileInfo y)
            {
                UInt32 szFileSizeMax = (UInt32)34;
                UInt32 X = x.nFileSizeHigh * szFileSizeMax + x.nFileSizeLow;
                UInt32 Y = y.nFileSizeHigh * szFileSizeMax + y.nFileSizeLow;
                if (X > Y)
                {
                    return 1;
                }
                if (X == Y)
                {
                    return 0;
                }
                if (X < Y)
                {
                    return -1;
                }
                return 0;
            }
        }
        /// <summary>
        /// Compares the last-write FILETIME, high word first and then low word. It returns -1 when
        /// x is later, so a sort puts the newest file first.
        /// </summary>
        public class myDateCompare : IComparer<TMyFileInfo>
        {
            public int Compare(TMyFileInfo x, TMyFileInfo y)
            {
                if (x.ftLastWriteTime.dwHighDateTime > y.ftLastWriteTime.dwHighDateTime)
                {
                    return -1;
                }
                if (x.ftLastWriteTime.dwHighDateTime == y.ftLastWriteTime.dwHighDateTime)
                {
                    if (x.ftLastWriteTime.dwLowDateTime > y.ftLastWriteTime.dwLowDateTime)
                    {
                        return -1;
                    }
                    if (x.ftLastWriteTime.dwLowDateTime == y.ftLastWriteTime.dwLowDateTime)
                    {
                        return 0;
                    }
                    if (x.ftLastWriteTime.dwLowDateTime < y.ftLastWriteTime.dwLowDateTime)
                    {
                        return 1;
                    }
                }
                return 1;
            }
        }
        //輸入參數
        private String m_Path = @"\";
        /// <summary>
        /// m_Path, m_Filter and m_bTopFolder are set together by SetPathFilter. The filter is a
        /// ';'-separated list such as "*.nc;*.txt", where "*.*" matches every file and "*." matches
        /// names with no dot.
        /// </summary>
        private String m_Filter = "*.*";
        private bool m_bTopFolder = true;

        //輸出參數(目錄檔案)
        private List<TMyFileInfo> m_FileList;
        private List<string> m_SubDirList;
        private bool m_bShowSubDir;
        public List<TMyFileInfo> FileList
        {
            get { return m_FileList; }
        }
        public List<string> SubDirList
        {
            get { return m_SubDirList; }
        }
        public bool bShowSubDir
        {
            get { return m_bShowSubDir; }
            set { m_bShowSubDir = value; }
        }
        public bool TopFolder
        {
            get { return m_bTopFolder; }
            set { m_bTopFolder = value; }
        }
        public OBDipoleFileListData()
        {
            m_FileList = new List<TMyFileInfo>();
            m_SubDirList = new List<string>();
        }
        /// <summary>
        /// A null path or filter leaves the current list unchanged. Otherwise the list is rebuilt
        /// at once, so the getters reflect the new folder as soon as this returns.
        /// </summary>
        public void SetPathFilter(string DirPath, string Filter, bool IsTopFolder)
        {
            if (DirPath == null || Filter == null)
                return;
            m_bTopFolder = IsTopFolder;
            m_Path = DirPath;
            m_Filter = Filter;
            this.BuildFileList();
        }
        /// <summary>
        /// Indices run over subdirectories first, then files: an index below SubDirList.Count gives
        /// "SubDir", one below the combined count gives "File", and anything past that gives "".
        /// </summary>
        public string GetItemType(Int32 Index)
        {
            if (Index >= (m_SubDirList.Count + m_FileList.Count))
                return "";

            if (Index < m_SubDirList.Count)
                return "SubDir";
            else
                return "File";                
        }
        /// <summary>
        /// This and the other file getters return "" for an index in the subdirectory range or past
        /// the end, instead of throwing.
        /// </summary>
        public string GetFileName(Int32 Index)
        {
            if (Index < m_SubDirList.Count || Index >= (m_SubDirList.Count + m_FileList.Count))
                return "";
            else
                return m_FileList[Index].cFileName;
        }
        public string GetFileSize(Int32 Index)
        {
            // Uses the same combined value as mySizeCompare, so the shown size agrees with the
            // size sort order.
            UInt32 szFileSizeMax = (UInt32)34;
            if (Index < m_SubDirList.Count || Index >= (m_SubDirList.Count + m_FileList.Count))
                return "";
            else
                return (m_FileList[Index].nFileSizeHigh * szFileSizeMax + m_FileList[Index].nFileSizeLow).ToString();
        }
        public string GetFileDate(Int32 Index)
        {
            if (Index < m_SubDirList.Count || Index >= (m_SubDirList.Count + m_FileList.Count))
                return "";
            FILETIME filetimeFileTime = m_FileList[Index].ftLastWriteTime;//最後一次修改的日期

            FILETIME filetimeLocalFileTime = new FILETIME();
            SYSTEMTIME systimeSystemTime = new SYSTEMTIME();
            // FILETIME is UTC; it is converted to local time first and then split into calendar
            // fields.
            FileTimeToLocalFileTime(ref filetimeFileTime, ref filetimeLocalFileTime);
            FileTimeToSystemTime(ref filetimeLocalFileTime, ref systimeSystemTime);

            // Prints year/month/day hour:minute:second without zero padding.
            return string.Format("{0}/{1}/{2} {3}:{4}:{5}", systimeSystemTime.wYear, systimeSystemTime.wMonth, systimeSystemTime.wDay, systimeSystemTime.wHour, systimeSystemTime.wMinute, systimeSystemTime.wSecond);
        }
        public string GetFileDescription(Int32 Index)
        {
            if (Index < m_SubDirList.Count || Index >= (m_SubDirList.Count + m_FileList.Count))
                return "";
            else
                return m_FileList[Index].FileDescription;
        }
        /// <summary>
        /// Both lists are cleared before reading, so an error leaves them empty or partly filled. A
        /// missing folder shows the DiskNotReady message, and any other exception is swallowed.
        /// </summary>
        private void BuildFileList()
        {
            try
            {
                m_FileList.Clear();
                m_SubDirList.Clear();

                // An empty path yields an empty list.
                if (m_Path.Length == 0)
                    return;
                // If "*.*" appears anywhere in the filter, the other patterns are dropped, since
                // every file would match anyway.
                if (m_Filter.IndexOf(@"*.*") >= 0)
                {
                    AddFileList(m_Path, @"*.*", MMIConfig.FileListSortingType);
                }
                else
                {
                    AddFileList(m_Path, m_Filter, MMIConfig.FileListSortingType);
                }
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                ShowMessageBox.Show(OpenCNC.ResMap.Lookup("MMI::DiskNotReady"));
            }
            catch
            { 
            }
        }
        private void AddFileList(string szDir, string filter, MMIConfig.EFileListSortingType sortType)
        {
            // The listing comes from the CNC through Cnc.GetCncDirFilesInfo rather than from
            // System.IO.
            TMyFileInfo[] Fileinfo = Calleno.OpenCNC.Cnc.GetCncDirFilesInfo(szDir);
            List<string> listFilter = new List<string>();
            // Repeated patterns are removed, so "*.nc;*.nc" is checked once.
            string[] split = filter.Split(";".ToCharArray());
            int i;
            for (i = 0; i < split.Length; i++)
            {
                if (listFilter.Exists(delegate(string splitData) { return splitData == split[i]; }) == false)
                {
                    listFilter.Add(split[i]);

                }
            }

            for (i = 0; i < Fileinfo.Length; i++)
            {
                // Directories are skipped, and so are files whose extension is .1, .2 or .HMF.
                if (((Fileinfo[i].dwFileAttributes & FILE_ATTRIBUTE_DIRECTORY) == FILE_ATTRIBUTE_DIRECTORY) == false)
                {
                    string strFileName = Fileinfo[i].cFileName;
                    //排除 ".1" ".2" ".HMF"
                    if (Str.Equ(Disk.File.Ext(strFileName), ".1") || Str.Equ(Disk.File.Ext(strFileName), ".2") || Str.Equ(Disk.File.Ext(strFileName), ".HMF", true))
                        continue;
                    for (int j = 0; j < listFilter.Count; j++)
                    {
                        string strFilter = listFilter[j].Trim();
                        // Patterns are trimmed before use. "*." keeps names with no dot and "*.*"
                        // keeps all files. Any other pattern keeps a file whose extension equals
                        // the pattern's, so "*.nc" keeps O1.nc.
                        if (strFilter == "*.")
                        {
                            if (strFileName.IndexOf(".") < 0)
                            {
                                m_FileList.Add(Fileinfo[i]);
                            }
                        }
                        else if (strFilter == "*.*")
                        {
                            m_FileList.Add(Fileinfo[i]);
                        }
                        else
                        {
                            if (Str.Equ(Calleno.MMICommon.Tools.Disk.File.Ext(strFileName), Calleno.MMICommon.Tools.Disk.File.Ext(strFilter)))
                            {
                                m_FileList.Add(Fileinfo[i]);
                            }
                        }
                    }
                }
            }
            // Both directions of each pair run the same sort; the opposite direction then reverses the list.
            switch (sortType)
            {
                    // The sort type is read from MMIConfig.FileListSortingType on each rebuild; a
                    // value outside these six leaves the files in listing order.
                    case MMIConfig.EFileListSortingType.ByName_AtoZ:
                    case MMIConfig.EFileListSortingType.ByName_ZtoA:
                        SortByName(m_FileList);
                        if (sortType == MMIConfig.EFileListSortingType.ByName_ZtoA)
                            m_FileList.Reverse();
                    break;
                    // myDateCompare already puts the newest file first, so LateToEarly needs no
                    // reverse and EarlyToLate reverses the list.
                    case MMIConfig.EFileListSortingType.ByDate_LateToEarly:
                    case MMIConfig.EFileListSortingType.ByDate_EarlyToLate:
                    SortByDate(m_FileList);
                    if (sortType == MMIConfig.EFileListSortingType.ByDate_EarlyToLate)
                        m_FileList.Reverse();
                    break;
                    case MMIConfig.EFileListSortingType.BySize_SmallToBig:
                    case MMIConfig.EFileListSortingType.BySize_BigToSmall:
                        SortBySize(m_FileList);
                        if (sortType == MMIConfig.EFileListSortingType.BySize_BigToSmall)
                            m_FileList.Reverse();
                    break;
            }
        }
        private void SortByName(List<TMyFileInfo> filinfo)
        {
            myNameCompare myCompare = new myNameCompare();
            filinfo.Sort(myCompare);
        }
        private void SortBySize(List<TMyFileInfo> filinfo)
        {
            mySizeCompare myCompare = new mySizeCompare();
            filinfo.Sort(myCompare);
        }
        private void SortByDate(List<TMyFileInfo> filinfo)
        {
            myDateCompare myCompare = new myDateCompare();
            filinfo.Sort(myCompare);
        }
        /// <summary>
        /// ASCII names are returned unchanged. Otherwise the name's encoding is detected, the full
        /// path is converted to Unicode, and the folder is moved there without overwriting. When
        /// CheckAndMove returns a non-empty path the result points at it; otherwise the original is
        /// returned.
        /// </summary>
        private System.IO.DirectoryInfo CheckAndReNameToUnicodeDir(System.IO.DirectoryInfo DirData)
        {
            string strNewPath = "";
            if (Utility.isStrASCII(DirData.Name) == true)
            {
                return DirData;
            }
            switch (Utility.GetStrEncodeType(DirData.Name))
            {
                case Utility.EStrEncodeType.TYPE_ANSI:
                    strNewPath = Utility.StrANSIToUnicode(DirData.FullName);
                    strNewPath = Disk.Dir.CheckAndMove(DirData.FullName, strNewPath, EDirectoryOP.NonOverWrite);
                    if (strNewPath.Length != 0)
                    {
                        DirData = new System.IO.DirectoryInfo(strNewPath);
                    }
                    break;
                case Utility.EStrEncodeType.TYPE_UTF8:
                    strNewPath = Utility.StrUTF8ToUnicode(DirData.FullName);
                    strNewPath = Disk.Dir.CheckAndMove(DirData.FullName, strNewPath, EDirectoryOP.NonOverWrite);
                    if (strNewPath.Length != 0)
                    {
                        DirData = new System.IO.DirectoryInfo(strNewPath);
                    }
                    break;
            }
            return DirData;
        }

        /// <summary>
        /// Works like the directory version, but only the file name is converted and rejoined to
        /// its folder before the move.
        /// </summary>
        private System.IO.FileInfo CheckAndReNameToUnicodeFile(System.IO.FileInfo FileData)
        {
            string strNewPath = "";
            if (Utility.isStrASCII(FileData.Name) == true)
            {
                return FileData;
            }
            switch ( Utility.GetStrEncodeType(FileData.Name))
            {
                case Utility.EStrEncodeType.TYPE_ANSI:
                    strNewPath = FileData.DirectoryName + @"\" + Utility.StrANSIToUnicode(FileData.Name);
                    strNewPath = Disk.File.CheckAndMove(FileData.FullName, strNewPath, EFileOP.NonOverWrite);
                    if( strNewPath.Length != 0 )
                    {
                        FileData = new System.IO.FileInfo(strNewPath);
                    }
                    break;
                case Utility.EStrEncodeType.TYPE_UTF8:
                    strNewPath = FileData.DirectoryName + @"\" + Utility.StrUTF8ToUnicode(FileData.Name);
                    strNewPath = Disk.File.CheckAndMove(FileData.FullName, strNewPath, EFileOP.NonOverWrite);
                    if (strNewPath.Length != 0)
                    {
                        FileData = new System.IO.FileInfo(strNewPath);
                    }
                    break;
            }
            return FileData;
        }
    }
}
