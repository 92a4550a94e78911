/*
 * Describes the backup item for the CNC registry data file and hands all copy work to a shared
 * copier. The constructor fills the path list first and then builds the copier from it, so the
 * copier is only created once the list holds its entry.
 */
using System.Collections.Generic;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.BackupRestore
{
    public class AB_Registry : IBackupItem
    {
        IBackupCopy m_CopyFunc;
        List<PathPair> m_PathList;

        string m_szDirname;
        public AB_Registry()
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
            m_szDirname = "Registry";
            // Source and destination are the same absolute path, so a restore writes the file back
            // where the backup read it.
            m_PathList.Add(new PathPair(
                Paths.CncDir.User + "\\Registry.dat"
                , Paths.CncDir.User + "\\Registry.dat"
                ));
        }
    private void InitCopyFunc()
    {
        m_CopyFunc = new AB_CommonCopy(m_PathList);
    }

    }
}
