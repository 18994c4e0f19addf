/*
 * Carries one accrual distribution line with its billing and accrual GL and department IDs, a
 * distribution share, a code, an amount that defaults to zero and a base level; it has no logic of
 * its own.
 */
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;

// CoSCAccrualDistribution_NET.CoSCAccrualDistribution
namespace DG.EA.BL
{
	[ProgId("CoSCAccrualDistribution_NET.CoSCAccrualDistribution")]
	public class CoSCAccrualDistribution : DG.Utils.ICoCollectable
	{
		#region Properties:
		public int BillingGLID { get; set; }

		public int BillingDeptID { get; set; }

		public int AccrualGLID { get; set; }

		public int AccrualDeptID { get; set; }

		public double Distribution { get; set; }

		public int DistCodeID { get; set; }

		public currency Amount { get; set; } = (currency)0;

		public int BaseLevel { get; set; }
		#endregion
	}
}
