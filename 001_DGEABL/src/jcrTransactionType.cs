namespace DG.EA.BL
{
	/// <summary>The transaction type of a contract accrual.</summary>
	public enum jcrTransactionType
	{
		jrtAccrual = 39
	}
}
