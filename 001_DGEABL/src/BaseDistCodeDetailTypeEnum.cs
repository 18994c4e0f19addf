namespace DG.EA.BL
{
    /// <summary>
    /// SCContractBaseDistCodeDetails.BaseDistCodeDetailTypeID of a sublease principal line (the
    /// other types are CoSCContractBaseDist.enumDistCodeDetailType).
    /// </summary>
    public enum BaseDistCodeDetailTypeEnum
    {
        SubLease = 8
    }
}
