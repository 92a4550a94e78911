/*
 * Measures a spindle's acceleration, deceleration and speed overshoot. Start takes a spindle id
 * and a commanded speed, then registers controller events on CH1 to CH4 and CH_END. CH1 and CH2
 * use different events for spindle S1 than for other spindles. After the records are dumped,
 * HandleDumpFinish builds two time curves from CH3 and CH4 and checks that the needed channels
 * have data. It then derives three parameters from the first and last timestamps and the data
 * values, clears the pool, and reports success or AD_FAIL through the callback.
 */
using System;
using System.Collections.Generic;
using Calleno.OpenCNC;
using System.Drawing;

namespace Calleno.MMICommon
{
    public class SpindleAccDecAdjustAPI : AdjustAPI
    {
        private const int S1 = 1;
        private int m_nSpindleId;
        private int m_nSpeedCmd;

        /// <summary>
        /// The list must hold exactly two items, spindle id then speed command, and each must be a
        /// boxed int or the cast throws. A wrong count or a null callback returns false before the
        /// listener is touched.
        /// </summary>
        public override bool Start(List<object> AdjustParamList, ConfirmResult callback)
        {
            if (2 == AdjustParamList.Count)
            {
                m_nSpindleId = (int)AdjustParamList[0];
                m_nSpeedCmd = (int)AdjustParamList[1];
            }
            else
            {
                return false;
            }

            if (null == callback)
            {
                return false;
            }

            InitLogInstance(callback);

            //register trigger event
            RegisterEvent();

            return true;
        }

        public override void HandleDumpFinish()
        {
            //set parameter         
            AdjustEnum.ResultData RetData = new AdjustEnum.ResultData(new List<AdjustEnum.Channel>());

            //to get spindle command curve data
            List<EventTriggerStruct.DataNode> listSCMD = m_RecordPool.GetPointList(CH3);
            List<EventTriggerStruct.DataNode> listFBS = m_RecordPool.GetPointList(CH4);
            List<EventTriggerStruct.DataNode> listTriggerEvt = m_RecordPool.GetPointList(CH_END);

            // Any empty channel fails the run with an empty result. Records are cleared only on
            // the success path, so after a failure they stay in the pool.
            if (0 == listSCMD.Count || 0 == listFBS.Count || 0 == listTriggerEvt.Count)
            {
                ConfirmAdjustState(AdjustEnum.EAdjustState.AD_FAIL, RetData);
                return;
            }

            // Both curves share an origin at the earlier first sample. If CH3 starts at 5,000,000
            // and CH4 at 5,002,000, the origin is 5,000,000, and CH4's first point plots at x = 2
            // ms.
            ulong nStartTime = Math.Min(listFBS[0].nTimeStamp, listSCMD[0].nTimeStamp);

            // Each point is (milliseconds since origin, sample value), both cast to int for
            // drawing.
            AdjustEnum.Channel SCMchannel = new AdjustEnum.Channel(ResMap.Lookup("MMI::Common::FeedBack"));
            for (int i = 0; i < listSCMD.Count; i++)
            {
                ulong nTickNow = TimeTickToMSec(listSCMD[i].nTimeStamp - nStartTime);
                SCMchannel.tPointList.Add(new Point((int)nTickNow, (int)listSCMD[i].nData));
            }

            AdjustEnum.Channel FBSchannel = new AdjustEnum.Channel(ResMap.Lookup("MMI::Common::ServoCommand"));
            for (int i = 0; i < listFBS.Count; i++)
            {
                ulong nTickNow = TimeTickToMSec(listFBS[i].nTimeStamp - nStartTime);
                FBSchannel.tPointList.Add(new Point((int)nTickNow, (int)listFBS[i].nData));
            }
            //add channel
            RetData.tChannelList.Add(SCMchannel);
            RetData.tChannelList.Add(FBSchannel);

            //to get spindle speed arrived inposition curve data
            List<EventTriggerStruct.DataNode> listSpeedArrive = m_RecordPool.GetPointList(CH1);
            List<EventTriggerStruct.DataNode> listForceSA = m_RecordPool.GetPointList(CH2);

            // These checks run after the two curves are added, so a failure here still sends the
            // curves to the callback.
            if (0 == listSpeedArrive.Count)
            {
                ConfirmAdjustState(AdjustEnum.EAdjustState.AD_FAIL, RetData);
                return;
            }
            if (0 == listForceSA.Count)
            {
                ConfirmAdjustState(AdjustEnum.EAdjustState.AD_FAIL, RetData);
                return;
            }
            // A zero here means no CH2 sample had this spindle's bit set, so the acceleration time
            // could not be measured.
            if (0 == GetAccelerateFinishTime())
            {
                ConfirmAdjustState(AdjustEnum.EAdjustState.AD_FAIL, RetData);
                return;
            }

            //calculate parameter 
            RetData.szParamList.Add(GetAccelerateTime().ToString());
            RetData.szParamList.Add(GetDecelerateTime().ToString());
            RetData.szParamList.Add(GetOverRate().ToString());

            ClearRecords();

            ConfirmAdjustState(AdjustEnum.EAdjustState.AD_SUCCESS, RetData);
        }

        /// <summary>
        /// The test looks at bit m_nSpindleId of the register. For spindle 2 the mask is 4, so
        /// register 6 returns true and register 3 returns false.
        /// </summary>
        private bool isSpindleSpeedArrived(long nSpeedArrivedRegister)
        {
            long nMask = (1 << m_nSpindleId);
            if (0 == (nSpeedArrivedRegister & nMask))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// For S1, the first CH2 sample is taken as the finish time. For other spindles, the method
        /// looks for the first CH2 sample whose data has the spindle's bit set, and returns 0 if
        /// none does.
        /// </summary>
        private ulong GetAccelerateFinishTime()
        {
            List<EventTriggerStruct.DataNode> listCh2 = m_RecordPool.GetPointList(CH2);

            if (S1 == m_nSpindleId)
            {
                return listCh2[0].nTimeStamp;
            }

            ulong ullTimeStamp = 0;

            for (int i = 0; i < listCh2.Count; i++)
            {
                long nSpeedRegister = (long)listCh2[i].nData;
                if (isSpindleSpeedArrived(nSpeedRegister))
                {
                    ullTimeStamp = listCh2[i].nTimeStamp;
                    break;
                }
            }
            return ullTimeStamp;
        }

        /// <summary>
        /// Acceleration time runs from the first CH3 sample to the finish time. With CH3 starting
        /// at 1,000,000 and finishing at 3,500,000, the result is 2.5 seconds.
        /// </summary>
        private float GetAccelerateTime()
        {
            List<EventTriggerStruct.DataNode> listCh3 = m_RecordPool.GetPointList(CH3);
            ulong ullTimeStamp = listCh3[0].nTimeStamp;
            ulong ullFinishTime = GetAccelerateFinishTime();

            return TimeTickToSec(ullFinishTime - ullTimeStamp);
        }

        /// <summary>
        /// Deceleration time runs from the first CH1 sample to the last CH3 sample. With 8,000,000
        /// and 9,200,000, the result is 1.2 seconds.
        /// </summary>
        private float GetDecelerateTime()
        {
            List<EventTriggerStruct.DataNode> listCh1 = m_RecordPool.GetPointList(CH1);
            List<EventTriggerStruct.DataNode> listCh3 = m_RecordPool.GetPointList(CH3);
            ulong ullTimeStamp = listCh1[0].nTimeStamp;
            ulong ullFinishTime = listCh3[listCh3.Count - 1].nTimeStamp;
            return TimeTickToSec(ullFinishTime - ullTimeStamp);
        }

        /// <summary>
        /// The maximum starts at 0, so CH3 data that never goes above 0 yields -100. A commanded
        /// speed of 1000 with a peak of 1050 gives 5.
        /// </summary>
        private double GetOverRate()
        {
            List<EventTriggerStruct.DataNode> listCh3 = m_RecordPool.GetPointList(CH3);
            double dMaxOverRange = 0;
            for (int i = 0; i < listCh3.Count; i++)
            {
                dMaxOverRange = Math.Max(dMaxOverRange, listCh3[i].nData);
            }
            return (dMaxOverRange - m_nSpeedCmd) / m_nSpeedCmd * 100;
        }

        /// <summary>
        /// The CH1 and CH2 registrations depend on whether the spindle is S1. CH3 and CH4 share one
        /// event whose start and end arguments are the spindle id minus 1, and differ only in catch
        /// id. The CH_END registration is made last.
        /// </summary>
        private void RegisterEvent()
        {
            if (S1 == m_nSpindleId)
            {
                RegisterEventandChannel(new Cnc.CEvt { nEvtID = 13, nEvtArg = 64, nStartID = 0, nStartArg = 0, nEndID = 0, nEndArg = 0 }, 6, 0, CH1);
                RegisterEventandChannel(new Cnc.CEvt { nEvtID = 14, nEvtArg = 64, nStartID = 0, nStartArg = 0, nEndID = 0, nEndArg = 0 }, 6, 0, CH2);
            }
            else
            {
                RegisterEventandChannel(new Cnc.CEvt { nEvtID = 19, nEvtArg = 583, nStartID = 0, nStartArg = 0, nEndID = 0, nEndArg = 0 }, 6, 0, CH1);
                RegisterEventandChannel(new Cnc.CEvt { nEvtID = 18, nEvtArg = 607, nStartID = 0, nStartArg = 0, nEndID = 0, nEndArg = 0 }, 24, 607, CH2);
            }

            Cnc.CEvt evtSpindle = new Cnc.CEvt { nEvtID = 4, nEvtArg = 0, nStartID = 44, nStartArg = (ushort)(m_nSpindleId - 1), nEndID = 45, nEndArg = (ushort)(m_nSpindleId - 1) };
            RegisterEventandChannel(evtSpindle, 22, (ushort)m_nSpindleId, CH3);
            RegisterEventandChannel(evtSpindle, 23, (ushort)m_nSpindleId, CH4);

            RegisterEventandChannel(new Cnc.CEvt { nEvtID = 45, nEvtArg = (ushort)(m_nSpindleId - 1), nStartID = 0, nStartArg = 0, nEndID = 0, nEndArg = 0 }, 6, 0, CH_END);
        }
    }
}
