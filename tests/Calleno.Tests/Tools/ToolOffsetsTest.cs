using Calleno.MMICommon;
using Calleno.MMICommon.OBControl;
using Calleno.OpenCNC;
using NUnit.Framework;

namespace Calleno.Tests.Tools
{
    [TestFixture]
    public class ToolOffsetsTest
    {
        [Test]
        public void MillToolOffsets_AreWrittenPerTool_AndLengthIsMeasuredFromTheMachinePosition()
        {
            using (CncMonShell shell = new CncMonShell())
            {
                shell.OnClose(delegate { for (int n = 1; n <= 12; n++) Cnc.ToolTable.Mill[n] = new Cnc.TMillTool(); });
                shell.Param(3245, 500);
                shell.State(103, 123456);
                shell.State(263, 3);
                Scr_ToolMill screen = shell.AddPopup(new Scr_ToolMill(), 0, 0, 800, 470);
                shell.Do("ShowMenuToolSetMill");
                OB_Extension page = CncMonShell.Part<OB_Extension>(screen, "m_obeToolTable");

                shell.Enter(page, "TableMill.Inp_ToolGeometry[2]", "5.0");
                shell.Enter(page, "TableMill.Inp_LengthWear[3]", "0.02");
                shell.Enter(page, "TableMill.Inp_LengthWear[4]", "0.05");
                shell.Enter(page, "TableMill.Inp_LengthGeometry[4]", "");
                shell.Do("DoSetToolMachCoord");

                Assert.AreEqual(5.0, Cnc.ToolTable.Mill[2].RadiusGeometry);
                Assert.AreEqual(0.02, Cnc.ToolTable.Mill[3].LengthWear);
                Assert.AreEqual(123.456, Cnc.ToolTable.Mill[4].LengthGeometry);
                Assert.AreEqual(0, Cnc.ToolTable.Mill[4].LengthWear);
                Assert.AreEqual("123.456", page.ComponentProperty["TableMill.Inp_LengthGeometry[4].Value"]);
                Assert.AreEqual(new string[] { ResMap.Lookup("MMI::Tool4M::DoSetToolMachCoord") }, shell.Boxes.ToArray());
            }
        }

        [Test]
        public void MillToolInput_KeepsWearWithinItsLimit_SwitchesToIncremental_AndGuardsGeometryWhileMachining()
        {
            using (CncMonShell shell = new CncMonShell())
            {
                shell.OnClose(delegate { Cnc.ToolTable.Mill[6] = new Cnc.TMillTool(); });
                shell.Param(3245, 100);
                shell.Registry(4013, 0);
                shell.State(143, -45678);
                shell.State(263, 3);
                Cnc.TMillTool tool = new Cnc.TMillTool();
                tool.RadiusGeometry = 4;
                tool.RadiusWear = 0.05;
                tool.LengthWear = 0.01;
                Cnc.ToolTable.Mill[6] = tool;
                Scr_ToolMill screen = shell.AddPopup(new Scr_ToolMill(), 0, 0, 800, 470);
                shell.Do("ShowMenuToolSetMill");
                OB_Extension page = CncMonShell.Part<OB_Extension>(screen, "m_obeToolTable");

                Cnc.State.CncStatus = Cnc.ECncStatus.CycleStart;
                shell.Enter(page, "TableMill.Inp_ToolGeometry[6]", "3");
                shell.Enter(page, "TableMill.Inp_ToolWear[6]", "0.08");
                Cnc.State.CncStatus = Cnc.ECncStatus.Ready;
                shell.Enter(page, "TableMill.Inp_ToolWear[6]", "I0.01");
                shell.Enter(page, "TableMill.Inp_ToolWear[6]", "0.2");
                shell.Enter(page, "TableMill.Inp_LengthGeometry[6]", "Z");
                shell.Enter(page, "TableMill.Inp_LengthGeometry[6]", "Z5");

                tool = Cnc.ToolTable.Mill[6];
                Assert.AreEqual(4, tool.RadiusGeometry);
                Assert.AreEqual(0.09, tool.RadiusWear, 1e-9);
                Assert.AreEqual(-45.678, tool.LengthGeometry);
                Assert.AreEqual(0, tool.LengthWear);
                Assert.AreEqual(1, Cnc.RegistryVar[4013]);
                Assert.AreEqual("0.09", page.ComponentProperty["TableMill.Inp_ToolWear[6].Value"]);
                Assert.AreEqual(new string[] { ResMap.Lookup("MMI::Tool4M::SetToolLengthInthibit"), ResMap.Lookup("OCBrowser::ErrInvalidRange"),
                    ResMap.Lookup("OCBrowser::ErrNumberOnly") }, shell.Boxes.ToArray());
            }
        }

        [Test]
        public void LatheToolOffsets_WearLengthAndNoseArePerToolAndAxis()
        {
            using (CncMonShell shell = new CncMonShell())
            {
                shell.OnClose(delegate { for (int n = 1; n <= 12; n++) Cnc.ToolTable.Lathe[n] = new Cnc.TLatheTool(); });
                shell.Param(3245, 500);
                shell.State(181, 50000);
                shell.State(261, 3);
                Scr_ToolLathe screen = shell.Add(new Scr_ToolLathe());
                OB_Extension page;

                shell.Do("DoSetToolWear");
                page = CncMonShell.Part<OB_Extension>(screen, "m_obeToolTable");
                shell.Enter(page, "TableLathe.Inp_Field3[2]", "0.1");
                shell.Do("DoSetToolLength");
                shell.Enter(page, "TableLathe.Inp_Field3[1]", "12.5");
                shell.Enter(page, "TableLathe.Inp_Field1[1]", "-3.25");
                shell.Enter(page, "TableLathe.Inp_Field3[4]", "X20.");
                shell.Do("DoSetToolNose");
                shell.Enter(page, "TableLathe.Inp_Field1[3]", "0.4");
                shell.Enter(page, "TableLathe.Inp_Field3[3]", "3");
                shell.Enter(page, "TableLathe.Inp_Field3[3]", "12");

                Assert.AreEqual(0.1, Cnc.ToolTable.Lathe[2].LengthWear[2]);
                Assert.AreEqual(12.5, Cnc.ToolTable.Lathe[1].LengthGeometry[2]);
                Assert.AreEqual(-3.25, Cnc.ToolTable.Lathe[1].LengthGeometry[0]);
                Assert.AreEqual(30, Cnc.ToolTable.Lathe[4].LengthGeometry[0]);
                Assert.AreEqual(0, Cnc.ToolTable.Lathe[4].LengthGeometry[2]);
                Assert.AreEqual(0.4, Cnc.ToolTable.Lathe[3].RadiusGeometry);
                Assert.AreEqual(3, Cnc.ToolTable.Lathe[3].ToolNose);
                Assert.AreEqual(new string[] { ResMap.Lookup("OCBrowser::ErrInvalidRange") }, shell.Boxes.ToArray());
            }
        }
    }
}
