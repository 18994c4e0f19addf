namespace DG.EA.BL {
    /// <summary>ICBins.ProtectionFlag bits.</summary>
    public static class CoConstICBins {
        /// <summary>A normal bin, that an item code may take as its default.</summary>
        public const int PROTECTIONFLAG_DEFAULTFORITEMCODE = 1;
    }
}
