/*
 * Keeps a customer's charge accounts in memory. Load replaces the active list with that customer's
 * rows, sorted by name, and callers then read, add or remove items through the indexer, Add and
 * Remove. Removed items move to a second list instead of being dropped, so they stay reachable
 * through CountDeleted and ItemDeleted. Create only builds a detached account with its destination
 * type set, and the caller must pass it to Add to include it.
 */
using System;
using DG.DB;
using DG.Utils;
using System.Runtime.InteropServices;
namespace DG.EA.BL
{
  [ProgId("CoARChargeAccounts_NET.CoARChargeAccounts")]
  public class CoARChargeAccounts
  {
    private const string ME_NAME = "CoARChargeAccounts";
    private CoCollection<CoARChargeAccount> _m_col;
    private CoCollection<CoARChargeAccount> _m_colDeleted;

    /// <summary>
    /// Both list properties create an empty collection on first read, so Count and CountDeleted
    /// return 0 before Load instead of failing.
    /// </summary>
    private CoCollection<CoARChargeAccount> _col
    {
      get
      {
        if (_m_col == null)
        {
          _m_col = new CoCollection<CoARChargeAccount>();
        }
        return _m_col;
      }
      set { _m_col = value; }
    }
    
    private CoCollection<CoARChargeAccount> _colDeleted
    {
      get
      {
        if (_m_colDeleted == null)
        {
          _m_colDeleted = new CoCollection<CoARChargeAccount>();
        }
        return _m_colDeleted;
      }
      set { _m_colDeleted = value; }
    }

    public void Load(int CustomerID)
    {
      Results rs = null;
      CoARChargeAccount detail = null;
      string sql;

      sql = "SELECT cat.* FROM ARChargeAccounts cat " +
            "Where cat.CustomerID = " + CustomerID.ToString() + 
            " ORDER BY cat.Name";

      // A fresh collection is assigned before the query, so a failed query leaves an empty list
      // rather than the previous customer's accounts; the deleted list is not reset here.
      _col = new CoCollection<CoARChargeAccount>();

      if (Connection.GetResults(sql, out rs))
      {
        while (rs.HasMoreRecords())
        {
          detail = new CoARChargeAccount();
          detail.LoadByRS(rs);
          _col.Add(detail);
          detail = null;
          rs.MoveNext();
        }
      }
      Connection.CloseResults(rs);
      rs = null;
    }

    public int Count
    {
      get
      {
        return _col.Count;
      }
    }

    public int CountDeleted
    {
      get
      {
        return _colDeleted.Count;
      }
    }

    public CoARChargeAccount this[int i]
    {
      get
      {
        return _col[i];
      }
    }

    public CoARChargeAccount ItemDeleted(object vIndex)
    {
      return _colDeleted[Convert.ToInt32(vIndex)];
    }

    /// <summary>
    /// Returns the count after adding, not an identifier of the account.
    /// </summary>
    public int Add(CoARChargeAccount detail)
    {
      _col.Add(detail);
      return _col.Count;
    }

    public void Remove(int iIndex)
    {
      // The item is copied to the deleted list first, because after Remove the index no longer
      // points at it.
      _colDeleted.Add(_col[iIndex]);
      _col.Remove(iIndex);
    }

    public void Clear()
    {
      // Only the active list is emptied; accounts already moved by Remove stay in the deleted
      // list.
      _col.Clear();
    }

    public CoARChargeAccount Create(CoARChargeAccount.enumChargeAccountDestType nDestType)
    {
      CoARChargeAccount detail = new CoARChargeAccount();
      detail.SetChargeAccountDestType = nDestType;
      return detail;
    }

  }
}
