/*
 * A process-wide static alarm-change event: subscribers are added and removed under a lock, and
 * TransferAlarm forwards sender and arguments unchanged to every subscriber.
 */
using System;
using System.Runtime.CompilerServices;

namespace Calleno.MMICommon.Event
{
    public static class MMIEvent
    {
        public delegate void MMIEventHandler(object sender, EventArgs e);
        private static MMIEventHandler eventHandlers;
        public static event MMIEventHandler MMIAlarmChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                MMIEvent.eventHandlers += value;

            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                MMIEvent.eventHandlers -= value;
            }
        }

        public static void TransferAlarm(object sender, EventArgs e)
        {
            // With no subscribers the delegate is null, so raising the alarm does nothing.
            if (eventHandlers != null)
            {
                eventHandlers(sender, e);
            }
        }                
    }
}
