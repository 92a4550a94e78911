/*
 * A small progress window that creates and extracts zip archives with SharpZipLib. It shows itself
 * while working and hides before every return. Compress and Uncompress catch all exceptions and
 * return an empty string on success or a message otherwise. After each entry they update the
 * progress bar and percent label and call Update, so the window repaints inside the loop.
 * Uncompress reads the archive twice: once through GetTotalEntry to count entries for the
 * percentage, then to extract, filtering entries by folder name and refusing paths that resolve
 * outside the target. The static fetchZipDirList sums entry sizes per top-level folder.
 */
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using ICSharpCode.SharpZipLib.Checksums;
using ICSharpCode.SharpZipLib.Zip;

using System.IO;

namespace Calleno.MMICommon
{
    public class ZipBox : System.Windows.Forms.Form
    {
        public ZipBox()
        {
            InitializeComponent();
        }
        
        public void PutTitle(string strTitle)
        {
            this.Text = strTitle;
        }

        public void PutContext(string strContext)
        {
            this.m_Lab_ZipInfo.Text = strContext;
        }

        /// <summary> 
        /// 壓縮檔案 
        /// </summary> 
        /// <param name="files">欲壓縮的檔案列表</param> 
        /// <param name="zipFileName">目的Zip檔名(完整路徑)</param> 
        /// <param name="level">壓縮比 0(最低) - 9(最高)</param> 
        /// <param name="strComment">註解</param> 
        /// <returns>若為空字串表示壓縮檔成功，否則回傳原因</returns>
        public string Compress(string[] files, string[] displayfiles, string zipFileName, int level, string strComment)
        {
            // displayfiles supplies the entry name for the file at the same index and must be at
            // least as long as files; a shorter array throws inside the try and returns the
            // failure message.
            this.Show();
            this.m_Lab_Percent.Text = "0%";

            try
            {
                string[] filenames = files;            //定义一下压缩箱文件放置的路径
                // The folder checked is the text before the last backslash of zipFileName; a name
                // without any backslash makes Substring throw, which also returns the failure
                // message. This check runs before the archive is created, so nothing is written
                // when it fails.
                if (Tools.Disk.GetFreeSpace(zipFileName.Substring(0, zipFileName.LastIndexOf("\\"))) < 1000)
                {
                    this.Hide();
                    return "Warning: Leak memory.";
                }

                // FileMode.Create replaces an existing archive with the same name.
                using (System.IO.FileStream ZipStream = new System.IO.FileStream(zipFileName, System.IO.FileMode.Create))
                {
                    using (ZipOutputStream s = new ZipOutputStream(ZipStream))
                    {
                        s.SetLevel(level);                     // 壓縮比 0(不壓縮)-9(最大壓縮)

                        int j = 0;
                        for (int i = 0; i < filenames.Length; i++)
                        {
                            string file = filenames[i];
                            // j always equals i here, so entry i is named displayfiles[i] while
                            // its data comes from files[i].
                            ZipEntry entry = new ZipEntry(displayfiles[j]);
                            s.PutNextEntry(entry);

                            using (System.IO.FileStream readstr = new System.IO.FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                            {
                                long filestreamsize = 0;
                                // Seeking to the end and reading Position gives the file length
                                // before its data is copied.
                                readstr.Seek(0, System.IO.SeekOrigin.End);
                                filestreamsize = readstr.Position;
                                readstr.Seek(0, System.IO.SeekOrigin.Begin);
                                // Each file is checked against the free space before it is copied;
                                // when the check fails, the partly written archive is closed and
                                // remains on disk.
                                if (Tools.Disk.GetFreeSpace(zipFileName.Substring(0, zipFileName.LastIndexOf("\\"))) < Convert.ToUInt64(filestreamsize))
                                {
                                    s.Close();
                                    readstr.Close();
                                    this.Hide();
                                    return "Warning: Leak memory.";
                                }
                                // Copies in 4096-byte chunks; Read returns 0 at the end of the
                                // file, which ends the loop.
                                byte[] bytes = new byte[4096];
                                int nbytes = 0;
                                while ((nbytes = readstr.Read(bytes, 0, bytes.Length)) > 0)
                                {
                                    s.Write(bytes, 0, nbytes);
                                }
                                readstr.Close();
                            }
                            j++;
                            // The percentage is computed after each file with integer division:
                            // with 3 files the bar shows 33, 66 and 100. An empty files array
                            // never enters the loop, so this never divides by zero.
                            m_Zip_ProgressBar.Value = (j) * 100 / filenames.Length;
                            m_Lab_Percent.Text = m_Zip_ProgressBar.Value.ToString() + "%";
                            this.Update();
                        }

                        // The archive comment is set only for a non-empty string.
                        if (strComment.Length != 0)
                        {
                            s.SetComment(strComment);
                        }

                        // Finish writes the archive's central directory; the Close calls and the
                        // using blocks that follow then release the streams.
                        s.Finish();
                        s.Close();

                        ZipStream.Close();
                    }
                }
            }
            catch (Exception e)
            {
                this.Hide();
                string szResult = "Zip file fail.\n" + e.Message;
                return szResult;
            }
            this.Hide();
            return "";
        }

        /// <summary>
        /// Extracts into strTargetDir only the entries whose name contains one of the usedFolder
        /// strings; an empty array takes every entry. Returns an empty string on success, "Warning:
        /// Leak memory." when free space is short, and "Unzip file fail." for any exception.
        /// </summary>
        public string Uncompress(string zipFileName, string strTargetDir,string[] usedFolder)
        {
            this.Show();
            this.m_Lab_Percent.Text = "0%";
            
            try
            {
                using (ZipInputStream s = new ZipInputStream(System.IO.File.OpenRead(zipFileName)))
                {
                    Tools.Disk.Dir.CheckAndCreate(strTargetDir);
                    ZipEntry theEntry;
                    // GetTotalEntry opens the archive a second time and counts every entry,
                    // including those skipped later, so the percentage covers the whole archive.
                    int TotalEntry = GetTotalEntry(zipFileName);
                    int CurrentEntry = 0;

                    while ((theEntry = s.GetNextEntry()) != null)
                    {
                        // A skipped entry still advances CurrentEntry, but continue bypasses the
                        // bar update until the next extracted entry.
                        if (FindFolderInList(theEntry.Name, usedFolder) == false)
                        {
                            CurrentEntry++;
                            continue;
                        }

                        // Size is negative when an entry's header does not record its size, and
                        // such entries skip this free-space check.
                        if (theEntry.Size >= 0 && Tools.Disk.GetFreeSpace(zipFileName.Substring(0, zipFileName.LastIndexOf("\\"))) < (ulong)theEntry.Size)
                        {
                            s.Close();
                            this.Hide();
                            return "Warning: Leak memory.";
                        }

                        int size = 4096;
                        byte[] data = new byte[4096];

                        // Zip names use forward slashes; replacing them builds Windows paths under
                        // strTargetDir.
                        string szFileName = theEntry.Name.Replace("/", "\\");
                        // Entries that resolve outside strTargetDir are skipped. Example: target
                        // "\\Temp" and entry "..\\x" give "\\Temp\\..\\x", which resolves to "\\x"
                        // and does not start with "\\Temp\\".
                        if (IsInsideFolder(strTargetDir, strTargetDir + "\\" + szFileName) == false)
                        {
                            CurrentEntry++;
                            continue;
                        }
                        // Creates the folder part of the path. For a file "a\\b.txt" that is
                        // strTargetDir\\a; for a directory entry "a/", now "a\\", the text before
                        // the last backslash is that directory itself.
                        CreateFolderByName(strTargetDir + "\\" + szFileName);

                        if (theEntry.IsDirectory == false)
                        {
                            // A write error for one file ends the extraction with the failure
                            // message, as any other error does.
                            try
                            {
                                // FileMode.Create overwrites any file already at that path. Read
                                // on s returns only the current entry's bytes and returns 0 at the
                                // entry's end.
                                using (System.IO.FileStream sw = new System.IO.FileStream(strTargetDir + "\\" + szFileName, System.IO.FileMode.Create))
                                {
                                    while (true)
                                    {
                                        size = s.Read(data, 0, data.Length);
                                        if (size <= 0)
                                            break;
                                        sw.Write(data, 0, size);
                                    }
                                    sw.Close();
                                }
                            }
                            catch
                            {
                                this.Hide();
                                return "Unzip file fail.";
                            }
                            // Only file entries advance CurrentEntry here; directory entries leave
                            // it unchanged.
                            CurrentEntry++;
                        }
                        // TotalEntry is at least 1 whenever this line runs, since an archive with
                        // no entries never enters the loop.
                        m_Zip_ProgressBar.Value = CurrentEntry * 100 / TotalEntry;
                        m_Lab_Percent.Text = m_Zip_ProgressBar.Value.ToString() + "%";
                        this.Update();
                    }
                    s.Close();
                }
            }
            catch (Exception)
            {
                this.Hide();
                return "Unzip file fail.";
            }
            this.Hide();
            return "";
        }

        /// <summary>
        /// A value type, so lstFolderName.Add stores a copy of tempFolder as it stands at that
        /// moment.
        /// </summary>
        public struct FolderSizeInfo 
        {
            public string Name;
            public long FolderSize;
        };
        /// <summary>
        /// Takes each entry's folder as the text before the first backslash in its name, ignores
        /// entries without a backslash, and sums Size per folder. Returns null when the extension
        /// check fails, the file does not exist, or anything throws. Example: entries "A\\1" (10),
        /// "A\\2" (5) and "B\\1" (7) give A = 15, added when B first appears, and B = 7, added
        /// after the loop.
        /// </summary>
        public static List<FolderSizeInfo> fetchZipDirList(string zipFileName)
        {
            try
            {
                // 非為壓縮文件
                if (Tools.Disk.File.ExtNotEqu(zipFileName, ".zip") || !System.IO.File.Exists(zipFileName))
                    return null;
                
                List<FolderSizeInfo> lstFolderName = new List<FolderSizeInfo>();
                using (ZipInputStream s = new ZipInputStream(System.IO.File.OpenRead(zipFileName)))
                {
                    ZipEntry theEntry;
                    FolderSizeInfo tempFolder = new FolderSizeInfo();
                    tempFolder.FolderSize = 0;
                    string szLastFolderName = "";
                    int nPos = 0;

                    while ((theEntry = s.GetNextEntry()) != null)
                    {
                        bool bSameFolder = false;
                        nPos = theEntry.Name.IndexOf("\\");
                        if (nPos >= 0)
                        {
                            // 看看這個層級的目錄有沒有被加過
                            for (int i = lstFolderName.Count - 1; i >= 0; i--)
                            {
                                if (lstFolderName[i].Name == theEntry.Name.Substring(0, nPos))
                                {
                                    bSameFolder = true;
                                    break;
                                }
                            }
                            // tempFolder is the folder still being summed and is not yet in the
                            // list, so it is compared separately.
                            if (!bSameFolder && tempFolder.Name == theEntry.Name.Substring(0, nPos))
                                bSameFolder = true;

                            szLastFolderName = theEntry.Name.Substring(0, nPos);

                            if (!bSameFolder)
                            {
                                // A finished folder whose total is not above zero is dropped
                                // rather than added.
                                if (tempFolder.FolderSize > 0)
                                    lstFolderName.Add(tempFolder);
                                tempFolder = new FolderSizeInfo();
                                tempFolder.Name = theEntry.Name.Substring(0, nPos);
                            }
                            tempFolder.FolderSize += theEntry.Size;
                        }
                    }

                    // After the loop the last folder is still in tempFolder; it is added unless
                    // its name is already in the list. When no entry name has a backslash, the
                    // list is empty, so tempFolder is added with a null Name and a size of 0.
                    bool bGetLastFolder = false;
                    for (int i = lstFolderName.Count - 1; i >= 0; i--)
                    {
                        if (lstFolderName[i].Name == szLastFolderName)
                        {
                            bGetLastFolder = true;
                            break;
                        }
                    }
                    if (!bGetLastFolder)
                        lstFolderName.Add(tempFolder);
                }
                return lstFolderName;
            }
            catch (Exception) 
            {

                return null;
            }
            
        }
        /// <summary>
        /// Besides creating the controls, this places the form centred horizontally on the primary
        /// screen and 50 pixels above the vertical centre.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_Lab_ZipInfo = new System.Windows.Forms.Label();
            this.m_Zip_ProgressBar = new System.Windows.Forms.ProgressBar();
            this.m_Lab_Percent = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_Lab_ZipInfo
            // 
            this.m_Lab_ZipInfo.Location = new System.Drawing.Point(4, 24);
            this.m_Lab_ZipInfo.Name = "m_Lab_ZipInfo";
            this.m_Lab_ZipInfo.Size = new System.Drawing.Size(330, 36);
            this.m_Lab_ZipInfo.Text = "Zip Files";
            // 
            // m_Zip_ProgressBar
            // 
            this.m_Zip_ProgressBar.Location = new System.Drawing.Point(12, 66);
            this.m_Zip_ProgressBar.Name = "m_Zip_ProgressBar";
            this.m_Zip_ProgressBar.Size = new System.Drawing.Size(270, 21);
            // 
            // m_Lab_Percent
            // 
            this.m_Lab_Percent.Font = new System.Drawing.Font("Times New Roman", 12F, System.Drawing.FontStyle.Regular);
            this.m_Lab_Percent.Location = new System.Drawing.Point(288, 66);
            this.m_Lab_Percent.Name = "m_Lab_Percent";
            this.m_Lab_Percent.Size = new System.Drawing.Size(45, 19);
            this.m_Lab_Percent.Text = "0%";
            // 
            // CopyBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.ClientSize = new System.Drawing.Size(332, 114);
            this.Location = new Point((System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width - this.Width) / 2, (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height - this.Height) / 2 - 50);
            this.Controls.Add(this.m_Lab_Percent);
            this.Controls.Add(this.m_Zip_ProgressBar);
            this.Controls.Add(this.m_Lab_ZipInfo);
            this.Name = "CopyBox";
            this.Text = "Zip File.";
            this.ResumeLayout(false);
        }

        private Label m_Lab_ZipInfo;
        private ProgressBar m_Zip_ProgressBar;
        private Label m_Lab_Percent;

        #region Private Method
        /// <summary>
        /// Matches a substring anywhere in the entry name, so "Data" also accepts "OldData\\x". An
        /// empty usedFolder accepts every entry; a null one throws, which Uncompress reports as a
        /// failure.
        /// </summary>
        private bool FindFolderInList(string unzipFileName,string[] usedFolder)
        {
            if (usedFolder.Length < 1) return true;
            for (int i = 0; i < usedFolder.Length;i++)
            {
                string szNameInList = usedFolder[i];
                if (unzipFileName.IndexOf(szNameInList) > -1)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Opens its own stream on the file and reads every entry header to count them; the using
        /// block closes that stream before the count is returned.
        /// </summary>
        private int GetTotalEntry(string FileName)
        {
            int TotalEntry = 0;
            using (ZipInputStream s = new ZipInputStream(System.IO.File.OpenRead(FileName)))
            {
                while (s.GetNextEntry() != null) 
                {
                    TotalEntry++;
                }
            }
            return TotalEntry;
        }
        /// <summary>
        /// A backslash is appended to the base before comparing, so a sibling such as "\\Temp2\\x"
        /// does not pass as inside "\\Temp". The comparison ignores case, and any path GetFullPath
        /// rejects counts as outside.
        /// </summary>
        private bool IsInsideFolder(string szBaseDir, string szPath)
        {
            try
            {
                string szBase = System.IO.Path.GetFullPath(szBaseDir + "\\");
                string szFull = System.IO.Path.GetFullPath(szPath);
                return szFull.StartsWith(szBase, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Creates everything before the last backslash of FileName; the callers always pass
        /// strTargetDir plus a backslash and a name, so one is present.
        /// </summary>
        private void CreateFolderByName(string FileName)
        {
            Tools.Disk.Dir.CheckAndCreate(FileName.Substring(0, FileName.LastIndexOf("\\")));
        }
        #endregion
    }
}
