/*
 * Describes the ECam backup item: one entry mapping ECam.xml in the CNC parameter folder to
 * ECamData\ECam.xml in the archive. Copying and restoring are handed to a strategy picked once at
 * construction: CommonDipoleCopy in TCP mode and CommonCopy otherwise.
 */
using System.Collections.Generic;

using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.BackupRestore
{
    public class ECamData : IBackupItem
    {
        private IBackupCopy m_CopyFunc;
        private List<PathPair> m_PathList;
        private string m_szDirname;

        public ECamData()
        {
            m_PathList = new List<PathPair>();
            // Runs after InitPath so the strategy receives a path list that already holds the ECam
            // entry.
            InitPath();
            InitCopyFunc();
        }

        public bool CopyCNCDataTo(string szDesDir)
        {
            // copy data form mmicncshmon to attachedfolder
            return m_CopyFunc.CopyCNCDataTo(szDesDir);
        }

        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            // restore data from attachedfolder to mmicncshmon
            m_CopyFunc.CopyZipDataTo(szZipDir, szDesDir);
        }

        public string GetItemName()
        {
            return m_szDirname;
        }

        public List<PathPair> GetPathList()
        {
            // Returns the internal list itself, so callers that modify it change this item's
            // paths.
            return m_PathList;
        }

        private void InitPath()
        {
            m_szDirname = "ECamData";
            m_PathList.Add(new PathPair(Paths.CncDir.Param + "\\ECam.xml", m_szDirname + "\\ECam.xml"));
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
