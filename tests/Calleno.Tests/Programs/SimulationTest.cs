/*
 * Runs the path simulation of an edited program step by step and to its end, then changes its draw
 * settings and checks how the drawn range follows. The opened program is first made the main
 * program, so that Scr_Simu has something to simulate. The settings page writes to
 * Cnc.RegistryVar, the teardown empties those values again, and the margin label and OCSimuView
 * report the result.
 */
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.Programs
{
    /// <summary>The path simulation of the edited program (Scr_Simu) and its settings (Scr_SimuParam).</summary>
    [TestFixture]
    public class SimulationTest : ProgramJob
    {
        /// <summary>
        /// The settings page stores these registry values. They are reset to empty strings and zero
        /// so that later tests start without a draw range.
        /// </summary>
        [TearDown]
        public void ResetSettings()
        {
            Cnc.RegistryVar.PutString(4004, "");
            Cnc.RegistryVar.PutString(4006, "");
            Cnc.RegistryVar[4036] = 0;
        }

        [Test]
        public void Simulation_RunsTheEditedProgram_StepByStep_AndWithinTheDrawRangeSet()
        {
            // the program opened is made the main one (the Run screen redraws it when the settings change)
            Operator.Open("O9201", "N10 G90 G0 X0 Y0 Z5\r\nN20 G1 Z-2 F100\r\nN30 X50\r\nN40 Y30\r\nN50 G0 Z5\r\nM30\r\n");
            MainWindow.Press("Prog_ToRun");
            Assert.AreEqual("O9201", Cnc.State.CurrentExeProgram(1));
            Assert.AreEqual("Run_Mill", MainWindow.Bar.ActiveFenu);
            MainWindow.Home();
            MainWindow.Press("Program", "MenuSimulation");
            Assert.AreEqual("Simulation", MainWindow.Bar.ActiveFenu);
            Scr_Simu simu = (Scr_Simu)MainWindow.Active;
            OCLabel margin = MainWindow.Find<OCLabel>(simu);
            OCSimuView view = MainWindow.Find<OCSimuView>(simu);
            // The label shows each axis as (max, min) over the moves. X runs 0 to 50, Y 0 to 30
            // and Z from 5 down to -2.
            Assert.AreEqual("X=(50, 0) Y=(30, 0) Z=(5, -2)", margin.Text);

            MainWindow.Press("Step", "Step");
            Assert.AreEqual(2, view.LineNo);
            CollectionAssert.AreEqual(new[] { 0, 0, -2000 }, new[] { view.Position[0], view.Position[1], view.Position[2] });
            MainWindow.Press("Continue");
            // Continue runs to the end: M30 is the sixth line.
            Assert.AreEqual(6, view.LineNo);

            // the settings: draw from N40 on (an end marker of more than 7 characters is cleared), X max 100
            MainWindow.Press("SimuSet");
            Scr_SimuParam settings = (Scr_SimuParam)MainWindow.Active;
            OCBrowser page = MainWindow.Find<OCBrowser>(settings);
            // Each field is edited the same way: focus it, press Enter to start editing, type,
            // then press Enter to commit.
            foreach (string[] field in new[] { new[] { "Inp_XMax", "100" }, new[] { "Inp_Start", "N40" }, new[] { "Inp_End", "N4000000" } })
            {
                page.SetFocusTo(field[0]);
                MainWindow.Key(page, Keys.Enter);
                MainWindow.Type(page, field[1]);
                MainWindow.Key(page, Keys.Enter);
            }
            page.SetFocusTo("Btn_OK");
            MainWindow.Key(page, Keys.Enter);
            Operator.Answered();
            Assert.AreEqual(100, Cnc.RegistryVar[4036]);
            Assert.AreEqual("N40", Cnc.RegistryVar.GetString(4004));
            // The eight-character end marker "N4000000" is not kept; 4006 is stored as a single
            // space.
            Assert.AreEqual(" ", Cnc.RegistryVar.GetString(4006));

            // The settings page's button returns to the same Scr_Simu. Drawing now starts at N40,
            // where X is already 50, so X's range becomes (50, 50). Y and Z keep their full
            // ranges.
            MainWindow.Find<Button>(settings).PerformClick();
            Assert.AreSame(simu, MainWindow.Active);
            Assert.AreEqual("X=(50, 50) Y=(30, 0) Z=(5, -2)", margin.Text);

            // aborted, the next step starts the program again
            MainWindow.Press("Zoom", "Abort");
            Operator.EscTo("Simulation");
            MainWindow.Press("Step");
            // After Abort, a single Step runs the first line again rather than continuing.
            Assert.AreEqual(1, view.LineNo);
        }
    }
}
