/*
 * Groups the overage and minimum billing for one contract detail on an invoice: the distribution
 * groups, the distribution list, the overage or minimum distributions and the detail lines. Load
 * fills only the identifying IDs and MinimumTypeID from one record, and Save inserts this object
 * through the billing contract store. The attached collections are built empty and are not loaded
 * or saved by these two methods.
 */
#pragma warning disable 0618
using DG.DB;
using DG.EA.BL.DataStore;
using DG.Utils;
using System;

namespace DG.EA.BL
{
	public class CoSCBillingContractOverageMinimums 
	{	
		private readonly IBillingContractStore _billingContractStore;

        #region Functions

        #region Public Functions

        #endregion

        #endregion
        #region   Initializations
        private CoCollection<CoSCBillingContractOverageMinimumDetails> _overageMinimumBillingDetails;
        #endregion

        #region   Properties
        /// <summary>
        /// A public field rather than a property, created with the object so it is never null
        /// unless reassigned.
        /// </summary>
        public CoCollection<CoSCBillingDistributionGroup> DistributionGroups = new CoCollection<CoSCBillingDistributionGroup>();
		
		public CoSCBillingDistributionList Distributions { get; set; } = new CoSCBillingDistributionList();
		
		public int InvoiceID { get; set; }
		
		public int ContractID { get; set; }
		
		public int ContractDetailID { get; set; }

		public CoCollection<CoSCBillingContractOverageMinimumDistributions> OverageMinimumDistributions = new CoCollection<CoSCBillingContractOverageMinimumDistributions>();
		
		/// <summary>
		/// Neither Amount nor OverageTypeID is set by Load.
		/// </summary>
		[Obsolete("This property is deprecated. Do not use in production code.")]
		public currency Amount { get; set; }
		
		[Obsolete("This property is deprecated. Do not use in production code.")]
		public int OverageTypeID { get; set; }
		
		public int MinimumTypeID { get; set; }
		#endregion

		#region Constructor/Destructor

		public CoSCBillingContractOverageMinimums() : this(new BillingContractStore())
		{
		}
		
		internal CoSCBillingContractOverageMinimums(IBillingContractStore billingContractStore)
		{
			_billingContractStore = billingContractStore;
		}
		#endregion

		#region   Methods

		/// <summary>
		/// Reads MinimumTypeID with NZFieldValueInt and the three IDs with FieldValueInt; nothing
		/// changes when the result set has no more records.
		/// </summary>
		public void Load(Results rs)
		{
			if(rs.HasMoreRecords())
			{				
				InvoiceID = rs.FieldValueInt("InvoiceID");
				ContractID = rs.FieldValueInt("ContractID");
				ContractDetailID = rs.FieldValueInt("ContractDetailID");				
				MinimumTypeID = rs.NZFieldValueInt("MinimumTypeID");
			}
		}
		
		/// <summary>
		/// Only this object goes to the store; details, distributions and groups are not saved by
		/// this call.
		/// </summary>
		public void Save()
		{
			this._billingContractStore.InsertIntoBillingContractOverageMinimums(this);
		}
		/// <summary>
		/// Created empty on first read, so callers can add to it without a null check.
		/// </summary>
		public CoCollection<CoSCBillingContractOverageMinimumDetails> OverageMinimumBillingDetails
		{
			get
			{
				if (_overageMinimumBillingDetails == null)
				{
					_overageMinimumBillingDetails = new CoCollection<CoSCBillingContractOverageMinimumDetails>();
				}
				return _overageMinimumBillingDetails;
			}
			set
			{
				_overageMinimumBillingDetails = value;
			}
		}
		#endregion

	}

}
#pragma warning restore 0618
