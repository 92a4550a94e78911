// Stand-in: the kernel's event listeners. A listener gets an id and registered events; the records the
// kernel catches for it are kept in memory until dumped. The kernel catches them; a test adds one
// through Cnc.Simulate.Record.
using System.Collections.Generic;

namespace Calleno.OpenCNC
{
    public static class EventTriggerStruct
    {
        public struct RecordType
        {
            public ushort EventID;
            public uint DataType;
            public ushort DataArg;
        }

        public struct DataNode
        {
            public ulong nTimeStamp;
            public int nData;
        }

        public struct DataRecord
        {
            public RecordType tType;
            public DataNode tNode;
        }
    }

    public static partial class Cnc
    {
        public enum ETriggerChannel
        {
            MMI = 1
        }

        public enum AdEvtId
        {
            FirstContourTask = 60,
            AdjMarker = 61,
            AdjEnd = 62
        }

        public enum AddEvtCode
        {
            AxisPos = 1,
            EventTrack = 2
        }

        public class CEvt
        {
            public ushort nEvtID;
            public ushort nEvtArg;
            public ushort nStartID;
            public ushort nStartArg;
            public ushort nEndID;
            public ushort nEndArg;
        }

        private sealed class Listener
        {
            public int nBlockLimit;
            public readonly List<CEvt> Events = new List<CEvt>();
            public readonly List<EventTriggerStruct.DataRecord> Records = new List<EventTriggerStruct.DataRecord>();
        }

        private static readonly Dictionary<int, Listener> m_Listeners = new Dictionary<int, Listener>();
        private static int m_nNextListenerID = 1;

        public static int Listener_Init(int nBlockLimit)
        {
            lock (m_Listeners)
            {
                Listener listener = new Listener();
                listener.nBlockLimit = nBlockLimit;
                int nID = m_nNextListenerID++;
                m_Listeners[nID] = listener;
                return nID;
            }
        }

        public static void Listener_Deinit(int nID)
        {
            lock (m_Listeners) { m_Listeners.Remove(nID); }
        }

        public static void Listener_Register(int nID, CEvt evt, uint nCatchID, ushort nCatchArg)
        {
            lock (m_Listeners)
            {
                Listener listener;
                if (m_Listeners.TryGetValue(nID, out listener)) listener.Events.Add(evt);
            }
        }

        /// <summary>Moves the records caught for the listener into records; gives their count.</summary>
        public static int Listener_DumpRecords(int nID, ref List<EventTriggerStruct.DataRecord> records)
        {
            lock (m_Listeners)
            {
                Listener listener;
                if (!m_Listeners.TryGetValue(nID, out listener)) return 0;
                int nCount = listener.Records.Count;
                records.AddRange(listener.Records);
                listener.Records.Clear();
                return nCount;
            }
        }

        public static partial class Simulate
        {
            /// <summary>Catches a record for a listener, as the kernel does; beyond its block limit it is dropped.</summary>
            public static void Record(int nListenerID, EventTriggerStruct.DataRecord record)
            {
                lock (m_Listeners)
                {
                    Listener listener;
                    if (m_Listeners.TryGetValue(nListenerID, out listener) && listener.Records.Count < listener.nBlockLimit)
                        listener.Records.Add(record);
                }
            }
        }
    }

    public static partial class Cnc
    {
        public static partial class Simulate
        {
            /// <summary>The kernel catches an event's record: every listener that registered the event gets it.</summary>
            public static void Catch(EventTriggerStruct.DataRecord record)
            {
                lock (m_Listeners)
                {
                    foreach (int nID in m_Listeners.Keys)
                        foreach (CEvt evt in m_Listeners[nID].Events)
                            if (evt.nEvtID == record.tType.EventID)
                            {
                                Record(nID, record);
                                break;
                            }
                }
            }
        }
    }
}
