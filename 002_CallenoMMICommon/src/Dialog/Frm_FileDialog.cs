/*
 * A modal file-picker form: a device list on the left picks a drive, a file list shows that
 * drive's folders and files, and text boxes hold the path, the filter and the chosen file name.
 * Callers build it, call SetLayout to load the start path, filter and default name, then
 * ShowDialog. Cursor moves in the file list copy the highlighted file name into TxtFileName and
 * refresh the status bar. Confirming copies that text box into SelectedFileName and mirrors both
 * selections into FileDialogBox, then closes with OK. Cancelling clears FileDialogBox and closes
 * with Cancel. Function keys are handled on key-up, after a short start-up delay.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using Calleno.MMICommon;
using Calleno.MMICommon.OBControl;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.Install_Backup;
using Calleno.OpenCNC;
using Microsoft.WindowsCE.Forms;

namespace Calleno.MMICommon.Dialog
{
    /// <summary>
    /// Frm_FileDialog 的摘要描述。
    /// </summary>
    public class Frm_FileDialog : System.Windows.Forms.Form
    {
        public CustomApi.MouseHandler MouseHandlerProc;
        public CustomApi.KeyHandler KeyHandlerProc;
        public ScreenBase.DoBrowserActionEventHandler RaiseEvent;
        /// <summary>
        /// Set by any form key-down and never cleared, so KeyUp ignores a key released before any
        /// key was pressed on this form.
        /// </summary>
        public bool bKeyDown = false;
        public string SelectedFileName = "";
        public string SelectedDirPath = "";
        protected System.Windows.Forms.TextBox TxtLocation = new System.Windows.Forms.TextBox();
        protected System.Windows.Forms.TextBox TxtFilter = new System.Windows.Forms.TextBox();
        protected Calleno.MMICommon.OBControl.OBFileList FileListBox = new Calleno.MMICommon.OBControl.OBFileList();
        protected Calleno.MMICommon.OBControl.OBCallenoDriverList DeviceListBox = new Calleno.MMICommon.OBControl.OBCallenoDriverList();
        protected System.Windows.Forms.Label LabFileNameTitle = new System.Windows.Forms.Label();
        protected System.Windows.Forms.TextBox TxtFileName = new System.Windows.Forms.TextBox();
        protected System.Windows.Forms.StatusBar FileStatus = new System.Windows.Forms.StatusBar();
        protected System.Windows.Forms.Button Btn_Ok = new System.Windows.Forms.Button();
        protected System.Windows.Forms.Button Btn_Cancel = new System.Windows.Forms.Button();
        /// <summary>
        /// Index into the focus cycle used by FocusToControl: 0 file list, 1 device list, 2
        /// location, 3 filter, 4 OK, 5 Cancel.
        /// </summary>
        protected int m_nCurrentControl = 0;

        private System.Windows.Forms.Label m_LabLocationTitle = new System.Windows.Forms.Label();
        private System.Windows.Forms.Label m_LabFilterTitle = new System.Windows.Forms.Label();
        private ulong m_nDiskFreeSpace = 0;
        /// <summary>
        /// Tick count stamped in MyLayout; KeyUp ignores keys until enough milliseconds have passed
        /// since then.
        /// </summary>
        private long m_nStartTime = 0;

        /// <summary>
        /// Enables or disables the filter and file-name boxes; call it after SetLayout, because the
        /// restore subclass's MyLayout disables the filter itself.
        /// </summary>
        public void SetLayoutproperty(bool FilterEditable, bool FilenameEditable)
        {
            this.TxtFilter.Enabled = FilterEditable;
            this.TxtFileName.Enabled = FilenameEditable;
        }
        /// <summary>
        /// Call before ShowDialog; CommonLayout loads path, filter and list contents, then the
        /// overridable MyLayout applies the per-dialog sizing and start focus.
        /// </summary>
        public void SetLayout(string BoxTitle, string FilePath, string Filter, string SaveDefualtName, bool MultiSelected, int x, int y)
        {
            CommonLayout(BoxTitle, FilePath, Filter, SaveDefualtName, MultiSelected, x, y);
            MyLayout(SaveDefualtName);
        }
        public Frm_FileDialog()
        {
            InitializeComponent();
            SB.Init();
        }
        /// <summary>
        /// Hides Form.ShowDialog rather than overriding it, so runtime device detection is switched
        /// on only while this modal loop runs, and only when the call goes through a
        /// Frm_FileDialog-typed reference.
        /// </summary>
        public DialogResult ShowDialog()
        {
            DeviceListBox.DetectRuntimeEnabled = true;
            DialogResult result = base.ShowDialog();
            DeviceListBox.DetectRuntimeEnabled = false;
            return result;
        }
        public virtual void ControlFocusForward()
        {
            m_nCurrentControl++;
            // Wraps after the last control, e.g. 5 becomes 6 % 6 = 0, returning focus to the file
            // list.
            m_nCurrentControl %= 6;
            FocusToControl();
        }
        public virtual void ControlFocusToDevice()
        {
            this.DeviceListBox.SetFocus();
        }
        public virtual void ScreenSaver_MouseMove(object sender, object e)
        {
            if (MouseHandlerProc != null) MouseHandlerProc();
        }
        public virtual void ScreenSaver_KeyDown(object sender, object e)
        {
            if (KeyHandlerProc != null) KeyHandlerProc();
        }
        public virtual void Frm_FileDialog_KeyDown(object sender, KeyEventArgs e)
        {
            bKeyDown = true;
        }
        public virtual void Frm_FileDialog_KeyUp(object sender, KeyEventArgs e)
        {
            if (bKeyDown)
            {
                if (Machine.isNewMMI)
                {
                    // With the start stamp at 10000 and the tick count at 10800, 800 < 1000 drops
                    // the key on the new MMI, while the 300 ms limit below lets it through.
                    if ((Environment.TickCount - m_nStartTime) < 1000)
                        return;
                }
                else
                {
                    if ((Environment.TickCount - m_nStartTime) < 300)
                        return;
                }
                // Escape cancels here, and the switch below has no Escape case, so it does not act
                // twice.
                if ((e.KeyCode == Keys.Escape))
                    Btn_Esc();
                switch (e.KeyCode)
                {
                    case Keys.F1:
                        this.Btn_Ok_Click(this, null);
                        break;
                    case Keys.Tab:
                    case Keys.F2:
                        ControlFocusForward();
                        break;
                    case Keys.F3:
                    case Keys.F4:
                        break;
                    case Keys.F5:
                        // The break runs whatever the condition, so F5 does nothing on machines
                        // without these key layouts.
                        if (Machine.is5KeyFenu || Machine.isNewMMI)
                            Btn_Esc(); break;
                    case Keys.F8:
                        if (Machine.is8KeyFenu)
                            Btn_Esc(); break;
                }
            }
        }
        /// <summary>
        /// Builds the status line from the list's current folder, the subfolder count (only when
        /// above zero), the file count, free space and, when SelectItem is 0 or more, details of
        /// that item; localized words fall back to English when the lookup is empty.
        /// </summary>
        public virtual string GetStatusText(int SelectItem)
        {
            string retStr;
            retStr = FileListBox.InnerDirPath + " ";
            if (FileListBox.SubDirsCount > 0)
            {
                if (ResMap.Lookup("MMI::FileMgr::SubDirs").Length == 0)
                    retStr += FileListBox.SubDirsCount.ToString() + " SubDirs";
                else
                    retStr += FileListBox.SubDirsCount.ToString() + " " + ResMap.Lookup("MMI::FileMgr::SubDirs");
            }
            if (ResMap.Lookup("MMI::FileMgr::Files").Length == 0)
                retStr += " " + FileListBox.FilesCount.ToString() + " Files";
            else
                retStr += " " + FileListBox.FilesCount.ToString() + " " + ResMap.Lookup("MMI::FileMgr::Files");

            // Free space always comes from the NC directory, not the folder on screen; integer
            // division means 2500999 from Disk.GetFreeSpace shows as 2500KB.
            retStr = retStr + " " + ResMap.Lookup("MMI::Program::RestSpace") + ": " + (Disk.GetFreeSpace(Paths.CncDir.NC) / 1000).ToString() + "KB" + "  ";
            if (SelectItem >= 0)
            {
                if (FileListBox.GetItemType(SelectItem) == "File")
                {
                    retStr += "   "
                    + ResMap.Lookup("MMI::FileMgr::Name") + ": " + FileListBox.GetFileName(SelectItem)
                    + " " + ResMap.Lookup("MMI::FileMgr::Date") + ": " + FileListBox.GetFileDate(SelectItem)
                    + " " + ResMap.Lookup("MMI::FileMgr::Size") + ": " + FileListBox.GetFileSize(SelectItem);
                }
                else
                {
                    // A non-file item such as a folder gets only its name, with a fixed English
                    // label.
                    retStr += "Name: " + FileListBox.GetFileName(SelectItem);
                }
            }
            return retStr;
        }

        /// <summary>
        /// Wired to KeyUp, not KeyDown; pressing Return navigates the list to the typed path and
        /// makes it the selected directory.
        /// </summary>
        public virtual void TxtLocation_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                FileListBox.DirPath = TxtLocation.Text.ToString();
                SelectedDirPath = FileListBox.DirPath;
                FileStatus.Text = GetStatusText(-1);
            }
        }
        /// <summary>
        /// Return re-filters the current list, e.g. typing *.nc shows only matching files.
        /// </summary>
        public virtual void TxtFilter_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                FileListBox.Filter = TxtFilter.Text.ToString();
                FileStatus.Text = GetStatusText(-1);
            }
        }
        public string GetLocation()
        {
            return TxtLocation.Text.ToString();
        }
        /// <summary>
        /// Overridable final layout step; the base makes the file name read-only so it can only
        /// come from list selection, and starts on the device list with the focus index set to 1 to
        /// match.
        /// </summary>
        protected virtual void MyLayout(string SaveDefualtName)
        {
            // Shrinks the list from the 80-pixel bottom margin given in InitializeComponent to
            // 110, leaving room for the moved file-name row.
            FileListBox.Size = new System.Drawing.Size(
                this.ClientSize.Width - 103,
                this.ClientSize.Height - 110);
            TxtFileName.ReadOnly = true;
            TxtFileName.TabStop = false;
            TxtFileName.ForeColor = System.Drawing.Color.Black;
            DeviceListBox.StartIndex = Machine.Param.ExtDisk_ID;
            DeviceListBox.SetFocus();
            m_nCurrentControl = 1;
            m_nStartTime = Environment.TickCount;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #region Windows 表單設計工具產生的程式碼
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.ClientSize = new System.Drawing.Size(660, 383);
            this.Name = "Frm_FileDialog";
            this.Text = "File Dialog";
            this.KeyPreview = true;
            this.Load += new System.EventHandler(this.Frm_FileDialog_Load);
            this.KeyDown += new KeyEventHandler(Frm_FileDialog_KeyDown);
            this.KeyUp += new KeyEventHandler(this.Frm_FileDialog_KeyUp);
            this.MouseMove += new MouseEventHandler(ScreenSaver_MouseMove);
            this.KeyDown += new KeyEventHandler(ScreenSaver_KeyDown);
            //Location+LoookIN
            m_LabLocationTitle.Location = new System.Drawing.Point(5, 2);
            m_LabLocationTitle.Size = new System.Drawing.Size(95, 25);
            if (ResMap.Lookup("MMI::FileMgr::DirPath").Length == 0)
                m_LabLocationTitle.Text = "Look in: ";
            else
                m_LabLocationTitle.Text = ResMap.Lookup("MMI::FileMgr::DirPath");
            m_LabLocationTitle.Font = new Font(MMIConfig.DefAppFontType, 12, FontStyle.Regular);
            this.Controls.Add(m_LabLocationTitle);
            //TextBox+
            this.TxtLocation.Location = new System.Drawing.Point(100, 0);
            this.TxtLocation.Size = new System.Drawing.Size(358, 25);
            this.TxtLocation.Text = "";
            this.TxtLocation.KeyUp += new KeyEventHandler(this.TxtLocation_KeyDown);
            this.TxtLocation.KeyUp += new KeyEventHandler(ScreenSaver_KeyDown);
            this.TxtLocation.Font = new Font(MMIConfig.DefAppFontType, 12, FontStyle.Regular);
            this.TxtLocation.TabIndex = 4;
            this.Controls.Add(this.TxtLocation);
            //EndLooking

            //Filter+
            m_LabFilterTitle.Location = new System.Drawing.Point(463, 2);
            m_LabFilterTitle.Size = new System.Drawing.Size(95, 25);
            if (ResMap.Lookup("MMI::FileMgr::Filter").Length == 0)
                m_LabFilterTitle.Text = "Filter: ";
            else
                m_LabFilterTitle.Text = ResMap.Lookup("MMI::FileMgr::Filter");
            m_LabFilterTitle.Font = new Font(MMIConfig.DefAppFontType, 12, FontStyle.Regular);
            this.Controls.Add(m_LabFilterTitle);
            //TextBox+
            this.TxtFilter.Location = new System.Drawing.Point(558, 0);
            this.TxtFilter.Size = new System.Drawing.Size(100, 25);
            this.TxtFilter.TabIndex = 5;
            this.TxtFilter.Text = "*.*";
            this.TxtFilter.KeyDown += new KeyEventHandler(this.TxtFilter_KeyDown);
            this.TxtFilter.KeyDown += new KeyEventHandler(ScreenSaver_KeyDown);
            this.TxtFilter.Font = new Font(MMIConfig.DefAppFontType, 12, FontStyle.Regular);
            this.Controls.Add(this.TxtFilter);
            //EndFilter

            DeviceListBox.ForeColor = System.Drawing.Color.Black;
            DeviceListBox.BackColor = System.Drawing.Color.White;
            DeviceListBox.TabIndex = 2;
            DeviceListBox.Location = new System.Drawing.Point(0, 27);
            DeviceListBox.Size = new System.Drawing.Size(100, this.ClientSize.Height - 50);
            DeviceListBox.OnDriverSelected += new OBDriverList.OnDriverSelectedEventHandler(OBDriverList_OnDriverSelected);
            this.Controls.Add(DeviceListBox);
            FileListBox.ForeColor = System.Drawing.Color.Black;
            FileListBox.BackColor = System.Drawing.Color.White;
            FileListBox.ShowItemImage = true;
            FileListBox.ShowExtName = true;
            FileListBox.TabIndex = 1;
            FileListBox.Location = new System.Drawing.Point(100, 27);
            FileListBox.Size = new System.Drawing.Size(this.ClientSize.Width - 103, this.ClientSize.Height - 80);
            FileListBox.OnFileSelected += new OBFileList.OnFileSelectedEventHandler(FileListBox_OnFileSelected);
            FileListBox.CursorChange += new OBFileList.CursorChangeEventHandler(FileListBox_CursorChange);
            FileListBox.CursorChange += new OBFileList.CursorChangeEventHandler(ScreenSaver_KeyDown);
            FileListBox.ChangeToExternalControl += new OBFileList.DoChangeToExternalControl(ControlFocusToDevice);
            FileListBox.ShowSubDir = true;
            this.Controls.Add(FileListBox);

            //FileName+
            LabFileNameTitle.Location = new System.Drawing.Point(110, this.ClientSize.Height - 85);
            LabFileNameTitle.Size = new System.Drawing.Size(100, 25);
            if (ResMap.Lookup("MMI::FileMgr::Name").Length == 0)
                LabFileNameTitle.Text = "File Name: ";
            else
                LabFileNameTitle.Text = ResMap.Lookup("MMI::FileMgr::Name");
            LabFileNameTitle.Font = new Font(MMIConfig.DefAppFontType, 12, FontStyle.Regular);
            this.Controls.Add(LabFileNameTitle);
            //EndFname.
            TxtFileName.Location = new System.Drawing.Point(110, this.ClientSize.Height - 58);
            TxtFileName.Size = new System.Drawing.Size(400, 25);
            TxtFileName.TabIndex = 0;
            TxtFileName.Text = "";
            TxtFileName.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TxtFileName_KeyDown);
            TxtFileName.Font = new Font(MMIConfig.DefAppFontType, 12, FontStyle.Regular);
            this.Controls.Add(TxtFileName);

            //Ok+
            Btn_Ok.Location = new System.Drawing.Point(570, this.ClientSize.Height - 85);
            Btn_Ok.Size = new System.Drawing.Size(70, 25);
            if (ResMap.Lookup("MMI::Common::BtnOK").Length == 0)
                Btn_Ok.Text = "Ok";
            else
                Btn_Ok.Text = ResMap.Lookup("MMI::Common::BtnOK");
            Btn_Ok.TabIndex = 6;
            Btn_Ok.Click += new System.EventHandler(this.Btn_Ok_Click);
            this.Controls.Add(Btn_Ok);
            //EndOk
            //Cancel+
            Btn_Cancel.Location = new System.Drawing.Point(570, this.ClientSize.Height - 58);
            Btn_Cancel.Size = new System.Drawing.Size(70, 25);
            Btn_Cancel.TabIndex = 7;
            if (ResMap.Lookup("MMI::Common::BtnCancel").Length == 0)
                Btn_Cancel.Text = "Cancel";
            else
                Btn_Cancel.Text = ResMap.Lookup("MMI::Common::BtnCancel");
            Btn_Cancel.Click += new System.EventHandler(this.Btn_Cancel_Click);
            this.Controls.Add(Btn_Cancel);
            //EndCancel

            //FileStatus+
            FileStatus.Location = new System.Drawing.Point(100, this.ClientSize.Height - 50);
            FileStatus.Size = new System.Drawing.Size(this.ClientSize.Width - 103, 25);
            FileStatus.TabStop = false;
            FileStatus.BackColor = System.Drawing.Color.White;
            this.Controls.Add(FileStatus);
            //EndStatus
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Publishes the preset selection to FileDialogBox when the form loads, so those values are
        /// already there before the user confirms or cancels.
        /// </summary>
        protected virtual void Frm_FileDialog_Load(object sender, EventArgs e)
        {
            FileDialogBox.SelectedFileName = SelectedFileName;
            FileDialogBox.SelectedDirPath = SelectedDirPath;
        }

        protected virtual void Frm_FileDialog_Shown(object sender, EventArgs e)
        {
            FocusToControl();
        }

        /// <summary>
        /// Trims a trailing backslash before the path reaches the list and text boxes, e.g. \Disk\
        /// becomes \Disk; a lone backslash is kept because the length must exceed 1.
        /// </summary>
        private void CommonLayout(string BoxTitle, string FilePath, string Filter, string SaveDefualtName, bool MultiSelected, int x, int y)
        {
            //OSD title and position
            if (Machine.is8KeyFenu)
                this.Text = BoxTitle + " " + ResMap.Lookup("MMI::Common::DialogHint");
            else
                this.Text = BoxTitle + " " + ResMap.Lookup("MMI::Common::DialogHintKey5");
            // Places the form at the given screen coordinates.
            this.Location = new Point(x, y);

            //File List
            FileListBox.MultiSelected = MultiSelected;
            //Solve the path error problem
            if (FilePath.Length > 1 && FilePath.Substring(FilePath.Length - 1, 1) == "\\")
                FilePath = FilePath.Substring(0, FilePath.Length - 1);
            FileListBox.SetPathFilter(FilePath, Filter);
            FileListBox.RefreshFileList();
            //Location and Filter edit
            TxtLocation.Text = FilePath.ToString();
            SelectedDirPath = FilePath;
            TxtFilter.Text = Filter.ToString();
            //FileName layout and edit
            LabFileNameTitle.Location = new System.Drawing.Point(108, this.ClientSize.Height - 80);
            TxtFileName.Location = new System.Drawing.Point(108, this.ClientSize.Height - 50);
            TxtFileName.Size = new System.Drawing.Size(400, 25);

            LabFileNameTitle.Visible = true;
            TxtFileName.Visible = true;

            // Dialogs titled with the OPLog export text hide the file-name row, since only a
            // folder is wanted.
            if (BoxTitle == ResMap.Lookup("MMI::OPLog::Export"))
            {
                LabFileNameTitle.Visible = false;
                TxtFileName.Visible = false;
            }
            //Dlg button layout   
            Btn_Ok.Location = new System.Drawing.Point(570, this.ClientSize.Height - 80);
            Btn_Cancel.Location = new System.Drawing.Point(570, this.ClientSize.Height - 53);
            // An empty default name keeps whatever TxtFileName already holds.
            if (SaveDefualtName.Length != 0)
                TxtFileName.Text = SaveDefualtName.ToString();
            DeviceListBox.RefreshDeviceStatus();
        }

        /// <summary>
        /// Out-of-range indices focus nothing; the subclass uses its own five-step cycle instead.
        /// </summary>
        private void FocusToControl()
        {
            switch (m_nCurrentControl)
            {
                case 0:
                    FileListBox.SetFocus(); break;
                case 1:
                    DeviceListBox.SetFocus(); break;
                case 2:
                    TxtLocation.Focus();
                    break;
                case 3:
                    TxtFilter.Focus();
                    break;
                case 4:
                    Btn_Ok.Focus(); break;
                case 5:
                    Btn_Cancel.Focus(); break;
            }
        }

        /// <summary>
        /// Only file items overwrite the file-name box; moving onto a folder keeps the last file
        /// name but still refreshes the status.
        /// </summary>
        protected virtual void FileListBox_CursorChange(object sender, OBFileList.SelectEventArgs e)
        {
            if (e.m_SelectItem >= 0)
                if (FileListBox.GetItemType(e.m_SelectItem) == "File")
                    TxtFileName.Text = FileListBox.GetFileName(e.m_SelectItem);
            FileStatus.Text = GetStatusText(e.m_SelectItem);
        }

        protected virtual void FileListBox_OnFileSelected(object sender, OBFileList.SelectEventArgs e)
        {
            //If Items is File.
            if (FileListBox.GetItemType(e.m_SelectItem) == "File")
            {
                // ProcessInput closes the dialog, so the folder branch below matters only for
                // non-file items.
                ProcessInput();
            }
            //If it is director
            if (FileListBox.FileIndex < FileListBox.SubDirsCount)
            {
                FileListBox.Focus();
                SelectedDirPath = FileListBox.InnerDirPath;
                TxtLocation.Text = SelectedDirPath;
            }
            FileStatus.Text = GetStatusText(e.m_SelectItem);
        }

        /// <summary>
        /// Takes the name from the text box rather than the list, relying on CursorChange having
        /// kept the two in sync.
        /// </summary>
        protected virtual void ProcessInput()
        {
            SelectedFileName = TxtFileName.Text;
            FileDialogBox.SelectedFileName = SelectedFileName;
            FileDialogBox.SelectedDirPath = SelectedDirPath;
            Deinit();
        }

        /// <summary>
        /// Handles a drive pick: the network entry must connect first and is then mapped to its CNC
        /// subfolder, the Internal Disk entry skips the existence check, and any other path must
        /// exist or the drive is rejected with a message.
        /// </summary>
        public virtual void OBDriverList_OnDriverSelected(object sender, OBDriverList.SelectEventArgs e)
        {
            try
            {
                string path = e.SelectDevice;  //driver path.
                if (Str.Equ(path, "\\NETWORK"))
                {
                    if (!WNet.ConnectToNetDir())
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::FileMgr::DirNotExist"), ResMap.Lookup("MMI::FileMgr::Title"));
                        return;
                    }
                    else
                    {
                        path = "\\NETWORK\\CNC";
                    }
                }
                else
                {
                    if (!(path == "Internal Disk"))
                    {
                        if (!Directory.Exists(path))
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::FileMgr::DirNotExist"), ResMap.Lookup("MMI::FileMgr::Title"));
                            return;
                        }
                    }
                }
                if (path == "Internal Disk")
                {
                    // SB.bInternalDisk is the shared flag the restore dialog reads to decide how
                    // file names and paths are handled.
                    SB.bInternalDisk = true;
                }
                else
                {
                    SB.bInternalDisk = false;
                }

                // Resets the focus index to the file list so the next Tab moves to the device
                // list.
                m_nCurrentControl = 0;
                FileListBox.DirPath = path;
                if (path == "Internal Disk")
                {
                    // Runs after DirPath is assigned so the internal-disk restore view replaces
                    // the listing just loaded.
                    FileListBox.SetToRestoreInternalDisk();
                }
                FileStatus.Text = GetStatusText(-1);
                TxtLocation.Text = path;
                SelectedDirPath = path;
                m_nDiskFreeSpace = Disk.GetFreeSpace(path);
                FileListBox.SetFocus();
            }
            catch {}
        }
        /// <summary>
        /// Overridable close-with-OK; the restore subclass adds a package check before closing.
        /// </summary>
        protected virtual void Deinit()
        {
            this.DialogResult = DialogResult.OK;
            Close();
        }
        /// <summary>
        /// Clears the shared selection so callers cannot read stale values after a cancel.
        /// </summary>
        protected virtual void SelectCancel()
        {
            FileDialogBox.SelectedFileName = "";
            FileDialogBox.SelectedDirPath = "";
            this.DialogResult = DialogResult.Cancel;
            Close();
        }
        protected virtual void TxtFileName_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                ProcessInput();
        }
        /// <summary>
        /// The mouse handler is invoked first so a click counts as user activity, as on mouse move.
        /// </summary>
        protected virtual void Btn_Ok_Click(object sender, System.EventArgs e)
        {
            if (MouseHandlerProc != null) MouseHandlerProc();
            ProcessInput();
        }
        protected virtual void Btn_Cancel_Click(object sender, System.EventArgs e)
        {
            if (MouseHandlerProc != null) MouseHandlerProc();
            SelectCancel();
        }
        protected virtual void Btn_Esc()
        {
            SelectCancel();
        }
    }
}
