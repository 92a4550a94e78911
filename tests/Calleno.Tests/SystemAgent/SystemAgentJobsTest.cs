/*
 * Drives the system agent's backup, restore, format, install and USB automation jobs against the
 * device's disk layout and checks what each leaves on disk. A one-time setup writes the
 * controller's registry keys, the boot program and a CEInit.xml whose first ARGUMENT slot is where
 * the install and restore jobs queue a package. It also moves the working directory to the root,
 * so relative paths land under /. QueuedPackage reads that slot back, Entries lists an archive's
 * entry names, and SoftwarePackage builds a CRC-named package on /USBDisk that tests install, move
 * or restore. Tests share one disk and registry, so several clear or restore the files they count
 * on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Calleno.MMICommon;
using Calleno.MMICommon.PlatformApiEnum;
using Calleno.MMICommon.PlatformEnum;
using Calleno.MMICommon.Tools;
using ICSharpCode.SharpZipLib.Zip;
using NUnit.Framework;
using OpenNETCF.Win32;
using SystemAgent;
using SYMERIX.OpenInstaller;

namespace Calleno.Tests.SystemAgent
{
    /// <summary>
    /// SA.exe's jobs through the static SA class that its operations call, and its USB automation
    /// through frmSA(args) as Main runs it, on the device's disks as the tests' layout lays them
    /// (\DiskC, \DiskA, \USBDisk; the keys of the device's image from registry.device).
    /// </summary>
    [TestFixture]
    public class SystemAgentJobsTest
    {
        /// <summary>
        /// The working directory before setup, put back at teardown so fixtures that run later keep
        /// their own relative paths.
        /// </summary>
        private string m_szCwd;

        /// <summary>The controller's keys, its boot program and CEInit.xml, and the device's root as working directory.</summary>
        [OneTimeSetUp]
        public void Device()
        {
            // CreateSubKey opens the key if it already exists, so a repeated run overwrites these
            // values. SerialNo M1 is the prefix the tests expect on backup names, and CM-5X
            // matches the model that SoftwarePackage writes into each package.
            RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Calleno\OpenCNC\CNC");
            key.SetValue("SerialNo", "M1");
            key.SetValue("MachineModule", "CM-5X");
            key.SetValue("MachineType", "MILL");
            key.SetValue("ProductVersion", "PMC 1.2");
            key.SetValue("KernelVersion", 1011500702);
            key.Close();
            Directory.CreateDirectory("/DiskC/Fonts/Std");
            File.WriteAllText("/DiskC/SB.exe", "the boot program");
            // The first ARGUMENT is left empty; the install and restore jobs write the queued
            // package's path there. The second names the program the installer starts afterwards.
            File.WriteAllText("/DiskC/CEInit.xml", "<AUTORUN><COMMAND><EXE>\\DiskC\\Shared\\Dotnet\\OpenInstaller.exe</EXE>" +
                "<ARGUMENTS><ARGUMENT></ARGUMENT><ARGUMENT>\\DiskC\\Shared\\Dotnet\\cncmonce.exe</ARGUMENT></ARGUMENTS></COMMAND></AUTORUN>");
            // CE has no working directory: a relative path, as the backup lists and zip entries
            // use, starts at the root, which is / here.
            m_szCwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = "/";
        }

        [OneTimeTearDown]
        public void Leave()
        {
            Environment.CurrentDirectory = m_szCwd;
        }

        /// <summary>
        /// Returns the text between the first &lt;ARGUMENT&gt; and the first &lt;/ARGUMENT&gt;, so
        /// it expects CEInit.xml to still hold an ARGUMENT element. For
        /// &lt;ARGUMENT&gt;\DiskC\package_1A2B3C4D.zip&lt;/ARGUMENT&gt; it gives
        /// \DiskC\package_1A2B3C4D.zip.
        /// </summary>
        private static string QueuedPackage()
        {
            string xml = File.ReadAllText("/DiskC/CEInit.xml");
            int n = xml.IndexOf("<ARGUMENT>") + "<ARGUMENT>".Length;
            // Substring takes a length, hence the end index minus the start offset just past the
            // opening tag.
            return xml.Substring(n, xml.IndexOf("</ARGUMENT>") - n);
        }

        /// <summary>
        /// Entry names in the archive's own order. The ZipFile is closed before returning so the
        /// file is released before callers move, delete or reopen it.
        /// </summary>
        private static List<string> Entries(string zip)
        {
            List<string> names = new List<string>();
            ZipFile z = new ZipFile(zip);
            foreach (ZipEntry e in z)
                names.Add(e.Name);
            z.Close();
            return names;
        }

        /// <summary>A software package as the factory ships it, named package_&lt;crc&gt;.zip on \USBDisk.</summary>
        private static string SoftwarePackage(string version)
        {
            // Every call writes the same path, and SetCrc32Signature then renames it. Two calls in
            // one test therefore yield two distinct files, each named by its own CRC, which
            // callers use relative to /USBDisk.
            string zip = "/USBDisk/package_new.zip";
            using (ZipOutputStream z = new ZipOutputStream(File.Create(zip)))
            {
                // The version's prefix (MILL_ or LATHE_) is what the install job compares with the
                // MILL machine type; LATHE_6.2.0 is the case it refuses.
                string xml = "<OpenInstaller><Install name=\"Calleno CNC\" version=\"" + version +
                    "\" platform=\"WindowsCE_6\" cpu=\"ARM\" model=\"CM-5X\" /></OpenInstaller>";
                // Two entries: the installer's configuration file, and a copy of the device's
                // OpenInstaller.exe under a .new name at its DiskC path. The install test checks
                // that queuing does not unpack that copy.
                foreach (KeyValuePair<string, byte[]> f in new Dictionary<string, byte[]> {
                    { "OpenInstallerConfigurationFile.xml", System.Text.Encoding.UTF8.GetBytes(xml) },
                    { "DiskC/Shared/Dotnet/OpenInstaller.new", File.ReadAllBytes("/DiskC/Shared/Dotnet/OpenInstaller.exe") } })
                {
                    ZipEntry e = new ZipEntry(f.Key);
                    e.ExternalFileAttributes = (int)FileAttributes.Archive;
                    z.PutNextEntry(e);
                    z.Write(f.Value, 0, f.Value.Length);
                }
            }
            // Returns the signed file name, package_ followed by the CRC, which the tests later
            // rename to SB_, M1_AB_ or M1_AB_OCRes_ forms.
            return PackageInfo.SetCrc32Signature(zip);
        }

        [Test]
        public void SystemInformation_ComesFromTheControllersKeysAndTheImage()
        {
            Assert.AreEqual("M1", SystemInfo.SerialNo);
            Assert.AreEqual("CM-5X", SystemInfo.MachineModel);
            Assert.AreEqual("10.115.7B", SystemInfo.CncVersion);
            // The trailing space is compared exactly and appears again in the automation log's
            // ImageVersion line.
            Assert.AreEqual("7.0C ", SystemInfo.ImageVersion);
            Assert.AreEqual("AM335x", SystemInfo.CpuBoard);
        }

        [Test]
        public void InternalBackup_CrossStoresDiskCOnDiskA_AndDiskAOnDiskC()
        {
            Directory.CreateDirectory("/DiskC/OpenCNC/User");
            File.WriteAllText("/DiskC/OpenCNC/User/OPLog.0", "log");
            File.WriteAllText("/DiskC/OpenCNC/User/User.ini", "cfg");
            Directory.CreateDirectory("/DiskA/OpenCNC/User");
            File.WriteAllText("/DiskA/OpenCNC/User/Registry.Dat", "reg");
            string msg = "";

            // An internal backup takes no folder, name or comment; it writes each disk's archive
            // onto the other disk.
            SA.DoBackupSysData("", "", "", ESelectBackup.BACKUP_INTERNAL, ref msg);

            Assert.AreEqual("", msg);
            // c holds DiskC's archive (stored on DiskA) and a holds DiskA's (stored on DiskC),
            // each named SB_ plus eight characters.
            string[] c = Directory.GetFiles("/DiskA/SB", "SB_????????.zip");
            string[] a = Directory.GetFiles("/DiskC/SB", "SB_????????.zip");
            Assert.AreEqual(1, c.Length);
            Assert.AreEqual(1, a.Length);
            Assert.IsTrue(Disk.File.CheckCRC(c[0]));
            // The operation log is stored as OPLog/DiskC_OPLog.0, not under its DiskC path. A
            // SystemInformation.txt and an installer configuration are added beside the user
            // files.
            CollectionAssert.IsSubsetOf(new string[] { "DiskC/OpenCNC/User/User.ini", "OPLog/DiskC_OPLog.0",
                "SystemInfoTxt/SystemInformation.txt", "OpenInstallerConfigurationFile.xml" }, Entries(c[0]));
            CollectionAssert.DoesNotContain(Entries(c[0]), "DiskC/OpenCNC/User/OPLog.0");
            // AreEquivalent: DiskA's archive holds exactly these two entries and nothing else.
            CollectionAssert.AreEquivalent(new string[] { "DiskA/OpenCNC/User/Registry.Dat", "OpenInstallerConfigurationFile.xml" }, Entries(a[0]));
            // The configuration maps the DiskA entries back to \DiskA, so restoring this archive
            // writes to DiskA rather than DiskC.
            using (ZipFile z = new ZipFile(a[0]))
                StringAssert.Contains("source=\"DiskA\" destination=\"\\DiskA\"",
                    new StreamReader(z.GetInputStream(z.GetEntry("OpenInstallerConfigurationFile.xml"))).ReadToEnd());
            // With the working directory at /, a relative OPLog folder would sit at /OPLog; none
            // may remain after the job.
            Assert.IsFalse(Directory.Exists("/OPLog"));
        }

        [Test]
        public void ExternalBackup_IsNamedByItsCrc_AndCarriesBothDisksAndTheComment()
        {
            Directory.CreateDirectory("/DiskA/SysData");
            File.WriteAllText("/DiskA/SysData/a.dat", "a");
            string msg = "";

            // The CRC in the requested name is replaced by the archive's own eight-character CRC,
            // as the pattern below expects.
            SA.DoBackupSysData(@"\USBDisk", "M1_20260101_SB_CRC.zip", "before update", ESelectBackup.BACKUP_EXTERNAL, ref msg);

            Assert.AreEqual("", msg);
            string[] f = Directory.GetFiles("/USBDisk", "M1_20260101_SB_????????.zip");
            Assert.AreEqual(1, f.Length);
            Assert.IsTrue(Disk.File.CheckCRC(f[0]));
            Assert.AreEqual("before update", ZipFunc.GetComment(f[0]));
            CollectionAssert.Contains(Entries(f[0]), "DiskA/SysData/a.dat");
            // Removed so /USBDisk holds no leftover backup for other tests' file counts.
            File.Delete(f[0]);
        }

        [Test]
        public void FormatDiskA_EmptiesDiskA()
        {
            Directory.CreateDirectory(@"/DiskA/NC");
            File.WriteAllText(@"/DiskA/NC/O0001", "G0 X1");
            string msg = "";

            // msg is the assertion's message, so a failure shows the job's own text.
            Assert.IsTrue(SA.RunFormatDiskA(ref msg), msg);
            Assert.AreEqual("", msg);
            Assert.IsTrue(Directory.Exists(@"/DiskA"));
            // DiskA itself remains; only its contents are gone.
            Assert.AreEqual(0, Directory.GetFileSystemEntries(@"/DiskA").Length);
        }

        [Test]
        public void RemoveOCRes_LeavesItEmpty_AndAMissingFolderIsReported()
        {
            Directory.CreateDirectory(@"/DiskC/OCRes/Pic");
            File.WriteAllText(@"/DiskC/OCRes/Pic/a.bmp", "x");
            string msg = "";

            // The OCRes folder is emptied but kept.
            SA.RemoveResDir(@"\DiskC\OCRes", ref msg);
            Assert.AreEqual("", msg);
            Assert.IsTrue(Directory.Exists(@"/DiskC/OCRes"));
            Assert.AreEqual(0, Directory.GetFileSystemEntries(@"/DiskC/OCRes").Length);

            // The same msg variable is reused; a missing folder yields a warning rather than a
            // failure.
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

            // This overload, called with false, deletes the named folder itself, unlike the
            // two-argument call above, which leaves the folder empty; its sibling stays.
            SA.RemoveResDir(@"\DiskC\PrdMMIRes\Bare1", false, ref msg);

            Assert.AreEqual("", msg);
            Assert.IsFalse(Directory.Exists(@"/DiskC/PrdMMIRes/Bare1"));
            Assert.IsTrue(Directory.Exists(@"/DiskC/PrdMMIRes/Bare2"));
        }

        [Test]
        public void SetLcd_SetsTheChosenResolution_AndRefusesOthers()
        {
            Assert.AreEqual(PAPI_LcdResResult.Success, Platform.SetLcdResolution(ScrResolution.E800x480));
            // Custom is not a resolution the platform sets, so the call returns NotSupport.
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
            // No package_ copy with the name's eight characters appears on DiskC when the source
            // is missing.
            Assert.IsFalse(File.Exists(@"/DiskC/package_12345678.zip"));
        }

        [Test]
        public void RestoreDiskCAndDiskA_QueueTheOtherDisksBackup_AndSetTheAutoBackupFlags()
        {
            string msg = "";
            // Builds both internal archives so the restores below have something to take.
            SA.DoBackupSysData("", "", "", ESelectBackup.BACKUP_INTERNAL, ref msg);
            string ofDiskC = Path.GetFileName(Directory.GetFiles("/DiskA/SB", "SB_????????.zip")[0]);
            string ofDiskA = Path.GetFileName(Directory.GetFiles("/DiskC/SB", "SB_????????.zip")[0]);
            // Deleted first, so its presence afterwards shows the restore wrote it.
            File.Delete("/DiskC/AB/isNeedAutoBackup.txt");

            Assert.IsTrue(SA.DoRestoreSysData("", "", ESelectRestore.RESTORE_DISKC, ref msg), msg);
            // Restoring DiskC takes the archive stored on DiskA and queues it as a package, e.g.
            // SB_1A2B3C4D.zip becomes \DiskC\package_1A2B3C4D.zip.
            Assert.AreEqual(@"\DiskC\" + ofDiskC.Replace("SB_", "package_"), QueuedPackage());
            Assert.IsTrue(File.Exists("/DiskC/" + ofDiskC.Replace("SB_", "package_")));
            Assert.IsTrue(File.Exists("/DiskC/AB/isNeedAutoBackup.txt"));
            Assert.IsTrue(File.Exists("/DiskA/AB/isNeedAutoBackup.txt"));

            // The DiskA restore overwrites the slot with DiskA's own archive.
            Assert.IsTrue(SA.DoRestoreSysData("", "", ESelectRestore.RESTORE_DISKA, ref msg), msg);
            Assert.AreEqual(@"\DiskC\" + ofDiskA.Replace("SB_", "package_"), QueuedPackage());
        }

        [Test]
        public void AutoBackupInfo_OfAnArchiveUnder200Bytes_GivesItsComment()
        {
            Directory.CreateDirectory("/DiskA/AB");
            // AB is emptied so the lookup can find only this test's archive.
            foreach (string f in Directory.GetFiles("/DiskA/AB"))
                File.Delete(f);
            // One empty entry plus a short comment keeps the archive under 200 bytes.
            using (ZipOutputStream z = new ZipOutputStream(File.Create("/DiskA/AB/M1_AB_OCRes_00000000.zip")))
            {
                z.PutNextEntry(new ZipEntry("a.txt"));
                z.SetComment("20260101");
            }
            string path = "", comment = "";

            // RESTORE_FILE selects the OCRes archive in AB and returns its zip comment.
            SA.GetABFileInfo(ESelectRestore.RESTORE_FILE, ref path, ref comment);
            Assert.AreEqual("20260101", comment);
            File.Delete("/DiskA/AB/M1_AB_OCRes_00000000.zip");
        }

        [Test]
        public void AutoBackupRestore_TakesTheDiskCOrOCResArchive_AndQueuesIt()
        {
            Directory.CreateDirectory("/DiskA/AB");
            foreach (string f in Directory.GetFiles("/DiskA/AB"))
                File.Delete(f);
            string c = SoftwarePackage("MILL_AB");
            string oc = SoftwarePackage("MILL_OCRES");
            // Placed in AB under auto-backup names; restoring queues them under their package_
            // names again.
            File.Move("/USBDisk/" + c, "/DiskA/AB/" + c.Replace("package_", "M1_AB_"));
            File.Move("/USBDisk/" + oc, "/DiskA/AB/" + oc.Replace("package_", "M1_AB_OCRes_"));
            string path = "", comment = "", msg = "";

            // RESTORE_DISKC picks the plain M1_AB_ archive, not the OCRes one.
            SA.GetABFileInfo(ESelectRestore.RESTORE_DISKC, ref path, ref comment);
            StringAssert.EndsWith(c.Replace("package_", "M1_AB_"), path);
            Assert.IsTrue(SA.RunABRestore(ESelectRestore.RESTORE_DISKC, path, Path.GetFileName(path), ref msg));
            Assert.AreEqual("", msg);
            Assert.AreEqual(@"\DiskC\" + c, QueuedPackage());

            SA.GetABFileInfo(ESelectRestore.RESTORE_FILE, ref path, ref comment);
            Assert.IsTrue(SA.RunABRestore(ESelectRestore.RESTORE_FILE, path, Path.GetFileName(path), ref msg));
            Assert.AreEqual(@"\DiskC\" + oc, QueuedPackage());
        }

        [Test]
        public void InstallSoftware_QueuesThePackage_KeepsACopy_AndRefusesAnotherProduct()
        {
            string mill = SoftwarePackage("MILL_6.2.0");
            string lathe = SoftwarePackage("LATHE_6.2.0");
            string msg = "";

            // With true, a copy is kept under SoftwareBackup/temp as well as queued on DiskC.
            Assert.IsTrue(SA.InstallSoftware(@"\USBDisk", mill, true, ref msg), msg);
            Assert.AreEqual(@"\DiskC\" + mill, QueuedPackage());
            Assert.IsTrue(File.Exists("/DiskC/SoftwareBackup/temp/" + mill));
            Assert.IsFalse(File.Exists("/DiskC/Shared/Dotnet/OpenInstaller.new"));

            Assert.IsFalse(SA.InstallSoftware(@"\USBDisk", lathe, true, ref msg));
            Assert.AreEqual("Warning: Product of LATHE_6.2.0 is not correct.", msg);
            // A refused package is never copied to DiskC.
            Assert.IsFalse(File.Exists("/DiskC/" + lathe));
        }

        [Test]
        public void InstallSoftware_WithAnEmptyArgumentsInCEInit_WritesThePackageThere()
        {
            string szCEInit = File.ReadAllText("/DiskC/CEInit.xml");
            // A self-closed ARGUMENTS element has no ARGUMENT slot, so QueuedPackage cannot read
            // it; the assertion reads the file directly.
            File.WriteAllText("/DiskC/CEInit.xml", "<AUTORUN><COMMAND><EXE>\\DiskC\\Shared\\Dotnet\\OpenInstaller.exe</EXE><ARGUMENTS /></COMMAND></AUTORUN>");
            try
            {
                string mill = SoftwarePackage("MILL_6.3.0");
                string msg = "";

                Assert.IsTrue(SA.InstallSoftware(@"\USBDisk", mill, false, ref msg), msg);
                StringAssert.Contains(@"<ARGUMENTS>\DiskC\" + mill + "</ARGUMENTS>", File.ReadAllText("/DiskC/CEInit.xml"));
            }
            finally
            {
                // Restores the normal CEInit.xml, which later tests read through QueuedPackage.
                File.WriteAllText("/DiskC/CEInit.xml", szCEInit);
            }
        }

        [Test]
        public void ReInstall_InstallsTheBackedUpPackage_NotTheTempOne()
        {
            Directory.CreateDirectory(@"/DiskC/SoftwareBackup/temp");
            foreach (string f in Directory.GetFiles(@"/DiskC/SoftwareBackup", "*.zip"))
                File.Delete(f);
            // An empty package only in the temp folder does not count as a backed-up software.
            File.WriteAllText(@"/DiskC/SoftwareBackup/temp/package_00000002.zip", "");
            Assert.IsFalse(SA.isBackupSoftwareExist());
            string name = SoftwarePackage("MILL_6.1.0");
            // Placing the package in SoftwareBackup itself is what makes reinstall possible; it is
            // chosen over the temp one.
            File.Move("/USBDisk/" + name, "/DiskC/SoftwareBackup/" + name);
            string msg = "";

            Assert.IsTrue(SA.ReInstallSoftware(ref msg), msg);
            StringAssert.StartsWith("版本MILL_6.1.0 ", msg);
            Assert.AreEqual(@"\DiskC\" + name, QueuedPackage());
        }

        [Test]
        public void InstallImage_PacksTheWindowsFiles_AndHandsTheImageToImgUpdate()
        {
            Directory.CreateDirectory("/DiskC/Shared/Windows");
            File.WriteAllText("/DiskC/Shared/Windows/shell.dll", "shell");
            // The image's name carries this board's name, AM335x; another board's image is refused
            // in the last test.
            File.WriteAllText("/USBDisk/RD_AM335x_20260101.bin", "image");
            File.Delete("/DiskC/Reboot.img");
            string msg = "";

            Assert.IsTrue(SA.InstallImage(@"\USBDisk", "RD_AM335x_20260101.bin", ref msg), msg);
            Assert.IsTrue(File.Exists("/DiskC/Reboot.img"));
            // The queued package bundles the files of /DiskC/Shared/Windows under Windows/.
            CollectionAssert.Contains(Entries(QueuedPackage()), "Windows/shell.dll");
        }

        [Test]
        public void Automation_SetIpThenGetInfo_WriteTheirResultsToSetting0Out()
        {
            File.Delete("/USBDisk/Setting0.out");
            // SET_IP asks for a restart, shown by this marker file under the CALLENO_RUN folder.
            string reboot = Environment.GetEnvironmentVariable("CALLENO_RUN") + "/reboot";
            File.Delete(reboot);

            // Constructing frmSA with arguments runs the job at once; GET_INFO adds its lines to
            // the same Setting0.out.
            new frmSA(new string[] { "SET_IP", "0,127.0.0.2,255.0.0.0,127.0.0.1,127.0.0.1,127.0.0.1", "LAN1" }).Dispose();
            Assert.IsTrue(File.Exists(reboot));
            new frmSA(new string[] { "GET_INFO" }).Dispose();

            string log = File.ReadAllText("/USBDisk/Setting0.out");
            StringAssert.Contains(" Set IP = 127.0.0.2\n", log);
            StringAssert.Contains("SerialNo : M1\n", log);
            StringAssert.Contains("ImageVersion : 7.0C \n", log);
            StringAssert.Contains("IP : 127.0.0.2\nSubnet Mask : 255.0.0.0\n", log);
        }

        [Test]
        public void Automation_SbBackupToTheUsbDisk_ThenSbRestoreOfThatFile_WhichOpenInstallerInstalls()
        {
            // Backups are named by today's date; earlier ones from today are cleared so exactly
            // one is found.
            string day = "M1_" + DateTime.Today.ToString("yyyyMMdd") + "_SB_";
            foreach (string f in Directory.GetFiles("/USBDisk", day + "*.zip"))
                File.Delete(f);
            // Written before the backup and deleted after the restore is queued, so finding it
            // again shows the installer restored the backup.
            File.WriteAllText("/DiskC/OpenCNC/User/Before.ini", "kept");

            new frmSA(new string[] { "SB_BACKUP" }).Dispose();
            string[] backup = Directory.GetFiles("/USBDisk", day + "????????.zip");
            Assert.AreEqual(1, backup.Length);

            new frmSA(new string[] { "SB_RESTORE", Path.GetFileName(backup[0]) }).Dispose();
            Assert.AreEqual(@"\DiskC\package_" + Path.GetFileName(backup[0]).Substring(day.Length), QueuedPackage());

            // CEInit.xml's command line, with a stand-in for CncMon as the application it starts
            File.Delete("/DiskC/OpenCNC/User/Before.ini");
            // Set to 0 so the 1 read afterwards shows the installer wrote it.
            Registry.LocalMachine.CreateSubKey(@"Software\Calleno").SetValue("ImageWatchDog", 0);
            File.Delete("/DiskC/launched");
            SYMERIX.OpenInstaller.OpenInstaller installer = new SYMERIX.OpenInstaller.OpenInstaller();
            // The package path, then the program the installer starts and that program's argument,
            // in CEInit.xml's order.
            Assert.IsTrue(installer.ProcessOption(new string[] { QueuedPackage(), "/bin/touch", "/DiskC/launched" }));
            installer.StartInstall();

            Assert.AreEqual("kept", File.ReadAllText("/DiskC/OpenCNC/User/Before.ini"));
            Assert.AreEqual(1u, Registry.LocalMachine.OpenSubKey(@"Software\Calleno").GetValue("ImageWatchDog"));
            // The queued package is deleted once it has been installed.
            Assert.IsFalse(File.Exists(QueuedPackage().Replace('\\', '/')));
            // The started program runs separately, so its file is polled every 100 ms for up to
            // 5000 ms.
            Assert.That("/DiskC/launched", Does.Exist.After(5000, 100));
        }

        [Test]
        public void InstallImage_OfAnUnknownImageName_IsRefused()
        {
            string msg = "";

            // NK.Filter offers the images of this board (AM335x) alone: another board's image does not pass.
            Assert.IsFalse(SA.InstallImage(@"\USBDisk", "CE7_ATOM_20240101.bin", ref msg));
            Assert.AreEqual("Warning: Not support file.", msg);
        }
    }
}
