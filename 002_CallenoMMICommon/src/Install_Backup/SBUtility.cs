/*
 * Gathers the file paths that go into an internal backup and reports whether a backup or a restore
 * is possible. ProcessDiskCFileList and ProcessDiskAFileList append to a list the caller supplies.
 * Several helpers also write to disk as they go: they copy files to staging places (\Windows,
 * \OPLog, and an OpenInstaller.new copy) and list the copy instead of the source. OPLog.0 to
 * OPLog.2 are held out of the general OpenCNC pass and enter the list only as renamed copies in
 * \OPLog. The bCan flags probe the file system on every read, and nothing is cached.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Calleno.MMICommon.Install_Backup
{
    public class SBUtility
    {
        public static string Dir_DiskC
        {
            get { return m_Dir_DiskC; }
        }
        public static string Dir_DiskA
        {
            get { return m_Dir_DiskA; }
        }
        public static string FileFilter
        {
            get { return m_FileFilter; }
        }
        public static string ExFileFilter
        {
            get { return m_ExFileFilter; }
        }
        public static string PackageXML
        {
            get { return m_PackageXML; }
        }

        /// <summary>
        /// These paths are rooted with no drive letter. The trailing backslash lets a file name be
        /// appended directly.
        /// </summary>
        private static string m_Dir_DiskC = "\\DiskC\\SB\\";
        private static string m_Dir_DiskA = "\\DiskA\\SB\\";
        /// <summary>
        /// ExistRestoreFile hands this wildcard pattern to Directory.GetFiles.
        /// </summary>
        private static string m_FileFilter = "SB_????????.zip";
        private static string m_ExFileFilter = "*_SB_????????.zip";
        private static string m_PackageXML = "OpenInstallerConfigurationFile.xml";

        /// <summary>
        /// This is true only while a \DiskA folder exists, and it is re-checked on every read.
        /// </summary>
        public static bool bCanInternalBackup
        {
            get { return System.IO.Directory.Exists(@"\DiskA"); }
        }

        /// <summary>
        /// This is true when the DiskA SB folder holds at least one name matching FileFilter.
        /// </summary>
        public static bool bCanRestoreDiskC
        {
            get { return ExistRestoreFile(Dir_DiskA); }
        }

        /// <summary>
        /// This is true when the DiskC SB folder holds at least one name matching FileFilter.
        /// </summary>
        public static bool bCanRestoreDiskA
        {
            get { return ExistRestoreFile(Dir_DiskC); }
        }

        #region Process File Lists for Internal Backup
        /// <summary>
        /// The method only appends: a reused list keeps its older entries and duplicates are not
        /// filtered. The OPLog pass runs for both \DiskC and \DiskC2, and their copies stay apart
        /// through the disk prefix in the copy name.
        /// </summary>
        public static void ProcessDiskCFileList(List<string> DiskC_Files)
        {
            
            ProcessWindowsFileList(DiskC_Files);

            ProcessSharedFileList(DiskC_Files);

            ProcessOpenCNCFileList(DiskC_Files);
            
            // The resource folders are listed where they are, without being copied.
            Tools.Disk.GetAllSubFiles(DiskC_Files,@"\DiskC\OCRes");
            Tools.Disk.GetAllSubFiles(DiskC_Files,@"\DiskC\StdMMIRes");
            Tools.Disk.GetAllSubFiles(DiskC_Files, @"\DiskC\PrdMMIRes");
            // Each single file is added only if it exists, so a missing one is skipped without
            // error. Note that this Registry.Dat is taken from \DiskC2.
            CheckAndAddtoList(@"\DiskC\CEINIT.XML", DiskC_Files);
            CheckAndAddtoList(@"\DiskC\OCUp.exe", DiskC_Files);
            CheckAndAddtoList(@"\DiskC\OCDown.exe", DiskC_Files);
            CheckAndAddtoList(@"\DiskC\welock.exe", DiskC_Files);
            CheckAndAddtoList(@"\DiskC2\OpenCNC\User\Registry.Dat", DiskC_Files);

            ProcessOPLogFileList(DiskC_Files, @"\DiskC");
            ProcessOPLogFileList(DiskC_Files, @"\DiskC2");
        }

        /// <summary>
        /// The method mirrors \DiskC\Shared\Windows into \Windows and lists the destination paths,
        /// not the sources. For example, \DiskC\Shared\Windows\Fonts\a.ttf becomes
        /// \Windows\Fonts\a.ttf.
        /// </summary>
        public static void ProcessWindowsFileList(List<string> DiskC_Files)
        {
            List<string> szFileList = new List<string>();

            Tools.Disk.GetAllSubFiles(szFileList, @"\DiskC\Shared\Windows");

            // Only the top \Windows folder is created here. Nothing in this method creates
            // subfolders below it.
            if (!System.IO.Directory.Exists("\\Windows"))
            {
                System.IO.Directory.CreateDirectory("\\Windows");
            }

            for (int i = 0; i < szFileList.Count; i++)
            {
                string szSrcFile = szFileList[i];
                // Replace is case-sensitive, so a path cased differently, such as
                // \diskc\shared\..., is left unchanged. In that case the destination equals the
                // source.
                string szDstFile = szSrcFile.Replace("\\DiskC\\Shared", "");

                // Entries that no longer exist are skipped instead of being copied.
                if (System.IO.File.Exists(szFileList[i]))
                {
                    Tools.Disk.File.SafeCopy(szFileList[i], szDstFile);
                    DiskC_Files.Add(szDstFile);
                }
            }
        }

        /// <summary>
        /// Everything under \DiskC\Shared is listed except OpenInstaller.exe and OpenInstaller.new.
        /// A fresh .new is then made from the current .exe and listed. Dropping the old .new first
        /// keeps it from appearing twice once the fresh copy is added.
        /// </summary>
        public static void ProcessSharedFileList(List<string> DiskC_Files)
        {
            List<string> szFileList = new List<string>();
            List<string> szSpecialFileList = new List<string>();

            // Both special names are lower-cased so the comparison below ignores case.
            string szSpecialFile1 = @"\DiskC\Shared\Dotnet\OpenInstaller.exe".ToLower();
            string szSpecialFile2 = @"\DiskC\Shared\Dotnet\OpenInstaller.new".ToLower();

            Tools.Disk.GetAllSubFiles(szFileList, @"\DiskC\Shared");

            for (int i = 0; i < szFileList.Count; i++)
            {
                string szSrcFile = szFileList[i];
                string szSrcFileLower = szSrcFile.ToLower();

                if (szSrcFileLower == szSpecialFile1 || szSrcFileLower == szSpecialFile2)
                {
                    // The original-case path is kept because List.Remove below compares
                    // case-sensitively against the szFileList entries.
                    szSpecialFileList.Add(szSrcFile);
                }
            }

            for (int i = 0; i < szSpecialFileList.Count; i++)
            {
                string szSpecialSrcFile = szSpecialFileList[i];

                szFileList.Remove(szSpecialSrcFile);
            }

            for (int i = 0; i < szFileList.Count; i++)
            {
                DiskC_Files.Add(szFileList[i]);
            }


            // Copy overwrites any existing .new. If the .exe is absent, neither file is listed.
            if (System.IO.File.Exists(@"\DiskC\Shared\Dotnet\OpenInstaller.exe"))
            {
                System.IO.File.Copy(@"\DiskC\Shared\Dotnet\OpenInstaller.exe", @"\DiskC\Shared\Dotnet\OpenInstaller.new",true);
                DiskC_Files.Add(@"\DiskC\Shared\Dotnet\OpenInstaller.new");
            }

        }

        /// <summary>
        /// Everything under \DiskC\OpenCNC is listed except User\OPLog.0, .1 and .2, matched
        /// ignoring case. Those arrive through ProcessOPLogFileList as renamed copies. Any other
        /// suffix, such as OPLog.3, is not excluded and stays in the list.
        /// </summary>
        public static void ProcessOpenCNCFileList(List<string> DiskC_Files)
        {
            List<string> szFileList = new List<string>();
            List<string> szSpecialFileList = new List<string>();
            
            string szSpecialFile = @"\DiskC\OpenCNC\User\OPLog.".ToLower();

            Tools.Disk.GetAllSubFiles(szFileList, @"\DiskC\OpenCNC");

            for (int i = 0; i < szFileList.Count; i++)
            {
                string szSrcFile = szFileList[i];
                string szSrcFileLower = szSrcFile.ToLower();

                // The suffixes are checked from 2 down to 0, and a path can match at most one of
                // them.
                for (int j = 2; j >= 0; j--)
                {
                    if(szSrcFileLower ==  szSpecialFile + j.ToString())
                    {
                        szSpecialFileList.Add(szSrcFile);
                    }
                }
            }

            for (int i = 0; i < szSpecialFileList.Count; i++)
            {
                string szSpecialSrcFile = szSpecialFileList[i];

                szFileList.Remove(szSpecialSrcFile);
            }

            for (int i = 0; i < szFileList.Count; i++)
            {
                DiskC_Files.Add(szFileList[i]);
            }
        }

        /// <summary>
        /// 備份OPLog檔案。Add OpLog File (\OpenCNC\User\OPLog.?) To DiskC_Files and Copy Them to \OPLog
        /// </summary>
        /// <param name="DiskC_Files"></param>
        /// <param name="srcDisk"></param>
        public static void ProcessOPLogFileList(List<string> DiskC_Files ,string srcDisk)
        {
            List<string> szTempList = new List<string>();

            // srcDisk is passed without a trailing backslash, for example @"\DiskC", which gives
            // \DiskC\OpenCNC\User\OPLog.
            string szSpecialFile = srcDisk + @"\OpenCNC\User\OPLog.";

            //Make Temp Dir if not Created
            if (!System.IO.Directory.Exists("\\OPLog"))
            {
                System.IO.Directory.CreateDirectory("\\OPLog");
            }

            for (int j = 2; j >= 0; j--)
            {
                string szFullFilePath = szSpecialFile + j.ToString();

                if (System.IO.File.Exists(szFullFilePath))
                {
                    // For example, srcDisk \DiskC with a NameAndExt result of OPLog.2 yields
                    // \OPLog\DiskC_OPLog.2. The prefix keeps copies from \DiskC, \DiskC2 and
                    // \DiskA apart in the one \OPLog folder.
                    string szNewFile = @"\OPLog" + srcDisk + "_" + Tools.Disk.File.NameAndExt(szFullFilePath);
                    Tools.Disk.File.SafeCopy(szFullFilePath, szNewFile);
                    // The copy is listed rather than the source.
                    DiskC_Files.Add(szNewFile);
                }
            }

            return;
        }

        /// <summary>
        /// DiskA contributes only its Registry.Dat and its OPLog copies.
        /// </summary>
        public static void ProcessDiskAFileList(List<string> DiskA_Files)
        {
            CheckAndAddtoList(@"\DiskA\OpenCNC\User\Registry.Dat", DiskA_Files);
            ProcessOPLogFileList(DiskA_Files, @"\DiskA");
        }
        #endregion

        /// <summary>
        /// A path is appended only if the file exists at this moment, and duplicates are not
        /// checked.
        /// </summary>
        public static void CheckAndAddtoList(string strFile,List<string>Files)
        {
            if (File.Exists(strFile))
            {
                Files.Add(strFile);
            }
        }

        private static bool ExistRestoreFile(string strDir)
        {
            // A missing folder returns false here, before GetFiles would throw
            // DirectoryNotFoundException.
            if (!System.IO.Directory.Exists(strDir))
            {
                return false;
            }

            string[] szCompressedFiles = System.IO.Directory.GetFiles(strDir, FileFilter);

            if (szCompressedFiles.Length > 0)
            {
                return true;
            }
            else
                return false;
        }
    }
}
