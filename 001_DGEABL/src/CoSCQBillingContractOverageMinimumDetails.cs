/*
 * Holds one detail line of a billing contract's minimum: its identifiers, Amount and AmountToBill,
 * plus a collection of meter-group children. Load fills all six scalar properties from the current
 * row, while LoadForPhase1 fills only ContractID, DetailID and Amount. Save inserts the object
 * through the IBillingContractStore, and UpdateAmountToBill passes it to the store's
 * amount-to-bill update. None of these methods reads or writes the meter-group collection.
 */
using DG.DB;
using DG.EA.BL.DataStore;
using DG.Utils;

namespace DG.EA.BL
{
    public class CoSCQBillingContractOverageMinimumDetails : ICoCollectable
    {
        private readonly IBillingContractStore _billingContractStore;
        private CoCollection<CoSCQBillingContractOverageMinimumMeterGroups> _overageMinimumQBillingMeterGroups;

        #region Properties

        public int BillingID { get; set; }
        public int ContractID { get; set; }
        public int DetailID { get; set; }
        public int ContractDetailID { get; set; }
        public currency Amount { get; set; }
        public currency AmountToBill { get; set; }

        #endregion Properties

        /// <summary>
        /// Created empty on first read; assigning null makes the next read create a new empty
        /// collection.
        /// </summary>
        public CoCollection<CoSCQBillingContractOverageMinimumMeterGroups> OverageMinimumBillingMeterGroups
        {
            get
            {
                if (_overageMinimumQBillingMeterGroups == null)
                {
                    _overageMinimumQBillingMeterGroups = new CoCollection<CoSCQBillingContractOverageMinimumMeterGroups>();
                }
                return _overageMinimumQBillingMeterGroups;
            }
            set { _overageMinimumQBillingMeterGroups = value; }
        }

        public CoSCQBillingContractOverageMinimumDetails()
            : this(new BillingContractStore())
        {
        }

        /// <summary>
        /// Lets another IBillingContractStore be supplied; the public constructor chains here with
        /// a new BillingContractStore.
        /// </summary>
        internal CoSCQBillingContractOverageMinimumDetails(IBillingContractStore billingContractStore)
        {
            _billingContractStore = billingContractStore;
        }

        public void Load(Results rs)
        {
            // Without a record nothing is assigned, so earlier values remain.
            if (rs.HasMoreRecords())
            {
                BillingID = rs.FieldValueInt("BillingID");
                ContractID = rs.FieldValueInt("ContractID");
                DetailID = rs.FieldValueInt("DetailID");
                ContractDetailID = rs.FieldValueInt("ContractDetailID");
                Amount = rs.FieldValueCurrency("Amount");
                AmountToBill = rs.FieldValueCurrency("AmountToBill");
            }
        }

        /// <summary>
        /// Reads only three columns, so BillingID, ContractDetailID and AmountToBill keep whatever
        /// values they already held.
        /// </summary>
        public void LoadForPhase1(Results rs)
        {
            if (rs.HasMoreRecords())
            {
                ContractID = rs.FieldValueInt("ContractID");
                DetailID = rs.FieldValueInt("DetailID");
                Amount = rs.FieldValueCurrency("Amount");
            }
        }

        public void Save()
        {
            _billingContractStore.InsertIntoQBillingContractOverageMinimumDetails(this);
        }

        public void UpdateAmountToBill()
        {
            _billingContractStore.UpdateContractOverageMinimuDetailsAmountToBill(this);
        }
    }
}
