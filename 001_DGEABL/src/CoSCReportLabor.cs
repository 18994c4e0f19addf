/*
 * Carries the values of one labor line: the technician, dispatch, arrival and departure dates,
 * travel and odometer readings, mileage, hour breakdowns, labor, overtime and burden rates, GL and
 * department IDs, warranty links and remarks. Each instance owns a CoSCReportInterrupts collection
 * for its interrupts, and CreateReportInterrupt only builds an entry for a caller to fill in and
 * add there.
 */
using DG.DB;
using DG.Utils.Obsolete.Conversion;
using DG.Utils;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgIdAttribute("CoSCReportLabor_NET.CoSCReportLabor")]
    public class CoSCReportLabor : ICoCollectable
    {
        public int TechnicianID { get; set; } = 0;
        public string TechNumber { get; set; } = string.Empty;
        public string TechName { get; set; } = string.Empty;
        public bool Assist { get; set; } = false;
        /// <summary>
        /// The dates and odometer readings are typed as object and start as null, so "not entered"
        /// stays distinct from any real date or reading.
        /// </summary>
        public object DispatchDate { get; set; } = null;
        public object ArrivalDate { get; set; } = null;
        public object DepartureDate { get; set; } = null;
        public double TravelHours { get; set; } = 0.0;
        public object BeginOdometer { get; set; } = null;
        public object EndOdometer { get; set; } = null;
        public bool Rollover { get; set; } = false;
        public double Mileage { get; set; } = 0.0;
        public double BillableMileage { get; set; } = 0.0;
        public double LaborHours { get; set; } = 0.0;
        public double ActualHours { get; set; } = 0.0;
        public double InterruptHours { get; set; } = 0.0;
        public double OvertimeHours { get; set; } = 0.0;
        public DG.DB.currency LaborRate { get; set; } = 0;
        public DG.DB.currency OvertimeRate { get; set; } = 0;
        public DG.DB.currency BurdenRate { get; set; } = 0;
        public int GLID { get; set; } = 0;
        public int DeptID { get; set; } = 0;
        public int CostGLID { get; set; } = 0;
        public int CostDeptID { get; set; } = 0;
        public int CostAppliedGLID { get; set; } = 0;
        public int CostAppliedDeptID { get; set; } = 0;
        public bool IsWarrantied { get; set; } = false;
        public int TransactionWarrantyID { get; set; } = 0;
        public int WarrantyBillingCodeID { get; set; } = 0;
        /// <summary>
        /// Every labor line starts with its own empty interrupt collection, so entries are never
        /// shared between lines.
        /// </summary>
        public CoSCReportInterrupts Interrupts { get; set; } = new CoSCReportInterrupts();
        public string Remarks { get; set; } = "";
        public string Notes { get; set; } = "";
        public int ReportMaterialID { get; set; } = 0;
        public int ActivityCodeID { get; set; } = 0;

        /// <summary>
        /// The new interrupt is not attached to anything; add it to Interrupts if it belongs to
        /// this line.
        /// </summary>
        public CoSCReportInterrupt CreateReportInterrupt()
        {
            return new CoSCReportInterrupt();
        }
    }
}
