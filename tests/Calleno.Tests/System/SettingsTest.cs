/*
 * These tests press CncMon's keys for the About, system information, system set and network
 * screens and check the labels, messages, clock, registry and config file they change. Every test
 * starts from the same start call in SetUp. Tests that change machine state save it first and
 * restore it in finally: the clock, the TCPIP registry key, ConfigInfo.xml and the CNC status.
 * Texts and LocalTime are helpers that read a window's text tree and the local clock.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;
using OpenNETCF.Win32;

namespace Calleno.Tests.SystemJobs
{
    /// <summary>CncMon's About, system information, date/time/unit and network screens, through their keys.</summary>
    [TestFixture]
    public class SettingsTest
    {
        [SetUp]
        public void Home()
        {
            Op.Start();
        }

        [Test]
        public void About_ShowsTheVersionsAndTheSerialNumber_AndExitGoesBack()
        {
            MainWindow.Press("SystemManager", "DoAbout");

            Assert.IsInstanceOf<Scr_About>(MainWindow.Active);
            // The version label must equal Ver.Client(), and the serial number shows all zeros.
            Assert.AreEqual(Ver.Client(), Op.Page().ComponentProperty["Lab_MMIVerValue.Caption"]);
            Assert.AreEqual("00000000", Op.Page().ComponentProperty["Lab_CNCSerialNoInfo.Caption"]);
            MainWindow.Press("Exit");
            Assert.IsNotInstanceOf<Scr_About>(MainWindow.Active);
        }

        [Test]
        public void SystemInfo_ShowsTheOptionsLocked_AndTheOptionSerialAndRestoreKeysAreRefused()
        {
            MainWindow.Press("SystemManager", "SystemInfo");
            OCBrowser page = Op.Page();
            Assert.AreEqual("MMI::SysInfo::OptionTimeOut", page.ComponentProperty["Val_OptionStatus.Caption"]);
            // The first option row shows in grey while the options are timed out.
            Assert.AreEqual("128,128,128", page.ComponentProperty["OptionSet.lbl_Col1[1].ForeColor"]);

            // each key typed in six parts into the dialog's boxes, then its OK key (F1)
            string szTitles = "";
            // The same handler runs for each of the three keys. szTitles gathers the active menu
            // and every text in each dialog.
            foreach (string szKey in new string[] { "SetOption", "SetSerial", "SetRestore" })
            {
                Op.OnNextWindow(delegate(Form f)
                {
                    szTitles += MainWindow.Bar.ActiveFenu + ":" + Texts(f);
                    string[] parts = { "12345", "67890", "ABCDE", "FGHIJ", "KLMNO", "PQ" };
                    int i = 0;
                    // The six parts fill the dialog's text boxes in control order.
                    foreach (Control c in MainWindow.Find<Panel>(f).Controls)
                        if (c is TextBox)
                            c.Text = parts[i++];
                    MainWindow.Key(f, Keys.F1);
                });
                MainWindow.Press(szKey);
                // The wait is for one message more than already present, so each key's refusal
                // arrives before the next key is pressed.
                Op.WaitMessages(MainWindow.Messages.Count + 1);
                Assert.AreEqual("SystemInfo", MainWindow.Bar.ActiveFenu);
            }

            // Each dialog opens while PassOptionOkCancel is the active menu, and its texts end
            // with the name of the key that opened it.
            StringAssert.IsMatch("^PassOptionOkCancel:.*SetOptionPassOptionOkCancel:.*SetSerialPassOptionOkCancel:.*SetRestore$", szTitles);
            CollectionAssert.AreEqual(new string[] { "MMI::Password::InputError", "MMI::Password::InputError", "MMI::Password::InputError" }, MainWindow.Messages);
            // After three refused entries the option row is still grey.
            Assert.AreEqual("128,128,128", page.ComponentProperty["OptionSet.lbl_Col1[1].ForeColor"]);
        }

        private static string Texts(Control c)
        {
            // The walk is depth first: a control's text, then each child's whole subtree, joined
            // with "|".
            string s = c.Text;
            foreach (Control child in c.Controls)
                s += "|" + Texts(child);
            return s;
        }

        [Test]
        public void SystemSet_SetsTheClockAndTheUnit_NotToTheThirteenthMonth_NorInchWhileBusy()
        {
            MainWindow.Press("Parameter", "SystemSet");
            Assert.IsInstanceOf<Scr_SystemSet>(MainWindow.Active);
            OCBrowser page = Op.Page();
            // The year is kept so that finally can restore it.
            short nYear = LocalTime().wYear;
            int nBlocks = Cnc.ExecutedBlocks.Length;
            try
            {
                Op.Edit(page, "Inp_DateSetYear", "2031");
                Op.Edit(page, "Inp_TimeSetMinute", "7");
                // The minute may be 7 or 8, because the clock can roll over between the edit and
                // the read.
                Assert.That(LocalTime().wMinute, Is.InRange(7, 8));     // the clock runs on
                // Month 13 is refused with DateInputError, and the year stays 2031.
                Op.Edit(page, "Inp_DateSetMonth", "13");
                Assert.AreEqual(2031, LocalTime().wYear);

                // While the status is CycleStart, the unit edit runs no block. In Ready the same
                // edit runs G70 as the next executed block.
                Cnc.State.CncStatus = Cnc.ECncStatus.CycleStart;
                Op.Edit(page, "Inp_OpMode", "1");
                Assert.AreEqual(nBlocks, Cnc.ExecutedBlocks.Length);
                Cnc.State.CncStatus = Cnc.ECncStatus.Ready;
                Op.Edit(page, "Inp_OpMode", "1");
                Assert.AreEqual("G70", Cnc.ExecutedBlocks[nBlocks]);
                CollectionAssert.AreEqual(new string[] { "MMI::Parameter::DateInputError", "MMI::Parameter::CannotModifyOp" }, MainWindow.Messages);
            }
            finally
            {
                Cnc.State.CncStatus = Cnc.ECncStatus.Ready;
                DateTime now = DateTime.Now;
                // The saved year is restored with today's month and day, and then the current
                // time.
                Calleno.MMICommon.Tools.WinOS.SetSystemDate(nYear, (short)now.Month, (short)now.Day);
                Calleno.MMICommon.Tools.WinOS.SetSystemTime((short)now.Hour, (short)now.Minute, (short)now.Second);
            }
        }

        private static Calleno.MMICommon.WinApiStruct.SystemTime LocalTime()
        {
            Calleno.MMICommon.WinApiStruct.SystemTime st = new Calleno.MMICommon.WinApiStruct.SystemTime();
            // GetLocalTime fills the struct passed by reference.
            WinApi.GetLocalTime(ref st);
            return st;
        }

        [Test]
        public void NetworkSet_OkWritesTheFixedAddressAndTheSharedFolder_NotAnAddressOutOfRange()
        {
            const string CONFIG = "/DiskC/OCRes/Common/ConfigInfo.xml";
            string szConfig = File.ReadAllText(CONFIG);
            // The key is opened writable, so that finally can clear it and enable DHCP again.
            RegistryKey tcpip = Registry.LocalMachine.OpenSubKey(@"Comm\EMAC1\Parms\TCPIP", true);
            try
            {
                MainWindow.Press("Parameter", "NetSet");
                Assert.IsInstanceOf<Scr_NetSet>(MainWindow.Active);
                OCBrowser page = Op.Page();
                Assert.AreEqual("1", page.ComponentProperty["Inp_IsEnableDHCP.Value"]);

                Op.Edit(page, "Inp_IsEnableDHCP", "0");
                // An octet of 300 is out of range: the box is cleared and IP_FormatErr is shown.
                // The leading zeros in 001 are accepted and stored as 1.
                Op.Edit(page, "Inp_IPAddress", "192.168.1.300");
                Assert.AreEqual("", page.ComponentProperty["Inp_IPAddress.Value"]);
                Op.Edit(page, "Inp_IPAddress", "192.168.001.20");
                Op.Edit(page, "Inp_SubnetMask", "255.255.255.0");
                Op.Edit(page, "Input_PCName", "PC1");
                Op.Edit(page, "Input_DirName", "NC");
                string szMenu = MainWindow.Bar.ActiveFenu;
                MainWindow.Press("OK");

                // NetSet was the active menu before OK, and OK closes the screen.
                Assert.AreEqual("NetSet", szMenu);
                Assert.IsNotInstanceOf<Scr_NetSet>(MainWindow.Active);
                CollectionAssert.AreEqual(new string[] { "MMI:NETSET::IP_FormatErr" }, MainWindow.Messages);
                Assert.AreEqual(0, tcpip.GetValue("EnableDHCP"));
                // IPAddress is stored as a multi-string holding the one address.
                CollectionAssert.AreEqual(new string[] { "192.168.1.20" }, (string[])tcpip.GetValue("IPAddress"));
                StringAssert.Contains(@"<RemoteName>\\PC1\NC</RemoteName>", File.ReadAllText(CONFIG));
            }
            finally
            {
                File.WriteAllText(CONFIG, szConfig);
                // ConfigInfo is reloaded from the restored file, so the values it has read match
                // the file again.
                MMIConfig.ConfigInfo.Init(Paths.Res.Maker.Root + @"\Common\ConfigInfo.xml");
                // Every value the screen wrote is deleted, then EnableDHCP is set back to 1.
                foreach (string name in tcpip.GetValueNames())
                    tcpip.DeleteValue(name);
                tcpip.SetValue("EnableDHCP", 1);
                tcpip.Close();
            }
        }
    }
}
