namespace DG.EA.BL
{
    /// <summary>
    /// ShEntryTypes IDs of the equipment history entries that serialized inventory transfers make.
    /// </summary>
    public static class SCEntryType
    {
        /// <summary>As DG.DB.Utils.LinkedBE.Navigation.Link_CreationEntryType.EntryType_PartsAndLabor.</summary>
        public const int LaborAndMaterials = DG.DB.Utils.LinkedBE.Navigation.Link_CreationEntryType.EntryType_PartsAndLabor;
        public const int ShippedAsService = 85;
        public const int NegativeShippedAsService = 86;
        public const int ServiceToStock = 87;
    }
}
