/*
 * Holds the ship-to addresses of one sales-order fulfillment as an ordered list and keeps one of
 * them flagged as default. A ship-to can be filled from the customer master or from an existing
 * sales order, which also gives it a unique "NN-CustomerNumber" identifier within this list.
 * Freight and tax helpers scan the whole list. Store writes each ship-to as a numbered row and
 * then stamps that number onto the ship-to's fulfill details, so the list order at store time
 * decides those links.
 */
using System;
using System.Data;
using System.Collections.Generic;
namespace DG.EA.BL
{
  public class CoSOFulfillShipTos
  {
    private List<CoSOFulfillShipTo> _col;
    /// <summary>
    /// The list is created on first read. The setter can swap in another list wholesale, and that
    /// list's default flags are not checked.
    /// </summary>
    public List<CoSOFulfillShipTo> Col
    {
      get
      {
        if (_col == null)
          _col = new List<CoSOFulfillShipTo>();
        return _col;
      }
      set { _col = value; }
    }
    
    public CoSOFulfillShipTo this[int i] { get { return Col[i]; } }
    #region Maintenance
    public int Add(CoSOFulfillShipTo detail, int CustomerID)
    {
      return Add(detail, CustomerID, DG.DB.Utils.Basic.IDNull);
    }
    /// <summary>
    /// Fills the ship-to from the database before adding it. SetFromCustomer throws if CustomerID
    /// is the ID sentinel.
    /// </summary>
    public int Add(CoSOFulfillShipTo detail, int CustomerID, int SOID)
    {
      SetFromCustomer(detail, CustomerID, SOID);
      return Add(detail);
    }
    /// <summary>
    /// The first ship-to added this way becomes the default. Unlike ChangeOrderBaseDetails.Add,
    /// this returns the zero-based index of the new entry.
    /// </summary>
    public int Add(CoSOFulfillShipTo detail)
    {
      Col.Add(detail);
      if (Col.Count == 1) SetDefault(0);
      return Col.Count - 1;
    }
    /// <summary>
    /// The duplicate check uses reference equality, so an equal but separate object is added again.
    /// This path never sets a default.
    /// </summary>
    public int AddWithCheck(CoSOFulfillShipTo obj)
    {
      for (int i = 0; i < Col.Count; ++i)
      {
        if (Col[i] == obj) return i;
      }
      Col.Add(obj);
      return Col.Count - 1;
    }
    public void Remove(int lIndex)
    {
      Col.RemoveAt(lIndex);
    }
    public int Count { get { return Col.Count; } }
    public void Clear()
    {
      Col.Clear();
    }
    #endregion
    #region Business Rules
    public void InvertFreight()
    {
      for (int i = 0; i < Count; ++i)
        Col[i].Freight = -Col[i].Freight;
    }
    /// <summary>
    /// Only ship-tos with at least one fulfill detail count. For example, freights 10 and 5 where
    /// the second ship-to has no details give 10.
    /// </summary>
    public DG.DB.currency GetFreight()
    {
      DG.DB.currency ret = 0;
      for (int i = 0; i < Col.Count; ++i)
        if (Col[i].FulfillDetails.Count > 0)
          ret += Col[i].Freight;
      return ret;
    }
    /// <summary>
    /// Unlike GetFreight, this checks every ship-to, including ones with no fulfill details.
    /// </summary>
    public bool HasFreight
    {
      get
      {
        bool ret = false;
        for (int i = 0; i < Col.Count; ++i)
          if (Col[i].Freight != 0)
          {
            ret = true;
            break;
          }
        return ret;
      }
    }
    public bool HasTaxCodeID
    {
      get
      {
        bool ret = false;
        for (int i = 0; i < Col.Count; ++i)
          if (Col[i].TaxCodeID != DG.DB.Utils.Basic.IDNull)
          {
            ret = true;
            break;
          }
        return ret;
      }
    }
    /// <summary>
    /// Each ship-to becomes a row keyed by the fulfillment ID and DetailID i + 1. For example, the
    /// third ship-to is row 3, and each of its fulfill details gets ShipToDetailID 3. Reordering or
    /// removing entries between Store and saving the details would break that match. The current
    /// application user is recorded as both creator and updator.
    /// </summary>
    internal void Store(int lngFulfillID)
    {
      DG.DB.SQLStatement sqlState = new DG.DB.SQLStatement();
      for (int i = 0; i < Col.Count; ++i)
      {
        sqlState.Reset("SOFulfillShipTos");
        sqlState.addInt("FulfillID", lngFulfillID);
        sqlState.addInt("DetailID", i + 1);
        sqlState.addZNInt("SOID", Col[i].SOID);
        sqlState.addString("ShipToIdentifier", Col[i].ShipToIdentifier);
        sqlState.addInt("CustomerID", Col[i].CustomerID);
        sqlState.addString("ShipToName", Col[i].ShipToName);
        sqlState.addString("Attn", Col[i].Attn);
        sqlState.addString("Address", Col[i].Address);
        sqlState.addString("City", Col[i].City);
        sqlState.addString("State", Col[i].State);
        sqlState.addString("Zip", Col[i].Zip);
        sqlState.addString("Country", Col[i].Country);
        sqlState.addZNInt("BranchID", Col[i].BranchID);
        sqlState.addZNInt("ShipMethodID", Col[i].ShipMethodID);
        sqlState.addZNInt("TaxCodeID", Col[i].TaxCodeID);
        sqlState.addBool("Taxable", Col[i].Taxable);
        sqlState.addZNInt("TaxExemptCodeID", Col[i].TaxExemptCodeID);
        sqlState.addCurrency("Freight", Col[i].Freight);
        sqlState.addZNInt("FreightTaxFlag", Col[i].FreightTaxFlag);
        sqlState.addZNInt("FreightTaxFlagID", Col[i].FreightTaxFlagID);
        sqlState.addBool("IsDefault", Col[i].IsDefault);
        sqlState.addString("CreatorID", DG.Environment.Common.AppUserName);
        sqlState.addString("UpdatorID", DG.Environment.Common.AppUserName);
        DG.DB.Connection.ExecuteStatement(sqlState, DG.DB.SQLStatement.StatementType.Auto, false);
        for (int j = 0; j < Col[i].FulfillDetails.Count; ++j)
          Col[i].FulfillDetails[j].ShipToDetailID = i + 1;
      }
      sqlState = null;
    }
    /// <summary>
    /// Returns the first flagged ship-to, or INDEX_INVALID when none is flagged or the list is
    /// empty.
    /// </summary>
    public int GetDefaultShipToIndex()
    {
      for (int i = 0; i < Col.Count; ++i)
        if (Col[i].IsDefault) return i;
      return DG.Utils.Consts.INDEX_INVALID;
    }
    internal CoSOFulfillShipTo GetShipToByCopyID(int iCopyID)
    {
      for (int i = 0; i < Col.Count; ++i)
        if (Col[i].CopyID == iCopyID) return Col[i];
      return null;
    }
    /// <summary>
    /// A getter with a side effect: when no entry is flagged, the first entry is marked default and
    /// returned. It returns null only for an empty list.
    /// </summary>
    public CoSOFulfillShipTo DefaultShipTo
    {
      get
      {
        for (int i = 0; i < Col.Count; ++i)
          if(Col[i].IsDefault) return Col[i];
        if (Col.Count > 0)
        {
          Col[0].IsDefault = true;
          return Col[0];
        }
        return null;
      }
    }
    /// <summary>
    /// All flags are cleared before Index is used, so an index outside the list throws after every
    /// ship-to has lost its default flag.
    /// </summary>
    public void SetDefault(int Index)
    {
      for (int i = 0; i < Col.Count; ++i)
        Col[i].IsDefault = false;
      Col[Index].IsDefault = true;
    }
    /// <summary>
    /// Returns the index of the first entry that Compare accepts, or INDEX_INVALID.
    /// </summary>
    public int FindSimilarShipTo(CoSOFulfillShipTo oShipTo)
    {
      int ret = DG.Utils.Consts.INDEX_INVALID;
      for (int i = 0; i < Col.Count; ++i)
      {
        if (Col[i].Compare(oShipTo))
        {
          ret = i;
          break;
        }
      }
      return ret;
    }
    public void SetFromCustomer(CoSOFulfillShipTo oShipTo, int CustomerID)
    {
      SetFromCustomer(oShipTo, CustomerID, DG.DB.Utils.Basic.IDNull);
    }
    /// <summary>
    /// With no SOID, the address, branch, ship method and tax settings come from the customer
    /// record. With an SOID, they come from that order's ship-to fields and the order's location,
    /// falling back to the order's customer. In both cases oShipTo.CustomerID is set to the
    /// parameter, not to the CustomerID column. If the query reports failure, the ship-to is left
    /// unchanged. The results are closed either way.
    /// </summary>
    public void SetFromCustomer(CoSOFulfillShipTo oShipTo, int CustomerID, int SOID)
    {
      if (CustomerID != DG.DB.Utils.Basic.IDNull)
      {
        DG.DB.Results rs = null;
        DG.DB.SQLString sqlString = null;
        if (SOID == DG.DB.Utils.Basic.IDNull)
        {
          sqlString = new DG.DB.SQLString(@"
SELECT c.CustomerNumber, c.CustomerName, c.Attn, c.Address, c.City, c.State, c.Zip, c.Country, c.BranchID, b.BranchName, c.ShipMethodID, ISNULL(sm.ShipMethod, '') [ShipMethod], c.TaxCodeID, ISNULL(tc.TaxCode, '') [TaxCode], c.Taxable, c.TaxExemptCodeID
FROM ARCustomers c
LEFT JOIN GLBranches b ON c.BranchID = b.BranchID
LEFT JOIN SHShipMethods sm ON c.ShipMethodID = sm.ShipMethodID
LEFT JOIN SHTaxCodes tc ON c.TaxCodeID = tc.TaxCodeID
WHERE c.CustomerID = [@CustomerID]
");
          sqlString.addInt("@CustomerID", CustomerID);
        }
        else
        {
			sqlString = new DG.DB.SQLString(@"
SELECT ISNULL(o.LocationID,o.CustomerID) [CustomerID], s.CustomerNumber, s.CustomerName, o.ShipToAttn [Attn], o.ShipToAddress [Address], o.ShipToCity [City], o.ShipToState [State], o.ShipToZip [Zip], o.ShipToCountry [Country],
b.BranchID, b.BranchName, sm.ShipMethodID, sm.ShipMethod, tc.TaxCodeID, tc.TaxCode, o.Taxable, o.TaxExemptCodeID
FROM SOOrders o 
INNER JOIN ARCustomers s ON s.CustomerID = ISNULL(o.LocationID, o.CustomerID)
INNER JOIN GLBranches b ON o.BranchID = b.BranchID
LEFT JOIN SHShipMethods sm ON sm.ShipMethodID = o.ShipMethodID
LEFT JOIN SHTaxCodes tc ON tc.TaxCodeID = o.TaxCodeID
WHERE SOID = [@SOID]");
          sqlString.addInt("@SOID", SOID);
        }

        if (DG.DB.Connection.ExecuteSQLStringWithRs(sqlString, out rs))
        {
          oShipTo.CustomerID = CustomerID;
          // The identifier is built from the customer number that the query returned, which on the
          // order path is the location's number. Only ship-tos already in the list are checked,
          // and a ship-to being added is not in it yet.
          oShipTo.ShipToIdentifier = GetNextShipToIdentifier(rs.FieldValueString("CustomerNumber"));
          oShipTo.ShipToNumber = rs.FieldValueString("CustomerNumber");
          oShipTo.ShipToName = rs.FieldValueString("CustomerName");
          oShipTo.Attn = rs.FieldValueString("Attn");
          oShipTo.Address = rs.FieldValueString("Address");
          oShipTo.City = rs.FieldValueString("City");
          oShipTo.State = rs.FieldValueString("State");
          oShipTo.Zip = rs.FieldValueString("Zip");
          oShipTo.Country = rs.FieldValueString("Country");
          oShipTo.BranchID = rs.NZFieldValueInt("BranchID");
          oShipTo.Branch = rs.FieldValueString("BranchName");
          oShipTo.ShipMethodID = rs.NZFieldValueInt("ShipMethodID");
          oShipTo.ShipMethod = rs.NZFieldValueString("ShipMethod");
          oShipTo.TaxCodeID = rs.NZFieldValueInt("TaxCodeID");
          oShipTo.TaxCode = rs.NZFieldValueString("TaxCode");
          oShipTo.Taxable = rs.FieldValueBool("Taxable");
          // TaxExemptCodeID must be NULL when Taxable is true.
          oShipTo.TaxExemptCodeID = oShipTo.Taxable ? DG.DB.Utils.Basic.IDNull : rs.NZFieldValueInt("TaxExemptCodeID");
        }
        DG.DB.Connection.CloseResults(rs);
        rs = null;
        sqlString = null;
      }
      else throw new System.ApplicationException("CustomerID not set.");
    }
    /// <summary>
    /// Tries "01-", "02-" and so on before CustomerNumber until no entry in the list has that
    /// identifier. For example, with "01-C100" and "02-C100" present, the result for C100 is
    /// "03-C100".
    /// </summary>
    internal string GetNextShipToIdentifier(string CustomerNumber)
    {
      string sShipToIdentifier = CustomerNumber;
      bool bExists = true;
      int iIndex = 0;
      while (bExists)
      {
        bExists = false;
        sShipToIdentifier = ToTwoDigits(++iIndex) + "-" + CustomerNumber;
        for (int i = 0; i < Col.Count; ++i)
        {
          if (Col[i].ShipToIdentifier == sShipToIdentifier)
          {
            bExists = true;
            break;
          }
        }
      }
      return sShipToIdentifier;
    }
    /// <summary>
    /// Pads only single digits, so counter 7 gives "07", while 100 gives "100".
    /// </summary>
    private string ToTwoDigits(int i)
    {
      if (i < 10)
        return "0" + i.ToString();
      else
        return i.ToString();
    }
    #endregion Business Rules
  }
}
