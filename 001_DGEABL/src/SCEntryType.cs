namespace DG.EA.BL
{
	/// <summary>
	/// The equipment history entry types (ShEntryTypes) that a transferred serial number is
	/// recorded under: 87 brings goods back from a service location into stock.
	/// </summary>
	public static class SCEntryType
	{
		public const int ShippedAsService = 85;
		public const int NegativeShippedAsService = 86;
		public const int ServiceToStock = 87;
		public const int LaborAndMaterials = 88;
	}
}
