/*
 * Holds one adjustment code row from ICAdjustmentCodes and moves it between memory and the
 * database. Load either resets the object to defaults for a new record, when given IDNull, or
 * reads one row by ID. Save writes all fields through the IC_AdjustmentCode_Save procedure inside
 * a transaction and, for a new record, takes the ID the procedure hands back. GetIDForNumber is a
 * static lookup from the code text to its ID. AcctProtection_GLID loads protection settings for
 * the GLID column on first access.
 */
using System;
using System.Runtime.InteropServices;
using static DG.DB.Utils.Core;

namespace DG.EA.BL
{
  [ProgId("CoICAdjustmentCode_NET.CoICAdjustmentCode")]
  public class CoICAdjustmentCode
  {
    #region  Data members
    private const string ME_NAME = "CoICAdjustmentCode";   // Fully-qualified reference to this class
    /// <summary>
    /// Starts as IDNull, so an object that has never been loaded or saved is sent to Save as a new
    /// record.
    /// </summary>
    private int _lAdjustmentCodeID = DG.DB.Utils.Basic.IDNull;
    private CoGLAcctProtection _objAcctProtection_GLID;
    #endregion

    #region properties
    public bool UseOverrideGLID
    {
      get;
      set;
    }
    public bool UseOverrideDeptID
    {
      get;
      set;
    }
    public bool Active
    {
      get;
      set;
    }
    /// <summary>
    /// Created and loaded only on first read, then kept for the life of the object; it is built
    /// from the table and column names alone, so it does not depend on which record is loaded.
    /// </summary>
    public DG.DB.Utils.Core.CoGLAcctProtection AcctProtection_GLID
    {
      get
      {
        if (_objAcctProtection_GLID == null)
        {
          _objAcctProtection_GLID = new CoGLAcctProtection();
          _objAcctProtection_GLID.Load("ICAdjustmentCodes", "GLID");
        }
        return _objAcctProtection_GLID;
      }
    }
    #endregion

    #region  Public Interface
    public int ID
    {
      get { return _lAdjustmentCodeID; }
    }

    public string AdjustmentCode { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public int GLID { get; set; } = DG.DB.Utils.Basic.IDNull;

    public int DeptID { get; set; } = DG.DB.Utils.Basic.IDNull;

    /// <summary>
    /// Returns true after resetting to defaults or after finding the row. Returns false when no row
    /// matches; in that case only Active is touched and the ID and every other field keep their
    /// earlier values.
    /// </summary>
    public bool Load(int lAdjustmentCodeID)
    {
      bool blnReturnValue = default;
      DG.DB.Results rs = null;
      string strSQL = string.Empty;

      // IDNull means start a blank record: fields go to defaults and Active to true, with no
      // database read.
      if (lAdjustmentCodeID == DG.DB.Utils.Basic.IDNull)
      {
        _lAdjustmentCodeID = DG.DB.Utils.Basic.IDNull;
        AdjustmentCode = "";
        Description = "";
        UseOverrideGLID = false;
        GLID = DG.DB.Utils.Basic.IDNull;
        UseOverrideDeptID = false;
        DeptID = DG.DB.Utils.Basic.IDNull;
        Active = true;
        blnReturnValue = true;
      }
      else
      {
        strSQL = "SELECT * FROM ICAdjustmentCodes WHERE AdjustmentCodeID = " + Convert.ToString(lAdjustmentCodeID);

        if (DG.DB.Connection.GetResults(strSQL, out rs))
        {
          _lAdjustmentCodeID = rs.FieldValueInt("AdjustmentCodeID");
          AdjustmentCode = rs.FieldValueString("AdjustmentCode");
          Description = rs.FieldValueString("Description");
          UseOverrideGLID =  rs.FieldValueBool("UseOverrideGLID");
          GLID =  rs.NZFieldValueInt("GLID");
          UseOverrideDeptID =  rs.FieldValueBool("UseOverrideDeptID");
          DeptID =  rs.NZFieldValueInt("DeptID");
          Active = rs.FieldValueBool("Active");

          blnReturnValue = true;
        }
        else
        {
          Active = true;
          blnReturnValue = false;
        }

        // Closed on both the found and not-found paths; the IDNull branch never opens a result
        // set, so it does not reach this.
        DG.DB.Connection.CloseResults(rs);
      }

      return blnReturnValue;
    }

    public int Save()
    {
      int intReturnValue = 0;
      // Passed by ref so BeginTrans and CommitTrans can update it. The finally block rolls back
      // whenever it is still true, which covers an exception thrown anywhere between begin and
      // commit.
      bool InTransaction = new bool();
      DG.DB.Command objCommand = null;

      try
      { 
       DG.DB.Connection.BeginTrans("CoICAdjustmentCode.Save", ref InTransaction);

        objCommand = new DG.DB.Command();
        // Nine parameters are added below, the same number passed here.
        objCommand.SetProcedure("IC_AdjustmentCode_Save", 9);
        // The UpdateNew direction lets the procedure send back an ID, which is read after
        // execution for a new record.
        objCommand.AddInt("@vi_AdjustmentCodeID", _lAdjustmentCodeID, DG.DB.Command.ParameterDirection.UpdateNew);
        objCommand.AddString("@vs_AdjustmentCode", AdjustmentCode, 15);
        objCommand.AddString("@vs_Description", Description, 255);
        objCommand.AddBool("@vb_UseOverrideGLID", UseOverrideGLID);
        objCommand.AddZNInt("@vi_GLID", GLID);
        objCommand.AddBool("@vb_UseOverrideDeptID", UseOverrideDeptID);
        objCommand.AddZNInt("@vi_DeptID", DeptID);
        objCommand.AddBool("@vb_Active", Active);
        objCommand.AddString("@vs_User", DG.Environment.Common.AppUserName, 10);

        DG.DB.Connection.ExecuteCommand(objCommand);

        // Only a new record takes the returned ID; an existing ID is kept unchanged.
        if (_lAdjustmentCodeID == DG.DB.Utils.Basic.IDNull)
        {
          _lAdjustmentCodeID =  objCommand.ParameterInt("@vi_AdjustmentCodeID");
        }

        DG.DB.Connection.CommitTrans("CoICAdjustmentCode.Save", ref InTransaction);

        // Returns the saved record's ID. If anything throws, no value is returned and the
        // exception reaches the caller after the rollback.
        intReturnValue = _lAdjustmentCodeID;

        objCommand = null;
      }
      finally
      {
        if (InTransaction)
        {
          DG.DB.Connection.RollbackTrans("CoICAdjustmentCode.Save", InTransaction);
        }
      }

      return intReturnValue;
    }

    /// <summary>
    /// Returns the ID of the row whose AdjustmentCode equals the given text, or IDNull when none is
    /// found. The text goes in as a bound parameter.
    /// </summary>
    public static int GetIDForNumber(string sAdjustmentCode)
    {
      DG.DB.Results rs = null;

      try
      {
        DG.DB.SQLString strSQL = new DG.DB.SQLString();
        strSQL.Append("SELECT AdjustmentCodeID FROM ICAdjustmentCodes WHERE AdjustmentCode = [@AdjustmentCode]");
        strSQL.addString("@AdjustmentCode", sAdjustmentCode);

        if (DG.DB.Connection.ExecuteSQLStringWithRs(strSQL, out rs))
        {
          return (rs.FieldValueID("AdjustmentCodeID"));
        }
        else
        {
          return DG.DB.Utils.Basic.IDNull;
        }
      }
      finally
      {
        // Runs on both return paths and when an exception escapes.
        DG.DB.Connection.CloseResults(rs);
      }
    }
    #endregion
  }
}
