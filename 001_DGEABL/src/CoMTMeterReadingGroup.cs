/*
 * Holds one group of meter readings taken together for a piece of equipment on a reading date, and
 * loads, validates, saves and deletes the group and its readings through stored procedures. Load
 * fills the group's fields and then builds the reading list, matching each reading to the
 * equipment's meters and optionally adding blank readings for meters with no saved reading. Save
 * validates the readings, writes the group row and then every reading inside one transaction, and
 * can post a history entry. The readings share the group as ParentGroup. The group's own dirty
 * flag and the readings' flags together make up IsDirty.
 */
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Utils;
using System;
using System.Data.SqlTypes;
using System.Runtime.InteropServices;
using System.Text;
using DBCommand = DG.DB.Command;
using DBResults = DG.DB.Results;
using DBConnection = DG.DB.Connection;
using DBBasic = DG.DB.Utils.Basic;
using DBUtils = DG.DB.Utils;


namespace DG.EA.BL {
    /// <summary>
    /// Exposed to COM under this ProgId; implements the collectable interface so the group can sit
    /// in a CoCollection.
    /// </summary>
    [ProgId("CoMTMeterReadingGroup_NET.CoMTMeterReadingGroup")]
    public class CoMTMeterReadingGroup : DG.Utils.ICoCollectable {
        /// <summary>
        /// Module name passed to the resource lookup so the message keys below resolve within this
        /// class's section.
        /// </summary>
        private const string ME_NAME = "CoMTMeterReadingGroup";
        
        /// <summary>
        /// Database key of the group; zero or less means Save inserts a new row instead of
        /// updating.
        /// </summary>
        private int _lID = 0;
        private int _lEquipmentID = 0;
        private int _lMeterSourceID = 0;
        private int _lReferenceID = 0;
        private string _sReference = string.Empty;
        private string _sSubReference = string.Empty;
        private int _lTransactionTypeID = 0;
        /// <summary>
        /// Starts as the library's null date; the ReadingDate setter and FutureReadingsExist both
        /// depend on whether it is null.
        /// </summary>
        private DateTime _dReadingDate = DBBasic.DateNull;
        private DateTime _dOverrideBillingDate = DBBasic.DateNull;
        private bool _bDeleted = false;
        /// <summary>
        /// Set only by this group's own setters and list changes; the IsDirty property also looks
        /// at each reading's flag.
        /// </summary>
        private bool _bIsDirty = false;
        private bool _bIsValid = false;
        private bool _bUsedByWarranty = false;

        /// <summary>
        /// Ordered list of readings; positions are the indexes used by the indexer, Remove and
        /// every loop in this class.
        /// </summary>
        private CoCollection<CoMTMeterReading> _oMeterReadingList;
        /// <summary>
        /// Cache for MeterSource, loaded on first read and dropped when MeterSourceID changes.
        /// </summary>
        private CoMTMeterSource _oMeterSource;

        /// <summary>
        /// Nulls the TGAttribute reference on every reading in the group.
        /// </summary>
        public void ClearAttributeReference()
        {
            for (int lIdx = 0; lIdx < Count; lIdx++) {
                _oMeterReadingList.get_Item(lIdx).TGAttribute = null;
            }
        }


        /// <summary>
        /// Read by CanBeDeletedInvalidated to block deletion or invalidation. Unlike most setters
        /// here it does not mark the group dirty.
        /// </summary>
        public bool UsedByWarranty
        {
            get{ return _bUsedByWarranty; }
            set{ _bUsedByWarranty = value;}
        }

        /// <summary>
        /// Returns 0 rather than failing when the list has not been created, so every loop over
        /// Count is skipped in that state.
        /// </summary>
        public int Count {
            get {
                if (_oMeterReadingList != null) {
                    return _oMeterReadingList.Count;
                } else {
                    return 0;
                }
            }
        }

        public int ID {
            get { return _lID; }
            set { 
                _lID = value;
                _bIsDirty = true;
            }
        }

        public int EquipmentID {
            get { return _lEquipmentID; }
            set { 
                _lEquipmentID = value;
                _bIsDirty = true;
            }
        }

        /// <summary>
        /// Changing the date unlinks each reading from its previous and next readings and clears
        /// HasReadingBeenValidated, so AreAllReadingsValidated runs Validate again against the new
        /// date. Setting the same non-null date returns early and leaves the readings and dirty
        /// flag alone. Assigning a date while the current one is null always runs the reset.
        /// </summary>
        public DateTime ReadingDate {
            get { return _dReadingDate; }
            set { 
                if (!(DBUtils.Basic.IsDateNull(_dReadingDate)) && _dReadingDate == value)
                    return;

                for (int lIdx = 0; lIdx < Count; lIdx++) {
                    _oMeterReadingList.get_Item(lIdx).ClearPreviousMeterReading();
                    _oMeterReadingList.get_Item(lIdx).ClearNextMeterReading();
                    _oMeterReadingList.get_Item(lIdx).HasReadingBeenValidated = false;
                }                    
                _dReadingDate = value;
                _bIsDirty = true;
            }
        }

        public DateTime OverrideBillingDate {
            get { return _dOverrideBillingDate; }
            set { 
                _dOverrideBillingDate = value;
                _bIsDirty = true;
            }
        }

        public bool IsValid {
            get { return _bIsValid; }
            set { 
                _bIsValid = value;
                _bIsDirty = true;
            }
        }

        /// <summary>
        /// Only a real change marks the group dirty and drops the cached MeterSource, so the next
        /// MeterSource read loads the new source.
        /// </summary>
        public int MeterSourceID {
            get { return _lMeterSourceID; }
            set { 
                if (_lMeterSourceID != value) {
                    _lMeterSourceID = value;
                    _oMeterSource = null;
                    _bIsDirty = true;
                }
            }
        }

        public int ReferenceID {
            get { return _lReferenceID; }
            set { 
                _lReferenceID = value;
                _bIsDirty = true;
            }
        }

        public string Reference {
            get { return _sReference; }
            set { 
                _sReference = value;
                _bIsDirty = true;
            }
        }

        public string SubReference {
            get { return _sSubReference; }
            set { 
                _sSubReference = value;
                _bIsDirty = true;
            }
        }

        /// <summary>
        /// Marks dirty only on a real change; CanBeDeletedInvalidated compares this value when
        /// deciding whether deletion is allowed.
        /// </summary>
        public int TransactionTypeID {
            get { return _lTransactionTypeID; }
            set { 
                if (_lTransactionTypeID != value) {
                    _lTransactionTypeID = value;
                    _bIsDirty = true;
                }
            }
        }

        public bool Deleted {
            get { return _bDeleted; }
            set { 
                _bDeleted = value;
                _bIsDirty = true;
            }
        }

        /// <summary>
        /// True when the group's own flag is set or when any reading reports itself dirty; the
        /// readings are only checked when the group's own flag is false.
        /// </summary>
        public bool IsDirty {
            get { 
                bool bResult = false;

                bResult = _bIsDirty;
                if (!_bIsDirty) {
                    for (int lIdx = 0; lIdx < Count; lIdx++) {
                        bResult = bResult || this[lIdx].IsDirty;
                    }
                }
                return bResult;
            }
        }


        /// <summary>
        /// Lazily loads the source by ID on first access and keeps it. With an ID of zero or less
        /// it returns whatever is cached, which is null unless a source was loaded earlier.
        /// </summary>
        public CoMTMeterSource MeterSource {
            get {
                if (_oMeterSource == null && _lMeterSourceID > 0) {
                    _oMeterSource = new CoMTMeterSource();
                    _oMeterSource.Load(_lMeterSourceID);
                }
                return _oMeterSource;
            }
        }


        /// <summary>
        /// Applies the same billing flag to every reading, for example after a group is invalidated
        /// or restored.
        /// </summary>
        public void SetIsValidForBillingValueOnAllMeterReadings(bool bValue)
        {
            for (int lIndex = 0; lIndex < Count; lIndex++) {
                this[lIndex].IsValidForBilling = bValue;
            }
        }


        /// <summary>
        /// Starts true and returns false as soon as it meets a non-virtual reading whose meter
        /// requires a reading and which matches the -1 check below. AreAllReadingsEmpty treats -1
        /// as the empty Display value. Readings whose meters don't require a reading never fail it.
        /// </summary>
        public bool RequirementsAreMet {
            get {
                bool bResult = false;

                bResult = true;
                for (int lIndex = 0; lIndex < Count; lIndex++) {
                    if (this[lIndex].Meter.RequireReading) {
                        if ((this[lIndex].Display == -1d) || (this[lIndex].Actual == -1d) && this[lIndex].IsValid) {
                            if (!this[lIndex].IsVirtualMeter) { //This check doesn't need to be done for virtual meters as they only happen to have been reset as result of actual meter chgs
                                return false;
                            }
                        }
                    }
                }
                return bResult;
            }
        }

        /// <summary>
        /// The setter re-parents the reading to this group before storing it and marks the group
        /// dirty, unlike loading, which adds without marking dirty.
        /// </summary>
        public CoMTMeterReading this[int lIndex] {
            get { return _oMeterReadingList.get_Item(lIndex); }
            set { 
                value.ParentGroup = this;
                _oMeterReadingList.set_Item(lIndex, value);
                _bIsDirty = true;
            }
        }

        /// <summary>
        /// Looks up the group that owns the given reading with a single-value query and loads it
        /// with overridden readings included, reading list built, and no blank placeholders.
        /// </summary>
        public bool LoadByMeterReadingID(int lMeterReadingID) 
        {
            int lMeterReadingGroupID = DBBasic.IDNull;

            // If no row matches, the returned value decides the outcome: Load returns false for a
            // negative ID.
            lMeterReadingGroupID= DBConnection.GetSingleDBValueInt("MeterReadingGroupID", "MTMeterReadings", "MeterReadingID = " + lMeterReadingID.ToString());

            return Load(lMeterReadingGroupID, null, false, false, false);
        }


        /// <summary>
        /// Loads the group's fields from the stored procedure, or from the current row of oRsIN
        /// when the caller already has a result set open. Unless bLoadGroupOnly is set, it then
        /// loads the equipment's meters and the group's readings. bNonOverriddenOnly is passed to
        /// the reading query. bLoadNonSavedMeterReadings adds a blank reading for each meter that
        /// has no saved reading. Returns false for a negative ID, a failed group query, or a failed
        /// meter load; on success the group is marked clean.
        /// </summary>
        public bool Load(int lMeterReadingGroupID, DBResults oRsIN, bool bNonOverriddenOnly, bool bLoadGroupOnly,
            bool bLoadNonSavedMeterReadings) {
            DBCommand oCmd = null;
            DBResults oRs = null;
            CoMTMeterReading oMeterReading = null;
            // Collects " #id# " markers for every meter that got a saved reading, used later to
            // find meters with no saved reading.
            StringBuilder strbMeterIDs = new StringBuilder();
            strbMeterIDs.Append(string.Empty);
            CoMTMeters oMeters = null;

            if (lMeterReadingGroupID < 0)
                return false;
                
            // A caller-supplied result set is read at its current row and is not closed here; only
            // a result set opened by this method is closed.
            if (oRsIN != null)
                oRs = oRsIN;
            else {
                oCmd = new DBCommand();
                oCmd.SetProcedure("MT_MeterReadingGroups_Load", 1);
                oCmd.AddID( "@vi_MeterReadingGroupID", lMeterReadingGroupID);
                if (!DBConnection.ExecuteCommandWithRs(oCmd, out oRs)) {
                    if (oRsIN == null)
                        DBConnection.CloseResults(oRs);
                    oRs = null;
                    return false;
                }
                oCmd = null;
            }

            // Fields without the NZ prefix are read as-is; the NZ readers are used for the columns
            // that may be null.
            _lID = oRs.FieldValueInt("MeterReadingGroupID");
            _lEquipmentID = oRs.FieldValueInt("EquipmentID");
            _lMeterSourceID = oRs.FieldValueInt("MeterSourceID");
            _dReadingDate = oRs.FieldValueDateTime("ReadingDate");
            _dOverrideBillingDate = oRs.NZFieldValueDateTime("OverrideBillingDate");
            _lReferenceID = oRs.NZFieldValueInt("ReferenceID");
            _sReference= oRs.NZFieldValueString("Reference");
            _sSubReference = oRs.NZFieldValueString("SubReference");
            _lTransactionTypeID = oRs.NZFieldValueInt("TransactionTypeID");
            _bIsValid = oRs.FieldValueBool("IsValid");
            _bUsedByWarranty = oRs.FieldValueBool("UsedByWarranty");

            // Releases the group query's results before the reading query reuses oRs; with a
            // caller's set only the local reference is dropped.
            if (oRsIN == null)
                DBConnection.CloseResults(oRs);
            else 
                oRs = null;

            if (!(bLoadGroupOnly)) {
                oMeters = new DG.EA.BL.CoMTMeters();
                // Meters are loaded first because each reading needs its Meter object. If they
                // can't be loaded the method returns false after the group fields have already
                // been overwritten.
                if (!(oMeters.LoadMeters(_lEquipmentID, true)))
                    return false;

                oCmd = new DBCommand();
                oCmd.SetProcedure("MT_MeterReadings_List", 2);
                oCmd.AddID( "@vi_MeterReadingGroupID", lMeterReadingGroupID);
                oCmd.AddBool("@vb_NonOverriddenOnly", bNonOverriddenOnly);
                if (DBConnection.ExecuteCommandWithRs(oCmd, out oRs)) {
                    strbMeterIDs = new StringBuilder("");
                    // Each row is handed to the reading's own Load, which reads from the same
                    // result set. Readings whose Load fails are skipped. Readings whose MeterID
                    // matches no loaded meter are still added, without a Meter assigned here and
                    // without a marker.
                    while (oRs.HasMoreRecords()) {
                        oMeterReading = new CoMTMeterReading();
                        if (oMeterReading.Load(oRs.FieldValueInt("MeterReadingID"), oRs)) {
                            for (int lIdx = 0; lIdx < oMeters.Count; lIdx++) {
                                if (oMeters[lIdx].ID == oMeterReading.MeterID) {
                                    oMeterReading.Meter = oMeters[lIdx];
                                    strbMeterIDs.Append(" #" + oMeterReading.MeterID.ToString() + "# ");
                                    break;
                                }
                            }
                            // Internal add sets ParentGroup without marking the group dirty, so
                            // freshly loaded data reads as unchanged.
                            Add_Internally(ref oMeterReading);
                        }
                        oMeterReading = null;
                        oRs.MoveNext();
                    }

                    // Adds a reading for each meter whose marker is missing. For example, with
                    // saved readings for meters 3 and 12 the string is " #3#  #12# ", so meter 1
                    // gets a placeholder because "#1#" is not found. The surrounding # signs stop
                    // "#1#" from matching inside "#12#". IndexOf returns -1 when not found, so -1
                    // + 1 < 1 is the not-found test.
                    if (bLoadNonSavedMeterReadings) {
                        for (int lIdx = 0; lIdx < oMeters.Count; lIdx++) {
                            if (strbMeterIDs.ToString().IndexOf("#" + oMeters[lIdx].ID.ToString() + "#") + 1 < 1) {
                                oMeterReading = new CoMTMeterReading();
                                oMeterReading.MeterID = oMeters[lIdx].ID; //MTMeters.MeterID
                                oMeterReading.Meter = oMeters[lIdx];
                                Add_Internally(ref oMeterReading);
                                oMeterReading = null;
                            }
                        }
                    }                        
                }
                
                oMeters = null;
            }
            
            // Closes the reading query's results in either case; with a caller's set oRs is null
            // here when only the group was loaded.
            if (oRsIN == null)
                DBConnection.CloseResults(oRs);
            else if (oRs != null)
                DBConnection.CloseResults(oRs);

            oCmd = null;
            // Set last so the property setters never leave a freshly loaded group dirty.
            _bIsDirty = false;

            return true;
        }

        /// <summary>
        /// Convenience overloads: each missing flag defaults to false, except bNonOverriddenOnly,
        /// which defaults to true in the two shortest forms.
        /// </summary>
        public bool Load(int lMeterReadingGroupID, DBResults oRsIN, bool bNonOverriddenOnly, bool bLoadGroupOnly) {
            return Load (lMeterReadingGroupID, oRsIN, bNonOverriddenOnly, bLoadGroupOnly, false);
        }

        public bool Load(int lMeterReadingGroupID, DBResults oRsIN, bool bNonOverriddenOnly) {
            return Load(lMeterReadingGroupID, oRsIN, bNonOverriddenOnly, false, false);
        }

        public bool Load(int lMeterReadingGroupID, DBResults oRsIN) {
            return Load(lMeterReadingGroupID, oRsIN, true, false, false);
        }

        public bool Load(int lMeterReadingGroupID) {
            return Load(lMeterReadingGroupID, null, true, false, false);
        }

        /// <summary>
        /// Writes the group and all its readings in one transaction and returns the group ID, or
        /// IDNull when no reading will exist after the save. First it recomputes IsValid from the
        /// readings and copies estimate flags from physical meters to the virtual meters they feed.
        /// Then it validates, writes the group, stamps the ID on every reading and saves each
        /// reading. Finally it can post equipment history. AreAllReadingsValidated failing throws
        /// InformationalException before anything is written.
        /// </summary>
        public int Save(bool bPostToMTMeters, bool bPostToContractMeters, bool bPostToEquipmentHistory) {
            bool bInsert = false;
            bool bInTransaction = false;
            DBCommand oCmd = null;
            string sProcName = string.Empty;
            int nHistoryMode = 0;
            bool bContractResync = false;
            string strReason = string.Empty;
            int nResult;

            try {
                oCmd = null;
                sProcName = string.Empty;
                nHistoryMode = 0;
                bContractResync = false;
                strReason = string.Empty;

                // An ID of zero or less selects the insert procedure; any positive ID updates the
                // existing row.
                bInsert = (ID <= 0);
                if (bInsert) {
                    sProcName = "MT_MeterReadingGroups_Insert";
                } else {
                    sProcName = "MT_MeterReadingGroups_Update";
                }

                //Resync virtual meters if others were changed
                bContractResync = false;
                // The group is valid unless a reading that is not valid belongs to a meter that
                // requires a reading; readings on optional meters don't affect it. The field is
                // set directly, so this does not mark the group dirty.
                _bIsValid = true;
                for (int lIdx = 0; lIdx < Count; lIdx++) {
                    if (_oMeterReadingList.get_Item(lIdx).WillExistAfterSave())
                        bContractResync = true;
                    if (!_oMeterReadingList.get_Item(lIdx).IsValid && _oMeterReadingList.get_Item(lIdx).Meter.RequireReading)
                        _bIsValid = false;
                    // When a physical reading is an estimate or sits beside an overestimate, the
                    // same three flags are copied onto every virtual reading whose meter type is
                    // listed in that meter's IsIncludedInVirtuals. For example, a list of "4", "
                    // 9" copies the flags onto a virtual reading of type 9, because each entry is
                    // trimmed before comparing with the type ID as text.
                    if (_oMeterReadingList.get_Item(lIdx).PrevIsOverestimate || _oMeterReadingList.get_Item(lIdx).NextIsOverestimate || _oMeterReadingList.get_Item(lIdx).IsEstimate) {
                        if (!_oMeterReadingList.get_Item(lIdx).IsVirtualMeter) {
                            string[] strVirtualMeterTypes = _oMeterReadingList.get_Item(lIdx).Meter.IsIncludedInVirtuals;
                            if (strVirtualMeterTypes.Length > 0) {
                                for (int lIdx2 = 0; lIdx2 < Count; lIdx2++) {
                                    if (_oMeterReadingList.get_Item(lIdx2).IsVirtualMeter) {
                                        for (int lSubIdx = 0; lSubIdx <= strVirtualMeterTypes.GetUpperBound(0); lSubIdx++) {
                                            int nCollectable = _oMeterReadingList.get_Item(lIdx2).Meter.MeterTypeID;
                                            if (nCollectable.ToString() == strVirtualMeterTypes[lSubIdx].Trim()) {
                                                _oMeterReadingList.get_Item(lIdx2).PrevIsOverestimate = _oMeterReadingList.get_Item(lIdx).PrevIsOverestimate;
                                                _oMeterReadingList.get_Item(lIdx2).NextIsOverestimate = _oMeterReadingList.get_Item(lIdx).NextIsOverestimate;
                                                _oMeterReadingList.get_Item(lIdx2).IsEstimate = _oMeterReadingList.get_Item(lIdx).IsEstimate;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Only when at least one reading will exist after the save is anything written;
                // otherwise the method returns IDNull without touching the database.
                if (bContractResync) {
                    strReason = string.Empty;
                    
                    if (!(AreAllReadingsValidated(ref strReason)))
                        throw (new InformationalException("Can't save meters.  " + strReason));

                    oCmd = new DBCommand();
                    oCmd.SetProcedure(sProcName, 12);

                    // On insert the ID parameter is an output that the procedure fills with the
                    // new key; on update it carries the existing key.
                    if (bInsert) {
                        oCmd.AddInt("@vi_MeterReadingGroupID", 0, DBCommand.ParameterDirection.Output);
                    } else {
                        oCmd.AddInt("@vi_MeterReadingGroupID", ID);
                    }

                    oCmd.AddInt("@vi_EquipmentID", _lEquipmentID);
                    oCmd.AddInt("@vi_MeterSourceID", _lMeterSourceID);
                    oCmd.AddDate("@vd_ReadingDate", _dReadingDate);
                    oCmd.AddZNDate("@vd_OverrideBillingDate", _dOverrideBillingDate);
                    oCmd.AddZNInt("@vi_ReferenceID", _lReferenceID);
                    oCmd.AddZNString("@vs_Reference", _sReference, 255);
                    oCmd.AddString("@vs_SubReference", _sSubReference, 255);
                    oCmd.AddZNInt("@vi_TransactionTypeID", _lTransactionTypeID);
                    oCmd.AddBool("@vb_IsValid", _bIsValid);
                    oCmd.AddBool("@vb_UsedByWarranty", UsedByWarranty);
                    oCmd.AddString("@vs_UpdatorID", Environment.Common.AppUserName, 8);

                    // The transaction starts only after validation and command setup, so a
                    // validation failure never opens one. bInTransaction stays true until
                    // CommitTrans clears it, and the finally block relies on that.
                    DBConnection.BeginTrans("CoMTMeterReadingGroup.Save", ref bInTransaction);

                    DBConnection.ExecuteCommand(oCmd);
                    // Going through the ID setter also marks the group dirty.
                    if (bInsert)
                        ID = oCmd.ParameterID("@vi_MeterReadingGroupID");

                    oCmd = null;

                    // Readings are saved after the group row exists, because each one needs the
                    // group ID, which on insert is only known now.
                    for (int lIdx = 0; lIdx < Count; lIdx++) {
                        _oMeterReadingList.get_Item(lIdx).MeterReadingGroupID = ID;
                        _oMeterReadingList.get_Item(lIdx).Save(bPostToMTMeters, bPostToContractMeters);
                    }

                    // History mode is 1 for a new group, 2 for an updated valid group and 3 for an
                    // updated invalid group.
                    if (bPostToEquipmentHistory) {
                        if (bInsert) {
                            nHistoryMode = 1;
                        } else if (IsValid) {
                            nHistoryMode = 2;
                        } else {
                            nHistoryMode = 3;
                        }
                        PostToHistory(nHistoryMode);
                    }

                    DBConnection.CommitTrans("CoMTMeterReadingGroup.Save", ref bInTransaction);
                    nResult = ID;
                } else {
                    nResult = DBBasic.IDNull;
                }
            } finally {
                // bInTransaction is still set only if commit was not reached, which means an
                // exception occurred. An inserted group's ID is put back to 0 so a retry inserts
                // again instead of updating a row that was rolled back.
                if (bInTransaction) {
                    if (bInsert) {
                        ID = 0;
                    }

                    DBConnection.RollbackTrans("CoMTMeterReadingGroup.Save", bInTransaction);
                }
            }
            return nResult;
        }

        /// <summary>
        /// Shorter Save overloads default every omitted posting flag to true.
        /// </summary>
        public int Save(bool bPostToMTMeters, bool bPostToContractMeters) {
            return Save(bPostToMTMeters, bPostToContractMeters, true);
        }

        public int Save(bool bPostToMTMeters) {
            return Save(bPostToMTMeters, true, true);
        }

        public int Save() {
            return Save(true, true, true);
        }

        /// <summary>
        /// Saves the meter of each reading whose WarrantyClicks is non-zero; the meters are reached
        /// through the readings, so each reading must have a Meter.
        /// </summary>
        public void UpdateWarrantyClicks() {
            CoMTMeter oMeter = null;
            for(int lIndex = 0; lIndex < Count; lIndex++) {
                oMeter = _oMeterReadingList.get_Item(lIndex).Meter;
                if (oMeter.WarrantyClicks != 0)
                    oMeter.Save();
            }
            oMeter = null;
        }

        /// <summary>
        /// Brings the reading list in line with the equipment's meters. Active meters with no
        /// reading get a blank one. Readings whose meter is no longer on the equipment are flagged
        /// Deleted rather than removed, so their positions stay the same. Inactive meters that
        /// already have a reading are kept.
        /// </summary>
        public void ResyncWithEquipment(CoSCEquipment oEquip) {
            bool bFound = false;
            CoMTMeterReading oMR = null;

            //Add any new
            for (int lAMIdx = 0; lAMIdx < oEquip.get_Meters(false).Count; lAMIdx++) {
                bFound = false;
                for (int lMRIdx = 0; lMRIdx < Count; lMRIdx++) {
                    if (oEquip.get_Meters(false)[lAMIdx].ID == this[lMRIdx].MeterID) {
                        bFound = true;
                        break;
                    }
                }
                if (!bFound && oEquip.get_Meters(false)[lAMIdx].Active) {
                    oMR = new CoMTMeterReading();
                    oMR.MeterID = oEquip.get_Meters(false)[lAMIdx].ID;
                    oMR.Meter = oEquip.get_Meters(false)[lAMIdx];
                    Add_Internally(ref oMR);
                    oMR = null;
                }
            }

            //Remove deleted
            for (int lMRIdx = 0; lMRIdx < Count; lMRIdx++) {
                bFound = false;
                for (int lAMIdx = 0; lAMIdx < oEquip.get_Meters(false).Count; lAMIdx++){
                    if (this[lMRIdx].MeterID == oEquip.get_Meters(false)[lAMIdx].ID) {
                        bFound = true;
                        break;
                    }
                }
                if (!(bFound)) {
                    this[lMRIdx].Deleted = true;
                }
            }
        }

        /// <summary>
        /// Loads the equipment by this group's EquipmentID and resyncs against it.
        /// </summary>
        public void ResyncWithEquipment() {
            CoSCEquipment oEquip = new CoSCEquipment();
            oEquip.Load(_lEquipmentID);
            ResyncWithEquipment(oEquip);
        }

        /// <summary>
        /// Runs the history procedure for this group with the mode chosen in Save; it runs inside
        /// Save's open transaction, so a failure here rolls back the whole save.
        /// </summary>
        private void PostToHistory(int nMode) {
            DBCommand oCmd = new DBCommand();

            oCmd.SetProcedure("MT_MeterReadingGroup_PostToEquipmentHistory", 5);
            oCmd.AddID("@vi_EquipmentID", EquipmentID);
            oCmd.AddID("@vi_MeterReadingGroupID", ID);
            oCmd.AddDateTime("@vd_Date", ReadingDate);
            oCmd.AddString("@vs_UserID", Environment.Common.AppUserName, 10);
            oCmd.AddInt("@vi_Mode", nMode);

            DBConnection.ExecuteCommand(oCmd);
        }

        /// <summary>
        /// Replaces the reading list with one blank reading per meter of the equipment and sets the
        /// date to today's server date with the time cut off. Returns false, leaving the group
        /// unchanged, if the meters can't be loaded. The group ID is not reset.
        /// </summary>
        public bool LoadNewByEquipment(int lEquipmentID) {
            bool bResult = false;

            CoMTMeters oMeters = null;
            CoMTMeterReading oMeterReading = null;

            bResult = false;

            oMeters = new CoMTMeters();
            if (!(oMeters.LoadMeters(lEquipmentID, true)))
                return bResult;

            // A new list is created here, so any readings added before this call are discarded.
            _oMeterReadingList = new CoCollection<CoMTMeterReading>();

            for (int lIdx = 0; lIdx < oMeters.Count; lIdx++) {
                oMeterReading = new CoMTMeterReading();
                oMeterReading.MeterID = oMeters[lIdx].ID;
                oMeterReading.Meter = oMeters[lIdx];
                Add_Internally(ref oMeterReading);
                oMeterReading = null;
            }

            _lEquipmentID = lEquipmentID;
            // The date is assigned to the field directly, so the readings are not reset and the
            // group is not marked dirty.
            _dReadingDate = DBUtils.General.GetServerDate().Date;
            _dOverrideBillingDate = DBBasic.DateNull;

            oMeters = null;

            _bIsDirty = false;

            return true;
        }

        /// <summary>
        /// Builds blank readings from a model's meters, keyed by ModelMeterID instead of MeterID.
        /// Unlike LoadNewByEquipment, it keeps the server time in the date and leaves EquipmentID
        /// unchanged.
        /// </summary>
        public bool LoadNewByModel(int lModelID) {
            bool bResult = false;

            CoMTMeters oMeters = null;
            CoMTMeterReading oMeterReading = null;

            bResult = false;

            oMeters = new CoMTMeters();
            if (!(oMeters.LoadModelMeters(lModelID, true)))
                return bResult;

            _oMeterReadingList = new CoCollection<CoMTMeterReading>();

            for (int lIdx = 0; lIdx < oMeters.Count; lIdx++) {
                oMeterReading = new CoMTMeterReading();
                oMeterReading.ModelMeterID = oMeters[lIdx].ID;
                oMeterReading.Meter = oMeters[lIdx];
                Add_Internally(ref oMeterReading);
                oMeterReading = null;
            }

            _dReadingDate = DBUtils.General.GetServerDate();
            _dOverrideBillingDate = DBBasic.DateNull;

            oMeters = null;

            _bIsDirty = false;

            return true;
        }

        /// <summary>
        /// Deletes the group with the given ID, not this object's ID, through the delete procedure
        /// inside a transaction. Returns the procedure's output success flag. If anything throws
        /// before commit, the finally block rolls back and the exception continues.
        /// </summary>
        public bool Delete(ref int lMeterReadingGroupID) {
            bool bResult = false;
            bool bInTransaction = false;

            try {
                DBCommand oCmd = null;

                bResult = false;
                oCmd = new DBCommand();
                oCmd.SetProcedure("MT_MeterReadingGroups_Delete", 3);
                oCmd.AddID( "@vi_MeterReadingGroupID", lMeterReadingGroupID);
                oCmd.AddString("@vs_UserID", Environment.Common.AppUserName, 10);
                oCmd.AddBool("@vb_Success", false, DBCommand.ParameterDirection.Output);

                DBConnection.BeginTrans("CoMTMeterReadingGroup.Delete", ref bInTransaction);

                DBConnection.ExecuteCommand(oCmd);
                bResult = oCmd.ParameterBool("@vb_Success");

                DBConnection.CommitTrans("CoMTMeterReadingGroup.Delete", ref bInTransaction);
                oCmd = null;
            } finally {
                if (bInTransaction) {
                    DBConnection.RollbackTrans("CoMTMeterReadingGroup.Delete", bInTransaction);
                }
            }
            return bResult;
        }

        /// <summary>
        /// Returns false with a message when the group can't be deleted (bInvalidate false) or
        /// invalidated (true). Checks run in order and only the first branch that applies is used.
        /// A reset meter blocks the action only while later valid groups exist; if there are none,
        /// the warranty and billing checks are skipped. Otherwise warranty use blocks both actions.
        /// Billing use and a transaction type other than 52 (but above zero) block deletion only.
        /// sMessage must not be null; text already in it on entry also makes the result false.
        /// </summary>
        public bool CanBeDeletedInvalidated(ref string sMessage, bool bInvalidate) {
            bool bResult = true;

            if (MeterWasReset()) {
                if (FutureReadingsExist()) {
                    if (bInvalidate) {
                        sMessage = DG.Resources.Strings.MessageStringGet(ME_NAME, "AMeterInThisGroupWasResetAndCannotBeInvalidatedUntilAllGroupsAfterThisMeterHaveBeenInvalidated");
                    } else {
                        sMessage = DG.Resources.Strings.MessageStringGet(ME_NAME, "AMeterInThisGroupWasResetAndCannotBeDeletedUntilAllGroupsAfterThisMeterHaveBeenDeleted");
                    }
                }
            }  else if (UsedByWarranty) {
                if (bInvalidate) {
                    sMessage = DG.Resources.Strings.MessageStringGet(ME_NAME, "ThisMeterReadingGroupHasBeenUsedForWarrantyTrackingAndCannotBeInvalidatedToInvalidateThisMeterReadingGroupRemoveItFromTheWarranty");
                } else {
                    sMessage = DG.Resources.Strings.MessageStringGet(ME_NAME, "ThisMeterReadingGroupHasBeenUsedForWarrantyTrackingAndCannotBeDeletedToDeleteThisMeterReadingGroupRemoveItFromTheWarranty");
                }
            }
            else if (!bInvalidate) {
                if (UsedforBilling()) {
                    sMessage = DG.Resources.Strings.MessageStringGet(ME_NAME, "ThisMeterReadingGroupHasBeenUsedForBillingAndCannotBeDeleted");
                } else if (TransactionTypeID != 52 && TransactionTypeID > 0) {
                    sMessage = DG.Resources.Strings.MessageStringGet(ME_NAME, "ThisMeterReadingGroupIsBeingReferencedInOtherContextsOfTheSystemAndCannotBeDeletedTheMeterReadingGroupCanBeInvalidated");
                }
            }
            if (sMessage.Length > 0) {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Checks deletion only.
        /// </summary>
        public bool CanBeDeletedInvalidated(ref string sMessage) {
            return CanBeDeletedInvalidated(ref  sMessage, false);
        }

        /// <summary>
        /// Asks for valid groups of the same equipment dated on or after this group's date with a
        /// higher ID, and returns what GetResults reports. The results are closed right away
        /// because only existence matters.
        /// </summary>
        private bool FutureReadingsExist() {
            bool bResult = false;
            DBResults oRs = null;

            bResult = DBConnection.GetResults("SELECT MeterReadingGroupID FROM MTMeterReadingGroups WHERE ReadingDate >= " +
                DBUtils.Basic.SQLQuotedDateString(ReadingDate) + " AND MeterReadingGroupID > " + ID.ToString() +
                " AND EquipmentID = " + EquipmentID.ToString() + " AND IsValid = 1", out oRs);
            DBConnection.CloseResults(oRs);

            return bResult;
        }

        /// <summary>
        /// True as soon as one reading reports WasReset; an empty group returns false.
        /// </summary>
        private bool MeterWasReset() {
            bool bResult = false;
            for (int lIdx = 0; lIdx < Count; lIdx++) {
                if (this[lIdx].WasReset) {
                    bResult = true;
                    break;
                }
            }                
            return bResult;
        }

        /// <summary>
        /// Copies the other group's fields, including its ID, and appends a clone of each of its
        /// readings. The existing list is not cleared first, so calling this on a group that
        /// already has readings adds to them. The dirty flag is taken from the source's computed
        /// IsDirty. A null argument leaves this group untouched.
        /// </summary>
        public void Clone(CoMTMeterReadingGroup oTEMPMRG) {
            CoMTMeterReading oMR = null;

            if (oTEMPMRG != null) {
                this._lID = oTEMPMRG.ID;
                this._lEquipmentID = oTEMPMRG.EquipmentID;
                this._dReadingDate = oTEMPMRG.ReadingDate;
                this._dOverrideBillingDate = oTEMPMRG.OverrideBillingDate;
                this._lMeterSourceID = oTEMPMRG.MeterSourceID;
                this._lReferenceID = oTEMPMRG.ReferenceID;
                this._sReference = oTEMPMRG.Reference;
                this._sSubReference = oTEMPMRG.SubReference;
                this._lTransactionTypeID = oTEMPMRG.TransactionTypeID;
                this._bIsValid = oTEMPMRG.IsValid;             
                this._bDeleted = oTEMPMRG.Deleted;
                this._bIsDirty = oTEMPMRG.IsDirty;

                for (int lIdx = 0; lIdx < oTEMPMRG.Count; lIdx++) {
                    oMR = new CoMTMeterReading();
                    oMR.Clone(oTEMPMRG[lIdx]);
                    Add_Internally(ref oMR);
                    oMR = null;
                }
            }
        }

        /// <summary>
        /// Recalculates each virtual reading; physical readings are left as they are.
        /// </summary>
        public void CalcVirtualMeters() {
            for (int lIdx = 0; lIdx < Count; lIdx++) {
                if (this[lIdx].IsVirtualMeter) {
                    this[lIdx].CalcVirtualMeter();
                }
            }
        }

        /// <summary>
        /// Returns the first reading whose meter has the given type, or null when none does. Every
        /// reading is expected to have a Meter.
        /// </summary>
        public CoMTMeterReading GetMeterReadingByTypeID(int lMeterTypeID) {
            for (int lIdx = 0; lIdx < Count; lIdx++) {
                if (this[lIdx].Meter.MeterTypeID == lMeterTypeID) {
                    return this[lIdx];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first reading for the given meter, or null.
        /// </summary>
        public CoMTMeterReading GetMeterReadingByMeterID(int lMeterID) {
            for (int lIdx = 0; lIdx < Count; lIdx++) {
                if (this[lIdx].MeterID == lMeterID) {
                    return this[lIdx];
                }
            }
            return null;
        }

        /// <summary>
        /// Creates an empty list so Count, the indexer and Add work before any Load.
        /// </summary>
        public CoMTMeterReadingGroup()
        {
            _oMeterReadingList = new CoCollection<CoMTMeterReading>();
            _dReadingDate = DBBasic.DateNull;
            _dOverrideBillingDate = DBBasic.DateNull;
        }

        ~CoMTMeterReadingGroup()
        {
        }
        
        /// <summary>
        /// Disposes every reading but leaves them in the list, and drops the cached meter source.
        /// </summary>
        public void Dispose()
        {
            if (_oMeterReadingList != null) {
                for(int idx = 0; idx < Count; idx++)
                {
                    _oMeterReadingList.get_Item(idx).Dispose();
                }
            }
            if (_oMeterSource != null) {
                _oMeterSource = null;
            }
        }

        /// <summary>
        /// Used by the load and build paths so adding readings there does not mark the group dirty.
        /// </summary>
        private void Add_Internally(ref CoMTMeterReading oMR) {
            AddMeterReading(oMR);
        }

        /// <summary>
        /// Public add for callers editing the group: it marks the group dirty, unlike the internal
        /// path.
        /// </summary>
        public void Add(ref CoMTMeterReading oMR) {
            AddMeterReading(oMR);
            _bIsDirty = true;
        }

        /// <summary>
        /// Shared by both add paths; setting ParentGroup first gives each reading a link back to
        /// this group.
        /// </summary>
        private void AddMeterReading(CoMTMeterReading oMR) {
            oMR.ParentGroup = this;
            _oMeterReadingList.Add(oMR);
        }

        /// <summary>
        /// Removes by position, shifting later readings down; use Deleted instead when the reading
        /// must still be saved as deleted.
        /// </summary>
        public void Remove(int lIndex) {
            _oMeterReadingList.Remove(lIndex);
            _bIsDirty = true;
        }

        /// <summary>
        /// Validates each valid reading that has a Display value above -1 and has not been
        /// validated since the last reset, then writes the computed Actual back. Readings already
        /// validated, empty (-1) or invalid are skipped. Failures are gathered into strMessage one
        /// line per meter. With bNoMsgSetInvalid the failing readings are marked invalid and not
        /// for billing instead, so the method then returns true.
        /// </summary>
        public bool AreAllReadingsValidated(ref string strMessage, bool bNoMsgSetInvalid) {
            bool bResult = false;
            string strErrorMessage = string.Empty;
            string strErrorMessage2 = string.Empty;
            int nError = 0;
            
            strMessage = "";

            for (int lIdx = 0; lIdx < Count; lIdx++) {
                if (_oMeterReadingList.get_Item(lIdx).IsValid) {
                    // HasReadingBeenValidated is cleared by the ReadingDate setter, so a date
                    // change brings every entered reading back into this check.
                    if ((_oMeterReadingList.get_Item(lIdx).Display > -1d) && (!_oMeterReadingList.get_Item(lIdx).HasReadingBeenValidated)) {
                        double dblResult = _oMeterReadingList.get_Item(lIdx).Actual;
                        // dblResult starts as the current Actual and is passed by ref so Validate
                        // can return the recalculated value; it is stored only when validation
                        // passes.
                        if (!(_oMeterReadingList.get_Item(lIdx).Validate(_oMeterReadingList.get_Item(lIdx).Display, _oMeterReadingList.get_Item(lIdx).IsEstimate, 
                            _oMeterReadingList.get_Item(lIdx).IsRollOver, false, ref dblResult, ref strErrorMessage, ref strErrorMessage2,
                                ref nError))) {
                            if (!(bNoMsgSetInvalid)) {
                                strMessage += "    " + _oMeterReadingList.get_Item(lIdx).Meter.Name + ": " + strErrorMessage + "\r\n";
                            } else {
                                _oMeterReadingList.get_Item(lIdx).IsValid = false;
                                _oMeterReadingList.get_Item(lIdx).IsValidForBilling = false;
                            }
                        } else {
                            _oMeterReadingList.get_Item(lIdx).Actual = dblResult;
                        }
                    }
                }
            }

            // Wraps the per-meter lines in the resource message; any line at all makes the result
            // false.
            if (strMessage.Length > 0) {
                strMessage = DG.Resources.Strings.MessageStringGet(ME_NAME, "TheFollowingMetersHaveNotBeenValidatedStrmessageAllMetersMustFirstBeValidatedToContinue", strMessage);
            } else {
                bResult = true;
            }

            return bResult;
        }

        public bool AreAllReadingsValidated(ref string strMessage) {
            return AreAllReadingsValidated(ref strMessage, false);
        }

        /// <summary>
        /// Like AreAllReadingsValidated but ignores HasReadingBeenValidated, so every entered valid
        /// reading is checked again, and it passes true as Validate's fourth argument. Failures are
        /// always reported, never turned into invalid flags.
        /// </summary>
        public bool RevalidateAllReadings(ref string strMessage) {
            bool bResult = false;
            string strErrorMessage = string.Empty;
            string strErrorMessage2 = string.Empty;
            int nError = 0;
            
            strMessage = "";

            for (int lIdx = 0; lIdx < Count; lIdx++) {
                if (_oMeterReadingList.get_Item(lIdx).IsValid) {
                    if ((_oMeterReadingList.get_Item(lIdx).Display > -1d)) {
                        double dblResult = _oMeterReadingList.get_Item(lIdx).Actual;
                        if (!(_oMeterReadingList.get_Item(lIdx).Validate(_oMeterReadingList.get_Item(lIdx).Display, _oMeterReadingList.get_Item(lIdx).IsEstimate, 
                            _oMeterReadingList.get_Item(lIdx).IsRollOver, true, ref dblResult, ref strErrorMessage, ref strErrorMessage2,
                                ref nError))) {
                            strMessage += "    " + Convert.ToString(_oMeterReadingList.get_Item(lIdx).Meter.Name) + ": " + strErrorMessage + "\r\n";
                        } else {
                            _oMeterReadingList.get_Item(lIdx).Actual = dblResult;
                        }
                    }
                }
            }

            if (strMessage.Length > 0) {
                strMessage = DG.Resources.Strings.MessageStringGet(ME_NAME, "TheFollowingMetersAreNoLongerValid") + "\r\n\r\n" +
                    strMessage + "\r\n" + DG.Resources.Strings.MessageStringGet(ME_NAME, "AllMetersMustBeValidatedToContinue");
            } else {
                bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// True if any reading was used for billing; checks every reading rather than stopping at
        /// the first.
        /// </summary>
        public bool UsedforBilling() {
            bool bResult = false;

            for (int lIdx = 0; lIdx < Count; lIdx++) {
                if (_oMeterReadingList.get_Item(lIdx).WasUsedForBilling) {
                    bResult = true;
                }
            }
            return bResult;
        }

        /// <summary>
        /// True when every reading's Display is -1, the empty value; an empty group also returns
        /// true.
        /// </summary>
        public bool AreAllReadingsEmpty() {
            bool bResult = true;
            CoMTMeterReading oMR = null;

            for (int lIdx = 0; lIdx < Count; lIdx++) {
                oMR = _oMeterReadingList.get_Item(lIdx);
                if (oMR.Display != -1d) {
                    bResult = false;
                }
            }
            return bResult;
        }

        /// <summary>
        /// Clears the group's flag and every reading's flag, so IsDirty reads false until the next
        /// change.
        /// </summary>
        public void ResetIsDirtyFlag() {
            _bIsDirty = false;
            for (int lIdx = 0; lIdx < Count; lIdx++) {
                this[lIdx].IsDirty = false;
            }
        }

        /// <summary>
        /// Replaces each reading's MeterID with the equipment meter of the same type, found by one
        /// query per reading. This keeps readings on their meter type when the group is moved to
        /// other equipment. Each reading needs a Meter for its type.
        /// </summary>
        public bool SetMeterIDsOnMeterReadings() {

            for (int lIdx = 0; lIdx < Count; lIdx++) {
                this[lIdx].MeterID = DBConnection.GetSingleDBValueInt("MeterID", "MTMeters", "EquipmentID = " + _lEquipmentID.ToString() + 
                    " AND MeterTypeID = " + this[lIdx].Meter.MeterTypeID.ToString());
            }
            return false;
        }

        /// <summary>
        /// Lists the readings' meter type IDs in order, for example types 3, 5 and 7 give "3,5,7".
        /// The trailing comma is trimmed and an empty group gives an empty string.
        /// </summary>
        public string GetCommaSepTypes() {
            CoMTMeterReading oMR = null;
            StringBuilder oSB = new StringBuilder();
            oSB.Append(string.Empty);

            for (int lIdx = 0; lIdx < Count; lIdx++) {
                oMR = _oMeterReadingList.get_Item(lIdx);
                oSB.Append(oMR.Meter.MeterTypeID.ToString() + ",");
                oMR = null;
            }
            if (oSB.ToString().EndsWith(","))
                oSB = new StringBuilder(oSB.ToString().Substring(0, oSB.ToString().Length - 1));
            return oSB.ToString();
        }

        /// <summary>
        /// Builds a new, unsaved group (ID 0, so Save inserts) with the same date, equipment and
        /// override date and a copy of each reading. Setters and the public Add are used, so the
        /// copy starts dirty. Validity, references, transaction type and source are not copied.
        /// </summary>
        public CoMTMeterReadingGroup CopyOf() {
            CoMTMeterReadingGroup oMRG = null;
            CoMTMeterReading oMR = null;

            oMRG = new CoMTMeterReadingGroup();
            oMRG.ReadingDate = this.ReadingDate;
            oMRG.EquipmentID = this.EquipmentID;
            oMRG.OverrideBillingDate = this.OverrideBillingDate;

            for (int lIdx = 0; lIdx < Count; lIdx++) {
                oMR = _oMeterReadingList.get_Item(lIdx).CopyOf();
                oMRG.Add(ref oMR);
                oMR = null;
            }

            return oMRG;
        }
    }
}
