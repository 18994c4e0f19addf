namespace DG.EA.BL {
    /// <summary>The value that GLTypeID and DistTypeID of a receivable/payable distribution share for its unapplied line.</summary>
    public enum CoARAPDistTypeBaseID {
        UNAPPLIED = 2
    }
}
