/*
 * Load fills ProtectionTypeIDs with the distinct, non-null AcctProtectionTypeID values of the
 * GLAccounts rows whose AccountID appears in the named column of the named table. Each call
 * replaces what an earlier call left, and Dispose empties the list.
 */
using System;
using System.Collections.Generic;

namespace DG.DB.Utils
{
    public static partial class Core
    {
        /// <summary>
        /// The account protection of a G/L account column: which protection types
        /// (GLAccounts.AcctProtectionTypeID) the accounts that the column names carry.
        /// </summary>
        public class CoGLAcctProtection : IDisposable
        {
            public string TableName { get; private set; } = string.Empty;
            public string ColumnName { get; private set; } = string.Empty;
            public List<int> ProtectionTypeIDs { get; } = new List<int>();

            public void Load(string sTableName, string sColumnName)
            {
                Results rs = null;
                TableName = sTableName;
                ColumnName = sColumnName;
                // Cleared before the query so IDs from an earlier Load never remain; if SqlName
                // throws next, TableName and ColumnName already hold the new names and the list is
                // empty.
                ProtectionTypeIDs.Clear();
                // SqlName throws ArgumentException for any name with a character other than a
                // letter, digit or underscore.
                string sSQL = "SELECT DISTINCT a.AcctProtectionTypeID FROM GLAccounts a INNER JOIN [" + SqlName(sTableName) + "] t ON t.["
                    + SqlName(sColumnName) + "] = a.AccountID WHERE a.AcctProtectionTypeID IS NOT NULL";
                if (Connection.GetResults(sSQL, out rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        ProtectionTypeIDs.Add(rs.FieldValueInt("AcctProtectionTypeID"));
                        rs.MoveNext();
                    }
                }
                // Reached whether or not GetResults returned rows; with no match the list stays
                // empty.
                Connection.CloseResults(rs);
            }

            public void Dispose()
            {
                ProtectionTypeIDs.Clear();
            }
        }
    }
}
