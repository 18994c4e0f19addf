using DG.DB;
using DG.Utils;

namespace DG.EA.BL
{
	/// <summary>
	/// One GL distribution line of a billing or accrual: the accounts of a distribution code
	/// detail, its share, the amounts it takes, and the branch, tax and location of its group.
	/// </summary>
	public class CoSCBillingDistribution : ICoCollectable
	{
		public int DistCodeID { get; set; }
		public CoSCContractBaseDistributionDetail.enumDistCodeDetailType DistCodeDetailTypeID { get; set; }
		public int DistributionMethodID { get; set; }
		public int BaseLevel { get; set; }
		public int BaseLevelRecordID { get; set; }
		public bool Accrual { get; set; }
		public double Distribution { get; set; }
		public currency Amount { get; set; } = 0;
		public currency DiscAmount { get; set; } = 0;

		public int BillingGLID { get; set; }
		public int BillingDeptID { get; set; }
		public int BillingDiscGLID { get; set; }
		public int AccrualGLID { get; set; }
		public int AccrualDeptID { get; set; }
		public int AccrualDiscGLID { get; set; }
		// The accounts that the line posts to, billing or accrual as the case may be.
		public int GLID { get; set; }
		public int DeptID { get; set; }
		public int DiscGLID { get; set; }

		public int DistributionBranchID { get; set; }
		public int DistributionDivisionID { get; set; }
		public int BranchID { get; set; }
		public int DivisionID { get; set; }
		public int BalanceSheetGroupID { get; set; }

		public int TaxFlag { get; set; }
		public int TaxFlagID { get; set; }
		public int TaxCodeID { get; set; }
		public int TaxExemptCodeID { get; set; }
		public bool Taxable { get; set; }

		public int LocationID { get; set; }
		public string Address { get; set; } = string.Empty;
		public string City { get; set; } = string.Empty;
		public string State { get; set; } = string.Empty;
		public string Zip { get; set; } = string.Empty;
		public string County { get; set; } = string.Empty;
		public string Country { get; set; } = string.Empty;
	}
}
