using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using ICSharpCode.SharpZipLib.Zip;
using NUnit.Framework;

namespace Calleno.Tests.CncMonSystem
{
    /// <summary>System files exported to (Scr_ExportItem) and imported from (Scr_SysFileMgr, Scr_FileI_E) the USB disk.</summary>
    [TestFixture]
    public class SysFilesTest
    {
        private Backgnd m_Backgnd;

        [SetUp]
        public void Build()
        {
            foreach (string f in Directory.GetFiles("/USBDisk"))
                File.Delete(f);
            Directory.CreateDirectory("/DiskC/OpenCNC/Ladder");
            Directory.CreateDirectory("/DiskC/OpenCNC/Data");
            File.WriteAllText("/DiskC/OpenCNC/Ladder/cnc.lad", "C0N01:I005|-|C1N05:O010\n");
            File.WriteAllText("/DiskC/OpenCNC/Data/param.dat", "P1=5\n");
            Cnc.Param[3213] = 1;
            Machine.Param.Refresh();
            m_Backgnd = new Backgnd();
        }

        [TearDown]
        public void Close()
        {
            m_Backgnd.Dispose();
            Cnc.Param[3213] = 0;
            Machine.Param.Refresh();
            foreach (string f in Directory.GetFiles("/DiskC", "package_*.zip"))
                File.Delete(f);
            File.Copy(Path.Combine(TestContext.CurrentContext.TestDirectory, "../../001_Calleno/res/DiskC/CEInit.xml"), "/DiskC/CEInit.xml", true);
        }

        [Test]
        public void Export_CopiesTheChosenGroupsToTheUsbDisk_NotWithNoneChosen()
        {
            Scr_ExportItem export = m_Backgnd.Add(new Scr_ExportItem());
            m_Backgnd.Do("DoSysFileExportSelect");
            Dialogs.Answer(DialogResult.OK);
            m_Backgnd.Do("DoSelectESysFileLoc");
            StringAssert.Contains("MMI::SysFile::Export::EmptyItem", Dialogs.Seen[0]);

            OCBrowser page = Backgnd.Find<OCBrowser>(export);
            foreach (string item in new string[] { "ExportGroup.Cbx_PLC", "ExportGroup.Cbx_Parameter" })
            {
                page.SetFocusTo(item);
                m_Backgnd.Active.On_KeyDown(this, new KeyEventArgs(Keys.Space));
            }
            Dialogs.AnswerClick("Btn_Ok");
            m_Backgnd.Do("DoSelectESysFileLoc");
            Dialogs.Answer(DialogResult.OK);
            m_Backgnd.Do("DoExportSysFile");

            StringAssert.Contains("MMI::SysFile::Export::Success", Dialogs.Seen[2]);
            Assert.AreEqual(File.ReadAllText("/DiskC/OpenCNC/Ladder/cnc.lad"), File.ReadAllText("/USBDisk/cnc.lad"));
            Assert.AreEqual(File.ReadAllText("/DiskC/OpenCNC/Data/param.dat"), File.ReadAllText("/USBDisk/param.dat"));
            Assert.IsFalse(File.Exists("/USBDisk/Registry.dat"));
        }

        [Test]
        public void Import_PacksTheChosenFilesForTheInstaller_NotWithNoneChosen()
        {
            File.WriteAllText("/USBDisk/cnc.lad", "C0N01:I007|-|C1N05:O012\n");
            File.WriteAllText("/USBDisk/param.dat", "P1=9\n");
            File.WriteAllText("/USBDisk/notes.txt", "not a system file");
            m_Backgnd.Add(new Scr_SysFileMgr());
            m_Backgnd.Do("DoSysFileImport");
            Dialogs.Answer(DialogResult.OK);
            m_Backgnd.Do("DoImportSysFile");
            StringAssert.Contains("MMI::SysFile::Import::EmptyItem", Dialogs.Seen[0]);

            m_Backgnd.Do("DoI_E_SelectAll");
            m_Backgnd.Do("DoQueryImportTips");
            Dialogs.Answer(DialogResult.OK);
            m_Backgnd.Do("DoImportSysFile");

            StringAssert.Contains("MMI::SysFile::Import::RebootSuccess", Dialogs.Seen[1]);
            string[] packages = Directory.GetFiles("/DiskC", "package_*.zip");
            Assert.AreEqual(1, packages.Length);
            StringAssert.Contains(@"<ARGUMENT>\DiskC\" + Path.GetFileName(packages[0]) + "</ARGUMENT>", File.ReadAllText("/DiskC/CEInit.xml"));
            using (ZipFile zip = new ZipFile(packages[0]))
            {
                System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
                foreach (ZipEntry e in zip)
                    names.Add(e.Name);
                CollectionAssert.Contains(names, "OpenInstallerConfigurationFile.xml");
                Assert.AreEqual(3, names.Count, string.Join(", ", names.ToArray()));
            }
        }
    }
}
