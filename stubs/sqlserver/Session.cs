// Stand-in for SQL Server: one server connection over SQLite: the folder of database files, the current database,
// ATTACHed databases, transactions and the system tables (sysdatabases, syslogins, sysusers, sysobjects, syscolumns).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    sealed class Session : IDisposable
    {
        public const string Version = "10.50.1600.1";
        public readonly string Folder, ServerName, Login;
        public string Database { get; private set; }
        public SqliteConnection Db { get; private set; }
        public int TranCount;
        public object LastIdentity = DBNull.Value;
        public int LastRowCount;
        readonly Dictionary<string, string> attached = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<string, ProcDef> Procs = new Dictionary<string, ProcDef>();

        public Session(string server, string database, string login)
        {
            Functions.Register();
            ServerName = string.IsNullOrEmpty(server) ? "." : server;
            Folder = Path.GetFullPath(ServerName);
            Login = string.IsNullOrEmpty(login) ? "sa" : login;
            Directory.CreateDirectory(Folder);
            if (FindFile("master") == null) CreateDatabase("master");
            Open(string.IsNullOrEmpty(database) ? "master" : database);
        }

        string FindFile(string db)
        {
            if (db.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || db.Contains("..")) return null;
            return Directory.GetFiles(Folder, "*.db").FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(db, StringComparison.OrdinalIgnoreCase));
        }

        string PathOf(string db) => FindFile(db) ?? throw new StandInException("Database '" + db + "' does not exist. Make sure that the name is entered correctly.");

        static SqliteConnection OpenFile(string path)
        {
            // The provider sets the journal mode at open (DELETE by default), which waits for every other connection: keep WAL.
            var c = new SqliteConnection("Data Source=" + path + ";Version=3;Journal Mode=WAL");
            c.Open();
            using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = "PRAGMA journal_mode=WAL; PRAGMA synchronous=NORMAL; PRAGMA busy_timeout=10000";
                cmd.ExecuteNonQuery();
            }
            return c;
        }

        void Open(string db)
        {
            string path = FindFile(db) ?? throw new StandInException("Cannot open database \"" + db + "\" requested by the login. The login failed.");
            Db = OpenFile(path);
            Database = Path.GetFileNameWithoutExtension(path);
            attached.Clear();
            Exec("CREATE TEMP TABLE IF NOT EXISTS tsql_sysdatabases (name varchar COLLATE TSQL, dbid int, filename varchar, crdate datetime)");
            Tables(sql => Exec(sql), "main", Database.Equals("master", StringComparison.OrdinalIgnoreCase));
            var views = new List<string[]>();
            using (var cmd = Db.CreateCommand())
            {
                cmd.CommandText = "SELECT dbs, definition FROM tsql_views";
                using (var r = cmd.ExecuteReader()) while (r.Read()) views.Add(new[] { r.GetString(0), r.GetString(1) });
            }
            foreach (var v in views)
                if (v[0].Split(',').All(db => FindFile(db) != null && SchemaFor(db) != null)) Exec(v[1]);
        }

        /// <summary>SQLite keeps no view in one file over tables of another, so such a view is stored and made a TEMP view on each open.</summary>
        public void CrossDatabaseView(string name, string sql, IEnumerable<string> dbs)
        {
            sql = "CREATE TEMP VIEW" + sql.Substring("CREATE VIEW".Length);
            Exec(sql);
            Exec("INSERT OR REPLACE INTO tsql_views (name, dbs, definition) VALUES (@p0, @p1, @p2)", name, string.Join(",", dbs), sql);
        }

        public void ChangeDatabase(string db)
        {
            if (db.Equals(Database, StringComparison.OrdinalIgnoreCase)) return;
            PathOf(db);
            if (TranCount > 0) throw new StandInException("The stand-in cannot change the database inside a transaction.");
            Db.Dispose();
            Open(db);
        }

        public void Dispose()
        {
            if (TranCount > 0) { TranCount = 0; Exec("ROLLBACK"); }
            Db?.Dispose();
            Db = null;
        }

        public void Exec(string sql, params object[] args)
        {
            using (var cmd = Db.CreateCommand())
            {
                cmd.CommandText = sql;
                for (int i = 0; i < args.Length; i++) cmd.Parameters.Add(new SqliteParameter("@p" + i, args[i] ?? DBNull.Value));
                cmd.ExecuteNonQuery();
            }
        }

        public object Scalar(string sql, params object[] args)
        {
            using (var cmd = Db.CreateCommand())
            {
                cmd.CommandText = sql;
                for (int i = 0; i < args.Length; i++) cmd.Parameters.Add(new SqliteParameter("@p" + i, args[i] ?? DBNull.Value));
                return cmd.ExecuteScalar();
            }
        }

        static void Tables(Action<string> exec, string schema, bool master)
        {
            exec("CREATE TABLE IF NOT EXISTS " + schema + ".tsql_procs (name varchar PRIMARY KEY COLLATE TSQL, definition text)");
            exec("CREATE TABLE IF NOT EXISTS " + schema + ".tsql_principals (name varchar PRIMARY KEY COLLATE TSQL, login varchar COLLATE TSQL, isrole int)");
            exec("CREATE TABLE IF NOT EXISTS " + schema + ".tsql_views (name varchar PRIMARY KEY COLLATE TSQL, dbs varchar, definition text)");
            exec("CREATE TABLE IF NOT EXISTS " + schema + ".tsql_triggers (name varchar PRIMARY KEY COLLATE TSQL, tablename varchar COLLATE TSQL, definition text)");
            exec("CREATE TABLE IF NOT EXISTS " + schema + ".tsql_rolemembers (role varchar COLLATE TSQL, member varchar COLLATE TSQL, PRIMARY KEY (role, member))");
            if (master) exec("CREATE TABLE IF NOT EXISTS " + schema + ".tsql_logins (name varchar PRIMARY KEY COLLATE TSQL, password varchar, dbname varchar, createdate datetime)");
        }

        public void CreateDatabase(string db)
        {
            if (FindFile(db) != null) throw new StandInException("Database '" + db + "' already exists. Choose a different database name.");
            if (db.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || db.Length == 0) throw new StandInException("Invalid database name '" + db + "'.");
            using (var c = OpenFile(Path.Combine(Folder, db + ".db")))
                Tables(sql => { using (var cmd = c.CreateCommand()) { cmd.CommandText = sql; cmd.ExecuteNonQuery(); } }, "main", db.Equals("master", StringComparison.OrdinalIgnoreCase));
        }

        public void DropDatabase(string db)
        {
            string path = PathOf(db);
            string name = Path.GetFileNameWithoutExtension(path);
            if (name.Equals(Database, StringComparison.OrdinalIgnoreCase)) throw new StandInException("Cannot drop database \"" + name + "\" because it is currently in use.");
            if (name.Equals("master", StringComparison.OrdinalIgnoreCase)) throw new StandInException("Cannot drop the database 'master'.");
            if (attached.ContainsKey(name))
            {
                if (TranCount > 0) throw new StandInException("DROP DATABASE statement cannot be used inside a user transaction.");
                Exec("DETACH DATABASE [" + attached[name] + "]");
                attached.Remove(name);
            }
            foreach (var f in new[] { path, path + "-wal", path + "-shm", path + "-journal" })
                if (File.Exists(f)) File.Delete(f);
        }

        /// <summary>The schema name under which database db is reached: null for the current one, else it is attached.</summary>
        public string SchemaFor(string db)
        {
            if (db.Equals(Database, StringComparison.OrdinalIgnoreCase)) return null;
            if (db.Equals("tempdb", StringComparison.OrdinalIgnoreCase)) return "temp";
            if (attached.TryGetValue(db, out var schema)) return schema;
            string path = PathOf(db);
            if (TranCount > 0) AttachAll();
            else Attach(path);
            return attached.TryGetValue(db, out schema) ? schema : throw new StandInException("Database '" + db + "' cannot be reached inside this transaction.");
        }

        void Attach(string path)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            Exec("ATTACH DATABASE @p0 AS [" + name + "]", path);
            attached[name] = name;
            Tables(sql => Exec(sql), "[" + name + "]", name.Equals("master", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>SQLite attaches no database inside a transaction, so a transaction starts with every database attached.</summary>
        void AttachAll()
        {
            if (TranCount > 0) return;
            // Only the first nine database files are attached when a transaction begins, and
            // nothing more can be attached until it ends, so SchemaFor throws for any other
            // database inside a transaction, while SQL Server reaches every database from inside
            // one.
            foreach (var f in Directory.GetFiles(Folder, "*.db").Take(9))
            {
                string name = Path.GetFileNameWithoutExtension(f);
                if (!name.Equals(Database, StringComparison.OrdinalIgnoreCase) && !attached.ContainsKey(name)) Attach(f);
            }
        }

        public void BeginTran()
        {
            if (TranCount == 0) { AttachAll(); Exec("BEGIN"); }
            TranCount++;
        }

        public void Commit()
        {
            if (TranCount == 0) throw new StandInException("The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            if (--TranCount == 0) Exec("COMMIT");
        }

        public void Rollback()
        {
            if (TranCount == 0) throw new StandInException("The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            TranCount = 0;
            Exec("ROLLBACK");
        }

        public void RefreshDatabases()
        {
            Exec("DELETE FROM temp.tsql_sysdatabases");
            int id = 1;
            foreach (var f in Directory.GetFiles(Folder, "*.db").OrderBy(f => Path.GetFileNameWithoutExtension(f).Equals("master", StringComparison.OrdinalIgnoreCase) ? 0 : 1).ThenBy(f => f))
                Exec("INSERT INTO temp.tsql_sysdatabases VALUES (@p0, @p1, @p2, @p3)", Path.GetFileNameWithoutExtension(f), id++, f, V.DateText(File.GetCreationTime(f)));
        }

        string MasterSchema => SchemaFor("master") ?? "main";

        public string SystemTable(string name, string schema)
        {
            switch (name)
            {
                case "sysdatabases":
                    return "SELECT name, dbid, dbid AS database_id, filename, crdate FROM temp.tsql_sysdatabases";
                case "syslogins":
                    return "SELECT name, name AS loginname, dbname, createdate FROM [" + MasterSchema + "].tsql_logins";
                case "sysusers":
                    return "SELECT name, rowid AS uid, isrole AS issqlrole, 0 AS isapprole, 1 - isrole AS islogin, 1 - isrole AS hasdbaccess FROM [" + schema + "].tsql_principals";
                case "sysobjects":
                    return "SELECT name COLLATE TSQL AS name, rowid AS id, CASE type WHEN 'view' THEN 'V' ELSE 'U' END AS type, CASE type WHEN 'view' THEN 'V' ELSE 'U' END AS xtype, 1 AS uid FROM ["
                        + schema + "].sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite!_%' ESCAPE '!' AND name NOT LIKE 'tsql!_%' ESCAPE '!'"
                        + (schema == "temp" ? "" : " UNION ALL SELECT name, -rowid, 'P', 'P', 1 FROM [" + schema + "].tsql_procs UNION ALL SELECT name, -100000 - rowid, 'V', 'V', 1 FROM [" + schema + "].tsql_views");
                case "syscolumns":
                    return "SELECT p.name COLLATE TSQL AS name, m.rowid AS id, p.cid + 1 AS colid, p.type AS typename FROM [" + schema
                        + "].sqlite_master m JOIN pragma_table_info(m.name, '" + schema + "') p WHERE m.type IN ('table', 'view')";
                default:
                    throw new StandInException("Invalid object name '" + name + "'.");
            }
        }

        public string ServerProperty(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "isintegratedsecurityonly": case "isclustered": case "isfulltextinstalled": case "issingleuser": return "0";
                case "productversion": return Version;
                case "productlevel": return "RTM";
                case "edition": return "Stand-in Edition";
                case "engineedition": return "3";
                case "collation": return "SQL_Latin1_General_CP1_CI_AS";
                case "machinename": return System.Environment.MachineName;
                case "servername": return ServerName;
                default: return null;
            }
        }

        // ---- logins, users and roles (sp_addlogin, sp_adduser, ...) ----

        public void AddLogin(string login, string password, string defdb)
        {
            if (Scalar("SELECT 1 FROM [" + MasterSchema + "].tsql_logins WHERE name = @p0", login) != null)
                throw new StandInException("The server principal '" + login + "' already exists.");
            Exec("INSERT INTO [" + MasterSchema + "].tsql_logins (name, password, dbname, createdate) VALUES (@p0, @p1, @p2, @p3)", login, password, defdb ?? "master", V.DateText(DateTime.Now));
        }

        public void DropLogin(string login)
        {
            using (var cmd = Db.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM [" + MasterSchema + "].tsql_logins WHERE name = @p0";
                cmd.Parameters.Add(new SqliteParameter("@p0", login));
                if (cmd.ExecuteNonQuery() == 0) throw new StandInException("Cannot drop the login '" + login + "', because it does not exist or you do not have permission.");
            }
        }

        public void UpdateLogin(string login, string column, string value)
        {
            if (Scalar("SELECT 1 FROM [" + MasterSchema + "].tsql_logins WHERE name = @p0", login) == null)
                throw new StandInException("'" + login + "' is not a valid login or you do not have permission.");
            if (column == "dbname") PathOf(value);
            Exec("UPDATE [" + MasterSchema + "].tsql_logins SET " + column + " = @p1 WHERE name = @p0", login, value);
        }

        public void AddPrincipal(string name, string login, bool role)
        {
            if (!role && Scalar("SELECT 1 FROM [" + MasterSchema + "].tsql_logins WHERE name = @p0", login) == null)
                throw new StandInException("'" + login + "' is not a valid login or you do not have permission.");
            if (Scalar("SELECT 1 FROM tsql_principals WHERE name = @p0", name) != null)
                throw new StandInException("User, group, or role '" + name + "' already exists in the current database.");
            Exec("INSERT INTO tsql_principals (name, login, isrole) VALUES (@p0, @p1, @p2)", name, login, role ? 1 : 0);
        }

        public void DropPrincipal(string name)
        {
            // A name that does not exist deletes nothing and raises no error here, unlike SQL
            // Server, which reports a user or role that does not exist.
            Exec("DELETE FROM tsql_rolemembers WHERE member = @p0 OR role = @p0", name);
            Exec("DELETE FROM tsql_principals WHERE name = @p0", name);
        }

        public void AddRoleMember(string role, string member)
        {
            // Any role name that begins with db_ is taken as a fixed role with no further check,
            // whereas SQL Server has a set list of fixed database roles and rejects a role name it
            // does not know.
            bool fixedRole = role.StartsWith("db_", StringComparison.OrdinalIgnoreCase);
            if (!fixedRole && Scalar("SELECT 1 FROM tsql_principals WHERE name = @p0 AND isrole = 1", role) == null)
                throw new StandInException("The role '" + role + "' does not exist in the current database.");
            if (Scalar("SELECT 1 FROM tsql_principals WHERE name = @p0", member) == null)
                throw new StandInException("User or role '" + member + "' does not exist in this database.");
            Exec("INSERT OR IGNORE INTO tsql_rolemembers (role, member) VALUES (@p0, @p1)", role, member);
        }
    }
}
