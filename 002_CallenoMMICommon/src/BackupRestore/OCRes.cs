/*
 * Describes the OCRes backup item. Its name is set at construction and its path list stays empty.
 * It uses a dipole copier when the CNC link is in TCP mode and an OCRes copier otherwise. The copy
 * methods forward to that copier, so what gets copied is decided there.
 */
using System.Collections.Generic;

namespace Calleno.MMICommon.BackupRestore
{
    public class OCRes : IBackupItem
    {
        private IBackupCopy m_CopyFunc;
        private List<PathPair> m_PathList;
        private string m_szDirname;
        public OCRes()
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

        /// <summary>
        /// Adds no path pairs, so the copier is built from an empty list.
        /// </summary>
        private void InitPath()
        {
            m_szDirname = "OCRes";
        }

        private void InitCopyFunc()
        {
            if(OpenCNC.OcApiTCP.IsTCPMode())
            {
                m_CopyFunc = new OCResDipoleCopy(m_PathList);
            }
            else
            {
                m_CopyFunc = new OCResCopy(m_PathList);
            }
        }
    }
}
