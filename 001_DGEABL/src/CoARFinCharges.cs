/*
 * Factory class that hands out new CoARFinCharge instances through its ProgId.
 */
using DG.Utils;
using DG.DB;

namespace DG.EA.BL
{
  /// -----------------------------------------------------------------------------
  /// <summary> CoARFinCharges </summary>
  /// -----------------------------------------------------------------------------
  [System.Runtime.InteropServices.ProgId("CoARFinCharges_NET.CoARFinCharges")]
  public class CoARFinCharges
  {
    /// <summary>
    /// Returns a new, empty run for the caller to configure.
    /// </summary>
    public CoARFinCharge Create()
    {
      return new CoARFinCharge();
    }
  }
}
