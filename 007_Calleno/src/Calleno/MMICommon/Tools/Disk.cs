/*
 * Static file-system helpers for paths that start with a backslash, such as "\DiskC\SB\x.zip".
 * Free-space queries are keyed to the top-level folder of a path, or to the whole path when it is
 * under \Network. Recursive helpers list files and sum their sizes. The nested File and Dir
 * classes cover name parts, validation, CRC checks, pattern deletes, moves and copies. The replace
 * operations build on each other: CopyFile picks SafeCopy or SystemCopy, and SafeCopy and
 * SafeRename use CheckAndMove and CheckAndRemove to keep the old destination under a side name
 * until the new file is in place. Most failures come back as 0, "" or false rather than as
 * exceptions, though several also show the exception text in a message box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;

namespace Calleno.MMICommon.Tools
{
    /// <summary>
    /// 內建碟片工具
    /// </summary>
    public class Disk
    {
        /// <summary>
        /// 取得剩餘空間
        /// </summary>
        /// <param name="szDir">掛載目錄</param>
        /// <returns>(UINT64)Size</returns>
        public static UInt64 GetFreeSpace(string szDir)
        {
            // A null or empty directory gives 0 free bytes, the same answer as a failed query, so
            // callers cannot tell the two cases apart.
            if (szDir == null || szDir.Length == 0)
            {
                return 0;
            }

            bool bRes;
            UInt64 avaliable = 0;
            UInt64 total = 0;
            UInt64 free = 0;
            string szRoot = "";

            // The \Network test ignores case. Such paths are queried whole. Any other path is
            // reduced to its top-level folder, so "\DiskC\SB\x.zip" is queried as "\DiskC".
            if (szDir.StartsWith("\\Network", StringComparison.OrdinalIgnoreCase))
            {
                // 對岸網路磁碟
                szRoot = szDir;
            }
            else
            {
                // 磁碟代號
                szRoot = Disk.GetRootDisk(szDir);
            }

            // Three counters are filled by the native call, but only the one stored in free is
            // returned. The value in avaliable is never used.
            bRes = WinApi.GetDiskFreeSpaceEx(szRoot, ref avaliable, ref total, ref free);
            if (bRes)
            {
                // 取得剩餘空間
                return free;
            }
            // A failed query reports zero, which makes CheckSpace answer that nothing fits.
            return 0;
        }

        /// <summary>
        /// 取得裝置代碼
        /// </summary>
        /// <param name="szPath"></param>
        /// <returns></returns>
        public static string GetRootDisk(string szPath)
        {
            // An empty or null path yields "", and GetFreeSpace then queries "" as the root.
            if (szPath == null || szPath.Length == 0)
            {
                return "";
            }
            // Every \Network path collapses to "\Network" here. GetFreeSpace checks this prefix
            // first and keeps the full network path instead.
            if (szPath.StartsWith("\\Network", StringComparison.OrdinalIgnoreCase))
            {
                // 對岸網路磁碟
                return "\\Network";
            }

            string szFullPath = "";
            string szCEPath = "";

            // This resolution is outside any try, so a path that GetFullPath rejects throws to the
            // caller. The same call inside GetCEDevice has its errors swallowed.
            szFullPath = Path.GetFullPath(szPath);
            szCEPath = GetCEDevice(szFullPath);

            return szCEPath;
        }

        /// <summary>
        /// 取得CE裝置目錄
        /// </summary>
        /// <param name="szPath"></param>
        /// <returns></returns>
        private static string GetCEDevice(string szPath)
        {
            string szFullName = "";
            try
            {
                // Any exception from resolving the path is swallowed, which leaves szFullName
                // empty so the method returns "".
                szFullName = Path.GetFullPath(szPath);
            }
            catch
            {
            }

            // Only backslash-rooted paths have a device folder. A drive-letter path such as "C:\x"
            // yields "".
            if (szFullName.StartsWith("\\") == false)
            {
                return "";
            }


            // Splitting "\DiskA\SB\f.txt" on backslashes gives "", "DiskA", "SB", "f.txt", so
            // element 1 is the device folder and "\DiskA" is returned. For "\" alone, element 1 is
            // empty and "" is returned.
            string[] szFullList = szFullName.Split(new char[] { '\\' });
            if (szFullList[1].Length == 0)
            {
                return "";
            }

            return "\\" + szFullList[1];
        }

        /// <summary>
        /// 檢查剩餘空間是否足夠
        /// </summary>
        /// <param name="szDir"></param>
        /// <param name="szFile"></param>
        /// <returns></returns>
        public static bool CheckSpace(string szDir, string szFile)
        {
            // Requires room for exactly one copy of the file.
            return CheckSpace(szDir, szFile, 1);
        }
        /// <summary>
        /// 檢查剩餘空間是否足夠
        /// </summary>
        /// <param name="szDir"></param>
        /// <param name="szFile"></param>
        /// <param name="nTimes"></param>
        /// <returns></returns>
        public static bool CheckSpace(string szDir, string szFile, int nTimes)
        {
            // FileInfo.Length throws if szFile does not exist. The product is formed as a long and
            // then cast. For example, a 10 MB file with nTimes 3 needs at least 30 MB free at the
            // destination root. Free space exactly equal to the need still counts as enough.
            FileInfo fiSrc = new FileInfo(szFile);
            if ((UInt64)(fiSrc.Length * nTimes) > Disk.GetFreeSpace(szDir))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 取得目錄內所有檔案(未排除隱藏檔)
        /// </summary>
        /// <param name="szSrcDir"></param>
        /// <param name="szFileList"></param>
        public static void GetAllSubFiles(List<string> szFileList, string szSrcDir)
        {
            // Entries are appended to the caller's list, which is never cleared. A missing folder
            // adds nothing and is not reported.
            DirectoryInfo diSrc = new DirectoryInfo(szSrcDir);
            if (diSrc.Exists == false)
            {
                return;
            }

            FileInfo[] fiList = diSrc.GetFiles();
            for (int i = 0; i < fiList.Length; i++)
            {
                // Files whose extension Str.NotEqu does not reject against ".HMF" are left out of
                // the list.
                if (Str.NotEqu(fiList[i].Extension, ".HMF"))
                {
                    // Paths are built from szSrcDir exactly as given, so relative input produces
                    // relative entries.
                    szFileList.Add(szSrcDir + "\\" + fiList[i].Name);
                }
            }

            // 找下一層
            DirectoryInfo[] diList = diSrc.GetDirectories();
            // The walk is depth first: a folder's own files are listed before the files of its
            // subfolders.
            for (int i = 0; i < diList.Length; i++)
            {
                GetAllSubFiles(szFileList, szSrcDir + "\\" + diList[i].Name);
            }
        }

        /// <summary>
        /// 取得檔案或目錄大小
        /// </summary>
        /// <param name="szSrc"></param>
        /// <returns></returns>
        public static ulong GetSize(string szSrc)
        {
            // A missing path is not a folder, so it falls through to File.GetSize, which returns
            // 0.
            if (Directory.Exists(szSrc))
            {
                return Dir.GetSize(szSrc);
            }
            return File.GetSize(szSrc);
        }

        /// <summary>
        /// 取得目錄大小
        /// </summary>
        /// <param name="szSrcList"></param>
        /// <returns></returns>
        public static ulong GetSize(List<string> szSrcList)
        {
            // Each list entry may be a file or a folder, and missing entries contribute 0 to the
            // total.
            ulong ulSize = 0;

            for (int i = 0; i < szSrcList.Count; i++)
            {
                ulSize += GetSize(szSrcList[i]);
            }
            return ulSize;
        }

        /// <summary>
        /// 等待檔案被寫回磁碟
        /// </summary>
        public static void WaitFileWriteBackDisk()
        {
        }




        //----------------------------------------------------------//

        /// <summary>
        /// 檔案類
        /// </summary>
        public class File
        {
            #region Path, Name, Ext

            /// <summary>
            /// 包含副檔名名稱
            /// </summary>
            /// <param name="szFullname"></param>
            /// <returns></returns>
            public static string NameAndExt(string szFullname)
            {
                // Returns the last path segment with its extension, e.g. "\DiskC\a.zip" gives
                // "a.zip".
                return System.IO.Path.GetFileName(szFullname);
            }

            /// <summary>
            /// 取得路徑名稱
            /// </summary>
            /// <param name="szFullname"></param>
            /// <returns></returns>
            public static string Path(string szFullname)
            {
                // Returns the folder part, e.g. "\DiskC\SB\a.zip" gives "\DiskC\SB". CopyFile uses
                // this to create a missing destination folder.
                return System.IO.Path.GetDirectoryName(szFullname);
            }

            /// <summary>
            /// 取得檔名(不含副檔名)
            /// </summary>
            /// <param name="szFullname"></param>
            /// <returns></returns>
            public static string Name(string szFullname)
            {
                // "\DiskC\a.b.zip" gives "a.b", because only the last extension is removed.
                return System.IO.Path.GetFileNameWithoutExtension(szFullname);
            }

            /// <summary>
            /// 取得副檔名
            /// </summary>
            /// <param name="szFullname"></param>
            /// <returns></returns>
            public static string Ext(string szFullname)
            {
                // The extension includes its dot, e.g. ".zip", and is "" when the name has none.
                return System.IO.Path.GetExtension(szFullname);
            }

            /// <summary>
            /// 判斷副檔名是否符合
            /// </summary>
            /// <param name="szFullname"></param>
            /// <param name="szExt"></param>
            /// <returns></returns>
            public static bool ExtEqu(string szFullname, string szExt)
            {
                // Because GetExtension keeps the dot, szExt must be given as ".zip", not "zip",
                // for a match.
                return Str.Equ(System.IO.Path.GetExtension(szFullname), szExt);
            }

            /// <summary>
            /// 判斷副檔名是否不符合
            /// </summary>
            /// <param name="szFullname"></param>
            /// <param name="szExt"></param>
            /// <returns></returns>
            public static bool ExtNotEqu(string szFullname, string szExt)
            {
                // This is the negation of ExtEqu, with the same dot rule for szExt.
                return Str.NotEqu(System.IO.Path.GetExtension(szFullname), szExt);
            }
            #endregion


            /// <summary>
            /// 檔名是否合法
            /// </summary>
            /// <param name="ProgFilename"></param>
            /// <returns></returns>
            public static bool IsValidFilename(string ProgFilename)
            {
                // The rejected characters are the quote, angle brackets, pipe, colon, both
                // wildcards, both slashes and the space. An empty name passes, and a null name
                // throws on IndexOf.
                string[] invalidFilenameChars = new string[] { "\"", "<", ">", "|", ":", "*", "?", "\\", "/", " " };
                foreach (string s in invalidFilenameChars)
                {
                    if (ProgFilename.IndexOf(s) != -1) { return false; }
                }
                return true;
            }

            /// <summary>
            /// 副檔名是否合法
            /// </summary>
            /// <param name="ProgFilename"></param>
            /// <param name="FilenameFilters"></param>
            /// <returns></returns>
            public static bool IsValidExtension(string ProgFilename, string FilenameFilters)
            {
                // The filter is a semicolon list such as "*.zip;*.txt". Any occurrence of "*.*"
                // accepts every file without checking the extension.
                if (FilenameFilters.IndexOf("*.*") >= 0)
                {
                    return true;
                }

                // Each entry is reduced to its extension, so "*.zip" becomes ".zip". An entry
                // without a dot becomes "" and matches files that have no extension.
                string[] extensions = FilenameFilters.Split(";".ToCharArray());
                foreach (string ext in extensions)
                {
                    if (File.ExtEqu(ProgFilename, System.IO.Path.GetExtension(ext)))
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// 檔案是否為多座號檔案
            /// </summary>
            /// <param name="szFileName"></param>
            /// <returns></returns>
            public static bool IsMultiCoordFile(string szFileName)
            {
                //讀檔
                StreamReader SR = new StreamReader(szFileName);
                if (SR == null) return false;
                // Only the first five lines are examined: the result is true as soon as one
                // contains "$1", and false at end of file or after five lines. A missing file
                // throws from the StreamReader constructor.
                for (int i = 0; i < 5; ++i)
                {
                    if (SR.EndOfStream)     //讀到檔尾
                    {
                        SR.Close();
                        return false;
                    }

                    if (SR.ReadLine().IndexOf("$1") >= 0)   //是多座號檔案
                    {
                        SR.Close();
                        return true;
                    }
                }

                SR.Close();
                return false;
            }


            /// <summary>
            /// 檢查是否有符合樣式的檔案
            /// </summary>
            /// <param name="szDir"></param>
            /// <param name="szSearchPattern"></param>
            /// <returns></returns>
            public static bool CheckPattern(string szDir, string szSearchPattern)
            {
                // A missing folder gives false instead of letting GetFiles throw.
                if (Directory.Exists(szDir) == false)
                {
                    return false;
                }

                // The result is true on the first listed file that still exists when it is
                // checked. An empty match list gives false.
                string[] szFileList = Directory.GetFiles(szDir, szSearchPattern);
                int i = 0;
                while (i < szFileList.Length)
                {
                    string szFile = szFileList[i++];
                    if (System.IO.File.Exists(szFile))
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// 刪除樣式的檔案
            /// </summary>
            /// <param name="szDir"></param>
            /// <param name="szSearchPattern"></param>
            public static void DeletePattern(string szDir, string szSearchPattern)
            {
                // An empty exclusion string means every matching file is deleted.
                DeletePattern(szDir, szSearchPattern, "");
            }
            /// <summary>
            /// 刪除樣式的檔案
            /// </summary>
            /// <param name="szDir"></param>
            /// <param name="szSearchPattern"></param>
            /// <param name="szExcludePattern"></param>
            public static void DeletePattern(string szDir, string szSearchPattern, string szExcludePattern)
            {
                // Nothing checks that the folder exists, so a missing one throws. The exclusion is
                // a case-sensitive substring test on the full path returned by GetFiles: an
                // exclusion of "_keep" spares "\DiskC\SB\a_keep.zip". Any error from a delete
                // propagates and stops the loop.
                string[] szFileList = Directory.GetFiles(szDir, szSearchPattern);
                int i = 0;
                while (i < szFileList.Length)
                {
                    string szFile = szFileList[i++];
                    if (szExcludePattern.Length == 0 || szFile.IndexOf(szExcludePattern) < 0)
                    {
                        System.IO.File.Delete(szFile);
                    }
                }
            }

            /// <summary>
            /// 取得CRC驗證碼
            /// </summary>
            /// <param name="szFullname"></param>
            /// <param name="szCheckSum"></param>
            /// <returns></returns>
            public static bool GetCRC(string szFullname, ref string szCheckSum)
            {
                // A missing file yields an empty checksum and false, so the ref value is always
                // assigned.
                if (System.IO.File.Exists(szFullname) == false)
                {
                    szCheckSum = "";
                    return false;
                }

                // The checksum is formatted as eight uppercase hex digits with leading zeros, e.g.
                // 0x1A2B becomes "00001A2B".
                szCheckSum = string.Format("{0:X8}", SYMERIX.OpenInstaller.FileCrc32.GetFileCrc32(szFullname));

                return true;
            }

            /// <summary>
            /// 取得CRC32
            /// </summary>
            /// <param name="filename"></param>
            /// <returns></returns>
            public static long GetCrc32Signature(string filename)
            {
                long ret = 0;
                try
                {
                    // The signature is the last underscore-separated token of the lowercased name
                    // without extension, read as hex. For example, "fw_v2_1A2B3C4D.bin" gives
                    // "1a2b3c4d", which is 439041101. A name without underscores parses the whole
                    // name.
                    string[] tokens = System.IO.Path.GetFileNameWithoutExtension(filename.ToLower()).Split("_".ToCharArray());
                    string crc32_string = tokens[tokens.Length - 1];
                    ret = Convert.ToInt64(crc32_string, 16);
                }
                catch
                {
                }
                // Any parse failure, such as a token that is not hex or is too long, leaves the
                // result at 0.
                return ret;
            }

            /// <summary>
            /// 檢查CRC32
            /// </summary>
            /// <param name="szFullname"></param>
            /// <returns></returns>
            public static bool CheckCRC(string szFullname)
            {
                if (System.IO.File.Exists(szFullname) == false)
                {
                    return false;
                }

                // The file passes only when its computed CRC equals the hex signature in its own
                // name. A name without a valid signature yields 0 and passes only if the CRC is
                // also 0.
                return SYMERIX.OpenInstaller.FileCrc32.GetFileCrc32(szFullname) == GetCrc32Signature(szFullname);
            }

            /// <summary>
            /// Check and execute
            /// </summary>
            /// <param name="szFullname"></param>
            /// <param name="szArgument"></param>
            /// <returns></returns>
            public static Process CheckAndExecute(string szFullname, string szArgument)
            {
                // Returns null when the file is missing. Otherwise it returns the started Process,
                // which the caller then owns.
                if (System.IO.File.Exists(szFullname) == false)
                {
                    return null;
                }

                return Process.Start(szFullname, szArgument);
            }

            /// <summary>
            /// 檢查檔案並移除
            /// </summary>
            /// <param name="szFullname"></param>
            public static void CheckAndRemove(string szFullname)
            {
                try
                {
                    // File attributes are reset to normal first, so that a read-only file can be
                    // deleted. The return values of both native calls are ignored, so a missing
                    // file or a failed delete passes silently. Only a managed exception reaches
                    // the message box.
                    WinApi.SetFileAttributes(szFullname, WinApi.FILE_ATTRIBUTE_NORMAL);
                    WinApi.DeleteFile(szFullname);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }

            /// <summary>
            /// 檢查檔案並移動
            /// </summary>
            /// <param name="szSrcFullFileName"></param>
            /// <param name="szDescFullFileName"></param>
            public static void CheckAndMove(string szSrcFullFileName, string szDescFullFileName)
            {
                // The destination folder is created even when the source is missing. File.Move
                // throws if the destination exists, and that exception is swallowed, so callers
                // must check the result themselves, as SafeRename does.
                Disk.Dir.CheckAndCreate(System.IO.Path.GetDirectoryName(szDescFullFileName));
                if (System.IO.File.Exists(szSrcFullFileName))
                {
                    try
                    {
                        System.IO.File.Move(szSrcFullFileName, szDescFullFileName);
                    }
                    catch
                    {
                    }
                }
            }
            /// <summary>
            /// 檢查檔案並移動
            /// </summary>
            /// <param name="szSrcFullFileName"></param>
            /// <param name="szDescFullFileName"></param>
            /// <param name="moveAction"></param>
            /// <returns></returns>
            public static string CheckAndMove(string szSrcFullFileName, string szDescFullFileName, DiskEnum.EFileOP moveAction)
            {
                // Returns the name actually used, or "" when the source is missing or the move
                // throws.
                Disk.Dir.CheckAndCreate(System.IO.Path.GetDirectoryName(szDescFullFileName));
                string szDestName = szDescFullFileName;
                if (System.IO.File.Exists(szSrcFullFileName))
                {
                    try
                    {
                        switch (moveAction)
                        {
                            // OverWrite deletes an existing destination file first, because
                            // File.Move will not replace a file.
                            case DiskEnum.EFileOP.OverWrite:
                                if (System.IO.File.Exists(szDestName))
                                {	// Remove dest first if overwrite
                                    System.IO.File.Delete(szDestName);
                                }
                                System.IO.File.Move(szSrcFullFileName, szDestName);
                                break;
                            // NonOverWrite keeps the existing file and picks a new name. If
                            // "\DiskC\a.txt" is taken, it tries "\DiskC\a_1.txt", then
                            // "\DiskC\a_2.txt", and so on. Names held by folders are skipped too,
                            // and the loop does not run at all when the original name is free.
                            case DiskEnum.EFileOP.NonOverWrite:
                                // Generate new dest name and try again
                                string dir = System.IO.Path.GetDirectoryName(szDestName);
                                string filenameWithoutExt = System.IO.Path.GetFileNameWithoutExtension(szDestName);
                                string ext = System.IO.Path.GetExtension(szDestName);
                                int index = 1;
                                while (System.IO.File.Exists(szDestName) || Directory.Exists(szDestName))
                                {
                                    szDestName = dir + "\\" + filenameWithoutExt + "_" + index;
                                    // The extension already includes its dot, so it is appended
                                    // only when the original name had one.
                                    if (ext.Length != 0)
                                    {
                                        szDestName += ext;
                                    }
                                    index++;
                                }
                                System.IO.File.Move(szSrcFullFileName, szDestName);
                                break;

                        }
                        return szDestName;
                    }
                    catch
                    {
                        return "";
                    }
                }
                return "";
            }

            /// <summary>
            /// 設定檔案為隱藏
            /// </summary>
            /// <param name="szFullname"></param>
            public static void SetHidden(string szFullname)
            {
                // The attributes are compared with Hidden alone, and the assignment replaces them
                // all. This clears flags such as ReadOnly or Archive, and a file that is hidden
                // plus anything else is still rewritten.
                FileInfo fiSrc = new FileInfo(szFullname);
                if (fiSrc.Attributes != FileAttributes.Hidden)
                {
                    fiSrc.Attributes = FileAttributes.Hidden;
                }
            }

            /// <summary>
            /// 失敗時可取消置換新檔的程序
            /// </summary>
            /// <param name="szNewFile"></param>
            /// <param name="szDstFile"></param>
            public static void SafeRename(string szNewFile, string szDstFile)
            {
                if (System.IO.File.Exists(szNewFile) == false)
                {
                    return;
                }

                // For a destination "\DiskC\cfg.xml", the current file is kept as
                // "\DiskC\cfg.xmltmp". The order matters: clear any stale backup, move the current
                // file aside, move the new file in, and then either restore the backup or delete
                // it. A missing new file leaves everything untouched.
                string szOldFile = szDstFile + "tmp";
                CheckAndRemove(szOldFile);
                CheckAndMove(szDstFile, szOldFile);
                // If this move fails silently, the old file is moved back from the tmp name.
                CheckAndMove(szNewFile, szDstFile);
                if (System.IO.File.Exists(szDstFile) == false)
                {
                    CheckAndMove(szOldFile, szDstFile);
                    return;
                }
                // The backup is removed only once the new file is confirmed at the destination.
                CheckAndRemove(szOldFile);
            }

            /// <summary>
            /// 取得檔案大小
            /// </summary>
            /// <param name="szSrc"></param>
            /// <returns></returns>
            public static UInt64 GetSize(string szSrc)
            {
                // A missing file reports size 0 rather than throwing.
                FileInfo fiSrc = new FileInfo(szSrc);
                if (fiSrc.Exists == false)
                {
                    return 0;
                }
                return (UInt64)fiSrc.Length;
            }

            /// <summary>
            /// 取得檔案版本
            /// </summary>
            /// <param name="szFile"></param>
            /// <returns></returns>
            public static Version GetVersion(string szFile)
            {
                if (System.IO.File.Exists(szFile) == false)
                {
                    return new Version(0, 0, 0, 0);
                }
                FileVersionInfo vi = FileVersionInfo.GetVersionInfo(szFile);
                // The four parts come from the file's version resource. A file without one gives
                // zeros.
                return new Version(vi.FileMajorPart, vi.FileMinorPart, vi.FileBuildPart, vi.FilePrivatePart);
            }

            /// <summary>
            /// 檔案複製, 如果目的檔名存在則使用安全複製
            /// </summary>
            /// <param name="szSrcFile"></param>
            /// <param name="szDstFile"></param>
            /// <param name="bRemoveSrc"></param>
            /// <param name="bSafe"></param>
            /// <returns></returns>
            public static bool CopyFile(string szSrcFile, string szDstFile, bool bRemoveSrc, bool bSafe)
            {
                FileInfo fiSrc = new FileInfo(szSrcFile);
                FileInfo fiDst = new FileInfo(szDstFile);

                // Only an exact string match between the two arguments counts as copying a file
                // onto itself.
                if (System.IO.File.Exists(szSrcFile) == false || szSrcFile == szDstFile)
                {
                    return false;
                }
                if (System.IO.File.Exists(szDstFile))
                {
                    // With bSafe set, an existing destination is replaced through SafeCopy, which
                    // keeps the old file until the new one is in place. Otherwise it is
                    // overwritten in one copy.
                    if (bSafe)
                    {
                        if (SafeCopy(fiSrc.FullName, fiDst.FullName) == false)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // A failed overwrite copy stops here, so the source is kept.
                        if (Disk.File.SystemCopy(fiSrc.FullName, fiDst.FullName, true) == false)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    //Create folder if not exist
                    Disk.Dir.CheckAndCreate(Path(szDstFile));
                    // A failed copy stops here as well.
                    if (SystemCopy(fiSrc.FullName, fiDst.FullName) == false)
                    {
                        return false;
                    }
                }

                if (bRemoveSrc)
                {
                    // The source is removed only after the copy step has succeeded.
                    Disk.File.CheckAndRemove(fiSrc.FullName);
                }
                return true;
            }


            /// <summary>
            /// 讀取文字檔第一行
            /// </summary>
            /// <param name="szFullpathFileName"></param>
            /// <returns></returns>
            public static string GetFileContent(string szFullpathFileName)
            {
                // Returns the first line of the file, or "" if it cannot be opened or read. A file
                // with no content gives null, because ReadLine returns null at end of stream.
                string szEdValue = "";
                StreamReader srReader = null;
                try
                {
                    srReader = new StreamReader(szFullpathFileName);
                    if (srReader != null)
                    {
                        szEdValue = srReader.ReadLine();
                    }
                }
                catch { }
                // The reader is closed whether or not reading threw.
                if (srReader != null) { srReader.Close(); }
                return szEdValue;
            }

            /// <summary>
            /// File is exist or not.
            /// </summary>
            /// <param name="szFile"></param>
            /// <returns></returns>
            public static bool Exist(string szFile)
            {
                return System.IO.File.Exists(szFile);
            }

            /// <summary>
            /// 取得檔案修改日期
            /// </summary>
            /// <param name="szFileName"></param>
            /// <returns></returns>
            public static DateTime LastModifyTime(string szFileName)
            {
                FileInfo sInfo = new FileInfo(szFileName);
                if (sInfo.Exists == false)
                {
                    // A missing file reports the current time, so it appears freshly modified to
                    // any age test.
                    return DateTime.Now;
                }
                // This returns the last write time.
                return sInfo.LastWriteTime;
            }

            /// <summary>
            /// Given "a.dat", the source is copied to "a.dat.bak", the current "a.dat" is moved to
            /// "a.dat.bak2", and "a.dat.bak" is then moved into place. If "a.dat.bak" is still
            /// there, that move failed, so "a.dat.bak2" is moved back and false is returned. The
            /// ".bak2" backup is deleted either way.
            /// </summary>
            private static bool SafeCopy(string szSrcFile, string szDesFile)
            {
                bool bRe = true;
                try
                {
                    System.IO.File.Copy(szSrcFile, szDesFile + ".bak", true);
                    CheckAndMove(szDesFile, szDesFile + ".bak2");
                    CheckAndMove(szDesFile + ".bak", szDesFile);
                    if (System.IO.File.Exists(szDesFile + ".bak"))
                    {
                        CheckAndMove(szDesFile + ".bak2", szDesFile);
                        bRe = false;
                    }
                    CheckAndRemove(szDesFile + ".bak2");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                    bRe = false;
                }
                return bRe;
            }

            /// <summary>
            /// Without overwrite, File.Copy throws when the destination exists, and that shows up
            /// here as false.
            /// </summary>
            private static bool SystemCopy(string szSrcFile, string szDesFile)
            {
                bool bRe = SystemCopy(szSrcFile, szDesFile, false);
                return bRe;
            }

            private static bool SystemCopy(string szSrcFile, string szDesFile, bool bOverWrite)
            {
                try
                {
                    // Any copy error is shown in a message box and turned into false.
                    System.IO.File.Copy(szSrcFile, szDesFile, bOverWrite);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                    return false;
                }
                return true;
            }

        }


        //------------------------------------------//

        /// <summary>
        /// 目錄類別
        /// </summary>
        public class Dir
        {
            /// <summary>
            /// 確認目錄存在, 不存在則建立目錄
            /// </summary>
            /// <param name="szDir"></param>
            public static void CheckAndCreate(string szDir)
            {
                if (Directory.Exists(szDir) == false)
                {
                    // CreateDirectory also creates any missing parent folders along the path.
                    Directory.CreateDirectory(szDir);
                }
            }

            /// <summary>
            /// 刪除目錄, 包含檔案跟子目錄
            /// </summary>
            /// <param name="target_dir"></param>
            /// <returns></returns>
            public static bool DeleteDirectory(string target_dir)
            {
                // The target must exist, or GetFiles throws.
                bool result = false;
                string[] files = Directory.GetFiles(target_dir);//檢索目錄下所有檔案名string[]
                string[] dirs = Directory.GetDirectories(target_dir);//檢索目錄下的所有目錄名string[]

                //先刪除檔
                foreach (string file in files)
                {
                    FileInfo fi = new FileInfo(file);
                    fi.Attributes &= ~(FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System);
                    //清除readonly等屬性，這樣才可以刪除檔
                    fi.Delete();
                }

                //再對下層目錄遞迴
                foreach (string dir in dirs)
                {
                    // Files are removed first and then each subfolder recursively, so that the
                    // non-recursive Directory.Delete below finds the folder empty.
                    DeleteDirectory(dir);
                }
                Directory.Delete(target_dir, false);

                return result;
            }

            /// <summary>
            /// 確認目錄存在, 存在則刪除
            /// </summary>
            /// <param name="szDir"></param>
            public static void CheckAndRemove(string szDir)
            {
                // A missing folder is ignored instead of making DeleteDirectory throw.
                if (Directory.Exists(szDir) == true)
                {
                    DeleteDirectory(szDir);
                }
            }

            /// <summary>
            /// 確認目錄存在, 存在則刪除後重新建立
            /// </summary>
            /// <param name="szDir"></param>
            public static bool CheckAndReCreate(string szDir)
            {
                // The old folder is removed before the space check, so a false result leaves no
                // folder at all.
                CheckAndRemove(szDir);

                UInt64 freeBytesAvailable = Disk.GetFreeSpace(szDir);
                string[] szSlash = szDir.Split(new char[] { '\\' });
                UInt64 dLevel = (UInt64)szSlash.Length;
                // The rule requires 2048 free bytes per backslash-separated part. For example,
                // "\DiskC\SB\Temp" splits into 4 parts and needs 8192 bytes.
                if (freeBytesAvailable < 2048 * dLevel)
                {

                    return false;
                }

                Directory.CreateDirectory(szDir);
                return true;
            }

            /// <summary>
            /// 確認目錄存在, 存在則移動目錄至目的端
            /// </summary>
            /// <param name="szSrcDirName"></param>
            /// <param name="szDescDirName"></param>
            /// <param name="moveAction"></param>
            /// <returns></returns>
            public static string CheckAndMove(string szSrcDirName, string szDescDirName, DiskEnum.EDirectoryOP moveAction)
            {
                // Returns the folder name actually used, or "" when the source is missing or the
                // move throws.
                string szDestName = szDescDirName;
                if (Directory.Exists(szSrcDirName))
                {
                    try
                    {
                        switch (moveAction)
                        {
                            case DiskEnum.EDirectoryOP.OverWrite:
                                if (Directory.Exists(szDestName))
                                {	// Remove dest first if overwrite
                                    // OverWrite deletes the existing destination with all its
                                    // contents before moving.
                                    Directory.Delete(szDestName, true);
                                }
                                Directory.Move(szSrcDirName, szDestName);
                                break;
                            case DiskEnum.EDirectoryOP.NonOverWrite:
                                // Generate new dest name and try again
                                int index = 1;
                                while (Directory.Exists(szDestName) || System.IO.File.Exists(szDestName))
                                {
                                    // Suffixes are appended to the whole name, with no extension
                                    // handling: "\DiskC\Log" becomes "\DiskC\Log_1", then
                                    // "\DiskC\Log_2". Existing files with that name are skipped
                                    // too.
                                    szDestName = szDescDirName + "_" + index;
                                    index++;
                                }
                                Directory.Move(szSrcDirName, szDestName);
                                break;

                        }
                        return szDestName;
                    }
                    catch
                    {
                        return "";
                    }
                }
                return "";
            }

            /// <summary>
            /// Get directory size
            /// </summary>
            /// <param name="szSrc"></param>
            /// <returns></returns>
            public static ulong GetSize(string szSrc)
            {
                // The size is the total of all file lengths, including every subfolder. A missing
                // folder gives 0.
                return Dir.GetSize(new DirectoryInfo(szSrc));
            }

            /// <summary>
            /// Get directory size
            /// </summary>
            /// <param name="diSrc"></param>
            /// <returns></returns>
            public static ulong GetSize(DirectoryInfo diSrc)
            {
                ulong ulSize = 0;

                if (diSrc.Exists == false)
                {
                    return ulSize;
                }
                // Only file lengths are counted; folders add nothing of their own.
                FileInfo[] fiList = diSrc.GetFiles();
                for (int i = 0; i < fiList.Length; i++)
                {
                    ulSize += (ulong)fiList[i].Length;
                }

                DirectoryInfo[] diList = diSrc.GetDirectories();
                for (int i = 0; i < diList.Length; i++)
                {
                    ulSize += GetSize(diList[i]);
                }
                return ulSize;
            }

            /// <summary>
            /// Copy directory and files
            /// </summary>
            /// <param name="szSrcDir"></param>
            /// <param name="szDesDir"></param>
            /// <param name="isCopySubDir"></param>
            public static void Copy(string szSrcDir, string szDesDir, bool isCopySubDir)
            {
                DirectoryInfo diSrc = new DirectoryInfo(szSrcDir);
                DirectoryInfo[] dirs = diSrc.GetDirectories();

                if (diSrc.Exists == false)
                {
                    MessageBox.Show("Source directory does not exist or could not be found: " + szSrcDir);
                }
                // The destination is created when absent, and each file is copied with overwrite,
                // so existing same-named files are replaced. Subfolders are copied recursively
                // only when isCopySubDir is true.
                if (Directory.Exists(szDesDir) == false)
                {
                    Directory.CreateDirectory(szDesDir);
                }
                FileInfo[] fileInfos = diSrc.GetFiles();
                foreach (FileInfo file in fileInfos)
                {
                    string temppath = Path.Combine(szDesDir, file.Name);
                    file.CopyTo(temppath, true);
                }
                if (isCopySubDir)
                {
                    foreach (DirectoryInfo subdir in dirs)
                    {
                        string temppath = Path.Combine(szDesDir, subdir.Name);
                        Copy(subdir.FullName, temppath, isCopySubDir);
                    }
                }
            }
        }
    }
}
