/*
 * Describes the parameter backup item: the folder name "Parameter" and five file pairs. These are
 * param.dat from the CNC parameter folder plus CParam1.dat to CParam4.dat from the other parameter
 * folder, each mapped to the same file name under "Parameter" in the archive. Copy requests are
 * forwarded to one helper chosen at construction.
 */
using System.Collections.Generic;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.BackupRestore
{
    public class Parameter : IBackupItem
    {
        private IBackupCopy m_CopyFunc;
        private List<PathPair> m_PathList;

        private string m_szDirname;

        public Parameter() 
        {
            // InitPath must run before InitCopyFunc, because both helpers copy the path list in
            // their constructors and would otherwise receive it empty.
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
            m_CopyFunc.CopyZipDataTo( szZipDir,  szDesDir);
        }

        public string GetItemName()
        {
            return m_szDirname;
        }

        public List<PathPair> GetPathList()
        {
            return m_PathList;
        }

        #region Private Functions
        private void InitPath()
        {
            m_szDirname = "Parameter";
            m_PathList.Add(new PathPair(Paths.CncDir.Param + @"\param.dat", m_szDirname + @"\param.dat"));
            for (int ch = 1; ch <= 4; ++ch)
            {
                string szCFile = "CParam" + ch.ToString() + ".dat";
                m_PathList.Add(new PathPair(Paths.Dir.Param + @"\" + szCFile, m_szDirname + @"\" + szCFile));
            }
        }

        private void InitCopyFunc()
        {
            // The choice is made once, so a later change of mode does not switch helpers.
            if (OcApiTCP.IsTCPMode())
            {
                m_CopyFunc = new CommonDipoleCopy(m_PathList);
            }
            else
            {
                m_CopyFunc = new ParamterCopy(m_PathList);
            }
        }
        #endregion
    }
}
