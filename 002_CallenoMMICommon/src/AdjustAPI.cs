/*
 * Base class for adjustment runs that capture controller events through a listener device and
 * report results through a callback. A subclass's Start calls InitLogInstance, which stores the
 * callback, empties the record pool and opens the listener. It then registers events through
 * RegisterEventandChannel. DumpRecords loads the captured records into the pool, and the
 * subclass's HandleDumpFinish analyses them. Abort closes the listener and reports AD_ABORT.
 * m_nDeviceId is the shared state: -1 means no listener is open.
 */
using System;
using System.Collections.Generic;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public abstract class AdjustAPI
    {
        protected const uint CH_END = 0x0;
        protected const uint CH1 = 1;
        protected const uint CH2 = 2;
        protected const uint CH3 = 3;
        protected const uint CH4 = 4;
        protected const int NULL = 0;
        private const int m_nMAX_BUFFER_SIZE = 2048;
        private const int m_nTRIGGERPOINT = 900;

        public delegate void ConfirmResult(AdjustEnum.EAdjustState nStatem, AdjustEnum.ResultData tRet);
        /// <summary>
        /// This stays null until InitLogInstance runs, which is why Abort checks it before calling
        /// it.
        /// </summary>
        public ConfirmResult ConfirmAdjustState;
        private delegate void DumpFinish();
        protected RecordPool m_RecordPool = new RecordPool();
        /// <summary>
        /// Connect and Disconnect test the sign of this id, so calling either one twice in a row
        /// has no further effect.
        /// </summary>
        protected int m_nDeviceId = -1;

        public abstract bool Start(List<object> AdjustParamList, ConfirmResult callback);

        public AdjustAPI()
        {
        }

        /// <summary>
        /// The listener is closed first, and the callback then receives an empty channel list. With
        /// no callback set, Abort only disconnects.
        /// </summary>
        public virtual void Abort()
        {
            //set parameter        
            AdjustEnum.ResultData RetData = new AdjustEnum.ResultData(new List<AdjustEnum.Channel>());

            Disconnect();

            //trigger callback
            if (null == ConfirmAdjustState)
            {
                return;
            }
            ConfirmAdjustState(AdjustEnum.EAdjustState.AD_ABORT, RetData);
        }

        public void Connect()
        {
            if (-1 < m_nDeviceId)
            {//because we want to connect once
                return;
            }
            m_nDeviceId = Cnc.Listener_Init(m_nMAX_BUFFER_SIZE);
        }

        public void Disconnect()
        {
            if (0 > m_nDeviceId)
            {
                return;
            }
            Cnc.Listener_Deinit(m_nDeviceId);
            // Resetting to -1 lets the next Connect open a new listener instead of returning
            // early.
            m_nDeviceId = -1;
        }
        public abstract void HandleDumpFinish();

        /// <summary>
        /// Only a positive return loads records into the pool, so a zero or negative result leaves
        /// the pool as it was. The return value is passed through unchanged.
        /// </summary>
        public int DumpRecords()
        {
            int nRet = 0;
            List<EventTriggerStruct.DataRecord> Recordlist = new List<EventTriggerStruct.DataRecord>();
            nRet = Cnc.Listener_DumpRecords(m_nDeviceId, ref Recordlist);

            //if dump success ,we need to parse the records here such that m_RecordPool has data
            if (0 < nRet)
            {
                m_RecordPool.SetData(Recordlist);
            }
            return nRet;
        }

        /// <summary>
        /// The pool is cleared before connecting so records from an earlier run don't mix in.
        /// Connect returns early if a listener is still open, so that listener is reused.
        /// </summary>
        protected void InitLogInstance(ConfirmResult callback)
        {
            ConfirmAdjustState = callback;

            //ready for logging            
            m_RecordPool.Clear();
            Connect();
        }

        protected void ClearRecords()
        {
            m_RecordPool.Clear();
        }

        /// <summary>
        /// timetick(ulong) ->seconds(float)
        /// </summary>
        protected float TimeTickToSec(ulong nTickCount)
        {
            // A tick is taken as one microsecond, so 2,500,000 ticks gives 2.5 seconds and
            // TimeTickToMSec gives 2500.
            return ((Single)nTickCount / 1000f) / 1000f;
        }

        protected ulong TimeTickToMSec(ulong nTickCount)
        {
            return nTickCount / 1000;
        }

        /// <summary>
        /// set event id ,start & end to listener, and record channel id and event id
        /// </summary>
        protected void RegisterEventandChannel(Cnc.CEvt evt, uint nCatchID, ushort nCatchArg, uint nChannelID)
        {
            // The same ids are recorded in the pool against nChannelID, and that is the number
            // subclasses later pass to GetPointList.
            Cnc.Listener_Register(m_nDeviceId, evt, nCatchID, nCatchArg);
            m_RecordPool.RegisterChannel(nChannelID, evt.nEvtID, evt.nEvtArg, nCatchID, nCatchArg);
        }
    }
}
