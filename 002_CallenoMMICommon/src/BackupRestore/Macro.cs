/*
 * Backup item named "Macro" whose copying is done entirely by a copier chosen at construction:
 * MacroDipoleCopy when the TCP link is active, MacroCopy otherwise. Its own path list is never
 * filled here and is only passed on to that copier.
 */
using System.Collections.Generic;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.BackupRestore
{
    public class Macro : IBackupItem
    {
        private IBackupCopy m_CopyFunc;
        private List<PathPair> m_PathList;
        private string m_szDirname;

        public Macro()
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
            m_szDirname = "Macro";
        }

        private void InitCopyFunc()
        {
            // The mode is checked once, so a later change of mode does not switch the copier of an
            // existing object.
            if (OcApiTCP.IsTCPMode())
            {
                m_CopyFunc = new MacroDipoleCopy(m_PathList);
            }
            else
            {
                m_CopyFunc = new MacroCopy(m_PathList);
            }
        }
    }
}
