/*
 * NUnit tests for the tool-number and tool-management screens. Each test starts the controller
 * with At.Start, sets up state through Cnc (PLC registers, parameters, CNC status) and opens a
 * screen through MainWindow. It then types values into components of the page returned by At.Page
 * and checks the registers, component properties and MainWindow.Messages. The second fixture sets
 * parameter 3228 to 1 before its tests start and closes the main window once they are done.
 */
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.Tools
{
    [TestFixture]
    public class ToolNumbersTest
    {
        [Test]
        public void ToolNumbers_AreWrittenToTheirRegisters_AndTheNextPageShowsItsOwn()
        {
            At.Start();
            // The two registers are cleared so that the later checks prove the entries wrote them.
            // Registers 104 and 133 are given known values to compare against.
            Cnc.PLC.RRegister[103] = 0;
            Cnc.PLC.RRegister[115] = 0;
            Cnc.PLC.RRegister[104] = 9;
            Cnc.PLC.RRegister[133] = 5;
            MainWindow.Press("Machine", "ToolNo");
            Assert.IsInstanceOf<Scr_ToolNo>(MainWindow.Active);
            OCBrowser page = At.Page<OCBrowser>();

            At.Enter(page, "ToolNoTable.Inp_Col1[1]", "12");
            At.Enter(page, "ToolNoTable.Inp_Col2[3]", "7");
            // T3 is not a number. The check that register 104 still holds its preset 9 depends on
            // this entry writing nothing.
            At.Enter(page, "ToolNoTable.Inp_Col1[2]", "T3");
            Assert.AreEqual(12, Cnc.PLC.RRegister[103]);
            Assert.AreEqual(7, Cnc.PLC.RRegister[115]);
            Assert.AreEqual(9, Cnc.PLC.RRegister[104]);
            Assert.AreEqual("13", page.ComponentProperty["ToolNoTable.lbl_FlowCol2[3].Caption"]);

            // After the Next key, the test expects the first input to show 5, the value preset in
            // register 133.
            MainWindow.Key(page, Keys.Next);
            Assert.AreEqual("31", page.ComponentProperty["ToolNoTable.lbl_FlowCol1[1].Caption"]);
            Assert.AreEqual("5", page.ComponentProperty["ToolNoTable.Inp_Col1[1].Value"]);
        }

        [Test]
        public void ToolNumbers_DuringACycle_AreRefused_AndTheLastValueIsNotWrittenAgain()
        {
            At.Start();
            MainWindow.Press("Machine", "ToolNo");
            OCBrowser page = At.Page<OCBrowser>();
            // The value shown before any entry is kept, so the refused entry can be checked
            // against it.
            string szSecond = page.ComponentProperty["ToolNoTable.Inp_Col1[2].Value"];

            // This entry is made before the cycle starts, so it is expected to be kept as 15.
            At.Enter(page, "ToolNoTable.Inp_Col1[1]", "15");
            Cnc.State.CncStatus = Cnc.ECncStatus.CycleStart;
            At.Enter(page, "ToolNoTable.Inp_Col1[2]", "4");

            Assert.AreEqual("15", page.ComponentProperty["ToolNoTable.Inp_Col1[1].Value"]);
            Assert.AreEqual(szSecond, page.ComponentProperty["ToolNoTable.Inp_Col1[2].Value"]);
            // Only one message is expected: the refusal of the entry made during the cycle.
            Assert.AreEqual(new string[] { ResMap.Lookup("MMI::Tool4M::SetToolLengthInthibit") }, MainWindow.Messages.ToArray());
        }

        /// <summary>The tool manager's key is off until parameter 3228 turns the manager on.</summary>
        [Test]
        public void ToolLife_IsKeptInTheRegisters_AndAToolNearItsEndOrPastItIsMarked()
        {
            At.Start();
            // The key is checked before parameter 3228 is set, so it must start disabled.
            Assert.IsFalse(MainWindow.Bar.Button["OffsetNext.ToolManagement"].Enabled);
            Cnc.Param[3228] = 1;
            Cnc.Simulate.ParamChanged();
            MainWindow.Press("Offset");
            MainWindow.Key(Keys.Escape);
            MainWindow.Press("ToolManagement");
            Assert.IsInstanceOf<Scr_ToolManagement>(MainWindow.Active);
            OCBrowser page = At.Page<OCBrowser>();

            At.Enter(page, "inp_status[0]", "1");
            At.Enter(page, "inp_maxLife[0]", "600");
            At.Enter(page, "inp_announce[0]", "20");
            // Row 0 has 10 of its 600 left (600 - 590), which is within the announce value of 20.
            // Register 2116 is therefore expected to read AlmostOver.
            At.Enter(page, "inp_curLife[0]", "590");
            At.Enter(page, "inp_status[1]", "1");
            At.Enter(page, "inp_maxLife[1]", "300");
            // Row 1's current value reaches its maximum (300 of 300), and register 2126 is
            // expected to read Over.
            At.Enter(page, "inp_curLife[1]", "300");
            // The time 0:01:30 is expected in register 2125 as 90, that is 60 + 30 seconds.
            At.Enter(page, "inp_announce[1]", "0:01:30");
            At.Enter(page, "inp_Turr[1]", "120");
            MainWindow.Key(page, Keys.PageUp);
            At.Enter(page, "inp_status[11]", "1");
            At.Enter(page, "inp_maxLife[11]", "60");
            // 61 is past the maximum of 60, so row 11 is expected to be marked Over, both in
            // register 3066 and in its status field.
            At.Enter(page, "inp_curLife[11]", "61");
            MainWindow.Pump(700);

            Assert.AreEqual(600, Cnc.PLC.RRegister[2114]);
            Assert.AreEqual(590, Cnc.RegistryVar[2113]);
            Assert.AreEqual(90, Cnc.PLC.RRegister[2125]);
            Assert.AreEqual((int)ToolMgrStatus.AlmostOver, Cnc.PLC.RRegister[2116]);
            Assert.AreEqual((int)ToolMgrStatus.Over, Cnc.PLC.RRegister[2126]);
            Assert.AreEqual((int)ToolMgrStatus.Over, Cnc.PLC.RRegister[3066]);
            Assert.AreEqual(1, Cnc.PLC.RRegister[3100]);
            Assert.AreEqual(0, Cnc.PLC.RRegister[2120]);
            // Exactly one range error is expected across all the entries above.
            Assert.AreEqual(new string[] { ResMap.Lookup("OCBrowser::ErrInvalidRange") }, MainWindow.Messages.ToArray());
            Assert.AreEqual("96", page.ComponentProperty["lal_No[11].Caption"]);
            Assert.AreEqual(ResMap.Lookup("ToolManagement::Over"), page.ComponentProperty["inp_status[11].Value"]);
        }
    }
}

namespace Calleno.Tests.ToolManagementOn
{
    using Calleno.Tests.Tools;

    /// <summary>A controller that powers on with its tool manager on (parameter 3228 is 1), in a process of its own (its namespace).</summary>
    [TestFixture]
    public class ToolManagementOnTest
    {
        [OneTimeSetUp]
        public void PowerOn()
        {
            // The parameter is set before any At.Start, so the controller starts with the tool
            // manager already on.
            Cnc.Param[3228] = 1;
        }

        [OneTimeTearDown]
        public void PowerOff()
        {
            MainWindow.Close();
        }

        [Test]
        public void TurningTheManagerOff_BeforeItsScreenWasOpened_TakesItsKeyAway()
        {
            At.Start();
            Assert.IsTrue(MainWindow.Bar.Button["OffsetNext.ToolManagement"].Enabled);
            Cnc.Param[3228] = 0;
            Cnc.Simulate.ParamChanged();
            // The pump runs before the check, so the parameter change has time to reach the key.
            MainWindow.Pump(300);
            Assert.IsFalse(MainWindow.Bar.Button["OffsetNext.ToolManagement"].Enabled);
        }
    }
}
