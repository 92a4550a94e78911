/*
 * Builds the lists of file paths that a backup packs from DiskC and DiskA, and answers whether
 * backup or restore is possible based on which archives exist. ProcessDiskCFileList walks fixed
 * folders and single files. Some sources are first copied to a staging path (\Windows, \OPLog,
 * \SystemInfoTxt, \BootPicture, SB.new, OpenInstaller.new), and the copy's path goes into the list
 * instead of the source. The caller's list is passed through every helper, and the helpers shown
 * here only append to it and never remove duplicates. Once the listed files have been packed,
 * DeleteTempDirectorys and DeleteTempFiles remove some of these staging copies.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using Calleno.MMICommon.Tools;
using SYMERIX.OpenInstaller.Utility;
namespace Calleno.MMICommon.Install_Backup
{
    public class SBUtility
    {

        #region property
        /// <summary>
        /// Routine, Configuration File, Registry Key, File Filter, PLC program, Ini, ini, OpenCNC data
        /// </summary>
        static String m_Dir_DiskC = @"\DiskC\SB\";

        /// <summary>
        /// Door => folder for copy ( SB script can read back modified configurations item, OpenCNC data, user added files )
        /// </summary>
        static String m_Dir_DiskA = @"\DiskA\SB\";

        /// <summary>
        /// Search pattern for restore archives; ExistRestoreFile passes it to Directory.GetFiles.
        /// </summary>
        static String m_FileFilter = "SB_????????.zip";     
        /// <summary>
        /// Variant that allows any prefix before _SB_; ExistRestoreFile does not use it.
        /// </summary>
        static String m_ExFileFilter = "*_SB_????????.zip"; 

        static String m_PackageXML = "OpenInstallerConfigurationFile.xml";

        static public String Dir_DiskC
        {
            get
            {
                return m_Dir_DiskC;
            }
        }

        static public String Dir_DiskA
        {
            get
            {
                return m_Dir_DiskA;
            }
        }

        static public String FileFilter
        {
            get
            {
                return m_FileFilter;
            }
        }

        static public String ExFileFilter
        {
            get
            {
                return m_ExFileFilter;
            }
        }

        static public String PackageXML
        {
           get
           {
               return m_PackageXML;
           }
        }
        #endregion

        #region Public funcitons

        /// <summary>
        /// Check Doors exit
        /// </summary>
        static public bool bCanInternalBackup
        {
            get
            {
                // Internal backup counts as possible when the \DiskA root folder exists; nothing
                // inside it is checked.
                return Directory.Exists(@"\DiskA");
            }
        }

        static public bool bCanRestoreDiskC
        {
            get
            {
                // True only when \DiskA\SB\ exists and holds at least one file matching
                // FileFilter.
                return ExistRestoreFile(Dir_DiskA);
            }
        }

        static public bool bCanRestoreDiskA
        {
            get
            {
                // True only when \DiskC\SB\ exists and holds at least one file matching
                // FileFilter.
                return ExistRestoreFile(Dir_DiskC);
            }
        }

        /// <summary>
        /// Get all files to be backed-up in DiskC, and select them 
        /// </summary>
        /// <param name="DiskC_Files"></param>
        static public void ProcessDiskCFileList(List<String> DiskC_Files)
        {
            // From here on every step only adds paths, and several of them first copy a source to
            // a staging path and list that copy instead of the original.
            ProcessWindowsFileList(DiskC_Files);      
            ProcessSharedFileList(DiskC_Files);

	        ProcessOpenCNCFileList(DiskC_Files);
            Disk.GetAllSubFiles(DiskC_Files, @"\DiskC\OCRes");      //== 人機客制資料
            Disk.GetAllSubFiles(DiskC_Files, @"\DiskC\StdMMIRes");  //== 標準人機客制檔案
            Disk.GetAllSubFiles(DiskC_Files, @"\DiskC\PrdMMIRes");  //== 標準產品檔案
            // These single files are listed only if present; a missing one is skipped without
            // error.
            CheckAndAddtoList(@"\DiskC\CEINIT.XML", DiskC_Files);
            CheckAndAddtoList(@"\DiskC\OCUp.exe", DiskC_Files);
            CheckAndAddtoList(@"\DiskC\OCDown.exe", DiskC_Files);
            CheckAndAddtoList(@"\DiskC\welock.exe", DiskC_Files);

	        // Lists \DiskC\SB.new, a copy of SB.exe, rather than SB.exe itself.
	        ProcessSBFile(DiskC_Files);
            // For DiskC the registry file is taken from DiskC2, while ProcessDiskAFileList takes
            // it from \DiskA\OpenCNC\User.
            CheckAndAddtoList(@"\DiskC2\OpenCNC\User\Registry.Dat", DiskC_Files);
            // Logs from \DiskC and \DiskC2 go into the same \OPLog folder, but the disk root is
            // part of each copy's name, so the two sets do not overwrite each other.
            ProcessOPLogFileList(DiskC_Files, @"\DiskC");
            ProcessOPLogFileList(DiskC_Files, @"\DiskC2");
            ProcessDriverParamFileList(DiskC_Files);
            ProcessSystemInfoTxtFileList(DiskC_Files);
            ProcessBootPictureFileList(DiskC_Files);

            Disk.GetAllSubFiles(DiskC_Files, @"\DiskC\SysData");
            Disk.GetAllSubFiles(DiskC_Files, @"\DiskC2\SysData");

            // Only subfolders of \DiskC\Fonts are walked, so files lying directly in \DiskC\Fonts
            // are not added here; Directory.GetDirectories throws DirectoryNotFoundException if
            // \DiskC\Fonts is missing.
            foreach (String s in System.IO.Directory.GetDirectories(@"\DiskC\Fonts"))
            {
                Disk.GetAllSubFiles(DiskC_Files, s);
            }
        }

        /// <summary>
        /// Shorter list for DiskA: its registry file, copies of its OPLog files in \OPLog named
        /// from the disk root plus the file name (e.g. \OPLog\DiskA_ followed by the log's name),
        /// and everything under \DiskA\SysData.
        /// </summary>
        static public void ProcessDiskAFileList(List<string> DiskA_Files)
        {
            CheckAndAddtoList(@"\DiskA\OpenCNC\User\Registry.Dat", DiskA_Files);
            ProcessOPLogFileList(DiskA_Files, @"\DiskA");
            Disk.GetAllSubFiles(DiskA_Files, @"\DiskA\SysData");
        }
        #endregion

        #region delete temp functions
        /// <summary>
        /// Removes the staging folders that the OPLog, system-info and boot-picture steps fill;
        /// listed paths point into them, so call this only after the files have been packed.
        /// </summary>
        static public void DeleteTempDirectorys()
        {
            Disk.Dir.CheckAndRemove( "OPLog" );
            Disk.Dir.CheckAndRemove( "DriverParameter" );
            Disk.Dir.CheckAndRemove( "SystemInfoTxt" );
            Disk.Dir.CheckAndRemove( "BootPicture" );
        }

        static public void DeleteTempFiles()
        {
            // SB.new is the copy that ProcessSBFile makes from SB.exe.
            Disk.File.CheckAndRemove("\\DiskC\\SB.new");
        }
        #endregion

        static private bool ExistRestoreFile(string strDir)
        {
            if(!Directory.Exists(strDir))
            {
                return false;
            }
            // Only the FileFilter pattern counts here; names matching only ExFileFilter are not
            // looked for.
            String[] FileList = Directory.GetFiles(strDir , FileFilter);

            if (FileList.Length <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Windows folder, Backup all files in Windows folder
        /// </summary>
        /// <param name="Disk_Files"></param>
        static private void ProcessWindowsFileList(List<String> Disk_Files)
        {
            // Each file under \DiskC\Shared\Windows is copied to the same relative path under
            // \Windows, e.g. \DiskC\Shared\Windows\a.txt becomes \Windows\a.txt, and the \Windows
            // path is what gets listed.
            List<String> tmp_files = new List<String>();
            Disk.GetAllSubFiles(tmp_files, @"\DiskC\Shared\Windows");

            // Only the \Windows root is created here before copying.
            if (!Directory.Exists("\\Windows"))
            {
                Directory.CreateDirectory("\\Windows");
            }

            for (int i = 0; i < tmp_files.Count; i++)
            {
                String full_name = tmp_files[i];
                String short_name = full_name.Replace( "\\DiskC\\Shared", "" );

                if (System.IO.File.Exists(tmp_files[i]))
                {
                    Disk.File.CopyFile(tmp_files[i], short_name, false, true);
                    Disk_Files.Add(short_name);
                }
            }
        }

        /// <summary>
        /// \DiskC\Shared folder, ***** exclude OpemInstaller solution *****
        /// </summary>
        /// <param name="Disk_Files"></param>
        static private void ProcessSharedFileList(List<String> Disk_Files)
        {
			// The installer's own exe and its .new copy are kept out of the list by a
			// case-insensitive match on the full path; a fresh copy of the exe is then listed
			// under the .new name instead.
			String tmp_full_name = @"\DiskC\Shared\Dotnet\OpenInstaller.exe";
            List<String> tmp_files = new List<String>();
            List<String> delete_files = new List<String>();
            tmp_full_name = tmp_full_name.ToLower();
            String tmp_full_name2 = @"\DiskC\Shared\Dotnet\OpenInstaller.new".ToLower();
            
            Disk.GetAllSubFiles(tmp_files, @"\DiskC\Shared");

            for (int i = 0; i < tmp_files.Count; i++)
            {
                String file_name = tmp_files[i];
                String lower_file_name = file_name.ToLower();
                // Example: \DISKC\Shared\DotNet\OpenInstaller.EXE lowers to the same string as
                // tmp_full_name, so it is dropped.
                if (lower_file_name == tmp_full_name || lower_file_name == tmp_full_name2)
                {
                    delete_files.Add(file_name);
                }
            }

            // Matches are removed in a second pass so that tmp_files is not changed while the
            // first loop walks it; List.Remove drops only the first equal entry.
            for (int i = 0; i < delete_files.Count; i++)
            {
                String file_name = delete_files[i];
                tmp_files.Remove(file_name);
            }

            for (int i = 0; i < tmp_files.Count; i++)
            {
                Disk_Files.Add(tmp_files[i]);
            }

			
            if (System.IO.File.Exists("\\DiskC\\Shared\\Dotnet\\OpenInstaller.exe"))
            {
                // Overwrites any older OpenInstaller.new. Because an older .new was filtered out
                // above, the .new path appears in the list only once.
                System.IO.File.Copy("\\DiskC\\Shared\\Dotnet\\OpenInstaller.exe", "\\DiskC\\Shared\\Dotnet\\OpenInstaller.new", true);
                Disk_Files.Add("\\DiskC\\Shared\\Dotnet\\OpenInstaller.new");
            }
        }

        /// <summary>
        /// \DiskC\OpenCNC folder, ***** exclude OPLog files *****
        /// </summary>
        /// <param name="Disk_Files"></param>
        private static void ProcessOpenCNCFileList(List<String> Disk_Files)
        {
            List<String> tmp_files = new List<String>();
            List<String> delete_files = new List<String>();
            // Matches \DiskC\OpenCNC\User\OPLog.0 to OPLog.2 case-insensitively. Those logs are
            // collected separately by ProcessOPLogFileList, so they are dropped from this folder
            // walk.
            String full_name = @"\DiskC\OpenCNC\User\OPLog.".ToLower();
            Disk.GetAllSubFiles(tmp_files, @"\DiskC\OpenCNC");

            for (int i = 0; i < tmp_files.Count; i++)
            {
                String file_name = tmp_files[i];
                String lower_file_name = file_name.ToLower();
                for (int j = 2; j >= 0; j--)
                {
                    if (lower_file_name == full_name + j.ToString())
                    {
                        delete_files.Add(file_name);
                    }
                }
            }

            for (int i = 0; i < delete_files.Count; i++)
            {
                String file_name = delete_files[i];
                tmp_files.Remove(file_name);
            }

            for (int i = 0; i < tmp_files.Count; i++)
            {
                Disk_Files.Add(tmp_files[i]);
            }
        }

		/// <summary>
		/// SB Script File 
		/// </summary>
		/// <param name="Disk_Files"></param>
		private static void ProcessSBFile(List<String> Disk_Files)
		{
			String SB_OriFileName = @"\DiskC\SB.exe";
			String SB_NewFileName = @"\DiskC\SB.new";

			// The .new path is added right after CopyFile, without checking that SB.exe exists.
			Disk.File.CopyFile(SB_OriFileName, SB_NewFileName, false, true);
			Disk_Files.Add(SB_NewFileName);
		}

        static private void ProcessDriverParamFileList(List<String> Disk_Files)
        {
        }  

        /// <summary>
        /// OpLog*.txt
        /// </summary>
        /// <param name="Disk_Files"></param>
        private static void ProcessOPLogFileList(List<String> Disk_Files, String srcDisk)
        {
            List<String> OPLogFiles = new List<String>();
            //------  Get the lastest OpLog file
            String strOPLogFileName;

            // The generation number is appended below, e.g. srcDisk \DiskC2 and i = 1 give
            // \DiskC2\OpenCNC\User\OPLog.1.
            strOPLogFileName = srcDisk + @"\OpenCNC\User\OPLog.";

            if (!Directory.Exists(@"\OPLog"))
            {
                Directory.CreateDirectory(@"\OPLog");
            }

            // Checks generations 2, 1 and 0 in that order and copies each one that exists.
            for (int i = 2; i >= 0; i--)
            {
                String tmp;
                tmp = strOPLogFileName + i.ToString();
                if (System.IO.File.Exists(tmp))
                {
                    // Example: srcDisk \DiskA gives \OPLog\DiskA_ followed by the name and
                    // extension that Disk.File.NameAndExt returns for the log.
                    String tmpDiskADst = @"\OPLog" + srcDisk + "_" + Disk.File.NameAndExt(tmp);
                    Disk.File.CopyFile(tmp, tmpDiskADst, false, true);
                    Disk_Files.Add(tmpDiskADst);
                }
            }
        }

        private static void ProcessSystemInfoTxtFileList(List<String> Disk_Files)
        {
            Disk.Dir.CheckAndCreate("SystemInfoTxt");
            String strFilePath = SystemInfo.CreateConfigTxtFile(@"\SystemInfoTxt");

            // Only a non-empty returned path is listed.
            if (strFilePath.Length > 0)
            {
                Disk_Files.Add(strFilePath);
            }
        }

        private static void ProcessBootPictureFileList(List<String> Disk_Files)
        {
            Disk.Dir.CheckAndCreate("BootPicture");

            String strSrcFilePath = @"\DiskC\Bootcepc.bmp";
            String strDstFilePath = @"\BootPicture\Bootcepc.bmp";

            // Without a boot picture, nothing is copied or listed.
            if (!Disk.File.Exist(strSrcFilePath))
            {
                return;
            }

            Disk.File.CopyFile(strSrcFilePath, strDstFilePath, false, false);
            Disk_Files.Add(strDstFilePath);
        }

        /// <summary>
        /// Plain existence filter used for the fixed single files.
        /// </summary>
        static private void CheckAndAddtoList(String strFile, List<String> Files)
        {
            if (System.IO.File.Exists(strFile))
            {
                Files.Add(strFile);
            }
        }
    }
}
