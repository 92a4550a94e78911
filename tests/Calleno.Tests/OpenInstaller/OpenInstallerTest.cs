/*
 * Builds small CRC-signed installer packages in a per-test temp directory and runs them through
 * OpenInstaller. The tests check unpacking, registry values, deletion of the package, refusal on a
 * bad CRC, the packer's round trip, file CRCs and the Dipole progress service on TCP port 2222.
 * MakePackage writes the configuration XML and two payload files under DiskT, packs them under
 * relative names and renames the zip with its CRC signature. An install test then calls
 * ProcessOption with the package path and a second argument, and StartInstall has finished its
 * work by the time the asserts after it run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using NUnit.Framework;
using OpenNETCF.Win32;
using SYMERIX.OpenInstaller;
using SYMERIX.OpenInstaller.Dipole;
using SYMERIX.OpenInstaller.Packing;

namespace Calleno.Tests.OpenInstaller
{
    // The installer's jobs, run under `start --run` (the device's disks and the coredll stand-ins).
    [TestFixture]
    public class OpenInstallerTest
    {
        private string _dir;

        [SetUp]
        public void SetUp()
        {
            // Each test gets a fresh directory, which TearDown removes with everything in it.
            _dir = Path.Combine(Path.GetTempPath(), "oitest_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(_dir, "DiskT"));
        }

        [TearDown]
        public void TearDown()
        {
            Directory.Delete(_dir, true);
        }

        private string Write(string relative, string text)
        {
            string path = Path.Combine(_dir, relative);
            // The parent directories are created first, so a relative path such as
            // "DiskT/sub/b.txt" can be written in one call.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        // A package as the MMI makes it: config plus payload under a Directory source, CRC-signed.
        private string MakePackage(string config)
        {
            Write("OpenInstallerConfigurationFile.xml", config);
            Write("DiskT/a.txt", "payload a");
            Write("DiskT/sub/b.txt", "payload bb");
            string zip = Path.Combine(_dir, "package_new.zip");
            string cwd = Environment.CurrentDirectory;
            // Packer gets relative names, so the current directory is switched to _dir for the
            // call. The finally block restores it even if packing throws.
            Environment.CurrentDirectory = _dir;
            try
            {
                new Packer().Packing(zip, new string[] { "OpenInstallerConfigurationFile.xml", "DiskT/a.txt", "DiskT/sub/b.txt" });
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
            // SetCrc32Signature returns the package's new file name, which is combined with _dir;
            // Path.Combine returns it unchanged if it is already rooted.
            return Path.Combine(_dir, PackageInfo.SetCrc32Signature(zip));
        }

        [Test]
        public void Install_UnpacksSetsRegistryDeletesPackage()
        {
            string dest = Path.Combine(_dir, "dest");
            // A unique subkey per run keeps tests from meeting each other's registry values; the
            // test deletes it at the end.
            string subkey = @"SOFTWARE\OITest" + Guid.NewGuid().ToString("N");
            string package = MakePackage(
                "<?xml version=\"1.0\"?>\n<OpenInstaller>\n" +
                "  <Install name=\"Test\" version=\"T_1.2.3.4\">\n" +
                "    <Directory source=\"DiskT\" destination=\"" + dest + "\" recursive=\"True\" />\n" +
                "  </Install>\n  <WindowsRegistry>\n" +
                "    <RegValue key=\"HKEY_LOCAL_MACHINE\" subkey=\"" + subkey + "\" name=\"N\" type=\"DWORD\" value=\"42\" action=\"SetValue\" />\n" +
                "  </WindowsRegistry>\n</OpenInstaller>\n");
            SYMERIX.OpenInstaller.OpenInstaller installer = new SYMERIX.OpenInstaller.OpenInstaller();
            List<int> progress = new List<int>();
            string loaded = null;
            installer.ProgressChanged += delegate(object s, ProgressChangedEventArgs e) { progress.Add(e.Progress); };
            // LoadPackageCompleted reports the name and version attributes of the Install element.
            installer.LoadPackageCompleted += delegate(object s, LoadPackageCompletedEventArgs e) { loaded = e.Name + " " + e.Version; };

            Assert.IsTrue(installer.ProcessOption(new string[] { package, "/bin/true" }));
            installer.StartInstall();

            Assert.AreEqual("Test T_1.2.3.4", loaded);
            Assert.AreEqual("payload bb", File.ReadAllText(Path.Combine(dest, "sub/b.txt")));
            // The last progress report must be 100, and a finished install deletes the package
            // file.
            Assert.AreEqual(100, progress[progress.Count - 1]);
            Assert.IsFalse(File.Exists(package));
            RegistryKey key = Registry.LocalMachine.OpenSubKey(subkey);
            Assert.AreEqual("DWORD", key.GetType("N"));
            // The DWORD value reads back as a uint, 42u, not as an int.
            Assert.AreEqual(42u, key.GetValue("N"));
            key.Close();
            Registry.LocalMachine.DeleteSubKey(subkey);
        }

        [Test]
        public void RegistryDump_OfABinaryValue_InstallsBack()
        {
            string subkey = @"SOFTWARE\OITest" + Guid.NewGuid().ToString("N");
            RegistryKey key = Registry.LocalMachine.CreateSubKey(subkey);
            key.SetValue("B", new byte[] { 0x0A, 0xFF, 0x10 });
            key.Close();
            // The dump of the subkey's values is XML that goes into a package configuration as it
            // is. The key is deleted before the install, so a value found afterwards can only come
            // from the package.
            string dump = Registry.DumpPrdMMIResRegistry(new System.Xml.XmlDocument(), subkey).OuterXml;
            Registry.LocalMachine.DeleteSubKey(subkey);
            string package = MakePackage("<OpenInstaller>\n  <Install name=\"Test\" />\n  " + dump + "\n</OpenInstaller>\n");
            SYMERIX.OpenInstaller.OpenInstaller installer = new SYMERIX.OpenInstaller.OpenInstaller();

            Assert.IsTrue(installer.ProcessOption(new string[] { package, "/bin/true" }));
            installer.StartInstall();

            key = Registry.LocalMachine.OpenSubKey(subkey);
            // NUnit compares arrays element by element, so all three bytes must come back
            // unchanged.
            Assert.AreEqual(new byte[] { 0x0A, 0xFF, 0x10 }, key.GetValue("B"));
            key.Close();
            Registry.LocalMachine.DeleteSubKey(subkey);
        }

        [Test]
        public void CorruptPackage_IsRefused()
        {
            string package = MakePackage("<OpenInstaller><Install name=\"Test\" /></OpenInstaller>");
            string wrong = Path.Combine(_dir, "package_deadbeef.zip");
            // The copy has the same content under a name carrying another signature. The check can
            // therefore only fail by comparing the file's CRC with its name.
            File.Copy(package, wrong);

            Assert.IsTrue(PackageInfo.CheckCrc32Signature(package));
            Assert.IsFalse(PackageInfo.CheckCrc32Signature(wrong));
            // Constructing a PackageInfo for a package whose signature fails throws
            // PackageCrc32Exception.
            Assert.Throws<PackageCrc32Exception>(delegate { new PackageInfo(wrong); });
        }

        [Test]
        public void PackAndUnpack_RoundTrip()
        {
            string package = MakePackage("<OpenInstaller />");
            Packer packer = new Packer();
            string dest = Path.Combine(_dir, "out");

            // Extracts the DiskT entries recursively into dest, dropping the DiskT prefix: a.txt
            // and sub/b.txt land at dest/a.txt and dest/sub/b.txt.
            packer.UnpackingDirectory(package, "DiskT", dest, true);
            // Extracts a single entry to a path whose directory "one" does not exist yet.
            packer.Unpacking(package, "DiskT/a.txt", Path.Combine(_dir, "one/a.txt"));

            Assert.AreEqual("payload a", File.ReadAllText(Path.Combine(dest, "a.txt")));
            Assert.AreEqual("payload bb", File.ReadAllText(Path.Combine(dest, "sub/b.txt")));
            Assert.AreEqual("payload a", File.ReadAllText(Path.Combine(_dir, "one/a.txt")));
            // The total is the sum of the packed file sizes: the configuration file plus "payload
            // a" (9 bytes) and "payload bb" (10 bytes), and 9 + 10 = 19.
            Assert.AreEqual(new FileInfo(Path.Combine(_dir, "OpenInstallerConfigurationFile.xml")).Length + 19, packer.GetTotalFileSize(package));
        }

        [Test]
        public void Crc32_OfAFile()
        {
            // 0xCBF43926 is the standard CRC-32 check value of the ASCII text "123456789". A
            // missing file gives 0 rather than an exception.
            Assert.AreEqual(0xCBF43926L, FileCrc32.GetFileCrc32(Write("check.txt", "123456789")));
            Assert.AreEqual(0L, FileCrc32.GetFileCrc32(Path.Combine(_dir, "missing.txt")));
        }

        [Test]
        public void DipolePdu_AnErrorCode_IsAnswered()
        {
            // A one-byte PDU, 0x80, is parsed and serialized back to that same single byte.
            Assert.AreEqual("80", BitConverter.ToString(InstallerPDU.Parse(new byte[] { 0x80 }, 1).GetBytes()));
        }

        [Test, Timeout(30000)]
        public void DipoleService_ReportsProgressFileAndFinish()
        {
            // The service is reached at the first address of the host name, so the test only runs
            // where that address is loopback.
            IPAddress host = Dns.GetHostEntry(Dns.GetHostName()).AddressList[0];
            if (!IPAddress.IsLoopback(host))
                Assert.Ignore("the host name must resolve to loopback (run in a network namespace)");
            string dest = Path.Combine(_dir, "dest");
            string package = MakePackage("<OpenInstaller>\n <Install name=\"Test\">\n  <Directory source=\"DiskT\" destination=\"" + dest + "\" recursive=\"True\" />\n </Install>\n</OpenInstaller>");
            SYMERIX.OpenInstaller.OpenInstaller installer = new SYMERIX.OpenInstaller.OpenInstaller();
            List<string> replies = new List<string>();
            System.Threading.Thread client = new System.Threading.Thread(delegate()
            {
                using (Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    // Retries the connect every 100 ms while the installer's service is not yet
                    // listening, and gives up after about 100 tries.
                    for (int i = 0; !sock.Connected; i++)
                    {
                        try { sock.Connect(new IPEndPoint(host, 2222)); }
                        catch (SocketException) { if (i > 100) throw; System.Threading.Thread.Sleep(100); }
                    }
                    byte[] reply = new byte[256];
                    int n = 0;
                    // Sends code 0x01 every 50 ms, at most 100 times, until a reply of at least
                    // two bytes has 100 in its second byte. The n < 2 check keeps reply[1] from
                    // being read before it has arrived.
                    for (int i = 0; i < 100 && (n < 2 || reply[1] != 100); i++)
                    {
                        System.Threading.Thread.Sleep(50);
                        sock.Send(new byte[] { 0x01 });
                        n = sock.Receive(reply);
                    }
                    // Then asks once each with 0x01, 0x03 and 0x02, and keeps each reply as hex
                    // text.
                    foreach (byte code in new byte[] { 0x01, 0x03, 0x02 })
                    {
                        sock.Send(new byte[] { code });
                        n = sock.Receive(reply);
                        replies.Add(BitConverter.ToString(reply, 0, n));
                    }
                }
            });
            client.Start();

            // The second argument "DIPOLE" makes the installer answer the client thread over the
            // socket.
            Assert.IsTrue(installer.ProcessOption(new string[] { package, "DIPOLE" }));
            installer.StartInstall();
            client.Join();

            string name = Path.Combine(dest, "sub/b.txt");
            byte[] nameBytes = Encoding.Default.GetBytes(name);
            Assert.AreEqual("01-64", replies[0]);
            // The reply to 0x03 is the code, then a two-byte length (the name's byte count, then
            // 0), then the path of sub/b.txt in Encoding.Default. This expected value only holds
            // for paths shorter than 256 bytes.
            Assert.AreEqual("03-" + BitConverter.ToString(new byte[] { (byte)nameBytes.Length, 0 }) + "-" + BitConverter.ToString(nameBytes), replies[1]);
            Assert.AreEqual("02", replies[2]);
            Assert.IsTrue(File.Exists(name));
        }
    }
}
