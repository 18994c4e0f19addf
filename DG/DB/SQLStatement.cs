using System.Collections.Generic;
using System.Text;

namespace DG.DB {
    /// <summary>
    /// An INSERT, UPDATE or DELETE on one table, built from column values (add*) and a WHERE
    /// clause (Where, with its own [@Name] placeholders). Connection.ExecuteStatement runs it.
    /// </summary>
    public class SQLStatement : SQLValues {
        /// <summary>
        /// What ExecuteStatement builds. The callers name the kinds in several ways; each name is
        /// one of Insert, Update, Delete or Auto (insert without a WHERE clause, else update).
        /// </summary>
        public enum StatementType {
            Insert = 1, INSERT = 1, ESQLInsert = 1, InsertStatement = 1, SMT_INSERT = 1, SQLInsert = 1, SQLST_INSERT = 1,
            SS_INSERT = 1, STMT_INSERT = 1, ST_INS = 1, ST_INSERT = 1, StatementInsert = 1, cInsert = 1, coInsert = 1,
            co_insert = 1, CO_INSERT = 1, dgStatementTypeInsert = 1, eInsert = 1, gsSQL_INSERT = 1, smInsert = 1,
            smtInsertDBValuesStatement = 1, sqlInsert = 1, stAdd = 1, stINSERT = 1, stInsert = 1, stInsertRecord = 1,
            stInsertStatement = 1, statementTypeInsert = 1, stmtINSERT = 1, sttInsert = 1, xlInsert = 1,

            Update = 2, UPDATE = 2, ESQLUpdate = 2, MODIFY = 2, SMT_UPDATE = 2, SQLST_UPDATE = 2, SS_UPDATE = 2,
            STMT_UPDATE = 2, ST_UPD = 2, ST_UPDATE = 2, StatementUpdate = 2, assUpdate = 2, cUpdate = 2, coUpdate = 2,
            co_update = 2, CO_UPDATE = 2, eUpdate = 2, gsSQL_UPDATE = 2, smUpdate = 2, smtUpdate = 2, smtUpdateStatement = 2,
            sqlUpdate = 2, stUPDATE = 2, stUpdate = 2, stUpdateRecords = 2, stUpdateStatement = 2, statementTypeModify = 2,
            stmtUPDATE = 2, sttUpdate = 2, xlUpdate = 2,

            Delete = 3, DELETE = 3, CO_DELETE = 3, MODE_DELETE = 3, SMT_DELETE = 3, SS_DELETE = 3, STMT_DELETE = 3,
            StatementDelete = 3, cDelete = 3, dgStatementTypeDelete = 3, eDelete = 3, smDelete = 3, smtDeleteStatement = 3,
            sqlDelete = 3, stDELETE = 3, stDelete = 3, stDeleteRecord = 3, sttDelete = 3, xlDelete = 3,

            Auto = 4, AutoInsertOrUpdate = 4, Normal = 4, Delta = 4
        }

        public const StatementType StGenTypeInsert = StatementType.Insert, StGenTypeUpdate = StatementType.Update, StGenTypeDelete = StatementType.Delete;

        public string TableName { get; private set; }
        public SQLString Where { get; private set; } = new SQLString();

        public SQLStatement() { }
        public SQLStatement(string table) {
            Reset(table);
        }

        internal override string Key(string name) => name;

        /// <summary>Starts a new statement on the table: no columns and an empty WHERE clause.</summary>
        public void Reset(string table) {
            TableName = table;
            Values.Clear();
            Where = new SQLString();
        }

        /// <summary>The UPDATE with every value written in as a literal.</summary>
        public string getUpdateStatement() => Build(StatementType.Update, true, null);

        /// <summary>The kind that Auto stands for here: Insert without a WHERE clause, else Update.</summary>
        internal StatementType Resolve(StatementType t) => t != StatementType.Auto ? t : Where.IsEmpty ? StatementType.Insert : StatementType.Update;

        /// <summary>
        /// The statement text. Column values become literals or the parameters @c__0, @c__1, ...;
        /// WHERE values become literals or their own @Name parameters.
        /// </summary>
        /// <summary>The column name in brackets; a caller may have bracketed it already ("[Description]").</summary>
        static string Column(string sName) => sName.StartsWith("[") ? sName : "[" + sName + "]";

        internal string Build(StatementType t, bool literals, List<DBParam> parameters) {
            t = Resolve(t);
            var values = new List<string>();
            for (int i = 0; i < Values.Count; i++) {
                DBParam p = Values[i];
                if (p.Raw || literals) values.Add(p.Literal());
                else {
                    var cp = new DBParam { Name = "@c__" + i, Value = p.Value, Type = p.Type };
                    parameters.Add(cp);
                    values.Add(cp.Name);
                }
            }
            var sql = new StringBuilder();
            switch (t) {
                case StatementType.Insert:
                    sql.Append("INSERT INTO ").Append(TableName).Append(" (");
                    sql.Append(string.Join(", ", Values.ConvertAll(p => Column(p.Name)))).Append(") VALUES (");
                    return sql.Append(string.Join(", ", values)).Append(")").ToString();
                case StatementType.Update:
                    sql.Append("UPDATE ").Append(TableName).Append(" SET ");
                    for (int i = 0; i < Values.Count; i++)
                        sql.Append(i > 0 ? ", " : "").Append(Column(Values[i].Name)).Append(" = ").Append(values[i]);
                    break;
                default:
                    sql.Append("DELETE FROM ").Append(TableName);
                    break;
            }
            if (!Where.IsEmpty) sql.Append(" WHERE ").Append(Where.Render(literals, parameters));
            return sql.ToString();
        }
    }
}
