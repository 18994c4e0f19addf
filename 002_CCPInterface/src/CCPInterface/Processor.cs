using System.Windows.Forms;

namespace CCPInterface {
    /// <summary>
    /// The host's entry to the plug-in: made for the company's vault system (the registry's
    /// CCVaultID), it loads that vault's settings and hands the calls on to it. The host fills
    /// oCC before a call and reads the results from it after.
    /// </summary>
    public class Processor {
        public enum enmVaultSystems { None = 0, Sage = 6 }

        public CCObject oCC;
        private readonly IVaultSystem _oVault;
        private readonly string _sCompanyID;

        public Processor(enmVaultSystems eVaultSystem, string sCompanyID) : this(eVaultSystem, sCompanyID, null) { }

        public Processor(enmVaultSystems eVaultSystem, string sCompanyID, IWin32Window frmParent) {
            // The Direct API body is stored on oCC, so the vault's writes to it are kept.
            oCC = new CCObject { DirectAPI = new DirectAPI() };
            _sCompanyID = sCompanyID;
            if (eVaultSystem == enmVaultSystems.Sage) {
                _oVault = new Sage(ref oCC, ref frmParent);
                _oVault.GetSettings(null, sCompanyID); // read through DG.DB, the connection is not used
            }
        }

        /// <summary>The vault system's calls for the ones that the Processor does not wrap; null when none is set up.</summary>
        public IVaultSystem Vault => _oVault;

        /// <summary>Runs oCC.TransType: a sale or authorization of the stored account, a credit, or a reversal (Verify) of oCC's transaction.</summary>
        public bool ProcessCard() {
            if (!HasVault()) return false;
            switch (oCC.TransType) {
                case enmTransType.Sale:
                    oCC.DirectAPI.Amounts = new Amounts { Total = oCC.Amount };
                    return _oVault.ProcessCardByPaymentAccountID();
                case enmTransType.Auth:
                    return _oVault.AuthorizeCardByPaymentAccountID();
                case enmTransType.Credit:
                    return oCC.PaymentAccountID.Length > 0 ? _oVault.CreditCardByPaymentAccountID() : _oVault.CreditCardByTransactionID();
                case enmTransType.Verify:
                    return _oVault.ReverseCharge();
                default:
                    oCC.SetResults((int)SageRC.OTHER_ERROR, "Invalid transaction type.");
                    return false;
            }
        }

        public bool UpdateCardData() => HasVault() && _oVault.UpdateCardData();

        public bool DeleteCard() => HasVault() && _oVault.DeleteCard();

        /// <summary>Shows the vault's settings dialog and saves what is confirmed.</summary>
        public bool ShowSettings() {
            if (!HasVault()) return false;
            return _oVault.ShowSettings(DG.DB.Connection.DbConnection, _sCompanyID); // saved on DG.DB's own connection
        }

        private bool HasVault() {
            if (_oVault == null) oCC.SetResults((int)SageRC.OTHER_ERROR, "No card vault system is set up.");
            return _oVault != null;
        }
    }
}
