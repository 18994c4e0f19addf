namespace DG.EA.BL
{
    /// <summary>
    /// The related-item types that CoIC.RelatedItemTypes hands out. Nothing in this layer reads a
    /// member of it, so it holds none.
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoICRelatedItemTypes_NET.CoICRelatedItemTypes")]
    public class CoICRelatedItemTypes
    {
    }
}
