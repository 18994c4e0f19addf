namespace DG.EA.BL
{
	/// <summary>The tracking groups that a contract's and a contract detail's tracking config links are saved under.</summary>
	public static class ENUMS
	{
		public enum OBJECT_TYPES
		{
			SCMCONTRACT = TrackingInputs.TI_CONTRACT,
			DSCCONTRACTDETAIL = DG.Tracking.DB.CoProcessID.PROCESSIDS.SCC_CONTRACTDETAIL
		}
	}
}
