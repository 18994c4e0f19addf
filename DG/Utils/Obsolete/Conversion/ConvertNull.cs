using System;

namespace DG.Utils.Obsolete.Conversion {
    /// <summary>VB-style conversions of database nulls (null or DBNull).</summary>
    public static class ConvertNull {
        private static bool IsNull(object v) => v == null || v is DBNull;

        /// <summary>The value, or 0 when it is null.</summary>
        public static object Nz(object v) => IsNull(v) ? 0 : v;

        /// <summary>The value as text, or "" when it is null.</summary>
        public static string Nzs(object v) => IsNull(v) ? string.Empty : v.ToString();

        /// <summary>The value as text, or "" when it is null.</summary>
        public static string Zns(object v) => Nzs(v);

        /// <summary>DBNull for 0, "" or null; else the value (so that SQL writes NULL).</summary>
        public static object Zn(object v) =>
            IsNull(v) || (v is string s && s.Length == 0) || (!(v is string) && v is IConvertible && Convert.ToDouble(v) == 0) ? DBNull.Value : v;

        /// <summary>The number, or -1 when it is null.</summary>
        public static double NullToNegOne(object v) => IsNull(v) ? -1 : Convert.ToDouble(v);
    }
}
