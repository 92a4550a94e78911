using Calleno.MMICommon;
using Calleno.MMICommon.OBControl;
using Calleno.OpenCNC;
using Calleno.Tests.Tools;
using NUnit.Framework;

namespace Calleno.Tests.Lathe
{
    /// <summary>CncMon on a controller its maker programmed as a lathe: closed when the namespace ends.</summary>
    [SetUpFixture]
    public class LatheMainWindow
    {
        [OneTimeSetUp]
        public void ProgramLathe()
        {
            // NUnit runs this before every fixture in Calleno.Tests.Lathe, so LatheTest always
            // sees a lathe.
            Cnc.Simulate.ProgramMachine("Lathe", "");
        }

        [OneTimeTearDown]
        public void Close()
        {
            MainWindow.Close();
        }
    }

    [TestFixture]
    public class LatheTest
    {
        [Test]
        public void ToolOffsets_WearLengthAndNoseArePerToolAndAxis()
        {
            At.Start();
            Cnc.Param[3245] = 500;
            Cnc.Simulate.ParamChanged();
            Cnc.State[181] = 50000;
            Cnc.State[261] = 3;
            // the offset key: the lathe's tool table, wear first, on its tool menu
            MainWindow.Press("Offset");
            Assert.IsInstanceOf<Scr_ToolLathe>(MainWindow.Active);
            At.Menu("MenuToolSet_Lathe");
            OB_Extension page = At.Page<OB_Extension>();
            At.Enter(page, "TableLathe.Inp_Field3[2]", "0.1");
            // the offset key on the table: its length, on the offset menu
            MainWindow.Home();
            MainWindow.Press("Offset");
            At.Menu("Offset_Lathe");
            At.Enter(page, "TableLathe.Inp_Field3[1]", "12.5");
            At.Enter(page, "TableLathe.Inp_Field1[1]", "-3.25");
            // An entry with an axis letter is expected to set X, not this field's axis. With
            // State[181] at 50000, the asserted X length is 30, which matches 50 − 20, and Z stays
            // 0.
            At.Enter(page, "TableLathe.Inp_Field3[4]", "X20.");
            MainWindow.Press("ToolNose");
            At.Menu("MenuToolSet_Lathe");
            At.Enter(page, "TableLathe.Inp_Field1[3]", "0.4");
            At.Enter(page, "TableLathe.Inp_Field3[3]", "3");
            // 3 is accepted as the tool nose, but 12 is refused with ErrInvalidRange. That refusal
            // is the only message expected, and ToolNose stays 3.
            At.Enter(page, "TableLathe.Inp_Field3[3]", "12");

            // Per these asserts, Field3 entries land at index 2 of the length arrays and Field1
            // entries at index 0.
            Assert.AreEqual(0.1, Cnc.ToolTable.Lathe[2].LengthWear[2]);
            Assert.AreEqual(12.5, Cnc.ToolTable.Lathe[1].LengthGeometry[2]);
            Assert.AreEqual(-3.25, Cnc.ToolTable.Lathe[1].LengthGeometry[0]);
            Assert.AreEqual(30, Cnc.ToolTable.Lathe[4].LengthGeometry[0]);
            Assert.AreEqual(0, Cnc.ToolTable.Lathe[4].LengthGeometry[2]);
            Assert.AreEqual(0.4, Cnc.ToolTable.Lathe[3].RadiusGeometry);
            Assert.AreEqual(3, Cnc.ToolTable.Lathe[3].ToolNose);
            Assert.AreEqual(new string[] { ResMap.Lookup("OCBrowser::ErrInvalidRange") }, MainWindow.Messages.ToArray());
        }

        [Test]
        public void WorkpieceShift_SetsXFromThePositionAndAddsToZ_AfterTheConfirmation()
        {
            At.Start();
            Cnc.SystemVar[1, 1901] = 1.0;
            Cnc.SystemVar[1, 1903] = 2.0;
            Cnc.State[181] = 40500;
            Cnc.State[261] = 3;
            MainWindow.Press("Machine", "WorkShift");
            Assert.IsInstanceOf<Scr_LatheWorkpieceShift>(MainWindow.Active);
            OB_Extension page = At.Page<OB_Extension>();

            // With the position 40.5, "X=12.5" is expected to shift 1901 from 1.0 to 1.0 − 12.5 +
            // 40.5 = 29.0.
            At.Enter(page, "Input_X", "X=12.5");
            // A plain number is added to the Z shift: 2.0 + (−0.5) = 1.5.
            At.Enter(page, "Input_Z", "-0.5");
            // "Z=1O" contains the letter O, so it is refused with ErrNumberOnly.
            At.Enter(page, "Input_Z", "Z=1O");
            // "No" is queued as the answer to the confirmation that Z=9 raises, which leaves 1903
            // at 1.5.
            MainWindow.Answers.Enqueue("No");
            At.Enter(page, "Input_Z", "Z=9");

            Assert.AreEqual(1.0 - 12.5 + 40.5, (double)Cnc.SystemVar[1, 1901], 1e-9);
            Assert.AreEqual(1.5, (double)Cnc.SystemVar[1, 1903]);
            Assert.AreEqual("1.5", page.ComponentProperty["Input_Z.Value"]);
            // The refusal is the second-last message, so exactly one message follows it after Z=9.
            Assert.AreEqual(ResMap.Lookup("OCBrowser::ErrNumberOnly"), MainWindow.Messages[MainWindow.Messages.Count - 2]);
        }
    }
}
