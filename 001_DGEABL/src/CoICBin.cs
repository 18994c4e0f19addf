/*
 * Represents one storage bin row from ICBins and saves it back. Rows arrive through InitData,
 * which CoICBins calls with a loaded result set, while the constructor and a null result set reset
 * the object to a new bin. Save checks create or update rights, then either inserts with an ID
 * from GetCounter or updates by BinID inside a transaction. Throughout, a BinID of zero marks a
 * new bin. Static helpers look up a bin ID by name within a warehouse, or the bin listed in
 * ICItemBinDefaults for an item, a warehouse and the 'ICR' TranType.
 */
using System;
using System.Runtime.InteropServices;
using DG.DB;
using static DG.DB.Utils.Core;
using Core = DG.DB.Utils.Core;
using DG.Utils.Obsolete.Conversion;
using DG.Exceptions;
using System.Linq;

namespace DG.EA.BL
{
  using DG.Environment;
  [ProgId("CoICBin_NET.CoICBin")]
  public class CoICBin
  {

    #region Data Members
    private const string ME_NAME = "CoICBin";   // Fully-qualified reference to this class

    private int _lngBinID;
    private string _strBin = string.Empty;
    private string _strDescription = string.Empty;
    private int _lngWarehouseID;
    private int _lngProtectionFlag;
    private int _lngPickOrder;
    private bool _blnActive;
    private bool _bIsDefault;
    private int _lStockTypeID;

    #endregion Data Members

    #region Non-Exposable Properties & Methods

    /// <summary>
    /// A null result set resets to defaults; otherwise every backing field is read from the current
    /// row of the set.
    /// </summary>
    private void Load(DG.DB.Results rs)
    {
      /*
       * Accepts either a result set, or nothing.
       */

      if (rs == null)
      {
        Reset();
        return;
      }

      _lngBinID = rs.FieldValueInt("BinID");
      _strBin = ConvertNull.Zns(rs.FieldValueString("Bin"));
      _strDescription = ConvertNull.Zns(rs.FieldValueString("Description"));
      _lStockTypeID = rs.FieldValueInt("StockTypeID");
      _lngWarehouseID = rs.FieldValueInt("WarehouseID");
      _lngProtectionFlag = rs.FieldValueInt("ProtectionFlag");
      _lngPickOrder = rs.NZFieldValueInt("PickOrder");
      // Read as an integer, so any nonzero value becomes true.
      _bIsDefault = System.Convert.ToBoolean(rs.FieldValueInt("IsDefault"));
      // Converted to double and compared with zero, so any nonzero value, such as 1 or -1, counts
      // as active.
      _blnActive = !(System.Convert.ToDouble(rs.FieldValue("Active")) == 0);
    }

    internal void InitData(DG.DB.Results rs)
    {
      Load(rs);
    }

    #endregion Non-Exposable Properties & Methods

    #region Exposed Properties & Methods

    public int ID
    {
      get { return _lngBinID; }
    }

    public string TextID
    {
      get { return _strBin; }
    }

    /// <summary>
    /// Unlike ID, this can be set, which also decides whether Save inserts or updates and whether
    /// WarehouseID may still change.
    /// </summary>
    public int BinID
    {
      get { return _lngBinID; }
      set { _lngBinID = value; }
    }

    public string Bin
    {
      get { return _strBin; }
      set { _strBin = value; }
    }

    public string Description
    {
      get { return _strDescription; }
      set { _strDescription = value; }
    }

    public int StockTypeID
    {
      get { return _lStockTypeID; }
      set { _lStockTypeID = value; }
    }

    public int ProtectionFlag
    {
      get { return _lngProtectionFlag; }
      set { _lngProtectionFlag = value; }
    }

    public int WarehouseID
    {
      get { return _lngWarehouseID; }

      // The warehouse can change only while BinID is zero. Once the bin has an ID, any set throws
      // InformationalException, even when the value is the same.
      set
      {
        if (_lngBinID == 0)
        {
          if (_lngWarehouseID != value)
          {
            _lngWarehouseID = value;
          }
        }
        else
        {
          throw new InformationalException("Warehouse cannot be changed.");
        }
      }
    }

    public int PickOrder
    {
      get { return _lngPickOrder; }
      set { _lngPickOrder = value; }
    }

    public bool Active
    {
      get { return _blnActive; }
      set { _blnActive = value; }
    }

    /// <summary>
    /// Read-only here, and Save never writes it.
    /// </summary>
    public bool IsDefault
    {
      get { return _bIsDefault; }
    }

    /// <summary>
    /// These three are neither loaded nor saved by this class.
    /// </summary>
    public int BranchID { get; set; } = DG.DB.Utils.Basic.IDNull;

    public int DivisionID { get; set; } = DG.DB.Utils.Basic.IDNull;

    public int BalanceSheetGroupID { get; set; } = DG.DB.Utils.Basic.IDNull;

    public void Save()
    {
      bool InTransaction = false;

      int lBinID = 0;

      SQLStatement cmdSQL = null;

      try
      {
        cmdSQL = new SQLStatement();

        // Rights are checked before the transaction begins, so a refusal leaves no transaction
        // open.
        if (_lngBinID == 0)
        {
          Core.CheckRights("ICBins", CO_RIGHTS_ENUM.Create);
        }
        else
        {
          Core.CheckRights("ICBins", CO_RIGHTS_ENUM.Update);
        }

        /*
       * Build the query.
       */
        cmdSQL.Reset("ICBins");
        cmdSQL.addString("Bin", _strBin);
        cmdSQL.addString("Description", _strDescription);
        cmdSQL.addInt("StockTypeID", _lStockTypeID);
        // Stored as at least 1: 0 or a negative flag is saved as 1, while 3 stays 3. The field
        // itself is not changed.
        cmdSQL.addInt("ProtectionFlag", Math.Max(_lngProtectionFlag, 1));
        cmdSQL.addZNInt("PickOrder", _lngPickOrder);
        cmdSQL.addBool("Active", _blnActive);
        cmdSQL.addString("UpdatorID", Common.AppUserName);

        /*
       * Save new or existing Bin.
       */
        Connection.BeginTrans("CoICBin.Save", ref InTransaction);

        // Insert path: the new ID comes from GetCounter inside the transaction. WarehouseID and
        // CreatorID are written only here, so an update never moves a bin to another warehouse.
        if (_lngBinID == 0)
        {
          lBinID = Core.GetCounter("ICBins", "BinID");
          cmdSQL.addInt("BinID", lBinID);
          cmdSQL.addInt("WarehouseID", _lngWarehouseID);
          cmdSQL.addString("CreatorID", Common.AppUserName);
          Connection.ExecuteStatement(cmdSQL, SQLStatement.StatementType.Insert, false);
        }
        else
        {
          lBinID = _lngBinID;

          // LastUpdate is stamped only on the update path.
          cmdSQL.addPreparedString("LastUpdate", "GETDATE()");
          cmdSQL.Where.Append("BinID=[@BinID]");
          cmdSQL.Where.addInt("@BinID", lBinID);
          Connection.ExecuteStatement(cmdSQL, SQLStatement.StatementType.Update);
        }

        Connection.CommitTrans("CoICBin.Save", ref InTransaction);

        cmdSQL = null;

        // The ID is stored only after the commit, so a failed insert leaves the object still
        // marked as new.
        _lngBinID = lBinID;
      }
      finally
      {
        if (InTransaction)
        {
          Connection.RollbackTrans("CoICBin.Save", InTransaction);
        }
      }
    }

    public double OnHandQty()
    {
      // Sums Quantity over ICInventory rows carrying this bin's ID; for an unsaved bin that ID is
      // zero.
      return Connection.GetSingleDBValueNZDouble("SUM(Quantity)", "ICInventory", "BinID = " + _lngBinID.ToString());
    }

    #endregion Exposed Properties & Methods

    #region Constructor

    public CoICBin()
    {
      Reset();
    }

    #endregion Constructor

    #region Private methods

    /// <summary>
    /// Returns the object to a new, active bin with ID zero. StockTypeID, ProtectionFlag and the
    /// three auto-properties keep their current values.
    /// </summary>
    private void Reset()
    {
      _lngBinID = 0;
      _strBin = "";
      _strDescription = "";
      _lngWarehouseID = 0;
      _lngPickOrder = 0;
      _bIsDefault = false;
      _blnActive = true;
    }
    #endregion Private methods

    #region Shared methods

    /// <summary>
    /// Both the bin name and the warehouse must match; returns IDNull when no row does.
    /// </summary>
    public static int GetIDForNumber(string sICBin, int iWHID)
    {
      Results rs = null;

      try
      {
        SQLString strSQL = new SQLString();

        strSQL.Append(" SELECT BinID ");
        strSQL.Append(" FROM ICBins ");
        strSQL.Append(" WHERE Bin = [@ICBin] ");
        strSQL.Append(" AND WarehouseID = [@ICWarehouse]");
        strSQL.addString("@ICBin", sICBin);
        strSQL.addID("@ICWarehouse", iWHID);

        if (Connection.ExecuteSQLStringWithRs(strSQL, out rs))
        {
          return rs.FieldValueID("BinID");
        }

        return DG.DB.Utils.Basic.IDNull;
      }
      finally
      {
        Connection.CloseResults(rs);
      }
    }

    /// <summary>
    /// Looks only at default rows whose TranType is 'ICR'; returns IDNull when the item has none
    /// for this warehouse.
    /// </summary>
    public static int GetBinIDFromItemIDAndWarehouseID(int iItemID, int iWarehouseID)
    {
      Results rs = null;

      try
      {
        SQLString strSQL = new SQLString();

        strSQL.Append(" SELECT BinID");
        strSQL.Append(" FROM ICItemBinDefaults");
        strSQL.Append(" WHERE ItemID = [@ItemID]");
        strSQL.Append(" AND WarehouseID = [@WarehouseID]");
        strSQL.Append(" AND TranType = 'ICR'");
        strSQL.addInt("@ItemID", iItemID);
        strSQL.addInt("@WarehouseID", iWarehouseID);

        if (Connection.ExecuteSQLStringWithRs(strSQL, out rs))
        {
          return rs.FieldValueID("BinID");
        }

        return DG.DB.Utils.Basic.IDNull;
      }
      finally
      {
        Connection.CloseResults(rs);
      }
    }


    #endregion Shared methods
  }

}
