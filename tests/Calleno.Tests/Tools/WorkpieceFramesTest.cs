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
                shell.Enter(page, "TableTop.Inp_Axis_1[2]", "Y5");
                page.SetFocusTo("TableTop.Inp_Axis_2[2]");
                shell.Do("LatchMachCordCheck");
                shell.Key(page, Keys.Next);
                shell.Enter(page, "TableTop.Inp_Axis_1[3]", "-4");

                Assert.AreEqual(new double[] { 10.5, 0 }, new double[] { Cnc.WorkpieceFrame[1].Origin[0], Cnc.WorkpieceFrame[1].Origin[1] });
                Assert.AreEqual(-75.25, Cnc.WorkpieceFrame[2].Origin[1]);
                Assert.AreEqual(-4, Cnc.WorkpieceFrame[7].Origin[2]);
                Assert.AreEqual("-4.00000", page.ComponentProperty["TableTop.Inp_Axis_1[3].Value"]);
                Assert.AreEqual(Machine.Axis.GetName(2), page.ComponentProperty["TableTop.lbl_Axis_1[3].Caption"]);
                Assert.AreEqual(new string[] { ResMap.Lookup("MMI::Machine::SetMachCoord") }, shell.Boxes.ToArray());
            }
        }

        [Test]
        public void PopupInput_SetsAddsAndMassAdds_AndAFrameInUseDuringFeedHoldIsRefused()
        {
            using (CncMonShell shell = new CncMonShell())
            {
                ClearFrames(shell);
                TWorkpieceFrame frame = new TWorkpieceFrame();
                frame.Origin[0] = 1;
                frame.Origin[1] = 2;
                frame.Origin[2] = 3;
                Cnc.WorkpieceFrame[3] = frame;
                Scr_WorkPiece screen = shell.Add(new Scr_WorkPiece());
                Scr_PopupInput popup = shell.AddPopup(new Scr_PopupInput(), 0, 0, 0, 0);
                shell.Do("ShowMenuWorkPieceCord");
                OB_Extension page = CncMonShell.Part<OB_Extension>(screen, "m_obeWorkPiece");

                page.SetFocusTo("TableBottom.Inp_Axis_3[2]");
                shell.Do("DoMassModifyValue");
                TextBox first = CncMonShell.Part<TextBox>(popup, "m_txt_First");
                first.Text = "1";
                shell.Key(first, Keys.Enter);
                TextBox second = CncMonShell.Part<TextBox>(popup, "m_txt_Second");
                second.Text = "2";
                shell.Key(second, Keys.Enter);
                TextBox third = CncMonShell.Part<TextBox>(popup, "m_txt_Third");
                third.Text = "0.5";
                shell.Key(third, Keys.Enter);
                page.SetFocusTo("TableTop.Inp_Axis_0[3]");
                shell.Do("DoAbsoluteModifyValue");
                first.Text = "7.25";
                shell.Key(first, Keys.Enter);
                shell.Do("DoIncrementalModifyValue");
                first.Text = "-0.25";
                shell.Key(first, Keys.Enter);

                Assert.AreEqual(new double[] { 1.5, 2.5, 3 }, new double[] { Cnc.WorkpieceFrame[3].Origin[0], Cnc.WorkpieceFrame[3].Origin[1], Cnc.WorkpieceFrame[3].Origin[2] });
                Assert.AreEqual(7, Cnc.WorkpieceFrame[0].Origin[2]);
                Assert.AreSame(screen, shell.Active);

                Cnc.State.CncStatus = Cnc.ECncStatus.FeedHold;
                shell.State(25, 1);
                shell.Enter(page, "TableTop.Inp_Axis_1[1]", "9");
                shell.Enter(page, "TableTop.Inp_Axis_2[1]", "8");

                Assert.AreEqual(0, Cnc.WorkpieceFrame[1].Origin[0]);
                Assert.AreEqual(8, Cnc.WorkpieceFrame[2].Origin[0]);
                Assert.AreEqual(new string[] { ResMap.Lookup("MMI::Machine::SetInhibit") }, shell.Boxes.ToArray());
            }
        }

        [Test]
        public void LatheWorkpieceShift_SetsXFromThePositionAndAddsToZ_AfterTheConfirmation()
        {
            using (CncMonShell shell = new CncMonShell())
            {
                shell.OnClose(delegate { Cnc.SystemVar[1, 1901] = 0.0; Cnc.SystemVar[1, 1903] = 0.0; });
                Cnc.SystemVar[1, 1901] = 1.0;
                Cnc.SystemVar[1, 1903] = 2.0;
                shell.State(181, 40500);
                shell.State(261, 3);
                Scr_LatheWorkpieceShift screen = shell.Add(new Scr_LatheWorkpieceShift());
                shell.Do("DoSetWorkShift");
                OB_Extension page = CncMonShell.Part<OB_Extension>(screen, "m_obeWorkpieceShift");

                shell.Enter(page, "Input_X", "X=12.5");
                shell.Enter(page, "Input_Z", "-0.5");
                shell.Enter(page, "Input_Z", "Z=1O");
                shell.Accept = false;
                shell.Enter(page, "Input_Z", "Z=9");

                Assert.AreEqual(1.0 - 12.5 + 40.5, (double)Cnc.SystemVar[1, 1901], 1e-9);
                Assert.AreEqual(1.5, (double)Cnc.SystemVar[1, 1903]);
                Assert.AreEqual("1.5", page.ComponentProperty["Input_Z.Value"]);
                Assert.AreEqual(ResMap.Lookup("OCBrowser::ErrNumberOnly"), shell.Boxes[shell.Boxes.Count - 2]);
            }
        }
    }
}
