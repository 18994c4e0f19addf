/*
 * Holds the minimum for one billing contract: its identifiers, MinimumTypeID, a detail collection
 * and distribution containers. Load reads BillingID, ContractID, ContractDetailID and
 * MinimumTypeID from the current row of a Results set, while LoadForPhase1 reads only ContractID
 * and MinimumTypeID. Save inserts this object through the IBillingContractStore. The store is
 * fixed at construction, either a new BillingContractStore or one passed to the internal
 * constructor.
 */
using DG.DB;
using DG.EA.BL.DataStore;
using DG.Utils;

namespace DG.EA.BL
{
    public class CoSCQBillingContractOverageMinimums
    {
        private readonly IBillingContractStore _billingContractStore;
        private CoCollection<CoSCQBillingContractOverageMinimumDetails> _overageMinimumBillingDetails;

        #region Properties

        public int BillingID { get; set; }
        public int ContractID { get; set; }
        public int ContractDetailID { get; set; }

        [System.Obsolete("This property is deprecated. Do not use in production code.")]
        public currency Amount { get; set; }
        [System.Obsolete("This property is deprecated. Do not use in production code.")]
        public currency AmountToBill { get; set; }
        [System.Obsolete("This property is deprecated. Do not use in production code.")]
        public int OverageTypeID { get; set; }
        [System.Obsolete("This property is deprecated. Do not use in production code.")]
        public bool Active { get; set; }

        public int MinimumTypeID { get; set; }

        /// <summary>
        /// Created empty on first read, so callers can add details without a null check; assigning
        /// null makes the next read create a fresh collection.
        /// </summary>
        public CoCollection<CoSCQBillingContractOverageMinimumDetails> OverageMinimumBillingDetails
        {
            get
            {
                if (_overageMinimumBillingDetails == null)
                {
                    _overageMinimumBillingDetails = new CoCollection<CoSCQBillingContractOverageMinimumDetails>();
                }
                return _overageMinimumBillingDetails;
            }
            set { _overageMinimumBillingDetails = value; }
        }

        #endregion Properties

        public CoSCQBillingContractOverageMinimums()
            : this(new BillingContractStore())
        {
        }

        /// <summary>
        /// Initialized as a field, so it exists whichever constructor runs, though as a public
        /// field any caller can replace it, including with null.
        /// </summary>
        public CoCollection<CoSCBillingDistributionGroup> DistributionGroups = new CoCollection<CoSCBillingDistributionGroup>();

        /// <summary>
        /// Starts as a new list through its initializer, and the setter lets callers replace it.
        /// </summary>
        public CoSCBillingDistributionList Distributions { get; set; } = new CoSCBillingDistributionList();

        public CoCollection<CoSCQBillingContractOverageMinimumDistributions> OverageMinimumDistributions = new CoCollection<CoSCQBillingContractOverageMinimumDistributions>();

        /// <summary>
        /// Used by the public constructor through chaining, and directly where another
        /// IBillingContractStore is supplied.
        /// </summary>
        internal CoSCQBillingContractOverageMinimums(IBillingContractStore billingContractStore)
        {
            _billingContractStore = billingContractStore;
        }

        public void Load(Results rs)
        {
            // With no record available nothing is assigned, so earlier values remain.
            if (rs.HasMoreRecords())
            {
                BillingID = rs.FieldValueInt("BillingID");
                ContractID = rs.FieldValueInt("ContractID");
                ContractDetailID = rs.FieldValueInt("ContractDetailID");
                MinimumTypeID = rs.NZFieldValueInt("MinimumTypeID");
            }
        }

        /// <summary>
        /// BillingID and ContractDetailID are not read here and keep their earlier values.
        /// </summary>
        public void LoadForPhase1(Results rs)
        {
            if (rs.HasMoreRecords())
            {
                ContractID = rs.FieldValueInt("ContractID");
                MinimumTypeID = rs.NZFieldValueInt("MinimumTypeID");
            }
        }

        public void Save()
        {
            _billingContractStore.InsertIntoQBillingContractOverageMinimums(this);
        }

        [System.Obsolete("This method is deprecated. Do not use in production code.")]
        public void UpdateAmountToBill()
        {
        }

        [System.Obsolete("This method is deprecated. Do not use in production code.")]
        public void DeleteDistributions()
        {
        }
    }
}
