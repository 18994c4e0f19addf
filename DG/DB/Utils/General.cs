using System;
using System.Globalization;

namespace DG.DB.Utils {
    /// <summary>Server-level helpers: databases, the server clock and uniqueness checks.</summary>
    public static class General {
        /// <summary>
        /// Creates a database. With a data file name the data and log files are placed and sized
        /// (sizes in MB); without one the server's defaults apply.
        /// </summary>
        public static void CreateDatabase(string sDatabase, string sDataFile, int lDataSize, string sLogFile, int lLogSize) {
            string sql = "CREATE DATABASE [" + sDatabase + "]";
            if (!string.IsNullOrEmpty(sDataFile)) {
                sql += " ON (NAME = " + Basic.SQLQuotedString(sDatabase + "_Data") + ", FILENAME = " + Basic.SQLQuotedString(sDataFile) + ", SIZE = " + lDataSize + "MB)";
                if (!string.IsNullOrEmpty(sLogFile))
                    sql += " LOG ON (NAME = " + Basic.SQLQuotedString(sDatabase + "_Log") + ", FILENAME = " + Basic.SQLQuotedString(sLogFile) + ", SIZE = " + lLogSize + "MB)";
            }
            Connection.Execute(sql);
        }

        /// <summary>Drops a database; bForce first rolls back and closes the other connections to it.</summary>
        public static void DropDatabase(string sDatabase, bool bForce = false) {
            if (bForce) Connection.Execute("ALTER DATABASE [" + sDatabase + "] SET SINGLE_USER WITH ROLLBACK IMMEDIATE");
            Connection.Execute("DROP DATABASE [" + sDatabase + "]");
        }

        public static bool DatabaseExists(string sDatabase) {
            var sql = new SQLString();
            sql.Append("SELECT 1 FROM master..sysdatabases WHERE name = [@Name]");
            sql.addString("@Name", sDatabase);
            Connection.ExecuteSQLStringWithRs(sql, out Results rs);
            bool bExists = rs.HasMoreRecords();
            Connection.CloseResults(rs);
            return bExists;
        }

        /// <summary>The database server's current date and time.</summary>
        public static DateTime GetServerDate() => Results.ToDateTime(Connection.GetSingleDBValue("SELECT GETDATE()"));

        /// <summary>
        /// True when no row of the table matches the condition, other than rows whose sField
        /// holds lCurrentID (the record being saved).
        /// </summary>
        public static bool ValidateUnique(string sField, string sTable, string sWhere, int lCurrentID = Basic.IDNull) {
            bool bUnique = true;
            if (Connection.GetResults("SELECT " + sField + " FROM " + sTable + " WHERE " + sWhere, out Results rs)) {
                do {
                    if (Convert.ToString(rs.FieldValue(0), CultureInfo.InvariantCulture) != lCurrentID.ToString(CultureInfo.InvariantCulture))
                        bUnique = false;
                } while (bUnique && rs.MoveNext());
            }
            Connection.CloseResults(rs);
            return bUnique;
        }
    }
}
