namespace DG.EA.BL
{
	/// <summary>The lease-bearing contract extended types under the names that the contract save uses.</summary>
	public enum CONTRACT_EXTENDED_TYPES_ENUM
	{
		CETSales = CoSCContractExtendedTypes.Type.Financing,
		CETLease = CoSCContractExtendedTypes.Type.Lease,
		CETMaster = CoSCContractExtendedTypes.Type.MasterLease,
		CETSubLease = CoSCContractExtendedTypes.Type.PerExposureLease
	}
}
