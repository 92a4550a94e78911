using System;
using Calleno.OpenCNC;
using Calleno.MMICommon.FlowChart_Calleno_SPD_Enum;
using Calleno.MMICommon.SerialParamEnum;
using SerialServoEnum = Calleno.OpenCNC.SerialServoEnum;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Feed-axis tuning on the Calleno drives: pick the axis, capture the two ends of the travel,
    /// choose what to tune and start, then show the results. From the results the advanced step
    /// (ChooseCase) lets the operator work out gains from a bandwidth, write them, jog the motor
    /// and store the values in the drive. The drive commands are the vendor's tuning commands
    /// (ServoCmdInfo) named below.
    /// </summary>
    class FlowChart_Calleno : FlowChart
    {
        protected const string CMD_AUX_FUNCTION = "Tunning-AuxFunction";
        protected const string CMD_SELECT = "Tunning-Select";
        protected const string CMD_CONTROL_MODE = "Tunning-ControlMode";
        protected const string CMD_STATUS = "Tunning-Status";
        protected const string CMD_JOG_DIRECTION = "Tunning-JogDirection";

        /// <summary>
        /// Commands of the gains, in Gain order.
        /// </summary>
        private static readonly string[] m_szGainCmd = new string[]
        {
            "Tunning-PosLoopGain",
            "Tunning-SpdLoopGain",
            "Tunning-SpdLoopTime",
            "Tunning-SpdFilterTime",
            "Tunning-TrqCmdFilterTime"
        };

        /// <summary>
        /// Commands of the jog settings, EAdvTuningIndex JOGSPEED, ACCELERATION and JERK.
        /// </summary>
        private static readonly string[] m_szJogCmd = new string[]
        {
            "Tunning-JogSpeed",
            "Tunning-Acceleration",
            "Tunning-Jerk"
        };

        /// <summary>
        /// Fields of the advanced step: "P" + (11 + EAdvTuningIndex), then the jog direction.
        /// </summary>
        private const int ADV_FIELD_BASE = 11;
        private static readonly string JOG_DIRECTION_FIELD = "P" + (ADV_FIELD_BASE + (int)SerialServoEnum.EAdvTuningIndex.COUNT).ToString();

        private readonly ControlMode m_ControlMode;
        private readonly int m_nResultStep;
        private readonly int m_nAdvancedStep;

        public FlowChart_Calleno()
            : this(false)
        {
        }

        /// <summary>
        /// The spindle flow has no travel to capture and tunes under speed control.
        /// </summary>
        protected FlowChart_Calleno(bool bSpindle)
            : base()
        {
            string szKind = bSpindle ? "SPD" : "";
            m_ControlMode = bSpindle ? ControlMode.VelControl : ControlMode.PosControl;

            AT_Step Temp;
            Temp.strScr = "AutoTuning_Home.xml";
            Temp.strFenu = "ST_AutoTuning_Home";
            Temp.strParamList = new string[] { "P1" };
            Temp.strUsedRetList = null;
            Temp.strActionList = new string[] { "CheckAxis" };
            Temp.nState = AT_State.SetAxis;
            m_tStepList.Add(Temp);
            if (!bSpindle)
            {
                Temp.strScr = "AutoTuning_SetLimit_2000.xml";
                Temp.strFenu = "ST_AutoTuning_Limit";
                Temp.strParamList = new string[] { "P2", "P3", "P4", "P5" };
                Temp.strUsedRetList = new string[] { "R1" };
                Temp.strActionList = new string[] { "CheckLimit" };
                Temp.nState = AT_State.SetLimit;
                m_tStepList.Add(Temp);
            }
            Temp.strScr = "AutoTuning_" + szKind + "SetMode_2000.xml";
            Temp.strFenu = "ST_AutoTuning_Mode";
            Temp.strParamList = new string[] { "P6" };
            Temp.strUsedRetList = new string[] { "R1" };
            Temp.strActionList = bSpindle ?
                new string[] { "WriteSelect", "StartTun", "CheckTunStatus" } :
                new string[] { "WriteSelect", "WriteStroke", "StartTun", "CheckTunStatus" };
            Temp.nState = AT_State.SetMode;
            m_tStepList.Add(Temp);
            Temp.strScr = "AutoTuning_" + szKind + "Result_2000.xml";
            Temp.strFenu = "ST_AutoTuning_Result";
            Temp.strParamList = null;
            Temp.strUsedRetList = new string[] { "R1" };
            Temp.strActionList = null;
            Temp.nState = AT_State.Tunning;
            m_tStepList.Add(Temp);
            m_nResultStep = m_tStepList.Count - 1;
            Temp.strScr = "AutoTuning_" + szKind + "Advanced_2000.xml";
            Temp.strFenu = "ST_AutoTuning_Advanced";
            Temp.strParamList = new string[(int)SerialServoEnum.EAdvTuningIndex.COUNT + 1];
            for (int i = 0; i < Temp.strParamList.Length; i++)
                Temp.strParamList[i] = "P" + (ADV_FIELD_BASE + i).ToString();
            Temp.strUsedRetList = new string[] { "R1" };
            Temp.strActionList = null;
            Temp.nState = AT_State.AdavncedMode;
            m_tStepList.Add(Temp);
            m_nAdvancedStep = m_tStepList.Count - 1;
        }

        /// <summary>
        /// Limits as pairs (displayed coordinate, command position); CalculateGain reads the
        /// bandwidth field and fills the gain fields in Gain order.
        /// </summary>
        public override string[] QueryActionParamList(string szAction)
        {
            switch (szAction)
            {
                case "SetLimit1":
                    return new string[] { "P2", "P3" };
                case "SetLimit2":
                    return new string[] { "P4", "P5" };
                case "CalculateGain":
                    string[] szNames = new string[m_szGainCmd.Length + 1];
                    for (int i = 0; i < szNames.Length; i++)
                        szNames[i] = "P" + (ADV_FIELD_BASE + (int)SerialServoEnum.EAdvTuningIndex.BANDWIDTH + i).ToString();
                    return szNames;
                default:
                    return null;
            }
        }

        public override ErrCode ExecuteAction(string szAction)
        {
            switch (szAction)
            {
                case "WriteSelect":
                    return WriteData("P6", CMD_SELECT);
                default:
                    return base.ExecuteAction(szAction);
            }
        }

        /// <summary>
        /// Asks the operator, hands the axis to the drive in the flow's control mode, shows the
        /// result page and enables the drive's tuning; a failed start aborts.
        /// </summary>
        public override ErrCode StartTun()
        {
            if (!m_StateCallFunc(AT_State.QueryStartTun, AxisIndex, "", "", null))
                return ErrCode.UserAbort;
            ErrCode nRetVal = SwitchToAutoMode();
            if (nRetVal != ErrCode.Success)
                return nRetVal;
            nRetVal = WriteCommand(CMD_CONTROL_MODE, (int)m_ControlMode);
            if (nRetVal != ErrCode.Success)
            {
                AbortAutoTuning();
                return nRetVal;
            }

            AT_Step Next = m_tStepList[m_nStep + 1];
            m_StateCallFunc(AT_State.StartTun, AxisIndex, Next.strScr, Next.strFenu, GetResultList(Next.strUsedRetList));
            nRetVal = WriteCommand(CMD_AUX_FUNCTION, (int)AuxFunction.EnableTuning);
            if (nRetVal != ErrCode.Success)
                AbortAutoTuning();
            return nRetVal;
        }

        /// <summary>
        /// The drive reports IN_PROCESS while it tunes and a final result after.
        /// </summary>
        public override void CTimerEvent(object sender, EventArgs e)
        {
            int nStatus = (int)SerialServoEnum.ETuningResult.IN_PROCESS;
            ReadCommand(CMD_STATUS, ref nStatus);
            if (nStatus == (int)SerialServoEnum.ETuningResult.IN_PROCESS)
                m_StateCallFunc(AT_State.Tunning, AxisIndex, "", "", null);
            else
                StopAutoTuning();
        }

        public override void StopAutoTuning()
        {
            m_tmrOCB.Enabled = false;
            int nStatus = (int)SerialServoEnum.ETuningResult.FAIL;
            ReadCommand(CMD_STATUS, ref nStatus);
            WriteCommand(CMD_AUX_FUNCTION, (int)AuxFunction.NoAction);
            ShowMessageBox.Show(ResMap.Lookup(GetResultMessage((SerialServoEnum.ETuningResult)nStatus)));
            m_StateCallFunc(AT_State.Result, AxisIndex, "", "", null);
        }

        public override void AbortAutoTuning()
        {
            m_tmrOCB.Enabled = false;
            WriteCommand(CMD_AUX_FUNCTION, (int)AuxFunction.NoAction);
            ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::AbortTuning"));
            m_StateCallFunc(AT_State.Result, AxisIndex, "", "", null);
        }

        /// <summary>
        /// Advanced goes from the results to the advanced page; Normal stops any jog and goes back
        /// to the results.
        /// </summary>
        public override void ChooseCase(Branch Tune_Case)
        {
            if (m_tmrOCB.Enabled)
                return;
            if (Tune_Case == Branch.Advanced && m_nStep == m_nResultStep && isSupportAdvanceTuning())
            {
                m_nStep = m_nAdvancedStep;
                AT_Step Step = m_tStepList[m_nStep];
                m_StateCallFunc(Step.nState, AxisIndex, Step.strScr, Step.strFenu, GetResultList(Step.strUsedRetList));
            }
            else if (Tune_Case == Branch.Normal && m_nStep == m_nAdvancedStep)
            {
                ExecuteStopMotor();
                m_nStep = m_nResultStep;
                m_StateCallFunc(AT_State.Result, AxisIndex, m_tStepList[m_nStep].strScr, "", GetResultList(m_tStepList[m_nStep].strUsedRetList));
            }
        }

        public override bool isSupportAdvanceTuning()
        {
            return ServoCmdInfo.FindFuncCmd(CurAxis.VendorID, m_szGainCmd[0]) != null;
        }

        /// <summary>
        /// On the advanced page the gain fields are also written to the drive.
        /// </summary>
        public override void SetParameter(object[] param)
        {
            base.SetParameter(param);
            if (m_nStep != m_nAdvancedStep)
                return;
            for (int i = 0; i < m_szGainCmd.Length; i++)
            {
                if (WriteData(AdvField(SerialServoEnum.EAdvTuningIndex.POSITION_GAIN + i), m_szGainCmd[i]) == ErrCode.WriteServo)
                    return;
            }
        }

        /// <summary>
        /// Common cascade rules from the speed-loop bandwidth B (Hz), in Gain order: position gain
        /// 2πB/4 (1/s), speed gain B (Hz), speed integral time 4000/(2πB) ms, speed filter time
        /// 1000/(2π·8B) ms and torque filter time 1000/(2π·4B) ms. For B = 100: 157.1, 100, 6.37,
        /// 0.2 and 0.4.
        /// </summary>
        public override double[] CalculateGain(int nBandwidth)
        {
            double[] dGain = new double[m_szGainCmd.Length];
            if (nBandwidth <= 0)
                return dGain;
            double dOmega = 2 * Math.PI * nBandwidth;
            dGain[(int)Gain.PosLoopGain] = Math.Round(dOmega / 4, 1);
            dGain[(int)Gain.SpdLoopGain] = nBandwidth;
            dGain[(int)Gain.SpdLoopTime] = Math.Round(4000 / dOmega, 2);
            dGain[(int)Gain.SpdFilterTime] = Math.Round(1000 / (8 * dOmega), 2);
            dGain[(int)Gain.TrqCmdFilterTime] = Math.Round(1000 / (4 * dOmega), 2);
            return dGain;
        }

        /// <summary>
        /// Writes the jog settings and hands the axis to the drive for jogging.
        /// </summary>
        public override ErrCode EnableAuxFunction(object[] param)
        {
            base.SetParameter(param);
            for (int i = 0; i < m_szJogCmd.Length; i++)
            {
                ErrCode nRetVal = WriteData(AdvField(SerialServoEnum.EAdvTuningIndex.JOGSPEED + i), m_szJogCmd[i]);
                if (nRetVal != ErrCode.Success)
                    return nRetVal;
            }
            ErrCode rc = SwitchToAutoMode();
            if (rc != ErrCode.Success)
                return rc;
            return WriteCommand(CMD_AUX_FUNCTION, (int)AuxFunction.Jog);
        }

        /// <summary>
        /// Jogs in the direction of the direction field (forward when it is not set).
        /// </summary>
        public override ErrCode ExecuteJogMotor()
        {
            int nDirection = (int)JogDirection.Forward;
            object Value = GetData(JOG_DIRECTION_FIELD);
            if (Value is int)
                nDirection = (int)Value;
            return WriteCommand(CMD_JOG_DIRECTION, nDirection);
        }

        public override ErrCode ExecuteStopMotor()
        {
            ErrCode nRetVal = WriteCommand(CMD_JOG_DIRECTION, (int)JogDirection.Stop);
            WriteCommand(CMD_AUX_FUNCTION, (int)AuxFunction.NoAction);
            LeaveAutoMode();
            return nRetVal;
        }

        /// <summary>
        /// Stores the drive's parameters permanently.
        /// </summary>
        public override void PermaStorage()
        {
            if (!Machine.SerialServo.WriteData(CurAxis.nPortID, (int)CALLENO_DRV_PARAM.PARAM_SAVE, 4, 1))
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::PermaStorageFail"));
        }

        private static string AdvField(SerialServoEnum.EAdvTuningIndex Index)
        {
            return "P" + (ADV_FIELD_BASE + (int)Index).ToString();
        }

        private static string GetResultMessage(SerialServoEnum.ETuningResult Result)
        {
            switch (Result)
            {
                case SerialServoEnum.ETuningResult.SUCCESS:
                    return "MMI::AutoTuning::MSG::StopAutoTunning";
                case SerialServoEnum.ETuningResult.ABORT:
                    return "MMI::AutoTuning::MSG::AbortTuning";
                case SerialServoEnum.ETuningResult.SERVO_ALARM:
                    return "MMI::AutoTuning::MSG::ServoAlarmOccurErr";
                case SerialServoEnum.ETuningResult.OPRATION_ERR:
                    return "MMI::AutoTuning::MSG::OperationErr";
                case SerialServoEnum.ETuningResult.INTERRUPT_BY_ABNORMAL:
                    return "MMI::AutoTuning::MSG::InterruptByAbnormal";
                case SerialServoEnum.ETuningResult.INERTIA_ESTIMATE_ERR:
                    return "MMI::AutoTuning::MSG::InertiaEstimateErr";
                default:
                    return "MMI::AutoTuning::MSG::TuningFail";
            }
        }
    }
}
