/*
 * Holds one transaction's sales tax detail lines in a keyed collection that is created on first
 * use. It also keeps a separate unkeyed Cache list and two temporary values: a reference number
 * and a total amount. Totals, authority counts and void negation run over the keyed entries by
 * position, and only CopyOf touches the Cache. Reset clears the temporary values and resets each
 * entry, while Clear empties the collection. Dispose disposes each keyed entry and is also reached
 * from the finalizer.
 */
namespace DG.EA.BL
{
  using System;
  using System.Collections.Generic;

  using DG.Utils;
  using DG.Utils.LBI;
  using DG.DB;

  /// <summary>
  /// Collection class for individual sales tax details.  Indexed by string.  See CoShTaxDetail.GetKey
  /// </summary>
  public class CoShTaxDetails
  {
    #region Constants / Declarations

    private const string ME_NAME = "CoShTaxDetails";
    /// <summary>
    /// Filled only by callers through the Cache property; CopyOf deep-copies it, but no total or
    /// void step reads it.
    /// </summary>
    private List<CoShTaxDetail> _colCached = new List<CoShTaxDetail>();
    private string _sTempTransReferenceNumber = "";
    private currency _cTempTotalAmount = (currency)0;

    #endregion

    #region Constructors

    public CoShTaxDetails()
    {
    }

    ~CoShTaxDetails()
    {
      Dispose();
    }

    #endregion

    #region Collection Delegation

    public int Count
    {
      get { return _col.Count; }
    }

    public int CountAuthorities
    {
      get
      {
        // Counts runs of equal TaxAuthorityID in stored order, not distinct IDs: IDs 5,5,7,5 give
        // 3. Because iCurrAuth starts at 0, a leading entry whose ID is 0 is not counted.
        int iAuthorities = 0;
        int iCurrAuth = 0;
        for (int i = 0; i < this.Count; i++)
        {
          if (iCurrAuth != this[i].TaxAuthorityID)
          {
            iAuthorities++;
          }
          iCurrAuth = this[i].TaxAuthorityID;
        }
        return iAuthorities;
      }
    }

    public CoShTaxDetail this[int i]
    {
      get
      {
        return _col[i];
      }
    }

    public List<CoShTaxDetail> Cache
    {
      get { return _colCached; }
    }

    public currency TotalTax
    {
      get
      {
        currency ccy = (currency)0;
        for (int i = 0; i < this.Count; i++)
        {
          ccy += this[i].Amount;
        }

        return ccy;
      }
    }

    public string TempTransReferenceNumber
    {
      get { return _sTempTransReferenceNumber; }
      set { _sTempTransReferenceNumber = value; }
    }

    public void GenerateTempTransRefNumber()
    {
      // Keeps any existing number; after Reset sets it to null, the next call makes a new GUID
      // string.
      if (string.IsNullOrEmpty(_sTempTransReferenceNumber))
      {
        _sTempTransReferenceNumber = System.Guid.NewGuid().ToString();
      }
    }

    public currency TempTotalAmount
    {
      get { return _cTempTotalAmount; }
      set { _cTempTotalAmount = value; }
    }

    public void SetForVoid()
    {
      // Flips the sign of Amount, Taxed and NonTaxed on each entry and each of its distributions,
      // so calling it twice restores the original values.
      for (int i = 0; i < this.Count; i++)
      {
        this[i].Amount = -this[i].Amount;
        this[i].Taxed = -this[i].Taxed;
        this[i].NonTaxed = -this[i].NonTaxed;
        for (int j = 0; j < this[i].Distributions.Count; j++)
        {
          this[i].Distributions[j].Amount = -this[i].Distributions[j].Amount;
          this[i].Distributions[j].Taxed = -this[i].Distributions[j].Taxed;
          this[i].Distributions[j].NonTaxed = -this[i].Distributions[j].NonTaxed;
        }
      }
    }

    public void Reset()
    {
      _sTempTransReferenceNumber = null;
      _cTempTotalAmount = (currency)0;

      for (int i = 0; i < Count; i++)
      {
        this[i].Reset();
      }
    }
    /// <summary>
    /// Indexing collection by unique string.
    /// </summary>
    public CoShTaxDetail this[string sKey]
    {
      get { return _col.get_ItemByKey(sKey); }
    }

    public bool ContainsKey(string sKey)
    {
      return _col.ContainsKey(sKey);
    }

    public void ChangeKey(string sOldKey, string sNewKey)
    {
      _col.ChangeKey(sOldKey, sNewKey);
    }

    public int Add(CoShTaxDetail detail)
    {
      // Keys the entry by its own GetKey; the return value is the count after adding.
      return Add(detail, detail.GetKey);
    }

    public int Add(CoShTaxDetail detail, string lIndex)
    {
      _col.Add(detail, lIndex);
      return _col.Count;
    }

    public void Remove(string sKey)
    {
      _col.Remove(sKey);
    }

    public void Remove(int i)
    {
      _col.Remove(i);
    }

    public void Clear()
    {
      _col.Clear();
    }

    #endregion

    public CoShTaxDetails CopyOf()
    {
      // Entries are re-keyed by GetKey, so one added under a custom key or moved by ChangeKey gets
      // its GetKey key in the copy; the temporary reference number and total are not carried over.
      CoShTaxDetails rval = new CoShTaxDetails();
      CoShTaxDetail detail = null;

      for (int i = 0; i < Count; i++)
      {
        detail = this[i].CopyOf();
        rval.Add(detail, detail.GetKey);
      }
      for (int i = 0; i < Cache.Count; i++)
      {
        rval.Cache.Add(Cache[i].CopyOf());
      }
      detail = null;
      return rval;
    }

    #region Internal Collections

    private CoCollection<CoShTaxDetail> _m_col = null;

    /// <summary>
    /// Collection delegation is a compromise between COM concerns and internal BL objects.  New internal BL objects should derive from CoCollection instead.
    /// </summary>
    private CoCollection<CoShTaxDetail> _col
    {
      get
      {
        if (_m_col == null)
        {
          _m_col = new CoCollection<CoShTaxDetail>();
          _m_col.EnableKeyedAccess();
        }
        return _m_col;
      }
      // Setting null makes the next read build a new empty keyed collection.
      set { _m_col = value; }
    }

    #endregion

    public void Dispose()
    {
      if (_col != null)
      {
        for (int i = 0; i < _col.Count; i++)
        {
          _col[i].Dispose();
        }
      }

      // Stops the finalizer from running Dispose again after an explicit call.
      GC.SuppressFinalize(this);
    }
  }
}
