// STAND-IN: not the Sage payment gateway. A small HTTP server on this machine that answers the
// requests the plug-in (002_CCPInterface, Sage.cs) sends: the SOAP web services (vault, vault
// transactions, transaction processing, reporting), the JSON Direct API (bankcard charges) and
// the hosted payments page with its XML status queries. Every answer is worked out from the
// request and the stand-in's memory (Gateway.cs); nothing is kept when it stops.
//   mono SageGatewayStandIn.exe [http://127.0.0.1:8731/]
// The Direct API's HMAC is checked with the client secret from SAGE_CLIENT_SECRET (default: the
// plug-in's own placeholder). POST <prefix>settle closes the open batch.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace SageGatewayStandIn {
    internal class Program {
        private static readonly XNamespace SOAP = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly Gateway _gw = new Gateway();
        private static readonly Dictionary<string, Hosted> _hosted = new Dictionary<string, Hosted>();
        private static string _sClientSecret;

        /// <summary>A hosted payment page session, keyed by the GUID the plug-in made for it.</summary>
        private class Hosted {
            public string Guid, Merchant, Kind, Amount, Name;
            public Result Result;
            public Account Account;
        }

        private static void Main(string[] args) {
            string sPrefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8731/";
            _sClientSecret = Environment.GetEnvironmentVariable("SAGE_CLIENT_SECRET") ?? "YOUR_CLIENT_SECRET";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(sPrefix);
            listener.Start();
            Console.WriteLine("Sage gateway stand-in listening on " + sPrefix);
            while (true) {
                HttpListenerContext ctx = listener.GetContext();
                try {
                    Handle(ctx);
                } catch (Exception ex) {
                    Console.WriteLine("error: " + ex);
                    Send(ctx, 500, "text/plain", ex.Message);
                }
            }
        }

        private static void Handle(HttpListenerContext ctx) {
            HttpListenerRequest req = ctx.Request;
            string sBody = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
            string sType = req.ContentType ?? "";
            Console.WriteLine(req.HttpMethod + " " + req.RawUrl);
            if (req.Url.AbsolutePath.EndsWith("/settle")) {
                Send(ctx, 200, "text/plain", _gw.Settle() + " transactions settled");
            } else if (req.Headers["SOAPAction"] != null) {
                Soap(ctx, sBody);
            } else if (sType.Contains("json") || req.HttpMethod == "DELETE") {
                DirectApi(ctx, sBody);
            } else if (sType.Contains("x-www-form-urlencoded")) {
                HostedPage(ctx, HttpUtility.ParseQueryString(sBody));
            } else {
                StatusQuery(ctx, XDocument.Parse(sBody).Root);
            }
        }

        #region SOAP web services
        private static void Soap(HttpListenerContext ctx, string sBody) {
            XElement call = XDocument.Parse(sBody).Root.Element(SOAP + "Body").Elements().First();
            string sMethod = call.Name.LocalName;
            Func<string, string> p = n => (string)call.Elements().FirstOrDefault(e => e.Name.LocalName == n) ?? "";
            string m = p("M_ID");
            Result r = _gw.CheckMerchant(m, p("M_KEY"));
            object answer;
            switch (sMethod) {
                case "INSERT_CREDIT_CARD_DATA":
                    answer = VaultRow(r ?? _gw.StoreCard(m, p("CARDNUMBER"), p("EXPIRATION_DATE"))); break;
                case "INSERT_VIRTUAL_CHECK_DATA":
                    answer = VaultRow(r ?? _gw.StoreBankAccount(m, p("ROUTING_NUMBER"), p("ACCOUNT_NUMBER"), p("C_ACCT_TYPE"))); break;
                case "UPDATE_CREDIT_CARD_EXPIRATION_DATE":
                    answer = VaultRow(r ?? _gw.UpdateExpiration(m, p("GUID"), p("EXPIRATION_DATE"))); break;
                case "DELETE_DATA":
                    answer = r == null && _gw.Delete(m, p("GUID")); break;
                case "VAULT_BANKCARD_AUTHONLY":
                    answer = TxnRow(r ?? _gw.Charge(m, "Authorization", p("GUID"), false, p("T_AMT"), p("T_ORDERNUM"))); break;
                case "VAULT_BANKCARD_CREDIT":
                    answer = TxnRow(r ?? _gw.Charge(m, "Credit", p("GUID"), false, p("T_AMT"), p("T_ORDERNUM"))); break;
                case "VIRTUAL_CHECK_CCD_SALE":
                    if (r == null && call.Name.NamespaceName.EndsWith("TRANSACTION_PROCESSING")) {
                        // Not vaulted: the bank account comes with the request.
                        r = _gw.StoreBankAccount(m, p("C_ROUTING_NUMBER"), p("C_ACCOUNT_NUMBER"), p("C_ACCT_TYPE"));
                        Account a = r.Approved ? _gw.Find(m, r.Token) : null;
                        if (a != null) { _gw.Delete(m, a.Token); r = _gw.Charge(m, "Sale", a, p("T_AMT"), p("T_ORDERNUM")); }
                    }
                    answer = TxnRow(r ?? _gw.Charge(m, "Sale", p("GUID"), true, p("T_AMT"), p("T_ORDERNUM"))); break;
                case "VIRTUAL_CHECK_CCD_CREDIT":
                    answer = TxnRow(r ?? _gw.Charge(m, "Credit", p("GUID"), true, p("T_AMT"), p("T_ORDERNUM"))); break;
                case "BANKCARD_PRIOR_AUTH_SALE":
                    answer = TxnRow(r ?? _gw.PriorAuthSale(m, p("T_AMT"), p("T_AUTH"), p("T_REFERENCE"))); break;
                case "BANKCARD_CREDIT":
                    answer = TxnRow(r ?? _gw.CreditByReference(m, false, p("T_AMT"), p("T_REFERENCE"))); break;
                case "VIRTUAL_CHECK_CREDIT_BY_REFERENCE":
                    answer = TxnRow(r ?? _gw.CreditByReference(m, true, p("T_AMT"), p("T_REFERENCE"))); break;
                case "BANKCARD_VOID":
                    answer = TxnRow(r ?? _gw.Void(m, false, p("T_REFERENCE"))); break;
                case "VIRTUAL_CHECK_VOID":
                    answer = TxnRow(r ?? _gw.Void(m, true, p("T_REFERENCE"))); break;
                case "VIEW_BANKCARD_TRANSACTION_DETAIL":
                    answer = DetailRows(r == null ? _gw.FindTxn(m, p("T_REFERENCE")) : null, false); break;
                case "VIEW_VIRTUAL_CHECK_TRANSACTION_DETAIL":
                    answer = DetailRows(r == null ? _gw.FindTxn(m, p("T_REFERENCE")) : null, true); break;
                // Only the methods in this switch are answered, and any other SOAP method gets
                // this fault, including one the real web services offer.
                default:
                    Send(ctx, 500, "text/xml; charset=utf-8", new XElement(SOAP + "Envelope", new XElement(SOAP + "Body", new XElement(SOAP + "Fault",
                        new XElement("faultcode", "soap:Client"), new XElement("faultstring", "Unknown method " + sMethod)))).ToString());
                    return;
            }

            StringBuilder sb = new StringBuilder();
            using (XmlWriter w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true })) {
                w.WriteStartElement("soap", "Envelope", SOAP.NamespaceName);
                w.WriteStartElement("soap", "Body", SOAP.NamespaceName);
                w.WriteStartElement(sMethod + "Response", call.Name.NamespaceName);
                w.WriteStartElement(sMethod + "Result", call.Name.NamespaceName);
                if (answer is DataSet) ((IXmlSerializable)answer).WriteXml(w);
                else w.WriteString((bool)answer ? "true" : "false");
                w.WriteEndElement(); w.WriteEndElement(); w.WriteEndElement(); w.WriteEndElement();
            }
            Send(ctx, 200, "text/xml; charset=utf-8", sb.ToString());
        }

        private static DataSet OneTable(string[] columns, params object[][] rows) {
            DataSet ds = new DataSet("NewDataSet");
            DataTable t = ds.Tables.Add("Table1");
            foreach (string c in columns) t.Columns.Add(c, typeof(string));
            foreach (object[] row in rows) t.Rows.Add(row);
            return ds;
        }

        private static DataSet VaultRow(Result r) {
            Console.WriteLine("  vault: " + r.Message);
            return OneTable(new[] { "SUCCESS", "GUID", "MESSAGE" }, new object[] { r.Approved ? "true" : "false", r.Token ?? "", r.Message });
        }

        private static DataSet TxnRow(Result r) {
            Console.WriteLine("  " + (r.Txn != null ? r.Txn.Kind + " " + r.Txn.Amount + " " + r.Txn.Reference + ": " : "") + r.Message);
            return OneTable(new[] { "APPROVAL_INDICATOR", "CODE", "MESSAGE", "REFERENCE", "ORDER_NUMBER" },
                new object[] { r.Approved ? "A" : "X", r.Code, r.Message, r.Txn?.Reference ?? "", r.Txn?.OrderNumber ?? "" });
        }

        private static DataSet DetailRows(Txn t, bool bACH) {
            string[] columns = { "reference", "status_code", "transaction_type", "amount", "order_number", "date", "line_items" };
            if (t == null || t.IsACH != bACH) return OneTable(columns);
            return OneTable(columns, new object[] { t.Reference, t.StatusCode.ToString(), t.Kind, t.Amount.ToString("0.00"), t.OrderNumber, t.Date.ToString("s"), t.LineItems.Count.ToString() });
        }
        #endregion

        #region Direct API (JSON)
        private static void DirectApi(HttpListenerContext ctx, string sBody) {
            HttpListenerRequest req = ctx.Request;
            string m = req.Headers["merchantId"];
            // The signed string: verb, URL, body, merchant ID, nonce and timestamp.
            string sUrl = "http://" + req.Headers["Host"] + req.RawUrl;
            string sSigned = req.HttpMethod + sUrl + sBody + m + req.Headers["nonce"] + req.Headers["timestamp"];
            string sHmac;
            // The signature is checked against one secret from the environment for every merchant.
            // A request signed with any other client secret is refused with 401 before the
            // merchant check.
            using (HMACSHA512 hmac = new HMACSHA512(Encoding.ASCII.GetBytes(_sClientSecret))) {
                sHmac = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(sSigned)));
            }
            if (sHmac != req.Headers["authorization"]) { Json(ctx, 401, "000401", "INVALID AUTHORIZATION", null); return; }
            Result r = _gw.CheckMerchant(m, req.Headers["merchantKey"]);
            if (r != null) { Json(ctx, 401, r.Code, r.Message, null); return; }

            string[] parts = req.Url.AbsolutePath.TrimEnd('/').Split('/');
            int iCharges = Array.LastIndexOf(parts, "charges");
            string sRef = iCharges >= 0 && parts.Length > iCharges + 1 ? parts[iCharges + 1] : null;
            bool bLineItems = parts.Last() == "lineitems";
            if (iCharges < 0) { Json(ctx, 404, "000404", "NOT FOUND", null); return; }

            if (req.HttpMethod == "DELETE" && sRef != null) {
                if (_gw.FindTxn(m, sRef) == null) { Json(ctx, 404, "000404", "NO SUCH CHARGE", null); return; }
                r = _gw.Void(m, null, sRef);
            } else if (req.HttpMethod == "POST" && bLineItems) {
                Txn t = _gw.FindTxn(m, sRef);
                if (t == null) { Json(ctx, 404, "000404", "NO SUCH CHARGE", null); return; }
                // {"Visa": [ {...}, ... ]} or {"MasterCard": [ ... ]}
                Dictionary<string, object> body = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(sBody) ?? new Dictionary<string, object>();
                r = _gw.AddLineItems(t, body.Values.OfType<System.Collections.ArrayList>().SelectMany(a => a.OfType<Dictionary<string, object>>()).ToList());
                Console.WriteLine("  " + r.Message);
                Json(ctx, r.Approved ? 200 : 400, r.Code, r.Message, sRef);
                return;
            } else if (req.HttpMethod == "POST" && sRef == null) {
                string sKind = req.QueryString["type"] == "Authorization" ? "Authorization" : "Sale";
                Dictionary<string, object> charge = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(sBody) ?? new Dictionary<string, object>();
                Dictionary<string, object> vault = charge.ContainsKey("Vault") ? charge["Vault"] as Dictionary<string, object> : null;
                Dictionary<string, object> amounts = charge.ContainsKey("Amounts") ? charge["Amounts"] as Dictionary<string, object> : null;
                string sToken = vault != null && vault.ContainsKey("Token") ? Convert.ToString(vault["Token"]) : null;
                string sTotal = amounts != null && amounts.ContainsKey("Total") ? Convert.ToString(amounts["Total"], System.Globalization.CultureInfo.InvariantCulture) : null;
                r = _gw.Charge(m, sKind, sToken, false, sTotal, null);
            } else {
                Json(ctx, 404, "000404", "NOT FOUND", null);
                return;
            }
            Console.WriteLine("  " + r.Message + " " + r.Txn?.Reference);
            Json(ctx, r.Approved ? 200 : 400, r.Code, r.Message, r.Approved ? (r.Txn.OriginalReference ?? r.Txn.Reference) : null, r.Txn);
        }

        private static void Json(HttpListenerContext ctx, int iStatus, string sCode, string sMessage, string sReference, Txn t = null) {
            Dictionary<string, string> d = new Dictionary<string, string> {
                { "status", iStatus == 200 ? "Approved" : "Declined" }, { "code", sCode }, { "message", sMessage }
            };
            if (sReference != null) d["reference"] = sReference;
            if (t != null) { d["orderNumber"] = t.OrderNumber; d["authCode"] = t.AuthCode; }
            Send(ctx, iStatus, "application/json", new JavaScriptSerializer().Serialize(d));
        }
        #endregion

        #region Hosted payments page and its status queries
        private static void HostedPage(HttpListenerContext ctx, NameValueCollection form) {
            if (form["request"] != null) {
                XElement req = XDocument.Parse(form["request"]).Root;
                XElement op = req.Element("VaultOperation"), tr = req.Element("Transaction");
                XElement merchant = (op ?? tr)?.Element("Merchant");
                Result r = _gw.CheckMerchant((string)merchant?.Element("MerchantID"), (string)merchant?.Element("MerchantKey"));
                if (r != null) { Send(ctx, 200, "text/html", Page(r.Message)); return; }
                Hosted h = op != null
                    ? new Hosted { Guid = (string)op.Element("VaultStorage")?.Element("GUID"), Kind = "Vault" }
                    : new Hosted { Guid = (string)tr.Element("TransactionID"), Kind = (string)tr.Element("Type"), Amount = (string)tr.Element("Amount"), Name = (string)tr.Element("Name") };
                h.Merchant = (string)merchant.Element("MerchantID");
                _hosted[h.Guid ?? ""] = h;
                Send(ctx, 200, "text/html", Page((h.Kind == "Vault" ? "Store a card" : h.Kind + " of " + h.Amount) +
                    "<form method='post'><input type='hidden' name='session' value='" + HttpUtility.HtmlAttributeEncode(h.Guid) + "'/>" +
                    "<p>Card number <input name='cardnumber'/></p><p>Expiration (MMYY) <input name='expiration'/></p>" +
                    "<p><input type='submit' value='Submit'/></p></form>"));
                return;
            }
            Hosted s;
            if (form["session"] == null || !_hosted.TryGetValue(form["session"], out s)) { Send(ctx, 404, "text/html", Page("No such payment session.")); return; }
            // Non-digits are stripped from the typed card number before it is checked, so "4111
            // 1111-1111 1111" is stored as 4111111111111111.
            string sNumber = new string((form["cardnumber"] ?? "").Where(char.IsDigit).ToArray());
            Result res = _gw.StoreCard(s.Merchant, sNumber, form["expiration"]);
            if (res.Approved) {
                s.Account = _gw.Find(s.Merchant, res.Token);
                // A hosted sale or authorization vaults the card only to validate it, then deletes
                // it before charging. No token is left behind, and only the vault session keeps an
                // account for its status query.
                if (s.Kind != "Vault") { _gw.Delete(s.Merchant, res.Token); res = _gw.Charge(s.Merchant, s.Kind, s.Account, s.Amount, null); }
            }
            s.Result = res;
            Console.WriteLine("  hosted " + s.Kind + ": " + res.Message);
            Send(ctx, 200, "text/html", Page(res.Approved ? res.Message + ". You can close this window." : "Declined: " + res.Message));
        }

        private static string Page(string sContent) => "<html><head><title>Payment</title></head><body>" + sContent + "</body></html>";

        private static XElement Response(Result r) {
            return new XElement("Response", new XElement("ResponseIndicator", r.Approved ? "A" : "X"),
                new XElement("ResponseCode", r.Code), new XElement("ResponseMessage", r.Message));
        }

        private static XElement VaultResponse(Result r, Account a) {
            return new XElement("VaultStatusQueryResponse", Response(r), a == null ? null : new XElement("VaultResponse",
                new XElement("GUID", a.Token), new XElement("ExpirationDate", a.Expiration),
                new XElement("Last4", a.Last4), new XElement("PaymentTypeID", Gateway.Brand(a.Number))));
        }

        private static void StatusQuery(HttpListenerContext ctx, XElement req) {
            XElement answer = new XElement("Response_v1");
            Hosted h;
            XElement q = req.Element("VaultStatusQuery");
            if (q != null) {
                Result r = Merchant(q);
                bool bFound = _hosted.TryGetValue((string)q.Element("VaultID") ?? "", out h) && h.Result != null && h.Kind == "Vault";
                if (r == null) r = bFound ? h.Result : Result.Decline(13, "NO CARD WAS STORED FOR THIS VAULT ID");
                answer.Add(VaultResponse(r, r.Approved ? h.Account : null));
            }
            XElement op = req.Element("VaultOperation");
            if (op != null) {
                Result r = Merchant(op);
                Account a = r == null ? _gw.Find((string)op.Element("Merchant").Element("MerchantID"), (string)op.Element("VaultStorage")?.Element("GUID")) : null;
                if (r == null && a == null) r = Result.Decline(2, "NO SUCH ACCOUNT IN VAULT");
                answer.Add(VaultResponse(r ?? new Result { Approved = true, Message = "SUCCESS" }, a));
            }
            XElement qs = req.Element("TransactionStatusQueries");
            if (qs != null) {
                XElement list = new XElement("TransactionStatusQueryResponses");
                foreach (XElement tq in qs.Elements()) {
                    Result r = Merchant(tq);
                    string sID = (string)tq.Element("TransactionID") ?? "";
                    bool bFound = _hosted.TryGetValue(sID, out h) && h.Result != null && h.Kind != "Vault";
                    if (r == null) r = bFound ? h.Result : Result.Decline(13, "NO TRANSACTION FOR THIS ID");
                    list.Add(new XElement("TransactionStatusQueryResponseType", Response(r), r.Txn == null ? null : new XElement("TransactionResponse",
                        new XElement("TransactionID", sID), new XElement("VANReference", r.Txn.Reference), new XElement("AuthCode", r.Txn.AuthCode),
                        new XElement("Last4", r.Txn.Last4), new XElement("PaymentTypeID", r.Txn.PaymentType))));
                }
                answer.Add(list);
            }
            Send(ctx, 200, "text/xml; charset=utf-8", answer.ToString());
        }

        private static Result Merchant(XElement q) {
            XElement merchant = q.Element("Merchant");
            return _gw.CheckMerchant((string)merchant?.Element("MerchantID"), (string)merchant?.Element("MerchantKey"));
        }
        #endregion

        private static void Send(HttpListenerContext ctx, int iStatus, string sType, string sBody) {
            byte[] data = Encoding.UTF8.GetBytes(sBody);
            ctx.Response.StatusCode = iStatus;
            ctx.Response.ContentType = sType;
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.OutputStream.Close();
        }
    }
}
