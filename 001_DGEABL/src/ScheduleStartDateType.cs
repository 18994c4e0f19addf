namespace DG.EA.BL
{
	/// <summary>Where a contract's rate schedules start: 1 steps them on the contract's anniversary, from the last billed date.</summary>
	public enum ScheduleStartDateType
	{
		NONE = 0,
		CONTRACT_ANNIV = 1
	}
}
