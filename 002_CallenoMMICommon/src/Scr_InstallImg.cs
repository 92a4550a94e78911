/*
 * Installs a new system image from a screen action. DoInstallImage checks that the machine is idle
 * and that both disks have backup space, lets the user pick an image file, asks for confirmation
 * and then calls Install_Image. Install_Image validates the image and packs the registry and the
 * shared Windows files into an installer package. It then points the autorun entry at that package
 * through ModifyAutoRun, upgrades the image and finally shows the reboot window. The package and
 * the autorun entry that names it are in place before the image upgrade runs.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;

namespace Calleno.MMICommon
{
    /// <summary>
    /// 藍圖檔安裝畫面
    /// </summary>
    public class Scr_InstallImg : ScreenBase
    {
        private const int nTimeOut = 3000;
        /// <summary>
        /// Signature of a function that writes registry keys into the given XmlDocument and returns
        /// the element to append under the root. PackCncPackage passes Tools.CE.RegKey.DumpCNC.
        /// </summary>
        public delegate XmlElement DumpRegistryKeys(XmlDocument TargetXML);
        private OCBrowser m_ocbDiagTable = null;

        //===============================================================
        /// <summary>
        /// 建構子
        /// </summary>
        public Scr_InstallImg()
        {
            CreateScreen();
            InitFenuActionDic();
        }

        #region UIMethods
        /// <summary>
        /// 畫面初始化
        /// </summary>
        public override void On_Init()
        {
            // Returns early once the screen is loaded, so the browser is built only once.
            if (isLoaded)
                return;
            //----------------------------------------------//
            m_ocbDiagTable = new OCBrowser();
            //Normal setting
            m_ocbDiagTable.HStretch = Tools.ReLayout.HStretch;
            m_ocbDiagTable.VStretch = Tools.ReLayout.VStretch;
            m_ocbDiagTable.Location = new Point(0, 0);
            m_ocbDiagTable.Size = new Size(this.Width, this.Height);
            m_ocbDiagTable.RefreshEnabled = false;
            m_ocbDiagTable.Text = "ocBrowser1";

            //----------------------------------------------//
        }


        /// <summary>
        /// 顯示進入
        /// </summary>
        public override void On_Show()
        {
        }

        /// <summary>
        /// 離開隱藏
        /// </summary>
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            if (ActivePanel != null)
            {
                DoHide(ActivePanel);
                ActivePanel = null;
            }
            // Uses the browser created in On_Init, so On_Init has to run before the screen is
            // hidden.
            m_ocbDiagTable.RefreshEnabled = false;
        }

        /// <summary>
        /// 初始化功能選單
        /// </summary>
        public void InitFenuActionDic()
        {
            // Registers the install handler under the action name "DoInstallImage".
            AddAction("DoInstallImage", new DoActionHandler(DoInstallImage));
        }
        /// <summary>
        /// 建立所有Button畫面
        /// </summary>
        private void CreateScreen()
        {
        }
        #endregion
        //======================================================

        #region Action Functions Of Fenu
        /// <summary>
        /// 進行安裝藍圖的動作
        /// </summary>
        private void DoInstallImage(Object sender, EventArgs e)
        {
            // Each failed check here returns before the disk flags at the end are created.
            if (Machine.Status.isBusy)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Msg_CycleStarting"),
                    ResMap.Lookup("MMI::Setup::Frm_PSetup"));
                return;
            }

            if (!BackupRestore.AB.DiskC_CheckBackupSpace())
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoBackUp::StorageNotEnoughDiskC"));
                return;
            }
            if (!BackupRestore.AB.DiskA_CheckBackupSpace())
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoBackUp::StorageNotEnoughDiskA"));
                return;
            }

            var result = FileDialogBox.ShowInstall
            (
                ResMap.Lookup("MMI::Install::MsgTitle"),
                MMIApi.GetParamExternalDevice(), Tools.NK.Filter
            );
            // The install runs only on OK in the file dialog and OK in the serious-upgrade
            // warning. Cancelling either one still falls through to the flag creation below.
            if (result == DialogResult.OK)
            {
                if (ShowMessageBox.Show(
                    ResMap.Lookup("MMI::Setup::ImgUpgrade::Serious"),
                    ResMap.Lookup("MMI::Setup::Frm_PSetup"),
                    Frm_MMIMessageBox.InputButton.OKCancel) == DialogResult.OK)
                {
                    Install_Image(FileDialogBox.SelectedDirPath, FileDialogBox.SelectedFileName);
                }
            }

            // The flags are created whenever the busy and space checks pass, whether or not an
            // install ran or succeeded.
            BackupRestore.AB.DiskC_CreateFlag();
            BackupRestore.AB.DiskA_CreateFlag();
            BackupRestore.AB.OCRes_CreateFlag();
            this.Focus();
        }

        /// <summary>
        /// 執行安裝指定檔案
        /// </summary>
        private void Install_Image(string szDir, string szFile)            //前,後
        {
            string szImageFilePath = szDir + @"\" + szFile;
            string szMessageTitle = ResMap.Lookup("MMI::Install::MsgTitle");
            //==================================================
            //TCP Send
            if (OcApiTCP.IsTCPMode())
            {
                // In TCP mode no image is installed: the message is shown and the method returns
                // before any check or backup.
                Frm_TCPFileSend frmSender = new Frm_TCPFileSend();
                frmSender.Stopped += Install_Stopped;
                List<TFileTransferParameter> PackParameters = new List<TFileTransferParameter>();
                ShowMessageBox.Show("Dipole not support Image update", szMessageTitle);
                return;
            }
            //==================================================
            //Check file
            if (!Tools.NK.IsSupportImage(szImageFilePath))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::FileError"), szMessageTitle);
                return;
            }
            //==================================================
            //Confirm
            string szMessage = ResMap.Lookup("MMI::Setup::InstallFileFound") + "\n"
                 + ResMap.Lookup("MMI::Setup::Image::DontRemoveDevice");
            DialogResult dialogResult = ShowMessageBox.Show(
                                szMessage, szMessageTitle,
                                Frm_MMIMessageBox.InputButton.YesNo);
            if (dialogResult != DialogResult.Yes)
                return;

            //==================================================
            //Backup
            string szConfigureFile = "";
            // Backs up the registry into a CRC-named package under \DiskC. szConfigureFile
            // receives that package path, which ModifyAutoRun then writes into the autorun entry.
            bool ret = PackCncPackage(@"\DiskC", "OpenCNC Registry", ref szConfigureFile);
            if (!ret)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Common::Registry") +
                                    ResMap.Lookup("MMI::Setup::LstBackFail"), szMessageTitle);
                return;
            }
            //==================================================
            //Autorun 
            if (!ModifyAutoRun(szConfigureFile))
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Software::Failed::AutorunSetup"),
                                    szMessageTitle);
                return;
            }
            //==================================================
            //Install
            string szErrorMessage = "";
            // On failure the package built above is deleted, but the autorun entry already changed
            // by ModifyAutoRun is left as it is.
            ret = Tools.NK.UpgradeImage(szImageFilePath, ref szErrorMessage);
            if (!ret)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::ImgUpgrade::UpgradeFail") +
                    "\nErrcode = " + szErrorMessage);
                Tools.Disk.File.CheckAndRemove(szConfigureFile);
                return;
            }
            //==================================================
            //Reboot
            File.Create(@"\DiskC\Reboot.img"); //拿來重開機
            Tools.Disk.WaitFileWriteBackDisk();
            DisableInstallBtn();
            Form f2 = new frmReboot();
            f2.Visible = true;
            f2.TopMost = true;
            f2.Show();
        }

        private void Install_Stopped(object sender, Frm_Progress<TFileTransferParameter>.StoppedArgs e)
        {
            // Only a transfer that ended with a status other than Completed shows the copy-failure
            // message.
            if (e.FinishStatus == Frm_Progress<TFileTransferParameter>.TFinish.Completed)
                return;
            ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::CopyFail"),
                ResMap.Lookup("MMI::Backup::MsgTitle"));
        }

        /// <summary>
        /// Points the startup entry at the new installer package, choosing one of three ways by
        /// platform, and returns whether the change was made.
        /// </summary>
        public bool ModifyAutoRun(string InstallFileName)
        {
            bool result = false;
            if (Tools.WinOS.Ver >= 6)
            {
                // On OS version 6 or later, the package replacement is left to Tools.CEInit.
                result = Tools.CEInit.ReplaceInstallPackage(InstallFileName);
            }
            else if (Platform.isLX)
            {
                try
                {
                    string[] strSettings;
                    using (StreamReader reader = new StreamReader(@"\DiskC\WinCE\StartUp\Cncmon.lnk",
                        Encoding.UTF8))
                    {
                        // Example: a first line "A B C D E" splits into five tokens. Tokens 3 and
                        // on are joined back onto token 2, giving "C D E", and the line written is
                        // A "package" C D E, so token 1 is replaced by the quoted package path.
                        strSettings = reader.ReadLine().Split(new char[] { ' ' });
                        //空格會被當成分隔符號，所以要重新加上
                        for (int i = 3; i < strSettings.Length; i++)
                        {
                            strSettings[2] = strSettings[2] + " " + strSettings[i];
                        }
                    }

                    using (StreamWriter writer = new StreamWriter(@"\DiskC\WinCE\StartUp\Cncmon.lnk",
                        false, Encoding.UTF8))
                    {
                        writer.Write(strSettings[0] + " \"" + InstallFileName + "\" " + strSettings[2]);
                    }

                    // Reached only when reading and writing both succeeded. A missing file, an
                    // empty file or a first line with fewer than three tokens throws and leaves
                    // result false.
                    result = true;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                int Count;
                // On other platforms the last autorun entry is replaced: its FileName is kept, the
                // entry is removed, and a new entry is added that runs OpenInstaller.exe with the
                // quoted package path followed by that old FileName.
                SYMERIX.OpenInstaller.AutoRunSetting SettingObj = new SYMERIX.OpenInstaller.AutoRunSetting();
                Count = SettingObj.Count;
                SYMERIX.OpenInstaller.RunSetting strSettings = SettingObj.Get(Count - 1);
                string strCommand = strSettings.FileName;
                SettingObj.Delete(Count - 1);
                strSettings = new SYMERIX.OpenInstaller.RunSetting();
                strSettings.FileName = @"\DiskC\Shared\dotnet\OpenInstaller.exe";
                strSettings.CommandLine = "\"" + InstallFileName + "\" " + strCommand;
                SettingObj.Add(strSettings);
                result = true;
            }
            return result;
        }

        /// <summary>
        /// 打包整包安裝檔
        /// </summary>
        private bool PackCncPackage(string szDirPath, string szName, ref string szPackageFile)
        {
            // Builds the installer configuration XML, zips it with the shared Windows files, names
            // the zip after its CRC and returns true with szPackageFile set. Any failure returns
            // false and leaves szPackageFile unchanged.
            List<string> PackingDir = new List<string>();
            List<string> DisplayDir = new List<string>();

            // The config's Directory entry maps the zip folder "Windows" to \Windows, which
            // matches the "Windows\" prefix given to each shared file below.
            PackingDir.Add("Windows");
            DisplayDir.Add(@"\Windows");
            PrepareConfigFile(szDirPath, szName, PackingDir, DisplayDir,
                new DumpRegistryKeys(Tools.CE.RegKey.DumpCNC));

            string szInstallFile = szDirPath + @"\OpenInstallerConfigurationFile.xml";
            // PrepareConfigFile saves this XML; if it is missing, no package is built.
            if (!File.Exists(szInstallFile))
            {
                return false;
            }
            //-------------------------------------
            List<string> FilePathList = new List<string>();
            List<string> FileFolderList = new List<string>();
            //安裝指示檔的放置位置，要放在Zip首層
            FilePathList.Add(szInstallFile);
            FileFolderList.Add("OpenInstallerConfigurationFile.xml");

            DirectoryInfo di;
            di = new DirectoryInfo(Paths.Res.RootDir + @"\Shared\Windows");
            foreach (var tempFile in di.GetFiles("*.*"))
            {
                FilePathList.Add(tempFile.FullName);
                FileFolderList.Add("Windows" + @"\" + tempFile.Name);
            }
            //-------------------------------------
            string szPackageInPathPackage = szDirPath + "\\package_xxx.zip";    //尚不知道正確名稱
            ZipBox zipTool = new ZipBox();
            zipTool.PutTitle(ResMap.Lookup("MMI::Setup::ImgUpgrade::ImageSettingsTilte"));
            zipTool.PutContext(ResMap.Lookup("MMI::Setup::ImgUpgrade::ImageSettings"));
            var result = zipTool.Compress(FilePathList.ToArray(), FileFolderList.ToArray(),
                szPackageInPathPackage, 5, "");
            // Compress reports failure through a non-empty returned string.
            if (result.Length != 0)
            {
                return false;
            }
            string szCrc = "";
            var ret = Tools.Disk.File.GetCRC(szPackageInPathPackage, ref szCrc);
            if (!ret)
            {
                return false;
            }

            // Example: a CRC string of 1A2B gives \DiskC\package_1A2B.zip. The XML and any earlier
            // package of that name are removed before the temporary zip is moved there.
            szPackageFile = szDirPath + "\\package_" + szCrc + ".zip";
            Tools.Disk.File.CheckAndRemove(szInstallFile);
            Tools.Disk.File.CheckAndRemove(szPackageFile);
            Tools.Disk.File.CheckAndMove(szPackageInPathPackage, szPackageFile);
            return true;
        }

        private void DisableInstallBtn()
        {
            // Disables the install, restore and import buttons so none of them can start while the
            // reboot window is up.
            CustomApi.Fbr_FunctionKey.Button["DisagnosticSysAdmin.InstallSoftware"].Enabled = false;
            CustomApi.Fbr_FunctionKey.Button["DisagnosticSysAdmin.InstallImage"].Enabled = false;
            CustomApi.Fbr_FunctionKey.Button["DisagnosticSysAdmin.RestoreSys"].Enabled = false;
            CustomApi.Fbr_FunctionKey.Button["SysFileManager.importSysFile"].Enabled = false;
            CustomApi.Fbr_FunctionKey.Button["DeviceManager.DeviceInstall"].Enabled = false;
        }

        /// <summary>
        /// Writes OpenInstallerConfigurationFile.xml into szDirPath. It holds an OpenInstaller
        /// root, an Install element named szName at version 0.0.0 with one recursive Directory
        /// entry per PackingDir item, and the element returned by ptrDumpFunc. DisplayDir must have
        /// at least as many items as PackingDir.
        /// </summary>
        private static void PrepareConfigFile(string szDirPath, string szName,
            List<string> PackingDir, List<string> DisplayDir, DumpRegistryKeys ptrDumpFunc)
        {
            XmlDocument xmldoc = new XmlDocument();
            XmlElement root = xmldoc.CreateElement("OpenInstaller");
            xmldoc.AppendChild(root);

            XmlNode InstallElem = xmldoc.CreateElement("Install");
            XmlAttribute nameElem = xmldoc.CreateAttribute("name");
            nameElem.Value = szName;
            XmlAttribute verElem = xmldoc.CreateAttribute("version");
            verElem.Value = "0.0.0";
            InstallElem.Attributes.Append(nameElem);
            InstallElem.Attributes.Append(verElem);

            //Directory列表
            for (int i = 0; i < PackingDir.Count; i++)
            {
                XmlNode DirElem = xmldoc.CreateElement("Directory");
                XmlAttribute SrcElem = xmldoc.CreateAttribute("source");
                SrcElem.Value = PackingDir[i];
                XmlAttribute DesElem = xmldoc.CreateAttribute("destination");
                DesElem.Value = DisplayDir[i];
                XmlAttribute RecursiveElem = xmldoc.CreateAttribute("recursive");
                RecursiveElem.Value = "True";
                InstallElem.AppendChild(DirElem);
                DirElem.Attributes.Append(SrcElem);
                DirElem.Attributes.Append(DesElem);
                DirElem.Attributes.Append(RecursiveElem);
                // Appending a node that is already a child moves it, so each Directory element
                // still appears once.
                InstallElem.AppendChild(DirElem);
            }

            root.AppendChild(InstallElem);

            //注冊表
            XmlNode regElem = ptrDumpFunc(xmldoc);
            root.AppendChild(regElem);

            string szInstallFile = szDirPath + @"\OpenInstallerConfigurationFile.xml";
            xmldoc.Save(szInstallFile);
        }
        #endregion
    }
    //======================================================
}
