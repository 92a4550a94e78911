/*
 * Backs up and restores the controller's system data, installs software and image packages,
 * formats DiskA and keeps auto-backup marker files, all through static methods. Internal backups
 * cross disks: DiskC's file list is zipped into SBUtility.Dir_DiskA and DiskA's into
 * SBUtility.Dir_DiskC, and RestoreDiskC and RestoreDiskA each read the first matching zip from the
 * opposite folder. RestoreDiskC, RestoreDiskA, RestoreFromFile and InstallSoftware each copy the
 * chosen zip under a package_ name in \DiskC, check it with CheckPackage and hand it to Restore.
 * Static fields carry state between calls, and bDiskCisEmpty, false until set, switches Restore to
 * a forced first-time install and makes CheckPackage skip its detailed checks. Most methods report
 * errors as text in strMsg, where an empty string means success.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Calleno.MMICommon;
using Calleno.MMICommon.Install_Backup;
using Calleno.MMICommon.Tools;
using Tools = Calleno.MMICommon.Tools;   // SA writes Tools.Disk, Tools.WinOS ...
using Calleno.MMICommon.BackupRestore;
using SystemAgent.Format;

namespace SystemAgent
{
    public class SA
    {
        /// <summary>
        /// Set only through bDiskCisEmpty and read by Restore and CheckPackage. When it is true,
        /// Restore launches OpenInstaller directly instead of replacing the CEInit package, and
        /// CheckPackage skips the CPU, product, Windows version and machine model checks.
        /// </summary>
        static private bool m_bDiskCisEmpty = false;
        /// <summary>
        /// m_strTargetDir, m_strFileName and m_strFileComment are filled by DoBackupSysData and
        /// read by BackupToExternalDisk and ZipFiles rather than passed to them as arguments; a
        /// RESTORE_FILE restore also overwrites m_strSourceDir and m_strFileName.
        /// </summary>
        static private string m_strTargetDir = "";
        static private string m_strSourceDir = "";
        static private string m_strFileName = "";
        static private string m_strFileComment = "";

        static private ESelectBackup m_backType ;

        public static bool bDiskCisEmpty
        {
            set
            {
                m_bDiskCisEmpty = value;
            }
        }

        /// <summary>
        /// Both disk file lists are built first, whatever the backup type. An internal backup needs
        /// SBUtility.bCanInternalBackup and makes sure both target folders exist; an external
        /// backup merges the lists and writes one archive. Any other backType does only the
        /// cleanup. Temporary folders and files are deleted on every path, failures included,
        /// because the cleanup runs after the switch and no branch returns early.
        /// </summary>
        public static void DoBackupSysData(string strTgtDir, string strFileName, string strFileComment, ESelectBackup backType, ref string strMsg)
        {
            m_backType = backType;
            m_strTargetDir = strTgtDir;
            m_strFileName = strFileName;
            m_strFileComment = strFileComment;

            List<string> DiskC_Files = new List<string>();
            List<string> DiskA_Files = new List<string>();

            SBUtility.ProcessDiskCFileList(DiskC_Files);
            SBUtility.ProcessDiskAFileList(DiskA_Files);

            switch (m_backType)
            {
                case ESelectBackup.BACKUP_INTERNAL:
                    if (SBUtility.bCanInternalBackup == false)
                    {
                        strMsg = "Waring: DiskA was not found. Can't backup system data to internal disk.";
                    }
                    else
                    {
                        Tools.Disk.Dir.CheckAndCreate(SBUtility.Dir_DiskC);
                        Tools.Disk.Dir.CheckAndCreate(SBUtility.Dir_DiskA);
                        BackupToInternalDisk(DiskC_Files, DiskA_Files, ref strMsg);
                    }
                    break;
                case ESelectBackup.BACKUP_EXTERNAL:
                    // DiskC_Files now holds both lists, so the external archive carries DiskC's
                    // and DiskA's files together.
                    DiskC_Files.AddRange(DiskA_Files);
                    BackupToExternalDisk(DiskC_Files, ref strMsg);
                    break;
            }

            SBUtility.DeleteTempDirectorys();
            SBUtility.DeleteTempFiles();
        }

        /// <summary>
        /// Writes two archives, each onto the other disk: DiskC's files go to Dir_DiskA and DiskA's
        /// files go to Dir_DiskC. The same SBUtility.PackageXML path is reused for both package
        /// descriptions; ZipFiles deletes it after each archive, so the DiskA description is
        /// written only once the first zip is finished. If the first zip fails, the second is not
        /// attempted.
        /// </summary>
        private static void BackupToInternalDisk(List<string> DiskC_Files, List<string> DiskA_Files, ref string strMsg)
        {
            List<string> storeDirList = new List<string>();
            storeDirList.Add("\\DiskC");
            storeDirList.Add("\\Windows");
            // \DiskC2 is added to the folders to restore only when its OpenCNC\User folder exists.
            if (System.IO.Directory.Exists("\\DiskC2\\OpenCNC\\User"))
            {
                storeDirList.Add("\\DiskC2");
            }
            // The package XML lists the folders this archive restores and is zipped along with the
            // data files.
            OIConfig.SavePackageXML(OIConfig.EPackageType.DiskC, storeDirList, SBUtility.PackageXML);
            DiskC_Files.Add(SBUtility.PackageXML);

            string[] szZipFiles = DiskC_Files.ToArray();

            // Remove DiskA's backup file in DiskC
            Tools.Disk.File.DeletePattern(SBUtility.Dir_DiskA, SBUtility.FileFilter);

            // The base name "SB" has no "_CRC", so ZipFiles stores the result as "SB_<crc>.zip" in
            // Dir_DiskA. Earlier files matching FileFilter were deleted just before this call.
            ZipFiles(szZipFiles, SBUtility.Dir_DiskA, "SB", ref strMsg);
            if (strMsg.Length != 0) { return; }

            storeDirList.Clear();
            storeDirList.Add("\\DiskA");
            OIConfig.SavePackageXML(OIConfig.EPackageType.DiskA, storeDirList, SBUtility.PackageXML);
            DiskA_Files.Add(SBUtility.PackageXML);

            string[] szZipFilesA = DiskA_Files.ToArray();
            // Same delete-then-zip order as the first archive, this time for the archive kept in
            // Dir_DiskC.
            Tools.Disk.File.DeletePattern(SBUtility.Dir_DiskC, SBUtility.FileFilter);
            ZipFiles(szZipFilesA, SBUtility.Dir_DiskC, "SB", ref strMsg);
        }

        /// <summary>
        /// The name is cut at ".zip" when it contains it; otherwise the whole name is kept. For
        /// example, "Mach.zip" becomes "Mach_SB", which ZipFiles then saves as
        /// "Mach_SB_&lt;crc&gt;.zip".
        /// </summary>
        private static void BackupToExternalDisk(List<string> Disk_Files, ref string strMsg)
        {
            List<string> storeDirList = new List<string>();
            // Only an empty name is rejected here. A name without ".zip" is used whole as the
            // archive base name below.
            if (m_strFileName.Length == 0)
            {
                strMsg = "Waring: The File Name is Empty.";
                return;
            }
            string strTempFileName = m_strFileName;
            string strFilePath = m_strTargetDir + "\\";

            // IndexOf is case-sensitive, so "Mach.ZIP" is not cut and becomes "Mach.ZIP_SB".
            int nZipIndex = strTempFileName.IndexOf(".zip");
            if (nZipIndex >= 0)
            {
                strTempFileName = strTempFileName.Substring(0, nZipIndex);
            }
            // The match may sit anywhere in the name, so "My_SB_copy" is kept as it is.
            if (strTempFileName.LastIndexOf("_SB") < 0)  // Add "_SB" when not in name
            {
                strTempFileName += "_SB";
            }

            // DiskA is listed among the folders as well, to match the merged file list, and the
            // package type is DiskC_DiskA.
            storeDirList.Add("\\DiskC");
            storeDirList.Add("\\Windows");
            storeDirList.Add("\\DiskA");
            if (System.IO.Directory.Exists("\\DiskC2\\OpenCNC\\User"))
            {
                storeDirList.Add("\\DiskC2");
            }
            OIConfig.SavePackageXML(OIConfig.EPackageType.DiskC_DiskA, storeDirList, SBUtility.PackageXML);
            Disk_Files.Add(SBUtility.PackageXML);

            string[] szZipFiles = Disk_Files.ToArray();
            // strFilePath ends in a backslash, so ZipFiles can append the base name directly.
            ZipFiles(szZipFiles, strFilePath, strTempFileName, ref strMsg);
        }

        /// <summary>
        /// Compresses the files into &lt;dir&gt;&lt;name&gt;.zip through ZipBox with
        /// m_strFileComment, then copies that archive to a name carrying its CRC. Name "SB" gives
        /// "SB_&lt;crc&gt;.zip", while a name containing "_CRC", such as "Mach_CRC_SB", gives
        /// "Mach_&lt;crc&gt;_SB.zip" because every "CRC" in it is replaced. strTargetDir is joined
        /// to the name with no separator added.
        /// </summary>
        private static void ZipFiles(string[] strFiles, string strTargetDir, string strFileName, ref string strMsg)
        {
            // Remove the leading "\\" of each file path
            string[] strNewFiles = strFiles;
            // Only one leading backslash is removed, so "\DiskC\a.ini" becomes "DiskC\a.ini".
            for (int i = 0; i < strFiles.Length; ++i)
            {
                if (strNewFiles[i].IndexOf("\\") == 0)
                {
                    strNewFiles[i] = strNewFiles[i].Substring(1);
                }
            }

            string crc = "";
            string strSavePath = strTargetDir + strFileName + ".zip";

            ZipBox myDoZip = new ZipBox();
            myDoZip.Location = new System.Drawing.Point(234, 323);
            myDoZip.ControlBox = false;
            myDoZip.PutTitle("Backup System Data");
            myDoZip.PutContext("Zip " + strFileName + ".zip ...");
            // Compress returns an empty string on success; any other text is the error and ends
            // the backup here.
            strMsg = myDoZip.Compress(strNewFiles, strFiles, strSavePath, 5, m_strFileComment);
            if (strMsg.Length != 0) { return; }

            // Get ZIP CRC , and rename file for CRC
            bool crcOK = Tools.Disk.File.GetCRC(strSavePath, ref crc);
            if (!crcOK)
            {
                strMsg = "Call CRC Fail";
                return;
            }

            string targetfile;
            if (strFileName.IndexOf( "_CRC" ) > -1 ) {
                targetfile = strTargetDir + strFileName.Replace( "CRC" ,crc )+".zip";
            }
            else
            {
                targetfile = strTargetDir + strFileName + "_" + crc + ".zip";
            }

            // The package XML is deleted once it has been zipped, which lets BackupToInternalDisk
            // write a fresh one for its second archive.
            Tools.Disk.File.CheckAndRemove(SBUtility.PackageXML);
            // when figure out new save file name, remove it if duplicated.
            Tools.Disk.File.CheckAndRemove(targetfile);

            Tools.Disk.File.CopyFile(strSavePath, targetfile, true, true);

        }

        /// <summary>
        /// RESTORE_DISKC and RESTORE_DISKA ignore the directory and file arguments; only
        /// RESTORE_FILE stores them in the static fields. Any other restore type returns false
        /// without touching strMsg. The auto-backup flag is created only when the chosen restore
        /// returns true.
        /// </summary>
        public static bool DoRestoreSysData(string strScrDir, string strFileName, ESelectRestore restoreOpType, ref string strMsg)
        {
            bool bResult = false;

            switch (restoreOpType)
            {
                case ESelectRestore.RESTORE_DISKC:
                    bResult = RestoreDiskC(ref strMsg);
                    break;
                case ESelectRestore.RESTORE_DISKA:
                    bResult = RestoreDiskA(ref strMsg);
                    break;
                case ESelectRestore.RESTORE_FILE:
                    m_strSourceDir = strScrDir;
                    m_strFileName = strFileName;
                    bResult = RestoreFromFile(m_strSourceDir, m_strFileName, ref strMsg);
                    break;
            }

            // Create AutoBackup Flag
            if (bResult == true)
            {
                CreateAutoBackupFlag();
            }

            return bResult;
        }

        #region ProcessBeforeRestore
        /// <summary>
        /// Restores DiskC from the backup kept on DiskA. The first file matching FileFilter in
        /// Dir_DiskA is copied and renamed under \DiskC, fully checked including OpenInstaller
        /// extraction, and passed to Restore; each step stops at the first message it sets.
        /// </summary>
        static private bool RestoreDiskC(ref string strMsg)
        {
            string sourceFile = "";
            if (!SBUtility.bCanRestoreDiskC)
            {
                strMsg = "Warning: Can't restore diskC.";
                return false;
            }
            sourceFile = Get1stZipFile(SBUtility.Dir_DiskA, SBUtility.FileFilter);
            if (sourceFile.Length == 0)
            {
                strMsg = "Warning: There is no supported file.";
                return false;
            }

            // Prepare zip file;
            string tgtFile = CopyAndRenameZip(sourceFile, ref strMsg);
            if (strMsg.Length != 0) { return false; }
            // Check Package is OK or not
            CheckZipInfo(tgtFile, true, true, ref strMsg);
            if (strMsg.Length != 0) { return false; }
            // Do restore
            return Restore(tgtFile, ref strMsg);
        }

        /// <summary>
        /// Mirrors RestoreDiskC but reads Dir_DiskC, and CheckZipInfo gets both flags false. The
        /// CPU, product, Windows version and machine model checks and the OpenInstaller extraction
        /// are skipped, while the external checker still runs.
        /// </summary>
        static private bool RestoreDiskA(ref string strMsg)
        {
            string sourceFile = "";
            if (!SBUtility.bCanRestoreDiskA)
            {
                strMsg = "Warning: Can't Restore DiskA";
                return false;
            }
            sourceFile = Get1stZipFile(SBUtility.Dir_DiskC, SBUtility.FileFilter);
            if (sourceFile.Length == 0)
            {
                strMsg = "Warning: There is no supported file.";
                return false;
            }

            // Prepare zip file;
            string tgtFile = CopyAndRenameZip(sourceFile, ref strMsg);
            if (strMsg.Length != 0) { return false; }
            // Check Package is OK or not
            CheckZipInfo(tgtFile, false, false, ref strMsg);
            if (strMsg.Length != 0) { return false; }
            // Do restore
            return Restore(tgtFile, ref strMsg);
        }

        /// <summary>
        /// The font case is chosen from the caller's file name, not the renamed copy. Any name
        /// containing "Fonts_SB_" goes to RestoreFont, which never starts OpenInstaller directly,
        /// even when m_bDiskCisEmpty is set.
        /// </summary>
        static private bool RestoreFromFile(string strSourceDir, string strFile, ref string strMsg)
        {
            string sourceFile = strSourceDir + "\\" + strFile;
            // Prepare zip file;
            string tgtFile = CopyAndRenameZip(sourceFile, ref strMsg);
            if (strMsg.Length != 0) { return false; }
            // Check Package is OK or not
            CheckZipInfo(tgtFile, true, true, ref strMsg);
            if (strMsg.Length != 0) { return false; }

            if (strFile.IndexOf( "Fonts_SB_") >= 0) {return RestoreFont(tgtFile,ref strMsg);}

            // Do restore
            return Restore(tgtFile, ref strMsg);
        }

        /// <summary>
        /// Returns the first path Directory.GetFiles lists, or an empty string when nothing
        /// matches; callers treat the empty string as no backup found.
        /// </summary>
        static private string Get1stZipFile(string strDir, string strSearchPattern)
        {
            string[] files;

            files = System.IO.Directory.GetFiles(strDir, strSearchPattern);
            if (files.Length > 0)
            {
                string strFileName = files[0];
                return strFileName;
            }

            return "";
        }

        /// <summary>
        /// Checks that the source exists and that both disks have room for auto-backups, then has
        /// RestoreAction place the file under a package_ name. The part of the name from "SB_" on
        /// is kept and every "SB_" becomes "package_", so "Mach_SB_1A2B.zip" gives
        /// "package_1A2B.zip"; a name without "SB_" is kept unchanged. The returned path is built
        /// here as \DiskC\ plus the new name, and it is returned even when DoRestoreFile sets
        /// strMsg, so callers check strMsg.
        /// </summary>
        static private string CopyAndRenameZip(string strSourceFile, ref string strMsg )
        {
            frmMsg msg = new frmMsg();

            if (!System.IO.File.Exists(strSourceFile))
            {
                strMsg = "軟體安裝錯誤,安裝檔案不存在\n(The pre-process of installing software is fail, please check file is existed or not.)";
                return "";
            }

            CheckAutoBackupSpace(ref strMsg);
            if (strMsg.Length != 0) { return ""; }

            string oldfilename = Tools.Disk.File.NameAndExt(strSourceFile);

            string newfilename = oldfilename;
            if (oldfilename.IndexOf("SB_") >= 0)
            {
                newfilename = oldfilename.Substring(oldfilename.IndexOf("SB_"));
                newfilename = newfilename.Replace("SB_", "package_");
            }

            string result = "\\DiskC\\" + newfilename;

            RestoreAction myRestoreAction = new RestoreAction();
            myRestoreAction.SetRestorePath(strSourceFile, newfilename);
            myRestoreAction.DoRestoreFile(ref strMsg);

            return result;
        }

        // Check ZIP info
        static private void CheckZipInfo(string strRestoreZip, bool bCheckDetail, bool bNeedUnzipOI, ref string strMsg)
        {
            frmMsg msg = new frmMsg();
            msg.ShowHint("Read and check install package...");
            Package myPacakge = new Package(strRestoreZip);

            strMsg = CheckPackage(myPacakge, bCheckDetail, bNeedUnzipOI);
            if (strMsg.Length != 0)
            {
                Tools.Disk.File.CheckAndRemove(strRestoreZip);
            }
            msg.HideHint();
        }

        // do restore
        static private bool Restore(string strRestoreZip, ref string strMsg)
        {

            if (!File.Exists(strRestoreZip))
            {
                strMsg = "Warning: " + strRestoreZip + " was not found.";
                return false;
            }
            if (Tools.WinOS.Ver < 6)
            {
                strMsg = "Warning: Windows OS Version is illegal.";
                return false;
            }
            if (!CheckAndRestoreOpenInstaller())
            {
                strMsg = "Warning: OpenInstaller.exe was not found.";
                return false;
            }
            if (m_bDiskCisEmpty)    // Force install, for first time install
            {
                Tools.Disk.File.CheckAndExecute(@"\DiskC\Shared\Dotnet\OpenInstaller.exe", strRestoreZip + " \\DiskC\\Shared\\Dotnet\\cncmonce.exe");
            }
            else
            {
                if (!Tools.CEInit.ReplaceInstallPackage(strRestoreZip))
                {
                    strMsg = "Warning: Replace CEInit.xml fail.";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same checks as Restore, but the zip always goes through ReplaceInstallPackage, whatever
        /// m_bDiskCisEmpty holds.
        /// </summary>
        static private bool RestoreFont(string strFontZip, ref string strMsg)
        {
            if (!File.Exists(strFontZip))
            {
                strMsg = "Warning: " + strFontZip + " was not found.";
                return false;
            }
            if (Tools.WinOS.Ver < 6)
            {
                strMsg = "Warning: Windows OS Version is illegal.";
                return false;
            }
            if (!CheckAndRestoreOpenInstaller())
            {
                strMsg = "Warning: OpenInstaller.exe was not found.";
                return false;
            }
            if (!Tools.CEInit.ReplaceInstallPackage(strFontZip))
            {
                strMsg = "Warning: Replace CEInit.xml fail.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies OpenInstaller.exe from \USBDisk only when the \DiskC copy is missing, and an
        /// existing copy is never replaced. Returns false only when neither copy exists.
        /// CheckOpenInstallerExist performs the same steps.
        /// </summary>
        static private bool CheckAndRestoreOpenInstaller()
        {
            // Check and Copy OpenInstaller.exe
            string strDestFile = "\\DiskC\\Shared\\Dotnet\\OpenInstaller.exe";
            string strSoruceFile ="\\USBDisk\\OpenInstaller.exe";
            if (!System.IO.File.Exists(strDestFile))
            {
                if (!System.IO.File.Exists(strSoruceFile))
                {
                    return false;
                }
                else
                {
                    Tools.Disk.Dir.CheckAndCreate("\\DiskC\\Shared\\Dotnet\\");
                    System.IO.File.Copy(strSoruceFile, strDestFile, true);
                }
            }
            return true;
        }
        #endregion

        // Check the package of SB
        static public string CheckPackage(Package SelectPkg, bool bDetail, bool bUnzipOpenInstall)
        {
            if (SelectPkg == null || !SelectPkg.isCRCReady)
            {
                return "Warning: Package file fail.";
            }
            Package.Err err;
            // On a first-time install (m_bDiskCisEmpty true) the detailed checks are skipped even
            // when bDetail is true.
            if (bDetail && !m_bDiskCisEmpty)
            {
                err =  SelectPkg.ReadAndCheckInfo(true);
                switch(err)
                {
                    case Package.Err.IncorrectCPU:
                        return "Warning: CPU of the package file is not correct.";

                    case Package.Err.IncorrectProduct:
                        return "Warning: Product of " + SelectPkg.Version + " is not correct." ;

                    case Package.Err.IncorrectWindowsVER:
                            return "Warning: WindowsVER of " + SelectPkg.Version + " is not correct." ;

                    case Package.Err.IncorrectMachineModel:
                        return "Warning: Machine Model of the package is not correct." ;
                    default:
                        break;

                }
            }
            int nErr = 0;
            string strErr = "";
            Checker.Err cErr = SelectPkg.RunExtChecker(ref nErr, ref strErr);
            switch (cErr)
            {
                case Checker.Err.Unknow:
                    // Unknow errors come back as "<code>:<text>", so 3 and "bad" give "3:bad".
                    return nErr + ":" + strErr;

                case Checker.Err.UnzipFail:
                    return "Warning: UnZip file fail" + strErr;
                default:
                    break;
            }

            if (bUnzipOpenInstall)
            {
                if (!SelectPkg.UnzipOpenInstaller())
                {
                    return  "Warning: UnZip OpenInstaller fail" ;
                }
            }
            return "";
        }

        // strSrcDir: Source file directory
        static public bool InstallSoftware(string szSrcDir, string szFileName, bool bBackupPackage, ref string szMsg)
        {
            frmMsg msg = new frmMsg();

            string CurZipFile = szSrcDir + "\\" + szFileName;
            bool bOK = false;

            bool bResult = Tools.Disk.CheckSpace("\\DiskC", CurZipFile, 2);
            if ( !bResult )
            {
                szMsg = "軟體安裝錯誤,請確認磁碟空間\n(The pre-process of installing software is fail, please check free space.)";
                return false;
            }
            string sTargetFile = CopyAndRenameZip(CurZipFile, ref szMsg);
            if (szMsg.Length != 0) { return false; }

            msg.ShowHint("Read and check install package...");
            Package myPacakge = new Package(sTargetFile);
            szMsg = CheckPackage(myPacakge, true, false);
            if (szMsg.Length != 0)
            {
                Tools.Disk.File.CheckAndRemove(sTargetFile);
                msg.HideHint();
                return false;
            }
            msg.HideHint();
            myPacakge.UnzipOpenInstaller();

            bOK= Restore(sTargetFile, ref szMsg);
            if (bBackupPackage)
            {
                // &= on bool evaluates both sides, so BackupSoftware runs even after Restore
                // failed, and bOK stays true only if both succeed. The auto-backup flag is created
                // only in that case.
                bOK &= BackupSoftware(CurZipFile, szFileName);
            }

            if (bOK)
            {
                CreateAutoBackupFlag();
            }

            return bOK;
        }

        /// <summary>
        /// Reinstalls the package GetBackupSoftwarePath finds by passing it through InstallSoftware
        /// without backing it up again. Any failure, whatever its cause, replaces szMsg with one
        /// fixed reinstall message. On success the message carries the version read from the backup
        /// package.
        /// </summary>
        static public bool ReInstallSoftware(ref string szMsg)
        {
            string szSrcDir = "\\DiskC\\SoftwareBackup\\";
            string szFileName = "";
            string szFileAbsPath = "";
            string sResult = "";

            szFileAbsPath = GetBackupSoftwarePath();
            szFileName = Path.GetFileName(szFileAbsPath);

            Package myPacakge = new Package(szFileAbsPath);

            if (!InstallSoftware(szSrcDir, szFileName, false, ref szMsg))
            {
                szMsg = "軟體重新安裝錯誤,請確認磁碟空間\n(The pre-process of reinstalling software is fail, please check free space.)";
                return false;
            }

            sResult = GetBackupSoftwareVer();

            szMsg = "版本" + sResult + " 軟體重新安裝前置程序完成\n(The pre-process of reinstalling software has finished.)";

            return true;
        }

        /// <summary>
        /// Saves a copy of an installed zip under \DiskC\SoftwareBackup\temp\ with its original
        /// file name. Older package_*.zip files in that folder are deleted first, and files with
        /// other names are left. Without enough space a hint is shown and nothing is deleted or
        /// copied.
        /// </summary>
        static public bool BackupSoftware(string szSrcZip, string szZipName)
        {
            string szTempPath = "\\DiskC\\SoftwareBackup\\temp\\";
            string szFileName = szTempPath + szZipName;
            Tools.Disk.Dir.CheckAndCreate(szTempPath);
            if (!Tools.Disk.CheckSpace(szTempPath, szSrcZip))
            {
                frmMsg msg = new frmMsg();
                msg.ShowHint("no enough space for backup install package");
                return false;
            }
            Tools.Disk.File.DeletePattern(szTempPath, "package_*.zip");
            RestoreAction myRestoreAction = new RestoreAction();
            return myRestoreAction.SWPackageDuplicate(szSrcZip, szFileName);
        }

        /// <summary>
        /// Returns the first package_*.zip found directly in \DiskC\SoftwareBackup\, or an empty
        /// string when the folder or a match is missing; isBackupSoftwareExist and
        /// GetBackupSoftwareVer rely on that empty string.
        /// </summary>
        static public string GetBackupSoftwarePath()
        {
            string szSrcDir = "\\DiskC\\SoftwareBackup\\";
            string szFileAbsPath = "";

            if (!System.IO.Directory.Exists(szSrcDir))
            {
                return "";
            }

            //搜尋目錄內是否有Package_*.zip檔，若無，則不進行軟體重跑安裝
            string[] files = System.IO.Directory.GetFiles(szSrcDir, "package_*.zip");
            if (files.Length == 0)
            {
                return "";
            }

            szFileAbsPath = files[0];

            return szFileAbsPath;
        }

        static public bool isBackupSoftwareExist()
        {
            if (GetBackupSoftwarePath().Length > 0)
            {
                return true;
            }
            else
            {
                return false; ;
            }
        }

        /// <summary>
        /// Reads the version from the same package GetBackupSoftwarePath picks, and returns empty
        /// when there is none.
        /// </summary>
        static public string GetBackupSoftwareVer()
        {
            string szFileAbsPath = "";
            string szVersion = "";
            szFileAbsPath = GetBackupSoftwarePath();
            if (szFileAbsPath == "")
            {
                return "";
            }
            Package myPacakge = new Package(szFileAbsPath);
            szVersion = myPacakge.Version;
            return szVersion;
        }

        #region Image_Upgrade

        /// <summary>
        /// Checks run in order: OpenInstaller present, image format supported, auto-backup space.
        /// The Windows files are then packed into \DiskC\package_&lt;crc&gt;.zip and the Windows
        /// version is checked. The package is registered with CEInit before Tools.NK.UpgradeImage
        /// runs, and it is deleted if the upgrade fails. On success an empty \DiskC\Reboot.img is
        /// created and the auto-backup flags are set.
        /// </summary>
        static public bool InstallImage(string strSrcDir, string strFileName, ref string strMsg)
        {
            string szCurFile = strSrcDir + @"\" + strFileName;
            string szCIFile = "";
            // Check OpenInstall, for v1 : upgrade to v2
            if (!CheckOpenInstallerExist())
            {
                strMsg = "Warning: OpenInstaller was not found.";
                return false;
            }

            // Check NK image format
            if (!Tools.NK.IsSupportImage(szCurFile))
            {
                strMsg = "Warning: Not support file.";
                return false;
            }

            // Check Space
            CheckAutoBackupSpace(ref strMsg);
            if (strMsg.Length != 0) { return false; }

            // Pack CNC Package, and backup it too
            szCIFile = PackCncPackage(ref strMsg);
            if (strMsg.Length != 0) { return false; }

            // Check Windows version and call set CEInit
            if (Tools.WinOS.Ver < 6)
            {
                strMsg = "Warning: Windows OS Version is illegal.";
                return false;
            }

            if (!Tools.CEInit.ReplaceInstallPackage(szCIFile))
            {
                strMsg = "Warning: Replace CEInit.xml fail.";
                return false;
            }

            // Call setting image 
            string szErrCode = "";
            if (!Tools.NK.UpgradeImage(szCurFile, ref szErrCode))
            {
                strMsg = "Warning: Install Image fail." + "\n" + "Error code = " + szErrCode;
                Tools.Disk.File.CheckAndRemove(szCIFile);
                return false;
            }

            System.IO.File.Create("\\DiskC\\Reboot.img").Close();
            CreateAutoBackupFlag();

            return true;
        }

        /// <summary>
        /// Builds the package used during an image install. Each file GetAllSubFiles returns from
        /// \DiskC\Shared\Windows is stored under Windows\ by name and extension only, so
        /// "\DiskC\Shared\Windows\a.dll" becomes "Windows\a.dll". A CNC package XML naming \Windows
        /// follows; it is written under \DiskC but stored in the zip under the SBUtility.PackageXML
        /// name.
        /// </summary>
        static private string PackCncPackage(ref string strMsg)
        {
            string result = "";
            string szPackageXml = "\\DiskC" + SBUtility.PackageXML;
            List<string> storeDirList = new List<string>();
            List<string> InZip = new List<string>();
            List<string> OutZip = new List<string>();
            List<string> WindowsFiles = new List<string>();

            // Define Paths
            Tools.Disk.GetAllSubFiles(WindowsFiles, @"\DiskC\Shared\Windows");

            for (int i = 0; i < WindowsFiles.Count; ++i)
            {
                string file = WindowsFiles[i];
                InZip.Add(file);
                OutZip.Add("Windows\\" + Tools.Disk.File.NameAndExt(file));
            }

            // Pack package.xml
            storeDirList.Add(@"\Windows");
            OIConfig.SavePackageXML(OIConfig.EPackageType.CNC, storeDirList, szPackageXml);
            // package
            InZip.Add(szPackageXml);
            OutZip.Add(SBUtility.PackageXML);
            result = ZipFiles(InZip, OutZip, ref strMsg);
            if (strMsg.Length != 0) { return ""; }

            return result;
        }

        /// <summary>
        /// Compresses into the fixed \DiskC\package_.zip with an empty comment, then moves it to
        /// \DiskC\package_&lt;crc&gt;.zip with the CRC text lower-cased, after removing any older
        /// file of that name. Returns the final path, or an empty string with strMsg set on
        /// failure.
        /// </summary>
        static private string ZipFiles(List<string> PackingFiles, List<string> DisplayFiles, ref string strMsg)
        {
            string crc = "";
            string strSaveFile = @"\DiskC\package_.zip";
            string untitleFile;

            // SB Process
            string[] NewzipFiles = PackingFiles.ToArray();
            string[] DisplayFilePath = DisplayFiles.ToArray();
            ZipBox myDoZip = new ZipBox();
            myDoZip.Location = new System.Drawing.Point(234, 323);
            myDoZip.ControlBox = false;
            myDoZip.PutTitle("映像檔設定(Image Setting)");
            myDoZip.PutContext("正在設定映像檔相關資訊...\n(Setting image's related informations...)");
            strMsg = myDoZip.Compress(NewzipFiles, DisplayFilePath, strSaveFile, 5, "");

            if (strMsg.Length != 0)
            {
                return "";
            }
            // Get ZIP CRC
            bool crcOK = Tools.Disk.File.GetCRC(strSaveFile, ref crc);
            if (!crcOK)
            {
                strMsg = "Call CRC Fail";
                return "";
            }

            untitleFile = @"\DiskC\package_" + crc.ToLower() + ".zip";

            // when figure out new save file name, remove it if duplicated.
            Tools.Disk.File.CheckAndRemove(untitleFile);
            Tools.Disk.File.CheckAndMove(strSaveFile, untitleFile );

            return untitleFile;
        }

        /// <summary>
        /// Public counterpart of CheckAndRestoreOpenInstaller with the same steps, used by
        /// InstallImage.
        /// </summary>
        static public bool CheckOpenInstallerExist()
        {
            string strDestFile = "\\DiskC\\Shared\\Dotnet\\OpenInstaller.exe";
            string strSoruceFile = "\\USBDisk\\OpenInstaller.exe";

            // Check and Copy
            if (!System.IO.File.Exists(strDestFile))
            {
                if (!System.IO.File.Exists(strSoruceFile))
                {
                    return false;
                }
                else
                {
                    Tools.Disk.Dir.CheckAndCreate("\\DiskC\\Shared\\Dotnet\\");
                    System.IO.File.Copy(strSoruceFile, strDestFile, true);
                }
            }

            return true;
        }
        #endregion

        #region Folder Handling
        /// <summary>
        /// Defaults to recreating the folder rather than removing it.
        /// </summary>
        static public void RemoveResDir(string strDir, ref string strMsg)
        {
            RemoveResDir(strDir, true, ref strMsg);
        }

        /// <summary>
        /// A missing folder only sets a warning and nothing is created. Otherwise the folder is
        /// either recreated through CheckAndReCreate or removed through CheckAndRemove, and strMsg
        /// is left untouched.
        /// </summary>
        static public void RemoveResDir(string strDir, bool isReCreate, ref string strMsg)
        {
            if (!System.IO.Directory.Exists(strDir))
            {
                strMsg = string.Format("Warning: {0} folder was not found.", strDir);
                return;
            }
            if (isReCreate)
            {
                Tools.Disk.Dir.CheckAndReCreate(strDir);
            }
            else
            {
                Tools.Disk.Dir.CheckAndRemove(strDir);
            }
        }
        #endregion

        /// <summary>
        /// An existing partition is dismounted first; when FindPartition finds none, the dismount
        /// is skipped. The storage is then formatted and partition Part00 created. CloseFormatDisk
        /// is called on every exit, each failure sets a message naming the step that failed, and
        /// the method returns true only when all steps succeed.
        /// </summary>
        static public bool RunFormatDiskA(ref string strMsg)
        {
            FormatDisk myFormatDisk = new FormatDisk("DSK2:");
            string sPartNo = "Part00";
            bool bOP = false;

            bOP = myFormatDisk.FindPartition();
            if (bOP)
            {
                bOP = myFormatDisk.DismountDisk();
                if (!bOP)
                {
                    myFormatDisk.CloseFormatDisk();
                    strMsg = "格式化失敗(Dismount DiskA Failed.)";
                    return bOP;
                }
            }

            bOP = myFormatDisk.FormatDiskStorage();
            if (!bOP)
            {
                myFormatDisk.CloseFormatDisk();
                strMsg = "格式化失敗(Format DiskA Failed.)";
                return bOP;
            }

            bOP = myFormatDisk.CreatePartition(sPartNo);
            if (!bOP)
            {
                myFormatDisk.CloseFormatDisk();
                strMsg = "格式化失敗(Create Partition for DiskA Failed.)";
                return bOP;
            }

            myFormatDisk.CloseFormatDisk();

            return bOP;
        }

        #region Auto Backup
        /// <summary>
        /// Passes with strMsg cleared when either disk is missing. Otherwise each disk needs free
        /// space of at least twice the total size of the *_AB_*.zip files in the other disk's AB
        /// folder: DiskC is measured against \DiskA\AB\ and DiskA against \DiskC\AB\. For example,
        /// 300 MB of AB zips on DiskA require 600 MB free on DiskC. Both AB folders are created if
        /// missing.
        /// </summary>
        static private void CheckAutoBackupSpace(ref string strMsg)
        {
            if (!isDiskExist())
            {
                strMsg = "";
                return;
            }
            ulong ullFreeSpace;
            string[] szSearchFiles;
            ulong ullFileSpace = 0;

            // Check DiskC Space
            ullFreeSpace = Tools.Disk.GetFreeSpace("\\DiskC");
            Tools.Disk.Dir.CheckAndCreate("\\DiskA\\AB\\");
            szSearchFiles = System.IO.Directory.GetFiles("\\DiskA\\AB\\", "*_AB_*.zip");
            foreach (string file in szSearchFiles)
            {
                ullFileSpace += Tools.Disk.File.GetSize(file);
            }
            if (ullFreeSpace < (2 * ullFileSpace))
            {
                strMsg = "自動備份警告 : DiskC 空間不足，請通知原廠檢測";
                return;
            }

            // Check DiskA Space
            ullFreeSpace = Tools.Disk.GetFreeSpace("\\DiskA");
            Tools.Disk.Dir.CheckAndCreate("\\DiskC\\AB\\");
            szSearchFiles = System.IO.Directory.GetFiles("\\DiskC\\AB\\", "*_AB_*.zip");
            ullFileSpace = 0;
            foreach (string file in szSearchFiles)
            {
                ullFileSpace += Tools.Disk.File.GetSize(file);
            }
            if (ullFreeSpace < (2 * ullFileSpace))
            {
                strMsg = "自動備份警告 : DiskA 空間不足，請移除部分加工檔案，增加備份空間";
                return;
            }

            strMsg = "";
        }

        /// <summary>
        /// Picks the first auto-backup zip for a restore type and reads its zip comment.
        /// RESTORE_DISKC looks in \DiskA\AB\ and drops _OCRes_ files, RESTORE_DISKA uses every
        /// *_AB_*.zip in \DiskC\AB\, and RESTORE_FILE takes only *_AB_OCRes_*.zip from \DiskA\AB\.
        /// When nothing matches, or the type is unknown, szFilePath and szComment keep the values
        /// the caller passed.
        /// </summary>
        static public void GetABFileInfo(ESelectRestore restoreOpType, ref string szFilePath, ref string szComment)
        {
            string[] szResult;

            switch (restoreOpType)
            {
                case ESelectRestore.RESTORE_DISKC:
                    szResult = System.IO.Directory.GetFiles("\\DiskA\\AB\\", "*_AB_*.zip");
                    szResult = RemoveOCResFilePath(szResult);
                    break;
                case ESelectRestore.RESTORE_DISKA:
                   szResult = System.IO.Directory.GetFiles("\\DiskC\\AB\\", "*_AB_*.zip");
                   break;
                case ESelectRestore.RESTORE_FILE:
                   szResult = System.IO.Directory.GetFiles("\\DiskA\\AB\\", "*_AB_OCRes_*.zip");
                   break;
                default:
                   return;
            }

            if (szResult.Length == 0)
            {
                return;
            }
            szFilePath = szResult[0];
            szComment = ZipFunc.GetComment(szFilePath);
        }

        /// <summary>
        /// Renames the auto-backup zip to a package_ name and hands it to RestoreAction:
        /// "Mach_AB_1A2B.zip" becomes "package_1A2B.zip", and for RESTORE_FILE
        /// "Mach_AB_OCRes_1A2B.zip" also becomes "package_1A2B.zip". The name has to contain the
        /// matching marker, because Substring throws when IndexOf returns -1. Returns true for each
        /// valid type, so errors from DoRestoreFile appear only in strMsg.
        /// </summary>
        static public bool RunABRestore(ESelectRestore restoreOpType, string szFilePath, string szFileName, ref string strMsg)
        {
            RestoreAction myRestoreAction = new RestoreAction();

            switch (restoreOpType)
            {   
                case ESelectRestore.RESTORE_DISKC:
                case ESelectRestore.RESTORE_DISKA:
                    szFileName = szFileName.Substring(szFileName.IndexOf("AB_"));
                    szFileName = szFileName.Replace("AB_", "package_");
                    break;
                case ESelectRestore.RESTORE_FILE:
                    szFileName = szFileName.Substring(szFileName.IndexOf("AB_OCRes_"));
                    szFileName = szFileName.Replace("AB_OCRes_", "package_");
                    break;
                default:
                    strMsg = "錯誤的磁碟位置 (Invalid Disk Path)";
                    return false;
            }

            myRestoreAction.SetRestorePath(szFilePath, szFileName);
            myRestoreAction.DoRestoreFile(ref strMsg);
            return true;
        }

        /// <summary>
        /// Marks both disks as needing an auto-backup by creating an empty isNeedAutoBackup.txt in
        /// each AB folder, leaving an existing marker as it is. Nothing happens unless both \DiskC
        /// and \DiskA exist.
        /// </summary>
        static private void CreateAutoBackupFlag()
        {
            if (!isDiskExist())
            {
                return;
            }

            if (!System.IO.File.Exists("\\DiskC\\AB\\isNeedAutoBackup.txt"))
            {
                Tools.Disk.Dir.CheckAndCreate("\\DiskC\\AB\\");
                System.IO.File.Create("\\DiskC\\AB\\isNeedAutoBackup.txt").Close();                
            }

            if (!System.IO.File.Exists("\\DiskA\\AB\\isNeedAutoBackup.txt"))
            {
                Tools.Disk.Dir.CheckAndCreate("\\DiskA\\AB\\");
                System.IO.File.Create("\\DiskA\\AB\\isNeedAutoBackup.txt").Close();
            }
        }

        /// <summary>
        /// Both roots must exist; CheckAutoBackupSpace and CreateAutoBackupFlag skip their work
        /// otherwise.
        /// </summary>
        static private bool isDiskExist()
        {
            if (!System.IO.Directory.Exists("\\DiskC"))
            {
                return false;
            }
            if (!System.IO.Directory.Exists("\\DiskA"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Keeps, in their original order, the paths that do not contain "_OCRes_" anywhere, folder
        /// names included.
        /// </summary>
        static private string[] RemoveOCResFilePath(string[] szFileList)
        {
            List<string> NewzipFiles = new List<string>();
            foreach (string file in szFileList)
            {
                if (file.IndexOf("_OCRes_") < 0)
                {
                    NewzipFiles.Add(file);
                }
            }
            
            return NewzipFiles.ToArray();
        }
        #endregion
    }
}
