/*
 * Copier for the system-information backup item. Backing up writes a fresh configuration text file
 * instead of copying listed files, while restoring copies each listed archive entry back to its
 * CNC path.
 */
using System;
using System.Collections.Generic;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.BackupRestore;

namespace Calleno.MMICommon.BackupRestore
{
    public class SysInfoCopy : IBackupCopy 
    {
        List<PathPair> m_PathList;

        public SysInfoCopy(List<PathPair> PathList)
        {
            // Builds its own list of the given pairs, so adding or removing entries in the
            // caller's list afterwards does not change what is restored.
            m_PathList = new List<PathPair>();

            foreach (PathPair item in PathList)
            {
                m_PathList.Add(item);
            }
        }

        public bool CopyCNCDataTo(String szDesDir)
        {
            string szSysInfoDir = szDesDir + "\\SystemInfoTxt";
            Disk.Dir.CheckAndCreate(szSysInfoDir);
            SystemInfo.CreateConfigTxtFile(szSysInfoDir);

            // Always reports success; the path list is not used in this direction.
            return true;
        }

        public void CopyZipDataTo(String szZipDir, String szDesDir)
        {
            string szZipFilePath;
            string szDestFilePath;

            foreach(PathPair item in m_PathList)
            {
                szZipFilePath = szZipDir + "\\" + item.ZipPath; 
                szDestFilePath = szDesDir + "\\" + item.CNCPath; 
                // Example: with szZipDir "X" and ZipPath "a\b.txt", the file "X\a\b.txt" is copied
                // to szDesDir followed by a backslash and the pair's CNCPath.
                DiskUI.m_FileCopyBox.CopyTo(szZipFilePath, szDestFilePath, true, true);
            }
        }
    }
}
