/*
 * Holds one tax authority's basis amount for an invoice detail; the text fields start empty,
 * TaxBasis starts at zero and ExceptionID stays null unless set.
 */
namespace DG.EA.BL
{
    using DG.DB;
    using DG.Utils;
    using System.Runtime.InteropServices;

    [ProgId("CoARInvoiceDetailTaxBase_NET.CoARInvoiceDetailTaxBase")]
    public class CoARInvoiceDetailTaxBase : ICoCollectable
    {
        public int TaxAuthorityID { get; set; }

        public string TaxAuthority { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public currency TaxBasis { get; set; } = (currency)0;

        public object ExceptionID { get; set; }
    }
}
