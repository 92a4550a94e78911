/*
 * Runs CncMon's main window through the MainWindow helpers and the simulated kernel in Cnc. The
 * tests set PLC registers and bits, post alarms and press keys, then pump window messages until
 * the expected screen or menu is active. The kernel and PLC state is static and shared by all
 * tests. Each test therefore puts back the registers, bits, parameters and mode it changed, and
 * any alarm it posts ends closed or reset. Timers are driven by hand with Window.Tick on a named
 * timer and handed back with Window.Resume at the end.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using NUnit.Framework;

namespace Calleno.Tests.Operation
{
    /// <summary>
    /// CncMon's own jobs at its main window: the background action lists (R5998), the PLC's hot keys,
    /// the cycle keys, the hand-wheel popup and the screen saver.
    /// </summary>
    [TestFixture]
    public class BackgroundTest
    {
        [Test]
        public void ActionListOfR5998AndPLCHotKeys_SwitchScreens_AHotKeyWaitsForALockedScreen()
        {
            MainWindow.Start();
            MainWindow.Press("Machine");
            Cnc.PLC.RRegister[5998] = 4;                                 // the list of value 4: the alarms
            Assert.IsTrue(MainWindow.PumpUntil(delegate { return MainWindow.Active is Scr_Alarm; }, 1000));
            Assert.AreEqual("Alarm", MainWindow.Bar.ActiveFenu);
            // Home followed by Press("Machine") brings back the machine screen, so any later
            // screen change can only come from R5998.
            MainWindow.Home();
            MainWindow.Press("Machine");
            MainWindow.Pump(200);                                        // R5998 unchanged: nothing runs again
            Assert.IsInstanceOf<Scr_PosCoord>(MainWindow.Active);
            Cnc.PLC.RRegister[5998] = 7;                                 // no list has this value
            MainWindow.Pump(200);
            Assert.IsInstanceOf<Scr_PosCoord>(MainWindow.Active);
            // 5 differs from the last value, so its list runs, showing the diagnostic screen and
            // its menu.
            Cnc.PLC.RRegister[5998] = 5;
            Assert.IsTrue(MainWindow.PumpUntil(delegate { return MainWindow.Active is Scr_Diagnostic; }, 1000));
            Assert.AreEqual("Diagnostic", MainWindow.Bar.ActiveFenu);

            Cnc.PLC.CBit[93] = 0xFF;                                     // C93 rises: the machine screen
            Assert.IsTrue(MainWindow.PumpUntil(delegate { return MainWindow.Active is Scr_PosCoord; }, 1000));
            Assert.AreEqual("Machine", MainWindow.Bar.ActiveFenu);
            MainWindow.Home();
            MainWindow.Press("Alarm");
            MainWindow.Pump(200);                                        // held, not rising: nothing
            Assert.IsInstanceOf<Scr_Alarm>(MainWindow.Active);
            // C93 is dropped so that the next rise can be made while the alarm popup is showing.
            Cnc.PLC.CBit[93] = 0;
            MainWindow.Pump(100);

            // Posting an alarm puts up the locked alarm popup.
            Cnc.Simulate.PostAlarm(EAlarmClassID.Spindle, 3, 0, "");
            Assert.IsTrue(MainWindow.PumpUntil(delegate { return MainWindow.Active is Scr_PopupAlarm; }, 1000));
            Cnc.PLC.CBit[93] = 0xFF;                                     // over the locked popup: kept for later
            MainWindow.Pump(200);
            Assert.IsInstanceOf<Scr_PopupAlarm>(MainWindow.Active);
            MainWindow.Press("OK");
            // Once OK closes the popup, the kept C93 rise takes effect and the machine screen
            // follows.
            Assert.IsTrue(MainWindow.PumpUntil(delegate { return MainWindow.Active is Scr_PosCoord; }, 1000));
            // R5998 back to 0, C93 low and a kernel reset leave no pending action, bit or alarm
            // for the next test.
            Cnc.PLC.RRegister[5998] = 0;
            Cnc.PLC.CBit[93] = 0;
            Cnc.ResetCNC();
        }

        [Test]
        public void PanelKeys_ShowTheirScreensWithTheirMenus_TheResetKeyResetsTheKernel()
        {
            MainWindow.Start();
            // Each panel key arrives as F17 combined with a second key, and shows its screen
            // together with that screen's menu.
            MainWindow.Key(Keys.F17 | Keys.Subtract);                    // Monitor
            Assert.IsInstanceOf<Scr_Monitor>(MainWindow.Active);
            Assert.AreEqual("Run_Mill", MainWindow.Bar.ActiveFenu);
            MainWindow.Key(Keys.F17 | Keys.Divide);                      // Alarm
            Assert.IsInstanceOf<Scr_Alarm>(MainWindow.Active);
            Assert.AreEqual("Alarm", MainWindow.Bar.ActiveFenu);
            MainWindow.Key(Keys.F17 | Keys.F2);                          // Diagnosis
            Assert.IsInstanceOf<Scr_Diagnostic>(MainWindow.Active);
            Assert.AreEqual("Diagnostic", MainWindow.Bar.ActiveFenu);
            MainWindow.Key(Keys.F17 | Keys.Multiply);                    // Position
            Assert.IsInstanceOf<Scr_PosCoord>(MainWindow.Active);
            Assert.AreEqual("Machine", MainWindow.Bar.ActiveFenu);

            Cnc.Simulate.PostAlarm(EAlarmClassID.Spindle, 5, 0, "");
            Assert.IsTrue(MainWindow.PumpUntil(delegate { return MainWindow.Active is Scr_PopupAlarm; }, 1000));
            MainWindow.Key(Keys.F17 | Keys.NumPad9);                     // Reset
            // The reset clears the pending alarm at once, before any pumping; after that the popup
            // closes and the machine screen returns.
            Assert.AreEqual(0, Cnc.Alarm.PendingCount);
            Assert.IsTrue(MainWindow.PumpUntil(delegate { return MainWindow.Active is Scr_PosCoord; }, 1000));
            Assert.AreEqual("Machine", MainWindow.Bar.ActiveFenu);
        }

        [Test]
        public void RunKeys_ResetTheKernel_ClearTheCycleTimeOnlyWhenConfirmed()
        {
            // R1011 starts non-zero (95) so the clearing can be seen.
            Cnc.PLC.RRegister[1011] = 95;
            MainWindow.Start();
            MainWindow.Press("Run");
            // ClearCycleTime asks for confirmation, and Answers holds the reply the dialog takes:
            // "No" leaves R1011 at 95, "Yes" sets it to 0.
            MainWindow.Answers.Enqueue("No");
            MainWindow.Press("ClearCycleTime");
            Assert.AreEqual(95, Cnc.PLC.RRegister[1011]);
            MainWindow.Answers.Enqueue("Yes");
            MainWindow.Press("ClearCycleTime");
            Assert.AreEqual(0, Cnc.PLC.RRegister[1011]);

            Cnc.Simulate.PostAlarm(EAlarmClassID.Spindle, 4, 0, "");
            MainWindow.Pump(200);
            MainWindow.Press("OK");                                      // the alarm popup closed
            MainWindow.Press("Reset");
            Assert.AreEqual(0, Cnc.Alarm.PendingCount);
        }

        [Test]
        public void AnAlarm_ClearsTheHandWheelBitOfR606_AndKeepsItsOtherBits()
        {
            MainWindow.Start();
            // Bits 0, 1 and 2 of R606 are set, and the alarm clears only bit 0: 0x7 & ~0x1 = 0x6.
            Cnc.PLC.RRegister[606] = 0x7;
            Cnc.Simulate.PostAlarm(EAlarmClassID.Spindle, 6, 0, "");
            Assert.IsTrue(MainWindow.PumpUntil(delegate { return MainWindow.Active is Scr_PopupAlarm; }, 1000));
            Assert.AreEqual(0x6, Cnc.PLC.RRegister[606]);
            MainWindow.Press("OK");
            Cnc.PLC.RRegister[606] = 0;
            Cnc.ResetCNC();
        }

        [Test]
        public void HandWheelPopup_ShowsEachAxisOffset_InAutoOrMdiWhileR606AsksForIt_TillExit()
        {
            // System variables 1881 and 1883 of row 1 are set. The popup later shows them under X
            // and Z as 1.500 and -0.250, with three decimals, and shows Y as 0.000.
            Cnc.SystemVar[1, 1881] = 1.5;
            Cnc.SystemVar[1, 1883] = -0.25;
            MainWindow.Start();
            // The hand-wheel popup is found among the form's controls and stays hidden until it is
            // asked for.
            Scr_PopupMPG popup = MainWindow.Find<Scr_PopupMPG>(MainWindow.Form);
            Cnc.State.CncMode = Cnc.ECncMode.ProgramEdit;
            Cnc.PLC.RRegister[606] = 1;
            Window.Tick("m_tmr300ms", 1);                                // not in AUTO or MDI: no popup
            Assert.IsFalse(popup.Visible);

            // In AUTO, with R606 still at 1, the popup appears and its menu "MPGMessage" becomes
            // active.
            Cnc.State.CncMode = Cnc.ECncMode.AUTO;
            Cnc.Simulate.CncModeChanged();
            Assert.IsTrue(MainWindow.PumpUntil(delegate { return popup.Visible; }, 1000));
            Assert.AreEqual("MPGMessage", MainWindow.Bar.ActiveFenu);
            MainWindow.Pump(400);
            string[] texts = popup.Controls.OfType<Label>().Select(l => l.Text).ToArray();
            CollectionAssert.IsSubsetOf(new string[] { "X", "1.500", "Y", "0.000", "Z", "-0.250" }, texts);
            MainWindow.Press("ExitMPG");
            // ExitMPG hides the popup and sets the menu back to "main".
            Assert.IsFalse(popup.Visible);
            Assert.AreEqual("main", MainWindow.Bar.ActiveFenu);
            // Everything set here is put back, one more tick runs in ProgramEdit, and the 300 ms
            // timer resumes.
            Cnc.SystemVar[1, 1881] = Cnc.SystemVar[1, 1883] = 0;
            Cnc.PLC.RRegister[606] = 0;
            Cnc.State.CncMode = Cnc.ECncMode.ProgramEdit;
            Cnc.Simulate.CncModeChanged();
            Window.Tick("m_tmr300ms", 1);
            Window.Resume("m_tmr300ms");
        }

        [Test]
        public void ScreenSaver_AfterTheIdleMinutesOfParameter3225_UntilAKeyOrC88()
        {
            Cnc.Param[3225] = 1;                                         // the screen saver after 1 minute idle
            Cnc.Simulate.ParamChanged();
            MainWindow.Start();
            MainWindow.Pump(300);                                        // the pointer's events of the last windows closed arrive (a move wakes the saver)
            Window.Tick("m_tmrTime", 0);                                 // the clock stopped (the test moves it) before a second passed idle,
            MainWindow.Key(Keys.ShiftKey);                               // and the operator's last key
            // 60 idle seconds are not yet enough, so S88 stays 0.
            Window.Tick("m_tmrTime", 60);
            Assert.AreEqual(0, Cnc.PLC.SBit[88]);
            Window.Tick("m_tmrTime", 1);                                 // the 61st idle second
            Assert.AreEqual(0xFF, Cnc.PLC.SBit[88]);
            // The saver is the visible, borderless, black form among the open forms.
            Form saver = Application.OpenForms.Cast<Form>().First(f => f.Visible && f.BackColor == Color.Black && f.FormBorderStyle == FormBorderStyle.None);
            Assert.AreEqual(Screen.PrimaryScreen.Bounds, saver.Bounds);     // over the whole screen, where it is placed
            // A key on the saver hides it at the next clock tick and clears S88.
            MainWindow.Key(saver, Keys.Space);
            Window.Tick("m_tmrTime", 1);
            Assert.IsFalse(saver.Visible);
            Assert.AreEqual(0, Cnc.PLC.SBit[88]);

            // Another 61 idle seconds bring the saver back.
            Window.Tick("m_tmrTime", 61);
            Assert.AreEqual(0xFF, Cnc.PLC.SBit[88]);
            Cnc.PLC.CBit[88] = 0xFF;                                     // the PLC wakes it
            // The 300 ms timer reads C88, and the next clock tick hides the saver.
            Window.Tick("m_tmr300ms", 1);
            Window.Tick("m_tmrTime", 1);
            Assert.IsFalse(saver.Visible);
            Cnc.PLC.CBit[88] = 0;

            Cnc.Param[3225] = 0;                                         // no saver
            Cnc.Simulate.ParamChanged();
            MainWindow.Pump(200);
            // With parameter 3225 at 0, even 120 idle seconds bring no saver.
            Window.Tick("m_tmrTime", 120);
            Assert.IsFalse(saver.Visible);
            // Both timers go back to running on their own for the tests that follow.
            Window.Resume("m_tmrTime");
            Window.Resume("m_tmr300ms");
        }
    }
}
