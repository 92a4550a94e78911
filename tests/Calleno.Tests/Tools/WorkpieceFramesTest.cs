/*
 * Edits workpiece frames through the work-frame page and checks Cnc.WorkpieceFrame after typed
 * values, latched machine, relative and auxiliary positions, added values, clears and the value
 * popup. In a field TableTop.Inp_Axis_N[k] on the first page, N up to 2 is the frame number and k
 * selects Origin[k − 1]. TableBottom.Inp_Axis_4 is frame 3. ClearFrames resets frames 0 to 12
 * after each test. Entries are refused with SetInhibit while a program runs, or in feed hold on
 * the frame in use.
 */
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
        [TearDown]
        public void ClearFrames()
        {
            for (int n = 0; n <= 12; n++)
                Cnc.WorkpieceFrame[n] = new TWorkpieceFrame();
        }

        [Test]
        public void WorkpieceFrames_TakeTheInputLineAndTheMachinePosition_OnEveryPage()
        {
            At.Start();
            // LatchMach on frame 2's second axis takes State 102 (−75250) as −75.25.
            Cnc.State[102] = -75250;
            Cnc.State[262] = 3;
            // the offset key from another screen: the work frames, on the offset menu's
            MainWindow.Press("Machine", "ToolNo");
            MainWindow.Home();
            MainWindow.Press("Offset");
            Assert.IsInstanceOf<Scr_WorkPiece>(MainWindow.Active);
            At.Menu("MenuWorkPieceCord");
            MainWindow.Key(Keys.Escape);
            At.Menu("Offset_Mill");
            MainWindow.Press("WorkPieceCoord");
            At.Menu("MenuWorkPieceCord_Mill");
            OB_Extension page = At.Page<OB_Extension>();
            // three axes fill one axis page: the axis-page key stays off
            Assert.IsFalse(MainWindow.Bar.Button["MenuWorkPieceCord_Mill.WorkpieceNextPage"].Enabled);

            At.Enter(page, "TableTop.Inp_Axis_1[1]", "10.5");
            // "Y5" leaves frame 1's second origin at 0 and adds no message.
            At.Enter(page, "TableTop.Inp_Axis_1[2]", "Y5");
            page.SetFocusTo("TableTop.Inp_Axis_2[2]");
            MainWindow.Press("LatchMach");
            MainWindow.Key(page, Keys.Next);
            At.Enter(page, "TableTop.Inp_Axis_1[3]", "-4");

            Assert.AreEqual(new double[] { 10.5, 0 }, new double[] { Cnc.WorkpieceFrame[1].Origin[0], Cnc.WorkpieceFrame[1].Origin[1] });
            Assert.AreEqual(-75.25, Cnc.WorkpieceFrame[2].Origin[1]);
            // on the Mill the fourth row is the handwheel shift: the rows after it are one frame lower
            Assert.AreEqual(-4, Cnc.WorkpieceFrame[6].Origin[2]);
            // Values are shown with five decimals, and the row's label names axis 2.
            Assert.AreEqual("-4.00000", page.ComponentProperty["TableTop.Inp_Axis_1[3].Value"]);
            Assert.AreEqual(Machine.Axis.GetName(2), page.ComponentProperty["TableTop.lbl_Axis_1[3].Caption"]);
            Assert.AreEqual(new string[] { ResMap.Lookup("MMI::Machine::SetMachCoord") }, MainWindow.Messages.ToArray());
        }

        /// <summary>The other latches: relative or auxiliary position, the position plus the input line, the input line added; a frame cleared.</summary>
        [Test]
        public void WorkpieceFrames_LatchTheRelativeOrAuxiliaryPosition_OrAddTheInputLine_AndAFrameClears()
        {
            At.Start();
            for (int no = 261; no <= 263; no++)
                Cnc.State[no] = 3;
            // These are the source positions: State 141 (2500) for LatchRel, R1029 (4000) for
            // LatchAux and State 103 (10000) for MachTeach.
            Cnc.State[141] = 2500;
            Cnc.State[103] = 10000;
            Cnc.PLC.RRegister[1029] = 4000;
            // Frames 2 and 3 both start with an origin Z of 1.
            TWorkpieceFrame frame = new TWorkpieceFrame();
            frame.Origin[2] = 1;
            Cnc.WorkpieceFrame[2] = frame;
            Cnc.WorkpieceFrame[3] = frame;
            MainWindow.Press("Machine", "WorkPiece");
            OB_Extension page = At.Page<OB_Extension>();

            // ClearTable, with the focus on TableBottom.Inp_Axis_4, clears frame 3 so its Z
            // becomes 0.
            page.SetFocusTo("TableBottom.Inp_Axis_4[3]");
            MainWindow.Press("ClearTable");
            page.SetFocusTo("TableTop.Inp_Axis_1[1]");
            MainWindow.Press("LatchRel");
            page.SetFocusTo("TableTop.Inp_Axis_1[2]");
            MainWindow.Press("LatchAux");
            page.SetFocusTo("TableTop.Inp_Axis_1[3]");
            // MachTeach adds the input line to the machine position: 10 + (−2) = 8.
            MainWindow.Enter("-2", "MachTeach");
            page.SetFocusTo("TableTop.Inp_Axis_2[3]");
            // IncInput adds 1.5 to frame 2's Z of 1, giving 2.5.
            MainWindow.Enter("1.5", "IncInput");

            Assert.AreEqual(0, Cnc.WorkpieceFrame[3].Origin[2]);
            Assert.AreEqual(new double[] { 2.5, 4, 8 }, new double[] { Cnc.WorkpieceFrame[1].Origin[0], Cnc.WorkpieceFrame[1].Origin[1], Cnc.WorkpieceFrame[1].Origin[2] });
            Assert.AreEqual(2.5, Cnc.WorkpieceFrame[2].Origin[2]);
            Assert.AreEqual(new string[] { ResMap.Lookup("MMI::Message::ClearCurrentWorkPieceTable"), ResMap.Lookup("MMI::Machine::SetRelCoord"),
                ResMap.Lookup("MMI::Machine::SetAuxCoord"), ResMap.Lookup("MMI::Machine::MachCoordTeach"), ResMap.Lookup("MMI::Machine::CoordIncInput") },
                MainWindow.Messages.ToArray());
        }

        [Test]
        public void ClearTable_WhileAProgramRuns_IsRefused()
        {
            At.Start();
            TWorkpieceFrame frame = new TWorkpieceFrame();
            frame.Origin[2] = 1;
            Cnc.WorkpieceFrame[1] = frame;
            MainWindow.Press("Machine", "WorkPiece");
            OB_Extension page = At.Page<OB_Extension>();

            Cnc.State.CncStatus = Cnc.ECncStatus.CycleStart;
            page.SetFocusTo("TableTop.Inp_Axis_1[3]");
            // Even when refused, ClearTable shows its ClearCurrentWorkPieceTable message first and
            // then SetInhibit, and frame 1 keeps its Z of 1.
            MainWindow.Press("ClearTable");

            Assert.AreEqual(1, Cnc.WorkpieceFrame[1].Origin[2]);
            Assert.AreEqual(new string[] { ResMap.Lookup("MMI::Message::ClearCurrentWorkPieceTable"), ResMap.Lookup("MMI::Machine::SetInhibit") },
                MainWindow.Messages.ToArray());
        }

        /// <summary>The value popup's keys: a new value, a value added, a value added over a range of frames, and its exit.</summary>
        [Test]
        public void PopupInput_SetsAddsAndMassAdds_AndAFrameInUseDuringFeedHoldIsRefused()
        {
            At.Start();
            TWorkpieceFrame frame = new TWorkpieceFrame();
            frame.Origin[0] = 1;
            frame.Origin[1] = 2;
            frame.Origin[2] = 3;
            Cnc.WorkpieceFrame[3] = frame;
            MainWindow.Press("Machine", "WorkPiece");
            ScreenBase screen = MainWindow.Active;
            OB_Extension page = At.Page<OB_Extension>();

            page.SetFocusTo("TableBottom.Inp_Axis_4[2]");
            // With 1, 2 and 0.5 in the popup's three boxes, frame 3 goes from 1, 2, 3 to 1.5, 2.5,
            // 3, so 0.5 is added to its first two axes only.
            MainWindow.Press("MassModify");
            At.Menu("PopupInput");
            Scr_PopupInput popup = (Scr_PopupInput)MainWindow.Active;
            foreach (string box in new string[] { "m_txt_First:1", "m_txt_Second:2", "m_txt_Third:0.5" })
            {
                TextBox text = At.Part<TextBox>(popup, box.Split(':')[0]);
                MainWindow.Type(text, box.Split(':')[1]);
                MainWindow.Key(text, Keys.Enter);
            }
            // The third Enter closes the popup and returns to the work-frame screen.
            Assert.AreSame(screen, MainWindow.Active);
            MainWindow.Home();
            MainWindow.Press("Machine", "WorkPiece");
            page.SetFocusTo("TableTop.Inp_Axis_0[3]");
            // The popup captured from MassModify is typed into again, so this key reuses it.
            // AbsModify sets frame 0's Z to 7.25, and the IncModify below adds −0.25, giving 7.
            MainWindow.Press("AbsModify");
            TextBox first = At.Part<TextBox>(popup, "m_txt_First");
            first.Text = "";
            MainWindow.Type(first, "7.25");
            MainWindow.Key(first, Keys.Enter);
            MainWindow.Key(Keys.Escape);
            MainWindow.Press("IncModify");
            first.Text = "";
            MainWindow.Type(first, "-0.25");
            MainWindow.Key(first, Keys.Enter);
            MainWindow.Key(Keys.Escape);
            MainWindow.Press("IncModify");
            // The 5 typed before Exit is not applied: frame 0 stays at 7 and the work-frame screen
            // is active again.
            MainWindow.Type(first, "5");
            MainWindow.Press("Exit");

            Assert.AreEqual(new double[] { 1.5, 2.5, 3 }, new double[] { Cnc.WorkpieceFrame[3].Origin[0], Cnc.WorkpieceFrame[3].Origin[1], Cnc.WorkpieceFrame[3].Origin[2] });
            Assert.AreEqual(7, Cnc.WorkpieceFrame[0].Origin[2]);
            Assert.AreSame(screen, MainWindow.Active);

            Cnc.State.CncStatus = Cnc.ECncStatus.FeedHold;
            // In feed hold with State 25 at 1, the entry on frame 1 is refused with SetInhibit,
            // while the entry on frame 2 is taken.
            Cnc.State[25] = 1;
            At.Enter(page, "TableTop.Inp_Axis_1[1]", "9");
            At.Enter(page, "TableTop.Inp_Axis_2[1]", "8");
            Cnc.State[25] = 0;

            Assert.AreEqual(0, Cnc.WorkpieceFrame[1].Origin[0]);
            Assert.AreEqual(8, Cnc.WorkpieceFrame[2].Origin[0]);
            Assert.AreEqual(new string[] { ResMap.Lookup("MMI::Machine::SetInhibit") }, MainWindow.Messages.ToArray());
        }
    }
}
