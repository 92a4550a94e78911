/*
 * Backup item named "Registry" that covers `Registry.dat` and `ScanTable.dat` from the CNC user
 * folder, stored in the zip under `Registry\`. The copy and restore calls go to `CommonDipoleCopy`
 * in TCP mode or to `CommonCopy` otherwise; the choice is made once, in the constructor.
 */
using System.Collections.Generic;
using Calleno.MMICommon;
using Calleno.MMICommon.BackupRestore;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.BackupRestore
{
    public class Registry : IBackupItem
    {
        private IBackupCopy m_CopyFunc;
        private List<PathPair> m_PathList;
        private string m_szDirname;

        public Registry()
        {
            m_PathList = new List<PathPair>();
            // `InitPath` must run before `InitCopyFunc` because the copier receives the path list
            // when it is built, and a copier that copies the list would miss later entries.
            InitPath();
            InitCopyFunc();
        }


        #region IBackupItem Members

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
            // Returns the internal list itself, so a caller's changes alter this item's paths.
            return m_PathList;
        }

        #endregion


        private void InitPath()
        {
            // Item path will used in zip folder
            m_szDirname = "Registry";

            // From CNC folder path
            m_PathList.Add(new PathPair(Paths.CncDir.User + "\\Registry.dat", m_szDirname + "\\Registry.dat"));
            // Each pair is a source path on the CNC followed by its relative path inside the zip.
            m_PathList.Add(new PathPair(Paths.CncDir.User + "\\ScanTable.dat", m_szDirname + "\\ScanTable.dat"));
        }

        private void InitCopyFunc()
        {
            // The mode is read only once, at construction; later mode changes do not switch
            // copiers.
            if (OcApiTCP.IsTCPMode())
            {
                m_CopyFunc = new CommonDipoleCopy(m_PathList);
            }
            else
            {
                // Main Process Copy
                m_CopyFunc = new CommonCopy(m_PathList);
            }
        }

    }
}
