namespace DG.EA.BL
{
	/// <summary>The transaction type of a contract billing's invoice, as the billing queue posts it.</summary>
	public enum CO_BATCH_TYPE
	{
		CO_BATCH_TYPE_SERVICE_INVOICE = 9
	}
}
