/*
 * Entry point. It quits if another process of the same name is running, then initializes the
 * native OCAPI library, rotates the log and records the module version and the locale. It opens
 * the TCP and UDP servers and raises a PLC bit, then runs the main form until Exit. Finally it
 * closes the servers and clears that bit.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Calleno.OpenCNC;
using System.Runtime.InteropServices;

namespace OCAPIServer
{
    static class MainEntry
    {
        [DllImport("OCAPI.dll", EntryPoint = "#402", SetLastError = false,
           CharSet = CharSet.Auto, ExactSpelling = false,
           CallingConvention = CallingConvention.StdCall)]
        static extern void OCAPILocalInit();

        static Frm_Main m_FrmMain = new Frm_Main();

        [STAThread]
        static void Main(string[] args)
        {
            string szProcName = Process.GetCurrentProcess().ProcessName;
            Process[] processes = Process.GetProcessesByName(szProcName);
            // The list includes this process, so more than one entry means another instance is
            // already running.
            if (processes.Length > 1)
            {
                return;
            }

            OCAPILocalInit();

            // Rotation happens before the first LogMsg, so the previous run's log survives as the
            // _1 backup.
            ServerLog.LogFileInit();

            ServerLog.LogMsg("OCAPIServer Contoso Inc. (C) 2011");

            TVersionInfo versionInfo = Cnc.Version[0];
            ServerLog.LogMsg(string.Format("\t{0} Version: {1}.{2}.{3}.{4}", 
                versionInfo.strModuleName,
                versionInfo.nFileMajorPart,
                versionInfo.nFileMinorPart,
                versionInfo.nFileBuildPart,
                versionInfo.nFilePrivatePart));

            ResMap.Locale = Cnc.Param[3209];

            ServerLog.LogMsg("Server start");

            OCAPIServer ocapiServer = new OCAPIServer();
            ocapiServer.Open();
            
            // OCAPIServer running
            Cnc.PLC.SBit[98] = 1;

            if (args.Length > 0 && string.Compare(args[0], "NO_UI") == 0)
            {
                // Only the exact, case-sensitive argument NO_UI does this: the form is shrunk and
                // then hidden on the first timer tick after Application.Run shows it.
                m_FrmMain.Size = new System.Drawing.Size(0, 0);
                m_FrmMain.TriggerHideTimer();
            }

            Application.Run(m_FrmMain);

            // Reached only after Application.Run returns, which happens when the Exit button is
            // clicked.
            ocapiServer.Close();
            // OCAPIServer not running
            Cnc.PLC.SBit[98] = 0;
        }
    }
}
