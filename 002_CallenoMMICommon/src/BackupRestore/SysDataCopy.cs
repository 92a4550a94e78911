using System.Collections.Generic;
using System.IO;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.BackupRestore
{
    /// <summary>
    /// Copies the SysData pairs like CommonCopy. A restore also puts the files of a zip's
    /// SysData\SysData folder (the layout of a remote backup) into the CNC SysData folder.
    /// </summary>
    public class SysDataCopy : IBackupCopy
    {
        private CommonCopy m_CommonCopy;

        public SysDataCopy(List<PathPair> PathList)
        {
            m_CommonCopy = new CommonCopy(PathList);
        }

        public bool CopyCNCDataTo(string szDesDir)
        {
            return m_CommonCopy.CopyCNCDataTo(szDesDir);
        }

        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            List<string> FileList = new List<string>();
            Disk.GetAllSubFiles(FileList, szZipDir + "\\SysData\\SysData");
            foreach (string szSrcFileName in FileList)
            {
                string szDestFileName = szDesDir + Paths.CncDir.SysData + "\\" + Path.GetFileName(szSrcFileName);
                DiskUI.m_FileCopyBox.CopyTo(szSrcFileName, szDestFileName, true, true);
            }
            m_CommonCopy.CopyZipDataTo(szZipDir, szDesDir);
        }
    }
}
