/*
 * Carries one journal transfer line with no behaviour of its own. It holds the account,
 * description, target and source balance sheet groups, the intercompany GL IDs for both sides, and
 * the amount.
 */
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgId("CoCBJournalTransfer_NET.CoCBJournalTransfer")]
    public class CoCBJournalTransfer : Utils.ICoCollectable
    {
        public int GLID { get; set; }
        public string AcctNumber { get; set; } = string.Empty;
        public string AcctName { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        /// <summary>
        /// The group and intercompany IDs start as Basic.IDNull, while GLID starts at the int
        /// default of 0.
        /// </summary>
        public int BalanceSheetGroupID { get; set; } = DG.DB.Utils.Basic.IDNull;
        public string BalanceSheetGroupNumber { get; set; } = string.Empty;
        public string BalanceSheetGroupName { get; set; } = string.Empty;
        public int SourceBalanceSheetGroupID { get; set; } = DG.DB.Utils.Basic.IDNull;
        public int SourceInterCompanyGLID { get; set; } = DG.DB.Utils.Basic.IDNull;
        public int InterCompanyGLID { get; set; } = DG.DB.Utils.Basic.IDNull;
        public DB.currency Amount { get; set; } = (DB.currency)0;
    }
}
