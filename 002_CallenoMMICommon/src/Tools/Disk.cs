/*
 * Static file-system helpers: Disk.File handles single files, Disk.Dir handles directory trees,
 * and Disk itself covers free space, device roots, sizes and progress-reporting copies. SafeCopy,
 * SafeRename and CopyFile with bSafe share one order of steps. They write the new content to a
 * side file, move the current destination aside, move the new file into place, then delete the
 * set-aside copy. Many helpers report problems as false, 0 or "" instead of exceptions. The Exist
 * checks go through OcApiTCP when it reports TCP mode.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using Paths = Calleno.MMICommon.Paths;
using System.Runtime.InteropServices;

namespace Calleno.MMICommon.Tools
{
    public class Disk
    {
        public class File
        {
            public static String NameAndExt(String szFullname)
            {
                return System.IO.Path.GetFileName(szFullname);
            }

            public static String Path(String szFullname)
            {
                return System.IO.Path.GetDirectoryName(szFullname);
            }

            /// <summary>
            /// Drops the directory and only the last extension: "\A\b.c.xml" gives "b.c".
            /// </summary>
            public static String Name(String szFullname)
            {
                return System.IO.Path.GetFileNameWithoutExtension(szFullname);
            }

            public static String Ext(String szFullname)
            {
                return System.IO.Path.GetExtension(szFullname);
            }

            /// <summary>
            /// GetExtension keeps the leading dot, so szExt must include it, as in ".xml". The
            /// comparison rules come from Str.Equ.
            /// </summary>
            public static bool ExtEqu(String szFullname, String szExt)
            {
                return Str.Equ(System.IO.Path.GetExtension(szFullname), szExt);
            }

            public static bool ExtNotEqu(String szFullname, String szExt)
            {
                return Str.NotEqu(System.IO.Path.GetExtension(szFullname), szExt);
            }

            /// <summary>
            /// Space and both slashes are rejected too, so only a bare name passes: "a.txt" passes,
            /// while "a b.txt" and "C:\a.txt" fail.
            /// </summary>
            public static bool IsValidFilename(String ProgFilename)
            {
                String[] szFileNameChrList = { "\"", "<", ">", "|", ":", "*", "?", "\\", "/", " " };
                for (int i = 0; i < szFileNameChrList.Length; i++)
                {
                    if (ProgFilename.IndexOf(szFileNameChrList[i]) != -1)
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// FilenameFilters is a ';'-separated list such as "*.nc;*.txt". "*.*" anywhere accepts
            /// every name; otherwise each filter's extension (".nc", ".txt") is compared with the
            /// file's.
            /// </summary>
            public static bool IsValidExtension(String ProgFilename, String FilenameFilters)
            {
                if (FilenameFilters.IndexOf("*.*") >= 0)
                {
                    return true;
                }

                foreach (String szFilter in FilenameFilters.Split(";".ToCharArray()))
                {
                    String szExt = File.Ext(szFilter);
                    if (File.ExtEqu(ProgFilename, szExt))
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Scans at most the first five lines and returns true as soon as one contains "$1". A
            /// shorter file ends the scan at end of stream and returns false.
            /// </summary>
            public static bool IsMultiCoordFile(String szFileName)
            {
                StreamReader reader = new StreamReader(szFileName);

                if (reader == null)
                {
                    return false;
                }

                for (int i = 0; i < 5; ++i)//from 0 -5 lines
                {
                    if (reader.EndOfStream)
                    {
                        reader.Close();
                        return false;
                    }

                    if (reader.ReadLine().IndexOf(@"$1") >= 0)
                    {
                        reader.Close();
                        return true;
                    }
                }

                reader.Close();

                return false;
            }

            /// <summary>
            /// True only if the directory exists and at least one file matches. Testing Exists on
            /// each listed file covers entries removed after the listing was taken.
            /// </summary>
            public static bool CheckPattern(string szDir, string szSearchPattern)
            {
                if (!Directory.Exists(szDir))
                {
                    return false;
                }

                string[] strFiles = Directory.GetFiles(szDir, szSearchPattern);

                int index = 0;

                while (index < strFiles.Length)
                {
                    String szFile = strFiles[index++];

                    if (System.IO.File.Exists(szFile))
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// There is no directory check here, so a missing directory makes Directory.GetFiles
            /// throw. File.Delete errors also propagate.
            /// </summary>
            public static void DeletePattern(string szDir, string szSearchPattern)
            {
                string[] strFiles = Directory.GetFiles(szDir, szSearchPattern);

                int index = 0;

                while (index < strFiles.Length)
                {
                    String szFile = strFiles[index++];
                    System.IO.File.Delete(szFile);
                }
            }

            /// <summary>
            /// The CRC32 is formatted as eight uppercase, zero-padded hex digits, so 0x1A2B becomes
            /// "00001A2B". A missing file yields "" and false.
            /// </summary>
            public static bool GetCRC(String szFullname, ref String szCheckSum)
            {
                if (System.IO.File.Exists(szFullname) == false)
                {
                    szCheckSum = "";
                    return false;
                }

                szCheckSum = String.Format("{0:X8}", SYMERIX.OpenInstaller.FileCrc32.GetFileCrc32(szFullname));
                return true;
            }

            public static bool CheckCRC(String szFullname)
            {
                String szCheckSum = "";
                return CheckCRC(szFullname, ref szCheckSum);
            }

            /// <summary>
            /// Passes only when the file's own path, uppercased, contains its computed CRC, so the
            /// checksum must be embedded in the name, as in "\Upd\PKG_00001A2B.BIN". szCRC returns
            /// the computed value even on a mismatch.
            /// </summary>
            public static bool CheckCRC(String szFullname, ref String szCRC)
            {
                if (!GetCRC(szFullname, ref szCRC))
                {
                    return false;
                }
                // Uppercasing the path matches the uppercase hex from GetCRC, so lowercase hex in
                // the name also passes.
                if (szFullname.ToUpper().IndexOf(szCRC) < 0)
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Returns null without starting anything when the file is missing; otherwise returns
            /// the Process from Process.Start.
            /// </summary>
            public static System.Diagnostics.Process CheckAndExecute(string szFullname, string szArgument)
            {
                if (!System.IO.File.Exists(szFullname))
                {
                    return null;
                }

                return System.Diagnostics.Process.Start(szFullname, szArgument);
            }

            /// <summary>
            /// Exceptions are shown in a message box and not rethrown, so callers get no outcome
            /// from this call.
            /// </summary>
            public static void CheckAndRemove(string szFullname)
            {
                try
                {
                    WinApi.DeleteFile(szFullname);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }

            /// <summary>
            /// The destination folder is created even when the source is missing. Any move error,
            /// such as File.Move refusing an existing destination, is swallowed.
            /// </summary>
            public static void CheckAndMove(string szSrcFullFileName, string szDescFullFileName)
            {
                Dir.CheckAndCreate(System.IO.Path.GetDirectoryName(szDescFullFileName));
                if (System.IO.File.Exists(szSrcFullFileName))
                {
                    try
                    {
                        System.IO.File.Move(szSrcFullFileName, szDescFullFileName);
                    }
                    catch { }
                }
            }

            /// <summary>
            /// Returns the path actually used, or "" when the source is missing or any step throws.
            /// </summary>
            public static String CheckAndMove(string szSrcFullFileName, string szDescFullFileName, DiskEnum.EFileOP moveAction)
            {
                Dir.CheckAndCreate(System.IO.Path.GetDirectoryName(szDescFullFileName));

                String szMoveResFileName = szDescFullFileName;

                if (System.IO.File.Exists(szSrcFullFileName))
                {
                    try
                    {
                        switch (moveAction)
                        {
                            // OverWrite deletes an existing destination file first, because
                            // File.Move fails when the target exists.
                            case DiskEnum.EFileOP.OverWrite:
                                if (System.IO.File.Exists(szMoveResFileName))
                                {
                                    System.IO.File.Delete(szMoveResFileName);
                                }
                                System.IO.File.Move(szSrcFullFileName, szMoveResFileName);
                                break;
                            case DiskEnum.EFileOP.NonOverWrite:
                                {
                                    String szFileDir, szFilename, szFileExt;

                                    szFileDir = System.IO.Path.GetDirectoryName(szMoveResFileName);
                                    szFilename = System.IO.Path.GetFileNameWithoutExtension(szMoveResFileName);
                                    szFileExt = System.IO.Path.GetExtension(szMoveResFileName);

                                    // NonOverWrite appends _1, _2 and so on to the original stem
                                    // before the extension, until neither a file nor a folder has
                                    // that name. If "\D\log.txt" and "\D\log_1.txt" exist, the
                                    // file goes to "\D\log_2.txt".
                                    int index = 1;
                                    while (System.IO.File.Exists(szMoveResFileName) || System.IO.Directory.Exists(szMoveResFileName))
                                    {
                                        szMoveResFileName = szFileDir + @"\" + szFilename + "_" + index.ToString();
                                        if (szFileExt.Length != 0)
                                        {
                                            szMoveResFileName += szFileExt;
                                        }
                                        index++;
                                    }
                                    System.IO.File.Move(szSrcFullFileName, szMoveResFileName);
                                    break; ;
                                }
                        }
                        return szMoveResFileName;
                    }
                    catch { return ""; }
                }
                else
                {
                    return "";
                }
            }

            /// <summary>
            /// Any attribute set other than exactly Hidden is replaced by Hidden alone, which also
            /// clears ReadOnly, Archive and the rest.
            /// </summary>
            public static void SetHidden(String szFullname)
            {
                FileInfo fileInfo = new FileInfo(szFullname);
                if (fileInfo.Attributes != FileAttributes.Hidden)
                {
                    fileInfo.Attributes = FileAttributes.Hidden;
                }
            }

            /// <summary>
            /// The new content lands in ".bak" first, so the current destination moves to ".bak2"
            /// only after a full copy exists. Only File.Copy can make this return false, because
            /// CheckAndMove and CheckAndRemove handle their own errors.
            /// </summary>
            public static bool SafeCopy(string szSrcFile, string szDesFile)
            {
                bool bRes = true;
                try
                {
                    System.IO.File.Copy(szSrcFile, szDesFile + ".bak", true);
                    File.CheckAndMove(szDesFile, szDesFile + ".bak2");
                    File.CheckAndMove(szDesFile + ".bak", szDesFile);
                    File.CheckAndRemove(szDesFile + ".bak2");
                }
                catch
                {
                    bRes = false;
                }
                return bRes;
            }

            /// <summary>
            /// Nothing changes when szNewFile is missing. The set-aside name appends "tmp" with no
            /// dot, so "a.cfg" becomes "a.cfgtmp". Any leftover file of that name is removed first
            /// so the move aside can succeed.
            /// </summary>
            public static void SafeRename(string szNewFile, string szDstFile)
            {
                if (!System.IO.File.Exists(szNewFile))
                {
                    return;
                }

                String szTmpFile = szDstFile + "tmp";
                File.CheckAndRemove(szTmpFile);

                File.CheckAndMove(szDstFile, szTmpFile);
                File.CheckAndMove(szNewFile, szDstFile);
                File.CheckAndRemove(szTmpFile);
            }

            #region Helper

            /// <summary>
            /// Returns 0 for a missing file, so 0 means either empty or absent.
            /// </summary>
            public static ulong GetSize(String szSrc)
            {
                FileInfo fileInfo = new FileInfo(szSrc);
                if (!fileInfo.Exists)
                {
                    return 0;
                }

                return (ulong)fileInfo.Length;
            }

            public static Version GetVersion(String szFile)
            {
                if (!System.IO.File.Exists(szFile))
                {
                    return new Version(0, 0, 0, 0); //0.0.0.0 for no file
                }
                System.Diagnostics.FileVersionInfo fileVersioninfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(szFile);
                return new Version(fileVersioninfo.FileMajorPart, fileVersioninfo.FileMinorPart, fileVersioninfo.FileBuildPart, fileVersioninfo.FilePrivatePart);
            }

            /// <summary>
            /// Returns false when the source is missing or the two path strings are identical. The
            /// comparison is ordinal, so "a.txt" against "A.TXT" is not caught. Exceptions from
            /// File.Copy propagate, and the source is removed only after the copy steps complete.
            /// </summary>
            public static bool CopyFile(string szSrcFile, string szDstFile, bool bRemoveSrc, bool bSafe)
            {
                FileInfo fiSrc = new FileInfo(szSrcFile);
                FileInfo fiDst = new FileInfo(szDstFile);
                if ((!System.IO.File.Exists(szSrcFile)) || (szSrcFile == szDstFile))
                {
                    return false;
                }

                // An existing destination is replaced through SafeCopy when bSafe is set, and
                // overwritten in place otherwise. A new destination gets its folder created first.
                if (System.IO.File.Exists(szDstFile))
                {
                    if (bSafe)
                    {
                        if (SafeCopy(fiSrc.FullName, fiDst.FullName) == false)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        System.IO.File.Copy(fiSrc.FullName, fiDst.FullName, true);
                    }
                }
                else
                {
                    Dir.CheckAndCreate(Disk.File.Path(szDstFile));
                    System.IO.File.Copy(fiSrc.FullName, fiDst.FullName);
                }

                if (bRemoveSrc)
                {
                    CheckAndRemove(fiSrc.FullName);
                }

                return true;
            }

            /// <summary>
            /// Returns only the first line. It gives "" if the file cannot be opened, and null for
            /// an empty file because ReadLine returns null at end of stream.
            /// </summary>
            public static String GetFileContent(String szFullpathFileName)
            {
                String szSysVersion = "";
                StreamReader reader = null;
                try
                {
                    reader = new System.IO.StreamReader(szFullpathFileName);

                    if (reader != null)
                    {
                        szSysVersion = reader.ReadLine();
                    }
                }
                catch
                { }

                if (reader != null)
                {
                    reader.Close();
                }

                return szSysVersion;
            }

            /// <summary>
            /// In TCP mode the check goes through OcApiTCP instead of the local file system.
            /// </summary>
            public static bool Exist(string szFile)
            {
                if (OpenCNC.OcApiTCP.IsTCPMode())
                {
                    return OpenCNC.OcApiTCP.TCPFileExists(szFile);
                }
                return System.IO.File.Exists(szFile);
            }
            /// <summary>
            /// A missing file reports the current time, so callers cannot tell it apart from a file
            /// written just now.
            /// </summary>
            public static DateTime LastModifyTime(string szFileName)
            {
                FileInfo fileInfo = new FileInfo(szFileName);
                if (!fileInfo.Exists)
                {
                    return DateTime.Now;
                }
                return fileInfo.LastWriteTime;
            }

            [DllImport("Coredll.dll", SetLastError = true)]
            static extern int FileTimeToLocalFileTime(ref OpenCNC.FILETIME FileTime, ref OpenCNC.FILETIME LocalFileTime);

            /// <summary>
            /// Native FILETIME-to-SYSTEMTIME conversion used by TimeTrnasfer; a nonzero return
            /// means success.
            /// </summary>
            [DllImport("Coredll.dll", SetLastError = true)]
            static extern int FileTimeToSystemTime(ref OpenCNC.FILETIME FileTime, ref SYSTEMTIME SystemTime);

            /// <summary>
            /// Copies the name, the size built from the high and low size words, the last-write
            /// time through TimeTrnasfer and the description into an ICallenoFileInfo.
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


            /// <summary>
            /// No local-time conversion is applied and milliseconds are dropped. If the native call
            /// fails, the current time is returned.
            /// </summary>
            public static DateTime TimeTrnasfer(OpenCNC.FILETIME filetime)
            {
                DateTime time = DateTime.Now;
                SYSTEMTIME sys;
                sys = new SYSTEMTIME();
                if (FileTimeToSystemTime(ref filetime, ref sys) != 0)
                {
                    time = new DateTime(sys.wYear, sys.wMonth, sys.wDay, sys.wHour, sys.wMinute, sys.wSecond);
                }

                return time;
            }
            #endregion
        }

        public class Dir
        {
            /// <summary>
            /// Directory.CreateDirectory also creates any missing parent folders.
            /// </summary>
            public static void CheckAndCreate(String szDir)
            {
                if (!Directory.Exists(szDir))
                {
                    Directory.CreateDirectory(szDir);
                }
            }

            /// <summary>
            /// Works depth-first. Files first have Hidden, ReadOnly and System cleared so Delete is
            /// not refused, and subfolders are emptied recursively. Only then is the now-empty
            /// folder removed non-recursively. A missing target_dir makes Directory.GetFiles throw.
            /// </summary>
            public static bool DeleteDirectory(String target_dir)
            {
                bool dirDeleteOk = false;
                String[] files = Directory.GetFiles(target_dir);
                String[] dirs = Directory.GetDirectories(target_dir);

                foreach (String file in files)
                {
                    System.IO.FileInfo fileInfo = new FileInfo(file);
                    fileInfo.Attributes &= ~(FileAttributes.Hidden | FileAttributes.ReadOnly | FileAttributes.System);
                    fileInfo.Delete();
                }

                foreach (String dir in dirs)
                {
                    DeleteDirectory(dir);
                }
                Directory.Delete(target_dir, false);  //actual deleting
                return dirDeleteOk;
            }

            public static void CheckAndRemove(String szDir)
            {
                if (Directory.Exists(szDir))
                {
                    DeleteDirectory(szDir);
                }
            }

            /// <summary>
            /// The folder is removed before the space check, so a false return leaves no folder at
            /// all. The required space is 2048 bytes per '\'-separated part: "\Storage\Data" splits
            /// into "", "Storage" and "Data", so it needs 3 x 2048 = 6144 bytes free.
            /// </summary>
            public static bool CheckAndReCreate(string szDir)
            {
                CheckAndRemove(szDir);

                ulong iDiskSize = Disk.GetFreeSpace(szDir);

                String[] szDirParts = szDir.Split('\\');

                ulong iRequireSize = (ulong)szDirParts.Length * 2048;

                if (iDiskSize < iRequireSize)
                {
                    return false;
                }

                Directory.CreateDirectory(szDir);
                return true;

            }

            /// <summary>
            /// Returns the folder name used, or "" when the source is missing or the move throws.
            /// The destination's parent folder is not created here.
            /// </summary>
            public static String CheckAndMove(string szSrcDirName, string szDescDirName, DiskEnum.EDirectoryOP moveAction)
            {
                String szMoveResDirName = szDescDirName;

                if (Directory.Exists(szSrcDirName))
                {
                    try
                    {
                        switch (moveAction)
                        {
                            // OverWrite deletes an existing destination tree recursively before
                            // moving.
                            case DiskEnum.EDirectoryOP.OverWrite:
                                if (Directory.Exists(szMoveResDirName))
                                {
                                    Directory.Delete(szMoveResDirName, true);
                                }
                                Directory.Move(szSrcDirName, szMoveResDirName);
                                break;
                            case DiskEnum.EDirectoryOP.NonOverWrite:
                                {
                                    // NonOverWrite appends to the whole name, so "\D\Backup"
                                    // becomes "\D\Backup_1", then "\D\Backup_2". Names already
                                    // taken by files are skipped too.
                                    int index = 1;
                                    while (Directory.Exists(szMoveResDirName) ||
                                        System.IO.File.Exists(szMoveResDirName))
                                    {
                                        szMoveResDirName = szDescDirName + "_" + index.ToString();
                                        index++;
                                    }
                                    Directory.Move(szSrcDirName, szMoveResDirName);
                                }
                                break;
                        }
                        return szMoveResDirName;
                    }
                    catch { return ""; }
                }
                else
                {
                    return "";
                }
            }

            public static ulong GetSize(String szSrc)
            {
                DirectoryInfo di = new DirectoryInfo(szSrc);
                return Dir.GetSize(di);
            }

            /// <summary>
            /// Recursive sum of all file lengths under diSrc; a missing folder counts as 0.
            /// </summary>
            public static ulong GetSize(DirectoryInfo diSrc)
            {
                ulong iSum = 0;

                if (!diSrc.Exists)
                {
                    return iSum;
                }

                FileInfo[] files = diSrc.GetFiles();

                for (int i = 0; i < files.Length; i++)
                {
                    iSum += (ulong)files[i].Length;
                }
                DirectoryInfo[] diSubs = diSrc.GetDirectories();

                for (int i = 0; i < diSubs.Length; i++)
                {
                    iSum += GetSize(diSubs[i]);
                }

                return iSum;
            }

            public static void Copy(string szSrcDir, string szDesDir, bool isCopySubDir)
            {
                // Get the subdirectories for the specified directory.
                DirectoryInfo dir = new DirectoryInfo(szSrcDir);
                DirectoryInfo[] dirs = dir.GetDirectories();

                if (!dir.Exists)
                {
                    MessageBox.Show("Source directory does not exist or could not be found: " + szSrcDir);
                }

                // If the destination directory doesn't exist, create it.
                if (!Directory.Exists(szDesDir))
                {
                    Directory.CreateDirectory(szDesDir);
                }

                // Get the files in the directory and copy them to the new location.
                FileInfo[] files = dir.GetFiles();
                // Existing files at the destination are overwritten.
                foreach (FileInfo file in files)
                {
                    string tempPath = System.IO.Path.Combine(szDesDir, file.Name);
                    file.CopyTo(tempPath, true);
                }

                // If copying subdirectories, copy them and their contents to new location.
                if (isCopySubDir)
                {
                    // Each subfolder is copied into a same-named folder under szDesDir. The
                    // recursion passes the same flag, so the whole tree is copied.
                    foreach (DirectoryInfo szSubDir in dirs)
                    {
                        string tempPath = System.IO.Path.Combine(szDesDir, szSubDir.Name);
                        Copy(szSubDir.FullName, tempPath, isCopySubDir);
                    }
                }
            }

            /// <summary>
            /// Exceptions from Directory.Exists are mapped to false. In TCP mode the TCP check is
            /// used instead.
            /// </summary>
            public static bool Exist(string szDir)
            {
                bool bRes = false;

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
        }

        /// <summary>
        /// Paths under \Network are passed whole; others are reduced to their device root, so
        /// "\Storage Card\NC\a" becomes "\Storage Card". Returns the total free bytes from
        /// GetDiskFreeSpaceEx, not the caller-available figure. Returns 0 for a null or empty path
        /// or a failed call.
        /// </summary>
        public static ulong GetFreeSpace(String szDir)
        {
            if ((szDir == null) || (szDir.Length == 0))
            {
                return 0;
            }

            bool bRes;
            ulong FreeBytesAvailable = 0, TotalNumberOfBytes = 0, TotalNumberOfFreeBytes = 0;
            String szDiskDir = "";
            if (szDir.StartsWith(@"\Network", StringComparison.OrdinalIgnoreCase))
            {
                szDiskDir = szDir;
            }
            else
            {
                szDiskDir = GetRootDisk(szDir);
            }
            bRes = WinApi.GetDiskFreeSpaceEx(szDiskDir, ref FreeBytesAvailable, ref TotalNumberOfBytes, ref TotalNumberOfFreeBytes);

            if (bRes)
            {
                return TotalNumberOfFreeBytes; ;
            }
            return 0;
        }

        public static String GetRootDisk(String szPath)
        {
            if ((szPath == null) || (szPath.Length == 0))
            {
                return "";
            }

            // All network paths share the single root "\Network", matched without regard to case.
            if (szPath.StartsWith(@"\Network", StringComparison.OrdinalIgnoreCase))
            {
                return @"\Network";
            }

            String szDirectoryFullName = "";
            String szSelectDevice = "";

            szDirectoryFullName = System.IO.Path.GetFullPath(szPath);
            szSelectDevice = GetCEDevice(szDirectoryFullName);
            return szSelectDevice;
        }

        /// <summary>
        /// Takes the first segment of the full path: "\Storage\Data\x" splits into "", "Storage",
        /// "Data" and "x", giving "\Storage". A root-only "\" or a GetFullPath failure gives "".
        /// </summary>
        private static String GetCEDevice(String szPath)
        {
            String szDirectoryFullName = "";

            try
            {
                szDirectoryFullName = System.IO.Path.GetFullPath(szPath);
            }
            catch { }

            if (szDirectoryFullName.StartsWith(@"\") == false)
            {
                return "";
            }

            String[] szPathParts = szDirectoryFullName.Split('\\');
            if (szPathParts[1].Length == 0)
            {
                return "";
            }

            return @"\" + szPathParts[1];
        }

        public static bool CheckSpace(String szDir, String szFile)
        {
            return CheckSpace(szDir, szFile, 1);
        }

        /// <summary>
        /// Needs free space of at least the file length times nTimes, and equality passes: a 10 MB
        /// file with nTimes 2 needs 20 MB. FileInfo.Length throws for a missing szFile.
        /// </summary>
        public static bool CheckSpace(String szDir, String szFile, int nTimes)
        {
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(szFile);


            if ((ulong)(fileInfo.Length * nTimes) > GetFreeSpace(szDir))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Appends to the caller's list without clearing it and skips files whose extension
        /// compares equal to ".HMF". It recurses into every subfolder; a missing szSrcDir adds
        /// nothing.
        /// </summary>
        public static void GetAllSubFiles(List<String> szFileList, String szSrcDir)
        {
            DirectoryInfo di = new DirectoryInfo(szSrcDir);
            if (!di.Exists)
            {
                return;
            }

            FileInfo[] fi = di.GetFiles();

            for (int i = 0; i < fi.Length; i++)
            {
                if (Str.NotEqu(fi[i].Extension, ".HMF"))
                {
                    szFileList.Add(szSrcDir + "\\" + fi[i].Name);
                }
            }
            DirectoryInfo[] diSubs = di.GetDirectories();

            for (int i = 0; i < diSubs.Length; i++)
            {
                GetAllSubFiles(szFileList, szSrcDir + "\\" + diSubs[i].Name);
            }
        }

        /// <summary>
        /// A path that is an existing folder is summed recursively. Anything else is sized as a
        /// file, which gives 0 when missing.
        /// </summary>
        public static ulong GetSize(String szSrc)
        {

            if (Directory.Exists(szSrc))
            {
                return Dir.GetSize(szSrc);
            }

            return Disk.File.GetSize(szSrc);
        }

        public static ulong GetSize(List<String> szSrcList)
        {
            ulong iSum = 0;
            for (int i = 0; i < szSrcList.Count; i++)
            {
                iSum += GetSize(szSrcList[i]);
            }
            return iSum;
        }

        /// <summary>
        /// Returns at once when the platform supports write-through; otherwise blocks the calling
        /// thread for a fixed 5000 ms.
        /// </summary>
        public static void WaitFileWriteBackDisk()
        {
            if (Platform.isSupportDiskWriteThrough)
            {
                return;
            }
            int WAIT_TIME = 5000;
            Thread.Sleep(WAIT_TIME);
        }

        /// <summary>
        /// A null callback passes a null progress routine, so CopyFileEx copies without progress
        /// reports. Failures throw IOException rather than returning false, so the method returns
        /// true whenever it returns. The source is removed only after a successful copy.
        /// </summary>
        public static bool CopyFile(string szSrc, string szDst, DiskEnum.CopyFileOptions options, CopyFileCallback callback, bool bRemoveSrc, bool bSafe)
        {
            FileInfo fiSrc = new FileInfo(szSrc);
            FileInfo fiDst = new FileInfo(szDst);

            CopyProgress.Routine pRoutine = null;
            if (callback != null)
            {
                pRoutine = new CopyProgress.Routine(new CopyProgress(fiSrc, fiDst, callback).CallbackHandler);
            }

            String szDstFilePath = Disk.File.Path(szDst);
            Dir.CheckAndCreate(szDstFilePath);

            if (bSafe)
            {
                // A stale ".bak" is removed first so CopyFileEx writes a fresh side copy. The
                // destination is then swapped in through ".bak2", as in SafeCopy.
                File.CheckAndRemove(fiDst.FullName + ".bak");

                // Start the copy process.
                bool pbCancel = false;
                bool bRes = WinApi.CopyFileEx(fiSrc.FullName, fiDst.FullName + ".bak",
                    pRoutine, IntPtr.Zero,
                    ref pbCancel,
                    (int)options);


                if (!bRes)
                {
                    // Win32 error 112 is reported as "Disk is Full"; other errors carry the system
                    // message and the error code.
                    if (Marshal.GetLastWin32Error() == 112)
                    {
                        throw new IOException("Disk is Full");
                    }
                    throw new IOException(new System.ComponentModel.Win32Exception().Message +
                        "Error Code :" + Marshal.GetLastWin32Error().ToString());
                }

                File.CheckAndMove(fiDst.FullName, fiDst.FullName + ".bak2");
                File.CheckAndMove(fiDst.FullName + ".bak", fiDst.FullName);
                File.CheckAndRemove(fiDst.FullName + ".bak2");
            }
            else
            {
                bool pbCancel = false;
                bool bRes = WinApi.CopyFileEx(fiSrc.FullName, fiDst.FullName, pRoutine, IntPtr.Zero, ref pbCancel, (int)options);
                if (!bRes)
                {
                    throw new IOException(new System.ComponentModel.Win32Exception().Message);
                }
            }

            if (bRemoveSrc)
            {
                File.CheckAndRemove(fiSrc.FullName);
            }
            return true;
        }
    }


}
