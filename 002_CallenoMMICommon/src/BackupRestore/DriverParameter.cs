/*
 * Backup item that hands both the backup and the restore to a DrvParamCopy made in its
 * constructor, and reports the folder name as its item name.
 */
using System.Collections.Generic;

namespace Calleno.MMICommon.BackupRestore
{
    /// <summary>
    /// The serial servo parameters: DrvParamCopy writes and restores the DriverParameter folder
    /// (and the servo information text under SystemInfoTxt).
    /// </summary>
    public class DriverParameter : IBackupItem
    {
        private IBackupCopy m_CopyFunc;
        private List<PathPair> m_PathList;
        private string m_szDirname;

        public DriverParameter()
        {
            m_PathList = new List<PathPair>();
            m_szDirname = "DriverParameter";
            // The copier is given the path list while that list is still empty.
            m_CopyFunc = new DrvParamCopy(m_PathList);
        }

        public bool CopyCNCDataTo(string szDesDir)
        {
            return m_CopyFunc.CopyCNCDataTo(szDesDir);
        }

        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            m_CopyFunc.CopyZipDataTo(szZipDir, szDesDir);
        }

        public string GetItemName()
        {
            return m_szDirname;
        }

        /// <summary>
        /// This returns the list itself, not a copy, so a caller that changes it changes this
        /// item's list.
        /// </summary>
        public List<PathPair> GetPathList()
        {
            return m_PathList;
        }
    }
}
