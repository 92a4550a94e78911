/*
 * Extracts entries from a zip archive with SharpZipLib: either one named entry, or every file
 * directly inside a named folder. Each public routine opens the archive, finds entries by
 * comparing names with "/" turned into "\", streams each entry to disk through StreamToFile,
 * closes the archive and reports an EStatus. Folder extraction checks that every output path stays
 * under the destination before writing. GetComment reads the last bytes of a file and decodes the
 * text after the last zero byte as UTF-8.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ICSharpCode.SharpZipLib; 
using ICSharpCode.SharpZipLib.Zip;
using System.IO;

namespace Calleno.MMICommon.Tools
{
    /// <summary>
    /// 提供解壓縮一個或多個檔案的動作
    /// </summary>
    public class ZipFunc
    {
        /// <summary>
        /// 動作狀態
        /// </summary>
        public enum EStatus
        {
            Success = 0,        //成功
            NoName,             //沒有content
            EOF,                //NULL
            WriteFail,          //write到裝置失敗
        }
        /// <summary>
        /// Number of trailing bytes GetComment reads from the file.
        /// </summary>
        const int MAXCOMMENT = 200;

        /// <summary>
        /// 找尋 zip檔中目錄szSearchDir全部檔案(目錄下的檔案 不會尋找子目錄), 解壓縮到szDestDirPath目錄中
        /// </summary>
        /// <param name="szSearchDir">如已知所需檔案位置，可加入來加速查找速度</param>
        public static EStatus UnzipOneDirectory(string szZipFile, string szSearchDir, string szDestDirPath)
        {
            // Empty names give NoName; null names throw on Length.
            if (szZipFile.Length == 0 || szSearchDir.Length == 0)
                return EStatus.NoName;

            ZipFile zip = new ZipFile(File.OpenRead(szZipFile));
            List<int> nIndexOfEntryList = new List<int>();
            // Entries and their archive indexes are filled in step, so index i in both lists
            // refers to the same entry.
            List<ZipEntry> entryList = FindDirectoryFile(zip, szSearchDir, ref nIndexOfEntryList);

            if (entryList.Count == 0)
            {
                zip.Close();
                return EStatus.EOF;
            }

            for (int i = 0; i < entryList.Count; i++)
            {
                // Gets output file name
                string szOutputFile = szDestDirPath + "\\" + entryList[i].Name;
                // The entry name is joined to the destination folder. If it resolves outside that
                // folder, for example through "..\", extraction stops with WriteFail and files
                // already written are kept.
                if (!IsInsideFolder(szDestDirPath, szOutputFile))
                {
                    zip.Close();
                    return EStatus.WriteFail;
                }
                // The first write failure stops the remaining entries.
                bool bret = StreamToFile(zip.GetInputStream(nIndexOfEntryList[i]), entryList[i], szOutputFile);
                if (!bret)
                {
                    zip.Close();
                    return EStatus.WriteFail;
                }
            }

            zip.Close();
            return EStatus.Success;

        }

        /// <summary>
        /// 找尋 zip檔中szSrcFile 檔案, 解壓縮到entry名稱的檔案中
        /// </summary>
        public static EStatus UnzipOneFile(string szZipFile, string szSrcFile)
        {
            return UnzipOneFile(szZipFile, szSrcFile, null);
        }

        /// <summary>
        /// 找尋 zip檔中szSrcFile 檔案, 解壓縮到szDstFile 檔案中
        /// </summary>
        /// <param name="szSrcFile">如已知所需檔案位置，可加入來加速查找速度</param>
        public static EStatus UnzipOneFile(string szZipFile, string szSrcFile, string szDstFile)
        {
            if (szZipFile.Length == 0 || szSrcFile.Length == 0)
                return EStatus.NoName;

            ZipEntry entry;
            int nIndexOfEntry = 0;

            ZipFile zip = new ZipFile(File.OpenRead(szZipFile));
            entry = FindEntry(zip, szSrcFile, ref nIndexOfEntry);

            if (entry == null)
            {
                zip.Close();
                return EStatus.EOF;
            }
            bool bret = false;
            
            if (szDstFile == null)
                bret = StreamToFile(zip.GetInputStream(nIndexOfEntry), entry, entry.Name);
            else
                bret = StreamToFile(zip.GetInputStream(nIndexOfEntry), entry, szDstFile);
            if (!bret)
            {
                zip.Close();
                return EStatus.WriteFail;
            }
            zip.Close();
            return EStatus.Success;
        }

        /// <summary>
        /// Get Zip Comment 的功用在 Solid5的OpenInstaller中 表示檔案的CRC code
        /// </summary>
        public static string GetComment(string szFullName)
        {
            string szComment = "";
            FileStream fs = new FileStream(szFullName, FileMode.Open);
            //read the end of Content area
            byte[] buf = new byte[MAXCOMMENT];
            // Seeks to the last MAXCOMMENT bytes; a file shorter than that makes the seek throw.
            fs.Seek(fs.Length - MAXCOMMENT, SeekOrigin.Begin);
            int r = fs.Read(buf, 0, MAXCOMMENT);
            fs.Close();
            if (r == MAXCOMMENT)
            {
                const int MAXDATA = 199;
                int dIndex = -1;
                // Scans backward from the last byte for the last zero byte; the bytes after it are
                // the comment. For example, a zero at index 189 leaves bytes 190 to 199, so 10
                // bytes are decoded. With no zero, dIndex stays -1 and all 200 bytes are decoded.
                for (int i = MAXDATA; i >= 0; i--)
                {
                    if (buf[i] == 0)
                    {
                        dIndex = i;
                        break;
                    }
                }
                UTF8Encoding utf8 = new UTF8Encoding();
                szComment = utf8.GetString(buf, (dIndex + 1), (MAXDATA - dIndex));
            }
            fs.Close();
            return szComment;
        }

        #region private Functions
        private static bool IsInsideFolder(string szFolder, string szPath)
        {
            try
            {
                // The trailing separator makes the prefix test match whole folder names, so a base
                // of "out" does not accept "output\x". Any path error counts as outside.
                string szBase = Path.GetFullPath(szFolder + "\\");
                string szFull = Path.GetFullPath(szPath);
                return szFull.StartsWith(szBase, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }
        private static ZipEntry FindEntry(ZipFile zip, string szSrcFile, ref int nIndexOfEntry)
        {
            //  Loop through objects to output information.
            for (int nLoop = 0; nLoop < zip.Count; nLoop++)
            {
                ZipEntry zipEntry = zip[nLoop];

                //將entry名稱換成用Windows路徑的格式做尋找
                string szDstFile = zipEntry.Name.Replace("/", "\\");
                // The first entry whose name matches through Str.Equ wins, and its index is
                // returned through nIndexOfEntry.
                if (Str.Equ(szDstFile, szSrcFile))
                {
                    nIndexOfEntry = nLoop;
                    return zipEntry;
                }
            }
            return null;
        }
        private static List<ZipEntry> FindDirectoryFile(ZipFile zip, string szSearchDir, ref List<int> nIndexOfEntryList)
        {
            List<ZipEntry> entryList = new List<ZipEntry>();
            //  Loop through objects to output information.
            for (int nLoop = 0; nLoop < zip.Count; nLoop++)
            {
                ZipEntry zipEntry = zip[nLoop];

                //將entry名稱換成用Windows路徑的格式做尋找
                string szDstFile = zipEntry.Name.Replace("/", "\\");
                // IndexOf finds szSearchDir anywhere in the name, not only at the start. The rest
                // after the match, trimmed of leading backslashes, must hold no further backslash,
                // so only direct children pass: with "cfg", "a\cfg\x.ini" is taken and
                // "a\cfg\sub\y.ini" is not.
                int nPos = szDstFile.IndexOf(szSearchDir);
                if (nPos >= 0 && zipEntry.IsFile
                    && szDstFile.Substring(nPos + szSearchDir.Length).TrimStart('\\').IndexOf('\\') < 0)
                {
                    entryList.Add(zipEntry);
                    nIndexOfEntryList.Add(nLoop);
                }
            }
            return entryList;
        }
        private static bool StreamToFile(Stream stream, ZipEntry entry, string szDstFile)
        {
            // Copies in 64 KB blocks until Read returns 0.
            byte[] data = new byte[65536];
            try
            {
                int size;
                string szDstPath = Disk.File.Path(szDstFile);
                // The parent folder is created first, since FileMode.Create makes the file but not
                // its directory.
                Disk.Dir.CheckAndCreate(szDstPath);
                FileStream streamWriter = new FileStream(szDstFile, FileMode.Create);

                while (true)
                {
                    size = stream.Read(data, 0, data.Length);
                    // Writes content to file
                    if (size > 0)
                        streamWriter.Write(data, 0, size);
                    else
                        break;
                }
                FileInfo fi = new FileInfo(szDstFile);
                // The entry's external attributes are applied unchanged, before the write stream
                // is closed. Any exception in this block gives false.
                fi.Attributes = (FileAttributes)entry.ExternalFileAttributes;
                streamWriter.Close();
            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
