/*
 * Holds one sales rep on an invoice: ID, agent number and preferred full name, with the text
 * fields starting empty.
 */
namespace DG.EA.BL
{
    using DG.DB;
    using DG.Utils;
    using System.Runtime.InteropServices;

    [ProgId("CoARInvoiceSalesRep_NET.CoARInvoiceSalesRep")]
    public class CoARInvoiceSalesRep : ICoCollectable
    {
        public int SalesRepID { get; set; }

        public string AgentNumber { get; set; } = string.Empty;

        public string PrefFullName { get; set; } = string.Empty;
    }
}
