/*
 * Drives SB.exe's boot window (frmSB) both inside this process and as separate mono processes, and
 * checks its start-up jobs. Each test that shows a form goes through ShowForm, whose Show runs the
 * form's Load and with it the boot steps. Each such test ends with Close, which disposes the form
 * and detaches it from the disk scan's static events, so the next form starts alone. For the whole
 * fixture the registry board values are set to x86/ATOM; at the end the former values are put
 * back, or removed if there were none. Private fields and methods of the form are reached by
 * reflection through Get and Call.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;
using ObmeTec;
using OpenNETCF.Win32;
using CncMonSB = Calleno.MMICommon.Install_Backup.SB;

namespace Calleno.Tests.SBJobs
{
    // SB.exe's jobs as the program joins them: the start (one instance, SignalStarted), the boot
    // progress from the queue "SB", the DiskA scan at boot, the USB setting that starts SA.exe, the
    // 6773 explorer key and the exit hot key. Runs under "start --run" (the disks and the display).
    [TestFixture]
    public class SBJobsTest
    {
        /// <summary>
        /// The run directory comes from the CALLENO_RUN environment variable and holds DiskA and
        /// the .signalstarted file. Path.Combine throws ArgumentNullException if the variable is
        /// not set.
        /// </summary>
        private static readonly string Run = Environment.GetEnvironmentVariable("CALLENO_RUN");
        private const string SettingIni = "/USBDisk/Setting0.ini";
        private const string SettingOut = "/USBDisk/Setting0.out";
        /// <summary>
        /// The HARDWARE values found before the fixture, or null where a value was absent, so that
        /// FormerBoard can restore or delete each one.
        /// </summary>
        private object m_Platform, m_Cpu;

        // An x86 board (ATOM): the DiskA check is x86's, and AM335x would add its boot delay.
        [OneTimeSetUp]
        public void X86Board()
        {
            RegistryKey hardware = Registry.LocalMachine.CreateSubKey("HARDWARE");
            m_Platform = hardware.GetValue("Platform");
            m_Cpu = hardware.GetValue("CPU");
            hardware.SetValue("Platform", "x86");
            hardware.SetValue("CPU", "ATOM");
            hardware.Close();
        }

        [OneTimeTearDown]
        public void FormerBoard()
        {
            RegistryKey hardware = Registry.LocalMachine.CreateSubKey("HARDWARE");
            // DeleteValue with false does not throw when the value is already gone.
            if (m_Platform != null) hardware.SetValue("Platform", m_Platform); else hardware.DeleteValue("Platform", false);
            if (m_Cpu != null) hardware.SetValue("CPU", m_Cpu); else hardware.DeleteValue("CPU", false);
            hardware.Close();
        }

        [Test]
        public void Start_SecondInstanceOnlySignalsItsNumber_WhileTheFirstRuns()
        {
            string signals = Path.Combine(Run, ".signalstarted");
            // Deleted first, so the file only counts numbers signalled by this test's processes.
            File.Delete(signals);
            Process first = StartSB("7");
            try
            {
                // Waiting for "7" makes sure the first instance is running and holds the
                // single-instance slot before the second one starts.
                Assert.IsTrue(WaitFor(delegate() { return File.Exists(signals) && File.ReadAllText(signals).Contains("7"); }, 30000));
                Process second = StartSB("8");
                Assert.IsTrue(second.WaitForExit(30000));
                // Exactly "7\n8\n": each number once, in start order, each ending in a newline.
                // The second instance has exited within 30 seconds while the first is still
                // running.
                Assert.AreEqual("7\n8\n", File.ReadAllText(signals));
                Assert.IsFalse(first.HasExited);
            }
            finally
            {
                // The first instance is still running at this point. Killing it and waiting for
                // its exit makes sure it is gone before the next test.
                first.Kill();
                first.WaitForExit();
            }
        }

        [Test]
        public void BootProgress_FollowsTheMessagesOfQueueSB()
        {
            frmSB form = ShowForm();
            try
            {
                CncMonSB.InitMsgQueue();
                CncMonSB.WriteMsg(40, "CncMon: {0}", "kernel loaded");
                // The value 150 lies outside the progress range. Its text is still shown, but the
                // stage value stays at 40, as the asserts below show.
                CncMonSB.WriteMsg(150, "out of range");
                Assert.IsTrue(Pump(delegate() { return Text(form).Contains("out of range"); }));
                // The expected text starts with the last message written. Next comes the form's
                // own "Initial OCKrnl: Ready" line, then the first message with "{0}" filled in by
                // its argument.
                StringAssert.StartsWith("out of range\r\nInitial OCKrnl: Ready\r\nCncMon: kernel loaded\r\n", Text(form));
                Assert.AreEqual(40, Get<int>(form, "m_nProgressStageVal"));
                Assert.IsTrue(Pump(delegate() { return Get<Label>(form, "m_lblPersentVal").Text == "40"; }));

                // The message "*" ends the boot progress, after which the percent label and its
                // value are hidden.
                CncMonSB.WriteMsg("*");
                CncMonSB.DeinitMsgQueue();
                Assert.IsTrue(Pump(delegate() { return !Get<Label>(form, "m_lblPersent").Visible; }));
                Assert.IsFalse(Get<Label>(form, "m_lblPersentVal").Visible);
            }
            finally
            {
                Close(form);
            }
        }

        [Test]
        public void DiskScan_FirstBootWritesTheKeys_NextBootRepairsDiskAAndLogs()
        {
            RegistryKey init = Registry.LocalMachine.CreateSubKey("init");
            // Removing Depend57 makes the first shown form a first boot: it only writes the two
            // keys and leaves the bad file in place.
            init.DeleteValue("Depend57", false);
            // A DiskA file name containing '?'. The second boot's scan counts it as invalid and
            // renames it with '_' in its place, giving job_list.txt with the same content.
            string bad = Path.Combine(Run, "DiskA", "job?list.txt");
            string log = "/DiskC/Shared/Dotnet/SB.log";
            File.WriteAllText(bad, "G01 X10");
            File.Delete(log);
            try
            {
                frmSB form = ShowForm();
                Close(form);
                CollectionAssert.AreEqual(new byte[] { 0x14, 0x00, 0x1E, 0x00, 0x35, 0x00 }, (byte[])init.GetValue("Depend57"));
                CollectionAssert.AreEqual(new byte[] { 0x14, 0x00, 0x1E, 0x00 }, (byte[])init.GetValue("Depend53"));
                Assert.IsTrue(File.Exists(bad));

                // On the second boot Depend57 is present, so DiskA is scanned. The text box then
                // reports 100% and one invalid file.
                form = ShowForm();
                string text = Text(form);
                Close(form);
                StringAssert.Contains("Scan DiskA 100%\r\n", text);
                StringAssert.Contains("\t1 Invalid Files.\r\n", text);
                Assert.IsFalse(File.Exists(bad));
                Assert.AreEqual("G01 X10", File.ReadAllText(Path.Combine(Run, "DiskA", "job_list.txt")));
                // The line appended to SB.log must end with these six fields.
                StringAssert.EndsWith(",0,0,1,0,0,0" + Environment.NewLine, File.ReadAllText(log));
            }
            finally
            {
                init.DeleteValue("Depend57", false);
                init.Close();
                File.Delete(Path.Combine(Run, "DiskA", "job_list.txt"));
            }
        }

        [Test]
        public void UsbSetting_StartsSAWithTheFileActionOnce_UnlessRepeat()
        {
            // The test is skipped, not failed, when SA.exe has not been built.
            Assume.That(File.Exists("/DiskC/Shared/Dotnet/SA.exe"), "SA.exe is built with SystemAgent");
            File.Delete(SettingOut);
            // The setting file asks SA to run /bin/true, with an empty OPTION.
            File.WriteAllText(SettingIni, "ACTION=EXE\r\nPARAMETER=/bin/true\r\nEXT=\r\nOPTION=\r\n");
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = "/"; // SA, as on CE, finds USBDISK from the root
            try
            {
                frmSB form = ShowForm();
                StringAssert.Contains("DiskC SA starts.\r\n", Text(form));
                Close(form);
                string output = File.ReadAllText(SettingOut);
                StringAssert.Contains("Process /bin/true Success!", output);

                // A second boot with the same setting file neither starts SA nor rewrites
                // Setting0.out, so the output file must read the same as before.
                form = ShowForm();
                StringAssert.DoesNotContain("DiskC SA starts.", Text(form));
                Close(form);
                Assert.AreEqual(output, File.ReadAllText(SettingOut));

                // With OPTION=REPEAT the same setting runs again on the next boot, and
                // Setting0.out is rewritten with different content.
                File.WriteAllText(SettingIni, "ACTION=EXE\r\nPARAMETER=/bin/true\r\nEXT=\r\nOPTION=REPEAT\r\n");
                form = ShowForm();
                Close(form);
                Assert.AreNotEqual(output, File.ReadAllText(SettingOut));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
                File.Delete(SettingIni);
                File.Delete(SettingOut);
            }
        }

        [Test]
        public void ExplorerKey_Of6773_IsSetToExplorerOnce()
        {
            RegistryKey init = Registry.LocalMachine.CreateSubKey("init");
            init.SetValue("Launch50", "cmd.exe");
            // The form is never shown, so Load and its boot steps do not run; only
            // CheckExplorerKey is called.
            frmSB form = new frmSB();
            try
            {
                // The first call finds Launch50 set to "cmd.exe", writes "explorer.exe" and
                // returns false. The second call finds the key already set and returns true.
                Assert.IsFalse((bool)Call(form, "CheckExplorerKey"));
                Assert.AreEqual("explorer.exe", init.GetValue("Launch50"));
                Assert.IsTrue((bool)Call(form, "CheckExplorerKey"));
            }
            finally
            {
                Close(form);
                init.DeleteValue("Launch50", false);
                init.Close();
            }
        }

        [Test]
        public void CtrlAltEsc_ClosesTheWindowAndItsQueue()
        {
            frmSB form = ShowForm();
            // Calls the private KeyDown handler directly with Ctrl+Alt+Esc, as a real key press
            // would reach it.
            Call(form, "frmSB_KeyDown", form, new KeyEventArgs(Keys.Control | Keys.Alt | Keys.Escape));
            Close(form);
            Assert.IsTrue(form.IsDisposed);
            // Receive with a zero timeout on the form's queue reports InvalidHandle, which shows
            // the queue has been closed.
            Assert.AreEqual(System.MessagingCE.ReadWriteResult.InvalidHandle,
                Get<System.MessagingCE.P2PMessageQueue>(form, "m_SB_MsgQue").Receive(new System.MessagingCE.Message(), 0));
        }

        private static Process StartSB(string number)
        {
            // Runs the SB assembly as a separate process under mono, with the number as its only
            // argument. The quotes keep an assembly path with spaces as one argument.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + typeof(frmSB).Assembly.Location + "\" " + number);
            info.UseShellExecute = false;
            return Process.Start(info);
        }

        private static frmSB ShowForm()
        {
            frmSB form = new frmSB();
            form.Show(); // Load runs the boot steps
            // DoEvents handles the messages that Show queued before the test inspects the form.
            Application.DoEvents();
            return form;
        }

        // As the program's end would: the form leaves the scan's static events, which it never leaves
        // itself (one form a process).
        private static void Close(frmSB form)
        {
            form.Dispose();
            Type scandisk = typeof(frmSB).Assembly.GetType("VolumeScan.Scandisk");
            foreach (string name in new string[] { "ScanProgress", "ScanMessage" })
            {
                EventInfo e = scandisk.GetEvent(name + "Event");
                // Delegates with the same target and method compare equal, so this new delegate
                // removes the handler the form added. Without this step the static events would
                // keep the disposed form alive and call it on the next scan.
                e.RemoveEventHandler(null, Delegate.CreateDelegate(e.EventHandlerType, form, name));
            }
        }

        private delegate bool Condition();

        private static bool WaitFor(Condition done, int ms)
        {
            // Checks the condition at once and then every 100 ms until the deadline, and returns
            // false on timeout.
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; System.Threading.Thread.Sleep(100))
                if (done())
                    return true;
            return false;
        }

        private static bool Pump(Condition done)
        {
            // Pending window messages run before each check, so the form's UI work is done on the
            // test thread while it waits, for up to 10 seconds.
            return WaitFor(delegate() { Application.DoEvents(); return done(); }, 10000);
        }

        private static string Text(frmSB form)
        {
            return Get<TextBox>(form, "m_txtMsg").Text;
        }

        private static T Get<T>(object obj, string field)
        {
            // Reads a private instance field declared on the object's runtime type. A wrong name
            // makes GetField return null, and the call then throws NullReferenceException.
            return (T)obj.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(obj);
        }

        private static object Call(object obj, string method, params object[] args)
        {
            // Uses the same lookup for a private instance method. Invoke wraps any exception
            // thrown by the method in a TargetInvocationException.
            return obj.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(obj, args);
        }
    }
}
