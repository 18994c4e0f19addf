namespace DG.EA.BL
{
	/// <summary>The codes that a service report writes to its call and meter readings.</summary>
	public static class CoSCEnums
	{
		/// <summary>SCCalls.Status.</summary>
		public static class CallStatus
		{
			public const string Pending = "P";
			public const string Scheduled = "S";
			public const string OnHold = "H";
		}

		/// <summary>MTMeterSources: the system sources lie below 100; 2 is a contract's reading.</summary>
		public enum MTMeterSource { ServiceCall = 1 }
	}
}
