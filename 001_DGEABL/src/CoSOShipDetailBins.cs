/*
 * Holds the warehouse bins for one shipment detail line, filled from a query in which each row
 * becomes a CoICDetailBin. InitData stores the shipment ID, the detail ID and the reverse flag,
 * then Load rebuilds the list. The flag must be set before loading because it decides how each
 * bin's quantities are derived. After loading, callers edit the list through the indexer, Add,
 * Remove and Clear. MergeDuplicates and CreateConsolidatedDetailBins fold entries that share a
 * warehouse and bin into one entry by summing Quantity.
 */
namespace DG.EA.BL
{
    using System;
    using System.Runtime.InteropServices;
    using DG.DB;
    using DG.Utils;    

    [ProgId("CoSOShipDetailBins_NET.CoSOShipDetailBins")]
    public class CoSOShipDetailBins : CoICDetailBins
    {
        private const string ME_NAME = "CoSOShipDetailBins";

        /// <summary>
        /// The only store for the bins. Load replaces it with a new collection, so a reload
        /// discards any entries added earlier.
        /// </summary>
        private CoCollection<CoICDetailBin> _colSOShipDetailBins = new CoCollection<CoICDetailBin>();
        
        private int _lngShipmentID;
        private int _lngDetailID;
        // Reverse Mode means that this is a Re-Ship with Reversals, and we populate
        // the quantity from the shipped quantity less the fulfilled and reversed quantities
        private bool _bReverseMode;
        
        /// <summary>
        /// An empty query leaves the list empty without touching the database. Otherwise each row
        /// read becomes one bin, appended in result order.
        /// </summary>
        private void Load(string strQuery)
        {
            Results clsRS = null;
            CoICDetailBin lpSOShipDetailBin = null;

            _colSOShipDetailBins = new CoCollection<CoICDetailBin>();
            
            if (strQuery.Length > 0)
            {
                // When GetResults reports failure no rows are read and the list stays empty, but
                // CloseResults below still runs.
                if (Connection.GetResults(strQuery,out clsRS))
                {
                    while (clsRS.HasMoreRecords())
                    {
                        lpSOShipDetailBin = new CoICDetailBin();
                        lpSOShipDetailBin.WarehouseID = clsRS.FieldValueInt("WarehouseID");
                        lpSOShipDetailBin.Warehouse = clsRS.FieldValueString("Warehouse");
                        lpSOShipDetailBin.WarehouseDesc = clsRS.FieldValueString("WarehouseDesc");
                        lpSOShipDetailBin.BinID = clsRS.FieldValueInt("BinID");
                        lpSOShipDetailBin.Bin = clsRS.FieldValueString("Bin");
                        lpSOShipDetailBin.BinDesc = clsRS.FieldValueString("BinDesc");
                        lpSOShipDetailBin.StockTypeID = clsRS.FieldValueInt("StockTypeID");
                        lpSOShipDetailBin.SourceDetailBinID = clsRS.NZFieldValueInt("SODetailBinID");
                        lpSOShipDetailBin.ShippedBinID = clsRS.NZFieldValueInt("ShippedBinID");
                        lpSOShipDetailBin.ConvFactor = clsRS.FieldValueDouble("ConvFactor");
                        lpSOShipDetailBin.Notes = clsRS.FieldValueString("Notes");
                        lpSOShipDetailBin.ReturnCodeID = clsRS.NZFieldValueInt("ReturnCodeID");
                        lpSOShipDetailBin.ReturnOverriddenCost = clsRS.FieldValueBool("OverriddenCost");
                        lpSOShipDetailBin.ReturnUnitCost = clsRS.FieldValueCurrency("ReturnCost");
                        lpSOShipDetailBin.OrigUnitCost = clsRS.FieldValueCurrency("OrigCost");
                        lpSOShipDetailBin.OrigVendorID = clsRS.NZFieldValueInt("OrigVendorID");
                        lpSOShipDetailBin.OrigReceiptDetailBinID = clsRS.NZFieldValueInt("OrigReceiptDetailBinID");
                        lpSOShipDetailBin.OrigReceiptCost = clsRS.FieldValueCurrency("OrigReceiptCost");
                        // Original Fulfill Data
                        lpSOShipDetailBin.OrigFulfillDetailBinID = clsRS.NZFieldValueInt("OrigFulfillDetailBinID");
                        lpSOShipDetailBin.OrigReportMaterialBinID = clsRS.NZFieldValueInt("OrigReportMaterialBinID");
                        // Out Cost Data
                        lpSOShipDetailBin.OutCost = clsRS.FieldValueCurrency("OutCost");
                        lpSOShipDetailBin.CalculatedOutCost = clsRS.FieldValueCurrency("CalculatedOutCost");
                        lpSOShipDetailBin.OverrideOutCost = clsRS.FieldValueBool("OverrideOutCost");
                        // Branch/Division Data
                        lpSOShipDetailBin.BranchID = clsRS.FieldValueInt("BranchID");
                        lpSOShipDetailBin.DivisionID = clsRS.FieldValueInt("DivisionID");
                        // This value from the row is kept in normal mode but replaced by a lookup
                        // in reverse mode below.
                        lpSOShipDetailBin.BalanceSheetGroupID = clsRS.FieldValueInt("BalanceSheetGroupID");
                        
                        if (! _bReverseMode)
                        {
                                // Normal mode takes the shipped quantity as it is and copies the
                                // four source sales order bin quantities from the row.
                                lpSOShipDetailBin.Quantity = clsRS.FieldValueDouble("ShipQuantity");
                                lpSOShipDetailBin.SourceDetailBinQuantity = clsRS.NZFieldValueDouble("SODetailBinQty");
                                lpSOShipDetailBin.SourceDetailBinCanceledQty = clsRS.NZFieldValueDouble("SODetailBinCanceledQty");
                                lpSOShipDetailBin.SourceDetailBinBackOrderedQty = clsRS.NZFieldValueDouble("SODetailBinBackOrderedQty");
                                lpSOShipDetailBin.SourceDetailBinProcessedQty = clsRS.NZFieldValueDouble("SODetailBinShippedQty");
                        }
                        else
                        {
                            // Reverse mode derives the quantity still open on the shipment. For
                            // example, ShipQuantity 10, ShipQuantityFulFilled 3 and
                            // ShipQuantityReversed 2 give 5. That 5 becomes both the source
                            // quantity and the processed quantity, the canceled quantity is
                            // zeroed, and the back-ordered quantity is not assigned in this
                            // branch.
                            lpSOShipDetailBin.Quantity = Convert.ToDouble(
                                                            Convert.ToDouble(
                                                                clsRS.FieldValueDouble("ShipQuantity") 
                                                                - clsRS.FieldValueDouble("ShipQuantityFulFilled")) 
                                                            - clsRS.FieldValueDouble("ShipQuantityReversed"));
                            lpSOShipDetailBin.SourceDetailBinQuantity = lpSOShipDetailBin.Quantity;
                            lpSOShipDetailBin.SourceDetailBinCanceledQty = 0;
                            lpSOShipDetailBin.SourceDetailBinProcessedQty = lpSOShipDetailBin.Quantity;
                            
                            // The negation happens after the source fields are filled, so in the
                            // example the bin carries -5 while the source fields stay at 5.
                            lpSOShipDetailBin.Quantity = -1 * lpSOShipDetailBin.Quantity;
                            
                            // The group is looked up from the bin's branch and division rather
                            // than taken from the row. Any exception from this lookup leaves Load
                            // holding only the rows added so far and skips CloseResults.
                            lpSOShipDetailBin.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(lpSOShipDetailBin.BranchID, lpSOShipDetailBin.DivisionID, "DetailBin");
                        }

                        // The bin's ID is the fulfillment detail bin ID from the row, set in both
                        // modes.
                        lpSOShipDetailBin.ID = clsRS.FieldValueInt("FulFillDetailBinID");
                        _colSOShipDetailBins.Add(lpSOShipDetailBin);
                        lpSOShipDetailBin = null;
                        clsRS.MoveNext();
                    }
                }

                Connection.CloseResults(clsRS);
            }
        }

        /// <summary>
        /// The IDs and reverse flag are stored before Load is called, because Load reads
        /// _bReverseMode for every row.
        /// </summary>
        internal void InitData(string strQuery, int lngShipmentID, int lngDetailID, bool bReverseMode)
        {
            _lngShipmentID = lngShipmentID;
            _lngDetailID = lngDetailID;
            _bReverseMode = bReverseMode;
            Load(strQuery);
        }

        // Properties
        public override int Count
        {
            get { return _colSOShipDetailBins.Count; }
        }

        // Methods
        public CoICDetailBin Create()
        {
            // Returns a blank bin that is not added to this list; call Add to include it.
            return new CoICDetailBin();
        }

        public override CoICDetailBin this[int i]
        {
            get { return _colSOShipDetailBins[i]; }
        }

        /// <summary>
        /// Returns the count after appending, which is the new entry's one-based position.
        /// </summary>
        public override int Add(CoICDetailBin obj)
        {
            _colSOShipDetailBins.Add(obj);
            return (_colSOShipDetailBins.Count);
        }

        public override void Remove(int i)
        {
            _colSOShipDetailBins.Remove(i);
        }

        public override void Clear()
        {
            _colSOShipDetailBins.Clear();
        }

        /// <summary>
        /// Only Quantity is summed; every other field keeps the value of the earlier entry.
        /// Example: entries (W1,B1,5), (W2,B2,3), (W1,B1,2). At i=1 there is no earlier match, so i
        /// advances. At i=2 the entry matches index 0, which becomes 7, and the third entry is
        /// removed, leaving two entries. i does not advance after a removal because the next entry
        /// now sits at position i. Lists of zero or one entry are left unchanged.
        /// </summary>
        public override void MergeDuplicates()
        {   //Check each warehouse bin (after index 0) Against previous warehouse/bin combos
            //If found..merge back into the earlier array entry by summing the quantity..skip back and recheck
            int lngIndex = 0;
            int i = 1;

            while (i < _colSOShipDetailBins.Count)
            {
                lngIndex = FindPriorBinWarehouseMatch(_colSOShipDetailBins[i].WarehouseID, _colSOShipDetailBins[i].BinID, i - 1);
                if (lngIndex != Consts.INDEX_INVALID)
                {
                    _colSOShipDetailBins[lngIndex].Quantity = _colSOShipDetailBins[lngIndex].Quantity + _colSOShipDetailBins[i].Quantity;
                    _colSOShipDetailBins.Remove(i);
                }
                else
                {
                    i = i + 1;
                }
            }
        }

        /// <summary>
        /// Builds a second collection holding the CopyOf result of each entry in order, then merges
        /// duplicates only in that collection, so this collection keeps its own list length and
        /// order. The new collection's IDs are zero and its reverse flag is false, because it is
        /// not set up through InitData.
        /// </summary>
        public CoSOShipDetailBins CreateConsolidatedDetailBins()
        {
            CoICDetailBin lpSOShipDetailBin = null;
            CoSOShipDetailBins lpNewSOShipDetailBins = new CoSOShipDetailBins();
            
            for (int i=0; i<_colSOShipDetailBins.Count;i++)
            {
                 //Make a duplicate of the Instance
                    lpSOShipDetailBin = _colSOShipDetailBins[i].CopyOf();
                    lpNewSOShipDetailBins.Add(lpSOShipDetailBin);
                    lpSOShipDetailBin = null;
            }
            
            lpNewSOShipDetailBins.MergeDuplicates();
            
            return lpNewSOShipDetailBins;
        }

        /// <summary>
        /// Scans indexes 0 through lStopCount inclusive and returns the first index whose warehouse
        /// and bin both equal the arguments, or Consts.INDEX_INVALID if none does. MergeDuplicates
        /// passes i - 1, so only entries before the current one are checked.
        /// </summary>
        private int FindPriorBinWarehouseMatch(int lWarehouseID, int lBinID, int lStopCount)
        {
            int i = 0;
            bool blnFoundMatch = false;
        
            for (i = 0; i <= lStopCount; i++)
            {   
                if ((_colSOShipDetailBins[i].WarehouseID == lWarehouseID) && (_colSOShipDetailBins[i].BinID == lBinID))
                    {
                        blnFoundMatch = true;
                        // Breaking out of the loop leaves i at the matched index, which is the
                        // value returned.
                        break;
                    }
                }
            
                if (!blnFoundMatch)
                {
                    return Consts.INDEX_INVALID;
                }
                else
                {
                    return i;
                }
            }
        }
    }
