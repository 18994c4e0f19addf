// STAND-IN: not the Sage payment gateway. The gateway's store and rules, kept in memory, for
// the plug-in's calls to run against this machine: a vault of cards and bank accounts by token,
// and the transactions taken (sales, authorizations, credits, voids) for the reporting calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SageGatewayStandIn {
    internal class Account {
        public string Token, Merchant, Number, Expiration, Routing, AccountType;
        public bool IsACH => Routing != null;
        public string Last4 => Number.Substring(Math.Max(0, Number.Length - 4));
    }

    internal class Txn {
        public string Reference, Merchant, Kind, OrderNumber, AuthCode, Last4, PaymentType, OriginalReference;
        public bool IsACH, Captured;
        public decimal Amount, Credited;
        /// <summary>1: in the open batch, 2: settled, 3: voided.</summary>
        public int StatusCode = 1;
        public DateTime Date = DateTime.Now;
        /// <summary>The Level 3 line items posted for a sale, kept with it.</summary>
        public List<Dictionary<string, object>> LineItems = new List<Dictionary<string, object>>();
    }

    /// <summary>The outcome of a call: approved, or declined with a code and message.</summary>
    internal class Result {
        public bool Approved;
        public string Code = "000000", Message = "APPROVED", Token;
        public Txn Txn;
        public static Result Decline(int iCode, string sMessage) => new Result { Code = iCode.ToString("000000"), Message = sMessage };
    }

    /// <summary>
    /// All vault entries, merchant keys and transactions live only in these dictionaries, so tokens
    /// and references from one run are unknown after a restart, unlike a real gateway, which keeps
    /// them.
    /// </summary>
    internal class Gateway {
        private readonly Dictionary<string, string> _merchantKeys = new Dictionary<string, string>();
        private readonly Dictionary<string, Account> _vault = new Dictionary<string, Account>();
        private readonly Dictionary<string, Txn> _txns = new Dictionary<string, Txn>();
        private int _iNext = 1000;

        /// <summary>A merchant needs an ID and key; the first key seen for an ID is the one it keeps.</summary>
        public Result CheckMerchant(string sID, string sKey) {
            if (string.IsNullOrEmpty(sID) || string.IsNullOrEmpty(sKey)) return Result.Decline(1, "INVALID MERCHANT");
            string sKnown;
            if (_merchantKeys.TryGetValue(sID, out sKnown) && sKnown != sKey) return Result.Decline(1, "INVALID MERCHANT KEY");
            _merchantKeys[sID] = sKey;
            return null;
        }

        public Result StoreCard(string sMerchant, string sNumber, string sExpiration) {
            if (!LuhnValid(sNumber)) return Result.Decline(8, "INVALID CARD NUMBER");
            if (ExpirationEnd(sExpiration) == null) return Result.Decline(9, "INVALID EXPIRATION DATE");
            Account a = new Account { Token = Guid.NewGuid().ToString("N"), Merchant = sMerchant, Number = sNumber, Expiration = sExpiration };
            _vault[a.Token] = a;
            return new Result { Approved = true, Message = "SUCCESS", Token = a.Token };
        }

        public Result StoreBankAccount(string sMerchant, string sRouting, string sAccount, string sType) {
            if (!RoutingValid(sRouting)) return Result.Decline(10, "INVALID ROUTING NUMBER");
            if (sAccount == null || sAccount.Length < 4 || sAccount.Length > 17 || !sAccount.All(char.IsDigit)) return Result.Decline(8, "INVALID ACCOUNT NUMBER");
            if (sType != "DDA" && sType != "SAV") return Result.Decline(11, "INVALID ACCOUNT TYPE");
            Account a = new Account { Token = Guid.NewGuid().ToString("N"), Merchant = sMerchant, Number = sAccount, Routing = sRouting, AccountType = sType };
            _vault[a.Token] = a;
            return new Result { Approved = true, Message = "SUCCESS", Token = a.Token };
        }

        public Account Find(string sMerchant, string sToken) {
            Account a;
            return sToken != null && _vault.TryGetValue(sToken, out a) && a.Merchant == sMerchant ? a : null;
        }

        public Result UpdateExpiration(string sMerchant, string sToken, string sExpiration) {
            Account a = Find(sMerchant, sToken);
            if (a == null || a.IsACH) return Result.Decline(2, "NO SUCH CARD IN VAULT");
            if (ExpirationEnd(sExpiration) == null) return Result.Decline(9, "INVALID EXPIRATION DATE");
            a.Expiration = sExpiration;
            return new Result { Approved = true, Message = "SUCCESS", Token = a.Token };
        }

        public bool Delete(string sMerchant, string sToken) => Find(sMerchant, sToken) != null && _vault.Remove(sToken);

        /// <summary>A sale, authorization or credit against a stored account.</summary>
        public Result Charge(string sMerchant, string sKind, string sToken, bool bACH, string sAmount, string sOrderNumber) {
            Account a = Find(sMerchant, sToken);
            if (a == null || a.IsACH != bACH) return Result.Decline(2, "NO SUCH ACCOUNT IN VAULT");
            return Charge(sMerchant, sKind, a, sAmount, sOrderNumber);
        }

        public Result Charge(string sMerchant, string sKind, Account a, string sAmount, string sOrderNumber) {
            decimal dAmount;
            if (!TryAmount(sAmount, out dAmount)) return Result.Decline(4, "INVALID AMOUNT");
            // Approval rests only on the amount, the account's format and the card's expiry, with
            // no funds, address or issuer check. A well-formed, unexpired card is therefore never
            // declined by a bank here, as it can be through a real gateway.
            if (!a.IsACH && sKind != "Credit" && ExpirationEnd(a.Expiration) < DateTime.Today) return Result.Decline(3, "CARD EXPIRED");
            return Approve(new Txn { Merchant = sMerchant, Kind = sKind, IsACH = a.IsACH, Amount = dAmount, OrderNumber = sOrderNumber, Last4 = a.Last4, PaymentType = a.IsACH ? a.AccountType : Brand(a.Number) });
        }

        /// <summary>Completes an open authorization, found by its reference and order number, for no more than it holds.</summary>
        public Result PriorAuthSale(string sMerchant, string sAmount, string sOrderNumber, string sReference) {
            Txn auth = FindTxn(sMerchant, sReference);
            decimal dAmount;
            if (auth == null || auth.Kind != "Authorization" || auth.IsACH) return Result.Decline(5, "NO SUCH AUTHORIZATION");
            if (auth.OrderNumber != sOrderNumber) return Result.Decline(5, "ORDER NUMBER DOES NOT MATCH");
            if (auth.Captured || auth.StatusCode == 3) return Result.Decline(6, "AUTHORIZATION ALREADY USED");
            if (!TryAmount(sAmount, out dAmount) || dAmount > auth.Amount) return Result.Decline(4, "INVALID AMOUNT");
            auth.Captured = true;
            return Approve(new Txn { Merchant = sMerchant, Kind = "Sale", Amount = dAmount, OrderNumber = auth.OrderNumber, Last4 = auth.Last4, PaymentType = auth.PaymentType, OriginalReference = auth.Reference });
        }

        /// <summary>Credits back part or all of a sale, up to what is left of it.</summary>
        public Result CreditByReference(string sMerchant, bool bACH, string sAmount, string sReference) {
            Txn sale = FindTxn(sMerchant, sReference);
            decimal dAmount;
            if (sale == null || sale.Kind != "Sale" || sale.IsACH != bACH || sale.StatusCode == 3) return Result.Decline(5, "NO SUCH SALE");
            if (!TryAmount(sAmount, out dAmount) || dAmount > sale.Amount - sale.Credited) return Result.Decline(7, "AMOUNT EXCEEDS WHAT IS LEFT OF THE SALE");
            sale.Credited += dAmount;
            return Approve(new Txn { Merchant = sMerchant, Kind = "Credit", IsACH = bACH, Amount = dAmount, Last4 = sale.Last4, PaymentType = sale.PaymentType, OriginalReference = sale.Reference });
        }

        /// <summary>Voids a transaction that is still in the open batch.</summary>
        public Result Void(string sMerchant, bool? bACH, string sReference) {
            Txn t = FindTxn(sMerchant, sReference);
            if (t == null || (bACH.HasValue && t.IsACH != bACH.Value)) return Result.Decline(5, "NO SUCH TRANSACTION");
            if (t.StatusCode != 1) return Result.Decline(6, t.StatusCode == 3 ? "TRANSACTION ALREADY VOIDED" : "TRANSACTION IS SETTLED");
            t.StatusCode = 3;
            Result r = Approve(new Txn { Merchant = sMerchant, Kind = "Void", IsACH = t.IsACH, Amount = t.Amount, Last4 = t.Last4, PaymentType = t.PaymentType, OriginalReference = t.Reference });
            r.Message = "VOIDED";
            return r;
        }

        /// <summary>
        /// Keeps the Level 3 line items of a sale that is not voided. Their description and product
        /// code take only letters, digits, spaces and a few marks; anything else is refused.
        /// </summary>
        public Result AddLineItems(Txn t, List<Dictionary<string, object>> items) {
            if (t.Kind != "Sale" || t.StatusCode == 3) return Result.Decline(5, "NO SUCH SALE");
            if (items.Count == 0) return Result.Decline(12, "NO LINE ITEMS");
            foreach (Dictionary<string, object> item in items) {
                foreach (var f in new[] { ("ItemDescription", ".,:;|=^-'$#!?%&/\\"), ("ProductCode", "'-.,") }) {
                    string sText = item.ContainsKey(f.Item1) ? Convert.ToString(item[f.Item1]) : "";
                    char bad = sText.FirstOrDefault(c => !char.IsLetterOrDigit(c) && c != '_' && !char.IsWhiteSpace(c) && f.Item2.IndexOf(c) < 0);
                    if (sText.Length == 0 || bad != '\0') return Result.Decline(14, "INVALID " + f.Item1 + (bad != '\0' ? " CHARACTER '" + bad + "'" : ""));
                }
            }
            t.LineItems.AddRange(items);
            return new Result { Approved = true, Message = items.Count + " LINE ITEMS ACCEPTED", Txn = t };
        }

        public Txn FindTxn(string sMerchant, string sReference) {
            Txn t;
            return sReference != null && _txns.TryGetValue(sReference, out t) && t.Merchant == sMerchant ? t : null;
        }

        /// <summary>Closes the open batch: its transactions are settled and can no longer be voided.</summary>
        public int Settle() {
            int n = 0;
            // The open batch closes only when this is called, through the settle request. Until
            // then, every approved transaction stays voidable for as long as the process runs.
            foreach (Txn t in _txns.Values.Where(x => x.StatusCode == 1)) { t.StatusCode = 2; n++; }
            return n;
        }

        private Result Approve(Txn t) {
            t.Reference = "V" + (++_iNext).ToString();
            if (string.IsNullOrEmpty(t.OrderNumber)) t.OrderNumber = "O" + _iNext.ToString();
            // The authorization code is derived from a hash of the reference and the amount, where
            // a real one is issued by the card's issuer. The reference itself is a running number
            // that starts again at V1001 on each run.
            t.AuthCode = (Math.Abs((t.Reference + t.Amount.ToString(CultureInfo.InvariantCulture)).GetHashCode()) % 1000000).ToString("000000");
            _txns[t.Reference] = t;
            return new Result { Approved = true, Message = "APPROVED " + t.AuthCode, Txn = t };
        }

        private static bool TryAmount(string s, out decimal d) {
            return decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out d) && d > 0;
        }

        /// <summary>The last day of an MMyy expiration month, or null when it is no date.</summary>
        public static DateTime? ExpirationEnd(string sMMyy) {
            int m, y;
            if (sMMyy == null || sMMyy.Length != 4 || !int.TryParse(sMMyy.Substring(0, 2), out m) || !int.TryParse(sMMyy.Substring(2, 2), out y) || m < 1 || m > 12) return null;
            return new DateTime(2000 + y, m, 1).AddMonths(1).AddDays(-1);
        }

        public static bool LuhnValid(string s) {
            if (s == null || s.Length < 12 || s.Length > 19 || !s.All(char.IsDigit)) return false;
            int sum = 0;
            for (int i = 0; i < s.Length; i++) {
                int d = s[s.Length - 1 - i] - '0';
                if (i % 2 == 1) { d *= 2; if (d > 9) d -= 9; }
                sum += d;
            }
            return sum % 10 == 0;
        }

        /// <summary>An ABA routing number: nine digits with the 3-7-1 check sum.</summary>
        public static bool RoutingValid(string s) {
            if (s == null || s.Length != 9 || !s.All(char.IsDigit)) return false;
            int[] w = { 3, 7, 1 };
            int sum = 0;
            for (int i = 0; i < 9; i++) sum += (s[i] - '0') * w[i % 3];
            return sum % 10 == 0;
        }

        public static string Brand(string s) {
            if (s.StartsWith("4")) return "VISA";
            if (s.StartsWith("34") || s.StartsWith("37")) return "AMEX";
            if (s.StartsWith("6011") || s.StartsWith("65")) return "DISC";
            int p2 = int.Parse(s.Substring(0, 2)), p4 = int.Parse(s.Substring(0, 4));
            if ((p2 >= 51 && p2 <= 55) || (p4 >= 2221 && p4 <= 2720)) return "MC";
            return "OTHER";
        }
    }
}
