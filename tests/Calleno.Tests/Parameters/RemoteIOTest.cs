using System.Threading;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using NUnit.Framework;

namespace Calleno.Tests.Parameters
{
    /// <summary>
    /// The remote I/O stations' COM ports (Scr_SRIComParam over SRI) as the device's kernel has them:
    /// COM1 on, the others off.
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
    }
}
