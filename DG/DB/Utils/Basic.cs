using System;
using System.Globalization;

namespace DG.DB.Utils {
    /// <summary>
    /// The null markers of the data layer and the helpers that write values into SQL text.
    /// </summary>
    public static class Basic {
        /// <summary>An ID that is not set: 0, below every identity. The callers count on it: new
        /// objects leave their ID fields at 0 and test them against IDNull, NZFieldValueInt results
        /// (0 for NULL) are tested against IDNull, and counters start at IDNull and count up from 1.</summary>
        public const int IDNull = 0;
        /// <summary>A date that is not set (the OLE zero date).</summary>
        public static readonly DateTime DateNull = new DateTime(1899, 12, 30);

        public static bool IsDateNull(DateTime d) => d == DateNull || d == DateTime.MinValue;

        /// <summary>The first date that is set, else DateNull.</summary>
        public static DateTime DateCoalesce(params DateTime[] dates) {
            foreach (DateTime d in dates)
                if (!IsDateNull(d)) return d;
            return DateNull;
        }

        /// <summary>Adds days to a set date; DateNull stays DateNull.</summary>
        public static DateTime DateAddDays(DateTime d, int iDays) => IsDateNull(d) ? d : d.AddDays(iDays);

        /// <summary>Doubles the single quotes, for text that goes inside a quoted SQL literal.</summary>
        public static string PrepareStringSQL(string s) => (s ?? string.Empty).Replace("'", "''");

        /// <summary>
        /// The text as a quoted SQL literal: O'Neil gives 'O''Neil'; null gives NULL. A positive
        /// iMaxLength cuts the text to that length first.
        /// </summary>
        public static string SQLQuotedString(string s, int iMaxLength = 0) =>
            s == null ? "NULL" : "'" + PrepareStringSQL(iMaxLength > 0 ? EnsureLength(s, iMaxLength) : s) + "'";

        /// <summary>The date as a quoted SQL literal; DateNull gives NULL.</summary>
        public static string SQLQuotedDateString(DateTime d) =>
            IsDateNull(d) ? "NULL" : "'" + d.ToString("yyyy-MM-dd HH:mm:ss.FFF", CultureInfo.InvariantCulture) + "'";

        /// <summary>The ID as SQL text; IDNull gives NULL.</summary>
        public static string IDToString(int id) => id == IDNull ? "NULL" : id.ToString(CultureInfo.InvariantCulture);

        /// <summary>Any number, or text holding one, as a double; null and DBNull give 0.</summary>
        public static double ToDouble(object v) => v == null || v is DBNull ? 0 : Convert.ToDouble(v, CultureInfo.InvariantCulture);

        /// <summary>The text cut to at most iLength characters; null gives an empty string.</summary>
        public static string EnsureLength(string s, int iLength) =>
            s == null ? string.Empty : s.Length > iLength ? s.Substring(0, iLength) : s;
    }
}
