using System.IO;
using System.Net;
using System.Text;
using System.Xml.Serialization;

namespace CCPInterface {
    /// <summary>
    /// A request to the hosted payments (Sage Exchange) URL, sent as XML. The hosted page takes
    /// the card data itself; these requests open its page (SageFrame) and ask what came of it.
    /// </summary>
    public class Request_v1 {
        public ApplicationType Application;
        public VaultOperationType VaultOperation;
        public VaultStatusQueryType VaultStatusQuery;
        public TransactionType Transaction;
        public TransactionStatusQueryType[] TransactionStatusQueries;

        internal string ToXml() {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add("", "");
            using (StringWriter sw = new StringWriter()) {
                new XmlSerializer(typeof(Request_v1)).Serialize(sw, this, ns);
                return sw.ToString();
            }
        }

        /// <summary>Posts the request to the URL and reads the gateway's answer.</summary>
        public Response_v1 GetResponse(string sURL) {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(sURL);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            byte[] postData = Encoding.UTF8.GetBytes(ToXml());
            request.ContentLength = postData.Length;
            using (Stream reqStream = request.GetRequestStream()) {
                reqStream.Write(postData, 0, postData.Length);
            }
            using (HttpWebResponse resp = (HttpWebResponse)request.GetResponse())
            using (Stream respStream = resp.GetResponseStream()) {
                return (Response_v1)new XmlSerializer(typeof(Response_v1)).Deserialize(respStream);
            }
        }
    }

    public class ApplicationType {
        public string ApplicationID = Sage.APPLICATION_ID;
    }

    public class MerchantType {
        public string MerchantID;
        public string MerchantKey;
        public MerchantType() { }
        public MerchantType(string sMerchantID, string sMerchantKey) {
            MerchantID = sMerchantID;
            MerchantKey = sMerchantKey;
        }
    }

    public enum VaultServiceType { CREATE, RETRIEVE }

    public class VaultStorageType {
        public string GUID;
        public VaultServiceType Service;
    }

    public class VaultOperationType {
        public MerchantType Merchant;
        public VaultStorageType VaultStorage;
    }

    public class VaultStatusQueryType {
        public MerchantType Merchant;
        public string VaultID;
    }

    /// <summary>A sale or authorization ("Sale", "Authorization") that the hosted page takes the card for.</summary>
    public class TransactionType {
        public MerchantType Merchant;
        public string TransactionID;
        public string Type;
        public string Amount;
        public string Name;
        public string Address;
        public string City;
        public string State;
        public string Zip;
        public string Phone;
    }

    public class TransactionStatusQueryType {
        public MerchantType Merchant;
        public string TransactionID;
    }

    public class Response_v1 {
        public VaultStatusQueryResponseType VaultStatusQueryResponse;
        public TransactionStatusQueryResponseType[] TransactionStatusQueryResponses;
    }

    /// <summary>ResponseIndicator "A" is approved; otherwise ResponseCode and ResponseMessage tell why not.</summary>
    public class ResponseType {
        public string ResponseIndicator;
        public string ResponseCode;
        public string ResponseMessage;
    }

    public class VaultStatusQueryResponseType {
        public ResponseType Response;
        public VaultResponseType VaultResponse;
    }

    /// <summary>The stored card: its token (GUID), expiry as MMYY, last four digits and payment type.</summary>
    public class VaultResponseType {
        public string GUID;
        public string ExpirationDate;
        public string Last4;
        public string PaymentTypeID;
    }

    public class TransactionStatusQueryResponseType {
        public ResponseType Response;
        public TransactionResponseType TransactionResponse;
    }

    public class TransactionResponseType {
        public string TransactionID;
        public string VANReference;
        public string AuthCode;
        public string Last4;
        public string PaymentTypeID;
    }
}
