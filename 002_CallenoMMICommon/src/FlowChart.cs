using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Calleno.OpenCNC;
using Calleno.MMICommon.TunningClass;
using SerialServoEnum = Calleno.OpenCNC.SerialServoEnum;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Base of the auto-tuning flows that TuneFlowManager drives. A flow is a list of steps
    /// (m_tStepList); each names its page, its function-key menu, the screen fields it reads
    /// ("P1", "P2", ...), the results it shows ("R1", ...) and the actions NextStep runs, in order,
    /// before it moves on. Field values and results are kept by name. P1 of the first step is the
    /// index of the chosen axis among the connected servos. The screen hears of every state change
    /// through the callback given to StartStep.
    /// </summary>
    abstract class FlowChart
    {
        #region Nested types
        public enum ErrCode
        {
            Success = 0,
            Succeed = Success,
            NoSupportAction,
            NoSupportServo,
            NoSupportStep,
            ParamError,
            MachineBusy,
            UserAbort,
            WriteServo,
            ReadServo
        }

        /// <summary>
        /// The screen shows the value as the step number, so SetAxis is 1.
        /// </summary>
        public enum AT_State
        {
            SetAxis = 1,
            SetLimit,
            SetMode,
            QueryStartTun,
            StartTun,
            Tunning,
            Result,
            AdavncedMode
        }

        public enum Branch
        {
            Normal,
            Advanced
        }

        public struct AT_Step
        {
            public string strScr;
            public string strFenu;
            public string[] strParamList;
            public string[] strUsedRetList;
            public string[] strActionList;
            public AT_State nState;
        }

        public struct AT_ResultInfo
        {
            public string Name;
            public object Data;
        }

        /// <summary>
        /// An empty szScr or szFenu keeps the page or menu shown, a null ret the results shown.
        /// Returns false when the operator declines (QueryStartTun).
        /// </summary>
        public delegate bool HandleStateCallback(AT_State state, int nAxisIndex, string szScr, string szFenu, AT_ResultInfo[] ret);
        #endregion

        #region Members
        protected List<AT_Step> m_tStepList = new List<AT_Step>();
        protected int m_nStep;
        protected HandleStateCallback m_StateCallFunc;
        /// <summary>
        /// Polls the drive while it tunes; each tick calls CTimerEvent.
        /// </summary>
        protected Timer m_tmrOCB;

        private HandleStateCallback m_ScreenCallFunc;
        private Dictionary<string, object> m_Data = new Dictionary<string, object>();
        /// <summary>
        /// Set by SwitchToAutoMode while the drive, not the CNC, moves the axis.
        /// </summary>
        private bool m_bAutoMode;
        #endregion

        protected FlowChart()
        {
            m_tmrOCB = new Timer();
            m_tmrOCB.Interval = 500;
            m_tmrOCB.Enabled = false;
            m_tmrOCB.Tick += new EventHandler(CTimerEvent);
        }

        #region Flow
        /// <summary>
        /// Starts at the first step (the axis page, which the screen has already shown) with no
        /// value kept from an earlier run.
        /// </summary>
        public void StartStep(HandleStateCallback callFunc)
        {
            m_tmrOCB.Enabled = false;
            m_Data.Clear();
            m_nStep = 0;
            m_ScreenCallFunc = callFunc;
            m_StateCallFunc = new HandleStateCallback(StateChanged);
        }

        /// <summary>
        /// Keeps the values of the current step's fields, runs its actions in order and moves to
        /// the next step, whose page and results the screen is given (ret too). The first action
        /// that fails stops it there, on the same step. An action "StartTun" announces the next
        /// step itself.
        /// </summary>
        public ErrCode NextStep(object[] param, ref AT_ResultInfo[] ret)
        {
            // The advanced step follows the result but is reached only through ChooseCase.
            if (m_nStep >= m_tStepList.Count - 1 || m_tmrOCB.Enabled ||
                m_tStepList[m_nStep + 1].nState == AT_State.AdavncedMode)
                return ErrCode.NoSupportStep;

            KeepParameter(param);
            bool bAnnounced = false;
            string[] szActions = m_tStepList[m_nStep].strActionList;
            if (szActions != null)
            {
                for (int i = 0; i < szActions.Length; i++)
                {
                    ErrCode rc = ExecuteAction(szActions[i]);
                    if (rc != ErrCode.Success)
                        return rc;
                    if (szActions[i] == "StartTun")
                        bAnnounced = true;
                }
            }

            m_nStep++;
            AT_Step Next = m_tStepList[m_nStep];
            ret = GetResultList(Next.strUsedRetList);
            if (!bAnnounced)
                m_StateCallFunc(Next.nState, AxisIndex, Next.strScr, Next.strFenu, ret);
            return ErrCode.Success;
        }

        /// <summary>
        /// Goes back one step and shows its page again; not from the first step or while tuning.
        /// </summary>
        public ErrCode PrevStep()
        {
            if (m_nStep <= 0 || m_tmrOCB.Enabled)
                return ErrCode.NoSupportStep;

            m_nStep--;
            AT_Step Step = m_tStepList[m_nStep];
            m_StateCallFunc(Step.nState, AxisIndex, Step.strScr, Step.strFenu, GetResultList(Step.strUsedRetList));
            return ErrCode.Success;
        }

        public string[] GetScrUsedParamName()
        {
            string[] szNames = m_tStepList[m_nStep].strParamList;
            if (szNames == null)
                return new string[0];
            return szNames;
        }

        /// <summary>
        /// Keeps the values of the current step's fields, in the order GetScrUsedParamName gives.
        /// </summary>
        public virtual void SetParameter(object[] param)
        {
            KeepParameter(param);
        }

        /// <summary>
        /// Base actions: CheckAxis (the chosen axis is connected; its name becomes R1 and the
        /// decimal places of its pitch R2), CheckLimit (both travel ends captured and apart),
        /// WriteStroke (the distance between them, in command units, to the drive), StartTun and
        /// CheckTunStatus (polls the drive).
        /// </summary>
        public virtual ErrCode ExecuteAction(string szAction)
        {
            switch (szAction)
            {
                case "CheckAxis":
                    return CheckAxis();
                case "CheckLimit":
                    if (double.IsNaN(GetLimit("SetLimit1")) || double.IsNaN(GetLimit("SetLimit2")) ||
                        GetLimit("SetLimit1") == GetLimit("SetLimit2"))
                    {
                        ShowMessageBox.Show(ResMap.Lookup("MMI::AutoTuning::MSG::LimitError"));
                        return ErrCode.ParamError;
                    }
                    return ErrCode.Success;
                case "WriteStroke":
                    return WriteCommand("Tunning-STROKE", Convert.ToInt32(Math.Abs(GetLimit("SetLimit2") - GetLimit("SetLimit1"))));
                case "StartTun":
                    return StartTun();
                case "CheckTunStatus":
                    return EnterAutoTuning();
                default:
                    return ErrCode.NoSupportAction;
            }
        }

        public virtual ErrCode StartTun()
        {
            return ErrCode.NoSupportAction;
        }

        /// <summary>
        /// The drive is tuning: the poll starts and the screen shows the tuning state.
        /// </summary>
        public virtual ErrCode EnterAutoTuning()
        {
            m_tmrOCB.Enabled = true;
            m_StateCallFunc(AT_State.Tunning, AxisIndex, "", "", null);
            return ErrCode.Success;
        }

        /// <summary>
        /// Pauses the poll; EnterAutoTuning resumes it.
        /// </summary>
        public virtual void HoldAutoTuning()
        {
            m_tmrOCB.Enabled = false;
        }

        public virtual void StopAutoTuning()
        {
            m_tmrOCB.Enabled = false;
            m_StateCallFunc(AT_State.Result, AxisIndex, "", "", null);
        }

        public virtual void AbortAutoTuning()
        {
            m_tmrOCB.Enabled = false;
            m_StateCallFunc(AT_State.Result, AxisIndex, "", "", null);
        }

        public virtual void CTimerEvent(object sender, EventArgs e)
        {
        }

        public virtual void ChooseCase(Branch Tune_Case)
        {
        }

        /// <summary>
        /// The fields an action of the screen reads or fills; null when the flow has no such
        /// action.
        /// </summary>
        public virtual string[] QueryActionParamList(string szAction)
        {
            return null;
        }

        public virtual ErrCode EnableAuxFunction(object[] param)
        {
            return ErrCode.NoSupportAction;
        }

        public virtual ErrCode ExecuteJogMotor()
        {
            return ErrCode.NoSupportAction;
        }

        public virtual ErrCode ExecuteStopMotor()
        {
            return ErrCode.NoSupportAction;
        }

        public virtual double[] CalculateGain(int nBandwidth)
        {
            return new double[0];
        }

        /// <summary>
        /// Makes the tuned values permanent in the drive; drives that keep them by themselves need
        /// nothing.
        /// </summary>
        public virtual void PermaStorage()
        {
        }

        public virtual bool isSupportAdvanceTuning()
        {
            return false;
        }
        #endregion

        #region Data
        /// <summary>
        /// Value of field "P" + nIndex as the screen gave it; null when it was not given.
        /// </summary>
        protected object GetParameterData(int nIndex)
        {
            object Value;
            if (m_Data.TryGetValue("P" + nIndex.ToString(), out Value))
                return Value;
            return null;
        }

        /// <summary>
        /// Result "R" + nIndex.
        /// </summary>
        protected object GetResultData(int nIndex)
        {
            return GetData("R" + nIndex.ToString());
        }

        /// <summary>
        /// A field or result by name; "" when there is none.
        /// </summary>
        protected object GetData(string szName)
        {
            object Value;
            if (szName != null && m_Data.TryGetValue(szName, out Value) && Value != null)
                return Value;
            return "";
        }

        protected void SetData(string szName, object Value)
        {
            m_Data[szName] = Value;
        }

        /// <summary>
        /// Index of the chosen axis among the connected servos (field P1).
        /// </summary>
        protected int AxisIndex
        {
            get
            {
                object Value = GetParameterData(1);
                if (Value == null)
                    return 0;
                return Convert.ToInt32(Value);
            }
        }

        protected Machine.SerialServo.AxisInfo CurAxis
        {
            get { return Machine.SerialServo.GetAxisInfo(AxisIndex); }
        }

        protected AT_ResultInfo[] GetResultList(string[] szNames)
        {
            if (szNames == null)
                return null;
            AT_ResultInfo[] tResultList = new AT_ResultInfo[szNames.Length];
            for (int i = 0; i < szNames.Length; i++)
            {
                tResultList[i].Name = szNames[i];
                tResultList[i].Data = GetData(szNames[i]);
            }
            return tResultList;
        }

        /// <summary>
        /// Command position captured by the action szLimitAction (the second of its fields); NaN
        /// when none was captured.
        /// </summary>
        private double GetLimit(string szLimitAction)
        {
            string[] szNames = QueryActionParamList(szLimitAction);
            double dValue;
            if (szNames != null && szNames.Length > 1 &&
                double.TryParse(Convert.ToString(GetData(szNames[1]), System.Globalization.CultureInfo.InvariantCulture),
                System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dValue))
                return dValue;
            return double.NaN;
        }

        private void KeepParameter(object[] param)
        {
            string[] szNames = m_tStepList[m_nStep].strParamList;
            if (szNames == null || param == null)
                return;
            for (int i = 0; i < szNames.Length && i < param.Length; i++)
                m_Data[szNames[i]] = param[i];
        }
        #endregion

        #region Drive
        /// <summary>
        /// Writes field szParamName to the drive through the vendor's tuning command szCmdName.
        /// </summary>
        protected ErrCode WriteData(string szParamName, string szCmdName)
        {
            object Value;
            if (!m_Data.TryGetValue(szParamName, out Value) || Value == null)
                return ErrCode.ParamError;
            int nValue;
            try
            {
                nValue = Convert.ToInt32(Value);
            }
            catch (Exception)
            {
                return ErrCode.ParamError;
            }
            return WriteCommand(szCmdName, nValue);
        }

        /// <summary>
        /// Writes nValue through the vendor's tuning command szCmdName.
        /// </summary>
        protected ErrCode WriteCommand(string szCmdName, int nValue)
        {
            Machine.SerialServo.AxisInfo Axis = CurAxis;
            TunningCommand nCmd = ServoCmdInfo.FindFuncCmd(Axis.VendorID, szCmdName);
            if (nCmd == null)
                return ErrCode.NoSupportServo;
            if (!Machine.SerialServo.WriteData(Axis.nPortID, nCmd.nIndex, nCmd.nSubIndex, nValue))
            {
                ShowMessageBox.Show("ERROR: Write ServoDate\r\n Index = " + nCmd.nIndex + ", Subindex = " + nCmd.nSubIndex);
                return ErrCode.WriteServo;
            }
            return ErrCode.Success;
        }

        /// <summary>
        /// Reads the vendor's tuning command szCmdName; false when the drive has no such command
        /// or the read fails.
        /// </summary>
        protected bool ReadCommand(string szCmdName, ref int nValue)
        {
            Machine.SerialServo.AxisInfo Axis = CurAxis;
            TunningCommand nCmd = ServoCmdInfo.FindFuncCmd(Axis.VendorID, szCmdName);
            if (nCmd == null)
                return false;
            return Machine.SerialServo.ReadData(Axis.nPortID, nCmd.nIndex, nCmd.nSubIndex, ref nValue);
        }

        /// <summary>
        /// Hands the axis to the drive for tuning: the kernel watches it instead of commanding it.
        /// Refused while the CNC is busy. The axis goes back to the CNC when the flow reports its
        /// result.
        /// </summary>
        protected ErrCode SwitchToAutoMode()
        {
            if (Machine.Status.isBusy)
            {
                ShowMessageBox.Show(ResMap.Lookup("MMI::Setup::Msg_CycleStarting"));
                return ErrCode.MachineBusy;
            }
            if (!Machine.SerialServo.AxisTuningSetWatchMode(CurAxis.nAxisID, (int)SerialServoEnum.EWatchMode.ON))
                return ErrCode.WriteServo;
            m_bAutoMode = true;
            return ErrCode.Success;
        }

        /// <summary>
        /// Gives the axis back to the CNC after SwitchToAutoMode.
        /// </summary>
        protected void LeaveAutoMode()
        {
            if (!m_bAutoMode)
                return;
            Machine.SerialServo.AxisTuningSetWatchMode(CurAxis.nAxisID, (int)SerialServoEnum.EWatchMode.OFF);
            m_bAutoMode = false;
        }

        /// <summary>
        /// Screw travel for nCircle motor turns, in pitch units with R2 decimal places: turns ×
        /// motor/screw teeth × pitch. For example 4 turns, ratio 1 and pitch 10 with R2 = 0 give 40.
        /// </summary>
        protected double MotorCircleToScrewDistance(int nCircle, int nAxisID)
        {
            int nPitchMenu = Convert.ToInt32(GetResultData(2));
            return nCircle * Machine.Axis.TeethRatio(nAxisID) * (Machine.Axis.Pitch(nAxisID) / Math.Pow(10, nPitchMenu));
        }

        private ErrCode CheckAxis()
        {
            int nIndex = AxisIndex;
            if (nIndex < 0 || nIndex >= Machine.SerialServo.NumOfConnectServo)
                return ErrCode.ParamError;
            Machine.SerialServo.AxisInfo Axis = Machine.SerialServo.GetAxisInfo(nIndex);
            if (!Machine.SerialServo.isReady(Axis.nPortID))
                return ErrCode.NoSupportServo;
            SetData("R1", Axis.szName);
            SetData("R2", Cnc.State[(int)Cnc.EState.stLIU8_PD40_1_AD + Axis.nAxisID]);
            return ErrCode.Success;
        }

        /// <summary>
        /// Every state change passes here on its way to the screen; with the result the axis goes
        /// back to the CNC.
        /// </summary>
        private bool StateChanged(AT_State state, int nAxisIndex, string szScr, string szFenu, AT_ResultInfo[] ret)
        {
            if (state == AT_State.Result)
            {
                m_tmrOCB.Enabled = false;
                LeaveAutoMode();
            }
            if (m_ScreenCallFunc == null)
                return true;
            return m_ScreenCallFunc(state, nAxisIndex, szScr, szFenu, ret);
        }
        #endregion
    }
}
