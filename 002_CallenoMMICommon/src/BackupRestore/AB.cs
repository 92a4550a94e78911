/*
 * Runs an automatic cross-disk backup that is requested by flag files and checks beforehand that
 * there is room for it. The `*_CreateFlag` methods leave an empty marker file, and a later
 * `DoAutoBackup` call runs one backup per marker present and then deletes that marker. `\DiskC`
 * content is zipped into `\DiskA\AB`, `\DiskA` content into `\DiskC\AB`, and the OCRes set also
 * into `\DiskA\AB`. The space checks compare a disk's free space with the summed size of the
 * enabled items in the matching backup lists. Every public method does nothing, or reports enough
 * space, unless both `\DiskC` and `\DiskA` exist.
 */
using System;
using Calleno.MMICommon.Tools;
using System.IO;
using Calleno.MMICommon.BackupRestore;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.BackupRestore
{
    public class AB
    {
        /// <summary>
        /// Each marker's mere presence requests one backup on the next `DoAutoBackup` call; its
        /// content is never read.
        /// </summary>
        const string DISKC_FLAG = @"\DiskC\AB\isNeedAutoBackup.txt";
        const string DISKA_FLAG = @"\DiskA\AB\isNeedAutoBackup.txt";
        const string OCRES_FLAG = @"\DiskC\AB\isNeedOCResAutoBackup.txt";

        /// <summary>
        /// Shared by all callers through `IsRunning`; `DoAutoBackup` sets it while a flagged backup
        /// is in progress and clears it at the end.
        /// </summary>
        private static bool m_isABRunning = false;

        public static bool DiskC_CheckBackupSpace()
        {
            // With a disk missing no backup can run, so space is reported as sufficient rather
            // than blocking the caller.
            if (!isDiskExist())
                return true;

            AB_BackupList backuplist;
            IBackupItemMgr project;
            ulong freesize;
            ulong needsize = 0;

            // The one free-space figure of `\DiskC` is compared against the combined need of both
            // the `DiskC` and `DiskC_OCRes` lists; for example, 100 free against 60 + 50 needed
            // gives false.
            freesize = Disk.GetFreeSpace(@"\DiskC");

            backuplist = new AB_BackupList("DiskC");
            project = new BackupItemMgr(backuplist.GetAutoBackupList());
            // Only items flagged in the enabled list are counted toward the needed size.
            needsize = project.GetBackupNeedSize(backuplist.GetAutoBackupEnabledList());

            backuplist = new AB_BackupList("DiskC_OCRes");
            project = new BackupItemMgr(backuplist.GetAutoBackupList());
            needsize += project.GetBackupNeedSize(backuplist.GetAutoBackupEnabledList());

            // Equal free and needed sizes still count as enough space.
            if (freesize < needsize)
            {
                return false;
            }

            return true;
        }

        public static bool DiskA_CheckBackupSpace()
        {
            if (!isDiskExist())
                return true;

            AB_BackupList backuplist;
            IBackupItemMgr project;
            ulong freesize;
            ulong needsize = 0;

            // Only the `DiskA` list is counted here; OCRes items are not part of this check.
            freesize = Disk.GetFreeSpace(@"\DiskA");

            backuplist = new AB_BackupList("DiskA");
            project = new BackupItemMgr(backuplist.GetAutoBackupList());
            needsize = project.GetBackupNeedSize(backuplist.GetAutoBackupEnabledList());

            if (freesize < needsize)
            {
                return false;
            }

            return true;
        }


        public static void DiskC_CreateFlag()
        {
            if (!isDiskExist())
                return;
            // An existing marker is left as is, so repeated requests still produce a single
            // backup.
            if(!File.Exists(DISKC_FLAG))
            {
                // The `AB` folder is created first because `File.Create` cannot create missing
                // directories.
                Disk.Dir.CheckAndCreate(@"\DiskC\AB\");
                // `File.Create` returns an open stream; closing it at once releases the handle so
                // the marker can later be deleted.
                File.Create(DISKC_FLAG).Close();
            }
        }
        public static void DiskA_CreateFlag()
        {
            if (!isDiskExist())
                return;
            if (!File.Exists(DISKA_FLAG))
            {
                Disk.Dir.CheckAndCreate(@"\DiskA\AB\");
                File.Create(DISKA_FLAG).Close();
            }
        }

        public static void OCRes_CreateFlag()
        {
            if (!isDiskExist())
                return;
            if (!File.Exists(OCRES_FLAG))
            {
                Disk.Dir.CheckAndCreate(@"\DiskC\AB\");
                File.Create(OCRES_FLAG).Close();
            }
        }
        public static bool IsRunning
        {
            set { m_isABRunning = value; }
            get { return m_isABRunning; }
        }

        public static void DoAutoBackup()
        {
            if (!isDiskExist())
                return;

            // Both folders are ensured because each backup writes to the opposite disk.
            Disk.Dir.CheckAndCreate(@"\DiskC\AB\");
            Disk.Dir.CheckAndCreate(@"\DiskA\AB\");

            // Markers are handled in a fixed order: DiskC, then DiskA, then OCRes. Each marker is
            // removed only after its backup call returns, so if that call throws, the marker stays
            // and the backup is requested again next time.
            if (File.Exists(DISKC_FLAG))
            {
                IsRunning = true;
                Disk_AutoBackup(E_AB_Action.AB_DiskC);
                Disk.File.CheckAndRemove(DISKC_FLAG);
            }
            if (File.Exists(DISKA_FLAG))
            {
                IsRunning = true;
                Disk_AutoBackup(E_AB_Action.AB_DiskA);
                Disk.File.CheckAndRemove(DISKA_FLAG);
            }
            if (File.Exists(OCRES_FLAG))
            {
                IsRunning = true;
                Disk_AutoBackup(E_AB_Action.AB_DiskC_OCRes);
                Disk.File.CheckAndRemove(OCRES_FLAG);
            }

            // Cleared once after all three checks, not after each backup.
            IsRunning = false;
        }

        #region Private Methodus

        private static bool isDiskExist()
        {
            // Both disk roots must exist; either one missing counts as no disk.
            if (!Directory.Exists(@"\DiskC"))
            {
                return false;
            }
            if (!Directory.Exists(@"\DiskA"))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Picks the source list, target folder and zip name for the action, deletes earlier
        /// auto-backup zips in the target, then zips the enabled items there with a time-stamped
        /// comment.
        /// </summary>
        private static void Disk_AutoBackup(E_AB_Action AB_Action)
        {
            AB_BackupList backuplist;
            DateTime      Now = DateTime.Now;

            //!!! max len of zip comment = 65535
            string ModelName = Calleno.OpenCNC.Cnc.OptionProtect.SerialNo + "_" +
                            String.Format("{0:0000}", Now.Year) +
                            String.Format("{0:00}", Now.Month) +
                            String.Format("{0:00}", Now.Day);

            // Format "u" writes the local time in the sortable `yyyy-MM-dd HH:mm:ssZ` pattern
            // without converting it to UTC. The name above is the serial number, an underscore and
            // a zero-padded `yyyyMMdd` date, so the zip name changes daily.
            string szAutoBackupComment = "AutoBackup at: " + Now.ToString("u");
            bool isSelf = false;
            string szWritePath = "";
            string szZipName = "";

            switch (AB_Action)
            {
                case E_AB_Action.AB_DiskC:
                    szWritePath = @"\DiskA\AB";
                    backuplist = new AB_BackupList("DiskC");
                    szZipName = ModelName + "_AB_CRC.zip";
                    // Old auto backups in the target folder are deleted before writing.
                    // "_AB_OCRes_" zips in \DiskA\AB are left out.
                    Disk.File.DeletePattern(szWritePath, "*_AB_*.zip", "_AB_OCRes_");
                    break;
                // No exclusion is needed here because OCRes zips are only written to `\DiskA\AB`.
                case E_AB_Action.AB_DiskA:
                    szWritePath = @"\DiskC\AB";
                    backuplist = new AB_BackupList("DiskA");
                    szZipName = ModelName + "_AB_CRC.zip";
                    Disk.File.DeletePattern(szWritePath, "*_AB_*.zip");
                    break;
                // The narrower pattern deletes only older OCRes zips, so the DiskC backup zips in
                // the same folder survive.
                case E_AB_Action.AB_DiskC_OCRes:
                    szWritePath = @"\DiskA\AB";
                    backuplist = new AB_BackupList("DiskC_OCRes");
                    szZipName = ModelName + "_AB_OCRes_CRC.zip";
                    Disk.File.DeletePattern(szWritePath, "*_AB_OCRes_*.zip");
                    break;
                // Unknown actions return before `backuplist` would be used, which also keeps it
                // definitely assigned for the compiler.
                default:
                    return;
            }

            // The manager gets the full item list, and `chkItems` marks by position which of those
            // items are backed up.
            IBackupItemMgr project = new BackupItemMgr(backuplist.GetAutoBackupList());
            bool[] chkItems = backuplist.GetAutoBackupEnabledList();
            IBackupAction release = new BackupAction(project, chkItems, true, false);

            // The destination and the comment are set on the action before `DoBackUpFile` writes
            // the zip.
            release.SetDestPath(szWritePath, szZipName);
            release.SetZipFileComment(szAutoBackupComment);
            release.DoBackUpFile(isSelf);
        }

        #endregion
        
    }
}
