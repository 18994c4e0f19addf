using System;
using System.Data.SqlClient;
using DG.Exceptions;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;

namespace DG.EA.BL
{
	  /// <summary>
		/// A 'Purchase Order Shipment Note' is generated from a 'Purchase Order' to track the shipment of inventory items from a vendor.
		/// The purpose of the shipments document is to allow the functional department generate an internal document that will allow Purchase Order receiving personnel to inspect
		///   and post the inventory received from the vendor once the goods have been delivered to the company.  Goods will not be updated in the system unless a shipment note
		///   is generated from the order.
		/// </summary>
		[System.Runtime.InteropServices.ProgId("CoPOShip_NET.CoPOShip")]
		public class CoPOShip 
		{
			private const string ME_NAME					= "CoPOShip";
			#region Private Members.
			/// <summary>The ShipmentNumber is the system generated number of each shipment from a purchase order.</summary>
			private string _strShipmentNumber				= string.Empty;
			/// <summary>The ShipmentID is a sequential number that is used as the primary key into the database table for this object.</summary>
			private int _lngShipmentID						= 0;
			/// <summary>The date that the shipment was recorded into the system.</summary>
			private DateTime _dtmTransDate					= Basic.DateNull;
			/// <summary>The date that the shipment was arrived into the system.</summary>
			private DateTime _dtmEstDeliveryDate			= Basic.DateNull;
			private DateTime _dtmDeliveryDate				= Basic.DateNull;
			/// <summary>This is the datePeriod identifing the date that the entry is being recorded into the system.  This is used by the system for batch entry.</summary>
			private int _lngDatePeriod						= 0;
			/// <summary>This is the accounting period identifing the date that the entry is being recorded into the system.  This is used by the system for batch entry.</summary>
			private int _lngPeriod							= 0;
			/// <summary>This is a description of the shipment into the system.</summary>
			private	string _strDescription					= string.Empty;
			/// <summary>This is the name of the company to which the order was sent.</summary>
			private string _strShipToName					= string.Empty;
			/// <summary>This is the person to whom the order was sent.</summary>
			private string _strShipToAttn					= string.Empty;
			/// <summary>This is the street address where the order was shipped.</summary>
			private string _strShipToAddress				= string.Empty;
			/// <summary>This is the city where the order was shipped.</summary>
			private string _strShipToCity					= string.Empty;
			/// <summary>This is the state where the order was shipped.</summary>
			private string _strShipToState					= string.Empty;
			/// <summary>This is the zip code to which the order was shipped.</summary>
			private string _strShipToZip						= string.Empty;
			/// <summary>This is the country where the order was shipped.</summary>
			private string _strShipToCountry				= string.Empty;
			/// <summary>This is the ID of the PO order from which this shipment was created.</summary>
			private int _lngPOID							= 0;
			/// <summary>This is the shipment method by which the order was shipped.</summary>
			private int _lngShipMethodID					= 0;
			/// <summary>This is the tracking numbers of the shipping package from the shipping vendor if the package was shipped by a method with tracking.</summary>
			private string _strTrackingNumbers				= string.Empty;
			/// <summary>These are the notes that were created by order processing as notes when the order was generated.</summary>
			private string _strShipmentNotes				= string.Empty;
			/// <summary>This is the ID of the vendor to whom the order is being sent.</summary>
			private int _lVendorID							= 0;
			/// <summary>This is the ID of the destination branch in divisional accounting.</summary>
			private int _lngBranchID						= 0;
			/// <summary>This is the total freight/shipping cost for this shipment.  This will be averaged out to the arriving costs of the items.</summary>
			private currency _curFreightCost				= (currency)0;
			/// <summary>This is the FOB mode of the Shipment.</summary>
			private currency _curFreight					= (currency)0;
			/// <summary>This is the total weight in pounds of all merchandise shipped in this shipment.  Used for calculation of shipping costs.</summary>
			private double _dblWeight						= 0;
			/// <summary>This indicates whether or not the current shipment has been voided.</summary>
			private	bool _bIsVoid							= false;
			/// <summary>This indicates whether this shipment is a reversal transaction.</summary>
			private bool _bIsReversal						= false;
			/// <summary>If this shipment record is reversed it is assigned the ID of the newly created shipment record.</summary>
			private int _lVoidingID							= 0;
			/// <summary>The types of transactions posted into the system. 60 - Primary shipment, 61 - Return shipment</summary>
			private int _lngTransactionTypeID				= 0;
			private CoPOShipDetails _objDetails				= null;
			private CoPOShipPackages _objPackages			= null;
			private CoSCTrackingEquipments _objTrEquipments = null;
			private bool _bReverseMode						= false;
			/// <summary>This indicates if it is being voided by the customer side and we should flag expedite items on the PO order line items to be Canceled/Closed.</summary>
			private bool _bSetOrderLineItemsToCancelOnVoid	= false;
			private CoPOOrder _oPOOrder						= null;
			/// <summary>This is the mailing total amount of the shipment - this total is editable by the users.</summary>
			private currency _dblTotal						= (currency)0;
		    #endregion

	        /// <summary>The types of transaction posted into the system. 60 - Primary shipment, 61 - Return shipment</summary>
		    public int TransactionTypeID				 { get { return _lngTransactionTypeID; } set { _lngTransactionTypeID = value; }}
			/// <summary>This indicates whether or not the current shipment has been voided.</summary>
			public bool IsVoid			 { get { return _bIsVoid; }}
			/// <summary>This indicates whether this shipment is a reversal transaction.</summary>
			public bool IsReversal		 { get { return _bIsReversal; } set { _bIsReversal = value; }}
			/// <summary>This is the ShipmentID, it maps directly to the primary key on the POShipments database table.</summary>
			public int ID				 { get { return _lngShipmentID; }}
			/// <summary>This is the shipment number, it is read only and is a accessor to _strShipmentNumber.</summary>
			public string TextID		 { get { return _strShipmentNumber; }}

			/// <summary>This is a description of the shipment, it is a accessor to _strDescription.</summary>
			public string Description
			{
				get	{ return _strDescription; }
				set { _strDescription = value; }
			}
			/// <summary>This is the ShipmentID, it maps directly to the primary key on the POShipments database table.</summary>
			public int ShipmentID { get { return _lngShipmentID; } }
			/// <summary>This is the shipment number, it is read only and is a accessor to _strShipmentNumber.</summary>
			public string ShipmentNumber
			{
				get	{ return _strShipmentNumber; }
				set { _strShipmentNumber = value; }
			}
			/// <summary>This is the date at which the shipment was recorded into the system.</summary>
			public DateTime TransDate
			{
				// Both periods are derived from the IC module's period setting and this date.
				get	{ return _dtmTransDate; }
				set	{
					CoGL clsGL = new CoGL();
					_dtmTransDate	= value;
					_lngDatePeriod	= clsGL.MakeDatePeriod(CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.IC), value);
					_lngPeriod		= clsGL.MakePostPeriod(CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.IC), _lngDatePeriod);
				}
			}
			/// <summary>This is the datePeriod identifing the date that the entry is being recorded into the system.  This is used by the system for batch entry.</summary>
			public int DatePeriod		 { get { return _lngDatePeriod; }}
			/// <summary>This is the accounting period identifing the date that the entry is being recorded into the system.  This is used by the system for batch entry.</summary>
			public int Period			 { get { return _lngPeriod; }}

			/// <summary>Overriding the Period manually before post process can be used by the UI to manually set a different user selected period in certain cases.</summary>
			public int OverridePeriod
			{
				// Set this after TransDate, because assigning TransDate recomputes the period and
				// overwrites the override.
				set	{ _lngPeriod = value;	}	// I know it looks weird to just include a setter, but it's to meet a spec.  :-)
			}
			/// <summary>This is the name of the company to which the order was shipped, it maps directly to the 'ShipToName' column of the database.</summary>
			public string ShipToName
			{
				get	{ return _strShipToName; }
				set { _strShipToName = value; }
			}
			/// <summary>This is the person to whom the order was sent, it maps directly to the 'ShipToAttn' column of the database.</summary>
			public string ShipToAttn
			{
				get { return _strShipToAttn; }
				set { _strShipToAttn = value; }
			}
			/// <summary>This is the street address where the order was shipped, it maps directly to the 'ShipToAddress' column of the database.</summary>
			public string ShipToAddress
			{
				get { return _strShipToAddress; }
				set { _strShipToAddress = value; }
			}
			/// <summary>This is the city where the order was shipped, it maps directly to the 'ShipToCity' database table.</summary>
			public string ShipToCity
			{
				get { return _strShipToCity; }
				set { _strShipToCity = value; }
			}
			/// <summary>This is the state where the order was shipped, it maps directly to the 'ShipToState' database table.</summary>
			public string ShipToState
			{
				get { return _strShipToState; }
				set { _strShipToState = value; }
			}
			/// <summary>This is the zip code to which the order was shipped, it maps directly to the 'ShipToZip' column of the database.</summary>
			public string ShipToZip
			{
				get { return _strShipToZip; }
				set { _strShipToZip = value; }
			}
			/// <summary>This is the country where the order was shipped, it maps directly to the 'ShipToCountry' column of the database.</summary>
			public string ShipToCountry
			{
				get { return _strShipToCountry; }
				set { _strShipToCountry = value; }
			}
			/// <summary>This is the ID on which the order was based from.</summary>
			public int POID
			{
				get { return _lngPOID;}
				set { _lngPOID = value;}
			}
			/// <summary>The external number of the purchase order that spawned this transaction line item.</summary>
			public string PONumber
			{
				get	{
					// The lookup runs only for a positive POID and caches its result. An empty
					// result is retried on the next read. Changing POID after a successful lookup
					// does not refresh the value.
					if (PONumber_strPONumber.Length == 0 && POID > 0)
						PONumber_strPONumber = Connection.GetSingleDBValueNZString("PONumber","POOrders","POID = " + POID.ToString());
					return PONumber_strPONumber;
				}
			}

			private string PONumber_strPONumber				= string.Empty;

			/// <summary>This is the shipment method by which the order was shipped, it maps directly to the 'ShipMethodID' database column.</summary>
			public int ShipMethodID
			{
				get { return _lngShipMethodID; }
				set { _lngShipMethodID = value; }
			}
			/// <summary>These are the notes that were created by order processing as notes when the order was generated.</summary>
			public string ShipmentNotes
			{
				get { return _strShipmentNotes; }
				set { _strShipmentNotes = value; }
			}
			/// <summary>
			/// This is the tracking numbers of the shipping package from the shipping vendor if the package was shipped by a method with tracking.
			/// <para>The tracking numbers are inherited from the Shipping packages collection - so edit as needed to the Package records.</para>
			/// </summary>
			public string TrackingNumbers
			{
				get
				{
					// Once Packages has been read, the value comes from the packages; before that,
					// it is the value loaded from POShipments. Save writes whichever applies at
					// that moment.
					if (_objPackages != null)
						return Packages.GetTrackingNumbers();
					else
						return _strTrackingNumbers;
				}
			}
			/// <summary>This is the date that the shipment was delivered to the destination.</summary>
			public DateTime DeliveryDate
			{
				get { return _dtmDeliveryDate; }
				set { _dtmDeliveryDate = value; }
			}
			/// <summary>This is the date that the shipment was estimated to arrive at the destination.</summary>
			public DateTime EstDeliveryDate
			{
				get	{ return _dtmEstDeliveryDate; }
				set { _dtmEstDeliveryDate = value; }
			}
			/// <summary>This is the ID of the vendor to whom the order was sent.</summary>
			public int VendorID
			{
				get { return _lVendorID; }
				set { _lVendorID = value; }
			}
			/// <summary>
			/// Objects encapsulating the quantity breakouts in stock type (standard, transfers etc.) and warehouse/bin.
			/// <para>The manual alteration of these objects is extremely discouraged as the ideal manner for altering these quantities is through the UI layer.</para>
			/// <para>If the developer does use these collections, the developer must cleanup transaction records before posting to ensure proper balancing.</para>
			/// <para>Otherwise the post operation will fail.</para>
			/// </summary>
			public CoPOShipDetails Details
			{
				//Get - Stack style pattern on the private member var - this ensures that if the script layer does an InspectionOB.MiscDetails you will still get a valid object
				//  back.
				get
				{
					if (_objDetails == null) 
						LoadDetails(); 
					return _objDetails; 
				}
			}
			/// <summary>The encapsulating collection containing the related package records to this customer transaction.</summary>
			public CoPOShipPackages Packages
			{
				get
				{
					if (_objPackages == null) 
						LoadPackages(); 
					return _objPackages;
				}
			}
			/// <summary>This is the destination branch in divisional accounting.</summary>
			public int BranchID
			{
				get
				{
					return _lngBranchID; 
				}
				set 
				{
					_lngBranchID = value; 
				}
			}
			/// <summary>This is the total freight/shipping cost for this shipment.  This will be averaged out to the arriving costs of the items.</summary>
			public currency FreightCost
			{
				get
				{
					return _curFreightCost; 
				}
				set 
				{
					_curFreightCost = value; 
				}
			}
			/// <summary>This is the FOB mode of the Shipment</summary>
			public currency Freight 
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
			/// <summary>This is the total weight in pounds of all merchandise shipped in this shipment.  Used for calculation of shipping costs.</summary>
			public double Weight 
			{
				get 
				{
					return _dblWeight; 
				}
				set 
				{
					_dblWeight = value; 
				}
			} 
			/// <summary> This is the mailing total amount of the shipment - this total is editable by the users</summary>
			public double Total
			{
				get
				{
					return (double)_dblTotal;
				}
			}
			/// <summary>
			/// The purchase order that spawned this transaction.
			/// </summary>
			public CoPOOrder POOrder
			{
				get
				{
					// The order is created once. With POID 0 it stays unloaded, and a later POID
					// change does not reload it.
					if (_oPOOrder == null)
					{
						_oPOOrder = new CoPOOrder();
						if (_lngPOID > 0)
							_oPOOrder.Load(_lngPOID);
					}
					return _oPOOrder;
				}
			}
			/// <summary>
			/// The collection of equipment tracking records associated with the shipment object.  If any of the detail items in the
			/// shipment have any serial number specified the common process will automatically populate the collection.
			/// <para>Read-only.</para>
			/// </summary>
			public CoSCTrackingEquipments TrackingEquipments
			{
				get
				{
					if (_objTrEquipments == null)
						LoadTrackingEquipments();
					return _objTrEquipments;
				}
			}

			/// <summary>
			/// bReverseMode is kept and decides how details and packages load later. If no row is
			/// found, every field keeps its value. Only the details cache is dropped; packages,
			/// tracking equipment, the cached PO order and the PO number stay from earlier use.
			/// Periods are read as stored, not recomputed from the date.
			/// </summary>
			public void Load(int lShipmentID,bool bReverseMode)
			{
				Results	clsResult				= null;
				Command clsDBCommand			= new Command();
				_bReverseMode					= bReverseMode;				
				SQLString clsSQLString			= null;

			
				//Check for a null ID value and assume it to be a new, 0 value'd object
				if (lShipmentID == Basic.IDNull)
				{
					// IDNull gives a blank new shipment. Fields not reset here, such as vendor,
					// transaction type and delivery dates, keep their current values.
					_lngShipmentID					= 0;
					_strShipmentNumber				= "";
					_dtmTransDate					= Basic.DateNull;
					_lngDatePeriod					= 0;
					_lngPeriod						= 0;
					_strDescription					= "";
					_strShipToName					= "";
					_strShipToAttn					= "";
					_strShipToAddress				= "";
					_strShipToCity					= "";
					_strShipToState					= "";
					_strShipToZip					= "";
					_strShipToCountry				= "";
					_lngPOID						= 0;
					_lngShipMethodID				= 0;
					_strTrackingNumbers				= "";
					_strShipmentNotes				= "";
					_lngBranchID					= 0;
					_curFreightCost					= (currency)0;
					_curFreight						= (currency)0;
					_dblWeight						= 0;
					_bIsVoid						= false;
					_bIsReversal					= false;
					_dblTotal						= (currency)0;
				}
				else
				{
					clsSQLString = new SQLString();
					clsSQLString.Reset();
					clsSQLString.Append("SELECT * FROM POShipments WHERE ShipmentID = [@ShipmentID]");
					clsSQLString.addInt("@ShipmentID", lShipmentID);
					if (Connection.ExecuteSQLStringWithRs(clsSQLString, out clsResult))
					{
						_lngShipmentID					= clsResult.FieldValueInt("ShipmentID");
						_strShipmentNumber				= clsResult.FieldValueString("ShipmentNumber");
						_lVendorID						= clsResult.FieldValueInt("VendorID");
						_lngTransactionTypeID			= clsResult.FieldValueInt("TransactionTypeID");
						_dtmTransDate					= clsResult.FieldValueDateTime("Date");
						_lngDatePeriod					= clsResult.FieldValueInt("DatePeriod");
						_dtmDeliveryDate				= clsResult.NZFieldValueDateTime("DeliveryDate");
						_dtmEstDeliveryDate				= clsResult.NZFieldValueDateTime("EstDeliveryDate");
						_lngPeriod						= clsResult.FieldValueInt("Period");
						_strDescription					= clsResult.FieldValueString("Description");
						_strShipToName					= clsResult.FieldValueString("ShipToName");
						_strShipToAttn					= clsResult.FieldValueString("ShipToAttn");
						_strShipToAddress				= clsResult.FieldValueString("ShipToAddress");
						_strShipToCity					= clsResult.FieldValueString("ShipToCity");
						_strShipToState					= clsResult.FieldValueString("ShipToState");
						_strShipToZip					= clsResult.FieldValueString("ShipToZip");
						_strShipToCountry				= clsResult.FieldValueString("ShipToCountry");
						_lngPOID						= clsResult.NZFieldValueInt("POID");
						_lngShipMethodID				= clsResult.NZFieldValueInt("ShipMethodID");
						_strTrackingNumbers				= clsResult.FieldValueString("TrackingNumbers");
						_strShipmentNotes				= clsResult.FieldValueString("ShipmentNotes");
						_lngBranchID					= clsResult.FieldValueInt("BranchID");
						_curFreightCost					= clsResult.FieldValueCurrency("FreightCost");
						_dblWeight						= clsResult.FieldValueDouble("Weight");
						_bIsVoid						= clsResult.FieldValueBool("Void");
						_bIsReversal					= clsResult.FieldValueBool("Reversal");
						_dblTotal						= (currency)clsResult.FieldValueDouble("Total");
					}
					Connection.CloseResults(clsResult);
					clsSQLString = null;
				}

				//Cleanup collections
				_objDetails										= null;

				//Cleanup
				clsDBCommand									= null;
			}
			public void Load(int lShipmentID)
			{
				Load(lShipmentID,false);
			}

			private void LoadDetails()
			{
				SQLString		clsSQLString				= new SQLString();
				_objDetails									= new CoPOShipDetails();
				if (_lngShipmentID != DG.DB.Utils.Basic.IDNull)
				{
					// Each line reports its own quantity as shipped, arrived and transferred.
					// Lines with zero quantity, or fully reversed lines (Quantity -
					// QuantityReversed = 0), are left out.
					if (_bReverseMode)
					{
						//Because this query is under reverse mode, it will load up all the records and show full quantity ready to return.  No distinctions between inventory accounts
						//This will also further allow the user the option of indicating how many records they wish to return.  They may have ordered 10 items, but only want
						//to return 5 of them at this time, and in some situations - they may want to return more than the original quantity on the order
						clsSQLString.Append(" SELECT sd.*, "		+
							"  i.Item, "						+
							" sd.Quantity [POQuantity], "		+
							" sd.Quantity [POShipped], "		+
							" sd.Quantity [POArrived], "		+
							" 0 [PODisposed], "					+
							" sd.Quantity [POTransferred], "	+
							" 0 [SOCanceled], "					+
							" rod.LineNumber "					+
							" FROM POShipmentDetails sd "		+
							"  INNER JOIN ICItems i ON i.ItemID = sd.ItemID " +
							"  LEFT JOIN POOrderDetails rod ON rod.POOrderDetailID = sd.POOrderDetailID "	+
							" WHERE sd.Quantity <> 0 AND (sd.Quantity - sd.QuantityReversed) <> 0 "		+
							"   AND sd.ShipmentID = [@ShipmentID] ");
						clsSQLString.addInt("@ShipmentID",_lngShipmentID);
					}
					else
					{
						clsSQLString.Append(" SELECT sd.*, "		+
							"  i.Item, "						+
							" ISNULL(rod.Quantity,0) [POQuantity], "		+	//Varient must ALWAYS provide these values
							" ISNULL(rod.Shipped,0) [POShipped], "		+	//Varient must ALWAYS provide these values
							" ISNULL(rod.Arrived,0) [POArrived], "		+	//Varient must ALWAYS provide these values
							" ISNULL(rod.Disposed,0) [PODisposed], "		+	//Varient must ALWAYS provide these values
							" ISNULL(rod.Transferred,0) [POTransferred], "	+	//Varient must ALWAYS provide these values
							" ISNULL(rod.Canceled,0) [POCanceled], "		+	//Varient must ALWAYS provide these values
							" rod.LineNumber "				+
							" FROM POShipmentDetails sd "		+
							"  INNER JOIN ICItems i ON i.ItemID = sd.ItemID " +
							"  LEFT JOIN POOrderDetails rod ON rod.POOrderDetailID = sd.POOrderDetailID "	+
							" WHERE sd.ShipmentID = [@ShipmentID] ");
						clsSQLString.addInt("@ShipmentID",_lngShipmentID);
					}
					// InitData takes the shipment number by ref and may change it.
					_objDetails.InitData(clsSQLString.getSQLString(),_lngShipmentID,_bReverseMode,ref _strShipmentNumber);
				}
				clsSQLString								= null;
			}
			private void LoadPackages()
			{
				string strSQL							= string.Empty;
				_objPackages							= new CoPOShipPackages();
				// No packages load in reverse mode, so a reversal saves none of the original
				// packages. An unsaved shipment also starts with none.
				if (_lngShipmentID != 0 && !_bReverseMode)
				{
					strSQL								= "SELECT * FROM POShipmentPackages WHERE ShipmentID = " + _lngShipmentID.ToString();
					_objPackages.InitData(strSQL,_lngShipmentID);
				}
			}
			/// <summary>
			/// Clearing the ID makes the next Save insert a new row flagged as a reversal. The
			/// shipment number is kept, so Save draws a new one only if it is a next-counter key.
			/// </summary>
			public void SetReverseModeForSave()
			{
				string strSQL							= string.Empty;
				_lngShipmentID							= 0;
				_bIsReversal							= true;
			}
			public void Save()
			{
			
			    bool bFreeTransaction					= false;
			    int badd_shipment_id					= 0;
			    string strSQL							= string.Empty;
			    int lDetailID							= 0;
			    string strType							= string.Empty;
			    bool bIsStartingTran					= true;

				bool bIsNegativeOrComp					= false;
				double dblTotQuantity					= 0;

				try
				{

					// A new shipment needs the commit right on RTVShipments; saving an existing
					// one needs the post right.
					if(_lngShipmentID == 0)
						Core.CheckRights("RTVShipments",Core.CO_RIGHTS_ENUM.CO_COMMIT);
					else
						Core.CheckRights("RTVShipments",Core.CO_RIGHTS_ENUM.CO_POST);

					//Verify bins.
					for(int i = 0; i < Details.Count; i++)
					{
						// Stocked lines are always checked, and non-stocked lines only when they
						// carry bins. A stocked line with no bins fails unless its quantity or
						// ConvFactor is zero. Reading Details here loads the collection, so
						// _objDetails is never null after this loop.
						if (Details[i].Stocked || Details[i].Bins.Count>0)
						{
							dblTotQuantity = 0;
							for(int j = 0; j < Details[i].Bins.Count; j++)
							{
								dblTotQuantity+=Details[i].Bins[j].Quantity*Details[i].Bins[j].ConvFactor;
							}

							// Both sides are compared in converted units as decimals, so tenths
							// add up exactly. A line of 3 with ConvFactor 12 needs bins totalling 36,
							// e.g. 2×12 + 1×12. The line index in the message is zero-based.
							if ((decimal)dblTotQuantity != (decimal)(Details[i].Quantity*Details[i].ConvFactor))
							{
								throw new InformationalException("The quantity distribution of the bins does not match.\r\n\r\n" + 
									" - Line Item: '" + i.ToString() + "'" +
									" - Item number: '" + Details[i].Item + "'");
							}
						}
					}
					// This is built outside the transaction, after the bin loop has loaded the
					// details. An existing collection is reused as it is, so quantities copied
					// into it earlier are not refreshed. Call ClearTrackingEquipments after
					// changing detail quantities so this rebuilds it.
					if (_objTrEquipments == null)
						LoadTrackingEquipments();

					// Rights and bin checks above run before any transaction exists. Any exception
					// from here on skips CommitTrans, and the finally block rolls back while
					// bFreeTransaction is set.
					Connection.BeginTrans("CoPOShip.Save",ref bFreeTransaction);
					bIsStartingTran			= false;
					Results clsResult		= null;

					//Generate the ShipmentNumber
					if (_lngShipmentID == 0)
					{
						// A new shipment becomes RTVReturn when no line has a negative quantity,
						// including when there are no lines at all. A single negative line makes
						// it RTVShipment. An update keeps the TransactionTypeID it was loaded
						// with.
						bIsNegativeOrComp	= true;
						if (_objDetails != null)
						{
							for(int i = 0; i < _objDetails.Count; i++)
							{
								if (_objDetails[i].Quantity < 0)
									bIsNegativeOrComp	= false;
							}
						}
						if (bIsNegativeOrComp)
							_lngTransactionTypeID	= (int)CoDBUtilities.POTransactionTypeEnum.RTVReturn;
						else
							_lngTransactionTypeID	= (int)CoDBUtilities.POTransactionTypeEnum.RTVShipment;

						// This runs only when Consts.IsNextRegCounterKey accepts the current
						// number; CreateFromOrder and Void both set "(Next)" before saving. Each
						// counter value is drawn again while a POShipments row already carries it,
						// so the loop stops at the first unused number. bIsStartingTran serves
						// only as the loop flag here.
						if (Consts.IsNextRegCounterKey(_strShipmentNumber))
						{
							bIsStartingTran					= true;
							while(bIsStartingTran)
							{
								if (_lngTransactionTypeID == (int)CoDBUtilities.POTransactionTypeEnum.RTVShipment)
									_strShipmentNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.CO_DATA_ENTRY_COUNTERS,"RTVShipmentNumber");
								else
									_strShipmentNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.CO_DATA_ENTRY_COUNTERS,"RTVRetShipmentNumber");

								strSQL					= "SELECT 1 FROM POShipments WHERE ShipmentNumber = " + Basic.SQLQuotedString(_strShipmentNumber);
								if (!(Connection.GetResults(strSQL,out clsResult)))
									bIsStartingTran			= false;
								Connection.CloseResults(clsResult);
							}
						}
						bIsStartingTran					= true;
					}

					SQLStatement clsSQLStatement		= new SQLStatement();
					clsSQLStatement.Reset("POShipments");

					if (_lngShipmentID == 0) 
					{
						clsSQLStatement.addString("ShipmentNumber",_strShipmentNumber);
						clsSQLStatement.addDateTime("Date",_dtmTransDate);
						clsSQLStatement.addInt("DatePeriod",_lngDatePeriod);
						clsSQLStatement.addInt("Period",_lngPeriod);
						clsSQLStatement.addInt("VendorID",_lVendorID);
						clsSQLStatement.addInt("BaseTypeID",(int)CoDBUtilities.POTransactionTypeEnum.RTVOrder);

						clsSQLStatement.addString("ShipToName", _strShipToName);
						clsSQLStatement.addString("ShipToAttn", _strShipToAttn);
						clsSQLStatement.addString("ShipToAddress", _strShipToAddress);
						clsSQLStatement.addString("ShipToCity", _strShipToCity);
						clsSQLStatement.addString("ShipToState", _strShipToState);
						clsSQLStatement.addString("ShipToZip", _strShipToZip);
						clsSQLStatement.addString("ShipToCountry", _strShipToCountry);
						clsSQLStatement.addCurrency("Total", (currency)0);
						clsSQLStatement.addInt("BranchID",_lngBranchID);
						clsSQLStatement.addInt("POID",POID);
						// The Void column is true only on the row written by Void, which sets
						// _lVoidingID to the shipment being voided. Total is always stored as 0
						// here; only Load reads it back.
						clsSQLStatement.addBool("Void",(_lVoidingID > 0));
						clsSQLStatement.addBool("Reversal",_bIsReversal);
						clsSQLStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
					}
					else 
					{
						clsSQLStatement.addPreparedString("LastUpdate", "GETDATE()");
						badd_shipment_id				= _lngShipmentID;
					}

					clsSQLStatement.addString("Description", _strDescription);
					clsSQLStatement.addZNDateTime("DeliveryDate", _dtmDeliveryDate);
					clsSQLStatement.addZNDateTime("EstDeliveryDate", _dtmEstDeliveryDate);

					clsSQLStatement.addZNInt("ShipMethodID",_lngShipMethodID);
					clsSQLStatement.addString("ShipmentNotes",_strShipmentNotes);
					clsSQLStatement.addString("TrackingNumbers", TrackingNumbers, 1024);
					clsSQLStatement.addCurrency("FreightCost",_curFreightCost);
					clsSQLStatement.addDouble("Weight",_dblWeight);

					//Transaction Type
					clsSQLStatement.addInt("TransactionTypeID",_lngTransactionTypeID);

					clsSQLStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);

					if (_lngShipmentID == 0) 
					{
						badd_shipment_id				= Connection.ExecuteStatement(clsSQLStatement,SQLStatement.StatementType.INSERT,true);
					}
					else 
					{
						clsSQLStatement.Where.Append("ShipmentID = [@ShipmentID]");
						clsSQLStatement.Where.addInt("@ShipmentID",_lngShipmentID);
						Connection.ExecuteStatement(clsSQLStatement,SQLStatement.StatementType.UPDATE);
					}

					clsSQLStatement						= null;
		    
				    // Save all packages and collect tracking numbers.
					if (_objPackages != null)
					{
						// Packages are saved on insert and on update, but only if the collection
						// was loaded through Packages. Otherwise the stored package rows are left
						// alone.
						for(int i = 0; i < _objPackages.Count; i++)
						{
							_objPackages[i].Save(ref badd_shipment_id);
						}
					}

					Command clsCommand					= null;
				    // Lines are stored and PO_PostShipment runs only on insert. Saving an existing
				    // shipment updates the header and packages but never re-stores lines or
				    // re-posts quantities.
				    if (_lngShipmentID == 0)
				    {
						if (_objDetails != null)
						{
							lDetailID					= 0;
							for(int i = 0; i < _objDetails.Count; i++)
							{
								// Store receives the new shipment ID by ref and the ID returned
								// for the previous line; the chain starts at 0.
								lDetailID				= _objDetails[i].Store(ref badd_shipment_id,lDetailID,_bIsReversal);
							}
						}


						clsCommand							= new Command();
						clsCommand.SetProcedure("PO_PostShipment",2); 			
						clsCommand.AddInt("@vi_ShipmentID",badd_shipment_id);

						// This is 0 for an ordinary shipment. Void passes the ID of the shipment
						// it voids.
						clsCommand.AddInt ("@vi_VoidingID", _lVoidingID );
						Connection.ExecuteCommand(clsCommand);
						clsCommand							= null;

						//Store tracking equipments if necessary and is an actual ship
						if (_objTrEquipments != null && _objTrEquipments.Count>0)
						{
							CoDBUtilities.EquipmentHistoryTracking_Save(ref _objTrEquipments,TransDate,ShipmentNumber,_lngPeriod,_lngTransactionTypeID,PONumber,badd_shipment_id);
						}
					}

				    Connection.CommitTrans("CoPOShip.Save",ref bFreeTransaction);
					// The ID is assigned only after the commit, so a failed Save leaves the object
					// with ID 0 and a retry inserts a new row. The delayed ledger post below runs
					// after this commit, using the type chosen above.
					_lngShipmentID			= badd_shipment_id;

					//Post the delayed transaction ledgers.
					CoDBUtilities.ExecuteDelayedTransactionFinalPost(TransactionTypeID);
				}
				finally
				{
					//As with all persistence methods the developer must wrap this in a try / catch block to catch our Exception types that will enlighten the retrospection as to
					//what the problem is
					//Cleanup
					if (bFreeTransaction) 
						Connection.RollbackTrans("CoPOShip.Save",bFreeTransaction);
				}
			}

			/// <summary>
			/// Void writes a new reversal row that points at this shipment through _lVoidingID and
			/// returns the new ID; this method itself does not update the original row. It does not
			/// negate quantities: call SetForVoid (or ReverseQuantity) first so the stored lines
			/// offset the original. A lngPeriod of 0 or less keeps the current period.
			/// </summary>
			public int Void(int lngPeriod)
			{
				bool bFreeTransaction			= false;
				try
				{
					if (lngPeriod > 0)
						_lngPeriod					= lngPeriod;
					// The prefixed description is cut to 255 characters. With number "R-1" and a
					// 250-character description the result is 263 characters, cut to 255, so the
					// tail of the old description is lost.
					_strDescription					= ("[Void - " + _strShipmentNumber + "] " + _strDescription).Substring(0,Math.Min(("[Void - " + _strShipmentNumber + "] " + _strDescription).Length,255));
					// "(Next)" makes Save draw a fresh number, and ID 0 makes Save insert rather
					// than update.
					_strShipmentNumber				= "(Next)";
					_lVoidingID						= _lngShipmentID;
					_lngShipmentID					= 0;
					_bIsReversal					= true;

					Connection.BeginTrans("CoPOShip.Void",ref bFreeTransaction);
					// Save runs inside this method's transaction. Its delayed ledger post
					// therefore happens before the commit below.
					Save();
					Connection.CommitTrans("CoPOShip.Void",ref bFreeTransaction);
					return _lngShipmentID;
				}
				finally
				{
					//Cleanup
					if (bFreeTransaction) 
						Connection.RollbackTrans("CoPOShip.Void",bFreeTransaction);
				}
			}

			/// <summary>
			/// This uses _objDetails directly, so the details must already have been read through
			/// Details; after Load they are null and this throws. The flag is only stored here.
			/// </summary>
			public void SetForVoid(bool bSetOrderLineItemsToCancelOnVoid)
			{
				//Negate the quantities so that they will be re-added to the PO Order Qty Shipped (POOrderDetails table).
				_bSetOrderLineItemsToCancelOnVoid = bSetOrderLineItemsToCancelOnVoid;
				ReverseQuantity();

				//Clear the shipment numbers
				for(int i = 0; i < _objDetails.Count; i++)
				{
					_objDetails[i].ShipmentNumber	= "";
				}
			}

			/// <summary>
			/// Lines and their bins are negated together so the bin check in Save still balances.
			/// Calling this twice restores the original signs. It has the same loaded-details
			/// precondition as SetForVoid.
			/// </summary>
			public void ReverseQuantity()
			{
				//Loop through the detail collection and negate the current quantity.
				for(int i = 0; i < _objDetails.Count; i++)
				{
					//Set the new quantity to the negative of the current quantity.
					_objDetails[i].Quantity = -_objDetails[i].Quantity;
				
					for(int j = 0; j < _objDetails[i].Bins.Count; j++)
					{
						//Set the bin quantities to the negative of the current quantity.
						_objDetails[i].Bins[j].Quantity = -_objDetails[i].Bins[j].Quantity;
					}
				}
			}
			/// <summary>
			/// This replaces the current lines with the order's returnable lines. The header is
			/// filled only if the order joins to an APVendors row; otherwise header fields keep
			/// their values. Setting TransDate to today also derives both periods.
			/// </summary>
			public void CreateFromOrder(int lngPOID)
			{
				Results clsResult						= null;
				Results clsResult2						= null;
				SQLString clsSQLString					= null;
				int lDetailID							= 0;
				CoPOShipDetail clsDetail				= null;
				CoIC ic = null;

				Details.Clear();

				clsSQLString							= new SQLString();
				clsSQLString.Append( "SELECT " +
					"o.VendorID, " +
					"o.Description, " +
					"o.OrderToName, " +
					"o.OrderToAddress, " +
					"o.OrderToCity, " +
					"o.OrderToState, " +
					"o.OrderToZip, " +
					"o.OrderToCountry, " +
					" o.ReturnMethodID, " + 
					"o.BranchID " +
					"FROM POOrders o " +
					" INNER JOIN APVendors v ON v.VendorID = o.VendorID " +
					"WHERE POID = [@POID] ");
				clsSQLString.addInt("@POID",lngPOID);
				if (Connection.ExecuteSQLStringWithRs(clsSQLString,out clsResult))
				{
					TransDate							= System.DateTime.Today;
					ShipmentNumber						= "(Next)";
					_lVendorID							= clsResult.FieldValueInt("VendorID");
					Description							= clsResult.FieldValueString("Description");

					ShipToName							= clsResult.FieldValueString("OrderToName");
					ShipToAttn							= "";
					ShipToAddress						= clsResult.FieldValueString("OrderToAddress");
					ShipToCity							= clsResult.FieldValueString("OrderToCity");
					ShipToState							= clsResult.FieldValueString("OrderToState");
					ShipToZip							= clsResult.FieldValueString("OrderToZip");
					ShipToCountry						= clsResult.FieldValueString("OrderToCountry");
					POID								= lngPOID;

					ShipMethodID						= clsResult.NZFieldValueInt("ReturnMethodID");

					BranchID							= clsResult.FieldValueInt("BranchID");
					FreightCost							= (currency)0;
				}

				Connection.CloseResults(clsResult);

				// Now begin loading the items, this is basicly the same query as above with the exception that we need to build bin detail collections.
				clsSQLString.Reset();
				// Only RTV-return lines with quantity left are selected. Stocked lines compare
				// arrived minus disposed with shipped; non-stocked lines compare ordered minus
				// canceled with shipped.
				clsSQLString.Append("SELECT i.Serialized, "
									+ "i.Item, "
									+ "ItemDesc = i.Description, "
									+ "i.StandardQty, " +
									"od.* " +
									"FROM POOrderDetails od " +
									" INNER JOIN ICItems i ON od.ItemID = i.ItemID " +
									"WHERE od.POID = [@POID] AND od.IsRTVReturn = 1 "
				                    + "AND ("											// select records w/ a positive ship quantity
				                    + "   (od.Stocked = 1 AND (od.Arrived - od.Disposed) <> od.Shipped)"
				                    + "OR "
					                + "   (od.Stocked = 0 AND (od.Quantity - od.Canceled) <> od.Shipped)"
				                    + ") "
					                + "ORDER BY od.DetailID ASC ");
				clsSQLString.addInt("@POID",lngPOID);

				ic = new CoIC();
				CoICDetailBins		clsDetailBins2		= null;	// need this as reference to loop through and remove pieces.
				CoICDetailBin		clsDetailBin2		= null;
				int					lngQty2				= 0;
				CoICInventorySerialized clsInventorySN	= null;
				CoICDetailBin		clsDetailBinSN		= null;	// target for serial lookup

				if (Connection.ExecuteSQLStringWithRs(clsSQLString,out clsResult))
				{
					while(clsResult.HasMoreRecords())
					{
						clsDetailBins2						= null;	//ensure that we grab the correct object on each line item we load.
						lDetailID							= clsResult.FieldValueInt("DetailID");


						// Load up the all the bins to optimize both 'standard' & drop ship item types.
						// NOTE that drop ship item types can have multiple bins if arrivals were received in multiple bins.
						clsSQLString.Reset();
						// For each line, only bins with quantity left are loaded. A missing ICBins
						// row leaves StockTypeID 0, which falls back to the line's stock type
						// below.
						clsSQLString.Append("SELECT odb.*, w.Warehouse, WarehouseDesc = w.Description, b.Bin, BinDesc = b.Description, StockTypeID = b.StockTypeID " +
							"FROM POOrderDetailBins odb " +
							" INNER JOIN ICWarehouses w ON w.WarehouseID = odb.WarehouseID " +
							" LEFT JOIN ICBins b ON b.BinID = odb.BinID " +
							"WHERE odb.POID = [@POID] " +
							" AND odb.DetailID = [@DetailID] " +
							" AND (odb.Arrived - odb.Disposed) <> odb.Shipped " +
							"ORDER BY odb.PODetailBinID ASC");
						clsSQLString.addInt("@POID", lngPOID);
						clsSQLString.addInt("@DetailID", lDetailID);
						if (Connection.ExecuteSQLStringWithRs(clsSQLString,out clsResult2))
						{
							//cache this collection for non-ref loop
							clsDetailBins2				= ic.CreateDetailBins();
							while(clsResult2.HasMoreRecords())
							{
								clsDetailBin2				= ic.CreateDetailBin();
								clsDetailBin2.WarehouseID	= clsResult2.FieldValueInt("WarehouseID");
								clsDetailBin2.Warehouse		= clsResult2.FieldValueString("Warehouse");
								clsDetailBin2.WarehouseDesc	= clsResult2.FieldValueString("WarehouseDesc");
								clsDetailBin2.BinID			= clsResult2.NZFieldValueInt("BinID");
								clsDetailBin2.Bin			= clsResult2.NZFieldValueString("Bin");
								clsDetailBin2.BinDesc		= clsResult2.NZFieldValueString("BinDesc");
								// This is the quantity left in the bin; e.g. arrived 10, disposed
								// 2 and shipped 3 gives 5.
								clsDetailBin2.Quantity		= clsResult2.FieldValueDouble("Arrived") - clsResult2.FieldValueDouble("Disposed") - clsResult2.FieldValueDouble("Shipped");
								clsDetailBin2.StockTypeID	= clsResult2.NZFieldValueInt("StockTypeID");
								if (clsDetailBin2.StockTypeID == 0)
									clsDetailBin2.StockTypeID = clsResult.FieldValueInt("StockTypeID");

								clsDetailBin2.OrigQuantity	= clsDetailBin2.Quantity;
								clsDetailBin2.OrigDBWarehouseID = clsDetailBin2.WarehouseID;
								// Only stock type 1 with a positive quantity records an allocated
								// quantity.
								if (clsDetailBin2.StockTypeID == 1 && clsDetailBin2.Quantity>0)
									clsDetailBin2.OrigDBAllocated = clsDetailBin2.Quantity;

								clsDetailBin2.SerialNumber	= clsResult2.FieldValueString("SerialNumber");
								clsDetailBin2.SourceDetailBinID = clsResult2.FieldValueInt("PODetailBinID");
								clsDetailBin2.SourceDetailBinQuantity = clsDetailBin2.Quantity;
								clsDetailBin2.SourceDetailBinCanceledQty = 0.0;
								clsDetailBin2.SourceDetailBinProcessedQty = 0.0;

								clsDetailBins2.Add(clsDetailBin2);
								clsDetailBin2				= null;

								clsResult2.MoveNext();
							}
						}
						Connection.CloseResults(clsResult2);

						// HANDLE SERIALIZED / NON-SERIALIZED ITEM.
						if (clsResult.FieldValueBool("Serialized"))
						{
							// Serialized create number of details as determined by quantity.
							lngQty2					= System.Convert.ToInt32(System.Convert.ToDouble(clsResult.FieldValueDouble("Arrived") - clsResult.FieldValueDouble("Disposed")) - clsResult.FieldValueDouble("Shipped"));
							// The units left use arrived - disposed - shipped even for non-stocked
							// lines. Each pass adds one line of +1 or -1 (following the sign of
							// the ordered quantity) and subtracts it, so a remainder of 3 yields
							// three lines.
							while(lngQty2 != 0)
							{
								clsDetail							= Details.Create();
								clsDetail.LineNumber				= clsResult.FieldValueString("LineNumber");
								clsDetail.POCanceled				= clsResult.FieldValueDouble("Canceled");
								clsDetail.POShipped					= clsResult.FieldValueDouble("Shipped");
								clsDetail.POQuantity				= clsResult.FieldValueDouble("Quantity");
								clsDetail.POArrived					= clsResult.FieldValueDouble("Arrived");
								clsDetail.POTransferred				= clsResult.FieldValueDouble("Transferred");
								clsDetail.PODisposed				= clsResult.FieldValueDouble("Disposed");
								clsDetail.Quantity					= clsDetail.POQuantity < 0 ? -1: 1;
								clsDetail.POShippable				= clsDetail.Quantity;
								clsDetail.SerialNumber				= "?????????"; //Must be at least 9 characters long for POShipmentDetailBin_Generate routine

								clsDetail.POID						= clsResult.FieldValueInt("POID");
								clsDetail.POOrderDetailID			= clsResult.FieldValueInt("POOrderDetailID");
								clsDetail.ItemID					= clsResult.FieldValueInt("ItemID");
								clsDetail.Description				= clsResult.FieldValueString("Description");
								clsDetail.UM						= clsResult.FieldValueString("UM");
								clsDetail.Price						= clsResult.FieldValueCurrency("Price");
								clsDetail.Discount					= clsResult.FieldValueDouble("Discount");
								clsDetail.ConvFactor				= clsResult.FieldValueDouble("ConvFactor");
								clsDetail.Stocked					= clsResult.FieldValueBool("Stocked");
								clsDetail.Serialized				= clsResult.FieldValueBool("Serialized");
								clsDetail.Item						= clsResult.FieldValueString("Item");
								clsDetail.ItemDesc					= clsResult.FieldValueString("ItemDesc");
								clsDetail.StockTypeID				= clsResult.FieldValueInt("StockTypeID");
								clsDetail.IsReturn					= clsResult.FieldValueBool("IsReturn");
								clsDetail.IsRTVReturn				= clsResult.FieldValueBool("IsRTVReturn");

								// Bins are used up in order. Each unit takes a copy of the first
								// remaining bin with its quantity set to the unit, and the bin is
								// dropped once emptied. With bins A=2 and B=1, units 1 and 2 come
								// from A and unit 3 from B.
								if (clsDetailBins2 != null && clsDetailBins2.Count > 0)
								{
									clsDetail.Bins.Add(clsDetailBins2[0].CopyOf());
									clsDetail.Bins[0].Quantity = clsDetail.Quantity;
									clsDetail.Bins[0].WarehouseAndBinLocked	= true;
									clsDetail.Bins[0].SerialNumberLocked	= true;
									if (clsDetail.Bins[0].StockTypeID == 1 && clsDetail.Quantity>0)
										clsDetail.Bins[0].OrigDBAllocated = clsDetail.Quantity;
									else
										clsDetail.Bins[0].OrigDBAllocated = 0;

									// A bin serial replaces the placeholder. An empty one keeps
									// "?????????" and skips the lookup below.
									if (clsDetail.Bins[0].SerialNumber != "")
										clsDetail.SerialNumber = clsDetail.Bins[0].SerialNumber;
									clsDetailBins2[0].Quantity -= clsDetail.Quantity;
									if (clsDetailBins2[0].Quantity == 0)
										clsDetailBins2.Remove(0);
								}

								//Retrieve the serial number (if available) to populate bin detail
								if (clsDetail.SerialNumber != "?????????" && clsDetail.Quantity == 1)
								{	
									// Only a real serial on a +1 unit is looked up. When found,
									// the serialized inventory record overrides the bin's
									// warehouse, bin, stock type, branch, division and
									// balance-sheet group, so the unit ships from where that
									// serial sits.
									clsInventorySN	= ic.RetrieveInventorySerialized(clsDetail.ItemID,clsDetail.SerialNumber);
									if (clsInventorySN != null)
									{
										if (clsDetail.Bins.Count > 0)
											clsDetailBinSN = clsDetail.Bins[0];
										else
										{
											clsDetailBinSN		= ic.CreateDetailBin(); 
											clsDetail.Bins.Add(clsDetailBinSN);
										}

										clsDetailBinSN.WarehouseID = clsInventorySN.WarehouseID;
										clsDetailBinSN.Warehouse = clsInventorySN.Warehouse;
										clsDetailBinSN.WarehouseDesc = clsInventorySN.WarehouseDesc;
										clsDetailBinSN.BinID = clsInventorySN.BinID;
										clsDetailBinSN.Bin = clsInventorySN.Bin;
										clsDetailBinSN.BinDesc = clsInventorySN.BinDesc;
										clsDetailBinSN.StockTypeID	= clsInventorySN.StockTypeID;
										clsDetailBinSN.BranchID = clsInventorySN.BranchID;
										clsDetailBinSN.DivisionID = clsInventorySN.DivisionID;
										clsDetailBinSN.BalanceSheetGroupID = clsInventorySN.BalanceSheetGroupID;
										clsDetailBinSN.Quantity = 1;
									}
									clsInventorySN	= null;
									clsDetailBinSN	= null;
								}
								Details.Add(clsDetail);
								lngQty2					= System.Convert.ToInt32(lngQty2 - clsDetail.Quantity);
							}
						}
						else
						{
							//Non-serialized, create one detail with aggregate quantity.
							clsDetail					= Details.Create();

							clsDetail.LineNumber		= clsResult.FieldValueString("LineNumber");
							clsDetail.POCanceled		= clsResult.FieldValueDouble("Canceled");
							clsDetail.POShipped			= clsResult.FieldValueDouble("Shipped");
							clsDetail.POQuantity		= clsResult.FieldValueDouble("Quantity");
							clsDetail.POArrived			= clsResult.FieldValueDouble("Arrived");
							clsDetail.PODisposed		= clsResult.FieldValueDouble("Disposed");
							clsDetail.POTransferred		= clsResult.FieldValueDouble("Transferred");

							clsDetail.Stocked			= clsResult.FieldValueBool("Stocked");
							// This follows the same remaining-quantity rule as the line query;
							// e.g. ordered 8, canceled 1 and shipped 4 gives 3 for a non-stocked
							// line.
							if (clsDetail.Stocked)
								clsDetail.Quantity			= clsDetail.POArrived - clsDetail.PODisposed - clsDetail.POShipped;
							else
								clsDetail.Quantity			= clsDetail.POQuantity - clsDetail.POCanceled - clsDetail.POShipped;
							clsDetail.POShippable		= clsDetail.Quantity;
							clsDetail.SerialNumber		= "";

							clsDetail.POID				= clsResult.FieldValueInt("POID");
							clsDetail.POOrderDetailID	= clsResult.FieldValueInt("POOrderDetailID");
							clsDetail.ItemID			= clsResult.FieldValueInt("ItemID");
							clsDetail.Description		= clsResult.FieldValueString("Description");
							clsDetail.UM				= clsResult.FieldValueString("UM");
							clsDetail.Price				= clsResult.FieldValueCurrency("Price");
							clsDetail.Discount			= clsResult.FieldValueDouble("Discount");
							clsDetail.ConvFactor		= clsResult.FieldValueDouble("ConvFactor");
							clsDetail.Serialized		= clsResult.FieldValueBool("Serialized");
							clsDetail.Item				= clsResult.FieldValueString("Item");
							clsDetail.ItemDesc			= clsResult.FieldValueString("ItemDesc");
							clsDetail.StockTypeID		= clsResult.FieldValueInt("StockTypeID");
							clsDetail.IsReturn			= clsResult.FieldValueBool("IsReturn");
							clsDetail.IsRTVReturn		= clsResult.FieldValueBool("IsRTVReturn");

							//non-stocked use the quantity as it is and will be rejected if no warehouse is specified,
							//so treat non-stocked items as regular items
							if (clsDetail.Stocked && clsDetailBins2 != null)
							{
								// Stocked lines take locked copies of every remaining bin.
								// Non-stocked lines get no bins, so the bin check in Save skips
								// them.
								for(int i = 0; i < clsDetailBins2.Count; i++)
								{
									clsDetail.Bins.Add(clsDetailBins2[i].CopyOf());
									clsDetail.Bins[i].WarehouseAndBinLocked = true;
									clsDetail.Bins[i].SerialNumberLocked = true;
								}
								clsDetailBins2					= null;
							}
							Details.Add(clsDetail);
							clsDetail = null;
						}
						clsResult.MoveNext();
					}
				}

				Connection.CloseResults(clsResult);

				ic						= null;
				clsDetailBin2			= null;
				clsDetailBins2			= null;
			}

			public void ClearTrackingEquipments()
			{
				_objTrEquipments					= null;
			}
			private void LoadTrackingEquipments()
			{
				CoSCTrackingEquipment		clsTrEqp		= null;
				CoSCEquipment				clsEqp			= null;
				// Nothing is built when equipment tracking is off or the details were never
				// loaded. The collection then stays null, so TrackingEquipments returns null and
				// retries on each read.
				if (CoDBUtilities.ClientRegistry.EquipmentTrackingEnabled)
				{
					if (_objDetails != null)
					{
						_objTrEquipments					= new CoSCTrackingEquipments();
						for(int i = 0; i < _objDetails.Count; i++)
						{
							if (_objDetails[i].SerialNumber.Length > 0)
							{
								clsEqp = _objDetails[i].get_Equipment();
								if (clsEqp != null)
								{
									clsTrEqp						= _objTrEquipments.Create();
									clsTrEqp.Equipment				= clsEqp;
									// This is the 1-based position of the line within the details.
									clsTrEqp.TrackingTransDetailID	= i+1;
									clsTrEqp.Quantity				= _objDetails[i].Quantity;
									// A serial-numbered line must carry at least one bin, since
									// the branch is taken from its first bin.
									clsTrEqp.TransBranchID			= _objDetails[i].Bins[0].BranchID;

									_objTrEquipments.Add(clsTrEqp);
									clsTrEqp						= null;
								}
								clsEqp							= null;
							}
						}
					}
				}
			}

			~CoPOShip()
			{
			}
		}
	} 
