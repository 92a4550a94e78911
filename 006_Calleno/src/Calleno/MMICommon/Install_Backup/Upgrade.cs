/*
 * Installs a system image file in one of two ways and reports the outcome as an ErrorCode.
 * ARMImage starts an external updater process on the image and blocks while polling it. Meanwhile
 * it feeds a progress dialog that runs its own message loop on a second thread, and finally it
 * returns the process exit code. X86Image instead copies the image over \DiskC\NK.bin, choosing
 * the copy flags by comparing sizes with the free space on \DiskC. Both first reject names that
 * NK.IsSupportImage does not accept and return ERR_IMG_NOSUPPORT for them.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.Install_Backup
{
    public class Upgrade
    {
        /// <summary>
        /// ARMImage casts the updater's exit code straight into this type, so a returned value need
        /// not be one of the named members; SUCCESS is 0.
        /// </summary>
        public enum ErrorCode
        {
            SUCCESS = 0,
            ERR_CREATE_PROC = 0x00000001,
            ERR_EXCEPTION_IMG_UPDATE = 0x00000002,

            ERR_INVALID_HANDLE = 0x01000001,
            ERR_OPEN_FILE = 0x10000004,
            ERR_FILE_TYPE = 0x10000005,
            ERR_READ_FILE = 0x10000006,
            ERR_WRITE_FILE = 0x10000007,
            ERR_CHECKSUM_FAULT = 0x10000008,
            ERR_INVALID_TOC = 0x10000009,
            ERR_CREATE_DEV = 0x1000000A,
            ERR_READ_DEV = 0x1000000B,
            ERR_WRITE_DEV = 0x1000000C,
            ERR_ERASE_DEV = 0x1000000D,
            ERR_GET_DEV_INFO = 0x1000000E,
            ERR_BOOTSECTION = 0x1000000F,
            ERR_IMG_SIZE = 0x10000010,
            ERR_INVALID_CMD = 0x10000020,
            ERR_IMG_NOSUPPORT = 0x10000030,
            ERR_BMPSECTION = 0x10000060,
            ERR_BMP_MORE_SIZE = 0x10000070,
            ERR_BMP_UNKOWN_SIZE = 0x10000080,
            ERR_BMP_FORMAT = 0x10000090,
            ERR_BMP_WIDTH = 0x100000A0,
            ERR_BMP_HEIGHT = 0x100000B0,
            ERR_BMP_PIXEL = 0x100000C0,
            ERR_BMP_DATA_SIZE = 0x100000D0,
            ERR_OLD_NKVER = 0x10000100,
            ERR_IMG_UPGRADE = 0x20000001,
        }

        /// <summary>
        /// Matches the Win32 WAIT_TIMEOUT result of WaitForSingleObject, meaning the process was
        /// still running when the wait expired.
        /// </summary>
        private const int m_WAIT_TIMEOUT = 0x102;//258
        /// <summary>
        /// Assigned on the progress thread, so it can still be null for a moment after that thread
        /// starts; every use checks for null first.
        /// </summary>
        private static Frm_ProgressBox m_ProgressBoxEntry;
        private static Thread m_ProgressMsgThread;

        private Upgrade() { }

        /// <summary>
        /// Thread body: Application.Run blocks here, pumping messages for the progress dialog until
        /// ARMImage aborts this thread.
        /// </summary>
        private static void StartProgress()
        {
            m_ProgressBoxEntry = new Frm_ProgressBox();

            m_ProgressBoxEntry.ControlBox = false;
            m_ProgressBoxEntry.Activate();

            Application.Run(m_ProgressBoxEntry);
        }

        public static Upgrade.ErrorCode ARMImage(string szImageName)
        {
            Upgrade.ErrorCode RetError = Upgrade.ErrorCode.ERR_IMG_UPGRADE;

            if (NK.IsSupportImage(Path.GetFileName(szImageName).ToLower()))
            {
                // A new thread is started only when none exists; it is aborted and cleared at the
                // end of each supported-image run.
                if (m_ProgressMsgThread == null)
                {
                    m_ProgressMsgThread = new Thread(StartProgress);
                    m_ProgressMsgThread.Start();
                }

                try
                {
                    int ProcRetValue = -1;
                    WinApi.PROCESS_INFORMATION pi = new WinApi.PROCESS_INFORMATION();

                    // The image path follows the "U " argument on the command line; a return of 1
                    // counts as the process having been created.
                    int nRetVal = WinApi.CreateProcess("\\DiskC\\Shared\\Dotnet\\ImgUpdate.exe", "U " + szImageName,
                                                       IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, pi);

                    if (nRetVal == 1)
                    {
                        int iCount = 0;
                        // Each 300 ms timeout raises the percentage by one, capped at 99. After 3
                        // seconds the bar shows 10, and it stops rising after about 30 seconds;
                        // 100 is set only in the finally block.
                        while (WinApi.WaitForSingleObject(pi.hProcess, 300) == Upgrade.m_WAIT_TIMEOUT)
                        {
                            if (m_ProgressBoxEntry != null)
                            {
                                if (iCount < 99) 
                                    iCount ++;
                                m_ProgressBoxEntry.Update("映像檔安裝中,請勿操作機台(Installing, don't touch.)", iCount);
                            }
                        }

                        // Read only once the wait stops reporting a timeout, so the process has
                        // ended or the wait itself failed.
                        WinApi.GetExitCodeProcess(pi.hProcess, out ProcRetValue);
                        RetError = (Upgrade.ErrorCode)ProcRetValue;
                    }
                    else
                    {
                        RetError = Upgrade.ErrorCode.ERR_CREATE_PROC;
                    }
                }
                catch
                {
                    RetError = Upgrade.ErrorCode.ERR_EXCEPTION_IMG_UPDATE;
                }
                finally
                {
                    if (m_ProgressBoxEntry != null)
                    {
                        m_ProgressBoxEntry.Update("映像檔安裝中,請勿操作機台(Installing, don't touch.)", 100);
                    }
                }

                // Aborting ends Application.Run on the progress thread; clearing the field lets
                // the next call start a fresh thread.
                m_ProgressMsgThread.Abort();
                m_ProgressMsgThread = null;
            }
            else
            {
                RetError = Upgrade.ErrorCode.ERR_IMG_NOSUPPORT;
            }
            return RetError;
        }

        public static Upgrade.ErrorCode X86Image(string szImageName)
        {
            Upgrade.ErrorCode RetError = Upgrade.ErrorCode.ERR_IMG_UPGRADE;

            if (NK.IsSupportImage(Path.GetFileName(szImageName).ToLower()))
            {
                // Sum of the new image's size and the existing NK.bin's size, compared with the
                // free space on \DiskC to pick the copy flags.
                ulong ImgSize = Disk.GetSize(szImageName) + Disk.File.GetSize(@"\DiskC\NK.bin");

                if (ImgSize > Disk.GetFreeSpace(@"\DiskC"))
                {
                    try
                    {
                        // The two copy calls differ only in their fourth argument; a false return
                        // leaves the result at ERR_IMG_UPGRADE.
                        if (Disk.File.CopyFile(szImageName, @"\DiskC\NK.bin", false, false))
                        {
                            RetError = Upgrade.ErrorCode.SUCCESS;
                        }
                    }
                    catch
                    {
                        // An exception during the copy also yields ERR_IMG_UPGRADE, the starting
                        // value.
                        return RetError;
                    }
                }
                else
                {
                    if (Disk.File.CopyFile(szImageName, @"\DiskC\NK.bin", false, true))
                    {
                        RetError = Upgrade.ErrorCode.SUCCESS;
                    }
                }
            }
            else
            {
                RetError = Upgrade.ErrorCode.ERR_IMG_NOSUPPORT;
            }
            return RetError;
        }
    }//end class Upgrade
}//end namespace Calleno.MMICommon.Install_Backup
