/*
 * Drives the System Manager's backup and restore screens with key presses and checks what lands on
 * disk: a zip on the USB disk for a backup, a package on DiskC and its path in CEInit.xml for a
 * restore, and archives under DiskA/AB for the automatic backup. Build gives every test the same
 * DiskC items and an empty set of USB zips. Close resets the machine status and P3213. Tests that
 * press BackupSys or RestoreFile while the status is CycleStart assert that nothing is written.
 * Zip builds restore input by hand and puts the CRC32 of its own bytes in the file name.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.BackupRestore;
using Calleno.OpenCNC;
using ICSharpCode.SharpZipLib.Zip;
using NUnit.Framework;

namespace Calleno.Tests.SystemJobs
{
    /// <summary>Backup (Scr_Backup with Scr_SelectItem), restore (Scr_Restore) and the automatic backup between the disks (AB).</summary>
    [TestFixture]
    public class BackupRestoreTest
    {
        [SetUp]
        public void Build()
        {
            // One file in each item folder gives a backup something under Ladder, Data and Macro,
            // which the first backup test looks for in the zip.
            Directory.CreateDirectory("/DiskC/OpenCNC/Ladder");
            Directory.CreateDirectory("/DiskC/OpenCNC/Data");
            Directory.CreateDirectory("/DiskC/OpenCNC/Macro");
            File.WriteAllText("/DiskC/OpenCNC/Macro/O9001", "%\nO9001\nM99\n%\n");
            File.WriteAllText("/DiskC/OpenCNC/Ladder/cnc.lad", "C0N01:I005|-|C1N05:O010\n");
            File.WriteAllText("/DiskC/OpenCNC/Data/param.dat", "P1=5\n");
            // Old zips are removed so the zip counts on the USB disk start from zero in each test.
            foreach (string f in Directory.GetFiles("/USBDisk", "*.zip"))
                File.Delete(f);
            // P3213 is set to 1 and Machine.Param is refreshed before the screens are used; Close
            // sets it back to 0 the same way.
            Cnc.Param[3213] = 1;
            Machine.Param.Refresh();
            Op.Start();
        }

        [TearDown]
        public void Close()
        {
            // The status goes back to Ready here as well, so a test that fails after setting
            // CycleStart does not leave later tests refused by the state check.
            Cnc.State.CncStatus = Cnc.ECncStatus.Ready;
            Cnc.Param[3213] = 0;
            Machine.Param.Refresh();
        }

        [Test]
        public void Backup_OfTheChosenItems_ToTheUsbDisk_NotWhileTheMachineRuns()
        {
            MainWindow.Press("SystemManager", "Backup");
            Assert.IsInstanceOf<Scr_Backup>(MainWindow.Active);
            // OK: the items chosen (all that the controller holds), then the place (the dialog's OK)
            Op.OnNextWindow(Op.Ok);
            MainWindow.Press("OK");
            // Boxes returns the item screen's text boxes in Controls order: the first is the file
            // name and the second the comment.
            Assert.AreEqual("SelectItem_FileName", MainWindow.Bar.ActiveFenu);
            TextBox[] boxes = Boxes();
            // The file name M1 becomes the zip's prefix, checked below as M1_MB_*.zip.
            boxes[0].Text = "M1";
            MainWindow.Press("OK");
            // This text becomes the start of the zip comment, which the backup follows with '#'
            // and more, hence StartsWith below.
            boxes[1].Text = "before the update";
            MainWindow.Press("OK");
            Assert.AreEqual("SelectItem_BackupCompelete", MainWindow.Bar.ActiveFenu);

            // With the status CycleStart, BackupSys must write no zip. The status is set back to
            // Ready for the second press.
            Cnc.State.CncStatus = Cnc.ECncStatus.CycleStart;
            MainWindow.Press("BackupSys");
            Assert.AreEqual(0, Directory.GetFiles("/USBDisk", "*.zip").Length);
            Cnc.State.CncStatus = Cnc.ECncStatus.Ready;
            MainWindow.Press("BackupSys");

            // The refused press and the successful one each leave a message, in that order: the
            // state check first, then the success.
            Op.WaitMessages(2);
            StringAssert.Contains("MMI::Setup::Backup::CNCStateCheck", MainWindow.Messages[0]);
            StringAssert.Contains("MMI::Setup::BackupSuccess", MainWindow.Messages[1]);
            string[] zips = Directory.GetFiles("/USBDisk", "M1_MB_*.zip");
            Assert.AreEqual(1, zips.Length);
            using (ZipFile zip = new ZipFile(zips[0]))
            {
                StringAssert.StartsWith("before the update#", zip.ZipFileComment);
                List<string> names = new List<string>();
                // Entry names are normalised from backslashes to slashes, the separator that
                // backup entries use, as the Zip helper below also shows.
                foreach (ZipEntry e in zip)
                    names.Add(e.Name.Replace('\\', '/'));
                CollectionAssert.Contains(names, "Ladder/cnc.lad");
                // The Data folder's file is stored under Parameter in the zip, not under Data.
                CollectionAssert.Contains(names, "Parameter/param.dat");
                CollectionAssert.Contains(names, "Macro/O9001");
            }
        }

        [Test]
        public void Backup_OfAControllerWithoutItsMacroFolder_Succeeds()
        {
            // Without the Macro folder the backup must still succeed. The comment box is left
            // empty, since OK, OK, BackupSys are pressed in one call.
            Directory.Delete("/DiskC/OpenCNC/Macro", true);
            MainWindow.Press("SystemManager", "Backup");
            Op.OnNextWindow(Op.Ok);
            MainWindow.Press("OK");
            Boxes()[0].Text = "M3";
            MainWindow.Press("OK", "OK", "BackupSys");

            Op.WaitMessages(1);
            StringAssert.Contains("MMI::Setup::BackupSuccess", MainWindow.Messages[0]);
            Assert.AreEqual(1, Directory.GetFiles("/USBDisk", "M3_MB_*.zip").Length);
        }

        /// <summary>The file name and comment boxes of the item screen.</summary>
        private static TextBox[] Boxes()
        {
            // Only the item screen's direct children are searched, so a TextBox nested inside a
            // panel would not be listed.
            Scr_SelectItem select = MainWindow.Find<Scr_SelectItem>(MainWindow.Active);
            List<TextBox> boxes = new List<TextBox>();
            foreach (Control c in select.Controls)
                if (c is TextBox)
                    boxes.Add((TextBox)c);
            return boxes.ToArray();
        }

        [Test]
        public void Restore_OfTheChosenItems_HandsThePackageToTheInstaller_NotAFileWhoseCrcIsWrong()
        {
            // The copy keeps the same bytes under a name whose number does not match their CRC, so
            // choosing it gives CRCFail.
            string szZip = Zip("/USBDisk/M1_MB_CRC.zip", "before#");
            File.Copy(szZip, "/USBDisk/M2_MB_00000001.zip");
            try
            {
                MainWindow.Press("SystemManager", "Restore");
                Op.OnNextWindow(delegate(Form f) { Op.Open(f, "M2_MB_00000001.zip"); });
                MainWindow.Press("File");
                Op.WaitMessages(1);
                StringAssert.Contains("MMI::Common::CRCFail", MainWindow.Messages[0]);
                // the screen presses Esc itself (KEYCODE_ESC), and F1 (Items) once a file is taken
                Assert.IsTrue(MainWindow.PumpUntil(delegate { return MainWindow.Bar.ActiveFenu == "Restore"; }, 3000), MainWindow.Bar.ActiveFenu);

                // The correctly named zip is chosen next, and the bar must reach RestoreItem
                // within 3 seconds.
                Op.OnNextWindow(delegate(Form f) { Op.Open(f, Path.GetFileName(szZip)); });
                MainWindow.Press("File");
                Assert.IsTrue(MainWindow.PumpUntil(delegate { return MainWindow.Bar.ActiveFenu == "RestoreItem"; }, 3000), MainWindow.Bar.ActiveFenu);
                // The zip holds the Ladder and Parameter items. NextItem and Select take only the
                // second, so the package below holds Data/param.dat and no Ladder/cnc.lad.
                MainWindow.Press("NextItem", "Select", "Time");
                Assert.AreEqual("True", Op.Page().ComponentProperty["Lab_TotalTimeHint.Visible"]);
                MainWindow.Press("RestoreFile");

                // Messages were not cleared after the CRC failure, so that message is still first
                // and InstallSuccess is the second.
                Op.WaitMessages(2);
                StringAssert.Contains("MMI::Setup::InstallSuccess", MainWindow.Messages[1]);
                // The package's entries are full paths under DiskC, so the zip's Parameter entry
                // comes back as DiskC/OpenCNC/Data/param.dat.
                string[] packages = Directory.GetFiles("/DiskC", "package_*.zip");
                Assert.AreEqual(1, packages.Length);
                using (ZipFile zip = new ZipFile(packages[0]))
                {
                    Assert.IsNotNull(zip.GetEntry("DiskC/OpenCNC/Data/param.dat"), Names(zip));
                    Assert.IsNull(zip.GetEntry("DiskC/OpenCNC/Ladder/cnc.lad"), Names(zip));
                }
                // CEInit.xml is rewritten to name the package as a backslash path argument.
                StringAssert.Contains(@"<ARGUMENT>\DiskC\" + Path.GetFileName(packages[0]) + "</ARGUMENT>", File.ReadAllText("/DiskC/CEInit.xml"));
            }
            finally
            {
                // The packages are deleted and CEInit.xml is copied back from the resources,
                // whatever the outcome, because the restore rewrote it.
                foreach (string f in Directory.GetFiles("/DiskC", "package_*.zip"))
                    File.Delete(f);
                File.Copy(Path.Combine(TestContext.CurrentContext.TestDirectory, "../../001_Calleno/res/DiskC/CEInit.xml"), "/DiskC/CEInit.xml", true);
            }
        }

        [Test]
        public void Restore_WhileTheMachineRuns_IsNotDone()
        {
            string szZip = Zip("/USBDisk/M1_MB_CRC.zip", "before#");
            MainWindow.Press("SystemManager", "Restore");
            Op.OnNextWindow(delegate(Form f) { Op.Open(f, Path.GetFileName(szZip)); });
            MainWindow.Press("File");
            Assert.IsTrue(MainWindow.PumpUntil(delegate { return MainWindow.Bar.ActiveFenu == "RestoreItem"; }, 3000), MainWindow.Bar.ActiveFenu);
            MainWindow.Press("NextItem", "Select");
            // CycleStart is set only after the item is chosen, so the final RestoreFile press
            // alone meets the state check and no package is written.
            Cnc.State.CncStatus = Cnc.ECncStatus.CycleStart;
            MainWindow.Press("RestoreFile");

            Op.WaitMessages(1);
            StringAssert.Contains("MMI::Setup::Install::CNCStateCheck", MainWindow.Messages[0]);
            Assert.AreEqual(0, Directory.GetFiles("/DiskC", "package_*.zip").Length);
        }

        /// <summary>A backup zip as Scr_Backup writes it (the installer's configuration, the items' folders, a comment), named with its CRC.</summary>
        private static string Zip(string szPath, string szComment)
        {
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(szPath)))
            {
                // The comment "before#" follows the backup's form of text then '#'.
                zip.SetComment(szComment);
                // Entries use backslash paths and include the installer's configuration file.
                // Their contents differ from the DiskC files (I009/O019, P1=7).
                foreach (string[] entry in new string[][] { new string[] { "OpenInstallerConfigurationFile.xml", "<OpenInstaller />" },
                    new string[] { @"Ladder\cnc.lad", "C0N01:I009|-|C1N05:O019\n" },
                    new string[] { @"Parameter\param.dat", "P1=7\n" } })
                {
                    zip.PutNextEntry(new ZipEntry(entry[0]));
                    byte[] bytes = System.Text.Encoding.ASCII.GetBytes(entry[1]);
                    zip.Write(bytes, 0, bytes.Length);
                }
            }
            // The CRC is taken over the whole file once the using block has closed it, so the
            // comment and directory are covered too. ToString("X8") gives eight upper-case hex
            // digits: "/USBDisk/M1_MB_CRC.zip" becomes "/USBDisk/M1_MB_" plus those digits plus
            // ".zip".
            ICSharpCode.SharpZipLib.Checksum.Crc32 crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();
            crc.Update(File.ReadAllBytes(szPath));
            string szNamed = szPath.Replace("CRC", crc.Value.ToString("X8"));
            File.Move(szPath, szNamed);
            return szNamed;
        }

        /// <summary>
        /// The joined entry names serve as the assertion message, so a failed GetEntry check shows
        /// what the zip held.
        /// </summary>
        private static string Names(ZipFile zip)
        {
            List<string> names = new List<string>();
            foreach (ZipEntry e in zip)
                names.Add(e.Name);
            return string.Join(", ", names.ToArray());
        }

        [Test]
        public void AutoBackup_AtTheNextStart_CopiesDiskCToDiskA_OnlyWhenAJobAskedForIt()
        {
            // DiskA/AB is emptied and the flag file removed, so the first run has no request and
            // must write nothing.
            Directory.CreateDirectory("/DiskA/AB");
            foreach (string f in Directory.GetFiles("/DiskA/AB"))
                File.Delete(f);
            File.Delete("/DiskC/AB/isNeedAutoBackup.txt");
            Op.WriteUsers();
            string szMsg = "";
            // szMsg is filled by LogIn through ref and becomes the failure message if the login is
            // refused.
            Assert.IsTrue(AuthoManager.LogIn("M", "mk", ref szMsg), szMsg);
            try
            {
                StartAutoBackup();
                Assert.AreEqual(0, Directory.GetFiles("/DiskA/AB", "*.zip").Length);

                // Adding a user is a job that asks for an automatic backup: the flag file must
                // exist afterwards.
                MainWindow.Press("SystemManager", "AuthorityManager", "Manager", "MultiUser", "Add");
                Assert.IsTrue(File.Exists("/DiskC/AB/isNeedAutoBackup.txt"));
                // This run takes the flag: it deletes the flag file and writes exactly one archive
                // named 00000000_*_AB_*.zip.
                StartAutoBackup();

                Assert.IsFalse(File.Exists("/DiskC/AB/isNeedAutoBackup.txt"));
                string[] zips = Directory.GetFiles("/DiskA/AB", "00000000_*_AB_*.zip");
                Assert.AreEqual(1, zips.Length);
                using (ZipFile zip = new ZipFile(zips[0]))
                {
                    StringAssert.StartsWith("AutoBackup at: ", zip.ZipFileComment);
                    Assert.IsNotNull(zip.GetEntry("DiskC/OpenCNC/Ladder/cnc.lad"), Names(zip));
                    Assert.IsNotNull(zip.GetEntry("DiskC/OpenCNC/Macro/O9001"), Names(zip));
                    // Autho.xml is in the archive, the user data from the Add above.
                    Assert.IsNotNull(zip.GetEntry("DiskC/OpenCNC/Data/Autho.xml"), Names(zip));
                }
            }
            finally
            {
                // Logging out, deleting the file at Op.AUTHO and re-initialising the manager keep
                // the added user out of later tests.
                AuthoManager.LogOut();
                File.Delete(Op.AUTHO);
                AuthoManager.Init();
            }
        }

        [Test]
        public void AutoBackup_OfDiskC_ReplacesItsOldArchive_AndKeepsTheOCResArchive()
        {
            Directory.CreateDirectory("/DiskA/AB");
            foreach (string f in Directory.GetFiles("/DiskA/AB"))
                File.Delete(f);
            // Two old archives exist first: a DiskC one and one whose name carries _AB_OCRes_,
            // which the same pattern also matches.
            File.WriteAllText("/DiskA/AB/00000000_20200101_AB_12345678.zip", "");
            File.WriteAllText("/DiskA/AB/00000000_20200101_AB_OCRes_12345678.zip", "");
            AB.DiskC_CreateFlag();
            StartAutoBackup();

            Assert.IsFalse(File.Exists("/DiskA/AB/00000000_20200101_AB_12345678.zip"));
            Assert.IsTrue(File.Exists("/DiskA/AB/00000000_20200101_AB_OCRes_12345678.zip"));
            // Two files remain: the new DiskC archive replaces the old one, and the OCRes archive
            // is kept.
            Assert.AreEqual(2, Directory.GetFiles("/DiskA/AB", "00000000_*_AB_*.zip").Length);
        }

        /// <summary>The auto backup as CncMon starts it (FrmBackgnd.RunAutoBackup), waited for.</summary>
        private static void StartAutoBackup()
        {
            // A background thread does not keep the process alive if it never ends.
            System.Threading.Thread thread = new System.Threading.Thread(AB.DoAutoBackup);
            thread.IsBackground = true;
            thread.Start();
            // Waiting in 20 ms slices with DoEvents between them keeps the test thread handling
            // window messages while the backup runs.
            while (!thread.Join(20))
                Application.DoEvents();
        }
    }
}
