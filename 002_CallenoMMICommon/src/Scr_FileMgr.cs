/*
 * Runs the NC program file manager screen: a title label shows the current directory and its free
 * space above a file list, and a hidden popup handles import and export with the external device.
 * The constructor builds the popup and registers each action name with its handler through
 * AddAction. On_Init builds the title, the list and a 50 ms timer once. While the screen is shown,
 * the timer watches PLC C-bit 89 and opens the program menu when the bit changes to 0xff. While a
 * child panel is held in ActivePanel, keys, focus and actions go to that panel instead of the
 * list. Opening or selecting a valid file stores it in Cnc.EditProgramName and returns to the
 * program menu.
 */
#region Using Directives

using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

using Calleno.MMICommon;
using Calleno.MMICommon.OBControl;
using static Calleno.MMICommon.Tools.Disk;
using File = System.IO.File;
using Calleno.MMICommon.Tools;
#endregion

#region Namespace Declarations

#region CSI
namespace Calleno.MMICommon
{
    #region Scr_FileMgr
    public class Scr_FileMgr : ScreenBase
    {
        /// <summary>
        /// Created in the constructor, so it can be used before On_Init runs; the title and the
        /// list are created later.
        /// </summary>
        private Scr_FilI_O m_scrFileI_E;//file input/output dialog screen
        private OCLabel m_oclFileMgrTitle;

        private OBFileList m_OBFileList;
        private System.Windows.Forms.Timer m_tmr_50ms;
        /// <summary>
        /// C-bit 89 as last seen, so the timer can react to a change instead of to a level.
        /// </summary>
        private byte m_PreC89;

        public Scr_FileMgr()
            : base()
        {
            CreateScreen();
            InitFenuActionDic();
        }

        #region On faces

        #region On_Init
        public override void On_Init()
        {
            // Returns early when isLoaded is set, so the controls are not created or added a
            // second time.
            if (isLoaded)
                return;
            m_oclFileMgrTitle = new OCLabel();
            // In TCP mode the OBDipoleFileList type is used. All later code drives either type
            // only through OBFileList members.
            if (OcApiTCP.IsTCPMode())
            {
                m_OBFileList = new OBDipoleFileList();
            }
            else
            {
                m_OBFileList = new OBFileList();
            }
            m_tmr_50ms = new Timer();
            #region Init m_oclFileMgrTitle
            m_oclFileMgrTitle.Font = new System.Drawing.Font(MMIConfig.DefAppFontType, 12f * (float)MMIConfig.ScreenStretch, System.Drawing.FontStyle.Regular);
            m_oclFileMgrTitle.Location = ReLayout.Point(0, 0);
            m_oclFileMgrTitle.Size = ReLayout.Size(800, 25);
            m_oclFileMgrTitle.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            m_oclFileMgrTitle.Text = "";
            m_oclFileMgrTitle.BackColor = MMIConfig.ScrFileMgrTitleBackColor;
            m_oclFileMgrTitle.ForeColor = MMIConfig.ScrFileMgrTitleForeColor;
            #endregion

            #region Init m_OBFileList
            m_OBFileList.Location = ReLayout.Point(0, 25);
            m_OBFileList.Size = ReLayout.Size(800, 445);
            m_OBFileList.OnFileSelected += new OBFileList.OnFileSelectedEventHandler(OB_FileList_OnFileSelected);

            m_OBFileList.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            m_OBFileList.BackColor = MMIConfig.ScrFileMgrBackColor;
            m_OBFileList.ForeColor = MMIConfig.ScrFileMgrForeColor;
            m_OBFileList.SelBackColor = MMIConfig.ScrFileMgrSelBackColor;
            m_OBFileList.SelForeColor = MMIConfig.ScrFileMgrSelForeColor;
            m_OBFileList.isSortByMultiMark = true;

            // The extra column is added only when axes groups are enabled; DoNewFile writes group
            // headers into new files in the same case.
            if (Machine.isEnableAxesGroup)
            {
                m_OBFileList.AddMultiCol();
            }
            #endregion

            #region Init m_tmr_50ms
            m_tmr_50ms.Interval = 50;
            m_tmr_50ms.Tick += new EventHandler(tmr_50ms_Tick);
            // The timer stays off until On_Show and is turned off again in On_Hide, so the PLC is
            // polled only while this screen is visible.
            m_tmr_50ms.Enabled = false;
            #endregion
            this.Controls.Add(m_oclFileMgrTitle);
            this.Controls.Add(m_OBFileList);
        }
        #endregion

        #region   On_Show
        public override void On_Show()
        {
            PutMainTitle("STR::MMI::FileMgr::Title");
            // Seeds the previous value when the screen appears. A bit that is already 0xff then
            // does not trigger navigation; only a change seen while the screen is shown does.
            m_PreC89 = Cnc.PLC.CBit[89];
            m_tmr_50ms.Enabled = true;
        }
        #endregion

        #region   On_Hide
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            // Stops polling and list refresh, leaves delete multi-select mode, and hides any open
            // child panel, so the screen comes back in plain list mode.
            m_tmr_50ms.Enabled = false;
            m_OBFileList.DisableRefresh();
            if (m_OBFileList.MultiSelected)
            {
                m_OBFileList.MultiSelected = false;
            }
            if (ActivePanel != null)
            {
                setScreenHide(ActivePanel);
            }
        }
        #endregion

        #region   On_KeyDown
        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            // A child panel gets every key. F9 help is handled here only when no child panel is
            // open.
            if (ActivePanel != null)
            {
                ActivePanel.On_KeyDown(sender, e);
                return;
            }
            switch (e.KeyData)
            {
                case Keys.F9:
                    RaiseShowHelp(this, new CncHelpEventArgs("HelpFileMgr.htm", ""));
                    break;
            }
        }
        #endregion

        #region  Set Child Focus
        public override void SetChildFocus()
        {
            // Focus goes to whatever has the keys: the list when no child panel is open, otherwise
            // the child panel.
            if (ActivePanel == null)
                m_OBFileList.SetFocus();
            else
                ActivePanel.SetChildFocus();
        }
        #endregion

        #region   Process Action
        public override void ProcessAction(object sender, ActionEventArgs e)
        {
            switch (e.Action)
            {
                // Fenu Actions
                case "DoI_E_Exit":
                    // DoI_E_Exit clears ActivePanel, so after this action the forwarding check
                    // below finds null and the popup does not get the action too.
                    DoI_E_Exit(sender, e);
                    break;

                default:
                    break;
            }

            // Every action, including the ones this screen does not handle, is passed on to the
            // open child panel.
            if (ActivePanel != null)
            {
                ActivePanel.ProcessAction(sender, e);
            }
        }
        #endregion
        #endregion

        #region Public Methods
        #region ParentPanelLearning
        public void ParentPanelLearning(Panel LearnPanel)
        {
            // Fills the given panel: the screen is moved to the origin and takes that panel's
            // size.
            this.Location = ReLayout.Point(0, 0);
            this.Size = LearnPanel.Size;
        }
        #endregion
        #endregion

        #region Protected Methods
        #region OnResize
        protected override void OnResize(System.EventArgs e)
        {
            System.Drawing.Rectangle ClientRect = GetClientRect();
            // The title and the list are null until On_Init runs, so a resize before that moves
            // only the popup.
            if (m_oclFileMgrTitle != null)
            {
                m_oclFileMgrTitle.Location = new System.Drawing.Point(ClientRect.X, ClientRect.Y);
                // The title height scales with ScreenStretch and the list takes the remaining
                // height. For example, with a stretch of 1.5 the title is (int)37.5 = 37 px high
                // and the list starts 37 px lower.
                m_oclFileMgrTitle.Size = new System.Drawing.Size(ClientRect.Width, (int)(25 * MMIConfig.ScreenStretch));
            }

            if (m_OBFileList != null)
            {
                m_OBFileList.Location = new System.Drawing.Point(ClientRect.X, ClientRect.Y + (int)(25 * MMIConfig.ScreenStretch));
                m_OBFileList.Size = new System.Drawing.Size(ClientRect.Width, ClientRect.Height - (int)(25 * MMIConfig.ScreenStretch));
            }
            if (m_scrFileI_E != null)
                m_scrFileI_E.Location = ReLayout.Point(35, 5);

            base.OnResize(e);
        }
        #endregion
        #endregion

        #region Private Methods
        #region CreateScreen
        /// <summary>
        /// Builds the import/export popup hidden and behind the list. Its exit event returns
        /// control to the list, and its browser actions are passed upward unchanged through
        /// RaiseBrowserAction.
        /// </summary>
        private void CreateScreen()
        {
            m_scrFileI_E = new Scr_FilI_O();
            m_scrFileI_E.SetPopupbase(true);
            m_scrFileI_E.Location = ReLayout.Point(0, 5);
            m_scrFileI_E.Size = ReLayout.Size(730, 460);
            m_scrFileI_E.DoExitScreen += new DoExitScreenEventHandler(m_FileI_E_DoExitScreen);
            m_scrFileI_E.DoBrowserAction += new DoBrowserActionEventHandler(RaiseBrowserAction);
            m_scrFileI_E.SendToBack();
            m_scrFileI_E.Visible = false;
            m_scrFileI_E.Text = "m_FileI_E";
            this.Controls.Add(m_scrFileI_E);
            this.ScreenName = "Scr_FileMgr";
        }
        #endregion

        #region PopupMessageClose
        private void PopupMessageClose(object sender, EventArgs e)
        {
            // Does nothing when the popup is already hidden, so the fenu change is raised only
            // when the popup actually closes.
            if (m_scrFileI_E.Visible == false) return;

            m_scrFileI_E.Visible = false;
            m_scrFileI_E.SendToBack();
            RaiseChangeFenu(this, new HintEventArgs(".."));
        }
        #endregion

        #region tmr_50ms_Tick
        private void tmr_50ms_Tick(object sender, EventArgs e)
        {
            // Polls the bit on every tick and compares it with the value from the previous tick.
            // Only a change whose new value is 0xff raises ShowMenuProgram; a change to any other
            // value, or no change, only updates the stored value.
            byte IN = Cnc.PLC.CBit.Polling(89);
            try
            {
                if (m_PreC89 != IN)
                {
                    if (IN == 0xff)
                    {
                        RaiseBrowserAction(this, new ActionEventArgs("ShowMenuProgram"));
                    }
                }
            }
            catch (Exception ex)
            {
                ShowMessageBox.Show("Error: Scr_FileMgr => tmr_50ms_Tick " + ex.Message);
            }
            // Stored after the try block, so the value is still updated when raising the action
            // throws, and the same change does not fire again on the next tick.
            m_PreC89 = IN;
        }
        #endregion

        #region OnFileSelected
        private void OB_FileList_OnFileSelected(object sender, OBFileList.SelectEventArgs e)
        {
            // Selections are ignored while the list shows the Paths.Dir.Macro directory, for
            // example after DoDelMacro.
            if (m_OBFileList.InnerDirPath == Paths.Dir.Macro)
                return;

            string FileName = m_OBFileList.GetFileName(e.m_SelectItem);

            // Only in TCP mode on Windows CE is the selected program downloaded from the
            // controller before it is checked.
            if (OcApiTCP.IsTCPMode() &&
                Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                DoDownloadProg(FileName);
            }

            NcFile.EFileStatus CheckResult = NcFile.CheckNCFileValid(FileName);
            // An invalid file leaves the current program unchanged and gives focus back to the
            // list.
            if (CheckResult != NcFile.EFileStatus.Valid)
            {
                SetChildFocus();
                return;
            }
            Cnc.EditProgramName = FileName;
            RaiseBrowserAction(this, new ActionEventArgs("BackMenuProgram"));
        }
        #endregion

        #region m_FileI_E_DoExitScreen
        private void m_FileI_E_DoExitScreen(object sender, EventArgs e)
        {
            // ActivePanel is cleared first so keys and focus go back to the list. The list is then
            // refreshed with the cursor kept on the same file.
            ActivePanel = null;
            m_scrFileI_E.Visible = false;
            m_scrFileI_E.SendToBack();
            UpdateFileList();
            RaiseChangeFenu(this, new HintEventArgs(".."));
        }
        #endregion

        #region Do some specific actions
        /// <summary>
        /// Maps each fenu action name to its handler. AssignEditFileToMainProgInFM is registered
        /// under a name that differs from its method, AssignEditFileToMainProg.
        /// </summary>
        private void InitFenuActionDic()
        {
            AddAction("ShowProgramFileMang", new DoActionHandler(ShowProgramFileMang));
            AddAction("DoNewFile", new DoActionHandler(DoNewFile));
            AddAction("DoCopyFile", new DoActionHandler(DoCopyFile));
            AddAction("DoDelFenu", new DoActionHandler(DoDelFenu));
            AddAction("ExitDelFenu", new DoActionHandler(ExitDelFenu));
            AddAction("DoDelSelect", new DoActionHandler(DoDelSelect));
            AddAction("DoDelSelectAll", new DoActionHandler(DoDelSelectAll));
            AddAction("DoCancelSelect", new DoActionHandler(DoCancelSelect));
            AddAction("DoDelCheckedFile", new DoActionHandler(DoDelCheckedFile));
            AddAction("DoDelAll", new DoActionHandler(DoDelAll));
            AddAction("DoInputFrmDisk", new DoActionHandler(DoInputFrmDisk));
            AddAction("DoOutputToDisk", new DoActionHandler(DoOutputToDisk));
            AddAction("DoOpenSelectedFile", new DoActionHandler(DoOpenSelectedFile));
            AddAction("AssignEditFileToMainProgInFM", new DoActionHandler(AssignEditFileToMainProg));
            AddAction("DoOpenFile", new DoActionHandler(DoOpenFile));
            AddAction("DoDelFile", new DoActionHandler(DoDelFile));
            AddAction("DoRenameFile", new DoActionHandler(DoRenameFile));
            AddAction("DoDelMacro", new DoActionHandler(DoDelMacro));
            AddAction("DoI_E_Exit", new DoActionHandler(DoI_E_Exit));
        }
        #endregion

        #region Screen Actions
        private void ShowProgramFileMang(object sender, EventArgs e)
        {
            // Resets the screen to the NC directory with the configured file type filter and shows
            // the free space there. For example, 2,500,000 bytes free is shown as 2500KB.
            RaiseSwitchScreen();
            m_oclFileMgrTitle.Text = Paths.CncDir.NC + "    " + ResMap.Lookup("MMI::Program::RestSpace") + ": " + (Disk.GetFreeSpace(Paths.CncDir.NC) / 1000) + "KB";
            m_OBFileList.SetPathFilter(Paths.CncDir.NC, MMIConfig.ScrFilemgr_FileType);
            UpdateFileList();
            // Closes any child panel reference so the list owns keys and focus.
            ActivePanel = null;
        }
        #endregion

        #region UpdateFileList
        private void UpdateFileList()
        {
            // The selected name is read before the refresh and focused again after it, so the
            // cursor stays on the same file when it still exists.
            string CurrentFile = m_OBFileList.GetFileName(m_OBFileList.FileIndex);
            m_OBFileList.RefreshFileList();
            m_OBFileList.SetFocus(CurrentFile);
        }
        #endregion

        #region Verify the file name
        /// <summary>
        /// Runs three checks in order (empty name, invalid characters, wrong extension for
        /// ScrFilemgr_FileType). The first failure shows its message and returns false.
        /// </summary>
        private bool IsInputFilenameOK(string szInputFileName)
        {
            if (szInputFileName.Length == 0)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::InputCorrectName"));
                return false;
            }

            if (!Disk.File.IsValidFilename(szInputFileName))
            {
                ShowMessageBox.Show(szInputFileName + ": " + ResMap.Lookup("MMI::InvalidNameInput"));
                return false;
            }

            if (!Disk.File.IsValidExtension(szInputFileName, MMIConfig.ScrFilemgr_FileType))
            {
                ShowMessageBox.Show(szInputFileName + ": " + ResMap.Lookup("MMI::InvalidNameExtension"));
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// This function does the program download from ctrl to HMI
        /// </summary>
        /// <param name="szSelectFileName">File name</param>
        private void DoDownloadProg(string szSelectFileName)
        {
            Frm_TCPFileDownload wnd = new Frm_TCPFileDownload();
            wnd.Stopped += new EventHandler<Frm_Progress<TFileTransferParameter>.StoppedArgs>(FileDownloadWnd_Stopped);

            TFileTransferParameter param;
            param = new TFileTransferParameter();
            // The source and destination are the same path under the NC directory, so the
            // downloaded program keeps its name and location.
            param.DestFileName = Path.Combine(Paths.CncDir.NC, szSelectFileName);
            param.LocalFileName = Path.Combine(Paths.CncDir.NC, szSelectFileName);

            List<TFileTransferParameter> paramList = new List<TFileTransferParameter>();
            // The transfer window takes a list, so the single file is wrapped in a one-element
            // list.
            paramList.Add(param);
            wnd.Start(paramList);
        }

        private void FileDownloadWnd_Stopped(object sender,
            Frm_Progress<TFileTransferParameter>.StoppedArgs e)
        {
            // Only a UserStopped finish returns silently; every other finish status shows the
            // copy-failure message.
            if (e.FinishStatus == Frm_Progress<TFileTransferParameter>.TFinish.UserStopped)
            {
                return;
            }

            ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::CopyFail"));
        }

        #region DoNewFile
        private void DoNewFile(object sender, System.EventArgs e)
        {
            DialogResult MyReturn = InputBox.Show(ResMap.Lookup("MMI::Program::InputFile"), ResMap.Lookup("MMI::FileMgr::Title"), "");
            // A cancelled input box ends the action with no change.
            if (MyReturn != DialogResult.OK) return;

            string szInputFileName = InputBox.InputValue.Trim();
            // The checks run on the untrimmed input, while the trimmed name is used for the length
            // check and for creating the file.
            if (IsInputFilenameOK(InputBox.InputValue) == false) return;

            #region Check file name length
            // Characters with a code above 256 count twice toward a 31-unit limit. For example, 30
            // ASCII characters plus one such character give 31 + 1 = 32, which is rejected. A name
            // of 31 ASCII characters gives exactly 31 and passes.
            int charLong = 0;
            char[] C = szInputFileName.ToCharArray();
            for (int i = 0; i < C.Length; i++)
            {
                if (C[i] > 256)
                {
                    charLong++;
                }
            }
            if (C.Length + charLong > 31)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AssignMain::NCNameLimit"));
                return;
            }
            #endregion

            // Set before the file is created, so it is already set when creation fails on the
            // local path.
            Cnc.EditProgramName = szInputFileName;
            if (OcApiTCP.IsTCPMode())
            {
                // In TCP mode the controller creates the file. Failure shows a message and stops
                // before the list refresh and navigation.
                if (!OcApiTCP.TCPFileNew(Paths.CncDir.NC + "\\" + szInputFileName))
                {
                    ShowMessageBox.Show("New File Failed.", ResMap.Lookup("MMI::FileMgr::Title"));
                    return;
                }
            }
            else
            {
                // On the local path an existing file is left untouched and is only opened for
                // editing.
                if (!File.Exists(Paths.CncDir.NC + "\\" + szInputFileName))
                {
                    try
                    {
                        using (StreamWriter tw = File.CreateText(Paths.CncDir.NC + "\\" + szInputFileName))
                        {
                            // With axes groups enabled, the file gets one "$n" header and a blank
                            // line per group. For example, 2 groups give "$1", blank, "$2", blank.
                            // Otherwise the file holds a single empty line.
                            if (Machine.isEnableAxesGroup)
                            {
                                for (int i = 0; i < Cnc.OptionProtect.getModeGroupCoordNumber(); i++)
                                {
                                    tw.WriteLine("$" + (i + 1).ToString());
                                    tw.WriteLine();
                                }
                            }
                            else
                            {
                                tw.WriteLine();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ShowMessageBox.Show(ex.Message, ResMap.Lookup("MMI::FileMgr::Title"));
                    }
                }
            }
            m_OBFileList.RefreshFileList();
            m_OBFileList.SetFocus(szInputFileName);
            RaiseBrowserAction(this, new ActionEventArgs("BackMenuProgram"));
        }
        #endregion

        #region DoCopyFile
        private void DoCopyFile(object sender, System.EventArgs e)
        {
            // A negative FileIndex means no file is selected, so there is nothing to copy.
            if (m_OBFileList.FileIndex < 0) return;

            DialogResult MyReturn;
            MyReturn = InputBox.Show(ResMap.Lookup("MMI::Program::CopyFile"), ResMap.Lookup("MMI::FileMgr::Title"), "");
            if (MyReturn != DialogResult.OK) return;
            if (IsInputFilenameOK(InputBox.InputValue) == false) return;

            string szSourceFileName = Paths.CncDir.NC + "\\" + m_OBFileList.GetFileName(m_OBFileList.FileIndex);
            string szDestFileName = Paths.CncDir.NC + "\\" + InputBox.InputValue.Trim();

            // The in-use check uses the new name, so a program that is currently in use cannot be
            // overwritten by the copy.
            if (Machine.isFileInUse(InputBox.InputValue))
            {
                ShowMessageBox.Show(InputBox.InputValue + ResMap.Lookup("MMI::Program::OverWriteInhibit"));
                m_OBFileList.SetFocus();
                return;
            }
            // Only TCP mode on Windows CE copies through the controller; every other setup hands
            // the source and destination paths to the list's MergeHugeNc.
            if (OcApiTCP.IsTCPMode() &&
                Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                if (!OcApiTCP.TCPFileCopy(szSourceFileName, szDestFileName))
                {
                    ShowMessageBox.Show("Copy File Failed.", ResMap.Lookup("MMI::FileMgr::Title"));
                    return;
                }
            }
            else
            {
                m_OBFileList.MergeHugeNc(szSourceFileName, szDestFileName);
            }

            // The title is rebuilt from the list's DirPath, but the free space is always read from
            // the NC directory.
            m_oclFileMgrTitle.Text = m_OBFileList.DirPath + "    "
                + ResMap.Lookup("MMI::Program::RestSpace") + ": " + (Disk.GetFreeSpace(Paths.CncDir.NC) / 1000) + "KB";

            m_OBFileList.RefreshFileList();
            // The cursor moves to the newly created copy, found by its untrimmed input name.
            m_OBFileList.SetFocus(InputBox.InputValue);
        }
        #endregion

        #region DoDelFenu
        private void DoDelFenu(object sender, System.EventArgs e)
        {
            // Turns on multi-select so files can be marked for deletion, and closes any child
            // panel so the list gets focus.
            m_OBFileList.MultiSelected = true;
            if (ActivePanel != null)
            {
                setScreenHide(ActivePanel);
                ActivePanel = null;
            }
            m_OBFileList.SetFocus();
        }
        #endregion

        #region ExitDelFenu
        private void ExitDelFenu(object sender, System.EventArgs e)
        {
            m_OBFileList.MultiSelected = false;
        }
        #endregion

        #region DoDelSelect
        private void DoDelSelect(object sender, System.EventArgs e)
        {
            // Guards against use before On_Init has created the list.
            if (m_OBFileList == null) return;
            m_OBFileList.SelectFile();
        }
        #endregion

        #region DoDelSelectAll
        private void DoDelSelectAll(object sender, System.EventArgs e)
        {
            if (m_OBFileList == null) return;
            m_OBFileList.SelectAllFile(true);
        }
        #endregion

        #region DoCancelSelect
        private void DoCancelSelect(object sender, System.EventArgs e)
        {
            if (m_OBFileList == null) return;
            m_OBFileList.SelectAllFile(false);
        }
        #endregion

        #region DoDelCheckedAll
        private void DoDelCheckedFile(object sender, System.EventArgs e)
        {
            // Deletes the marked files, then refreshes the free-space figure in the title.
            m_OBFileList.DeleteCheckedFile();
            m_oclFileMgrTitle.Text = m_OBFileList.DirPath + "    "
                + ResMap.Lookup("MMI::Program::RestSpace") + ": " + (Disk.GetFreeSpace(Paths.CncDir.NC) / 1000) + "KB";
            m_OBFileList.SetFocus();
        }
        #endregion

        #region DoDelAll
        private void DoDelAll(object sender, System.EventArgs e)
        {
            // Deletes every file in the list, then refreshes the free-space figure in the title.
            m_OBFileList.DeleteAllFile();
            m_oclFileMgrTitle.Text = m_OBFileList.DirPath + "    "
                + ResMap.Lookup("MMI::Program::RestSpace") + ": " + (Disk.GetFreeSpace(Paths.CncDir.NC) / 1000) + "KB";
            m_OBFileList.SetFocus();
        }
        #endregion

        #region DoInputFromDisk
        private void DoInputFrmDisk(object sender, EventArgs e)
        {
            // Refresh is disabled while the popup is open. DoI_E_Exit and m_FileI_E_DoExitScreen
            // bring the list back when the popup closes.
            m_OBFileList.DisableRefresh();
            SwitchScreen(m_scrFileI_E);
            // Import: the external device is the source, the NC directory is the target, and the
            // flag is false. DoOutputToDisk swaps the two paths and passes true.
            m_scrFileI_E.Set_I_E_Path(MMIApi.ExternalDevice(), Paths.CncDir.NC, false);
        }
        #endregion

        #region DoOutputToDisk
        private void DoOutputToDisk(object sender, EventArgs e)
        {
            m_OBFileList.DisableRefresh();
            SwitchScreen(m_scrFileI_E);
            m_scrFileI_E.Set_I_E_Path(Paths.CncDir.NC, MMIApi.ExternalDevice(), true);
        }
        #endregion

        #region Switch Screen
        private void SwitchScreen(ScreenBase TargetScreen)
        {
            // Hides the old panel and brings the new one forward only when the target changes.
            // DoShow runs every time, even when the target is already active.
            if (ActivePanel != TargetScreen)
            {
                if (ActivePanel != null)
                    setScreenHide(ActivePanel);
                setScreenFront(TargetScreen);
                ActivePanel = TargetScreen;
            }
            DoShow(TargetScreen);
        }
        #endregion

        #region DoI_E_Exit
        private void DoI_E_Exit(object sender, EventArgs e)
        {
            // Hides the popup and clears ActivePanel, so ProcessAction does not pass this action
            // on to the popup.
            setScreenHide(m_scrFileI_E);
            ActivePanel = null;
            // The selected name is read before DirPath is reset to the NC directory, so the cursor
            // can return to it afterwards.
            string CurrentFile = m_OBFileList.GetFileName(m_OBFileList.FileIndex);

            m_OBFileList.DirPath = Paths.CncDir.NC;
            m_oclFileMgrTitle.Text = m_OBFileList.DirPath + "    "
                + ResMap.Lookup("MMI::Program::RestSpace") + ": " + (Disk.GetFreeSpace(Paths.CncDir.NC) / 1000) + "KB";
            m_OBFileList.SetFocus(CurrentFile);
        }
        #endregion

        #region DoOpenSelectedFile
        private void DoOpenSelectedFile(object sender, EventArgs e)
        {
            // Opens the highlighted file for editing. Invalid files give focus back to the list.
            string szFileName = m_OBFileList.GetFileName(m_OBFileList.FileIndex);
            NcFile.EFileStatus CheckResult = NcFile.CheckNCFileValid(szFileName);
            if (CheckResult != NcFile.EFileStatus.Valid)
            {
                SetChildFocus();
                return;
            }
            Cnc.EditProgramName = szFileName;
            RaiseBrowserAction(this, new ActionEventArgs("BackMenuProgram"));
        }
        #endregion

        #region DoAssignEditFileToMainProg
        private void AssignEditFileToMainProg(object sender, EventArgs e)
        {
            // Only the name and extension are kept from the list entry before it is checked and
            // selected as the main program.
            string szFileName = Disk.File.NameAndExt(m_OBFileList.GetFileName(m_OBFileList.FileIndex));

            NcFile.EFileStatus CheckResult = NcFile.CheckNCFileValid(szFileName);
            if (CheckResult != NcFile.EFileStatus.Valid)
            {
                SetChildFocus();
                return;
            }

            MMIApi.SelectMainProgram(szFileName);
            // ResetDNCData is raised for every name except NETDNC. The run menu is shown in both
            // cases.
            if (szFileName != "NETDNC")
                RaiseBrowserAction(this, new ActionEventArgs("ResetDNCData"));
            RaiseBrowserAction(this, new ActionEventArgs("ShowMenuRun"));
        }
        #endregion

        #region DoOpenFile
        private void DoOpenFile(object sender, EventArgs e)
        {
            // Uses whatever value the last input box left in InputBox.InputValue; nothing is asked
            // for here.
            NcFile.EFileStatus CheckResult = NcFile.CheckNCFileValid(InputBox.InputValue);
            if (CheckResult != NcFile.EFileStatus.Valid)
            {
                SetChildFocus();
                return;
            }

            Cnc.EditProgramName = InputBox.InputValue;
            RaiseBrowserAction(this, new ActionEventArgs("BackMenuProgram"));
        }
        #endregion

        #region DoDelFile
        private void DoDelFile(object sender, EventArgs e)
        {
            if (m_OBFileList.FileIndex < 0) return;

            string FileName = m_OBFileList.GetFileName(m_OBFileList.FileIndex);
            // A file in use is not deleted. Focus returns to the list in both branches.
            if (Machine.isFileInUse(FileName))
            {
                ShowMessageBox.Show(FileName + ResMap.Lookup("MMI::Program::DelFileInhibit"),
                        ResMap.Lookup("MMI::FileMgr::Title"));
            }
            else
            {
                string FilePath = Paths.CncDir.NC + "\\" + FileName;
                m_OBFileList.DeleteFile(FilePath);
                m_oclFileMgrTitle.Text = m_OBFileList.DirPath + "    "
                    + ResMap.Lookup("MMI::Program::RestSpace") + ": " + (Disk.GetFreeSpace(Paths.CncDir.NC) / 1000) + "KB";
            }
            m_OBFileList.SetFocus();
        }
        #endregion

        #region DoRenameFile
        private void DoRenameFile(object sender, EventArgs e)
        {
            if (m_OBFileList.FileIndex < 0) return;

            string FileName = m_OBFileList.GetFileName(m_OBFileList.FileIndex);
            // Renaming requires that neither the selected file nor the new name is in use.
            if (Machine.isFileInUse(FileName))
            {
                ShowMessageBox.Show(FileName + ResMap.Lookup("MMI::Program::RenFileInhibit"));
            }
            else
            {
                string SourceFilePath = Paths.CncDir.NC + "\\" + FileName;
                DialogResult MyReturn;
                MyReturn = InputBox.Show(ResMap.Lookup("MMI::Program::RenFile"), ResMap.Lookup("MMI::FileMgr::Title"), "");
                if (MyReturn != DialogResult.OK) return;
                // An empty name ends the action silently, before IsInputFilenameOK could show its
                // empty-name message.
                if (InputBox.InputValue.Length == 0) return;
                if (IsInputFilenameOK(InputBox.InputValue) == false) return;
                if (Machine.isFileInUse(InputBox.InputValue))
                {
                    ShowMessageBox.Show(InputBox.InputValue + ResMap.Lookup("MMI::Program::RenFileInhibit"));
                }
                else
                {
                    // The destination uses the input as typed, without trimming.
                    string DestFilePath = Paths.CncDir.NC + "\\" + InputBox.InputValue;
                    m_OBFileList.RenameFile(SourceFilePath, DestFilePath);
                    m_oclFileMgrTitle.Text = m_OBFileList.DirPath + "    "
                        + ResMap.Lookup("MMI::Program::RestSpace") + ": " + (Disk.GetFreeSpace(Paths.CncDir.NC) / 1000) + "KB";
                }
            }
            m_OBFileList.SetFocus();
        }
        #endregion

        #region DoDelMacro
        private void DoDelMacro(object sender, ActionEventArgs e)
        {
            // Switches the list to the macro directory in multi-select mode, so macros can be
            // marked and deleted. The title shows Paths.CncDir.Macro, while the free space is read
            // from Paths.Dir.Macro.
            RaiseSwitchScreen();
            m_OBFileList.MultiSelected = true;
            m_OBFileList.DirPath = Paths.CncDir.Macro;
            m_oclFileMgrTitle.Text = Paths.CncDir.Macro + "    "
                + ResMap.Lookup("MMI::Program::RestSpace") + ": " + (Disk.GetFreeSpace(Paths.Dir.Macro) / 1000) + "KB";
            UpdateFileList();
        }
        #endregion
        #endregion

    }
    #endregion
}
#endregion
#endregion
