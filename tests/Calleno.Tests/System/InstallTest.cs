/*
 * These tests install a software package, an OS image and a boot picture from /USBDisk through the
 * system manager keys. They check the copies on DiskC, the installer argument written into
 * CEInit.xml, and the messages and menus shown. SetUp empties the top level of /USBDisk and sets
 * parameter 3213 to 1 before the start, and TearDown sets it back to 0. TearDown also deletes the
 * zip files and Reboot.img left on DiskC and restores CEInit.xml from the resources. Package
 * builds a real zip whose configuration names a CPU and renames it after its CRC32.
 */
using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using ICSharpCode.SharpZipLib.Zip;
using NUnit.Framework;

namespace Calleno.Tests.SystemJobs
{
    /// <summary>
    /// Installing a software package (Scr_InstallSW), an OS image (Scr_InstallImg) and a boot picture
    /// (Scr_SelBootPic) from the USB disk: the package is handed to OpenInstaller.exe through \DiskC\CEInit.xml.
    /// </summary>
    [TestFixture]
    public class InstallTest
    {
        [SetUp]
        public void Build()
        {
            // Only files at the top of the USB disk are removed, so each test sees just the files
            // it writes.
            foreach (string f in Directory.GetFiles("/USBDisk"))
                File.Delete(f);
            // The parameter is refreshed into Machine.Param before the start, so the screens read
            // the new value.
            Cnc.Param[3213] = 1;
            Machine.Param.Refresh();
            Op.Start();
        }

        [TearDown]
        public void Close()
        {
            Cnc.Param[3213] = 0;
            Machine.Param.Refresh();
            foreach (string f in Directory.GetFiles("/DiskC", "*.zip"))
                File.Delete(f);
            File.Delete("/DiskC/Reboot.img");
            // CEInit.xml is restored because every successful install writes a package argument
            // into it.
            File.Copy(Path.Combine(TestContext.CurrentContext.TestDirectory, "../../001_Calleno/res/DiskC/CEInit.xml"), "/DiskC/CEInit.xml", true);
        }

        [Test]
        public void Software_IsCopiedAndHandedToTheInstaller_NotOneBuiltForAnotherCpu()
        {
            // Two packages are built, one naming X86 and one naming ARM; each name gets its own
            // CRC in place of "CRC".
            string szX86 = Package("/USBDisk/SW_X86_CRC.zip", "X86");
            string szArm = Package("/USBDisk/SW_ARM_CRC.zip", "ARM");
            // The handler picks the named file in the file window that InstallSW opens. The X86
            // package draws IncorrectCPU and is not copied.
            Op.OnNextWindow(delegate(Form f) { Op.Open(f, Path.GetFileName(szX86)); });
            MainWindow.Press("SystemManager", "InstallSW");
            Op.WaitMessages(1);
            Assert.IsFalse(File.Exists("/DiskC/" + Path.GetFileName(szX86)));

            Op.OnNextWindow(delegate(Form f) { Op.Open(f, Path.GetFileName(szArm)); });
            MainWindow.Press("InstallSW");
            // Two messages in all: the CPU refusal from the first press and InstallFileFound from
            // the second.
            Op.WaitMessages(2);

            StringAssert.Contains("MMI::Setup::Software::IncorrectCPU", MainWindow.Messages[0]);
            StringAssert.Contains("MMI::Setup::InstallFileFound", MainWindow.Messages[1]);
            Assert.IsTrue(File.Exists("/DiskC/" + Path.GetFileName(szArm)));
            // The installer argument is the copied package's DiskC path written with backslashes.
            StringAssert.Contains(@"<ARGUMENT>\DiskC\" + Path.GetFileName(szArm) + "</ARGUMENT>", File.ReadAllText("/DiskC/CEInit.xml"));
            // one package at a time: the system keys that install are off until the restart
            Assert.IsFalse(MainWindow.Bar.Button["DisagnosticSysAdmin.InstallSoftware"].Enabled);
            Assert.IsFalse(MainWindow.Bar.Button["SysFileManager.importSysFile"].Enabled);
        }

        [Test]
        public void Image_IsWrittenWithTheCncRegistryKeptForTheInstaller_NotAFileThatIsNoImage()
        {
            // This file under Shared/Windows must end up in the package that the image install
            // builds, as Windows/startup.txt.
            Directory.CreateDirectory("/DiskC/Shared/Windows");
            File.WriteAllText("/DiskC/Shared/Windows/startup.txt", "x");
            // The file is named like an image but holds plain text, so opening it gives FileError
            // and no Reboot.img is written.
            File.WriteAllText("/USBDisk/NK_X_1.bin", "no image");
            File.WriteAllText("/USBDisk/CE7_AM335x_201210150421.bin", "image");      // the board's images: AM335x, an NK 7.0
            File.WriteAllText("/USBDisk/NK_AM335x_201301010101.bin", "image");

            Op.OnNextWindow(delegate(Form f) { Op.Open(f, "NK_X_1.bin"); });
            MainWindow.Press("SystemManager", "InstallImage");
            // FileError is the second of the two messages awaited here.
            Op.WaitMessages(2);
            StringAssert.Contains("MMI::Setup::FileError", MainWindow.Messages[1]);
            Assert.IsFalse(File.Exists("/DiskC/Reboot.img"));

            long nListed = 0;
            Op.OnNextWindow(delegate(Form f)
            {
                // The file list is counted as the window opens. Of the three .bin files, only the
                // two named for the board are listed, so nListed is 2.
                nListed = Op.Field<Calleno.MMICommon.OBControl.OBFileList>(f, "FileListBox").FilesCount;
                Op.Open(f, "CE7_AM335x_201210150421.bin");
            });
            MainWindow.Press("InstallImage");
            // The count of four includes the two messages from the refused file.
            Op.WaitMessages(4);

            Assert.AreEqual(2, nListed);

            Assert.IsTrue(File.Exists("/DiskC/Reboot.img"));
            // Exactly one package_*.zip is built. The installer argument names it, and its
            // configuration entry mentions WindowsRegistry.
            string[] packages = Directory.GetFiles("/DiskC", "package_*.zip");
            Assert.AreEqual(1, packages.Length);
            StringAssert.Contains(@"<ARGUMENT>\DiskC\" + Path.GetFileName(packages[0]) + "</ARGUMENT>", File.ReadAllText("/DiskC/CEInit.xml"));
            using (ZipFile zip = new ZipFile(packages[0]))
            {
                Assert.IsNotNull(zip.GetEntry("Windows/startup.txt"));
                using (StreamReader reader = new StreamReader(zip.GetInputStream(zip.GetEntry("OpenInstallerConfigurationFile.xml"))))
                    StringAssert.Contains("WindowsRegistry", reader.ReadToEnd());
            }
        }

        [Test]
        public void BootPicture_IsCheckedShownAndWritten_NotAFileThatIsNoBitmap()
        {
            // A text file under the bitmap name must be refused with BMPFormatError, leaving the
            // ExitBootPic menu active.
            File.WriteAllText("/USBDisk/Bootcepc.bmp", "no bitmap");
            File.Delete("/DiskC/Bootcepc.bmp");

            Op.OnNextWindow(delegate(Form f) { Op.Open(f, "Bootcepc.bmp"); });
            MainWindow.Press("SystemManager", "BootPicture");
            Scr_SelBootPic boot = MainWindow.Find<Scr_SelBootPic>(MainWindow.Form);
            Scr_SimpleTips tips = MainWindow.Find<Scr_SimpleTips>(boot);
            Assert.AreEqual("MMI::UpdateBootPic::BMPFormatError", Op.Page(tips).ComponentProperty["Lab_FirstRow.Caption"]);
            Assert.AreEqual("ExitBootPic", MainWindow.Bar.ActiveFenu);
            MainWindow.Press("Exit");
            // Exit from the error returns to a menu whose name starts with DisagnosticSysAdmin.
            StringAssert.StartsWith("DisagnosticSysAdmin", MainWindow.Bar.ActiveFenu);

            // An 8×6 image saved as a real BMP appears in the preview at width 8. Update then
            // copies it byte for byte to DiskC.
            using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(8, 6))
                bmp.Save("/USBDisk/Bootcepc.bmp", System.Drawing.Imaging.ImageFormat.Bmp);
            Op.OnNextWindow(delegate(Form f) { Op.Open(f, "Bootcepc.bmp"); });
            MainWindow.Press("BootPicture");
            Assert.AreEqual(8, MainWindow.Find<PictureBox>(boot).Image.Width);
            Assert.AreEqual("BootPicSuccess", MainWindow.Bar.ActiveFenu);
            MainWindow.Press("Update");

            Assert.AreEqual("MMI::UpdateBootPic::UpdateSuccess", Op.Page(tips).ComponentProperty["Lab_FirstRow.Caption"]);
            CollectionAssert.AreEqual(File.ReadAllBytes("/USBDisk/Bootcepc.bmp"), File.ReadAllBytes("/DiskC/Bootcepc.bmp"));
            MainWindow.Press("Exit");
        }

        /// <summary>A software package for that CPU, named with its CRC.</summary>
        private static string Package(string szPath, string szCpu)
        {
            // The archive holds a configuration entry with the CPU and a ladder file under DiskC.
            // The stream is closed before the CRC is taken, so the checksum covers the finished
            // file.
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(szPath)))
            {
                zip.PutNextEntry(new ZipEntry("OpenInstallerConfigurationFile.xml"));
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes("<OpenInstaller><Install name=\"Calleno CNC\" version=\"10.116.24\" cpu=\""
                    + szCpu + "\"><Directory source=\"DiskC\" destination=\"\\DiskC\" recursive=\"True\" /></Install></OpenInstaller>");
                zip.Write(bytes, 0, bytes.Length);
                zip.PutNextEntry(new ZipEntry("DiskC/OpenCNC/Ladder/cnc.lad"));
                bytes = System.Text.Encoding.ASCII.GetBytes("C0N01:I001|-|C1N05:O001\n");
                zip.Write(bytes, 0, bytes.Length);
            }
            ICSharpCode.SharpZipLib.Checksum.Crc32 crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();
            crc.Update(File.ReadAllBytes(szPath));
            // The CRC32 of the whole archive replaces "CRC" as eight upper-case hex digits; a
            // checksum of 0x1A2B3C4D turns SW_X86_CRC.zip into SW_X86_1A2B3C4D.zip.
            string szNamed = szPath.Replace("CRC", crc.Value.ToString("X8"));
            File.Move(szPath, szNamed);
            return szNamed;
        }
    }
}
