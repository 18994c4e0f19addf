namespace DG.EA.BL
{
	/// <summary>A bin's StockTypeID: 1 is stock on hand.</summary>
	public enum StockTypes
	{
		StockType = 1
	}
}
