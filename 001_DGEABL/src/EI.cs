namespace DG.EA.BL
{
	/// <summary>The codes that posting a billing to an invoice reads.</summary>
	public static class EI
	{
		/// <summary>ARChargeMethods: 1 charges an AR charge account.</summary>
		public enum ChargeMethodEnum { ARAccount = 1 }

		/// <summary>BaseBillingTypeID: 1 is a plain base billing.</summary>
		public enum SCBaseBillingTypeEnum { Base = 1 }

		public enum SCExtendedTypeEnum { AmortizationSetupLease = CoSCContractExtendedTypes.Type.PerExposureLease }
	}
}
