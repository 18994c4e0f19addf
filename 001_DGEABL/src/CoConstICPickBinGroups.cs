namespace DG.EA.BL
{
    /// <summary>
    /// The transaction kinds whose default bins CoIC.FindItemDefaultBin* look up (as "SOF" and "ICTS" are).
    /// </summary>
    public static class CoConstICPickBinGroups
    {
        public const string POR = "POR";
    }
}
