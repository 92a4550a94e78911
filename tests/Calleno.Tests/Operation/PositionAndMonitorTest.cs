/*
 * Drives CncMon's main window through its soft keys and arrow keys, then checks what the position
 * and run-monitor pages show and what their inputs write into the shared Cnc state. Each test
 * first sets PLC registers, state slots or a program file. It then starts the window, moves to a
 * screen with Press, pumps messages so the pages refresh, and reads component properties back as
 * strings. Cnc and MainWindow are static and shared by every test, so each test puts back the
 * registers and programs it changed at its end. EnterIn is the common way to type into a named
 * page field.
 */
using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.OBControl;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.Operation
{
    /// <summary>The position screen (Scr_PosCoord) and the run monitor (Scr_Monitor) at CncMon's main window.</summary>
    [TestFixture]
    public class PositionAndMonitorTest
    {
        /// <summary>Arrow keys on the page until the named field has the focus, then Enter, the text and Enter.</summary>
        private static void EnterIn(OCBrowser page, string szField, string szText)
        {
            // At most 100 Down presses, so the loop ends even if the field never takes the focus;
            // the assert below then fails and names the field it wanted.
            for (int i = 0; i < 100 && page.FocusName != szField; i++)
                MainWindow.Key(page, Keys.Down);
            Assert.AreEqual(szField, page.FocusName);
            // The first Enter starts the entry and the second ends it, so even a field that
            // already holds the focus gets both presses.
            MainWindow.Key(page, Keys.Enter);
            MainWindow.Type(page, szText);
            MainWindow.Key(page, Keys.Enter);
        }

        [Test]
        public void Position_ShowsEachKindAndFeed_SwitchesCoordinates_TakesHalvesAndClearsRelativePositions()
        {
            // These values are set before the window starts and are what the page shows later:
            // R5901 at 12345 with State[12] at 3 is expected to read as the feed "12.3", and
            // R771's 1200 as the spindle caption "1200".
            Cnc.PLC.RRegister[5901] = 12345;
            Cnc.State[12] = 3;
            Cnc.PLC.RRegister[771] = 1200;
            MainWindow.Start();
            MainWindow.Press("Machine");
            Assert.IsInstanceOf<Scr_PosCoord>(MainWindow.Active);
            // Component properties are read by "component.property" keys, and every value comes
            // back as a string, such as "12.345".
            OB_Extension page = MainWindow.Find<OB_Extension>(MainWindow.Active);
            Assert.AreEqual("X", page.ComponentProperty["Lab_1Axis_Cord1.Caption"]);
            // Each axis field is bound to a display source by name; the sources are compared again
            // after CoordSwitch.
            Assert.AreEqual("K101", page.ComponentProperty["Dsp_1Axis_Cord1.DisplaySource"]);
            Assert.AreEqual("K142", page.ComponentProperty["Dsp_2Axis_Cord2.DisplaySource"]);
            Assert.AreEqual("K221", page.ComponentProperty["Dsp_1Axis_Cord4.DisplaySource"]);
            Cnc.State[101] = 12345;                                      // X moves: its machine position shows, in its decimals
            // A value changed after the page is up appears only once the window has pumped its
            // messages, so every check of a changed value follows a Pump.
            MainWindow.Pump(400);
            Assert.AreEqual("12.345", page.ComponentProperty["Dsp_1Axis_Cord1.Value"]);
            Assert.AreEqual("12.3", page.ComponentProperty["Dis_Feedrate.Caption"]);
            Assert.AreEqual("1200", page.ComponentProperty["Dis_Spindle.Caption"]);

            // CoordSwitch rebinds the fields: the first field moves from K101 to K141, and K101
            // moves to the fourth field, where K221 was.
            MainWindow.Press("CoordSwitch");
            Assert.AreEqual("K141", page.ComponentProperty["Dsp_1Axis_Cord1.DisplaySource"]);
            Assert.AreEqual("K101", page.ComponentProperty["Dsp_1Axis_Cord4.DisplaySource"]);

            // "X=1.5" stores 1500, and in "Y-2.5Z3" the -2.5 becomes -2500 while Z's 3, written
            // without a decimal point, stays 3. One entry can set several axes, with or without an
            // equals sign.
            EnterIn(page, "Inp_Temp", "X=1.5");
            Assert.AreEqual(1500, Cnc.State.RelativePosition[0]);
            EnterIn(page, "Inp_Temp", "Y-2.5Z3");
            Assert.AreEqual(-2500, Cnc.State.RelativePosition[1]);
            Assert.AreEqual(3, Cnc.State.RelativePosition[2]);
            EnterIn(page, "Inp_Temp", "X=abc");                          // not a number: X stays
            Assert.AreEqual(1500, Cnc.State.RelativePosition[0]);

            // HalfCoord takes the axis named on the input line and halves its relative position,
            // so 1500 becomes 750.
            MainWindow.Enter("X", "HalfCoord");
            Assert.AreEqual(750, Cnc.State.RelativePosition[0]);
            MainWindow.Enter("Q", "HalfCoord");                          // no such axis: nothing
            Assert.AreEqual(750, Cnc.State.RelativePosition[0]);
            // ClearCoord zeroes only the named axis: Y goes to 0 while X keeps 750.
            MainWindow.Enter("Y", "ClearCoord");
            Assert.AreEqual(0, Cnc.State.RelativePosition[1]);
            Assert.AreEqual(750, Cnc.State.RelativePosition[0]);
            // ClearAllCoord zeroes every axis at once, including Z's 3.
            MainWindow.Press("ClearAllCoord");
            Assert.AreEqual(0, Cnc.State.RelativePosition[0]);
            Assert.AreEqual(0, Cnc.State.RelativePosition[2]);
            // Puts the registers and X's position back to zero, because this state is shared with
            // the tests that run after this one.
            Cnc.PLC.RRegister[5901] = Cnc.PLC.RRegister[771] = Cnc.State[101] = 0;
        }

        [Test]
        public void Monitor_ShowsTheRunningProgramItsLineAndFeed_TakesRunData_SearchesABreakPoint()
        {
            Directory.CreateDirectory(Paths.CncDir.NC);
            File.WriteAllText(Paths.CncDir.NC + "\\O0101", "%\r\nN10 G0 X0\r\nN20 G1 X10 F100\r\nN30 M30\r\n");
            Cnc.AssignMainProgram(1, "O0101", 0, 1);
            Cnc.State[32] = 3;
            Cnc.PLC.RRegister[5901] = 2500;
            Cnc.State[12] = 2;
            // R5901 at 2500 with State[12] at 2 is expected to show as the feed "25.0", and R1012
            // at 3725 as "1" on Lab_AccHourValue.
            Cnc.PLC.RRegister[1012] = 3725;
            MainWindow.Start();
            MainWindow.Press("Run");
            Assert.IsInstanceOf<Scr_Monitor>(MainWindow.Active);
            // Run opens the monitor with its milling menu. The lathe menus appear only when the
            // open file type asks for them, as the next test shows.
            Assert.AreEqual("Run_Mill", MainWindow.Bar.ActiveFenu);
            MainWindow.Pump(400);
            OCText prog = CustomApi.OCT_Monitor_First;
            StringAssert.Contains("N20 G1 X10 F100", prog.Text);
            Assert.AreEqual(2, prog.LineNo);
            OB_Extension page = MainWindow.Find<OB_Extension>(MainWindow.Active);
            Assert.AreEqual("25.0", page.ComponentProperty["Dis_Feedrate.Caption"]);
            Assert.AreEqual("1", page.ComponentProperty["Lab_AccHourValue.Caption"]);

            EnterIn(page, "Inp_NLabelValue", "N30");                      // break point by N label
            // The break point moves the execute line to 4, which is the line N30 sits on in the
            // program written above.
            Assert.AreEqual(4, Cnc.State.CurrentExecuteBlockLineno(1));
            EnterIn(page, "Inp_NLabelValue", "N99");
            // When the program holds no such label, the search reports SearchNoFind and the
            // execute line stays where the last search put it.
            StringAssert.Contains("MMI::BreakPoint::SearchNoFind", Window.LastMessage);
            Assert.AreEqual(4, Cnc.State.CurrentExecuteBlockLineno(1));
            Cnc.Param[3851] = 888800;                                    // the file search with its box, left with Exit
            EnterIn(page, "Inp_NLabelValue", "N20");
            // With the parameter set, the same search opens the search box with its own menu
            // instead of jumping to the line. Exit aborts it and returns to Run_Mill.
            Assert.AreEqual("BreakpointSearchBox", MainWindow.Bar.ActiveFenu);
            MainWindow.Press("Exit");
            Assert.AreEqual("MMI::BreakPoint::Abort", Window.LastMessage);
            Assert.AreEqual("Run_Mill", MainWindow.Bar.ActiveFenu);
            Cnc.Param[3851] = 0;

            MainWindow.Press("RunNext");
            Assert.AreEqual("RunNext_Mill", MainWindow.Bar.ActiveFenu);
            MainWindow.Press("ParameterSet");
            // ParameterSet shows the Scr_MonSubData panel inside the active screen, and its fields
            // live on their own browser page.
            Scr_MonSubData sub = MainWindow.Find<Scr_MonSubData>(MainWindow.Active);
            Assert.IsTrue(sub.Visible);
            OB_Extension data = MainWindow.Find<OB_Extension>(sub);
            // The same bounded walk as EnterIn, but here the value goes through
            // MainWindow.InputLine and a single Enter stores it.
            for (int i = 0; i < 100 && data.FocusName != "Inp_FeedrateValue"; i++)
                MainWindow.Key(data, Keys.Down);
            MainWindow.InputLine = "0";
            MainWindow.Key(data, Keys.Enter);
            // A feed of 0 is refused with FeedrateToless. 1500 is then accepted and lands in
            // SystemVar[1, 1822] as 1500.0.
            StringAssert.Contains("MMI::Run::FeedrateToless", Window.LastMessage);
            MainWindow.InputLine = "1500";
            MainWindow.Key(data, Keys.Enter);
            Assert.AreEqual(1500.0, Cnc.SystemVar[1, 1822]);
            // Clears everything this test set, including the stored feed, so the later tests start
            // from zero.
            Cnc.State[32] = Cnc.State[12] = 0;
            Cnc.PLC.RRegister[5901] = Cnc.PLC.RRegister[1012] = 0;
            Cnc.SystemVar[1, 1822] = 0;
        }

        [Test]
        public void RunMenus_FollowTheOpenFileType_GraphAndToolWearKeysShowAndHideTheirPanels_DncTakesAFile()
        {
            Directory.CreateDirectory(Paths.CncDir.NC);
            File.WriteAllText(Paths.CncDir.NC + "\\O0101", "%\r\nN10 G0 X0\r\nN30 M30\r\n");
            Cnc.AssignMainProgram(1, "O0101", 0, 1);
            MainWindow.Start();
            MMIConfig.ModifyNodeInfo("Common/OpenFileType", "1");        // lathe programs: the lathe's run menus
            MainWindow.Press("Run");
            Assert.AreEqual("Run_Lathe", MainWindow.Bar.ActiveFenu);
            MainWindow.Press("RunNext");
            Assert.AreEqual("RunNext_Lathe", MainWindow.Bar.ActiveFenu);
            // Set back to 0 before Home, so the rest of this test and the later tests get the
            // milling menus.
            MMIConfig.ModifyNodeInfo("Common/OpenFileType", "0");
            MainWindow.Home();

            MainWindow.Press("Run");
            OCSimuView graph = MainWindow.Find<OCSimuView>(MainWindow.Active);
            Assert.IsTrue(graph.Visible);
            MainWindow.Press("ToolWear");                                // the wear table over the run screen
            Assert.IsInstanceOf<Scr_ToolMill>(MainWindow.Active);
            Assert.AreEqual("Run_Mill", MainWindow.Bar.ActiveFenu);
            // A second ToolWear press closes the wear table and brings the monitor back, so the
            // key toggles.
            MainWindow.Press("ToolWear");
            Assert.IsInstanceOf<Scr_Monitor>(MainWindow.Active);

            // SimuSwitch on the RunNext menu hides the graph and disables GraphAdjust along with
            // it; pressing it again shows the graph.
            MainWindow.Press("RunNext", "SimuSwitch");
            Assert.IsFalse(graph.Visible);
            Assert.IsFalse(MainWindow.Bar.Button["GraphAdjust"].Enabled);
            MainWindow.Press("SimuSwitch");
            Assert.IsTrue(graph.Visible);
            // The keys on the adjust menu act on the graph without hiding it.
            MainWindow.Press("GraphAdjust", "GraphReset", "EscapeZoom", "SimRefresh");
            Assert.IsTrue(graph.Visible);
            MainWindow.Press("WearTable");                               // the wear table with its own menu
            Assert.IsInstanceOf<Scr_ToolMill>(MainWindow.Active);

            MainWindow.Home();                                           // a drip-feed file from the USB disk
            MainWindow.Press("Run");
            // The answer is queued before the press because DNC_ProgramFileManager opens its
            // dialog during Press and reads the key from the queue. Escape cancels, so the main
            // program stays O0101.
            MainWindow.Operator.Enqueue(Window.DialogKey(Keys.Escape));
            MainWindow.Press("DNC_ProgramFileManager");
            Assert.AreEqual("O0101", Cnc.State.MainProgram(1));
            MainWindow.Home();
            MainWindow.Press("Run");
            // F1 takes a file: the main program becomes NETDNC, DNCVar holds a path under USBDisk,
            // and the window returns to the monitor with Run_Mill.
            MainWindow.Operator.Enqueue(Window.DialogKey(Keys.F1));
            MainWindow.Press("DNC_ProgramFileManager");
            Assert.AreEqual("NETDNC", Cnc.State.MainProgram(1));
            StringAssert.StartsWith("USBDisk", DNCVar.DNC_FileName.Trim('\\', '/'));
            Assert.IsInstanceOf<Scr_Monitor>(MainWindow.Active);
            Assert.AreEqual("Run_Mill", MainWindow.Bar.ActiveFenu);
            // Makes O0101 the main program again for the tests that follow.
            Cnc.AssignMainProgram(1, "O0101", 0, 1);
        }

        /// <summary>
        /// The monitor's spindle and axis-load pages. Scr_Monitor shows them only on an ARM controller
        /// with serial servos and a new-MMI model, which the stand-ins do not report: the test begins
        /// behind that check and shows the two pages on the main window as Scr_Monitor shows them.
        /// </summary>
        [Test]
        public void MonitorSubPages_ShowSpindleAndAxisLoads()
        {
            // R5141 at -35 is expected to show as "35" and R5142 as "60". With R15 at 90 and R851
            // at 150, the override caption is expected to read "135". Axis 2's load of -42 also
            // shows without its sign.
            Cnc.PLC.RRegister[5141] = -35;
            Cnc.PLC.RRegister[5142] = 60;
            Cnc.PLC.RRegister[15] = 90;
            Cnc.PLC.RRegister[851] = 150;
            Cnc.Simulate.AxisLoad(2, -42);
            MainWindow.Start();
            Scr_SpindleInfo spindles = new Scr_SpindleInfo();
            // Giving the page the main form as its parent puts it inside the running window before
            // setScreenShow shows it.
            spindles.Parent = MainWindow.Form;
            spindles.setScreenShow(spindles);
            Scr_AxisLoadingRate loads = new Scr_AxisLoadingRate();
            loads.Parent = MainWindow.Form;
            // There is one entry per load box. Three non-zero entries give three rows, so
            // Dis_Load3 is visible and Dis_Load4 is hidden.
            loads.UpdateAxisLoadingRateBoxRows(new int[] { 1, 2, 3, 0, 0, 0 });
            loads.setScreenShow(loads);
            MainWindow.Pump(400);
            OCBrowser page = MainWindow.Find<OCBrowser>(spindles);
            Assert.AreEqual("35", page.ComponentProperty["Dis_S1Loading.Caption"]);
            Assert.AreEqual("60", page.ComponentProperty["Dis_S2Loading.Caption"]);
            Assert.AreEqual("135", page.ComponentProperty["Lab_SpdOverrideStatus1.Caption"]);
            page = MainWindow.Find<OCBrowser>(loads);
            Assert.AreEqual("42", page.ComponentProperty["Dis_Load2.Caption"]);
            Assert.AreEqual("True", page.ComponentProperty["Dis_Load3.Visible"]);
            Assert.AreEqual("False", page.ComponentProperty["Dis_Load4.Visible"]);
            // Each page is hidden before it is disposed, and then the registers and the axis load
            // go back to zero.
            spindles.setScreenHide(spindles);
            loads.setScreenHide(loads);
            spindles.Dispose();
            loads.Dispose();
            Cnc.PLC.RRegister[5141] = Cnc.PLC.RRegister[5142] = Cnc.PLC.RRegister[15] = Cnc.PLC.RRegister[851] = 0;
            Cnc.Simulate.AxisLoad(2, 0);
        }
    }
}
