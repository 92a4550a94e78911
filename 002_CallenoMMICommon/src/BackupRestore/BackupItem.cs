/*
 * Defines PathPair, which pairs a path on the CNC with the matching path inside the archive, and
 * two backup items that implement IBackupItem. Each item's constructor first fills its path list
 * and then creates a copy strategy, passing it that same list, so InitPath must run before
 * InitCopyFunc. The copy calls just forward to that strategy. OPLog collects whichever of OPLog.0
 * to OPLog.2 exist in the user directory, while HistoryAlarm leaves its list empty and hands it to
 * HisAlarmCopy.
 */
using System.Collections.Generic;
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.BackupRestore
{
    /// <summary>
    /// Both paths are set only in the constructor and exposed read-only, so a pair cannot change
    /// after it is created.
    /// </summary>
    public class PathPair
    {
        private string m_CNCPath;
        private string m_ZipPath;
        public PathPair(string CNCPath ,string ZipPath)
        {
            m_CNCPath = CNCPath;
            m_ZipPath = ZipPath;
        }
        public string CNCPath
        {
            get{ return m_CNCPath; }
        }
        public string ZipPath
        {
            get { return m_ZipPath; }
        }
    }


    #region << OPLog >> --------------------------------
    public class OPLog : IBackupItem
    {
        #region << private member >>
        private IBackupCopy m_CopyFunc;
        /// <summary>
        /// This exact list instance is passed to the copy strategy's constructor and returned by
        /// GetPathList.
        /// </summary>
        private List<PathPair> m_PathList;
        private string m_szDirname;
        #endregion << private member >>

        public OPLog()
        {
            m_PathList = new List<PathPair>();
            // The paths are filled first so the copy strategy is built with the finished list.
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
            // Returns the internal list itself, so a caller that changes it changes this item's
            // list; Backup.GetItemSizeInCnc takes a list of this type to add up CNC-side sizes.
            return m_PathList; 
        }
        #region << private method >>
        private void InitPath()
        {
            m_szDirname = "OPLog";
            // The loop is inclusive of max, so it checks three names: OPLog.0, OPLog.1 and
            // OPLog.2. If only OPLog.0 exists, the list holds one pair, the user directory's
            // OPLog.0 and "OPLog\OPLog.0".
            for (int i = 0, max = 2; i <= max; ++i)
            {
                string szLogName = "OPLog." + i.ToString();
                string szCNCPath = Paths.CncDir.User + @"\" + szLogName;
                string szZipPath = @"OPLog\" + szLogName;
                if (Disk.File.Exist(szCNCPath))
                {
                    m_PathList.Add(new PathPair(szCNCPath, szZipPath));
                }
            }
        }
        private void InitCopyFunc()
        {
            // The choice between CommonDipoleCopy in TCP mode and CommonCopy otherwise is made
            // once, when the item is constructed.
            if (OcApiTCP.IsTCPMode())
            {
                m_CopyFunc = new CommonDipoleCopy(m_PathList);
            }
            else
            {
                m_CopyFunc = new CommonCopy(m_PathList);
            }
        }
        #endregion << private method >>
    }
    #endregion << OPLog >> --------------------------------

    #region << HistoryAlarm >> --------------------------------
    public class HistoryAlarm : IBackupItem
    {
        #region << private member >>
        private IBackupCopy m_CopyFunc;
        private List<PathPair> m_PathList;
        private string m_szDirname;
        #endregion << private member >>

        public HistoryAlarm()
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
        #region << private method >>
        private void InitPath()
        {
            // Only the name is set; no paths are added, so the list passed to HisAlarmCopy is
            // empty.
            m_szDirname = "HistoryAlarm";
        }
        private void InitCopyFunc()
        {
            m_CopyFunc = new HisAlarmCopy(m_PathList);
        }
        #endregion << private method >>
    }
    #endregion << HistoryAlarm >> --------------------------------
}
