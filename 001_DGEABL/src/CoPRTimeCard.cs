/*
 * Holds one employee time card entry: clock-in and clock-out times, activity, department and
 * batch.
 */
namespace DG.EA.BL
{
    using System;

    public class CoPRTimeCard
    {
        public int TimeCardID { get; set; }
        public int EmployeeID { get; set; }
        public DateTime TimeIn { get; set; }
        public DateTime TimeOut { get; set; }
        public int ActivityCodeID { get; set; }
        public int DepartmentID { get; set; }
        public string Batch { get; set; }
        /// <summary>
        /// The odometer readings are nullable fields, so a card can carry no reading.
        /// </summary>
        public double? BeginingOdometer;
        public double? EndingOdometer;
        public CoPRTimeCard()
        {
        }
    }
}
