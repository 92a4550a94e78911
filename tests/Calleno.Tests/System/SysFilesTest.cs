/*
 * Drives the system-file screens by key presses through MainWindow and checks the files that
 * result. Export copies the chosen file groups from the controller's disk to the USB disk. Import
 * packs the chosen USB files into a package and writes its path into CEInit.xml, so the installer
 * runs it at the next boot. Build empties the USB disk, seeds a ladder file and a parameter file,
 * sets Cnc.Param[3213] and refreshes Machine.Param before Op.Start. Close undoes that parameter,
 * deletes packages and restores CEInit.xml from the test resources. Each test first confirms with
 * nothing chosen to get the empty-item message, then chooses items and confirms again.
 */
using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using ICSharpCode.SharpZipLib.Zip;
using NUnit.Framework;

namespace Calleno.Tests.SystemJobs
{
    /// <summary>System files exported to (Scr_ExportItem) and imported from (Scr_SysFileMgr, Scr_FileI_E) the USB disk.</summary>
    [TestFixture]
    public class SysFilesTest
    {
        [SetUp]
        public void Build()
        {
            // Old files on the USB disk would spoil the checks: a leftover Registry.dat, for
            // example, would fail the export test's last assertion.
            foreach (string f in Directory.GetFiles("/USBDisk"))
                File.Delete(f);
            Directory.CreateDirectory("/DiskC/OpenCNC/Ladder");
            Directory.CreateDirectory("/DiskC/OpenCNC/Data");
            File.WriteAllText("/DiskC/OpenCNC/Ladder/cnc.lad", "C0N01:I005|-|C1N05:O010\n");
            File.WriteAllText("/DiskC/OpenCNC/Data/param.dat", "P1=5\n");
            // The parameter is written before Machine.Param.Refresh and Op.Start so the refreshed
            // values include it; Close undoes the write and refreshes in the same order.
            Cnc.Param[3213] = 1;
            Machine.Param.Refresh();
            Op.Start();
        }

        [TearDown]
        public void Close()
        {
            Cnc.Param[3213] = 0;
            Machine.Param.Refresh();
            foreach (string f in Directory.GetFiles("/DiskC", "package_*.zip"))
                File.Delete(f);
            // Import rewrites CEInit.xml with the package path, so the resource copy is put back
            // with overwrite set to true and each test starts from the same file.
            File.Copy(Path.Combine(TestContext.CurrentContext.TestDirectory, "../../001_Calleno/res/DiskC/CEInit.xml"), "/DiskC/CEInit.xml", true);
        }

        [Test]
        public void Export_CopiesTheChosenGroupsToTheUsbDisk_NotWithNoneChosen()
        {
            MainWindow.Press("SystemManager", "SysFile", "Export", "OK");
            Op.WaitMessages(1);
            // Messages accumulate within a test: the empty-selection warning is Messages[0], so
            // the success check later waits for two and reads Messages[1].
            StringAssert.Contains("MMI::SysFile::Export::EmptyItem", MainWindow.Messages[0]);

            OCBrowser page = Op.Page();
            foreach (string item in new string[] { "ExportGroup.Cbx_PLC", "ExportGroup.Cbx_Parameter" })
            {
                page.SetFocusTo(item);
                MainWindow.Press("Select");
            }
            // The answer is registered before OK is pressed, so the window that press opens is
            // answered with Op.Ok and the test does not wait on it.
            Op.OnNextWindow(Op.Ok);
            MainWindow.Press("OK");
            Assert.AreEqual("SysFileE_Item_Compelete", MainWindow.Bar.ActiveFenu);
            MainWindow.Press("Export");

            Op.WaitMessages(2);
            StringAssert.Contains("MMI::SysFile::Export::Success", MainWindow.Messages[1]);
            Assert.AreEqual(File.ReadAllText("/DiskC/OpenCNC/Ladder/cnc.lad"), File.ReadAllText("/USBDisk/cnc.lad"));
            Assert.AreEqual(File.ReadAllText("/DiskC/OpenCNC/Data/param.dat"), File.ReadAllText("/USBDisk/param.dat"));
            // Only the PLC and Parameter groups were selected, so a file from an unselected group
            // must not be exported.
            Assert.IsFalse(File.Exists("/USBDisk/Registry.dat"));
        }

        [Test]
        public void Import_PacksTheChosenFilesForTheInstaller_NotWithNoneChosen()
        {
            File.WriteAllText("/USBDisk/cnc.lad", "C0N01:I007|-|C1N05:O012\n");
            File.WriteAllText("/USBDisk/param.dat", "P1=9\n");
            // A file that is not a system file sits beside the two; the entry count of 3 checked
            // below leaves no room for it.
            File.WriteAllText("/USBDisk/notes.txt", "not a system file");
            MainWindow.Press("SystemManager", "SysFile", "Import", "OK");
            Op.WaitMessages(1);
            StringAssert.Contains("MMI::SysFile::Import::EmptyItem", MainWindow.Messages[0]);
            Assert.AreEqual("SysFileImport", MainWindow.Bar.ActiveFenu);

            MainWindow.Press("SelectAll", "OK");
            Assert.AreEqual("SysFileManager", MainWindow.Bar.ActiveFenu);
            MainWindow.Press("importSysFile");

            Op.WaitMessages(2);
            StringAssert.Contains("MMI::SysFile::Import::RebootSuccess", MainWindow.Messages[1]);
            string[] packages = Directory.GetFiles("/DiskC", "package_*.zip");
            Assert.AreEqual(1, packages.Length);
            // CEInit.xml holds the device path, with backslashes and the \DiskC root, not the /
            // path the test reads the file by.
            StringAssert.Contains(@"<ARGUMENT>\DiskC\" + Path.GetFileName(packages[0]) + "</ARGUMENT>", File.ReadAllText("/DiskC/CEInit.xml"));
            using (ZipFile zip = new ZipFile(packages[0]))
            {
                System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
                foreach (ZipEntry e in zip)
                    names.Add(e.Name);
                CollectionAssert.Contains(names, "OpenInstallerConfigurationFile.xml");
                // Three entries, one of them the configuration file, leave room for two files out
                // of the three put on the USB disk; the joined names become the failure text.
                Assert.AreEqual(3, names.Count, string.Join(", ", names.ToArray()));
            }
        }
    }
}
