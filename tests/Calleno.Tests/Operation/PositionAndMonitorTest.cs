using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.OBControl;
using Calleno.OpenCNC;
using NUnit.Framework;

namespace Calleno.Tests.Operation
{
    /// <summary>The position screen (Scr_PosCoord) and the run monitor (Scr_Monitor) on the kernel's data.</summary>
    [TestFixture]
    public class PositionAndMonitorTest
    {
        [Test]
        public void Position_ShowsEachKindAndFeed_TakesRelativePositions()
        {
            Cnc.PLC.RRegister[5901] = 12345;
            Cnc.State[12] = 3;
            Cnc.State[76] = 71;
            Cnc.PLC.RRegister[771] = 1200;
            using (Shell shell = new Shell())
            {
                shell.Add(new Scr_PosCoord());
                shell.Press(Keys.F1);                            // main: Machine
                Assert.IsInstanceOf<Scr_PosCoord>(shell.Active);
                OB_Extension page = Shell.Find<OB_Extension>(shell.Active);
                Assert.AreEqual("X", page.ComponentProperty["Lab_1Axis_Cord1.Caption"]);
                Assert.AreEqual("Z", page.ComponentProperty["Lab_3Axis_Cord4.Caption"]);
                Assert.AreEqual("K101", page.ComponentProperty["Dsp_1Axis_Cord1.DisplaySource"]);
                Assert.AreEqual("K142", page.ComponentProperty["Dsp_2Axis_Cord2.DisplaySource"]);
                Assert.AreEqual("K183", page.ComponentProperty["Dsp_3Axis_Cord3.DisplaySource"]);
                Assert.AreEqual("K221", page.ComponentProperty["Dsp_1Axis_Cord4.DisplaySource"]);
                Shell.Wait(400);
                Assert.AreEqual("12.3", page.ComponentProperty["Dis_Feedrate.Caption"]);
                Assert.AreEqual("1200", page.ComponentProperty["Dis_Spindle.Caption"]);

                shell.Press(Keys.F2);                            // Machine: coordinate switch
                Assert.AreEqual("K141", page.ComponentProperty["Dsp_1Axis_Cord1.DisplaySource"]);
                Assert.AreEqual("K101", page.ComponentProperty["Dsp_1Axis_Cord4.DisplaySource"]);

                Shell.FocusTo(page, "Inp_Temp");
                Shell.Key(page, Keys.Enter);
                Shell.Type(page, "X=1.5", Keys.Enter);
                Assert.AreEqual(1500, Cnc.State.RelativePosition[0]);
                Shell.Key(page, Keys.Enter);
                Shell.Type(page, "Y-2.5Z3", Keys.Enter);
                Assert.AreEqual(-2500, Cnc.State.RelativePosition[1]);
                Assert.AreEqual(3, Cnc.State.RelativePosition[2]);
                Shell.Key(page, Keys.Enter);
                Shell.Type(page, "X=abc", Keys.Enter);          // not a number: X stays
                Assert.AreEqual(1500, Cnc.State.RelativePosition[0]);
                Shell.Key(page, Keys.Enter);
                Shell.Type(page, "X0", Keys.Enter);
                Assert.AreEqual(0, Cnc.State.RelativePosition[0]);
            }
            Cnc.PLC.RRegister[5901] = 0;
            Cnc.PLC.RRegister[771] = 0;
            Cnc.State.RelativePosition[1] = Cnc.State.RelativePosition[2] = 0;
        }
    }
}
