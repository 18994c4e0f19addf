namespace DG.EA.BL
{
	/// <summary>
	/// The levels of a base distribution group (BaseLevel): the contract (1), an equipment (2) and
	/// a meter group (3), then the adjustment and earned-amount groups.
	/// </summary>
	public static class CoSCContractBaseDistributionGroup
	{
		public enum enumBaseLevel
		{
			enContract = 1,
			enEquipment = 2,
			enMeter = 3,
			enContractAdjBaseAmount = 4,
			enEquipmentAdjBaseAmount = 5,
			enBaseEarnedBillable = 6,
			enBaseEarnedRevenue = 7
		}
	}
}
