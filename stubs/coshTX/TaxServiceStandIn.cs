// Stand-in for the outside sales tax services of the maker's tax add-in (coshTX): AvaTaxEngine
// and CommonTaxEngine speak to signed-in, billed tax services that can't be had here. They answer
// "not enabled" and do no tax work, so TaxEngine always picks the in-house DGITaxEngine.
using DG.DB;
using DG.DB.Utils;
using DG.EA.BL;
using DG.Exceptions;

namespace coshTX {
    public abstract class TaxServiceStandIn : ITaxEngine, ITaxEngineProperties {
        public ITaxEngineProperties Properties => this;
        public bool GetBoolValue(string sName) => false;
        public void SetValue(string sName, object oValue) { }
        public void PropertiesLoad() { }
        public void PropertiesSave(ITaxEngineProperties oProperties) { }
        public int TaxCodeID => Basic.IDNull;
        public bool TaxCalcDelayed => true;
        public bool TaxResultsShow => false;
        public string TaxCompanyCode(CoDGInvoiceBase oInvoice) => "";
        public currency CalcTax(CoDGInvoiceBase oInvoice) => throw NotEnabled();
        public void CommitTax(CoDGInvoiceBase oInvoice, bool bRollback) => throw NotEnabled();
        public void CommitTax(CoDGInvoiceBase oInvoice, string sTaxTempTransNumber, string sTaxCompanyCode, currency cTaxTotalAmount, currency cTaxTotalTax) => throw NotEnabled();
        public void CancelTax(string sCompanyCode, string sTempTransNumber) => throw NotEnabled();

        InformationalException NotEnabled() => new InformationalException("The outside tax service " + GetType().Name + " is not enabled.");
    }

    public class AvaTaxEngine : TaxServiceStandIn { }

    public class CommonTaxEngine : TaxServiceStandIn { }
}
