// Stand-in for SQL Server: rewrites one T-SQL statement (the subset that the code and the DDL send) into SQLite SQL.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
    sealed class Translator
    {
        static readonly HashSet<string> SystemTables = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "sysdatabases", "syslogins", "sysusers", "sysobjects", "syscolumns" };
        static readonly Dictionary<string, string> SysViews = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        { { "databases", "sysdatabases" }, { "objects", "sysobjects" }, { "tables", "sysobjects" }, { "columns", "syscolumns" },
          { "syslogins", "syslogins" }, { "server_principals", "syslogins" }, { "sysusers", "sysusers" }, { "database_principals", "sysusers" },
          { "sysobjects", "sysobjects" }, { "syscolumns", "syscolumns" }, { "sysdatabases", "sysdatabases" } };
        static readonly HashSet<string> Hints = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "NOLOCK", "ROWLOCK", "UPDLOCK", "HOLDLOCK", "READUNCOMMITTED", "READPAST", "TABLOCK", "TABLOCKX", "XLOCK", "PAGLOCK", "NOWAIT", "READCOMMITTED", "SERIALIZABLE", "REPEATABLEREAD" };
        static readonly HashSet<string> SqliteOnly = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "LIMIT", "OFFSET", "GLOB", "REGEXP", "NOTNULL", "ISNULL", "RETURNING", "INDEXED", "AUTOINCREMENT", "DEFERRABLE", "NOTHING" };
        static readonly HashSet<string> SelectEnd = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "FROM", "INTO", "WHERE", "GROUP", "ORDER", "HAVING", "UNION", "EXCEPT", "INTERSECT", "LIMIT" };
        static readonly string[] TablePlace = { "FROM", "JOIN", "INTO", "UPDATE", "TABLE", "VIEW", "DELETE" };
        static readonly HashSet<string> ColumnWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "NOT", "NULL", "CONSTRAINT", "PRIMARY", "UNIQUE", "CHECK", "REFERENCES", "COLLATE", "IDENTITY", "DEFAULT", "ROWGUIDCOL", "CLUSTERED", "NONCLUSTERED", "FOREIGN" };

        readonly Session s;
        public readonly HashSet<string> Vars = new HashSet<string>();
        public bool NeedsDatabases;
        /// <summary>The table an INSERT writes to (schema, name), for @@IDENTITY.</summary>
        public string InsertSchema, InsertTable;
        /// <summary>The other databases that the statement reaches.</summary>
        public readonly HashSet<string> Databases = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Runs a translated query and gives its column names (set by the engine, for PIVOT).</summary>
        public Func<string, string[]> ColumnsOf;

        public Translator(Session session) { s = session; }

        public List<string> Translate(List<Tok> toks) => Translate(Lexer.Tree(toks, 0, toks.Count));

        public List<string> Translate(List<Node> L)
        {
            var extra = new List<string>();
            if (L.Count == 0) return extra;
            var first = L[0];
            // TRUNCATE TABLE becomes a plain DELETE FROM, so the AUTOINCREMENT counter of an
            // identity column keeps counting, whereas SQL Server's TRUNCATE TABLE resets the
            // identity to its seed.
            if (first.Is("TRUNCATE") && L.Count > 2 && L[1].Is("TABLE")) { L.RemoveAt(1); L[0] = Node.W("DELETE"); L.Insert(1, Node.W("FROM")); }
            Level(L);
            if (first.Is("CREATE"))
            {
                int k = 1;
                while (k < L.Count && (L[k].Is("UNIQUE") || L[k].Is("CLUSTERED") || L[k].Is("NONCLUSTERED"))) k++;
                if (k < L.Count && L[k].Is("TABLE")) CreateTable(L, extra);
                else if (k < L.Count && L[k].Is("INDEX")) CreateIndex(L);
            }
            else if (first.Is("DROP") && L.Count > 2 && L[1].Is("INDEX")) DropIndex(L);
            else if (first.Is("UPDATE")) Update(L);
            else if (first.Is("DELETE") && L.Count > 1) Delete(L);
            else if (first.Is("INSERT") && L.Count > 2)
            {
                if (!L[1].Is("INTO")) L.Insert(1, Node.W("INTO"));
                int e = NameEnd(L, 2);
                InsertTable = L[e - 1].T.Name;
                InsertSchema = e - 2 > 2 ? L[2].T.Name : null;
            }
            extra.Insert(0, Lexer.Emit(L));
            return extra;
        }

        /// <summary>Index after a name such as a, schema.a or a.b.c starting at i.</summary>
        static int NameEnd(List<Node> L, int i)
        {
            int j = i + 1;
            while (j + 1 < L.Count && L[j].IsOp(".") && L[j + 1].IsName) j += 2;
            return j;
        }

        void Level(List<Node> L)
        {
            foreach (var n in L) if (n.IsGroup) Level(n.Kids);
            Names(L);
            Calls(L);
            TableHints(L);
            Top(L);
            Aliases(L);
            var p = Plus(L, 0, L.Count);
            L.Clear();
            L.AddRange(p);
            Pivot(L);
        }

        /// <summary>
        /// FROM src PIVOT (agg(v) FOR c IN ([a], [b])) AS p becomes FROM (SELECT others, agg(CASE WHEN c = 'a'
        /// THEN v END) AS [a], ... FROM src GROUP BY others) AS p, where others are src's other columns.
        /// </summary>
        void Pivot(List<Node> L)
        {
            int i = L.FindIndex(n => n.Is("PIVOT"));
            if (i < 0 || i + 1 >= L.Count || !L[i + 1].IsGroup) return;
            int from = L.FindLastIndex(i, n => n.Is("FROM")), select = L.FindLastIndex(from, n => n.Is("SELECT"));
            var spec = L[i + 1].Kids;
            int f = spec.FindIndex(n => n.Is("FOR"));
            if (from < 0 || f != 2 || !spec[1].IsGroup || f + 3 >= spec.Count || !spec[f + 2].Is("IN")) throw new StandInException("Incorrect syntax near 'PIVOT'.");
            string agg = spec[0].T.Text, value = Lexer.Emit(spec[1].Kids).Trim(), column = spec[f + 1].T.Name;
            string source = Lexer.Emit(L.GetRange(from + 1, i - from - 1));
            string with = L[0].Is("WITH") && select > 0 ? Lexer.Emit(L.GetRange(0, select)) : "";
            var others = ColumnsOf(with + " SELECT * FROM " + source)
                .Where(c => !c.Equals(column, StringComparison.OrdinalIgnoreCase) && !c.Equals(value.Trim('[', ']'), StringComparison.OrdinalIgnoreCase))
                .Select(c => "[" + c + "]").ToList();
            var cells = Lexer.SplitCommas(spec[f + 3].Kids).Select(k => k[0].T.Name)
                .Select(c => agg + "(CASE WHEN [" + column + "] = '" + c.Replace("'", "''") + "' THEN " + value + " END) AS [" + c + "]");
            string sql = "(SELECT " + string.Join(", ", others.Concat(cells)) + " FROM " + source
                + (others.Count > 0 ? " GROUP BY " + string.Join(", ", others) : "") + ")";
            var toks = Lexer.Lex(sql);
            L.RemoveRange(from + 1, i + 1 - from);
            L.InsertRange(from + 1, Lexer.Tree(toks, 0, toks.Count));
        }

        void Names(List<Node> L)
        {
            for (int i = 0; i < L.Count; i++)
            {
                var n = L[i];
                if (n.IsGroup) continue;
                var t = n.T;
                bool afterDot = i > 0 && L[i - 1].IsOp(".");
                if (t.Kind == TokKind.Var) { L[i] = Variable(t); continue; }
                if (t.Kind == TokKind.Str)
                {
                    var d = V.NormalizeDateLiteral(t.Value);
                    if (d != null) L[i] = new Node(new Tok(TokKind.Str, "'" + d + "'", t.Space));
                    continue;
                }
                if (!(t.Kind == TokKind.Word || t.Kind == TokKind.Quoted) || afterDot) continue;
                bool dot1 = i + 1 < L.Count && L[i + 1].IsOp(".");
                int parts = !dot1 ? 0
                    : i + 3 < L.Count && L[i + 2].IsOp(".") && L[i + 3].IsName ? 4
                    : i + 4 < L.Count && L[i + 2].IsName && L[i + 2].T.Name.Equals("dbo", StringComparison.OrdinalIgnoreCase) && L[i + 3].IsOp(".") && L[i + 4].IsName ? 5 : 0;
                if (parts > 0)
                {
                    var last = L[i + parts - 1].T;
                    var refNodes = TableRef(t.Name, new Tok(last.Kind, last.Text, t.Space), L, i + parts);
                    L.RemoveRange(i, parts);
                    L.InsertRange(i, refNodes);
                    i += refNodes.Count - 1;
                    continue;
                }
                if (dot1 && i + 2 < L.Count && L[i + 2].IsName && (t.Name.Equals("dbo", StringComparison.OrdinalIgnoreCase) || (t.Name.Equals("sys", StringComparison.OrdinalIgnoreCase) && SysViews.ContainsKey(L[i + 2].T.Name))))
                {
                    var name = new Tok(L[i + 2].T.Kind, L[i + 2].T.Text, t.Space);
                    bool call = i + 3 < L.Count && L[i + 3].IsGroup && !(i > 0 && (L[i - 1].Is("INTO") || L[i - 1].Is("TABLE") || L[i - 1].Is("ON") || L[i - 1].Is("REFERENCES")));
                    L.RemoveRange(i, 3);
                    if (call)
                    {
                        var kids = L[i].Kids;
                        if (kids.Count > 0) kids.Insert(0, Node.O(","));
                        kids.Insert(0, Node.S(name.Name));
                        L.Insert(i, new Node(new Tok(TokKind.Word, "TSQL_UDF", t.Space)));
                        continue;
                    }
                    if (t.Name.Equals("sys", StringComparison.OrdinalIgnoreCase)) name = new Tok(TokKind.Word, SysViews[name.Name], t.Space);
                    L.Insert(i, new Node(name));
                    i--;
                    continue;
                }
                if (dot1 && i + 2 < L.Count && L[i + 2].IsName && !(i + 3 < L.Count && L[i + 3].IsOp(".")) && i > 0 && TablePlace.Any(L[i - 1].Is))
                {
                    // schema.table (a schema other than dbo) names one table "schema.table"
                    var merged = new Tok(TokKind.Quoted, "[" + t.Name + "." + L[i + 2].T.Name + "]", t.Space);
                    L.RemoveRange(i, 3);
                    L.Insert(i, new Node(merged));
                    continue;
                }
                if (!dot1 && t.Kind == TokKind.Word && SystemTables.Contains(t.Text))
                {
                    var refNodes = TableRef(null, t, L, i + 1);
                    L.RemoveAt(i);
                    L.InsertRange(i, refNodes);
                    i += refNodes.Count - 1;
                    continue;
                }
                if (t.Kind == TokKind.Word && (t.Text.StartsWith("#") || (SqliteOnly.Contains(t.Text) && !(i + 1 < L.Count && L[i + 1].IsGroup))))
                    L[i] = new Node(new Tok(TokKind.Quoted, "[" + t.Text + "]", t.Space));
                else if (t.Is("CURRENT_TIMESTAMP"))
                {
                    L[i] = new Node(new Tok(TokKind.Word, "GETDATE", t.Space));
                    L.Insert(i + 1, Node.G(new List<Node>()));
                }
            }
        }

        Node Variable(Tok t)
        {
            string name = t.Text.ToLowerInvariant();
            if (name.StartsWith("@@"))
            {
                switch (name)
                {
                    case "@@identity": name = "@__identity"; break;
                    case "@@rowcount": name = "@__rowcount"; break;
                    case "@@trancount": name = "@__trancount"; break;
                    case "@@version": name = "@__version"; break;
                    // @@ERROR always gives 0 here, while SQL Server gives the error number of the
                    // previous statement; @@SPID is fixed at 51 and @@FETCH_STATUS at -1 rather
                    // than following the session and the last FETCH.
                    case "@@error": return new Node(new Tok(TokKind.Num, "0", t.Space));
                    case "@@spid": return new Node(new Tok(TokKind.Num, "51", t.Space));
                    case "@@fetch_status": return new Node(new Tok(TokKind.Num, "-1", t.Space));
                    case "@@datefirst": return new Node(new Tok(TokKind.Num, "7", t.Space));
                    case "@@servername": return new Node(new Tok(TokKind.Str, "'" + s.ServerName.Replace("'", "''") + "'", t.Space));
                    default: throw new StandInException("Unknown system variable " + t.Text + ".");
                }
            }
            Vars.Add(name);
            return new Node(new Tok(TokKind.Var, name, t.Space));
        }

        /// <summary>A table of database db (null: the current one), or a system table as a sub-query.</summary>
        List<Node> TableRef(string db, Tok table, List<Node> L, int next)
        {
            string schema = db == null ? null : s.SchemaFor(db);
            if (schema != null && schema != "temp") Databases.Add(schema);
            var result = new List<Node>();
            if (table.Kind == TokKind.Word && SystemTables.Contains(table.Text))
            {
                string sql = s.SystemTable(table.Text.ToLowerInvariant(), schema ?? "main");
                if (table.Text.Equals("sysdatabases", StringComparison.OrdinalIgnoreCase)) NeedsDatabases = true;
                var toks = Lexer.Lex(sql);
                var g = Node.G(Lexer.Tree(toks, 0, toks.Count));
                g.T = new Tok(TokKind.Op, "(", table.Space);
                result.Add(g);
                bool aliased = next < L.Count && (L[next].Is("AS") || L[next].IsName);
                if (!aliased) { result.Add(Node.W("AS")); result.Add(Node.W(table.Text)); }
                return result;
            }
            var name = table.Text.StartsWith("#") ? new Tok(TokKind.Quoted, "[" + table.Text + "]", table.Space) : new Tok(table.Kind, table.Text, table.Space);
            if (schema != null)
            {
                result.Add(new Node(new Tok(TokKind.Quoted, "[" + schema + "]", table.Space)));
                result.Add(new Node(new Tok(TokKind.Op, ".", false)));
                name.Space = false;
            }
            result.Add(new Node(name));
            return result;
        }

        void Calls(List<Node> L)
        {
            for (int i = 0; i + 1 < L.Count; i++)
            {
                var n = L[i];
                if (n.IsGroup || n.T.Kind != TokKind.Word || !L[i + 1].IsGroup || (i > 0 && L[i - 1].IsOp("."))) continue;
                var kids = L[i + 1].Kids;
                string up = n.T.Text.ToUpperInvariant();
                switch (up)
                {
                    case "ISNULL": Rename(L, i, "ifnull"); break;
                    case "LEFT": case "RIGHT": Rename(L, i, "TSQL_" + up); break;
                    case "SUBSTRING": Rename(L, i, "substr"); break;
                    case "DATALENGTH": Rename(L, i, "length"); break;
                    case "SCOPE_IDENTITY":
                        L.RemoveAt(i + 1);
                        L[i] = new Node(new Tok(TokKind.Var, "@__scope_identity", n.T.Space));
                        Vars.Add("@__scope_identity");
                        break;
                    case "DATEADD": case "DATEDIFF": case "DATEPART":
                        if (kids.Count > 0 && kids[0].T.Kind == TokKind.Word && !kids[0].IsGroup) kids[0] = Node.S(kids[0].T.Text);
                        break;
                    case "CONVERT":
                        {
                            int c = kids.FindIndex(k => k.IsOp(","));
                            if (c < 0) throw new StandInException("CONVERT needs a type and a value.");
                            var type = Node.S(Lexer.Emit(kids.GetRange(0, c)).Trim());
                            kids.RemoveRange(0, c);
                            kids.Insert(0, type);
                            Rename(L, i, "TSQL_CONVERT");
                            break;
                        }
                    case "CAST":
                        {
                            int a = kids.FindLastIndex(k => k.Is("AS"));
                            if (a < 0) throw new StandInException("CAST needs AS.");
                            var type = Node.S(Lexer.Emit(kids.GetRange(a + 1, kids.Count - a - 1)).Trim());
                            kids.RemoveRange(a, kids.Count - a);
                            kids.Insert(0, Node.O(","));
                            kids.Insert(0, type);
                            Rename(L, i, "TSQL_CONVERT");
                            break;
                        }
                    // These three always become the literal 1 and their arguments are dropped,
                    // whatever the role, group or database, whereas SQL Server checks the caller's
                    // actual membership or access.
                    case "IS_SRVROLEMEMBER": case "IS_MEMBER": case "HAS_DBACCESS":
                        Literal(L, i, new Tok(TokKind.Num, "1"));
                        break;
                    case "SERVERPROPERTY":
                        {
                            var v = s.ServerProperty(kids.Count > 0 ? kids[0].T.Value : "");
                            Literal(L, i, v != null && v.All(char.IsDigit) ? new Tok(TokKind.Num, v) : Str(v));
                        }
                        break;
                    case "DB_NAME":
                        if (kids.Count == 0) Literal(L, i, Str(s.Database));
                        break;
                    // All three become the session's login, and any argument is dropped; in SQL
                    // Server USER_NAME gives the database user, which can differ from the login
                    // (sa, for instance, is dbo inside a database).
                    case "USER_NAME": case "SUSER_SNAME": case "SUSER_NAME":
                        Literal(L, i, Str(s.Login));
                        break;
                    case "HOST_NAME":
                        Literal(L, i, Str(System.Environment.MachineName));
                        break;
                }
            }
        }

        static Tok Str(string v) => v == null ? new Tok(TokKind.Word, "NULL") : new Tok(TokKind.Str, "'" + v.Replace("'", "''") + "'");
        static void Rename(List<Node> L, int i, string name) => L[i] = new Node(new Tok(TokKind.Word, name, L[i].T.Space));
        static void Literal(List<Node> L, int i, Tok t) { t.Space = L[i].T.Space; L.RemoveAt(i + 1); L[i] = new Node(t); }

        static void TableHints(List<Node> L)
        {
            for (int i = 0; i < L.Count; i++)
            {
                if (!L[i].IsGroup || L[i].Kids.Count == 0 || !L[i].Kids.All(k => k.IsOp(",") || (!k.IsGroup && Hints.Contains(k.T.Text)))) continue;
                // Table hints are removed with no effect on locking or isolation, whereas SQL
                // Server honours them, for example reading uncommitted rows under NOLOCK or taking
                // exclusive locks under XLOCK.
                if (i > 0 && L[i - 1].Is("WITH")) { L.RemoveRange(i - 1, 2); i -= 2; }
                else if (i > 0 && L[i - 1].IsName) { L.RemoveAt(i); i--; }
            }
        }

        static void Top(List<Node> L)
        {
            for (int i = 1; i + 1 < L.Count; i++)
            {
                if (!L[i].Is("TOP") || !(L[i - 1].Is("SELECT") || L[i - 1].Is("DISTINCT") || L[i - 1].Is("ALL"))) continue;
                var count = L[i + 1];
                L.RemoveRange(i, 2);
                // TOP ... PERCENT throws here, while SQL Server accepts it and returns that share
                // of the rows.
                if (i < L.Count && L[i].Is("PERCENT")) throw new StandInException("TOP ... PERCENT is not supported.");
                count.T = new Tok(count.T.Kind, count.T.Text, true);
                L.Add(Node.W("LIMIT"));
                L.Add(count);
            }
        }

        /// <summary>Select-list items written alias = expr become expr AS alias.</summary>
        static void Aliases(List<Node> L)
        {
            for (int i = 0; i < L.Count; i++)
            {
                if (!L[i].Is("SELECT")) continue;
                int k = i + 1;
                if (k < L.Count && (L[k].Is("DISTINCT") || L[k].Is("ALL"))) k++;
                while (k < L.Count)
                {
                    int e = k;
                    while (e < L.Count && !L[e].IsOp(",") && !(L[e].Kids == null && L[e].T.Kind == TokKind.Word && SelectEnd.Contains(L[e].T.Text))) e++;
                    if (e - k >= 3 && (L[k].IsName || L[k].T.Kind == TokKind.Str) && !L[k].IsGroup && L[k + 1].IsOp("="))
                    {
                        var alias = L[k];
                        L.RemoveRange(k, 2);
                        e -= 2;
                        L.Insert(e, Node.W("AS"));
                        L.Insert(e + 1, alias);
                        alias.T.Space = true;
                        e += 2;
                    }
                    if (e >= L.Count || !L[e].IsOp(",")) break;
                    k = e + 1;
                }
            }
        }

        // T-SQL '+' adds numbers and joins strings: each additive chain becomes TSQL_ADD calls.
        List<Node> Plus(List<Node> L, int from, int to)
        {
            var outp = new List<Node>();
            int i = from;
            while (i < to)
            {
                int e = Operand(L, i, to);
                if (e < 0) { outp.Add(L[i]); i++; continue; }
                var acc = CaseFix(L, i, e);
                int j = e;
                while (j < to && (L[j].IsOp("+") || L[j].IsOp("-")))
                {
                    int e2 = Operand(L, j + 1, to);
                    if (e2 < 0) break;
                    var right = CaseFix(L, j + 1, e2);
                    if (L[j].IsOp("+"))
                    {
                        var call = new Node(new Tok(TokKind.Word, "TSQL_ADD", acc[0].T.Space));
                        var kids = new List<Node>(acc) { Node.O(",") };
                        kids.AddRange(right);
                        var g = Node.G(kids);
                        g.T.Space = false;
                        acc = new List<Node> { call, g };
                    }
                    else
                    {
                        acc.Add(L[j]);
                        acc.AddRange(right);
                    }
                    j = e2;
                }
                outp.AddRange(acc);
                i = j;
            }
            return outp;
        }

        List<Node> CaseFix(List<Node> L, int from, int to)
        {
            var outp = new List<Node>();
            for (int i = from; i < to; i++)
            {
                if (L[i].Is("CASE"))
                {
                    int end = CaseEnd(L, i, to);
                    outp.Add(L[i]);
                    outp.AddRange(Plus(L, i + 1, end));
                    outp.Add(L[end]);
                    i = end;
                }
                else outp.Add(L[i]);
            }
            return outp;
        }

        static int CaseEnd(List<Node> L, int i, int to)
        {
            int depth = 0;
            for (int j = i; j < to; j++)
            {
                if (L[j].Is("CASE")) depth++;
                else if (L[j].Is("END") && --depth == 0) return j;
            }
            throw new StandInException("CASE without END.");
        }

        static readonly HashSet<string> MulOps = new HashSet<string> { "*", "/", "%", "||", "&", "|", "^" };

        static int Operand(List<Node> L, int i, int to)
        {
            int j = i;
            while (true)
            {
                while (j < to && (L[j].IsOp("-") || L[j].IsOp("+") || L[j].IsOp("~"))) j++;
                int e = Primary(L, j, to);
                if (e < 0) return -1;
                j = e;
                if (j < to && !L[j].IsGroup && L[j].T.Kind == TokKind.Op && MulOps.Contains(L[j].T.Text)) { j++; continue; }
                return j;
            }
        }

        static int Primary(List<Node> L, int i, int to)
        {
            if (i >= to) return -1;
            var n = L[i];
            if (n.IsGroup) return i + 1;
            var t = n.T;
            switch (t.Kind)
            {
                case TokKind.Str: case TokKind.Num: case TokKind.Var: case TokKind.Blob: return i + 1;
                case TokKind.Op: return -1;
            }
            if (t.Is("NULL")) return i + 1;
            if (t.Is("CASE")) return CaseEnd(L, i, to) + 1;
            if (!t.IsName) return -1;
            int j = i + 1;
            while (j + 1 < to && L[j].IsOp(".") && (L[j + 1].IsName || L[j + 1].IsOp("*"))) j += 2;
            if (j < to && L[j].IsGroup) j++;
            return j;
        }

        // ---- statements ----

        void CreateTable(List<Node> L, List<string> extra)
        {
            int g = L.FindIndex(n => n.IsGroup);
            int t = L.FindIndex(n => n.Is("TABLE"));
            var nameNodes = L.GetRange(t + 1, g - t - 1);
            string table = nameNodes[nameNodes.Count - 1].T.Name;
            string schema = nameNodes.Count > 1 ? nameNodes[0].T.Name : null;
            bool temp = table.StartsWith("#");
            var items = Lexer.SplitCommas(L[g].Kids);
            var identity = items.FirstOrDefault(it => it.Count > 1 && it.Any(n => n.Is("IDENTITY")));
            string idCol = identity?[0].T.Name;
            var outItems = new List<List<Node>>();
            foreach (var it in items)
            {
                if (it.Count == 0) continue;
                int k = 0;
                if (it[0].Is("CONSTRAINT")) k = 2;
                if (k < it.Count && (it[k].Is("PRIMARY") || it[k].Is("UNIQUE") || it[k].Is("FOREIGN") || it[k].Is("CHECK")))
                {
                    // FOREIGN KEY and CHECK table constraints are dropped here, so they are never
                    // enforced, unlike in SQL Server, which rejects rows that break them.
                    if (it[k].Is("FOREIGN") || it[k].Is("CHECK")) continue;
                    var cols = it.FirstOrDefault(n => n.IsGroup);
                    var colNames = cols.Kids.Where(n => n.IsName).Select(n => n.T.Name).ToList();
                    if (idCol != null && it[k].Is("PRIMARY") && colNames.Count == 1 && colNames[0].Equals(idCol, StringComparison.OrdinalIgnoreCase)) continue;
                    var o = new List<Node>();
                    if (idCol != null || it[k].Is("UNIQUE")) o.Add(Node.W("UNIQUE"));
                    else { o.Add(Node.W("PRIMARY")); o.Add(Node.W("KEY")); }
                    o.Add(Node.G(cols.Kids.Where(n => !n.Is("ASC") && !n.Is("DESC")).ToList()));
                    outItems.Add(o);
                    continue;
                }
                outItems.Add(Column(it, it == identity, idCol != null, table, schema ?? (temp ? "temp" : null), extra));
            }
            // SQL Server stores any non-zero value written to a bit column as 1
            var bits = items.Where(it => it.Count > 1 && !it[1].IsGroup && V.Family(it[1].T.Name) == "bit").Select(it => "[" + it[0].T.Name + "]").ToList();
            foreach (var ev in bits.Count > 0 ? new[] { "INSERT", "UPDATE" } : new string[0])
                extra.Add("CREATE TRIGGER " + ((schema ?? (temp ? "temp" : null)) is string sch ? "[" + sch + "]." : "") + "[" + table + "$bit" + ev + "] AFTER " + ev
                    + " ON [" + table + "] WHEN " + string.Join(" OR ", bits.Select(b => "NEW." + b + " NOT IN (0, 1)")) + " BEGIN UPDATE [" + table + "] SET "
                    + string.Join(", ", bits.Select(b => b + " = TSQL_CONVERT('bit', " + b + ")")) + " WHERE rowid = NEW.rowid; END");
            var head = L.GetRange(0, g);
            if (temp && !head.Any(n => n.Is("TEMP"))) head.Insert(1, Node.W("TEMP"));
            var body = new List<Node>();
            for (int i = 0; i < outItems.Count; i++)
            {
                if (i > 0) body.Add(Node.O(","));
                body.AddRange(outItems[i]);
            }
            L.Clear();
            L.AddRange(head);
            L.Add(Node.G(body));
        }

        static List<Node> Column(List<Node> it, bool isIdentity, bool tableHasIdentity, string table, string schema, List<string> extra)
        {
            var o = new List<Node> { it[0] };
            if (isIdentity)
            {
                o.AddRange(new[] { Node.W("INTEGER"), Node.W("PRIMARY"), Node.W("KEY"), Node.W("AUTOINCREMENT") });
                int id = it.FindIndex(n => n.Is("IDENTITY"));
                // Only the seed of IDENTITY(seed, increment) is used; the increment is ignored and
                // AUTOINCREMENT always steps by 1, whereas SQL Server steps by the given
                // increment.
                if (id + 1 < it.Count && it[id + 1].IsGroup && it[id + 1].Kids.Count > 0 && long.TryParse(it[id + 1].Kids[0].T.Text, out var seed) && seed != 1)
                    extra.Add("INSERT INTO " + (schema != null ? "[" + schema + "]." : "") + "sqlite_sequence (name, seq) VALUES ('" + table.Replace("'", "''") + "', " + (seed - 1) + ")");
                return o;
            }
            int i = 1;
            string family = null;
            if (i < it.Count && !it[i].IsGroup && !ColumnWords.Contains(it[i].T.Text))
            {
                string type = it[i].T.Name;
                family = V.Family(type);
                o.Add(new Node(new Tok(TokKind.Word, type)));
                i++;
                if (i < it.Count && it[i].IsGroup)
                {
                    if (!it[i].Kids.Any(n => n.Is("max"))) o.Add(it[i]);
                    i++;
                }
            }
            bool collated = false;
            for (; i < it.Count; i++)
            {
                var n = it[i];
                if (n.Is("CLUSTERED") || n.Is("NONCLUSTERED") || n.Is("ROWGUIDCOL")) continue;
                if (n.Is("PRIMARY") && tableHasIdentity) { o.Add(Node.W("UNIQUE")); i++; continue; }
                // Column-level CHECK and REFERENCES clauses are skipped along with their
                // parenthesised or dotted operands, so they are not enforced here, while SQL
                // Server enforces them.
                if (n.Is("CHECK") || n.Is("REFERENCES"))
                {
                    i++;
                    while (i + 1 < it.Count && (it[i + 1].IsGroup || it[i + 1].IsOp("."))) i++;
                    continue;
                }
                if (n.Is("COLLATE")) { o.Add(n); o.Add(Node.W("TSQL")); collated = true; i++; continue; }
                if (n.Is("DEFAULT"))
                {
                    o.Add(n);
                    int e = i + 1;
                    while (e < it.Count && (it[e].IsGroup || !ColumnWords.Contains(it[e].T.Text))) e++;
                    var expr = it.GetRange(i + 1, e - i - 1);
                    if (expr.Count == 1 && expr[0].IsGroup) o.Add(expr[0]);
                    else
                    {
                        if (expr.Count > 0) expr[0].T.Space = false;
                        o.Add(Node.G(expr));
                    }
                    i = e - 1;
                    continue;
                }
                o.Add(n);
            }
            if (family == "string" && !collated) { o.Add(Node.W("COLLATE")); o.Add(Node.W("TSQL")); }
            return o;
        }

        static void CreateIndex(List<Node> L)
        {
            int x = L.FindIndex(n => n.Is("INDEX"));
            int on = L.FindIndex(x, n => n.Is("ON"));
            int g = L.FindIndex(on, n => n.IsGroup);
            string index = L[x + 1].T.Name;
            var tableNodes = L.GetRange(on + 1, g - on - 1);
            string table = tableNodes[tableNodes.Count - 1].T.Name;
            var o = new List<Node> { Node.W("CREATE") };
            if (L.Take(x).Any(n => n.Is("UNIQUE"))) o.Add(Node.W("UNIQUE"));
            o.Add(Node.W("INDEX"));
            if (tableNodes.Count > 1) { o.Add(tableNodes[0]); o.Add(new Node(new Tok(TokKind.Op, ".", false))); }
            o.Add(new Node(new Tok(TokKind.Quoted, "[" + table + "$" + index + "]", tableNodes.Count == 1)));
            o.Add(Node.W("ON"));
            o.Add(new Node(new Tok(TokKind.Quoted, "[" + table + "]")));
            o.Add(L[g]);
            L.Clear();
            L.AddRange(o);
        }

        static void DropIndex(List<Node> L)
        {
            // DROP INDEX table.index  or  DROP INDEX index ON table
            string table, index;
            int on = L.FindIndex(n => n.Is("ON"));
            if (on > 0) { index = L[on - 1].T.Name; table = L[L.Count - 1].T.Name; }
            else { index = L[L.Count - 1].T.Name; table = L[L.Count - 3].T.Name; }
            L.Clear();
            // IF EXISTS makes dropping an index that does not exist a silent no-op here, whereas
            // SQL Server raises an error for a missing index.
            L.AddRange(new[] { Node.W("DROP"), Node.W("INDEX"), Node.W("IF"), Node.W("EXISTS"), new Node(new Tok(TokKind.Quoted, "[" + table + "$" + index + "]")) });
        }

        static int FindWord(List<Node> L, string word, int from) => L.FindIndex(from, n => n.Is(word));

        /// <summary>The table source in a FROM list whose alias (or name) is target: its table nodes and the name to refer to it by.</summary>
        static bool FindSource(List<Node> L, int from, int to, string target, out List<Node> table, out string alias)
        {
            table = null; alias = null;
            for (int i = from; i < to; i++)
            {
                bool start = i == from || L[i - 1].Is("JOIN") || L[i - 1].IsOp(",");
                if (!start || !L[i].IsName) continue;
                int e = NameEnd(L, i);
                string name = L[e - 1].T.Name, a = null;
                if (e < to && L[e].Is("AS") && e + 1 < to) a = L[e + 1].T.Name;
                else if (e < to && L[e].IsName) a = L[e].T.Name;
                if ((a ?? name).Equals(target, StringComparison.OrdinalIgnoreCase))
                {
                    table = L.GetRange(i, e - i);
                    alias = a ?? name;
                    return true;
                }
            }
            return false;
        }

        static void Update(List<Node> L)
        {
            int set = FindWord(L, "SET", 1);
            if (set < 0) return;
            for (int k = set + 1; k + 3 < L.Count; k++)
            {
                bool itemStart = k == set + 1 || L[k - 1].IsOp(",");
                if (itemStart && L[k].IsName && L[k + 1].IsOp(".") && L[k + 2].IsName && L[k + 3].IsOp("=")) L.RemoveRange(k, 2);
            }
            int from = FindWord(L, "FROM", set);
            if (from < 0) return;
            int where = FindWord(L, "WHERE", from);
            int fromEnd = where < 0 ? L.Count : where;
            string target = L[set - 1].T.Name;
            if (!FindSource(L, from + 1, fromEnd, target, out var table, out var alias)) return;
            // SQLite's UPDATE ... FROM hides the rowid of the FROM tables, so each value comes from a correlated sub-query.
            var source = L.GetRange(from, L.Count - from);
            var match = Lexer.Tree(Lexer.Lex("[" + alias + "].rowid = __u.rowid"), 0, 7);
            if (where >= 0) { match.Add(Node.W("AND")); match.Add(Node.G(L.GetRange(where + 1, L.Count - where - 1))); }
            var o = new List<Node> { L[0] };
            o.AddRange(table.Select(n => n.IsGroup ? n : new Node(n.T)));
            o.Add(Node.W("AS"));
            o.Add(Node.W("__u"));
            o.Add(Node.W("SET"));
            foreach (var item in Lexer.SplitCommas(L.GetRange(set + 1, from - set - 1)))
            {
                if (o.Count > 5) o.Add(Node.O(","));
                o.AddRange(item.Take(2));
                var value = item.Skip(2).ToList();
                if (value.Count == 1 && !value[0].IsGroup && !value[0].IsName) { o.Add(value[0]); continue; }
                var sub = new List<Node> { Node.W("SELECT") };
                sub.AddRange(value);
                sub.AddRange(source.Take(fromEnd - from));
                sub.Add(Node.W("WHERE"));
                sub.AddRange(match);
                o.Add(Node.G(sub));
            }
            o.Add(Node.W("WHERE"));
            o.Add(Node.W("__u.rowid"));
            o.Add(Node.W("IN"));
            var ids = new List<Node> { Node.W("SELECT"), Node.W("[" + alias + "].rowid") };
            ids.AddRange(source);
            o.Add(Node.G(ids));
            L.Clear();
            L.AddRange(o);
        }

        static void Delete(List<Node> L)
        {
            int t = L[1].Is("FROM") ? 2 : 1;
            int e = NameEnd(L, t);
            int from2 = e < L.Count && L[e].Is("FROM") ? e : -1;
            if (from2 < 0)
            {
                if (t == 1) L.Insert(1, Node.W("FROM"));
                return;
            }
            string target = L[e - 1].T.Name;
            int where = FindWord(L, "WHERE", from2);
            int fromEnd = where < 0 ? L.Count : where;
            if (!FindSource(L, from2 + 1, fromEnd, target, out var table, out var alias)) { table = L.GetRange(t, e - t); alias = target; }
            var sub = new List<Node> { Node.W("SELECT") };
            sub.AddRange(Lexer.Tree(Lexer.Lex("[" + alias + "].rowid"), 0, 3));
            sub.AddRange(L.GetRange(from2, L.Count - from2));
            var o = new List<Node> { Node.W("DELETE"), Node.W("FROM") };
            o.AddRange(table.Select(n => n.IsGroup ? n : new Node(n.T)));
            o.Add(Node.W("WHERE"));
            o.Add(Node.W("rowid"));
            o.Add(Node.W("IN"));
            o.Add(Node.G(sub));
            L.Clear();
            L.AddRange(o);
        }
    }
}
