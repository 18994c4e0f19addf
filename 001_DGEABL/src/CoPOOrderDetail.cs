using DG;
using System;
using System.Data;
using DG.Exceptions;
using DG.Utils;
using DG.DB;
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
	[ProgId("CoPOOrderDetail_NET.CoPOOrderDetail")]
	public class CoPOOrderDetail : CoItemDetailBase
	{

#region "Constants"

		private const string ME_NAME = "CoPOOrderDetail";

		private const int MODE_PO = 1;
		private const int MODE_RTV = 2;
		private const int MODE_QPO = 3;

#endregion

#region "Fields"
		private int _lngPOID;
		private CoICItemVendor _objItemVendor;

		string _strWarehousesAndBinsForGUI = string.Empty;

		public int _nMode { get; set; } = 0;
		public int POOrderDetailID { get; set; } = 0;
		public int AdjGLID { get; set; } = 0;
		public int AdjDeptID { get; set; } = 0;
		public bool UpdateVendorCost { get; set; } = false;
		public bool Deleted { get; set; }
		public int RelatedDetailID { get; set; }
		public int StatusID { get; set; } = 0;
		public int OrigPOID { get; set; }
		public int OrigPOOrderDetailID { get; set; }

		public double HoldNoDays { get; set; }
		public double ReturnNoDays { get; set; }

		public double Shipped { get; set; }
		public double Disposed { get; set; }
		public double Transferred { get; set; }
		public double Arrived { get; set; }
		public double ToBeCanceled { get; set; }

		public double QtyToBeReceived { get; set; }

		private double _dbUnlinkedQty;
		private bool _bLinksExist;
		private bool _bDateMembersFromBinsInited;

		private CoICDetailBins _objBins;

#endregion

#region "Property Methods"
		public override string UM {
			set {
				// make sure that the length is only 4 incase it comes in as more than this
				_strUM = value.Substring(0, Math.Min(value.Length, 4));
			}
		}

		public string Item { get; set; } = string.Empty;
		public string MFGNumber { get; set; } = string.Empty;
		public string VendorItemNumber { get; set; } = string.Empty;
		public DateTime EstArrivalDate { get; set; } = DG.DB.Utils.Basic.DateNull;
		public DateTime EstShipDate { get; set; } = DG.DB.Utils.Basic.DateNull;
		public string LineType {
			get {
				if (Quantity < 0)
				{
					return "Return";
				}
				else
				{
					return "Receive";
				}
			}
		}

		public string Status { get; set; } = string.Empty;
		public currency OrigPOCost { get; set; } = 0;
		public DateTime EarliestDate { get; set; } = DG.DB.Utils.Basic.DateNull;
		public DateTime LatestDate { get; set; } = DG.DB.Utils.Basic.DateNull;
		public string Remarks { get; set; } = string.Empty;
		public string Notes { get; set; } = string.Empty;
		public bool IsReturn {
			get {
				return Quantity < 0;
			}
		}

		public bool POMode {
			get { return (_nMode == MODE_PO); }
		}
		public bool RTVMode {
			get { return (_nMode == MODE_RTV); }
		}
		public bool QPOMode {
			get { return (_nMode == MODE_QPO); }
		}
		public int SetMode {
			set { _nMode = value; }
		}
		/// <summary>
		/// These name helpers switch every table and key column between the quote-order and
		/// purchase-order tables, so all SQL here follows the current mode.
		/// </summary>
		private string GetPOOrdersName {
			get
			{
				if ((QPOMode))
				{
					return "POQOrders";
				}
				else
				{
					return "POOrders";
				}
			}
		}
		private string GetPOIDName {
			get
			{
				if ((QPOMode))
				{
					return "POQID";
				}
				else
				{
					return "POID";
				}
			}
		}
		private string GetPOOrderDetailsName {
			get
			{
				if ((QPOMode))
				{
					return "POQOrderDetails";
				}
				else
				{
					return "POOrderDetails";
				}
			}
		}
		private string GetPOOrderDetailBinsName {
			get
			{
				if ((QPOMode))
				{
					return "POQOrderDetailBins";
				}
				else
				{
					return "POOrderDetailBins";
				}
			}
		}
		private string GetPODetailBinIDName {
			get
			{
				if ((QPOMode))
				{
					return "POQDetailBinID";
				}
				else
				{
					return "PODetailBinID";
				}
			}
		}

		public override CoICItemWarehouse get_ItemWarehouse_obj()
		{
			return null;
		}

		/// <summary>
		/// These three values are computed from the bins once on first read and cached; later bin
		/// changes are not reflected until UpdateDateMembersFromBins is called again.
		/// </summary>
		public string WarehousesAndBinsForGUI {
			get
			{
				if (_bDateMembersFromBinsInited == false)
				{
					UpdateDateMembersFromBins();
					_bDateMembersFromBinsInited = true;
				}
				return _strWarehousesAndBinsForGUI;
			}
		}

		public bool LinksExist {
			get
			{
				if (_bDateMembersFromBinsInited == false)
				{
					UpdateDateMembersFromBins();
					_bDateMembersFromBinsInited = true;
				}
				return _bLinksExist;
			}
		}

		public double UnlinkedQty {
			get
			{
				if (_bDateMembersFromBinsInited == false)
				{
					UpdateDateMembersFromBins();
					_bDateMembersFromBinsInited = true;
				}
				return _dbUnlinkedQty;
			}
		}

		public CoICItemVendor get_ItemVendor(int lngItemID, int lngVendorID)
		{
			Results rs = null;
			SQLString sqlstr = null;

			if (_objItemVendor != null)
			{
				// The cached item-vendor record is only reused for the same item and vendor; any
				// change reloads it.
				if (_objItemVendor.VendorID != lngVendorID | _objItemVendor.ItemID != lngItemID)
				{
					_objItemVendor = null;
				}
			}

			if (_objItemVendor == null)
			{
                _objItemVendor = new CoICItemVendor();
                sqlstr = new SQLString();
                sqlstr.Append(" SELECT  iv.*,");
                sqlstr.Append("         i.OEMNumber,");
                sqlstr.Append("         '' [VendorNumber],");
                sqlstr.Append("         '' [VendorName] ");
                sqlstr.Append(" FROM ICItemVendors iv ");
                sqlstr.Append(" LEFT JOIN ICItems i ON i.ItemID = iv.ItemID ");
                sqlstr.Append(" WHERE iv.VendorID = [@VendorID] AND ");
                sqlstr.Append("       iv.ItemID = [@ItemID]");
                sqlstr.addInt("@VendorID", lngVendorID);
                sqlstr.addInt("@ItemID", lngItemID);

                if (Connection.ExecuteSQLStringWithRs(sqlstr, out rs))
                {
					_objItemVendor.Load(rs, -1, -1, false);
				}
				else
				{
					_objItemVendor.ConvFactor = 1;
					_objItemVendor.MinOrder = 1;
				}
				Connection.CloseResults(rs);
			}

			return _objItemVendor;
		}
		/// <summary>
		/// Bins load lazily on first access, and only for a saved line (order id and detail id both
		/// above 0); otherwise an empty set is returned.
		/// </summary>
		public override CoICDetailBins Bins {
			get
			{
				if (_objBins == null)
				{
					_objBins = new CoICDetailBins();
					if (_lngPOID > 0 && _lngDetailID > 0)
					{
						LoadBins(_lngPOID, _lngDetailID);
					}
				}

				return _objBins;
			}
			set
			{
				_objBins = value;
			}
		}
		public int POID {
			get
			{
				return _lngPOID;
			}
			set
			{
				_lngPOID = value;
			}
		}
		public int DetailID {
			get
			{
				return _lngDetailID;
			}
			set
			{
				_lngDetailID = value;
			}
		}

#endregion

#region "Load, Save, Delete, and Other Methods"

		/// <summary>
		/// Fields beyond the common ones are read only for the modes whose tables have them:
		/// non-quote modes read status and return fields, RTV also reads shipping counts.
		/// </summary>
		public void Load(Results rs)
		{
			//' rs is a Results object
			_lngPOID = rs.FieldValueInt(GetPOIDName);
			_lngDetailID = rs.FieldValueInt("DetailID");
			ItemID = rs.FieldValueInt("ItemID");
			Item = rs.FieldValueString("Item");
			ItemDesc = rs.FieldValueString("ItemDesc");
			Description = rs.FieldValueString("Description");
			Quantity = rs.FieldValueDouble("Quantity");
			UM = rs.FieldValueString("UM");
			ConvFactor = rs.FieldValueDouble("ConvFactor");
			_curPrice = rs.FieldValueCurrency("Price");
			Discount = rs.FieldValueDouble("Discount");
			Freight = rs.FieldValueCurrency("Freight");
			Stocked = rs.FieldValueBool("Stocked");
			GLID = rs.FieldValueInt("GLID");
			DeptID = rs.NZFieldValueInt("DeptID");
			AdjGLID = rs.NZFieldValueInt("AdjGLID");
			AdjDeptID = rs.NZFieldValueInt("AdjDeptID");
			BranchID = rs.NZFieldValueInt("BranchID");
			BackOrdered = rs.FieldValueDouble("BackOrdered");
			MFGNumber = rs.NZFieldValueString("MFGNumber");
			VendorItemNumber = rs.NZFieldValueString("VendorItemNumber");
			StockTypeID = rs.FieldValueInt("StockTypeID");
			UpdateVendorCost = rs.FieldValueBool("UpdateVendorCost");
			EstArrivalDate = rs.NZFieldValueDateTime("EstArrivalDate");
			EstShipDate = rs.NZFieldValueDateTime("EstShipDate");
			LineNumber = rs.NZFieldValueString("LineNumber");
			ParentKitID = rs.NZFieldValueInt("ParentKitID");
			DisplayPrice = rs.FieldValueCurrency("DisplayPrice");
			DisplayAmount = rs.FieldValueCurrency("DisplayAmount");
			KitComponentQuantity = rs.NZFieldValueDouble("KitComponentQuantity");
			KitComponentWeighting = rs.NZFieldValueDouble("KitComponentWeighting");
			TrackKitDiscount = rs.FieldValueBool("TrackKitDiscount");

			if (!QPOMode)
			{
				POOrderDetailID = rs.FieldValueInt("POOrderDetailID");
				IsRTVReturn = rs.FieldValueBool("IsRTVReturn");
				RelatedDetailID = rs.NZFieldValueInt("RelatedDetailID");
				Status = rs.NZFieldValueString("DetailStatus");
				StatusID = rs.NZFieldValueInt("DetailStatusID");
				OrigPOID = rs.NZFieldValueInt("OrigPOID");
				OrigPOOrderDetailID = rs.NZFieldValueInt("OrigPOOrderDetailID");
				OrigPOCost = rs.FieldValueCurrency("OrigPOCost");
				HoldNoDays = rs.FieldValueDouble("HoldNoDays");
				ReturnNoDays = rs.FieldValueDouble("ReturnNoDays");
				EarliestDate = rs.NZFieldValueDateTime("EarliestDate");
				LatestDate = rs.NZFieldValueDateTime("LatestDate");
				Remarks = rs.FieldValueString("Remarks");
				Notes = rs.FieldValueString("Notes");
			}

			if ((RTVMode))
			{
				Shipped = rs.FieldValueDouble("Shipped");
				Transferred = rs.FieldValueDouble("Transferred");
				Disposed = rs.FieldValueDouble("Disposed");
				Arrived = rs.FieldValueDouble("Arrived");
			}

			Received = rs.FieldValueDouble("Received");
			Canceled = rs.FieldValueDouble("Canceled");

		}

		private void LoadBins(int lPOID, int lDetailID)
		{
            Results rs = null;

            CoICDetailBin bin = null;
            SQLString sqlstr = null;

            sqlstr = new SQLString();
            sqlstr.Append(" SELECT  pdb.*,");
            sqlstr.Append("         w.Warehouse,");
            sqlstr.Append("         w.Description [WarehouseDesc],");
            sqlstr.Append("         w.BranchID [WarehouseBranchID],");
            sqlstr.Append("         b.Bin,");
            sqlstr.Append("         b.Description [BinDesc] ");

            sqlstr.Append(" FROM " + GetPOOrderDetailBinsName + " pdb ");
            sqlstr.Append(" INNER JOIN ICWarehouses w ON w.WarehouseID = pdb.WarehouseID ");
            sqlstr.Append(" LEFT JOIN ICBins b ON b.BinID = pdb.BinID ");

            sqlstr.Append(" WHERE pdb." + GetPOIDName + " = [@POID] AND ");
            sqlstr.Append("       pdb.DetailID = [@DetailID]");
			sqlstr.addInt("@POID", lPOID);
			sqlstr.addInt("@DetailID", lDetailID);

			if (Connection.ExecuteSQLStringWithRs(sqlstr, out rs))
			{
				while (rs.HasMoreRecords())
				{
					bin = new CoICDetailBin();
					bin.ID = rs.FieldValueInt(GetPODetailBinIDName);
					bin.WarehouseID = rs.FieldValueInt("WarehouseID");
					bin.Warehouse = rs.FieldValueString("Warehouse");
					bin.WarehouseDesc = rs.FieldValueString("WarehouseDesc");
					bin.BinID = rs.NZFieldValueInt("BinID");
					bin.Bin = rs.NZFieldValueString("Bin");
					bin.BinDesc = rs.NZFieldValueString("BinDesc");
					bin.SerialNumber = rs.FieldValueString("SerialNumber");
					bin.StockTypeID = rs.FieldValueInt("StockTypeID");
					bin.Quantity = rs.FieldValueDouble("Quantity");
					bin.ConvFactor = rs.FieldValueDouble("ConvFactor");

					bin.CanceledQty = rs.FieldValueDouble("Canceled");
					bin.ProcessedQty = rs.FieldValueDouble("Received");
					bin.ReceivedQty = bin.ProcessedQty;
					bin.FulfilledQty = bin.ProcessedQty;

					// For RTV returns, processed means shipped, and a bin that has anything
					// arrived is locked to its warehouse and bin.
					if ((IsRTVReturn))
					{
						bin.ShippedQty = rs.FieldValueDouble("Shipped");
						bin.ProcessedQty = bin.ShippedQty;
						bin.FulfilledQty = bin.ReceivedQty;
						bin.TransferedQty = rs.FieldValueDouble("Transferred");
						bin.DisposedQty = rs.FieldValueDouble("Disposed");
						bin.ArrivedQty = rs.FieldValueDouble("Arrived");
						if (bin.ArrivedQty != 0)
						{
							bin.WarehouseAndBinLocked = true;
						}
					}

					bin.SOID = rs.NZFieldValueInt("SOID");
					bin.SODetailBinID = rs.NZFieldValueInt("SODetailBinID");
					bin.CallID = rs.NZFieldValueInt("CallID");
					bin.CallMaterialBinID = rs.NZFieldValueInt("CallMaterialBinID");
					bin.RequestID = rs.NZFieldValueInt("RequestID");
					bin.RequestDetailID = rs.NZFieldValueInt("RequestDetailID");
					bin.LinkedTransactionNumber = rs.FieldValueString("LinkedTransactionNumber");

					bin.BranchID = rs.FieldValueInt("WarehouseBranchID");
					bin.DivisionID = CoConnection.Instance.GL.Divisions.MainDivisionID;
					// Throws when the warehouse branch has no balance sheet group for the main
					// division.
					bin.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(bin.BranchID, bin.DivisionID, "POOrderDetailBins");

					if (!QPOMode)
					{
						bin.Notes = rs.FieldValueString("Notes");
						bin.OrigReceiptDetailBinID = rs.NZFieldValueInt("OrigReceiptDetailBinID");
					}

					// The clone is taken after all fields are loaded so IsDirty later reports only
					// user changes.
					bin.CreateClone();
					Bins.Add(bin);
					bin = null;
					rs.MoveNext();
				}
			}
			Connection.CloseResults(rs);
			sqlstr = null;
		}

		internal void Delete()
		{
			string sTemp = string.Empty;
			SQLStatement sqlState = null;


			if (_lngDetailID > 0)
			{
                if (QPOMode)
                {
                    // On quote orders, ICQOrders rows that point at this line's bins are cleared
                    // before the bin rows are deleted, so no row keeps a reference to a removed
                    // bin.
                    for (int i = 0; i < Bins.Count; i++)
                    {
                        if (Bins[i].ID > 0)
                        {
                            sqlState = new SQLStatement();
                            sqlState.Reset("ICQOrders");
                            sqlState.addZNInt("POQID", 0);
                            sqlState.addZNInt("POQDetailBinID", 0);
                            sqlState.Where.Append(" POQID = [@POQID] AND POQDetailBinID = [@POQDetailBinID] ");
                            sqlState.Where.addInt("@POQID", POID);
                            sqlState.Where.addInt("@POQDetailBinID", Bins[i].ID);

                            Connection.ExecuteStatement(sqlState, SQLStatement.StatementType.Update);
                        }
                    }
                }

                // Bins are deleted before the detail row, both keyed by order id and detail id;
                // nothing is deleted for a line that was never saved.
                sqlState = new SQLStatement();
                sqlState.Reset(GetPOOrderDetailBinsName);
                sqlState.Where.Append(GetPOIDName + " = [@POID] AND ");
                sqlState.Where.Append(" DetailID = [@DetailID] ");
                sqlState.Where.addInt("@POID", POID);
                sqlState.Where.addInt("@DetailID", _lngDetailID);
                Connection.ExecuteStatement(sqlState, SQLStatement.StatementType.Delete);

                sqlState.Reset(GetPOOrderDetailsName);
                sqlState.Where.Append(GetPOIDName + " = [@POID] AND ");
                sqlState.Where.Append(" DetailID = [@DetailID] ");
                sqlState.Where.addInt("@POID", POID);
                sqlState.Where.addInt("@DetailID", _lngDetailID);
                Connection.ExecuteStatement(sqlState, SQLStatement.StatementType.Delete);
                sqlState = null;
			}
		}

		/// <summary>
		///		Saves this line item and its bins, inserting it as a new line when it has no detail id yet
		///		or a new revision is requested.
		/// </summary>
		/// <returns>	The updated line counter</returns>
		internal int Save(int lPOID, int lngVendorID, int lngCounter, bool bNewRevision)
		{
			string sTemp = string.Empty;
			int lDetailID = 0;
			SQLStatement sqlState = null;


			sqlState = new SQLStatement();
			sqlState.Reset(GetPOOrderDetailsName);
			sqlState.addZNInt("ItemID", ItemID);
			sqlState.addString("Description", Description);
			sqlState.addDouble("Quantity", Quantity);
			sqlState.addDouble("Canceled", Canceled);
			sqlState.addString("UM", UM);
			sqlState.addDouble("ConvFactor", ConvFactor);
			sqlState.addCurrency("Price", Price);
			sqlState.addDouble("Discount", Discount);
			sqlState.addCurrency("Freight", Freight);
			sqlState.addBool("Stocked", Stocked);
			sqlState.addInt("GLID", GLID);
			sqlState.addZNInt("DeptID", DeptID);
			sqlState.addZNInt("BranchID", BranchID);
			sqlState.addZNInt("AdjGLID", AdjGLID);
			sqlState.addZNInt("AdjDeptID", AdjDeptID);
			sqlState.addDouble("BackOrdered", BackOrdered);

            // With no stock type of its own, the line takes the first bin's type, or 1 when there
            // are no bins; that value is then written on every bin row.
            if (StockTypeID > 0)
            {
                sqlState.addInt("StockTypeID", StockTypeID);
            }
            else
            {
                if(_objBins != null)
                {
                    if (_objBins.Count > 0)
                    {
                        StockTypeID = _objBins[0].StockTypeID;
                    }
                }
                
                if (StockTypeID <= 0)
                {
                    StockTypeID = 1;
                }
            }

			sqlState.addBool("UpdateVendorCost", _nMode != MODE_RTV && UpdateVendorCost);
			sqlState.addZNDate("EstArrivalDate", EstArrivalDate);
			sqlState.addZNDate("EstShipDate", EstShipDate);
			sqlState.addZNString("LineNumber", LineNumber);
			if (IsItemAKitComponent)
			{
				sqlState.addZNInt("ParentKitID", KitParent.DetailID);
			}

			sqlState.addCurrency("DisplayPrice", DisplayPrice);
			sqlState.addZNDouble("KitComponentQuantity", KitComponentQuantity);
			sqlState.addZNDouble("KitComponentWeighting", KitComponentWeighting);

			// Kit discount tracking is fixed from the registry only when a kit line is first
			// inserted; later saves leave the stored value alone.
			if (IsItemAKit && IsNew(_lngDetailID))
			{
				sqlState.addBool("TrackKitDiscount", DG.DB.Utils.Core.GetRegValueEZBool(DG.DB.Utils.Core.REG_SUBKEY_ENUM.SUBKEY_CO, "EnabledNonInventoryKitTrackingPurchasing"));
			}

			if (!QPOMode)
			{
				// A line counts as an RTV return only in RTV mode with a negative quantity; quote
				// orders never store these flags.
				IsRTVReturn = (RTVMode && Quantity < 0);
				sqlState.addBool("IsReturn", IsReturn);
				sqlState.addBool("IsRTVReturn", IsRTVReturn);
				sqlState.addZNInt("RelatedDetailID", RelatedDetailID);
				sqlState.addDouble("HoldNoDays", HoldNoDays);
				sqlState.addDouble("ReturnNoDays", ReturnNoDays);
				sqlState.addZNDate("EarliestDate", EarliestDate);
				sqlState.addZNDate("LatestDate", LatestDate);
				sqlState.addCurrency("OrigPOCost", OrigPOCost);
				sqlState.addZNInt("OrigPOID", OrigPOID);
				sqlState.addZNInt("OrigPOOrderDetailID", OrigPOOrderDetailID);
				sqlState.addString("Remarks", Remarks);
				sqlState.addString("Notes", Notes);
			}

			sqlState.addString("UpdatorID", DG.Environment.Common.AppUserName);

			// A new line or a new revision is inserted under the next counter value, e.g. counter
			// 4 gives DetailID 5 and 5 is returned; an update keeps the counter unchanged.
			if (IsNew(_lngDetailID) | bNewRevision)
			{
				lngCounter += 1;
				lDetailID = lngCounter;
				sqlState.addInt(GetPOIDName, lPOID);
				sqlState.addInt("DetailID", lDetailID);
				sqlState.addString("CreatorID", DG.Environment.Common.AppUserName);
				sqlState.addPreparedString("CreateDate", "GETDATE()");
				Connection.ExecuteStatement(sqlState, SQLStatement.StatementType.Insert, false);
			}
			else
			{
                lDetailID = _lngDetailID;
                sqlState.addPreparedString("LastUpdate", "GETDATE()");
                sqlState.Where.Append(GetPOIDName + " = [@POID] AND ");
                sqlState.Where.Append("DetailID = [@DetailID]");
                sqlState.Where.addInt("@POID", lPOID);
                sqlState.Where.addInt("@DetailID", lDetailID);
                Connection.ExecuteStatement(sqlState, SQLStatement.StatementType.Update, false);
			}

			// DetailID must be set before the bins are saved, because new bin rows are inserted
			// under this detail id.
			DetailID = lDetailID;
			SaveBins(ref lPOID, ref lDetailID);

			// Vendor cost is only pushed when the flag is set and the price changed since load; in
			// RTV mode the flag is stored as false but the in-memory flag still decides this call.
			if (UpdateVendorCost && _bPriceIsDirty)
			{

                ICLibrary.IC_UpdateVendorCost(ItemID, lngVendorID, _curPrice);
			}

			sqlState = null;
			return lngCounter;
		}

		/// <summary>
		///		Note that all problems encountered during a limited edit is still mostly runtime issues with insufficient permission or flawed 
		///		programming. 
		/// </summary>
		/// <returns></returns>
		internal int SaveLimitedEdit()
		{
			// A limited edit only rewrites descriptive fields, dates and the canceled quantity;
			// quantities, prices and the detail id are left unchanged, and bins are still saved
			// and checked.
			SQLStatement sqlState = new SQLStatement();
			sqlState.Reset(GetPOOrderDetailsName);
			sqlState.addString("Description", Description);
			sqlState.addDouble("Canceled", Canceled);
			sqlState.addZNDate("EstArrivalDate", EstArrivalDate);
			sqlState.addZNDate("EstShipDate", EstShipDate);
			sqlState.addString("Remarks", Remarks);
			sqlState.addString("Notes", Notes);

			sqlState.addString("UpdatorID", DG.Environment.Common.AppUserName);
			sqlState.addPreparedString("LastUpdate", "GETDATE()");

			sqlState.Where.Append(GetPOIDName + " = [@POID] AND ");
			sqlState.Where.Append("DetailID = [@DetailID]");
			sqlState.Where.addInt("@POID", _lngPOID);
			sqlState.Where.addInt("@DetailID", _lngDetailID);

			Connection.ExecuteStatement(sqlState, SQLStatement.StatementType.Update, false);

			SaveBins(ref _lngPOID, ref _lngDetailID);

			sqlState = null;

			return _lngDetailID;
		}

		private void SaveBins(ref int lPOID, ref int lDetailID)
		{
			double dTotBinQty = 0;
			SQLStatement sqlState = null;

			sqlState = new SQLStatement();

			// here we are saving the bin-by-bin stuff for Purchasing orders
			if (!(_objBins == null))
			{ // added because sometimes it's Nothing and it kills us when we try to Count it
				for (int i = 0; i < Bins.Count; i++)
				{
					// A bin with no conversion factor takes the line's factor, so bins added
					// without one still count in stock units.
					Bins[i].ConvFactor = Bins[i].ConvFactor == 0 ? ConvFactor : Bins[i].ConvFactor;

					dTotBinQty = dTotBinQty + (Bins[i].Quantity - Bins[i].CanceledQty) * Bins[i].ConvFactor;

					// once we have incorporated the ConvFactor into the Quantity we have to reset it back to 1 so we don't 
					// double up
					if (Bins[i].ConvFactor != 1)
					{
						Bins[i].ConvFactor = 1;
					}

					// TempID starts as the current ID and is replaced by the id returned from an
					// insert, so clean, existing bins keep their own id.
					Bins[i].TempID = Bins[i].ID;
					// Only new bins or bins changed since their clone was taken are
					// written; unchanged bins are skipped.
					if (IsNew(Bins[i].ID) || Bins[i].IsDirty())
					{
						sqlState.Reset(GetPOOrderDetailBinsName);
						sqlState.addInt("WarehouseID", Bins[i].WarehouseID);
						sqlState.addZNInt("BinID", Bins[i].BinID);
						sqlState.addInt("StockTypeID", StockTypeID);
						sqlState.addDouble("Quantity", Bins[i].Quantity);
						sqlState.addDouble("ConvFactor", Bins[i].ConvFactor);
						sqlState.addDouble("Canceled", Bins[i].CanceledQty);
						sqlState.addBool("IsReturn", IsReturn);
						sqlState.addBool("IsRTVReturn", IsRTVReturn);
						sqlState.addZNInt("SOID", Bins[i].SOID);
						sqlState.addZNInt("SODetailBinID", Bins[i].SODetailBinID);
						sqlState.addZNInt("CallID", Bins[i].CallID);
						sqlState.addZNInt("CallMaterialBinID", Bins[i].CallMaterialBinID);
						sqlState.addZNInt("RequestID", Bins[i].RequestID);
						sqlState.addZNInt("RequestDetailID", Bins[i].RequestDetailID);
						sqlState.addString("LinkedTransactionNumber", Bins[i].LinkedTransactionNumber);
						if (!QPOMode)
						{
							sqlState.addZNInt("OrigReceiptDetailBinID", Bins[i].OrigReceiptDetailBinID);
							sqlState.addString("Notes", Bins[i].Notes);
						}
						sqlState.addString("UpdatorID", DG.Environment.Common.AppUserName);
						sqlState.addPreparedString("LastUpdate", "GETDATE()");


						if (IsNew(Bins[i].ID))
						{
							sqlState.addInt(GetPOIDName, lPOID);
							sqlState.addInt("DetailID", lDetailID);
							sqlState.addInt("ItemID", ItemID);
							sqlState.addString("CreatorID", DG.Environment.Common.AppUserName);
							sqlState.addPreparedString("CreateDate", "GETDATE()");
							Bins[i].TempID = Connection.ExecuteStatement(sqlState, SQLStatement.StatementType.Insert);
						}
						else
						{
							sqlState.Where.Append(GetPODetailBinIDName + " = [@DetailBinID]");
							sqlState.Where.addInt("@DetailBinID", Bins[i].ID);

							Connection.ExecuteStatement(sqlState, SQLStatement.StatementType.Update, false);
						}

					}
				}

				// The check compares stock-unit totals: each bin adds (Quantity - CanceledQty) *
				// ConvFactor, e.g. 10 ordered, 2 canceled, factor 12 must sum to 96 across bins,
				// otherwise the save is rejected with this message. Both sides are compared as
				// decimals, so fractional splits such as tenths add up exactly.
				if (Bins.Count > 0 && (decimal)dTotBinQty != (decimal)((Quantity - Canceled) * ConvFactor))
				{
					throw new InformationalException("The quantity distribution of the bins does not match." + "\r\n" + "\r\n" + " - Line Item: '" + lDetailID.ToString() + "' - Item number: '" + Item + "'");
				}
			}

			sqlState = null;
		}

		// New lines and bins have ID IDNull (CoItemDetailBase, CoICDetailBin); 0 counts as new too.
		private static bool IsNew(int lID) => lID == 0 || lID == DG.DB.Utils.Basic.IDNull;

		public void CopyFrom(CoPOOrderDetail objPODetail)
		{
			IsRTVReturn = objPODetail.IsRTVReturn;
			ItemID = objPODetail.ItemID;
			Description = objPODetail.Description;
			MFGNumber = objPODetail.MFGNumber;
			VendorItemNumber = objPODetail.VendorItemNumber;
			Quantity = objPODetail.Quantity;
			UM = objPODetail.UM;
			ConvFactor = objPODetail.ConvFactor;
			Price = objPODetail.Price;
			Discount = objPODetail.Discount;
			Stocked = objPODetail.Stocked;
			GLID = objPODetail.GLID;
			DeptID = objPODetail.DeptID;
			Freight = objPODetail.Freight;
			AdjGLID = objPODetail.AdjGLID;
			AdjDeptID = objPODetail.AdjDeptID;
			BranchID = objPODetail.BranchID;
		}

		public void Defaults()
		{
			ItemID = 0;
			ItemDesc = "";
			Description = "";
			Quantity = 1;
			UM = "";
			ConvFactor = 1;
			_curPrice = 0;
			Discount = 0;
			Freight = 0;
			Stocked = false;
			GLID = 0;
			DeptID = 0;
			BranchID = 0;
			AdjGLID = 0;
			AdjDeptID = 0;
			BackOrdered = 0;
			MFGNumber = "";
			VendorItemNumber = string.Empty;
			Received = 0;
			StockTypeID = 1;

			ParentKitID = 0;
			KitParent = null;
			KitComponents.Clear();
			DisplayPrice = 0;
			DisplayAmount = 0;
			LineNumber = string.Empty;
			KitComponentWeighting = 0;
			KitComponentQuantity = 0;
			TrackKitDiscount = false;

		}

		public bool HasPOReceiptLinks()
		{
			bool bHasLinks = false;

			if (!QPOMode)
			{
				bHasLinks = Connection.GetSingleDBValueNZDouble("COUNT(*)", "POReceiptDetails", "POID = " + _lngPOID.ToString() + " AND PODetailID = " + _lngDetailID.ToString()) != 0;
			}
			return bHasLinks;
		}

		/// <summary>
		///     Sets all the related item infotmation including quantity, bins information, stock type, and warehouse and
		///     bin if you set the parameters. This is a key function and is used in nearly every application in the system.
		/// </summary>
		/// <param name="lngItemID">The item id of the item you are going to select. This cannot be 0 or less.</param>
		/// <param name="lngVendorID">The vendor id. This is needed to get the correct cost and UM related info.</param>
		/// <param name="bGetBins">Getting bins will automatically select the bin with the largest qunatity.</param>
		/// <param name="dblQuantity">The quantity to set. In some systems you want to pass the ROQ amount as the main quantity.</param>
		/// <param name="lBranchID">This is for non inventory items. This needs to be passed because the system doesn't automatically select the part number
		///      that has a linked GL to it that is the branch specific YTD Part Purch GL. The process to do this is complex and needs to be done manually.</param>
		/// <param name="lWarehouseID">Specify the warehouse you want to start with. This is for the default of the warehouse in sales or purchasing.</param>
		/// <param name="lBinID">Specify the bin ID you want in the default bin. Cannot be used without the warehouse ID.</param>
		/// <param name="lStockTypeID">The specific stock type you want this item to be associated with. A quantity for a stock type can only be associated with one of the
		///      stock types. It cannot be in more than one just like a bin can't have the same bin in them but with a different quantity.</param>
		/// <param name="bIgnoreMinQty">This is used when a part is being set from the ROQ window and the user wants to keep the item selected come heck or high water.
		///      Keep in mind the min qty isn't applied here, it is saved, but not used.</param>
		/// <returns></returns>
		/// <remarks>					
		///   This overridden function is used only in the PO, QPO, and QSO to get a default bin when a user clicks on the SetFromItemNumber. In the PO it
		///  	is used immediately after the user inputs an item for the first time in a new line item.
		///  </remarks>
		public bool SetFromItem(int lngItemID, int lngVendorID, bool bGetBins, double dblQuantity, int lBranchID, int lWarehouseID, int lBinID, int lStockTypeID, bool bIgnoreMinQty)
		{
			bool bRet = false;
			string sItem = string.Empty;
			string strUMid = string.Empty;
			int lExpenseCodeId = 0;
			Results rs = null;
			Results rsparent = null;
			SQLString sqlstr = null;

			Defaults();

			sqlstr = new SQLString();
            // first get the average cost from the item and the unit of measure id
            sqlstr.Append(" SELECT  i.item,");
            sqlstr.Append("         i.description,");
            sqlstr.Append("         iu.textid,");
            sqlstr.Append("         i.inventorycodeid,");
            sqlstr.Append("         i.expensecodeid,");
            sqlstr.Append("         i.avgcost,");
            sqlstr.Append("         i.OEMNumber");
            sqlstr.Append("  FROM ICItems i  ");
            sqlstr.Append("        INNER JOIN ICUnits iu on iu.ID = i.UMID");
            sqlstr.Append(" WHERE ItemID = [@ItemID]");
			sqlstr.addInt("@ItemID", lngItemID);

			if (Connection.ExecuteSQLStringWithRs(sqlstr, out rs))
			{

				if (lngItemID > 0)
				{
					// set basic defaults
					ItemID = lngItemID;
					Item = rs.FieldValueString("Item");
					Description = rs.FieldValueString("Description");
					MFGNumber = rs.NZFieldValueString("OEMNumber");

					if (_nMode != MODE_RTV)
					{
						UpdateVendorCost = CoDBUtilities.ClientRegistry.UpdateVendorCostByDefault;
					}
					else
					{
						UpdateVendorCost = false;
					}

					CoICItemVendor itemVendor = get_ItemVendor(lngItemID, lngVendorID);
					if ((itemVendor.VendorID > 0))
					{
						// Minimum order is enforced only for positive quantities below it and when
						// not ignored; negative (return) quantities always pass, e.g. 2 with
						// minimum 5 becomes 5.
						if (bIgnoreMinQty)
						{
							Quantity = dblQuantity;
						}
						else if (dblQuantity >= itemVendor.MinOrder | dblQuantity < 0)
						{
							Quantity = dblQuantity;
						}
						else
						{

							Quantity = itemVendor.MinOrder;
						}
						UM = itemVendor.PurchaseUM;
						ConvFactor = itemVendor.ConvFactor;

						//Item cost needs to be based on purchase UM, and convfactor
						//not the stocked levels.

						//Total cost here is based on quantity that is in stock UM, so, we need to convert the quantity into the
						//purchase UMs.  i.e, if the cost is per case, weight if by the type of case (16 oz, 12oz, etc)

						Price = itemVendor.Cost;
						DisplayPrice = Price;
						VendorItemNumber = itemVendor.VendorItemNumber;

					}
					else
					{
						Quantity = dblQuantity;
						UM = rs.FieldValueString("textid");
						ConvFactor = 1;
						Price = rs.FieldValueCurrency("avgcost");
						DisplayPrice = Price;
						VendorItemNumber = "";
					}

					// This depends on the quantity just chosen, so it must follow the quantity
					// step.
					IsRTVReturn = (Quantity < 0 && RTVMode);

					//finish off the vital settings
					Stocked = rs.NZFieldValueInt("inventorycodeid") != 0;

					if (!Stocked)
					{
						DeptID = 0;
						GLID = 0;
						AdjGLID = 0;
						AdjDeptID = 0;

						// Non-stocked items take their GL and department from the expense code and
						// need a branch; without either, a message is shown and false is returned.
						lExpenseCodeId = rs.NZFieldValueInt("ExpenseCodeID");

						// get the expense code goodies now
						sqlstr.Reset();
                        sqlstr.Append(" SELECT  ExpenseGLID,");
                        sqlstr.Append("         ExpenseDeptID");
                        sqlstr.Append(" FROM ICExpenseCodes i ");
                        sqlstr.Append(" WHERE ExpenseCodeID = [@ExpenseCodeID]");
						sqlstr.addInt("@ExpenseCodeID", lExpenseCodeId);
						if (Connection.ExecuteSQLStringWithRs(sqlstr, out rsparent))
						{
							DeptID = rsparent.NZFieldValueInt("ExpenseDeptID");
							GLID = rsparent.FieldValueInt("ExpenseGLID");
						}
						else
						{
							bRet = false;
							Connection.CloseResults(rs);
							Connection.CloseResults(rsparent);
							ErrMod.DisplayInfo("Item '" + Item + "' cannot be used on this order because it does not have an inventory code or expense code.");
							return bRet;
						}
						Connection.CloseResults(rsparent);

						if (lBranchID > 0)
						{
							BranchID = lBranchID;
						}
						else
						{
							ErrMod.DisplayInfo("You must first choose a branch for this PO before you can add non stocked items.");
							return bRet;
						}
					}
					else
					{
						sqlstr.Reset();
                        sqlstr.Append(" SELECT  InventoryGLID,");
                        sqlstr.Append("         AdjGLID,");
                        sqlstr.Append("         InventoryDeptID");
                        sqlstr.Append(" FROM ICInventoryCodes i ");
                        sqlstr.Append(" WHERE InventoryCodeID = [@InventoryCodeID]");
						sqlstr.addInt("@InventoryCodeID", rs.FieldValueInt("inventorycodeid"));
						if (Connection.ExecuteSQLStringWithRs(sqlstr, out rsparent))
						{
							GLID = rsparent.FieldValueInt("InventoryGLID");
							AdjGLID = rsparent.FieldValueInt("AdjGLID");
							DeptID = rsparent.NZFieldValueInt("InventoryDeptID");
							// The adjustment department is the inventory department.
							AdjDeptID = DeptID;
						}
						Connection.CloseResults(rsparent);

						// Get the default Bin from the current warehouse and department area
						// make sure that it returns indeed a default bin (i.e. it has either
						// an on hand quantity or it is set already as a default)

						// set the warehouse anyway, the deafult bin code is taken from Sales Details
						// so it is the bin of the warehouse where we are shipping inventory items. SOLVES
						// PROBLEM OF NOT DEFAULTING TO THE CORRECT BIN.

						if (bGetBins)
						{
							// Bin quantity is given in stock units, e.g. 3 cases at factor 12
							// gives 36.
							SetDefaultBin(ItemID, lStockTypeID, Quantity * ConvFactor, lWarehouseID, lBinID);
						}
					}
				}
			}
			Connection.CloseResults(rs);
			sqlstr = null;
			// Returns true even when the item was not found or the id was not positive; only the
			// expense-code and branch checks return false.
			return true;
		}
		public bool SetFromItem(int lngItemID, int lngVendorID, bool bGetBins, double dblQuantity, int lBranchID, int lWarehouseID, int lBinID, int lStockTypeID)
		{
			return SetFromItem(lngItemID, lngVendorID, bGetBins, dblQuantity, lBranchID, lWarehouseID, lBinID, lStockTypeID, false);
		}
		public bool SetFromItem(int lngItemID, int lngVendorID, bool bGetBins, double dblQuantity, int lBranchID, int lWarehouseID, int lBinID)
		{
			return SetFromItem(lngItemID, lngVendorID, bGetBins, dblQuantity, lBranchID, lWarehouseID, lBinID, 1);
		}
		public bool SetFromItem(int lngItemID, int lngVendorID, bool bGetBins, double dblQuantity, int lBranchID, int lWarehouseID)
		{
			return SetFromItem(lngItemID, lngVendorID, bGetBins, dblQuantity, lBranchID, lWarehouseID, 0, 1);
		}
		public bool SetFromItem(int lngItemID, int lngVendorID, bool bGetBins, double dblQuantity, int lBranchID)
		{
			return SetFromItem(lngItemID, lngVendorID, bGetBins, dblQuantity, lBranchID, 0, 0, 1);
		}
		public bool SetFromItem(int lngItemID, int lngVendorID, bool bGetBins, double dblQuantity)
		{
			return SetFromItem(lngItemID, lngVendorID, bGetBins, dblQuantity, 0, 0, 0, 1);
		}
		public bool SetFromItem(int lngItemID, int lngVendorID, bool bGetBins)
		{
			return SetFromItem(lngItemID, lngVendorID, bGetBins, 0, 0, 0, 0, 1);
		}
		public bool SetFromItem(int lngItemID, int lngVendorID)
		{
			return SetFromItem(lngItemID, lngVendorID, false, 0, 0, 0, 0, 1);
		}

		public void SetDefaultBin(int lngItemID, int lStockTypeID, double dblQuantity, int lWarehouseID, int lBinID)
		{
            CoICDetailBin bin = null;
            CoIC IC = null;

            // Nothing changes for item id 0 or zero quantity; otherwise existing bins are replaced
            // by one default bin.
            if (lngItemID > 0 && dblQuantity != 0)
			{
				if (lBinID > 0 && lWarehouseID > 0)
				{
					bin = new CoICDetailBin();
					bin.WarehouseID = lWarehouseID;
					bin.BinID = lBinID;
					bin.Populate();
				}
				else
				{
					IC = new CoIC();
					int lBatchID = DG.DB.Utils.Basic.IDNull;
					bin = IC.FindItemDefaultBin_ByStockType(lStockTypeID, "POR", lngItemID, ref lWarehouseID, ref lBatchID, false);
					IC = null;
				}

				if (_objBins == null)
				{
					_objBins = new CoICDetailBins();
				}
				else
				{
					_objBins.Clear();
				}

				if (!(bin == null))
				{
					/////$$13269 - PO - Added the ability to add a line with an item with a dist. type and bin location if the item is serialized
					bin.Quantity = dblQuantity;
					StockTypeID = bin.StockTypeID;
					_objBins.Add(bin);

					// Serialized RTV items with more than one unit are split into one bin per
					// unit.
					if (_nMode == MODE_RTV && Item_obj.Serialized && Math.Abs(dblQuantity) > 1)
					{
						SplitBinsForSerialized();
					}
				}

				bin = null;
			}
		}

		///$$13269 - PO - Added the ability to add a line with an item with a dist. type and bin location if the item is serialized
		public void SplitBinsForSerialized()
		{
            CoICDetailBin bin = null;
            CoICDetailBin binUse = null;
            double qtyRunning = 0;
            int singleQty = 0;

            // One bin of quantity n becomes n bins of 1 (or -1 for returns), each copied from the
            // first, e.g. 3 gives three bins of 1.
            if (_lngItemID > 0 && Math.Abs(Quantity) > 1)
            {
                // check if we should continue otherwise we have to let it load bins on it's own
                // ITS SERIALIZED
                if (Bins.Count.Equals(1) && Item_obj.Serialized)
                {
                    bin = Bins[0];
                    qtyRunning = bin.Quantity;

                    if (Quantity > 0)
                    {
                        singleQty = 1;
                    }
                    else
                    {
                        singleQty = -1;
                    }

                    bin.Quantity = singleQty;
                    qtyRunning = qtyRunning - singleQty;
                    qtyRunning = Math.Abs(qtyRunning);

                    while (qtyRunning > 0)
                    {
                        binUse = new CoICDetailBin();
                        // $$15872 - Save the actual cost in the bin as well
                        binUse.CopyFrom(bin);

                        binUse.Quantity = singleQty;
                        _objBins.Add(binUse);

                        binUse = null;
                        qtyRunning -= 1;
                    }

                    bin = null;
                }
            }
		}

		public int GetDefaultBinID(int lngItemID, int lStockTypeID, int lWarehouseID)
		{
			int lBinID = 0;
            CoIC IC = null;

			if (lngItemID > 0 && lWarehouseID > 0)
			{
				IC = new CoIC();
				// here we always want the bin with the largest quantity as the default
				lBinID = IC.FindItemDefaultBinID_ByStockType(lStockTypeID, "ICR", lngItemID, ref lWarehouseID);
				IC = null;
			}

			return lBinID;
		}

		public bool CanBeDeleted()
		{
			// can only delete the records if they aren't selected
			// if they aren't saved then they can be deleted
			if (IsNew(DetailID))
			{
				return true;
			}
			else
			{
				// once saved, it can only be deleted if the PO is cancelled
				if (RTVMode)
				{
					return false;
				}
				else if (Received != 0)
				{
					return false;
				}
				else if (QPOMode)
				{
					return true;
				}
				else if (Connection.GetSingleDBValueNZDouble("COUNT(*)", "POReceiptDetails", "POID = " + POID + " AND PODetailID = " + DetailID) != 0)
				{
					return false;
				}
                else if (IsItemAKitComponent)
                {
                    return false;
                }
				else
				{
					return true;
				}
			}
		}

		public void UpdateDateMembersFromBins(bool bUpdateQuantities)
		{
			double dTotQty = 0;
			double dTotCanceledQty = 0;
			System.Text.StringBuilder sbWarehouseBinList = new System.Text.StringBuilder();
			sbWarehouseBinList.Append(string.Empty);
			string sBuff = string.Empty;
			bool bLinksExist = false;
			double dUnlinkedQty = 0;

			// Non-stocked lines skip this, so the cached list, link flag and unlinked quantity
			// stay at their last values.
			if (!Stocked)
				return;

			if (!(Bins == null))
			{
				for (int i = 0; i < Bins.Count; i++)
				{
					dTotQty = dTotQty + Bins[i].Quantity;
					dTotCanceledQty = dTotCanceledQty + Bins[i].CanceledQty;
					sBuff = Bins[i].Warehouse + "-" + Bins[i].Bin;
					// Each warehouse-bin pair is listed once; past 200 characters the text is cut
					// and "..." added, otherwise the trailing ";" is dropped.
					if (sbWarehouseBinList.ToString().IndexOf(sBuff) == -1)
					{
						sbWarehouseBinList.Append(sBuff + ";");
					}

					if (!bLinksExist)
					{
						bLinksExist = Bins[i].LinkedTransactionExists;
					}

					// Bug #10380
					// The unlinked quantity is the difference between the original quantity and the quantity for the bins
					// that don't have a linkage
					if (!(Bins[i].LinkedTransactionExists))
					{
						// Unlinked quantity is open quantity on bins with no linked transaction,
						// e.g. 10 with 2 canceled adds 8.
						dUnlinkedQty += Bins[i].Quantity - Bins[i].CanceledQty;
					}
				}
			}

			if (sbWarehouseBinList.ToString().Length > 0)
			{
				if (sbWarehouseBinList.ToString().Length > 200)
				{
					sbWarehouseBinList = new System.Text.StringBuilder(sbWarehouseBinList.ToString().Substring(0, Math.Min(sbWarehouseBinList.ToString().Length, 200)) + "...");
				}
				else
				{
					sbWarehouseBinList = new System.Text.StringBuilder(sbWarehouseBinList.ToString().Substring(0, sbWarehouseBinList.ToString().Length - 1));
				}
			}

			if (bUpdateQuantities)
			{
				Quantity = dTotQty;
				Canceled = dTotCanceledQty;
			}
			_bLinksExist = bLinksExist;
			_strWarehousesAndBinsForGUI = sbWarehouseBinList.ToString();
			_dbUnlinkedQty = dUnlinkedQty;
		}
		//  This IS overloaded to avoid default arguments
		public void UpdateDateMembersFromBins()
		{
			UpdateDateMembersFromBins(false);
		}

		public void Cancel()
		{
			// if it's a return use the arrived property, otherwise use the processed
			// case 7481 - which for PO RTV should be shipped
            CoICDetailBin bin = null;
            // Stocked RTV returns cancel what has not arrived, non-stocked ones what has not
            // shipped, other lines what has not been received.
            if (IsRTVReturn)
			{
				if (Stocked)
				{
					Canceled = Quantity - Arrived;
				}
				else
				{
					Canceled = Quantity - Shipped;
				}
			}
			else
			{
				Canceled = Quantity - Received;
			}

			for (int i = 0; i < Bins.Count; i++)
			{
				bin = Bins[i];

				if (IsRTVReturn)
				{
					bin.CanceledQty = bin.Quantity - bin.ArrivedQty;
				}
				else
				{
					bin.CanceledQty = bin.Quantity - bin.ProcessedQty;
				}

				// Case 7478 - 1) When we are dealing with SN's use the first one as a key to

				// cancel the link of these fields
				if (bin.SerialNumber != "" && bin.CanceledQty == 1)
				{
					bin.SerialNumber = "";
				}
				bin = null;
			}
		}

		public void ResetToBeCanceled()
		{
			//case 7482
			ToBeCanceled = QtyAvailableToCancel();
		}

		/// <summary>
		/// Open quantity uses the same basis as Cancel, minus what is already canceled, e.g. 10
		/// ordered, 4 received, 1 canceled leaves 5.
		/// </summary>
		public double QtyAvailableToCancel()
		{
			//case 7482
			if ((IsRTVReturn))
			{
				if (Stocked)
				{
					return Quantity - Arrived - Canceled;
				}
				else
				{
					return Quantity - Shipped - Canceled;
				}
			}
			else
			{
				return Quantity - Received - Canceled;
			}
		}


		public CoPOOrderDetails GetKittingSubComponents(CoPOOrderDetail objPODetail, CoPOOrder objPOOrder)
		{
			CoPOOrderDetail objSubComp;
			CoPOOrderDetails objSubComps = new CoPOOrderDetails();
			CoICItemMaterial itMaterial;

			bool bTrackKitDiscount = false;

			for (int nIndex = 0; nIndex < (objPODetail.Item_obj.Materials.Count); nIndex++)
			{
				//iterate through each sub component attached to this item
				itMaterial = objPODetail.Item_obj.Materials[nIndex];

				//Create a new line item from the sub component
				objSubComp = objPOOrder.CreateOrderDetail();
				objSubComp.InitializingObject = true;

				// Component quantity is kit quantity times material quantity, the minimum order is
				// ignored, and any failed component discards the whole list.
				if (!objSubComp.SetFromItem(itMaterial.MaterialID, objPOOrder.VendorID, false, objPODetail.Quantity * itMaterial.Quantity, objPOOrder.BranchID, objPOOrder.WarehouseID, objPOOrder.BinID, 1, true))
				{
					return new CoPOOrderDetails();
				}

				objSubComp.StatusID = objPODetail.StatusID;
				objSubComp.Status = objPODetail.Status;
				objSubComp.KitParent = objPODetail;
				objSubComp.DisplayPrice = 0;
				objSubComp.DisplayAmount = 0;
				objSubComp.KitComponentQuantity = itMaterial.Quantity;
				objSubComp.KitComponentWeighting = 0;
				objSubComp.TrackKitDiscount = false;

				objPODetail.KitComponents.Add(objSubComp);

				objSubComp.SetLineNumber();
				objSubComp.InitializingObject = false;
				objSubComps.Add(objSubComp);
			}

			bTrackKitDiscount = DG.DB.Utils.Core.GetRegValueEZBool(DG.DB.Utils.Core.REG_SUBKEY_ENUM.SUBKEY_CO, "EnabledNonInventoryKitTrackingPurchasing");
			objPODetail.TrackKitDiscount = bTrackKitDiscount;

			//Run back through the results and find the total cost of the non inventory items

			double dTotCost = 0;
			double dKitTotCost = (double) objPODetail.Price;

			for (int i = 0; i <= objSubComps.Count - 1; i++)
			{
				// Component cost is each price rounded to cents times its kit quantity, rounded
				// again, e.g. 2.345 x 3 gives 7.05.
				dTotCost = dTotCost + Math.Round((Math.Round((double) objSubComps[i].Price, 2) * objSubComps[i].KitComponentQuantity), 2);
				objSubComps[i].UpdateVendorCost = false;
			}

			objPODetail.UpdateVendorCost = false;
			if (bTrackKitDiscount)
			{
				//The kit comm and inv commodity codes are the same. Subtract the unknown costs from the kit cost
				objPODetail.DisplayPrice = objPODetail.Price;
				// With kit discount tracking the kit keeps only the difference between its price
				// and the components' total, e.g. 100 - 70 leaves 30.
				objPODetail.Price = (currency) (dKitTotCost - dTotCost);
			}
			else
			{
				objPODetail.DisplayPrice = objPODetail.Price;
				//Update the weighting
				for (int i = 0; i <= objSubComps.Count - 1; i++)
				{
					// Otherwise each component's weighting is its share of the total cost, e.g. 30
					// of 120 gives 0.25, and the kit's displayed price is spread by these
					// weightings.
					objSubComps[i].KitComponentWeighting = dTotCost != 0 ? ((double) objSubComps[i].Price * objSubComps[i].KitComponentQuantity) / dTotCost : 1.0 / objSubComps.Count;
				}

				objPODetail.Price = objPODetail.DistributePriceToKitComponents(objPODetail.DisplayPrice, 0);
			}

			return objSubComps;
		}

#endregion
	}
}
