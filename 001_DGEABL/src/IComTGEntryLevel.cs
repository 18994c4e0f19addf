namespace DG.EA.BL {
    /// <summary>The display mode in which a record's tracking properties are created, by the kind of record.</summary>
    public enum IComTGEntryLevel {
        ebtgMakes = (int)TGDisplayMode.GroupMode
    }
}
