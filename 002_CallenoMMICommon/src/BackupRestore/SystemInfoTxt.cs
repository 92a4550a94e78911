/*
 * Backup item named "SystemInfoTxt" that always copies through SysInfoCopy, whatever the
 * connection mode, and hands that copier its own path list, which stays empty; the copy calls only
 * forward to it.
 */
using System.Collections.Generic;

namespace Calleno.MMICommon.BackupRestore
{
    public class SystemInfoTxt : IBackupItem
    {
        private IBackupCopy m_CopyFunc;
        private List<PathPair> m_PathList;
        /// <summary>
        /// Returned by GetItemName and set only in InitPath.
        /// </summary>
        private string m_szDirname;

        public SystemInfoTxt()
        {
            m_PathList = new List<PathPair>();
            InitPath();
            InitCopyFunc();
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

        public List<PathPair> GetPathList()
        {
            return m_PathList;
        }

        private void InitPath()
        {
            m_szDirname = "SystemInfoTxt";
        }

        private void InitCopyFunc()
        {
            m_CopyFunc = new SysInfoCopy(m_PathList);
        }
    }
}
