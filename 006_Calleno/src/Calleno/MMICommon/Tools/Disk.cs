/*
 * Static helpers for disk work: free-space checks, recursive file listing and sizing, file and
 * directory copy, move and delete, CRC checks against file names, and file-name utilities. A
 * path's root device is its first backslash segment (for example "\Storage"); paths under
 * "\Network" are handled apart from that. That root is passed to GetDiskFreeSpaceEx. The "safe"
 * copy routines write to "<dest>.bak", move the old target to "<dest>.bak2", rename ".bak" into
 * place and then delete ".bak2", so that a whole copy exists under some name at every step. The
 * nested File and Dir classes call each other, for example file moves create the target folder
 * through Dir.CheckAndCreate. Existence checks go through OcApiTCP when TCP mode is on.
 */
using System;
using System.Runtime.InteropServices; // To use Marshal
using System.ComponentModel; // To use Win32Exception
using System.IO;
using System.Windows.Forms;
using SYMERIX.OpenInstaller;
using System.Collections.Generic;
using System.Diagnostics;
using SYSTEMTIME = Calleno.MMICommon.OBControl.OBDipoleFileListData.SYSTEMTIME;


namespace Calleno.MMICommon.Tools
{
	/// <summary>
	/// 磁碟輔助工具
	/// </summary>
	public class Disk
	{
        /// <summary>
        /// Win32 error code compared with Marshal.GetLastWin32Error after CopyFileEx fails, so that
        /// a full disk gets its own "Disk is Full" message.
        /// </summary>
        const int ERROR_DISK_FULL = 112;

        /// <summary>
        /// 取得磁碟剩餘空間（Byte）
        /// </summary>
        /// <param name="szDir">Directory on the disk</param>
        /// <returns>Free bytes, 0 if failed</returns>
        static public UInt64 GetFreeSpace(string szDir)
        {
            // Null or empty input gives 0, the same value as a failed API call, so 0 means either
            // no free bytes or no answer.
            if (szDir == null || szDir.Length == 0)
                return 0;
            bool bRet;
            UInt64 nFreeBytesAvailable = 0;
            UInt64 nTotalBytes = 0;
            UInt64 nTotalFreeBytes = 0;
            string szRoot = "";
            // A path under \Network is passed whole, not reduced to "\Network" as GetRootDisk
            // would do, so the query targets that exact share path.
            if (szDir.StartsWith("\\Network", StringComparison.OrdinalIgnoreCase))
                szRoot = szDir;
            else
                szRoot = GetRootDisk(szDir);
            // Of the three outputs, the total free bytes on the volume is returned, not the bytes
            // available to the caller.
            bRet = WinApi.GetDiskFreeSpaceEx(szRoot, ref nFreeBytesAvailable, ref nTotalBytes, ref nTotalFreeBytes);
            if (bRet)
                return nTotalFreeBytes;
            return 0;
        }

        /// <summary>
        /// 取得路徑所在的根磁碟
        /// </summary>
        /// <param name="szPath">Path</param>
        /// <returns>Root disk, ex. \Network</returns>
        static public string GetRootDisk(string szPath)
        {
            if (szPath == null || szPath.Length == 0)
                return "";
            // Every path under \Network collapses to the bare "\Network", whatever follows it.
            if (szPath.StartsWith("\\Network", StringComparison.OrdinalIgnoreCase))
                return "\\Network";
            string szFullPath = "";
            string szDevice = "";
            // This GetFullPath call is not guarded, so an invalid path throws here rather than
            // giving "".
            szFullPath = System.IO.Path.GetFullPath(szPath);
            szDevice = GetCEDevice(szFullPath);
            return szDevice;
        }

        /// <summary>
        /// Returns "\" plus the first segment of the full path. For example "\Storage\Data\a.txt"
        /// splits into "", "Storage", "Data", "a.txt" and gives "\Storage". A path that does not
        /// start with a backslash, such as one with a drive letter, gives "".
        /// </summary>
        private static string GetCEDevice(string szPath)
        {
            string szFullPath = "";
            try
            {
                // If GetFullPath throws, szFullPath stays empty, fails the leading-backslash test
                // below and yields "".
                szFullPath = System.IO.Path.GetFullPath(szPath);
            }
            catch
            {
            }
            // The platform separator is turned into a backslash before the split, so the segment
            // indexes below hold.
            szFullPath = szFullPath.Replace(System.IO.Path.DirectorySeparatorChar, '\\');
            if (!szFullPath.StartsWith("\\"))
                return "";
            string[] szParts = szFullPath.Split('\\');
            // For "\\server\share" or a bare "\", the second part is empty, so no device is
            // reported.
            if (szParts[1].Length == 0)
                return "";
            return "\\" + szParts[1];
        }

        /// <summary>
        /// Check whether there is enough space on the disk for the file
        /// </summary>
        static public bool CheckSpace(string szDir, string szFile)
        {
            return CheckSpace(szDir, szFile, 1);
        }

        /// <summary>
        /// Check whether there is enough space on the disk for the file size multiplied by nTimes
        /// </summary>
        static public bool CheckSpace(string szDir, string szFile, int nTimes)
        {
            FileInfo fi = new FileInfo(szFile);
            // The space needed is the file length times nTimes. For example, a 10 MB file with
            // nTimes 2 needs 20 MB free. FileInfo.Length throws if szFile does not exist.
            if ((UInt64)(fi.Length * nTimes) > GetFreeSpace(szDir))
                return false;
            return true;
        }

        /// <summary>
        /// 取得目錄下所有檔案（包含子目錄，不含.HMF檔）
        /// </summary>
        /// <param name="szFileList">List to fill</param>
        /// <param name="szSrcDir">來源目錄</param>
        static public void GetAllSubFiles(List<string> szFileList, string szSrcDir)
        {
            // Appends to the caller's list, building each path by joining szSrcDir and the entry
            // name, so the results keep the caller's form (a relative szSrcDir gives relative
            // paths). A missing directory adds nothing.
            DirectoryInfo di = new DirectoryInfo(szSrcDir);
            if (!di.Exists)
                return;
            FileInfo[] arrFiles = di.GetFiles();
            for (int i = 0; i < arrFiles.Length; i++)
            {
                // The extension from FileInfo includes the dot and is compared with ".HMF" through
                // Str.NotEqu.
                if (Str.NotEqu(arrFiles[i].Extension, ".HMF"))
                    szFileList.Add(szSrcDir + "\\" + arrFiles[i].Name);
            }
            // Subdirectories are walked after the files of the current level, so a parent's files
            // come before its children's in the list.
            DirectoryInfo[] subdirs = di.GetDirectories();
            for (int i = 0; i < subdirs.Length; i++)
                GetAllSubFiles(szFileList, szSrcDir + "\\" + subdirs[i].Name);
        }

        /// <summary>
        /// 取File或目錄大小（Byte）
        /// </summary>
        static public UInt64 GetSize(string szSrc)
        {
            // A directory is summed recursively. Anything else, including a missing path, goes to
            // File.GetSize, which returns 0 for a missing file.
            if (System.IO.Directory.Exists(szSrc))
                return Disk.Dir.GetSize(szSrc);
            return Disk.File.GetSize(szSrc);
        }

        /// <summary>
        /// 取多個File或目錄的總大小（Byte）
        /// </summary>
        static public UInt64 GetSize(List<string> szSrcList)
        {
            UInt64 nSize = 0;
            // Entries are summed one by one, so a directory and a file inside it are both counted
            // if both are listed.
            for (int i = 0; i < szSrcList.Count; i++)
                nSize += GetSize(szSrcList[i]);
            return nSize;
        }

        static public void WaitFileWriteBackDisk()
        {
        }

        /// <summary>
        /// Copy File with progress callback
        /// </summary>
        /// <param name="szSrc">Source file</param>
        /// <param name="szDst">Destination file</param>
        /// <param name="options">Copy options</param>
        /// <param name="callback">Progress callback, can be null</param>
        /// <param name="bRemoveSrc">If true, file[szSrc] will be deleted after copying.</param>
        /// <param name="bSafe">True to prevent system crash or power off during copying.</param>
        static public bool CopyFile(string szSrc, string szDst, DiskEnum.CopyFileOptions options, CopyFileCallback callback, bool bRemoveSrc, bool bSafe)
        {
            // On the paths shown this returns true; copy failures come out as IOException, not as
            // false.
            FileInfo fiSrc = new FileInfo(szSrc);
            FileInfo fiDst = new FileInfo(szDst);
            // A progress routine is built only when a callback is given. A null routine means
            // CopyFileEx reports no progress.
            CopyProgress.Routine routine = null;
            if (callback != null)
                routine = new CopyProgress.Routine(new CopyProgress(fiSrc, fiDst, callback).CallbackHandler);
            string szDstPath = Disk.File.Path(szDst);
            // The destination folder is created first so that CopyFileEx does not fail on a
            // missing path.
            Disk.Dir.CheckAndCreate(szDstPath);
            if (bSafe)
            {
                // A stale ".bak" from an earlier run is removed so the new copy starts fresh.
                Disk.File.CheckAndRemove(fiDst.FullName + ".bak");
                bool bCancel = false;
                // The copy lands in ".bak", so the existing destination stays untouched until the
                // whole copy has succeeded.
                bool bRet = WinApi.CopyFileEx(fiSrc.FullName, fiDst.FullName + ".bak", routine, IntPtr.Zero, ref bCancel, (int)options);
                if (!bRet)
                {
                    if (Marshal.GetLastWin32Error() == ERROR_DISK_FULL)
                        throw new IOException("Disk is Full");
                    // Other errors carry the Win32 message text plus the numeric error code.
                    throw new IOException(new Win32Exception().Message + "Error Code :" + Marshal.GetLastWin32Error().ToString());
                }
                // The swap order matters: old target to ".bak2", new ".bak" to the final name,
                // then ".bak2" deleted. A crash between steps still leaves one complete file.
                Disk.File.CheckAndMove(fiDst.FullName, fiDst.FullName + ".bak2");
                Disk.File.CheckAndMove(fiDst.FullName + ".bak", fiDst.FullName);
                Disk.File.CheckAndRemove(fiDst.FullName + ".bak2");
            }
            else
            {
                bool bCancel = false;
                // The unsafe path copies straight onto the destination name.
                bool bRet = WinApi.CopyFileEx(fiSrc.FullName, fiDst.FullName, routine, IntPtr.Zero, ref bCancel, (int)options);
                if (!bRet)
                    throw new IOException(new Win32Exception().Message);
            }
            // The source is removed only after the copy steps have finished without throwing.
            if (bRemoveSrc)
                Disk.File.CheckAndRemove(fiSrc.FullName);
            return true;
        }

        /// <summary>
        /// File Operations
        /// </summary>
        public class File
        {
            /// <summary>
            /// Get File Name with Extension
            /// </summary>
            /// <param name="szFullname">Full Path with File Name</param>
            /// <returns>File Name with Extension</returns>
            static public string NameAndExt(string szFullname)
            {
                return System.IO.Path.GetFileName(szFullname);
            }

            /// <summary>
            /// Get File Path
            /// </summary>
            /// <param name="szFullname">Full Path with File Name</param>
            /// <returns>File Path</returns>
            static public string Path(string szFullname)
            {
                string szDir = System.IO.Path.GetDirectoryName(szFullname);
                // GetDirectoryName gives null for a root or null input, and that null is passed
                // on; otherwise separators are turned into backslashes.
                return szDir == null ? null : szDir.Replace(System.IO.Path.DirectorySeparatorChar, '\\');
            }

            /// <summary>
            /// Get File Name Without Extension
            /// </summary>
            /// <param name="szFullname">Full Path with File Name</param>
            /// <returns>File Name</returns>
            static public string Name(string szFullname)
            {
                return System.IO.Path.GetFileNameWithoutExtension(szFullname);
            }

            /// <summary>
            /// Get File Extension Name
            /// </summary>
            /// <param name="szFullname">Full Path with File Name</param>
            /// <returns>File Extension name with '.'</returns>
            static public string Ext(string szFullname)
            {
                return System.IO.Path.GetExtension(szFullname);
            }

            /// <summary>
            /// Compare File extension
            /// </summary>
            /// <param name="szFullname">Full Path with File Name</param>
            /// <param name="szExt">Extension Name Compare to.</param>
            /// <returns>Whether equal of not</returns>
            static public bool ExtEqu(string szFullname, string szExt)
            {
                return Str.Equ(System.IO.Path.GetExtension(szFullname), szExt);
            }

            /// <summary>
            /// Compare File extension
            /// </summary>
            /// <param name="szFullname">Full Path with File Name</param>
            /// <param name="szExt">Extension Name Compare to.</param>
            /// <returns>Whether Not Equal of not</returns>
            static public bool ExtNotEqu(string szFullname, string szExt)
            {
                return Str.NotEqu(System.IO.Path.GetExtension(szFullname), szExt);
            }
            /// <summary>
            /// Check if it is a valid filename
            /// </summary>
            /// <param name="ProgFilename">Filename to check</param>
            /// <returns>true/false</returns>
            static public bool IsValidFilename(string ProgFilename)
            {
                // A space is also forbidden, so "my file.txt" fails. Any one listed character
                // rejects the name.
                string[] forbiddenChars = new string[] { "\"", "<", ">", "|", ":", "*", "?", @"\", "/", " " };
                foreach (string ch in forbiddenChars)
                {
                    if (ProgFilename.IndexOf(ch) != -1)
                        return false;
                }
                return true;
            }
            /// <summary>
            /// Check if the filename has an extension matching the filters
            /// </summary>
            /// <param name="ProgFilename">Filename to check</param>
            /// <returns>true/false</returns>
            static public bool IsValidExtension(string ProgFilename, string FilenameFilters)
            {
                // Any "*.*" in the filter list accepts every name. Otherwise filters are
                // ";"-separated and each is reduced to its extension, so "*.nc;*.txt" tests ".nc"
                // and ".txt".
                if (FilenameFilters.IndexOf("*.*") >= 0)
                    return true;
                foreach (string filter in FilenameFilters.Split(";".ToCharArray()))
                {
                    string ext = Ext(filter);
                    if (Disk.File.ExtEqu(ProgFilename, ext))
                        return true;
                }
                return false;
            }


            /// <summary>
            /// Check if the specified file contains '$1' text somewhere in the first few lines.
            /// </summary>
            static public bool IsMultiCoordFile(string szFileName)
            {
                // Only the first five lines are scanned, and a shorter file ends the scan early
                // with false.
                System.IO.StreamReader sr = new StreamReader(szFileName);
                if (sr == null)
                    return false;
                for (int i = 0; i < 5; ++i)
                {
                    if (sr.EndOfStream)
                    {
                        sr.Close();
                        return false;
                    }
                    if (sr.ReadLine().IndexOf("$1") >= 0)
                    {
                        sr.Close();
                        return true;
                    }
                }
                sr.Close();
                return false;
            }
            /// <summary>
            /// Check if there exists files matching the searching pattern
            /// </summary>
            /// <param name="szDir">Directory to search</param>
            /// <param name="szSearchPattern">Search Pattern, ex. *.*b, *.st, ..., etc.</param>
            /// <returns>True if there is.</returns>
            static public bool CheckPattern(string szDir, string szSearchPattern)
            {
                // A missing directory gives false instead of the exception GetFiles would throw.
                if (!System.IO.Directory.Exists(szDir))
                    return false;
                string[] fileEntries = Directory.GetFiles(szDir, szSearchPattern);
                int i = 0;
                // Loop through the files in the directory
                while (i < fileEntries.Length)
                {
                    string fileName = fileEntries[i++];
                    // Each match is checked for existence again, and the first one that exists
                    // gives true.
                    if (System.IO.File.Exists(fileName))
                        return true;
                }
                return false;
            }

            /// <summary>
            /// Delete files with the file name matching the search pattern.
            /// </summary>
            /// <param name="szDir">directory to delete</param>
            /// <param name="szSearchPattern">Searching pattern</param>
            static public void DeletePattern(string szDir, string szSearchPattern)
            {
                DeletePattern(szDir, szSearchPattern, "");
            }
            /// <summary>
            /// Delete files with the file name matching the search pattern.
            /// </summary>
            /// <param name="szDir">directory to delete</param>
            /// <param name="szSearchPattern">Searching pattern</param>
            /// /// <param name="szExcludePattern">Except the file names containing the string</param>
            static public void DeletePattern(string szDir, string szSearchPattern, string szExcludePattern)
            {
                // This method does not check the directory first, so a missing szDir throws from
                // GetFiles. The exclusion is a plain substring test on the full path, not a
                // wildcard, and an empty exclusion deletes every match.
                string[] fileEntries = Directory.GetFiles(szDir, szSearchPattern);
                int i = 0;
                // Loop through the files in the directory
                while (i < fileEntries.Length)
                {
                    string fileName = fileEntries[i++];
                    if (szExcludePattern.Length == 0 || fileName.IndexOf(szExcludePattern) < 0)
                        System.IO.File.Delete(fileName);
                }
            }


            /// <summary>
            /// Formats the CRC32 as eight uppercase hex digits, for example 0x1A2B becomes
            /// "00001A2B". A missing file sets szCheckSum to "" and returns false.
            /// </summary>
            static public bool GetCRC(string szFullname, ref string szCheckSum)
            {
                if (!System.IO.File.Exists(szFullname))
                {
                    szCheckSum = "";
                    return false;
                }
                szCheckSum = string.Format("{0:X8}", FileCrc32.GetFileCrc32(szFullname));
                return true;
            }
            /// <summary>
            /// Reads the expected CRC from the file name: the last "_"-separated piece of the name
            /// without its extension is parsed as hex, so "app_00001a2b.cab" gives 0x1A2B. Any
            /// parse failure gives 0.
            /// </summary>
            static public long GetCrc32Signature(string filename)
            {
                long crc32Value = 0;
                try
                {
                    string[] sVal = System.IO.Path.GetFileNameWithoutExtension(filename.ToLower()).Split("_".ToCharArray());
                    string rCrc32Val = sVal[sVal.Length - 1];
                    crc32Value = Convert.ToInt64(rCrc32Val, 16);
                }
                catch
                {
                }
                return crc32Value;
            }
            /// <summary>
            /// Check file CRC
            /// </summary>
            static public bool CheckCRC(string szFullname)
            {
                if (!System.IO.File.Exists(szFullname))
                    return false;
                // The computed CRC is compared with the one in the name. A name with no hex tail
                // gives 0 and so matches only a file whose CRC is 0.
                long nCheckCrc = FileCrc32.GetFileCrc32(szFullname);
                long nOrgCrc = GetCrc32Signature(szFullname);
                return nCheckCrc == nOrgCrc;
            }

            /// <summary>
            /// Passes only when the upper-cased full path contains the file's own checksum text,
            /// e.g. "\X\APP_00001A2B.CAB". szCRC gets the computed value either way.
            /// </summary>
            public static bool CheckCRC(String szFullname, ref String szCRC)
            {
                if (!GetCRC(szFullname, ref szCRC))
                {
                    return false;
                }
                // This is a substring test anywhere in the upper-cased path, not only at the end
                // of the name.
                if (szFullname.ToUpper().IndexOf(szCRC) < 0)
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Check if the file exists then execute the file. Return value is different if failed.
            /// </summary>
            static public System.Diagnostics.Process CheckAndExecute(string szFullname, string szArgument)
            {
                // A missing file returns null instead of letting Process.Start throw.
                if (!System.IO.File.Exists(szFullname))
                    return null;
                return System.Diagnostics.Process.Start(szFullname, szArgument);
            }
            static public System.Diagnostics.Process CheckAndExecute(string szFullname)
            {
                return CheckAndExecute(szFullname, "");
            }

            /// <summary>
            /// 先拿掉唯讀屬性，再刪除
            /// </summary>
            static public void CheckAndRemove(string szFullname)
            {
                // Attributes are reset to Normal first so that a read-only file can be deleted.
                // The WinApi return values are ignored, so a missing file is not reported; only
                // exceptions reach the message box.
                try
                {
                    WinApi.SetFileAttributes(szFullname, (int)FileAttributes.Normal);
                    WinApi.DeleteFile(szFullname);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.ToString());
                }
            }


            /// <summary>
            /// Move file if it exists
            /// </summary>
            static public void CheckAndMove(string szSrcFullFileName, string szDescFullFileName)
            {
                // The target folder is created even when the source is missing. File.Move throws
                // when the destination exists, and that failure is swallowed here, so nothing
                // moves; SafeCopy relies on checking the result afterwards.
                Calleno.MMICommon.Tools.Disk.Dir.CheckAndCreate(System.IO.Path.GetDirectoryName(szDescFullFileName));
                if (System.IO.File.Exists(szSrcFullFileName))
                {
                    try { System.IO.File.Move(szSrcFullFileName, szDescFullFileName); }
                    catch (Exception) { }
                }
            }
            /// <summary>
            /// Move file if it exists
            /// </summary>
            static public string CheckAndMove(string szSrcFullFileName, string szDescFullFileName, DiskEnum.EFileOP moveAction)
            {
                // Returns the final destination path on success, and "" when the source is missing
                // or any step throws.
                Calleno.MMICommon.Tools.Disk.Dir.CheckAndCreate(System.IO.Path.GetDirectoryName(szDescFullFileName));
                string file_name = szDescFullFileName;

                if (System.IO.File.Exists(szSrcFullFileName))
                {
                    try
                    {
                        switch (moveAction)
                        {
                            case DiskEnum.EFileOP.OverWrite:
                                // An existing destination file is deleted first. A directory of
                                // that name still makes Move throw, which gives "".
                                if (System.IO.File.Exists(file_name))
                                {
                                    System.IO.File.Delete(file_name);
                                }
                                System.IO.File.Move(szSrcFullFileName, file_name);
                                break;
                            case DiskEnum.EFileOP.NonOverWrite:
                                {
                                    string folder_path = System.IO.Path.GetDirectoryName(file_name);
                                    string file_path_base = System.IO.Path.GetFileNameWithoutExtension(file_name);
                                    string extension = System.IO.Path.GetExtension(file_name);
                                    int counter = 1;

                                    // Checks both files and directories and puts a counter before
                                    // the extension: if "a.txt" is taken, it tries "a_1.txt", then
                                    // "a_2.txt", and so on.
                                    while (System.IO.File.Exists(file_name) || System.IO.Directory.Exists(file_name))
                                    {
                                        file_name = folder_path + "\\" + file_path_base + "_" + counter;
                                        if (extension.Length != 0)
                                            file_name += extension;
                                        counter++;
                                    }
                                    System.IO.File.Move(szSrcFullFileName, file_name);
                                }
                                break;
                        }

                        // A moveAction other than the two cases moves nothing but still returns
                        // the destination name.
                        return file_name;

                    }
                    catch (Exception) { return ""; }
                }
                else
                    return "";
            }

            static public void SetHidden(string szFullname)
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(szFullname);
                // The attributes are replaced by Hidden alone, dropping any others. The test
                // compares the whole set, so a file that is Hidden plus other flags is rewritten
                // too.
                if (fi.Attributes != System.IO.FileAttributes.Hidden)
                    fi.Attributes = System.IO.FileAttributes.Hidden;
            }
            /// <summary>
            /// Replaces szDstFile with szNewFile, keeping the old file as szDstFile plus "tmp" (for
            /// example "cfg.initmp") until the new one is in place. If the new file did not arrive,
            /// the old one is moved back.
            /// </summary>
            static public void SafeRename(string szNewFile, string szDstFile)
            {
                if (!System.IO.File.Exists(szNewFile)) return;

                string szTempFile = szDstFile + "tmp";

                Calleno.MMICommon.Tools.Disk.File.CheckAndRemove(szTempFile);
                Calleno.MMICommon.Tools.Disk.File.CheckAndMove(szDstFile, szTempFile);
                Calleno.MMICommon.Tools.Disk.File.CheckAndMove(szNewFile, szDstFile);
                if (System.IO.File.Exists(szDstFile))
                    Calleno.MMICommon.Tools.Disk.File.CheckAndRemove(szTempFile);
                else
                    Calleno.MMICommon.Tools.Disk.File.CheckAndMove(szTempFile, szDstFile);
            }

            /// <summary>
            /// 取File大小（Byte）
            /// </summary>
            static public UInt64 GetSize(string szSrc)
            {
                FileInfo fi = new FileInfo(szSrc);
                if (!fi.Exists)
                    return 0;
                return (UInt64)fi.Length;
            }
            static public System.Version GetVersion(string szFile)
            {
                if (!System.IO.File.Exists(szFile))
                    return new System.Version(0, 0, 0, 0);
                else
                {
                    System.Diagnostics.FileVersionInfo version = System.Diagnostics.FileVersionInfo.GetVersionInfo(szFile);
                    return new System.Version(version.FileMajorPart, version.FileMinorPart, version.FileBuildPart, version.FilePrivatePart);
                }
            }
            /// <summary>
            /// Copy File
            /// </summary>
            /// <param name="szSrcFile">Source file</param>
            /// <param name="szDstFile">Destination file</param>
            /// <param name="bRemoveSrc">If true, file[szSrcFile] will be deleted after copying.</param>
            /// <param name="bSafe">True to prevent system crash or power off during copying.</param>
            static public bool CopyFile(string szSrcFile, string szDstFile, bool bRemoveSrc, bool bSafe)
            {
                System.IO.FileInfo fiSrc = new FileInfo(szSrcFile);
                System.IO.FileInfo fiDst = new FileInfo(szDstFile);
                // The source and destination are compared as exact strings, so only the same
                // spelling counts as the same file.
                if (!System.IO.File.Exists(szSrcFile) || szSrcFile == szDstFile)
                    return false;
                // An existing destination is replaced by a safe swap or an overwriting copy. A new
                // destination gets its folder created and a plain copy.
                if (System.IO.File.Exists(szDstFile))
                {
                    if (bSafe)
                    {
                        if (!SafeCopy(fiSrc.FullName, fiDst.FullName))
                            return false;
                    }
                    else if (!SystemCopy(fiSrc.FullName, fiDst.FullName, true))
                        return false;
                }
                else
                {
					Calleno.MMICommon.Tools.Disk.Dir.CheckAndCreate(Path(szDstFile));
                    if (!SystemCopy(fiSrc.FullName, fiDst.FullName))
                        return false;
                }
                // The source is removed only once the copy has reported success.
                if (bRemoveSrc)
                    CheckAndRemove(fiSrc.FullName);
                return true;
            }

            /// <summary>
            /// 讀檔的第一行
            /// </summary>
            static public string GetFileContent(string szFullpathFileName)
            {
                // Returns the first line, or "" if the file cannot be opened. ReadLine gives null
                // for an empty file.
                string szContent = "";
                StreamReader myStream = null;

                try
                {
                    myStream = new StreamReader(szFullpathFileName);
                    if (myStream != null)
                        szContent = myStream.ReadLine(); ;
                }
                catch
                {
                }
                if (myStream != null)
                    myStream.Close();

                return szContent;
            }

            /// <summary>
            /// Check whether File exists.
            /// </summary>
            static public bool Exist(string szFile)
            {
                // In TCP mode the check runs on the remote side through OcApiTCP instead of the
                // local file system.
                if (OpenCNC.OcApiTCP.IsTCPMode())
                {
                    return OpenCNC.OcApiTCP.TCPFileExists(szFile);
                }
                return System.IO.File.Exists(szFile);
            }
            /// <summary>
            /// 取檔案最後修改時間，如果檔案不存在，會取到目前的時間
            /// </summary>
            static public DateTime LastModifyTime(string szFileName)
            {
                // A missing file gives the current time, so it compares as the newest.
                FileInfo fi = new FileInfo(szFileName);
                if (!fi.Exists)
                    return DateTime.Now; //具world年代無條件新。
                else
                    return (DateTime)fi.LastWriteTime;
            }
            /// <summary>
            /// Native time conversions imported from Coredll.dll, and FileTimeToSystemTime is used
            /// by TimeTrnasfer.
            /// </summary>
            [DllImport("Coredll.dll", SetLastError = true)]
            static extern int FileTimeToLocalFileTime(ref OpenCNC.FILETIME FileTime, ref OpenCNC.FILETIME LocalFileTime);

            [DllImport("Coredll.dll", SetLastError = true)]
            static extern int FileTimeToSystemTime(ref OpenCNC.FILETIME FileTime, ref SYSTEMTIME SystemTime);

            /// <summary>
            /// Maps a TMyFileInfo into an ICallenoFileInfo: the name and description are copied,
            /// the size is built from the high and low parts, and the last-write time is converted
            /// through TimeTrnasfer.
            /// </summary>
            public static Calleno.MMICommon.OBControl.ICallenoFileInfo FileInfoTransfer(OpenCNC.TMyFileInfo fi)
            {
                Calleno.MMICommon.OBControl.ICallenoFileInfo ifi = new Calleno.MMICommon.OBControl.ICallenoFileInfo
                {
                    Name = fi.cFileName,
                    FileSize = ((int)fi.nFileSizeHigh * 34) + (int)fi.nFileSizeLow,
                    LastModifyDate = TimeTrnasfer(fi.ftLastWriteTime),
                    Comment = fi.FileDescription
                };
                return ifi;
            }


            public static DateTime TimeTrnasfer(OpenCNC.FILETIME filetime)
            {
                // Starts at the current time, which is kept when the native conversion fails. On
                // success only whole seconds are kept and the time is not converted to local time.
                DateTime time = DateTime.Now;
                SYSTEMTIME sys;
                sys = new SYSTEMTIME();
                if (FileTimeToSystemTime(ref filetime, ref sys) != 0)
                    time = new DateTime(sys.wYear, sys.wMonth, sys.wDay, sys.wHour, sys.wMinute, sys.wSecond);

                return time;
            }

            #region private Functions
            /// <summary>
            /// Same .bak/.bak2 swap as Disk.CopyFile, but it uses File.Copy with overwrite for the
            /// ".bak" step and reports failure as false.
            /// </summary>
            public static bool SafeCopy(string szSrcFile, string szDesFile)
            {
                bool bReturn = true;

                try
                {
                    //CE doesn't has File.Move(sourcefile, destfile, overwrite)
                    System.IO.File.Copy(szSrcFile, szDesFile + ".bak", true);
                    Calleno.MMICommon.Tools.Disk.File.CheckAndMove(szDesFile, szDesFile + ".bak2");
                    Calleno.MMICommon.Tools.Disk.File.CheckAndMove(szDesFile + ".bak", szDesFile);
                    // A ".bak" still present means the rename into place failed (CheckAndMove
                    // swallows the error). The old target is moved back from ".bak2" and false is
                    // returned.
                    if (System.IO.File.Exists(szDesFile + ".bak"))
                    {
                        Calleno.MMICommon.Tools.Disk.File.CheckAndMove(szDesFile + ".bak2", szDesFile);
                        bReturn = false;
                    }
                    Calleno.MMICommon.Tools.Disk.File.CheckAndRemove(szDesFile + ".bak2");
                }
                catch (Exception e)
                {
                    // Any exception is shown in a message box and reported as false.
                    MessageBox.Show(e.ToString());
                    bReturn = false;
                }
                return bReturn;
            }
            private static bool SystemCopy(string szSrcFile, string szDesFile)
            {
                return SystemCopy(szSrcFile, szDesFile, false);
            }
            private static bool SystemCopy(string szSrcFile, string szDesFile, bool bOverWrite)
            {
                try
                {
                    // Without overwrite, an existing destination makes File.Copy throw, so this
                    // returns false after showing the message.
                    System.IO.File.Copy(szSrcFile, szDesFile, bOverWrite);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.ToString());
                    return false;
                }
                return true;
            }
            #endregion
        }
        /// <summary>
        /// Directory Function
        /// </summary>
        public class Dir
        {
            /// <summary>
            /// In TCP mode the check goes through OcApiTCP. A local check that throws reports
            /// false.
            /// </summary>
            public static bool Exist(string szDir)
            {
                bool bRes = false;

                // Remote and local checks are exclusive: in TCP mode the local file system is not
                // consulted.
                if (OpenCNC.OcApiTCP.IsTCPMode())
                {
                    bRes = OpenCNC.OcApiTCP.TCPDirExists(szDir);
                }
                else
                {
                    try
                    {
                        bRes = System.IO.Directory.Exists(szDir);
                    }
                    catch
                    {

                    }
                }
                return bRes;
            }

            /// <summary>
            /// Check if the dir exists, if not, create the directory
            /// </summary>
            static public void CheckAndCreate(string szDir)
            {
                // CreateDirectory also creates any missing parent folders.
                if (!System.IO.Directory.Exists(szDir))
                    System.IO.Directory.CreateDirectory(szDir);
            }
            /// <summary>
            /// Deletes depth-first: files are stripped of protecting flags and deleted,
            /// subdirectories are removed recursively, and then the now-empty directory is deleted
            /// non-recursively. The returned value stays false, and exceptions propagate.
            /// </summary>
            public static bool DeleteDirectory(string target_dir)
            {
                bool bRet = false;

                string[] files = Directory.GetFiles(target_dir);
                string[] dirs = Directory.GetDirectories(target_dir);

                foreach (string file in files)
                {
                    FileInfo file_info = new FileInfo(file);
                    // Clearing ReadOnly, Hidden and System lets FileInfo.Delete remove protected
                    // files.
                    file_info.Attributes &= ~(FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System);
                    file_info.Delete();
                }


                foreach (string dir in dirs)
                {
                    DeleteDirectory(dir);
                }

                Directory.Delete(target_dir, false);
                return bRet;
            }

            /// <summary>
            /// Delete a directory
            /// </summary>
            static public void CheckAndRemove(string szDir)
            {
                if (System.IO.Directory.Exists(szDir))
                {
                    DeleteDirectory(szDir);
                }
            }
            /// <summary>
            /// Remove directory, then re-create the directory. Return true or false of whether the creation succeed.
            /// </summary>
            static public bool CheckAndReCreate(string szDir)
            {
                Calleno.MMICommon.Tools.Disk.Dir.CheckAndRemove(szDir);
                // Free space is measured after the removal, on the root device of szDir. The space
                // needed is 2048 bytes per backslash-separated part: "\Storage\A\B" splits into 4
                // parts, so 8192 bytes.
                UInt64 nFreeSize = Calleno.MMICommon.Tools.Disk.GetFreeSpace(szDir);
                string[] szSubDir = szDir.Split('\\');
                UInt64 nNeedSize = (UInt64)(szSubDir.Length) * 2048;
                if (nFreeSize < nNeedSize)
                    return false;
                System.IO.Directory.CreateDirectory(szDir);
                return true;
            }
            static public string CheckAndMove(string szSrcDirName, string szDescDirName, DiskEnum.EDirectoryOP moveAction)
            {
                // Returns the final directory name, or "" when the source is missing or the move
                // throws.
                string dir_name = szDescDirName;

                if (System.IO.Directory.Exists(szSrcDirName))
                {
                    try
                    {
                        switch (moveAction)
                        {
                            case DiskEnum.EDirectoryOP.OverWrite:
                                if (System.IO.Directory.Exists(dir_name))
                                {
                                    // An existing target is deleted recursively before the move.
                                    System.IO.Directory.Delete(dir_name, true);
                                }
                                System.IO.Directory.Move(szSrcDirName, dir_name);
                                break;
                            case DiskEnum.EDirectoryOP.NonOverWrite:
                                {
                                    int counter = 1;

                                    // The counter is added to the whole name ("Logs" becomes
                                    // "Logs_1", then "Logs_2"), skipping names taken by files as
                                    // well as directories.
                                    while (System.IO.Directory.Exists(dir_name) || System.IO.File.Exists(dir_name))
                                    {
                                        dir_name = szDescDirName + "_" + counter;
                                        counter++;
                                    }
                                    System.IO.Directory.Move(szSrcDirName, dir_name);
                                }
                                break;
                        }

                        return dir_name;

                    }
                    catch (Exception) { return ""; }
                }
                else
                    return "";
            }
            /// <summary>
            /// 取得某個目錄的Byte Size，包含子資料夾的內容。
            /// </summary>
            /// <param name="szSrc">來源目錄</param>
            /// <returns>BYTE</returns>
            static public UInt64 GetSize(string szSrc)
            {
                return GetSize(new System.IO.DirectoryInfo(szSrc));
            }
            /// <summary>
            /// Adds file lengths at this level plus the recursive size of each subdirectory. A
            /// missing directory gives 0.
            /// </summary>
            static public UInt64 GetSize(DirectoryInfo diSrc)
            {
                UInt64 nSize = 0;
                if (!diSrc.Exists) return nSize;

                System.IO.FileInfo[] arrFiles = diSrc.GetFiles();
                for (int i = 0; i < arrFiles.Length; i++)
                    nSize += (UInt64)arrFiles[i].Length;

                System.IO.DirectoryInfo[] subdirs = diSrc.GetDirectories();
                for (int i = 0; i < subdirs.Length; i++)
                    nSize += GetSize(subdirs[i]);
                return nSize;
            }

            /// <summary>
            /// 複製一個目錄
            /// </summary>
            /// <param name="szSrcDir">來源檔</param>
            /// <param name="szDesDir">目的檔</param>
            /// <param name="isCopySubDir">是否複製子目錄</param>
            static public void Copy(string szSrcDir, string szDesDir, bool isCopySubDir)
            {
                System.IO.DirectoryInfo dir = new DirectoryInfo(szSrcDir);
                // The subdirectory list is read here, before the existence check, and reused for
                // the recursive copy below.
                System.IO.DirectoryInfo[] dirs = dir.GetDirectories();
                // If the source directory does not exist, show a message.
                if (!dir.Exists)
                {
                    MessageBox.Show("Source directory does not exist or could not be found: " + szSrcDir);

                }

                // If the destination directory does not exist, create it.
                if (!System.IO.Directory.Exists(szDesDir))
                {
                    System.IO.Directory.CreateDirectory(szDesDir);
                }


                // Get the file contents of the directory to copy.
                System.IO.FileInfo[] files = dir.GetFiles();

                // CopyTo with overwrite true replaces files that already exist at the destination.
                foreach (System.IO.FileInfo file in files)
                {
                    // Create the path to the new copy of the file.
                    string temppath = System.IO.Path.Combine(szDesDir, file.Name);

                    // Copy the file.
                    file.CopyTo(temppath, true);
                }

                // If isCopySubDir of the subdirectory is equal to true, copy the subdirectories.
                if (isCopySubDir)
                {
                    // Each subdirectory is copied into a folder of the same name under szDesDir,
                    // recursing with the same flag.
                    foreach (System.IO.DirectoryInfo subdir in dirs)
                    {
                        // Create the subdirectory.
                        string temppath = System.IO.Path.Combine(szDesDir, subdir.Name);

                        // Copy the subdirectories.
                        Copy(subdir.FullName, temppath, isCopySubDir);
                    }
                }
            }
        }
    }
}
