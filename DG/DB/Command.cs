/*
 * Builds a stored procedure call as an ordered list of DBParam entries.
 * ConnectionClass.ExecuteCommand turns that list into provider parameters and, after the call,
 * overwrites each non-input entry with its output value at the same position. The Add methods
 * normalise names and values before storing them, and the ZN variants pass an emptiness test and
 * the value to SQLValues.ZN. The readers find an entry by name without regard to case. Those that
 * go through Strict fail on NULL, while the NZ readers give a default instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using DG.DB.Utils;

namespace DG.DB {
    /// <summary>
    /// A stored procedure call: SetProcedure names it, the Add* methods add its parameters, and
    /// after Connection.ExecuteCommand the Parameter* readers give the output values back.
    /// </summary>
    public class Command {
        /// <summary>The direction of a parameter; the callers name Output in several ways.</summary>
        public enum ParameterDirection {
            /// <summary>
            /// These numbers equal System.Data.ParameterDirection (Input 1, Output 2, InputOutput
            /// 3, ReturnValue 6), which Add relies on when it casts, so every alias must keep its
            /// group's number.
            /// </summary>
            Input = 1,
            Output = 2, OUTPUT = 2, Out = 2, ParmOut = 2, pdOutput = 2, paramOutput = 2, pmOutput = 2, dmPOutput = 2,
            dgPDOutput = 2, adParamOutput = 2, kOutputParameter = 2, CO_OUTPUT_PARAMETER = 2, OutputResult = 2, ReturnOutput = 2,
            InputOutput = 3, pmInputOutput = 3, paramInputOutput = 3, UpdateNew = 3,
            ReturnValue = 6, pdReturnValue = 6
        }

        public enum StoredProcedureEnum { spExecute = 0 }

        internal string ProcedureName { get; private set; }
        /// <summary>
        /// Kept in Add order, because ConnectionClass copies output values back by index and
        /// ParameterInt(int) reads by that index.
        /// </summary>
        internal readonly List<DBParam> Parameters = new List<DBParam>();

        /// <summary>Names the procedure and drops the parameters of an earlier call. The count is only a hint.</summary>
        public void SetProcedure(string name, int iParameterCount = 0) {
            ProcedureName = name;
            // Without this, a reused Command would send the previous call's parameters as well.
            Parameters.Clear();
        }

        private void Add(string name, object value, DbType type, ParameterDirection dir, int size = 0, byte precision = 0, byte scale = 0) =>
            Parameters.Add(new DBParam {
                Name = name.StartsWith("@") ? name : "@" + name, Value = value ?? DBNull.Value, Type = type, Size = size,
                Precision = precision, Scale = scale, Direction = (System.Data.ParameterDirection)dir
            });

        /// <summary>
        /// A null string is sent as "" rather than NULL; AddZNString is the form that passes empty
        /// text to ZN.
        /// </summary>
        public void AddString(string name, string value, int size = 0, ParameterDirection dir = ParameterDirection.Input) =>
            Add(name, value ?? string.Empty, DbType.String, dir, size);
        public void AddZNString(string name, string value, int size = 0) =>
            Add(name, SQLValues.ZN(string.IsNullOrEmpty(value), value), DbType.String, ParameterDirection.Input, size);
        public void AddAnsiString(string name, string value, int size = 0) =>
            Add(name, value ?? string.Empty, DbType.AnsiString, ParameterDirection.Input, size);
        public void AddInt(string name, int value, ParameterDirection dir = ParameterDirection.Input) => Add(name, value, DbType.Int32, dir);
        public void AddZNInt(string name, int value) =>
            Add(name, SQLValues.ZN(value == 0 || value == Basic.IDNull, value), DbType.Int32, ParameterDirection.Input);
        /// <summary>
        /// Only IDNull is tested here, so 0 passes as an ordinary ID; AddZNID goes through
        /// AddZNInt, which tests 0 as well.
        /// </summary>
        public void AddID(string name, int value, ParameterDirection dir = ParameterDirection.Input) =>
            Add(name, SQLValues.ZN(value == Basic.IDNull, value), DbType.Int32, dir);
        public void AddZNID(string name, int value) => AddZNInt(name, value);
        public void AddBool(string name, bool value, ParameterDirection dir = ParameterDirection.Input) => Add(name, value, DbType.Boolean, dir);
        public void AddDouble(string name, double value, ParameterDirection dir = ParameterDirection.Input) => Add(name, value, DbType.Double, dir);
        public void AddZNDouble(string name, double value) => Add(name, SQLValues.ZN(value == 0, value), DbType.Double, ParameterDirection.Input);
        public void AddDecimal(string name, decimal value, byte precision, byte scale, ParameterDirection dir = ParameterDirection.Input) =>
            Add(name, value, DbType.Decimal, dir, 0, precision, scale);
        public void AddCurrency(string name, currency value, ParameterDirection dir = ParameterDirection.Input) =>
            Add(name, (decimal)value, DbType.Currency, dir);
        /// <summary>
        /// .Date drops the time, so a value at 14:30 is sent as midnight of its day; AddDateTime
        /// keeps the time.
        /// </summary>
        public void AddDate(string name, DateTime value, ParameterDirection dir = ParameterDirection.Input) =>
            Add(name, value.Date, DbType.DateTime, dir);
        public void AddZNDate(string name, DateTime value) =>
            Add(name, SQLValues.ZN(Basic.IsDateNull(value), value.Date), DbType.DateTime, ParameterDirection.Input);
        public void AddDateTime(string name, DateTime value, ParameterDirection dir = ParameterDirection.Input) =>
            Add(name, value, DbType.DateTime, dir);
        public void AddZNDateTime(string name, DateTime value) =>
            Add(name, SQLValues.ZN(Basic.IsDateNull(value), value), DbType.DateTime, ParameterDirection.Input);
        public void AddBinary(string name, byte[] value) => Add(name, value, DbType.Binary, ParameterDirection.Input);

        /// <summary>The value of a parameter after the call, null for NULL.</summary>
        private object Value(string name) {
            // Accepts the name with or without "@", matching Add, and compares without regard to
            // case.
            string key = name.StartsWith("@") ? name : "@" + name;
            DBParam p = Parameters.Find(x => string.Equals(x.Name, key, StringComparison.OrdinalIgnoreCase));
            if (p == null) throw new IndexOutOfRangeException("Parameter '" + name + "' is not in the command.");
            // DBNull comes back as null, so callers and the NZ readers can test with == null.
            return p.Value is DBNull ? null : p.Value;
        }
        /// <summary>
        /// Used by the readers that need a value, so NULL throws instead of quietly becoming 0 or
        /// false.
        /// </summary>
        private object Strict(string name) => Value(name) ?? throw new InvalidCastException("Parameter '" + name + "' is NULL.");

        public bool ParameterIsNull(string name) => Value(name) == null;
        /// <summary>
        /// Reads by zero-based position in Add order and skips both the name lookup and the NULL
        /// handling.
        /// </summary>
        public int ParameterInt(int index) => Convert.ToInt32(Parameters[index].Value, CultureInfo.InvariantCulture);
        public int ParameterInt(string name) => Convert.ToInt32(Strict(name), CultureInfo.InvariantCulture);
        public int ParameterID(string name) => Results.ToID(Value(name));
        public bool ParameterBool(string name) => Convert.ToBoolean(Strict(name), CultureInfo.InvariantCulture);
        public double ParameterDouble(string name) => Convert.ToDouble(Strict(name), CultureInfo.InvariantCulture);
        /// <summary>
        /// Convert.ToString gives "" for null, so a NULL output reads as "" here, just as in
        /// NZParameterString.
        /// </summary>
        public string ParameterString(string name) => Convert.ToString(Value(name), CultureInfo.InvariantCulture);
        public DateTime ParameterDateTime(string name) => Results.ToDateTime(Strict(name));
        public currency ParameterCurrency(string name) => Results.ToCurrency(Strict(name));
        public int NZParameterInt(string name) => Convert.ToInt32(Value(name), CultureInfo.InvariantCulture);
        public int NZParameterID(string name) => Results.ToID(Value(name));
        public bool NZParameterBool(string name) => Convert.ToBoolean(Value(name), CultureInfo.InvariantCulture);
        public double NZParameterDouble(string name) => Convert.ToDouble(Value(name), CultureInfo.InvariantCulture);
        public string NZParameterString(string name) => Convert.ToString(Value(name), CultureInfo.InvariantCulture);
        /// <summary>
        /// 0m stands in for NULL before the conversion to currency.
        /// </summary>
        public currency NZParameterCurrency(string name) => Results.ToCurrency(Value(name) ?? 0m);
        /// <summary>
        /// A NULL output returns Basic.DateNull without reaching ToDateTime.
        /// </summary>
        public DateTime NZParameterDateTime(string name) => Value(name) == null ? Basic.DateNull : Results.ToDateTime(Value(name));
    }
}
