using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.OBControl;
using Calleno.OpenCNC;
using NUnit.Framework;

namespace Calleno.Tests.Tools
{
    [TestFixture]
    public class MeasuringTest
    {
        private static string LastBlock()
        {
            string[] blocks = Cnc.ExecutedBlocks;
            return blocks.Length == 0 ? "" : blocks[blocks.Length - 1];
        }

        /// <summary>The tool tip at a point (thousandths of a mm), as the PLC reports it in R26..R28.</summary>
        private static void MoveTo(CncMonShell shell, int x, int y, int z)
        {
            shell.R(26, x);
            shell.R(27, y);
            shell.R(28, z);
        }

        /// <summary>The screen built behind the check of option 13, which stays off: its key is not enabled.</summary>
        private static OB_Extension FeatureCoordinates(CncMonShell shell)
        {
            shell.OnClose(delegate { for (int no = 4750; no <= 4762; no++) Cnc.RegistryVar[no] = 0; });
            shell.OnClose(delegate { Cnc.ToolTable.Mill[5] = new Cnc.TMillTool(); });
            shell.Registry(4750, 0);
            shell.State(78, 43004);
            shell.State(82, 69);
            Scr_FeatureCoordinate screen = shell.Add(new Scr_FeatureCoordinate());
            shell.Do("ShowMenuFeatureCoord");
            return CncMonShell.Part<OB_Extension>(screen, "m_obeFeatureCoordinate");
        }

        [Test]
        public void FeatureCoordinates_FromThreeTaughtPoints_RunTheTiltedPlaneBlock()
        {
            using (CncMonShell shell = new CncMonShell())
            {
                OB_Extension page = FeatureCoordinates(shell);
                Cnc.TMillTool tool = new Cnc.TMillTool();
                tool.RadiusGeometry = 2;
                Cnc.ToolTable.Mill[5] = tool;
                shell.State(16, 5);

                page.SetFocusTo("Inp_OriginX");
                MoveTo(shell, 10000, 20000, -5000);
                shell.Do("DoSetupCoord");
                page.SetFocusTo("Inp_Point2Y");
                MoveTo(shell, 20000, 20000, 5000);
                shell.Do("DoSetupCoord");
                page.SetFocusTo("Inp_Point3Z");
                MoveTo(shell, 10000, 30000, -5000);
                shell.Do("DoSetupCoord");
                shell.Do("DoCompleteSetup");
                Assert.AreEqual("G68.2 X11.414 Y20.000 Z-6.414 I-90.000 J45.000 K90.000", LastBlock());
                Assert.AreEqual(new string[] { ResMap.Lookup("MMI::FeatureCoordinate::ConfirmTransform") }, shell.Boxes.ToArray());

                shell.Do("DoCancelFeature");
                Assert.AreEqual("G69", LastBlock());
            }
        }

        [Test]
        public void FeatureCoordinates_TakeNoPointOutsideG69OrWithoutToolTipControl_AndRefusePointsInALine()
        {
            using (CncMonShell shell = new CncMonShell())
            {
                OB_Extension page = FeatureCoordinates(shell);
                string before = LastBlock();
                page.SetFocusTo("Inp_OriginX");
                MoveTo(shell, 1000, 2000, 3000);
                shell.State(82, 68002);
                shell.Do("DoSetupCoord");
                shell.State(82, 69);
                shell.State(78, 49);
                shell.Do("DoSetupCoord");
                Assert.AreEqual(0, Cnc.RegistryVar[4751]);

                shell.State(78, 43004);
                shell.Do("DoSetupCoord");
                page.SetFocusTo("Inp_Point2X");
                MoveTo(shell, 2000, 2000, 3000);
                shell.Do("DoSetupCoord");
                page.SetFocusTo("Inp_Point3X");
                MoveTo(shell, 4000, 2000, 3000);
                shell.Do("DoSetupCoord");
                shell.Do("DoCompleteSetup");

                Assert.AreEqual(1000, Cnc.RegistryVar[4751]);
                Assert.AreEqual(before, LastBlock());
                Assert.AreEqual(new string[] { ResMap.Lookup("MMI::FeatureCoordinate::BackToG69"), ResMap.Lookup("MMI::FeatureCoordinate::ChooseTool"),
                    ResMap.Lookup("MMI::FeatureCoordinate::PointsCoLinear") }, shell.Boxes.ToArray());
            }
        }

        private static OB_Extension CentreFinding(CncMonShell shell, int mode, int contour)
        {
            shell.OnClose(delegate { foreach (int no in new int[] { 1024, 1025, 1026, 1027, 1028, 1029, 5910, 5911, 5912, 5913, 5914, 5915, 5916 }) Cnc.PLC.RRegister[no] = 0; });
            shell.Registry(4022, mode);
            shell.Registry(4023, contour);
            shell.S(16, 0xFF);
            shell.S(17, 0xFF);
            Scr_AutoCenter screen = shell.Add(new Scr_AutoCenter());
            shell.Do("DoAutoCenter");
            return CncMonShell.Part<OB_Extension>(screen, "m_obeAutoCenter");
        }

        [Test]
        public void CentreFinding_ByTwoEdgesAnAxis_AndByThreePointsOfACircle()
        {
            using (CncMonShell shell = new CncMonShell())
            {
                OB_Extension page = CentreFinding(shell, 0, 0);
                shell.R(31, 100000);
                shell.Do("DoTeachPx1");
                shell.R(31, 140000);
                shell.Do("DoTeachPx2");
                shell.R(32, -20000);
                shell.S(17, 0);
                shell.Do("DoTeachPy1");
                Assert.AreEqual(0, Cnc.PLC.RRegister[1027]);
                shell.S(17, 0xFF);
                shell.Do("DoTeachPy1");
                shell.R(32, 30000);
                shell.Do("DoTeachPy2");
                Assert.AreEqual(new int[] { 120000, 5000 }, new int[] { Cnc.PLC.RRegister[1026], Cnc.PLC.RRegister[1029] });
                Assert.AreEqual("120000", page.ComponentProperty["Dsp_XCenter.Value"]);

                shell.Enter(page, "Inp_OUTINMode", "1");
                Assert.AreEqual(1, Cnc.RegistryVar[4023]);
                Assert.AreEqual("ThreePtsCenter", page.PageName);
                int[][] points = { new int[] { 3000, 14000 }, new int[] { 13000, 4000 }, new int[] { 3000, -6000 } };
                for (int i = 0; i < 3; i++)
                {
                    shell.R(31, points[i][0]);
                    shell.R(32, points[i][1]);
                    shell.Do("DoTeach3PtsP" + (i + 1));
                }
                shell.Do("Do3PtsCenterResult");

                Assert.AreEqual(new int[] { 3000, 4000, 10000 }, new int[] { Cnc.PLC.RRegister[1026], Cnc.PLC.RRegister[1029], Cnc.PLC.RRegister[5916] });
                Assert.AreEqual(new string[] { "Y " + ResMap.Lookup("MMI::Axis::Not_Home") }, shell.Boxes.ToArray());
            }
        }

        [Test]
        public void AutomaticCentreFinding_RunsTheProbingCycle_OnlyHomedAndInAuto()
        {
            using (CncMonShell shell = new CncMonShell())
            {
                OB_Extension page = CentreFinding(shell, 1, 0);
                string before = LastBlock();
                shell.Enter(page, "Inp_Length", "50");
                shell.Enter(page, "Inp_Width", "30.5");
                shell.Enter(page, "Inp_SafeDistance", "5");
                shell.Enter(page, "Inp_Feedrate", "300");
                shell.Enter(page, "Inp_ZCoord", "-10");
                Cnc.State.CncMode = Cnc.ECncMode.MDI;
                shell.Do("DoAutoCenterStart");
                Cnc.State.CncMode = Cnc.ECncMode.AUTO;
                shell.S(17, 0);
                shell.Do("DoAutoCenterStart");
                Assert.AreEqual(before, LastBlock());

                shell.S(17, 0xFF);
                shell.Do("DoAutoCenterStart");
                Assert.AreEqual("G999000 I50 J30.5 H5 F300 Z-10 P0", LastBlock());
                Assert.AreEqual(new string[] { ResMap.Lookup("MMI::AutoCenter::NotInAuto"), "X or Y " + ResMap.Lookup("MMI::Axis::Not_Home") }, shell.Boxes.ToArray());
            }
        }

        private static OB_Extension ToolMeasuring(CncMonShell shell)
        {
            shell.OnClose(delegate { Cnc.Param[4053] = 0; Cnc.Param[4054] = 0; Cnc.SystemVar[1, 2099] = 0.0; });
            foreach (int no in new int[] { 4016, 4024, 4025, 4028, 4029, 4039 })
                shell.Registry(no, Cnc.RegistryVar[no]);
            shell.Registry(4024, 1);
            for (int no = 16; no <= 18; no++)
                shell.S(no, 0xFF);
            for (int no = 261; no <= 263; no++)
                shell.State(no, 3);
            Cnc.State.CncMode = Cnc.ECncMode.Auto;
            Scr_AutoTool screen = shell.Add(new Scr_AutoTool());
            shell.Do("DoAutoTool");
            return CncMonShell.Part<OB_Extension>(screen, "m_obeAutoTool");
        }

        private static void ToolMeasuringValues(CncMonShell shell, OB_Extension page)
        {
            shell.Enter(page, "Inp_RefZ", "-120.5");
            shell.Enter(page, "Inp_MinZCoord", "-200");
            shell.Enter(page, "Inp_Feedrate", "500");
            shell.Enter(page, "Inp_AirBlowOn", "1");
            shell.Enter(page, "Inp_AirBlowOff", "2");
            shell.Enter(page, "Inp_SafeZCoord", "-50");
        }

        [Test]
        public void ToolLengthMeasuring_TeachesTheReferences_AndRunsTheCycleForTheWorkpieceFrame()
        {
            using (CncMonShell shell = new CncMonShell())
            {
                shell.Registry(4027, 1);
                shell.State(101, 150000);
                shell.State(102, -30000);
                shell.State(103, -120250);
                Cnc.SystemVar[1, 2099] = 7.0;
                OB_Extension page = ToolMeasuring(shell);
                ToolMeasuringValues(shell, page);
                shell.Enter(page, "Inp_WorkPieceNo2", "2");
                shell.Do("DoXYRefTeach");
                page.SetFocusTo("Inp_RefZ");
                shell.Do("DoZMachTeach");
                shell.Wait(400);
                shell.Do("DoAutoToolStart");

                Assert.AreEqual(new int[] { 150000, -30000 }, new int[] { Cnc.Param[4053], Cnc.Param[4054] });
                Assert.AreEqual(-120250, Cnc.RegistryVar[4028]);
                Assert.AreEqual(2, Cnc.RegistryVar[4016]);
                Assert.AreEqual("G55", page.ComponentProperty["Lab_WorkPieceG.Caption"]);
                Assert.AreEqual("G999001 Q1 X150.000 Y-30.000 P2 R7 Z-120.5 F500 H-200 D1 I1 J2 K-50;", LastBlock());
            }
        }

        [Test]
        public void ToolLengthMeasuring_ByToolNumber_GaugesTheTool_AndTeachesZOnlyIntoItsFields()
        {
            using (CncMonShell shell = new CncMonShell())
            {
                OB_Extension page = ToolMeasuring(shell);
                shell.Enter(page, "Inp_Mode1", "3");
                shell.Enter(page, "Inp_ToolNo", "12");
                ToolMeasuringValues(shell, page);
                page.SetFocusTo("Inp_Feedrate");
                shell.Do("DoZMachTeach");
                shell.S(18, 0);
                shell.Do("DoGaugeToolSetting");
                Assert.AreEqual(0, Cnc.RegistryVar[4028]);

                shell.S(18, 0xFF);
                shell.Do("DoGaugeToolSetting");
                Assert.AreEqual(3, Cnc.RegistryVar[4024]);
                Assert.AreEqual("G999001 Q0 T12 Z-120.5 F500 H-200 D3 I1 J2 K-50;", LastBlock());
                Assert.AreEqual(new string[] { ResMap.Lookup("MMI::AutoTool::CannotSetCoord"), "X or Y or Z " + ResMap.Lookup("MMI::Axis::Not_Home") }, shell.Boxes.ToArray());
            }
        }

        [Test]
        public void AbsoluteHome_IsSetOnAnAxisWhoseDriveKeepsAbsolutePositions_AndASetOneAsksFirst()
        {
            using (CncMonShell shell = new CncMonShell())
            {
                shell.OnClose(delegate { for (int i = 0; i < 3; i++) Cnc.Simulate.DriveConnected(i, 0); });
                shell.State(101, 12345);
                shell.State(102, -6789);
                shell.S(16, 0xFF);
                shell.S(17, 0);
                shell.Param(9, 103);
                for (int i = 0; i < 3; i++)
                    Cnc.Simulate.DriveConnected(i, (int)Calleno.OpenCNC.SerialServoEnum.EVendorID.hgr);
                SerialServo.AxisParamPutValue(2, 2, 0x0100);
                Machine.SerialServo.Initialize();
                for (int n = 0; n < 50 && Machine.SerialServo.m_AbsUsageAxesID.Count == 0; n++)
                    shell.Wait(20);

                Scr_AbsoluteSetting screen = shell.Add(new Scr_AbsoluteSetting());
                shell.Do("DoShowAbsHomeSet");
                OB_Extension page = CncMonShell.Part<OB_Extension>(screen, "m_ocbAbsoluteSetting");
                Assert.AreEqual(new int[] { 1, 2 }, Machine.SerialServo.m_AbsUsageAxesID.ToArray());
                Assert.AreEqual("0,255,0", page.ComponentProperty["Btn_Status_1.BackColor"]);
                Assert.AreEqual("255,0,0", page.ComponentProperty["Btn_Status_2.BackColor"]);
                Assert.IsFalse(page.Component["Btn_Status_3"].Flag("Visible", true));

                page.SetFocusTo("Btn_Status_2");
                shell.Key(page, Keys.Enter);
                shell.Accept = false;
                page.SetFocusTo("Btn_Status_1");
                shell.Key(page, Keys.Enter);

                Assert.AreEqual(0, Cnc.State[102]);
                Assert.AreEqual(12345, Cnc.State[101]);
                Assert.AreEqual("255,255,0", page.ComponentProperty["Btn_Status_2.BackColor"]);
                Assert.AreEqual(ResMap.Lookup("MMI::AbsoluteSetting::TippsWaitSetContext"), page.ComponentProperty["Btn_Status_2.Caption"]);
                Assert.AreEqual(new string[] { ResMap.Lookup("MMI::AbsoluteSetting::QueryUpdateSet") }, shell.Boxes.ToArray());
            }
        }
    }
}
