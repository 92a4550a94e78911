/*
 * Defines a three-screen spindle auto-tuning flow (choose axis, set mode, show result) run by the
 * FlowChart base class. The constructor lists each step's screen file, parameter names, result
 * names and action names. ExecuteAction handles the three write actions specific to this flow and
 * passes every other action to the base. StartTun arms the servo and starts the operation; after
 * that, each CTimerEvent call polls the servo until its sequence reports done and then hands over
 * to StopAutoTuning. Both StopAutoTuning and AbortAutoTuning turn m_tmrOCB off and report
 * AT_State.Result through m_StateCallFunc.
 */
using System;
using Calleno.MMICommon.TunningClass;
using Calleno.OpenCNC;
using static Calleno.MMICommon.Machine;
using SerialServo = Calleno.MMICommon.Machine.SerialServo;
using Calleno.MMICommon.Tools;
namespace Calleno.MMICommon
{
    class FlowChart_Yaskawa_SPD : FlowChart
    {
        #region enum
        private enum ReconnectFlag
        {
            DISABLE = 0x00,
            ENABLE = 0x01
        }

        /// <summary>
        /// Bit flags read from the tuning status register. Only NORMAL is compared by name; the
        /// message loop in StopAutoTuning maps bits 1 to 5 to the other five values by position.
        /// </summary>
        private enum TuningStatus
        {
            NORMAL = 0x01,
            TUNING_FAIL = 0x02,
            OPERATION_ERROR = 0x04,
            INTERRUPT_BY_ABNORMAL = 0x08,
            INERTIA_ESTIMATE_ERROR = 0x10,
            SERVO_ALARM_OCCUR = 0x20
        }
        #endregion
        public FlowChart_Yaskawa_SPD()
            : base()
        {
            AT_Step Temp;
            Temp.strScr = "AutoTuning_Home.xml";
            Temp.strFenu = "ST_AutoTuning_Home";
            Temp.strParamList = new string[] { "P1" };
            Temp.strUsedRetList = null;
            Temp.strActionList = new string[] { "CheckAxis" };
            Temp.nState = AT_State.SetAxis;
            // AT_Step is a struct, so adding Temp stores a copy, and the same local can be
            // refilled for the next step.
            m_tStepList.Add(Temp);
            Temp.strScr = "AutoTuning_SPDSetMode_1000.xml";
            Temp.strFenu = "ST_AutoTuning_Mode";
            Temp.strParamList = new string[] { "P2", "P3" };
            Temp.strUsedRetList = new string[] { "R1" };
            Temp.strActionList = new string[] { "WriteType", "WriteMode", "WriteImpulse", "StartTun", "CheckTunStatus" };
            Temp.nState = AT_State.SetMode;
            m_tStepList.Add(Temp);
            Temp.strScr = "AutoTuning_SPDResult_1000.xml";
            Temp.strFenu = "ST_AutoTuning_Result";
            Temp.strParamList = null;
            // StartTun, listed among the SetMode actions, reads this next step's screen, Fenu and
            // result list, so strUsedRetList here must stay non-null.
            Temp.strUsedRetList = new string[] { "R1" };
            Temp.strActionList = null;
            Temp.nState = AT_State.Tunning;
            m_tStepList.Add(Temp);
        }
        /// <summary>
        /// This flow has no branches, so the chosen case is ignored.
        /// </summary>
        public override void ChooseCase(Branch Tune_Case)
        {
        }
        /// <summary>
        /// Returns null for every action: no action here declares extra parameters.
        /// </summary>
        public override string[] QueryActionParamList(string szAction)
        {
            string[] nRetVal = null;
            return nRetVal;
        }
        public override ErrCode ExecuteAction(string szAction)
        {
            ErrCode nRetVal = ErrCode.NoSupportAction;
            switch (szAction)
            {
                // P2 and P3 are values from the SetMode step; each is passed to the base WriteData
                // together with the name of the servo command to use.
                case "WriteType":
                    nRetVal = WriteData("P2", "Tunning-Type");
                    break;
                case "WriteMode":
                    nRetVal = WriteData("P3", "Tunning-Mode");
                    break;
                case "WriteImpulse":
                    nRetVal = WriteImpulse();
                    break;

                default:
                    nRetVal = base.ExecuteAction(szAction);
                    break;
            }
            return nRetVal;
        }

        public override FlowChart.ErrCode StartTun()
        {
            int nAxisNo = (int)GetParameterData(1);
            SerialServo.AxisInfo Axis = SerialServo.GetAxisInfo(nAxisNo);
            // Writes 0 to index 0x2408, subindex 2, before asking the user. StopAutoTuning later
            // masks this same register.
            SerialServo.WriteData(Axis.nPortID, 0x2408, 0x02, 0x00);
            ErrCode nRetVal = ErrCode.Success;
            // The callback's answer decides whether to go on. False returns UserAbort and nothing
            // after this point is sent.
            bool bMethodReturn = m_StateCallFunc(AT_State.QueryStartTun, (int)GetParameterData(1), "", "", null);
            if (bMethodReturn)
            {
                nRetVal = SwitchToAutoMode();
                if (nRetVal != ErrCode.Success)
                    return nRetVal;

                // Collects current values for the next step's result names so the result screen
                // opens with data. Because it indexes m_nStep + 1, a step must follow the current
                // one.
                AT_ResultInfo[] tResultList = new AT_ResultInfo[m_tStepList[m_nStep + 1].strUsedRetList.Length];
                for (int i = 0; i < m_tStepList[m_nStep + 1].strUsedRetList.Length; i++)
                {
                    tResultList[i].Name = m_tStepList[m_nStep + 1].strUsedRetList[i];
                    tResultList[i].Data = GetData(m_tStepList[m_nStep + 1].strUsedRetList[i]);
                }
                m_StateCallFunc(AT_State.StartTun, (int)GetParameterData(1), m_tStepList[m_nStep + 1].strScr, m_tStepList[m_nStep + 1].strFenu, tResultList);
                TunningCommand nCmd = ServoCmdInfo.FindFuncCmd(Axis.VendorID, "Tunning-Operation");
                // Writes 4 to the command the schema names "Tunning-Operation". If the write
                // fails, tuning is aborted, a message is shown and WriteServo is returned.
                if (!SerialServo.WriteData(Axis.nPortID, nCmd.nIndex, nCmd.nSubIndex, 4))
                {
                    AbortAutoTuning();
                    ShowMessageBox.Show("Error: Break Auto-Tuning\r\nVendor:" + Axis.VendorID + ", State : StartTun");
                    nRetVal = ErrCode.WriteServo;
                }
            }
            else
                nRetVal = ErrCode.UserAbort;
            return nRetVal;
        }
        /// <summary>
        /// Each call re-resolves the axis and the monitor command, then reads the sequence
        /// register, of which only the low byte matters. For example, 0x0301 has low byte 1 and
        /// stops tuning, while 0x0002 reports AT_State.Tunning and waits for the next call.
        /// </summary>
        public override void CTimerEvent(object sender, EventArgs e)
        {
            int nCXStatus = 0;
            int nAxisNo = 0;
            nAxisNo = (int)GetParameterData(1);
            SerialServo.AxisInfo Axis = SerialServo.GetAxisInfo(nAxisNo);
            TunningCommand nCmd = ServoCmdInfo.FindFuncCmd(Axis.VendorID, "Tunning-Monitor Sequence");

            SerialServo.ReadData(Axis.nPortID, nCmd.nIndex, nCmd.nSubIndex, ref nCXStatus);
            if ((nCXStatus & 0x00FF) != 1)
            {
                m_StateCallFunc(AT_State.Tunning, (int)GetParameterData(1), "", "", null);
                return;
            }
            else
                StopAutoTuning();
        }
        public override void StopAutoTuning()
        {
            // The timer is disabled first so it does not fire again during the blocking wait
            // below.
            m_tmrOCB.Enabled = false;
            int nTmp = 0;
            int nTunningStatus = 0, nSVChangeFlag = 0;            
            int nAxisNo = (int)GetParameterData(1);
            SerialServo.AxisInfo Axis = SerialServo.GetAxisInfo(nAxisNo);
            // The status is read once, before the wait, and used for the messages at the end.
            SerialServo.ReadData(Axis.nPortID, 0x5096, 0x02, ref nTunningStatus);
            // Blocks the calling thread, checking once per second, for as long as index 0x5097
            // subindex 2 reads nonzero.
            while (true)
            {
                SerialServo.ReadData(Axis.nPortID, 0x5097, 0x02, ref nSVChangeFlag); //check tunning status
                if (nSVChangeFlag == 0)
                    break;
                System.Threading.Thread.Sleep(1000);
            }

            SerialServo.ReadData(Axis.nPortID, 0x2140, 2, ref nTmp);
            // Keeps only the bits inside the mask, for example 0x1234 & 0x1110 = 0x1010. Register
            // 0x2408 is then masked with 0x0111 the same way.
            nTmp &= (0x1110);
            SerialServo.WriteData(Axis.nPortID, 0x2140, 2, nTmp);
            SerialServo.ReadData(Axis.nPortID, 0x2408, 2, ref nTmp);
            nTmp &= (0x0111);
            SerialServo.WriteData(Axis.nPortID, 0x2408, 2, nTmp);
            if (Cnc.PLC.SBit[0] == 0xFF) Cnc.ResetCNC();

            // Only the exact value 1 counts as success. 0x03 (NORMAL plus a failure bit) takes the
            // error path, and 0 produces just the restart line.
            if (nTunningStatus == (int)TuningStatus.NORMAL)
                ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::StopAutoTunning"));
            else
            {
                string strMsg = "";
                int nUnknowFlag = 0;
                // Bit i matches the TuningStatus value 1 << i, so a status of 0x06 appends the
                // TuningFail and OperationErr messages.
                for (int i = 1; i < 6; i++)
                {
                    nUnknowFlag = nTunningStatus & (1 << i);
                    if (nUnknowFlag > 0)
                    {
                        switch (i)
                        {
                            case 1:
                                strMsg += ResMap.Lookup("MMI::AutoTuning::MSG::TuningFail") + "\n";
                                break;
                            case 2:
                                strMsg += ResMap.Lookup("MMI::AutoTuning::MSG::OperationErr") + "\n";
                                break;
                            case 3:
                                strMsg += ResMap.Lookup("MMI::AutoTuning::MSG::InterruptByAbnormal") + "\n";
                                break;
                            case 4:
                                strMsg += ResMap.Lookup("MMI::AutoTuning::MSG::InertiaEstimateErr") + "\n";
                                break;
                            case 5:
                                strMsg += ResMap.Lookup("MMI::AutoTuning::MSG::ServoAlarmOccurErr") + "\n";
                                break;
                        }
                    }
                }
                strMsg += ResMap.Lookup("MMI::AutoTuning::MSG::RestartSystem");
                ShowMessageBox.Show(strMsg);
            }
            m_StateCallFunc(AT_State.Result, (int)GetParameterData(1), "", "", null);
        }
        public override void AbortAutoTuning()
        {
            m_tmrOCB.Enabled = false; 
            int nAxisNo = (int)GetParameterData(1);
            SerialServo.AxisInfo Axis = SerialServo.GetAxisInfo(nAxisNo);
            // Writes 0 to index 0x5000, subindex 2, then waits 1.5 s on the calling thread before
            // reporting the result state.
            SerialServo.WriteData(Axis.nPortID, 0x5000, 2, 0x00);
            System.Threading.Thread.Sleep(1500);
            ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::AbortTuning"));
            m_StateCallFunc(AT_State.Result, (int)GetParameterData(1), "", "", null);
        }

        /// <summary>
        /// Computes a stroke value and writes it to the vendor's "Tunning-STROKE" command. Returns
        /// NoSupportServo when the schema has no such command.
        /// </summary>
        private ErrCode WriteImpulse()
        {
            int nAxisNo = (int)GetParameterData(1);
            int nPitchMenu = (int)GetResultData(2);
            double dImpulse = 0;
            SerialServo.AxisInfo Axis = SerialServo.GetAxisInfo(nAxisNo);
            int nAxisID = Axis.nAxisID;
            dImpulse = MotorCircleToScrewDistance(4, nAxisID);
            // The distance is divided by Pitch / 10^nPitchMenu, then multiplied by Resolution and
            // FeedbackMultiple and divided by TeethRatio. Example: distance 40 with pitch 10000
            // and nPitchMenu 3 gives 40 / 10 = 4, then 4 × 2500 × 4 / 1 = 40000.
            dImpulse = (dImpulse / (Machine.Axis.Pitch(nAxisID) / Math.Pow(10, nPitchMenu))) * Machine.Axis.Resolution(nAxisID) * Machine.Axis.FeedbackMultiple(nAxisID) / Machine.Axis.TeethRatio(nAxisID);
            TunningCommand nCmd = ServoCmdInfo.FindFuncCmd(Axis.VendorID, "Tunning-STROKE");
            if (nCmd != null)
            {
                // Convert.ToInt32 rounds to the nearest integer, with halves going to even, and
                // throws OverflowException outside the int range; that exception is not caught
                // here.
                if (!SerialServo.WriteData(Axis.nPortID, nCmd.nIndex, nCmd.nSubIndex, Convert.ToInt32(dImpulse)))
                {
                    ShowMessageBox.Show("ERROR: Write ServoDate\r\n Index = " + nCmd.nIndex + ", Subindex = " + nCmd.nSubIndex);
                    return ErrCode.WriteServo;
                }
            }
            else
                return ErrCode.NoSupportServo;

            return ErrCode.Success;
        }
    }
}
