/*
 * Picks a servo tuning flow for one axis from its drive vendor and whether it is a spindle or a
 * feed axis, then passes every tuning step to that flow. StartStep has to run first: it reads the
 * axis info, creates the matching FlowChart subclass and starts it, and every later call goes to
 * that stored flow. The axis index saved by StartStep is also used by GetVendor, which reads the
 * vendor again from the machine rather than from the flow.
 */
using Calleno.OpenCNC;
using SerialServoEnum = Calleno.OpenCNC.SerialServoEnum;
using Calleno.MMICommon;
namespace Calleno.MMICommon
{
    /**
     * 流程管理器
     * 1. 區分進給與主軸流程
     * 2. 區分Vendor
     */

    class TuneFlowManager
    {
         public TuneFlowManager()
         {
             // The servo command configuration is attached once, when the manager is created,
             // before any flow is chosen.
             ServoCmdInfo.AttachConfiguration();
         }

        /**
         * 啟動調圖程序
         * @nIndex      指向的Axis
         * @callFunc    Callback function
         */
        public void StartStep(int nIndex, FlowChart.HandleStateCallback callFunc)
        {
            // The previous flow is dropped, so every StartStep call chooses a fresh flow for the
            // given axis.
            m_CurFlow = null;
            m_nAxisIndex = nIndex;

            // The vendor and axis type are read at this point, so the flow matches the axis as it
            // is configured when tuning starts.
            Machine.SerialServo.AxisInfo eAxisInfo = Machine.SerialServo.GetAxisInfo(m_nAxisIndex);
            switch (eAxisInfo.VendorID)
            {
                // The three Yaskawa vendor values share one pair of flows, and CALLENO_INV has its
                // own pair. Within each pair, a spindle axis type selects the SPD flow and any
                // other axis type selects the feed flow.
                case SerialServoEnum.Vendor.YASKAWA_A3:
                case SerialServoEnum.Vendor.YASKAWA_A5:
                case SerialServoEnum.Vendor.YASKAWA:
                    if (eAxisInfo.nAxisType == (int)SerialServoEnum.AXIS_TYPE.Spindle)
                        m_CurFlow = new FlowChart_Yaskawa_SPD();
                    else
                        m_CurFlow = new FlowChart_Yaskawa();
                    break;
                case SerialServoEnum.Vendor.CALLENO_INV:
                    if (eAxisInfo.nAxisType == (int)SerialServoEnum.AXIS_TYPE.Spindle)
                        m_CurFlow = new FlowChart_Calleno_SPD();
                    else
                        m_CurFlow = new FlowChart_Calleno();
                    break;
            }
            // The callback goes to the chosen flow, which uses it to report state changes.
            m_CurFlow.StartStep(callFunc);
        }
        /**
         * 還原前一個動作
         */
        public FlowChart.ErrCode PrevStep()
        {
            // This and the methods below call the flow chosen by the latest StartStep, so they
            // depend on StartStep having run first.
            return m_CurFlow.PrevStep();
        }
        /**
           * 執行下一個動作
           * @param     傳入需要的物件
           * @param    ref 回傳結果
           */
        public FlowChart.ErrCode NextStep(object[] param, ref FlowChart.AT_ResultInfo[] ret)
        {
            return m_CurFlow.NextStep(param, ref ret);
        }
        /**
         * 執行 AutoTun
         */
        public FlowChart.ErrCode StartAutoTuning()
        {
            return m_CurFlow.StartTun();
        }

        /**
         * AutoTun 進入調圖狀態
         */
        public FlowChart.ErrCode EnterAutoTuning()
        {
            return m_CurFlow.EnterAutoTuning();
        }
      
        /** 
         * 任務暫停
         */
        public void HoldAutoTuning()
        {
            m_CurFlow.HoldAutoTuning();
            

        }
        /**
         * AutoTun 任務停止
         */
        public void StopAutoTuning()
        {
            m_CurFlow.StopAutoTuning();
        }
        /**
         * 設定參數
         */
        public void SetParameter(object[] param)
        {
            m_CurFlow.SetParameter(param);
        }
        /**
         * 打開Aux Function
         */
        public FlowChart.ErrCode EnableAuxFunction(object[] param)
        {
            return m_CurFlow.EnableAuxFunction(param);
        }

        /**
         * Jog 馬達
         */
        public FlowChart.ErrCode JogMotor()
        {
            return m_CurFlow.ExecuteJogMotor();
        }
        /**
         * 停止 Jog 馬達
         */
        public FlowChart.ErrCode StopMotor()
        {
            return m_CurFlow.ExecuteStopMotor();
        }

        /**
         * 返回 Vendor ID
         */
        public SerialServoEnum.Vendor GetVendor()
        {
            // Reads the vendor from the machine's axis info each time for the stored axis index,
            // rather than from the chosen flow.
            return Machine.SerialServo.GetAxisInfo(m_nAxisIndex).VendorID;
        }

        /**
        * 返回畫面使用的參數名稱
        */
        public string[] GetScrUsedParamName()
        {
            return m_CurFlow.GetScrUsedParamName();    
        }

        /**
         * 選擇條件分支
         */
        public void ChooseCase(FlowChart.Branch Tune_Case)
        {
            m_CurFlow.ChooseCase(Tune_Case);
        }
        /**
         * 計算出來的增益值
         */
        public double[] CalculateGain(int nBandwidth)
        {
            return m_CurFlow.CalculateGain(nBandwidth);
        }
        /**
         * 查詢 動作
         */
        public string[] QueryActionParamList(string szAction)
        {
            return m_CurFlow.QueryActionParamList(szAction);
        }
        /// <summary>
        /// 強制結束AutoTuning
        /// </summary>
        public void AbortAutoTuning()
        {
            m_CurFlow.AbortAutoTuning();

        }
        /// <summary>
        /// 實際寫入驅動器內部
        /// </summary>
        public void PermaStorage()
        {
            m_CurFlow.PermaStorage();

        }
        /// <summary>
        /// The answer comes from the current flow, so it can differ between vendors and between
        /// spindle and feed axes.
        /// </summary>
        public bool isSupportAdvanceTunging()
        {
            return m_CurFlow.isSupportAdvanceTuning();
        }
        /// <summary>
        /// The axis set by the latest StartStep; GetVendor reads it.
        /// </summary>
        private int m_nAxisIndex;
        /// <summary>
        /// The tuning flow chosen by StartStep; it is null until StartStep is called.
        /// </summary>
        private FlowChart m_CurFlow;

    }

}
