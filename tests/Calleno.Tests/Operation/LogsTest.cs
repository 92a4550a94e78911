/*
 * Exercises the operation-log viewer and the job log from the main window. The log test plants
 * entries through Cnc.OPLogPost and log files on disk, then pages and searches the viewer's table.
 * Its entries are read through Cell and Found by their position on the current page. The job-log
 * test drives a simulated program run through PLC bits and registers, checks the rows the screen
 * records, then exports and clears them. Dialog keys and answers are queued on MainWindow before
 * the press that opens the dialog, and output files are deleted first so their contents come only
 * from this run.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.Operation
{
    /// <summary>The operation-log viewer (Scr_SysInfo) and the job log (Scr_WorkRecord) at CncMon's main window.</summary>
    [TestFixture]
    public class LogsTest
    {
        /// <summary>The cell of the n-th entry on a page of the log table (16 to a column).</summary>
        private static string Cell(int n)
        {
            // Entries fill column 1 top to bottom, then column 2 and onwards: n = 16 gives
            // Dis_Col1[16] and n = 17 gives Dis_Col2[1].
            return "LogDataTable.Dis_Col" + ((n - 1) / 16 + 1) + "[" + ((n - 1) % 16 + 1) + "]";
        }

        /// <summary>The entry that a find marks (green) on the page shown.</summary>
        private static string Found(OCBrowser table)
        {
            // Eighty cells, five columns of sixteen, cover a whole page; the first green cell's
            // caption is returned, or null when nothing on the page is marked.
            for (int n = 1; n <= 80; n++)
                if (table.ComponentProperty[Cell(n) + ".BackColor"] == "0,255,0")
                    return table.ComponentProperty[Cell(n) + ".Caption"];
            return null;
        }

        [Test]
        public void OperationLog_PagesFindsByDateAlarmAndBit_ExportsTheLogFiles()
        {
            // The alarm's log code is 0x0C00 combined by OR with the SPD class ID; the viewer
            // shows it as SPD12 0.
            ushort spd = (ushort)(0x0C00 | (ushort)EAlarmClassID.SPD);
            Cnc.OPLogPost(0x0318, 0x0715);                              // 24/07/21
            Cnc.OPLogPost(0x0400, 0x081E);                              // 08:30:00
            Cnc.OPLogPost(0x0010, 25);                                  // I25
            Cnc.OPLogPost(spd, 12);                                     // alarm SPD12
            // A hundred filler entries push the older group off page 1: newest first, the newer
            // SPD12 is entry n and the older one is entry n + 104, so with n from 1 to 7 it lands
            // between 105 and 111, on page 2.
            for (ushort i = 1; i <= 100; i++)
                Cnc.OPLogPost(0x1004, i);
            Cnc.OPLogPost(0x0318, 0x0716);                              // 24/07/22
            Cnc.OPLogPost(0x0400, 0x0905);                              // 09:05:00
            Cnc.OPLogPost(0x0010, 25);
            Cnc.OPLogPost(spd, 12);
            // Two small log files are written so the export can be checked byte for byte, and old
            // copies on the USB disk are deleted first.
            Directory.CreateDirectory(Paths.Dir.User);
            File.WriteAllBytes(Paths.Dir.User + "\\OPLog.0", new byte[] { 1, 2, 3, 4 });
            File.WriteAllBytes(Paths.Dir.User + "\\OPLog.1", new byte[] { 5, 6 });
            Directory.CreateDirectory("/USBDisk");
            File.Delete("/USBDisk/OPLog.0");
            File.Delete("/USBDisk/OPLog.1");
            MainWindow.Start();
            MainWindow.Press("Diagnostic", "SysLog");
            Assert.AreEqual("SysLog", MainWindow.Bar.ActiveFenu);
            OCBrowser table = Window.Page;
            // newest first, after the entries of the keys pressed (a screen key is logged)
            int n = 1;
            // The scan stops at the newer SPD12 entry, after the key presses' own entries; n < 8
            // bounds it to the first seven cells.
            while (n < 8 && table.ComponentProperty[Cell(n) + ".Caption"] != "SPD12 0")
                n++;
            // the keys' entries in the texts of LogTable.xml: the Diagnostic key's screen
            Assert.That(Enumerable.Range(1, n - 1).Select(i => table.ComponentProperty[Cell(i) + ".Caption"]), Has.Member("Diagnostic screen"));
            // Going back in time from n, the I25 entry is at n + 1, the time at n + 2 and the date
            // at n + 3.
            Assert.AreEqual("09:05:00", table.ComponentProperty[Cell(n + 2) + ".Caption"]);
            Assert.AreEqual("24/07/22", table.ComponentProperty[Cell(n + 3) + ".Caption"]);
            // The I25 entry's caption is kept as shown, so the I-bit finds below are compared with
            // it without spelling its format.
            string szIBit = table.ComponentProperty[Cell(n + 1) + ".Caption"];
            MainWindow.Key(table, Keys.PageDown);
            // The next page starts at entry 81, so a page holds 80 entries.
            Assert.AreEqual("81", table.ComponentProperty["LogDataTable.lbl_GrdFlowCol1[1].Caption"]);
            // Back on page 1, the finds start from the newest entries.
            MainWindow.Key(table, Keys.PageUp);

            MainWindow.Answers.Enqueue("2024072");                      // neither a date nor a date and time
            MainWindow.Press("FindDateTime");
            StringAssert.Contains("MMI::Message::InvalidDataInput", Window.LastMessage);
            MainWindow.Answers.Enqueue("202407220900");                 // the first stamp at or after 09:00 that day
            MainWindow.Press("FindDateTime");
            // A successful find switches the bar to the find keys, where FindPrev steps to older
            // matches and FindNext to newer ones.
            Assert.AreEqual("SysLogFindDateTime", MainWindow.Bar.ActiveFenu);
            Assert.AreEqual("09:05:00", Found(table));
            MainWindow.Press("FindPrev");                               // the older stamp, on page 2
            Assert.AreEqual("08:30:00", Found(table));
            MainWindow.Press("FindNext");
            Assert.AreEqual("09:05:00", Found(table));
            MainWindow.Press("FindNext");                               // none newer
            // With no newer match, FindNext gives only a message.
            Assert.AreEqual("MMI::OPLog::SearchNextNotFound", Window.LastMessage);

            // Escape leaves the find bar before another kind of search is started.
            MainWindow.Key(Keys.Escape);
            MainWindow.Answers.Enqueue("SPD12");                        // the next older SPD12: on page 2
            MainWindow.Press("FindAlarm");
            Assert.AreEqual("SysLogFindAlarm", MainWindow.Bar.ActiveFenu);
            // The first row labelled 81 shows the viewer turned to page 2 to show the match.
            Assert.AreEqual("81", table.ComponentProperty["LogDataTable.lbl_GrdFlowCol1[1].Caption"]);
            Assert.AreEqual("SPD12 0", Found(table));
            MainWindow.Press("FindNext");                               // the newer one
            Assert.AreEqual("1", table.ComponentProperty["LogDataTable.lbl_GrdFlowCol1[1].Caption"]);
            Assert.AreEqual("SPD12 0", Found(table));

            MainWindow.Key(Keys.Escape);
            MainWindow.Answers.Enqueue("I25");
            MainWindow.Press("FindIBit");
            // The first I25 match carries the caption kept from page 1.
            Assert.AreEqual(szIBit, Found(table));
            MainWindow.Press("FindPrev");                               // the older one
            Assert.AreEqual("81", table.ComponentProperty["LogDataTable.lbl_GrdFlowCol1[1].Caption"]);
            Assert.AreEqual(szIBit, Found(table));

            MainWindow.Key(Keys.Escape);
            // F1 is queued for the export dialog that the press opens; the copies must equal the
            // planted files byte for byte.
            MainWindow.Operator.Enqueue(Window.DialogKey(Keys.F1));
            MainWindow.Press("Export");                                 // to the USB disk
            CollectionAssert.AreEqual(new byte[] { 1, 2, 3, 4 }, File.ReadAllBytes("/USBDisk/OPLog.0"));
            CollectionAssert.AreEqual(new byte[] { 5, 6 }, File.ReadAllBytes("/USBDisk/OPLog.1"));
            MainWindow.Press("Exit");
            // Exit returns to a Diagnostic bar.
            StringAssert.StartsWith("Diagnostic", MainWindow.Bar.ActiveFenu);
        }

        [Test]
        public void JobLog_ARowPerProgramRun_ExportedAsText_ClearedOnlyWhenConfirmed()
        {
            // Records.str and WorkRec.txt are deleted so the table and the export hold only this
            // run's rows; each program's first line is the comment later shown in its row.
            Directory.CreateDirectory(Paths.CncDir.NC);
            Directory.CreateDirectory(Paths.Dir.User);
            File.Delete(Paths.Dir.User + "\\Records.str");
            File.WriteAllText(Paths.CncDir.NC + "\\O0201", "(BRACKET)\r\nG0 X0\r\nM30\r\n");
            File.WriteAllText(Paths.CncDir.NC + "\\O0202", "(FLANGE)\r\nG0 Y0\r\nM30\r\n");
            Directory.CreateDirectory("/USBDisk");
            File.Delete("/USBDisk/WorkRec.txt");
            int reg3 = (int)CncRegistryVarIndex.USER_REG3;
            MainWindow.Start();
            MainWindow.Press("Run", "WorkRecord");
            Assert.IsInstanceOf<Scr_WorkRecord>(MainWindow.Active);
            Assert.AreEqual("WorkRecord", MainWindow.Bar.ActiveFenu);
            OCCycleEdit table = MainWindow.Find<OCCycleEdit>(MainWindow.Active);

            Assert.IsTrue(MMIApi.SelectMainProgram("O0201"));
            Assert.AreEqual("O0201", table.ComponentProperty["Lab_CurProgram.Caption"]);
            Cnc.PLC.RRegister[1000] = 1;                                 // the PLC: a cycle ran
            // The register is set to the current T_TIME less 3725, so the row's time reads 1:02:05
            // (3725 s = 1 h 2 min 5 s); the check stops at 1:02:0 to leave a few seconds' slack.
            Cnc.RegistryVar[reg3] = Cnc.State[Device_Type.T_TIME] - 3725;
            // Selecting another program after a cycle adds a row for the previous one, O0201, and
            // LineXml[0] is the newest row.
            Assert.IsTrue(MMIApi.SelectMainProgram("O0202"));
            // Length runs one above the rows recorded: 2 with one row here, 3 with two, and 1
            // after clearing.
            Assert.AreEqual(2, table.Length);
            StringAssert.Contains("Value=\"O0201\"", table.LineXml[0]);
            StringAssert.Contains("Value=\"(BRACKET)\"", table.LineXml[0]);
            StringAssert.Contains("Value=\"1:02:0", table.LineXml[0]);
            Cnc.PLC.SBit[34] = 0xFF;                                     // M30 (S34): no cycle since, no row
            MainWindow.Pump(700);
            Assert.AreEqual(2, table.Length);
            // S34 is dropped, a cycle is flagged and S34 is set again, with a pump between each
            // step so the screen sees them in turn; this time a row for O0202 is added.
            Cnc.PLC.SBit[34] = 0;
            Cnc.PLC.RRegister[1000] = 1;
            MainWindow.Pump(700);
            Cnc.PLC.SBit[34] = 0xFF;                                     // the part count reached: O0202's row
            MainWindow.Pump(700);
            Assert.AreEqual(3, table.Length);
            StringAssert.Contains("Value=\"O0202\"", table.LineXml[0]);
            MainWindow.Pump(100);                                        // shown as the table's first row, in the current line's colours
            Assert.AreEqual("O0202", table.ComponentProperty["L0_Col_ProgName.Caption"]);
            // The newest row is drawn in the current line's yellow.
            Assert.AreEqual("255,255,0", table.ComponentProperty["L0_Col_ProgName.BackColor"]);
            Cnc.PLC.SBit[34] = 0;

            // The table is saved before clearing, so the export holds all three rows.
            MainWindow.Operator.Enqueue(Window.DialogKey(Keys.F1));
            MainWindow.Press("Save");
            // Clear asks for confirmation: No keeps the three rows, and Yes leaves only the one
            // row the table always has.
            MainWindow.Answers.Enqueue("No");
            MainWindow.Press("Clear");
            Assert.AreEqual(3, table.Length);
            MainWindow.Answers.Enqueue("Yes");
            MainWindow.Press("Clear");
            Assert.AreEqual(1, table.Length);
            MainWindow.Press("Exit");
            Assert.IsInstanceOf<Scr_Monitor>(MainWindow.Active);
            StringAssert.StartsWith("Run_Mill", MainWindow.Bar.ActiveFenu);

            // The export is tab-separated: a header of text keys, then one line per table row
            // numbered from 0 newest first, so 1 + 3 = 4 lines, with O0201's line ending in its
            // program comment and a tab.
            string[] lines = File.ReadAllLines("/USBDisk/WorkRec.txt");
            Assert.AreEqual(4, lines.Length);
            StringAssert.StartsWith("MMI::WorkRecord::No\tMMI::WorkRecord::Col_ProgName\t", lines[0]);
            StringAssert.StartsWith("0\tO0202\t", lines[1]);
            StringAssert.StartsWith("1\tO0201\t", lines[2]);
            StringAssert.EndsWith("\t(BRACKET)\t", lines[2]);
            // The cycle register is cleared for later tests.
            Cnc.PLC.RRegister[1000] = 0;
        }
    }
}
