/*
 * Runs a spindle tapping adjustment for one axis group. Start takes the group number and callback,
 * then RegisterEvent sets up a start/end event pair with a recording channel plus a second event;
 * HandleDumpFinish turns the recorded samples into one chart channel of tracking error over time
 * and reports success or failure. Start must succeed first, since the event setup depends on
 * m_nAxisGroup.
 */
using System;
using System.Collections.Generic;
using CNC = Calleno.OpenCNC.Cnc;
using System.Drawing;
using Calleno.MMICommon.AdjustEnum;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public class SpindleTappingAdjustAPI : AdjustAPI
    {
        private int m_nAxisGroup;
        public override bool Start(List<object> AdjustParamList, AdjustAPI.ConfirmResult callback)
        {
            // Exactly one parameter is accepted and it must be a boxed int, otherwise the cast
            // throws.
            if(AdjustParamList.Count == 1)
            {
                m_nAxisGroup = (int)AdjustParamList[0];
            }
            else
            {
                return false;
            }
            if (null == callback)
                return false;
            InitLogInstance(callback);
            RegisterEvent();
            return true;
        }

        public override void HandleDumpFinish()
        {
            ResultData retData = new ResultData( new List<Channel>());
            
            List<EventTriggerStruct.DataNode> chartData = m_RecordPool.GetPointList(0x01);//Y Coordinate
            List<EventTriggerStruct.DataNode> chartBtghData = m_RecordPool.GetPointList(0x00);//X Coordinate

            // If either record list is empty, failure is reported with an empty result.
            if (chartData.Count == 0 || chartBtghData.Count == 0)
            {
                ConfirmAdjustState(EAdjustState.AD_FAIL, retData);
                return;
            }
            ulong StartTimestamp = chartData[0].nTimeStamp;
            Channel y_axis_channel = new Channel(ResMap.Lookup("MMI::Common::TappingTrackErr"));

            for (int j = 0; j < chartData.Count; j++)
            {
                // X is milliseconds since the first sample, so the first point always has X = 0.
                ulong compensate_sec = TimeTickToMSec(chartData[j].nTimeStamp - StartTimestamp);
                y_axis_channel.tPointList.Add(new Point((int)compensate_sec, (int)chartData[j].nData));                
            }
            // System variable 1802 of the group, rounded to no decimals, e.g. 12.6 gives "13".
            string Axis_param = String.Format("{0:F0}", CNC.SystemVar[m_nAxisGroup, 1802]);
            retData.szParamList.Add(Axis_param);
            retData.tChannelList.Add(y_axis_channel);

            // Records are cleared only on the success path.
            ClearRecords();
            ConfirmAdjustState(EAdjustState.AD_SUCCESS, retData);
        }

        private void RegisterEvent()
        {
            CNC.CEvt adjustStartEvent = new CNC.CEvt();
            adjustStartEvent.nEvtID = 4;
            adjustStartEvent.nEvtArg = 0;
            adjustStartEvent.nStartID = 46;
            // Axis groups are 1-based but event arguments are 0-based: group 1 gives argument 0
            // and recording channel 28817, group 2 gives 1 and 28818.
            adjustStartEvent.nStartArg = (ushort)(m_nAxisGroup - 1);
            adjustStartEvent.nEndID = 47;
            adjustStartEvent.nEndArg = (ushort)(m_nAxisGroup - 1);

            int Y_Coordinate = 28817 + (m_nAxisGroup - 1);

            RegisterEventandChannel(adjustStartEvent, 0xF, (ushort)Y_Coordinate, 0x01);

            // Registered under pool index 0x00, the list HandleDumpFinish reads as chartBtghData;
            // that list is only checked for being non-empty and is not charted.
            CNC.CEvt adjustRstEvent = new CNC.CEvt();
            adjustRstEvent.nEvtID = 47;
            adjustRstEvent.nEvtArg = (ushort)(m_nAxisGroup - 1);
            adjustRstEvent.nStartID = 0;
            adjustRstEvent.nStartArg = 0;
            adjustRstEvent.nEndID = 0;
            adjustRstEvent.nEndArg = 0;
            RegisterEventandChannel(adjustRstEvent, 0x06, 0, 0x00);
       }

    }
    
    
}
