/*
 * Extension helpers that turn a Unix-seconds end time into a remaining TimeSpan and format it as
 * days and hours.
 */
using System;

namespace wsDnsClient
{
    internal static class Utils
    {
        public static TimeSpan GetTimeRemaining(this ulong endTime)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            if (now < 0 || endTime <= (ulong)now)
            {
                return TimeSpan.Zero;
            }

            // Example: an end time 90061 seconds after now gives 1 day, 1 hour, 1 minute and 1
            // second, shown as "1 Day and 1 Hour".
            return TimeSpan.FromSeconds(endTime - (ulong)now);
        }

        public static string ToDisplayText(this TimeSpan timeSpan)
        {
            var daysText = timeSpan.Days == 1 ? "Day" : "Days";
            var hoursText = timeSpan.Hours == 1 ? "Hour" : "Hours";

            return $"{timeSpan.Days} {daysText} and {timeSpan.Hours} {hoursText}";
        }
    }
}
