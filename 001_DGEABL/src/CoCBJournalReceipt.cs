/*
 * Holds one journal receipt's account fields and amount, and builds its distribution list from the
 * CBReceiptDistributions rows that share a receipt ID. Each row's balance sheet group and amount
 * are copied into a CoCBDistribution.
 */
namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgId("CoCBJournalReceipt_NET.CoCBJournalReceipt")]
    public class CoCBJournalReceipt : Utils.ICoCollectable
    {
        public int ReceiptID { get; set; }
        public int GLID { get; set; }
        public string AcctNumber { get; set; } = string.Empty;
        public string AcctName { get; set; } = string.Empty;
        public DB.currency Amount { get; set; } = (DB.currency)0;

        public Utils.CoCollection<CoCBDistribution> Distributions = new Utils.CoCollection<CoCBDistribution>();

        /// <summary>
        /// Distributions is appended to and never cleared here, so calling this twice adds the rows
        /// twice.
        /// </summary>
        public void LoadDistributionsFromCBReceipt(int iCBReceiptID)
        {
            DB.Results rsCBRD = null;
            DB.SQLString ssCBRD = new DB.SQLString();
            ssCBRD.Append("SELECT * FROM CBReceiptDistributions ");
            ssCBRD.Append(" WHERE ReceiptID = [@ReceiptID] ");
            // The ID is bound to the [@ReceiptID] placeholder as an int parameter.
            ssCBRD.addInt("@ReceiptID", iCBReceiptID);

            if (DB.Connection.ExecuteSQLStringWithRs(ssCBRD, out rsCBRD))
            {
                while (rsCBRD.HasMoreRecords())
                {
                    DG.EA.BL.CoCBDistribution objCBD = new DG.EA.BL.CoCBDistribution();
                    objCBD.BalanceSheetGroupID    = rsCBRD.FieldValueInt("BalanceSheetGroupID");
                    objCBD.Amount           = rsCBRD.NZFieldValueCurrency("Amount");
                    Distributions.Add(objCBD);
                    objCBD = null;

                    rsCBRD.MoveNext();
                }
            }
            // This also runs when ExecuteSQLStringWithRs returned false.
            DB.Connection.CloseResults(rsCBRD);

            // The check counts the whole collection. A failed query or no matching rows throws
            // only if nothing was loaded before.
            if (Distributions.Count == 0)
            {
                throw new System.ApplicationException("CBReceiptDistributions are empty");
            }
        }
    }
}
