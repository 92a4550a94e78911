using System;
using System.Collections.Generic;
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.BackupRestore
{
    /// <summary>
    /// Class for restore action.
    /// </summary>
    public class RestoreAction
    {
        /// <summary>
        /// Store restore package name.
        /// </summary>
        private string m_szPackageName = null;

        /// <summary>
        /// Store restore package path.
        /// </summary>
        private string m_szPackagePath = null;

        /// <summary>
        /// Interface handling backup and restore item.
        /// </summary>
        private IBackupItemMgr m_BackupItemMgr = null;

        /// <summary>
        /// When restore List is clicked, don't restore inside process so
        /// needed to record which item is checked and do restore inside process.
        /// </summary>
        private bool[] m_isRestoreList = null;

        /// <summary>
        /// Whether the last extraction of the selected backup items succeeded.
        /// </summary>
        private bool m_isUnCompressOk = false;

        /// <summary>
        /// Constructor of RestoreAction.
        /// </summary>
        Frm_ProgressBox m_SA_CopyProgressbar;
        int m_nByteAcc;

        public RestoreAction()
        {
        }

        /// <summary>
        /// Record both path and Name.
        /// </summary>
        /// <param name="szPackagePath">Package path</param>
        /// <param name="szPackageName">Package Name</param>
        public void SetRestorePath(string szPackagePath, string szPackageName)
        {
            // PakingRestoreFile overwrites both fields after repacking, so in DoMBRestoreFile
            // these values only choose the backup to unpack. DoRestoreFile installs them as given.
            m_szPackagePath = szPackagePath;
            m_szPackageName = szPackageName;
        }

        /// <summary>
        /// Record reference of BackupItemMgr and isRestoreList
        /// </summary>
        /// <param name="BackupItemMgr"></param>
        /// <param name="isRestoreList"></param>
        public void SetBackupItemMgr(IBackupItemMgr BackupItemMgr, bool[] isRestoreList)
        {
            // The array is kept by reference, not copied. Changes the caller makes before
            // DoMBRestoreFile runs decide which items are restored.
            m_BackupItemMgr = BackupItemMgr;
            m_isRestoreList = isRestoreList;
        }

        /// <summary>
        /// Do Restore (Modern version.). Note: Current is new way of doing restore.
        /// original one was discarded.
        /// </summary>
        public void DoMBRestoreFile()
        {
            // With no selection recorded there is nothing to unpack, so the temp folders and
            // fields are left untouched.
            if (m_isRestoreList == null)
            {
                return;
            }

            // Order matters. Unpacking first clears UserTmp, the package folder must be filled
            // before the installer XML is written into it, and packing must come before installing
            // because packing replaces the path and name with the CRC-named zip.
            OpenInstallerXml OIXML = new OpenInstallerXml();
            if (!CheckMachineStatus())
            {
                return;
            }
            UnCompressFile(m_isRestoreList);
            if (!m_isUnCompressOk)
            {
                return;
            }
            PrepareRestoreFile(m_isRestoreList, (Paths.Dir.UserTmp + "\\UnCompressDir"), (Paths.Dir.UserTmp + "\\PackageDir"));
            OIXML.Create(Paths.Dir.UserTmp + "\\PackageDir");
            PakingRestoreFile((Paths.Dir.UserTmp + "\\PackageDir"), Paths.Dir.UserTmp);
            // Uses the fields, not the SetRestorePath values. If zipping or the CRC failed, the
            // fields still point at the backup package chosen by the user.
            PrepareInstallProcess(m_szPackagePath, m_szPackageName);
        }

        /// <summary>
        /// Original CLAB restore process.
        /// </summary>
        public void DoRestoreFile()
        {
            string szErrMsg = "";

            // Serial-servo parameters are restored before installing; when that fails, no install
            // is started.
            if (Machine.isSerialServo == true)
            {
                if (RestoreSerialParam(ref szErrMsg) == false)
                {
                    ShowMessageBox.Show(szErrMsg);
                    return;
                }
            }

            // Here the backup package is installed as it is, without unpacking or repacking.
            PrepareInstallProcess(m_szPackagePath, m_szPackageName);
        }

        /// <summary>
        /// SystemAgent's restore: install the package as it is, the error message coming back in strMsg.
        /// </summary>
        public void DoRestoreFile(ref string strMsg)
        {
            PrepareInstallProcess(m_szPackagePath, m_szPackageName, ref strMsg);
        }
        public bool SWPackageDuplicate(string szSrcPath, string szDesPath)
        {
            m_SA_CopyProgressbar = new Frm_ProgressBox();
            m_nByteAcc = 0;
            bool res = Disk.CopyFile(szSrcPath, szDesPath,
                Tools.DiskEnum.CopyFileOptions.None, new CopyFileCallback(Callback), false, true);
            return res;
        }
        /// <param name="strMsg">Error message</param>
        private void PrepareInstallProcess(string szPackagePath, string szPackageName, ref string strMsg)
        {
            //Delete file from DiskC
            Disk.File.DeletePattern(@"\DiskC\", "package_*.zip");

            //Check CRC
            if (!Disk.File.CheckCRC(szPackagePath))
            {
                strMsg = "Check CRC Fail.";
                return;
            }
            //Check Size
            if (!Disk.CheckSpace(@"\DiskC\", szPackagePath))
            {
                strMsg = "Warning: The space of DiskC is not enough";
                return;
            }

            //Copy package from USB to DiskC for updating                   
            m_SA_CopyProgressbar = new Frm_ProgressBox();
            m_nByteAcc = 0;
            if (!Disk.CopyFile(szPackagePath, @"\DiskC\" + szPackageName,
                    Tools.DiskEnum.CopyFileOptions.None, new CopyFileCallback(Callback), false, true))
            {
                strMsg = "Copy package to DiskC fail.";
                return;
            }

            //Modify CE_HW_Init according to Package name
            ModifyCEInit(@"\DiskC\" + szPackageName);
        }
        //進度條
        private CopyFileCallbackAction Callback(System.IO.FileInfo src, System.IO.FileInfo dst,
                                            long nFileSize, long nBytesTransferred)
        {
            Int32 FileSize = (Int32)nFileSize;
            if (FileSize == 0)
                return CopyFileCallbackAction.Quiet;

            //Determine how many bytes have been sent.
            this.m_nByteAcc = this.m_nByteAcc + (int)nBytesTransferred;
            //Calulate percent and send feedback to user.
            m_SA_CopyProgressbar.Update("Copy File..., Please wait...", (int)((long)m_nByteAcc * 100 / FileSize));
            return CopyFileCallbackAction.Continue;
        }

        /// <summary>
        /// Check current machine status, if busy, show busy message.
        /// </summary>
        private bool CheckMachineStatus()
        {
            if (Machine.Status.isBusy == true)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Install::CNCStateCheck"), ResMap.Lookup("MMI::Setup::Frm_PSetup"));                
                return false;
            }
            return true;
        }
      
        /// <summary>
        /// Uncompress Package file back into UserTemp folder.
        /// </summary>
        /// <param name="bList">Item to be uncompressed decided by user</param>
        private void UnCompressFile(bool[] bList)
        {
            // remove old temporary directory
            Disk.Dir.CheckAndRemove(Paths.Dir.UserTmp);

            // Clearing all of UserTmp also drops the PackageDir, package zip and StartInstall.txt
            // of an earlier run, so each restore starts from empty folders.
            ZipBox zBox = new ZipBox();
            // status box field
            zBox.PutTitle(ResMap.Lookup("MMI::Restore::MsgTitle"));
            zBox.PutContext(ResMap.Lookup("MMI::Setup::ReadInstallInfo"));

            // Only the directories of checked items are extracted, into UserTmp\UnCompressDir,
            // where PrepareRestoreFile expects them.
            string szErrorMessage = zBox.Uncompress(m_szPackagePath
                                                  , (Paths.Dir.UserTmp + "\\UnCompressDir")
                                                  , m_BackupItemMgr.GetRestoreItemDirList(bList));

            // An empty string means success. On error the message is shown and the restore
            // stops.
            m_isUnCompressOk = (szErrorMessage.Length == 0);
            if (szErrorMessage.Length != 0)
            {
                ShowMessageBox.Show(szErrorMessage, ResMap.Lookup("MMI::Restore::MsgTitle"));
            }
        }

        /// <summary>
        /// Copy UnCompressed file into Package Folder and Pack it.
        /// </summary>
        /// <param name="bList">Backup item</param>
        /// <param name="szSrcDir">UnCompress file location</param>
        /// <param name="szDestPath">Folder to be backup</param>
        private void PrepareRestoreFile(bool[] bList, string szSrcDir, string szDestPath)
        {
            //如果不存在则新建StartInstall并关掉 
            //StartInstall代表OpenInstaller开始
            if (!System.IO.File.Exists(Paths.Dir.UserTmp + "\\StartInstall.txt"))
            {
                // FileMode.Create truncates an existing file, and closing at once leaves an empty
                // marker that exists only while items are being copied.
                System.IO.FileStream fs = System.IO.File.Open(Paths.Dir.UserTmp + "\\StartInstall.txt", System.IO.FileMode.Create);
                fs.Close();
            }

            //防止文件夹不存在
            Disk.Dir.CheckAndCreate(szDestPath);

            // Indexes of bList must match the item order the manager used for
            // GetRestoreItemDirList.
            m_BackupItemMgr.CopyZipDataTo(bList, szSrcDir, szDestPath);

            // 如果存在则删除StartInstall 
            Disk.File.CheckAndRemove(Paths.Dir.UserTmp + "\\StartInstall.txt");
        }

        /// <summary>
        /// Compress Uncompress file again.
        /// </summary>
        /// <param name="szSrcFolder"></param>
        /// <param name="szDesFolder"></param>
        private void PakingRestoreFile(string szSrcFolder, string szDesFolder)
        {
            ZipBox zBox = new ZipBox();
            string szErrMsg = "";
            List<string> fileList = new List<string>();
            Disk.GetAllSubFiles(fileList, szSrcFolder);

            string[] szReducedList = new string[fileList.Count];

            for (int i = 0; i < szReducedList.Length; i++)
            {                
                // Cuts everything up to and including "PackageDir\" so entries are stored relative
                // to the package root, e.g. "...\PackageDir\Data\a.txt" becomes "Data\a.txt". The
                // first "PackageDir" in the path is used, so the temp path itself must not contain
                // that text.
                szReducedList[i] = fileList[i].Substring(fileList[i].IndexOf("PackageDir") + "PackageDir\\".Length);
            }

            zBox.PutTitle(ResMap.Lookup("MMI::Restore::MsgTitle"));
            zBox.PutContext(ResMap.Lookup("MMI::Setup::CNCData"));

            szErrMsg = zBox.Compress(fileList.ToArray(), szReducedList, (szDesFolder + "\\package_.zip"), 5, "");

            // zipping error, leave right now !
            if (szErrMsg.Length != 0)
            {
                System.Windows.Forms.MessageBox.Show(szErrMsg);
                return;
            }

            // rename to final format.
            string szCRC = "";

            // The checksum becomes part of the file name, so later steps find the package by its
            // CRC name rather than package_.zip.
            bool isCheckSuccess = Disk.File.GetCRC((szDesFolder + "\\package_.zip"), ref szCRC);

            if (!isCheckSuccess)
            {
                szErrMsg = ResMap.Lookup("MMI::Common::CalCRCFail");
                System.Windows.Forms.MessageBox.Show(szErrMsg);
                return;
            }

            // Lowercased so the name does not depend on hex letter case, e.g. CRC "1A2B" gives
            // package_1a2b.zip.
            Disk.File.CheckAndMove((szDesFolder + "\\package_.zip"),
                                  (szDesFolder + "\\package_" + szCRC.ToLower() + ".zip"));

            // Reached only when both zipping and CRC succeeded. Later steps read the package from
            // these fields.
            m_szPackageName = "package_" + szCRC.ToLower() + ".zip";
            m_szPackagePath = szDesFolder + "\\" + m_szPackageName;
        }

        /// <summary>
        /// Transfer file.
        /// </summary>
        /// <param name="szPackagePath"></param>
        /// <param name="szPackageName"></param>
        private void TransferFile(string szPackagePath, string szPackageName)
        {
            Frm_TCPFileSend TCPSendFile = new Frm_TCPFileSend();
            // Installing happens in the Stopped handler, not here, so this subscription is what
            // triggers OcApiTCP.Install after the transfer.
            TCPSendFile.Stopped += new EventHandler<Frm_Progress<TFileTransferParameter>.StoppedArgs>(SoftForceInstall_Stopped);

            List<TFileTransferParameter> paraList = new List<TFileTransferParameter>();
            TFileTransferParameter para = new TFileTransferParameter();
            para.LocalFileName = szPackagePath;
            // The remote name is the package name with a "Software." prefix, e.g.
            // "Software.package_1a2b.zip".
            para.DestFileName = "Software." + szPackageName;
            paraList.Add(para);

            TStoppedPara callBackPara = new TStoppedPara();
            callBackPara.SuccessMessage = ResMap.Lookup("MMI::Setup::Msg_Reboot");
            callBackPara.FailMessage = ResMap.Lookup("MMI::Setup::Software::Failed::AutorunSetup");
            // The handler casts CallBackParameter back to TStoppedPara to read Method and
            // FailMessage, so the parameter must stay this struct.
            callBackPara.Method = OpenCNC.OcApiTCP.TModifyMethods.CE6;
            TCPSendFile.StoppedParameter = callBackPara;

            TCPSendFile.Text = ResMap.Lookup("MMI::Setup::Frm_PSetup");
            TCPSendFile.Start(paraList);

            Disk.File.CheckAndRemove(szPackagePath);
        }

        /// <summary>
        /// Event if software force install is stopped.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Stopped argument.</param>
        private void SoftForceInstall_Stopped(object sender, Frm_Progress<TFileTransferParameter>.StoppedArgs e)
        {
            string failMessage = "";
            // A failed or user-stopped transfer skips the install call entirely.
            if (e.FinishStatus == Frm_Progress<TFileTransferParameter>.TFinish.Failed ||
               e.FinishStatus == Frm_Progress<TFileTransferParameter>.TFinish.UserStopped)
            {
                failMessage = ResMap.Lookup("MMI::Setup::CopyFail");
            }
            else
            {
                // ERR_NOFILE and every unlisted error share the autorun failure message from the
                // callback parameter.
                switch (OcApiTCP.Install(((TStoppedPara)e.CallBackParameter).Method))
                {
                    case OcApiTCP.TModifyError.ERR_NONE:
                        break;
                    case OcApiTCP.TModifyError.ERR_NOFILE:
                        failMessage = ((TStoppedPara)e.CallBackParameter).FailMessage;
                        break;
                    case OcApiTCP.TModifyError.ERR_NOTSUPPORTMETHOD:
                        failMessage = ResMap.Lookup("MMI::Setup::RemoteNotSupport");
                        break;
                    default:
                        failMessage = ((TStoppedPara)e.CallBackParameter).FailMessage;
                        break;
                }
            }
            // An empty failMessage is the only success signal; any branch that sets it shows that
            // text instead of the success box.
            if (failMessage.Length != 0)
            {
                System.Windows.Forms.MessageBox.Show(failMessage);
            }
            else
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::InstallSuccess"),
                                    ResMap.Lookup("MMI::Install::MsgTitle"),
                                    Frm_MMIMessageBox.InputButton.OK);

            }
        }

        /// <summary>
        /// Prepare install process.
        /// </summary>
        /// <param name="szPackagePath">Package path.</param>
        /// <param name="szPackageName">Package name.</param>
        private void PrepareInstallProcess(string szPackagePath, string szPackageName)
        {
            // 如果为TCP模式, 传输档案
            if (OpenCNC.OcApiTCP.IsTCPMode() == true)
            {
                // In TCP mode nothing is written to DiskC and no autorun is changed; the install
                // runs remotely after the transfer stops.
                TransferFile(szPackagePath, szPackageName);
            }
            // 如果非TCP模式, 复制档案到磁碟C:
            else
            {
                // 清除遗留的安装档案
                Disk.File.DeletePattern("\\DiskC\\", "package_*.zip");

                // 不是从 USB安装(即从 local端安裝) 或是USB安裝但备份档的档名为 package.zip
                if (szPackagePath.IndexOf("_SB_") < 0)
                {
                    // Paths without "_SB_" are moved without CRC or space check. Older
                    // package_*.zip files were just deleted, so only this package remains on
                    // DiskC.
                    Disk.File.CheckAndMove(szPackagePath, ("\\DiskC\\" + szPackageName));
                }
                else
                {
                    // Paths containing "_SB_" are copied, leaving the source in place, and only
                    // after the CRC matches and DiskC has room.
                    string szCrc = "";
                    if (Disk.File.CheckCRC(szPackagePath
                        , ref szCrc) == false)
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Common::CRCFail"));
                        return;
                    }

                    if (Disk.CheckSpace("\\DiskC\\", szPackagePath) == false)
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Common::LeakMemory"));
                        return;
                    }
                    if (!DiskUI.m_FileCopyBox.CopyTo(szPackagePath, ("\\DiskC\\" + szPackageName), true, true))
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::CopyFail"));
                        return;
                    }
                }

                // 修改 CeInit.ini的 InstallPackage=为解压后档名
                ModifyCEInit("\\DiskC\\" + szPackageName);
            }
        }

        /// <summary>
        /// Modify message inside CeInit.ini, if using LX version, modify autorun.link
        /// parameter.
        /// </summary>
        /// <param name="InstallFileName"></param>
        /// <returns></returns>
        private bool ModifyCEInit(string InstallFileName)
        {
            // Stays false only when the LX branch throws or CeInit.ini replacement fails.
            bool isSuccess = false;

            //非LX Windows
            if (Tools.WinOS.Ver >= 6) //Windows7
            {
                // Any major version of 6 or above takes this path; the LX check is only reached
                // below 6.
                isSuccess = CEInit.ReplaceInstallPackage(InstallFileName);
            }
            else if (Platform.isLX == true)
            {
                string []szSplit;

                //取得InstallPackage=
                try
                {
                    // The shortcut must hold one space-separated line. An empty file makes
                    // ReadLine return null, and the resulting exception is caught, giving false.
                    using (System.IO.StreamReader stmTmp = new System.IO.StreamReader(@"\DiskC\WinCE\StartUp\Cncmon.lnk", System.Text.Encoding.UTF8))
                    {
                        szSplit = stmTmp.ReadLine().Split(' ');

                        // Fields from the third on are joined back into szSplit[2], so trailing
                        // arguments with spaces survive. At least three fields are required.
                        for (int i = 3; i < szSplit.Length; i++)
                        {
                            szSplit[2] = szSplit[2] + " " + szSplit[i];
                        }
                    }

                    using (System.IO.StreamWriter stmTmp = new System.IO.StreamWriter(@"\DiskC\WinCE\StartUp\Cncmon.lnk", false, System.Text.Encoding.UTF8))
                    {
                        // The second field is replaced by the quoted install file. E.g. "A B C D"
                        // becomes A "\DiskC\package_1a2b.zip" C D.
                        stmTmp.Write(szSplit[0] + " \"" + InstallFileName + "\" " + szSplit[2]);
                    }
                    isSuccess = true;
                }
                catch
                {

                }
            }
            else
            {
                int nCountSetting;

                //1. 取得设定 
                SYMERIX.OpenInstaller.AutoRunSetting Task = new SYMERIX.OpenInstaller.AutoRunSetting();

                //2. 取得设定数量 
                nCountSetting = Task.Count;

                // Requires at least one autorun entry. The last entry's FileName is kept and
                // passed on as an argument after the package path.
                SYMERIX.OpenInstaller.RunSetting Setting = Task.Get(nCountSetting - 1);

                String InstallPackageName = Setting.FileName;

                Task.Delete(nCountSetting - 1);

                //3-2. 新增执行内容
                Setting = new SYMERIX.OpenInstaller.RunSetting();

                Setting.FileName = @"\DiskC\Shared\dotnet\OpenInstaller.exe";

                // E.g. "\DiskC\package_1a2b.zip" (in quotes) followed by the previous entry's
                // FileName.
                Setting.CommandLine = "\"" + InstallFileName + "\" " + InstallPackageName;

                Task.Add(Setting);

                isSuccess = true;
            }
            return isSuccess;
        }

        /// <summary>
        /// Inside serial servo case, also backup serial param so update it.
        /// </summary>
        /// <returns></returns>
        private bool RestoreSerialParam(ref string szMessage)
        {
            // The target folder must exist before extracting into it.
            Disk.Dir.CheckAndCreate(Paths.Dir.UserTmp);
            string residFile = Paths.Dir.UserTmp + "\\DriverParameter";
            string pxFilter = @"\DriverParameter";
            Tools.ZipFunc.EStatus status;
            // Only the \DriverParameter directory is extracted, into UserTmp, which yields
            // residFile.
            status = Tools.ZipFunc.UnzipOneDirectory(m_szPackagePath, pxFilter, Paths.Dir.UserTmp);
            switch (status)
            {
                case Tools.ZipFunc.EStatus.SUCCESS:
                    break;
                case Tools.ZipFunc.EStatus.EOF: //没有档案, 不做拷贝
                    return true;
                case Tools.ZipFunc.EStatus.OPEN_FAIL:
                case Tools.ZipFunc.EStatus.PARSE_FAIL:
                case Tools.ZipFunc.EStatus.FAIL_UNZIP:
                case Tools.ZipFunc.EStatus.FAIL_FILE_UNZIP:
                case Tools.ZipFunc.EStatus.FAIL_OPEN_FILE:
                case Tools.ZipFunc.EStatus.FAIL_WRITE_FILE:
                default:
                    // Every other status, including values not listed, counts as failure.
                    szMessage = "Unzip serial param file failed!";
                    return false;
            }
            // The restore result and its message are passed straight back to DoRestoreFile.
            return SerialParamRestore.RestoreSerialParam(residFile, ref szMessage);
        }

        /// <summary>
        /// Parameter passed to the transfer stopped callback.
        /// </summary>
        private struct TStoppedPara
        {
            public OcApiTCP.TModifyMethods Method;
            public string SuccessMessage;
            public string FailMessage;
        }
    }
}
