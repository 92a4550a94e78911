using System;
using System.Reflection;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.Operation
{
    /// <summary>What the operation tests read off CncMon's main window (MainWindow) besides its keys.</summary>
    internal static class Window
    {
        /// <summary>The page (OCBrowser) of the active screen.</summary>
        public static OCBrowser Page
        {
            get { return MainWindow.Find<OCBrowser>(MainWindow.Active); }
        }

        /// <summary>A file dialog's key, once the dialog takes keys (it drops those of its first 300 ms).</summary>
        public static Action<Form> DialogKey(Keys key)
        {
            return delegate(Form f)
            {
                MainWindow.Pump(400);
                MainWindow.Key(f, key);
            };
        }

        /// <summary>The prompt of the last message box shown.</summary>
        public static string LastMessage
        {
            get { return MainWindow.Messages.Count == 0 ? "" : MainWindow.Messages[MainWindow.Messages.Count - 1]; }
        }

        /// <summary>
        /// The window's timer (m_tmrTime: 1 s, m_tmr300ms) ticks n times, as time passing does; from
        /// then on the test, not the clock, moves that timer, till Resume.
        /// </summary>
        public static void Tick(string szTimer, int n)
        {
            MethodInfo onTick = typeof(Timer).GetMethod("OnTick", BindingFlags.Instance | BindingFlags.NonPublic);
            Timer(szTimer).Enabled = false;
            for (int i = 0; i < n; i++)
                onTick.Invoke(Timer(szTimer), new object[] { EventArgs.Empty });
            MainWindow.Pump(30);
        }

        /// <summary>The clock moves the window's timer again.</summary>
        public static void Resume(string szTimer)
        {
            Timer(szTimer).Enabled = true;
        }

        private static Timer Timer(string szTimer)
        {
            return (Timer)typeof(global::CncMon.FrmBackgnd).GetField(szTimer, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(MainWindow.Form);
        }

        /// <summary>
        /// A screen that FrmBackgnd adds only on a controller model or platform that the kernel stand-in
        /// does not report, added to the window's screens as FrmBackgnd adds it there.
        /// </summary>
        public static void AddScreen(ScreenBase screen)
        {
            ScreenManager manager = (ScreenManager)typeof(global::CncMon.FrmBackgnd).GetField("m_screenManager", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(MainWindow.Form);
            manager.AddScreen(screen, MainWindow.Form);
        }
    }

    /// <summary>
    /// The machine as the tests' power-on leaves it (three axes X, Y, Z in group 1), with what the
    /// operation screens read besides: three decimals on each axis, and the USB disk as external device
    /// (P3213), which CncMon reads on the parameter change.
    /// </summary>
    [SetUpFixture]
    public class OperationSetUp
    {
        [OneTimeSetUp]
        public void OperationMachine()
        {
            for (int i = 0; i < 3; i++)
                Calleno.OpenCNC.Cnc.State[261 + i] = 3;
            Calleno.OpenCNC.Cnc.Param[3213] = 1;
            Calleno.MMICommon.Machine.Refresh();
        }

        [OneTimeTearDown]
        public void CloseWindow()
        {
            MainWindow.Close();
        }
    }
}
