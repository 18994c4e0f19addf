namespace DG.EA.BL {
    /// <summary>A sales tax engine that TaxEngine loads by name from the coshTX assembly.</summary>
    public interface ITaxEngine {
        ITaxEngineProperties Properties { get; }
        void PropertiesLoad();
        void PropertiesSave(ITaxEngineProperties oProperties);
        /// <summary>The ShTaxCodes row that hands a transaction to this engine.</summary>
        int TaxCodeID { get; }
        bool TaxCalcDelayed { get; }
        bool TaxResultsShow { get; }
        DG.DB.currency CalcTax(CoDGInvoiceBase oInvoice);
        void CommitTax(CoDGInvoiceBase oInvoice, bool bRollback);
        void CommitTax(CoDGInvoiceBase oInvoice, string sTaxTempTransNumber, string sTaxCompanyCode, DG.DB.currency cTaxTotalAmount, DG.DB.currency cTaxTotalTax);
        void CancelTax(string sCompanyCode, string sTempTransNumber);
        string TaxCompanyCode(CoDGInvoiceBase oInvoice);
    }

    /// <summary>The stored settings of a tax engine, by name.</summary>
    public interface ITaxEngineProperties {
        bool GetBoolValue(string sName);
        void SetValue(string sName, object oValue);
    }
}
