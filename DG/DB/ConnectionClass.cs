using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Reflection;

namespace DG.DB {
    /// <summary>
    /// One database connection and its transaction. The provider is the DbProviderFactory that
    /// the app setting DG.DB.ProviderFactory names (assembly-qualified type with a static Instance
    /// field), SqlClient by default. Every query is read in full into a Results, so a query may
    /// run while another one's results are still being read.
    /// </summary>
    public class ConnectionClass {
        private const string DefaultFactory = "System.Data.SqlClient.SqlClientFactory, System.Data, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";
        private static DbProviderFactory _factory;

        private System.Data.Common.DbConnection _cn;
        private string _sConnectionString;
        private DbTransaction _tx;
        private int _iCommandTimeout = 30;
        private readonly List<EventHandler> _afterCommit = new List<EventHandler>();
        private readonly List<EventHandler> _afterRollback = new List<EventHandler>();

        internal static DbProviderFactory Factory {
            get {
                if (_factory == null) {
                    Type t = Type.GetType(ConfigurationManager.AppSettings["DG.DB.ProviderFactory"] ?? DefaultFactory, true);
                    _factory = (DbProviderFactory)t.GetField("Instance", BindingFlags.Public | BindingFlags.Static).GetValue(null);
                }
                return _factory;
            }
        }

        /// <summary>
        /// Opens (or reopens) the connection. The user "UseWA" signs in with Windows authentication;
        /// an empty server name falls back to the app setting DG.DB.Server.
        /// </summary>
        public void OpenConnection(string sServer, string sDatabase, string sUser, string sPassword, string sAppName) {
            DbConnectionStringBuilder b = Factory.CreateConnectionStringBuilder() ?? new DbConnectionStringBuilder();
            b["Data Source"] = string.IsNullOrEmpty(sServer) ? ConfigurationManager.AppSettings["DG.DB.Server"] : sServer;
            b["Initial Catalog"] = sDatabase;
            if (sUser == "UseWA") b["Integrated Security"] = "SSPI";
            else {
                b["User ID"] = sUser;
                b["Password"] = sPassword;
            }
            if (!string.IsNullOrEmpty(sAppName)) b["Application Name"] = sAppName;
            Open(b.ConnectionString);
        }

        private void Open(string sConnectionString) {
            CloseConnection();
            _cn = Factory.CreateConnection();
            _cn.ConnectionString = _sConnectionString = sConnectionString;
            _cn.Open();
        }

        public void CloseConnection() {
            _tx = null;
            _afterCommit.Clear();
            _afterRollback.Clear();
            _cn?.Dispose();
            _cn = null;
        }

        public bool IsOpen() => _cn != null && _cn.State == ConnectionState.Open;

        private System.Data.Common.DbConnection Cn => IsOpen() ? _cn : throw new InvalidOperationException("The database connection is not open.");
        /// <summary>The open ADO.NET connection, for a plug-in that runs its own commands on it.</summary>
        public System.Data.Common.DbConnection DbConnection => Cn;

        public string Database => Cn.Database;
        public void ChangeDatabase(string sDatabase) => Cn.ChangeDatabase(sDatabase);
        public int SetCommandTimeout(int iSeconds) {
            int iOld = _iCommandTimeout;
            _iCommandTimeout = iSeconds;
            return iOld;
        }

        /// <summary>A new connection to the same server and database, for look-ups beside this one.</summary>
        internal ConnectionClass NewInstance() {
            var c = new ConnectionClass();
            if (IsOpen()) {
                c.Open(_sConnectionString);
                if (c.Database != Database) c.ChangeDatabase(Database);
            }
            return c;
        }

        #region transactions
        /// <summary>
        /// Begins the transaction unless one is open already. bStarted tells whether this call
        /// began it: only that caller's CommitTrans and RollbackTrans act, so nested begins and
        /// commits run inside the outermost transaction.
        /// </summary>
        public void BeginTrans(string sName, ref bool bStarted) {
            bStarted = _tx == null;
            if (bStarted) _tx = Cn.BeginTransaction();
        }

        /// <summary>Commits when bStarted (this caller began the transaction) and clears it.</summary>
        public void CommitTrans(string sName, ref bool bStarted) {
            if (!bStarted) return;
            if (_tx == null) throw new InvalidOperationException("CommitTrans " + sName + ": no transaction is open.");
            _tx.Commit();
            bStarted = false;
            EndTrans(_afterCommit);
        }

        /// <summary>Rolls the open transaction back when bStarted (this caller began it); true when it did.</summary>
        public bool RollbackTrans(string sName, bool bStarted) {
            if (!bStarted || _tx == null) return false;
            try {
                _tx.Rollback();
            } finally {
                EndTrans(_afterRollback);
            }
            return true;
        }

        private void EndTrans(List<EventHandler> run) {
            _tx.Dispose();
            _tx = null;
            EventHandler[] handlers = run.ToArray();
            _afterCommit.Clear();
            _afterRollback.Clear();
            foreach (EventHandler h in handlers) h(this, EventArgs.Empty);
        }

        /// <summary>Runs the handler after the open transaction commits; with none open, at once.</summary>
        public void AfterCommit_HandlerAdd(EventHandler h) {
            if (_tx == null) h(this, EventArgs.Empty);
            else _afterCommit.Add(h);
        }

        /// <summary>Runs the handler if the open transaction is rolled back.</summary>
        public void AfterRollback_HandlerAdd(EventHandler h) {
            if (_tx != null) _afterRollback.Add(h);
        }
        #endregion

        #region execution
        private DbCommand NewCommand(string sText, CommandType type, IEnumerable<DBParam> parameters) {
            DbCommand cmd = Cn.CreateCommand();
            cmd.Transaction = _tx;
            cmd.CommandTimeout = _iCommandTimeout;
            cmd.CommandType = type;
            cmd.CommandText = sText;
            foreach (DBParam p in parameters) {
                DbParameter dp = cmd.CreateParameter();
                dp.ParameterName = p.Name;
                dp.DbType = p.Type;
                dp.Direction = p.Direction;
                dp.Value = p.Value ?? DBNull.Value;
                if (p.Size > 0) dp.Size = p.Size;
                else if (p.Direction != ParameterDirection.Input && p.Value is string) dp.Size = 4000;
                if (p.Precision > 0) {
                    ((IDbDataParameter)dp).Precision = p.Precision;
                    ((IDbDataParameter)dp).Scale = p.Scale;
                }
                cmd.Parameters.Add(dp);
            }
            return cmd;
        }

        /// <summary>Runs the command and reads every result set into a Results.</summary>
        private static Results Query(DbCommand cmd) {
            var ds = new DataSet();
            ds.Locale = CultureInfo.InvariantCulture;
            using (DbDataReader r = cmd.ExecuteReader()) {
                do {
                    if (r.FieldCount == 0) continue;
                    var t = new DataTable();
                    for (int i = 0; i < r.FieldCount; i++) {
                        string name = r.GetName(i);
                        if (string.IsNullOrEmpty(name) || t.Columns.Contains(name)) name = "Column" + (i + 1);
                        t.Columns.Add(name, typeof(object));
                    }
                    var values = new object[r.FieldCount];
                    while (r.Read()) {
                        r.GetValues(values);
                        t.Rows.Add(values);
                    }
                    ds.Tables.Add(t);
                } while (r.NextResult());
            }
            return new Results(ds);
        }

        internal int Execute(string sql) {
            using (DbCommand cmd = NewCommand(sql, CommandType.Text, new DBParam[0])) return cmd.ExecuteNonQuery();
        }

        internal bool GetResults(string sql, out Results rs) {
            using (DbCommand cmd = NewCommand(sql, CommandType.Text, new DBParam[0])) rs = Query(cmd);
            return rs.HasMoreRecords();
        }

        internal int ExecuteSQLString(SQLString s) {
            var parameters = new List<DBParam>();
            using (DbCommand cmd = NewCommand(s.Render(false, parameters), CommandType.Text, parameters)) return cmd.ExecuteNonQuery();
        }

        internal bool ExecuteSQLStringWithRs(SQLString s, out Results rs) {
            var parameters = new List<DBParam>();
            using (DbCommand cmd = NewCommand(s.Render(false, parameters), CommandType.Text, parameters)) rs = Query(cmd);
            return rs.HasMoreRecords();
        }

        /// <summary>Runs the procedure and copies the output values back into the command.</summary>
        internal bool ExecuteCommand(Command c, out Results rs) {
            using (DbCommand cmd = NewCommand(c.ProcedureName, CommandType.StoredProcedure, c.Parameters)) {
                rs = Query(cmd);
                for (int i = 0; i < c.Parameters.Count; i++)
                    if (c.Parameters[i].Direction != ParameterDirection.Input) c.Parameters[i].Value = cmd.Parameters[i].Value;
            }
            return rs.HasMoreRecords();
        }

        /// <summary>
        /// Runs the statement. An insert returns the new identity when bUseIdentityForResult is set
        /// (IDNull when the table has none); otherwise the number of rows affected is returned.
        /// An update or delete without a WHERE clause is refused unless bIgnoreWhere.
        /// </summary>
        internal int ExecuteStatement(SQLStatement s, SQLStatement.StatementType t, bool bUseIdentityForResult, bool bIgnoreWhere) {
            t = s.Resolve(t);
            if (t != SQLStatement.StatementType.Insert && s.Where.IsEmpty && !bIgnoreWhere)
                throw new InvalidOperationException("An update or delete of " + s.TableName + " needs a WHERE clause.");
            var parameters = new List<DBParam>();
            string sql = s.Build(t, false, parameters);
            if (t != SQLStatement.StatementType.Insert || !bUseIdentityForResult) {
                using (DbCommand cmd = NewCommand(sql, CommandType.Text, parameters)) return cmd.ExecuteNonQuery();
            }
            using (DbCommand cmd = NewCommand(sql + "\r\nSELECT SCOPE_IDENTITY()", CommandType.Text, parameters))
                return Results.ToID(cmd.ExecuteScalar());
        }

        /// <summary>The first column of the first row; null when there is no row.</summary>
        internal object GetSingleDBValue(string sql) {
            using (DbCommand cmd = NewCommand(sql, CommandType.Text, new DBParam[0])) return cmd.ExecuteScalar();
        }
        #endregion
    }
}
