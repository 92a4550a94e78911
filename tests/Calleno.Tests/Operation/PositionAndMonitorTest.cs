using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.MMICommon.OBControl;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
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

                shell.FocusTo(page, "Inp_Temp");
                shell.Key(page, Keys.Enter);
                shell.Type(page, "X=1.5", Keys.Enter);
                Assert.AreEqual(1500, Cnc.State.RelativePosition[0]);
                shell.Key(page, Keys.Enter);
                shell.Type(page, "Y-2.5Z3", Keys.Enter);
                Assert.AreEqual(-2500, Cnc.State.RelativePosition[1]);
                Assert.AreEqual(3, Cnc.State.RelativePosition[2]);
                shell.Key(page, Keys.Enter);
                shell.Type(page, "X=abc", Keys.Enter);          // not a number: X stays
                Assert.AreEqual(1500, Cnc.State.RelativePosition[0]);
                shell.Key(page, Keys.Enter);
                shell.Type(page, "X0", Keys.Enter);
                Assert.AreEqual(0, Cnc.State.RelativePosition[0]);
            }
            Cnc.PLC.RRegister[5901] = 0;
            Cnc.PLC.RRegister[771] = 0;
            Cnc.State.RelativePosition[1] = Cnc.State.RelativePosition[2] = 0;
        }
    
        [Test]
        public void Monitor_ShowsTheRunningProgramItsLineAndFeed_TakesRunData()
        {
            Directory.CreateDirectory(Paths.CncDir.NC);
            File.WriteAllText(Paths.CncDir.NC + "\\O0101", "%\r\nN10 G0 X0\r\nN20 G1 X10 F100\r\nN30 M30\r\n");
            Cnc.AssignMainProgram(1, "O0101", 0, 1);
            Cnc.State[32] = 3;
            Cnc.PLC.RRegister[5901] = 2500;
            Cnc.State[12] = 2;
            Cnc.PLC.RRegister[1012] = 3725;
            using (Shell shell = new Shell())
            {
                shell.Add(new Scr_Monitor());
                shell.Press(Keys.F4);                            // main: Run
                Assert.IsInstanceOf<Scr_Monitor>(shell.Active);
                Shell.Wait(400);
                OCText prog = CustomApi.OCT_Monitor_First;
                StringAssert.Contains("N20 G1 X10 F100", prog.Text);
                Assert.AreEqual(2, prog.LineNo);
                OB_Extension page = Shell.Find<OB_Extension>(shell.Active);
                Assert.AreEqual("25.0", page.ComponentProperty["Dis_Feedrate.Caption"]);
                Assert.AreEqual("1", page.ComponentProperty["Lab_AccHourValue.Caption"]);
                Assert.AreEqual("K223", page.ComponentProperty["Dsp_3Axis_Cord2.DisplaySource"]);

                shell.FocusTo(page, "Inp_NLabelValue");          // break point by N label
                shell.Key(page, Keys.Enter);
                shell.Type(page, "N30", Keys.Enter);
                Assert.AreEqual(4, Cnc.State.CurrentExecuteBlockLineno(1));
                shell.Key(page, Keys.Enter);
                shell.Type(page, "N99", Keys.Enter);
                StringAssert.Contains("MMI::BreakPoint::SearchNoFind", shell.Messages[shell.Messages.Count - 1]);
                Assert.AreEqual(4, Cnc.State.CurrentExecuteBlockLineno(1));

                shell.Press(Keys.F2);                            // Run: run data
                shell.Press(Keys.F1);
                Scr_MonSubData sub = Shell.Find<Scr_MonSubData>(shell.Active);
                Assert.IsTrue(sub.Visible);
                OB_Extension data = Shell.Find<OB_Extension>(sub);
                shell.FocusTo(data, "Inp_FeedrateValue");
                shell.Input("0");
                shell.Key(data, Keys.Enter);
                StringAssert.Contains("MMI::Run::FeedrateToless", shell.Messages[shell.Messages.Count - 1]);
                shell.Input("1500");
                shell.Key(data, Keys.Enter);
                Assert.AreEqual(1500.0, Cnc.SystemVar[1, 1822]);
                shell.FocusTo(data, "Inp_SpindleValue");
                shell.Input("800");
                shell.Key(data, Keys.Enter);
                Assert.AreEqual(800, Cnc.SystemVar[1, 1823]);
                Shell.Wait(200);
                Assert.AreEqual("1500", data.ComponentProperty["Inp_FeedrateValue.Value"]);
            }
            Cnc.AssignMainProgram(1, "", 0, 1);
            Cnc.State[32] = Cnc.State[12] = 0;
            Cnc.PLC.RRegister[5901] = Cnc.PLC.RRegister[1012] = 0;
            Cnc.SystemVar[1, 1822] = Cnc.SystemVar[1, 1823] = 0;
        }
    
        /// <summary>The monitor's spindle and axis-load pages, shown as Scr_Monitor shows them on a serial-servo machine.</summary>
        [Test]
        public void MonitorSubPages_ShowSpindleAndAxisLoads()
        {
            Cnc.PLC.RRegister[5141] = -35;
            Cnc.PLC.RRegister[5142] = 60;
            Cnc.PLC.RRegister[15] = 90;
            Cnc.PLC.RRegister[851] = 150;
            Cnc.Simulate.AxisLoad(2, -42);
            using (Shell shell = new Shell())
            {
                Scr_SpindleInfo spindles = new Scr_SpindleInfo();
                spindles.Parent = shell.Form;
                spindles.setScreenShow(spindles);
                Scr_AxisLoadingRate loads = new Scr_AxisLoadingRate();
                loads.Parent = shell.Form;
                loads.UpdateAxisLoadingRateBoxRows(new int[] { 1, 2, 3, 0, 0, 0 });
                loads.setScreenShow(loads);
                Shell.Wait(400);
                OCBrowser page = Shell.Find<OCBrowser>(spindles);
                Assert.AreEqual("35", page.ComponentProperty["Dis_S1Loading.Caption"]);
                Assert.AreEqual("60", page.ComponentProperty["Dis_S2Loading.Caption"]);
                Assert.AreEqual("135", page.ComponentProperty["Lab_SpdOverrideStatus1.Caption"]);
                page = Shell.Find<OCBrowser>(loads);
                Assert.AreEqual("42", page.ComponentProperty["Dis_Load2.Caption"]);
                Assert.AreEqual("True", page.ComponentProperty["Dis_Load3.Visible"]);
                Assert.AreEqual("False", page.ComponentProperty["Dis_Load4.Visible"]);
                spindles.setScreenHide(spindles);
                loads.setScreenHide(loads);
            }
            Cnc.PLC.RRegister[5141] = Cnc.PLC.RRegister[5142] = Cnc.PLC.RRegister[15] = Cnc.PLC.RRegister[851] = 0;
            Cnc.Simulate.AxisLoad(2, 0);
        }
    }
}
