namespace DG.EA.BL {
    /// <summary>Tracking (TG) ids of the shared (SH) records.</summary>
    public static class TG_CONSTANTS {
        /// <summary>The display mode in which a record's tracking properties are collected and updated.</summary>
        public const int CONTAINER_SH = DG.Utils.Consts.CO_COLLECT | DG.Utils.Consts.CO_UPDATE;
        /// <summary>ShEntryTypes.ShEntryTypeID of the agent properties.</summary>
        public const int GROUP_SH_AGENT = 510;
        /// <summary>ShTrackingGroups.ShTrackingGroupID of the agents.</summary>
        public const int ENTITY_AGENT = 9;
    }
}
