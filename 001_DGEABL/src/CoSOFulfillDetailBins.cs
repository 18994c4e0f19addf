/*
 * Holds the bin allocations of one sales-order fulfill detail as CoICDetailBin items in a
 * zero-based list. InitData records the fulfill and detail ids and has Load replace the list with
 * one item per row of a query the caller builds; in invoice edit mode each item gets CreateClone
 * before it is added. MergeDuplicates folds entries that share warehouse, bin and source detail
 * bin into the first such entry. CreateConsolidatedDetailBins runs that merge on copies, so this
 * list keeps its separate rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using DG.Utils;
using DG.DB;
using DG.DB.Utils;
using DG.Environment;

namespace DG.EA.BL
{
    [ProgId("CoSOFulfillDetailBins_NET.CoSOFulfillDetailBins")]
    public class CoSOFulfillDetailBins : CoICDetailBins
    {
        private const string ME_NAME = "CoSOFulfillDetailBins";

        // Object properies
        private int _lngFulfillID;
        private int _lngDetailID;

        /// <summary>
        /// Starts empty, so Count and the indexer work before InitData; Load swaps in a new list
        /// each time it runs.
        /// </summary>
        private CoCollection<CoICDetailBin> _colSOFulfillDetailBins = new CoCollection<CoICDetailBin>();

        #region Private Subs

        private void Load(string strQuery, bool bInInvoiceEditMode)
        {
            Results rs = null;
            CoICDetailBin obj = null;

            // The old list is dropped first, so an empty query or a failed read leaves the
            // collection empty rather than holding earlier rows.
            _colSOFulfillDetailBins = new CoCollection<CoICDetailBin>();

            if (strQuery.Length > 0)
            {
                // CloseResults below runs whether or not GetResults succeeded, as long as the
                // query was not empty.
                if (Connection.GetResults(strQuery, out rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        obj = new CoICDetailBin();
                        obj.ID = rs.FieldValueInt("FulfillDetailBinID");
                        obj.WarehouseID = rs.FieldValueInt("WarehouseID");
                        obj.Warehouse = rs.FieldValueString("Warehouse");
                        obj.WarehouseDesc = rs.FieldValueString("WarehouseDesc");
                        obj.BinID = rs.FieldValueInt("BinID");
                        obj.Bin = rs.FieldValueString("Bin");
                        obj.BinDesc = rs.FieldValueString("BinDesc");
                        obj.StockTypeID = rs.FieldValueInt("StockTypeID");
                        obj.Quantity = rs.FieldValueDouble("Quantity");
                        obj.ConvFactor = rs.FieldValueDouble("ConvFactor");
                        obj.ShipQuantity = rs.FieldValueDouble("ShipQuantity");
                        obj.SourceDetailBinID = rs.NZFieldValueInt("SODetailBinID");
                        obj.SourceDetailBinQuantity = rs.NZFieldValueDouble("SODetailBinQty");
                        obj.SourceDetailBinBackOrderedQty = rs.NZFieldValueDouble("SODetailBinBackOrderedQty");
                        obj.SourceDetailBinCanceledQty = rs.NZFieldValueDouble("SODetailBinCanceledQty");
                        // Processed quantity is not read from the row; each loaded bin starts at
                        // 0.
                        obj.SourceDetailBinProcessedQty = 0;
                        obj.Cost = rs.FieldValueCurrency("Cost");
                        obj.Notes = rs.FieldValueString("Notes");
                        obj.ReturnCodeID = rs.NZFieldValueInt("ReturnCodeID");
                        obj.ReturnOverriddenCost = rs.FieldValueBool("OverriddenCost");
                        obj.ReturnUnitCost = rs.FieldValueCurrency("ReturnCost");
                        obj.OrigUnitCost = rs.FieldValueCurrency("OrigCost");
                        obj.OrigVendorID = rs.NZFieldValueInt("OrigVendorID");
                        obj.OrigReceiptDetailBinID = rs.NZFieldValueInt("OrigReceiptDetailBinID");
                        obj.OrigReceiptCost = rs.FieldValueCurrency("OrigReceiptCost");
                        obj.OrigFulfillDetailBinID = rs.NZFieldValueInt("OrigFulfillDetailBinID");
                        obj.AppliedFulfillDetailBinID = rs.NZFieldValueInt("AppliedFulfillDetailBinID");
                        obj.OrigReportMaterialBinID = rs.NZFieldValueInt("OrigReportMaterialBinID");
                        obj.AppliedReportMaterialBinID = rs.NZFieldValueInt("AppliedReportMaterialBinID");
                        obj.OutCost = rs.FieldValueCurrency("OutCost");
                        obj.CalculatedOutCost = rs.FieldValueCurrency("CalculatedOutCost");
                        obj.OverrideOutCost = rs.FieldValueBool("OverrideOutCost");
                        obj.BranchID = rs.FieldValueInt("BranchID");
                        obj.DivisionID = rs.FieldValueInt("DivisionID");
                        obj.BalanceSheetGroupID = rs.FieldValueInt("BalanceSheetGroupID");
                        // The clone is made only here at load time, so bins added later through
                        // Add get none.
                        if (bInInvoiceEditMode) { obj.CreateClone(); }
                        _colSOFulfillDetailBins.Add(obj);
                        obj = null;
                        rs.MoveNext();
                    }
                }
                Connection.CloseResults(rs);
            }
        }

        #endregion
        #region Internal Subs

        internal void InitData(string strQuery, int lngFulfillID, int lngDetailID, bool bInInvoiceEditMode)
        {
            _lngFulfillID = lngFulfillID;
            _lngDetailID = lngDetailID;

            Load(strQuery, bInInvoiceEditMode);
        }

        #endregion
        #region Public Properties

        public override int Count
        {
            get
            {
                return _colSOFulfillDetailBins.Count;
            }
        }

        #endregion

        /// <summary>
        /// Returns a fresh bin that is not in the list; the caller must pass it to Add.
        /// </summary>
        public CoICDetailBin Create()
        {
            return new CoICDetailBin();
        }

        #region Public Functions

        public override CoICDetailBin this[int i]
        {
            get
            {
                return _colSOFulfillDetailBins[i];
            }
        }

        /// <summary>
        /// Returns the Count after adding, not the new item's index.
        /// </summary>
        public override int Add(CoICDetailBin obj)
        {
            _colSOFulfillDetailBins.Add(obj);

            return _colSOFulfillDetailBins.Count;
        }

        public override void Remove(int i)
        {
            _colSOFulfillDetailBins.Remove(i);
        }
        /// <summary>
        /// Removes by key rather than by position.
        /// </summary>
        public void Remove(string k)
        {
            _colSOFulfillDetailBins.Remove(k);
        }

        public override void Clear()
        {
            _colSOFulfillDetailBins.Clear();
        }

        /// <summary>
        /// Scans from the second entry and matches each one against all earlier entries. On a
        /// match, its Quantity and OrigDBAllocated are added into the earlier entry and it is
        /// removed; i does not advance because the next entry shifts into slot i. Example with
        /// equal source bins: for [W1/B1 qty 2, W2/B1 qty 1, W1/B1 qty 3], i=1 finds no match and
        /// i=2 matches index 0. The result is [W1/B1 qty 5, W2/B1 qty 1], and the loop stops at
        /// Count 2. Other fields of a removed entry are lost.
        /// </summary>
        public override void MergeDuplicates()
        {
            int lngAllocation = Consts.INDEX_INVALID;
            int i = 1;

            while (i < _colSOFulfillDetailBins.Count)
            {
                if ( (lngAllocation = FindPriorBinWarehouseMatch(_colSOFulfillDetailBins[i].WarehouseID, _colSOFulfillDetailBins[i].BinID, _colSOFulfillDetailBins[i].SourceDetailBinID, i)) !=  Consts.INDEX_INVALID)
                {
                    _colSOFulfillDetailBins[lngAllocation].Quantity = _colSOFulfillDetailBins[lngAllocation].Quantity + _colSOFulfillDetailBins[i].Quantity;
                    _colSOFulfillDetailBins[lngAllocation].OrigDBAllocated = _colSOFulfillDetailBins[lngAllocation].OrigDBAllocated + _colSOFulfillDetailBins[i].OrigDBAllocated;
                    _colSOFulfillDetailBins.Remove(i);
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Each bin is copied with CopyOf before merging, so the added quantities land on copies
        /// and this collection's bins stay unchanged. The returned collection's fulfill and detail
        /// ids stay at 0, since InitData is not called on it.
        /// </summary>
        public CoSOFulfillDetailBins CreateConsolidatedDetailBins()
        {
            CoICDetailBin obj = null;
            CoSOFulfillDetailBins oFulFillDBs = new CoSOFulfillDetailBins();

            for (int i = 0; i < _colSOFulfillDetailBins.Count; i++)
            {
                obj = _colSOFulfillDetailBins[i].CopyOf();
                oFulFillDBs.Add(obj);
                obj = null;
            }

            oFulFillDBs.MergeDuplicates();

            return oFulFillDBs;
        }

        /// <summary>
        /// Searches only indexes below lStopCount and returns the first whose warehouse, bin and
        /// source detail bin all match, or Consts.INDEX_INVALID. Because MergeDuplicates keeps each
        /// first occurrence, every earlier index holds a distinct key, so at most one can match.
        /// </summary>
        private int FindPriorBinWarehouseMatch(int lWarehouseID, int lBinID, int lSourceDetailBinID, int lStopCount)
        {
            int i;
            bool bFoundEm = false;

            for (i = 0; i < lStopCount; i++)
            {
                if (_colSOFulfillDetailBins[i].WarehouseID == lWarehouseID &&
                    _colSOFulfillDetailBins[i].BinID == lBinID &&
                    _colSOFulfillDetailBins[i].SourceDetailBinID == lSourceDetailBinID)
                {
                    bFoundEm = true;
                    break;
                }
            }

            if (bFoundEm == false) { return Consts.INDEX_INVALID; }
            
            return i;
        }

        #endregion
    }
}
