  /*
   * Holds one asset journal line: the asset, GL, branch and division IDs, the depreciation date
   * range and the amounts that CoGLAssetJournal reads and writes. Its asset and its distribution
   * lines are each loaded on first access, Asset_obj from AssetID and Dists from
   * GLAssetJournalDetailDists by JournalID and DetailID.
   */
  using System;
  using DG.DB;
  using DG.DB.Utils;

namespace DG.EA.BL {
  /// <summary>
  /// Summary description for CoGLAssetJournalDetail.
  /// Handles the interface between database / app  for the collection object of GL asset journal details
  /// </summary>
  [System.Runtime.InteropServices.ProgId("CoGLAssetJournalDetail_NET.CoGLAssetJournalDetail")]
  public class CoGLAssetJournalDetail : Utils.ICoCollectable
  {
    private const string ME_NAME = "CoGLAssetJournalDetails";

    private CoGLAsset _objAsset;
    private CoGLAssetJournalDetailDists _oDists;

    #region Public Variables
    public int JournalID { get; set; }
    public int DetailID { get; set; }
    public int AssetID { get; set; }
    public int GLID { get; set; }
    public int BranchID { get; set; }
    public int DivisionID { get; set; }
    public int BalanceSheetGroupID { get; set; }
    public DateTime DeprFromDate { get; set; } = Basic.DateNull;
    public DateTime DeprToDate { get; set; } = Basic.DateNull;
    public currency Amount { get; set; } = 0;
    public int AccumDepGLID { get; set; }
    public currency AccumDepAmount { get; set; } = 0;
    #endregion

    #region Properties

    /// <summary>
    /// Only a detail with a positive JournalID loads its dists; queued or new details get an empty
    /// collection. _oDists is assigned before LoadDists runs, so the Dists.Add calls inside it
    /// reach that same collection without loading again.
    /// </summary>
    public CoGLAssetJournalDetailDists Dists
    {
      get
      {
        if (_oDists == null)
        {
          _oDists = new CoGLAssetJournalDetailDists();
          if (JournalID > 0)
          {
            LoadDists();
          }
        }
        return _oDists;
      }
    }

    /// <summary>
    /// Loads the asset once, and only for a positive AssetID; otherwise returns null.
    /// </summary>
    public CoGLAsset Asset_obj
    {
      get
      {
        if (_objAsset == null && AssetID > 0)
        {
          _objAsset = new CoGLAsset();
          _objAsset.Load(AssetID);
        }
        return _objAsset;
      }
    }

    /// <summary>
    /// Asset, AssetDescription and AssetSerialNumber read only an asset already loaded through
    /// Asset_obj, and return an empty string until that happens.
    /// </summary>
    public string Asset
    {
      get
      {
        string functionReturnValue = String.Empty;
        if (_objAsset != null)
        {
          functionReturnValue = _objAsset.AssetNumber;
        }
        return functionReturnValue;
      }
    }

    public string AssetDescription
    {
      get
      {
        string functionReturnValue = string.Empty;

        if (_objAsset != null)
        {
          functionReturnValue = _objAsset.Description;
        }
        return functionReturnValue;
      }
    }

    public string AssetSerialNumber
    {
      get
      {
        string functionReturnValue = string.Empty;

        if (_objAsset != null)
        {
          functionReturnValue = _objAsset.SerialNumber;
        }
        return functionReturnValue;
      }
    }

    #endregion

    /// <summary>
    /// Method to set the object properties by loading DB
    /// </summary>
    /// <returns></returns>
    private int LoadDists()
    {
      Results oRs = null;
      string strSql = string.Empty;
      CoGLAssetJournalDetailDist coDist;

      // The inner join to GLAccounts drops dist rows whose GLID has no account, while the left
      // join keeps rows without a department. Display names join a number and a name with a
      // hyphen.
      strSql = "SELECT d.*, a.AccountNumber, a.AccountName, de.DeptNumber, de.DeptName ";
      strSql += "FROM GLAssetJournalDetailDists d ";
      strSql += "INNER JOIN GLAccounts a ON a.AccountID = d.GLID ";
      strSql += "LEFT JOIN GLDepts de ON de.DeptID = d.DeptID ";
      strSql += "WHERE JournalID = " + JournalID.ToString() + " AND DetailID = " + DetailID.ToString();

      if (Connection.GetResults(strSql, out oRs))
      {

        while (oRs.HasMoreRecords())
        {
          coDist = new CoGLAssetJournalDetailDist();
          coDist.GLID = oRs.NZFieldValueInt("GLID");
          coDist.GLAccountName = oRs.FieldValueString("AccountNumber") + "-" + oRs.FieldValueString("AccountName");
          coDist.DeptID = oRs.NZFieldValueInt("DeptID");
          coDist.DeptName = oRs.NZFieldValueString("DeptNumber") + "-" + oRs.NZFieldValueString("DeptName");
          coDist.Amount = oRs.FieldValueCurrency("Amount");
          Dists.Add(ref coDist);
          coDist = null;
          oRs.MoveNext();

        }
      }
      Connection.CloseResults(oRs);
      return 0;
    }
  }
}
