/*
 * Represents a general ledger fiscal period as a year and a period number. The two are packed into
 * an int as year × 100 + period. GetDateRange resolves the period's start and end dates by calling
 * the CoGetPeriodDates procedure. If that call throws, it falls back to treating the period as a
 * calendar month.
 */
namespace DG.EA.BL
{
    using System;
    using DG.DB;

    [System.Runtime.InteropServices.ProgId("CoGLPeriod_NET.CoGLPeriod")]
    public class CoGLPeriod
    {
        public int Period { get; set; }
        public int Year { get; set; }

        public bool AllowPast { get; set; }
        public bool AllowFuture { get; set; }

        public CoGLPeriod() { }

        /// <summary>
        /// Splits a packed value; for example, 202403 gives Year 2024 and Period 3.
        /// </summary>
        public CoGLPeriod(int periodAsInt) : this()
        {
            this.Year = periodAsInt / 100;
            this.Period = periodAsInt % 100;
        }

        /// <summary>
        /// Compares packed values, so two periods match only when both year and period match. A
        /// null argument gives false.
        /// </summary>
        public bool AreIntPeriodsEqual(CoGLPeriod that) => that != null
            ? this.GetPeriodAsInt().Equals(that.GetPeriodAsInt())
            : false;

        public int GetPeriodAsInt() => this.Year * 100 + this.Period;

        public DateTime[] GetDateRange() => GetDateRangeFromStorageLayer();

        /// <summary>
        /// Treats Period as a month number. For example, Year 2024, Period 2 gives 1 February to 29
        /// February 2024. A Period outside 1 to 12 makes the DateTime constructor throw.
        /// </summary>
        private DateTime[] GetDateRangeFromCalendar() => new DateTime[]
        {
            new DateTime(this.Year, this.Period, 1),
            new DateTime(this.Year, this.Period, DateTime.DaysInMonth(this.Year, this.Period)),
        };

        [Obsolete("Tax Years are computable, we do not need to have the storage layer peform any calculations")]
        private DateTime[] GetDateRangeFromStorageLayer()
        {
            try
            {
                var command = new Command();

                command.SetProcedure("CoGetPeriodDates");
                // Passes the packed form, for example 202403, and reads both dates back from
                // output parameters.
                command.AddInt("@vi_Period", GetPeriodAsInt());
                command.AddDateTime("@vd_BegDate", default(DateTime), Command.ParameterDirection.Output);
                command.AddDateTime("@vd_EndDate", default(DateTime), Command.ParameterDirection.Output);

                Connection.ExecuteCommand(command);

                return new DateTime[]
                {
                    command.NZParameterDateTime("@vd_BegDate"),
                    command.NZParameterDateTime("@vd_EndDate"),
                };
            }
            catch
            {
                // Any exception from building or running the command switches to the
                // calendar-month range.
                return GetDateRangeFromCalendar();
            }
        }
    } // CoGLPeriod
}
