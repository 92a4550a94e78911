/*
 * Declares P/Invoke signatures for Windows CE system calls in coredll.dll, plus ScanVolumeEx from
 * fatutil.dll, along with the flag and index constants those calls take and one class that the
 * process call fills. Every member is static, so callers use the entry points directly. Handles
 * returned by the find, open and create calls stay owned by the caller and go back through the
 * matching close call. UartWriteLine is the one managed helper: it formats a line and sends it to
 * the kernel debug output.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Calleno.MMICommon
{
    /// <summary>
    /// WinAPI WrapperJ.
    /// </summary>
    public class WinApi
    {
        #region Common

        public const uint LMEM_FIXED    = 0x0000;
        public const uint LMEM_MOVEABLE = 0x0002;
        public const uint LMEM_ZEROINIT = 0x0040;
        /// <summary>
        /// Equals 0x0040. LMEM_FIXED contributes no bits, so LPTR is fixed memory that LocalAlloc
        /// zero-fills.
        /// </summary>
        public const uint LPTR          = (LMEM_FIXED | LMEM_ZEROINIT);

        /// <summary>
        /// These negative offsets are passed as nIndex to GetWindowLong and SetWindowLong to pick a
        /// window attribute. Extra window bytes use offsets of zero or more instead.
        /// </summary>
        public const int GWL_WNDPROC    = -4;
        public const int GWL_HINSTANCE  = -6;
        public const int GWL_HWNDPARENT = -8;
        public const int GWL_STYLE      = -16;
        public const int GWL_EXSTYLE    = -20;
        public const int GWL_USERDATA   = -21;
        public const int GWL_ID         = -12;

        public const uint WS_POPUP      = 0x80000000;
        public const uint WS_BORDER     = 0x00800000;
        public const uint WS_CHILD      = 0x40000000;
        public const uint WS_VISIBLE    = 0x10000000;
        public const uint WS_CAPTION    = 0x00C00000;
        /// <summary>
        /// Typed uint while PostMessage and SendMessage take IntPtr, so a caller must convert it.
        /// WM_FONTCHANGE is the message customarily broadcast after AddFontResource or
        /// RemoveFontResource changes the font table.
        /// </summary>
        public const uint HWND_BROADCAST= 0xffff;

        public const int WM_FONTCHANGE = 0x001D;

        public const int GW_HWNDFIRST   = 0;
        public const int GW_HWNDLAST    = 1;
        public const int GW_HWNDNEXT    = 2;
        public const int GW_HWNDPREV    = 3;
        public const int GW_OWNER       = 4;
        public const int GW_CHILD       = 5;

        public const int KEYEVENTF_EXTENDEDKEY = 0x0001; //Key down flag
        public const int KEYEVENTF_KEYUP = 0x0002; //Key up flag
        public const int MEF_LEFTDOWN   = 0x00000002;
        public const int MEF_LEFTUP     = 0x00000004;

        #endregion

        #region Memory management.

        /// <summary>
        /// LocalAlloc returns IntPtr.Zero on failure. A block it returns is released with
        /// LocalFree, which returns IntPtr.Zero on success and the handle back on failure.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern IntPtr LocalAlloc(
            uint uFlags,
            int uBytes
            );

        [DllImport("coredll.dll")]
        public static extern IntPtr LocalFree(
            IntPtr hMem
            );

        // returns 0 if failed or never allocated
        [DllImport("coredll.dll")]
        public static extern IntPtr LocalReAlloc(
            IntPtr hMem,
            int uBytes,
            uint uFlags
            );

        #endregion

        #region Time and date.

        /// <summary>
        /// The SYSTEMTIME is passed as an unmanaged pointer, so the caller marshals the structure
        /// first. The FILETIME comes back as one 64-bit count of 100-nanosecond intervals, and a
        /// zero return means failure.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern int SystemTimeToFileTime(
            IntPtr lpSystemTime,
            ref long lpFileTime
            );

        #endregion

        #region Time and date.

        /// <summary>
        /// SetLastError lets the caller read the failure code with Marshal.GetLastWin32Error after
        /// these calls.
        /// </summary>
        [DllImport("Coredll.dll", SetLastError = true)]
        public static extern bool GetLocalTime(ref WinApiStruct.SystemTime lpSystemTime);

        [DllImport("Coredll.dll", SetLastError = true)]
        public static extern bool SetLocalTime(ref WinApiStruct.SystemTime lpSystemTime);

        #endregion

        #region File & Directory functions.

        /// <summary>
        /// Bound by name to the wide-character entry point. On failure the returned handle is
        /// INVALID_HANDLE_VALUE (-1), not zero, and a valid search handle must be released with
        /// FindClose.
        /// </summary>
        [DllImport("Coredll.dll", EntryPoint = "FindFirstFileW", SetLastError = true)]
        public static extern IntPtr FindFirstFile(string lpFileName,
            ref WinApiStruct.WIN32_FIND_DATA lpFindFileData);

        [DllImport("Coredll.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool FindClose(IntPtr hFindFile);

        #endregion

        #region Global memory status.

        [DllImport("Coredll.dll")]
        public static extern void GlobalMemoryStatus(out WinApiStruct.MemoryStatus status);
        #endregion

        #region Window functions.

        /// <summary>
        /// Queues the message and returns without waiting, so the result only reports whether
        /// posting succeeded. SendMessage below waits for the window procedure to handle the
        /// message.
        /// </summary>
        [DllImport("coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("coredll.dll")]
        public static extern IntPtr GetWindow(IntPtr hwnd,
            int wCmd);

        /// <summary>
        /// cch is the buffer size in characters including the terminating null, so the
        /// StringBuilder needs at least that capacity. The return is the number of characters
        /// copied, or zero when there is no text or on error.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "GetWindowTextW")]
        public static extern int GetWindowText(IntPtr hwnd,
            System.Text.StringBuilder sb,
            int cch);

        /// <summary>
        /// Passing null for either argument leaves that criterion unchecked. The result is
        /// IntPtr.Zero when no window matches.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "FindWindowW")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("coredll.dll", EntryPoint = "CreateWindowExW")]
        public static extern IntPtr CreateWindowEx(
            int dwExStyle,
            string ClassName,
            string WindowName,
            uint dwStyle,
            int X,
            int Y,
            int nWidth,
            int nHeight,
            IntPtr hParent,
            int hMenu,
            int hInstance,
            IntPtr lpParam);
        [DllImport("coredll.dll")]
        public static extern int SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        [DllImport("coredll.dll", EntryPoint = "SendMessageW")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr WParam, IntPtr LParam);

        /// <summary>
        /// Used with the GWL_ indices above. SetWindowLong returns the previous value, which lets a
        /// caller keep an old GWL_WNDPROC before replacing it.
        /// </summary>
        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong);
        #endregion

        #region Key board apis
        /// <summary>
        /// Synthesizes a keystroke
        /// </summary>
        /// <param name="bVk">Virtual key code (VK_XXX).</param>
        /// <param name="bScan">hardware scan code for the key. The supported scan code values depend on the current keyboard driver</param>
        /// <param name="dwFlags">Specifies various function options.</param>
        /// <param name="dwExtraInfo">Additional data to associate with the keystroke</param>
        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        public static extern void keybd_event(int bVk,
            int bScan,
            int dwFlags,
            int dwExtraInfo
        );

        #endregion

        #region Set focus.
        [DllImport("coredll.dll")]
        public static extern int     SetForegroundWindow(IntPtr hwnd);
        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr GetForegroundWindow();
        #endregion

        #region Disk

        /// <summary>
        /// All three counts come back in bytes. The first is what the calling thread may use, which
        /// can be lower than the total free space.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern bool GetDiskFreeSpaceEx(string directory, ref UInt64 lpFreeBytesAvailableToCaller, ref UInt64 lpTotalNumberOfBytes, ref UInt64 lpTotalNumberOfFreeBytes);

        #endregion

        #region NK
        /// <summary>
        /// 將字串輸出到監控
        /// </summary>
        /// <param name="strMsg"></param>
        [DllImport("coredll.dll")]
        public static extern void NKDbgPrintfW(string strMsg);
        #endregion

        #region 顯示相關
        /// <summary>
        /// 添加字型檔
        /// </summary>
        /// <param name="fontSource"></param>
        /// <returns></returns>
        [DllImport("coredll")]
        public static extern int AddFontResource([In(), MarshalAs(UnmanagedType.LPWStr)] string fontSource);
        [DllImport("coredll")]
        public static extern int RemoveFontResource([In(), MarshalAs(UnmanagedType.LPWStr)] string fontSource);
        #endregion

        #region Memory API
        /// <summary>
        /// On Windows CE these read and set how physical memory is split between the object store
        /// and program RAM. The amounts are counted in pages of pageSize bytes.
        /// </summary>
        [DllImport("coredll", SetLastError = true)]
        public static extern int GetSystemMemoryDivision(ref
        int storage, ref int ram, ref int pageSize);
        [DllImport("coredll", SetLastError = true)]
        public static extern int SetSystemMemoryDivision(int pages);
        #endregion

        #region Process
        /// <summary>
        /// 執行程式
        /// </summary>
        [DllImport("coredll", SetLastError = true)]
        public static extern int CreateProcess(
          string pszImageName,
          string pszCmdLine,
          IntPtr psaProcess,
          IntPtr psaThread,
          int fInheritHandles,
          int fdwCreate,
          IntPtr pvEnvironment,
          IntPtr pszCurDir,
          IntPtr psiStartInfo,
          PROCESS_INFORMATION pi);
        /// <summary>
        /// A class rather than a struct, so passing it by value to CreateProcess marshals a pointer
        /// and the callee fills the fields in place. Field order has to match the native layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public sealed class PROCESS_INFORMATION
        {
            /// <summary>
            /// These receive the new process and thread handles. The handles are released with
            /// CloseHandle.
            /// </summary>
            public IntPtr hProcess = IntPtr.Zero;
            public IntPtr hThread = IntPtr.Zero;
            public int dwProcessID;
            public int dwThreadID;
        };

        /// <summary>
        /// 等待程式結束
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="milliseconds"></param>
        /// <returns></returns>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int WaitForSingleObject(IntPtr handle, int milliseconds);

        /// <summary>
        /// 取得執行程式回傳
        /// </summary>
        /// <param name="ProcessHandle"></param>
        /// <param name="ExitCode"></param>
        /// <returns></returns>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool GetExitCodeProcess(IntPtr ProcessHandle, out int ExitCode);
        #endregion

        #region Power
        [DllImport("coredll.dll")]
        public static extern int SetSystemPowerState(string psState, int StateFlags, int Options);
        #endregion

        #region Mouse & Cursor
        /// <summary>
        /// Adjusts a display counter and returns its new value. The cursor shows only while the
        /// counter is zero or more, so each false call needs a matching true call to undo it.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern int ShowCursor(bool bShow);

        [DllImport("coredll.dll")]
        public static extern bool SetCursorPos(int X, int Y);

        [DllImport("coredll.dll")]
        public static extern void mouse_event(int dwFlags, int dx, int dy, int dwData, IntPtr dwExtraInfo);
        #endregion

        #region File Attribute
        [DllImport("coredll.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool DeleteFile(string path);

        [DllImport("coredll.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool SetFileAttributes(string path, int dwFileAttributes);

        /// <summary>
        /// The progress delegate is called back from native code during the copy. The delegate
        /// instance must therefore stay referenced until CopyFileEx returns.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool CopyFileEx(string lpExistingFileName, string lpNewFileName,Calleno.MMICommon.Tools.CopyProgress.Routine lpProgressRoutine, IntPtr lpData, ref bool pbCancel, int dwCopyFlags);
        #endregion

        #region Partition

        /// <summary>
        /// Partition enumeration works in steps: FindFirstPartition returns a search handle and the
        /// first TPartInfo, FindNextPartition fills the next one until it returns false, and
        /// FindClosePartition releases the search handle. Stores are enumerated with the same
        /// first, next, close pattern.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern IntPtr FindFirstPartition(IntPtr hStore, ref WinApiStruct.TPartInfo pInfo);
        [DllImport("coredll.dll")]
        public static extern bool FindNextPartition(IntPtr hSearch, ref WinApiStruct.TPartInfo pInfo);
        [DllImport("coredll.dll")]
        public static extern bool FindClosePartition(IntPtr hSearch);

        [DllImport("coredll.dll")]
        public static extern IntPtr FindFirstStore(ref WinApiStruct.TStoreInfo sInfo);
        [DllImport("coredll.dll")]
        public static extern bool FindNextStore(IntPtr hSearch, ref WinApiStruct.TStoreInfo sInfo);
        [DllImport("coredll.dll")]
        public static extern bool FindCloseStore(IntPtr hSearch);

        /// <summary>
        /// Returns a store handle used by the partition, format and dismount calls below. The
        /// handle is released with CloseHandle.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern IntPtr OpenStore(string szDeviceName);

        [DllImport("coredll.dll")]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("coredll.dll")]
        public static extern IntPtr OpenPartition(IntPtr hStore, string szPartitionName);

        [DllImport("coredll.dll")]
        public static extern bool MountPartition(IntPtr hPartition);

        [DllImport("coredll.dll")]
        public static extern bool DismountPartition(IntPtr hPartition);

        [DllImport("fatutil.dll")]
        public static extern int ScanVolumeEx(IntPtr hVolume, ref WinApiStruct.TScanParams pScanParams);

        [DllImport("coredll.dll")]
        public static extern bool FormatStore(IntPtr hStore);

        [DllImport("coredll.dll")]
        public static extern bool DismountStore(IntPtr hStore);

        [DllImport("coredll.dll")]
        public static extern bool CreatePartition(IntPtr hStore, string szPartitionName, Int64 nNumberSectors);

        #endregion

        #region File Version
        /// <summary>
        /// Version lookup runs in order. GetFileVersionInfoSize gives the buffer size (zero on
        /// failure), the caller allocates that many bytes, and GetFileVersionInfo fills the buffer.
        /// VerQueryValue then returns a pointer into that buffer, so the buffer must outlive any
        /// use of the result.
        /// </summary>
        [DllImport("coredll", SetLastError = true)]
        public static extern bool GetFileVersionInfo(string filename, int handle, int len, IntPtr buffer);

        [DllImport("coredll", SetLastError = true)]
        public static extern int GetFileVersionInfoSize(string filename, ref int handle);

        [DllImport("coredll", SetLastError = true)]
        public static extern bool VerQueryValue(IntPtr buffer, string subblock, ref IntPtr blockbuffer, ref Int32 len);

        #endregion

        #region File
        /// <summary>
        /// The handle comes back as an int, and INVALID_HANDLE_VALUE shows up as -1. The int
        /// overload of CloseHandle below releases it.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int CreateFile(string FileName, uint dwDesiredAccess, uint dwShareMode, uint lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, uint hTemplateFile);

        [DllImport("coredll.dll")]
        public static extern bool CloseHandle(int hObject);

        [DllImport("coredll.dll")]
        public unsafe static extern bool DeviceIoControl(int hDevice, int dwIoControlCode, int* InBuffer, int nInBufferSize, int* OutBuffer, int nOutBufferSize, int pBytesReturned, int pOverlapped);

        #endregion
        /// <summary>
        /// The arguments are applied with string.Format, and then every % is doubled because
        /// NKDbgPrintfW treats its string as a printf format. For example, UartWriteLine("{0}%",
        /// 50) sends "50%%\r\n", which prints as 50%. Braces in strFormat follow string.Format
        /// rules.
        /// </summary>
        public static void UartWriteLine(string strFormat, params object[] objs)
        {
            NKDbgPrintfW(string.Format(strFormat+"\r\n" , objs).Replace("%", "%%"));
        }
    }
}
