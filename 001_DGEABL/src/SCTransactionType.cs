namespace DG.EA.BL
{
	/// <summary>The transaction type of a service call report and of its meter readings: the service call invoice.</summary>
	public enum SCTransactionType
	{
		ServiceCall = 7,
		ServiceCallReports = ServiceCall
	}
}
