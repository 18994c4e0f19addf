/*
 * Prepares a posted sales fulfillment for voiding, saves the reversing copy, and computes contract
 * accrual splits and per-bin amounts before posting. SetForVoid turns the loaded fulfillment into
 * its own reversing copy in memory: it saves the original fulfillment and invoice IDs in
 * _lngOrigFulfillID and _lngOrigInvoiceID, clears the current IDs, reverses quantities and refills
 * branch, division and balance sheet group data. Void relies on those saved IDs: it builds the
 * void invoice, saves inside one transaction, marks the original as voided and stores notes.
 * PopulateAccrualBases spreads billed-for-services amounts across each contract's distribution
 * rows and flags contracts whose balance would go negative.
 * ValidateFulfillmentForPostingAndCalcAmounts spreads line amounts across bins and checks that the
 * splits add up.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;

using Newtonsoft.Json;
using DG.Common.Diagnostics;
using DG.DB;
using DG.DB.Utils;
using DG.Environment;
using DG.Exceptions;
using DG.Resources;
using DG.Utils;
using static DG.DB.Utils.Core;
using static DG.DB.Utils.Basic;


namespace DG.EA.BL
{
    public partial class CoSOFulfill : CoARInvoiceBase, IChargeAccountContainer
    {
        #region Public Functions
        /// <summary>
        /// Only reads touch the database here: warehouse and contract branch lookups. At most one
        /// void mode runs, in the order cancel, reverse, remain, so several true flags act like the
        /// first true one. Both the cancel and the remain flag are still stored for Void to read.
        /// </summary>
        public void SetForVoid(bool bSetOrderLineItemsToCancelOnVoid, bool bSetShipmentsToReverseOnVoid, bool bSetShipmentsToRemainOnVoid)
        {
            _bSetOrderLineItemsToCancelOnVoid = bSetOrderLineItemsToCancelOnVoid;
            _bSetShipmentsToRemainOnVoid = bSetShipmentsToRemainOnVoid;

            // The original IDs must be captured before they are set to IDNull below. Void uses
            // them to mark the original fulfillment as voided, to link the invoices and to find
            // the original bins.
            _lngOrigFulfillID = _lngFulfillID;
            _lngOrigInvoiceID = _lngInvoiceID;

            if (bSetOrderLineItemsToCancelOnVoid)
            {
                bSetShipmentsToReverseOnVoid = true;

                SetOrderLineItemsToCancelOnVoid();
            }

            else if (bSetShipmentsToReverseOnVoid)
            {
                SetShipmentsToReverseOnVoid();
            }
            
            else if (bSetShipmentsToRemainOnVoid)
            {
                SetShipmentsToRemainOnVoid();
            }
			
			// Accrual bases are loaded while _lngFulfillID still holds the original ID, so this
			// call must stay before the IDs are cleared.
			_oFulfillmentAccrualBases = LoadAccrualBases(_lngFulfillID);
        
            // "(Next)" marks an invoice number never assigned, so the prefix names the fulfillment
            // instead. The prefixed text is cut to 255 characters: a 250-character description
            // with the 14-character prefix "[Void - 1001] " becomes 264 and keeps its first 255.
            if (InvoiceNumber == "(Next)")
            {
                Description = ("[Void Fulfillment - " + FulfillNumber + "] " + Description).Substring(0, Math.Min(("[Void Fulfillment - " + FulfillNumber + "] " + Description).Length, 255));
            }
            else
            {
                Description = ("[Void - " + InvoiceNumber + "] " + Description).Substring(0, Math.Min(("[Void - " + InvoiceNumber + "] " + Description).Length, 255));
            }

            // The void applies to the original invoice, read here before _lngInvoiceID is cleared
            // a few lines later.
            ApplyToID = _lngInvoiceID;

            // The copy gets placeholder numbers and IDs. After Save, Void reads _lngFulfillID and
            // _lngInvoiceID as the new records' IDs.
            _strFulfillNumber = "(Next)";
            _strShipmentNumber = "(Next)";

            _lngFulfillID = IDNull;
            _lngInvoiceID = IDNull;

            // Every line is marked to fulfill now, so its whole reversed quantity takes part in
            // the void.
            for (int i = 0; i < _objDetails.Count; i++)
            {
                _objDetails[i].FulfillNow = true;
            }

            // Freight is spread onto the line items only when the ship-to records carry freight,
            // and always before the quantities are reversed.
            if (ShipTos.HasFreight)
            {
                DistributeFreightToLineItems();
            }

            // ReverseQuantity and ReverseAccrualBases flip the copy's quantities and accrual
            // bases. The loop below tests the reversed quantities.
            ReverseQuantity(true);

            ReverseAccrualBases();

            // These four values cache the branch, division and balance sheet group of the last
            // warehouse looked up, across all lines. Consecutive bins in the same warehouse
            // therefore skip the query. IDNull as the start value forces a lookup for the first
            // bin.
            int iWarehouseID = IDNull;

            int iBranchID = IDNull;

            int iDivisionID = IDNull;

            int iBalanceSheetGroupID = IDNull;

            // bIsInventoryTransaction becomes true if any line has a nonzero quantity.
            // bIsDropShipTransOnly stays true only if every line's quantity equals its bill
            // quantity. An empty detail list leaves them at false and true.
            bool bIsInventoryTransaction = false;
            bool bIsDropShipTransOnly = true;

            for (int i = 0; i < _objDetails.Count; i++)
            {
                if (_objDetails[i].Quantity != 0)
                {
                    bIsInventoryTransaction = true;
                }

                if (_objDetails[i].Quantity != _objDetails[i].BillQuantity)
                {
                    bIsDropShipTransOnly = false;
                }
                // Document numbers are blanked on the copy. Serial numbers are kept only on
                // serialized items.
                _objDetails[i].FulfillNumber = ""; 

                _objDetails[i].InvoiceNumber = ""; 
                if (!_objDetails[i].Serialized)
                {
                    _objDetails[i].SerialNumber = "";
                }

                _objDetails[i].ResetItemDataToProtectInventorySubsidiaryLedger(
                    _objDetails[i].ItemInventoryCodeID,
                    _objDetails[i].ItemSalesCodeID,
                    true);

                // The lookup throws when no balance sheet group exists for the line's branch and
                // division, which stops the void preparation.
                _objDetails[i].BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(_objDetails[i].BranchID, _objDetails[i].DivisionID, "SOFulfillDetails");
                
                // Stocked lines take each bin's branch from its warehouse. Non-stocked lines lose
                // their bins entirely.
                if (_objDetails[i].Stocked)
                {
                    for (int j = 0; j < _objDetails[i].FulfillBins.Count; j++)
                    {
                        // For bins in warehouses 5, 5, 7, 5 the query runs for the first, third
                        // and fourth bins, and the second reuses the cached values.
                        if (iWarehouseID != _objDetails[i].FulfillBins[j].WarehouseID)
                        {
                            Results objResults = null;

                            SQLString sqlCommand = new SQLString();

                            sqlCommand.Append("SELECT BranchID FROM ICWarehouses ");
                            sqlCommand.Append("WHERE WarehouseID = [@WarehouseID]");
                            sqlCommand.addID("@WarehouseID", _objDetails[i].FulfillBins[j].WarehouseID);

                            // If the warehouse row is not found, the bin keeps its earlier branch
                            // values and the cache is not updated, so the next bin in that
                            // warehouse queries again.
                            if (Connection.ExecuteNestedSQLStringWithRs(sqlCommand, out objResults))
                            {
                                _objDetails[i].FulfillBins[j].BranchID = objResults.FieldValueInt("BranchID");
                                // Bins always take the main division, whatever division the line
                                // has.
                                _objDetails[i].FulfillBins[j].DivisionID = CoConnection.Instance.GL.Divisions.MainDivisionID;
                                _objDetails[i].FulfillBins[j].BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(_objDetails[i].FulfillBins[j].BranchID, _objDetails[i].FulfillBins[j].DivisionID, "SOFulfillDetailBins");
                                iWarehouseID = _objDetails[i].FulfillBins[j].WarehouseID;
                                iBranchID = _objDetails[i].FulfillBins[j].BranchID;
                                iDivisionID = _objDetails[i].FulfillBins[j].DivisionID;
                                iBalanceSheetGroupID = _objDetails[i].FulfillBins[j].BalanceSheetGroupID;
                            }

                            // The results are closed whether or not a row came back.
                            Connection.CloseResults(objResults);
                        }
                        else
                        {
                            _objDetails[i].FulfillBins[j].BranchID = iBranchID;
                            _objDetails[i].FulfillBins[j].DivisionID = iDivisionID;
                            _objDetails[i].FulfillBins[j].BalanceSheetGroupID = iBalanceSheetGroupID;
                        }
                    }

                    // A stocked line with a nonzero quantity and no bins cannot be voided. A
                    // zero-quantity stocked line may have no bins.
                    if (_objDetails[i].FulfillBins.Count == 0 && _objDetails[i].Quantity != 0)
                    {
                        throw new ApplicationException(Strings.MessageStringGet(ME_NAME, "BinsAreRequiredOnAllWarehouseBinDistributionsItemNumberThisItem", new object [] {_objDetails[i].Item})); 
                    }
                }

                else
                {
                    _objDetails[i].FulfillBins.Clear();
                }
            }

            // The combined ship-and-invoice type is used only when some quantity moves and at
            // least one line's quantity differs from its bill quantity. Otherwise the invoice type
            // is kept. For example, lines with quantity 2 and bill quantity 2 keep
            // InvoiceTransactionTypeID.
            if (bIsInventoryTransaction && !bIsDropShipTransOnly)
            {
                _iVoidedTransactionTypeID = (int)CoDBUtilities.TRANSACTION_TYPE_EMun.ttSoObsShipAndInvFulfill;
            }
            else
            {
                _iVoidedTransactionTypeID = InvoiceTransactionTypeID;
            }

			// Each accrual base takes its branch and division from its contract row. A base whose
			// contract is not found keeps its earlier values.
			if (_oFulfillmentAccrualBases != null)
			{
                for (int i = 0; i < _oFulfillmentAccrualBases.Count; i++)
                {
                    Results objResults = null;

                    SQLString sqlCommand = new SQLString();

                    sqlCommand.Append("SELECT BranchID, DivisionID FROM SCContracts ");
                    sqlCommand.Append("WHERE ContractID = [@ContractID]");
                    sqlCommand.addID("@ContractID", _oFulfillmentAccrualBases[i].ContractID);

                    if (Connection.ExecuteNestedSQLStringWithRs(sqlCommand, out objResults))
                    {
                        _oFulfillmentAccrualBases[i].BranchID = objResults.FieldValueInt("BranchID");
                        _oFulfillmentAccrualBases[i].DivisionID = objResults.FieldValueInt("DivisionID");
                        _oFulfillmentAccrualBases[i].BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(_oFulfillmentAccrualBases[i].BranchID, _oFulfillmentAccrualBases[i].DivisionID, "SOFulfillmentAccrualBases");
                    }

                    Connection.CloseResults(objResults);
                }
			}

            // When a charge account exists, it is pointed at a new void destination.
            if (ChargeAccountExists)
                ChargeAccount.SetNewChargeAccountDest((int)NewTransactionTypeEnum.Void, true);
        }

        /// <summary>
        /// Saves the voiding copy prepared by SetForVoid, links it to the original and returns
        /// Save's result. Everything from Save through note storage runs in one transaction. If any
        /// step throws, the finally block rolls back while bTransActive is set, and the exception
        /// still propagates. Invoice creation and the tax recalculation run before BeginTrans,
        /// outside the transaction.
        /// </summary>
        public int Void(
            int lngPeriod,
            DateTime dtVoidDate,
            string sVoidNotes,
            string sVoidRemarks)
        {
            int iResult = 0;
            bool bTransActive = false;

            try
            {
                // A period of zero or less keeps the current Period. Zero also lets the period be
                // derived from the void date below.
                if (lngPeriod > 0) Period = lngPeriod;

                // Marks the invoice number as unassigned before the void invoice is built from the
                // fulfillment.
                InvoiceNumber = "(Next)";

                CreateInvoiceFromFulfill(true);

                if (_oInvoice != null)
                {
                    _oInvoice.IsVoid = true;

                    _oInvoice.ReceivablePayable.Load(ReceivablePayableID, CoARAPReceivablePayable.enumBaseTypeID.btARInvoice);

                    _oInvoice.ReceivablePayable.SetForVoid();

                    // Dates and period change only when the void date differs from the invoice
                    // date. With lngPeriod 0, the period comes from the AR period setting and the
                    // void date. A positive lngPeriod from the caller is used as given. The
                    // fulfillment's own TransDate follows the void date.
                    if (_oInvoice.TransDate != dtVoidDate)
                    {
                        _oInvoice.TransDate = dtVoidDate;
                        _oInvoice.DueDate = dtVoidDate;
                        _oInvoice.DatePeriod = CoConnection.Instance.GL.MakeDatePeriod(CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.AR), dtVoidDate);

                        if (lngPeriod == 0)
                        {
                            lngPeriod = GLLibrary.GL_MakePostPeriod(CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.AR), _oInvoice.DatePeriod);
                        }

                        _oInvoice.Period = lngPeriod;
                        TransDate = dtVoidDate;
                    }
				}

                IsVoid = true;

                // When the tax engine delays calculation, tax is recalculated for the void and
                // compared with the stored total. A mismatch above 0.001 is only logged as a
                // warning and does not stop the void.
                if (TaxEngine.EngineCalcDelayed(this))
                {
                    var originalTaxAmount = TaxDetails.TotalTax;
                    var voidTaxAmount = TaxEngine.CalcTax(this);
                    // The difference is taken as an absolute value, so an original of 10.00
                    // against a void of 9.98 or of 10.02 both log 0.02.
                    var taxDelta = (currency)Math.Abs((double)(originalTaxAmount - voidTaxAmount));

                    if ((double)taxDelta > 0.001)
                        EventLog.ActivityLogEntry(
                            System.Diagnostics.EventLogEntryType.Warning,
                            $"Voiding tax calculated did not match original tax calculated for 3rd party tax integration.  Sales fulfillment {InvoiceNumber}, difference: {taxDelta.ToString()}",
                            "");
                }

                Connection.BeginTrans("CoSOFulfill.Void", ref bTransActive);

                // Save writes the copy. From here on, _lngFulfillID and _lngInvoiceID are read as
                // the new records' IDs, and the _lngOrig fields as the originals.
                iResult = Save();

                // Canceled order items are reset only when the fulfillment came from an order.
                // Otherwise, in remain mode, the original fulfillment's bins get a shipped bin.
                if (_bSetOrderLineItemsToCancelOnVoid && _lngSOID != IDNull)
                {
                    SOOrder.ResetAndSaveCanceledItems();
                }
                else if (_bSetShipmentsToRemainOnVoid)
                {
                    SQLString sqlCommand = new SQLString();

                    // Bins drawn from the warehouse's default assembled bin get its default
                    // shipped-assembled bin, and all other bins get the default shipped bin. Only
                    // the original fulfillment's bins are updated, through _lngOrigFulfillID.
                    sqlCommand.Append("UPDATE fdb SET ShippedBinID = CASE WHEN fdb.BinID = w.DefaultAssembledBinID THEN w.DefaultSOShippedAssembledBinID ELSE w.DefaultSOShippedBinID END ");
                    sqlCommand.Append(" FROM SOFulfillDetailBins fdb INNER JOIN ICWarehouses w ON w.WarehouseID = fdb.WarehouseID ");
                    sqlCommand.Append(" WHERE fdb.FulfillID = [@FulfillID]");
                    sqlCommand.addInt("@FulfillID", _lngOrigFulfillID);

                    Connection.ExecuteSQLString(sqlCommand);

                    sqlCommand = null;
                }

                // Links the original invoice to the new void invoice.
                ARLibrary.AR_SetVoidID(_lngOrigInvoiceID, _lngInvoiceID);

                SQLStatement sqlStatement1 = new SQLStatement();

                sqlStatement1.Reset("SOFulfills");

                sqlStatement1.addInt("VoidID", _lngFulfillID);
                sqlStatement1.addBool("Void", true);
                sqlStatement1.addString("UpdatorID", DG.Environment.Common.AppUserName);
                sqlStatement1.addPreparedString("LastUpdate", "GetDate()");
                // The VoidID IS NULL condition updates only an original not yet voided, so an
                // already voided fulfillment changes no row.
                sqlStatement1.Where.Append("VoidID IS NULL AND FulfillID = [@FulfillID]");
                sqlStatement1.Where.addInt("@FulfillID", _lngOrigFulfillID);

                Connection.ExecuteStatement(sqlStatement1, SQLStatement.StatementType.stUpdate);

                CoShNotesSvc objNotesDB = new CoShNotesSvc();

                // Empty or null text saves nothing. The two calls take their IDs in different
                // orders: notes take the original then the new fulfillment ID, and remarks take
                // the new then the original invoice ID.
                if (!(string.IsNullOrEmpty(sVoidNotes)))
                {
                    CoShNote noteFF = new CoShNote(sVoidNotes, NoteID, (int)NewTransactionTypeEnum.Void, false);
                    objNotesDB.SaveNoteForSOFulfill(noteFF, _lngOrigFulfillID, _lngFulfillID);
                }
                
                if (!(string.IsNullOrEmpty(sVoidRemarks)))
                {
                    CoShNote noteFF = new CoShNote(sVoidRemarks, NoteID, (int)NewTransactionTypeEnum.Void, true);
                    objNotesDB.SaveRemarkForSOFulfill(noteFF, this.InvoiceID, _lngOrigInvoiceID);
                }

                // The finally block rolls back only if bTransActive is still true after this call.
                Connection.CommitTrans("CoSOFulfill.Void", ref bTransActive);
            }

            finally
            {
                if (bTransActive)
                    Connection.RollbackTrans("CoSOFulfill.Void", bTransActive);
            }
            return iResult;
        }

        /// <summary>
        /// Rebuilds the accrual bases from the contracts of lines that are billed for services but
        /// not billed, and splits each contract's amount over its distribution rows. Contracts
        /// whose unearned balance would go negative are reported through strMsg and iErrorSeverity.
        /// Both are left unchanged when no contract goes negative. A lVoidID other than IDNull
        /// names an invoice whose amounts are added back before the balance test.
        /// </summary>
        public void PopulateAccrualBases(ref string strMsg, ref int iErrorSeverity,
            int lVoidID)
        {
            List<AccrualBasesWorkingSet> arrCONTRACT_WORKING_SET = new List<AccrualBasesWorkingSet>();
            StringBuilder strBldr = new StringBuilder();
            Results objResults = null;
            CoSCContractBaseDistributionDetail objAccrualBases = null;
            // The list is cleared first, so each call replaces the bases instead of adding to
            // them.
            GetFulfillmentAccrualBases().Clear();
            int i = 0;
            
            int lIdx = Consts.INDEX_INVALID;
            currency curMaxAmt;

            for (i = 0; i < this.Details.Count; i++)
            {
                // Lines are grouped by ContractID in arrCONTRACT_WORKING_SET. The first line of a
                // contract loads its distribution rows, and later lines only add to its amount.
                if (this.Details[i].BSABillForServices && !(this.Details[i].Bill))
                {
                    lIdx = Consts.INDEX_INVALID;
                    for (int k = 0; k < arrCONTRACT_WORKING_SET.Count; k++)
                    {
                        if (arrCONTRACT_WORKING_SET[k].CONTRACTID == this.Details[i].ContractID)
                        {
                            lIdx = k;
                            break;
                        }
                    }
                    if (lIdx == Consts.INDEX_INVALID)
                    {
                        // Discount is the contract's discount balance as a fraction of its
                        // unearned balance, or 0 when that balance is 0. For example, 50 over 1000
                        // gives 0.05. Accrual accounts fall back to the billing accounts unless
                        // the contract is accrual and the accrual account is set.
                        string sql = "SELECT c.ContractID, c.ContractNumber, c.UnearnedBalance, c.BranchID, c.DivisionID, " +
                       " Discount = CASE WHEN c.UnearnedBalance = 0 THEN 0 ELSE c.BSABillingDiscountBalance/c.UnearnedBalance END, " +
                       " bases.Description,bases.BillingGLID,bases.BillingDeptID, " +
                       " CASE WHEN c.Accrual = 1 AND bases.AccrualGLID IS NOT NULL THEN bases.AccrualGLID ELSE bases.BillingGLID END [AccrualGLID], " +
                       " bases.AccrualDeptID, bases.BillingDiscGLID, " +
                       " CASE WHEN c.Accrual = 1 AND bases.AccrualDiscGLID IS NOT NULL THEN bases.AccrualDiscGLID ELSE bases.BillingDiscGLID END [AccrualDiscGLID], " +
                       " bases.Distribution, bases.TaxFlagID, bases.TaxFlag " +
                       "FROM SCContracts c " +
                       "  INNER JOIN SCContractBaseDistCodeDetails bases " +
                       "ON bases.BaseDistributionCodeID = c.BaseDistributionCodeID " +
                       " WHERE c.BSABillForServices = 1 " +
                       " AND c.ContractID = " + this.Details[i].ContractID.ToString();

                        try
                        {
                            if (Connection.GetResults(sql, out objResults))
                            {
                                // A working set is added only when the query returns rows, so a
                                // contract with no rows is queried again for each of its lines.
                                AccrualBasesWorkingSet WORKING_SET = new AccrualBasesWorkingSet();
                                
                                arrCONTRACT_WORKING_SET.Add(WORKING_SET);
                                WORKING_SET.CONTRACTID = this.Details[i].ContractID;
                                WORKING_SET.CONTRACTNUMBER = objResults.FieldValueString("ContractNumber");
                                // The amount is the discounted price times the open quantity.
                                // Price 100, discount 0.1, quantity 5 and canceled 1 give 0.9 ×
                                // 100 × 4 = 360.
                                WORKING_SET.CONTRACTCURAMOUNT = (currency)(((1 - this.Details[i].Discount) * (double)this.Details[i].Price) * (this.Details[i].Quantity - this.Details[i].Canceled));
                                WORKING_SET.CONTRACTUNEARNEDBALANCE = objResults.FieldValueCurrency("UnearnedBalance");
                                WORKING_SET.CONTRACTDISCOUNTRATE = objResults.FieldValueDouble("Discount");
                                WORKING_SET.BranchID = objResults.FieldValueID(nameof(WORKING_SET.BranchID));
                                WORKING_SET.DivisionID = objResults.FieldValueID(nameof(WORKING_SET.DivisionID));
                                WORKING_SET.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(WORKING_SET.BranchID, WORKING_SET.DivisionID, "SOFulfillsAccrualBases");

                                // One accrual base is made per distribution row of the contract.
                                // Each carries the contract's branch, division and balance sheet
                                // group.
                                while (objResults.HasMoreRecords())
                                {
                                    objAccrualBases = new CoSCContractBaseDistributionDetail();
                                    objAccrualBases.ContractID = objResults.FieldValueID("ContractID");
                                    objAccrualBases.Description = objResults.FieldValueString("Description");
                                    objAccrualBases.DistributionGLID = objResults.FieldValueID("BillingGLID");
                                    objAccrualBases.DistributionDeptID = objResults.NZFieldValueID("BillingDeptID");
                                    objAccrualBases.AccrualGLID = objResults.FieldValueID("AccrualGLID");
                                    objAccrualBases.AccrualDeptID = objResults.NZFieldValueID("AccrualDeptID");
                                    objAccrualBases.BillingDiscGLID = objResults.NZFieldValueID("BillingDiscGLID");
                                    objAccrualBases.AccrualDiscGLID = objResults.NZFieldValueID("AccrualDiscGLID");
                                    objAccrualBases.Distribution = objResults.FieldValueDouble("Distribution");
                                    objAccrualBases.TaxFlagID = objResults.FieldValueInt("TaxFlagID");
                                    objAccrualBases.TaxFlag = objResults.FieldValueInt("TaxFlag");
                                    objAccrualBases.BranchID = WORKING_SET.BranchID;
                                    objAccrualBases.DivisionID = WORKING_SET.DivisionID;
                                    objAccrualBases.BalanceSheetGroupID = WORKING_SET.BalanceSheetGroupID;
                                    this.GetFulfillmentAccrualBases().Add(objAccrualBases);
                                    objAccrualBases = null;
                                    objResults.MoveNext();
                                }
                            }
                        }
                        finally
                        {
                            Connection.CloseResults(objResults);
                        }
                    }
                    else
                    {
                        // Later lines of a known contract add their amount and take the cached
                        // branch, division and group.
                        arrCONTRACT_WORKING_SET[lIdx].CONTRACTCURAMOUNT = arrCONTRACT_WORKING_SET[lIdx].CONTRACTCURAMOUNT + (currency)((1 - this.Details[i].Discount) * (double)this.Details[i].Price * (this.Details[i].Quantity - this.Details[i].Canceled));
                        this.Details[i].BranchID = arrCONTRACT_WORKING_SET[lIdx].BranchID;
                        this.Details[i].DivisionID = arrCONTRACT_WORKING_SET[lIdx].DivisionID;
                        this.Details[i].BalanceSheetGroupID = arrCONTRACT_WORKING_SET[lIdx].BalanceSheetGroupID;
                    }
                }
            }
            // With no distribution rows there is nothing to split or check.
            if (this.GetFulfillmentAccrualBases().Count == 0)
                return;
            // Amounts already billed on the voided invoice are added back. Unearned 300, current
            // 360 and previously billed 100 give 300 − 360 + 100 = 40, which passes. Without
            // lVoidID the test is 300 − 360 = −60, and the contract is listed.
            if (lVoidID != IDNull)
            {
                if (Connection.GetResults("SELECT ContractID, Amount = SUM((Price * (1 - Discount)) * Quantity) FROM SOFulfillDetails " +
                        "WHERE BSABillForServices = 1 AND Bill = 0 AND InvoiceID = " +
                    lVoidID.ToString() + " GROUP BY ContractID", out objResults))
                {
                    while (objResults.HasMoreRecords())
                    {
                        for (i = 0; i < arrCONTRACT_WORKING_SET.Count; i++)
                        {
                            if (arrCONTRACT_WORKING_SET[i].CONTRACTID == objResults.FieldValueID("ContractID"))
                            {
                                if ((double)(arrCONTRACT_WORKING_SET[i].CONTRACTUNEARNEDBALANCE - arrCONTRACT_WORKING_SET[i].CONTRACTCURAMOUNT + objResults.FieldValueCurrency("Amount")) < 0.0)
                                    strBldr.Append("\r\n" + arrCONTRACT_WORKING_SET[i].CONTRACTNUMBER);
                                break;
                            }
                        }
                        objResults.MoveNext();
                    }
                }
                Connection.CloseResults(objResults);
            }
            else
            {
                for (i = 0; i < arrCONTRACT_WORKING_SET.Count; i++)
                {
                    if ((double)(arrCONTRACT_WORKING_SET[i].CONTRACTUNEARNEDBALANCE - arrCONTRACT_WORKING_SET[i].CONTRACTCURAMOUNT) < 0.0)
                        strBldr.Append("\r\n" + arrCONTRACT_WORKING_SET[i].CONTRACTNUMBER);
                }
            }
            curMaxAmt = (currency)0;
            // If any contract is listed, the DontAllowDBContractsToGoNegative web setting decides.
            // When it is on, this is an error and the method returns before splitting. When it is
            // off, this is a warning and the split still runs.
            if (strBldr.ToString().Length > 0)
            {
                if (GetRegValueEZBool(REG_SUBKEY_ENUM.WebSettings, "DontAllowDBContractsToGoNegative"))
                {
                    strMsg = Strings.MessageStringGet(ME_NAME, "ThisBillingWillCauseTheContractDepositBalanceToGoNegativeOnTheFollowingContractSStrcontractsTostring",
                        strBldr.ToString());
                    iErrorSeverity = (int)CoDBUtilities.SelveliaDBActionResult.adrError;
                    return;
                }

                strMsg = Strings.MessageStringGet(ME_NAME, "ThisBillingWillCauseTheContractDepositBalanceToGoNegativeOnTheFollowingContractSStrcontractsTostringAreYouSureYouWantToContinue",
                        strBldr.ToString());
                iErrorSeverity = (int)CoDBUtilities.SelveliaDBActionResult.adrWarning;
            }
            // Each contract's amount and discount are split by Distribution fraction and rounded
            // to cents. The rounding leftover goes to the first row with the largest amount.
            // Example: 100.00 over three rows of 1/3 gives 33.33 each, totaling 99.99, so the
            // first row becomes 33.34.
            for (i = 0; i < arrCONTRACT_WORKING_SET.Count; i++)
            {
                if (arrCONTRACT_WORKING_SET[i].CONTRACTCURAMOUNT != 0)
                {
                    curMaxAmt = (currency)0;
                    arrCONTRACT_WORKING_SET[i].CONTRACTDiscAMOUNT = 0;
                    // CONTRACTCURDISCOUNT is the whole-contract discount rounded once. The per-row
                    // discounts are forced to sum to it.
                    arrCONTRACT_WORKING_SET[i].CONTRACTCURDISCOUNT = (currency)(Math.Round(((double)arrCONTRACT_WORKING_SET[i].CONTRACTCURAMOUNT * arrCONTRACT_WORKING_SET[i].CONTRACTDISCOUNTRATE), 2));
                    arrCONTRACT_WORKING_SET[i].CONTRACTDiscDISCOUNT = 0;
                    for (int j = 0; j < this.GetFulfillmentAccrualBases().Count; j++)
                    {
                        if (this.GetFulfillmentAccrualBases()[j].ContractID == arrCONTRACT_WORKING_SET[i].CONTRACTID)
                        {

                            this.GetFulfillmentAccrualBases()[j].Amount = (currency)Math.Round(((double)arrCONTRACT_WORKING_SET[i].CONTRACTCURAMOUNT * this.GetFulfillmentAccrualBases()[j].Distribution), 2);
                            this.GetFulfillmentAccrualBases()[j].DiscAmount = (currency)Math.Round(((double)arrCONTRACT_WORKING_SET[i].CONTRACTCURAMOUNT * this.GetFulfillmentAccrualBases()[j].Distribution * arrCONTRACT_WORKING_SET[i].CONTRACTDISCOUNTRATE), 2);
                            arrCONTRACT_WORKING_SET[i].CONTRACTDiscDISCOUNT = arrCONTRACT_WORKING_SET[i].CONTRACTDiscDISCOUNT + this.GetFulfillmentAccrualBases()[j].DiscAmount;
                            arrCONTRACT_WORKING_SET[i].CONTRACTDiscAMOUNT = arrCONTRACT_WORKING_SET[i].CONTRACTDiscAMOUNT + this.GetFulfillmentAccrualBases()[j].Amount;
                            if ((double)curMaxAmt < (double)this.GetFulfillmentAccrualBases()[j].Amount)
                            {
                                arrCONTRACT_WORKING_SET[i].MAX_INDEX = j;
                                curMaxAmt = this.GetFulfillmentAccrualBases()[j].Amount;
                            }
                        }
                    }
                    // Totals are compared exactly as currency, so even a one-cent gap is moved
                    // onto the largest row.
                    if (arrCONTRACT_WORKING_SET[i].CONTRACTCURAMOUNT != arrCONTRACT_WORKING_SET[i].CONTRACTDiscAMOUNT)
                        this.GetFulfillmentAccrualBases()[arrCONTRACT_WORKING_SET[i].MAX_INDEX].Amount = (currency)(this.GetFulfillmentAccrualBases()[arrCONTRACT_WORKING_SET[i].MAX_INDEX].Amount + (arrCONTRACT_WORKING_SET[i].CONTRACTCURAMOUNT - arrCONTRACT_WORKING_SET[i].CONTRACTDiscAMOUNT));
                    if (arrCONTRACT_WORKING_SET[i].CONTRACTCURDISCOUNT != arrCONTRACT_WORKING_SET[i].CONTRACTDiscDISCOUNT)
                        this.GetFulfillmentAccrualBases()[arrCONTRACT_WORKING_SET[i].MAX_INDEX].DiscAmount = (currency)(this.GetFulfillmentAccrualBases()[arrCONTRACT_WORKING_SET[i].MAX_INDEX].DiscAmount + (arrCONTRACT_WORKING_SET[i].CONTRACTCURDISCOUNT - arrCONTRACT_WORKING_SET[i].CONTRACTDiscDISCOUNT));
                }
            }
            arrCONTRACT_WORKING_SET = null;
            objResults = null;
            objAccrualBases = null;
        }

        /// <summary>
        /// Overload for a billing with no voided invoice to add back.
        /// </summary>
        public void PopulateAccrualBases(ref string strMsg, ref int iErrorSeverity)
        {
            PopulateAccrualBases(ref strMsg, ref iErrorSeverity, IDNull);
        }

        /// <summary>
        /// Recomputes line amounts and spreads each line's amount and bill amount across its bins.
        /// Intercompany accounts are assigned where line and bin balance sheet groups differ.
        /// Throws on an empty detail list or when quantities, amounts or cost accounts do not
        /// agree. Display prices are recalculated only after every line passes.
        /// </summary>
        public void ValidateFulfillmentForPostingAndCalcAmounts()
        {
            double dblTotal = 0;
            currency curAmount = 0;
            currency curRemainingAmount = 0;
            currency curDistAmount = 0;
            currency curRemainingDistAmount = 0;
            currency curRemainingBillAmount = 0;
            currency curDistBillAmount = 0;
            currency curBillAmount = 0;
            currency curRemainingBillDistAmount = 0;
            double dblQtyRemaining = 0;
            double dblQtyDist = 0;
            double dblRemainingBillQtyDist = 0;
            int iCount = 0;
            CoICDetailBin objBin = null;
            string strLineItem = "";
            
            if (Details.Count == 0)
            {
                throw new ApplicationException("Fulfillment must have details.");
            }

            for (int i = 0; i < Details.Count; i++)
            {
                // strLineItem identifies the line in each error message below.
                strLineItem = "Item number: '" + Details[i].Item + "'" +
                            (Details[i].SerialNumber.Length > 0 ? " - Serial Number: '" + Details[i].SerialNumber + "'" : "") +
                            (Details[i].SOLineNumber.Length > 0 ? "\r\nOrder line number: '" + Details[i].SOLineNumber + "'" : "") +
                            "\r\nDescription: '" + Details[i].Description;

                // A DetailID of 0 gets the line's one-based position, so the third line becomes 3.
                if (Details[i].DetailID == 0)
                {
                    Details[i].DetailID = i + 1;
                }
                // A line tied to a contract detail must post to the same account as the
                // BillingGLID on the contract's sublease distribution row.
                if (Details[i].ContractDetailID != IDNull)
                {
                    if (Details[i].GLID != Connection.GetSingleDBValueNZInt(
                        "MAX(dd.BillingGLID)",
                        "SCContractDetails cd INNER JOIN SCContractBaseDistCodeDetails dd ON dd.BaseDistributionCodeID = cd.BaseDistributionCodeID",
                        $"dd.BaseDistCodeDetailTypeID = {(int)BaseDistCodeDetailTypeEnum.SubLease} AND cd.ContractDetailID = {Details[i].ContractDetailID.ToString()}"))
                        throw new InformationalException(
                            Strings.MessageStringGet(
                                ME_NAME, "TheSubLeasePrincipalAccountOnTheSalesCodeDoesNotMatchThePrincipalAccountOnTheSubLeaseDistributionCode")
                            + "\r\n\r\n" + strLineItem);
                }
                
                // Amounts are recomputed first, so the bin splits and checks below use current
                // values.
                Details[i].SetAmount();
                Details[i].SetBillAmount();
                Details[i].SetShipAmount();
                curAmount = Details[i].Amount;
                curRemainingAmount = curAmount;
                curBillAmount = Details[i].BillAmount;
                curRemainingBillAmount = curBillAmount;
                iCount = Details[i].FulfillBins.Count;
                dblRemainingBillQtyDist = 0d;

                // Bins are processed for stocked lines and for any line that has bins. Other lines
                // only compute their extended cost.
                if (Details[i].Stocked || iCount != 0)
                {
                    dblRemainingBillQtyDist = 0d;

                    // First pass, bill quantity: if quantity equals bill quantity, each bin bills
                    // its own quantity. Otherwise bins take from what remains, in order. Quantity
                    // 5 in bins of 3 and 2 with bill quantity 4 gives 3 and min(2, 1) = 1. For
                    // negative quantities, Max keeps the values on the negative side.
                    dblQtyRemaining = Details[i].BillQuantity;
                    for (int j = 0; j < Details[i].FulfillBins.Count; j++)
                    {
                        objBin = Details[i].FulfillBins[j];

                        if (Details[i].Quantity == Details[i].BillQuantity)
                        {
                            dblQtyDist = objBin.Quantity;
                        }
                        else if (Details[i].Quantity > 0)
                        {
                            dblQtyDist = Math.Min(objBin.Quantity, dblQtyRemaining);
                        }
                        else if (Details[i].Quantity < 0)
                        {
                            dblQtyDist = Math.Max(objBin.Quantity, dblQtyRemaining);
                        }
                        objBin.BillQuantity = dblQtyDist;
                        dblQtyRemaining -= dblQtyDist;
                        dblRemainingBillQtyDist += dblQtyDist;
                        objBin = null;
                    }

                    dblTotal = 0;
                    curRemainingDistAmount = 0;

                    // Second pass, amounts: amounts are split by quantity share and rounded to
                    // cents, and the last bin takes the remainder so the bins sum exactly. An
                    // amount of 10.00 over three bins of quantity 1 gives 3.33, 3.33 and 3.34.
                    for (int j = 0; j < Details[i].FulfillBins.Count; j++)
                    {
                        objBin = Details[i].FulfillBins[j];
                        dblTotal += objBin.Quantity;

                        // A zero-quantity line skips the split, which avoids dividing by zero. The
                        // amount check below then passes only if the line amount is zero.
                        if (Details[i].Quantity != 0)
                        {
                            if (j == iCount - 1)
                            {
                                curDistAmount = curRemainingAmount;
                                curDistBillAmount = curRemainingBillAmount;
                            }
                            else
                            {
                                curDistAmount = (currency)Math.Round((double)curAmount * (objBin.Quantity / Details[i].Quantity), 2);
                                curDistBillAmount = (currency)Math.Round((double)curBillAmount * (objBin.BillQuantity / Details[i].BillQuantity), 2);
                            }
                            objBin.DistAmount = curDistAmount;
                            curRemainingDistAmount += curDistAmount;
                            curRemainingAmount -= curDistAmount;
                            objBin.DistBillAmount = curDistBillAmount;
                            curRemainingBillDistAmount += curDistBillAmount;
                            curRemainingBillAmount -= curDistBillAmount;
                        }

                        // isCredit is true for a positive quantity on a normal fulfillment or a
                        // negative quantity on a void. Its negation is passed to the lookup. The
                        // returned credit account goes on the line, and the debit account goes on
                        // the bin.
                        if (Details[i].BalanceSheetGroupID != Details[i].Bins[j].BalanceSheetGroupID)
                        {
                            var icCreditGLID = IDNull;
                            var icDebitGLID = IDNull;
                            var isCredit = (Details[i].Quantity > 0 && !IsVoid) || (Details[i].Quantity < 0 && IsVoid);
                            CoConnection.Instance.GL.BalanceSheetGroups.GetIntercompanyAccounts(
                                !isCredit,
                                Details[i].BalanceSheetGroupID,
                                Details[i].Bins[j].BalanceSheetGroupID,
                                ref icCreditGLID,
                                ref icDebitGLID);
                            Details[i].IntercompanyGLID = icCreditGLID;
                            Details[i].Bins[j].IntercompanyGLID = icDebitGLID;
                        }
                    }

                    // Bin quantities must add up exactly to the line quantity. The sums are
                    // compared as decimals, so fractional splits such as tenths add up exactly.
                    if ((decimal)dblTotal != (decimal)Details[i].Quantity)
                    {
                        throw new InformationalException("The quantity distribution of the bins does not match.\r\n\r\n" + strLineItem);
                    }

                    // The summed bin amounts must equal the line amount exactly once converted to
                    // currency.
                    if ((currency)(double)curRemainingDistAmount != Details[i].Amount)
                    {
                        throw new InformationalException("The amount distribution of the bins does not match.\r\n\r\n" + strLineItem);
                    }

                    // The bill-quantity check is skipped for zero-quantity lines, whose bins were
                    // not split.
                    if ((decimal)dblRemainingBillQtyDist != (decimal)Details[i].BillQuantity && Details[i].Quantity != 0)
                    {
                        throw new InformationalException("The bill quantity distribution of the bins does not match.\r\n\r\n" + strLineItem);
                    }
                }
                else
                {
                    Details[i].CalcOutCostExtended();
                }

                // Cost and cost-applied accounts must be both set or both unset. One without the
                // other throws.
                if (Details[i].CostGLID != IDNull &&
                    Details[i].CostAppliedGLID == IDNull
                    ||
                    Details[i].CostGLID == IDNull &&
                    Details[i].CostAppliedGLID != IDNull)
                {
                    throw new InformationalException("Both the cost and costapplied accounts must be set.\r\n\r\n" + strLineItem);
                }

                // Taxability is copied from the line's ship-to.
                Details[i].Taxable = Details[i].ShipTo.Taxable;
            }

            // Runs only after every line has passed, since any throw above skips it.
            _objDetails.CalcDisplayPrices(null);
        }
        #endregion
    }
}
