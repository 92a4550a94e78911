using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.Operation
{
    /// <summary>Manual data input (Scr_MDI) and the alarm screens (Scr_Alarm, Scr_PopupAlarm).</summary>
    [TestFixture]
    public class MdiAndAlarmTest
    {
        [Test]
        public void Mdi_TypedBlocksAreSavedToMDIBlock_NotWhileC89ForbidsEditing()
        {
            Directory.CreateDirectory(Paths.CncDir.NC);
            File.Delete(Paths.CncDir.NC + "\\MDIBlock");
            Cnc.PLC.RRegister[13] = 3;                           // the PLC's mode: MDI
            using (Shell shell = new Shell())
            {
                shell.Add(new Scr_PosCoord());
                shell.AddPopup(new Scr_MDI(), new Point(195, 100), new Size(410, 320));
                shell.Press(Keys.F1);                            // main: Machine
                shell.Press(Keys.F5);                            // Machine: MDI
                Assert.IsInstanceOf<Scr_MDI>(shell.Active);
                OCText mdi = Shell.Find<OCText>(shell.Active);

                Cnc.PLC.CBit[89] = 255;
                shell.Type(mdi, "G91");
                StringAssert.Contains("MMI::Program::C89EditProhibit", shell.Messages[0]);
                Assert.AreEqual("", mdi.Text.Trim());
                Cnc.PLC.CBit[89] = 0;

                shell.Type(mdi, "G0 X10", Keys.Enter);
                shell.Type(mdi, "G1 Y-5.5 F200");
                shell.Do("DoMDIOk");
                Assert.IsInstanceOf<Scr_PosCoord>(shell.Active);
            }
            string[] lines = File.ReadAllLines(Paths.CncDir.NC + "\\MDIBlock");
            Assert.AreEqual("G0 X10", lines[0]);
            Assert.AreEqual("G1 Y-5.5 F200", lines[1]);
            Cnc.PLC.RRegister[13] = 0;
        }
    
        [Test]
        public void Alarms_PopUpWhenRaised_ListPendingAndHistory_SaveTheList()
        {
            Directory.CreateDirectory("/USBDisk");
            File.Delete("/USBDisk/Histalm.txt");
            Cnc.ResetCNC();                                      // no alarm left pending by an earlier test
            Calleno.MMICommon.Event.MMIAlarmMsg.ClearAlarmMsg();
            int nOlder = Cnc.Alarm.GetHistory().Length;
            using (Shell shell = new Shell())
            {
                shell.Add(new Scr_PosCoord());
                shell.Add(new Scr_Alarm());
                shell.Press(Keys.F1);                            // start page: Machine
                shell.AddPopup(new Scr_PopupAlarm(), new Point(100, 150), new Size(600, 194));

                Cnc.Simulate.PostAlarm(EAlarmClassID.Spindle, 12, 0, "");
                Cnc.Simulate.PostAlarm(EAlarmClassID.Servo, 0x1A, 1, "");
                Shell.Wait(200);
                Assert.IsInstanceOf<Scr_PopupAlarm>(shell.Active);
                Assert.IsTrue(shell.Manager.bScreenLocked);
                ListBox popup = Shell.Find<ListBox>(shell.Active);
                Assert.AreEqual(2, popup.Items.Count);
                StringAssert.StartsWith("Servo", popup.Items[0].ToString());
                shell.Press(Keys.F1);                            // MessageBox: close
                Assert.IsInstanceOf<Scr_PosCoord>(shell.Active);
                Assert.IsFalse(shell.Manager.bScreenLocked);

                shell.Fenubar.LinkTo("main");
                shell.Press(Keys.F5);                            // main: Alarm
                ListView list = Shell.Find<ListView>(shell.Active);
                Assert.AreEqual(2, list.Items.Count);
                Assert.AreEqual("Servo", list.Items[0].SubItems[1].Text);
                Assert.AreEqual("1Ah", list.Items[0].SubItems[2].Text);
                Assert.AreEqual("Spindle", list.Items[1].SubItems[1].Text);

                Cnc.ResetCNC();                                  // the pending alarms go, the history stays
                Shell.Wait(200);
                Assert.AreEqual(0, list.Items.Count);
                shell.Press(Keys.F2);                            // Alarm: history
                Assert.AreEqual(nOlder + 2, list.Items.Count);
                shell.Press(Keys.F3);                            // Alarm: save
                Assert.IsInstanceOf<Scr_Alarm>(shell.Active);
                File.AppendAllText("/USBDisk/Histalm.txt", "kept\r\n");
                shell.Answer = delegate(Form f)                  // saved again: not over the file
                {
                    if (f is Frm_MMIMessageBox)
                        f.DialogResult = DialogResult.No;
                    else if (shell.Messages.Exists(m => m.Contains("MMI::Program::OverWrite")))
                        Shell.KeyOn(f, Keys.Escape);
                    else
                        Shell.Ok(f);
                };
                shell.Press(Keys.F3);
                Shell.Wait(100);
                Assert.IsTrue(shell.Messages.Exists(m => m.Contains("MMI::Program::OverWrite")));
            }
            string[] saved = File.ReadAllLines("/USBDisk/Histalm.txt");
            Assert.AreEqual(nOlder + 3, saved.Length);
            Assert.AreEqual("kept", saved[nOlder + 2]);
            StringAssert.StartsWith("Spindle", saved[nOlder]);
            StringAssert.Contains("1Ah", saved[nOlder + 1]);
            Cnc.ResetCNC();
        }
    }
}
