/*
 * Records the positions of two axes between start and end events keyed to marker argument 900,
 * then pairs the samples into points and reports success or failure through a callback. Start
 * saves the system unit mode and registers the capture events. Abort restores that mode and clears
 * R register 900. HandleDumpFinish reads the record pool by the channel numbers that RegisterEvent
 * assigns.
 */
namespace Calleno.MMICommon
{
    using Calleno.MMICommon;
    using Calleno.OpenCNC;
    using static Calleno.OpenCNC.Cnc;
    using System;
    using System.Collections.Generic;
    using System.Drawing;

    public class BallBarAdjustAPI : AdjustAPI
    {
        /// <summary>
        /// Filled in by Start so that Abort can restore it.
        /// </summary>
        private Machine.UnitMode.Mode m_orgSystemUnitMode;

        public override bool Start(List<object> AdjustParamList, AdjustAPI.ConfirmResult callback)
        {
            m_orgSystemUnitMode = Machine.UnitMode.SystemUnitMode;
            // Expects exactly two boxed ints, the first axis id and then the second. Any other
            // count fails before logging or events are set up.
            if (AdjustParamList.Count != 2)
            {
                return false;
            }
            int nChannel = (int) AdjustParamList[0];
            int nOtherChannel = (int)AdjustParamList[1];

            InitLogInstance(callback);
            RegisterEvent(nChannel, nOtherChannel);
            return true;
        }

        public override void Abort()
        {
            base.Abort();
            Machine.UnitMode.SystemUnitMode = m_orgSystemUnitMode;
            Calleno.OpenCNC.Cnc.PLC.RRegister[900] = 0;
        }

        public override void HandleDumpFinish()
        {
            AdjustEnum.ResultData tResult = new AdjustEnum.ResultData(new List<AdjustEnum.Channel>());

            // Channel 1 holds the first axis and channel 2 the second. Channel 0 holds the
            // end-event track, as registered in RegisterEvent.
            List<EventTriggerStruct.DataNode> tRecordChannel0 = m_RecordPool.GetPointList(1u);
            List<EventTriggerStruct.DataNode> tRecordChannel1 = m_RecordPool.GetPointList(2u);
            List<EventTriggerStruct.DataNode> tRecordChannel2 = m_RecordPool.GetPointList(0u);

            // Without a callback nothing is reported and the records stay in the pool.
            if (ConfirmAdjustState == null)
                return;

            if (tRecordChannel0.Count == 0 || tRecordChannel1.Count == 0 || tRecordChannel2.Count == 0)
            {
                ConfirmAdjustState(AdjustEnum.EAdjustState.AD_FAIL, tResult);
                return;
            }
            // X and Y samples are paired by index, so their counts must match: 120 against 119
            // fails. Channel 0 only has to be non-empty.
            if (tRecordChannel0.Count != tRecordChannel1.Count)
            {
                ConfirmAdjustState(AdjustEnum.EAdjustState.AD_FAIL, tResult);
                return;
            }

            AdjustEnum.Channel channel = new AdjustEnum.Channel(ResMap.Lookup("MMI::Common::ADjust::BallBar"));
            channel.tPointList = ConvertRawDataToPoint(tRecordChannel0, tRecordChannel1);
            tResult.tChannelList.Add(channel);

            // This happens when either axis captured fewer than two samples.
            if (channel.tPointList.Count == 0)
            {
                ClearRecords();
                ConfirmAdjustState(AdjustEnum.EAdjustState.AD_FAIL, tResult);
                return;
            }
            ClearRecords();
            ConfirmAdjustState(AdjustEnum.EAdjustState.AD_SUCCESS, tResult);

        }

        /// <summary>
        /// The first list gives X and the second gives Y, matched by index.
        /// </summary>
        private List<Point> ConvertRawDataToPoint(List<EventTriggerStruct.DataNode> rawDataList1, List<EventTriggerStruct.DataNode> rawDataList2)
        {
            List<Point> tPointList = new List<Point>();
            if (rawDataList1.Count < 2||rawDataList2.Count < 2)
            {
                return tPointList;
            }
            for (int i = 0; i < rawDataList1.Count; i++)
            {
                tPointList.Add(new Point(Convert.ToInt32(rawDataList1[i].nData), Convert.ToInt32(rawDataList2[i].nData)));
            }
            return tPointList;
        }

        private void RegisterEvent(int nAxisID1, int nAxisID2)
        {
            // Both axis channels share this one definition, so they start and stop on the same
            // marker and their samples stay aligned.
            CEvt start = new CEvt();
            start.nEvtID = (int)AdEvtId.FirstContourTask;
            start.nEvtArg = 0;
            start.nStartID = (int)AdEvtId.AdjMarker;
            start.nStartArg = 900; // M 900
            start.nEndID = (int)AdEvtId.AdjEnd;
            start.nEndArg = 900; //M 900
            RegisterEventandChannel(start, (ushort)AddEvtCode.AxisPos, (ushort)nAxisID1, 1u);
            RegisterEventandChannel(start, (ushort)AddEvtCode.AxisPos, (ushort)nAxisID2, 2u);

            // This event tracks the end marker into channel 0, which HandleDumpFinish requires to
            // be non-empty.
            CEvt end = new CEvt();
            end.nEvtID = (int)AdEvtId.AdjEnd;
            end.nEvtArg = 900;  //M 900
            end.nStartID = 0;
            end.nStartArg = 0;
            end.nEndID = 0;
            end.nEndArg = 0;

            RegisterEventandChannel(end, (ushort)AddEvtCode.EventTrack, 0, 0u);
        }
    }
}
