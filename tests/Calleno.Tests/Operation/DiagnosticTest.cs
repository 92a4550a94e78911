using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.Operation
{
    /// <summary>The diagnostic tables (Scr_Diagnostic): PLC bits, registers, timers, counters and variables.</summary>
    [TestFixture]
    public class DiagnosticTest
    {
        [Test]
        public void Diagnostic_ShowsBitsRegistersTimersCountersAndVariables_GoesToAnAddress_ChangesAVariable()
        {
            Cnc.PLC.IBit[25] = 0xFF;
            Cnc.PLC.CBit[3] = 0xFF;
            Cnc.PLC.RRegister[1005] = 4321;
            Cnc.PLC.Timer[70].Setting = 500;
            Cnc.PLC.Timer[70].Elapse = 120;
            Cnc.PLC.Counter[3].Count = 7;
            Cnc.GlobalVar[1005] = 2.5;
            string szGoTo = "1005";
            using (Shell shell = new Shell())
            {
                shell.Answer = delegate(Form f)
                {
                    if (f is Frm_MMIInput)
                        ((Frm_MMIInput)f).InputValue = szGoTo;   // the operator types the address
                    Shell.Ok(f);
                };
                shell.Add(new Scr_Diagnostic());
                shell.Press(Keys.F6);                            // main: Diagnose (I bits)
                Shell.Wait(150);
                OCBrowser table = Shell.Find<OCBrowser>(shell.Active);
                Assert.AreEqual("20", table.ComponentProperty["BitsTable.lbl_GrdFlow[2].Caption"]);
                Assert.AreEqual("FF", table.ComponentProperty["BitsTable.Dis_Col6[2].Caption"]);
                Assert.AreEqual("0", table.ComponentProperty["BitsTable.Dis_Col5[2].Caption"]);

                shell.Press(Keys.F1);                            // Diagnostic: PLC
                shell.Press(Keys.F3);                            // PLC: C bits
                Shell.Wait(150);
                Assert.AreEqual("FF", table.ComponentProperty["BitsTable.Dis_Col4[1].Caption"]);

                shell.Press(Keys.F7);                            // PLC: timers, next page
                shell.Key(table, Keys.Next);
                Shell.Wait(150);
                Assert.AreEqual("70", table.ComponentProperty["TimerCounterTable.lbl_GrdFlowCol1[7].Caption"]);
                Assert.AreEqual("120", table.ComponentProperty["TimerCounterTable.lbl_Value1[7].Caption"]);
                Assert.AreEqual("500", table.ComponentProperty["TimerCounterTable.lbl_Set1[7].Caption"]);
                shell.Press(Keys.F8);                            // PLC: counters
                Shell.Wait(150);
                Assert.AreEqual("7", table.ComponentProperty["TimerCounterTable.lbl_Value1[4].Caption"]);

                shell.Press(Keys.F6);                            // PLC: registers, go to R1005
                shell.Press(Keys.F1);
                Shell.Wait(150);
                Assert.AreEqual("1000", table.ComponentProperty["RegisterTable.lbl_GrdFlow[5].Caption"]);
                Assert.AreEqual("4321", table.ComponentProperty["RegisterTable.lbl_Col6[5].Caption"]);
                szGoTo = "R5";                                   // not a number: the page stays
                shell.Press(Keys.F1);
                Shell.Wait(150);
                Assert.AreEqual("4321", table.ComponentProperty["RegisterTable.lbl_Col6[5].Caption"]);

                shell.Fenubar.LinkTo("Diagnostic");
                shell.Press(Keys.F3);                            // Diagnostic: variables, go to #1005
                szGoTo = "1005";
                shell.Press(Keys.F1);
                Assert.AreEqual("GlobalDataTable.Inp_Col3[13]", table.FocusName);
                Assert.AreEqual("1005", table.ComponentProperty["GlobalDataTable.lbl_GrdFlowCol3[13].Caption"]);
                Assert.AreEqual("2.50000", table.ComponentProperty["GlobalDataTable.Inp_Col3[13].Value"]);
                shell.Key(table, Keys.Enter);
                shell.Type(table, "7.25", Keys.Enter);
                Assert.AreEqual(7.25, Cnc.GlobalVar[1005]);
            }
            Cnc.PLC.IBit[25] = Cnc.PLC.CBit[3] = 0;
            Cnc.PLC.RRegister[1005] = 0;
            Cnc.PLC.Timer[70].Setting = Cnc.PLC.Timer[70].Elapse = Cnc.PLC.Counter[3].Count = 0;
            Cnc.GlobalVar[1005] = 0;
        }
    }
}
