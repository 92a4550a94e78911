/*
 * A details-view ListView for browsing folders. It lists subfolders, headed by a ".." entry, and
 * then files matching a semicolon-separated filter; activating a folder row walks into it or back
 * out. On_Show stores the start folder and filter, and On_Focus resets navigation and fills the
 * list, so On_Show must run first to set the filter that BuildFileList reads. m_stackPath holds
 * the folders above the current one and m_stackIndex holds the row used to enter each folder, so
 * going back puts the cursor on that row again. Selecting a row raises CursorChange, and leaving
 * the start folder through ".." raises DriverBack.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SystemAgent.Properties;

namespace SystemAgent
{
    public class FileListView : ListView
    {
        #region member string list
        public delegate void CursorChangeEventHandler(object sender, String szSelectFileName);
        public delegate void DriverBackEventHandler(object sender, String currentDriver);

        public event CursorChangeEventHandler CursorChange;            //==  User selects a file (a new default file name) 
        public event DriverBackEventHandler DriverBack;                 //== select back from this Driver
        #endregion

        #region member definition
        private int m_nLastSelectedItemIndex;
        private String m_szCurrentDir;
        private String m_szFilter;
        private Stack m_stackPath;
        /// <summary>
        /// Row index activated to enter each folder, popped on ".." to restore the cursor.
        /// </summary>
        private Stack m_stackIndex = new Stack();
        private List<FileInfo> m_FileList = new List<FileInfo>();
        private List<String> m_SubDirList = new List<String>();

        public String szCurrentDir
        {
            get { return m_szCurrentDir; }
        }

        #endregion

        #region contructor
        public FileListView()
            :base()
        {
            InitializeComponent();
            SetupIcon();
        }
        #endregion

        #region public operations
        /// <summary>
        /// Only stores state and clears the rows; nothing is listed until On_Focus.
        /// </summary>
        public void On_Show(String strCurrentDir, String strFilter)
        {
            this.Items.Clear();
            m_szCurrentDir = strCurrentDir;
            m_szFilter = strFilter;
        }

        public void On_Focus(String strCurrentDir)
        {
            m_FileList.Clear();
            m_SubDirList.Clear();
            m_stackPath = new Stack();
            m_stackIndex = new Stack();

            m_szCurrentDir = strCurrentDir;
            // The start folder is pushed once, so the first ".." at this level pops it and leaves
            // the view through DriverBack.
            m_stackPath.Push(strCurrentDir);
            BuildAndRefreshFileList(strCurrentDir);

            Focus();
            SetItemFocus(0);
        }
        #endregion

        #region private funcitons - common
        private void InitializeComponent()
        {
            SuspendLayout();
            this.ItemActivate += new EventHandler(FileListView_ItemActivate);
            this.SelectedIndexChanged += new EventHandler(FileListView_SelectedIndexChanged);

            this.ForeColor = Color.Black;
            this.BackColor = Color.White;

            View = View.Details;

            Columns.Add("Name", 320, HorizontalAlignment.Center); 
            Columns.Add("Size", 100, HorizontalAlignment.Center);
            Columns.Add("Date", 138, HorizontalAlignment.Center);

            ResumeLayout(false);
        }

        private void SetupIcon()
        {
            SmallImageList = new ImageList();
            SmallImageList.ImageSize = new Size(25, 25);

            // Insertion order must match ImgType: the folder image at index 0, the file image at
            // 1.
            SmallImageList.Images.Add(Resources.Folder);
            SmallImageList.Images.Add(Resources.File);
        }

        private void SetItemFocus(int nIndex)
        {
            // Does nothing when the list is empty.
            if( Items.Count > 0){
                Items[nIndex].Selected = true;
                Items[nIndex].Focused = true;
            }
        }

        #endregion

        #region private funciton - implement
        private void BuildAndRefreshFileList( String strDir)
        {
            // A missing folder leaves the current rows and lists as they are.
            if (!Directory.Exists(strDir))
            {
                return;
            }
            BuildFileList(strDir);
            RefreshFileList(strDir);
        }

        ///<summary>create m_FileList and m_SubDirList</sumary>
        private void BuildFileList( String strDir)
        {
            m_FileList.Clear();
            m_SubDirList.Clear();

            m_szCurrentDir = strDir;
            DirectoryInfo dir = new DirectoryInfo(strDir);

            foreach (DirectoryInfo d in dir.GetDirectories())
            {
                m_SubDirList.Add(d.Name);
            }
            m_SubDirList.Sort();

            // On_Focus pushes the start folder, so the stack is not empty while a folder is
            // listed, and ".." becomes the first row, ahead of the sorted subfolder names.
            if (m_stackPath.Count >= 1)
            {
                m_SubDirList.Insert(0, "..");
            }

            // An empty filter lists folders only. Each pattern in e.g. "*.zip;*.txt" is searched
            // separately, so a file matching two patterns appears twice; the combined list is then
            // sorted by name.
            if (m_szFilter.Length > 0)
            {
                List<String> Filters = new List<String>();
                String[] tokens = m_szFilter.Split(";".ToCharArray());

                for (int i = 0; i < tokens.Length; i++)
                {
                    FileInfo[] subFiles = dir.GetFiles(tokens[i]);
                    foreach (FileInfo file in subFiles)
                    {
                        m_FileList.Add(file);
                    }
                }
                FileCompare FC = new FileCompare();
                m_FileList.Sort(FC);
            }
        }

        private void RefreshFileList(string strDir)
        {
            this.Items.Clear();

            for (int i = 0; i < m_SubDirList.Count; i++)
            {
                AddListItem(ImgType.Dir, m_SubDirList[i], "", "");
            }

            for (int i = 0; i < m_FileList.Count; i++)
            {
                FileInfo file = m_FileList[i];

                // Size is bytes divided by 1000 with integer truncation: 1999 bytes shows as "1
                // KB" and 999 bytes as "0 KB".
                String length = String.Format("{0:N0}", file.Length / 1000) + " KB";

                // The date uses the zh-CN culture's short date and short time pattern ("g").
                AddListItem(ImgType.File, file.Name, length, file.LastWriteTime.ToString("g", System.Globalization.CultureInfo.CreateSpecificCulture("zh-CN")));
            }
        }

        private void AddListItem(ImgType ImageType, String strName, String strSize, String strDate)
        {
            ListViewItem lvi = new ListViewItem(strName);

            ListViewItem.ListViewSubItem lviSize = new ListViewItem.ListViewSubItem();
            lviSize.Text = strSize;

            ListViewItem.ListViewSubItem lviDate = new ListViewItem.ListViewSubItem();
            lviDate.Text = strDate;

            lvi.SubItems.Add(lviSize);
            lvi.SubItems.Add(lviDate);

            lvi.ImageIndex = (int)ImageType;

            Items.Add(lvi);
        }
        #endregion

        private void FileListView_ItemActivate(object sender, EventArgs e)
        {
            int nCursorItemIndex;
            // == Update "SelectedFile"
            ListView.SelectedIndexCollection itemCollection = SelectedIndices;

            if (itemCollection.Count <= 0)
            {
                return;
            }

            int nItemIndex = itemCollection[0];
            // Rows at indices below m_SubDirList.Count are folders (including ".."); activating a
            // file row does nothing here.
            if (nItemIndex >= m_SubDirList.Count)
            {
                return;
            }
            // == Selected ".."
            if (Items[nItemIndex].Text == ".." )
            {
                // == already root level case
                if (m_stackPath.Count == 0)
                {
                    return;
                }

                // Pop returns the folder that was pushed when the current one was entered.
                m_szCurrentDir = (String)m_stackPath.Pop();
                // == root level case
                if (m_stackPath.Count == 0)
                {
                    // A count of zero means the start folder itself was left, so the rows are
                    // cleared and the owner is told which folder was left.
                    DriverBack(this, m_szCurrentDir);
                    Items.Clear();
                    return;
                }
                // == focus cursor at last selected item
                nCursorItemIndex = m_stackIndex.Count > 0 ? (int)m_stackIndex.Pop() : 0;
            }
            else
            {
                // The current folder is pushed before the name is appended, so ".." can return to
                // it.
                m_stackPath.Push(m_szCurrentDir);

                // == append path
                if (m_szCurrentDir == "\\")
                {
                    // The root "\" already ends in a separator, so the name is appended directly,
                    // e.g. "\" + "DiskC" gives "\DiskC".
                    m_szCurrentDir += Items[nItemIndex].Text;
                }
                else
                {
                    m_szCurrentDir = m_szCurrentDir + "\\" + Items[nItemIndex].Text;
                }
                // == remember last focused item index
                m_nLastSelectedItemIndex = nItemIndex;
                // Popped again when ".." is activated in the child folder, so the cursor lands
                // back on this row.
                m_stackIndex.Push(nItemIndex);
                // == first item
                nCursorItemIndex = 0;
            }
            BuildAndRefreshFileList(m_szCurrentDir);
            SetItemFocus(nCursorItemIndex);
        }

        private void FileListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            ListView.SelectedIndexCollection itemCollection = SelectedIndices;
            if (itemCollection.Count > 0)
            {
                int nSelIndex = itemCollection[0];

                // File rows send their full path. Folder rows, including "..", send an empty
                // string so the owner can tell that no file is chosen.
                if (nSelIndex >= m_SubDirList.Count)
                {
                    //== update default file name
                    String szFilePath = m_szCurrentDir + "\\" + Items[nSelIndex].Text;
                    CursorChange(this, szFilePath);
                }
                else
                {
                    String szFilePath = "";
                    CursorChange(this, szFilePath);
                }
            }
        }

        private enum ImgType
        {
            Dir = 0,
            File = 1
        };

        private class FileCompare : IComparer<FileInfo>
        {

            public int Compare(FileInfo x, FileInfo y)
            {
                // Culture-sensitive comparison of the names alone; folder parts are not involved.
                return String.Compare(x.Name, y.Name);
            }
        }
    }
}
