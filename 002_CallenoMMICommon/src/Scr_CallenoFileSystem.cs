/*
 * Embeddable file-browser screen with a drive list on top, a label showing the current path and
 * free space, and a file list below. All three share one OBFileListDataBase that holds the path,
 * filter and listing. Picking a drive or folder changes the path through SetPath, which reloads
 * both the data and the view. Picking a file raises, in order, each action name given to
 * SetFileSelectAction. The controls are created in On_Init, so the public setters need On_Init to
 * have run first. Two registered actions let the host query this screen and switch to it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Calleno.OpenCNC;

using Calleno.MMICommon.OBControl;
using Calleno.MMICommon;

namespace Calleno.MMICommon
{
    public class Scr_CallenoFileSystem : ScreenBase
    {
        #region 資料區域
        private OBFileListDataBase m_FileListData;
        private OBFileListViewBase m_FileListView;
        private OBDriverList m_FileDevice;
        private Label m_lbPathAndFreeSpace;

        /// <summary>
        /// Action names raised when a file is picked; while null, file picks do nothing.
        /// </summary>
        private List<string> m_FileSelectAction;
        #endregion

        #region 函數區域
        public Scr_CallenoFileSystem()
            : base()
        {
            CreateScreen();
            this.CloseButtonVisible = false;
        }
        public override void InitByParent()
        {
            this.LoadScreen();
        }
        public override void On_Init()
        {
            // Controls are built once; later calls return early.
            if (isLoaded == true)
            {
                return;
            }
            this.m_FileListData = new OBFileListDataBase();
            // Needs the data object created just above, since the setting is written straight into
            // it.
            this.SetShowSubDir(true);
            this.m_FileListView = new OBFileListViewBase(this.m_FileListData);
            this.m_FileListView.MultiSelected = false;
            this.m_FileListView.ForeColor = Color.Black;
            this.m_FileListView.BackColor = Color.White;
            this.m_FileListView.Font = new Font(MMIConfig.DefAppFontType, MMIConfig.FileList_FontSize * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            this.m_FileListView.OnFileSelected += new OBFileListViewBase.OnFileSelectedEventHandler(m_FileListView_OnFileSelected);
            this.Controls.Add(this.m_FileListView);

            this.m_FileDevice = new OBDriverList(OBControl.ImagePicture.NormalImageList);
            this.m_FileDevice.ForeColor = Color.Black;
            this.m_FileDevice.BackColor = Color.White;
            this.m_FileDevice.TabIndex = 2;
            this.m_FileDevice.OnDriverSelected += new OBDriverList.OnDriverSelectedEventHandler(m_FileDevice_OnDriverSelected);
            this.Controls.Add(this.m_FileDevice);

            // The screen opens on the external device path. The listing itself is loaded by
            // RefreshList in On_Show.
            this.m_FileListData.Path = MMIApi.ExternalDevice();

            this.m_lbPathAndFreeSpace = new Label();
            this.m_lbPathAndFreeSpace.Font = new Font(MMIConfig.DefAppFontType, MMIConfig.FileList_FontSize * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            this.m_lbPathAndFreeSpace.ForeColor = Color.Black;
            this.m_lbPathAndFreeSpace.BackColor = Color.Silver;
            this.Controls.Add(this.m_lbPathAndFreeSpace);

            // Lays the controls out over the screen's own bounds, with the drive list shown and
            // single selection.
            this.SetLayout(this.Location, this.Size, true, false);

        }
        public override void On_Show()
        {
            this.m_FileDevice.StartIndex = Machine.Param.ExtDisk_ID;
            this.m_FileDevice.RefreshDeviceStatus();
            // Drive detection runs only while the screen is visible; On_Hide turns it off.
            this.m_FileDevice.DetectRuntimeEnabled = true;
            this.RefreshList();
        }
        public override void On_Hide(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            this.m_FileDevice.DetectRuntimeEnabled = false;
        }

        public List<string> GetSelectFileName()
        {
            List<string> selectFileName = this.m_FileListView.GetSelectedFiles();

            return selectFileName;
        }
        public string GetCurrentPath()
        {
            return this.m_FileListData.Path;
        }
        public void SelectAll()
        {
            this.m_FileListView.SelectAllFile(true);
        }
        public void CancelSelectAll()
        {
            this.m_FileListView.SelectAllFile(false);
        }
        public void SetPath(string szPath)
        {
            this.m_FileListData.Path = szPath;
            this.RefreshList();
        }
        public void SetFilter(string szFilter)
        {
            this.m_FileListData.SetFilter(szFilter);
            this.RefreshList();
        }
        /// <summary>
        /// Unlike SetPath and SetFilter, this method and SetShowSubDir only change the data
        /// settings and do not reload the list. Call RefreshList afterwards to see the change.
        /// </summary>
        public void SetDataLocation(OBFileListDataBase.EFileListDataLocation Location)
        {
            this.m_FileListData.SetDataLocation(Location);
        }
        public void SetShowSubDir(bool bShowSubDir)
        {
            this.m_FileListData.SetShowSubDir(bShowSubDir);
        }
        /// <summary>
        /// Stacks the three controls below the title, each as wide as the screen. The height left
        /// after the title is split into 20% for the drive list (0 when bShowDriver is false), 5%
        /// for the path line and the rest for the file list. For a 600-high screen with a 40-high
        /// title, h becomes 560, giving 112, 28 and 420 pixels. Only the controls' Y positions
        /// change; their X positions are kept.
        /// </summary>
        public void SetLayout(Point Location, Size ScreenSize, bool bShowDriver, bool bMultiSelected)
        {
            int w = ScreenSize.Width;
            int h = ScreenSize.Height;
            int nHeight = 0;
            int nLineHeight = 0;
            int nFileListLeight = 0;

            int nTopPos = 0;
            m_FileDevice.Width = w;
            m_lbPathAndFreeSpace.Width = w;
            m_FileListView.Width = w;

            Point titleLoc = TitleLocation;
            nTopPos = titleLoc.Y + TitleSize.Height;
            // From here on, h is the height below the title.
            h = h - TitleSize.Height;

            nLineHeight = (int)(0.05 * h);
            if (bShowDriver)
            {
                nHeight = (int)(0.2 * h);
            }

            nFileListLeight = (h - nHeight - nLineHeight);

            m_FileDevice.Height = nHeight;
            m_lbPathAndFreeSpace.Height = nLineHeight;
            m_FileListView.Height = nFileListLeight;
            m_FileDevice.Location = new Point(m_FileDevice.Location.X, nTopPos);
            nTopPos = nTopPos + nHeight;

            m_lbPathAndFreeSpace.Location = new Point(m_lbPathAndFreeSpace.Location.X, nTopPos);
            nTopPos = nTopPos + nLineHeight;

            m_FileListView.Location = new Point(m_FileListView.Location.X, nTopPos);

            m_FileListView.MultiSelected = bMultiSelected;

            // The screen itself takes the full ScreenSize, title included.
            Width = ScreenSize.Width;
            Height = ScreenSize.Height;

            Top = Location.Y;
            Left = Location.X;
        }
        public void RefreshList()
        {
            this.m_FileListData.RefreshList();
            this.m_FileListView.RefreshFileList();
            string Path = this.GetCurrentPath();
            // Bytes are divided by 1000 with integer truncation, so 2,500,900 free bytes shows as
            // 2500KB.
            ulong FreeSpace = Tools.Disk.GetFreeSpace(Path) / 1000;
            m_lbPathAndFreeSpace.Text = Path + "  " + ResMap.Lookup("MMI::Program::RestSpace") + ":" + FreeSpace + "KB";
        }
        /// <summary>
        /// Keeps the caller's list itself, so later changes to that list change which actions are
        /// raised.
        /// </summary>
        public void SetFileSelectAction(List<string> ActionList)
        {
            m_FileSelectAction = ActionList;
        }

        #region 初始化函式
        private void CreateScreen()
        {
            InitFenuActionDic();
        }
        private void InitFenuActionDic()
        {
            // Registered from the constructor, before On_Init has built any controls.
            this.AddAction("GetCallenoFileSystem", new ScreenBase.DoActionHandler(GetCallenoFileSystem));
            this.AddAction("DoShowCallenoFileSystem", new ScreenBase.DoActionHandler(DoShowCallenoFileSystem));
        }
        #endregion
        #region 查詢動作函式
        private void GetCallenoFileSystem(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            // Answers the query by raising a browser action named "CallenoFileSystem".
            RaiseBrowserAction(this, new Calleno.OpenCNC.Forms.ActionEventArgs("CallenoFileSystem"));
        }
        #endregion
        private void DoShowCallenoFileSystem(object sender, Calleno.OpenCNC.Forms.ActionEventArgs e)
        {
            RaiseSwitchScreen();
        }
        private void m_FileDevice_OnDriverSelected(object sender, OBDriverList.SelectEventArgs e)
        {
            string DriverPath = e.SelectDevice;
            // The network entry is handled separately: after a successful connect, the path
            // becomes \NETWORK\CNC rather than the selected entry.
            if (Tools.Str.Equ(DriverPath, "\\NETWORK"))
            {
                // 連線到網路磁碟機
                if (WNet.ConnectToNetDir() == false)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::FileMgr::DirNotExist"), ResMap.Lookup("MMI::FileMgr::Title"));
                    return;
                }
                else
                {
                    DriverPath = @"\NETWORK\CNC";
                    this.SetPath(DriverPath);
                }
            }
            else
            {
                // Any other drive must exist as a directory; otherwise a message is shown and the
                // current path is kept.
                if (Tools.Disk.Dir.Exist(DriverPath) == false)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::FileMgr::DirNotExist"), ResMap.Lookup("MMI::FileMgr::Title"));
                    return;
                }
                else
                {
                    this.SetPath(DriverPath);
                }
            }
        }
        private void m_FileListView_OnFileSelected(object sender, OBFileListViewBase.SelectEventArgs Args)
        {
            // Any item that is not a file, the parent entry included, is handled as a folder.
            if (Args.Type == OBFileListViewBase.EItemType.File)
            {
                OnFileSelect();
                return;
            }

            string Name = Args.Name;
            OnFolderSelect(Name);
        }
        private void OnFolderSelect(string szName)
        {
            string Path = GetCurrentPath();
            // Going up drops the last backslash segment, so \DiskC\NC\Sub becomes \DiskC\NC. A
            // path whose only backslash is at index 0, such as \DiskC, or that has none, stays
            // where it is.
            if (Tools.Str.Equ(szName, ".."))
            {
                int LastSlash = Path.LastIndexOf(@"\");
                if (LastSlash <= 0)
                {
                    return;
                }
                Path = Path.Substring(0, LastSlash);

                this.SetPath(Path);
                return;
            }
            else
            {
                // Entering a folder appends its name after a backslash separator.
                Path = Path + "\\" + szName;
                this.SetPath(Path);
            }
        }
        private void OnFileSelect()
        {
            if (this.m_FileSelectAction == null)
            {
                return;
            }
            // Actions are raised in list order, one per entry, duplicates included.
            for (int i = 0; i < this.m_FileSelectAction.Count; i++)
            {
                RaiseBrowserAction(this, new Calleno.OpenCNC.Forms.ActionEventArgs(this.m_FileSelectAction[i]));
            }
        }
        #endregion
    }
}
