/*
 * Holds one overage or minimum detail of a service contract with its meter groups, and works with
 * the service contract store to insert, check and delete such details. Load copies contract ID,
 * detail ID and amount from one record, and Clone makes a copy that keeps only meter groups not
 * marked deleted. IsDetailExists and DeleteMinimumDetails act on the contract ID they are given,
 * not on this object's own ContractID.
 */
using DG.DB;
using DG.EA.BL.DataStore;
using DG.Utils;

namespace DG.EA.BL
{
    public class CoSCContractOverageMinimumDetails : ICoCollectable
    {
        #region Private Fields

        private CoCollection<CoSCContractOverageMinimumMeterGroups> _overageMinimumMeterGroups;
        private readonly IServiceContractStore _serviceContractStore;
        #endregion

        #region Properties

        public int ContractID { get; set; }

        public int DetailID { get; set; }

        public currency Amount { get; set; }

        /// <summary>
        /// Created on first read, so it is never null unless the setter assigns null.
        /// </summary>
        public CoCollection<CoSCContractOverageMinimumMeterGroups> OverageMinimumMeterGroups
        {
            get
            {
                if (_overageMinimumMeterGroups == null)
                {
                    _overageMinimumMeterGroups = new CoCollection<CoSCContractOverageMinimumMeterGroups>();
                }

                return _overageMinimumMeterGroups;
            }
            set { _overageMinimumMeterGroups = value; }
        }
        #endregion

        #region   Constructor.
        /// <summary>
        /// The public constructor uses a new ServiceContractStore; the internal one takes any
        /// IServiceContractStore.
        /// </summary>
        public CoSCContractOverageMinimumDetails() : this(new ServiceContractStore())
        {
        }
        
        internal CoSCContractOverageMinimumDetails(IServiceContractStore serviceContractStore)
        {
            _serviceContractStore = serviceContractStore;
        }
        #endregion

       #region Public Methods

        /// <summary>
        /// Leaves the values unchanged when the result set has no more records; meter groups are
        /// not loaded here.
        /// </summary>
        public void Load(Results rs)
        {
            if (rs.HasMoreRecords())
            {
                ContractID = rs.FieldValueInt("ContractID");
                DetailID = rs.FieldValueInt("DetailID");
                Amount = rs.FieldValueCurrency("Amount");
            }
        }

        /// <summary>
        /// Inserts only the detail; meter groups need their own Save calls.
        /// </summary>
        public void Save()
        {
            _serviceContractStore.InsertIntoOverageMinimumDetails(this);
        }

        /// <summary>
        /// The copy is built with the public constructor, so it gets a new ServiceContractStore
        /// rather than this object's store. Meter groups are cloned one by one, so the copy shares
        /// none of them. For example, three groups with one marked deleted give a copy with two
        /// groups.
        /// </summary>
        public CoSCContractOverageMinimumDetails Clone()
        {
            CoSCContractOverageMinimumDetails minimumdetail = new CoSCContractOverageMinimumDetails();

            minimumdetail.ContractID = ContractID;
            minimumdetail.DetailID = DetailID;
            minimumdetail.Amount = Amount;
            // The copy's collection is created empty by this first read, so the Clear call finds
            // nothing to remove.
            minimumdetail.OverageMinimumMeterGroups.Clear();

            foreach (var overageMinimumMeterGroup in OverageMinimumMeterGroups)
            {
                if (!overageMinimumMeterGroup.IsDeleted)
                {
                    minimumdetail.OverageMinimumMeterGroups.Add(overageMinimumMeterGroup.Clone());
                }
            }
            return minimumdetail;
        }

        /// <summary>
        /// Check is OverageMinimumDetail in database for particular ContractID
        /// </summary>
        /// <param name="contractID">ContractID</param>
        /// <returns>TRUE or False</returns>
        public bool IsDetailExists(int contractID)
        {
            // Answers for the given contractID, which need not equal this object's ContractID.
            return _serviceContractStore.IsOverageMinimumDetailsExists(contractID);           
        }

        /// <summary>
        /// Deletes the  OverageMinimumDetails with Meter groups by Contract ID.
        /// </summary>
        /// <param name="contractID"></param>
        public void DeleteMinimumDetails(int contractID)
        {
            // Deletes through the store by the given contractID; this object's fields and
            // collection are not changed.
            _serviceContractStore.DeleteAllOverageMinimumDetailsWithMeterGroup(contractID);
        }
        #endregion
    }
}
