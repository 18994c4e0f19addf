/*
 * Adds billing-status, accrual-total and rate-schedule members to the contract business object.
 * Several members lazily load related objects into private fields and reuse them on later reads:
 * the accrual billing cycle, the three rate schedule collections, the database file collection and
 * the contract code. TotalBaseBillings and TotalBaseAccruals query the billing and accrual tables
 * by _lngContractID, and they return a new currency when that ID is not positive.
 * SetNextRateSchedule calls the schedule loaders first, then writes the next increase date and
 * detail ID for the base, overage and MG base schedules.
 */
namespace DG.EA.BL
{
    using DG.DB;
    using System;

    public partial class CoSCContract : ITGParent, CoObject, ICoSCContractBaseRateScheduler, ICoSCContractOvgRateScheduler, ICoDirtyable
    {
        /// <summary>
        /// Returns the cached billing cycle for BaseAccrualCycleID, or null when that ID is not
        /// positive.
        /// </summary>
        public CoSCBillingCycle BaseAccrualCycle
        {
            get
            {
                // Stays null unless BaseAccrualCycleID is positive, so a contract with no accrual
                // cycle yields null.
                CoSCBillingCycle cycle = null;
                if (this.BaseAccrualCycleID > 0)
                {
                    if (this._oBaseAccrualCycle == null)
                    {
                        this._oBaseAccrualCycle = new CoSCBillingCycle();
                        this._oBaseAccrualCycle.Load(this.BaseAccrualCycleID);
                    }
                    else if (this._oBaseAccrualCycle.ID != this.BaseAccrualCycleID)
                    {
                        this._oBaseAccrualCycle = null;
                        this._oBaseAccrualCycle = new CoSCBillingCycle();
                        this._oBaseAccrualCycle.Load(this.BaseAccrualCycleID);
                    }
                    cycle = this._oBaseAccrualCycle;
                }
                else if (this._oBaseAccrualCycle != null)
                {
                    this._oBaseAccrualCycle = null;
                }
                return cycle;
            }
        }

        /// <summary>
        /// Returns DateNull when there is no billing cycle. Otherwise it steps back one period from
        /// the anchor date.
        /// </summary>
        public DateTime GetPrevBaseBillFromDate
        {
            get
            {
                DateTime fromDate = DG.DB.Utils.Basic.DateNull;
                if (this.BaseBillingCycleID > 0)
                {
                    // With no billing start date, one cycle is subtracted from the last billing
                    // date. Otherwise the monthly cycle count is applied to the start date, with a
                    // count of 1.
                    if (DG.DB.Utils.Basic.IsDateNull(this.BaseBillingStartDate))
                    {
                        fromDate = this.BaseBillingCycle.SubtractCycle(this.BaseLastBillingDate);
                    }
                    else
                    {
                        fromDate = this.BaseBillingCycle.SubractMonthlyCycleCount(this.BaseBillingStartDate, this.BaseBillingMonthlyCycleCount, 1);
                    }
                }
                return fromDate;
            }
        }

        /// <summary>
        /// Does the same as GetPrevBaseBillFromDate, but reads the BSA cycle, start date, last
        /// billing date and monthly cycle count.
        /// </summary>
        public DateTime GetPrevBSABaseBillFromDate
        {
            get
            {
                DateTime fromDate = DG.DB.Utils.Basic.DateNull;
                if (this.BSABaseBillingCycleID > 0)
                {
                    if (DG.DB.Utils.Basic.IsDateNull(this.BSABaseBillingStartDate))
                    {
                        fromDate = this.BSABaseBillingCycle.SubtractCycle(this.BSABaseLastBillingDate);
                    }
                    else
                    {
                        fromDate = this.BSABaseBillingCycle.SubractMonthlyCycleCount(this.BSABaseBillingStartDate, this.BSABaseBillingMonthlyCycleCount, 1);
                    }
                }
                return fromDate;
            }
        }

        /// <summary>
        /// Shows the actual billed-through date, falls back to the initial date, and shows "---"
        /// when both are DateNull. For example, a DateNull actual date and an initial date of 31
        /// March give the short form of 31 March.
        /// </summary>
        public string BaseBilledThruDateForGUI
        {
            get
            {
                string str = "";
                if (this.BaseBilledThruDate != DG.DB.Utils.Basic.DateNull)
                {
                    str = this.BaseBilledThruDate.ToShortDateString();
                    return str;
                }
                if (this.BaseBilledThruDateInitial != DG.DB.Utils.Basic.DateNull)
                {
                    str = this.BaseBilledThruDateInitial.ToShortDateString();
                    return str;
                }
                return "---";
            }
        }

        /// <summary>
        /// Uses the same fallback order as BaseBilledThruDateForGUI, applied to the BSA base dates.
        /// </summary>
        public string BSABaseBilledThruDateForGUI
        {
            get
            {
                string str = "";
                if (this.BSABaseBilledThruDate != DG.DB.Utils.Basic.DateNull)
                {
                    str = this.BSABaseBilledThruDate.ToShortDateString();
                    return str;
                }
                if (this.BSABaseBilledThruDateInitial != DG.DB.Utils.Basic.DateNull)
                {
                    str = this.BSABaseBilledThruDateInitial.ToShortDateString();
                    return str;
                }
                return "---";
            }
        }

        /// <summary>
        /// Uses the same fallback order as BaseBilledThruDateForGUI, applied to the overage dates.
        /// </summary>
        public string OverageBilledThruDateForGUI
        {
            get
            {
                string str = "";
                if (this.OverageBilledThruDate != DG.DB.Utils.Basic.DateNull)
                {
                    str = this.OverageBilledThruDate.ToShortDateString();
                    return str;
                }
                if (this.OverageBilledThruDateInitial != DG.DB.Utils.Basic.DateNull)
                {
                    str = this.OverageBilledThruDateInitial.ToShortDateString();
                    return str;
                }
                return "---";
            }
        }

        /// <summary>
        /// Uses the same fallback order, applied to the base accrued-through dates.
        /// </summary>
        public string BaseAccruedThruDateForGUI
        {
            get
            {
                string str = "";
                if (this.BaseAccruedThruDate != DG.DB.Utils.Basic.DateNull)
                {
                    str = this.BaseAccruedThruDate.ToShortDateString();
                    return str;
                }
                if (this.BaseAccruedThruDateInitial != DG.DB.Utils.Basic.DateNull)
                {
                    str = this.BaseAccruedThruDateInitial.ToShortDateString();
                    return str;
                }
                return "---";
            }
        }

        /// <summary>
        /// Adds two sums for this contract: the base amounts billed on its billing contract rows,
        /// and the accrual-flagged distributed base amounts from meter group base cycle charges.
        /// </summary>
        public currency TotalBaseBillings
        {
            get
            {
                currency amt = new currency();
                if (this._lngContractID > 0)
                {
                    SQLString sql = new SQLString();
                    Results rst = null;
                    // ISNULL turns a missing side of either LEFT JOIN into 0. For example,
                    // billings of 300 with no meter group rows give 300, and adding 50 of meter
                    // distributions gives 350.
                    sql.Append("SELECT UnEarnedBalance = (ISNULL(der.Billings,0) + ISNULL(derMG.Billings,0)) ");
                    sql.Append("FROM SCContracts c ");
                    sql.Append("LEFT JOIN (SELECT bc.ContractID, Billings = SUM(bc.BaseAmount) ");
                    sql.Append("   FROM SCBillingContracts bc ");
                    sql.Append("   WHERE bc.ContractID = [@ContractID] ");
                    sql.Append("   GROUP BY bc.ContractID) der ON der.ContractID = c.ContractID ");
                    sql.Append("LEFT JOIN (SELECT bc.ContractID, Billings = SUM(bmcc.DistBaseAmount) ");
                    sql.Append("   FROM SCBillingContracts bc ");
                    sql.Append("   INNER JOIN SCBillingMeterGroups bmg ON bmg.InvoiceID = bc.InvoiceID AND bmg.ContractDetailID = bc.ContractDetailID ");
                    sql.Append("   INNER JOIN SCBillingMeterBaseCycleCharges bmcc ON bmcc.BillingMeterGroupID = bmg.BillingMeterGroupID ");
                    sql.Append("   WHERE bmcc.Accrual = 1 AND bc.ContractID = [@ContractID] ");
                    sql.Append("   GROUP BY bc.ContractID) derMG ON derMG.ContractID = c.ContractID");

                    // The outer filter only matches contracts flagged for accrual, so a
                    // non-accrual contract returns no row.
                    sql.Append(" WHERE c.Accrual = 1 AND c.ContractID = [@ContractID] ");
                    sql.addInt("@ContractID", this._lngContractID);
                    // If the query fails, amt keeps the new currency created above.
                    if (Connection.ExecuteSQLStringWithRs(sql, out rst))
                    {
                        amt = rst.NZFieldValueCurrency("UnEarnedBalance");                        
                    }
                    // The results are closed whether or not the query succeeded.
                    Connection.CloseResults(rst);
                    sql = null;
                }
                return amt;
            }
        }

        public currency TotalBaseAccruals
        {
            get
            {
                currency amt = new currency();
                if (this._lngContractID > 0)
                {
                    // Sums BaseAmount plus MGBaseAmount over the contract's accrual rows, and
                    // ISNULL counts a missing MG amount as 0.
                    amt = Connection.GetSingleDBValueNZCurrency("SUM(BaseAmount + ISNULL(MGBaseAmount,0))", "SCAccrualContracts", ("ContractID = " + this._lngContractID.ToString()));
                }
                return amt;
            }
        }

        /// <summary>
        /// The library call runs once per object, guarded by _bQueried. Every later read returns
        /// the cached _cAmount, even if pending amounts change in the database.
        /// </summary>
        public currency TotalPendingAmounts
        {
            get
            {
                currency total = new currency();
                Command cmd = new Command();
                if ((this._lngContractID > 0) && !this._bQueried)
                {
                    this._cAmount = SCLibrary.SC_ContractGetTotalPendingAmounts(this._lngContractID);
                    this._bQueried = true;
                }
                total = this._cAmount;
                cmd = null;
                return total;
            }
        }

        /// <summary>
        /// Compares the accrual accounts of this contract's base distribution code with those of
        /// the contract code lContractCodeID.
        /// </summary>
        public bool CheckAccrualAccounts(int lContractCodeID)
        {
            bool success = false;
            CoSCContractCode oCode = new CoSCContractCode();
            // The contract's own code is loaded only on the first call. Later calls reuse it even
            // if ContractCodeID has changed since.
            if (this._oContractCode == null)
            {
                this._oContractCode = new CoSCContractCode();
                this._oContractCode.Load(this.ContractCodeID, true);
            }
            oCode.Load(lContractCodeID, true);
            success = this.AreAccrualAccountsDifferentBetweenTheDistributionCodes(this._oContractCode.BaseDistCode, oCode.BaseDistCode);
            oCode = null;
            return success;
        }

        /// <summary>
        /// Returns false when a new distribution line has no existing line with the same
        /// AccrualGLID, Distribution and AccrualDiscGLID, and some compared pair has differed in
        /// its accrual accounts. Otherwise it returns true, including when the new code has no
        /// lines.
        /// </summary>
        public bool AreAccrualAccountsDifferentBetweenTheDistributionCodes(CoSCContractBaseDistribution oExistingCode, CoSCContractBaseDistribution oNewCodeToValidate)
        {
            bool sucess = false;
            bool bFoundMatch = false;
            bool bFoundDiff = false;
            bFoundMatch = false;
            for (int i = 0; i < oNewCodeToValidate.BaseDistributions.Count; i++)
            {
                bFoundMatch = false;
                for (int ii = 0; ii < oExistingCode.BaseDistributions.Count; ii++)
                {
                    // A difference here is judged on the two GL IDs alone. So an existing line (GL
                    // 10, disc 20, 50%) against a new line (GL 10, disc 20, 100%) finds no match
                    // and no difference, and the method returns true.
                    if ((oNewCodeToValidate.BaseDistributions[i].AccrualGLID != oExistingCode.BaseDistributions[ii].AccrualGLID) || (oNewCodeToValidate.BaseDistributions[i].AccrualDiscGLID != oExistingCode.BaseDistributions[ii].AccrualDiscGLID))
                    {
                        bFoundDiff = true;
                    }
                    // A match needs all three fields equal, the distribution share included.
                    if ((oNewCodeToValidate.BaseDistributions[i].AccrualGLID == oExistingCode.BaseDistributions[ii].AccrualGLID) && (oNewCodeToValidate.BaseDistributions[i].Distribution == oExistingCode.BaseDistributions[ii].Distribution) && (oNewCodeToValidate.BaseDistributions[i].AccrualDiscGLID == oExistingCode.BaseDistributions[ii].AccrualDiscGLID))
                    {
                        bFoundMatch = true;
                    }
                }
                // bFoundMatch is reset for each new line, but bFoundDiff is never reset, so once
                // any pair has differed, every later unmatched line returns false.
                if (!bFoundMatch && bFoundDiff)
                {
                    return false;
                }
            }
            sucess = true;
            return sucess;
        }

        /// <summary>
        /// Creates the file collection only when it does not exist yet and bEnableInit is true.
        /// With false and nothing created yet, it returns null.
        /// </summary>
        public CoSHDBFiles DBFiles(bool bEnableInit)
        {
            if ((this._oDBFiles == null) & bEnableInit)
            {
                this._oDBFiles = new CoSHDBFiles();
                // Binds the collection to this contract and its file header ID, then records that
                // the contract has files.
                this._oDBFiles.InitData(7, this, this._lDBFileHeaderID);
                this._bHasDBFiles = true;
            }
            return this._oDBFiles;
        }

        public CoSHDBFiles DBFiles()
        {
            return this.DBFiles(true);
        }

        /// <summary>
        /// Loads the base rate schedule only once. A later call with a different lDetailID or
        /// bLoadAll keeps the schedule loaded first.
        /// </summary>
        public void ContractBaseSchedule_Load(int lDetailID, bool bLoadAll)
        {
            if (this._oContractBaseSchedule == null)
            {                
                this._oContractBaseSchedule = new CoSCContractRateSchedules();
                // The anchor date is the last base billing date, or StartDate when the contract
                // has never been billed.
                this._oContractBaseSchedule.Load(this._lngContractID, DG.DB.Utils.Basic.IsDateNull(this.BaseLastBillingDate) ? this.StartDate : this.BaseLastBillingDate, 1, this, 0, lDetailID, false, bLoadAll);
            }
        }

        public void ContractBaseSchedule_Load(int lDetailID)
        {
            this.ContractBaseSchedule_Load(lDetailID, false);
        }

        public void ContractBaseSchedule_Load()
        {
            this.ContractBaseSchedule_Load(0, false);
        }

        public void ContractOvgSchedule_Load(int lDetailID, bool bLoadAll)
        {
            if (this._oContractOvgSchedule == null)
            {
                this._oContractOvgSchedule = new CoSCContractRateSchedules();
                // Anchors the overage schedule on the last overage billing date, falling back to
                // StartDate, and loads it only once like the base schedule.
                this._oContractOvgSchedule.Load(this._lngContractID, DG.DB.Utils.Basic.IsDateNull(this.OverageLastBillingDate) ? this.StartDate : this.OverageLastBillingDate, 2, this, 0, lDetailID, false, bLoadAll);
            }
        }

        public void ContractOvgSchedule_Load(int lDetailID)
        {
            this.ContractOvgSchedule_Load(lDetailID, false);
        }

        public void ContractOvgSchedule_Load()
        {
            this.ContractOvgSchedule_Load(0, false);
        }

        public void ContractMGBaseSchedule_Load(int lDetailID, bool bLoadAll)
        {
            if (this._oContractMGBaseSchedule == null)
            {
                this._oContractMGBaseSchedule = new CoSCContractRateSchedules();
                // A renewal contract loads the MG base schedule from the renewed contract's ID and
                // passes the renewal flag. Otherwise it uses this contract's ID with false.
                if (this._bIsRenewal)
                {
                    this._oContractMGBaseSchedule.Load(this._lRenewedContractID, DG.DB.Utils.Basic.IsDateNull(this.BaseLastBillingDate) ? this.StartDate : this.BaseLastBillingDate, 5, this, 0, lDetailID, this._bIsRenewal, bLoadAll);
                }
                else
                {
                    this._oContractMGBaseSchedule.Load(this._lngContractID, DG.DB.Utils.Basic.IsDateNull(this.BaseLastBillingDate) ? this.StartDate : this.BaseLastBillingDate, 5, this, 0, lDetailID, false, bLoadAll);
                }
            }
        }

        public void ContractMGBaseSchedule_Load(int lDetailID)
        {
            this.ContractMGBaseSchedule_Load(lDetailID, false);
        }

        public void ContractMGBaseSchedule_Load()
        {
            this.ContractMGBaseSchedule_Load(0, false);
        }

        /// <summary>
        /// The answer is cached in lID_HasValidBillingsOrAccruals after the first call and is not
        /// recomputed later.
        /// </summary>
        public bool HasValidBillingsOrAccruals()
        {
            bool total = false;
            if (!this.bQueried_HasValidBillingsOrAccruals && (this._lngContractID > 0))
            {
                // Checks sources in order until one is positive: the billed flag, a set base
                // accrued-through date, then, for BSA service billing, invoices and reports.
                this.lID_HasValidBillingsOrAccruals = (this._bBilled) ? 1 : 0;
                if (this.lID_HasValidBillingsOrAccruals <= 0)
                {
                    if (!DG.DB.Utils.Basic.IsDateNull(this.BaseAccruedThruDate))
                    {
                        this.lID_HasValidBillingsOrAccruals = 1;
                    }
                    else
                    {
                        this.lID_HasValidBillingsOrAccruals = 0;
                    }
                    if ((this.lID_HasValidBillingsOrAccruals <= 0) && this.BSABillForServices)
                    {
                        // Takes the highest invoice ID among this contract's invoice details. Void
                        // invoices are excluded (VoidID is set), and so are invoices that a void
                        // points to. For example, invoice 532 gives a value above zero, so the
                        // result is true.
                        this.lID_HasValidBillingsOrAccruals = Connection.GetSingleDBValueInt("ISNULL(MAX(d.InvoiceID),0)", "SOInvoiceDetails d INNER JOIN ARInvoices i ON i.InvoiceID = d.InvoiceID ", "i.InvoiceID NOT IN(SELECT DISTINCT VoidID FROM ARInvoices WHERE VoidID IS NOT NULL) and i.VoidID IS NULL AND ContractID = " + this._lngContractID.ToString());
                        if (this.lID_HasValidBillingsOrAccruals <= 0)
                        {
                            // With no valid invoice, it falls back to the highest report ID that
                            // is not voided.
                            this.lID_HasValidBillingsOrAccruals = Connection.GetSingleDBValueInt("ISNULL(MAX(ReportID),0)", "SCReports", "VoidID IS NULL AND ContractID = " + this._lngContractID.ToString());
                        }
                    }
                }
            }

            total = this.lID_HasValidBillingsOrAccruals > 0;
            // The flag is set even when the contract ID is not positive. In that case the cached
            // value stays as it was.
            this.bQueried_HasValidBillingsOrAccruals = true;
            return total;
        }

        /// <summary>
        /// Reports the contract as queued when its billing queue row has a non-empty CreatorID.
        /// That creator is returned through User.
        /// </summary>
        public static bool IsInQueue(int iID, ref string User)
        {
            User = Connection.GetSingleDBValueNZString("CreatorID", "SCQBillingContracts", ("ContractID = " + iID.ToString()));
            if (User.Length > 0)
            {
                return true;
            }
            else
            {
                return false;
            }            
        }

        /// <summary>
        /// Clear only drops the TG properties, and the other cached objects stay loaded.
        /// </summary>
        public void Clear()
        {
            this.ClearTGProperties();
        }

        public void ClearTGProperties()
        {
            if (this._oTGProperties != null)
            {
                this._oTGProperties.Clear();
                this._oTGProperties = null;
            }
        }

        public CoSCContractDetail CreateContractDetail()
        {
            return this.Details.Create();
        }

        /// <summary>
        /// Base, overage and MG base each go through the same steps in this order: load the
        /// schedule if it is missing, look up the next schedule from an anchor date, then store the
        /// date and detail ID.
        /// </summary>
        public void SetNextRateSchedule()
        {
            DateTime StartedDate = DG.DB.Utils.Basic.DateNull;
            int iDetailID = 0;
            if (this._oContractBaseSchedule == null)
            {
                this.ContractBaseSchedule_Load();
            }
            // Renewal-type schedules look ahead from the expiration date. When ExpDate is DateNull
            // no lookup runs, so NextBaseIncreaseDate becomes DateNull and the detail ID becomes
            // 0.
            if (this.BaseRateScheduleIsRenewalType)
            {
                if (!DG.DB.Utils.Basic.IsDateNull(this.ExpDate))
                {
                    this._oContractBaseSchedule.GetNextRateSchedule(this.ExpDate, ref StartedDate, ref iDetailID);
                }
            }
            else
            {
                this._oContractBaseSchedule.GetNextRateSchedule(this.BaseLastBillingDate, ref StartedDate, ref iDetailID);
            }
            this.NextBaseIncreaseDate = StartedDate;
            this.NextBaseScheduleDetailID = iDetailID;
            // Resetting the outputs before each schedule keeps one schedule's result from carrying
            // over when the next lookup is skipped.
            StartedDate = DG.DB.Utils.Basic.DateNull;
            iDetailID = 0;
            if (this._oContractOvgSchedule == null)
            {
                this.ContractOvgSchedule_Load();
            }
            if (this.OvgRateScheduleIsRenewalType)
            {
                if (!DG.DB.Utils.Basic.IsDateNull(this.ExpDate))
                {
                    this._oContractOvgSchedule.GetNextRateSchedule(this.ExpDate, ref StartedDate, ref iDetailID);
                }
            }
            else
            {
                // Non-renewal overage schedules look ahead from the last overage billing date.
                this._oContractOvgSchedule.GetNextRateSchedule(this.OverageLastBillingDate, ref StartedDate, ref iDetailID);
            }
            this.NextOvgIncreaseDate = StartedDate;
            this.NextOvgScheduleDetailID = iDetailID;
            StartedDate = DG.DB.Utils.Basic.DateNull;
            iDetailID = 0;
            if (this._oContractMGBaseSchedule == null)
            {
                this.ContractMGBaseSchedule_Load();
            }
            if (this.MGBaseRateScheduleIsRenewalType)
            {
                if (!DG.DB.Utils.Basic.IsDateNull(this.ExpDate))
                {
                    this._oContractMGBaseSchedule.GetNextRateSchedule(this.ExpDate, ref StartedDate, ref iDetailID);
                }
            }
            else
            {
                // Non-renewal MG base schedules look ahead from the base last billing date, not
                // from a separate MG date.
                this._oContractMGBaseSchedule.GetNextRateSchedule(this.BaseLastBillingDate, ref StartedDate, ref iDetailID);
            }
            this.NextMGBaseIncreaseDate = StartedDate;
            this.NextMGBaseScheduleDetailID = iDetailID;
        }
    }
}
