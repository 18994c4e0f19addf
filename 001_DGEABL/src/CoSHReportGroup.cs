/*
 * Holds one report definition group from RPReportDefinitionGroups together with its detail lines
 * in Details. Load reads the header row, then the details, joined to their definitions and export
 * formats. Save writes the header and then rewrites every detail inside one transaction. Delete
 * removes the details and then the header, also in a transaction. GetCodeAndDescription builds a
 * display label and reuses fields that are already loaded. LoadNewDetail builds a detail item that
 * a caller can add to Details before calling Save.
 */
using System;
using DG.DB.Utils;
using DG.DB;
using DG.Utils;

namespace DG.EA.BL {
  using DG.Environment;
  public class CoSHReportGroup {
    #region "Properties"
    /// <summary>
    /// IDNull marks a group that is not yet stored. Save uses it to choose between insert with the
    /// INSERT right and update with the UPDATE right.
    /// </summary>
    private int _iReportDefinitionGroupID = Basic.IDNull;
    public int ReportDefinitionGroupID {
      get { return _iReportDefinitionGroupID; }
      set { _iReportDefinitionGroupID = value; }
    }

    private string _sReportDefinitionGroup = "";
    public string ReportDefinitionGroup {
      get { return _sReportDefinitionGroup; }
      set { _sReportDefinitionGroup = value; }
    }

    private string _sDescription = "";
    public string Description {
      get { return _sDescription; }
      set { _sDescription = value; }
    }

    private int _iPrimaryReportDefinitionID = Basic.IDNull;
    public int PrimaryReportDefinitionID {
      get { return _iPrimaryReportDefinitionID; }
      set { _iPrimaryReportDefinitionID = value; }
    }

    private bool _blnActive = true;
    public bool Active {
      get { return _blnActive; }
      set { _blnActive = value; }
    }

    private bool _blnIsSystem = false;
    public bool IsSystem {
      get { return _blnIsSystem; }
      set { _blnIsSystem = value; }
    }

    /// <summary>
    /// Save writes only ReportDefinitionID and CrystalExportFormatID from each item. The names and
    /// descriptions are there for display only.
    /// </summary>
    public CoCollection<CoSHReportDefinitionGroupDetails> Details = new CoCollection<CoSHReportDefinitionGroupDetails>();
    #endregion

    #region "Methods"
    /// <summary>
    /// Queries only when no code is held or the ID differs from the held one. Example: after
    /// Load(5) returns code "A" and description "B", calling this with 5 returns "A - B" without a
    /// query. Only the code, description and ID are refreshed, not the other header fields. When no
    /// row is found, the held values are left unchanged.
    /// </summary>
    public string GetCodeAndDescription(int iReportDefinitionGroupID) {
      if (this.ReportDefinitionGroup == "" || iReportDefinitionGroupID != _iReportDefinitionGroupID) {
        Results rsResult = null;
        SQLString sqlStr = new SQLString();
        sqlStr.Append("SELECT ReportDefinitionGroup, [Description] FROM RPReportDefinitionGroups WHERE ReportDefinitionGroupID = [@ReportDefinitionGroupID]");
        sqlStr.addID("@ReportDefinitionGroupID", iReportDefinitionGroupID);
        if (Connection.ExecuteSQLStringWithRs(sqlStr, out rsResult)) {
          this.ReportDefinitionGroup = rsResult.FieldValueString("ReportDefinitionGroup");
          this.Description = rsResult.FieldValueString("Description");
          this.ReportDefinitionGroupID = iReportDefinitionGroupID;
        }
        Connection.CloseResults(rsResult);
        sqlStr = null;
      }
      return (this.ReportDefinitionGroup + " - " + this.Description);
    }

    public void Load(int iReportDefinitionGroupID) {
      Results rsResult = null;
      SQLString sqlStr = new SQLString();

      sqlStr.Append("SELECT ReportDefinitionGroupID, ReportDefinitionGroup, [Description], PrimaryReportDefinitionID, Active, IsSystem FROM RPReportDefinitionGroups WHERE ReportDefinitionGroupID = [@ReportDefinitionGroupID]");
      sqlStr.addID("@ReportDefinitionGroupID", iReportDefinitionGroupID);
      // The header fields change only when the row exists. The details below are still reloaded
      // either way.
      if (Connection.ExecuteSQLStringWithRs(sqlStr, out rsResult)) {
        _iReportDefinitionGroupID = iReportDefinitionGroupID;
        _sReportDefinitionGroup = rsResult.FieldValueString("ReportDefinitionGroup");
        _sDescription = rsResult.FieldValueString("Description");
        _iPrimaryReportDefinitionID = rsResult.FieldValueInt("PrimaryReportDefinitionID");
        _blnActive = rsResult.FieldValueBool("Active");
        _blnIsSystem = rsResult.FieldValueBool("IsSystem");
      }
      Connection.CloseResults(rsResult);
      
      // Details is cleared before the reload, so items added by a caller and not yet saved are
      // dropped.
      Details.Clear();
      sqlStr.Reset();
      sqlStr.Append("SELECT detail.ReportDefinitionGroupDetailID, detail.ReportDefinitionID, def.ReportDefinition, def.[Description], detail.CrystalExportFormatID, format.FormatName ");
      sqlStr.Append("FROM RPReportDefinitionGroupDetails detail ");
      // These are inner joins, so a detail whose definition or export format row is missing is not
      // loaded into Details.
      sqlStr.Append("INNER JOIN dbo.RPReportDefinitions def ON detail.ReportDefinitionID = def.ReportDefinitionID ");
      sqlStr.Append("INNER JOIN dbo.SHCrystalExportFormats format ON detail.CrystalExportFormatID = format.CrystalExportFormatID ");
      sqlStr.Append("WHERE detail.ReportDefinitionGroupID = [@ReportDefinitionGroupID] ");
      sqlStr.addID("@ReportDefinitionGroupID", iReportDefinitionGroupID);
      if (Connection.ExecuteSQLStringWithRs(sqlStr, out rsResult)) {
        // Reads one detail per row until the result set runs out. The group ID comes from the
        // argument, not from the row.
        while (rsResult.HasMoreRecords()) {
          CoSHReportDefinitionGroupDetails newDetail = new CoSHReportDefinitionGroupDetails();
          newDetail.ReportDefinitionGroupDetailID = rsResult.FieldValueInt("ReportDefinitionGroupDetailID");
          newDetail.ReportDefinitionGroupID = iReportDefinitionGroupID;
          newDetail.ReportDefinitionID = rsResult.FieldValueInt("ReportDefinitionID");
          newDetail.ReportDefinition = rsResult.FieldValueString("ReportDefinition");
          newDetail.Description = rsResult.FieldValueString("Description");
          newDetail.CrystalExportFormatID = rsResult.FieldValueInt("CrystalExportFormatID");
          newDetail.FormatName = rsResult.FieldValueString("FormatName");
          this.Details.Add(newDetail);
          rsResult.MoveNext();
        }
      }
      Connection.CloseResults(rsResult);
    }

    /// <summary>
    /// Returns the group's ID after saving; for a new group this is the ID the insert produced.
    /// </summary>
    public Int32 Save() {
      bool inTrans = false;

      try {
        if (_iReportDefinitionGroupID == Basic.IDNull) {
          Core.CheckRights("SHReportGroups", Core.CO_RIGHTS_ENUM.CO_RIGHTS_INSERT);
        } else {
          Core.CheckRights("SHReportGroups", Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE);
        }

        SQLStatement sqlStat = new SQLStatement("RPReportDefinitionGroups");
        sqlStat.addString("ReportDefinitionGroup", _sReportDefinitionGroup);
        sqlStat.addString("Description", _sDescription);
        sqlStat.addInt("PrimaryReportDefinitionID", _iPrimaryReportDefinitionID);
        sqlStat.addBool("Active", _blnActive);
        sqlStat.addBool("IsSystem", _blnIsSystem);
        sqlStat.addString("UpdatorID", Common.AppUserName);

        // BeginTrans takes inTrans by ref. The finally block rolls back whenever inTrans is still
        // true after the try, for example when a statement throws before the commit.
        Connection.BeginTrans("RPReportDefinitionGroups", ref inTrans);
        //Save the master report group
        if (_iReportDefinitionGroupID == Basic.IDNull) {
          sqlStat.addString("CreatorID", Common.AppUserName);
          sqlStat.addPreparedString("CreateDate", "GETDATE()");
          // The value returned by the insert becomes the group ID, which the detail inserts below
          // need as their parent key.
          _iReportDefinitionGroupID = Connection.ExecuteStatement(sqlStat, SQLStatement.StatementType.stInsert, true);
        } else {
          sqlStat.Where.Append("ReportDefinitionGroupID = [@ReportDefinitionGroupID]");
          sqlStat.Where.addInt("@ReportDefinitionGroupID", _iReportDefinitionGroupID);
          Connection.ExecuteStatement(sqlStat, SQLStatement.StatementType.stUpdate);

          //delete the existing details, they are written again below
          sqlStat.Reset("RPReportDefinitionGroupDetails");
          sqlStat.Where.Append("ReportDefinitionGroupID = [@ReportDefinitionGroupID]");
          sqlStat.Where.addInt("@ReportDefinitionGroupID", _iReportDefinitionGroupID);
          Connection.ExecuteStatement(sqlStat, SQLStatement.StatementType.stDelete);
        }

        // Each detail is written as a new row with fresh creator and date fields. For a new group
        // this runs with no earlier delete. The in-memory items' ReportDefinitionGroupDetailID and
        // ReportDefinitionGroupID are not updated here, so Load again to see the stored values.
        for (int i = 0; i < this.Details.Count; ++i) {
          sqlStat.Reset("RPReportDefinitionGroupDetails");
          sqlStat.addInt("ReportDefinitionGroupID", _iReportDefinitionGroupID);
          sqlStat.addInt("ReportDefinitionID", this.Details[i].ReportDefinitionID);
          sqlStat.addInt("CrystalExportFormatID", this.Details[i].CrystalExportFormatID);
          sqlStat.addString("CreatorID", Common.AppUserName);
          sqlStat.addString("UpdatorID", Common.AppUserName);
          sqlStat.addPreparedString("CreateDate", "GETDATE()");
          sqlStat.addPreparedString("LastUpdate", "GETDATE()");
          Connection.ExecuteStatement(sqlStat, SQLStatement.StatementType.stInsert);
        }
        Connection.CommitTrans("RPReportDefinitionGroups", ref inTrans);
        return this._iReportDefinitionGroupID;
      } finally {
        if (inTrans == true) {
          Connection.RollbackTrans("RPReportDefinitionGroups", inTrans);
        }
      }
    }

    /// <summary>
    /// Removes the group and all its detail rows as one transaction. A failure in either delete
    /// rolls back both.
    /// </summary>
    public void Delete(int iReportDefinitionGroupID) {
      bool inTrans = false;
      SQLStatement sqlStat = null;

      try {
        // Non-positive IDs are ignored without error, before any rights check.
        if (iReportDefinitionGroupID <= 0) {
          //no record to delete
          return;
        }
        Core.CheckRights("SHReportGroups", Core.CO_RIGHTS_ENUM.CO_RIGHTS_DELETE);
        sqlStat = new SQLStatement();
        Connection.BeginTrans("DeleteRPReportDefinitionGroup", ref inTrans);

        // Details are deleted before the header so that no detail row is left pointing at a
        // removed group.
        sqlStat.Reset("RPReportDefinitionGroupDetails");
        sqlStat.Where.Append("ReportDefinitionGroupID = [@ReportDefinitionGroupID]");
        sqlStat.Where.addInt("@ReportDefinitionGroupID", iReportDefinitionGroupID);
        Connection.ExecuteStatement(sqlStat, SQLStatement.StatementType.stDelete);

        sqlStat.Reset("RPReportDefinitionGroups");
        sqlStat.Where.Append("ReportDefinitionGroupID = [@ReportDefinitionGroupID]");
        sqlStat.Where.addInt("@ReportDefinitionGroupID", iReportDefinitionGroupID);
        Connection.ExecuteStatement(sqlStat, SQLStatement.StatementType.stDelete);

        sqlStat = null;
        Connection.CommitTrans("DeleteRPReportDefinitionGroup", ref inTrans);
      }
      finally {
        if (inTrans == true) Connection.RollbackTrans("DeleteRPReportDefinitionGroup", inTrans);
      }
    }

    /// <summary>
    /// Builds a detail without touching Details or the database; the caller adds it to Details and
    /// calls Save to store it. Each field is set only when its lookup finds a row. The detail ID
    /// and group ID stay IDNull.
    /// </summary>
    public CoSHReportDefinitionGroupDetails LoadNewDetail(int reportDefinitionID, int exportFormatID) {
      CoSHReportDefinitionGroupDetails detail = new CoSHReportDefinitionGroupDetails();
      SQLString sqlSQLString = new SQLString();
      sqlSQLString.Append("SELECT ReportDefinitionID, ReportDefinition, [Description] FROM dbo.RPReportDefinitions WHERE ReportDefinitionID = [@ReportDefinitionID]");
      sqlSQLString.addID("@ReportDefinitionID", reportDefinitionID);
      Results rsResult;
      if (DG.DB.Connection.ExecuteSQLStringWithRs(sqlSQLString, out rsResult)) {
        detail.ReportDefinitionID = reportDefinitionID;
        detail.ReportDefinition = rsResult.FieldValueString("ReportDefinition");
        detail.Description = rsResult.FieldValueString("Description");
      }
      DG.DB.Connection.CloseResults(rsResult);

      sqlSQLString.Reset();
      sqlSQLString.Append("SELECT FormatName FROM dbo.SHCrystalExportFormats WHERE CrystalExportFormatID = [@CrystalExportFormatID]");
      sqlSQLString.addID("@CrystalExportFormatID", exportFormatID);
      if (DG.DB.Connection.ExecuteSQLStringWithRs(sqlSQLString, out rsResult)) {
        detail.CrystalExportFormatID = exportFormatID;
        detail.FormatName = rsResult.FieldValueString("FormatName");
      }
      DG.DB.Connection.CloseResults(rsResult);
      return detail;
    }

    #endregion
  }
}
