namespace DG.EA.BL
{
	/// <summary>The levels of an overage distribution group (OverageLevel), numbered as the base levels.</summary>
	public static class CoSCContractOverageDistributionGroup
	{
		public enum enumBaseLevel
		{
			enMeter = CoSCContractBaseDistributionGroup.enumBaseLevel.enMeter,
			enContractAdjOverageAmount = CoSCContractBaseDistributionGroup.enumBaseLevel.enContractAdjBaseAmount
		}
	}
}
