/*
 * Copies a list of files from their CNC locations into a backup folder, and from an extracted
 * backup back to those locations. Each PathPair pairs a CNCPath with a ZipPath relative to the
 * backup folder. CopyCNCDataTo copies in the backup direction and CopyZipDataTo in the restore
 * direction.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Calleno.MMICommon.BackupRestore
{
    /// <summary>
    /// 檔案複製小工具
    /// </summary>
    public class AB_CommonCopy : IBackupCopy
    {
        private List<PathPair> m_PathList;

        /// <summary>
        /// 使用 Path 的 list 來建構主類別
        /// </summary>
        public AB_CommonCopy(List<PathPair> PathList)
        {
            // The pairs are copied into a new list, so later changes to the caller's list do not
            // change what gets copied.
            m_PathList = new List<PathPair>();
            foreach (PathPair temp in PathList)
            {
                m_PathList.Add(temp);
            }
        }

        #region IBackupCopy interface implementation
        /// <summary>
        /// 複製 CNC 檔案目錄到指定目標目錄上
        /// </summary>
        public bool CopyCNCDataTo(string szDesDir)
        {
            bool bFind = false;

            // Pairs whose CNC file is missing are skipped. The result is true only when at least
            // one CNC file existed, so an empty list returns false.
            foreach (PathPair temp in m_PathList)
            {
                bool FileExist = Tools.Disk.File.Exist(temp.CNCPath);
                if (FileExist)
                {
                    string DesPath = szDesDir + "\\" + temp.ZipPath;
                    Tools.Disk.File.CopyFile(temp.CNCPath, DesPath, false, true);
                    bFind = true;
                }
            }

            return bFind;
        }

        /// <summary>
        /// 從備份檔(szZipDir) 複製 ZipDir 裡面的檔案結構到指定目錄上
        /// </summary>
        public void CopyZipDataTo(string szZipDir, string szDesDir)
        {
            foreach (PathPair temp in m_PathList)
            {
                // Runs for every pair without an existence check, and copies through the UI copy
                // box instead of the plain file copy.
                string SourcePath = szZipDir + "\\" + temp.ZipPath;
                string DesPath = szDesDir + "\\" + temp.CNCPath;
                Tools.DiskUI.m_FileCopyBox.CopyTo(SourcePath, DesPath, true, true);
            }
        }
        #endregion
    }
}
