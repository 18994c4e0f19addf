namespace DG.DB.Utils.LinkedBE {
    /// <summary>Links between records and the history entries that they create.</summary>
    public static class Navigation {
        /// <summary>The ShEntryTypes IDs of the equipment history entries that a link creates.</summary>
        public static class Link_CreationEntryType {
            /// <summary>A serialized item used as parts and labor on equipment.</summary>
            public const int EntryType_PartsAndLabor = 1;
            /// <summary>The serial number of an equipment's item was changed.</summary>
            public const int EntryType_EquipmentItemChanged = 114;
        }
    }
}
