namespace DG.EA.BL
{
    /// <summary>
    /// Bin protection masks: a bin qualifies when its ProtectionFlag bits (1 standard storage, 2
    /// protected) all lie in the mask.
    /// </summary>
    public static class CoConstICBins
    {
        public const int PROTECTIONFLAG_DEFAULTFORITEMCODE = 1;
    }
}
