/*
 * Installs system images and boot pictures, and swaps staged program files into place on a
 * controller whose storage root is \DiskC. On ARM, the image install, the boot-picture format
 * check and the boot-picture write each launch ImgUpdate.exe with a one-letter command and the
 * file path. Each then blocks until that process exits and casts its exit code to ErrorCode. On
 * x86 the image or bitmap is copied straight to its target file. Only ARMImage uses the two static
 * fields, which hold a progress window running on a second thread. NeedReboot, SB and
 * CheckFlagAndReboot act on marker and staged files left in \DiskC.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon.Install_Backup
{
    public class Upgrade
    {
        #region Private ConstString
        /// <summary>
        /// Win32 WAIT_TIMEOUT result of WaitForSingleObject. Each wait loop here keeps polling
        /// while this comes back and stops on any other result, including a failed wait.
        /// </summary>
        private const int m_WAIT_TIMEOUT = 0x00000102;
        #endregion

        #region Private Member
        /// <summary>
        /// Set by StartProgress on the progress thread, so ARMImage may see null until that thread
        /// has built the form; every use checks for null first.
        /// </summary>
        private static Frm_ProgressBox m_ProgressBoxEntry;
        /// <summary>
        /// Non-null only while ARMImage runs an upgrade; the null check there keeps a second window
        /// thread from being started.
        /// </summary>
        private static Thread m_ProgressMsgThread;
        #endregion

        #region Private ctor
        /// <summary>
        /// Private so the class is used only through its static members.
        /// </summary>
        private Upgrade() { }
        #endregion

        #region Public method

        /// <summary>
        /// A marker file \DiskC\Reboot.img asks for a restart. It is deleted and the write is
        /// flushed before the dialog opens, so the marker is gone on disk by the time the device
        /// restarts and the next check does not ask again.
        /// </summary>
        public static void CheckFlagAndReboot()
        {
            if (File.Exists(@"\DiskC\Reboot.img"))
            {
                File.Delete(@"\DiskC\Reboot.img");
                Disk.WaitFileWriteBackDisk();
                ShowRestartDialog();
            }
        }

        /// <summary>
        /// Names that NK.IsSupportImage refuses get ERR_IMG_NOSUPPORT and no process is started.
        /// Otherwise the result is the helper's exit code, ERR_CREATE_PROC when the launch fails,
        /// or ERR_EXCEPTION_IMG_UPDATE when a call throws.
        /// </summary>
        public static ErrorCode ARMImage(string szImageName)
        {
            ErrorCode retTmp = ErrorCode.ERR_IMG_UPGRADE;

            // Only the lower-cased file name is checked, not the directory.
            if (NK.IsSupportImage(Path.GetFileName(szImageName).ToLower()))
            {
                if (null == m_ProgressMsgThread)
                {
                    m_ProgressMsgThread = new Thread(StartProgress);
                    m_ProgressMsgThread.Start();
                }

                try
                {
                    int intExitCode = -1;
                    WinApi.PROCESS_INFORMATION pProcInfo = new WinApi.PROCESS_INFORMATION();
                    // A return value of 1 is taken as a successful launch; any other value leads
                    // to ERR_CREATE_PROC.
                    int intRetVal = WinApi.CreateProcess(@"\DiskC\Shared\Dotnet\ImgUpdate.exe", @"U " + szImageName, IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, pProcInfo);
                    if (intRetVal == 1)
                    {
                        int nPbValue = 0;
                        // Each wait blocks up to 0x12c = 300 ms, so the bar advances about once
                        // per 300 ms. After 10 timeouts it shows 10, and from the 99th timeout it
                        // stays at 99 until the process ends.
                        while (WinApi.WaitForSingleObject(pProcInfo.hProcess, 0x12c) == m_WAIT_TIMEOUT)
                        {
                            if (m_ProgressBoxEntry != null)
                            {
                                // Capped at 99 so the bar never reads complete while the helper
                                // still runs; the finally block sets 100.
                                if (nPbValue < 99)
                                    ++nPbValue;
                                m_ProgressBoxEntry.Update(OpenCNC.ResMap.Lookup("MMI::Setup::ImgUpgrade::DontTouch"), nPbValue);
                            }
                        };

                        WinApi.GetExitCodeProcess(pProcInfo.hProcess, out intExitCode);
                        // Exit code 0 becomes SUCCESS; a code with no named member still casts to
                        // an unnamed ErrorCode value.
                        retTmp = (ErrorCode)intExitCode;
                    }
                    else
                    {
                        retTmp = ErrorCode.ERR_CREATE_PROC;
                    }
                }
                catch
                {
                    retTmp = ErrorCode.ERR_EXCEPTION_IMG_UPDATE;
                }
                finally
                {
                    // Runs on success, failure or exception, so the window always ends at 100
                    // before its thread is stopped.
                    if (m_ProgressBoxEntry != null)
                        m_ProgressBoxEntry.Update(OpenCNC.ResMap.Lookup("MMI::Setup::ImgUpgrade::DontTouch"), 100);
                }

                m_ProgressMsgThread.Abort();
                // Cleared so the next call starts a new window thread.
                m_ProgressMsgThread = null;
            }
            else
            {
                retTmp = ErrorCode.ERR_IMG_NOSUPPORT;
            }

            return retTmp;
        }

        /// <summary>
        /// Only on ARM is the bitmap checked by the helper with the C command; elsewhere SUCCESS is
        /// returned without reading the file. ERR_CREATE_PROC marks a failed launch.
        /// </summary>
        public static ErrorCode PrevCheckARMBootPicFormat(string szBMPName)
        {
            ErrorCode retTmp = ErrorCode.ERR_BMP_FORMAT;
            if (Platform.isARM)
            {
                int intExitCode = -1;
                WinApi.PROCESS_INFORMATION pProcInfo = new WinApi.PROCESS_INFORMATION();
                int intRetVal = WinApi.CreateProcess(@"\DiskC\Shared\Dotnet\ImgUpdate.exe", @"C " + szBMPName, IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, pProcInfo);
                if (intRetVal == 1)
                {
                    // Blocks in 300 ms waits, with no UI update, until the helper exits.
                    do { } while (WinApi.WaitForSingleObject(pProcInfo.hProcess, 0x12c) == m_WAIT_TIMEOUT);
                    WinApi.GetExitCodeProcess(pProcInfo.hProcess, out intExitCode);
                    retTmp = (ErrorCode)intExitCode;
                }
                else
                {
                    retTmp = ErrorCode.ERR_CREATE_PROC;
                }
            }
            else
            {//WEC7 skip this, if SUCCESS means can write to NK.bin
                retTmp = ErrorCode.SUCCESS;
            }

            return retTmp;
        }

        public static ErrorCode ARMBootPicture(string szBMPName)
        {
            int intExitCode = -1;
            ErrorCode retTmp = ErrorCode.ERR_BMP_UNKOWN_SIZE;
            WinApi.PROCESS_INFORMATION pProcInfo = new WinApi.PROCESS_INFORMATION();
            int intRetVal = WinApi.CreateProcess(@"\DiskC\Shared\Dotnet\ImgUpdate.exe", @"I " + szBMPName, IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, pProcInfo);
            if (intRetVal == 1)
            {
                do { } while (WinApi.WaitForSingleObject(pProcInfo.hProcess, 0x12c) == m_WAIT_TIMEOUT);
                WinApi.GetExitCodeProcess(pProcInfo.hProcess, out intExitCode);
                retTmp = (ErrorCode)intExitCode;
            }
            else
            {
                retTmp = ErrorCode.ERR_CREATE_PROC;
            }

            return retTmp;
        }

        /// <summary>
        /// The new image always goes to \DiskC\NK.bin through the shared copy box. The two branches
        /// differ only in the last CopyTo flag and in exception handling: an exception in the first
        /// branch leaves ERR_IMG_UPGRADE, while one in the second reaches the caller.
        /// </summary>
        public static ErrorCode X86Image(string szImageName)
        {
            ErrorCode retTmp = ErrorCode.ERR_IMG_UPGRADE;

            if (NK.IsSupportImage(Path.GetFileName(szImageName).ToLower()))
            {
                //Estimate if need backup old NK
                UInt64 needSpace = Disk.GetSize(szImageName) + Disk.File.GetSize(@"\DiskC\NK.bin");
                // Example: a 40 MB image plus a 38 MB current NK.bin need 78 MB; with 60 MB free,
                // the first branch is taken.
                if (needSpace > Disk.GetFreeSpace(@"\DiskC"))
                {
                    try
                    {
                        if (DiskUI.m_FileCopyBox.CopyTo(szImageName, @"\DiskC\NK.bin", false, false))
                            retTmp = ErrorCode.SUCCESS;
                    }
                    catch { }
                }
                else
                {
                    if (DiskUI.m_FileCopyBox.CopyTo(szImageName, @"\DiskC\NK.bin", false, true))
                        retTmp = ErrorCode.SUCCESS;
                }
            }
            else
            {
                retTmp = ErrorCode.ERR_IMG_NOSUPPORT;
            }

            return retTmp;
        }

        /// <summary>
        /// Any failure of SafeCopy to \DiskC\Bootcepc.bmp yields ERR_WRITE_DEV.
        /// </summary>
        public static ErrorCode X86BootPicture(string szBMPName)
        {
            ErrorCode retTmp = ErrorCode.ERR_WRITE_DEV;

            if (Disk.File.SafeCopy(szBMPName, @"\DiskC\Bootcepc.bmp"))
                retTmp = ErrorCode.SUCCESS;

            return retTmp;
        }

        /// <summary>
        /// Swaps a staged SB.new into SB.exe, and does nothing when SB.new is absent. Old leftovers
        /// are removed first. The current SB.exe then moves to SB.del, or to SB.del2 if SB.del
        /// survived its removal, so a leftover that could not be deleted is never the move target.
        /// </summary>
        public static void SB()
        {
            string tmpNew = @"\DiskC\SB.new";
            string tmpDel = @"\DiskC\SB.del";
            string tmpDel2 = @"\DiskC\SB.del2";
            string tmpOrg = @"\DiskC\SB.exe";

            Disk.File.CheckAndRemove(tmpDel);
            Disk.File.CheckAndRemove(tmpDel2);
            if (File.Exists(tmpNew))
            {
                if (File.Exists(tmpOrg))
                {
                    if (!File.Exists(tmpDel))
                    {
                        Disk.File.CheckAndMove(tmpOrg, tmpDel);
                    }
                    else
                    {
                        Disk.File.CheckAndMove(tmpOrg, tmpDel2);
                    }
                }
                // Runs even when no SB.exe existed, making SB.new the first SB.exe.
                Disk.File.CheckAndMove(tmpNew, tmpOrg);
            }
        }

        /// <summary>
        /// Both checks are called in order whatever the first returns, since each also moves or
        /// removes files. The result is true when either reports a change.
        /// </summary>
        public static bool NeedReboot()
        {
            bool rtnFlag = false;
            if (Upgrade_KbdHID())
                rtnFlag = true;
            if (Upgrade_OpenInstaller())
                rtnFlag = true;

            return rtnFlag;
        }

        /// <summary>
        /// TopMost keeps the modal restart dialog above other windows.
        /// </summary>
        public static void ShowRestartDialog()
        {
            new frmReboot() { TopMost = true }.ShowDialog();
        }
        #endregion

        #region Private method
        /// <summary>
        /// Runs on the thread started by ARMImage. Application.Run gives the window its own message
        /// loop, so it keeps painting while ARMImage blocks on the helper process; the call returns
        /// only when the form closes or the thread ends.
        /// </summary>
        private static void StartProgress()
        {
            m_ProgressBoxEntry = new Frm_ProgressBox();
            m_ProgressBoxEntry.ControlBox = false;
            m_ProgressBoxEntry.Activate();
            System.Windows.Forms.Application.Run(m_ProgressBoxEntry);
        }

        //must check this, or after update image the keypad will stop work by HidDevice (already removed driver and not reinit yet)
        private static bool Upgrade_KbdHID()
        {
            // On ARM, swaps a staged KbdHID2.dll into KbdHID.dll. Leftover .del and .CRC files are
            // removed first; if .del survives that removal, true is returned at once and nothing
            // else changes.
            if (Platform.isARM)
            {
                Disk.File.CheckAndRemove(@"\DiskC\OpenCNC\Bin\KbdHID.del");
                Disk.File.CheckAndRemove(@"\DiskC\OpenCNC\Bin\KbdHID.CRC");

                if (File.Exists(@"\DiskC\OpenCNC\Bin\KbdHID.del"))
                    return true;

                if (File.Exists(@"\DiskC\OpenCNC\Bin\KbdHID2.dll"))
                {
                    if (File.Exists(@"\DiskC\OpenCNC\Bin\KbdHID.dll"))
                    {
                        // The CRC of the installed driver is taken from a copy in KbdHID.CRC,
                        // which is removed again on the next call.
                        Disk.File.SafeCopy(@"\DiskC\OpenCNC\Bin\KbdHID.dll", @"\DiskC\OpenCNC\Bin\KbdHID.CRC");
                        string tmpCRC = "";
                        string tmp1CRC = "";
                        Disk.File.GetCRC(@"\DiskC\OpenCNC\Bin\KbdHID.CRC", ref tmpCRC);
                        Disk.File.GetCRC(@"\DiskC\OpenCNC\Bin\KbdHID2.dll", ref tmp1CRC);

                        // A matching CRC means the staged driver is already installed, so the
                        // staged file is dropped and false is returned. Otherwise the current
                        // driver is moved aside to .del, the staged one takes its name, and true
                        // is returned.
                        if (tmpCRC == tmp1CRC)
                        {
                            Disk.File.CheckAndRemove(@"\DiskC\OpenCNC\Bin\KbdHID2.dll");
                            return false;
                        }
                        else
                        {
                            Disk.File.CheckAndMove(@"\DiskC\OpenCNC\Bin\KbdHID.dll", @"\DiskC\OpenCNC\Bin\KbdHID.del");
                        }
                    }
                    // Also reached when no KbdHID.dll exists, so the staged file simply becomes
                    // the driver.
                    Disk.File.CheckAndMove(@"\DiskC\OpenCNC\Bin\KbdHID2.dll", @"\DiskC\OpenCNC\Bin\KbdHID.dll");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Compares the CRCs of the installed OpenInstaller.exe and a staged OpenInstaller.new.
        /// Equal CRCs remove the staged file; different ones rename it over the installed one.
        /// </summary>
        private static bool Upgrade_OpenInstaller()
        {
            if (!File.Exists(@"\DiskC\Shared\Dotnet\OpenInstaller.new"))
                return false;

            string tmpCRC = "";
            string tmp1CRC = "";
            Disk.File.GetCRC(@"\DiskC\Shared\Dotnet\OpenInstaller.exe", ref tmpCRC);
            Disk.File.GetCRC(@"\DiskC\Shared\Dotnet\OpenInstaller.new", ref tmp1CRC);

            if (tmpCRC == tmp1CRC)
            {
                Disk.File.CheckAndRemove(@"\DiskC\Shared\Dotnet\OpenInstaller.new");
                return false;
            }
            else
            {
                Disk.File.SafeRename(@"\DiskC\Shared\Dotnet\OpenInstaller.new", @"\DiskC\Shared\Dotnet\OpenInstaller.exe");
            }
            return false;
        }

        #endregion

        #region Local Type and Common used function

        /// <summary>
        /// Codes returned by the methods above. On ARM most come straight from the helper's exit
        /// code by cast, so these values must match the codes it returns. SUCCESS and PASS share
        /// the value 0, and ERR_CREATE_PROC and ERR_EXCEPTION_IMG_UPDATE are set only in this
        /// class.
        /// </summary>
        public enum ErrorCode
        {
            SUCCESS = 0,
            PASS = SUCCESS,
            ERR_CREATE_PROC = 1,
            ERR_EXCEPTION_IMG_UPDATE = 2,
            ERR_INVALID_HANDLE = unchecked(0x1000001),
            ERR_OPEN_FILE = unchecked(0x10000004),
            ERR_FILE_TYPE = unchecked(0x10000005),
            ERR_READ_FILE = unchecked(0x10000006),
            ERR_WRITE_FILE = unchecked(0x10000007),
            ERR_CHECKSUM_FAULT = unchecked(0x10000008),
            ERR_INVALID_TOC = unchecked(0x10000009),
            ERR_CREATE_DEV = unchecked(0x1000000A),
            ERR_READ_DEV = unchecked(0x1000000B),
            ERR_WRITE_DEV = unchecked(0x1000000C),
            ERR_ERASE_DEV = unchecked(0x1000000D),
            ERR_GET_DEV_INFO = unchecked(0x1000000E),
            ERR_BOOTSECTION = unchecked(0x1000000F),
            ERR_IMG_SIZE = unchecked(0x10000010),
            ERR_INVALID_CMD = unchecked(0x10000020),
            ERR_IMG_NOSUPPORT = unchecked(0x10000030),
            ERR_BMPSECTION = unchecked(0x10000060),
            ERR_BMP_MORE_SIZE = unchecked(0x10000070),
            ERR_BMP_UNKOWN_SIZE = unchecked(0x10000080),
            ERR_BMP_FORMAT = unchecked(0x10000090),
            ERR_BMP_WIDTH = unchecked(0x100000A0),
            ERR_BMP_HEIGHT = unchecked(0x100000B0),
            ERR_BMP_PIXEL = unchecked(0x100000C0),
            ERR_BMP_DATA_SIZE = unchecked(0x100000D0),
            ERR_OLD_NKVER = unchecked(0x10000100),
            ERR_IMG_UPGRADE = unchecked(0x20000001)
        };

        #endregion
    }
}
