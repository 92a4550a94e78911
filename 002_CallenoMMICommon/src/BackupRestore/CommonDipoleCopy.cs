/*
 * Backs up and restores a fixed set of path pairs by handing them to a DipoleDownload transfer
 * object. On backup, each pair whose CNC-side file exists becomes one transfer entry, and the
 * whole batch goes to the DipoleDownload instance created with this object. On restore, each pair
 * is copied from the archive folder back to its CNC path through the shared file copy box.
 */
using System;
using System.Collections.Generic;

namespace Calleno.MMICommon.BackupRestore
{
    public class CommonDipoleCopy : IBackupCopy
    {
        private List<PathPair> m_PathList;
        private DipoleDownload m_DipoleDownload;

        public CommonDipoleCopy(List<PathPair> PathList)
        {
            // Copies the caller's pairs into a private list, so later changes to the caller's list
            // do not affect this object.
            m_PathList = new List<PathPair>();
            foreach (PathPair pair in PathList)
            {
                m_PathList.Add(pair);
            }
            m_DipoleDownload = new DipoleDownload();
        }

        public bool CopyCNCDataTo(string szDesDir)
        {
            // Stays false when no listed CNC file exists; the transfer call below still runs in
            // that case, with an empty list.
            bool bResult = false;
            List<TFileTransferParameter> fileTransferParameters = new List<TFileTransferParameter>();

            foreach (PathPair pair in m_PathList)
            {
                bool bExist = Tools.Disk.File.Exist(pair.CNCPath);
                if (!bExist) continue;

                TFileTransferParameter fileTransferParameter = new TFileTransferParameter();
                fileTransferParameter.DestFileName = pair.CNCPath;
                fileTransferParameter.LocalFileName = szDesDir + @"\" + pair.ZipPath;
                fileTransferParameters.Add(fileTransferParameter);
                bResult = true;
            }
            m_DipoleDownload.DownLoadDipoleData(fileTransferParameters);
            return bResult;
        }

        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            foreach (PathPair pair in m_PathList)
            {
                string szZipPath = szZipDir + @"\" + pair.ZipPath;
                string szCNCPath = szDesDir + @"\" + pair.CNCPath;

                Tools.DiskUI.m_FileCopyBox.CopyTo(szZipPath, szCNCPath, true, true);
            }
        }
    }
}
