namespace DG.Common {
    /// <summary>Warehouse costing methods as bits of a costing type flag mask.</summary>
    public enum WarehouseCostingChoice { Average = 1, LIFO = 2, FIFO = 4 }

    /// <summary>Base types of the equipment status entry types (ShEntryTypes.BaseTypeID).</summary>
    public enum EquipmentStatusBaseTypes { InStock = 1 }
}
