namespace DG.EA.BL
{
    /// <summary>
    /// One counted line of a physical inventory (ICPhysicalInventory), as CoIC.UpdatePhysInv writes it.
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoICPhysInv_NET.CoICPhysInv")]
    public class CoICPhysInv
    {
        public string PhysicalInventoryNo { get; set; } = string.Empty;
        public int DetailID { get; set; }
        /// <summary>
        /// Null until counted; the update stores a null count as zero.
        /// </summary>
        public object QuantityCounted { get; set; }
        public string InventoriedBy { get; set; } = string.Empty;
        public string Posted { get; set; } = "N";
    }
}
