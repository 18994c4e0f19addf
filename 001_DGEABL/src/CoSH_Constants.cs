namespace DG.EA.BL {
    /// <summary>Codes shared by the modules.</summary>
    public static class CoSH_Constants {
        /// <summary>ICWarehouses.SyncAddressSource: whose address a warehouse that syncs its address follows.</summary>
        public enum WarehouseAddressSource { Branch = 1, Customer = 2, Agent = 3 }
    }
}
