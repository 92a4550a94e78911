using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using ICSharpCode.SharpZipLib.Zip;
using NUnit.Framework;

namespace Calleno.Tests.CncMonSystem
{
    /// <summary>
    /// Installing a software package (Scr_InstallSW), an OS image (Scr_InstallImg) and a boot picture
    /// (Scr_SelBootPic) from the USB disk: the package is handed to OpenInstaller.exe through \DiskC\CEInit.xml.
    /// </summary>
    [TestFixture]
    public class InstallTest
    {
        private Backgnd m_Backgnd;

        [SetUp]
        public void Build()
        {
            foreach (string f in Directory.GetFiles("/USBDisk"))
                File.Delete(f);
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
            foreach (string f in Directory.GetFiles("/DiskC", "*.zip"))
                File.Delete(f);
            File.Delete("/DiskC/Reboot.img");
            File.Copy(Path.Combine(TestContext.CurrentContext.TestDirectory, "../../001_Calleno/res/DiskC/CEInit.xml"), "/DiskC/CEInit.xml", true);
        }

        [Test]
        public void Software_IsCopiedAndHandedToTheInstaller_NotOneBuiltForAnotherCpu()
        {
            string szX86 = Package("/USBDisk/SW_X86_CRC.zip", "X86");
            string szArm = Package("/USBDisk/SW_ARM_CRC.zip", "ARM");
            m_Backgnd.Add(new Scr_InstallSW());

            Dialogs.Answer(delegate(Form f) { Dialogs.Type(f, "TxtFileName", Path.GetFileName(szX86)); });
            Dialogs.Answer(DialogResult.OK);
            m_Backgnd.Do("DoInstallSoftware");
            Assert.IsFalse(File.Exists("/DiskC/" + Path.GetFileName(szX86)));

            Dialogs.Answer(delegate(Form f) { Dialogs.Type(f, "TxtFileName", Path.GetFileName(szArm)); });
            Dialogs.Answer(DialogResult.Yes);
            m_Backgnd.Do("DoInstallSoftware");

            StringAssert.Contains("MMI::Setup::Software::IncorrectCPU", Dialogs.Seen[1]);
            StringAssert.Contains("MMI::Setup::InstallFileFound", Dialogs.Seen[3]);
            Assert.IsTrue(File.Exists("/DiskC/" + Path.GetFileName(szArm)));
            StringAssert.Contains(@"<ARGUMENT>\DiskC\" + Path.GetFileName(szArm) + "</ARGUMENT>", File.ReadAllText("/DiskC/CEInit.xml"));
        }

        [Test]
        public void Image_IsWrittenWithTheCncRegistryKeptForTheInstaller_NotAFileThatIsNoImage()
        {
            Directory.CreateDirectory("/DiskC/Shared/Windows");
            File.WriteAllText("/DiskC/Shared/Windows/startup.txt", "x");
            File.WriteAllText("/USBDisk/NK_X_1.bin", "no image");
            File.WriteAllText("/USBDisk/RD_AM335x_1.bin", "image");
            m_Backgnd.Add(new Scr_InstallImg());

            Dialogs.Answer(delegate(Form f) { Dialogs.Type(f, "TxtFileName", "NK_X_1.bin"); });
            Dialogs.Answer(DialogResult.OK);
            Dialogs.Answer(DialogResult.OK);
            m_Backgnd.Do("DoInstallImage");
            StringAssert.Contains("MMI::Setup::FileError", Dialogs.Seen[2]);
            Assert.IsFalse(File.Exists("/DiskC/Reboot.img"));

            Dialogs.Answer(delegate(Form f) { Dialogs.Type(f, "TxtFileName", "RD_AM335x_1.bin"); });
            Dialogs.Answer(DialogResult.OK);
            Dialogs.Answer(DialogResult.Yes);
            m_Backgnd.Do("DoInstallImage");

            Assert.IsTrue(File.Exists("/DiskC/Reboot.img"));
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
            File.WriteAllText("/USBDisk/Bootcepc.bmp", "no bitmap");
            Scr_SelBootPic boot = m_Backgnd.Add(new Scr_SelBootPic());
            File.Delete("/DiskC/Bootcepc.bmp");

            Dialogs.Answer(delegate(Form f) { Dialogs.Type(f, "TxtFileName", "Bootcepc.bmp"); });
            m_Backgnd.Do("DoSelectBootPicture");
            Scr_SimpleTips tips = Backgnd.Find<Scr_SimpleTips>(boot);
            Assert.AreEqual("MMI::UpdateBootPic::BMPFormatError", Backgnd.Find<Calleno.OpenCNC.Forms.OCBrowser>(tips).ComponentProperty["Lab_FirstRow.Caption"]);

            using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(8, 6))
                bmp.Save("/USBDisk/Bootcepc.bmp", System.Drawing.Imaging.ImageFormat.Bmp);
            Dialogs.Answer(delegate(Form f) { Dialogs.Type(f, "TxtFileName", "Bootcepc.bmp"); });
            m_Backgnd.Do("DoSelectBootPicture");
            Assert.AreEqual(8, Backgnd.Find<PictureBox>(boot).Image.Width);
            m_Backgnd.Do("DoUpdateBootPicture");

            Assert.AreEqual("MMI::UpdateBootPic::UpdateSuccess", Backgnd.Find<Calleno.OpenCNC.Forms.OCBrowser>(tips).ComponentProperty["Lab_FirstRow.Caption"]);
            CollectionAssert.AreEqual(File.ReadAllBytes("/USBDisk/Bootcepc.bmp"), File.ReadAllBytes("/DiskC/Bootcepc.bmp"));
        }

        /// <summary>A software package for that CPU, named with its CRC.</summary>
        private static string Package(string szPath, string szCpu)
        {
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
            string szNamed = szPath.Replace("CRC", crc.Value.ToString("X8"));
            File.Move(szPath, szNamed);
            return szNamed;
        }
    }
}
