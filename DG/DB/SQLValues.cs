using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using DG.DB.Utils;

namespace DG.DB {
    /// <summary>One value for a placeholder, a column or a procedure parameter.</summary>
    internal sealed class DBParam {
        public string Name;
        public object Value;
        public DbType Type;
        public int Size;
        public byte Precision, Scale;
        public ParameterDirection Direction = ParameterDirection.Input;
        /// <summary>The value is SQL text that goes into the statement as it is (GETDATE(), 0x1F, ...).</summary>
        public bool Raw;

        /// <summary>The value as T-SQL literal text, e.g. 'O''Neil', 12.5, 1, '2024-01-31 13:45:00', 0x0A1B or NULL.</summary>
        public string Literal() {
            if (Raw) return (string)Value;
            switch (Value) {
                case null: case DBNull _: return "NULL";
                case string s: return Basic.SQLQuotedString(s);
                case bool b: return b ? "1" : "0";
                case DateTime d: return "'" + d.ToString("yyyy-MM-dd HH:mm:ss.FFF", CultureInfo.InvariantCulture) + "'";
                case byte[] a: return Hex(a);
                case IFormattable f: return f.ToString(Value is double || Value is float ? "R" : null, CultureInfo.InvariantCulture);
                default: return Basic.SQLQuotedString(Value.ToString());
            }
        }

        /// <summary>Bytes as a T-SQL binary literal: 0x0A1B; no bytes give an empty string.</summary>
        public static string Hex(byte[] a) => a == null || a.Length == 0 ? string.Empty : "0x" + BitConverter.ToString(a).Replace("-", "");
    }

    /// <summary>
    /// The typed add* methods that SQLString (placeholder values) and SQLStatement (column values)
    /// share. The ZN forms write NULL for a zero, empty or unset value; the ID forms write NULL for
    /// IDNull.
    /// </summary>
    public abstract class SQLValues {
        internal readonly List<DBParam> Values = new List<DBParam>();

        /// <summary>The key a value is stored under: placeholders start with @, columns keep their name.</summary>
        internal abstract string Key(string name);

        internal DBParam Find(string name) {
            string key = Key(name);
            return Values.Find(p => string.Equals(p.Name, key, StringComparison.OrdinalIgnoreCase));
        }

        internal void Set(string name, object value, DbType type, bool raw = false) {
            DBParam p = Find(name);
            if (p == null) Values.Add(p = new DBParam { Name = Key(name) });
            p.Value = value ?? DBNull.Value;
            p.Type = type;
            p.Raw = raw;
        }

        internal static object ZN(bool isNull, object value) => isNull ? DBNull.Value : value;

        public void addString(string name, string value) => Set(name, value ?? string.Empty, DbType.String);
        /// <summary>The text cut to the column's iMaxLength characters.</summary>
        public void addString(string name, string value, int iMaxLength) => addString(name, Basic.EnsureLength(value, iMaxLength));
        public void addZNString(string name, string value) => Set(name, ZN(string.IsNullOrEmpty(value), value), DbType.String);
        public void addInt(string name, int value) => Set(name, value, DbType.Int32);
        public void addZNInt(string name, int value) => Set(name, ZN(value == 0 || value == Basic.IDNull, value), DbType.Int32);
        public void addID(string name, int value) => Set(name, ZN(value == Basic.IDNull, value), DbType.Int32);
        public void addBool(string name, bool value) => Set(name, value, DbType.Boolean);
        public void addDouble(string name, double value) => Set(name, value, DbType.Double);
        public void addZNDouble(string name, double value) => Set(name, ZN(value == 0, value), DbType.Double);
        public void addSingle(string name, float value) => Set(name, value, DbType.Single);
        public void addCurrency(string name, currency value) => Set(name, (decimal)value, DbType.Currency);
        public void addZNCurrency(string name, currency value) => Set(name, ZN(value == 0, (decimal)value), DbType.Currency);
        public void addDate(string name, DateTime value) => Set(name, value.Date, DbType.DateTime);
        public void addZNDate(string name, DateTime value) => Set(name, ZN(Basic.IsDateNull(value), value.Date), DbType.DateTime);
        public void addDateTime(string name, DateTime value) => Set(name, value, DbType.DateTime);
        public void addZNDateTime(string name, DateTime value) => Set(name, ZN(Basic.IsDateNull(value), value), DbType.DateTime);
        public void addBinary(string name, byte[] value) => Set(name, value, DbType.Binary);
        public void addNull(string name) => Set(name, DBNull.Value, DbType.String);
        /// <summary>Puts SQL text in as it is, e.g. addPreparedString("LastUpdate", "GETDATE()").</summary>
        public void addPreparedString(string name, string sql) => Set(name, sql ?? "NULL", DbType.String, true);
    }
}
