/*
 * Spindle positioning adjustment. Start takes the spindle id and a result callback, then registers
 * CNC events that record samples into numbered point lists. When the recording is dumped,
 * HandleDumpFinish turns lists 3 and 4 into two time-aligned curves. It then measures the time
 * from the last sample of list 1 to the last sample of list 0 and reports the result as AD_FAIL or
 * AD_SUCCESS through ConfirmAdjustState.
 */
using System;
using System.Collections.Generic;
using Calleno.MMICommon.OBControl;
using Calleno.OpenCNC;
using Calleno.MMICommon.AdjustEnum;

namespace Calleno.MMICommon
{
    public class SpindlePositioningAdjustAPI : AdjustAPI
    {
        private const int S1 = 1;
        #region 資料區域
        private int m_nSpindleId;
        #endregion

        #region Public 函數
        public override bool Start(List<object> AdjustParamList, AdjustAPI.ConfirmResult callback)
        {
            // Exactly one parameter is accepted, and it must be a boxed int or the unboxing cast
            // throws. The id is stored before the callback check, so a call that returns false can
            // still change it.
            if (AdjustParamList.Count == 1)
            {
                m_nSpindleId = (int)AdjustParamList[0];

            }
            else
            {
                return false;
            }
            if (callback == null)
            {
                return false;
            }

            // Logging is set up with the callback before any event is registered.
            InitLogInstance(callback);
            RegisterEvent();
            return true;
        }

        public override void HandleDumpFinish()
        {
            // Built first so that every failure report also carries a result object, empty or
            // partly filled.
            ResultData tResultData = new ResultData(new List<Channel>());

            List<Calleno.OpenCNC.EventTriggerStruct.DataNode> FbList = m_RecordPool.GetPointList(1);
            List<Calleno.OpenCNC.EventTriggerStruct.DataNode> StartL0List = m_RecordPool.GetPointList(3);
            List<Calleno.OpenCNC.EventTriggerStruct.DataNode> EndL0List = m_RecordPool.GetPointList(4);
            List<Calleno.OpenCNC.EventTriggerStruct.DataNode> PosComdList = m_RecordPool.GetPointList(0);

            // Without start, end or position-command samples there is nothing to plot or time, so
            // the result is reported as a failure.
            if (StartL0List.Count == 0 || EndL0List.Count == 0 || PosComdList.Count == 0)
            {
                ConfirmAdjustState(EAdjustState.AD_FAIL, tResultData);
                return;
            }

            //同步時間軸
            UInt64 Timer = Math.Min(StartL0List[0].nTimeStamp, EndL0List[0].nTimeStamp);
            // Both curves use the earlier of the two first timestamps as zero. With first stamps
            // of 1000 and 1200, list 3 starts at 0 and list 4 starts at the millisecond conversion
            // of 200 ticks.
            Channel FeedBackChannel = new Channel(ResMap.Lookup("MMI::Common::FeedBack"));
            for (int i = 0; i < StartL0List.Count; i++)
            {
                UInt64 msTime = TimeTickToMSec(StartL0List[i].nTimeStamp - Timer);
                // X is elapsed milliseconds and Y is the recorded value, both cast to int.
                FeedBackChannel.tPointList.Add(new System.Drawing.Point((int)msTime, (int)StartL0List[i].nData));
            }

            Channel CommandChannel = new Channel(ResMap.Lookup("MMI::Common::ServoCommand"));
            for (int i = 0; i < EndL0List.Count; i++)
            {
                UInt64 msTime = TimeTickToMSec(EndL0List[i].nTimeStamp - Timer);
                CommandChannel.tPointList.Add(new System.Drawing.Point((int)msTime, (int)EndL0List[i].nData));
            }

            tResultData.tChannelList.Add(FeedBackChannel);
            tResultData.tChannelList.Add(CommandChannel);

            // Feedback is checked only after the curves are added, so this failure report still
            // carries them.
            if (FbList.Count == 0)
            {
                ConfirmAdjustState(EAdjustState.AD_FAIL, tResultData);
                return;
            }

            // Both indexes point at the final sample of their list.
            int FbStartIndex = FbList.Count - 1;
            int PosComdEndIndex = PosComdList.Count - 1;
            // The reach time in seconds is the last position-command stamp minus the last feedback
            // stamp, added as the only text parameter.
            float fMotorReachTimeS = TimeTickToSec(PosComdList[PosComdEndIndex].nTimeStamp - FbList[FbStartIndex].nTimeStamp);
            tResultData.szParamList.Add(fMotorReachTimeS.ToString());

            // Records are cleared only on this success path; the failure returns leave them in
            // place.
            ClearRecords();
            ConfirmAdjustState(EAdjustState.AD_SUCCESS, tResultData);
        }
        #endregion

        #region Private 函數

        #region 事件Action 
        private void RegisterEvent()
        {
            // Spindle 1 uses one set of event ids and arguments. Any other id uses the second set,
            // where the start and reach events share id 18 and differ only in argument.
            if (m_nSpindleId == 1)
            {
                #region Create event
                Calleno.OpenCNC.Cnc.CEvt StartEvent = new Calleno.OpenCNC.Cnc.CEvt();
                StartEvent.nEvtID = 12;
                StartEvent.nEvtArg = 61;
                StartEvent.nStartID = 0;
                StartEvent.nStartArg = 0;
                StartEvent.nEndID = 0;
                StartEvent.nEndArg = 0;
                // The last arguments passed in this method, 1, 0, 3 and 4, are the same numbers
                // HandleDumpFinish passes to GetPointList.
                RegisterEventandChannel(StartEvent, 6, 0, 1);

                Calleno.OpenCNC.Cnc.CEvt ReachEvent = new Calleno.OpenCNC.Cnc.CEvt();
                ReachEvent.nEvtID = 14;
                ReachEvent.nEvtArg = 61;
                ReachEvent.nStartID = 0;
                ReachEvent.nStartArg = 0;
                ReachEvent.nEndID = 0;
                ReachEvent.nEndArg = 0;
                RegisterEventandChannel(ReachEvent, 6, 0, 0);

                Calleno.OpenCNC.Cnc.CEvt DumpEvent = new Calleno.OpenCNC.Cnc.CEvt();
                DumpEvent.nEvtID = 4;
                DumpEvent.nEvtArg = (ushort)0;
                DumpEvent.nStartID = 12;
                DumpEvent.nStartArg = 64;
                DumpEvent.nEndID = 14;
                DumpEvent.nEndArg = 61;
                // The same dump event is registered twice, for lists 3 and 4, each time with the
                // spindle id as argument.
                RegisterEventandChannel(DumpEvent, 22, (ushort)m_nSpindleId, 3);
                RegisterEventandChannel(DumpEvent, 23, (ushort)m_nSpindleId, 4);
                #endregion
            }
            else
            {
                #region Create event

                Calleno.OpenCNC.Cnc.CEvt StartEvent = new Calleno.OpenCNC.Cnc.CEvt();
                StartEvent.nEvtID = 18;
                StartEvent.nEvtArg = 586;
                StartEvent.nStartID = 0;
                StartEvent.nStartArg = 0;
                StartEvent.nEndID = 0;
                StartEvent.nEndArg = 0;
                RegisterEventandChannel(StartEvent, 24, 586, 1);

                Calleno.OpenCNC.Cnc.CEvt ReachEvent = new Calleno.OpenCNC.Cnc.CEvt();
                ReachEvent.nEvtID = 18;
                ReachEvent.nEvtArg = 587;
                ReachEvent.nStartID = 0;
                ReachEvent.nStartArg = 0;
                ReachEvent.nEndID = 0;
                ReachEvent.nEndArg = 0;
                RegisterEventandChannel(ReachEvent, 24, 587, 0);

                Calleno.OpenCNC.Cnc.CEvt DumpEvent = new Calleno.OpenCNC.Cnc.CEvt();
                DumpEvent.nEvtID = 4;
                DumpEvent.nEvtArg = (ushort)0;
                DumpEvent.nStartID = 18;
                DumpEvent.nStartArg = 583;
                DumpEvent.nEndID = 18;
                DumpEvent.nEndArg = 587;
                // As in the spindle 1 branch, lists 3 and 4 are filled by one shared dump event.
                RegisterEventandChannel(DumpEvent, 22, (ushort)m_nSpindleId, 3);
                RegisterEventandChannel(DumpEvent, 23, (ushort)m_nSpindleId, 4);
                #endregion
            }
        }
        #endregion
        #endregion
    }
}
