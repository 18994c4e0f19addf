/*
 * Saves a sales-order fulfillment and prepares its line items for voids. Save validates the
 * fulfillment and checks rights, then opens one transaction. Inside it, Save stores any attached
 * invoice and draws unused fulfillment and shipment numbers. It then inserts the header, ship-tos,
 * shipments with their packages, accrual bases and details, runs the posting procedures and saves
 * equipment history before committing. An exception anywhere rolls all of it back. SaveLimitedEdit
 * updates only descriptive and out-cost fields on records that already exist and logs what
 * changed. The private void helpers rewrite detail and bin ship quantities and source links, and
 * GetNextShipmentNumber reads the shipment transaction type that Save sets just before calling it.
 */
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using DG.Utils.Conversion;
using General = DG.Utils.Conversion.General;
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json;

namespace DG.EA.BL
{
	using DG.Environment;

	/// <summary>
	/// Fulfillment object
	/// </summary>
	public partial class CoSOFulfill : CoARInvoiceBase, IChargeAccountContainer
	{
		#region Public Methods

		/// <summary>
		/// Save the fulfillment object 
		/// </summary>
		/// <returns>The saved ID of the object</returns>
		public int Save()
		{
			// Stays IDNull until the commit succeeds. If an exception escapes, the method rethrows
			// and never returns this default.
			int iRetval                 = Basic.IDNull;
			// Passed by ref to BeginTrans and CommitTrans. The finally block rolls back only while
			// this flag is still set.
			bool bUsedTransaction       = false;
			// Holds the new FulfillID counter value. It is used as the header key, the key for
			// ship-tos, shipments, accrual bases and details, and as the return value.
			int lngFulfillDetailID      = Basic.IDNull;
			int lngInvoiceID            = Basic.IDNull;
			string strSql               = String.Empty;
			int lngShipmentID           = Basic.IDNull;
			// Set to true later, just before the detail loop. It is cleared as soon as any detail
			// ships a positive quantity.
			bool bNotReturned           = false;
			// Becomes true if any detail is an RMA return. This triggers the
			// SO_PostFulfillPOTransactionLinks call after posting.
			bool bRMAToInCostTrans      = false;

			// Store off the current date based off of the document rule.
			DateTime dtmDate            = UseSalesOrderDate ? SOOrder.TransDate : TransDate;

			// The try has no catch, so every exception propagates. The finally block undoes the
			// open transaction when an exception occurs.
			try
			{

				// Other validation 
				ValidateFulfillmentForPostingAndCalcAmounts();

				// Sort order is assigned before anything is written, so the details stored further
				// down carry their final SortOrder.
				Details.SetSortOrder();

				// If a new entity is being created, check the add rights
				if (_lngFulfillID == Basic.IDNull)
				{
					// A fulfillment with no ID yet is new, so add rights are required. An existing
					// ID needs edit rights instead.
					Core.CheckRights("SOFulfills", Core.CO_RIGHTS_ENUM.coAdd);
				}
					// otherwise, check the edit rights
				else
				{
					Core.CheckRights("SOFulfills", Core.CO_RIGHTS_ENUM.coEdit);
				}

				// Equipment tracking is loaded lazily. It must be present before the equipment
				// history is saved near the end of the transaction.
				if (_objTrEquipments == null)
				{
					LoadTrackingEquipments();
				}
				if (_oInvoice != null)
				{
					// Receivable and payable distributions are filled from this fulfillment before
					// the transaction starts, so the invoice save below uses them.
					_oInvoice.PopulateReceivablePayableDistributions(this);
				}

				// Every write from here to CommitTrans belongs to one transaction, including the
				// invoice save.
				Connection.BeginTrans("CoSOFulfill.Save", ref bUsedTransaction);

				if (_oInvoice != null)
				{
					// Saving an invoice also needs add rights on invoices. The invoice ID it
					// returns is written into the fulfillment header, the details and the posting
					// call.
					Core.CheckRights("SOInvoices", Core.CO_RIGHTS_ENUM.coAdd);
					//Save here, because we need the new ID for other objects/methods
					lngInvoiceID = _oInvoice.Save(false);
				}

				// Check for duplicate key
				bool bCheckForDuplicate      = false;
				Results oResults             = null;
				// A new number is drawn only when the current fulfillment number is the
				// next-counter key. An explicit number is kept without a duplicate check.
				if (Consts.IsNextRegCounterKey(_strFulfillNumber))
				{
                    bCheckForDuplicate = true;
					// The loop keeps drawing counter values until GetResults returns false for the
					// existence query. The loop treats that result as the number being unused in
					// SOFulfills.
					while (bCheckForDuplicate == true)
					{
						_strFulfillNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.coSOOrderKey, "FulfillNumber");
						strSql = "SELECT 1 FROM SOFulfills WHERE FulfillNumber = " + Basic.SQLQuotedString(_strFulfillNumber);
                        if (Connection.GetResults(strSql, out oResults) == false)
                        {
                            bCheckForDuplicate = false;
                        }
                        // Results are closed on every pass, whether or not a matching row was
                        // found.
                        Connection.CloseResults(oResults);
                    }
				}

				// Get the next fulfill ID.
				lngFulfillDetailID = Core.GetCounter("SOFulfills", "FulfillID");

				// Reset here so the flag reflects only the current details. A nonzero ship
				// quantity on any detail turns it back on.
				_bCreateShipment = false;

				// Both flags start true and are cleared by single details. With no details at all,
				// both stay true but no shipment is created.
				bNotReturned = true;
				//Check for items returned
				bool IsReturn = true;
				currency cAmount = 0;
				currency cDisplayAmount = 0;
				currency cFreight = 0;
				if (_objDetails != null)
				{
					for (int i = 0; i < _objDetails.Count; i++)
					{
						// A negative ship quantity also counts as shipping. Returns create a
						// shipment row too.
						if (_objDetails[i].ShipQuantity != 0.0)
						{
							_bCreateShipment = true;
						}

						if (_objDetails[i].ShipQuantity > 0.0)
						{
							bNotReturned = false;
						}
						if (_objDetails[i].IsRMAReturn)
						{
							bRMAToInCostTrans = true;
						}
						if (!_objDetails[i].IsReturn)
						{
							IsReturn = false;
						}

						if (_objDetails[i].ShipTo != null)
						{
							// The ship-to running total collects each detail's ship amount. It is
							// later written as the shipment's Total column.
							_objDetails[i].ShipTo.TotalShipAmount = _objDetails[i].ShipTo.TotalShipAmount + _objDetails[i].ShipAmount;
						}

						cAmount = cAmount + _objDetails[i].BillAmount;
						cDisplayAmount = cDisplayAmount + _objDetails[i].DisplayAmount;
						cFreight = cFreight + _objDetails[i].Freight;
					}
				}
				// Bill and display amounts summed over all details must match exactly. Otherwise
				// Save throws, and the finally block rolls back the invoice already saved.
				if (cAmount != cDisplayAmount)
				{
					throw new Exceptions.AssertionFailedException("CoSOFulfill.Save: cTotalAmount != cTotalDisplayAmount");
				}

				// The summed detail freight must equal the freight the ship-tos report, or the
				// save is aborted and rolled back.
				if (cFreight != this.ShipTos.GetFreight())
				{
					throw new Exceptions.AssertionFailedException("CoSOFulfill.Save: cTotalFreight != Freight");
				}

				//Create the shipment (if necessary)
				if (_bCreateShipment)
				{
					//Set the shipment transaction type.
					if (bNotReturned)
					{
						// Example: ship quantities of -2 and 0 with both details marked as
						// returns. The shipment flag is set, bNotReturned stays true and IsReturn
						// stays true, so the type becomes s_RMA_TO_RETURN.
						if (IsReturn)
						{
							_lngShipmentTransactionTypeID = (int)Erp.e_Sales_Transaction_Types.s_RMA_TO_RETURN;
						}
						else
						{
							// Nothing shipped out and at least one detail is not a return, so the
							// reversing return type is used.
							_lngShipmentTransactionTypeID = (int)Erp.e_Sales_Transaction_Types.s_RET_RETURN_REV;
						}
					}
					else
					{
						if (IsReturn)
						{
							// Something shipped with a positive quantity and every detail is a
							// return, so the RMA reversal type is used.
							_lngShipmentTransactionTypeID = (int)Erp.e_Sales_Transaction_Types.s_RMA_TO_RETURN_REV;
						}
						else
						{
							// The ordinary case: positive shipments on details that are not all
							// returns.
							_lngShipmentTransactionTypeID = (int)Erp.e_Sales_Transaction_Types.s_RET_RETURN;
						}
					}

					// The transaction type must be set before this call, because
					// GetNextShipmentNumber picks its counter from _lngShipmentTransactionTypeID.
					GetNextShipmentNumber();
				}

				//default if blank
				if (_lngLocationID == Basic.IDNull)
				{
					// With no location set, the customer ID becomes the header ship-to. The
					// posting call below receives the same value.
					_lngLocationID = CustomerID;
				}
				//Create the fulfillment  
				SQLStatement oSQLStatement = new SQLStatement();
				oSQLStatement.Reset("SOFulFills");
				// Uses the counter value drawn above, not _lngFulfillID. An edited fulfillment
				// therefore gets a new header row under a new ID.
				oSQLStatement.addInt("FulFillID", lngFulfillDetailID);
				oSQLStatement.addString("FulFillNumber", _strFulfillNumber);
				oSQLStatement.addZNInt("InvoiceID", lngInvoiceID);
				oSQLStatement.addInt("TransactionTypeID", (int)Erp.e_Sales_Transaction_Types.s_FUL_FULFILLMENT);
				oSQLStatement.addDate("Date", dtmDate);
				oSQLStatement.addInt("DatePeriod", _lngDatePeriod);
				oSQLStatement.addInt("Period", _lngPeriod);

				oSQLStatement.addInt("CustomerID", CustomerID);
				oSQLStatement.addInt("BillToID", BillToID);
				oSQLStatement.addInt("ShipToID", _lngLocationID);
					oSQLStatement.addString("Description", _strDescription);
					// The header's address columns are left blank. Each ship-to's address is
					// written on its own SOShipments row below.
					oSQLStatement.addString("ShipToName", "");
					oSQLStatement.addString("ShipToAttn", "");
					oSQLStatement.addString("ShipToAddress", "");
					oSQLStatement.addString("ShipToCity", "");
					oSQLStatement.addString("ShipToState", "");
					oSQLStatement.addString("ShipToZip", "");
					oSQLStatement.addString("ShipToCountry", "");
					oSQLStatement.addString("PONumber", _strPONumber);
					// SONumber and SOID are written only when the fulfillment belongs to a sales
					// order.
					if (_lngSOID != Basic.IDNull)
					{
						oSQLStatement.addString("SONumber", SONumber);
						oSQLStatement.addZNInt("SOID", _lngSOID);
					}
					
					oSQLStatement.addZNInt("SalesRepID", _lngSalesRepID);
					oSQLStatement.addZNInt("PicketID", _lngPicketID);
					oSQLStatement.addZNInt("JobID", _lngJobID);
					oSQLStatement.addInt("BranchID", BranchID);
					oSQLStatement.addBool("Void", IsVoid);
					oSQLStatement.addZNInt("VoidID", _iVoidID);
					oSQLStatement.addZNInt("NoteID", _lNoteID);
					oSQLStatement.addInt("NoteFlag", _lNoteFlag);
					oSQLStatement.addString("OutCostNotes", OutCostNotes);
					oSQLStatement.addZNInt("WarehouseID", WarehouseID);
					oSQLStatement.addZNInt("DeptID", DeptID);
				oSQLStatement.addBool("SendShippingNotifications", SendShippingNotifications);
				oSQLStatement.addBool("SendShippingNotificationToOrderByContact", SendShippingNotificationToOrderByContact);
				oSQLStatement.addString("ShippingNotificationAdditionalEmails", ShippingNotificationAdditionalEmails);
				
				// Creator and updator are both the current application user, because this
				// statement is always an insert.
				oSQLStatement.addString("UpdatorID", Common.AppUserName);
				oSQLStatement.addString("CreatorID", Common.AppUserName);

				//Execute the insert
				Connection.ExecuteStatement(oSQLStatement);

				// Ship-tos are stored under the new fulfillment ID before the shipment loop reads
				// their ShipmentExists and ShipmentNumber values.
				_oSOFulfillShipTos.Store(lngFulfillDetailID);

				// * Create the shipping information
				if (_bCreateShipment)
				{
	                
					// One shipment row is created for each ship-to without an existing shipment.
					// Nothing is created when no detail has a nonzero ship quantity.
					for (int i = 0; i < _oSOFulfillShipTos.Count; i++)
					{
						if (!_oSOFulfillShipTos[i].ShipmentExists)
						{
							// Each ship-to brings its own shipment number. The helper replaces
							// that number with a fresh counter value only when it is the
							// next-counter key.
							_strShipmentNumber = _oSOFulfillShipTos[i].ShipmentNumber;
							GetNextShipmentNumber();
							oSQLStatement.Reset("SOShipments");
							oSQLStatement.addInt("FulFillID", lngFulfillDetailID);
							oSQLStatement.addString("ShipmentNumber", _strShipmentNumber);
							oSQLStatement.addDate("Date", dtmDate);
							oSQLStatement.addInt("DatePeriod", _lngDatePeriod);
							oSQLStatement.addInt("Period", _lngPeriod);
							oSQLStatement.addZNDateTime("DeliveryDate", _dtmDeliveryDate);
							oSQLStatement.addZNDateTime("EstDeliveryDate", _dtmEstDeliveryDate);
							oSQLStatement.addInt("ShipToID", _oSOFulfillShipTos[i].CustomerID);
							oSQLStatement.addString("ShipToName", _oSOFulfillShipTos[i].ShipToName);
							oSQLStatement.addString("ShipToAttn", _oSOFulfillShipTos[i].Attn);
							oSQLStatement.addString("ShipToAddress", _oSOFulfillShipTos[i].Address);
							oSQLStatement.addString("ShipToCity", _oSOFulfillShipTos[i].City);
							oSQLStatement.addString("ShipToState", _oSOFulfillShipTos[i].State);
							oSQLStatement.addString("ShipToZip", _oSOFulfillShipTos[i].Zip);
							oSQLStatement.addString("ShipToCountry", _oSOFulfillShipTos[i].Country);
							oSQLStatement.addZNInt("ShipMethodID", _oSOFulfillShipTos[i].ShipMethodID);
							oSQLStatement.addString("ShipmentNotes", _oSOFulfillShipTos[i].ShipmentNotes);
							// Tracking numbers are written with a size limit of 1024.
							oSQLStatement.addString("TrackingNumbers", _oSOFulfillShipTos[i].TrackingNumbers, 1024);
							oSQLStatement.addCurrency("FreightCost", _oSOFulfillShipTos[i].FreightCost);
							oSQLStatement.addCurrency("Freight", _oSOFulfillShipTos[i].Freight);
							oSQLStatement.addDouble("Weight", _oSOFulfillShipTos[i].Weight);
							oSQLStatement.addInt("TransactionTypeID", _lngShipmentTransactionTypeID);
							oSQLStatement.addCurrency("Total", _oSOFulfillShipTos[i].TotalShipAmount);
							oSQLStatement.addBool("Void", IsVoid);
							oSQLStatement.addBool("Reversal", _bIsReversal);
							// The 1-based position of the ship-to in the collection. For example,
							// the third ship-to is stored as 3.
							oSQLStatement.addInt("FulfillDetailShipToID", i + 1);
							oSQLStatement.addZNInt("SOID", _oSOFulfillShipTos[i].SOID);
							oSQLStatement.addString("UpdatorID", Common.AppUserName);
							oSQLStatement.addString("CreatorID", Common.AppUserName);

							//Insert new item
							lngShipmentID = (int)Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.Insert, true);

							//Save Packages
							for (int j = 0; j < _oSOFulfillShipTos[i].Packages.Count; j++)
							{
								// Each package saves against the new shipment ID, which is passed
								// by ref.
								_oSOFulfillShipTos[i].Packages[j].Save(ref lngShipmentID);
							}

							//Link Detail item to Ship To/Shipment
							for (int j = 0; j < _oSOFulfillShipTos[i].FulfillDetails.Count; j++)
							{
								// Details get their shipment ID here, before they are stored
								// further down. If the two loops were reordered, stored details
								// would lack the link.
								_oSOFulfillShipTos[i].FulfillDetails[j].ShipmentID = lngShipmentID;
							}

						}
					}
				}

				// One SOFulfillsAccrualBases row is written per contract distribution. DetailID is
				// numbered from 1 in list order.
				for (int i = 0; i < GetFulfillmentAccrualBases().Count; i++)
				{
					//Retrieve contract accrual info
					oSQLStatement.Reset("SOFulfillsAccrualBases");
					CoSCContractBaseDistributionDetail oDistributionDetail = GetFulfillmentAccrualBases()[i];
					oSQLStatement.addInt("FulfillID", lngFulfillDetailID);
					oSQLStatement.addInt("ContractID", oDistributionDetail.ContractID);
					oSQLStatement.addInt("DetailID", i + 1);
					oSQLStatement.addString("Description", oDistributionDetail.Description);
					oSQLStatement.addInt("BillingGLID", oDistributionDetail.DistributionGLID);
					oSQLStatement.addZNInt("BillingDeptID", oDistributionDetail.DistributionDeptID);
					oSQLStatement.addInt("AccrualGLID", oDistributionDetail.AccrualGLID);
					oSQLStatement.addZNInt("AccrualDeptID", oDistributionDetail.AccrualDeptID);
					oSQLStatement.addZNInt("BillingDiscGLID", oDistributionDetail.BillingDiscGLID);
					oSQLStatement.addZNInt("AccrualDiscGLID", oDistributionDetail.AccrualDiscGLID);
					oSQLStatement.addInt("BranchID", oDistributionDetail.BranchID);
					oSQLStatement.addInt("DivisionID", oDistributionDetail.DivisionID);
					oSQLStatement.addInt("BalanceSheetGroupID", oDistributionDetail.BalanceSheetGroupID);
					oSQLStatement.addCurrency("Amount", oDistributionDetail.Amount);
					oSQLStatement.addCurrency("DiscAmount", oDistributionDetail.DiscAmount);
					oSQLStatement.addDouble("Distribution", oDistributionDetail.Distribution);
					oSQLStatement.addInt("TaxFlagID", oDistributionDetail.TaxFlagID);
					oSQLStatement.addInt("TaxFlag", oDistributionDetail.TaxFlag);
					oSQLStatement.addString("CreatorID", Common.AppUserName);
					oSQLStatement.addString("UpdatorID", Common.AppUserName);
					// Both timestamps come from the database server's GETDATE() rather than the
					// client clock.
					oSQLStatement.addPreparedString("CreateDate", "GETDATE()");
					oSQLStatement.addPreparedString("LastUpdate", "GETDATE()");
					//Execute the insert
					Connection.ExecuteStatement(oSQLStatement);
				}

				oSQLStatement = null;
				if (_objDetails != null)
				{
					//Save the details
					int lngWarehouseID;
					for (int i = 0; i < _objDetails.Count; i++)
					{
						CoSOFulfillDetail oDetail = _objDetails[i];
						// Without a sales order, the warehouse comes from the default ship-to's
						// branch. Otherwise the fulfillment's own BranchID is used.
						lngWarehouseID = (SOID == Basic.IDNull) ? ShipTos[ShipTos.GetDefaultShipToIndex()].BranchID : BranchID;
						// Each detail is stored under the new fulfillment and invoice IDs. It also
						// carries the shipment ID set in the loop above.
						oDetail.Store(lngFulfillDetailID, lngInvoiceID, lngWarehouseID);
					}
				}

                Command cmd = new Command();
                // The second argument equals the number of parameters added below: 24 here, and 1
                // for the link procedure.
                cmd.SetProcedure("SO_PostFulfillment", 24);
                cmd.AddID("@vi_FulfillID", lngFulfillDetailID);
                cmd.AddString("@vs_FulfillNumber", _strFulfillNumber, 15);
                // The fulfillment type code is passed as the literal "FUL", and the transaction
                // type is the fulfillment type.
                cmd.AddString("@vs_FulfillType", "FUL", 4);
                cmd.AddDate("@vd_Date", dtmDate);
                cmd.AddInt("@vi_DatePeriod", _lngDatePeriod);
                cmd.AddInt("@vi_Period", _lngPeriod);
                cmd.AddString("@vs_Description", _strDescription, 255);
                cmd.AddString("@vs_UserID", Common.AppUserName, 32);
                cmd.AddID("@vi_FulfillTranactionTypeID", (int)Erp.e_Sales_Transaction_Types.s_FUL_FULFILLMENT);
                cmd.AddZNID("@vi_SOID", _lngSOID);
                cmd.AddZNID("@vi_InvoiceID", lngInvoiceID);
                cmd.AddBool("@vb_Void", IsVoid);
                cmd.AddZNID("@vb_VoidedTransactionTypeID", _iVoidedTransactionTypeID);
                // Both branches add the same five invoice parameters. Without an invoice, they
                // carry zero freight, empty strings and a null transaction type, so the parameter
                // count stays the same.
                if (_oInvoice != null)
                {
                    cmd.AddCurrency("@vm_Freight", _oInvoice.Freight);
                    cmd.AddString("@vs_InvoiceNumber", _oInvoice.InvoiceNumber, 32);
                    cmd.AddID("@vi_InvoiceTransactionTypeID", _oInvoice.TransactionTypeID);
                    cmd.AddString("@vs_InvoiceDescription", _oInvoice.Description, 255);
                    cmd.AddString("@vs_InvoiceType", _oInvoice.InvoiceType, 32);
                }
                else
                {
                    cmd.AddCurrency("@vm_Freight", 0);
                    cmd.AddString("@vs_InvoiceNumber", "", 32);
                    cmd.AddZNID("@vi_InvoiceTransactionTypeID", Basic.IDNull);
                    cmd.AddString("@vs_InvoiceDescription", "", 255);
                    cmd.AddString("@vs_InvoiceType", "", 32);
                }
                cmd.AddID("@vi_CustomerID", CustomerID);
                cmd.AddID("@vi_BillToID", BillToID);
                cmd.AddZNID("@vi_ShipToID", _lngLocationID);
                cmd.AddZNID("@vi_SalesrepID", _lngSalesRepID);
                cmd.AddID("@vi_BranchID", BranchID);
                cmd.AddString("@vs_SONumber", SONumber, 32);
                // Posting runs after all rows are inserted. It sees the header, shipments and
                // details written earlier in the same transaction.
                Connection.ExecuteCommand(cmd);
                cmd = null;

                // Runs only when at least one detail was an RMA return.
                if (bRMAToInCostTrans)
                {
                    cmd = new Command();
                    cmd.SetProcedure("SO_PostFulfillPOTransactionLinks", 1);
                    cmd.AddID("@vi_FulfillID", lngFulfillDetailID);
                    Connection.ExecuteCommand(cmd);
                    cmd = null;
                }

                /*
                  This checks the value of _objTrEquipments.Count in case there is value in the collection but all items are flagged for delete,
                  An example of this is a voided bill on a fulfillment in which the equipment was not returned. That will flag the equipment for delete
                  and will result in a nothing to save in the ecollection which will throw and error.
                */
                if (_objTrEquipments != null && _objTrEquipments.Count > 0)
                { 
                    // History is keyed on the invoice number, type and ID when an invoice was
                    // saved. Otherwise it uses the fulfillment number, type and ID.
                    if (lngInvoiceID != Basic.IDNull)
                        CoDBUtilities.EquipmentHistoryTracking_Save(ref _objTrEquipments, TransDate, _oInvoice.InvoiceNumber, _lngPeriod, _oInvoice.TransactionTypeID, SONumber, lngInvoiceID);                
                    else
                        CoDBUtilities.EquipmentHistoryTracking_Save(ref _objTrEquipments, TransDate, _strFulfillNumber, _lngPeriod, TransactionTypeID, SONumber, lngFulfillDetailID);
                }

                //Execute the Transaction
                Connection.CommitTrans("CoSOFulfill.Save", ref bUsedTransaction);
                // In-memory keys are updated only after a successful commit. A rolled-back save
                // leaves the object's old IDs in place.
                _lngFulfillID = lngFulfillDetailID; //Store the primary key we just inserted/updated
                _lngInvoiceID = lngInvoiceID; //Store the primary key we just inserted/updated
                // Invoice number, type and invoice type are copied back only when an invoice was
                // saved in this call.
                if (lngInvoiceID != Basic.IDNull)
                {
                    InvoiceNumber = _oInvoice.InvoiceNumber;
                    InvoiceTransactionTypeID = _oInvoice.TransactionTypeID;
                    InvoiceType = _oInvoice.InvoiceType;
                }

                //return the object's new ot current primary key
                iRetval = _lngFulfillID;
                //fire applicable Delayed transaction post
                CoDBUtilities.ExecuteDelayedTransactionFinalPost(TransactionTypeID);

			} finally
			{
				// Still true only if CommitTrans was not reached or did not clear it. Any earlier
				// exception therefore undoes every write made above.
				if (bUsedTransaction)
				{
					Connection.RollbackTrans("CoSOFulfill.Save", bUsedTransaction);
				}
			}

			// Reached only without an exception, so it returns the new fulfillment ID.
			return iRetval;
		}



		/// <summary>
		/// Saves only limited fields and line items
		/// </summary>
		/// <returns>
		/// Always returns zero.
		/// </returns>
		public int SaveLimitedEdit()
		{
			// Same rollback pattern as Save: the finally block undoes the transaction while this
			// flag is still set.
			bool bUsedTransaction           = false;
			try
			{
				SQLStatement oSQLStatement  = null;
				StringBuilder sbNote        = new StringBuilder(string.Empty);

				int lngLedgerID             = Basic.IDNull;
				CoSOFulfillDetail cDetail   = null;
				// Limited edits change both the fulfillment and its AR invoice, so edit rights are
				// required on each.
				Core.CheckRights("SOFulfills", Core.CO_RIGHTS_ENUM.coEdit);
				Core.CheckRights("SOInvoices", Core.CO_RIGHTS_ENUM.coEdit);

				// All updates and the event note share one transaction.
				Connection.BeginTrans("CoSOFulfill.SaveLimitedEdit",
									  ref bUsedTransaction);


			#region Update AR Invoice

					// A single statement object is reused. Each Reset starts a new table and
					// clears the previous columns and where clause.
					oSQLStatement               = new SQLStatement();

					// Check if changes were made
					if ( Remarks                != _sOrigRemarks ||
						 Description            != _sOrigDescription ||
						 PONumber               != _sOrigPONumber)

					{
						//Update invoice primary attributes
						oSQLStatement.Reset("ARInvoices");
						// The invoice row is updated only when remarks, description or PO number
						// differ from the values captured at load.
						oSQLStatement.addString("Description", Description);
						oSQLStatement.addString("Remarks", Remarks);
						oSQLStatement.addString("PONumber", PONumber);
						oSQLStatement.addString("UpdatorID", Common.AppUserName);
						oSQLStatement.addPreparedString("LastUpdate", "GETDATE()");

						// Where for primary key
						oSQLStatement.Where.Append("InvoiceID = [@InvoiceID]");
						// The invoice key comes from InvoiceID. The fulfillment update below uses
						// FulfillID instead.
						oSQLStatement.Where.addInt("@InvoiceID", InvoiceID);

						Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.Update);
					}
			#endregion

			#region Update SO Fulfillment


					// The fulfillment row is checked against description, out-cost notes and PO
					// number. Remarks are not stored on this table.
					if (Description             != _sOrigDescription    ||
						OutCostNotes            != _sOrigOutCostNotes   ||
						PONumber                != _sOrigPONumber)
					{
						// Clear previous previous condition....
						oSQLStatement.Reset("SOFulfills");

						// Only the fields shown are written. Amounts and quantities on the header
						// stay as they were posted.
						oSQLStatement.addString("Description",    Description);
						oSQLStatement.addString("OutCostNotes",     OutCostNotes);
						oSQLStatement.addString("PONumber",         PONumber);
						oSQLStatement.addString("UpdatorID",        Common.AppUserName);
						oSQLStatement.addPreparedString("LastUpdate", "GETDATE()");

						// Where for primary key
						oSQLStatement.Where.Append("FulFillID = [@FulFillID]");
						oSQLStatement.Where.addInt("@FulFillID", FulfillID);

						Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.Update);
					}

				// Check if changes were made
				if (Remarks != _sOrigRemarks)
				{
					// Remarks is the first entry, so a new builder is started. Later entries are
					// appended to whatever is already there.
					sbNote = new StringBuilder("\tRemarks\r\n");
				}

				if (Description != _sOrigDescription)
				{
					// Example: if only the description and the PO number changed, the note body
					// reads two tab-indented lines, Description and PO Number.
					sbNote.Append("\tDescription\r\n");
				}

				if (OutCostNotes != _sOrigOutCostNotes)
				{
					sbNote.Append("\tOut Cost notes\r\n");
				}

				if (PONumber != _sOrigPONumber)
				{
					sbNote.Append("\tPO Number\r\n");
				}
			#endregion

			#region Update Details


				if (_objDetails != null)
				{
					// The ledger row for this fulfillment is looked up once. Its ID is used in the
					// where clauses of every ledger detail update below.
					lngLedgerID             = Connection.GetSingleDBValueNZInt("LedgerID",
														              "ICSalesServiceLedger",
														              "TransactionID = " + _lngFulfillID.ToString() + " AND TransactionTypeID = 31 ");
					// Only details flagged dirty are updated. Unchanged lines produce no
					// statements and no note entries.
					for (int i = 0; i < _objDetails.Count; i++)
					{
						cDetail             = _objDetails[i];
						// Check for changes
						if (cDetail.IsDirty)
						{
							// The extended out cost is recalculated before it is written. The sort
							// order is reapplied so SortOrder and Depth reflect the current tree.
							cDetail.CalcOutCostExtended();
							_objDetails.SetSortOrder();

							oSQLStatement.Reset("SOFulfillDetails");
							oSQLStatement.addString("Description",         cDetail.Description);
							oSQLStatement.addBool("OverrideOutCost",       cDetail.OverrideOutCost);
							oSQLStatement.addCurrency("OutCost",           cDetail.OutCost);
							oSQLStatement.addCurrency("OutCostExtended",   cDetail.OutCostExtended);
							oSQLStatement.addString("Remarks",             cDetail.Remarks);
							oSQLStatement.addString("Notes",               cDetail.Notes);
							oSQLStatement.addZNInt("ParentID",             cDetail.ParentID);
							// RollUpPrice is stored as true only for child lines. A line without a
							// parent always saves false.
							oSQLStatement.addBool("RollUpPrice",           (cDetail.ParentID != Basic.IDNull) ? cDetail.RollUpPrice : false);
							oSQLStatement.addBool("Hidden",                cDetail.Hidden);
							oSQLStatement.addInt("SortOrder",              cDetail.SortOrder);
							oSQLStatement.addInt("Depth",                  cDetail.Depth);

							// Where for primary key
							oSQLStatement.Where.Append("FulFillID = [@FulFillID] AND DetailID = [@DetailID]");
							oSQLStatement.Where.addInt("@FulFillID",       FulfillID);
							oSQLStatement.Where.addInt("@DetailID",        cDetail.DetailID);

							Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.Update);

							// UPDATE ICSALESSERVICELEDGERDETAILS
							if (!cDetail.Stocked)
							{
								// Has Description and out cost fields
								oSQLStatement.Reset("ICSalesServiceLedgerDetails");

								// For a non-stocked detail, one ledger detail row matched by
								// detail ID receives the description and out costs.
								oSQLStatement.addString("Description",         cDetail.Description);
								oSQLStatement.addCurrency("OutCost",           cDetail.OutCost);
								oSQLStatement.addCurrency("OutCostExtended",   cDetail.OutCostExtended);

								// Where for primary key
								oSQLStatement.Where.Append("LedgerID = [@LedgerID] AND TransactionDetailID = [@TransactionDetailID]");
								oSQLStatement.Where.addInt("@LedgerID",        lngLedgerID);
								oSQLStatement.Where.addInt("@TransactionDetailID", cDetail.DetailID);

								Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.Update);
							}
							else
							{
								// A stocked detail is updated per bin. Each bin gets its own
								// SOFulfillDetailBins row and its own ledger detail row matched by
								// bin ID.
								CoICDetailBin cFulfillBin   = null;
								// Update bin information
								for (int j = 0; j < cDetail.FulfillBins.Count; j++)
								{
									cFulfillBin         = cDetail.FulfillBins[j];

									/////////////////////////////////////////////////
									// QUERY 1
									// Update SO Fulfill bins out cost information
									// Does't have description field...
									oSQLStatement.Reset("SOFulfillDetailBins");

									// The bin table gets override and out-cost values only. It has
									// no description column.
									oSQLStatement.addBool("OverrideOutCost",     cFulfillBin.OverrideOutCost);
									oSQLStatement.addCurrency("OutCost",         cFulfillBin.OutCost);
									oSQLStatement.addCurrency("OutCostExtended", cFulfillBin.OutCostExtended);

									// Where for primary key
									oSQLStatement.Where.Append("FulfillDetailBinID = [@FulfillDetailBinID]");
									oSQLStatement.Where.addInt("@FulfillDetailBinID",   cFulfillBin.ID);

									Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.Update);


									/////////////////////////////////////////////////
									// QUERY 2
									// Update operations ledger out cost and description fields
									oSQLStatement.Reset("ICSalesServiceLedgerDetails");

									// The description comes from the parent detail, while out
									// costs come from the bin. This keeps each ledger bin row
									// aligned with its own amounts.
									oSQLStatement.addString("Description",         cDetail.Description);
									oSQLStatement.addCurrency("OutCost",           cFulfillBin.OutCost);
									oSQLStatement.addCurrency("OutCostExtended",   cFulfillBin.OutCostExtended);

									// Where for primary key
									oSQLStatement.Where.Append("LedgerID = [@LedgerID] AND TransactionDetailID = [@TransactionDetailID] AND TransactionDetailBinID = [@TransactionDetailBinID]");
									oSQLStatement.Where.addInt("@LedgerID",        lngLedgerID);
									oSQLStatement.Where.addInt("@TransactionDetailID", cDetail.DetailID);
									oSQLStatement.Where.addInt("@TransactionDetailBinID", cFulfillBin.ID);

									Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.Update);
								}
								cFulfillBin         = null;
							}



							///////////////////////////////////////////////// 
							// Check if changes were made
							if (_objDetails[i].Description != _objDetails[i].OrigDescription)
							{
								// Line numbers in the note are 1-based positions in the detail
								// list. For example, the first line is reported as Line Item (1).
								sbNote.Append(string.Format("\tLine Item ({0}) Description\r\n",(i+1)));
							}
							// Compared after CalcOutCostExtended, so a recalculated amount that
							// differs from the original is reported.
							if (_objDetails[i].OutCostExtended != _objDetails[i].OrigOutCostExtended)
							{
								sbNote.Append(string.Format("\tLine Item ({0}) Out Cost\r\n", (i + 1)));
							}
							if (_objDetails[i].Remarks != _objDetails[i].OrigRemarks)
							{
								sbNote.Append(string.Format("\tLine Item ({0}) Remarks\r\n", (i + 1)));
							}
							if (_objDetails[i].Notes != _objDetails[i].OrigNotes)
							{
								sbNote.Append(string.Format("\tLine Item ({0}) Notes\r\n", (i + 1)));
							}
							////////////////////////////////////////////////////////////////////////////////////
						}
						cDetail             = null;
					}
				}
			#endregion

				oSQLStatement           = null;

				//Store a note, if necessary
				if (sbNote.ToString() != "")
				{
					// An event note is written only if at least one header or line field changed.
					CoDBUtilities.CreateEventNote("SOFulFill", "FulFillID", FulfillID, "The following data was updated:\r\n" + sbNote.ToString());
				}
				
				// Commit clears the flag through ref, so the finally block does not roll back
				// after success.
				Connection.CommitTrans("CoSOFulfill.SaveLimitedEdit",
									   ref bUsedTransaction);
			} finally
			{
				if (bUsedTransaction)
				{
					Connection.RollbackTrans("CoSOFulfill.SaveLimitedEdit", bUsedTransaction);
				}
			}

			// The result carries no information; success is shown by the absence of an exception.
			return 0;
		}
        /// <summary>
        /// Converts the comma-separated list from GetTaxCodeIDString into an int array in the same
        /// order.
        /// </summary>
        public int[] GetTaxCodeIDArray()
        {
            return DG.Utils.Conversion.General.ConvertCommaSepStringToIntArray(GetTaxCodeIDString());
        }
        
        /// <summary>
        /// Get a string of comma separated TaxCodeIDs used on the fulfillment
        /// </summary>
        /// <returns></returns>
        public string GetTaxCodeIDString()
        {
            //To be used as a .Contains() check, so need to convert to a string for easy comparisons
            List<int> taxCodeIDList = new List<int>();
            for (int i = 0; i < ShipTos.Count; i++)
            {
                // Zero, negative and repeated tax codes are skipped, and first-seen order is kept.
                // For example, ship-to codes 5, 0, 5, 7 give "5,7", and no ship-tos give an empty
                // string.
                if (ShipTos[i].TaxCodeID > 0 && !taxCodeIDList.Contains(ShipTos[i].TaxCodeID))
                {
                    taxCodeIDList.Add(ShipTos[i].TaxCodeID);
                }
            }

            return string.Join<int>(",", taxCodeIDList);
        }
		#endregion


		#region Privates

		/// <summary>
		/// Replaces _strShipmentNumber with an unused counter value, but only when the current
		/// value is the next-counter key. Any other number is left unchanged.
		/// </summary>
		private void GetNextShipmentNumber()
		{
			if (Consts.IsNextRegCounterKey(_strShipmentNumber))
			{
				Results oResults = null;
				bool bCheckForDup = true;
				while (bCheckForDup == true)
				{
					// The counter name depends on the shipment transaction type, so each of the
					// four types has its own numbering sequence.
					switch (_lngShipmentTransactionTypeID)
					{
						case (int)Erp.e_Sales_Transaction_Types.s_RET_RETURN:
							_strShipmentNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.coSOOrderKey, "ShipmentNumber");
							break;

						case (int)Erp.e_Sales_Transaction_Types.s_RET_RETURN_REV:
							_strShipmentNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.coSOOrderKey, "RetShipmentNumber");
							break;

						case (int)Erp.e_Sales_Transaction_Types.s_RMA_TO_RETURN:
							_strShipmentNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.coSOOrderKey, "ArrShipmentNumber");
							break;

						case (int)Erp.e_Sales_Transaction_Types.s_RMA_TO_RETURN_REV:
							_strShipmentNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.coSOOrderKey, "ArrRevShipmentNumber");
							break;
					}

					// A new counter value is drawn on every pass until the existence query on
					// SOShipments returns false.
					if (Connection.GetResults("SELECT 1 FROM SOShipments WHERE ShipmentNumber = " + Basic.SQLQuotedString(_strShipmentNumber), out oResults) == false)
					{
						bCheckForDup = false;
					}
					Connection.CloseResults(oResults);
				}
			}
		}

		/// <summary>
		/// Sets the sort order on all detail lines
		/// </summary>
		public void SetSortOrder()
		{
			// Delegates to the detail collection, so SortOrder and related values are recomputed
			// over all lines.
			Details.SetSortOrder();
		}

		/// <summary>
		/// Helper method for when a fulfillment is voided.
		/// Cancels all items and sets the shipments to be reversed.
		/// </summary>
		private void SetOrderLineItemsToCancelOnVoid()
		{
            // Expects _objDetails to be loaded, because the list is indexed without a null check.
            CoSOFulfillDetail cDetail = null;
			for (int i = 0; i < _objDetails.Count; i++)
			{
                cDetail = _objDetails[i];

				//Cancel all items.
				cDetail.Canceled = cDetail.Quantity;
				if (cDetail.SerialNumberWasAllocated)
				{
					cDetail.SerialNumberWasAllocated = false;
				}

                for (int j = 0; j < cDetail.FulfillBins.Count; j++)
                {
                    // Each bin's cancelled quantity is set to its own quantity, matching the
                    // line-level cancellation above.
                    cDetail.FulfillBins[j].CanceledQty = cDetail.FulfillBins[j].Quantity;
                }
			}
			//Need to process the shipment if serialized or binned items exist.
            SetShipmentsToReverseOnVoid(); //We need to reverse the shipment to remove it from inventory
		}

		/// <summary>
		/// Set all of the un-returned items to be reversed on void
		/// </summary>
		private void SetShipmentsToReverseOnVoid()
		{
			// Expects _objDetails to be loaded. Each detail gets a ship quantity equal to its full
			// quantity, and its serial number is no longer marked as shipped.
			CoICDetailBin cFulfillBin = null;
			Results oResults = null;
			int lngSourceCheckOutBinID = Basic.IDNull;

			for (int i = 0; i < _objDetails.Count; i++)
			{
				_objDetails[i].SerialNumberWasShipped = false;
				_objDetails[i].ShipQuantity = _objDetails[i].Quantity;

                for (int j = 0; j < _objDetails[i].FulfillBins.Count; j++)
                {
                    cFulfillBin = _objDetails[i].FulfillBins[j];
                    
                    // We need to reverse the ship quantity amount that hasn't been returned.
                    // This would include the qty that was shipped if a RMA or if only a partial qty has been returned.
                    if (cFulfillBin.ShipQuantity != cFulfillBin.Quantity)
                    {
                        lngSourceCheckOutBinID = Basic.IDNull;
                        if (_objDetails[i].SourceDetailLinks.Count > 0)
                        {
                            // The first source link gives the original check-out bin.
                            // lngSourceCheckOutBinID is reset for each bin.
                            lngSourceCheckOutBinID = _objDetails[i].SourceDetailLinks.Item(0).SourceFulFillDetailBinID;
                        }
                        // For details that are not returns, the bin is pointed back at the
                        // original check-out bin and its stock type. Returns keep their own bin.
                        if (!_objDetails[i].IsReturn)
                        {
                            if (lngSourceCheckOutBinID != Basic.IDNull)
                            {
                                SQLString oSQLString = new SQLString();
                                oSQLString.Append("SELECT f.BinID, b.StockTypeID " +
                                                    " FROM SOFulfillDetailBins f INNER JOIN ICBins b ON b.BinID = f.BinID " +
                                                    " WHERE f.FulfillDetailBinID = [@FulfillDetailBinID] ");
                                oSQLString.addInt("@FulfillDetailBinID", lngSourceCheckOutBinID);

                                try
                                {

                                    // If the lookup finds no row, the bin keeps its current BinID
                                    // and StockTypeID.
                                    if (Connection.ExecuteSQLStringWithRs(oSQLString, out oResults))
                                    {
                                        cFulfillBin.BinID = oResults.FieldValueID("BinID");
                                        cFulfillBin.StockTypeID = oResults.FieldValueID("StockTypeID");
                                    }
                                }
                                finally
                                {
                                    Connection.CloseResults(oResults);
                                }
                                oSQLString = null;
                            }
                            else
                            {
                                // A detail that is not a return has to carry a source link here.
                                // Without one, the void cannot place the stock and stops.
                                throw new System.ApplicationException("SourceFulFillDetailBinID not found.");
                            }
                        }


                        // Receive back the items
                        cFulfillBin.ShipQuantity = cFulfillBin.Quantity;
                    }
                    cFulfillBin = null;
                }
                //Regardless, just clear any pre-existing source detail links, since we'll be recreating them
                _objDetails[i].SourceDetailLinks.Clear();
			}
		}

        /// <summary>
        /// Clears the ship quantities out of the order line items. We do this when a RMA is non-return voided. This just clears the ship qty
        /// so we can link the destination items and re-run ICXDLL_AllocateSFItemsToMainFulfillLineItems
        /// </summary>
        private void SetShipmentsToRemainOnVoid()
        {
            CoICDetailBin cFulfillBin = null;
            SQLString oSQLString = null;
            Results oResults = null;
            CoSOFulFillDetailSourceLink cSourceDetailLink = null;

            // Set the ship qty to zero so that the ICXDLL_AllocateSFItemsToMainFulfillLineItems
            // That way the fulfillment on the void will allocate the items correctly.
            for (int i = 0; i < _objDetails.Count; i++)
            {
                // A detail with a serial number is marked as shipped, so the void keeps the unit
                // out.
                if (_objDetails[i].SerialNumber.Length > 0)
                {
                    _objDetails[i].SerialNumberWasShipped = true;
                }

                if (_objDetails[i].FulfillBins.Count > 0)
                {
                    for (int j = 0; j < _objDetails[i].FulfillBins.Count; j++)
                    {
                        cFulfillBin = _objDetails[i].FulfillBins[j];
                        // Bins with zero ship quantity are skipped entirely. They get no bin
                        // change and no source link.
                        if (cFulfillBin.ShipQuantity != 0.0)
                        {
                            if (!_objDetails[i].IsReturn)
                            {
                                oSQLString = new SQLString();
                                // Reads the warehouse's default shipped bins and their stock
                                // types, so the bin can be redirected before the void fulfillment
                                // reallocates it.
                                oSQLString.Append("SELECT w.DefaultSOShippedBinID, w.DefaultSOShippedAssembledBinID, w.DefaultAssembledBinID, " +
                                                     "b.StockTypeID [SOShippedBinStockTypeID] " +
                                                     ", b2.StockTypeID [SOShippedAssembledBinStockTypeID] " +
                                                     " FROM ICWarehouses w " +
                                                       "LEFT JOIN ICBins b ON b.BinID = w.DefaultSOShippedBinID " +
                                                       "LEFT JOIN ICBins b2 ON b2.BinID = w.DefaultSOShippedAssembledBinID " +
                                                     " WHERE w.WarehouseID = [@WarehouseID] ");
                                oSQLString.addInt("@WarehouseID", cFulfillBin.WarehouseID);

                                try
                                {

                                    if (Connection.ExecuteSQLStringWithRs(oSQLString, out oResults))
                                    {
                                        // A bin that matches the warehouse's default assembled bin
                                        // moves to the shipped-assembled bin. Every other bin
                                        // moves to the plain shipped bin.
                                        if (cFulfillBin.BinID == oResults.NZFieldValueInt("DefaultAssembledBinID"))
                                        {
                                            cFulfillBin.BinID = oResults.NZFieldValueInt("DefaultSOShippedAssembledBinID");
                                            cFulfillBin.StockTypeID = oResults.NZFieldValueInt("SOShippedAssembledBinStockTypeID");
                                        }
                                        else
                                        {
                                            cFulfillBin.BinID = oResults.NZFieldValueInt("DefaultSOShippedBinID");
                                            cFulfillBin.StockTypeID = oResults.NZFieldValueInt("SOShippedBinStockTypeID");
                                        }
                                    }

                                    // Checked whether or not the warehouse row was found. A bin
                                    // left as IDNull stops the void with an informational message.
                                    if (cFulfillBin.BinID == Basic.IDNull)
                                    {
                                        throw new Exceptions.InformationalException("There is no default shipped bin set on one of the warehouses.");
                                    }
                                }
                                finally
                                {
                                    Connection.CloseResults(oResults);
                                }
                                oSQLString = null;
                            }


                            // Create a new source detail link
                            cSourceDetailLink = new CoSOFulFillDetailSourceLink();
                            // The link records the current fulfillment, detail and bin. It
                            // fulfills the bin's full quantity, not just its ship quantity.
                            cSourceDetailLink.SourceFulfillID = _objDetails[i].FulfillID;
                            cSourceDetailLink.SourceDetailID = _objDetails[i].DetailID;
                            cSourceDetailLink.SourceFulFillDetailBinID = cFulfillBin.ID;
                            cSourceDetailLink.ShipQuantityFulfilled = cFulfillBin.Quantity;
                            _objDetails[i].SourceDetailLinks.Add(cSourceDetailLink);
                            cSourceDetailLink = null;

                            // The bin's ship quantity is zeroed only after its link is recorded,
                            // so the allocation on void can find it again through the link.
                            cFulfillBin.ShipQuantity = 0.0;
                        }
                        cFulfillBin = null;
                    }
                }
                //No bins, when there are serialized items
                else if (_objDetails[i].ShipQuantity != 0.0)
                {
                    //Just create a source detail link with no bin
                    cSourceDetailLink = new CoSOFulFillDetailSourceLink();
                    cSourceDetailLink.SourceFulfillID = _objDetails[i].FulfillID;
                    cSourceDetailLink.SourceDetailID = _objDetails[i].DetailID;
                    cSourceDetailLink.SourceFulFillDetailBinID = Basic.IDNull;
                    cSourceDetailLink.ShipQuantityFulfilled = _objDetails[i].Quantity;
                    _objDetails[i].SourceDetailLinks.Add(cSourceDetailLink);
                    cSourceDetailLink = null;
                }

                //Finally, zero it out so the fulfillment void will set things up properly for this item
                _objDetails[i].ShipQuantity = 0.0;
            }
        }
        #endregion
    }
}
