/*
 * Describes the authorization backup item. The constructor sets the item name and adds one path
 * pair, which maps the maker backup XML to AuthoData\Autho.xml, but only when that source has a
 * file name. It then picks a copier by TCP mode. The path list must be filled before the copier is
 * built from it, so InitPath runs first. Both copy methods forward to that copier.
 */
using System.Collections.Generic;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.BackupRestore
{
    public class AuthoData : IBackupItem
    {
        private IBackupCopy m_CopyFunc;
        private List<PathPair> m_PathList;
        private string m_szDirname;
        public AuthoData()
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
            m_szDirname = "AuthoData";
            string szSrcBackupAutho = AuthoManager.GetMakerBackupXml();
            string szAuthoName = Disk.File.NameAndExt(szSrcBackupAutho);
            // An empty name leaves the path list empty, so the copier gets no pairs to copy.
            if(szAuthoName.Length == 0)
            {
                return;
            }
            m_PathList.Add(new PathPair(szSrcBackupAutho, "AuthoData\\Autho.xml"));
        }

        private void InitCopyFunc()
        {
            if (OpenCNC.OcApiTCP.IsTCPMode())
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
