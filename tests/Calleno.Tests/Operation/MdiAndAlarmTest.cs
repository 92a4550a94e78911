using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using Calleno.OpenCNC.Forms;
using NUnit.Framework;

namespace Calleno.Tests.Operation
{
    /// <summary>Manual data input (Scr_MDI) and the alarm screens (Scr_Alarm, Scr_PopupAlarm).</summary>
    [TestFixture]
    public class MdiAndAlarmTest
    {
        [Test]
        public void Mdi_TypedBlocksAreSavedToMDIBlock_NotWhileC89ForbidsEditing()
        {
            Directory.CreateDirectory(Paths.CncDir.NC);
            File.Delete(Paths.CncDir.NC + "\\MDIBlock");
            Cnc.PLC.RRegister[13] = 3;                           // the PLC's mode: MDI
            using (Shell shell = new Shell())
            {
                shell.Add(new Scr_PosCoord());
                shell.AddPopup(new Scr_MDI(), new Point(195, 100), new Size(410, 320));
                shell.Press(Keys.F1);                            // main: Machine
                shell.Press(Keys.F5);                            // Machine: MDI
                Assert.IsInstanceOf<Scr_MDI>(shell.Active);
                OCText mdi = Shell.Find<OCText>(shell.Active);

                Cnc.PLC.CBit[89] = 255;
                shell.Type(mdi, "G91");
                StringAssert.Contains("MMI::Program::C89EditProhibit", shell.Messages[0]);
                Assert.AreEqual("", mdi.Text.Trim());
                Cnc.PLC.CBit[89] = 0;

                shell.Type(mdi, "G0 X10", Keys.Enter);
                shell.Type(mdi, "G1 Y-5.5 F200");
                shell.Do("DoMDIOk");
                Assert.IsInstanceOf<Scr_PosCoord>(shell.Active);
            }
            string[] lines = File.ReadAllLines(Paths.CncDir.NC + "\\MDIBlock");
            Assert.AreEqual("G0 X10", lines[0]);
            Assert.AreEqual("G1 Y-5.5 F200", lines[1]);
            Cnc.PLC.RRegister[13] = 0;
        }
    }
}
