namespace DG.EA.BL {
    /// <summary>GLBranchWarehouses.TypeID: 1 links a return code (LinkID) to the warehouse that takes its returns.</summary>
    public enum GLBranchWarehouseTypeEnum {
        GLBW_RETURNTYPE = 1
    }
}
