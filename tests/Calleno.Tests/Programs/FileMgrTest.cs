using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using NUnit.Framework;

namespace Calleno.Tests.Programs
{
    /// <summary>The NC program manager (Scr_FileMgr) and the main-program popup (Scr_FileSel).</summary>
    [TestFixture]
    public class FileMgrTest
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
            Cnc.AssignMainProgram(1, "", 0, 1);
        }

        [Test]
        public void ProgramManager_NewCopyRenameDelete_AndTheMainProgramChosen()
        {
            File.WriteAllText(NC + "O9001", "G0 X1\r\n");
            Shell.Do("ShowProgramFileMang");
            ListView list = Shell.Find<ListView>(Shell.Screen<Scr_FileMgr>());

            // a new program opens in the editor
            Shell.Answers.Enqueue("O9002");
            Shell.Do("DoNewFile");
            Assert.IsTrue(File.Exists(NC + "O9002"));
            Assert.AreEqual("O9002", Cnc.EditProgramName);
            Assert.IsInstanceOf<Scr_TxtEditor>(ScreenManager.ActiveScreen);
            Shell.Do("ShowProgramFileMang");

            Shell.Messages.Clear();
            Shell.Answers.Enqueue("O9|03");
            Shell.Do("DoNewFile");
            Assert.AreEqual("O9|03: MMI::InvalidNameInput", Shell.Messages[0]);

            Shell.Select(list, "O9001");
            Shell.Answers.Enqueue("O9004");
            Shell.Do("DoCopyFile");
            Assert.AreEqual("G0 X1\r\n", File.ReadAllText(NC + "O9004"));

            Shell.Select(list, "O9004");
            Shell.Answers.Enqueue("O9005");
            Shell.Do("DoRenameFile");
            Assert.IsFalse(File.Exists(NC + "O9004"));
            Assert.AreEqual("G0 X1\r\n", File.ReadAllText(NC + "O9005"));

            Shell.Select(list, "O9005");
            Shell.Answers.Enqueue("Yes");
            Shell.Do("DoDelFile");
            Assert.IsFalse(File.Exists(NC + "O9005"));

            // the program open in the editor is not deleted
            Shell.Messages.Clear();
            Shell.Select(list, "O9002");
            Shell.Do("DoDelFile");
            Assert.AreEqual("O9002MMI::Program::DelFileInhibit", Shell.Messages[0]);
            Assert.IsTrue(File.Exists(NC + "O9002"));

            // the main program, from the popup list
            Shell.Do("DoSelectMainProg");
            ListView programs = Shell.Find<ListView>(Shell.Screen<Scr_FileSel>());
            Shell.Select(programs, "O9001");
            Shell.Key(programs, Keys.Enter);
            Assert.AreEqual("O9001", Cnc.State.CurrentExeProgram(1));
            Shell.Do("ExitSelectMainProg");
            Assert.IsInstanceOf<Scr_FileMgr>(ScreenManager.ActiveScreen);
        }
    }
}
