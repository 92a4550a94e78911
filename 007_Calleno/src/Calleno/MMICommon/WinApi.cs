/*
 * P/Invoke declarations for Windows CE system calls from coredll, plus one from fatutil, with
 * constants for their flag and index arguments and one helper that writes formatted text to the
 * kernel debug output. Handles from these calls go back to the matching release call: LocalAlloc
 * to LocalFree, FindFirstFile to FindClose, the store and partition searches to their own close
 * functions, and opened stores, partitions and process handles to CloseHandle. Struct arguments
 * come from the WinApiStruct namespace, and all members are static, so nothing needs an instance.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

using Calleno.MMICommon.PlatformApiEnum;
using Calleno.MMICommon.PlatformEnum;
using Calleno.MMICommon.WinApiStruct;

namespace Calleno.MMICommon
{
    public class WinApi
    {
        #region WinApi Field

        //http://msdn.microsoft.com/en-us/library/windows/desktop/aa366730(v=vs.85).aspx
        public const UInt32 LMEM_FIXED = 0;
        public const UInt32 LMEM_MOVEABLE = 2;
        public const UInt32 LMEM_ZEROINIT = 64;
        /// <summary>
        /// LPTR is LMEM_FIXED | LMEM_ZEROINIT, 0 | 64 = 64: a fixed, zero-filled block whose return
        /// value is directly usable as a pointer.
        /// </summary>
        public const UInt32 LPTR = 64;

        // http://msdn.microsoft.com/en-us/library/ms633591(v=vs.85).aspx
        public const int GWL_WNDPROC = -4;
        public const int GWL_HINSTANCE = -6;
        public const int GWL_HWNDPARENT = -8;
        /// <summary>
        /// GWL_STYLE and GWL_EXSTYLE select the style words that GetWindowLong reads and
        /// SetWindowLong replaces.
        /// </summary>
        public const int GWL_STYLE = -16;
        public const int GWL_EXSTYLE = -20;
        public const int GWL_USERDATA = -21;
        public const int GWL_ID = -12;

        // http://msdn.microsoft.com/en-us/library/ms632600(VS.85).aspx
        public const uint WS_POPUP = 0x80000000;
        /// <summary>
        /// Style bits are uint so that WS_POPUP's 0x80000000 fits; they are OR-ed into the uint
        /// dwStyle of CreateWindowEx.
        /// </summary>
        public const uint WS_BORDER = 0x00800000;
        /// <summary>
        /// WS_CHILD and WS_POPUP are exclusive window kinds; a child window needs a parent handle
        /// in CreateWindowEx.
        /// </summary>
        public const uint WS_CHILD = 0x40000000;
        public const uint WS_VISIBLE = 0x10000000;
        /// <summary>
        /// WS_CAPTION contains WS_BORDER: 0x00C00000 = 0x00800000 | 0x00400000, so a caption test
        /// must check both bits.
        /// </summary>
        public const uint WS_CAPTION = 0x00C00000;

        // http://msdn.microsoft.com/en-us/library/ms644952.aspx
        public const uint HWND_BROADCAST = 0xffff;
        /// <summary>
        /// Broadcast after AddFontResource or RemoveFontResource, with HWND_BROADCAST as the
        /// target, so that top-level windows reload their font lists.
        /// </summary>
        public const int WM_FONTCHANGE = 29;

        // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/winui/winui/windowsuserinterface/windows/windowreference/windowfunctions/getwindow.asp
        public const int GW_HWNDFIRST = 0;
        public const int GW_HWNDLAST = 1;
        /// <summary>
        /// Starting from GW_HWNDFIRST and repeating GW_HWNDNEXT walks windows in Z order until
        /// GetWindow returns IntPtr.Zero.
        /// </summary>
        public const int GW_HWNDNEXT = 2;
        public const int GW_HWNDPREV = 3;
        public const int GW_OWNER = 4;
        public const int GW_CHILD = 5;

        // http://msdn.microsoft.com/en-us/library/ms646304(VS.85).aspx
        public const int KEYEVENTF_EXTENDEDKEY = 0x0001; // key down
        /// <summary>
        /// keybd_event presses a key when this bit is clear and releases it when set, so one
        /// keystroke takes two calls.
        /// </summary>
        public const int KEYEVENTF_KEYUP = 0x0002; //key up

        // http://msdn.microsoft.com/en-us/library/ms646260(VS.85).aspx
        public const int MEF_LEFTDOWN = 0x0002;
        /// <summary>
        /// A left click is MEF_LEFTDOWN followed by MEF_LEFTUP; as distinct bits, 0x2 and 0x4 can
        /// also be OR-ed into one mouse_event call.
        /// </summary>
        public const int MEF_LEFTUP = 0x0004;

        #endregion

        #region WinApi

        #region Memory

        /*
		 * document at http://msdn.microsoft.com/en-us/library/ms894056.aspx
		 */
        /// <summary>
        /// The LocalAlloc function allocates the specified number of bytes from the heap.
        /// </summary>
        /// <param name="uFlags">
        /// Specifies how to allocate memory. You can use the combination of the following flags.
        /// </param>
        /// <param name="uBytes">
        /// Specifies the number of bytes to allocate.
        /// If uBytes is zero and the uFlags parameter specifies the LMEM_MOVEABLE value,
        /// the return value is the handle to a memory object that is marked as discarded.
        /// If uBytes is zero and uFlags specifies the LMEM_FIXED value, the return value is NULL.
        /// </param>
        [System.Runtime.InteropServices.DllImport("coredll.dll")]
        public static extern IntPtr LocalAlloc(uint uFlags, int uBytes);

        /// <summary>
        /// The LocalFree function frees the specified local memory object and invalidates 
        /// its handle.
        /// </summary>
        /// <param name="hMem">Handle to the local memory object. This handle is returned by
        /// either the LocalAlloc or LocalReAlloc function. It is not safe to free memory
        /// allocated with GlobalAlloc.
        /// </param>
        [System.Runtime.InteropServices.DllImport("coredll.dll")]
        public static extern IntPtr LocalFree(IntPtr hMem);

        /// <summary>
        /// The argument order (hMem, uBytes, uFlags) differs from LocalAlloc. On failure it returns
        /// IntPtr.Zero, and the original hMem stays valid and must still be freed.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("coredll.dll")]
        public static extern IntPtr LocalReAlloc(IntPtr hMem, int uBytes, uint uFlags);

        #endregion

        #region Misc

        /// <summary>
        /// The Int64 receives a FILETIME as one 64-bit count of 100-nanosecond intervals; a nonzero
        /// return means success.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern Int32 SystemTimeToFileTime(IntPtr lpSystemTime, ref Int64 lpFileTime);

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why a declaration with that flag
        /// returned false.
        /// </summary>
        [DllImport("Coredll.dll", SetLastError = true)]
        public static extern bool GetLocalTime(ref SystemTime lpSystemTime);

        /// <summary>
        /// The whole struct is applied, so every field, not just the changed ones, must hold valid
        /// values.
        /// </summary>
        [DllImport("Coredll.dll", SetLastError = true)]
        public static extern bool SetLocalTime(ref SystemTime lpSystemTime);

        #region FileIO
        /// <summary>
        /// The first match is written into lpFindFileData. The returned search handle goes to
        /// FindClose, and INVALID_HANDLE_VALUE (-1) means no match or failure.
        /// </summary>
        [DllImport("Coredll.dll", EntryPoint = "FindFirstFileW", SetLastError = true)]
        public static extern IntPtr FindFirstFile(string lpFileName, ref WIN32_FIND_DATA lpFindFileData);

        [DllImport("Coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool FindClose(IntPtr hFindFile);

        #endregion

        #endregion

        #region Memory
        /// <summary>
        /// Fills MemoryStatus with memory figures; it returns nothing, so there is no failure code
        /// to check.
        /// </summary>
        [DllImport("Coredll.dll")]
        public static extern void GlobalMemoryStatus(out MemoryStatus status);
        #endregion

        #region GUI

        #region Windows

        /// <summary>
        /// Queues the message and returns at once, unlike SendMessage; a nonzero result means it
        /// was queued.
        /// </summary>
        [DllImport("coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public extern static int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// wCmd takes a GW_ constant; the result is IntPtr.Zero when no window is in that relation.
        /// </summary>
        [DllImport("coredll.dll")]
        public extern static IntPtr GetWindow(IntPtr hwnd, int wCmd);

        /// <summary>
        /// Copies at most cch - 1 characters plus a terminator, so sb needs a capacity of cch: with
        /// cch 256, up to 255 characters. Returns the count copied.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "GetWindowTextW")]
        public extern static int GetWindowText(IntPtr hwnd, StringBuilder sb, int cch);

        /// <summary>
        /// Either argument may be null to match any class or title; the result is IntPtr.Zero when
        /// nothing matches.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "FindWindowW")]
        static public extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// hMenu and hInstance are declared int, so handles are passed as ints; the result is
        /// IntPtr.Zero on failure.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "CreateWindowExW")]
        public extern static IntPtr CreateWindowEx(int dwExStyle, string ClassName, string WindowName, uint dwStyle, int X, int Y, int nWidth, int nHeight, IntPtr hParent, int hMenu, int hInstance, IntPtr lpParam);

        /// <summary>
        /// hWndInsertAfter sets the Z order, and uFlags chooses which of position, size and Z order
        /// to leave unchanged.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern int SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        /// <summary>
        /// Blocks until the target window procedure handles the message, then returns that
        /// procedure's result.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "SendMessageW")]
        extern static public IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr WParam, IntPtr LParam);

        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        public static extern System.IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

        /// <summary>
        /// Returns the previous value, which is needed to restore it later, as when GWL_WNDPROC is
        /// replaced.
        /// </summary>
        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        extern static public IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        /// <summary>
        /// bVk is a virtual-key code, and dwFlags takes the KEYEVENTF_ constants above.
        /// </summary>
        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        public static extern void keybd_event(int bVk, int bScan, int dwFlags, int dwExtraInfo);

        [DllImport("coredll.dll")]
        extern static public int SetForegroundWindow(IntPtr hwnd);

        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        extern static public IntPtr GetForegroundWindow();
        #endregion

        #endregion

        #region FileSystem
        /// <summary>
        /// Three byte counts come back through the ref arguments; free bytes available to the
        /// caller can be less than total free bytes.
        /// </summary>
        [DllImport("coredll.dll")]
        extern static public bool GetDiskFreeSpaceEx(string directory, ref ulong lpFreeBytesAvailableToCaller, ref ulong lpTotalNumberOfBytes, ref ulong lpTotalNumberOfFreeBytes);

        #endregion FileSystem

        #region Desktop

        #endregion

        #region DeBug

        /// <summary>
        /// The text is treated as a printf-style format, which is why UartWriteLine doubles every
        /// %.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern void NKDbgPrintfW(string strMsg);

        #endregion

        #region Font
        /// <summary>
        /// Returns the number of fonts added, or 0 on failure; WM_FONTCHANGE then tells other
        /// windows about the change.
        /// </summary>
        [DllImport("coredll")]
        public static extern int AddFontResource([In, MarshalAs(UnmanagedType.LPWStr)] string fontSource);

        [DllImport("coredll")]
        public static extern int RemoveFontResource([In, MarshalAs(UnmanagedType.LPWStr)] string fontSource);
        #endregion

        #region HW_Doc

        #region db_CON
        /// <summary>
        /// Reports how many pages go to object-store storage and to program RAM, plus the page size
        /// in bytes; for example, 4096 storage pages × 4096 bytes is 16 MB.
        /// </summary>
        [DllImport("coredll", SetLastError = true)]
        public static extern int GetSystemMemoryDivision(ref int storage, ref int ram, ref int pageSize);

        /// <summary>
        /// pages is the page count given to storage; the remainder goes to program RAM.
        /// </summary>
        [DllImport("coredll", SetLastError = true)]
        public static extern int SetSystemMemoryDivision(int pages);
        #endregion

        #region db_Process

        /// <summary>
        /// Returns nonzero on success; the process and thread handles it produces stay open until
        /// each is passed to CloseHandle.
        /// </summary>
        [DllImport("coredll", SetLastError = true)]
        public static extern int CreateProcess(
           string pszImageName, // pointer to name of executable module
           string pszCmdLine, // pointer to command line string
           IntPtr psaProcess, // pointer to process security attributes
           IntPtr psaThread, // pointer to thread security attributes
           int fInheritHandles, // handle inheritance flag
           int fdwCreate, // creation flags
           IntPtr pvEnvironment, // pointer to new environment block
           IntPtr pszCurDir, // pointer to current directory name
           IntPtr psiStartInfo, // pointer to STARTUPINFO
           PROCESS_INFORMATION pi // pointer to PROCESS_INFORMATION
        );

        /// <summary>
        /// milliseconds -1 waits without limit; it returns 0 when the object, such as an exited
        /// process, is signaled, and 0x102 on timeout.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int WaitForSingleObject(IntPtr handle, int milliseconds);

        /// <summary>
        /// Yields STILL_ACTIVE (259) while the process runs, so the real exit code is available
        /// only after a wait.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool GetExitCodeProcess(IntPtr ProcessHandle, out int ExitCode);

        /// <summary>
        /// Field order matches the native PROCESS_INFORMATION, two handles then two IDs; the
        /// handles start as IntPtr.Zero.
        /// </summary>
        public sealed class PROCESS_INFORMATION
        {
            public IntPtr hProcess = IntPtr.Zero;
            public IntPtr hThread = IntPtr.Zero;
            public int dwProcessID;
            public int dwThreadID;
        }

        #endregion
        #region db_Reset

        /// <summary>
        /// StateFlags holds power-state bits that pick the state when psState is null; a return of
        /// 0 means success.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern int SetSystemPowerState(string psState, int StateFlags, int Options);

        #endregion

        #region db_Cursor

        /// <summary>
        /// Adjusts a display counter rather than a flag: the cursor shows while the count is 0 or
        /// more, so true and false calls must balance.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern int ShowCursor(bool bShow);

        [DllImport("coredll.dll")]
        public static extern bool SetCursorPos(int X, int Y);

        /// <summary>
        /// dwFlags takes the MEF_ constants; dx and dy matter only when a move flag is set.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern void mouse_event(int dwFlags, int dx, int dy, int dwData, IntPtr dwExtraInfo);
        #endregion

        #region db_Volume
        #endregion API_Volume

        #region db_FileSystem
        /// <summary>
        /// Fails on read-only files, so the attribute may have to be cleared first with
        /// SetFileAttributes.
        /// </summary>
        [DllImport("coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool DeleteFile(string path);

        /// <summary>
        /// dwFileAttributes replaces the whole set; for example, 0x80 (normal) clears read-only.
        /// </summary>
        [DllImport("coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetFileAttributes(string path, int dwFileAttributes);
        #endregion

        #region db_pcard

        /// <summary>
        /// pInfo.cbSize must hold the struct size before the call; the search handle is walked with
        /// FindNextPartition and freed with FindClosePartition.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern IntPtr FindFirstPartition(IntPtr hStore, ref TPartInfo pInfo);

        [DllImport("coredll.dll")]
        public static extern bool FindNextPartition(IntPtr hSearch, ref TPartInfo pInfo);

        [DllImport("coredll.dll")]
        public static extern bool FindClosePartition(IntPtr hSearch);

        /// <summary>
        /// The same pattern applies here: set sInfo.cbSize first, walk the stores with
        /// FindNextStore, and release the handle with FindCloseStore.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern IntPtr FindFirstStore(ref TStoreInfo sInfo);

        [DllImport("coredll.dll")]
        public static extern bool FindNextStore(IntPtr hSearch, ref TStoreInfo sInfo);

        [DllImport("coredll.dll")]
        public static extern bool FindCloseStore(IntPtr hSearch);

        [DllImport("coredll.dll")]
        public static extern IntPtr OpenStore(string szDeviceName);

        /// <summary>
        /// This IntPtr overload serves store, partition and process handles, while the int overload
        /// serves the int handle from CreateFile.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("coredll.dll")]
        public static extern IntPtr OpenPartition(IntPtr hStore, string szPartitionName);

        [DllImport("coredll.dll")]
        public static extern bool MountPartition(IntPtr hPartition);

        [DllImport("coredll.dll")]
        public static extern bool DismountPartition(IntPtr hPartition);

        /// <summary>
        /// Imported from fatutil.dll, not coredll; hVolume identifies the volume to scan.
        /// </summary>
        [DllImport("fatutil.dll")]
        public static extern int ScanVolumeEx(IntPtr hVolume, ref TScanParams pScanParams);

        /// <summary>
        /// Erases every partition, and requires the store to be dismounted first.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern bool FormatStore(IntPtr hStore);

        [DllImport("coredll.dll")]
        public static extern bool DismountStore(IntPtr hStore);

        /// <summary>
        /// The size is in sectors, not bytes: 1 MB with 512-byte sectors is 1048576 / 512 = 2048.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern bool CreatePartition(IntPtr hStore, string szPartitionName, long nNumberSectors);
        #endregion

        #region db_File

        /// <summary>
        /// len comes from GetFileVersionInfoSize, and buffer must be that many bytes; VerQueryValue
        /// then reads items out of it.
        /// </summary>
        [DllImport("coredll", SetLastError = true)]
        public static extern bool GetFileVersionInfo(string filename, int handle, int len, IntPtr buffer);

        /// <summary>
        /// Returns 0 when the file has no version resource.
        /// </summary>
        [DllImport("coredll", SetLastError = true)]
        public static extern int GetFileVersionInfoSize(string filename, ref int handle);

        /// <summary>
        /// blockbuffer points inside buffer, so it is valid only while buffer stays allocated;
        /// subblock "\\" selects the fixed file info.
        /// </summary>
        [DllImport("coredll", SetLastError = true)]
        public static extern bool VerQueryValue(
           IntPtr buffer,
           string subblock,
           ref IntPtr blockbuffer,
           ref int len
        );

        #endregion

        #region db_Memory

        /// <summary>
        /// Returns the handle as an int, with -1 on failure, matching DeviceIoControl and the int
        /// CloseHandle overload.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int CreateFile(
           string FileName, //filename
           uint dwDesiredAccess, //Desired Access
           uint dwShareMode, // share mode
           uint lpSecurityAttributes, // security descriptor
           uint dwCreationDisposition, // creation disposition
           uint dwFlagsAndAttributes, // flags and attributes
           uint hTemplateFile// template file handle
        );

        [DllImport("coredll.dll")]
        public static extern bool CloseHandle(int hObject);

        /// <summary>
        /// The buffers are raw int pointers, so calls need an unsafe context with fixed or
        /// unmanaged memory, and sizes are in bytes.
        /// </summary>
        [DllImport("coredll.dll")]
        public unsafe static extern bool DeviceIoControl(int hDevice, int dwIoControlCode, int* InBuffer, int nInBufferSize, int* OutBuffer, int nOutBufferSize, int pBytesReturned, int pOverlapped);

        #endregion

        #endregion HDoc

        #region Custom

        /// <summary>
        /// Replacement to Debug.WriteLine, because DbgPrintFW are not supported on CE.Net 6.0
        /// </summary>
        /// <param name="strFormat"></param>
        /// <param name="objs"></param>
        public static void UartWriteLine(string strFormat, params object[] objs)
        {
            // Formats first, appends CR LF, then doubles each % for the printf-style NKDbgPrintfW:
            // "50%" becomes "50%%" and prints as 50%.
            WinApi.NKDbgPrintfW(string.Format(strFormat + "\r\n", objs).Replace("%", "%%"));
        }
        #endregion

        #endregion
    }
}
