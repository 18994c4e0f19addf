namespace DG.EA.BL
{
	/// <summary>The codes that the contract billing calculation reads from contracts, meter groups and misc charges.</summary>
	public static class Types
	{
		/// <summary>What a misc charge's cycle charge takes its percentage of (BillWithID bits, as MiscChargeBillWiths).</summary>
		public enum BillingContractCycleType { BASE = 1, OVERAGE = 2, LEASE = 4 }

		/// <summary>A misc charge's Method: 1 is a percentage of the billed amounts.</summary>
		public enum BillingContractCycleCalcMethod { PERCENT = 1 }

		/// <summary>A meter group's OverageMethodID (SCOverageMethods).</summary>
		public enum BillingContractOverageMethod { USED_SUBTRACT_COVERED = 1, ALL_USED_IF_NEGATIVE_CREDIT = 2, ONLY_USE_TOP = 3 }

		/// <summary>A meter group's NextOvgMethod; -1 is no rate schedule.</summary>
		public enum BillingContractOvgRollover { NONE = -1 }

		/// <summary>The rate detail handed to CalcNextRate for an overage rate.</summary>
		public enum BillingContractOvgRateModificationMethod { NEW_RATE = 1 }

		/// <summary>A meter group's OvgChargeType.</summary>
		public static class BillingContractOvgChargeType
		{
			public const string SINGLE = "S";
			public const string TIERED = "T";
			public const string COMBO = "C";
		}

		/// <summary>A contract detail's ContractDetailTypeID: a sublease is the child of an equipment line.</summary>
		public static class EquimentRecordTypes
		{
			public const int CHILD_EQUIPMENT = (int)CONTRACTDETAILTYPES.SUBLEASE;
		}

		/// <summary>An equipment's BaseBillingTypeID: 2 is billed as a reversal of what was billed ahead.</summary>
		public enum EquipmentCalcMethodID { FLAT = 2 }
	}
}
