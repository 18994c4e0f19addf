namespace DG.EA.BL
{
	/// <summary>The contract detail types under the names that the contract save uses.</summary>
	public static class ENUM
	{
		public enum CONTRACTDETAILTYPES
		{
			CONTRACTDETAILTYPESUBLEASEDETAIL = global::DG.EA.BL.CONTRACTDETAILTYPES.SUBLEASE
		}
	}
}
