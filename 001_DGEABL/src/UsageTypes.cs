namespace DG.EA.BL
{
	/// <summary>
	/// A service report material's UsageStatusID: pending, or to be fulfilled through purchase and
	/// transfer orders. (1 is the status whose materials stay when calls move to another technician.)
	/// </summary>
	public enum UsageTypes
	{
		Pending = 2,
		Fulfill = 3
	}
}
