using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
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

        /// <summary>Opens a program in the editor; the first pane, which has the keys.</summary>
        private static OCText Open(string szName, string szText)
        {
            File.WriteAllText(NC + szName, szText);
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
    }
}
