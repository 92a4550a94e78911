using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.Programs
{
    /// <summary>The path simulation of the edited program (Scr_Simu) and its settings (Scr_SimuParam).</summary>
    [TestFixture]
    public class SimulationTest
    {
        [OneTimeSetUp]
        public void Build()
        {
            Shell.Build();
        }

        [TearDown]
        public void ResetSettings()
        {
            Cnc.RegistryVar.PutString(4004, "");
            Cnc.RegistryVar.PutString(4006, "");
            Cnc.RegistryVar[4036] = 0;
            Cnc.EditProgramName = "";
        }

        [Test]
        public void Simulation_RunsTheEditedProgram_StepByStep_AndWithinTheDrawRangeSet()
        {
            File.WriteAllText("/DiskC/OpenCNC/NcFiles/O9201",
                "N10 G90 G0 X0 Y0 Z5\r\nN20 G1 Z-2 F100\r\nN30 X50\r\nN40 Y30\r\nN50 G0 Z5\r\nM30\r\n");
            Cnc.EditProgramName = "O9201";
            Shell.Do("ShowMenuSimulation");
            Scr_Simu simu = Shell.Screen<Scr_Simu>();
            OCLabel margin = Shell.Find<OCLabel>(simu);
            OCSimuView view = Shell.Find<OCSimuView>(simu);
            Assert.AreEqual("X=(50, 0) Y=(30, 0) Z=(5, -2)", margin.Text);

            Shell.Do("DoStep");
            Shell.Do("DoStep");
            Assert.AreEqual(2, view.LineNo);
            CollectionAssert.AreEqual(new[] { 0, 0, -2000 }, new[] { view.Position[0], view.Position[1], view.Position[2] });
            Shell.Do("DoContinue");
            Assert.AreEqual(6, view.LineNo);

            // the settings: draw from N40 on (an end marker of more than 7 characters is cleared), X max 100
            Shell.Do("DoSimuSetting");
            Scr_SimuParam settings = Shell.Screen<Scr_SimuParam>();
            OCBrowser page = Shell.Find<OCBrowser>(settings);
            foreach (string[] field in new[] { new[] { "Inp_XMax", "100" }, new[] { "Inp_Start", "N40" }, new[] { "Inp_End", "N4000000" } })
            {
                page.SetFocusTo(field[0]);
                Shell.Key(page, Keys.Enter);
                Shell.Type(page, field[1]);
                Shell.Key(page, Keys.Enter);
            }
            page.SetFocusTo("Btn_OK");
            Shell.Key(page, Keys.Enter);
            Assert.AreEqual(100, Cnc.RegistryVar[4036]);
            Assert.AreEqual("N40", Cnc.RegistryVar.GetString(4004));
            Assert.AreEqual(" ", Cnc.RegistryVar.GetString(4006));

            Shell.Find<Button>(settings).PerformClick();
            Assert.AreSame(simu, ScreenManager.ActiveScreen);
            Assert.AreEqual("X=(50, 50) Y=(30, 0) Z=(5, -2)", margin.Text);
        }
    }
}
