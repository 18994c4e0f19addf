// Stand-in for SQL Server: splits a T-SQL batch into statements and control flow (IF, WHILE, BEGIN/END, DECLARE, SET, EXEC ...).
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
    sealed class St
    {
        public string K;               // sql, block, if, while, declare, set, return, exec, execsql, begintran, commit, rollback,
                                       // proc, trigger, createdb, dropdb, dropproc, use, raise, break, continue, noop
        public List<Tok> T;            // statement, condition or expression tokens
        public List<St> Body;
        public St Then, Else;
        public string Name, Db, RetVar, Text, Table;
        public bool Compound;
        public List<Decl> Decls;
        public List<Arg> Args;
    }

    sealed class Decl { public string Name, Type; public List<Tok> Init; public bool Output; }

    sealed class Arg { public string Name; public List<Tok> Value; public bool Output; }

    sealed class ProcDef { public string Name, ReturnType; public List<Decl> Params; public List<St> Body; }

    sealed class Parser
    {
        static readonly HashSet<string> Starters = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT","INSERT","UPDATE","DELETE","DECLARE","SET","IF","ELSE","WHILE","BEGIN","END","RETURN","EXEC","EXECUTE","CREATE",
            "DROP","ALTER","GRANT","REVOKE","DENY","PRINT","RAISERROR","TRUNCATE","COMMIT","ROLLBACK","USE","BREAK","CONTINUE","CHECKPOINT"
        };

        readonly string text;
        readonly List<Tok> t;
        int p;

        public Parser(string sql) { text = sql; t = TableVariables(Lexer.Lex(sql)); }

        /// <summary>DECLARE @t TABLE (...) becomes a temporary table #@t, dropped first so that each batch starts it empty.</summary>
        static List<Tok> TableVariables(List<Tok> t)
        {
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i + 2 < t.Count; i++)
                if (t[i].Is("DECLARE") && t[i + 1].Kind == TokKind.Var && t[i + 2].Is("TABLE")) names.Add(t[i + 1].Text);
            if (names.Count == 0) return t;
            var o = new List<Tok>();
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].Kind == TokKind.Var && names.Contains(t[i].Text))
                {
                    string table = "#" + t[i].Text.Substring(1);
                    if (i > 0 && t[i - 1].Is("DECLARE"))
                    {
                        o.RemoveAt(o.Count - 1);
                        o.AddRange(Lexer.Lex("DROP TABLE IF EXISTS " + table + "; CREATE TABLE"));
                        i++;
                    }
                    o.Add(new Tok(TokKind.Word, table));
                }
                else o.Add(t[i]);
            }
            return o;
        }

        bool At(string w) => p < t.Count && t[p].Is(w);
        bool AtOp(string o) => p < t.Count && t[p].IsOp(o);
        bool Starter(int i) => i < t.Count && t[i].Kind == TokKind.Word && Starters.Contains(t[i].Text);
        Exception Error() => new StandInException("Incorrect syntax near '" + (p < t.Count ? t[p].Text : "end of batch") + "'.");

        public List<St> Batch()
        {
            var list = new List<St>();
            while (p < t.Count)
            {
                if (AtOp(";")) { p++; continue; }
                if (list.Count == 0 && (t[p].Kind == TokKind.Word || t[p].Kind == TokKind.Quoted) && !Starter(p) && !t[p].Is("WITH")) list.Add(Exec(false));
                else list.Add(Statement());
            }
            return list;
        }

        St Statement()
        {
            while (AtOp(";")) p++;
            if (p >= t.Count) throw Error();
            var tk = t[p];
            if (tk.IsOp("("))
            {
                int close = Close(p);
                var st = new St { K = "sql", T = t.GetRange(p + 1, close - p - 1) };
                p = close + 1;
                return st;
            }
            switch (tk.Kind == TokKind.Word ? tk.Text.ToUpperInvariant() : "")
            {
                case "BEGIN":
                    p++;
                    if (At("TRAN") || At("TRANSACTION")) { p++; SkipName(); return new St { K = "begintran" }; }
                    // BEGIN TRY and BEGIN CATCH give a syntax error in this stub, whereas SQL
                    // Server accepts TRY...CATCH blocks.
                    if (At("TRY") || At("CATCH")) throw Error();
                    var block = new St { K = "block", Body = new List<St>() };
                    while (true)
                    {
                        while (AtOp(";")) p++;
                        if (p >= t.Count) throw new StandInException("BEGIN without END.");
                        if (At("END")) { p++; break; }
                        block.Body.Add(Statement());
                    }
                    return block;
                case "COMMIT":
                case "ROLLBACK":
                    p++;
                    if (At("TRAN") || At("TRANSACTION") || At("WORK")) p++;
                    SkipName();
                    return new St { K = tk.Text.ToLowerInvariant() };
                case "IF":
                    {
                        p++;
                        var st = new St { K = "if", T = Expr(true) };
                        st.Then = Statement();
                        int save = p;
                        while (AtOp(";")) p++;
                        if (At("ELSE")) { p++; st.Else = Statement(); }
                        else p = save;
                        return st;
                    }
                case "WHILE":
                    {
                        p++;
                        var st = new St { K = "while", T = Expr(true) };
                        st.Then = Statement();
                        return st;
                    }
                case "DECLARE":
                    {
                        p++;
                        var st = new St { K = "declare", Decls = new List<Decl>() };
                        do
                        {
                            if (AtOp(",")) p++;
                            if (p >= t.Count || t[p].Kind != TokKind.Var) throw Error();
                            var d = new Decl { Name = t[p++].Text.ToLowerInvariant() };
                            if (At("AS")) p++;
                            d.Type = TypeName();
                            if (AtOp("=")) { p++; d.Init = Expr(false, true); }
                            st.Decls.Add(d);
                        } while (AtOp(","));
                        return st;
                    }
                case "SET":
                    {
                        p++;
                        if (p < t.Count && t[p].Kind == TokKind.Var)
                        {
                            var st = new St { K = "set", Name = t[p++].Text.ToLowerInvariant() };
                            if (p + 1 < t.Count && t[p].Kind == TokKind.Op && "+-*/".Contains(t[p].Text) && t[p + 1].IsOp("=") && !t[p + 1].Space)
                            { st.Compound = true; st.Text = t[p].Text; p++; }
                            if (!AtOp("=")) throw Error();
                            p++;
                            st.T = Expr(false);
                            return st;
                        }
                        // SET statements that do not assign a variable, such as session options,
                        // are skipped and become a noop here, whereas SQL Server applies the
                        // option.
                        p = SqlEnd(p - 1);
                        return new St { K = "noop" };
                    }
                case "RETURN":
                    {
                        p++;
                        var st = new St { K = "return" };
                        if (p < t.Count && !AtOp(";") && !Starter(p)) st.T = Expr(false);
                        return st;
                    }
                case "EXEC":
                case "EXECUTE":
                    return Exec(true);
                case "BREAK":
                case "CONTINUE":
                    p++;
                    return new St { K = tk.Text.ToLowerInvariant() };
                case "PRINT":
                    p++;
                    // The PRINT expression is only consumed and the statement does nothing, so no
                    // message is produced, unlike SQL Server, which returns the printed text as an
                    // informational message.
                    Expr(false);
                    return new St { K = "noop" };
                case "RAISERROR":
                    {
                        p++;
                        if (!AtOp("(")) throw Error();
                        int close = Close(p);
                        var st = new St { K = "raise", T = t.GetRange(p + 1, close - p - 1) };
                        p = close + 1;
                        // The NOWAIT, LOG and SETERROR options are consumed and have no effect in
                        // this stub, whereas SQL Server acts on each of them.
                        if (At("WITH")) { p++; while (At("NOWAIT") || At("LOG") || At("SETERROR") || AtOp(",")) p++; }
                        return st;
                    }
                case "USE":
                    p++;
                    return new St { K = "use", Name = t[p++].Name };
                case "CREATE":
                case "ALTER":
                    {
                        string what = p + 1 < t.Count ? t[p + 1].Text.ToUpperInvariant() : "";
                        if (what == "PROC" || what == "PROCEDURE" || what == "FUNCTION" || what == "TRIGGER")
                        {
                            var st = new St { K = what == "TRIGGER" ? "trigger" : "proc", Text = "CREATE" + text.Substring(t[p].End) };
                            p += 2;
                            st.Name = DottedName(out _);
                            if (At("ON")) { p++; st.Table = DottedName(out _); }
                            p = t.Count;
                            return st;
                        }
                        if (what == "DATABASE")
                        {
                            p += 2;
                            // ALTER DATABASE becomes a noop here, so its changes are not applied,
                            // unlike SQL Server.
                            var st = new St { K = tk.Is("CREATE") ? "createdb" : "noop", Name = t[p].Name };
                            p = SqlEnd(p);
                            return st;
                        }
                        // Any ALTER of something other than a procedure, function, trigger or
                        // database, and CREATE LOGIN, USER, ROLE or SCHEMA, are consumed and
                        // ignored here, whereas SQL Server carries them out.
                        if (tk.Is("ALTER") || what == "LOGIN" || what == "USER" || what == "ROLE" || what == "SCHEMA") { p = SqlEnd(p); return new St { K = "noop" }; }
                        break;
                    }
                case "DROP":
                    {
                        string what = p + 1 < t.Count ? t[p + 1].Text.ToUpperInvariant() : "";
                        if (what == "DATABASE" || what == "PROC" || what == "PROCEDURE" || what == "FUNCTION")
                        {
                            p += 2;
                            return new St { K = what == "DATABASE" ? "dropdb" : "dropproc", Name = DottedName(out var db), Db = db };
                        }
                        // DROP LOGIN, USER and ROLE are ignored here, so nothing is removed,
                        // unlike SQL Server.
                        if (what == "LOGIN" || what == "USER" || what == "ROLE") { p = SqlEnd(p); return new St { K = "noop" }; }
                        break;
                    }
                case "GRANT":
                case "REVOKE":
                case "DENY":
                case "CHECKPOINT":
                    // GRANT, REVOKE, DENY and CHECKPOINT have no effect in this stub, whereas SQL
                    // Server changes permissions or writes a checkpoint.
                    p = SqlEnd(p);
                    return new St { K = "noop" };
                case "SELECT": case "INSERT": case "UPDATE": case "DELETE": case "TRUNCATE": case "WITH":
                    break;
                default:
                    throw Error();
            }
            int start = p;
            p = SqlEnd(p);
            int end = p;
            if (end > start && t[end - 1].IsOp(";")) end--;
            return new St { K = "sql", T = t.GetRange(start, end - start) };
        }

        void SkipName()
        {
            if (p < t.Count && (t[p].Kind == TokKind.Quoted || (t[p].Kind == TokKind.Word && !Starter(p) && !Lexer.Keywords.Contains(t[p].Text)))) p++;
        }

        int Close(int open)
        {
            int depth = 0;
            for (int i = open; i < t.Count; i++)
            {
                if (t[i].IsOp("(")) depth++;
                else if (t[i].IsOp(")") && --depth == 0) return i;
            }
            throw new StandInException("Incorrect syntax: missing ')'.");
        }

        /// <summary>The end (exclusive, past a ';') of the plain SQL statement that starts at start.</summary>
        int SqlEnd(int start)
        {
            string kw = t[start].Text.ToUpperInvariant();
            bool createView = kw == "CREATE" && t.Skip(start + 1).Take(3).Any(x => x.Is("VIEW"));
            int depth = 0, cases = 0;
            bool seenSelect = false, seenSet = false;
            for (int i = start + 1; i < t.Count; i++)
            {
                var x = t[i];
                if (x.IsOp("(")) { depth++; continue; }
                if (x.IsOp(")")) { depth--; continue; }
                if (depth > 0) continue;
                if (x.IsOp(";")) return i + 1;
                if (x.Kind != TokKind.Word) continue;
                if (x.Is("VALUES")) seenSelect = true;
                if (x.Is("CASE")) { cases++; continue; }
                if (cases > 0) { if (x.Is("END")) cases--; continue; }
                if (!Starters.Contains(x.Text)) continue;
                string u = x.Text.ToUpperInvariant();
                var prev = t[i - 1];
                if (u == "SELECT" && (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT") || createView || (kw == "INSERT" && !seenSelect))) { seenSelect = true; continue; }
                if ((u == "EXEC" || u == "EXECUTE") && kw == "INSERT" && !seenSelect) { seenSelect = true; continue; }
                if (u == "SELECT" && kw == "WITH" && !seenSelect) { seenSelect = true; continue; }
                if (u == "SET" && ((kw == "UPDATE" && !seenSet) || kw == "ALTER")) { seenSet = true; continue; }
                if ((u == "IF" && kw == "DROP") || (u == "ROLLBACK" && prev.Is("WITH"))) continue;
                if ((kw == "GRANT" || kw == "REVOKE" || kw == "DENY") && (u == "EXEC" || u == "EXECUTE" || u == "SELECT" || u == "INSERT" || u == "UPDATE" || u == "DELETE" || u == "CREATE" || u == "ALTER")) continue;
                return i;
            }
            return t.Count;
        }

        /// <summary>An expression up to the next statement; a condition also ends before a parenthesised SELECT statement.</summary>
        List<Tok> Expr(bool condition, bool stopAtComma = false)
        {
            int start = p, depth = 0, cases = 0;
            for (; p < t.Count; p++)
            {
                var x = t[p];
                if (x.IsOp("("))
                {
                    if (depth == 0 && condition && p > start && p + 1 < t.Count && t[p + 1].Is("SELECT") && OperandEnd(t[p - 1])) break;
                    depth++;
                    continue;
                }
                if (x.IsOp(")")) { depth--; continue; }
                if (depth > 0) continue;
                if (x.IsOp(";") || (stopAtComma && x.IsOp(","))) break;
                if (x.Is("CASE")) { cases++; continue; }
                if (cases > 0) { if (x.Is("END")) cases--; continue; }
                if (Starter(p)) break;
            }
            if (p == start) throw Error();
            return t.GetRange(start, p - start);
        }

        static bool OperandEnd(Tok x) => x.IsOp(")") || x.Kind == TokKind.Num || x.Kind == TokKind.Str || x.Kind == TokKind.Var || x.Kind == TokKind.Quoted || x.IsName;

        string TypeName()
        {
            if (p >= t.Count) throw Error();
            string type = t[p++].Name;
            if (AtOp("("))
            {
                int close = Close(p);
                type += "(" + string.Join("", t.Skip(p + 1).Take(close - p - 1).Select(x => x.Text)) + ")";
                p = close + 1;
            }
            return type;
        }

        /// <summary>Reads a name such as proc, dbo.proc, db..proc or db.dbo.proc; returns its last part and the database part.</summary>
        string DottedName(out string db)
        {
            var parts = new List<string>();
            parts.Add(t[p++].Name);
            while (AtOp("."))
            {
                p++;
                if (AtOp(".")) { parts.Add(""); continue; }
                parts.Add(t[p++].Name);
            }
            db = parts.Count >= 3 ? parts[parts.Count - 3] : null;
            return parts[parts.Count - 1];
        }

        St Exec(bool keyword)
        {
            if (keyword) p++;
            if (AtOp("("))
            {
                int close = Close(p);
                var dyn = new St { K = "execsql", T = t.GetRange(p + 1, close - p - 1) };
                p = close + 1;
                return dyn;
            }
            var st = new St { K = "exec", Args = new List<Arg>() };
            if (p + 1 < t.Count && t[p].Kind == TokKind.Var && t[p + 1].IsOp("=")) { st.RetVar = t[p].Text.ToLowerInvariant(); p += 2; }
            st.Name = DottedName(out var db);
            st.Db = db;
            if (p >= t.Count || AtOp(";") || Starter(p)) return st;
            while (p < t.Count)
            {
                var a = new Arg();
                if (t[p].Kind == TokKind.Var && p + 1 < t.Count && t[p + 1].IsOp("=")) { a.Name = t[p].Text.ToLowerInvariant(); p += 2; }
                int start = p;
                if (AtOp("-") || AtOp("+")) p++;
                if (p >= t.Count) throw Error();
                p++;
                a.Value = t.GetRange(start, p - start);
                if (At("OUTPUT") || At("OUT")) { a.Output = true; p++; }
                st.Args.Add(a);
                if (!AtOp(",")) break;
                p++;
            }
            return st;
        }

        public ProcDef Procedure()
        {
            p = 2;
            var def = new ProcDef { Params = new List<Decl>() };
            def.Name = DottedName(out _);
            bool paren = AtOp("(");
            if (paren) p++;
            while (p < t.Count && t[p].Kind == TokKind.Var)
            {
                var d = new Decl { Name = t[p++].Text.ToLowerInvariant() };
                if (At("AS")) p++;
                d.Type = TypeName();
                if (AtOp("="))
                {
                    p++;
                    int start = p;
                    if (AtOp("-")) p++;
                    p++;
                    d.Init = t.GetRange(start, p - start);
                }
                while (At("OUTPUT") || At("OUT") || At("READONLY")) { if (!At("READONLY")) d.Output = true; p++; }
                def.Params.Add(d);
                if (AtOp(",")) p++;
            }
            if (paren && AtOp(")")) p++;
            if (At("RETURNS")) { p++; def.ReturnType = TypeName(); }
            while (p < t.Count && !At("AS")) p++;
            p++;
            def.Body = new List<St>();
            while (p < t.Count)
            {
                if (AtOp(";")) { p++; continue; }
                def.Body.Add(Statement());
            }
            return def;
        }
    }
}
