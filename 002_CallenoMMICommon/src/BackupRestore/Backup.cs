/*
 * Static helpers that check which requested directories exist in a zip archive and add up sizes
 * from three places: the archive's directory list, the CNC-side paths of a backup item, and an
 * extracted folder. The two zip methods each call ZipBox.fetchZipDirList and match every requested
 * name against the listed entries with Str.Equ, stopping at the first match for that name. No
 * state is kept between calls.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;


namespace Calleno.MMICommon.BackupRestore
{
    public class Backup
    {
        /// <summary>
        /// 判斷需要的Dir是否存在於壓縮檔中
        /// </summary>
        /// <param name="szDirNameList">需要被確認的Dir名稱</param>
        public static bool[] isExistInZip(List<string> szDirNameList, string szZipFilePath)
        {
            // The result is index-aligned with szDirNameList, and every slot starts false, so a
            // name with no match in the archive stays false.
            bool[] isParamExist = new bool[szDirNameList.Count];
            Array.Clear(isParamExist, 0, szDirNameList.Count);

            List<ZipBox.FolderSizeInfo> zipFileList = ZipBox.fetchZipDirList(szZipFilePath);
            // A null or empty listing returns the all-false array instead of failing.
            if (zipFileList == null || zipFileList.Count == 0) return isParamExist;

            for (int i = 0; i < szDirNameList.Count; i++)
            {
                for (int j = 0; j < zipFileList.Count; ++j)
                {
                    ZipBox.FolderSizeInfo FolderInfo = zipFileList[j];
                    // The break after the first match means duplicate entries in the archive
                    // listing mark the name only once.
                    if (Str.Equ(szDirNameList[i], FolderInfo.Name))
                    {
                        isParamExist[i] = true;
                        break;
                    }
                }//for
            }//for

            return isParamExist;
        }
        public static ulong GetItemSizeInCnc(List<PathPair> PathList)
        {
            ulong cncSize = 0;
            foreach (PathPair Path in PathList)
            {
                // Adds Disk.GetSize for each pair's CNC-side path only; an empty list gives 0.
                cncSize += Disk.GetSize(Path.CNCPath);
            }
            return cncSize;
        }
        /// <summary>
        /// 獲取Dir在壓縮檔中的size
        /// </summary>
        /// <param name="szDirNameList">需要被確認的Dir名稱</param>
        public static ulong GetItemSizeInZip(List<string> szDirNameList, string szZipFilePath)
        {
            ulong zipSize = 0;
            List<ZipBox.FolderSizeInfo> zipFileList = ZipBox.fetchZipDirList(szZipFilePath);
            // A null or empty listing means nothing can match, so the total is 0.
            if (zipFileList == null || zipFileList.Count == 0) return 0;
            
            for (int i = 0; i < szDirNameList.Count; i++)
            {
                for (int j = 0; j < zipFileList.Count; ++j)
                {
                    ZipBox.FolderSizeInfo FolderInfo = zipFileList[j];
                    if (Str.Equ(szDirNameList[i], FolderInfo.Name))
                    {
                        // Only the first matching entry counts per requested name, but a name
                        // repeated in szDirNameList is added once per repetition: ["A","A"] with A
                        // sized 10 gives 20.
                        zipSize += (ulong)FolderInfo.FolderSize;
                        break;
                    }
                }//for
            }//for
            return zipSize;
        }

        /// <summary>
        /// 獲取Dir在TmpBackupDir中的size
        /// </summary>
        /// <param name="szDirname">需要被確認的Dir名稱</param>
        public static ulong GetItemSizeInTmpBackupDir(string szDirname,string szUnZipDir)
        {
            // The path is the extract folder plus a backslash plus the name, e.g. "X" and "OPLog"
            // give "X\OPLog".
            DirectoryInfo dirInfo = new DirectoryInfo(szUnZipDir + @"\" + szDirname);
            return Disk.Dir.GetSize(dirInfo);
        }

    }
}
