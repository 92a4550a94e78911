/*
 * Drives the simulated controller's measuring screens through the main window and checks what they
 * write back: the tilted plane set from taught points or stored angles, centre finding by edges,
 * by three points or by a probing cycle, tool length measuring, and the absolute-home screen. Each
 * test first calls a helper that starts the window, clears the registers its page reads and
 * writes, and opens the page. It then puts positions into PLC registers or controller state,
 * presses keys, and asserts the last executed block, the registers and the messages shown. Keys
 * that a locked option keeps hidden are shown by hand inside a helper, and LockedAgain hides them
 * again after every test so that the next helper's locked-state asserts hold.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.OBControl;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.Tools
{
    [TestFixture]
    public class MeasuringTest
    {
        /// <summary>
        /// Tests read this before acting and compare it afterwards, which proves that a refused key
        /// sent no block; it returns an empty string when no block has run yet.
        /// </summary>
        private static string LastBlock()
        {
            string[] blocks = Cnc.ExecutedBlocks;
            return blocks.Length == 0 ? "" : blocks[blocks.Length - 1];
        }

        /// <summary>The tool tip at a point (thousandths of a mm), as the PLC reports it in R26..R28.</summary>
        private static void MoveTo(int x, int y, int z)
        {
            // The values go in unscaled, so the origin taught at x = 1000 reads back as 1000 in
            // RegistryVar 4751.
            Cnc.PLC.RRegister[26] = x;
            Cnc.PLC.RRegister[27] = y;
            Cnc.PLC.RRegister[28] = z;
        }

        /// <summary>
        /// Option 13 stays locked: the five-axis key is hidden and the feature-coordinate key disabled.
        /// The test begins behind that check: it shows and enables the two keys, then presses them.
        /// </summary>
        private static OB_Extension FeatureCoordinates()
        {
            At.Start();
            // These asserts would fail if an earlier test had left the keys shown, which is why
            // LockedAgain hides them after each test.
            Assert.IsFalse(MainWindow.Bar.Button["FiveAxes"].Visible);
            Assert.IsFalse(MainWindow.Bar.Button["FeatureCoord"].Enabled);
            MainWindow.Bar.Button["FiveAxes"].Visible = true;
            MainWindow.Bar.Button["FeatureCoord"].Enabled = true;
            // Clears the registry range that holds the origin and angles (the tests read back
            // 4751..4753 and 4761), so a value left by another test cannot satisfy an assert.
            for (int no = 4750; no <= 4762; no++)
                Cnc.RegistryVar[no] = 0;
            // With both states at these values, taught points are accepted; the third test moves
            // each one away to make the teach key refuse.
            Cnc.State[78] = 43004;
            Cnc.State[82] = 69;
            MainWindow.Press("Machine", "FiveAxes", "FeatureCoord");
            At.Menu("FeatureCoord");
            return At.Page<OB_Extension>();
        }

        /// <summary>
        /// Runs after every test: it hides the keys the helpers showed by hand and empties tool 5,
        /// which the tilted-plane tests fill.
        /// </summary>
        [TearDown]
        public void LockedAgain()
        {
            MainWindow.Bar.Button["FiveAxes"].Visible = false;
            MainWindow.Bar.Button["FeatureCoord"].Enabled = false;
            MainWindow.Bar.Button["SerialTunning"].Visible = false;
            MainWindow.Bar.Button["GaugeZTeach"].Visible = false;
            Cnc.ToolTable.Mill[5] = new Cnc.TMillTool();
        }

        [Test]
        public void FeatureCoordinates_FromThreeTaughtPoints_RunTheTiltedPlaneBlock()
        {
            OB_Extension page = FeatureCoordinates();
            // Tool 5 gets radius 2 and State 16 is set to 5; the 2 mm shift of the origin in the
            // asserted block matches that radius.
            Cnc.TMillTool tool = new Cnc.TMillTool();
            tool.RadiusGeometry = 2;
            Cnc.ToolTable.Mill[5] = tool;
            Cnc.State[16] = 5;

            // The focused field decides which point SetupCoord teaches from R26..R28: first the
            // origin, then point 2, then point 3.
            page.SetFocusTo("Inp_OriginX");
            MoveTo(10000, 20000, -5000);
            MainWindow.Press("SetupCoord");
            page.SetFocusTo("Inp_Point2Y");
            MoveTo(20000, 20000, 5000);
            MainWindow.Press("SetupCoord");
            page.SetFocusTo("Inp_Point3Z");
            MoveTo(10000, 30000, -5000);
            MainWindow.Press("SetupCoord", "CompleteSetup");
            // The block's origin is the first point (10, 20, −5) moved 2 mm along (0.707, 0,
            // −0.707), giving X11.414 and Z−6.414. That direction is opposite to the cross product
            // of point 2 − origin = (10, 0, 10) and point 3 − origin = (0, 10, 0).
            Assert.AreEqual("G68.2 X11.414 Y20.000 Z-6.414 I-90.000 J45.000 K90.000", LastBlock());
            Assert.AreEqual(new string[] { ResMap.Lookup("MMI::FeatureCoordinate::ConfirmTransform") }, MainWindow.Messages.ToArray());

            // Cancelling leaves the tilted plane, and the controller then runs G69.
            MainWindow.Press("CancelFeature");
            Assert.AreEqual("G69", LastBlock());
        }

        [Test]
        public void FeatureCoordinates_FromEulerAngles_OffsetTheOriginAlongTheirToolAxis()
        {
            FeatureCoordinates();
            Cnc.TMillTool tool = new Cnc.TMillTool();
            tool.RadiusGeometry = 2;
            Cnc.ToolTable.Mill[5] = tool;
            Cnc.State[16] = 5;
            // The origin and 90000 in 4761 are written directly, without teaching; they come out
            // as X10.000 Z−5.000 and J90.000 in the block.
            Cnc.RegistryVar[4750] = 2;
            Cnc.RegistryVar[4751] = 10000;
            Cnc.RegistryVar[4752] = 20000;
            Cnc.RegistryVar[4753] = -5000;
            Cnc.RegistryVar[4761] = 90000;
            // I0 J90: the tool axis is -Y, so the origin moves +Y by the radius
            MainWindow.Press("CompleteSetup");
            Assert.AreEqual("G68.2 X10.000 Y22.000 Z-5.000 I0.000 J90.000 K0.000", LastBlock());
        }

        [Test]
        public void FeatureCoordinates_TakeNoPointOutsideG69OrWithoutToolTipControl_AndRefusePointsInALine()
        {
            OB_Extension page = FeatureCoordinates();
            // Read before any key is pressed, so the later assert can show that no G68.2 block was
            // sent.
            string before = LastBlock();
            page.SetFocusTo("Inp_OriginX");
            MoveTo(1000, 2000, 3000);
            // First refusal: State 82 at 68002 instead of 69 produces the BackToG69 message.
            Cnc.State[82] = 68002;
            MainWindow.Press("SetupCoord");
            Cnc.State[82] = 69;
            // Second refusal: State 78 at 49 instead of 43004 produces ChooseTool. RegistryVar
            // 4751 is still 0 afterwards, which shows that neither press taught the origin.
            Cnc.State[78] = 49;
            MainWindow.Press("SetupCoord");
            Assert.AreEqual(0, Cnc.RegistryVar[4751]);

            // With both states restored, the origin X of 1000 is taught.
            Cnc.State[78] = 43004;
            MainWindow.Press("SetupCoord");
            page.SetFocusTo("Inp_Point2X");
            MoveTo(2000, 2000, 3000);
            MainWindow.Press("SetupCoord");
            page.SetFocusTo("Inp_Point3X");
            // All three points have y = 2 and z = 3, so they lie on one line; CompleteSetup
            // refuses them with PointsCoLinear and sends no block.
            MoveTo(4000, 2000, 3000);
            MainWindow.Press("SetupCoord", "CompleteSetup");

            Assert.AreEqual(1000, Cnc.RegistryVar[4751]);
            Assert.AreEqual(before, LastBlock());
            Assert.AreEqual(new string[] { ResMap.Lookup("MMI::FeatureCoordinate::BackToG69"), ResMap.Lookup("MMI::FeatureCoordinate::ChooseTool"),
                ResMap.Lookup("MMI::FeatureCoordinate::PointsCoLinear") }, MainWindow.Messages.ToArray());
        }

        /// <summary>The centring key: its screen links the menu of the page that modes 4022/4023 choose.</summary>
        private static OB_Extension CentreFinding(int mode, int contour, string menu)
        {
            At.Start();
            // Clears the result registers (the tests read the centre X from 1026, the centre Y
            // from 1029 and the radius from 5916) and the others the page uses, so results left by
            // an earlier test cannot pass.
            foreach (int no in new int[] { 1024, 1025, 1026, 1027, 1028, 1029, 5910, 5911, 5912, 5913, 5914, 5915, 5916 })
                Cnc.PLC.RRegister[no] = 0;
            Cnc.RegistryVar[4022] = mode;
            Cnc.RegistryVar[4023] = contour;
            MainWindow.Press("Machine", "AutoCenter");
            At.Menu(menu);
            return At.Page<OB_Extension>();
        }

        /// <summary>A field's pixels as the screen shows them (its area, stretched as the page draws it).</summary>
        private static byte[] Shown(OCBrowser page, string field)
        {
            OCBrowser.PageComponent c = page.Component[field];
            // Scales the component's page coordinates by the page's stretch factors and converts
            // them to screen coordinates, so the copied area is where the field is actually drawn.
            Rectangle r = page.RectangleToScreen(new Rectangle((int)(c.Number("Left") * page.HStretch), (int)(c.Number("Top") * page.VStretch),
                (int)(c.Number("Width") * page.HStretch), (int)(c.Number("Height") * page.VStretch)));
            using (Bitmap b = new Bitmap(r.Width, r.Height))
            using (MemoryStream m = new MemoryStream())
            {
                // Copies the live screen, so the result only reflects the field once the window
                // has been pumped and redrawn.
                using (Graphics g = Graphics.FromImage(b))
                    g.CopyFromScreen(r.Location, Point.Empty, r.Size);
                // Saved as BMP bytes so that two snapshots can be compared with SequenceEqual.
                b.Save(m, ImageFormat.Bmp);
                return m.ToArray();
            }
        }

        [Test]
        public void CentreFinding_ByTwoEdgesAnAxis_AndByThreePointsOfACircle()
        {
            OB_Extension page = CentreFinding(0, 0, "ManualCenter");
            // Pumps for 400 ms so the page is drawn before the baseline snapshot is taken.
            MainWindow.Pump(400);
            byte[] zero = Shown(page, "Dsp_XCenter");
            Cnc.PLC.RRegister[31] = 100000;
            MainWindow.Press("TeachPx1");
            // The two X edges at 100000 and 140000 give their midpoint, 120000, in R1026.
            Cnc.PLC.RRegister[31] = 140000;
            MainWindow.Press("TeachPx2");
            MainWindow.Pump(400);
            Assert.IsFalse(zero.SequenceEqual(Shown(page, "Dsp_XCenter")), "the centre the teach keys wrote is drawn");
            Cnc.PLC.RRegister[32] = -20000;
            // With SBit 17 at 0, the Y teach is refused with the "Y" not-homed message and R1027
            // stays 0.
            Cnc.PLC.SBit[17] = 0;
            MainWindow.Press("TeachPy1");
            Assert.AreEqual(0, Cnc.PLC.RRegister[1027]);
            Cnc.PLC.SBit[17] = 0xFF;
            MainWindow.Press("TeachPy1");
            Cnc.PLC.RRegister[32] = 30000;
            MainWindow.Press("TeachPy2");
            // The Y edges at −20000 and 30000 give the centre 5000, and X keeps 120000.
            Assert.AreEqual(new int[] { 120000, 5000 }, new int[] { Cnc.PLC.RRegister[1026], Cnc.PLC.RRegister[1029] });
            Assert.AreEqual("120000", page.ComponentProperty["Dsp_XCenter.Value"]);

            // Entering 1 in the mode field writes RegistryVar 4023 and switches the page to
            // ThreePtsCenter.
            At.Enter(page, "Inp_OUTINMode", "1");
            Assert.AreEqual(1, Cnc.RegistryVar[4023]);
            Assert.AreEqual("ThreePtsCenter", page.PageName);
            At.Menu("ThreePtsCenter");
            // The points (3, 14), (13, 4) and (3, −6) mm all lie 10 mm from (3, 4), so the centre
            // is 3000, 4000 and the radius in R5916 is 10000.
            int[][] points = { new int[] { 3000, 14000 }, new int[] { 13000, 4000 }, new int[] { 3000, -6000 } };
            for (int i = 0; i < 3; i++)
            {
                Cnc.PLC.RRegister[31] = points[i][0];
                Cnc.PLC.RRegister[32] = points[i][1];
                MainWindow.Press("Teach3PtsP" + (i + 1));
            }
            MainWindow.Press("ThreePts");

            Assert.AreEqual(new int[] { 3000, 4000, 10000 }, new int[] { Cnc.PLC.RRegister[1026], Cnc.PLC.RRegister[1029], Cnc.PLC.RRegister[5916] });
            Assert.AreEqual(new string[] { "Y " + ResMap.Lookup("MMI::Axis::Not_Home") }, MainWindow.Messages.ToArray());
            // Puts 4023 back to 0, because the mode field wrote it during the test.
            Cnc.RegistryVar[4023] = 0;
        }

        [Test]
        public void AutomaticCentreFinding_RunsTheProbingCycle_OnlyHomedAndInAuto_AndTeachesTheSafeZ()
        {
            OB_Extension page = CentreFinding(1, 0, "AutoCenter");
            // Read before any press, so the refused starts can be shown to have sent no block.
            string before = LastBlock();
            At.Enter(page, "Inp_Length", "50");
            At.Enter(page, "Inp_Width", "30.5");
            At.Enter(page, "Inp_SafeDistance", "5");
            At.Enter(page, "Inp_Feedrate", "300");
            // ZSafeHeightTeach copies State 103 (−10000) into Inp_ZCoord as −10.000 and shows
            // DoCoordSet.
            Cnc.State[103] = -10000;
            Cnc.State[263] = 3;
            MainWindow.Press("ZSafeHeightTeach");
            // Start is refused in MDI with NotInAuto, then in AUTO with SBit 17 at 0 with the "X
            // or Y" not-homed message.
            Cnc.State.CncMode = Cnc.ECncMode.MDI;
            MainWindow.Press("Start");
            Cnc.State.CncMode = Cnc.ECncMode.AUTO;
            Cnc.PLC.SBit[17] = 0;
            MainWindow.Press("Start");
            Assert.AreEqual(before, LastBlock());

            Cnc.PLC.SBit[17] = 0xFF;
            MainWindow.Press("Start");
            Assert.AreEqual("-10.000", page.ComponentProperty["Inp_ZCoord.Value"]);
            // The entered length, width, safe distance and feed appear exactly as typed, as I, J,
            // H and F, followed by the taught Z.
            Assert.AreEqual("G999000 I50 J30.5 H5 F300 Z-10.000 P0", LastBlock());
            Assert.AreEqual(new string[] { ResMap.Lookup("MMI::AutoCenter::DoCoordSet"), ResMap.Lookup("MMI::AutoCenter::NotInAuto"),
                "X or Y " + ResMap.Lookup("MMI::Axis::Not_Home") }, MainWindow.Messages.ToArray());
            // Puts 4022 back to 0 after the helper set it to 1.
            Cnc.RegistryVar[4022] = 0;
        }

        /// <summary>The tool-measuring key, which shows on the mill types (the controller is a Mill).</summary>
        private static OB_Extension ToolMeasuring()
        {
            At.Start();
            // This key is asserted visible without being shown by hand, unlike the five-axis keys.
            Assert.IsTrue(MainWindow.Bar.Button["AutoTool"].Visible);
            // Clears the XY reference parameters and the reference Z in 4028 so that the teach
            // keys can be seen writing them; 4024 holds the mode, set here to 1.
            Cnc.Param[4053] = 0;
            Cnc.Param[4054] = 0;
            Cnc.RegistryVar[4024] = 1;
            Cnc.RegistryVar[4028] = 0;
            for (int no = 261; no <= 263; no++)
                Cnc.State[no] = 3;
            MainWindow.Press("Machine", "AutoTool");
            At.Menu("AutoTool");
            return At.Page<OB_Extension>();
        }

        private static void ToolMeasuringValues(OB_Extension page)
        {
            // The tool-number test reads these back from RegistryVar 4028, 4029, 4017 and 4020.
            // The reference Z goes into the block unscaled, as Z−120500.
            At.Enter(page, "Inp_RefZ", "-120500");
            At.Enter(page, "Inp_MinZCoord", "-200000");
            At.Enter(page, "Inp_Feedrate", "500");
            At.Enter(page, "Inp_AirBlowOn", "1");
            At.Enter(page, "Inp_AirBlowOff", "2");
            At.Enter(page, "Inp_SafeZCoord", "-50");
        }

        /// <summary>
        /// Five-axis control (functions 41, 42) stays locked: the gauge's Z teach key is hidden (a Mill) and off,
        /// the Z delta key on, as the screen sets them for the pages without five axes.
        /// </summary>
        [Test]
        public void ToolLengthMeasuring_TeachesTheReferences_AndRunsTheCycleForTheWorkpieceFrame()
        {
            Cnc.RegistryVar[4027] = 1;
            // XYRefTeach copies State 101 and 102 into Param 4053 and 4054, and the block shows
            // them as X150.000 Y−30.000.
            Cnc.State[101] = 150000;
            Cnc.State[102] = -30000;
            // SystemVar 1, 2099 appears in the block as R7.
            Cnc.SystemVar[1, 2099] = 7.0;
            OB_Extension page = ToolMeasuring();
            Assert.IsFalse(MainWindow.Bar.Button["AutoTool.GaugeZTeach"].Visible || MainWindow.Bar.Button["AutoTool.GaugeZTeach"].Enabled);
            Assert.IsTrue(MainWindow.Bar.Button["AutoTool.ZDeltaSet"].Enabled);
            At.Enter(page, "Inp_Mode1", "1");
            ToolMeasuringValues(page);
            // Workpiece 2 is stored in RegistryVar 4016, labelled G55 and sent as P2.
            At.Enter(page, "Inp_WorkPieceNo2", "2");
            MainWindow.Press("XYRefTeach");
            MainWindow.Pump(400);
            MainWindow.Press("Start");

            Assert.AreEqual(new int[] { 150000, -30000 }, new int[] { Cnc.Param[4053], Cnc.Param[4054] });
            Assert.AreEqual(2, Cnc.RegistryVar[4016]);
            Assert.AreEqual("G55", page.ComponentProperty["Lab_WorkPieceG.Caption"]);
            Assert.AreEqual("G999001 Q1 X150.000 Y-30.000 P2 R7 Z-120500 F500 H-200000 D1 I1 J2 K-50;", LastBlock());

            MainWindow.Press("ZDeltaSet");
            Assert.AreEqual("G999002 D1;", LastBlock());
            Cnc.SystemVar[1, 2099] = 0.0;

            // the gauge's Z teach, behind the five-axis check: its key shown and enabled by hand
            MainWindow.Bar.Button["AutoTool.GaugeZTeach"].Visible = true;
            MainWindow.Bar.Button["AutoTool.GaugeZTeach"].Enabled = true;
            // GaugeZTeach, with the focus on Inp_RefZ, writes State 103 (−120250) into 4028, and
            // the next Start sends it as Z−120250.
            Cnc.State[103] = -120250;
            page.SetFocusTo("Inp_RefZ");
            MainWindow.Press("GaugeZTeach");
            Assert.AreEqual(-120250, Cnc.RegistryVar[4028]);
            Assert.AreEqual(ResMap.Lookup("MMI::AutoTool::DoCoordSet"), MainWindow.Messages[MainWindow.Messages.Count - 1]);
            MainWindow.Press("Start");
            Assert.AreEqual("G999001 Q1 X150.000 Y-30.000 P2 R7 Z-120250 F500 H-200000 D1 I1 J2 K-50;", LastBlock());
        }

        [Test]
        public void ToolLengthMeasuring_ByToolNumber_KeepsTheCycleValuesThroughTheModeChange_AndGaugesOnlyWithZHomed()
        {
            OB_Extension page = ToolMeasuring();
            ToolMeasuringValues(page);
            At.Enter(page, "Inp_Mode1", "3");
            At.Enter(page, "Inp_ToolNo", "12");
            // With SBit 18 at 0 both keys are refused: GaugeSet with the "X or Y or Z" not-homed
            // message and ZDeltaSet with the "Z" one. No block is sent before before is read.
            Cnc.PLC.SBit[18] = 0;
            MainWindow.Press("GaugeSet");
            MainWindow.Press("ZDeltaSet");
            string before = LastBlock();

            Cnc.PLC.SBit[18] = 0xFF;
            MainWindow.Press("GaugeSet");
            // The mode entered as 3 replaces the helper's 1 in 4024, and the block then names the
            // tool as T12 instead of X and Y and sends D3.
            Assert.AreEqual(3, Cnc.RegistryVar[4024]);
            Assert.AreNotEqual(before, LastBlock());
            Assert.AreEqual("G999001 Q0 T12 Z-120500 F500 H-200000 D3 I1 J2 K-50;", LastBlock());
            Assert.AreEqual(new int[] { -120500, -200000, 500, -50 }, new int[] { Cnc.RegistryVar[4028], Cnc.RegistryVar[4029],
                Cnc.RegistryVar[4017], Cnc.RegistryVar[4020] });
            Assert.AreEqual(new string[] { "X or Y or Z " + ResMap.Lookup("MMI::Axis::Not_Home"), "Z " + ResMap.Lookup("MMI::Axis::Not_Home") },
                MainWindow.Messages.ToArray());
        }

        /// <summary>
        /// The absolute-home screen from the servo menu's key, and its exit back to the servo tuning menu.
        /// The drives turn serial (servo type 103) after CncMon started, so its servo tuning key is shown
        /// as CncMon shows it at start on serial drives.
        /// </summary>
        [Test]
        public void AbsoluteHome_IsSetOnAnAxisWhoseDriveKeepsAbsolutePositions_AndASetOneAsksFirst()
        {
            At.Start();
            // Param 9 at 103 switches the drives to serial, and ParamChanged passes the change to
            // the simulation.
            Cnc.Param[9] = 103;
            Cnc.Simulate.ParamChanged();
            MainWindow.Bar.Button["SerialTunning"].Visible = true;
            // a serial-drive machine's screens are built at CncMon's start, which here throws on such a machine
            // (Scr_AdjustApplication): the absolute-home screen built as FrmBackgnd builds it there
            At.Build(new Scr_AbsoluteSetting());
            Cnc.State[101] = 12345;
            Cnc.State[102] = -6789;
            Cnc.PLC.SBit[17] = 0;
            // Connects three drives with the hgr vendor ID so that Initialize finds them.
            for (int i = 0; i < 3; i++)
                Cnc.Simulate.DriveConnected(i, (int)Calleno.OpenCNC.SerialServoEnum.EVendorID.hgr);
            SerialServo.AxisParamPutValue(2, 2, 0x0100);
            Machine.SerialServo.Initialize();
            // Waits up to 1000 ms for Initialize to list axes that keep absolute positions; the
            // assert fails if none appear in that time.
            Assert.IsTrue(MainWindow.PumpUntil(delegate { return Machine.SerialServo.m_AbsUsageAxesID.Count > 0; }, 1000));

            MainWindow.Press("Parameter", "SerialTunning", "AbsoluteHomeSet");
            At.Menu("AbsHomeSet");
            Assert.IsInstanceOf<Scr_AbsoluteSetting>(MainWindow.Active);
            OB_Extension page = At.Page<OB_Extension>();
            Assert.AreEqual(new int[] { 1, 2 }, Machine.SerialServo.m_AbsUsageAxesID.ToArray());
            // Axis 1 is shown green and axis 2 red, and no third button is visible because only
            // two axes are listed.
            Assert.AreEqual("0,255,0", page.ComponentProperty["Btn_Status_1.BackColor"]);
            Assert.AreEqual("255,0,0", page.ComponentProperty["Btn_Status_2.BackColor"]);
            Assert.IsFalse(page.Component["Btn_Status_3"].Flag("Visible", true));

            // Enter on the red axis 2 sets its home without asking: State 102 becomes 0 and the
            // button turns yellow with the wait caption. Enter on the green axis 1 first asks
            // QueryUpdateSet.
            page.SetFocusTo("Btn_Status_2");
            MainWindow.Key(page, Keys.Enter);
            // The answer is queued before the key that raises the question; "No" leaves State 101
            // at 12345.
            MainWindow.Answers.Enqueue("No");
            page.SetFocusTo("Btn_Status_1");
            MainWindow.Key(page, Keys.Enter);

            Assert.AreEqual(0, Cnc.State[102]);
            Assert.AreEqual(12345, Cnc.State[101]);
            Assert.AreEqual("255,255,0", page.ComponentProperty["Btn_Status_2.BackColor"]);
            Assert.AreEqual(ResMap.Lookup("MMI::AbsoluteSetting::TippsWaitSetContext"), page.ComponentProperty["Btn_Status_2.Caption"]);
            Assert.AreEqual(new string[] { ResMap.Lookup("MMI::AbsoluteSetting::QueryUpdateSet") }, MainWindow.Messages.ToArray());

            MainWindow.Press("Exit");
            At.Menu("SerialTunning");
            Assert.IsNotInstanceOf<Scr_AbsoluteSetting>(MainWindow.Active);
            // Disconnects the drives and puts Param 9 back to 0 so that later tests start without
            // serial drives.
            for (int i = 0; i < 3; i++)
                Cnc.Simulate.DriveConnected(i, 0);
            Cnc.Param[9] = 0;
            Cnc.Simulate.ParamChanged();
        }
    }
}
