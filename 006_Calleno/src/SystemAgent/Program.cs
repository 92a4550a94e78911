/*
 * Starts SystemAgent as a single instance and hides the cursor. Without command-line arguments it
 * runs the frmSA form in a message loop. With arguments it constructs frmSA from them and disposes
 * it without a message loop.
 */
using System;
using System.Windows.Forms;
using Calleno.MMICommon;
using System.Runtime.InteropServices;

namespace SystemAgent
{
    static class Program
    {
        const int ERROR_ALREADY_EXISTS = 183;

        [DllImport("coredll.dll", SetLastError = true)]
        static extern IntPtr CreateMutex(IntPtr lpMutexAttributes, bool bInitialOwner, string lpName);
        [DllImport("coredll.dll", SetLastError = true)]
        static extern int ReleaseMutex(IntPtr hMutex);

        /// <summary>
        /// 應用程式的主要進入點。
        /// </summary>
        [MTAThread]
        static void Main(string[] args)
        {
            IntPtr m_Mutex;
            // CreateMutex returns a handle even when the named mutex already exists.
            // GetLastWin32Error then reports ERROR_ALREADY_EXISTS, which is how a second instance
            // detects the first and exits.
            m_Mutex = CreateMutex(IntPtr.Zero, true, "SA");

            int lastError = Marshal.GetLastWin32Error();
            if (lastError == ERROR_ALREADY_EXISTS)
            {
                ReleaseMutex(m_Mutex);
                return;
            }

            WinApi.ShowCursor(false);

            if(args.Length > 0)
            {
                frmSA m_frmUpdateSoftware2 = new frmSA(args);
                m_frmUpdateSoftware2.Dispose();
                m_frmUpdateSoftware2 = null;
            }
            else
            {
                Application.Run(new frmSA());
            }
            ReleaseMutex(m_Mutex);
            
        }
    }
}
