/*
 * Defines operation log codes stored as ushort. The small values are single event codes, while the
 * larger Error, Date and Time values can be combined, as Alarm does.
 */
using System;

namespace Calleno.MMICommon
{
    [Flags]
    enum OPLogID : ushort
    {
        /// <summary>
        /// 刀補後的值發生變化
        /// </summary>
        ToolCompesationOnChange = 0x32,
        /// <summary>
        /// 工作座標方式播出，還有坐標歸零。
        /// </summary>
        UserOnChange = 0x33,
        StartUP = 0x02,
        ShutDown = 0x03,
        KeyPressed = 0x05,
        /// <summary>
        /// 發布事件，當發生Alarm時
        /// </summary>
        Alarm = Time + Error,
        Error = 0x800,
        Date = 0x300,
        Time = 0x400
    };
}
