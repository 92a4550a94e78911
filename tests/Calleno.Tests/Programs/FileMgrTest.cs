/*
 * Drives the NC program manager and the main-program popup through the main window's soft keys,
 * then checks the NC folder, the active menu page, the editor state and the messages shown. Each
 * test writes its programs straight into Operator.NC before it lists or selects them. Any prompt a
 * key raises takes its reply from MainWindow.Answers, which is filled before the press. The tests
 * then assert on files, on Cnc state and on MainWindow.Bar.ActiveFenu.
 */
using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using NUnit.Framework;

namespace Calleno.Tests.Programs
{
    /// <summary>The NC program manager (Scr_FileMgr), its delete menu, and the main-program popup (Scr_FileSel).</summary>
    [TestFixture]
    public class FileMgrTest : ProgramJob
    {
        /// <summary>
        /// The NC folder path. Every program name is appended to it, so "O9001" becomes the file NC
        /// + "O9001".
        /// </summary>
        private const string NC = Operator.NC;


        [Test]
        public void ProgramManager_NewCopyRenameDelete()
        {
            // Written before Operator.Files() is called, so the list that method returns already
            // has this row.
            File.WriteAllText(NC + "O9001", "G0 X1\r\n");
            ListView list = Operator.Files();

            // a new program opens in the editor, under the program menu
            MainWindow.Answers.Enqueue("O9002");
            MainWindow.Press("New");
            Assert.IsTrue(File.Exists(NC + "O9002"));
            Assert.AreEqual("O9002", Cnc.EditProgramName);
            Assert.IsInstanceOf<Scr_TxtEditor>(MainWindow.Active);
            Assert.AreEqual("Program_Mill", MainWindow.Bar.ActiveFenu);
            // Leaves the editor for the manager again, so that New, Copy and the other list keys
            // below are on the bar.
            MainWindow.Press("ProgramFileManager");

            MainWindow.Answers.Enqueue("O9|03");
            MainWindow.Press("New");
            // A name holding '|' is refused. The message is the typed name, a colon and a space,
            // then the resource key.
            Assert.AreEqual("O9|03: MMI::InvalidNameInput", MainWindow.Messages[0]);

            Operator.Select(list, "O9001");
            MainWindow.Answers.Enqueue("O9004");
            // Copy works on the row under the cursor and takes the new name from the queue. The
            // copy must match the source byte for byte.
            MainWindow.Press("Copy");
            Assert.AreEqual("G0 X1\r\n", File.ReadAllText(NC + "O9004"));

            Operator.Select(list, "O9004");
            MainWindow.Answers.Enqueue("O9005");
            // Rename moves the file: the old name is gone and the content is kept.
            MainWindow.Press("Rename");
            Assert.IsFalse(File.Exists(NC + "O9004"));
            Assert.AreEqual("G0 X1\r\n", File.ReadAllText(NC + "O9005"));

            Operator.Select(list, "O9005");
            // "Yes" answers the delete confirmation.
            MainWindow.Answers.Enqueue("Yes");
            MainWindow.Press("Delete");
            Assert.IsFalse(File.Exists(NC + "O9005"));

            // the program open in the editor is not deleted
            MainWindow.Messages.Clear();
            Operator.Select(list, "O9002");
            // O9002 is still open in the editor from the New above, so the delete is refused. Here
            // the message is the name joined directly to the key, with no separator.
            MainWindow.Press("Delete");
            Assert.AreEqual("O9002MMI::Program::DelFileInhibit", MainWindow.Messages[0]);
            Assert.IsTrue(File.Exists(NC + "O9002"));
        }

        [Test]
        public void ProgramManager_DeletingTheLastProgram_TakesItsRowAway()
        {
            File.WriteAllText(NC + "O9998", "G0 X1\r\n");
            File.WriteAllText(NC + "O9999", "G0 X2\r\n");
            ListView list = Operator.Files();
            Operator.Select(list, "O9999");
            MainWindow.Answers.Enqueue("Yes");
            MainWindow.Press("Delete");
            Assert.IsFalse(File.Exists(NC + "O9999"));
            // Every row is checked after the delete, so a stale row left in the view would fail
            // the test even though the file is gone.
            foreach (ListViewItem item in list.Items)
                Assert.AreNotEqual("O9999", item.Text);
        }

        [Test]
        public void DeleteMenu_DeletesTheCheckedPrograms()
        {
            File.WriteAllText(NC + "O9011", "");
            File.WriteAllText(NC + "O9012", "");
            File.WriteAllText(NC + "O9013", "");
            ListView list = Operator.Files();
            // DelMenu switches the bar to ProgramFileDelete. There Select toggles a check on the
            // cursor row instead of acting on it at once.
            MainWindow.Press("DelMenu");
            Assert.AreEqual("ProgramFileDelete", MainWindow.Bar.ActiveFenu);
            Operator.Select(list, "O9011");
            MainWindow.Press("Select");
            Operator.Select(list, "O9013");
            MainWindow.Press("Select");
            MainWindow.Answers.Enqueue("Yes");
            // Only the checked rows go. O9012 was never selected, so it survives.
            MainWindow.Press("DelChecked");
            Assert.IsFalse(File.Exists(NC + "O9011"));
            Assert.IsTrue(File.Exists(NC + "O9012"));
            Assert.IsFalse(File.Exists(NC + "O9013"));
            // EscTo brings the bar back to ProgramFileDelete, so that Exit is reachable. Leaving
            // the menu must clear the list's multi-select mode.
            Operator.EscTo("ProgramFileDelete");
            MainWindow.Press("Exit");
            Assert.IsFalse(MainWindow.Find<Calleno.MMICommon.OBControl.OBFileList>(MainWindow.Active).MultiSelected);
        }

        [Test]
        public void MainProgram_IsChosenFromTheRunMenusPopup_AndFromTheProgramManager()
        {
            File.WriteAllText(NC + "O9021", "G0 X1\r\n");
            File.WriteAllText(NC + "O9022", "G0 X2\r\n");
            // Press with several names presses them in order: first Run, then SelectMainProg on
            // the page Run opens.
            MainWindow.Press("Run", "SelectMainProg");
            Assert.AreEqual("SelectMainProg", MainWindow.Bar.ActiveFenu);
            ListView programs = MainWindow.Find<ListView>(MainWindow.Active);
            Operator.Select(programs, "O9021");
            // Enter on a popup row makes that file channel 1's main program and moves the bar to
            // Run_Mill.
            MainWindow.Key(programs, Keys.Enter);
            Assert.AreEqual("O9021", Cnc.State.CurrentExeProgram(1));
            Assert.AreEqual("Run_Mill", MainWindow.Bar.ActiveFenu);
            // Opening the popup again and leaving with Exit must keep Run_Mill and close the popup
            // screen.
            MainWindow.Press("SelectMainProg", "Exit");
            Assert.AreEqual("Run_Mill", MainWindow.Bar.ActiveFenu);
            Assert.IsNotInstanceOf<Scr_FileSel>(MainWindow.Active);
            MainWindow.Home();

            Operator.Select(Operator.Files(), "O9022");
            // The second route: FileToRun in the manager acts on the selected row, just as Enter
            // does in the popup.
            MainWindow.Press("FileToRun");
            Assert.AreEqual("O9022", Cnc.State.CurrentExeProgram(1));
            Assert.AreEqual("Run_Mill", MainWindow.Bar.ActiveFenu);
        }
    }
}
