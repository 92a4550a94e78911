/*
 * Drives the restore screen of a browser-hosted page. The user picks an "_MB_" or "_SB_" zip
 * archive, the screen checks its CRC and, for SB, its platform, then lets the user choose which
 * items to restore and finally runs a RestoreAction. Named actions registered in the constructor
 * are invoked through the ScreenBase action table; most of them edit component properties of the
 * OCBrowser page or call the BackupCheckboxMgr, so they depend on On_Init having created those
 * objects. State passes between handlers through the file path, file name and comment fields:
 * DoShowRestorePath sets them, and later handlers show and consume them. Progress between steps is
 * driven by sending key codes such as KEYCODE_F1 and KEYCODE_ESC back through RaiseBrowserAction.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

using Calleno.OpenCNC;
using SerialServoEnum = Calleno.OpenCNC.SerialServoEnum;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.BackupRestore;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Holds one OCBrowser page plus two native text boxes layered over it. The checkbox manager
    /// tracks item selection on that page, while the item manager reads the archive contents.
    /// </summary>
    public class Scr_Restore : ScreenBase
    {
        #region Members
        public delegate System.Xml.XmlElement DumpRegistryKeys(System.Xml.XmlDocument TargetXML);
        /// <summary>
        /// Created in InitOCBrowser and null until On_Init runs, which is why OnResize tests it
        /// before use.
        /// </summary>
        private OCBrowser m_ocRestore;

        //when ocbrowser load page, the control with same name will be restore style.
        //so maintain self control to show text.
        private TextBox m_TextFileName;
        /// <summary>
        /// Both boxes are disabled, so they only display the name and comment. Their bounds are
        /// copied from the page labels "Lab_TextFileName" and "Lab_TextFileComment".
        /// </summary>
        private TextBox m_TextFileComment;
        #endregion

        #region Data
        /// <summary>
        /// Built once in On_Init. The item manager is constructed over this list's items, so the
        /// list must exist first.
        /// </summary>
        private BackupItemList m_BackupItemList;
        private IBackupItemMgr m_BackupItemMgr;
        private BackupCheckboxMgr m_CheckBoxMgr;

        /// <summary>
        /// Directory of the chosen archive. InitialDefaultLayoutStatus sets "\\USBDISK" and
        /// DoShowRestorePath replaces it with the dialog's directory.
        /// </summary>
        private string m_szFilePath = "";
        private string m_szFileName = "";
        /// <summary>
        /// Directory plus "\\" plus file name. The MB/SB branch choices, the CRC check, reading the
        /// items and comment, and the restore itself all use this path.
        /// </summary>
        private string m_szFullFilePath = "";
        /// <summary>
        /// Archive comment read in DoShowRestoreNameAndComment and mirrored in the comment box.
        /// </summary>
        private string m_szFileComment = "";
        private string m_szTargetUserDisk = Paths.CncDir.UserDisk;
        #endregion

        #region Public Method
        /// <summary>
        /// Registers the action handlers at construction, before On_Init, so the fields the
        /// handlers use stay null until the screen is initialised.
        /// </summary>
        public Scr_Restore()
        {
            ScreenName = "Scr_Restore";
            InitFenuActionDic();
        }

        /// <summary>
        /// Runs at most once per load because of the isLoaded guard. The order matters: the text
        /// boxes take their bounds from the loaded page, and the default layout touches both the
        /// page and the text boxes.
        /// </summary>
        public override void On_Init()
        {
            if (isLoaded)
                return;

            m_BackupItemList = new BackupItemList();
            m_BackupItemMgr = new BackupItemMgr(m_BackupItemList.GetBackupItemList());
            m_CheckBoxMgr = new BackupCheckboxMgr();

            // The page must be loaded before InitFileNameAndComment reads label geometry from it.
            InitOCBrowser();
            InitFileNameAndComment();
            InitialDefaultLayoutStatus();
        }

        public override void On_Show()
        {
        }

        public override void On_Hide(object sender, ActionEventArgs e)
        {
        }

        /// <summary>
        /// Forwards keys to the active panel only; with no active panel the key is dropped.
        /// </summary>
        public override void On_KeyDown(object sender, KeyEventArgs e)
        {
            if (ActivePanel != null)
                ActivePanel.On_KeyDown(this, e);


        }
        #endregion

        #region Private Method

        #region Init Method
        /// <summary>
        /// Maps each action name to its handler through AddAction. A name the page uses that is not
        /// registered here has no handler in this screen.
        /// </summary>
        public void InitFenuActionDic()
        {
            AddAction("DoShowRestorePath", new DoActionHandler(DoShowRestorePath));
            AddAction("DoShowRestoreItem", new DoActionHandler(DoShowRestoreItem));
            AddAction("DoHideRestoreItem", new DoActionHandler(DoHideRestoreItem));
            AddAction("DoShowRestoreNameAndComment", new DoActionHandler(DoShowRestoreNameAndComment));
            AddAction("DoDisableRestoreItem", new DoActionHandler(DoDisableRestoreItem));
            AddAction("DoUpdateRestoreItem", new DoActionHandler(DoUpdateRestoreItem));
            AddAction("MoveToNextRestoreItem", new DoActionHandler(MoveToNextRestoreItem));
            AddAction("DoSelectRestoreItem", new DoActionHandler(DoSelectRestoreItem));
            AddAction("DoShowEstimateRestoreTime", new DoActionHandler(DoShowEstimateRestoreTime));
            AddAction("DoHideEstimateRestoreTime", new DoActionHandler(DoHideEstimateRestoreTime));

            AddAction("DoRestoreFile", new DoActionHandler(DoRestoreFile));
        }

        /// <summary>
        /// Keeps the browser covering the whole client area. Before On_Init there is no browser and
        /// only the base resize runs.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            if (m_ocRestore != null)
            {
                m_ocRestore.Location = new Point(0, 0);
                m_ocRestore.Size = new Size(Width, Height);
            }

            base.OnResize(e);
        }

        private void InitOCBrowser()
        {
            m_ocRestore = new OCBrowser();
            m_ocRestore.HStretch = ReLayout.HStretch;
            m_ocRestore.VStretch = ReLayout.VStretch;
            m_ocRestore.Location = new Point(0, 0);
            m_ocRestore.Size = new Size(Width, Height);
            m_ocRestore.BorderStyle = BorderStyle.None;
            m_ocRestore.RefreshEnabled = false;
            // Properties are addressed by "ControlName.Property" strings, and values are strings
            // too, such as "True" or "100,100,100", throughout this screen.
            m_ocRestore.ComponentProperty["Lab_TextTitle.Caption"] = ResMap.Lookup("MMI::Restore::RestoreTitle");
            AddBrowserControlIntoScreen(m_ocRestore);
            m_ocRestore.LoadPage(Paths.Res.RePath("\\Common\\AppData\\BK_RT_Conclusion.xml"), true);
        }

        /// <summary>
        /// Layout is suspended while both boxes are added and positioned, then resumed without
        /// forcing a layout pass.
        /// </summary>
        private void InitFileNameAndComment()
        {
            SuspendLayout();
            Point pos = new Point(0, 0);
            Size size = new Size(0, 0);
            //Init FilComent
            GetPostionAnadSize("Lab_TextFileComment", ref pos, ref size);
            // pos and size have just been filled by GetPostionAnadSize. Missing geometry
            // properties leave zeros, giving a zero-sized box at the origin.
            m_TextFileComment = new TextBox();
            Controls.Add(m_TextFileComment);
            // Font size scales with the screen stretch factor; for example, ScreenStretch 1.5
            // gives 12 × 1.5 = 18 points.
            m_TextFileComment.Font = new Font(MMIConfig.DefAppFontType, 12f * (float)(MMIConfig.ScreenStretch), FontStyle.Regular);
            m_TextFileComment.Size = Tools.ReLayout.Size(size.Width, size.Height);
            m_TextFileComment.Location = Tools.ReLayout.Point(pos.X, pos.Y);
            m_TextFileComment.Text = "";
            m_TextFileComment.Visible = true;
            m_TextFileComment.Enabled = false;
            // Limits the comment box to 30 characters of input.
            m_TextFileComment.MaxLength = 30;
            //Init FileName
            GetPostionAnadSize("Lab_TextFileName", ref pos, ref size);
            m_TextFileName = new TextBox();
            Controls.Add(m_TextFileName);
            m_TextFileName.Font = new Font(MMIConfig.DefAppFontType, 12f * (float)(MMIConfig.ScreenStretch), FontStyle.Regular);
            m_TextFileName.Size = Tools.ReLayout.Size(size.Width, size.Height);
            m_TextFileName.Location = Tools.ReLayout.Point(pos.X, pos.Y);
            m_TextFileName.Text = "";
            m_TextFileName.Visible = true;
            m_TextFileName.Enabled = false;

            ResumeLayout(false);
        }

        /// <summary>
        /// Puts the page in its initial state: separators and file labels shown, the total-time
        /// hint hidden, and focus on the first enabled checkbox. BringToFront keeps both boxes
        /// above the browser, which covers the whole screen.
        /// </summary>
        private void InitialDefaultLayoutStatus()
        {
            m_ocRestore.ComponentProperty["Pan_SplitFilePathLine.Visible"] = "True";
            m_ocRestore.ComponentProperty["Pan_SplitFileNameLine.Visible"] = "True";
            m_ocRestore.ComponentProperty["Pan_SplitHLine.Visible"] = "True";
            m_ocRestore.ComponentProperty["Pan_SplitCommitLine.Visible"] = "True";
            m_ocRestore.ComponentProperty["Pan_SplitTips.Visible"] = "True";
            m_ocRestore.ComponentProperty["Lab_FilePath.Visible"] = "True";
            m_ocRestore.ComponentProperty["Lab_FilePathTitle.Visible"] = "True";
            m_ocRestore.ComponentProperty["Lab_FileNameTitle.Visible"] = "True";
            m_ocRestore.ComponentProperty["Lab_FileNameExt.Visible"] = "True";
            m_ocRestore.ComponentProperty["Lab_FileCommentTitle.Visible"] = "True";
            m_ocRestore.ComponentProperty["Lab_TotalTimeHint.Visible"] = "False";


            m_TextFileName.Enabled = false;
            m_TextFileName.Visible = true;
            m_TextFileName.BringToFront();

            m_TextFileComment.Enabled = false;
            m_TextFileComment.Visible = true;
            m_TextFileComment.BringToFront();

            m_CheckBoxMgr.FocusFirstEnableItem(m_ocRestore);

            m_szFileComment = "";
            // Default directory until a file is chosen; m_szFullFilePath is not set here.
            m_szFilePath = "\\USBDISK";
        }
        #endregion


        #region Do Method

        /// <summary>
        /// Opens the file dialog on the external-device path and classifies the choice. Cancel, a
        /// CRC failure, a failed SB platform check, TCP mode for SB, or a name with neither marker
        /// each send KEYCODE_ESC; an accepted MB or SB archive sends KEYCODE_F1.
        /// </summary>
        private void DoShowRestorePath(object sender, ActionEventArgs e)
        {
            FileDialogBox.RaiseEvent +=
                new ScreenBase.DoBrowserActionEventHandler(
                    RaiseBrowserAction);
            string szTitle = ResMap.Lookup("MMI::Restore::MsgTitle");
            string szFilePath = MMIApi.GetParamExternalDevice();
            // Filter for MB and SB archives: names ending in _MB_ or _SB_, then eight ? wildcards
            // and .zip, for example "X_MB_12345678.zip".
            string szFileNameFilter = "*_MB_????????.zip;*_SB_????????.zip";
            DialogResult openDialogResult = FileDialogBox.ShowOpen(
                szTitle, szFilePath, szFileNameFilter);
            if ((openDialogResult == DialogResult.Cancel) ||
                (openDialogResult == DialogResult.No))
            {
                RaiseBrowserAction(this, new ActionEventArgs("KEYCODE_ESC"));
                return;
            }
            // These three fields are the state every later step reads. They are set only when the
            // dialog returns something other than Cancel or No.
            m_szFilePath = FileDialogBox.SelectedDirPath;
            m_szFileName = FileDialogBox.SelectedFileName;
            m_szFullFilePath = m_szFilePath + "\\" + m_szFileName;
            
            // A file that fails the CRC check stops here, before its name is inspected.
            if(!Calleno.MMICommon.Tools.Disk.File.CheckCRC(m_szFullFilePath))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Common::CRCFail"), ResMap.Lookup("MMI::Restore::MsgTitle"), Frm_MMIMessageBox.InputButton.OK);
                RaiseBrowserAction(this, new ActionEventArgs("KEYCODE_ESC"));
                return;
            }

            // MB do restore, SB is SWInstall.
            if (m_szFullFilePath.IndexOf("MB_") > -1)
            {
                // The test is on the whole path, directory included, and MB_ is tested before SB_,
                // so a path containing both is treated as MB.
                RaiseBrowserAction(this, new ActionEventArgs("KEYCODE_F1"));
            }
            else if (m_szFullFilePath.IndexOf("SB_") > -1)
            {
                // CheckSBPlatform shows its own message on failure, so only ESC is sent here.
                if (!CheckSBPlatform(m_szFullFilePath))
                {
                    RaiseBrowserAction(this, new ActionEventArgs("KEYCODE_ESC"));
                    return;
                }

                // SB archives are refused in TCP mode with a message before ESC.
                if (OcApiTCP.IsTCPMode())
                {
                    ShowMessageBox.Show(ResMap.Lookup("NotSupport Dipole SB Backup."));
                    RaiseBrowserAction(this, new ActionEventArgs("KEYCODE_ESC"));
                    return;
                }
                RaiseBrowserAction(this, new ActionEventArgs("KEYCODE_F1"));
            }
            else
            {
                RaiseBrowserAction(this, new ActionEventArgs("KEYCODE_ESC"));
            }
        }

        /// <summary>
        /// Sets up the item checkboxes for the chosen archive. For other paths, the flags for the
        /// 17 items come from the archive through GetZipDirBoolArray.
        /// </summary>
        private void DoShowRestoreItem(object sender, ActionEventArgs e)
        {
            // Sized for the 17 items that InitialCheckItem walks. The all-false default stays only
            // in the SB case, where InitialCheckItem returns before reading it.
            bool[] bRecordArray = new bool[17];
            RaiseSwitchScreen();
            if (m_szFullFilePath.IndexOf("SB_") > -1)
            {
                // SelectObmeTec must run before InitialCheckItem, which sees the SB item
                // checked and disables every other item. For MB the SB item is unchecked first, so
                // the per-item loop runs.
                m_CheckBoxMgr.UnSelectAllMBItem(m_ocRestore);
                m_CheckBoxMgr.SelectObmeTec(m_ocRestore);
            }
            else
            {
                m_CheckBoxMgr.UnSelectObmeTec(m_ocRestore);
                m_CheckBoxMgr.DisableObmeTec(m_ocRestore);
                bRecordArray = m_BackupItemMgr.GetZipDirBoolArray(m_szFullFilePath);
            }
            InitialCheckItem(bRecordArray);
        }

        private void DoHideRestoreItem(object sender, ActionEventArgs e)
        {
            m_CheckBoxMgr.DisableAllItem(m_ocRestore);
        }

        /// <summary>
        /// Loads the archive's comment into m_szFileComment and shows it.
        /// </summary>
        private void DoShowRestoreNameAndComment(object sender, ActionEventArgs e)
        {
            // Reads the comment from the archive at m_szFullFilePath, so DoShowRestorePath must
            // have run first. The text box, not a page label, displays it.
            m_szFileComment = m_BackupItemMgr.GetZipFileComment(m_szFullFilePath);
            m_ocRestore.ComponentProperty["Pan_SplitFilePathLine.Visible"] = "True";
            m_ocRestore.ComponentProperty["Pan_SplitFileNameLine.Visible"] = "True";
            m_ocRestore.ComponentProperty["Pan_SplitHLine.Visible"] = "True";
            m_ocRestore.ComponentProperty["Pan_SplitCommitLine.Visible"] = "True";
            m_ocRestore.ComponentProperty["Pan_SplitTips.Visible"] = "True";
            m_ocRestore.ComponentProperty["Lab_FilePath.Visible"] = "True";
            m_ocRestore.ComponentProperty["Lab_FilePathTitle.Visible"] = "True";
            m_ocRestore.ComponentProperty["Lab_FileNameTitle.Visible"] = "True";
            m_ocRestore.ComponentProperty["Lab_FileNameExt.Visible"] = "True";
            m_ocRestore.ComponentProperty["Lab_FileCommentTitle.Visible"] = "True";
            m_ocRestore.ComponentProperty["Lab_TotalTimeHint.Visible"] = "False";
            // Colours are passed as "R,G,B" strings.
            m_ocRestore.ComponentProperty["Lab_ItemHint.ForeColor"] = "100,100,100";
            // Shows the dialog's directory, the same value DoShowRestorePath stored in
            // m_szFilePath.
            m_ocRestore.ComponentProperty["Lab_FilePath.Caption"] = FileDialogBox.SelectedDirPath;

            m_TextFileName.Visible = true;
            m_TextFileName.BringToFront();
            m_TextFileName.Text = m_szFileName;

            m_TextFileComment.Visible = true;
            m_TextFileComment.BringToFront();
            m_TextFileComment.Text = m_szFileComment;
        }

        /// <summary>
        /// Same call as DoHideRestoreItem; both actions go to DisableAllItem.
        /// </summary>
        private void DoDisableRestoreItem(object sender, ActionEventArgs e)
        {
            m_CheckBoxMgr.DisableAllItem(m_ocRestore);
        }


        private void DoUpdateRestoreItem(object sender, ActionEventArgs e)
        {
            // Delegates to the checkbox manager, which reads and writes the page state.
            m_CheckBoxMgr.UpdateItemList(m_ocRestore);
        }

        private void MoveToNextRestoreItem(object sender, ActionEventArgs e)
        {
            m_CheckBoxMgr.FocusNextItem(m_ocRestore);
        }

        private void DoSelectRestoreItem(object sender, ActionEventArgs e)
        {
            m_CheckBoxMgr.SwitchFocusedItem(m_ocRestore);
        }

        /// <summary>
        /// Shows the query caption and the time hint, then fills the hint through
        /// CalculateTotalTime from the items checked at this moment.
        /// </summary>
        private void DoShowEstimateRestoreTime(object sender, ActionEventArgs e)
        {
            m_ocRestore.ComponentProperty["Lab_BackupConclusion.Visible"] = "True";
            m_ocRestore.ComponentProperty["Lab_TotalTimeHint.Visible"] = "True";
            m_ocRestore.ComponentProperty["Lab_ItemHint.ForeColor"] = "100,100,100";
            m_ocRestore.ComponentProperty["Lab_BackupConclusion.Caption"] = ResMap.Lookup("MMI::Setup::Caption::SelectItem::QueryRestore");
            CalculateTotalTime();
        }

        private void DoHideEstimateRestoreTime(object sender, ActionEventArgs e)
        {
            m_ocRestore.ComponentProperty["Lab_BackupConclusion.Visible"] = "False";
            m_ocRestore.ComponentProperty["Lab_TotalTimeHint.Visible"] = "False";        
        }

        /// <summary>
        /// Restores the checked items from the chosen archive. It stops with a message when nothing
        /// is selected or an auto backup is running. Otherwise it runs the SB or MB branch, creates
        /// the auto-backup flags that branch asked for, waits for disk write-back, reports success
        /// and disables the install buttons.
        /// </summary>
        private void DoRestoreFile(object sender, ActionEventArgs e)
        {
            // target check
            if (!CheckItemSelected())
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Restore::EmptyItem"), ResMap.Lookup("MMI::Restore::MsgTitle"));
                RaiseBrowserAction(this, new ActionEventArgs("KEYCODE_ESC"));
                return;
            }            

            // restore item list
            bool[] bRestoreList = GetRestoreList();

            // auto backup setting
            bool bABC = false;
            // bABC, bABA and bABV choose which auto-backup flags are created after the restore;
            // the first two also choose which disk spaces are checked beforehand.
            bool bABA = false;
            bool bABV = false;

            // auto backup checking
            if (BackupRestore.AB.IsRunning)
            {
                // Returns without sending ESC, and before any file is touched.
                ShowMessageBox.Show(Calleno.OpenCNC.ResMap.Lookup("MMI::AutoBackUp::AutoBackUpIsRunning"));
                return;
            }

            // 如果 Backup file 是 SB 檔案
            if (m_CheckBoxMgr.isSBSelected(m_ocRestore))
            {
                // For SB all three flags are set regardless of the checkboxes, so both disk spaces
                // are checked and all three flags are created.
                bABC = true;
                bABA = true;
                bABV = true;

                // check disk space
                if (!CheckAutoBackupSpace(bABC, bABA))
                    return;

                // stop driver parameters update if enable connection
                if (Machine.isSerialServo)
                {
                    // LoadSerialParam is called only for Tamagawa when connected, or for
                    // Tamagawa20Bit when axis parameters are ready; other protocols skip it.
                    if (Machine.SerialServo.Protocol == SerialServoEnum.EProtocol.Tamagawa)
                    {
                        if (Machine.SerialServo.isConnect)
                        {
                            Machine.SerialServo.LoadSerialParam();
                        }
                    }
                    else if (Machine.SerialServo.Protocol == SerialServoEnum.EProtocol.Tamagawa20Bit)
                    {
                        if (Machine.SerialServo.isAxesParamReady == true)
                            Machine.SerialServo.LoadSerialParam();
                    }
                }

                // Keeps the name from "SB_" onward and renames that prefix, so
                // "ABC_SB_12345678.zip" becomes "package_12345678.zip". Replace acts on every
                // "SB_" in the remainder. The name must contain "SB_", since an index of -1 would
                // make Substring throw.
                m_szFileName = m_szFileName.Substring(m_szFileName.IndexOf("SB_"));
                m_szFileName = m_szFileName.Replace("SB_", "package_");

                // The SB restore takes the full archive path and the renamed name; no item list is
                // passed.
                RestoreAction cRestoreAction = new RestoreAction();
                cRestoreAction.SetRestorePath(m_szFullFilePath, m_szFileName);
                cRestoreAction.DoRestoreFile();
                // Removes the user temp directory after the restore.
                Calleno.MMICommon.Tools.Disk.Dir.CheckAndRemove(Calleno.MMICommon.Paths.Dir.UserTmp);
                          

            }
            else // 一般 Backup 檔案
            {
                // A null list was already reported by GetRestoreList, so this returns without a
                // further message.
                if (bRestoreList == null)
                    return;

                // Each flag is true when any of its items is checked; see CheckAutoBackup.
                bABC = CheckAutoBackup(E_AB_Action.AB_DiskC, bRestoreList);
                bABA = CheckAutoBackup(E_AB_Action.AB_DiskA, bRestoreList);
                bABV = CheckAutoBackup(E_AB_Action.AB_DiskC_OCRes, bRestoreList);
                // check disk space
                if (!CheckAutoBackupSpace(bABC, bABA))
                    return;

                // stop driver parameters update if select serial servo item
                if (bRestoreList[(int)EBackupItem.DriverParameter])
                    Machine.SerialServo.LoadSerialParam();
            
                // The MB restore receives the item manager, the checked list and the archive's
                // bare file name.
                RestoreAction cRestoreAction = new RestoreAction();
                cRestoreAction.SetBackupItemMgr(m_BackupItemMgr, bRestoreList);
                cRestoreAction.SetRestorePath(m_szFullFilePath, Path.GetFileName(m_szFullFilePath));
                cRestoreAction.DoMBRestoreFile();
                Calleno.MMICommon.Tools.Disk.Dir.CheckAndRemove(Calleno.MMICommon.Paths.Dir.UserTmp);                    
            }

            // Do Auto Backup
            if (bABC)
                BackupRestore.AB.DiskC_CreateFlag();

            if (bABA)
                BackupRestore.AB.DiskA_CreateFlag();

            if (bABV)
                BackupRestore.AB.OCRes_CreateFlag();

            // wait file write
            Calleno.MMICommon.Tools.Disk.WaitFileWriteBackDisk();
           
            // show result message
            ShowMessageBox.Show(ResMap.Lookup("MMI::Restore::MsgTitle") +
                                ResMap.Lookup("MMI::Setup::InstallSuccess"));
            // Reached after either branch completes; the early returns above skip it.
            DisableInstallBtn();           
        }

        #endregion

        #region Utility Method
        /// <summary>
        /// Reads the package info of szPkg and returns true when ReadAndCheckInfo reports error 0.
        /// Otherwise it shows a localised message for a CPU, Windows version, product or
        /// machine-model mismatch and returns false. Other error codes leave the message empty.
        /// </summary>
        private bool CheckSBPlatform(string szPkg)
        {
            // validate file is exist and is able to read
            Install_Backup.Package pkg = new global::Calleno.MMICommon.Install_Backup.Package(szPkg);            
            Install_Backup.Package.Err err = pkg.ReadAndCheckInfo();
            if (err == 0)
            {
                return true;
            }

            string message = "";
            string title = ResMap.Lookup("MMI::Restore::MsgTitle");
            switch (err)
            {
                case Install_Backup.Package.Err.IncorrectCPU:
                    message = ResMap.Lookup("MMI::Setup::Software::IncorrectCPU");
                    break;
                case Install_Backup.Package.Err.IncorrectWindowsVER:
                    message = ResMap.Lookup("MMI::Setup::Software::IncorrectWindowsVER");
                    break;
                case Install_Backup.Package.Err.IncorrectProduct:
                    message = ResMap.Lookup("MMI::Setup::Software::IncorrectProduct");
                    break;
                case Install_Backup.Package.Err.IncorrectMachineModel:
                    message = ResMap.Lookup("MMI::Setup::Software::IncorrectMachineModel");
                    break;
            }
            ShowMessageBox.Show(message, title);

            return false;
        }

        /// <summary>
        /// Returns the checked list, or null after showing LstBackFail when the checkbox manager
        /// gives no list.
        /// </summary>
        private bool[] GetRestoreList()
        {
            bool[] bRestoreList = m_CheckBoxMgr.GetCheckedList(m_ocRestore);
            if (bRestoreList == null)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::LstBackFail"), ResMap.Lookup("MMI::Restore::MsgTitle"));
                return null;
            }

            return bRestoreList;
        }

        /// <summary>
        /// Maps an auto-backup action to the restore items it covers. AB_DiskC is true if Ladder,
        /// Parameter, ParameterExt or Macro is checked; AB_DiskA follows Registry, and
        /// AB_DiskC_OCRes follows OCRes. Other actions give false. The list must be long enough for
        /// these enum indices.
        /// </summary>
        private bool CheckAutoBackup(E_AB_Action AB_Action, bool[] isRestoreList)
        {
            bool bRet = false;

            switch (AB_Action)
            {
                case E_AB_Action.AB_DiskC:
                    bRet = isRestoreList[(int)EBackupItem.Ladder];
                    bRet |= isRestoreList[(int)EBackupItem.Parameter];
                    bRet |= isRestoreList[(int)EBackupItem.ParameterExt];
                    bRet |= isRestoreList[(int)EBackupItem.Macro];
                    break;

                case E_AB_Action.AB_DiskA:
                    bRet = isRestoreList[(int)EBackupItem.Registry];
                    break;

                case E_AB_Action.AB_DiskC_OCRes:
                    bRet = isRestoreList[(int)EBackupItem.OCRes];
                    break;

            }

            return bRet;
        }




        /// <summary>
        /// Checks disk C and then disk A, each only when asked. The first shortfall shows its
        /// message and returns false, so disk A is not checked once disk C fails.
        /// </summary>
        private bool CheckAutoBackupSpace(bool isCheckDiskC, bool isCheckDiskA)
        {
            if (isCheckDiskC && !BackupRestore.AB.DiskC_CheckBackupSpace())
            {
                ShowMessageBox.Show(Calleno.OpenCNC.ResMap.Lookup("MMI::AutoBackUp::StorageNotEnoughDiskC"));
                return false;
            }

            if (isCheckDiskA && !BackupRestore.AB.DiskA_CheckBackupSpace())
            {
                ShowMessageBox.Show(Calleno.OpenCNC.ResMap.Lookup("MMI::AutoBackUp::StorageNotEnoughDiskA"));
                return false;
            }

            return true;
        }

        
        /// <summary>
        /// Reads Top, Left, Width and Height of a page component as strings and parses them; an
        /// empty string leaves that value at 0. Left becomes X and Top becomes Y.
        /// </summary>
        private void GetPostionAnadSize(string szName, ref Point Position, ref Size Size)
        {
            string szTop = m_ocRestore.ComponentProperty[szName + ".Top"];
            string szLeft = m_ocRestore.ComponentProperty[szName + ".Left"];
            string szWidth = m_ocRestore.ComponentProperty[szName + ".Width"];
            string szHeight = m_ocRestore.ComponentProperty[szName + ".Height"];

            int top = 0, left = 0, width = 0, height = 0;

            if (szTop.Length != 0)
                top = Utility.FastIntParse(szTop);
            if (szLeft.Length != 0)
                left = Utility.FastIntParse(szLeft);
            if (szWidth.Length != 0)
                width = Utility.FastIntParse(szWidth);
            if (szHeight.Length != 0)
                height = Utility.FastIntParse(szHeight);

            Position.X = left;
            Position.Y = top;
            Size.Width = width;
            Size.Height = height;

        }

        /// <summary>
        /// Estimates restore time for three media from the size GetRestoreNeedSize reports for the
        /// checked items. It uses integer division by 16 MiB for Flash, 12 MiB for CF III and 1 MiB
        /// for CF II, each divisor counted as one minute, and a quotient of 0 shows as "&lt; 1".
        /// For 40 MiB this gives Flash 2, CF III 3 and CF II 40; for 10 MiB it gives "&lt; 1",
        /// "&lt; 1" and 10.
        /// </summary>
        private void CalculateTotalTime()
        {
            string rwCF2Min = "";
            string rwCF3Min = "";
            string rwFlashMin = "";

            ulong Size;
            bool[] m_CheckedList;


            //total size
            Size = 0;

            m_CheckedList = m_CheckBoxMgr.GetCheckedList(m_ocRestore);


            // Size is measured against the user temp directory.
            Size = m_BackupItemMgr.GetRestoreNeedSize(m_CheckedList, Calleno.MMICommon.Paths.Dir.UserTmp);

            //not show 0 minute
            if ((Size / (1024 * 1024 * 16)) < 1)
                rwFlashMin = "< 1";
            else
            {
                var re = Size / (1024 * 1024 * 16);
                rwFlashMin = re.ToString();
            }

            if ((Size / (1024 * 1024 * 12)) < 1)
                rwCF3Min = "< 1";
            else
            {
                var re = Size / (1024 * 1024 * 12);
                rwCF3Min = re.ToString();
            }

            if (Size / (1024 * 1024) < 1)
                rwCF2Min = "< 1";
            else
            {
                var re = Size / (1024 * 1024);
                rwCF2Min = re.ToString();
            }


            // The caption has three lines, one per medium, with localised "Spend" and "Minute"
            // text around each number.
            m_ocRestore.ComponentProperty["Lab_TotalTimeHint.Caption"] = "Flash " +
                                                                        Calleno.OpenCNC.ResMap.Lookup("MMI::Common::Spend") + rwFlashMin +
                                                                        Calleno.OpenCNC.ResMap.Lookup("MMI::Common::Minute") +
                                                                        "\nCF III " +
                                                                        Calleno.OpenCNC.ResMap.Lookup("MMI::Common::Spend") + rwCF3Min +
                                                                        Calleno.OpenCNC.ResMap.Lookup("MMI::Common::Minute") +
                                                                        "\nCF II " +
                                                                        Calleno.OpenCNC.ResMap.Lookup("MMI::Common::Spend") + rwCF2Min +
                                                                        Calleno.OpenCNC.ResMap.Lookup("MMI::Common::Minute") +
                                                                        "\n";
        }

        /// <summary>
        /// Applies the archive flags to the 17 checkboxes. When the SB item is selected, it
        /// disables all items and returns. Otherwise each item is enabled if its flag is set, else
        /// disabled and unselected. Some items are then forced off: HistoryAlarm always,
        /// DriverParameter unless servo data is ready, and SPLCAData, ECamData and RotData unless
        /// their machine feature is on. Finally it enables the select-all button and calls
        /// SelectAllMBItem.
        /// </summary>
        private void InitialCheckItem(bool[] bRecordArray)
        {
            //Calleno SB package can not select message
            if (m_CheckBoxMgr.isSBSelected(m_ocRestore))
            {
                m_CheckBoxMgr.DisableAllItem(m_ocRestore);
                return;
            }

            // bRecordArray needs at least 17 entries, and the flag at index i is treated as item
            // (EBackupItem)i.
            for (int nItemIndex = 0; nItemIndex < 17; nItemIndex++)
            {
                if (bRecordArray[nItemIndex])
                {
                    m_CheckBoxMgr.EnableItem(m_ocRestore, nItemIndex);
                }
                else
                {
                    m_CheckBoxMgr.DisableItem(m_ocRestore, nItemIndex);
                    m_CheckBoxMgr.UnSelectItem(m_ocRestore, nItemIndex);
                }

                switch ((EBackupItem)nItemIndex)
                {
                    case EBackupItem.Ladder:
                    case EBackupItem.Parameter:
                    case EBackupItem.ParameterExt:
                    case EBackupItem.Macro:
                    case EBackupItem.Registry:
                    case EBackupItem.OCRes:
                    case EBackupItem.SysData:
                        continue;
                    case EBackupItem.HistoryAlarm:
                        m_CheckBoxMgr.DisableItem(m_ocRestore, nItemIndex);
                        m_CheckBoxMgr.UnSelectItem(m_ocRestore, nItemIndex);
                        continue;
                    case EBackupItem.DriverParameter:
                        // Example: an archive holding driver parameters enables this item above,
                        // but with servo data not ready it is disabled and unselected here.
                        bool IsServoDataReady = Machine.SerialServo.isServoDataReady;
                        if ( IsServoDataReady)
                        {
                            continue;
                        }
                        else
                        {
                            m_CheckBoxMgr.DisableItem(m_ocRestore, nItemIndex);
                            m_CheckBoxMgr.UnSelectItem(m_ocRestore, nItemIndex);
                            continue;
                        }
                    case EBackupItem.SPLCAData:
                        if (Machine.isEnableSerialPLCAxis)
                        {
                            continue;
                        }
                        else
                        {
                            m_CheckBoxMgr.DisableItem(m_ocRestore, nItemIndex);
                            m_CheckBoxMgr.UnSelectItem(m_ocRestore, nItemIndex);
                            continue;
                        }
                    case EBackupItem.ECamData:
                        if (Machine.isEnableECam)
                        {
                            continue;
                        }
                        else
                        {
                            m_CheckBoxMgr.DisableItem(m_ocRestore, nItemIndex);
                            m_CheckBoxMgr.UnSelectItem(m_ocRestore, nItemIndex);
                            continue;
                        }
                    case EBackupItem.RotData:
                        if (!Machine.isEnableRotTurrent)
                        {
                            m_CheckBoxMgr.DisableItem(m_ocRestore, nItemIndex);
                            m_CheckBoxMgr.UnSelectItem(m_ocRestore, nItemIndex);
                            continue;
                        }
                        else
                        {
                            continue;
                        }
                    default:
                        continue;
                }
            }

            m_CheckBoxMgr.EnableSelectAllBtn(m_ocRestore);
            m_CheckBoxMgr.SelectAllMBItem(m_ocRestore);
        }

        /// <summary>
        /// Disables five function-key buttons, looked up by key, after a restore.
        /// </summary>
        private void DisableInstallBtn()
        {
            CustomApi.Fbr_FunctionKey.Button["DisagnosticSysAdmin.InstallSoftware"].Enabled = false;
            CustomApi.Fbr_FunctionKey.Button["DisagnosticSysAdmin.InstallImage"].Enabled = false;
            CustomApi.Fbr_FunctionKey.Button["DisagnosticSysAdmin.RestoreSys"].Enabled = false;
            CustomApi.Fbr_FunctionKey.Button["SysFileManager.importSysFile"].Enabled = false;
            CustomApi.Fbr_FunctionKey.Button["DeviceManager.DeviceInstall"].Enabled = false;
        }

        /// <summary>
        /// True when the SB item is selected, when the checked list is null, or when any entry is
        /// true. False only for a non-null list with every entry false, an empty list included.
        /// </summary>
        private bool CheckItemSelected()
        {
            // target check
            bool[] bRestoreList = m_CheckBoxMgr.GetCheckedList(m_ocRestore);

            if (m_CheckBoxMgr.isSBSelected(m_ocRestore))
                return true;


            // An unreadable list is reported by GetRestoreList.
            if (bRestoreList == null)
                return true;

            for (int nItemIndex = 0; nItemIndex < bRestoreList.Length; nItemIndex++)
            {
                bool item = bRestoreList[nItemIndex];

                if (item)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #endregion


    }
}
