/*
 * Describes the macro backup item: it reports the name "Macro" and passes both copy directions to
 * an AB_MacroCopy built in the constructor. InitPath only sets the name, so the path list stays
 * empty, and that empty list is what the copier receives.
 */
using System.Collections.Generic;
using Calleno.MMICommon.Tools;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.BackupRestore
{
    public class AB_Macro : IBackupItem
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
        public AB_Macro()
        {
            m_PathList = new List<PathPair>();
            InitPath();
            InitCopyFunc();
        }

        /// <summary>
        /// Returns whatever the copier reports; BackupItemMgr measures and records the item only
        /// when this is true.
        /// </summary>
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
            m_szDirname = "Macro";
        }

        private void InitCopyFunc()
        {
            m_CopyFunc = new AB_MacroCopy(m_PathList);
        }
    }
}
