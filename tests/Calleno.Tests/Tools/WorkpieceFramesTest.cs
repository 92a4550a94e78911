using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.OBControl;
using Calleno.OpenCNC;
using NUnit.Framework;

namespace Calleno.Tests.Tools
{
    [TestFixture]
    public class WorkpieceFramesTest
    {
        private static void ClearFrames(CncMonShell shell)
        {
            shell.OnClose(delegate { for (int n = 0; n <= 12; n++) Cnc.WorkpieceFrame[n] = new TWorkpieceFrame(); });
        }

        [Test]
        public void WorkpieceFrames_TakeTheInputLineAndTheMachinePosition_OnEveryPage()
        {
            using (CncMonShell shell = new CncMonShell())
            {
                ClearFrames(shell);
                shell.State(102, -75250);
                shell.State(262, 3);
                Scr_WorkPiece screen = shell.Add(new Scr_WorkPiece());
                shell.Do("ShowMenuWorkPieceCord");
                OB_Extension page = CncMonShell.Part<OB_Extension>(screen, "m_obeWorkPiece");

                shell.Enter(page, "TableTop.Inp_Axis_1[1]", "10.5");
                page.SetFocusTo("TableTop.Inp_Axis_2[2]");
                shell.Do("LatchMachCordCheck");
                shell.Key(page, Keys.Next);
                shell.Enter(page, "TableTop.Inp_Axis_1[3]", "-4");

                Assert.AreEqual(10.5, Cnc.WorkpieceFrame[1].Origin[0]);
                Assert.AreEqual(-75.25, Cnc.WorkpieceFrame[2].Origin[1]);
                Assert.AreEqual(-4, Cnc.WorkpieceFrame[7].Origin[2]);
                Assert.AreEqual("-4.00000", page.ComponentProperty["TableTop.Inp_Axis_1[3].Value"]);
                Assert.AreEqual(Machine.Axis.GetName(2), page.ComponentProperty["TableTop.lbl_Axis_1[3].Caption"]);
                Assert.AreEqual(new string[] { ResMap.Lookup("MMI::Machine::SetMachCoord") }, shell.Boxes.ToArray());
            }
        }
    }
}
