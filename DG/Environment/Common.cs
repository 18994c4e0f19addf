/*
 * Holds the running application's shared, process-wide settings as static properties that any code
 * can read or set. These cover the logged-in user, company, branch and database, the SQL Server
 * connection names, and facts about the executing program. Every setting keeps its initial value
 * until it is assigned.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;

namespace DG.Environment {
    /// <summary>
    /// The running application's environment: who is logged in, which server, company and
    /// database are open, and what the executing program is.
    /// </summary>
    public static class Common {
        public const string DEFAULTSQLEXECUSERNAME = "DGEAExec";
        public const string DEFAULTSQLREADUSERNAME = "DGEARead";

        public enum EATables { EATableICWarehouse = 10 }

        public static string AppUserName { get; set; } = string.Empty;
        public static string Company { get; set; } = string.Empty;
        public static string CompanyDatabase { get; set; } = string.Empty;
        public static int BranchID { get; set; }
        public static int LeaseID { get; set; }
        public static int CurrentEncType { get; set; }

        public static string SystemDatabaseName { get; set; } = "CoSystem";
        public static string MasterDatabaseName { get; set; } = "master";
        /// <summary>
        /// Read once, when the class is first used; with no DG.DB.Server app setting, "(local)" is
        /// used instead.
        /// </summary>
        public static string SqlServerName { get; set; } = ConfigurationManager.AppSettings["DG.DB.Server"] ?? "(local)";
        /// <summary>
        /// Starts as DEFAULTSQLEXECUSERNAME until a login sets it.
        /// </summary>
        public static string SqlUserName { get; set; } = DEFAULTSQLEXECUSERNAME;
        public static string SqlPassword { get; set; } = string.Empty;
        public static string SqlReadUserName { get; set; } = DEFAULTSQLREADUSERNAME;

        /// <summary>
        /// Uses the assembly holding this class when GetEntryAssembly returns null, which happens
        /// when there is no managed entry assembly.
        /// </summary>
        private static Assembly ExecutingAssembly => Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
        public static string ExecutingAppPath => ExecutingAssembly.Location;
        /// <summary>
        /// For example, the path C:\Apps\Tool.exe gives "Tool".
        /// </summary>
        public static string ExecutingAppName => Path.GetFileNameWithoutExtension(ExecutingAppPath);
        public static Version ExecutingAppVersion => ExecutingAssembly.GetName().Version;
        /// <summary>The executing program's version with the given number of fields, e.g. "7.1.0".</summary>
        public static string ExecutingAppVersionString(int iFields) => ExecutingAppVersion.ToString(iFields);
    }
}
