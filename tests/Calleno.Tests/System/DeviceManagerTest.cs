/*
 * Registers one drive station with one module and unit in Cnc.CallenoDevice, then reads it in
 * Scr_DeviceManager. It burns firmware from a driver package on the USB disk into that unit. The
 * install is refused while the status is Ready and runs once the status is Off. Afterwards the
 * module's version and the station's burnt files are checked. The finally block removes the
 * station and restores the status and the parameter.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using ICSharpCode.SharpZipLib.Zip;
using NUnit.Framework;

namespace Calleno.Tests.SystemJobs
{
    /// <summary>The device manager (Scr_DeviceManager): the stations of drive modules and their firmware.</summary>
    [TestFixture]
    public class DeviceManagerTest
    {
        [Test]
        public void Firmware_FromADriverPackage_IsBurntIntoTheMatchingModule_OnlyWhileTheMachineIsNotReady()
        {
            // USB files are cleared so the file dialog finds only this package.
            foreach (string f in Directory.GetFiles("/USBDisk"))
                File.Delete(f);
            Cnc.TDevStation station = new Cnc.TDevStation();
            station.ID = 3;
            Cnc.TDevModule module = new Cnc.TDevModule();
            module.nType = 1;
            // 0x1100 is shown as "1.1.0" on the page.
            module.nVer = 0x1100;
            module.szSN = "SN-0042";
            module.nSlotType = 1;
            module.nUnitNum = 1;
            station.Modules.Add(module);
            Cnc.TModuleUnit unit = new Cnc.TModuleUnit();
            unit.lpszKey = "FPGA";
            // Units hold one list per module, at the same index as in Modules.
            station.Units.Add(new List<Cnc.TModuleUnit>(new Cnc.TModuleUnit[] { unit }));
            // Registered before Op.Start so the device manager lists it. The finally block clears
            // Stations.
            Cnc.CallenoDevice.Stations.Add(station);
            string szPackage = Package("/USBDisk/CallenoDriver_CRC.zip");
            Cnc.Param[3213] = 1;
            Machine.Param.Refresh();
            Op.Start();
            try
            {
                MainWindow.Press("SystemManager", "DeviceManager");
                Assert.AreEqual("DeviceManager", MainWindow.Bar.ActiveFenu);
                OCBrowser page = Op.Page();
                // The button caption carries the station ID 3. With one station, the second button
                // is hidden.
                Assert.AreEqual("Browser::DeviceManager::Station3", page.ComponentProperty["btn_Device1.Caption"]);
                Assert.AreEqual("False", page.ComponentProperty["btn_Device2.Visible"]);
                // Focusing the station button fills the module's serial and firmware labels.
                page.SetFocusTo("btn_Device1");
                Assert.AreEqual("SN-0042", page.ComponentProperty["lbl_0X0001_ModSN.Caption"]);
                Assert.AreEqual("1.1.0", page.ComponentProperty["lbl_0X0001_FirmVer.Caption"]);

                MainWindow.Press("DeviceInstall");
                Op.WaitMessages(1);
                // With the status Ready, the install is refused before any file dialog opens.
                StringAssert.Contains("MMI::Setup::Software::mustBeNotReady", MainWindow.Messages[0]);

                Cnc.State.CncStatus = Cnc.ECncStatus.Off;
                // With the status Off, the dialog opens the package by name.
                Op.OnNextWindow(delegate(Form f) { Op.Open(f, Path.GetFileName(szPackage)); });
                MainWindow.Press("DeviceInstall");
                Op.WaitMessages(3);

                StringAssert.Contains("MMI::Setup::Software::BurninSuccess", MainWindow.Messages[2]);
                Assert.AreEqual(0x1200, Cnc.CallenoDevice.GetModuleInfo(3, 0).nVer);
                // The package's unit keyed FPGA matches the module's unit key, so fpga.bin is
                // burnt and the module reports the package's 1.2.0 as 0x1200.
                CollectionAssert.AreEqual(new string[] { "fpga.bin" }, station.Burnt);
            }
            finally
            {
                Cnc.CallenoDevice.Stations.Clear();
                Cnc.State.CncStatus = Cnc.ECncStatus.Ready;
                Cnc.Param[3213] = 0;
                Machine.Param.Refresh();
            }
        }

        /// <summary>A driver package: its installer file names the modules and units, with the units' firmware.</summary>
        private static string Package(string szPath)
        {
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(szPath)))
            {
                // The installer file names the driver, one module and one unit with its key and
                // firmware file. Four bytes stand in for the firmware.
                zip.PutNextEntry(new ZipEntry("OpenInstallerConfigurationFile.xml"));
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes("<OpenInstaller><Install name=\"CallenoDriver_ServoX\" version=\"1.2.0\" />"
                    + "<Module version=\"1.2.0\"><Unit key=\"FPGA\" version=\"1.2.0\" filename=\"fpga.bin\" /></Module></OpenInstaller>");
                zip.Write(bytes, 0, bytes.Length);
                zip.PutNextEntry(new ZipEntry("fpga.bin"));
                zip.Write(new byte[] { 1, 2, 3, 4 }, 0, 4);
            }
            ICSharpCode.SharpZipLib.Checksum.Crc32 crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();
            crc.Update(File.ReadAllBytes(szPath));
            // Named with the CRC32 of the whole file in eight hex digits, like the backup zips,
            // which the install checks.
            string szNamed = szPath.Replace("CRC", crc.Value.ToString("X8"));
            File.Move(szPath, szNamed);
            return szNamed;
        }
    }
}
