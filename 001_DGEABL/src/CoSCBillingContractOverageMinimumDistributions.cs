#pragma warning disable 0618
using System;
using DG.DB;
using DG.EA.BL.DataStore;
using DG.Utils;

namespace DG.EA.BL
{
	/// <summary>
	/// Summary description for CoSCBillingContractOverageMinimumDistributions.
	/// </summary>
	[Obsolete("This class is deprecated. Do not use in production code.")]
	public class CoSCBillingContractOverageMinimumDistributions : ICoCollectable
	{
		/// <summary>
		/// Set once by a constructor; the public constructor supplies a new BillingContractStore.
		/// </summary>
		private readonly IBillingContractStore _billingContractStore;
		#region   Properties
		
		public int InvoiceID { get; set; }
		
		public int ContractID { get; set; }
		
		public int ContractDetailID { get; set; }
		
		public int DetailID { get; set; }
		
		public currency Amount { get; set; }
		
		public double Distribution { get; set; }
		
		public int GLID { get; set; }
		
		public int BranchID { get; set; }
		
		public int DeptID { get; set; }
		
		public int DivisionID { get; set; }
		
		public int TaxCodeID { get; set; }
		
		public int TaxFlagID { get; set; }

		public int TaxFlag { get; set; }
		
		public int BalanceSheetGroupID { get; set; }
		
		public int TaxExemptCodeID { get; set; }
		
		public bool Taxable { get; set; }
		#endregion


		#region Constructor/Destructor

		public CoSCBillingContractOverageMinimumDistributions() : this(new BillingContractStore())
		{
		}

		internal CoSCBillingContractOverageMinimumDistributions(IBillingContractStore billingContractStore)
		{
			_billingContractStore = billingContractStore;
		}
		#endregion
		#region   Methods

		/// <summary>
		/// Nothing is read when the result set has no more records. DeptID and TaxExemptCodeID are
		/// the only fields read with NZFieldValueInt, and every other integer uses FieldValueInt.
		/// Both TaxFlag and TaxFlagID come from their own columns.
		/// </summary>
		public void Load(Results rs)
		{
			if(rs.HasMoreRecords())
			{
				InvoiceID = rs.FieldValueInt("InvoiceID");
				ContractID = rs.FieldValueInt("ContractID");
				ContractDetailID = rs.FieldValueInt("ContractDetailID");
				DetailID = rs.FieldValueInt("DetailID");
				BranchID = rs.FieldValueInt("BranchID");
				Amount = rs.FieldValueCurrency("Amount");
				Distribution = rs.FieldValueDouble("Distribution");
				GLID = rs.FieldValueInt("GLID");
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
		       
		/// <summary>
		/// Every field above, as Load fills it, goes through the store's distributions insert.
		/// </summary>
		public void Save()
		{
			_billingContractStore.InsertIntoBillingContractOverageMinimumDistributions(this);
		}
		
		#endregion
	}
}
#pragma warning restore 0618
