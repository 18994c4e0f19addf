/*
 * A plain data holder for one tax distribution row that links an invoice tax detail to a
 * receivable or payable application, split into applied, taxed, non-taxed and total amounts.
 */
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using DG.Environment;
namespace DG.EA.BL
{
	public class CoAPVoucherARTaxDetail : ICoCollectable
	{
		public int InvoiceTaxDetailID { get; set; } = DG.DB.Utils.Basic.IDNull;
		public int ApplicationReceivablePayableDistID { get; set; } = DG.DB.Utils.Basic.IDNull;
		/// <summary>
		/// The amounts start at the same ID sentinel as the IDs, converted to currency, rather than
		/// at zero.
		/// </summary>
		public currency DistApplicationAmount { get; set; } = DG.DB.Utils.Basic.IDNull;
		public currency DistTaxedAmount { get; set; } = DG.DB.Utils.Basic.IDNull;
		public currency DistNonTaxedAmount { get; set; } = DG.DB.Utils.Basic.IDNull;
		public currency Amount { get; set; } = DG.DB.Utils.Basic.IDNull;
	}  //end CoAPVoucherARTaxDetail class
}
