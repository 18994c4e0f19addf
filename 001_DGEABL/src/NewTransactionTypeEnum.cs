namespace DG.EA.BL
{
    /// <summary>
    /// The kind of a new entry made for a voided transaction: the void note type (CoShNote.NoteType.VOID).
    /// </summary>
    public enum NewTransactionTypeEnum
    {
        Void = (int)CoShNote.NoteType.VOID
    }
}
