/*
 * Gathers Windows CE coredll P/Invoke declarations, plus one from fatutil, with the flag and index
 * constants they take, for memory, time, windows, input, power, files, storage partitions and
 * version resources. The class holds no state, so callers pair the calls themselves, for example a
 * find call with its close, or an open store with its partitions. UartWriteLine is the one managed
 * helper; it sends a formatted line to the kernel debug output.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using sg = System.Text.StringBuilder;
using Calleno.MMICommon.Tools;


namespace Calleno.MMICommon
{
    public class WinApi
    {
        public const uint LMEM_FIXED = 0x0000;

        public const uint LMEM_MOVEABLE = 0x0002;

        public const uint LMEM_ZEROINIT = 0x0040;

        /// <summary>
        /// Fixed and zeroed: 0x0000 | 0x0040 = 0x0040, so LPTR equals LMEM_ZEROINIT.
        /// </summary>
        public const uint LPTR = (LMEM_FIXED | LMEM_ZEROINIT);

        #region Handling Windows

        /// <summary>
        /// These negative indices for GetWindowLong and SetWindowLong select window attributes
        /// instead of byte offsets into extra window memory.
        /// </summary>
        public const int GWL_WNDPROC = (-4);

        public const int GWL_HINSTANCE = (-6);

        public const int GWL_HWNDPARENT = (-8);

        public const int GWL_STYLE = (-16);

        public const int GWL_EXSTYLE = (-20);

        public const int GWL_USERDATA = (-21);

        public const int GWL_ID = (-12);

        public const uint WS_POPUP = 0x80000000;

        public const uint WS_BORDER = 0x00800000;

        public const uint WS_CHILD = 0x40000000;

        public const uint WS_VISIBLE = 0x10000000;

        /// <summary>
        /// WS_CAPTION 0x00C00000 includes the WS_BORDER bit 0x00800000, so a caption style also
        /// sets a border.
        /// </summary>
        public const uint WS_CAPTION = 0x00C00000;

        /// <summary>
        /// Passed as hWnd to PostMessage or SendMessage to reach every top-level window, for
        /// example with WM_FONTCHANGE after a font is added or removed.
        /// </summary>
        public const uint HWND_BROADCAST = 0xffff;

        public const int WM_FONTCHANGE = 0x001D;

        public const int GW_HWNDFIRST = 0;

        public const int GW_HWNDLAST = 1;

        public const int GW_HWNDNEXT = 2;

        public const int GW_HWNDPREV = 3;

        public const int GW_OWNER = 4;

        public const int GW_CHILD = 5;

        #endregion

        #region Emualte Windows

        /// <summary>
        /// These are dwFlags bits for keybd_event; a key press is a call without KEYEVENTF_KEYUP
        /// followed by a call with it.
        /// </summary>
        public const int KEYEVENTF_EXTENDEDKEY = 0x0001;

        public const int KEYEVENTF_KEYUP = 0x0002;

        /// <summary>
        /// These are dwFlags bits for mouse_event; a left click is LEFTDOWN followed by LEFTUP.
        /// </summary>
        public const int MEF_LEFTDOWN = 0x0002;

        public const int MEF_LEFTUP = 0x0004;

        #endregion

        #region CE Kernel Memory Function

        /// <summary>
        /// Receives what CreateProcess reports; the handles start as IntPtr.Zero, so an unfilled
        /// instance holds no handle, and any handle it receives is the caller's to release with
        /// CloseHandle.
        /// </summary>
        public sealed class PROCESS_INFORMATION
        {
            public IntPtr hProcess = IntPtr.Zero;
            public IntPtr hThread = IntPtr.Zero;

            public int dwProcessID;
            public int dwThreadID;
        }

        #endregion

        #region DllImport


        // The return value is the memory handle. If the function fails, the return value is zero. To retrieve extended error information, call GetLastError. 
        [DllImport("coredll.dll")]
        public static extern IntPtr LocalAlloc(uint uFlags, int uBytes);

        // If the function fails, the return value is NULL. To retrieve extended error information, call GetLastError. 
        [DllImport("coredll.dll")]
        public static extern IntPtr LocalFree(IntPtr hMem);

        // The return value is the memory handle. If the function fails, the return value is zero. To retrieve extended error information, call GetLastError. 
        [DllImport("coredll.dll")]
        public static extern IntPtr LocalReAlloc(IntPtr hMem, int uBytes, uint uFlags);

        #endregion

        #region Time

        /// <summary>
        /// Converts the SYSTEMTIME that lpSystemTime points to into a 64-bit FILETIME count of
        /// 100-nanosecond intervals; nonzero means success.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern int SystemTimeToFileTime(IntPtr lpSystemTime, ref long lpFileTime);

        /// <summary>
        /// Both calls use the same SystemTime structure; false means failure, and
        /// Marshal.GetLastWin32Error gives the reason.
        /// </summary>
        [DllImport("Coredll.dll", SetLastError = true)]
        public extern static bool GetLocalTime(ref WinApiStruct.SystemTime lpSystemTime);

        [DllImport("Coredll.dll", SetLastError = true)]
        public extern static bool SetLocalTime(ref WinApiStruct.SystemTime lpSystemTime);
        #endregion

        #region Backup Handling

        /// <summary>
        /// The returned search handle must be closed with FindClose; on failure the result is
        /// INVALID_HANDLE_VALUE (-1), not IntPtr.Zero.
        /// </summary>
        [DllImport("Coredll.dll", EntryPoint = "FindFirstFileW", SetLastError = true)]
        public extern static IntPtr FindFirstFile(
            string lpFileName,
            ref WinApiStruct.WIN32_FIND_DATA lpFindFileData);


        [DllImport("Coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public extern static bool FindClose(
            IntPtr hFindFile);

        #endregion

        #region Memory Information

        [DllImport("Coredll.dll")]
        public extern static void GlobalMemoryStatus(out WinApiStruct.MemoryStatus status);

        #endregion

        #region Windows Manage

        [DllImport("coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("coredll.dll")]
        public static extern IntPtr GetWindow(IntPtr hwnd, int wCmd);

        /// <summary>
        /// sb needs room for at least cch characters; cch counts the terminating null, and the
        /// return value is the number of characters copied.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "GetWindowTextW")]
        public static extern int GetWindowText(IntPtr hwnd, sg sb, int cch);

        /// <summary>
        /// Either argument may be null to match any class or any title; IntPtr.Zero means no window
        /// was found.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "FindWindowW")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// hMenu and hInstance are declared as int, so they are passed as 32-bit values.
        /// </summary>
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
        public static extern int SetWindowPos(
            IntPtr hWnd,
            IntPtr hWndInsertAfter,
            int X, int Y, int cx, int cy,
            uint uFlags);

        /// <summary>
        /// Unlike PostMessage, which queues the message and returns at once, this waits until the
        /// window has handled the message and returns its result.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "SendMessageW")]
        public static extern IntPtr SendMessage(
            IntPtr hWnd,
            int Msg,
            IntPtr WParam,
            IntPtr LParam);

        /// <summary>
        /// Both GetWindowLong and SetWindowLong return the previous value at nIndex, so IntPtr.Zero
        /// can be a real old value as well as a failure.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "GetWindowLong", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong);
        #endregion

        #region Input Device

        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        public static extern void keybd_event(int bVk, int bScan, int dwFlags, int dwExtraInfo);
        #endregion

        #region DiskFreeSpace

        [DllImport("coredll.dll")]
        public static extern int SetForegroundWindow(IntPtr hwnd);

        [DllImport("coredll.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// All three outputs are in bytes, and the first counts only the space available to the
        /// caller; when the call returns false, the values are not meaningful.
        /// </summary>
        [DllImport("coredll.dll")]
        public extern static bool GetDiskFreeSpaceEx(string directory, ref ulong lpFreeBytesAvailableToCaller, ref ulong lpTotalNumberOfBytes, ref ulong lpTotalNumberOfFreeBytes);

        /// <summary>
        /// The string is read as a printf-style format, which is why UartWriteLine doubles percent
        /// signs before calling this.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern void NKDbgPrintfW(string strMsg);


        #endregion
    
        #region Font
      
        /// <summary>
        /// Returns the number of fonts added, zero on failure; other windows learn of the change
        /// only after WM_FONTCHANGE is broadcast.
        /// </summary>
        [DllImport("coredll")]
        public static extern int AddFontResource([In, MarshalAs(UnmanagedType.LPWStr)]string fontSource);

        [DllImport("coredll")]
        public static extern int RemoveFontResource([In, MarshalAs(UnmanagedType.LPWStr)]string fontSource);

        #endregion

        #region MemorySplit
        /// <summary>
        /// Reports how system memory is split between object store and program RAM as page counts,
        /// plus the page size; SetSystemMemoryDivision takes the new store size in pages.
        /// </summary>
        [DllImport("coredll", SetLastError = true)]
        public static extern int GetSystemMemoryDivision(ref int storage, ref int ram, ref int pageSize);

        [DllImport("coredll", SetLastError = true)]
        public static extern int SetSystemMemoryDivision(int pages);
        #endregion

        #region Process Function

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
        /// A milliseconds value of -1 waits forever; a return of 0 means the object was signaled,
        /// which for a process handle means the process has ended.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int WaitForSingleObject(IntPtr handle, int milliseconds);

        /// <summary>
        /// While the process still runs, ExitCode reads STILL_ACTIVE (259), so wait for the process
        /// to end before relying on the code.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool GetExitCodeProcess(
            IntPtr ProcessHandle, 
            out int ExitCode);
        #endregion
        #region Power OFF
        [DllImport("coredll.dll")]
        public static extern int SetSystemPowerState(string psState, int StateFlags, int Options);
        #endregion

        #region Cusror Control

        /// <summary>
        /// ShowCursor changes a display counter and returns its new value; the cursor is visible
        /// while the counter is zero or more.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern int ShowCursor(bool bShow);

        [DllImport("coredll.dll")]
        public static extern bool SetCursorPos(int X, int Y);

        [DllImport("coredll.dll")]
        public static extern void mouse_event(int dwFlags, int dx, int dy, int dwData, IntPtr dwExtraInfo);

        #endregion

        #region File Control

        [DllImport("coredll.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public extern static bool DeleteFile(string path);

        /// <summary>
        /// The progress routine is called only while this call runs, so the delegate need not
        /// outlive it; false means the copy failed or was cancelled.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool CopyFileEx(
            string lpExistingFileName, 
            string lpNewFileName, 
            CopyProgress.Routine lpProgressRoutine, 
            IntPtr lpData,
            ref bool pbCancel, 
            int dwCopyFlags);
        #endregion

        #region Partition Function
        /// <summary>
        /// A handle from a FindFirst call is released with the matching FindClose call, while
        /// handles from OpenStore and OpenPartition are released with CloseHandle.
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

        [DllImport("coredll.dll")]
        public static extern IntPtr OpenStore(string szDeviceName);
        
        [DllImport("coredll.dll")]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("coredll.dll")]
        public static extern IntPtr OpenPartition(
            IntPtr hStore, 
            string szPartitionName);

        [DllImport("coredll.dll")]
        public static extern bool MountPartition(IntPtr hPartition);
       
        [DllImport("coredll.dll")]
        public static extern bool DismountPartition(IntPtr hPartition);

        /// <summary>
        /// Checks a FAT volume with the options in pScanParams; the Int32 return value is the
        /// result code from fatutil.dll.
        /// </summary>
        [DllImport("fatutil.dll")]
        public static extern Int32 ScanVolumeEx(
            IntPtr hVolume, 
            ref WinApiStruct.TScanParams pScanParams);

        [DllImport("coredll.dll")]
        public static extern bool FormatStore(IntPtr hStore);

        [DllImport("coredll.dll")]
        public static extern bool DismountStore(IntPtr hStore);

        [DllImport("coredll.dll")]
        public static extern bool CreatePartition(
            IntPtr hStore, 
            string szPartitionName, 
            long nNumberSectors);

        #endregion

        #region File Version Resource
        /// <summary>
        /// The usual order is GetFileVersionInfoSize, then a buffer of that many bytes, then
        /// GetFileVersionInfo to fill it, then VerQueryValue to read parts; the buffer must stay
        /// allocated while pointers returned into it are in use.
        /// </summary>
        [DllImport("coredll", SetLastError = true)]
        public static extern bool GetFileVersionInfo(
            System.String filename, 
            int handle, 
            int len, 
            IntPtr buffer);

        [DllImport("coredll", SetLastError = true)]
        public static extern int GetFileVersionInfoSize(
            System.String filename, 
            ref int handle);

        /// <summary>
        /// blockbuffer receives a pointer into buffer and len its length; a subblock of a single
        /// backslash selects the fixed version block.
        /// </summary>
        [DllImport("coredll", SetLastError = true)]
        public static extern bool VerQueryValue(
            IntPtr buffer, 
            System.String subblock, 
            ref IntPtr blockbuffer, 
            ref int len);

        #endregion File Version Resource

        /// <summary>
        /// Returns the handle as an int, with -1 meaning failure; close it with the
        /// CloseHandle(int) overload, which takes this int handle.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern int CreateFile(
            string FileName,
            uint dwDesiredAccess,
            uint dwShareMode,
            uint lpSecurityAttributes,
            uint dwCreationDisposition,
            uint dwFlagsAndAttributes,
            uint hTemplateFile);

        [DllImport("coredll.dll")]
        public static extern bool CloseHandle(int hObject);

        /// <summary>
        /// Takes the int handle from CreateFile; the buffers are raw int pointers, so callers must
        /// pin them or allocate them on the stack inside an unsafe block.
        /// </summary>
        [DllImport("coredll.dll")]
        public unsafe static extern bool DeviceIoControl(	
            int hDevice,				 // Handle to device
            int dwIoControlCode,	       // IO Control Code
            int* InBuffer,			       // Buffer to hold data sent to the device
            int nInBufferSize,		       // Size of input buffer
            int* OutBuffer,			       // Buffer to hold data recieved from the device
            int nOutBufferSize,			 // Size of output buffer
            int pBytesReturned,			// Actual number of bytes recieved
            int pOverlapped);

        /// <summary>
        /// Uses string.Format, so braces in strFormat are placeholders and a mismatch throws
        /// FormatException; every % is then doubled, so "50%" reaches the kernel as "50%%" and
        /// prints as 50%.
        /// </summary>
        public static void UartWriteLine(string strFormat, params object[] objs)
        {
            WinApi.NKDbgPrintfW(string.Format(strFormat + "\r\n", objs).Replace("%", "%%"));
        }
    }
}
