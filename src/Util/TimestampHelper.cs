using System;

namespace LaserScanLib.Util
{
    public static class TimestampHelper
    {
        public static long ConvertToTimestamp(DateTime value)
        {
            // Counts seconds from the Unix epoch taken as local time, so the input is treated as
            // local time.
            TimeSpan elapsedTime = value - new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime();
            return (long)elapsedTime.TotalSeconds;
        }

        public static DateTime ConvertToDateTime(long timestamp)
        {
            // Takes the timestamp as a count of ticks divided by 10000, and uses the result as
            // ticks from year 1. It is not the inverse of ConvertToTimestamp.
            return new DateTime(timestamp / TimeSpan.TicksPerMillisecond);
        }
    }
}
