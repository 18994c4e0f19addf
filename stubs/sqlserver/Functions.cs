// Stand-in for SQL Server: the T-SQL built-in functions and the case-insensitive collation, as SQLite functions.
using System;
using System.Globalization;
using System.Linq;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    static class Functions
    {
        static bool registered;

        public static void Register()
        {
            lock (typeof(Functions))
            {
                if (registered) return;
                foreach (var t in typeof(Functions).GetNestedTypes(System.Reflection.BindingFlags.NonPublic))
                    if (t.IsSubclassOf(typeof(SqliteFunction))) SqliteFunction.RegisterFunction(t);
                registered = true;
            }
        }

        static bool Null(object[] a) { foreach (var x in a) if (x == null || x is DBNull) return true; return false; }
        static DateTime D(object o) => V.TryDate(o, out var d) ? d : throw new StandInException("Conversion failed when converting date and/or time from character string.");
        static int I(object o) => (int)Math.Truncate(Convert.ToDouble(V.Number(o) ?? throw new StandInException("Conversion failed for value '" + o + "'."), CultureInfo.InvariantCulture));
        static string S(object o) => V.Text(o);

        /// <summary>
        /// Only these datepart names are known here; SQL Server also accepts microsecond,
        /// nanosecond, iso_week and tzoffset with their abbreviations, which throw in this stub.
        /// </summary>
        static string Part(object p)
        {
            switch (S(p).ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return "year";
                case "quarter": case "qq": case "q": return "quarter";
                case "month": case "mm": case "m": return "month";
                case "dayofyear": case "dy": case "y": return "dayofyear";
                case "day": case "dd": case "d": return "day";
                case "week": case "wk": case "ww": return "week";
                case "weekday": case "dw": case "w": return "weekday";
                case "hour": case "hh": return "hour";
                case "minute": case "mi": case "n": return "minute";
                case "second": case "ss": case "s": return "second";
                case "millisecond": case "ms": return "millisecond";
                default: throw new StandInException("'" + S(p) + "' is not a recognized datepart option.");
            }
        }

        /// <summary>T-SQL case-insensitive comparison that ignores trailing spaces.</summary>
        [SqliteFunction(Name = "TSQL", FuncType = FunctionType.Collation)]
        sealed class Collation : SqliteFunction
        {
            public override int Compare(string a, string b) => string.Compare(a.TrimEnd(' '), b.TrimEnd(' '), StringComparison.OrdinalIgnoreCase);
        }

        [SqliteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
        sealed class GetDate : SqliteFunction { public override object Invoke(object[] a) => V.DateText(DateTime.Now); }

        [SqliteFunction(Name = "GETUTCDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
        sealed class GetUtcDate : SqliteFunction { public override object Invoke(object[] a) => V.DateText(DateTime.UtcNow); }

        [SqliteFunction(Name = "NEWID", Arguments = 0, FuncType = FunctionType.Scalar)]
        sealed class NewId : SqliteFunction { public override object Invoke(object[] a) => V.Text(Guid.NewGuid()); }

        [SqliteFunction(Name = "DATEADD", Arguments = 3, FuncType = FunctionType.Scalar)]
        sealed class DateAdd : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (Null(a)) return DBNull.Value;
                DateTime d = D(a[2]);
                int n = I(a[1]);
                switch (Part(a[0]))
                {
                    case "year": d = d.AddYears(n); break;
                    case "quarter": d = d.AddMonths(3 * n); break;
                    case "month": d = d.AddMonths(n); break;
                    case "week": d = d.AddDays(7 * n); break;
                    case "hour": d = d.AddHours(n); break;
                    case "minute": d = d.AddMinutes(n); break;
                    case "second": d = d.AddSeconds(n); break;
                    case "millisecond": d = d.AddMilliseconds(n); break;
                    default: d = d.AddDays(n); break;
                }
                return V.DateText(d);
            }
        }

        [SqliteFunction(Name = "DATEDIFF", Arguments = 3, FuncType = FunctionType.Scalar)]
        sealed class DateDiff : SqliteFunction
        {
            /// <summary>
            /// Returns a long with no range check, while SQL Server's DATEDIFF returns int and
            /// raises an overflow error when the count exceeds it, as with milliseconds across
            /// about 25 days.
            /// </summary>
            public override object Invoke(object[] a)
            {
                if (Null(a)) return DBNull.Value;
                DateTime x = D(a[1]), y = D(a[2]);
                switch (Part(a[0]))
                {
                    case "year": return (long)(y.Year - x.Year);
                    case "quarter": return (long)(y.Year * 4 + (y.Month - 1) / 3 - x.Year * 4 - (x.Month - 1) / 3);
                    case "month": return (long)(y.Year * 12 + y.Month - x.Year * 12 - x.Month);
                    case "week": return (long)((y.Date.AddDays(-(int)y.DayOfWeek) - x.Date.AddDays(-(int)x.DayOfWeek)).Days / 7);
                    case "hour": return Trunc(y, TimeSpan.TicksPerHour) - Trunc(x, TimeSpan.TicksPerHour);
                    case "minute": return Trunc(y, TimeSpan.TicksPerMinute) - Trunc(x, TimeSpan.TicksPerMinute);
                    case "second": return Trunc(y, TimeSpan.TicksPerSecond) - Trunc(x, TimeSpan.TicksPerSecond);
                    case "millisecond": return Trunc(y, TimeSpan.TicksPerMillisecond) - Trunc(x, TimeSpan.TicksPerMillisecond);
                    default: return (long)(y.Date - x.Date).Days;
                }
            }
            static long Trunc(DateTime d, long unit) => d.Ticks / unit;
        }

        internal static long DatePart(string part, DateTime d)
        {
            switch (Part(part))
            {
                case "year": return d.Year;
                case "quarter": return (d.Month - 1) / 3 + 1;
                case "month": return d.Month;
                case "dayofyear": return d.DayOfYear;
                // Week and weekday always treat Sunday as the first day, as under SQL Server's
                // default us_english setting; SQL Server instead follows SET DATEFIRST.
                case "week": return (d.DayOfYear + (int)new DateTime(d.Year, 1, 1).DayOfWeek - 1) / 7 + 1;
                case "weekday": return (int)d.DayOfWeek + 1;
                case "hour": return d.Hour;
                case "minute": return d.Minute;
                case "second": return d.Second;
                case "millisecond": return d.Millisecond;
                default: return d.Day;
            }
        }

        [SqliteFunction(Name = "DATEPART", Arguments = 2, FuncType = FunctionType.Scalar)]
        sealed class DatePartF : SqliteFunction { public override object Invoke(object[] a) => Null(a) ? DBNull.Value : DatePart(S(a[0]), D(a[1])); }

        [SqliteFunction(Name = "YEAR", Arguments = 1, FuncType = FunctionType.Scalar)]
        sealed class Year : SqliteFunction { public override object Invoke(object[] a) => Null(a) ? DBNull.Value : (long)D(a[0]).Year; }

        [SqliteFunction(Name = "MONTH", Arguments = 1, FuncType = FunctionType.Scalar)]
        sealed class Month : SqliteFunction { public override object Invoke(object[] a) => Null(a) ? DBNull.Value : (long)D(a[0]).Month; }

        [SqliteFunction(Name = "DAY", Arguments = 1, FuncType = FunctionType.Scalar)]
        sealed class Day : SqliteFunction { public override object Invoke(object[] a) => Null(a) ? DBNull.Value : (long)D(a[0]).Day; }

        [SqliteFunction(Name = "LEN", Arguments = 1, FuncType = FunctionType.Scalar)]
        sealed class Len : SqliteFunction { public override object Invoke(object[] a) => Null(a) ? DBNull.Value : (long)S(a[0]).TrimEnd(' ').Length; }

        /// <summary>STR(number [, length [, decimals]]): right-aligned text, stars when it does not fit.</summary>
        [SqliteFunction(Name = "STR", Arguments = -1, FuncType = FunctionType.Scalar)]
        sealed class Str : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (a.Length == 0 || Null(a)) return DBNull.Value;
                int len = a.Length > 1 ? I(a[1]) : 10, dec = a.Length > 2 ? Math.Min(16, I(a[2])) : 0;
                var n = Convert.ToDecimal(V.Number(a[0]) ?? throw new StandInException("STR needs a number."), CultureInfo.InvariantCulture);
                var s = Math.Round(n, dec, MidpointRounding.AwayFromZero).ToString("F" + dec, CultureInfo.InvariantCulture);
                return s.Length > len ? new string('*', len) : s.PadLeft(len);
            }
        }

        [SqliteFunction(Name = "TSQL_LEFT", Arguments = 2, FuncType = FunctionType.Scalar)]
        sealed class Left : SqliteFunction
        {
            /// <summary>
            /// A negative length yields an empty string here, whereas SQL Server raises an invalid
            /// length parameter error; TSQL_RIGHT below clamps the same way.
            /// </summary>
            public override object Invoke(object[] a) { if (Null(a)) return DBNull.Value; var s = S(a[0]); return s.Substring(0, Math.Max(0, Math.Min(s.Length, I(a[1])))); }
        }

        [SqliteFunction(Name = "TSQL_RIGHT", Arguments = 2, FuncType = FunctionType.Scalar)]
        sealed class Right : SqliteFunction
        {
            public override object Invoke(object[] a) { if (Null(a)) return DBNull.Value; var s = S(a[0]); int n = Math.Max(0, Math.Min(s.Length, I(a[1]))); return s.Substring(s.Length - n); }
        }

        [SqliteFunction(Name = "CHARINDEX", Arguments = -1, FuncType = FunctionType.Scalar)]
        sealed class CharIndex : SqliteFunction
        {
            /// <summary>
            /// Always matches case-insensitively by ordinal, whereas SQL Server follows the input's
            /// collation; an empty search string returns the start position here (1 by default) but
            /// 0 in SQL Server.
            /// </summary>
            public override object Invoke(object[] a)
            {
                if (a.Length < 2 || Null(new[] { a[0], a[1] })) return DBNull.Value;
                string find = S(a[0]), s = S(a[1]);
                int start = a.Length > 2 && !(a[2] is DBNull) ? Math.Max(1, I(a[2])) : 1;
                if (start > s.Length) return 0L;
                return (long)(s.IndexOf(find, start - 1, StringComparison.OrdinalIgnoreCase) + 1);
            }
        }

        [SqliteFunction(Name = "FLOOR", Arguments = 1, FuncType = FunctionType.Scalar)]
        sealed class Floor : SqliteFunction { public override object Invoke(object[] a) => Round(a[0], Math.Floor); }

        [SqliteFunction(Name = "CEILING", Arguments = 1, FuncType = FunctionType.Scalar)]
        sealed class Ceiling : SqliteFunction { public override object Invoke(object[] a) => Round(a[0], Math.Ceiling); }

        static object Round(object x, Func<double, double> f)
        {
            var n = V.Number(x);
            if (n == null) return DBNull.Value;
            return n is long ? n : f((double)n);
        }

        [SqliteFunction(Name = "ROUND", Arguments = -1, FuncType = FunctionType.Scalar)]
        sealed class RoundF : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (Null(a)) return DBNull.Value;
                var n = V.Number(a[0]);
                if (n == null) throw new StandInException("ROUND needs a number.");
                int digits = a.Length > 1 ? I(a[1]) : 0;
                bool truncate = a.Length > 2 && I(a[2]) != 0;
                decimal m = Convert.ToDecimal(n, CultureInfo.InvariantCulture), scale = 1;
                for (int i = 0; i < Math.Abs(digits); i++) scale *= 10;
                decimal r = digits >= 0
                    ? (truncate ? Math.Truncate(m * scale) / scale : Math.Round(m, Math.Min(digits, 28), MidpointRounding.AwayFromZero))
                    : (truncate ? Math.Truncate(m / scale) : Math.Round(m / scale, MidpointRounding.AwayFromZero)) * scale;
                return n is long ? (object)(long)r : (double)r;
            }
        }

        /// <summary>A scalar user function: TSQL_UDF('name', args...).</summary>
        [SqliteFunction(Name = "TSQL_UDF", Arguments = -1, FuncType = FunctionType.Scalar)]
        sealed class Udf : SqliteFunction
        {
            public override object Invoke(object[] a) => V.ToDb(Engine.Current.CallFunction(S(a[0]), a.Skip(1).ToArray()));
        }

        /// <summary>T-SQL '+': numbers add, strings join, a date plus a number adds days.</summary>
        [SqliteFunction(Name = "TSQL_ADD", Arguments = 2, FuncType = FunctionType.Scalar)]
        sealed class Add : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (Null(a)) return DBNull.Value;
                object x = a[0], y = a[1];
                if (x is string && y is string) return (string)x + (string)y;
                var nx = V.Number(x);
                var ny = V.Number(y);
                if (nx != null && ny != null)
                {
                    if (nx is long lx && ny is long ly) return lx + ly;
                    return Convert.ToDouble(nx, CultureInfo.InvariantCulture) + Convert.ToDouble(ny, CultureInfo.InvariantCulture);
                }
                if (x is string sx && ny != null && V.TryDate(sx, out var dx)) return V.DateText(dx.AddDays(Convert.ToDouble(ny)));
                if (y is string sy && nx != null && V.TryDate(sy, out var dy)) return V.DateText(dy.AddDays(Convert.ToDouble(nx)));
                // A non-numeric, non-date string joins the other operand as text, so 'abc' + 1
                // gives 'abc1' here, where SQL Server raises a conversion error.
                return S(x) + S(y);
            }
        }

        /// <summary>CONVERT(type, value[, style]) and CAST(value AS type).</summary>
        [SqliteFunction(Name = "TSQL_CONVERT", Arguments = -1, FuncType = FunctionType.Scalar)]
        sealed class ConvertF : SqliteFunction
        {
            public override object Invoke(object[] a)
            {
                if (a[1] == null || a[1] is DBNull) return DBNull.Value;
                string type = S(a[0]);
                int style = a.Length > 2 && !(a[2] is DBNull) ? I(a[2]) : 0;
                string family = V.Family(type);
                object v = a[1];
                if (family == "string")
                {
                    string s;
                    if (v is string str && V.NormalizeDateLiteral(str) == str) s = DateStyle(V.Coerce("date", str), style);
                    else if (v is double dbl) s = ((decimal)dbl).ToString(CultureInfo.InvariantCulture);
                    else s = S(v);
                    int p = type.IndexOf('('), len;
                    if (p > 0 && int.TryParse(type.Substring(p + 1).TrimEnd(')', ' '), out len) && s.Length > len) s = s.Substring(0, len);
                    else if (p < 0 && s.Length > 30 && !type.StartsWith("text", StringComparison.OrdinalIgnoreCase) && !type.StartsWith("ntext", StringComparison.OrdinalIgnoreCase)) s = s.Substring(0, 30);
                    return s;
                }
                if (family == "date")
                {
                    var d = (DateTime)V.Coerce("date", v);
                    return V.DateText(type.Trim().Equals("date", StringComparison.OrdinalIgnoreCase) ? d.Date : d);
                }
                if (family == "decimal" || family == "float" || family == "real")
                {
                    // Blank text gives 0 for decimal as well as float and real, whereas SQL Server
                    // converts '' to 0 for float and real but raises an error for decimal and
                    // numeric.
                    if (v is string s0 && s0.Trim().Length == 0) return 0.0;
                    double f = Convert.ToDouble(V.Coerce("float", v), CultureInfo.InvariantCulture);
                    int c = type.IndexOf(',');
                    if (c > 0 && int.TryParse(type.Substring(c + 1).TrimEnd(')', ' '), out var scale)) f = (double)Math.Round((decimal)f, scale, MidpointRounding.AwayFromZero);
                    else if (type.StartsWith("money", StringComparison.OrdinalIgnoreCase)) f = (double)Math.Round((decimal)f, 4, MidpointRounding.AwayFromZero);
                    else if (family == "decimal" && c < 0) f = Math.Round(f, MidpointRounding.AwayFromZero);
                    return f;
                }
                if (family == "bit") return (bool)V.Coerce("bit", v) ? 1L : 0L;
                if (family == "binary") return V.Coerce("binary", v);
                return V.ToDb(V.Coerce(family, v));
            }

            static string DateStyle(object o, int style)
            {
                var d = (DateTime)o;
                var inv = CultureInfo.InvariantCulture;
                // Styles not listed, such as 6, 7, 9 or 13, which SQL Server supports with their
                // own formats, fall to the default format here.
                switch (style % 100)
                {
                    case 1: return d.ToString(style >= 100 ? "MM/dd/yyyy" : "MM/dd/yy", inv);
                    case 2: return d.ToString(style >= 100 ? "yyyy.MM.dd" : "yy.MM.dd", inv);
                    case 3: return d.ToString(style >= 100 ? "dd/MM/yyyy" : "dd/MM/yy", inv);
                    case 4: return d.ToString(style >= 100 ? "dd.MM.yyyy" : "dd.MM.yy", inv);
                    case 5: return d.ToString(style >= 100 ? "dd-MM-yyyy" : "dd-MM-yy", inv);
                    case 8: return d.ToString("HH:mm:ss", inv);
                    case 10: return d.ToString(style >= 100 ? "MM-dd-yyyy" : "MM-dd-yy", inv);
                    case 12: return d.ToString(style >= 100 ? "yyyyMMdd" : "yyMMdd", inv);
                    case 20: return d.ToString("yyyy-MM-dd HH:mm:ss", inv);
                    case 21: return d.ToString(V.DateFormat, inv);
                    case 26: return d.ToString("yyyy-MM-ddTHH:mm:ss.fff", inv);
                    // The default prints day and hour unpadded, as Jan 1 2000 1:05PM, while SQL
                    // Server style 0 and 100 pad both to two characters with spaces.
                    default: return d.ToString("MMM d yyyy h:mmtt", inv);
                }
            }
        }
    }
}
