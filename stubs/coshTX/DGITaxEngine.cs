// Stand-in for the in-house sales tax engine of the maker's tax add-in (assembly coshTX, not in
// the tree). It works the tax out for real from the company's tax set-up: the transaction's
// TaxDetails (one per tax code, authority and tax flag, with its rate and exceptions, as
// Sh_GetTaxDetails reads them) and its lines, each with a tax code, tax flag bits, taxable flag and
// exemption code.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.DB;
using DG.DB.Utils;
using DG.EA.BL;
using DG.Utils;

namespace coshTX {
    public class DGITaxEngine : ITaxEngine {
        readonly TaxEngineProperties _properties = new TaxEngineProperties("DGITaxEngine", true);

        public ITaxEngineProperties Properties => _properties;
        public void PropertiesLoad() => _properties.Load();
        public void PropertiesSave(ITaxEngineProperties oProperties) => ((TaxEngineProperties)oProperties).Save();
        public int TaxCodeID => Basic.IDNull;
        public bool TaxCalcDelayed => false;
        public bool TaxResultsShow => true;
        public string TaxCompanyCode(CoDGInvoiceBase oInvoice) => "";

        // The tax that this engine works out is kept in the transaction's own tax detail rows,
        // which its Save writes: there is nothing held elsewhere to commit or cancel.
        public void CommitTax(CoDGInvoiceBase oInvoice, bool bRollback) { }
        public void CommitTax(CoDGInvoiceBase oInvoice, string sTaxTempTransNumber, string sTaxCompanyCode, currency cTaxTotalAmount, currency cTaxTotalTax) { }
        public void CancelTax(string sCompanyCode, string sTempTransNumber) { }

        /// <summary>One taxable amount of a transaction.</summary>
        class TaxLine {
            public int TaxCodeID, TaxFlag, TaxExemptCodeID, BranchID, DivisionID, BalanceSheetGroupID;
            public bool Taxable;
            public double Quantity = 1;
            public currency Amount;
        }

        /// <summary>
        /// Each line adds its amount to the details of its tax code whose flag bits it carries: a
        /// taxable line to the taxable detail (after the item/unit exception), any other line to an
        /// exempt copy of it. Then each taxable detail takes its tax flag exception, its amount at its
        /// rate, and the invoice limit of its authority. Details that no line used are not saved.
        /// </summary>
        public currency CalcTax(CoDGInvoiceBase oInvoice) {
            CoShTaxDetails details = oInvoice.TaxDetails;
            string sModule = TaxEngine.InvoiceTaxModuleGet(oInvoice).ToString();
            details.Reset();
            var loaded = new HashSet<CoShTaxDetail>();

            foreach (TaxLine line in Lines(oInvoice)) {
                if (line.Amount == 0m) continue;
                var bases = new List<CoShTaxDetail>();
                for (int i = 0; i < details.Count; i++) {
                    CoShTaxDetail d = details[i];
                    if (d.TaxCodeID == line.TaxCodeID && d.DetailType == (int)CoVariousLists.TaxDetailType.vlTaxDetailNormal
                        && (d.TaxFlags & line.TaxFlag) != 0 && !bases.Any(b => b.TaxAuthorityID == d.TaxAuthorityID && b.TaxFlagID == d.TaxFlagID))
                        bases.Add(d);
                }
                foreach (CoShTaxDetail b in bases) {
                    CoShTaxDetail d = Target(details, b, line.Taxable, line.TaxExemptCodeID);
                    if (d.Taxable && loaded.Add(d)) LoadExceptions(d);
                    bool bPerUnit = d.Taxable && d.ItemUnitExceptionID > 0 && line.Quantity != 0;
                    d.GetItemUnitBasis(sModule, bPerUnit ? line.Quantity : 1, bPerUnit ? (currency)((double)line.Amount / line.Quantity) : line.Amount,
                        line.BranchID, line.DivisionID, line.BalanceSheetGroupID);
                }
            }

            for (int i = 0; i < details.Count; i++) {
                CoShTaxDetail d = details[i];
                d.SaveMe = d.UsedCount > 0;
                if (d.Taxable) {
                    d.GetTaxFlagBasis(sModule);
                    SetAmount(d, Numeric.RoundCurrency((currency)((double)d.CalcBasis * d.Rate)));
                }
                SetTaxed(d);
                foreach (CoShTaxDetail dist in d.Distributions) SetTaxed(dist);
            }
            ApplyInvoiceLimits(details, sModule);
            return details.TotalTax;
        }

        /// <summary>
        /// The detail of base's code, authority and flag with the line's taxable state and, when not
        /// taxable, its exemption code; an exempt copy is added when there is none.
        /// </summary>
        static CoShTaxDetail Target(CoShTaxDetails details, CoShTaxDetail b, bool bTaxable, int iTaxExemptCodeID) {
            for (int i = 0; i < details.Count; i++) {
                CoShTaxDetail d = details[i];
                if (d.TaxCodeID == b.TaxCodeID && d.TaxAuthorityID == b.TaxAuthorityID && d.TaxFlagID == b.TaxFlagID && d.DetailType == b.DetailType
                    && d.Taxable == bTaxable && (bTaxable || d.TaxExemptCodeID == iTaxExemptCodeID))
                    return d;
            }
            CoShTaxDetail copy = b.ShallowCopyOf();
            copy.Reset();
            copy.Taxable = bTaxable;
            copy.TaxExemptCodeID = bTaxable ? Basic.IDNull : iTaxExemptCodeID;
            copy.ItemUnitExceptionID = copy.TaxFlagExceptionID = copy.InvoiceExceptionID = 0;
            details.Add(copy);
            return copy;
        }

        /// <summary>The detail's item/unit and tax flag exceptions, when set up and active.</summary>
        static void LoadExceptions(CoShTaxDetail d) {
            var e = new CoShTaxException();
            if (d.ItemUnitExceptionID > 0 && Active(e, d.ItemUnitExceptionID)) d.ItemUnitException.Load(d.ItemUnitExceptionID);
            if (d.TaxFlagExceptionID > 0 && Active(e, d.TaxFlagExceptionID)) d.TaxFlagException.Load(d.TaxFlagExceptionID);
        }

        static bool Active(CoShTaxException e, int iExceptionID) {
            e.Active = false;
            e.Load(iExceptionID);
            return e.Active;
        }

        /// <summary>Sets the tax and splits it over the distributions by basis, the rounding rest to the largest.</summary>
        static void SetAmount(CoShTaxDetail d, currency cAmount) {
            d.Amount = cAmount;
            if (d.Distributions.Count == 0) return;
            currency cTotal = 0;
            int iLargest = 0;
            for (int j = 0; j < d.Distributions.Count; j++) {
                CoShTaxDetail dist = d.Distributions[j];
                dist.Amount = d.CalcBasis == 0m ? (currency)0 : Numeric.RoundCurrency((currency)((double)cAmount * (double)dist.CalcBasis / (double)d.CalcBasis));
                cTotal += dist.Amount;
                if (Math.Abs((double)dist.CalcBasis) > Math.Abs((double)d.Distributions[iLargest].CalcBasis)) iLargest = j;
            }
            d.Distributions[iLargest].Amount += cAmount - cTotal;
        }

        static void SetTaxed(CoShTaxDetail d) {
            d.Taxed = d.Taxable ? d.CalcBasis : (currency)0;
            d.NonTaxed = d.OrigBasis - d.Taxed;
        }

        /// <summary>An authority's invoice exception caps the tax of all its details together.</summary>
        static void ApplyInvoiceLimits(CoShTaxDetails details, string sModule) {
            var groups = new List<CoShTaxDetail>();
            for (int i = 0; i < details.Count; i++) groups.Add(details[i]);
            foreach (var g in groups.Where(d => d.Taxable && d.InvoiceExceptionID > 0 && d.Amount != 0m).GroupBy(d => d.TaxAuthorityID)) {
                CoShTaxDetail first = g.First();
                CoShTaxException e = first.InvoiceLimitException;
                if (!Active(e, first.InvoiceExceptionID)) continue;
                currency cTax = 0;
                foreach (CoShTaxDetail d in g) cTax += d.Amount;
                bool bAltered = false;
                currency cLimited = e.CalcInvoiceTaxLimit(sModule, cTax, string.Join(",", g.Select(d => d.TaxFlags)), ref bAltered);
                if (!bAltered) continue;
                currency cRest = cLimited;
                CoShTaxDetail[] parts = g.ToArray();
                for (int k = 0; k < parts.Length; k++) {
                    currency cPart = k == parts.Length - 1 ? cRest : Numeric.RoundCurrency((currency)((double)parts[k].Amount * (double)cLimited / (double)cTax));
                    cRest -= cPart;
                    SetAmount(parts[k], cPart);
                }
            }
        }

        #region The lines of each kind of transaction
        IEnumerable<TaxLine> Lines(CoDGInvoiceBase oInvoice) {
            var def = new CoShTaxDetail();
            switch (oInvoice) {
                case CoARInvoice ar:
                    for (int i = 0; i < ar.Details.Count; i++)
                        yield return ItemLine(ar.Details[i], ar.TaxCodeID, ar.Details[i].Taxable, ar.TaxExemptCodeID, def);
                    yield return HeaderLine(ar.TaxCodeID, ar.FreightTaxFlag, ar.Taxable, ar.TaxExemptCodeID, ar.Freight, ar.BranchID, def);
                    break;
                case CoSOOrder so:
                    for (int i = 0; i < so.Details.Count; i++)
                        yield return ItemLine(so.Details[i], so.TaxCodeID, so.Taxable, so.TaxExemptCodeID, def);
                    yield return HeaderLine(so.TaxCodeID, so.FreightTaxFlag, so.Taxable, so.TaxExemptCodeID, so.Freight, so.BranchID, def);
                    break;
                case CoSOQuote q:
                    for (int i = 0; i < q.Details.Count; i++)
                        yield return ItemLine(q.Details[i], q.TaxCodeID, q.Taxable, q.TaxExemptCodeID, def);
                    yield return HeaderLine(q.TaxCodeID, q.FreightTaxFlag, q.Taxable, q.TaxExemptCodeID, q.Freight, q.BranchID, def);
                    break;
                case CoSOFulfill f:
                    for (int s = 0; s < f.ShipTos.Count; s++) {
                        CoSOFulfillShipTo st = f.ShipTos[s];
                        for (int i = 0; i < st.FulfillDetails.Count; i++)
                            yield return ItemLine(st.FulfillDetails[i], st.TaxCodeID, st.Taxable, st.TaxExemptCodeID, def);
                        yield return HeaderLine(st.TaxCodeID, st.FreightTaxFlag, st.Taxable, st.TaxExemptCodeID, st.Freight, st.BranchID, def);
                    }
                    break;
                case CoAPVoucher v:
                    for (int i = 0; i < v.Details.Count; i++) {
                        CoAPVoucherDetail d = v.Details[i];
                        yield return Line(d.TaxCodeID > 0 ? d.TaxCodeID : v.TaxCodeID, d.TaxFlag, d.Taxable, d.TaxExemptCodeID != Basic.IDNull ? d.TaxExemptCodeID : v.TaxExemptCodeID,
                            1, d.Amount, d.BranchID, d.DivisionID, d.BalanceSheetGroupID, def);
                    }
                    break;
                case CoSCQReport r:
                    // As the report's subtotal: billed materials, and labor, travel and misc unless
                    // the service agreement bills for services.
                    for (int i = 0; i < r.Materials.Count; i++) {
                        CoSCQReportMaterial m = r.Materials[i];
                        if (m.Bill)
                            yield return Line(m.TaxCodeID > 0 ? m.TaxCodeID : r.TaxCodeID, m.TaxFlag, r.Taxable, r.TaxExemptCodeID, m.Quantity,
                                Numeric.RoundCurrency((currency)(m.Quantity * ((double)m.Price * (1d - m.Discount)))), r.BranchID, Basic.IDNull, Basic.IDNull, def);
                    }
                    if (!r.BSABillForServices) {
                        for (int i = 0; i < r.Labors.Count; i++)
                            yield return HeaderLine(r.TaxCodeID, r.Labors[i].TaxFlag, r.Taxable, r.TaxExemptCodeID, r.Labors[i].Amount, r.BranchID, def);
                        yield return HeaderLine(r.TaxCodeID, r.TravelTaxFlag, r.Taxable, r.TaxExemptCodeID, r.TravelAmount, r.BranchID, def);
                        yield return HeaderLine(r.TaxCodeID, r.MiscTaxFlag, r.Taxable, r.TaxExemptCodeID, r.MiscAmount, r.BranchID, def);
                    }
                    break;
                case CoSCBillingBase b:
                    for (int c = 0; c < b.Contracts.Count; c++) {
                        CoSCBillingContract bc = b.Contracts[c];
                        foreach (CoSCBillingDistributionList list in new[] { bc.BaseDistributions, bc.LeaseDistributions, bc.OverageDistributions })
                            for (int i = 0; i < list.Count; i++) {
                                CoSCBillingDistribution d = list[i];
                                yield return Line(d.TaxCodeID, d.TaxFlag, d.Taxable, d.TaxExemptCodeID, 1, d.Amount - d.DiscAmount, d.BranchID, d.DivisionID, d.BalanceSheetGroupID, def);
                            }
                        var charges = bc.MiscCharges.Cast<CoSCBillingContractMiscCharge>().ToList();
                        for (int e = 0; e < bc.Equipments.Count; e++) charges.AddRange(bc.Equipments[e].MiscCharges.Cast<CoSCBillingContractMiscCharge>());
                        foreach (CoSCBillingContractMiscCharge m in charges)
                            yield return Line(m.TaxCodeID, m.TaxFlag, m.Taxable, m.TaxExemptCodeID, 1, m.Amount, m.BranchID, m.DivisionID, m.BalanceSheetGroupID, def);
                    }
                    break;
                default:
                    throw new ApplicationException("Unknown taxed object.  Tax cannot be calculated.");
            }
        }

        static TaxLine ItemLine(CoSalesItemDetail d, int iTaxCodeID, bool bTaxable, int iTaxExemptCodeID, CoShTaxDetail def) =>
            Line(d.TaxCodeID > 0 ? d.TaxCodeID : iTaxCodeID, d.TaxFlag, bTaxable, d.TaxExemptCodeID != Basic.IDNull ? d.TaxExemptCodeID : iTaxExemptCodeID,
                d.Quantity, d.Amount, d.BranchID, d.DivisionID, d.BalanceSheetGroupID, def);

        static TaxLine HeaderLine(int iTaxCodeID, int iTaxFlag, bool bTaxable, int iTaxExemptCodeID, currency cAmount, int iBranchID, CoShTaxDetail def) =>
            Line(iTaxCodeID, iTaxFlag, bTaxable, iTaxExemptCodeID, 1, cAmount, iBranchID, Basic.IDNull, Basic.IDNull, def);

        /// <summary>A line without its own branch, division or balance sheet group takes the company's defaults.</summary>
        static TaxLine Line(int iTaxCodeID, int iTaxFlag, bool bTaxable, int iTaxExemptCodeID, double dQuantity, currency cAmount,
            int iBranchID, int iDivisionID, int iBalanceSheetGroupID, CoShTaxDetail def) => new TaxLine {
                TaxCodeID = iTaxCodeID, TaxFlag = iTaxFlag, Taxable = bTaxable, TaxExemptCodeID = iTaxExemptCodeID, Quantity = dQuantity, Amount = cAmount,
                BranchID = iBranchID > 0 ? iBranchID : def.BranchID,
                DivisionID = iDivisionID > 0 ? iDivisionID : def.DivisionID,
                BalanceSheetGroupID = iBalanceSheetGroupID > 0 ? iBalanceSheetGroupID : def.BalanceSheetGroupID
            };
        #endregion
    }
}
