using System;
using System.Configuration;
using System.IO;
using System.Linq;

namespace DG.DB.Utils
{
    using Common = DG.Environment.Common;

    public static partial class Core
    {
        public enum DatabaseType
        {
            System,
            Company
        }

        /// <summary>Where the DDL files are, and the database users of a company database.</summary>
        public static class CompanyDBUtils
        {
            private const string DB_READ_ROLE = "DGEAReadRole";

            /// <summary>
            /// The folder of the DDL files, ending in a separator: appSettings DG.DDLPath, else the
            /// DDL folder beside the DG.EA.BL assembly. Both database types share the folder.
            /// </summary>
            public static string GetDDLPath(DatabaseType nType)
            {
                string sPath = ConfigurationManager.AppSettings["DG.DDLPath"];
                if (string.IsNullOrEmpty(sPath))
                {
                    var objBL = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "DG.EA.BL");
                    string sFolder = objBL != null && !string.IsNullOrEmpty(objBL.Location)
                        ? Path.GetDirectoryName(objBL.Location) : AppDomain.CurrentDomain.BaseDirectory;
                    sPath = Path.Combine(sFolder, "DDL");
                }
                if (!sPath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !sPath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                {
                    sPath += Path.DirectorySeparatorChar;
                }
                return sPath;
            }

            /// <summary>Maps the exec login into the database as its owner.</summary>
            public static void CreateDBExecUser(string sDatabase)
            {
                RunIn(sDatabase, "EXEC sp_adduser @loginame = [@Login], @name_in_db = [@Login]\r\n" +
                                 "EXEC sp_addrolemember @rolename = N'db_owner', @membername = [@Login]", Common.SqlUserName);
            }

            /// <summary>Adds the role of the read users, which may read every table.</summary>
            public static void CreateDBReadRole(string sDatabase)
            {
                RunIn(sDatabase, "EXEC sp_addrole @rolename = [@Login]\r\n" +
                                 "EXEC sp_addrolemember @rolename = N'db_datareader', @membername = [@Login]", DB_READ_ROLE);
            }

            /// <summary>Maps an existing login into the database as a member of the read role.</summary>
            public static void CreateDBReadUser(string sDatabase, string sLogin)
            {
                RunIn(sDatabase, "IF EXISTS (SELECT name FROM master..syslogins WHERE name = [@Login])\r\n" +
                                 "EXEC sp_adduser @loginame = [@Login], @name_in_db = [@Login], @grpname = N'" + DB_READ_ROLE + "'", sLogin);
            }

            private static void RunIn(string sDatabase, string sSQL, string sLogin)
            {
                string sCurrent = Connection.Database;
                bool bSwitch = !string.Equals(sCurrent, sDatabase, StringComparison.OrdinalIgnoreCase);
                if (bSwitch)
                {
                    Connection.ChangeDatabase(sDatabase);
                }
                try
                {
                    SQLString sql = new SQLString(sSQL);
                    sql.addString("@Login", sLogin);
                    Connection.ExecuteSQLString(sql);
                }
                finally
                {
                    if (bSwitch)
                    {
                        Connection.ChangeDatabase(sCurrent);
                    }
                }
            }
        }
    }
}
