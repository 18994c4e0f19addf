using System;
using DG.DB;
using DG.EA.BL;
using DG.Exceptions;
using Xunit;

namespace DG.EA.Tests {
    [Collection("Company")]
    public class SHTests {
        const int TAXABLE_FLAG_ID = 2, TAXABLE_BIT = 1;

        /// <summary>A tax code holding one authority at the rate that taxes the TAXABLE flag.</summary>
        static int NewTaxCode(string sCode, double dRate, CoSHTaxAuthorityTaxFlag flag = null, int iInvoiceExceptionID = 0) {
            CoSh sh = CoConnection.Instance.SH;
            CoShTaxAuthority a = sh.CreateTaxAuthority();
            a.TaxAuthority = sCode + "-A";
            a.Description = "Authority " + sCode;
            a.Rate = dRate;
            a.Active = true;
            a.InvoiceExceptionID = iInvoiceExceptionID;
            flag = flag ?? new CoSHTaxAuthorityTaxFlag();
            flag.TaxFlagID = TAXABLE_FLAG_ID;
            a.Details.Add(flag);
            a.Save();
            CoShTaxCode code = sh.CreateTaxCode();
            code.TaxCode = sCode;
            code.Description = "Code " + sCode;
            code.Active = true;
            code.Details.Add(a);
            return code.Save();
        }

        static CoARInvoice Invoice(int iTaxCodeID) {
            CoARInvoice inv = CoConnection.Instance.AR.CreateInvoice();
            inv.Module = "A/R";
            inv.InvoiceType = "I";
            inv.TaxCodeID = iTaxCodeID;
            return inv;
        }

        static CoARInvoiceDetail Line(CoARInvoice inv, double dQuantity, currency cAmount, int iTaxFlag = TAXABLE_BIT) {
            CoARInvoiceDetail d = inv.CreateInvoiceDetail();
            d.Quantity = dQuantity;
            d.Amount = cAmount;
            d.TaxFlag = iTaxFlag;
            d.Taxable = true;
            inv.Details.Add(d);
            return d;
        }

        static decimal CalcTax(CoARInvoice inv) {
            inv.TaxDetails = CoConnection.Instance.SH.GetTaxDetailsForMultipleTaxCodes(inv.GetTaxCodeIDString());
            return (decimal)TaxEngine.CalcTax(inv);
        }

        static int NewException(string sCode, int iLimitType, double dLimit, double dBegin, double dEnd) =>
            new CoShTaxException {
                ExceptionCode = sCode, ExceptionDescription = sCode, LimitType = iLimitType, TaxLimit = dLimit,
                BasisRangeBegin = dBegin, BasisRangeEnd = dEnd, Active = true
            }.Save();

        [Fact]
        public void TaxOfAnInvoiceComesFromItsTaxCodesAuthorities() {
            CoARInvoice inv = Invoice(NewTaxCode("TX1", 0.07));
            Line(inv, 1, 100);
            Line(inv, 1, 50, 0);
            Assert.Equal(7m, CalcTax(inv));
        }

        [Fact]
        public void OverrideRatesLineCodesAndExemptLines() {
            // A rate-type override multiplies the authority's rate (0.5 x 8% = 4%); a line may carry
            // its own code; an exempt line is kept untaxed under its exemption code.
            int iHalf = NewTaxCode("TX2", 0.08, new CoSHTaxAuthorityTaxFlag { OverRideRate = 0.5, RateType = (int)CoVariousLists.OverrideRateType.vlTaxRateTypeRate });
            int iFull = NewTaxCode("TX3", 0.10);
            int iExempt = new CoSHTaxExemptCode { TaxExemptCode = "RESALE", Description = "Resale" }.Save();
            CoARInvoice inv = Invoice(iHalf);
            Line(inv, 1, 100);
            Line(inv, 1, 20).TaxCodeID = iFull;
            CoARInvoiceDetail exempt = Line(inv, 1, 300);
            exempt.Taxable = false;
            exempt.TaxExemptCodeID = iExempt;
            Assert.Equal(6m, CalcTax(inv));
            CoShTaxDetail untaxed = null;
            for (int i = 0; i < inv.TaxDetails.Count; i++)
                if (!inv.TaxDetails[i].Taxable) untaxed = inv.TaxDetails[i];
            Assert.Equal(iExempt, untaxed.TaxExemptCodeID);
            Assert.Equal(300m, (decimal)untaxed.NonTaxed);
            Assert.Equal(0m, (decimal)untaxed.Amount);
        }

        [Fact]
        public void TaxExceptionsLimitTheBasisAndTheInvoiceTax() {
            // Item/unit range 0-100: two units at 150 are taxed on 200. Invoice limit 5: the 7% of
            // 200 (14) is capped at 5.
            int iUnit = NewException("UNIT100", 2, 0, 0, 100);
            CoARInvoice inv = Invoice(NewTaxCode("TX4", 0.07, new CoSHTaxAuthorityTaxFlag { ItemUnitExceptionID = iUnit }));
            Line(inv, 2, 300);
            Assert.Equal(14m, CalcTax(inv));
            inv = Invoice(NewTaxCode("TX5", 0.07, new CoSHTaxAuthorityTaxFlag { ItemUnitExceptionID = iUnit }, NewException("INV5", 1, 5, 0, 0)));
            Line(inv, 2, 300);
            Assert.Equal(5m, CalcTax(inv));
        }

        [Fact]
        public void WithEveryEngineDisabledTaxCannotBeCalculated() {
            CoARInvoice inv = Invoice(NewTaxCode("TX6", 0.07));
            Line(inv, 1, 100);
            inv.TaxDetails = CoConnection.Instance.SH.GetTaxDetails(inv.TaxCodeID);
            ITaxEngine dgi = TaxEngine.EngineGet(TaxEngine.TaxEngines.DGI);
            try {
                TaxEngine.DisableAllEngines();
                TaxEngine.ResetEngines();
                Assert.True(TaxEngine.AllEnginesDisabled);
                Assert.Throws<InformationalException>(() => TaxEngine.CalcTax(inv));
            } finally {
                dgi.Properties.SetValue("Enabled", true);
                dgi.PropertiesSave(dgi.Properties);
                TaxEngine.ResetEngines();
            }
            Assert.True(TaxEngine.IsDGITaxEngineEnabled());
        }
    }
}
