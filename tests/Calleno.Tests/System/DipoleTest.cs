using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.Dipole;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.CncMonSystem
{
    /// <summary>
    /// The remote kernel's settings (Scr_ClientConf), the local kernel server (Scr_ServerConf starting
    /// OCAPIServer_WinCE.exe, reached on loopback) and its log (Scr_DipoleLog).
    /// </summary>
    [TestFixture]
    public class DipoleTest
    {
        private Backgnd m_Backgnd;

        [SetUp]
        public void Build()
        {
            m_Backgnd = new Backgnd();
        }

        [TearDown]
        public void Close()
        {
            m_Backgnd.Dispose();
            string res = Path.Combine(TestContext.CurrentContext.TestDirectory, "../../001_Calleno/res/DiskC/");
            File.Copy(res + "Shared/Dotnet/DipoleSettings.xml", "/DiskC/Shared/Dotnet/DipoleSettings.xml", true);
        }

        [Test]
        public void RemoteKernel_SettingsWrittenForTheNextStart_AndUndone_NotWithoutAnAddress()
        {
            const string SETTINGS = "/DiskC/OCRes/Common/DipoleSettings.xml";
            string szSettings = File.ReadAllText(SETTINGS);
            Scr_ClientConf client = m_Backgnd.Add(new Scr_ClientConf());
            m_Backgnd.Do("DoConnectRemoteServer");
            OCBrowser page = Backgnd.Find<OCBrowser>(client);
            Assert.AreEqual("127.0.0.1", page.ComponentProperty["Inp_ServerIP.Value"]);

            m_Backgnd.Edit(page, "Inp_ServerIP", "");
            Dialogs.Answer(DialogResult.OK);
            m_Backgnd.Do("DoRemoteConnect");
            StringAssert.Contains("Browser::RemoteConnSet::UnSetRemoteKernelIp", Dialogs.Seen[0]);
            Assert.AreEqual(szSettings, File.ReadAllText(SETTINGS));

            m_Backgnd.Edit(page, "Inp_ServerIP", "localhost");
            m_Backgnd.Edit(page, "Inp_ErrRetry", "5");
            Dialogs.Answer(DialogResult.OK);
            m_Backgnd.Do("DoRemoteConnect");
            string szWritten = File.ReadAllText(SETTINGS);
            StringAssert.Contains("<TransferMode>1</TransferMode>", szWritten);
            StringAssert.Contains("<ServerIP>localhost</ServerIP>", szWritten);
            StringAssert.Contains("<RetryMax>5</RetryMax>", szWritten);

            m_Backgnd.Do("DoUndo");
            szWritten = File.ReadAllText(SETTINGS);
            StringAssert.Contains("<TransferMode>0</TransferMode>", szWritten);
            StringAssert.Contains("<ServerIP>127.0.0.1</ServerIP>", szWritten);
            StringAssert.Contains("<RetryMax>3</RetryMax>", szWritten);
        }

        [Test]
        public void KernelServer_SetAndStartedOnLoopback_ItsLogShown_NotBeforeThereIsOne()
        {
            File.Delete("/DiskC/ServLOG.txt");
            Scr_ServerConf server = m_Backgnd.Add(new Scr_ServerConf());
            Scr_DipoleLog log = m_Backgnd.Add(new Scr_DipoleLog());
            Dialogs.Answer(DialogResult.OK);
            m_Backgnd.Do("DoDipoleLog");
            StringAssert.Contains("DipoleLog::FileNotFound", Dialogs.Seen[0]);

            m_Backgnd.Do("DoConnectKernelServer");
            m_Backgnd.Edit(Backgnd.Find<OCBrowser>(server), "Inp_TimeOut", "5000");
            m_Backgnd.Do("DoSetKernelServ");
            StringAssert.Contains("<TimeOut>5000</TimeOut>", File.ReadAllText("/DiskC/Shared/Dotnet/DipoleSettings.xml"));

            Dialogs.Answer(DialogResult.OK);
            m_Backgnd.Do("DoStartKernelServer");
            try
            {
                StringAssert.Contains("Browser::KernelParamSet::ServerStart", Dialogs.Seen[1]);
                Assert.IsTrue(Wait(delegate { return Accepts(5566); }), "the server takes no connection on loopback");

                m_Backgnd.Do("DoDipoleLog");
                Assert.AreSame(log, m_Backgnd.Active);
                OCText text = Backgnd.Find<OCText>(log);
                Assert.IsTrue(Wait(delegate { return text.Text.Contains("] Server start"); }), text.Text);
            }
            finally
            {
                StopServer();
            }
        }

        [Test]
        public void ConnectionLost_TheOperatorTurnsToTheRemoteKernel()
        {
            const string SETTINGS = "/DiskC/OCRes/Common/DipoleSettings.xml";
            Frm_ClientErrorConf lost = new Frm_ClientErrorConf();
            lost.setPromptMsg("connection lost");
            Dialogs.Answer(delegate(Form f)
            {
                Dialogs.Field<TextBox>(f, "m_tbKernelIP").Text = "localhost";
                Dialogs.Field<Button>(f, "m_btRemoteKernel").PerformClick();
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
                Scr_ClientConf.ConfigFile.SetConfigNodeValue("TransferMode", "0");
                Scr_ClientConf.ConfigFile.SetConfigNodeValue("ServerIP", "127.0.0.1");
            }
        }

        private static bool Wait(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!done())
            {
                if (DateTime.Now > end)
                    return false;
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
            int nSelf = Process.GetCurrentProcess().Id;
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                int nPid;
                if (!int.TryParse(Path.GetFileName(dir), out nPid))
                    continue;
                try
                {
                    string[] stat = File.ReadAllText(dir + "/stat").Split(')')[1].Trim().Split(' ');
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
