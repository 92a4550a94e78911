/*
 * Describes the ladder backup item: the item name "Ladder" and one path pair whose source and
 * destination are both cnc.lad under the CNC ladder directory. Copy requests are forwarded
 * unchanged to an AB_CommonCopy built over that path list.
 */
using System.Collections.Generic;

using Calleno.MMICommon;

namespace Calleno.MMICommon.BackupRestore
{
    public class AB_Ladder : IBackupItem
    {
        #region 資料區域
        private IBackupCopy m_CopyFunc;
        private List<PathPair> m_PathList;
        private string m_szDirname;
        #endregion
        #region 函數區域
        public AB_Ladder()
        {
            this.m_PathList = new List<PathPair>();
            // Runs before InitCopyFunc so the list handed to AB_CommonCopy already holds the
            // ladder entry.
            this.InitPath();
            this.InitCopyFunc();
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
            return this.m_szDirname;
        }
        public List<PathPair> GetPathList()
        {
            return this.m_PathList;
        }
        private void InitPath()
        {
            this.m_szDirname = "Ladder";

            m_PathList.Add(new PathPair(Paths.CncDir.Ladder + "\\cnc.lad", Paths.CncDir.Ladder + "\\cnc.lad"));
        }
        private void InitCopyFunc()
        {
            m_CopyFunc = new AB_CommonCopy(this.m_PathList);
        }
        #endregion
    }
}
