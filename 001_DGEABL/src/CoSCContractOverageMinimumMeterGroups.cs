/*
 * Links a service contract overage or minimum detail to a meter group, carrying a deleted mark, a
 * minimum billing flag and a display name. Load copies the three IDs from one record, and Save and
 * DeleteMeterGroup call the service contract store. The detail's Clone reads IsDeleted to decide
 * which groups to copy.
 */
using DG.DB;
using DG.EA.BL.DataStore;
using DG.Utils;

namespace DG.EA.BL
{
    public class CoSCContractOverageMinimumMeterGroups : ICoCollectable
    {
        #region Properties
        public int ContractID { get; set; }

        public int DetailID { get; set; }

        public int MeterGroupID { get; set; }
        /// <summary>
        /// Load does not set this; the detail's Clone skips groups where it is true.
        /// </summary>
        public bool IsDeleted{ get; set; }
        
        /// <summary>
        /// Set to true by every successful Load; otherwise it stays false until assigned.
        /// </summary>
        public bool IncludeInMinimumBilling { get; set; }
        
        	/// <summary>
        	/// Load does not fill this name.
        	/// </summary>
        	public string MeterGroupName {get;set;}
        
        #endregion 
        #region   Constructor.
        public CoSCContractOverageMinimumMeterGroups() : this(new ServiceContractStore())
        {
        }
        
        internal CoSCContractOverageMinimumMeterGroups(IServiceContractStore serviceContractStore)
        {
            _serviceContractStore = serviceContractStore;
        }
        #endregion
        #region   Private Variables

        private readonly IServiceContractStore _serviceContractStore;

        #endregion
        #region Public Methods

        /// <summary>
        /// Nothing changes when the result set has no more records.
        /// </summary>
        public void Load(Results rs)
        {
            if (rs.HasMoreRecords())
            {
                ContractID = rs.FieldValueInt("ContractID");
                DetailID = rs.FieldValueInt("DetailID");
                MeterGroupID = rs.FieldValueInt("MeterGroupID");
                IncludeInMinimumBilling = true;
            }
        }

        public void Save()
        {
            _serviceContractStore.InsertIntoOverageMinimumMeterGroups(this);
        }

        /// <summary>
        /// The copy gets a new ServiceContractStore from the public constructor, not this object's
        /// store.
        /// </summary>
        public CoSCContractOverageMinimumMeterGroups Clone()
        {
            CoSCContractOverageMinimumMeterGroups minimumMeterGroups = new CoSCContractOverageMinimumMeterGroups();

            minimumMeterGroups.ContractID = ContractID;
            minimumMeterGroups.DetailID = DetailID;
            minimumMeterGroups.MeterGroupID = MeterGroupID;
            minimumMeterGroups.IsDeleted = IsDeleted;
            minimumMeterGroups.IncludeInMinimumBilling = IncludeInMinimumBilling;
            // A null or empty name becomes "" in the copy, so the copy's name is never null.
            minimumMeterGroups.MeterGroupName = string.IsNullOrEmpty(MeterGroupName) ? "" : (string)MeterGroupName.Clone();
            return minimumMeterGroups;
        }

        /// <summary>
        /// Deletes by the given meterGroupID, not by this object's MeterGroupID.
        /// </summary>
        public void DeleteMeterGroup(int meterGroupID)
        {
            _serviceContractStore.DeleteOverageMinimumMeterGroup(meterGroupID);
        }
        #endregion
    }
}
