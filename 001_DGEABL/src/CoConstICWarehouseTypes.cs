namespace DG.EA.BL
{
    /// <summary>
    /// Warehouse-type protection masks: a warehouse type qualifies when its ProtectionFlag bits
    /// (ICWarehouseTypes: 1 standard, 2 defective, 4 unavailable) all lie in the mask.
    /// </summary>
    public static class CoConstICWarehouseTypes
    {
        public const int PROTECTIONFLAG_DEFAULTFORALL = 1;
    }
}
