/*
 * Backup copier for the OCRes resource folder. On backup it asks `DipoleDownload` for a remote
 * download of the OCRes directory. On restore it copies every file found under the zip's `OCRes`
 * folder into `\DiskC\OCRes` below the destination, keeping subfolders.
 */
using System;
using System.Collections.Generic;
using Calleno.MMICommon;
using Calleno.MMICommon.Tools;
using System.IO;
using Calleno.MMICommon.BackupRestore;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.BackupRestore
{
    public class OCResDipoleCopy : IBackupCopy
    {
        List<PathPair> m_PathList;

        private DipoleDownload m_DipoleDownload;

        /// <summary>
        /// The caller's list is copied entry by entry, so later changes to it do not affect this
        /// instance.
        /// </summary>
        public OCResDipoleCopy(List<PathPair> PathList)
        {
            m_PathList = new List<PathPair>();

            foreach (PathPair vPathPair in PathList)
            {
                m_PathList.Add(vPathPair);
            }

            m_DipoleDownload = new DipoleDownload();
        }

        #region IBackupAndRestore Members

        /// <summary>
        /// Returns true whatever the download outcome is.
        /// </summary>
        public bool CopyCNCDataTo(string szDestFolder)
        {
            m_DipoleDownload.RemoteDownLoadFile(OcApiTCP.TModifyMethods.MODPV_MOD_DIR_OCRES);
            return true;
        }

        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            //備份CRC，需另外還原至/DiskC/OCRes
            string szDstOCResPath = "\\DiskC\\OCRes";

            //Copy OCRes
            List<string> fileFolderList = new List<string>();

            //Get all files in OCRes
            Disk.GetAllSubFiles(fileFolderList, szZipDir + @"\OCRes");

            foreach (string file in fileFolderList)
            {
                string sourPath = file;
                string fileName = Path.GetFileName(sourPath);
                // `IndexOf` finds the first `OCRes\`, and the +5 keeps the backslash after it. For
                // example, `X\OCRes\a\b.txt` becomes `\a\b.txt`, giving
                // `szDesDir\DiskC\OCRes\a\b.txt`. If `szZipDir` itself contains `OCRes\`, that
                // earlier match is the one used.
                string destPath = szDesDir + szDstOCResPath + sourPath.Substring(sourPath.IndexOf(@"OCRes\") + 5); //  filename is recursive now

                DiskUI.m_FileCopyBox.CopyTo(sourPath, destPath, true, true);
            }

        }

        #endregion

    }
}
