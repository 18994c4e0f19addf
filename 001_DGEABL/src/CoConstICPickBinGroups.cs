namespace DG.EA.BL {
    /// <summary>The transaction kinds by which CoIC finds an item's default bin.</summary>
    public static class CoConstICPickBinGroups {
        public const string POR = "POR";
    }
}
