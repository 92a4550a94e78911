/*
 * Holds the entries a file list shows for one directory: subfolders, files flagged as
 * multi-coordinate files, and the remaining files, each kept in its own list. RefreshList rebuilds
 * all three, reading from the local disk, or through Cnc when the location is Dipole. Setting Path
 * or a filter triggers that rebuild. GetItem, GetName and GetDataType treat the three lists as one
 * sequence ordered folders, multi-coordinate files, then normal files, and Count is the sum of all
 * three. The Sort methods replace a stored comparer and resort both file lists, and that comparer
 * is reused by later refreshes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;

using System.IO;
using Calleno.MMICommon.OBControl;
using System;
using Disk = Calleno.MMICommon.Tools.Disk;


namespace Calleno.MMICommon.OBControl
{
    public class OBFileListDataBase
    {
        /// <summary>
        /// Chooses where GetFolderName and GetFileInfo read their entries from.
        /// </summary>
        public enum EFileListDataLocation
        {
            Local,
            Dipole,
        }

        public enum EDataType
        {
            Unknow,
            Folder,
            MultiCoordFile,        // 主架構有支援多座標檔。
            NormalFile            // 主架構沒有支援多座標檔。                    
        }

        /// <summary>
        /// False by default, so RefreshSubDirList leaves the folder list empty, with no ".." entry,
        /// until SetShowSubDir(true) is followed by a refresh.
        /// </summary>
        private bool m_bShowSubDir;
        // 檔名過濾條件。
        private List <string> m_szFilterList ;
        // 顯示路徑。
        private string m_szPath = @"\";
		
		/// <summary>
		/// Field initializers for the multi-coordinate flag and data location run before this body.
		/// The instance starts with the filter "*.*" and name ordering, and no listing is read
		/// until a path, filter or RefreshList call.
		/// </summary>
		public OBFileListDataBase()
        {
            m_szFilterList = new List<string>();
			UpdateFilter("*.*");            
			m_SortType = new myNameCompare() ;
        }
        /// <summary>
        /// Takes effect only at the next RefreshList.
        /// </summary>
        public void SetShowSubDir(bool bShowSubDir)
        {
            m_bShowSubDir = bShowSubDir;
        }
		
        // 是否啟用多座標檔。
        private bool m_bMultiMarkEnable = Machine.isEnableAxesGroup;
        /// <summary>
        /// Chosen once per instance from OcApiTCP.IsTCPMode(). SetDataLocation can change it later
        /// but does not refresh the lists.
        /// </summary>
        private EFileListDataLocation m_DataLocation = OcApiTCP.IsTCPMode() ? EFileListDataLocation.Dipole : EFileListDataLocation.Local;
        protected List<ICallenoFileInfo> m_NormalFileList = new List<ICallenoFileInfo>();
        protected List<ICallenoFileInfo> m_MultiCoordFileList = new List<ICallenoFileInfo>();
        protected List<string> m_SubDirList = new List<string>();
        /// <summary>
        /// Setting an empty string, or a value that Tools.Str.Equ judges equal to the current path,
        /// is ignored. Any other value immediately rebuilds both the folder and file lists.
        /// </summary>
        public string Path
        {
            get { return m_szPath; }
            set
            {
                if (value.Length == 0) return;
                if (Tools.Str.Equ(value, m_szPath)) return;
                m_szPath = value;
                RefreshList();
            }
        }
        /// <summary>
        /// A null filter is ignored. Otherwise the filter list is replaced and the lists are
        /// rebuilt.
        /// </summary>
        public void SetFilter(string szFilter)
        {
            if (szFilter == null) return;
			UpdateFilter(szFilter);
			RefreshList();
        }
        /// <summary>
        /// Sets path and filter together so only one refresh runs. Unlike the Path setter, it
        /// accepts an empty or unchanged path and still refreshes.
        /// </summary>
        public void SetPathFilter(string szDirPath, string szFilter)
        {
            if (szDirPath == null || szFilter == null) return;
            m_szPath = szDirPath;
            UpdateFilter(szFilter);
            RefreshList();
        }
        public void SetDataLocation(EFileListDataLocation Location)
        {
            m_DataLocation = Location;
        }

        /// <summary>
        /// Virtual with an empty body here, so calling it reorders nothing unless a subclass
        /// overrides it.
        /// </summary>
        public virtual void SortItem(int nItemNum)
        {
        }

        /// <summary>
        /// Used both by the Sort methods and by every RefreshFileList, so the most recently chosen
        /// order survives a refresh.
        /// </summary>
        private IComparer<ICallenoFileInfo> m_SortType;

        protected class myNameCompare : IComparer<ICallenoFileInfo>
        {
            public int Compare(ICallenoFileInfo x, ICallenoFileInfo y)
            {
                // Ascending order using String.Compare, which is culture-sensitive and
                // case-sensitive.
                return String.Compare(x.Name, y.Name);
            }
        }
        public void SortByName()
        {
            m_SortType = new myNameCompare();
            m_NormalFileList.Sort(m_SortType);
			m_MultiCoordFileList.Sort ( m_SortType) ;
        }

        protected class mySizeCompare : IComparer<ICallenoFileInfo>
        {
            public int Compare(ICallenoFileInfo x, ICallenoFileInfo y)
            {
                // Ascending by FileSize, so the smallest files come first.
                if (x.FileSize > y.FileSize)
                    return (1);
                else if (x.FileSize == y.FileSize)
                    return (0);
                else if (x.FileSize < y.FileSize)
                    return (-1);
                return (0);
            }
        }

        public void SortBySize()
        {
            m_SortType = new mySizeCompare();
            m_NormalFileList.Sort(m_SortType);
			m_MultiCoordFileList.Sort ( m_SortType) ;
        }

        protected class myDateCompare : IComparer<ICallenoFileInfo>
        {
            public int Compare(ICallenoFileInfo x, ICallenoFileInfo y)
            {
                // Newest first: a later LastModifyDate compares as smaller.
                if (x.LastModifyDate > y.LastModifyDate)
                    return (-1);
                else if (x.LastModifyDate == y.LastModifyDate)
                    return (0);
                else if (x.LastModifyDate < y.LastModifyDate)
                    return (1);
                return (0);
            }
        }
        public void SortByDate()
        {
            m_SortType = new myDateCompare();
            m_NormalFileList.Sort(m_SortType);
			m_MultiCoordFileList.Sort ( m_SortType) ;

        }
		
		    protected class myMarkCompare : IComparer<ICallenoFileInfo>
        {
            public int Compare(ICallenoFileInfo x, ICallenoFileInfo y)
            {
                // A longer MultiMark sorts first, so "o" comes before "".
                int xl = x.MultiMark.Length;
                int yl = y.MultiMark.Length;
                if (xl < yl)
                    return 1;
                else if (xl == yl)
                    return 0;
                else if (xl > yl)
                    return -1;
                return 0;
            }
        }

        /// <summary>
        /// Folders are rebuilt before files, and each step clears its lists before refilling them.
        /// </summary>
        public void RefreshList()
        {
            RefreshSubDirList();
            RefreshFileList();
        }

        public void Clear()
        {
            m_SubDirList.Clear();
            m_NormalFileList.Clear();
            m_MultiCoordFileList.Clear();
        }
        /// <summary>
        /// Maps a flat index onto the three lists. With 3 folders and 2 multi-coordinate files,
        /// index 4 gives m_MultiCoordFileList[1] and index 6 gives m_NormalFileList[1]. An index at
        /// or past Count yields an empty item with image 0, the same image used for folders, while
        /// files get image 1 from PackingItem.
        /// </summary>
        public ListViewItem GetItem(int nIndex)
        {
            if (nIndex >= this.Count)
                return new ListViewItem { ImageIndex = 0 };
            else if (nIndex < this.SubDirsListCount)
                return new ListViewItem ( m_SubDirList[nIndex]) { ImageIndex = 0 };

            nIndex -= SubDirsListCount;

            if (nIndex < this.MultiCoordFileCount)
                return PackingItem(m_MultiCoordFileList[nIndex]);

            nIndex -= this.MultiCoordFileCount;

            return PackingItem(m_NormalFileList[nIndex]);
        }
        /// <summary>
        /// Uses the same index mapping as GetItem. Out-of-range indexes give "", and index 0 gives
        /// ".." whenever subfolders are shown.
        /// </summary>
        public string GetName(int nIndex)
        {
            string szFileName = "";
            if (nIndex >= this.Count)
                return szFileName;
            else if (nIndex < this.SubDirsListCount)
            {
                szFileName = m_SubDirList[nIndex];
                return szFileName;
            }

            nIndex -= SubDirsListCount;

            if (nIndex < this.MultiCoordFileCount)
            {
                szFileName = m_MultiCoordFileList[nIndex].Name ;
                return szFileName;
            }

            nIndex -= this.MultiCoordFileCount;

            szFileName = m_NormalFileList[nIndex].Name ;
            return szFileName;
        }
        /// <summary>
        /// Past the multi-coordinate range, the result is NormalFile without checking the normal
        /// list again, because the Count test above already bounds the index.
        /// </summary>
        public EDataType GetDataType(int nIndex)
        {
            if (nIndex >= this.Count)
                return EDataType.Unknow;
            else if (nIndex < this.SubDirsListCount)
                return EDataType.Folder;

            nIndex -= SubDirsListCount;

            if (nIndex < this.MultiCoordFileCount)
                return EDataType.MultiCoordFile;

            return EDataType.NormalFile;
        }
        public int FileListCount
        {
            get { return this.NormalFileCount + this.MultiCoordFileCount; }
        }
        public int MultiCoordFileCount
        {
            get
            {
                return m_MultiCoordFileList.Count;
            }
        }
        public int NormalFileCount
        {
            get { return m_NormalFileList.Count; }
        }
        public int SubDirsListCount
        {
            get
            {
                return m_SubDirList.Count;
            }
        }
        public int Count
        {
            get
            {
                return m_SubDirList.Count + FileListCount;
            }
        }
        public bool isMultiMarkEnable
        {
            get { return m_bMultiMarkEnable; }
        }

        /// <summary>
        /// Clearing first means that turning subfolders off also empties the list. The names are
        /// sorted before ".." is inserted, so ".." always stays at index 0.
        /// </summary>
        protected void RefreshSubDirList()
        {
            m_SubDirList.Clear();

            if (!m_bShowSubDir) return;

            string[] szDirNames = GetFolderName();
            for (int i = 0; i < szDirNames.Length; i++)
                m_SubDirList.Add(szDirNames[i]);
            m_SubDirList.Sort();
            m_SubDirList.Insert(0, "..");
        }

        /// <summary>
        /// Files are split by MultiMark only when multi-coordinate support is enabled. With it
        /// disabled, every file goes to the normal list whether or not it is flagged. Both lists
        /// are then sorted with the current comparer.
        /// </summary>
        protected void RefreshFileList()
        {
            m_MultiCoordFileList.Clear();
            m_NormalFileList.Clear();
            ICallenoFileInfo[] fileInfo = GetFileInfo();
            foreach (var file in fileInfo)
            {
                // 標記多座標檔案項目。
                if (m_bMultiMarkEnable && Tools.Str.Equ(file.MultiMark, "o"))
                {
                    m_MultiCoordFileList.Add(file);
                }
                // 正規檔案項目。
                else
                {
                    m_NormalFileList.Add(file);
                }
            }
            m_MultiCoordFileList.Sort(m_SortType);
            m_NormalFileList.Sort ( m_SortType) ;
        }

        /// <summary>
        /// 檢查檔名是否為specialANSI編碼，若為specialANSI，則重新命名為unicode編碼。
        /// specialANSI編碼中文名稱常含有 垸 這個字。                         
        /// </summary>
        /// <returns> 傳回檔名</returns>
        private string CheckAndReNameToUnicodeFile(FileInfo FileData)
        {
            string szFileName = FileData.Name;
            // Pure ASCII names, and names of any other encoding type than the two cases below,
            // return the bare file name. Renamed files instead return whatever CheckAndMove gives
            // for the new directory-plus-name path.
            if (Utility.isStrASCII(FileData.Name))
                return szFileName;
            switch (Utility.GetStrEncodeType(FileData.Name))
            {
                case Utility.EStrEncodeType.TYPE_ANSI:
                    szFileName = FileData.DirectoryName +"\\" + Utility.StrANSIToUnicode(FileData.Name);
                    szFileName = Disk.File.CheckAndMove(FileData.FullName, szFileName, Tools.DiskEnum.EFileOP.NonOverWrite);
                    break;

                case Utility.EStrEncodeType.TYPE_UTF8:
                    szFileName = FileData.DirectoryName + "\\" + Utility.StrUTF8ToUnicode(FileData.Name);
                    szFileName = Disk.File.CheckAndMove(FileData.FullName, szFileName, Tools.DiskEnum.EFileOP.NonOverWrite);
                    break;
            }
            return szFileName;
        }

        /// <summary>
        /// Splits on ';' and drops duplicates while keeping the first-seen order, so
        /// "*.nc;*.txt;*.nc" gives [*.nc, *.txt]. An empty piece, such as the one from a trailing
        /// ';', is kept as an entry.
        /// </summary>
        private void UpdateFilter(string szFilter)
        {
            m_szFilterList.Clear();
            string[] szTmpStrs = szFilter.Split ( ";".ToCharArray() ) ;
            for (int i = 0; i < szTmpStrs.Length; i++)
            {
                if (!m_szFilterList.Contains(szTmpStrs[i]))
                {
                    m_szFilterList.Add(szTmpStrs[i]);
                }
            }
        }

        private void Sorting(MMIConfig.EFileListSortingType Type)
        {
            switch (Type)
            {
                case MMIConfig.EFileListSortingType.ByName_AtoZ:

                    break;

                case MMIConfig.EFileListSortingType.ByName_ZtoA:

                    break;

                case MMIConfig.EFileListSortingType.ByDate_LateToEarly:

                    break;

                case MMIConfig.EFileListSortingType.ByDate_EarlyToLate:

                    break;

                case MMIConfig.EFileListSortingType.BySize_SmallToBig:

                    break;

                case MMIConfig.EFileListSortingType.BySize_BigToSmall:

                    break;
            }
        }

        /// <summary>
        /// Sub-items follow the order name, size, date, then a MultiMark column only when
        /// multi-coordinate support is on, then comment. The comment's column index therefore
        /// shifts by one with that setting. The date is year/month/day hour:minute:second with no
        /// zero padding.
        /// </summary>
        private ListViewItem PackingItem(ICallenoFileInfo FileInfo)
        {

            ListViewItem itemData = new ListViewItem(FileInfo.Name);

            ListViewItem.ListViewSubItem itemSize = new ListViewItem.ListViewSubItem();
            itemSize.Text = FileInfo.FileSize.ToString();
            itemData.SubItems.Add(itemSize);

            ListViewItem.ListViewSubItem itemDate = new ListViewItem.ListViewSubItem();
            itemDate.Text = String.Format("{0}/{1}/{2} {3}:{4}:{5}", FileInfo.LastModifyDate.Year, FileInfo.LastModifyDate.Month, FileInfo.LastModifyDate.Day,
                                            FileInfo.LastModifyDate.Hour, FileInfo.LastModifyDate.Minute, FileInfo.LastModifyDate.Second);
            itemData.SubItems.Add(itemDate); 

            if (m_bMultiMarkEnable)
            {
                ListViewItem.ListViewSubItem itemMultiMark = new ListViewItem.ListViewSubItem();
                itemMultiMark.Text = FileInfo.MultiMark;
                itemData.SubItems.Add(itemMultiMark);
            }

            ListViewItem.ListViewSubItem itemComment = new ListViewItem.ListViewSubItem();
            itemComment.Text = FileInfo.Comment;
            itemData.SubItems.Add(itemComment);

            itemData.ImageIndex = 1;

            return itemData;
        }

        /// <summary>
        /// An empty path yields no folders. Otherwise the call dispatches on m_DataLocation.
        /// </summary>
        private string[] GetFolderName()
        {
            string[] FileNames = new string[0];
            if (m_szPath.Length == 0) return FileNames;

            if (m_DataLocation == EFileListDataLocation.Dipole)
                return GetDipoleFolderName();
            else
                return GetLocalFolderName();
        }

        private string[] GetLocalFolderName()
        {
            string[] FileNames = new string[0];
            // A directory that does not exist yields an empty array rather than an exception from
            // DirectoryInfo.
            if (!Disk.Dir.Exist(m_szPath)) return FileNames;
            System.IO.DirectoryInfo DirInfo = new DirectoryInfo(m_szPath);
            System.IO.DirectoryInfo[] FileInfo = DirInfo.GetDirectories();
            FileNames = new string[FileInfo.Length];
            for (int i = 0; i < FileInfo.Length; i++)
                FileNames[i] = FileInfo[i].Name;
            return FileNames;
        }

        /// <summary>
        /// Returns an empty array, so in Dipole mode the folder list holds at most the ".." entry.
        /// </summary>
        private string[] GetDipoleFolderName()
        {
            string[] FileNames = new string[0];

            return FileNames;
        }

        private ICallenoFileInfo[] GetFileInfo()
        {
            if (m_DataLocation == EFileListDataLocation.Dipole)
                return GetDipoleFileInfo();
            else
                return GetLocalFileInfo();
        }

        /// <summary>
        /// Reads the listing through Cnc.GetCncDirFilesInfo and skips its first two entries. The
        /// filter list is not applied on this path. A null result gives an empty array.
        /// </summary>
        private ICallenoFileInfo[] GetDipoleFileInfo()
        {
            ICallenoFileInfo[] FileInfo = new ICallenoFileInfo[0];
            TMyFileInfo[] FilesInfo = Cnc.GetCncDirFilesInfo(m_szPath);
            if (FilesInfo == null) return FileInfo;
            FileInfo = new ICallenoFileInfo[FilesInfo.Length - 2];
            for (int i = 0; i < FileInfo.Length; i++)
                FileInfo[i] = Disk.File.FileInfoTransfer(FilesInfo[i + 2]);
            return FileInfo;
        }

        private ICallenoFileInfo[] GetLocalFileInfo()
        {
            ICallenoFileInfo[] FileInfo = new ICallenoFileInfo[0];

            if (!Disk.Dir.Exist(m_szPath)) return FileInfo;

            System.IO.DirectoryInfo DirInfo = new DirectoryInfo(m_szPath);
            List<System.IO.FileInfo> FileList = new List<System.IO.FileInfo>();
            List<string> NameList = new List<string>();
            // Each filter pattern is queried separately, and full names already seen are skipped.
            // A file matching both *.nc and *.* therefore appears once, at the position where it
            // was first found.
            foreach (string szFilter in m_szFilterList)
            {
                foreach (System.IO.FileInfo fi in DirInfo.GetFiles(szFilter))
                {
                    if (!NameList.Contains(fi.FullName))
                    {
                        NameList.Add(fi.FullName);
                        FileList.Add(fi);
                    }
                }
            }
            System.IO.FileInfo[] Fileinfo = FileList.ToArray();
            FileInfo = new ICallenoFileInfo[Fileinfo.Length];

            for (int i = 0; i < Fileinfo.Length; i++)
            {
                // The entry keeps the bare name, while the full path is used below for every disk
                // query.
                string szFileName = Fileinfo[i].Name;

                string szFullName = Fileinfo[i].FullName;

                //give back file extension name
                string szFileExt = Disk.File.Ext(szFullName);

                //fist, we need to find out the text of the file is multicoord file or not
                bool bMultiCoordFile = Disk.File.IsMultiCoordFile(szFullName);

                //get size of file
                int nFileSize = (int)Disk.File.GetSize(szFullName);

                DateTime dtime = Disk.File.LastModifyTime(szFullName);
                // The comment column is filled from Disk.File.GetFileContent on the full path.
                string szComment = Disk.File.GetFileContent(szFullName);
                // MultiMark starts as "" and becomes "o" only for files that IsMultiCoordFile
                // flags. RefreshFileList then routes those files to the multi-coordinate list when
                // that support is enabled.
                CallenoFileInfo file = new CallenoFileInfo(szFileName, nFileSize, dtime, "", szComment);
                if (bMultiCoordFile)
                    file.MultiMark = "o";
                FileInfo[i] = file;

            }
            return FileInfo;
        }
    }
}
