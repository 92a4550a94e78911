/*
 * Edits the remote I/O port and station settings on screen, then reads them back through the
 * remote interface to show that edits stay on screen until Save writes them. The port test works
 * on COM2. The station tests work on COM1's station 1, whose modules read R100..103 and write
 * R200..203. Each test puts back what it wrote, through the API or SRI, so the kernel holds the
 * same settings for the next test.
 */
using System.Threading;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.CallenoRemoteInterface;
using Calleno.MMICommon.OBControl;
using Calleno.OpenCNC;
using NUnit.Framework;

namespace Calleno.Tests.Parameters
{
    /// <summary>
    /// The remote I/O stations' COM ports (Scr_SRIComParam over SRI) and their stations' modules
    /// (Scr_SRIDeviceParam, SRIDeviceParamDisplay) as the device's kernel has them: COM1 on, the others
    /// off; station 1 of COM1 set to a module reading R100..103 and one writing R200..203.
    /// </summary>
    [TestFixture, Apartment(ApartmentState.STA)]
    public class RemoteIOTest
    {
        [SetUp]
        public void Home()
        {
            // Every test begins from the home screen.
            Screen.Home();
        }

        [Test]
        public void ComPorts_ShowTheKernelsSettings_AndSaveAnEditedPort()
        {
            MainWindow.Press("Parameter", "SriCom");
            Assert.AreEqual("SriParam", MainWindow.Bar.ActiveFenu);
            Assert.AreEqual("1", Screen.Value("Inp_COM1_Enabled"));
            Assert.AreEqual("3", Screen.Value("Inp_COM1_Baudrate"));
            Assert.AreEqual("0", Screen.Value("Inp_COM2_Enabled"));

            Screen.FocusTo("Inp_COM2_Baudrate");
            // "fast" is not a number, so it is refused and the baud field keeps 0; "4" is then
            // accepted.
            MainWindow.InputLine = "fast";
            MainWindow.Key(Screen.Page, Keys.Enter);
            Assert.AreEqual("0", Screen.Value("Inp_COM2_Baudrate"));
            MainWindow.InputLine = "4";
            MainWindow.Key(Screen.Page, Keys.Enter);
            Screen.FocusTo("Inp_COM2_Enabled", Keys.Up);
            MainWindow.InputLine = "1";
            MainWindow.Key(Screen.Page, Keys.Enter);
            // Before Save the kernel still has COM2 off, because the edited values exist only on
            // screen.
            CallenoRemoteInterfaceStruct.TComPortConfig com2 = new CallenoRemoteInterfaceStruct.TComPortConfig();
            CallenoRemoteInterfaceAPI.ReadComPortConfig(2, ref com2);
            Assert.IsFalse(com2.bEnabled);

            MainWindow.Press("Save");
            CallenoRemoteInterfaceAPI.ReadComPortConfig(2, ref com2);
            Assert.IsTrue(com2.bEnabled);
            Assert.AreEqual(4, com2.BaudrateType);
            StringAssert.Contains("SettingSuccess", Screen.LastMessage);
            // Writes a newly made config back to COM2 once the checks are done.
            CallenoRemoteInterfaceAPI.WriteComPortConfig(2, new CallenoRemoteInterfaceStruct.TComPortConfig());
        }

        [Test]
        public void StationModules_SaveANewRegisterArea_RefuseOneAlreadyInUse_AndExitStepByStep()
        {
            MainWindow.Press("Parameter", "SriCom", "COM1");
            Assert.IsInstanceOf<Scr_SRIDeviceParam>(MainWindow.Active);
            Assert.AreEqual("SRIDeviceInfo", MainWindow.Bar.ActiveFenu);
            ListView stations = MainWindow.Find<ListView>(MainWindow.Find<OBDriverList>(MainWindow.Active));
            // A station's name is the resource text for the device number followed by the station
            // number.
            Assert.AreEqual(ResMap.Lookup("SRIParameter::Device::No") + "1", stations.Items[0].Text);
            Assert.AreEqual("DI16", Screen.Caption("ParamGrid.Lbl_ModuleType[1]"));
            Assert.AreEqual("200", Screen.Value("ParamGrid.Inp_WriteStartAddress[2]"));
            try
            {
                MainWindow.Press("EditDevice");
                Assert.AreEqual("SRIModuleInfo", MainWindow.Bar.ActiveFenu);
                // 102 lies inside R100..103, which the reading module of the same station uses, so
                // Save refuses it with a message that begins with the address.
                Screen.Edit("ParamGrid.Inp_WriteStartAddress[2]", "102");
                MainWindow.Press("Save");
                StringAssert.StartsWith("102 ", Screen.LastMessage);

                // 210 is outside R100..103, so Save stores it in the write module while the read
                // module keeps 100.
                Screen.Edit(null, "210");
                MainWindow.Press("Save");
                StringAssert.Contains("SettingSuccess", Screen.LastMessage);
                CallenoRemoteInterfaceStruct.TStationInfo setting = new CallenoRemoteInterfaceStruct.TStationInfo();
                CallenoRemoteInterfaceStruct.TStationInfo installed = new CallenoRemoteInterfaceStruct.TStationInfo();
                CallenoRemoteInterfaceAPI.ReadStationInfo(1, 1, ref setting, ref installed);
                Assert.AreEqual(210, setting.moduleInfoArray[1].nRValue_Write);
                Assert.AreEqual(100, setting.moduleInfoArray[0].nRValue_Read);

                // Each Exit steps back one menu: from the firmware menu to the module menu, then
                // to the station menu, and finally to the port screen.
                MainWindow.Press("Firmware");
                Assert.AreEqual("SRIFirmware", MainWindow.Bar.ActiveFenu);
                MainWindow.Press("Exit");
                Assert.AreEqual("SRIModuleInfo", MainWindow.Bar.ActiveFenu);
                MainWindow.Press("Exit");
                Assert.AreEqual("SRIDeviceInfo", MainWindow.Bar.ActiveFenu);
                MainWindow.Press("Exit");
                Assert.IsInstanceOf<Scr_SRIComParam>(MainWindow.Active);
                Assert.AreEqual("SriParam", MainWindow.Bar.ActiveFenu);
            }
            finally
            {
                // Sets the write area back to 200 and writes the station, so the kernel holds its
                // earlier setting again.
                SRI.SetModuleWriteRValue(1, 1, 2, 200);
                SRI.WriteStationSetting(1, 1);
            }
        }

        [Test]
        public void Stations_AreDisabledAfterAsking()
        {
            MainWindow.Press("Parameter", "SriCom", "COM1");
            ListView stations = MainWindow.Find<ListView>(MainWindow.Find<OBDriverList>(MainWindow.Active));
            string szStation = stations.Items[0].Text;
            // The "No" answer cancels the first DisableDevice, so the station stays listed. The
            // second press, with no answer queued, disables it.
            MainWindow.Answers.Enqueue("No");
            MainWindow.Press("DisableDevice");
            Assert.AreEqual(szStation, stations.Items[0].Text);
            try
            {
                MainWindow.Press("DisableDevice");
                StringAssert.Contains("DisableDeviceSuccess", Screen.LastMessage);
                CallenoRemoteInterfaceStruct.TStationInfo setting = new CallenoRemoteInterfaceStruct.TStationInfo();
                CallenoRemoteInterfaceStruct.TStationInfo installed = new CallenoRemoteInterfaceStruct.TStationInfo();
                CallenoRemoteInterfaceAPI.ReadStationInfo(1, 1, ref setting, ref installed);
                // A disabled station keeps no modules, so its module count reads 0.
                Assert.AreEqual(0, setting.nModuleCount);
            }
            finally
            {
                // Rebuilds station 1 as the other tests expect to find it.
                SerialMachine.SetStation1();
            }
        }
    }
}
