namespace DG.EA.BL {
    /// <summary>Codes of the tax lists.</summary>
    public static class CoVariousLists {
        /// <summary>ShTaxAuthorityTaxFlags.RateType: 2 scales the authority's rate by the override rate (1 replaces it).</summary>
        public enum OverrideRateType { vlTaxRateTypeRate = 2 }

        /// <summary>CoShTaxDetail.DetailType: 1 is a normal tax line.</summary>
        public enum TaxDetailType { vlTaxDetailNormal = 1 }
    }
}
