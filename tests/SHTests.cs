using DG.DB;
using DG.EA.BL;
using Xunit;

namespace DG.EA.Tests {
    [Collection("Company")]
    public class SHTests {
        const int TAXABLE_FLAG_ID = 2, TAXABLE_BIT = 1;

        /// <summary>An authority at the rate that taxes the TAXABLE flag, and a tax code holding it.</summary>
        static int NewTaxCode(string sCode, double dRate) {
            CoSh sh = CoConnection.Instance.SH;
            CoShTaxAuthority a = sh.CreateTaxAuthority();
            a.TaxAuthority = sCode + "-A";
            a.Description = "Authority " + sCode;
            a.Rate = dRate;
            a.Active = true;
            a.Details.Add(new CoSHTaxAuthorityTaxFlag { TaxFlagID = TAXABLE_FLAG_ID });
            a.Save();
            CoShTaxCode code = sh.CreateTaxCode();
            code.TaxCode = sCode;
            code.Description = "Code " + sCode;
            code.Active = true;
            code.Details.Add(a);
            return code.Save();
        }

        static CoARInvoiceDetail Line(CoARInvoice inv, currency cAmount, int iTaxFlag) {
            CoARInvoiceDetail d = inv.CreateInvoiceDetail();
            d.Quantity = 1;
            d.Amount = cAmount;
            d.TaxFlag = iTaxFlag;
            d.Taxable = true;
            inv.Details.Add(d);
            return d;
        }

        [Fact]
        public void TaxOfAnInvoiceComesFromItsTaxCodesAuthorities() {
            int iCode = NewTaxCode("TX1", 0.07);
            CoARInvoice inv = CoConnection.Instance.AR.CreateInvoice();
            inv.Module = "A/R";
            inv.InvoiceType = "I";
            inv.TaxCodeID = iCode;
            Line(inv, 100, TAXABLE_BIT);
            Line(inv, 50, 0);
            inv.TaxDetails = CoConnection.Instance.SH.GetTaxDetails(iCode);
            Assert.Equal(7m, (decimal)TaxEngine.CalcTax(inv));
        }
    }
}
