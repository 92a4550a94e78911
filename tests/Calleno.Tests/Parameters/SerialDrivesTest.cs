/*
 * Drives the serial-servo screens through their soft keys and checks the values they send to the
 * drives by reading them back over Cnc.ServoNet, using the port, index and subindex each drive
 * uses. The SetUp method waits until CncMon has loaded the drives' tables, which the tuning screen
 * signals through a private flag read by reflection; every test then starts from the home screen.
 * Each test writes back the drive values it changed in a finally block. The M3 class sets its own
 * servo type in a one-time setup before the window starts, and closes the window when its tests
 * end.
 */
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Calleno.MMICommon;
using Calleno.OpenCNC;
using NUnit.Framework;

namespace Calleno.Tests.Parameters
{
    /// <summary>
    /// The serial drives: the makers' menu (Scr_SerialParamMenu), their parameter tables and input
    /// panel (Scr_SerialTunning, Scr_TunningInput), the drives' information (Scr_SerialServoInfo) and
    /// the factory defaults (Scr_SerialParam with SerialParamBackup/Restore), and the auto-tuning wizard
    /// (Scr_STAutoTune, TuneFlowManager, the Calleno drive's flow). The drives answer as the
    /// device's do: X, Y and spindle S1 on Calleno drives (ports 1, 2, 4), Z on a Yaskawa Sigma-5 (port 3); CncMon's
    /// start has loaded their parameters (Machine.SerialServo.Initialize, ServoCacheData).
    /// </summary>
    [TestFixture, Apartment(ApartmentState.STA)]
    public class SerialDrivesTest
    {
        [SetUp]
        public void Home()
        {
            Screen.Home();
            // the operator waits for the drives' tables that CncMon loads once they answer (the
            // load's progress window is not opened here)
            Scr_SerialTunning tuning = MainWindow.Find<Scr_SerialTunning>(MainWindow.Form);
            // m_bTableReady is private, so it is read by reflection. PumpUntil keeps the window's
            // messages flowing until the flag turns true or 20000 passes, and the assert message
            // names what was awaited.
            FieldInfo ready = typeof(Scr_SerialTunning).GetField("m_bTableReady", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.IsTrue(MainWindow.PumpUntil(delegate { return (bool)ready.GetValue(tuning); }, 20000), "the drives' tables");
        }

        /// <summary>Axis n's name as the screens show it.</summary>
        private static string Axis(int n)
        {
            return Machine.Axis.GetName(n, true);
        }

        private static int Drive(int nPort, int nIndex, int nSubIndex)
        {
            // Starts at -1, so a read that leaves the ref value unset shows as -1 rather than as a
            // real 0.
            int nValue = -1;
            Cnc.ServoNet.ReadData(nPort, nIndex, nSubIndex, ref nValue);
            return nValue;
        }

        [Test]
        public void MakersMenu_ShowsTheChosenMakersTable_AndValuesGoToTheDrive()
        {
            MainWindow.Press("Parameter", "SerialTunning");
            Assert.AreEqual("Servo", MainWindow.Bar.ActiveFenu);
            Assert.AreEqual("CALLENO", Screen.Caption("SerialServoType.RB_ServoType0"));
            // The hint lists the axes that each maker's drives serve: X, Y and S1 for the first
            // maker.
            Assert.AreEqual(Axis(0) + ", " + Axis(1) + ", S1", Screen.Page.ComponentProperty["SerialServoType.RB_ServoType0.HintLabel"]);
            Assert.AreEqual("YASKAWA_SIGMA_5", Screen.Caption("SerialServoType.RB_ServoType1"));
            // Down then Enter picks the second maker, so the table opens on Z, the axis on port 3.
            MainWindow.Key(Screen.Page, Keys.Down);
            MainWindow.Key(Screen.Page, Keys.Enter);

            Assert.IsInstanceOf<Scr_SerialTunning>(MainWindow.Active);
            Assert.AreEqual("SerialTunning", MainWindow.Bar.ActiveFenu);
            Assert.AreEqual(Axis(2), Screen.Caption("Lab_AxisHead_1"));
            Assert.AreEqual("Pn1-02", Screen.Caption("ParamGrid.Lab_ParamNo[2]"));
            Assert.AreEqual("300", Screen.Value("ParamGrid.Inp_AxisParam_1[2]"));
            try
            {
                // Row 2 is Pn1-02. 450 entered there is written to port 3, index 8450, subindex 2,
                // and the grid then shows 450.
                Screen.FocusTo("ParamGrid.Inp_AxisParam_1[2]");
                MainWindow.InputLine = "450";
                MainWindow.Key(Screen.Page, Keys.Enter);
                Assert.AreEqual(450, Drive(3, 8450, 2));
                Assert.AreEqual("450", Screen.Value("ParamGrid.Inp_AxisParam_1[2]"));

                Screen.FocusTo("ParamGrid.Inp_AxisParam_1[1]", Keys.Up);
                // Enter on row 1 opens the input panel instead, which works in hex: it reads
                // "0010", "2A" is typed, and 0x2A (42) is written at index 8448.
                MainWindow.Key(Screen.Page, Keys.Enter);
                Assert.AreEqual("SerialTunningInput", MainWindow.Bar.ActiveFenu);
                Assert.AreEqual("0010", Screen.Value("Inp_Value"));
                Screen.Edit(null, "2A");
                MainWindow.Press("OK");
                Assert.AreEqual(0x2A, Drive(3, 8448, 2));
                // OK closes the panel and returns to the table's menu.
                Assert.IsNull(MainWindow.Active.ActivePanel);
                Assert.AreEqual("SerialTunning", MainWindow.Bar.ActiveFenu);

                // ALL lists more parameters than COM: row 3 holds Fn-30 under ALL and is empty
                // under COM.
                MainWindow.Press("SerialParm_ALL");
                Assert.AreEqual("Fn-30", Screen.Caption("ParamGrid.Lab_ParamNo[3]"));
                MainWindow.Press("SerialParm_COM");
                Assert.AreEqual("", Screen.Caption("ParamGrid.Lab_ParamNo[3]"));
                MainWindow.Press("AutoTune");
                Assert.IsInstanceOf<Scr_STAutoTune>(MainWindow.Active);
                Assert.AreEqual("ST_AutoTuning_Home", MainWindow.Bar.ActiveFenu);
                MainWindow.Press("Exit");
                Assert.IsInstanceOf<Scr_SerialTunning>(MainWindow.Active);
            }
            finally
            {
                // Restores the two values the table showed at the start, 300 and 0x10.
                Cnc.ServoNet.WriteData(3, 8450, 2, 300);
                Cnc.ServoNet.WriteData(3, 8448, 2, 0x10);
            }
        }

        [Test]
        public void AutoTuning_TunesACallenoAxis_StepByStep_AndRefusesEqualLimits()
        {
            // The limit keys take this debug variable's value. Both limits taken at 0 are equal
            // and refused with LimitError; once the variable is 50000, Limit2 takes that value and
            // Next moves on.
            Cnc.Simulate.DebugVariable((int)Cnc.EDebugVars.axLIU8_SEND_POSI_CMD_1, 0);
            try
            {
                MainWindow.Press("Parameter", "SerialTunning", "AutoTune");
                Assert.IsInstanceOf<Scr_STAutoTune>(MainWindow.Active);
                Assert.AreEqual("ST_AutoTuning_Home", MainWindow.Bar.ActiveFenu);
                string szList = Screen.Page.ComponentProperty["Param1.ListItems"];
                StringAssert.Contains("<ItemCaption>" + Axis(0) + "</ItemCaption><ItemValue>0</ItemValue>", szList);
                StringAssert.Contains("<ItemCaption>" + Axis(2) + "</ItemCaption><ItemValue>2</ItemValue>", szList);

                // Next then Prev returns to the home page of the wizard.
                MainWindow.Press("Next", "Prev");
                Assert.AreEqual("ST_AutoTuning_Home", MainWindow.Bar.ActiveFenu);
                MainWindow.Press("Next");
                Assert.AreEqual("AutoTuning_SetLimit_2000", Screen.Page.PageName);
                Assert.AreEqual("ST_AutoTuning_Limit", MainWindow.Bar.ActiveFenu);
                Assert.AreEqual(Axis(0), Screen.Caption("Result1"));
                MainWindow.Press("Limit1", "Limit2", "Next");
                StringAssert.Contains("LimitError", Screen.LastMessage);
                Assert.AreEqual("AutoTuning_SetLimit_2000", Screen.Page.PageName);

                Cnc.Simulate.DebugVariable((int)Cnc.EDebugVars.axLIU8_SEND_POSI_CMD_1, 50000);
                MainWindow.Press("Limit2", "Next");
                Assert.AreEqual("AutoTuning_SetMode_2000", Screen.Page.PageName);

                // On Next, Param6's 2 and the limits become the drive's settings on port 1,
                // subindex 4: 2 at index 8449, 50000 at 8453, 1 at 8450 and 2 at 8448.
                Screen.Edit("Param6", "2");
                MainWindow.Press("Next");
                Assert.AreEqual(2, Drive(1, 8449, 4));
                Assert.AreEqual(50000, Drive(1, 8453, 4));
                Assert.AreEqual(1, Drive(1, 8450, 4));
                Assert.AreEqual(2, Drive(1, 8448, 4));
                Assert.AreEqual("AutoTuning_Result_2000", Screen.Page.PageName);
                Assert.AreEqual("400 (0.1/s)", Screen.Value("P1-01"));

                // The test writes 1 at index 8451 itself, then pumps until the screen reports
                // StopAutoTunning; index 8448 is back at 0 afterwards.
                Cnc.ServoNet.WriteData(1, 8451, 4, 1);
                Assert.IsTrue(MainWindow.PumpUntil(delegate { return Screen.LastMessage.Contains("StopAutoTunning"); }, 20000), "the tuning's end");
                MainWindow.Pump(300);
                Assert.AreEqual("ST_AutoTuning_Calleno_Result", MainWindow.Bar.ActiveFenu);
                Assert.AreEqual(0, Drive(1, 8448, 4));

                MainWindow.Press("Save");
                // the drive took the save command and has finished it: no failure follows the question
                Assert.AreEqual(0, Drive(1, 0x27EE, 4));
                StringAssert.Contains("ShowPermaStorage", Screen.LastMessage);
                // this drive offers no advanced tuning: its key is hidden
                Assert.IsFalse(MainWindow.Bar.Button["ST_AutoTuning_Calleno_Result.AdvancedMode"].Visible);
                // Exit ends the tuning with EndTuning and returns to AdjustTuningMenu.
                MainWindow.Press("Exit");
                StringAssert.Contains("EndTuning", Screen.LastMessage);
                Assert.AreEqual("AdjustTuningMenu", MainWindow.Bar.ActiveFenu);
            }
            finally
            {
                // Index 8451 goes back to 0 whatever point the run reached.
                Cnc.ServoNet.WriteData(1, 8451, 4, 0);
            }
        }

        [Test]
        public void DriveInformation_ListsTheAxesWithWhatTheirDrivesTell()
        {
            MainWindow.Press("Parameter", "SerialTunning", "NormalAxisInfo");
            Assert.IsInstanceOf<Scr_SerialServoInfo>(MainWindow.Active);
            // PageDown is pressed first, and the captions are read from the page it leaves shown.
            MainWindow.Key(Screen.Page, Keys.PageDown);

            Assert.AreEqual(Axis(0), Screen.Caption("Lab_AxisName_1"));
            Assert.AreEqual(Axis(2), Screen.Caption("Lab_AxisName_3"));
            // X's model comes as a resource key, while Z's drive reports SGM7J in row 4 and N/A in
            // row 1.
            Assert.AreEqual("MMI::CallenoServo::Caption::DriveModelA02", Screen.Caption("ParamGrid.Lab_AxisInfo_1[1]"));
            Assert.AreEqual("SGM7J", Screen.Caption("ParamGrid.Lab_AxisInfo_3[4]"));
            Assert.AreEqual("N/A", Screen.Caption("ParamGrid.Lab_AxisInfo_3[1]"));
        }

        [Test]
        public void FactoryDefaults_PutTheChosenAxisBackFromItsDrivesDefaultFile_WhenTheCncIsReady()
        {
            string szDir = "/DiskC/ServoBackup";
            Directory.CreateDirectory(szDir);
            string szMsg = "";
            // The backup returns the paths of the files it wrote. The first path is copied to the
            // default file that Restore is expected to read, and the text file beside it lists
            // Pn1-02.
            string szBackup = SerialParamBackup.BackupSerialParam(@"\DiskC\ServoBackup", ref szMsg)[0];
            StringAssert.Contains("Pn1-02", File.ReadAllText(szDir + "/TunningParam.txt"));
            Directory.CreateDirectory("/DiskC/OpenCNC/Data/Servo");
            File.Copy(szBackup, "/DiskC/OpenCNC/Data/Servo/M2Sigma7_default.dat", true);
            // nKp keeps Z's current value. Z is then set to 990 so Restore has something to put
            // back, and X's 550 shows whether an axis that was not chosen is left alone.
            int nKp = Drive(3, 8450, 2);
            Cnc.ServoNet.WriteData(3, 8450, 2, 990);
            Cnc.ServoNet.WriteData(1, 8393, 4, 550);
            try
            {
                MainWindow.Press("Parameter", "SerialTunning", "Default");
                Assert.AreEqual("SerialDefault", MainWindow.Bar.ActiveFenu);
                Assert.AreEqual(Axis(2), Screen.Caption("AxesItem.Cbx_AxisItem3"));
                Screen.FocusTo("AxesItem.Cbx_AxisItem3");
                MainWindow.Press("Select");

                // During CycleStart, Restore is refused with TransferNotReady and Z keeps 990.
                Cnc.State.CncStatus = Cnc.ECncStatus.CycleStart;
                MainWindow.Press("Restore");
                Assert.AreEqual(990, Drive(3, 8450, 2));
                StringAssert.Contains("TransferNotReady", Screen.LastMessage);

                // Once the status is Ready, only the chosen axis is restored: Z gets nKp back, X
                // keeps 550, and index 8960 on Z reads 1.
                Cnc.State.CncStatus = Cnc.ECncStatus.Ready;
                MainWindow.Press("Restore");
                Assert.AreEqual(nKp, Drive(3, 8450, 2));
                Assert.AreEqual(550, Drive(1, 8393, 4));
                Assert.AreEqual(1, Drive(3, 8960, 2));
                StringAssert.Contains("RestoreSerialSuccess", Screen.LastMessage);

                MainWindow.Press("Exit");
                Assert.IsInstanceOf<Scr_SerialParamMenu>(MainWindow.Active);
            }
            finally
            {
                // The status, X's value and the backup directory are put back even after a failed
                // assert.
                Cnc.State.CncStatus = Cnc.ECncStatus.Ready;
                Cnc.ServoNet.WriteData(1, 8393, 4, 400);
                Directory.Delete(szDir, true);
            }
        }
    }
}

namespace Calleno.Tests.SerialDrivesM3
{
    using Calleno.Tests.Parameters;

    /// <summary>
    /// The MECHATROLINK-III drives' tuning table (Scr_SerialTuningM3) on a machine of servo type 103; the
    /// library reads the servo type once, at power-on, so this machine runs in a process of its own (its
    /// namespace). A Yaskawa Sigma-7S drive answers on channel 0 (X) holding Pn100..Pn102; CncMon's start
    /// has read its parameter dump.
    /// </summary>
    [TestFixture, Apartment(ApartmentState.STA)]
    public class TuningM3Test
    {
        [OneTimeSetUp]
        public void PowerOn()
        {
            // Servo type 103 must be set before the window starts, since it is read once at
            // power-on. The drive and its three parameters are put in place here too, before
            // CncMon reads the dump.
            Cnc.Param[9] = 103;
            Cnc.Simulate.DriveConnected(0, (int)Calleno.OpenCNC.SerialServoEnum.EVendorID.Yaskawa_Sigma7S);
            SerialServo.AxisParamPutValue(0, 0x100, 400);
            SerialServo.AxisParamPutValue(0, 0x101, 2000);
            SerialServo.AxisParamPutValue(0, 0x102, 40);
        }

        [OneTimeTearDown]
        public void PowerOff()
        {
            // Closes the main window once all the tests of this class are done.
            MainWindow.Close();
        }

        [Test]
        public void Tuning_ListsTheDrivesParameters_AndValuesGoToTheDrive()
        {
            Screen.Home();
            MainWindow.Press("Parameter", "SerialTunning");
            Assert.AreEqual("YASKAWA_SIGMA_7S", Screen.Caption("SerialServoType.RB_ServoType0"));
            // the operator waits for the drives' table that CncMon builds from their dumps
            Scr_SerialTuningM3 tuning = MainWindow.Find<Scr_SerialTuningM3>(MainWindow.Form);
            FieldInfo ready = typeof(Scr_SerialTuningM3).GetField("m_bTableReady", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.IsTrue(MainWindow.PumpUntil(delegate { return (bool)ready.GetValue(tuning); }, 20000), "the drive's table");
            // Enter opens the table of the one listed maker.
            MainWindow.Key(Screen.Page, Keys.Enter);

            Assert.IsInstanceOf<Scr_SerialTuningM3>(MainWindow.Active);
            Assert.AreEqual("Pn100", Screen.Caption("ParamGrid.Lab_ParamNo[1]"));
            Assert.AreEqual("400", Screen.Value("ParamGrid.Inp_AxisParam_1[1]"));
            Assert.AreEqual("Pn102", Screen.Caption("ParamGrid.Lab_ParamNo[3]"));
            Assert.AreEqual("40", Screen.Value("ParamGrid.Inp_AxisParam_1[3]"));
            // Row 2 is Pn101. 2500 entered there replaces the 2000 put in at power-on, and reading
            // 0x101 back from channel 0 gives 2500.
            Screen.FocusTo("ParamGrid.Inp_AxisParam_1[2]");
            MainWindow.InputLine = "2500";
            MainWindow.Key(Screen.Page, Keys.Enter);
            int nValue = 0;
            SerialServo.AxisParamGetValue(0, 0x101, ref nValue);
            Assert.AreEqual(2500, nValue);
        }
    }
}
