using System;
using System.Data;
using System.Globalization;
using DG.DB.Utils;

namespace DG.DB {
    /// <summary>
    /// The rows that a query returned, read in full when it ran, one result set after the other.
    /// The FieldValue* readers need the column, and a value except for text (NULL gives ""),
    /// dates (NULL gives DateNull, which the callers test with IsDateNull), IDs (NULL gives
    /// IDNull) and numbers and flags (NULL gives 0 or false). The NZ readers give 0, "", false,
    /// DateNull or IDNull for a NULL or for a column that is not in the result.
    /// </summary>
    public class Results : IDisposable {
        /// <summary>The result sets, one table each.</summary>
        public DataSet _InternalRs;
        private int _iTable;
        private int _iRow;

        /// <summary>Empty results: no result set and no row.</summary>
        public Results() : this(new DataSet()) { }

        internal Results(DataSet ds) {
            _InternalRs = ds;
        }

        private DataTable Table => _iTable < _InternalRs.Tables.Count ? _InternalRs.Tables[_iTable] : new DataTable();

        public bool HasMoreRecords() => _iRow < Table.Rows.Count;
        public bool MoveNext() {
            _iRow++;
            return HasMoreRecords();
        }
        public bool MoveFirst() {
            _iRow = 0;
            return HasMoreRecords();
        }
        /// <summary>Moves to the first row of the next result set; true when that set has a row.</summary>
        public bool NextResults() {
            _iTable++;
            return MoveFirst();
        }
        public int RecordCount() => Table.Rows.Count;
        public int ColumnCount() => Table.Columns.Count;
        public string FieldName(int i) => Table.Columns[i].ColumnName;

        internal void Close() => _InternalRs.Dispose();
        public void Dispose() => Close();

        /// <summary>The value of the current row; a column that is not in the result throws.</summary>
        public object FieldValue(string name) {
            if (!Table.Columns.Contains(name)) throw new IndexOutOfRangeException("Column '" + name + "' is not in the result.");
            return Table.Rows[_iRow][name];
        }
        public object FieldValue(int i) => Table.Rows[_iRow][i];

        /// <summary>The value, or null for a NULL or a column that is not in the result.</summary>
        internal object NZ(string name) {
            object v = Table.Columns.Contains(name) && HasMoreRecords() ? Table.Rows[_iRow][name] : null;
            return v is DBNull ? null : v;
        }

        /// <summary>The value of a column that must be in the result, with NULL as null: the code writes NULL through the
        /// addZN forms and reads the same columns back through the plain numeric readers, which take it as 0 or false.</summary>
        private object Strict(string name) => FieldValue(name) is DBNull ? null : FieldValue(name);

        public bool FieldValueIsNull(string name) => FieldValue(name) is DBNull;

        public string FieldValueString(string name) => Convert.ToString(FieldValue(name), CultureInfo.InvariantCulture);
        public string FieldValueString(int i) => Convert.ToString(FieldValue(i), CultureInfo.InvariantCulture);
        public int FieldValueInt(string name) => Convert.ToInt32(Strict(name), CultureInfo.InvariantCulture);
        public int FieldValueInt(int i) => Convert.ToInt32(FieldValue(i), CultureInfo.InvariantCulture);
        public int FieldValueForceInt(string name) => Strict(name) == null ? 0 : ToForceInt(FieldValue(name));
        public int FieldValueForceInt(int i) => ToForceInt(FieldValue(i));
        public int FieldValueID(string name) => ToID(FieldValue(name));
        public bool FieldValueBool(string name) => Convert.ToBoolean(Strict(name), CultureInfo.InvariantCulture);
        public double FieldValueDouble(string name) => Convert.ToDouble(Strict(name), CultureInfo.InvariantCulture);
        public float FieldValueSingle(string name) => Convert.ToSingle(FieldValue(name), CultureInfo.InvariantCulture);
        public currency FieldValueCurrency(string name) => ToCurrency(Strict(name) ?? 0m);
        public DateTime FieldValueDateTime(string name) => ToDateTime(FieldValue(name));
        public DateTime FieldValueDateTime(int i) => ToDateTime(FieldValue(i));

        public string NZFieldValueString(string name) => Convert.ToString(NZ(name), CultureInfo.InvariantCulture);
        public string NZFieldValueString(int i) => Convert.ToString(FieldValue(i), CultureInfo.InvariantCulture);
        public int NZFieldValueInt(string name) => Convert.ToInt32(NZ(name), CultureInfo.InvariantCulture);
        public long NZFieldValueLong(string name) => Convert.ToInt64(NZ(name), CultureInfo.InvariantCulture);
        public int NZFieldValueForceInt(string name) => NZ(name) == null ? 0 : ToForceInt(NZ(name));
        public int NZFieldValueID(string name) => ToID(NZ(name));
        public bool NZFieldValueBool(string name) => Convert.ToBoolean(NZ(name), CultureInfo.InvariantCulture);
        public double NZFieldValueDouble(string name) => Convert.ToDouble(NZ(name), CultureInfo.InvariantCulture);
        public currency NZFieldValueCurrency(string name) => ToCurrency(NZ(name) ?? 0m);
        public DateTime NZFieldValueDateTime(string name) => NZ(name) == null ? Basic.DateNull : ToDateTime(NZ(name));
        /// <summary>A binary column as a T-SQL binary literal (0x0A1B); NULL gives an empty string.</summary>
        public string NZFieldValueBinaryToHexString(string name) => DBParam.Hex(NZ(name) as byte[]);

        internal static int ToID(object v) => v == null || v is DBNull ? Basic.IDNull : Convert.ToInt32(v, CultureInfo.InvariantCulture);
        internal static int ToForceInt(object v) => Convert.ToInt32(Math.Truncate(Convert.ToDecimal(v, CultureInfo.InvariantCulture)));
        internal static currency ToCurrency(object v) => new currency(Convert.ToDecimal(v, CultureInfo.InvariantCulture));
        internal static DateTime ToDateTime(object v) =>
            v is DBNull ? Basic.DateNull : v is string s ? DateTime.Parse(s, CultureInfo.InvariantCulture) : Convert.ToDateTime(v, CultureInfo.InvariantCulture);
    }
}
