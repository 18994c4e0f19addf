/*
 * One rate schedule row for a contract, holding its method, increase value, rounding digits,
 * schedule type, billing cycle number and begin date. It also carries cycle and amount properties
 * that Insert does not write. LoadRS fills the stored fields from a result row, and Save writes
 * them only by inserting a new SCContractScheduleRates row built with SQLStatement. Assign and
 * Clone copy the stored fields and the parent link. The parent CoSCContractRateSchedules receives
 * the dirty flag this object sets. Loading with bRenewal true marks that parent dirty, and loading
 * otherwise clears it.
 */
using System;
using System.Linq;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using DG.Exceptions;

namespace DG.EA.BL
{
    using DG.Environment;
    [System.Runtime.InteropServices.ProgId("CoSCContractRateSchedule_NET.CoSCContractRateSchedule")]
    public class CoSCContractRateSchedule : ICoCollectable
    {
        const string ME_NAME = "CoSCContractRateSchedule";
        //********************************************************
        //        Member Variables
        //********************************************************
        private int _lDetailID;
        private int _lContractID;
        private int _lParentDetailID;
        private int _iBillingCycleNumber;
        private int _iMethod;
        private double _dbRateIncreaseValue;
        private int _iRoundNoDigits;
        private int _iScheduleType;
        private Boolean _bUseRenewalDate;
        private Boolean _bPastSchedule;
        private DateTime _dBeginDate = Basic.DateNull;
        /// <summary>
        /// The collection that receives IsDirty writes; it is shared with any clone made through
        /// Assign.
        /// </summary>
        private CoSCContractRateSchedules _oParent;

        /// <summary>
        /// Gets or sets cycle method
        /// </summary>
        public int CycleMethod { get; set; }

        /// <summary>
        /// Gets or sets cycle months
        /// </summary>
        public int CycleMonths { get; set; }

        /// <summary>
        /// Cycle days
        /// </summary>
        public int CycleDays { get; set; }

        /// <summary>
        /// CoSCContractRateSchedule base rate period
        /// </summary>
        public double BaseRatePeriod { get; set; }

        /// <summary>
        /// Like the cycle, amount and date properties, this is not read by LoadRS, not written by
        /// Insert and not copied by Assign.
        /// </summary>
        public CoSCContract.enumBaseRatePeriodType BaseRatePeriodType { get; set; }

        /// <summary>
        /// Assigns a Rate Schedule to another Rate Schedule Object, used to create new Schedules
        /// </summary>
        /// <param name="oRVal"></param>
        internal void Assign(CoSCContractRateSchedule oRVal)
        {
            // Copies only the backing fields and the parent reference. The auto-properties (cycle
            // method, months and days, base rate period and type, cycle dates, amounts and detail
            // type) stay at their defaults on the target.
            this._lDetailID = oRVal.DetailID;
            this._lContractID = oRVal.ContractID;
            this._lParentDetailID = oRVal.ParentDetailID;
            this._iBillingCycleNumber = oRVal.BillingCycleNumber;
            this._iMethod = oRVal.Method;
            this._dbRateIncreaseValue = oRVal.RateIncreaseValue;
            this._iRoundNoDigits = oRVal.RoundNoDigits;
            this._iScheduleType = oRVal.ScheduleType;
            this._dBeginDate = oRVal.BeginDate;
            this._bUseRenewalDate = oRVal.UseRenewalDate;
            this._bPastSchedule = oRVal.PastSchedule;
            // The copy shares the same parent, so IsDirty writes from either object reach the same
            // collection.
            this._oParent = oRVal.Parent;
        }

        /// <summary>
        /// Returns a copy of current object
        /// </summary>
        /// <returns></returns>
        public CoSCContractRateSchedule Clone()
        {
            CoSCContractRateSchedule oClone = null;
            oClone = new CoSCContractRateSchedule();
            // Clone goes through Assign, so the copy has the same gaps that Assign leaves.
            oClone.Assign(this);
            return oClone;
        }


        /// <summary>
        /// Gets or sets the Parent
        /// </summary>
        public CoSCContractRateSchedules Parent
        {
            get
            {
                return _oParent;
            }
            set
            {
                _oParent = value;
            }
        }
        //********************************************************
        //        Properties
        //********************************************************
        public int DetailID
        {
            get
            {
                return _lDetailID;
            }
            set
            {
                _lDetailID = value;
            }
        }

        public int ParentDetailID
        {
            get
            {
                return _lParentDetailID;
            }
            set
            {
                _lParentDetailID = value;
            }
        }

        public int ContractID
        {
            get
            {
                return _lContractID;
            }
            set
            {
                _lContractID = value;
            }
        }

        public Boolean UseRenewalDate
        {
            get
            {
                return _bUseRenewalDate;
            }
            set
            {
                _bUseRenewalDate = value;
            }
        }

        public Boolean PastSchedule
        {
            get
            {
                return _bPastSchedule;
            }
            set
            {
                _bPastSchedule = value;
            }
        }
        public int BillingCycleNumber
        {
            get
            {
                return _iBillingCycleNumber;
            }
            set
            {
                _iBillingCycleNumber = value;
            }
        }
        public int Method
        {
            get
            {
                return _iMethod;
            }
            set
            {
                _iMethod = value;
            }
        }
        public double RateIncreaseValue
        {
            get
            {
                return _dbRateIncreaseValue;
            }
            set
            {
                _dbRateIncreaseValue = value;
            }
        }
        public int RoundNoDigits
        {
            get
            {
                return _iRoundNoDigits;
            }
            set
            {
                _iRoundNoDigits = value;
            }
        }
        public int ScheduleType
        {
            get
            {
                return _iScheduleType;
            }
            set
            {
                _iScheduleType = value;
            }
        }
        public DateTime BeginDate
        {
            get
            {
                return _dBeginDate;
            }
            set
            {
                _dBeginDate = value;
            }
        }

        /// <summary>
        /// Gives schedule access to dirty parent collection
        /// </summary>
        public bool IsDirty
        {
            // Write-only and held nowhere locally. Without a parent, the assignment has no effect.
            set
            {
                if (_oParent != null)
                     _oParent.IsDirty = value;
            }
        }
        /// <summary>
        /// Load the object data from a result object
        /// </summary>
        public void LoadRS(Results rs, Boolean bRenewal)
        {
            _lDetailID = rs.FieldValueInt("DetailID");
            // ParentDetailID and RoundNoDigits are read with the NZ variants, unlike the other
            // columns.
            _lParentDetailID = rs.NZFieldValueInt("ParentDetailID");
            _iMethod = rs.FieldValueInt("Method");
            _dbRateIncreaseValue = rs.FieldValueDouble("RateIncreaseValue");
            _iRoundNoDigits = rs.NZFieldValueInt("RoundNoDigits");
            _iScheduleType = rs.FieldValueInt("ScheduleType");
            _iBillingCycleNumber = rs.FieldValueInt("BillingCycleNumber");
            _bUseRenewalDate = rs.FieldValueBool("UseRenewalDate");
            _dBeginDate = rs.FieldValueDateTime("BeginDate");
            // PastSchedule is not a column here and is always false after a load; Insert does not
            // write it either. The IsDirty assignment that follows passes bRenewal to the parent,
            // so a false value clears the parent's flag.
            _bPastSchedule = false;

            // if we are loading the schedules for the renewal contract then
            // mark the parent collection as dirty
            this.IsDirty = bRenewal;
        }


        public void LoadRS(Results rs)
        {
            // A plain load passes false, which clears the parent collection's dirty flag.
            LoadRS(rs, false);
        }

        public void Save()
        {
            // Save only ever inserts. It has no update or delete path for a row that is already
            // stored.
            Insert();
        }


        /// <summary>
        /// Inserts a new Contract Schedule Rate record
        /// </summary>
        private void Insert()
        {
            SQLStatement oSQL;
            oSQL = new SQLStatement();
            // Reset names the target table, and each add call that follows supplies a column and
            // its value.
            oSQL.Reset("SCContractScheduleRates");
            oSQL.addInt("ContractID", _lContractID);
            oSQL.addInt("DetailID", _lDetailID);
            // ParentDetailID uses the ZN variant, unlike the plain addInt calls around it.
            oSQL.addZNInt("ParentDetailID", _lParentDetailID);
            oSQL.addInt("Method", _iMethod);
            oSQL.addDouble("RateIncreaseValue", _dbRateIncreaseValue);
            oSQL.addInt("RoundNoDigits", _iRoundNoDigits);
            oSQL.addInt("ScheduleType", _iScheduleType);
            oSQL.addInt("BillingCycleNumber", _iBillingCycleNumber);
            oSQL.addBool("UseRenewalDate", _bUseRenewalDate);
            oSQL.addDate("BeginDate", _dBeginDate);
            // Both timestamps are passed as prepared text, so the database's GetDate() sets them
            // instead of a value sent from the client.
            oSQL.addPreparedString("CreateDate", "GetDate()");
            oSQL.addPreparedString("LastUpdate", "GetDate()");
            // CreatorID and UpdatorID both take the current application user name.
            oSQL.addString("CreatorID", Common.AppUserName);
            oSQL.addString("UpdatorID", Common.AppUserName);
            Connection.ExecuteStatement(oSQL, SQLStatement.StatementType.InsertStatement, false);
            oSQL = null;
        }

        /// <summary>
        /// Gets or sets cycle from date
        /// </summary>
        public DateTime CycleFromDate { get; set; } = Basic.DateNull;

        /// <summary>
        /// Gets or sets cycle to date
        /// </summary>
        public DateTime CycleToDate { get; set; } = Basic.DateNull;

        /// <summary>
        /// Gets or sets non-adjusted cycle from date
        /// </summary>
        public DateTime NonAdjustedCycleFromDate { get; set; } = Basic.DateNull;

        /// <summary>
        /// Gets or sets non-adjusted cycle to date
        /// </summary>
        public DateTime NonAdjustedCycleToDate { get; set; } = Basic.DateNull;

        /// <summary>
        /// Gets or sets billed amount
        /// </summary>
        public currency BilledAmount { get; set; } = 0;

        /// <summary>
        /// Gets or sets principal amount
        /// </summary>
        public currency PrincipalAmount { get; set; } = 0;

        /// <summary>
        /// Gets or sets interest amount
        /// </summary>
        public currency InterestAmount { get; set; } = 0;

        /// <summary>
        /// Gets or sets billing start date
        /// </summary>
        public DateTime BillingStartDate { get; set; } = Basic.DateNull;

        /// <summary>
        /// Gets or sets distribution code detail type ID
        /// </summary>
        public CoSCContractBaseDistributionDetail.enumDistCodeDetailType DistCodeDetailTypeID { get; set; } = CoSCContractBaseDistributionDetail.enumDistCodeDetailType.enBase;
    }
}
