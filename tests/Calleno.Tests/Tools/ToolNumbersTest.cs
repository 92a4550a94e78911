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

        [Test]
        public void ToolLife_IsKeptInTheRegisters_AndAToolNearItsEndOrPastItIsMarked()
        {
            using (CncMonShell shell = new CncMonShell())
            {
                shell.OnClose(delegate
                {
                    for (int no = 2100; no <= 3100; no++)
                    {
                        Cnc.PLC.RRegister[no] = 0;
                        Cnc.RegistryVar[no] = 0;
                    }
                });
                shell.Param(3228, 1);
                Scr_ToolManagement screen = shell.Add(new Scr_ToolManagement());
                shell.Do("ShowMenuTooManager");
                OCBrowser page = CncMonShell.Part<OCBrowser>(screen, "m_ocbToolManagement");

                shell.Enter(page, "inp_status[0]", "1");
                shell.Enter(page, "inp_maxLife[0]", "600");
                shell.Enter(page, "inp_announce[0]", "20");
                shell.Enter(page, "inp_curLife[0]", "590");
                shell.Enter(page, "inp_status[1]", "1");
                shell.Enter(page, "inp_maxLife[1]", "300");
                shell.Enter(page, "inp_curLife[1]", "300");
                shell.Enter(page, "inp_Turr[1]", "120");
                shell.Key(page, Keys.PageUp);
                shell.Enter(page, "inp_status[11]", "1");
                shell.Enter(page, "inp_maxLife[11]", "60");
                shell.Enter(page, "inp_curLife[11]", "61");
                shell.Wait(700);

                Assert.AreEqual(600, Cnc.PLC.RRegister[2114]);
                Assert.AreEqual(590, Cnc.RegistryVar[2113]);
                Assert.AreEqual((int)ToolMgrStatus.AlmostOver, Cnc.PLC.RRegister[2116]);
                Assert.AreEqual((int)ToolMgrStatus.Over, Cnc.PLC.RRegister[2126]);
                Assert.AreEqual((int)ToolMgrStatus.Over, Cnc.PLC.RRegister[3066]);
                Assert.AreEqual(1, Cnc.PLC.RRegister[3100]);
                Assert.AreEqual(0, Cnc.PLC.RRegister[2120]);
                Assert.AreEqual(new string[] { ResMap.Lookup("OCBrowser::ErrInvalidRange") }, shell.Boxes.ToArray());
                Assert.AreEqual("96", page.ComponentProperty["lal_No[11].Caption"]);
                Assert.AreEqual(ResMap.Lookup("ToolManagement::Over"), page.ComponentProperty["inp_status[11].Value"]);
            }
        }
    }
}
