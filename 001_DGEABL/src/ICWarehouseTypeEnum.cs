namespace DG.EA.BL {
    /// <summary>ICWarehouses.WarehouseTypeID of the warehouses that a branch names as its defaults.</summary>
    public enum ICWarehouseTypeEnum {
        ICWAREHOUSE_NORMAL = 1,
        ICWAREHOUSE_RETURNS = 4,
        ICWAREHOUSE_RETURNS_UV = 5,
        ICWARHOUSE_DROPSHIP = 6,
        ICWAREHOUSE_DISPOSAL = 8,
        ICWAREHOUSE_RTV = 9
    }
}
