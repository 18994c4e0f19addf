using System;
using System.Text;
using System.Web;
using System.Windows.Forms;

namespace CCPInterface {
    /// <summary>
    /// Shows the gateway's hosted payment page, where the card is typed in, so card data never
    /// passes through the program. The page is opened by posting a Request_v1 (field "request")
    /// keyed by a GUID; Sage asks the gateway for the outcome by that GUID once the frame closes.
    /// </summary>
    internal class SageFrame : Form {
        private readonly CCObject _oCC;
        private readonly WebBrowser _browser = new WebBrowser { Dock = DockStyle.Fill };

        internal SageFrame(CCObject oCC) {
            _oCC = oCC;
            Text = "Sage Exchange";
            Width = 800;
            Height = 600;
            StartPosition = FormStartPosition.CenterParent;
            Controls.Add(_browser);
        }

        internal void InitForEnterCard(string sMerchantID, string sMerchantKey, string sURL, string sGuid) {
            Request_v1 oReq = new Request_v1 { Application = new ApplicationType(), VaultOperation = new VaultOperationType() };
            oReq.VaultOperation.Merchant = new MerchantType(sMerchantID, sMerchantKey);
            oReq.VaultOperation.VaultStorage = new VaultStorageType { GUID = sGuid, Service = VaultServiceType.CREATE };
            Open(sURL, oReq);
        }

        internal void InitForChargeCard(string sMerchantID, string sMerchantKey, string sURL, string sGuid) {
            Open(sURL, TransactionRequest("Sale", sMerchantID, sMerchantKey, sGuid));
        }

        internal void InitForAuthCard(string sMerchantID, string sMerchantKey, string sURL, string sGuid) {
            Open(sURL, TransactionRequest("Authorization", sMerchantID, sMerchantKey, sGuid));
        }

        private Request_v1 TransactionRequest(string sType, string sMerchantID, string sMerchantKey, string sGuid) {
            return new Request_v1 {
                Application = new ApplicationType(),
                Transaction = new TransactionType {
                    Merchant = new MerchantType(sMerchantID, sMerchantKey), TransactionID = sGuid, Type = sType,
                    Amount = _oCC.Amount.ToString("0.00"), Name = _oCC.NameOnAccount, Address = _oCC.Address,
                    City = _oCC.City, State = _oCC.State, Zip = _oCC.Zip, Phone = _oCC.Phone
                }
            };
        }

        private void Open(string sURL, Request_v1 oReq) {
            byte[] postData = Encoding.UTF8.GetBytes("request=" + HttpUtility.UrlEncode(oReq.ToXml()));
            _browser.Navigate(sURL, "", postData, "Content-Type: application/x-www-form-urlencoded\r\n");
        }
    }
}
