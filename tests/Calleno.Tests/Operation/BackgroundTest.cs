using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.Operation
{
    /// <summary>The background action lists (BackgndActionList from Backgnd.xml) and the PLC's hot keys (MMIState).</summary>
    [TestFixture]
    public class BackgroundActionsTest
    {
        [Test]
        public void ActionListOfR5998AndPLCHotKeys_SwitchScreens_AHotKeyWaitsForALockedScreen()
        {
            using (Shell shell = new Shell())
            {
                shell.Add(new Scr_PosCoord());
                shell.Add(new Scr_Alarm());
                shell.Add(new Scr_Diagnostic());
                shell.Press(Keys.F1);                            // start page: Machine
                shell.AddPopup(new Scr_PopupAlarm(), new Point(100, 150), new Size(600, 194));
                // FrmBackgnd.CreateScreen: both send their actions to the window's dispatch
                BackgndActionList lists = new BackgndActionList();
                lists.Load_Backgnd_File(Paths.Res.RePath(@"\Common\AppData\Backgnd.xml"));
                lists.DoFenuAction += delegate(object s, ActionEventArgs e) { shell.Do(e.Action); };
                MMIState state = new MMIState();
                state.DoFenuAction += delegate(object s, ActionEventArgs e) { shell.Do(e.Action); };
                state.DoChangeFenu += delegate(object s, ScreenBase.HintEventArgs e) { shell.Fenubar.LinkTo(e.Hint); };
                state.OnHotKeyProcess += delegate(object s) { shell.Manager.RestoreActiveScreenStack(); };
                int nR5998 = Cnc.PLC.RRegister[5998];
                System.Action tick = delegate                    // FrmBackgnd.tmr_50ms_Tick
                {
                    int nNow = Cnc.PLC.RRegister.Polling(5998);
                    if (nR5998 != nNow)
                    {
                        nR5998 = nNow;
                        lists.check_action();
                    }
                    state.backgndtmr_CBitHotKeyDetect(shell.Manager.bScreenLocked);
                };

                Cnc.PLC.RRegister[5998] = 4;                     // the list of value 4: the alarms
                tick();
                Assert.IsInstanceOf<Scr_Alarm>(shell.Active);
                Assert.AreEqual("Alarm", shell.Fenubar.ActiveFenu);
                shell.Do("ShowMenuMachine");
                tick();                                          // R5998 unchanged: nothing runs again
                Assert.IsInstanceOf<Scr_PosCoord>(shell.Active);
                Cnc.PLC.RRegister[5998] = 7;                     // no list has this value
                tick();
                Assert.IsInstanceOf<Scr_PosCoord>(shell.Active);
                Cnc.PLC.RRegister[5998] = 5;
                tick();
                Assert.IsInstanceOf<Scr_Diagnostic>(shell.Active);
                Assert.AreEqual("Diagnostic", shell.Fenubar.ActiveFenu);

                Cnc.PLC.CBit[93] = 0xFF;                         // C93 rises: the machine screen
                tick();
                Assert.IsInstanceOf<Scr_PosCoord>(shell.Active);
                Assert.AreEqual("Machine", shell.Fenubar.ActiveFenu);
                shell.Do("ShowMenuAlarm");
                tick();                                          // held, not rising: nothing
                Assert.IsInstanceOf<Scr_Alarm>(shell.Active);
                Cnc.PLC.CBit[93] = 0;
                tick();

                Cnc.Simulate.PostAlarm(EAlarmClassID.Spindle, 3, 0, "");
                Shell.Wait(200);
                Assert.IsInstanceOf<Scr_PopupAlarm>(shell.Active);
                Cnc.PLC.CBit[93] = 0xFF;                         // over the locked popup: kept for later
                tick();
                Assert.IsInstanceOf<Scr_PopupAlarm>(shell.Active);
                shell.Press(Keys.F1);                            // MessageBox: close
                tick();
                Assert.IsInstanceOf<Scr_PosCoord>(shell.Active);
            }
            Cnc.PLC.RRegister[5998] = 0;
            Cnc.PLC.CBit[93] = 0;
            Cnc.ResetCNC();
        }
    }

    /// <summary>
    /// CncMon's own window: the screen saver of its 1 s timer and the hand-wheel popup of its 300 ms
    /// timer. The use-time lock that the window starts with (status 1) is left in force.
    /// </summary>
    [TestFixture]
    public class CncMonWindowTest
    {
        private CncMonWindow m_window;

        [OneTimeSetUp]
        public void Start()
        {
            Cnc.Param[3225] = 1;                                 // the screen saver after 1 minute idle
            m_window = new CncMonWindow();
            for (int i = 0; i < 300 && !(ScreenManager.ActiveScreen is Scr_PassAP); i++)
                Shell.Wait(10);
            Assert.IsInstanceOf<Scr_PassAP>(ScreenManager.ActiveScreen);
        }

        [OneTimeTearDown]
        public void End()
        {
            m_window.Dispose();
            Cnc.Param[3225] = 0;
            Cnc.State.CncMode = Cnc.ECncMode.ProgramEdit;
            Cnc.PLC.RRegister[606] = 0;
        }

        [Test]
        public void HandWheelPopup_ShowsEachAxisOffset_InAutoOrMdiWhileR606AsksForIt()
        {
            Cnc.SystemVar[1, 1881] = 1.5;
            Cnc.SystemVar[1, 1883] = -0.25;
            Scr_PopupMPG popup = Shell.Find<Scr_PopupMPG>(m_window.Form);
            Cnc.State.CncMode = Cnc.ECncMode.ProgramEdit;
            Cnc.PLC.RRegister[606] = 1;
            m_window.Tick("m_tmr300ms", 1);                      // not in AUTO or MDI: no popup
            Assert.IsFalse(popup.Visible);

            Cnc.State.CncMode = Cnc.ECncMode.AUTO;
            Cnc.Simulate.CncModeChanged();
            Shell.Wait(200);
            Assert.IsTrue(popup.Visible);
            Assert.AreEqual("MPGMessage", CustomApi.Fbr_FunctionKey.ActiveFenu);
            Shell.Wait(400);
            string[] texts = popup.Controls.OfType<Label>().Select(l => l.Text).ToArray();
            CollectionAssert.IsSubsetOf(new string[] { "X", "1.500", "Y", "0.000", "Z", "-0.250" }, texts);
            Cnc.SystemVar[1, 1881] = Cnc.SystemVar[1, 1883] = 0;
        }

        [Test]
        public void ScreenSaver_AfterTheIdleMinutesOfParameter3225_UntilAKeyOrC88()
        {
            Form saver = null;
            m_window.Tick("m_tmrTime", 60);
            Assert.AreEqual(0, Cnc.PLC.SBit[88]);
            m_window.Tick("m_tmrTime", 1);                       // the 61st idle second
            Assert.AreEqual(0xFF, Cnc.PLC.SBit[88]);
            saver = Application.OpenForms.Cast<Form>().First(f => f.Visible && f.BackColor == Color.Black && f.FormBorderStyle == FormBorderStyle.None);
            typeof(Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(saver, new object[] { new KeyEventArgs(Keys.Space) });
            m_window.Tick("m_tmrTime", 1);
            Assert.IsFalse(saver.Visible);
            Assert.AreEqual(0, Cnc.PLC.SBit[88]);

            m_window.Tick("m_tmrTime", 61);
            Assert.IsTrue(saver.Visible);
            Cnc.PLC.CBit[88] = 0xFF;                             // the PLC wakes it
            m_window.Tick("m_tmr300ms", 1);
            m_window.Tick("m_tmrTime", 1);
            Assert.IsFalse(saver.Visible);
            Assert.AreEqual(0, Cnc.PLC.SBit[88]);
            Cnc.PLC.CBit[88] = 0;

            Cnc.Param[3225] = 0;                                 // no saver
            Cnc.Simulate.ParamChanged();
            Shell.Wait(200);
            m_window.Tick("m_tmrTime", 120);
            Assert.IsFalse(saver.Visible);
        }
    }
}
