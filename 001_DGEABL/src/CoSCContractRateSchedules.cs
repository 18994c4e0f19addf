/*
 * Keeps a contract's rate schedule rows for one schedule type in memory, loads them from
 * SCContractScheduleRates and writes them back, and works out their begin dates from billing
 * cycles. Load records the contract, type, parent, parent detail and cutoff date, then appends the
 * matching rows. LoadPastSchedules appends the rows dated on or before that cutoff. Save deletes
 * the matching stored rows and rewrites every item under renumbered DetailIDs inside one
 * transaction. The cutoff, MinDetailID and PastSchedulesLoaded values left by loading shape the
 * later criteria, delete range and ID offsets, so Load must run before the others.
 * CalcBillingOffset sets the billing start date and offset that RecalcDates reads.
 */
#pragma warning disable 0169
#pragma warning disable 0219
#pragma warning disable 1591
namespace DG.EA.BL
{
    public class CoSCContractRateSchedules
    {
        const string ME_NAME = "CoSCContractRateSchedules";
        /// <summary>
        /// Load sets this true for the base-rate, base-rate-individuals, allocation and
        /// contract-individual-item types and never sets it back to false; Assign copies it.
        /// </summary>
        private bool _bIsBase;
        /// <summary>
        /// Once true, the IsDirty setter cannot clear this flag. Only direct writes change it, such
        /// as Assign copying a false.
        /// </summary>
        private bool _bIsDirty;
        /// <summary>
        /// Load sets this only for non-renewal loads. Save writes items under its own contract ID
        /// parameter instead.
        /// </summary>
        private int _lContractID;
        /// <summary>
        /// Load sets this for renewal loads. GetCriteria uses it only while _lContractID equals
        /// IDNull.
        /// </summary>
        private int _lRenewalContractID;
        private int _iScheduleType;
        /// <summary>
        /// When greater than zero, this narrows every query to one parent detail and lets a dirty
        /// flag reach the parent.
        /// </summary>
        private int _lParentDetailID;
        /// <summary>
        /// Load sets this when rows exist on or before the cutoff that do not follow the renewal
        /// date.
        /// </summary>
        private bool _bHasHistory;
        /// <summary>
        /// Once true, LoadPastSchedules does nothing and Save deletes every matching stored row
        /// instead of deleting from MinDetailID on.
        /// </summary>
        private bool _bPastSchedulesLoaded;
        /// <summary>
        /// The owning scheduler. Depending on schedule type, the code casts it to
        /// ICoSCContractBaseRateScheduler, ICoSCContractOvgRateScheduler or ICoDirtyable.
        /// </summary>
        private object _oParent;
        /// <summary>
        /// The DetailID of the first row returned by Load. Save numbers rewritten rows from it, and
        /// GetNextRateSchedule shifts positions by it.
        /// </summary>
        private int _lMinDetailID;
        /// <summary>
        /// The number of billing cycles from the billing start date to the schedule start date. It
        /// is negative when the schedule starts earlier. Only CalcBillingOffset sets it.
        /// </summary>
        private int _lBillingOffset;
        /// <summary>
        /// Replaces this object's items and state with those of oRVal. Each item is copied through
        /// its own Assign into a new instance, so the two collections share no item objects.
        /// </summary>
        public void Assign(CoSCContractRateSchedules oRVal)
        {
            CoSCContractRateSchedule oItem = null;
            // Clearing first makes the copy replace the current items instead of adding to them.
            this.Clear();
            for (int i = 0; i < oRVal.Count; i++)
            {
                oItem = new CoSCContractRateSchedule();
                oItem.Assign(oRVal[i]);
                // Passing bLoading as true keeps Add from marking the set dirty. The dirty state
                // is copied from oRVal afterwards.
                this.Add(ref oItem, true);
                oItem = null;
            }
            _lContractID = oRVal.GetContractID();
            _iScheduleType = oRVal.GetScheduleType();
            _lParentDetailID = oRVal.GetParentDetailID();
            _bIsBase = oRVal.GetIsBase();
            // Writing the field directly lets a false value be copied and keeps the parent from
            // being notified, both of which the IsDirty setter would prevent.
            this._bIsDirty = oRVal.IsDirty;
            _oParent = oRVal.GetParent();
            _bPastSchedulesLoaded = oRVal.PastSchedulesLoaded;
            _dtCutoffDate = oRVal.CutoffDate;
            _lMinDetailID = oRVal.MinDetailID;
            _bHasHistory = oRVal.HasHistory;
            _lBillingOffset = oRVal.BillingOffset;
            this._dBillingStartDate = oRVal.BillingStartDate;
        }
        /// <summary>
        /// The clone is filled through Assign, so its items are separate objects and can be edited
        /// without touching this set.
        /// </summary>
        public CoSCContractRateSchedules Clone()
        {
            CoSCContractRateSchedules oResult = null;

            oResult = new CoSCContractRateSchedules();
            oResult.Assign(this);

            return oResult;
        }
        public int BillingOffset
        {
            get
            {
                // Stays 0 until CalcBillingOffset finds an exact cycle match. RecalcDates adds it
                // to each item's billing cycle number.
                return this._lBillingOffset;
            }
        }
        // Property to return the billing start date that we received
        public System.DateTime BillingStartDate
        {
            get
            {
                // Stays DateNull until CalcBillingOffset runs with a positive cycle ID and a
                // non-null date. While it holds a date, RecalcDates counts non-renewal begin dates
                // from it.
                return this._dBillingStartDate;
            }
        }

        internal System.DateTime CutoffDate
        {
            get
            {
                // Holds the cutoff as adjusted by Load, which may be one or two days before the
                // value passed in.
                return _dtCutoffDate;
            }
        }

        public bool HasHistory
        {
            get
            {
                return _bHasHistory;
            }
        }

        public bool PastSchedulesLoaded
        {
            get { return _bPastSchedulesLoaded; }
            // Setting this to true by hand also makes LoadPastSchedules skip its query and makes
            // Save delete all matching rows.
            set { _bPastSchedulesLoaded = value; }
        }

        public int MinDetailID
        {
            get { return _lMinDetailID; }
        }

        public int Count
        {
            get { return _colRateSchedules.Count; }
        }

        public bool IsDirty
        {
            get
            {
                return _bIsDirty;
            }
            // A true value is passed up to the parent only when a parent is set and the parent
            // detail ID is positive. A false value is never passed up. After IsDirty = true, a
            // later IsDirty = false leaves the flag true.
            set
            {
                if (this._oParent != null && this._lParentDetailID > 0 & value)
                {
                    ((ICoDirtyable)this._oParent).IsDirty = value;
                }
                // Once the flag is set, this guard keeps a later false from clearing it.
                if (!this._bIsDirty)
                {
                    this._bIsDirty = value;
                }
            }
        }
        public object GetParent()
        {
            return _oParent;
        }

        internal void SetParent(object oParent)
        {
            // The cast throws InvalidCastException for a non-null object that does not implement
            // ICoSCContractBaseRateScheduler. Load assigns the parent without this cast.
            _oParent = (ICoSCContractBaseRateScheduler)oParent;
        }

        public bool GetIsBase()
        {
            return _bIsBase;
        }

        internal void SetIsBase(bool bIsBase)
        {
            _bIsBase = bIsBase;
        }

        public int GetContractID()
        {
            return _lContractID;
        }

        internal void SetContractID(int lContractID)
        {
            _lContractID = lContractID;
        }

        public int GetScheduleType()
        {
            return _iScheduleType;
        }

        internal void SetScheduleType(int iScheduleType)
        {
            _iScheduleType = iScheduleType;
        }

        public int GetParentDetailID()
        {
            return _lParentDetailID;
        }

        internal void SetParentDetailID(int lParentDetailID)
        {
            _lParentDetailID = lParentDetailID;
        }

        public void Clear()
        {
            _colRateSchedules.Clear();
        }

        private string GetCriteria(bool bIncludeDate)
        {
            const string KEY1 = "@ScheduleType";
            const string KEY2 = "@ContractID";
            const string KEY3 = "@ParentDetailID";
            const string KEY4 = "@CutoffDate";
            DG.DB.SQLString sqlCriteria = new DG.DB.SQLString();

            sqlCriteria.Append("\r\nScheduleType = [" + KEY1 + "] \r\nAND ContractID = [" + KEY2 + "]");
            sqlCriteria.addInt(KEY1, _iScheduleType);
            // A set loaded for renewal has no _lContractID of its own, so it falls back to the
            // renewal contract ID.
            sqlCriteria.addInt(KEY2, _lContractID != DG.DB.Utils.Basic.IDNull ? _lContractID : _lRenewalContractID);
            if (_lParentDetailID > 0)
            {
                sqlCriteria.Append("\r\nAND ParentDetailID = [" + KEY3 + "] ");
                sqlCriteria.addInt(KEY3, _lParentDetailID);
            }
            if (bIncludeDate)
            {
                // Past rows are those starting on or before the cutoff that do not follow the
                // renewal date. LoadPastSchedules and LoadScheduleFromTemplate use this filter.
                sqlCriteria.Append("\r\nAND BeginDate <= [" + KEY4 + "] AND UseRenewalDate = 0 ");
                sqlCriteria.addDate(KEY4, _dtCutoffDate);
            }
            return sqlCriteria.getSQLString();
        }


        /// <summary>
        /// Replaces the non-past items with the rows of template schedule lScheduleID. Each new
        /// cycle number is shifted past the highest cycle stored among past rows: template cycles
        /// 1, 2 and 3 with a stored maximum of 4 become 5, 6 and 7. The new rows take their
        /// contract, type and parent detail from this set's fields.
        /// </summary>
        public void LoadScheduleFromTemplate(int lContractID, int lScheduleID, bool bAsRenewal)
        {
            CoSCRateSchedules oRS = new CoSCRateSchedules();
            CoSCContractRateSchedule oNew = null;
            int iBillingCycle = 0;
            oRS.Load(lScheduleID);
            iBillingCycle = DG.DB.Connection.GetSingleDBValueNZInt("MAX(BillingCycleNumber)", "SCContractScheduleRates", GetCriteria(true));
            // DeleteAll keeps past items, so the template rows are added after any past schedules
            // already in memory.
            DeleteAll();
            if (oRS.Count > 0)
            {
                {
                    for (int i = 0; i < oRS.Count; i++)
                    {
                        oNew = new CoSCContractRateSchedule();
                        oNew.BillingCycleNumber = oRS.Item(i).BillingCycleNumber + iBillingCycle;
                        oNew.DetailID = oRS.Item(i).DetailID;
                        oNew.Method = oRS.Item(i).Method;
                        oNew.RateIncreaseValue = oRS.Item(i).RateIncreaseValue;
                        oNew.RoundNoDigits = oRS.Item(i).RoundNoDigits;
                        // With bAsRenewal, every new row follows the renewal date, so RecalcDates
                        // dates it from the expiration date.
                        oNew.UseRenewalDate = bAsRenewal;
                        oNew.ScheduleType = _iScheduleType;
                        oNew.ContractID = _lContractID;
                        oNew.ParentDetailID = _lParentDetailID;
                        oNew.Parent = this;
                        _colRateSchedules.Add(oNew);
                        oNew = null;
                    }
                }
            }

            // The set is marked dirty even for an empty template, so Save then deletes the stored
            // rows and writes no new ones.
            _bIsDirty = true;
            oRS = null;
        }


        /// <summary>
        /// Records the parent, type, parent detail and cutoff, then queries SCContractScheduleRates
        /// and appends the matching rows as items. The collection is not cleared first. The query
        /// runs only for a positive contract ID, and for the individual types only when the parent
        /// detail ID is also positive. Otherwise only HasHistory and the base flag are set.
        /// </summary>
        public void Load(int lContractID, System.DateTime dtCutoffDate, int iScheduleType, object oParent,
            int lParentDetailID, int lDetailID, bool bRenewal, bool bLoadAll)
        {
            DG.DB.Results oRes = null;
            try
            {
                this._oParent = oParent;
                this._iScheduleType = iScheduleType;
                this._lParentDetailID = lParentDetailID;
                this._dtCutoffDate = dtCutoffDate;

                bool bLoadVars = false;

                
                if (lContractID > 0)
                {
                    // Group-level types always load. Individual types also need a parent detail.
                    switch (iScheduleType)
                    {
                        case ScheduleTypeEnum.SCHED_BASERATE:
                        case ScheduleTypeEnum.SCHED_OVGINCREASE:
                        case ScheduleTypeEnum.SCHED_ALLOCATION:
                            bLoadVars = true;
                            break;
                        case ScheduleTypeEnum.SCHED_BASERATEINDIVIDUALS:
                        case ScheduleTypeEnum.SCHED_OVGINCREASEINDIVIDUALS:
                        case ScheduleTypeEnum.SCHED_CONTRACTINDIVIDUALITEM:
                            bLoadVars = _lParentDetailID > 0;
                            break;
                    }
                }

                if (bLoadVars)
                {
                    // When the parent's schedule is a renewal type, the cutoff moves back one day.
                    // A row starting exactly on the given cutoff then counts as current, because
                    // the current filter uses BeginDate > cutoff.
                    switch (iScheduleType)
                    {
                        case ScheduleTypeEnum.SCHED_BASERATE:
                        case ScheduleTypeEnum.SCHED_BASERATEINDIVIDUALS:
                        case ScheduleTypeEnum.SCHED_ALLOCATION:
                        case ScheduleTypeEnum.SCHED_CONTRACTINDIVIDUALITEM:
                            // The parent must implement the scheduler interface that matches the
                            // type, or this cast throws.
                            if (((ICoSCContractBaseRateScheduler)oParent).BaseRateScheduleIsRenewalType)
                            {
                                this._dtCutoffDate = this._dtCutoffDate.AddDays(-1.0D);
                            }
                            break;
                        case ScheduleTypeEnum.SCHED_OVGINCREASE:
                        case ScheduleTypeEnum.SCHED_OVGINCREASEINDIVIDUALS:
                            if (((ICoSCContractOvgRateScheduler)oParent).OvgRateScheduleIsRenewalType)
                            {
                                this._dtCutoffDate = this._dtCutoffDate.AddDays(-1.0D);
                            }
                            break;
                    }
                    // A renewal load keeps the ID as the renewal contract ID and moves the cutoff
                    // back one more day. With a null cutoff it returns at once, leaving no rows
                    // loaded, HasHistory unchanged and the base flag unset.
                    if (bRenewal)
                    {
                        this._lRenewalContractID = lContractID;
                        if (this._dtCutoffDate != DG.DB.Utils.Basic.DateNull)
                        {
                            this._dtCutoffDate = this._dtCutoffDate.AddDays(-1.0D);
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        this._lContractID = lContractID;
                    }
                    DG.DB.SQLString sqlMain = new DG.DB.SQLString();

                    // [@Criteria] is replaced with the finished criteria string below through
                    // addPreparedString.
                    sqlMain.Append("\r\nSELECT * \r\nFROM SCContractScheduleRates \r\nWHERE [@Criteria]");

                    DG.DB.SQLString sqlCriteria = new DG.DB.SQLString();
                    sqlCriteria.Append(GetCriteria(false));
                    // sqlOld starts from the same criteria and is later turned into the past-row
                    // filter for the history check.
                    DG.DB.SQLString sqlOld = new DG.DB.SQLString();
                    sqlOld.Append(this.GetCriteria(false));
                    // bLoadAll skips every date filter and loads all rows for the contract, type
                    // and parent detail.
                    if (!bLoadAll)
                    {
                        // With a detail ID, only that row is loaded, and only if it begins exactly
                        // on the adjusted cutoff. sqlOld then stays unfiltered by date.
                        if (lDetailID > 0)
                        {
                            sqlCriteria.Append("\r\nAND DetailID = [@DetailID]\r\nAND BeginDate = [@CutoffDate]");
                            sqlCriteria.addInt("", lDetailID);
                            sqlCriteria.addDateTime("", this._dtCutoffDate);
                        }
                        else
                        {
                            // Current rows start after the cutoff or follow the renewal date.
                            // sqlOld gets the opposite condition, which selects the past rows.
                            sqlCriteria.Append("\r\n AND (BeginDate > [@CutoffDate] OR UseRenewalDate = 1) ");
                            sqlOld.Append("\r\n AND BeginDate <= [@CutoffDate] AND UseRenewalDate = 0 ");
                            sqlCriteria.addDateTime("@CutoffDate", this._dtCutoffDate);
                            sqlOld.addDateTime("@CutoffDate", this._dtCutoffDate);
                        }
                    }
                    sqlMain.addPreparedString("@Criteria", sqlCriteria.getSQLString());
                    bool bPastIsRenewal = false;
                    if (DG.DB.Connection.ExecuteSQLStringWithRs(sqlMain, out oRes))
                    {
                        // No ORDER BY is given, so MinDetailID is the DetailID of whichever row
                        // the server returns first.
                        _lMinDetailID = oRes.FieldValueInt("DetailID");
                        while (oRes.HasMoreRecords())
                        {
                            CoSCContractRateSchedule oItem = new CoSCContractRateSchedule();
                            oItem.LoadRS(oRes, bRenewal);
                            // Records whether that first row follows the renewal date. If it does,
                            // the history check below is skipped.
                            if (_lMinDetailID == oItem.DetailID)
                            {
                                bPastIsRenewal = oItem.UseRenewalDate;
                            }
                            oItem.Parent = this;
                            this._colRateSchedules.Add(oItem);
                            oItem = null;
                            oRes.MoveNext();
                        }
                        // The value goes through the setter. A renewal load marks the set dirty
                        // and can notify the parent. A non-renewal load cannot clear an existing
                        // dirty flag.
                        this.IsDirty = bRenewal;
                    }
                    DG.DB.Connection.CloseResults(oRes);

                    // The count query carries HAVING COUNT(*) > 0, so it returns a row only when
                    // past rows exist. Whether GetResults returns a row then becomes HasHistory.
                    if (!sqlOld.IsEmpty & !bRenewal && !bPastIsRenewal)
                    {
                        string strSQL = "SELECT COUNT(*) FROM SCContractScheduleRates WHERE " + sqlOld.getSQLString()
                            + " HAVING COUNT(*) > 0 ";
                        _bHasHistory = DG.DB.Connection.GetResults(strSQL, out oRes);
                        DG.DB.Connection.CloseResults(oRes);
                    }
                    else
                    {
                        _bHasHistory = false;
                    }
                }
                else
                {
                    _bHasHistory = false;
                }

                // This runs even when nothing was queried, except after the early return for a
                // renewal load with a null cutoff.
                switch (iScheduleType)
                {
                    case ScheduleTypeEnum.SCHED_BASERATE:
                    case ScheduleTypeEnum.SCHED_BASERATEINDIVIDUALS:
                    case ScheduleTypeEnum.SCHED_ALLOCATION:
                    case ScheduleTypeEnum.SCHED_CONTRACTINDIVIDUALITEM:
                        _bIsBase = true;
                        break;
                }
                
            }
            catch (System.Exception excep)
            {
                // The result set is closed before the exception is reissued, so a failed read does
                // not leave it open.
                DG.DB.Connection.CloseResults(oRes);
                throw DG.Exceptions.Utils.ReissuedException(excep);
            }
        }

        /// <summary>
        /// Loads without the bLoadAll option, so the date filters apply.
        /// </summary>
        public void Load(int lContractID, System.DateTime dtCutoffDate, int iScheduleType, ICoSCContractBaseRateScheduler oParent, int lParentDetailID,
            int lDetailID, bool bRenewal)
        {
            Load(lContractID, dtCutoffDate, iScheduleType, oParent, lParentDetailID, lDetailID, bRenewal, false);
        }

        public void Load(int lContractID, System.DateTime dtCutoffDate, int iScheduleType,
            ICoSCContractBaseRateScheduler oParent, int lParentDetailID, int lDetailID)
        {
            // A non-renewal load of current rows, or of one detail when lDetailID is positive.
            Load(lContractID, dtCutoffDate, iScheduleType, oParent, lParentDetailID, lDetailID, false, false);
        }

        public void Load(int lContractID, System.DateTime dtCutoffDate, int iScheduleType, ICoSCContractBaseRateScheduler oParent, int lParentDetailID)
        {
            // Loads all current rows under one parent detail, or the group-level rows when
            // lParentDetailID is 0.
            Load(lContractID, dtCutoffDate, iScheduleType, oParent, lParentDetailID, 0, false, false);
        }

        public void Load(int lContractID, System.DateTime dtCutoffDate, int iScheduleType, ICoSCContractBaseRateScheduler oParent)
        {
            // A group-level load: parent detail 0 and no single detail.
            Load(lContractID, dtCutoffDate, iScheduleType, oParent, 0, 0);
        }


        /// <summary>
        /// Appends the rows on or before the cutoff that do not follow the renewal date, and flags
        /// them PastSchedule so that DeleteAll and RecalcDates leave them alone. It uses the state
        /// set by Load and runs only once.
        /// </summary>
        public void LoadPastSchedules()
        {
            DG.DB.Results oRes = null;
            try
            {
                CoSCContractRateSchedule oItem = null;
                DG.DB.SQLString strSQL = new DG.DB.SQLString();
                int iContractID = 0;
                if (!_bPastSchedulesLoaded)
                {
                    iContractID = this._lContractID;
                    strSQL.Append("\r\nSELECT * \r\nFROM SCContractScheduleRates \r\nWHERE [@Criteria]");
                    strSQL.addPreparedString("@Criteria", GetCriteria(true));
                    if (DG.DB.Connection.ExecuteSQLStringWithRs(strSQL, out oRes))
                    {
                        while (oRes.HasMoreRecords())
                        {
                            oItem = new CoSCContractRateSchedule();
                            oItem.LoadRS(oRes);
                            oItem.Parent = this;
                            oItem.PastSchedule = true;
                            _colRateSchedules.Add(oItem);
                            oItem = null;
                            oRes.MoveNext();
                        }
                        // This goes through the setter, so it leaves an already-set dirty flag in
                        // place.
                        this.IsDirty = false;
                    }
                    DG.DB.Connection.CloseResults(oRes);
                    // The flag is set even when no rows came back, so repeat calls do not query
                    // again. If the query throws, the flag is not set.
                    _bPastSchedulesLoaded = true;
                }
            }
            catch (System.Exception excep)
            {
                DG.DB.Connection.CloseResults(oRes);
                throw DG.Exceptions.Utils.ReissuedException(excep);
            }
        }

        /// <summary>
        /// Reads the cycle's Years, Months and Days from SCBillingCycles and adds each one
        /// multiplied by iCount, in that order. An unknown cycle ID returns dt unchanged. A
        /// negative iCount moves the date back. For a cycle of 3 months and iCount 2, the result is
        /// dt plus 6 months. AddMonths clamps to the last day of a shorter month, so the order of
        /// the additions can change the result.
        /// </summary>
        public System.DateTime AddBillingCycleToDate(System.DateTime dt, int lBillingCycleID, int iCount)
        {
            System.DateTime oResult = DG.DB.Utils.Basic.DateNull;
            DG.DB.Results oRes = null;
            System.DateTime dtTemp = DG.DB.Utils.Basic.DateNull;

            try
            {
                dtTemp = dt;
                if (DG.DB.Connection.GetResults("SELECT Days, Months, Years "
                    + "FROM SCBillingCycles WHERE BillingCycleID = " + lBillingCycleID, out oRes))
                {
                    dtTemp = dtTemp.AddYears(oRes.FieldValueForceInt("Years") * iCount);
                    dtTemp = dtTemp.AddMonths(oRes.FieldValueForceInt("Months") * iCount);
                    dtTemp = dtTemp.AddDays(oRes.FieldValueForceInt("Days") * (double)iCount);
                }
                oResult = dtTemp;
                DG.DB.Connection.CloseResults(oRes);
            }
            catch (System.Exception excep)
            {
                DG.DB.Connection.CloseResults(oRes);
                throw new System.ApplicationException("There has been an error in calculating the date.  Make sure the dates are correct before saving this schedule.", excep);
            }

            return oResult;
        }

        /// <summary>
        /// Does nothing unless the set is dirty. Otherwise it deletes the matching stored rows and
        /// saves each item with DetailID = position + 1 + offset, all in one transaction. With
        /// MinDetailID 5 and three items, rows with DetailID 5 or more are deleted and rewritten as
        /// 5, 6 and 7. With MinDetailID 0 or 1, numbering starts at 1.
        /// </summary>
        public void Save(int lContractID, int lParentDetailID)
        {

            bool bInTrans = false;
            DG.DB.SQLStatement sqlStmt = new DG.DB.SQLStatement();
            string strSQL = string.Empty;
            int iOffset = 0;
            try
            {
                if (IsDirty)
                {
                    sqlStmt.Reset("SCContractScheduleRates");
                    // With lParentDetailID 0, the delete covers every parent detail of this
                    // contract and type.
                    if (lParentDetailID == 0)
                    {
                        sqlStmt.Where.Append(" ContractID = [@ContractID] AND ScheduleType = [@ScheduleType]");
                    }
                    else
                    {
                        sqlStmt.Where.Append(" ContractID = [@ContractID] AND ScheduleType = [@ScheduleType]" +
                            " AND ParentDetailID = [@ParentDetailID]");
                        sqlStmt.Where.addInt("@ParentDetailID", lParentDetailID);
                    }
                    sqlStmt.Where.addInt("@ContractID", lContractID);
                    sqlStmt.Where.addInt("@ScheduleType", _iScheduleType);
                    // Without the past rows in memory, only rows from MinDetailID on are deleted
                    // and renumbered, so the older stored rows keep their IDs below that range.
                    if (!_bPastSchedulesLoaded)
                    {
                        sqlStmt.Where.Append(" AND DetailID  >= [@DetailID]");
                        sqlStmt.Where.addInt("@DetailID", _lMinDetailID);
                        iOffset = _lMinDetailID <= 1 ? 0 : _lMinDetailID - 1;
                    }
                    else
                    {
                        iOffset = 0;
                    }
                    // The finally block rolls back whenever bInTrans is still set, which covers
                    // exceptions from the delete or from any item's Save.
                    DG.DB.Connection.BeginTrans("CoSCContractRateSchedules.Save", ref bInTrans);
                    DG.DB.Connection.ExecuteStatement(sqlStmt, DG.DB.SQLStatement.StatementType.MODE_DELETE);
                    sqlStmt = null;

                    {
                        DG.EA.BL.CoSCContractRateSchedule item;
                        for (int i = 0; i < _colRateSchedules.Count; i++)
                        {
                            item = _colRateSchedules[i];
                            // Every item takes the contract and parent detail passed in, whatever
                            // values it held before.
                            item.ContractID = lContractID;
                            item.ParentDetailID = lParentDetailID;
                            item.DetailID = i + 1 + iOffset;
                            item.Save();
                        }
                    }
                    DG.DB.Connection.CommitTrans("CoSCContractRateSchedules.Save", ref bInTrans);
                }
            }
            finally
            {
                if (bInTrans)
                {
                    DG.DB.Connection.RollbackTrans("CoSCContractRateSchedules.Save", bInTrans);
                }
            }
        }

        public void Save(int lContractID)
        {
            // Saves at group level, so the delete covers all parent details of this contract and
            // type.
            Save(lContractID, 0);
        }

        /// <summary>
        /// Sets BeginDate on every non-past item. Renewal-date items use the expiration date for
        /// cycle 1 and the expiration date plus (cycle − 1) renewal cycles after that. Other items
        /// use BillingStartDate plus (cycle + BillingOffset) billing cycles when a billing start is
        /// set, and the start date plus cycle billing cycles otherwise. With offset −2, cycle 3 and
        /// a monthly cycle, the begin date is BillingStartDate plus one month.
        /// </summary>
        public void RecalcDates(System.DateTime dContractStartDate, System.DateTime dLastBilledFromDate,
            int iScheduleStartDateType, System.DateTime dExpirationDate, int lBillingCycleID, int lRenewalCycleID, System.DateTime dScheduleStartDate)
        {
            System.DateTime dStartDate = DG.DB.Utils.Basic.DateNull;
            if (_colRateSchedules.Count > 0)
            {
                // The schedule start date is used only when the first item does not follow the
                // renewal date. Otherwise dStartDate stays DateNull.
                if (!_colRateSchedules.Item(0).UseRenewalDate)
                {
                    dStartDate = dScheduleStartDate;
                }
            }
            else
            {
                // An empty set returns without being marked dirty.
                return;
            }

            {
                CoSCContractRateSchedule oItem;

                for (int i = 0; i < _colRateSchedules.Count; i++)
                {
                    oItem = _colRateSchedules.Item(i);
                    if (!oItem.PastSchedule)
                    {
                        if (oItem.UseRenewalDate)
                        {
                            if (!DG.DB.Utils.Basic.IsDateNull(dExpirationDate))
                            {
                                if (oItem.BillingCycleNumber == 1)
                                {
                                    oItem.BeginDate = dExpirationDate;
                                }
                                else
                                {
                                    oItem.BeginDate = AddBillingCycleToDate(dExpirationDate, lRenewalCycleID,
                                        oItem.BillingCycleNumber - 1);
                                }
                            }
                            else
                            {
                                // With a null expiration date, renewal items get that null date as
                                // their begin date.
                                oItem.BeginDate = dExpirationDate;
                            }
                        }
                        else if (DG.DB.Utils.Basic.IsDateNull(dLastBilledFromDate))
                        {
                            // A null last-billed date gives non-renewal items a null begin date.
                            // When the date is not null, its value is not used.
                            oItem.BeginDate = dLastBilledFromDate;
                        }
                        else if (!DG.DB.Utils.Basic.IsDateNull(BillingStartDate))
                        {
                            oItem.BeginDate = AddBillingCycleToDate(this.BillingStartDate, lBillingCycleID,
                                       oItem.BillingCycleNumber + this.BillingOffset);
                        }
                        else
                        {
                            oItem.BeginDate = AddBillingCycleToDate(dStartDate, lBillingCycleID, oItem.BillingCycleNumber);
                        }
                    }
                }
            }
            // Written directly, so the parent is not notified by this call.
            this._bIsDirty = true;
        }
        public void RecalcDates(System.DateTime dContractStartDate, System.DateTime dLastBilledFromDate,
            int iScheduleStartDateType, System.DateTime dExpirationDate, int lBillingCycleID, int lRenewalCycleID)
        {
            // Passes DateNull as the schedule start date, so the final branch adds cycles to
            // DateNull.
            RecalcDates(dContractStartDate, dLastBilledFromDate, iScheduleStartDateType, dExpirationDate,
                lBillingCycleID, lRenewalCycleID, DG.DB.Utils.Basic.DateNull);
        }

        /// <summary>
        /// For the contract-anniversary start type, it returns the last-billed date. When billing
        /// starts after the contract, it steps back from the billing start one more cycle each pass
        /// and keeps the earliest result not before the contract start. Example: a monthly cycle
        /// and a billing start 2.5 months after contract start C give C + 1.5 months, then C + 0.5
        /// months, then a date before C, which ends the loop, so the result is C + 0.5 months.
        /// Otherwise it returns the contract start.
        /// </summary>
        private System.DateTime SetUpStartDate(System.DateTime dContractStartDate, System.DateTime dLastBilledFromDate,
            System.DateTime dBillingStartDate, int iScheduleStartDateType, int lBillingCycleID)
        {
            System.DateTime oResult = DG.DB.Utils.Basic.DateNull;
            System.DateTime dResult = DG.DB.Utils.Basic.DateNull;

            CoSCBillingCycle oBC = null;
            System.DateTime dTemp = DG.DB.Utils.Basic.DateNull;
            int iCount = 0;

            // If no step lands on or after the contract start, the last-billed date is returned.
            dResult = dLastBilledFromDate;
            if (iScheduleStartDateType == (int)ScheduleStartDateType.CONTRACT_ANNIV)
            {
                return dResult;
            }

            if (dBillingStartDate > dContractStartDate)
            {
                oBC = new CoSCBillingCycle();
                oBC.Load(lBillingCycleID);
                dTemp = dBillingStartDate;
                iCount = 1;
                while (dContractStartDate < dTemp)
                {
                    dTemp = oBC.SubtractCycleCount(dBillingStartDate, iCount);
                    if (dTemp >= dContractStartDate)
                    {
                        dResult = dTemp;
                    }
                    iCount = iCount + 1;
                }
                oResult = dResult;
                oBC = null;
            }
            else
            {
                oResult = dContractStartDate;
            }

            return oResult;
        }

        /// <summary>
        /// Removes items starting on or before CutoffDate and subtracts the highest removed cycle
        /// number from the remaining items' cycles. With cycles 1 to 5 and cycles 1 and 2 removed,
        /// cycles 3, 4 and 5 become 1, 2 and 3. The set is not marked dirty.
        /// </summary>
        public void RemoveOldSchedules(System.DateTime CutoffDate)
        {
            CoSCContractRateSchedule oItem;
            int iOffset = 0;
            // The loop runs backward so that removing an item does not shift the positions still
            // to be visited.
            for (int i = _colRateSchedules.Count - 1; i >= 0; i--)
            {
                oItem = _colRateSchedules.Item(i);
                if (oItem.BeginDate <= CutoffDate)
                {
                    if (iOffset < oItem.BillingCycleNumber)
                    {
                        iOffset = oItem.BillingCycleNumber;
                    }
                    _colRateSchedules.Remove(i);
                }
            }
            // Tells the parent the 1-based position, after removal, of the item that starts on its
            // next increase date. Types outside both groups are only renumbered.
            for(int i=0; i < _colRateSchedules.Count; i++)
            {
                oItem = _colRateSchedules.Item(i);
                switch (_iScheduleType)
                {
                    case ScheduleTypeEnum.SCHED_BASERATE:
                    case ScheduleTypeEnum.SCHED_BASERATEINDIVIDUALS:
                    case ScheduleTypeEnum.SCHED_ALLOCATION:
                    case ScheduleTypeEnum.SCHED_CONTRACTINDIVIDUALITEM:
                        if (oItem.BeginDate == ((ICoSCContractBaseRateScheduler)_oParent).NextBaseIncreaseDate)
                        {
                            ((ICoSCContractBaseRateScheduler)this._oParent).NextBaseScheduleDetailID = i+1;
                        }
                        break;
                    case ScheduleTypeEnum.SCHED_OVGINCREASE:
                    case ScheduleTypeEnum.SCHED_OVGINCREASEINDIVIDUALS:
                        if (oItem.BeginDate == ((ICoSCContractOvgRateScheduler)_oParent).NextOvgIncreaseDate)
                        {
                            ((ICoSCContractOvgRateScheduler)this._oParent).NextOvgScheduleDetailID = i+1;
                        }
                        break;
                }
                oItem.BillingCycleNumber = oItem.BillingCycleNumber - iOffset;
            }
        }

        /// <summary>
        /// Finds the earliest item starting after dLastDate, or on that date if it follows the
        /// renewal date. dNextDate and lScheduleID change only when that item is earlier than the
        /// incoming dNextDate or dNextDate is null. lScheduleID is a 1-based position.
        /// </summary>
        public void GetNextRateSchedule(System.DateTime dLastDate, ref System.DateTime dNextDate, ref int lScheduleID)
        {
            {
                CoSCContractRateSchedule oItem;

                for (int i = 0; i < _colRateSchedules.Count; i++)
                {
                    oItem = _colRateSchedules.Item(i);
                    // && binds tighter than ||, so an item starting exactly on dLastDate qualifies
                    // only when it follows the renewal date.
                    if (oItem.BeginDate > dLastDate ||
                        (oItem.BeginDate == dLastDate) && oItem.UseRenewalDate)
                    {
                        if (oItem.BeginDate < dNextDate || DG.DB.Utils.Basic.IsDateNull(dNextDate))
                        {
                            dNextDate = oItem.BeginDate;
                            lScheduleID = i + 1;
                        }
                    }
                }
            }
            if (this.HasHistory && !this.PastSchedulesLoaded)
            {
                // When past rows are stored but not loaded, positions count from MinDetailID,
                // matching how Save numbers rows. MinDetailID 6 turns position 2 into DetailID 7.
                lScheduleID = lScheduleID + this._lMinDetailID - 1;
            }
        }

        /// <summary>
        /// Removes only non-past items, running backward so positions stay valid, then marks the
        /// set dirty through the setter, which can notify the parent.
        /// </summary>
        public void DeleteAll()
        {
            {
                CoSCContractRateSchedule item;
                for (int i = _colRateSchedules.Count - 1; i >= 0; i--)
                {
                    item = _colRateSchedules.Item(i);
                    if (!item.PastSchedule)
                    {
                        _colRateSchedules.Remove(i);
                    }
                }
            }
            IsDirty = true;
        }

        public void Add(ref CoSCContractRateSchedule Item, bool bLoading)
        {
            // Callers that are loading rows pass true so that filling the set does not mark it
            // dirty. A false value sets the field directly and does not notify the parent. The
            // item's Parent is not set here.
            if (!bLoading)
            {
                _bIsDirty = true;
            }

            _colRateSchedules.Add(Item);
        }

        public void Add(ref CoSCContractRateSchedule Item)
        {
            Add(ref Item, false);
        }

        public CoSCContractRateSchedule this[int lIndex]
        {
            // The index is a zero-based position, not a DetailID.
            get { return _colRateSchedules.Item(lIndex); }
        }

        public void Remove(int index)
        {
            // Goes through the setter, so the parent can be notified of the change.
            this.IsDirty = true;
            _colRateSchedules.Remove(index);
        }

        /// <summary>
        /// Returns DateNull for an empty set or when the first item follows the renewal date. An
        /// explicit schedule start date is returned as given. Without one, a null billing start
        /// falls back to the last-billed date, and SetUpStartDate works out the result.
        /// </summary>
        public System.DateTime RecalcStartDate(System.DateTime dContractStartDate, System.DateTime dLastBilledFromDate, 
            System.DateTime dBillingStartDate,
           int iScheduleStartDateType, int lBillingCycleID, System.DateTime dScheduleStartDate)
        {
            System.DateTime oResult = DG.DB.Utils.Basic.DateNull;


            if (_colRateSchedules.Count > 0)
            {
                if (!_colRateSchedules.Item(0).UseRenewalDate)
                {
                    if (DG.DB.Utils.Basic.IsDateNull(dScheduleStartDate))
                    {
                        dBillingStartDate = DG.DB.Utils.Basic.IsDateNull(dBillingStartDate) ? dLastBilledFromDate : dBillingStartDate;
                        oResult = SetUpStartDate(dContractStartDate, dLastBilledFromDate, dBillingStartDate,
                            iScheduleStartDateType, lBillingCycleID);
                    }
                    else
                    {
                        oResult = dScheduleStartDate;
                    }
                }
            }
            else
            {
                return oResult;
            }
            return oResult;
        }

        public System.DateTime RecalcStartDate(System.DateTime dContractStartDate, System.DateTime dLastBilledFromDate,
            System.DateTime dBillingStartDate,
           int iScheduleStartDateType, int lBillingCycleID)
        {
            // Calls the main overload with a null schedule start, so the result always comes from
            // SetUpStartDate unless the set is empty or starts with a renewal-date item.
            return this.RecalcStartDate(dContractStartDate, dLastBilledFromDate, dBillingStartDate, 
                iScheduleStartDateType, lBillingCycleID, DG.DB.Utils.Basic.DateNull);
        }

        // store the schedule billing date that we received
        private System.DateTime _dBillingStartDate = DG.DB.Utils.Basic.DateNull;

        // Compute the BillingOffset.
        public void CalcBillingOffset(int lBillingCycleID, 
            System.DateTime dBillingStartDate, System.DateTime dScheduleStartDate)
        {
            int offSet = 0;
            System.DateTime newDate = DG.DB.Utils.Basic.DateNull;
            CoSCBillingCycle oBC = null;

            // Runs only with a positive cycle ID and a non-null billing start. It stores the
            // billing start, then counts whole cycles from it toward the schedule start. A count
            // that lands exactly on the schedule start becomes the offset, negative when counting
            // back. Without an exact landing, the offset keeps its previous value. Example: a
            // schedule start two monthly cycles earlier gives −2.
            if (lBillingCycleID > 0 && !DG.DB.Utils.Basic.IsDateNull(dBillingStartDate))
            {
                offSet = 1;
                this._dBillingStartDate = dBillingStartDate;
                oBC = new CoSCBillingCycle();
                oBC.Load(lBillingCycleID);
                newDate = dBillingStartDate;


                if (dBillingStartDate > dScheduleStartDate)
                {

                    if (!DG.DB.Utils.Basic.IsDateNull(dScheduleStartDate))
                    {

                        // The loop stops once the stepped date is no longer after the schedule
                        // start, so it passes the target by at most one step.
                        while (newDate > dScheduleStartDate)
                        {

                            newDate = oBC.SubtractCycleCount(dBillingStartDate, offSet);

                            if (newDate == dScheduleStartDate)
                            {
                                this._lBillingOffset = -offSet;
                            }
                            offSet++;
                        }
                    }
                }

                else if (dBillingStartDate < dScheduleStartDate)
                {

                    while (newDate < dScheduleStartDate)
                    {
                        
                        // Each pass starts again from dBillingStartDate with a larger count
                        // instead of stepping from the last result.
                        newDate = oBC.AddCycleCount(dBillingStartDate, offSet);
                        if (newDate == dScheduleStartDate)
                        {
                            this._lBillingOffset = offSet;
                        }
                        offSet++;
                    }
                }
                else
                {
                    // Equal dates mean the schedule starts on the billing start, so no shift is
                    // needed.
                    this._lBillingOffset = 0;
                }
                oBC = null;
            }
        }

        /// <summary>
        /// Load writes this, and GetCriteria and Load's queries read it.
        /// </summary>
        private System.DateTime _dtCutoffDate = DG.DB.Utils.Basic.DateNull;
        /// <summary>
        /// Positions here are zero-based. Save turns them into DetailIDs.
        /// </summary>
        private Utils.CoCollection<CoSCContractRateSchedule> _colRateSchedules = new Utils.CoCollection<CoSCContractRateSchedule>();
    }
}

#pragma warning restore 0169
#pragma warning restore 0219
#pragma warning restore 1591
