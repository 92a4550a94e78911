/*
 * Builds the listing for a file browser: optional subdirectory names, then the files in one
 * directory that match a semicolon-separated filter. Both are reached through one combined index,
 * with subdirectories first. Each SetPath, SetFilter or SetPathFilter call stores its arguments
 * and rebuilds both lists through buildFileList, which calls AddFileList to match, group and sort
 * the files. SetShowSubDir and isSortByMultiMark take effect only at the next rebuild. Names
 * detected as ANSI or UTF-8 are renamed on disk to Unicode while listing, so listing can change
 * the folder.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Forms;

using System.IO;

using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.OBControl
{
    public class OBFileListData
    {
        /// <summary>
        /// Starting path and filter; nothing is listed until a setter or buildFileList runs.
        /// </summary>
        private string m_szPath = "\\";
        private string m_szFilter = "*.*";
        private bool m_bShowSubDir;
        private bool m_bSortByMultiMark;
        private bool m_bTopFolder = true;
        /// <summary>
        /// FileList holds the matching files in display order; SubDirList holds subdirectory names,
        /// with ".." first when subdirectories are shown. Combined index i means SubDirList[i] when
        /// i &lt; SubDirList.Count, otherwise FileList[i - SubDirList.Count].
        /// </summary>
        public List<FileInfo> FileList = new List<FileInfo>();
        public List<string> SubDirList = new List<string>();

        public OBFileListData() { }
        /// <summary>
        /// When true, files with "$1" in their first five lines are listed ahead of the rest at the
        /// next rebuild.
        /// </summary>
        public bool isSortByMultiMark
        {
            get { return m_bSortByMultiMark; }
            set { m_bSortByMultiMark = value; }
        }
        public bool TopFolder   // OB #293 in MMI : 如果位於top folder就不顯示..
        {
            get { return m_bTopFolder; }
            set { m_bTopFolder = value; }
        }
        /// <summary>
        /// Only stores the flag, so a setter or buildFileList must run afterwards for it to apply.
        /// Returns 1, as every setter here does.
        /// </summary>
        public int SetShowSubDir(bool bShowSubDir)
        {
            m_bShowSubDir = bShowSubDir;
            return (1);
        }
        public int SetPath(string szDirPath)
        {
            m_szPath = szDirPath;
            buildFileList();
            return (1);
        }
        public int SetPath(string szDirPath, bool bTopFolder)
        {
            m_bTopFolder = bTopFolder;
            m_szPath = szDirPath;
            buildFileList();
            return (1);
        }
        /// <summary>
        /// A null filter returns at once, with nothing stored or rebuilt.
        /// </summary>
        public int SetFilter(string szFilter)
        {
            if (szFilter == null) return (1);
            m_szFilter = szFilter;
            buildFileList();
            return (1);
        }
        public int SetFilter(string szFilter, bool bTopFolder)
        {
            if (szFilter == null) return (1);
            m_bTopFolder = bTopFolder;
            m_szFilter = szFilter;
            buildFileList();
            return (1);
        }
        /// <summary>
        /// If either argument is null, nothing is stored or rebuilt.
        /// </summary>
        public int SetPathFilter(string szDirPath, string szFilter)
        {
            if (szDirPath == null || szFilter == null) return (1);
            m_szPath = szDirPath;
            m_szFilter = szFilter;
            buildFileList();
            return (1);
        }
        public int SetPathFilter(string szDirPath, string szFilter, bool bTopFolder)
        {
            if (szDirPath == null || szFilter == null) return (1);
            m_bTopFolder = bTopFolder;
            m_szPath = szDirPath;
            m_szFilter = szFilter;
            buildFileList();
            return (1);
        }
        /// <summary>
        /// List.Sort is not stable, so files with equal keys may come out in any order.
        /// </summary>
        public void SortByName(List<FileInfo> filinfo)
        {
            OBFileListData.myNameCompare nameCmp = new OBFileListData.myNameCompare();
            filinfo.Sort(nameCmp);
        }
        public void SortBySize(List<FileInfo> filinfo)
        {
            OBFileListData.mySizeCompare sizeCmp = new OBFileListData.mySizeCompare();
            filinfo.Sort(sizeCmp);
        }
        public void SortByDate(List<FileInfo> filinfo)
        {
            OBFileListData.myDateCompare dateCmp = new OBFileListData.myDateCompare();
            filinfo.Sort(dateCmp);
        }
        /// <summary>
        /// Clears both lists first, so an empty or missing path gives an empty listing.
        /// Subdirectory names are sorted in default string order, then ".." is put at index 0. Any
        /// filter that contains "*.*" is replaced as a whole by "*.*", so "*.nc;*.*" lists every
        /// file. A missing directory during the scan shows the disk-not-ready message. Other
        /// exceptions are swallowed and leave the lists as far as they were filled.
        /// </summary>
        public void buildFileList()
        {
            try
            {
                FileList.Clear();
                SubDirList.Clear();

                if (m_szPath.Length == 0) return;
                if (Directory.Exists(m_szPath) == false) return;
                DirectoryInfo di = new DirectoryInfo(m_szPath);

                if (m_bShowSubDir)
                {
                    DirectoryInfo[] diiCollection = di.GetDirectories();
                    for (int i = 0; i < diiCollection.Length; i++)
                    {
                        // The entry is replaced by the renamed directory, so the listed name is
                        // the Unicode one when renaming succeeds.
                        diiCollection[i] = CheckAndReNameToUnicodeDir(diiCollection[i]);
                        SubDirList.Add(diiCollection[i].Name);
                    }
                    SubDirList.Sort();
                    SubDirList.Insert(0, "..");
                }
                if (m_szFilter.IndexOf("*.*") >= 0)
                    AddFileList(di, "*.*", isSortByMultiMark, MMIConfig.FileListSortingType);
                else
                    AddFileList(di, m_szFilter, isSortByMultiMark, MMIConfig.FileListSortingType);

            }
            catch (DirectoryNotFoundException)
            {
                ShowMessageBox.Show(Calleno.OpenCNC.ResMap.Lookup("MMI::DiskNotReady"));
            }
            catch
            {
            }
        }
        /// <summary>
        /// Returns "SubDir" for indices within SubDirList, "File" for the file indices after them,
        /// and an empty string past the end.
        /// </summary>
        public string GetItemType(int nIndex)
        {
            if (nIndex >= SubDirList.Count + FileList.Count) return ("");
            if (nIndex < SubDirList.Count) return ("SubDir");
            else return ("File");
        }
        /// <summary>
        /// Example with SubDirList {"..", "A", "B"} and two files: indices 0 to 2 give the
        /// subdirectory names, 3 gives FileList[0], 4 gives FileList[1], and 5 gives an empty
        /// string. When TopFolder is false, index 0 reads as ".." without checking the lists. Any
        /// exception gives an empty string.
        /// </summary>
        public string GetFileName(int nIndex)
        {
            try
            {

                if (nIndex >= SubDirList.Count + FileList.Count) return ("");
                if ((nIndex == 0) && (!TopFolder)) return ("..");
                if (nIndex < SubDirList.Count) return SubDirList[nIndex];

                FileInfo fi = FileList[nIndex - SubDirList.Count];

                return (fi.Name);

            }
            catch
            {
                return ("");
            }
        }
        /// <summary>
        /// Size in bytes as a decimal string. Empty for a subdirectory index, an out-of-range index
        /// or any error.
        /// </summary>
        public string GetFileSize(int nIndex)
        {
            try
            {
                if (nIndex < SubDirList.Count || nIndex >= SubDirList.Count + FileList.Count) return ("");

                FileInfo fi = FileList[nIndex - SubDirList.Count];

                return fi.Length.ToString();

            }
            catch
            {
                return ("");
            }
        }
        /// <summary>
        /// Returns exactly nLinesNum entries for a file index, or null for a subdirectory index, an
        /// out-of-range index or any error. For a .zip file, every entry holds the archive comment
        /// cut before its first '#'. Any other file is read one line per entry, using the code page
        /// from ComponentApi.GetCodePage; a shorter file leaves the remaining entries null.
        /// </summary>
        public string[] GetFileContent(int nIndex, int nLinesNum)
        {
            StreamReader sr = null;
            string[] szRetStrArray = new string[nLinesNum];
            try
            {
                if (nIndex < SubDirList.Count || nIndex >= SubDirList.Count + FileList.Count)
                    return (null);
                FileInfo fi = FileList[nIndex - SubDirList.Count];

                if (Str.Equ(fi.Extension, ".zip"))
                {
                    for (int i = 0; i < nLinesNum; i++)
                    {
                        szRetStrArray[i] = ZipFunc.GetComment(fi.FullName);
                        int nIndex1 = szRetStrArray[i].IndexOf("#");
                        if (nIndex1 > -1)
                            szRetStrArray[i] = szRetStrArray[i].Substring(0, nIndex1);
                    }
                }
                else
                {
                    // The path is built from the stored directory and fi.Name, which is already
                    // the renamed name when renaming succeeded.
                    using (sr = new StreamReader(this.m_szPath + "\\" + fi.Name, System.Text.Encoding.GetEncoding(ComponentApi.GetCodePage())))
                    {
                        for (int i = 0; i < nLinesNum; i++)
                        {
                            if (sr != null)
                            {
                                if (sr.EndOfStream)
                                    break;
                                szRetStrArray[i] = sr.ReadLine();
                            }
                        }
                    }
                }
                return szRetStrArray;
            }
            catch
            {
                if (sr != null)
                    sr.Close();
                return (null);
            }
        }
        /// <summary>
        /// Last write time in 24-hour form. The '/' and ':' in the format string become the current
        /// culture's date and time separators.
        /// </summary>
        public string GetFileDate(int nIndex)
        {
            try
            {
                if (nIndex < SubDirList.Count || nIndex >= SubDirList.Count + FileList.Count) return ("");
                FileInfo fi = FileList[nIndex - SubDirList.Count];

                return (fi.LastWriteTime.ToString("yyyy/MM/dd HH:mm:ss"));
            }
            catch
            {
                return ("");
            }
        }
        public int FileListLength()
        {
            return (FileList.Count);
        }
        public int SubDirsListLength()
        {
            return (SubDirList.Count);
        }
        /// <summary>
        /// Size of the combined index: subdirectories plus files.
        /// </summary>
        public int Length()
        {
            return (SubDirList.Count + FileList.Count);
        }
        public void Clear()
        {
            SubDirList.Clear();
            FileList.Clear();
        }
        #region IEC
        /// <summary>
        /// Culture-sensitive, case-sensitive order by name, A before Z.
        /// </summary>
        public class myNameCompare : IComparer<FileInfo>
        {
            public int Compare(FileInfo x, FileInfo y)
            {
                return String.Compare(x.Name, y.Name);
            }
        }
        /// <summary>
        /// Smallest file first.
        /// </summary>
        public class mySizeCompare : IComparer<FileInfo>
        {
            public int Compare(FileInfo x, FileInfo y)
            {
                if (x.Length > y.Length)
                    return (1);
                else if (x.Length == y.Length)
                    return (0);
                else if (x.Length < y.Length)
                    return (-1);
                return (0);
            }
        }
        /// <summary>
        /// Newest file first, because a later write time compares as smaller. AddFileList keeps
        /// this order for ByDate_LateToEarly and reverses it for ByDate_EarlyToLate.
        /// </summary>
        public class myDateCompare : IComparer<FileInfo>
        {
            public int Compare(FileInfo x, FileInfo y)
            {
                if (x.LastWriteTime > y.LastWriteTime)
                    return (-1);
                else if (x.LastWriteTime == y.LastWriteTime)
                    return (0);
                else if (x.LastWriteTime < y.LastWriteTime)
                    return (1);
                return (0);
            }
        }
        #endregion
        /// <summary>
        /// True if "$1" appears in any of the first five lines. The file is read with
        /// StreamReader's default encoding. A file that cannot be opened or read counts as having
        /// no multi mark.
        /// </summary>
        private bool hasMultiMark(string szFileName)
        {
            try
            {
                using (StreamReader sr = new StreamReader(szFileName))
                {
                    if (sr == null)
                        return false;
                    for (int i = 0; i < 5; i++)
                    {
                        if (sr.EndOfStream)
                            return false;
                        string szData = sr.ReadLine();
                        if (szData.IndexOf("$1") >= 0)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            return false;
        }
        /// <summary>
        /// Matches files for each filter entry and splits them into a multi-mark list and an
        /// ordinary list. Both are sorted by the chosen key and appended to FileList, multi-mark
        /// files first. FileList is only appended to here; buildFileList clears it beforehand.
        /// Filter entries are de-duplicated by exact text before trimming.
        /// </summary>
        private void AddFileList(DirectoryInfo di, string szFilter, bool bSeperateMulti, MMIConfig.EFileListSortingType sortType)
        {
            List<FileInfo> FileListTemp = new List<FileInfo>();
            List<FileInfo> MultiMarkList = new List<FileInfo>();
            string[] szSplit = szFilter.Split(";".ToCharArray());
            List<string> newSZSplit = new List<string>();

            FileInfo[] fifArry;
            for (int i = 0; i < szSplit.Length; i++)
                if (!newSZSplit.Exists(splitData => splitData == szSplit[i]))
                    newSZSplit.Add(szSplit[i]);

            for (int i = 0; i < newSZSplit.Count; i++)
            {
                string szTmp = newSZSplit[i].Trim();
                // The "*." entry selects files whose names contain no dot at all, and the .1, .2
                // and .HMF exclusions below do not apply to it.
                if (szTmp == "*.")
                {
                    fifArry = di.GetFiles("*");
                    for (int j = 0; j < fifArry.Length; j++)
                    {
                        fifArry[j] = CheckAndReNameToUnicodeFile(fifArry[j]);
                        FileInfo fi = fifArry[j];
                        if (fi.Name.IndexOf(".") < 0)
                        {
                            {
                                // The path is built from the directory and the renamed file name;
                                // the file is only read when bSeperateMulti is true.
                                if (bSeperateMulti && hasMultiMark(di.ToString() + "\\" + fi.Name))
                                    MultiMarkList.Add(fi);
                                else
                                    FileListTemp.Add(fi);
                            }
                        }
                    }
                }
                else
                {
                    // names match without regard to case, and "*.*" takes names without a dot, as on CE's file system
                    System.Text.RegularExpressions.Regex pattern = new System.Text.RegularExpressions.Regex("^" + System.Text.RegularExpressions.Regex.Escape(szTmp).Replace(@"\.\*", @"(\..*)?").Replace(@"\*", ".*").Replace(@"\?", ".") + "$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    // Example: "*.NC" becomes ^.*\.NC$ and matches "a.nc", while "*.*" becomes
                    // ^.*(\..*)?$ and matches any name. The pattern is checked in code against
                    // every file in the directory.
                    fifArry = Array.FindAll(di.GetFiles("*"), f => pattern.IsMatch(f.Name));
                    for (int j = 0; j < fifArry.Length; j++)
                    {
                        fifArry[j] = CheckAndReNameToUnicodeFile(fifArry[j]);

                        FileInfo fi = fifArry[j];
                        // Files whose extension is .1, .2 or .HMF, as Disk.File.Ext and Str.Equ
                        // compare them, are left out of the listing.
                        if (!Str.Equ(Disk.File.Ext(fi.Name), ".1")
                            && !Str.Equ(Disk.File.Ext(fi.Name), ".2")
                            && !Str.Equ(Disk.File.Ext(fi.Name), ".HMF", true))     //MPG #52865
                        {
                            if (bSeperateMulti && hasMultiMark(di.ToString() + "\\" + fi.Name))
                                MultiMarkList.Add(fi);
                            else
                                FileListTemp.Add(fi);
                        }
                    }
                }
            }

            // Picks only the sort key; each comparer has one fixed direction. Any other sortType
            // leaves both lists in scan order.
            switch (sortType)
            {
                case MMIConfig.EFileListSortingType.ByName_AtoZ:
                case MMIConfig.EFileListSortingType.ByName_ZtoA:
                    SortByName(MultiMarkList);
                    SortByName(FileListTemp);
                    break;
                case MMIConfig.EFileListSortingType.ByDate_LateToEarly:
                case MMIConfig.EFileListSortingType.ByDate_EarlyToLate:
                    SortByDate(MultiMarkList);
                    SortByDate(FileListTemp);
                    break;
                case MMIConfig.EFileListSortingType.BySize_SmallToBig:
                case MMIConfig.EFileListSortingType.BySize_BigToSmall:
                    SortBySize(MultiMarkList);
                    SortBySize(FileListTemp);
                    break;
            }

            // Picks the direction: ZtoA, EarlyToLate and BigToSmall copy each list back to front.
            // For example, sizes 10, 30, 20 sort to 10, 20, 30, and BigToSmall adds them as 30,
            // 20, 10. Multi-mark files stay ahead of the others in either direction.
            switch (sortType)
            {
                case MMIConfig.EFileListSortingType.ByName_ZtoA:
                case MMIConfig.EFileListSortingType.ByDate_EarlyToLate:
                case MMIConfig.EFileListSortingType.BySize_BigToSmall:
                    for (int i = 0; i < MultiMarkList.Count; i++)
                        FileList.Add(MultiMarkList[MultiMarkList.Count - 1 - i]);
                    for (int i = 0; i < FileListTemp.Count; i++)
                        FileList.Add(FileListTemp[FileListTemp.Count - 1 - i]);
                    break;
                default:
                    for (int i = 0; i < MultiMarkList.Count; i++)
                        FileList.Add(MultiMarkList[i]);
                    for (int i = 0; i < FileListTemp.Count; i++)
                        FileList.Add(FileListTemp[i]);
                    break;
            }
        }
        /// <summary>
        /// An ASCII name is returned unchanged. For a name detected as ANSI or UTF-8, the full path
        /// is converted to Unicode and the directory is moved there with NonOverWrite. A non-empty
        /// path returned by CheckAndMove becomes the returned entry; otherwise the original entry
        /// is kept. Any other encoding type is returned unchanged.
        /// </summary>
        private DirectoryInfo CheckAndReNameToUnicodeDir(DirectoryInfo DirData)
        {
            string strTempName = "";
            DirectoryInfo RetDirData = DirData;
            //檢查是否為Unicode or ASCII
            if (Utility.isStrASCII(DirData.Name))
                return RetDirData;

            switch (Utility.GetStrEncodeType(DirData.Name))
            {
                case Utility.EStrEncodeType.TYPE_ANSI:
                    strTempName = Utility.StrANSIToUnicode(DirData.FullName);

                    strTempName = Calleno.MMICommon.Tools.Disk.Dir.CheckAndMove(DirData.FullName, strTempName, Calleno.MMICommon.Tools.DiskEnum.EDirectoryOP.NonOverWrite);

                    if( strTempName.Length != 0 )
                        RetDirData = new DirectoryInfo(strTempName);
                    break;
                case Utility.EStrEncodeType.TYPE_UTF8:
                    strTempName = Utility.StrUTF8ToUnicode(DirData.FullName);

                    strTempName = Calleno.MMICommon.Tools.Disk.Dir.CheckAndMove(DirData.FullName, strTempName, Calleno.MMICommon.Tools.DiskEnum.EDirectoryOP.NonOverWrite);

                    if (strTempName.Length != 0)
                        RetDirData = new DirectoryInfo(strTempName);
                    break;
            }
            return RetDirData;
        }
        /// <summary>
        /// Works like CheckAndReNameToUnicodeDir, except that only the file name is converted and
        /// then joined to the unchanged directory path before the move.
        /// </summary>
        private FileInfo CheckAndReNameToUnicodeFile(FileInfo FileData)
        {
            string strTempName = "";
            FileInfo RetFileData = FileData;
            //檢查是否為Unicode or ASCII
            if (Utility.isStrASCII(FileData.Name))
                return RetFileData;

            switch (Utility.GetStrEncodeType(FileData.Name))
            {
                case Utility.EStrEncodeType.TYPE_ANSI:
                    strTempName = FileData.DirectoryName + "\\" + Utility.StrANSIToUnicode(FileData.Name);

                    strTempName = Calleno.MMICommon.Tools.Disk.File.CheckAndMove(FileData.FullName, strTempName, Calleno.MMICommon.Tools.DiskEnum.EFileOP.NonOverWrite);

                    if (strTempName.Length != 0)
                        RetFileData = new FileInfo(strTempName);
                    break;
                case Utility.EStrEncodeType.TYPE_UTF8:
                    strTempName = FileData.DirectoryName + "\\" + Utility.StrUTF8ToUnicode(FileData.Name);

                    strTempName = Calleno.MMICommon.Tools.Disk.File.CheckAndMove(FileData.FullName, strTempName, Calleno.MMICommon.Tools.DiskEnum.EFileOP.NonOverWrite);

                    if (strTempName.Length != 0)
                        RetFileData = new FileInfo(strTempName);
                    break;
            }
            return RetFileData;
        }
    }
}
