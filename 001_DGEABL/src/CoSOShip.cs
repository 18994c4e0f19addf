/*
 * Represents one sales order shipment together with its fulfillment record. It loads a shipment
 * header from the database and builds shipment lines with bin distributions from open sales order
 * lines, a picket batch or handheld scans. It validates those lines, then writes fulfillment,
 * shipment, detail and package rows inside a database transaction before calling the posting
 * procedures. Header values live in private fields that every method shares, while the line
 * collections (details, packages, scanned details, tracking equipment) are created lazily on first
 * property access. A new shipment typically runs CreateFromSalesOrder, optionally UseScanned, then
 * ValidateForAutoShip and Save; a void runs Load, reads Details, then SetForVoid and Void. Save
 * always writes through LegacySave and, when more than one currency is involved, also stores a
 * currency-aware shipment record through the sales adapters.
 */
using DG.EA.BL.Sales.adapters.commands;
using DG.EA.BL.Sales.adapters.queries;
using DG.EA.BL.Sales.domain.ports;
using DG.EA.BL.Sales.domain.usecases;
using DG.EA.BL.Sales.mappers;
using DG.EA.BL.Sales.models;
using DG.DB;
using DG.DB.Utils;
using DG.EA.BL;
using DG.Exceptions;
using DG.Resources;
using DG.Utils;
using privilix.mivonex.common;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Runtime.InteropServices;
using NString = System.String;				
using NInt16 = System.Int16;				
using NInt32 = System.Int32;				
using NDouble = System.Double;				
using NDecimal = System.Decimal;			
using NDateTime = System.DateTime;			
using NBoolean = System.Boolean;
using NCurrency = DG.DB.currency;
using Constants = DG.Utils.Consts;

namespace DG.EA.BL { 
    using DG.Environment;
[ProgId("CoSOShip_NET.CoSOShip")]
	public class CoSOShip
	{
		#region Constants
		/// <summary>
		/// Resource group name passed to Strings.MessageStringGet, so every localized validation
		/// and error message in this class is looked up under it.
		/// </summary>
		const string ME_NAME = "CoSOShip";
		const int RMA_SHIP_ARRIVE = 0;
		const int RMA_ARRIVE = 1;
		const int RMA_SHIP = 2;
		/// <summary>
		/// The date period and posting period are derived together by the TransDate setter; the
		/// posting period can later be replaced through OverridePeriod or by the period argument to
		/// Void.
		/// </summary>
		private int _lngDatePeriod;
		private int _lngPeriod;
		private NDouble _dblWeight;
		/// <summary>
		/// The details collection that LegacySave stores and the validators read; UseScanned swaps
		/// this reference between the full set and the scanned set.
		/// </summary>
		private CoSOShipDetails _objDetails;
		/// <summary>
		/// Scanned copy of the details built by CopyDetailsToScanned and filled by DistributeScans;
		/// it becomes the saved set when UseScanned(true) runs.
		/// </summary>
		private CoSOShipDetails _objScannedDetails;
		/// <summary>
		/// Second reference to the full details set, kept so UseScanned(false) can restore it after
		/// the scanned set has replaced _objDetails.
		/// </summary>
		private CoSOShipDetails _objNonScannedDetails;
		private CoSOShipPackages _objPackages;
		/// <summary>
		/// Created empty on first read of SourceDetailLinks; nothing in this class adds entries to
		/// it.
		/// </summary>
		private CoSOFulFillDetailSourceLinks _objSourceDetailLinks;
		/// <summary>
		/// Built from detail serial numbers by LoadTrackingEquipments; it stays null when equipment
		/// tracking is disabled or the details were never loaded, and ClearTrackingEquipments
		/// resets it so the next read rebuilds it.
		/// </summary>
		private CoSCTrackingEquipments _objTrEquipments;
		private NBoolean _bIsVoid;
		private bool _bIsReversal;
		/// <summary>
		/// Set by LegacyLoad; in reverse mode LoadDetails selects lines with quantity still open
		/// for reversal, and LoadPackages skips its query.
		/// </summary>
		private NBoolean _bReverseMode;
		/// <summary>
		/// Written by SetForVoid and read by Void to decide whether the sales order's line
		/// quantities are reset to canceled after the void is saved.
		/// </summary>
		private NBoolean _bSetOrderLineItemsToCancelOnVoid;
		/// <summary>
		/// Cache behind the SOOrder property, also read directly by LegacySave to take tax settings
		/// without loading the order.
		/// </summary>
		private CoSOOrder _oSOOrder;
		/// <summary>
		/// Collects ValidateForAutoShip messages; this class creates it lazily and never clears it,
		/// so messages from earlier calls remain.
		/// </summary>
		private CoResults _oValidateMessage;
        private NInt32 _nMode;
		#endregion

        #region Methods
        // Load method with new Sale Shipment Management
		public void Load(NInt32 lShipmentID, NBoolean bReverseMode)
		{
            // LegacyLoad must run first because the store lookup below is keyed by the
            // ShipmentNumber it loads.
            LegacyLoad(lShipmentID, bReverseMode);

            // If the store lookup or the mapping throws, the exception is discarded and the object
            // keeps the values LegacyLoad loaded.
            try
            {
                var shipment = new GetShipmentByNumber(new GetShipmentByNumberJsonStoreQuery())
                    .Execute(new[] { ShipmentNumber });
                var shipToMap = new SOShipToTransactionPseudoMap();
                shipToMap.Map((this, shipment));
            }
            catch (Exception) {
            }            
        }

        // Load Pure Legacy
        public void LegacyLoad(NInt32 lShipmentID, NBoolean bReverseMode)
		{
			Results rstShipment = null;
			Command oCmd = new Command();

			// The reverse flag is stored before either branch so that later lazy loads of details
			// and packages honour it for new shipments as well as loaded ones.
			_bReverseMode = bReverseMode;

			// An ID equal to Basic.IDNull means a new, unsaved shipment: header text is blanked,
			// IDs are set to IDNull and money, weight and flags are zeroed instead of querying.
			if (lShipmentID == Basic.IDNull)
			{
				// new mode
				_lngShipmentID = Basic.IDNull;
				_strShipmentNumber = "";
				_dtmTransDate = Basic.DateNull;
				_lngDatePeriod = 0;
				_lngPeriod = 0;
				_strDescription = "";
				_strShipToName = "";
				_strShipToAttn = "";
				_strShipToAddress = "";
				_strShipToCity = "";
				_strShipToState = "";
				_strShipToZip = "";
				_strShipToCountry = "";
				_strPONumber = "";
				_lngSOID = Basic.IDNull;
				_lngSalesRepID = Basic.IDNull;
				_lngShipMethodID = Basic.IDNull;
				_lngPicketID = Basic.IDNull;
				_lngJobID = Basic.IDNull;
				_strTrackingNumbers = "";
				_strShipmentNotes = "";
				_lngBranchID = Basic.IDNull;
				_curFreightCost = 0;
				_curFreight = 0;
				_dblWeight = 0.0;
				_bIsVoid = false;
				_bIsReversal = false;
				_dblTotal = 0;
			}
			else
			{
				// Loads the header through the SO_Shipment_Load stored procedure with the shipment
				// ID as its only parameter.
				oCmd.SetProcedure("SO_Shipment_Load", 1);
				oCmd.AddInt("@vi_ShipmentID", lShipmentID);

				// If no row comes back, every field keeps its earlier value; the result set is
				// closed in both cases.
				if (Connection.ExecuteCommandWithRs(oCmd, out rstShipment))
				{
					_lngFulfillID = rstShipment.FieldValueInt("FulFillID");
					_lngShipmentID = rstShipment.FieldValueInt("ShipmentID");
					_strShipmentNumber = rstShipment.FieldValueString("ShipmentNumber");

					_lCustomerID = rstShipment.FieldValueInt("CustomerID");
					_lBillToID = rstShipment.FieldValueInt("BillToID");
					_lShipToID = rstShipment.FieldValueInt("ShipToID");
					_lngTransactionTypeID = rstShipment.FieldValueInt("TransactionTypeID");
					_dtmTransDate = rstShipment.FieldValueDateTime("Date");
					_lngDatePeriod= rstShipment.FieldValueInt("DatePeriod");
					_dtmDeliveryDate = rstShipment.NZFieldValueDateTime("DeliveryDate");
					_dtmEstDeliveryDate = rstShipment.NZFieldValueDateTime("EstDeliveryDate");
					_lngPeriod = rstShipment.FieldValueInt("Period");
					_strDescription = rstShipment.FieldValueString("Description");
					_strShipToName = rstShipment.FieldValueString("ShipToName");
					_strShipToAttn = rstShipment.FieldValueString("ShipToAttn");
					_strShipToAddress = rstShipment.FieldValueString("ShipToAddress");
					_strShipToCity = rstShipment.FieldValueString("ShipToCity");
					_strShipToState = rstShipment.FieldValueString("ShipToState");
					_strShipToZip = rstShipment.FieldValueString("ShipToZip");
					_strShipToCountry = rstShipment.FieldValueString("ShipToCountry");
					_strPONumber = rstShipment.FieldValueString("PONumber");
					_lngSOID = rstShipment.NZFieldValueInt("SOID");
					_lngSalesRepID = rstShipment.NZFieldValueInt("SalesRepID");
					_lngShipMethodID = rstShipment.NZFieldValueInt("ShipMethodID");
					_lngPicketID = rstShipment.NZFieldValueInt("PicketID");
					_lngJobID = rstShipment.NZFieldValueInt("JobID");
					_strTrackingNumbers = rstShipment.FieldValueString("TrackingNumbers");
					_strShipmentNotes = rstShipment.FieldValueString("ShipmentNotes");
					_lngBranchID = rstShipment.FieldValueInt("BranchID");
					_curFreightCost = rstShipment.FieldValueCurrency("FreightCost");
					_curFreight= rstShipment.FieldValueCurrency("Freight");
					_dblWeight = rstShipment.FieldValueDouble("Weight");
					_bIsVoid = rstShipment.FieldValueBool("Void");
					_bIsReversal = rstShipment.FieldValueBool("Reversal");
					// The Total column is read as a double and stored as the currency type; the
					// Total property converts it back to double.
					_dblTotal = (NCurrency)rstShipment.FieldValueDouble("Total");
				}
				Connection.CloseResults(rstShipment);
			}

			// Dropping the cached details makes the next read of Details query the lines of the
			// newly loaded shipment instead of returning lines from a previous load.
			_objDetails = null;
			oCmd = null;
		}
		#endregion
		#region Properties
		public coSHSpecialMessages Messages { get; set; } = new coSHSpecialMessages();
		private NInt32 _lngShipmentID = Basic.IDNull;
		private NString _strShipmentNumber = String.Empty;
		private NInt32 _lngFulfillID = Basic.IDNull;
		private NDateTime _dtmTransDate = Basic.DateNull;
		private NDateTime _dtmEstDeliveryDate = Basic.DateNull;
		private NDateTime _dtmDeliveryDate = Basic.DateNull;
		private NInt32 _lCustomerID = Basic.IDNull;
		private NInt32 _lBillToID = Basic.IDNull;
		private NInt32 _lShipToID = Basic.IDNull;
		private NString _strDescription = String.Empty;
		private NString _strShipToName = String.Empty;
		private NString _strShipToAttn = String.Empty;
		private NString _strShipToAddress = String.Empty;
		private NString _strShipToCity = String.Empty;
		private NString _strShipToState = String.Empty;
		private NString _strShipToZip = String.Empty;
		private NString _strShipToCountry = String.Empty;
		private NString _strPONumber = String.Empty;
		private NInt32 _lngSOID = Basic.IDNull;
		private NInt32 _lngSalesRepID = Basic.IDNull;
		private NInt32 _lngShipMethodID = Basic.IDNull;
		private NInt32 _lngPicketID = Basic.IDNull;
		private NInt32 _lngJobID = Basic.IDNull;
		private NString _strTrackingNumbers = String.Empty;
		private NString _strShipmentNotes = String.Empty;
		private NInt32 _lngBranchID = Basic.IDNull;
		private NCurrency _curFreightCost = 0;
		private NCurrency _curFreight = 0;
		private NInt32 _lngTransactionTypeID = Basic.IDNull;
		private NInt32 _lVoidingID = Basic.IDNull;
		private NCurrency _dblTotal = 0;

		#region With Functions and Sets

		/// <summary>
		/// Cache for the SONumber property, filled from SOOrders on first read.
		/// </summary>
		private NString _SONumber_strSONumber = String.Empty;

		#endregion		
		#endregion

		#region XT Properties - To support XT wrapper components. 

		/// <summary>
		/// Starts in the operating currency at rate 1, so Save stays on the legacy-only path unless
		/// more than one currency is supported or the transaction currency is changed.
		/// </summary>
		public CoSOShip() : base() 
		{
			TransactionCurrency = Currency.OperatingCurrency;
			ConversionRate = 1.0m;
		}
		
		public NInt32 Mode
		{
			set 
			{
				_nMode = value;
			}
		}

		public NInt32 TransactionTypeID
		{
		        get { return _lngTransactionTypeID; }
		        set { _lngTransactionTypeID = value;}
		}
		
		/// <summary>
		/// Read-only; the void flag is set only by LegacyLoad from the Void column and by CopyFrom.
		/// </summary>
		public NBoolean IsVoid
		{
			get { return _bIsVoid; }                
		}
		
		public bool IsReversal
		{
			get { return _bIsReversal; }
			set { _bIsReversal = value; }
		}

		/// <summary>
		/// True when any bin row of the linked sales order has a non-zero back-ordered quantity;
		/// without a linked order it returns false without querying.
		/// </summary>
		public NBoolean BackOrderedQuantitiesExist
		{
			get
			{
                NBoolean bResult = false;

				if (_lngSOID != Basic.IDNull)
				{
					// For example, one SOOrderDetailBins row with BackOrdered 2 gives a count of
					// 1, and 1 > 0 yields true.
					bResult = (Connection.GetSingleDBValueDouble("COUNT(*)", "SOOrderDetailBins", "SOID = "+_lngSOID+" AND BackOrdered <> 0") > 0);
				}

				return bResult;
			}
		}

		#endregion XT Properties


		#region CISA Implementation


		/// <summary>
		/// ID and TextID return the same values as ShipmentID and ShipmentNumber.
		/// </summary>
		public NInt32 ID { get { return _lngShipmentID; } }

		public NString TextID { get { return _strShipmentNumber; } }

		public NString Description 
		{
			get { return _strDescription;}
			set{_strDescription = value;}
		}

		public NInt32 ShipmentID { get { return _lngShipmentID; } }
		public NString ShipmentNumber { get { return _strShipmentNumber; }set { _strShipmentNumber = value; } }
		public NInt32 FulfillID { get { return _lngFulfillID; } }

		public NDateTime TransDate 
		{
			get { return _dtmTransDate; }
            // Setting the date recalculates the date period from the AR module's period setting
            // and the new date, then derives the posting period from that date period; any earlier
            // OverridePeriod value is overwritten, so set the date first and the override second.
            set {
                CoGL oGL = new CoGL();
                _dtmTransDate = value;
                _lngDatePeriod = oGL.MakeDatePeriod(CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.AR), value);
                _lngPeriod = oGL.MakePostPeriod(CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.AR), _lngDatePeriod);
            }
		}

		public NInt32 DatePeriod { get { return _lngDatePeriod; } }
		public NInt32 Period { get { return _lngPeriod; } }
		/// <summary>
		/// Write-only; replaces only the posting period, while the date period stays as derived
		/// from TransDate.
		/// </summary>
		public NInt32 OverridePeriod { set { _lngPeriod = value; } }

		public NString ShipToName { get { return _strShipToName; } set { _strShipToName = value; } }
		public NString ShipToAttn { get { return _strShipToAttn; } set { _strShipToAttn = value; } }
		public NString ShipToAddress { get { return _strShipToAddress; } set { _strShipToAddress = value; } }
		public NString ShipToCity { get { return _strShipToCity; } set { _strShipToCity = value; } }
		public NString ShipToState { get { return _strShipToState; } set { _strShipToState = value; } }
		public NString ShipToZip { get { return _strShipToZip; } set { _strShipToZip = value; } }
		public NString ShipToCountry { get { return _strShipToCountry; } set { _strShipToCountry = value; } }
		public NString PONumber { get { return _strPONumber; } set { _strPONumber = value; } }
		public NInt32 SOID { get { return _lngSOID; } set { _lngSOID = value; } }
		public NString SONumber 
        { 
			get
			{
                // The order number is queried only while the cache is empty and an order is
                // linked; once a non-empty number is cached it is returned even if SOID changes
                // afterwards.
                if (_SONumber_strSONumber.Length == 0 && SOID != Basic.IDNull)
                {
	                _SONumber_strSONumber = Connection.GetSingleDBValueNZString("SONumber", "SOOrders", "SOID = " + SOID);
                }
				return _SONumber_strSONumber;
            } 
        }
        public NInt32 SalesRepID { get { return _lngSalesRepID; } set { _lngSalesRepID = value; } }
		public NInt32 ShipMethodID { get { return _lngShipMethodID; } set { _lngShipMethodID = value; } }
		public NInt32 PicketID { get { return _lngPicketID; } set { _lngPicketID = value; } }
		public NInt32 JobID { get { return _lngJobID; } set { _lngJobID = value; } }
		public NString ShipmentNotes { get { return _strShipmentNotes; } set { _strShipmentNotes = value; } }
		//default function if field is not initialized
		public NString TrackingNumbers
		{
			get
			{
				// Once the packages collection exists, tracking numbers are built from the
				// packages instead of the stored string; the check reads the field so this getter
				// never triggers a package load by itself.
				if (_objPackages != null)
					return Packages.GetTrackingNumbers();
				
				return _strTrackingNumbers;
			}
		}

		public NDateTime DeliveryDate { get { return _dtmDeliveryDate; } set{_dtmDeliveryDate = value;} }

		public NDateTime EstDeliveryDate { get { return _dtmEstDeliveryDate; } set{_dtmEstDeliveryDate = value;} }

		public NInt32 CustomerID { get { return _lCustomerID; } set { _lCustomerID = value; } }
        public NInt32 BillToID { get { return _lBillToID; } set { _lBillToID = value; } }
        public NInt32 ShipToID { get { return _lShipToID; } set { _lShipToID = value; } }


		public CoSOShipDetails Details
		{
			get
			{
				// Lazy load: the first read runs LoadDetails for the current shipment ID and
				// reverse mode.
				if(_objDetails == null)
				{
					LoadDetails();				
				}
				return _objDetails;
			}
		}

		public CoSOShipPackages Packages
		{
			get
			{
				// Lazy load through LoadPackages, which leaves the collection empty in reverse
				// mode.
				if(_objPackages == null)
				{
					LoadPackages();				
				}
				return _objPackages;
			}
		}

		public CoSOFulFillDetailSourceLinks SourceDetailLinks
		{
			get
			{
				if(_objSourceDetailLinks == null)
				{
					LoadSourceDetailLinks();				
				}
				return _objSourceDetailLinks;
			}
		}

		public NInt32 BranchID { get { return _lngBranchID;}  set {_lngBranchID = value;} }
		
        public NCurrency FreightCost { get { return _curFreightCost; } set { _curFreightCost = value; }  }
		public NCurrency Freight { get { return _curFreight; } set { _curFreight = value; } }
		
		public NDouble Weight { get { return _dblWeight; } set { _dblWeight = value; } }
		                                                                       
		public NDouble Total { get { return (NDouble)_dblTotal; } }

		public CoResults ValidateMessage
		{
			get
			{
				if(_oValidateMessage == null)
				{
					_oValidateMessage = new CoResults();
				}
				return _oValidateMessage;
			}
		}

		#region ScannedDetails

		public CoSOShipDetails ScannedDetails
		{
			get
			{
				// Created empty on first read; only CopyDetailsToScanned and DistributeScans fill
				// it.
				if(_objScannedDetails == null)
				{
					_objScannedDetails = new CoSOShipDetails();
				}
				return _objScannedDetails;
			}
		}

		#endregion

		#region SOOrder

		public CoSOOrder SOOrder
		{
			get
			{
				CoSO SOs = null;

				// The order is resolved once and cached: when SOID is unset the cache holds an
				// empty CoSOOrder, and it is not rebuilt when SOID changes later, so it should
				// first be read after SOID is final.
				if (_oSOOrder == null)
				{
					SOs = new CoSO();

					_oSOOrder = new CoSOOrder();
					
					if (_lngSOID != Basic.IDNull)
					{
						_oSOOrder = SOs.SalesOrders[_lngSOID];
					}

					SOs = null;
				}

				return _oSOOrder;
			}
		}

		#endregion

		#region TransEquipments

		public CoSCTrackingEquipments TrackingEquipments
		{
			get
			{
				// While LoadTrackingEquipments leaves the field null (tracking disabled or details
				// not loaded), every read retries the load and returns null.
				if (_objTrEquipments == null)
				{
					LoadTrackingEquipments();				
				}
				return _objTrEquipments;
			}
		}

		#endregion		


		#endregion //CISA Implementation

		#region Main Functions

		// Legacy wrapper
		public void Load(NInt32 lShipmentID)
		{
			// Single-argument overload that loads in normal, non-reverse mode.
			Load(lShipmentID, false);
		}

		private void LoadDetails()
		{
			SQLString sqlDetails = new SQLString();

			_objDetails = new CoSOShipDetails();
			// Keeps the full set reachable so UseScanned(false) can return to it after scans
			// replace _objDetails.
			_objNonScannedDetails = _objDetails;

			// The lines are queried only for a non-zero shipment ID; otherwise the collection
			// stays empty.
			if (_lngShipmentID != 0)
			{
				//For a reverse mode, select all details.
				if (_bReverseMode)
				{
					// The reverse-mode query keeps only lines whose quantity is not yet fulfilled
					// or reversed, and reports the ship quantity as both SO quantity and SO
					// shipped with zero back-ordered and canceled. For example, ShipQuantity 5
					// with 2 fulfilled and 0 reversed leaves 3 and is included, while 5 fulfilled
					// leaves 0 and is excluded.
					sqlDetails.Append(@" SELECT sd.*, 
							i.Item,
							sod.LineNumber [SOLineNumber],
							sd.ShipQuantity [SOQuantity],
							sd.ShipQuantity [SOShipped],
							0 [SOBackOrdered],
							0 [SOCanceled]
							FROM SOFulFillDetails sd  
							  INNER JOIN ICItems i ON i.ItemID = sd.ItemID 
							  LEFT JOIN SOOrderDetails sod ON sod.SOID = sd.SOID AND sod.DetailID = sd.SODetailID
						WHERE sd.ShipQuantity <> 0 AND (sd.ShipQuantity - sd.ShipQuantityFulFilled - sd.ShipQuantityReversed) <> 0 " +
						"  AND sd.ShipmentID = [@ShipmentID] ");
					
					sqlDetails.addInt("@ShipmentID", _lngShipmentID);
				}
				else
				{
					// The normal query takes the sales order figures from the matching order line;
					// because of the LEFT JOIN, ISNULL turns them into zeros for shipment lines
					// with no order line. Both queries skip lines with zero ship quantity.
					sqlDetails.Append(@" SELECT sd.*, 
							i.Item,
							sod.LineNumber [SOLineNumber],
							ISNULL(sod.Quantity,0) [SOQuantity],
							ISNULL(sod.Shipped,0) [SOShipped],
							ISNULL(sod.BackOrdered,0) [SOBackOrdered],
							ISNULL(sod.Canceled,0) [SOCanceled]
							FROM SOFulFillDetails sd  
							  INNER JOIN ICItems i ON i.ItemID = sd.ItemID 
							  LEFT JOIN SOOrderDetails sod ON sod.SOID = sd.SOID AND sod.DetailID = sd.SODetailID
						WHERE sd.ShipQuantity <> 0 AND sd.ShipmentID = [@ShipmentID] ");
					
					sqlDetails.addInt("@ShipmentID", _lngShipmentID);
				}

				// The shipment number field is passed by reference to InitData along with the ID
				// and reverse flag.
				_objDetails.InitData(sqlDetails.getSQLString(), _lngShipmentID, _bReverseMode, ref _strShipmentNumber);
			}
			
			sqlDetails = null;
		}

		private void LoadPackages()
		{
			string sqlPackages = string.Empty;

			_objPackages = new CoSOShipPackages();

			// Packages are queried only for a non-zero shipment ID outside reverse mode; otherwise
			// the new collection stays empty.
			if (_lngShipmentID != 0 && !_bReverseMode)
			{
				sqlPackages = "SELECT * FROM SOShipmentPackages " +
					"WHERE ShipmentID = " + _lngShipmentID;

				_objPackages.InitData(sqlPackages, _lngShipmentID);
			}
		}

		private void LoadSourceDetailLinks()
		{
			_objSourceDetailLinks = new CoSOFulFillDetailSourceLinks();
		}

		/// <summary>
		/// Clearing both IDs makes the next LegacySave insert new fulfillment and shipment rows
		/// instead of updating the loaded ones, and the reversal flag is written to the new
		/// shipment row.
		/// </summary>
		public void SetReverseModeForSave()
		{
			string sqlSource = string.Empty;

			//Clear ids
			_lngShipmentID = Basic.IDNull;
			_lngFulfillID = Basic.IDNull;

			//Set reverse flag
			_bIsReversal = true;			
		}

		/// <summary>
		/// Copies header values only; lines, IDs, freight, weight and totals are not copied.
		/// TransDate goes through its setter, so the periods are recomputed from the copied date
		/// rather than taken from the source.
		/// </summary>
		public void CopyFrom(CoSOShip objShip)
		{
			_strShipmentNumber = objShip.ShipmentNumber;
			_lCustomerID = objShip.CustomerID;
            _lBillToID = objShip.BillToID;
            _lShipToID = objShip.ShipToID;
            TransDate = objShip.TransDate;
			_strDescription = objShip.Description;
			_strShipToName = objShip.ShipToName;
			_strShipToAttn = objShip.ShipToAttn;
			_strShipToAddress = objShip.ShipToAddress;
			_strShipToCity = objShip.ShipToCity;	
			_strShipToState = objShip.ShipToState;
			_strShipToZip = objShip.ShipToZip;
			_strShipToCountry = objShip.ShipToCountry;
			_strPONumber = objShip.PONumber;
			_lngSOID = objShip.SOID;
			_lngSalesRepID = objShip.SalesRepID;
			_lngShipMethodID = objShip.ShipMethodID;
			_lngPicketID = objShip.PicketID;
			_lngJobID = objShip.JobID;
			_lngBranchID = objShip.BranchID;
			_bIsVoid = objShip.IsVoid;
			_bIsReversal = objShip.IsReversal;
		}


		#region Void

		/// <summary>
		/// Turns the loaded shipment into a new reversing shipment and saves it, keeping the
		/// original ID in _lVoidingID so LegacySave marks the new row as void and passes that ID to
		/// the posting procedure. Quantities are not negated here; SetForVoid does that on the
		/// loaded details.
		/// </summary>
		public NInt32 Void(NInt32 lngPeriod)
		{
			bool InTransaction = false;

			try
			{
				// A period of zero or less keeps the current posting period.
				if (lngPeriod > 0)
				{
					_lngPeriod = lngPeriod;
				}

				//Transform description to void description.
				_strDescription = ("[Void - " + _strShipmentNumber + "] " + _strDescription).Substring(0, Math.Min(("[Void - " + _strShipmentNumber + "] " + _strDescription).Length, 255));

				//Set count so the shipment number is incremented.
				_strShipmentNumber = "(Next)";

				//Hold onto old id so that we can mark the older record as voided. 
				_lVoidingID = _lngShipmentID;

				//Set these ids to Basic.IDNull, to tell the save method to insert new records for them.
				_lngShipmentID = Basic.IDNull;
				_lngFulfillID = Basic.IDNull;

				//Set reverse flag
				_bIsReversal = true;

				// The save and the order-line reset share this transaction, so a failure in either
				// one rolls both back.
				Connection.BeginTrans("CoSOShip.Void", ref InTransaction);

				//Save itself.
				Save();

				//Set the order line level Qty's to cancelled if bSetOrderLineItemsToCancelOnVoid is true
				if (_bSetOrderLineItemsToCancelOnVoid && _lngSOID != Basic.IDNull)
				{

					// Runs only when SetForVoid asked for canceled order lines and the shipment is
					// linked to a sales order.
					SOOrder.ResetAndSaveCanceledItems();  // reset the order details/bins then save them 

				}

				Connection.CommitTrans("CoSOShip.Void", ref InTransaction);
                // LegacySave has already replaced _lngShipmentID with the inserted row's ID, so
                // this returns the ID of the new voiding shipment, not the original.
                return _lngShipmentID;
            }
			finally
			{
				// The flag is still true only when CommitTrans was not reached, for example
				// because Save threw.
				if (InTransaction)
				{
					Connection.RollbackTrans("CoSOShip.Void", InTransaction);
				}
			}
		}

		/// <summary>
		/// Works on _objDetails directly, so the details must already be loaded (for example by
		/// reading Details) or this throws. Cancellation runs before negation, so SODetailCanceled
		/// and each bin's CanceledQty receive the positive original quantities: a line of 3 gets
		/// canceled 3 and then quantity -3.
		/// </summary>
		public void SetForVoid(NBoolean bSetOrderLineItemsToCancelOnVoid)
		{
			_bSetOrderLineItemsToCancelOnVoid = bSetOrderLineItemsToCancelOnVoid;

			if (bSetOrderLineItemsToCancelOnVoid)
			{
				CancelVoidedItemsOnSalesOrder();
			}
			ReverseQuantity();
			for (int i=0; i < _objDetails.Count; i++)
			{
				_objDetails[i].ShipmentNumber = "";
			}
		}

		/// <summary>
		/// Negates every line quantity and every bin quantity in place; a second call restores the
		/// original signs.
		/// </summary>
		public void ReverseQuantity()
		{
			int i;
			int j;
									
			for (i=0; i < _objDetails.Count; i++)
			{
				_objDetails[i].Quantity = -(_objDetails[i].Quantity);
				
				for (j=0;j < _objDetails[i].ShipBins.Count; j++)
				{
					_objDetails[i].ShipBins[j].Quantity = -(_objDetails[i].ShipBins[j].Quantity);
				}
			}
		}

		/// <summary>
		/// CancelVoidedItemsOnSalesOrder.  Loops through the Details collection (With respective number bins) and sets:
		/// Detail's Cancel, Cancel Bins, and Serial numbering.
		/// </summary>
		/// <remarks></remarks>
		private void CancelVoidedItemsOnSalesOrder()
		{
			int i;
			int j;
			
			for (i = 0; i < _objDetails.Count; ++i)
			{
				_objDetails[i].SODetailCanceled = _objDetails[i].Quantity;

                if (_objDetails[i].SerialNumberWasAllocated)
                {
                    _objDetails[i].SerialNumberWasAllocated = false;
                }

				for (j = 0; j < _objDetails[i].ShipBins.Count; ++j)
				{
					_objDetails[i].ShipBins[j].CanceledQty = _objDetails[i].ShipBins[j].Quantity;
				}
				
			}
		}
		
		#endregion //Void		

		/// <summary>
		/// Throws at the first problem: an empty shipment raises an ApplicationException and a
		/// stocked or binned line whose bins don't sum to its quantity raises an
		/// InformationalException. Non-stocked lines without bins are not checked.
		/// </summary>
		public void ValidateShipmentForPosting()
		{
			double total = 0;

			// Reading Details here triggers the lazy load when the lines were never read.
			if (Details.Count == 0)
			{
				//Cannot call _objMsg.ThrowMessage because object model may not be instantiated for reverse mode
				throw new ApplicationException("Shipment must have details.");
			}

			for (int i = 0; i < Details.Count; i++)
			{
				if (Details[i].Stocked || (Details[i].ShipBins.Count != 0))
				{
					total = 0;

					for (int intBinCtr = 0; intBinCtr < Details[i].ShipBins.Count; intBinCtr++)
					{
						total += Details[i].ShipBins[intBinCtr].Quantity;
					}

					// For stocked or binned lines, the bins must add up exactly to the line
					// quantity. The sums are compared as decimals, so fractional splits such as
					// tenths add up exactly.
					if ((decimal)total != (decimal)Details[i].Quantity)
					{
						// The line number in the message is the zero-based index into Details.
						throw new InformationalException("The quantity distribution of the bins does not match.\r\n\r\n - Line Item: '" + i + "' - Item number: '" + Details[i].Item + "'");
					}
				}
			}
		}

		/// <summary>
		/// Gathers every problem into ValidateMessage instead of throwing, so the caller must
		/// inspect ValidateMessage afterwards to decide whether auto-shipping can proceed.
		/// </summary>
		public void ValidateForAutoShip()
		{
			NString strBadResults = "";
			var iDetailsCount = Details.Count;
			var objNegativeInventoryCheck = new clsNegativeInventoryCheck();
			int iOrgID;

			for (var iLoop = 0; iLoop < iDetailsCount; iLoop++)
			{
				// Serialization is checked against the item record on the connection; the
				// question-mark serial is the value CreateFromSalesOrder and SetDetailsFromPicket
				// give serialized lines that have no serial yet.
				if (CoConnection.Instance.IC.Items[Details[iLoop].ItemID].Serialized)
				{
					if (Details[iLoop].SerialNumber == "?????????" || Details[iLoop].SerialNumber.Trim() == "") //add Details[i].SerialNumber == "" to identify blank  Serial number
					{
						ValidateMessage.AddValues(Strings.MessageStringGet(ME_NAME, "ASerialNumberIsRequiredItemNumberMOsoshipDetailsIItem", new object[] { Details[iLoop].Item }) + "\r\n", -1);
					}
					
				}

				NDouble dblBinsToShipQuantity = 0;
				// ValidateBins reports bad bins in strBadResults and returns the bin total through
				// the second ref argument, which the bin-distribution check below compares with
				// the line.
				var retVal = Details[iLoop].ValidateBins(ref strBadResults, ref dblBinsToShipQuantity);
				if (!retVal)
				{
					ValidateMessage.AddValues(strBadResults, -1);
				}					
				// Only lines with a positive order quantity are checked, so return lines with
				// negative order quantities skip both checks. For example, ordered 10, shipped 6
				// and canceled 1 with 4 on this shipment gives 11, which exceeds 10 and is
				// reported.
				if (Details[iLoop].SOQuantity > 0)
				{
					if (Details[iLoop].SOQuantity < (Details[iLoop].SOShipped + Details[iLoop].Quantity + Details[iLoop].SOCanceled))
					{
						ValidateMessage.AddValues(Strings.MessageStringGet(ME_NAME, "YouMayNotShipMoreThanWasOrderedItemNumberMOsoshipDetailsIItem", new object[] { Details[iLoop].Item }) + "\r\n", -1);
					}
					// The bin total must equal the ship quantity only for stocked lines; the
					// decimal casts compare the values after double rounding noise is dropped.
					if ((decimal)dblBinsToShipQuantity != (decimal)Details[iLoop].Quantity && Details[iLoop].Stocked)
					{
						ValidateMessage.AddValues(Strings.MessageStringGet(ME_NAME, "TheBinDistributionDoesNotMatchTheQuantityToShipItemNumberMOsoshipDetailsIItem", new object[] { Details[iLoop].Item }) + "\r\n", -1);
					}
				}
			}

			strBadResults = "";			
			// Resolving shipped bins here can insert bins and update warehouse defaults, as
			// PopulateShippedBinIDs does whenever a warehouse lacks a default shipped bin.
			if (!PopulateShippedBinIDs(ref strBadResults, false))
			{
				ValidateMessage.AddValues(strBadResults + "\r\n", -1);
			}

			strBadResults = "";
			// The negative inventory check returns the message text and an organisation ID, which
			// is passed as the second argument when the message is added.
			if (!objNegativeInventoryCheck.ValidateSalesShipment(this, out strBadResults, out iOrgID))
			{
				ValidateMessage.AddValues(strBadResults + "\r\n", iOrgID);
			}

			// Any tracked equipment on the lines blocks auto-shipping.
			if (TrackingEquipments != null && TrackingEquipments.Count > 0)
			{
				ValidateMessage.AddValues("Item(s) on the sales order have an Equipment History Tracking configuration that prevents automatic shipping.\r\n", -1);
			}
		}

		public void CreateFromSalesOrder(NInt32 lngSOID, NBoolean bArrivalMode)
		{
			// Overload with no detail filter, so every open line and bin of the order is brought
			// in.
			CreateFromSalesOrder(lngSOID, bArrivalMode, null);
		}

		/// <summary>
		/// Replaces the current details with the order's open lines and copies the order header
		/// onto this shipment. dSpecifiedDetails, when given, maps order DetailIDs to the
		/// SODetailBinIDs to include; null means all open lines and all their open bins.
		/// </summary>
		public void CreateFromSalesOrder(NInt32 lngSOID, NBoolean bArrivalMode, Dictionary<int, List<int>> dSpecifiedDetails)
		{
			Results rstSalesOrder = null;
			Results rstBins = null;
			NString strSQL = string.Empty;
			NInt32 lngSODetailID = Basic.IDNull;
			CoIC objIC = new CoIC();

			// For an already loaded shipment, reading Details first runs the lazy load; the
			// collection is then cleared and refilled from the order.
			Details.Clear();

			// The bill-to customer is joined with INNER JOIN, so if no customer row matches, no
			// header fields are set and SOID stays unchanged.
			strSQL = "SELECT o.CustomerID, o.LocationID, o.BillToID, o.Description, " +
				"o.ShipToName, o.ShipToAttn, o.ShipToAddress, o.ShipToCity, o.ShipToState, o.ShipToZip, o.ShipToCountry, " +
				"o.PONumber, o.SalesRepID, o.ShipMethodID, o.JobID, o.BranchID, c.ConsolidatedBillingEnabled, c.ConsolidatedBillingFlag, " +
				"c.ConsolidatedBillingDefaultMin, c.ConsolidatedBillingNextBillingDate " +
				"FROM SOOrders o " +
				"INNER JOIN ARCustomers c ON c.CustomerID = o.BillToID " +
				"WHERE " +
				"SOID = " + lngSOID;

			if (Connection.GetResults(strSQL, out rstSalesOrder))
			{
				// The date is set through TransDate so the periods are derived, and the "(Next)"
				// number tells LegacySave to draw a new shipment number from the counter.
				TransDate = DateTime.Today;
				ShipmentNumber ="(Next)";

				_lCustomerID = rstSalesOrder.FieldValueInt("CustomerID");
                _lBillToID = rstSalesOrder.FieldValueInt("BillToID");
				_lShipToID = rstSalesOrder.NZFieldValueInt("LocationID");

                // When the order has no location, the ship-to falls back to the customer.
                if (_lShipToID == Basic.IDNull)
				{
					_lShipToID = _lCustomerID;
				}

				Description = rstSalesOrder.FieldValueString("Description");
				ShipToName = rstSalesOrder.FieldValueString("ShipToName");
				ShipToAttn = rstSalesOrder.FieldValueString("ShipToAttn");
				ShipToAddress = rstSalesOrder.FieldValueString("ShipToAddress");
				ShipToCity = rstSalesOrder.FieldValueString("ShipToCity");
				ShipToState = rstSalesOrder.FieldValueString("ShipToState");
				ShipToZip = rstSalesOrder.FieldValueString("ShipToZip");
				ShipToCountry = rstSalesOrder.FieldValueString("ShipToCountry");
				PONumber = rstSalesOrder.FieldValueString("PONumber");
				SOID = lngSOID;
				SalesRepID = rstSalesOrder.NZFieldValueInt("SalesRepID");
				ShipMethodID = rstSalesOrder.NZFieldValueInt("ShipMethodID");
				PicketID = Basic.IDNull;
				JobID = rstSalesOrder.NZFieldValueInt("JobID");
				BranchID = rstSalesOrder.FieldValueInt("BranchID");
				FreightCost = 0;
			}
			Connection.CloseResults(rstSalesOrder);

			//Relating shipment to the sales order currency code
			TransactionCurrency = SOOrder.Currency;
			ConversionRate = SOOrder.ConversionRate;


			// ABS lets return lines with negative quantities qualify: Quantity -5 with Shipped -2
			// and nothing canceled or back-ordered gives 2 < 5, so the line is open.
			strSQL = "SELECT i.Serialized, i.Item, ItemDesc = i.Description, i.StandardQty, i.InventoryCodeID, od.*, " +
				"UM = u.TextID, e.Location [LocationNotes] FROM SOOrderDetails od " +
                "INNER JOIN ICItems i ON od.ItemID = i.ItemID " +
				"INNER JOIN ICUnits u ON u.ID = od.UMID " +
				"LEFT JOIN SCEquipments e ON e.EquipmentID = od.EquipmentID " +
				"WHERE od.SOID = " + lngSOID + " " +  
				" AND ABS(od.Shipped) < ABS((od.Quantity - od.Canceled - od.BackOrdered)) ";

			// Arrival mode brings in only return lines; otherwise only non-return lines are
			// shipped.
			if (bArrivalMode)
			{
				strSQL += " AND od.IsReturn = 1 ";
			}
			else
			{
				strSQL += " AND od.IsReturn = 0 ";
			}

			if (dSpecifiedDetails != null)
			{
				// Limits the lines to the keys of the filter dictionary.
				strSQL += " AND od.DetailID IN (" + StringUtils.GetKeysAsStringList(dSpecifiedDetails) + ") ";
			}

			strSQL += " ORDER BY od.DetailID ASC";

			CoICDetailBin defaultBin = null;
			CoICDetailBins defaultBins = null;
			CoSOShipDetail shipDetail = null;

			int serializedQTY = 0;
			CoICInventorySerialized serialized = null;
			CoICDetailBin shippedBin = null;

			if (Connection.GetResults(strSQL, out rstSalesOrder))
			{
				while (rstSalesOrder.HasMoreRecords())
				{
					// Reset per line so bins read for a previous line are never distributed to
					// this one.
					if (defaultBins != null)
					{
						defaultBins = null;
					}

					lngSODetailID = rstSalesOrder.FieldValueInt("DetailID");

					strSQL = "SELECT odb.*, w.Warehouse, WarehouseDesc = w.Description, " +
						"w.WarehouseTypeID, w.BranchID [WarehouseBranchID], " +
						"b.Bin, BinDesc = b.Description, " +
						"StockTypeID = b.StockTypeID " +
						"FROM SOOrderDetailBins odb " +
						"   INNER JOIN ICWarehouses w ON w.WarehouseID = odb.WarehouseID " +
						"   LEFT JOIN ICBins b ON b.BinID = odb.BinID " +
						"WHERE odb.SOID = " + lngSOID + "  " +
						"AND odb.DetailID = " + lngSODetailID + " " +
						"AND ABS(odb.Shipped) < ABS((odb.Quantity - odb.Canceled - odb.BackOrdered))";

					if (dSpecifiedDetails != null)
					{
						// The dictionary lookup by this DetailID cannot miss, because the line
						// query was already restricted to the dictionary's keys.
						strSQL += " AND odb.SODetailBinID IN (" + StringUtils.GetListAsStringList(dSpecifiedDetails[lngSODetailID]) + ") ";
					}

					strSQL += " ORDER BY odb.SODetailBinID ASC";

					double currentBinSum = 0;
					if (Connection.GetResults(strSQL, out rstBins))
					{
						defaultBins = objIC.CreateDetailBins();

						while (rstBins.HasMoreRecords())
						{
							defaultBin = objIC.CreateDetailBin();

							defaultBin.WarehouseID = rstBins.FieldValueInt("WarehouseID");
							defaultBin.Warehouse = rstBins.FieldValueString("Warehouse");
							defaultBin.WarehouseDesc = rstBins.FieldValueString("WarehouseDesc");
							defaultBin.WarehouseTypeID = rstBins.FieldValueInt("WarehouseTypeID");
							defaultBin.BinID = rstBins.NZFieldValueInt("BinID");
							defaultBin.Bin = rstBins.NZFieldValueString("Bin");
							defaultBin.BinDesc = rstBins.NZFieldValueString("BinDesc");
							// Open bin quantity; for example Quantity 10, Canceled 1, Shipped 3
							// and BackOrdered 2 leave 4, which is also added to currentBinSum.
							defaultBin.Quantity = (rstBins.FieldValueDouble("Quantity") - rstBins.FieldValueDouble("Canceled")) - rstBins.FieldValueDouble("Shipped") - rstBins.FieldValueDouble("BackOrdered");
							currentBinSum += defaultBin.Quantity;
							defaultBin.StockTypeID = rstBins.NZFieldValueInt("StockTypeID");

							// A bin without a stock type inherits the order line's stock type.
							if (defaultBin.StockTypeID == Basic.IDNull)
							{
								defaultBin.StockTypeID = rstSalesOrder.FieldValueInt("StockTypeID");
							}

							defaultBin.OrigQuantity = defaultBin.Quantity;
							defaultBin.OrigDBWarehouseID = defaultBin.WarehouseID;
							defaultBin.ConvFactor = rstSalesOrder.FieldValueDouble("ConvFactor");
							
							// For stock type 1 with a positive quantity, the allocation is scaled
							// by conversion factors above 1: 4 units with ConvFactor 12 give 48.
							if (defaultBin.StockTypeID == 1 && defaultBin.Quantity > 0)
							{
								defaultBin.OrigDBAllocated = defaultBin.Quantity;
								if (defaultBin.ConvFactor > 1)
								{
									defaultBin.OrigDBAllocated = defaultBin.OrigDBAllocated * defaultBin.ConvFactor;
								}
							}

							defaultBin.SerialNumber = rstBins.FieldValueString("SerialNumber");
							// The source bin ID and its quantity, back-ordered, canceled and
							// shipped figures are kept so DistributeScans can compute how much of
							// this bin is still open.
							defaultBin.SourceDetailBinID = rstBins.FieldValueInt("SODetailBinID");
							defaultBin.SourceDetailBinQuantity = rstBins.FieldValueDouble("Quantity");
							defaultBin.SourceDetailBinBackOrderedQty = rstBins.FieldValueDouble("BackOrdered");
							defaultBin.SourceDetailBinCanceledQty = rstBins.FieldValueDouble("Canceled");
							defaultBin.SourceDetailBinProcessedQty = rstBins.FieldValueDouble("Shipped");
							defaultBin.Notes = rstBins.FieldValueString("Notes");
							defaultBin.ReturnCodeID = rstBins.NZFieldValueInt("ReturnCodeID");
							defaultBin.ReturnOverriddenCost = rstBins.FieldValueBool("OverriddenCost");
							defaultBin.ReturnUnitCost = rstBins.FieldValueCurrency("ReturnCost");
							defaultBin.OrigUnitCost = rstBins.FieldValueCurrency("OrigCost");
							defaultBin.OrigVendorID = rstBins.NZFieldValueInt("OrigVendorID");
							defaultBin.OrigReceiptDetailBinID = rstBins.NZFieldValueInt("OrigReceiptDetailBinID");
							defaultBin.OrigReceiptCost = rstBins.FieldValueCurrency("OrigReceiptCost");
							defaultBin.OrigFulfillDetailBinID = rstBins.NZFieldValueInt("OrigFulfillDetailBinID");
							defaultBin.OrigReportMaterialBinID = rstBins.NZFieldValueInt("OrigReportMaterialBinID");
							defaultBin.OutCost = rstBins.FieldValueCurrency("OutCost");
						    defaultBin.CalculatedOutCost = rstBins.FieldValueCurrency("CalculatedOutCost");
						    defaultBin.OverrideOutCost = rstBins.FieldValueBool("OverrideOutCost");

							defaultBin.BranchID = rstBins.FieldValueInt("WarehouseBranchID");
							defaultBin.DivisionID = CoConnection.Instance.GL.Divisions.MainDivisionID;
							defaultBin.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(defaultBin.BranchID, defaultBin.DivisionID, "SOShipmentDetailBins");

							defaultBins.Add(defaultBin);

							defaultBin = null;
							rstBins.MoveNext();
						}
					}
					else
					{
						NInt32 lngWarehouseID = Basic.IDNull;
						NInt32 lngBranchID = BranchID;

						// With no order bins, the item's default bin is looked up by stock type
						// for the SOF module; warehouse and branch are passed by reference, with
						// the branch seeded from the shipment header.
						defaultBin = objIC.FindItemDefaultBin_ByStockType(						
							    rstSalesOrder.FieldValueInt("StockTypeID"),
							    "SOF",
							    rstSalesOrder.FieldValueInt("ItemID"),
							ref lngWarehouseID,
							ref lngBranchID);
					}
					Connection.CloseResults(rstBins);

					// Serialized items are split into one shipment line per unit so each unit can
					// carry its own serial number.
					if (rstSalesOrder.FieldValueBool("Serialized"))
					{
						// Create one entry for each serial number
						if (dSpecifiedDetails == null)
						{
							// Remaining quantity of the order line; for example 5 ordered, 1
							// shipped and nothing canceled or back-ordered gives 4 units.
							// Convert.ToInt32 rounds any fractional result to the nearest integer.
							serializedQTY = Convert.ToInt32(Convert.ToDouble(rstSalesOrder.FieldValueDouble("Quantity") - rstSalesOrder.FieldValueDouble("Shipped")) - rstSalesOrder.FieldValueDouble("Canceled") - rstSalesOrder.FieldValueDouble("BackOrdered"));
						}
						else
						{
							// With a bin filter, the unit count is the sum of the selected bins,
							// truncated by the int cast.
							serializedQTY = (int)currentBinSum;
						}

						// Each pass subtracts the unit's quantity of +1 or -1, so the loop ends
						// when the count reaches zero.
						while (serializedQTY != 0)
						{
							shipDetail = Details.Create();

							shipDetail.SOID = rstSalesOrder.FieldValueInt("SOID");
							shipDetail.SODetailID = rstSalesOrder.FieldValueInt("DetailID");
							shipDetail.LineNumber = rstSalesOrder.FieldValueString("LineNumber");
							shipDetail.ItemID = rstSalesOrder.FieldValueInt("ItemID");
							shipDetail.Description = rstSalesOrder.FieldValueString("Description");
							shipDetail.SOBackOrdered = rstSalesOrder.FieldValueDouble("BackOrdered");
							shipDetail.SOCanceled = rstSalesOrder.FieldValueDouble("Canceled");
							shipDetail.SOShipped = rstSalesOrder.FieldValueDouble("Shipped");
							shipDetail.SOQuantity = rstSalesOrder.FieldValueDouble("Quantity");
							// Each unit takes the sign of the order quantity, so return lines
							// produce -1 units.
							shipDetail.Quantity = shipDetail.SOQuantity < 0 ? -1 : 1;
							shipDetail.UMID = rstSalesOrder.FieldValueInt("UMID");
							shipDetail.UM = rstSalesOrder.FieldValueString("UM");
							shipDetail.Price = rstSalesOrder.FieldValueCurrency("Price");
							shipDetail.Discount = rstSalesOrder.FieldValueDouble("Discount");
							shipDetail.EquipmentID = rstSalesOrder.NZFieldValueInt("EquipmentID");
							shipDetail.ContractID = rstSalesOrder.NZFieldValueInt("ContractID");
							shipDetail.LocationNotes = rstSalesOrder.NZFieldValueString("LocationNotes");
							shipDetail.ShipToContactID = rstSalesOrder.NZFieldValueInt("ShipToContactID");
							shipDetail.Bill = rstSalesOrder.FieldValueBool("Bill");
							shipDetail.ConvFactor = rstSalesOrder.FieldValueDouble("ConvFactor");
							// Placeholder serial until a bin, the serialized inventory record or a
							// scan supplies one.
							shipDetail.SerialNumber = "?????????";
							shipDetail.Stocked = true;
							shipDetail.SODetailCanceled = 0;
							shipDetail.BackOrdered = rstSalesOrder.FieldValueDouble("BackOrdered");
							shipDetail.Serialized = rstSalesOrder.FieldValueBool("Serialized");
							shipDetail.Item = rstSalesOrder.FieldValueString("Item");
							shipDetail.ItemDesc = rstSalesOrder.FieldValueString("ItemDesc");
							shipDetail.StandardQty = rstSalesOrder.FieldValueDouble("StandardQty");
							shipDetail.StockTypeID = rstSalesOrder.FieldValueInt("StockTypeID");
							shipDetail.IsReturn = rstSalesOrder.FieldValueBool("IsReturn");
							shipDetail.IsRMAReturn = rstSalesOrder.FieldValueBool("IsRMAReturn");
							shipDetail.UseBaseOutCost = rstSalesOrder.FieldValueBool("UseBaseOutCost");
							shipDetail.OutCostRate = rstSalesOrder.FieldValueDouble("OutCostRate");
							shipDetail.OutCost = rstSalesOrder.FieldValueCurrency("OutCost");
						    shipDetail.CalculatedOutCost = rstSalesOrder.FieldValueCurrency("CalculatedOutCost");
						    shipDetail.OverrideOutCost = rstSalesOrder.FieldValueBool("OverrideOutCost");
							shipDetail.ParentID = rstSalesOrder.NZFieldValueID("ParentID");
							// Roll-up pricing applies only to child lines that have a ParentID.
							shipDetail.RollUpPrice = shipDetail.ParentID == Basic.IDNull ? false : rstSalesOrder.FieldValueBool("RollUpPrice");
							shipDetail.Hidden = rstSalesOrder.FieldValueBool("Hidden");
							shipDetail.SortOrder = rstSalesOrder.FieldValueInt("SortOrder");
							shipDetail.Depth = rstSalesOrder.FieldValueForceInt("Depth");

							// The line's branch is used when present, otherwise the shipment
							// header's branch.
							shipDetail.BranchID =  rstSalesOrder.FieldValueIsNull("BranchID") ? BranchID : rstSalesOrder.FieldValueInt("BranchID");
							shipDetail.DivisionID = CoConnection.Instance.GL.Divisions.MainDivisionID;
							shipDetail.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(shipDetail.BranchID, shipDetail.DivisionID, "SOShipmentDetails");

							if (defaultBins != null)
							{
								if (defaultBins.Count > 0)
								{
									// Units consume the order bins in order: with bins holding 2
									// and 1, the first two units take bin 0, which is removed once
									// it reaches 0, and the third unit takes the next bin.
									shipDetail.ShipBins.Add(defaultBins[0].CopyOf());
									shipDetail.ShipBins[0].Quantity = shipDetail.Quantity;

									// Allocation is recorded only for stock type 1 with a positive
									// unit; every other case gets 0.
									if (shipDetail.ShipBins[0].StockTypeID == 1 && shipDetail.Quantity > 0)
									{
										shipDetail.ShipBins[0].OrigDBAllocated = shipDetail.Quantity;
									}
									else
									{
										shipDetail.ShipBins[0].OrigDBAllocated = 0;
									}


									// A serial already stored on the order bin is copied to the
									// unit and flagged as allocated; CancelVoidedItemsOnSalesOrder
									// clears that flag on void.
									if(shipDetail.ShipBins[0].SerialNumber != "")
									{
										shipDetail.SerialNumber = shipDetail.ShipBins[0].SerialNumber;
                                        shipDetail.SerialNumberWasAllocated = true;
									}
									defaultBins[0].Quantity = defaultBins[0].Quantity - shipDetail.Quantity;
									shipDetail.DefaultWarehouseID = defaultBins[0].WarehouseID;
									shipDetail.DefaultBinID = defaultBins[0].BinID;

									if (defaultBins[0].Quantity == 0)
									{
										defaultBins.Remove(0);
									}
								}
							}
							else if (shipDetail.Quantity < 0)
							{
								if (defaultBin != null)
								{
									defaultBin.Quantity = shipDetail.Quantity;
									shipDetail.ShipBins.Add(defaultBin);
								}
							}

							// When a known serial is on a positive unit, the unit's first bin is
							// moved to the warehouse and bin where that serial is held in
							// inventory, with a quantity of 1.
							if(shipDetail.SerialNumber != "?????????" && shipDetail.Quantity == 1)
							{
								var strSerialNumber = shipDetail.SerialNumber;
								serialized = objIC.RetrieveInventorySerialized(shipDetail.ItemID, strSerialNumber);

								if(serialized != null)
								{
									if(shipDetail.ShipBins.Count > 0)
									{
										shippedBin = shipDetail.ShipBins[0];
									}
									else
									{
										shippedBin = objIC.CreateDetailBin();
										shipDetail.ShipBins.Add(shippedBin);
									}

									shippedBin.WarehouseID = serialized.WarehouseID;
									shippedBin.Warehouse = serialized.Warehouse;
									shippedBin.WarehouseDesc = serialized.WarehouseDesc;

									shippedBin.BinID = serialized.BinID;
									shippedBin.Bin = serialized.Bin;
									shippedBin.BinDesc = serialized.BinDesc;
									shippedBin.StockTypeID = serialized.StockTypeID;
									shippedBin.BranchID = serialized.BranchID;
									shippedBin.DivisionID = serialized.DivisionID;
									shippedBin.BalanceSheetGroupID = serialized.BalanceSheetGroupID;
									shippedBin.Quantity = 1;
								}

								shippedBin = null;
								serialized = null;
							}

							Details.Add(shipDetail);

							//Subtract from number of serialized qtys being brought in
							serializedQTY = Convert.ToInt32(serializedQTY - shipDetail.Quantity);
						}	
					}
					else
					{
						//For nonserialized
						shipDetail = Details.Create();
						shipDetail.SOID = rstSalesOrder.FieldValueInt("SOID");
						shipDetail.SODetailID = rstSalesOrder.FieldValueInt("DetailID");
						shipDetail.LineNumber = rstSalesOrder.FieldValueString("LineNumber");
						shipDetail.ItemID = rstSalesOrder.FieldValueInt("ItemID");
						shipDetail.Description = rstSalesOrder.FieldValueString("Description");
						shipDetail.SOBackOrdered = rstSalesOrder.FieldValueDouble("BackOrdered");
						shipDetail.SOCanceled = rstSalesOrder.FieldValueDouble("Canceled");
						shipDetail.SOShipped = rstSalesOrder.FieldValueDouble("Shipped");
						shipDetail.SOQuantity = rstSalesOrder.FieldValueDouble("Quantity");

						// Without a filter the line ships its whole remaining quantity; with one
						// it ships the sum of the selected bins.
						if (dSpecifiedDetails == null)
						{
							shipDetail.Quantity = (rstSalesOrder.FieldValueDouble("Quantity") - rstSalesOrder.FieldValueDouble("Shipped")) - rstSalesOrder.FieldValueDouble("Canceled") - rstSalesOrder.FieldValueDouble("BackOrdered");
						}
						else
						{
							shipDetail.Quantity = currentBinSum;
						}
						
						shipDetail.UMID = rstSalesOrder.FieldValueInt("UMID");
						shipDetail.Price = rstSalesOrder.FieldValueCurrency("Price");
						shipDetail.Discount = rstSalesOrder.FieldValueDouble("Discount");
						shipDetail.EquipmentID = rstSalesOrder.NZFieldValueInt("EquipmentID");
						shipDetail.ContractID = rstSalesOrder.NZFieldValueInt("ContractID");
						shipDetail.LocationNotes = rstSalesOrder.NZFieldValueString("LocationNotes");
						shipDetail.ShipToContactID = rstSalesOrder.NZFieldValueInt("ShipToContactID");
						shipDetail.Bill = rstSalesOrder.FieldValueBool("Bill");
						shipDetail.ConvFactor = rstSalesOrder.FieldValueDouble("ConvFactor");
						shipDetail.SerialNumber = "";
						// A line is treated as stocked only when its item has an inventory code.
						shipDetail.Stocked = (rstSalesOrder.NZFieldValueInt("InventoryCodeID") == Basic.IDNull) ? false : true;
						shipDetail.SODetailCanceled = 0;
						shipDetail.BackOrdered = rstSalesOrder.FieldValueDouble("BackOrdered");
						shipDetail.Serialized = rstSalesOrder.FieldValueBool("Serialized");
						shipDetail.Item = rstSalesOrder.FieldValueString("Item");
						shipDetail.ItemDesc = rstSalesOrder.FieldValueString("ItemDesc");
						shipDetail.StandardQty = rstSalesOrder.FieldValueDouble("StandardQty");
						shipDetail.StockTypeID = rstSalesOrder.FieldValueInt("StockTypeID");
						shipDetail.IsReturn = rstSalesOrder.FieldValueBool("IsReturn");
						shipDetail.IsRMAReturn = rstSalesOrder.FieldValueBool("IsRMAReturn");
						shipDetail.UseBaseOutCost = rstSalesOrder.FieldValueBool("UseBaseOutCost");
						shipDetail.OutCostRate = rstSalesOrder.FieldValueDouble("OutCostRate");
						shipDetail.OutCost = rstSalesOrder.FieldValueCurrency("OutCost");
					    shipDetail.CalculatedOutCost = rstSalesOrder.FieldValueCurrency("CalculatedOutCost");
					    shipDetail.OverrideOutCost = rstSalesOrder.FieldValueBool("OverrideOutCost");
						shipDetail.ParentID = rstSalesOrder.NZFieldValueID("ParentID");
						shipDetail.RollUpPrice = shipDetail.ParentID == Basic.IDNull ? false : rstSalesOrder.FieldValueBool("RollUpPrice");
						shipDetail.Hidden = rstSalesOrder.FieldValueBool("Hidden");
						shipDetail.SortOrder = rstSalesOrder.FieldValueInt("SortOrder");
						shipDetail.Depth = rstSalesOrder.FieldValueForceInt("Depth");

						shipDetail.BranchID =  rstSalesOrder.FieldValueIsNull("BranchID") ? BranchID : rstSalesOrder.FieldValueInt("BranchID");
						shipDetail.DivisionID = CoConnection.Instance.GL.Divisions.MainDivisionID;
						shipDetail.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(shipDetail.BranchID, shipDetail.DivisionID, "SOShipmentDetails");


                        // Only stocked lines receive bins: every open order bin is copied, or else
                        // the default bin is used with the line's quantity less shipped and
                        // canceled.
                        if (shipDetail.Stocked)
						{
							if (defaultBins != null)
							{
								for (int i = 0; i < defaultBins.Count; i++)
								{
									shipDetail.ShipBins.Add(defaultBins[i].CopyOf());
								}
								defaultBins = null;
							}
							else if (defaultBin != null)
							{
								defaultBin.Quantity = Convert.ToDouble(Convert.ToDouble(rstSalesOrder.FieldValueDouble("Quantity") - rstSalesOrder.FieldValueDouble("Shipped")) - rstSalesOrder.FieldValueDouble("Canceled"));
								shipDetail.ShipBins.Add(defaultBin);
							}
						}
						Details.Add(shipDetail);

						shipDetail = null;
					}	

					rstSalesOrder.MoveNext();
				}
			}
			
			Connection.CloseResults(rstSalesOrder);

			//Take backup copy for unscanned details (i.e. all details).
			_objNonScannedDetails = _objDetails;

			objIC = null;
			defaultBin = null;
			defaultBins = null;
			shipDetail = null;
			defaultBins = null;
		}

		/// <summary>
		/// True rebuilds the scanned set from Details and makes it the set that Save stores; false
		/// restores the full set. Because the copy is taken from Details, calling true twice
		/// without false in between copies from the already scanned set.
		/// </summary>
		public void UseScanned(NBoolean bVal)
		{
			if (bVal)
			{
				//Load scanned items collection.
				LoadScanned(ref _lngSOID);

				//The scannned items collection will now become used for saving.
				_objDetails = _objScannedDetails;
			}
			else
			{
				//All unscanned shipping details will be used for saving.
				_objDetails = _objNonScannedDetails;
			}
		}

		public void UseScanned()
		{
			UseScanned(true);
		}

		private void LoadScanned(ref NInt32 lngSOID)
		{
			//Copy as structure of details to scanned details.
			CopyDetailsToScanned();

			//Load physically scanned items from DB into a scan in structure.
			System.Collections.Generic.List<typScannedSOItems> colScanned = new System.Collections.Generic.List<typScannedSOItems>();
			// Scan rows are read after the structure is copied, so DistributeScans has
			// zero-quantity bins ready to fill.
			LoadScannedToCollection(ref lngSOID, colScanned);

			//Match the scanned items to the non-scanned details.
			DistributeScans(colScanned);

			//Release memory.
			if (colScanned != null)
			{
				colScanned.Clear();
			}
		}


		/// <summary>
		/// Clones each line and its bins into ScannedDetails with every bin quantity at zero, so
		/// only scanned units count toward what gets shipped; the SO figures are copied explicitly
		/// after CopyFrom.
		/// </summary>
		private void CopyDetailsToScanned()
		{
			ScannedDetails.Clear();
			CoSOShipDetail detail = null;
			CoICDetailBin bin = null;

			for (int i = 0; i < Details.Count; i++)
			{
				//Copy the detail manually.
				detail = ScannedDetails.Create();
				detail.CopyFrom(Details[i]);
				detail.SOBackOrdered = Details[i].SOBackOrdered;
				detail.SOCanceled = Details[i].SOCanceled;
				detail.SOShipped = Details[i].SOShipped;
				detail.StandardQty = Details[i].StandardQty;
				detail.SOQuantity = Details[i].SOQuantity;
				ScannedDetails.Add(detail);

				//Copy the bins manually.
				for (int j = 0; j < Details[i].ShipBins.Count; j++)
				{
					bin = Details[i].ShipBins[j].CopyOf();
					bin.Quantity = 0;
					detail.ShipBins.Add(bin);
				}
			}

			detail = null;
			bin = null;
		}


		/// <summary>
		/// Reads every scan row stored for the sales order into the list; quantities are read as
		/// integers.
		/// </summary>
		private void LoadScannedToCollection(ref NInt32 lngSOID, System.Collections.Generic.List<typScannedSOItems> colScanned)
		{
			SQLString sqlTemp = null;
			Results rstTemp = null;

			sqlTemp = new SQLString();
			//Retrieve the scanned table contents in "raw" form.
			sqlTemp.Append("SELECT * FROM SOQOrderDetails WHERE SOID = [@SOID]");
			sqlTemp.addInt("@SOID", lngSOID);

			typScannedSOItems scanned = new typScannedSOItems();
			if (Connection.ExecuteSQLStringWithRs(sqlTemp, out rstTemp))
			{
				// The struct variable is reused for each row; Add stores a copy of the value, so
				// the list entries stay independent.
				scanned = new typScannedSOItems();

				while (rstTemp.HasMoreRecords())
				{
					scanned.ItemID = rstTemp.FieldValueInt("ItemID");
					scanned.WarehouseID = rstTemp.FieldValueInt("WarehouseID");
					scanned.BinID = rstTemp.FieldValueInt("BinID");
					scanned.Quantity = rstTemp.FieldValueInt("Quantity");
					scanned.SerialNumber = rstTemp.FieldValueString("SerialNumber");

					colScanned.Add(scanned);
					
					rstTemp.MoveNext();
				}
			}
			Connection.CloseResults(rstTemp);
			
			rstTemp = null;
			sqlTemp = null;
		}



		/// <summary> 
		/// Distributes the scans into the details.
		/// </summary>
		/// <param name="colScanned">
		/// System.Collections.Generic.List&lt;typScannedSOItems&gt;
		/// </param>
        private void DistributeScans(List<CoSOShip.typScannedSOItems> colScanned)
		{
			int i = 0;
			int j = 0;
			int k = 0;

			typScannedSOItems scanned = new typScannedSOItems();
			CoICDetailBin copiedBin = null;
			NDouble binQtyCanContribute = 0;

			CoICDetailBin bin = null;

			i = 0;
			// A while loop is used because fully consumed scans are removed, which shifts the next
			// entry to the same index.
			while (i < colScanned.Count)
			{
				//Create shortcut reference to current item.
				scanned = colScanned[i];

				//First search for bins with Serial Number's / ID's that are linked to the SO Details.
				for (j = 0; j < ScannedDetails.Count && scanned.Quantity > 0; j++)
				{
					if (scanned.ItemID == ScannedDetails[j].ItemID)
					{
						// The first pass accepts non-serialized lines, or serialized lines whose
						// serial equals the scanned serial.
						if (ScannedDetails[j].Serialized == false || (scanned.SerialNumber == ScannedDetails[j].SerialNumber))
						{
							for (k = 0; k < ScannedDetails[j].ShipBins.Count && scanned.Quantity > 0; k++)
							{
								bin = ScannedDetails[j].ShipBins[k];
								// The first pass requires both the warehouse and the bin to match
								// the scan.
								if (scanned.WarehouseID == bin.WarehouseID && scanned.BinID == bin.BinID)
								{
									// Open quantity left in the source bin less what this bin
									// already holds: source 10 with 2 back-ordered, 1 canceled and
									// 3 shipped, and 0 assigned, gives 4; a scan of 3 then caps it
									// at 3.
									binQtyCanContribute = (bin.SourceDetailBinQuantity - bin.SourceDetailBinBackOrderedQty - bin.SourceDetailBinCanceledQty - bin.SourceDetailBinProcessedQty) - bin.Quantity;
									if (binQtyCanContribute > scanned.Quantity)
									{
										//Cap ourselves at the scanned qty so as not to double-use this scan.
										binQtyCanContribute = scanned.Quantity;
									}

									if (binQtyCanContribute > 0)
									{
										bin.Quantity += binQtyCanContribute;
										scanned.Quantity = Convert.ToInt32(scanned.Quantity - binQtyCanContribute);
									}
								}
							}
						}
					}
				}

				//Remove the scan entry, if all it's units were depleted
				if (scanned.Quantity == 0)
				{
					// A consumed scan is removed without advancing i, so the next scan is examined
					// at the same index.
					colScanned.RemoveAt(i);
				}
				else
				{
					// The struct is a copy taken from the list, so the reduced quantity has to be
					// written back for the second pass to see it.
					colScanned[i] = scanned;
					i++;
				}
			}

			//Second search for bins with reference to just the item and its bin.
			for (i = 0; i < colScanned.Count; i++)
			{
				// The second pass matches scans left over from the first on item and warehouse
				// only, letting a scan fill a bin it didn't name.
				scanned = colScanned[i];

				for (j = 0; j < ScannedDetails.Count && scanned.Quantity > 0; j++)
				{
					if (scanned.ItemID == ScannedDetails[j].ItemID)
					{
						// Eligible lines are non-serialized lines, or serialized lines whose
						// serial is still empty or only the question-mark placeholder.
						if (ScannedDetails[j].Serialized == false || ScannedDetails[j].SerialNumber.Replace("?????????", "") == "") //add "" for serial numer check
						{
							for (k = 0; k < ScannedDetails[j].ShipBins.Count && scanned.Quantity > 0; k++)
							{
								bin = ScannedDetails[j].ShipBins[k];
								if (scanned.WarehouseID == bin.WarehouseID) // scanned.BinID = bin.BinID logic removed from this place. 
								{
									binQtyCanContribute = (bin.SourceDetailBinQuantity - bin.SourceDetailBinBackOrderedQty - bin.SourceDetailBinCanceledQty - bin.SourceDetailBinProcessedQty) - bin.Quantity;
									if (binQtyCanContribute > scanned.Quantity)
									{
										//Cap ourselves at the scanned qty so as not to double-use this scan.
										binQtyCanContribute = scanned.Quantity;
									}

									if (binQtyCanContribute > 0)
									{
										//If this is an empty bin (created by creation of assigned bins), then just fill it up.
										//If source bin is partly used, then split into 2.
										//Otherwise just overcommit it an don't create a right bin for it.

										if (bin.BinID != Basic.IDNull && bin.Quantity > 0)
										{
											// A bin that already has a real bin ID and some
											// quantity is split: the copy takes the contribution
											// and the scanned bin. The original's source quantity
											// becomes -1 or 0, so later scans compute no open
											// quantity from it; for example source open 5 with 3
											// assigned lets the copy take up to 2.
											copiedBin = bin.CopyOf();
											copiedBin.Quantity = binQtyCanContribute;
											copiedBin.SourceDetailBinQuantity = binQtyCanContribute;
											copiedBin.BinID = scanned.BinID;

											ScannedDetails[j].ShipBins.Add(copiedBin);

											//Mark left over, if any as -1 indicating it is not needed. We use full value incase two scans go to the same bin.
											bin.SourceDetailBinQuantity = (bin.SourceDetailBinQuantity == binQtyCanContribute ? -1 : 0);
										}
										else
										{
											//Fill up empty bin.
											bin.BinID = scanned.BinID;
											// An empty bin is filled in place with the scanned bin
											// ID and the contributed quantity.
											bin.Quantity = binQtyCanContribute;
										}

										if (ScannedDetails[j].Serialized)
										{
											// A serialized line takes the scan's serial on both
											// the line and the bin.
											ScannedDetails[j].SerialNumber = scanned.SerialNumber;
											bin.SerialNumber = scanned.SerialNumber;
										}
										bin.Populate();

										//Reduce copiable bins count.
										scanned.Quantity = Convert.ToInt32(scanned.Quantity - binQtyCanContribute);
									}
								}
							}
						}
					}
				}
			}

			//Clean Up
			bin = null;

			// Scans that still have quantity after both passes are not shipped; the cleanup then
			// removes zero bins and unused lines.
			CleanUnusedScanDetails();
		}

		/// <summary>
		/// Cleans the unused scan details.
		/// </summary>
		private void CleanUnusedScanDetails()
		{
			// Removes zero-quantity bins, then removes lines left with no bins and sets each
			// remaining line's quantity to the sum of its bins; bins of 2 and 3 make the line
			// quantity 5.
			int i = 0;
			int j = 0;
			int n = 0;

			//For loop cannot find collection counts that change during delete, so use while.
			i = 0;
			while (i < ScannedDetails.Count)
			{
				j = 0;
				n = 0;

				//Iterate through each shipment bin to see if a qty is 0 or not, to clean away zero'ed bins.
				while (j < ScannedDetails[i].ShipBins.Count)
				{
					if (ScannedDetails[i].ShipBins[j].Quantity == 0)
					{
						// The index is not advanced after a removal, because the following bin
						// shifts into position j.
						ScannedDetails[i].ShipBins.Remove(j);
					}
					else
					{
						//Keep running qty count to see if we now need to delete the SO line item.
						n = Convert.ToInt32(n + ScannedDetails[i].ShipBins[j].Quantity);

						//Only index if the next record is unprocessed and isn't already shifted backwards.
						j++;
					}
				}

				//Determine whether to delete or index to next line item.
				if (ScannedDetails[i].ShipBins.Count == 0)
				{
					//Delete line item since it wasn't used at all.
					ScannedDetails.Remove(i);
				}
				else
				{
					//Line item still has usable bins, keep it, but make the details qty the same as the sum of its bins.
					ScannedDetails[i].Quantity = n;

					//Only index next record if its not yet processed / if its not already shifted backwards.
					i++;
				}
			}
		}


		/// <summary>
		/// Deletes all stored scan rows for the shipment's sales order; the in-memory collections
		/// are left unchanged.
		/// </summary>
		public void DeleteScans()
		{
			SQLStatement sqlDelete = new SQLStatement();
			sqlDelete.Reset("SOQOrderDetails");
			sqlDelete.Where.Append("SOID = [@SOID]");
			sqlDelete.Where.addInt("@SOID", _lngSOID);

			Connection.ExecuteStatement(sqlDelete, SQLStatement.StatementType.smtDeleteStatement, false);
			sqlDelete = null;
		}

		/// <summary>
		/// Adds one line per row returned for the order and picket batch to the existing details;
		/// Details is not cleared first.
		/// </summary>
		public void SetDetailsFromPicket(NInt32 lngSOID, NString strBatch)
		{
			NString strSQL = string.Empty;
			Results rstSalesOrder = null;
			CoSOShipDetail shipDetail = null;
			CoICDetailBin bin = null;
			NDouble dblQuantity = 0;

			// The batch is trimmed and quoted before it is placed in the EXEC text.
			strSQL = "EXEC SO_GetShipFromPicket " + lngSOID + "," + Basic.SQLQuotedString(strBatch.Trim());

			if (Connection.GetResults(strSQL, out rstSalesOrder))
			{
				while (rstSalesOrder.HasMoreRecords())
				{
					shipDetail = Details.Create();
					shipDetail.SODetailID = rstSalesOrder.FieldValueInt("DetailID");
					shipDetail.SOID = rstSalesOrder.FieldValueInt("SOID");
					shipDetail.ItemID = rstSalesOrder.FieldValueInt("ItemID");
					shipDetail.Stocked = rstSalesOrder.FieldValueBool("Stocked");

					if (rstSalesOrder.FieldValueBool("Serialized"))
					{
						// A serialized row always becomes a single unit with the placeholder
						// serial.
						shipDetail.SerialNumber = "?????????";
						shipDetail.Quantity = 1;
					}
					else
					{
						shipDetail.SerialNumber = "";

						// Open quantity of the order line; for stocked rows linked to an order
						// bin, the bin's open quantity is used instead.
						dblQuantity = (rstSalesOrder.FieldValueDouble("SOQuantity") - rstSalesOrder.FieldValueDouble("SOCanceled")) - rstSalesOrder.FieldValueDouble("SOShipped") - rstSalesOrder.FieldValueDouble("SOBackOrdered");

						if (shipDetail.Stocked)
						{
							if (rstSalesOrder.NZFieldValueID("SODetailBinID") != Basic.IDNull)
							{
								dblQuantity = (rstSalesOrder.FieldValueDouble("SODetailBinQuantity") - rstSalesOrder.FieldValueDouble("SODetailBinCanceled")) - rstSalesOrder.FieldValueDouble("SODetailBinShipped") - rstSalesOrder.FieldValueDouble("SODetailBinBackOrdered");
							}

							// The ship quantity is the smaller of the open quantity and the
							// quantity in the picked bin: open 5 with 3 in the bin ships 3.
							if (dblQuantity < rstSalesOrder.FieldValueDouble("BinQuantity"))
							{
								shipDetail.Quantity = dblQuantity;
							}
							else
							{
								shipDetail.Quantity = rstSalesOrder.FieldValueDouble("BinQuantity");
							}
						}
						else
						{
							shipDetail.Quantity = dblQuantity;
						}
					}
					shipDetail.UMID = rstSalesOrder.FieldValueInt("UMID");
					shipDetail.UM = rstSalesOrder.FieldValueString("UM");
					shipDetail.ConvFactor = rstSalesOrder.FieldValueDouble("ConvFactor");
					shipDetail.Price = rstSalesOrder.FieldValueCurrency("Price");
					shipDetail.Discount = rstSalesOrder.FieldValueDouble("Discount");
					shipDetail.BackOrdered = rstSalesOrder.FieldValueDouble("BackOrdered");
					shipDetail.SODetailCanceled = 0;
					shipDetail.ContractID = rstSalesOrder.NZFieldValueInt("ContractID");
					shipDetail.EquipmentID = rstSalesOrder.NZFieldValueInt("EquipmentID");
					shipDetail.LocationNotes = rstSalesOrder.NZFieldValueString("LocationNotes");
					shipDetail.ShipToContactID = rstSalesOrder.NZFieldValueInt("ShipToContactID");
					shipDetail.Bill = rstSalesOrder.FieldValueBool("Bill");
					shipDetail.Item = rstSalesOrder.FieldValueString("Item");
					shipDetail.ItemDesc = rstSalesOrder.FieldValueString("ItemDesc");
					shipDetail.Description = rstSalesOrder.FieldValueString("Description");
					shipDetail.StandardQty = rstSalesOrder.FieldValueDouble("StandardQty");
					shipDetail.SOBackOrdered = rstSalesOrder.FieldValueDouble("SOBackOrdered");
					shipDetail.SOCanceled = rstSalesOrder.FieldValueDouble("SOCanceled");
					shipDetail.SOShipped = rstSalesOrder.FieldValueDouble("SOShipped");
					shipDetail.SOQuantity = rstSalesOrder.FieldValueDouble("SOQuantity");
					shipDetail.StockTypeID = rstSalesOrder.FieldValueInt("StockTypeID");
					shipDetail.IsReturn = rstSalesOrder.FieldValueBool("IsReturn");
					shipDetail.IsRMAReturn = rstSalesOrder.FieldValueBool("IsRMAReturn");
					// Unlike CreateFromSalesOrder, every line takes the shipment header's branch
					// rather than a branch from the order line.
					shipDetail.BranchID = BranchID;
					shipDetail.DivisionID = CoConnection.Instance.GL.Divisions.MainDivisionID;
					shipDetail.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(shipDetail.BranchID, shipDetail.DivisionID, "SOShipmentDetails");

					if (rstSalesOrder.FieldValueBool("Stocked"))
					{
						// PicketID is set from every stocked row, so the last stocked row's value
						// is the one kept.
						PicketID = rstSalesOrder.FieldValueInt("PicketID");
						bin = shipDetail.ShipBins.Create();
						bin.WarehouseID = rstSalesOrder.FieldValueInt("WarehouseID");
						bin.Warehouse = rstSalesOrder.FieldValueString("Warehouse");
						bin.WarehouseDesc = rstSalesOrder.FieldValueString("WAREDESC");
						bin.BinID = rstSalesOrder.FieldValueInt("BinID");
						bin.Bin = rstSalesOrder.FieldValueString("Bin");
						bin.BinDesc = rstSalesOrder.FieldValueString("BinDesc");
						bin.StockTypeID = rstSalesOrder.FieldValueInt("StockTypeID");
						bin.Quantity = shipDetail.Quantity;

						// Source bin figures are filled only when the row is linked to an order
						// bin, which DistributeScans would later need to compute open quantities.
						if (rstSalesOrder.NZFieldValueID("SODetailBinID") != Basic.IDNull)
						{
							bin.SourceDetailBinID = rstSalesOrder.FieldValueInt("SODetailBinID");
							bin.SourceDetailBinQuantity = rstSalesOrder.FieldValueDouble("SODetailBinQuantity");
							bin.SourceDetailBinBackOrderedQty = rstSalesOrder.FieldValueDouble("SODetailBinBackOrdered");
							bin.SourceDetailBinCanceledQty = rstSalesOrder.FieldValueDouble("SODetailBinCanceled");
							bin.SourceDetailBinProcessedQty = rstSalesOrder.FieldValueDouble("SODetailBinShipped");
						}

						#region WarehouseInfo

						bin.BranchID = rstSalesOrder.FieldValueInt("WarehouseBranchID");
						bin.DivisionID = CoConnection.Instance.GL.Divisions.MainDivisionID;
						bin.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(bin.BranchID, bin.DivisionID, "SOShipmentDetailBins");

						#endregion

						shipDetail.ShipBins.Add(bin);

						bin = null;
					}

					Details.Add(shipDetail);
					rstSalesOrder.MoveNext();
				}
			}
			Connection.CloseResults(rstSalesOrder);
		}


		#region Tracking Equipment CoSCTrackingEquipments

		public void ClearTrackingEquipments()
		{
			//Note: this is needed to get updated TrackingEquipments if the details are modified (e.g. by change of SerialNumber) 
			_objTrEquipments = null;
		}

		/// <summary>
		/// Reads _objDetails rather than Details, so it never loads the lines itself and does
		/// nothing when they were not loaded. Any non-empty serial, including the question-mark
		/// placeholder, triggers an equipment lookup.
		/// </summary>
		private void LoadTrackingEquipments()
		{
			CoSCTrackingEquipment oTrackingEquipment = null;
			CoSCEquipment oEquipment = null;

			if (CoDBUtilities.ClientRegistry.EquipmentTrackingEnabled && _objDetails != null)
			{
				_objTrEquipments = new CoSCTrackingEquipments();

				for (var i = 0; i < _objDetails.Count; ++i)
				{
					if (_objDetails[i].SerialNumber.Length > 0)
					{
						oEquipment = _objDetails[i].get_Equipment();

						if (oEquipment != null)
						{
							oTrackingEquipment = _objTrEquipments.Create();
							oTrackingEquipment.Equipment = oEquipment;
							// The tracking detail ID is the one-based position of the line, so the
							// third line gets 3.
							oTrackingEquipment.TrackingTransDetailID = i + 1;
							oTrackingEquipment.Quantity = _objDetails[i].Quantity;
							oTrackingEquipment.TransBranchID = BranchID;
							_objTrEquipments.Add(oTrackingEquipment);
							oTrackingEquipment = null;
						}
						oEquipment = null;
					}
				}
			}
		}
		#endregion

    #endregion

		#region Dispose Method

		~CoSOShip()
		{
		}

		#endregion

		#region Item Updates

		public struct typFlatDetail
		{
			public NInt32 DetailIndex;
			public NInt32 BinIndex;
			public NInt32 ItemID;
			public NInt32 DetailQuantity;
			public NBoolean Serialized;
			public NString SerialNumber;
			public NInt32 WarehouseID;
			public NInt32 BinID;
			public NInt32 BinQuantity;
		}

		#endregion


		#region String Functions

		/// <summary>
		/// Fills ShippedBinID on every bin that lacks one, using the warehouse's default shipped
		/// bin, or its default shipped-assembled bin when the bin is the warehouse's default
		/// assembled bin. Missing defaults are found or created and saved on the warehouse. It
		/// returns false with strError set at the first failure, leaving later bins unassigned.
		/// </summary>
		public NBoolean PopulateShippedBinIDs(ref NString strError, NBoolean bCreateBins)
		{
			NBoolean bolResult = false;
			NInt32 iWarehouseIDlast = Basic.IDNull;
			NInt32 iShippedBinIDlast = Basic.IDNull;
			NInt32 iShippedAssembledBinIDlast = Basic.IDNull;
			NInt32 iBinIDlast = Basic.IDNull;
			CoICBin oBin = null;
			SQLStatement sqlUpdate = null;

			bolResult = true;

			for (var i = 0; i < _objDetails.Count; i++)
			{
				for (var j = 0; j < _objDetails[i].ShipBins.Count; j++)
				{
					if (_objDetails[i].ShipBins[j].ShippedBinID == Basic.IDNull)
					{
						//Check last warehouse used
						if (_objDetails[i].ShipBins[j].WarehouseID == iWarehouseIDlast && _objDetails[i].ShipBins[j].WarehouseID != Basic.IDNull)
						{
							//Use same default bins for shipping
							if (_objDetails[i].ShipBins[j].BinID == iBinIDlast)
							{
								_objDetails[i].ShipBins[j].ShippedBinID = iShippedAssembledBinIDlast;
							}
							else
							{
								_objDetails[i].ShipBins[j].ShippedBinID = iShippedBinIDlast;
							}

						}

						// Not found check DB
						if (_objDetails[i].ShipBins[j].ShippedBinID == Basic.IDNull && _objDetails[i].ShipBins[j].WarehouseID != Basic.IDNull)
						{
							var sqlSelect = new SQLString();
							Results rstTemp = null;
							sqlSelect.Append("SELECT w.DefaultSOShippedBinID, w.DefaultSOShippedAssembledBinID, w.DefaultAssembledBinID, b.StockTypeID [SOShippedBinStockTypeID], b2.StockTypeID [SOShippedAssembledBinStockTypeID] " +
									 " FROM ICWarehouses w " +
									 "   LEFT JOIN ICBins b ON b.BinID = w.DefaultSOShippedBinID " +
									 "   LEFT JOIN ICBins b2 ON b2.BinID = w.DefaultSOShippedAssembledBinID " +
									 "WHERE w.WarehouseID = [@WarehouseID] ");
							sqlSelect.addInt("@WarehouseID", _objDetails[i].ShipBins[j].WarehouseID);
							// The cache is updated only when the warehouse row is found.
							if (Connection.ExecuteSQLStringWithRs(sqlSelect, out rstTemp))
							{
								iWarehouseIDlast = _objDetails[i].ShipBins[j].WarehouseID;
								iBinIDlast = rstTemp.NZFieldValueInt("DefaultAssembledBinID");
								iShippedBinIDlast = rstTemp.NZFieldValueInt("DefaultSOShippedBinID");
								iShippedAssembledBinIDlast = rstTemp.NZFieldValueInt("DefaultSOShippedAssembledBinID");
							}

							Connection.CloseResults(rstTemp);

							// The bin is the warehouse's default assembled bin but no
							// shipped-assembled default exists: an existing bin by that name is
							// reused, or a new one is created, and either way it is saved as the
							// warehouse default.
							if (iShippedAssembledBinIDlast == Basic.IDNull && _objDetails[i].ShipBins[j].BinID == iBinIDlast && iBinIDlast != Basic.IDNull)
							{
								//Can't find it be we should create one, check it doesn't exist
								iShippedAssembledBinIDlast = Connection.GetSingleDBValueNZInt("BinID", "ICBins", "Bin = " + Basic.SQLQuotedString("Shipped-Assembled") + "  AND WarehouseID = " + _objDetails[i].ShipBins[j].WarehouseID);

								if (iShippedAssembledBinIDlast == Basic.IDNull)
								{
									oBin = new CoICBin();
									oBin.Bin = "Shipped-Assembl";
									oBin.Description = "Shipped-Assembled";
									oBin.WarehouseID = _objDetails[i].ShipBins[j].WarehouseID;
									oBin.StockTypeID = 3;
									oBin.Active = true;
									oBin.ProtectionFlag = 2;
									oBin.Save();
									iWarehouseIDlast = _objDetails[i].ShipBins[j].WarehouseID;
									iShippedAssembledBinIDlast = oBin.BinID;
									oBin = null;
								}


								sqlUpdate = new SQLStatement();
								sqlUpdate.Reset("ICWarehouses");
								sqlUpdate.addInt("DefaultSOShippedAssembledBinID", iShippedAssembledBinIDlast);
								sqlUpdate.Where.Append("WarehouseID = [@WarehouseID]");
								sqlUpdate.Where.addInt("@WarehouseID", _objDetails[i].ShipBins[j].WarehouseID);
								Connection.ExecuteStatement(sqlUpdate, SQLStatement.StatementType.smtUpdateStatement);
								sqlUpdate = null;
							}
							else if (iShippedBinIDlast == Basic.IDNull && _objDetails[i].ShipBins[j].BinID != iBinIDlast)
							{
								//Can't find it be we should create one, check it doesn't exist
								if (Connection.GetSingleDBValueNZDouble("BinID", "ICBins", "Bin = " + Basic.SQLQuotedString("Shipped") + "  AND WarehouseID = " + _objDetails[i].ShipBins[j].WarehouseID) > 0)
								{
									strError = Strings.MessageStringGet(ME_NAME, "TheShippedBinCouldNotBeCreatedInWarehouseMObjdetailsIBinsJWarehousedescBecauseABinNamedShippedAlreadyExistsPleaseChangeTheName", new object[] { _objDetails[i].ShipBins[j].WarehouseDesc });
									return false;
								}

								oBin = new CoICBin();
								oBin.Bin = "Shipped";
								oBin.Description = "Shipped";
								oBin.WarehouseID = _objDetails[i].ShipBins[j].WarehouseID;
								oBin.StockTypeID = 3;
								oBin.Active = true;
								oBin.ProtectionFlag = 2;
								oBin.Save();

								sqlUpdate = new SQLStatement();
								sqlUpdate.Reset("ICWarehouses");
								sqlUpdate.addInt("DefaultSOShippedBinID", oBin.BinID);
								sqlUpdate.Where.Append("WarehouseID = [@WarehouseID]");
								sqlUpdate.Where.addInt("@WarehouseID", _objDetails[i].ShipBins[j].WarehouseID);
								Connection.ExecuteStatement(sqlUpdate, SQLStatement.StatementType.smtUpdateStatement);
								sqlUpdate = null;
								iWarehouseIDlast = _objDetails[i].ShipBins[j].WarehouseID;
								iShippedBinIDlast = oBin.BinID;
								_objDetails[i].ShipBins[j].ShippedBinID = iShippedBinIDlast;
								oBin = null;
							}

							// Whatever defaults were found or created, a bin matching the default
							// assembled bin gets the shipped-assembled bin and every other bin
							// gets the shipped bin.
							if (_objDetails[i].ShipBins[j].BinID == iBinIDlast)
							{
								_objDetails[i].ShipBins[j].ShippedBinID = iShippedAssembledBinIDlast;
							}
							else
							{
								_objDetails[i].ShipBins[j].ShippedBinID = iShippedBinIDlast;
							}
						}

						// Checked after the lookup, so any bin without a warehouse fails the whole
						// call.
						if (_objDetails[i].ShipBins[j].WarehouseID == Basic.IDNull)
						{
							strError = Strings.MessageStringGet(ME_NAME, "WarehousesAreRequiredOnAllBinDistributions", new object[] { });
							return false;
						}
					}
				}
			}
			return bolResult;
		}

		#endregion

		/// <summary>
		/// Currency used for the transaction/shipment
		/// </summary>
		public Currency TransactionCurrency { get; set; }

        /// <summary>
		/// Conversion rate based used to convert the basecurrency to a desired selected currency
		/// </summary>
		public decimal ConversionRate { get; set; }

        /// <summary>
		/// CoSOShipment save
		/// </summary>
		public void Save()
		{
            var getCurrency = Currency.SupportedCurrencies.Count();

            // With at most one supported currency and the operating currency in use, only the
            // legacy tables are written.
            if (getCurrency <= 1 && TransactionCurrency.IsoCurrencyCode == Currency.OperatingCurrency.IsoCurrencyCode)
            {
                LegacySave(); 
                return;
            }

			var shipToShipmentModel = new SOShipToShipmentMap();
			// The currency model is mapped before LegacySave runs, while the shipment number may
			// still be "(Next)".
			var shipment = shipToShipmentModel.Map(this);

			// Map Accounting
			var shipToAccounting = new SOShipToAccountingPseudoMap();
			shipToAccounting.Map(this);

            // LegacySave assigns the final shipment number and IDs, so the shipment record is
            // rebuilt afterwards with the real number.
            LegacySave();

            // Freight, currency code and rate come from the mapped model, and the number comes
            // from the saved shipment.
            shipment = new Shipment(
				ShipmentNumber,
				shipment.Freight,
				shipment.IsoCurrencyCode,
				shipment.ConversionRate);

			var putShipment = new PutShipment(new PutShipmentJsonStoreCommand());
			// Stored after LegacySave has already committed its transaction.
			putShipment.Execute(shipment);

            var shipToTransactionModel = new SOShipToTransactionPseudoMap();
            shipToTransactionModel.Map((this, shipment));
        }

		/// <summary>
		/// Writes the fulfillment row, the ship-to link, the shipment header, packages and, for new
		/// shipments, the lines, then runs the posting procedures, all in one transaction that
		/// rolls back if anything throws.
		/// </summary>
		public void LegacySave()
		{
			NBoolean bInTransaction = false;
			Command oCmd = null;
			Results rstTemp = null;
			SQLStatement sqlInsUpd = null;
			NInt32 lngNewShippmentID = Basic.IDNull;
			NInt32 lngShipmentCounter;
			NString strSQL = string.Empty;
			NInt32 i = 0;
			NInt32 lngNewFulfillID = Basic.IDNull;
			NString strNewFulfillNumber = string.Empty;
			NBoolean bNewTransNumberFound = false;
			NCurrency curTotal = 0;
			NBoolean bAllLinesBean = false;
			NBoolean bAllLinesReturn = false;
			NBoolean bIsAnyPOLineItemLinks = false;

			try
			{
				// Validation runs before the rights check and before the transaction opens, so
				// invalid bins never start a transaction.
				ValidateShipmentForPosting();

				// A new shipment needs the add right and an existing one the change right.
				if (_lngShipmentID == Basic.IDNull)
				{
					// NOTES Only C# and SQL need to implement checks (WS, UI <- will get error after)
					Core.CheckRights("SOShipments", Core.CO_RIGHTS_ENUM.ad_AddTransactions);
				}
				else
				{
					// NOTES Only C# and SQL need to implement checks (WS, UI <- will get error after)
					Core.CheckRights("SOShipments", Core.CO_RIGHTS_ENUM.ad_ChangeTransactions);
				}

				// Tracking equipment is built from the current details before the transaction
				// starts, if it was not built already.
				if (_objTrEquipments == null)
				{
					LoadTrackingEquipments();
				}

				Connection.BeginTrans("CoSOShip.Save", ref bInTransaction);

				//Determine if we need to retrieve a new shipment number for this entry.
				NBoolean isNextRegCounterKey = false;
				
				// For a new shipment the transaction type comes from the lines, and the line
				// totals are added up for the header.
				if (_lngShipmentID == Basic.IDNull)
				{
					bAllLinesBean = true;           // assume no line has a positive quantity
					bAllLinesReturn = true;         // assume all lines are returns

					if (_objDetails != null)
					{
						for (i = 0; i < _objDetails.Count; i++)
						{
							if (_objDetails[i].Quantity > 0)
							{
								bAllLinesBean = false;
							}

							if (_objDetails[i].IsRMAReturn)
							{
								bIsAnyPOLineItemLinks = true;       // set if any line is an RMA return
							}

							if (!_objDetails[i].IsReturn)
							{
								bAllLinesReturn = false;
							}

							// accumulate the shipment total
							_objDetails[i].SetShipAmount();
                            curTotal += _objDetails[i].ShipAmount;
						}
					}

					// All lines non-positive and all returns gives 62; all non-positive with some
					// non-returns gives 56; some positive and all returns gives 63; otherwise 55.
					if (bAllLinesBean)
					{
						if (bAllLinesReturn)
						{
							//Arrival.
							_lngTransactionTypeID = 62;
						}
						else
						{
							//Return shipment.
							_lngTransactionTypeID = 56;
						}
					}
					else if (bAllLinesReturn)
					{
						//Arrival reversal.
						_lngTransactionTypeID = 63;
					}
					else
					{
						//Normal shipment.
						_lngTransactionTypeID = 55;
					}

					// A placeholder number such as "(Next)" draws from the counter that matches
					// the transaction type, and draws again while SOShipments already holds the
					// drawn number.
					if (Constants.IsNextRegCounterKey(_strShipmentNumber))
					{
						//New shipment number now based on TransactionTypeID
						isNextRegCounterKey = true;
						while (isNextRegCounterKey)
						{
							switch (_lngTransactionTypeID)
							{
								case 55:
									_strShipmentNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.materialShipmentNumbering, "ShipmentNumber");
									break;

								case 56:
									_strShipmentNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.materialShipmentNumbering, "RetShipmentNumber");
									break;

								case 62:
									_strShipmentNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.materialShipmentNumbering, "ArrShipmentNumber");
									break;

								case 63:
									_strShipmentNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.materialShipmentNumbering, "ArrRevShipmentNumber");
									break;
							}

							//Retrieve shipment number again just to check for duplicate existence.
							strSQL = "SELECT 1 FROM SOShipments WHERE ShipmentNumber = " + Basic.SQLQuotedString(_strShipmentNumber);
							isNextRegCounterKey = Connection.GetResults(strSQL, out rstTemp);
							Connection.CloseResults(rstTemp);
						}
					}

					//Retrieve fulfillment number.
					bNewTransNumberFound = true;
					// A fulfillment number is drawn for every new shipment, repeating until no
					// existing fulfillment has it.
					while (bNewTransNumberFound)
					{
						strNewFulfillNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.materialShipmentNumbering, "FulfillNumber");

						//Retrieve shipment number again just to check for duplicate existence.
						strSQL = "SELECT 1 FROM SOFulfills WHERE FulfillNumber = " + Basic.SQLQuotedString(strNewFulfillNumber);
						bNewTransNumberFound = Connection.GetResults(strSQL, out rstTemp);
						Connection.CloseResults(rstTemp);
					}

					lngNewFulfillID = Core.GetCounter("SOFulfills", "FulfillID");
				}

				//Save FULLFILLMENT
				sqlInsUpd = new SQLStatement();
				sqlInsUpd.Reset("SOFulFills");

				// A missing fulfillment ID inserts a new fulfillment row with the new ID and
				// number; otherwise only description, ship method and last update are changed.
				if (_lngFulfillID == Basic.IDNull)
				{
					sqlInsUpd.addInt("FulFillID", lngNewFulfillID);
					sqlInsUpd.addString("FulFillNumber", strNewFulfillNumber);
					sqlInsUpd.addInt("TransactionTypeID", 31);
					sqlInsUpd.addDate("Date", _dtmTransDate);
					sqlInsUpd.addInt("DatePeriod", _lngDatePeriod);
					sqlInsUpd.addInt("Period", _lngPeriod);
					sqlInsUpd.addInt("CustomerID", _lCustomerID);
					sqlInsUpd.addInt("BillToID", _lBillToID);
					sqlInsUpd.addInt("ShipToID", _lShipToID);
					sqlInsUpd.addString("Description", _strDescription);
					sqlInsUpd.addString("ShipToName", _strShipToName);
					sqlInsUpd.addString("ShipToAttn", _strShipToAttn);
					sqlInsUpd.addString("ShipToAddress", _strShipToAddress);
					sqlInsUpd.addString("ShipToCity", _strShipToCity);
					sqlInsUpd.addString("ShipToState", _strShipToState);
					sqlInsUpd.addString("ShipToZip", _strShipToZip);
					sqlInsUpd.addString("ShipToCountry", _strShipToCountry);
					sqlInsUpd.addString("PONumber", _strPONumber);
					sqlInsUpd.addZNInt("SOID", _lngSOID);

					if (_lngSOID != Basic.IDNull)
					{
						// The order number comes from the SONumber property, which queries
						// SOOrders when nothing is cached.
						sqlInsUpd.addString("SONumber", SONumber);
					}

					sqlInsUpd.addZNInt("SalesRepID", _lngSalesRepID);
					sqlInsUpd.addZNInt("ShipMethodID", _lngShipMethodID);
					sqlInsUpd.addZNInt("PicketID", _lngPicketID);
					sqlInsUpd.addZNInt("JobID", _lngJobID);
					sqlInsUpd.addInt("BranchID", _lngBranchID);
					sqlInsUpd.addString("UpdatorID", Common.AppUserName);
					sqlInsUpd.addString("CreatorID", Common.AppUserName);
					

					//Do insert.
					Connection.ExecuteStatement(sqlInsUpd, SQLStatement.StatementType.smtInsertDBValuesStatement, false);
				}
				else
				{
					sqlInsUpd.addString("Description", _strDescription);
					sqlInsUpd.addZNInt("ShipMethodID", _lngShipMethodID);
					sqlInsUpd.addPreparedString("LastUpdate", "GETDATE()");
					sqlInsUpd.Where.Append("FulfillID = [@FulfillID]");
					sqlInsUpd.Where.addInt("@FulfillID", _lngFulfillID);

					//Update nothing else than description, ship-via, and last modified date and return id
					Connection.ExecuteStatement(sqlInsUpd, SQLStatement.StatementType.smtUpdateStatement);
					// Keeps the existing fulfillment ID in the same variable the insert path uses,
					// so the steps below refer to one ID.
					lngNewFulfillID = _lngFulfillID;
				}


				//Save Fulfillment Shipment To Link
				if (_lngFulfillID == Basic.IDNull)
				{
					CoSOFulfillShipTos oFulfillShipTos = new CoSOFulfillShipTos();

					oFulfillShipTos.Add(new CoSOFulfillShipTo(), _lShipToID);
					oFulfillShipTos[0].SOID = _lngSOID;
					oFulfillShipTos[0].ShipToName = _strShipToName;
					oFulfillShipTos[0].Attn = _strShipToAttn;
					oFulfillShipTos[0].City = _strShipToCity;
					oFulfillShipTos[0].State = _strShipToState;
					oFulfillShipTos[0].Zip = _strShipToZip;
					oFulfillShipTos[0].Country = _strShipToCountry;
					oFulfillShipTos[0].Freight = _curFreight;
					oFulfillShipTos[0].ShipMethodID = _lngShipMethodID;
					oFulfillShipTos[0].BranchID = _lngBranchID;
					oFulfillShipTos[0].IsDefault = true;

					// Tax settings come from the cached order when it was already loaded;
					// otherwise they are read straight from the SOOrders row instead of building
					// the full order.
					if (_oSOOrder == null)
					{
						oFulfillShipTos[0].Taxable = Connection.GetSingleDBValueNZBool("Taxable", "SOOrders", "SOID = " + _lngSOID);
						oFulfillShipTos[0].TaxExemptCodeID = Connection.GetSingleDBValueNZInt("TaxExemptCodeID", "SOOrders", "SOID = " + _lngSOID);
					}
					else
					{
						oFulfillShipTos[0].Taxable = _oSOOrder.Taxable;
						oFulfillShipTos[0].TaxExemptCodeID = _oSOOrder.TaxExemptCodeID;
					}

					oFulfillShipTos.Store(lngNewFulfillID);
				}

				//Save SHIPMENT HEADER
				sqlInsUpd.Reset("SOShipments");

				if (_lngShipmentID == Basic.IDNull)
				{
					sqlInsUpd.addInt("FulFillID", lngNewFulfillID);
					sqlInsUpd.addString("ShipmentNumber", _strShipmentNumber);
					sqlInsUpd.addDate("Date", _dtmTransDate);
					sqlInsUpd.addInt("DatePeriod", _lngDatePeriod);
					sqlInsUpd.addInt("Period", _lngPeriod);
					sqlInsUpd.addInt("ShipToID", _lShipToID);
					sqlInsUpd.addString("ShipToName", _strShipToName);
					sqlInsUpd.addString("ShipToAttn", _strShipToAttn);
					sqlInsUpd.addString("ShipToAddress", _strShipToAddress);
					sqlInsUpd.addString("ShipToCity", _strShipToCity);
					sqlInsUpd.addString("ShipToState", _strShipToState);
					sqlInsUpd.addString("ShipToZip", _strShipToZip);
					sqlInsUpd.addString("ShipToCountry", _strShipToCountry);
					sqlInsUpd.addCurrency("Total", curTotal);
					// The row is flagged void exactly when a voiding ID was set by Void.
					sqlInsUpd.addBool("Void", !(_lVoidingID == Basic.IDNull));
					sqlInsUpd.addBool("Reversal", _bIsReversal);
					sqlInsUpd.addInt("FulfillDetailShipToID", 1);
					sqlInsUpd.addZNInt("SOID", _lngSOID);
					sqlInsUpd.addString("CreatorID", Common.AppUserName);
				}
				else
				{
					sqlInsUpd.addPreparedString("LastUpdate", "GETDATE()");

					// *** use this value instead of 0 as lngNewShippmentID is evaluated AFTER THIS LINE ***
					lngNewShippmentID = _lngShipmentID;
				}

				// These columns are written on both insert and update.
				sqlInsUpd.addZNDateTime("DeliveryDate", _dtmDeliveryDate);
				sqlInsUpd.addZNDateTime("EstDeliveryDate", _dtmEstDeliveryDate);
				sqlInsUpd.addZNInt("ShipMethodID", _lngShipMethodID);
				sqlInsUpd.addString("ShipmentNotes", _strShipmentNotes);
				sqlInsUpd.addString("TrackingNumbers", TrackingNumbers, 1024);
				sqlInsUpd.addCurrency("FreightCost", _curFreightCost);
				sqlInsUpd.addCurrency("Freight", _curFreight);
				sqlInsUpd.addDouble("Weight", _dblWeight);
				sqlInsUpd.addInt("TransactionTypeID", _lngTransactionTypeID);
				sqlInsUpd.addString("UpdatorID", Common.AppUserName);
				if (_lngShipmentID == Basic.IDNull)
				{
					// The value returned by the insert becomes the new shipment ID used for
					// packages, lines and posting.
					lngNewShippmentID = Connection.ExecuteStatement(sqlInsUpd, SQLStatement.StatementType.smtInsertDBValuesStatement, true);
				}
				else
				{
					sqlInsUpd.Where.Append("ShipmentID = [@ShipmentID]");
					sqlInsUpd.Where.addInt("@ShipmentID", _lngShipmentID);
					Connection.ExecuteStatement(sqlInsUpd, SQLStatement.StatementType.smtUpdateStatement);
				}

				sqlInsUpd = null;

				//Save SHIPMENT EXTENSION
				for (i = 0; i < _objPackages?.Count; i++)
				{
					// When the packages collection was never created, the comparison with null is
					// false and no package is saved; packages are saved for both new and existing
					// shipments.
					_objPackages[i].Save(ref lngNewShippmentID);
				}

				oCmd = null;

				//Save SHIPMENT DETAILS
				if (_lngShipmentID == Basic.IDNull)
				{
					// Lines are stored and posted only for new shipments; saving an existing
					// shipment updates header data and packages only.
					if (_objDetails != null)
					{
						lngShipmentCounter = 0;
						for (i = 0; i < _objDetails.Count; i++)
						{
							// The running counter returned by each line's Store is passed to the
							// next line.
							lngShipmentCounter = _objDetails[i].Store(lngNewFulfillID, ref lngNewShippmentID, lngShipmentCounter, _bIsReversal);
						}
					}

					oCmd = new Command();

					//Post the whole shipment.
					oCmd.SetProcedure("SO_PostShipment", 2);
					// The voiding ID is passed along to SO_PostShipment; it stays IDNull unless
					// the save comes from Void.
					oCmd.AddInt("@vi_ShipmentID", lngNewShippmentID);
					oCmd.AddInt("@vi_VoidingID", _lVoidingID);
					Connection.ExecuteCommand(oCmd);
					oCmd = null;

					// The PO link posting runs only when at least one line is an RMA return.
					if (bIsAnyPOLineItemLinks)
					{
						oCmd = new Command();
						oCmd.SetProcedure("SO_PostFulfillPOTransactionLinks", 1);
						oCmd.AddInt("@vi_FulfillID", lngNewFulfillID);
						Connection.ExecuteCommand(oCmd);
						oCmd = null;
					}

					//Equipment Tracking
					if (_objTrEquipments != null)
					{
						if (_objTrEquipments.Count > 0)
						{
							CoDBUtilities.EquipmentHistoryTracking_Save(ref _objTrEquipments, TransDate, ShipmentNumber, _lngPeriod, _lngTransactionTypeID, SONumber, lngNewShippmentID);
						}
					}
				}

				Connection.CommitTrans("CoSOShip.Save", ref bInTransaction);

				// The IDs are assigned only after the commit, so a failed save leaves the object
				// still marked as new.
				_lngShipmentID = lngNewShippmentID;
				_lngFulfillID = lngNewFulfillID;

                // The delayed final post runs after the commit and uses the shipment's transaction
                // type.
                CoDBUtilities.ExecuteDelayedTransactionFinalPost(TransactionTypeID);
            }
			finally
			{
				// Still true only when the commit was not reached, in which case the whole save is
				// rolled back.
				if (bInTransaction)
				{
					Connection.RollbackTrans("CoSOShip.Save", bInTransaction);
				}
			}
		}

		#region Nested type: typScannedSOItems

		/// <summary>
		/// One row of SOQOrderDetails; as a value type, reading it from a list yields a copy, which
		/// is why DistributeScans writes changed entries back.
		/// </summary>
		public struct typScannedSOItems
		{
			public NInt32 ItemID;
			public NInt32 WarehouseID;
			public NInt32 BinID;
			public NInt32 Quantity;
			public NString SerialNumber;
		}
        #endregion
    }
}
