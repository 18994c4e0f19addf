namespace DG.EA.BL
{
	/// <summary>The level of a lease distribution group: leases are distributed by machine (equipment).</summary>
	public static class CoSCContractBaseLeaseDistributionGroup
	{
		public enum enumBaseLevel
		{
			enMachine = CoSCContractBaseDistributionGroup.enumBaseLevel.enEquipment
		}
	}
}
