/*
 * Copies a fixed list of file pairs between the CNC side and a backup folder in both directions.
 * On backup each file is placed by its ZipPath under the backup folder, and on restore by its
 * CNCPath under the destination folder, with no existence check.
 */
using System.IO;
using System.Collections.Generic;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.BackupRestore
{
    public class CommonCopy : IBackupCopy
    {
        /*
         * Data member
         */
        List<PathPair> m_PathList;

        /*
         * Public functions
         */
        public CommonCopy(List<PathPair> PathList)
        {
            // Builds its own list over the same entries, so later adds to or removals from the
            // caller's list do not change the pairs here.
            m_PathList = new List<PathPair>();

            foreach (PathPair Path in PathList)
            {
                m_PathList.Add(Path);
            }
        }

        public bool CopyCNCDataTo(string szDesDir)
        {
            bool isSomethingCopied = false;

            foreach (PathPair Pair in m_PathList)
            {
                bool isExist = Disk.File.Exist(Pair.CNCPath);
                if (isExist)
                {
                    string sDesPath = szDesDir + @"\" + Pair.ZipPath;
                    DiskUI.m_FileCopyBox.CopyTo(Pair.CNCPath, sDesPath, true, true);
                    isSomethingCopied = true;
                }
            }

            // True when at least one source file existed; an empty list or all files missing gives
            // false.
            return isSomethingCopied;
        }

        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            foreach (PathPair Pair in m_PathList)
            {
                string sSrcPath = szZipDir + @"\" + Pair.ZipPath;
                string sDesPath = szDesDir + @"\" + Pair.CNCPath;
                DiskUI.m_FileCopyBox.CopyTo(sSrcPath,sDesPath, true, true);
            }
        }
    }
}
