/*
 * Moves macro files between the USB disk and the controller's macro folder through Scr_MacroMgr,
 * and deletes checked macros from that folder. Source files are written to disk directly. Rows are
 * marked with SelectFile or Select, prompts are answered through MainWindow.Answers, and the
 * result is read back from the file system.
 */
using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.OBControl;
using NUnit.Framework;

namespace Calleno.Tests.Programs
{
    /// <summary>Macro import and export between the USB disk and the controller's macro folder (Scr_MacroMgr), and the macros' delete menu.</summary>
    [TestFixture]
    public class MacroTest : ProgramJob
    {
        /// <summary>
        /// The controller's macro folder. Imports land here, and exports and deletes read from it.
        /// </summary>
        private const string MACRO = "/DiskC/OpenCNC/Macro/";


        /// <summary>
        /// Finds the list inside the OBFileList of whatever screen is active at call time, so the
        /// same helper serves both the Import and the Export page.
        /// </summary>
        private static ListView Files()
        {
            return MainWindow.Find<ListView>(MainWindow.Find<OBFileList>(MainWindow.Active));
        }

        [Test]
        public void Macros_AreImportedFromTheUsbDisk_AndExportedBack()
        {
            File.WriteAllText("/USBDisk/O9401", "#1=1\r\n");
            File.WriteAllText("/USBDisk/O9402", "#2=2\r\n");
            MainWindow.Press("SystemManager", "MacroManager", "Import");
            Assert.IsInstanceOf<Scr_MacroMgr>(MainWindow.Active);

            // nothing chosen yet
            MainWindow.Press("Import");
            // With no row marked, Import only reports an empty selection; no answer is needed.
            Assert.AreEqual("MMI::SysFile::Import::EmptyItem", MainWindow.Messages[0]);

            Operator.Select(Files(), "O9401");
            // SelectFile marks the cursor row. Two marks make the single Import below copy both
            // files.
            MainWindow.Press("SelectFile");
            Operator.Select(Files(), "O9402");
            MainWindow.Press("SelectFile");
            // "OK" answers the import confirmation.
            MainWindow.Answers.Enqueue("OK");
            MainWindow.Press("Import");
            Assert.AreEqual("#1=1\r\n", File.ReadAllText(MACRO + "O9401"));
            Assert.AreEqual("#2=2\r\n", File.ReadAllText(MACRO + "O9402"));
            Operator.EscTo("MacroImport");
            MainWindow.Press("Back");
            // Back from the import page returns the bar to the macro manager page.
            Assert.AreEqual("MacroManager", MainWindow.Bar.ActiveFenu);

            // a macro changed on the controller goes back to the disk, over the old one
            File.WriteAllText(MACRO + "O9401", "#1=10\r\n");
            // The first Export opens the export page; the second, after marking, runs the copy.
            MainWindow.Press("Export");
            Operator.Select(Files(), "O9401");
            MainWindow.Press("SelectFile");
            // Two answers are consumed in order: "OK" confirms the export and "Yes" allows writing
            // over the O9401 already on the USB disk.
            MainWindow.Answers.Enqueue("OK");
            MainWindow.Answers.Enqueue("Yes");
            MainWindow.Press("Export");
            Assert.AreEqual("#1=10\r\n", File.ReadAllText("/USBDisk/O9401"));
        }

        [Test]
        public void MacroDelete_ListsTheMacroFolder_AndDeletesTheCheckedOnes()
        {
            // The folder is created here because this test may run before any import has made it.
            Directory.CreateDirectory(MACRO);
            File.WriteAllText(MACRO + "O9411", "");
            File.WriteAllText(MACRO + "O9412", "");
            MainWindow.Press("SystemManager", "MacroManager", "DelMacroMenu");
            Assert.AreEqual("ProgramFileDelete", MainWindow.Bar.ActiveFenu);
            ListView list = MainWindow.Find<ListView>(MainWindow.Active);
            Operator.Select(list, "O9412");
            MainWindow.Press("Select");
            MainWindow.Answers.Enqueue("Yes");
            // Only the checked macro is removed from the macro folder; the unchecked one stays.
            MainWindow.Press("DelChecked");
            Assert.IsTrue(File.Exists(MACRO + "O9411"));
            Assert.IsFalse(File.Exists(MACRO + "O9412"));
        }
    }
}
