/*
 * Describes one service code included in a bill code by its ID, code text and description.
 * Implementing ICoCollectable lets CoSCBillCodeIncludes keep it in a CoCollection.
 * CoSCBillCode.Load, by contrast, keeps its own included service codes as plain IDs.
 */
using System.Data.SqlTypes;
using System.Runtime.InteropServices;
using System.Security.Claims;
using DG.Utils;
using DG.DB;

namespace DG.EA.BL
{
    [ProgId("CoSCBillCodeInclude_NET.CoSCBillCodeInclude")]
    public class CoSCBillCodeInclude : DG.Utils.ICoCollectable
    {
        //----------------------------------------------------------
        public int ServiceCodeID { get; set; } //'{499254F6-CB2B-4C7F-A426-6F014E01D6D6}'
        public string ServiceCode { get; set; } = string.Empty; //'{93A2675F-DB67-4229-8C26-172F45A33EFD}'
        public string ServiceCodeDesc { get; set; } = string.Empty; //'{5AC3949B-8A90-4659-A99E-AE8860394630}'
        //----------------------------------------------------------
        public CoSCBillCodeInclude()
        {

        }
    }
}
