/*
 * Shows a small progress window while files are copied, or while NC files are merged through
 * NcFile.MergeHugeNc, and drives its bar from a progress callback. The single-file path checks the
 * source and the destination drive, optionally asks before overwriting, then runs one copy. The
 * list path expands folders into files and maps each file onto the destination folder. It then
 * sums their sizes for one overall bar and copies them in order, sharing one set of overwrite
 * prompts. Callback is handed to both copy routines and reads byte counters kept in fields, so
 * each public call resets those counters first. The window is shown only while a call runs and is
 * hidden before it returns.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Calleno.OpenCNC;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Each public method runs synchronously on the calling thread, shows the form, and hides it
    /// again before returning its result.
    /// </summary>
    public class CopyBox : System.Windows.Forms.Form
    {
        private Label m_lbCopyInfo;
        private Label m_lbPercent;
        private ProgressBar m_Copy_ProgressBar;
        /// <summary>
        /// Byte count that stands for 100 percent. In single-file mode Callback overwrites it with
        /// each file's size; in list mode it holds the summed size of every file in the list.
        /// </summary>
        private UInt64 m_nTotalCopyBytes = 0;
        /// <summary>
        /// Running sum of the byte counts passed to Callback; reset at the start of each public
        /// call.
        /// </summary>
        private UInt64 m_nAccCopyBytes = 0;
        /// <summary>
        /// Chooses whether Callback takes the total from the current file (true) or keeps the
        /// list-wide total (false).
        /// </summary>
        private bool m_isSingleFileCopy = true;
        /// <summary>
        /// Last percentage text that caused a repaint, so the form is redrawn only when the shown
        /// number changes.
        /// </summary>
        private string m_szPreProgress = "";
        /// <summary>
        /// Chooses which routine ImpCopyTo and DoListCopy call for each file: Disk.CopyFile or
        /// NcFile.MergeHugeNc.
        /// </summary>
        private enum ECopyType
        {
            Copy,
            MergeHugeNc,
        }

        public CopyBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies one file. Returns false if the source is missing, the destination drive is
        /// missing, the overwrite prompt is declined, or the copy fails or throws.
        /// </summary>
        public bool CopyTo(string szSrc, string szDst, bool bNeedAskOverWrite, bool bSafe)
        {
           return ImpCopyTo(ECopyType.Copy, szSrc, szDst, bNeedAskOverWrite, bSafe);
        }

        /// <summary>
        /// Copies files and folders into szDstDir; the window closes as soon as copying ends.
        /// </summary>
        public bool ListCopyTo(List<string> szSrcList, string szDstDir, bool bForceOverWriteAll, bool bRemoveSrc)
        {
            return ImpListCopyTo(ECopyType.Copy, szSrcList, szDstDir, bForceOverWriteAll, bRemoveSrc, 0);
        }

        /// <summary>
        /// Same as the other overload, but keeps the window on screen for nDelayCloseSec seconds
        /// after copying; zero or less closes it at once.
        /// </summary>
        public bool ListCopyTo(List<string> szSrcList, string szDstDir, bool bForceOverWriteAll, bool bRemoveSrc, int nDelayCloseSec)
        {
            return ImpListCopyTo(ECopyType.Copy, szSrcList, szDstDir, bForceOverWriteAll, bRemoveSrc, nDelayCloseSec);
        }

        /// <summary>
        /// Runs NcFile.MergeHugeNc for one file with progress; bSafe is always passed as false.
        /// </summary>
        public bool MergeHugeNc(string szSrc, string szDst, bool bNeedAskOverWrite)
        {
            return ImpCopyTo(ECopyType.MergeHugeNc, szSrc, szDst, bNeedAskOverWrite, false); 
        }

        /// <summary>
        /// List form of MergeHugeNc; sources are never removed and the window closes without delay.
        /// </summary>
        public bool MergeHugeNcs(List<string> szSrcList, string szDstDir, bool bForceOverWriteAll)
        {
            return ImpListCopyTo(ECopyType.MergeHugeNc, szSrcList, szDstDir, bForceOverWriteAll, false, 0);
        }

        /// <summary>
        /// Builds the labels and bar in code and places the form centred on the primary screen,
        /// raised 50 pixels above centre. ClientSize is set before Location, so the Width used for
        /// centring already reflects the final size.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_lbCopyInfo = new System.Windows.Forms.Label();
            this.m_Copy_ProgressBar = new System.Windows.Forms.ProgressBar();
            this.m_lbPercent = new System.Windows.Forms.Label();

            this.SuspendLayout();
            this.m_lbCopyInfo.Location = new System.Drawing.Point(4, 24);
            this.m_lbCopyInfo.Name = "m_lbCopyInfo";
            this.m_lbCopyInfo.Size = new System.Drawing.Size(330, 36);
            this.m_lbCopyInfo.TabIndex = 0;
            this.m_lbCopyInfo.Text = "Copy File";
            this.m_Copy_ProgressBar.Location = new System.Drawing.Point(12, 66);
            this.m_Copy_ProgressBar.Name = "m_Copy_ProgressBar";
            this.m_Copy_ProgressBar.Size = new System.Drawing.Size(270, 21);
            this.m_Copy_ProgressBar.TabIndex = 1;
            this.m_lbPercent.Font = new Font(MMIConfig.DefAppFontType, 12 * MMIConfig.FontStretch, FontStyle.Regular);
            this.m_lbPercent.Location = new Point(288, 66);
            this.m_lbPercent.Name = "m_lbPercent";
            this.m_lbPercent.Size = new Size(45, 19);
            this.m_lbPercent.TabIndex = 2;
            this.m_lbPercent.Text = "0%";
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.ClientSize = new System.Drawing.Size(332, 114);
            this.Location = new System.Drawing.Point((Screen.PrimaryScreen.Bounds.Width - Width) / 2, (Screen.PrimaryScreen.Bounds.Height - Height) / 2 - 50);
            this.Controls.Add(this.m_lbPercent);
            this.Controls.Add(this.m_Copy_ProgressBar);
            this.Controls.Add(this.m_lbCopyInfo);
            this.Name = "CopyBox";
            this.Text = ResMap.Lookup("MMI::FileCopy");
            this.ResumeLayout(false);
        }        

        /// <summary>
        /// Asks once whether every existing destination in a list should be overwritten; only a Yes
        /// answer returns true.
        /// </summary>
        private bool isOverWriteAllFiles()
        {
            string sTitle = ResMap.Lookup("MMI::FileCopy::OverWriteAll");
            string sMessageBoxTitle = ResMap.Lookup("MMI::FileMgr::Title");
            Calleno.MMICommon.Frm_MMIMessageBox.InputButton
                Rtn = Calleno.MMICommon.Frm_MMIMessageBox.InputButton.YesNo;
            DialogResult ret = ShowMessageBox.Show(sTitle, sMessageBoxTitle, Rtn);
            if (ret != DialogResult.Yes)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true without asking when szDst does not exist yet, so callers can use it as a
        /// plain "may write" test.
        /// </summary>
        private bool isOverWrite(string szDst)
        {
            if (!System.IO.File.Exists(szDst))
            {
                return true;
            }
            string sTitle = ResMap.Lookup("MMI::Program::OverWrite");
            string sMessageBoxTitle = ResMap.Lookup("MMI::FileMgr::Title");
            Calleno.MMICommon.Frm_MMIMessageBox.InputButton
                Rtn = Calleno.MMICommon.Frm_MMIMessageBox.InputButton.YesNo;
            DialogResult ret = ShowMessageBox.Show(sTitle, sMessageBoxTitle, Rtn);
            if (ret != DialogResult.Yes)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Progress handler passed to Disk.CopyFile and NcFile.MergeHugeNc. It adds
        /// nBytesTransferred to the running sum and turns the sum into a percentage capped at 100.
        /// Example: a total of 1200 and a sum of 300 give 300 * 100 / 1200 = 25, shown as "25%".
        /// </summary>
        private CopyFileCallbackAction Callback(
            System.IO.FileInfo src,
            System.IO.FileInfo dst,
            long nFileSize,
            long nBytesTransferred
            )
        {
            if (m_isSingleFileCopy)
            {
                m_nTotalCopyBytes = (UInt64)nFileSize;
            }
            
            // A zero total, such as an empty single file, would divide by zero below, so the
            // progress display is left untouched.
            if (m_nTotalCopyBytes == 0)
            {
                return CopyFileCallbackAction.Quiet;
            }

            m_nAccCopyBytes += (UInt64)nBytesTransferred;

            // The sum can pass the total, so the bar is held at 100 instead of going past the
            // ProgressBar maximum.
            if (m_nAccCopyBytes <= m_nTotalCopyBytes)
            {
                m_Copy_ProgressBar.Value = (int)(m_nAccCopyBytes * 100 / m_nTotalCopyBytes);
            }
            else
            {
                m_Copy_ProgressBar.Value = 100;
            }
            m_lbPercent.Text = m_Copy_ProgressBar.Value.ToString() + "%";
            if (m_szPreProgress != m_lbPercent.Text)
            {
                m_szPreProgress = m_lbPercent.Text;
                // Update forces an immediate repaint of the form while the copy call is still
                // running.
                this.Update();
            }

            return CopyFileCallbackAction.Continue;
        }

        private bool ImpCopyTo(ECopyType CopyType, string szSrc, string szDst, bool bNeedAskOverWrite, bool bSafe)
        {
            bool bRet = false;
            if (!System.IO.File.Exists(szSrc))
            {
                return false;
            }

            // Only the root of the destination is checked here; the target folder itself is
            // neither checked nor created.
            string szDstDriver = Disk.GetRootDisk(szDst);
            if (!System.IO.Directory.Exists(szDstDriver))
            {
                ShowMessageBox.Show(
                    szDstDriver + ResMap.Lookup("MMI::FileMgr::DirNotExist"),
                    ResMap.Lookup("MMI::FileCopy")
                    );
                return false;
            }

            // When no prompt is wanted, an existing destination is left for Disk.CopyFile or
            // NcFile.MergeHugeNc to handle.
            if (bNeedAskOverWrite)
            {
                bRet = isOverWrite(szDst);
                if (!bRet)
                {
                    return false;
                }
            }

            // The counters must be reset before Show, because Callback reads them from the first
            // progress report.
            m_isSingleFileCopy = true;
            m_nAccCopyBytes = 0;
            m_nTotalCopyBytes = 0;
            m_Copy_ProgressBar.Value = 0;
            m_lbCopyInfo.Text = ResMap.Lookup("MMI::From") + szSrc + ResMap.Lookup("MMI::To") + szDst;
            m_lbPercent.Text = "0%";

            Show();
            // Paints the form with the new From/To text before the blocking copy starts.
            this.Update();

            bRet = false;
            try
            {
                if (CopyType == ECopyType.Copy)
                {
                    bRet = Disk.CopyFile(
                        szSrc,
                        szDst,
                        Calleno.MMICommon.Tools.DiskEnum.CopyFileOptions.None,
                        new CopyFileCallback(Callback),
                        false,
                        bSafe
                        );
                }
                else if (CopyType == ECopyType.MergeHugeNc)
                {
                    bRet = NcFile.MergeHugeNc(
                        szSrc,
                        szDst,
                        new CopyFileCallback(Callback)
                        );
                }
            }
            catch (Exception e)
            {
                // Any exception from the copy is reported together with the destination path and
                // becomes a false result; the window is still hidden below.
                string sTitle = ResMap.Lookup("MMI::FileCopy");
                string sText = e.Message + " " + szDst;
                ShowMessageBox.Show(sText, sTitle);
            }
            Hide();

            return bRet;
        }

        /// <summary>
        /// Resets progress and rejects a destination inside one of the source folders. It then
        /// checks the destination drive and expands the sources into parallel source and
        /// destination file lists. Finally it copies them while the form is shown.
        /// </summary>
        private bool ImpListCopyTo(ECopyType CopyType, List<string> szSrcList, string szDstDir, bool bForceOverWriteAll, bool bRemoveSrc, int nDelayCloseSec)
        {
            m_isSingleFileCopy = false;
            m_nAccCopyBytes = 0;
            m_Copy_ProgressBar.Value = 0;
            m_lbPercent.Text = "0%";

            // CheckDstPath runs before expansion, so a destination inside a source folder is
            // refused before any file is listed or copied.
            bool bRet = CheckDstPath(szSrcList, szDstDir);
            if (!bRet)
            {
                string sTitle = ResMap.Lookup("MMI::FileCopy");
                string sText = ResMap.Lookup("MMI::FileCopy::FolderRecursive");
                ShowMessageBox.Show(sText, sTitle);
                return false;
            }

            string szDstDriver = Disk.GetRootDisk(szDstDir);
            if (!System.IO.Directory.Exists(szDstDriver))
            {
                ShowMessageBox.Show(
                    szDstDriver + ResMap.Lookup("MMI::FileMgr::DirNotExist"),
                    ResMap.Lookup("MMI::FileCopy")
                    );
                return false;
            }

            List<string> szAllFileSrcList = new List<string>();
            List<string> szAllDstList = new List<string>();
            // Each entry may be a file or a folder, and folders are expanded into all their files.
            // Each file's destination is made by replacing the prefix that Disk.File.Path returns
            // for the entry with szDstDir. The two lists stay index-aligned for DoListCopy.
            for (int nIndex = 0; nIndex < szSrcList.Count; nIndex++)
            {
                string szSrcDir = Disk.File.Path(szSrcList[nIndex]);
                List<string> szAllFileSrc = GetAllSubDirFileList(szSrcList[nIndex]);
                szAllDstList.AddRange(ReplacePath(szAllFileSrc, szSrcDir, szDstDir));
                szAllFileSrcList.AddRange(szAllFileSrc);
            }

            // The total is fixed before copying, so the bar shows progress over the whole list
            // rather than per file.
            m_nTotalCopyBytes = Disk.GetSize(szAllFileSrcList);
            // A list whose files are all empty would give a zero total; 1 keeps Callback from
            // dividing by zero and lets the bar go straight to 100.
            if (m_nTotalCopyBytes == 0)
            {
                m_nTotalCopyBytes = 1;
            }

            Show();            
            bRet = false;
            try
            {
                bRet = DoListCopy(CopyType, szAllFileSrcList, szAllDstList, bForceOverWriteAll, bRemoveSrc);
            }
            catch (Exception e)
            {
                ShowMessageBox.Show(e.Message + " " + szDstDir, ResMap.Lookup("MMI::FileCopy"));
            }
            if (nDelayCloseSec <= 0)
            {
                Hide();
                return bRet;
            }

            // Sleep blocks the calling thread, keeping the final percentage on screen for
            // nDelayCloseSec seconds before the form hides.
            System.Threading.Thread.Sleep(nDelayCloseSec * 1000);
            Hide();
            return bRet;
        }

        /// <summary>
        /// Copies szSrcList[i] to szDstList[i] for each index. Every result is ANDed into bAllOk,
        /// so one failure makes the whole call false without stopping later files.
        /// </summary>
        private bool DoListCopy(ECopyType CopyType, List<string> szSrcList, List<string> szDstList, bool bForceOverWriteAll, bool bRemoveSrc)
        {
            bool bOverWriteAllFiles = bForceOverWriteAll;
            bool bCheckOverWriteAllFilesWasFirstShowed = false;
            bool bAllOk = true;
            int nSrcNum = szSrcList.Count;
            for (int i = 0; i < nSrcNum; i++)
            {
                string szSrcPath = szSrcList[i];
                string szDstPath = szDstList[i];
                // Sources that vanished after the list was built are skipped and do not affect the
                // result.
                if (!System.IO.File.Exists(szSrcPath))
                {
                    continue;
                }

                m_lbCopyInfo.Text = ResMap.Lookup("MMI::From") + szSrcPath + ResMap.Lookup("MMI::To") + szDstPath;
                this.Update();
                if (!System.IO.File.Exists(szDstPath))
                {
                    if (CopyType == ECopyType.Copy)
                    {
                        bAllOk &= Disk.CopyFile(
                            szSrcPath,
                            szDstPath,
                            Calleno.MMICommon.Tools.DiskEnum.CopyFileOptions.None,
                            new CopyFileCallback(Callback),
                            bRemoveSrc,
                            true
                            );
                    }
                    else if (CopyType == ECopyType.MergeHugeNc)
                    {
                        bAllOk &= NcFile.MergeHugeNc(
                            szSrcPath,
                            szDstPath,
                            new CopyFileCallback(Callback)
                            );
                    }
                }
                else
                {
                    // Copying a file onto itself stops the whole list at once, even if earlier
                    // files were already copied.
                    if (szSrcPath == szDstPath)
                    {
                        Hide();
                        ShowMessageBox.Show(ResMap.Lookup("MMI::FileCopy::SameFilePath"), ResMap.Lookup("MMI::FileCopy"));
                        return false;
                    }

                    // In a list of more than one file, the first existing destination triggers a
                    // single "overwrite all" prompt whose answer is kept for the rest of the loop.
                    // When that answer is No, each conflict falls through to its own per-file
                    // prompt in isOverWrite.
                    if (nSrcNum > 1)
                    {
                        if (!bCheckOverWriteAllFilesWasFirstShowed)
                        {
                            bCheckOverWriteAllFilesWasFirstShowed = true;
                            bOverWriteAllFiles = isOverWriteAllFiles();
                        }
                    }
                    if (bOverWriteAllFiles || isOverWrite(szDstPath))
                    {
                        if (CopyType == ECopyType.Copy)
                        {
                            bAllOk &= Disk.CopyFile(
                                szSrcPath,
                                szDstPath,
                                Calleno.MMICommon.Tools.DiskEnum.CopyFileOptions.None,
                                new CopyFileCallback(Callback),
                                bRemoveSrc,
                                true
                                );
                        }
                        else if (CopyType == ECopyType.MergeHugeNc)
                        {
                            bAllOk &= NcFile.MergeHugeNc(
                                szSrcPath,
                                szDstPath,
                                new CopyFileCallback(Callback)
                                );
                        }
                    }
                }
            }
            return bAllOk;
        }

        /// <summary>
        /// Returns every file under a folder as found by Disk.GetAllSubFiles, or the path itself in
        /// a one-item list when it is not an existing folder.
        /// </summary>
        private List<string> GetAllSubDirFileList(string szSrcName)
        {
            List<string> szRtn = new List<string>();
            if (System.IO.Directory.Exists(szSrcName))
            {
                List<string> szList = new List<string>();
                Disk.GetAllSubFiles(szList, szSrcName);
                szRtn.AddRange(szList);
            }
            else
            {
                szRtn.Add(szSrcName);
            }
            return szRtn;
        }

        /// <summary>
        /// Example: with szSrcDir D:\NC and szDstDir E:\BAK, D:\NC\A\p.nc becomes E:\BAK\A\p.nc;
        /// the output has the same length and order as the input.
        /// </summary>
        private List<string> ReplacePath(List<string> szSrcList, string szSrcDir, string szDstDir)
        {
            List<string> szRtn = new List<string>();
            for (int i = 0; i < szSrcList.Count; i++)
            {
                szRtn.Add(szSrcList[i].Replace(szSrcDir, szDstDir));
            }
            return szRtn;
        }

        /// <summary>
        /// A prefix test on whole folder names. For example, source folder D:\NC with destination D:\NC\sub returns
        /// false. Only folder sources are checked.
        /// </summary>
        private bool CheckDstPath(List<string> szSrcList, string szDstDir)
        {
            for (int i = 0; i < szSrcList.Count; i++)
            {
                string szSrc = szSrcList[i];
                if (System.IO.Directory.Exists(szSrc))
                {
                    // A destination shorter than the source folder cannot lie inside it.
                    if (szDstDir.Length >= szSrc.Length)
                    {
                        // After a matching prefix, the next destination character must be a
                        // separator, or the source must end with one, so D:\NC2 is not taken as
                        // inside D:\NC; an equal path also counts as inside.
                        if (szDstDir.Substring(0, szSrc.Length) == szSrc
                            && (szDstDir.Length == szSrc.Length
                                || szDstDir[szSrc.Length] == System.IO.Path.DirectorySeparatorChar
                                || szDstDir[szSrc.Length] == System.IO.Path.AltDirectorySeparatorChar
                                || szSrc[szSrc.Length - 1] == System.IO.Path.DirectorySeparatorChar
                                || szSrc[szSrc.Length - 1] == System.IO.Path.AltDirectorySeparatorChar))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }
    } 
}
