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
            // Adds the seconds to the Unix epoch taken as local time, the inverse of
            // ConvertToTimestamp.
            return new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime().AddSeconds(timestamp);
        }
    }
}
