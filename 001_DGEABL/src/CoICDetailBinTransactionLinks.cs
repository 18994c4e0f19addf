/*
 * Collects the links of one item and one link type, filled from stored procedures. TypeID picks
 * the side: 1 runs the purchase-order procedures and fills PO fields, and any other value runs the
 * transfer-order ones and fills TO fields. LoadLinks reads the orders already linked to a given
 * detail bin. LoadAvailableLinks reads the orders that could be linked for ItemID and flags each
 * with NewLink. Set TypeID, and ItemID for LoadAvailableLinks, before a load call. Neither loader
 * clears the list, so repeated calls append.
 */
using System;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;

namespace DG.EA.BL
{
    /// <summary>
    /// Summary description for CoICDetailBinTransactionLinks.
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoICDetailBinTransactionLinks_NET.CoICDetailBinTransactionLinks")]
    public class CoICDetailBinTransactionLinks : ICoCollection<CoICDetailBinTransactionLink>
    {
        private const string ME_NAME = "CoICDetailBinTransactionLinks";

        #region Backing Store

        DG.Utils.CoCollection<CoICDetailBinTransactionLink> _m_col = null;

        /// <summary>
        /// Creates the backing collection on first use, so Count, the indexer and Add work on a new
        /// instance without setup.
        /// </summary>
        DG.Utils.CoCollection<CoICDetailBinTransactionLink> _col
        {
            get
            {
                if (_m_col == null)
                {
                    _m_col = new CoCollection<CoICDetailBinTransactionLink>();
                }
                return _m_col;
            }

            set { _m_col = value; }
        }

        #endregion

        #region Properties
        public int ItemID { get; set; }

        /// <summary>
        /// In both loaders, 1 selects purchase-order links. Every other value, including the
        /// default 0, selects transfer-order links.
        /// </summary>
        public int TypeID { get; set; }

        public int Count
        {
            get
            {
                return _col.Count;
            }
        }

        #endregion

        /// <summary>
        /// Reads straight from the backing collection, which handles range checking of the index.
        /// </summary>
        public CoICDetailBinTransactionLink this[int i]
        {
            get
            {
                return _col[i];
            }
        }

        #region Wrapper ICoCollection
        /// <summary>
        /// Returns the Count after the add, for example 1 for the first link added to an empty
        /// list.
        /// </summary>
        public int Add(CoICDetailBinTransactionLink detail)
        {
            this._col.Add((CoICDetailBinTransactionLink)detail);
            return _col.Count;
        }

        /// <summary>
        /// Keyed access is not supported: this overload and ChangeKey always throw
        /// NotImplementedException.
        /// </summary>
        public int Add(CoICDetailBinTransactionLink detail, string sKey)
        {
            throw new NotImplementedException("Add with key not implemented.");
        }

        public void ChangeKey(string sOldKey, string sNewKey)
        {
            throw new NotImplementedException("Change Key not implemented.");
        }

        public void Remove(int vIndex)
        {
            this._col.Remove(vIndex);
        }

        public void Clear()
        {
            this._col.Clear();
        }
        #endregion

        public void Dispose()
        {

        }

        /// <summary>
        /// Appends the links already stored for one detail bin. lSourceFormID decides which
        /// procedure and parameter name are used. A detail bin ID of zero or less returns before
        /// anything runs, leaving the list unchanged.
        /// </summary>
        internal void LoadLinks(int lDetailBinID, int lSourceFormID)
        {
            if (TypeID == 1)
            {
                Command oCmd = new Command();
                Results oRS = null;
                CoICDetailBinTransactionLink oD = null;

                // Form IDs 11, 12, 210 and 212 go through the SO_ procedure keyed by
                // @li_SODetailBinID. Form IDs 75 and 76 go through the SC_ procedure keyed by
                // @li_CallMaterialBinID.
                switch (lSourceFormID)
                {
                    case 11:
                    case 12:
                    case 210:
                    case 212:
                        if (lDetailBinID > 0)
                        {
                            oCmd.SetProcedure("SO_GetLinkedPurchaseOrders", 1);
                            oCmd.AddInt("@li_SODetailBinID", lDetailBinID);
                        }
                        else
                        {
                            return;
                        }
                        break;
                    case 75:
                    case 76:
                        if (lDetailBinID > 0)
                        {
                            oCmd.SetProcedure("SC_GetLinkedPurchaseOrders", 1);
                            oCmd.AddInt("@li_CallMaterialBinID", lDetailBinID);
                        }
                        else
                        {
                            return;
                        }
                        break;
                    default:
                        break;
                }

                // Each row becomes a new link appended in result order. If the execute reports
                // failure, no rows are read and the list keeps what it had.
                if (Connection.ExecuteCommandWithRs(oCmd, out oRS))
                {
                    while (oRS.HasMoreRecords())
                    {
                        oD = new CoICDetailBinTransactionLink();

                        oD.POID = oRS.FieldValueInt("POID");
                        oD.PODetailID = oRS.FieldValueInt("DetailID");
                        oD.PONumber = oRS.FieldValueString("PONumber");
                        oD.VendorName = oRS.FieldValueString("VendorName");
                        oD.TransDate = oRS.FieldValueDateTime("Date");
                        oD.ReqDate = oRS.NZFieldValueDateTime("ReqDate");
                        oD.Quantity = oRS.FieldValueDouble("Quantity");
                        oD.Canceled = oRS.FieldValueDouble("Canceled");
                        oD.Received = oRS.FieldValueDouble("Received");
                        oD.Purchaser = oRS.NZFieldValueString("PrefFullName");
                        // Only this purchase-order branch reads Locked, so transfer-order links
                        // loaded here keep false.
                        oD.Locked = oRS.FieldValueBool("Locked");
                        // Marks the link as already stored, in contrast with LoadAvailableLinks,
                        // which sets true.
                        oD.NewLink = false;

                        this._col.Add(oD);
                        oD = null;

                        oRS.MoveNext();
                    }
                }

                // Reached after either outcome of the execute. The early returns above skip it,
                // but oRS is still null at that point.
                Connection.CloseResults(oRS);

            }
            else
            {
                // Transfer-order branch: it uses the same form ID routing and early return as
                // above, but with the TO procedures. Rows fill the TO fields, plus Transfered
                // instead of Received.
                Command oCmd = new Command();
                Results oRS = null;
                CoICDetailBinTransactionLink oD = null;

                switch (lSourceFormID)
                {
                    case 11:
                    case 12:
                    case 210:
                    case 212:
                        if (lDetailBinID > 0)
                        {
                            oCmd.SetProcedure("SO_GetLinkedTransferOrders", 1);
                            oCmd.AddInt("@li_SODetailBinID", lDetailBinID);
                        }
                        else
                        {
                            return;
                        }
                        break;
                    case 75:
                    case 76:
                        if (lDetailBinID > 0)
                        {
                            oCmd.SetProcedure("SC_GetLinkedTransferOrders", 1);
                            oCmd.AddInt("@li_CallMaterialBinID", lDetailBinID);
                        }
                        else
                        {
                            return;
                        }
                        break;
                    default:
                        break;
                }

                if (Connection.ExecuteCommandWithRs(oCmd, out oRS))
                {
                    while (oRS.HasMoreRecords())
                    {
                        oD = new CoICDetailBinTransactionLink();

                        oD.TOID = oRS.FieldValueInt("TOID");
                        oD.TODetailID = oRS.FieldValueInt("DetailID");
                        oD.TONumber = oRS.FieldValueString("TONumber");
                        oD.SourceWarehouse = oRS.FieldValueString("SourceWarehouse");
                        oD.TransDate = oRS.FieldValueDateTime("Date");
                        oD.ReqDate = oRS.NZFieldValueDateTime("ReqDate");
                        oD.Quantity = oRS.FieldValueDouble("Quantity");
                        oD.Canceled = oRS.FieldValueDouble("Canceled");
                        oD.Transfered = oRS.FieldValueDouble("Transfered");
                        oD.NewLink = false;

                        this._col.Add(oD);
                        oD = null;

                        oRS.MoveNext();
                    }
                }

                Connection.CloseResults(oRS);
            }
        }

        /// <summary>
        /// Appends the candidate orders returned for ItemID and lShipToCustomerID, each with
        /// ShipTo, QuantityAvailable and NewLink set to true. Unlike LoadLinks there is no early
        /// return, so a procedure runs on every call, chosen by TypeID alone.
        /// </summary>
        public void LoadAvailableLinks(int lSourceFormID,
            int lShipToCustomerID,
            int lBranchID,
            int lWarehouseID,
            bool bIncludePOBaseType,
            bool bIncludeRTVBaseType,
            bool bReturn)
        {
            if (TypeID == 1)
            {
                Command oCmd = new Command();
                Results oRS = null;
                CoICDetailBinTransactionLink oD = null;

                oCmd.SetProcedure("PO_GetAvailablePurchaseOrdersLinks", 6);
                oCmd.AddInt("@vi_ItemID", ItemID);
                oCmd.AddInt("@vi_ShipToCustomerID", lShipToCustomerID);

                // With branch filtering on, the cached branch ID list goes to the procedure as one
                // string parameter of length 255. With it off, an empty string is sent instead.
                if (Core.FilterByBranches == true)
                {
                    oCmd.AddString("@vs_BranchIDs", Core.Cache.BranchIDList, 255);
                }
                else
                {
                    oCmd.AddString("@vs_BranchIDs", "", 255);
                }
                // These three flags are sent only on the purchase-order side.
                oCmd.AddBool("@vi_IncludePOBaseType", bIncludePOBaseType);
                oCmd.AddBool("@vi_IncludeRTVBaseType", bIncludeRTVBaseType);
                oCmd.AddBool("@vb_Return", bReturn);

                if (Connection.ExecuteCommandWithRs(oCmd, out oRS))
                {
                    while (oRS.HasMoreRecords())
                    {
                        oD = new CoICDetailBinTransactionLink();

                        oD.POID = oRS.FieldValueInt("POID");
                        oD.PODetailID = oRS.NZFieldValueInt("DetailID");
                        oD.PONumber = oRS.FieldValueString("PONumber");
                        oD.VendorName = oRS.FieldValueString("VendorName");
                        oD.VendorNumber = oRS.FieldValueString("VendorNumber");
                        oD.ShipTo = oRS.FieldValueString("ShipTo");
                        oD.TransDate = oRS.FieldValueDateTime("Date");
                        oD.ReqDate = oRS.NZFieldValueDateTime("ReqDate");
                        oD.Quantity = oRS.FieldValueDouble("Quantity");
                        oD.QuantityAvailable = oRS.FieldValueDouble("QuantityAvailable");
                        oD.Purchaser = oRS.NZFieldValueString("Purchaser");
                        // Cost comes from the Price column and is read only on this side, so
                        // transfer-order candidates keep a cost of 0.
                        oD.Cost = oRS.FieldValueCurrency("Price");
                        oD.Locked = oRS.FieldValueBool("Locked");
                        // Every candidate row is flagged as a new link.
                        oD.NewLink = true;

                        this._col.Add(oD);
                        oD = null;

                        oRS.MoveNext();
                    }
                }

                Connection.CloseResults(oRS);
            }
            else
            {
                Command oCmd = new Command();
                Results oRS = null;
                CoICDetailBinTransactionLink oD = null;

                oCmd.SetProcedure("TO_GetAvailableTransferOrdersLinks", 3);
                oCmd.AddInt("@vi_ItemID", ItemID);
                oCmd.AddInt("@vi_ShipToCustomerID", lShipToCustomerID);
                // The destination warehouse is sent only on the transfer-order side. These rows
                // carry no vendor, purchaser or cost.
                oCmd.AddInt("@vi_DestWarehouseID", lWarehouseID);


                if (Connection.ExecuteCommandWithRs(oCmd, out oRS))
                {
                    while (oRS.HasMoreRecords())
                    {
                        oD = new CoICDetailBinTransactionLink();

                        oD.TOID = oRS.FieldValueInt("TOID");
                        oD.TODetailID = oRS.NZFieldValueInt("DetailID");
                        oD.TONumber = oRS.FieldValueString("TONumber");
                        oD.SourceWarehouse = oRS.FieldValueString("SourceWarehouse");
                        oD.ShipTo = oRS.FieldValueString("ShipTo");
                        oD.TransDate = oRS.FieldValueDateTime("Date");
                        oD.ReqDate = oRS.NZFieldValueDateTime("ReqDate");
                        oD.Quantity = oRS.FieldValueDouble("Quantity");
                        oD.QuantityAvailable = oRS.FieldValueDouble("QuantityAvailable");
                        oD.Locked = oRS.FieldValueBool("Locked");
                        oD.NewLink = true;

                        this._col.Add(oD);
                        oD = null;

                        oRS.MoveNext();
                    }
                }

                Connection.CloseResults(oRS);
            }
        }
    }
}
