/*
 * Models one line of a purchase order receipt or return, along with collections of such lines, the
 * per-bin cost rows built from a line, and the links from a line to PO shipment details.
 * CoPOReceiptDetail holds quantities, price and GL routing for the line. PopulateCosts turns the
 * line's warehouse bin distribution into cost rows whose amounts add up to the line amount, and
 * Validate checks serial numbers and bin totals. Serialized lines fetch linked equipment lazily
 * and cache it; the SerialNumber setter keeps the cached object in step, and ClearEquipment
 * releases it. Shipment links are read from and inserted into the POReceiptDetailShipmentLinks
 * table one row per link.
 */
using DG.DB;
using DG.Resources;
using DG.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using static DG.DB.Utils.Basic;
using static DG.DB.Utils.Core;
using static DG.Utils.Numeric;

namespace DG.EA.BL
{
    /// <summary>
    /// Receipt line that uses Quantity, Price, Discount, Freight, ConvFactor and ItemID from its
    /// base class. PopulateCosts and Validate both walk Bins, so the bin distribution must be
    /// filled before either is called.
    /// </summary>
    [ProgId("CoPOReceiptDetail_NET.CoPOReceiptDetail")]
    public class CoPOReceiptDetail : CoItemDetailBase, IEHTrackingTransDetail
    {
        const string ME_NAME = "CoPOReceiptDetail";
        public int POID { get; set; }
        public int POBranchID { get; set; }
        public int PODetailID { get; set; }
        public int POOrderDetailID { get; set; }
        public int PODetailIndex { get; set; }
        public bool IsReturn { get; set; }
        public bool Serialized { get; set; }
        public bool AutoSerialize { get; set; }
        public int PurchaseGLID { get; set; }
        public int PurchaseDeptID { get; set; }
        public int PurchaseBranchID { get; set; }
        public int AdjGLID { get; set; }
        public int AdjDeptID { get; set; }
        public double Ordered { get; set; }
        public double OrigOrder { get; set; }
        public double OrigCanceled { get; set; }
        public bool AllocateSerialNumber { get; set; }
        public int AppliedPOReceiptDetailID { get; set; }
        public int AppliedReceiptID { get; set; }
        public int AppliedReceiptDetailID { get; set; }
        public CoPOReceiptDetailCosts Costs { get; set; }
        public double OrigQuantity { get; set; }
        public double Scanned { get; set; }
        public bool ClosedItem { get; set; }
        public bool PORevised { get; set; }
        public bool UpdateVendorCost { get; set; }
        /// <summary>
        /// Overrides the base Bins with this class's own field, so the distribution read by
        /// PopulateCosts and Validate lives here; assigning a new value replaces the whole list.
        /// </summary>
        public override CoICDetailBins Bins { get => _objBins; set => _objBins = value; }
        public string PONumber { get; set; } = string.Empty;
        public string Item { get; set; } = string.Empty;
        /// <summary>
        /// Derived only from the sign of OrigOrder: zero or positive reads as Receive and negative
        /// as Return, whatever IsReturn holds.
        /// </summary>
        public string LineType { get => (OrigOrder >= 0 ? "Receive" : "Return"); }
        public double QuantityReversed { get => _dblQuantityReversed; set => _dblQuantityReversed = value; }
        public string TempSerialNumber { get; set; } = string.Empty;
        private string _sSerialNumber = string.Empty;
        /// <summary>
        /// Setting the serial also writes it to the cached equipment object when one has been
        /// fetched, so the two stay equal; the setter never triggers a lookup itself.
        /// </summary>
        public override string SerialNumber
        {
            get => _sSerialNumber;
            set
            {
                _sSerialNumber = value;
                if (_oSCEquipment != null)
                    _oSCEquipment.SerialNumber = value;
            }
        }
        /// <summary>
        /// Picks the serial-tracking entry type from the sign of Quantity and the RTV flag. Zero or
        /// positive quantity gives RTV, InboundFromVendor when AllocateSerialNumber is set, or
        /// otherwise InboundFromVendorToInventory. A negative quantity gives RTVReverse or
        /// SupplierReturn. get_Equipment passes this value to its lookup.
        /// </summary>
        public int Serialized_EntryTypeID
        {
            get
            {
                if (Quantity >= 0)
                {
                    if (IsRTVReturn)
                        return (int)CoEntryType.RTV;
                    if (AllocateSerialNumber)
                        return (int)CoEntryType.InboundFromVendor;
                    return (int)CoEntryType.InboundFromVendorToInventory;
                }
                if (IsRTVReturn)
                    return (int)CoEntryType.RTVReverse;
                return (int)CoEntryType.SupplierReturn;
            }
        }
        public string ScannedSerial { get; set; } = string.Empty;
        public string MFGNumber { get; set; } = string.Empty;
        public string OEMNumber { get; set; } = string.Empty;
        /// <summary>
        /// Initialised at construction, so Bins is never null unless a caller assigns null.
        /// </summary>
        CoICDetailBins _objBins = new CoICDetailBins();
        protected CoPOReceiptDetailShipmentLinks _objSourceDetailLinks;
        public int PurchaseDivisionID { get; set; } = IDNull;
        public int PurchaseBalanceSheetGroupID { get; set; } = IDNull;
        public int AdjBranchID { get; set; } = IDNull;
        public int AdjDivisionID { get; set; } = IDNull;
        public int AdjBalanceSheetGroupID { get; set; } = IDNull;
        double _dblQuantityReversed;
        /// <summary>
        /// Equipment cache and the flag that is passed by reference into SC_GetLinkedEquipment;
        /// ClearEquipment resets both together.
        /// </summary>
        CoSCEquipment _oSCEquipment = null;
        bool _bFirstEquipCalled = false;
        /// <summary>
        /// Returns the cached equipment and performs a lookup through
        /// SCLibrary.SC_GetLinkedEquipment (by item, entry type and serial) only while the cache is
        /// empty. A posting call sets the flag before any lookup. Once an object is cached, later
        /// calls skip the lookup and leave the flag as it stands.
        /// </summary>
        public CoSCEquipment get_Equipment(bool bPosting)
        {
            if (bPosting) _bFirstEquipCalled = true;
            if (_oSCEquipment == null)
            {
                SCLibrary.SC_GetLinkedEquipment(ItemID, Serialized_EntryTypeID,
                    ref _bFirstEquipCalled, ref _oSCEquipment, SerialNumber);
            }
            return _oSCEquipment;
        }
        /// <summary>
        /// Non-posting shortcut; the flag is not forced to true.
        /// </summary>
        public CoSCEquipment get_Equipment() {
            return get_Equipment(false);
        }
        public override string UM {
            get => _strUM;
            set
            {
                //Attempt to mimic effects of SQL nvarchar(4) truncation.
                _strUM = value.Substring(0, Math.Min(value.Length, 4));
            }
        }
        /// <summary>
        /// Created empty on first read. SourceDetailLinksExist tests for the links without creating
        /// them.
        /// </summary>
        public CoPOReceiptDetailShipmentLinks SourceDetailLinks
        {
            get
            {
                if (_objSourceDetailLinks == null)
                    _objSourceDetailLinks = new CoPOReceiptDetailShipmentLinks();
                return _objSourceDetailLinks;
            }
        }
        internal void Init()
        {
        }
        /// <summary>
        /// Clears the cached equipment and drops it, then resets the flag, so the next
        /// get_Equipment call performs a fresh lookup.
        /// </summary>
        public void ClearEquipment() {
            if (_oSCEquipment != null) {
                _oSCEquipment.Clear();
            }
            _oSCEquipment = null;
            _bFirstEquipCalled = false;
        }
        /// <summary>
        /// Runs ClearEquipment when the garbage collector finalises the line, at no set time.
        /// </summary>
        ~CoPOReceiptDetail()
        {
            ClearEquipment();
        }
        public bool SourceDetailLinksExist()
        {
            return (_objSourceDetailLinks != null);
        }
        /// <summary>
        /// Rebuilds Costs from scratch in three passes. First it merges bins into one row per
        /// warehouse and bin. Next it spreads the rounded line Amount over those rows, and it also
        /// sets Amount on the line itself. Last it splits one unit off any unserialized row whose
        /// amount cannot be written as a unit cost at rd decimals. When bIsReversal is true and
        /// AppliedPOReceiptDetailID is set, each row is also linked to a cost row of the applied
        /// receipt detail.
        /// </summary>
        public void PopulateCosts(bool bIsReversal)
        {
            int i;
            CoPOReceiptDetailCost objDetailCost = null;
            Boolean blnFound = false;
            currency AmountToAllocate = 0;
            currency AmountAllocated = 0;
            int intDecAmt = 0;
            // Any earlier cost rows are dropped; each call starts from an empty collection.
            Costs = null;
            Costs = new CoPOReceiptDetailCosts();
            for (int j = 0; j < Bins.Count; j++)
            {
                // Bins with zero quantity are skipped and produce no cost row.
                if (Bins[j].Quantity != 0)
                {
                    // Tracks the largest precision seen across bins. Only when this stays 0 does
                    // the precision of Price decide rd below.
                    int intBinDecAmt = Numeric.GetDecimalPrecision(Bins[j].Quantity, 0, 100);
                    if (intBinDecAmt > intDecAmt)
                    {
                        intDecAmt = intBinDecAmt;
                    }
                    blnFound = false;
                    for (i = 0; i < Costs.Count; i++)
                    {
                        if (Bins[j].WarehouseID == Costs[i].WarehouseID &&
                                Bins[j].BinID == Costs[i].BinID)
                        {
                            // Quantities are converted by ConvFactor, and bins sharing a warehouse
                            // and bin are summed into one row. For example, bins of 2 and 3 in the
                            // same bin at ConvFactor 12 give one row of 60.
                            Costs[i].Quantity += Bins[j].Quantity * Bins[j].ConvFactor;
                            blnFound = true;
                            break;
                        }
                    }
                    if (!blnFound)
                    {
                        objDetailCost = new CoPOReceiptDetailCost();
                        objDetailCost.ItemID = ItemID;
                        // The third pass only splits rows whose SerialNumber is empty, so a
                        // non-empty TempSerialNumber keeps this row whole.
                        objDetailCost.SerialNumber = TempSerialNumber;
                        objDetailCost.WarehouseID = Bins[j].WarehouseID;
                        objDetailCost.BinID = Bins[j].BinID;
                        objDetailCost.StockTypeID = Bins[j].StockTypeID;
                        objDetailCost.Quantity = Bins[j].Quantity * Bins[j].ConvFactor;
                        objDetailCost.PurchaseBranchID = Bins[j].BranchID;
                        objDetailCost.PurchaseDivisionID = Bins[j].DivisionID;
                        objDetailCost.PurchaseBalanceSheetGroupID = Bins[j].BalanceSheetGroupID;
                        objDetailCost.AdjBranchID = Bins[j].BranchID;
                        objDetailCost.AdjDivisionID = Bins[j].DivisionID;
                        objDetailCost.AdjBalanceSheetGroupID = Bins[j].BalanceSheetGroupID;
                        // The row's own branch, division and group come from the bin's Orig values
                        // when those are set, and fall back to the current values otherwise; the
                        // Purchase and Adj sets always take the current values.
                        objDetailCost.BranchID = (Bins[j].OrigBranchID == IDNull) ? Bins[j].BranchID : Bins[j].OrigBranchID;
                        objDetailCost.DivisionID = (Bins[j].OrigDivisionID == IDNull) ? Bins[j].DivisionID : Bins[j].OrigDivisionID;
                        objDetailCost.BalanceSheetGroupID = (Bins[j].OrigBalanceSheetGroupID == IDNull) ? Bins[j].BalanceSheetGroupID : Bins[j].OrigBalanceSheetGroupID;
                        Costs.Add(objDetailCost);
                        objDetailCost = null;
                    }
                }
            }
            // rd is the number of decimals used for unit prices in the allocation and split
            // passes; it stays 4 unless no bin quantity needed decimals.
            int rd = 4;
            // Freight precision is measured first. When it is under 2, freight per unit is
            // measured as well, and a nonzero Discount raises the result to at least 2. The final
            // value is passed along with Price when rd is recomputed.
            int intFreightDec = Numeric.GetDecimalPrecision(Freight, 0, 4);
            if (intFreightDec < 2)
            {
                intFreightDec = Numeric.GetDecimalPrecision((double)Freight / Quantity, intFreightDec, 2);
            }
            if (intFreightDec < 2 && Discount != 0)
                intFreightDec = 2;

            if (intDecAmt == 0)
            {
                rd = Numeric.GetDecimalPrecision(Price, intFreightDec, 4);
            }
            // Quantity times Price, less the Discount fraction, plus Freight, rounded as currency.
            // For example, 10 at 2.50 with Discount 0.1 and Freight 1.00 gives 22.50 + 1.00 =
            // 23.50.
            Amount = Numeric.RoundCurrency((currency)(Quantity * (double)Price * (1 - Discount)) + Freight);

            AmountToAllocate = Amount;
            for (i = 0; i < Costs.Count; i++)
            {
                objDetailCost = Costs[i];
                // The last row takes whatever is left, so the row amounts always sum exactly to
                // Amount whatever rounding happened earlier.
                if (i == Costs.Count - 1)
                {
                    AmountAllocated = AmountToAllocate;
                }
                else
                {
                    // Every other row gets its quantity share of Amount, passed through a unit
                    // price at rd decimals and then rounded to cents. Abs makes the share take its
                    // sign from Amount. Example with Quantity 3, ConvFactor 1, Amount 10.00, rd 4
                    // and rows of 1 and 2: the first row gets 3.3333, a unit price of 3.3333 and
                    // 3.33 allocated, and the last row takes 6.67.
                    currency AmtToAlloc = (currency)System.Math.Round(Math.Abs(objDetailCost.Quantity / (Quantity * ConvFactor)) * (double)Amount, rd);
                    currency newPrice = (currency)Math.Round((double)AmtToAlloc / Costs[i].Quantity, rd);
                    AmountAllocated = (currency)System.Math.Round(Costs[i].Quantity * (double)newPrice, 2);
                }
                AmountToAllocate -= AmountAllocated;
                objDetailCost.Amount = AmountAllocated;

                // Rows whose own balance sheet group differs from the purchase group need
                // intercompany accounts; rows in the same group keep IDNull.
                if (objDetailCost.BalanceSheetGroupID != objDetailCost.PurchaseBalanceSheetGroupID)
                {
                    int intARIntercompanyGLID = IDNull;
                    int intAPIntercompanyGLID = IDNull;

                    // The sign of the amount is passed as the first argument. The returned AR
                    // account goes to IntercompanyGLID and the AP account goes to
                    // PurchaseIntercompanyGLID.
                    CoConnection.Instance.GL.BalanceSheetGroups.GetIntercompanyAccounts(
                        objDetailCost.Amount < 0, objDetailCost.BalanceSheetGroupID, objDetailCost.PurchaseBalanceSheetGroupID, ref intARIntercompanyGLID, ref intAPIntercompanyGLID);

                    objDetailCost.IntercompanyGLID = intARIntercompanyGLID;
                    objDetailCost.PurchaseIntercompanyGLID = intAPIntercompanyGLID;
                }

                // For a reversal, this picks the lowest-ID cost row of the applied receipt detail
                // in the same warehouse and bin, and stores the value that GetSingleDBValueNZInt
                // returns.
                if (AppliedPOReceiptDetailID != IDNull && bIsReversal)
                {
                    SQLString sqlReceiptDetailCostID = new SQLString();
                    sqlReceiptDetailCostID.Append("SELECT TOP 1 rdc.ReceiptDetailCostID ");
                    sqlReceiptDetailCostID.Append(" FROM POReceiptDetailCosts rdc ");
                    sqlReceiptDetailCostID.Append(" INNER JOIN POReceiptDetails rd ON rd.ReceiptID = rdc.ReceiptID AND rd.DetailID = rdc.DetailID ");
                    sqlReceiptDetailCostID.Append(" WHERE rd.POReceiptDetailID = [@POReceiptDetailID] AND rdc.WarehouseID = [@WarehouseID] AND rdc.BinID = [@BinID] ");
                    sqlReceiptDetailCostID.Append(" ORDER BY rdc.ReceiptDetailCostID ");
                    sqlReceiptDetailCostID.addID("@POReceiptDetailID", AppliedPOReceiptDetailID);
                    sqlReceiptDetailCostID.addID("@WarehouseID", objDetailCost.WarehouseID);
                    sqlReceiptDetailCostID.addID("@BinID", objDetailCost.BinID);
                    objDetailCost.AppliedReceiptDetailCostID = Connection.GetSingleDBValueNZInt(sqlReceiptDetailCostID.getSQLString());
                    sqlReceiptDetailCostID = null;
                }

                objDetailCost = null;
            }
            currency tmpAmount = 0;
            currency oldCost = 0, newCost = 0;
            // The loop bound is re-read on every pass, so rows added here are visited too. Each
            // added row has a quantity of 1 or -1 and fails the test below.
            for (i = 0; i < Costs.Count; i++)
            {
                if (Math.Abs(Costs[i].Quantity) > 1 && Costs[i].SerialNumber.Length == 0)
                {
                    tmpAmount = Costs[i].Amount;
                    newCost = (currency)System.Math.Round((double)Costs[i].Amount / Costs[i].Quantity, rd);
                    oldCost = (currency)(Costs[i].Quantity * (double)newCost);
                    // When the amount is not exactly quantity times the rounded unit cost, one
                    // unit is split off. A row of 3 for 10.00 at rd 4 gives a unit cost of 3.3333
                    // and 9.9999 ≠ 10.00, so the row becomes 2 for 6.67 and a new row of 1 carries
                    // 3.33.
                    if (oldCost != Costs[i].Amount)
                    {
                        if (Costs[i].Quantity > 0)
                            Costs[i].Quantity--;
                        else
                            Costs[i].Quantity++;
                        Costs[i].Amount = (currency)System.Math.Round((double)newCost * Costs[i].Quantity, 2);
                        objDetailCost = new CoPOReceiptDetailCost();
                        objDetailCost.ItemID = Costs[i].ItemID;
                        objDetailCost.SerialNumber = "";
                        objDetailCost.WarehouseID = Costs[i].WarehouseID;
                        objDetailCost.BinID = Costs[i].BinID;
                        objDetailCost.StockTypeID = Costs[i].StockTypeID;
                        objDetailCost.Quantity = (Costs[i].Quantity > 0) ? 1 : -1;
                        objDetailCost.PurchaseBranchID = Costs[i].PurchaseBranchID;
                        objDetailCost.PurchaseDivisionID = Costs[i].PurchaseDivisionID;
                        objDetailCost.PurchaseBalanceSheetGroupID = Costs[i].PurchaseBalanceSheetGroupID;
                        objDetailCost.AdjBranchID = Costs[i].AdjBranchID;
                        objDetailCost.AdjDivisionID = Costs[i].AdjDivisionID;
                        objDetailCost.AdjBalanceSheetGroupID = Costs[i].AdjBalanceSheetGroupID;
                        objDetailCost.BranchID = Costs[i].BranchID;
                        objDetailCost.DivisionID = Costs[i].DivisionID;
                        objDetailCost.BalanceSheetGroupID = Costs[i].BalanceSheetGroupID;
                        // The new row carries the difference, so the two rows still add up to the
                        // original amount.
                        objDetailCost.Amount = tmpAmount - Costs[i].Amount;
                        Costs.Add(objDetailCost);

                        if (AppliedPOReceiptDetailID != IDNull && bIsReversal)
                        {
                            SQLString sqlReceiptDetailCostID = new SQLString();
                            sqlReceiptDetailCostID.Append("SELECT TOP 1 rdc.ReceiptDetailCostID ");
                            sqlReceiptDetailCostID.Append(" FROM POReceiptDetailCosts rdc ");
                            sqlReceiptDetailCostID.Append(" INNER JOIN POReceiptDetails rd ON rd.ReceiptID = rdc.ReceiptID AND rd.DetailID = rdc.DetailID ");
                            sqlReceiptDetailCostID.Append(" WHERE rd.POReceiptDetailID = [@POReceiptDetailID] AND rdc.WarehouseID = [@WarehouseID] AND rdc.BinID = [@BinID] ");
                            // Excludes the cost row already linked to the reduced row, so the
                            // split-off row links to a different cost row of the applied receipt.
                            sqlReceiptDetailCostID.Append(" AND rdc.ReceiptDetailCostID <> [@ReceiptDetailCostID] ");
                            sqlReceiptDetailCostID.addID("@POReceiptDetailID", AppliedPOReceiptDetailID);
                            sqlReceiptDetailCostID.addID("@WarehouseID", objDetailCost.WarehouseID);
                            sqlReceiptDetailCostID.addID("@BinID", objDetailCost.BinID);
                            sqlReceiptDetailCostID.addInt("@ReceiptDetailCostID", Costs[i].AppliedReceiptDetailCostID);
                            objDetailCost.AppliedReceiptDetailCostID = Connection.GetSingleDBValueNZInt(sqlReceiptDetailCostID.getSQLString());
                            sqlReceiptDetailCostID = null;
                        }
                        objDetailCost = null;
                    }
                }
            }
        }

        /// <summary>
        /// Appends user-facing text to sErrMsg and sWarnMsg instead of replacing it, so messages
        /// can be collected across several lines. The serial and bin failures below return false; a
        /// warning by itself leaves the result true.
        /// </summary>
        internal bool Validate(ref string sErrMsg, ref string sWarnMsg)
        {
            bool bRetVal = true;
            if (POID == IDNull)
            {
                sErrMsg += Strings.MessageStringGet(ME_NAME, "MissingPONumberOnItem", new object[] { Item }) + "\n";
            }
            // An auto-serialized receipt line (positive quantity, not an RTV return) expects the
            // literal "(Next)" so that the number is generated.
            if (Serialized && AutoSerialize && Quantity > 0 && !IsRTVReturn)
            {
                if (SerialNumber.Trim().Length == 0)
                {
                    sErrMsg += "Serialized Items require serial numbers.  Item " + Item + " is an auto-serialized item.  Return the Serial Number field to (Next) to proceed.\n";
                    bRetVal = false;
                }
                else if (SerialNumber != "(Next)")
                {
                    // A manually typed serial needs the AutoSerializeNumberOverride right. With
                    // that right it passes with only a warning; without it the line fails.
                    bool bRights = HasRights("AutoSerializeNumberOverride", CO_RIGHTS_ENUM.ecoRightsToDoOrView);
                    if (!bRights)
                    {
                        sErrMsg += "Item " + Item + " is an auto serialized item, and you don't have rights to override the auto-generation.  Return the Serial Number field to (Next) to proceed.\n";
                        bRetVal = false;
                    }
                    else
                    {
                        sWarnMsg += "Item " + Item + " is an auto serialized item and the serial number is not set to use the next number.  Are you sure you want to continue?";
                    }
                }
            }
            else if (Serialized)
            {
                // All other serialized lines, including auto-serialized lines at zero or negative
                // quantity and RTV returns, need a real serial; this literal or a blank value
                // fails.
                if (SerialNumber == "?????????" || SerialNumber.Trim() == "")
                {
                    sErrMsg += Item + ": " + Strings.MessageStringGet(ME_NAME, "SerializedItemsRequireSerialNumbers") + "\n";
                    bRetVal = false;
                }
            }
            if (Stocked)
            {
                double dblTotal = 0;
                if (Bins.Count > 0)
                {
                    for (int i = 0; i < Bins.Count; i++)
                    {
                        // A bin distribution without a bin is only an error when it carries
                        // received or canceled quantity.
                        if (Bins[i].BinID == IDNull)
                        {
                            if (Bins[i].Quantity != 0 || Bins[i].CanceledQty != 0)
                            {
                                sErrMsg += Item + ": " + Strings.MessageStringGet(ME_NAME, "BinsAreRequiredOnAllWarehouseBinDistributions") + "\n";
                                bRetVal = false;
                            }
                        }
                        // Every bin counts toward the total, including bins already flagged above.
                        dblTotal += Bins[i].Quantity * Bins[i].ConvFactor;
                    }
                }
                // For stocked items the bins, converted by ConvFactor, must add up exactly to the
                // line quantity in stocking units. The sums are compared as decimals, so
                // fractional splits such as tenths add up exactly.
                if ((decimal)(Quantity * ConvFactor) != (decimal)dblTotal)
                {
                    sErrMsg += Item + ": " + Strings.MessageStringGet(ME_NAME, "TheBinDistributionDoesNotMatchTheQuantity") + "\n";
                    bRetVal = false;
                }
            }
            else
            {
                // Non-stocked lines lose their bin distribution here as a side effect of
                // validating, so a later PopulateCosts call finds no bins and builds no cost rows.
                Bins.Clear();
            }
            return bRetVal;
        }
    }
    /// <summary>
    /// One cost row per warehouse and bin of a receipt line. It holds three sets of branch,
    /// division and balance sheet group IDs (its own, Purchase and Adj), and IDNull marks an unset
    /// ID.
    /// </summary>
    [ProgId("CoPOReceiptDetailCost_NET.CoPOReceiptDetailCost")]
    public class CoPOReceiptDetailCost : ICoCollectable
    {
        const string ME_NAME = "CoPOReceiptDetailCost";
        public int ReceiptID { get; set; } = IDNull;
        public int DetailID { get; set; }
        public int ItemID { get; set; } = IDNull;
        public int ReceiptDetailCostID { get; set; } = IDNull;
        public string SerialNumber { get; set; } = string.Empty;
        public int WarehouseID { get; set; }
        public int BinID { get; set; }
        public int StockTypeID { get; set; }
        public double Quantity { get; set; }
        public double Vouchered { get; set; }
        public double Unvouchered { get; set; }
        public int BranchID { get; set; } = IDNull;
        public int DivisionID { get; set; } = IDNull;
        public int BalanceSheetGroupID { get; set; } = IDNull;
        public int IntercompanyGLID { get; set; } = IDNull;
        public int PurchaseBranchID { get; set; } = IDNull;
        public int PurchaseDivisionID { get; set; } = IDNull;
        public int PurchaseBalanceSheetGroupID { get; set; } = IDNull;
        public int PurchaseIntercompanyGLID { get; set; } = IDNull;
        public int AdjBranchID { get; set; } = IDNull;
        public int AdjDivisionID { get; set; } = IDNull;
        public int AdjBalanceSheetGroupID { get; set; } = IDNull;
        public int AppliedReceiptDetailCostID { get; set; } = IDNull;
        public int WarehouseBranchID { get; set; } = IDNull;
        public currency Amount { get; set; } = 0;
        public currency PurchaseAmount { get; set; } = 0;
        public currency AdjAmount { get; set; } = 0;
    }
    /// <summary>
    /// Ordered list of cost rows; the inner collection is created on first use through _col.
    /// </summary>
    [ProgId("CoPOReceiptDetailCosts_NET.CoPOReceiptDetailCosts")]
    public class CoPOReceiptDetailCosts
    {
        const string ME_NAME = "CoPOReceiptDetailCosts";
        CoCollection<CoPOReceiptDetailCost> _m_col;
        CoCollection<CoPOReceiptDetailCost> _col
        {
            get
            {
                if (_m_col == null)
                    _m_col = new CoCollection<CoPOReceiptDetailCost>();
                return _m_col;
            }
            set { _m_col = value; }
        }
        public int Count { get { return _col.Count; } }
        public CoPOReceiptDetailCost this[int i] { get { return _m_col[i]; } }
        /// <summary>
        /// Returns the count after adding, which is the new row's 1-based position.
        /// </summary>
        public int Add(CoPOReceiptDetailCost detail)
        {
            _col.Add(detail);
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
    }

    /// <summary>
    /// Receipt lines of one receipt; it implements IEnumerable, so foreach works directly. Keyed
    /// operations are not supported.
    /// </summary>
    [ProgId("CoPOReceiptDetails_NET.CoPOReceiptDetails")]
    public class CoPOReceiptDetails : ICoCollection<CoPOReceiptDetail>, IEnumerable<CoPOReceiptDetail>
    {
        const string ME_NAME = "CoPOReceiptDetails";
        CoCollection<CoPOReceiptDetail> _m_col;
        CoCollection<CoPOReceiptDetail> _col
        {
            get
            {
                if (_m_col == null)
                    _m_col = new CoCollection<CoPOReceiptDetail>();
                return _m_col;
            }
            set { _m_col = value; }
        }
        public int Count { get { return _col.Count; } }
        public CoPOReceiptDetail this[int i] { get { return _col[i]; } }

        public int Add(CoPOReceiptDetail Detail)
        {
            _col.Add(Detail);
            return _col.Count;
        }
        /// <summary>
        /// Every call throws NotImplementedException, as does ChangeKey below.
        /// </summary>
        public int Add(CoPOReceiptDetail Detail, string sKey)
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
        public IEnumerator<CoPOReceiptDetail> GetEnumerator()
        {
            return ((IEnumerable<CoPOReceiptDetail>)_col).GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<CoPOReceiptDetail>)_col).GetEnumerator();
        }
    }
    /// <summary>
    /// Ties a receipt line to a PO shipment detail, and optionally one of its bins, with the
    /// quantity received against it.
    /// </summary>
    [ProgId("CoPOReceiptDetailShipmentLink_NET.CoPOReceiptDetailShipmentLink")]
    public class CoPOReceiptDetailShipmentLink : ICoCollectable
    {
        const string ME_NAME = "CoPOReceiptDetailShipmentLink";
        public int ReceiptID { get; set; }
        public int ReceiptDetailID { get; set; }
        public int POShipmentDetailID { get; set; }
        public int POShipmentDetailBinID { get; set; }
        public double QuantityReceived { get; set; }

        /// <summary>
        /// Inserts one new row on each call. The receipt and detail IDs come from the parameters,
        /// not from this object's ReceiptID and ReceiptDetailID properties.
        /// </summary>
        internal void Save(int lngReceiptID, int lngDetailID)
        {
            SQLStatement sqlSave = new SQLStatement();
            sqlSave.Reset("POReceiptDetailShipmentLinks");
            sqlSave.addInt("ReceiptID", lngReceiptID);
            sqlSave.addInt("ReceiptDetailID", lngDetailID);
            sqlSave.addInt("POShipmentDetailID", POShipmentDetailID);
            // The bin ID is written through addZNInt, while the other IDs use addInt.
            sqlSave.addZNInt("POShipmentDetailBinID", POShipmentDetailBinID);
            sqlSave.addDouble("QuantityReceived", QuantityReceived);
            Connection.ExecuteStatement(sqlSave, SQLStatement.StatementType.stInsert, false);
            sqlSave = null;
        }
    }
    [ProgId("CoPOReceiptDetailShipmentLinks_NET.CoPOReceiptDetailShipmentLinks")]
    public class CoPOReceiptDetailShipmentLinks
    {
        const string ME_NAME = "CoPOReceiptDetailShipmentLinks";
        /// <summary>
        /// Replaces the collection before querying, so earlier links are discarded even if the
        /// query fails. The results are closed whether or not the query succeeded.
        /// </summary>
        public void Load(int lngReceiptID, int lngDetailID)
        {
            SQLString sqlLinks = null;
            Results rs = null;
            CoPOReceiptDetailShipmentLink lnk = null;
            _col = new CoCollection<CoPOReceiptDetailShipmentLink>();
            sqlLinks = new SQLString();
            sqlLinks.Append("SELECT * FROM POReceiptDetailShipmentLinks " +
                " WHERE ReceiptID = [@ReceiptID] AND ReceiptDetailID = [@DetailID]");
            sqlLinks.addInt("@ReceiptID", lngReceiptID);
            sqlLinks.addInt("@DetailID", lngDetailID);
            if (Connection.ExecuteSQLStringWithRs(sqlLinks, out rs))
            {
                while (rs.HasMoreRecords())
                {
                    lnk = new CoPOReceiptDetailShipmentLink();
                    lnk.ReceiptID = rs.FieldValueInt("ReceiptID");
                    lnk.ReceiptDetailID = rs.FieldValueInt("ReceiptDetailID");
                    lnk.POShipmentDetailID = rs.FieldValueInt("POShipmentDetailID");
                    lnk.POShipmentDetailBinID = rs.NZFieldValueInt("POShipmentDetailBinID");
                    lnk.QuantityReceived = rs.FieldValueDouble("QuantityReceived");
                    _col.Add(lnk);
                    lnk = null;
                    rs.MoveNext();
                }
            }
            Connection.CloseResults(rs);
            sqlLinks = null;
        }

        public int Count { get { return _col.Count; } }

        /// <summary>
        /// Returns a new link that is not yet in the collection; the caller must Add it.
        /// </summary>
        public CoPOReceiptDetailShipmentLink Create()
        {
            return new CoPOReceiptDetailShipmentLink();
        }
        public CoPOReceiptDetailShipmentLink this[int i] { get { return _col[i]; } }
        public int Add(CoPOReceiptDetailShipmentLink obj)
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
        /// <summary>
        /// Initialised at declaration, so Count, Add and the indexer work before any Load.
        /// </summary>
        CoCollection<CoPOReceiptDetailShipmentLink> _col = new CoCollection<CoPOReceiptDetailShipmentLink>();
    }
}
