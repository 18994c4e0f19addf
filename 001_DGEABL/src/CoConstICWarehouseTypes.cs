namespace DG.EA.BL {
    /// <summary>ICWarehouseTypes.ProtectionFlag bits.</summary>
    public static class CoConstICWarehouseTypes {
        /// <summary>Every warehouse type (standard 1, defective 2, unavailable 4).</summary>
        public const int PROTECTIONFLAG_DEFAULTFORALL = 1 | 2 | 4;
    }
}
