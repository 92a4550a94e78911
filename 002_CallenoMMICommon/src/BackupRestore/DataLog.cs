/*
 * Backup item for the CNC data log files. The constructor looks for DataLog0.dat and DataLog1.dat
 * in the user CNC directory and records each one it finds, with a destination under "DataLog\". It
 * then picks a copier by whether the TCP link is active, and the copy calls simply forward to that
 * copier.
 */
using System.Collections.Generic;
using Calleno.OpenCNC;
using static Calleno.MMICommon.Tools.Disk;

namespace Calleno.MMICommon.BackupRestore
{
    public class DataLog : IBackupItem
    {
        private IBackupCopy m_CopyFunc;
        private List<PathPair> m_PathList;
        private string m_szDirname;

        public DataLog()
        {
            m_PathList = new List<PathPair>();
            // InitPath runs first so the list already holds the found files when it is handed to
            // the copier.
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
        { return m_szDirname; }

        public List<PathPair> GetPathList()
        {
            return m_PathList;
        }

        private void InitPath()
        {
            m_szDirname = "DataLog";

            // Only files that exist get a pair, so the list may hold zero, one or two entries.
            for (int i = 0, nLogMax = 2; i < nLogMax; i++)
            {
                string szDatalogName = "DataLog" + i.ToString() + ".dat";
                string szDatalogFullPath = Paths.CncDir.User + @"\" + szDatalogName;
                string szDesPath = @"DataLog\" + szDatalogName;
                if (Calleno.MMICommon.Tools.Disk.File.Exist(szDatalogFullPath))
                {
                    m_PathList.Add(new PathPair(szDatalogFullPath, szDesPath));
                }
            }
        }

        private void InitCopyFunc()
        {
            if (OcApiTCP.IsTCPMode())
            {
                m_CopyFunc = new CommonDipoleCopy(m_PathList);
            }
            else
            {
                m_CopyFunc = new CommonCopy(m_PathList);
            }
        }
    }
}
