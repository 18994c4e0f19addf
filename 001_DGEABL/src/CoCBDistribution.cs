/*
 * Holds one cashbook distribution: a balance-sheet group, two intercompany GL IDs and an amount,
 * all starting at IDNull or zero.
 */
using DG.DB;
using DG.DB.Utils;
using DG.Utils;

namespace DG.EA.BL
{
    public class CoCBDistribution : ICoCollectable
    {
        public int BalanceSheetGroupID { get; set; }  = Basic.IDNull;
        public int IntercompanyGLID { get; set; }  = Basic.IDNull;
        public int CashbookIntercompanyGLID { get; set; }  = Basic.IDNull;
        public currency Amount { get; set; }  = 0;
    }
}
