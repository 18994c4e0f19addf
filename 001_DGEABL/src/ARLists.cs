/*
 * Static customer maintenance on ARCustomers: setting the hold and active flags, deleting a
 * customer together with its contacts, and checking an amount against the credit limit. Each of
 * the three writes runs in its own transaction and is rolled back in finally when the commit was
 * not reached; the credit check only reads.
 */
using DG.DB;
using DG.Utils;
using System;

namespace DG.EA.BL
{
    using DG.Environment;
    
    class ARLists
    {
        private const string ME_NAME = "ARLists";
        
        public static void AR_SetCustomerHoldStatus(int lCustomerID, bool bStatus)
        {
            bool bInTrans = false;
            string sSQL = string.Empty;

            try
            {
                Connection.BeginTrans(System.Reflection.MethodBase.GetCurrentMethod().Name, ref bInTrans);

                sSQL = "UPDATE ARCustomers SET ";
                // True is written as -1 and false as 0. Putting a customer on hold also sets
                // OnHoldCodeID to 1, and releasing the hold sets it to NULL.
                sSQL = sSQL + "Hold = " + (bStatus ? -1 : 0).ToString() + ",";
                sSQL = sSQL + "OnHoldCodeID = " + (bStatus ? 1.ToString() + "," : "NULL,");
                sSQL = sSQL + "UpdatorID = " + DG.DB.Utils.Basic.SQLQuotedString(Common.AppUserName) + ",";
                sSQL = sSQL + "LastUpdate = getdate() ";
                sSQL = sSQL + "WHERE CustomerID = " + lCustomerID.ToString() + "; ";

                Connection.Execute(sSQL);

                Connection.CommitTrans(System.Reflection.MethodBase.GetCurrentMethod().Name, ref bInTrans);
            }
            finally
            {
                if (bInTrans)
                    Connection.RollbackTrans(System.Reflection.MethodBase.GetCurrentMethod().Name, bInTrans); ;
            }

        }

        public static void AR_SetCustomerActiveStatus(int lCustomerID, bool bStatus)
        {
            bool bInTrans = false;
            string sSQL = string.Empty;

            try
            {
                Connection.BeginTrans(System.Reflection.MethodBase.GetCurrentMethod().Name, ref bInTrans);

                sSQL = "UPDATE ARCustomers SET ";
                // Uses the same -1/0 encoding as the hold flag.
                sSQL = sSQL + "Active = " + (bStatus ? -1 : 0).ToString() + ",";
                sSQL = sSQL + "UpdatorID = " + DG.DB.Utils.Basic.SQLQuotedString(Common.AppUserName) + ",";
                sSQL = sSQL + "LastUpdate = getdate() ";
                sSQL = sSQL + "WHERE CustomerID = " + lCustomerID.ToString() + "; ";

                Connection.Execute(sSQL);

                Connection.CommitTrans(System.Reflection.MethodBase.GetCurrentMethod().Name, ref bInTrans);
            }
            finally
            {
                if (bInTrans)
                    Connection.RollbackTrans(System.Reflection.MethodBase.GetCurrentMethod().Name, bInTrans); ;
            }
        }

        public static void AR_DeleteCustomer(int lCustomerID)
        {
            bool bInTrans = false;
            string sSQL = string.Empty;

            try
            {
                Connection.BeginTrans(System.Reflection.MethodBase.GetCurrentMethod().Name, ref bInTrans);

                // Contacts are deleted before the customer row inside one transaction, so either
                // both deletes take effect or neither does.
                sSQL = "DELETE FROM ARCustomerContact WHERE CustomerID = " + lCustomerID.ToString() + "; ";
                Connection.Execute(sSQL);

                sSQL = "DELETE FROM ARCustomers WHERE CustomerID = " + lCustomerID.ToString() + "; ";
                Connection.Execute(sSQL);

                Connection.CommitTrans(System.Reflection.MethodBase.GetCurrentMethod().Name, ref bInTrans);
            }
            finally
            {
                if (bInTrans)
                    Connection.RollbackTrans(System.Reflection.MethodBase.GetCurrentMethod().Name, bInTrans); ;
            }
        }

        //**************
        // AR_CreditCheck
        //**************
        public static bool AR_CreditCheck(int lCustomerID, currency cAmount)
        {
            // Returns true when the credit limit is negative, which skips the check. Otherwise it
            // returns true only when amount + Invoices - Unapplied + Orders does not exceed the
            // limit. For example, with a limit of 1000, Invoices 600, Unapplied 100 and Orders
            // 200, an amount of 250 gives 950 (true) and an amount of 400 gives 1100 (false). A
            // missing customer throws ApplicationException.
            bool bCheck = false;
            Results rs = null;
            string sSQL = string.Empty;

            sSQL = "SELECT CreditLimit, Invoices, Unapplied, Orders FROM ARCustomers WHERE CustomerID = " + lCustomerID.ToString();

            if (!Connection.GetResults(sSQL, out rs))
            {
                 throw new ApplicationException("Customer does not exist.");
            }

            if (rs.FieldValueCurrency("CreditLimit") < 0)
            {
                bCheck = true;
            }
            else
            {
                bCheck = cAmount + rs.FieldValueDouble("Invoices") - rs.FieldValueDouble("Unapplied") + rs.FieldValueDouble("Orders") <= rs.FieldValueCurrency("CreditLimit");
            }

            Connection.CloseResults(rs);
            return bCheck;
        }

    }
}
