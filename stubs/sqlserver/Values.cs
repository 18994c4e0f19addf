// Stand-in for SQL Server: value conversions between T-SQL types, .NET values and SQLite storage.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>
    /// Converts values for a SQLite-backed imitation of SQL Server: ToDb stores dates as
    /// fixed-width text, booleans and small integers as 64-bit integers and Guids as upper-case
    /// text, and FromDb and Coerce map stored values back by T-SQL type family.
    /// </summary>
    static class V
    {
        /// <summary>
        /// Milliseconds are kept exactly here, while SQL Server's datetime rounds them to steps of
        /// .000, .003 or .007 seconds.
        /// </summary>
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static readonly Regex Canonical = new Regex(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d\d\d$");
        static readonly Regex DateLike = new Regex(@"^(\d{4}-\d\d-\d\d([ T]\d\d?:\d\d(:\d\d(\.\d{1,7})?)?)?|\d{1,2}/\d{1,2}/\d{4}( \d{1,2}:\d\d(:\d\d(\.\d{1,3})?)?( ?[AaPp][Mm])?)?)$");
        static readonly Regex TimeOnly = new Regex(@"^\d{1,2}:\d\d(:\d\d(\.\d{1,3})?)?( ?[AaPp][Mm])?$");
        static readonly string[] Formats =
        {
            DateFormat, "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFF",
            "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyyMMdd", "yyyyMMdd HH:mm:ss", "M/d/yyyy", "M/d/yyyy h:mm tt", "M/d/yyyy h:mm:ss tt",
            "M/d/yyyy H:mm", "M/d/yyyy H:mm:ss", "M/d/yyyy H:mm:ss.fff", "M/d/yyyy h:mmtt", "M/d/yyyy h:mm:sstt", "MMM d yyyy h:mmtt", "MMM d yyyy"
        };

        public static string DateText(DateTime d) => d.ToString(DateFormat, Inv);

        /// <summary>Rewrites a string literal that holds a date into the stored date form, so text comparison orders dates.</summary>
        public static string NormalizeDateLiteral(string s) => (DateLike.IsMatch(s) || TimeOnly.IsMatch(s)) && TryDate(s, out var d) ? DateText(d) : null;

        public static bool TryDate(object o, out DateTime d)
        {
            d = default(DateTime);
            if (o is DateTime dt) { d = dt; return true; }
            if (o is long || o is int || o is double || o is decimal) { d = new DateTime(1900, 1, 1).AddDays(Convert.ToDouble(o, Inv)); return true; }
            var s = o as string;
            if (s == null) return false;
            s = Regex.Replace(s.Trim(), @"\s+", " ");
            if (TimeOnly.IsMatch(s)) s = "1900-01-01 " + s; // a time alone falls on SQL Server's day 0
            return DateTime.TryParseExact(s, Formats, Inv, DateTimeStyles.AllowWhiteSpaces, out d) || DateTime.TryParse(s, Inv, DateTimeStyles.None, out d);
        }

        /// <summary>The .NET value as SQLite stores it.</summary>
        public static object ToDb(object v)
        {
            switch (v)
            {
                case null: return DBNull.Value;
                case DBNull _: return v;
                case DateTime d: return DateText(d);
                case bool b: return b ? 1L : 0L;
                case Guid g: return g.ToString("D").ToUpperInvariant();
                case decimal m: return (double)m;
                case float f: return (double)f;
                case int _: case short _: case byte _: case sbyte _: case ushort _: case uint _: return Convert.ToInt64(v);
                case char ch: return ch.ToString();
                case Enum e: return Convert.ToInt64(e);
                default: return v;
            }
        }

        /// <summary>The family of a T-SQL type name: int, bigint, smallint, tinyint, bit, decimal, float, date, string, guid, binary.</summary>
        public static string Family(string type)
        {
            if (string.IsNullOrEmpty(type)) return null;
            string t = type.Trim().ToLowerInvariant();
            int p = t.IndexOf('(');
            if (p >= 0) t = t.Substring(0, p).Trim();
            switch (t)
            {
                case "int": case "integer": return "int";
                case "bigint": return "bigint";
                case "smallint": return "smallint";
                case "tinyint": return "tinyint";
                case "bit": case "boolean": return "bit";
                case "money": case "smallmoney": case "decimal": case "numeric": return "decimal";
                case "float": case "double": return "float";
                case "real": return "real";
                // Here time becomes a DateTime and datetimeoffset falls to string, whereas
                // SqlClient returns TimeSpan and DateTimeOffset for those types.
                case "datetime": case "smalldatetime": case "date": case "datetime2": case "time": return "date";
                case "uniqueidentifier": case "guid": return "guid";
                case "image": case "varbinary": case "binary": case "blob": case "timestamp": case "rowversion": return "binary";
                default: return "string";
            }
        }

        public static Type ClrType(string family)
        {
            switch (family)
            {
                case "int": return typeof(int);
                case "bigint": return typeof(long);
                case "smallint": return typeof(short);
                case "tinyint": return typeof(byte);
                case "bit": return typeof(bool);
                case "decimal": return typeof(decimal);
                case "float": return typeof(double);
                case "real": return typeof(float);
                case "date": return typeof(DateTime);
                case "guid": return typeof(Guid);
                case "binary": return typeof(byte[]);
                default: return typeof(string);
            }
        }

        /// <summary>Converts a value to the .NET type of a T-SQL type family; null or DBNull give DBNull.</summary>
        public static object Coerce(string family, object v)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            try
            {
                switch (family)
                {
                    // In this case and the next three, a numeric string with a fraction such as
                    // '1.5' is truncated to 1, where SQL Server fails to convert such a varchar to
                    // an integer type.
                    case "int": return v is string si ? (int)decimal.Parse(si.Trim(), NumberStyles.Float, Inv) : v is bool bi ? (bi ? 1 : 0) : Convert.ToInt32(Math.Truncate(Convert.ToDecimal(v, Inv)));
                    case "bigint": return v is bool bl ? (bl ? 1L : 0L) : Convert.ToInt64(Math.Truncate(Convert.ToDecimal(v, Inv)));
                    case "smallint": return Convert.ToInt16(Math.Truncate(Convert.ToDecimal(v is bool b1 ? (b1 ? 1 : 0) : v, Inv)));
                    case "tinyint": return Convert.ToByte(Math.Truncate(Convert.ToDecimal(v is bool b2 ? (b2 ? 1 : 0) : v, Inv)));
                    case "bit":
                        if (v is string sb) return sb.Equals("true", StringComparison.OrdinalIgnoreCase) || (decimal.TryParse(sb, NumberStyles.Float, Inv, out var nb) && nb != 0);
                        return Convert.ToDecimal(v, Inv) != 0;
                    case "decimal": return v is bool bd ? (bd ? 1m : 0m) : v is string sd ? decimal.Parse(sd.Trim(), NumberStyles.Float, Inv) : Convert.ToDecimal(v, Inv);
                    case "float": return v is string sf ? double.Parse(sf.Trim(), NumberStyles.Float, Inv) : Convert.ToDouble(v, Inv);
                    case "real": return v is string sr ? float.Parse(sr.Trim(), NumberStyles.Float, Inv) : Convert.ToSingle(v, Inv);
                    case "date":
                        if (TryDate(v, out var d)) return d;
                        throw new StandInException("Conversion failed when converting date and/or time from character string.");
                    case "guid": return v is Guid ? v : v is byte[] gb ? new Guid(gb) : new Guid(v.ToString());
                    case "binary": return v is byte[] ? v : System.Text.Encoding.UTF8.GetBytes(Text(v));
                    case "string": return Text(v);
                    default: return v;
                }
            }
            catch (StandInException) { throw; }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                throw new StandInException("Conversion failed when converting the value '" + Text(v) + "' to data type " + family + ".");
            }
        }

        public static string Text(object v)
        {
            switch (v)
            {
                case null: return null;
                case DBNull _: return null;
                case DateTime d: return DateText(d);
                case Guid g: return g.ToString("D").ToUpperInvariant();
                case bool b: return b ? "1" : "0";
                case double f: return f.ToString("R", Inv);
                case byte[] bytes: return System.Text.Encoding.UTF8.GetString(bytes);
                default: return Convert.ToString(v, Inv);
            }
        }

        /// <summary>A value read from SQLite under a declared type (or none) as the .NET type that SqlClient would give.</summary>
        public static object FromDb(string declared, object v)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            if (!string.IsNullOrEmpty(declared)) return Coerce(declared == "INTEGER" ? "int" : Family(declared), v);
            switch (v)
            {
                case long l: return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
                case double f: return Math.Abs(f) < 7.9e27 ? Convert.ToDecimal(f) : f;
                case string s: return Canonical.IsMatch(s) && TryDate(s, out var d) ? d : s;
                default: return v;
            }
        }

        /// <summary>A number as SQLite arithmetic takes it, or null when the value is no number.</summary>
        public static object Number(object v)
        {
            if (v is long || v is double) return v;
            if (v is string s && decimal.TryParse(s.Trim(), NumberStyles.Float, Inv, out var d))
                return d == Math.Truncate(d) && Math.Abs(d) < long.MaxValue ? (object)(long)d : (double)d;
            return null;
        }
    }
}
