/*
 * Abstract base for contract distribution lines. It carries the GL account, department, branch,
 * division, tax flag and balance sheet group, plus the split as either a fraction or a fixed
 * amount. The Billing* properties read and write the same backing values as the matching
 * Distribution* properties, so setting BillingGLID changes DistributionGLID. Each derived class
 * must supply the account protection object for the distribution GL account.
 */
using DG.DB;
using DG.DB.Utils;
using static DG.DB.Utils.Core;
using DG.Utils;

namespace DG.EA.BL
{
    public abstract class CoSCContractGLDistParent
    {
        public string DistributionGLAccountName { get; set; }
        public string DistributionGLAccountNumber { get; set; }
        public int DistributionDeptID { get; set; }
        public string DistributionDeptName { get; set; }
        public string DistributionDeptNumber { get; set; }
        public int DistributionGLID { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// A fraction where 1 stands for 100%, as the base distribution validators compare sums
        /// with 1.
        /// </summary>
        public double Distribution { get; set; }
        public int TaxFlagID { get; set; }
        public int TaxFlag { get; set; }
        /// <summary>
        /// BranchID, DivisionID and BalanceSheetGroupID start at Basic.IDNull, while the
        /// Distribution* IDs start at the int default of 0.
        /// </summary>
        public int BranchID { get; set; } = Basic.IDNull;
        public int DistributionBranchID { get; set; }
        public string DistributionBranchName { get; set; }
        public string DistributionBranchNumber { get; set; }
        public int DivisionID { get; set; } = Basic.IDNull;
        public int DistributionDivisionID { get; set; }
        public string DistributionDivisionName { get; set; }
        public string DistributionDivisionNumber { get; set; }
        public int BalanceSheetGroupID { get; set; } = Basic.IDNull;
        /// <summary>
        /// Used in place of Distribution by custom codes, whose fixed amounts are checked against
        /// the base rate.
        /// </summary>
        public double DistributionFixedAmount { get; set; }

        // The contract code lines name the distribution account their billing account.
        public int BillingGLID { get => DistributionGLID; set => DistributionGLID = value; }
        public string BillingAcctNumber { get => DistributionGLAccountNumber; set => DistributionGLAccountNumber = value; }
        public string BillingAcctName { get => DistributionGLAccountName; set => DistributionGLAccountName = value; }
        public int BillingDeptID { get => DistributionDeptID; set => DistributionDeptID = value; }
        public string BillingDeptNumber { get => DistributionDeptNumber; set => DistributionDeptNumber = value; }
        public string BillingDeptName { get => DistributionDeptName; set => DistributionDeptName = value; }

        /// <summary>
        /// Abstract and read-only, so each derived class decides how protection for
        /// DistributionGLID is produced.
        /// </summary>
        public abstract CoGLAcctProtection AcctProtection_DistributionGLID
        {
            get;
        }
    }
}
