/*
 * Holds one labor rate override for an activity code; CoSCBillCode.Load fills in the activity ID
 * and both rates, and GetLaborRates returns the rates when the activity matches.
 */
using System.Data.SqlTypes;
using System.Runtime.InteropServices;
using System.Security.Claims;
using DG.DB;
using DG.Utils;

namespace DG.EA.BL
{
    [ProgId("CoSCBillCodeActivity_NET.CoSCBillCodeActivity")]
    public class CoSCBillCodeActivity : DG.Utils.ICoCollectable
    {
        public int ActivityCodeID { get; set; }
        public string ActivityCode { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;

        public CoSCBillCodeActivity()
        {

        }

        public DG.DB.currency LaborRate { get; set; } = 0.00M;
        public DG.DB.currency OvertimeRate { get; set; } = 0.00M;
    }
}
