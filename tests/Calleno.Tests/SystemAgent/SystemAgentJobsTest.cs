using System.IO;
using Calleno.MMICommon;
using Calleno.MMICommon.PlatformApiEnum;
using Calleno.MMICommon.PlatformEnum;
using NUnit.Framework;
using OpenNETCF.Win32;
using SystemAgent;

namespace Calleno.Tests.SystemAgent
{
    /// <summary>
    /// SA.exe's jobs through the static SA class that its operations call, on the device's disks
    /// as the tests' layout lays them (\DiskC, \DiskA, \USBDisk).
    /// </summary>
    [TestFixture]
    public class SystemAgentJobsTest
    {
        /// <summary>The keys of the device's image registry that Platform reads when it starts.</summary>
        [OneTimeSetUp]
        public void DeviceRegistry()
        {
            RegistryKey key = Registry.LocalMachine.CreateSubKey("HARDWARE");
            key.SetValue("Platform", "ARM");
            key.SetValue("CPU", "AM335x");
            key.Close();
            key = Registry.LocalMachine.CreateSubKey("Ident");
            key.SetValue("NKRelVer", 3);
            key.Close();
        }

        [Test]
        public void FormatDiskA_EmptiesDiskA()
        {
            Directory.CreateDirectory(@"/DiskA/NC");
            File.WriteAllText(@"/DiskA/NC/O0001", "G0 X1");
            string msg = "";

            Assert.IsTrue(SA.RunFormatDiskA(ref msg), msg);
            Assert.AreEqual("", msg);
            Assert.IsTrue(Directory.Exists(@"/DiskA"));
            Assert.AreEqual(0, Directory.GetFileSystemEntries(@"/DiskA").Length);
        }

        [Test]
        public void RemoveOCRes_LeavesItEmpty_AndAMissingFolderIsReported()
        {
            Directory.CreateDirectory(@"/DiskC/OCRes/Pic");
            File.WriteAllText(@"/DiskC/OCRes/Pic/a.bmp", "x");
            string msg = "";

            SA.RemoveResDir(@"\DiskC\OCRes", ref msg);
            Assert.AreEqual("", msg);
            Assert.IsTrue(Directory.Exists(@"/DiskC/OCRes"));
            Assert.AreEqual(0, Directory.GetFileSystemEntries(@"/DiskC/OCRes").Length);

            SA.RemoveResDir(@"\DiskC\NoSuchRes", ref msg);
            Assert.AreEqual(@"Warning: \DiskC\NoSuchRes folder was not found.", msg);
        }

        [Test]
        public void RemovePrdMMIRes_RemovesOnlyTheChosenBarebone()
        {
            Directory.CreateDirectory(@"/DiskC/PrdMMIRes/Bare1");
            Directory.CreateDirectory(@"/DiskC/PrdMMIRes/Bare2");
            File.WriteAllText(@"/DiskC/PrdMMIRes/Bare1/screen.xml", "<x/>");
            string msg = "";

            SA.RemoveResDir(@"\DiskC\PrdMMIRes\Bare1", false, ref msg);

            Assert.AreEqual("", msg);
            Assert.IsFalse(Directory.Exists(@"/DiskC/PrdMMIRes/Bare1"));
            Assert.IsTrue(Directory.Exists(@"/DiskC/PrdMMIRes/Bare2"));
        }

        [Test]
        public void SetLcd_SetsTheChosenResolution_AndRefusesOthers()
        {
            Assert.AreEqual(PAPI_LcdResResult.Success, Platform.SetLcdResolution(ScrResolution.E800x480));
            Assert.AreEqual(PAPI_LcdResResult.NotSupport, Platform.SetLcdResolution(ScrResolution.Custom));
        }

        [Test]
        public void ExternalBackup_WithoutAFileName_IsRefused()
        {
            Directory.CreateDirectory(@"/DiskC/Fonts/Std");
            string msg = "";

            SA.DoBackupSysData(@"\USBDisk", "", "", ESelectBackup.BACKUP_EXTERNAL, ref msg);

            Assert.AreEqual("Waring: The File Name is Empty.", msg);
        }

        [Test]
        public void RestoreFromFile_ThatIsMissing_FailsWithTheMessage()
        {
            string msg = "";

            Assert.IsFalse(SA.DoRestoreSysData(@"\USBDisk", "M1_SB_12345678.zip", ESelectRestore.RESTORE_FILE, ref msg));
            StringAssert.Contains("please check file is existed or not", msg);
            Assert.IsFalse(File.Exists(@"/DiskC/package_12345678.zip"));
        }

        [Test]
        public void ReInstall_TakesTheBackedUpPackage_NotTheTempOne()
        {
            Directory.CreateDirectory(@"/DiskC/SoftwareBackup/temp");
            foreach (string f in Directory.GetFiles(@"/DiskC/SoftwareBackup", "*.zip"))
                File.Delete(f);
            File.WriteAllText(@"/DiskC/SoftwareBackup/temp/package_00000002.zip", "");
            Assert.IsFalse(SA.isBackupSoftwareExist());

            File.WriteAllText(@"/DiskC/SoftwareBackup/package_00000001.zip", "");
            Assert.IsTrue(SA.isBackupSoftwareExist());
            StringAssert.EndsWith("package_00000001.zip", SA.GetBackupSoftwarePath());
        }

        [Test]
        public void InstallImage_OfAnUnknownImageName_IsRefused()
        {
            string msg = "";

            // Off Windows CE, NK.Filter offers no image name, so only the RD_ debug images pass.
            Assert.IsFalse(SA.InstallImage(@"\USBDisk", "CE7_AM335x_20240101.bin", ref msg));
            Assert.AreEqual("Warning: Not support file.", msg);
        }
    }
}
