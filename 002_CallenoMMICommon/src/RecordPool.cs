/*
 * Maps each record type (event ID, data type and data argument) to a channel ID and gathers
 * incoming data nodes into one list per channel. RegisterChannel must run before SetData, because
 * records whose type has no channel are dropped. GetPointList then returns the gathered list for a
 * channel, and Clear removes all registrations and nodes.
 */
using System.Collections.Generic;
using Calleno.OpenCNC;

namespace Calleno.MMICommon
{
    public class RecordPool
    {
        /// <summary>
        /// Record type to channel. Each channel has at most one key, because RegisterChannel
        /// removes a channel's older key before adding the new one.
        /// </summary>
        Dictionary<EventTriggerStruct.RecordType, uint> m_ChannelIdMap = new Dictionary<EventTriggerStruct.RecordType, uint>();
        /// <summary>
        /// Gathered nodes per channel. Registering a channel always gives it a fresh, empty list.
        /// </summary>
        Dictionary<uint, List<EventTriggerStruct.DataNode>> m_NodeListMap = new Dictionary<uint, List<EventTriggerStruct.DataNode>>();

        public void Clear()
        {
            m_ChannelIdMap.Clear();
            m_NodeListMap.Clear();
        }

        public void RegisterChannel(uint nChannelID, ushort nEventID, ushort nEventArg, uint nDataType, ushort nDataArg)
        {
            EventTriggerStruct.RecordType tType = default(EventTriggerStruct.RecordType);
            tType.EventID = nEventID;
            tType.DataType = nDataType;
            tType.DataArg = nDataArg;

            // Registering a type that is already mapped does nothing, so its channel and gathered
            // nodes are kept.
            if (m_ChannelIdMap.ContainsKey(tType))
                return;
            
            // Moving a channel to a new type drops its old key. For example, channel 3 moved from
            // type A to type B leaves only B mapped to 3. The loop breaks right after Remove, so
            // enumeration never continues on the changed dictionary.
            if (m_ChannelIdMap.ContainsValue(nChannelID))
            {
                foreach (var key in m_ChannelIdMap.Keys)
                {
                    if (m_ChannelIdMap[key] == nChannelID)
                    {
                        m_ChannelIdMap.Remove(key);
                        break;
                    }
                }
            }

            m_ChannelIdMap.Add(tType, nChannelID);
            List<EventTriggerStruct.DataNode> tDataNodeList = new List<EventTriggerStruct.DataNode>();
            m_NodeListMap[nChannelID] = tDataNodeList;
        }

        public void SetData(List<EventTriggerStruct.DataRecord> tRecordList)
        {
            for (int i = 0; i < tRecordList.Count; i++)
            {
                // A record of an unregistered type is skipped; the records after it are still
                // added.
                if (!m_ChannelIdMap.ContainsKey(tRecordList[i].tType))
                    continue;
                uint nChannelId = m_ChannelIdMap[tRecordList[i].tType];
                if (!m_NodeListMap.ContainsKey(nChannelId))
                    continue;
                m_NodeListMap[nChannelId].Add(tRecordList[i].tNode);
            }
        }

        public List<EventTriggerStruct.DataNode> GetPointList(uint nChannelId)
        {
            if (!m_NodeListMap.ContainsKey(nChannelId))
                return new List<EventTriggerStruct.DataNode>();
            // Returns the stored list itself, so later SetData calls show up in a list already
            // handed out.
            return m_NodeListMap[nChannelId];
        }   

    }
}
