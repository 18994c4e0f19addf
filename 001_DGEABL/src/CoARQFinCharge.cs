/*
 * Sets up a finance charge run over receivable customers. Rates, limits and GL accounts come from
 * registry values in LoadFromConfig, the charge period comes from the last cutoff date, and the
 * periodic rate is recalculated whenever the annual rate, start date or cutoff date changes. The
 * per-customer rows are loaded lazily into Details from ARQFinChargeDetails joined to ARCustomers,
 * using the customer list given to Init, and are only re-read after RefreshDetails.
 */
namespace DG.EA.BL
{
    using DG.DB;
    using DG.DB.Utils;
    using static DG.DB.Utils.Core;
    using DG.Utils;
    using System;
    using System.Runtime.InteropServices;

    [ProgId("CoARQFinCharge_NET.CoARQFinCharge")]
    public class CoARQFinCharge
    {
        private double _dblAnnualRate;
        /// <summary>
        /// Never set directly; CalculatePeriodicRate recomputes it, so it is zero while either date
        /// is unset.
        /// </summary>
        private double _dblPeriodicRate;
        private int _lngARAccountID;
        private int _lngFCAccountID;
        private int _lngFCDeptID;
        private currency _curMinCharge = (currency)0;
        private currency _curMaxCharge = (currency)0;
        private DateTime _dtmCutoffDate = Basic.DateNull;
        private DateTime _dtmStartDate = Basic.DateNull;
        private DateTime _dtmTransDate = Basic.DateNull;
        private CoARQFinChargeDetails _objDetails;
        /// <summary>
        /// Given by Init and handed to the details when they load; stays null if Init is never
        /// called.
        /// </summary>
        private CoARCustomers _objCustomers;
        private bool _bIncludeAllCustomers;
        private CoGLAcctProtection _objAcctProtection_ARAccountID;
        private CoGLAcctProtection _objAcctProtection_FCAccountID;

        public bool UseAvgDailyBalanceMethod { get; set; } = true;

        public bool ApplyToFinanceChargeInvoices { get; set; }

        public CoGLAcctProtection AcctProtection_ARAccountID
        {
            get
            {
                if (this._objAcctProtection_ARAccountID == null)
                {
                    this._objAcctProtection_ARAccountID = new CoGLAcctProtection();
                    // The receivable account's protection comes from the GLID column of
                    // ARInvoices, while the finance charge account below uses the GLID column of
                    // ARInvoiceDetails.
                    this._objAcctProtection_ARAccountID.Load("ARInvoices", "GLID");
                }
                return this._objAcctProtection_ARAccountID;
            }
        }

        public CoGLAcctProtection AcctProtection_FCAccountID
        {
            get
            {
                if (this._objAcctProtection_FCAccountID == null)
                {
                    this._objAcctProtection_FCAccountID = new CoGLAcctProtection();
                    this._objAcctProtection_FCAccountID.Load("ARInvoiceDetails", "GLID");
                }
                return this._objAcctProtection_FCAccountID;
            }
        }

        /// <summary>
        /// Built on first read; changing IncludeAllCustomers alone does not reload it, so call
        /// RefreshDetails first.
        /// </summary>
        public CoARQFinChargeDetails Details
        {
            get
            {
                if (this._objDetails == null)
                {
                    this.LoadDetails();
                }
                return this._objDetails;
            }
        }

        private void LoadDetails()
        {
            string sSql = string.Empty;

            this._objDetails = new CoARQFinChargeDetails();
            // Either every customer with a row or only those flagged DoFinCharges = 1; the
            // descending sort puts flagged rows first when both kinds are included.
            if (this._bIncludeAllCustomers)
            {
                sSql = "SELECT " + "d.*, c.CustomerNumber, c.CustomerName " + "FROM " + "ARQFinChargeDetails d " + "INNER JOIN ARCustomers c ON c.CustomerID = d.CustomerID " + "ORDER BY d.DoFinCharges Desc";
            }
            else
            {
                sSql = "SELECT " + "d.*, c.CustomerNumber, c.CustomerName " + "FROM " + "ARQFinChargeDetails d " + "INNER JOIN ARCustomers c ON c.CustomerID = d.CustomerID " + "Where d.DoFinCharges = 1 " + "ORDER BY d.DoFinCharges Desc";
            }
            this._objDetails.InitData(this._objCustomers, sSql);
        }

        public double AnnualRate
        {
            get
            {
                return this._dblAnnualRate;
            }
            set
            {
                this._dblAnnualRate = value;
                this.CalculatePeriodicRate();
            }
        }

        public bool IncludeAllCustomers
        {
            get
            {
                return this._bIncludeAllCustomers;
            }
            set
            {
                this._bIncludeAllCustomers = value;
            }
        }

        public double PeriodicRate
        {
            get
            {
                return this._dblPeriodicRate;
            }
        }

        public currency MinCharge
        {
            get
            {
                return this._curMinCharge;
            }
            set
            {
                this._curMinCharge = value;
            }
        }

        public currency MaxCharge
        {
            get
            {
                return this._curMaxCharge;
            }
            set
            {
                this._curMaxCharge = value;
            }
        }

        public DateTime CutoffDate
        {
            get
            {
                return this._dtmCutoffDate;
            }
            set
            {
                this._dtmCutoffDate = value;
                this.CalculatePeriodicRate();
            }
        }

        public DateTime StartDate
        {
            get
            {
                return this._dtmStartDate;
            }
            set
            {
                this._dtmStartDate = value;
                this.CalculatePeriodicRate();
            }
        }

        /// <summary>
        /// Unlike the other dates, TransDate plays no part in the rate.
        /// </summary>
        public DateTime TransDate
        {
            get
            {
                return this._dtmTransDate;
            }
            set
            {
                this._dtmTransDate = value;
            }
        }

        public int ARAccountID
        {
            get
            {
                return this._lngARAccountID;
            }
            set
            {
                this._lngARAccountID = value;
            }
        }

        public int FCAccountID
        {
            get
            {
                return this._lngFCAccountID;
            }
            set
            {
                this._lngFCAccountID = value;
            }
        }

        public int FCDeptID
        {
            get
            {
                return this._lngFCDeptID;
            }
            set
            {
                this._lngFCDeptID = value;
            }
        }

        /// <summary>
        /// Must run before Details is first read for the customer list to reach the details.
        /// </summary>
        internal void Init(CoARCustomers objCustomers)
        {
            this._objCustomers = objCustomers;
        }

        public void RefreshDetails()
        {
            this._objDetails = null;
        }

        public void LoadFromConfig()
        {
            try
            {
                this._lngARAccountID = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.Common, "ARGLID");
                this._lngFCAccountID = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.Common, "FCAccountID");
                this._lngFCDeptID = Core.NZGetRegValueEZInt(Core.REG_SUBKEY_ENUM.Common, "FCDeptID");

                // Assigned to the fields rather than the properties, so PeriodicRate stays stale
                // until the CalculatePeriodicRate call at the end.
                this._dblAnnualRate = Core.GetRegValueEZDouble(Core.REG_SUBKEY_ENUM.Common, "FCAnnualRate");
                this._curMinCharge = (currency)Core.GetRegValueEZDouble(Core.REG_SUBKEY_ENUM.Common, "FCMinCharge");
                currency cTemp = Core.GetRegValueEZCurrency(Core.REG_SUBKEY_ENUM.Common, "FCMaxCharge");
                // A stored maximum of zero is kept as -1 instead.
                if (cTemp == (currency)0)
                {
                    this._curMaxCharge = (currency)(-1);
                }
                else
                {
                    this._curMaxCharge = cTemp;
                }
            }
            catch (Exception e)
            {
                // Any failure reading these values is rethrown as a plain Exception carrying the
                // original message, and the date, transaction date and rate steps below are then
                // skipped.
                throw new Exception("On Error Resume Next not handled properly: " + e.Message);
            }
            this.CalculateDatesFromRegistry();
            // TransDate is taken from the server's date, not the local clock.
            this._dtmTransDate = General.GetServerDate();

            this.CalculatePeriodicRate();
        }

        public void CalculateDatesFromRegistry()
        {
            // Builds the next period from the last cutoff, e.g. a last cutoff of 31 January gives
            // start 1 February, then 1 March less one day, so cutoff 28 February (29 in a leap
            // year).
            DateTime dtmLastCutoff = Core.NZGetRegValueEZDateTime(Core.REG_SUBKEY_ENUM.Common, "FCLastCutoffDate");

            if (dtmLastCutoff != Basic.DateNull)
            {
                //start out on the day after the last cutoff day
                this._dtmStartDate = dtmLastCutoff.AddDays(1);
                //cutoff a month + 1 day later
                this._dtmCutoffDate = this._dtmStartDate.AddMonths(1);
                //then back one day
                this._dtmCutoffDate = this._dtmCutoffDate.AddDays(-1);
            }
            else
            {
                // With no stored cutoff the period ends on the server's current date and starts
                // one month earlier plus a day, e.g. cutoff 15 March gives start 16 February.
                this._dtmCutoffDate = General.GetServerDate();
                this._dtmStartDate = this._dtmCutoffDate.AddMonths(-1);
                this._dtmStartDate = this._dtmStartDate.AddDays(1);
            }
        }

        /// <summary>
        /// With an annual rate of 18, a one-month period gives 18 / 12 = 1.5, while a 15-day period
        /// that is not one month gives 15 * 18 / 365, about 0.74.
        /// </summary>
        private void CalculatePeriodicRate()
        {
            if (this._dtmCutoffDate == Basic.DateNull || this._dtmStartDate == Basic.DateNull)
            {
                this._dblPeriodicRate = 0;
            }
            else if (this.IsOneMonthPeriod())
            {
                //from 1-31 and a month_before(1-31).  Could be 1-31 and aug(1-31)(31 days) and sep(1-30) (30 days)
                this._dblPeriodicRate = this._dblAnnualRate / 12;
            }
            else
            {
                // Uses a 365-day year even in leap years.
                this._dblPeriodicRate = ((double)this.NumberOfDays() * this._dblAnnualRate) / 365;
            }
        }

        /// <summary>
        /// Requires a MonthDiff of exactly 1 from the start to the day after the cutoff. It is then
        /// a one-month period if both days share a day of month and are both month ends or both
        /// not, or if both are month ends.
        /// </summary>
        private bool IsOneMonthPeriod()
        {
            bool fRet = false;

            //first check to see if it is one month
            DateTime oneMonthAfterStart = this._dtmCutoffDate.AddDays(1);
            if (DateUtils.MonthDiff(this._dtmStartDate, oneMonthAfterStart) != 1)
            {
                fRet = false;
            }
            else if (oneMonthAfterStart.Day == this._dtmStartDate.Day)
            {
                //it is something like a month apart exactly
                fRet = true;
                if (LastDayOfMonth(oneMonthAfterStart) != LastDayOfMonth(this._dtmStartDate))
                {
                    fRet = false;
                }
            }
            else if ((LastDayOfMonth(oneMonthAfterStart) && LastDayOfMonth(this._dtmStartDate)))
            {
                fRet = true;
            }
            return fRet;
        }

        /// <summary>
        /// True when the next day falls in a month that DateUtils.MonthDiff counts as one later.
        /// </summary>
        private bool LastDayOfMonth(DateTime Day)
        {
            bool fRet = false;
            DateTime OneDayLater = Day.AddDays(1);
            if (DateUtils.MonthDiff(Day, OneDayLater) == 1)
            {
                fRet = true;
            }
            else
            {
                fRet = false;
            }
            return fRet;
        }

        private int NumberOfDays()
        {
            // Counts both ends, so a start and cutoff on the same day give one day; the int cast
            // truncates TotalDays.
            return (int)this._dtmCutoffDate.Subtract(this._dtmStartDate).TotalDays + 1;
        }
    }
}
