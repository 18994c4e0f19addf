/*
 * Reads every alias stored for one customer number by joining ARCustomerAliases to ARCustomers,
 * and returns them as a list in the order the reader yields them.
 */
using System.Collections.Generic;
using DG.EA.BL.ports;

namespace DG.EA.BL.AR.adapters.queries
{
    internal class GetAliasesForCustomerQuery : IQuery<string, IEnumerable<string>>
    {
        public IEnumerable<string> Execute(string[] selector)
        {
            DB.Results rs = null;
            DB.SQLString sql = null;
            sql = new DB.SQLString();
            sql.Reset();
            sql.Append(
                "SELECT a.Alias FROM ARCustomerAliases a     INNER JOIN ARCustomers c ON c.CustomerID = a.CustomerID WHERE c.CustomerNumber = [@CustomerNumber] ");
            // Only selector[0] is read, as the customer number. GetAliasesForCustomer checks that
            // this element exists and is not blank.
            sql.addString("@CustomerNumber", selector[0]);

            var aliases = new List<string>();

            // The nested execute variant is used here; rs is closed even when a read throws.
            try
            {
                // If the execute call reports false, the empty list is returned.
                if (DB.Connection.ExecuteNestedSQLStringWithRs(sql, out rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        aliases.Add(rs.FieldValueString("Alias"));
                        rs.MoveNext();
                    }
                }
            }
            finally
            {
                DB.Connection.CloseResults(rs);
            }

            return aliases;
        }
    }
}
