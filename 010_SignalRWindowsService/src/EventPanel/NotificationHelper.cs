/*
 * Classifies a numeric event type code, together with its restored flag, into a severity category.
 * That category then maps either to a display colour or to a configured sound parameter.
 * GetColorByEvent and GetSoundByEvent share the one classification, so changing a range changes
 * both the colour and the sound.
 */
namespace SignalRWindowsService.EventPanel
{
    internal static class NotificationHelper
    {
        /// <summary>
        /// -1 is Software. For restored events, 1 is Alarm, 58 or 59 is Fault, and every other code
        /// is Normal. Otherwise the listed ranges give Alarm or Fault, codes above 999 give
        /// Software, and the rest are Normal. For example, unrestored 11 is Normal and 12 is Alarm.
        /// </summary>
        private static EventType GetEventTypeByEventIndex(int index, bool isRestoredEvent)
        {
            if (index == -1)
                return EventType.Software;

            if (isRestoredEvent)
            {
                if (index == 1)
                    return EventType.Alarm;

                if (index == 58 || index == 59)
                    return EventType.Fault;

                return EventType.Normal;
            }

            // Code 11 is excluded from the 8–15 alarm range, so it falls through and ends up as
            // Normal.
            if (index >= 8 && index <= 15 && index != 11)
                return EventType.Alarm;

            if (index == 103)
                return EventType.Alarm;

            if ((index >= 24 && index <= 31) ||
                (index >= 40 && index <= 55) ||
                (index >= 56 && index <= 62) ||
                index == 64 || index == 65 ||
                (index >= 88 && index <= 91) ||
                index == 101)
                return EventType.Fault;

            if (index > 999)
                return EventType.Software;

            return EventType.Normal;
        }

        /// <summary>
        /// Returns a CSS-style colour string. Normal and any unlisted category give "white".
        /// </summary>
        public static string GetColorByEvent(int i, bool isRestoredEvent)
        {
            switch (GetEventTypeByEventIndex(i, isRestoredEvent))
            {
                case EventType.Fault:
                    return "rgb(255, 204, 102)";
                case EventType.Alarm:
                    return "red";
                case EventType.Software:
                    return "rgb(204, 204, 153)";
                default:
                    return "white";
            }
        }

        /// <summary>
        /// Sound names are read from configuration for Fault and Alarm only. Normal and Software
        /// events return an empty string.
        /// </summary>
        public static string GetSoundByEvent(int i, bool isRestoredEvent)
        {
            switch (GetEventTypeByEventIndex(i, isRestoredEvent))
            {
                case EventType.Fault:
                    return Telvanor.Configuration.Configuration.Instance.GetParameter("SoundNotificationOnFault");
                case EventType.Alarm:
                    return Telvanor.Configuration.Configuration.Instance.GetParameter("SoundNotificationOnAlarm");
                default:
                    return "";
            }
        }

        private enum EventType
        {
            Normal = 0,
            Fault = 1,
            Alarm = 2,
            Software = 3
        }
    }
}
