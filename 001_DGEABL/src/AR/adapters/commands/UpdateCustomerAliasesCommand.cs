/*
 * Replaces a customer's stored aliases. The customer's Code is resolved to a CustomerID, every
 * ARCustomerAliases row for that ID is deleted, and then one row is inserted for each alias in
 * Customer.Aliases. A null customer is ignored without touching the database.
 */
using DG.EA.BL.AR.domain.ports;
using DG.EA.BL.ports;

namespace DG.EA.BL.AR.adapters.commands
{
    internal class UpdateCustomerAliasesCommand : ICommand<ICustomer>
    {
        public void Execute(ICustomer customer)
        {
            if (customer == null)
            {
                return;
            }

            var sqlStatement = new DB.SQLStatement();
            var customerId = CoARCustomer.GetIdForNumber(customer.Code);
            
            sqlStatement.Reset("ARCustomerAliases");
            sqlStatement.Where.Append("CustomerID = [@CustomerID]");
            sqlStatement.Where.addInt("@CustomerID", customerId);
            // Because the delete runs first, an empty Aliases sequence leaves the customer with no
            // alias rows at all.
            DB.Connection.ExecuteStatement(sqlStatement, DB.SQLStatement.StatementType.stDelete);
            
            foreach (var alias in customer.Aliases)
            {
                sqlStatement.Reset("ARCustomerAliases");
                sqlStatement.addInt("CustomerID", customerId);
                sqlStatement.addString("Alias", alias);
                DB.Connection.ExecuteStatement(sqlStatement, DB.SQLStatement.StatementType.stInsert, false);    
            }
            
        }
    }
}
