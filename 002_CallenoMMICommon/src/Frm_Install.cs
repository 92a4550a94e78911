using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using Calleno.OpenCNC;
using System.Drawing;
using TModifyError = Calleno.OpenCNC.OcApiTCP.TModifyError;
using TModifyMethods = Calleno.OpenCNC.OcApiTCP.TModifyMethods;
using SYMERIX.OpenInstaller;
using Calleno.MMICommon.Tools;
using System.IO;
using Calleno.MMICommon.Install_Backup;

namespace Calleno.MMICommon
{
    /// <summary>
    /// A plain class, not a Form. Its public entry points each run one whole user action, and its
    /// private helpers communicate through the instance fields below. A transfer's outcome
    /// therefore stays in those fields until another transfer overwrites it.
    /// </summary>
    public class Frm_Install
    {
        #region Private Member Variables

        #region Path
        /// <summary>
        /// Local staging root used in TCP mode. Backups and restores work in its \Tmp subfolder,
        /// which the callers delete when they finish. Several methods also spell out the same
        /// \DiskC\ServerTmp\Tmp path as a literal.
        /// </summary>
        private const string m_szServerTmp = @"\DiskC\ServerTmp";
        /// <summary>
        /// OcApiTCP.GetBackupList writes the server's backup list into this file.
        /// BackupStoppedCallback reads it as "[Section]" header lines, each followed by one remote
        /// path per line, and then deletes it.
        /// </summary>
        private string m_szBackupList = Paths.Res.RootDir + "\\Shared\\dotnet\\BackupList.txt";
        #endregion

        #region OcApiTCP
        private const int nTimeOut = 3000;

        /// <summary>
        /// Builds the registry element that PrepareConfigFile appends under the OpenInstaller root.
        /// FillEmptyRegistry returns an empty WindowsRegistry element, while PackCncPackage passes
        /// CE.RegKey.DumpCNC.
        /// </summary>
        public delegate XmlElement DumpRegistryKeys(XmlDocument TargetXML);
        #endregion

        #region Thread
        public static bool bStopRetry;
        /// <summary>
        /// Static, so they are shared by all instances. WaitingMsg creates the box on
        /// m_WaitMsgThread. Install_Stopped waits until the box's handle exists, calls
        /// OcApiTCP.Install, then closes the box with CloseSafe and clears the thread field.
        /// </summary>
        private static Frm_MMIMessageBox m_tWaitingMsg;
        private static System.Threading.Thread m_WaitMsgThread;
        #endregion

        /// <summary>
        /// Set by BackupStoppedCallback when the list has no files to fetch, and by
        /// Download_Stopped (success text on completion, empty on failure). RemoteSysDataBackup
        /// reads it after the download to decide how to report and zip.
        /// </summary>
        private string m_szReturnMessage = "";
        /// <summary>
        /// Written by Install_Stopped and SoftForceInstall_Stopped. The methods that start a send
        /// clear it before Start and read it right after Start returns, so a non-empty value there
        /// counts as that transfer's failure text.
        /// </summary>
        private string m_szReturnErrMsg = "";
        /// <summary>
        /// Disk name prefixed to the restored registry target path. It defaults to the current user
        /// disk and is replaced by the first line of Registry\Disk.txt while a local parameter or
        /// Sri restore runs. Only PackageRegistryForInstall calls made after that read see the
        /// saved disk.
        /// </summary>
        private string m_szTargetUserDisk = Paths.Dir.UserDisk;

        /// <summary>
        /// Handle filled by OcApiTCP.GetBackupList. BackupListResultCallback ends the download on
        /// it when it is non-zero, inside BackupListMutex, so the callback cannot read it before
        /// GetBackupList has returned and assigned it.
        /// </summary>
        private IntPtr               FilePointer = IntPtr.Zero;
        /// <summary>
        /// Direction used by BackupInstallAction: Backup copies controller data out to the chosen
        /// place, and Install brings data from ExternalPath (or a staging folder) into the
        /// controller.
        /// </summary>
        private enum EAction
        {
            Backup  = 0,
            Install = 1
        };
        #endregion

        #region Definition

        /// <summary>
        /// Set as StoppedParameter on a transfer window and handed back to the Stopped handlers as
        /// e.CallBackParameter. Method tells OcApiTCP.Install which kind of data to apply.
        /// FailMessage becomes m_szReturnErrMsg when the install does not succeed.
        /// </summary>
        private struct TStoppedPara {
            public TModifyMethods Method;
            public string SuccessMessage;
            public string FailMessage;
        }
        #endregion

        #region Install

        /// <summary>
        /// Arranges for InstallFileName to be handled at the next start, by one of three routes.
        /// When WinOS.Ver is 6 or more, CEInit.ReplaceInstallPackage is used. When Platform.isLX is
        /// set, the Cncmon.lnk startup shortcut is rewritten. Otherwise the last AutoRun entry is
        /// replaced by OpenInstaller.exe. Returns false only if ReplaceInstallPackage does, or if
        /// the shortcut rewrite throws.
        /// </summary>
        public bool ModifyAutoRun(string InstallFileName)
        {
            bool bResult = false;
            if (WinOS.Ver >= 6)
            {
                bResult = CEInit.ReplaceInstallPackage(InstallFileName);
            }
            else if (Platform.isLX)
            {
                try
                {
                    string[] szTmp;
                    using (StreamReader SR = new StreamReader(@"\DiskC\WinCE\StartUp\Cncmon.lnk", System.Text.Encoding.UTF8))
                    {
                        // The shortcut's single line is split on spaces. Token 0 is kept, token 1
                        // is dropped because the new quoted package path replaces it, and tokens 3
                        // onward are joined back into token 2 so later arguments keep their
                        // spaces. Example: "a b c d" gives token 2 = "c d", and the line is
                        // written as a "pkg" c d.
                        szTmp = SR.ReadLine().Split(new char[] { ' ' });
                        for (int j = 3; j < szTmp.Length; j++)
                            szTmp[2] += " " + szTmp[j];
                    }
                    // The file is overwritten with the rebuilt single line in UTF-8. A line with
                    // fewer than three tokens, or an empty file, throws at the indexing or at
                    // ReadLine; the empty catch then leaves bResult false.
                    using (StreamWriter SW = new StreamWriter(@"\DiskC\WinCE\StartUp\Cncmon.lnk", false, System.Text.Encoding.UTF8))
                    {
                        SW.Write(szTmp[0] + " \"" + InstallFileName + "\" " + szTmp[2]);
                    }
                    bResult = true;
                }
                catch { }
            }
            else
            {
                AutoRunSetting AutoRun = new SYMERIX.OpenInstaller.AutoRunSetting();
                int szTmp;
                RunSetting oAutoRunSeting;
                string szTmp2;

                // The last AutoRun entry is read, its FileName kept, and the entry deleted. It is
                // then re-added as an entry that runs OpenInstaller.exe with the quoted package
                // path followed by that saved program name on the command line.
                szTmp = AutoRun.Count;
                oAutoRunSeting = AutoRun.Get(szTmp - 1);
                szTmp2 = oAutoRunSeting.FileName;
                AutoRun.Delete(szTmp - 1);
                oAutoRunSeting = new RunSetting();
                oAutoRunSeting.FileName = @"\DiskC\Shared\dotnet\OpenInstaller.exe";
                oAutoRunSeting.CommandLine = "\"" + InstallFileName + "\" " + szTmp2;
                AutoRun.Add(oAutoRunSeting);
                bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// Dispatches one system-manager command string, and every branch first refuses while
        /// Machine.Status.isBusy. The install branches return the file dialog's result (OK when
        /// busy). DoBackSys returns OK or Abort; DoInstallSys returns Abort when a precheck fails
        /// and None after an attempt. Unknown strings return None.
        /// </summary>
        public DialogResult ProcessSysManagerAction(string ActionType)
        {
            bool bReset = false;
            string szMsg = "";
            DialogResult result = DialogResult.None;
            bool[] bSelectList = null;
            string szTmp;
            string szTmp2;
            string szTmp3;
            string szDesFolder;
            ZipBox UnZip;
            switch(ActionType)
            {
                case "DoInstallImage":
                    if (Machine.Status.isBusy)
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Msg_CycleStarting"), ResMap.Lookup("MMI::Setup::Frm_PSetup")); 
                        return DialogResult.OK;
                    }
                    // The dialog is limited to Tools.NK.Filter. Install_Image runs only after OK
                    // and a second OK/Cancel confirmation; the returned value is still the
                    // dialog's result even when the confirmation is cancelled.
                    result = FileDialogBox.ShowInstall(ResMap.Lookup("MMI::Install::MsgTitle"), MMIApi.GetParamExternalDevice(), Tools.NK.Filter);
                    if (result == DialogResult.OK)
                    {
                        if (ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::ImgUpgrade::Serious"), ResMap.Lookup("MMI::Setup::Frm_PSetup"), Frm_MMIMessageBox.InputButton.OKCancel) == DialogResult.OK)
                            Install_Image(FileDialogBox.SelectedDirPath, FileDialogBox.SelectedFileName);
                    }
                    return result;

                case "DoInstallSoftware":
                    if (Machine.Status.isBusy)
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Msg_CycleStarting"), ResMap.Lookup("MMI::Setup::Frm_PSetup"));
                        return DialogResult.OK;
                    }
                    // The package the dialog already read (SelectPkg) is passed along;
                    // Install_Software builds a new one if its path differs from the chosen file.
                    result = FileDialogBox.ShowInstall(ResMap.Lookup("MMI::Install::MsgTitle"), MMIApi.GetParamExternalDevice());
                    if (result == DialogResult.OK)
                        Install_Software(FileDialogBox.SelectedDirPath, FileDialogBox.SelectedFileName, FileDialogBox.SelectPkg);
                    return result;

                case "DoBackSys":
                    if (Machine.Status.isBusy)
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Backup::CNCStateCheck"), ResMap.Lookup("MMI::Setup::Frm_PSetup"));
                        return DialogResult.Abort;
                    }
                    // Per-item checkbox array from the selection screen, indexed by
                    // Scr_SelectItem.SelectItem values. Null aborts with the LstBackFail message
                    // before anything is copied.
                    bSelectList = Scr_SelectItem.GetSelectItemList();
                    if (bSelectList == null)
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::LstBackFail"), ResMap.Lookup("MMI::Backup::MsgTitle"));
                        return DialogResult.Abort;
                    }

                    // The target folder is the one already chosen in FileDialogBox. The result
                    // text comes back in szMsg and is shown; the boolean result is not used here.
                    BackupInstallAction(EAction.Backup, "SysData", FileDialogBox.SelectedDirPath, ref bReset, ref szMsg, null, true, false);

                    if(szMsg.Length != 0)
                        ShowMessageBox.Show(szMsg, ResMap.Lookup("MMI::Backup::MsgTitle"));

                    // LocalSysDataBackup writes FileComment into the zip comment, so clearing it
                    // here keeps one backup's comment from being reused by the next.
                    FileDialogBox.FileComment = "";
                    return DialogResult.OK;

                case "DoInstallSys":
                    if (Machine.Status.isBusy)
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Install::CNCStateCheck"), ResMap.Lookup("MMI::Setup::Frm_PSetup"));
                        return DialogResult.Abort;
                    }

                    // Staging root: \DiskC\ServerTmp in TCP mode, the user directory otherwise.
                    // Its Tmp subfolder is removed first so that files left by an earlier restore
                    // cannot enter this package.
                    szTmp = "";
                    if (OcApiTCP.IsTCPMode())
                    {
                        szTmp = m_szServerTmp;
                    }
                    else
                    {
                        szTmp = Paths.Dir.User;
                    }

                    Disk.Dir.CheckAndRemove(szTmp + "\\Tmp");

                    // Anything under 1000, in whatever unit Disk.GetFreeSpace returns, aborts
                    // before extraction.
                    if (Disk.GetFreeSpace(szTmp) < 1000)
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Common::LeakMemory"), ResMap.Lookup("MMI::Restore::MsgTitle"));
                        return DialogResult.Abort;
                    }

                    szTmp2 = FileDialogBox.SelectedFileName;
                    szTmp3 = FileDialogBox.SelectedDirPath;

                    szDesFolder = szTmp3 + "\\" + szTmp2;
                    // The archive's CRC is verified before anything is extracted; a mismatch
                    // aborts with CRCFail.
                    if (!Disk.File.CheckCRC(szDesFolder))
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Common::CRCFail"), ResMap.Lookup("MMI::Restore::MsgTitle"), Frm_MMIMessageBox.InputButton.OK);
                        return DialogResult.Abort;
                    }

                    // When SB.Type is SB_Install, the whole restore goes through SB.LocalInstall
                    // and the selection list is not consulted.
                    if (SB.Type == SB.SBType.SB_Install)
                    {
                        SB.LocalInstall(szTmp3, szTmp2, ref szMsg);
                    }
                    else
                    {
                        bSelectList = Scr_SelectItem.GetSelectItemList();
                        if (bSelectList == null)
                        {
                            ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::LstBackFail"), ResMap.Lookup("MMI::Restore::MsgTitle"));
                            return DialogResult.Abort;
                        }

                        UnZip = new ZipBox();
                        UnZip.PutTitle(ResMap.Lookup("MMI::Restore::MsgTitle"));
                        UnZip.PutContext(ResMap.Lookup("MMI::Setup::ReadInstallInfo"));
                        // Only the directories listed by GetRestoreItemDirList are extracted into
                        // <root>\Tmp. A non-empty return string is an error and stops the restore.
                        szMsg = UnZip.Uncompress(szDesFolder, szTmp + "\\Tmp", Scr_SelectItem.GetRestoreItemDirList());
                        if (szMsg.Length != 0)
                        {
                            ShowMessageBox.Show(szMsg, ResMap.Lookup("MMI::Restore::MsgTitle"));
                            return DialogResult.Abort;
                        }

                        // ExternalPath is the archive's folder and is only checked for existence.
                        // The remote or local install routine reads the extracted files from the
                        // staging folders.
                        BackupInstallAction(EAction.Install, "SysData", szTmp3, ref bReset, ref szMsg, null, true, false);
                    }

                    if (szMsg.Length != 0)
                        ShowMessageBox.Show(szMsg, ResMap.Lookup("MMI::Restore::MsgTitle"));
                    // Returns None after every attempt; success or failure is shown to the user
                    // only through the message box.
                    return DialogResult.None;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Installs individually picked system files found in SrcPath. GetPackageSysFiles maps each
        /// recognised name to its target. PrepareCncInstallPackage writes the config XML to the
        /// user directory, zips everything into a package on \DiskC and points autorun at it. The
        /// files take effect at the next start.
        /// </summary>
        public void PackageFilesToInstall(string[] ScrFiles, string SrcPath)
        {
            if (Machine.Status.isBusy)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Msg_CycleStarting"), ResMap.Lookup("MMI::Setup::Frm_PSetup"));
                return;
            }

            string szMsg = "";
            bool bReset = false;
            List<string> PackageFiles = new List<string>();
            List<string> DisplayFiles = new List<string>();

            GetPackageSysFiles(ScrFiles, SrcPath, ref PackageFiles, ref DisplayFiles);

            PrepareCncInstallPackage(Paths.Dir.User, ref szMsg, ref bReset, ref PackageFiles, ref DisplayFiles);
            // PrepareSoftwareInstallPackage deletes the config XML only after a successful
            // compress, so it is removed here again whatever the outcome.
            Disk.File.CheckAndRemove(Paths.Dir.User + "\\OpenInstallerConfigurationFile.xml");

            if (szMsg.Length != 0)
            {
                ShowMessageBox.Show(szMsg);
                return;
            }

            // Success text plus WaitReBoot, which disables the install and restore buttons; no
            // restart is triggered here.
            ShowMessageBox.Show(ResMap.Lookup("MMI::SysFile::SysFileName") + ResMap.Lookup("MMI::SysFile::Import::RebootSuccess"));

            WaitReBoot();
        }

        /// <summary>
        /// On success the helper's detailed message is replaced by a short import-success text; on
        /// failure the message BackupInstallAction left in szMsg is shown.
        /// </summary>
        public void InstallMacroFromPath(string[] szScrFiles, string SrcPath)
        {
            if (Machine.Status.isBusy)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Msg_CycleStarting"), ResMap.Lookup("MMI::Setup::Frm_PSetup"));
                return;
            }

            string szMsg = "";
            bool bReset = false;

            if (BackupInstallAction(EAction.Install, "Macro", SrcPath, ref bReset, ref szMsg, szScrFiles, false, false))
            {
                szMsg = ResMap.Lookup("MMI::SysFile::MacroName") + ResMap.Lookup("MMI::SysFile::Import::Success");
            }

            ShowMessageBox.Show(szMsg);
        }

        /// <summary>
        /// Local mode copies the named macro files into DesPath\Macro. The message shown is either
        /// the export-success text or whatever BackupInstallAction set.
        /// </summary>
        public void ExportMacroTo(string[] ScrFiles, string DesPath)
        {
            string szMsg = "";
            bool bReset = false;

            if (BackupInstallAction(EAction.Backup, "Macro", DesPath, ref bReset, ref szMsg, ScrFiles, false, false))
            {
                szMsg = ResMap.Lookup("MMI::SysFile::MacroName") + ResMap.Lookup("MMI::SysFile::Export::Success");
            }

            ShowMessageBox.Show(szMsg);
        }

        /// <summary>
        /// Lists cnc.lad plus one AlarmPLC_&lt;suffix&gt;.xml per folder under
        /// Paths.Res.Maker.Root, with the folder "common" given the suffix COM. Only files that
        /// exist are listed. Example: folder ENG gives ENG\String\AlarmPLC_ENG.xml, and folder
        /// common gives common\String\AlarmPLC_COM.xml.
        /// </summary>
        public static List<string> GetBackupPLCFiles()
        {
            List<string> FileList = new List<string>();

            //ladder最終版
            CheckAndAddToList(Paths.Dir.Ladder + "\\cnc.lad", ref FileList);

            DirectoryInfo DI = new DirectoryInfo(Paths.Res.Maker.Root);
            foreach (DirectoryInfo DirInfo in DI.GetDirectories())
            {
                string szFolderName = DirInfo.Name;
                if (Str.Equ(szFolderName, "common"))
                    szFolderName = "COM";
                CheckAndAddToList(DirInfo.FullName + "\\String\\AlarmPLC_" + szFolderName + ".xml", ref FileList);
            }

            return FileList;
        }

        /// <summary>
        /// Same folder walk as GetBackupPLCFiles, collecting AlarmMacro_&lt;suffix&gt;.xml files
        /// only (common maps to COM); missing files are skipped.
        /// </summary>
        public static List<string> GetBackupMacroAlarmFiles()
        {
            List<string> FileList = new List<string>();

            DirectoryInfo DI = new DirectoryInfo(Paths.Res.Maker.Root);
            foreach (DirectoryInfo DirInfo in DI.GetDirectories())
            {
                string szFolderName = DirInfo.Name;
                if (Str.Equ(szFolderName, "common"))
                    szFolderName = "COM";
                CheckAndAddToList(DirInfo.FullName + "\\String\\AlarmMacro_" + szFolderName + ".xml", ref FileList);
            }

            return FileList;
        }

        /// <summary>
        /// Lists paramext.pxt plus ParamExt_&lt;suffix&gt;.xml and ParamExt_RBit_&lt;suffix&gt;.xml
        /// for each resource folder. It also creates UserTmp\ParameterExt, which is the copy target
        /// LocalSysDataBackup uses for these files without creating it itself.
        /// </summary>
        public static List<string> GetBackupParamExtFiles()
        {
            List<string> FileList = new List<string>();
            //paramext最終版備份
            CheckAndAddToList(Paths.Dir.SysRes + "\\paramext.pxt", ref FileList);

            //ParamExt 備份 
            Directory.CreateDirectory(Paths.Dir.UserTmp + "\\ParameterExt");
            DirectoryInfo DI = new DirectoryInfo(Paths.Res.Maker.Root);
            foreach (DirectoryInfo DirInfo in DI.GetDirectories())
            {
                string szFolderName = DirInfo.Name;
                if (Str.Equ(szFolderName, "common"))
                    szFolderName = "COM";
                CheckAndAddToList(DirInfo.FullName + "\\String\\ParamExt_" + szFolderName + ".xml", ref FileList);
                CheckAndAddToList(DirInfo.FullName + "\\String\\ParamExt_RBit_" + szFolderName + ".xml", ref FileList);
            }

            return FileList;
        }

        /// <summary>
        /// Returns DataLog0.dat and DataLog1.dat from the user directory when present, so the list
        /// holds zero, one or two paths.
        /// </summary>
        public static List<string> GetBackupDataLogFiles()
        {
            List<string> FileList = new List<string>();

            if (File.Exists(Paths.Dir.User + "\\DataLog0.dat"))
                CheckAndAddToList(Paths.Dir.User + "\\DataLog0.dat", ref FileList);

            if (File.Exists(Paths.Dir.User + "\\DataLog1.dat"))
                CheckAndAddToList(Paths.Dir.User + "\\DataLog1.dat", ref FileList);

            return FileList;
        }
        
        /// <summary>
        /// One SerialPLCParam&lt;i&gt;.dat per axis, for i from 1 to SerialPLCAxis.NumOfAxis,
        /// skipping missing files. Example: with 3 axes it checks SerialPLCParam1.dat through
        /// SerialPLCParam3.dat. Zero axes gives an empty list.
        /// </summary>
        public static List<string> GetBackupSerialPLCFiles()
        {
            List<string> FileList = new List<string>();

            for (int i = 1; i <= SerialPLCAxis.NumOfAxis; ++i)
            {
                string szFileName = "SerialPLCParam" + i.ToString() + ".dat";
                string szSingleFilePath = Paths.CncDir.Param + "\\SerialPLC\\Param\\" + szFileName;
                if(Disk.File.Exist(szSingleFilePath))
                    CheckAndAddToList(szSingleFilePath, ref FileList);
            }

            return FileList;
        }

        /// <summary>
        /// Writes a tab-separated text listing of every parameter in Cnc.Param.GetSchema(). The
        /// first line is headed System Version and takes element 8 of Cnc.DebugVar.Dump(71, 10).
        /// Then come a column line and one line per parameter with its number, current value and
        /// title. Returns false with szMsg on low space or any exception.
        /// </summary>
        public static bool DumpParamToTxtFileEx(string DumpPath, ref string szMsg)
        {
            int i;
            TParamSpec[] ParamTable = Cnc.Param.GetSchema();
            int[] debugVar = new int[10];
            string DisplayStr;

            try
            {
                MemoryStream ms = new MemoryStream();
                using (StreamWriter sw = new StreamWriter(ms))
                {
                    debugVar = Cnc.DebugVar.Dump(71, 10);
                    sw.WriteLine("System Version: " + debugVar[8].ToString());
                    sw.WriteLine("No" + "\t" + "Value" + "\t" + "\t" + "Title");
                    for (i = 0; i < ParamTable.Length; i++)
                    {
                        // The title is the resource "Param<No>", falling back to the schema's own
                        // Title when the lookup returns null. Example: parameter 12 is looked up
                        // as "Param12".
                        DisplayStr = ResMap.Lookup("Param" + ParamTable[i].No.ToString());
                        if (DisplayStr == null)
                        {
                            DisplayStr = ParamTable[i].Title;
                        }
                        sw.WriteLine(ParamTable[i].No.ToString() + "\t" + Cnc.Param[ParamTable[i].No].ToString() + "\t" + "\t" + DisplayStr);
                    }
                    // Free space is checked on the folder part of DumpPath, the text before the
                    // last backslash. The whole text is built in memory first so its exact length
                    // is known before the file is touched. A path with no backslash makes
                    // Substring throw, which the catch reports.
                    string szDump = DumpPath.Substring(0, DumpPath.LastIndexOf("\\"));
                    if (Convert.ToUInt64(ms.Length) > Disk.GetFreeSpace(szDump))
                    {
                        sw.Flush();
                        sw.Close();
                        ms.Close();
                        szMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                        return false;
                    }
                    sw.Flush();
                    // FileMode.OpenOrCreate does not truncate, so bytes beyond the new length
                    // would survive in an existing file. The callers shown write into freshly
                    // recreated Tmp folders.
                    FileStream fs = File.Open(DumpPath, FileMode.OpenOrCreate);
                    ms.WriteTo(fs);
                    fs.Close();
                    sw.Close();
                    sw.Close();
                    ms.Close();
                }
            }
            catch (Exception ex)
            {
                szMsg = ex.Message + " Param.txt" + ResMap.Lookup("MMI::Setup::LstCopyFail");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Path of the authorization data to back up, as given by AuthoManager.GetMakerBackupXml.
        /// LocalSysDataBackup treats an empty string as nothing to back up.
        /// </summary>
        public static string GetAuthoDataFile()
        {
           return  AuthoManager.GetMakerBackupXml();
        }

        /// <summary>
        /// Maps each recognised file name to a source path in SrcPath and a target path with its
        /// leading backslash removed, building two parallel ';'-joined strings that are then split
        /// into the lists. Unrecognised names are skipped. Because "".Split yields one empty
        /// string, each list gets one empty entry when no name matches.
        /// </summary>
        private void GetPackageSysFiles(string[] strFiles, string SrcPath, ref List<string> PackageFiles, ref List<string> DisplayFiles)
        {
            string szPackingDir = "";
            string szDisplayDir = "";
            string szTemp = "";
            string szBuf = "";

            for (int i = 0; i < strFiles.Length; ++i)
            {
                string szFileName = strFiles[i];
                string szLowerName = szFileName.ToLower();
                if (Str.Equ(szFileName, "cnc.lad"))
                {
                    szPackingDir += SrcPath + "\\cnc.lad;";
                    szBuf = Paths.Dir.Ladder + "\\cnc.lad;";
                    // Substring(1) drops the leading backslash, making the absolute target into an
                    // archive-relative name. Example: a ladder folder of \DiskC\X\Ladder gives
                    // DiskC\X\Ladder\cnc.lad, which the config's DiskC directory entry maps back
                    // to \DiskC.
                    szDisplayDir += szBuf.Substring(1);
                }

                else if (szLowerName.IndexOf("alarmplc") > -1)
                {
                    // The language part is the text between "alarmplc_" (9 characters) and the
                    // last dot. Indices come from the lowercased copy but are applied to the
                    // original, which has the same length. Example: AlarmPLC_ENG.xml gives ENG,
                    // and the target becomes OCRes\ENG\string\AlarmPLC_ENG.xml; "com" maps to the
                    // folder Common.
                    int StartIndex = szLowerName.IndexOf("alarmplc_") + 9;
                    szTemp = szFileName.Substring(StartIndex, szFileName.LastIndexOf(".") - StartIndex);
                    if (Str.Equ(szTemp, "com"))
                        szTemp = "Common";

                    szPackingDir += SrcPath + "\\" + szFileName + ";";
                    szBuf = Paths.Res.RootDir + "\\OCRes\\" + szTemp + "\\string\\" + szFileName + ";";
                    szDisplayDir += szBuf.Substring(1);
                }

                else if (Str.Equ(szFileName, "registry.dat"))
                {
                    szPackingDir += SrcPath + "\\Registry.dat;";
                    szBuf = Paths.Dir.User + "\\Registry.dat;";
                    szDisplayDir += szBuf.Substring(1);
                }

                else if (Str.Equ(szFileName, "param.dat"))
                {
                    szPackingDir += SrcPath + "\\param.dat;";
                    szBuf = Paths.Dir.Param + "\\param.dat;";
                    szDisplayDir += szBuf.Substring(1);
                }

                else if (Str.Equ(szFileName, "paramext.pxt"))
                {
                    szPackingDir += SrcPath + "\\paramext.pxt;";
                    szBuf = Paths.Dir.SysRes + "\\paramext.pxt;";
                    szDisplayDir += szBuf.Substring(1);
                }

                else if (szLowerName.IndexOf("paramext_rbit") > -1)
                {
                    // This test must come before the plain "paramext" one because every RBit name
                    // also contains "paramext". "paramext_rbit_" is 14 characters;
                    // ParamExt_RBit_COM.xml yields COM, which maps to the Common folder.
                    int StartIndex = szLowerName.IndexOf("paramext_rbit_") + 14;
                    szTemp = szFileName.Substring(StartIndex, szFileName.LastIndexOf(".") - StartIndex);
                    if (Str.Equ(szTemp, "com"))
                        szTemp = "Common";

                    szPackingDir += SrcPath + "\\" + szFileName + ";";
                    szBuf = Paths.Res.RootDir + "\\OCRes\\" + szTemp + "\\string\\" + szFileName + ";";
                    szDisplayDir += szBuf.Substring(1);
                }

                else if (szLowerName.IndexOf("paramext") > -1)
                {
                    // Reached only for names containing "paramext" that are not RBit files. Note
                    // that the exact name paramext.pxt is caught earlier by its own branch.
                    int StartIndex = szLowerName.IndexOf("paramext_") + 9;
                    szTemp = szFileName.Substring(StartIndex, szFileName.LastIndexOf(".") - StartIndex);
                    if (Str.Equ(szTemp, "com"))
                        szTemp = "Common";

                    szPackingDir += SrcPath + "\\" + szFileName + ";";
                    szBuf = Paths.Res.RootDir + "\\OCRes\\" + szTemp + "\\string\\" + szFileName + ";";
                    szDisplayDir += szBuf.Substring(1);
                }

                else if (szLowerName.IndexOf("alarmmacro") > -1)
                {
                    int StartIndex = szLowerName.IndexOf("alarmmacro_") + 11;
                    szTemp = szFileName.Substring(StartIndex, szFileName.LastIndexOf(".") - StartIndex);
                    if (Str.Equ(szTemp, "com"))
                        szTemp = "Common";

                    szPackingDir += SrcPath + "\\" + szFileName + ";";
                    szBuf = Paths.Res.RootDir + "\\OCRes\\" + szTemp + "\\string\\" + szFileName + ";";
                    szDisplayDir += szBuf.Substring(1);
                }

                else if (szLowerName.IndexOf("serialplcparam") > -1)
                {
                    szPackingDir += SrcPath + "\\" + szFileName + ";";
                    szBuf = Paths.Dir.Param + "\\SerialPLC\\Param\\" + szFileName + ";";
                    szDisplayDir += szBuf.Substring(1);
                }
                else if (Str.Equ(szFileName, "ECam.xml"))
                {
                    szPackingDir += SrcPath + "\\ECam.xml;";
                    szBuf = Paths.Dir.Param + "\\ECam.xml;";
                    szDisplayDir += szBuf.Substring(1);
                }
            }

            // The trailing ';' is removed so Split does not produce an extra empty entry at the
            // end.
            if (szPackingDir.Length > 0)
                szPackingDir = szPackingDir.Remove(szPackingDir.Length - 1, 1);

            if (szDisplayDir.Length > 0)
                szDisplayDir = szDisplayDir.Remove(szDisplayDir.Length - 1, 1);

            PackageFiles.AddRange(szPackingDir.Split(new char[] { ';' }));
            DisplayFiles.AddRange(szDisplayDir.Split(new char[] { ';' }));
        }

        #endregion

        #region PLC Alarm

        /// <summary>
        /// Returns the last backslash-separated segment of ResMap.LocaleDirectory. Example:
        /// \a\b\ENU gives ENU; a trailing backslash gives an empty string.
        /// </summary>
        private string GetLanguageDirName()
        {
            string szLEdir = ResMap.LocaleDirectory;
            string[] szLEdirs = szLEdir.Split("\\".ToCharArray());
            return szLEdirs[szLEdirs.Length - 1];
        }
        #endregion

        #region Waiting Message Box

        /// <summary>
        /// Runs on m_WaitMsgThread. Application.Run gives the box its own message loop on that
        /// thread, so it stays responsive while the calling thread waits in OcApiTCP.Install. The
        /// loop ends when the box is closed.
        /// </summary>
        private void WaitingMsg()
        {
            m_tWaitingMsg = new Frm_MMIMessageBox();
            m_tWaitingMsg.SetLayout(ResMap.Lookup("MMI::Setup::WaitUntilSuccess"), "", "");
            m_tWaitingMsg.Activate();
            System.Windows.Forms.Application.Run(m_tWaitingMsg);
        }
        #endregion

        #region Install Events Handler
        /// <summary>
        /// Stopped handler for send windows that install on the server. If the transfer did not
        /// complete, only CopyFail is recorded. Otherwise a waiting box is shown, OcApiTCP.Install
        /// is called with the Method from the callback parameter, and the result is mapped to
        /// m_szReturnErrMsg, with extra steps for a successful InstallSelf.
        /// </summary>
        private void Install_Stopped(object sender, Frm_Progress<TFileTransferParameter>.StoppedArgs e)
        {
            if (e.FinishStatus != Frm_Progress<TFileTransferParameter>.TFinish.Completed)
            {
                m_szReturnErrMsg = ResMap.Lookup("MMI::Setup::CopyFail");
                return;
            }

            #region If Install successfully, call function install files.
            // A new wait thread starts only when none exists. The 10 ms poll holds this thread
            // until the box exists and has a window handle, so the CloseSafe call below always has
            // a created window to close.
            if (m_WaitMsgThread == null)
            {
                m_tWaitingMsg = null;
                m_WaitMsgThread = new System.Threading.Thread(WaitingMsg);
                m_WaitMsgThread.Start();
                while (m_tWaitingMsg == null || !m_tWaitingMsg.IsHandleCreated)
                    System.Threading.Thread.Sleep(10);
            }
            TModifyError Result = OcApiTCP.Install(((TStoppedPara)e.CallBackParameter).Method);
            if (m_WaitMsgThread != null)
            {
                // Closes the box from this thread through CloseSafe. Clearing the thread field
                // lets the next install start a fresh waiting box.
                m_tWaitingMsg.CloseSafe();
                m_WaitMsgThread = null;
            }

            switch (Result)
            {
                case TModifyError.Success:
                    // Only a self-install needs follow-up. Autorun is pointed at \DiskC\ plus the
                    // file name picked in the dialog, and WaitReBoot runs if that succeeds. The
                    // after-reboot notice is shown either way, and m_szReturnErrMsg stays empty.
                    if (((TStoppedPara)e.CallBackParameter).Method == TModifyMethods.InstallSelf)
                    {
                        if (ModifyAutoRun("\\DiskC\\" + FileDialogBox.SelectedFileName))
                        {
                            WaitReBoot();
                        }
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Software::InstallAfterReboot"), ResMap.Lookup("MMI::Install::MsgTitle"));
                    }
                    break;

                case TModifyError.InstallErrorAndStopRetry:
                    m_szReturnErrMsg = ((TStoppedPara)e.CallBackParameter).FailMessage;
                    break;

                case TModifyError.NotSupport:
                    m_szReturnErrMsg = ResMap.Lookup("MMI::Setup::RemoteNotSupport");
                    break;

                // HadDone is reported with its own text for a self-install; other kinds report the
                // transfer's FailMessage.
                case TModifyError.HadDone:
                    if (((TStoppedPara)e.CallBackParameter).Method == TModifyMethods.InstallSelf)
                        m_szReturnErrMsg = ResMap.Lookup("MMI::Setup::Msg_HadDone");
                    else
                        m_szReturnErrMsg = ((TStoppedPara)e.CallBackParameter).FailMessage;
                    break;

                default:
                    m_szReturnErrMsg = ((TStoppedPara)e.CallBackParameter).FailMessage;
                    break;
            }
            #endregion
        }

        /// <summary>
        /// Same mapping as Install_Stopped but with no waiting box and no autorun change, and
        /// HadDone falls into the default case. It serves the software package that
        /// RemoteSysDataInstall sends, and a successful InstallSelf returns without touching
        /// m_szReturnErrMsg.
        /// </summary>
        private void SoftForceInstall_Stopped(object sender, Frm_Progress<TFileTransferParameter>.StoppedArgs e)
        {
            if (e.FinishStatus != Frm_Progress<TFileTransferParameter>.TFinish.Completed)
            {
                m_szReturnErrMsg = ResMap.Lookup("MMI::Setup::CopyFail");
                return;
            }

            #region If Install successfully, call function install files.

            TModifyError Result = OcApiTCP.Install(((TStoppedPara)e.CallBackParameter).Method);

            switch (Result)
            {
                case TModifyError.Success:
                    if (((TStoppedPara)e.CallBackParameter).Method == TModifyMethods.InstallSelf)
                        return;
                    break;

                case TModifyError.InstallErrorAndStopRetry:
                    m_szReturnErrMsg = ((TStoppedPara)e.CallBackParameter).FailMessage;
                    break;

                case TModifyError.NotSupport:
                    m_szReturnErrMsg = ResMap.Lookup("MMI::Setup::RemoteNotSupport");
                    break;

                default:
                    m_szReturnErrMsg = ((TStoppedPara)e.CallBackParameter).FailMessage;
                    break;
            }
            #endregion
        }
        #endregion

        #region Remote Backup Callback

        /// <summary>
        /// Created anew for each remote backup. It is held while GetBackupList runs, so
        /// BackupListResultCallback, if it fires during that call, waits until FilePointer has been
        /// assigned.
        /// </summary>
        private System.Threading.Mutex BackupListMutex;

        /// <summary>
        /// Set by BackupListResultCallback when ErrorNo is 0, polled by RemoteSysDataBackup, and
        /// cleared by BackupStoppedCallback before it parses the list.
        /// </summary>
        private bool bStartDownload;

        /// <summary>
        /// Keeping the delegate in a field keeps it reachable for as long as this object lives,
        /// while OcApiTCP may still call it.
        /// </summary>
        Calleno.OpenCNC.OcApiTCP.OCAPITCPFileDownloadStoppedEventHandler m_Stopped = null;
        #region Remote Backup/DMP

        /// <summary>
        /// Remote system backup. It normalises the zip name and recreates the staging Tmp folder,
        /// then walks the selected items. Items the server must supply become TModifyMethods bits
        /// in wKind; parameter text, resources and alarm texts are produced locally. It then asks
        /// the server for the file list, downloads it through BackupStoppedCallback, and zips Tmp
        /// with PackageFiles.
        /// </summary>
        private bool RemoteSysDataBackup(Frm_TCPFileDownload frmFileDownloadWindow, ref bool bReset, ref string szMsg)
        {
            BackupListMutex = new System.Threading.Mutex(false);
            // A name without a dot gets ".zip" appended; any other extension is rejected. Example:
            // bk becomes bk.zip, and bk.txt gives NotSupportFile. The change is written back to
            // FileDialogBox.SelectedFileName, which PackageFiles later reads.
            if (FileDialogBox.SelectedFileName.IndexOf(".") < 0)
            {
                FileDialogBox.SelectedFileName += ".zip";
            }
            else if (Disk.File.ExtNotEqu(FileDialogBox.SelectedFileName, ".zip"))
            {
                szMsg = ResMap.Lookup("MMI::Common::NotSupportFile");
                return false;
            }

            if (!Disk.Dir.CheckAndReCreate(@"\DiskC\ServerTmp\Tmp"))
            {
                szMsg = Paths.Dir.User + ResMap.Lookup("MMI::Common::LeakTempMemory");
                return false;
            }

            // If the folder is still missing after recreation, or the selection list is null, the
            // method returns true with no message and no work done.
            if (!System.IO.Directory.Exists(@"\DiskC\ServerTmp\Tmp"))
                return true;

            bool[] bSelectList = Scr_SelectItem.GetSelectItemList();
            if (bSelectList == null) return true;
            // Bitwise OR of TModifyMethods values for the items the server must send. Example: PLC
            // and Macro selected gives Ladder | Macro. PARAMETER both sets the Param bit and
            // writes Param.txt locally.
            uint wKind = 0;
            List<TFileTransferParameter> CopyFileInfo = new List<TFileTransferParameter>();

            for (int i = 0; i < bSelectList.Length; i++)
            {
                List<string> FileList = new List<string>();
                if (i == System.Convert.ToInt32(Scr_SelectItem.SelectItem.PLC))
                {
                    if (bSelectList[i] == true)
                    {
                        wKind |= System.Convert.ToUInt32(TModifyMethods.Ladder);
                    }
                }//PLC

                if (i == System.Convert.ToInt32(Scr_SelectItem.SelectItem.PARAMETER))
                {
                    if (bSelectList[i] == true)
                    {
                        wKind |= System.Convert.ToUInt32(TModifyMethods.Param);
                        string szTmpDir = @"\DiskC\ServerTmp\Tmp\Parameter";
                        Disk.Dir.CheckAndCreate(szTmpDir);
                        if (!DumpParamToTxtFileEx(szTmpDir + "\\Param.txt", ref szMsg))
                        {
                            ShowMessageBox.Show(szMsg, ResMap.Lookup("MMI::Setup::Frm_PSetup") + "--" + ResMap.Lookup("MMI::Setup::LstBackFail"));
                            szMsg = "";
                            return false;
                        }
                    }
                }

                if (i == System.Convert.ToInt32(Scr_SelectItem.SelectItem.PARAMETEREXT))
                {
                    if (bSelectList[i] == true)
                    {
                        wKind |= System.Convert.ToUInt32(TModifyMethods.ParamExt);
                    }
                }//ParameterExt

                if (i == System.Convert.ToInt32(Scr_SelectItem.SelectItem.MACRO))
                {
                    if (bSelectList[i] == true)
                    {
                        wKind |= System.Convert.ToUInt32(TModifyMethods.Macro);
                    }
                }//Macro
                if (i == System.Convert.ToInt32(Scr_SelectItem.SelectItem.REGISTRY))
                {
                    if (bSelectList[i] == true)
                    {
                        wKind |= System.Convert.ToUInt32(TModifyMethods.Registry);
                    }
                }//Registry
                // Resources and alarm texts add no bit; they are copied or dumped straight into
                // \DiskC\ServerTmp\Tmp, and any failure is shown and stops the backup.
                if (i == System.Convert.ToInt32(Scr_SelectItem.SelectItem.OCRES))
                    if (bSelectList[i] == true)
                    {
                        if (!LocalOCResBackup(@"\DiskC\ServerTmp", ref szMsg))
                        {
                            ShowMessageBox.Show(szMsg, ResMap.Lookup("MMI::Setup::Frm_PSetup") + "--" + ResMap.Lookup("MMI::Setup::LstBackFail"));
                            szMsg = "";
                            return false;
                        }
                    }
                if (i == System.Convert.ToInt32(Scr_SelectItem.SelectItem.HISTORYALARM))
                {
                    if (bSelectList[i] == true)
                    {
                        szMsg = DumpHistAlarmText(@"\DiskC\ServerTmp");
                        if (szMsg.Length != 0)
                        {
                            ShowMessageBox.Show(szMsg, ResMap.Lookup("MMI::Setup::Frm_PSetup") + "--" + ResMap.Lookup("MMI::Setup::LstBackFail"));
                            szMsg = "";
                            return false;
                        }
                        szMsg = DumpPeddingAlarmText(@"\DiskC\ServerTmp");
                        if (szMsg.Length != 0)
                        {
                            ShowMessageBox.Show(szMsg, ResMap.Lookup("MMI::Setup::Frm_PSetup") + "--" + ResMap.Lookup("MMI::Setup::LstBackFail"));
                            szMsg = "";
                            return false;
                        }
                    }
                }
                if (i == System.Convert.ToInt32(Scr_SelectItem.SelectItem.OPLOG))
                {
                    if (bSelectList[i] == true)
                    {
                        wKind |= System.Convert.ToUInt32(TModifyMethods.OPLog);
                    }
                }//OPLog

                if (i == System.Convert.ToInt32(Scr_SelectItem.SelectItem.DRIVERPARAM))
                {
                    if (bSelectList[i] == true)
                    {
                        wKind |= System.Convert.ToUInt32(TModifyMethods.DriverParam);
                    }
                }//Driver Parameter
            }
            // With wKind zero no list is requested and no archive is written; the caller then
            // deletes the staging folder.
            if (wKind != 0)
            {
                // The mutex is taken before GetBackupList so the result callback's WaitOne blocks
                // until FilePointer holds the returned handle.
                BackupListMutex.WaitOne();
                m_Stopped = new Calleno.OpenCNC.OcApiTCP.OCAPITCPFileDownloadStoppedEventHandler(BackupListResultCallback);
                OcApiTCP.GetBackupList(ref FilePointer, wKind, m_szBackupList, m_Stopped);
                BackupListMutex.ReleaseMutex();

                // Polls up to nine times at 500 ms, about 4.5 seconds, for the callback to report
                // a good list; otherwise the backup fails with fetchBackupListFail.
                for (int i = 1; bStartDownload == false && i < 10; i++)
                    System.Threading.Thread.Sleep(500);

                if (bStartDownload == true)
                {
                    BackupStoppedCallback(frmFileDownloadWindow);
                }
                else
                {
                    szMsg = ResMap.Lookup("MMI::Setup::LstBackFail") + ResMap.Lookup("MMI::Setup::fetchBackupListFail");
                    return false;
                }

                // A non-empty m_szReturnMessage leads to zipping Tmp into the chosen file. Its
                // success text becomes szMsg unless PackageFiles reports an error, which is shown
                // instead.
                if (m_szReturnMessage.Length != 0)
                {
                    string szDestFolder = "";
                    szDestFolder = @"\DiskC\ServerTmp\Tmp";
                    PackageFiles(ref szMsg, szDestFolder, FileDialogBox.SelectedFileName);

                    if (szMsg.Length != 0)
                    {
                        ShowMessageBox.Show(szMsg);
                    }
                    else
                        szMsg = m_szReturnMessage;

                    Disk.Dir.CheckAndRemove(@"\DiskC\ServerTmp\Tmp");
                }
                else
                {
                    if (szMsg.Length == 0)
                    {
                        string szDestFolder = "";
                        szDestFolder = @"\DiskC\ServerTmp\Tmp";
                        PackageFiles(ref szMsg, szDestFolder, FileDialogBox.SelectedFileName);
                        if (szMsg.Length == 0)
                            szMsg = ResMap.Lookup("MMI::Backup::MsgTitle") + ResMap.Lookup("MMI::Setup::BackupSuccess");
                        Disk.Dir.CheckAndRemove(@"\DiskC\ServerTmp\Tmp");
                    }
                    Disk.Dir.CheckAndRemove(@"\DiskC\ServerTmp\Tmp");
                }
            }
            return true;
        }

        /// <summary>
        /// Called by OcApiTCP when the list download ends. Under the mutex it ends the download on
        /// FilePointer, then either sets bStartDownload or shows CopyFail.
        /// </summary>
        private void BackupListResultCallback(System.IntPtr Sender, System.UInt16 ErrorNo)
        {
            BackupListMutex.WaitOne();
            if (FilePointer != IntPtr.Zero)
            {
                OcApiTCP.FileDownload.FileDownloadEnd(FilePointer);
            }
            BackupListMutex.ReleaseMutex();


            if (ErrorNo == 0)
            {
                bStartDownload = true;
            }
            else
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::CopyFail"), ResMap.Lookup("MMI::Backup::MsgTitle"));
            }

        }

        /// <summary>
        /// Parses the backup list into download items. "[Name]" lines set the current section, and
        /// other non-empty lines are remote paths. Each path's LocalFileName is placed under a
        /// section folder in \DiskC\ServerTmp\Tmp, keeping the part after a known marker. It then
        /// deletes the list and starts the download window, or reports success directly when there
        /// is nothing to fetch.
        /// </summary>
        private void BackupStoppedCallback(Frm_TCPFileDownload frmFileDownloadWindow)
        {
            bStartDownload = false;

            List<TFileTransferParameter> CopyFileInfo = new List<TFileTransferParameter>();

            FileStream fs = File.Open(m_szBackupList, FileMode.Open);

            using (StreamReader SR = new StreamReader(fs))
            {
                string szLine;
                string szSegment = "";
                while (!SR.EndOfStream)
                {
                    TFileTransferParameter item;
                    item = new TFileTransferParameter();

                    szLine = SR.ReadLine().Trim();
                    if (szLine.Length > 0)
                    {
                        if (szLine.IndexOf("[") > -1 && szLine.IndexOf("]") > -1)
                        {
                            // Takes the text between the first '[' and the first ']'. Example:
                            // "[Parameter]" gives Parameter, which selects the case below for the
                            // following lines.
                            szSegment = szLine.Substring(szLine.IndexOf("[") + 1, szLine.IndexOf("]") - szLine.IndexOf("[") - 1);
                        }
                        else
                        {
                            string szDestFolder = "";
                            string szMsg = "";
                            item.DestFileName = szLine;

                            switch (szSegment)
                            {
                                case "PLC":
                                        szDestFolder = @"\DiskC\ServerTmp\Tmp\Ladder";
                                    // "Ladder\" and "String\" are both 7 characters, and +6 keeps
                                    // the backslash. Example: X\Ladder\cnc.lad gives
                                    // \DiskC\ServerTmp\Tmp\Ladder\cnc.lad. PLC alarm strings from
                                    // String\ also land in the Ladder folder, where
                                    // PackageLadderForInstall looks for them.
                                    if (szLine.LastIndexOf(@"Ladder\") > -1)
                                        item.LocalFileName = szDestFolder + szLine.Substring(szLine.LastIndexOf(@"Ladder\") + 6);
                                    if (szLine.LastIndexOf(@"String\") > -1)
                                        item.LocalFileName = szDestFolder + szLine.Substring(szLine.LastIndexOf(@"String\") + 6);
                                    break;

                                case "Parameter":

                                    // Same rule of keeping the backslash: "Data\" is 5 characters
                                    // (+4) and "Res\" is 4 (+3). Both land in Tmp\Parameter, next
                                    // to the locally dumped Param.txt.
                                    if (szLine.LastIndexOf(@"Data\") > -1)
                                    {
                                        szDestFolder = @"\DiskC\ServerTmp\Tmp\Parameter";
                                        item.LocalFileName = szDestFolder + szLine.Substring(szLine.LastIndexOf(@"Data\") + 4);
                                    }
                                    if (szLine.LastIndexOf(@"Res\") > -1)
                                    {
                                        szDestFolder = @"\DiskC\ServerTmp\Tmp\Parameter";
                                        item.LocalFileName = szDestFolder + szLine.Substring(szLine.LastIndexOf(@"Res\") + 3);
                                    }
                                    break;

                                case "ParameterExt":
                                    // ParamExt最終檔必定在OCRes内
                                    szDestFolder = @"\DiskC\ServerTmp\Tmp\ParameterExt";
                                    // Only the file name is kept, from the last backslash on, so
                                    // every ParamExt file lands flat in Tmp\ParameterExt.
                                    item.LocalFileName = szDestFolder + szLine.Substring(szLine.LastIndexOf(@"\"));
                                    break;

                                case "Macro":
                                    // macro最終檔必定在OCRes内
                                    if (szLine.LastIndexOf(@"Macro\") > -1)
                                    {
                                        szDestFolder = @"\DiskC\ServerTmp\Tmp\Macro";
                                        // "Macro\" is 6 characters (+5). Paths under String\ go to
                                        // AlarmMacro instead; a path holding both markers ends in
                                        // AlarmMacro because that test runs second.
                                        item.LocalFileName = szDestFolder + szLine.Substring(szLine.LastIndexOf(@"Macro\") + 5);
                                    }
                                    if (szLine.LastIndexOf(@"String\") > -1)
                                    {
                                        szDestFolder = @"\DiskC\ServerTmp\Tmp\AlarmMacro";
                                        item.LocalFileName = szDestFolder + szLine.Substring(szLine.LastIndexOf(@"String\") + 6);
                                    }
                                    break;

                                case "Registry":

                                    szDestFolder = @"\DiskC\ServerTmp\Tmp\Registry";
                                    item.LocalFileName = szDestFolder + szLine.Substring(szLine.LastIndexOf(@"\"));
                                    break;

                                // A resource section downloads nothing. Each of its lines triggers
                                // a local copy of the resources, and continue skips adding an
                                // item. On failure the method returns before the list file is
                                // deleted and before any download starts.
                                case "OCRes":
                                    if (!LocalOCResBackup(m_szServerTmp, ref szMsg))
                                    {
                                        ShowMessageBox.Show(szMsg, ResMap.Lookup("MMI::Setup::Frm_PSetup") + "--" + ResMap.Lookup("MMI::Setup::LstBackFail"));
                                        szMsg = "";
                                        return;
                                    }
                                    else
                                    {
                                        continue;
                                    }

                                case "OPLog":
                                    szDestFolder = @"\DiskC\ServerTmp\Tmp\OPLog";
                                    // "User\" is 5 characters (+4), so a line such as
                                    // X\User\OPLog.0 becomes Tmp\OPLog\OPLog.0.
                                    item.LocalFileName = szDestFolder + szLine.Substring(szLine.LastIndexOf(@"User\") + 4);
                                    break;
                                default:
                                    break;
                            }
                            Disk.Dir.CheckAndCreate(szDestFolder);
                            CopyFileInfo.Add(item);
                        }
                    }
                }
                SR.Close();
            }

            // The list file is removed once parsed. An empty item list sets m_szReturnMessage
            // directly, since no download window runs to do it.
            Disk.File.CheckAndRemove(m_szBackupList);
            if (CopyFileInfo.Count > 0)
            {
                TStoppedPara par;
                par = new TStoppedPara();
                par.SuccessMessage = ResMap.Lookup("MMI::Backup::MsgTitle") + ResMap.Lookup("MMI::Setup::BackupSuccess");
                par.FailMessage = ResMap.Lookup("MMI::Setup::Lab_Title::SysDataackup") + ResMap.Lookup("MMI::Setup::CopyFail");
                frmFileDownloadWindow.StoppedParameter = par;
                frmFileDownloadWindow.Text = ResMap.Lookup("MMI::Backup::MsgTitle");
                frmFileDownloadWindow.Start(CopyFileInfo);
            }
            else
            {
                m_szReturnMessage = ResMap.Lookup("MMI::Backup::MsgTitle") + ResMap.Lookup("MMI::Setup::BackupSuccess");
            }

        }

        /// <summary>
        /// Download window handler. Completion stores the success text; any other finish deletes
        /// the staging folder, clears m_szReturnMessage and shows CopyFail.
        /// </summary>
        private void Download_Stopped(object sender, Frm_Progress<TFileTransferParameter>.StoppedArgs e)
        {
            if (e.FinishStatus != Frm_Progress<TFileTransferParameter>.TFinish.Completed)
            {
                Disk.Dir.CheckAndRemove(@"\DiskC\ServerTmp\Tmp");
                m_szReturnMessage = "";
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::CopyFail"), ResMap.Lookup("MMI::Backup::MsgTitle"));
                return;
            }
            else
            {
                m_szReturnMessage = ResMap.Lookup("MMI::Backup::MsgTitle") + ResMap.Lookup("MMI::Setup::BackupSuccess");
            }


        }
        #endregion
        #endregion

        #region Compress
        /// <summary>
        /// Zips every file under szTmpFolder into SelectedDirPath\szZipFile, deletes the staging
        /// folder, and renames the archive with its CRC. Does nothing when szMsg already holds an
        /// error; any failure is returned through szMsg.
        /// </summary>
        private void PackageFiles(ref string szMsg, string szTmpFolder, string szZipFile)
        {
            if (szMsg.Length != 0)
                return;


            List<string> FileList = new List<string>();
            Disk.GetAllSubFiles(FileList, szTmpFolder);

            string[] FileNames = FileList.ToArray();
            string[] PackageNames = new string[FileNames.Length];
            for (int i = 0; i < PackageNames.Length; ++i)
            {
                // "\Tmp\" is 5 characters, so entry names are relative to the staging folder.
                // Example: \DiskC\ServerTmp\Tmp\Ladder\cnc.lad gives Ladder\cnc.lad, because
                // "ServerTmp" has no backslash before its "Tmp".
                PackageNames[i] = FileNames[i].Substring(FileNames[i].IndexOf(@"\Tmp") + 5);
            }
            string szFolder = FileDialogBox.SelectedDirPath + "\\" + szZipFile;
            ZipBox ZipFunc = new ZipBox();
            string SysZipMsg = "";
            ZipFunc.PutContext(ResMap.Lookup("MMI::Zip") + szFolder);
            SysZipMsg = ZipFunc.Compress(FileNames, PackageNames, szFolder, 5, "");
            if (SysZipMsg.Length != 0)
            {
                szMsg = SysZipMsg;
                return;
            }
            Disk.Dir.CheckAndRemove(szTmpFolder);
            string strCRC = "";
            bool bRetCRC = Disk.File.GetCRC(szFolder, ref strCRC);
            if (!bRetCRC)
            {
                szMsg = ResMap.Lookup("MMI::Common::CalCRCFail");
                return;
            }
            string szDestFileName = FileDialogBox.SelectedFileName.Substring(0, szZipFile.IndexOf("."));
            // A literal "CRC" in the chosen name is replaced by the archive checksum. Example:
            // Bk_CRC.zip becomes Bk_<crc>.zip; a name without "CRC" is moved onto itself.
            szDestFileName = szDestFileName.Replace("CRC", strCRC);

            Disk.File.CheckAndMove(szFolder, FileDialogBox.SelectedDirPath + "\\" + szDestFileName + ".zip");
        }
        #endregion

        #region Install Image and Software

        /// <summary>
        /// Image upgrade. TCP mode is refused with a message. Locally, the image is checked with
        /// NK.IsSupportImage and the user confirms. The method then packs registry and Windows
        /// files into a \DiskC package, points autorun at it, and calls NK.UpgradeImage. The
        /// package and autorun are prepared before the image is touched, so a failure there stops
        /// the upgrade early.
        /// </summary>
        private void Install_Image(string szDir, string szFile)
        {
            string szSrcFile = szDir + "\\" + szFile;
            string szTitle = ResMap.Lookup("MMI::Install::MsgTitle");

            if (OcApiTCP.IsTCPMode())
            {
                Frm_TCPFileSend frmFileSendWindow = new Frm_TCPFileSend();
                frmFileSendWindow.Stopped += Install_Stopped;
                List<TFileTransferParameter> FilestoInstall = new List<TFileTransferParameter>();

                ShowMessageBox.Show("Dipole not support Image update", szTitle);
                return;
            }
            else
            {
                if (!NK.IsSupportImage(szSrcFile))
                {
                    ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::FileError"), szTitle);
                    return;
                }

                string szMessage = ResMap.Lookup("MMI::Setup::InstallFileFound") + "\n" + ResMap.Lookup("MMI::Setup::Image::DontRemoveDevice");
                DialogResult res = ShowMessageBox.Show(szMessage, szTitle, Frm_MMIMessageBox.InputButton.YesNo);

                if (res == DialogResult.Yes)
                {
                    string szPackageFile = "";
                    bool bRetCreate = PackCncPackage("\\DiskC", "OpenCNC Registry", ref szPackageFile);
                    if (!bRetCreate)
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Common::Registry") + ResMap.Lookup("MMI::Setup::LstBackFail"), szTitle);
                        return;
                    }
                    if (!ModifyAutoRun(szPackageFile))
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Software::Failed::AutorunSetup"), szTitle);
                        return;
                    }
                    string ErrCode = "";
                    bool bRetReset = NK.UpgradeImage(szSrcFile, ref ErrCode);
                    if (!bRetReset)
                    {
                        // On upgrade failure the error code is shown and the prepared package
                        // deleted; the autorun entry already set to it is left as is.
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::ImgUpgrade::UpgradeFail") + "\nErrcode = " + ErrCode);
                        Disk.File.CheckAndRemove(szPackageFile);
                        return;
                    }
                    // Creates an empty \DiskC\Reboot.img file, disables further install buttons
                    // and shows the restart dialog.
                    File.Create("\\DiskC\\Reboot.img");
                    WaitReBoot();
                    Calleno.MMICommon.Install_Backup.Upgrade.ShowRestartDialog();
                }
            }
        }

        /// <summary>
        /// Software package install. Outside TCP mode the package is first validated and checked.
        /// The file is then either sent to the server as an InstallSelf transfer, or copied to
        /// \DiskC with autorun pointed at it.
        /// </summary>
        private void Install_Software(string szSrcDir, string szSrcFile, Package SelectPkg)
        {
            string szSrcFullPath = szSrcDir + "\\" + szSrcFile;
            string szTitle = ResMap.Lookup("MMI::Install::MsgTitle");

            // The dialog's package object is reused only when its full path matches the selected
            // file; otherwise a new Package is built from the path. A package whose CRC is not
            // ready is rejected.
            if (SelectPkg == null || !SelectPkg.szPkgFullPath.Equals(szSrcFullPath))
            {
                SelectPkg = new Package(szSrcFullPath);
            }
            if(SelectPkg == null || !SelectPkg.isCRCReady)
            {
                string szMessage = ResMap.Lookup("MMI::Setup::Software::Failed::Package");
                ShowMessageBox.Show(szMessage, szTitle);
                return;
            }

            if (OcApiTCP.IsTCPMode())
            {
                Frm_TCPFileSend frmFileSendWindow = new Frm_TCPFileSend();
                frmFileSendWindow.Stopped += Install_Stopped;
                List<TFileTransferParameter> FilestoInstall = new List<TFileTransferParameter>();

                string szMessage = ResMap.Lookup("MMI::Setup::InstallFileFound") + "\n" +
                                    ResMap.Lookup("MMI::Setup::Software::Version") + ": " + SelectPkg.Version;
                DialogResult res = ShowMessageBox.Show(szMessage, szTitle, Frm_MMIMessageBox.InputButton.YesNo);
                if (res == DialogResult.Yes)
                {
                    TFileTransferParameter item;
                    item = new TFileTransferParameter();
                    item.LocalFileName = szSrcFullPath;
                    // The "Software." prefix on the destination name goes with InstallSelf;
                    // Install_Stopped then calls OcApiTCP.Install and, on success, sets autorun
                    // and disables the install buttons.
                    item.DestFileName = "Software." + szSrcFile;
                    FilestoInstall.Add(item);

                    Frm_Install.TStoppedPara par;
                    par = new Frm_Install.TStoppedPara();
                    par.SuccessMessage = ResMap.Lookup("MMI::Setup::Msg_Reboot");
                    par.FailMessage = ResMap.Lookup("MMI::Setup::Software::Failed::AutorunSetup");
                    par.Method = TModifyMethods.InstallSelf;

                    frmFileSendWindow.StoppedParameter = par;
                    frmFileSendWindow.Text = ResMap.Lookup("MMI::Setup::Frm_PSetup");

                    // Cleared before Start and read right after, so only this transfer's failure
                    // is shown.
                    m_szReturnErrMsg = "";
                    frmFileSendWindow.Start(FilestoInstall);

                    if (m_szReturnErrMsg.Length != 0)
                        ShowMessageBox.Show(m_szReturnErrMsg, ResMap.Lookup("MMI::Setup::Frm_PSetup"));
                }
            }
            else
            {
                try
                {
                    string szMessage = "";
                    // ReadAndCheckInfo rejects mismatched CPU, product, Windows version or machine
                    // model, each with its own message. Any other result runs the package's
                    // external checker, where Unknow and UnzipFail abort while Fail and Success
                    // continue.
                    Package.Err rPkgErr = SelectPkg.ReadAndCheckInfo();
                    switch (rPkgErr)
                    {
                        case Package.Err.IncorrectCPU:
                            szMessage = ResMap.Lookup("MMI::Setup::Software::IncorrectCPU");
                            ShowMessageBox.Show(szMessage, szTitle);
                            return;
                        case Package.Err.IncorrectProduct:
                            szMessage = ResMap.Lookup("MMI::Setup::Software::IncorrectProduct");
                            ShowMessageBox.Show(szMessage, szTitle);
                            return;
                        case Package.Err.IncorrectWindowsVER:
                            szMessage = ResMap.Lookup("MMI::Setup::Software::IncorrectWindowsVER");
                            ShowMessageBox.Show(szMessage, szTitle);
                            return;
                        case Package.Err.IncorrectMachineModel:
                            szMessage = ResMap.Lookup("MMI::Setup::Software::IncorrectMachineModel");
                            ShowMessageBox.Show(szMessage, szTitle);
                            return;

                        default:
                            //Package.Err.Success. Continue.
                            int errCode = 0;
                            Checker.Err rChkErr = SelectPkg.RunExtChecker(ref errCode, ref szMessage);
                            switch (rChkErr)
                            {
                                case Checker.Err.Unknow:
                                    szMessage = errCode + ":" + szMessage;
                                    ShowMessageBox.Show(szMessage, szTitle);
                                    return;
                                case Checker.Err.UnzipFail:
                                    szMessage = ResMap.Lookup("MMI::UnZipFileFail");
                                    ShowMessageBox.Show(szMessage, szTitle);
                                    return;
                                case Checker.Err.Fail:
                                case Checker.Err.Success:
                                default:
                                    //Continue.
                                    break;
                            }
                            break;
                    }//switch (rPkgErr
                }
                catch (System.Exception e)
                {
                    string strErrMsg = ResMap.Lookup("MMI::Setup::Software::Failed::Package") + "\n(" + e.Message + ")";
                    ShowMessageBox.Show(strErrMsg, szTitle);
                    return;
                }
                string strMessage = ResMap.Lookup("MMI::Setup::InstallFileFound") + "\n" +
                                                ResMap.Lookup("MMI::Setup::Software::Version") + ": " + SelectPkg.Version;
                if (ShowMessageBox.Show(strMessage, szTitle, Frm_MMIMessageBox.InputButton.YesNo) == DialogResult.Yes)
                {
                    // The package is copied to the \DiskC root, overwriting an existing copy. On
                    // copy failure, free space on \DiskC is compared with the file size to choose
                    // between a disk-full message and a general copy failure.
                    string szDes = @"\DiskC\" + szSrcFile;
                    try
                    {
                        File.Copy(szSrcFullPath, szDes, true);
                    }
                    catch (System.Exception e)
                    {
                        FileInfo file = new FileInfo(szSrcFullPath);
                        if (Disk.GetFreeSpace(@"\DiskC") <= System.Convert.ToUInt64(file.Length))
                            ShowMessageBox.Show(e.Message + "\n" + ResMap.Lookup("MMI::Common::DiskCLeakMemory"), szTitle);
                        else
                            ShowMessageBox.Show(e.Message + "\n" + ResMap.Lookup("MMI::Install::CopyZipFail"), szTitle);
                        return;
                    }
                    bool bRetUnzip = SelectPkg.UnzipOpenInstaller();
                    // Autorun is pointed at the copy on \DiskC. On success the install buttons are
                    // disabled and the after-reboot notice is shown.
                    if (ModifyAutoRun(szDes))
                    {
                        WaitReBoot();
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Software::InstallAfterReboot"), szTitle);
                    }
                    else
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Software::Failed::AutorunSetup"), szTitle);
                    }
                    
                }
            }
        }
        #endregion

        #region Backup and Install by File
        /// <summary>
        /// Central dispatcher by mode (TCP or local), Type ("Macro" or "SysData") and Action.
        /// Unless SB.bInternalDisk is set, ExternalPath must exist. bCover and bRemove are passed
        /// to ListCopyTo for local macro copies. Types not handled fall through to return true with
        /// szMsg unchanged.
        /// </summary>
        private bool BackupInstallAction(EAction Action, string Type, string ExternalPath, ref bool bReset, ref string szMsg, string[] strPartialFiles, bool bCover, bool bRemove)
        {

            string szMacroPath = Paths.Dir.Macro;

            //進退閘門判斷外接裝置路徑
            //安裝or備份時檢查路徑是否存在，若不存在則顯示路徑不存在
            if (!SB.bInternalDisk && !Directory.Exists(ExternalPath))
            {
                szMsg = MMIApi.ExternalDeviceNotExist();
                return false;
            }

            ulong uSize = 0;

            if (OcApiTCP.IsTCPMode())
            {
                Frm_TCPFileSend frmFileSendWindow = null;
                Frm_TCPFileDownload frmFileDownloadWindow = null;
                List<TFileTransferParameter> FilestoInstall = null;

                // Install uses a send window handled by Install_Stopped; Backup uses a download
                // window handled by Download_Stopped. Only the window for the chosen direction is
                // created.
                if (Action == EAction.Install)
                {
                    frmFileSendWindow = new Frm_TCPFileSend();
                    frmFileSendWindow.Stopped += Install_Stopped;
                    FilestoInstall = new List<TFileTransferParameter>();
                }
                else
                {
                    frmFileDownloadWindow = new Frm_TCPFileDownload();
                    frmFileDownloadWindow.Stopped += Download_Stopped;
                }
                switch (Type)
                {
                    case "Macro":
                        if (Action == EAction.Install)
                        {
                            System.IO.DirectoryInfo DI = new System.IO.DirectoryInfo(ExternalPath);
                            System.IO.FileInfo[] FiList = DI.GetFiles("*");
                            // Remote macro install sends either the given names or every file in
                            // ExternalPath, each destined as "Macro.<name>" and applied with
                            // Method Macro. If the folder holds no files, nothing is sent and the
                            // method returns true.
                            if (FiList.Length > 0)
                            {
                                TFileTransferParameter item;
                                item = new TFileTransferParameter();

                                if (strPartialFiles != null)
                                {
                                    for (int i = 0; i < strPartialFiles.Length; i++)
                                    {
                                        string szFile = strPartialFiles[i];
                                        item.LocalFileName = ExternalPath + "\\" + szFile;
                                        item.DestFileName = "Macro." + szFile;
                                        FilestoInstall.Add(item);
                                    }
                                }
                                else
                                {
                                    foreach (System.IO.FileInfo Fi in FiList)
                                    {
                                        item.LocalFileName = ExternalPath + "\\" + Fi.Name;
                                        item.DestFileName = "Macro." + Fi.Name;
                                        FilestoInstall.Add(item);
                                    }
                                }

                                TStoppedPara par;
                                par = new TStoppedPara();

                                // The success text includes the item count. Example: 12 files
                                // gives the MacroRestore title + "12files " + RestoreSuccess.
                                par.SuccessMessage =
                                    ResMap.Lookup("MMI::Setup::Lab_Title::MacroRestore") + FilestoInstall.Count.ToString() + "files " + ResMap.Lookup("MMI::Setup::RestoreSuccess");

                                par.FailMessage =
                                    ResMap.Lookup("MMI::Setup::Lab_Title::MacroRestore") + ResMap.Lookup("MMI::Setup::CopyFail");
                                par.Method = TModifyMethods.Macro;
                                frmFileSendWindow.StoppedParameter = par;
                                frmFileSendWindow.Text = ResMap.Lookup("MMI::Setup::Lab_Title::MacroRestore");


                                frmFileSendWindow.Start(FilestoInstall);

                                return true;
                            }
                        }
                        break;


                    case "SysData":
                        // \DiskC\ServerTmp is made sure to exist. Each direction deletes its Tmp
                        // subfolder afterwards, whether it succeeded or not.
                        Disk.Dir.CheckAndCreate(m_szServerTmp);

                        if (Action == EAction.Backup)
                        {
                            bool bResult = RemoteSysDataBackup(frmFileDownloadWindow, ref bReset, ref szMsg);
                            Disk.Dir.CheckAndRemove(@"\DiskC\ServerTmp\Tmp");
                            return bResult;
                        }//Backup
                        else if (Action == EAction.Install)
                        {
                            bool bResult = RemoteSysDataInstall(frmFileSendWindow, ref bReset, ref szMsg);
                            Disk.Dir.CheckAndRemove(@"\DiskC\ServerTmp\Tmp");

                            return bResult;
                        }
                        break;

                }
            }
            else
            {
                switch (Type)
                {
                    case "Macro":
                        if (Action == EAction.Backup)
                        {
                            List<string> FileName = new List<string>();
                            System.IO.DirectoryInfo DI = new System.IO.DirectoryInfo(szMacroPath);
                            System.IO.FileInfo[] FiList = DI.GetFiles("*");

                            // A given name list is used as is; otherwise every file in the macro
                            // folder is backed up. Free space is checked against the whole macro
                            // folder's size even when only some files are copied.
                            if (strPartialFiles != null)
                            {
                                for (int i = 0; i < strPartialFiles.Length; i++)
                                {
                                    string szFile = strPartialFiles[i];
                                    FileName.Add(szMacroPath + "\\" + szFile);
                                }
                            }
                            else
                            {
                                foreach (System.IO.FileInfo Fi in FiList)
                                {
                                    FileName.Add(szMacroPath + "\\" + Fi.Name);
                                }
                            }

                            Disk.Dir.CheckAndCreate(ExternalPath + "\\Macro");
                            uSize = Disk.Dir.GetSize(szMacroPath);
                            // Free space is measured on ExternalPath\Macro, created just above so
                            // the check has an existing folder.
                            if (uSize > Disk.GetFreeSpace(ExternalPath + "\\Macro"))
                            {
                                szMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                                return false;
                            }

                            //copy到備份位置
                            if (DiskUI.m_FileCopyBox.ListCopyTo(FileName, ExternalPath + "\\Macro", bCover, bRemove))
                            {
                                szMsg = ResMap.Lookup("MMI::Setup::Lab_Title::MacroBackup") + FileName.Count.ToString() + "files " + ResMap.Lookup("MMI::Setup::BackupSuccess");
                            }
                            else
                            {
                                szMsg = ResMap.Lookup("MMI::Setup::LstCopyFail");
                                return false;
                            }
                            break;
                        }
                        else if (Action == EAction.Install)
                        {
                            List<string> FileName = new List<string>();
                            System.IO.DirectoryInfo DI = new System.IO.DirectoryInfo(ExternalPath);

                            if (strPartialFiles != null)
                            {
                                for (int i = 0; i < strPartialFiles.Length; i++)
                                {
                                    string szFile = strPartialFiles[i];
                                    FileName.Add(ExternalPath + "\\" + szFile);
                                }
                            }
                            else
                            {
                                foreach (System.IO.FileInfo Fi in DI.GetFiles("*"))
                                {
                                    FileName.Add(ExternalPath + "\\" + Fi.Name);
                                }
                            }

                            // The macro folder is created if missing; the summed size of the
                            // listed files must fit in its free space before copying.
                            if (!System.IO.Directory.Exists(szMacroPath))
                                System.IO.Directory.CreateDirectory(szMacroPath);

                            uSize = Disk.GetSize(FileName);
                            if (uSize > Disk.GetFreeSpace(szMacroPath))
                            {
                                szMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                                return false;
                            }

                            // bRemove is passed through; LocalSysDataInstall passes true here when
                            // restoring macros from a backup.
                            if (DiskUI.m_FileCopyBox.ListCopyTo(FileName, szMacroPath, bCover, bRemove))
                            {
                                szMsg = ResMap.Lookup("MMI::Setup::Lab_Title::MacroRestore") + FileName.Count.ToString() + "files " + ResMap.Lookup("MMI::Setup::InstallSuccess");
                            }
                            else
                            {
                                szMsg = ResMap.Lookup("MMI::Setup::LstCopyFail");
                                return false;
                            }

                            break;
                        }
                        break;

                    case "SysData":
                        #region SYSDATA

                        // After a local backup, success replaces szMsg with the backup-success
                        // text, and UserTmp is deleted whatever the outcome.
                        if (Action == EAction.Backup)
                        {
                            bool bResult = LocalSysDataBackup(ref bReset, ref szMsg);
                            if (bResult)
                                szMsg = ResMap.Lookup("MMI::Backup::MsgTitle") + ResMap.Lookup("MMI::Setup::BackupSuccess");

                            Disk.Dir.CheckAndRemove(Paths.Dir.UserTmp);
                            return bResult;
                        }//Backup

                        else if (Action == EAction.Install)
                        {
                            // Restore messages are chosen in order: the common success text on
                            // success, then overridden by the restore-success text whenever a
                            // package helper set bReset. UserTmp is deleted first either way.
                            bool bResult = LocalSysDataInstall(ref bReset, ref szMsg);
                            if (bResult)
                                szMsg = ResMap.Lookup("MMI::Setup::InstallCommonSuccess");
                            Disk.Dir.CheckAndRemove(Paths.Dir.UserTmp);
                            if (bReset)
                                szMsg = ResMap.Lookup("MMI::Restore::MsgTitle") + ResMap.Lookup("MMI::Setup::InstallSuccess");
                            return bResult;
                        }//Install

                        break;

                    #endregion

                    default:
                        break;
                }
            }
            return true;
        }

        #region Backup

        #region Remote Backup

        /// <summary>
        /// Remote restore from the staged TCP folder. It builds three outputs, sent in this order.
        /// Macro files are sent directly with Method Macro. PLC, parameter, ParamExt and registry
        /// entries are zipped into a software package sent as InstallSelf. Resource files are
        /// packaged locally with autorun. szPackagePath stays empty outside TCP mode, and the shown
        /// caller runs only in TCP mode.
        /// </summary>
        private bool RemoteSysDataInstall(Frm_TCPFileSend frmFileSendWindow, ref bool bServerReset, ref string szErrMsg)
        {
            m_szReturnErrMsg = "";
            List<TFileTransferParameter> FilestoInstall = new List<TFileTransferParameter>();

            bool[] bSelectList = Scr_SelectItem.GetSelectItemList();
            string szPackagePath = "";
            string szItemError = "(";
            // Collects the localized names of the items packed, each followed by a comma. Example:
            // PLC then Parameter gives "PLC,Parameter,"; the last comma is removed when this is
            // used in a message.
            string szItemSuccess = "";
            bool bTabPage = false;

            if (OcApiTCP.IsTCPMode())
            {
                szPackagePath = m_szServerTmp;
            }

            if (bSelectList != null)
            {
                TStoppedPara par;
                par = new TStoppedPara();
                // Starts with no bits set; only the macro step adds a bit, Macro.
                par.Method = 0;

                List<string> PackingFiles = new List<string>();
                List<string> DisplayFiles = new List<string>();
                List<string> Sw_PackingFiles = new List<string>();
                List<string> Sw_DisplayFiles = new List<string>();

                for (int i = 0; i < bSelectList.Length; i++)
                {
                    List<string> FileList = new List<string>();
                    if (i == System.Convert.ToInt32(Scr_SelectItem.SelectItem.PLC))
                    {
                        #region PLC
                        if (bSelectList[i] == true)
                        {
                            if (!PackageLadderForInstall(szPackagePath + @"\Tmp", ref szErrMsg, ref bServerReset, ref Sw_PackingFiles, ref Sw_DisplayFiles))
                                return false;

                            szItemSuccess += ResMap.Lookup("MMI::Common::PLC") + ",";
                        }
                        #endregion
                    }//PLC

                    else if (i == System.Convert.ToInt32(Scr_SelectItem.SelectItem.PARAMETER))
                    {
                        #region PARAMETER
                        if (bSelectList[i] == true)
                        {
                            if (!PackageParamForInstall(szPackagePath + @"\Tmp", ref szErrMsg, ref bServerReset, ref Sw_PackingFiles, ref Sw_DisplayFiles))
                                return false;
                            szItemSuccess += ResMap.Lookup("MMI::Common::Parameter") + ",";
                        }
                        #endregion
                    }//Parameter

                    else if (i == System.Convert.ToInt32(Scr_SelectItem.SelectItem.PARAMETEREXT))
                    {
                        #region PARAMETEREXT
                        if (bSelectList[i] == true)
                        {
                            if (!PackageParamExForInstall(szPackagePath + @"\Tmp", ref szErrMsg, ref bServerReset, ref Sw_PackingFiles, ref Sw_DisplayFiles))
                                return false;
                            szItemSuccess += ResMap.Lookup("MMI::Common::ParameterExt") + ",";
                        }
                        #endregion
                    }//ParameterExt
                    else if (i == System.Convert.ToInt32(Scr_SelectItem.SelectItem.MACRO))
                    {
                        #region MACRO
                        if (bSelectList[i] == true)
                        {
                            // Every file in Tmp\Macro, plus Tmp\AlarmMacro when present, is queued
                            // with a destination under Tmp\ on the server. A missing Macro folder
                            // fails the whole restore with DirNotExistent.
                            if (System.IO.Directory.Exists(szPackagePath + @"\Tmp\Macro"))
                            {
                                System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(szPackagePath + @"\Tmp\Macro");
                                System.IO.FileInfo[] fi = di.GetFiles("*");
                                if (fi.Length > 0)
                                {
                                    foreach (System.IO.FileInfo f in fi)
                                    {
                                        TFileTransferParameter item;
                                        item = new TFileTransferParameter();
                                        item.LocalFileName = szPackagePath + @"\Tmp\Macro\" + f.Name;
                                        item.DestFileName = @"Tmp\Macro\" + f.Name;
                                        FilestoInstall.Add(item);
                                    }
                                }

                                if (System.IO.Directory.Exists(szPackagePath + @"\Tmp\AlarmMacro"))
                                {
                                    di = new System.IO.DirectoryInfo(szPackagePath + @"\Tmp\AlarmMacro");
                                    fi = di.GetFiles("*");
                                    if (fi.Length > 0)
                                    {
                                        foreach (System.IO.FileInfo f in fi)
                                        {
                                            TFileTransferParameter item;
                                            item = new TFileTransferParameter();
                                            item.LocalFileName = szPackagePath + @"\Tmp\AlarmMacro\" + f.Name;
                                            item.DestFileName = @"Tmp\AlarmMacro\" + f.Name;
                                            FilestoInstall.Add(item);
                                        }
                                    }
                                }
                                szItemSuccess += ResMap.Lookup("MMI::Common::Macro") + ",";
                                par.Method |= TModifyMethods.Macro;
                            }
                            else
                            {
                                szErrMsg = szPackagePath + @"\Tmp\Macro " + ResMap.Lookup("MMI::Setup::DirNotExistent");
                                return false;
                            }
                        }
                        #endregion
                    }//Macro
                    else if (i == System.Convert.ToInt32(Scr_SelectItem.SelectItem.REGISTRY))
                    {
                        #region REGISTRY
                        if (bSelectList[i] == true)
                        {
                            if (!PackageRegistryForInstall(szPackagePath + @"\Tmp", ref szErrMsg, ref bServerReset, ref Sw_PackingFiles, ref Sw_DisplayFiles))
                                return false;

                            szItemSuccess += ResMap.Lookup("MMI::Common::Registry") + ",";
                        }
                        #endregion
                    }//Registry
                    else if (i == System.Convert.ToInt32(Scr_SelectItem.SelectItem.OCRES))
                        #region OCRES
                        if (bSelectList[i] == true)
                        {
                            // bTabPage is passed as the reset flag here, so selecting resources
                            // marks the restore as needing an MMI restart.
                            if (!LocalOCResInstall(szPackagePath + @"\Tmp", ref szErrMsg, ref bTabPage, ref PackingFiles, ref DisplayFiles))
                                return false;
                        }
                    #endregion
                }

                // The macro send runs only when szErrMsg is still empty; a failure recorded by
                // Install_Stopped becomes szErrMsg and ends the restore.
                if (FilestoInstall.Count > 0)
                {
                    if (szErrMsg.Length == 0)
                    {
                        par.SuccessMessage = ResMap.Lookup("MMI::Restore::MsgTitle") + ResMap.Lookup("MMI::Setup::InstallSuccess");
                        par.FailMessage = ResMap.Lookup("MMI::Restore::MsgTitle") + ResMap.Lookup("MMI::Setup::CopyFail");

                        frmFileSendWindow.StoppedParameter = par;
                        frmFileSendWindow.Text = ResMap.Lookup("MMI::Restore::MsgTitle");

                        frmFileSendWindow.Start(FilestoInstall);
                        if (m_szReturnErrMsg.Length != 0)
                        {
                            szErrMsg = m_szReturnErrMsg;
                            return false;
                        }
                    }
                    else
                        return false;
                }
                if (Sw_PackingFiles.Count > 0 && Sw_DisplayFiles.Count > 0)
                {
                    string szTempPath = "";

                    // Zips the collected entries with a config file into
                    // szPackagePath\package_<crc>.zip and returns that file name; an empty string
                    // means failure, with szErrMsg already set.
                    if ((szTempPath = PrepareSoftwareInstallPackage(szPackagePath + @"\Tmp", szPackagePath, ref szErrMsg, ref bServerReset, ref Sw_PackingFiles, ref Sw_DisplayFiles)).Length == 0)
                    {
                        return false;
                    }

                    {
                        Frm_TCPFileSend frmFileSendWindow2 = new Frm_TCPFileSend();
                        frmFileSendWindow2.Stopped += SoftForceInstall_Stopped;
                        List<TFileTransferParameter> FilestoInstall2 = new List<TFileTransferParameter>();
                        string szPkgFile = szPackagePath + @"\" + szTempPath;

                        {
                            TFileTransferParameter item2;
                            item2 = new TFileTransferParameter();
                            item2.LocalFileName = szPkgFile;
                            // Destined as "Software.<package file>" and applied with InstallSelf
                            // through SoftForceInstall_Stopped. The local package is deleted right
                            // after Start returns.
                            item2.DestFileName = "Software." + szTempPath;
                            FilestoInstall2.Add(item2);
                        }
                        Frm_Install.TStoppedPara par2;
                        par2 = new Frm_Install.TStoppedPara();
                        par2.SuccessMessage = ResMap.Lookup("MMI::Setup::Msg_Reboot");
                        par2.FailMessage = ResMap.Lookup("MMI::Setup::Software::Failed::AutorunSetup");
                        par2.Method = TModifyMethods.InstallSelf;

                        frmFileSendWindow2.StoppedParameter = par2;
                        frmFileSendWindow2.Text = ResMap.Lookup("MMI::Setup::Frm_PSetup");

                        frmFileSendWindow2.Start(FilestoInstall2);

                        Disk.File.CheckAndRemove(szPkgFile);

                        if (m_szReturnErrMsg.Length != 0)
                        {
                            if (szItemError.Length > 1)
                            {
                                szErrMsg = m_szReturnErrMsg + "," + ResMap.Lookup("MMI::Setup::InstallPart") + "," + szItemError.Remove(szItemError.Length - 1, 1) + ")\n" + ResMap.Lookup("MMI::Setup::InstallFailManualBoth");
                            }
                            else
                            {
                                szErrMsg = m_szReturnErrMsg;
                            }
                        }
                    }
                }
                if (DisplayFiles.Count > 0 && PackingFiles.Count > 0)
                {
                    // Resource files are packaged on this side into \DiskC and autorun is pointed
                    // there. On failure the message combines the transfer error with whichever
                    // item lists are non-empty.
                    if (!PrepareCncInstallPackage(szPackagePath + @"\Tmp", ref szErrMsg, ref bTabPage, ref PackingFiles, ref DisplayFiles))
                    {
                        if (szItemError.Length > 1 && szItemSuccess.Length > 0)
                        {
                            szErrMsg = m_szReturnErrMsg + "," + ResMap.Lookup("MMI::Setup::InstallPart") + "," + szItemError + szItemSuccess.Remove(szItemSuccess.Length - 1, 1) + ")\n" + ResMap.Lookup("MMI::Setup::InstallFailManualBoth");
                        }
                        else if (szItemError.Length > 1)
                        {
                            szErrMsg = m_szReturnErrMsg + "," + ResMap.Lookup("MMI::Setup::InstallPart") + "," + szItemError.Remove(szItemError.Length - 1, 1) + ")\n" + ResMap.Lookup("MMI::Setup::InstallFailManualBoth");
                        }
                        else if (szItemSuccess.Length > 0)
                        {
                            szErrMsg = m_szReturnErrMsg + "," + ResMap.Lookup("MMI::Setup::InstallPart") + "," + szItemSuccess.Remove(szItemSuccess.Length - 1, 1) + ")\n" + ResMap.Lookup("MMI::Setup::InstallFailManualBoth");
                        }
                        else
                        {
                            szErrMsg = m_szReturnErrMsg;
                        }
                    }

                }

                if (szErrMsg.Length != 0)
                    return false;

                // bServerReset is set by any package helper used above; the user is told to
                // restart both sides and the install buttons are disabled. A resources-only
                // restore gets the MMI-only restart message instead.
                if (bServerReset)
                {
                    szErrMsg = ResMap.Lookup("MMI::Setup::InstallSuccessManualBoth");
                    WaitReBoot();
                    return true;
                }

                if (bTabPage)
                {
                    szErrMsg = ResMap.Lookup("MMI::Setup::InstallSuccessManualHMI");
                    WaitReBoot();
                    return true;
                }

                szErrMsg = ResMap.Lookup("MMI::Setup::InstallCommonSuccess");
            }
            return true;
        }

        /// <summary>
        /// Disables four function-key buttons (software install, image install, system restore,
        /// system-file import) so nothing more can be installed before a restart; nothing here
        /// restarts the machine.
        /// </summary>
        private void WaitReBoot()
        {
            CustomApi.Fbr_FunctionKey.Button["DisagnosticSysAdmin.InstallSoftware"].Enabled = false;
            CustomApi.Fbr_FunctionKey.Button["DisagnosticSysAdmin.InstallImage"].Enabled = false;

            CustomApi.Fbr_FunctionKey.Button["DisagnosticSysAdmin.RestoreSys"].Enabled = false;

            CustomApi.Fbr_FunctionKey.Button["SysFileManager.importSysFile"].Enabled = false;
        }
        #endregion


        #region Local Backup

        /// <summary>
        /// Local backup. For each selected item it copies files into a subfolder of
        /// Paths.Dir.UserTmp and appends a "#NAME=size" token to szSetting. It then zips the whole
        /// UserTmp tree with FileComment + szSetting as the zip comment, and renames the archive
        /// with its CRC. Example: szSetting may become "#LADDER=2048#PARAMETER=512".
        /// </summary>
        private bool LocalSysDataBackup(ref bool bReset, ref string szMsg)
        {

            string szFile = FileDialogBox.SelectedFileName;

            List<string> PackingFiles = new List<string>();
            string szSetting = "";

            ulong uSize = 0;

            if (szFile.IndexOf(".") < 0)
            {
                szFile += ".zip";
            }
            else if (Disk.File.ExtNotEqu(szFile, ".zip"))
            {
                szMsg = ResMap.Lookup("MMI::Common::NotSupportFile");
                return false;
            }


            if (!Disk.Dir.CheckAndReCreate(Paths.Dir.UserTmp))
            {
                szMsg = Paths.Dir.User + ResMap.Lookup("MMI::Common::LeakTempMemory");
                return false;
            }

            // A null selection becomes an empty array, so no items are copied and only the archive
            // step runs.
            bool[] bSelectList = Scr_SelectItem.GetSelectItemList() ?? new bool[0];

            for (int i = 0; i < bSelectList.Length; i++)
            {
                // The size counter and file list are reset for each item so one item's totals
                // never reach the next item's checks or tokens.
                uSize = 0;
                PackingFiles.Clear();
                if (bSelectList[i] == true)
                {

                    // The list index is cast to SelectItem, so this relies on the list order
                    // matching the enum values.
                    switch ((Scr_SelectItem.SelectItem)i)
                    {

                        case Scr_SelectItem.SelectItem.PLC:
                            #region PLC 集合路徑清單 版本號碼 檔案系統大小
                            PackingFiles = GetBackupPLCFiles();
                            System.IO.Directory.CreateDirectory(Paths.Dir.UserTmp + "\\Ladder");

                            for (int k = 0; k < PackingFiles.Count; ++k)
                            {
                                string strTempFileName = PackingFiles[k];
                                // Running total of file sizes, checked against free space in the
                                // user directory after each file is added; the first overflow
                                // stops the backup with LeakMemory.
                                uSize += Disk.GetSize(strTempFileName);
                                if (uSize > Disk.GetFreeSpace(Paths.Dir.User))
                                {
                                    szMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                                    return false;
                                }
                            }

                            if (!DiskUI.m_FileCopyBox.ListCopyTo(PackingFiles, Paths.Dir.UserTmp + "\\Ladder", true, false))
                            {
                                // Any copy failure is reported with the external-device-missing
                                // text, whatever its cause.
                                szMsg = MMIApi.ExternalDeviceNotExist();
                                return false;
                            }
                            // The token records the size of what was actually copied; a zero size
                            // adds no token.
                            if ((uSize = Disk.Dir.GetSize(Paths.Dir.UserTmp + "\\Ladder")) > 0)
                            {
                                szSetting += "#LADDER=" + uSize;
                            }
                            break;
                            #endregion
                        case Scr_SelectItem.SelectItem.PARAMETER:
                            #region PARAMETER 集合路徑清單 版本號碼 檔案系統大小
                            uSize = Disk.File.GetSize(Paths.Dir.Param + "\\param.dat");
                            if (uSize > Disk.GetFreeSpace(Paths.Dir.User))
                            {
                                szMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                                return false;
                            }

                            PackingFiles.Add(Paths.Dir.Param + "\\param.dat");
                            System.IO.Directory.CreateDirectory(Paths.Dir.UserTmp + "\\Parameter");

                            if (!DiskUI.m_FileCopyBox.ListCopyTo(PackingFiles, Paths.Dir.UserTmp + "\\Parameter", true, false))
                            {
                                szMsg = MMIApi.ExternalDeviceNotExist();
                                return false;
                            }

                            // Param.txt is written next to param.dat. Its own failure text is
                            // replaced by LeakMemory.
                            if (!DumpParamToTxtFileEx(Paths.Dir.UserTmp + "\\Parameter" + "\\" + "Param.txt", ref szMsg))
                            {
                                szMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                                return false;
                            }

                            if ((uSize = Disk.Dir.GetSize(Paths.Dir.UserTmp + "\\Parameter")) > 0)
                            {
                                szSetting += "#PARAMETER=" + uSize;
                            }

                            break;
                            #endregion
                        case Scr_SelectItem.SelectItem.PARAMETEREXT:
                            #region PARAMETEREXT  集合路徑清單 版本號碼 檔案系統大小

                            PackingFiles = GetBackupParamExtFiles();

                            for (int k = 0; k < PackingFiles.Count; ++k)
                            {
                                string strTempFileName = PackingFiles[k];
                                uSize += Disk.GetSize(strTempFileName);
                                if (uSize > Disk.GetFreeSpace(Paths.Dir.User))
                                {
                                    szMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                                    return false;
                                }
                            }

                            if (!DiskUI.m_FileCopyBox.ListCopyTo(PackingFiles, Paths.Dir.UserTmp + "\\ParameterExt", true, false))
                            {
                                szMsg = MMIApi.ExternalDeviceNotExist();
                                return false;
                            }

                            if ((uSize = Disk.GetSize(Paths.Dir.UserTmp + "\\ParameterExt")) > 0)
                            {
                                szSetting += "#PARAMETEREXT=" + uSize;
                            }

                            break;
                            #endregion
                        case Scr_SelectItem.SelectItem.MACRO:
                            #region MACRO 集合路徑清單 檔案系統大小
                            PackingFiles = GetBackupMacroAlarmFiles();

                            System.IO.Directory.CreateDirectory(Paths.Dir.UserTmp + "\\AlarmMacro");
                            uSize = Disk.GetSize(PackingFiles);
                            if (uSize > Disk.GetFreeSpace(Paths.Dir.User))
                            {
                                szMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                                return false;
                            }

                            if (!DiskUI.m_FileCopyBox.ListCopyTo(PackingFiles, Paths.Dir.UserTmp + "\\AlarmMacro", true, false))
                            {
                                szMsg = MMIApi.ExternalDeviceNotExist();
                                return false;
                            }

                            PackingFiles.Clear();

                            uSize = Disk.Dir.GetSize(Paths.Dir.Macro);
                            if (uSize > Disk.GetFreeSpace(Paths.Dir.User))
                            {
                                szMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                                return false;
                            }

                            PackingFiles.Add(Paths.Dir.Macro);
                            System.IO.Directory.CreateDirectory(Paths.Dir.UserTmp + "\\Macro");

                            // Paths.Dir.Macro is passed as a directory entry with UserTmp as the
                            // target. UserTmp\Macro is created beforehand and is where the copied
                            // size is measured.
                            if (!DiskUI.m_FileCopyBox.ListCopyTo(PackingFiles, Paths.Dir.UserTmp, true, false))
                            {
                                szMsg = MMIApi.ExternalDeviceNotExist();
                                return false;
                            }
                            ulong uAlarmSize = 0;

                            // && short-circuits, so uAlarmSize is measured only when the Macro
                            // folder size is zero. The token is skipped only when both sizes are
                            // zero.
                            if ((uSize = Disk.Dir.GetSize(Paths.Dir.UserTmp + "\\Macro")) <= 0 && (uAlarmSize = Disk.Dir.GetSize(Paths.Dir.UserTmp + "\\AlarmMacro")) <= 0)
                            {
                                break;
                            }

                            szSetting += "#MACRO=" + (uSize + uAlarmSize);
                            break;
                            #endregion
                        case Scr_SelectItem.SelectItem.REGISTRY:
                            #region REGISTRY 集合路徑清單 檔案系統大小
                            uSize = Disk.File.GetSize(Paths.Dir.User + "\\Registry.dat");
                            if (uSize > Disk.GetFreeSpace(Paths.Dir.User))
                            {
                                szMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                                return false;
                            }

                            PackingFiles.Add(Paths.Dir.User + "\\Registry.dat");
                            System.IO.Directory.CreateDirectory(Paths.Dir.UserTmp + "\\Registry");

                            if (!DiskUI.m_FileCopyBox.ListCopyTo(PackingFiles, Paths.Dir.UserTmp + "\\Registry", true, false))
                            {
                                szMsg = MMIApi.ExternalDeviceNotExist();
                                return false;
                            }

                            System.IO.StreamWriter swDisk = new StreamWriter(Paths.Dir.UserTmp + "\\Registry\\Disk.txt");
                            string szTmpDir = Paths.Dir.User;
                            // Writes the first segment of the user directory path. Example:
                            // \DiskC\User gives DiskC, since IndexOf finds the second backslash at
                            // 6 and Substring(1, 5) takes the name. A path with only a leading
                            // backslash would make the length negative and throw.
                            swDisk.WriteLine(szTmpDir.Substring(1, szTmpDir.IndexOf("\\", 1) - 1));
                            swDisk.Close();

                            if ((uSize = Disk.GetSize(Paths.Dir.UserTmp + "\\Registry")) > 0)
                            {
                                szSetting += "#REGISTRY=" + uSize;
                            }

                            break;
                            #endregion

                        case Scr_SelectItem.SelectItem.OCRES:
                            #region OCRES
                            // The return value is not checked here; a message it leaves in szMsg
                            // is caught by the check after the loop, unless a later item assigns
                            // szMsg.
                            LocalOCResBackup(Paths.Dir.User, ref szMsg);

                            if ((uSize = Disk.Dir.GetSize(Paths.Dir.UserTmp + "\\OCRes")) > 0)
                            {
                                szSetting += "#OCRES=" + uSize;
                            }
                            break;
                            #endregion
                        case Scr_SelectItem.SelectItem.HISTORYALARM:
                            #region HistoryAlarm  集合路徑清單 版本號碼 檔案系統大小
                            // Pending alarms are dumped only if the history dump succeeded; either
                            // message reaches the check after the loop.
                            szMsg = DumpHistAlarmText(Paths.Dir.User);
                            if (szMsg.Length == 0)
                                szMsg = DumpPeddingAlarmText(Paths.Dir.User);
                            if ((uSize = Disk.GetSize(Paths.Dir.UserTmp + "\\HistoryAlarm")) > 0)
                            {
                                szSetting += "#HISTORYALARM=" + uSize;
                            }
                            break;
                            #endregion
                        case Scr_SelectItem.SelectItem.OPLOG:
                            #region OPLOG

                            System.IO.Directory.CreateDirectory(Paths.Dir.UserTmp + "\\OPLog");

                            // OPLog files are copied only when OPLog.0 exists. After
                            // Cnc.OPLogFlush, OPLog.2, .1 and .0 are copied if present, each tried
                            // up to three times with 50 ms pauses whenever the copy throws.
                            if (File.Exists(Paths.Dir.User + "\\OPLog.0"))
                            {
                                // Flush OPLog quickly.
                                Cnc.OPLogFlush();

                                for (int j = 2; j >= 0; --j)
                                {
                                    string szOPLog = "\\OPLog." + j.ToString();
                                    if (File.Exists(Paths.Dir.User + szOPLog))
                                    {
                                        bool bRet = false;
                                        int nCounter = 0;

                                        do
                                        {
                                            try
                                            {
                                                uSize = Disk.GetSize(Paths.Dir.User + szOPLog);
                                                if (uSize > Disk.GetFreeSpace(Paths.Dir.User))
                                                {
                                                    szMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                                                    return false;
                                                }

                                                Disk.File.SafeCopy(
                                                    Paths.Dir.User + szOPLog,
                                                    Paths.Dir.UserTmp + "\\OPLog\\" + szOPLog);
                                                bRet = true;
                                            }
                                            catch
                                            {
                                                // Example: three throwing attempts raise nCounter to
                                                // 3, which ends the loop with bRet false and the
                                                // backup fails naming that file.
                                                ++nCounter;
                                                System.Threading.Thread.Sleep(50);
                                            }
                                        } while (!bRet && nCounter < 3);

                                        if (!bRet)
                                        {
                                            szMsg = ResMap.Lookup("MMI::OPLog::ExportFail") + ": " + Paths.Dir.User + szOPLog;
                                            return false;
                                        }
                                    }
                                }
                            }

                            if ((uSize = Disk.GetSize(Paths.Dir.UserTmp + "\\OPLog")) > 0)
                            {
                                szSetting += "#OPLOG=" + uSize;
                            }
                            break;
                        #endregion
                        case Scr_SelectItem.SelectItem.DRIVERPARAM:
                            #region DRIVERPARAM

                            System.IO.Directory.CreateDirectory(Paths.Dir.UserTmp + "\\DriverParameter");
                            // BackupSerialParam returns the files it wrote, or null with szMsg
                            // set; the token is the sum of those files' sizes.
                            List<string> DriverFiles = SerialParamBackup.BackupSerialParam(Paths.Dir.UserTmp + "\\DriverParameter", ref szMsg);

                            if (DriverFiles == null)
                                return false;

                            ulong uDSize = 0;
                            uSize = 0;
                            for (int j = 0; j < DriverFiles.Count; j++)
                            {
                                uDSize = Disk.GetSize(DriverFiles[j]);
                                uSize += uDSize;
                            }

                            if (uSize > 0)
                            {
                                szSetting += "#DRIVERPARAMETER=" + uSize;
                            }
                            break;
                        #endregion
                        case Scr_SelectItem.SelectItem.DATALOG:
                            #region DATALOG 集合路徑清單 版本號碼 檔案系統大小

                            PackingFiles = GetBackupDataLogFiles();

                            for (int k = 0; k < PackingFiles.Count; ++k)
                            {
                                string strTempFileName = PackingFiles[k];
                                uSize += Disk.GetSize(strTempFileName);
                                if (uSize > Disk.GetFreeSpace(Paths.Dir.User))
                                {
                                    szMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                                    return false;
                                }
                            }

                            if (!DiskUI.m_FileCopyBox.ListCopyTo(PackingFiles, Paths.Dir.UserTmp + "\\DataLog", true, false))
                            {
                                szMsg = MMIApi.ExternalDeviceNotExist();
                                return false;
                            }

                            if ((uSize = Disk.GetSize(Paths.Dir.UserTmp + "\\DataLog")) > 0)
                            {
                                szSetting += "#DATALOG=" + uSize;
                            }
                            break;
                            #endregion
                        case Scr_SelectItem.SelectItem.AUTHODATA:
                            #region AUTHODATA 集合路徑清單 版本號碼 檔案系統大小

                            // An empty path from GetAuthoDataFile means there is nothing to back
                            // up. Otherwise the file is copied with bRemove set to true.
                            string szPathAuthoDataFile = GetAuthoDataFile();
                            if (szPathAuthoDataFile.Length > 0)
                            {
                                uSize += Disk.GetSize(szPathAuthoDataFile);
                                if (uSize > Disk.GetFreeSpace(Paths.Dir.User))
                                {
                                    szMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                                    return false;
                                }

                                PackingFiles.Add(szPathAuthoDataFile);

                                if (!DiskUI.m_FileCopyBox.ListCopyTo(PackingFiles, Paths.Dir.UserTmp + "\\AuthoData", true, true))
                                {
                                    szMsg = MMIApi.ExternalDeviceNotExist();
                                    return false;
                                }

                                if ((uSize = Disk.GetSize(Paths.Dir.UserTmp + "\\AuthoData")) > 0)
                                {
                                    szSetting += "#AUTHODATA=" + uSize;
                                }
                            }
                            break;
                        #endregion
                        case Scr_SelectItem.SelectItem.SPLCADATA:
                            #region SPLCADATA
                            PackingFiles = GetBackupSerialPLCFiles();
                            for (int i2 = 0; i2 < PackingFiles.Count; ++i2)
                            {
                                string strTempFileName = PackingFiles[i2];
                                uSize += Disk.GetSize(strTempFileName);
                                if (uSize > Disk.GetFreeSpace(Paths.Dir.User))
                                {
                                    szMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                                    return false;
                                }
                            }

                            System.IO.Directory.CreateDirectory(Paths.Dir.UserTmp + "\\SPLCAData");
                            if (!DiskUI.m_FileCopyBox.ListCopyTo(PackingFiles, Paths.Dir.UserTmp + "\\SPLCAData", true, false))
                            {
                                szMsg = MMIApi.ExternalDeviceNotExist();
                                return false;
                            }


                            if ((uSize = Disk.GetSize(Paths.Dir.UserTmp + "\\SPLCAData")) > 0)
                            {
                                szSetting += "#SPLCADATA=" + uSize;
                            }
                            break;
                        #endregion
                        case Scr_SelectItem.SelectItem.ECAMDATA:
                            #region ECAMDATA
                            uSize = Disk.File.GetSize(Paths.Dir.Param + "\\ECam.xml");
                            // This item checks free space on the parameter directory, while the
                            // other items check the user directory.
                            if (uSize > Disk.GetFreeSpace(Paths.Dir.Param))
                            {
                                szMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                                return false;
                            }

                            PackingFiles.Add(Paths.Dir.Param + "\\ECam.xml");
                            System.IO.Directory.CreateDirectory(Paths.Dir.UserTmp + "\\ECamData");

                            if (!DiskUI.m_FileCopyBox.ListCopyTo(PackingFiles, Paths.Dir.UserTmp + "\\ECamData", true, false))
                            {
                                szMsg = MMIApi.ExternalDeviceNotExist();
                                return false;
                            }

                            if ((uSize = Disk.GetSize(Paths.Dir.UserTmp + "\\ECamData")) > 0)
                            {
                                szSetting += "#ECAMDATA=" + uSize;
                            }
                            break;
                        #endregion
                        case Scr_SelectItem.SelectItem.SRI_PARAMETER:
                            #region SRIPARAMETER
                            uSize = Disk.File.GetSize(Paths.Dir.Param + "\\SriParam.dat");
                            uSize += Disk.File.GetSize(Paths.Dir.Param + "\\SriReg.dat");
                            if (uSize > Disk.GetFreeSpace(Paths.Dir.User))
                            {
                                szMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                                return false;
                            }

                            PackingFiles.Add(Paths.Dir.Param + "\\SriParam.dat");
                            PackingFiles.Add(Paths.Dir.Param + "\\SriReg.dat");

                            Disk.Dir.CheckAndCreate(Paths.Dir.UserTmp + "\\SriParameter");

                            if (!DiskUI.m_FileCopyBox.ListCopyTo(PackingFiles, Paths.Dir.UserTmp + "\\SriParameter", true, false))
                            {
                                szMsg = MMIApi.ExternalDeviceNotExist();
                                return false;
                            }

                            uSize = Disk.Dir.GetSize(Paths.Dir.UserTmp + "\\SriParameter");

                            if (uSize > 0)
                            {
                                szSetting += "#SRIPARAMETER=" + uSize;
                            }
                            break;
                        #endregion
                        case Scr_SelectItem.SelectItem.OBMETEC:
                            #region 完整備份
                            // A full backup is handed to SB.LocalBackup with the chosen name and
                            // folder and returns at once, skipping later items and the archive
                            // step below.
                            Calleno.MMICommon.Install_Backup.SB.LocalBackup(FileDialogBox.SelectedFileName, FileDialogBox.SelectedDirPath, ref szMsg);
                            if (szMsg.Length != 0)
                                return false;

                            // The DoAbout button turns orange when SB.bCanRestoreInternalDisk is
                            // false or Ver.Client() differs from Ver.Kernel(); otherwise it goes
                            // back to the default control color.
                            if (!Calleno.MMICommon.Install_Backup.SB.bCanRestoreInternalDisk || Ver.Client() != Ver.Kernel())
                            {
                                CustomApi.Fbr_FunctionKey.Button["DoAbout"].BackColor = Color.Orange;
                            }
                            else
                            {
                                CustomApi.Fbr_FunctionKey.Button["DoAbout"].BackColor = SystemColors.Control;
                            }
                            return true;
                            #endregion
                        default:
                            break;
                    }//switch(i)
                }
            }

            if (szMsg.Length != 0)
            {
                return false;
            }

            List<string> FileNames = new List<string>();
            Calleno.MMICommon.Tools.Disk.GetAllSubFiles(FileNames, Paths.Dir.UserTmp);

            string[] ZipFiles = FileNames.ToArray();
            string[] ZipPackages = new string[ZipFiles.Length];
            for (int i = 0; i < ZipPackages.Length; ++i)
            {
                // The entry name is everything after the first "Tmp" in the path plus one
                // separator. Example: with a staging folder \DiskC\User\Tmp,
                // \DiskC\User\Tmp\Ladder\cnc.lad gives Ladder\cnc.lad.
                ZipPackages[i] = ZipFiles[i].Substring(ZipFiles[i].IndexOf("Tmp") + 4);
            }

            string strCRC = "";
            string szDeskFile = FileDialogBox.SelectedDirPath + "\\" + szFile;
            // If a file already exists at the target name, its CRC must be computable, or the
            // backup stops before compressing.
            if (File.Exists(szDeskFile))
            {
                bool bRetCRC = Disk.File.GetCRC(szDeskFile, ref strCRC);
                if (!bRetCRC)
                {
                    szMsg = ResMap.Lookup("MMI::Common::CalCRCFail");
                    return false;
                }
            }

            ZipBox ZipFunc = new ZipBox();
            string SysZipMsg = "";
            szDeskFile = FileDialogBox.SelectedDirPath + "\\" + szFile;
            ZipFunc.PutContext(ResMap.Lookup("MMI::Zip") + szDeskFile);
            SysZipMsg = ZipFunc.Compress(ZipFiles, ZipPackages, szDeskFile, 5, FileDialogBox.FileComment + szSetting);
            if (SysZipMsg.Length != 0)
            {
                szMsg = SysZipMsg;
                return false;
            }

            string StrCRCAfter = "";
            bool bRetCRCAfter = Disk.File.GetCRC(szDeskFile, ref StrCRCAfter);
            if (!bRetCRCAfter)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Common::CalCRCFail"));
                return false;
            }
            string szDestFileName = Disk.File.Name(szDeskFile);
            // "CRC" in the name returned by Disk.File.Name is replaced by the new archive's
            // checksum. Example: a name part of Bk_CRC becomes Bk_<crc>.zip.
            szDestFileName = szDestFileName.Replace("CRC", StrCRCAfter);

            string szNewFolder = FileDialogBox.SelectedDirPath + "\\" + szDestFileName + ".zip";

            // An existing file with the final name is removed first so the move can take its
            // place.
            Disk.File.CheckAndRemove(szNewFolder);
            Disk.File.CheckAndMove(szDeskFile, szNewFolder);
            return true;
            #endregion
        }

        /// <summary>
        /// Local restore from extracted data in UserTmp. Selected items add entries to the package
        /// lists; macro files are copied straight into the macro folder and driver parameters are
        /// restored at once. A single PrepareCncInstallPackage call then builds the package and
        /// sets autorun. Any failure clears bReset and returns false. The caller has already
        /// checked the selection list for null.
        /// </summary>
        private bool LocalSysDataInstall(ref bool bReset, ref string szErrMsg)
        {
            bool[] bSelectList = Scr_SelectItem.GetSelectItemList();

            List<string> PackingFiles = new List<string>();
            List<string> DisplayFiles = new List<string>();

            if (!File.Exists(Paths.Dir.UserTmp + "\\StartInstall.txt"))
            {
                // StartInstall.txt exists in UserTmp while items are being packed and is deleted
                // after the loop; early returns leave it for the caller's UserTmp cleanup.
                FileStream fsStartInstall = File.Open(Paths.Dir.UserTmp + "\\StartInstall.txt", FileMode.Create);
                fsStartInstall.Close();
            }

            // Only the macro step adds its name here. Example: after Macro the text is "(Macro,",
            // and a later failure appends InstallPart + "(Macro" + ")". Before that, Remove on "("
            // leaves "", so the suffix is InstallPart followed by ")".
            string szFailInstallItem = "(";

            for (int i = 0; i < bSelectList.Length; i++)
            {
                List<string> FileList = new List<string>();
                if (i == System.Convert.ToInt32(Scr_SelectItem.SelectItem.PLC) && bSelectList[i])
                {
                    if (!PackageLadderForInstall(Paths.Dir.UserTmp, ref szErrMsg, ref bReset, ref PackingFiles, ref DisplayFiles))
                    {
                        bReset = false;
                        return false;
                    }
                }
                else if (i == System.Convert.ToInt32(Scr_SelectItem.SelectItem.PARAMETER) && bSelectList[i])
                {
                    if (!PackageParamForInstall(Paths.Dir.UserTmp, ref szErrMsg, ref bReset, ref PackingFiles, ref DisplayFiles))
                    {
                        szErrMsg += "TT," + ResMap.Lookup("MMI::Setup::InstallPart") + szFailInstallItem.Remove(szFailInstallItem.Length - 1, 1) + ")";
                        bReset = false;
                        return false;
                    }

                    // Disk.txt from the registry backup is read during the parameter step, so a
                    // registry step later in the loop targets the disk recorded at backup time.
                    if (System.IO.File.Exists(Paths.Dir.UserTmp + "\\Registry\\Disk.txt"))
                    {
                        System.IO.StreamReader swDisk = new StreamReader(Paths.Dir.UserTmp + "\\Registry\\Disk.txt");
                        m_szTargetUserDisk = swDisk.ReadLine();
                        swDisk.Close();
                    }
                }
                else if (i == System.Convert.ToInt32(Scr_SelectItem.SelectItem.PARAMETEREXT) && bSelectList[i])
                {
                    if (!PackageParamExForInstall(Paths.Dir.UserTmp, ref szErrMsg, ref bReset, ref PackingFiles, ref DisplayFiles))
                    {
                        szErrMsg += "," + ResMap.Lookup("MMI::Setup::InstallPart") + szFailInstallItem.Remove(szFailInstallItem.Length - 1, 1) + ")";
                        bReset = false;
                        return false;
                    }
                }
                else if (i == System.Convert.ToInt32(Scr_SelectItem.SelectItem.MACRO) && bSelectList[i])
                {
                    //移除原本的Macro資料夾,進行清除檔案動作在本地端先準備好 之後進行packaging
                    if (System.IO.Directory.Exists(Paths.Dir.UserTmp + @"\Macro"))
                        if (!BackupInstallAction(EAction.Install, "Macro", Paths.Dir.UserTmp + @"\Macro", ref bReset, ref szErrMsg, null, true, true))
                        {
                            szErrMsg += "," + ResMap.Lookup("MMI::Setup::InstallPart") + szFailInstallItem.Remove(szFailInstallItem.Length - 1, 1) + ")";
                            bReset = false;
                            return false;
                        }

                    if (!PackageAlarmMacroForInstall(Paths.Dir.UserTmp, ref szErrMsg, ref bReset, ref PackingFiles, ref DisplayFiles))
                    {
                        szErrMsg += "," + ResMap.Lookup("MMI::Setup::InstallPart") + szFailInstallItem.Remove(szFailInstallItem.Length - 1, 1) + ")";
                        bReset = false;
                        return false;
                    }
                    szFailInstallItem += ResMap.Lookup("MMI::Common::Macro") + ",";
                }
                else if (i == System.Convert.ToInt32(Scr_SelectItem.SelectItem.REGISTRY) && bSelectList[i])
                {
                    if (!PackageRegistryForInstall(Paths.Dir.UserTmp, ref szErrMsg, ref bReset, ref PackingFiles, ref DisplayFiles))
                    {
                        szErrMsg += "," + ResMap.Lookup("MMI::Setup::InstallPart") + szFailInstallItem.Remove(szFailInstallItem.Length - 1, 1) + ")";
                        bReset = false;
                        return false;
                    }
                }

                else if (i == System.Convert.ToInt32(Scr_SelectItem.SelectItem.OCRES) && bSelectList[i])
                {
                    if (!LocalOCResInstall(Paths.Dir.UserTmp, ref szErrMsg, ref bReset, ref PackingFiles, ref DisplayFiles))
                    {
                        szErrMsg += "," + ResMap.Lookup("MMI::Setup::InstallPart") + szFailInstallItem.Remove(szFailInstallItem.Length - 1, 1) + ")";
                        bReset = false;
                        return false;
                    }
                }

                else if (i == System.Convert.ToInt32(Scr_SelectItem.SelectItem.DRIVERPARAM) && bSelectList[i])
                {
                    // Driver parameters are restored immediately from UserTmp\DriverParameter
                    // rather than packaged, so they are applied even if a later item fails.
                    if (!SerialParamRestore.RestoreSerialParam(string.Format(@"{0}\DriverParameter", Paths.Dir.UserTmp), ref szErrMsg))
                    {
                        szErrMsg += "," + ResMap.Lookup("MMI::Setup::InstallPart") + szFailInstallItem.Remove(szFailInstallItem.Length - 1, 1) + ")";
                        bReset = false;
                        return false;
                    }
                }


                else if (i == System.Convert.ToInt32(Scr_SelectItem.SelectItem.AUTHODATA) && bSelectList[i])
                {
                    if (!PrepareAuthoFileForPackage(Paths.Dir.UserTmp, ref szErrMsg, ref bReset, ref PackingFiles, ref DisplayFiles))
                    {
                        szErrMsg += "," + ResMap.Lookup("MMI::Setup::InstallPart") + szFailInstallItem.Remove(szFailInstallItem.Length - 1, 1) + ")";
                        bReset = false;
                        return false;
                    }
                }
                else if (i == System.Convert.ToInt32(Scr_SelectItem.SelectItem.SPLCADATA) && bSelectList[i])
                {
                    if (!PackageSPLCAParamForInstall(Paths.Dir.UserTmp, ref szErrMsg, ref bReset, ref PackingFiles, ref DisplayFiles))
                    {
                        szErrMsg += "," + ResMap.Lookup("MMI::Setup::InstallPart") + szFailInstallItem.Remove(szFailInstallItem.Length - 1, 1) + ")";
                        bReset = false;
                        return false;
                    }
                }
                else if (i == System.Convert.ToInt32(Scr_SelectItem.SelectItem.ECAMDATA) && bSelectList[i])
                {
                    if (!PackageECamDataForInstall(Paths.Dir.UserTmp, ref szErrMsg, ref bReset, ref PackingFiles, ref DisplayFiles))
                    {
                        szErrMsg += "," + ResMap.Lookup("MMI::Setup::InstallPart") + szFailInstallItem.Remove(szFailInstallItem.Length - 1, 1) + ")";
                        bReset = false;
                        return false;
                    }
                }
                else if (i == System.Convert.ToInt32(Scr_SelectItem.SelectItem.SRI_PARAMETER) && bSelectList[i])
                {
                    if (!PackageSriParamForInstall(Paths.Dir.UserTmp, ref szErrMsg, ref bReset, ref PackingFiles, ref DisplayFiles))
                    {
                        szErrMsg += "TT," + ResMap.Lookup("MMI::Setup::InstallPart") + szFailInstallItem.Remove(szFailInstallItem.Length - 1, 1) + ")";
                        bReset = false;
                        return false;
                    }

                    if (System.IO.File.Exists(Paths.Dir.UserTmp + "\\Registry\\Disk.txt"))
                    {
                        System.IO.StreamReader swDisk = new StreamReader(Paths.Dir.UserTmp + "\\Registry\\Disk.txt");
                        m_szTargetUserDisk = swDisk.ReadLine();
                        swDisk.Close();
                    }
                }
                FileList.Clear();
            }
            Disk.File.CheckAndRemove(Paths.Dir.UserTmp + "\\StartInstall.txt");

            // The package is built only when both lists have entries; a restore with nothing
            // packable returns true without changing autorun.
            if (PackingFiles.Count > 0 && DisplayFiles.Count > 0)
            {
                if (!PrepareCncInstallPackage(Paths.Dir.UserTmp, ref szErrMsg, ref bReset, ref PackingFiles, ref DisplayFiles))
                {
                    szErrMsg += "," + ResMap.Lookup("MMI::Setup::InstallPart") + szFailInstallItem.Remove(szFailInstallItem.Length - 1, 1) + ")";
                    bReset = false;
                    return false;
                }
            }

            return true;
        }
        #endregion
        #endregion

        #region Local Backup/Install Rule

        /// <summary>
        /// Dump目前Alarm Text與History Alarm。
        /// </summary>
        /// <param name="szDestFolder">存放資料夾。</param>
        /// <returns></returns>
        private string DumpHistAlarmText(string szDestFolder)
        {
            // Each history alarm becomes one line via MMIApi.AlarmInfo in
            // <folder>\Tmp\HistoryAlarm\Histalm.txt. The text is buffered in memory so its length
            // can be checked against free space before writing. Returns "" on success or the error
            // text; a null history gives an empty file.
            TAlarmInfo[] cncAlarmInfo = null;

            cncAlarmInfo = Cnc.Alarm.GetHistory();
            System.IO.Directory.CreateDirectory(szDestFolder + "\\Tmp\\HistoryAlarm");
            string szMsg = "";
            MemoryStream ms = new MemoryStream();
            using (StreamWriter sw = new StreamWriter(ms))
            {
                if (cncAlarmInfo != null)
                {
                    for (int i = 0; i < cncAlarmInfo.Length; i++)
                    {
                        sw.WriteLine(MMIApi.AlarmInfo(true, cncAlarmInfo[i]));
                    }
                }
                if (Convert.ToUInt64(ms.Length) > Disk.GetFreeSpace(szDestFolder))
                {
                    szMsg = szDestFolder + "\\Tmp\\HistoryAlarm " + ResMap.Lookup("MMI::Common::LeakMemory");
                    sw.Flush();
                    sw.Close();
                    ms.Close();
                    return szMsg;
                }
                else
                {
                    sw.Flush();
                    FileStream fs = File.Open(szDestFolder + "\\Tmp\\HistoryAlarm\\Histalm.txt", FileMode.OpenOrCreate);
                    ms.WriteTo(fs);
                    fs.Close();
                    sw.Close();
                    ms.Close();
                }
            }
            return szMsg;
        }

        /// <summary>
        /// Dump目前Pedding Alarm與History Alarm。
        /// </summary>
        /// <param name="szDestFolder">存放資料夾。</param>
        /// <returns></returns>
        private string DumpPeddingAlarmText(string szDestFolder)
        {
            // Same steps as DumpHistAlarmText, but for Cnc.Alarm.GetPending() written to
            // Actalm.txt in the same folder.
            TAlarmInfo[] cncAlarmInfo = null;

            cncAlarmInfo = Cnc.Alarm.GetPending();
            System.IO.Directory.CreateDirectory(szDestFolder + "\\Tmp\\HistoryAlarm");
            string szMsg = "";
            MemoryStream ms = new MemoryStream();
            using (StreamWriter sw = new StreamWriter(ms))
            {
                if (cncAlarmInfo != null)
                {
                    for (int i = 0; i < cncAlarmInfo.Length; i++)
                    {
                        sw.WriteLine(MMIApi.AlarmInfo(true, cncAlarmInfo[i]));
                    }
                }
                if (Convert.ToUInt64(ms.Length) > Disk.GetFreeSpace(szDestFolder))
                {
                    szMsg = szDestFolder + "\\Tmp\\HistoryAlarm " + ResMap.Lookup("MMI::Common::LeakMemory");
                    sw.Flush();
                    sw.Close();
                    ms.Close();
                    return szMsg;
                }
                else
                {
                    sw.Flush();
                    FileStream fs = File.Open(szDestFolder + "\\Tmp\\HistoryAlarm\\Actalm.txt", FileMode.OpenOrCreate);
                    ms.WriteTo(fs);
                    fs.Close();
                    sw.Close();
                    ms.Close();
                }
            }
            return szMsg;
        }

        /// <summary>
        /// 備份OCRes
        /// </summary>
        /// <param name="szDesPath">備份到指定資料夾下的OCRes底下,所以必須輸入指定的資料夾名稱</param>
        /// <param name="szMsg">傳回訊息</param>
        /// <returns>備份結果成功或者不成功</returns>
        private bool LocalOCResBackup(string szDesPath, ref string szMsg)
        {
            // Copies the whole Paths.Res.Maker.Root folder into <szDesPath>\Tmp. It then deletes
            // from that copy each folder's AlarmPLC, AlarmMacro, ParamExt and ParamExt_RBit string
            // files; these same files are collected by the PLC, Macro and ParameterExt items. A
            // missing root fails with DirNotExistent.
            ulong uSize = 0;
            List<string> PackingFiles = new List<string>();

            string szProductDir = Paths.Res.Maker.Root;

            Disk.Dir.CheckAndCreate(szDesPath + @"\Tmp\OCRes");

            if (Directory.Exists(szProductDir))
            {
                uSize = Disk.Dir.GetSize(szProductDir);
                //檢查磁碟空間
                if (uSize > Disk.GetFreeSpace(szDesPath))
                {
                    szMsg = ResMap.Lookup("MMI::Common::LeakMemory");
                    return false;
                }
                PackingFiles.Add(szProductDir);

                if (!DiskUI.m_FileCopyBox.ListCopyTo(PackingFiles, szDesPath + "\\Tmp", true, false))
                {
                    szMsg = MMIApi.ExternalDeviceNotExist();
                    return false;
                }
                DirectoryInfo DirInfo = new DirectoryInfo(szProductDir);
                DirectoryInfo[] DirList = DirInfo.GetDirectories();
                string[] Language = new string[] { 
                        "AlarmPLC",
                        "AlarmMacro",
                        "ParamExt",
                        "ParamExt_RBit"
                    };

                for (int i = 0; i < DirList.Length; ++i)
                {
                    DirectoryInfo dir = DirList[i];
                    string DirName = dir.Name;
                    string TempDIR = dir.Name;

                    if (Str.Equ(DirName, "common"))
                        TempDIR = "COM";

                    // Example: folder common gives Tmp\OCRes\common\String\ with the suffix
                    // _COM.xml, so AlarmPLC_COM.xml and the other three names are removed there.
                    string szPATH = szDesPath + @"\Tmp\OCRes\" + DirName + @"\String\";
                    string szTail = "_" + TempDIR + ".xml";
                    for (int j = 0; j < Language.Length; ++j)
                    {
                        string szFileName = Language[j];
                        Disk.File.CheckAndRemove(szPATH + szFileName + szTail);
                    }
                }

                return true;
            }
            else
            {
                szMsg = szProductDir + " " + ResMap.Lookup("MMI::Setup::DirNotExistent");
                return false;
            }
        }

        /// <summary>
        /// 從目前的目錄中備份OCRes到Package.
        /// </summary>
        /// <param name="szSrcPath">來源目錄。</param>
        /// <param name="szMsg">錯誤訊息。</param>
        /// <param name="bReset">設定重開機選項。</param>
        /// <param name="PackingFiles">要備份的檔案或目錄路徑清單。</param>
        /// <param name="DisplayFiles">備份時在package中顯示的路徑清單。</param>
        /// <returns></returns>
        private bool LocalOCResInstall(string szSrcPath, ref string szMsg, ref bool bReset, ref List<string> PackingFiles, ref List<string> DisplayFiles)
        {
            // Every file under <src>\OCRes maps to Paths.Res.RootDir (leading backslash removed)
            // plus the path from the first "OCRes" onward. Any listed file missing fails the step.
            // Plugin files are then added and the reset flag is always set.
            string szDestPath = Paths.Res.RootDir;
            List<string> FileList = new List<string>();

            Disk.GetAllSubFiles(FileList, szSrcPath + "\\OCRes");


            if (szDestPath.Length != 0)
            {
                RemoveHeadSlash(ref szDestPath);
                for (int i = 0; i < FileList.Count; i++)
                {
                    string szFileName = FileList[i];
                    if (!File.Exists(szFileName))
                    {
                        szMsg = szFileName + " " + ResMap.Lookup("MMI::Setup::Msg_FileNotFound");
                        return false;
                    }

                    PackingFiles.Add(szFileName);
                    DisplayFiles.Add(szDestPath + "\\" + szFileName.Substring(szFileName.IndexOf("OCRes")));
                }

                // The plugin step's result is ignored; it returns false when no Plugin folder
                // exists, which leaves the lists unchanged.
                LocalPluginInstall(szSrcPath, ref szMsg, ref bReset, ref PackingFiles, ref DisplayFiles);
                bReset = true;
                return true;
            }
            else
            {
                szMsg = szSrcPath + @"\OCRes " + ResMap.Lookup("MMI::Setup::NotFindRegStr");
                return false;
            }
        }

        /// <summary>
        /// 從目前的目錄中備份Plugin到Package.
        /// </summary>
        /// <param name="szSrcPath">來源目錄。</param>
        /// <param name="szMsg">錯誤訊息。</param>
        /// <param name="bReset">設定重開機選項。</param>
        /// <param name="PackingFiles">要備份的檔案或目錄路徑清單。</param>
        /// <param name="DisplayFiles">備份時在package中顯示的路徑清單。</param>
        /// <returns></returns>
        private bool LocalPluginInstall(string szSrcPath, ref string szMsg, ref bool bReset, ref List<string> PackingFiles, ref List<string> DisplayFiles)
        {
            // Plugin.config goes to Common\Plugin\config and every other file in <src>\Plugin goes
            // to Common\Plugin\Dll, both under the maker resource root without its leading
            // backslash.
            string szDestPath = Paths.Res.Maker.Root;

            if (System.IO.Directory.Exists(szSrcPath + "\\Plugin"))
            {
                if (szDestPath.Length != 0)
                {
                    RemoveHeadSlash(ref szDestPath);
                    string PluginPath = szDestPath + "\\Common\\Plugin";

                    DirectoryInfo di = new DirectoryInfo(szSrcPath + "\\Plugin");
                    foreach (System.IO.FileInfo fi in di.GetFiles("*"))
                    {
                        if (fi.Name != "Plugin.config")
                        {
                            PackingFiles.Add(szSrcPath + "\\Plugin\\" + fi.Name);
                            DisplayFiles.Add(PluginPath + "\\Dll\\" + fi.Name);
                        }
                        else
                        {
                            PackingFiles.Add(szSrcPath + "\\Plugin\\Plugin.config");
                            DisplayFiles.Add(PluginPath + "\\config\\Plugin.config");
                        }
                    }
                    bReset = true;
                    return true;
                }
                else
                {
                    szMsg = @"\System " + ResMap.Lookup("MMI::Common::NotFindRegStr");
                    return false;
                }
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// 從目前的目錄中備份Ladder到Package.
        /// </summary>
        /// <param name="szSrcPath">來源目錄。</param>
        /// <param name="szMsg">錯誤訊息。</param>
        /// <param name="bReset">設定重開機選項。</param>
        /// <param name="PackingFiles">要備份的檔案或目錄路徑清單。</param>
        /// <param name="DisplayFiles">備份時在package中顯示的路徑清單。</param>
        /// <returns></returns>
        private bool PackageLadderForInstall(string szSrcPath, ref string szMsg, ref bool bReset, ref List<string> PackingFiles, ref List<string> DisplayFiles)
        {
            // Needs Ladder\cnc.lad in the source and maps it to the system folder's
            // Ladder\cnc.lad. For each folder under OCRes, an AlarmPLC_<suffix>.xml found in the
            // same Ladder folder is added too, which is where both backup paths put those files.
            string InstallPath = Paths.Res.RootDir;
            string szDestPath = Paths.CncDir.Sys;

            if (System.IO.File.Exists(szSrcPath + "\\Ladder\\cnc.lad"))
            {
                if (szDestPath.Length != 0 && InstallPath.Length != 0)
                {
                    RemoveHeadSlash(ref szDestPath);
                    RemoveHeadSlash(ref InstallPath);

                    string szOCResPath = InstallPath + @"\OCRes";

                    PackingFiles.Add(szSrcPath + @"\Ladder\cnc.lad");
                    DisplayFiles.Add(szDestPath + @"\Ladder\cnc.lad");

                    DirectoryInfo DirInfo = new DirectoryInfo(InstallPath + @"\OCRes");
                    foreach (DirectoryInfo dir in DirInfo.GetDirectories())
                    {
                        string szFolderName = dir.Name;
                        if (Str.Equ(szFolderName, "common"))
                            szFolderName = "COM";

                        string szSribeFile = szSrcPath + @"\Ladder\AlarmPLC_" + szFolderName + ".xml";
                        if (System.IO.File.Exists(szSribeFile))
                        {
                            PackingFiles.Add(szSribeFile);
                            DisplayFiles.Add(szOCResPath + @"\" + dir.Name + @"\String\AlarmPLC_" + szFolderName + ".xml");
                        }
                    }

                    bReset = true;
                    return true;
                }
                else
                {
                    szMsg = @"\System " + ResMap.Lookup("MMI::Common::NotFindRegStr");
                }
            }
            else
            {
                szMsg = szSrcPath + "\\Ladder\\cnc.lad " + ResMap.Lookup("MMI::Setup::Msg_FileNotFound");
            }

            return false;
        }

        /// <summary>
        /// 從目前的目錄安裝AlarmMacro到Package.
        /// </summary>
        /// <param name="szSrcPath">來源目錄。</param>
        /// <param name="szMsg">錯誤訊息。</param>
        /// <param name="bReset">設定重開機選項。</param>
        /// <param name="PackingFiles">要備份的檔案或目錄路徑清單。</param>
        /// <param name="DisplayFiles">備份時在package中顯示的路徑清單。</param>
        /// <returns></returns>
        private bool PackageAlarmMacroForInstall(string szSrcPath, ref string szMsg, ref bool bReset, ref List<string> PackingFiles, ref List<string> DisplayFiles)
        {
            // A missing AlarmMacro folder is not an error: the method returns true with no entries
            // and the reset flag untouched.
            if (System.IO.Directory.Exists(szSrcPath + "\\AlarmMacro"))
            {
                string InstallPath = Paths.Res.RootDir;
                List<string> FileList = new List<string>();
                Disk.GetAllSubFiles(FileList, szSrcPath + "\\AlarmMacro");

                for (int i = 0; i < FileList.Count; i++)
                {
                    string szFileName = FileList[i];

                    if (InstallPath.Length != 0)
                    {
                        RemoveHeadSlash(ref InstallPath);

                        if (!File.Exists(szFileName))
                        {
                            szMsg = szFileName + " " + ResMap.Lookup("MMI::Setup::Msg_FileNotFound");
                            return false;
                        }

                        string szPackItem = "";
                        string szLang = "";
                        // "AlarmMacro_" is 11 characters. The suffix COM maps to the Common folder
                        // with the file name kept as _COM; any other suffix is used for both.
                        // Example: AlarmMacro_ENG.xml goes to OCRes\ENG\String\AlarmMacro_ENG.xml.
                        if (szFileName.IndexOf("AlarmMacro_") > -1)
                        {
                            int nIndex = szFileName.IndexOf("AlarmMacro_") + 11;
                            szPackItem = szFileName.Substring(nIndex, szFileName.LastIndexOf(".") - nIndex);
                            szLang = szPackItem;
                            if (szPackItem == "COM")
                            {
                                szPackItem = "Common";
                                szLang = "COM";
                            }

                            PackingFiles.Add(szFileName);
                            DisplayFiles.Add(InstallPath + "\\OCRes\\" + szPackItem + "\\String\\AlarmMacro_" + szLang + ".xml");
                        }
                    }
                    else
                    {
                        szMsg = @"\Shared " + ResMap.Lookup("MMI::Common::NotFindRegStr");
                        return false;
                    }
                }

                bReset = true;
            }
            return true;
        }

        /// <summary>
        /// 從目前的目錄安裝Param到Package.
        /// </summary>
        /// <param name="szSrcPath">來源目錄。</param>
        /// <param name="szMsg">錯誤訊息。</param>
        /// <param name="bReset">設定重開機選項。</param>
        /// <param name="PackingFiles">要備份的檔案或目錄路徑清單。</param>
        /// <param name="DisplayFiles">備份時在package中顯示的路徑清單。</param>
        /// <returns></returns>
        private bool PackageParamForInstall(string szSrcPath, ref string szMsg, ref bool bReset, ref List<string> PackingFiles, ref List<string> DisplayFiles)
        {

            // param.dat maps to <system folder>\Data\param.dat, and a missing file fails the step
            // with its path in the message.
            string InstallPath = Paths.CncDir.Sys;
            if (System.IO.File.Exists(szSrcPath + "\\Parameter\\param.dat"))
            {
                if (InstallPath.Length != 0)
                {
                    RemoveHeadSlash(ref InstallPath);

                    PackingFiles.Add(szSrcPath + "\\Parameter\\param.dat");
                    DisplayFiles.Add(InstallPath + "\\Data\\param.dat");

                    bReset = true;

                    return true;
                }
                else
                {
                    szMsg = @"\System " + ResMap.Lookup("MMI::Common::NotFindRegStr");
                }
            }
            else
            {
                szMsg = szSrcPath + "\\Parameter\\param.dat " + ResMap.Lookup("MMI::Setup::Msg_FileNotFound");
            }

            return false;
        }

        /// <summary>
        /// 從目前的目錄安裝ParamExt到Package.
        /// </summary>
        /// <param name="szSrcPath">來源目錄。</param>
        /// <param name="szMsg">錯誤訊息。</param>
        /// <param name="bReset">設定重開機選項。</param>
        /// <param name="PackingFiles">要備份的檔案或目錄路徑清單。</param>
        /// <param name="DisplayFiles">備份時在package中顯示的路徑清單。</param>
        /// <returns></returns>
        private bool PackageParamExForInstall(string szSrcPath, ref string szMsg, ref bool bReset, ref List<string> PackingFiles, ref List<string> DisplayFiles)
        {
            string szPATH = "";
            if (System.IO.Directory.Exists(szSrcPath + "\\ParameterExt"))
            {
                string InstallPath = Paths.Res.RootDir;
                List<string> FileList = new List<string>();
                Disk.GetAllSubFiles(FileList, szSrcPath + "\\ParameterExt");

                for (int i = 0; i < FileList.Count; i++)
                {
                    string szFileName = FileList[i];
                    //paramext.pxt
                    if (szFileName.IndexOf("paramext.pxt") > -1)
                    {
                        szPATH = Paths.Dir.Sys;
                        if (szPATH.Length != 0)
                        {
                            RemoveHeadSlash(ref szPATH);
                            PackingFiles.Add(szSrcPath + @"\ParameterExt\paramext.pxt");
                            DisplayFiles.Add(szPATH + @"\Res\paramext.pxt");
                        }
                        else
                        {
                            szMsg = @"\System " + ResMap.Lookup("MMI::Common::NotFindRegStr");
                            return false;
                        }
                    }
                    else if (InstallPath.Length != 0)
                    {
                        RemoveHeadSlash(ref InstallPath);

                        if (!File.Exists(szFileName))
                        {
                            szMsg = szFileName + " " + ResMap.Lookup("MMI::Setup::Msg_FileNotFound");
                            return false;
                        }

                        string szPackItem = "";
                        string szLang = "";
                        // RBit is tested first because every RBit name also contains "ParamExt_".
                        // Example: ParamExt_RBit_COM.xml gives COM, placed in
                        // OCRes\Common\String\ParamExt_RBit_COM.xml.
                        if (szFileName.IndexOf("ParamExt_RBit_") > -1)
                        {
                            int nIndex = szFileName.IndexOf("ParamExt_RBit_") + 14;
                            szPackItem = szFileName.Substring(nIndex, szFileName.LastIndexOf(".") - nIndex);
                            szLang = szPackItem;
                            if (Str.Equ(szLang, "com"))
                            {
                                szLang = "Common";
                            }
                            PackingFiles.Add(szFileName);
                            DisplayFiles.Add(InstallPath + "\\OCRes\\" + szLang + "\\String\\ParamExt_RBit_" + szPackItem + ".xml");
                        }
                        else if (szFileName.IndexOf("ParamExt_") > -1)
                        {
                            int nIndex = szFileName.IndexOf("ParamExt_") + 9;
                            szPackItem = szFileName.Substring(nIndex, szFileName.LastIndexOf(".") - nIndex);
                            szLang = szPackItem;
                            if (Str.Equ(szLang, "com"))
                            {
                                szLang = "Common";
                            }
                            PackingFiles.Add(szFileName);
                            DisplayFiles.Add(InstallPath + "\\OCRes\\" + szLang + "\\String\\ParamExt_" + szPackItem + ".xml");
                        }
                    }
                    else
                    {
                        szMsg = @"\Shared " + ResMap.Lookup("MMI::Common::NotFindRegStr");
                        return false;
                    }
                }

                bReset = true;

                return true;

            }
            else
            {
                szMsg = szSrcPath + "\\ParameterExt " + ResMap.Lookup("MMI::Setup::Msg_FileNotFound");
                return false;
            }
        }

        /// <summary>
        /// 從目前的目錄安裝Registry到Package.
        /// </summary>
        /// <param name="szSrcPath">來源目錄。</param>
        /// <param name="szMsg">錯誤訊息。</param>
        /// <param name="bReset">設定重開機選項。</param>
        /// <param name="PackingFiles">要備份的檔案或目錄路徑清單。</param>
        /// <param name="DisplayFiles">備份時在package中顯示的路徑清單。</param>
        /// <returns></returns>
        private bool PackageRegistryForInstall(string szSrcPath, ref string szMsg, ref bool bReset, ref List<string> PackingFiles, ref List<string> DisplayFiles)
        {

            if (System.IO.File.Exists(szSrcPath + "\\Registry\\registry.dat"))
            {
                string szTmpDir = Paths.CncDir.User;
                RemoveHeadSlash(ref szTmpDir);
                // The target keeps the user path from its first backslash after the disk name and
                // swaps in m_szTargetUserDisk. Example: \DiskC\User becomes DiskC\User, and a
                // saved disk DiskA gives DiskA\User\registry.dat.
                szTmpDir = m_szTargetUserDisk + szTmpDir.Substring(szTmpDir.IndexOf("\\", 1));
                PackingFiles.Add(szSrcPath + "\\Registry\\registry.dat");
                DisplayFiles.Add(szTmpDir + "\\registry.dat");
                bReset = true;
                return true;
            }
            else
            {
                szMsg = szSrcPath + "\\Registry\\registry.dat " + ResMap.Lookup("MMI::Setup::Msg_FileNotFound");
            }

            return false;
        }

        /// <summary>
        /// 從目前的目錄安裝SerialPLC到Package.
        /// </summary>
        /// <param name="szSrcPath">來源目錄。</param>
        /// <param name="szMsg">錯誤訊息。</param>
        /// <param name="bReset">設定重開機選項。</param>
        /// <param name="PackingFiles">要備份的檔案或目錄路徑清單。</param>
        /// <param name="DisplayFiles">備份時在package中顯示的路徑清單。</param>
        /// <returns></returns>
        private bool PackageSPLCAParamForInstall(string szSrcPath, ref string szMsg, ref bool bReset, ref List<string> PackingFiles, ref List<string> DisplayFiles)
        {
            string szPATH = Paths.CncDir.Sys;
            // Each file whose name contains SerialPLCParam maps to <system
            // folder>\Data\SerialPLC\Param plus the path after "SPLCAData" (9 characters).
            // Example: ...\SPLCAData\SerialPLCParam1.dat ends as ...\Param\SerialPLCParam1.dat. An
            // empty folder still returns true.
            if (System.IO.Directory.Exists(szSrcPath + "\\SPLCAData"))
            {
                List<string> szSPLCPackageName = new List<string>();

                Disk.GetAllSubFiles(szSPLCPackageName, szSrcPath + "\\SPLCAData");

                for (int i = 0; i < szSPLCPackageName.Count; ++i)
                {
                    string szFileName = szSPLCPackageName[i];

                    if (szPATH.Length != 0)
                    {
                        RemoveHeadSlash(ref szPATH);

                        if (szFileName.IndexOf("SerialPLCParam") > -1)
                        {
                            PackingFiles.Add(szFileName);
                            DisplayFiles.Add(szPATH + "\\Data\\SerialPLC\\Param" + szFileName.Substring(szFileName.IndexOf("SPLCAData") + 9));

                        }
                    }
                }
                bReset = true;
                return true;

            }
            else
            {
                szMsg = szSrcPath + "\\SPLCAData\\SerialPLCParam.dat " + ResMap.Lookup("MMI::Setup::Msg_FileNotFound");
                return false;
            }
        }

        /// <summary>
        /// 從目前的目錄安裝ECam到Package.
        /// </summary>
        /// <param name="szSrcPath">來源目錄。</param>
        /// <param name="szMsg">錯誤訊息。</param>
        /// <param name="bReset">設定重開機選項。</param>
        /// <param name="PackingFiles">要備份的檔案或目錄路徑清單。</param>
        /// <param name="DisplayFiles">備份時在package中顯示的路徑清單。</param>
        /// <returns></returns>
        private bool PackageECamDataForInstall(string szSrcPath, ref string szMsg, ref bool bReset, ref List<string> PackingFiles, ref List<string> DisplayFiles)
        {
            string szPATH = Paths.CncDir.Sys;
            // If the system folder path is empty, the file is not added, but the method still
            // returns true and sets the reset flag.
            if (System.IO.File.Exists(szSrcPath + "\\ECamData\\ECam.xml"))
            {
                if (szPATH.Length != 0)
                {
                    RemoveHeadSlash(ref szPATH);
                    PackingFiles.Add(szSrcPath + "\\ECamData\\ECam.xml");
                    DisplayFiles.Add(szPATH + "\\Data\\ECam.xml");
                }
                bReset = true;
                return true;
            }
            else
            {
                szMsg = szSrcPath + "\\ECamData\\ECam.xml " + ResMap.Lookup("MMI::Setup::Msg_FileNotFound");
                return false;
            }
        }

        /// <summary>
        /// Builds the package on \DiskC from the given staging folder and points autorun at it; the
        /// result is ModifyAutoRun's, or false when packaging failed.
        /// </summary>
        private bool PrepareCncInstallPackage(string szSrcPath, ref string szMsg, ref bool bReset, ref List<string> PackingFiles, ref List<string> DisplayFiles)
        {
            string szPackageFile = PrepareSoftwareInstallPackage(szSrcPath, @"\DiskC", ref szMsg, ref bReset, ref PackingFiles, ref DisplayFiles);
            if (szPackageFile.Length == 0)
            {
                return false;
            }
            return ModifyAutoRun(@"\DiskC\" + szPackageFile);
        }

        /// <summary>
        /// Writes the OpenInstaller config into szSrcPath and adds it to the caller's lists as a
        /// root entry. It then zips everything to &lt;dest&gt;\package_.zip, deletes the config,
        /// and renames the archive to package_&lt;crc in lowercase&gt;.zip. Returns that file name,
        /// or "" with szMsg set. If writing the config throws, szMsg is set and packing continues
        /// without the config entry.
        /// </summary>
        private string PrepareSoftwareInstallPackage(string szSrcPath, string szDesFolderPath, ref string szMsg, ref bool bReset, ref List<string> PackingFiles, ref List<string> DisplayFiles)
        {
            ZipBox UnZip = new ZipBox();

            string szXML = "OpenInstallerConfigurationFile.xml";

            try
            {
                List<String> PackingDir;
                List<String> DisplayDir;
                PackingDir = new List<String>();
                DisplayDir = new List<String>();
                PackingDir.Add("DiskC");
                DisplayDir.Add(@"\DiskC");

                PackingDir.Add("DiskA");
                DisplayDir.Add(@"\DiskA");

                PackingDir.Add("DiskC2");
                DisplayDir.Add(@"\DiskC2");
                // Archive folders DiskC, DiskA and DiskC2 are mapped recursively to the same-named
                // root folders. This is why the display names are absolute targets without their
                // leading backslash. The registry section is left empty.
                PrepareConfigFile(szSrcPath, "OpenCNC Application", PackingDir, DisplayDir, FillEmptyRegistry);

                if (!File.Exists(szSrcPath + "\\" + szXML))
                {
                    szMsg = szSrcPath + "\\" + szXML + " " + ResMap.Lookup("MMI::Setup::Msg_FileNotFound");
                    return "";
                }
                PackingFiles.Add(szSrcPath + "\\" + szXML);
                DisplayFiles.Add(szXML);
            }
            catch
            {
                szMsg = szSrcPath + "\\" + szXML + " " + ResMap.Lookup("MMI::Setup::LstXMLFail");
            }

            string[] PackageNames = PackingFiles.ToArray();
            string[] DisplayNames = DisplayFiles.ToArray();

            string SysZipMsg = "";
            UnZip.PutTitle(ResMap.Lookup("MMI::Restore::MsgTitle"));
            UnZip.PutContext(ResMap.Lookup("MMI::Setup::CNCData"));

            if ((SysZipMsg = UnZip.Compress(PackageNames, DisplayNames, szDesFolderPath + @"\package_.zip", 5, "")).Length != 0)
            {
                szMsg = SysZipMsg;
                return "";
            }

            Disk.File.CheckAndRemove(szSrcPath + "\\" + szXML);

            string szCRC = "";
            bool bRetTCRC = Disk.File.GetCRC(szDesFolderPath + @"\package_.zip", ref szCRC);
            if (!bRetTCRC)
            {
                szMsg = ResMap.Lookup("MMI::Common::CalCRCFail");
                return "";
            }

            // Example: a checksum of 1A2B gives package_1a2b.zip in the target folder, and that
            // name (without the folder) is returned.
            Disk.File.CheckAndMove(szDesFolderPath + @"\package_.zip", szDesFolderPath + @"\package_" + szCRC.ToLower() + ".zip");

            bReset = true;
            return "package_" + szCRC.ToLower() + ".zip";

        }

        /// <summary>
        /// Supplies an empty WindowsRegistry element so packages built from data files carry no
        /// registry keys.
        /// </summary>
        private XmlElement FillEmptyRegistry(XmlDocument TargetXML)
        {
            return TargetXML.CreateElement("WindowsRegistry");
        }

        /// <summary>
        /// Saves &lt;OpenInstaller&gt;&lt;Install name version="0.0.0"&gt; with one recursive
        /// Directory element per source/destination pair, followed by the element from ptrDumpFunc,
        /// to szDirPath\OpenInstallerConfigurationFile.xml. The two lists are read by the same
        /// index, so DisplayDir needs at least as many entries as PackingDir.
        /// </summary>
        private static void PrepareConfigFile(string szDirPath, string szName, List<String> PackingDir, List<String> DisplayDir, DumpRegistryKeys ptrDumpFunc)
        {
            // 建立一個新的XML檔
            XmlDocument xmlDoc = new XmlDocument();

            

            #region 產生XML內容

            XmlElement OpenInstaller = xmlDoc.CreateElement("OpenInstaller"); //建立根目錄

            xmlDoc.AppendChild(OpenInstaller); //把内容附加到根目錄底下

            XmlNode Install = xmlDoc.CreateElement("Install");

            XmlAttribute InstallName = xmlDoc.CreateAttribute("name");
            InstallName.Value = szName;

            XmlAttribute InstallVersion = xmlDoc.CreateAttribute("version");
            InstallVersion.Value = "0.0.0";

            Install.Attributes.Append(InstallName);
            Install.Attributes.Append(InstallVersion);

            for (int i = 0; i < PackingDir.Count; ++i)
            {
                XmlNode Directory = xmlDoc.CreateElement("Directory");

                XmlAttribute Source = xmlDoc.CreateAttribute("source");
                Source.Value = PackingDir[i];

                XmlAttribute Destination = xmlDoc.CreateAttribute("destination");
                Destination.Value = DisplayDir[i];

                XmlAttribute Recursive = xmlDoc.CreateAttribute("recursive");
                Recursive.Value = "True";

                Install.AppendChild(Directory);
                Directory.Attributes.Append(Source);
                Directory.Attributes.Append(Destination);
                Directory.Attributes.Append(Recursive);

                // Appending a node that is already a child moves it to the end; it is already
                // last, so each pair still yields exactly one Directory element.
                Install.AppendChild(Directory);
            }

            OpenInstaller.AppendChild(Install);

            XmlNode Registry = ptrDumpFunc(xmlDoc);
            OpenInstaller.AppendChild(Registry);

            #endregion

            string SrcPath = szDirPath + @"\OpenInstallerConfigurationFile.xml";

            xmlDoc.Save(SrcPath);

        }

        /// <summary>
        /// 進行Windows資料夾及機碼依賴性打包
        /// </summary>
        /// <param name="szDirPath">欲輸出路徑</param>
        /// <param name="szName">軟體名稱</param>
        /// <param name="szPackageFile">輸出之檔名</param>
        /// <returns>是否打包成功</returns> 
        private bool PackCncPackage(string szDirPath, string szName, ref string szPackageFile)
        {
            // Only the Windows archive folder is mapped, to \Windows. The registry comes from
            // CE.RegKey.DumpCNC, and the top-level files of Shared\Windows are packed under
            // Windows\. The checksum is used as returned, not lowercased. szPackageFile receives
            // the full path of the renamed package.
            List<String> PackingDir;
            List<String> DisplayDir;

            PackingDir = new List<String>();
            DisplayDir = new List<String>();

            PackingDir.Add("Windows");
            DisplayDir.Add(@"\Windows");

            PrepareConfigFile(szDirPath, szName, PackingDir, DisplayDir, Calleno.MMICommon.Tools.CE.RegKey.DumpCNC);

            string szConfigFile = szDirPath + @"\OpenInstallerConfigurationFile.xml";

            if (!System.IO.File.Exists(szConfigFile))
            {
                return false;
            }

            List<string> PackingFiles = new List<string>();
            List<string> DisplayFiles = new List<string>();

            PackingFiles.Add(szConfigFile);
            DisplayFiles.Add("OpenInstallerConfigurationFile.xml");


            DirectoryInfo SourceDir = new DirectoryInfo(Paths.Res.RootDir + "\\Shared\\Windows");
            foreach (FileInfo fiWindowsFile in SourceDir.GetFiles("*.*"))
            {
                PackingFiles.Add(fiWindowsFile.FullName);
                DisplayFiles.Add(@"Windows\" + fiWindowsFile.Name);
            }

            // The archive is first written as package_xxx.zip and renamed once its CRC is known.
            // Any file already holding the final name is removed before the move.
            string szCncPackage = szDirPath + @"\package_xxx.zip";

            ZipBox ZipFunc = new ZipBox();
            ZipFunc.PutTitle(ResMap.Lookup("MMI::Setup::ImgUpgrade::ImageSettingsTilte"));
            ZipFunc.PutContext(ResMap.Lookup("MMI::Setup::ImgUpgrade::ImageSettings"));

            if (ZipFunc.Compress(PackingFiles.ToArray(), DisplayFiles.ToArray(), szCncPackage, 5, "").Length != 0)
            {
                return false;
            }

            string szCRC = "";
            bool bRetCRC = Disk.File.GetCRC(szCncPackage, ref szCRC);

            if (!bRetCRC)
            {
                return false;
            }
            szPackageFile = szDirPath + "\\package_" + szCRC + ".zip";

            Disk.File.CheckAndRemove(szConfigFile);
            Disk.File.CheckAndRemove(szPackageFile);
            Disk.File.CheckAndMove(szCncPackage, szPackageFile);

            return true;

        }



        #endregion

        #region Path Utilities

        /// <summary>
        /// Adds the path only when the file exists, so missing optional files are skipped silently
        /// and the list can end up empty.
        /// </summary>
        private static void CheckAndAddToList(string szPath, ref List<string> FileList)
        {
            if (File.Exists(szPath))
            {
                FileList.Add(szPath);
            }
        }

        /// <summary>
        /// Removes one leading backslash, turning an absolute target into an archive-relative name.
        /// Example: \DiskC\Data gives DiskC\Data, while \\x gives \x.
        /// </summary>
        private void RemoveHeadSlash(ref string szPath)
        {
            if (szPath.StartsWith(@"\"))
            {
                szPath = szPath.Substring(1);
            }
        }
        #endregion
       
        #region Authority

        #region Restore
        /// <summary>
        /// Autho.xml from &lt;src&gt;\AuthoData maps to the full path of Cnc.LookupDirs("System")
        /// without its leading backslash, plus \Data\Autho.xml. A missing file or empty system path
        /// fails the step with a message.
        /// </summary>
        private bool PrepareAuthoFileForPackage(string szSrcPath, ref string szMsg, ref bool bReset, ref List<string> PackingFiles, ref List<string> DisplayFiles)
        {
            string szAuthoDataPath = szSrcPath + "\\AuthoData\\Autho.xml";
            string szTargetDirPath = System.IO.Path.GetFullPath(Cnc.LookupDirs("System"));
            if (File.Exists(szAuthoDataPath))
            {
                if (szTargetDirPath.Length != 0)
                {
                    RemoveHeadSlash(ref szTargetDirPath);
                    PackingFiles.Add(szSrcPath + "\\AuthoData\\Autho.xml");
                    DisplayFiles.Add(szTargetDirPath + "\\Data\\Autho.xml");
                    bReset = true;
                    return true;
                }

                szMsg = @"\System " + ResMap.Lookup("MMI::Common::NotFindRegStr");
            }
            else
            {
                szMsg = szAuthoDataPath + " " + ResMap.Lookup("MMI::Setup::Msg_FileNotFound");                
            }

            return false;
        }

        #endregion

        #endregion

        #region Sri

        private bool PackageSriParamForInstall(string szSrcPath, ref string szMsg, ref bool bReset, ref List<string> PackingFiles, ref List<string> DisplayFiles)
        {
            // Both SriParam.dat and SriReg.dat must be present, or nothing is added. They map to
            // the parameter directory, without its leading backslash, under their own names.
            if (!System.IO.File.Exists(szSrcPath + "\\SriParameter\\SriParam.dat"))
            {
                szMsg = szSrcPath + "\\SriParameter\\SriParam.dat " + ResMap.Lookup("MMI::Setup::Msg_FileNotFound");
                return false;
            }

            if (!System.IO.File.Exists(szSrcPath + "\\SriParameter\\SriReg.dat"))
            {
                szMsg = szSrcPath + "\\SriParameter\\SriReg.dat " + ResMap.Lookup("MMI::Setup::Msg_FileNotFound");
                return false;
            }

            PackingFiles.Add(szSrcPath + "\\SriParameter\\SriParam.dat");
            PackingFiles.Add(szSrcPath + "\\SriParameter\\SriReg.dat");
            
            string szParamDir = Paths.Dir.Param;
            RemoveHeadSlash(ref szParamDir);
            DisplayFiles.Add(szParamDir + "\\SriParam.dat");
            DisplayFiles.Add(szParamDir + "\\SriReg.dat");
            
            bReset = true;
            
            return true;

        }

        #endregion

    }
}
