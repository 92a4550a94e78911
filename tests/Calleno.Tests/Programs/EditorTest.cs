using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using Calleno.MMICommon.OBControl;
using NUnit.Framework;

namespace Calleno.Tests.Programs
{
    /// <summary>The program editor (Scr_TxtEditor) and its find/replace box, cycle menus and teach mode.</summary>
    [TestFixture]
    public class EditorTest
    {
        private const string NC = "/DiskC/OpenCNC/NcFiles/";

        [OneTimeSetUp]
        public void Build()
        {
            Shell.Build();
        }

        [TearDown]
        public void CloseThePrograms()
        {
            Cnc.EditProgramName = "";
        }

        /// <summary>Opens a program in the editor from the program manager; the first pane, which has the keys.</summary>
        private static OCText Open(string szName, string szText)
        {
            File.WriteAllText(NC + szName, szText);
            Shell.Do("ShowProgramFileMang");
            Cnc.EditProgramName = szName;
            Shell.Do("ShowMenuProgram");
            Assert.IsInstanceOf<Scr_TxtEditor>(ScreenManager.ActiveScreen);
            return CustomApi.OCT_TxtEditor_First;
        }

        [Test]
        public void Edit_AndSave_WritesTheProgram()
        {
            OCText text = Open("O9101", "G0 X0\r\nG1 X10\r\nM30\r\n");
            Assert.AreEqual("G0 X0\r\nG1 X10\r\nM30", text.Text);
            Shell.Key(text, Keys.Down);
            Shell.Key(text, Keys.End);
            Shell.Type(text, " F100");
            Shell.Do("DoSaveFile");
            CollectionAssert.AreEqual(new[] { "G0 X0", "G1 X10 F100", "M30" }, File.ReadAllLines(NC + "O9101"));
        }

        [Test]
        public void FindAndReplace_ReplacesEveryMatch_AndAMissingTextIsReported()
        {
            OCText text = Open("O9102", "G0 X0\r\nG1 X10\r\nG1 X20 X10\r\nM30\r\n");
            Shell.Do("ShowMenuFind");
            TextBox find = Shell.Find<TextBox>(Shell.Screen<Scr_TxtEditor>());
            Shell.Type(find, "X10");
            Shell.Do("DoFindNext");
            Assert.AreEqual(1, text.LineNo);
            Assert.AreEqual("X10", text.SelectionText);
            Shell.Do("DoFindNext");
            Assert.AreEqual(2, text.LineNo);

            // past the last match: the editor offers to search from the top, the operator declines
            Shell.Messages.Clear();
            Shell.Answers.Enqueue("No");
            Shell.Do("DoFindNext");
            Assert.AreEqual("MMI::Program::Research", Shell.Messages[0]);
            Shell.Do("DoCancelFind");

            Shell.Do("ShowMenuReplace");
            TextBox replace = (TextBox)find.Parent.Controls[find.Parent.Controls.IndexOf(find) + 1];
            Shell.Type(replace, "X15");
            Shell.Do("DoReplaceAll");
            Shell.Do("DoCancelReplace");
            Shell.Do("DoSaveFile");
            CollectionAssert.AreEqual(new[] { "G0 X0", "G1 X15", "G1 X20 X15", "M30" }, File.ReadAllLines(NC + "O9102"));
        }

        [Test]
        public void GotoLine_AndBlockCopyPaste()
        {
            OCText text = Open("O9103", "N1 G0 X0\r\nN2 G1 X10\r\nN3 G1 Y10\r\nN4 M30\r\n");

            // a line number that is not a number is refused and asked again
            Shell.Messages.Clear();
            Shell.Answers.Enqueue("three");
            Shell.Answers.Enqueue("3");
            Shell.Do("DoGotoLine");
            Assert.AreEqual("MMI::Program::LineIncorrect", Shell.Messages[0]);
            Assert.AreEqual(2, text.LineNo);

            // lines 1-2 copied before line 4
            Shell.Key(text, Keys.Up);
            Shell.Key(text, Keys.Up);
            Shell.Do("DoBlockStart");
            Shell.Key(text, Keys.Down);
            Shell.Key(text, Keys.Down);
            Shell.Do("DoBlockEnd");
            Shell.Do("DoBlockCopy");
            Shell.Key(text, Keys.Down);
            Shell.Key(text, Keys.Down);
            Shell.Key(text, Keys.Down);
            Shell.Do("DoBlockPaste");
            Shell.Do("DoSaveFile");
            CollectionAssert.AreEqual(new[] { "N1 G0 X0", "N2 G1 X10", "N3 G1 Y10", "N1 G0 X0", "N2 G1 X10", "N4 M30" }, File.ReadAllLines(NC + "O9103"));
        }

        /// <summary>A value keyed into a page's input field: Enter opens it, the text, Enter stores it.</summary>
        private static void KeyIn(OCBrowser page, string szValue)
        {
            Shell.Key(page, Keys.Enter);
            Shell.Type(page, szValue);
            Shell.Key(page, Keys.Enter);
        }

        [Test]
        public void CannedCycles_FromTheMenu_InsertTheirBlocks()
        {
            OCText text = Open("O9104", "G0 X0 Y0\r\nM30\r\n");
            Scr_TxtEditor editor = Shell.Screen<Scr_TxtEditor>();

            // an unknown code cannot be edited as a cycle
            Shell.Messages.Clear();
            Shell.Do("DoEditCycle");
            Assert.AreEqual("MMI::CannedCycle::GCodeNotDefine", Shell.Messages[0]);

            // G81 from the drilling menu, its arguments keyed into its page
            Shell.Do("DoInsertCycle");
            OBListView menu = Shell.Find<OBListView>(editor.ActivePanel);
            Shell.Key(menu, Keys.Enter);
            Shell.Key(menu, Keys.Enter);
            Assert.IsInstanceOf<Scr_CycleInput>(editor.ActivePanel);
            OCBrowser page = Shell.Find<OCBrowser>(editor.ActivePanel);
            Assert.AreEqual("G81", page.PageName);
            foreach (string szValue in new[] { "10", "20", "-5", "2", "100" })
            {
                KeyIn(page, szValue);
                Shell.Key(page, Keys.Down);
            }
            Shell.Do("ScrCanCycleDoInputOk");

            // G80 inserted as it is
            Shell.Do("DoInsertCycle");
            menu = Shell.Find<OBListView>(editor.ActivePanel);
            Shell.Key(menu, Keys.Enter);
            Shell.Key(menu, Keys.Down);
            Shell.Key(menu, Keys.Enter);

            Shell.Do("DoSaveFile");
            CollectionAssert.AreEqual(new[] { "G0 X0 Y0", "G81  X10 Y20 Z-5 R2 F100;", "G80;", "M30" }, File.ReadAllLines(NC + "O9104"));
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
            Cnc.State[261] = 3;
            Cnc.State[262] = 3;
            Cnc.State[181] = 12345;
            Cnc.State[182] = 20000;
            try
            {
                OCText text = Open("O9105", "G0 X0 Y0\r\n");
                Shell.Do("ShowMenuTeach");
                Shell.Key(text, Keys.End);
                Shell.Do("DoLineCutTeach");

                // nothing moved: nothing is taught
                Shell.Do("DoPointTeach");

                // X moved; the pendant's rapid key (R604 bit 0)
                Cnc.State[181] = 15000;
                Cnc.PLC.RRegister[604] = 1;
                Shell.Pump(300);
                Cnc.PLC.RRegister[604] = 0;
                Shell.Do("ExitProgramTeach");
                Shell.Do("DoSaveFile");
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
