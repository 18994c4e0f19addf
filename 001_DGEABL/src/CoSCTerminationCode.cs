/*
 * Reads, writes and deletes one row of SCTerminationCodes through parameterised SQL. Load fills
 * the properties from the row with the given ID, or resets them to defaults when none is found.
 * Save inserts while the ID is still the null ID and updates otherwise, stamping the updator and
 * last update time on every save and the creator and creation time only on insert. Delete removes
 * a row by an ID passed in rather than by the loaded one.
 */
using System;
using System.Linq;
using DG.DB;
using DG.Environment;
using DG.Exceptions;

namespace DG.EA.BL
{
  [System.Runtime.InteropServices.ProgId("CoSCTerminationCode_NET.CoSCTerminationCode")]
  public class CoSCTerminationCode
  {
    const string ME_NAME = "CoSCTerminationCode";

    /// <summary>
    /// Starts at IDNull so that the first Save of a new object inserts.
    /// </summary>
    private int _lTerminationCodeID = DG.DB.Utils.Basic.IDNull;
    public string TerminationCode { get; set; } = string.Empty;    
    public string Description { get; set; } = string.Empty;
    public bool Active { get; set; }


    public CoSCTerminationCode()
      : base()
    {
    }

    public int ID
    {
      get { return _lTerminationCodeID; }
    }

    /// <summary>
    /// Loads a Termination Code given the termination code id
    /// </summary>
    /// <param name="lTerminationCodeID">the termination code id to load</param>
    /// <returns>true indicates that the termination code was successfuly loaded</returns>
    public bool Load(int lTerminationCodeID)
    {                  
      bool ret = false;
      Results cRs = null;
      SQLString cSql = new SQLString();
      try
      {
        cSql.Append("SELECT * FROM SCTerminationCodes WHERE TerminationCodeID = [@TerminationCodeID]");
        cSql.addInt("@TerminationCodeID", lTerminationCodeID);        

        if (Connection.ExecuteSQLStringWithRs(cSql, out cRs))
        {
          // The ID is taken from the argument only once a row has been returned.
          _lTerminationCodeID = lTerminationCodeID;
          TerminationCode = cRs.FieldValueString("TerminationCode");
          Description = cRs.FieldValueString("Description");
          Active = cRs.FieldValueBool("Active");         
          ret = true;
        }
        else
        {
          // A missing row resets everything; Active becomes true here, whereas a freshly
          // constructed object has Active false.
          _lTerminationCodeID = DG.DB.Utils.Basic.IDNull;
          TerminationCode = "";
          Description = "";
          Active = true;          
          ret = false;
        }

        Connection.CloseResults(cRs);
        cRs = null;
        cSql = null;

        return ret;
      }
      catch(Exception pex)
      {
        // Results are closed before the exception is reissued, so a failing read does not leave
        // them open.
        Connection.CloseResults(cRs);        
        throw DG.Exceptions.Utils.ReissuedException(pex);
      }                                                       
    }

    /// <summary>
    /// Saves a Termination Code.    
    /// </summary>
    /// <returns>the ID of the saved Termination Code.</returns>
    public int Save()
    {
      bool bTransOpened = false;
      try
      {
        SQLStatement cSql = new SQLStatement();

        Connection.BeginTrans("CoSCTerminationCode.Save", ref bTransOpened);

        cSql.Reset("SCTerminationCodes");

        cSql.addString("TerminationCode", TerminationCode);
        cSql.addString("Description", Description);
        cSql.addBool("Active", Active);
        cSql.addString("UpdatorID", DG.Environment.Common.AppUserName);
        // LastUpdate is set to the SQL GETDATE() expression rather than to a value computed in
        // code.
        cSql.addPreparedString("LastUpdate", "GETDATE()");

        if (_lTerminationCodeID == DB.Utils.Basic.IDNull)
        {
          cSql.addString("CreatorID", DG.Environment.Common.AppUserName);
          cSql.addPreparedString("CreateDate", "GETDATE()");

          // bUseIdentityForResult makes the insert return the new identity, which becomes this
          // object's ID, so later Saves update that row.
          _lTerminationCodeID = Connection.ExecuteStatement(cSql, SQLStatement.StatementType.stInsert, bUseIdentityForResult: true);
        }
        else
        {
          cSql.Where.Append("TerminationCodeID = [@TerminationCodeID]");
          cSql.Where.addInt("@TerminationCodeID", _lTerminationCodeID);
          Connection.ExecuteStatement(cSql, SQLStatement.StatementType.stUpdate);
        }

        Connection.CommitTrans("CoSCTerminationCode.Save", ref bTransOpened);
        cSql = null;
        return _lTerminationCodeID;
      }
      finally
      {
        // A still-set flag means the commit was not reached, so the transaction is rolled back and
        // the exception continues.
        if (bTransOpened) { Connection.RollbackTrans("CoSCTerminationCode.Save", bTransOpened); }
      }
    }

    /// <summary>
    /// Deletes a Termination Code
    /// </summary>
    /// <param name="lTerminationCodeID">the termination code id to delete</param>
    public bool Delete(int lTerminationCodeID)
    {
      // Ignores this object's own ID and fields, deleting whatever ID is passed, and returns true
      // once the statement has run.
      SQLStatement cSql = new SQLStatement();

      //Reset the sql Statement.
      cSql.Reset("SCTerminationCodes");
      cSql.Where.Append("TerminationCodeID = [@TerminationCodeID]");
      cSql.Where.addInt("@TerminationCodeID", lTerminationCodeID);
      Connection.ExecuteStatement(cSql, SQLStatement.StatementType.stDelete);            

      cSql = null;
      return true;

    }
  }
}
