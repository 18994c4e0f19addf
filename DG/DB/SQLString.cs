using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DG.DB {
    /// <summary>
    /// SQL text with [@Name] placeholders and their values. Run through Connection, every value
    /// becomes the ADO.NET parameter @Name; addPreparedString values go into the text as they are.
    /// getSQLString writes the values into the text as literals instead.
    /// </summary>
    public class SQLString : SQLValues {
        private static readonly Regex Placeholder = new Regex(@"\[(@\w+)\]");
        private readonly StringBuilder _sql = new StringBuilder();

        public SQLString() { }
        public SQLString(string sql) {
            _sql.Append(sql);
        }

        internal override string Key(string name) => name.StartsWith("@") ? name : "@" + name;

        public void Append(string sql) => _sql.Append(sql);

        /// <summary>Clears the text and the values.</summary>
        public void Reset() {
            _sql.Length = 0;
            Values.Clear();
        }

        /// <summary>Clears the values only, so the same text can run again with others.</summary>
        public void ResetParams() => Values.Clear();

        public bool IsEmpty => _sql.ToString().Trim().Length == 0;

        /// <summary>The text with every value written in as a literal.</summary>
        public string getSQLString() => Render(true, null);
        public string Value => getSQLString();
        public override string ToString() => getSQLString();

        /// <summary>
        /// The text with each placeholder replaced: a prepared value by its text, any other value
        /// by its literal (literals) or by @Name, added to parameters once. A value that a word
        /// follows directly ("[@ID]AND") is kept apart from it by a space; prepared text is not.
        /// </summary>
        internal string Render(bool literals, List<DBParam> parameters) {
            string sql = _sql.ToString();
            return Placeholder.Replace(sql, m => {
                DBParam p = Find(m.Groups[1].Value);
                if (p == null) return m.Value;
                // Within a string literal (SQL that the statement runs with EXECUTE) no parameter
                // reaches, so the value is written in, its quotes doubled.
                if (sql.Take(m.Index).Count(c => c == '\'') % 2 == 1) return p.Literal().Replace("'", "''");
                int end = m.Index + m.Length;
                string gap = end < sql.Length && (char.IsLetterOrDigit(sql[end]) || sql[end] == '_') ? " " : "";
                if (p.Raw) return p.Literal();
                if (literals) return p.Literal() + gap;
                if (!parameters.Contains(p)) parameters.Add(p);
                return p.Name + gap;
            });
        }
    }
}
