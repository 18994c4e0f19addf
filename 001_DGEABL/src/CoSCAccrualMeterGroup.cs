/*
 * Holds one meter group's accrual figures for storage in an ICoCollectable collection. Amounts
 * start at zero, dates at Basic.DateNull and the distribution code at Basic.IDNull, so a value
 * that was never set can be told apart from a real one.
 */
using DG.DB;
using DG.DB.Utils;
using DG.Utils;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgId("CoSCAccrualMeterGroup_NET.CoSCAccrualMeterGroup")]
    public class CoSCAccrualMeterGroup : ICoCollectable
    {
        #region Public variables

        public int MeterGroupID { get; set; }

        public currency BaseAmount { get; set; } = (currency)0;

        public System.DateTime BaseFromDate { get; set; } = Basic.DateNull;

        public System.DateTime BaseToDate { get; set; } = Basic.DateNull;

        public int DistCodeID { get; set; } = Basic.IDNull;

        public string MeterGroupForGUI { get; set; } = string.Empty;

        public currency UnearnedBalance { get; set; } = (currency)0;

        public currency BaseRate { get; set; } = (currency)0;

        #endregion
    }
}
