/*
 * Holds a purchaser's active flag and free-text remarks; Remarks starts as an empty string rather
 * than null.
 */
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
    [ProgId("CoAPPurchaser_NET.CoAPPurchaser")]
    public class CoAPPurchaser
    {
        #region Public Properties

        public bool Active
        {
            get; set;
        }

        public string Remarks
        {
            get; set;
        } = string.Empty;

        #endregion Public Properties
    }
}
