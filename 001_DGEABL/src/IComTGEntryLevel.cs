namespace DG.EA.BL
{
    /// <summary>
    /// Display modes of the tracking properties that CoTG.CreateEntryType builds for an entry
    /// (CO_COLLECT | CO_UPDATE, as the other callers pass).
    /// </summary>
    public enum IComTGEntryLevel
    {
        ebtgMakes = DG.Utils.Consts.CO_COLLECT | DG.Utils.Consts.CO_UPDATE
    }
}
