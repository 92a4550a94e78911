using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.BackupRestore;
using Calleno.OpenCNC;
using ICSharpCode.SharpZipLib.Zip;
using NUnit.Framework;

namespace Calleno.Tests.CncMonSystem
{
    /// <summary>Backup (Scr_Backup with Scr_SelectItem), restore (Scr_Restore) and the automatic backup between the disks (AB).</summary>
    [TestFixture]
    public class BackupRestoreTest
    {
        private Backgnd m_Backgnd;

        [SetUp]
        public void Build()
        {
            Directory.CreateDirectory("/DiskC/OpenCNC/Ladder");
            Directory.CreateDirectory("/DiskC/OpenCNC/Data");
            Directory.CreateDirectory("/DiskC/OpenCNC/Macro");
            File.WriteAllText("/DiskC/OpenCNC/Macro/O9001", "%\nO9001\nM99\n%\n");
            File.WriteAllText("/DiskC/OpenCNC/Ladder/cnc.lad", "C0N01:I005|-|C1N05:O010\n");
            File.WriteAllText("/DiskC/OpenCNC/Data/param.dat", "P1=5\n");
            foreach (string f in Directory.GetFiles("/USBDisk", "*.zip"))
                File.Delete(f);
            Cnc.Param[3213] = 1;
            Machine.Param.Refresh();
            m_Backgnd = new Backgnd();
        }

        [TearDown]
        public void Close()
        {
            m_Backgnd.Dispose();
            Cnc.State.CncStatus = Cnc.ECncStatus.Ready;
            Cnc.Param[3213] = 0;
            Machine.Param.Refresh();
        }

        [Test]
        public void Backup_OfTheChosenItems_ToTheUsbDisk_NotWhileTheMachineRuns()
        {
            Scr_Backup backup = m_Backgnd.Add(new Scr_Backup());
            m_Backgnd.Do("DoShowSelectItem");
            // F1: the items chosen (all that the controller holds), then on to the place
            m_Backgnd.Active.On_KeyDown(this, new KeyEventArgs(Keys.F1));
            Dialogs.AnswerClick("Btn_Ok");
            m_Backgnd.Do("DoSelectBackupLoc");
            TextBox[] boxes = Boxes(backup);
            boxes[0].Text = "M1";
            Backgnd.Key(boxes[0], Keys.Return);
            boxes[1].Text = "before the update";
            Backgnd.Key(boxes[1], Keys.Return);

            Cnc.State.CncStatus = Cnc.ECncStatus.CycleStart;
            Dialogs.Answer(DialogResult.OK);
            m_Backgnd.Do("DoBackSys");
            Assert.AreEqual(0, Directory.GetFiles("/USBDisk", "*.zip").Length);
            Cnc.State.CncStatus = Cnc.ECncStatus.Ready;
            Dialogs.Answer(DialogResult.OK);
            m_Backgnd.Do("DoBackSys");

            StringAssert.Contains("MMI::Setup::Backup::CNCStateCheck", Dialogs.Seen[1]);
            StringAssert.Contains("MMI::Setup::BackupSuccess", Dialogs.Seen[2], string.Join("\n", Dialogs.Seen.ToArray()));
            string[] zips = Directory.GetFiles("/USBDisk", "M1_MB_*.zip");
            Assert.AreEqual(1, zips.Length);
            using (ZipFile zip = new ZipFile(zips[0]))
            {
                StringAssert.StartsWith("before the update#", zip.ZipFileComment);
                List<string> names = new List<string>();
                foreach (ZipEntry e in zip)
                    names.Add(e.Name.Replace('\\', '/'));
                CollectionAssert.Contains(names, "Ladder/cnc.lad");
                CollectionAssert.Contains(names, "Parameter/param.dat");
                CollectionAssert.Contains(names, "Macro/O9001");
                CollectionAssert.Contains(names, "OpenInstallerConfigurationFile.xml");
            }
        }

        /// <summary>The file name and comment boxes of the item screen.</summary>
        private static TextBox[] Boxes(Control screen)
        {
            Scr_SelectItem select = Backgnd.Find<Scr_SelectItem>(screen);
            List<TextBox> boxes = new List<TextBox>();
            foreach (Control c in select.Controls)
                if (c is TextBox)
                    boxes.Add((TextBox)c);
            return boxes.ToArray();
        }

        [Test]
        public void Restore_OfTheChosenItems_HandsThePackageToTheInstaller_NotAFileWhoseCrcIsWrong()
        {
            string szZip = Zip("/USBDisk/M1_MB_CRC.zip", "before#");
            File.Copy(szZip, "/USBDisk/M2_MB_00000001.zip");
            Scr_Restore restore = m_Backgnd.Add(new Scr_Restore());
            try
            {
                Dialogs.Answer(delegate(Form f) { Dialogs.Type(f, "TxtFileName", "M2_MB_00000001.zip"); });
                Dialogs.Answer(DialogResult.OK);
                m_Backgnd.Do("DoShowRestorePath");
                StringAssert.Contains("MMI::Common::CRCFail", Dialogs.Seen[1]);

                Dialogs.Answer(delegate(Form f) { Dialogs.Type(f, "TxtFileName", Path.GetFileName(szZip)); });
                m_Backgnd.Do("DoShowRestorePath");
                m_Backgnd.Do("DoShowRestoreItem;MoveToNextRestoreItem;DoSelectRestoreItem");
                Dialogs.Answer(DialogResult.OK);
                m_Backgnd.Do("DoRestoreFile");

                StringAssert.Contains("MMI::Setup::InstallSuccess", Dialogs.Seen[3], string.Join("\n", Dialogs.Seen.ToArray()));
                string[] packages = Directory.GetFiles("/DiskC", "package_*.zip");
                Assert.AreEqual(1, packages.Length);
                using (ZipFile zip = new ZipFile(packages[0]))
                {
                    Assert.IsNotNull(zip.GetEntry("DiskC/OpenCNC/Data/param.dat"), Names(zip));
                    Assert.IsNull(zip.GetEntry("DiskC/OpenCNC/Ladder/cnc.lad"), Names(zip));
                    Assert.IsNotNull(zip.GetEntry("OpenInstallerConfigurationFile.xml"), Names(zip));
                }
                StringAssert.Contains(@"<ARGUMENT>\DiskC\" + Path.GetFileName(packages[0]) + "</ARGUMENT>", File.ReadAllText("/DiskC/CEInit.xml"));
            }
            finally
            {
                foreach (string f in Directory.GetFiles("/DiskC", "package_*.zip"))
                    File.Delete(f);
                File.Copy(Path.Combine(TestContext.CurrentContext.TestDirectory, "../../001_Calleno/res/DiskC/CEInit.xml"), "/DiskC/CEInit.xml", true);
            }
        }

        /// <summary>A backup zip as Scr_Backup writes it (the items' folders, a comment), named with its CRC.</summary>
        private static string Zip(string szPath, string szComment)
        {
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(szPath)))
            {
                zip.SetComment(szComment);
                foreach (string[] entry in new string[][] { new string[] { @"Ladder\cnc.lad", "C0N01:I009|-|C1N05:O019\n" },
                    new string[] { @"Parameter\param.dat", "P1=7\n" } })
                {
                    zip.PutNextEntry(new ZipEntry(entry[0]));
                    byte[] bytes = System.Text.Encoding.ASCII.GetBytes(entry[1]);
                    zip.Write(bytes, 0, bytes.Length);
                }
            }
            ICSharpCode.SharpZipLib.Checksum.Crc32 crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();
            crc.Update(File.ReadAllBytes(szPath));
            string szNamed = szPath.Replace("CRC", crc.Value.ToString("X8"));
            File.Move(szPath, szNamed);
            return szNamed;
        }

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
            Directory.CreateDirectory("/DiskA/AB");
            foreach (string f in Directory.GetFiles("/DiskA/AB"))
                File.Delete(f);
            File.Delete("/DiskC/AB/isNeedAutoBackup.txt");
            string szMsg = "";
            Assert.IsTrue(AuthoManager.LogIn("M", "", ref szMsg), szMsg);
            try
            {
                StartAutoBackup();
                Assert.AreEqual(0, Directory.GetFiles("/DiskA/AB", "*.zip").Length);

                m_Backgnd.Add(new Scr_AuthoManager());
                m_Backgnd.Do("ShowAuthorityManager;ShowMultiUserRights;DoAddUser");
                Assert.IsTrue(File.Exists("/DiskC/AB/isNeedAutoBackup.txt"));
                StartAutoBackup();

                Assert.IsFalse(File.Exists("/DiskC/AB/isNeedAutoBackup.txt"));
                string[] zips = Directory.GetFiles("/DiskA/AB", "00000000_*_AB_*.zip");
                Assert.AreEqual(1, zips.Length);
                using (ZipFile zip = new ZipFile(zips[0]))
                {
                    StringAssert.StartsWith("AutoBackup at: ", zip.ZipFileComment);
                    Assert.IsNotNull(zip.GetEntry("DiskC/OpenCNC/Ladder/cnc.lad"), Names(zip));
                    Assert.IsNotNull(zip.GetEntry("DiskC/OpenCNC/Macro/O9001"), Names(zip));
                    Assert.IsNotNull(zip.GetEntry("DiskC/OpenCNC/Data/Autho.xml"), Names(zip));
                }
            }
            finally
            {
                File.Delete("/DiskC/OpenCNC/Data/Autho.xml");
                AuthoManager.Init();
            }
        }

        /// <summary>The auto backup as CncMon starts it (FrmBackgnd.RunAutoBackup), waited for.</summary>
        private static void StartAutoBackup()
        {
            System.Threading.Thread thread = new System.Threading.Thread(AB.DoAutoBackup);
            thread.IsBackground = true;
            thread.Start();
            while (!thread.Join(20))
                Application.DoEvents();
        }
    }
}
