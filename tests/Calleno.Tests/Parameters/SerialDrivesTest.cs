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
        private CncMonShell m_Shell;

        /// <summary>Axis n's name as the screens show it.</summary>
        private static string Axis(int n)
        {
            return Machine.Axis.GetName(n, true);
        }

        private static int Drive(int nPort, int nIndex, int nSubIndex)
        {
            int nValue = -1;
            Cnc.ServoNet.ReadData(nPort, nIndex, nSubIndex, ref nValue);
            return nValue;
        }

        [OneTimeSetUp]
        public void StartTheDrives()
        {
            Cnc.ServoNet.WriteData(1, 8393, 4, 400);
            Cnc.ServoNet.WriteData(2, 8393, 4, 410);
            Cnc.ServoNet.WriteData(3, 8450, 2, 300);
            Cnc.ServoNet.WriteData(3, 8448, 2, 0x10);
            Cnc.Simulate.DriveInfo(1, 17, "A02");
            Cnc.Simulate.DriveInfo(3, 20, "SGM7J");
            Machine.SerialServo.Initialize();
            CncMonShell.WaitFor(delegate { return Machine.SerialServo.isServoDataReady; }, "the drives' parameters");
        }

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
        public void MakersMenu_ShowsTheChosenMakersTable_AndValuesGoToTheDrive()
        {
            Scr_SerialTunning tuning = m_Shell.Add(new Scr_SerialTunning());
            m_Shell.Add(new Scr_SerialParamMenu());
            FieldInfo ready = typeof(Scr_SerialTunning).GetField("m_bTableReady", BindingFlags.NonPublic | BindingFlags.Instance);
            CncMonShell.WaitFor(delegate { return (bool)ready.GetValue(tuning); }, "the drives' tables");

            m_Shell.Press("ParameterNext", "SerialTunning");
            Assert.AreEqual("CALLENO", m_Shell.Page.ComponentProperty["SerialServoType.RB_ServoType0.Caption"]);
            Assert.AreEqual(Axis(0) + ", " + Axis(1) + ", S1", m_Shell.Page.ComponentProperty["SerialServoType.RB_ServoType0.HintLabel"]);
            Assert.AreEqual("YASKAWA_SIGMA_5", m_Shell.Page.ComponentProperty["SerialServoType.RB_ServoType1.Caption"]);
            m_Shell.Key(Keys.Down);
            m_Shell.Key(Keys.Enter);

            Assert.AreSame(tuning, m_Shell.Active);
            Assert.AreEqual(Axis(2), m_Shell.Page.ComponentProperty["Lab_AxisHead_1.Caption"]);
            Assert.AreEqual("Pn1-02", m_Shell.Page.ComponentProperty["ParamGrid.Lab_ParamNo[2].Caption"]);
            Assert.AreEqual("300", m_Shell.Page.ComponentProperty["ParamGrid.Inp_AxisParam_1[2].Value"]);

            try
            {
                m_Shell.FocusTo("ParamGrid.Inp_AxisParam_1[2]");
                m_Shell.Input("450");
                m_Shell.Key(Keys.Enter);
                Assert.AreEqual(450, Drive(3, 8450, 2));
                Assert.AreEqual("450", m_Shell.Page.ComponentProperty["ParamGrid.Inp_AxisParam_1[2].Value"]);
                CollectionAssert.Contains(m_Shell.DriveWrites, "3:8450:2=450");

                m_Shell.FocusTo("ParamGrid.Inp_AxisParam_1[1]");
                m_Shell.Key(Keys.Enter);
                Assert.AreEqual("0010", m_Shell.Page.ComponentProperty["Inp_Value.Value"]);
                m_Shell.Key(Keys.Enter);
                m_Shell.Type("2A");
                m_Shell.Key(Keys.Enter);
                m_Shell.Press("SerialTunningInput", "OK");
                Assert.AreEqual(0x2A, Drive(3, 8448, 2));
                Assert.IsNull(tuning.ActivePanel);
            }
            finally
            {
                Cnc.ServoNet.WriteData(3, 8450, 2, 300);
                Cnc.ServoNet.WriteData(3, 8448, 2, 0x10);
            }
        }

        [Test]
        public void AutoTuning_TunesACallenoAxis_StepByStep_AndRefusesEqualLimits()
        {
            Cnc.Simulate.DebugVariable((int)Cnc.EDebugVars.axLIU8_SEND_POSI_CMD_1, 0);
            m_Shell.Add(new Scr_STAutoTune());
            try
            {
                m_Shell.Press("Servo", "AutoTune");
                string szList = m_Shell.Page.ComponentProperty["Param1.ListItems"];
                StringAssert.Contains("<ItemCaption>" + Axis(0) + "</ItemCaption><ItemValue>0</ItemValue>", szList);
                StringAssert.Contains("<ItemCaption>" + Axis(2) + "</ItemCaption><ItemValue>2</ItemValue>", szList);

                m_Shell.Press("ST_AutoTuning_Home", "Next");
                Assert.AreEqual("AutoTuning_SetLimit_2000", m_Shell.Page.PageName);
                Assert.AreEqual(Axis(0), m_Shell.Page.ComponentProperty["Result1.Caption"]);
                m_Shell.Press("ST_AutoTuning_Limit", "Limit1");
                m_Shell.Press("ST_AutoTuning_Limit", "Limit2");
                m_Shell.Press("ST_AutoTuning_Limit", "Next");
                StringAssert.Contains("LimitError", m_Shell.Dialogs[0]);
                Assert.AreEqual("AutoTuning_SetLimit_2000", m_Shell.Page.PageName);

                Cnc.Simulate.DebugVariable((int)Cnc.EDebugVars.axLIU8_SEND_POSI_CMD_1, 50000);
                m_Shell.Press("ST_AutoTuning_Limit", "Limit2");
                m_Shell.Press("ST_AutoTuning_Limit", "Next");
                Assert.AreEqual("AutoTuning_SetMode_2000", m_Shell.Page.PageName);

                m_Shell.FocusTo("Param6");
                m_Shell.Key(Keys.Enter);
                m_Shell.Type("2");
                m_Shell.Key(Keys.Enter);
                m_Shell.Press("ST_AutoTuning_Mode", "Next");
                Assert.AreEqual(2, Drive(1, 8449, 4));
                Assert.AreEqual(50000, Drive(1, 8453, 4));
                Assert.AreEqual(1, Drive(1, 8450, 4));
                Assert.AreEqual(2, Drive(1, 8448, 4));
                Assert.AreEqual("AutoTuning_Result_2000", m_Shell.Page.PageName);
                Assert.AreEqual("400 (0.1/s)", m_Shell.Page.ComponentProperty["P1-01.Value"]);

                Cnc.ServoNet.WriteData(1, 8451, 4, 1);
                CncMonShell.WaitFor(delegate { return m_Shell.Fenu.ActiveFenu == "ST_AutoTuning_Calleno_Result"; }, "the tuning's end");
                Assert.AreEqual(0, Drive(1, 8448, 4));
            }
            finally
            {
                Cnc.ServoNet.WriteData(1, 8451, 4, 0);
            }
        }

        [Test]
        public void DriveInformation_ListsTheAxesWithWhatTheirDrivesTell()
        {
            m_Shell.Add(new Scr_SerialServoInfo());
            m_Shell.Press("Servo", "NormalAxisInfo");
            m_Shell.Key(Keys.PageDown);

            Assert.AreEqual(Axis(0), m_Shell.Page.ComponentProperty["Lab_AxisName_1.Caption"]);
            Assert.AreEqual(Axis(2), m_Shell.Page.ComponentProperty["Lab_AxisName_3.Caption"]);
            Assert.AreEqual("MMI::CallenoServo::Caption::DriveModelA02", m_Shell.Page.ComponentProperty["ParamGrid.Lab_AxisInfo_1[1].Caption"]);
            Assert.AreEqual("SGM7J", m_Shell.Page.ComponentProperty["ParamGrid.Lab_AxisInfo_3[4].Caption"]);
            Assert.AreEqual("N/A", m_Shell.Page.ComponentProperty["ParamGrid.Lab_AxisInfo_3[1].Caption"]);
        }

        [Test]
        public void FactoryDefaults_PutTheChosenAxisBackFromItsDrivesDefaultFile_WhenTheCncIsReady()
        {
            string szDir = "/DiskC/ServoBackup";
            Directory.CreateDirectory(szDir);
            string szMsg = "";
            string szBackup = SerialParamBackup.BackupSerialParam(@"\DiskC\ServoBackup", ref szMsg)[0];
            StringAssert.Contains("Pn1-02", File.ReadAllText(szDir + "/TunningParam.txt"));
            Directory.CreateDirectory("/DiskC/OpenCNC/Data/Servo");
            File.Copy(szBackup, "/DiskC/OpenCNC/Data/Servo/M2Sigma7_default.dat", true);
            int nKp = Drive(3, 8450, 2);
            Cnc.ServoNet.WriteData(3, 8450, 2, 990);
            Cnc.ServoNet.WriteData(1, 8393, 4, 550);
            try
            {
                    m_Shell.Add(new Scr_SerialParam());
                    m_Shell.Press("Servo", "Default");
                    Assert.AreEqual(Axis(2), m_Shell.Page.ComponentProperty["AxesItem.Cbx_AxisItem3.Caption"]);
                    m_Shell.FocusTo("AxesItem.Cbx_AxisItem3");
                    m_Shell.Key(Keys.Enter);

                    Cnc.State.CncStatus = Cnc.ECncStatus.CycleStart;
                    m_Shell.Press("SerialDefault", "Restore");
                    Assert.AreEqual(990, Drive(3, 8450, 2));
                    StringAssert.Contains("TransferNotReady", m_Shell.Dialogs[0]);

                    Cnc.State.CncStatus = Cnc.ECncStatus.Ready;
                    m_Shell.Press("SerialDefault", "Restore");
                    Assert.AreEqual(nKp, Drive(3, 8450, 2));
                    Assert.AreEqual(550, Drive(1, 8393, 4));
                    Assert.AreEqual(1, Drive(3, 8960, 2));
                    StringAssert.Contains("RestoreSerialSuccess", m_Shell.Dialogs[1]);
            }
            finally
            {
                Cnc.State.CncStatus = Cnc.ECncStatus.Ready;
                Cnc.ServoNet.WriteData(1, 8393, 4, 400);
                Directory.Delete(szDir, true);
            }
        }
    }
}
