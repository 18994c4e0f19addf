using System;

namespace DG.Common.Enums.eSHD {
    /// <summary>Bit flags of an on-hold code's TypeID.</summary>
    [Flags]
    public enum OnHoldType { ShowToAgent = 1 }
}
