/*
 * Holds a contract's minimum type and its detail collection, and hands itself to an
 * IServiceContractStore to check, insert, update or delete the stored minimum. Load copies
 * ContractID and MinimumTypeID from the current row of a Results set. Save and Update first stamp
 * the given contract ID on the object and then pass the whole object to the store. Delete clears
 * the details with their meter groups, then the minimum row.
 */
using DG.DB;
using DG.EA.BL.DataStore;
using DG.Utils;

namespace DG.EA.BL
{
    public class CoSCContractOverageMinimums : Interfaces.ICoSCContractOverageMinimums
    {
        /// <summary>
        /// Fixed at construction: the public constructor creates a ServiceContractStore, while the
        /// internal one takes any IServiceContractStore.
        /// </summary>
        private readonly IServiceContractStore _serviceContractStore;
        private CoCollection<CoSCContractOverageMinimumDetails> _overageMinimumDetails;

        public int ContractID { get; set; }

        [System.Obsolete("This property is deprecated. Do not use in production code.")]
        public currency Amount { get; set; }

        [System.Obsolete("This property is deprecated. Do not use in production code.")]
        public int OverageTypeID { get; set; }

        [System.Obsolete("This property is deprecated. Do not use in production code.")]
        public bool Active { get; set; }

        public int MinimumTypeID { get; set; }

        /// <summary>
        /// Created empty on first read, so callers can add items without a null check; assigning
        /// null makes the next read create a fresh empty collection.
        /// </summary>
        public CoCollection<CoSCContractOverageMinimumDetails> OverageMinimumDetails
        {
            get
            {
                if (_overageMinimumDetails == null)
                {
                    _overageMinimumDetails = new CoCollection<CoSCContractOverageMinimumDetails>();
                }
                return _overageMinimumDetails;
            }
            set { _overageMinimumDetails = value; }
        }

        public CoSCContractOverageMinimums()
            : this(new ServiceContractStore())
        {
        }

        internal CoSCContractOverageMinimums(IServiceContractStore serviceContractStore)
        {
            _serviceContractStore = serviceContractStore;
        }

        public void Load(Results rs)
        {
            // With no record available nothing is assigned, so earlier values remain.
            if (rs.HasMoreRecords())
            {
                ContractID = rs.FieldValueInt("ContractID");
                MinimumTypeID = rs.NZFieldValueInt("MinimumTypeID");
            }
        }

        public bool IsRecordExists(int lContractID)
        {
            return _serviceContractStore.IsOverageMinimumRecordExists(lContractID);
        }

        public void Save(int lContractID)
        {
            // Set before the store call so the written row carries the passed ID, not an earlier
            // ContractID.
            ContractID = lContractID;
            _serviceContractStore.InsertIntoOverageMinimums(this);
        }

        public void Update(int lContractID)
        {
            ContractID = lContractID;
            _serviceContractStore.UpdateIntoOverageMinimums(this);
        }

        [System.Obsolete("This method is deprecated. Do not use in production code.")]
        public void UpdateStatus()
        {
        }

        public void Delete(int contractID)
        {
            _serviceContractStore.DeleteAllOverageMinimumDetailsWithMeterGroup(contractID);
            _serviceContractStore.DeleteOverageMinimum(contractID);
        }
    }
}
