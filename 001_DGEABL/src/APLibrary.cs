/*
 * Posts a batch of A/P payments in one database transaction and returns the last PaymentID
 * assigned. Each payment's receivable/payable record is prepared first, outside the transaction.
 * Then, in order, each payment gets a unique payment number and its receivable/payable is saved.
 * Its APPayments row and, for non-voids, its detail rows are inserted, and the AP_PostPayment
 * stored procedure runs. When voiding, the voided row is marked, and any currency gain or loss is
 * journaled. An exception anywhere rolls back the whole batch. The two obsolete overloads copy a
 * CoAPPayments collection into a list and forward here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using privilix.mivonex.bl.currency;
using privilix.mivonex.common;
using DG.DB;
using DG.DB.Utils;
using DG.EA.BL;
using DG.Environment;
using DG.Utils;

namespace DG.EA.BL
{
	internal class APLibrary
	{
		const string ME_NAME = "APLibrary";

		/// <summary>
		/// lVoidID, when set, is the payment being voided. Payments are posted in sequence order,
		/// so in a void an 'AD' payment can only point AppliedID at a non-AD payment that comes
		/// before it.
		/// </summary>
		public static int AP_PostPayment(IEnumerable<CoAPPayment> payments, int lVoidID = 0)
		// AP_PostPayment: copied from original A/P Payment; returns PaymentID
		{
			SQLStatement objStmt;
			Command objCmd = null;

			int lPaymentID = 0;
			bool bInTrans = false;
            CoAPPayment objPayment= null;
            int lArchivePaymentID = 0;
            string strArchivePaymentNumber = string.Empty;
            bool bIsAdvanceVoid = false;

			CoProcess objPM = new CoProcess();

			try
			{
                // The sequence is read once so both loops see the same payments; a null sequence
                // makes ToList throw before anything is written.
                List<CoAPPayment> objPayments = payments.ToList();
                
                for (int i=0;i<objPayments.Count;i++)
				{
                    objPayment = objPayments[i];
					// Payments without a branch take the GL default branch.
					if (objPayment.BranchID == Basic.IDNull)
						objPayment.BranchID = CoConnection.Instance.GL.Branches.DefaultBranchID;

					// Copies the payment header into its linked receivable/payable; DueDate is set
					// to the transaction date.
					objPayment.ReceivablePayable.VendorID = objPayment.VendorID;
					objPayment.ReceivablePayable.Date = objPayment.TransDate;
					objPayment.ReceivablePayable.DatePeriod = objPayment.DatePeriod;
					objPayment.ReceivablePayable.DueDate = objPayment.TransDate;
					objPayment.ReceivablePayable.Period = objPayment.Period;
					// TransactionTypeID is copied after SetTransactionType runs, so the
					// receivable/payable gets whatever that call assigns.
					objPayment.SetTransactionType();
					objPayment.ReceivablePayable.TransactionTypeID = objPayment.TransactionTypeID;
					objPayment.ReceivablePayable.Amount = objPayment.Amount;
					// Advance deposits ('AD') and every payment in a void start with no open
					// amount. Otherwise the unapplied amount stays open: Unapplied 600 opens 600
					// on a normal post, but 0 as an AD or in a void.
					objPayment.ReceivablePayable.OpenAmount = (objPayment.PaymentType == "AD" || lVoidID != Basic.IDNull) ? 0 : objPayment.Unapplied;
					// Voids record UnappliedForVoids as the original unapplied amount instead of
					// Unapplied.
					objPayment.ReceivablePayable.OrigUnappliedAmount = (lVoidID == Basic.IDNull) ? objPayment.Unapplied : objPayment.UnappliedForVoids;

					// Distributions are rebuilt only for non-void postings.
					if (lVoidID == Basic.IDNull)
						objPayment.PopulateReceivablePayableDistributions();
					// Only the advance types 'AD' and 'AI' keep their master IDs.
					if (objPayment.PaymentType != "AD" && objPayment.PaymentType != "AI")
                        objPayment.ReceivablePayable.ClearMasterIDs();
					// The flag tells the intercompany setup whether this posting is a void.
					objPayment.ReceivablePayable.SetUpForIntercompanyEntriesForDistributions(lVoidID == Basic.IDNull ? false : true);
					objPayment.ReceivablePayable.PrepareAppliedToSqlUpdateStatementForOpenAmounts();
				}

				
				// Everything above runs outside the transaction. From here every write shares one
				// transaction, which the finally block rolls back unless it was committed.
				Connection.BeginTrans("AP_PostPayment", ref bInTrans);

                //the object for advanced payment is sent twice in the controller through batchstates and to update the ReceivablePayable again and again, checking the paymenttype of the first object
                //so that this check will be done only once
                if (Connection.GetSingleDBValueString("Type", "APPayments" , "PaymentID = " + lVoidID.ToString()).Trim() == "AD") {
                    bIsAdvanceVoid = true;
                }
				Results objRes = null;
				bool bRegUpdate;
				SQLString sql = null;

				for (int i=0;i<objPayments.Count;i++)
				{
                    objPayment = objPayments[i];
					// if we're updating one of the REGCOUNTERS
					if (Consts.IsNextRegCounterKey(objPayment.PaymentNumber))
					{
						bRegUpdate = true;
						sql = new SQLString();
						sql.Append("SELECT 1 FROM APPayments WHERE Type = [@Type] AND PaymentNumber = [@PaymentNumber]");
						// Keeps drawing the next counter value for this payment type until no
						// APPayments row already has that Type and number, so numbers already in
						// use are skipped.
						while(bRegUpdate)
						{
							objPayment.PaymentNumber = Core.GetRegCounter(0, "Config\\A/P", objPayment.PaymentType);
							sql.ResetParams();
							sql.addString("@PaymentNumber", objPayment.PaymentNumber);
							sql.addString("@Type", objPayment.PaymentType);

							// get payment rs by payment number
							if (!Connection.ExecuteSQLStringWithRs(sql, out objRes))
								// Not Found -- no further action needed
								bRegUpdate = false;
							// Results are closed on every pass, found or not.
							Connection.CloseResults(objRes);
						}
						sql = null;
					}

					// A fresh PaymentID is drawn per payment; after the loop lPaymentID holds the
					// last one, which is what the method returns.
					lPaymentID = Core.GetCounter("APPayments","PaymentID");
                    //since adavnce deposit void creates a new  reversal advance deposit, to ref that we need an original paymnt id
                    if (lVoidID > 0 &&  objPayment.PaymentType != "AD")
                    {
                        // Remembered from the non-AD payment of a void so a later 'AD' payment in
                        // the same call can set AppliedID to it.
                        lArchivePaymentID = lPaymentID;
                        strArchivePaymentNumber = objPayment.PaymentNumber;
                    }

					// Populate the Receivable as if it's the master. This also allows for master/detail creation, in cases where there are distributions
					//   and we need to create 2 arpayables -- one for the receivable master and the other for the branch/div/detail that hold the gl ids
                    objPayment.ReceivablePayable.Reference = objPayment.PaymentNumber;
                    // The receivable/payable is saved first so its new ID can be written on the
                    // payment row.
                    objPayment.ReceivablePayableID = objPayment.ReceivablePayable.Save();

					//  save payment record
					objStmt = new SQLStatement();
					objStmt.Reset("APPayments");
					objStmt.addInt("PaymentID", lPaymentID);
					objStmt.addString("PaymentNumber", objPayment.PaymentNumber);
					objStmt.addInt("TransactionTypeID", objPayment.TransactionTypeID);
					objStmt.addString("Type", objPayment.PaymentType);
					objStmt.addString("SubType", objPayment.PaymentSubType);
					objStmt.addInt("VendorID", objPayment.VendorID);
					objStmt.addDate("Date", objPayment.TransDate);
					objStmt.addInt("DatePeriod", objPayment.DatePeriod);
					objStmt.addInt("Period", objPayment.Period);
					objStmt.addZNString("Description", objPayment.Description);
					objStmt.addString("Method", objPayment.Method);
					// CheckNumber is stored trimmed.
					objStmt.addZNString("CheckNumber", objPayment.CheckNumber.Trim());
					objStmt.addZNDate("CheckDate", objPayment.CheckDate);
					objStmt.addString("CardNumber", objPayment.CardNumber);
                    if (string.IsNullOrEmpty( objPayment.BnCdNumber))
						objStmt.addZNString("BnCdNumber", "");
					else 
                        objStmt.addPreparedString("BnCdNumber", objPayment.BnCdNumber);
                    
                    objStmt.addZNDateTime("CardExpDate", objPayment.CardExpDate);
					objStmt.addInt("GLID", objPayment.GLID);
                    // Only Amount is rounded to currency precision; OpenAmount and Unapplied are
                    // written as held.
                    objStmt.addCurrency("Amount", Numeric.RoundCurrency(objPayment.Amount));
					// A payment already applied to a receivable/payable is written with no open
					// amount.
					objStmt.addCurrency("OpenAmount", objPayment.AppliedReceivablePayableID != Basic.IDNull ? 0 : objPayment.Unapplied);
					objStmt.addCurrency("Unapplied", lVoidID == Basic.IDNull ? objPayment.Unapplied : objPayment.UnappliedForVoids);
					objStmt.addInt("UnappliedGLID", objPayment.UnappliedGLID);
					objStmt.addZNInt("BranchID", objPayment.BranchID);
					objStmt.addZNInt("DivisionID", objPayment.DivisionID);
					objStmt.addZNInt("BalanceSheetGroupID", objPayment.BalanceSheetGroupID);
					objStmt.addZNString("EFTReference", objPayment.EFTReference);                    

                    objStmt.addInt("ReceivablePayableID", objPayment.ReceivablePayableID );  
					// Batch is written only when non-empty.
					if (objPayment.Batch.Length > 0) 
						objStmt.addZNString("Batch", objPayment.Batch);
                    // In a void of a non-advance payment, an 'AD' row is linked to the non-AD
                    // payment posted earlier in this call. Otherwise AppliedID comes from the
                    // payment; if no non-AD payment came first, lArchivePaymentID is still 0.
                    if (lVoidID > 0 && !bIsAdvanceVoid && objPayment.PaymentType == "AD")
                        objStmt.addZNInt("AppliedID", lArchivePaymentID);
                    else
					    objStmt.addZNInt("AppliedID", objPayment.AppliedID);

					objStmt.addZNInt("CashbookBalanceSheetGroupID", objPayment.CashbookBalanceSheetGroupID);

                    objStmt.addZNInt("NoteID", objPayment.NoteID);
					
					// Creator and updator are both the current application user.
					objStmt.addString("CreatorID", DG.Environment.Common.AppUserName);
					objStmt.addString("UpdatorID", DG.Environment.Common.AppUserName);
					Connection.ExecuteStatement(objStmt, SQLStatement.StatementType.stInsert);

					if ( lVoidID == Basic.IDNull ) 
					// save payment details; if void, stp_PostPayment copies the old rows into here
					{
						// Detail IDs are numbered from 1 in list order.
						for (int index = 0; index < objPayment.Details.Count; index++)
						{
							objStmt.Reset("APPaymentDetails");
							objStmt.addInt("PaymentID", lPaymentID);
							objStmt.addInt("DetailID", index + 1);
							// A detail applied to a voucher fills VoucherID; any other target
							// fills ApplyToPaymentID.
							if (objPayment.Details[index].ReceivablePayableApplication.ApplyToBaseTypeID == CoARAPReceivablePayable.enumBaseTypeID.btAPVoucher)
							{
                                objStmt.addInt("VoucherID", objPayment.Details[index].ApplyToID);
							}
							else
								objStmt.addInt("ApplyToPaymentID", objPayment.Details[index].ApplyToID);
							// Discount GL fields carry real values only when there is a discount;
							// otherwise both are passed as 0.
							if (objPayment.Details[index].TermDiscount != 0)
							{
								objStmt.addInt("TermDiscountGLID", objPayment.Details[index].TermDiscountGLID);
								objStmt.addZNInt("TermDiscountDeptID",objPayment.Details[index].TermDiscountDeptID);
							}
							else
							{
								objStmt.addZNInt("TermDiscountGLID",0);
								objStmt.addZNInt("TermDiscountDeptID",0);
							}
                            objStmt.addCurrency("TermDiscount", objPayment.Details[index].TermDiscount);
							objStmt.addInt("GLID", objPayment.Details[index].GLID);
                            // Detail amounts are stored negated: an applied 250 is written as
                            // -250.
                            double lDetailAmount = (double)objPayment.Details[index].Amount * (-1);
                            objStmt.addCurrency("Amount", lDetailAmount);
							objStmt.addString("CreatorID", DG.Environment.Common.AppUserName);
							objStmt.addString("UpdatorID", DG.Environment.Common.AppUserName);
							Connection.ExecuteStatement(objStmt, SQLStatement.StatementType.stInsert);
						}
					}

					// call the sp for updating apvoucher, apacctdetails and apallocationdetails
					objCmd = new Command();
					// Runs once per payment, after its APPayments row and details are inserted,
					// keyed by the new PaymentID.
					objCmd.SetProcedure("AP_PostPayment", 1);
					objCmd.AddID("@vi_PaymentID", lPaymentID);
					
					Connection.ExecuteCommand(objCmd);
					objCmd = null;

					if ( lVoidID > 0 )
					{	// Populating the VoidID for the previous row...  
						objStmt.Reset("APPayments");
						objStmt.addInt("VoidID", lPaymentID);
						// Description is set by an SQL expression, so '[Void]' is appended to the
						// stored value, with NULL treated as empty.
						objStmt.addPreparedString("Description", "ISNULL(Description,'') + '[Void]'");
						objStmt.Where.Append("PaymentID = [@PaymentID]");
						// The row flagged is the one named by the payment's VoidingID, and it
						// receives the new PaymentID as its VoidID.
						objStmt.Where.addInt("@PaymentID", objPayment.VoidingID);

						Connection.ExecuteStatement(objStmt, SQLStatement.StatementType.stUpdate);

                        // Void notes are saved against both the new payment and the voided one.
                        if (!string.IsNullOrEmpty(objPayment.VoidNotes))
                        {                        
                            CoShNote objNote = new CoShNote(objPayment.VoidNotes, objPayment.NoteID, 4, false);
                            CoShNotesSvc objNotesSvc = new CoShNotesSvc();
                            objNotesSvc.SaveNoteForAPPayment(objNote, lPaymentID, objPayment.VoidingID);
                        }
					}

                    // Gain or loss is computed and journaled per payment inside the same
                    // transaction. A missing exchange rate or GL account therefore throws and
                    // rolls back the whole batch.
                    var gainLossService = new GainLossService(Currency.OperatingCurrency);
                    var computedLoss = gainLossService.CalculateGainLossForPayment(objPayment);
                    var gainLossJournalService = new GainLossJournalService(Currency.OperatingCurrency);
                    gainLossJournalService.RecordGainLoss(objPayment.TransactionCurrency, computedLoss);
                }

				// CommitTrans takes bInTrans by ref; the finally block rolls back only while it is
				// still true, which happens when an exception skipped the commit.
				Connection.CommitTrans("AP_PostPayment", ref bInTrans);
			}
			finally
			{
				if (bInTrans) 
					Connection.RollbackTrans("AP_PostPayment", bInTrans);
			}

			// With an empty sequence nothing is posted and 0 is returned.
			return lPaymentID;
		}

        /// <summary>
        /// Forwards to the IEnumerable overload with the given void ID.
        /// </summary>
        [Obsolete("Pass collection as IEnumerable instead of CoAPPayments")]
        public static int AP_PostPayment(CoAPPayments objPayments, int lVoidID)
        {
            return AP_PostPayment(ConvertCoCollectionToEnumerable(objPayments), lVoidID);
        }

        /// <summary>
        /// Posts without a void by passing 0 as lVoidID.
        /// </summary>
        [Obsolete("Pass collection as IEnumerable instead of CoAPPayments")]
        public static int AP_PostPayment(CoAPPayments objPayments)
        {
            return AP_PostPayment(ConvertCoCollectionToEnumerable(objPayments), 0);
        }

        /// <summary>
        /// Copies the collection by index into a new list, keeping its order.
        /// </summary>
        private static IEnumerable<CoAPPayment> ConvertCoCollectionToEnumerable(CoAPPayments cocollection)
        {
            List<CoAPPayment> payments = new List<CoAPPayment>();

            for (int i = 0; i < cocollection.Count; i++)
            {
                payments.Add(cocollection[i]);
            }

            return payments;
        }
	}
}
