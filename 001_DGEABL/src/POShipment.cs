/*
 * Holds purchase-order shipment lines, their warehouse/bin splits, reversal source links and
 * shipment packages, and moves them between database result sets and insert, update or delete
 * statements. CoPOShipDetails runs a query and builds one CoPOShipDetail per row, handing each the
 * shipment ID and reverse-mode flag; a detail loads its bins from POShipmentDetailBins only on
 * first use. In reverse mode, every quantity is recomputed as the part still outstanding (shipped
 * minus received minus already reversed) and negated. Detail Store inserts the line, its bins and,
 * for reversals, source links that point back at the original rows. Packages keep tracking data
 * and save themselves by insert, update or delete depending on their ID and Deleted flag.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

using DG.DB;
using DG.Environment;
using DG.Utils;
using DG.DB.Utils;
using System.Linq;

using Newtonsoft.Json.Linq;

namespace DG.EA.BL {
	#region CoPOShipDetail Class

	[System.Runtime.InteropServices.ProgId ("CoPOShipDetail_NET.CoPOShipDetail")]
	public class CoPOShipDetail : DG.Utils.ICoCollectable, IEHTrackingTransDetail
	{
		private const string ME_NAME = "CoSOShipDetail";

		/// <summary>
		/// Owning shipment's ID, set by InitNew or InitData; LoadBins queries bins only when this
		/// and the detail ID are both non-zero.
		/// </summary>
		int _lngShipmentID;
		int _lngDetailID;
		int _lngPOID;
		int _lngPOOrderDetailID;
		int _lngItemID;
		double _dblQuantity;
		int _lngUMID;
		string _strUM = string.Empty;
		DG.DB.currency _curPrice = 0;
		double _dblDiscount;
		DG.DB.currency _curAmount = 0;
		double _dblConvFactor;
		string _strSerialNumber = string.Empty;
		string _strDescription = string.Empty;
		bool _bSerialNumberWasAllocated = false;
		bool _blnStocked;
		double _dblPODetailCanceled;
		bool _blnSerialized;
		double _dblPOCanceled;
		double _dblPOShipped;
		double _dblPOQuantity = 0;
		double _dblItemStardardQty = 0;
		/// <summary>
		/// Raw Quantity column as read from the row; in reverse mode it keeps the original shipped
		/// amount while _dblQuantity becomes the negated remainder.
		/// </summary>
		double _dblOrigQuantity = 0;
		double _dblReceived = 0;
		double _dblReversed = 0;
		string _sItem = string.Empty;
		string _sItemDesc = string.Empty;
		int _lWarehouseID = 0;
		int _lBinID = 0;
		int _lStockTypeID = 1;
		/// <summary>
		/// Source row key read from the POShipmentDetailID column; Store writes it into each
		/// reversal source link so the new row points back at the original.
		/// </summary>
		int _lngSourcePOShipmentDetailID = 0;
		/// <summary>
		/// Set through InitData before Load; it decides both how Load derives quantities and which
		/// query LoadBins runs, so it must be in place before Bins is first read.
		/// </summary>
		bool _bReverseMode = false;

		/// <summary>
		/// Null until Bins is read; Store writes bin rows only when this has been loaded or
		/// assigned.
		/// </summary>
		CoICDetailBins _objBins;
		CoPOShipDetailSourceLinks _objSourceDetailLinks;
		CoSCEquipment _oSCEquipment;
		/// <summary>
		/// Passed by reference to SC_GetLinkedEquipment together with _oSCEquipment, so that call
		/// can change it; ClearEquipment resets it to false.
		/// </summary>
		bool _bFirstEquipCalled;
		#region IEHTrackingTransDetail implementation
		public string ShipmentNumber { get; set; } = "";
		public int ShippedBinID { get; set; }
		public string WarehouseDesc { get; set; } = string.Empty;
		public string BinDesc { get; set; } = string.Empty;
		public bool IsReturn { get; set; }
		public bool IsRTVReturn { get; set; }
		public string LineNumber { get; set; } = "";
		#endregion

		CoICItem _oItem;

		public double POArrived { get; set; }
		public double PODisposed { get; set; }
		public double POTransferred { get; set; }
		public double POShippable { get; set; }

		public string Item
		{
			get {return _sItem;}
			set {_sItem = value;}
		}

		public string ItemDesc
		{
			get {return _sItemDesc;}
			set {_sItemDesc = value;}
		}

		public double POCanceled
		{
			get {return _dblPOCanceled;}
			set {_dblPOCanceled = value;}
		}

		public double POShipped
		{
			get {return _dblPOShipped;}
			set {_dblPOShipped = value;}
		}

		public double POQuantity
		{
			get {return _dblPOQuantity;}
			set {_dblPOQuantity = value;}
		}
		
		public bool Serialized
		{
			get {return _blnSerialized;}
			set {_blnSerialized = value;}
		}

		public string SerialNumber
		{
			get {return _strSerialNumber;}
			// Also pushes the new serial number onto cached equipment, so the two stay the same
			// after equipment has been fetched.
			set {_strSerialNumber = value; if (_oSCEquipment != null) _oSCEquipment.SerialNumber = value;}
		}
		/// <summary>
		/// Read-only mirror of SerialNumberWasAllocated.
		/// </summary>
		public bool SerialNumberLocked { get { return _bSerialNumberWasAllocated; } }
		public bool SerialNumberWasAllocated
		{
			get {return _bSerialNumberWasAllocated;}
			set {_bSerialNumberWasAllocated = value;}
		}

		/// <summary>
		/// Lazy: the first read runs LoadBins, and later reads return the same collection, so the
		/// shipment ID and reverse mode must be set before the first read.
		/// </summary>
		public CoICDetailBins Bins
		{
			get
			{
				if (_objBins == null)
				{
					LoadBins();
				}
				return _objBins;
			}
		}


		/// <summary>
		/// Entry type code picked from the quantity sign, only for lines whose POTransferred is -1:
		/// 33 when Quantity is positive, 32 when it is zero or negative, and 0 for any other
		/// POTransferred value.
		/// </summary>
		public int Serialized_EntryTypeID
		{
			get
			{
				if (this.Quantity > 0)
				{
					if (this.POTransferred == -1)
						return 33;
					else
						return 0;
				}
				else
				{
					if (this.POTransferred == -1)
						return 32;
					else
						return 0;
				}
			}
		}
		/// <summary>
		/// A posting call sets the first-call flag before the lookup. Equipment is fetched and
		/// cached only when none is cached and POTransferred is -1; otherwise the cached value,
		/// possibly null, is returned.
		/// </summary>
		public CoSCEquipment get_Equipment(bool bPosting)
		{
			if (bPosting)
				_bFirstEquipCalled = true;
			if (_oSCEquipment == null && this.POTransferred == -1)
				SCLibrary.SC_GetLinkedEquipment(this.ItemID, this.Serialized_EntryTypeID,
					ref _bFirstEquipCalled, ref _oSCEquipment, this.SerialNumber, Basic.IDNull, Basic.IDNull, this.ShipmentNumber);
			return _oSCEquipment;
		}
		/// <summary>
		/// Same as get_Equipment(false), so it never sets the posting flag.
		/// </summary>
		public CoSCEquipment get_Equipment() { return get_Equipment(false); }

		public int DetailID
		{
			get {return _lngDetailID;}
		}

		public int POID
		{
			get {return _lngPOID;}
			set {_lngPOID = value;}
		}

		public int POOrderDetailID
		{
			get {return _lngPOOrderDetailID;}
			set {_lngPOOrderDetailID = value;}
		}

		public int ItemID
		{
			get {return _lngItemID;}
			set {_lngItemID = value;}
		}

		public double Quantity
		{
			get {return _dblQuantity;}
			set {_dblQuantity = value;}
		}

		public double OrigQuantity
		{
			get { return _dblOrigQuantity; }
			set { _dblOrigQuantity = value; }
		}

		public double Received
		{
			get { return _dblReceived; }
			set { _dblReceived = value; }
		}

		public double Reversed
		{
			get { return _dblReversed; }
			set { _dblReversed = value; }
		}

		public string Description
		{
			get {return _strDescription;}
			set {_strDescription = value;}
		}

		public int UMID
		{
			get {return _lngUMID;}
			set {_lngUMID = value;}
		}

		public string UM
		{
			get {return _strUM;}
			set {_strUM = value;}
		}

		public currency Price
		{
			get {return _curPrice;}
			set {_curPrice = value;}
		}

		public double Discount
		{
			get {return (double)_dblDiscount;}
			set {_dblDiscount = value;}
		}

		public currency Amount
		{
			get //Note: Is Readonly
			{
				return _curAmount;
			}
		}

		public double ConvFactor
		{
			get {return _dblConvFactor;}
			set {_dblConvFactor = value;}
		}

		public bool Stocked
		{
			get {return _blnStocked;}
			set {_blnStocked = value;}
		}

		public double PODetailCanceled
		{
			get {return _dblPODetailCanceled;}
			set {_dblPODetailCanceled = value;}
		}

		public double StandardQty
		{
			get { return _dblItemStardardQty; }
			set { _dblItemStardardQty = value; }
		}

		public int StockTypeID
		{
			get { return _lStockTypeID; }
			set { _lStockTypeID = value; }
		}

		public int WarehouseID
		{
			get { return _lWarehouseID; }
			set { _lWarehouseID = value; }
		}

		public int BinID
		{
			get { return _lBinID; }
			set { _lBinID = value; }
		}

		public CoPOShipDetailSourceLinks SourceDetailLinks
		{
			get
			{
				if (_objSourceDetailLinks == null)
					_objSourceDetailLinks = new CoPOShipDetailSourceLinks();
				return _objSourceDetailLinks;
			}
		}

		/// <summary>
		/// Lazy item lookup through a new CoIC. When ItemID is zero or negative, an empty CoICItem
		/// is cached and returned. The result is cached on the first read, so a later change to
		/// ItemID does not refresh it.
		/// </summary>
		public CoICItem Item_obj
		{
			get 
			{
				DG.EA.BL.CoIC oIC = null;

				if (_oItem == null)
				{
					oIC = new DG.EA.BL.CoIC();
					_oItem = new DG.EA.BL.CoICItem();
					
					if (_lngItemID > 0)
					{
						_oItem = oIC.Items[_lngItemID];
					}

					oIC = null;
				}
				return _oItem;
			}
		}



		#region METHOD -- Public/CTor
		public CoPOShipDetail()
		{
		}
		#endregion

		#region METHOD -- Public/Dtor
		/// <summary>
		/// On finalization, clears any cached equipment through ClearEquipment.
		/// </summary>
		~CoPOShipDetail()
		{
			ClearEquipment();
		}
		#endregion
		
		#region METHOD -- Private/Load
		/// <summary>
		/// A null result set resets the detail to an empty line; a row fills it, using the
		/// reverse-mode flag to choose how quantities are derived.
		/// </summary>
		void Load(DG.DB.Results rs)
		{
			if (rs == null)
			{
				_lngDetailID = 0;
				_lngPOID = 0;
				_lngPOOrderDetailID = 0;
				_lngItemID = 0;
				_dblQuantity = 0;
				_lngUMID = 0;
				_curPrice = 0;
				_dblDiscount = 0;
				_curAmount = 0;
				_dblConvFactor = 0;
				_strSerialNumber = "";
				_blnStocked = false;
				_dblPODetailCanceled = 0;
				_strDescription = "";
				// A new line therefore starts with stock type 0 rather than the field
				// initializer's 1; fields not listed here, such as Item, UM and POQuantity, keep
				// whatever values they already held.
				_lStockTypeID = 0;
				_dblOrigQuantity = 0;
				_dblReversed = 0;
				_bSerialNumberWasAllocated = false;
			}
			else
			{
				LineNumber = rs.FieldValueString("LineNumber");
				_lngDetailID = rs.FieldValueInt("DetailID");
				_lngPOID = rs.NZFieldValueInt("POID");
				_lngPOOrderDetailID = rs.NZFieldValueInt("POOrderDetailID");
				_lngItemID = rs.FieldValueInt("ItemID");
				_sItem = rs.FieldValueString("Item");
				_strUM = rs.FieldValueString("UM");
				_curPrice = rs.FieldValueCurrency("Price");
				_dblDiscount = rs.FieldValueDouble("Discount");
				_dblConvFactor = rs.FieldValueDouble("ConvFactor");
				_strSerialNumber = rs.FieldValueString("SerialNumber");
				// Any non-zero Stocked value counts as true.
				_blnStocked = (System.Convert.ToDouble(rs.FieldValue("Stocked")) == 0? false : true);
				IsReturn = rs.FieldValueBool("IsReturn");
				IsRTVReturn = rs.FieldValueBool("IsRTVReturn");

				// Stored in both modes, so the original shipped amount is still available after
				// reverse mode has replaced Quantity.
				_dblOrigQuantity = rs.FieldValueDouble("Quantity");
					
				if (!_bReverseMode)
				{
					_dblQuantity = rs.FieldValueDouble("Quantity");
					_dblPOCanceled = rs.FieldValueDouble("POCanceled");
					_dblPOQuantity = rs.FieldValueDouble("POQuantity");
					_dblPOShipped = rs.FieldValueDouble("POShipped");
					POShippable = 0;
					_dblReversed = rs.FieldValueDouble("QuantityReversed");
					_dblReceived = rs.FieldValueDouble("QuantityReceived");
					POArrived = rs.FieldValueDouble("POArrived");
					PODisposed = rs.FieldValueDouble("PODisposed");
					POTransferred = rs.FieldValueDouble("POTransferred");
				}
				else
				{
					// Outstanding remainder = Quantity - QuantityReceived - QuantityReversed; for
					// example 10 shipped, 4 received and 1 reversed gives 5.
					_dblQuantity = System.Convert.ToDouble(System.Convert.ToDouble(rs.FieldValueDouble("Quantity") - rs.FieldValueDouble("QuantityReceived")) - rs.FieldValueDouble("QuantityReversed"));
					_dblPOCanceled = 0;
					// The remainder also becomes the PO quantity, shipped and shippable figures,
					// with canceled and received cleared, so the reversal line looks like a fresh
					// shipment of exactly what can still be undone.
					_dblPOQuantity = _dblQuantity;
					_dblPOShipped = _dblQuantity;
					POShippable = _dblQuantity;
					// Negated after it is copied into the PO figures, so in the example above
					// Quantity ends at -5 while POQuantity, POShipped and POShippable stay 5.
					_dblQuantity = -_dblQuantity; //Reverse the Qty
					_dblReceived = 0;
					POArrived = rs.FieldValueDouble("POArrived");
					PODisposed = rs.FieldValueDouble("PODisposed");
					POTransferred = rs.FieldValueDouble("POTransferred");
				}

					

				_strDescription = rs.NZFieldValueString("Description");
				_lStockTypeID = rs.FieldValueInt("StockTypeID");

				// Captured in both modes, but Store reads it only when writing reversal links.
				_lngSourcePOShipmentDetailID = rs.FieldValueInt("POShipmentDetailID");
			}
		}

		/// <summary>
		/// Builds the bin collection once. When the detail ID or shipment ID is zero, it leaves an
		/// empty collection and runs no query.
		/// </summary>
		private void LoadBins()
		{
			var oResults = default(DG.DB.Results);
			var oDetailBin = default(DG.EA.BL.CoICDetailBin);
			var oSQL = default(DG.DB.SQLString);
			string sFrom = string.Empty;

			if (_objBins == null)
			{
				_objBins = new DG.EA.BL.CoICDetailBins();

				//Get the Warehouse/Bins for the current Detail
				oSQL = new DG.DB.SQLString();
				// Both sides of the non-short-circuit & are always evaluated; the result is true
				// only when both IDs are non-zero.
				if (_lngDetailID != 0 & _lngShipmentID !=0)
				{
					if (!_bReverseMode)
					{
						//Normal...
						oSQL.Append("SELECT fdb.*, sdb.Quantity [PODetailBinQty], ");
						oSQL.Append("  sdb.Canceled [PODetailBinCanceledQty], sdb.Shipped [PODetailBinShippedQty], ");
						oSQL.Append("  w.Warehouse, w.Description [WarehouseDesc], b.Bin, b.Description [BinDesc] ");
						oSQL.Append("  FROM POShipmentDetailBins fdb ");
						oSQL.Append("    INNER JOIN ICWarehouses w ON w.WarehouseID = fdb.WarehouseID ");
						oSQL.Append("    INNER JOIN ICBins b ON b.BinID = fdb.BinID ");
						// LEFT JOIN so bins that have no matching order bin still load, with the
						// order-bin quantities read through the NZ readers below.
						oSQL.Append("     LEFT JOIN POOrderDetailBins sdb ON sdb.PODetailBinID = fdb.PODetailBinID ");
						// Only bins with a non-zero quantity become entries.
						oSQL.Append("  WHERE fdb.Quantity <> 0 AND fdb.ShipmentID = [@ShipmentID] AND fdb.DetailID = [@DetailID] ");
					}
					else
					{
						//Reversal...
						oSQL.Append("SELECT fdb.*, fdb.Quantity [PODetailBinQty], 0 [PODetailBinCanceledQty], fdb.Quantity [PODetailBinShippedQty], ");
						oSQL.Append("  w.Warehouse, w.Description [WarehouseDesc], b.Bin, b.Description [BinDesc] ");
						oSQL.Append("  FROM POShipmentDetailBins fdb ");
						oSQL.Append("    INNER JOIN ICWarehouses w ON w.WarehouseID = fdb.WarehouseID ");
						oSQL.Append("    INNER JOIN ICBins b ON b.BinID = fdb.BinID ");
						oSQL.Append("  WHERE fdb.ShipmentID = [@ShipmentID] AND fdb.DetailID = [@DetailID] ");
						// Only bins with something left to reverse are loaded, using the same
						// remainder rule as the detail line.
						oSQL.Append("    AND (fdb.Quantity - fdb.QuantityReceived - fdb.QuantityReversed) <> 0");
					}

					oSQL.addInt("@ShipmentID", _lngShipmentID);
					oSQL.addInt("@DetailID", _lngDetailID);

					if (DG.DB.Connection.ExecuteSQLStringWithRs(oSQL, out oResults))
					{
						//Build the bins
						while (oResults.HasMoreRecords())
						{
							oDetailBin = new DG.EA.BL.CoICDetailBin();

							oDetailBin.WarehouseID = oResults.FieldValueInt("WarehouseID");
							oDetailBin.Warehouse = oResults.FieldValueString("Warehouse");
							oDetailBin.WarehouseDesc = oResults.FieldValueString("WarehouseDesc");
							oDetailBin.BinID = oResults.FieldValueInt("BinID");
							oDetailBin.Bin = oResults.FieldValueString("Bin");
							oDetailBin.BinDesc = oResults.FieldValueString("BinDesc");

							// Kept in both modes so the source order bin ID travels with the bin
							// into Store.
							oDetailBin.SourceDetailBinID = oResults.NZFieldValueInt("PODetailBinID");
							oDetailBin.ShippedBinID = oResults.NZFieldValueInt("ShippedBinID");
							if (!_bReverseMode)
							{
								oDetailBin.Quantity = oResults.FieldValueDouble("Quantity");
								oDetailBin.SourceDetailBinQuantity = oResults.NZFieldValueDouble("PODetailBinQty");
								oDetailBin.SourceDetailBinCanceledQty = oResults.NZFieldValueDouble("PODetailBinCanceledQty");
								oDetailBin.SourceDetailBinProcessedQty = oResults.NZFieldValueDouble("PODetailBinShippedQty");
							}
							else
							{
								// Per-bin remainder, then negated: a bin with 6 shipped, 2
								// received and 0 reversed gets 4 as its source and processed
								// quantities and -4 as its Quantity.
								oDetailBin.Quantity = System.Convert.ToDouble(System.Convert.ToDouble(oResults.FieldValueDouble("Quantity") - oResults.FieldValueDouble("QuantityReceived")) - oResults.FieldValueDouble("QuantityReversed"));
								oDetailBin.SourceDetailBinQuantity = oDetailBin.Quantity;
								oDetailBin.SourceDetailBinCanceledQty = 0;
								oDetailBin.SourceDetailBinProcessedQty = oDetailBin.Quantity;
								oDetailBin.Quantity = -oDetailBin.Quantity; //Reverse the Qty
							}
							// The original POShipmentDetailBinID; in reversal Store copies it into
							// each link's SourcePOShipmentDetailBinID.
							oDetailBin.ID = oResults.FieldValueInt("POShipmentDetailBinID");

							_objBins.Add(oDetailBin);
							oDetailBin = null;

							oResults.MoveNext();
						}
					}

					// Results are closed after the loop whether or not the query succeeded.
					DG.DB.Connection.CloseResults(oResults);
				}
			}
		}

		#endregion

		#region METHOD -- Internal
		/// <summary>
		/// Prepares a blank line for the given shipment through Load(null); the reverse-mode flag
		/// keeps its current value.
		/// </summary>
		internal void InitNew(int lngShipmentID)
		{
			_lngShipmentID = lngShipmentID;
			Load(null);
		}

		/// <summary>
		/// Sets shipment ID and reverse mode before Load so that Load and the later lazy LoadBins
		/// both see them.
		/// </summary>
		internal void InitData(DG.DB.Results rs, int lngShipmentID, bool bReverseMode)
		{
			_lngShipmentID = lngShipmentID;
			_bReverseMode = bReverseMode;
			Load(rs);
		}

		/// <summary>
		/// Inserts this line and its bins under lngShipmentID and returns the new DetailID. When
		/// bIsReversal is set, it also records source links back to the original detail and bins.
		/// lngCounter is treated as a zero-based position.
		/// </summary>
		internal int Store(ref int lngShipmentID, int lngCounter, bool bIsReversal)
		{
			int lngDetailID = 0;
			string sSQL = string.Empty;
			int lngNewID = 0;
			CoPOShipDetailSourceLink oLink = null;

			// DetailID numbering is one-based, so counter 0 gives DetailID 1 and counter 2 gives
			// DetailID 3.
			lngDetailID = lngCounter + 1;

			DG.DB.SQLStatement oStatement = new DG.DB.SQLStatement();
			oStatement.Reset("POShipmentDetails");
			oStatement.addInt("ShipmentID", lngShipmentID);
			oStatement.addInt("DetailID", lngDetailID);
			oStatement.addZNInt("POID", _lngPOID);
			oStatement.addZNInt("POOrderDetailID", _lngPOOrderDetailID);
			oStatement.addInt("ItemID", _lngItemID);
			oStatement.addDouble("Quantity", _dblQuantity);
			oStatement.addString("Description", _strDescription);
			oStatement.addString("UM", _strUM);
			oStatement.addCurrency("Price", _curPrice);
			if (bIsReversal)
				oStatement.addDouble("QuantityReversed", _dblQuantity);
			oStatement.addDouble("Discount", _dblDiscount);
			oStatement.addCurrency("Freight", 0);
			oStatement.addDouble("ConvFactor", _dblConvFactor);
			oStatement.addString("SerialNumber", _strSerialNumber);
			oStatement.addBool("Stocked", _blnStocked);
			oStatement.addInt("StockTypeID", _lStockTypeID);
			oStatement.addBool("IsReturn", this.IsReturn);
			oStatement.addBool("IsRTVReturn", this.IsRTVReturn);
			oStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
			oStatement.addString("CreatorID", DG.Environment.Common.AppUserName);

			// The inserted row's key is used below as the owning detail for every source link.
			lngNewID = DG.DB.Connection.ExecuteStatement(oStatement, DG.DB.SQLStatement.StatementType.Insert);

			//Free up resources
			oStatement = null;

			// Bins that were never loaded or assigned produce no bin rows.
			if (_objBins != null)
			{
				//Loop thru the ItemBins array
				lngCounter = 0;
				for (int iBin = 0; iBin < _objBins.Count; iBin++)
				{
					oStatement = new DG.DB.SQLStatement();
					oStatement.Reset("POShipmentDetailBins");
					oStatement.addInt("ShipmentID", lngShipmentID);
					oStatement.addInt("DetailID", lngDetailID);
					oStatement.addInt("WarehouseID", _objBins[iBin].WarehouseID);
					oStatement.addInt("BinID", _objBins[iBin].BinID);
					// ShippedBinID is written as the same bin as BinID.
					oStatement.addInt("ShippedBinID", _objBins[iBin].BinID);
					oStatement.addDouble("Quantity", _objBins[iBin].Quantity);
					oStatement.addDouble("Canceled", _objBins[iBin].CanceledQty);
					oStatement.addZNInt("PODetailBinID", _objBins[iBin].SourceDetailBinID);
					if (bIsReversal)
					{
						// One link per reversed bin, pointing at the original detail and its
						// original bin row and carrying the bin's negated quantity.
						oLink = new CoPOShipDetailSourceLink();
						oLink.SourcePOShipmentDetailID = _lngSourcePOShipmentDetailID;
						oLink.SourcePOShipmentDetailBinID = _objBins[iBin].ID;
						oLink.QuantityReversed = _objBins[iBin].Quantity;
						this.SourceDetailLinks.Add(oLink);
						oLink = null;
						oStatement.addDouble("QuantityReversed", _objBins[iBin].Quantity);
					}
					oStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
					oStatement.addString("CreatorID", DG.Environment.Common.AppUserName);

					DG.DB.Connection.ExecuteStatement(oStatement, DG.DB.SQLStatement.StatementType.Insert, false);

					//Free up resources
					oStatement = null;
				}
			}

			// Fallback for a reversal that had no bin links, such as a line with no bins: a single
			// detail-level link takes the whole line quantity.
			if (bIsReversal && SourceDetailLinks.Count == 0)
			{
				oLink = new CoPOShipDetailSourceLink();
				oLink.POShipmentDetailID = lngNewID;
				oLink.SourcePOShipmentDetailID = _lngSourcePOShipmentDetailID;
				oLink.QuantityReversed = _dblQuantity;
				this.SourceDetailLinks.Add(oLink);
				oLink = null;
			}

			//save the links
			for (int g = 0; g < this.SourceDetailLinks.Count; g++)
			{
				this.SourceDetailLinks[g].Save(lngNewID, lngShipmentID);
			}

			// Cached so DetailID reflects the number just written.
			_lngDetailID = lngDetailID;

			return lngDetailID;

		}

		#endregion

		#region METHOD -- Public
		/// <summary>
		/// Clears and drops cached equipment and resets the first-call flag, so the next
		/// get_Equipment call looks it up again.
		/// </summary>
		public void ClearEquipment()
		{
			if (_oSCEquipment != null)
				_oSCEquipment.Clear();
			_oSCEquipment = null;
			_bFirstEquipCalled = false;
		}
		#endregion
	}
	#endregion
		
	#region CoPOShipDetails Class
	[System.Runtime.InteropServices.ProgId ("CoPOShipDetails_NET.CoPOShipDetails")]
	public class CoPOShipDetails : DG.Utils.ICoCollection<DG.EA.BL.CoPOShipDetail>
	{
		private const string ME_NAME = "CoPOShipDetails";

		#region MEMBER DEFINITIONS

		DG.Utils.CoCollection<CoPOShipDetail> _col = new DG.Utils.CoCollection<CoPOShipDetail>();
		int _lngShipmentID;
		bool _bReverseMode = false;

		#endregion

		#region METHOD -- Public/CTor
		public CoPOShipDetails()
		{
		}
		#endregion

		#region METHOD -- Private
		/// <summary>
		/// Replaces the collection on every call. An empty query gives an empty collection without
		/// touching the database. Each row becomes a detail carrying this collection's shipment ID,
		/// reverse mode and the shipment number.
		/// </summary>
		void Load(string strQuery, string strShipmentNumber)
		{
			DG.DB.Results rs = null;
			CoPOShipDetail oDetail = null;

			_col = new DG.Utils.CoCollection<CoPOShipDetail>();

			if (strQuery.Length > 0)
			{
				if (DG.DB.Connection.GetResults(strQuery, out rs))
				{
					while (rs.HasMoreRecords())
					{
						oDetail = new DG.EA.BL.CoPOShipDetail();
						oDetail.InitData(rs, _lngShipmentID, _bReverseMode);
						oDetail.ShipmentNumber = strShipmentNumber;

						_col.Add(oDetail);
						oDetail = null;
					
						rs.MoveNext();
					}

				}
				DG.DB.Connection.CloseResults(rs);
			}
		}
		#endregion
		
		#region METHOD -- Internal
		/// <summary>
		/// Empty collection for a new shipment; no query runs.
		/// </summary>
		internal void InitNew()
		{
			_lngShipmentID = 0;
			Load("", "");
		}

		/// <summary>
		/// The shipment number is passed by reference but only read.
		/// </summary>
		internal void InitData(string strQuery, int lngShipmentID, bool bReverseMode, ref string strShipmentNumber)
		{
			_lngShipmentID = lngShipmentID;
			_bReverseMode = bReverseMode;
			Load(strQuery, strShipmentNumber);
		}
		#endregion

		#region METHOD -- Public
		//Collection Interface
		public int Count
		{
			get {return _col.Count;}
		}

		/// <summary>
		/// Returns a bare detail that is not added to the collection; the caller must call Add.
		/// </summary>
		public CoPOShipDetail Create()
		{
			return new CoPOShipDetail();
		}

		public CoPOShipDetail this[int i]
		{
			get { return _col[i];}
		}

		/// <summary>
		/// Returns the count after adding, which is the new item's one-based position.
		/// </summary>
		public int Add(CoPOShipDetail obj)
		{
			_col.Add(obj);
			return _col.Count;
		}

		public int Add(CoPOShipDetail Detail, string sKey)
		{
			throw new System.NotImplementedException("Add with key not implemented.");
		}

		public void ChangeKey(string sOldKey, string sNewKey)
		{
			throw new System.NotImplementedException("Change key not implemented.");
		}

		public void Remove(int vntKey)
		{
			_col.Remove(vntKey);
		}

		public void Clear()
		{
			_col.Clear();
		}
		#endregion
	}
	#endregion

	#region CoPOShipDetailSourceLink Class
	[System.Runtime.InteropServices.ProgId ("CoPOShipDetailSourceLink_NET.CoPOShipDetailSourceLink")]
	public class CoPOShipDetailSourceLink : DG.Utils.ICoCollectable
	{
		private const string ME_NAME = "CoPOShipDetailSourceLink";
		#region PUBLIC PROPERTIES

		public int ShipmentID { get; set; }
		public int POShipmentDetailID { get; set; }
		public int SourcePOShipmentDetailID { get; set; }
		public int SourcePOShipmentDetailBinID { get; set; } = 0;
		public double QuantityReversed { get; set; }


		#endregion

		#region CLASS INTERNAL METHODS

		/// <summary>
		/// Inserts one link row. The owning detail and shipment come from the arguments, not from
		/// the link's own POShipmentDetailID or ShipmentID properties. A bin ID of 0 marks a
		/// detail-level link and goes through addZNInt.
		/// </summary>
		internal void Save(int lngPOShipmentDetailID, int lShipmentID)
		{
			string sSQL = string.Empty;

			DG.DB.SQLStatement oStatement = new DG.DB.SQLStatement();
			oStatement.Reset("POShipmentDetailSourceLinks");
			oStatement.addInt("ShipmentID", lShipmentID);
			oStatement.addInt("POShipmentDetailID", lngPOShipmentDetailID);
			oStatement.addInt("SourcePOShipmentDetailID", this.SourcePOShipmentDetailID);
			oStatement.addZNInt("SourcePOShipmentDetailBinID", this.SourcePOShipmentDetailBinID);
			oStatement.addDouble("QuantityReversed", this.QuantityReversed);

			DG.DB.Connection.ExecuteStatement(oStatement, DG.DB.SQLStatement.StatementType.Insert, false);

			//Free up resources
			oStatement = null;
		}
		#endregion
	}
	#endregion

	#region CoPOShipDetailSourceLinks Class
	[System.Runtime.InteropServices.ProgId ("CoPOShipDetailSourceLinks_NET.CoPOShipDetailSourceLinks")]
	public class CoPOShipDetailSourceLinks
	{
		private const string ME_NAME = "CoPOShipDetailSourceLinks";

		#region MEMBER DEFINITIONS

		DG.Utils.CoCollection<CoPOShipDetailSourceLink> _col = new DG.Utils.CoCollection<CoPOShipDetailSourceLink>();
		int _lngPOShipmentDetailID;

		#endregion

		#region METHOD -- Private

		/// <summary>
		/// Replaces the collection on every call; an empty query leaves it empty without a database
		/// call. ShipmentID is not read from the rows.
		/// </summary>
		void Load(string strQuery)
		{
			DG.DB.Results rs = null;
			CoPOShipDetailSourceLink oLink = null;

			_col = new DG.Utils.CoCollection<CoPOShipDetailSourceLink>();

			if (strQuery.Length > 0)
			{
				if (DG.DB.Connection.GetResults(strQuery, out rs))
				{
					while (rs.HasMoreRecords())
					{
						oLink = new CoPOShipDetailSourceLink();
						oLink.POShipmentDetailID = rs.FieldValueInt("POShipmentDetailID");
						oLink.SourcePOShipmentDetailID = rs.FieldValueInt("SourcePOShipmentDetailID");
						oLink.SourcePOShipmentDetailBinID = rs.NZFieldValueInt("SourcePOShipmentDetailBinID");
						oLink.QuantityReversed = rs.FieldValueDouble("QuantityReversed");
						_col.Add(oLink);
						oLink = null;

						rs.MoveNext();
					}

				}
				DG.DB.Connection.CloseResults(rs);
			}
		}

		#endregion

		#region METHOD -- Internal

		internal void InitData(string strQuery, int lngPOShipmentDetailID)
		{
			_lngPOShipmentDetailID = lngPOShipmentDetailID;
			Load(strQuery);
		}

		#endregion

		#region METHOD -- Public
		//Collection Interface
		public int Count
		{
			get
			{
				return _col.Count;
			}
		}

		/// <summary>
		/// Returns an unattached link; Add must be called for it to be saved by Store.
		/// </summary>
		public CoPOShipDetailSourceLink Create()
		{
			return new CoPOShipDetailSourceLink();
		}

		public CoPOShipDetailSourceLink this[int i]
		{
			get { return _col[i]; }
		}

		public int Add(CoPOShipDetailSourceLink obj)
		{
			_col.Add(obj);
			return _col.Count;
		}

		public void Remove(int i)
		{
			_col.Remove(i);
		}

		public void Clear()
		{
			_col.Clear();
		}

		#endregion
	}
	#endregion
	
	#region CoPOShipPackage Class
	[System.Runtime.InteropServices.ProgId ("CoPOShipPackage_NET.CoPOShipPackage")]
	public class CoPOShipPackage : DG.Utils.ICoCollectable
	{
		private const string ME_NAME = "CoPOShipPackage";

		public int ShipmentPackageID { get; set; }
		public int ShipmentID { get; set; }
		public string TrackingNumber { get; set; } = string.Empty;
		public double Weight { get; set; }
		public System.DateTime DeliveryDate { get; set; } = DG.DB.Utils.Basic.DateNull;
		public bool Deleted { get; set; }

		/// <summary>
		/// A null result set resets ID, tracking number, weight and delivery date; ShipmentID and
		/// Deleted are left as they were.
		/// </summary>
		private void Load(DG.DB.Results rs)
		{
			if (rs == null)
			{
				ShipmentPackageID = 0;
				TrackingNumber = "";
				Weight = 0;
				DeliveryDate = DG.DB.Utils.Basic.DateNull;
			}
			else
			{
				ShipmentPackageID = rs.FieldValueInt("POShipmentPackageID");
				ShipmentID = rs.FieldValueInt("ShipmentID");
				TrackingNumber = rs.FieldValueString("TrackingNumber");
				Weight = rs.FieldValueDouble("Weight");

				DeliveryDate = rs.NZFieldValueDateTime("DeliveryDate");
			}
		}

		/// <summary>
		/// The shipment ID argument is not used; the shipment is supplied later to Save.
		/// </summary>
		internal void InitNew(int lngShipmentID)
		{
			Load(null);
		}

		internal void InitData(DG.DB.Results rs, int lngShipmentID)
		{
			Load(rs);
		}

		/// <summary>
		/// A package marked Deleted is removed only if it was already stored (ID above zero), and
		/// nothing else is written for it. Otherwise a zero ID means insert, and the new key goes
		/// back into ShipmentPackageID so a second Save updates instead of inserting again.
		/// </summary>
		internal int Save(ref int lngShipmentID)
		{
			int lPackageID = 0;

			DG.DB.SQLStatement oStatement = new DG.DB.SQLStatement();
			oStatement.Reset("POShipmentPackages");

			if (Deleted)
			{
				if (ShipmentPackageID > 0)
				{
					oStatement.Where.Append("POShipmentPackageID = [@ShipmentPackageID]");
					oStatement.Where.addInt("@ShipmentPackageID", ShipmentPackageID);
					DG.DB.Connection.ExecuteStatement(oStatement, DG.DB.SQLStatement.StatementType.Delete);
				}
				return 0;
			}

			//Insert/Update
			oStatement.addInt("ShipmentID", lngShipmentID);
			oStatement.addDouble("Weight", Weight);
			oStatement.addString("TrackingNumber", TrackingNumber);
			oStatement.addZNDateTime("DeliveryDate", DeliveryDate);
			oStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);

			if (ShipmentPackageID == 0)
			{
				oStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
				ShipmentPackageID = DG.DB.Connection.ExecuteStatement(oStatement, DG.DB.SQLStatement.StatementType.Insert);
			}
			else
			{
				// LastUpdate is set with the SQL Server GETDATE() expression, added as prepared
				// text instead of a parameter value.
				oStatement.addPreparedString("LastUpdate", "GETDATE()");
				oStatement.Where.Append("POShipmentPackageID = [@ShipmentPackageID]");
				oStatement.Where.addInt("@ShipmentPackageID", ShipmentPackageID);
				DG.DB.Connection.ExecuteStatement(oStatement, DG.DB.SQLStatement.StatementType.Update);
			}

			oStatement = null;

			return lPackageID;
		}

		/// <summary>
		/// Two packages count as equal when their tracking numbers match exactly, with
		/// case-sensitive comparison; weight, date and IDs are ignored.
		/// </summary>
		public bool Equal(CoPOShipPackage obj)
		{
			bool retVal = false;

			//TrackingNumber
			if (obj.TrackingNumber == this.TrackingNumber)
				retVal = true;

			return retVal;
		}

	}
	#endregion
	
	#region CoPOShipPackages Class
	[System.Runtime.InteropServices.ProgId ("CoPOShipPackages_NET.CoPOShipPackages")]
	public class CoPOShipPackages : DG.Utils.ICoCollection<DG.EA.BL.CoPOShipPackage>
	{
		private const string ME_NAME = "CoPOShipPackages";

		#region MEMBER DEFINITIONS

		DG.Utils.CoCollection<CoPOShipPackage> _col = new DG.Utils.CoCollection<CoPOShipPackage>();
		int _lngShipmentID;

		#endregion

		#region METHOD -- Private
		void Load(string strQuery)
		{
			DG.DB.Results rs = null;
			CoPOShipPackage oDetail = null;

			// Replaces the collection on every call; an empty query gives an empty collection
			// without a database call.
			_col = new DG.Utils.CoCollection<CoPOShipPackage>();

			if (strQuery.Length > 0)
			{
				if (DG.DB.Connection.GetResults(strQuery, out rs))
				{
					while (rs.HasMoreRecords())
					{
						oDetail = new CoPOShipPackage();
						oDetail.InitData(rs, _lngShipmentID);

						_col.Add(oDetail);
						oDetail = null;

						rs.MoveNext();
					}
				}
				DG.DB.Connection.CloseResults(rs);
			}
		}

		#endregion

		#region METHOD -- Internal

		internal void InitNew()
		{
			_lngShipmentID = 0;
			Load("");
		}

		internal void InitData(string strQuery, int lngShipmentID)
		{
			_lngShipmentID = lngShipmentID;
			Load(strQuery);
		}

		#endregion

		#region METHOD -- Public
		//Collection Interface
		public int Count
		{
			get{return _col.Count;}
		}

		/// <summary>
		/// Returns a blank package, not added to the collection; Add must be called for it to be
		/// listed or saved with the rest.
		/// </summary>
		public CoPOShipPackage Create()
		{
			CoPOShipPackage oDetail = null;

			oDetail = new CoPOShipPackage();
			oDetail.InitNew(_lngShipmentID);

			return oDetail;
		}

		public CoPOShipPackage this[int i]
		{
			get { return _col[i];}
		}

		public int Add(CoPOShipPackage obj)
		{
			_col.Add(obj);
			return _col.Count;
		}

		public int Add(CoPOShipPackage Detail, string sKey)
		{
			throw new System.NotImplementedException("Add with key not implemented.");
		}

		public void ChangeKey(string sOldKey, string sNewKey)
		{
			throw new System.NotImplementedException("Change key not implemented.");
		}

		public void Remove(int i)
		{
			_col.Remove(i);
		}

		public void Clear()
		{
			_col.Clear();
		}

		/// <summary>
		/// Joins the tracking numbers of packages not marked Deleted with commas and drops the
		/// trailing comma: A, B and a deleted C give "A,B", and no live packages give "". Empty
		/// tracking numbers still take a slot, so A, an empty one and B give "A,,B".
		/// </summary>
		public string GetTrackingNumbers()
		{
			System.Text.StringBuilder sbTNs = new System.Text.StringBuilder();
			sbTNs.Append(string.Empty);
			CoPOShipPackage obj = null;
			for(int i = 0; i < _col.Count; i++)
			{
				obj = _col[i];
				if (!obj.Deleted)
					sbTNs.Append(obj.TrackingNumber + ",");
			}

			if (sbTNs.ToString().Length > 0)
				sbTNs = new System.Text.StringBuilder(sbTNs.ToString().Substring(0, sbTNs.ToString().Length - 1));

			return sbTNs.ToString();
		}

		#endregion
	}
	#endregion
}
