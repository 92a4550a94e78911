/*
 * Shows a folder's subdirectories and files in a details-view ListView hosted inside this control,
 * filled from an OBFileListData object that holds parallel SubDirList and FileList collections.
 * RefreshFileList clears the rows, hands the current path, filter and top-level flag to that data
 * object, adds the directory rows, and then calls AddFileList for the first page of at most 200
 * file rows. A one-second timer keeps calling AddFileList while the data object holds more files
 * than the view shows, and it watches whether the USB root being browsed has gone. Activating a
 * directory row pushes the current path onto m_szDirPathSeq and descends, and activating row 0
 * below the top pops back up. Copy, delete and rename change the disk first and then patch the
 * view and the data lists together, so row i stays directory i, or file i minus the directory
 * count.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

using System.IO;
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.Install_Backup;

namespace Calleno.MMICommon.OBControl
{
    /// <summary>
    /// Forwards font, colours and focus to the embedded m_FileListView. The index arithmetic
    /// throughout assumes directory rows come first (m_nSubDirsCount of them), followed by file
    /// rows in the order of the data object's FileList.
    /// </summary>
    public class OBFileList:Control
    {
        #region Local Variables Define

        /// <summary>
        /// Largest number of file rows one AddFileList call adds when rows are not being grouped by
        /// the multi-path mark; the timer adds the rest page by page.
        /// </summary>
        protected const int OBFL_PAGEROWS = 200;
        /// <summary>
        /// Number of USB slots tracked: slot 0 maps to \USBDisk and slot n to \USBDisk(n+1), as
        /// built by getUSBPath.
        /// </summary>
        private const int USB_Count = 9;
        /// <summary>
        /// True while the shown folder is the starting one set through DirPath or SetPathFilter,
        /// and false after descending. ItemActivate uses it to decide whether row 0 means going
        /// back, and RefreshFileList passes it to the data object.
        /// </summary>
        protected bool m_bTopDir = true;
        /// <summary>
        /// Stack of parent paths, one per level descended; ItemActivate pushes on entering a
        /// directory and pops on going back.
        /// </summary>
        protected List<string> m_szDirPathSeq = new List<string>();
        protected string m_szDirPath;
        /// <summary>
        /// Path currently shown, which changes while navigating; m_szDirPath keeps the starting
        /// path.
        /// </summary>
        protected string m_szInnerDirPath;
        protected string m_szFilter;
        protected string m_szPathRoot = "";
        /// <summary>
        /// AddFileList skips any file whose name equals this value, so that file gets no row.
        /// </summary>
        protected string m_szHideFileName;
        protected int m_nSubDirsCount;
        /// <summary>
        /// Number of files the data object reported at the last RefreshFileList, not the number of
        /// file rows already added to the view.
        /// </summary>
        protected long m_nFilesCount;
        protected int m_nFileIndex;

        protected bool m_bMultiSelected;
        protected bool m_bShowExtName = true;
        protected bool m_bShowSubDir;
        protected bool m_bShowItemImage = true;
        protected bool m_bSelected = true;
        /// <summary>
        /// Set by AddMultiCol. When true, every row built here gets an extra subitem at index 1 for
        /// the multi-path mark.
        /// </summary>
        protected bool m_bHasMultiCol = false;
        protected BorderStyle     m_BorderStyle;
        protected Color           m_SelForeColor;
        protected Color           m_SelBackColor;
        protected ListView        m_FileListView = new ListView();
        protected Timer m_tmrFileListView= new Timer();

        /// <summary>
        /// Backing lists for the rows. Row indexes into SubDirList and FileList must stay aligned
        /// with m_FileListView whenever rows are inserted or removed.
        /// </summary>
        private OBFileListData m_FileListArray = new OBFileListData();
        private bool m_bSortByMultiMark = false;
        /// <summary>
        /// Action name sent through RaiseEvent when the ".." row is activated at the top folder.
        /// </summary>
        private string m_szBackAction = "";

        #endregion
        #region Action Defines

        /// <summary>
        /// Raised from SelectedIndexChanged with the last selected row index, and only when a row
        /// is selected.
        /// </summary>
        public event CursorChangeEventHandler CursorChange;
        /// <summary>
        /// Raised from ItemActivate after any navigation has updated InnerDirPath, but before the
        /// list is rebuilt.
        /// </summary>
        public event OnFileSelectedEventHandler OnFileSelected;
        public ScreenBase.DoBrowserActionEventHandler RaiseEvent;
        public DoChangeToExternalControl ChangeToExternalControl;
        /// <summary>
        /// Static, so it is shared by every instance; it is invoked on every selection change
        /// whether or not CursorChange has subscribers.
        /// </summary>
        public static CustomApi.MouseHandler MouseHandlerProc;
        /// <summary>
        /// Carries the row index of an activation or selection change. The two restore flags are
        /// filled only by SelectedIndexChanged, and only when SB.bInternalDisk is true.
        /// </summary>
        public class SelectEventArgs : EventArgs
        {
            public bool bRestoreDiskC;
            public bool bRestoreDiskA;
            public int m_SelectItem;
            public SelectEventArgs(int nSelectItem)
            {
                this.m_SelectItem = nSelectItem;
            }
        }

        public delegate void OnFileSelectedEventHandler(object sender,SelectEventArgs e);
        public delegate void CursorChangeEventHandler(object sender,SelectEventArgs e);
        public delegate void DoChangeToExternalControl();

        public enum ESort : int
        {
            Name = 0,
            Size = 1,
            Date = 2,
        }

        /// <summary>
        /// Presence of each USB slot at the last check; updateUSBState compares it with the current
        /// state to detect insertion or removal.
        /// </summary>
        private bool[] m_bPreUSBExist;
        /// <summary>
        /// Set by the DirPath setter when the first path segment starts with "USBDisk". The timer
        /// checks for removal only while this is true.
        /// </summary>
        private bool m_bIsUSB;

        #endregion

        #region Properties
        //######################Define classification###########################
        /// <summary>
        /// 按照標籤分類並顯示
        /// </summary>
        public bool isSortByMultiMark
        {
            get
            {
                return m_bSortByMultiMark;
            }
            // Copies the flag into the data object as well, so its listing and AddFileList's
            // grouping follow the same setting.
            set
            {
                m_bSortByMultiMark = value;
                m_FileListArray.isSortByMultiMark = value;
            }
        }

        /// <summary>
        /// Inserts the multi-path header at column position 1, matching the subitem that
        /// AddFileListItem and InsertFileListItem insert at index 1. Each call inserts one more
        /// header. The width list in ResizeColumsWidth gets its multi-path entry from
        /// Machine.isEnableAxesGroup, not from this flag.
        /// </summary>
        public void AddMultiCol()
        {
            m_bHasMultiCol = true;
            ColumnHeader newheader = new ColumnHeader();
            newheader.Text = ResMap.Lookup("MMI::FileMgr::MultiPath");
            newheader.TextAlign = HorizontalAlignment.Center;
            m_FileListView.Columns.Insert(1, newheader);
            ResizeColumsWidth();
        }
        //#######################################################################
        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
                m_FileListView.Font = value;
            }
        }
        /// <summary>
        /// Reports focus when either the inner list or the host control has it, since key input is
        /// redirected into the list.
        /// </summary>
        public override bool Focused
        {
            get
            {
                return m_FileListView.Focused || base.Focused;
            }
        }
        public bool Selected
        {
            get
            {
                return m_bSelected;
            }
            // Enables or disables the inner list; both SetFocus overloads do nothing while this is
            // false.
            set
            {
                m_bSelected = value;
                if(m_bSelected==true)
                {
                    m_FileListView.Enabled = true;
                }
                else
                {
                    m_FileListView.Enabled = false;
                }
            }
        }//Public Property Selected
        public virtual string DirPath
        {
            get
            {
                return m_szDirPath;
            }
            // Resets navigation to the new starting point: clears the parent stack, marks the top
            // folder, trims the inner path, derives the root and USB flag, then rebuilds the list.
            // Example: "\USBDisk2\NC\" gives InnerDirPath "\USBDisk2\NC", root "USBDisk2" and
            // m_bIsUSB true.
            set
            {
                m_szDirPath = value;
                m_szDirPathSeq.Clear();
                SetTopDir(true);

                InnerDirPath = m_szDirPath;
                m_szPathRoot = GetPathRoot(InnerDirPath);
                m_bIsUSB = m_szPathRoot.StartsWith("USBDisk");

                RefreshFileList();
            }
        }
        public string InnerDirPath
        {
            get
            {
                return m_szInnerDirPath;
            }
            set
            {
                m_szInnerDirPath = value;
                // Drops one trailing backslash. The Length > 1 test keeps a bare "\" intact so the
                // root can still be browsed.
                if (m_szInnerDirPath.Length > 1 &&
                         m_szInnerDirPath.Substring(m_szInnerDirPath.Length - 1, 1) == "\\")
                {
                    m_szInnerDirPath = m_szInnerDirPath.Substring(0, m_szInnerDirPath.Length - 1);
                }
            }
        }
        public string Filter
        {
            get
            {
                return m_szFilter;
            }
            set
            {
                // An empty filter is ignored and keeps the previous one; any other value rebuilds
                // the list right away.
                if (value.Length > 0)
                {
                    m_szFilter = value;
                    RefreshFileList();
                }
            }
        }
        public BorderStyle BorderStyle
        {
            get
            {
                return m_BorderStyle;
            }
            set
            {
                m_BorderStyle = value;
            }
        }
        public Color SelForeColor
        {
            get
            {
                return m_SelForeColor;
            }
            set
            {
                m_SelForeColor = value;
            }
        }
        public Color SelBackColor
        {
            get
            {
                return m_SelBackColor;
            }
            set
            {
                m_SelBackColor = value;
            }
        }
        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                base.BackColor = value;
                m_FileListView.BackColor = value;
            }
        }
        public override Color ForeColor
        {
            get
            {
                return base.ForeColor;
            }
            set
            {
                base.ForeColor = value;
                m_FileListView.ForeColor = value;
            }
        }
        public bool MultiSelected
        {
            get
            {
                return m_bMultiSelected;
            }
            set
            {
                m_bMultiSelected = value;
                if (m_bMultiSelected == true)
                {
                    m_FileListView.CheckBoxes = true;
                }
                else
                {
                    m_FileListView.CheckBoxes = false;
                }
            }
        }
        public int FileIndex
        {
            get
            {
                return ListViewIndexValue();
            }
            // Clamps the requested index to the range 0 to (subdirectory count + file count - 1)
            // from the last refresh, then focuses the list and selects that row. Example: 3
            // directories and 10 files with a value of 20 selects row 12, and -5 selects row 0.
            // The getter returns the last selected row instead.
            set
            {
                if (m_FileListView != null)
                {
                    m_nFileIndex = value;
                    if (m_nFileIndex > m_nSubDirsCount + m_nFilesCount - 1)
                    {
                        m_nFileIndex = (int)(m_nSubDirsCount + m_nFilesCount - 1);
                    }
                    if (m_nFileIndex < 0)
                    {
                        m_nFileIndex = 0;
                    }
                    m_FileListView.Focus();
                    m_FileListView.Items[m_nFileIndex].Selected = true;
                }
            }
        }
        public long Count
        {
            get
            {
                return m_nSubDirsCount + m_nFilesCount;
            }
        }
        public long SubDirsCount
        {
            get
            {
                return m_nSubDirsCount;
            }
        }
        public long FilesCount
        {
            get
            {
                return m_nFilesCount;
            }
        }
        public bool ShowExtName
        {
            get
            {
                return m_bShowExtName;
            }
            set
            {
                m_bShowExtName = value;
            }
        }
        public virtual bool ShowSubDir
        {
            get
            {
                return m_bShowSubDir;
            }
            set
            {
                m_bShowSubDir = value;
                m_FileListArray.SetShowSubDir(m_bShowSubDir);
            }
        }
        public int NameLength
        {
            set
            {
                // Finds the column by comparing its header with the text looked up now, so the
                // width is applied to the first column whose header matches and nothing changes if
                // none does. The same holds for SizeLength, DateLength and CommentLength.
                for (int i = 0; i < m_FileListView.Columns.Count; i++)
                {    
                    ColumnHeader col= m_FileListView.Columns[i];
                    if (col.Text == ResMap.Lookup("MMI::FileMgr::Name"))
                    {
                        col.Width =value;
                        return;
                    }
                }
            }
        }
        public int SizeLength
        {
            set
            {
                for (int i = 0; i < m_FileListView.Columns.Count; i++)
                {    
                    ColumnHeader col= m_FileListView.Columns[i];
                    if (col.Text == ResMap.Lookup("MMI::FileMgr::Size"))
                    {
                        col.Width =value;
                        return;
                    }
                }
            }
        }
        public int DateLength
        {
            set
            {
                for (int i = 0; i < m_FileListView.Columns.Count; i++)
                {    
                    ColumnHeader col= m_FileListView.Columns[i];
                    if (col.Text == ResMap.Lookup("MMI::FileMgr::Date"))
                    {
                        col.Width =value;
                        return;
                    }
                }
            }
        }
        public int CommentLength
        {
            set
            {
                for (int i = 0; i < m_FileListView.Columns.Count; i++)
                {    
                    ColumnHeader col= m_FileListView.Columns[i];
                    if (col.Text == ResMap.Lookup("MMI::FileMgr::Comment"))
                    {
                        col.Width =value;
                        return;
                    }
                }
            }
        }
        public string BackAction
        {
            set
            {
                m_szBackAction = value;
            }
        }
        public bool ShowItemImage
        {
            get
            {
                return m_bShowItemImage;
            }
            // Image index 0 is the folder bitmap and 1 the file bitmap, matching the nItemType
            // values passed to AddFileListItem. If either bitmap file is missing, the current
            // image list is left as it is.
            set
            {
                m_bShowItemImage = value;
                if (m_bShowItemImage)
                {
                    if (File.Exists(Paths.Res.RePath(@"\Common\Image\Folder.bmp")) && 
                        File.Exists(Paths.Res.RePath(@"\Common\Image\File.bmp")) )
                    {
                        m_FileListView.SmallImageList = new ImageList();
                        m_FileListView.SmallImageList.ImageSize = new Size(20, 20);
                        m_FileListView.SmallImageList.Images.Add((Image)(new Bitmap(Paths.Res.RePath(@"\Common\Image\folder.bmp"))));
                        m_FileListView.SmallImageList.Images.Add((Image)(new Bitmap(Paths.Res.RePath(@"\Common\Image\File.bmp"))));
                    }
                }
                else
                {
                    m_FileListView.SmallImageList = null;
                }
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// Columns start at width 0; OnResize sets the real widths through ResizeColumsWidth. The
        /// timer stays off until RefreshFileList runs while the control has a parent.
        /// </summary>
        public OBFileList()
        {
            m_FileListView.ItemActivate         +=new EventHandler(m_FileListView_ItemActivate);
            m_FileListView.SelectedIndexChanged +=new EventHandler(m_FileListView_SelectedIndexChanged);
            m_FileListView.ItemCheck            += new ItemCheckEventHandler(m_FileListView_ItemCheck);//3030 add
            m_FileListView.View = View.Details;
            m_FileListView.CheckBoxes = false;
            m_FileListView.FullRowSelect=true;
            // The font size from config is multiplied by the screen stretch factor, so text scales
            // with the display.
            m_FileListView.Font = new Font(MMIConfig.DefAppFontType, MMIConfig.FileList_FontSize * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            m_FileListView.Activation = ItemActivation.TwoClick;
            m_szDirPath = "\\";
            m_szInnerDirPath = "\\";
            m_szFilter = "*.*";
            m_SelForeColor = Color.White;
            m_SelBackColor = Color.Blue;
            this.Controls.Add(m_FileListView);

            m_FileListView.Columns.Add(ResMap.Lookup("MMI::FileMgr::Name")     , 0, HorizontalAlignment.Left);
            m_FileListView.Columns.Add(ResMap.Lookup("MMI::FileMgr::Size")     , 0, HorizontalAlignment.Left);
            m_FileListView.Columns.Add(ResMap.Lookup("MMI::FileMgr::Date")     , 0, HorizontalAlignment.Left);
            m_FileListView.Columns.Add(ResMap.Lookup("MMI::FileMgr::Comment")  , 0, HorizontalAlignment.Left);

            this.m_tmrFileListView.Interval = 1000;
            this.m_tmrFileListView.Enabled = false;
            this.m_tmrFileListView.Tick += new EventHandler(m_tmrFileListView_Tick);

            //4015檢測是否要管理USB磁碟機
            m_bPreUSBExist = new bool[USB_Count];
            // Takes an initial snapshot of every USB slot, so the first timer tick reports a
            // removal only for a drive that was present at construction or at a later check.
            for (int i = 0; i < USB_Count; i++)
            {
                updateUSBState(i);
            }

            // Keeps header texts in step with the language setting; Dispose removes this handler.
            Machine.Param.DoLanguageChange += new Machine.Param.LanguageChange(Param_DoLanguageChange);
        }
        public void SelectFile()
        {
            // Toggles the check mark of the focused row, but only in multi-select mode with at
            // least one row.
            if (m_bMultiSelected && m_FileListView.Items.Count > 0)
            {
                ListViewItem litem = m_FileListView.FocusedItem;
                litem.Checked = !litem.Checked;
                m_FileListView.Focus();
            }
        }
        /// <summary>
        /// Checks or unchecks only rows whose type is "File"; m_FileListView_ItemCheck also vetoes
        /// checks on any other row. Does nothing unless MultiSelected is set.
        /// </summary>
        public void SelectAllFile(bool bSelect)
        {
            if (m_bMultiSelected)
            {
                for (int i = 0; i < m_FileListView.Items.Count; i++)
                {
                    if (GetItemType(i) == "File")
                    {
                        ListViewItem Listitem = m_FileListView.Items[i];
                        Listitem.Checked = bSelect;
                    }
                }
                m_FileListView.Focus();
            }
        }
        /// <summary>
        /// Collects names in row order by asking the data object for each checked row index.
        /// </summary>
        public List<string> GetSelectedFiles()
        {
            //此method只回傳被Check的檔名
            List<string> files = new List<string>();
            files.Clear();
            for (int i = 0; i < m_FileListView.Items.Count; i++)
            {
                ListViewItem Listitem = m_FileListView.Items[i];
                if (Listitem.Checked)
                    files.Add(GetFileName(i));
            }
            return files;
        }
        /// <summary>
        /// Stops paging and USB polling; the next RefreshFileList that runs with a parent turns the
        /// timer back on.
        /// </summary>
        public void DisableRefresh()
        {
            m_tmrFileListView.Enabled = false;
        }
        /// <summary>
        /// Row index lookups go through the data object, so they refer to the lists from the last
        /// SetPathFilter call together with any later patches.
        /// </summary>
        public virtual string GetItemType(int nIndex)
        {
            return m_FileListArray.GetItemType(nIndex);
        }
        public virtual string GetFileName(int nIndex)
        {
            return m_FileListArray.GetFileName(nIndex);
        }
        public virtual string GetFileSize(int nIndex)
        {
            return m_FileListArray.GetFileSize(nIndex);
        }
        public virtual string GetFileDate(int nIndex)
        {
            return m_FileListArray.GetFileDate(nIndex);
        }
        /// <summary>
        /// Records whether the destination existed before copying. A new file gets a row inserted
        /// at its sorted place, while an overwritten file keeps its existing row. Only IOException
        /// is caught and shown; other exceptions reach the caller.
        /// </summary>
        public void CopyFile(string szSrc, string szDst)
        {
            
            try
            {
                bool bReplace = File.Exists(szDst);
                bool bCopyResult = Tools.DiskUI.m_FileCopyBox.CopyTo(szSrc, szDst, true, true);

                if (bCopyResult && (!bReplace))
                {
                    InsertFileListItem(m_FileListView, szDst);
                }
            }
            catch (IOException e)
            {
                ShowMessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Same replace-or-insert logic as CopyFile, but the work is done by the copy box's
        /// MergeHugeNc.
        /// </summary>
        public void MergeHugeNc(string szSrc, string szDst)
        {
            try
            {
                bool bReplace = File.Exists(szDst);
                bool bCopyResult = Tools.DiskUI.m_FileCopyBox.MergeHugeNc(szSrc, szDst,true);

                if (bCopyResult && (!bReplace))
                {
                    InsertFileListItem(m_FileListView, szDst);
                }
            }
            catch (IOException e)
            {
                ShowMessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Asks once for all checked rows, deletes them, then puts focus back on the row index that
        /// had it, or on the last row if the list is now shorter. Example: focus on row 7 and 6
        /// rows left afterwards gives focus to row 5. Nothing happens when no row is checked.
        /// </summary>
        public void DeleteCheckedFile()
        {
            int nFocusPoint = ListViewIndexValue();
            int nCheckedFile = 0;
            for (int i = 0; i < m_FileListView.Items.Count; i++)
            {
                ListViewItem litem = m_FileListView.Items[i];
                if (litem.Checked)
                {
                    nCheckedFile++;
                }
            }

            if (nCheckedFile > 0)
            {
                string szMessage;
                Frm_MMIMessageBox.InputButton inputButton = Frm_MMIMessageBox.InputButton.YesNo;
                try
                {
                    szMessage = ResMap.Lookup("MMI::Program::DelFileCheck") + "?";
                    if (ShowMessageBox.Show(szMessage, ResMap.Lookup("MMI::FileMgr::Title"), inputButton) == DialogResult.Yes)
                    {
                        DoDeleteCheckedFiles();
                        if (m_FileListView.Items.Count > nFocusPoint)
                        {
                            m_FileListView.Items[nFocusPoint].Focused = true;
                            m_FileListView.Items[nFocusPoint].Selected = true;
                        }
                        else if (m_FileListView.Items.Count >= 1)
                        {
                            m_FileListView.Items[m_FileListView.Items.Count-1].Focused = true;
                            m_FileListView.Items[m_FileListView.Items.Count-1].Selected = true;
                        }
                        m_FileListView.Update();
                    }
                }
                catch (IOException e)
                {
                    ShowMessageBox.Show(e.Message);
                }
            }

        }
        /// <summary>
        /// Works in two passes. The first deletes each checked entry on disk, and the second walks
        /// backward removing rows from the view and the data lists, so a removal never shifts rows
        /// not yet visited. A row counts as a directory when its index is below SubDirList.Count.
        /// Does nothing unless MultiSelected is set.
        /// </summary>
        public virtual void DoDeleteCheckedFiles()
        {
            if (m_bMultiSelected)
            {
                FileInfo fi;
                for (int i = 0; i < m_FileListView.Items.Count; i++)
                {
                    ListViewItem litem = m_FileListView.Items[i];
                    if (litem.Checked)
                    {
                        // Entries that Machine.isFileInUse reports are reported and skipped,
                        // except inside the macro folder. The second pass applies the same test,
                        // so skipped rows stay listed.
                        if (Machine.isFileInUse(litem.Text)&&InnerDirPath!=Paths.Dir.Macro)
                        {
                            ShowMessageBox.Show(litem.Text + ResMap.Lookup("MMI::Program::DelFileInhibit"), ResMap.Lookup("MMI::FileMgr::Title"));
                        }
                        else if (i < m_FileListArray.SubDirList.Count)
                        {
                            // Deletes the directory recursively, including everything inside it.
                            Directory.Delete(InnerDirPath + @"\" + litem.Text, true);
                        }
                        else
                        {
                            fi = new FileInfo(InnerDirPath + @"\" + litem.Text);
                            Frm_MMIMessageBox.InputButton inputButton = Frm_MMIMessageBox.InputButton.YesNo;

                            // For a read-only file the user decides: Yes clears the attribute; No
                            // unchecks the row, so the second pass keeps it in the list.
                            if ((int)fi.Attributes > 0)
                            {
                                if ((fi.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                                {
                                    if (ShowMessageBox.Show(fi.Name + ResMap.Lookup("MMI::Program::DelReadOnlyFile"), ResMap.Lookup("MMI::FileMgr::Title"), inputButton) == DialogResult.Yes)
                                    {
                                        fi.Attributes = FileAttributes.Normal;
                                    }
                                    else
                                    {
                                        litem.Checked = false;
                                    }
                                }
                            }
                            // Errors are caught per entry, so the remaining checked entries are
                            // still processed.
                            try
                            {
                                NcFile.DeleteHMF(InnerDirPath + @"\" + litem.Text);
                                Disk.File.CheckAndRemove(fi.DirectoryName + "\\" + fi.Name);
                            }
                            catch (Exception e)
                            {
                                ShowMessageBox.Show(e.Message);
                            }
                        }
                    }
                }
                // Backward walk, so RemoveAt(i) only shifts rows that have already been handled.
                for (int i = m_FileListView.Items.Count - 1; i >= 0; i--)
                {
                    ListViewItem litem = m_FileListView.Items[i];
                    if (litem.Checked)
                    {
                        if (!Machine.isFileInUse(litem.Text) || InnerDirPath == Paths.Dir.Macro)
                        {
                            m_FileListView.Items.RemoveAt(i);
                            if (i < m_FileListArray.SubDirList.Count)
                            {
                                m_FileListArray.SubDirList.RemoveAt(i);
                            }
                            else
                            {
                                // File rows follow the directory rows. Example: with 2
                                // directories, row 5 maps to FileList[3].
                                m_FileListArray.FileList.RemoveAt(i - m_FileListArray.SubDirList.Count);
                            }
                        }
                    }
                }
                m_FileListView.Focus();
            }
        }

        /// <summary>
        /// Checks every file row, then reuses the checked-delete path. Directory rows are never
        /// checked, so only files are removed, and nothing is deleted unless MultiSelected is set,
        /// because both helpers require it.
        /// </summary>
        public void DeleteAllFile()
        {
            string szMessage;
            Frm_MMIMessageBox.InputButton inputButton = Frm_MMIMessageBox.InputButton.YesNo;
            try
            {
                szMessage = ResMap.Lookup("MMI::Program::DelAllFileCheck");
                if (ShowMessageBox.Show(szMessage, ResMap.Lookup("MMI::FileMgr::Title"), inputButton) == DialogResult.Yes)
                {
                    this.SelectAllFile(true);
                    DoDeleteCheckedFiles();
                }
            }
            catch (IOException e)
            {
                ShowMessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// szFileName is a full path. The row is found by the bare file name through the binary
        /// search in FindItemIndex.
        /// </summary>
        public void DeleteFile(string szFileName)
        {
            string szMessage;
            Frm_MMIMessageBox.InputButton inputButton = Frm_MMIMessageBox.InputButton.YesNo;
            FileInfo fi = new FileInfo(szFileName);
            try
            {
                szMessage = ResMap.Lookup("MMI::Program::DelFileCheck") +
                                  fi.Name + "?";
                if (ShowMessageBox.Show(szMessage, ResMap.Lookup("MMI::FileMgr::Title"), inputButton) == DialogResult.Yes)
                {
                    fi.Delete();
                    RemoveFileListItem(m_FileListView, fi.Name);
                }
            }
            catch (IOException e)
            {
                ShowMessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// After the move, the data object gets the path again and the whole list is rebuilt from
        /// disk, instead of patching the single row.
        /// </summary>
        public void RenameFile(string szSrcName, string szDesName)
        {
            string szMessage;
            Frm_MMIMessageBox.InputButton inputButton = Frm_MMIMessageBox.InputButton.YesNo;
            FileInfo file1 = new FileInfo(szSrcName);
            FileInfo file2 = new FileInfo(szDesName);
            try
            {
                if (file2.Exists)
                {
                    szMessage = file2.Name + ResMap.Lookup("MMI::Program::OverWrite");
                    if (ShowMessageBox.Show(szMessage, ResMap.Lookup("MMI::FileMgr::Title"), inputButton) != DialogResult.Yes)
                    {
                        return;
                    }
                }
                file1.MoveTo(szDesName);
                m_FileListArray.SetPath(m_szInnerDirPath);
                RefreshFileList();
            }
            catch (IOException e)
            {
                ShowMessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Only stores state. Unlike the DirPath setter, it does not trim a trailing backslash,
        /// update m_szPathRoot or m_bIsUSB, or refresh, so RefreshFileList must follow.
        /// </summary>
        public void SetPathFilter(string szDirPath, string szFilter)
        {
            m_szDirPathSeq.Clear();
            SetTopDir(true);
            m_szDirPath = szDirPath;
            m_szInnerDirPath = m_szDirPath;
            m_szFilter = szFilter;
        }

        /// <summary>
        /// Rebuilds the view from scratch. While the control has no Parent, the data object is
        /// still updated but no rows are added and the timer stays off. A folder that does not
        /// exist leaves the list empty with the timer running. Any exception is swallowed, leaving
        /// whatever rows were added.
        /// </summary>
        public virtual void RefreshFileList()
        {
            try
            {
                m_nFileIndex = 0;
                m_nSubDirsCount = 0;
                m_nFilesCount = 0;
                m_FileListView.Items.Clear();

                if (Directory.Exists(m_szInnerDirPath))
                {
                    // This network folder needs WNet.ConnectToNetDir to succeed first; if it
                    // fails, the method returns with the list empty and the data object untouched.
                    if (Str.Equ(m_szInnerDirPath, @"\NETWORK\CNC"))
                    {
                        if (!WNet.ConnectToNetDir())
                        {
                            return;
                        }
                    }

                    m_FileListArray.SetPathFilter(m_szInnerDirPath, m_szFilter, m_bTopDir);
                    if (Parent != null)
                    {
                        m_tmrFileListView.Enabled = true;
                        m_nFilesCount = m_FileListArray.FileList.Count;
                        m_nSubDirsCount = m_FileListArray.SubDirList.Count;
                        // Directory rows get image 0 and empty size, date and comment cells.
                        // AddFileList's index arithmetic counts m_nSubDirsCount rows ahead of the
                        // files whether or not this block ran.
                        if (m_bShowSubDir)//存放  "..", 用來表示返回上一層
                        {
                            for (int i = 0; i < m_FileListArray.SubDirList.Count; i++)
                            {
                                AddFileListItem(m_FileListView, 0, m_FileListArray.SubDirList[i], "", "", "","");
                            }
                        }
                        AddFileList();
                    }
                }
                else
                {
                    m_FileListArray.SetPathFilter(m_szInnerDirPath, m_szFilter, m_bTopDir);
                    if (Parent != null)
                    {
                        m_tmrFileListView.Enabled = true;
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Replaces all rows with a ".." row, then up to two restore rows, without touching the
        /// data object's lists. SelectedIndexChanged maps rows 1 and 2 of this layout to the
        /// restore flags.
        /// </summary>
        public void SetToRestoreInternalDisk()
        {
            string szRestore1 = ResMap.Lookup("MMI::Setup::SB::Restore");
            m_FileListView.Items.Clear();
            AddFileListItem(m_FileListView, 0, "..", "", "", "","");
            if ((SB.Type == SB.SBType.Install))
            {
                if (SBUtility.bCanRestoreDiskC)
                {
                    AddFileListItem(m_FileListView, 1, szRestore1 + " DiskC", "", "", "","");
                }
                if (SBUtility.bCanRestoreDiskA)
                {
                    AddFileListItem(m_FileListView, 1, szRestore1 + " DiskA", "", "", "","");
                }
            }
            SetFocus();
        }
        /// <summary>
        /// Keeps the last selected row, or row 0 when nothing is selected, clamps it to the last
        /// row, then focuses, selects and scrolls it into view.
        /// </summary>
        public virtual void SetFocus()
        {
            if (m_bSelected == false)
            {
                return;
            }

            Focus();
            m_FileListView.Focus();
            int nTotalItems = m_FileListView.Items.Count;
            if (nTotalItems > 0)
            {
                int nSelect = 0;
                if (m_FileListView.SelectedIndices.Count > 0)
                {
                    nSelect = ListViewIndexValue();
                }
                if (nSelect < 0)
                {
                    return;
                }
                if (nSelect >= nTotalItems)
                {
                    nSelect = nTotalItems - 1;
                }
                m_FileListView.Items[nSelect].Focused = true;
                m_FileListView.Items[nSelect].Selected = true;
                m_FileListView.EnsureVisible(nSelect);
                m_FileListView.Update();
            }
        }
        /// <summary>
        /// Clears the current selection, then selects the first row whose text exactly equals
        /// szItemName. If no row matches, row 0 is selected.
        /// </summary>
        public virtual void SetFocus(string szItemName)
        {
            if (m_bSelected == false)
            {
                return;
            }

            int nFileItemCount;
            Focus();
            m_FileListView.Focus();
            if (m_FileListView.Items.Count <= 0)
            {
                return;
            }
            int nSelect = ListViewIndexValue();
            if (nSelect >= 0)
            {
                m_FileListView.Items[nSelect].Focused = false;
                m_FileListView.Items[nSelect].Selected = false;
            }
            int nItemIndex = 0;
            nFileItemCount = m_FileListView.Items.Count;
            for (int i = 0; i < nFileItemCount; i++)
            {
                if (m_FileListView.Items[i].SubItems[0].Text==szItemName)
                {
                    nItemIndex = i;
                    break;
                }
            }
            m_FileListView.Items[nItemIndex].Focused = true;
            m_FileListView.Items[nItemIndex].Selected = true;
            m_FileListView.EnsureVisible(nItemIndex);
            m_FileListView.Update();
        }   
        public void SetHideFileName(string szFileName)
        {
            m_szHideFileName = szFileName;
        }
        /// <summary>
        /// Builds the status line: the path, the subdirectory count (only if nonzero), the file
        /// count, the free space value divided by 1000 and labelled KB, then details of the
        /// selected row. Built-in English words are used when a lookup returns empty text. Example:
        /// "\NC 2 SubDirs 15 Files" followed by the free-space part.
        /// </summary>
        public string GetStatusText(int nSelectItem)
        {
            string szStatusText = InnerDirPath + " ";

            if (SubDirsCount > 0)
            {
                if (ResMap.Lookup("MMI::FileMgr::SubDirs").Length == 0)
                {
                    szStatusText = szStatusText + SubDirsCount + " SubDirs";
                }
                else
                {
                    szStatusText = szStatusText + SubDirsCount + " " + ResMap.Lookup("MMI::FileMgr::SubDirs");
                }
            }
            if (ResMap.Lookup("MMI::FileMgr::Files").Length == 0)
            {
                szStatusText = szStatusText + " " + FilesCount + " Files";
            }
            else
            {
                szStatusText = szStatusText + " " + FilesCount + " " + ResMap.Lookup("MMI::FileMgr::Files");
            }
            szStatusText = szStatusText + " " + ResMap.Lookup("MMI::Program::RestSpace") + ": " + Disk.GetFreeSpace(InnerDirPath) / 1000 + "KB  ";

            if (nSelectItem >= 0)
            {
                if (GetItemType(nSelectItem) == "File")
                {
                    szStatusText = szStatusText + "   " +
                        ResMap.Lookup("MMI::FileMgr::Name") + ": " + GetFileName(nSelectItem) + " " +
                        ResMap.Lookup("MMI::FileMgr::Date") + ": " + GetFileDate(nSelectItem) + " " +
                        ResMap.Lookup("MMI::FileMgr::Size") + ": " + GetFileSize(nSelectItem);
                }
                else
                {
                    // Non-file rows get only a name, appended directly after the two trailing
                    // spaces of the free-space part.
                    szStatusText = szStatusText + "Name: " + GetFileName(nSelectItem);
                }
            }
            return szStatusText;
        } 
        #endregion
        #region Protected Method
        protected void SetTopDir(bool IsTopDir)
        {
            m_bTopDir = IsTopDir;
        }
        /// <summary>
        /// Returns the first non-empty segment between backslashes. Example: "\USBDisk2\NC" gives
        /// "USBDisk2", and "\" gives "".
        /// </summary>
        protected string GetPathRoot(string szFullPath)
        {
            string[] strDivPath = szFullPath.Split(new char[] { '\\' });
            for (int i = 0; i < strDivPath.Length; i++)
            {
                if (strDivPath[i] != "")
                    return strDivPath[i];
            }
            return "";
        }
        /// <summary>
        /// Appends the next page of file rows. nMax, the current row count, is the combined index
        /// of the first file not yet shown, because directory rows come first. Example: 3
        /// directories and 450 files give indexes 3 to 202 on the first call, 203 to 402 on the
        /// next tick and 403 to 452 after that. When grouping by the multi-path mark there is no
        /// cap, so every remaining file is added in one call, marked files first.
        /// </summary>
        protected virtual void AddFileList()
        {
            int i, nMax,nCount,nLoop;
            string szName = "";//因為位置不同直接可以不重複定義字串，就是重複空間(測試)
            string szSize = "";
            string szDate = "";
            List<string[]> arrayWithMulti = new List<string[]>();
            List<string[]> arrayWithOutMulti = new List<string[]>();
            try
            {
                nMax = m_FileListView.Items.Count;
                // With no files there is nothing to page. Focus still goes to the current row, and
                // the call returns before BeginUpdate.
                if (m_FileListArray.FileList.Count == 0)
                {
                    SetFocus();
                    return;
                }

                // Remaining files = FileList.Count - (rows shown - directory rows).
                nCount = m_FileListArray.FileList.Count - m_FileListView.Items.Count+m_nSubDirsCount;
                //PerForm的RootDir搜尋只有顯示5個檔案就會變慢，原因雖然是因為顯示的東西太多
                //但實際上是因為讀了太多檔案導致變慢（TCPIP、IO等等原因）、只是反映再顯示上了
                if (nCount > OBFL_PAGEROWS && !isSortByMultiMark)
                {
                    nCount = OBFL_PAGEROWS;
                }
                m_FileListView.BeginUpdate();
                for (i = 0; i < nCount; i++)
                {
                    szName = "";
                    szSize = "";
                    szDate = "";
                    szName = m_FileListArray.GetFileName(nMax + i);
                    if (szName == m_szHideFileName)
                    {
                    }
                    else
                    {
                        // Cuts the name at its first dot. Example: "PART.A.NC" is shown as "PART".
                        if (!m_bShowExtName)
                        {
                            int nIndex;
                            nIndex = szName.IndexOf(".");
                            if (nIndex >= 0)
                                szName = szName.Substring(0, nIndex);
                        }

                        String szTitle = "";
                        string szMulti = ""; // For Multi-path
                        //3030 add Multipath:
                        string[] lineContent = m_FileListArray.GetFileContent(nMax + i, 5);

                        // The first element of the returned content becomes the comment column.
                        // Any element containing "$1" marks the file with "o" in the multi-path
                        // column, and the scan stops at the first null element.
                        if (lineContent != null)
                        {
                            szTitle = lineContent[0];
                            for (int j = 0; j < lineContent.Length; j++)
                            {
                                if (lineContent[j] == null)
                                    break;
                                if (lineContent[j].IndexOf("$1") >= 0)
                                {
                                    szMulti = "o";
                                    break;
                                }
                            }
                        }
                        // Grouping collects rows into two lists first, so all marked files can be
                        // added ahead of unmarked ones while each group keeps the data object's
                        // order.
                        if (isSortByMultiMark)
                        {
                            if (szMulti == "o")
                            {
                                arrayWithMulti.Add( new string[] { szName, m_FileListArray.GetFileSize(nMax + i), m_FileListArray.GetFileDate(nMax + i), szTitle
                                    , szMulti});
                            }
                            else
                            {
                                arrayWithOutMulti.Add(new string[] { szName, m_FileListArray.GetFileSize(nMax + i), m_FileListArray.GetFileDate(nMax + i), szTitle
                                    , szMulti });
                            }
                        }
                        else // No change
                        {
                            AddFileListItem(m_FileListView, 1, szName, m_FileListArray.GetFileSize(nMax + i),
                                m_FileListArray.GetFileDate(nMax + i), szTitle, szMulti);
                        }
                    }
                }
                // Sorting by Multi-path
                if (isSortByMultiMark)
                {
                    for (nLoop = 0; nLoop < arrayWithMulti.Count; nLoop ++)
                    {
                        AddFileListItem(m_FileListView, 1, arrayWithMulti[nLoop][0], arrayWithMulti[nLoop][1], arrayWithMulti[nLoop][2]
                            , arrayWithMulti[nLoop][3], arrayWithMulti[nLoop][4]);
                    }
                    for (nLoop = 0; nLoop < arrayWithOutMulti.Count; nLoop++)
                    {
                        AddFileListItem(m_FileListView, 1, arrayWithOutMulti[nLoop][0], arrayWithOutMulti[nLoop][1]
                            , arrayWithOutMulti[nLoop][2], arrayWithOutMulti[nLoop][3], arrayWithOutMulti[nLoop][4]);
                    }
                }
                m_FileListView.EndUpdate();
            }
            catch (Exception e)
            {
                // Stops the timer so later ticks do not run AddFileList again after a failure,
                // then shows the stack trace.
                m_tmrFileListView.Enabled = false;
                ShowMessageBox.Show(e.StackTrace);
            }
        }
        /// <summary>
        /// Locates the row by binary search over the row texts; the FileList index is the row index
        /// minus the directory count. Nothing is removed when the name is not found.
        /// </summary>
        protected virtual void RemoveFileListItem(ListView lvw_List, string szName)
        {
            int nIndex = FindItemIndex(lvw_List, szName);
            if (nIndex != -1)
            {
                lvw_List.Items.RemoveAt(nIndex);
                m_FileListArray.FileList.RemoveAt(nIndex - m_FileListArray.SubDirList.Count);
            }
        }
        /// <summary>
        /// Builds a row from disk: size in bytes, last write time, and the first line of the file
        /// as the comment. With the multi-path column on, the row is marked "o" if "$1" appears in
        /// that first line or in any of the next four. The row goes into the view and into FileList
        /// at the same sorted position. On any error nothing is inserted, the stream is closed and
        /// the timer stops.
        /// </summary>
        protected virtual void InsertFileListItem(ListView lvw_List, string szName)
        {
            FileInfo fo;
            ListViewItem litem;
            ListViewItem.ListViewSubItem SizeItem;
            ListViewItem.ListViewSubItem DateItem;
            ListViewItem.ListViewSubItem CommentItem;
            StreamReader Titlestream=null;
            int nInsertIndex;
            bool isOwrite = false;
            try
            {
                fo = new FileInfo(InnerDirPath + "\\" + szName);
                nInsertIndex = FindInsertIndex(lvw_List, szName);

                litem = new ListViewItem(szName);

                SizeItem = new ListViewItem.ListViewSubItem();
                SizeItem.Text = fo.Length.ToString();

                DateItem = new ListViewItem.ListViewSubItem();
                DateItem.Text = fo.LastWriteTime.ToString();
                
                string szComment ="";

                Titlestream = new StreamReader(InnerDirPath + "\\" + fo.Name);
                if (Titlestream != null)
                {
                    szComment = Titlestream.ReadLine();
                    if (szComment.IndexOf("$1") >= 0)
                    {
                        // The mark has been found in the first line, so no more lines are needed
                        // and the stream is closed here; the multi-path block below then skips
                        // reading.
                        isOwrite = true;
                        Titlestream.Close();
                    }
                }

                CommentItem = new ListViewItem.ListViewSubItem();
                CommentItem.Text = szComment;

                litem.SubItems.Add(SizeItem);
                litem.SubItems.Add(DateItem);
                litem.SubItems.Add(CommentItem);

                //3030 for multipath
                if (m_bHasMultiCol)
                {
                    if (!isOwrite&&Titlestream!=null)
                    {
                        for (int i = 1; i < 5; i++)
                        {
                            if (Titlestream.EndOfStream) break;
                            szComment = Titlestream.ReadLine();
                            if (szComment.IndexOf("$1") >= 0)
                            {
                                isOwrite = true;
                                break;
                            }
                        }
                       
                        Titlestream.Close();
                    }
                    ListViewItem.ListViewSubItem MultiItem;
                    MultiItem = new ListViewItem.ListViewSubItem();
                    if (isOwrite) MultiItem.Text ="o";
                    litem.SubItems.Insert(1, MultiItem); 
                }
                else if (Titlestream != null)
                {
                    Titlestream.Close();
                }
                litem.ImageIndex = 0;
                lvw_List.Items.Insert(nInsertIndex, litem);
                // The row index includes directory rows, so it is shifted into FileList's range.
                // Example: 2 directories and row 4 give FileList index 2.
                m_FileListArray.FileList.Insert(nInsertIndex - m_FileListArray.SubDirList.Count, fo);
            }
            catch 
            {
                m_tmrFileListView.Enabled = false;
                if(Titlestream!=null)Titlestream.Close();
            }
        }
        /// <summary>
        /// Builds the cells as Name, Size, Date, Comment. With the multi-path column on, the mark
        /// is inserted at index 1, giving Name, Multi, Size, Date, Comment, which matches the
        /// header order after AddMultiCol. nItemType is used directly as the image index: 0 for
        /// folder, 1 for file.
        /// </summary>
        protected virtual void AddFileListItem(ListView lvw_List, int nItemType, string szName, string szSize, string szDate, string szComment,string szMulti)
        {
            ListViewItem litem = new ListViewItem(szName);

            ListViewItem.ListViewSubItem SizeItem = new ListViewItem.ListViewSubItem();
            SizeItem.Text = szSize;

            ListViewItem.ListViewSubItem DateItem = new ListViewItem.ListViewSubItem();
            DateItem.Text = szDate;

            ListViewItem.ListViewSubItem CommentItem = new ListViewItem.ListViewSubItem();
            CommentItem.Text = szComment;

            litem.SubItems.Add(SizeItem);
            litem.SubItems.Add(DateItem);
            litem.SubItems.Add(CommentItem);

            //3030 for multipath
            if (m_bHasMultiCol)
            {
                ListViewItem.ListViewSubItem MultiItem = new ListViewItem.ListViewSubItem();
                MultiItem.Text = szMulti;
                litem.SubItems.Insert(1,MultiItem); 
            }


            litem.ImageIndex = nItemType;
            lvw_List.Items.Add(litem);
        }
        /// <summary>
        /// Returns the last entry of SelectedIndices, or -1 when no row is selected.
        /// </summary>
        protected int ListViewIndexValue()
        {
            int i;
            ListView.SelectedIndexCollection sic =m_FileListView.SelectedIndices; 
            i = -1;
            for (int x = 0; x < sic.Count; x++)
            {
                    i = sic[x];
            }
            return i;
        }
        #region Use Reference 3.0 FindItemIndex by 比對文字 忽略大小寫
        /// <summary>
        /// Binary search over row texts, which must be in ascending case-insensitive order for the
        /// comparisons to narrow correctly. Example with rows A, B, C, D, E searching "D": the
        /// probe at 2 finds "C" too small, the range narrows to 2 to 4, and the probe at 3 matches
        /// and returns 3. Returns -1 for an empty list or no match.
        /// </summary>
        protected int FindItemIndex(ListView lvw_List, string szName)
        {
            ListViewItem litem;
            int nLower = 0;
            int nUpper = lvw_List.Items.Count - 1;
            int nSeek = (nUpper - nLower) / 2 + nLower;
            litem = new ListViewItem("");

            if (nUpper < 0)
            {
                return -1;
            }

            litem = lvw_List.Items[nSeek];
            while (nSeek != -1)
            {
                if (Str.Equ(litem.Text, szName))
                {
                    return nSeek;
                }
                else
                {
                    if (string.Compare(litem.Text, szName, true) > 0)
                    {
                        // The probed text sorts after szName, so the search continues in the range
                        // 0 to nSeek.
                        nLower = 0;
                        nUpper = nSeek;
                    }
                    else
                    {
                        nLower = nSeek;
                    }
                }
                nSeek = (nUpper - nLower) / 2 + nLower;
                // When the midpoint can no longer move, only nSeek and nUpper are left to test; if
                // neither matches, the name is absent.
                if (nSeek != nLower)
                {
                    litem = lvw_List.Items[nSeek];
                }
                else
                {
                    if (nSeek >= 0)
                    {
                        litem = lvw_List.Items[nSeek];
                        if (Str.Equ(litem.Text, szName))
                        {
                            return nSeek;
                        }
                    }
                    if (Str.Equ(lvw_List.Items[nUpper].Text, szName))
                    {
                        return nUpper;
                    }
                    return -1;
                }
            }
            return nSeek;
        }

        /// <summary>
        /// Uses the same narrowing as FindItemIndex to find the row index where szName should be
        /// inserted. The index counts directory rows, so callers subtract SubDirList.Count for
        /// FileList. Example: an empty list gives nUpper -1 and nSeek 0, which falls through to
        /// Math.Min(1, 0) = 0.
        /// </summary>
        protected int FindInsertIndex(ListView lvw_List, string szName)
        {
            ListViewItem litem;
            int nLower = 0;
            int nUpper = lvw_List.Items.Count - 1;
            int nSeek = (nUpper - nLower) / 2 + nLower;
            litem = new ListViewItem("");

            if (nSeek == nLower)
            {
                nSeek = -1;
            }
            else
            {
                litem = lvw_List.Items[nSeek];
            }

            while (nSeek != -1)
            {
                if (Str.Equ(litem.Text, szName))
                {
                    break;
                }
                else
                {
                    if (string.Compare(litem.Text, szName, true) > 0)
                    {
                        nLower = 0;
                        nUpper = nSeek;
                    }
                    else
                    {
                        nLower = nSeek;
                    }
                }
                nSeek = (nUpper - nLower) / 2 + nLower;
                if (nSeek != nLower)
                {
                    litem = lvw_List.Items[nSeek];
                }
                else
                {
                    break;
                }
            }
            if (nSeek == -1)
                nSeek = Math.Min(nLower + 1, lvw_List.Items.Count);
            return nSeek;
        }
        #endregion

        #endregion
        #region Private Method
        /// <summary>
        /// The timer is stopped even when called from a finalizer. The handler is removed by a new
        /// delegate instance, which works because delegates compare equal by target and method.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            m_tmrFileListView.Enabled = false;
            if (disposing)
                Machine.Param.DoLanguageChange -= new Machine.Param.LanguageChange(Param_DoLanguageChange);
            base.Dispose(disposing);
        }

        /// <summary>
        /// Moves focus into the inner list so navigation keys reach it.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            m_FileListView.Focus();
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Makes the inner list fill the control, copies the current colours again, and recomputes
        /// column widths for the new size.
        /// </summary>
        protected override void OnResize(System.EventArgs e)
        {
            m_FileListView.Location = new System.Drawing.Point(0, 0);
            m_FileListView.Size = new System.Drawing.Size(this.Width, this.Height);
            m_FileListView.ForeColor = this.ForeColor;
            m_FileListView.BackColor = this.BackColor;
            ResizeColumsWidth();
            base.OnResize(e);
        }

        private bool isUSBExist(int nUSBIndex)
        {
            return Directory.Exists(getUSBPath(nUSBIndex));
        }

        /// <summary>
        /// Available width is the list width minus 16 + 5 minus both borders. Each column takes its
        /// configured width until the running total reaches the available width; that column is cut
        /// to fit and later columns get width 0. Example: 500 available and widths 200, 80, 150,
        /// 200 give 200, 80, 150 and 70. The width list must have at least as many entries as there
        /// are columns.
        /// </summary>
        private void ResizeColumsWidth()
        {
            int m_nFLWidth = m_FileListView.Width-(16+5);
            int nPareWidth = m_nFLWidth - SystemInformation.BorderSize.Width * 2;
            // A control not yet sized large enough keeps its current widths.
            if (nPareWidth < 0) return;

            List<int> nlistColumeWidth = new List<int>(new int[] { 
                MMIConfig.FileListLength_Name, 
                MMIConfig.FileListLength_Size,
                MMIConfig.FileListLength_Time,
                MMIConfig.FileListLength_Comment
            });
            if (Machine.isEnableAxesGroup) nlistColumeWidth.Insert(1, MMIConfig.FileListLength_Multi);

            int nCount=0;
            for (int i = 0; i < m_FileListView.Columns.Count; i++)
            {
                nCount += nlistColumeWidth[i];
                if (nCount < nPareWidth)
                    m_FileListView.Columns[i].Width = nlistColumeWidth[i];
                else
                {
                    m_FileListView.Columns[i].Width = nlistColumeWidth[i] - (nCount - nPareWidth);
                    for (int j = i + 1; j < m_FileListView.Columns.Count; j++)
                    {
                        m_FileListView.Columns[j].Width = 0;
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// 更新USB連接狀態
        /// </summary>
        /// <param name="nUSBIndex">USB連接頭號碼</param>
        /// <returns>0:不變 1:插入 -1:移除</returns>
        private int updateUSBState(int nUSBIndex)
        {
            int nIsNew = 0;// no change
            if (!isUSBExist(nUSBIndex) && m_bPreUSBExist[nUSBIndex]) nIsNew = -1;
            else if (isUSBExist(nUSBIndex) && !m_bPreUSBExist[nUSBIndex]) nIsNew = 1;
            // The snapshot is refreshed on every call, so each insertion or removal is reported
            // once only.
            m_bPreUSBExist[nUSBIndex] = isUSBExist(nUSBIndex);
            return nIsNew;
        }

        /// <summary>
        /// Example: index 0 gives "\USBDisk", 1 gives "\USBDisk2", and 8 gives "\USBDisk9".
        /// </summary>
        private string getUSBPath(int nUSBIndex)
        {
            int nUSBnumber = nUSBIndex + 1;
            string szUSBPath = @"\USBDisk";
            if (nUSBIndex != 0) szUSBPath += nUSBnumber.ToString();
            return szUSBPath;
        }

        /// <summary>
        /// Each tick first pages in more file rows if the data object holds files not yet shown,
        /// then, for a USB path, rebuilds the list when that drive has just disappeared. The
        /// rebuild then finds the folder missing and leaves the list empty.
        /// </summary>
        private void m_tmrFileListView_Tick(object sender,EventArgs e)
        {
            //當Listview裡的Items數量小於FileList中檔案數量，就Add至Listview
            int nAddCount = m_FileListArray.FileList.Count - (m_FileListView.Items.Count - m_nSubDirsCount);
            if (nAddCount > 0)
            {
                AddFileList();
            }
            //4015 USB hot swap管理
            if (m_bIsUSB)
            {
                int nUSBNumber=0;
                // Strips the 7-character "USBDisk" prefix and turns the remaining number into a
                // slot. Example: "USBDisk3" gives slot 2, whose path getUSBPath builds as
                // "\USBDisk3".
                if (m_szPathRoot.Length != 7) //不是USBDisk
                    nUSBNumber = int.Parse((m_szPathRoot.Remove(0, 7))) - 1;
                else
                nUSBNumber = 0;
                bool isPreEnvExist = updateUSBState(nUSBNumber) == -1;
                if (isPreEnvExist)
                {
                    this.RefreshFileList();
                }
            }

        }
        /// <summary>
        /// Vetoes check marks on any row whose type is not "File", so directory rows and the ".."
        /// row cannot be checked.
        /// </summary>
        private void m_FileListView_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (GetItemType(e.Index) != "File")
            {
                e.NewValue = CheckState.Unchecked;
            }
        }
        /// <summary>
        /// Handles a double-click or Enter on a row. Below the top, row 0 goes back one level. At
        /// the top, a ".." row at index 0 raises the back action and the external-control switch,
        /// then returns. Any other directory row descends into that directory. OnFileSelected is
        /// raised after InnerDirPath changes, and a non-file row then triggers a rebuild of the
        /// list.
        /// </summary>
        private void m_FileListView_ItemActivate(object sender,EventArgs e)
        {
            bool bBack = false;
            int nItemSelect = ListViewIndexValue();
            if(nItemSelect==-1)
            {
                return;
            }
            SelectEventArgs args = new SelectEventArgs(nItemSelect);
            if (m_bTopDir == false && nItemSelect == 0)
            {
                bBack = true;
            }
            else if (m_bTopDir == true && nItemSelect == 0 && m_FileListView.Items[nItemSelect].Text == "..")
            {
                   
                if (RaiseEvent != null)
                {
                    this.RaiseEvent(this, new Calleno.OpenCNC.Forms.ActionEventArgs(m_szBackAction));
                }
                if (ChangeToExternalControl != null)
                {
                    this.ChangeToExternalControl();
                }
                if (m_FileListView.Items[nItemSelect].Checked == true)
                {
                    m_FileListView.Items[nItemSelect].Checked = false;
                }
                return;
            }
            if (bBack)
            {
                // With a single entry left, popping it returns to the starting folder, so the top
                // flag is set back to true.
                if (m_szDirPathSeq.Count == 1)
                {
                    SetTopDir(true);
                }
                InnerDirPath = m_szDirPathSeq[m_szDirPathSeq.Count-1];
                m_szDirPathSeq.RemoveAt(m_szDirPathSeq.Count - 1);
            }
            else if (FileIndex < SubDirsCount)
            {
                string szName;
                szName = GetFileName(nItemSelect);
                m_szDirPathSeq.Add(InnerDirPath);
                SetTopDir(false);
                // Avoids a doubled backslash at the root. Example: "\" + "NC" gives "\NC", and
                // "\NC" + "\" + "SUB" gives "\NC\SUB".
                if (InnerDirPath == @"\")
                {
                    InnerDirPath = InnerDirPath + szName;
                }
                else
                {
                    InnerDirPath = InnerDirPath + @"\" + szName;
                }
            }

            if (MultiSelected)
            {
                // In multi-select mode, activating a row also toggles its check mark; the
                // ItemCheck handler still vetoes checks on non-file rows.
                m_FileListView.Items[nItemSelect].Checked = !m_FileListView.Items[nItemSelect].Checked;
                if (OnFileSelected != null && args.m_SelectItem > -1)
                {
                    this.OnFileSelected(this,args);
                }
            }
            else
            {
                if (OnFileSelected != null && args.m_SelectItem > -1)
                {
                    this.OnFileSelected(this, args);//中間物
                }
            }

            //Page 物件 m_FileListBox_OnFileSelected
            if (GetItemType(args.m_SelectItem) != "File")
            {
                RefreshFileList();//換頁
                SetFocus();
            }
        }
        private void m_FileListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            SelectEventArgs args = new SelectEventArgs(this.ListViewIndexValue());
            if (CursorChange != null&&args.m_SelectItem>-1)
            {
                // Maps rows to the layout built by SetToRestoreInternalDisk. Row 1 means DiskC
                // when DiskC can be restored and DiskA otherwise, and row 2 means DiskA.
                if(SB.bInternalDisk)//Install Disk 還原DiskC 或DiskA 
                {
                    if (args.m_SelectItem == 0)
                    {
                        args.bRestoreDiskC = false;
                        args.bRestoreDiskC = false;
                    }
                    if (args.m_SelectItem == 1 && SBUtility.bCanRestoreDiskC)
                    {
                        args.bRestoreDiskC = true;
                    }
                    else if(args.m_SelectItem == 2 || args.m_SelectItem == 1)
                    {
                        args.bRestoreDiskA = true;
                    }
                }

                CursorChange(this, args);
                
            }
            if (MouseHandlerProc != null)
            {
                MouseHandlerProc();
            }
        }
        /// <summary>
        /// Renames headers by position. The order Name, optional MultiPath, Size, Date, Comment
        /// matches the columns once AddMultiCol has inserted at position 1. The NameLength to
        /// CommentLength setters find columns by this current text.
        /// </summary>
        private void Param_DoLanguageChange()
        {
            int nColumn = 0;
            m_FileListView.Columns[nColumn++].Text = ResMap.Lookup("MMI::FileMgr::Name");
            if (m_bHasMultiCol) m_FileListView.Columns[nColumn++].Text = ResMap.Lookup("MMI::FileMgr::MultiPath");
            m_FileListView.Columns[nColumn++].Text = ResMap.Lookup("MMI::FileMgr::Size");
            m_FileListView.Columns[nColumn++].Text = ResMap.Lookup("MMI::FileMgr::Date");
            m_FileListView.Columns[nColumn++].Text = ResMap.Lookup("MMI::FileMgr::Comment");
        }
        #endregion
    }
}
