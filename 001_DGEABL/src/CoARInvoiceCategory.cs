/*
 * Holds one invoice category's ID, code and description, with both text fields starting empty
 * rather than null.
 */
namespace DG.EA.BL
{
    using DG.Utils;
    using System.Runtime.InteropServices;

    [ProgId("CoARInvoiceCategory_NET.CoARInvoiceCategory")]
    public class CoARInvoiceCategory : ICoCollectable
    {
        public int CategoryID { get; set; }

        public string Category { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;
    }
}
