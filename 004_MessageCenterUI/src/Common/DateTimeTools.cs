using System;

namespace MessageCenterUI.Common
{
    public class DateTimeTools
    {
        public const long TOTAL_SECOND_PER_DAY = 86400;

        /// <summary>
        /// Milliseconds since 1970-01-01 UTC; an Unspecified time is taken as local.
        /// </summary>
        public static long GetTimestampWithMil(DateTime time)
        {
            return new DateTimeOffset(time).ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// Today's local midnight in seconds since 1970-01-01 UTC.
        /// </summary>
        public static long GetNowZeroTimestampWithSec()
        {
            return new DateTimeOffset(DateTime.Today).ToUnixTimeSeconds();
        }
    }
}
