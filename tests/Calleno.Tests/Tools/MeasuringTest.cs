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
    }
}
