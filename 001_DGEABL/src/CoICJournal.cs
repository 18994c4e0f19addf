/*
 * Persists an inventory-control journal (a header with its lines and their bins) and reloads it by
 * id. Save checks rights and validates every line's bin split before opening a transaction. It
 * then assigns a journal number if needed and inserts the header, the lines and the bins. Next it
 * runs the posting procedure, records equipment tracking history and saves any equipment builds,
 * and it commits only after all of these succeed. The tracking list is built lazily from the
 * current Details and cached in a field shared by the TrackingEquipments getter and Save.
 * EquipmentBuilds accumulates through AddtoEquipmentBuild until Save writes it.
 */
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
namespace DG.EA.BL
{
    using DG.Environment;
    [ProgId("CoICJournal_NET.CoICJournal")]
    public class CoICJournal
    {
        #region Variables
        private const string ME_NAME = "CoICJournal";

        #region Parameters

        public int DatePeriod { get; set; }
        public int Period { get; set; }
        public int WarehouseID { get; set; }
        public int AdjustmentCodeID { get; set; }

        #endregion

        #region Daughters
        /// <summary>
        /// Cached tracking list built by LoadTrackingEquipments. It stays null when equipment
        /// tracking is disabled, so each read of TrackingEquipments retries the load.
        /// </summary>
        CoSCTrackingEquipments _objTrEquipments = null;
        int _lNoteID = 0;
        int _lNoteFlag = 0;
        #endregion

        #endregion Variables

        #region Properties
        public string JournalNumber { get; set; } = string.Empty;
        public string JournalType
        { get; set; } = string.Empty;

        public DateTime TransDate
        { get; set; } = DB.Utils.Basic.DateNull;

        public string Description
        { get; set; } = string.Empty;

        #endregion Properties

        #region Child Collections

        public CoICJournalDetails Details
        { get; set; } = new CoICJournalDetails();

        /// <summary>
        /// One entry per parent equipment, filled by AddtoEquipmentBuild and written by
        /// SaveEquipmentBuilds, which Save calls.
        /// </summary>
        public List<CoSCEquipmentSubComponents> EquipmentBuilds = new List<CoSCEquipmentSubComponents>();
        #endregion

        #region Public Interface

        /// <summary>
        /// Returns a fresh, unattached line. It is not added to Details, so Save only writes it
        /// once the caller puts it there.
        /// </summary>
        public CoICJournalDetail CreateJournalDetail()
        {
            CoICJournalDetail oDetail = new CoICJournalDetail();
            return oDetail;
        }

        public int TransactionTypeID
        {
            get
            {
                int lngRet = -1;
                switch (JournalType)
                {
                    case "R":
                        lngRet = 32;
                        break;
                    case "I":
                        lngRet = 47;
                        break;
                    case "CA":
                        lngRet = 33;
                        break;
                    default:
                        break;
                }
                return lngRet;
            }
        }

        /// <summary>
        /// Builds the list on first read from whatever Details holds at that moment. Call
        /// ClearTrackingEquipments after changing lines so the next read rebuilds it.
        /// </summary>
        public CoSCTrackingEquipments TrackingEquipments
        {
            get
            {
                if (_objTrEquipments == null)
                {
                    LoadTrackingEquipments();
                }

                return _objTrEquipments;
            }
        }

        /// <summary>
        /// Set only by Load when a row is found. Save returns the new id but does not store it
        /// here.
        /// </summary>
        int _lID = 0;

        public int ID
        {
            get { return _lID; }
        }

        public int NoteID
        {
            get { return _lNoteID; }
            set { _lNoteID = value; }
        }

        public int NoteFlag
        {
            get { return _lNoteFlag; }
            set { _lNoteFlag = value; }
        }

        /// <summary>
        /// Starts at IDNull. When it holds a value on a CA journal, LoadTrackingEquipments skips
        /// lines whose item and serial number are already tracked.
        /// </summary>
        int _iAllocatedVoucherID = DB.Utils.Basic.IDNull;

        public int AllocatedVoucherID
        {
            get { return _iAllocatedVoucherID; }
            set { _iAllocatedVoucherID = value; }
        }
        /// <summary>
        /// Returns the new JournalID. Any exception before CommitTrans leaves localTransaction set,
        /// so the finally block rolls back every insert made here.
        /// </summary>
        public int Save()
        {
            int lngRetID = 0;
            SQLStatement objSQL = null;
            bool localTransaction = false;
            Command oCommand = null;

            double dblCalcQtyTotal = 0;
            int lngOrigItemID = 0;
            int lngPhysicalInventoryID = 0;

            bool blnCalcBranchGlCr = false;

            try
            {

                // Check for Security Rights
                Core.CheckRights("ICAdjustments", Core.CO_RIGHTS_ENUM.securityInsert);

                // The bins of each line must add up to exactly the line quantity, compared as
                // decimals, so fractional splits such as tenths add up. For example, bins of 3 and
                // 2 pass a line of 5, but a line of 4 throws and nothing is written.
                for (int iDetailIdx = 0; iDetailIdx < Details.Count; iDetailIdx++)
                {
                    dblCalcQtyTotal = 0;

                    switch (JournalType)
                    {
                        case "R":
                            {
                                blnCalcBranchGlCr = Details[iDetailIdx].Quantity > 0;
                                break;
                            }
                        case "I":
                            {
                                blnCalcBranchGlCr = Details[iDetailIdx].Quantity < 0;
                                break;
                            }
                        case "CA":
                            {
                                blnCalcBranchGlCr = Details[iDetailIdx].Quantity > 0;
                                break;
                            }
                    }
                    for (int iBinIdx = 0; iBinIdx < Details[iDetailIdx].Bins.Count; iBinIdx++)
                    {
                        dblCalcQtyTotal = dblCalcQtyTotal + Details[iDetailIdx].Bins[iBinIdx].Quantity;

                        // A bin belonging to a different balance sheet group than its line needs
                        // intercompany accounts. The line receives the "to" account and the bin
                        // the "from" account, and both are later written with their rows.
                        if ((Details[iDetailIdx].BalanceSheetGroupID != DB.Utils.Basic.IDNull)
                            && (Details[iDetailIdx].BalanceSheetGroupID != Details[iDetailIdx].Bins[iBinIdx].BalanceSheetGroupID))
                        {
                            // Intercompany detail
                            int lngInterCompanyToGLID = DB.Utils.Basic.IDNull;
                            int lngInterCompanyFromGLID = DB.Utils.Basic.IDNull;
                            CoConnection.Instance.GL.BalanceSheetGroups.GetIntercompanyAccounts(blnCalcBranchGlCr, Details[iDetailIdx].BalanceSheetGroupID, Details[iDetailIdx].Bins[iBinIdx].BalanceSheetGroupID, ref lngInterCompanyToGLID, ref lngInterCompanyFromGLID);
                            Details[iDetailIdx].IntercompanyGLID = lngInterCompanyToGLID;
                            Details[iDetailIdx].Bins[iBinIdx].IntercompanyGLID = lngInterCompanyFromGLID;
                        }
                    }

                    if ((decimal)Details[iDetailIdx].Quantity != (decimal)dblCalcQtyTotal)
                    {
                        throw new InformationalException("The quantity distribution of the bins does not match.\r\n\r\n - Line Item: '" + (iDetailIdx + 1) + "' - Item number: '" + Details[iDetailIdx].Item + "'");
                    }

                }

                // Builds the tracking list before the transaction opens, so equipment lookups
                // happen before any rows are written.
                if (_objTrEquipments == null)
                {
                    LoadTrackingEquipments();
                }

                // localTransaction is passed by ref, and the finally block depends on it still
                // being true to know a rollback is needed.
                Connection.BeginTrans("CoICJournal.Save", ref localTransaction);

                bool blnGenerateNewNumber = false;
                Results objResult = null;



                // Only a placeholder journal number triggers generation, while an explicit number
                // is saved as given.
                if (Consts.IsNextRegCounterKey(this.JournalNumber))
                {
                    blnGenerateNewNumber = true;

                    while (blnGenerateNewNumber)
                    {
                        // Draws the next counter value for this journal type. It is retried while
                        // that number already exists for the same type, so numbers entered by hand
                        // are skipped.
                        this.JournalNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.JOURNAL_NUM_COUNTERS, this.JournalType);

                        // GetResults returning false means no row matched, so the drawn number is
                        // free and the loop ends.
                        if (!Connection.GetResults("SELECT 1 FROM ICJournal WHERE Type = " + Basic.SQLQuotedString(this.JournalType)
                            + " AND JournalNumber = " + Basic.SQLQuotedString(this.JournalNumber), out objResult))
                        {
                            blnGenerateNewNumber = false;
                        }

                        // Closed on every pass, including the last, before another query or a new
                        // number is drawn.
                        Connection.CloseResults(objResult);
                    }
                }


                // Save ICJournal
                lngRetID = Core.GetCounter("ICJournal", "JournalID");

                // A single SQLStatement is reused for the header, line, bin and physical inventory
                // writes. Reset switches its target table and clears earlier fields.
                objSQL = new SQLStatement();
                objSQL.Reset("ICJournal");
                objSQL.addInt("JournalID", lngRetID);
                objSQL.addString("JournalNumber", this.JournalNumber);
                objSQL.addString("Type", this.JournalType);
                objSQL.addInt("TransactionTypeID", this.TransactionTypeID);
                objSQL.addDate("Date", this.TransDate);
                objSQL.addInt("DatePeriod", this.DatePeriod);
                objSQL.addInt("Period", this.Period);
                objSQL.addString("Description", this.Description);
                objSQL.addZNInt("WarehouseID", this.WarehouseID);
                objSQL.addZNInt("AdjustmentCodeID", this.AdjustmentCodeID);
                objSQL.addZNInt("NoteID", NoteID);
                objSQL.addInt("NoteFlag", NoteFlag);
                objSQL.addZNInt("AllocatedVoucherID", AllocatedVoucherID);
                objSQL.addString("CreatorID", Common.AppUserName);
                objSQL.addString("UpdatorID", Common.AppUserName);
                Connection.ExecuteStatement(objSQL);


                for (int iDetailIdx = 0; iDetailIdx < this.Details.Count; iDetailIdx++)
                {

                    // DetailID is the 1-based position in Details. For example, the third line
                    // gets DetailID 3, and its bins reuse the same value so they join back to it.
                    objSQL.Reset("ICJournalDetails");
                    objSQL.addInt("JournalID", lngRetID);
                    objSQL.addInt("DetailID", iDetailIdx + 1);
                    objSQL.addZNInt("ItemID", this.Details[iDetailIdx].ItemID);
                    objSQL.addString("SerialNumber", this.Details[iDetailIdx].SerialNumber);
                    objSQL.addInt("StockTypeID", this.Details[iDetailIdx].StockTypeID);
                    objSQL.addDouble("Quantity", this.Details[iDetailIdx].Quantity);
                    objSQL.addCurrency("Cost", this.Details[iDetailIdx].Cost);
                    objSQL.addInt("InventoryGLID", this.Details[iDetailIdx].InventoryGLID);
                    objSQL.addZNInt("InventoryDeptID", this.Details[iDetailIdx].InventoryDeptID);
                    objSQL.addZNInt("AdjGLID", this.Details[iDetailIdx].AdjGLID); // offset
                    objSQL.addZNInt("AdjDeptID", this.Details[iDetailIdx].AdjDeptID); // offset
                    objSQL.addInt("GLID", this.Details[iDetailIdx].GLID);
                    objSQL.addZNInt("DeptID", this.Details[iDetailIdx].DeptID);
                    objSQL.addZNInt("BranchID", this.Details[iDetailIdx].BranchID);
                    objSQL.addZNInt("DivisionID", this.Details[iDetailIdx].DivisionID);
                    objSQL.addZNInt("BalanceSheetGroupID", this.Details[iDetailIdx].BalanceSheetGroupID);
                    objSQL.addZNInt("IntercompanyGLID", this.Details[iDetailIdx].IntercompanyGLID);
                    objSQL.addInt("EntryModeFlag", this.Details[iDetailIdx].EntryModeFlag);
                    objSQL.addString("CreatorID", Common.AppUserName);
                    objSQL.addString("UpdatorID", Common.AppUserName);
                    Connection.ExecuteStatement(objSQL);


                    // The physical inventory id is read per line, and only lines with a positive
                    // id mark their count record as posted.
                    lngOrigItemID = this.Details[iDetailIdx].ItemID;
                    lngPhysicalInventoryID = this.Details[iDetailIdx].PhysicalInventoryID;

                    for (int iBinIdx = 0; iBinIdx < this.Details[iDetailIdx].Bins.Count; iBinIdx++)
                    {

                        objSQL.Reset("ICJournalDetailBins");
                        objSQL.addInt("JournalID", lngRetID);
                        objSQL.addInt("DetailID", iDetailIdx + 1);
                        objSQL.addInt("WarehouseID", this.Details[iDetailIdx].Bins[iBinIdx].WarehouseID);
                        objSQL.addInt("BinID", this.Details[iDetailIdx].Bins[iBinIdx].BinID);
                        objSQL.addInt("BranchID", this.Details[iDetailIdx].Bins[iBinIdx].BranchID);
                        objSQL.addInt("DivisionID", this.Details[iDetailIdx].Bins[iBinIdx].DivisionID);
                        objSQL.addInt("BalanceSheetGroupID", this.Details[iDetailIdx].Bins[iBinIdx].BalanceSheetGroupID);
                        objSQL.addZNInt("IntercompanyGLID", this.Details[iDetailIdx].Bins[iBinIdx].IntercompanyGLID);
                        objSQL.addZNInt("TargetTransactionTypeID", this.Details[iDetailIdx].Bins[iBinIdx].TargetTransactionTypeID);
                        objSQL.addZNInt("TargetTransactionDetailTableRecordID", this.Details[iDetailIdx].Bins[iBinIdx].TargetTransactionDetailTableRecordID);
                        objSQL.addInt("TargetTransactionDetailTableFlag", this.Details[iDetailIdx].Bins[iBinIdx].TargetTransactionDetailTableFlag);
                        objSQL.addDouble("Quantity", this.Details[iDetailIdx].Bins[iBinIdx].Quantity);
                        objSQL.addString("CreatorID", Common.AppUserName);
                        objSQL.addString("UpdatorID", Common.AppUserName);
                        Connection.ExecuteStatement(objSQL);

                        // This runs once per bin, so a line with several bins issues the same
                        // update several times, and a line with no bins marks nothing.
                        if (lngPhysicalInventoryID > 0)
                        {
                            objSQL.Reset("ICPhysicalInventory");
                            objSQL.addString("Posted", "Y");
                            objSQL.Where.Append("PhysicalInventoryID = [@PhysicalInventoryID] ");
                            objSQL.Where.addInt("@PhysicalInventoryID", lngPhysicalInventoryID);
                            Connection.ExecuteStatement(objSQL, SQLStatement.StatementType.smtUpdate);
                        }

                    }

                }

                // Posting runs only after the header, lines and bins are all inserted, because the
                // procedure is given just the new JournalID.
                oCommand = new Command();
                oCommand.SetProcedure("IC_PostJournal");
                oCommand.AddID("@vi_JournalID", lngRetID);
                Connection.ExecuteCommand(oCommand);
                oCommand = null;

                // History is written only when tracking produced at least one entry. It uses the
                // final journal number and the new id.
                if (_objTrEquipments != null)
                {
                    if (_objTrEquipments.Count > 0)
                    {
                        CoDBUtilities.EquipmentHistoryTracking_Save(ref _objTrEquipments, this.TransDate, this.JournalNumber, this.Period,
                            this.TransactionTypeID, "", lngRetID);
                    }
                }

                // Runs after the number is final, because each build's description is stamped with
                // it.
                SaveEquipmentBuilds();

                Connection.CommitTrans("CoICJournal.Save", ref localTransaction);
                // Runs after the commit, so it does not take part in this journal's rollback.
                CoDBUtilities.ExecuteDelayedTransactionFinalPost(this.TransactionTypeID);



                return lngRetID;
            }
            finally
            {
                // Still true only when CommitTrans was not reached, as when an exception was
                // thrown.
                if (localTransaction)
                {
                    Connection.RollbackTrans("CoICJournal.Save", localTransaction);
                }
            }

        }

        /// <summary>
        /// Public so it can run alone, and it follows the same localTransaction pattern as Save. If
        /// any build fails to save, the rollback also undoes the builds saved before it.
        /// </summary>
        public void SaveEquipmentBuilds()
        {
            bool localTransaction = false;

            try
            {
                Connection.BeginTrans("CoICJournal.SaveEquipmentBuilds", ref localTransaction);

                for (int iIdx = 0; iIdx < EquipmentBuilds.Count; iIdx++)
                {
                    // Overwrites each build's description with "JournalNumber : Description". For
                    // example, journal J100 with description "Recount" gives "J100 : Recount".
                    EquipmentBuilds[iIdx].Build.Description = this.JournalNumber + " : " + this.Description;
                    EquipmentBuilds[iIdx].Save();
                }

                Connection.CommitTrans("CoICJournal.SaveEquipmentBuilds", ref localTransaction);

            }
            finally
            {
                if (localTransaction)
                {
                    Connection.RollbackTrans("CoICJournal.SaveEquipmentBuilds", localTransaction);
                }
            }

        }

        /// <summary>
        /// Fills the header only when a row is found, but reloads the details either way. It
        /// returns true when the journal was found.
        /// </summary>
        public bool Load(int lJournalID)
        {

            Results objRst = null;
            bool bFound = false;

            // A false return leaves the current header values untouched, so a failed Load does not
            // reset properties set earlier.
            if (Connection.GetResults("SELECT * FROM ICJournal WHERE JournalID = " + lJournalID, out objRst))
            {
                _lID = lJournalID;
                bFound = true;
                this.JournalNumber = objRst.FieldValueString("JournalNumber");
                this.JournalType = objRst.FieldValueString("Type").Trim();
                this.TransDate = objRst.FieldValueDateTime("Date");
                this.DatePeriod = objRst.FieldValueInt("DatePeriod");
                this.Period = objRst.FieldValueInt("Period");
                this.Description = objRst.FieldValueString("Description");
                this.WarehouseID = objRst.NZFieldValueInt("WarehouseID");
                this.AdjustmentCodeID = objRst.NZFieldValueInt("AdjustmentCodeID");
                this.NoteID = objRst.NZFieldValueInt("NoteID");
                this.NoteFlag = objRst.FieldValueInt("NoteFlag");
            }

            Connection.CloseResults(objRst);

            // Runs whether or not the header was found. With a missing id the details end up
            // cleared, or reloaded for that id.
            LoadDetails(lJournalID);

            return bFound;
        }

        /// <summary>
        /// Clears first, so an id of zero or below leaves Details empty instead of keeping old
        /// lines.
        /// </summary>
        void LoadDetails(int lJournalID)
        {
            this.Details.Clear();

            if (lJournalID > 0)
            {
                this.Details.Load(lJournalID);
            }
        }

        /// <summary>
        /// Dropping the cache makes the next TrackingEquipments read or Save rebuild the list from
        /// the current lines.
        /// </summary>
        public void ClearTrackingEquipments()
        {
            _objTrEquipments = null;
        }

        /// <summary>
        /// When tracking is disabled nothing is created and the field stays null. Save then skips
        /// history because of its null check.
        /// </summary>
        void LoadTrackingEquipments()
        {

            CoSCTrackingEquipment objTrEquipment = null;
            CoSCEquipment objEquipment = null;

            if (CoDBUtilities.ClientRegistry.EquipmentTrackingEnabled == true)
            {
                _objTrEquipments = new CoSCTrackingEquipments();

                for (int iDetailIdx = 0; iDetailIdx < this.Details.Count; iDetailIdx++)
                {

                    // Only lines with a serial number can map to tracked equipment.
                    if (this.Details[iDetailIdx].SerialNumber.Length > 0)
                    {

                        objEquipment = this.Details[iDetailIdx].get_Equipment();

                        // For an allocated CA journal, a line repeating an item and serial already
                        // in the list is dropped. Only the first occurrence is tracked.
                        if ((this.JournalType == "CA") && (_iAllocatedVoucherID != DB.Utils.Basic.IDNull))
                        {
                            for (int iEqIdx = 0; iEqIdx < _objTrEquipments.Count; iEqIdx++)
                            {
                                if ((this.Details[iDetailIdx].ItemID == _objTrEquipments[iEqIdx].Equipment.ItemID)
                                    && ((this.Details[iDetailIdx].SerialNumber == _objTrEquipments[iEqIdx].Equipment.SerialNumber)))
                                {
                                    objEquipment = null;
                                    break;
                                }
                            }
                        }

                        if (objEquipment != null)
                        {
                            if (objEquipment.Track)
                            {
                                objTrEquipment = _objTrEquipments.Create();
                                objTrEquipment.Equipment = objEquipment;
                                objTrEquipment.TrackingTransDetailID = iDetailIdx;
                                objTrEquipment.Quantity = this.Details[iDetailIdx].Quantity;

                                // Reads the branch from the first bin, so a tracked line must have
                                // at least one bin.
                                objTrEquipment.TransBranchID = this.Details[iDetailIdx].Bins[0].BranchID;

                                _objTrEquipments.Add(objTrEquipment);
                                objTrEquipment = null;
                            }
                        }

                        objEquipment = null;
                    }
                }
            }
        }

        /// <summary>
        /// Adds one line's subcomponent quantity to the build of the given parent equipment. It
        /// creates that build on first use and throws when no matching subcomponent exists.
        /// </summary>
        public void AddtoEquipmentBuild(CoICJournalDetail oDetail, int iParentEquipmentID, int iHostEquipmentBranchID, int iSubComponentID)
        {
            CoSCEquipmentSubComponents oEquipBuild = null;
            CoSCEquipmentSubComponent oEquipBuildItem = null;
            int iWhichItem = Consts.INDEX_INVALID;

            //find the parent equipment in the collection of builds
            for (int iIdx = 0; iIdx < EquipmentBuilds.Count; iIdx++)
            {
                // At most one build per parent is kept, and the first match is used.
                if (EquipmentBuilds[iIdx].ParentEquipmentID == iParentEquipmentID)
                {
                    oEquipBuild = EquipmentBuilds[iIdx];
                    break;
                }
            }
            //add a build
            if (oEquipBuild == null)
            {
                // A new build is loaded from the parent's stored subcomponents, so adjustments
                // apply on top of the existing configuration.
                oEquipBuild = new CoSCEquipmentSubComponents();
                oEquipBuild.Load(iParentEquipmentID);
                oEquipBuild.HostIsInStock = false; //build the master.  subcomponents will decrement host
                EquipmentBuilds.Add(oEquipBuild);
            }

            //we are either updating or adding so build the child
            oEquipBuildItem = new CoSCEquipmentSubComponent();

            iWhichItem = Consts.INDEX_INVALID;
            // find the appropriate detail
            if (iSubComponentID != DB.Utils.Basic.IDNull)
            {
                // A subcomponent id only gives a first guess. The checks below discard it when it
                // points at different equipment, or at a different item with the same serial
                // number.
                iWhichItem = oEquipBuild.FindSubcomponent(iSubComponentID);
                if (iWhichItem != Consts.INDEX_INVALID)
                {
                    if (oDetail.EquipmentID != DB.Utils.Basic.IDNull)
                    {
                        if (oEquipBuild.Item(iWhichItem).ChildEquipmentID != oDetail.EquipmentID)
                        {
                            iWhichItem = Consts.INDEX_INVALID;
                        }
                    }
                    else if ((oEquipBuild.Item(iWhichItem).ChildItemID != oDetail.ItemID &&
                                      oEquipBuild.Item(iWhichItem).SerialNumber == oDetail.SerialNumber))
                    {
                        iWhichItem = Consts.INDEX_INVALID;
                    }
                }
            }
            // If the id lookup missed or was discarded, the search falls back to the equipment id
            // when set, otherwise to item and serial number. The adjustment is cast to int, which
            // truncates toward zero, so 2.7 adds 2 and -1.5 adds -1.
            if (iWhichItem == Consts.INDEX_INVALID)
            {
                if (oDetail.EquipmentID != DB.Utils.Basic.IDNull)
                {
                    iWhichItem = oEquipBuild.FindEquipment(oDetail.EquipmentID);
                }
                else
                {
                    iWhichItem = oEquipBuild.FindItem(oDetail.ItemID, oDetail.SerialNumber);
                }
            }
            //update or add the item
            if (iWhichItem != Consts.INDEX_INVALID)
            {
                //kludge alert, the subcomponenentAdjustmentQuantity
                // is either + or - according to whether this item is being
                // added or subtracted, but assuming positive is fine for us
                oEquipBuild.Item(iWhichItem).Quantity += (int)oDetail.SubComponentAdjustmentQuantity;
            }
            else
            {
                // Thrown when no lookup matched, so the build collection is left unchanged for
                // this line.
                throw new InformationalException("Equipment accessory not found.");
            }
        }

        //The method returns the second divided line if needed, or null.
        public CoICJournalDetail DoUnitCostVsTargetTotalCostValidationAndSplitIfNecessary(CoICJournalDetail oOrigDetail, currency cTargetTotalCost)
        {
            // Returns null when no split is needed. The original line is changed only when a split
            // happens.
            CoICJournalDetail retval = null;
            // A split happens only when quantity times unit cost misses the target, more than one
            // unit is involved, and there is exactly one bin to adjust.
            if ((oOrigDetail.Quantity * oOrigDetail.Cost) != cTargetTotalCost && System.Math.Abs(oOrigDetail.Quantity) > 1 && oOrigDetail.Bins.Count == 1)
            {
                // The clone is taken before the original is reduced, so it starts with the same
                // bins and accounts.
                retval = (CoICJournalDetail)oOrigDetail.Clone();

                // The original keeps its unit cost but loses one unit from both the line and its
                // single bin, which keeps the bin sum equal to the quantity for Save's check.
                oOrigDetail.Quantity = oOrigDetail.Quantity - 1;
                oOrigDetail.Bins[0].Quantity = oOrigDetail.Bins[0].Quantity - 1;
                retval.Quantity = 1;
                retval.Bins[0].Quantity = 1;
                // The single-unit line absorbs the rounding difference. For example, 3 × 3.33 =
                // 9.99 against a target of 10.00 leaves 2 × 3.33 = 6.66, and the new line costs
                // 10.00 - 6.66 = 3.34, so the total is 10.00.
                retval.Cost = cTargetTotalCost - (oOrigDetail.Quantity * oOrigDetail.Cost);
            }
            return retval;
        }

        #endregion Public Interface

    }
}
