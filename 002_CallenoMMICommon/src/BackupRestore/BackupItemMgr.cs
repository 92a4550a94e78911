/*
 * Runs backup and restore over a set of items keyed by integer, where position i of each bool
 * array selects the item stored under key i. Backup copies the chosen items out, then records each
 * one's name and size in a tag string. Restore sizing and the restore directory list work from
 * item names matched against a zip file.
 */
using System;
using System.Collections.Generic;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.BackupRestore
{
    public class BackupItemMgr : IBackupItemMgr
    {
        /*
        * Data Member
        */
        Dictionary<int, IBackupItem> m_BackupItemObjList = new Dictionary<int,IBackupItem>();

        /*
         * Method
         */
        public BackupItemMgr(Dictionary<int, IBackupItem> BackupList)
        {
            // Keeps the caller's dictionary itself, replacing the empty one from the field
            // initializer; every key looked up below must be present or the indexer throws
            // KeyNotFoundException.
            m_BackupItemObjList = BackupList;
        }

        public void CopyCNCDataTo(bool [] bEnumArray, string szDesDir, ref string szCopySizeInfo)
        {
            if (bEnumArray == null)
            {
                return;
            }

            for (int i = 0; i < bEnumArray.Length; ++i )
            {
                if (bEnumArray[i])
                {
                    bool bItemCopied = m_BackupItemObjList[i].CopyCNCDataTo(szDesDir);
                    if (bItemCopied)
                    {
                        //內容目錄不為空，且有複製到，就會把資料複製到暫存區
                        string itemName= m_BackupItemObjList[i].GetItemName();
                        ulong itemSize = Backup.GetItemSizeInTmpBackupDir(itemName, szDesDir);
                        // Each copied item appends one tag, for example "#PARAMETER=1234" when the
                        // Parameter item measured 1234, so the string grows as "#A=n#B=m".
                        szCopySizeInfo += "#" + itemName.ToUpper() + "=" + itemSize;
                    }
                }
            }
        }

        public void CopyZipDataTo(bool[] bEnumArray, string szSrcDir, string szDesPath)
        {
            if (bEnumArray == null)
            {
                return;
            }

            for (int i = 0; i < bEnumArray.Length; ++i)
            {
                if (bEnumArray[i])
                {
                    m_BackupItemObjList[i].CopyZipDataTo(szSrcDir, szDesPath);
                }
            }
        }

        public ulong GetBackupNeedSize(bool [] bEnumArray)
        {
            if (bEnumArray == null)
            {
                return 0;
            }

            // Sums the CNC-side size of every selected item's path list; a null array means
            // nothing is selected, and the result is 0.
            ulong needSize = 0;
            for (int i = 0; i < bEnumArray.Length; ++i)
            {
                if (bEnumArray[i])
                {
                    List<PathPair> pairList = m_BackupItemObjList[i].GetPathList();
                    needSize += Backup.GetItemSizeInCnc(pairList);
                }
            }

            return needSize;
        }

        public ulong GetRestoreNeedSize(bool[] bEnumArray, string szZipFilePath)
        {
            List<string> items = new List<string>();

            if (bEnumArray == null)
            {
                return 0;
            }

            for (int i = 0; i < bEnumArray.Length; ++i)
            {
                if (bEnumArray[i])
                {
                    string itemName = m_BackupItemObjList[i].GetItemName();
                    items.Add(itemName);
                    
                }
            }

            // Only the selected item names, not their path lists, go to the zip size lookup.
            return Backup.GetItemSizeInZip(items, szZipFilePath);
        }

        public string GetZipFileComment(string szFullFilePath)
        {
            string backupDate = "";
			backupDate =  Tools.ZipFunc.GetComment(szFullFilePath);

            // Keeps only the text before the first '#', so a comment "ABC#MACRO=10" yields "ABC";
            // a comment with no '#' is returned whole.
            if (backupDate.ToUpper().IndexOf("#") > -1 )
            {
                backupDate = backupDate.Substring(0, backupDate.ToUpper().IndexOf("#"));
            }
            return backupDate;
        }

        public bool[] GetZipDirBoolArray(string szFullFilePath)
        {
            List<string> itemList = new List<string>();
            // Reads keys 0 to Count-1, so the dictionary keys must run from 0 without gaps.
            for (int i = 0; i < m_BackupItemObjList.Count; ++i)
            {
                string itemName = m_BackupItemObjList[i].GetItemName();
                itemList.Add(itemName);
            }

            return Backup.isExistInZip(itemList,szFullFilePath);
        }

        public string[] GetRestoreItemDirList(bool[] bList)
        {
            List<string> itemList = new List<string>();

            // Walks a fixed 17 entries, so bList needs at least 17 elements and keys 0 through 16
            // must exist.
            for (int i = 0; i < 17; ++i)
            {
                string itemName = m_BackupItemObjList[i].GetItemName();
                if (bList[i])
                {
                    itemList.Add(itemName);
                }
            }
            return itemList.ToArray();
        }

        public string GetItemName(int Index)
        {
            return m_BackupItemObjList[Index].GetItemName();
        }
    }
}
