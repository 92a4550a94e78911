using System.Threading;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using NUnit.Framework;

namespace Calleno.Tests.Parameters
{
    /// <summary>
    /// The adjust and tuning menu (Scr_AdjustTuningMenu) and the spindle's acceleration/deceleration
    /// test (Scr_AdjustApplication, SpindleAccDecAdjustDisplay/API, RecordPool, AdjustTemplate.xml): the
    /// test's program, run by the kernel, whose records the kernel's listener catches.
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

        [Test]
        public void BallBar_HasItsOwnKeys_AndExitLeadsBackToTheMenu()
        {
            MainWindow.Press("Parameter", "AdjustTuningApplication");
            MainWindow.Bar.Button["AdjustTuningMenu.AdjustApplication"].Enabled = true;
            Cnc.State.CncMode = Cnc.ECncMode.MachineAdjust;
            MainWindow.Press("AdjustApplication", "BallBar");
            Assert.IsInstanceOf<Scr_AdjustApplication>(MainWindow.Active);
            Assert.AreEqual("BallBarAdjustNext", MainWindow.Bar.ActiveFenu);
            MainWindow.Press("ZoomIn", "ZoomOut");
            if (MainWindow.Bar.ActiveFenu != "BallBarAdjustNext")
                MainWindow.Key(Keys.Escape);
            MainWindow.Press("Exit");
            Assert.IsInstanceOf<Scr_AdjustTuningMenu>(MainWindow.Active);
            Assert.AreEqual("AdjustTuningMenu", MainWindow.Bar.ActiveFenu);
        }
    }
}
