/*
 * Holds one distribution line of a billing contract's minimum: an amount, a double Distribution
 * value, and GL, branch, department, division, balance-sheet and tax identifiers. Load copies all
 * sixteen properties from the current row of a Results set when a record is available. Save passes
 * the object to the IBillingContractStore insert for these distributions. The class carries an
 * Obsolete attribute, so the compiler warns wherever it is used.
 */
using DG.DB;
using DG.EA.BL.DataStore;
using DG.Utils;

namespace DG.EA.BL
{
    [System.Obsolete("This class is deprecated. Do not use in production code.")]
    public class CoSCQBillingContractOverageMinimumDistributions : ICoCollectable
    {
        /// <summary>
        /// Assigned only by the constructors; the public one supplies a new BillingContractStore.
        /// </summary>
        private IBillingContractStore _billingContractStore;

        #region Properties

        public int BillingID { get; set; }
        public int ContractID { get; set; }
        public int ContractDetailID { get; set; }
        public int DetailID { get; set; }
        public currency Amount { get; set; }
        /// <summary>
        /// Read with FieldValueDouble, unlike Amount, which is read as currency.
        /// </summary>
        public double Distribution { get; set; }
        public int GLID { get; set; }
        public int BranchID { get; set; }
        public int DeptID { get; set; }
        public int DivisionID { get; set; }
        public int TaxCodeID { get; set; }
        public int TaxFlagID { get; set; }
        /// <summary>
        /// TaxFlag and TaxFlagID are separate columns, and Load reads both.
        /// </summary>
        public int TaxFlag { get; set; }
        public int BalanceSheetGroupID { get; set; }
        public int TaxExemptCodeID { get; set; }
        public bool Taxable { get; set; }

        #endregion Properties

        public CoSCQBillingContractOverageMinimumDistributions()
            : this(new BillingContractStore())
        {
        }

        internal CoSCQBillingContractOverageMinimumDistributions(IBillingContractStore billingContractStore)
        {
            _billingContractStore = billingContractStore;
        }
        public void Load(Results rs)
        {
            // Without a record nothing is assigned and every property keeps its earlier value.
            if (rs.HasMoreRecords())
            {
                BillingID = rs.FieldValueInt("BillingID");
                ContractID = rs.FieldValueInt("ContractID");
                ContractDetailID = rs.FieldValueInt("ContractDetailID");
                DetailID = rs.FieldValueInt("DetailID");
                BranchID = rs.FieldValueInt("BranchID");
                Amount = rs.FieldValueCurrency("Amount");
                Distribution = rs.FieldValueDouble("Distribution");
                GLID = rs.FieldValueInt("GLID");
                // DeptID and TaxExemptCodeID are read with NZFieldValueInt, while the other
                // integer columns use FieldValueInt.
                DeptID = rs.NZFieldValueInt("DeptID");
                DivisionID = rs.FieldValueInt("DivisionID");
                BalanceSheetGroupID = rs.FieldValueInt("BalanceSheetGroupID");
                TaxCodeID = rs.FieldValueInt("TaxCodeID");
                TaxExemptCodeID = rs.NZFieldValueInt("TaxExemptCodeID");
                TaxFlag = rs.FieldValueInt("TaxFlag");
                TaxFlagID = rs.FieldValueInt("TaxFlagID");
                Taxable = rs.FieldValueBool("Taxable");
            }
        }

        public void Save()
        {
            _billingContractStore.InsertIntoQBillingContractOverageMinimumDistributions(this);
        }
    }
}
