namespace DG.DB {
    /// <summary>
    /// The shared connection as an object, for code that queries through an instance. The
    /// results come back only when the first result set has a row, else null.
    /// </summary>
    public class DbConnection {
        public Results ExecuteSQLStringWithRs(SQLString sql) => Connection.ExecuteSQLStringWithRs(sql, out Results rs) ? rs : Dropped(rs);
        public Results ExecuteCommandWithRs(Command cmd) => Connection.ExecuteCommandWithRs(cmd, out Results rs) ? rs : Dropped(rs);

        private static Results Dropped(Results rs) {
            Connection.CloseResults(rs);
            return null;
        }
    }
}
