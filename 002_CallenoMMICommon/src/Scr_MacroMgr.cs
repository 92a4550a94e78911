/*
 * Imports macro files from a chosen device into the CNC macro directory, and exports macro files
 * from that directory to a chosen device. On_Init builds the controls once and reads the panel
 * geometry for both modes from two page files. ShowImportMacro and ShowExportMacro then set
 * m_nIsExport, choose the visible lists and place them. m_nIsExport decides which list a device
 * choice and m_DirPath refer to. DoImportMacro and DoExportMacro gather the checked names, ask for
 * confirmation, and copy the files either locally or through a TCP transfer form whose Stopped
 * handler finishes the job.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.OBControl;
using System.IO;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Screen registered under the name "Scr_File_E". The soft-key actions are looked up by the
    /// string names given to AddAction, so a renamed action string must match its caller.
    /// </summary>
    public class Scr_MacroMgr : ScreenBase
    {
        #region Contructor
        /// <summary>
        /// Only the name and the action table are set here. The controls the handlers use are
        /// created in On_Init, so On_Init must run before any registered action fires.
        /// </summary>
        public Scr_MacroMgr()
            : base()
        {
            CreateScreen();
            InitFenuActionDic();
        }
        #endregion

        #region Public Function
        public override void On_Init()
        {
            // When isLoaded is already true, returns at once so the controls and their event
            // handlers are not created and added a second time.
            if (isLoaded)
            {
                return;
            }

            // Device picker. Its selection goes to m_FileDevice_OnDriverSelected, which points
            // either the source or the destination list at the chosen device, depending on
            // m_nIsExport.
            m_FileDevice = new OBDriverList(ImagePicture.NormalImageList);
            m_FileDevice.ForeColor = Color.Black;
            m_FileDevice.BackColor = Color.White;
            m_FileDevice.TabIndex = 2;
            m_FileDevice.Location = ReLayout.Point(10, 25);
            m_FileDevice.Size = ReLayout.Size(790, 75);
            m_FileDevice.OnDriverSelected += new OBDriverList.OnDriverSelectedEventHandler(m_FileDevice_OnDriverSelected);
            this.Controls.Add(m_FileDevice);

            // Source list, used for import and for export when not in TCP mode. Multi-selection
            // lets several macros be copied in one action, and the filter limits entries to the
            // configured file types.
            m_FileSrc = new OBFileList();
            m_FileSrc.MultiSelected = true;
            m_FileSrc.ForeColor = Color.Black;
            m_FileSrc.BackColor = Color.White;
            m_FileSrc.ShowItemImage = true;
            m_FileSrc.ShowExtName = true;
            m_FileSrc.ShowSubDir = true;
            m_FileSrc.TabIndex = 1;
            m_FileSrc.Location = ReLayout.Point(10, 125);
            // This 10 by 10 size holds only until ComponentLayoutAdjust applies the geometry read
            // from the page files.
            m_FileSrc.Size = ReLayout.Size(10, 10);
            m_FileSrc.NameLength = 200;
            m_FileSrc.BackAction = "DoI_E_DeviceChange";
            m_FileSrc.Filter = MMIConfig.ScrFilemgr_FileType;
            m_FileSrc.Font = new Font(MMIConfig.DefAppFontType, 14 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            m_FileSrc.OnFileSelected += new OBFileList.OnFileSelectedEventHandler(m_FileSrc_OnFileSelected);
            m_FileSrc.RaiseEvent += new DoBrowserActionEventHandler(RaiseBrowserAction);
            this.Controls.Add(m_FileSrc);

            // Destination list, shown only in export mode. Selected is set true here, and
            // DoImportExportSwitchFocus does nothing while it is false.
            m_FileDes = new OBFileList();
            m_FileDes.Selected = true;
            m_FileDes.ForeColor = Color.Black;
            m_FileDes.BackColor = Color.White;
            m_FileDes.ShowItemImage = true;
            m_FileDes.ShowExtName = true;
            m_FileDes.ShowSubDir = true;
            m_FileDes.TabIndex = 1;
            m_FileDes.Location = ReLayout.Point(370, 125);
            m_FileDes.Size = ReLayout.Size(10, 10);
            m_FileDes.NameLength = 200;
            m_FileDes.BackAction = "DoI_E_DeviceChange";
            m_FileDes.OnFileSelected += new OBFileList.OnFileSelectedEventHandler(m_FileDes_OnFileSelected);
            m_FileDes.RaiseEvent += new DoBrowserActionEventHandler(RaiseBrowserAction);
            this.Controls.Add(m_FileDes);

            // Takes the source role in export when OcApiTCP.IsTCPMode() is true. It sits at the
            // same place as m_FileSrc, and the Show*Layout methods keep only one of the two
            // visible; the select and focus actions pick their target by its Visible flag.
            m_DipoleFileSrc = new OBDipoleFileList();
            m_DipoleFileSrc.MultiSelected = true;
            m_DipoleFileSrc.Location = ReLayout.Point(10, 125);
            m_DipoleFileSrc.Size = ReLayout.Size(10, 10);
            m_DipoleFileSrc.BackColor = Color.White;
            m_DipoleFileSrc.ForeColor = Color.Black;
            m_DipoleFileSrc.ShowItemImage = true;
            m_DipoleFileSrc.ShowExtName = true;
            m_DipoleFileSrc.ShowSubDir = true;
            m_DipoleFileSrc.Font = new Font(MMIConfig.DefAppFontType, 14 * (float)MMIConfig.ScreenStretch, FontStyle.Regular);
            m_DipoleFileSrc.Text = "m_DipoleFileSrc";
            this.Controls.Add(m_DipoleFileSrc);

            // Full-screen background page. It supplies the Lab_SrcPath, Lab_DesPath and Lab_Title
            // captions written throughout this class and the Panel geometry read by
            // InitialDefaultLayout.
            m_ocbBackgnd = new OCBrowser();
            m_ocbBackgnd.Parent = this;
            m_ocbBackgnd.HStretch = ReLayout.HStretch;
            m_ocbBackgnd.VStretch = ReLayout.VStretch;
            m_ocbBackgnd.Location = new Point(0, 0);
            m_ocbBackgnd.Size = new Size(Width, Height);
            m_ocbBackgnd.BorderStyle = BorderStyle.Fixed3D;
            m_ocbBackgnd.Text = "m_Backgnd";
            m_ocbBackgnd.TabStop = false;

            InitialDefaultLayout();
            // InitialDefaultLayout leaves SysFile_E loaded, so the import page is loaded again
            // here. Afterwards the layouts change only captions and control positions, not the
            // loaded page.
            m_ocbBackgnd.LoadPage(Paths.Res.RePath(@"\Common\AppData\SysFile_I.xml"), true);

            // Each message is the macro name followed by the success or fail text. These
            // parameters are handed to the TCP progress forms and read again by Upload_Stopped and
            // Download_Stopped.
            m_downloadStoppedParam.SuccessMessage = ResMap.Lookup("MMI::SysFile::MacroName")
             + ResMap.Lookup("MMI::SysFile::Export::Success");
            m_downloadStoppedParam.FailMessage = ResMap.Lookup("MMI::SysFile::MacroName")
                + ResMap.Lookup("MMI::SysFile::Export::Fail");
            m_uploadStoppedParam.SuccessMessage = ResMap.Lookup("MMI::SysFile::MacroName")
                + ResMap.Lookup("MMI::SysFile::Import::Success");
            m_uploadStoppedParam.FailMessage = ResMap.Lookup("MMI::SysFile::MacroName")
                + ResMap.Lookup("MMI::SysFile::Import::Fail");
        }

        public override void On_Show()
        {
            // The start device is reset to the configured external disk on every show. Runtime
            // detection is switched on here and off in On_Hide, so it runs only while the screen
            // is shown.
            m_FileDevice.StartIndex = Machine.Param.ExtDisk_ID;
            m_FileDevice.RefreshDeviceStatus();
            m_FileSrc.RefreshFileList();
            m_FileSrc.Focus();
            m_FileDevice.DetectRuntimeEnabled = true;
        }
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            m_FileDevice.DetectRuntimeEnabled = false;
        }
        #endregion

        #region Private Function
        private void CreateScreen()
        {
            ScreenName = "Scr_File_E";
        }
        private void InitFenuActionDic()
        {
            AddAction("ShowImportMacro", new DoActionHandler(ShowImportMacro));
            AddAction("ShowExportMacro", new DoActionHandler(ShowExportMacro));
            AddAction("DoImportExportSelectFile", new DoActionHandler(DoImportExportSelectFile));
            AddAction("DoImportExportSelectAll", new DoActionHandler(DoImportExportSelectAll));
            AddAction("DoImportExportSelectCancel", new DoActionHandler(DoImportExportSelectCancel));
            AddAction("DoImportExportDeviceChange", new DoActionHandler(DoImportExportDeviceChange));
            AddAction("DoImportExportSwitchFocus", new DoActionHandler(DoImportExportSwitchFocus));
            AddAction("DoImportMacro", new DoActionHandler(DoImportMacro));
            AddAction("DoExportMacro", new DoActionHandler(DoExportMacro));
        }
        /// <summary>
        /// A visible dipole list means TCP export mode, so its selection is taken; otherwise the
        /// selection of m_FileSrc is used. The result replaces m_szCheckedList, which
        /// GetSelectFiles reads right after this call.
        /// </summary>
        private void SaveCheckedItem(object sender, EventArgs e)
        {
            if (m_DipoleFileSrc.Visible == true)
            {
                m_szCheckedList = m_DipoleFileSrc.GetSelectedFiles();
            }
            else
            {
                m_szCheckedList = m_FileSrc.GetSelectedFiles();
            }
        }
        /// <summary>
        /// With m_nIsExport equal to 1 this is the destination folder, otherwise the source folder.
        /// Both the confirmation text and the export target use it.
        /// </summary>
        private string m_DirPath
        {
            get
            {
                if (m_nIsExport == 1)
                {
                    return m_FileDes.InnerDirPath;
                }
                else
                {
                    return m_FileSrc.InnerDirPath;
                }
            }
        }

        #region ScreenAction
        private void ShowImportMacro(object sender, ActionEventArgs e)
        {
            RaiseSwitchScreen();
            // The source is the external device. The destination caption is left empty because
            // import always copies into Paths.CncDir.Macro.
            ShowImportLayout(MMIApi.ExternalDevice(), "");
        }

        private void ShowExportMacro(object sender, ActionEventArgs e)
        {
            RaiseSwitchScreen();
            // The source is the CNC macro directory and the destination is the external device.
            ShowExportLayout(Paths.CncDir.Macro, MMIApi.ExternalDevice());
        }

        private void ComponentLayoutAdjust(System.Drawing.Point DeviceLocation, System.Drawing.Size DeviceSize,
                                           System.Drawing.Point SrcLocation, System.Drawing.Size SrcSize,
                                           System.Drawing.Point DesLocation, System.Drawing.Size DesSize)
        {
            // Both lists receive the same source geometry, with X shifted 2 pixels. Whichever of
            // them is visible is therefore in place.
            if (m_FileSrc != null || m_DipoleFileSrc != null)
            {
                m_FileSrc.Location = new Point(SrcLocation.X + 2, SrcLocation.Y);
                m_FileSrc.Size = SrcSize;

                m_DipoleFileSrc.Location = new Point(SrcLocation.X + 2, SrcLocation.Y);
                m_DipoleFileSrc.Size = SrcSize;
            }
            // The destination is moved only when it is visible. The import layout therefore leaves
            // the hidden m_FileDes where it was.
            if (m_FileDes != null && m_FileDes.Visible ==true)
            {
                m_FileDes.Location = new Point(DesLocation.X + 2, DesLocation.Y);
                m_FileDes.Size = DesSize;
            }
            if (m_FileDevice != null)
            {
                m_FileDevice.Location = new Point(DeviceLocation.X + 2, DeviceLocation.Y);
                m_FileDevice.Size = DeviceSize;
            }
        }
        #endregion
        #region UIEvent
        void m_FileSrc_OnFileSelected(object sender, OBFileList.SelectEventArgs e)
        {
            // Keeps the path caption in step with the folder the list is currently in, which can
            // differ from the device root after browsing into subfolders.
            m_ocbBackgnd.ComponentProperty["Lab_SrcPath.Caption"] = m_FileSrc.InnerDirPath;
        }

        void m_FileDes_OnFileSelected(object sender, OBFileList.SelectEventArgs e)
        {
            m_ocbBackgnd.ComponentProperty["Lab_DesPath.Caption"] = m_FileDes.InnerDirPath;
        }

        void m_FileDevice_OnDriverSelected(object sender, OBDriverList.SelectEventArgs e)
        {
            // "\NETWORK" is treated specially: after a successful connect the path becomes
            // "\NETWORK\CNC". Any other entry must exist as a directory. On either failure a
            // message is shown and both list paths stay unchanged.
            string szSelectDevice = e.SelectDevice;
            if (Str.Equ(szSelectDevice, "\\NETWORK"))
            {
                if (WNet.ConnectToNetDir() == false)
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::FileMgr::DirNotExist"), ResMap.Lookup("MMI::FileMgr::Title"));

                    return;
                }
                else
                {
                    szSelectDevice = "\\NETWORK\\CNC";
                }
            }
            else if (Directory.Exists(szSelectDevice) == false)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::FileMgr::DirNotExist"), ResMap.Lookup("MMI::FileMgr::Title"));

                return;
            }

            // In export, the device choice sets the destination. In import it sets the source,
            // because the destination is fixed to the macro directory.
            if (m_nIsExport == 1)
            {
                m_FileDes.DirPath = szSelectDevice;
                m_ocbBackgnd.ComponentProperty["Lab_DesPath.Caption"] = m_FileDes.DirPath;
                m_FileDes.SetFocus();
            }
            else
            {
                m_FileSrc.DirPath = szSelectDevice;
                m_ocbBackgnd.ComponentProperty["Lab_SrcPath.Caption"] = m_FileSrc.DirPath;
                m_FileSrc.SetFocus();
            }
        }
        #endregion
        private void ShowImportLayout(string szSrcPath, string szDesPath)
        {
            // m_nIsExport = 0 makes device choices, m_DirPath and focus switching refer to the
            // source list.
            m_nIsExport = 0;
            m_FileDes.Visible = false;
            m_DipoleFileSrc.Visible = false;
            m_FileSrc.Visible = true;

            m_FileSrc.NameLength = 270;

            // DirPath is assigned only when the folder differs, so the list is not reloaded when
            // it already shows that folder.
            if (m_FileSrc.InnerDirPath != szSrcPath)
            {
                m_FileSrc.DirPath = szSrcPath;
            }
            // Clears checks left from an earlier visit, so only files the user picks now are
            // imported.
            m_FileSrc.SelectAllFile(false);

            m_ocbBackgnd.ComponentProperty["Lab_SrcPath.Caption"] = szSrcPath;
            m_ocbBackgnd.ComponentProperty["Lab_DesPath.Caption"] = szDesPath;
            m_ocbBackgnd.ComponentProperty["Lab_Title.Caption"] = ResMap.Lookup("MMI::SysFile::Import::MacroTitle");

            ComponentLayoutAdjust(
                                m_ImportDeviceLocation, m_ImportDeviceSize,
                                m_ImportSrcLocation, m_ImportSrcSize,
                                m_ImportDesLocation, m_ImportDesSize);

            // If the source folder does not exist, for example when no external device is present,
            // focus goes to the device list so one can be picked.
            if (Directory.Exists(szSrcPath) == true)
            {
                m_FileSrc.SetFocus();
            }
            else
            {
                m_FileDevice.SetFocus();
            }
        }
        private void ShowExportLayout(string szSrcPath, string szDesPath)
        {
            // m_nIsExport = 1 routes device choices and m_DirPath to the destination list.
            m_nIsExport = 1;
            m_FileDes.Visible = true;
            if (m_FileDes.InnerDirPath != szDesPath)
            {
                m_FileDes.DirPath = szDesPath;
            }
            // In TCP mode the dipole list replaces m_FileSrc. Its path filter uses the same
            // configured file types, and it is refreshed on every entry to this layout.
            if (OcApiTCP.IsTCPMode())
            {
                m_FileSrc.Visible = false;
                m_DipoleFileSrc.Visible = true;
                m_DipoleFileSrc.SetPathFilter(szSrcPath, MMIConfig.ScrFilemgr_FileType);
                m_DipoleFileSrc.RefreshFileList();
            }
            else
            {
                m_FileSrc.Visible = true;
                m_DipoleFileSrc.Visible = false;
                if (m_FileSrc.InnerDirPath != szSrcPath)
                {
                    m_FileSrc.DirPath = szSrcPath;
                }
                m_FileSrc.SelectAllFile(false);
            }

            m_ocbBackgnd.ComponentProperty["Lab_SrcPath.Caption"] = szSrcPath;
            m_ocbBackgnd.ComponentProperty["Lab_DesPath.Caption"] = szDesPath;
            m_ocbBackgnd.ComponentProperty["Lab_Title.Caption"] = ResMap.Lookup("MMI::SysFile::Expoert::MacroTitle");

            ComponentLayoutAdjust(
                                m_ExportDeviceLocation, m_ExportDeviceSize,
                                m_ExportSrcLocation, m_ExportSrcSize,
                                m_ExportDesLocation, m_ExportDesSize);

            // In TCP mode the dipole list always gets focus, and the local Directory.Exists check
            // below is not applied.
            if (OcApiTCP.IsTCPMode())
            {
                m_DipoleFileSrc.SetFocus();
                return;
            }
            if (Directory.Exists(szSrcPath) == true)
            {
                m_FileSrc.SetFocus();
            }
            else
            {
                m_FileDevice.SetFocus();
            }

        }

        /// <summary>
        /// Joins the checked names with "\n" and strips the last separator. For example, ["A", "B"]
        /// builds "A\nB\n" and returns "A\nB", while no selection returns "". The callers split on
        /// '\n' again and prefix a folder, so the names are taken as relative to that folder.
        /// </summary>
        private string GetSelectFiles()
        {
            string szSelectItems = "";
            SaveCheckedItem(this, new EventArgs());
            for (int i = 0; i < m_szCheckedList.Count; i++)
            {
                string szSrcFile = (string)m_szCheckedList[i];
                szSelectItems += szSrcFile + "\n";
            }
            if (szSelectItems.Length > 0)
            {
                szSelectItems = szSelectItems.Remove(szSelectItems.Length - 1, 1);
            }
            return szSelectItems;
        }
        /// <summary>
        /// Acts on whichever source list is visible, chosen the same way as in SaveCheckedItem.
        /// </summary>
        private void DoImportExportSelectFile(object sender, ActionEventArgs e)
        {
            if (m_DipoleFileSrc.Visible == true)
            {
                m_DipoleFileSrc.SelectFile();
            }
            else
            {
                m_FileSrc.SelectFile();
            }
        }
        private void DoImportExportSelectAll(object sender, ActionEventArgs e)
        {
            if (m_DipoleFileSrc.Visible == true)
            {
                m_DipoleFileSrc.SelectAllFile(true);
            }
            else
            {
                m_FileSrc.SelectAllFile(true);
            }
        }
        private void DoImportExportSelectCancel(object sender, ActionEventArgs e)
        {
            if (m_DipoleFileSrc.Visible == true)
            {
                m_DipoleFileSrc.SelectAllFile(false);
            }
            else
            {
                m_FileSrc.SelectAllFile(false);
            }
        }
        /// <summary>
        /// Returns to the configured external disk in the device list and moves focus there so a
        /// different device can be chosen.
        /// </summary>
        private void DoImportExportDeviceChange(object sender, ActionEventArgs e)
        {
            m_FileDevice.StartIndex = Machine.Param.ExtDisk_ID;
            m_FileDevice.SetFocus();
        }
        /// <summary>
        /// Toggles focus between the visible source list and the destination list. When the source
        /// list has focus, the destination gets it; in any other case the source list does.
        /// </summary>
        private void DoImportExportSwitchFocus(object sender, ActionEventArgs e)
        {
            if (m_FileDes.Selected == false)
            {
                return;
            }
            if (m_DipoleFileSrc.Visible == true)
            {
                if (m_DipoleFileSrc.Focused == true)
                {
                    m_FileDes.SetFocus();
                }
                else
                {
                    m_DipoleFileSrc.SetFocus();
                }
            }
            else
            {
                if (m_FileSrc.Focused == true)
                {
                    m_FileDes.SetFocus();
                }
                else
                {
                    m_FileSrc.SetFocus();
                }
            }
        }
        private void DoImportMacro(object sender, EventArgs e)
        {
            // Checks run in this order before anything is read: machine busy, auto backup running,
            // then enough backup space on disk C. The first failing check shows its message and
            // stops the import.
            if (Machine.Status.isBusy == true)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Msg_CycleStarting"), ResMap.Lookup("MMI::Setup::Frm_PSetup"));
                return;
            }
            if (BackupRestore.AB.IsRunning == true)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoBackUp::AutoBackUpIsRunning"));
                return;
            }
            if (BackupRestore.AB.DiskC_CheckBackupSpace() == false)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoBackUp::StorageNotEnoughDiskC"));
                return;
            }
            string szSelectItem = "";
            szSelectItem += GetSelectFiles();
            if (szSelectItem.Length == 0)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::SysFile::Import::EmptyItem"));
                return;
            }

            // In import, m_DirPath is the source folder, so the user confirms where the files come
            // from.
            string szMessage = ResMap.Lookup("MMI::SysFile::Import::FilePath") + "\n"
                                + m_DirPath + "\n\n"
                                + ResMap.Lookup("MMI::SysFile::Import::QueryMacroImport");
            DialogResult eResult = ShowMessageBox.Show(szMessage, ResMap.Lookup("MMI::SysFile::MacroName"),
                                                        Frm_MMIMessageBox.InputButton.OKCancel, true);
            if (eResult != DialogResult.OK)
            {
                return;
            }
            string[] szTempList = szSelectItem.Split('\n');
            List<string> szSrcFileList = new List<string>();
            for (int i = 0; i < szTempList.Length; i++)
            {
                // Rebuilds full source paths from the list folder. For example, folder "E:\M" and
                // name "X" give "E:\M\X".
                szSrcFileList.Add(m_FileSrc.InnerDirPath + "\\" + szTempList[i]);
            }
            if (OcApiTCP.IsTCPMode() == true)
            {
                // In TCP mode the copy is done by the upload form, and the result is reported
                // later by Upload_Stopped.
                RemoteUploadMacro(szSrcFileList);
                return;
            }
            // A false result is reported as a missing external device.
            if (DiskUI.m_FileCopyBox.ListCopyTo(szSrcFileList, Paths.CncDir.Macro, false, false, 5) == false)
            {
                ShowMessageBox.Show(MMIApi.ExternalDeviceNotExist());
                return;
            }
            ShowMessageBox.Show(ResMap.Lookup("MMI::SysFile::MacroName")
                                + ResMap.Lookup("MMI::SysFile::Import::Success"));
            // The flag is created only after a successful local import.
            BackupRestore.AB.DiskC_CreateFlag();
        }
        /// <summary>
        /// Unlike import, no busy or backup checks are made before exporting. Source paths are
        /// built from the CNC macro directory, and the target is m_DirPath, which is the
        /// destination folder because m_nIsExport is 1.
        /// </summary>
        private void DoExportMacro(object sender, EventArgs e)
        {
            string szSelectItem = "";

            szSelectItem += GetSelectFiles();
            if (szSelectItem.Length==0)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::SysFile::Export::EmptyItem"));
                return;
            }

            string szMessage = ResMap.Lookup("MMI::SysFile::Export::FilePath") + "\n"
                                + m_DirPath + "\n\n"
                                + ResMap.Lookup("MMI::SysFile::Export::QueryMacroExport");
            DialogResult eResult = ShowMessageBox.Show(szMessage, ResMap.Lookup("MMI::SysFile::MacroName"),
                                                        Frm_MMIMessageBox.InputButton.OKCancel, true);
            if (eResult != DialogResult.OK)
            {
                return;
            }
            string[] szTempList = szSelectItem.Split('\n');
            List<string> szSrcFileList = new List<string>();
            for (int i = 0; i < szTempList.Length; i++)
            {
                szSrcFileList.Add(Paths.CncDir.Macro + "\\" + szTempList[i]);
            }

            if (OcApiTCP.IsTCPMode() == true)
            {
                // Returns at once. Success, failure and leaving the screen are handled in
                // Download_Stopped.
                RemoteDownLoadMacro(szSrcFileList, m_DirPath);
                return;
            }

            if (DiskUI.m_FileCopyBox.ListCopyTo(szSrcFileList, m_DirPath, false, false) == false)
            {
                ShowMessageBox.Show(MMIApi.ExternalDeviceNotExist());
                return;
            }

            ShowMessageBox.Show(ResMap.Lookup("MMI::SysFile::MacroName")
                                + ResMap.Lookup("MMI::SysFile::Export::Success"));
            // After a successful local export the screen is left through the "DoFileI_E_Exit"
            // action.
            RaiseBrowserAction(this, new ActionEventArgs("DoFileI_E_Exit"));
        }

        /// <summary>
        /// Builds one transfer entry per file. Files reported in use by Machine.isFileInUse get a
        /// message and are left out; the others keep their local path and target the macro
        /// directory under the same name and extension. The form then runs the transfer, and
        /// Upload_Stopped receives the outcome.
        /// </summary>
        private void RemoteUploadMacro(List<string> szSrcFileList)
        {
            List<TFileTransferParameter> Param = new List<TFileTransferParameter>();
            for (int i = 0; i < szSrcFileList.Count; i++)
            {
                string szMacroFileName = Disk.File.NameAndExt(szSrcFileList[i]);
                if (Machine.isFileInUse(szMacroFileName))
                {
                    ShowMessageBox.Show(szMacroFileName + ResMap.Lookup("MMI::Program::OverWriteInhibit"),
                        ResMap.Lookup("MMI::FileMgr::Title"));
                }
                else
                {
                    TFileTransferParameter eTCPile = new TFileTransferParameter();
                    eTCPile.LocalFileName = szSrcFileList[i];
                    eTCPile.DestFileName = Paths.CncDir.Macro + "\\" + szMacroFileName;
                    Param.Add(eTCPile);
                }
            }

            Frm_TCPFileSend m_FileSend = new Frm_TCPFileSend();
            m_FileSend.Stopped += Upload_Stopped;
            m_FileSend.StoppedParameter = m_uploadStoppedParam;
            m_FileSend.Start(Param);
        }

        /// <summary>
        /// A run that did not complete shows the fail message only. After completion, the files are
        /// expected in the staging folder "\DiskC\ServerTmp" followed by the macro directory path,
        /// and each is then moved into the macro directory.
        /// </summary>
        private void Upload_Stopped(object sender, Frm_Progress<TFileTransferParameter>.StoppedArgs e)
        {
            if (e.FinishStatus != Frm_Progress<TFileTransferParameter>.TFinish.Completed)
            {
                ShowMessageBox.Show(m_uploadStoppedParam.FailMessage);
                return;
            }

            string ais = "\\DiskC\\ServerTmp" + Paths.CncDir.Macro;
            if (!OcApiTCP.TCPDirExists(ais))
            {
                ShowMessageBox.Show(m_uploadStoppedParam.FailMessage);
                return;
            }

            var dataSrc = new OBDipoleFileListData();
            dataSrc.SetPathFilter(ais, "*.*", true);

            // Example: staged file "X" moves from the staging folder followed by "\X" to the macro
            // directory followed by "\X". Any failed move shows the fail message and ends the
            // loop, so later staged files are not moved.
            for (int i = 0; i < dataSrc.FileList.Count; i++)
            {
                string aispath = ais + "\\" + dataSrc.GetFileName(i);
                string cncspath = Paths.CncDir.Macro + "\\" + dataSrc.GetFileName(i);
                if (OcApiTCP.TCPFileExists(cncspath))
                {
                    // The user is asked per existing file. Declining deletes only the staged copy
                    // of that file and continues with the next.
                    string szMessage = ResMap.Lookup("MMI::Program::OverWrite") + "\n" + cncspath;
                    DialogResult result = ShowMessageBox.Show(szMessage, ResMap.Lookup("MMI::SysFile::MacroName"), Frm_MMIMessageBox.InputButton.OKCancel, true);
                    if (result != DialogResult.OK)
                    {
                        OcApiTCP.TCPFileDelete(aispath);
                        continue;
                    }

                    // On overwrite, the staged file is first renamed to the target name plus
                    // "_Temp". The old target is deleted only after that rename succeeds.
                    if (!OcApiTCP.TCPFileMove(aispath, cncspath + "_Temp"))
                    {
                        ShowMessageBox.Show(m_uploadStoppedParam.FailMessage);
                        OcApiTCP.TCPFileDelete(aispath);
                        return;
                    }
                    else
                    {
                        //delete target file
                        OcApiTCP.TCPFileDelete(cncspath);
                        // The new content is moved from "_Temp" to the real name. If the move
                        // fails, "_Temp" is kept so a complete copy of the new macro stays present.
                        if (!OcApiTCP.TCPFileMove(cncspath + "_Temp", cncspath))
                        {
                            ShowMessageBox.Show(m_uploadStoppedParam.FailMessage);
                            return;
                        }
                    }

                    continue;
                }

                // A new file with no existing target is moved straight to its final name. If the
                // move fails, the staged copy is deleted before returning.
                if (!OcApiTCP.TCPFileMove(aispath, cncspath))
                {
                    ShowMessageBox.Show(m_uploadStoppedParam.FailMessage);
                    OcApiTCP.TCPFileDelete(aispath);
                    return;
                }
            }

            // Called before the success message, so the message follows it.
            Disk.WaitFileWriteBackDisk();
            ShowMessageBox.Show(m_uploadStoppedParam.SuccessMessage);
        }

        /// <summary>
        /// DestFileName holds the CNC-side path and LocalFileName the path on the chosen device,
        /// the same roles as in RemoteUploadMacro even though the direction is reversed. For
        /// example, a macro path ending in "\X" with szDesPath "E:" gets LocalFileName "E:\X".
        /// </summary>
        private void RemoteDownLoadMacro(List<string> szSrcFileList, string szDesPath)
        {
            var Param = new List<TFileTransferParameter>();
            for (int i = 0; i < szSrcFileList.Count; i++)
            {
                TFileTransferParameter eTCPile = new TFileTransferParameter();
                eTCPile.DestFileName = szSrcFileList[i];
                eTCPile.LocalFileName = szDesPath + "\\" + Disk.File.NameAndExt(szSrcFileList[i]);
                Param.Add(eTCPile);
            }
            Frm_TCPFileDownload m_FileActiveDownLoad = new Frm_TCPFileDownload();
            m_FileActiveDownLoad.Stopped += Download_Stopped;
            m_FileActiveDownLoad.StoppedParameter = m_downloadStoppedParam;
            m_FileActiveDownLoad.Start(Param);
        }
        /// <summary>
        /// A completed run mirrors the local export: wait, report success, then leave the screen
        /// through "DoFileI_E_Exit". Every other finish status shows the fail message and keeps the
        /// screen open.
        /// </summary>
        private void Download_Stopped(object sender, Frm_Progress<TFileTransferParameter>.StoppedArgs e)
        {
            if (e.FinishStatus == Frm_Progress<TFileTransferParameter>.TFinish.Completed)
            {
                Disk.WaitFileWriteBackDisk();
                ShowMessageBox.Show(m_downloadStoppedParam.SuccessMessage,
                    ResMap.Lookup("MMI::SysFile::Export::MsgTitle"));
                RaiseBrowserAction(this, new ActionEventArgs("DoFileI_E_Exit"));
                return;
            }
            ShowMessageBox.Show(m_downloadStoppedParam.FailMessage,
                ResMap.Lookup("MMI::SysFile::Export::MsgTitle"));
        }
        /// <summary>
        /// ComponentProperty reflects the page currently loaded, so each LoadPage must come before
        /// the twelve reads that follow it. Panel values are parsed with FastIntParse into the
        /// import fields first, then into the export fields.
        /// </summary>
        private void InitialDefaultLayout()
        {
            m_ocbBackgnd.LoadPage(Paths.Res.RePath(@"\Common\AppData\SysFile_I.xml"), true);
            m_ImportSrcLocation.X = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelSrc.Left"]);
            m_ImportSrcLocation.Y = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelSrc.Top"]);
            m_ImportSrcSize.Width = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelSrc.Width"]);
            m_ImportSrcSize.Height = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelSrc.Height"]);

            m_ImportDesLocation.X = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDes.Left"]);
            m_ImportDesLocation.Y = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDes.Top"]);
            m_ImportDesSize.Width = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDes.Width"]);
            m_ImportDesSize.Height = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDes.Height"]);

            m_ImportDeviceLocation.X = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDevice.Left"]);
            m_ImportDeviceLocation.Y = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDevice.Top"]);
            m_ImportDeviceSize.Width = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDevice.Width"]);
            m_ImportDeviceSize.Height = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDevice.Height"]);

            m_ocbBackgnd.LoadPage(Paths.Res.RePath(@"\Common\AppData\SysFile_E.xml"), true);
            m_ExportSrcLocation.X = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelSrc.Left"]);
            m_ExportSrcLocation.Y = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelSrc.Top"]);
            m_ExportSrcSize.Width = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelSrc.Width"]);
            m_ExportSrcSize.Height = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelSrc.Height"]);

            m_ExportDesLocation.X = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDes.Left"]);
            m_ExportDesLocation.Y = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDes.Top"]);
            m_ExportDesSize.Width = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDes.Width"]);
            m_ExportDesSize.Height = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDes.Height"]);

            m_ExportDeviceLocation.X = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDevice.Left"]);
            m_ExportDeviceLocation.Y = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDevice.Top"]);
            m_ExportDeviceSize.Width = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDevice.Width"]);
            m_ExportDeviceSize.Height = Utility.FastIntParse(m_ocbBackgnd.ComponentProperty["PanelDevice.Height"]);
        }
        #endregion

        #region Private Property and Data
        private OBFileList m_FileSrc;
        private OBFileList m_FileDes;
        private OBDipoleFileList m_DipoleFileSrc;
        private OBDriverList m_FileDevice;
        private OCBrowser m_ocbBackgnd;
        /// <summary>
        /// Selection taken by SaveCheckedItem. It is replaced on every GetSelectFiles call and
        /// holds names relative to the source list folder.
        /// </summary>
        private List<string> m_szCheckedList = new List<string>();

        /// <summary>
        /// Import-mode geometry of the device, source and destination panels, read from SysFile_I
        /// by InitialDefaultLayout.
        /// </summary>
        private Point m_ImportDeviceLocation;
        private Size m_ImportDeviceSize;
        private Point m_ImportSrcLocation;
        private Size m_ImportSrcSize;
        private Point m_ImportDesLocation;
        private Size m_ImportDesSize;

        /// <summary>
        /// Export-mode geometry, read from SysFile_E in the same way.
        /// </summary>
        private Point m_ExportDeviceLocation;
        private Size m_ExportDeviceSize;
        private Point m_ExportSrcLocation;
        private Size m_ExportSrcSize;
        private Point m_ExportDesLocation;
        private Size m_ExportDesSize;
        /// <summary>
        /// 1 after ShowExportLayout and 0 after ShowImportLayout. m_DirPath and
        /// m_FileDevice_OnDriverSelected read it.
        /// </summary>
        private int m_nIsExport;

        /// <summary>
        /// Messages built in On_Init and passed to the TCP download and upload forms as their
        /// StoppedParameter.
        /// </summary>
        private Frm_Progress<TFileTransferParameter>.TStoppedPara m_downloadStoppedParam;
        private Frm_Progress<TFileTransferParameter>.TStoppedPara m_uploadStoppedParam;
        #endregion
    }
}
