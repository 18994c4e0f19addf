namespace DG.EA {
    /// <summary>The cycles that the contract billing calculation runs for (its iMode).</summary>
    public static class EA {
        public const int btBase = 1;
        public const int btAccrual = 2;
    }

    /// <summary>Base billing types of a contract detail (BaseBillingTypeID).</summary>
    public static class ContractDetailBaseBillingType {
        public const int P2PreBilled = 2;
    }
}
