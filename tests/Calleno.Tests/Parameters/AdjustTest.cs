using System.Threading;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using NUnit.Framework;

namespace Calleno.Tests.Parameters
{
    /// <summary>
    /// The adjust and tuning menu (Scr_AdjustTuningMenu) and its tests (Scr_AdjustApplication): the spindle's
    /// acceleration/deceleration, positioning and tapping tests and the ball-bar test (their Display/API, RecordPool,
    /// their pages and AdjustTemplate.xml): each test's program, run by the kernel, whose records the kernel's
    /// listener catches.
    /// </summary>
    [TestFixture, Apartment(ApartmentState.STA)]
    public class AdjustTest
    {
        [SetUp]
        public void Home()
        {
            Screen.Home();
        }

        [TearDown]
        public void Ready()
        {
            Cnc.State.CncMode = Cnc.ECncMode.ProgramEdit;
            Cnc.State.CncStatus = Cnc.ECncStatus.Ready;
        }

        private static void Catch(ushort nEvent, uint nDataType, ushort nDataArg, ulong nTime, int nData)
        {
            EventTriggerStruct.DataRecord record = new EventTriggerStruct.DataRecord();
            record.tType.EventID = nEvent;
            record.tType.DataType = nDataType;
            record.tType.DataArg = nDataArg;
            record.tNode.nTimeStamp = nTime;
            record.tNode.nData = nData;
            Cnc.Simulate.Catch(record);
        }

        /// <summary>
        /// The menu offers neither on this M2 (SoftMotion) network: both are for M3 only. The
        /// acc/dec test begins behind that check: its key is enabled as on an M3 network.
        /// </summary>
        [Test]
        public void SpindleAccDec_OnlyOnM3_InAdjustMode_RunsItsProgram_AndShowsTheTimesFromTheKernelsRecords()
        {
            MainWindow.Press("Parameter", "AdjustTuningApplication");
            Assert.IsInstanceOf<Scr_AdjustTuningMenu>(MainWindow.Active);
            Assert.AreEqual("AdjustTuningMenu", MainWindow.Bar.ActiveFenu);
            Assert.IsFalse(MainWindow.Bar.Button["AdjustTuningMenu.AutoTuning"].Enabled);
            Assert.IsFalse(MainWindow.Bar.Button["AdjustTuningMenu.AdjustApplication"].Enabled);

            MainWindow.Bar.Button["AdjustTuningMenu.AdjustApplication"].Enabled = true;
            Cnc.Param[1701] = 250;
            Cnc.State.CncMode = Cnc.ECncMode.MDI;
            MainWindow.Press("AdjustApplication", "AccDecleration");
            StringAssert.Contains("ModeNotSupport", Screen.LastMessage);
            Assert.IsInstanceOf<Scr_AdjustTuningMenu>(MainWindow.Active);

            Cnc.State.CncMode = Cnc.ECncMode.MachineAdjust;
            MainWindow.Press("AccDecleration");
            Assert.IsInstanceOf<Scr_AdjustApplication>(MainWindow.Active);
            Assert.AreEqual("AdjustNext", MainWindow.Bar.ActiveFenu);
            Assert.AreEqual("250", Screen.Value("Inp_Section2_1"));
            Screen.Edit("Inp_Section3_2", "3000");
            MainWindow.Press("AdjustGenCode", "Execute");
            string[] blocks = Cnc.ExecutedBlocks;
            StringAssert.Contains("S3000 M03\r\nG04 X3\r\nM05", blocks[blocks.Length - 1]);
            MainWindow.Press("Exit");
            StringAssert.Contains("DisconnectBeforeESC", Screen.LastMessage);
            Assert.IsInstanceOf<Scr_AdjustApplication>(MainWindow.Active);
            Assert.AreEqual("AdjustNext", MainWindow.Bar.ActiveFenu);

            Catch(4, 22, 1, 0, 0);
            Catch(4, 23, 1, 0, 0);
            Catch(4, 22, 1, 500000, 3000);
            Catch(4, 23, 1, 500000, 2900);
            Catch(4, 22, 1, 1000000, 3060);
            Catch(4, 23, 1, 1000000, 3000);
            Catch(14, 6, 0, 800000, 1);
            Catch(13, 6, 0, 3000000, 1);
            Catch(4, 22, 1, 4000000, 0);
            Catch(4, 23, 1, 4000000, 0);
            Catch(45, 6, 0, 4000000, 1);
            Cnc.Simulate.CncStatusChanged();
            Assert.IsTrue(MainWindow.PumpUntil(delegate { return Screen.Caption("Lab_Debug_3").Length > 0; }, 20000), "the test's results");
            Assert.AreEqual("0.8", Screen.Caption("Lab_Debug_1"));
            Assert.AreEqual("1", Screen.Caption("Lab_Debug_2"));
            Assert.AreEqual("2", Screen.Caption("Lab_Debug_3"));
            Cnc.Param[1701] = 0;

            MainWindow.Press("Exit");
            Assert.IsInstanceOf<Scr_AdjustTuningMenu>(MainWindow.Active);
            Assert.AreEqual("AdjustTuningMenu", MainWindow.Bar.ActiveFenu);
        }

        /// <summary>
        /// The adjust test of a key of the menu, opened in adjust mode, behind the M3-network check (see above). The
        /// screen lists the spindles on Calleno drives a second after the serial link is up, and the menu's key
        /// disables the positioning test while it lists none: the test waits that second, as an operator does.
        /// </summary>
        private static void Open(string szKey)
        {
            MainWindow.Pump(1100);
            MainWindow.Press("Parameter", "AdjustTuningApplication");
            MainWindow.Bar.Button["AdjustTuningMenu.AdjustApplication"].Enabled = true;
            Cnc.State.CncMode = Cnc.ECncMode.MachineAdjust;
            MainWindow.Press("AdjustApplication", szKey);
            Assert.IsInstanceOf<Scr_AdjustApplication>(MainWindow.Active);
        }

        private static string LastProgram()
        {
            string[] blocks = Cnc.ExecutedBlocks;
            return blocks[blocks.Length - 1];
        }

        /// <summary>
        /// The spindle on a Calleno drive (port 4); its positioning parameters stay "-" on this network (they load
        /// on a full-closed-loop one).
        /// </summary>
        [Test]
        public void SpindlePositioning_RunsItsProgram_AndShowsTheReachTimeFromTheKernelsRecords()
        {
            Open("Positioning");
            Assert.AreEqual("AdjustNext", MainWindow.Bar.ActiveFenu);
            Assert.AreEqual("-", Screen.Value("Inp_Section2_1"));
            Screen.Edit("Inp_Section3_2", "2000");
            MainWindow.Press("AdjustGenCode", "Execute");
            Assert.AreEqual("M900\r\nS2000 M03\r\nG04 X3\r\nM19\r\nG04 X3\r\nM05\r\nM901\r\nM30\r\n", LastProgram());

            Catch(12, 6, 0, 1000000, 1);
            Catch(4, 22, 1, 1000000, 0);
            Catch(4, 23, 1, 1000000, 0);
            Catch(4, 22, 1, 1100000, 90);
            Catch(4, 23, 1, 1100000, 100);
            Catch(14, 6, 0, 1250000, 1);
            Cnc.Simulate.CncStatusChanged();
            Assert.IsTrue(MainWindow.PumpUntil(delegate { return Screen.Caption("Lab_Debug_1").Length > 0; }, 20000), "the test's result");
            Assert.AreEqual("0.25", Screen.Caption("Lab_Debug_1"));
            MainWindow.Press("Exit");
            Assert.IsInstanceOf<Scr_AdjustTuningMenu>(MainWindow.Active);
        }

        /// <summary>The mill's tapping cycle on the last feed axis of axis group 1 (Z); the result is the group's system variable 1802.</summary>
        [Test]
        public void SpindleTapping_RunsTheCycleOnTheFeedAxis_AndShowsTheSynchronisationError()
        {
            Open("Tapping");
            Assert.AreEqual("2", Screen.Value("Inp_Section3_11"));
            Screen.Edit("Inp_Section3_5", "-15");
            Screen.Edit("Inp_Section3_6", "200");
            MainWindow.Press("AdjustGenCode", "Execute");
            Assert.AreEqual("M900\r\nG90 G17\r\nG00 X0. Y0. Z5.\r\nS1000 M03\r\nG98 G84 X0. Y0. Z-15 R5. F1. K1 P200\r\nG80\r\nM05\r\nM901\r\nM30\r\n",
                LastProgram());

            Cnc.SystemVar[1, 1802] = 12.0;
            Catch(4, 0xF, 28817, 1000000, 5);
            Catch(4, 0xF, 28817, 1010000, 12);
            Catch(47, 6, 0, 1020000, 1);
            Cnc.Simulate.CncStatusChanged();
            Assert.IsTrue(MainWindow.PumpUntil(delegate { return Screen.Caption("Lab_Debug_1").Length > 0; }, 20000), "the test's result");
            Assert.AreEqual("12", Screen.Caption("Lab_Debug_1"));
            Cnc.SystemVar[1, 1802] = 0.0;
            MainWindow.Press("Exit");
        }

        /// <summary>The circle in the first plane (XY), at the screen's default radius and feed, metric (G71); no records come back.</summary>
        [Test]
        public void BallBar_RunsTheCircleOfThePlane_WithItsOwnKeys_AndTellsOfAFailedRecord()
        {
            Open("BallBar");
            Assert.AreEqual("BallBarAdjustNext", MainWindow.Bar.ActiveFenu);
            Assert.AreEqual(new string[] { "17", "X", "Y" }, new string[] { Screen.Value("Inp_AdjustVar1"), Screen.Caption("Lab_SysParamAxis1"), Screen.Caption("Lab_SysParamAxis2") });
            Screen.Edit("Inp_AdjustVar2", "3");
            MainWindow.Press("AdjustGenCode", "Execute");
            Assert.AreEqual("G71 G17 G90\r\nG00 X100.000 Y0. Z0.\r\nM900\r\nG04 X1\r\nG3 X100.000 Y0. Z0. I-100.000 F1000.000\r\nM901\r\nM30\r\n", LastProgram());
            Cnc.Simulate.CncStatusChanged();
            Assert.IsTrue(MainWindow.PumpUntil(delegate { return Screen.LastMessage.Contains("UnExpectedFail"); }, 20000), "the failed record");

            MainWindow.Press("ZoomIn", "ZoomOut");
            if (MainWindow.Bar.ActiveFenu != "BallBarAdjustNext")
                MainWindow.Key(Keys.Escape);
            MainWindow.Press("Exit");
            Assert.IsInstanceOf<Scr_AdjustTuningMenu>(MainWindow.Active);
            Assert.AreEqual("AdjustTuningMenu", MainWindow.Bar.ActiveFenu);
        }
    }
}
