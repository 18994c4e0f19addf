namespace CCPInterface {
    /// <summary>The kind of charge the host asks the Processor for.</summary>
    public enum enmTransType { INVALID = 0, Sale, Credit, Auth, Verify }

    /// <summary>How a charge was taken; the host keeps -1 for "none yet".</summary>
    public enum enmChargeType { eUnspecified = 0 }

    /// <summary>Result codes the Sage vault sets on the CCObject besides the gateway's own codes.</summary>
    internal enum SageRC { SUCCESS = 0, OTHER_ERROR = -1 }
}

namespace CCPInterface.Globals {
    /// <summary>ChargeAccountTypeID values (ARChargeAccounts): cards, and the ACH types 6 and 7.</summary>
    public enum ChargeAccountTypeE { MasterCard = 1, Visa = 2, Amex = 3, Discover = 4, Checking = 6, Savings = 7 }
}
