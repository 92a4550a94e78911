/*
 * Provides the software installation screen, whose DoInstallSoftware action checks the machine
 * state and free space, lets the user pick a package and installs it. Install_Software first
 * validates the package. In TCP mode it sends the file with a transfer form whose Stopped event
 * runs Install_Stopped, which triggers the remote install and leaves any error in m_szReturnErrMsg
 * for Install_Software to show. Locally it checks the package against the system, copies it to
 * DiskC, points the autorun entry at it through ModifyAutoRun and keeps a second copy in
 * SoftwareBackup\temp. A successful install disables the install and restore function keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.Install_Backup;
using System.Windows.Forms;
using Calleno.OpenCNC;
using System.Threading;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.BackupRestore;

namespace Calleno.MMICommon
{
    public class Scr_InstallSW : ScreenBase
    {
        /// <summary>
        /// Error text written by Install_Stopped. It is cleared before each TCP transfer and read
        /// by Install_Software once the transfer form's Start returns.
        /// </summary>
        private string m_szReturnErrMsg = "";

        /// <summary>
        /// The waiting box, its thread and the ready event are static, so every instance of the
        /// screen shares them.
        /// </summary>
        private static Frm_MMIMessageBox m_tWaitingMsg;
        private static Thread m_WaitMsgThread;
        private static ManualResetEvent m_WaitMsgReady = new ManualResetEvent(false);

        public Scr_InstallSW()
        {
            CreateScreen();
            InitFenuActionDic();
        }

        public override void On_Init()
        {
            if (isLoaded)
            {

            }
        }

        public override void On_Show()
        {
        }

        /// <summary>
        /// Hides whichever panel is active and forgets it, so the next show starts without an
        /// active panel.
        /// </summary>
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            if (ActivePanel != null)
            {
                DoHide(ActivePanel);
                ActivePanel = null;
            }
        }

        public void InitFenuActionDic()
        {
            AddAction ("DoInstallSoftware", new DoActionHandler(DoInstallSoftware));
        }

        private void CreateScreen()
        {
            this.Text = "ScrInstallSoftware";
            ScreenName = "ScrInstallSoftware";
        }

        /// <summary>
        /// Refuses to start while the machine is busy or when DiskC or DiskA lacks backup space.
        /// Each refusal shows its own message and returns before any flag is created.
        /// </summary>
        private void DoInstallSoftware(object sender, EventArgs e)
        {
            if (Machine.Status.isBusy)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Msg_CycleStarting"), ResMap.Lookup("MMI::Setup::Frm_PSetup"));
                return;
            }

            if (!AB.DiskC_CheckBackupSpace())
            {
                ShowMessageBox.Show (ResMap.Lookup ("MMI::AutoBackUp::StorageNotEnoughDiskC"));
                return;
            }

            if (!AB.DiskA_CheckBackupSpace())
            {
                ShowMessageBox.Show (ResMap.Lookup ("MMI::AutoBackUp::StorageNotEnoughDiskA"));
                return;
            }

            DialogResult result = FileDialogBox.ShowInstall (ResMap.Lookup("MMI::Install::MsgTitle"), MMIApi.GetParamExternalDevice());
            if (result == DialogResult.OK)
            {
                Install_Software(FileDialogBox.SelectedDirPath,
                    FileDialogBox.SelectedFileName, FileDialogBox.SelectPkg);
            }
            // Runs whether the dialog was confirmed or cancelled and whatever the install did,
            // once the three checks above have passed.
            AB.DiskC_CreateFlag();
            AB.DiskA_CreateFlag();
            AB.OCRes_CreateFlag();

            this.Focus();  // Force form focus
        }

        /// <summary>
        /// Carries the install method and its messages through the transfer form's
        /// StoppedParameter. Install_Stopped gets it back as the event's CallBackParameter and
        /// unboxes it with a cast.
        /// </summary>
        private struct TStoppedPara
        {
            public OcApiTCP.TModifyMethods Method;
            public string SuccessMessage;
            public string FailMessage;
        }

        private void Install_Software(string szSrcDir, string szSrcFile, Package SelectPkg)
        {
            string szSrcWholeFilePath = szSrcDir + "\\" + szSrcFile;
            string szMsgTitle = ResMap.Lookup("MMI::Install::MsgTitle");
            // Reuses the package preloaded by the dialog only when its full path matches the
            // chosen file; otherwise a new Package is built from that path.
            if (SelectPkg == null || SelectPkg.szPkgFullPath.Equals (szSrcWholeFilePath) == false)
            {
                SelectPkg = new Package (szSrcWholeFilePath);
            }

            // A package whose CRC is not ready is rejected before any transfer or copy.
            if (SelectPkg == null || SelectPkg.isCRCReady == false)
            {
                string szMsgContext = ResMap.Lookup("MMI::Setup::Software::Failed::Package");
                ShowMessageBox.Show(szMsgContext, szMsgTitle);
                return;
            }

            if (OcApiTCP.IsTCPMode())
            {
                Frm_TCPFileSend selSendProccessBar = new Frm_TCPFileSend();
                selSendProccessBar.Stopped += new EventHandler<Frm_Progress<TFileTransferParameter>.StoppedArgs>(Install_Stopped);
                List<TFileTransferParameter> InstallList = new List<TFileTransferParameter>();
                string szMsgContext = ResMap.Lookup("MMI::Setup::InstallFileFound") + "\n" + ResMap.Lookup("MMI::Setup::Software::Version") + ": " + SelectPkg.Version;

                if (ShowMessageBox.Show(szMsgContext, szMsgTitle, Frm_MMIMessageBox.InputButton.YesNo) == DialogResult.Yes)
                {
                    TFileTransferParameter file = new TFileTransferParameter();
                    file.LocalFileName = szSrcWholeFilePath;
                    // The remote name gets a Software. prefix, e.g. pkg.zip is sent as
                    // Software.pkg.zip.
                    file.DestFileName = "Software." + szSrcFile;
                    InstallList.Add(file);
                    TStoppedPara tInstallPara;
                    tInstallPara.SuccessMessage = ResMap.Lookup("MMI::Setup::Msg_Reboot");
                    tInstallPara.FailMessage = ResMap.Lookup("MMI::Setup::Software::Failed::AutorunSetup");
                    tInstallPara.Method = OcApiTCP.TModifyMethods.TRB_SWUP;
                    selSendProccessBar.StoppedParameter = tInstallPara;
                    selSendProccessBar.Text = ResMap.Lookup("MMI::Setup::Frm_PSetup");
                    m_szReturnErrMsg = "";
                    selSendProccessBar.Start(InstallList);
                    // This only reflects Install_Stopped if the Stopped event has fired before
                    // Start returned.
                    if (m_szReturnErrMsg.Length != 0)
                    {
                        ShowMessageBox.Show(m_szReturnErrMsg, ResMap.Lookup("MMI::Setup::Frm_PSetup"));
                        return;
                    }
                }
            }
            else
            {
                string szMsgContext;
                try
                {
                    szMsgContext = "";
                    // Each mismatch ends the install with its own message; any other result goes
                    // on to the external checker.
                    Package.Err err_package = SelectPkg.ReadAndCheckInfo();
                    switch (err_package)
                    {
                        case Package.Err.IncorrectCPU:
                            szMsgContext = ResMap.Lookup("MMI::Setup::Software::IncorrectCPU");
                            ShowMessageBox.Show(szMsgContext, szMsgTitle);
                            return;

                        case Package.Err.IncorrectProduct:
                            szMsgContext = ResMap.Lookup("MMI::Setup::Software::IncorrectProduct");
                            ShowMessageBox.Show(szMsgContext, szMsgTitle);
                            return;

                        case Package.Err.IncorrectWindowsVER:
                            szMsgContext = ResMap.Lookup("MMI::Setup::Software::IncorrectWindowsVER");
                            ShowMessageBox.Show(szMsgContext, szMsgTitle);
                            return;
                        case Package.Err.IncorrectMachineModel:
                            szMsgContext = ResMap.Lookup("MMI::Setup::Software::IncorrectMachineModel");
                            ShowMessageBox.Show(szMsgContext, szMsgTitle);
                            return;
                    }
                    int num = 0;
                    Checker.Err err_ExternalChecker = SelectPkg.RunExtChecker(ref num, ref szMsgContext);
                    switch (err_ExternalChecker)
                    {
                        case Checker.Err.Unknow:
                            // Prefixes the checker's number, e.g. num 3 with message X is shown as
                            // 3:X.
                            szMsgContext = num + ":" + szMsgContext;
                            ShowMessageBox.Show(szMsgContext, szMsgTitle);
                            return;

                        case Checker.Err.UnzipFail:
                            szMsgContext = ResMap.Lookup("MMI::UnZipFileFail");
                            ShowMessageBox.Show(szMsgContext, szMsgTitle);
                            return;
                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    szMsgContext = ResMap.Lookup("MMI::Setup::Software::Failed::Package") + "\n(" + ex.Message + ")";
                    ShowMessageBox.Show(szMsgContext, szMsgTitle);
                    return;
                }

                szMsgContext = ResMap.Lookup("MMI::Setup::InstallFileFound") + "\n" + ResMap.Lookup("MMI::Setup::Software::Version") + ": " + SelectPkg.Version;
                if (ShowMessageBox.Show(szMsgContext, szMsgTitle, Frm_MMIMessageBox.InputButton.YesNo) == DialogResult.Yes)
                {
                    string szDst_File = "\\DiskC\\" + szSrcFile;
                    string szDiskC_TmpFolder = "\\DiskC\\SoftwareBackup\\temp\\";
                    string szDiskC_TmpFolder_File = szDiskC_TmpFolder + szSrcFile;
                    // Stops before anything is copied when the space check for the temporary
                    // folder fails.
                    if (false == Tools.Disk.CheckSpace(szDiskC_TmpFolder, szSrcWholeFilePath, 2))
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Common::DiskCLeakMemory"), szMsgTitle);
                        return;
                    }

                    // This copy at the DiskC root is the file the autorun entry is pointed at
                    // next.
                    Tools.Disk.File.CopyFile(szSrcWholeFilePath, szDst_File, false, false);
                    SelectPkg.UnzipOpenInstaller();

                    if (!ModifyAutoRun(szDst_File))
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Software::Failed::AutorunSetup"), szMsgTitle);
                        return;
                    }

                    Tools.Disk.Dir.CheckAndCreate(szDiskC_TmpFolder);
                    // Removes older package_*.zip files from the temporary folder before the new
                    // package is copied in under its own name.
                    Tools.Disk.File.DeletePattern(szDiskC_TmpFolder, "package_*.zip");
                    Tools.Disk.File.CopyFile(szSrcWholeFilePath, szDiskC_TmpFolder_File, false, false);

                    // Waits for the copies to reach the disk before the install keys are disabled
                    // and the result is reported.
                    Tools.Disk.WaitFileWriteBackDisk();
                    DisableInstallBtn();
                    // On ARM the user is told the install happens after reboot, and the success
                    // box is not shown.
                    if (Platform.isARM)
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Software::InstallAfterReboot"), szMsgTitle);
                        return;
                    }

                    ShowMessageBox.Show ( ResMap.Lookup ("MMI::Setup::InstallSuccess"),
                                        ResMap.Lookup ("MMI::Install::MsgTitle"), 
                                        Frm_MMIMessageBox.InputButton.OK);

                }
            }
        }

        /// <summary>
        /// Runs on its own thread. Reading Handle creates the box's window on this thread before
        /// the ready event releases the waiting caller, and Application.Run then keeps a message
        /// loop here until the box is closed.
        /// </summary>
        void WaitingMsg()
        {
            m_tWaitingMsg = new Frm_MMIMessageBox();
            m_tWaitingMsg.SetLayout(ResMap.Lookup("MMI::Setup::WaitUntilSuccess"), "", "");
            m_tWaitingMsg.Activate();
            IntPtr hWnd = m_tWaitingMsg.Handle;
            m_WaitMsgReady.Set();
            Application.Run(m_tWaitingMsg);
        }

        /// <summary>
        /// Handles the end of a TCP transfer. An incomplete transfer only records the copy failure.
        /// Otherwise a waiting box is shown on a separate thread while OcApiTCP.Install runs, and
        /// the result becomes a message in m_szReturnErrMsg or, for a successful software upgrade,
        /// an autorun change and a success box.
        /// </summary>
        private void Install_Stopped(object sender, Frm_Progress<TFileTransferParameter>.StoppedArgs e)
        {
            if (e.FinishStatus != Frm_Progress<TFileTransferParameter>.TFinish.Completed)
            {
                m_szReturnErrMsg = ResMap.Lookup("MMI::Setup::CopyFail");
                return;
            }

            if (m_WaitMsgThread == null)
            {
                m_WaitMsgReady.Reset();
                m_WaitMsgThread = new Thread(new ThreadStart(WaitingMsg));
                m_WaitMsgThread.Start();
                // Blocks until WaitingMsg has created the box, so the CloseSafe call below has a
                // window to close.
                m_WaitMsgReady.WaitOne();
            }

            OcApiTCP.TModifyError err = OcApiTCP.Install(((TStoppedPara)e.CallBackParameter).Method);
            if (m_WaitMsgThread != null)
            {
                m_tWaitingMsg.CloseSafe();
                m_WaitMsgThread = null;
            }
            switch (err)
            {
                case OcApiTCP.TModifyError.SUCCESS:
                    if (((TStoppedPara)e.CallBackParameter).Method == OcApiTCP.TModifyMethods.TRB_SWUP)
                    {
                        // Points autorun at DiskC plus the dialog's selected file name; the
                        // install keys are disabled only if that succeeds.
                        if (ModifyAutoRun("\\DiskC\\" + FileDialogBox.SelectedFileName))
                        {
                            Tools.Disk.WaitFileWriteBackDisk();
                            DisableInstallBtn();
                        }

                        if (Platform.isARM)
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Software::InstallAfterReboot"), ResMap.Lookup("MMI::Install::MsgTitle"));
                            return;
                        }

                        ShowMessageBox.Show ( ResMap.Lookup ("MMI::Setup::InstallSuccess"),
                                            ResMap.Lookup ("MMI::Install::MsgTitle"),
                                            Frm_MMIMessageBox.InputButton.OK);
                    }
                    break;
                case OcApiTCP.TModifyError.ERR_SYSTEM:
                    m_szReturnErrMsg = ((TStoppedPara)e.CallBackParameter).FailMessage;
                    return;
                case OcApiTCP.TModifyError.ERR_NOT_SUPPORT:
                    m_szReturnErrMsg = ResMap.Lookup("MMI::Setup::RemoteNotSupport");
                    return;
                case OcApiTCP.TModifyError.ERR_TRANSFER_STOP:
                    // For a software upgrade, a stopped transfer is reported with the already-done
                    // message instead of the fail text.
                    if (((TStoppedPara)e.CallBackParameter).Method == OcApiTCP.TModifyMethods.TRB_SWUP)
                    {
                        m_szReturnErrMsg = ResMap.Lookup("MMI::Setup::Msg_HadDone");
                        return;
                    }
                    m_szReturnErrMsg = ((TStoppedPara)e.CallBackParameter).FailMessage;
                    return;
                default:
                    m_szReturnErrMsg = ((TStoppedPara)e.CallBackParameter).FailMessage;
                    break;
            }
        }

        /// <summary>
        /// Points the startup entry at InstallFileName and returns whether that worked. With
        /// WinOS.Ver 6 or above it hands off to CEInit.ReplaceInstallPackage, on the LX platform it
        /// rewrites Cncmon.lnk, and otherwise it replaces the last OpenInstaller autorun entry.
        /// </summary>
        public bool ModifyAutoRun(string InstallFileName)
        {
            bool result = false;
            if (WinOS.Ver >= 6)
            {
                result = CEInit.ReplaceInstallPackage(InstallFileName);
            }
            else if (Platform.isLX)
            {
                try
                {
                    string[] abAutoRun;
                    using (StreamReader sr = new StreamReader("\\DiskC\\WinCE\\StartUp\\Cncmon.lnk", Encoding.UTF8))
                    {
                        // Splits the first line on spaces and joins tokens from index 3 back onto
                        // token 2, so A B C D becomes A, B and C D. Fewer than three tokens or an
                        // empty file throws and is caught as false.
                        abAutoRun = sr.ReadLine().Split(' ');
                        for (int i = 3; i < abAutoRun.Length; i++)
                        {
                            abAutoRun[2] += " " + abAutoRun[i];
                        }
                        sr.Close();
                    }
                    using (StreamWriter sw = new StreamWriter("\\DiskC\\WinCE\\StartUp\\Cncmon.lnk", false, Encoding.UTF8))
                    {
                        // Rewrites the line with token 1 replaced by the quoted install file, e.g.
                        // A "\DiskC\x.zip" C D.
                        sw.Write(abAutoRun[0] + " \"" + InstallFileName + "\" " + abAutoRun[2]);
                        sw.Close();
                    }
                    result = true;
                }
                catch
                {
                    result = false;
                }
            }
            else
            {
                int num;
                // Takes the last autorun entry and keeps its FileName as an argument. It deletes
                // that entry and adds one running OpenInstaller.exe with the quoted install file
                // followed by that name. This branch has no try, so exceptions reach the caller.
                SYMERIX.OpenInstaller.AutoRunSetting Setting = new SYMERIX.OpenInstaller.AutoRunSetting();
                num = Setting.Count;
                SYMERIX.OpenInstaller.RunSetting Original = Setting.Get(num - 1);
                String AutoRunOption = Original.FileName;
                Setting.Delete(num - 1);
                Original = new SYMERIX.OpenInstaller.RunSetting();
                Original.FileName = @"\DiskC\Shared\dotnet\OpenInstaller.exe";
                Original.CommandLine = "\"" + InstallFileName + "\" " + AutoRunOption;
                Setting.Add(Original);
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Disables five function-key buttons, looked up by key: software and image install, system
        /// restore, system file import and device install.
        /// </summary>
        private void DisableInstallBtn()
        {
            CustomApi.Fbr_FunctionKey.Button["DisagnosticSysAdmin.InstallSoftware"].Enabled = false;
            CustomApi.Fbr_FunctionKey.Button["DisagnosticSysAdmin.InstallImage"].Enabled = false;
            CustomApi.Fbr_FunctionKey.Button["DisagnosticSysAdmin.RestoreSys"].Enabled = false;
            CustomApi.Fbr_FunctionKey.Button["SysFileManager.importSysFile"].Enabled = false;
            CustomApi.Fbr_FunctionKey.Button["DeviceManager.DeviceInstall"].Enabled = false;
        }
    }
}
