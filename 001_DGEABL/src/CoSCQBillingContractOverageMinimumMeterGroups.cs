/*
 * Links one billing contract minimum detail to a meter group by carrying BillingID, ContractID,
 * DetailID, ContractDetailID and MeterGroupID. Load fills all five from the current row, while
 * LoadForPhase1 fills only ContractID, DetailID and MeterGroupID. Save inserts the object through
 * the IBillingContractStore.
 */
using DG.DB;
using DG.EA.BL.DataStore;
using DG.Utils;

namespace DG.EA.BL
{
    public class CoSCQBillingContractOverageMinimumMeterGroups : ICoCollectable
    {
        private readonly IBillingContractStore _billingContractStore;

        #region Properties

        public int BillingID { get; set; }
        public int ContractID { get; set; }
        public int DetailID { get; set; }
        public int ContractDetailID { get; set; }
        public int MeterGroupID { get; set; }

        #endregion Properties

        public CoSCQBillingContractOverageMinimumMeterGroups()
            : this(new BillingContractStore())
        {
        }

        /// <summary>
        /// Lets another IBillingContractStore be supplied; the public constructor passes a new
        /// BillingContractStore.
        /// </summary>
        internal CoSCQBillingContractOverageMinimumMeterGroups(IBillingContractStore billingContractStore)
        {
            _billingContractStore = billingContractStore;
        }
        public void Load(Results rs)
        {
            if (rs.HasMoreRecords())
            {
                BillingID = rs.FieldValueInt("BillingID");
                ContractID = rs.FieldValueInt("ContractID");
                DetailID = rs.FieldValueInt("DetailID");
                ContractDetailID = rs.FieldValueInt("ContractDetailID");
                MeterGroupID = rs.FieldValueInt("MeterGroupID");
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
                DetailID = rs.FieldValueInt("DetailID");
                MeterGroupID = rs.FieldValueInt("MeterGroupID");
            }
        }

        public void Save()
        {
            _billingContractStore.InsertIntoQBillingContractOverageMinimumMeterGroups(this);
        }

    }
}
