/*
 * Holds one segment of a barcode layout: the segment's ID and name and the character range it
 * covers, as loaded and saved by CoICBarcodeTypeDetails.
 */
using System.Runtime.InteropServices;
using DG.Utils;

namespace DG.EA.BL
{
  [ProgId("CoICBarcodeTypeDetail_NET.CoICBarcodeTypeDetail")]
  public class CoICBarcodeTypeDetail : ICoCollectable
  {
    #region  Data members
    private const string ME_NAME = "CoICBarcodeTypeDetail";   // Fully-qualified reference to this class
    #endregion

    #region  Public Interface
    public int SegmentID { get; set; }
    public string Segment { get; set; } = string.Empty;
    public int CharStart { get; set; }
    public int CharEnd { get; set; }
    #endregion
  }
}
