// Stand-in for SQL Server: DbDataReader over the result sets that a stand-in command produced.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace SqlServerStandIn
{
    public sealed class StandInDataReader : DbDataReader
    {
        readonly List<ResultSet> sets;
        readonly int affected;
        readonly StandInConnection closeWith;
        int set, row = -1;
        bool closed;

        internal StandInDataReader(List<ResultSet> sets, int affected, StandInConnection closeWith)
        {
            this.sets = sets;
            this.affected = affected;
            this.closeWith = closeWith;
        }

        ResultSet Current => set < sets.Count ? sets[set] : null;
        object[] Row => Current != null && row >= 0 && row < Current.Rows.Count ? Current.Rows[row] : throw new InvalidOperationException("Invalid attempt to read when no data is present.");

        public override int Depth => 0;
        public override int FieldCount => Current?.Names.Length ?? 0;
        public override bool HasRows => Current != null && Current.Rows.Count > 0;
        public override bool IsClosed => closed;
        public override int RecordsAffected => affected;
        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));

        /// <summary>
        /// Nothing in this reader checks closed, so Read, NextResult and the getters keep working
        /// after Close, unlike SqlDataReader, which throws InvalidOperationException on a closed
        /// reader.
        /// </summary>
        public override bool Read() => Current != null && ++row < Current.Rows.Count;

        public override bool NextResult()
        {
            if (set < sets.Count) set++;
            row = -1;
            return Current != null;
        }

        public override void Close()
        {
            closed = true;
            closeWith?.Close();
        }

        public override string GetName(int ordinal) => Current.Names[ordinal];
        public override string GetDataTypeName(int ordinal) => Current.TypeNames[ordinal];
        public override Type GetFieldType(int ordinal) => Current.Types[ordinal];
        public override object GetValue(int ordinal) => Row[ordinal];
        public override bool IsDBNull(int ordinal) => Row[ordinal] is DBNull;

        public override int GetOrdinal(string name)
        {
            var names = Current?.Names ?? new string[0];
            int i = Array.IndexOf(names, name);
            if (i < 0) i = Array.FindIndex(names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            return i >= 0 ? i : throw new IndexOutOfRangeException(name);
        }

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            Array.Copy(Row, values, n);
            return n;
        }

        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        /// <summary>
        /// The typed getters convert the stored value through Convert or V.Coerce, whereas
        /// SqlDataReader throws InvalidCastException when the column does not already hold that
        /// type.
        /// </summary>
        public override bool GetBoolean(int ordinal) => Convert.ToBoolean(GetValue(ordinal), Inv);
        public override byte GetByte(int ordinal) => Convert.ToByte(GetValue(ordinal), Inv);
        public override char GetChar(int ordinal) => Convert.ToChar(GetValue(ordinal), Inv);
        public override DateTime GetDateTime(int ordinal) => (DateTime)V.Coerce("date", GetValue(ordinal));
        public override decimal GetDecimal(int ordinal) => Convert.ToDecimal(GetValue(ordinal), Inv);
        public override double GetDouble(int ordinal) => Convert.ToDouble(GetValue(ordinal), Inv);
        public override float GetFloat(int ordinal) => Convert.ToSingle(GetValue(ordinal), Inv);
        public override Guid GetGuid(int ordinal) => (Guid)V.Coerce("guid", GetValue(ordinal));
        public override short GetInt16(int ordinal) => Convert.ToInt16(GetValue(ordinal), Inv);
        public override int GetInt32(int ordinal) => Convert.ToInt32(GetValue(ordinal), Inv);
        public override long GetInt64(int ordinal) => Convert.ToInt64(GetValue(ordinal), Inv);
        public override string GetString(int ordinal) => V.Text(GetValue(ordinal));

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            var data = (byte[])V.Coerce("binary", GetValue(ordinal));
            if (buffer == null) return data.Length;
            int n = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
            Array.Copy(data, dataOffset, buffer, bufferOffset, n);
            return n;
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            var data = GetString(ordinal).ToCharArray();
            if (buffer == null) return data.Length;
            int n = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
            Array.Copy(data, dataOffset, buffer, bufferOffset, n);
            return n;
        }

        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        public override DataTable GetSchemaTable()
        {
            if (Current == null) return null;
            var t = new DataTable("SchemaTable");
            t.Columns.Add(SchemaTableColumn.ColumnName, typeof(string));
            t.Columns.Add(SchemaTableColumn.ColumnOrdinal, typeof(int));
            t.Columns.Add(SchemaTableColumn.ColumnSize, typeof(int));
            t.Columns.Add(SchemaTableColumn.NumericPrecision, typeof(short));
            t.Columns.Add(SchemaTableColumn.NumericScale, typeof(short));
            t.Columns.Add(SchemaTableColumn.DataType, typeof(Type));
            t.Columns.Add(SchemaTableColumn.AllowDBNull, typeof(bool));
            t.Columns.Add(SchemaTableColumn.IsKey, typeof(bool));
            t.Columns.Add(SchemaTableColumn.IsUnique, typeof(bool));
            t.Columns.Add(SchemaTableColumn.IsLong, typeof(bool));
            t.Columns.Add(SchemaTableColumn.BaseColumnName, typeof(string));
            t.Columns.Add(SchemaTableOptionalColumn.IsAutoIncrement, typeof(bool));
            t.Columns.Add(SchemaTableOptionalColumn.IsReadOnly, typeof(bool));
            t.Columns.Add("DataTypeName", typeof(string));
            for (int i = 0; i < FieldCount; i++)
                t.Rows.Add(GetName(i), i, -1, DBNull.Value, DBNull.Value, GetFieldType(i), true, false, false, false, GetName(i), false, false, GetDataTypeName(i));
            return t;
        }
    }
}
