/*
 * Opens NC programs in the text editor and drives its menu keys. After each key, a test checks the
 * caret and the selection, the messages and the active key bar, and last the lines of the saved
 * file. Operator.Open writes a program under NC and opens it. Questions are answered through
 * MainWindow.Answers, and forms that pop up are handled through MainWindow.Operator. Line numbers
 * in OCText.LineNo count from 0. Every test ends by saving and comparing the file line by line, so
 * the exact text the editor writes, spaces and semicolons included, is part of what is checked.
 */
using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.OBControl;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.Programs
{
    /// <summary>The program editor (Scr_TxtEditor) through its keys: save, find/replace, go to line, block copy, cycles, teach.</summary>
    [TestFixture]
    public class EditorTest : ProgramJob
    {
        /// <summary>
        /// The folder prefix for programs, to which each test appends its program name.
        /// </summary>
        private const string NC = Operator.NC;


        [Test]
        public void OpenedProgram_IsEditedAndSaved_FromTheProgramMenu()
        {
            OCText text = Operator.Open("O9101", "G0 X0\r\nG1 X10\r\nM30\r\n");
            Assert.AreEqual("Program_Mill", MainWindow.Bar.ActiveFenu);
            // The editor shows the program without its last line break.
            Assert.AreEqual("G0 X0\r\nG1 X10\r\nM30", text.Text);
            // Down then End puts the caret at the end of the second line, where the feed is
            // appended.
            MainWindow.Key(text, Keys.Down);
            MainWindow.Key(text, Keys.End);
            MainWindow.Type(text, " F100");
            MainWindow.Press("Save");
            CollectionAssert.AreEqual(new[] { "G0 X0", "G1 X10 F100", "M30" }, File.ReadAllLines(NC + "O9101"));
        }

        [Test]
        public void ServoPowerOff_SavesTheOpenProgram_AndShowsThePowerOffNotice()
        {
            OCText text = Operator.Open("O9109", "G0 X0\r\nM30\r\n");
            MainWindow.Key(text, Keys.End);
            MainWindow.Type(text, " Y5");
            string szNotice = null, szSaved = null;
            System.Drawing.Rectangle place = System.Drawing.Rectangle.Empty;
            // Handles the next form that opens. It records the form's text, or its type name when
            // it is not a frmReboot, and records where the form is placed. It also reads the file
            // at that moment, which shows whether the program was saved before the notice
            // appeared.
            MainWindow.Operator.Enqueue(delegate(Form f)
            {
                szNotice = f is frmReboot ? MainWindow.Find<Label>(f).Text : f.GetType().Name;
                place = f.Bounds;
                szSaved = File.ReadAllText(NC + "O9109");
                f.Close();
            });
            Cnc.Simulate.SvoPowerOff();
            Assert.IsTrue(MainWindow.PumpUntil(() => szNotice != null, 3000), "no power-off notice");
            Assert.AreEqual(ResMap.Lookup("MMI::Common::PowerOffShutDown"), szNotice);
            // " Y5" was typed at the end of the first line before power-off and was never saved by
            // a key.
            StringAssert.StartsWith("G0 X0 Y5", szSaved);
            // both cover the screen from its corner, where they are placed
            Assert.AreEqual(System.Windows.Forms.Screen.PrimaryScreen.Bounds, place);
            Assert.AreEqual(System.Drawing.Point.Empty, MainWindow.Form.Location);
        }

        [Test]
        public void FindAndReplace_ReplacesEveryMatch_AndAMissingTextIsReported()
        {
            OCText text = Operator.Open("O9102", "G0 X0\r\nG1 X10\r\nG1 X20 X10\r\nM30\r\n");
            MainWindow.Press("Find");
            TextBox find = MainWindow.Find<TextBox>(MainWindow.Active);
            MainWindow.Type(find, "X10");
            MainWindow.Press("FindNext");
            // LineNo counts from 0, so the first match is on "G1 X10" and the next is on the third
            // line.
            Assert.AreEqual(1, text.LineNo);
            Assert.AreEqual("X10", text.SelectionText);
            MainWindow.Press("FindNext");
            Assert.AreEqual(2, text.LineNo);

            // past the last match: the editor offers to search from the top, the operator declines and is back at the program menu
            MainWindow.Answers.Enqueue("No");
            // No match follows the third line, so the editor asks whether to search again from the
            // top, and the queued No answers it.
            MainWindow.Press("FindNext");
            Assert.AreEqual("MMI::Program::Research", MainWindow.Messages[0]);
            Assert.AreEqual("Program_Mill", MainWindow.Bar.ActiveFenu);

            MainWindow.Press("Find", "Replace");
            // The replace box is taken as the control that follows the find box in their parent.
            TextBox replace = (TextBox)find.Parent.Controls[find.Parent.Controls.IndexOf(find) + 1];
            MainWindow.Type(replace, "X15");
            MainWindow.Press("ReplaceAll", "Exit");
            Assert.AreEqual("Program_Mill", MainWindow.Bar.ActiveFenu);
            MainWindow.Press("Save");
            // Every X10 became X15, including the one at the end of the third line.
            CollectionAssert.AreEqual(new[] { "G0 X0", "G1 X15", "G1 X20 X15", "M30" }, File.ReadAllLines(NC + "O9102"));
        }

        [Test]
        public void GotoLine_AndBlockCopyPaste()
        {
            OCText text = Operator.Open("O9103", "N1 G0 X0\r\nN2 G1 X10\r\nN3 G1 Y10\r\nN4 M30\r\n");

            // a line number that is not a number is refused and asked again
            MainWindow.Answers.Enqueue("three");
            MainWindow.Answers.Enqueue("3");
            MainWindow.Press("GotoLine");
            Assert.AreEqual("MMI::Program::LineIncorrect", MainWindow.Messages[0]);
            Assert.AreEqual(2, text.LineNo);

            // lines 1-2 copied before line 4; the block keys are enabled as the block goes on
            Operator.EscTo("Program_Mill");
            MainWindow.Press("MenuEdit", "Block");
            Assert.IsFalse(MainWindow.Bar.Button["BlockEdit.BlockCopy"].Enabled);
            MainWindow.Key(text, Keys.Up);
            MainWindow.Key(text, Keys.Up);
            Assert.AreEqual(0, text.LineNo);
            MainWindow.Press("BlockStart");
            MainWindow.Key(text, Keys.Down);
            MainWindow.Key(text, Keys.Down);
            MainWindow.Press("BlockEnd", "BlockCopy");
            Assert.AreEqual("N1 G0 X0\r\nN2 G1 X10\r\n", text.SelectionText);
            // The caret moves to N4 M30, and the pasted lines go before it.
            MainWindow.Key(text, Keys.Down);
            MainWindow.Press("BlockPaste");

            // leaving the edit menu saves the program
            Operator.EscTo("ProgramEdit");
            MainWindow.Press("Exit");
            CollectionAssert.AreEqual(new[] { "N1 G0 X0", "N2 G1 X10", "N3 G1 Y10", "N1 G0 X0", "N2 G1 X10", "N4 M30" }, File.ReadAllLines(NC + "O9103"));
        }

        /// <summary>A value keyed into a page's input field: Enter opens it, the text, Enter stores it.</summary>
        private static void KeyIn(OCBrowser page, string szValue)
        {
            MainWindow.Key(page, Keys.Enter);
            MainWindow.Type(page, szValue);
            MainWindow.Key(page, Keys.Enter);
        }

        [Test]
        public void CannedCycles_FromTheMenu_InsertTheirBlocks()
        {
            Operator.Open("O9104", "G0 X0 Y0\r\nM30\r\n");
            Scr_TxtEditor editor = (Scr_TxtEditor)MainWindow.Active;

            // an unknown code cannot be edited as a cycle
            MainWindow.Messages.Clear();
            MainWindow.Press("EditCycle");
            CollectionAssert.AreEqual(new[] { "MMI::CannedCycle::GCodeNotDefine" }, MainWindow.Messages);

            // G81 from the drilling menu, its arguments keyed into its page
            MainWindow.Press("InsertCycle");
            Assert.AreEqual("FenuSpace", MainWindow.Bar.ActiveFenu);
            OBListView menu = MainWindow.Find<OBListView>(editor.ActivePanel);
            // The first Enter opens the drilling menu, and the second picks its first cycle, G81.
            MainWindow.Key(menu, Keys.Enter);
            MainWindow.Key(menu, Keys.Enter);
            Assert.AreEqual("CycleInputOk", MainWindow.Bar.ActiveFenu);
            OCBrowser page = MainWindow.Find<OCBrowser>(editor.ActivePanel);
            Assert.AreEqual("G81", page.PageName);
            // The five values fill X, Y, Z, R and F in turn, with Down moving to the next field.
            foreach (string szValue in new[] { "10", "20", "-5", "2", "100" })
            {
                KeyIn(page, szValue);
                MainWindow.Key(page, Keys.Down);
            }
            MainWindow.Press("OK");
            Assert.AreEqual("Program_Mill", MainWindow.Bar.ActiveFenu);

            // the cycle on the line opened again for editing, and left
            MainWindow.Press("EditCycle");
            Assert.AreEqual("CycleEditInputOk", MainWindow.Bar.ActiveFenu);
            Assert.AreEqual("G81", MainWindow.Find<OCBrowser>(editor.ActivePanel).PageName);
            MainWindow.Press("Exit");
            Assert.IsNull(editor.ActivePanel);
            // After Exit no panel is open, and the key bar is not on its first page of keys.
            Assert.AreNotEqual(0, MainWindow.Bar.Button[MainWindow.Bar.ActiveFenu + ".EditCycle"].Position, "back at the program menu's page");

            // G80 inserted as it is
            MainWindow.Press("InsertCycle");
            menu = MainWindow.Find<OBListView>(editor.ActivePanel);
            // Into the drilling menu, then its second entry, G80.
            MainWindow.Key(menu, Keys.Enter);
            MainWindow.Key(menu, Keys.Down);
            MainWindow.Key(menu, Keys.Enter);

            MainWindow.Press("Save");
            // The blocks written by the cycle page have two spaces after the G code and end with a
            // semicolon, unlike the lines typed by hand.
            CollectionAssert.AreEqual(new[] { "G0 X0 Y0", "G81  X10 Y20 Z-5 R2 F100;", "G80;", "M30" }, File.ReadAllLines(NC + "O9104"));
        }

        [Test]
        public void CannedCycle_OnALineEndingInAnAddress_OpensWithTheLinesValues()
        {
            Operator.Open("O9106", "G81 X10 Y20 Z-5 R2 F\r\nM30\r\n");
            MainWindow.Press("EditCycle");
            OCBrowser page = MainWindow.Find<OCBrowser>(((Scr_TxtEditor)MainWindow.Active).ActivePanel);
            Assert.AreEqual("G81", page.PageName);
            // X is read from the line, and the F with no number gives an empty field.
            Assert.AreEqual("10", page.ComponentProperty["Inp_Abs_X.Value"]);
            Assert.AreEqual("", page.ComponentProperty["Inp_F.Value"]);
            MainWindow.Press("Exit");
        }

        [Test]
        public void CannedCycle_AFieldCleared_LeavesItsAddressOutOfTheBlock()
        {
            Operator.Open("O9107", "G81 X10 Y20 Z-5 R2 F100;\r\nM30\r\n");
            MainWindow.Press("EditCycle");
            OCBrowser page = MainWindow.Find<OCBrowser>(((Scr_TxtEditor)MainWindow.Active).ActivePanel);
            page.SetFocusTo("Inp_F");
            // An empty value clears the field, and the block is written without its F.
            KeyIn(page, "");
            MainWindow.Press("OK");
            MainWindow.Press("Save");
            CollectionAssert.AreEqual(new[] { "G81  X10 Y20 Z-5 R2;", "M30" }, File.ReadAllLines(NC + "O9107"));
        }

        [Test]
        public void CycleMenu_BackFromASubmenu_ReturnsToTheTopLevel_AfterBackAtTheTop()
        {
            Operator.Open("O9108", "G0 X0 Y0\r\nM30\r\n");
            Scr_TxtEditor editor = (Scr_TxtEditor)MainWindow.Active;
            MainWindow.Press("InsertCycle");
            OBListView menu = MainWindow.Find<OBListView>(editor.ActivePanel);
            // back at the top level, then into the drilling menu and back up to the top
            MainWindow.Key(menu, Keys.Back);
            MainWindow.Key(menu, Keys.Enter);
            MainWindow.Key(menu, Keys.Back);
            // the drilling menu again, not its first cycle
            MainWindow.Key(menu, Keys.Enter);
            Assert.AreEqual("FenuSpace", MainWindow.Bar.ActiveFenu);
            MainWindow.Key(menu, Keys.Down);
            MainWindow.Key(menu, Keys.Enter);
            MainWindow.Press("Save");
            CollectionAssert.AreEqual(new[] { "G0 X0 Y0", "G80;", "M30" }, File.ReadAllLines(NC + "O9108"));
        }

        [Test]
        public void Teach_PutsTheMachinePositionIntoTheProgram()
        {
            // a machine with X and Y only (the parameters that the MMI read at its start); what was set is put back
            int[] nCorrespond = { Machine.Param.AxisCorrespond[0], Machine.Param.AxisCorrespond[1], Machine.Param.AxisCorrespond[2] };
            int[] nName = { Machine.Param.AxisName[0], Machine.Param.AxisName[1], Machine.Param.AxisName[2] };
            int[] nState = { Cnc.State[181], Cnc.State[182], Cnc.State[261], Cnc.State[262] };
            Machine.Param.AxisCorrespond[2] = 0;
            Machine.Param.AxisName[2] = 0;
            Machine.Param.AxisCorrespond[0] = 1;
            Machine.Param.AxisCorrespond[1] = 2;
            Machine.Param.AxisName[0] = 100;
            Machine.Param.AxisName[1] = 200;
            // Positions are set as whole numbers: 12345 is taught as X12.345 and 20000 as Y20.000.
            Cnc.State[261] = 3;
            Cnc.State[262] = 3;
            Cnc.State[181] = 12345;
            Cnc.State[182] = 20000;
            try
            {
                OCText text = Operator.Open("O9105", "G0 X0 Y0\r\n");
                MainWindow.Press("MenuTeach");
                // The arc key is off until an arc teach is under way.
                Assert.IsFalse(MainWindow.Bar.Button["TeachArcCancel"].Enabled);
                MainWindow.Key(text, Keys.End);
                // End puts the taught block after the last line. LineTeach writes G01 with both
                // axes and a trailing space.
                MainWindow.Press("LineTeach");

                // nothing moved: nothing is taught
                MainWindow.Press("PointTeach");
                Operator.EscTo("ProgramTeach");

                // X moved; the pendant's rapid key (R604 bit 0)
                Cnc.State[181] = 15000;
                // Register 604 is held at 1 for 300 of pumping and then cleared, so the taught
                // block is a G00. It holds only X, the axis that moved since the last block.
                Cnc.PLC.RRegister[604] = 1;
                MainWindow.Pump(300);
                Cnc.PLC.RRegister[604] = 0;
                MainWindow.Press("Exit");
                Assert.AreEqual("ProgramNext_Mill", MainWindow.Bar.ActiveFenu);
                MainWindow.Key(Keys.Escape);
                MainWindow.Press("Save");
                CollectionAssert.AreEqual(new[] { "G0 X0 Y0", "G01 X12.345 Y20.000 ", "G00 X15.000 " },
                    File.ReadAllLines(NC + "O9105"));
            }
            finally
            {
                for (int i = 0; i < 3; i++)
                {
                    Machine.Param.AxisCorrespond[i] = nCorrespond[i];
                    Machine.Param.AxisName[i] = nName[i];
                }
                Cnc.State[181] = nState[0];
                Cnc.State[182] = nState[1];
                Cnc.State[261] = nState[2];
                Cnc.State[262] = nState[3];
            }
        }
    }
}
