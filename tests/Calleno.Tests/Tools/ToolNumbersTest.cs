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
            using (CncMonShell shell = new CncMonShell())
            {
                shell.R(103, 0);
                shell.R(115, 0);
                shell.R(104, 9);
                shell.R(133, 5);
                Scr_ToolNo screen = shell.Add(new Scr_ToolNo());
                shell.Do("DoShowToolNo");
                OCBrowser page = CncMonShell.Part<OCBrowser>(screen, "m_ocbToolNo");

                shell.Enter(page, "ToolNoTable.Inp_Col1[1]", "12");
                shell.Enter(page, "ToolNoTable.Inp_Col2[3]", "7");
                shell.Enter(page, "ToolNoTable.Inp_Col1[2]", "T3");
                Assert.AreEqual(12, Cnc.PLC.RRegister[103]);
                Assert.AreEqual(7, Cnc.PLC.RRegister[115]);
                Assert.AreEqual(9, Cnc.PLC.RRegister[104]);
                Assert.AreEqual("13", page.ComponentProperty["ToolNoTable.lbl_FlowCol2[3].Caption"]);

                shell.Key(page, Keys.Next);
                Assert.AreEqual("31", page.ComponentProperty["ToolNoTable.lbl_FlowCol1[1].Caption"]);
                Assert.AreEqual("5", page.ComponentProperty["ToolNoTable.Inp_Col1[1].Value"]);
            }
        }
    }
}
