// Stand-in: the kernel server's file transfers. The server's disk is this machine's own (CE paths
// \DiskC\x read as /DiskC/x): a send copies the local file to the server path, a download copies the
// server file to the local path. Each runs on a thread of its own and raises Stopped when it ends
// (TEC_NoError, or E_Sys_Ethernet_ConnectionAborted when the copy broke off); Start refuses a
// missing source. GetBackupList downloads the server's list of the files that a backup of the given
// kinds takes: a [section] line for each kind, then the server path of each file that exists.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace Calleno.OpenCNC
{
    public static partial class OcApiTCP
    {
        public delegate void FileSendStoppedEventHandler(FileSend Sender, TErrorCode ErrorNO);
        public delegate void FileDownloadStoppedEventHandler(FileDownload Sender, TErrorCode ErrorNO);
        public delegate void OCAPITCPFileDownloadStoppedEventHandler(IntPtr Sender, ushort ErrorNo);

        private static int m_nLastListHandle;

        public class FileSend : IDisposable
        {
            public event FileSendStoppedEventHandler Stopped;
            private Copier m_Copier;

            /// <summary>Sends szLocalFile to the server as szRemoteFile; false when the local file is missing.</summary>
            public bool Start(string szLocalFile, string szRemoteFile)
            {
                m_Copier = Copier.Start(szLocalFile, szRemoteFile, new Copier.DoneHandler(Done));
                return m_Copier != null;
            }

            public uint TotalProgress()
            {
                Copier copier = m_Copier;
                return copier == null ? 0 : copier.Total;
            }

            public uint CurrentProgress()
            {
                Copier copier = m_Copier;
                return copier == null ? 0 : copier.Done;
            }

            /// <summary>Stops a transfer still running; it then raises no Stopped.</summary>
            public void Dispose()
            {
                Copier copier = m_Copier;
                if (copier != null) copier.Cancel();
            }

            private void Done(TErrorCode eError)
            {
                FileSendStoppedEventHandler handler = Stopped;
                if (handler != null) handler(this, eError);
            }
        }

        public class FileDownload : IDisposable
        {
            public event FileDownloadStoppedEventHandler Stopped;
            private Copier m_Copier;

            /// <summary>Downloads the server's szRemoteFile to szLocalFile; false when the server file is missing.</summary>
            public bool Start(string szLocalFile, string szRemoteFile)
            {
                m_Copier = Copier.Start(szRemoteFile, szLocalFile, new Copier.DoneHandler(Done));
                return m_Copier != null;
            }

            public uint TotalProgress()
            {
                Copier copier = m_Copier;
                return copier == null ? 0 : copier.Total;
            }

            public uint CurrentProgress()
            {
                Copier copier = m_Copier;
                return copier == null ? 0 : copier.Done;
            }

            /// <summary>Stops a transfer still running; it then raises no Stopped.</summary>
            public void Dispose()
            {
                Copier copier = m_Copier;
                if (copier != null) copier.Cancel();
            }

            /// <summary>Ends the download behind a handle that GetBackupList gave; the stand-in holds nothing for it.</summary>
            public static void FileDownloadEnd(IntPtr pFile)
            {
            }

            private void Done(TErrorCode eError)
            {
                FileDownloadStoppedEventHandler handler = Stopped;
                if (handler != null) handler(this, eError);
            }
        }

        /// <summary>Downloads the backup list of the kinds in wKind (TModifyMethods flags) to szLocalFile;
        /// pFile is the download's handle, and callback gets it with 0 or the error when the list is there.</summary>
        public static void GetBackupList(ref IntPtr pFile, uint wKind, string szLocalFile, OCAPITCPFileDownloadStoppedEventHandler callback)
        {
            pFile = new IntPtr(Interlocked.Increment(ref m_nLastListHandle));
            ListWriter writer = new ListWriter(pFile, Cnc.LocalPath(szLocalFile), BackupList(wKind), callback);
            Thread thread = new Thread(new ThreadStart(writer.Run));
            thread.IsBackground = true;
            thread.Start();
        }

        private static string BackupList(uint wKind)
        {
            string szShared = Cnc.LookupDirs("Shared");
            string szSystem = Cnc.LookupCncDirs("System");
            string szUser = Cnc.LookupCncDirs("RegDir");
            StringBuilder list = new StringBuilder();
            if (Has(wKind, TModifyMethods.Ladder))
            {
                list.Append("[PLC]\r\n");
                ListFile(list, szSystem + "\\Ladder\\cnc.lad");
                ListResStrings(list, szShared + "\\OCRes", "AlarmPLC_");
            }
            if (Has(wKind, TModifyMethods.Param))
            {
                list.Append("[Parameter]\r\n");
                ListFile(list, szSystem + "\\Data\\param.dat");
            }
            // The parameter extensions' files lie in OCRes: the section lists none.
            if (Has(wKind, TModifyMethods.ParamExt)) list.Append("[ParameterExt]\r\n");
            if (Has(wKind, TModifyMethods.Macro))
            {
                list.Append("[Macro]\r\n");
                ListDir(list, szSystem + "\\Macro", "*", true);
                ListResStrings(list, szShared + "\\OCRes", "AlarmMacro_");
            }
            if (Has(wKind, TModifyMethods.Registry))
            {
                list.Append("[Registry]\r\n");
                ListFile(list, szUser + "\\Registry.dat");
            }
            if (Has(wKind, TModifyMethods.OPLog))
            {
                list.Append("[OPLog]\r\n");
                ListDir(list, szUser, "OPLog.*", false);
            }
            // No drive is connected, so there are no drive parameters to list.
            if (Has(wKind, TModifyMethods.DriverParam)) list.Append("[DriverParam]\r\n");
            if (Has(wKind, TModifyMethods.MODPV_MOD_DIR_OCRES))
            {
                list.Append("[OCRes]\r\n");
                ListDir(list, szShared + "\\OCRes", "*", true);
            }
            if (Has(wKind, TModifyMethods.BackupSysData))
            {
                list.Append("[SysData]\r\n");
                ListDir(list, szSystem + "\\SysData", "*", true);
            }
            return list.ToString();
        }

        private static bool Has(uint wKind, TModifyMethods eKind)
        {
            return (wKind & (uint)eKind) != 0;
        }

        private static void ListFile(StringBuilder list, string szFile)
        {
            if (File.Exists(Cnc.LocalPath(szFile))) list.Append(szFile + "\r\n");
        }

        /// <summary>Each resource folder's String\&lt;prefix&gt;&lt;folder&gt;.xml, the Common folder's named COM.</summary>
        private static void ListResStrings(StringBuilder list, string szResRoot, string szPrefix)
        {
            DirectoryInfo root = new DirectoryInfo(Cnc.LocalPath(szResRoot));
            if (!root.Exists) return;
            foreach (DirectoryInfo dir in root.GetDirectories())
            {
                string szName = string.Equals(dir.Name, "Common", StringComparison.OrdinalIgnoreCase) ? "COM" : dir.Name;
                ListFile(list, szResRoot + "\\" + dir.Name + "\\String\\" + szPrefix + szName + ".xml");
            }
        }

        private static void ListDir(StringBuilder list, string szDir, string szPattern, bool bSubDirs)
        {
            string szLocal = Cnc.LocalPath(szDir);
            if (!Directory.Exists(szLocal)) return;
            string[] files = Directory.GetFiles(szLocal, szPattern, bSubDirs ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
            Array.Sort(files, StringComparer.OrdinalIgnoreCase);
            foreach (string szFile in files)
                list.Append(szDir + "\\" + szFile.Substring(szLocal.Length).TrimStart('/', '\\').Replace('/', '\\') + "\r\n");
        }

        private sealed class ListWriter
        {
            private readonly IntPtr m_pFile;
            private readonly string m_szTarget;
            private readonly string m_szList;
            private readonly OCAPITCPFileDownloadStoppedEventHandler m_Callback;

            public ListWriter(IntPtr pFile, string szTarget, string szList, OCAPITCPFileDownloadStoppedEventHandler callback)
            {
                m_pFile = pFile;
                m_szTarget = szTarget;
                m_szList = szList;
                m_Callback = callback;
            }

            public void Run()
            {
                ushort nError = (ushort)TErrorCode.TEC_NoError;
                try
                {
                    string szDir = Path.GetDirectoryName(m_szTarget);
                    if (szDir.Length > 0) Directory.CreateDirectory(szDir);
                    File.WriteAllText(m_szTarget, m_szList);
                }
                catch (Exception)
                {
                    nError = (ushort)TErrorCode.E_Sys_Ethernet_ConnectionAborted;
                }
                if (m_Callback != null) m_Callback(m_pFile, nError);
            }
        }

        /// <summary>One file copied on a thread of its own, its progress in bytes.</summary>
        private sealed class Copier
        {
            public delegate void DoneHandler(TErrorCode eError);

            private readonly string m_szFrom;
            private readonly string m_szTo;
            private readonly DoneHandler m_Done;
            private long m_nTotal;
            private long m_nDone;
            private volatile bool m_bCancel;

            private Copier(string szFrom, string szTo, DoneHandler done)
            {
                m_szFrom = szFrom;
                m_szTo = szTo;
                m_Done = done;
            }

            /// <summary>Starts copying; null when the source is missing.</summary>
            public static Copier Start(string szSource, string szTarget, DoneHandler done)
            {
                FileInfo source = new FileInfo(Cnc.LocalPath(szSource));
                if (!source.Exists) return null;
                Copier copier = new Copier(source.FullName, Cnc.LocalPath(szTarget), done);
                copier.m_nTotal = source.Length;
                Thread thread = new Thread(new ThreadStart(copier.Run));
                thread.IsBackground = true;
                thread.Start();
                return copier;
            }

            public uint Total
            {
                get { return (uint)Interlocked.Read(ref m_nTotal); }
            }

            public uint Done
            {
                get { return (uint)Interlocked.Read(ref m_nDone); }
            }

            public void Cancel()
            {
                m_bCancel = true;
            }

            private void Run()
            {
                TErrorCode eError = TErrorCode.TEC_NoError;
                try
                {
                    string szTo = Path.GetFullPath(m_szTo);
                    if (string.Equals(m_szFrom, szTo, StringComparison.OrdinalIgnoreCase))
                    {
                        Interlocked.Exchange(ref m_nDone, m_nTotal);
                    }
                    else
                    {
                        string szDir = Path.GetDirectoryName(szTo);
                        if (szDir.Length > 0) Directory.CreateDirectory(szDir);
                        using (FileStream src = new FileStream(m_szFrom, FileMode.Open, FileAccess.Read))
                        using (FileStream dst = new FileStream(szTo, FileMode.Create, FileAccess.Write))
                        {
                            byte[] buffer = new byte[65536];
                            int nRead;
                            while ((nRead = src.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                if (m_bCancel) return;
                                dst.Write(buffer, 0, nRead);
                                Interlocked.Add(ref m_nDone, nRead);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    eError = TErrorCode.E_Sys_Ethernet_ConnectionAborted;
                }
                if (!m_bCancel) m_Done(eError);
            }
        }
    }
}
