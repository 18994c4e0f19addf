/*
 * Holds one interrupt-code record with an active flag, a code and a description; both strings
 * start empty rather than null.
 */
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
    [ProgId("CoSCInterruptCode_NET.CoSCInterruptCode")]
    public class CoSCInterruptCode
    {
        #region Properties
        
        public bool Active { get; set; }

        public string InterruptCode { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        #endregion Properties
    }
}
