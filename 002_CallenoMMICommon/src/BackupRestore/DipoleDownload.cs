/*
 * Fetches a backup file list from a remote controller over OcApiTCP, turns it into local download
 * targets and starts a transfer form for them. RemoteDownLoadFile drives this on three threads. A
 * progress thread runs its own message loop for a progress box. A worker thread waits until that
 * box is shown and then requests the list. The caller blocks on a static event until the list
 * callback reports back. On success the list file is parsed by section into TFileTransferParameter
 * entries and passed to DownLoadDipoleData. The progress box, the list handle and the success flag
 * are fields shared between these threads.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using System.Threading;

using Calleno.OpenCNC;
using Calleno.MMICommon.BackupRestore;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.BackupRestore
{
    public class DipoleDownload
    {
        /// <summary>
        /// Static, so every instance shares it; because it is auto-reset, each Set releases one
        /// waiting RemoteDownLoadFile call.
        /// </summary>
        static AutoResetEvent m_DownLoadSetEvent = new AutoResetEvent(false);

        private Frm_ProgressBox m_ProgressBar;
        private Thread m_DownLoadThread;
        private Thread m_ProgressThread;
        private bool m_bStartDownLoadFiles;
        /// <summary>
        /// Set by the progress box's Shown handler so the worker does not use m_ProgressBar before
        /// the box exists.
        /// </summary>
        private AutoResetEvent m_ProgressReadyEvent = new AutoResetEvent(false);

        private IntPtr m_pBackUpList = IntPtr.Zero;
        private IntPtr m_pFile = IntPtr.Zero;
        /// <summary>
        /// Local text file that receives the remote list and is later parsed.
        /// </summary>
        private string m_szBackupFileList = Paths.Dir.User + "\\BackupList.txt";

        public DipoleDownload()
        {
            
        }

        public void DownLoadDipoleData(List<TFileTransferParameter> DownloadFileList)
        {
            // An empty list opens no transfer form and shows no message.
            if (DownloadFileList.Count == 0)
            {
                return;
            }

            var FileDownLoadProgressForm = new Frm_TCPFileDownload();
            // Stopped is subscribed before Start so that a transfer that does not complete always
            // reaches Download_Stopped.
            FileDownLoadProgressForm.Stopped += Download_Stopped;

            Frm_Progress<TFileTransferParameter>.TStoppedPara stoppedPara = default(Frm_Progress<TFileTransferParameter>.TStoppedPara);
            stoppedPara.SuccessMessage = ResMap.Lookup("MMI::Backup::MsgTitle") + ResMap.Lookup("MMI::Setup::BackupSuccess");
            stoppedPara.FailMessage = ResMap.Lookup("MMI::Setup::Lab_Title::SysDataackup") + ResMap.Lookup("MMI::Setup::CopyFail");

            FileDownLoadProgressForm.StoppedParameter = stoppedPara;
            FileDownLoadProgressForm.Text = ResMap.Lookup("MMI::Backup::MsgTitle");
            FileDownLoadProgressForm.Start(DownloadFileList);
        }


        public void RemoteDownLoadFile(Calleno.OpenCNC.OcApiTCP.TModifyMethods Type)
        {
            // Reset before the threads start; only the list callback sets it to true, and only on
            // a zero error number.
            m_bStartDownLoadFiles = false;

            m_ProgressThread = new Thread(new ThreadStart(() => ShowLoadProgress(Calleno.OpenCNC.ResMap.Lookup("MMI::BackUp::GetBackUpList"))));
            m_ProgressThread.Start();

            m_DownLoadThread = new Thread(new ThreadStart(() => GetRemoteBackUpFileList(Type)));
            m_DownLoadThread.Start();

            // Blocks until BackupFileListResultCallback signals, whether the list request
            // succeeded or failed.
            m_DownLoadSetEvent.WaitOne();
            if (m_bStartDownLoadFiles == false)
            {
                ReleaseWorkingThreads();
                return;
            }

            List<TFileTransferParameter> DownloadFileList = GetBackUpListByParseFile();
            DownLoadDipoleData(DownloadFileList);

            ReleaseWorkingThreads();
        }

        private void Download_Stopped(object sender, Frm_Progress<TFileTransferParameter>.StoppedArgs e)
        {
            // Completed transfers end silently; any other finish status shows the copy-failure
            // message.
            if (e.FinishStatus == Frm_Progress<TFileTransferParameter>.TFinish.Completed)
            {
                return;
            }

            ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::CopyFail"), Calleno.OpenCNC.ResMap.Lookup("MMI::Backup::MsgTitle"));
        }

        private void ShowLoadProgress(string szTitle)
        {
            m_ProgressBar = new Frm_ProgressBox();
            m_ProgressBar.ControlBox = false;
            m_ProgressBar.Update(szTitle, 10);
            m_ProgressBar.Activate();
            m_ProgressBar.Shown += (s, e) => m_ProgressReadyEvent.Set();

            // Runs a message loop on this thread so the box stays responsive while the caller's
            // thread is blocked; the thread ends when the box closes.
            Application.Run(m_ProgressBar);
        }

        private void GetRemoteBackUpFileList(Calleno.OpenCNC.OcApiTCP.TModifyMethods Type)
        {
           m_ProgressReadyEvent.WaitOne();

           // Deleting the old list file first keeps GetBackUpListByParseFile from reading a list
           // left over from an earlier run if this request writes nothing.
           Disk.File.CheckAndRemove(m_szBackupFileList);

           m_pBackUpList = IntPtr.Zero;

           // m_pBackUpList is passed by reference, and the callback later uses the value written
           // there to end the download.
           Calleno.OpenCNC.OcApiTCP.GetBackupList(ref m_pBackUpList, Convert.ToUInt32(Type), m_szBackupFileList, BackupFileListResultCallback);

           m_ProgressBar.Update(Calleno.OpenCNC.ResMap.Lookup("MMI::BackUp::GetBackUpList"), 50);
        }


        void BackupFileListResultCallback(IntPtr Sender, UInt16 ErrorNo)
        {
            if (m_pBackUpList != IntPtr.Zero)
            {
                Calleno.OpenCNC.OcApiTCP.FileDownload.FileDownloadEnd(m_pBackUpList);
            }

            // On a nonzero error the box is still driven to 100 and the waiting caller is
            // released, but m_bStartDownLoadFiles stays false, so no files are parsed.
            if (ErrorNo != (UInt16)0)
            {
                m_ProgressBar.Update(Calleno.OpenCNC.ResMap.Lookup("MMI::BackUp::GetBackUpList"), 100);
                m_DownLoadSetEvent.Set();
                return;
            }

            m_ProgressBar.Update(Calleno.OpenCNC.ResMap.Lookup("MMI::BackUp::GetBackUpList"), 100);
            m_bStartDownLoadFiles = true;
            m_DownLoadSetEvent.Set();
        }

        /// <summary>
        /// Reads the list file line by line. A line holding both [ and ] starts a section named by
        /// the text between them, and every other non-empty line is a remote path in the current
        /// section. Lines before any header, and lines in sections other than Macro, OCRes and
        /// SysData, are skipped. A missing file gives an empty list.
        /// </summary>
        List<TFileTransferParameter> GetBackUpListByParseFile()
        {
           List<TFileTransferParameter> DownloadFileList = new List<TFileTransferParameter>();

            if (File.Exists(m_szBackupFileList) == false)
            {
                return DownloadFileList;
            }

            FileStream fs = File.Open(m_szBackupFileList, FileMode.Open);
            StreamReader sr = new StreamReader(fs);
            string FileNamePath = "";
            string readStr = "";

            while (!sr.EndOfStream)
            {
                TFileTransferParameter DownloadFileParameter = new TFileTransferParameter();
                readStr = sr.ReadLine().Trim();
         
                if (readStr.Length == 0)
                {
                    continue;
                }

                if (readStr.IndexOf("[") > -1 && readStr.IndexOf("]") > -1)
                {
                    // Example: "[OCRes]" sets FileNamePath to "OCRes"; any text after the closing
                    // bracket is ignored.
                    FileNamePath = readStr.Substring(readStr.IndexOf("[") + 1, readStr.IndexOf("]") - readStr.IndexOf("[") - 1); 
                }
                else
                {
                    string szDirPath = "";
                    string szFileName = "";

                    // The remote path is kept, trimmed but otherwise exactly as read, as the
                    // transfer's source name.
                    DownloadFileParameter.DestFileName = readStr;

                    switch (FileNamePath)
                    {
                        case "Macro":
                            szFileName = Disk.File.NameAndExt(readStr);
                            // Macro files whose names start with AlarmMacro_ go to a separate
                            // AlarmMacro folder under UserTmp.
                            if (szFileName.StartsWith("AlarmMacro_") == true)
                            {
                                szDirPath = Paths.Dir.UserTmp + "\\AlarmMacro";
                            }
                            else
                            {
                                szDirPath = Paths.Dir.UserTmp + "\\Macro";
                            }
                            DownloadFileParameter.LocalFileName = szDirPath + "\\" + szFileName;
                            DownloadFileList.Add(DownloadFileParameter);
                            break;

                        case "OCRes":
                            szDirPath = Paths.Dir.UserTmp + "\\OCRes";
                            // Only paths under \DiskC\OCRes are taken. Substring(13) drops that
                            // 12-character prefix and the separator after it, so
                            // "\DiskC\OCRes\sub\a.txt" becomes "sub\a.txt" and its subfolder is
                            // kept under UserTmp\OCRes.
                            if (readStr.StartsWith("\\DiskC\\OCRes") == true)
                            {
                                szFileName = readStr.Substring(13);
                                DownloadFileParameter.LocalFileName = szDirPath + "\\" + szFileName;
                                DownloadFileList.Add(DownloadFileParameter);                              
                            }
                            break;

                        case "SysData":
                            szFileName = Disk.File.NameAndExt(readStr);
                            // Serial PLC register files and the RotReg and SriReg files go
                            // directly into UserTmp\SysData; every other SysData file goes one
                            // level deeper, into UserTmp\SysData\SysData.
                            if (szFileName.StartsWith("SerialPLCReg") == true ||
                                szFileName.StartsWith("RotReg.dat") == true ||
                                szFileName.StartsWith("SriReg.dat") == true)
                            {
                                szDirPath = Paths.Dir.UserTmp + "\\SysData";
                            }
                            else
                            {
                                szDirPath = Paths.Dir.UserTmp + "\\SysData\\SysData";
                            }

                            DownloadFileParameter.LocalFileName = szDirPath + "\\" + szFileName;
                            DownloadFileList.Add(DownloadFileParameter);
                            break;

                        default:
                            break;
                    }
                }
            }
            sr.Close();
            return DownloadFileList;
        } 

        /// <summary>
        /// Join waits until the progress thread's message loop returns, that is, until the progress
        /// box is closed; the worker thread is not joined, only dropped.
        /// </summary>
        void ReleaseWorkingThreads()
        {
            if (m_ProgressThread != null)
            {
                m_ProgressThread.Join();
                m_ProgressThread = null;
            }

            if (m_ProgressBar != null)
            {
                m_ProgressBar = null;
            }

            if (m_DownLoadThread != null)
            {
                m_DownLoadThread = null;
            }
        }
    }
}
