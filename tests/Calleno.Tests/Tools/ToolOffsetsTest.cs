/*
 * Exercises the mill tool table reached through the offset key. Values typed per tool row land in
 * Cnc.ToolTable.Mill, lengths are taught from controller state, and pages and relative positions
 * can be cleared. Entries are limited by a parameter or refused while machining. MillTools opens
 * the table from the work-frame screen. ClearTools resets tools 1 to 12, relative Z and
 * RegistryVar 4013 after each test so that values set in one test do not carry into the next.
 */
using Calleno.MMICommon;
using Calleno.MMICommon.OBControl;
using Calleno.OpenCNC;
using NUnit.Framework;

namespace Calleno.Tests.Tools
{
    [TestFixture]
    public class ToolOffsetsTest
    {
        [TearDown]
        public void ClearTools()
        {
            for (int n = 1; n <= 12; n++)
                Cnc.ToolTable.Mill[n] = new Cnc.TMillTool();
            Cnc.State.RelativePosition[2] = 0;
            Cnc.RegistryVar[4013] = 0;
        }

        /// <summary>The offset key pressed on the work frames of the Mill: the tool table, on the Mill's tool menu.</summary>
        private static OB_Extension MillTools()
        {
            At.Start();
            MainWindow.Press("Machine", "WorkPiece");
            MainWindow.Home();
            MainWindow.Press("Offset");
            At.Menu("MenuToolSet_Mill");
            Assert.IsInstanceOf<Scr_ToolMill>(MainWindow.Active);
            return At.Page<OB_Extension>();
        }

        [Test]
        public void MillToolOffsets_AreWrittenPerTool_AndLengthIsMeasuredFromTheMachineOrRelativePosition()
        {
            // State 103 and State 143 are the sources of the two taught lengths. SetToolMachCoord
            // on row 4 gives 123.456 from 123456, and SetToolRelCoord on row 5 gives −45.678 from
            // −45678.
            Cnc.Param[3245] = 500;
            Cnc.Simulate.ParamChanged();
            Cnc.State[103] = 123456;
            Cnc.State[143] = -45678;
            Cnc.State[263] = 3;
            OB_Extension page = MillTools();

            At.Enter(page, "TableMill.Inp_ToolGeometry[2]", "5.0");
            At.Enter(page, "TableMill.Inp_LengthWear[3]", "0.02");
            At.Enter(page, "TableMill.Inp_LengthWear[4]", "0.05");
            // The empty entry on row 4's length comes just before SetToolMachCoord, which teaches
            // that row. Its length becomes 123.456, and its wear, entered as 0.05, goes back to 0.
            At.Enter(page, "TableMill.Inp_LengthGeometry[4]", "");
            MainWindow.Press("SetToolMachCoord");
            page.SetFocusTo("TableMill.Inp_LengthGeometry[5]");
            MainWindow.Press("SetToolRelCoord");
            // ClearZRelPos zeroes RelativePosition 2, and WorkPieceCoord switches to the
            // work-frame screen.
            MainWindow.Press("ClearZRelPos", "WorkPieceCoord");
            Assert.IsInstanceOf<Scr_WorkPiece>(MainWindow.Active);
            At.Menu("Offset_Mill");

            Assert.AreEqual(5.0, Cnc.ToolTable.Mill[2].RadiusGeometry);
            Assert.AreEqual(0.02, Cnc.ToolTable.Mill[3].LengthWear);
            Assert.AreEqual(123.456, Cnc.ToolTable.Mill[4].LengthGeometry);
            Assert.AreEqual(0, Cnc.ToolTable.Mill[4].LengthWear);
            Assert.AreEqual(-45.678, Cnc.ToolTable.Mill[5].LengthGeometry);
            Assert.AreEqual(0, Cnc.State.RelativePosition[2]);
            // After coming back to the table, it shows the length taught on row 4.
            Assert.AreEqual("123.456", page.ComponentProperty["TableMill.Inp_LengthGeometry[4].Value"]);
            Assert.AreEqual(new string[] { ResMap.Lookup("MMI::Tool4M::DoSetToolMachCoord"), ResMap.Lookup("MMI::Tool4M::DoSetToolRelCoord") },
                MainWindow.Messages.ToArray());
        }

        /// <summary>The offset menu's wear key: the table, a length taught at the cursor, the page cleared, relative positions cleared.</summary>
        [Test]
        public void MillToolTable_TeachesALength_ClearsItsPage_AndClearsRelativePositions()
        {
            At.Start();
            // AutoToolLenSet on row 2 takes State 103 (50000) as 50.0.
            Cnc.State[103] = 50000;
            Cnc.State[263] = 3;
            Cnc.State.RelativePosition[0] = 1500;
            Cnc.State.RelativePosition[1] = 2500;
            Cnc.TMillTool tool = new Cnc.TMillTool();
            tool.RadiusGeometry = 3;
            Cnc.ToolTable.Mill[3] = tool;
            MainWindow.Press("Machine", "ToolNo");
            MainWindow.Home();
            MainWindow.Press("Offset");
            MainWindow.Key(System.Windows.Forms.Keys.Escape);
            MainWindow.Press("ToolWear");
            At.Menu("MenuToolSet_Mill");
            Assert.IsInstanceOf<Scr_ToolMill>(MainWindow.Active);
            OB_Extension page = At.Page<OB_Extension>();

            page.SetFocusTo("TableMill.Inp_LengthGeometry[2]");
            MainWindow.Press("AutoToolLenSet");
            Assert.AreEqual(50.0, Cnc.ToolTable.Mill[2].LengthGeometry);
            // ClearToolPage empties the rows on the page, including tool 3's radius of 3 set
            // above. The two clear keys zero relative X and Y (1500 and 2500) and add no messages.
            MainWindow.Press("ClearToolPage", "ClearXRelPos", "ClearYRelPos");

            Assert.AreEqual(0, Cnc.ToolTable.Mill[2].LengthGeometry);
            Assert.AreEqual(0, Cnc.ToolTable.Mill[3].RadiusGeometry);
            Assert.AreEqual(new int[] { 0, 0 }, new int[] { Cnc.State.RelativePosition[0], Cnc.State.RelativePosition[1] });
            Assert.AreEqual(new string[] { ResMap.Lookup("MMI::Tool4M::MachTeach"), ResMap.Lookup("MMI::Tool4M::ClrPage") }, MainWindow.Messages.ToArray());
        }

        [Test]
        public void MillToolInput_KeepsWearWithinItsLimit_SwitchesToIncremental_AndGuardsGeometryWhileMachining()
        {
            // With parameter 3245 at 100, a wear of 0.09 is kept and 0.2 is refused with
            // ErrInvalidRange.
            Cnc.Param[3245] = 100;
            Cnc.Simulate.ParamChanged();
            Cnc.RegistryVar[4013] = 0;
            Cnc.State[143] = -45678;
            Cnc.State[263] = 3;
            Cnc.TMillTool tool = new Cnc.TMillTool();
            tool.RadiusGeometry = 4;
            tool.RadiusWear = 0.05;
            tool.LengthWear = 0.01;
            Cnc.ToolTable.Mill[6] = tool;
            OB_Extension page = MillTools();

            // During CycleStart the radius geometry of 3 is refused with SetToolLengthInthibit,
            // but the radius wear of 0.08 is taken.
            Cnc.State.CncStatus = Cnc.ECncStatus.CycleStart;
            At.Enter(page, "TableMill.Inp_ToolGeometry[6]", "3");
            At.Enter(page, "TableMill.Inp_ToolWear[6]", "0.08");
            Cnc.State.CncStatus = Cnc.ECncStatus.Ready;
            // "I0.01" adds to the wear, giving 0.08 + 0.01 = 0.09, and sets RegistryVar 4013 to 1.
            At.Enter(page, "TableMill.Inp_ToolWear[6]", "I0.01");
            At.Enter(page, "TableMill.Inp_ToolWear[6]", "0.2");
            // "Z" on its own gives ErrNumberOnly. "Z5" sets the length to State 143 as −45.678,
            // not to 5, and clears the length wear of 0.01.
            At.Enter(page, "TableMill.Inp_LengthGeometry[6]", "Z");
            At.Enter(page, "TableMill.Inp_LengthGeometry[6]", "Z5");

            tool = Cnc.ToolTable.Mill[6];
            Assert.AreEqual(4, tool.RadiusGeometry);
            Assert.AreEqual(0.09, tool.RadiusWear, 1e-9);
            Assert.AreEqual(-45.678, tool.LengthGeometry);
            Assert.AreEqual(0, tool.LengthWear);
            Assert.AreEqual(1, Cnc.RegistryVar[4013]);
            Assert.AreEqual("0.09", page.ComponentProperty["TableMill.Inp_ToolWear[6].Value"]);
            Assert.AreEqual(new string[] { ResMap.Lookup("MMI::Tool4M::SetToolLengthInthibit"), ResMap.Lookup("OCBrowser::ErrInvalidRange"),
                ResMap.Lookup("OCBrowser::ErrNumberOnly") }, MainWindow.Messages.ToArray());
        }
    }
}
