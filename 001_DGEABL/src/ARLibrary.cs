/*
 * Static accounts-receivable helpers that read invoice tax detail rows into a keyed collection,
 * map transaction type IDs to receivable/payable base types, post batches of receipts, run the
 * finance-charge calculation by customer ID range, and record or report invoice voids. Receipt
 * posting runs in two passes. A preparation pass fills each receipt's ReceivablePayable object. A
 * single transaction then saves that object, inserts the receipt and its detail rows, calls a
 * stored procedure for each receipt, and applies contract and void updates. All database work goes
 * through the static Connection, and both methods that open transactions roll back in their
 * finally block when the commit was not reached.
 */
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Utils;
using static DG.Utils.ProgressIndicatorUtils;
using System;
using System.Collections.Generic;
using System.Data;

namespace DG.EA.BL
{
     using DG.Environment;
    
     class ARLibrary
    {
        private const string ME_NAME = "ARLibrary";
        
        /// <summary>
        /// Reads every ARInvoiceTaxDetails row for the invoice and adds each one as a CoShTaxDetail
        /// under the key it reports through GetKey. When no rows match, the empty collection is
        /// returned. The result set is closed after the loop whether or not any rows were read.
        /// </summary>
        public static CoShTaxDetails AR_GetInvoiceTaxDetails(int lInvoiceID)
        {
            Results rs = null;
            CoShTaxDetails objTaxDetails = new CoShTaxDetails();
            CoShTaxDetail td = null;
            string sSQL = string.Empty;

            sSQL = "SELECT TaxAuthorityID, TaxCodeID, TaxExemptCodeID, GLID, Rate, TaxFlags, DetailType, Taxable, " +
                    "TaxFlagID, InvoiceExceptionID, ItemUnitExceptionID, TaxFlagExceptionID " +
                    "FROM ARInvoiceTaxDetails WHERE InvoiceID = " + lInvoiceID.ToString();

            if (Connection.GetResults(sSQL, out rs))
            {
                while (rs.HasMoreRecords())
                {
                    td = new CoShTaxDetail();

                    td.TaxAuthorityID       = rs.FieldValueInt("TaxAuthorityID");
                    td.TaxCodeID            = rs.FieldValueInt("TaxCodeID");
                    // TaxExemptCodeID may also be null, so it uses the NZ reader like the nullable
                    // fields below.
                    td.TaxExemptCodeID      = rs.NZFieldValueInt("TaxExemptCodeID");
                    // The GLID column is stored in LiabilityGLID; the column and the property have
                    // different names.
                    td.LiabilityGLID        = rs.FieldValueInt("GLID");
                    td.Rate                 = rs.FieldValueDouble("Rate");
                    td.TaxFlags             = rs.FieldValueInt("TaxFlags");
                    // TaxFlagID and the three exception IDs can be null, so they are read
                    // through NZ readers.
                    td.TaxFlagID            = rs.NZFieldValueInt("TaxFlagID");
                    td.InvoiceExceptionID   = rs.NZFieldValueInt("InvoiceExceptionID");
                    td.ItemUnitExceptionID  = rs.NZFieldValueInt("ItemUnitExceptionID");
                    td.TaxFlagExceptionID   = rs.NZFieldValueInt("TaxFlagExceptionID");
                    td.DetailType           = rs.FieldValueInt("DetailType");
                    td.Taxable              = rs.FieldValueBool("Taxable");

                    objTaxDetails.Add(td, td.GetKey);

                    td = null;

                    // Advancing is required here, or HasMoreRecords would keep seeing the same
                    // row.
                    rs.MoveNext();
                }
            }

            Connection.CloseResults(rs);

            return objTaxDetails;
        }


        /// <summary>
        /// Sorts a transaction type ID into one of four base types by the listed case labels: 1 to
        /// 13 give invoice; 14, 15, 18, 19, 109 and 110 give receipt; 22 to 29 give AP payment; 40
        /// to 45 give AP voucher. Any other ID, for example 16 or 30, throws ApplicationException,
        /// so callers must pass only listed IDs.
        /// </summary>
        public static CoARAPReceivablePayable.enumBaseTypeID GetReceivablePayableBaseTypeID(int iTransactionTypeID)
        {
            switch (iTransactionTypeID)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                case 10:
                case 11:
                case 12:
                case 13:
                    return CoARAPReceivablePayable.enumBaseTypeID.btARInvoice;
                case 14:
                case 15:
                case 18:
                case 19:
                case 109:
                case 110:
                    return CoARAPReceivablePayable.enumBaseTypeID.btARReceipt;
                case 22:
                case 23:
                case 24:
                case 25:
                case 26:
                case 27:
                case 28:
                case 29:
                    return CoARAPReceivablePayable.enumBaseTypeID.btAPPayment;
                case 40:
                case 41:
                case 42:
                case 43:
                case 44:
                case 45:
                    return CoARAPReceivablePayable.enumBaseTypeID.btAPVoucher;
                default:
                    throw new ApplicationException("Unknown receivable payable base typeid");
            }
        }
        
        /// <summary>
        /// Posts each receipt in the collection and returns the ReceiptID given to the last one
        /// processed, or 0 when the collection is empty. A void ID switches the method into void
        /// mode: amounts come from UnappliedForVoids, distributions and contract activation are
        /// skipped, a credit memo ID is linked to the AD receipt, and each receipt's VoidingID
        /// target is marked as voided.
        /// </summary>
        public static int AR_PostReceipt(CoARReceipts objReceipts, int lVoidID)
        {
            int lReceiptID = 0;
            string sSQL = string.Empty;
            bool bInTrans = false;
            CoARReceipt oReceipts = null;
            int lCreditMemoID = 0;
            string sReceiptNumber = string.Empty;
            bool bIsAppliedVoid = false;
            int lSalesTaxCreditMemoID = 0;
            CoProcess oProcess = new CoProcess();
            SQLStatement sqlStmt = null;
            SQLString sqlStr = null;
            string SQL = string.Empty;

            try
            {
                #region Validate
                // Preparation pass, run before the transaction opens: copies the customer, dates,
                // periods and transaction type onto each receipt's ReceivablePayable and fills in
                // its amounts.
                for (int i = 0; i < objReceipts.Count; i++)
                {
                    oReceipts = objReceipts[i];

                    // A missing branch falls back to the default branch of the GL branches on the
                    // current connection.
                    if (oReceipts.BranchID == DG.DB.Utils.Basic.IDNull)
                        oReceipts.BranchID = CoConnection.Instance.GL.Branches.DefaultBranchID;

                    oReceipts.ReceivablePayable.CustomerID = oReceipts.CustomerID;
                    oReceipts.ReceivablePayable.Date = oReceipts.TransDate;
                    oReceipts.ReceivablePayable.DatePeriod = oReceipts.DatePeriod;
                    oReceipts.ReceivablePayable.DueDate = oReceipts.TransDate;
                    oReceipts.ReceivablePayable.Period = oReceipts.Period;
                    // SetTransactionType must run before its TransactionTypeID is copied onto the
                    // receivable object on the next line.
                    oReceipts.SetTransactionType();
                    oReceipts.ReceivablePayable.TransactionTypeID = oReceipts.TransactionTypeID;

                    // Both branches store the receipt amount negated, so a receipt of 250 becomes
                    // -250 on the receivable object.
                    if (oReceipts.ReceiptType == CoARReceipts.ReceiptTypeCode.AD.ToString())
                    {
                        oReceipts.ReceivablePayable.Amount = (double)(-oReceipts.Amount);
                    }
                    else
                    {
                        oReceipts.ReceivablePayable.Amount = (double)(-oReceipts.Amount);
                    }

                    // The open amount is 0 for AD receipts and for every receipt in void mode.
                    // Otherwise it is the negated unapplied amount, so an Unapplied of 40 gives
                    // -40.
                    if (oReceipts.ReceiptType == CoARReceipts.ReceiptTypeCode.AD.ToString())
                    {
                        oReceipts.ReceivablePayable.OpenAmount = 0;
                    }
                    else
                    {
                        if (lVoidID == DG.DB.Utils.Basic.IDNull)
                            oReceipts.ReceivablePayable.OpenAmount = (double)-oReceipts.Unapplied;
                        else
                            oReceipts.ReceivablePayable.OpenAmount = 0;
                    }

                    // The original unapplied amount is negated in both cases and comes from
                    // UnappliedForVoids in void mode.
                    if (lVoidID == DG.DB.Utils.Basic.IDNull)
                        oReceipts.ReceivablePayable.OrigUnappliedAmount = (double)-oReceipts.Unapplied;
                    else
                        oReceipts.ReceivablePayable.OrigUnappliedAmount = (double)-oReceipts.UnappliedForVoids;

                    // Distributions are built from the receipt only when it is not a void.
                    if (lVoidID == DG.DB.Utils.Basic.IDNull)
                        oReceipts.PopulateReceivablePayableDistributions();

                    // Master IDs are kept only for AD and AI receipts and are cleared on all
                    // others.
                    if (oReceipts.ReceiptType != CoARReceipts.ReceiptTypeCode.AD.ToString() &&
                        oReceipts.ReceiptType != CoARReceipts.ReceiptTypeCode.AI.ToString())
                        oReceipts.ReceivablePayable.ClearMasterIDs();

                    oReceipts.ReceivablePayable.SetUpForIntercompanyEntriesForDistributions(lVoidID != DG.DB.Utils.Basic.IDNull);

                    // Called last in the pass, because it prepares the open-amount update
                    // statements from the state set above.
                    oReceipts.ReceivablePayable.PrepareAppliedToSqlUpdateStatementForOpenAmounts();
                }

                #endregion

                // One transaction spans the writes for all receipts, so a failure on any receipt
                // undoes the whole batch. bInTrans is passed by reference and checked in the
                // finally block.
                Connection.BeginTrans(System.Reflection.MethodBase.GetCurrentMethod().Name, ref bInTrans);
            
                #region SetVariablesForVoid
                // Reads the Type of the receipt whose ID equals lVoidID. When it is AD,
                // bIsAppliedVoid stops the AD receipt below from taking the credit memo ID as its
                // AppliedID.
                if (Connection.GetSingleDBValueString("Type", TableName.ARReceipts, "ReceiptID = " + lVoidID.ToString()).Trim() == CoARReceipts.ReceiptTypeCode.AD.ToString())
                {
                    bIsAppliedVoid = true;
                }
                #endregion

                bool bIsNewRegCounterItem = false;
                Results oResults = null;
                Command sqlCmd = null;

                for (int i = 0; i < objReceipts.Count; i++)
                {
                    oReceipts = objReceipts[i];

                    #region PrepatingReceipt
                    // A placeholder receipt number is replaced by the next AR register counter
                    // value for the receipt type. GetResults returns false when no receipt of that
                    // type already has the number, which ends the loop, so numbers already in use
                    // are skipped until a free one is found.
                    if (Consts.IsNextRegCounterKey(oReceipts.ReceiptNumber))
                    {
                        bIsNewRegCounterItem = true;
                        while (bIsNewRegCounterItem)
                        {
                            oReceipts.ReceiptNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.RSK_AR, oReceipts.ReceiptType);
                            SQL = "SELECT 1 FROM ARReceipts WHERE Type = " + DG.DB.Utils.Basic.SQLQuotedString(oReceipts.ReceiptType) + " AND ReceiptNumber = " + DG.DB.Utils.Basic.SQLQuotedString(oReceipts.ReceiptNumber);

                            if (!Connection.GetResults(SQL, out oResults))
                            {
                                bIsNewRegCounterItem = false;
                            }
                            Connection.CloseResults(oResults);
                        }
                    }

                    // Each receipt gets a fresh ReceiptID from the table counter. The same ID is
                    // used for its detail rows, the stored procedure call and the void update.
                    lReceiptID = Core.GetCounter(TableName.ARReceipts, ColumnName.ReceiptID);

                    // In void mode the non-AD receipt's ID is kept as the credit memo ID. The AD
                    // receipt reads it at the AppliedID step, so it only has a value if the non-AD
                    // receipt comes earlier in the collection.
                    if (lVoidID > 0 && oReceipts.ReceiptType != CoARReceipts.ReceiptTypeCode.AD.ToString())
                    {
                        lCreditMemoID = lReceiptID;
                        sReceiptNumber = oReceipts.ReceiptNumber;
                    }

                    if (oReceipts.BranchID == DG.DB.Utils.Basic.IDNull)
                        oReceipts.BranchID = CoConnection.Instance.GL.Branches.DefaultBranchID;


                    #region Insert Queries
                    sqlStmt = new SQLStatement();
                    sqlStr = new SQLString();

                    oReceipts.ReceivablePayable.Reference = oReceipts.ReceiptNumber;
                    // The receivable/payable record is saved first, with the receipt number as its
                    // reference, because the ID it returns is written into the receipt row.
                    oReceipts.ReceivablePayableID = oReceipts.ReceivablePayable.Save();
                    //============ Receipt update ===========

                    sqlStmt.Reset(TableName.ARReceipts);
                    sqlStmt.addInt(ColumnName.ReceiptID, lReceiptID);
                    sqlStmt.addString(ColumnName.ReceiptNumber, oReceipts.ReceiptNumber);
                    sqlStmt.addString(ColumnName.Type, oReceipts.ReceiptType);
                    sqlStmt.addString(ColumnName.SubType, oReceipts.ReceiptSubType);
                    sqlStmt.addInt(ColumnName.CustomerID, oReceipts.CustomerID);
                    sqlStmt.addDate(ColumnName.Date, oReceipts.TransDate);
                    sqlStmt.addInt(ColumnName.DatePeriod, oReceipts.DatePeriod);
                    sqlStmt.addInt(ColumnName.Period, oReceipts.Period);
                    sqlStmt.addString(ColumnName.Method, oReceipts.Method);
                    sqlStmt.addString(ColumnName.Description, oReceipts.Description);
                    sqlStmt.addInt(ColumnName.TransactionTypeID, oReceipts.TransactionTypeID);
                    sqlStmt.addZNString(ColumnName.CheckNumber, oReceipts.CheckNumber);
                    sqlStmt.addZNDate(ColumnName.CheckDate, oReceipts.CheckDate);
                    sqlStmt.addString(ColumnName.CardNumber, oReceipts.CardNumber);
                    sqlStmt.addString(ColumnName.ChargeAccountInfo, oReceipts.ChargeAccountInfo);
                    sqlStmt.addZNDate(ColumnName.CardExpDate, oReceipts.CardExpDate);
                    sqlStmt.addString(ColumnName.EFTReference, oReceipts.EFTReference);
                    sqlStmt.addInt(ColumnName.GLID, oReceipts.GLID);
                    // The amount is converted through double to currency and rounded by
                    // Numeric.RoundCurrency before it is stored.
                    sqlStmt.addCurrency(ColumnName.Amount, Numeric.RoundCurrency((currency)(double)oReceipts.Amount));
                    sqlStmt.addInt(ColumnName.UnappliedGLID, oReceipts.UnappliedGLID);
                    sqlStmt.addZNInt(ColumnName.FeeGLID, oReceipts.FeeGLID);
                    sqlStmt.addZNInt(ColumnName.FeeDeptID, oReceipts.FeeDeptID);
                    sqlStmt.addCurrency(ColumnName.Fee, oReceipts.Fee);
                    sqlStmt.addInt(ColumnName.ReceivablePayableID, oReceipts.ReceivablePayableID);
                    // OpenAmount is 0 when the receipt carries an applied receivable/payable ID.
                    // Otherwise it is the unapplied amount, which is positive here, unlike on the
                    // receivable object.
                    sqlStmt.addCurrency(ColumnName.OpenAmount, oReceipts.AppliedReceivablePayableID != DG.DB.Utils.Basic.IDNull ? 0 : oReceipts.Unapplied);
                    sqlStmt.addCurrency(ColumnName.Unapplied, lVoidID == DG.DB.Utils.Basic.IDNull ? oReceipts.Unapplied : oReceipts.UnappliedForVoids);

                    // For the AD receipt of a void whose voided receipt is not AD, AppliedID is
                    // the credit memo ID and AppliedReceivablePayableID is not written. Every
                    // other receipt carries its own applied IDs.
                    if (lVoidID > 0 && !bIsAppliedVoid && oReceipts.ReceiptType == CoARReceipts.ReceiptTypeCode.AD.ToString())
                    {
                        sqlStmt.addZNInt(ColumnName.AppliedID, lCreditMemoID);
                    }
                    else
                    {
                        sqlStmt.addZNInt(ColumnName.AppliedID, oReceipts.AppliedID);
                        sqlStmt.addZNInt(ColumnName.AppliedReceivablePayableID, oReceipts.AppliedReceivablePayableID);
                    }

                    // An empty Module is stored as A/R.
                    sqlStmt.addString(ColumnName.Module, oReceipts.Module == string.Empty ? "A/R" : oReceipts.Module);
                    sqlStmt.addString(ColumnName.Source, string.Empty);
                    sqlStmt.addString(ColumnName.Reference, string.Empty);

                    sqlStmt.addInt(ColumnName.BranchID, oReceipts.BranchID);
                    sqlStmt.addInt(ColumnName.DivisionID, oReceipts.DivisionID);
                    sqlStmt.addInt(ColumnName.BalanceSheetGroupID, oReceipts.BalanceSheetGroupID);
                    sqlStmt.addInt(ColumnName.NoteFlag, oReceipts.NoteFlag);
                    sqlStmt.addInt(ColumnName.NoteID, oReceipts.NoteID);
                    sqlStmt.addZNInt(ColumnName.CashbookBalanceSheetGroupID, oReceipts.CashbookBalanceSheetGroupID);
                    sqlStmt.addString(ColumnName.UpdatorID, Common.AppUserName);
                    sqlStmt.addString(ColumnName.CreatorID, Common.AppUserName);

                    Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.stINSERT);

                    //============ Receipt Detail update ===========
                    for (int z = 0; z < oReceipts.Details.Count; z++)
                    {
                        // Detail rows are numbered from 1 within each receipt.
                        sqlStmt.Reset(TableName.ARReceiptDetails);
                        sqlStmt.addInt(ColumnName.ReceiptID, lReceiptID);
                        sqlStmt.addInt(ColumnName.DetailID, z + 1);

                        // A detail targets an invoice when its application's base type is an AR
                        // invoice; otherwise it targets another receipt.
                        if (oReceipts.Details[z].ReceivablePayableApplication.ApplyToBaseTypeID == CoARAPReceivablePayable.enumBaseTypeID.btARInvoice)
                            sqlStmt.addInt(ColumnName.InvoiceID, oReceipts.Details[z].ApplyToID);
                        else
                            sqlStmt.addInt(ColumnName.ApplyToReceiptID, oReceipts.Details[z].ApplyToID);

                        // The discount GL account and department are written only when there is a
                        // term discount; otherwise both are passed to addZNInt as 0.
                        if (oReceipts.Details[z].TermDiscount != 0)
                        {
                            sqlStmt.addInt(ColumnName.TermDiscountGLID, oReceipts.Details[z].TermDiscountGLID);
                            sqlStmt.addZNInt(ColumnName.TermDiscountDeptID, oReceipts.Details[z].TermDiscountDeptID);
                        }
                        else
                        {
                            sqlStmt.addZNInt(ColumnName.TermDiscountGLID, 0);
                            sqlStmt.addZNInt(ColumnName.TermDiscountDeptID, 0);
                        }

                        sqlStmt.addCurrency(ColumnName.TermDiscount, Numeric.RoundCurrency((currency)(double)oReceipts.Details[z].TermDiscount));
                        sqlStmt.addInt(ColumnName.GLID, oReceipts.Details[z].GLID);
                        sqlStmt.addCurrency(ColumnName.Amount, Numeric.RoundCurrency((currency)(double)oReceipts.Details[z].Amount));
                        sqlStmt.addZNInt(ColumnName.SalesTaxCreditMemoID, lSalesTaxCreditMemoID);
                        sqlStmt.addString(ColumnName.UpdatorID, Common.AppUserName);
                        sqlStmt.addString(ColumnName.CreatorID, Common.AppUserName);

                        Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.stINSERT);

                        // Outside void mode, the IDs of targets flagged to change contract status
                        // are collected as a comma-separated list, for example "12,15,".
                        if (oReceipts.Details[z].ChangeContractStatus && lVoidID <= 0)
                            sSQL = sSQL + oReceipts.Details[z].ApplyToID.ToString() + ",";
                    }

                    //============ Charge Account ===========
                    if (oReceipts.ChargeAccountExists && oReceipts.ChargeAccountInfo.Length > 0)
                    {
                        // The charge account transaction is saved only when the flag is set and
                        // ChargeAccountInfo is not empty, and it is tied to the new receipt ID.
                        oReceipts.ChargeAccount.ReceiptID = lReceiptID;
                        oReceipts.ChargeAccount.SetChargeAccountDestType = CoARChargeAccount.enumChargeAccountDestType.cadtARReceiptTransaction;
                        oReceipts.ChargeAccount.SaveTransaction();
                    }

                    #region Post Receipts Stored Procedure
                    sqlCmd = new Command();

                    // This stored procedure has the same name as this method. It runs once per
                    // receipt, after that receipt's header and detail rows are inserted.
                    sqlCmd.SetProcedure(System.Reflection.MethodBase.GetCurrentMethod().Name, 1);
                    sqlCmd.AddInt("@vi_ReceiptID", lReceiptID);
                    Connection.ExecuteCommand(sqlCmd);

                    sqlCmd = null;
                    #endregion

                    // Trims the trailing comma, so "12,15," becomes "12,15". It then activates,
                    // with the receipt date, each contract linked to those invoices whose summed
                    // Due over all its billing invoices is zero or less. The list is emptied
                    // afterwards for the next receipt.
                    if (sSQL.Length > 0)
                    {
                        sSQL = sSQL.Substring(0, sSQL.Length - 1);

                        sqlStr.Reset();

                        sqlStr.Append(" UPDATE c ");
                        sqlStr.Append(" SET ContractStatusID = [@ActiveStatus] , Activated = [@TransDate] , Active = 1 ");
                        sqlStr.Append(" FROM SCContracts c ");
                        sqlStr.Append(" INNER JOIN (SELECT bc.ContractID,SUM(i.Due) [Due] ");
                        sqlStr.Append("                FROM ARInvoices i ");
                        sqlStr.Append("                INNER JOIN SCBillingContracts bc ON i.InvoiceID = bc.InvoiceID ");
                        sqlStr.Append("                INNER JOIN (SELECT DISTINCT ContractID FROM SCBillingContracts ");
                        sqlStr.Append("                            WHERE InvoiceID IN ([@InvoiceIDs])) bc2 ON bc2.ContractID = bc.ContractID ");
                        sqlStr.Append("                GROUP BY bc.ContractID HAVING SUM(i.Due) <= 0) ");
                        sqlStr.Append("                                       d ON d.ContractID = c.ContractID ");

                        sqlStr.addInt("@ActiveStatus", (int)CoSCContracts.contractStatusEnum.csAcitve);
                        sqlStr.addPreparedString("@InvoiceIDs", sSQL);
                        sqlStr.addDate("@TransDate", oReceipts.TransDate);

                        Connection.ExecuteSQLString(sqlStr);

                        sSQL = string.Empty;
                    }

                    // In void mode, the receipt named by VoidingID gets the new receipt as its
                    // VoidID and "[Void]" appended to its description. ISNULL turns a null
                    // description into just "[Void]".
                    if (lVoidID > 0)
                    {
                        sqlStr.Reset();

                        sqlStr.Append("UPDATE ARReceipts ");
                        sqlStr.Append(" SET VoidID = [@ReceiptID], Description = ISNULL(Description,'') + '[Void]' ");
                        sqlStr.Append("WHERE ReceiptID = [@VoidingID]");
                        sqlStr.addInt("@ReceiptID", lReceiptID);
                        sqlStr.addInt("@VoidingID", oReceipts.VoidingID);

                        Connection.ExecuteSQLString(sqlStr);
                    }

                    sqlStmt = null;
                    sqlStr = null;
                    oProcess = null;
                    #endregion
                }

                // The finally block rolls back whenever bInTrans is still set, which covers an
                // exception thrown before this commit.
                Connection.CommitTrans(System.Reflection.MethodBase.GetCurrentMethod().Name, ref bInTrans);
                #endregion
            }
            finally
            {
                if (bInTrans)
                    Connection.RollbackTrans(System.Reflection.MethodBase.GetCurrentMethod().Name, bInTrans);
            }

            return lReceiptID;
        }


        /*************************************
        ' AR_PostReceipt
        '    Post the receipt
        '************************************/
        public static int AR_PostReceipt(CoARReceipts objReceipts)
        {
            // Non-void posting: passing 0 makes every lVoidID > 0 test false.
            return AR_PostReceipt(objReceipts, 0);
        }

        /*************************************
        ' AR_CalcFinCharges
        '    Calculates Finance charges
        '************************************/
        public static void AR_CalcFinCharges(CoARQFinCharge objFinCharge, List<StepBatch> oCustomerIDRanges, IProgressIndicator oProgressListener)
        {
            // Each customer ID range runs in its own transaction, so a failure rolls back only the
            // range in progress; ranges finished earlier stay committed.
            bool bInTrans = false;

            try
            {
                int EndCustomerID = DG.DB.Utils.Basic.IDNull;
                SQLString sql = new SQLString();

                // Both working tables are emptied once, outside any transaction, before the first
                // range runs. With an empty range list, this is all the method does.
                sql.Append("	DELETE ARQFinChargeDetails ");
                sql.Append("	DELETE ARQFinChargeDetailDistributions ");

                Connection.ExecuteSQLString(sql);

                for (int i = 0; i < oCustomerIDRanges.Count; i++)
                {
                    // Progress reporting is optional, and the step number passed is 1-based.
                    if(oProgressListener != null)
                    {
                        oProgressListener.AdvanceStep("Calculating finance charges (" + oCustomerIDRanges[i].StepStartDisplayValue.ToString() + " of " + oCustomerIDRanges[i].RecordCountInAllSteps.ToString() + ")", i + 1);
                    }


                    Connection.BeginTrans(System.Reflection.MethodBase.GetCurrentMethod().Name, ref bInTrans);

                    Command sqlCmd = new Command();

                    // The stored procedure has the same name as this method. It receives the
                    // charge settings and the start and end customer IDs of the current range.
                    sqlCmd.SetProcedure(System.Reflection.MethodBase.GetCurrentMethod().Name, 10);
                    sqlCmd.AddDouble("@vx_PeriodicRate", objFinCharge.PeriodicRate);
                    sqlCmd.AddCurrency("@vm_MinCharge", objFinCharge.MinCharge);
                    sqlCmd.AddCurrency("@vm_MaxCharge", objFinCharge.MaxCharge);
                    sqlCmd.AddDate("@vd_StartDate", objFinCharge.StartDate);
                    sqlCmd.AddDate("@vd_CutoffDate", objFinCharge.CutoffDate);
                    sqlCmd.AddString("@vs_UserID", Common.AppUserName);
                    sqlCmd.AddBool("@vb_AvgDailyBalanceMode", objFinCharge.UseAvgDailyBalanceMethod);
                    sqlCmd.AddBool("@vb_ChargeOnFinanceCharges", objFinCharge.ApplyToFinanceChargeInvoices);
                    sqlCmd.AddInt("@vi_StartCustomerID", oCustomerIDRanges[i].StepStartRecordID);
                    sqlCmd.AddInt("@vi_EndCustomerID", oCustomerIDRanges[i].StepEndRecordID);

                    Connection.ExecuteCommand(sqlCmd);

                    sqlCmd = null;

                    Connection.CommitTrans(System.Reflection.MethodBase.GetCurrentMethod().Name, ref bInTrans);
                    // Cleared here so the finally block does not roll back after the last range
                    // has committed.
                    bInTrans = false;
                }
            }				
            finally
            {
                if (bInTrans)
                    Connection.RollbackTrans(System.Reflection.MethodBase.GetCurrentMethod().Name, bInTrans);
            }
        }



        /// <summary>
        /// Always ends by throwing InformationalException. The message names the lowercased type
        /// description of the voided document, then the type description and number of the invoice
        /// that voided it. If no invoice matches lngVoidID, that caption is empty.
        /// </summary>
        public static void AR_VoidedInvoiceVoidMsg(int lngVoidID, string strType)
        {
            Results rs = null;
            string sVoidedCaption = string.Empty;
            string SQL = string.Empty;

            SQL = @"SELECT it.Description, i.InvoiceNumber 
FROM ARInvoices i 
INNER JOIN SHInvoiceTypes it ON i.Type = it.Type 
WHERE InvoiceID = " + lngVoidID.ToString();

            if (Connection.GetResults(SQL, out rs))
            {
                sVoidedCaption = rs.FieldValueString("Description").ToLower() + " " + rs.FieldValueString("InvoiceNumber");
            }

            Connection.CloseResults(rs);

            throw new InformationalException(
                "This " + Connection.GetSingleDBValueString("Description", TableName.SHInvoiceTypes, "Type = " + DG.DB.Utils.Basic.SQLQuotedString(strType)).ToLower() +
                " has already been voided by " + sVoidedCaption + ".");
        }

        /// <summary>
        /// Marks the invoice as void, with the voiding ID and the current user. The VoidID IS NULL
        /// condition leaves an invoice that already has a VoidID unchanged. LastUpdate is passed as
        /// GetDate(), so the server clock sets it.
        /// </summary>
        public static void AR_SetVoidID(int lngVoidedID, int lngVoidingID)
        {
            SQLStatement sqlStmt = null;

            sqlStmt = new SQLStatement();

            sqlStmt.Reset(TableName.ARInvoices);
            sqlStmt.addInt(ColumnName.VoidID, lngVoidingID);
            sqlStmt.addBool(ColumnName.Void, true);
            sqlStmt.addString(ColumnName.UpdatorID, Common.AppUserName);
            sqlStmt.addPreparedString(ColumnName.LastUpdate, "GetDate()");
            sqlStmt.Where.Append("VoidID IS NULL AND InvoiceID = [@InvoiceID]");
            sqlStmt.Where.addInt("@InvoiceID", lngVoidedID);

            Connection.ExecuteStatement(sqlStmt, SQLStatement.StatementType.stUPDATE);
        }
    }
}
