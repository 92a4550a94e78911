using Calleno.OpenCNC;

namespace Calleno.MMICommon.Event
{
    /// <summary>
    /// Mmi alarm msg handle.
    /// </summary>
    public static class MMIAlarmMsg
    {
        /// <summary>
        /// Starts as an empty array, and ClearAlarmMsg restores that, so the count reads 0 rather
        /// than failing.
        /// </summary>
        static TAlarmInfo[] m_AlarmInfo = new TAlarmInfo[0];

        /// <summary>
        /// Gets the pending count.
        /// </summary>
        public static int PendingCount
        {
            get
            {
                return m_AlarmInfo.Length;
            }
        }

        /// <summary>
        /// Returns alarm info pending.
        /// </summary>
        /// <returns></returns>
        public static TAlarmInfo[] GetPending()
        {
            // Returns the stored array itself, so callers share it with later readers.
            return m_AlarmInfo;
        }

        /// <summary>
        /// Alarm message call back procedure.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="Params">The params.</param>
        public static void AlarmMsgManage(object sender, TAlarmInfo[] Params)
        {
            // Replaces the whole pending set; the latest callback wins.
            m_AlarmInfo = Params;
        }
        /// <summary>
        /// Clears the alarm MSG.
        /// </summary>
        public static void ClearAlarmMsg()
        {
            m_AlarmInfo = new TAlarmInfo[0];
        }
    }
}
