using System;

namespace DG.Utils {
    /// <summary>Date arithmetic at a chosen precision.</summary>
    public static class DateUtils {
        public enum DatePart { Month, Day, Minute, eDatePart_Day = Day, dpDay = Day }

        /// <summary>Month boundaries crossed from d1 to d2, as VB's DateDiff("m"): Jan 31 to Feb 1 is 1.</summary>
        public static int MonthDiff(DateTime d1, DateTime d2) => (d2.Year - d1.Year) * 12 + d2.Month - d1.Month;

        /// <summary>The date cut to the part: the first of the month, midnight, or the whole minute.</summary>
        public static DateTime DateTruncate(DateTime d, DatePart part) {
            switch (part) {
                case DatePart.Month: return new DateTime(d.Year, d.Month, 1);
                case DatePart.Day: return d.Date;
                default: return new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, 0);
            }
        }

        /// <summary>Compares two dates cut to the part: below 0, 0 or above 0.</summary>
        public static int DateCompare(DateTime d1, DateTime d2, DatePart part) => DateTruncate(d1, part).CompareTo(DateTruncate(d2, part));

        /// <summary>The time rounded to the nearest whole second (drops what a database adds in milliseconds).</summary>
        public static DateTime RoundSeconds(DateTime d) =>
            new DateTime((d.Ticks + TimeSpan.TicksPerSecond / 2) / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond, d.Kind);

        /// <summary>The last moment of the day that SQL Server's datetime holds (23:59:59.997).</summary>
        public static DateTime DateEndValue(DateTime d) => d.Date.AddDays(1).AddMilliseconds(-3);
    }
}
