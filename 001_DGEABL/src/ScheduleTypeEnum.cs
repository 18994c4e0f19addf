namespace DG.EA.BL
{
	/// <summary>
	/// SCContractScheduleRates.ScheduleType: base (1, and 3 for each line), overage (2, and 4 for
	/// each line) and meter-group base (5, and 6 for each group) rate schedules.
	/// </summary>
	public static class ScheduleTypeEnum
	{
		public const int SCHED_BASERATE = 1;
		public const int SCHED_OVGINCREASE = 2;
		public const int SCHED_BASERATEINDIVIDUALS = 3;
		public const int SCHED_OVGINCREASEINDIVIDUALS = 4;
		public const int SCHED_ALLOCATION = 5;
		public const int SCHED_CONTRACTINDIVIDUALITEM = 6;
	}
}
