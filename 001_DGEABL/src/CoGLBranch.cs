/*
 * Maps one row of the GLBranches table to an object that the rest of the program loads, edits,
 * saves and deletes. Load reads the row into private fields, or fills defaults for a blank record.
 * The property setters cut strings to length and flag address changes. Save writes the row and its
 * branch-warehouse children in one transaction, then copies the branch address onto linked
 * warehouse, customer and service-contract rows. A few values are read on demand the first time
 * they are asked for: the service hour code, the customer's territory and technician, and the
 * warehouse collection. Static helpers delete a branch and look up a branch ID by its number.
 */
using System;

namespace DG.EA.BL
{
	/// <summary>
	/// Summary description for CoGLBranch.
	/// </summary>
	[System.Runtime.InteropServices.ProgId("CoGLBranch_NET.CoGLBranch")]
	public class CoGLBranch : DG.Utils.ICoCollectable
	{
		private const string ME_NAME = "CoGLBranch";
	
	#region Variable Declarations, Properties
		/// <summary>
		/// Has no setter. Only Load changes it, from the MainBranch column, so a branch can't be
		/// made the main branch through this object.
		/// </summary>
		private bool				_bIsMainBranch			= false;
		/// <summary>
		/// IDNull marks a record that is not yet in the database. Save inserts while it equals
		/// IDNull and updates otherwise, and it only takes the new key after the transaction
		/// commits.
		/// </summary>
		private int					_lBranchID				= DG.DB.Utils.Basic.IDNull;
		private int					_lDefaultARBranchID		= DG.DB.Utils.Basic.IDNull;
		private int					_lDefaultAPBranchID		= DG.DB.Utils.Basic.IDNull;
		private int					_lDefaultPORemitBranchID = DG.DB.Utils.Basic.IDNull;
		private int					_lCustomerID			= DG.DB.Utils.Basic.IDNull;
		private string				_sBranchNumber			= string.Empty;
		private string				_sBranchName			= string.Empty;
		private string				_sBranchNameExternal	= string.Empty;
		private string				_sRemarks				= string.Empty;
		private bool				_bRptShowHeader			= false;
		private bool				_bRptShowFooter			= false;
		/// <summary>
		/// The customer ID as it was loaded. Save compares it with _lCustomerID to find a customer
		/// that was swapped out, so that the old customer can lose its CompanyCustomer flag.
		/// </summary>
		private int					_lOrigCustomerID		= DG.DB.Utils.Basic.IDNull;
		private string				_strAddress				= string.Empty;
		private string				_strCity				= string.Empty;
		private string				_strState				= string.Empty;
		private string				_strZip					= string.Empty;
		private string				_strCounty				= string.Empty;
		private string				_strCountry				= string.Empty;
		private string				_strPhone1				= string.Empty;
		private string				_strPhone2				= string.Empty;
		private string				_strFax					= string.Empty;
		private string				_strEIN					= string.Empty;
		private int					_lBillCodeID			= DG.DB.Utils.Basic.IDNull;
		private bool				_bActive				= true;
		private int					_lDefaultWarehouseID	= DG.DB.Utils.Basic.IDNull;
		private int					_lPreAssemblyWarehouseID	= DG.DB.Utils.Basic.IDNull;
		private int					_lPostAssemblyWarehouseID	= DG.DB.Utils.Basic.IDNull;
		private int					_lDropShipWarehouseID	= DG.DB.Utils.Basic.IDNull;
		private int					_lReturnsWarehouseID	= DG.DB.Utils.Basic.IDNull;
		private int					_lReturnsUVWarehouseID	= DG.DB.Utils.Basic.IDNull;
		private int					_lRTVWarehouseID	    = DG.DB.Utils.Basic.IDNull;
		private int					_lDisposalWarehouseID	= DG.DB.Utils.Basic.IDNull;
		private int					_lRptLogoID				= DG.DB.Utils.Basic.IDNull;
		private int					_lRptMsgID				= DG.DB.Utils.Basic.IDNull;
		private int					_lTimeZoneCodeID		= DG.DB.Utils.Basic.IDNull;
		private int					_lServiceHourCodeID     = DG.DB.Utils.Basic.IDNull;
		private int                 _iSLACodeID             = DG.DB.Utils.Basic.IDNull;
		/// <summary>
		/// Set by the BranchNameExternal, Address, City, State, Zip and Country setters when the
		/// new value differs from the stored one. County, the phones, Fax and EIN never set it.
		/// Save reads it to blank the map-point columns and to push the address to synced
		/// warehouses.
		/// </summary>
		private bool				_bDirtyAddress			= false;
		/// <summary>
		/// Cached from the branch customer's ARCustomers row by GetDefaultBranchCustomerInfo. While
		/// it still equals IDNull, it counts as not fetched.
		/// </summary>
		private int					_lDefaultTerritoryID	= DG.DB.Utils.Basic.IDNull;
		private int					_lDefaultTechicianID	= DG.DB.Utils.Basic.IDNull;
		/// <summary>
		/// Stored as a plain int so it can be read and written as a number. The AllowQueueing
		/// property exposes it as the eDocQModule enum.
		/// </summary>
		private int					_lAllowQueueing			= 0;
		private int					_lSalesInvoiceCopies	= 0;
		private int					_lServiceInvoiceCopies	= 0;
		private int					_lContractInvoiceCopies	= 0;
		private int					_lMiscChargeInvoiceCopies = 0;
		private bool				_bAutoApproveQueue		= false;
		private bool				_bQueuePrintInvoices	= false;
		private bool				_bQueueEmailInvoices	= false;
		private bool				_bSendZeroDollarInvoices= true;
		private bool				_bSendCreditMemos		= true;
		private bool				_bSendRebillings		= true;
		private int					_lPurchaseOrderCopies	= 0;
		private bool				_bAutoApprovePOQueue	= false;
		private bool				_bQueuePrintPOOrders	= false;
		private bool				_bQueueEmailPOOrders	= false;
		private bool				_bQueueExportPOOrders	= false;
		private bool				_bSendZeroDollarPOOrders= false;
		private bool				_bSendCreditPOOrders	= false;
		private int					_lNoteID				= DG.DB.Utils.Basic.IDNull;
		private int					_lNoteFlag				= 0;
		/// <summary>
		/// Stays null until the BranchWarehouses getter first runs, unless Load(IDNull) replaces it
		/// with an empty collection.
		/// </summary>
		private CoGLBranchWarehouses	_objBranchWarehouses	= null;

		public bool				IsMainBranch			{get{return _bIsMainBranch;}}
		public int				BranchID				{get{return _lBranchID;}set{_lBranchID=value;}}
		public int				TimeZoneCodeID			{get{return _lTimeZoneCodeID;}set{_lTimeZoneCodeID=value;}}
		public int ServiceHourCodeID
		{
			// Read on demand. While the cached field still equals IDNull, each get runs the query
			// again. Once it holds a real ID, later gets return it with no database trip.
			get {
				if (_lServiceHourCodeID == DG.DB.Utils.Basic.IDNull)
				{
					// The join uses the SLACodeID stored in the database for this branch, not the
					// in-memory SLACodeID. A changed but unsaved SLA code therefore has no effect
					// here. When the query finds an ID, that value stays cached even after
					// SLACodeID is changed.
					_lServiceHourCodeID = DG.DB.Connection.GetSingleDBValueInt("SELECT s.ServiceHourCodeID FROM GLBranches b INNER JOIN SCSLACodes s ON b.SLACodeID = s.SLACodeID WHERE b.BranchID=" + _lBranchID.ToString());
				}

				return _lServiceHourCodeID;
			}
		}
		public int SLACodeID {
			get { return _iSLACodeID; }
			set { _iSLACodeID = value;}
		}

		public int DefaultPORemitBranchID
		{
			get { return _lDefaultPORemitBranchID; }
			set { _lDefaultPORemitBranchID = value; }
		}

		public int DefaultARBranchID
		{
			get { return _lDefaultARBranchID; }
			set { _lDefaultARBranchID = value; }
		}

		public int DefaultAPBranchID
		{
			get { return _lDefaultAPBranchID; }
			set { _lDefaultAPBranchID = value; }
		}

		public int CustomerID {
			get { return _lCustomerID; }
			set { _lCustomerID = value; }
		}

		public int BillCodeID {
			get { return _lBillCodeID; }
			set { _lBillCodeID = value; }
		}

		public string BranchNumber {
			get { return _sBranchNumber; }
			// Keeps at most the first 15 characters. A 20-character number keeps its first 15 and
			// a 10-character one is kept whole. Because value.Length is read, passing null throws
			// a NullReferenceException.
			set { _sBranchNumber = value.Substring(0,Math.Min(value.Length,15)); }
		}

		public string BranchName {
			get { return _sBranchName; }
			set { _sBranchName = value.Substring(0,Math.Min(value.Length,50)); }
		}

		public string BranchNameExternal {
			get { return _sBranchNameExternal; }
			// The comparison uses the value before it is cut to 50 characters. A 60-character name
			// whose first 50 characters match the stored name still sets the dirty flag, even
			// though the stored text does not change.
			set { if (value != _sBranchNameExternal)
				  {
					_bDirtyAddress = true;
				  }
				  _sBranchNameExternal = value.Substring(0,Math.Min(value.Length,50)); }
		}

		public string Remarks {
			get { return _sRemarks; }
			// The limit is 255 characters, using the same first-N-characters rule as BranchNumber
			// and BranchName.
			set { _sRemarks = value.Substring(0,Math.Min(value.Length,255)); }
		}

		public bool	Active {
			get { return _bActive; }
			set { _bActive = value; }
		}

		public int DefaultWarehouseID {
			get { return _lDefaultWarehouseID; }
			set { _lDefaultWarehouseID = value; }
		}

		public int PreAssemblyWarehouseID {
			get { return _lPreAssemblyWarehouseID; }
			set { _lPreAssemblyWarehouseID = value; }
		}

		public int PostAssemblyWarehouseID {
			get { return _lPostAssemblyWarehouseID; }
			set { _lPostAssemblyWarehouseID = value; }
		}

		public int DropShipWarehouseID {
			get { return _lDropShipWarehouseID; }
			set { _lDropShipWarehouseID = value; }
		}

		public int ReturnsWarehouseID {
			get { return _lReturnsWarehouseID; }
			set { _lReturnsWarehouseID = value; }
		}

		public int ReturnsUVWarehouseID {
			get { return _lReturnsUVWarehouseID; }
			set { _lReturnsUVWarehouseID = value; }
		}

		public int RTVWarehouseID {
			get { return _lRTVWarehouseID; }
			set { _lRTVWarehouseID = value; }
		}

		public int DisposalWarehouseID {
			get { return _lDisposalWarehouseID; }
			set { _lDisposalWarehouseID = value; }
		}

		public int RptLogoID {
			get { return _lRptLogoID; }
			set { _lRptLogoID = value; }
		}

		public int RptMsgID {
			get { return _lRptMsgID; }
			set { _lRptMsgID = value; }
		}

		public bool RptShowHeader {
			get { return _bRptShowHeader; }
			set { _bRptShowHeader = value; }
		}

		public bool RptShowFooter {
			get { return _bRptShowFooter; }
			set { _bRptShowFooter = value; }
		}

		public string Address {
			get { return _strAddress; }
			// No length limit is applied here, unlike the name setters. Only a differing value
			// sets the dirty flag, so assigning the current value again leaves it alone.
			set { if (value != _strAddress) 
				  {
					  _bDirtyAddress = true;
				  } 
				  _strAddress = value; 
			}
		}

		public string City {
			get { return _strCity; }
			set { if (value != _strCity) 
				  {
					  _bDirtyAddress = true;
				  } 
				  _strCity = value; 
			}
		}

		public string State {
			get { return _strState; }
			set { if (value != _strState) 
				  {
					  _bDirtyAddress = true;
				  } 
				  _strState = value; 
			}
		}

		public string Zip {
			get { return _strZip; }
			set { if (value != _strZip) 
			      {
					_bDirtyAddress = true; 
			      }
				  _strZip = value; 
			}
		}

		public string County {
			get { return _strCounty; }
			// Leaves _bDirtyAddress untouched. A change made only to County does not blank the
			// map-point columns or update synced warehouses. It still reaches ARCustomers, because
			// that sync does not depend on the flag.
			set { _strCounty = value; }
		}
	
		public string Country {
			get { return _strCountry; }
			set { if (value != _strCountry) 
				  {
					  _bDirtyAddress = true;
				  } 
				  _strCountry = value; 
			}
		}

		public string Phone1 {
			get { return _strPhone1; }
			set { _strPhone1 = value; }
		}

		public CoGLBranchWarehouses BranchWarehouses {
			// Builds the collection on first access. For a saved branch it loads the existing
			// rows. For an unsaved one (BranchID is IDNull) it stays empty. Later calls return the
			// same instance, so edits made through it are the ones Save sees.
			get { if (_objBranchWarehouses == null)
			      {
				      _objBranchWarehouses = new CoGLBranchWarehouses();
				
		              if (_lBranchID != DG.DB.Utils.Basic.IDNull)
		              {
			              _objBranchWarehouses.Load(_lBranchID);
		              }
				
			      }
				  return _objBranchWarehouses; 
			}
		}

		public string Phone2 {
			get { return _strPhone2; }
			set { _strPhone2 = value; }
		}


		public string Fax {
			get { return _strFax; }
			set { _strFax = value; }
		}

		public string EIN {
			get { return _strEIN; }
			set { _strEIN = value; }
		}

		public DG.Utils.Consts.eDocQModule AllowQueueing {
			// Casts the stored int to the enum without checking it. A database value that matches
			// no eDocQModule member still comes back as that number.
			get { return ((DG.Utils.Consts.eDocQModule)_lAllowQueueing); }
			set { _lAllowQueueing = (int)value; }
		}

		public int SalesInvoiceCopies {
			get { return _lSalesInvoiceCopies; }
			set { _lSalesInvoiceCopies = value; }
		}

		public int ServiceInvoiceCopies {
			get { return _lServiceInvoiceCopies; }
			set { _lServiceInvoiceCopies = value; }
		}

		public int ContractInvoiceCopies {
			get { return _lContractInvoiceCopies; }
			set { _lContractInvoiceCopies = value; }
		}

		public int MiscChargeInvoiceCopies {
			get { return _lMiscChargeInvoiceCopies; }
			set { _lMiscChargeInvoiceCopies = value; }
		}

		public bool AutoApproveQueue {
			get { return _bAutoApproveQueue; }
			set { _bAutoApproveQueue = value; }
		}

		public bool QueuePrintInvoices {
			get { return _bQueuePrintInvoices; }
			set { _bQueuePrintInvoices = value; }
		}

		public bool QueueEmailInvoices {
			get { return _bQueueEmailInvoices; }
			set { _bQueueEmailInvoices = value; }
		}

		public bool SendZeroDollarInvoices {
			get { return _bSendZeroDollarInvoices; }
			set { _bSendZeroDollarInvoices = value; }
		}

		public bool SendCreditMemos {
			get { return _bSendCreditMemos; }
			set { _bSendCreditMemos = value; }
		}

		public bool SendRebillings {
			get { return _bSendRebillings; }
			set { _bSendRebillings = value; }
		}

		public int PurchaseOrderCopies {
			get { return _lPurchaseOrderCopies; }
			set { _lPurchaseOrderCopies = value; }
		}

		public bool AutoApprovePOQueue {
			get { return _bAutoApprovePOQueue; }
			set { _bAutoApprovePOQueue = value; }
		}

		public bool QueuePrintPOOrders {
			get { return _bQueuePrintPOOrders; }
			set { _bQueuePrintPOOrders = value; }
		}

		public bool QueueEmailPOOrders {
			get { return _bQueueEmailPOOrders; }
			set { _bQueueEmailPOOrders = value; }
		}

		public bool QueueExportPOOrders {
			get { return _bQueueExportPOOrders; }
			set { _bQueueExportPOOrders = value; }
		}

		public bool SendZeroDollarPOOrders {
			get { return _bSendZeroDollarPOOrders; }
			set { _bSendZeroDollarPOOrders = value; }
		}

		public bool SendCreditPOOrders {
			get { return _bSendCreditPOOrders; }
			set { _bSendCreditPOOrders = value; }
		}

		public int NoteID {
			get { return _lNoteID; }
			set {_lNoteID = value;}
		}

		public int NoteFlag {
			get { return _lNoteFlag; }
			set {_lNoteFlag = value;}
		}

		public int DefaultTerritoryID {
			// No setter. The value comes from the linked customer the first time it is needed, and
			// only when a customer is set. With no customer it stays IDNull and no query runs.
			get {if (_lDefaultTerritoryID == DG.DB.Utils.Basic.IDNull && _lCustomerID != DG.DB.Utils.Basic.IDNull)
			     {
				     GetDefaultBranchCustomerInfo();
			     }
				return _lDefaultTerritoryID;
			}
		}	

		public int DefaultTechnicianID {
			// Shares GetDefaultBranchCustomerInfo with DefaultTerritoryID. Whichever of the two is
			// read first fills both fields.
			get {if (_lDefaultTechicianID == DG.DB.Utils.Basic.IDNull && _lCustomerID != DG.DB.Utils.Basic.IDNull)
			     {
				     GetDefaultBranchCustomerInfo();
			     }
				return _lDefaultTechicianID;
			}
		}

		/// <summary>
		/// Reads TechnicianID and TerritoryID from the branch customer's ARCustomers row in one
		/// query. If no row comes back, both fields keep their current values. A getter that still
		/// sees IDNull will then query again on its next call.
		/// </summary>
		private void GetDefaultBranchCustomerInfo()
		{
			DG.DB.Results rsResults			= null;

			if (_lCustomerID != DG.DB.Utils.Basic.IDNull)
			{
				if (DG.DB.Connection.GetResults("SELECT TechnicianID, TerritoryID FROM ARCustomers WHERE CustomerID = " + _lCustomerID.ToString(), out rsResults))
				{
					_lDefaultTechicianID = rsResults.NZFieldValueInt("TechnicianID");				
					_lDefaultTerritoryID = rsResults.NZFieldValueInt("TerritoryID");
				}
				
				// Runs whether or not GetResults found a row, so the result set is closed on both
				// paths.
				DG.DB.Connection.CloseResults(rsResults);
				rsResults = null;
			}
		}
	#endregion
		
		/// <summary>
		/// ID equal to IDNull resets this object to the defaults of a new, unsaved branch and
		/// returns without touching the database. Any other ID loads that row from GLBranches. The
		/// address fields are written to their backing fields directly, so loading does not set
		/// _bDirtyAddress the way the setters would.
		/// </summary>
		public void Load(int ID)
		{
			DG.DB.Results rs = null;
			string sQuery;

			//Custom code for added to blank record
			if (ID == DG.DB.Utils.Basic.IDNull)
			{
				//Fill in defaults for the data members of the object...
				_lBranchID				= DG.DB.Utils.Basic.IDNull;
				// Some defaults go through properties and others straight to fields. Each property
				// used here is a plain setter or a truncating one, so the result is the same
				// either way. _sBranchNameExternal and the address fields are assigned directly,
				// where the property setters could set the dirty flag when the old value was not
				// empty.
				DefaultARBranchID		= DG.DB.Utils.Basic.IDNull;
				DefaultAPBranchID		= DG.DB.Utils.Basic.IDNull;
				DefaultPORemitBranchID	= DG.DB.Utils.Basic.IDNull;
				_lCustomerID			= DG.DB.Utils.Basic.IDNull;
				_lOrigCustomerID		= DG.DB.Utils.Basic.IDNull;
				BranchNumber			= "";
				_sBranchNameExternal	= "";
				BranchName				= "";
				_strAddress				= "";
				_strCity				= "";
				_strState				= "";
				_strZip					= "";
				_strCounty				= "";
				_strCountry				= "";
				_strPhone1				= "";
				_strPhone2				= "";
				_strFax					= "";
				_strEIN					= "";
				Remarks					= "";
				Active					= true;
				_bIsMainBranch			= false;
				_lDefaultWarehouseID	= DG.DB.Utils.Basic.IDNull;
				_lPreAssemblyWarehouseID= DG.DB.Utils.Basic.IDNull;
				_lPostAssemblyWarehouseID= DG.DB.Utils.Basic.IDNull;
				_lDropShipWarehouseID	= DG.DB.Utils.Basic.IDNull;
				RptLogoID				= DG.DB.Utils.Basic.IDNull;
				RptMsgID				= DG.DB.Utils.Basic.IDNull;
				RptShowHeader			= false;
				RptShowFooter			= false;
				TimeZoneCodeID			= DG.DB.Utils.Basic.IDNull;
				SLACodeID               = DG.DB.Utils.Basic.IDNull;
				_lBillCodeID			= DG.DB.Utils.Basic.IDNull;
				_lAllowQueueing			= 0;
				_lSalesInvoiceCopies	= 0;
				_lServiceInvoiceCopies	= 0;
				_lContractInvoiceCopies	= 0;
				_lMiscChargeInvoiceCopies = 0;
				_bAutoApproveQueue		= false;
				_bQueuePrintInvoices	= false;
				_bQueueEmailInvoices	= false;
				_bSendZeroDollarInvoices= true;
				_bSendCreditMemos		= true;
				_bSendRebillings		= true;
				_lPurchaseOrderCopies	= 0;
				_bAutoApprovePOQueue	= false;
				_bQueuePrintPOOrders	= false;
				_bQueueEmailPOOrders	= false;
				_bQueueExportPOOrders	= false;
				_bSendZeroDollarPOOrders= false;
				_bSendCreditPOOrders	= false;
				_lNoteID				= DG.DB.Utils.Basic.IDNull;
				_lNoteFlag				= 0;
				// A fresh empty collection, so the BranchWarehouses getter will not try to load
				// children for this unsaved record.
				_objBranchWarehouses	= new CoGLBranchWarehouses();

				return;
			}
			
			try
			{
				// The integer ID is concatenated into the SQL text, so no parameter is needed for
				// it.
				sQuery = "SELECT * FROM GLBranches WHERE BranchID = " + ID.ToString();
	
				// When no row matches, every field keeps the value it had before the call,
				// including _lBranchID.
				if (DG.DB.Connection.GetResults(sQuery, out rs))
				{
					_lBranchID				= rs.FieldValueInt("BranchID");
					DefaultARBranchID		= rs.FieldValueID("DefaultARBranchID");
					DefaultAPBranchID		= rs.FieldValueID("DefaultAPBranchID");
					DefaultPORemitBranchID	= rs.FieldValueID("DefaultPORemitBranchID");
					_lCustomerID			= rs.NZFieldValueID("CustomerID");
					// Captured here so that Save can later tell whether the branch was moved to a
					// different customer.
					_lOrigCustomerID		= _lCustomerID;
					BranchNumber			= rs.FieldValueString("BranchNumber");
					BranchName				= rs.FieldValueString("BranchName");
					_sBranchNameExternal	= rs.FieldValueString("BranchNameExternal");
					Remarks					= rs.FieldValueString("Remarks");
					_strAddress				= rs.NZFieldValueString("Address");
					_strCity				= rs.NZFieldValueString("City");
					_strState				= rs.NZFieldValueString("State");
					_strZip					= rs.NZFieldValueString("Zip");
					_strCounty				= rs.NZFieldValueString("County");
					_strCountry				= rs.NZFieldValueString("Country");
					_strPhone1				= rs.NZFieldValueString("Phone1");
					_strPhone2				= rs.NZFieldValueString("Phone2");
					_strFax					= rs.NZFieldValueString("Fax");
					_strEIN					= rs.NZFieldValueString("EIN");
					Active					= rs.FieldValueBool("Active");
					_bIsMainBranch			= rs.FieldValueBool("MainBranch");
					_lDefaultWarehouseID	= rs.NZFieldValueID("DefaultWarehouseID");
					_lPreAssemblyWarehouseID= rs.NZFieldValueID("PreAssemblyWarehouseID");
					_lPostAssemblyWarehouseID= rs.NZFieldValueID("PostAssemblyWarehouseID");
					_lDropShipWarehouseID	= rs.NZFieldValueID("DropShipWarehouseID");
					_lReturnsWarehouseID	= rs.NZFieldValueID("ReturnsWarehouseID");
					_lReturnsUVWarehouseID	= rs.NZFieldValueID("ReturnsUVWarehouseID");
					_lRTVWarehouseID		= rs.NZFieldValueID("RTVWarehouseID");
					_lDisposalWarehouseID	= rs.NZFieldValueID("DisposalWarehouseID");
					RptLogoID				= rs.NZFieldValueID("rptLogoID");
					RptMsgID				= rs.NZFieldValueID("rptMsgID");
					RptShowHeader			= rs.FieldValueBool("rptShowHeader");
					RptShowFooter			= rs.FieldValueBool("rptShowFooter");
					TimeZoneCodeID			= rs.NZFieldValueID("TimeZoneCodeID");
					SLACodeID               = rs.FieldValueID("SLACodeID");
					_lBillCodeID			= rs.NZFieldValueID("BillCodeID");
					
					_lAllowQueueing			= rs.FieldValueInt("AllowQueueing");
					_lSalesInvoiceCopies	= rs.FieldValueInt("SalesInvoiceCopies");
					_lServiceInvoiceCopies	= rs.FieldValueInt("ServiceInvoiceCopies");
					_lContractInvoiceCopies	= rs.FieldValueInt("ContractInvoiceCopies");
					_lMiscChargeInvoiceCopies = rs.FieldValueInt("MiscChargeInvoiceCopies");
					_bAutoApproveQueue		= rs.FieldValueBool("AutoApproveQueue");
					_bQueuePrintInvoices	= rs.FieldValueBool("QueuePrintInvoices");
					_bQueueEmailInvoices	= rs.FieldValueBool("QueueEmailInvoices");
					_bSendZeroDollarInvoices= rs.FieldValueBool("SendZeroDollarInvoices");
					_bSendCreditMemos		= rs.FieldValueBool("SendCreditMemos");
					_bSendRebillings		= rs.FieldValueBool("SendRebillings");
					_lPurchaseOrderCopies	= rs.FieldValueInt("PurchaseOrderCopies");
					_bAutoApprovePOQueue	= rs.FieldValueBool("AutoApprovePOQueue");
					_bQueuePrintPOOrders	= rs.FieldValueBool("QueuePrintPOOrders");
					_bQueueEmailPOOrders	= rs.FieldValueBool("QueueEmailPOOrders");
					_bQueueExportPOOrders	= rs.FieldValueBool("QueueExportPOOrders");
					_bSendZeroDollarPOOrders	= rs.FieldValueBool("SendZeroDollarPOOrders");
					_bSendCreditPOOrders	= rs.FieldValueBool("SendCreditPOOrders");
					_lNoteID				= rs.NZFieldValueID("NoteID");
					_lNoteFlag				= rs.FieldValueInt("NoteFlag");
				}
			}
			finally
			{
				// Closes the result set even if reading a column throws partway through.
				DG.DB.Connection.CloseResults(rs);
			}
		}

		/// <summary>
		/// Inserts or updates the branch, replaces its branch-warehouse rows when they changed, and
		/// runs follow-up syncs, all inside one "GLBranch" transaction. Returns the branch ID. For
		/// a new record, that is the key created by the insert.
		/// </summary>
		public int Save()
		{
			DG.DB.SQLStatement	SQLStatement;
			bool			    bWithinTransaction		= false;
			int				    lBranchID				= DG.DB.Utils.Basic.IDNull;

			try
			{
				SQLStatement = new DG.DB.SQLStatement();
				// Reset points the statement at a table and clears its columns. The same
				// SQLStatement object is reused later for each follow-up table.
				SQLStatement.Reset("GLBranches");

				SQLStatement.addString("BranchNumber",			_sBranchNumber);
				SQLStatement.addString("BranchName",			_sBranchName);
				SQLStatement.addString("BranchNameExternal",	_sBranchNameExternal);
				SQLStatement.addString("Remarks",				_sRemarks);
				SQLStatement.addString("Address",				_strAddress);
				SQLStatement.addString("City",					_strCity);
				SQLStatement.addString("State",					_strState);
				SQLStatement.addString("Zip",					_strZip);
				SQLStatement.addString("Country",				_strCountry);
				SQLStatement.addString("County",				_strCounty);

				//Clear out the MAP POINT element in case of this information
				//has changed.
				if (_bDirtyAddress)
				{
					// Blank map-point values replace the stored ones whenever any flagged address
					// field changed in this object's lifetime.
					SQLStatement.addString("Address_MapPoint",			"");
					SQLStatement.addString("City_MapPoint",				"");
					SQLStatement.addString("State_MapPoint",			"");
					SQLStatement.addString("Zip_MapPoint",				"");
				}

				SQLStatement.addString("Phone1",				_strPhone1);
				SQLStatement.addString("Phone2",				_strPhone2);
				SQLStatement.addString("Fax",					_strFax);
				SQLStatement.addString("EIN",					_strEIN);

				SQLStatement.addZNInt("BillCodeID",				_lBillCodeID);
				SQLStatement.addZNInt("CustomerID",				CustomerID);
				SQLStatement.addBool("Active",					Active);

				SQLStatement.addZNInt("DefaultWarehouseID",		DefaultWarehouseID);
				SQLStatement.addZNInt("PreAssemblyWarehouseID",	PreAssemblyWarehouseID);
				SQLStatement.addZNInt("PostAssemblyWarehouseID",PostAssemblyWarehouseID);
				SQLStatement.addZNInt("DropShipWarehouseID",	DropShipWarehouseID);
				SQLStatement.addZNInt("ReturnsWarehouseID",	    ReturnsWarehouseID);
				SQLStatement.addZNInt("ReturnsUVWarehouseID",	ReturnsUVWarehouseID);
				SQLStatement.addZNInt("RTVWarehouseID",         RTVWarehouseID);
				SQLStatement.addZNInt("DisposalWarehouseID",	DisposalWarehouseID);
				SQLStatement.addInt("DefaultARBranchID",		DefaultARBranchID);
				SQLStatement.addInt("DefaultAPBranchID",		DefaultAPBranchID);
				SQLStatement.addInt("DefaultPORemitBranchID",	DefaultPORemitBranchID);

				SQLStatement.addZNInt("rptLogoID",				RptLogoID);
				SQLStatement.addZNInt("rptMsgID",				RptMsgID);

				SQLStatement.addBool("rptShowHeader",			RptShowHeader);
				SQLStatement.addBool("rptShowFooter",			RptShowFooter);
				SQLStatement.addZNInt("TimeZoneCodeID",			TimeZoneCodeID);
				SQLStatement.addZNInt("SLACodeID",			    SLACodeID);

				SQLStatement.addInt("AllowQueueing",			_lAllowQueueing);
				SQLStatement.addInt("SalesInvoiceCopies",		_lSalesInvoiceCopies);
				SQLStatement.addInt("ServiceInvoiceCopies",		_lServiceInvoiceCopies);
				SQLStatement.addInt("ContractInvoiceCopies",	_lContractInvoiceCopies);
				SQLStatement.addInt("MiscChargeInvoiceCopies",	_lMiscChargeInvoiceCopies);
				SQLStatement.addBool("AutoApproveQueue",		_bAutoApproveQueue);
				SQLStatement.addBool("QueuePrintInvoices",		_bQueuePrintInvoices);
				SQLStatement.addBool("QueueEmailInvoices",		_bQueueEmailInvoices);
				SQLStatement.addBool("SendZeroDollarInvoices",	_bSendZeroDollarInvoices);
				SQLStatement.addBool("SendCreditMemos",			_bSendCreditMemos);
				SQLStatement.addBool("SendRebillings",			_bSendRebillings);
				SQLStatement.addInt("PurchaseOrderCopies",		_lPurchaseOrderCopies);
				SQLStatement.addBool("AutoApprovePOQueue",		_bAutoApprovePOQueue);
				SQLStatement.addBool("QueuePrintPOOrders",		_bQueuePrintPOOrders);
				SQLStatement.addBool("QueueEmailPOOrders",		_bQueueEmailPOOrders);
				SQLStatement.addBool("QueueExportPOOrders",		_bQueueExportPOOrders);
				SQLStatement.addBool("SendZeroDollarPOOrders",	_bSendZeroDollarPOOrders);
				SQLStatement.addBool("SendCreditPOOrders",		_bSendCreditPOOrders);

				SQLStatement.addZNInt("NoteID",					_lNoteID);

				SQLStatement.addString("UpdatorID",                     DG.Environment.Common.AppUserName);
				
				// Begins only after the GLBranches column list is fully built, so an exception
				// while building it leaves no open transaction.
				DG.DB.Connection.BeginTrans("GLBranch", ref bWithinTransaction);
				
				if (_lBranchID == DG.DB.Utils.Basic.IDNull)
				{
					// NoteFlag and CreatorID are written only on insert. An update leaves the
					// stored values as they are.
					SQLStatement.addInt("NoteFlag",				_lNoteFlag);
					SQLStatement.addString("CreatorID",			DG.Environment.Common.AppUserName);
					// The value returned by ExecuteStatement for the insert becomes the new branch
					// key. It is used for the warehouse children and the self-referencing defaults
					// below.
					lBranchID = DG.DB.Connection.ExecuteStatement(SQLStatement);
				}
				else
				{
					lBranchID = _lBranchID;
					// LastUpdate is set with the database server's GETDATE() as a prepared
					// expression, not a value from the client.
					SQLStatement.addPreparedString("LastUpdate", "GETDATE()");

					SQLStatement.Where.Append("BranchID = [@BranchID]");
					SQLStatement.Where.addInt("@BranchID", lBranchID);
					DG.DB.Connection.ExecuteStatement(SQLStatement, DG.DB.SQLStatement.StatementType.assUpdate);
				}

				// The children are replaced wholesale. Every branch-warehouse row for the branch
				// is deleted, then each item in the collection is saved with lBranchID stamped on
				// it, which gives children of a new branch the new key. When the collection is not
				// dirty, the rows are left untouched.
				if (BranchWarehouses.IsDirty)
				{
					CoGLBranchWarehouses.Delete(lBranchID);

					for (int i = 0; i < BranchWarehouses.Count; i++)
					{
						BranchWarehouses[i].BranchID = lBranchID;
						BranchWarehouses[i].Save();
					}
				}

				// Still IDNull for a new record, because _lBranchID only takes the new key after
				// the commit. This test therefore separates inserts from updates in the same way
				// as the earlier one.
				if (_lBranchID == DG.DB.Utils.Basic.IDNull)
				{
					//New Record...
							
					//Check if the associted DefaultAPBranch or DefaultARBranch are null, which need to be populated. 
				
					if (_lDefaultAPBranchID == DG.DB.Utils.Basic.IDNull || _lDefaultARBranchID == DG.DB.Utils.Basic.IDNull || _lDefaultPORemitBranchID == DG.DB.Utils.Basic.IDNull)
					{
						// A second update on the new row. Any of the default AR, AP or PO remit
						// branch IDs left unset point back at the branch itself. For example, a
						// new branch with key 42 and no AR default gets DefaultARBranchID 42 in
						// the database.
						SQLStatement.Reset("GLBranches");

						if (DefaultARBranchID == DG.DB.Utils.Basic.IDNull)
						{
							SQLStatement.addInt("DefaultARBranchID", lBranchID);
						}

						if (DefaultAPBranchID == DG.DB.Utils.Basic.IDNull)
						{
							SQLStatement.addInt("DefaultAPBranchID", lBranchID);
						}
						
						if (DefaultPORemitBranchID == DG.DB.Utils.Basic.IDNull)
						{
							SQLStatement.addInt("DefaultPORemitBranchID", lBranchID);
						}

						SQLStatement.Where.Append("BranchID = [@BranchID]");
						SQLStatement.Where.addInt("@BranchID", lBranchID);
						DG.DB.Connection.ExecuteStatement(SQLStatement, DG.DB.SQLStatement.StatementType.assUpdate);
					}

					//Add the new branch to the GLBalanceSheetValues table
					if (!CoConnection.Instance.GL.BalanceSheetGroups.ShowMultipleBalanceSheetGroups)
					{
						// Runs only when the program is not set up for multiple balance sheet
						// groups. In that case, the new branch is added to the main group across
						// all divisions.
						CoConnection.Instance.GL.BalanceSheetGroups.MainBalanceSheetGroup_obj.AddNewBranchWithAllDivisions(lBranchID);
					}

				}
				else
				{
					// if the address information has changed then update the ship to address of 
					// the Warehouse that is tied to this branch.
					
					if (_bDirtyAddress)
					{
					    // Pushes the external name and address onto warehouses of this branch that
					    // opted to sync with the branch as their address source. Phones and County
					    // are not part of this sync.
					    SQLStatement.Reset("ICWarehouses");
						SQLStatement.addString("NameExternal",			_sBranchNameExternal);
						SQLStatement.addString("Address",				_strAddress);
						SQLStatement.addString("City",					_strCity);
						SQLStatement.addString("State",					_strState);
						SQLStatement.addString("Zip",					_strZip);
						SQLStatement.addString("Country",				_strCountry);

						// The enum value is cast to int and written into the WHERE text as a
						// number, while the branch ID goes in as a parameter.
						SQLStatement.Where.Append("BranchID = [@BranchID] AND SyncAddress = 1 AND SyncAddressSource = " + ((int)CoSH_Constants.WarehouseAddressSource.Branch).ToString());
						SQLStatement.Where.addInt("@BranchID", lBranchID);
						DG.DB.Connection.ExecuteStatement(SQLStatement, DG.DB.SQLStatement.StatementType.assUpdate);
					}

					//Update the customer record
					//to keep everything in sync
					
					if (_lCustomerID != DG.DB.Utils.Basic.IDNull)
					{					

						// Runs on every update of a branch that has a customer, whether or not the
						// address changed. It copies the name, address, phones, Fax and EIN onto
						// that customer and marks it as a company customer.
						SQLStatement.Reset("ARCustomers");
						SQLStatement.addString("CustomerName",			_sBranchNameExternal);
						SQLStatement.addString("Address",				_strAddress);
						SQLStatement.addString("City",					_strCity);
						SQLStatement.addString("State",					_strState);
						SQLStatement.addString("Zip",					_strZip);
						SQLStatement.addString("Country",				_strCountry);
						SQLStatement.addString("County",				_strCounty);
						SQLStatement.addString("Phone1",				_strPhone1);
						SQLStatement.addString("Phone2",				_strPhone2);
						SQLStatement.addString("Fax",					_strFax);
						SQLStatement.addString("EIN",					_strEIN);
						SQLStatement.addBool("CompanyCustomer",			true);
						SQLStatement.Where.Append("CustomerID = [@CustomerID]");
						SQLStatement.Where.addInt("@CustomerID", _lCustomerID);
						DG.DB.Connection.ExecuteStatement(SQLStatement, DG.DB.SQLStatement.StatementType.assUpdate);

						//Update the ServiceCenter module to sync the end users
						CoAddress objAddress	= new CoAddress();
						objAddress.Name			= _sBranchNameExternal;
						objAddress.Attention	= "";
						objAddress.Street		= _strAddress;
						objAddress.City			= _strCity;
						objAddress.State		= _strState;
						objAddress.Zip			= _strZip;
						objAddress.Country		= _strCountry;

						// Sends the same name and address, with an empty attention line, to the
						// service center routine for this customer's equipment.
						DG.EA.BL.SCLists.SC_UpdateEquipmentAddresses(_lCustomerID, objAddress);
					
						//Now sync the service center contracts that have been tagged to sync
						SQLStatement.Reset("SCContracts");
						// Only contracts that bill this customer and have SyncBillToAddress set
						// get the new bill-to address.
						SQLStatement.addString("BillToAddress",			_strAddress);
						SQLStatement.addString("BillToCity",			_strCity);
						SQLStatement.addString("BillToState",			_strState);
						SQLStatement.addString("BillToZip",				_strZip);
						SQLStatement.addString("BillToCountry",			_strCountry);
						SQLStatement.Where.Append("BillToID = [@CustomerID] AND SyncBillToAddress = 1 ");
						SQLStatement.Where.addInt("@CustomerID", _lCustomerID);
						DG.DB.Connection.ExecuteStatement(SQLStatement, DG.DB.SQLStatement.StatementType.assUpdate);

						SQLStatement.Reset("SCContracts");
						// Same sync for the overage bill-to columns. It is gated by the same
						// SyncBillToAddress flag, but matches on OvgBillToID.
						SQLStatement.addString("OvgBillToAddress",		_strAddress);
						SQLStatement.addString("OvgBillToCity",			_strCity);
						SQLStatement.addString("OvgBillToState",		_strState);
						SQLStatement.addString("OvgBillToZip",			_strZip);
						SQLStatement.addString("OvgBillToCountry",		_strCountry);
						SQLStatement.Where.Append("OvgBillToID = [@CustomerID] AND SyncBillToAddress = 1 ");
						SQLStatement.Where.addInt("@CustomerID", _lCustomerID);
						DG.DB.Connection.ExecuteStatement(SQLStatement, DG.DB.SQLStatement.StatementType.assUpdate);

						SQLStatement.Reset("SCContractDetails");
						// Contract detail lines whose location is this customer, and that have
						// SyncLocationAddress set, get the new address.
						SQLStatement.addString("Address",				_strAddress);
						SQLStatement.addString("City",					_strCity);
						SQLStatement.addString("State",					_strState);
						SQLStatement.addString("Zip",					_strZip);
						SQLStatement.addString("Country",				_strCountry);
						SQLStatement.Where.Append("LocationID = [@CustomerID] AND SyncLocationAddress = 1 ");
						SQLStatement.Where.addInt("@CustomerID", _lCustomerID);
						DG.DB.Connection.ExecuteStatement(SQLStatement, DG.DB.SQLStatement.StatementType.assUpdate);
					}

					//The member customer ids are different and the original customer id is not zero
					//which sets compcustomer to 0
					if (_lOrigCustomerID != _lCustomerID && _lOrigCustomerID != DG.DB.Utils.Basic.IDNull)
					{
						// Runs when the branch moved away from a customer it had at load time,
						// clearing that old customer's CompanyCustomer flag. A branch that had no
						// customer at load time skips this step.
						SQLStatement.Reset("ARCustomers");
						SQLStatement.addBool("CompanyCustomer",			false);
						SQLStatement.Where.Append("CustomerID = [@CustomerID]");
						SQLStatement.Where.addInt("@CustomerID", _lOrigCustomerID);
						DG.DB.Connection.ExecuteStatement(SQLStatement, DG.DB.SQLStatement.StatementType.assUpdate);
					}
				}

				// The flag is passed by ref, so the finally block below sees its state after the
				// commit.
				DG.DB.Connection.CommitTrans("GLBranch", ref bWithinTransaction);

				// Assigned only after the commit. If anything failed before this point, the object
				// still counts as unsaved, and the next Save tries another insert.
				if (_lBranchID == DG.DB.Utils.Basic.IDNull)
				{
					//Since this is a new record assign the autokey to the objects ID
					_lBranchID = lBranchID;
				}

				return _lBranchID;
			}
			finally
			{
				if (bWithinTransaction)   //If within a transaction, error occured, rollback db changes.
				{
					DG.DB.Connection.RollbackTrans("GLBranch", bWithinTransaction);
				}
			}
		}

		/// <summary>
		/// Static, so no loaded object is needed. The branch-warehouse rows are deleted before the
		/// GLBranches row, and both deletes share the "DeleteBranch" transaction, so neither
		/// happens without the other.
		/// </summary>
		public static void Delete(int lBranchID)
		{
			bool bWithinTrans				= false;
			string sSQL						= string.Empty;
			
			try
			{
				DG.DB.Connection.BeginTrans("DeleteBranch", ref bWithinTrans);

				CoGLBranchWarehouses.Delete(lBranchID);

				// The integer ID is concatenated into the statement text. No follow-up syncs run
				// for customers, warehouses or contracts.
				sSQL = "DELETE FROM GLBranches WHERE BranchID = " + lBranchID.ToString() + "; ";
				DG.DB.Connection.Execute(sSQL); 
				
				DG.DB.Connection.CommitTrans("DeleteBranch", ref bWithinTrans);
			}
			finally
			{
				if (bWithinTrans)
				{
					DG.DB.Connection.RollbackTrans("DeleteBranch", bWithinTrans);
				}
			}
		}

		/// <summary>
		/// Finds a branch's key from its branch number. Returns IDNull when no row matches.
		/// </summary>
		public static int GetIDForNumber(string sBranchNumber)
		{
			DG.DB.Results rs = null;

			try
			{
				DG.DB.SQLString sCmd = new DG.DB.SQLString();
				// The branch number is bound as a parameter rather than concatenated, unlike the
				// integer-keyed queries in this class.
				sCmd.Append(" SELECT BranchID FROM GLBranches WHERE BranchNumber = [@BranchNumber]");
				sCmd.addString("@BranchNumber", sBranchNumber);

				if (DG.DB.Connection.ExecuteSQLStringWithRs(sCmd, out rs))
				{
					// Reads BranchID from the row the result set is positioned on. If several
					// branches share the number, only that one row's ID is returned.
					return rs.FieldValueInt("BranchID");
				}
				else
				{
					return DG.DB.Utils.Basic.IDNull;
				}
			}
			finally
			{
				DG.DB.Connection.CloseResults(rs);
			}
		}

		/// <summary>
		/// Leaves every field at its declared initializer. Active, SendZeroDollarInvoices,
		/// SendCreditMemos and SendRebillings start true. IDs start at IDNull and strings start
		/// empty, so a new object behaves as an unsaved branch until Load or Save changes it.
		/// </summary>
		public CoGLBranch()
		{
		}
	}
}
