/*
 * Describes the parameter backup item: it names itself "Parameter", lists five files to save and
 * restore, and passes both copy directions to an AB_CommonCopy built over that list. Each pair
 * uses the same full path on both of its sides.
 */
using System.Collections.Generic;
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.BackupRestore
{
    public class AB_Parameter : IBackupItem
    {
        /*
         * Data members
         */
        private IBackupCopy m_CopyFunc;
        private List<PathPair> m_PathList;
        private string m_szDirname;

        /*
         * Public members
         */
        public AB_Parameter()
        {
            m_PathList = new List<PathPair>();
            // InitPath runs before InitCopyFunc so the list already holds its five entries when
            // the copier receives it.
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

        /*
         * Private members
         */
        private void InitPath()
        {
            m_szDirname = "Parameter";
            m_PathList.Add(new PathPair(Paths.CncDir.Param + @"\param.dat", Paths.CncDir.Param + @"\param.dat"));
            // Adds CParam1.dat through CParam4.dat, taken from Paths.Dir.Param rather than the
            // Paths.CncDir.Param folder used for param.dat.
            for (int i = 1; i <= 4; i++)
            {
                string szFilename = "CParam" + i + ".dat";
                m_PathList.Add(new PathPair(Paths.Dir.Param + @"\" + szFilename, Paths.Dir.Param + @"\" + szFilename));
            }
        }

        private void InitCopyFunc()
        {
            m_CopyFunc = new AB_CommonCopy(m_PathList);
        }

    }
}
