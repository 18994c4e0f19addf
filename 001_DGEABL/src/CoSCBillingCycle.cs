using System;
using DG.DB;
using Basic = DG.DB.Utils.Basic;

namespace DG.EA.BL
{
    /// <summary>
    /// A billing cycle (SCBillingCycles): a length of years, months and days, and the date steps
    /// that the contracts, billings, accruals, leases and assets take by it. A cycle is the span
    /// [from, to) where to is the start of the next cycle. Month cycles are counted from an anchor
    /// (the billing start date), so a cycle anchored on Jan 31 keeps falling on the month's end.
    /// </summary>
    public class CoSCBillingCycle
    {
        public int ID { get; private set; } = Basic.IDNull;
        public string BillingCycle { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public int Days { get; set; }
        public int Months { get; set; }
        public int Years { get; set; }
        public bool Active { get; set; } = true;

        /// <summary>A missing row leaves a cycle of no length with ID IDNull.</summary>
        public void Load(int lBillingCycleID)
        {
            Results rs = null;
            ID = Basic.IDNull;
            BillingCycle = Description = string.Empty;
            Days = Months = Years = 0;
            Active = true;
            if (Connection.GetResults("SELECT * FROM SCBillingCycles WHERE BillingCycleID = " + lBillingCycleID.ToString(), out rs))
            {
                ID = lBillingCycleID;
                BillingCycle = rs.NZFieldValueString("BillingCycle");
                Description = rs.NZFieldValueString("Description");
                Days = rs.FieldValueForceInt("Days");
                Months = rs.FieldValueForceInt("Months");
                Years = rs.FieldValueForceInt("Years");
                Active = rs.FieldValueForceInt("Active") != 0;
            }
            Connection.CloseResults(rs);
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>Years and months of one cycle, in months.</summary>
        public int NumberOfMonths()
        {
            return Years * 12 + Months;
        }

        public bool IncludesDays()
        {
            return Days > 0;
        }

        /// <summary>Moves dt by iCycles cycles (back when negative): years, then months, then days.</summary>
        public DateTime AddCycleCount(DateTime dt, int iCycles)
        {
            return dt.AddYears(Years * iCycles).AddMonths(Months * iCycles).AddDays(Days * iCycles);
        }

        public DateTime AddCycle(DateTime dt)
        {
            return AddCycleCount(dt, 1);
        }

        public DateTime SubtractCycleCount(DateTime dt, int iCycles)
        {
            return AddCycleCount(dt, -iCycles);
        }

        public DateTime SubtractCycle(DateTime dt)
        {
            return AddCycleCount(dt, -1);
        }

        /// <summary>
        /// The date iMonthlyCycleCount months and iCycles cycles after the start date, counted
        /// from the start date in one step so that month ends are kept.
        /// </summary>
        public DateTime AddMonthlyCycleCount(DateTime dtStart, int iMonthlyCycleCount, int iCycles = 0)
        {
            return dtStart.AddMonths(iMonthlyCycleCount + NumberOfMonths() * iCycles).AddDays(Days * iCycles);
        }

        public DateTime SubractMonthlyCycleCount(DateTime dtStart, int iMonthlyCycleCount, int iCycles)
        {
            return AddMonthlyCycleCount(dtStart, iMonthlyCycleCount, -iCycles);
        }

        /// <summary>
        /// Moves the cycle [dtFrom, dtTo) iCycles cycles on: dtFrom becomes the start of that cycle
        /// and dtTo the start of the one after it.
        /// </summary>
        public void GetNextCycleDates(DateTime dtAnchor, ref DateTime dtFrom, ref DateTime dtTo, int iCycles = 1)
        {
            dtFrom = Step(dtAnchor, dtFrom, iCycles);
            dtTo = Step(dtAnchor, dtFrom, 1);
        }

        /// <summary>Moves the cycle [dtFrom, dtTo) one cycle back: dtTo becomes the old dtFrom.</summary>
        public void GetPrevCycleDates(DateTime dtAnchor, ref DateTime dtFrom, ref DateTime dtTo)
        {
            dtTo = dtFrom;
            dtFrom = Step(dtAnchor, dtFrom, -1);
        }

        /// <summary>The whole months from dtFrom to dtTo, and the days left over after them.</summary>
        public void CalculateMonthsAndDaysFromDateRange(DateTime dtAnchor, DateTime dtFrom, DateTime dtTo, ref int iMonths, ref int iDays)
        {
            iMonths = 0;
            iDays = 0;
            if (Basic.IsDateNull(dtFrom) || Basic.IsDateNull(dtTo) || dtTo <= dtFrom)
            {
                return;
            }
            while (StepMonths(dtAnchor, dtFrom, iMonths + 1) <= dtTo)
            {
                iMonths++;
            }
            iDays = (dtTo.Date - StepMonths(dtAnchor, dtFrom, iMonths).Date).Days;
        }

        /// <summary>The cycles that fall in a year of the interval from dtStart to dtEnd.</summary>
        public void CyclesPerYearOverInterval(DateTime dtStart, DateTime dtEnd, ref int lCyclesPerYear)
        {
            lCyclesPerYear = 0;
            if (NumberOfMonths() == 0 && Days == 0)
            {
                return;
            }
            int iMonths = (dtEnd.Year - dtStart.Year) * 12 + dtEnd.Month - dtStart.Month;
            if (Basic.IsDateNull(dtEnd) || iMonths < 12)
            {
                dtEnd = dtStart.AddYears(1);
                iMonths = 12;
            }
            int iCycles = 0;
            while (AddCycleCount(dtStart, iCycles + 1) <= dtEnd)
            {
                iCycles++;
            }
            lCyclesPerYear = (int)Math.Round(iCycles * 12.0 / iMonths);
        }

        // One cycle step from dt. A month cycle whose dt lies on the anchor's monthly dates is
        // counted from the anchor; any other date is stepped from itself.
        private DateTime Step(DateTime dtAnchor, DateTime dt, int iCycles)
        {
            if (Days != 0)
            {
                return AddCycleCount(dt, iCycles);
            }
            return StepMonths(dtAnchor, dt, NumberOfMonths() * iCycles);
        }

        private static DateTime StepMonths(DateTime dtAnchor, DateTime dt, int iMonths)
        {
            if (!Basic.IsDateNull(dtAnchor))
            {
                int iOffset = (dt.Year - dtAnchor.Year) * 12 + dt.Month - dtAnchor.Month;
                if (dtAnchor.AddMonths(iOffset) == dt)
                {
                    return dtAnchor.AddMonths(iOffset + iMonths);
                }
            }
            return dt.AddMonths(iMonths);
        }
    }
}
