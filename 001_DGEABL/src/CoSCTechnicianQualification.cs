/*
 * Represents one link between a technician and a qualification code, kept as a row of
 * SCTechnicianQualifications, with the code text and description read from SCQualificationCodes
 * for display. Load runs a join for one ID and hands the row to LoadRS, while
 * PopulateDisplayValues refreshes only the display text from the code table. Save writes inside a
 * transaction: it deletes when the Deleted flag is set, inserts when the ID is 0 and updates
 * otherwise, then returns the ID. Equal, Assign and Clone support collection handling, matching
 * entries either by a shared positive ID or by the technician and qualification code pair.
 */
using DG.DB;
using DG.Utils;

namespace DG.EA.BL
{
  [System.Runtime.InteropServices.ProgId("CoSCTechnicianQualification_NET.CoSCTechnicianQualification")]
  public class CoSCTechnicianQualification : DG.Utils.ICoCollectable, IClonableObject, IDeletableObject, IEqualityObject
  {
    const string ME_NAME = "CoSCTechnicianQualification";

    private int _lTechnicianQualificationID;
    private int _lTechnicianID;
    private int _lQualificationCodeID;
    private string _sQualificationCode = string.Empty;
    private string _sDescription = string.Empty;
    private bool _bDeleted;

    public int TechnicianQualificationID
    {
      get { return _lTechnicianQualificationID; }
      set { _lTechnicianQualificationID = value; }
    }
    public int QualificationCodeID
    {
      get { return _lQualificationCodeID; }
      set { _lQualificationCodeID = value; }
    }
    public string QualificationCode
    {
      get { return _sQualificationCode; }
      set { _sQualificationCode = value; }
    }
    public string Description
    {
      get { return _sDescription; }
      set { _sDescription = value; }
    }
    public int TechnicianID
    {
      get { return _lTechnicianID; }
      set { _lTechnicianID = value; }
    }

    //implements DG.Utils.ICoCollectable
    public string DebugDisplay
    {
      // Joins the three IDs, for example "12, 5, 3" for entry 12, technician 5, code 3.
      get { return (_lTechnicianQualificationID.ToString() + ", " + _lTechnicianID.ToString() + ", " + _lQualificationCodeID.ToString()); }
    }

    //implements DG.Utils.ICoCollectable
    public int ID
    {
      get { return _lTechnicianQualificationID; }
    }

    //implements IDeletableObject
    public bool Deleted
    {
      get { return _bDeleted; }
      set { _bDeleted = value; }
    }

    public CoSCTechnicianQualification()
    {
    }

    ~CoSCTechnicianQualification()
    {
    }

    private void Dispose()
    {
    }

    //implements IEqualityObject 
    public bool Equal(object oRVal)
    {
      // The cast throws InvalidCastException when the argument is any other type.
      return Equal((CoSCTechnicianQualification)oRVal);
    }

    public bool Equal(CoSCTechnicianQualification oRVal)
    {
      bool ret = false;
      ret = false;
      // An ID of 0 never matches on its own, so two unsaved entries are equal only through the
      // pair test; e.g. two new entries with ID 0, technician 5 and code 3 are equal, while IDs 7
      // and 7 match whatever their codes.
      if ((oRVal.TechnicianQualificationID == _lTechnicianQualificationID && oRVal.TechnicianQualificationID > 0) || 
        (_lTechnicianID == oRVal.TechnicianID && _lQualificationCodeID == oRVal.QualificationCodeID))
      {
        ret = true;
      }
      return ret;
    }

    /// <summary>
    /// Copies the IDs and display text but not the Deleted flag, so a clone made through Clone
    /// always starts with Deleted false.
    /// </summary>
    public void Assign(CoSCTechnicianQualification oRVal)
    {
      this._lTechnicianQualificationID = oRVal.TechnicianQualificationID;
      this._lTechnicianID = oRVal.TechnicianID;
      this._lQualificationCodeID = oRVal.QualificationCodeID;
      this.QualificationCode = oRVal.QualificationCode;
      this.Description = oRVal.Description;
    }

    //implements IClonableObject 
    public object Clone()
    {
      CoSCTechnicianQualification pNew = new CoSCTechnicianQualification();
      pNew.Assign(this);
      return pNew;
    }

    //implements IDeletableObject 
    public void Delete()
    {
      string sSQL = string.Empty;
      
      SQLStatement cSQL = new SQLStatement();

      //Reset the sql Statement.
      cSQL.Reset("SCTechnicianQualifications");
      // Removes the row by this object's ID only; Save calls this after opening its transaction
      // when Deleted is set.
      cSQL.Where.Append("TechnicianQualificationID = [@TechnicianQualificationID]");
      cSQL.Where.addInt("@TechnicianQualificationID", _lTechnicianQualificationID);
      Connection.ExecuteStatement(cSQL, SQLStatement.StatementType.stDelete);
      
      cSQL = null;
    }

    /// <summary>
    /// Clears only the three IDs; QualificationCode, Description and Deleted keep their current
    /// values.
    /// </summary>
    public void InitializeValues()
    {
      _lTechnicianQualificationID = 0;
      _lQualificationCodeID = 0;
      _lTechnicianID = 0;
    }

    public bool LoadRS(Results rs)
    {
      _lTechnicianQualificationID = rs.FieldValueInt("TechnicianQualificationID");
      _lQualificationCodeID = rs.FieldValueInt("QualificationCodeID");
      _lTechnicianID = rs.FieldValueInt("TechnicianID");
      QualificationCode = rs.FieldValueString("QualificationCode");
      Description = rs.FieldValueString("Description");
      return true;
    }

    public void PopulateDisplayValues()
    {
      Results cRs = null;
      string sSql = string.Empty;
      
      // The ID is an int, so only its digits enter the SQL text; when no row comes back,
      // QualificationCode and Description are left unchanged.
      sSql = "SELECT QualificationCode, Description FROM SCQualificationCodes WHERE QualificationCodeID = " + _lQualificationCodeID.ToString();

      if (Connection.GetResults(sSql, out cRs))
      {
        QualificationCode = cRs.FieldValueString("QualificationCode");
        Description = cRs.FieldValueString("Description");
      }

      Connection.CloseResults(cRs);
    }

    /// <summary>
    /// Loads a Technician Qualification.
    /// </summary>
    /// <param name="lID">the ID of the Technician Qualification to load.</param>
    public bool Load(int lID)
    {
      bool ret = false;
      string sSql = string.Empty;
      Results cRs = null;
      bool bFoundOne = false;

      bFoundOne = false;
      // IDs of 0 or below skip the query, clear the IDs and return false.
      if (lID < 1)
      {
        InitializeValues();
      }
      else
      {
        sSql = "SELECT q.QualificationCode, q.Description, tq.* FROM SCTechnicianQualifications tq INNER JOIN SCQualificationCodes q ON q.QualificationCOdeID = tq.QualificationCodeID " +
          " WHERE tq.TechnicianQualificationID= " + lID.ToString();
        if (Connection.GetResults(sSql, out cRs))
        {
          // LoadRS always returns true, so the result is true exactly when GetResults found a row.
          bFoundOne = LoadRS(cRs);
        }
        else
        {
          InitializeValues();
        }

        ret = bFoundOne;
      }

      // Runs on every path, including the early return for IDs below 1 where cRs is still null.
      Connection.CloseResults(cRs);
      return ret;
    }

    /// <summary>
    /// Saves a Technician Qualification
    /// </summary>
    /// <returns>the Technician Qualification ID.</returns>
    public int Save(int lTechnicianID)
    {
      int ret = 0;
      bool bAssignID = false;
      bool bTransOpened = false;
      SQLStatement cSql = new SQLStatement();

      try
      {
        // The technician passed in replaces the stored TechnicianID before anything is written,
        // even when the entry is only being deleted.
        _lTechnicianID = lTechnicianID;

        // BeginTrans reports through bTransOpened whether a transaction was opened; the finally
        // block rolls back whenever that flag is still true after the try block.
        Connection.BeginTrans("CoSCTechnicianQualification_Save", ref bTransOpened);

        if (_bDeleted)
        {
          Delete();
        }
        else
        {
          //Reset the sql Statement.
          cSql.Reset("SCTechnicianQualifications");
          cSql.addInt("QualificationCodeID", _lQualificationCodeID);
          cSql.addInt("TechnicianID", _lTechnicianID);

          // An ID of 0 means the row has not been saved; the value returned by the insert becomes
          // the entry's ID.
          if (_lTechnicianQualificationID == 0)
          {
            bAssignID = true;
            _lTechnicianQualificationID = Connection.ExecuteStatement(cSql, SQLStatement.StatementType.stInsert);
          }
          else
          {
            bAssignID = false;
            cSql.Where.Append("TechnicianQualificationID = [@TechnicianQualificationID]");
            cSql.Where.addInt("@TechnicianQualificationID", _lTechnicianQualificationID);
            Connection.ExecuteStatement(cSql, SQLStatement.StatementType.stUpdate);
          }
        }
        Connection.CommitTrans("CoSCTechnicianQualification_Save", ref bTransOpened);
        // After a delete this returns the ID of the removed row, not 0.
        ret = _lTechnicianQualificationID;
        cSql = null;                
      }
      finally
      {
        if (bTransOpened)
        {
          // When an insert is rolled back, the ID it assigned is reset to 0 so a later Save
          // inserts again instead of updating a row that no longer exists.
          if (bAssignID) { _lTechnicianQualificationID = 0; }
          Connection.RollbackTrans("CoSCTechnicianQualification_Save", bTransOpened);
        }
      }

      return ret;
    }
  }

}
