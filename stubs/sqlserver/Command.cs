// Stand-in for SQL Server: DbCommand and DbParameter of the SQLite-backed stand-in. Text commands run as T-SQL batches
// with the parameters as variables; CommandType.StoredProcedure runs a stored procedure by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace SqlServerStandIn
{
    /// <summary>
    /// Cancel and Prepare do nothing here, whereas SqlCommand asks the server to cancel or prepare
    /// the command.
    /// </summary>
    public sealed class StandInCommand : DbCommand
    {
        readonly StandInParameterCollection parameters = new StandInParameterCollection();

        public override string CommandText { get; set; } = "";
        /// <summary>
        /// CommandTimeout is kept but never enforced in this stub, whereas SqlCommand stops a
        /// command that runs past it.
        /// </summary>
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbParameterCollection DbParameterCollection => parameters;
        protected override DbTransaction DbTransaction { get; set; }

        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => new StandInParameter();

        public override int ExecuteNonQuery() => Run().Affected;

        public override object ExecuteScalar()
        {
            var rs = Run().Results.FirstOrDefault();
            return rs != null && rs.Rows.Count > 0 ? rs.Rows[0][0] : null;
        }

        /// <summary>
        /// The whole batch runs and all its result sets are read into memory before the reader is
        /// returned, and CommandBehavior flags other than CloseConnection are ignored, whereas
        /// SqlClient streams rows and honours flags such as SchemaOnly.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var e = Run();
            return new StandInDataReader(e.Results, e.Affected, (behavior & CommandBehavior.CloseConnection) != 0 ? (StandInConnection)Connection : null);
        }

        static string Name(DbParameter p) => (p.ParameterName.StartsWith("@") ? p.ParameterName : "@" + p.ParameterName).ToLowerInvariant();

        Engine Run()
        {
            // The Transaction property is never checked, whereas SqlCommand throws when its
            // connection has a pending local transaction that the command is not assigned to.
            var connection = Connection as StandInConnection ?? throw new InvalidOperationException("The command has no open connection of the stand-in.");
            var session = connection.Live;
            var scope = new Scope();
            foreach (StandInParameter p in parameters)
            {
                if (p.Direction == ParameterDirection.ReturnValue) continue;
                string type = p.TypeName;
                object value = p.Direction == ParameterDirection.Output || p.Value == null ? DBNull.Value : p.Value;
                scope.Vars[Name(p)] = new Var(type, type == null ? value : V.Coerce(V.Family(type), value));
            }
            var engine = new Engine(session);
            try
            {
                if (CommandType == CommandType.StoredProcedure)
                {
                    int ret = engine.CallProcedure(CommandText.Trim(), scope, parameters.Cast<StandInParameter>().Where(p => p.Direction != ParameterDirection.ReturnValue)
                        .Select(p => (Name(p), p.Direction != ParameterDirection.Input)));
                    foreach (var p in parameters.Cast<StandInParameter>().Where(p => p.Direction == ParameterDirection.ReturnValue)) p.Value = ret;
                }
                else engine.RunBatch(CommandText, scope);
            }
            catch (Exception e) when (!(e is StandInException))
            {
                throw new StandInException(e.Message, e);
            }
            foreach (var p in parameters.Cast<StandInParameter>().Where(p => p.Direction == ParameterDirection.Output || p.Direction == ParameterDirection.InputOutput))
                p.Value = scope.Vars[Name(p)].Value;
            return engine;
        }
    }

    public sealed class StandInParameter : DbParameter
    {
        DbType? dbType;

        public override DbType DbType { get => dbType ?? Infer(Value); set => dbType = value; }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; } = "";
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = "";
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() => dbType = null;

        static DbType Infer(object v)
        {
            switch (v)
            {
                case int _: return DbType.Int32;
                case long _: return DbType.Int64;
                case short _: return DbType.Int16;
                case byte _: return DbType.Byte;
                case bool _: return DbType.Boolean;
                case decimal _: return DbType.Decimal;
                case double _: return DbType.Double;
                case float _: return DbType.Single;
                case DateTime _: return DbType.DateTime;
                case Guid _: return DbType.Guid;
                case byte[] _: return DbType.Binary;
                case string _: return DbType.String;
                default: return DbType.Object;
            }
        }

        /// <summary>The T-SQL type of the parameter, or null when it is untyped.</summary>
        internal string TypeName
        {
            get
            {
                switch (DbType)
                {
                    case DbType.String: case DbType.AnsiString: case DbType.StringFixedLength: case DbType.AnsiStringFixedLength: case DbType.Xml:
                        return Size > 0 ? "nvarchar(" + Size + ")" : "nvarchar";
                    case DbType.Int32: case DbType.UInt16: return "int";
                    case DbType.Int64: case DbType.UInt32: case DbType.UInt64: return "bigint";
                    case DbType.Int16: case DbType.SByte: return "smallint";
                    case DbType.Byte: return "tinyint";
                    case DbType.Boolean: return "bit";
                    case DbType.Decimal: case DbType.Currency: case DbType.VarNumeric: return "decimal";
                    case DbType.Double: case DbType.Single: return "float";
                    // Date, Time, DateTime2 and DateTimeOffset all map to datetime here, while SQL
                    // Server keeps separate types for them.
                    case DbType.DateTime: case DbType.Date: case DbType.DateTime2: case DbType.Time: case DbType.DateTimeOffset: return "datetime";
                    case DbType.Guid: return "uniqueidentifier";
                    case DbType.Binary: return "varbinary";
                    default: return null;
                }
            }
        }
    }

    public sealed class StandInParameterCollection : DbParameterCollection
    {
        readonly List<DbParameter> list = new List<DbParameter>();

        public override int Count => list.Count;
        public override object SyncRoot => list;
        public override int Add(object value) { list.Add((DbParameter)value); return list.Count - 1; }
        public override void AddRange(Array values) { foreach (var v in values) Add(v); }
        public override void Clear() => list.Clear();
        public override bool Contains(object value) => list.Contains((DbParameter)value);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)list).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => list.GetEnumerator();
        protected override DbParameter GetParameter(int index) => list[index];
        protected override DbParameter GetParameter(string parameterName) => list[IndexOf(parameterName)];
        public override int IndexOf(object value) => list.IndexOf((DbParameter)value);
        public override int IndexOf(string parameterName) => list.FindIndex(p => p.ParameterName.TrimStart('@').Equals(parameterName.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
        public override void Insert(int index, object value) => list.Insert(index, (DbParameter)value);
        public override void Remove(object value) => list.Remove((DbParameter)value);
        public override void RemoveAt(int index) => list.RemoveAt(index);
        public override void RemoveAt(string parameterName) => list.RemoveAt(IndexOf(parameterName));
        protected override void SetParameter(int index, DbParameter value) => list[index] = value;
        protected override void SetParameter(string parameterName, DbParameter value) => list[IndexOf(parameterName)] = value;
    }
}
