using System;
using System.Globalization;
using DG.DB.Utils;

namespace DG.DB {
    /// <summary>
    /// The application's shared database connection (one ConnectionClass). The Get*/Execute*With*
    /// methods that fill a Results return true when its first result set has a row; the Results
    /// is always set and CloseResults releases it (null is accepted).
    /// </summary>
    public static class Connection {
        private static readonly ConnectionClass _cn = new ConnectionClass();

        /// <summary>A separate connection to the same server and database.</summary>
        public static ConnectionClass GetInstance() => _cn.NewInstance();

        public static void OpenConnection(string sServer, string sDatabase, string sUser, string sPassword, string sAppName) =>
            _cn.OpenConnection(sServer, sDatabase, sUser, sPassword, sAppName);
        public static void CloseConnection() => _cn.CloseConnection();
        public static bool IsOpen() => _cn.IsOpen();
        public static string Database => _cn.Database;
        public static System.Data.Common.DbConnection DbConnection => _cn.DbConnection;
        public static void ChangeDatabase(string sDatabase) => _cn.ChangeDatabase(sDatabase);
        /// <summary>Sets the timeout of the commands that follow and returns the one it replaces.</summary>
        public static int SetCommandTimeout(int iSeconds) => _cn.SetCommandTimeout(iSeconds);

        public static void BeginTrans(string sName, ref bool bStarted) => _cn.BeginTrans(sName, ref bStarted);
        public static void CommitTrans(string sName, ref bool bStarted) => _cn.CommitTrans(sName, ref bStarted);
        public static bool RollbackTrans(string sName, bool bStarted) => _cn.RollbackTrans(sName, bStarted);
        public static void AfterCommit_HandlerAdd(EventHandler h) => _cn.AfterCommit_HandlerAdd(h);
        public static void AfterRollback_HandlerAdd(EventHandler h) => _cn.AfterRollback_HandlerAdd(h);

        public static int Execute(string sql) => _cn.Execute(sql);
        public static int ExecuteSQLString(SQLString sql) => _cn.ExecuteSQLString(sql);
        public static void ExecuteCommand(Command cmd) {
            _cn.ExecuteCommand(cmd, out Results rs);
            CloseResults(rs);
        }
        public static int ExecuteStatement(SQLStatement s, SQLStatement.StatementType t = SQLStatement.StatementType.Insert, bool bUseIdentityForResult = true) =>
            _cn.ExecuteStatement(s, t, bUseIdentityForResult, false);
        /// <summary>Like ExecuteStatement, but an update or delete without a WHERE clause acts on every row.</summary>
        public static int ExecuteStatementIgnoreWhere(SQLStatement s, SQLStatement.StatementType t, bool bUseIdentityForResult = true) =>
            _cn.ExecuteStatement(s, t, bUseIdentityForResult, true);

        public static bool GetResults(string sql, out Results rs) => _cn.GetResults(sql, out rs);
        public static bool GetResults(SQLString sql, out Results rs) => _cn.ExecuteSQLStringWithRs(sql, out rs);
        public static bool ExecuteSQLStringWithRs(SQLString sql, out Results rs) => _cn.ExecuteSQLStringWithRs(sql, out rs);
        public static bool ExecuteCommandWithRs(Command cmd, out Results rs) => _cn.ExecuteCommand(cmd, out rs);
        // Results are read in full, so a nested query needs nothing more than a plain one.
        public static bool GetNestedResults(string sql, out Results rs) => _cn.GetResults(sql, out rs);
        public static bool ExecuteNestedSQLStringWithRs(SQLString sql, out Results rs) => _cn.ExecuteSQLStringWithRs(sql, out rs);
        public static bool ExecuteNestedCommandWithRs(Command cmd, out Results rs) => _cn.ExecuteCommand(cmd, out rs);
        /// <summary>Releases the results; false when there were none (null).</summary>
        public static bool CloseResults(Results rs) {
            rs?.Close();
            return rs != null;
        }

        internal static object GetSingleDBValue(string sql) => _cn.GetSingleDBValue(sql);
        private static object Value(string sql) => GetSingleDBValue(sql) is object v && !(v is DBNull) ? v : null;
        private static string Select(string sField, string sTable, string sWhere) =>
            "SELECT " + sField + " FROM " + sTable + (string.IsNullOrWhiteSpace(sWhere) ? "" : " WHERE " + sWhere);

        // The plain forms fail on a NULL value (text gives ""); with no row they give 0, "" or false.
        // The NZ forms give 0, "", false or DateNull for a NULL value or no row.
        public static int GetSingleDBValueInt(string sql) => Convert.ToInt32(GetSingleDBValue(sql), CultureInfo.InvariantCulture);
        public static int GetSingleDBValueInt(string sField, string sTable, string sWhere) => GetSingleDBValueInt(Select(sField, sTable, sWhere));
        public static int GetSingleDBValueNZInt(string sql) => Convert.ToInt32(Value(sql), CultureInfo.InvariantCulture);
        public static int GetSingleDBValueNZInt(string sField, string sTable, string sWhere) => GetSingleDBValueNZInt(Select(sField, sTable, sWhere));
        public static double GetSingleDBValueDouble(string sql) => Convert.ToDouble(GetSingleDBValue(sql), CultureInfo.InvariantCulture);
        public static double GetSingleDBValueDouble(string sField, string sTable, string sWhere) => GetSingleDBValueDouble(Select(sField, sTable, sWhere));
        public static double GetSingleDBValueNZDouble(string sql) => Convert.ToDouble(Value(sql), CultureInfo.InvariantCulture);
        public static double GetSingleDBValueNZDouble(string sField, string sTable, string sWhere) => GetSingleDBValueNZDouble(Select(sField, sTable, sWhere));
        public static string GetSingleDBValueString(string sql) => Convert.ToString(GetSingleDBValue(sql), CultureInfo.InvariantCulture);
        public static string GetSingleDBValueString(string sField, string sTable, string sWhere) => GetSingleDBValueString(Select(sField, sTable, sWhere));
        public static string GetSingleDBValueNZString(string sql) => Convert.ToString(Value(sql), CultureInfo.InvariantCulture);
        public static string GetSingleDBValueNZString(string sField, string sTable, string sWhere) => GetSingleDBValueNZString(Select(sField, sTable, sWhere));
        public static bool GetSingleDBValueBool(string sql) => Convert.ToBoolean(GetSingleDBValue(sql), CultureInfo.InvariantCulture);
        public static bool GetSingleDBValueBool(string sField, string sTable, string sWhere) => GetSingleDBValueBool(Select(sField, sTable, sWhere));
        public static bool GetSingleDBValueNZBool(string sql) => Convert.ToBoolean(Value(sql), CultureInfo.InvariantCulture);
        public static bool GetSingleDBValueNZBool(string sField, string sTable, string sWhere) => GetSingleDBValueNZBool(Select(sField, sTable, sWhere));
        public static currency GetSingleDBValueCurrency(string sql) => Results.ToCurrency(GetSingleDBValue(sql) ?? 0m);
        public static currency GetSingleDBValueNZCurrency(string sql) => Results.ToCurrency(Value(sql) ?? 0m);
        public static currency GetSingleDBValueNZCurrency(string sField, string sTable, string sWhere) => GetSingleDBValueNZCurrency(Select(sField, sTable, sWhere));
        public static DateTime GetSingleDBValueNZDateTime(string sql) => Value(sql) is object v ? Results.ToDateTime(v) : Basic.DateNull;
        public static DateTime GetSingleDBValueNZDateTime(string sField, string sTable, string sWhere) => GetSingleDBValueNZDateTime(Select(sField, sTable, sWhere));
        public static bool GetSingleDBValueIsNull(string sField, string sTable, string sWhere) => Value(Select(sField, sTable, sWhere)) == null;

        /// <summary>The binary value that the query selects as a T-SQL binary literal (0x0A1B); NULL or no row give "".</summary>
        public static string LoadBinaryToHex(string sql) => DBParam.Hex(Value(sql) as byte[]);
    }
}
