/*
 * Builds, checks and saves purchase order receipts and return-to-vendor shipments. A receipt is
 * filled in one of two ways. LoadFromPO reads a PO's open lines, splits serialized items into
 * one-unit lines and hands out the PO's bin quantities. LoadFromReceipt reads a saved receipt,
 * either as it was or negated as a reversal. Both loads link kit lines to their components and
 * prepare the Order cache, whose detail indexes and QtyToBeReceived totals calcKittingQuantities
 * depends on. Validate gathers errors and warnings and may remove zero-quantity lines, then Save
 * checks the bin splits, builds RTV shipment links, generates serial and receipt numbers, inserts
 * all rows and posts them in one transaction, and finally posts inventory links after commit.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DG.Resources;
using DG.Utils;
using DG.Exceptions;

namespace DG.EA.BL
{
	/// <summary>
	/// The ProgId attribute registers the class for COM under this programmatic identifier, so COM
	/// clients can create it by that name.
	/// </summary>
	[ProgId("CoPOReceipt_NET.CoPOReceipt")]
	public class CoPOReceipt
	{
    /// <summary>
    /// Resource section name passed to every MessageStringGet call in this class to look up its
    /// localized messages.
    /// </summary>
    private const string ME_NAME = "CoPOReceipt";
    #region Private Constant

    /// <summary>
    /// Mode values held in _nMode; GetBaseTypeID turns MODE_PO into the receipt base type and any
    /// other mode into the RTV shipment base type written by Save.
    /// </summary>
    private const int MODE_PO = 1;
    private const int MODE_RTV = 2;
    #endregion

    //
		// Private variables
		//
    #region Private Fields

    private string _strReversalReceiptNumber = String.Empty;

    /// <summary>
    /// Starts in PO mode. LoadFromPO, LoadFromReceipt, SetToPOMode and SetToRTVMode overwrite it,
    /// and Save reads it only through GetBaseTypeID.
    /// </summary>
    private int _nMode = MODE_PO;

	  /// <summary>
	  /// Set only by LoadFromReceipt when the header row is found; a receipt built from a PO keeps
	  /// 0, and ReceiptID exposes the value read-only.
	  /// </summary>
	  private int _lReceiptID;

	  /// <summary>
	  /// Starts at Basic.IDNull, so the Order getter loads nothing until LoadFromPO or
	  /// LoadFromReceipt supplies a PO id.
	  /// </summary>
	  private int _iPOID = Basic.IDNull;

	  /// <summary>
	  /// Built on demand by LoadTrackingEquipments; ClearTrackingEquipments sets it back to null so
	  /// the next access rebuilds it from the current lines.
	  /// </summary>
	  private CoSCTrackingEquipments _objTrEquipments = null;

	  /// <summary>
	  /// Set by LoadFromReceipt. It flips the sign of loaded quantities, adds the reversal
	  /// description prefix and QuantityReversed columns on save, switches CreateShipmentLinks to
	  /// negating links, and stops kit components from being recalculated.
	  /// </summary>
	  private bool _bIsReversal;

	  /// <summary>
	  /// Comes from LoadFromPO's argument or from the saved receipt. Save may narrow a combined
	  /// PO/RTV type to a plain purchase or RTV type before writing it.
	  /// </summary>
	  private int _lTransactionTypeID;

		/// <summary>
		/// Cached purchase order. Its details carry QtyToBeReceived totals added by
		/// SetPODetailIndexes, so it is rebuilt whenever the lines' PO changes.
		/// </summary>
		private CoPOOrder _Order;

	  /// <summary>
	  /// Set to true by LoadFromReceipt and only stored here for callers through
	  /// IsLoadedFromReceipt.
	  /// </summary>
	  private bool _bIsLoadedFromReceipt;

    #endregion


    // Constructor
		//
    #region Constructor

    public CoPOReceipt() { }

    #endregion


		//
		// Public variables
		//
    #region Public Properties

    public int VendorID { get; set; }

    public int JobID { get; set; }

    /// <summary>
    /// DatePeriod and Period are written to the header exactly as the caller set them; no method
    /// here derives them.
    /// </summary>
    public int DatePeriod { get; set; }

    public int Period { get; set; }

    public bool PORevised { get; set; }

    public int POBranchID { get; set; }

    /// <summary>
    /// LoadFromPO sets this to the next-number key CoConstDocNum.DOCNUMBER_NEXT, and Save replaces
    /// any such key with a generated number that is unique in POReceipts.
    /// </summary>
    public string ReceiptNumber { get; set; } = String.Empty;

    /// <summary>
    /// Defaults to Basic.DateNull. LoadFromReceipt fills it from the saved Date column, and Save
    /// writes it as the header date and passes it to equipment history tracking.
    /// </summary>
    public DateTime TransDate { get; set; } = Basic.DateNull;

    public string Description { get; set; } = String.Empty;

    public string Remarks { get; set; } = String.Empty;

    public int NoteID { get; set; }

    public int NoteFlag { get; set; }

    public int BaseTypeID { get; set; }

    /// <summary>
    /// Receipt lines in order. A line's zero-based position is the index used by
    /// calcKittingQuantities and tracking equipment, and on save it becomes DetailID i + 1.
    /// </summary>
    public CoPOReceiptDetails Details { get; set; } = new CoPOReceiptDetails();

    /// <summary>
    /// Released by the finalizer, which disposes it when it is still set.
    /// </summary>
    public coSHSpecialMessages Messages { get; set; } = new coSHSpecialMessages();

		/// <summary>
		/// Returns the purchase order the receipt refers to, loading it when needed.
		/// </summary>
		public CoPOOrder Order
		{
			// Loads on demand. With no cached order and a valid PO id it creates and loads one;
			// with a cached order for another POID it reloads in place. Each load is followed by
			// SetPODetailIndexes, so line indexes and QtyToBeReceived match the current lines.
			// Returns null while _iPOID is Basic.IDNull.
			get
			{
				if ((_Order == null))
				{
					if ((_iPOID > Basic.IDNull))
					{
						_Order = new CoPOOrder();
						_Order.Load(_iPOID);

						SetPODetailIndexes();
					}
				}
				else
				{
					if ((_Order.POID != _iPOID))
					{
						_Order.Load(_iPOID);

						SetPODetailIndexes();
					}
				}

				return _Order;
			}
		}

		/// <summary>
		/// Stores in each receipt line the position of its PO detail (PODetailIndex) and adds the
		/// line quantities to that detail's QtyToBeReceived. Matching uses PODetailID against
		/// DetailID. Example: a PO detail with three serialized one-unit lines, two of them
		/// carrying serial numbers, gets QtyToBeReceived raised by 2, and all three lines get its
		/// index.
		/// </summary>
		private void SetPODetailIndexes()
		{
			int i = 0;
			int j = 0;

			// With no lines there is nothing to link, and the PO totals stay as loaded.
			if (Details.Count == 0)
			{
				return;
			}

			for (i = 0; i <= _Order.Details.Count - 1; i++)
			{
				for (j = 0; j <= Details.Count -1; j++)
				{
					if (Details[j].PODetailID == _Order.Details[i].DetailID)
					{
						// A serialized line counts only once its serial number is neither empty
						// nor the literal '?????????'; a non-serialized line always counts.
						if ((Details[j].Serialized == false) || (((Details[j].Serialized == true) && (Details[j].SerialNumber != "?????????") && (Details[j].SerialNumber != ""))))
						{
							_Order.Details[i].QtyToBeReceived = _Order.Details[i].QtyToBeReceived + Details[j].Quantity;
						}

						// The index is set even when the quantity was not added, so
						// calcKittingQuantities can reach the PO detail of a serialized line that
						// has no serial yet.
						Details[j].PODetailIndex = i;

						if (!Details[j].Serialized)
						{
							// A non-serialized match ends the inner scan, so one PO detail feeds
							// only its first such line. Serialized matches keep scanning because
							// each unit is its own line.
							break;
						}
					}
				}
			}
		}

    public int TransactionTypeID
    {
      get { return this._lTransactionTypeID; }
      set { this._lTransactionTypeID = value; }
    }

    public bool IsLoadedFromReceipt
    {
      get {
        return this._bIsLoadedFromReceipt;
      }

      set {
        _bIsLoadedFromReceipt = value;
      }
    }

	  public int ReceiptID
    {
      get { return _lReceiptID; }
    }

		/// <summary>
		/// The first access builds the list. When equipment tracking is off in the client registry,
		/// LoadTrackingEquipments leaves the field null, so this getter can return null.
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
		/// To set the Mode to PO.
		/// </summary>
		public void SetToPOMode()
		{
			// Changes only the base type that Save writes; loaded lines and the transaction type
			// are not touched.
			_nMode = MODE_PO;
		}

		/// <summary>
		/// To set the Mode to RTV.
		/// </summary>
		public void SetToRTVMode()
		{
			_nMode = MODE_RTV;
		}

		/// <summary>
		/// Gets the BaseTypeID of the class based on the mode that has been set.
		/// </summary>
		/// <returns>Returns the base type id for the receipt.</returns>
		private int GetBaseTypeID()
		{
			// Any mode other than MODE_PO, including MODE_RTV, maps to the RTV shipment base type.
			if (_nMode == MODE_PO)
			{
				return CoConstPurchases.BASETYPEID_RECEIPT;
			}
			else
			{
				return CoConstPurchases.BASETYPEID_RTVSHIPMENT;
			}
		}
    #endregion

    #region Public Function
    /// <summary>
    /// Create's a new receipt detail object.
    /// </summary>
    /// <returns>Returns new receipt detail object.</returns>
    public CoPOReceiptDetail CreateReceiptDetail()
    {
      CoPOReceiptDetail ord = null;

      // Init runs before the detail is returned, so every line starts from its defaults; both load
      // methods create their lines through this method.
      ord = new CoPOReceiptDetail();
      ord.Init();

      return ord;
    }


    /// <summary>
    /// Loads Receipt from PO.
    /// </summary>
    /// <param name="lPOID">PO ID.</param>
    /// <param name="lBaseTypeID">Base Type ID</param>
    /// <param name="lTransactionTypeID">Transaction Type ID.</param>
    /// <returns></returns>
    public bool LoadFromPO(int lPOID, int lBaseTypeID, int lTransactionTypeID)
    {
      // The same SQLString is reset and reused for each line's bin query once the detail query has
      // run, so the main result set stays open while the bin queries run.
      SQLString sql = null;
      string sbase = String.Empty;
      string scond = String.Empty;
      Results rs = null;
      Results rs2 = null;
      // dbl counts the units still to split into one-unit serialized lines. n first holds the PO
      // DetailID for the bin query and then the signed unit step.
      double dbl = 0;
      int n = 0;
      // bins holds the open PO bins of the current line. bin2 holds an item default bin, used for
      // lines that have no PO bins.
      CoICDetailBin bin = null;
      CoICDetailBins bins = null;
      CoICDetailBin bin2 = null;
      CoPOReceiptDetail rd = null;
			int nIndex = 0;
			bool bIsItemSerialized = false;
			bool bSerializeAuto = false;

			// Stored before the queries so the Order getter and UpdateScannedInfo work with this
			// PO.
			_iPOID = lPOID;

			// Inventory control helper used to create bin objects and look up default bins for the
			// item.
			CoIC invCtrl = new CoIC();

      // Any earlier lines are discarded, so a second load replaces the lines instead of adding to
      // them.
      Details.Clear();

      sql = new SQLString();
      // Returns one row per PO detail, joined to its item and, when there is one, to the vendor's
      // record for the item, which supplies the manufacturer number.
      sql.Append("SELECT pod.*, i.Item, i.Serialized, i.AutoSerialize, detDesc = pod.Description, ItemDesc = i.Description, i.InventoryCodeID, PurchaseGLID = pod.GLID, POGLID = poo.GLID, PODET_BRANCHID = pod.BranchID, MfgNumber = iv.MfgNumber, OEMNumber = i.OEMNumber, poo.PONumber, POBranchID = poo.BranchID, poo.Revised, poo.BaseTypeID, poo.VendorID, poo.JobID ");
      sql.Append(" FROM POOrders poo ");
      sql.Append("    INNER JOIN POOrderDetails pod ON poo.POID = pod.POID ");
      sql.Append("    INNER JOIN ICItems i ON pod.ItemID = i.ItemID ");
      sql.Append("    LEFT JOIN ICItemVendors iv ON iv.ItemID = i.ItemID AND poo.VendorID = iv.VendorID ");
      sql.Append("  WHERE poo.POID = [@POID] ");

      // Keeps only lines with something left to process, chosen by transaction type. Any other
      // type adds no filter, so every line of the PO loads.
      switch (lTransactionTypeID)
      {
        case CoConstPurchases.TRANSACTIONTYPEID_PURCHASERECEIPT:
          // A purchase receipt takes positive lines whose uncancelled quantity is larger than what
          // was received, compared in absolute value. Example: quantity 10, canceled 2 and
          // received 5 give 8 > 5, so the line loads.
          sql.Append(" AND (pod.Quantity > 0 AND ABS(pod.Quantity - pod.Canceled) > ABS(pod.Received))");
          break;
        case CoConstPurchases.TRANSACTIONTYPEID_RTVSHIPMENT:
          // On a plain PO, an RTV shipment takes the negative lines that still have an open
          // balance. On other base types it takes RTV return lines that were shipped but not fully
          // received.
          if (lBaseTypeID == CoConstPurchases.BASETYPEID_PO)
          {
            sql.Append(" AND (pod.Quantity < 0 AND ABS(pod.Quantity - pod.Canceled) > ABS(pod.Received))");
          }
          else
          {
            sql.Append(" AND (pod.IsRTVReturn = 1 AND (pod.TransferredAndShipped <> pod.Received))");
          }
          break;
        // The combined type loads both kinds: ordinary lines with an open balance and RTV return
        // lines with a shipped balance still to receive.
        case CoConstPurchases.TRANSACTIONTYPEID_PORRTVRECEIPT:
          sql.Append(" AND ");
          sql.Append(" ( ");
          //Non RTV with an unreceived, uncancelled balance remaining
          sql.Append(" ( pod.IsRTVReturn = 0 AND ABS(pod.Quantity - pod.Canceled) > ABS(pod.Received) ) ");
          //OR RTV with a shipped balance remaining
          sql.Append(" OR ");
          //RTVs use the "TransferredandShipped" instead of the Cancelled
          sql.Append(" ( (pod.IsRTVReturn = 1 AND (pod.TransferredAndShipped <> pod.Received)) ) ");
          sql.Append(" ) ");
          break;
      }

      sql.addInt("@POID", lPOID);

			bool boolAutoSerializationEnabled = false;
			// When the detail query returns nothing, the else branch below reads only the PO
			// header fields.
			if (Connection.ExecuteSQLStringWithRs(sql, out rs))
      {
				// Read once per load. A line auto-serializes only when both this registry rule and
				// the item's AutoSerialize flag are set.
				boolAutoSerializationEnabled = Core.GetRegValueEZBool(Core.REG_SUBKEY_ENUM.CUSTOMBUSRULES, "AutoSerialize");
   
				while (rs.HasMoreRecords())
        {
          // The header fields are reassigned from every row; since all rows belong to one PO, the
          // last row's values stand.
          this.VendorID = rs.FieldValueInt("VendorID");
          this.ReceiptNumber = CoConstDocNum.DOCNUMBER_NEXT;
          this.JobID = rs.NZFieldValueInt("JobID");
					this._lTransactionTypeID = lTransactionTypeID;
          this.POBranchID = rs.FieldValueInt("POBranchID");
					this.PORevised = rs.FieldValueBool("Revised");

					bIsItemSerialized = rs.FieldValueBool("Serialized");
					bSerializeAuto = rs.FieldValueBool("AutoSerialize") && boolAutoSerializationEnabled;

					// Cleared for each line, so a line whose bin query returns nothing does not
					// reuse the previous line's bins.
					if ((bins != null))
					{
						bins = null;
					}

          // The PO's own base type replaces the lBaseTypeID argument. The bin filter and the mode
          // both use the stored value, so the caller's base type only matters in the header-only
          // branch.
          this.BaseTypeID = rs.FieldValueInt("BaseTypeID");
				  lBaseTypeID = BaseTypeID;

          if (lBaseTypeID == CoConstPurchases.BASETYPEID_PO)
            this._nMode = MODE_PO;
          else
            this._nMode = MODE_RTV;
        

          // The PO DetailID is kept in n for the bin query parameter below.
          n = rs.FieldValueInt("DetailID");
          // select POOrderDetailBin records
          sql.Reset();
          // Loads this line's PO bins in PODetailBinID order with their warehouse and bin names.
          // The LEFT JOIN keeps bins without a BinID, and those get a default bin further down.
          sql.Append("SELECT odb.*, w.Warehouse, WarehouseDesc = w.Description, w.BranchID [WarehouseBranchID], b.Bin, BinDesc = b.Description, StockTypeID = b.StockTypeID "); 
          sql.Append("FROM POOrderDetailBins odb ");      
          sql.Append("   INNER JOIN ICWarehouses w ON w.WarehouseID = odb.WarehouseID ");   
          sql.Append("   LEFT JOIN ICBins b ON b.BinID = odb.BinID");
          sql.Append(" WHERE odb.POID = [@POID] ");
          sql.Append("   AND odb.DetailID = [@DetailID] ");

          // Applies the same filter as the detail query to the bin columns, so only bins with an
          // open balance load.
          switch (lTransactionTypeID)
          {
            case CoConstPurchases.TRANSACTIONTYPEID_PURCHASERECEIPT:
              sql.Append(" AND (odb.Quantity > 0 AND ABS(odb.Quantity - odb.Canceled) > ABS(odb.Received))");
              break;
            case CoConstPurchases.TRANSACTIONTYPEID_RTVSHIPMENT:
              if (lBaseTypeID == CoConstPurchases.BASETYPEID_PO)
              {
                sql.Append(" AND (odb.Quantity < 0 AND ABS(odb.Quantity - odb.Canceled) > ABS(odb.Received))");
              }
              else
              {
                sql.Append(" AND (odb.IsRTVReturn = 1 AND (odb.TransferredAndShipped <> odb.Received))");
              }
              break;
            case CoConstPurchases.TRANSACTIONTYPEID_PORRTVRECEIPT:
              sql.Append(" AND ");
              sql.Append(" ( ");
              //Non RTV with an unreceived, uncancelled balance remaining
              sql.Append(" ( odb.IsRTVReturn = 0 AND ABS(odb.Quantity - odb.Canceled) > ABS(odb.Received) ) ");
              //OR RTV with a shipped balance remaining
              sql.Append(" OR ");
              //RTVs use the "TransferredandShipped" instead of the Cancelled
              sql.Append(" ( (odb.IsRTVReturn = 1 AND (odb.TransferredAndShipped <> odb.Received)) ) ");
              sql.Append(" ) ");
              break;
          }


          sql.Append(" ORDER BY odb.PODetailBinID ASC");
          sql.addInt("@POID", lPOID);
          sql.addInt("@DetailID", n);

          if (Connection.ExecuteSQLStringWithRs(sql, out rs2))
          {
            // A bin collection is created for the line only when the bin query returns a result.
            bins = invCtrl.CreateDetailBins();
            while (rs2.HasMoreRecords())
            {
              bin = invCtrl.CreateDetailBin();

              bin.WarehouseID = rs2.FieldValueInt("WarehouseID");

              bin.Warehouse = rs2.FieldValueString("Warehouse");
              bin.WarehouseDesc = rs2.FieldValueString("WarehouseDesc");
              bin.BinID = rs2.NZFieldValueInt("BinID");
              bin.Bin = rs2.NZFieldValueString("Bin");
              bin.BinDesc = rs2.NZFieldValueString("BinDesc");
              // Open bin quantity: ordinary bins use quantity minus canceled minus received, and
              // RTV return bins use shipped minus received. Example: 6 - 1 - 2 gives 3.
              if (!rs2.FieldValueBool("IsRTVReturn"))
                bin.Quantity = Convert.ToDouble((double)rs2.FieldValueDouble("Quantity") - (double)rs2.FieldValueDouble("Canceled") - (double)rs2.FieldValueDouble("Received"));
              else
                bin.Quantity = Convert.ToDouble((double)rs2.FieldValueDouble("TransferredAndShipped") - (double)rs2.FieldValueDouble("Received"));

              bin.SerialNumber = rs2.FieldValueString("SerialNumber");
              // OrigQuantity records the open amount as loaded. Scanned starts at 0 and is filled
              // in by UpdateScannedInfo at the end of the load.
              bin.OrigQuantity = bin.Quantity;
              bin.Scanned = 0;
              bin.ConvFactor = rs2.FieldValueDouble("ConvFactor");
              bin.StockTypeID = rs2.NZFieldValueInt("StockTypeID");
              bin.LinkedTransactionNumber = rs2.NZFieldValueString("LinkedTransactionNumber");

              // A bin without its own stock type takes the PO line's stock type.
              if (bin.StockTypeID == 0)
                bin.StockTypeID = rs.FieldValueInt("StockTypeID");

              // po order detail bin info
              bin.SourceDetailBinID = rs2.FieldValueInt("PODetailBinID");
              // The PO bin's raw quantity, canceled and received amounts are kept next to the
              // computed open quantity; the serialized split below resets them for each unit.
              bin.SourceDetailBinQuantity = rs2.FieldValueDouble("Quantity");
              bin.SourceDetailBinCanceledQty = rs2.FieldValueDouble("Canceled");
              bin.SourceDetailBinProcessedQty = rs2.FieldValueDouble("Received");

              bin.SOID = rs2.NZFieldValueInt("SOID");
              bin.SODetailBinID = rs2.NZFieldValueInt("SODetailBinID");
              bin.CallID = rs2.NZFieldValueInt("CallID");
              bin.CallMaterialBinID = rs2.NZFieldValueInt("CallMaterialBinID");
              bin.RequestID = rs2.NZFieldValueInt("RequestID");
              bin.RequestDetailID = rs2.NZFieldValueInt("RequestDetailID");
              bin.Notes = rs2.FieldValueString("Notes");

              // For a bin that came from an earlier receipt, both the original and the applied
              // receipt bin ids start as that receipt bin.
              bin.OrigReceiptDetailBinID = rs2.NZFieldValueInt("OrigReceiptDetailBinID");
              bin.AppliedReceiptDetailBinID = bin.OrigReceiptDetailBinID;

              // The bin's branch comes from its warehouse, its division is the main division, and
              // the balance sheet group is looked up for that branch and division.
              bin.BranchID = rs2.FieldValueInt("WarehouseBranchID");
              bin.DivisionID = CoConnection.Instance.GL.Divisions.MainDivisionID;
              bin.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(bin.BranchID, bin.DivisionID, "POReceiptDetailBins");

              // serialized items are received one per line, so their bins are never closed here
              if (bIsItemSerialized)
              {
                bin.ClosedBinItem = false;
              }
              else
              {
                // A non-serialized bin is closed when what was received covers the uncancelled
                // quantity. Example: quantity 6, canceled 1 and received 5 give |5| >= |5|, so it
                // is closed.
                bin.ClosedBinItem = Math.Abs(bin.SourceDetailBinProcessedQty) >= Math.Abs(bin.SourceDetailBinQuantity - bin.SourceDetailBinCanceledQty);
              }

              // A PO bin without a BinID gets the item's default bin for its stock type in the POR
              // pick group. The warehouse id is passed by reference, and the bin is populated only
              // when a bin is found.
              if (bin.BinID == 0)
              {
                int lWarehouseID = bin.WarehouseID;
                bin.BinID = invCtrl.FindItemDefaultBinID_ByStockType(bin.StockTypeID, CoConstICPickBinGroups.POR, rs.FieldValueInt("ItemID"), ref lWarehouseID);
                if (bin.BinID > 0)
                {
                  bin.Populate();
                }
              }

              bins.Add(bin);
              bin = null;
              rs2.MoveNext();
            }
          }
          else
          {
            // trying to get item defaults
            int lBinID = Basic.IDNull;
            // With no PO bins, the item's default POR bin for the PO branch is looked up; the
            // result goes to bin2 and is used below when the line has no PO bins.
            int lBranchID = rs.FieldValueInt("POBranchID");
            bin2 = invCtrl.FindItemDefaultBin(CoConstICPickBinGroups.POR, rs.FieldValueInt("ItemID"), ref lBinID, ref lBranchID);
          }

          // rs2 is closed whether or not the bin query returned anything.
          Connection.CloseResults(rs2);

          // Split records based on serialization: serialized items get one line item per unit.
          if (bIsItemSerialized)
          {
            //If this is an RTV receipt, we show the "TransferredAndShipped" quantity
            //instead of the open quantity on the original PO
            if (!rs.FieldValueBool("IsRTVReturn"))
              dbl = Convert.ToDouble((double)rs.FieldValueDouble("Quantity") - (double)rs.FieldValueDouble("Received") - (double)rs.FieldValueDouble("Canceled"));
            else
              dbl = Convert.ToDouble((double)rs.FieldValueDouble("TransferredAndShipped") - (double)rs.FieldValueDouble("Received"));

            // dbl now holds the units left to split: quantity minus received minus canceled, or
            // shipped minus received for RTV returns. Example: 5 - 2 - 0 gives three one-unit
            // lines. n becomes the unit step and takes the sign of the PO quantity, so a line of
            // -3 gives three lines of -1.
            n = 0;
            if (Convert.ToDouble(rs.FieldValue("Quantity")) > 0)
            {
              n = 1;
            }
            else
            {
              n = -1;
            }

            // Adds one line per unit and subtracts the step on each pass; the loop ends when dbl
            // reaches exactly zero.
            while (dbl != 0)
            {
              rd = this.CreateReceiptDetail();
              SetBaseDetailDataMembers(rs, rd);
              rd.Serialized = bIsItemSerialized;

              rd.AutoSerialize = bSerializeAuto;
              // Auto-serialized lines get the next-serial key, which Save turns into a real
              // number. The other lines get the manual marker, meaning the serial is entered by
              // hand.
              if (bSerializeAuto)
              {
                rd.SerialNumber = CoConstDocNum.SERIALNUMBER_NEXT;
              }
              else
              {
                rd.SerialNumber = CoConstDocNum.SERIALNUMBER_MANUAL;
              }

              // Quantity distribution
              rd.Quantity = n;
              // Each one-unit line acts as its own order of one: Ordered and OrigOrder equal the
              // step, nothing is canceled or back-ordered, and the line is open.
              rd.OrigQuantity = rd.Quantity;
              rd.Scanned = 0;

              rd.Price = rs.FieldValueCurrency("Price");
              rd.Discount = rs.FieldValueDouble("Discount");
              // Freight is spread per unit by dividing the PO line's freight by its quantity.
              // Example: freight 30 on a quantity of 3 gives 10 on each line.
              rd.Freight = (currency)(rs.FieldValueDouble("Freight") / rs.FieldValueDouble("Quantity"));
              rd.Ordered = n;
              rd.BackOrdered = 0;
              rd.OrigCanceled = 0;
              rd.Canceled = 0;
              rd.OrigOrder = n;
              rd.ClosedItem = false;

              rd.StockTypeID = rs.FieldValueInt("StockTypeID");
              rd.PORevised = rs.FieldValueBool("Revised");

              // Each unit draws from the first remaining PO bin. A copy holding one unit at factor
              // 1 is added to the line, and the source bin is reduced. Example: bins of 2 and 1
              // supply the first two units from the first bin and the third unit from the second.
              if ((bins != null))
              {
                if (bins.Count > 0)
                {
                  rd.Bins.Add(bins[0].CopyOf());
                  rd.Bins[0].Quantity = rd.Quantity;
                  rd.Bins[0].ConvFactor = 1;

                  // For a bin tied to a PO bin, the source figures are reset so they describe only
                  // this one unit.
                  if (rd.Bins[0].SourceDetailBinID > 0)
                  {
                    rd.Bins[0].SourceDetailBinCanceledQty = 0;
                    rd.Bins[0].SourceDetailBinProcessedQty = 0;
                    rd.Bins[0].SourceDetailBinQuantity = rd.Quantity;

                    //will create a new serial in the case of PO Receipt,
                    //instead of RTV where we want to get the serial from the Bin that was created for the RTV
                    if (rd.IsRTVReturn && rd.Bins[0].SerialNumber != "")
                    {
                      //Default to the existing
                      rd.SerialNumber = bins[0].SerialNumber;
                    }
                    //everything that's not RTV or has a blank serial
                    //(ie something with a SO) needs allocation
                    else if (rd.Bins[0].SODetailBinID > 0)
                    {
                      rd.AllocateSerialNumber = true;
                    }
                  }

                  bins[0].Quantity = bins[0].Quantity - rd.Quantity;
                  // Removing the emptied bin makes the next bin bins[0] for the following unit.
                  if (bins[0].Quantity == 0)
                  {
                    bins.Remove(0);
                  }

                }
              }
              else if (n > 0 && bin2 != null)
              {
                // Only incoming units use the default bin. A copy holding one unit at factor 1 is
                // added, so each line has its own bin.
                bin2.Quantity = rd.Quantity;
                bin2.ConvFactor = 1;
                rd.StockTypeID = bin2.StockTypeID;
                rd.Bins.Add(bin2.CopyOf());
              }

              this.Details.Add(rd);

              rd = null;

              dbl = dbl - n;
            }
          }
          else
          {
            //If this is an RTV receipt, we show the "TransferredAndShipped" quantity
            //instead of the open quantity on the original PO
            rd = this.CreateReceiptDetail();
            // A non-serialized PO line becomes a single receipt line for its whole open quantity.
            SetBaseDetailDataMembers(rs, rd);
            rd.Serialized = bIsItemSerialized;

            // This is false here, because the item is not serialized in this branch.
            rd.AutoSerialize = bIsItemSerialized && bSerializeAuto;
            rd.SerialNumber = "";

            // Open quantity, worked out the same way as for bins. Example: ordered 10, canceled 2
            // and received 3 give 5.
            if (!rd.IsRTVReturn)
              rd.Quantity = Convert.ToDouble((double)rs.FieldValueDouble("Quantity") - (double)rs.FieldValueDouble("Canceled") - (double)rs.FieldValueDouble("Received"));
            else
              rd.Quantity = Convert.ToDouble((double)rs.FieldValueDouble("TransferredAndShipped") - (double)rs.FieldValueDouble("Received"));

            rd.OrigQuantity = rd.Quantity;
            rd.Scanned = 0;
            rd.OrigOrder = rs.FieldValueDouble("Quantity");
            rd.Received = rs.FieldValueDouble("Received");
            rd.Price = rs.FieldValueCurrency("Price");
            rd.Discount = rs.FieldValueDouble("Discount");
            rd.Freight = rs.FieldValueCurrency("Freight");
            // Ordered is set to the open quantity. The PO's ordered amount is kept in OrigOrder.
            rd.Ordered = rd.Quantity;
            rd.BackOrdered = rs.FieldValueDouble("BackOrdered");
            rd.OrigCanceled = rs.FieldValueDouble("Canceled");
            rd.Canceled = 0;
            // The line is closed when received plus canceled equals the PO quantity. Example: 10 -
            // (8 + 2) is 0, so the line is closed.
            rd.ClosedItem = rd.OrigOrder - (rd.Received + rd.OrigCanceled) == 0;
            rd.StockTypeID = rs.FieldValueInt("StockTypeID");

            rd.PORevised = rs.FieldValueBool("Revised");

            // Only stocked lines get bins. Either all PO bins are copied, or the default bin is
            // sized to the line in stock units. Example: 2 at a factor of 12 puts 24 in the
            // default bin at factor 1.
            if (rd.Stocked)
            {
              if ((bins != null))
              {
                for (nIndex = 0; nIndex <= (bins.Count - 1); nIndex++)
                {
                  rd.Bins.Add(bins[nIndex].CopyOf());
                }
                bins = null;
              }
              else if (bin2 != null)
              {
                //Should be based on the conversion factor of the detail
                bin2.Quantity = rd.Quantity * rd.ConvFactor;
                bin2.OrigQuantity = bin2.Quantity;
                bin2.ConvFactor = 1;
                rd.StockTypeID = bin2.StockTypeID;
                rd.Bins.Add(bin2);
              }
            }

            this.Details.Add(rd);
            rd = null;

          }

          rs.MoveNext();
        }

        // Kits are linked once all lines exist. Every line whose ParentKitID equals a kit line's
        // PODetailID gets that kit as KitParent and is added to the kit's KitComponents.
        for (int i = 0; i < this.Details.Count; i++)
        {
          if (this.Details[i].IsItemAKit)
          {
            for (int j = 0; j < this.Details.Count; j++)
            {
              if (this.Details[j].ParentKitID == this.Details[i].PODetailID)
              {
                this.Details[j].KitParent = Details[i];
                this.Details[i].KitComponents.Add(this.Details[j]);
              }
            }
          }
        }
      }
      else
      {
        // Header-only path: the empty detail result is closed, and only the PO branch and revised
        // flag are read. The mode is set from the caller's base type.
        Connection.CloseResults(rs);
        sql = new SQLString();

        sql.Append("SELECT poo.PONumber, POBranchID = poo.BranchID, poo.Revised ");
        sql.Append(" FROM POOrders poo ");
        sql.Append("  WHERE poo.POID = [@POID] ");

        sql.addInt("@POID", lPOID);

        if (Connection.ExecuteSQLStringWithRs(sql, out rs))
        {
          this._lTransactionTypeID = lTransactionTypeID;
          if (lBaseTypeID == CoConstPurchases.BASETYPEID_PO)
            this._nMode = MODE_PO;
          else
            this._nMode = MODE_RTV;

          this.POBranchID = rs.FieldValueInt("POBranchID");
          this.PORevised = rs.FieldValueBool("Revised");
          this.BaseTypeID = lBaseTypeID;
		}
        Connection.CloseResults(rs);
      }

      // Closes the main result on the path that read lines; the header-only branch has already
      // closed its own result.
      Connection.CloseResults(rs);
      invCtrl = null;
      bin2 = null;
      bins = null;
      bin = null;

			// Scans are applied only after all lines and bins exist, so scanned amounts can be
			// spread over the bins.
			UpdateScannedInfo(ref lPOID);

      return false;
    }


		/// <summary>
		/// Applies the scan records that CoPOQReceiptDetails loads for the PO. Lines are matched to
		/// scans by item id, and each scan is used up as lines take from it, so lines of the same
		/// item share one scan record in line order. Each line's scanned amount is then spread over
		/// its bins in stock units.
		/// </summary>
		private void UpdateScannedInfo(ref int lPOID)
		{
			CoPOQReceiptDetails scanns = new CoPOQReceiptDetails();
			CoPOQReceiptDetail scann = null;
			int nScanIndex = Consts.INDEX_INVALID;
			int n = 0;
			int n2 = 0;
			int i = 0;

			scanns.LoadDetails(ref lPOID);

			for (i = 0; i <= (Details.Count - 1); i++)
			{
				// nScanIndex receives the position of the matching scan, so a used-up scan can be
				// removed.
				scann = scanns.ItemByItemID(Details[i].ItemID, ref nScanIndex);

				if (scann != null)
				{
					// Convert.ToInt32 rounds the line quantity to the nearest whole number, with
					// ties going to the even number.
					n = Convert.ToInt32(Details[i].Quantity);
					// A serialized scan gives each line one unit and its first serial number. That
					// serial is then removed, so the next line gets the next one.
					if (scann.Serialized == true)
					{
						Details[i].Scanned = 1;
						Details[i].ScannedSerial = Convert.ToString(scann.SerialNumbers[0]);
						scann.Qty = scann.Qty - 1;
						scann.SerialNumbers.RemoveAt(0);
					}
					else
					{
						// Otherwise the line takes what it needs, capped at what is still scanned.
						// Example: a line of 5 against 3 scanned takes 3, leaving 0.
						if (n > scann.Qty)
						{
							n = (int)scann.Qty;
						}

						Details[i].Scanned = n;
						scann.Qty = (int)(scann.Qty - n);
					}

					// A scan with less than one unit left is removed, so later lines of that item
					// find no match and are set to zero.
					if (scann.Qty < 1)
					{
						scanns.Remove(nScanIndex);
					}

					// The scanned amount, in stock units, is spread over the bins in order, each
					// bin capped at its quantity. Example: 3 scanned at factor 12 is 36, and bins
					// of 24 and 24 get 24 and 12.
					n2 = Convert.ToInt32(Details[i].Scanned * Details[i].ConvFactor);
					for (int ixBin = 0; ixBin <= (Details[i].Bins.Count - 1); ixBin++)
					{
						n = n2;
						if (n > Details[i].Bins[ixBin].Quantity)
						{
							n = Convert.ToInt32(Details[i].Bins[ixBin].Quantity);
						}
						Details[i].Bins[ixBin].Scanned = n;

						n2 = (int)(n2 - n);
					}
				}
				else
				{
					// A line with no matching scan is set to zero, and so are its bins.
					Details[i].Scanned = 0;
					for (int ixBin = 0; ixBin <= (Details[i].Bins.Count - 1); ixBin++)
					{
						Details[i].Bins[ixBin].Scanned = 0;
					}
				}
			}

			scanns = null;
		}

		/// <summary>
		/// Deletes every POQReceiptDetails row for the given PO, passing the id as a parameter.
		/// </summary>
		public void DeleteScans(int lPOID)
		{
			SQLStatement sql = new SQLStatement();

			sql.Reset("POQReceiptDetails");

			sql.Where.Append("POID = [@POID]");
			sql.Where.addInt("@POID", lPOID);

			Connection.ExecuteStatement(sql, SQLStatement.StatementType.DELETE);

			sql = null;
		}


		/// <summary>
		/// Copies the PO detail columns shared by serialized and non-serialized lines from the
		/// current row of the LoadFromPO detail query; the caller sets quantities, prices and bins
		/// afterwards. It reads aliases defined in that query, such as POBranchID, DetDesc,
		/// PurchaseGLID, POGLID and PODET_BRANCHID, so those aliases must stay in step.
		/// </summary>
		private void SetBaseDetailDataMembers(Results rs, CoPOReceiptDetail oReceiptDetail)
		{
			// purchaser specific data members
			oReceiptDetail.POID = rs.FieldValueInt("POID");
			oReceiptDetail.PONumber = rs.FieldValueString("PONumber");
			oReceiptDetail.POBranchID = rs.FieldValueInt("POBranchID");

			oReceiptDetail.IsReturn = rs.FieldValueBool("IsReturn");
			oReceiptDetail.IsRTVReturn = rs.FieldValueBool("IsRTVReturn");

			oReceiptDetail.PODetailID = rs.FieldValueInt("DetailID");
			oReceiptDetail.POOrderDetailID = rs.FieldValueInt("POOrderDetailID");
			oReceiptDetail.LineNumber = rs.NZFieldValueString("LineNumber");
      oReceiptDetail.ParentKitID = rs.NZFieldValueInt("ParentKitID");
			oReceiptDetail.DisplayPrice = rs.FieldValueCurrency("DisplayPrice");

			oReceiptDetail.KitComponentQuantity = rs.NZFieldValueDouble("KitComponentQuantity");
			oReceiptDetail.KitComponentWeighting = rs.NZFieldValueDouble("KitComponentWeighting");
			oReceiptDetail.TrackKitDiscount = rs.FieldValueBool("TrackKitDiscount");

			// generic data members
			oReceiptDetail.ItemID = rs.FieldValueInt("ItemID");
			oReceiptDetail.Item = rs.FieldValueString("Item");
			oReceiptDetail.MFGNumber = rs.NZFieldValueString("MFGNumber");
			oReceiptDetail.OEMNumber = rs.NZFieldValueString("OEMNumber");
			oReceiptDetail.Description = rs.FieldValueString("DetDesc");
			oReceiptDetail.UM = rs.FieldValueString("UM");
			oReceiptDetail.ConvFactor = rs.FieldValueDouble("ConvFactor");

			// generic and destination segment properties

			oReceiptDetail.Stocked = (rs.NZFieldValueInt("InventoryCodeID") != 0) ? true : false;

      // A line is stocked when its item has a nonzero inventory code. Stocked lines post to that
      // inventory code's GL account at the PO branch, with no department.
      if (oReceiptDetail.Stocked)
      {
        oReceiptDetail.PurchaseGLID = CoConnection.Instance.IC.InventoryCodes.GetInventoryGLID(rs.FieldValueInt("InventoryCodeID"));
        oReceiptDetail.PurchaseBranchID = oReceiptDetail.POBranchID;
        oReceiptDetail.PurchaseDeptID = 0;
      }
      else
      {
        // Non-stocked lines keep the PO line's GL account, department and branch, use the main
        // division, and look up the balance sheet group. They then copy that branch, division and
        // group to both the line and the adjustment fields so all three match.
        oReceiptDetail.PurchaseGLID = rs.FieldValueInt("PurchaseGLID");
        oReceiptDetail.PurchaseDeptID = rs.NZFieldValueInt("DeptID");
        oReceiptDetail.PurchaseBranchID = rs.NZFieldValueInt("PODET_BRANCHID");
        oReceiptDetail.PurchaseDivisionID = CoConnection.Instance.GL.Divisions.MainDivisionID;
        oReceiptDetail.PurchaseBalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(oReceiptDetail.PurchaseBranchID, oReceiptDetail.PurchaseDivisionID, "POReceiptDetails");

        oReceiptDetail.BranchID = oReceiptDetail.PurchaseBranchID;
        oReceiptDetail.DivisionID = oReceiptDetail.PurchaseDivisionID;
        oReceiptDetail.BalanceSheetGroupID = oReceiptDetail.PurchaseBalanceSheetGroupID;
        oReceiptDetail.AdjBranchID = oReceiptDetail.PurchaseBranchID;
        oReceiptDetail.AdjDivisionID = oReceiptDetail.PurchaseDivisionID;
        oReceiptDetail.AdjBalanceSheetGroupID = oReceiptDetail.PurchaseBalanceSheetGroupID;

      }

      // The line's own GLID is the PO header's GL account (aliased POGLID), with no department.
      oReceiptDetail.AdjGLID = rs.NZFieldValueInt("AdjGLID");
      oReceiptDetail.AdjDeptID = rs.NZFieldValueInt("AdjDeptID");
      oReceiptDetail.GLID = rs.FieldValueInt("POGLID");
      oReceiptDetail.DeptID = 0;
      oReceiptDetail.UpdateVendorCost = rs.FieldValueBool("UpdateVendorCost");
    }


    /// <summary>
    /// Releases the references held by the receipt and disposes its messages.
    /// </summary>
    ~CoPOReceipt()
    {
      this.Details = null;
      this._objTrEquipments = null;

      if (this.Messages != null)
      {
        this.Messages.Dispose();
        this.Messages = null;
      }
    }

		#endregion


		/// <summary>
		/// Loads a saved receipt into this object, either as it was or, when bReversal is true, as
		/// a negated copy that can be saved as its reversal. The header is read first, then each
		/// line with its bins. When lines were found, the PO named by the lines is loaded into
		/// Order and kits are linked again.
		/// </summary>
		public void LoadFromReceipt(int lReceiptID, bool bReversal)
		{
			CoPOReceiptDetail rd = null;
			CoICDetailBin bin = null;
			SQLString sql = null;
			Results rs = null;
			Results rs2 = null;
			CoICInventorySerialized serializedInfo = null;

		  this.IsLoadedFromReceipt = true;

			// Must be set before the line loop, which reads _bIsReversal rather than the argument.
			_bIsReversal = bReversal;

			sql = new SQLString();
			sql.Append("SELECT * FROM POReceipts WHERE ReceiptID = [@ReceiptID] ");
			sql.addInt("@ReceiptID", lReceiptID);
			if (Connection.ExecuteSQLStringWithRs(sql, out rs)) {
				this._lReceiptID = lReceiptID;
				this.ReceiptNumber = rs.FieldValueString("ReceiptNumber");
				this.VendorID = rs.FieldValueInt("VendorID");
				this.JobID = rs.NZFieldValueInt("JobID");
				this.TransDate = rs.FieldValueDateTime("Date");
				this.Description = rs.FieldValueString("Description");
				this.Remarks = rs.FieldValueString("Remarks");
				this.NoteID = rs.NZFieldValueInt("NoteID");
				this.NoteFlag = rs.FieldValueInt("NoteFlag");
				this.BaseTypeID = rs.FieldValueInt("BaseTypeID");
				// The receipt's base type sets the mode; any value other than the receipt base
				// type is treated as RTV.
				if (this.BaseTypeID == CoConstPurchases.BASETYPEID_RECEIPT)
					this._nMode = MODE_PO;
				else
					this._nMode = MODE_RTV;

				// The loaded number is kept separately so Save can put it in the reversal
				// description.
				this._strReversalReceiptNumber = this.ReceiptNumber;
				this._lTransactionTypeID = rs.FieldValueInt("TransactionTypeID");
			}
			Connection.CloseResults(rs);

			Details.Clear();

			sql.Reset();

			// The viewing query uses LEFT joins, so lines without a PO still load with an empty
			// PONumber. The der subquery picks the highest POID on the receipt, so that one PO
			// supplies the revised flag for every line.
			if (!bReversal)
			{
				sql.Append("SELECT d.*, CASE WHEN d.POID IS NOT NULL THEN p.PONumber ELSE '' END [PONumber], i.Item, ItemDesc = i.Description, i.Serialized, i.InventoryCodeID, DetDesc=d.Description, MfgNumber = iv.MfgNumber, OEMNumber = i.OEMNumber, p.Revised ");
				sql.Append(" FROM POReceipts r ");
				sql.Append("   INNER JOIN POReceiptDetails d ON r.ReceiptID = d.ReceiptID ");
				sql.Append("   LEFT JOIN (SELECT ReceiptID, MAX(POID) [POID] FROM POReceiptDetails WHERE ReceiptID = [@ReceiptID] AND POID IS NOT NULL GROUP BY ReceiptID) der ON der.ReceiptID = r.ReceiptID ");
				sql.Append("   LEFT JOIN POOrders p ON p.POID = der.POID ");
				sql.Append("   INNER JOIN ICItems i ON d.ItemID = i.ItemID ");
				sql.Append("   LEFT JOIN ICItemVendors iv ON iv.ItemID = i.ItemID AND r.VendorID = iv.VendorID ");
				sql.Append(" WHERE d.ReceiptID = [@ReceiptID] ");
			}
			else
			{
				// The reversal query uses INNER joins, so only receipts tied to a PO load. It
				// keeps only lines not yet fully reversed whose reversed quantity is a whole
				// multiple of the conversion factor. Serialized lines also need their serial in
				// ICSerialNumbers, with status 'S' for a quantity of 1 and 'X' otherwise; an 'S'
				// unit must also be in a warehouse and bin that pass the protection-flag test.
				sql.Append("SELECT d.*, CASE WHEN d.POID IS NOT NULL THEN p.PONumber ELSE '' END [PONumber], i.Item, ItemDesc = i.Description, i.Serialized, i.InventoryCodeID, DetDesc=d.Description, MfgNumber = iv.MfgNumber, OEMNumber = i.OEMNumber, p.Revised ");
				sql.Append(" FROM POReceipts r   ");
				sql.Append("   INNER JOIN POReceiptDetails d ON r.ReceiptID = d.ReceiptID ");
				sql.Append("   INNER JOIN (SELECT ReceiptID, MAX(POID) [POID] FROM POReceiptDetails WHERE ReceiptID = [@ReceiptID] AND POID IS NOT NULL GROUP BY ReceiptID) der ON der.ReceiptID = r.ReceiptID ");
				sql.Append("   INNER JOIN POOrders p ON p.POID = der.POID ");
				sql.Append("   INNER JOIN ICItems i ON d.ItemID = i.ItemID  ");
				sql.Append("   LEFT JOIN ICItemVendors iv ON iv.ItemID = i.ItemID AND p.VendorID = iv.VendorID ");
				sql.Append("   LEFT JOIN ICSerialNumbers isn ON isn.ItemID = d.ItemID AND isn.SerialNumber = d.SerialNumber AND isn.Status = CASE WHEN d.Quantity = 1 THEN 'S' ELSE 'X' END ");
				sql.Append("   LEFT JOIN ICBins b ON b.BinID = isn.BinID ");
				sql.Append("   LEFT JOIN ICWarehouses w ON w.WarehouseID = b.WarehouseID ");
				sql.Append("   LEFT JOIN ICWarehouseTypes wt ON wt.WarehouseTypeID = w.WarehouseTypeID ");
				sql.Append(" WHERE d.ReceiptID = [@ReceiptID] ");
				// Example: 5 at factor 12 with 24 reversed passes both tests, because 60 differs
				// from 24 and 24 mod 12 is 0.
				sql.Append(" AND (d.Quantity * d.ConvFactor) <> d.QuantityReversed ");
				sql.Append(" AND (CAST(d.QuantityReversed AS BIGINT) % CAST(d.Convfactor AS BIGINT)) = 0 ");
				sql.Append(" AND ((i.Serialized = 0)");
				sql.Append(" 	OR (i.Serialized = 1 AND isn.ItemID IS NOT NULL");
				sql.Append(" 		AND (isn.Status = 'X' ");
				sql.Append(" 			OR (wt.WarehouseTypeID IS NOT NULL ");
				// (flag & x) = x holds only when every bit set in x is also set in the passed
				// default flag.
				sql.Append(" 				AND ([@lWarehouseProtectionFlag] & wt.ProtectionFlag) = wt.ProtectionFlag");
				sql.Append(" 				AND ([@lBinProtectionFlag] & b.ProtectionFlag) =  b.ProtectionFlag )");
				sql.Append("			)");
				sql.Append(" 	  )");
				sql.Append(" ) ");

				sql.addInt("@lWarehouseProtectionFlag", CoConstICWarehouseTypes.PROTECTIONFLAG_DEFAULTFORALL);
				sql.addInt("@lBinProtectionFlag", CoConstICBins.PROTECTIONFLAG_DEFAULTFORITEMCODE);
			}

			sql.addInt("@ReceiptID", lReceiptID);
			if (Connection.ExecuteSQLStringWithRs(sql, out rs))
			{
				// The PO id is read from the first line before the loop; Order is loaded for it
				// after all lines are read.
				this._iPOID = rs.NZFieldValueInt("POID");

				while (rs.HasMoreRecords())
				{
					this.PORevised = rs.NZFieldValueBool("Revised");

					rd = CreateReceiptDetail();
					rd.IsRTVReturn = rs.FieldValueBool("IsRTVReturn");
					rd.IsReturn = rs.FieldValueBool("IsReturn");

					rd.BackOrdered = rs.FieldValueDouble("BackOrdered");
					rd.Canceled = rs.FieldValueDouble("Canceled");
					rd.ConvFactor = rs.FieldValueDouble("ConvFactor");
					rd.DeptID = rs.NZFieldValueInt("DeptID");
					rd.Description = rs.FieldValueString("DetDesc");
					rd.Discount = rs.FieldValueDouble("Discount");
					rd.GLID = rs.FieldValueInt("GLID");
					rd.Item = rs.FieldValueString("Item");
					rd.ItemID = rs.FieldValueInt("ItemID");
					rd.MFGNumber = rs.NZFieldValueString("MFGNumber");
					rd.OEMNumber = rs.NZFieldValueString("OEMNumber");
					rd.PODetailID = rs.NZFieldValueInt("PODetailID");
					rd.POOrderDetailID = rs.NZFieldValueInt("POOrderDetailID");
					rd.POID = rs.NZFieldValueInt("POID");

					if (_bIsReversal)
					{
						// A reversal line takes the quantity not yet reversed, converting the
						// reversed stock units back to line units, and then negates it. Example: 5
						// at factor 12 with 24 reversed gives 5 - 2 = 3, saved as -3, while
						// Ordered, OrigOrder and Received hold the positive 3.
						rd.Quantity = Convert.ToDouble(rs.FieldValueDouble("Quantity") - rs.FieldValueDouble("QuantityReversed") / rd.ConvFactor);
						rd.Ordered = rd.Quantity;
						rd.OrigOrder = rd.Quantity;
						rd.Received = rd.Quantity;
						rd.Quantity = -rd.Quantity;
						rd.OrigQuantity = rd.Quantity;
						// The applied ids point to the receipt line being reversed;
						// CreateShipmentLinks uses AppliedReceiptID and AppliedReceiptDetailID to
						// load its shipment links.
						rd.AppliedPOReceiptDetailID = rs.FieldValueInt("POReceiptDetailID");
						rd.AppliedReceiptID = lReceiptID;
						rd.AppliedReceiptDetailID = rs.FieldValueInt("DetailID");
						// Freight takes the opposite sign of the saved freight.
						rd.Freight = -rs.FieldValueCurrency("Freight");
					}
					else
					{
						// When only viewing, the saved ordered quantity, quantity and freight are
						// used unchanged.
						rd.Ordered = rs.FieldValueDouble("Ordered");
						rd.Quantity = rs.FieldValueDouble("Quantity");
						rd.Freight = rs.FieldValueCurrency("Freight");
					}

					rd.PONumber = rs.FieldValueString("PONumber");
					rd.Price = rs.FieldValueCurrency("Price");
					rd.PurchaseDeptID = rs.NZFieldValueInt("PurchaseDeptID");
					rd.PurchaseGLID = rs.NZFieldValueInt("PurchaseGLID");
					rd.Stocked = rs.FieldValueBool("Stocked");

					//Divisional-Branching: branch and division fields
					rd.BranchID = rs.NZFieldValueInt("BranchID");
					rd.DivisionID = rs.NZFieldValueInt("DivisionID");
					rd.PurchaseBranchID = rs.NZFieldValueInt("PurchaseBranchID");
					rd.PurchaseDivisionID = rs.NZFieldValueInt("PurchaseDivisionID");
					rd.AdjBranchID = rs.NZFieldValueInt("AdjBranchID");
					rd.AdjDivisionID = rs.NZFieldValueInt("AdjDivisionID");

					// For a reversal the posting accounts are read again. A stocked line takes the
					// current inventory GL of its item's inventory code, or gets a PreventMessage
					// if the item no longer has a code, and Save refuses a line with a
					// PreventMessage.
					if (_bIsReversal)
					{
						// if this is a reversal we need to reverse the receipts inventory impacting info as well
						if (rd.Stocked)
						{
							if (rs.NZFieldValueInt("InventoryCodeID") == Basic.IDNull)
							{
								rd.PreventMessage = DG.Resources.Strings.MessageStringGet(ME_NAME, "ItemXXXHadAnInventoryCodeWhenItWasReceivedButNowDoesNotHaveOneYouCannotUnlessTheItemIsGivenAnInventoryCode", rd.Item);
							}
							else
							{
								rd.PurchaseGLID = CoConnection.Instance.IC.InventoryCodes.GetInventoryGLID(rs.FieldValueInt("InventoryCodeID"));
							}
						}
						else
						{
							// Non-stocked reversal lines look up the balance sheet group for their
							// saved purchase branch and division and use it for all three group
							// fields.
							rd.PurchaseBalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(rd.PurchaseBranchID, rd.PurchaseDivisionID, "POReceiptDetail");
							rd.BalanceSheetGroupID = rd.PurchaseBalanceSheetGroupID;
							rd.AdjBalanceSheetGroupID = rd.PurchaseBalanceSheetGroupID;
						}
					}

					rd.AdjDeptID = rs.NZFieldValueInt("AdjDeptID");
					rd.AdjGLID = rs.NZFieldValueInt("AdjGLID");
					// POBranchID is filled from the saved AdjBranchID column.
					rd.POBranchID = rs.NZFieldValueInt("AdjBranchID");
					rd.GLID = rs.FieldValueInt("GLID");
					rd.DeptID = rs.NZFieldValueInt("DeptID");
					// A loaded receipt never updates the vendor cost.
					rd.UpdateVendorCost = false;
					rd.Serialized = rs.FieldValueBool("Serialized");
					rd.SerialNumber = rs.FieldValueString("SerialNumber");
					rd.StockTypeID = rs.FieldValueInt("StockTypeID");
					rd.UM = rs.FieldValueString("UM");
					rd.PORevised = rs.NZFieldValueBool("Revised");
					rd.LineNumber = rs.NZFieldValueString("LineNumber");
					rd.ParentKitID = rs.NZFieldValueInt("ParentKitID");
					rd.DisplayPrice = rs.FieldValueCurrency("DisplayPrice");
					rd.KitComponentQuantity = rs.NZFieldValueDouble("KitComponentQuantity");
					rd.KitComponentWeighting = rs.NZFieldValueDouble("KitComponentWeighting");
					rd.TrackKitDiscount = rs.FieldValueBool("TrackKitDiscount");

					// the reversed quantity is summed up from the bins below,
					// so it is cleared first
					if (rd.Stocked)
					{
					rd.QuantityReversed = 0;
					}

					// load up the receipt detail bins
					rd.Bins.Clear();

					sql.Reset();

					// Bins load with their warehouse and bin names. For a reversal, only bins not
					// fully reversed whose reversed quantity is a whole multiple of the factor are
					// loaded, the same tests used for lines.
					if (!bReversal)
					{
						sql.Append("SELECT rdb.*, w.Warehouse, WHDesc = w.Description, w.BranchID [WarehouseBranchID], b.Bin, BinDesc = b.Description, b.StockTypeID ");
						sql.Append(" FROM POReceiptDetailBins rdb ");
						sql.Append("   INNER JOIN ICWarehouses w ON rdb.WarehouseID = w.WarehouseID ");
						sql.Append("   INNER JOIN ICBins b ON rdb.BinID = b.BinID ");
						sql.Append(" WHERE rdb.ReceiptID = [@ReceiptID] AND rdb.DetailID = [@DetailID] ");
					}
					else
					{
						sql.Append("SELECT rdb.*, w.Warehouse, WHDesc = w.Description, w.BranchID [WarehouseBranchID], b.Bin, BinDesc = b.Description, b.StockTypeID ");
						sql.Append(" FROM POReceiptDetailBins rdb ");
						sql.Append("   INNER JOIN ICWarehouses w ON rdb.WarehouseID = w.WarehouseID ");
						sql.Append("   INNER JOIN ICBins b ON rdb.BinID = b.BinID ");
						sql.Append(" WHERE rdb.ReceiptID = [@ReceiptID] AND rdb.DetailID = [@DetailID] ");
						sql.Append(" AND (rdb.Quantity * rdb.ConvFactor) <> rdb.QuantityReversed ");
						sql.Append(" AND (CAST(rdb.QuantityReversed AS BIGINT) % CAST(rdb.Convfactor AS BIGINT)) = 0 ");
					}

					sql.addInt("@ReceiptID", lReceiptID);
					sql.addInt("@DetailID", rs.FieldValueInt("DetailID"));

					if (Connection.ExecuteSQLStringWithRs(sql, out rs2))
					{
						while (rs2.HasMoreRecords())
						{
							bin = new CoICDetailBin();
							// ID holds the receipt bin's own key; it becomes
							// OrigReceiptDetailBinID below.
							bin.ID = rs2.FieldValueInt("ReceiptDetailBinID");

							bin.Bin = rs2.FieldValueString("Bin");
							bin.BinDesc = rs2.FieldValueString("BinDesc");
							bin.BinID = rs2.FieldValueInt("BinID");
							bin.ConvFactor = rs2.FieldValueDouble("ConvFactor");

							bin.Warehouse = rs2.FieldValueString("Warehouse");
							bin.WarehouseDesc = rs2.FieldValueString("WHDesc");
							bin.WarehouseID = rs2.FieldValueInt("WarehouseID");
							bin.StockTypeID = rs2.FieldValueInt("StockTypeID");

							// A reversal bin takes its branch from the warehouse, the main
							// division and a looked-up group. These are kept as the original
							// values before a serialized unit's actual location may replace them.
							if (_bIsReversal)
							{
								bin.BranchID = rs2.NZFieldValueInt("WarehouseBranchID");
								bin.DivisionID = CoConnection.Instance.GL.Divisions.MainDivisionID;
								bin.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(bin.BranchID, bin.DivisionID, "POReceiptDetailBin");

								// Stash away the original BSG values at the bin level
								bin.OrigBranchID = bin.BranchID;
								bin.OrigDivisionID = bin.DivisionID;
								bin.OrigBalanceSheetGroupID = bin.BalanceSheetGroupID;

								// Uses the same not-yet-reversed formula as the line, then negates
								// it. Example: 4 at factor 12 with 12 reversed gives 3, stored as
								// -3, while the source quantities keep the positive 3.
								bin.Quantity = Convert.ToDouble(rs2.FieldValueDouble("Quantity") - rs2.FieldValueDouble("QuantityReversed") / bin.ConvFactor);
								bin.SourceDetailBinQuantity = bin.Quantity;
								bin.SourceDetailBinProcessedQty = bin.Quantity;
								bin.Quantity = -bin.Quantity;
								bin.OrigQuantity = bin.Quantity;
							}
							else
							{
								bin.Quantity = rs2.FieldValueDouble("Quantity");
								bin.SourceDetailBinQuantity = bin.Quantity;
								bin.SourceDetailBinProcessedQty = bin.Quantity;
							}

							// A reversed serialized unit is taken from wherever it now is in
							// inventory: its bin, warehouse, stock type and posting fields replace
							// the receipt bin's, and the line's stock type follows. If the serial
							// is not found, the receipt bin's values stay.
							if (_bIsReversal && rd.Serialized)
							{
								// find the actual location of the serialized item in inventory
								serializedInfo = null;
								serializedInfo = CoDBUtilities.cocn.IC.RetrieveInventorySerialized(rd.ItemID, rd.SerialNumber);

								if (serializedInfo != null)
								{
									bin.BinID = serializedInfo.BinID;
									bin.Bin = serializedInfo.Bin;
									bin.BinDesc = serializedInfo.BinDesc;
									bin.WarehouseID = serializedInfo.WarehouseID;
									bin.Warehouse = serializedInfo.Warehouse;
									bin.WarehouseDesc = serializedInfo.WarehouseDesc;
									bin.StockTypeID = serializedInfo.StockTypeID;
									rd.StockTypeID = serializedInfo.StockTypeID;
									bin.BranchID = serializedInfo.BranchID;
									bin.DivisionID = serializedInfo.DivisionID;
									bin.BalanceSheetGroupID = serializedInfo.BalanceSheetGroupID;
								}

								serializedInfo = null;
							}

							bin.LinkedTransactionNumber = rs2.NZFieldValueString("LinkedTransactionNumber");

							bin.SourceDetailBinID = rs2.NZFieldValueInt("PODetailBinID");

							bin.SOID = rs2.NZFieldValueInt("SOID");
							bin.SODetailBinID = rs2.NZFieldValueInt("SODetailBinID");
							bin.CallID = rs2.NZFieldValueInt("CallID");
							bin.CallMaterialBinID = rs2.NZFieldValueInt("CallMaterialBinID");
							bin.RequestID = rs2.NZFieldValueInt("RequestID");
							bin.RequestDetailID = rs2.NZFieldValueInt("RequestDetailID");

							bin.Notes = rs2.FieldValueString("Notes");

							bin.OrigReceiptDetailBinID = bin.ID;

							// Takes the saved OrigReceiptDetailBinID and falls back to this bin's
							// own id when that value is zero.
							bin.AppliedReceiptDetailBinID = rs2.NZFieldValueInt("OrigReceiptDetailBinID");

							if (bin.AppliedReceiptDetailBinID == 0)
							{
								bin.AppliedReceiptDetailBinID = bin.ID;
							}

							// The line's QuantityReversed is built up as the sum over its loaded
							// bins.
							rd.QuantityReversed = rd.QuantityReversed + rs2.FieldValueDouble("QuantityReversed");

							rd.Bins.Add(bin);

							bin = null;
							rs2.MoveNext();
						}
					}

					Connection.CloseResults(rs2);

					Details.Add(rd);
					rd = null;

					rs.MoveNext();
				}

				// Order is rebuilt for the receipt's PO and indexed against the loaded lines, so
				// the kit recalculation has QtyToBeReceived totals to work with.
				_Order = new CoPOOrder();
				_Order.Load(_iPOID);

				SetPODetailIndexes();

				// Kit lines are linked to their components the same way LoadFromPO does.
				for (int i = 0; i < this.Details.Count; i++)
				{
					if (this.Details[i].IsItemAKit)
					{
						for (int j = 0; j < this.Details.Count; j++)
						{
							if (this.Details[j].ParentKitID == this.Details[i].PODetailID)
							{
								this.Details[j].KitParent = this.Details[i];
								this.Details[i].KitComponents.Add(this.Details[j]);
							}
						}
					}
				}
			}

			Connection.CloseResults(rs);
			sql = null;
		}

		/// <summary>
		/// Loads the receipt for viewing, not as a reversal.
		/// </summary>
		public void LoadFromReceipt(int lReceiptID)
		{
			LoadFromReceipt(lReceiptID, false);
		}


    /// <summary>
    /// Checks a serial entered for oDetail. It returns false with a warning when another line of
    /// the same item already uses the serial, ignoring case and surrounding spaces, or, for a
    /// one-unit line, when the serial is in ICInventory. An empty serial passes with no checks.
    /// </summary>
    public bool ValidateSerialNumber(string strSerialNumber, bool bSelectedFromLookup, double dblQty, CoPOReceiptDetail oDetail, ref string strMsg, ref int nErrSeverity)
    {
			bool boolRet = false;
    	string strSQL = String.Empty;

      strMsg = "";

      if (strSerialNumber != "") // Let serial be blank in POQ so user can fill it up later
      {
        // validate against current PO
        for (int i = 0; i <= (this.Details.Count - 1); i++)
        {
          // skip the detail we're working with
          if ((this.Details[i] != oDetail) && (strSerialNumber.Trim() != "?????????"))
          {
            // The entered value '?????????' is never reported as a duplicate of another line.
            if ((this.Details[i].SerialNumber.Trim().ToUpper() == strSerialNumber.Trim().ToUpper()) && (this.Details[i].ItemID == oDetail.ItemID))
            {
              // you can have the same serialnumber on two different items
              strMsg = DG.Resources.Strings.MessageStringGet(ME_NAME, "TheSerialNumberYouEnteredIsAlreadyInUseOnThisPurchaseOrderForAnItemOfThisTypePleaseChooseAnother");
              nErrSeverity = CoConstErrors.ERRORSEVERITY_WARNING;
              return false;
            }
          }
        }

        // check it against Inventory table
        if (dblQty == 1)
        {
          // The database checks run only for a quantity of 1, and the serial is quoted with
          // Basic.SQLQuotedString before being placed in the condition.
          if (!Connection.GetSingleDBValueIsNull("SerialNumber", "ICInventory", "ItemID = " + oDetail.ItemID.ToString() + " AND SerialNumber = " + Basic.SQLQuotedString(strSerialNumber)))
          {
            strMsg = DG.Resources.Strings.MessageStringGet(ME_NAME, "TheSerialNumberYouEnteredIsCurrentlyInUseInTheSystemForAnItemOfThisTypePleaseChooseAnother");
            nErrSeverity = CoConstErrors.ERRORSEVERITY_WARNING;
          
            return false;
          }
        
          // Only serials typed in rather than picked from a lookup are checked against
          // ICSerialNumbers. A match there returns true but still fills strMsg and the severity.
          if (!bSelectedFromLookup)
          {
            if (!Connection.GetSingleDBValueIsNull("SerialNumber", "ICSerialNumbers", "ItemID = " + oDetail.ItemID.ToString() + " AND SerialNumber = " + Basic.SQLQuotedString(strSerialNumber)))
            {
              strMsg = DG.Resources.Strings.MessageStringGet(ME_NAME, "TheSerialNumberYouEnteredIsNotCurrentlyInInventoryButIsReferencedInTheSystemAreYouReturningItToStock");
              nErrSeverity = CoConstErrors.ERRORSEVERITY_WARNINGCONTINUE;
              //Quick Receipts behaviour
              return true;
            }
          }
        }
      }

      // strMsg is empty here only when no check fired, and only then is true returned.
      if (strMsg.Length == 0)
        boolRet = true;

      return boolRet;
    }

    /// <summary>
    /// Appends errors to sErrMsg and warnings to sWarnMsg, each ending with a newline. The result
    /// is false when the receipt number is already used, a line with a positive scan fails its own
    /// validation, every line has zero quantity, or tracking attributes are unanswered. It can also
    /// change the receipt by removing zero-quantity lines and rebuilding the tracking list.
    /// </summary>
    public bool Validate(ref string sErrMsg, ref string sWarnMsg)
    {
			bool boolRet = true;
      
      // The uniqueness check runs only when the receipt number is not empty.
      if ( (ReceiptNumber != "") && (!General.ValidateUnique("ReceiptNumber", "POReceipts", "ReceiptNumber = " + Basic.SQLQuotedString(ReceiptNumber, 0), Basic.IDNull)) )
      {
        sErrMsg = sErrMsg + DG.Resources.Strings.MessageStringGet(ME_NAME, "TheCurrentPurchaseOrderReceiptNumberHasAlreadyBeenUsed") + "\n";
        boolRet = false;
      }

      if (this.VendorID == Basic.IDNull)
      {
        sErrMsg = sErrMsg + DG.Resources.Strings.MessageStringGet(ME_NAME, "MissingVendor") + "\n";
      }

      if ( String.IsNullOrEmpty(ReceiptNumber)) 
      {
        sErrMsg = sErrMsg + DG.Resources.Strings.MessageStringGet(ME_NAME, "MissingReceiptNumber") + "\n";
      }


      if (this.Details.Count == 0)
      {
        sErrMsg = sErrMsg + DG.Resources.Strings.MessageStringGet(ME_NAME, "MissingItems") + "\n";
      }

      int zeroQtyItemsCount = 0;
      for (int i = 0; i < this.Details.Count; i++)
      {
        //only validate line items that have a positive scanned quantity
        if (this.Details[i].Scanned > 0)
        {
          if (!this.Details[i].Validate(ref sErrMsg, ref sWarnMsg))
            boolRet = false;
        }
        // Zero-quantity lines are counted whether or not they were scanned.
        if (this.Details[i].Quantity == 0)
          zeroQtyItemsCount++;
      }
      
      //Case: Item/Qty All zeros
      //Case: More items but some not zero 
      if (zeroQtyItemsCount > 0)
      {
        // Only when every line is zero is it an error; a mix of zero and nonzero lines only warns,
        // and the zero lines are removed.
        if (zeroQtyItemsCount == Details.Count)
        {
					sErrMsg = sErrMsg + DG.Resources.Strings.MessageStringGet(ME_NAME, "YouMustHaveAtLeastOneLineItemWithAQuantityNotEqualToZero") + "\n";
					boolRet = false;
        }
        else
        {
          sWarnMsg = sWarnMsg + DG.Resources.Strings.MessageStringGet(ME_NAME, "ThereAreLineItemsThatHaveAQuantityOfZeroRNRNDoYouWantToContinueAndIgnoreTheseLineItems") + "\n";
          // Removes from the end, so deleting index i does not shift lines still to be visited.
          // Example: lines of 0, 3 and 0 lose the third and then the first, leaving 3.
          for (int i = Details.Count - 1; i >= 0; i--)
          {
            if (this.Details[i].Quantity == 0)
              this.Details.Remove(i);
          }
        }
      }

      // With tracking on, the list is rebuilt from the lines left after the zero lines were
      // removed, and subcomponents are identified. The first equipment with unanswered attributes
      // adds one error and ends the check.
      if (CoConnection.Instance.TG.TrackingEnabled)
      {
        ClearTrackingEquipments();
        if (TrackingEquipments.Count > 0)
        {
          CoDBUtilities.EquipmentHistoryTracking_IdentifySubComponents(TrackingEquipments);

          CoShTGEntryTypes tgEntry = null;
          bool bOnlyDisplayRequiredAttributes = CoConnection.Instance.TG.OnlyDisplayRequired;
          for (int i = 0; i < TrackingEquipments.Count; i++)
          {
            tgEntry = TrackingEquipments[i].Equipment.TGHistoryProperties(Basic.IDNull, Basic.IDNull, false);
            if (tgEntry != null)
            {
              if (!tgEntry.AreAllAttributesAnswered(bOnlyDisplayRequiredAttributes))
              {
                sErrMsg = sErrMsg + DG.Resources.Strings.MessageStringGet(ME_NAME, "AtLeastOneItemOnThisPONeedsEHTSettingsSpecified") + "\n";
                boolRet = false;
                break;
              }
            }
          }
        }
      }

      return boolRet;
    }

    /// <summary>
    /// Returns true and leaves sErrMsg unchanged.
    /// </summary>
    public bool NegInvCheck(ref string sErrMsg)
    {
			return true;
    }

    #region Save
    /// <summary>
    /// Writes the receipt and returns its new ReceiptID. Rights, bin splits and PreventMessage are
    /// checked, and shipment links are built for RTV base types, before the transaction. Inside the
    /// transaction it generates serial and receipt numbers, inserts the header, lines, bins, costs
    /// and links, runs PO_PostReceipt and saves tracking equipment. Inventory links and the delayed
    /// final post run after commit.
    /// </summary>
    public int Save()
    {
      int lDocID = 0;
      bool boolTransBegan = false;
      // Created before the try so it is ready for PO_PostReceipt; it is set to null after running,
      // and a new command is used after commit.
      Command cmd = new Command();

      try
      {
				bool isTrackingEnabled = false;
				SQLStatement sql = null;

				double dblTotal = 0;
				currency cTotal = 0;

				int nQtyIn = 0;
				int nQtyOut = 0;

				isTrackingEnabled = CoDBUtilities.ClientRegistry.EquipmentTrackingEnabled;

				// Runs before any change, so a user without add rights fails before anything is
				// written.
				Core.CheckRights("POReceipts", Core.CO_RIGHTS_ENUM.ADD);

				// Check the bin distribution of each line item and count incoming and outgoing lines
				for (int i = 0; i < this.Details.Count; i++)
				{
					// A line's bins, converted to stock units, must add up to the line quantity
					// times its factor, for example bins of 2 and 1 at a factor of 12 for a line
					// of 3 at 12. Both sides are compared as decimals, so fractional splits such as
					// tenths add up exactly.
					if ((this.Details[i].Stocked) || (this.Details[i].Bins.Count > 0))
					{
						// Ensure the split is correct
						dblTotal = 0;
						for (int j = 0; j < this.Details[i].Bins.Count; j++)
						{
							dblTotal += (this.Details[i].Bins[j].Quantity * this.Details[i].Bins[j].ConvFactor);
						}

						if ((decimal)dblTotal != (decimal)(this.Details[i].Quantity * this.Details[i].ConvFactor))
						{
							throw new InformationalException("The quantity distribution of the bins does not match.\r\n\r\n - Line Item: '" + Details[i].LineNumber + "' - Item number: '" + Details[i].Item + "'");
						}
					}

					// Lines with a quantity of 0 or less are counted as outgoing.
					if (this.Details[i].Quantity > 0)
					{
						nQtyIn++;
					}
					else
					{
						nQtyOut++;
					}

					// A line given a PreventMessage by LoadFromReceipt stops the save, and the
					// message names its line and item.
					if (Details[i].PreventMessage.Length > 0)
					{
						throw new InformationalException(Details[i].PreventMessage + "\r\n\r\n - Line Item: '" + Details[i].LineNumber + "' - Item number: '" + Details[i].Item + "'");
					}
				}

				// Setup transaction type for mixed in and out transactions
				if (!_bIsReversal && _lTransactionTypeID == CoConstPurchases.TRANSACTIONTYPEID_PORRTVRECEIPT)
				{
					// A combined PO/RTV receipt whose lines all go one way is saved as a plain
					// purchase receipt or a plain RTV shipment; a mix keeps the combined type.
					// Reversals keep their loaded type.
					if (nQtyIn > 0 && nQtyOut == 0)
					{
						_lTransactionTypeID = CoConstPurchases.TRANSACTIONTYPEID_PURCHASERECEIPT;
					}
					else if (nQtyOut > 0 && nQtyIn == 0)
					{
						_lTransactionTypeID = CoConstPurchases.TRANSACTIONTYPEID_RTVSHIPMENT;
					}
				}


        // ------------------------------------
        // LOAD TRACKING EQUIPMENT IF TRACKING IS ENABLED
        if (this._objTrEquipments == null)
          LoadTrackingEquipments();

		// Runs before BeginTrans; the links it puts on each line are saved with the details inside
		// the transaction.
		if (GetBaseTypeID() == CoConstPurchases.BASETYPEID_RTVSHIPMENT)
		{
            //Link this receipt to the relevant shipment before creating the ICTransactions & Costs
            CreateShipmentLinks();
		}

		bool bFrontOrder = false;
		Results rs = null;

		// boolTransBegan is set by reference here and read in the finally block to decide whether
		// to roll back.
		Connection.BeginTrans("CoPOReceipt.Save", ref boolTransBegan);

		for (int i = 0; i < this.Details.Count; i++)
		{
		  // TempSerialNumber is the value saved. SerialNumber is left as entered, so a later Save
		  // still sees the counter key.
		  this.Details[i].TempSerialNumber = this.Details[i].SerialNumber;

            //If auto serialized and the serial number is the next counter key, generate a unique one
            if (this.Details[i].AutoSerialize && Consts.IsNextRegCounterKey(this.Details[i].TempSerialNumber))
            {
                  bFrontOrder = true;

                   // Loop until an unique serial number
                   SQLString sqlChk = new SQLString();
                   sqlChk.Append(" SELECT 1 ");
                   sqlChk.Append(" FROM ICSerialNumbers ser");
                   sqlChk.Append(" WHERE SerialNumber=[@SerialNumber] AND ItemID = [@ItemID]");

                   // Takes numbers from the item's serial counter until the check query returns no
                   // result, skipping numbers that already exist in ICSerialNumbers for that item.
                   while (bFrontOrder)
                   {
                     this.Details[i].TempSerialNumber = Core.GetItemSerialCounter(this.Details[i].ItemID);
                     sqlChk.ResetParams();
                     sqlChk.addString("@SerialNumber", this.Details[i].TempSerialNumber);
                     sqlChk.addInt("@ItemID", this.Details[i].ItemID);
                       
                     if ( !Connection.ExecuteSQLStringWithRs(sqlChk, out rs) )
                     {
                        bFrontOrder = false;
                     }

                     Connection.CloseResults(rs);
                   }

                    sqlChk = null;
                    
                    // put the transient in order to save the new serialnumber into the tracking equipment table (only if the doc has it)
                    if (this.Details[i].get_Equipment() != null)
                    {
                        this.Details[i].get_Equipment().SerialNumber = this.Details[i].TempSerialNumber;
                    }
            }

			// Costs can change until the doc saves. Recalc now
			this.Details[i].PopulateCosts(_bIsReversal);

			// The header's Total and UnVouchered are the sum of the line amounts after costs are
			// recalculated.
			cTotal = cTotal + this.Details[i].Amount;
		}

    // A receipt number that still holds the next-number key is replaced from the document counter,
    // retrying until no POReceipts row has that number.
    if (Consts.IsNextRegCounterKey(this.ReceiptNumber))
    {
         bFrontOrder = true;

			   // Loop until an unique receipt number
         SQLString sqlChk = new SQLString();

         sqlChk.Append(" SELECT 1 ");
         sqlChk.Append(" FROM POReceipts ");
         sqlChk.Append(" WHERE ReceiptNumber = [@ReceiptNumber]");

         while (bFrontOrder)
         {
           this.ReceiptNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.DOCUMENTS, CoConstDocNum.DOCNUMTYPE_RECEIPT);
           sqlChk.ResetParams();
           sqlChk.addString("@ReceiptNumber", this.ReceiptNumber);
           
           if (!Connection.ExecuteSQLStringWithRs(sqlChk, out rs) ) 
           {
              bFrontOrder = false;
           }

           Connection.CloseResults(rs);
         }

         sqlChk = null;
    }

    //---------------
    // POReceipts
    //---------------
    lDocID = (int)Core.GetCounter("POReceipts", "ReceiptID");

    // lDocID is the new ReceiptID and is the key of every line, bin and cost row written below.
    sql = new SQLStatement();
    sql.Reset("POReceipts");
    sql.addInt("ReceiptID", lDocID); 
	sql.addInt("TransactionTypeID", this._lTransactionTypeID);
	// The base type comes from the mode through GetBaseTypeID, not from the BaseTypeID property.
	sql.addInt("BaseTypeID", GetBaseTypeID());
    sql.addString("ReceiptNumber", this.ReceiptNumber);
    sql.addInt("VendorID", this.VendorID);
    sql.addZNInt("JobID", this.JobID);
    sql.addDate("Date", TransDate);
    sql.addInt("DatePeriod", this.DatePeriod);
    sql.addInt("Period", this.Period);
    if (_bIsReversal)
    {
      // A reversal's description starts with the reversed receipt's number and is cut to 255
      // characters. Example: receipt R1 with the description 'Dock' is saved as '[Reversal:R1]
      // Dock'.
      sql.addString("Description", ("[Reversal:" + _strReversalReceiptNumber + "]  " + this.Description).Substring(0, Math.Min( ("[Reversal:"+ _strReversalReceiptNumber+"]  " + this.Description).Length, 255)));
		}
    else
    {
      sql.addString("Description", this.Description);
    }
    sql.addString("Remarks", this.Remarks);
    sql.addCurrency("Total", cTotal);
    // UnVouchered starts out equal to Total.
    sql.addCurrency("UnVouchered", cTotal);
    sql.addZNInt("NoteID", this.NoteID);
    sql.addInt("NoteFlag", this.NoteFlag);
    sql.addBool("Reversal", _bIsReversal);
    sql.addString("CreatorID", DG.Environment.Common.AppUserName);
    sql.addString("UpdatorID", DG.Environment.Common.AppUserName);
    Connection.ExecuteStatement(sql, SQLStatement.StatementType.INSERT);

    // -------------
    // POReceiptDetails
    // -------------
    for (int i = 0; i < this.Details.Count; i++)
    {
        sql.Reset("POReceiptDetails");
        sql.addInt("ReceiptID", lDocID); 
        // DetailID is the line's one-based position in Details, and its bin and cost rows use the
        // same value.
        sql.addInt("DetailID", (i + 1));
        sql.addZNInt("POID", this.Details[i].POID);
        sql.addZNInt("PODetailID", this.Details[i].PODetailID);
        sql.addZNInt("POOrderDetailID", this.Details[i].POOrderDetailID);
        sql.addBool("IsReturn", this.Details[i].IsReturn);
        sql.addBool("IsRTVReturn", this.Details[i].IsRTVReturn);
        sql.addZNInt("ItemID", this.Details[i].ItemID);
        sql.addString("SerialNumber", this.Details[i].TempSerialNumber);
        sql.addString("Description", this.Details[i].Description);
        sql.addDouble("Quantity", this.Details[i].Quantity);
        if (_bIsReversal)
        {
          //Note: Quantity added to Reversal Quantities as well
          sql.addDouble("QuantityReversed", this.Details[i].Quantity);
        }
        sql.addInt("StockTypeID", this.Details[i].StockTypeID);
        sql.addString("UM", this.Details[i].UM);
        sql.addDouble("ConvFactor", this.Details[i].ConvFactor);
        sql.addCurrency("Price", this.Details[i].Price);
        sql.addCurrency("Amount", this.Details[i].Amount);
        sql.addCurrency("PurchaseAmount", this.Details[i].Amount);
        sql.addCurrency("UnVouchered", this.Details[i].Amount);
        sql.addDouble("Discount", this.Details[i].Discount);
        sql.addCurrency("Freight", this.Details[i].Freight);
        sql.addBool("Stocked", this.Details[i].Stocked);
        sql.addInt("PurchaseGLID", this.Details[i].PurchaseGLID);
        sql.addZNInt("PurchaseDeptID", this.Details[i].PurchaseDeptID);
        sql.addZNInt("AdjGLID", this.Details[i].AdjGLID);
        sql.addZNInt("AdjDeptID", this.Details[i].AdjDeptID);
        sql.addInt("GLID", this.Details[i].GLID);
        sql.addZNInt("DeptID", this.Details[i].DeptID);
				sql.addZNString("LineNumber", this.Details[i].LineNumber);
        sql.addZNInt("ParentKitID", this.Details[i].ParentKitID);
				sql.addCurrency("DisplayPrice", this.Details[i].DisplayPrice);
        sql.addZNDouble("KitComponentQuantity", this.Details[i].KitComponentQuantity);
        sql.addZNDouble("KitComponentWeighting", this.Details[i].KitComponentWeighting);
        // A kit line with no DetailID writes TrackKitDiscount from the registry rule; other lines
        // do not write that column.
        if (this.Details[i].IsItemAKit && this.Details[i].DetailID == 0)
        {
          sql.addBool("TrackKitDiscount", Core.GetRegValueEZBool(Core.REG_SUBKEY_ENUM.CUSTOMBUSRULES, "EnabledNonInventoryKitTrackingPurchasing"));
        }

        //Divisional-Branching: save the branch and division to the POReceiptDetails table
        if (!Details[i].Stocked)
        {
          // Only non-stocked lines save the branch, division and balance sheet group columns.
          sql.addInt("PurchaseBranchID", this.Details[i].PurchaseBranchID);
          sql.addInt("PurchaseDivisionID", this.Details[i].PurchaseDivisionID);
          sql.addInt("PurchaseBalanceSheetGroupID", this.Details[i].PurchaseBalanceSheetGroupID);
          sql.addInt("BranchID", this.Details[i].BranchID);
          sql.addInt("DivisionID", this.Details[i].DivisionID);
          sql.addInt("BalanceSheetGroupID", this.Details[i].BalanceSheetGroupID);
            
		  sql.addInt("AdjBranchID", this.Details[i].AdjBranchID);
          sql.addInt("AdjDivisionID", this.Details[i].AdjDivisionID);
          sql.addInt("AdjBalanceSheetGroupID", this.Details[i].AdjBalanceSheetGroupID);
        }

        sql.addDouble("Ordered", this.Details[i].Ordered);
        sql.addDouble("BackOrdered", this.Details[i].BackOrdered);
        sql.addDouble("Canceled", this.Details[i].Canceled);
				sql.addBool("UpdateVendorCost", this.Details[i].UpdateVendorCost);
				// For a reversal line this points to the receipt line being reversed.
				sql.addZNInt("AppliedPOReceiptDetailID", this.Details[i].AppliedPOReceiptDetailID);
        sql.addString("CreatorID", DG.Environment.Common.AppUserName);
        sql.addString("UpdatorID", DG.Environment.Common.AppUserName);
        Connection.ExecuteStatement(sql, SQLStatement.StatementType.INSERT);

        // -------------
        // POReceiptDetailBins
        // -------------
        for (int j = 0; j < this.Details[i].Bins.Count; j++)
        {
          //IF Quantity related fields are zero, then we don't need to save the row.
          if (!( (Details[i].Bins[j].Quantity == 0) 
            && (Details[i].Bins[j].CanceledQty == 0))){



            // A bin row is written unless both its quantity and its canceled quantity are zero.
            sql.Reset("POReceiptDetailBins");
            sql.addInt("ReceiptID", lDocID); 
            sql.addInt("DetailID", (i + 1));
            sql.addInt("WarehouseID", this.Details[i].Bins[j].WarehouseID);
            sql.addInt("BinID", this.Details[i].Bins[j].BinID);
            sql.addDouble("Quantity", this.Details[i].Bins[j].Quantity);
            sql.addBool("IsReturn", this.Details[i].IsReturn);
        		sql.addBool("IsRTVReturn", this.Details[i].IsRTVReturn);
        		if (_bIsReversal)
        		{
        			//Note: Quantity added to Reversal Quantities as well
        			sql.addDouble("QuantityReversed", this.Details[i].Bins[j].Quantity);
        		}

            sql.addDouble("ConvFactor", this.Details[i].Bins[j].ConvFactor);
            sql.addDouble("Canceled", this.Details[i].Bins[j].CanceledQty);
            //RTVs need the same ability to relate their bins back to POR
            sql.addZNInt("PODetailBinID", this.Details[i].Bins[j].SourceDetailBinID);
            sql.addZNInt("SOID", this.Details[i].Bins[j].SOID);
            sql.addZNInt("SODetailBinID", this.Details[i].Bins[j].SODetailBinID);
            sql.addZNInt("CallID", this.Details[i].Bins[j].CallID);
            sql.addZNInt("CallMaterialBinID", this.Details[i].Bins[j].CallMaterialBinID);
            sql.addZNInt("RequestID", this.Details[i].Bins[j].RequestID);
            sql.addZNInt("RequestDetailID", this.Details[i].Bins[j].RequestDetailID);
            sql.addString("LinkedTransactionNumber", this.Details[i].Bins[j].LinkedTransactionNumber);
            sql.addZNInt("AppliedReceiptDetailBinID", this.Details[i].Bins[j].AppliedReceiptDetailBinID);
            sql.addZNInt("OrigReceiptDetailBinID", this.Details[i].Bins[j].OrigReceiptDetailBinID);
            sql.addString("Notes", this.Details[i].Bins[j].Notes);
            sql.addString("CreatorID", DG.Environment.Common.AppUserName);
            sql.addString("UpdatorID", DG.Environment.Common.AppUserName);
            Connection.ExecuteStatement(sql, SQLStatement.StatementType.INSERT);
          }
        }

        // -------------
        // POReceiptDetailCosts
        // -------------
        for (int j = 0; j < this.Details[i].Costs.Count; j++)
        {
          // Every cost row of the line is written under the receipt and the one-based line number,
          // with its own branch, division and group fields.
          sql.Reset("POReceiptDetailCosts");
          sql.addInt("ReceiptID", lDocID); 
          sql.addInt("DetailID", (i + 1));
          sql.addInt("ItemID", this.Details[i].Costs[j].ItemID);
          sql.addString("SerialNumber", this.Details[i].Costs[j].SerialNumber);
          sql.addInt("WarehouseID", this.Details[i].Costs[j].WarehouseID);
          sql.addInt("BinID", this.Details[i].Costs[j].BinID);
          sql.addInt("StockTypeID", this.Details[i].Costs[j].StockTypeID);
		  sql.addInt("BranchID", this.Details[i].Costs[j].BranchID);
		  sql.addInt("DivisionID", this.Details[i].Costs[j].DivisionID);
		  sql.addInt("BalanceSheetGroupID", this.Details[i].Costs[j].BalanceSheetGroupID);
		  sql.addZNInt("IntercompanyGLID", this.Details[i].Costs[j].IntercompanyGLID);
		  sql.addInt("PurchaseBranchID", this.Details[i].Costs[j].PurchaseBranchID);
		  sql.addInt("PurchaseDivisionID", this.Details[i].Costs[j].PurchaseDivisionID);
		  sql.addInt("PurchaseBalanceSheetGroupID", this.Details[i].Costs[j].PurchaseBalanceSheetGroupID);
		  sql.addZNInt("PurchaseIntercompanyGLID", this.Details[i].Costs[j].PurchaseIntercompanyGLID);

          sql.addInt("AdjBranchID", this.Details[i].Costs[j].AdjBranchID);
          sql.addInt("AdjDivisionID", this.Details[i].Costs[j].AdjDivisionID);
          sql.addInt("AdjBalanceSheetGroupID", this.Details[i].Costs[j].AdjBalanceSheetGroupID);
		  sql.addZNInt("AppliedReceiptDetailCostID", this.Details[i].Costs[j].AppliedReceiptDetailCostID);

          sql.addDouble("Quantity", this.Details[i].Costs[j].Quantity);
          sql.addCurrency("Amount", this.Details[i].Costs[j].Amount);
          sql.addCurrency("UnVouchered", this.Details[i].Costs[j].Amount);
          sql.addString("CreatorID", DG.Environment.Common.AppUserName);
          sql.addString("UpdatorID", DG.Environment.Common.AppUserName);
          Connection.ExecuteStatement(sql, SQLStatement.StatementType.INSERT);
        }

        // Shipment links that CreateShipmentLinks built for RTV lines are saved against the new
        // receipt and the one-based line.
        if (Details[i].SourceDetailLinksExist())
        {
          for (int j = 0; j <= (Details[i].SourceDetailLinks.Count - 1); j++)
          {
            Details[i].SourceDetailLinks[j].Save(lDocID, i + 1);
          }
        }
      }

      // Post the receipt through the stored procedure
      cmd.SetProcedure("PO_PostReceipt");
      // The posting procedure runs inside the transaction after all rows exist, so a failure there
      // leaves the flag set and the finally block rolls the inserts back.
      cmd.AddInt("@vi_ReceiptID", lDocID);

        Connection.ExecuteCommand(cmd);
        cmd = null;

      // ----------------------------------------------
      // SAVE THE TRACKING EQUIPMENT IF TRACKING IS ENABLED
			if (_objTrEquipments != null && _objTrEquipments.Count > 0)
      {
			// the equipment history tracking directly accesses the database tables we saved to above
			// and therefore needs to be after the save
			CoDBUtilities.EquipmentHistoryTracking_Save(ref _objTrEquipments, this.TransDate, this.ReceiptNumber, this.Period, this.TransactionTypeID, this.Details[0].PONumber, lDocID);
      }

      // CommitTrans takes the flag by reference. The finally block rolls back whenever the flag is
      // still set on the way out, which happens when any earlier step throws.
      Connection.CommitTrans("CoPOReceipt.Save", ref boolTransBegan);
    }
    finally
    {
      // always clean up the transaction.
      if (boolTransBegan)
      {
        Connection.RollbackTrans("CoPOReceipt.Save", boolTransBegan);
      }
    }
    // ------------------------------------------------
    // EXECUTE THE POSTING ROUTINE TO THE INVENTORY
    cmd = new Command();
    // Runs after commit and outside the transaction, so a failure here leaves the receipt saved
    // and passes the exception to the caller.
    cmd.SetProcedure("IC_PostTransactionLinks");
    cmd.AddInt("@vi_ReceiptID", lDocID);
    cmd.AddInt("@vi_TransferID", -1);

    Connection.ExecuteCommand(cmd);
    cmd = null;

    // The delayed final post is keyed by the transaction type, which may have been narrowed above.
    CoDBUtilities.ExecuteDelayedTransactionFinalPost( this.TransactionTypeID );

    return lDocID;
	}
    #endregion

        /// <summary>
        /// Sets the list to null so the next TrackingEquipments access rebuilds it; Validate calls
        /// this before reading the list.
        /// </summary>
        public void ClearTrackingEquipments()
        {
            _objTrEquipments = null;
        }
        /// <summary>
        /// Builds the tracking list only when equipment tracking is on, and otherwise leaves the
        /// field null. Each serialized line with equipment adds one entry holding its zero-based
        /// line index and quantity.
        /// </summary>
        private void LoadTrackingEquipments()
        {
            CoSCTrackingEquipment trEquipment = null;
            CoSCEquipment equipment = null;

            if (CoDBUtilities.ClientRegistry.EquipmentTrackingEnabled)
            {
                _objTrEquipments = new CoSCTrackingEquipments();

                for (int i = 0; i <= (Details.Count - 1); i++)
                {
                    if (Details[i].Serialized)
                    {
                        equipment = Details[i].get_Equipment();

                        if (equipment != null)
                        {
                            trEquipment = _objTrEquipments.Create();

                            trEquipment.Equipment = equipment;
                            trEquipment.TrackingTransDetailID = i;
                            trEquipment.Quantity = Details[i].Quantity;
                            // The branch comes from the line's first bin, so a tracked line needs
                            // at least one bin.
                            trEquipment.TransBranchID = this.Details[i].Bins[0].BranchID;

                            _objTrEquipments.Add(trEquipment);

                            trEquipment = null;
                        }

                        equipment = null;
                    }
                }
            }
        }

		/// <summary>
		/// Fills SourceDetailLinks for RTV return lines and leaves other lines as they are. A
		/// reversal reloads the links of the line it reverses and negates their received
		/// quantities. Otherwise the links are rebuilt from open shipment details, per line for
		/// non-stocked lines and per bin for stocked ones.
		/// </summary>
		public void CreateShipmentLinks()
		{
			int i = 0;
			int j = 0;

			CoICDetailBin oBin = null;
			Results rs = null;
			SQLString sec_sql = null;
			double dblQtyLeftOver = 0;
			double dblShipmentQty = 0;
			CoPOReceiptDetailShipmentLink newShipmentLink = null;

			for (i = 0; i < Details.Count; ++i)
			{
				if (Details[i].IsRTVReturn)
				{
					// The reversal's AppliedReceiptID and AppliedReceiptDetailID, set by
					// LoadFromReceipt, name the line whose links are loaded.
					if (_bIsReversal)
					{
						// Reverse all existing shipment links
						Details[i].SourceDetailLinks.Load(Details[i].AppliedReceiptID, Details[i].AppliedReceiptDetailID);

						for (j = 0; j < Details[i].SourceDetailLinks.Count; ++j)
						{
							Details[i].SourceDetailLinks[j].QuantityReceived = -Details[i].SourceDetailLinks[j].QuantityReceived;
						}
					}
					else
					{
						// Starts from the whole line quantity; for stocked lines it is reset for
						// each bin below.
						dblQtyLeftOver = Details[i].Quantity;
						sec_sql = new SQLString();

						// Clear all existing links, they are rebuilt from the eligible shipment details
						Details[i].SourceDetailLinks.Clear();

						// Create new links automatically from eligible related shipment details
						if (!Details[i].Stocked)
						{
							sec_sql.Reset();
							// Picks shipment details of the same PO line that still have quantity
							// neither received nor reversed.
							sec_sql.Append("SELECT * FROM POShipmentDetails ");
							sec_sql.Append(" WHERE POOrderDetailID = [@POOrderDetailID] ");
							sec_sql.Append("   AND Quantity <> (QuantityReceived + QuantityReversed)");
							sec_sql.addInt("@POOrderDetailID", Details[i].POOrderDetailID);

							if (Connection.ExecuteSQLStringWithRs(sec_sql, out rs))
							{
								while (rs.HasMoreRecords())
								{
									if (dblQtyLeftOver != 0)
									{
										newShipmentLink = new CoPOReceiptDetailShipmentLink();
										newShipmentLink.POShipmentDetailID = rs.FieldValueInt("POShipmentDetailID");

										// Each shipment gets the smaller of what it still has open
										// and what is left. Example: a line of 5 against open
										// shipments of 3 and 4 links 3 and then 2, and any further
										// shipments are skipped once nothing is left.
										dblShipmentQty = (
											rs.FieldValueDouble("Quantity") -
											rs.FieldValueDouble("QuantityReceived") -
											rs.FieldValueDouble("QuantityReversed")
											);

										if (dblQtyLeftOver > dblShipmentQty)
										{
											newShipmentLink.QuantityReceived = dblShipmentQty;
										}
										else
										{
											newShipmentLink.QuantityReceived = dblQtyLeftOver;
										}

										dblQtyLeftOver -= newShipmentLink.QuantityReceived;

										Details[i].SourceDetailLinks.Add(newShipmentLink);
										newShipmentLink = null;
									}
									rs.MoveNext();
								}
							}
							Connection.CloseResults(rs);
						}
						else
						{
							// Stocked lines link bin by bin, each bin drawing only on shipment
							// bins that came from its own PO bin.
							for (j = 0; j < Details[i].Bins.Count; ++j)
							{
								oBin = Details[i].Bins[j];

								// While there is still quantity left on this bin
								dblQtyLeftOver = oBin.Quantity;

								sec_sql.Reset();
								// Returns the open shipment bins for this PO bin; the join to
								// POShipmentDetails supplies the shipment detail id for the link.
								sec_sql.Append("SELECT sdb.*, sd.POShipmentDetailID FROM POShipmentDetailBins sdb ");
								sec_sql.Append(" INNER JOIN POShipmentDetails sd ON sdb.ShipmentID = sd.ShipmentID ");
								sec_sql.Append(" AnD sdb.DetailID = sd.DetailID ");
								sec_sql.Append(" WHERE PODetailBinID = [@PODetailBinID] ");
								sec_sql.Append("   AND sdb.Quantity <> (sdb.QuantityReceived + sdb.QuantityReversed)");
								sec_sql.addInt("@PODetailBinID", oBin.SourceDetailBinID);

								if (Connection.ExecuteSQLStringWithRs(sec_sql, out rs))
								{
									while (rs.HasMoreRecords())
									{
										if (dblQtyLeftOver != 0)
										{
											newShipmentLink = new CoPOReceiptDetailShipmentLink();
											newShipmentLink.POShipmentDetailID = rs.FieldValueInt("POShipmentDetailID");
											newShipmentLink.POShipmentDetailBinID = rs.FieldValueInt("POShipmentDetailBinID");

											dblShipmentQty = (
												rs.FieldValueDouble("Quantity") -
												rs.FieldValueDouble("QuantityReceived") -
												rs.FieldValueDouble("QuantityReversed")
												);

											// Hands out quantity the same way as the non-stocked
											// case, limited to the current bin's quantity.
											if (dblQtyLeftOver > dblShipmentQty)
											{
												newShipmentLink.QuantityReceived = dblShipmentQty;
											}
											else
											{
												newShipmentLink.QuantityReceived = dblQtyLeftOver;
											}

											dblQtyLeftOver -= newShipmentLink.QuantityReceived;

											Details[i].SourceDetailLinks.Add(newShipmentLink);
											newShipmentLink = null;
										}
										rs.MoveNext();
									}
								}
								Connection.CloseResults(rs);

								oBin = null;
							}
						}
					}
				}
			}
		}

        /// <summary>
        /// Returns the next available LineNumber for use as part of the automatic caculation.
        /// </summary>
        /// <returns>a valid int for use in the receipts detail's line number column</returns>
        public string GetNextLineNumber()
        {
            // Takes the highest whole-number line number and adds one, ignoring numbers that
            // contain a decimal point or do not parse. Example: '1', '2', '2.1' and '5' give '6',
            // and no lines give '1'.
            int lineCounter = 0;
            for (int i = 0; i < Details.Count; i++)
            {
                //do not count decimal numbers
                if (!Details[i].LineNumber.Contains(".") )
                {    
                  int enteredLineNumber;
                  if (int.TryParse(Details[i].LineNumber, out enteredLineNumber))
                    lineCounter = Math.Max(lineCounter, enteredLineNumber);
                }
            }
            lineCounter++;

            return lineCounter.ToString();
        }

		//--------------------------------------------------------
		//	calcKittingQuantities - Recalculates the quantities of
		//  a kit and its components after one line has changed.
		//--------------------------------------------------------
		public bool calcKittingQuantities(int DetailID, out List<int> RowsToUpdate)
		{
			// DetailID is an index into Details, not a database id. The method returns true only
			// when a component without a serial changed the kit's quantity; RowsToUpdate collects
			// the indexes of recalculated lines.
			bool updateLoadedDocument = false;

			CoPOReceiptDetail det = null;
			bool nonSerializedKitComponentsExist = false;
			CoPOReceiptDetail nonSerializedKitComponent = null;
			RowsToUpdate = new List<int>();

			// An invalid index returns false with an empty list.
			if (DetailID == Consts.INDEX_INVALID) return updateLoadedDocument;

			CoPOReceiptDetail orgChanged = Details[DetailID];

			// When the kit line itself changed, its components are recalculated from it.
			if (orgChanged.IsItemAKit)
			{
				for (int i = 0; i < Details.Count; i++)
				{
					det = Details[i];
					// Non-serialized components follow the kit here; serialized components and
					// other lines go to the else branch.
					if (det.ParentKitID == orgChanged.PODetailID && (!det.Serialized))
					{
						// Calculate new qty for the row.
						double qtyToBeReceived = 0;
						double availableForReceipt = 0;

						// Reversals leave non-serialized component quantities unchanged and do not
						// add their rows.
						if (_bIsReversal == false)
						{
							if (orgChanged.IsReturn == false)
							{
								// quantity = kit quantity * component amount.
								qtyToBeReceived = orgChanged.Quantity * det.KitComponentQuantity;
								// A receipt takes the smaller of kit quantity times component
								// quantity and what the PO still has open. Example: a kit of 2
								// with 3 per kit wants 6; with 10 ordered, 2 canceled and 4
								// received, 4 are open, so 4 is used.
								availableForReceipt = Order.Details[(int)det.PODetailIndex].Quantity
									- Order.Details[(int)det.PODetailIndex].Canceled
									- Order.Details[(int)det.PODetailIndex].Received;
								det.Quantity = Math.Min(qtyToBeReceived, availableForReceipt);
							}
							else
							{
								if (orgChanged.IsReturn == true)
								{
									// A return takes the larger of the two, which for negative
									// quantities is the one closer to zero. Example: -6 wanted
									// against -4 open gives -4.
									qtyToBeReceived = orgChanged.Quantity * det.KitComponentQuantity;
									availableForReceipt = Order.Details[(int)det.PODetailIndex].Quantity
										- Order.Details[(int)det.PODetailIndex].Canceled
										- Order.Details[(int)det.PODetailIndex].Received;
									det.Quantity = Math.Max(qtyToBeReceived, availableForReceipt);
								}
							}

							// The PO detail's QtyToBeReceived is replaced by the new component
							// quantity, and the line's bins are redistributed for it.
							_Order.Details[(int)det.PODetailIndex].QtyToBeReceived = det.Quantity;

							det.Bins.CalculateBinDistributions(det.Quantity, det.ConvFactor, true, true);

							// Index for grid update
							RowsToUpdate.Add((int)i);
						}
					}
					else
					{
						if (det.ParentKitID == orgChanged.PODetailID)
						{
							// Serialized components get one unit per line
							if (det.SerialNumber != CoConstDocNum.SERIALNUMBER_MANUAL && det.SerialNumber != "")
							{
								// A component with a serial becomes one unit, or zero when the kit
								// is zero. The sign is negative when exactly one of return and
								// reversal is true; for example, a return that is not a reversal
								// gives -1.
								if (orgChanged.Quantity == 0)
								{
									det.Quantity = 0;
								}
								else
								{
									det.Quantity = (orgChanged.IsReturn ^ _bIsReversal) ? -1 : 1;
								}

								// The PO detail's total is counted again from every serialized
								// line that carries a serial.
								Order.Details[(int)det.PODetailIndex].QtyToBeReceived = GetSerializedQtyToBeReceived(det.PODetailID);
								det.Bins.CalculateBinDistributions(det.Quantity, det.ConvFactor, true, true);

								// Index for grid update
								RowsToUpdate.Add((int)i);
							}
							else
							{
								// A serialized component without a serial yet is remembered so the
								// kit is recalculated from it below; if there are several, only
								// the last one is kept.
								nonSerializedKitComponentsExist = true;
								nonSerializedKitComponent = det;
							}
						}
					}
				}
			}

			// When a component changed, or one was remembered above, the kit quantity is
			// recalculated. It starts at the kit's OrigQuantity and is limited by each sibling's
			// PO totals. kitDet is read when a sibling is reached, so the kit line must come
			// before its components in Details.
			if (orgChanged.IsItemAKitComponent || nonSerializedKitComponentsExist)
			{
				if (nonSerializedKitComponentsExist)
				{
					// The component that was found carries the kit's ID as its parent.
					orgChanged = nonSerializedKitComponent;
				}

				CoPOReceiptDetail kitDet = null;
				double parentQty = 0;

				// NOTE: orgChanged is Updated incase we have nonSerialized Kit components so 
				// always use it to get the correct parentkitID.
				for (int i = 0; i < Details.Count; i++)
				{
					if (orgChanged.ParentKitID == Details[i].PODetailID)
					{
						kitDet = Details[i];
						RowsToUpdate.Add((int)i);
						parentQty = kitDet.OrigQuantity;
					}
					else
					{
						det = Details[i];
						if (orgChanged.ParentKitID == det.ParentKitID)
						{
							// Receipts take the minimum over the components, RTV kits take the
							// maximum rounded up, and reversals keep OrigQuantity.
							if (_bIsReversal == false)
							{
								if (kitDet.IsReturn == false)
								{
									// Counts how many full kits a component supports: its PO
									// QtyToBeReceived plus Received, minus what the kit already
									// received times the per-kit quantity, divided by the per-kit
									// quantity and rounded down. Example: OrigQuantity 5, 7 to
									// receive, 0 received and 3 per kit give floor(7/3) = 2, so
									// the kit becomes 2.
									parentQty = Math.Min(parentQty, Math.Floor((
										Order.Details[(int)det.PODetailIndex].QtyToBeReceived
										+ Order.Details[(int)det.PODetailIndex].Received
										- (kitDet.Received * Order.Details[(int)det.PODetailIndex].KitComponentQuantity))
										/ Order.Details[(int)det.PODetailIndex].KitComponentQuantity));
								}
								else
								{
									// Kit is a RTV
									parentQty = Math.Max(parentQty, Math.Ceiling((
										Order.Details[(int)det.PODetailIndex].QtyToBeReceived
										+ Order.Details[(int)det.PODetailIndex].Received
										- (kitDet.Received * Order.Details[(int)det.PODetailIndex].KitComponentQuantity))
										/ Order.Details[(int)det.PODetailIndex].KitComponentQuantity));
								}
							}
						}
					}
				}

				// The caller is told to refresh only when a remembered component changed the kit
				// quantity.
				if (nonSerializedKitComponentsExist && kitDet.Quantity != parentQty)
				{
					updateLoadedDocument = true;
				}

				// In this branch the kit's quantity is always overwritten with the result.
				kitDet.Quantity = parentQty;
			}

			return updateLoadedDocument;
		}

		//--------------------------------------------------------
		//	GetSerializedQtyToBeReceived - Sums the quantities of
		//  the serialized lines with a serial number for a PO detail.
		//--------------------------------------------------------
		public double GetSerializedQtyToBeReceived(int PODetailID)
		{
			// Lines still holding the manual marker or no serial are left out, and return lines
			// add their -1. Example: three one-unit lines, one still manual, give 2.
			double total = (double)0;
			CoPOReceiptDetail det = null;

			for (int i = 0; i < Details.Count; i++)
			{
				det = Details[i];
				if (det.PODetailID == PODetailID && det.Serialized == true
					&& det.SerialNumber != "" && det.SerialNumber != CoConstDocNum.SERIALNUMBER_MANUAL)
				{
					total += det.Quantity;
				}
			}

			return total;
		}

	}
}
