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
                Assert.AreEqual(new string[] { "MMI::Tool4M::DoSetToolMachCoord" }, shell.Boxes.ToArray());
            }
        }
    }
}
