/*
 * Represents one SHTaxAuthorityTaxFlags row, which links a tax authority to a tax flag with an
 * override rate, a rate type and exception IDs. Save picks an insert, an update or a delete from
 * AuthorityTaxFlagID and the Deleted mark. Each write is wrapped in its own named BeginTrans and
 * CommitTrans, with a rollback in finally while flag is still set.
 */
using DG.DB;
using DG.DB.Utils;
using DG.EA.BL;
using DG.Utils;
using System.Runtime.InteropServices;


#nullable disable
namespace DG.EA.BL
{
  using DG.Environment;
  [ProgId("CoSHTaxAuthorityTaxFlag_NET.CoSHTaxAuthorityTaxFlag")]
  public class CoSHTaxAuthorityTaxFlag : ICoCollectable
  {
    private const string ME_NAME = "CoShTaxAuthorityTaxFlag";

    public int AuthorityTaxFlagID { get; set; }

    public int TaxAuthorityID { get; set; }

    public double OverRideRate { get; set; }

    public int RateType { get; set; }

    public int TaxFlagID { get; set; }

    public int TaxFlag { get; set; }

    public string TaxFlagName { get; set; } = string.Empty;

    public int ItemUnitExceptionID { get; set; }

    public int TaxFlagExceptionID { get; set; }

    /// <summary>
    /// Soft-delete mark set by the collection's Remove and undone by TaxFlagExists. Save acts on
    /// it.
    /// </summary>
    public bool Deleted { get; set; }

    /// <summary>
    /// An unsaved row (ID 0 or less) that is marked deleted is skipped, and an unsaved row that is
    /// not marked is inserted. A stored row is deleted if marked and updated otherwise.
    /// </summary>
    public void Save()
    {
      if (this.AuthorityTaxFlagID <= 0)
      {
        if (this.Deleted)
          return;
        this.InsertRecord();
      }
      else if (this.Deleted)
        this.DeleteRecord();
      else
        this.UpdateRecord(this.AuthorityTaxFlagID);
    }

    /// <summary>
    /// TaxAuthorityID and CreatorID are not rewritten, and LastUpdate comes from the server's
    /// GETDATE().
    /// </summary>
    private void UpdateRecord(int AuthorityTaxFlagID)
    {
      bool flag = false;
      try
      {
        Connection.BeginTrans("SHAuthorityTaxFlagsUpdate", ref flag);
        SQLStatement sqlStatement = new SQLStatement();
        sqlStatement.Reset("SHTaxAuthorityTaxFlags");
        sqlStatement.addDouble("OverRideRate", this.OverRideRate);
        sqlStatement.addInt("RateType", this.RateType);
        sqlStatement.addInt("TaxFlagID", this.TaxFlagID);
        sqlStatement.addInt("TaxFlag", this.TaxFlag);
        sqlStatement.addZNInt("ItemUnitExceptionID", this.ItemUnitExceptionID);
        sqlStatement.addZNInt("TaxFlagExceptionID", this.TaxFlagExceptionID);
        sqlStatement.addString("UpdatorID", Common.AppUserName);
        sqlStatement.addPreparedString("LastUpdate", "GETDATE()");
        sqlStatement.Where.Append("AuthorityTaxFlagID = [@AuthorityTaxFlagID]");
        sqlStatement.Where.addInt("@AuthorityTaxFlagID", AuthorityTaxFlagID);
        Connection.ExecuteStatement(sqlStatement, SQLStatement.StatementType.stUpdateStatement);
        sqlStatement = (SQLStatement) null;
        Connection.CommitTrans("SHAuthorityTaxFlagsUpdate", ref flag);
      }
      finally
      {
        if (flag)
          Connection.RollbackTrans("SHAuthorityTaxFlagsUpdate", flag);
      }
    }

    /// <summary>
    /// No AuthorityTaxFlagID column is written, and this object's AuthorityTaxFlagID is not changed
    /// afterwards.
    /// </summary>
    private void InsertRecord()
    {
      bool flag = false;
      try
      {
        Connection.BeginTrans("SHAuthorityTaxFlagsInsert", ref flag);
        SQLStatement sqlStatement = new SQLStatement();
        sqlStatement.Reset("SHTaxAuthorityTaxFlags");
        sqlStatement.addInt("TaxAuthorityID", this.TaxAuthorityID);
        sqlStatement.addDouble("OverRideRate", this.OverRideRate);
        sqlStatement.addInt("RateType", this.RateType);
        sqlStatement.addInt("TaxFlagID", this.TaxFlagID);
        sqlStatement.addInt("TaxFlag", this.TaxFlag);
        sqlStatement.addZNInt("ItemUnitExceptionID", this.ItemUnitExceptionID);
        sqlStatement.addZNInt("TaxFlagExceptionID", this.TaxFlagExceptionID);
        sqlStatement.addString("CreatorID", Common.AppUserName);
        sqlStatement.addString("UpdatorID", Common.AppUserName);
        Connection.ExecuteStatement(sqlStatement, SQLStatement.StatementType.stInsertStatement, false);
        sqlStatement = (SQLStatement) null;
        Connection.CommitTrans("SHAuthorityTaxFlagsInsert", ref flag);
      }
      finally
      {
        if (flag)
          Connection.RollbackTrans("SHAuthorityTaxFlagsInsert", flag);
      }
    }

    /// <summary>
    /// Because of the guard, calling this on an unsaved row does nothing and opens no transaction.
    /// </summary>
    public void DeleteRecord()
    {
      bool flag = false;
      try
      {
        if (this.AuthorityTaxFlagID > 0)
        {
          Connection.BeginTrans("SHAuthorityTaxFlagsDelete", ref flag);
          string sql = "DELETE FROM SHTaxAuthorityTaxFlags ";
          sql = sql + " Where AuthorityTaxFlagID = " + this.AuthorityTaxFlagID.ToString();
          Connection.Execute(sql);
          Connection.CommitTrans("SHAuthorityTaxFlagsDelete", ref flag);
        }
      }
      finally
      {
        if (flag)
          Connection.RollbackTrans("SHAuthorityTaxFlagsDelete", flag);
      }
    }
  }
}
