using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
    /// <summary>
    /// A warranty period (ICWarrantyPeriods): a length of years, months and days that a warranty
    /// code's part or labor coverage lasts.
    /// </summary>
    [ProgId("CoICWarrantyPeriod_NET.CoICWarrantyPeriod")]
    public class CoICWarrantyPeriod
    {
        private const string ME_NAME = "CoICWarrantyPeriod";

        public int Days { get; set; }
        public int Months { get; set; }
        public int Years { get; set; }

        /// <summary>A missing row gives a period of no length.</summary>
        public bool Load(int lWarrantyPeriodID)
        {
            Results rs = null;
            SQLString sql = new SQLString();
            bool bFound = false;

            Days = Months = Years = 0;
            sql.Append("SELECT Days, Months, Years FROM ICWarrantyPeriods WHERE WarrantyPeriodID = [@WarrantyPeriodID]");
            sql.addInt("@WarrantyPeriodID", lWarrantyPeriodID);
            if (Connection.ExecuteSQLStringWithRs(sql, out rs))
            {
                Days = rs.NZFieldValueInt("Days");
                Months = rs.NZFieldValueInt("Months");
                Years = rs.NZFieldValueInt("Years");
                bFound = true;
            }
            Connection.CloseResults(rs);
            return bFound;
        }

        /// <summary>
        /// The date the period ends when it starts on dtStart: years, then months, then days.
        /// </summary>
        public DateTime AddPeriod(DateTime dtStart)
        {
            return dtStart.AddYears(Years).AddMonths(Months).AddDays(Days);
        }
    }
}
