/*
 * Backs up and restores the maker resource tree. Backup copies the maker resource root into the
 * user temporary folder, then deletes per-model customer string files from the OCRes copy there.
 * Restore walks every file under the archive's OCRes folder and copies each one to the same
 * relative place below DiskC\OCRes in the destination root.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.BackupRestore
{
    public class OCResCopy : IBackupCopy
    {
        private List<PathPair> m_PathList;

        public OCResCopy(List<PathPair> PathList)
        {
            m_PathList = new List<PathPair>();

            foreach (PathPair tPath in PathList)
            {
                m_PathList.Add(tPath);
            }
        }

        public bool CopyCNCDataTo(string szDestFolder)
        {

            // copy OCRes System Information
            string szSrcFolder = "";
            List<string> SrcFolderList = new List<string>();
            //This is new feature, if customer modify string file, and restore it can replace original one
            szSrcFolder = Paths.Res.Maker.Root;

            // The destination passed in is replaced, so the copy always lands in the user
            // temporary folder.
            szDestFolder = Paths.Dir.UserTmp;
            String OCResPathInTmp = Paths.Dir.UserTmp + "\\OCRes";
            Directory.CreateDirectory(szDestFolder);

            // Creates the source root if it is missing, so the list copy has a folder to read.
            Tools.Disk.Dir.CheckAndCreate(Paths.Res.Maker.Root);
            SrcFolderList.Add(szSrcFolder);

            Tools.DiskUI.m_FileCopyBox.ListCopyTo(SrcFolderList, szDestFolder, true, false);

            if (Tools.Disk.Dir.Exist(OCResPathInTmp))
                RemoveOCResNotSupportFiles(OCResPathInTmp);

            return true;
        }

        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            string szSrcFolder;
            string szDestFolder;
            // restore OCRes System Information
            string szZipOCRes = "\\DiskC\\OCRes";
            List<string> SubFolderList = new List<string>();

            Tools.Disk.GetAllSubFiles(SubFolderList, szZipDir + "\\OCRes");
            //use File List instead of File Name directly, cause the pathname will be different in CE 5.0 and CE 6 OS
            foreach (string ZipFileFullName in SubFolderList)
            {
                szSrcFolder = ZipFileFullName;
                string ZipFileName = Path.GetFileName(szSrcFolder);
                // ensure the folder is restored to the normal OCRes path on CE6
                szDestFolder = szDesDir + szZipOCRes + szSrcFolder.Substring(szSrcFolder.IndexOf("OCRes\\")+5);
                Tools.DiskUI.m_FileCopyBox.CopyTo(szSrcFolder, szDestFolder, true, true);
            }
        }

        /// <summary>
        /// For each subfolder of the given OCRes copy, deletes the AlarmPLC, AlarmMacro, ParamExt
        /// and ParamExt_RBit string files whose suffix is the folder name, or COM for a folder
        /// named common; e.g. common gives String\AlarmPLC_COM.xml. The folder list comes from the
        /// argument, while the files are looked up under Paths.Dir.User\Tmp\OCRes.
        /// </summary>
        private void RemoveOCResNotSupportFiles(string szDestFolder)
        {
            DirectoryInfo diSrcDir = new DirectoryInfo(szDestFolder);
            DirectoryInfo[] mydir = diSrcDir.GetDirectories();

            string[] custFileNames = { "AlarmPLC", "AlarmMacro", "ParamExt", "ParamExt_RBit" };

            for (int i = 0; i < mydir.Length; i++)
            {
                DirectoryInfo di = mydir[i];

                string szModelName = di.Name;
                string szClassName = di.Name;
                if (Str.Equ(szModelName, "common"))
                {
                    szClassName = "COM";
                }

                string szFilePath = Paths.Dir.User + "\\Tmp\\OCRes\\" + szModelName + "\\String\\";
                string szPostfix = "_" + szClassName + ".xml";

                for (int j = 0; j < custFileNames.Length; ++j)
                {
                    string szCustFile = custFileNames[j];
                    Tools.Disk.File.CheckAndRemove(szFilePath + szCustFile + szPostfix);
                }
            }
        }
    }
}
