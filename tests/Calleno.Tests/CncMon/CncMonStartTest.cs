/*
 * Starts CncMon's main window once for the whole fixture and checks what that start leaves behind:
 * the start page, the restart dialog after an image install, the locked password screen and the
 * DNC feed. The tests run in the order their Order attributes give. A WinForms timer on the test
 * thread closes every message box and restart dialog and keeps their label texts in m_messages,
 * which later tests read and clear. PumpUntil keeps messages dispatched while a test waits,
 * because the timer and the form's handlers only run when messages are pumped. All tests share one
 * form, so whatever an earlier Order leaves carries into the later ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Install_Backup;
using Calleno.OpenCNC;
using NUnit.Framework;
using FrmBackgnd = global::CncMon.FrmBackgnd;
using Timer = System.Windows.Forms.Timer;

namespace Calleno.Tests.CncMon
{
    /// <summary>
    /// CncMon's main window as Main builds it (its constructor, then Load when it is shown), on the
    /// tests' device layout: the data files that ship in 001_Calleno/res, the OS image's registry
    /// and the kernel stand-in, after an OS image was installed (its flag \DiskC\Reboot.img). Message
    /// boxes and the restart dialog are read and closed as the operator would.
    /// </summary>
    [TestFixture]
    public class CncMonStartTest
    {
        private FrmBackgnd m_form;
        /// <summary>
        /// Prompts in the order their boxes were closed, filled by CloseMessageBoxes and cleared by
        /// tests that need their own reply at index 0.
        /// </summary>
        private readonly List<string> m_messages = new List<string>();
        private Timer m_closer;

        [OneTimeSetUp]
        public void StartCncMon()
        {
            // SB's queue is opened before FrmBackgnd is built, since the start writes its progress
            // through SB.
            SB.InitMsgQueue();
            m_closer = new Timer();
            m_closer.Interval = 100;
            m_closer.Tick += CloseMessageBoxes;
            // The timer is started before the form exists. A WinForms timer also ticks inside the
            // modal loop of a message box, so a box opened by the constructor or by Load is still
            // closed while it blocks.
            m_closer.Start();
            // Assigning O0001 here lets the Order(2) test check that the locked start cleared the
            // main program to "".
            Cnc.AssignMainProgram(1, "O0001", 0, 1);
            // Creates the flag that an image install leaves. The Order(1) test expects the start
            // to show the restart dialog and delete this file.
            File.WriteAllText("/DiskC/Reboot.img", "");
            m_form = new FrmBackgnd();
            m_form.Show();
        }

        [OneTimeTearDown]
        public void EndCncMon()
        {
            m_closer.Stop();
            m_form.Dispose();
        }

        /// <summary>Reads the prompt of every message box (and the restart dialog) open and closes it.</summary>
        private void CloseMessageBoxes(object sender, EventArgs e)
        {
            // Forms are copied into a list first, because Close takes a form out of
            // Application.OpenForms and changing that collection while it is enumerated throws.
            List<Form> boxes = new List<Form>();
            foreach (Form f in Application.OpenForms)
                if (f is Frm_MMIMessageBox || f is frmReboot) boxes.Add(f);
            foreach (Form box in boxes)
            {
                // Only labels placed directly on the box are read.
                foreach (Control c in box.Controls)
                    if (c is Label) m_messages.Add(c.Text);
                box.Close();
            }
        }

        /// <summary>
        /// Dispatches messages every 10 ms until done holds or nMilliseconds pass, then evaluates
        /// done once more so the result reflects the final state. Passing a delegate that always
        /// returns false turns it into a plain pumped wait, for example 300 ms.
        /// </summary>
        private static bool PumpUntil(Func<bool> done, int nMilliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < nMilliseconds)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            return done();
        }

        [Test, Order(1)]
        public void Start_ShowsTheStartPage_WithTheFunctionKeys()
        {
            Assert.IsInstanceOf<Scr_PosCoord>(ScreenManager.ActiveScreen);
            Assert.IsTrue(ScreenManager.ActiveScreen.Visible);
            Assert.AreEqual("Backgnd", CustomApi.OCB_Backgnd.PageName);
            Assert.AreEqual("main", CustomApi.Fbr_FunctionKey.ActiveFenu);
            Assert.AreEqual("ShowMenuMachine", CustomApi.Fbr_FunctionKey.Button["main.Machine"].Action);
            Assert.AreEqual(Cnc.ECncStatus.Ready, Cnc.State.CncStatus);
        }

        [Test, Order(1)]
        public void AfterAnImageInstall_TheStartShowsTheRestartDialog_AndRemovesTheFlag()
        {
            // The restart dialog is expected to be the first box the start opened, so its prompt
            // sits at index 0.
            Assert.AreEqual(ResMap.Lookup("MMI::Setup::ImgUpgrade::ShutDownRestart"), m_messages[0]);
            Assert.IsFalse(File.Exists("/DiskC/Reboot.img"));
        }

        [Test, Order(2)]
        public void UseTimeNotInitialised_LocksThePasswordScreen_AndRefusesPasswords()
        {
            Assert.AreEqual(1, Cnc.UseTime.Status);
            // The password screen comes up some time after the start, so the test pumps for up to
            // 10 s instead of asserting at once.
            Assert.IsTrue(PumpUntil(delegate { return ScreenManager.ActiveScreen is Scr_PassAP; }, 10000));
            CollectionAssert.Contains(m_messages, ResMap.Lookup("MMI::Password::NotInitial"));
            Assert.AreEqual("", Cnc.State.MainProgram(1));
            Assert.AreEqual("UseTimePassword", CustomApi.Fbr_FunctionKey.ActiveFenu);

            // locked: neither the background action list (R5998 1: the machine screen) nor Exit leaves it
            Cnc.PLC.RRegister[5998] = 1;
            // Each pumped wait gives the form time to react to R5998 and then to F2 before the
            // test checks that nothing left the screen.
            PumpUntil(delegate { return false; }, 300);
            CustomApi.Fbr_FunctionKey.SendKeyUp(Keys.F2);
            PumpUntil(delegate { return false; }, 300);
            Assert.IsInstanceOf<Scr_PassAP>(ScreenManager.ActiveScreen);
            Assert.AreEqual("UseTimePassword", CustomApi.Fbr_FunctionKey.ActiveFenu);

            // every password is refused, and the screen stays locked
            foreach (Control c in ScreenManager.ActiveScreen.Controls)
                foreach (Control box in c.Controls)
                    if (box is TextBox) box.Text = "1234";
            // Cleared so that index 0 holds the reply to this F1 and not an older prompt.
            m_messages.Clear();
            CustomApi.Fbr_FunctionKey.SendKeyUp(Keys.F1);
            Assert.IsTrue(PumpUntil(delegate { return m_messages.Count > 0; }, 5000));
            Assert.AreEqual(ResMap.Lookup("MMI::Password::InputError"), m_messages[0]);
            Assert.IsInstanceOf<Scr_PassAP>(ScreenManager.ActiveScreen);
        }

        [Test, Order(3)]
        public void DncFile_IsFedToTheKernel_FromTheStartOrTheBreakpoint_AndAnUnreadableOneStopsTheFeed()
        {
            // 400 blocks such as "N1 G01 X1 Y2\r\n", so a complete feed is easy to tell apart from
            // a partial one.
            StringBuilder text = new StringBuilder();
            for (int i = 1; i <= 400; i++)
                text.Append("N" + i + " G01 X" + i + " Y" + (i * 2) + "\r\n");
            string szText = text.ToString();
            File.WriteAllText(@"/DiskC/dnc_test.nc", szText);
            DNCVar.DNC_FileName = @"\DiskC\dnc_test.nc";
            Cnc.AssignMainProgram(1, "NETDNC", 0, 1);
            Cnc.State.CncMode = Cnc.ECncMode.AUTO;

            Assert.AreEqual(szText, CycleStart(szText.Length));

            // nBreak is a character offset into szText, so the second feed must start exactly at
            // "N200" and run to the end of the text.
            int nBreak = szText.IndexOf("N200 ");
            DNCVar.RaiseDoDNCBreakPointSearch(this, nBreak);
            Assert.AreEqual(szText.Substring(nBreak), CycleStart(szText.Length - nBreak));

            m_messages.Clear();
            DNCVar.DNC_FileName = @"\DiskC\no_such_dnc.nc";
            // A length of 0 makes CycleStart wait for a message instead of for text. An unreadable
            // file is expected to feed nothing and report ReadDNCFileFailure.
            Assert.AreEqual("", CycleStart(0));
            Assert.AreEqual(ResMap.Lookup("MMI::DNC::ReadDNCFileFailure"), m_messages[0]);
        }

        /// <summary>A cycle start as the kernel reports it; the text the kernel is fed, once it has nLength characters.</summary>
        private string CycleStart(int nLength)
        {
            // The status is set to Ready and 200 ms are pumped first, so the CYCLE_START that
            // follows is seen as a change. nFrom is taken after this, so only blocks fed by this
            // start are joined.
            Cnc.State.CncStatus = Cnc.ECncStatus.Ready;
            Cnc.Simulate.CncStatusChanged();
            PumpUntil(delegate { return false; }, 200);
            int nFrom = Cnc.ExecutedBlocks.Length;
            Cnc.State.CncStatus = Cnc.ECncStatus.CYCLE_START;
            Cnc.Simulate.CncStatusChanged();
            string szFed = "";
            PumpUntil(delegate
            {
                string[] blocks = Cnc.ExecutedBlocks;
                szFed = string.Join("", blocks, nFrom, blocks.Length - nFrom);
                // Done once the joined text reaches nLength, for example the full szText.Length;
                // with nLength 0, done once any message arrives. After 5 s the wait gives up
                // either way.
                return nLength > 0 ? szFed.Length >= nLength : m_messages.Count > 0;
            }, 5000);
            // Whatever was fed by then is returned even after a timeout, so a failing assert shows
            // the partial text.
            return szFed;
        }
    }
}
