/*
 * Checks manual data input and the alarm screens from the main window. The MDI test switches the
 * simulated CNC's mode, raising CncModeChanged and pumping after each change, then types blocks
 * into the screen's text box and reads the saved MDIBlock file. The alarm test clears pending
 * alarms and their messages and counts the existing history. It then raises two alarms and follows
 * them through the popup, the pending list, the history and the saved text file. Both tests put
 * the mode, registers and alarms back at the end.
 */
using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.Operation
{
    /// <summary>Manual data input (Scr_MDI) and the alarm screens (Scr_Alarm, Scr_PopupAlarm) at CncMon's main window.</summary>
    [TestFixture]
    public class MdiAndAlarmTest
    {
        [Test]
        public void Mdi_TypedBlocksAreSavedToMDIBlockOnOK_ClearEmptiesThem_NotWhileC89ForbidsEditing_OnlyInMdiMode()
        {
            Directory.CreateDirectory(Paths.CncDir.NC);
            // MDIBlock is deleted so the lines read after OK come only from this run.
            File.Delete(Paths.CncDir.NC + "\\MDIBlock");
            MainWindow.Start();
            Cnc.State.CncMode = Cnc.ECncMode.AUTO;
            Cnc.Simulate.CncModeChanged();
            MainWindow.Pump(100);
            // In AUTO mode the MDI key is disabled, so both the CNC mode and the PLC's mode
            // register are set to MDI before it is pressed.
            Assert.IsFalse(MainWindow.Bar.Button["MDI"].Enabled);        // MDI only in MDI mode
            Cnc.State.CncMode = Cnc.ECncMode.MDI;
            Cnc.PLC.RRegister[13] = 3;                                   // the PLC's mode: MDI
            Cnc.Simulate.CncModeChanged();
            MainWindow.Pump(100);

            MainWindow.Press("Machine", "MDI");
            Assert.IsInstanceOf<Scr_MDI>(MainWindow.Active);
            Assert.AreEqual("MDI", MainWindow.Bar.ActiveFenu);
            OCText mdi = MainWindow.Find<OCText>(MainWindow.Active);
            // With C89 set, typing is refused with a message and the text stays empty; C89 is
            // cleared before the next typing.
            Cnc.PLC.CBit[89] = 255;
            MainWindow.Type(mdi, "G91");
            StringAssert.Contains("MMI::Program::C89EditProhibit", Window.LastMessage);
            Assert.AreEqual("", mdi.Text.Trim());
            Cnc.PLC.CBit[89] = 0;

            MainWindow.Type(mdi, "M5");
            // Clear empties the typed M5 before the real blocks are typed.
            MainWindow.Press("Clear");
            Assert.AreEqual("", mdi.Text.Trim());
            MainWindow.Type(mdi, "G0 X10");
            // Enter between the blocks puts each one on its own line of MDIBlock.
            MainWindow.Key(mdi, Keys.Enter);
            MainWindow.Type(mdi, "G1 Y-5.5 F200");
            // OK saves the blocks and leaves for the position screen.
            MainWindow.Press("OK");
            Assert.IsInstanceOf<Scr_PosCoord>(MainWindow.Active);
            StringAssert.StartsWith("Machine", MainWindow.Bar.ActiveFenu);
            string[] lines = File.ReadAllLines(Paths.CncDir.NC + "\\MDIBlock");
            Assert.AreEqual("G0 X10", lines[0]);
            Assert.AreEqual("G1 Y-5.5 F200", lines[1]);

            MainWindow.Press("MDI");                                     // the blocks are there again
            StringAssert.Contains("G1 Y-5.5 F200", mdi.Text);
            MainWindow.Press("Exit");
            Assert.IsInstanceOf<Scr_PosCoord>(MainWindow.Active);
            Cnc.PLC.RRegister[13] = 0;
            // ProgramEdit mode is set back for the tests that follow.
            Cnc.State.CncMode = Cnc.ECncMode.ProgramEdit;
            Cnc.Simulate.CncModeChanged();
        }

        [Test]
        public void Alarms_PopUpWhenRaised_ListPendingAndHistory_SaveTheList_NotOverAFileUnlessConfirmed()
        {
            Directory.CreateDirectory("/USBDisk");
            File.Delete("/USBDisk/Histalm.txt");
            Cnc.ResetCNC();                                              // no alarm left pending by an earlier test
            Calleno.MMICommon.Event.MMIAlarmMsg.ClearAlarmMsg();
            // History left by earlier runs is counted so the checks below count from it.
            int nOlder = Cnc.Alarm.GetHistory().Length;
            MainWindow.Start();
            MainWindow.Press("Machine");

            Cnc.Simulate.PostAlarm(EAlarmClassID.Spindle, 12, 0, "");
            Cnc.Simulate.PostAlarm(EAlarmClassID.Servo, 0x1A, 1, "");
            // The popup comes from the window's own refresh, so the window is pumped until it
            // shows, with 2000 as the limit.
            Assert.IsTrue(MainWindow.PumpUntil(delegate { return MainWindow.Active is Scr_PopupAlarm; }, 2000));
            Assert.AreEqual("MessageBox", MainWindow.Bar.ActiveFenu);
            ListBox popup = MainWindow.Find<ListBox>(MainWindow.Active);
            Assert.AreEqual(2, popup.Items.Count);
            // The newest alarm, Servo, is listed first.
            StringAssert.StartsWith("Servo", popup.Items[0].ToString());
            MainWindow.Press("OK");
            Assert.IsInstanceOf<Scr_PosCoord>(MainWindow.Active);
            StringAssert.StartsWith("Machine", MainWindow.Bar.ActiveFenu);

            MainWindow.Home();
            MainWindow.Press("Alarm");
            ListView list = MainWindow.Find<ListView>(MainWindow.Active);
            Assert.AreEqual(2, list.Items.Count);
            Assert.AreEqual("Servo", list.Items[0].SubItems[1].Text);
            // The servo alarm's code 0x1A is shown in hex with an h suffix.
            Assert.AreEqual("1Ah", list.Items[0].SubItems[2].Text);
            Assert.AreEqual("Spindle", list.Items[1].SubItems[1].Text);

            Cnc.ResetCNC();                                              // the pending alarms go, the history stays
            MainWindow.Pump(200);
            Assert.AreEqual(0, list.Items.Count);
            MainWindow.Press("History");
            Assert.AreEqual(nOlder + 2, list.Items.Count);
            // The first save writes the history to Histalm.txt, and a line is then appended to
            // tell whether the file is later overwritten.
            MainWindow.Operator.Enqueue(Window.DialogKey(Keys.F1));
            MainWindow.Press("Save");
            File.AppendAllText("/USBDisk/Histalm.txt", "kept\r\n");
            // Queued in the order the dialogs take them: F1 to save, No to the overwrite question,
            // Escape to close the save dialog.
            MainWindow.Operator.Enqueue(Window.DialogKey(Keys.F1));
            MainWindow.Answers.Enqueue("No");                            // saved again: not over the file
            MainWindow.Operator.Enqueue(Window.DialogKey(Keys.Escape));
            MainWindow.Press("Save");
            StringAssert.Contains("MMI::Program::OverWrite", Window.LastMessage);
            Assert.IsInstanceOf<Scr_Alarm>(MainWindow.Active);

            string[] saved = File.ReadAllLines("/USBDisk/Histalm.txt");
            // The file keeps the first save plus the appended line, nOlder + 3 lines with kept
            // last, and its history runs oldest first, Spindle before the servo alarm, unlike the
            // pending list.
            Assert.AreEqual(nOlder + 3, saved.Length);
            Assert.AreEqual("kept", saved[nOlder + 2]);
            StringAssert.StartsWith("Spindle", saved[nOlder]);
            StringAssert.Contains("1Ah", saved[nOlder + 1]);
            // The reset again leaves no alarm pending for later tests.
            Cnc.ResetCNC();
        }
    }
}
