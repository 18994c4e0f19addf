/*
 * Holds one overage or minimum detail line of a billing contract on an invoice, together with the
 * meter groups attached to it. Load copies one record from a Results set, and Save hands the whole
 * object to the billing contract store for insertion. The public constructor creates its own
 * BillingContractStore, while the internal one accepts any IBillingContractStore.
 */
#pragma warning disable 0618
using DG.DB;
using DG.EA.BL.DataStore;
using DG.Utils;

namespace DG.EA.BL
{
	public class CoSCBillingContractOverageMinimumDetails : ICoCollectable
	{
        private readonly IBillingContractStore _billingContractStore;
		#region   Functions
            
		#region Public Functions

		#endregion

		#endregion

		#region   Initializations
		private CoCollection<CoSCBillingContractOverageMinimumMeterGroups> _overageMinimumQBillingMeterGroups;

		#endregion

		#region   Properties

		public int InvoiceID { get; set; }
		
		public int ContractID { get; set; }
		
		public int DetailID { get; set; }
		
		public int ContractDetailID { get; set; }
		
		public currency Amount { get; set; }

        /// <summary>
        /// Created on first read, so it is never null unless the setter assigns null.
        /// </summary>
        public CoCollection<CoSCBillingContractOverageMinimumMeterGroups> OverageMinimumBillingMeterGroups
        {
            get
            {
                if (_overageMinimumQBillingMeterGroups == null)
                {
                    _overageMinimumQBillingMeterGroups = new CoCollection<CoSCBillingContractOverageMinimumMeterGroups>();
                }

                return _overageMinimumQBillingMeterGroups;
            }
            set { _overageMinimumQBillingMeterGroups = value; }
        }
        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Uses a new BillingContractStore for each instance.
        /// </summary>
        public CoSCBillingContractOverageMinimumDetails() : this(new BillingContractStore())
        {
        }

        internal CoSCBillingContractOverageMinimumDetails(IBillingContractStore billingContractStore)
        {
            _billingContractStore = billingContractStore;
        }
        #endregion
		#region   Methods

		/// <summary>
		/// Does nothing when the result set has no more records, leaving the current values in
		/// place; it does not load meter groups.
		/// </summary>
		public void Load(Results rs)
		{
			if(rs.HasMoreRecords())
			{
				InvoiceID = rs.FieldValueInt("InvoiceID");
				ContractID = rs.FieldValueInt("ContractID");
				DetailID = rs.FieldValueInt("DetailID");
				ContractDetailID = rs.FieldValueInt("ContractDetailID");
				Amount = rs.FieldValueCurrency("Amount");
			}
		}
		       
		/// <summary>
		/// Inserts only through the store; the meter group collection is not saved here.
		/// </summary>
		public void Save()
		{
			_billingContractStore.InsertIntoBillingContractOverageMinimumDetails(this);
		}
		
		#endregion
	}
}
#pragma warning restore 0618
