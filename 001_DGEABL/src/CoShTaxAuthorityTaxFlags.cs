/*
 * Keeps an authority's tax flag rows in memory. Load replaces the contents with the stored rows
 * joined to SHTaxFlags for their names. Add stamps each row's TaxFlag bit from the client registry
 * cache, and Remove only marks rows deleted so that Save can delete them later.
 * ManageNoneDefaultTaxFlag keeps a TaxFlagID 1 "NONE" row active only while no other undeleted row
 * remains.
 */
using DG.DB;
using DG.DB.Utils;
using DG.EA.BL;
using DG.Utils;
using System.Runtime.InteropServices;


#nullable disable
namespace DG.EA.BL
{
  [ProgId("CoSHTaxAuthorityTaxFlags_NET.CoSHTaxAuthorityTaxFlags")]
  public class CoSHTaxAuthorityTaxFlags
  {
    private const string ME_NAME = "CoSHTaxAuthorityTaxFlags";
    private CoCollection<CoSHTaxAuthorityTaxFlag> _m_col;
    private bool DoesItContainNoneFlag;

    /// <summary>
    /// The list is created on first use, so Count and the indexer work before any Load.
    /// </summary>
    private CoCollection<CoSHTaxAuthorityTaxFlag> _col
    {
      get
      {
        if (this._m_col == null)
          this._m_col = new CoCollection<CoSHTaxAuthorityTaxFlag>();
        return this._m_col;
      }
      set => this._m_col = value;
    }

    public int Count => this._col.Count;

    public CoSHTaxAuthorityTaxFlag this[int i] => this._col[i];

    /// <summary>
    /// The TaxFlag value of the added row is replaced by the cached bit value for its TaxFlagID,
    /// including values read by Load. Returns the new index.
    /// </summary>
    public int Add(CoSHTaxAuthorityTaxFlag detail)
    {
      this._col.Add(detail);
      int count = this._col.Count - 1;
      this[count].TaxFlag = CoDBUtilities.ClientRegistry.TaxFlagsCache.GetBitValue(this[count].TaxFlagID);
      return count;
    }

    /// <summary>
    /// Only marks the row, so Count and indexes stay the same until the next Load.
    /// </summary>
    public void Remove(int i) => this[i].Deleted = true;

    public void Clear() => this._col.Clear();

    /// <summary>
    /// Returns true for the first row with a matching ID, deleted or not. A deleted match is
    /// undeleted, and bUndelete reports that.
    /// </summary>
    public bool TaxFlagExists(int iTaxFlagID, ref bool bUndelete)
    {
      bool flag = false;
      bUndelete = false;
      for (int index = 0; index < this.Count; ++index)
      {
        if (iTaxFlagID == this[index].TaxFlagID)
        {
          if (this[index].Deleted)
          {
            this[index].Deleted = false;
            bUndelete = true;
          }
          return true;
        }
      }
      return flag;
    }

    public bool TaxFlagExists(int iTaxFlagID)
    {
      bool bUndelete = false;
      return this.TaxFlagExists(iTaxFlagID, ref bUndelete);
    }

    /// <summary>
    /// Clears first, so repeated loads do not duplicate rows. Every row read passes through Add.
    /// </summary>
    public void Load(int TaxAuthorityID)
    {
      Results results = (Results) null;
      this.Clear();
      string str2 = "SELECT tf.*,TaxFlagName = f.TaxFlag FROM SHTaxAuthorityTaxFlags tf INNER JOIN SHTaxFlags f ON f.TaxFlagID = tf.TaxFlagID WHERE TaxAuthorityID = " + TaxAuthorityID.ToString();
      if (Connection.GetResults(str2, out results))
      {
        for (; results.HasMoreRecords(); results.MoveNext())
        {
          CoSHTaxAuthorityTaxFlag detail = new CoSHTaxAuthorityTaxFlag();
          detail.AuthorityTaxFlagID = results.FieldValueInt("AuthorityTaxFlagID");
          detail.TaxAuthorityID = TaxAuthorityID;
          detail.OverRideRate = results.NZFieldValueDouble("OverRideRate");
          detail.RateType = results.NZFieldValueInt("RateType");
          detail.TaxFlagID = results.FieldValueInt("TaxFlagID");
          detail.TaxFlag = results.FieldValueInt("TaxFlag");
          detail.TaxFlagName = results.FieldValueString("TaxFlagName");
          detail.ItemUnitExceptionID = results.NZFieldValueInt("ItemUnitExceptionID");
          detail.TaxFlagExceptionID = results.NZFieldValueInt("TaxFlagExceptionID");
          this.Add(detail);
        }
      }
      Connection.CloseResults(results);
    }

    /// <summary>
    /// With no undeleted row other than NONE, a NONE row is added or revived; otherwise an existing
    /// NONE row is marked deleted.
    /// </summary>
    public void ManageNoneDefaultTaxFlag(int taxAuthorityID)
    {
      if (!this.DoesContainAvailableItems())
      {
        this.AddNoneTaxFlag(taxAuthorityID);
      }
      else
      {
        this.RemoveNoneTaxFlag();
      }
    }

    /// <summary>
    /// Marks only the first row with TaxFlagID 1.
    /// </summary>
    private void RemoveNoneTaxFlag()
    {
      bool flag = false;
      for (int index = 0; !flag && index < this._col.Count; ++index)
      {
        if (this._col[index].TaxFlagID == 1)
        {
          this.Remove(index);
          flag = true;
        }
      }
    }

    private void AddNoneTaxFlag(int taxAuthorityID)
    {
      // If a NONE entry already exists, even a soft-deleted one, it is undeleted and no second entry is added.
      if (this.DoesItContainNoneFlag)
      {
        this.TaxFlagExists(1);
        return;
      }
      // The TaxFlag of 0 given here is replaced by Add with the cached bit value for TaxFlagID 1.
      this.Add(new CoSHTaxAuthorityTaxFlag()
      {
        Deleted = false,
        ItemUnitExceptionID = 0,
        OverRideRate = 0.0,
        RateType = 0,
        TaxAuthorityID = taxAuthorityID,
        TaxFlag = 0,
        TaxFlagExceptionID = 0,
        TaxFlagID = 1,
        TaxFlagName = "NONE"
      });
    }

    /// <summary>
    /// Returns true as soon as an undeleted row other than NONE is found. As a side effect it
    /// records in DoesItContainNoneFlag whether a NONE row was seen, which AddNoneTaxFlag reads.
    /// For example, a deleted NONE row plus a deleted flag 3 row returns false with the flag set,
    /// so the NONE row is revived.
    /// </summary>
    private bool DoesContainAvailableItems()
    {
      bool flag = false;
      this.DoesItContainNoneFlag = false;
      for (int index = 0; !flag && index < this._col.Count; ++index)
      {
        if (this._col[index].TaxFlagID == 1)
          this.DoesItContainNoneFlag = true;
        else
          flag = !this._col[index].Deleted;
      }
      return flag;
    }
  }
}
