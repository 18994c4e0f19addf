// Stand-in for SQL Server: runs T-SQL batches and stored procedures over SQLite. Control flow, variables, EXEC, output
// parameters and return values are interpreted here; each plain statement is translated and run by SQLite with the
// variables bound as parameters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    sealed class Var
    {
        public string Type;
        public object Value;
        public Var(string type, object value) { Type = type; Value = value; }
    }

    sealed class Scope
    {
        public readonly Dictionary<string, Var> Vars = new Dictionary<string, Var>();
        public object Return, Identity = DBNull.Value;
        public int Depth;
    }

    /// <summary>A materialised result set.</summary>
    sealed class ResultSet
    {
        public string[] Names, TypeNames;
        public Type[] Types;
        public List<object[]> Rows = new List<object[]>();
    }

    sealed class Engine
    {
        enum Flow { Normal, Break, Continue, Return }

        static readonly Dictionary<string, string[]> SystemProcs = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "sp_addlogin", new[] { "@loginame", "@passwd", "@defdb" } },
            { "sp_droplogin", new[] { "@loginame" } },
            { "sp_defaultdb", new[] { "@loginame", "@defdb" } },
            { "sp_password", new[] { "@old", "@new", "@loginame" } },
            { "sp_adduser", new[] { "@loginame", "@name_in_db", "@grpname" } },
            { "sp_grantdbaccess", new[] { "@loginame", "@name_in_db" } },
            { "sp_dropuser", new[] { "@name_in_db" } },
            { "sp_revokedbaccess", new[] { "@name_in_db" } },
            { "sp_addrole", new[] { "@rolename", "@ownername" } },
            { "sp_droprole", new[] { "@rolename" } },
            { "sp_addrolemember", new[] { "@rolename", "@membername" } },
            { "sp_droprolemember", new[] { "@rolename", "@membername" } },
            { "sp_dboption", new[] { "@dbname", "@optname", "@optvalue" } },
            { "xp_msver", new[] { "@optname" } },
        };

        readonly Session s;
        public readonly List<ResultSet> Results = new List<ResultSet>();
        public int Affected = -1;

        public Engine(Session session) { s = session; }

        public void RunBatch(string sql, Scope scope)
        {
            var list = new Parser(sql).Batch();
            RunList(list, scope);
        }

        Flow RunList(List<St> list, Scope sc)
        {
            foreach (var st in list)
            {
                var f = Run(st, sc);
                if (f != Flow.Normal) return f;
            }
            return Flow.Normal;
        }

        Flow Run(St st, Scope sc)
        {
            switch (st.K)
            {
                case "sql": RunSql(st.T, sc); break;
                case "block": return RunList(st.Body, sc);
                case "if":
                    if (Condition(st.T, sc)) return Run(st.Then, sc);
                    if (st.Else != null) return Run(st.Else, sc);
                    break;
                case "while":
                    while (Condition(st.T, sc))
                    {
                        var f = Run(st.Then, sc);
                        if (f == Flow.Break) break;
                        if (f == Flow.Return) return f;
                    }
                    break;
                case "declare":
                    foreach (var d in st.Decls)
                    {
                        sc.Vars[d.Name] = new Var(d.Type, DBNull.Value);
                        if (d.Init != null) Assign(sc, d.Name, Eval(d.Init, sc));
                    }
                    break;
                case "set":
                    {
                        var expr = st.T;
                        if (st.Compound)
                        {
                            expr = new List<Tok> { new Tok(TokKind.Var, st.Name), new Tok(TokKind.Op, st.Text), new Tok(TokKind.Op, "(") };
                            expr.AddRange(st.T);
                            expr.Add(new Tok(TokKind.Op, ")"));
                        }
                        Assign(sc, st.Name, Eval(expr, sc));
                        break;
                    }
                case "return":
                    sc.Return = st.T == null ? 0 : Eval(st.T, sc);
                    return Flow.Return;
                case "break": return Flow.Break;
                case "continue": return Flow.Continue;
                case "exec": Exec(st, sc); break;
                case "execsql": RunBatch(V.Text(Eval(st.T, sc)) ?? "", new Scope { Depth = sc.Depth + 1 }); break;
                case "begintran": s.BeginTran(); break;
                case "commit": s.Commit(); break;
                case "rollback": s.Rollback(); break;
                case "proc": CreateProc(st); break;
                case "trigger":
                    s.Exec("INSERT OR REPLACE INTO tsql_triggers (name, tablename, definition) VALUES (@p0, @p1, @p2)", st.Name, st.Table, st.Text);
                    break;
                case "dropproc":
                    s.Exec("DELETE FROM tsql_procs WHERE name = @p0", st.Name);
                    break;
                case "createdb": s.CreateDatabase(st.Name); break;
                case "dropdb": s.DropDatabase(st.Name); break;
                case "use": s.ChangeDatabase(st.Name); break;
                case "raise":
                    {
                        var parts = Lexer.SplitCommas(Lexer.Tree(st.T, 0, st.T.Count));
                        if (parts.Count > 1 && parts[1].Count == 1 && int.TryParse(parts[1][0].T.Text, out var severity) && severity < 11) break;
                        int c = st.T.FindIndex(x => x.IsOp(","));
                        // Only the message argument is evaluated and thrown, so placeholders such
                        // as %s or %d stay in the text and the state and substitution arguments
                        // are ignored, while SQL Server fills the placeholders in.
                        throw new StandInException(V.Text(Eval(c < 0 ? st.T : st.T.GetRange(0, c), sc)));
                    }
            }
            return Flow.Normal;
        }

        void Assign(Scope sc, string name, object value)
        {
            if (!sc.Vars.TryGetValue(name, out var v)) throw new StandInException("Must declare the scalar variable \"" + name + "\".");
            v.Value = Typed(v.Type, value);
        }

        static object Typed(string type, object value)
        {
            if (type == null) return value ?? DBNull.Value;
            var x = V.Coerce(V.Family(type), value);
            int p = type.IndexOf('(');
            if (x is string str && p > 0 && int.TryParse(type.Substring(p + 1).TrimEnd(')', ' '), out var len) && str.Length > len) x = str.Substring(0, len);
            return x;
        }

        static List<Tok> Wrap(string before, List<Tok> middle, string after)
        {
            var l = Lexer.Lex(before);
            l.AddRange(middle);
            l.AddRange(Lexer.Lex(after));
            return l;
        }

        object Eval(List<Tok> expr, Scope sc)
        {
            var rs = Query(Wrap("SELECT", expr, ""), sc, out _);
            return rs != null && rs.Rows.Count > 0 ? rs.Rows[0][0] : DBNull.Value;
        }

        bool Condition(List<Tok> cond, Scope sc) => Convert.ToInt64(Eval(Wrap("CASE WHEN", cond, "THEN 1 ELSE 0 END"), sc)) == 1;

        void RunSql(List<Tok> toks, Scope sc)
        {
            if (toks.Count == 0) return;
            if (toks[0].Is("SELECT") && SelectAssign(toks, sc)) return;
            // Only INSERT and UPDATE statements look up a trigger, and a single definition per
            // table is read, so a DELETE never fires one, whereas SQL Server fires DELETE triggers
            // as well.
            string table = Target(toks), trigger = table == null ? null : s.Scalar("SELECT definition FROM tsql_triggers WHERE tablename = @p0", table) as string;
            var rs = Query(toks, sc, out int changes, returning: trigger != null);
            if (trigger != null) { Fire(trigger, table, rs, sc); rs = null; }
            if (toks[0].Is("DROP") && toks.Count > 2 && toks[1].Is("VIEW")) s.Exec("DELETE FROM tsql_views WHERE name = @p0", toks[toks.Count - 1].Name);
            if (rs != null && rs.Names.Length > 0) { Results.Add(rs); s.LastRowCount = rs.Rows.Count; }
            else
            {
                s.LastRowCount = changes;
                if (changes >= 0 && (toks[0].Is("INSERT") || toks[0].Is("UPDATE") || toks[0].Is("DELETE"))) Affected = Math.Max(Affected, 0) + changes;
            }
        }

        /// <summary>The table that an INSERT or UPDATE statement names, or null.</summary>
        static string Target(List<Tok> toks)
        {
            int i = toks[0].Is("UPDATE") ? 1 : !toks[0].Is("INSERT") ? -1 : toks.Count > 1 && toks[1].Is("INTO") ? 2 : 1;
            if (i < 0) return null;
            while (i + 2 < toks.Count && toks[i + 1].IsOp(".") && toks[i + 2].IsName) i += 2;
            return i < toks.Count ? toks[i].Name : null;
        }

        /// <summary>
        /// Runs a table's AFTER INSERT, UPDATE trigger once the statement has written rows (their rowids in rows), with
        /// those rows as the table inserted. Its own statements count no rows, as with SET NOCOUNT ON.
        /// </summary>
        void Fire(string definition, string table, ResultSet rows, Scope sc)
        {
            if (rows.Rows.Count == 0) return;
            s.Exec("DROP TABLE IF EXISTS temp.inserted");
            // Only the inserted table is built and no deleted table exists, so an UPDATE trigger
            // here cannot read the old values as it can in SQL Server.
            s.Exec("CREATE TEMP TABLE inserted AS SELECT * FROM [" + table + "] WHERE rowid IN (" + string.Join(",", rows.Rows.Select(r => r[0])) + ")");
            if (!s.Procs.TryGetValue(definition, out var def)) s.Procs[definition] = def = new Parser(definition).Procedure();
            int affected = Affected;
            RunList(def.Body, new Scope { Depth = sc.Depth + 1 });
            Affected = affected;
            s.Exec("DROP TABLE temp.inserted");
        }

        /// <summary>
        /// SELECT @a = expr, @b = expr FROM ...: the last row sets the variables. When an expression
        /// reads one of the variables (SELECT @s = @s + x FROM ...), the rows are taken one at a time.
        /// </summary>
        bool SelectAssign(List<Tok> toks, Scope sc)
        {
            int i = 1;
            if (i < toks.Count && (toks[i].Is("DISTINCT") || toks[i].Is("ALL"))) i++;
            if (i < toks.Count && toks[i].Is("TOP")) i += toks[i + 1].IsOp("(") ? 4 : 2;
            if (!(i + 1 < toks.Count && toks[i].Kind == TokKind.Var && toks[i + 1].IsOp("="))) return false;
            var names = new List<string>();
            var rewritten = toks.GetRange(0, i);
            int depth = 0, cases = 0;
            bool itemStart = true;
            for (; i < toks.Count; i++)
            {
                var x = toks[i];
                if (x.IsOp("(")) depth++;
                else if (x.IsOp(")")) depth--;
                else if (depth == 0 && x.Is("CASE")) cases++;
                else if (depth == 0 && cases > 0 && x.Is("END")) cases--;
                else if (depth == 0 && cases == 0 && x.Kind == TokKind.Word && (x.Is("FROM") || x.Is("WHERE") || x.Is("GROUP") || x.Is("ORDER") || x.Is("HAVING") || x.Is("UNION"))) break;
                if (itemStart)
                {
                    if (x.Kind != TokKind.Var || i + 1 >= toks.Count || !toks[i + 1].IsOp("=")) throw new StandInException("A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.");
                    names.Add(x.Text.ToLowerInvariant());
                    i++;
                    itemStart = false;
                    continue;
                }
                if (depth == 0 && cases == 0 && x.IsOp(",")) itemStart = true;
                rewritten.Add(x);
            }
            bool reads = rewritten.Any(x => x.Kind == TokKind.Var && names.Contains(x.Text.ToLowerInvariant()));
            rewritten.AddRange(toks.Skip(i));
            if (reads)
            {
                int n = 0;
                for (ResultSet one; (one = Query(rewritten, sc, out _, n)) != null && one.Rows.Count > 0; n++)
                    for (int k = 0; k < names.Count; k++) Assign(sc, names[k], one.Rows[0][k]);
                s.LastRowCount = n;
                return true;
            }
            var rs = Query(rewritten, sc, out _);
            s.LastRowCount = rs == null ? 0 : rs.Rows.Count;
            if (rs != null && rs.Rows.Count > 0)
            {
                var row = rs.Rows[rs.Rows.Count - 1];
                for (int k = 0; k < names.Count; k++) Assign(sc, names[k], row[k]);
            }
            return true;
        }

        /// <summary>
        /// Translates and runs one statement; returns its result set or null. With row, only that row (from 0) of it; with
        /// returning, the rowids that an INSERT or UPDATE wrote.
        /// </summary>
        ResultSet Query(List<Tok> toks, Scope sc, out int changes, int? row = null, bool returning = false)
        {
            Translator tr = null;
            tr = new Translator(s) { ColumnsOf = sql => Columns(sql, tr, sc) };
            var sqls = tr.Translate(toks);
            if (row != null) sqls[0] = "SELECT * FROM (" + sqls[0] + ") LIMIT 1 OFFSET " + row;
            if (returning) sqls[0] += " RETURNING rowid";
            if (tr.NeedsDatabases) s.RefreshDatabases();
            ResultSet result = null;
            changes = -1;
            foreach (var sql in sqls)
            {
                using (var cmd = Command(sql, tr, sc))
                {
                    var outer = Current;
                    Current = this;
                    try
                    {
                        using (var r = cmd.ExecuteReader())
                        {
                            if (r.FieldCount > 0 && result == null) result = Read(r);
                            changes = returning ? result.Rows.Count : r.RecordsAffected;
                        }
                    }
                    catch (SqliteException e) when (e.Message.Contains("cannot reference objects in database") && toks[0].Is("CREATE") && toks[1].Is("VIEW"))
                    {
                        s.CrossDatabaseView(toks[2].Name, sql, tr.Databases);
                    }
                    catch (SqliteException e)
                    {
                        throw new StandInException(e.Message.Replace("\r", "").Replace("\n", " ") + " [" + sql + "]", e);
                    }
                    finally
                    {
                        Current = outer;
                    }
                }
            }
            if (tr.InsertTable != null && changes > 0)
            {
                string schema = tr.InsertSchema != null ? "[" + tr.InsertSchema + "]." : tr.InsertTable.StartsWith("#") ? "temp." : "main.";
                if (s.Scalar("SELECT 1 FROM " + schema + "sqlite_master WHERE name = 'sqlite_sequence'") != null
                    && s.Scalar("SELECT 1 FROM " + schema + "sqlite_sequence WHERE name = @p0 COLLATE NOCASE", tr.InsertTable) != null)
                    sc.Identity = s.LastIdentity = Convert.ToInt32(s.Scalar("SELECT last_insert_rowid()"));
            }
            return result;
        }

        SqliteCommand Command(string sql, Translator tr, Scope sc)
        {
            var cmd = s.Db.CreateCommand();
            cmd.CommandText = sql;
            foreach (var name in tr.Vars)
            {
                object value;
                switch (name)
                {
                    case "@__identity": value = s.LastIdentity; break;
                    case "@__scope_identity": value = sc.Identity; break;
                    case "@__rowcount": value = s.LastRowCount; break;
                    case "@__trancount": value = s.TranCount; break;
                    case "@__version": value = "Microsoft SQL Server stand-in " + Session.Version + " (SQLite " + s.Db.ServerVersion + ")"; break;
                    default:
                        if (!sc.Vars.TryGetValue(name, out var v)) throw new StandInException("Must declare the scalar variable \"" + name + "\".");
                        value = v.Value;
                        break;
                }
                cmd.Parameters.Add(new SqliteParameter(name, V.ToDb(value)));
            }
            return cmd;
        }

        /// <summary>The column names of a translated query (for PIVOT).</summary>
        string[] Columns(string sql, Translator tr, Scope sc)
        {
            using (var cmd = Command("SELECT * FROM (" + sql + ") LIMIT 0", tr, sc))
            using (var r = cmd.ExecuteReader())
                return Enumerable.Range(0, r.FieldCount).Select(r.GetName).ToArray();
        }

        static ResultSet Read(SqliteDataReader r)
        {
            int n = r.FieldCount;
            var rs = new ResultSet { Names = new string[n], TypeNames = new string[n], Types = new Type[n] };
            for (int i = 0; i < n; i++)
            {
                rs.Names[i] = r.GetName(i);
                rs.TypeNames[i] = r.GetDataTypeName(i);
            }
            while (r.Read())
            {
                var row = new object[n];
                for (int i = 0; i < n; i++)
                {
                    object raw;
                    try { raw = r.GetValue(i); } catch (FormatException) { raw = DBNull.Value; } catch (InvalidCastException) { raw = DBNull.Value; }
                    try { row[i] = V.FromDb(rs.TypeNames[i], raw); } catch (StandInException) { row[i] = raw; }
                }
                rs.Rows.Add(row);
            }
            for (int i = 0; i < n; i++)
            {
                if (!string.IsNullOrEmpty(rs.TypeNames[i]))
                {
                    rs.Types[i] = V.ClrType(rs.TypeNames[i] == "INTEGER" ? "int" : V.Family(rs.TypeNames[i]));
                    rs.TypeNames[i] = rs.TypeNames[i].ToLowerInvariant();
                    continue;
                }
                // Columns with no declared SQLite type, such as computed expressions, take their
                // type from the values returned: an empty or all-null column is reported as
                // nvarchar and a mix of int and bigint values is widened to bigint, whereas SQL
                // Server fixes each column's type from the query itself.
                var types = rs.Rows.Select(row => row[i]).Where(v => !(v is DBNull)).Select(v => v.GetType()).Distinct().ToList();
                Type t = types.Count == 0 ? typeof(string) : types.Count == 1 ? types[0]
                    : types.All(x => x == typeof(int) || x == typeof(long)) ? typeof(long)
                    : types.All(x => x == typeof(int) || x == typeof(long) || x == typeof(decimal)) ? typeof(decimal) : typeof(object);
                if (types.Count > 1 && t != typeof(object)) foreach (var row in rs.Rows) if (!(row[i] is DBNull)) row[i] = Convert.ChangeType(row[i], t, CultureInfo.InvariantCulture);
                rs.Types[i] = t;
                rs.TypeNames[i] = t == typeof(int) ? "int" : t == typeof(long) ? "bigint" : t == typeof(decimal) ? "decimal" : t == typeof(DateTime) ? "datetime" : t == typeof(byte[]) ? "varbinary" : "nvarchar";
            }
            return rs;
        }

        // ---- procedures ----

        void CreateProc(St st)
        {
            s.Procs[st.Text] = new Parser(st.Text).Procedure();
            s.Exec("INSERT OR REPLACE INTO tsql_procs (name, definition) VALUES (@p0, @p1)", st.Name, st.Text);
        }

        sealed class ArgValue { public string Name, Var; public object Value; public bool Output, Default; }

        void Exec(St st, Scope sc)
        {
            var args = new List<ArgValue>();
            foreach (var a in st.Args)
            {
                var av = new ArgValue { Name = a.Name, Output = a.Output };
                var t0 = a.Value[0];
                if (t0.Kind == TokKind.Var)
                {
                    av.Var = t0.Text.ToLowerInvariant();
                    av.Value = av.Var.StartsWith("@@") ? Eval(a.Value, sc) : sc.Vars.TryGetValue(av.Var, out var v) ? v.Value : throw new StandInException("Must declare the scalar variable \"" + t0.Text + "\".");
                }
                else if (t0.Is("DEFAULT")) av.Default = true;
                else if (t0.Kind == TokKind.Word && !t0.Is("NULL")) av.Value = t0.Text;
                else if (t0.Kind == TokKind.Quoted) av.Value = t0.Name;
                else av.Value = Literal(a.Value);
                args.Add(av);
            }
            int ret = Call(st.Name, st.Db, args, sc);
            if (st.RetVar != null) Assign(sc, st.RetVar, ret);
        }

        static object Literal(List<Tok> toks)
        {
            var t = toks[toks.Count - 1];
            bool neg = toks.Count > 1 && toks[0].IsOp("-");
            switch (t.Kind)
            {
                case TokKind.Str: return t.Value;
                case TokKind.Num:
                    // A literal with an exponent, such as 1e3, becomes decimal here, while SQL
                    // Server reads it as float.
                    if (!t.Text.Contains('.') && !t.Text.Contains('e') && !t.Text.Contains('E') && long.TryParse(t.Text, out var l))
                        return l >= int.MinValue && l <= int.MaxValue ? (object)(int)(neg ? -l : l) : neg ? -l : l;
                    var d = decimal.Parse(t.Text, NumberStyles.Float, CultureInfo.InvariantCulture);
                    return neg ? -d : d;
                default: return DBNull.Value;
            }
        }

        [ThreadStatic] internal static Engine Current;

        ProcDef Definition(string name)
        {
            var text = s.Scalar("SELECT definition FROM tsql_procs WHERE name = @p0", name) as string
                ?? throw new StandInException("Could not find stored procedure '" + name + "'.");
            if (!s.Procs.TryGetValue(text, out var def)) s.Procs[text] = def = new Parser(text).Procedure();
            return def;
        }

        /// <summary>A scalar user function called from SQL (dbo.name(args)).</summary>
        internal object CallFunction(string name, object[] values)
        {
            var def = Definition(name);
            if (values.Length != def.Params.Count) throw new StandInException("An insufficient number of arguments were supplied for the function " + name + ".");
            var scope = new Scope();
            for (int i = 0; i < values.Length; i++)
            {
                scope.Vars[def.Params[i].Name] = new Var(def.Params[i].Type, DBNull.Value);
                Assign(scope, def.Params[i].Name, values[i]);
            }
            var saved = s.LastRowCount;
            RunList(def.Body, scope);
            s.LastRowCount = saved;
            return Typed(def.ReturnType, scope.Return);
        }

        /// <summary>Runs a stored procedure (or a system procedure); returns its return value.</summary>
        int Call(string name, string db, List<ArgValue> args, Scope caller)
        {
            if (SystemProcs.TryGetValue(name, out var names)) return SystemProc(name.ToLowerInvariant(), names, args);
            if (caller.Depth > 32) throw new StandInException("Maximum stored procedure nesting level exceeded (limit 32).");
            string home = s.Database;
            if (db != null && db.Length > 0) s.ChangeDatabase(db);
            try
            {
                var def = Definition(name);
                var scope = new Scope { Depth = caller.Depth + 1 };
                var bound = new Dictionary<string, ArgValue>();
                for (int i = 0; i < args.Count; i++)
                {
                    var a = args[i];
                    string pname = a.Name ?? (i < def.Params.Count ? def.Params[i].Name : throw new StandInException("Procedure or function " + name + " has too many arguments specified."));
                    if (!def.Params.Any(p => p.Name == pname)) throw new StandInException(pname + " is not a parameter for procedure " + name + ".");
                    bound[pname] = a;
                }
                foreach (var p in def.Params)
                {
                    scope.Vars[p.Name] = new Var(p.Type, DBNull.Value);
                    if (bound.TryGetValue(p.Name, out var a) && !a.Default) Assign(scope, p.Name, a.Value);
                    else if (p.Init != null) Assign(scope, p.Name, p.Init[0].Kind == TokKind.Word && !p.Init[0].Is("NULL") ? p.Init[0].Text : Literal(p.Init));
                    else throw new StandInException("Procedure or function '" + name + "' expects parameter '" + p.Name + "', which was not supplied.");
                }
                RunList(def.Body, scope);
                foreach (var p in def.Params)
                    if (p.Output && bound.TryGetValue(p.Name, out var a) && a.Output && a.Var != null) Assign(caller, a.Var, scope.Vars[p.Name].Value);
                return scope.Return == null || scope.Return is DBNull ? 0 : (int)V.Coerce("int", scope.Return);
            }
            finally
            {
                if (!home.Equals(s.Database, StringComparison.OrdinalIgnoreCase)) s.ChangeDatabase(home);
            }
        }

        int SystemProc(string name, string[] names, List<ArgValue> args)
        {
            var v = new string[names.Length];
            for (int i = 0; i < args.Count; i++)
            {
                int k = args[i].Name == null ? i : Array.IndexOf(names, args[i].Name);
                if (k < 0 || k >= v.Length) throw new StandInException("Invalid parameter for procedure " + name + ".");
                v[k] = V.Text(args[i].Value);
            }
            // sp_dboption is accepted by the table of system procedures but has no case here, so
            // it changes no option and returns 0, unlike SQL Server, where it sets a database
            // option.
            switch (name)
            {
                case "sp_addlogin": s.AddLogin(v[0], v[1], v[2]); break;
                case "sp_droplogin": s.DropLogin(v[0]); break;
                case "sp_defaultdb": s.UpdateLogin(v[0], "dbname", v[1]); break;
                // The @old argument is read but never compared with the stored password, unlike
                // SQL Server, which checks it when a login changes its own password.
                case "sp_password": s.UpdateLogin(v[2] ?? s.Login, "password", v[1]); break;
                case "sp_adduser":
                    s.AddPrincipal(v[1] ?? v[0], v[0], false);
                    if (v[2] != null) s.AddRoleMember(v[2], v[1] ?? v[0]);
                    break;
                case "sp_grantdbaccess": s.AddPrincipal(v[1] ?? v[0], v[0], false); break;
                case "sp_dropuser": case "sp_revokedbaccess": case "sp_droprole": s.DropPrincipal(v[0]); break;
                case "sp_addrole": s.AddPrincipal(v[0], null, true); break;
                case "sp_addrolemember": s.AddRoleMember(v[0], v[1]); break;
                case "sp_droprolemember": s.Exec("DELETE FROM tsql_rolemembers WHERE role = @p0 AND member = @p1", v[0], v[1]); break;
                case "xp_msver":
                    {
                        var rs = new ResultSet
                        {
                            Names = new[] { "Index", "Name", "Internal_Value", "Character_Value" },
                            TypeNames = new[] { "smallint", "nvarchar", "int", "nvarchar" },
                            Types = new[] { typeof(short), typeof(string), typeof(int), typeof(string) }
                        };
                        // Only four rows with fixed values come back, while SQL Server's xp_msver
                        // reports many more properties of the running server.
                        var info = new[] { new object[] { (short)1, "ProductName", DBNull.Value, "Microsoft SQL Server" }, new object[] { (short)2, "ProductVersion", 655410, Session.Version },
                            new object[] { (short)3, "Language", 1033, "English (United States)" }, new object[] { (short)4, "Platform", DBNull.Value, "NT INTEL X86" } };
                        rs.Rows.AddRange(info.Where(row => v[0] == null || ((string)row[1]).Equals(v[0], StringComparison.OrdinalIgnoreCase)));
                        Results.Add(rs);
                        break;
                    }
            }
            return 0;
        }

        /// <summary>A CommandType.StoredProcedure call: parameters by name; returns the return value.</summary>
        public int CallProcedure(string name, Scope scope, IEnumerable<(string name, bool output)> parameters)
        {
            var args = parameters.Select(p => new ArgValue { Name = p.name, Var = p.name, Output = p.output, Value = scope.Vars[p.name].Value }).ToList();
            var parts = name.Split('.');
            string db = parts.Length >= 3 ? parts[parts.Length - 3].Trim('[', ']') : null;
            return Call(parts[parts.Length - 1].Trim('[', ']'), db, args, scope);
        }
    }
}
