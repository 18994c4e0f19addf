// Stand-in for SQL Server: DbConnection and DbTransaction of the SQLite-backed stand-in. "Data Source" names the folder
// that holds one SQLite file per database; "Initial Catalog" the database (master when none is given).
using System;
using System.Data;
using System.Data.Common;

namespace SqlServerStandIn
{
    public sealed class StandInConnection : DbConnection
    {
        string connectionString = "";
        internal Session Session;

        public override string ConnectionString
        {
            get => connectionString;
            set
            {
                if (Session != null) throw new InvalidOperationException("The connection is open.");
                connectionString = value ?? "";
            }
        }

        string Key(params string[] keys)
        {
            var b = new DbConnectionStringBuilder { ConnectionString = connectionString };
            foreach (var k in keys) if (b.TryGetValue(k, out var v) && v != null && v.ToString().Length > 0) return v.ToString();
            return null;
        }

        public override string Database => Session?.Database ?? Key("Initial Catalog", "Database") ?? "master";
        public override string DataSource => Key("Data Source", "Server", "Address", "Addr", "Network Address");
        public override string ServerVersion => Session.Version;
        public override ConnectionState State => Session == null ? ConnectionState.Closed : ConnectionState.Open;

        internal Session Live => Session ?? throw new InvalidOperationException("The connection is not open.");

        public override void Open()
        {
            if (Session != null) throw new InvalidOperationException("The connection is already open.");
            // Open reads only the user name; no password is read or checked, unlike SqlConnection,
            // which authenticates against the server.
            Session = new Session(DataSource, Key("Initial Catalog", "Database"), Key("User ID", "UID", "User"));
        }

        public override void Close()
        {
            Session?.Dispose();
            Session = null;
        }

        public override void ChangeDatabase(string databaseName) => Live.ChangeDatabase(databaseName);

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // The isolation level is only stored for IsolationLevel and never applied to the
            // session, while SQL Server runs the transaction at that level.
            Live.BeginTran();
            return new StandInTransaction(this, isolationLevel);
        }

        protected override DbCommand CreateDbCommand() => new StandInCommand { Connection = this };

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }

    public sealed class StandInTransaction : DbTransaction
    {
        readonly StandInConnection connection;
        readonly IsolationLevel level;
        bool done;

        internal StandInTransaction(StandInConnection connection, IsolationLevel level) { this.connection = connection; this.level = level; }

        protected override DbConnection DbConnection => connection;
        public override IsolationLevel IsolationLevel => level;

        public override void Commit()
        {
            if (done) throw new InvalidOperationException("This transaction has completed; it is no longer usable.");
            done = true;
            connection.Live.Commit();
        }

        public override void Rollback()
        {
            if (done) throw new InvalidOperationException("This transaction has completed; it is no longer usable.");
            done = true;
            if (connection.Live.TranCount > 0) connection.Live.Rollback();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !done && connection.Session != null && connection.Session.TranCount > 0) connection.Session.Rollback();
            done = true;
            base.Dispose(disposing);
        }
    }
}
