using System.Collections.Generic;

namespace DG.EA.BL
{
    /// <summary>
    /// The counted lines of a physical inventory, as CoIC.CreatePhysInvList hands them out.
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoICPhysInvList_NET.CoICPhysInvList")]
    public class CoICPhysInvList : List<CoICPhysInv>
    {
    }
}
