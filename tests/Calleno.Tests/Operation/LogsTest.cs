using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.Operation
{
    /// <summary>The operation-log viewer (Scr_SysInfo) and the job log (Scr_WorkRecord).</summary>
    [TestFixture]
    public class LogsTest
    {
        [Test]
        public void OperationLog_PagesFindsByDateAlarmAndBit_ExportsTheLogFiles()
        {
            ushort spd = (ushort)(0x0C00 | (ushort)EAlarmClassID.SPD);
            Cnc.OPLogPost(0x0318, 0x0715);                      // 24/07/21
            Cnc.OPLogPost(0x0400, 0x081E);                      // 08:30:00
            Cnc.OPLogPost(0x0010, 25);                          // I25
            Cnc.OPLogPost(spd, 12);                             // alarm SPD12
            for (ushort i = 1; i <= 100; i++)
                Cnc.OPLogPost(0x1004, i);
            Cnc.OPLogPost(0x0318, 0x0716);                      // 24/07/22
            Cnc.OPLogPost(0x0400, 0x0905);                      // 09:05:00
            Cnc.OPLogPost(0x0010, 25);
            Cnc.OPLogPost(spd, 12);
            Directory.CreateDirectory(Paths.Dir.User);
            File.WriteAllBytes(Paths.Dir.User + "\\OPLog.0", new byte[] { 1, 2, 3, 4 });
            File.WriteAllBytes(Paths.Dir.User + "\\OPLog.1", new byte[] { 5, 6 });
            Directory.CreateDirectory("/USBDisk");
            File.Delete("/USBDisk/OPLog.0");
            File.Delete("/USBDisk/OPLog.1");
            string szFind = "";
            using (Shell shell = new Shell())
            {
                shell.Answer = delegate(Form f)
                {
                    if (f is Frm_MMIInput)
                        ((Frm_MMIInput)f).InputValue = szFind;
                    Shell.Ok(f);
                };
                shell.Add(new Scr_SysInfo());
                shell.Fenubar.LinkTo("Diagnostic");
                shell.Press(Keys.F6);                            // Diagnostic: log
                OCBrowser table = Shell.Find<OCBrowser>(shell.Active);
                Assert.AreEqual("SPD12 0", table.ComponentProperty["LogDataTable.Dis_Col1[1].Caption"]);
                Assert.AreEqual("09:05:00", table.ComponentProperty["LogDataTable.Dis_Col1[3].Caption"]);
                Assert.AreEqual("24/07/22", table.ComponentProperty["LogDataTable.Dis_Col1[4].Caption"]);
                shell.Key(table, Keys.PageDown);
                Assert.AreEqual("81", table.ComponentProperty["LogDataTable.lbl_GrdFlowCol1[1].Caption"]);
                Assert.AreEqual("24/07/21", table.ComponentProperty["LogDataTable.Dis_Col2[12].Caption"]);
                shell.Key(table, Keys.PageUp);

                szFind = "2024072";                              // neither a date nor a date and time
                shell.Press(Keys.F1);
                StringAssert.Contains("MMI::Message::InvalidDataInput", shell.Messages[shell.Messages.Count - 1]);
                szFind = "202407220900";                         // the first stamp at or after 09:00 that day
                shell.Press(Keys.F1);
                Assert.AreEqual("0,255,0", table.ComponentProperty["LogDataTable.Dis_Col1[3].BackColor"]);

                shell.Fenubar.LinkTo("SysLog");
                szFind = "SPD12";                                // the next older SPD12: on page 2
                shell.Press(Keys.F2);
                Assert.AreEqual("81", table.ComponentProperty["LogDataTable.lbl_GrdFlowCol1[1].Caption"]);
                Assert.AreEqual("0,255,0", table.ComponentProperty["LogDataTable.Dis_Col2[9].BackColor"]);
                shell.Press(Keys.F1);                            // SysLogFindAlarm: next (newer)
                Assert.AreEqual("1", table.ComponentProperty["LogDataTable.lbl_GrdFlowCol1[1].Caption"]);
                Assert.AreEqual("0,255,0", table.ComponentProperty["LogDataTable.Dis_Col1[1].BackColor"]);

                shell.Fenubar.LinkTo("SysLog");
                szFind = "I25";
                shell.Press(Keys.F3);
                Assert.AreEqual("0,255,0", table.ComponentProperty["LogDataTable.Dis_Col1[2].BackColor"]);
                shell.Press(Keys.F2);                            // SysLogFindIBit: previous (older)
                Assert.AreEqual("0,255,0", table.ComponentProperty["LogDataTable.Dis_Col2[10].BackColor"]);

                shell.Fenubar.LinkTo("SysLog");
                shell.Press(Keys.F4);                            // export to the USB disk
            }
            CollectionAssert.AreEqual(new byte[] { 1, 2, 3, 4 }, File.ReadAllBytes("/USBDisk/OPLog.0"));
            CollectionAssert.AreEqual(new byte[] { 5, 6 }, File.ReadAllBytes("/USBDisk/OPLog.1"));
        }
    
        [Test]
        public void JobLog_ARowPerProgramRun_ExportedAsText_ClearedOnlyWhenConfirmed()
        {
            Directory.CreateDirectory(Paths.CncDir.NC);
            Directory.CreateDirectory(Paths.Dir.User);
            File.Delete(Paths.Dir.User + "\\Records.str");
            File.WriteAllText(Paths.CncDir.NC + "\\O0201", "(BRACKET)\r\nG0 X0\r\nM30\r\n");
            File.WriteAllText(Paths.CncDir.NC + "\\O0202", "(FLANGE)\r\nG0 Y0\r\nM30\r\n");
            Directory.CreateDirectory("/USBDisk");
            File.Delete("/USBDisk/WorkRec.txt");
            DialogResult answer = DialogResult.No;
            int reg3 = (int)CncRegistryVarIndex.USER_REG3;
            using (Shell shell = new Shell())
            {
                shell.Answer = delegate(Form f)
                {
                    if (f is Frm_MMIMessageBox && f.Text.StartsWith("MMI::WorkRecord::Title"))
                        f.DialogResult = answer;
                    else
                        Shell.Ok(f);
                };
                shell.Add(new Scr_WorkRecord());
                shell.Fenubar.LinkTo("Run_Mill");
                shell.Press(Keys.F5);                            // Run: work record
                Assert.IsInstanceOf<Scr_WorkRecord>(shell.Active);
                OCCycleEdit table = Shell.Find<OCCycleEdit>(shell.Active);
                Assert.AreEqual(1, table.Length);                // the end of the table only

                Assert.IsTrue(MMIApi.SelectMainProgram("O0201"));
                Assert.AreEqual("O0201", table.ComponentProperty["Lab_CurProgram.Caption"]);
                Cnc.PLC.RRegister[1000] = 1;                     // the PLC: a cycle ran
                Cnc.RegistryVar[reg3] = Cnc.State[Device_Type.T_TIME] - 3725;
                Assert.IsTrue(MMIApi.SelectMainProgram("O0202"));
                Assert.AreEqual(2, table.Length);
                StringAssert.Contains("Value=\"O0201\"", table.LineXml[0]);
                StringAssert.Contains("Value=\"(BRACKET)\"", table.LineXml[0]);
                StringAssert.Contains("Value=\"1:02:0", table.LineXml[0]);
                shell.Do("DoAddWorkRecord");                     // no cycle since: no row
                Assert.AreEqual(2, table.Length);
                Cnc.PLC.RRegister[1000] = 1;
                shell.Do("DoAddWorkRecord");                     // the part count reached: O0202's row
                Assert.AreEqual(3, table.Length);
                StringAssert.Contains("Value=\"O0202\"", table.LineXml[0]);

                shell.Press(Keys.F1);                            // WorkRecord: export
                shell.Press(Keys.F2);                            // WorkRecord: clear, answered No
                Assert.AreEqual(3, table.Length);
                answer = DialogResult.Yes;
                shell.Press(Keys.F2);
                Assert.AreEqual(1, table.Length);
            }
            string[] lines = File.ReadAllLines("/USBDisk/WorkRec.txt");
            Assert.AreEqual(4, lines.Length);
            StringAssert.StartsWith("MMI::WorkRecord::No\tMMI::WorkRecord::Col_ProgName\t", lines[0]);
            StringAssert.StartsWith("0\tO0202\t", lines[1]);
            StringAssert.StartsWith("1\tO0201\t", lines[2]);
            StringAssert.EndsWith("\t(BRACKET)\t", lines[2]);
            Cnc.PLC.RRegister[1000] = 0;
            Cnc.AssignMainProgram(1, "", 0, 1);
        }
    }
}
