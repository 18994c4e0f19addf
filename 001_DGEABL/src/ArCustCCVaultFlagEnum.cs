namespace DG.EA.BL {
    /// <summary>CCVaultID values that name no vault: 0 keeps only a reference to the card, no vault holds it.</summary>
    public enum ArCustCCVaultFlagEnum {
        ReferenceOnly = 0
    }
}
