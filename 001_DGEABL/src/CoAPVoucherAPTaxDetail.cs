/*
 * Holds one voucher tax-detail row's IDs and its application, taxed, non-taxed and total amounts
 * as a collectable item; every field, amounts included, starts at Basic.IDNull rather than zero.
 */
using DG.Resources;

using DG.DB;
using DG.DB.Utils;
using static DG.DB.Utils.Core;

using DG.Exceptions;

using DG.Utils;

namespace DG.EA.BL
{
    public class CoAPVoucherAPTaxDetail : ICoCollectable
    {
        public int VoucherTaxDetailID { get; set; } = Basic.IDNull;

        public int ApplicationReceivablePayableDistID { get; set; } = Basic.IDNull;

        public currency DistApplicationAmount { get; set; } = (currency)Basic.IDNull;

        public currency DistTaxedAmount { get; set; } = (currency)Basic.IDNull;

        public currency DistNonTaxedAmount { get; set; } = (currency)Basic.IDNull;

        public currency Amount { get; set; } = (currency)Basic.IDNull;
    }
}
