/*
 * Wraps SharpZipLib for the backup tools: it writes a zip from a list of files, extracts all files
 * flat into a folder, extracts one entry or every entry under a directory name, and reads the
 * archive comment straight from the file tail. Compress and Uncompress report failure only by
 * showing a message box, while the single-entry and directory methods return an EStatus. The
 * lookup helpers compare entry names after turning '/' into '\', so callers pass backslash paths.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Calleno.OpenCNC;

namespace Calleno.MMICommon.Tools
{
    /// <summary>
    /// This is a function class for used to comdress/uncompress zip file.
    /// 這個類別用來製作/打開壓縮檔.
    /// </summary>
    public class ZipFunc
    {
        /// This static method used to zip a file(s).
        /// This method can accept a file and comment of the zip file.
        /// 這個類別用來壓縮一個檔案.
        ///
        /// 參數列:
        ///  0. string[] szFiles:
        ///             要被壓進檔案的檔名. (可以是一或多個以上, ex : 測試.ccc)
        ///
        ///  1. string [] szDisplayFiles:
        ///             要在Zip file裡面顯示的檔名. (可以是一或多個以上, ex : 測試.ccc)
        ///             說明 ==> 要壓縮的檔與要顯示的檔名不需要在同一個目錄下
        ///                     例如: C:\windows\smex\測試.ccc
        ///                           可顯示成 : 測試.ccc
        ///
        ///  2. string szZipFileName:
        ///             被壓縮的檔名, 需要壓縮檔名的路徑.
        ///             例如 : c:\lastest\測試.zip
        ///
        ///  3. int nLevel:
        ///             壓縮檔的壓縮等級 ( 0 -> 9 ), 0 表示存放, 9 表示壓縮比最好
        ///
        ///
        ///  4. string szComment:
        ///             檔案的註解 (即檔案的描述). 可以不要 comment.
        ///
        public static void Compress(string[] szFiles, string[] szDisplayFiles,
                                    string szZipFileName, int nLevel, string szComment)
        {
            try
            {
                // File.Create overwrites an existing zip of the same name.
                using (ZipOutputStream zipout = new ZipOutputStream(File.Create(szZipFileName)))
                {
                    zipout.SetLevel(nLevel);
                    for (int i = 0; i < szFiles.Length; i++)
                    {
                        string szAddFilename = szFiles[i];
                        // szDisplayFiles must be at least as long as szFiles; entry i takes the
                        // name at the same index.
                        ZipEntry entry = new ZipEntry(szDisplayFiles[i]);
                        zipout.PutNextEntry(entry);
                        using (FileStream fs = new FileStream(szAddFilename, FileMode.Open,
                                                              FileAccess.Read, FileShare.Read))
                        {
                            byte[] buffer = new byte[4096];
                            int size = 0;
                            // Copies in 4096-byte chunks until Read returns 0.
                            while ((size = fs.Read(buffer, 0, buffer.Length)) > 0)
                                zipout.Write(buffer, 0, size);
                        }
                    }   // for (i)
                    // An empty comment leaves the archive without one; szComment must not be null.
                    if (szComment.Length != 0) zipout.SetComment(szComment);
                    zipout.Close();
                }   // using (zipout)
            }   // try{}
            catch (Exception ex)
            {
                // Any failure, including a missing source file, ends here; the caller gets no
                // result, and a partly written zip may remain.
                string szMsg = ResMap.Lookup("MMI::ZipFileFail") + "\n" + ex.Message;
                ShowMessageBox.Show(szMsg);
            }   // catch (Exception)
        }

        public static void Uncompress(string szZipFileName, string szTargetPath)
        {
            try
            {
                using (ZipInputStream zipInputStream = new ZipInputStream(File.OpenRead(szZipFileName)))
                {
                    DirectoryInfo di_TargetPath = new DirectoryInfo(szTargetPath);
                    if (!di_TargetPath.Exists) di_TargetPath.Create();

                    ZipEntry theEntry;
                    while ((theEntry = zipInputStream.GetNextEntry()) != null)
                    {
                        // Directory entries create nothing, but the files under them still land in
                        // the target folder.
                        if (theEntry.IsDirectory) continue;
                        int nBufferSize = 2048;
                        byte[] bRead = new byte[nBufferSize];

                        // Only the entry's file name and extension are kept, so files from
                        // different folders go straight into the target, and a later entry with
                        // the same name overwrites an earlier one.
                        using (FileStream zipFileStream = new FileStream(
                            di_TargetPath.FullName + @"\" + Disk.File.NameAndExt(theEntry.Name),
                            FileMode.Create))
                        {
                            while (true)
                            {
                                nBufferSize = zipInputStream.Read(bRead, 0, bRead.Length);
                                if (nBufferSize <= 0) break;
                                zipFileStream.Write(bRead, 0, nBufferSize);
                            }   // while(true)
                        }   // using (zipFileStream)
                    }   // while
                    zipInputStream.Close();
                }   // using (ZipInputStream)
            }
            catch (Exception ex)
            {
                string szMsg = ResMap.Lookup("MMI::ZipFileFail") + "\n" + ex.Message;
                ShowMessageBox.Show(szMsg);
            }
        }   // Uncompress

        public static EStatus UnzipOneDirectory(string szZipFile, string szSearchDir,
                                    string szDestDirPath)
        {
            // Empty zip or search names return NoName before the archive is opened.
            if (szZipFile.Length == 0 || szSearchDir.Length == 0) return EStatus.NoName;
            ZipFile zip = new ZipFile(File.OpenRead(szZipFile));

            List<int> nFileList = new List<int>();
            // nFileList gets the archive index of each found entry in step with zeFoundFile, so
            // index i in both lists refers to the same entry.
            List<ZipEntry> zeFoundFile = FindDirectoryFile(zip, szSearchDir, ref nFileList);

            if (zeFoundFile.Count == 0)
            {
                zip.Close();
                return EStatus.EOF;
            }

            for (int i = 0; i < zeFoundFile.Count; i++)
            {
                // Entries with a rooted path, a drive colon or a ".." part are skipped, so every
                // path built below starts inside szDestDirPath.
                if (!IsRelativeEntryName(zeFoundFile[i].Name)) continue;
                if (zeFoundFile[i].IsDirectory) continue;
                // The full entry name is kept, so the archive's folder layout is recreated under
                // szDestDirPath.
                string szDestFilePath = szDestDirPath + @"\" + zeFoundFile[i].Name;
                bool isOK = StreamToFile(zip.GetInputStream(nFileList[i]),
                                    zeFoundFile[i], szDestFilePath);
                // The first failed write stops the loop; files already written stay.
                if (!isOK)
                {
                    zip.Close();
                    return EStatus.WriteFail;
                }   // if (!Success)
            }   // for (i)
            zip.Close();
            return EStatus.Success;
        }

        public static EStatus UnzipOneFile(string szZipFile, string szSrcFile)
        {
            // With no destination, the entry is written to the path stored in the archive.
            return UnzipOneFile(szZipFile, szSrcFile, null);
        }

        public static EStatus UnzipOneFile(string szZipFile, string szSrcFile, string szDstFile)
        {
            if (szZipFile.Length == 0 || szSrcFile.Length == 0) return EStatus.NoName;
            int nIndexOfEntry = 0;
            ZipFile zip = new ZipFile(File.OpenRead(szZipFile));
            ZipEntry zeFoundFile = FindEntry(zip, szSrcFile, ref nIndexOfEntry);

            if (zeFoundFile == null)
            {
                zip.Close();
                return EStatus.EOF;
            }

            bool isOK = false;
            if (szDstFile == null)
            {
                isOK = StreamToFile(zip.GetInputStream(nIndexOfEntry), zeFoundFile, zeFoundFile.Name);
            }
            else
            {
                isOK = StreamToFile(zip.GetInputStream(nIndexOfEntry), zeFoundFile, szDstFile);
            }
            zip.Close();
            if (!isOK)
            {
                return EStatus.WriteFail;
            }
            return EStatus.Success;
        }

        public enum EStatus
        {
            /// <summary>
            /// None and SUCCESS share 0 with Success, and FAIL_WRITE_FILE shares 3 with WriteFail,
            /// so either name of a pair compares equal.
            /// </summary>
            Success = 0, NoName = 1, EOF = 2, WriteFail = 3,
            None = Success, SUCCESS = Success, FAIL_WRITE_FILE = WriteFail,
            OPEN_FAIL = 4, PARSE_FAIL = 5, FAIL_UNZIP = 6, FAIL_FILE_UNZIP = 7, FAIL_OPEN_FILE = 8
        };

        /// <summary>
        /// GetComment reads at most this many bytes from the end of the file.
        /// </summary>
        private const int MAXCOMMENT = 200;

        public static string GetComment(string szFullName)
        {
            string szComment = "";

            FileStream fsZipFile = new FileStream(szFullName, FileMode.Open);
            byte[] bFileTail = new byte[MAXCOMMENT];
            // For a file shorter than 200 bytes the read starts at 0 and takes the whole file.
            fsZipFile.Seek(Math.Max(0L, fsZipFile.Length - MAXCOMMENT), SeekOrigin.Begin);
            int nReadBytes = fsZipFile.Read(bFileTail, 0, MAXCOMMENT);
            fsZipFile.Close();

            if (nReadBytes > 0)
            {
                int nIndexOfCommentStart = -1;
                // The comment is taken to start after the last zero byte in the window. With an
                // empty comment the file's final byte is the zero high byte of the zip comment
                // length, so the count passed below is 0 and "" is returned. With no zero byte at
                // all the index stays -1 and every byte read is decoded.
                for (int i = nReadBytes - 1; i >= 0; i--)
                {
                    if (bFileTail[i] == 0)
                    {
                        nIndexOfCommentStart = i;
                        break;
                    }
                }

                UTF8Encoding utf8 = new UTF8Encoding();
                szComment = utf8.GetString(bFileTail, nIndexOfCommentStart + 1,
                    nReadBytes - 1 - nIndexOfCommentStart);
            }   // if (nReadBytes > 0)

            return szComment;
        }   // GetComment

        private static ZipEntry FindEntry(ZipFile zip, string szSrcFile,
                        ref int nIndexOfEntry)
        {
            for (int i = 0; i < zip.Count; i++)
            {
                ZipEntry zeEntry = zip[i];
                // Compares with backslashes, so a szSrcFile like "Dir\File.txt" matches a stored
                // "Dir/File.txt"; the first match wins.
                string szEntry = zeEntry.Name.Replace("/", @"\");
                if (Str.Equ(szEntry, szSrcFile))
                {
                    nIndexOfEntry = i;
                    return zeEntry;
                }
            }
            return null;
        }

        private static List<ZipEntry> FindDirectoryFile(ZipFile zip, string szSearchDir,
                        ref List<int> nIndexOfEntryList)
        {
            List<ZipEntry> zeEntryList = new List<ZipEntry>();
            string szEntry;

            for (int i = 0; i < zip.Count; i++)
            {
                ZipEntry zeEntry = zip[i];
                szEntry = zeEntry.Name.Replace("/", @"\");
                // A plain substring test: the search text may appear anywhere in the name, so
                // "Data" also matches "OldData\x.txt".
                if (szEntry.IndexOf(szSearchDir) >= 0)
                {
                    zeEntryList.Add(zeEntry);
                    nIndexOfEntryList.Add(i);
                }
            }

            return zeEntryList;
        }

        private static bool IsRelativeEntryName(string szEntryName)
        {
            string szName = szEntryName.Replace("/", @"\");
            // Rejects rooted names, names with a drive colon, and names with any ".." part;
            // "a\..\b" fails and "a\b.txt" passes.
            if (Path.IsPathRooted(szName) || szName.IndexOf(':') >= 0) return false;
            foreach (string szPart in szName.Split('\\'))
            {
                if (szPart == "..") return false;
            }
            return true;
        }

        private static bool StreamToFile(Stream stream, ZipEntry entry, string szDstFile)
        {
            // 64 KiB copy buffer.
            byte[] bBuffer = new byte[0x10000];
            try
            {
                // Creates the destination folder first; FileMode.Create then overwrites any
                // existing file.
                string szDstFolder = Disk.File.Path(szDstFile);
                Disk.Dir.CheckAndCreate(szDstFolder);

                int nReadSize;
                FileStream dstFile = new FileStream(szDstFile, FileMode.Create);
                while (true)
                {
                    nReadSize = stream.Read(bBuffer, 0, bBuffer.Length);
                    if (nReadSize <= 0) break;
                    dstFile.Write(bBuffer, 0, nReadSize);
                }
                FileInfo destFileInfo = new FileInfo(szDstFile);
                // Applies the file attributes stored in the entry to the written file.
                destFileInfo.Attributes = (FileAttributes)(entry.ExternalFileAttributes);
                dstFile.Close();
            }
            catch
            {
                // Any exception, from folder creation to setting attributes, returns false instead
                // of propagating.
                return false;
            }
            return true;
        }
    }
}
