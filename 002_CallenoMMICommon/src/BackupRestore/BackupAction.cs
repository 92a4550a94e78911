/*
 * Runs one backup. It checks that the machine is idle, that the destination folder exists and that
 * the staging folder UserTmp has room. It then has the item manager copy the enabled items into
 * UserTmp, optionally writes an installer XML there, zips the staged files into the destination
 * folder and renames the zip with its CRC. Each step reports failure by filling an error string
 * passed by ref: an empty string means success, and the first non-empty one is shown and stops the
 * chain. SetDestPath must be called before DoBackUpFile, since the readiness check and packing
 * both use the paths it sets.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.BackupRestore
{
    public class BackupAction : IBackupAction
    {
        public BackupAction(IBackupItemMgr BackupItemMgr, bool[] isEnableList,
            bool isNeedInstallXml, bool isShowProgress)
        {
            m_BackupItemMgr = BackupItemMgr;
            m_isEnableList = isEnableList;
            m_isNeedInstallXml = isNeedInstallXml;
            m_isShowProgress = isShowProgress;

            // The required size is computed once, here, from the enable list, so later changes to
            // that array's entries do not reach the free-space check.
            m_nTotalBacUpSize = m_BackupItemMgr.GetBackupNeedSize(m_isEnableList);
        }

        public void SetDestPath(string szDestDirPath, string szFileName)
        {
            m_szDestDirPath = szDestDirPath;
            m_szFileName = szFileName;
            // The zip is first written under this name in the destination folder and is later
            // moved to a CRC-stamped name.
            m_szZipPath = m_szDestDirPath + @"\" + m_szFileName;
        }

        public void SetZipFileComment(string szFileComment)
        {
            m_szFileComment = szFileComment;
        }

        public void DoBackUpFile(bool bCheckMachineStatus)
        {
            string szErrMsg = "";

            isReadyForBackUp(bCheckMachineStatus, ref szErrMsg);     
            if (szErrMsg.Length != 0)
            {
                ShowMessageBox.Show(szErrMsg);
                return;
            }                
            BackUpSystemData(ref szErrMsg);
            if (szErrMsg.Length != 0)
            {
                ShowMessageBox.Show(szErrMsg);
                return;
            }
            Disk.WaitFileWriteBackDisk();
            // The success box appears only when _MB_CRC.zip occurs after the first character of
            // the file name; other backups finish silently.
            if( m_szFileName.IndexOf("_MB_CRC.zip") > 0 )
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Backup::MsgTitle") + ResMap.Lookup(
                    "MMI::Setup::BackupSuccess"), ResMap.Lookup("MMI::Backup::MsgTitle"));
            }
        }

        private void BackUpSystemData(ref string Err)
        {
            string szCopySizeInfo = "";
            PrepareBackUpData(ref szCopySizeInfo, ref Err);
            if (Err.Length != 0) return;
            PackingBackUpData(szCopySizeInfo, ref Err);
        }

        private void isReadyForBackUp(bool bCheckMachineStatus, ref string szMsg)
        {
            // Checks run in order and stop at the first failure: a busy machine (only when
            // requested), a missing destination folder, then too little free space in UserTmp. The
            // folder is recreated before its free space is measured.
            if (bCheckMachineStatus && 
                Machine.Status.isBusy == true)
            {
                szMsg = ResMap.Lookup("MMI::Setup::Backup::CNCStateCheck") +
                    ResMap.Lookup("MMI::Setup::Frm_PSetup");
            }
            else if (!Directory.Exists(m_szDestDirPath))
            {
                szMsg = m_szDestDirPath + ResMap.Lookup("MMI::DiskNotReady");
            }
            else
            {
                Disk.Dir.CheckAndReCreate(Paths.Dir.UserTmp);

                ulong nFreeByte = Disk.GetFreeSpace(Paths.Dir.UserTmp);
                if (nFreeByte < m_nTotalBacUpSize)
                {
                    szMsg = Paths.Dir.UserTmp + " : " + ResMap.Lookup(
                        "MMI::Common::LeakMemory");
                }
            }
        }

        private void PrepareBackUpData(ref string szCopySizeInfo, ref string szMsg)
        {
            // Clears the staging folder first, so files from an earlier run are not packed again.
            Disk.File.CheckAndRemove(Paths.Dir.UserTmp);

            OpenInstallerXml xmlInstaller = new OpenInstallerXml();

            m_BackupItemMgr.CopyCNCDataTo(
                m_isEnableList,
                Paths.Dir.UserTmp,
                ref szCopySizeInfo);            

            // Create counts as successful only if the expected XML file now exists in UserTmp.
            if( m_isNeedInstallXml )
            {
                xmlInstaller.Create(Paths.Dir.UserTmp);
                if (!File.Exists(Paths.Dir.UserTmp +
                    @"\OpenInstallerConfigurationFile.xml"))
                {
                    szMsg = ResMap.Lookup(
                        "MMI::Backup::CreateOpenInstallerXml::CreateFailed");
                }
            }
        }

        private void PackingBackUpData(string szItemInfo, ref string szMsg)
        {
            List<string> sFile = new List<string>();
            Disk.GetAllSubFiles(sFile, Paths.Dir.UserTmp);
            string[] sTargetFile = new string[sFile.Count];

            for (int i = 0; i < sTargetFile.Length; i++)
            {
                // Each entry is stored relative to the staging folder by cutting off everything up
                // to the first "Tmp" plus the separator after it; e.g. a path ending in
                // Tmp\Param\A.xml becomes Param\A.xml.
                sTargetFile[i] = sFile[i].Substring(sFile[i].IndexOf("Tmp") + 4);
            }

            if (File.Exists(m_szZipPath))
            {
                Disk.File.CheckAndRemove(m_szZipPath);
            }

            // The progress-box path adds the item size info to the zip comment and reports errors
            // through its returned text. The silent path writes the comment alone and judges
            // success only by whether the zip file exists.
            if (m_isShowProgress)
            {
                ZipBox Frm_ZipProgress = new ZipBox();
                Frm_ZipProgress.PutContext(ResMap.Lookup("MMI::Zip") + m_szZipPath);

                szMsg = Frm_ZipProgress.Compress(
                    sFile.ToArray(),
                    sTargetFile, 
                    m_szZipPath,
                    5, 
                    m_szFileComment + szItemInfo);
                
                if (szMsg.Length != 0)
                {
                    return;
                }
            }
            else
            {
                ZipFunc.Compress(sFile.ToArray(),
                    sTargetFile, 
                    m_szZipPath, 
                    5, 
                    m_szFileComment);

                if (!File.Exists(m_szZipPath))
                {
                    szMsg = ResMap.Lookup("MMI::ZipFileFail");
                    return;
                }
            }
            string szNames = "";
            bool bResult = Disk.File.GetCRC(m_szZipPath, ref szNames);

            if (bResult == false)
            {
                szMsg = ResMap.Lookup("MMI::Common::CalCRCFail");
                return;
            }

            // The text CRC in the zip's name is replaced by the value GetCRC returned, and .zip is
            // appended; e.g. Backup_MB_CRC with result 1A2B gives Backup_MB_1A2B.zip. Any file
            // already at that name is removed before the zip is moved there.
            string ZIP_CRC = Disk.File.Name(m_szZipPath);
            ZIP_CRC = ZIP_CRC.Replace("CRC", szNames);
            string szFileDest = m_szDestDirPath + "\\" + ZIP_CRC + ".zip";
            Disk.File.CheckAndRemove(szFileDest);

            Disk.File.CheckAndMove(m_szZipPath, szFileDest);
        }

        string m_szDestDirPath;
        string m_szZipPath;
        string m_szFileName;
        string m_szFileComment;

        IBackupItemMgr m_BackupItemMgr;
        bool[] m_isEnableList;
        bool m_isNeedInstallXml;
        bool m_isShowProgress;
        ulong m_nTotalBacUpSize;
    }//end class BackupAction
}
