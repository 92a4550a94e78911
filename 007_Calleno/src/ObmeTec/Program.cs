/*
 * Starts the frmSB form as a single instance, using the named mutex "SB" to detect a copy that is
 * already running.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace ObmeTec
{
    static class Program
    {
        [DllImport("coredll.dll", SetLastError=true)]
        static extern IntPtr CreateMutex(IntPtr lpMutexAttributes, bool bInitialOwner, string lpName);

        [DllImport("coredll.dll", SetLastError=true)]
        static extern int ReleaseMutex(IntPtr hMutex);

        private const int ERROR_ALREADY_EXISTS = 183;

        [DllImport("coredll.dll")]
        static extern void SignalStarted(int nNum);
        [DllImport("coredll.dll")]
        public static extern short GetAsyncKeyState(Keys vKey);

        /// <summary>
        /// Number taken from the first command-line argument; zero means none was given, and
        /// SignalStarted is then not called.
        /// </summary>
        private static int m_nInitNum = 0;
        
        public static void SB_SignalStarted()
        {
            if (m_nInitNum > 0)
            {
                SignalStarted(m_nInitNum);
            }
        }

        /// <summary>
        /// 應用程式的主要進入點。
        /// </summary>
        [MTAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                // Convert.ToInt32 throws on a non-numeric argument, before the mutex is created.
                m_nInitNum = Convert.ToInt32(args[0]);
            }
            IntPtr propHandle = CreateMutex(IntPtr.Zero, true, "SB");
            // Another instance already holds "SB", so this one releases its handle, still reports
            // its start number and exits without a form.
            if (Marshal.GetLastWin32Error() == ERROR_ALREADY_EXISTS)
            {
                ReleaseMutex(propHandle);
                SB_SignalStarted();
                return;
            }

            Calleno.MMICommon.WinApi.ShowCursor(false);

            Application.Run(new frmSB());
            // Reached only after the form closes, so the mutex is held for the whole run.
            ReleaseMutex(propHandle);
            return;
        }

    }
}
