/*
 * Reads and writes one tax exempt code row in SHTaxExemptCodes, and can find a row's ID from its
 * code text. Save updates when an ID is held and inserts otherwise, keeping the ID the insert
 * returns. Delete acts on the held ID.
 */
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL {
  using DG.Environment;
  public class CoSHTaxExemptCode {
    #region "Constants and Enums"
    private const string ME_NAME = "CoSHTaxExemptCode";
    #endregion

    #region "Properties"

    public int TaxExemptCodeID { get; set; } = Basic.IDNull;

    public string TaxExemptCode { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public bool Active { get; set; } = true;

    #endregion

    #region "Constructor"

    public CoSHTaxExemptCode() {
    }

    /// <summary>
    /// Returns a new instance with default values; the instance it is called on is not used.
    /// </summary>
    public CoSHTaxExemptCode CreateCoSHTaxExemptCode() {
      CoSHTaxExemptCode objReturn = new CoSHTaxExemptCode();
      return objReturn;
    }

    #endregion

    #region "Methods"

    public void Load(int iTaxExemptCodeID) {

      Results rsResult = null;
      SQLString sqlString = new SQLString();

      // The ID is set before the query, so it stays set even when no row matches and the other
      // fields keep their values.
      TaxExemptCodeID = iTaxExemptCodeID;

      sqlString.Append("SELECT * FROM SHTaxExemptCodes WHERE TaxExemptCodeID = [@TaxExemptCodeID]");
      sqlString.addID("@TaxExemptCodeID", TaxExemptCodeID);
      if (DG.DB.Connection.ExecuteSQLStringWithRs(sqlString, out rsResult)) {
        TaxExemptCode = rsResult.FieldValueString("TaxExemptCode");
        Description = rsResult.FieldValueString("Description");
        Active = rsResult.FieldValueBool("Active");
      }
      DG.DB.Connection.CloseResults(rsResult);
    }

    /// <summary>
    /// Static shortcut for creating an instance and calling Load on it.
    /// </summary>
    public static CoSHTaxExemptCode getByID(int iTaxExemptCodeID) {
      CoSHTaxExemptCode taxExemptCode = new CoSHTaxExemptCode();
      taxExemptCode.Load(iTaxExemptCodeID);
      return taxExemptCode;
    }


    /// <summary>
    /// Finds the ID by exact match on the TaxExemptCode column and returns IDNull when no row
    /// matches. The finally block closes the results on both return paths.
    /// </summary>
    public static int GetIDForNumber(string strTaxExemptNumber) {
      Results rsResult = null;
      try {
        SQLString sqlString = new SQLString();
        sqlString.Append("SELECT TaxExemptCodeID FROM SHTaxExemptCodes WHERE TaxExemptCode = [@TaxExemptCode]");
        sqlString.addString("@TaxExemptCode", strTaxExemptNumber);
        if (Connection.ExecuteSQLStringWithRs(sqlString, out rsResult)) {
          return rsResult.FieldValueID("TaxExemptCodeID");
        } else {
          return Basic.IDNull;
        }
      }
      finally { Connection.CloseResults(rsResult); }
    }

    /// <summary>
    /// UpdatorID and LastUpdate are written on both paths. CreatorID and CreateDate are added only
    /// for a new row.
    /// </summary>
    public int Save() {
      SQLStatement sqlStat = new SQLStatement();


      sqlStat.Reset("SHTaxExemptCodes");
      sqlStat.addString("TaxExemptCode", TaxExemptCode);
      sqlStat.addString("Description", Description);
      sqlStat.addBool("Active", Active);
      sqlStat.addString("UpdatorID", Common.AppUserName);
      sqlStat.addPreparedString("LastUpdate", "GETDATE()");
      if (TaxExemptCodeID != Basic.IDNull) {
        sqlStat.Where.Append("TaxExemptCodeID = [@TaxExemptCodeID]");
        sqlStat.Where.addInt("@TaxExemptCodeID", TaxExemptCodeID);
        Connection.ExecuteStatement(sqlStat, SQLStatement.StatementType.stUpdate, false);
      } else {
        sqlStat.addString("CreatorID", Common.AppUserName);
        sqlStat.addPreparedString("CreateDate", "GETDATE()");
        // The value returned by the insert becomes TaxExemptCodeID, so the next Save on this
        // object updates that row.
        TaxExemptCodeID = Connection.ExecuteStatement(sqlStat, SQLStatement.StatementType.stInsert, true);
      }


      return TaxExemptCodeID;
    }

    /// <summary>
    /// Deletes the row for the held TaxExemptCodeID. Nothing happens when that ID is zero or
    /// negative.
    /// </summary>
    public void Delete(int DistributionCodeID) {
      SQLStatement sqlStat = null;

      if (TaxExemptCodeID <= 0)
        //no record to delete
        return;

      sqlStat = new SQLStatement();
      sqlStat.Reset("SHTaxExemptCodes");
      sqlStat.Where.Append("TaxExemptCodeID = [@TaxExemptCodeID]");
      sqlStat.Where.addInt("@TaxExemptCodeID", TaxExemptCodeID);

      Connection.ExecuteStatement(sqlStat, SQLStatement.StatementType.stDelete, false);

      sqlStat = null;

    }




    #endregion
  }
}
