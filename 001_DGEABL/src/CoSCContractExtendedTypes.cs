namespace DG.EA.BL
{
	/// <summary>
	/// SCContracts.ExtendedTypeID. 1 is a service contract; 2 to 5 carry a contract lease: 3 and 4
	/// bill the lease payment, 5 bills the sum of its sublease lines and amortizes them.
	/// </summary>
	public static class CoSCContractExtendedTypes
	{
		public enum Type
		{
			Service = 1,
			Financing = 2,
			Lease = 3,
			MasterLease = 4,
			PerExposureLease = 5
		}
	}
}
