namespace DG.EA.BL {
    /// <summary>
    /// The display mode of a tracking entry type (CoShTGEntryTypes.DisplayMode): defining entry types,
    /// defining the entry types of a tracking config, or the values of one record's group.
    /// </summary>
    public enum TGDisplayMode {
        MaintainEntryTypes = DG.Utils.Consts.CO_COLLECT,
        MaintainTrackingCollectionsDefinition = DG.Utils.Consts.CO_UPDATE,
        GroupMode = DG.Utils.Consts.CO_COLLECT | DG.Utils.Consts.CO_UPDATE
    }
}
