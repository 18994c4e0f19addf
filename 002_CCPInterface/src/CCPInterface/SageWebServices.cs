using System.Data;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

// SOAP clients of the Sage gateway's web services, with the methods that Sage calls. Each
// service's Url is set from the settings before a call. The transaction methods answer a
// DataSet whose first table has one row (APPROVAL_INDICATOR "A" is approved, CODE, MESSAGE,
// REFERENCE, ...).

namespace CCPInterface.SageVault {
    [WebServiceBinding(Name = "wsVaultSoap", Namespace = NS)]
    public class wsVault : SoapHttpClientProtocol {
        internal const string NS = "urn:sagegateway:wsVault";

        [SoapDocumentMethod(NS + "/INSERT_CREDIT_CARD_DATA", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DataSet INSERT_CREDIT_CARD_DATA(string M_ID, string M_KEY, string CARDNUMBER, string EXPIRATION_DATE) {
            return (DataSet)Invoke("INSERT_CREDIT_CARD_DATA", new object[] { M_ID, M_KEY, CARDNUMBER, EXPIRATION_DATE })[0];
        }

        [SoapDocumentMethod(NS + "/INSERT_VIRTUAL_CHECK_DATA", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DataSet INSERT_VIRTUAL_CHECK_DATA(string M_ID, string M_KEY, string ROUTING_NUMBER, string ACCOUNT_NUMBER, string C_ACCT_TYPE) {
            return (DataSet)Invoke("INSERT_VIRTUAL_CHECK_DATA", new object[] { M_ID, M_KEY, ROUTING_NUMBER, ACCOUNT_NUMBER, C_ACCT_TYPE })[0];
        }

        [SoapDocumentMethod(NS + "/UPDATE_CREDIT_CARD_EXPIRATION_DATE", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DataSet UPDATE_CREDIT_CARD_EXPIRATION_DATE(string M_ID, string M_KEY, string GUID, string EXPIRATION_DATE) {
            return (DataSet)Invoke("UPDATE_CREDIT_CARD_EXPIRATION_DATE", new object[] { M_ID, M_KEY, GUID, EXPIRATION_DATE })[0];
        }

        [SoapDocumentMethod(NS + "/DELETE_DATA", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool DELETE_DATA(string M_ID, string M_KEY, string GUID) {
            return (bool)Invoke("DELETE_DATA", new object[] { M_ID, M_KEY, GUID })[0];
        }
    }
}

namespace CCPInterface.SageVaultCCTrans {
    [WebServiceBinding(Name = "wsVaultBankcardSoap", Namespace = NS)]
    public class wsVaultBankcard : SoapHttpClientProtocol {
        internal const string NS = "urn:sagegateway:wsVaultBankcard";

        [SoapDocumentMethod(NS + "/VAULT_BANKCARD_AUTHONLY", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DataSet VAULT_BANKCARD_AUTHONLY(string M_ID, string M_KEY, string C_NAME, string C_ADDRESS, string C_CITY, string C_STATE, string C_ZIP, string C_COUNTRY, string C_EMAIL,
            string GUID, string T_CUSTOMER_NUMBER, string T_AMT, string T_SHIPPING_AMT, string T_TAX_AMT, string T_ORDERNUM, string C_TELEPHONE, string C_FAX,
            string C_SHIP_NAME, string C_SHIP_ADDRESS, string C_SHIP_CITY, string C_SHIP_STATE, string C_SHIP_ZIP, string C_SHIP_COUNTRY) {
            return (DataSet)Invoke("VAULT_BANKCARD_AUTHONLY", new object[] { M_ID, M_KEY, C_NAME, C_ADDRESS, C_CITY, C_STATE, C_ZIP, C_COUNTRY, C_EMAIL,
                GUID, T_CUSTOMER_NUMBER, T_AMT, T_SHIPPING_AMT, T_TAX_AMT, T_ORDERNUM, C_TELEPHONE, C_FAX,
                C_SHIP_NAME, C_SHIP_ADDRESS, C_SHIP_CITY, C_SHIP_STATE, C_SHIP_ZIP, C_SHIP_COUNTRY })[0];
        }

        [SoapDocumentMethod(NS + "/VAULT_BANKCARD_CREDIT", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DataSet VAULT_BANKCARD_CREDIT(string M_ID, string M_KEY, string C_NAME, string C_ADDRESS, string C_CITY, string C_STATE, string C_ZIP, string C_COUNTRY, string C_EMAIL,
            string GUID, string T_CUSTOMER_NUMBER, string T_AMT, string T_SHIPPING_AMT, string T_TAX_AMT, string T_ORDERNUM, string C_TELEPHONE, string C_FAX,
            string C_SHIP_NAME, string C_SHIP_ADDRESS, string C_SHIP_CITY, string C_SHIP_STATE, string C_SHIP_ZIP, string C_SHIP_COUNTRY) {
            return (DataSet)Invoke("VAULT_BANKCARD_CREDIT", new object[] { M_ID, M_KEY, C_NAME, C_ADDRESS, C_CITY, C_STATE, C_ZIP, C_COUNTRY, C_EMAIL,
                GUID, T_CUSTOMER_NUMBER, T_AMT, T_SHIPPING_AMT, T_TAX_AMT, T_ORDERNUM, C_TELEPHONE, C_FAX,
                C_SHIP_NAME, C_SHIP_ADDRESS, C_SHIP_CITY, C_SHIP_STATE, C_SHIP_ZIP, C_SHIP_COUNTRY })[0];
        }
    }
}

namespace CCPInterface.SageVaultACHTrans {
    [WebServiceBinding(Name = "wsVaultVirtualCheckSoap", Namespace = NS)]
    public class wsVaultVirtualCheck : SoapHttpClientProtocol {
        internal const string NS = "urn:sagegateway:wsVaultVirtualCheck";

        [SoapDocumentMethod(NS + "/VIRTUAL_CHECK_CCD_SALE", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DataSet VIRTUAL_CHECK_CCD_SALE(string M_ID, string M_KEY, string C_ORIGINATOR_ID, string C_EIN, string C_FIRST_NAME, string C_MIDDLE_INITIAL, string C_LAST_NAME, string C_SUFFIX,
            string C_ADDRESS, string C_CITY, string C_STATE, string C_ZIP, string C_COUNTRY, string C_EMAIL, string GUID, string T_AMT, string T_SHIPPING_AMT, string T_TAX_AMT, string T_ORDERNUM,
            string C_TELEPHONE, string C_FAX, string C_SHIP_NAME, string C_SHIP_ADDRESS, string C_SHIP_CITY, string C_SHIP_STATE, string C_SHIP_ZIP, string C_SHIP_COUNTRY) {
            return (DataSet)Invoke("VIRTUAL_CHECK_CCD_SALE", new object[] { M_ID, M_KEY, C_ORIGINATOR_ID, C_EIN, C_FIRST_NAME, C_MIDDLE_INITIAL, C_LAST_NAME, C_SUFFIX,
                C_ADDRESS, C_CITY, C_STATE, C_ZIP, C_COUNTRY, C_EMAIL, GUID, T_AMT, T_SHIPPING_AMT, T_TAX_AMT, T_ORDERNUM,
                C_TELEPHONE, C_FAX, C_SHIP_NAME, C_SHIP_ADDRESS, C_SHIP_CITY, C_SHIP_STATE, C_SHIP_ZIP, C_SHIP_COUNTRY })[0];
        }

        [SoapDocumentMethod(NS + "/VIRTUAL_CHECK_CCD_CREDIT", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DataSet VIRTUAL_CHECK_CCD_CREDIT(string M_ID, string M_KEY, string C_ORIGINATOR_ID, string C_EIN, string C_FIRST_NAME, string C_MIDDLE_INITIAL, string C_LAST_NAME, string C_SUFFIX,
            string C_ADDRESS, string C_CITY, string C_STATE, string C_ZIP, string C_COUNTRY, string C_EMAIL, string GUID, string T_AMT, string T_SHIPPING_AMT, string T_TAX_AMT, string T_ORDERNUM,
            string C_TELEPHONE, string C_FAX, string C_SHIP_NAME, string C_SHIP_ADDRESS, string C_SHIP_CITY, string C_SHIP_STATE, string C_SHIP_ZIP, string C_SHIP_COUNTRY) {
            return (DataSet)Invoke("VIRTUAL_CHECK_CCD_CREDIT", new object[] { M_ID, M_KEY, C_ORIGINATOR_ID, C_EIN, C_FIRST_NAME, C_MIDDLE_INITIAL, C_LAST_NAME, C_SUFFIX,
                C_ADDRESS, C_CITY, C_STATE, C_ZIP, C_COUNTRY, C_EMAIL, GUID, T_AMT, T_SHIPPING_AMT, T_TAX_AMT, T_ORDERNUM,
                C_TELEPHONE, C_FAX, C_SHIP_NAME, C_SHIP_ADDRESS, C_SHIP_CITY, C_SHIP_STATE, C_SHIP_ZIP, C_SHIP_COUNTRY })[0];
        }
    }
}

namespace CCPInterface.SageTrans {
    [WebServiceBinding(Name = "TRANSACTION_PROCESSINGSoap", Namespace = NS)]
    public class TRANSACTION_PROCESSING : SoapHttpClientProtocol {
        internal const string NS = "urn:sagegateway:TRANSACTION_PROCESSING";

        [SoapDocumentMethod(NS + "/BANKCARD_PRIOR_AUTH_SALE", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DataSet BANKCARD_PRIOR_AUTH_SALE(string M_ID, string M_KEY, string T_AMT, string T_SHIPPING_AMT, string T_TAX_AMT, string T_AUTH, string T_REFERENCE) {
            return (DataSet)Invoke("BANKCARD_PRIOR_AUTH_SALE", new object[] { M_ID, M_KEY, T_AMT, T_SHIPPING_AMT, T_TAX_AMT, T_AUTH, T_REFERENCE })[0];
        }

        [SoapDocumentMethod(NS + "/BANKCARD_CREDIT", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DataSet BANKCARD_CREDIT(string M_ID, string M_KEY, string T_AMT, string T_REFERENCE) {
            return (DataSet)Invoke("BANKCARD_CREDIT", new object[] { M_ID, M_KEY, T_AMT, T_REFERENCE })[0];
        }

        [SoapDocumentMethod(NS + "/BANKCARD_VOID", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DataSet BANKCARD_VOID(string M_ID, string M_KEY, string T_REFERENCE) {
            return (DataSet)Invoke("BANKCARD_VOID", new object[] { M_ID, M_KEY, T_REFERENCE })[0];
        }

        [SoapDocumentMethod(NS + "/VIRTUAL_CHECK_CCD_SALE", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DataSet VIRTUAL_CHECK_CCD_SALE(string M_ID, string M_KEY, string C_ORIGINATOR_ID, string C_EIN, string C_FIRST_NAME, string C_MIDDLE_INITIAL, string C_LAST_NAME, string C_SUFFIX,
            string C_ADDRESS, string C_CITY, string C_STATE, string C_ZIP, string C_COUNTRY, string C_EMAIL, string C_ROUTING_NUMBER, string C_ACCOUNT_NUMBER, string C_ACCT_TYPE,
            string T_AMT, string T_SHIPPING_AMT, string T_TAX_AMT, string T_ORDERNUM, string C_TELEPHONE, string C_FAX,
            string C_SHIP_NAME, string C_SHIP_ADDRESS, string C_SHIP_CITY, string C_SHIP_STATE, string C_SHIP_ZIP, string C_SHIP_COUNTRY) {
            return (DataSet)Invoke("VIRTUAL_CHECK_CCD_SALE", new object[] { M_ID, M_KEY, C_ORIGINATOR_ID, C_EIN, C_FIRST_NAME, C_MIDDLE_INITIAL, C_LAST_NAME, C_SUFFIX,
                C_ADDRESS, C_CITY, C_STATE, C_ZIP, C_COUNTRY, C_EMAIL, C_ROUTING_NUMBER, C_ACCOUNT_NUMBER, C_ACCT_TYPE,
                T_AMT, T_SHIPPING_AMT, T_TAX_AMT, T_ORDERNUM, C_TELEPHONE, C_FAX,
                C_SHIP_NAME, C_SHIP_ADDRESS, C_SHIP_CITY, C_SHIP_STATE, C_SHIP_ZIP, C_SHIP_COUNTRY })[0];
        }

        [SoapDocumentMethod(NS + "/VIRTUAL_CHECK_CREDIT_BY_REFERENCE", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DataSet VIRTUAL_CHECK_CREDIT_BY_REFERENCE(string M_ID, string M_KEY, string T_AMT, string T_REFERENCE) {
            return (DataSet)Invoke("VIRTUAL_CHECK_CREDIT_BY_REFERENCE", new object[] { M_ID, M_KEY, T_AMT, T_REFERENCE })[0];
        }

        [SoapDocumentMethod(NS + "/VIRTUAL_CHECK_VOID", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DataSet VIRTUAL_CHECK_VOID(string M_ID, string M_KEY, string T_REFERENCE) {
            return (DataSet)Invoke("VIRTUAL_CHECK_VOID", new object[] { M_ID, M_KEY, T_REFERENCE })[0];
        }
    }
}

namespace CCPInterface.SageReporting {
    [WebServiceBinding(Name = "VTERM_REPORTINGSoap", Namespace = NS)]
    public class VTERM_REPORTING : SoapHttpClientProtocol {
        internal const string NS = "urn:sagegateway:VTERM_REPORTING";

        [SoapDocumentMethod(NS + "/VIEW_BANKCARD_TRANSACTION_DETAIL", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DataSet VIEW_BANKCARD_TRANSACTION_DETAIL(string M_ID, string M_KEY, string T_REFERENCE) {
            return (DataSet)Invoke("VIEW_BANKCARD_TRANSACTION_DETAIL", new object[] { M_ID, M_KEY, T_REFERENCE })[0];
        }

        [SoapDocumentMethod(NS + "/VIEW_VIRTUAL_CHECK_TRANSACTION_DETAIL", RequestNamespace = NS, ResponseNamespace = NS, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DataSet VIEW_VIRTUAL_CHECK_TRANSACTION_DETAIL(string M_ID, string M_KEY, string T_REFERENCE) {
            return (DataSet)Invoke("VIEW_VIRTUAL_CHECK_TRANSACTION_DETAIL", new object[] { M_ID, M_KEY, T_REFERENCE })[0];
        }
    }
}
