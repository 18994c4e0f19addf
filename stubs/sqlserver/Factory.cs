// Stand-in for SQL Server: the ADO.NET provider factory of the SQLite-backed stand-in.
using System.Data.Common;

namespace SqlServerStandIn
{
    public sealed class SqlStandInFactory : DbProviderFactory
    {
        public static readonly SqlStandInFactory Instance = new SqlStandInFactory();

        public override DbConnection CreateConnection() => new StandInConnection();
        public override DbCommand CreateCommand() => new StandInCommand();
        public override DbParameter CreateParameter() => new StandInParameter();
        /// <summary>
        /// A plain DbConnectionStringBuilder that accepts any key; SqlClient returns a
        /// SqlConnectionStringBuilder, which rejects unknown keywords.
        /// </summary>
        public override DbConnectionStringBuilder CreateConnectionStringBuilder() => new DbConnectionStringBuilder();
        public override DbDataAdapter CreateDataAdapter() => new StandInDataAdapter();
    }

    public sealed class StandInDataAdapter : DbDataAdapter
    {
    }

    /// <summary>An error reported by the stand-in server.</summary>
    public sealed class StandInException : DbException
    {
        public StandInException(string message, System.Exception inner = null) : base(message, inner) { }
    }
}
