/*
 * Provides the screen from which system files such as ladder, parameter, registry and alarm-text
 * files are picked and installed as one package. The constructor builds a hidden file-selection
 * panel and registers named actions, and On_Init adds a browser for tip pages and fills the
 * messages used after an Ethernet upload. The actions pick files (DoSysFileImport), list them by
 * group (DoQueryImportTips) and install them (DoImportSysFile). Installing zips the files with a
 * generated installer configuration, names the zip by its CRC, and either uploads it over TCP or
 * hands it to CEInit.ReplaceInstallPackage. The two auto-backup flags are set only while files are
 * grouped in GetSelectFiles, so whether an install checks disk space and creates backup flags
 * depends on a group query having run before it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC.Forms;
using Calleno.OpenCNC;
using System.Xml;

namespace Calleno.MMICommon
{
    public class Scr_SysFileMgr : ScreenBase
    {
        #region private members
        OCBrowser m_ocbSimpleTips;
        Scr_FileI_E m_scrFileI_E;
        /// <summary>
        /// GetSelectFiles sets this to true when it queries the PLC, Parameter, ParameterExt or
        /// MacroAlarm group over a non-empty checked list, whether or not any file matches, and
        /// only the constructor sets it back to false. When it is true, DoImportSysFile checks
        /// DiskC backup space and later creates the DiskC auto-backup flag.
        /// </summary>
        bool m_isNeedDiskC_AB;
        /// <summary>
        /// Follows the same rule for the Registry group and DiskA.
        /// </summary>
        bool m_isNeedDiskA_AB;
        #endregion
        public Scr_SysFileMgr()
        {
            m_isNeedDiskC_AB = false;
            m_isNeedDiskA_AB = false;
            // CreateScreen must run first, because the action table binds
            // m_scrFileI_E.SaveCheckedItem and so needs the panel to exist.
            CreateScreen();
            InitFenuActionDic();
        }

        #region public methods

        /// <summary>
        /// The body runs only while isLoaded is false. The tips browser starts with refresh off,
        /// and On_Show turns it on. The stopped-parameter messages filled here are the ones
        /// Upload_Stopped shows.
        /// </summary>
        public override void On_Init()
        {
            if (isLoaded == true)
                return;
            m_ocbSimpleTips = new OCBrowser();
            AddBrowserControlIntoScreen(m_ocbSimpleTips);
            m_ocbSimpleTips.HStretch = ReLayout.HStretch;
            m_ocbSimpleTips.VStretch = ReLayout.VStretch;
            m_ocbSimpleTips.Size = new Size(Width, Height);

            m_ocbSimpleTips.RefreshEnabled = false;
            m_stoppedParam.Method = (OcApiTCP.TModifyMethods.Ethernet);
            m_stoppedParam.SuccessMessage = ResMap.Lookup("MMI::SysFile::SysFileName") + ResMap.Lookup("MMI::SysFile::Import::RebootSuccess");
            m_stoppedParam.FailMessage = ResMap.Lookup("MMI::SysFile::SysFileName") + ResMap.Lookup("MMI::SysFile::Import::Fail");
        }

        public override void On_Show()
        {
            m_ocbSimpleTips.BringToFront();
            m_ocbSimpleTips.RefreshEnabled = true;
        }

        /// <summary>
        /// Hides the active panel and forgets it, so the next DoSysFileImport shows the file panel
        /// again.
        /// </summary>
        public override void On_Hide(object sender, ActionEventArgs e)
        {
            if (ActivePanel != null)
            {
                DoHide(ActivePanel);
                ActivePanel = null;
            }
            m_ocbSimpleTips.RefreshEnabled = false;
            m_ocbSimpleTips.SendToBack();
        }

        /// <summary>
        /// Forwards the action to the active panel; when no panel is active, the action is dropped.
        /// </summary>
        public override void ProcessAction(object sender, ActionEventArgs e)
        {
            if (ActivePanel != null)
                ActivePanel.ProcessAction(sender, e);
        }

        #endregion
        #region override

        /// <summary>
        /// The null checks cover resizes that arrive before the children exist, since the browser
        /// is created only in On_Init.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            if (m_ocbSimpleTips != null)
            {
                m_ocbSimpleTips.Location = new Point(0, 0);
                m_ocbSimpleTips.Size = new Size(Width, Height);
            }
            if (m_scrFileI_E != null)
            {
               m_scrFileI_E.Location = new Point(0, 0);
               m_scrFileI_E.Size = new Size(Width, Height);
            }
               base.OnResize(e);
        }
        #endregion
        #region private methods
      
        /// <summary>
        /// The import panel stays hidden behind the screen until DoSysFileImport shows it, and its
        /// browser actions are passed on through RaiseBrowserAction.
        /// </summary>
        private void CreateScreen()
        {
            m_scrFileI_E = new Scr_FileI_E();
            m_scrFileI_E.DoBrowserAction += new DoBrowserActionEventHandler(RaiseBrowserAction);
            m_scrFileI_E.SendToBack();
            m_scrFileI_E.Visible = false;
            m_scrFileI_E.Text = "m_FileI_E";
            Controls.Add(m_scrFileI_E);
        }

        private void InitFenuActionDic()
        {
            AddAction("DoShowSysFileTips", new DoActionHandler(DoShowSysFileTips));
            AddAction("DoSysFileImport", new DoActionHandler(DoSysFileImport));
            AddAction("DoFileI_E_Exit", new DoActionHandler(m_scrFileI_E.SaveCheckedItem));
            AddAction("DoQueryImportTips", new DoActionHandler(DoQueryImportTips));
            AddAction("DoImportSysFile", new DoActionHandler(DoImportSysFile));

        }

        /// <summary>
        /// Switches to this screen and shows the static tips page in the browser.
        /// </summary>
        private void DoShowSysFileTips(object sender, ActionEventArgs e)
        {
            RaiseSwitchScreen();
            m_ocbSimpleTips.LoadPage(Paths.Res.RePath(@"\Common\AppData\SysFileTips.xml"), true);
            m_ocbSimpleTips.BringToFront();
        }

        /// <summary>
        /// Hides whichever panel was active, makes the import panel active, shows it, and passes
        /// the same action on to it.
        /// </summary>
        private void DoSysFileImport(object sender, ActionEventArgs e)
        {
            RaiseSwitchScreen();
            if (ActivePanel != m_scrFileI_E)
            {
                if (ActivePanel != null)
                    setScreenHide(ActivePanel);
                ActivePanel = m_scrFileI_E;
            }
            if (ActivePanel != null)
            {
                setScreenShow(ActivePanel);
                ActivePanel.ProcessAction(sender, e);
            }
        }

        /// <summary>
        /// Lists the checked files by group on the import tips page. With nothing checked, it shows
        /// a message and links the function-key bar back to "SysFileImport" instead. Each
        /// GetSelectFiles call here re-reads the checked items and may set the auto-backup flags
        /// that DoImportSysFile uses later.
        /// </summary>
        private void DoQueryImportTips(object sender, ActionEventArgs e)
        {
            string szTmp = "";
            szTmp += GetSelectFiles("FULL");
            if (szTmp.Length == 0)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::SysFile::Import::EmptyItem") );
                CustomApi.Fbr_FunctionKey.LinkTo("SysFileImport");
                return;
            }

            RaiseSwitchScreen();
            m_ocbSimpleTips.LoadPage(Paths.Res.RePath(@"\Common\AppData\SysFileImportTips.xml"), true);
            m_ocbSimpleTips.ComponentProperty["Lab_FirstRow.Caption"] = GetSelectFiles("PLC");
            m_ocbSimpleTips.ComponentProperty["Lab_SecondRow.Caption"] = GetSelectFiles("Parameter");
            m_ocbSimpleTips.ComponentProperty["Lab_ThirdRow.Caption"] = GetSelectFiles("Registry");
            m_ocbSimpleTips.ComponentProperty["Lab_FourthRow.Caption"] = GetSelectFiles("ParameterExt");
            m_ocbSimpleTips.ComponentProperty["Lab_FifthRow.Caption"] = GetSelectFiles("MacroAlarm");
            m_ocbSimpleTips.ComponentProperty["Lab_SixthRow.Caption"] = GetSelectFiles("SPLCA");
            m_ocbSimpleTips.ComponentProperty["Lab_EighthRow.Caption"] = GetSelectFiles("ECam");
            m_ocbSimpleTips.ComponentProperty["Lab_NinthRow.Caption"] = GetSelectFiles("Rot");
            // The seventh row holds the source folder rather than a file group.
            m_ocbSimpleTips.ComponentProperty["Lab_SeventhRow.Caption"] = ResMap.Lookup("MMI::SysFile::Import::FilePath")+"\n" + m_scrFileI_E.DirPath;
            m_ocbSimpleTips.BringToFront();
        }

        /// <summary>
        /// Installs the checked files. The checks run in this order, and each one stops the import
        /// with a message: auto-backup running, nothing selected, machine busy, then DiskA and
        /// DiskC backup space when the matching flag is set.
        /// </summary>
        private void DoImportSysFile(object sender, EventArgs e)
        {
            //get selected files
            string szTmp = "";
            szTmp += GetSelectFiles("FULL");

            //check state
            if (BackupRestore.AB.IsRunning)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoBackUp::AutoBackUpIsRunning"));
                return;
            }
            // Split always returns at least one element, so an empty selection is caught by the
            // length test.
            string[] arySelectFiles = szTmp.Split('\n');
            //if no selecting 
            if (szTmp.Length == 0 || arySelectFiles == null || arySelectFiles.Length == 0)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::SysFile::SysFileName") + ResMap.Lookup("MMI::SysFile::Import::EmptyItem"));
                return;
            }

            // check machine in busy?
            if (Machine.Status.isBusy)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Msg_CycleStarting"), ResMap.Lookup("MMI::Setup::Frm_PSetup"));
                return;
            }
            //checkDiskA-space
            if (m_isNeedDiskA_AB && BackupRestore.AB.DiskA_CheckBackupSpace() == false)
            {
                ShowMessageBox.Show("Auto-Backup Warning : DiskA " + ResMap.Lookup("MMI::Common::LeakMemory"));
                return;
            }
            // check diskc space
            if (m_isNeedDiskC_AB && BackupRestore.AB.DiskC_CheckBackupSpace() == false)
            {
                ShowMessageBox.Show("Auto-Backup Warning : DiskC " + ResMap.Lookup("MMI::Common::LeakMemory"));
                return;
            }

            // create Src-pathList and pkg-pathList
            List<string> SrcPath = new List<string>();
            List<string> pkgPath = new List<string>();
            // The two lists stay index-aligned: each source path in the panel's folder is paired
            // with its destination inside the package, and a name that GetCncFileFullPath does not
            // know gets an empty destination.
            for (int i = 0; i < arySelectFiles.Length; i++)
            {
                SrcPath.Add(m_scrFileI_E.DirPath + "\\" + arySelectFiles[i]);
                pkgPath.Add(GetCncFileFullPath(arySelectFiles[i]));
            }

            //Package file to install
            string szPackageName = "";
            // PackageFilesToInstall writes the zip into UserTmp, so that folder must exist first;
            // szPackageName receives the full path of the CRC-named zip.
            Tools.Disk.Dir.CheckAndCreate(Paths.Dir.UserTmp);
            if (PackageFilesToInstall(SrcPath, pkgPath, Paths.Dir.UserTmp, ref szPackageName) == false)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::SysFile::SysFileName") + ResMap.Lookup("MMI::SysFile::Import::Fail"));
                return;
            }

            // if ethernet mode
            if (OcApiTCP.IsTCPMode())
            {
                // In Ethernet mode the package is sent by UploadInstallFile, whose Stopped handler
                // runs the install, and the local zip is then removed.
                UploadInstallFile(szPackageName);
                Tools.Disk.File.CheckAndRemove(szPackageName);
                return;
            }

            // move the file to target
            string szTargetName = @"\DiskC\" + Tools.Disk.File.NameAndExt(szPackageName);
            // Otherwise the package is moved to \DiskC\ under its own name and handed to
            // CEInit.ReplaceInstallPackage. The temp folder is then removed and
            // WaitFileWriteBackDisk runs before the reboot message.
            Tools.Disk.File.CheckAndMove(szPackageName, szTargetName);

            // replace install package
            CEInit.ReplaceInstallPackage(szTargetName);

            // clear temp
            Tools.Disk.Dir.CheckAndRemove(Paths.Dir.UserTmp);
            Tools.Disk.WaitFileWriteBackDisk();

            // rebboting...
            ShowMessageBox.Show(ResMap.Lookup("MMI::SysFile::SysFileName") + ResMap.Lookup("MMI::SysFile::Import::RebootSuccess"));
            // Backup flags are created only for the disks that an earlier group query marked;
            // after that, the four install and import buttons are disabled.
            if (m_isNeedDiskC_AB)
                BackupRestore.AB.DiskC_CreateFlag();
            if (m_isNeedDiskA_AB)
                BackupRestore.AB.DiskA_CreateFlag();
            CustomApi.Fbr_FunctionKey.Button["DisagnosticSysAdmin.InstallSoftware"].Enabled = false;
            CustomApi.Fbr_FunctionKey.Button["DisagnosticSysAdmin.InstallImage"].Enabled = false;
            CustomApi.Fbr_FunctionKey.Button["DisagnosticSysAdmin.RestoreSys"].Enabled = false;
            CustomApi.Fbr_FunctionKey.Button["SysFileManager.importSysFile"].Enabled = false;
            
        }

        /// <summary>
        /// Collects the checked names belonging to one group, one per line, with the final
        /// separator trimmed; "FULL" takes every checked name. SaveCheckedItem runs first, so
        /// CheckedList matches the panel's current ticks. With cnc.lad and AlarmPLC_CHT.txt
        /// checked, "PLC" returns "cnc.lad\nAlarmPLC_CHT.txt" and "Registry" returns "".
        /// </summary>
        private string GetSelectFiles(string szGoroupName)
        {
            string szFilesList = "";
            m_scrFileI_E.SaveCheckedItem(this, new EventArgs());
            for (int i = 0; i < m_scrFileI_E.CheckedList.Count; i++)
            {
                string szTmp = m_scrFileI_E.CheckedList[i];
                switch (szGoroupName)
                {
                    case "PLC":
                        if (Tools.Str.Equ(szTmp, "cnc.lad") || szTmp.ToLower().IndexOf("alarmplc") > -1)
                            szFilesList += szTmp + "\n";
                        // The flag is set for every checked item visited, whether it matched or
                        // not.
                        m_isNeedDiskC_AB = true;
                        break;
                    case "Registry":
                        if (Tools.Str.Equ(szTmp, "registry.dat") || Tools.Str.Equ(szTmp, "scantable.dat"))
                            szFilesList += szTmp + "\n" ;
                        m_isNeedDiskA_AB = true;
                        break;
                    case "Parameter":
                        if (Tools.Str.Equ(szTmp, "param.dat"))
                            szFilesList += szTmp + "\n";
                        m_isNeedDiskC_AB = true;
                        break;
                    case "ParameterExt":
                        if (szTmp.ToLower().IndexOf("paramext") > -1)
                            szFilesList += szTmp + "\n" ;
                        m_isNeedDiskC_AB = true;
                        break;
                    case "MacroAlarm":
                        if (szTmp.ToLower().IndexOf("alarmmacro") > -1)
                            szFilesList += szTmp + "\n";
                        m_isNeedDiskC_AB = true;
                        break;
                    case "SPLCA":
                        // Serial PLC parameter files are summarised: a header line is added before
                        // the first match, then each file contributes the text between its first
                        // lower-case "m" and its four-character extension, followed by ", ". For
                        // "SerialPLCParam3.dat" the "m" is at index 13, so Substring(14, 19 - 13 -
                        // 1 - 4) yields "3", and after the final trim the group ends in "3,".
                        if (szTmp.ToLower().StartsWith("serialplcparam"))
                        {
                            if (szFilesList.Length == 0)
                                szFilesList += @"SerialPLCParam{0}.dat" + "\n";
                            int iPos = szTmp.IndexOf("m");
                            string szShow = szTmp.Substring(iPos + 1, szTmp.Length - iPos - 1 - 4);
                            szFilesList += szShow + ", ";
                        }
                        break;
                    case "ECam":
                        if (szTmp.ToLower().IndexOf("ecam") > -1)
                            szFilesList += szTmp + "\n";
                        break;
                    case "Rot":
                        if (szTmp.ToLower().IndexOf("rotparam") > -1)
                            szFilesList += szTmp + "\n" ;
                        break;
                    case "FULL":
                        szFilesList += szTmp + "\n";
                        break;
                    default:
                        break;
                }
            }
            if (szFilesList.Length > 0)
                szFilesList = szFilesList.Remove(szFilesList.Length - 1, 1);
            return szFilesList;
        }

        /// <summary>
        /// Maps a file name, ignoring case, to its path inside the package, built from a configured
        /// directory with its first character dropped followed by the file name. For example,
        /// "Param.dat" becomes Paths.CncDir.Param without its first character plus "\param.dat".
        /// Unknown names return an empty string.
        /// </summary>
        private string GetCncFileFullPath(string szFileName)
        {
            string szLowName = szFileName.ToLower();
            switch (szLowName)
            {
                case "cnc.lad":
                    return Paths.CncDir.Ladder.Substring(1) + @"\cnc.lad";
                case "param.dat":
                    return Paths.CncDir.Param.Substring(1) + @"\param.dat";
                case "paramext.pxt":
                    return Paths.CncDir.SysRes.Substring(1) + @"\paramext.pxt";
                case "registry.dat":
                    return Paths.CncDir.User.Substring(1) + @"\Registry.dat";
                case "scantable.dat":
                    return Paths.CncDir.User.Substring(1) + @"\ScanTable.dat";
                case "ecam.xml":
                    return Paths.CncDir.Param.Substring(1) + @"\ECAM.xml";
                case "rotparam.dat":
                    return Paths.CncDir.Param.Substring(1) + @"\RotParam.dat";
                default:
                    if (szLowName.StartsWith("serialplcparam"))
                    {
                        return Paths.CncDir.Param.Substring(1) + @"\SerialPLC\Param\" + szFileName;
                    }
                    break;
            }
            // Language-specific text files carry a three-letter code after their last underscore.
            // In "alarmplc_cht.txt" the last "_" is at index 8, so "cht" selects the String
            // subfolder of the CHT resource folder. A code other than com, cht or chs gives an
            // empty path, and fewer than three characters after the underscore makes Substring
            // throw.
            if (szLowName.StartsWith("alarmplc_") || szLowName.StartsWith("alarmmacro_") || szLowName.StartsWith("paramext_")
                || szLowName.StartsWith("paramext_rbit_"))
            {
                int nPos = szLowName.LastIndexOf('_');
                string szLanguage = szLowName.Substring(nPos + 1, 3);
                switch (szLanguage)
                {
                    case "com":
                        return Paths.Res.Maker.Common.Substring(1) + "\\" + "String" + "\\" + szFileName;
                    case "cht":
                        return Paths.Res.Maker.CHT.Substring(1) + "\\" + "String" + "\\" + szFileName;
                    case "chs":
                        return Paths.Res.Maker.CHS.Substring(1) + "\\" + "String" + "\\" + szFileName;
                    default:
                        break;
                }
            }
            return "";
        }

        /// <summary>
        /// Writes the installer configuration. An OpenInstaller root holds one Install element with
        /// a Directory element per disk name, whose source is the name, whose destination is the
        /// name with a leading backslash, and whose recursive attribute is True; an empty
        /// WindowsRegistry element follows.
        /// </summary>
        private void ProcessInstallConfigFile(string szConfigFile)
        {
            //create config file
            string[] szDiskArray = {"DiskC", // Directory Name Should not Change and 
                                       "DiskC2",//  should be the same as Calleno.MMICommon.CEInit.cs
                                       "DiskA"};
            XmlDocument xmldoc = new XmlDocument();
            XmlElement xmlelElement = xmldoc.CreateElement("OpenInstaller");
            xmldoc.AppendChild(xmlelElement);

            //Create the Child node "Install" and add attribute to the node.
            XmlNode xmlnodInstall = xmldoc.CreateElement("Install");
            XmlAttribute xmlatributeInstName = xmldoc.CreateAttribute("name");
            xmlatributeInstName.Value = "OpenCNC Application";
            XmlAttribute xmlatributeInstVersion = xmldoc.CreateAttribute("version");
            xmlatributeInstVersion.Value = "0.0.0";
            xmlnodInstall.Attributes.Append(xmlatributeInstName);
            xmlnodInstall.Attributes.Append(xmlatributeInstVersion);

            //Create the Child node "Directory" and add attribute to the node.
            for (int i = 0; i < szDiskArray.Length; i++)
            {
                XmlNode xmlnodDirectory = xmldoc.CreateElement("Directory");
                XmlAttribute xmlatributeDirSource = xmldoc.CreateAttribute("source");
                xmlatributeDirSource.Value = szDiskArray[i];

                XmlAttribute xmlatributeDirDest = xmldoc.CreateAttribute("destination");
                xmlatributeDirDest.Value = @"\" + szDiskArray[i]; 

                XmlAttribute xmlatributeOverwrite = xmldoc.CreateAttribute("recursive");
                xmlatributeOverwrite.Value = "True"; 

                xmlnodInstall.AppendChild(xmlnodDirectory);
                xmlnodDirectory.Attributes.Append(xmlatributeDirSource);
                xmlnodDirectory.Attributes.Append(xmlatributeDirDest);
                xmlnodDirectory.Attributes.Append(xmlatributeOverwrite);
                // Appending a node that is already a child moves it rather than copying it, so
                // each disk still yields exactly one Directory element.
                xmlnodInstall.AppendChild(xmlnodDirectory);
            }
            xmlelElement.AppendChild(xmlnodInstall);

            // create WindowsRegistry
            XmlNode xmlRegistry = xmldoc.CreateElement("WindowsRegistry");
            xmlelElement.AppendChild(xmlRegistry);
            //save config file
            xmldoc.Save(szConfigFile);
            return;
        }

        /// <summary>
        /// Builds the install zip in szDstFolder and returns its path through
        /// szPackageFileNamePath. The generated configuration file is appended to both caller
        /// lists, so each grows by one entry. Compress reports failure as a non-empty message,
        /// which is shown, and a CRC failure also returns false. The zip is written as package_.zip
        /// and then renamed with the lower-cased CRC, so a CRC text of "1A2B3C4D" gives
        /// package_1a2b3c4d.zip.
        /// </summary>
        private bool PackageFilesToInstall(List<string> szSrcFiles, 
            List<string> szPackageFiles, string szDstFolder, ref string szPackageFileNamePath)
        {
            // create config file
            string szCfgFile = Paths.Dir.User + "\\OpenInstallerConfigurationFile.xml";
            ProcessInstallConfigFile(szCfgFile);
            // add config file to zip
            szSrcFiles.Add(szCfgFile);
            szPackageFiles.Add("OpenInstallerConfigurationFile.xml");
            string[] SrcPaths = szSrcFiles.ToArray();
            string[] pkgPaths = szPackageFiles.ToArray();
            ZipBox zip = new ZipBox();
            zip.PutTitle(ResMap.Lookup("MMI::Restore::MsgTitle"));
            zip.PutContext(ResMap.Lookup("MMI::Setup::CNCData"));
            string result = zip.Compress(SrcPaths, pkgPaths, szDstFolder + "\\package_.zip", 5, "");
            if (result.Length != 0)
            {
                ShowMessageBox.Show(result);
                return false;
            }
            string szValue="";
            bool ok = Tools.Disk.File.GetCRC(szDstFolder + "\\package_.zip", ref szValue);
            if (ok == false)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Common::CalCRCFail"));
                return false;
            }
            szPackageFileNamePath = szDstFolder + "\\package_" + szValue.ToLower() + ".zip";
            Tools.Disk.File.CheckAndMove( szDstFolder + "\\package_.zip", szPackageFileNamePath);
            return true;
        }

        #region FileUpload

        /// <summary>
        /// Queues the package as a single transfer named "Software." plus its file name, for
        /// example "Software.package_1a2b3c4d.zip", and starts the progress form; the install
        /// itself happens in Upload_Stopped.
        /// </summary>
        private void UploadInstallFile(string szPackageName)
        {
            List<TFileTransferParameter> list = new List<TFileTransferParameter>();
            TFileTransferParameter file = default(TFileTransferParameter);
            file.LocalFileName = szPackageName;
            file.DestFileName = "Software." + Tools.Disk.File.NameAndExt(szPackageName);
            list.Add(file);
            // File send
            Frm_TCPFileSend frm = new Frm_TCPFileSend();
            frm.Stopped += new EventHandler<Frm_Progress<TFileTransferParameter>.StoppedArgs>(Upload_Stopped);
            frm.StoppedParameter = m_stoppedParam ;
            frm.Text = ResMap.Lookup( "MMI::Setup::Frm_PSetup");
            frm.Start(list);
        }

        /// <summary>
        /// Filled in On_Init with the Ethernet method and the success and fail texts, then passed
        /// to the transfer form and read by Upload_Stopped.
        /// </summary>
        Frm_Progress<TFileTransferParameter>.TStoppedPara m_stoppedParam = default(Frm_Progress<TFileTransferParameter>.TStoppedPara);

        /// <summary>
        /// Runs when the transfer form stops, and an unfinished transfer shows the fail message.
        /// OcApiTCP.Install is called whatever the finish status, and its result picks the final
        /// message: NotSupport gets a prefix, and any other code apart from Success is reported as
        /// failure.
        /// </summary>
        private void Upload_Stopped(object sender, Frm_Progress<TFileTransferParameter>.StoppedArgs e)
        {
            if (e.FinishStatus != Frm_Progress<TFileTransferParameter>.TFinish.Completed)
                ShowMessageBox.Show(m_stoppedParam.FailMessage);

            OcApiTCP.TModifyError error = OcApiTCP.Install(OcApiTCP.TModifyMethods.Ethernet);
            string msg = "";
            switch (error)
            {
                case OcApiTCP.TModifyError.Success:
                    Tools.Disk.WaitFileWriteBackDisk();
                    msg = m_stoppedParam.SuccessMessage ;
                    break;
                case OcApiTCP.TModifyError.Fail:
                    msg = m_stoppedParam.FailMessage;
                    break;
                case OcApiTCP.TModifyError.NotSupport:
                    msg = "NotSupport : " + m_stoppedParam.FailMessage;
                    break;
                default:
                    msg = m_stoppedParam.FailMessage;
                    break;
            }
            ShowMessageBox.Show(msg);
        }
        #endregion
        #endregion
    }
}
