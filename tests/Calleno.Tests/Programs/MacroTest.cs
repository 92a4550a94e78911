using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.OBControl;
using NUnit.Framework;

namespace Calleno.Tests.Programs
{
    /// <summary>Macro import and export between the USB disk and the controller's macro folder (Scr_MacroMgr).</summary>
    [TestFixture]
    public class MacroTest
    {
        private const string MACRO = "/DiskC/OpenCNC/Macro/";

        [OneTimeSetUp]
        public void Build()
        {
            Shell.Build();
        }

        [Test]
        public void Macros_AreImportedFromTheUsbDisk_AndExportedBack()
        {
            File.WriteAllText("/USBDisk/O9401", "#1=1\r\n");
            File.WriteAllText("/USBDisk/O9402", "#2=2\r\n");
            Shell.Do("ShowImportMacro");
            ListView files = Shell.Find<ListView>(Shell.Find<OBFileList>(Shell.Screen<Scr_MacroMgr>()));

            // nothing chosen yet
            Shell.Messages.Clear();
            Shell.Do("DoImportMacro");
            Assert.AreEqual("MMI::SysFile::Import::EmptyItem", Shell.Messages[0]);

            Shell.Select(files, "O9401");
            Shell.Do("DoImportExportSelectFile");
            Shell.Select(files, "O9402");
            Shell.Do("DoImportExportSelectFile");
            Shell.Answers.Enqueue("OK");
            Shell.Do("DoImportMacro");
            Assert.AreEqual("#1=1\r\n", File.ReadAllText(MACRO + "O9401"));
            Assert.AreEqual("#2=2\r\n", File.ReadAllText(MACRO + "O9402"));

            // a macro changed on the controller goes back to the disk, over the old one
            File.WriteAllText(MACRO + "O9401", "#1=10\r\n");
            Shell.Do("ShowExportMacro");
            files = Shell.Find<ListView>(Shell.Find<OBFileList>(Shell.Screen<Scr_MacroMgr>()));
            Shell.Select(files, "O9401");
            Shell.Do("DoImportExportSelectFile");
            Shell.Answers.Enqueue("OK");
            Shell.Answers.Enqueue("Yes");
            Shell.Do("DoExportMacro");
            Assert.AreEqual("#1=10\r\n", File.ReadAllText("/USBDisk/O9401"));
        }
    }
}
