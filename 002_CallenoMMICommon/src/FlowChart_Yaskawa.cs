using System;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Feed-axis tuning on the Yaskawa drives: pick the axis, capture the two ends of the travel,
    /// write type, mode and stroke and start, then show the results. The stroke is the distance
    /// between the two captured command positions. StartTun reads the entry after the current
    /// step, so the order of the entries in m_tStepList matters.
    /// </summary>
    class FlowChart_Yaskawa : FlowChart
    {
        /// <summary>
        /// Operation value that starts the drive's tuning (as the spindle flow sends it).
        /// </summary>
        private const int OPERATION_START = 4;

        /// <summary>
        /// Bits of the drive's tuning status word (0x5096) and their messages; NORMAL (bit 0) alone
        /// is success.
        /// </summary>
        private const int STATUS_NORMAL = 0x01;
        private static readonly string[] m_szStatusMsg = new string[]
        {
            "",
            "MMI::AutoTuning::MSG::TuningFail",
            "MMI::AutoTuning::MSG::OperationErr",
            "MMI::AutoTuning::MSG::InterruptByAbnormal",
            "MMI::AutoTuning::MSG::InertiaEstimateErr",
            "MMI::AutoTuning::MSG::ServoAlarmOccurErr"
        };

        public FlowChart_Yaskawa()
            : base()
        {
            AT_Step Temp;
            Temp.strScr = "AutoTuning_Home.xml";
            Temp.strFenu = "ST_AutoTuning_Home";
            Temp.strParamList = new string[] { "P1" };
            Temp.strUsedRetList = null;
            Temp.strActionList = new string[] { "CheckAxis" };
            Temp.nState = AT_State.SetAxis;
            m_tStepList.Add(Temp);
            Temp.strScr = "AutoTuning_SetLimit_1000.xml";
            Temp.strFenu = "ST_AutoTuning_Limit";
            Temp.strParamList = new string[] { "P2", "P3", "P4", "P5" };
            Temp.strUsedRetList = new string[] { "R1" };
            Temp.strActionList = new string[] { "CheckLimit" };
            Temp.nState = AT_State.SetLimit;
            m_tStepList.Add(Temp);
            Temp.strScr = "AutoTuning_SetMode_1000.xml";
            Temp.strFenu = "ST_AutoTuning_Mode";
            Temp.strParamList = new string[] { "P6", "P7" };
            Temp.strUsedRetList = new string[] { "R1" };
            Temp.strActionList = new string[] { "WriteType", "WriteMode", "WriteStroke", "StartTun", "CheckTunStatus" };
            Temp.nState = AT_State.SetMode;
            m_tStepList.Add(Temp);
            Temp.strScr = "AutoTuning_Result_1000.xml";
            Temp.strFenu = "ST_AutoTuning_Result";
            Temp.strParamList = null;
            Temp.strUsedRetList = new string[] { "R1" };
            Temp.strActionList = null;
            Temp.nState = AT_State.Tunning;
            m_tStepList.Add(Temp);
        }

        /// <summary>
        /// Each limit is a pair: the displayed coordinate, then the command position.
        /// </summary>
        public override string[] QueryActionParamList(string szAction)
        {
            switch (szAction)
            {
                case "SetLimit1":
                    return new string[] { "P2", "P3" };
                case "SetLimit2":
                    return new string[] { "P4", "P5" };
                default:
                    return null;
            }
        }

        public override ErrCode ExecuteAction(string szAction)
        {
            switch (szAction)
            {
                case "WriteType":
                    return WriteData("P6", "Tunning-Type");
                case "WriteMode":
                    return WriteData("P7", "Tunning-Mode");
                default:
                    return base.ExecuteAction(szAction);
            }
        }

        /// <summary>
        /// Asks the operator, hands the axis to the drive, shows the result page and sends the
        /// start; a failed start aborts.
        /// </summary>
        public override ErrCode StartTun()
        {
            if (!m_StateCallFunc(AT_State.QueryStartTun, AxisIndex, "", "", null))
                return ErrCode.UserAbort;
            ErrCode nRetVal = SwitchToAutoMode();
            if (nRetVal != ErrCode.Success)
                return nRetVal;

            AT_Step Next = m_tStepList[m_nStep + 1];
            m_StateCallFunc(AT_State.StartTun, AxisIndex, Next.strScr, Next.strFenu, GetResultList(Next.strUsedRetList));
            nRetVal = WriteCommand("Tunning-Operation", OPERATION_START);
            if (nRetVal != ErrCode.Success)
                AbortAutoTuning();
            return nRetVal;
        }

        /// <summary>
        /// Tuning ends when the low byte of the sequence value is 1.
        /// </summary>
        public override void CTimerEvent(object sender, EventArgs e)
        {
            int nSequence = 0;
            ReadCommand("Tunning-Monitor Sequence", ref nSequence);
            if ((nSequence & 0x00FF) != 1)
                m_StateCallFunc(AT_State.Tunning, AxisIndex, "", "", null);
            else
                StopAutoTuning();
        }

        public override void StopAutoTuning()
        {
            m_tmrOCB.Enabled = false;
            int nStatus = 0;
            Machine.SerialServo.ReadData(CurAxis.nPortID, 0x5096, 0x02, ref nStatus);
            if (nStatus == STATUS_NORMAL)
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::StopAutoTunning"));
            else
            {
                string strMsg = "";
                for (int i = 1; i < m_szStatusMsg.Length; i++)
                {
                    if ((nStatus & (1 << i)) != 0)
                        strMsg += ResMap.Lookup(m_szStatusMsg[i]) + "\n";
                }
                strMsg += ResMap.Lookup("MMI::AutoTuning::MSG::RestartSystem");
                ShowMessageBox.Show(strMsg);
            }
            m_StateCallFunc(AT_State.Result, AxisIndex, "", "", null);
        }

        public override void AbortAutoTuning()
        {
            m_tmrOCB.Enabled = false;
            Machine.SerialServo.WriteData(CurAxis.nPortID, 0x5000, 2, 0x00);
            ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::AbortTuning"));
            m_StateCallFunc(AT_State.Result, AxisIndex, "", "", null);
        }
    }
}
