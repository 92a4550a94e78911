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
        private CncMonShell m_Shell;

        [SetUp]
        public void Open()
        {
            m_Shell = new CncMonShell();
        }

        [TearDown]
        public void Close()
        {
            m_Shell.Dispose();
        }

        [Test]
        public void ComPorts_ShowTheKernelsSettings_AndSaveAnEditedPort()
        {
            m_Shell.Add(new Scr_SRIComParam());
            m_Shell.Press("ParameterNext2", "SriCom");
            Assert.AreEqual("1", m_Shell.Page.ComponentProperty["Inp_COM1_Enabled.Value"]);
            Assert.AreEqual("3", m_Shell.Page.ComponentProperty["Inp_COM1_Baudrate.Value"]);
            Assert.AreEqual("0", m_Shell.Page.ComponentProperty["Inp_COM2_Enabled.Value"]);

            m_Shell.FocusTo("Inp_COM2_Baudrate");
            m_Shell.Input("fast");
            m_Shell.Key(Keys.Enter);
            Assert.AreEqual("0", m_Shell.Page.ComponentProperty["Inp_COM2_Baudrate.Value"]);
            m_Shell.Input("4");
            m_Shell.Key(Keys.Enter);
            m_Shell.FocusTo("Inp_COM2_Enabled");
            m_Shell.Input("1");
            m_Shell.Key(Keys.Enter);
            CallenoRemoteInterfaceStruct.TComPortConfig com2 = new CallenoRemoteInterfaceStruct.TComPortConfig();
            CallenoRemoteInterfaceAPI.ReadComPortConfig(2, ref com2);
            Assert.IsFalse(com2.bEnabled);

            m_Shell.Press("SriParam", "Save");
            CallenoRemoteInterfaceAPI.ReadComPortConfig(2, ref com2);
            Assert.IsTrue(com2.bEnabled);
            Assert.AreEqual(4, com2.BaudrateType);
            StringAssert.Contains("SettingSuccess", m_Shell.Dialogs[m_Shell.Dialogs.Count - 1]);
            CallenoRemoteInterfaceAPI.WriteComPortConfig(2, new CallenoRemoteInterfaceStruct.TComPortConfig());
        }
        [Test]
        public void StationModules_SaveANewRegisterArea_AndRefuseOneAlreadyInUse()
        {
            m_Shell.Add(new Scr_SRIDeviceParam());
            m_Shell.Press("SriParam", "COM1");
            ListView stations = CncMonShell.Find<ListView>(CncMonShell.Find<OBDriverList>(m_Shell.Active));
            Assert.AreEqual(ResMap.Lookup("SRIParameter::Device::No") + "1", stations.Items[0].Text);
            Assert.AreEqual("DI16", m_Shell.Page.ComponentProperty["ParamGrid.Lbl_ModuleType[1].Caption"]);
            Assert.AreEqual("200", m_Shell.Page.ComponentProperty["ParamGrid.Inp_WriteStartAddress[2].Value"]);
            try
            {
                m_Shell.Press("SRIDeviceInfo", "EditDevice");
                m_Shell.FocusTo("ParamGrid.Inp_WriteStartAddress[2]");
                m_Shell.Key(Keys.Enter);
                m_Shell.Type("102");
                m_Shell.Key(Keys.Enter);
                m_Shell.Press("SRIModuleInfo", "Save");
                StringAssert.StartsWith("MessageBox|102 ", m_Shell.Dialogs[m_Shell.Dialogs.Count - 1]);

                m_Shell.Key(Keys.Enter);
                m_Shell.Type("210");
                m_Shell.Key(Keys.Enter);
                m_Shell.Press("SRIModuleInfo", "Save");
                StringAssert.Contains("SettingSuccess", m_Shell.Dialogs[m_Shell.Dialogs.Count - 1]);
                CallenoRemoteInterfaceStruct.TStationInfo setting = new CallenoRemoteInterfaceStruct.TStationInfo();
                CallenoRemoteInterfaceStruct.TStationInfo installed = new CallenoRemoteInterfaceStruct.TStationInfo();
                CallenoRemoteInterfaceAPI.ReadStationInfo(1, 1, ref setting, ref installed);
                Assert.AreEqual(210, setting.moduleInfoArray[1].nRValue_Write);
                Assert.AreEqual(100, setting.moduleInfoArray[0].nRValue_Read);
            }
            finally
            {
                SRI.SetModuleWriteRValue(1, 1, 2, 200);
                SRI.WriteStationSetting(1, 1);
            }
        }
    }
}
