namespace DG.EA.BL
{
	/// <summary>
	/// A rate schedule's Method: add an amount (0), add a percentage (1), take the item contract
	/// rate of the contract detail (2), or take the value as the new rate (3).
	/// </summary>
	public enum NextRateMethodTypes
	{
		AmountUnitValue = 0,
		PercentOfUnitRate = 1,
		ContractDetail = 2,
		FixedValue = 3
	}
}
