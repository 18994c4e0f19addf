/*
 * Holds one incomplete-code record: an active flag, an on-hold ID, the code, a description and a
 * category. The strings start as empty strings rather than null.
 */
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
    [ProgId("CoSCIncompleteCode_NET.CoSCIncompleteCode")]
    public class CoSCIncompleteCode
    {
        #region Properties

        public bool Active { get; set; }

        public int OnHoldID { get; set; }

        public string IncompleteCode { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public string Category { get; set; } = string.Empty;

        #endregion Properties
    }
}
