/*
 * DateTime helpers for display and comparison: a fixed day.month.year text format, and a copy cut
 * down to whole seconds.
 */
using System;

namespace Lib.Extensions
{
    public static class DatumExtension
    {
        public static string ToShortDatum(this DateTime datum)
        {
            return datum.ToString("dd.MM.yyyy");
        }

        public static DateTime TruncateToSecond(this DateTime datum)
        {
            // Drops milliseconds and sub-millisecond ticks. This constructor sets no Kind, so the
            // result is Unspecified.
            return new DateTime(datum.Year,
                                datum.Month,
                                datum.Day,
                                datum.Hour,
                                datum.Minute,
                                datum.Second);
        }
    }
}
