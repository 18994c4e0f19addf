using System.Data.Common;

namespace CCPInterface {
    /// <summary>
    /// What a card vault system does for the Processor. Each call works on the CCObject that the
    /// vault was made with and leaves its result there.
    /// </summary>
    public interface IVaultSystem {
        void GetSettings(DbConnection con, string sCompanyID);
        bool ShowSettings(DbConnection con, string sCompanyID);
        bool EnterCard();
        bool InitialDataTransfer(string sData);
        bool DeleteCard();
        bool GetCardData();
        bool UpdateCardData();
        void ShowFullCardNumber();
        bool ProcessCardByPaymentAccountID();
        bool ProcessCardByTransactionID();
        bool ProcessCardNoAccount();
        bool AuthorizeCardByPaymentAccountID();
        bool AuthorizeCardNoAccount();
        bool CreditCardByTransactionID();
        bool CreditCardByPaymentAccountID();
        bool CreditCardNoAccount();
        bool ReverseCharge();
    }
}
