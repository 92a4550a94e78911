using System;
using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;
using OpenNETCF.Win32;

namespace Calleno.Tests.CncMonSystem
{
    /// <summary>CncMon's About, system information, date/time/unit and network screens.</summary>
    [TestFixture]
    public class AboutAndSettingsTest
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
        }

        [Test]
        public void About_ShowsTheVersionsAndTheSerialNumber()
        {
            Scr_About about = m_Backgnd.Add(new Scr_About());

            m_Backgnd.Do("DoAbout");

            Assert.AreSame(about, m_Backgnd.Active);
            OCBrowser page = Backgnd.Find<OCBrowser>(about);
            Assert.AreEqual(Ver.Client(), page.ComponentProperty["Lab_MMIVerValue.Caption"]);
            Assert.AreEqual(Ver.Kernel(), page.ComponentProperty["Lab_KernelVerValue.Caption"]);
            Assert.AreEqual("00000000", page.ComponentProperty["Lab_CNCSerialNoInfo.Caption"]);
        }

        [Test]
        public void SystemInfo_ShowsTheOptionsLocked_AndTheOptionSerialAndRestoreKeysAreRefused()
        {
            Scr_SystemInfo info = m_Backgnd.Add(new Scr_SystemInfo());
            m_Backgnd.Do("DoViewSystemInfo");
            OCBrowser page = Backgnd.Find<OCBrowser>(info);

            Assert.AreEqual("MMI::SysInfo::OptionTimeOut", page.ComponentProperty["Val_OptionStatus.Caption"]);
            Assert.AreEqual("01. MMI::SysInfo::Option1", page.ComponentProperty["OptionSet.lbl_Col1[1].Caption"]);
            Assert.AreEqual("128,128,128", page.ComponentProperty["OptionSet.lbl_Col1[1].ForeColor"]);
            m_Backgnd.Active.On_KeyDown(this, new KeyEventArgs(Keys.Next));
            Assert.AreEqual("21. MMI::SysInfo::Option21", page.ComponentProperty["OptionSet.lbl_Col1[1].Caption"]);

            // the option, serial and restore keys, each typed in six parts into the dialog's boxes
            foreach (string action in new string[] { "DoSetOption", "DoSetSerial", "DoSetRestore" })
            {
                Dialogs.Answer(delegate(Form f)
                {
                    string[] parts = { "12345", "67890", "ABCDE", "FGHIJ", "KLMNO", "PQ" };
                    int i = 0;
                    foreach (Control c in Backgnd.Find<Panel>(f).Controls)
                        if (c is TextBox)
                            c.Text = parts[i++];
                    Backgnd.Key(f, Keys.Enter);
                });
                Dialogs.Answer(DialogResult.OK);
                m_Backgnd.Do(action);
            }

            StringAssert.Contains("MMI::SysInfo::SetOption", Dialogs.Seen[0]);
            StringAssert.Contains("MMI::SysInfo::SetSerial", Dialogs.Seen[2]);
            StringAssert.Contains("MMI::SysInfo::SetRestore", Dialogs.Seen[4]);
            for (int i = 1; i < 6; i += 2)
                StringAssert.Contains("MMI::Password::InputError", Dialogs.Seen[i]);
            Assert.AreEqual("128,128,128", page.ComponentProperty["OptionSet.lbl_Col1[1].ForeColor"]);
        }

        [Test]
        public void SystemSet_SetsTheClock_NotToTheThirteenthMonth()
        {
            Scr_SystemSet set = m_Backgnd.Add(new Scr_SystemSet());
            m_Backgnd.Do("DoSystemSet");
            OCBrowser page = Backgnd.Find<OCBrowser>(set);
            short nYear = LocalTime().wYear;
            try
            {
                m_Backgnd.Edit(page, "Inp_DateSetYear", "2031");
                m_Backgnd.Edit(page, "Inp_TimeSetMinute", "7");
                Dialogs.Answer(DialogResult.OK);
                m_Backgnd.Edit(page, "Inp_DateSetMonth", "13");

                Assert.AreEqual(2031, LocalTime().wYear);
                Assert.AreEqual(7, LocalTime().wMinute);
                StringAssert.Contains("MMI::Parameter::DateInputError", Dialogs.Seen[0]);
            }
            finally
            {
                DateTime now = DateTime.Now;
                Calleno.MMICommon.Tools.WinOS.SetSystemDate(nYear, (short)now.Month, (short)now.Day);
                Calleno.MMICommon.Tools.WinOS.SetSystemTime((short)now.Hour, (short)now.Minute, (short)now.Second);
            }
        }

        [Test]
        public void SystemSet_SwitchesToInch_OnlyWhileTheMachineIsNotBusy()
        {
            Scr_SystemSet set = m_Backgnd.Add(new Scr_SystemSet());
            m_Backgnd.Do("DoSystemSet");
            OCBrowser page = Backgnd.Find<OCBrowser>(set);
            int nBlocks = Cnc.ExecutedBlocks.Length;
            try
            {
                Cnc.State.CncStatus = Cnc.ECncStatus.CycleStart;
                Dialogs.Answer(DialogResult.OK);
                m_Backgnd.Edit(page, "Inp_OpMode", "1");
                Assert.AreEqual(nBlocks, Cnc.ExecutedBlocks.Length);
                StringAssert.Contains("MMI::Parameter::CannotModifyOp", Dialogs.Seen[0]);

                Cnc.State.CncStatus = Cnc.ECncStatus.Ready;
                m_Backgnd.Edit(page, "Inp_OpMode", "1");
                Assert.AreEqual(nBlocks + 1, Cnc.ExecutedBlocks.Length);
                Assert.AreEqual("G70", Cnc.ExecutedBlocks[nBlocks]);
            }
            finally
            {
                Cnc.State.CncStatus = Cnc.ECncStatus.Ready;
            }
        }

        private static Calleno.MMICommon.WinApiStruct.SystemTime LocalTime()
        {
            Calleno.MMICommon.WinApiStruct.SystemTime st = new Calleno.MMICommon.WinApiStruct.SystemTime();
            WinApi.GetLocalTime(ref st);
            return st;
        }

        [Test]
        public void NetworkSet_WritesTheFixedAddressAndTheSharedFolder_NotAnAddressOutOfRange()
        {
            const string CONFIG = "/DiskC/OCRes/Common/ConfigInfo.xml";
            string szConfig = File.ReadAllText(CONFIG);
            RegistryKey tcpip = Registry.LocalMachine.OpenSubKey(@"Comm\EMAC1\Parms\TCPIP", true);
            MMIConfig.ConfigInfo.Init(Paths.Res.Maker.Root + @"\Common\ConfigInfo.xml");
            try
            {
                Scr_NetSet net = m_Backgnd.Add(new Scr_NetSet());
                m_Backgnd.Do("DoNetworkSet");
                OCBrowser page = Backgnd.Find<OCBrowser>(net);
                Assert.AreEqual("1", page.ComponentProperty["Inp_IsEnableDHCP.Value"]);
                Assert.AreEqual("False", page.ComponentProperty["Inp_IPAddress.Enabled"]);

                m_Backgnd.Edit(page, "Inp_IsEnableDHCP", "0");
                Dialogs.Answer(DialogResult.OK);
                m_Backgnd.Edit(page, "Inp_IPAddress", "192.168.1.300");
                Assert.AreEqual("", page.ComponentProperty["Inp_IPAddress.Value"]);
                m_Backgnd.Edit(page, "Inp_IPAddress", "192.168.001.20");
                m_Backgnd.Edit(page, "Inp_SubnetMask", "255.255.255.0");
                m_Backgnd.Edit(page, "Input_PCName", "PC1");
                m_Backgnd.Edit(page, "Input_DirName", "NC");
                m_Backgnd.Do("DoNetInputOk");

                StringAssert.Contains("MMI:NETSET::IP_FormatErr", Dialogs.Seen[0]);
                Assert.AreEqual(0, tcpip.GetValue("EnableDHCP"));
                CollectionAssert.AreEqual(new string[] { "192.168.1.20" }, (string[])tcpip.GetValue("IPAddress"));
                CollectionAssert.AreEqual(new string[] { "255.255.255.0" }, (string[])tcpip.GetValue("SubnetMask"));
                StringAssert.Contains(@"<RemoteName>\\PC1\NC</RemoteName>", File.ReadAllText(CONFIG));
                Assert.AreEqual(53, WNet.nStatusCode);
            }
            finally
            {
                File.WriteAllText(CONFIG, szConfig);
                MMIConfig.ConfigInfo.Init(Paths.Res.Maker.Root + @"\Common\ConfigInfo.xml");
                foreach (string name in tcpip.GetValueNames())
                    tcpip.DeleteValue(name);
                tcpip.SetValue("EnableDHCP", 1);
                tcpip.Close();
            }
        }
    }
}
