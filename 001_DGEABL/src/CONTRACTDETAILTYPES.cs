namespace DG.EA.BL
{
	/// <summary>SCContractDetails.ContractDetailTypeID: an equipment line, or a sublease line under one.</summary>
	public enum CONTRACTDETAILTYPES
	{
		EQUIPMENT = 1,
		SUBLEASE = 2
	}
}
