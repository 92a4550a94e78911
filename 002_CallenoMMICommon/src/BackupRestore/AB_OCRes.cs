/*
 * Backup item for the OC resource folder: it names itself "OCRes", keeps an empty path list and
 * hands both copy directions to an AB_OCResCopy built on that list.
 */
using System;
using System.Collections.Generic;
using Calleno.MMICommon.Tools;
using Calleno.MMICommon.BackupRestore;

namespace Calleno.MMICommon.BackupRestore
{
    public class AB_OCRes : IBackupItem
    {
        IBackupCopy m_CopyFunc;

        List<PathPair> m_PathList;

        string m_szDirname;

        public AB_OCRes()
        {
            m_PathList = new List<PathPair>();

            InitPath();
            InitCopyFunc();
        }

        public bool CopyCNCDataTo(String szDesDir)
        {        
            return m_CopyFunc.CopyCNCDataTo(szDesDir);
        }
        public void CopyZipDataTo(String szZipDir, String szDesDir)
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

        void InitPath()
        {
            m_szDirname = "OCRes";
        }

        /// <summary>
        /// Must run after the constructor creates the list; the copier receives the same list
        /// instance that GetPathList returns.
        /// </summary>
        void InitCopyFunc()
        {
            m_CopyFunc = new AB_OCResCopy(m_PathList);
        }
    }
}
