/*
 * Links one billing contract overage or minimum detail to a meter group by invoice, contract,
 * detail and contract detail IDs. Load copies one record from a Results set, and Save inserts the
 * object through the billing contract store.
 */
#pragma warning disable 0618
using DG.DB;
using DG.EA.BL.DataStore;
using DG.Utils;

namespace DG.EA.BL
{
	public class CoSCBillingContractOverageMinimumMeterGroups : ICoCollectable
	{
		private readonly IBillingContractStore _billingContractStore;
        #region   Properties

		public int InvoiceID { get; set; }
		
		public int ContractID { get; set; }
		
		public int DetailID { get; set; }
		
		public int ContractDetailID { get; set; }
		
		public int MeterGroupID { get; set; }
		#endregion


		#region Constructor/Destructor

		public CoSCBillingContractOverageMinimumMeterGroups() : this(new BillingContractStore())
		{
		}

		internal CoSCBillingContractOverageMinimumMeterGroups(IBillingContractStore billingContractStore)
		{
			_billingContractStore = billingContractStore;
		}
		#endregion
		#region   Methods

		/// <summary>
		/// Leaves the properties unchanged when the result set has no more records.
		/// </summary>
		public void Load(Results rs)
		{
			if(rs.HasMoreRecords())
			{
				InvoiceID = rs.FieldValueInt("InvoiceID");
				ContractID = rs.FieldValueInt("ContractID");
				DetailID = rs.FieldValueInt("DetailID");
				ContractDetailID = rs.FieldValueInt("ContractDetailID");
				MeterGroupID = rs.FieldValueInt("MeterGroupID");
			}
		}
		       
		/// <summary>
		/// Inserts through the store passed to the constructor; the public constructor makes a new
		/// BillingContractStore.
		/// </summary>
		public void Save()
		{
			_billingContractStore.InsertIntoBillingContractOverageMinimumMeterGroups(this);
		}
		
		#endregion
	}
}
#pragma warning restore 0618
