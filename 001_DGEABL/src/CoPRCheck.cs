/*
 * Represents one payroll check with its detail lines and moves it between the PRChecks and
 * PRCheckDetails tables. Load sends one batch of two SELECT statements, reading the header from
 * the first result set and the detail lines from the second into Details. Save writes the header
 * and then rewrites every detail row, all in one transaction, and Delete removes the details and
 * the header together. PostToPayment builds on these: it loads a check, copies it into a new
 * CoPRPayment with payment details, saves that payment and deletes the check. A CheckID equal to
 * Basic.IDNull marks a check that has never been saved, and Save picks insert or update from it.
 */
using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DB = DG.DB;
using CO = DG.DB.Utils.Core;
using String = System.String;
using ConvertNull = DG.Utils.Obsolete.Conversion.ConvertNull;

// Default namespace for EA BL classes. Alias this namespace to "EABL" in the code.
namespace DG.EA.BL
{
    /// <summary>Object to represent a Payroll Check.</summary>
    [ProgId("CoPRCheck_NET.CoPRCheck")]
    public class CoPRCheck
    {
        /// <summary>
        /// This stays Basic.IDNull until Save commits a new check; while it has that value Save
        /// checks CREATE rights and inserts, and otherwise it checks WRITE rights and updates.
        /// </summary>
        public int CheckID { get; set; } = Basic.IDNull;

        public string Batch { get; set; } = String.Empty;

        public DateTime CheckDate { get; set; } = Basic.DateNull;

        public int EmployeeID { get; set; }

        public int GLID { get; set; }

        private string _sCheckNumber = String.Empty;
        public string CheckNumber
        {
            get { return _sCheckNumber; } 
            set { _sCheckNumber = value; } 
        }
        public string Description { get; set; } = String.Empty;

        public currency Amount { get; set; } = 0;

        /// <summary>
        /// The collection is created empty with the object; Load appends to it without clearing it
        /// first, and Save writes its items in index order.
        /// </summary>
        public CoPRCheckDetails Details { get; set; } = new CoPRCheckDetails();

        public CoPRCheckDetail CreateCheckDetail()
        {
            return new CoPRCheckDetail();
        }

        /// <summary>
        /// Loads an existing Payroll Check from the database
        /// </summary>
        /// <param name="iCheckID">integer of the primary key of the check to load</param>
        /// <param name="bLoadForGUI">boolean - true if this will be used for UI (load descriptions of linked items too)</param>
        public void Load(int iCheckID, bool bLoadForGUI)
        {
            DG.DB.Results crsTemp = null;

            // A single SQLString holds both statements and the one @CheckID parameter that both of
            // them use.
            SQLString sqlLoad = new SQLString();

            CoPRCheckDetail oCheckDetail = null;

            // Load from PRChecks
            sqlLoad.Append("SELECT c.* ");
            sqlLoad.Append("FROM PRChecks c ");
            // The line break ends the header statement, so the detail statement that follows runs
            // as the second statement of the same batch.
            sqlLoad.Append("WHERE CheckID = [@CheckID] \r\n");
            // Load from PRCheckDetails
            if (bLoadForGUI)
            {
                // Load from PRCheckDetails with descriptions
                sqlLoad.Append("SELECT cd.*, a.AccountNumber, a.AccountName, d.DeptNumber, d.DeptName, b.BranchNumber, b.BranchName, ");
                sqlLoad.Append("div.DivisionNumber, div.DivisionName, bsg.BalanceSheetGroupNumber, bsg.BalanceSheetGroupName ");
                sqlLoad.Append("FROM PRCheckDetails cd ");
                sqlLoad.Append("INNER JOIN GLBranches b ON cd.BranchID = b.BranchID ");
                sqlLoad.Append("LEFT JOIN GLDivisions div ON div.DivisionID = cd.DivisionID ");
                sqlLoad.Append("LEFT JOIN GLBalanceSheetGroups bsg ON bsg.BalanceSheetGroupID = cd.BalanceSheetGroupID ");
                sqlLoad.Append("LEFT JOIN GLAccounts a ON cd.GLID = a.AccountID ");
                sqlLoad.Append("LEFT JOIN GLDepts d ON cd.DeptID = d.DeptID ");
                // Ordering by DetailID returns the lines in the order Save numbered them, 1 to n.
                sqlLoad.Append("WHERE cd.CheckID = [@CheckID]  ORDER BY DetailID ");
            }
            else
            {
                // Load from PRCheckDetails without descriptions
                sqlLoad.Append("SELECT cd.* ");
                sqlLoad.Append("FROM PRCheckDetails cd ");
                sqlLoad.Append("WHERE cd.CheckID = [@CheckID]  ORDER BY DetailID ");
            }

            // The parameter is added after both statements are built and applies to every
            // [@CheckID] reference in the batch.
            sqlLoad.addInt("@CheckID", iCheckID);


            if (DG.DB.Connection.ExecuteSQLStringWithRs(sqlLoad, out crsTemp))
            {
                // The key comes from the argument, not from the result row.
                this.CheckID = iCheckID;
                this.EmployeeID = crsTemp.NZFieldValueID("EmployeeID");
                this.GLID = crsTemp.NZFieldValueID("GLID");
                this.CheckDate = crsTemp.FieldValueDateTime("Date");
                this.CheckNumber = ConvertNull.Zns(crsTemp.FieldValueString("CheckNumber"));
                this.Description = ConvertNull.Zns(crsTemp.FieldValueString("Description"));
                this.Batch = ConvertNull.Zns(crsTemp.FieldValueString("Batch"));
                this.Amount = crsTemp.FieldValueCurrency("Amount");

                

                // Load from PRCheckDetails  NextResults moves to the next SQL statement in the batch that was sent ie: PRCheckDetails
                if (crsTemp.NextResults())
                {
                    // Each pass builds one detail from the current row, and the MoveNext at the
                    // end of the pass is what advances the loop.
                    while (crsTemp.HasMoreRecords())
                    {
                        oCheckDetail = this.CreateCheckDetail();

                        oCheckDetail.Amount = crsTemp.FieldValueCurrency("Amount");
                        oCheckDetail.DeptID = crsTemp.NZFieldValueID("DeptID");
                        oCheckDetail.BranchID = crsTemp.NZFieldValueID("BranchID");
                        oCheckDetail.DivisionID = crsTemp.NZFieldValueID("DivisionID");
                        oCheckDetail.BalanceSheetGroupID = crsTemp.NZFieldValueID("BalanceSheetGroupID");

                        oCheckDetail.Description = crsTemp.NZFieldValueString("Description");
                        oCheckDetail.GLID = crsTemp.NZFieldValueID("GLID");
                        // The name and number columns exist only in the GUI query, so they are
                        // read only when that query was sent.
                        if (bLoadForGUI)
                        {
                            oCheckDetail.AccountName = crsTemp.NZFieldValueString("AccountName");
                            oCheckDetail.AccountNumber = crsTemp.NZFieldValueString("AccountNumber");
                            oCheckDetail.DeptNumber = crsTemp.NZFieldValueString("DeptNumber");
                            oCheckDetail.DeptName = crsTemp.NZFieldValueString("DeptName");
                            oCheckDetail.BranchName = crsTemp.NZFieldValueString("BranchName");
                            oCheckDetail.BranchNumber = crsTemp.NZFieldValueString("BranchNumber");
                            oCheckDetail.DivisionName = crsTemp.NZFieldValueString("DivisionName");
                            oCheckDetail.DivisionNumber = crsTemp.NZFieldValueString("DivisionNumber");
                            oCheckDetail.BalanceSheetGroupName = crsTemp.NZFieldValueString("BalanceSheetGroupName");
                            oCheckDetail.BalanceSheetGroupNumber = crsTemp.NZFieldValueString("BalanceSheetGroupNumber");
                        }

                        Details.Add(oCheckDetail);
                        oCheckDetail = null;
                        crsTemp.MoveNext();
                    }
                }
            }
            // This runs whether or not the query returned results.
            DG.DB.Connection.CloseResults(crsTemp);
        }


        /// <summary>Save Payroll Check.</summary>
        /// <returns is="integer">The check id of the saved check.</returns>
        public int Save()
        {

            int iNewCheckID = 0;
            DG.DB.SQLStatement sqlSave = null;
            bool bTransActive = false;

            try
            {
                // Rights are checked before the transaction begins, so a failed check leaves no
                // transaction open.
                if (this.CheckID != Basic.IDNull)
                {
                    DG.DB.Utils.Core.CheckRights("PRChecks", DG.DB.Utils.Core.CO_RIGHTS_ENUM.WRITE);
                }
                else
                {
                    DG.DB.Utils.Core.CheckRights("PRChecks", DG.DB.Utils.Core.CO_RIGHTS_ENUM.CREATE);
                }

                sqlSave = new DG.DB.SQLStatement();
                sqlSave.Reset("PRChecks");
                sqlSave.addString("Batch", this.Batch);
                sqlSave.addDateTime("Date", this.CheckDate);
                sqlSave.addString("CheckNumber", this.CheckNumber);
                sqlSave.addZNInt("EmployeeID", this.EmployeeID);
                sqlSave.addString("Description", this.Description);
                sqlSave.addZNInt("GLID", this.GLID);
                sqlSave.addCurrency("Amount", this.Amount);
                sqlSave.addString("UpdatorID", DG.Environment.Common.AppUserName);

                // bTransActive is passed by ref so the finally block can roll back if CommitTrans
                // is never reached.
                DG.DB.Connection.BeginTrans("PRCheck_Save", ref bTransActive);

                // On the update path every existing detail row for the check is deleted and all of
                // Details is inserted again below, so a line removed from Details disappears from
                // the table. Only this path sets LastUpdate.
                if (this.CheckID != Basic.IDNull)
                {
                    iNewCheckID = this.CheckID;
                    DG.DB.SQLStatement sqlDelete = new DG.DB.SQLStatement();
                    sqlDelete.Reset("PRCheckDetails");
                    sqlDelete.Where.Append("CheckID = [@CheckID]");
                    sqlDelete.Where.addInt("@CheckID", iNewCheckID);
                    DG.DB.Connection.ExecuteStatement(sqlDelete, DG.DB.SQLStatement.StatementType.stDelete);
                    sqlDelete = null;
                    sqlSave.addPreparedString("LastUpdate", "GETDATE()");
                    sqlSave.Where.Append("CheckID = [@CheckID]");
                    sqlSave.Where.addInt("@CheckID", iNewCheckID);
                    DG.DB.Connection.ExecuteStatement(sqlSave, DG.DB.SQLStatement.StatementType.stUpdate);
                }
                else
                {
                    sqlSave.addString("CreatorID", DG.Environment.Common.AppUserName);
                    // A new key comes from GetCounter and is written into the CheckID column
                    // explicitly, rather than being taken from the insert's result.
                    iNewCheckID = DG.DB.Utils.Core.GetCounter("PRChecks", "CheckID");
                    sqlSave.addInt("CheckID", iNewCheckID);
                    DG.DB.Connection.ExecuteStatement(sqlSave, DG.DB.SQLStatement.StatementType.stInsert, false);
                }

                // The header statement object is reused, with Reset retargeting it at
                // PRCheckDetails for each line. DetailID is the position plus one, so three lines
                // get 1, 2 and 3 whatever numbers they had when loaded.
                for (int i = 0; i <= Details.Count - 1; i++)
                {
                    sqlSave.Reset("PRCheckDetails");
                    sqlSave.addInt("CheckID", iNewCheckID);
                    sqlSave.addInt("DetailID", i + 1);
                    sqlSave.addString("Description", Details[i].Description);
                    sqlSave.addZNInt("GLID", Details[i].GLID);
                    sqlSave.addZNInt("DeptID", Details[i].DeptID);
                    sqlSave.addZNInt("BranchID", Details[i].BranchID);
                    sqlSave.addZNInt("DivisionID", Details[i].DivisionID);
                    sqlSave.addZNInt("BalanceSheetGroupID", Details[i].BalanceSheetGroupID);
                    sqlSave.addCurrency("Amount", Details[i].Amount);
                    // Because the rows are recreated on every save, CreatorID on each detail is
                    // the user of the latest save.
                    sqlSave.addString("CreatorID", DG.Environment.Common.AppUserName);
                    sqlSave.addString("UpdatorID", DG.Environment.Common.AppUserName);
                    DG.DB.Connection.ExecuteStatement(sqlSave, DG.DB.SQLStatement.StatementType.stInsert, false);
                }

                DG.DB.Connection.CommitTrans("PRCheck_Save", ref bTransActive);

                sqlSave = null;

                // Return the check id
                this.CheckID = iNewCheckID;
                return this.CheckID;
            }
            finally
            {
                // There is no catch, so exceptions reach the caller after this rollback.
                if (bTransActive)
                {
                    DG.DB.Connection.RollbackTrans("PRCheck_Save", bTransActive);
                }
            }
        }


        /// <summary>Deletes a Payroll Check and its details.</summary>
        /// <param name="lngCheckID" type="Integer">The check id of the check to delete.</param>
        public void Delete(int lngCheckID)
        {
            string sSQL = String.Empty;
            bool bTransActive = false;

            try
            {
                // Needs DELETE rights on PRChecks; the detail rows go first and then the header,
                // inside one transaction.
                DG.DB.Utils.Core.CheckRights("PRChecks", DG.DB.Utils.Core.CO_RIGHTS_ENUM.DELETE);

                DG.DB.Connection.BeginTrans("PRCheck_Delete", ref bTransActive);

                sSQL = "DELETE PRCheckDetails WHERE CheckID = " + lngCheckID.ToString();
                DG.DB.Connection.Execute(sSQL);
                sSQL = "DELETE PRChecks WHERE CheckID = " + lngCheckID.ToString();
                DG.DB.Connection.Execute(sSQL);

                DG.DB.Connection.CommitTrans("PRCheck_Delete", ref bTransActive);
            }
            finally
            {
                if (bTransActive)
                {
                    DG.DB.Connection.RollbackTrans("PRCheck_Delete", bTransActive);
                }
            }

        }


        /// <summary>
        /// Posts a check to a payment object and returns the new payment.
        /// </summary>
        /// <param name="iCheckID">integer - check id of the check to post</param>
        /// <param name="lngDatePeriod">the date period number.</param>
        /// <param name="lngPeriod">the period number.</param>
        /// <returns>The payment id of the new payment for the check</returns>
        public int PostToPayment(int iCheckID, int lngDatePeriod, int lngPeriod)
        {
            int iPaymentID = 0;
            bool bTransActive = false;
            CoPRPayment oPayment;
            CoPRCheckDetail oDetail;
            CoPRPaymentDetail oPaymentDetail;

            try
            {
                // Needs CREATE rights on PRPayments, checked before anything is loaded.
                CO.CheckRights("PRPayments", CO.CO_RIGHTS_ENUM.CREATE);
                // Loads without the descriptive columns, since only keys, amounts and descriptions
                // are copied to the payment.
                this.Load(iCheckID, false);
                oPayment = new DG.EA.BL.CoPRPayment();
                oPayment.PaymentNumber = "(Next)";
                oPayment.PaymentType = "P";
                oPayment.EmployeeID = this.EmployeeID;
                oPayment.Description = this.Description;
                oPayment.CheckDate = this.CheckDate;
                oPayment.Period = lngPeriod;
                oPayment.DatePeriod = lngDatePeriod;
                oPayment.Method = "CH";
                oPayment.CheckNumber = this.CheckNumber;
                oPayment.GLID = this.GLID;
                oPayment.Amount = this.Amount;
                // The payment's balance sheet group comes from the CBAccounts row whose AccountID
                // equals the check's GLID.
                oPayment.CashbookBalanceSheetGroupID = Connection.GetSingleDBValueNZInt("BalanceSheetGroupID", "CBAccounts", "AccountID = " + this.GLID);
                for (int i = 0; i <= this.Details.Count - 1; i++)
                {
                    oDetail = this.Details[i];

                    // This return comes before any transaction begins, so nothing has been written
                    // when a detail lacks a GL account.
                    if (oDetail.GLID == Basic.IDNull)
                    {   // a detail without a GL account can't be posted
                        return Basic.IDNull;
                    }

                    oPaymentDetail = new CoPRPaymentDetail();
                    oPaymentDetail.Description = oDetail.Description;
                    oPaymentDetail.GLID = oDetail.GLID;
                    oPaymentDetail.DeptID = oDetail.DeptID;
                    oPaymentDetail.BranchID = oDetail.BranchID;
                    oPaymentDetail.DivisionID = oDetail.DivisionID;
                    oPaymentDetail.Amount = oDetail.Amount;
                    oPayment.Details.Add(oPaymentDetail);
                    oDetail = null;
                    oPaymentDetail = null;
                }

                // Validation also runs before the transaction, and a failure returns Basic.IDNull
                // with the check untouched.
                if (oPayment.ValidateForSave(false) == false)
                {
                    return Basic.IDNull;
                }

                // The payment save and the check delete both run after this point. The check is
                // deleted only if the payment save returned without an exception, and an exception
                // from either one rolls this transaction back in the finally block.
                Connection.BeginTrans("PostCheckToPayment", ref bTransActive);

                iPaymentID = oPayment.Save(false);

                this.Delete(iCheckID);

                Connection.CommitTrans("PostCheckToPayment", ref bTransActive);
            }
            finally
            {
                if (bTransActive)
                    Connection.RollbackTrans("PostCheckToPayment", bTransActive);
            }

            // This is reached only after the commit; the two early returns yield Basic.IDNull
            // instead.
            return iPaymentID;

        }
    }
}
