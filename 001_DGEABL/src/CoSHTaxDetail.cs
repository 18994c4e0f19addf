/*
 * Accumulates the tax basis for one tax detail and splits it across branch and division
 * distributions. GetItemUnitBasis is called once per line: it adds the line amount to OrigBasis
 * and, for taxable details, to CalcBasis, either directly or through the item-unit exception. It
 * adds the same amounts to a child detail for the line's branch and division pair. GetTaxFlagBasis
 * then reads those accumulated totals, applies the tax-flag exception to the whole CalcBasis and
 * rescales every distribution to match. Reset clears the accumulators so the object can be reused,
 * and GetKey and GetPartionKey build grouping keys from its ID fields.
 */
using System;
using System.Collections.Generic;
using DG.DB;
using DG.DB.Utils;
using DG.EA.BL;
using DG.Utils;
using DG.Utils.Obsolete.Conversion;
using DG.Environment;
using DG.Exceptions;
using DG.Resources;


#nullable disable
namespace DG.EA.BL
{
  public class CoShTaxDetail : ICoCollectable
  {
    private const string ME_NAME = "CoShTaxDetail";
    public double Rate { get; set; }

    public DG.DB.currency Amount;
    public DG.DB.currency CalcBasis;
    public DG.DB.currency NRAmount;
    public DG.DB.currency NonTaxed;
    public DG.DB.currency OrigBasis;
    public DG.DB.currency Taxed = (DG.DB.currency)0;
    public bool Exceptions;
    public bool SaveMe;
    /// <summary>
    /// Child details, at most one per branch and division pair, created and filled by
    /// GetItemUnitBasis and rescaled by GetTaxFlagBasis.
    /// </summary>
    public CoCollection<CoShTaxDetail> Distributions = new CoCollection<CoShTaxDetail>();
    public int InvoiceExceptionID;
    public int ItemUnitExceptionID;
    public int TaxFlagExceptionID;
    public int TaxFlags;
    public int UsedCount;
    public string TaxAuthorityDescription;
    public bool Taxable = true;
    public int BalanceSheetGroupID = Basic.IDNull;
    public int BranchID = Basic.IDNull;
    public int DetailType = 1;
    /// <summary>
    /// Set by GetTaxFlagBasis to the index of the distribution with the largest absolute CalcBasis,
    /// which receives any rounding remainder.
    /// </summary>
    public int DistributionIndexWithLargestAmount = Consts.INDEX_INVALID;
    public int DivisionID = Basic.IDNull;
    public int LiabilityGLID = Basic.IDNull;
    public int TaxAuthorityID = Basic.IDNull;
    public int TaxCodeID = Basic.IDNull;
    public int TaxConsumptionTypeID = 1;
    public int TaxExemptCodeID = Basic.IDNull;
    public int TaxFlagID = Basic.IDNull;
    public int VatInputLiabilityGLID = Basic.IDNull;
    public string TaxFlagCode = string.Empty;
    private CoShTaxException _objInvoiceLimitException;
    private CoShTaxException _objItemUnitException;
    private CoShTaxException _objTaxFlagException;

    public CoShTaxException InvoiceLimitException
    {
      // Unlike the other two exception getters, this one does not set Exceptions when it creates
      // the object.
      get
      {
        if (this._objInvoiceLimitException == null)
          this._objInvoiceLimitException = new CoShTaxException();
        return this._objInvoiceLimitException;
      }
    }

    public CoShTaxException ItemUnitException
    {
      get
      {
        // Reading this property creates the exception object, and from then on GetItemUnitBasis
        // routes basis calculations through it, because that method tests the backing field.
        if (this._objItemUnitException == null)
        {
          this._objItemUnitException = new CoShTaxException();
          this.Exceptions = true;
        }
        return this._objItemUnitException;
      }
    }

    public CoShTaxException TaxFlagException
    {
      get
      {
        if (this._objTaxFlagException == null)
        {
          this._objTaxFlagException = new CoShTaxException();
          this.Exceptions = true;
        }
        return this._objTaxFlagException;
      }
    }

    /// <summary>
    /// Defaults come from CoConnection.Instance, so a connection instance must exist. Child
    /// distributions built in GetItemUnitBasis also pass through here before their branch, division
    /// and group are overwritten.
    /// </summary>
    public CoShTaxDetail()
    {
      this.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.MainBalanceSheetGroupID;
      this.DivisionID = CoConnection.Instance.GL.Divisions.MainDivisionID;
      this.BranchID = CoConnection.Instance.GL.Branches.DefaultBranchID;
      this.SaveMe = true;
    }

    /// <summary>
    /// Clears only the accumulators and the distribution list. The ID fields, exception objects,
    /// exception IDs and DistributionIndexWithLargestAmount keep their values.
    /// </summary>
    public void Reset()
    {
      this.OrigBasis = (DG.DB.currency) 0;
      this.CalcBasis = (DG.DB.currency) 0;
      this.Taxed = (DG.DB.currency) 0;
      this.NonTaxed = (DG.DB.currency) 0;
      this.Amount = (DG.DB.currency) 0;
      this.UsedCount = 0;
      this.Distributions.Clear();
    }

    public void GetItemUnitBasis(
      string strModule,
      double dQuantity,
      DG.DB.currency cLineBasis,
      int iBranchID,
      int iDivisionID,
      int iBalanceSheetGroupID)
    {
      // The line amount is the unit basis times the quantity; for example, 2.50 × 4 adds 10.00 to
      // OrigBasis.
      double dAmount1 = (double) (DG.DB.currency) ((double) cLineBasis * dQuantity);
      double dAmount2 = 0.0;
      this.OrigBasis += (DG.DB.currency) dAmount1;
      ++this.UsedCount;
      // For a non-taxable detail, or when DetailType is 2, dAmount2 stays 0. Its distributions
      // then gain OrigBasis but no CalcBasis.
      if (this.Taxable && this.DetailType != 2)
      {
        bool bException = false;
        // With no item-unit exception object, the calculated basis equals the line amount.
        // Otherwise the exception computes it, and when it reports an exception its ExceptionID is
        // recorded.
        dAmount2 = this._objItemUnitException == null ? (double) (DG.DB.currency) ((double) cLineBasis * dQuantity) : (double) this._objItemUnitException.CalcItemUnitBasis(this.TaxFlags, strModule, dQuantity, cLineBasis, this.Rate, ref bException);
        if (bException)
          this.ItemUnitExceptionID = this._objItemUnitException.ExceptionID;
        this.CalcBasis += (DG.DB.currency) dAmount2;
      }
      // Without both a branch and a division no distribution is tracked, but the totals above are
      // already updated.
      if (iBranchID == Basic.IDNull || iDivisionID == Basic.IDNull)
        return;
      int index1 = Consts.INDEX_INVALID;
      // The match uses only branch and division. The balance sheet group kept for a pair is the
      // one passed with its first line.
      for (int index2 = 0; index2 < this.Distributions.Count; ++index2)
      {
        if (this.Distributions[index2].BranchID == iBranchID && this.Distributions[index2].DivisionID == iDivisionID)
        {
          index1 = index2;
          break;
        }
      }
      CoShTaxDetail coShTaxDetail;
      if (index1 != Consts.INDEX_INVALID)
      {
        coShTaxDetail = this.Distributions[index1];
      }
      else
      {
        coShTaxDetail = new CoShTaxDetail();
        coShTaxDetail.BranchID = iBranchID;
        coShTaxDetail.DivisionID = iDivisionID;
        coShTaxDetail.BalanceSheetGroupID = iBalanceSheetGroupID;
        coShTaxDetail.DetailType = this.DetailType;
        this.Distributions.Add(coShTaxDetail);
      }
      coShTaxDetail.OrigBasis += (DG.DB.currency) dAmount1;
      coShTaxDetail.CalcBasis += (DG.DB.currency) dAmount2;
    }

    /// <summary>
    /// Must run after all GetItemUnitBasis calls, since it rescales the accumulated CalcBasis and
    /// distributions. lExceptionBasis1 keeps the basis from before the exception so each share can
    /// be scaled by the ratio of new to old.
    /// </summary>
    public void GetTaxFlagBasis(string strModule)
    {
      bool bException = false;
      DG.DB.currency lExceptionBasis1 = (DG.DB.currency) 0;
      DG.DB.currency currency1 = (DG.DB.currency) 0;
      DG.DB.currency lExceptionBasis2 = (DG.DB.currency) 0;
      this.DistributionIndexWithLargestAmount = Consts.INDEX_INVALID;
      if (this._objTaxFlagException == null)
        return;
      lExceptionBasis1 = this.CalcBasis;
      this.CalcBasis = this._objTaxFlagException.CalcTaxFlagBasis(this.TaxFlags, strModule, this.CalcBasis, this.Rate, ref bException);
      if (!bException)
        return;
      this.TaxFlagExceptionID = this._objTaxFlagException.ExceptionID;
      // Rescaling needs at least one distribution and a nonzero old basis, which is the divisor
      // below.
      if (this.Distributions.Count <= 0 || lExceptionBasis1 == (DG.DB.currency) 0)
        return;
      for (int index = 0; index < this.Distributions.Count; ++index)
      {
        // Each share is scaled by new/old and rounded, and currency1 sums the rounded shares. For
        // example, with an old basis of 3.00, a new basis of 1.00 and three shares of 1.00, each
        // becomes 0.33 and the sum is 0.99.
        currency1 += Numeric.RoundCurrency((DG.DB.currency) ((double) this.Distributions[index].CalcBasis * ((double) this.CalcBasis / (double) lExceptionBasis1)));
        this.Distributions[index].CalcBasis = Numeric.RoundCurrency((DG.DB.currency) ((double) this.Distributions[index].CalcBasis * ((double) this.CalcBasis / (double) lExceptionBasis1)));
        // The strict comparison keeps the earliest index on ties, so in the example index 0 is
        // chosen.
        if (Math.Abs((double) lExceptionBasis2) < Math.Abs((double) this.Distributions[index].CalcBasis))
        {
          this.DistributionIndexWithLargestAmount = index;
          lExceptionBasis2 = this.Distributions[index].CalcBasis;
        }
      }
      // When every rescaled share is zero, no index was picked, so index 0 takes the remainder.
      if (this.DistributionIndexWithLargestAmount == Consts.INDEX_INVALID)
        this.DistributionIndexWithLargestAmount = 0;
      // The remainder makes the distributions add up exactly to CalcBasis; in the example 0.01
      // goes to index 0, which gives 0.34, 0.33 and 0.33.
      if (!(this.CalcBasis != currency1))
        return;
      this.Distributions[this.DistributionIndexWithLargestAmount].CalcBasis += this.CalcBasis - currency1;
    }

    public void ResetBasises() => this.Reset();

    [Obsolete("TechDebt: This method does not copy all value members or any of the reference members")]
    public CoShTaxDetail CopyOf() => new CoShTaxDetail()
    {
      Rate = this.Rate,
      Amount = this.Amount,
      BalanceSheetGroupID = this.BalanceSheetGroupID,
      BranchID = this.BranchID,
      DetailType = this.DetailType,
      DivisionID = this.DivisionID,
      InvoiceExceptionID = this.InvoiceExceptionID,
      ItemUnitExceptionID = this.ItemUnitExceptionID,
      LiabilityGLID = this.LiabilityGLID,
      NonTaxed = this.NonTaxed,
      TaxAuthorityDescription = this.TaxAuthorityDescription,
      TaxAuthorityID = this.TaxAuthorityID,
      TaxCodeID = this.TaxCodeID,
      TaxConsumptionTypeID = this.TaxConsumptionTypeID,
      TaxExemptCodeID = this.TaxExemptCodeID,
      TaxFlagCode = this.TaxFlagCode,
      TaxFlagExceptionID = this.TaxFlagExceptionID,
      TaxFlagID = this.TaxFlagID,
      TaxFlags = this.TaxFlags,
      Taxable = this.Taxable,
      Taxed = this.Taxed,
      VatInputLiabilityGLID = this.VatInputLiabilityGLID
    };

    /// <summary>
    /// MemberwiseClone copies every field, including the accumulators and the Exceptions flag. The
    /// copy then gets its own empty distribution list and no exception objects, so its getters
    /// create fresh ones.
    /// </summary>
    public CoShTaxDetail ShallowCopyOf()
    {
      CoShTaxDetail coShTaxDetail = (CoShTaxDetail) this.MemberwiseClone();
      coShTaxDetail.Distributions = new CoCollection<CoShTaxDetail>();
      coShTaxDetail._objInvoiceLimitException = (CoShTaxException) null;
      coShTaxDetail._objItemUnitException = (CoShTaxException) null;
      coShTaxDetail._objTaxFlagException = (CoShTaxException) null;
      return coShTaxDetail;
    }

    /// <summary>
    /// The branch is appended only when the DGI tax engine's "Enabled" property is false. For
    /// example, code 5, authority 7, flag 3, flags 4, type 1, taxable, exemption 9 gives
    /// "5-7-3-4-1-1-9", plus "-2" for branch 2 in that case.
    /// </summary>
    public string GetKey
    {
      get
      {
        string str = string.Empty;
        if (!TaxEngine.EngineGet(TaxEngine.TaxEngines.DGI).Properties.GetBoolValue("Enabled"))
          str = "-" + this.BranchID.ToString();
        return this.TaxCodeID.ToString() + "-" + this.TaxAuthorityID.ToString() + "-" + this.TaxFlagID.ToString() + "-" + this.TaxFlags.ToString() + "-" + this.DetailType.ToString() + "-" + (this.Taxable ? "1" : "0") + "-" + this.TaxExemptCodeID.ToString() + str;
      }
    }

    /// <summary>
    /// This key leads with the authority and includes division and balance sheet group, but not the
    /// tax flag, the flag mask or DetailType.
    /// </summary>
    public string GetPartionKey()
    {
      return string.Join("-", (IEnumerable<string>) new System.Collections.Generic.List<string>()
      {
        this.TaxAuthorityID.ToString(),
        this.TaxCodeID.ToString(),
        this.BranchID.ToString(),
        this.DivisionID.ToString(),
        this.BalanceSheetGroupID.ToString(),
        this.Taxable ? "1" : "0",
        this.TaxExemptCodeID.ToString()
      });
    }

    /// <summary>
    /// Only drops the three exception objects; the distributions and accumulated amounts stay.
    /// </summary>
    public void Dispose()
    {
      this._objItemUnitException = (CoShTaxException) null;
      this._objTaxFlagException = (CoShTaxException) null;
      this._objInvoiceLimitException = (CoShTaxException) null;
    }

    ~CoShTaxDetail()
    {
    }
  }
}
