/*
 * These tests drive the controller's connection screens by pressing keys on MainWindow and then
 * check what lands on disk, in MainWindow.Messages and on the loopback network. Two settings files
 * are involved: the remote-kernel file under OCRes/Common, and the local-server file under
 * Shared/Dotnet. TearDown copies the shipped local-server file back after every test. Each test
 * puts the remote-kernel file back to local mode itself, either with Undo or through
 * Scr_ClientConf.ConfigFile. The kernel-server test starts a real child process, and its finally
 * block always ends it with StopServer. Wait polls while pumping window messages, so the screens
 * keep working while a test waits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Dipole;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.SystemJobs
{
    /// <summary>
    /// The remote kernel's settings (Scr_ClientConf), the local kernel server (Scr_ServerConf starting
    /// OCAPIServer_WinCE.exe, reached on loopback) and its log (Scr_DipoleLog).
    /// </summary>
    [TestFixture]
    public class DipoleTest
    {
        [SetUp]
        public void Home()
        {
            Op.Start();
        }

        [TearDown]
        public void Close()
        {
            // The resource tree is found relative to the test output directory. The copy
            // overwrites the TimeOut that the kernel-server test writes; passing true keeps
            // File.Copy from throwing when the target exists.
            string res = Path.Combine(TestContext.CurrentContext.TestDirectory, "../../001_Calleno/res/DiskC/");
            File.Copy(res + "Shared/Dotnet/DipoleSettings.xml", "/DiskC/Shared/Dotnet/DipoleSettings.xml", true);
        }

        [Test]
        public void RemoteKernel_SettingsWrittenForTheNextStart_AndUndone_NotWithoutAnAddress()
        {
            const string SETTINGS = "/DiskC/OCRes/Common/DipoleSettings.xml";
            // This is a snapshot taken before any edit, so the attempt with an empty address can
            // be compared with it as whole text.
            string szSettings = File.ReadAllText(SETTINGS);
            // the key shows on a hand-held controller (FrmBackgnd.changeConnSettingBtn, Platform.isHHB)
            MainWindow.Bar.Button["ConnSetting"].Visible = true;
            MainWindow.Press("Parameter", "ConnSetting");
            OCBrowser page = Op.Page();
            // The address box starts at loopback, the same value that Undo later writes back.
            Assert.AreEqual("127.0.0.1", page.ComponentProperty["Inp_ServerIP.Value"]);

            // With an empty address, RemoteConnect must leave the file exactly as it was.
            Op.Edit(page, "Inp_ServerIP", "");
            MainWindow.Press("RemoteConnect");
            Assert.AreEqual(szSettings, File.ReadAllText(SETTINGS));

            // After a host name and a retry count of 5 are entered, RemoteConnect writes
            // TransferMode 1, the host and RetryMax 5 into the file.
            Op.Edit(page, "Inp_ServerIP", "localhost");
            Op.Edit(page, "Inp_ErrRetry", "5");
            MainWindow.Press("RemoteConnect");
            string szWritten = File.ReadAllText(SETTINGS);
            StringAssert.Contains("<TransferMode>1</TransferMode>", szWritten);
            StringAssert.Contains("<ServerIP>localhost</ServerIP>", szWritten);
            StringAssert.Contains("<RetryMax>5</RetryMax>", szWritten);
            // Two messages are awaited, and the first must be the one about unsetting the remote
            // kernel address.
            Op.WaitMessages(2);
            StringAssert.Contains("Browser::RemoteConnSet::UnSetRemoteKernelIp", MainWindow.Messages[0]);

            // Undo writes the local settings back: TransferMode 0 and the loopback address.
            MainWindow.Press("Undo");
            szWritten = File.ReadAllText(SETTINGS);
            StringAssert.Contains("<TransferMode>0</TransferMode>", szWritten);
            StringAssert.Contains("<ServerIP>127.0.0.1</ServerIP>", szWritten);
            MainWindow.Press("Exit");
            Assert.AreNotEqual("ConnSetting", MainWindow.Bar.ActiveFenu);
        }

        [Test]
        public void RemoteKernel_AfterUndo_AConnectWritesTheOriginalSettings()
        {
            const string SETTINGS = "/DiskC/OCRes/Common/DipoleSettings.xml";
            MainWindow.Bar.Button["ConnSetting"].Visible = true;
            MainWindow.Press("Parameter", "ConnSetting");
            OCBrowser page = Op.Page();
            // The edit is undone before any connect, so the box shows loopback again.
            Op.Edit(page, "Inp_ServerIP", "localhost");
            MainWindow.Press("Undo");
            Assert.AreEqual("127.0.0.1", page.ComponentProperty["Inp_ServerIP.Value"]);

            MainWindow.Press("RemoteConnect");
            // The file is read right after the connect. It must hold loopback, not the undone host
            // name.
            string szWritten = File.ReadAllText(SETTINGS);
            Op.WaitMessages(1);
            // A second Undo leaves the remote-kernel file in local mode for the tests that follow.
            MainWindow.Press("Undo");
            StringAssert.Contains("<ServerIP>127.0.0.1</ServerIP>", szWritten);
            MainWindow.Press("Exit");
        }

        [Test]
        public void KernelServer_SetAndStartedOnLoopback_ItsLogShown_NotBeforeThereIsOne()
        {
            // With no log file, the log key only reports FileNotFound and the log screen does not
            // open.
            File.Delete("/DiskC/ServLOG.txt");
            MainWindow.Press("Diagnostic", "DipoleLog");
            Op.WaitMessages(1);
            StringAssert.Contains("DipoleLog::FileNotFound", MainWindow.Messages[0]);
            Assert.IsNotInstanceOf<Scr_DipoleLog>(MainWindow.Active);

            MainWindow.Home();
            MainWindow.Press("Parameter", "KernelServSet");
            // SetKernelServ stores the 5000 timeout in the shared settings file, which TearDown
            // restores.
            Op.Edit(Op.Page(), "Inp_TimeOut", "5000");
            MainWindow.Press("SetKernelServ");
            StringAssert.Contains("<TimeOut>5000</TimeOut>", File.ReadAllText("/DiskC/Shared/Dotnet/DipoleSettings.xml"));
            // A real server process starts here, so everything after it runs in try and StopServer
            // runs even when an assertion fails.
            MainWindow.Press("StartKernelServer");
            try
            {
                Op.WaitMessages(2);
                StringAssert.Contains("Browser::KernelParamSet::ServerStart", MainWindow.Messages[1]);
                // Port 5566 is polled for up to 20 seconds, because the new process needs time
                // before it accepts a connection.
                Assert.IsTrue(Wait(delegate { return Accepts(5566); }), "the server takes no connection on loopback");
                MainWindow.Press("Exit");

                MainWindow.Home();
                MainWindow.Press("Diagnostic", "DipoleLog");
                Assert.IsInstanceOf<Scr_DipoleLog>(MainWindow.Active);
                Assert.AreEqual("DipoleLog", MainWindow.Bar.ActiveFenu);
                OCText text = MainWindow.Find<OCText>(MainWindow.Active);
                // The log text is polled as well, since the start line may appear only after the
                // screen opens. On failure, the text that was seen becomes the message.
                Assert.IsTrue(Wait(delegate { return text.Text.Contains("] Server start"); }), text.Text);
            }
            finally
            {
                StopServer();
            }
        }

        /// <summary>The dialog that the kernel link shows when the connection is lost (not a key's job).</summary>
        [Test]
        public void ConnectionLost_TheOperatorTurnsToTheRemoteKernel()
        {
            const string SETTINGS = "/DiskC/OCRes/Common/DipoleSettings.xml";
            // The dialog is built directly, not through a key, and its prompt is set before it is
            // shown.
            Frm_ClientErrorConf lost = new Frm_ClientErrorConf();
            lost.setPromptMsg("connection lost");
            // ShowDialog blocks, so this handler does the work once the modal window opens. It
            // fills the private address box and clicks the remote-kernel button, which must end
            // the dialog with OK.
            Op.OnNextWindow(delegate(Form f)
            {
                Field<TextBox>(f, "m_tbKernelIP").Text = "localhost";
                Field<Button>(f, "m_btRemoteKernel").PerformClick();
            });
            try
            {
                Assert.AreEqual(DialogResult.OK, lost.ShowDialog());
                string szWritten = File.ReadAllText(SETTINGS);
                StringAssert.Contains("<TransferMode>1</TransferMode>", szWritten);
                StringAssert.Contains("<ServerIP>localhost</ServerIP>", szWritten);
            }
            finally
            {
                lost.Dispose();
                // No Undo is possible on this path, so the remote settings are put back to
                // TransferMode 0 and loopback through the config object itself.
                Scr_ClientConf.ConfigFile.SetConfigNodeValue("TransferMode", "0");
                Scr_ClientConf.ConfigFile.SetConfigNodeValue("ServerIP", "127.0.0.1");
            }
        }

        private static T Field<T>(Form f, string szField)
        {
            // This looks up a private instance field by name. For an unknown name GetField returns
            // null, so the call ends in a NullReferenceException rather than a cast error.
            return (T)f.GetType().GetField(szField, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(f);
        }

        private static bool Wait(Func<bool> done)
        {
            // The deadline is 20 seconds. The method returns true as soon as done() holds and
            // false after the deadline; polling every 100 ms gives about 200 checks at most.
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!done())
            {
                if (DateTime.Now > end)
                    return false;
                // DoEvents lets the UI thread handle its queued messages between checks, so screen
                // updates still happen while the test waits.
                Application.DoEvents();
                System.Threading.Thread.Sleep(100);
            }
            return true;
        }

        private static bool Accepts(int nPort)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    // Connect succeeds only when something listens on the port; a refusal raises
                    // SocketException and yields false. The using block closes the probe
                    // connection at once.
                    client.Connect("127.0.0.1", nPort);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>Ends the server that the screen started: the child of this process running OCAPIServer_WinCE.exe.</summary>
        private static void StopServer()
        {
            // The process id of the test process is the parent id to match; children are found by
            // reading the Linux /proc tree.
            int nSelf = Process.GetCurrentProcess().Id;
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                int nPid;
                if (!int.TryParse(Path.GetFileName(dir), out nPid))
                    continue;
                // A process can exit during the scan, so its stat or cmdline file may vanish. The
                // IOException is swallowed and the scan goes on.
                try
                {
                    // In /proc/<pid>/stat the command name sits in parentheses. After the closing
                    // parenthesis come the state ([0]) and then the parent id ([1]).
                    string[] stat = File.ReadAllText(dir + "/stat").Split(')')[1].Trim().Split(' ');
                    // Only a child of this process whose command line names the kernel server's
                    // executable is killed. Each kill is followed by a wait of up to 10 seconds.
                    if (int.Parse(stat[1]) == nSelf && File.ReadAllText(dir + "/cmdline").Contains("OCAPIServer_WinCE.exe"))
                    {
                        Process p = Process.GetProcessById(nPid);
                        p.Kill();
                        p.WaitForExit(10000);
                    }
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
