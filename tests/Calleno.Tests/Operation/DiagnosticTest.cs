/*
 * Walks the PLC and variable diagnostic tables of Scr_Diagnostic from the main window. Values are
 * planted in the simulated PLC and global variables before the window starts. Each table is
 * reached through its bar keys, and captions are read from the one OCBrowser page that all the
 * tables share, with a pump after each change of table. Goto keys take their address from
 * MainWindow.Answers, which is filled before the press, and every planted value is set back to
 * zero at the end.
 */
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.Operation
{
    /// <summary>The diagnostic tables (Scr_Diagnostic) at CncMon's main window: PLC bits, registers, timers, counters and variables.</summary>
    [TestFixture]
    public class DiagnosticTest
    {
        [Test]
        public void Diagnostic_ShowsBitsTimersAndCounters()
        {
            Cnc.PLC.IBit[25] = 0xFF;
            Cnc.PLC.CBit[3] = 0xFF;
            Cnc.PLC.Timer[70].Setting = 500;
            Cnc.PLC.Timer[70].Elapse = 120;
            Cnc.PLC.Counter[3].Count = 7;
            MainWindow.Start();
            MainWindow.Press("Diagnostic");                              // I bits
            Assert.IsInstanceOf<Scr_Diagnostic>(MainWindow.Active);
            OCBrowser table = Window.Page;
            MainWindow.Pump(150);
            // Each row holds ten bits from its label: I25 is in the row labelled 20, column 6 (20
            // + 5), and column 5, bit 24, stays 0.
            Assert.AreEqual("20", table.ComponentProperty["BitsTable.lbl_GrdFlow[2].Caption"]);
            Assert.AreEqual("FF", table.ComponentProperty["BitsTable.Dis_Col6[2].Caption"]);
            Assert.AreEqual("0", table.ComponentProperty["BitsTable.Dis_Col5[2].Caption"]);

            MainWindow.Press("PLC", "CBit");
            MainWindow.Pump(150);
            // C3 is column 4 of the first row.
            Assert.AreEqual("FF", table.ComponentProperty["BitsTable.Dis_Col4[1].Caption"]);
            MainWindow.Press("Timer");
            // Timer 70 is on the second page, in row 7.
            MainWindow.Key(table, Keys.Next);                            // the next page
            MainWindow.Pump(150);
            Assert.AreEqual("70", table.ComponentProperty["TimerCounterTable.lbl_GrdFlowCol1[7].Caption"]);
            Assert.AreEqual("120", table.ComponentProperty["TimerCounterTable.lbl_Value1[7].Caption"]);
            Assert.AreEqual("500", table.ComponentProperty["TimerCounterTable.lbl_Set1[7].Caption"]);
            MainWindow.Press("Counter");
            MainWindow.Pump(150);
            Assert.AreEqual("7", table.ComponentProperty["TimerCounterTable.lbl_Value1[4].Caption"]);
            // The planted bits, timer and counter are zeroed so later tests start clean.
            Cnc.PLC.IBit[25] = Cnc.PLC.CBit[3] = 0;
            Cnc.PLC.Timer[70].Setting = Cnc.PLC.Timer[70].Elapse = Cnc.PLC.Counter[3].Count = 0;
        }

        [Test]
        public void RegistersAndVariables_GoToTheAddressTyped_NotToOneThatIsNoNumber_AVariableIsChanged()
        {
            // Register and variable share the address 1005, so the same typed answer serves both
            // goto keys.
            Cnc.PLC.RRegister[1005] = 4321;
            Cnc.GlobalVar[1005] = 2.5;
            MainWindow.Start();
            MainWindow.Press("Diagnostic", "PLC", "Reg");
            Assert.AreEqual("PLCReg", MainWindow.Bar.ActiveFenu);
            OCBrowser table = Window.Page;
            MainWindow.Answers.Enqueue("1005");
            MainWindow.Press("RegGoTo");
            MainWindow.Pump(150);
            // Going to 1005 shows the row labelled 1000 with R1005 in column 6, that is 1000 + 5.
            Assert.AreEqual("1000", table.ComponentProperty["RegisterTable.lbl_GrdFlow[5].Caption"]);
            Assert.AreEqual("4321", table.ComponentProperty["RegisterTable.lbl_Col6[5].Caption"]);
            MainWindow.Answers.Enqueue("R5");                            // not a number: the page stays
            MainWindow.Press("RegGoTo");
            MainWindow.Pump(150);
            Assert.AreEqual("4321", table.ComponentProperty["RegisterTable.lbl_Col6[5].Caption"]);

            // Home returns to the main bar so the Diagnostic key can be pressed again.
            MainWindow.Home();
            MainWindow.Press("Diagnostic", "ComVar");
            Assert.AreEqual("ComVar", MainWindow.Bar.ActiveFenu);
            MainWindow.Answers.Enqueue("1005");
            MainWindow.Press("ComVarGoTo");
            // The goto puts the focus on the variable's own input cell, row 13 of column 3, whose
            // value is shown with five decimals.
            Assert.AreEqual("GlobalDataTable.Inp_Col3[13]", table.FocusName);
            Assert.AreEqual("1005", table.ComponentProperty["GlobalDataTable.lbl_GrdFlowCol3[13].Caption"]);
            Assert.AreEqual("2.50000", table.ComponentProperty["GlobalDataTable.Inp_Col3[13].Value"]);
            // The first Enter opens the cell, and the second commits the typed 7.25 straight into
            // Cnc.GlobalVar.
            MainWindow.Key(table, Keys.Enter);
            MainWindow.Type(table, "7.25");
            MainWindow.Key(table, Keys.Enter);
            Assert.AreEqual(7.25, Cnc.GlobalVar[1005]);
            Cnc.PLC.RRegister[1005] = 0;
            Cnc.GlobalVar[1005] = 0;
        }

        [Test]
        public void SystemFastAndCoordinateData_HaveTheirKeys()
        {
            MainWindow.Start();
            MainWindow.Press("Diagnostic", "SysData");
            Assert.AreEqual("SysData", MainWindow.Bar.ActiveFenu);
            MainWindow.Answers.Enqueue("250");
            MainWindow.Press("SysDataGoTo");
            // An empty answer queue shows the goto asked for an address and took the queued 250.
            Assert.AreEqual(0, MainWindow.Answers.Count);
            MainWindow.Key(Keys.Escape);
            MainWindow.Press("FastData", "AxesData", "SysData");
            Assert.AreEqual("FastData", MainWindow.Bar.ActiveFenu);
            MainWindow.Key(Keys.Escape);
            MainWindow.Press("ComVar", "CoordVar");
            Assert.AreEqual("CoordVar", MainWindow.Bar.ActiveFenu);
            MainWindow.Answers.Enqueue("1000");
            MainWindow.Press("CoordVarGoTo");
            // Here too the queued 1000 must be taken by the goto.
            Assert.AreEqual(0, MainWindow.Answers.Count);
            Assert.IsInstanceOf<Scr_Diagnostic>(MainWindow.Active);
        }
    }
}
