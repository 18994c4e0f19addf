/*
 * Models one sales order or RMA order header and its lazily loaded child collections: details,
 * sales reps, categories, tax details, charge account, tracking properties, files and message. It
 * writes them all back in one database transaction. Load runs LegacyLoad, then overlays a currency
 * model fetched by SONumber. Save converts this object to accounting currency, runs LegacySave,
 * then saves that model and overlays it again. _nMode (SO or RMA) selects rights keys, counters,
 * base type and tracking and file IDs, and Details reads it on first load, so set it first. Serial
 * number helpers list needed and available serials and write chosen ones into detail bins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.DB;
using DG.DB.Utils;
using privilix.mivonex.common;
using DG.EA.BL.Sales.domain.usecases;
using DG.EA.BL.Sales.mappers;
using DG.EA.BL.Sales.ports;
using DG.EA.BL.Sales.Services;
using DG.EA.BL.Sales.adapters.queries;
using DG.EA.DataLayer.BusinessObjects;

namespace DG.EA.BL
{
	/// <summary>
	/// COM registration name. COM clients create this class through this ProgId, so renaming it
	/// breaks them.
	/// </summary>
	[System.Runtime.InteropServices.ProgId("CoSOOrder_NET.CoSOOrder")]
	public class CoSOOrder : CoARInvoiceBase, ITGParent, CoObject, IChargeAccountContainer, privilix.mivonex.common.ITransaction
	{
		/// <summary>
		/// Resource section name passed to MessageStringGet and StringGet for localized text, such
		/// as the serialized-parent error and the Allocated status word.
		/// </summary>
		private const string ME_NAME = "CoSOOrder";
		private const int MODE_SO = 1;
		private const int MODE_RMA = 2;

		/// <summary>
		/// The numeric values match _nMode and the BaseTypeID column. LegacyLoad sets RMA only when
		/// BaseTypeID equals 2 and treats every other value as SO.
		/// </summary>
		public enum SOOrderModes
		{
			SO = 1,
			RMA = 2
		}
		#region Variables

		//----- local variables
		private int _lngSOID = 0;
		private int _lngTempSOID = 0; //to save a new SO transaction to a valid integer and allow new entries to be associated as if they are already there
		/// <summary>
		/// ID of the prebilling invoice created by the last successful save. LegacyLoad resets it
		/// to 0.
		/// </summary>
		private int _lngInvoiceID = 0;
		/// <summary>
		/// Snapshot of OnHold taken at load. When it was true and OnHold is now false, LegacySave
		/// stamps OnHoldReleaseDate and OnHoldReleaserID. A new order starts with false, so an
		/// insert never gets a release stamp.
		/// </summary>
		private bool _bWasOnHold = false;
		/// <summary>
		/// Built by LoadTrackingEquipments from detail bins. LegacySave builds it if it is still
		/// null and logs its entries to equipment history when it has any. ClearTrackingEquipments
		/// sets it back to null so the next save rebuilds it.
		/// </summary>
		private CoSCTrackingEquipments _objTrEquipments;
		//----- object references
		private CoSOOrderSalesReps _objAltSalesReps;
		private CoSOOrderCategories _objCategories;
		private CoSOOrderDetails _objDetails;
		private CoARChargeAccount _objChargeAccount;
		//----- acct protection
		private static DG.DB.Utils.Core.CoGLAcctProtection _objAcctProtection_GLID;
		private static DG.DB.Utils.Core.CoGLAcctProtection _objAcctProtection_DiscountGLID;
		private static DG.DB.Utils.Core.CoGLAcctProtection _objAcctProtection_FreightGLID;
		//----- stocking mode
		private bool _bHasDBFiles;
		private CoSHDBFiles _oDBFiles = null;
		/// <summary>
		/// Group ID for inventory reservations shared by all detail bins. SaveReservations calls
		/// receive it by ref and may assign it. LegacySave passes it to SO_PostOrder and clears it
		/// only after a successful commit.
		/// </summary>
		private int _lGroupReservationID = 0;
		/// <summary>
		/// Loaded on first access to SOMessage. InitializeFields sets it to null so a later access
		/// loads it by the current _lngSOID.
		/// </summary>
		private CoSHSpecialMessage _oSOMessage = null;
		/// <summary>
		/// Read from ShTrackingConfigID at load. The TrackingConfigID setter never writes this
		/// field.
		/// </summary>
		private int _lTrackingConfigID = 0;
		private CoShTGEntryTypes _oTGProperties = null;
		/// <summary>
		/// Set once tracking properties have been created, either by the TGProperties getter or the
		/// TrackingConfigID setter. It stops the getter from creating them again and is required
		/// for LegacySave to save them. ClearTGProperties leaves it set.
		/// </summary>
		private bool _bCreateTGPropertiesCalled = false;
		/// <summary>
		/// Tracking configuration recorded when TGProperties first created the properties. The
		/// TrackingConfigID setter compares against it to decide whether to keep the current value
		/// group.
		/// </summary>
		private int _lDefaultConfigID = 0;
		//----- freight variables
		private DB.currency _curFreight = 0;
		private DB.currency _curTax = 0;
		private DB.currency _curTotal = 0;
		private DB.currency _curBilledFreight = 0;
		/// <summary>
		/// 1 is the value for a new order. When files are not initialized, get_HasDBFiles reports
		/// files only when this differs from 1, and DBFiles passes it to InitData.
		/// </summary>
		private int _lDBFileHeaderID = 1;
		/// <summary>
		/// Read and written through QuoteOriginatorEmail and saved next to QuoteOriginationID.
		/// </summary>
		private string _sQuoteOriginatorEmail = string.Empty;


		//----- unshipped freight variables
		private DB.currency _UnShippedFreight_curUnShippedFreight = 0;
		private bool _UnShippedFreight_bQueried = false;


		#endregion

		/// <summary>
		/// Per-item serial number totals, keyed by the ItemID string once the SerialNumberItems
		/// getter creates the collection. PopulateSNItemsList adds to it.
		/// </summary>
		private DG.Utils.CoCollection<CoSOSerialNumberItems> _SerialNumberItems;

		/// <summary>
		/// Serial numbers offered for allocation, keyed by serial number. PopulateSNAllocateList
		/// rebuilds it, and LinkAllocateSNListToBaseDetails and UpdateSNAllocation change entries
		/// in place.
		/// </summary>
		private DG.Utils.CoCollection<CoSOSerialNumberAllocate> _SerialNumberAllocate;

		
		#region Load/Save/Delete

		/// <summary>
		/// Currency collaborators created in the public constructor. The private test constructor
		/// leaves these readonly fields null, so Load, Save and LoadTaxDetails on such an instance
		/// throw NullReferenceException.
		/// </summary>
		private readonly ISalesOrderCurrencyService _currencyService;
		private readonly IOverlayTransactionCurrencyOnSalesOrder _overlaySalesOrder;
		private readonly IOverlayTransactionCurrencyOnSalesOrderTaxDetail _overlayTaxDetail;
		private readonly IExtractTransactionModelFromSalesOrder _extractFromSalesOrder;
		private readonly IConvertSalesOrderToAccountingCurrency _accountingMapper;
		private readonly IRefreshContextFromSalesOrder _refreshFromSalesOrder;

		/// <summary>
		/// LegacyLoad must run first because it sets SONumber, the key used to fetch the stored
		/// currency model. The overlay then applies that model onto the fields just read from the
		/// row.
		/// </summary>
		public void Load(DG.DB.Results rs)
		{
			LegacyLoad(rs);
			var model = _currencyService.Load(SONumber);
			_overlaySalesOrder.InPlaceMap((this, model));
		}
		/// <summary>
		/// Either resets fields to new-order defaults (rs is null) or copies the columns of the
		/// current row. Both paths drop cached sales reps, tax details, categories and details, so
		/// the next access reloads them for the new _lngSOID. The null path leaves StatusID,
		/// _nMode, ReturnCodeID, ReturnMethodID, OrigInvoiceID, FreightTaxFlag and
		/// _lTrackingConfigID untouched, so they keep their constructor or earlier values.
		/// </summary>
		private void LegacyLoad(DG.DB.Results rs)
		{
			if (rs == null)
			{
				//----- alloc the obj and set it to the default values for a NEW object
				_lngSOID = 0;
				SONumber = "";
				OrderTypeID = 0;
				_lngCustomerID = 0;
				_lngBillToID = 0;
				_lngLocationID = 0;
				TransDate = DG.DB.Utils.Basic.DateNull;
				Description = "";
				PONumber = "";
				ReqDate = DG.DB.Utils.Basic.DateNull;
				TermID = 0; //0 = cash
				TermDiscountRate = 0;
				TermDiscountDate = DG.DB.Utils.Basic.DateNull;
				DueDate = DB.Utils.Basic.DateNull;
				ShipMethodID = 0;
				JobID = 0;
				SalesRepID = 0;
				MailToName = "";
				MailToAttn = "";
				MailToAddress = "";
				MailToCity = "";
				MailToState = "";
				MailToZip = "";
				MailToCountry = "";
				ShipToName = "";
				ShipToAttn = "";
				ShipToAddress = "";
				ShipToCity = "";
				ShipToState = "";
				ShipToZip = "";
				ShipToCountry = "";
				Remarks = "";
				DiscountRate = 0;
				DiscountGLID = 0;
				DiscountDeptID = 0;
				Discount = 0;
				FreightGLID = 0;
				FreightDeptID = 0;
				_curFreight = 0;
				TaxCodeID = 0;
				_bTaxable = false;
				_iTaxExemptCodeID = DB.Utils.Basic.IDNull;
				_curTax = 0;
				GLID = 0;
				_curTotal = 0;
				ApprovedByID = 0;
				_curBilledFreight = 0;
				UserField1 = "";
				UserField2 = "";
				// LegacySave marks a quote as turned into an order only when QuoteID is above 0,
				// so -1 means no quote.
				QuoteID = -1;
				OnHold = false;
				_bWasOnHold = false;
				OnHoldCodeID = 0;
				BranchID = 0; //DR27434
				ARBranchID = 0;
				ChargeMethodID = 0;
				ChargeAccountInfo = "";
				WarehouseID = 0;
				_lngDeptID = 0;
				_lDBFileHeaderID = 1;
				NoteID = 0;
				NoteFlag = 0;

				SendShippingNotifications = false;
				SendShippingNotificationToOrderByContact = false;
				ShippingNotificationAdditionalEmails = String.Empty;
			}
			else
			{
				//----- populate from the RS
				_lngSOID = rs.FieldValueInt("SOID");
				OrderTypeID = rs.FieldValueInt("OrderTypeID");
				StatusID = rs.FieldValueInt("StatusID");
				SONumber = rs.FieldValueString("SONumber");
				_lngCustomerID = rs.FieldValueInt("CustomerID");
				_lngBillToID = rs.FieldValueInt("BillToID");
				_lngLocationID = rs.NZFieldValueInt("LocationID");
				TransDate = rs.FieldValueDateTime("Date");
				Description = rs.FieldValueString("Description");
				PONumber = rs.FieldValueString("PONumber");
				ReqDate = rs.NZFieldValueDateTime("ReqDate");
				TermID = rs.NZFieldValueInt("TermID");
				TermDiscountRate = rs.FieldValueDouble("TermDiscountRate");
				TermDiscountDate = rs.NZFieldValueDateTime("TermDiscountDate");
				DueDate = rs.FieldValueDateTime("DueDate");
				ShipMethodID = rs.NZFieldValueInt("ShipMethodID");
				ReturnMethodID = rs.NZFieldValueInt("ReturnMethodID");
				ReturnCodeID = rs.NZFieldValueInt("ReturnCodeID");
				OrigInvoiceID = rs.NZFieldValueInt("OrigInvoiceID");
				JobID = rs.NZFieldValueInt("JobID");
				SalesRepID = rs.NZFieldValueInt("SalesRepID");
				MailToName = rs.FieldValueString("MailToName");
				MailToAttn = rs.FieldValueString("MailToAttn");
				MailToAddress = rs.FieldValueString("MailToAddress");
				MailToCity = rs.FieldValueString("MailToCity");
				MailToState = rs.FieldValueString("MailToState");
				MailToZip = rs.FieldValueString("MailToZip");
				MailToCountry = rs.FieldValueString("MailToCountry");
				ShipToName = rs.FieldValueString("ShipToName");
				ShipToAttn = rs.FieldValueString("ShipToAttn");
				ShipToAddress = rs.FieldValueString("ShipToAddress");
				ShipToCity = rs.FieldValueString("ShipToCity");
				ShipToState = rs.FieldValueString("ShipToState");
				ShipToZip = rs.FieldValueString("ShipToZip");
				ShipToCountry = rs.FieldValueString("ShipToCountry");
				Remarks = rs.FieldValueString("Remarks");
				DiscountRate = rs.FieldValueDouble("DiscountRate");
				DiscountGLID = rs.NZFieldValueInt("DiscountGLID");
				DiscountDeptID = rs.NZFieldValueInt("DiscountDeptID");
				// The column is read as a double and cast to DB.currency.
				Discount = (DB.currency)rs.FieldValueDouble("Discount");
				FreightGLID = rs.NZFieldValueInt("FreightGLID");
				FreightDeptID = rs.NZFieldValueInt("FreightDeptID");
				_curFreight = rs.FieldValueCurrency("Freight");
				FreightTaxFlag = rs.NZFieldValueInt("FreightTaxFlag");
				FreightTaxFlagID = rs.NZFieldValueInt("FreightTaxFlagID");
				TaxCodeID = rs.NZFieldValueInt("TaxCodeID");
				_bTaxable = rs.FieldValueBool("Taxable");
				_iTaxExemptCodeID = rs.NZFieldValueInt("TaxExemptCodeID");
				_curTax = rs.FieldValueCurrency("Tax");
				GLID = rs.FieldValueInt("GLID");
				_curTotal = rs.FieldValueCurrency("Total");
				ApprovedByID = rs.NZFieldValueInt("ApprovedByID");
				_curBilledFreight = rs.FieldValueCurrency("BilledFreight");
				UserField1 = rs.NZFieldValueString("UserStr1");
				UserField2 = rs.NZFieldValueString("UserStr2");
				QuoteID = -1;
				OnHold = rs.NZFieldValueBool("OnHold");
				_bWasOnHold = OnHold;
				// The hold code is read only while the order is on hold. Otherwise it is forced to
				// 0, whatever the column holds.
				OnHoldCodeID = OnHold ? rs.NZFieldValueInt("OnHoldCodeID") : 0;
				BranchID = rs.FieldValueInt("BranchID");
				ARBranchID = rs.FieldValueInt("ARBranchID");
				ChargeMethodID = rs.NZFieldValueInt("ChargeMethodID");
				ChargeAccountInfo = rs.FieldValueString("ChargeAccountInfo");
				_lDBFileHeaderID = rs.FieldValueInt("DBFileHeaderID");
				WarehouseID = rs.NZFieldValueInt("WarehouseID");
				ReturnWarehouseID = rs.NZFieldValueInt("ReturnWarehouseID");
				_lngDeptID = rs.NZFieldValueInt("DeptID");
				NoteID = rs.NZFieldValueInt("NoteID");
				NoteFlag = rs.FieldValueInt("NoteFlag");
				OutCostNotes = rs.FieldValueString("OutCostNotes");

				// Tracking Properties
				_lTrackingConfigID = rs.NZFieldValueInt("ShTrackingConfigID");

				// Only a BaseTypeID equal to the RMA value switches the mode. Every other value,
				// SO's included, loads as SO.
				if (rs.FieldValueInt("BaseTypeID") == (int)SOOrderModes.RMA) // DR5593
					_nMode = (int)SOOrderModes.RMA;
				else
					_nMode = (int)SOOrderModes.SO;

				QuoteID = rs.NZFieldValueInt("QuoteID");
				OrderedByContactID = rs.NZFieldValueInt("OrderedByContactID");
				QuoteOriginationID = rs.NZFieldValueInt("QuoteOriginationID");
				_sQuoteOriginatorEmail = rs.NZFieldValueString("QuoteOriginatorEmail");
				SendShippingNotifications = rs.FieldValueBool("SendShippingNotifications");
				SendShippingNotificationToOrderByContact = rs.FieldValueBool("SendShippingNotificationToOrderByContact");
				ShippingNotificationAdditionalEmails = rs.FieldValueString("ShippingNotificationAdditionalEmails");
			}

			// Clearing these makes AltSalesReps, TaxDetails, Categories and Details reload against
			// the new SOID. LegacySave rewrites sales reps, tax details and categories only when
			// their collections are non-null, so collections not accessed again leave their stored
			// rows as they are.
			_objAltSalesReps = null;
			_TaxDetails = null;
			_objCategories = null;
			_objDetails = null;
			_lngInvoiceID = 0;
		}

		/// <summary>
		/// Order matters. PreSave recomputes line amounts, and the transaction-currency model is
		/// extracted before conversion. _accountingMapper then converts this object in place with
		/// the inverse rate, and LegacySave writes the accounting values. Finally the model is
		/// refreshed from the saved object, stored, and overlaid back. If LegacySave throws, the
		/// later steps do not run and this object keeps the converted values.
		/// </summary>
		public void Save()
		{
			// Inverse of ConversionRate: a rate of 1.25 gives 0.8. ConversionRate must be nonzero,
			// because decimal division by zero throws DivideByZeroException.
			decimal dConversionRate = 1.0M / ConversionRate;
			PreSave();
			var modelBefore = _extractFromSalesOrder.InPlaceMap(this);
			_accountingMapper.InPlaceMap((this, dConversionRate));
			LegacySave();
			_refreshFromSalesOrder.InPlaceMap((this, modelBefore));
			_currencyService.Save(modelBefore);
			_overlaySalesOrder.InPlaceMap((this, modelBefore));
			PostSave();
		}

		/// <summary>
		/// Recomputes each line's Amount before saving, then refreshes display prices from the new
		/// amounts.
		/// </summary>
		private void PreSave()
		{
			Details.SetSortOrder();
			if ((Details != null))
			{
				for (int i = 0; i < Details.Count; i++)
				{
					CoSOOrderDetail oDetail = Details[i];
					// A billed line gets (Quantity - Canceled) * Price * (1 - Discount), rounded
					// to 2 places. For example, 10 ordered, 2 canceled, price 4.50 and discount
					// 0.1 give 8 * 4.5 * 0.9 = 32.40. Lines with Bill false get 0.
					oDetail.Amount = (DB.currency)Math.Round(oDetail.Bill ? (oDetail.Quantity - oDetail.Canceled) * (double)oDetail.Price * (1.0 - oDetail.Discount) : 0.0, 2);
				}
				Details.CalcDisplayPrices(null);
			}
		}
		
		/// <summary>
		/// Writes the header and every loaded child collection inside one connection transaction,
		/// then posts the order through SO_PostOrder. It creates a prebilling invoice when any line
		/// has something to bill, then commits. On any exception the finally block rolls back and
		/// restores key fields so the order can be saved again.
		/// </summary>
		private void LegacySave()
		{
			bool inTrans = false;
			int lKey = 0;
			int lOrigSOID = _lngSOID;
			string strSQL = string.Empty;
			DG.DB.Results rs = null;
			int i = 0;
			bool bUnqiue = false;
			DG.DB.Command cmd = null;
			CoSOFulfill objInvoice = null;
			int k = 0;
			DG.DB.SQLStatement sql = new DG.DB.SQLStatement();
			bool bToBilling = false;
			CoTG objTG = null;
			int j = 1;
			try
			{
				// In the code here both validators return true or throw, so a failing check ends
				// the save with its exception before any database work. Calling them also loads
				// Details, which LoadTrackingEquipments below depends on.
				if (!ValidateSerialzedParentQty())
					return; //DR26110
				if (!ValidateDetails())
					return; //DR26109 

				// Charge account text is kept only for the customer-account charge method.
				if (ChargeMethodID != (int)SOChargeType.catCustomerAccount)
					ChargeAccountInfo = "";

				// The rights key follows the mode, and the right checked follows whether this is
				// an insert (SOID 0) or an update. The check happens before the transaction
				// starts.
				if (SOMode)
				{
					//----- check the rights
					if (_lngSOID == 0)
						DB.Utils.Core.CheckRights("SOOrders", DG.DB.Utils.Core.CO_RIGHTS_ENUM.coSave);
					else
						DB.Utils.Core.CheckRights("SOOrders", DG.DB.Utils.Core.CO_RIGHTS_ENUM.coModify);
				}
				else
				{
					//----- check the rights
					if (_lngSOID == 0)
						DB.Utils.Core.CheckRights("RMAOrders", DG.DB.Utils.Core.CO_RIGHTS_ENUM.coSave);
					else
						DB.Utils.Core.CheckRights("RMAOrders", DG.DB.Utils.Core.CO_RIGHTS_ENUM.coModify);
				}

				// Built before the transaction from the details already loaded by the validators.
				// An existing collection is kept as it is.
				if (_objTrEquipments is null)
					LoadTrackingEquipments();
					
				//START TRANSACTION
				Connection.BeginTrans("CoSOOrder.Save", ref inTrans);

				// When SONumber is the next-counter placeholder (a new order starts as "(Next)"),
				// numbers are drawn from the SO or RMA registry counter. Drawing repeats until the
				// lookup against SOOrders finds nothing, so a number already stored on another
				// order is skipped.
				if (DG.Utils.Consts.IsNextRegCounterKey(SONumber))
				{
					//----- look for a unqiue one
					bUnqiue = true;
					while (bUnqiue)
					{
						if (SOMode)
							SONumber = DB.Utils.Core.GetRegCounterEZ(DG.DB.Utils.Core.REG_SUBKEY_ENUM.so_misc, "O");
						else
							SONumber = DB.Utils.Core.GetRegCounterEZ(DG.DB.Utils.Core.REG_SUBKEY_ENUM.so_RAMNumber, "RMANumber");
						// SONumber is quoted with SQLQuotedString before being concatenated into
						// the query.
						strSQL = "SELECT 1 FROM SOOrders WHERE SONumber = " + DB.Utils.Basic.SQLQuotedString(SONumber);
						if (!(Connection.GetResults(strSQL, out rs)))
							bUnqiue = false;
						Connection.CloseResults(rs);
					}
				}

				//------ save the header to the det (NO bill, bill header WILL be updated using calcs on bill tab)

				//----- prepare the update the record
				sql.Reset("SOOrders");
				//----- insert or modify depending if we have a SO ID or not
				if (_lngSOID == 0)
				{
					//----- straight insert
					lKey = DG.DB.Utils.Core.GetCounter("SOOrders", "SOID");
					sql.addInt("SOID", lKey);
					sql.addInt("BaseTypeID", this.GetBaseTypeID());
					_lngTempSOID = lKey;
				}
				else
				{
					//----- we update the rec (do not capture creator info)
					lKey = _lngSOID;
				}

				sql.addString("SONumber", SONumber);
				sql.addInt("StatusID", StatusID);
				sql.addInt("OrderTypeID", OrderTypeID);
				// ReturnCodeID is saved only for RMA orders. SO orders pass 0 through addZNInt.
				if (RMAMode)
					sql.addInt("ReturnCodeID", ReturnCodeID);
				else
					sql.addZNInt("ReturnCodeID", 0);
				sql.addInt("CustomerID", _lngCustomerID);
				sql.addInt("BillToID", _lngBillToID);
				sql.addZNInt("LocationID", _lngLocationID);
				sql.addDate("Date", TransDate);
				sql.addString("Description", Description);
				sql.addString("PONumber", PONumber);
				sql.addZNDate("ReqDate", ReqDate);
				sql.addZNInt("TermID", TermID);
				sql.addDouble("TermDiscountRate", TermDiscountRate);
                // The discount date is saved only when a term discount rate is set. With a zero
                // rate, DateNull is written instead.
                if (TermDiscountRate != 0)
                    sql.addZNDate("TermDiscountDate", TermDiscountDate);
                else
                    sql.addZNDate("TermDiscountDate", DG.DB.Utils.Basic.DateNull);
				sql.addDateTime("DueDate", DueDate);
				sql.addZNInt("ShipMethodID", ShipMethodID);
				sql.addZNInt("ReturnMethodID", ReturnMethodID);
				sql.addZNInt("JobID", JobID);
				sql.addZNInt("SalesRepID", SalesRepID);
				sql.addString("MailToName", MailToName);
				sql.addString("MailToAttn", MailToAttn);
				sql.addString("MailToAddress", MailToAddress);
				sql.addString("MailToCity", MailToCity);
				sql.addString("MailToState", MailToState);
				sql.addString("MailToZip", MailToZip);
				sql.addString("MailToCountry", MailToCountry);
				sql.addString("ShipToName", ShipToName);
				sql.addString("ShipToAttn", ShipToAttn);
				sql.addString("ShipToAddress", ShipToAddress);
				sql.addString("ShipToCity", ShipToCity);
				sql.addString("ShipToState", ShipToState);
				sql.addString("ShipToZip", ShipToZip);
				sql.addString("ShipToCountry", ShipToCountry);
				sql.addString("Remarks", Remarks);
				sql.addDouble("DiscountRate", DiscountRate);
				sql.addZNInt("DiscountGLID", DiscountGLID);
				sql.addZNInt("DiscountDeptID", DiscountDeptID);
				sql.addZNInt("FreightGLID", FreightGLID);
				sql.addZNInt("FreightDeptID", FreightDeptID);
				sql.addCurrency("Freight", _curFreight);
				sql.addZNInt("FreightTaxFlag", FreightTaxFlag);
				sql.addZNInt("FreightTaxFlagID", FreightTaxFlagID);
				sql.addZNInt("TaxCodeID", TaxCodeID);
				sql.addBool("Taxable", _bTaxable);
				sql.addZNInt("TaxExemptCodeID", _iTaxExemptCodeID);
				sql.addInt("GLID", GLID);
				sql.addInt("BranchID", BranchID);
				sql.addInt("ARBranchID", ARBranchID);
				sql.addZNInt("ApprovedByID", ApprovedByID);
				sql.addBool("OnHold", OnHold);
				// OnHoldCodeID is written only while on hold, so a release leaves the stored code
				// as it was. A true-to-false change since load also records the release date and
				// user.
				if (OnHold)
					sql.addZNInt("OnHoldCodeID", OnHoldCodeID);
				if (_bWasOnHold && !OnHold)
				{
					sql.addPreparedString("OnHoldReleaseDate", "GETDATE()");
					sql.addString("OnHoldReleaserID", DG.Environment.Common.AppUserName);
				}
				sql.addZNInt("ChargeMethodID", ChargeMethodID);
				sql.addString("ChargeAccountInfo", ChargeAccountInfo);
				sql.addZNInt("WarehouseID", WarehouseID);
				sql.addZNInt("ReturnWarehouseID", ReturnWarehouseID);
				sql.addZNInt("DeptID", _lngDeptID);
				sql.addZNInt("NoteID", NoteID);
				sql.addInt("NoteFlag", NoteFlag);
				sql.addString("OutCostNotes", OutCostNotes);
				sql.addZNInt("OrigInvoiceID", OrigInvoiceID);
				sql.addZNInt("OrderedByContactID", OrderedByContactID);
				sql.addZNInt("QuoteID", QuoteID);
				sql.addZNInt("QuoteOriginationID", QuoteOriginationID);
				sql.addZNString("QuoteOriginatorEmail", _sQuoteOriginatorEmail);
				sql.addBool("SendShippingNotifications", SendShippingNotifications);
				sql.addBool("SendShippingNotificationToOrderByContact", SendShippingNotificationToOrderByContact);
				sql.addString("ShippingNotificationAdditionalEmails", ShippingNotificationAdditionalEmails);


				sql.addString("UpdatorID", DG.Environment.Common.AppUserName);
				int lSOID = lKey;
				// CreatorID is set only on insert and LastUpdate only on update. Both paths record
				// UpdatorID.
				if (_lngSOID == 0)
				{
					sql.addString("CreatorID", DG.Environment.Common.AppUserName);
					Connection.ExecuteStatement(sql, DB.SQLStatement.StatementType.Insert);
				}
				else
				{
					sql.addPreparedString("LastUpdate", "GETDATE()");
					sql.Where.Append("SOID = [@SOID]");
					sql.Where.addInt("@SOID", lKey);
					Connection.ExecuteStatement(sql, DB.SQLStatement.StatementType.Update);
				}

				//special messages (One Times)
				if (this.Messages != null)
					this.Messages.UpdateOneTimeMessages();
				//----- save the user fields
				if (UserField1 != "" || UserField2 != "")
				{
					sql.Reset("SOOrderUserFields");
					sql.addString("UserStr1", UserField1);
					sql.addString("UserStr2", UserField2);
					strSQL = "SELECT SOID FROM SOOrderUserFields WHERE (SOID = " + lKey + ")";
					if (Connection.GetResults(strSQL, out rs))
					{
						sql.Where.Append("SOID = [@SOID]");
						sql.Where.addInt("@SOID", lKey);
						Connection.ExecuteStatement(sql, DB.SQLStatement.StatementType.Update);
					}
					else
					{
						sql.addInt("SOID", lKey);
						Connection.ExecuteStatement(sql, DB.SQLStatement.StatementType.Insert);
					}
					Connection.CloseResults(rs);
				}


				//----- save the quote ID
				if (QuoteID > 0)
				{
					sql.Reset("SOQuotes");
					sql.addBool("TurnedIntoOrder", true);
					sql.Where.Append("QuoteID = [@QuoteID]");
					sql.Where.addInt("@QuoteID", QuoteID);
					Connection.ExecuteStatement(sql, DB.SQLStatement.StatementType.Update);
				}

				//
				//----- save the sales reps
				//
				if (_objAltSalesReps != null)
				{
					sql.Reset("SOOrderSalesReps");
					sql.Where.Append("SOID = [@SOID]");
					sql.Where.addInt("@SOID", lKey);
					Connection.ExecuteStatement(sql, DG.DB.SQLStatement.StatementType.Delete);
					i = 0;
					j = 0;
					for (; j < _objAltSalesReps.Count; j++)
						i = _objAltSalesReps[j].Store(lKey, i);
				}
				//
				//----- save the tax details (this must be done after header as some meda is stored in the head
				//
				if (_TaxDetails != null)
				{
					sql.Reset("SOOrderTaxDetails");
					sql.Where.Append("SOID = [@SOID]");
					sql.Where.addInt("@SOID", lKey);
					Connection.ExecuteStatement(sql, DG.DB.SQLStatement.StatementType.Delete);
					i = 0; //DR22294
					k = 0;
					if (_TaxDetails != null)
					{
						j = 0;
						for (; j < _TaxDetails.Count; j++)
						{
							if (_TaxDetails[j].SaveMe)
							{
								k++;

								sql.Reset("SOOrderTaxDetails");
								sql.addInt("SOID", lKey);
								sql.addInt("DetailID", k);
								sql.addInt("TaxAuthorityID", _TaxDetails[j].TaxAuthorityID);
								sql.addDouble("Rate", _TaxDetails[j].Rate);
								sql.addInt("TaxFlags", _TaxDetails[j].TaxFlags);
								sql.addZNInt("TaxFlagID", _TaxDetails[j].TaxFlagID);
								sql.addZNInt("InvoiceExceptionID", _TaxDetails[j].InvoiceExceptionID);
								sql.addZNInt("ItemUnitExceptionID", _TaxDetails[j].ItemUnitExceptionID);
								sql.addZNInt("TaxFlagExceptionID", _TaxDetails[j].TaxFlagExceptionID);
								sql.addCurrency("Amount", _TaxDetails[j].Amount);
								sql.addInt("GLID", _TaxDetails[j].LiabilityGLID);
								sql.addInt("DetailType", _TaxDetails[j].DetailType);
								sql.addCurrency("Taxed", _TaxDetails[j].Taxed);
								sql.addCurrency("NonTaxed", _TaxDetails[j].NonTaxed);
								sql.addString("CreatorID", DG.Environment.Common.AppUserName);
								sql.addString("UpdatorID", DG.Environment.Common.AppUserName);
								Connection.ExecuteStatement(sql, DG.DB.SQLStatement.StatementType.Insert);
							}
						}
					}
				}

				//
				//----- save the cats
				//
				if (_objCategories != null)
				{
					sql.Reset("SOOrderCategories");
					sql.Where.Append("SOID = [@SOID]");
					sql.Where.addInt("@SOID", lKey);
					Connection.ExecuteStatement(sql, DG.DB.SQLStatement.StatementType.Delete);
					i = 0;
					j = 0;
					for (; j < _objCategories.Count; j++)
						i = _objCategories[j].Store(lKey, i);
				}

				//----- save the details
				bToBilling = false;
				_objDetails.SetSortOrder();
				//----- find the max lineno
				int lLastDetailID = 0;
				if ((_objDetails != null))
				{
					j = 0;
					for (; j < _objDetails.Count; j++)
					{
						CoSOOrderDetail oDetail2 = _objDetails[j];
						if (oDetail2.DetailID > lLastDetailID)
							lLastDetailID = oDetail2.DetailID;
					}
					i = lLastDetailID;
					j = 0;
					for (; j < _objDetails.Count; j++)
					{
						CoSOOrderDetail oDetail = _objDetails[j];
						i = oDetail.Store(lKey, i, SONumber, _lGroupReservationID, _nMode);
						// Any line with a nonzero ToBill triggers the prebilling invoice after
						// posting.
						if (oDetail.ToBill != 0)
							bToBilling = true;
					}
				}
				// saving Charge Account
				if (_objChargeAccount != null)
				{
					_objChargeAccount.SOID = lKey;
					if (ChargeMethodID == (int)SOChargeType.catCustomerAccount
						&& (_objChargeAccount.ChargeAccountID > 0 || _objChargeAccount.DelayedAuthorization))
					{
						_objChargeAccount.SaveTransaction();
					}
					else
					{
						_objChargeAccount.Delete();
					}
				}

				//----- run the integrity check and post the order
				cmd = new DG.DB.Command();
				cmd.SetProcedure("SO_PostOrder", 2);
				cmd.AddInt("@vi_SOID", lKey);
				cmd.AddInt("@vi_GroupReservationID", _lGroupReservationID);
				try
				{
					Connection.ExecuteCommand(cmd);
				}
				catch (Exception e)
				{
					throw new Exceptions.InformationalException(e.Message, e);
				}
				cmd = null;

				//----- clean (bills deleted)
				sql = null;

				//
				//----- save the tracking configuration link/properties
				//
				if (System.Convert.ToDouble(DG.DB.Utils.Core.GetRegValue(0, "Config\\S/H", "EnableCustomProperties")) > 0
					&& _bCreateTGPropertiesCalled)
				{
					// "Count" not used as not used for save...
					// Implementation Note: if a sub property of the main property object is changed, it should result in the main property object being saved.
					if ((TGProperties != null))
					{
						TGProperties.Parent = this;
						TGProperties.Save();
					}
					else
					{
						objTG = new CoTG();
						objTG.UpdateTrackingConfigLink(DG.DB.Utils.Basic.IDNull, lKey, GetTG_PROPERTIES_ID);
						objTG = null;
					}
				}

				//Equipment History Logging
				if ((_objTrEquipments != null) && _objTrEquipments.Count > 0)
				{
					CoDBUtilities.EquipmentHistoryTracking_Save(ref _objTrEquipments, TransDate, SONumber, 0, 107, "", lKey);
				}

				//------
				//----- query it to populate the rest of the member vars
				//------
				_lngSOID = lKey;
				//----- check if we need pre-bill invoice and create it (do this last as it needs posted data to build off)
				if (bToBilling)
					objInvoice = CreatePrebillingInvoice();

				//----- save and release it
				if ((objInvoice != null))
				{
					// The invoice is saved inside the same transaction, so a failure there rolls
					// back the order too. Its ID is kept for InvoiceID.
					objInvoice.Save();
					_lngInvoiceID = objInvoice.InvoiceID;
				}

				//-- Save special messages
				SOMessage.SOMessage = true;
				SOMessage.Subject = "";
				SOMessage.MessageTypeID = 1;
				SOMessage.Recurring = true;
				SOMessage.Save(_lngSOID);

				//END TRANSACTION
				Connection.CommitTrans("CoSOOrder.Save", ref inTrans);
				_lGroupReservationID = 0;

				//------ force the GL post to OBS
				CoDBUtilities.ExecuteDelayedTransactionFinalPost(TransactionTypeID);
			}
			finally
			{
				// On failure, _lngSOID returns to its value at entry, so a failed insert is still
				// treated as new. Details that were being inserted lose their DetailID and bin
				// IDs, so the next save inserts them again. SONumber keeps any number already
				// drawn from the counter.
				if (inTrans)
				{
					Connection.RollbackTrans("CoSOOrder.Save", inTrans);
					_lngSOID = lOrigSOID;
					//------ clear unsaved new detail IDs
					for (i = 0; i < Details.Count; i++)
					{
						if (Details[i].Inserting)
						{
							Details[i].DetailID = 0;
							for (k = 0; k < Details[i].Bins.Count; k++)
								Details[i].Bins[k].ID = 0;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Called as the last step of Save, after the currency overlay. It does nothing.
		/// </summary>
		private void PostSave()
		{
			// Nothing.
		}
		#endregion

		#region Properties - RW Local

		public int ReturnMethodID { get; set; }

		/// <summary>
		/// Value group passed to CreateEntryType when tracking properties are created for the
		/// default configuration.
		/// </summary>
		public int TrackingValueGroupID { get; set; }
		public int StatusID { get; set; }
		public int ReturnCodeID { get; set; }
		public int OrigInvoiceID { get; set; }
		public int OrderedByContactID { get; set; }
		public int QuoteOriginationID { get; set; }

		#endregion

		#region Properties - Local RO

		/// <summary>
		/// SOMode and RMAMode compare _nMode with the enum values. A value other than 1 or 2 makes
		/// both false, while GetBaseTypeID still maps it to the RMA base type.
		/// </summary>
		public bool SOMode
		{
			get
			{
				return (_nMode == (int)SOOrderModes.SO);
			}
		}

		public bool RMAMode
		{
			get
			{
				return (_nMode == (int)SOOrderModes.RMA);
			}
		}

		/// <summary>
		/// Write-only. Set it before Details is first read, because LoadDetails copies _nMode into
		/// the collection's SetMode.
		/// </summary>
		public SOOrderModes Mode
		{
			set
			{
				_nMode = (int)value;
			}
		}

		public int DefaultConfig
		{
			get
			{
				return _lDefaultConfigID;
			}
		}


		/// <summary>
		/// Entry-type ID passed to CreateEntryType: 506 in RMA mode, 511 otherwise.
		/// </summary>
		private int GetTGE_PROPERTIES_ID
		{
			get
			{
				if (RMAMode)
					return 506;
				else
					return 511;
			}
		}

		/// <summary>
		/// Properties ID used by CreateEntryType and by the link update in LegacySave: 7 in RMA
		/// mode, 12 otherwise.
		/// </summary>
		private int GetTG_PROPERTIES_ID
		{
			get
			{
				if (RMAMode)
					return 7;
				else
					return 12;
			}
		}


		/// <summary>
		/// The getter returns the value read at load. The setter never stores the value; it only
		/// rebuilds _oTGProperties. A value of -1 drops them. The default configuration keeps the
		/// current properties if they already use it, or recreates them with TrackingValueGroupID.
		/// Any other configuration recreates them with value group -1. Successful creation sets
		/// _bCreateTGPropertiesCalled, so LegacySave will save them.
		/// </summary>
		public int TrackingConfigID
		{
			get
			{
				return _lTrackingConfigID;
			}
			set
			{
				CoTG oTG;
				// Dropping the properties leaves the created flag as it was. If the flag was
				// already set, TGProperties returns null from then on instead of recreating them.
				if (value == -1)
				{
					_oTGProperties = null;
					return;
				}
				// Until TGProperties has run, _lDefaultConfigID is 0, so only a value of 0 takes
				// this branch.
				if ((value == _lDefaultConfigID))
				{
					if ((_oTGProperties != null))
					{
						if ((_oTGProperties.TrackingConfigID != _lDefaultConfigID))
						{
							oTG = new CoTG();
							_oTGProperties = oTG.CreateEntryType(3, DG.Utils.Consts.DialogOpenMode.CreateNew, GetTGE_PROPERTIES_ID, TrackingValueGroupID, value, GetTG_PROPERTIES_ID, ID);
							if ((_oTGProperties != null))
							{
								_oTGProperties.Parent = this;
							}
						}
					}
					else
					{
						oTG = new CoTG();
						_oTGProperties = oTG.CreateEntryType(3, DG.Utils.Consts.DialogOpenMode.CreateNew, GetTGE_PROPERTIES_ID, TrackingValueGroupID, value, GetTG_PROPERTIES_ID, ID);
						if ((_oTGProperties != null))
						{
							_oTGProperties.Parent = this;
						}
					}
				}
				else
				{
					//We are overriding the tracking configuration from the tracking properties screen.
					//In this case, we do not want to check for existing values (GreOrPrs).  We simply
					//want to go with whatever configuration we are selecting.  The TG Manager class will
					//take care of the rest.
					oTG = new CoTG();
					_oTGProperties = oTG.CreateEntryType(3, DG.Utils.Consts.DialogOpenMode.CreateNew, GetTGE_PROPERTIES_ID, -1, value, GetTG_PROPERTIES_ID, ID);
				}
				if ((_oTGProperties != null))
				{
					_bCreateTGPropertiesCalled = true;
				}
			}
		}


		/// <summary>
		/// Same value as ID, so an unsaved order links by its temporary key or 0.
		/// </summary>
		public int LinkID
		{
			get
			{
				return ID;
			}
		}


		/// <summary>
		/// On first access, creates the properties from the loaded TrackingConfigID, records their
		/// configuration as the default and sets the created flag. If CreateEntryType returns null,
		/// the flag stays false and the next access tries again. Once the flag is set the getter
		/// never creates them, even after _oTGProperties was cleared.
		/// </summary>
		public CoShTGEntryTypes TGProperties
		{
			get
			{
				CoTG oTG;
				if (_oTGProperties is null && !_bCreateTGPropertiesCalled)
				{
					oTG = new CoTG();
					_oTGProperties = oTG.CreateEntryType(3, DG.Utils.Consts.DialogOpenMode.CreateNew, GetTGE_PROPERTIES_ID, TrackingValueGroupID, TrackingConfigID, GetTG_PROPERTIES_ID, ID, -1, null, null);
					if ((_oTGProperties != null))
					{
						_oTGProperties.Parent = this;
						_bCreateTGPropertiesCalled = true;
						_lDefaultConfigID = _oTGProperties.TrackingConfigID;
					}
					oTG = null;
				}
				return _oTGProperties;
			}
		}


		#endregion

		#region Properties - RO

		/// <summary>
		/// Special messages collection. LegacySave calls UpdateOneTimeMessages on it, and Dispose
		/// sets it to null.
		/// </summary>
		public coSHSpecialMessages Messages { get; set; } = new coSHSpecialMessages();

		/// <summary>
		/// With bEnableInit true, creates the file object if needed. DBFiles sets the flag on
		/// creation, so this path always answers true. Without init, an object already created also
		/// answers true. Otherwise the answer comes from the header ID: header 1 gives false, any
		/// other value gives true.
		/// </summary>
		public bool get_HasDBFiles(bool bEnableInit)
		{
			bool tempGet_HasDBFiles = false;
			//----- has files property
			if (!_bHasDBFiles & bEnableInit)
			{
				DBFiles(bEnableInit);
				tempGet_HasDBFiles = _bHasDBFiles;
			}
			else if (_bHasDBFiles)
				tempGet_HasDBFiles = _bHasDBFiles;
			else if (!bEnableInit)
				tempGet_HasDBFiles = !(_lDBFileHeaderID == 1);
			return tempGet_HasDBFiles;
		}

		/// <summary>
		/// Same as passing true, so it creates the file object as a side effect.
		/// </summary>
		public bool get_HasDBFiles()
		{
			return get_HasDBFiles(true);
		}


		/// <summary>
		/// Loaded once for the GLID column of SOOrders on first use and shared by all orders until
		/// some order's Dispose clears it.
		/// </summary>
		public static DG.DB.Utils.Core.CoGLAcctProtection AcctProtection_GLID
		{
			get
			{
				if (_objAcctProtection_GLID is null)
				{
					_objAcctProtection_GLID = new DG.DB.Utils.Core.CoGLAcctProtection();
					_objAcctProtection_GLID.Load("SOOrders", "GLID");
				}
				return _objAcctProtection_GLID;
			}
		}


		/// <summary>
		/// Same lazy, shared loading as AcctProtection_GLID, for the DiscountGLID column.
		/// </summary>
		public static DG.DB.Utils.Core.CoGLAcctProtection AcctProtection_DiscountGLID
		{

			get
			{
				if (_objAcctProtection_DiscountGLID is null)
				{
					_objAcctProtection_DiscountGLID = new DG.DB.Utils.Core.CoGLAcctProtection();
					_objAcctProtection_DiscountGLID.Load("SOOrders", "DiscountGLID");
				}
				return _objAcctProtection_DiscountGLID;
			}
		}


		/// <summary>
		/// Same lazy, shared loading as AcctProtection_GLID, for the FreightGLID column.
		/// </summary>
		public static DG.DB.Utils.Core.CoGLAcctProtection AcctProtection_FreightGLID
		{

			get
			{
				if (_objAcctProtection_FreightGLID is null)
				{
					_objAcctProtection_FreightGLID = new DG.DB.Utils.Core.CoGLAcctProtection();
					_objAcctProtection_FreightGLID.Load("SOOrders", "FreightGLID");
				}
				return _objAcctProtection_FreightGLID;
			}
		}


		/// <summary>
		/// A saved order not flagged as queried computes the value on every call. It maps this
		/// order through SOOrderToOrderMap and runs the unshipped-freight calculation on the
		/// order's freight, with a shipments query keyed by its SONumber. This getter never sets
		/// the flag or the cached field except to 0 for an unsaved order, which is the case that
		/// returns the field.
		/// </summary>
		public DB.currency UnShippedFreight
		{

			get
			{
				if (_lngSOID > 0)
				{
					if (!_UnShippedFreight_bQueried)
					{
						var model = new SOOrderToOrderMap().Map(this);

						return (DB.currency)new GetUnshippedFreightForOrder(
							model.Freight,
							new GetShipmentsForOrderQuery()).Execute(new string[] { model.SONumber });

					}
				}
				else
				{
					_UnShippedFreight_curUnShippedFreight = 0;
				}
				return _UnShippedFreight_curUnShippedFreight;

			}
		}


		/// <summary>
		/// True only when the order is on hold with hold code ID 1.
		/// </summary>
		public bool OnCreditHold
		{
			get
			{
				if ((OnHold && OnHoldCodeID == 1))
					return true;
				else
					return false;
			}
		}


		/// <summary>
		/// Same as SOID, so an unsaved order reports 0.
		/// </summary>
		public int TransactionID
		{
			get
			{
				return SOID;
			}
		}

		public override string ReferenceNumber
		{
			get
			{
				return SONumber;
			}
		}


		public bool ChargeAccountExists
		{

			get
			{
				// Reads the field rather than ChargeAccount, so checking does not create an empty
				// charge account.
				return (_objChargeAccount is object);
			}
		}

		#endregion

		#region Properties - RO Forwarder

		/// <summary>
		/// A saved order returns _lngSOID. An unsaved one returns the key reserved during a save
		/// attempt, or 0 before any save.
		/// </summary>
		public int ID
		{
			get
			{
				if (_lngSOID > 0)
					return _lngSOID;
				else
					return _lngTempSOID;
			}
		}

		public string TextID
		{
			get
			{
				return SONumber;
			}
		}

		/// <summary>
		/// Fixed at 107 for both SO and RMA orders. It is passed to reservation saves and to the
		/// delayed final post, and setting it throws NotImplementedException.
		/// </summary>
		public override int TransactionTypeID
		{
			get { return 107; }
			set
			{
				throw new NotImplementedException("TransactionTypeID Set is not implemented.");
			}
		}

		#endregion

		#region Properties - RW

		public int SOID
		{
			get
			{
				return _lngSOID;
			}
		}

		/// <summary>
		/// RMAID and RMANumber return the same values as SOID and SONumber; the mode is not
		/// checked.
		/// </summary>
		public int RMAID
		{
			get
			{
				return _lngSOID;
			}
		}

		public string RMANumber
		{
			get
			{
				return SONumber;
			}
		}

		public int InvoiceID
		{
			get
			{
				return _lngInvoiceID;
			}
		}

		#endregion

		#region Properties - RW Local

		/// <summary>
		/// The initializer gives an empty string, but the public constructor sets "(Next)", which
		/// LegacySave replaces with a counter value.
		/// </summary>
		public string SONumber { get; set; } = string.Empty;
		public string Description { get; set; } = string.Empty;
		public int OrderTypeID { get; set; }
		public string PONumber { get; set; } = string.Empty;
		public DateTime ReqDate { get; set; } = DG.DB.Utils.Basic.DateNull;
		public int TermID { get; set; }
		public double TermDiscountRate { get; set; }
		public DateTime TermDiscountDate { get; set; } = DG.DB.Utils.Basic.DateNull;
		public DateTime DueDate { get; set; } = DG.DB.Utils.Basic.DateNull;
		public int ShipMethodID { get; set; }
		public int JobID { get; set; }
		public int SalesRepID { get; set; }
		public string MailToName { get; set; } = string.Empty;
		public string MailToAttn { get; set; } = string.Empty;
		public string MailToAddress { get; set; } = string.Empty;
		public string MailToCity { get; set; } = string.Empty;
		public string MailToState { get; set; } = string.Empty;
		public string MailToZip { get; set; } = string.Empty;
		public string MailToCountry { get; set; } = string.Empty;
		public string ShipToName { get; set; } = string.Empty;
		public string ShipToAttn { get; set; } = string.Empty;
		public string ShipToAddress { get; set; } = string.Empty;
		public string ShipToCity { get; set; } = string.Empty;
		public string ShipToState { get; set; } = string.Empty;
		public string ShipToZip { get; set; } = string.Empty;
		public string ShipToCountry { get; set; } = string.Empty;
		public string Remarks { get; set; } = string.Empty;
		public double DiscountRate { get; set; }
		public int DiscountGLID { get; set; }
		public int DiscountDeptID { get; set; }
		public DB.currency Discount { get; set; } = 0;
		public int FreightGLID { get; set; }
		public int FreightDeptID { get; set; }
		public DB.currency Freight
		{
			get
			{
				return _curFreight;
			}
			set
			{
				_curFreight = value;
			}
		}

		public int FreightTaxFlag { get; set; }

		/// <summary>
		/// The public constructor replaces IDNull with the registry default freight tax flag and
		/// derives FreightTaxFlag from it.
		/// </summary>
		public int FreightTaxFlagID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public string UserField1 { get; set; } = string.Empty;
		public string UserField2 { get; set; } = string.Empty;
		public int TaxCodeID { get; set; }
		public int GLID { get; set; }
		/// <summary>
		/// Read-only total from the loaded row. LegacySave never writes it, so it reflects the
		/// stored value, not the current lines.
		/// </summary>
		public DB.currency Total
		{
			get
			{
				return _curTotal;
			}
		}

		public int ApprovedByID { get; set; }
		/// <summary>
		/// Billed freight from the loaded row. Cancel uses it to cut Freight back to what has
		/// already been billed.
		/// </summary>
		public DB.currency BilledFreight
		{
			get
			{
				return _curBilledFreight;
			}
		}

		/// <summary>
		/// Created lazily: an unsaved order gets an empty collection, and a saved one loads its
		/// rows by SOID. Accessing it also makes LegacySave delete and rewrite the sales rep rows.
		/// </summary>
		public CoSOOrderSalesReps AltSalesReps
		{
			get
			{
				if ((_objAltSalesReps is null))
					LoadAltSalesReps();
				return _objAltSalesReps;
			}
		}

		/// <summary>
		/// Same lazy rule as AltSalesReps. Accessing it makes LegacySave rewrite the category rows.
		/// </summary>
		public CoSOOrderCategories Categories
		{
			get
			{
				if ((_objCategories is null))
					LoadCategories();
				return _objCategories;
			}
		}

		/// <summary>
		/// Loading depends on _nMode at first access. The validators in LegacySave always read
		/// this, so details are always stored on save.
		/// </summary>
		public CoSOOrderDetails Details
		{
			get
			{
				if ((_objDetails is null))
					LoadDetails();
				return _objDetails;
			}
		}

		/// <summary>
		/// Exposes the same Details collection through IBaseDetails to the base class and to the
		/// serial number helpers.
		/// </summary>
		public override IBaseDetails BaseDetails  // DR9212
		{
			get
			{
				return Details;
			}
		}


		public int QuoteID { get; set; }
		public bool OnHold { get; set; }
		public int OnHoldCodeID { get; set; }
		public int ARBranchID { get; set; }
		public int ChargeMethodID { get; set; }
		public string ChargeAccountInfo { get; set; } = string.Empty;
		public int WarehouseID { get; set; }
		public int NoteID { get; set; }
		public int NoteFlag { get; set; }
		public string OutCostNotes { get; set; } = string.Empty;
		#endregion

		#region Properties - RW Group

		/// <summary>
		/// Lets callers share an existing reservation group with this order. LegacySave clears it
		/// after a successful commit.
		/// </summary>
		public int GroupReservationID
		{
			get
			{
				// If blank assigned the Resource Number to avoid collision
				// If a valid number it will be over written by the transtype object
				return _lGroupReservationID;
			}
			set
			{
				_lGroupReservationID = value;
			}
		}

		#endregion

		#region Properties - RW Complex


		/// <summary>
		/// Loaded on first access for the current _lngSOID, so an unsaved order loads with 0.
		/// Assigning null forces the next access to load again.
		/// </summary>
		public CoSHSpecialMessage SOMessage
		{
			get
			{
				if (_oSOMessage is null)
				{
					_oSOMessage = new CoSHSpecialMessage();
					_oSOMessage.Load(_lngSOID, 4, 1);
				}
				return _oSOMessage;
			}
			set
			{
				_oSOMessage = value;
			}
		}


		/// <summary>
		/// Created on first access. It is filled from stored charge history only for a saved order
		/// with ChargeAccountInfo text; otherwise it starts empty. Once created, LegacySave either
		/// saves or deletes it.
		/// </summary>
		public CoARChargeAccount ChargeAccount
		{

			get
			{
				if (_objChargeAccount is null)
				{
					_objChargeAccount = new CoARChargeAccount();

					//----- load if posted to the DB
					if (_lngSOID > 0 && ChargeAccountInfo.Length > 0)
						LoadChargeAccountInfo();
				}
				return _objChargeAccount;
			}
		}

		/// <summary>
		/// Built on first access by LoadTrackingEquipments. It stays null when equipment tracking
		/// is off or details have not been loaded.
		/// </summary>
		public CoSCTrackingEquipments TrackingEquipments
		{

			get
			{
				if ((_objTrEquipments is null))
					LoadTrackingEquipments();
				return _objTrEquipments;
			}
		}
		#endregion

		#region Private helpers

		/// <summary>
		/// Any mode other than SO maps to the RMA base type.
		/// </summary>
		private int GetBaseTypeID()
		{
			if (_nMode == (int)SOOrderModes.SO)
				return DG.DB.Utils.Core.CO_BASE_TYPE_ENUM.SO_BASE_TYPE;
			else
				return DG.DB.Utils.Core.CO_BASE_TYPE_ENUM.RMA_BASE_TYPE;
		}

		/// <summary>
		/// Clears and drops the tracking properties but leaves _bCreateTGPropertiesCalled
		/// unchanged.
		/// </summary>
		public void ClearTGProperties()
		{
			if ((_oTGProperties != null))
			{
				_oTGProperties.Clear();
				_oTGProperties = null;
			}
		}


		/// <summary>
		/// With bEnableInit false, returns the existing object, or null, without creating one.
		/// Creation passes 11 in SO mode and 13 in RMA mode together with the header ID, and marks
		/// the order as having files.
		/// </summary>
		public CoSHDBFiles DBFiles(bool bEnableInit)
		{
			//----- has files property
			if (_oDBFiles is null & bEnableInit)
			{
				_oDBFiles = new CoSHDBFiles();
				if (SOMode)
				{
					_oDBFiles.InitData(11, this, _lDBFileHeaderID);
				}
				else
				{
					_oDBFiles.InitData(13, this, _lDBFileHeaderID);
				}
				_bHasDBFiles = true;
			}
			return _oDBFiles;
		}

		public CoSHDBFiles DBFiles()
		{
			return DBFiles(true);
		}


		/// <summary>
		/// Builds an unsaved duplicate through MakeCopy, then resets it as a fresh order. It gets
		/// status 1 and today's server date, with term discount and due dates recalculated from the
		/// copied terms. Every line and bin loses its fulfilment quantities and links, and back
		/// orders are recomputed.
		/// </summary>
		public CoSOOrder MakeNewFromCopy()
		{
			double dblBORemaining;
			var oNewSO = MakeCopy();
			CoShTerm oTerms;
			oTerms = new CoShTerm();
			oTerms.Load(oNewSO.TermID); // DR20567
			oNewSO.SONumber = "(Next)";
			oNewSO.StatusID = 1; //clear out the status
			oNewSO.TransDate = DG.DB.Utils.General.GetServerDate();
			oNewSO.TermDiscountRate = oTerms.DiscountRate;
			oNewSO.TermDiscountDate = ShLists.Sh_TermDiscountDate(oNewSO.TransDate, oTerms.DiscountPeriod);
			oNewSO.DueDate = ShLists.Sh_TermDueDate(oNewSO.TransDate, oTerms.DuePeriod, oTerms.DueDay, oTerms.DueMonths, oTerms.DueMinPeriod);
			// The required date is offset by the registry RequiredDate value, read here as a
			// double, so fractional days are kept.
			oNewSO.ReqDate = oNewSO.TransDate.AddDays(DG.DB.Utils.Core.GetRegValueEZDouble(DG.DB.Utils.Core.REG_SUBKEY_ENUM.so_misc, "RequiredDate"));

			//----- clear out some specifics
			oNewSO.ApprovedByID = 0;
			for (int i = 0; i < oNewSO.Details.Count; i++)
			{
				oNewSO.Details[i].Picketed = 0;
				oNewSO.Details[i].Shipped = 0;
				oNewSO.Details[i].Fulfilled = 0;
				oNewSO.Details[i].Canceled = 0;
				oNewSO.Details[i].Billed = 0;
				oNewSO.Details[i].PreBilled = 0;
				oNewSO.Details[i].WorkOrderID = 0;
				dblBORemaining = 0;
				for (int j = 0; j < oNewSO.Details[i].Bins.Count; j++)
				{
					var oBin = oNewSO.Details[i].Bins[j];
					oBin.ID = 0;
					oBin.CanceledQty = 0;
					oBin.ShippedQty = 0;
					oBin.ProcessedQty = 0;
					oBin.FulfilledQty = 0;
					oBin.SerialNumber = "";
					oBin.OrigDBAllocated = 0;
					oBin.OrigDBWarehouseID = DG.DB.Utils.Basic.IDNull;
					oBin.OrderedQty = 0;
					oBin.ReceivedQty = 0;
					oBin.LinkedPurchaseOrderExists = false;
					oBin.LinkedTransferOrderExists = false;
					oBin.TransferOrderedQty = 0;
					oBin.TransferedQty = 0;
					oBin.OrigUnitCost = 0;
					oBin.OrigVendorID = DG.DB.Utils.Basic.IDNull;
					oBin.OrigReceiptDetailBinID = DG.DB.Utils.Basic.IDNull;
					oBin.OrigReceiptCost = 0;
					oBin.OrigFulfillDetailBinID = DG.DB.Utils.Basic.IDNull;
					oBin.OrigReportMaterialBinID = DG.DB.Utils.Basic.IDNull;
					// Bins in warehouse type 6 or with stocking code 2 or 3 are fully
					// back-ordered; all others get 0. The line's BackOrdered is the bin total, so
					// bins of 5 (stocking code 3) and 2 (stocking code 1) give 5.
					if (oBin.WarehouseTypeID == 6 || oBin.StockingCodeID == 3 || oBin.StockingCodeID == 2)
					{
						oBin.BackOrderedQty = oBin.Quantity;
					}
					else
					{
						oBin.BackOrderedQty = 0;
					}
					dblBORemaining = dblBORemaining + oBin.BackOrderedQty;
					oBin.CreateClone();
					oBin = null;
				}
				oNewSO.Details[i].BackOrdered = dblBORemaining; // DR22030
			}
			return oNewSO;
		}

		/// <summary>
		/// Copies header fields into a new unsaved order (SOID 0, SONumber "(Next)") built by the
		/// public constructor, so registry defaults are applied first and then overwritten.
		/// Details, sales reps and categories are copied item by item, loading the source
		/// collections if needed. Tax details are rebuilt from TaxCodeID instead of copied, and
		/// none are set when TaxCodeID is 0.
		/// </summary>
		public CoSOOrder MakeCopy()
		{
			var objNewSOOrder = new CoSOOrder() { SONumber = "(Next)", OrderTypeID = OrderTypeID, StatusID = StatusID, CustomerID = CustomerID, BillToID = BillToID, LocationID = _lngLocationID, TransDate = TransDate, Description = Description, PONumber = PONumber, ReqDate = ReqDate, TermID = TermID, TermDiscountRate = TermDiscountRate, TermDiscountDate = TermDiscountDate, DueDate = DueDate, ShipMethodID = ShipMethodID, JobID = JobID, SalesRepID = SalesRepID, MailToName = MailToName, MailToAttn = MailToAttn, MailToAddress = MailToAddress, MailToCity = MailToCity, MailToState = MailToState, MailToZip = MailToZip, MailToCountry = MailToCountry, ShipToName = ShipToName, ShipToAttn = ShipToAttn, ShipToAddress = ShipToAddress, ShipToCity = ShipToCity, ShipToState = ShipToState, ShipToZip = ShipToZip, ShipToCountry = ShipToCountry, Remarks = Remarks, DiscountRate = DiscountRate, DiscountGLID = DiscountGLID, DiscountDeptID = DiscountDeptID, FreightGLID = FreightGLID, FreightDeptID = FreightDeptID, Freight = Freight, FreightTaxFlag = FreightTaxFlag, FreightTaxFlagID = FreightTaxFlagID, TaxCodeID = TaxCodeID, Taxable = Taxable, TaxExemptCodeID = TaxExemptCodeID, GLID = GLID, BranchID = BranchID, ARBranchID = ARBranchID, ApprovedByID = ApprovedByID, UserField1 = UserField1, UserField2 = UserField2, ChargeMethodID = ChargeMethodID, OrderedByContactID = OrderedByContactID, WarehouseID = WarehouseID, DeptID = _lngDeptID, Currency = Currency, ConversionRate = ConversionRate };
			objNewSOOrder.OrderedByContactID = OrderedByContactID;
			// Copies only the message text. Reading SOMessage on both orders loads their stored
			// messages first.
			objNewSOOrder.SOMessage.Message = SOMessage.Message;

			if ((_objDetails == null))
				LoadDetails();
			for (int i = 0; i < _objDetails.Count; i++)
				objNewSOOrder.Details.Add(_objDetails[i].MakeCopy());

			//Start quick fix
			int lineNo = 0;
			// Copied details still carry the old ParentID values, so parent links are reassigned
			// within the new collection. Kit components are then reattached to their kit parent,
			// and the children's sort order is rebuilt.
			for (int i = 0; i < _objDetails.Count; i++)
			{
				lineNo = objNewSOOrder.Details[i].ParentID;
				if (lineNo > 0)
				{
					objNewSOOrder.Details.AssignParent(i, objNewSOOrder.Details[i].ParentID);
				}
			}
			for (int i = 0; i < objNewSOOrder.Details.Count; i++)
			{
				if (objNewSOOrder.Details[i].ParentKitID > 0)
				{
					objNewSOOrder.Details[i].KitParent = objNewSOOrder.Details.Parent(i);
					objNewSOOrder.Details[i].KitParent.KitComponents.Add(objNewSOOrder.Details[i]);
				}
			}
			objNewSOOrder.Details.FixChildrenSortOrder();
			//End quick fix

			if ((_objAltSalesReps is null))
				LoadAltSalesReps();
			for (int i = 0; i < _objAltSalesReps.Count; i++)
				objNewSOOrder.AltSalesReps.Add(_objAltSalesReps[i].MakeCopy());
			if ((_objCategories is null))
				LoadCategories();
			for (int i = 0; i < _objCategories.Count; i++)
				objNewSOOrder.Categories.Add(_objCategories[i].MakeCopy());
			// tax detail recalc
			CoSh objSH = new CoSh();
			if (TaxCodeID != 0)
				objNewSOOrder.TaxDetails = objSH.GetTaxDetails(TaxCodeID);
			objSH = null;

			return objNewSOOrder;
		}

		private void LoadAltSalesReps()
		{
			string strSQL = string.Empty;

			_objAltSalesReps = new CoSOOrderSalesReps();
			if (_lngSOID != 0)
			{
				// A new order (SOID 0) keeps the empty collection without querying. Rows come back
				// ordered by DetailID.
				strSQL = "SELECT * FROM SOOrderSalesReps WHERE SOID = " + _lngSOID.ToString() + " ORDER BY DetailID";
				_objAltSalesReps.Load(strSQL);
			}
		}


		private void LoadCategories()
		{
			string strSQL = string.Empty;

			_objCategories = new CoSOOrderCategories();
			if (_lngSOID != 0)
			{
				strSQL = "SELECT * FROM SOOrderCategories WHERE SOID = " + _lngSOID.ToString() + " ORDER BY DetailID";
				_objCategories.Load(strSQL);
			}
		}


		/// <summary>
		/// SetMode is taken from _nMode at this moment, which is why the mode must be set before
		/// Details is first read. The query adds branch name, detail status text and the ship-to
		/// contact's Attn to each row. The INNER JOIN on SODetailStatuses means a detail whose
		/// status has no row there is not loaded.
		/// </summary>
		private void LoadDetails()
		{
			string strSQL = string.Empty;

			_objDetails = new CoSOOrderDetails() { SetMode = _nMode };
			if (_lngSOID != 0)
			{
				strSQL = $@"SELECT d.*, b.BranchName AS SODBranchName, st.DetailStatus, c.Attn ShipToAttention 
						FROM SOOrderDetails d 
							INNER JOIN SODetailStatuses st ON st.DetailStatusID = d.DetailStatusID 
							LEFT JOIN CMContacts c ON c.ContactID = d.ShipToContactID 
							LEFT JOIN GLBranches b on d.BranchID = b.BranchID
						WHERE d.SOID = {_lngSOID}
						ORDER BY DetailID";

				_objDetails.Load(strSQL);
			}
		}
		/// <summary>
		/// Rebuilds TaxDetails from two sources. One is the rows saved in SOOrderTaxDetails (SaveMe
		/// true). The other is a zero-amount row with SaveMe false for each authority and tax flag
		/// of the order's tax code that has no saved row. Consecutive rows with the same GetKey
		/// merge into one entry built from the first row of the run. Each entry is added with a
		/// copy in Cache and overlaid with the matching transaction-currency tax detail when the
		/// model has one.
		/// </summary>
		public void LoadTaxDetails()
		{
			if (TaxDetails is null)
			{
				TaxDetails = new CoShTaxDetails();
			}
			else
			{
				TaxDetails.Clear();
			}

			// Fetched by SONumber. A null model means no entry gets a currency overlay.
			var foreignCurrencyModel = _currencyService.Load(SONumber);

			string sCurrentKey = "";
			string sLastKey = "";
			string strSQL = @"
SELECT td.TaxAuthorityID, o.TaxCodeID, o.TaxExemptCodeID, td.TaxFlags, td.TaxFlagID, td.DetailType, o.Taxable, a.Description AS [TaxAuthorityDescription], tf.TaxFlag AS [TaxFlagCode], 
td.GLID, td.Rate, td.InvoiceExceptionID, td.ItemUnitExceptionID, td.TaxFlagExceptionID, td.Amount, td.Taxed, td.NonTaxed, CAST(1 AS BIT) [SaveMe]
FROM SOOrderTaxDetails td
	INNER JOIN SOOrders o ON o.SOID = td.SOID
    INNER JOIN ShTaxAuthorities a ON td.TaxAuthorityID = a.TaxAuthorityID
	INNER JOIN ShTaxFlags tf ON tf.TaxFlagID = td.TaxFlagID
WHERE td.SOID = [@SOID]

UNION

SELECT tcd.TaxAuthorityID, o.TaxCodeID, o.TaxExemptCodeID, tf.BitValue, tf.TaxFlagID, 1, o.Taxable, a.Description AS [TaxAuthorityDescription], tf.TaxFlag AS [TaxFlagCode], 
a.LiabilityGLID [GLID], CASE WHEN atf.RateType = 1 THEN atf.OverrideRate ELSE a.Rate END [Rate], a.InvoiceExceptionID, atf.ItemUnitExceptionID, atf.TaxFlagExceptionID, 0, 0, 0, CAST(0 AS BIT) [SaveMe]
FROM SOOrders o
	INNER JOIN ShTaxCodeDetails tcd ON tcd.TaxCodeID = o.TaxCodeID
	INNER JOIN ShTaxAuthorities a ON a.TaxAuthorityID = tcd.TaxAuthorityID
	INNER JOIN ShTaxAuthorityTaxFlags atf ON atf.TaxAuthorityID = a.TaxAuthorityID
	INNER JOIN ShTaxFlags tf ON tf.TaxFlagID = atf.TaxFlagID
	LEFT JOIN SOOrderTaxDetails td ON td.TaxAuthorityID = a.TaxAuthorityID AND td.SOID = [@SOID] AND td.TaxFlagID = atf.TaxFlagID
WHERE o.SOID = [@SOID]
	AND td.SOID IS NULL
";

			var strSQLParameters = new SQLString(strSQL);
			strSQLParameters.addInt("@SOID", SOID);

			DB.Results rs;
			Connection.ExecuteSQLStringWithRs(strSQLParameters, out rs);

			CoShTaxDetail oTemp;
			CoShTaxDetail oCurrent = null;

			while (rs.HasMoreRecords())
			{
				// Temporary detail used only to compute GetKey for this row.
				oTemp = new CoShTaxDetail() {
					TaxAuthorityID = rs.FieldValueInt("TaxAuthorityID"),
					TaxCodeID = rs.NZFieldValueInt("TaxCodeID"),
					TaxExemptCodeID = rs.NZFieldValueInt("TaxExemptCodeID"),
					TaxFlags = rs.FieldValueInt("TaxFlags"),
					TaxFlagID = rs.NZFieldValueInt("TaxFlagID"),
					DetailType = rs.FieldValueInt("DetailType"),
					Taxable = rs.FieldValueBool("Taxable"),
					TaxAuthorityDescription = rs.FieldValueString("TaxAuthorityDescription"),
					TaxFlagCode = rs.NZFieldValueString("TaxFlagCode"),
					SaveMe = rs.NZFieldValueBool("SaveMe")
				};
				sCurrentKey = oTemp.GetKey;
				oTemp = null;

				// On a new key, the previous run's entry is stored and a new entry starts from
				// this row; later rows with the same key are ignored. For keys A, A, B, the A
				// entry comes from the first A row and is stored when B is reached.
				if (sCurrentKey != sLastKey)
				{
					if (!(oCurrent == null))
					{
						TaxDetails.Add(oCurrent, sLastKey);
						TaxDetails.Cache.Add(oCurrent.CopyOf());
					}
					sLastKey = "";
					oCurrent = new CoShTaxDetail() {
						LiabilityGLID = rs.FieldValueInt("GLID"),
						Rate = rs.FieldValueDouble("Rate"),
						TaxAuthorityID = rs.FieldValueInt("TaxAuthorityID"),
						TaxCodeID = rs.NZFieldValueInt("TaxCodeID"),
						TaxExemptCodeID = rs.NZFieldValueInt("TaxExemptCodeID"),
						TaxFlags = rs.FieldValueInt("TaxFlags"),
						TaxFlagID = rs.NZFieldValueInt("TaxFlagID"),
						InvoiceExceptionID = rs.NZFieldValueInt("InvoiceExceptionID"),
						ItemUnitExceptionID = rs.NZFieldValueInt("ItemUnitExceptionID"),
						TaxFlagExceptionID = rs.NZFieldValueInt("TaxFlagExceptionID"),
						Amount = rs.FieldValueCurrency("Amount"),
						Taxed = rs.FieldValueCurrency("Taxed"),
						NonTaxed = rs.FieldValueCurrency("NonTaxed"),
						DetailType = rs.FieldValueInt("DetailType"),
						Taxable = rs.FieldValueBool("Taxable"),
						TaxAuthorityDescription = rs.FieldValueString("TaxAuthorityDescription"),
						TaxFlagCode = rs.NZFieldValueString("TaxFlagCode"),
						SaveMe = rs.NZFieldValueBool("SaveMe")
					};

					if (foreignCurrencyModel != null)
					{
						var foreignTaxDetails = foreignCurrencyModel.TaxDetails.Where(x => x.Key == sCurrentKey);

						if (foreignTaxDetails.Any())
						{
							_overlayTaxDetail.InPlaceMap((oCurrent, foreignTaxDetails.First()));
						}
					}
				}

				sLastKey = sCurrentKey;

				rs.MoveNext();
			}

			// Stores the last run's entry. With no rows both keys stay empty and nothing is added.
			if (sLastKey != "" & sCurrentKey != "" & !(oCurrent == null))
			{
				TaxDetails.Add(oCurrent, sCurrentKey);
				TaxDetails.Cache.Add(oCurrent.CopyOf());
			}

			Connection.CloseResults(rs);
		}



		/// <summary>
		/// Saves a charge account for an order given by ID, in its own transaction, and copies its
		/// ChargeAccountInfo to that SOOrders row. No loaded order object is involved. The finally
		/// block rolls back if either write throws.
		/// </summary>
		public static void UpdateWithChargeAccount(int SOID, CoARChargeAccount oChargeAccount)
		{
			bool inTrans = false;
			try
			{
				oChargeAccount.SOID = SOID;
				Connection.BeginTrans("SaveSOAccount", ref inTrans);
				oChargeAccount.SaveTransaction();

				var sql = new DG.DB.SQLStatement();
				sql.Reset("SOOrders");
				sql.addString("ChargeAccountInfo", oChargeAccount.ChargeAccountInfo);
				sql.addString("UpdatorID", DG.Environment.Common.AppUserName);
				sql.addPreparedString("LastUpdate", "GetDate()");
				sql.Where.Append("SOID = [@SOID]");
				sql.Where.addID("@SOID", SOID);
				Connection.ExecuteStatement(sql, DG.DB.SQLStatement.StatementType.Update);
				Connection.CommitTrans("SaveSOAccount", ref inTrans);
			}
			finally
			{
				if (inTrans)
				{
					Connection.RollbackTrans("SaveSOAccount", inTrans);
				}
			}
		}

		/// <summary>
		/// Builds an invoice from this order. When it ends up with no detail lines, null is
		/// returned and no invoice is saved.
		/// </summary>
		private CoSOFulfill CreatePrebillingInvoice()
		{
			CoSOFulfill oInvoice = new CoSOFulfill();

			oInvoice.CreateFromSalesOrderObject(this);

			if (oInvoice.Details.Count == 0)
				oInvoice = null;

			return oInvoice;
		}


		/// <summary>
		/// Runs inside an outer transaction. When a tax code is set, it reloads tax details from
		/// TaxCodeID and recalculates tax. It then clears serial numbers on canceled bins of
		/// canceled lines and runs the full Save. A failure in Save rolls back the outer
		/// transaction as well.
		/// </summary>
		public void ResetAndSaveCanceledItems()
		{
			bool inTrans = false;
			//DR23398
			try
			{
				//START TRANSACTION
				Connection.BeginTrans("CoSOOrder.SaveTaxDetails", ref inTrans);
				if ((TaxCodeID > 0))
				{
					TaxDetails = ShLists.Sh_GetTaxDetails(TaxCodeID);//DR21186 changed from using current date to doc date
					_curTax = TaxEngine.CalcTax(this);
				}

				for (int i = 0; i < Details.Count; i++)
				{
					if (Details[i].Canceled > 0)
					{
						for (int j = 0; j < Details[i].Bins.Count; j++)
						{
							// Any bin with a canceled quantity drops its serial number, even when
							// only part of the bin was canceled.
							if (Details[i].Bins[j].CanceledQty > 0 && Details[i].Bins[j].SerialNumber.Length > 0)
							{
								Details[i].Bins[j].SerialNumber = "";
							}
						}
					}
				}

				Save();

				Connection.CommitTrans("CoSOOrder.SaveTaxDetails", ref inTrans);
			}
			finally
			{
				if (inTrans)
					Connection.RollbackTrans("CoSOOrder.SaveTaxDetails", inTrans);
			}
		}


		/// <summary>
		/// Cancels every line and saves its reservations immediately, then cuts Freight back to
		/// BilledFreight, so 50 freight with 20 billed becomes 20. The order itself is not saved
		/// here.
		/// </summary>
		public void Cancel()
		{
			//--- CANCEL ALL ITEMS
			for (int i = 0; i < Details.Count; i++)
			{
				Details[i].Cancel();
				this.SaveReservationsForDetail(Details[i]);
			}

			//--- ALSO Cancel the freight
			Freight = BilledFreight;
		}


		/// <summary>
		/// Throws a localized InformationalException for the first serialized line that has child
		/// lines and a quantity other than 1 or -1. Otherwise it returns true.
		/// </summary>
		public bool ValidateSerialzedParentQty()
		{
			//DR26110
			for (int i = 0; i < Details.Count; i++)
			{
				var oDetail = Details[i];
				if (oDetail.Item_obj.Serialized && Details.ChildCount(i) > 0 && (Math.Abs(oDetail.Quantity) != 1))
					throw new Exceptions.InformationalException(DG.Resources.Strings.MessageStringGet(ME_NAME, "TheSerializedParentLineNumberItemNumberMustHaveAQuantityOfOne", oDetail.LineNumber, oDetail.Item_obj.Item));

			}
			return true;
		}

		/// <summary>
		/// Returns true unless ValidateBins throws for some line.
		/// </summary>
		public bool ValidateDetails()
		{
			for (int i = 0; i < Details.Count; i++)
				Details[i].ValidateBins();
			return true;
		}


		public void RemoveContractsAndEquipments()
		{
			for (int i = 0; i < Details.Count; i++)
				Details[i].RemoveContractAndEquipment();
		}


		/// <summary>
		/// Counts lines with quantity still open to cancel. A positive line is open when Quantity
		/// exceeds Canceled plus the largest of Shipped, Billed, Fulfilled and Picketed: 10
		/// ordered, 2 canceled, 5 shipped and 7 billed give 9 &lt; 10, so it counts. Negative and
		/// zero lines use the smallest of those values and a less-than test: -4 ordered, -1
		/// canceled, -3 shipped and the rest 0 give -4, which is not less than -4, so it is not
		/// counted.
		/// </summary>
		public int DetailsAvailableToCancel()
		{
			int tempDetailsAvailableToCancel = 0;
			tempDetailsAvailableToCancel = 0;
			for (int i = 0; i < Details.Count; i++)
			{

				if (Details[i].Quantity > 0)
					tempDetailsAvailableToCancel += Details[i].Quantity > (Details[i].Canceled + Math.Max(Math.Max(Math.Max(Details[i].Shipped, Details[i].Billed), Details[i].Fulfilled), Details[i].Picketed)) ? 1 : 0;
				else
					tempDetailsAvailableToCancel += Details[i].Quantity < (Details[i].Canceled + Math.Min(Math.Min(Math.Min(Details[i].Shipped, Details[i].Billed), Details[i].Fulfilled), Details[i].Picketed)) ? 1 : 0;

			}
			return tempDetailsAvailableToCancel;
		}

		/// <summary>
		/// load charge account info - can be used to load from SO or invoice
		/// </summary>
		/// <remarks></remarks>
		private void LoadChargeAccountInfo()
		{
			// load information about authorization code in CreditCardHist
			_objChargeAccount.LoadByTransaction(_lngSOID, CoARChargeAccount.enumChargeAccountDestType.cadtSOOrderTransaction);

		}





		/// <summary>
		/// Makes LegacySave rebuild the equipment list on its next run.
		/// </summary>
		public void ClearTrackingEquipments()
		{
			_objTrEquipments = null;
		}

		/// <summary>
		/// Builds equipment movements only when equipment tracking is enabled and details are
		/// loaded; otherwise the field is left as it was. For each bin of quantity 1 with equipment
		/// tracking, on an item with an equipment tracking config, two entries may be added. A
		/// deallocated original equipment adds a negative-quantity entry, and an allocated
		/// equipment adds a positive entry with the order branch. Both are tied to the line's
		/// 1-based position.
		/// </summary>
		private void LoadTrackingEquipments()
		{
			CoSOOrderDetail oDetail = null;
			CoSCTrackingEquipment oTrackEquipment = null;
			CoSCEquipment equipment = null;

			// Only need to load tracking equipment when equipment is installed
			if (CoDBUtilities.ClientRegistry.EquipmentTrackingEnabled && (_objDetails != null))
			{
				_objTrEquipments = new CoSCTrackingEquipments();

				for (int i = 0; i < _objDetails.Count; i++)
				{
					oDetail = _objDetails[i];
					if (oDetail.Item_obj.TrackingConfigEquipID > 0)
					{
						for (int j = 0; j < oDetail.Bins.Count; j++)
						{
							if (oDetail.Bins[j].EquipmentTrack
								 && oDetail.Bins[j].Quantity == 1)
							{
								//----- get the deallocate (if we have one)
								if (oDetail.CancelAllocateSerialNumber(j))
								{
									equipment = oDetail.Bins[j].get_EquipmentOriginal();
									if (object.ReferenceEquals(equipment, null) == false)
									{
										if (equipment.Track)
										{
											oTrackEquipment = _objTrEquipments.Create();
											oTrackEquipment.Equipment = equipment;//DR20850
											oTrackEquipment.TrackingTransDetailID = i + 1;
											oTrackEquipment.Quantity = oDetail.Bins[j].Quantity * -1;//DR20850
											_objTrEquipments.Add(oTrackEquipment);
											oTrackEquipment = null;
										}
									}
								}
								//----- get the allocate (if we have one)
								if (oDetail.AllocateSerialNumber(j))
								{
									equipment = oDetail.Bins[j].get_Equipment();
									if (object.ReferenceEquals(equipment, null) == false)
									{
										if (equipment.Track)
										{
											oTrackEquipment = _objTrEquipments.Create();
											oTrackEquipment.Equipment = equipment;//DR20850
											oTrackEquipment.TrackingTransDetailID = i + 1;
											oTrackEquipment.Quantity = oDetail.Bins[j].Quantity;
											oTrackEquipment.TransBranchID = BranchID;
											_objTrEquipments.Add(oTrackEquipment);
											oTrackEquipment = null;
										}
									}
								}
							}
						}
					}
					oDetail = null;
				}
			}
		}

		/// <summary>
		/// Puts the order with the given SOID on hold with the given code in its own transaction,
		/// after checking Modify rights on SOOrders or RMAOrders by base type. It changes only the
		/// database row, not this object's OnHold.
		/// </summary>
		public void OnHoldSetOrder(int lSOID, int lBaseTypeID, int lOnHoldCodeID)
		{
			DG.DB.SQLStatement sql = null;
			bool inTrans = false;
			try
			{
				if (lBaseTypeID == DG.DB.Utils.Core.CO_BASE_TYPE_ENUM.SO_BASE_TYPE)
				{
					//----- check the rights
					DG.DB.Utils.Core.CheckRights("SOOrders", DG.DB.Utils.Core.CO_RIGHTS_ENUM.coModify);
				}
				else
				{
					//----- check the rights
					DG.DB.Utils.Core.CheckRights("RMAOrders", DG.DB.Utils.Core.CO_RIGHTS_ENUM.coModify);
				}
				DG.DB.Connection.BeginTrans("SO_OnHoldSetOrder", ref inTrans);

				sql = new DG.DB.SQLStatement();
				sql.Reset("SOOrders");
				sql.addBool("OnHold", true);
				sql.addInt("OnHoldCodeID", lOnHoldCodeID);
				sql.Where.Append("SOID = [@SOID]");
				sql.Where.addInt("@SOID", lSOID);
				DG.DB.Connection.ExecuteStatement(sql, DG.DB.SQLStatement.StatementType.Update);
				sql = null;
				DG.DB.Connection.CommitTrans("SO_OnHoldSetOrder", ref inTrans);
			}
			finally
			{
				if (inTrans)
					DG.DB.Connection.RollbackTrans("SO_OnHoldSetOrder", inTrans);
			}
		}


		/// <summary>
		/// Releases a held order by SOID in its own transaction. The OnHold = 1 condition means an
		/// order not on hold is left untouched. The response-time override date is written only
		/// when bUseForResponseTimeCalcs is true.
		/// </summary>
		public void OnHoldReleaseOrder(int lSOID, int lBaseTypeID, string strReleaserID, DateTime dtmReleaseDate, DateTime dtmResponseTimeCalcDate, bool bUseForResponseTimeCalcs)
		{
			DG.DB.SQLStatement sql = null;
			bool inTrans = false;
			try
			{
				if (lBaseTypeID == DG.DB.Utils.Core.CO_BASE_TYPE_ENUM.SO_BASE_TYPE)
				{
					//----- check the rights
					DG.DB.Utils.Core.CheckRights("SOOrders", DG.DB.Utils.Core.CO_RIGHTS_ENUM.coModify);
				}
				else
				{
					//----- check the rights
					DG.DB.Utils.Core.CheckRights("RMAOrders", DG.DB.Utils.Core.CO_RIGHTS_ENUM.coModify);
				}
				DG.DB.Connection.BeginTrans("SO_OnHoldReleaseOrder", ref inTrans);

				sql = new DG.DB.SQLStatement();
				sql.Reset("SOOrders");
				sql.addBool("OnHold", false);
				sql.addDateTime("OnHoldReleaseDate", dtmReleaseDate);
				sql.addString("OnHoldReleaserID", strReleaserID);
				if (bUseForResponseTimeCalcs)
				{
					sql.addDateTime("ResponseCalcOverrideDate", dtmResponseTimeCalcDate);
				}
				sql.Where.Append("SOID = [@SOID] AND OnHold = 1");
				sql.Where.addInt("@SOID", lSOID);
				DG.DB.Connection.ExecuteStatement(sql, DG.DB.SQLStatement.StatementType.Update);
				sql = null;
				DG.DB.Connection.CommitTrans("SO_OnHoldReleaseOrder", ref inTrans);
			}
			finally
			{
				if (inTrans)
					DG.DB.Connection.RollbackTrans("SO_OnHoldReleaseOrder", inTrans);
			}
		}


		public void SaveReservationsForDetail(CoSOOrderDetail oDetail)
		{
			SaveReservationsForDetail(oDetail, false);
		}

		/// <summary>
		/// _lGroupReservationID goes by ref, so the first reservation saved can assign the group ID
		/// that later ones reuse.
		/// </summary>
		public void SaveReservationsForDetail(CoSOOrderDetail oDetail, bool bRemove)
		{
			oDetail.SaveReservations(this.TransactionTypeID, ref _lGroupReservationID, bRemove);
		}


		/// <summary>
		/// Deletes the group's reservations only when a group exists. The field keeps its value
		/// afterwards.
		/// </summary>
		public void DeleteReservations()
		{
			DG.DB.Command cmd = null;

			if (_lGroupReservationID > 0)
			{
				cmd = new DG.DB.Command();
				cmd.SetProcedure("IC_GroupReservations_Delete", 1);
				cmd.AddInt("@vi_GroupReservationID", _lGroupReservationID);
				Connection.ExecuteCommand(cmd);
				cmd = null;
			}
		}


		/// <summary>
		/// Syncs return lines with links to original transaction lines. Links not marked for import
		/// remove their return and ship lines, and marked links that already have lines get updated
		/// quantities. Any other marked link creates a return line with the negated quantity and,
		/// when outbound is enabled, a ship line with the positive quantity. Afterwards, kit
		/// components are reattached to kit parents of the same direction. Always returns true.
		/// </summary>
		public bool ImportTransactionLinks(CoSOTransactionLinks oTransactionLinks, int lCustomerID, DateTime dDate, int lPriceLevelID, int lReturnWarehouseID, int lShipWarehouseID, bool bOutBoundEnabled, int lStockTypeID, int lReturnCodeID, int nReturnCodeWarehouseCostingTypeFlag, bool bUseOrigInvoiceWarehouses )
		{
			CoSOOrderDetail oDetail = null;
			CoSOOrderDetail SOShipDetail = null;
			CoICDetailBin oDetailBin = null;
			bool bWarehouseFound = false;

			int lWarehouseID = 0;
			for (int i = 0; i < oTransactionLinks.Count; i++)
			{
				if (!oTransactionLinks[i].DoImport)
				{
					//If the user deleted this return order line from SO_SelectTransactions.frm then delete the corrosponding sales order detail line.
					//This might happen if they were cycling through SO_SelectTransactions.frm which adds to the screen and SO_SelectItemLinks.frm which allows a user to deselect an sales order return line.
					if (oTransactionLinks[i].SODetail != null)
					{
						Details.Remove(Details.GetIndex(oTransactionLinks[i].SODetail));
						oTransactionLinks[i].SODetail = null;
					}
					if (oTransactionLinks[i].SOShipDetail != null)
					{
						Details.Remove(Details.GetIndex(oTransactionLinks[i].SOShipDetail));
						oTransactionLinks[i].SOShipDetail = null;
					}
				}
				else
				{
					bool bDetailExists = false;
					if (oTransactionLinks[i].SODetail != null)
					{
						// Return lines carry the negated return quantity. A single bin with no
						// linked transaction follows the line quantity.
						oTransactionLinks[i].SODetail.Quantity = -oTransactionLinks[i].ReturnQuantity;
						if ((oTransactionLinks[i].SODetail.Bins.Count == 1) && (oTransactionLinks[i].SODetail.Bins[0].LinkedTransactionExists == false))
							oTransactionLinks[i].SODetail.Bins[0].Quantity = -oTransactionLinks[i].ReturnQuantity;
						bDetailExists = true;
					}
					if (oTransactionLinks[i].SOShipDetail != null)
					{
						// Ship lines carry the positive quantity. A nonzero back order on the
						// single bin is reset to the whole quantity.
						oTransactionLinks[i].SOShipDetail.Quantity = oTransactionLinks[i].ReturnQuantity;
						if ((oTransactionLinks[i].SOShipDetail.Bins.Count == 1) && (oTransactionLinks[i].SOShipDetail.Bins[0].LinkedTransactionExists == false))
						{
							oTransactionLinks[i].SOShipDetail.Bins[0].Quantity = oTransactionLinks[i].ReturnQuantity;
							if (oTransactionLinks[i].SOShipDetail.Bins[0].BackOrderedQty != 0)
							{
								oTransactionLinks[i].SOShipDetail.Bins[0].BackOrderedQty = oTransactionLinks[i].ReturnQuantity;
							}
						}
						bDetailExists = true;
					}
					if (!bDetailExists)
					{
						oDetail = Details.Create();
						oTransactionLinks[i].SODetail = oDetail;

						oDetail.ItemID = oTransactionLinks[i].ItemID;
						oDetail.Description = oTransactionLinks[i].ItemDesc;
						oDetail.UMID = oTransactionLinks[i].UMID;
						oDetail.UM = oTransactionLinks[i].UM;
						oDetail.Quantity = -oTransactionLinks[i].ReturnQuantity;
						oDetail.ConvFactor = oTransactionLinks[i].ConvFactor;
						oDetail.IsRMAReturn = true;
						oDetail.PriceManager.SetInfo(oDetail.ItemID, "", lPriceLevelID, oDetail.ConvFactor, oDetail.Quantity, lCustomerID, dDate);
						// The price manager is primed with the item, price level, customer and
						// date, but the link's price then replaces the computed price.
						oDetail.Price = oDetail.PriceManager.ComputePrice();
						oDetail.Price = oTransactionLinks[i].Price;// change price to return order price  
						oDetail.DisplayPrice = oTransactionLinks[i].DisplayPrice;
						oDetail.Discount = oTransactionLinks[i].Discount;
						oDetail.EquipmentID = oTransactionLinks[i].EquipmentID;
						oDetail.ContractID = oTransactionLinks[i].ContractID;
						oDetail.BSABillForServices = oTransactionLinks[i].BSABillForServices; //DR22965
						oDetail.Bill = oTransactionLinks[i].Bill;
						// A line counts as stocked when its item has a nonzero inventory code.
						// Non-stocked lines take out cost straight from the link; stocked lines
						// get a default bin and carry it there.
						oDetail.Stocked = oDetail.Item_obj.InventoryCodeID != 0; //DR22711
						oDetail.ContractItemLimitID = oTransactionLinks[i].ContractItemLimitID;
						oDetail.TaxFlagID = oTransactionLinks[i].TaxFlagID;//DR27612 
						oDetail.TaxFlag = oTransactionLinks[i].TaxFlag;
						oDetail.GLID = oTransactionLinks[i].GLID;
						oDetail.UnearnedRevenueGLID = oTransactionLinks[i].UnearnedRevenueGLID;
						oDetail.DeptID = oTransactionLinks[i].DeptID;
						oDetail.CostGLID = oTransactionLinks[i].CostGLID;
						oDetail.CostDeptID = oTransactionLinks[i].CostDeptID;
						oDetail.CostAppliedGLID = oTransactionLinks[i].CostAppliedGLID;
						oDetail.CostAppliedDeptID = oTransactionLinks[i].CostAppliedDeptID;
						oDetail.OutCostRate = oTransactionLinks[i].OutCostRate;
						oDetail.UseBaseOutCost = oTransactionLinks[i].UseBaseOutCost;
						oDetail.SODBranchID = oTransactionLinks[i].BranchID;// DR27434 select the branch from the linked sales order

						//TC4919 - Negative SO prebilling/invoice and Sales Order return possesses invalid out cost
						if (!oDetail.Stocked)
						{
							oDetail.CalculatedOutCost = oTransactionLinks[i].CalculatedOutCost;
							oDetail.OutCost = oTransactionLinks[i].OutCost;
							oDetail.OverrideOutCost = oTransactionLinks[i].OverrideOutCost;
						}
						else
						{
							// For stocked returns the warehouse is the return warehouse, unless
							// two conditions hold. Original invoice warehouses must be requested,
							// and the return code's costing flags must share a bit with the flag
							// of the original warehouse's costing type. For example, flags 6 and 4
							// give 4, which is nonzero, so the original warehouse is used; flags 6
							// and 1 give 0, so the return warehouse is used.
							if (bUseOrigInvoiceWarehouses == false)
							{
								lWarehouseID = lReturnWarehouseID;
							}
							else
							{
								if ((nReturnCodeWarehouseCostingTypeFlag & CoDBUtilities.GetWarehouseCostingTypeFlag(oTransactionLinks[i].WarehouseCostingTypeID)) != 0)
								{
									lWarehouseID = oTransactionLinks[i].WarehouseID;
								}
								else
								{
									lWarehouseID = lReturnWarehouseID;
								}
							}

							int defaultTransactionBinKey = 0;
							oDetail.SetDefaultBin(oDetail.ItemID, oDetail.StockTypeID, oDetail.Quantity, oDetail.ConvFactor, lWarehouseID, BranchID, ref defaultTransactionBinKey, ref lReturnCodeID);

							if (oDetail.Bins.Count == 1)
							{
								oDetailBin = oDetail.Bins[0];
								oDetailBin.SerialNumber = oTransactionLinks[i].SerialNumber;
								oDetailBin.OrigFulfillDetailBinID = oTransactionLinks[i].FulfillDetailBinID;
								oDetailBin.OrigReportMaterialBinID = oTransactionLinks[i].ReportMaterialBinID;
								oDetailBin.OrigVendorID = oTransactionLinks[i].VendorID;
								oDetailBin.OrigReceiptDetailBinID = oTransactionLinks[i].POReceiptDetailBinID;
								oDetailBin.OrigReceiptCost = oTransactionLinks[i].POReceiptCost; //cost from which purchase order was received
								oDetailBin.OrigUnitCost = oTransactionLinks[i].OrigUnitCost;
								oDetailBin.ReturnOverriddenCost = false;
								oDetailBin.CalculatedOutCost = oTransactionLinks[i].CalculatedOutCost;
								oDetailBin.OutCost = oTransactionLinks[i].OutCost;
								oDetailBin.OverrideOutCost = oTransactionLinks[i].OverrideOutCost;

								//Check if selected warehouse matches what is passed, if so, then set the stock type and bin I.D.
								bWarehouseFound = false;
								// The original bin is substituted only when the default bin landed
								// in the original warehouse and the original bin is a different,
								// positive ID of the same stock type. bWarehouseFound also decides
								// the ship line's warehouse below.
								if (oTransactionLinks[i].WarehouseID == oDetailBin.WarehouseID)
								{
									bWarehouseFound = true;
									if ((oTransactionLinks[i].BinID != oDetailBin.BinID && oTransactionLinks[i].BinID > 0) && (oTransactionLinks[i].StockTypeID == oDetailBin.StockTypeID))
									{
										oDetailBin.BinID = oTransactionLinks[i].BinID;
										oDetailBin.Populate();
									}
								}
								oDetailBin = null;
							}
						}

						oDetail.CalcOutCostExtended();


						oDetail.KitComponentQuantity = oTransactionLinks[i].KitComponentQuantity;
						oDetail.KitComponentWeighting = oTransactionLinks[i].KitComponentWeighting;
						oDetail.ParentKitID = oTransactionLinks[i].ParentKitID;
						oDetail.LineNumber = oTransactionLinks[i].LineNumber;
						oDetail.SODetailID = oTransactionLinks[i].SODetailID;
						oDetail.SOID = oTransactionLinks[i].SOID;
						Details.Add(oDetail);

						if (bOutBoundEnabled)
						{
							SOShipDetail = Details.Create();
							oTransactionLinks[i].SOShipDetail = SOShipDetail;
							SOShipDetail.CopyFrom(oDetail);
							SOShipDetail.SODetailID = oDetail.SODetailID;
							SOShipDetail.Quantity = -SOShipDetail.Quantity;
							SOShipDetail.IsRMAReturn = false;
							// Set to Details.Count just after the return line was added to the
							// collection.
							SOShipDetail.RelatedDetailID = Details.Count;
							SOShipDetail.StockTypeID = 1; //DR41079 changed from available to onHand
							SOShipDetail.SetDefaultBin(SOShipDetail.ItemID, SOShipDetail.StockTypeID, SOShipDetail.Quantity, SOShipDetail.ConvFactor, (bWarehouseFound ? oTransactionLinks[i].WarehouseID : lShipWarehouseID), BranchID);
							SOShipDetail.OutCostRate = oTransactionLinks[i].OutCostRate;
							SOShipDetail.UseBaseOutCost = oTransactionLinks[i].UseBaseOutCost;

							//TC4919 - Negative SO prebilling/invoice and Sales Order return possesses invalid out cost
							if (!SOShipDetail.Stocked)
							{
								SOShipDetail.CalculatedOutCost = oTransactionLinks[i].CalculatedOutCost;
								SOShipDetail.OutCost = oTransactionLinks[i].OutCost;
								SOShipDetail.OverrideOutCost = oTransactionLinks[i].OverrideOutCost;
							}
							else if (SOShipDetail.Bins.Count == 1)
							{
								oDetailBin = SOShipDetail.Bins[0];
								oDetailBin.CalculatedOutCost = oTransactionLinks[i].CalculatedOutCost;
								oDetailBin.OutCost = oTransactionLinks[i].OutCost;
								oDetailBin.OverrideOutCost = oTransactionLinks[i].OverrideOutCost;
								
								if (bWarehouseFound && oTransactionLinks[i].WarehouseID == oDetailBin.WarehouseID && oTransactionLinks[i].BinID != oDetailBin.BinID && oTransactionLinks[i].BinID > 0 && oTransactionLinks[i].StockTypeID == oDetailBin.StockTypeID)
								{
									oDetailBin.BinID = oTransactionLinks[i].BinID;
									oDetailBin.Populate();
								}
								oDetailBin = null;
							}

							SOShipDetail.CalcOutCostExtended();
							Details.Add(SOShipDetail);
							SOShipDetail = null;
						}

						oDetail = null;
					}
				}

			}
			// Kit components are linked by a ParentKitID matching a kit line's SODetailID, only
			// between lines with the same IsRMAReturn. Return components thus attach to the return
			// kit and ship components to the ship kit.
			for (int i = 0; i < Details.Count; i++)
			{
				if (Details[i].IsItemAKit)
				{
					for (int j = 0; j < Details.Count; j++)
					{
						if (j != i && Details[j].ParentKitID == Details[i].SODetailID && Details[i].IsRMAReturn == Details[j].IsRMAReturn)
						{
							Details[j].KitParent = Details[i];
							Details[i].KitComponents.Add(Details[j]);
						}
					}
				}
			}

			return true;
		}


		/// <summary>
		/// This will check all the items against what is on-hand and determine if
		/// set the BO value correctly.  This is called by the import link
		/// </summary>
		/// <remarks></remarks>
		public void CheckAllItemsForAvailability()
		{
			double dblQtyInStock;
			double dblConvertedQuantity;
			CoICDetailBin oSODetailBin;
			double dblBOValue = 0;
			CoIC objIC = null;
			bool bAutoSetBackOrder = default(bool);

			//DR29260
			bAutoSetBackOrder = DG.DB.Utils.Core.GetRegValueEZBool(DG.DB.Utils.Core.REG_SUBKEY_ENUM.so_misc, "AutoSetBackOrderOnSalesEnabled");// DR:24794(DR27924)


			objIC = new CoIC();
			for (int i = 0; i < Details.Count; i++)
			{
				dblBOValue = 0;
				//total cost needs to be calculated sumation of bin transactions
				for (int j = 0; j < Details[i].Bins.Count; j++)
				{
					oSODetailBin = Details[i].Bins[j];

					//total BO for the detail is the sumation of BO for individual BIN transactions
					if (oSODetailBin.ConvFactor > 0)
					{
						dblConvertedQuantity = oSODetailBin.Quantity * oSODetailBin.ConvFactor;
					}
					else
					{
						dblConvertedQuantity = oSODetailBin.Quantity;
					}

					if (dblConvertedQuantity > 0.0)
					{
						// For stocking code 1 with auto back order on, nothing changes while
						// available stock covers the converted quantity. With stock at 0 or less,
						// or a factor above 1, the whole bin quantity is back-ordered; otherwise
						// only the shortfall is. So 10 needed at factor 1 with 6 available gives
						// 4, and 3 at factor 12 with 20 available gives 3. Other stocking codes
						// are fully back-ordered. Bins with zero or negative quantity are left
						// unchanged.
						if (oSODetailBin.StockingCodeID == 1)
						{
							if (bAutoSetBackOrder) //DR29260
							{
								dblQtyInStock = objIC.GetAvailableQuantitybyWarehouse(oSODetailBin.ItemID, oSODetailBin.WarehouseID);
								if (dblQtyInStock < dblConvertedQuantity)
								{
									if ((dblQtyInStock <= 0 || (oSODetailBin.ConvFactor > 1)))
									{
										oSODetailBin.BackOrderedQty = oSODetailBin.Quantity;
									}
									else
									{
										oSODetailBin.BackOrderedQty = oSODetailBin.Quantity - dblQtyInStock;
									}
								}
							}

						}
						else
						{
							oSODetailBin.BackOrderedQty = oSODetailBin.Quantity;
						}
					}
					dblBOValue = dblBOValue + oSODetailBin.BackOrderedQty;
					// The first bin saved without a group creates one, and its returned ID becomes
					// GroupReservationID; later bins reuse it.
					if (GroupReservationID > 0)
					{
						var lGroupReservationID = GroupReservationID;
						oSODetailBin.SaveReservations(TransactionTypeID, ref lGroupReservationID);
					}
					else
					{
						int lGroupReservationID = 0;
						GroupReservationID = oSODetailBin.SaveReservations(TransactionTypeID, ref lGroupReservationID);

					}
					oSODetailBin = null;
				}
				// The line's BackOrdered is the sum of its bins' back orders, after which its
				// cached item-warehouse object is cleared.
				Details[i].BackOrdered = dblBOValue;
				Details[i].ClearItemWarehouse_obj();
			}
			objIC = null;
		}

		/// <summary>
		/// Sorts the detail collection by line number and sets sort order accordingly
		/// </summary>
		/// <remarks></remarks>
		public void SetSortOrder()
		{
			Details.SetSortOrder();
		}

		#endregion

		#region SN Allocation

		/// <summary>
		/// Created empty with keyed access on first read. Keys are ItemID strings.
		/// </summary>
		public DG.Utils.CoCollection<CoSOSerialNumberItems> SerialNumberItems
		{
			set
			{
				_SerialNumberItems = value;
			}
			get
			{
				if (_SerialNumberItems is null)
				{
					_SerialNumberItems = new DG.Utils.CoCollection<CoSOSerialNumberItems>();
					_SerialNumberItems.EnableKeyedAccess();
				}
				return _SerialNumberItems;

			}
		}

		/// <summary>
		/// For each item, adds up how much of the open quantity of serialized lines is needed and
		/// how much already has serial numbers. Only lines with Quantity - Canceled - BackOrdered
		/// above 0 count. Each bin adds Quantity - CanceledQty - BackOrderedQty to needed, and adds
		/// the same to allocated when it has a serial number. Bins of 1 with a serial, 1 without,
		/// and 1 fully back-ordered give needed 2 and allocated 1. Totals accumulate onto existing
		/// entries, because nothing is cleared first.
		/// </summary>
		public void PopulateSNItemsList()
		{
			for (int i = 0; i < BaseDetails.Count; i++)
			{
				if ((BaseDetails[i].Quantity - BaseDetails[i].Canceled - BaseDetails[i].BackOrdered) > 0 && BaseDetails[i].Item_obj.Serialized)
				{
					for (int biniter = 0; biniter < BaseDetails[i].Bins.Count; biniter++)
					{
						var sSNItemObj = new CoSOSerialNumberItems();
						if (!SerialNumberItems.ContainsKey(BaseDetails[i].Bins[biniter].ItemID.ToString()))
						{
							sSNItemObj.ItemID = BaseDetails[i].Bins[biniter].ItemID;
							sSNItemObj.Item = BaseDetails[i].Item_obj.Item;
							_SerialNumberItems.Add(sSNItemObj, sSNItemObj.ItemID.ToString());
						}
						else
						{
							sSNItemObj = _SerialNumberItems.get_ItemByKey(BaseDetails[i].Bins[biniter].ItemID.ToString());
						}
						sSNItemObj.QuantityNeeded += BaseDetails[i].Bins[biniter].Quantity - BaseDetails[i].Bins[biniter].CanceledQty - BaseDetails[i].Bins[biniter].BackOrderedQty;
						sSNItemObj.QuantityAllocated += (BaseDetails[i].Bins[biniter].SerialNumber.Length > 0 ? (BaseDetails[i].Bins[biniter].Quantity - BaseDetails[i].Bins[biniter].CanceledQty - BaseDetails[i].Bins[biniter].BackOrderedQty) : 0);
						sSNItemObj = null;
					}
				}
			}
		}

		/// <summary>
		/// Created empty with keyed access on first read. Keys are serial numbers.
		/// </summary>
		public DG.Utils.CoCollection<CoSOSerialNumberAllocate> SerialNumberAllocate
		{
			set
			{
				_SerialNumberAllocate = value;
			}
			get
			{
				if (_SerialNumberAllocate is null)
				{
					_SerialNumberAllocate = new DG.Utils.CoCollection<CoSOSerialNumberAllocate>();
					_SerialNumberAllocate.EnableKeyedAccess();
				}
				return _SerialNumberAllocate;
			}
		}


		/// <summary>
		/// Uses the ItemID of the first entry in SerialNumberItems.
		/// </summary>
		public void PopulateSNAllocateList()
		{
			PopulateSNAllocateList(SerialNumberItems.get_Item(0).ItemID);
		}

		/// <summary>
		/// Rebuilds the allocation list for one item from the serial numbers allowed by the
		/// GetSerialNumberConstraint result, whose extra part admits serials tied to this SOID or
		/// this group reservation. Each row's status is localized and cleared of this order's own
		/// markers, and entries are keyed by serial number. The list is then linked to the order's
		/// bins. For IDNull nothing is queried, and the getter later recreates the list empty.
		/// </summary>
		public void PopulateSNAllocateList(int ItemID)
		{
			DG.DB.Results oRs = null;
			SQLString oQuery = null;
			_SerialNumberAllocate = null;

			string sCurrBins = "SOID = " + Convert.ToString(SOID) + "OR ics.GroupReservationID = " + _lGroupReservationID.ToString();

			string sAddnalConstraint = CoConnection.Instance.IC.GetSerialNumberConstraint(ItemID, false, (int)DG.Utils.Enums.ItemEntityCache.BaseEntities.SerialNumberStatus.Allocated, string.Empty, sCurrBins);

			if (ItemID != DG.DB.Utils.Basic.IDNull)
			{
				oQuery = new SQLString();
				oQuery.Append(" SELECT ICS.LookupID, ICS.SerialNumber, Status = CASE WHEN ep.EquipmentID IS NULL THEN CASE WHEN ICS.SubStatus = 'A' THEN 'Allocated' ELSE NULL END ELSE ep.EquipStatus END + CASE WHEN ICS.SubStatus = 'A' AND ICS.GroupReservationID IS NULL THEN ISNULL(' (' + ICS.LinkedTransactionNumber + ')','') ELSE '' END, ep.EquipmentNumber, ep.EquipCondition, ep.LastMeter, ep.CustomerName, ep.LocationName, ici.Item, b.Bin, w.Warehouse, b.BinID, w.WarehouseID, b.Description [BinDesc], w.Description [WarehouseDesc],ics.GroupReservationID, ics.CreateDate [ReceivedDate], ISNULL(ep.BaseTypeID, 1) [BaseTypeID] " + " FROM ICItems ICI INNER JOIN ICSerialNumbers ICS ON ICI.ItemID = ICS.ItemID INNER JOIN ICBins b ON b.BinID = ics.BinID INNER JOIN ICWarehouses w ON w.WarehouseID = b.WarehouseID LEFT JOIN v_SCEquipmentPreview ep ON ep.SerialNumberID = ics.LookupID " + " WHERE [@WhereContraint] ");
				oQuery.addPreparedString("@WhereContraint", sAddnalConstraint);

				DG.DB.Connection.ExecuteSQLStringWithRs(oQuery, out oRs);
				string sAllocated = DG.Resources.Strings.StringGet(ME_NAME, "Allocated");
				while (oRs.HasMoreRecords())
				{
					var objSNAObj = new CoSOSerialNumberAllocate() { SerialNumberID = oRs.FieldValueID("LookupID"), SerialNumber = oRs.FieldValueString("SerialNumber"), Item = oRs.FieldValueString("Item"), Equipment = oRs.NZFieldValueString("EquipmentNumber"), Warehouse = oRs.FieldValueString("Warehouse"), Bin = oRs.FieldValueString("Bin"), Status = oRs.NZFieldValueString("Status").Replace("Allocated", sAllocated) };  // DR116333 - Replace status with locale.
					// A serial allocated to this order loses both the Allocated text and the
					// "(SONumber)" suffix. One reserved under this order's group loses the
					// Allocated text. Neither then shows as taken by another transaction.
					if (objSNAObj.Status.Contains("(" + SONumber + ")"))
					{
						objSNAObj.Status = objSNAObj.Status.Replace(sAllocated, "").Replace("(" + SONumber + ")", "");
					}
					else if (oRs.NZFieldValueID("GroupReservationID") == _lGroupReservationID && objSNAObj.Status.Contains(sAllocated))
					{
						objSNAObj.Status = objSNAObj.Status.Replace(sAllocated, "");
					}
					objSNAObj.Condition = oRs.NZFieldValueString("EquipCondition");
					objSNAObj.BinID = oRs.FieldValueID("BinID");
					objSNAObj.WarehouseID = oRs.FieldValueID("WarehouseID");
					objSNAObj.WarehouseDesc = oRs.FieldValueString("WarehouseDesc");
					objSNAObj.BinDesc = oRs.FieldValueString("BinDesc");
					objSNAObj.ReceivedDate = oRs.FieldValueDateTime("ReceivedDate"); // DR110556 - SN listview received date.
					objSNAObj.BaseTypeID = oRs.FieldValueID("BaseTypeID");
					SerialNumberAllocate.Add(objSNAObj, objSNAObj.SerialNumber.ToString());
					objSNAObj = null;
					oRs.MoveNext();
				}
				oQuery = null;

				LinkAllocateSNListToBaseDetails(ItemID);
			}
		}
		/// <summary>
		/// For every bin of the item that holds a serial number, finds the matching allocation
		/// entry or fetches and adds one. It tags the entry with the line number and the 1-based
		/// bin number, then rewrites its status to end with Allocated and this SONumber. The entry
		/// is locked when the line is a parent or sub line by line number, or the bin has a linked
		/// purchase or transfer order or a processed quantity.
		/// </summary>
		public void LinkAllocateSNListToBaseDetails(int iItemID)
		{
			string sAllocated = DG.Resources.Strings.StringGet(ME_NAME, "Allocated");
			CoSOSerialNumberAllocate objSNAObj;
			for (int i = 0; i < BaseDetails.Count; i++)
			{
				bool bIsParentItem = false;
				bool bIsSubItem = false;
				if (BaseDetails[i].ItemID == iItemID)
				{
					//boolean to see whether the sub item is in Edit mode & is qty is not justone
					for (int j = 0; j < BaseDetails[i].Bins.Count; j++)
					{
						if (BaseDetails[i].Bins[j].SerialNumber.Length > 0)
						{
							objSNAObj = new CoSOSerialNumberAllocate();
							if (SerialNumberAllocate.ContainsKey(BaseDetails[i].Bins[j].SerialNumber))
							{
								objSNAObj = _SerialNumberAllocate.get_ItemByKey(BaseDetails[i].Bins[j].SerialNumber);
							}
							else
							{
								DG.DB.Results oRs = null;
								SQLString oQuery = null;
								if (iItemID != DG.DB.Utils.Basic.IDNull)
								{
									oQuery = new SQLString();
									// Unlike the list query, this one left-joins bins and
									// warehouses and matches a single serial by item and number,
									// so a serial outside any bin still resolves.
									oQuery.Append(" SELECT ICS.LookupID, ICS.SerialNumber, Status = CASE WHEN ep.EquipmentID IS NULL THEN CASE WHEN ICS.SubStatus = 'A' THEN 'Allocated' ELSE NULL END ELSE ep.EquipStatus END + CASE WHEN ICS.SubStatus = 'A' AND ICS.GroupReservationID IS NULL THEN ISNULL(' (' + ICS.LinkedTransactionNumber + ')','') ELSE '' END, ep.EquipmentNumber, ep.EquipCondition, ep.LastMeter, ep.CustomerName, ep.LocationName, ici.Item, b.Bin, w.Warehouse, b.BinID, w.WarehouseID, b.Description [BinDesc], w.Description [WarehouseDesc],ics.GroupReservationID, ics.CreateDate [ReceivedDate], ISNULL(ep.BaseTypeID, 1) [BaseTypeID] " + " FROM ICItems ICI INNER JOIN ICSerialNumbers ICS ON ICI.ItemID = ICS.ItemID LEFT JOIN ICBins b ON b.BinID = ics.BinID LEFT JOIN ICWarehouses w ON w.WarehouseID = b.WarehouseID LEFT JOIN v_SCEquipmentPreview ep ON ep.SerialNumberID = ics.LookupID " + " WHERE ici.ItemID = [@ItemID] AND ics.SerialNumber = [@SerialNumber] ");
									oQuery.addID("@ItemID", iItemID);
									oQuery.addString("@SerialNumber", BaseDetails[i].Bins[j].SerialNumber);
									DG.DB.Connection.ExecuteSQLStringWithRs(oQuery, out oRs);
									objSNAObj.SerialNumberID = oRs.FieldValueID("LookupID");
									objSNAObj.SerialNumber = oRs.FieldValueString("SerialNumber");
									objSNAObj.Item = oRs.FieldValueString("Item");
									objSNAObj.Equipment = oRs.NZFieldValueString("EquipmentNumber");
									objSNAObj.Warehouse = oRs.NZFieldValueString("Warehouse");
									objSNAObj.Bin = oRs.NZFieldValueString("Bin");
									objSNAObj.Status = oRs.NZFieldValueString("Status").Replace("Allocated", sAllocated); // DR116333 - Replace status with locale.
									if (objSNAObj.Status.Contains("(" + SONumber + ")"))
									{
										objSNAObj.Status = objSNAObj.Status.Replace(sAllocated, "").Replace("(" + SONumber + ")", "");
									}
									else if (oRs.NZFieldValueID("GroupReservationID") == _lGroupReservationID && objSNAObj.Status.Contains(sAllocated))
									{
										objSNAObj.Status = objSNAObj.Status.Replace(sAllocated, "");
									}
									objSNAObj.Condition = oRs.NZFieldValueString("EquipCondition");
									objSNAObj.BinID = oRs.NZFieldValueID("BinID");
									objSNAObj.WarehouseID = oRs.NZFieldValueID("WarehouseID");
									objSNAObj.WarehouseDesc = oRs.NZFieldValueString("WarehouseDesc");
									objSNAObj.BinDesc = oRs.NZFieldValueString("BinDesc");
									objSNAObj.ReceivedDate = oRs.FieldValueDateTime("ReceivedDate");
									SerialNumberAllocate.Add(objSNAObj, objSNAObj.SerialNumber.ToString());
								}
							}
							objSNAObj.LineNumber = BaseDetails[i].LineNumber;
							objSNAObj.BinLineNumber = j + 1;
							// The status is rebuilt: existing Allocated text and this order's
							// suffix are removed first. With SONumber 1001, a status of "Ready"
							// becomes "Ready Allocated (1001)", and an empty status becomes
							// "Allocated (1001)".
							objSNAObj.Status = objSNAObj.Status.Replace(sAllocated, "").Replace("(" + SONumber + ")", "");
							if (objSNAObj.Status.Trim().Length > 0)
							{
								objSNAObj.Status = objSNAObj.Status + " " + sAllocated + " (" + SONumber + ")";
							}
							else
							{
								objSNAObj.Status = sAllocated + " (" + SONumber + ")";
							}
							bIsParentItem = false;
							bIsSubItem = false;
							if (Details.Count > 0 && !string.IsNullOrEmpty(BaseDetails[i].LineNumber))
							{
								bIsParentItem = IsParentItem(BaseDetails[i], ref bIsSubItem);
							}

							// Serial Number is locked down if it's transferred or received or processed.
							if ((bIsParentItem) || (bIsSubItem) || (BaseDetails[i].Bins[j].LinkedPurchaseOrderExists) || (BaseDetails[i].Bins[j].LinkedTransferOrderExists) || (BaseDetails[i].Bins[j].ProcessedQty > 0.0))
							{
								objSNAObj.LockedSN = true;
							}
							objSNAObj = null;
						}
					}
				}
			}
		}

		/// <summary>
		/// A line whose number contains a dot is a sub item, and then the method returns false.
		/// Otherwise the line is a parent when another line's number up to its first dot equals
		/// this number, as "3" is when "3.1" exists. A dot at position 0 is not counted.
		/// </summary>
		public bool IsParentItem(CoItemDetailBase Detail, ref bool IsSubItem)
		{
			IsSubItem = Detail.LineNumber.Contains(".");
			int CharIndex = 1;
			if (IsSubItem == false)
			{
				for (int j = 0; j < Details.Count; j++)
				{
					CharIndex = Details[j].LineNumber.IndexOf(".");
					if ((CharIndex > 0) && Details[j].LineNumber != Detail.LineNumber && Details[j].LineNumber.Substring(0, CharIndex) == Detail.LineNumber)
					{
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Checking puts the serial number on the first bin of the item that has no serial and no
		/// back-ordered or canceled quantity. It copies that serial's bin and warehouse onto the
		/// bin and saves reservations. Unchecking clears the bin holding that serial and strips
		/// this order from the entry's status. Only the first matching bin changes, and the
		/// allocation entries are relinked afterwards. With no free bin, checking changes nothing
		/// but the relink.
		/// </summary>
		public void UpdateSNAllocation(int iItemID, string sSerialNumber, bool bChecked)
		{
			bool bDWGDone = false;
			CoSOSerialNumberItems objSNIObj = new CoSOSerialNumberItems();
			CoSOSerialNumberAllocate objSNAObj = new CoSOSerialNumberAllocate();
			string sAllocated = DG.Resources.Strings.StringGet(ME_NAME, "Allocated");
			for (int i = 0; i < BaseDetails.Count; i++)
			{
				if (BaseDetails[i].ItemID == iItemID)
				{
					for (int j = 0; j < BaseDetails[i].Bins.Count; j++)
					{
						if (bChecked && BaseDetails[i].Bins[j].SerialNumber.Length == 0 && BaseDetails[i].Bins[j].BackOrderedQty == 0 && BaseDetails[i].Bins[j].CanceledQty == 0)
						{
							BaseDetails[i].Bins[j].SerialNumber = sSerialNumber;
							objSNIObj = SerialNumberItems.get_ItemByKey(iItemID.ToString());
							objSNIObj.QuantityAllocated = objSNIObj.QuantityAllocated + 1.0;
							objSNAObj = SerialNumberAllocate.get_ItemByKey(sSerialNumber);
							objSNAObj.LineNumber = BaseDetails[i].LineNumber;
							BaseDetails[i].Bins[j].BinID = objSNAObj.BinID;
							BaseDetails[i].Bins[j].Bin = objSNAObj.Bin;
							BaseDetails[i].Bins[j].BinDesc = objSNAObj.BinDesc;
							BaseDetails[i].Bins[j].WarehouseID = objSNAObj.WarehouseID;
							BaseDetails[i].Bins[j].Warehouse = objSNAObj.Warehouse;
							BaseDetails[i].Bins[j].WarehouseDesc = objSNAObj.WarehouseDesc;
							BaseDetails[i].Bins[j].SaveReservations(TransactionTypeID, ref _lGroupReservationID);
							bDWGDone = true;
							break;
						}
						else if (!bChecked && BaseDetails[i].Bins[j].SerialNumber == sSerialNumber)
						{
							BaseDetails[i].Bins[j].SerialNumber = "";
							objSNIObj = SerialNumberItems.get_ItemByKey(iItemID.ToString());
							objSNIObj.QuantityAllocated = objSNIObj.QuantityAllocated - 1.0;
							objSNAObj = SerialNumberAllocate.get_ItemByKey(sSerialNumber);
							objSNAObj.LineNumber = "0";
							objSNAObj.Status = objSNAObj.Status.Replace(sAllocated, "").Replace("(" + SONumber + ")", "");
							BaseDetails[i].Bins[j].SaveReservations(TransactionTypeID, ref _lGroupReservationID);
							bDWGDone = true;
							break;
						}
					}
					if (bDWGDone)
						break;
				}
			}
			LinkAllocateSNListToBaseDetails(iItemID);
		}

		#endregion

		public string QuoteOriginatorEmail
		{
			get => _sQuoteOriginatorEmail;
			set => _sQuoteOriginatorEmail = value;
		}

		/// <summary>
		///  This method constructs an object for unit testing MakRenderer
		/// </summary>
		/// <returns></returns>
		internal static CoSOOrder MakeCoSOOrderForTesting()
		{
			// The private constructor skips InitializeFields, the registry defaults, Currency and
			// the currency collaborators, so this instance cannot Load or Save.
			return new CoSOOrder(true);
		}

		/// <summary>
		/// Leaves every collaborator null and all fields at their declared defaults.
		/// </summary>
		private CoSOOrder(bool testOrder) { }

		// Contructor
		public CoSOOrder() : base()
		{
			// Defaults come from InitializeFields and from registry settings. Currency starts as
			// the accounting currency with rate 1, so the inverse rate in Save is 1 until the rate
			// changes.
			InitializeFields();
			//Billing Prefs
			ShipMethodID = DG.DB.Utils.Core.GetRegValueEZInt(DG.DB.Utils.Core.REG_SUBKEY_ENUM.ar_invoices, "ARShipMethodID");
			BranchID = CoDBUtilities.cocn.GL.Branches.DefaultBranchID;
			GLID = DG.DB.Utils.Core.GetRegValueEZInt(DG.DB.Utils.Core.REG_SUBKEY_ENUM.ar_invoices, "ARGLID");
			DiscountGLID = DG.DB.Utils.Core.GetRegValueEZInt(DG.DB.Utils.Core.REG_SUBKEY_ENUM.ar_invoices, "ARDiscountGLID");
			DiscountDeptID = DG.DB.Utils.Core.GetRegValueEZInt(DG.DB.Utils.Core.REG_SUBKEY_ENUM.ar_invoices, "ARDiscountDeptID");
			FreightGLID = DG.DB.Utils.Core.GetRegValueEZInt(DG.DB.Utils.Core.REG_SUBKEY_ENUM.ar_invoices, "ARFreightGLID");
			FreightDeptID = DG.DB.Utils.Core.GetRegValueEZInt(DG.DB.Utils.Core.REG_SUBKEY_ENUM.ar_invoices, "ARFreightDeptID");
			FreightTaxFlagID = DG.DB.Utils.Core.GetRegValueEZInt(DG.DB.Utils.Core.REG_SUBKEY_ENUM.so_orders, "DefaultTaxFlagFreight");
			FreightTaxFlag = CoDBUtilities.ClientRegistry.TaxFlagsCache.GetBitValue(FreightTaxFlagID);
			Taxable = true;

			Currency = privilix.mivonex.common.currency.CurrencyService.AccountingCurrency;
			ConversionRate = 1.0M;

			_currencyService = new SalesOrderCurrencyJsonService();
			_overlaySalesOrder = new OverlayTransactionCurrencyOnSalesOrder();
			_overlayTaxDetail = new OverlayTransactionCurrencyOnSalesOrderTaxDetail();
			_extractFromSalesOrder = new ExtractTransactionModelFromSalesOrder();
			_accountingMapper = new ConvertSalesOrderToAccountingCurrency();
			_refreshFromSalesOrder = new RefreshContextFromSalesOrder();
		}
		/// <summary>
		/// Sets up a new order: the "(Next)" placeholder, today's server date as both date and due
		/// date, a required date offset by the registry RequiredDate days, and status 1.
		/// </summary>
		private void InitializeFields()
		{
			//----- set the default
			SONumber = "(Next)";
			TransDate = DG.DB.Utils.General.GetServerDate();
			DueDate = TransDate;
			ReqDate = TransDate.AddDays(DG.DB.Utils.Core.GetRegValueEZInt(DG.DB.Utils.Core.REG_SUBKEY_ENUM.so_misc, "RequiredDate"));
			StatusID = 1;
			//----- backordered
			_lngSOID = 0; // 0 marks a new order, as in LegacyLoad and Save
			// Nulling the message makes SOMessage load it on first access.
			SOMessage = null;
		}

		/// <summary>
		/// Holds the mode value. It defaults to SO and drives SOMode, RMAMode, GetBaseTypeID and
		/// LoadDetails.
		/// </summary>
		public int _nMode { get; set; } = (int)SOOrderModes.SO;

		// Destructor
		~CoSOOrder()
		{
			// The finalizer runs Dispose, which also clears the static account protection objects
			// shared by all orders.
			Dispose();
		}


		/// <summary>
		/// Disposes and nulls each owned collection and helper; because the fields are nulled, a
		/// second call skips them. The static account protection objects are disposed too, so every
		/// order reloads them on next access.
		/// </summary>
		public void Dispose()
		{
			if ((_objDetails != null))
			{
				_objDetails.Dispose();
				_objDetails = null;
			}
			if ((_objAcctProtection_DiscountGLID is object))
			{
				_objAcctProtection_DiscountGLID.Dispose();
				_objAcctProtection_DiscountGLID = null;
			}
			if ((_objAcctProtection_FreightGLID is object))
			{
				_objAcctProtection_FreightGLID.Dispose();
				_objAcctProtection_FreightGLID = null;
			}
			if ((_objAcctProtection_GLID is object))
			{
				_objAcctProtection_GLID.Dispose();
				_objAcctProtection_GLID = null;
			}
			if ((_objAltSalesReps != null))
			{
				_objAltSalesReps.Dispose();
				_objAltSalesReps = null;
			}
			if ((_TaxDetails != null))
			{
				_TaxDetails.Dispose();
				_TaxDetails = null;
			}

			if ((_objCategories != null))
			{
				_objCategories.Dispose();
				_objCategories = null;
			}

			if ((_objDetails != null))
			{
				_objDetails.Dispose();
				_objDetails = null;
			}

			if ((Messages != null))
			{
				Messages.Dispose();
				Messages = null;
			}
			if ((_objChargeAccount != null))
			{
				_objChargeAccount.Dispose();
				_objChargeAccount = null;
			}

			if ((_oSOMessage != null))
			{
				_oSOMessage = null;
			}

			_objTrEquipments = null;

			ClearTGProperties();
		}


		#region Currency

		/// <summary>
		/// Reads and writes Currency directly.
		/// </summary>
		[Obsolete("Use Currency instead, this is a simple wrapper around that.")]
		public privilix.mivonex.common.Currency TransactionCurrency
		{
			get
			{
				return Currency;
			}
			set
			{
				Currency = value;
			}
		}

		public privilix.mivonex.common.Currency Currency { get; set; }

		/// <summary>
		/// Transaction-to-accounting rate. Save divides 1 by it, so it must not be 0.
		/// </summary>
		public decimal ConversionRate { get; set; }

		#endregion
	}
}
