// Stand-in for SQL Server: T-SQL tokens and parenthesis trees for the SQLite-backed provider.
using System;
using System.Collections.Generic;
using System.Text;

namespace SqlServerStandIn
{
    enum TokKind { Word, Quoted, Var, Str, Num, Op, Blob }

    sealed class Tok
    {
        public TokKind Kind;
        public string Text;
        public bool Space;
        public int End;

        public Tok(TokKind kind, string text, bool space = true) { Kind = kind; Text = text; Space = space; }

        public bool Is(string word) => Kind == TokKind.Word && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
        public bool IsOp(string op) => Kind == TokKind.Op && Text == op;
        public bool IsName => Kind == TokKind.Quoted || (Kind == TokKind.Word && !Lexer.Keywords.Contains(Text));
        public string Name => Kind == TokKind.Quoted ? Text.Substring(1, Text.Length - 2) : Text;
        public string Value => Kind == TokKind.Str ? Text.Substring(1, Text.Length - 2).Replace("''", "'") : Name;
        public override string ToString() => Text;
    }

    /// <summary>A token, or a parenthesised group of nodes.</summary>
    sealed class Node
    {
        public Tok T;
        public List<Node> Kids;
        public Node(Tok t, List<Node> kids = null) { T = t; Kids = kids; }
        public bool IsGroup => Kids != null;
        public bool Is(string word) => Kids == null && T.Is(word);
        public bool IsOp(string op) => Kids == null && T.IsOp(op);
        public bool IsName => Kids == null && T.IsName;
        public static Node W(string text) => new Node(new Tok(TokKind.Word, text));
        public static Node O(string text) => new Node(new Tok(TokKind.Op, text));
        public static Node S(string value) => new Node(new Tok(TokKind.Str, "'" + (value ?? "").Replace("'", "''") + "'"));
        public static Node G(List<Node> kids) => new Node(new Tok(TokKind.Op, "("), kids);
    }

    static class Lexer
    {
        /// <summary>
        /// Fewer words than SQL Server reserves: reserved words such as KEY, FUNCTION, CURSOR and
        /// FETCH are missing, so IsName treats them as names.
        /// </summary>
        public static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ALL","ALTER","AND","ANY","AS","ASC","BEGIN","BETWEEN","BREAK","BY","CASE","CHECK","CLUSTERED","COLLATE","COMMIT",
            "CONSTRAINT","CONTINUE","CREATE","CROSS","DEALLOCATE","DECLARE","DEFAULT","DELETE","DENY","DESC","DISTINCT","DROP",
            "ELSE","END","ESCAPE","EXCEPT","EXEC","EXECUTE","EXISTS","FOREIGN","FROM","FULL","GOTO","GRANT","GROUP","HAVING","IDENTITY",
            "IF","IN","INNER","INSERT","INTERSECT","INTO","IS","JOIN","LEFT","LIKE","NOCHECK","NONCLUSTERED","NOT",
            "NULL","ON","OR","ORDER","OUTER","OUTPUT","PRIMARY","PRINT","PROC","PROCEDURE","RAISERROR","REFERENCES","RETURN",
            "REVOKE","RIGHT","ROLLBACK","SELECT","SET","SOME","TABLE","THEN","TO","TOP","TRAN","TRANSACTION","TRUNCATE","UNION",
            "UNIQUE","UPDATE","USE","VALUES","VIEW","WHEN","WHERE","WHILE","WITH"
        };

        public static List<Tok> Lex(string s)
        {
            var list = new List<Tok>();
            int i = 0, n = s.Length;
            bool space = false;
            while (i < n)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { space = true; i++; continue; }
                if (c == '-' && i + 1 < n && s[i + 1] == '-')
                {
                    while (i < n && s[i] != '\n') i++;
                    space = true; continue;
                }
                if (c == '/' && i + 1 < n && s[i + 1] == '*')
                {
                    // An unclosed block comment silently runs to the end of the text here; SQL
                    // Server raises a missing end comment mark error.
                    int depth = 0;
                    do
                    {
                        if (s[i] == '/' && i + 1 < n && s[i + 1] == '*') { depth++; i += 2; }
                        else if (s[i] == '*' && i + 1 < n && s[i + 1] == '/') { depth--; i += 2; }
                        else i++;
                    } while (i < n && depth > 0);
                    space = true; continue;
                }
                int start = i;
                TokKind kind;
                string text;
                if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; start = i; c = '\''; }
                if (c == '\'')
                {
                    i++;
                    while (i < n && (s[i] != '\'' || (i + 1 < n && s[i + 1] == '\'' && i++ >= 0))) i++;
                    if (i >= n) throw new StandInException("Unclosed quotation mark after the character string.");
                    i++;
                    kind = TokKind.Str; text = s.Substring(start, i - start);
                }
                else if (c == '[' || c == '"')
                {
                    // Double quotes always delimit names, as with QUOTED_IDENTIFIER ON; SQL Server
                    // reads them as strings when that option is OFF.
                    char close = c == '[' ? ']' : '"';
                    i++;
                    while (i < n && (s[i] != close || (i + 1 < n && s[i + 1] == close && i++ >= 0))) i++;
                    i++;
                    // An unclosed bracket or double-quoted name is cut at the end of the text with
                    // no error, whereas SQL Server reports an unclosed quotation mark.
                    kind = TokKind.Quoted; text = s.Substring(start, Math.Min(i, n) - start);
                }
                else if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
                {
                    i += 2;
                    while (i < n && Uri.IsHexDigit(s[i])) i++;
                    // An odd digit count passes through unchanged, as 0x1 giving X'1', while SQL
                    // Server pads a leading zero and reads it as 0x01.
                    kind = TokKind.Blob; text = "X'" + s.Substring(start + 2, i - start - 2) + "'";
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
                {
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || ((s[i + 1] == '+' || s[i + 1] == '-') && i + 2 < n && char.IsDigit(s[i + 2]))))
                    {
                        i += 2;
                        while (i < n && char.IsDigit(s[i])) i++;
                    }
                    kind = TokKind.Num; text = s.Substring(start, i - start);
                }
                else if (c == '@' || char.IsLetter(c) || c == '_' || c == '#')
                {
                    i++;
                    while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '@' || s[i] == '$')) i++;
                    text = s.Substring(start, i - start);
                    kind = c == '@' ? TokKind.Var : TokKind.Word;
                }
                else
                {
                    string two = i + 1 < n ? s.Substring(i, 2) : "";
                    text = two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "!<" || two == "!>" || two == "||" ? two : c.ToString();
                    i += text.Length;
                    kind = TokKind.Op;
                }
                list.Add(new Tok(kind, text, space) { End = i });
                space = false;
            }
            return list;
        }

        /// <summary>Folds a token list into a tree of parenthesised groups.</summary>
        public static List<Node> Tree(List<Tok> toks, int from, int to)
        {
            var stack = new Stack<List<Node>>();
            var cur = new List<Node>();
            var opens = new Stack<Tok>();
            for (int i = from; i < to; i++)
            {
                Tok t = toks[i];
                if (t.IsOp("(")) { stack.Push(cur); opens.Push(t); cur = new List<Node>(); }
                else if (t.IsOp(")"))
                {
                    if (stack.Count == 0) throw new StandInException("Incorrect syntax near ')'.");
                    var g = new Node(opens.Pop(), cur);
                    cur = stack.Pop();
                    cur.Add(g);
                }
                else cur.Add(new Node(t));
            }
            if (stack.Count > 0) throw new StandInException("Incorrect syntax: missing ')'.");
            return cur;
        }

        public static string Emit(List<Node> nodes)
        {
            var sb = new StringBuilder();
            Emit(nodes, sb);
            return sb.ToString();
        }

        static void Emit(List<Node> nodes, StringBuilder sb)
        {
            foreach (var n in nodes)
            {
                if (sb.Length > 0 && (n.T.Space || (Joins(sb[sb.Length - 1]) && Joins(n.IsGroup ? '(' : n.T.Text[0])))) sb.Append(' ');
                if (n.IsGroup) { sb.Append('('); Emit(n.Kids, sb); sb.Append(')'); }
                else sb.Append(n.T.Text);
            }
        }

        static bool Joins(char c) => char.IsLetterOrDigit(c) || "_@#$[]'\"".IndexOf(c) >= 0;

        /// <summary>Splits a node list at top-level commas.</summary>
        public static List<List<Node>> SplitCommas(List<Node> nodes)
        {
            var parts = new List<List<Node>> { new List<Node>() };
            foreach (var n in nodes)
            {
                if (n.IsOp(",")) parts.Add(new List<Node>());
                else parts[parts.Count - 1].Add(n);
            }
            return parts;
        }
    }
}
