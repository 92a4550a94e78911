/*
 * Copies system data when the CNC is reached over TCP. Fetching CNC data sends a remote download
 * request rather than copying local files. Restoring from an unpacked archive first copies each
 * file under its SysData\SysData folder into the CNC system data directory, then copies each
 * stored path pair from archive to CNC, overwriting in both steps.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.BackupRestore
{
    public class SysDataDipoleCopy : IBackupCopy
    {
        private List<PathPair> m_PathList;
        private DipoleDownload m_DipoleDownload;
        public SysDataDipoleCopy(List<PathPair> PathList)
        {
            m_PathList = new List<PathPair>();
            // The pairs are copied into a private list, so later changes to the caller's list do
            // not reach this copier.
            foreach(PathPair p in PathList)
            {
                m_PathList.Add(p);
            }
            m_DipoleDownload = new DipoleDownload();
        }
        public bool CopyCNCDataTo(string szDesDir)
        {
            m_DipoleDownload.RemoteDownLoadFile(OcApiTCP.TModifyMethods.BackupSysData);
            return true;

        }

        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            List<string> FileList = new List<string>();
            Tools.Disk.GetAllSubFiles(FileList, szZipDir + "\\SysData\\SysData");
            foreach (string szSrcFileName in FileList)
            {
                string szFileName = Path.GetFileName(szSrcFileName);
                // Only the file name is kept, so any folder structure under the source folder is
                // not kept in the target.
                string szDestFileName = szDesDir + Paths.CncDir.SysData + "\\" + szFileName;
                Tools.DiskUI.m_FileCopyBox.CopyTo(szSrcFileName, szDestFileName, true, true);
            }
            foreach(PathPair pair in m_PathList)
            {
                string szSrcPath = szZipDir + "\\" + pair.ZipPath;
                string szDestPath = szDesDir + "\\" + pair.CNCPath;
                Tools.DiskUI.m_FileCopyBox.CopyTo(szSrcPath, szDestPath, true, true);
            }
        }
    }
}
