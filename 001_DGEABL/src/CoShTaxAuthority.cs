/*
 * Holds one tax authority row from SHTaxAuthorities together with its per-tax-flag rows in
 * Details, and loads, saves and deletes them. Load either resets the fields for IDNull or reads
 * the row and then reloads Details. Save checks that the name is unique and lets Details add or
 * remove the NONE flag row. It then rebuilds the TaxFlags mask from the undeleted rows and inserts
 * or updates inside a transaction that also saves every detail. Delete removes the flag rows and
 * then the authority row for a given ID.
 */
using System;
using DG.DB;
using DG.DB.Utils;
using DG.EA.BL;
using DG.Exceptions;
using DG.Utils;
using DG.Utils.Obsolete.Conversion;
using DG.Resources;
using System.Runtime.InteropServices;


#nullable disable
namespace DG.EA.BL
{
  using DG.Environment;
  [ProgId("CoShTaxAuthority_NET.CoShTaxAuthority")]
  public class CoShTaxAuthority : ICoCollectable
  {
    private const string ME_NAME = "CoShTaxAuthority";
    private Core.CoGLAcctProtection _objAcctProtection_LiabilityGLID;

    /// <summary>
    /// Read-only view of _iTaxAuthorityID. Save treats IDNull in that backing property as the sign
    /// of a new record.
    /// </summary>
    public int TaxAuthorityID => this._iTaxAuthorityID;

    public int _iTaxAuthorityID { get; set; } = Basic.IDNull;

    public string TaxAuthority { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public int LiabilityGLID { get; set; }

    public double Rate { get; set; }

    public int TaxFlags { get; set; }

    public int InvoiceExceptionID { get; set; }

    public int AuthorityTypeID { get; set; }

    public bool Active { get; set; }

    public string State { get; set; } = string.Empty;

    public int VendorID { get; set; } = Basic.IDNull;

    public string AuthorityLinkID { get; set; } = string.Empty;

    /// <summary>
    /// The first access builds the protection object and loads it for the
    /// SHTaxAuthorities.LiabilityGLID column; later accesses reuse it.
    /// </summary>
    public Core.CoGLAcctProtection AcctProtection_LiabilityGLID
    {
      get
      {
        if (this._objAcctProtection_LiabilityGLID == null)
        {
          this._objAcctProtection_LiabilityGLID = new Core.CoGLAcctProtection();
          this._objAcctProtection_LiabilityGLID.Load("SHTaxAuthorities", "LiabilityGLID");
        }
        return this._objAcctProtection_LiabilityGLID;
      }
    }

    public int TaxConsumptionTypeID { get; set; } = Basic.IDNull;

    public int VatInputLiabilityGLID { get; set; } = Basic.IDNull;

    public CoSHTaxAuthorityTaxFlags Details { get; set; } = new CoSHTaxAuthorityTaxFlags();

    public int TaxBillingCycleID { get; set; } = Basic.IDNull;

    public DateTime TaxCycleStart { get; set; } = Basic.DateNull;

    public DateTime TaxCycleEnd { get; set; } = Basic.DateNull;

    public CoShTaxAuthority()
    {
    }

    /// <summary>
    /// Sets only the ID without reading anything, so a later Save goes down the update path for
    /// that ID.
    /// </summary>
    public CoShTaxAuthority(int iAuthorityId) => this._iTaxAuthorityID = iAuthorityId;

    /// <summary>
    /// Returns this for chaining. For IDNull every field is reset to blank defaults with Active
    /// true, and Details is left as it was.
    /// </summary>
    public CoShTaxAuthority Load(int lTaxAuthorityID)
    {
      if (lTaxAuthorityID == Basic.IDNull)
      {
        this._iTaxAuthorityID = Basic.IDNull;
        this.TaxAuthority = "";
        this.Description = "";
        this.LiabilityGLID = Basic.IDNull;
        this.Rate = 0.0;
        this.TaxFlags = 0;
        this.AuthorityLinkID = "";
        this.State = "";
        this.AuthorityTypeID = Basic.IDNull;
        this.InvoiceExceptionID = Basic.IDNull;
        this.VendorID = Basic.IDNull;
        this.Active = true;
        this.TaxConsumptionTypeID = Basic.IDNull;
        this.VatInputLiabilityGLID = Basic.IDNull;
        this.TaxBillingCycleID = Basic.IDNull;
        this.TaxCycleStart = Basic.DateNull;
        this.TaxCycleEnd = Basic.DateNull;
      }
      else
      {
        Results results = (Results) null;
        string str = "SELECT * FROM SHTaxAuthorities WHERE TaxAuthorityID = " + lTaxAuthorityID.ToString();
        try
        {
          // When no row comes back, the fields keep their previous values and _iTaxAuthorityID is
          // unchanged, yet Details is still reloaded for the requested ID.
          if (Connection.GetResults(str, out results))
          {
            this._iTaxAuthorityID = lTaxAuthorityID;
            this.TaxAuthority = ConvertNull.Zns(results.FieldValueString("TaxAuthority"));
            this.Description = ConvertNull.Zns(results.FieldValueString("Description"));
            this.LiabilityGLID = results.FieldValueInt("LiabilityGLID");
            this.Rate = results.FieldValueDouble("Rate");
            this.TaxFlags = results.FieldValueInt("TaxFlags");
            this.AuthorityLinkID = results.NZFieldValueString("AuthorityLinkID");
            this.State = results.FieldValueString("State");
            this.AuthorityTypeID = results.FieldValueInt("AuthoritytypeID");
            this.InvoiceExceptionID = results.NZFieldValueInt("InvoiceExceptionID");
            this.VendorID = results.NZFieldValueInt("VendorID");
            this.Active = results.FieldValueBool("Active");
            this.TaxConsumptionTypeID = results.FieldValueInt("TaxConsumptionTypeID");
            this.VatInputLiabilityGLID = results.NZFieldValueInt("VatInputLiabilityGLID");
            this.TaxBillingCycleID = results.NZFieldValueInt("TaxBillingCycleID");
            this.TaxCycleStart = results.NZFieldValueDateTime("TaxCycleStart");
            this.TaxCycleEnd = results.NZFieldValueDateTime("TaxCycleEnd");
          }
        }
        finally
        {
          // Runs even if a field read throws, so the result set is always closed.
          Connection.CloseResults(results);
        }
        this.LoadDetail(lTaxAuthorityID);
      }
      return this;
    }

    private void LoadDetail(int lTaxAuthorityID) => this.Details.Load(lTaxAuthorityID);

    public CoSHTaxAuthorityTaxFlag CreateTaxFlagDetail() => new CoSHTaxAuthorityTaxFlag();

    /// <summary>
    /// Throws InformationalException with the "ThisTaxAuthorityIsAlreadyInUse" message when
    /// General.ValidateUnique rejects the TaxAuthority name, passing the current ID.
    /// </summary>
    public void Validate()
    {
      if (!General.ValidateUnique("TaxAuthorityID", "ShTaxAuthorities", "TaxAuthority = " + Basic.SQLQuotedString(this.TaxAuthority), this.TaxAuthorityID))
        throw new InformationalException(Strings.MessageStringGet("CoShTaxAuthority", "ThisTaxAuthorityIsAlreadyInUse"));
    }

    /// <summary>
    /// Validation runs first, so a duplicate name stops the save before anything changes. The
    /// new-record test is taken before the NONE flag handling. That handling must come before the
    /// mask calculation so an added or removed NONE row is counted. Returns the authority ID.
    /// </summary>
    public int Save()
    {
      this.Validate();
      bool flag = this._iTaxAuthorityID == Basic.IDNull;
      this.Details.ManageNoneDefaultTaxFlag(this._iTaxAuthorityID);
      this.CalcTaxFlagBitMask();
      if (flag)
        return this.InsertRecord();
      this.UpdateRecord(this._iTaxAuthorityID);
      return this._iTaxAuthorityID;
    }

    /// <summary>
    /// Sums the TaxFlag bit values of the rows not marked deleted; for example, rows with bits 2
    /// and 8 give 10.
    /// </summary>
    private void CalcTaxFlagBitMask()
    {
      this.TaxFlags = 0;
      for (int index = 0; index < this.Details.Count; ++index)
      {
        if (!this.Details[index].Deleted)
          this.TaxFlags += this.Details[index].TaxFlag;
      }
    }

    /// <summary>
    /// CommitTrans receives flag by ref. The finally block rolls back while flag is still set,
    /// which covers an exception that skips the commit.
    /// </summary>
    private int InsertRecord()
    {
      int num1 = 0;
      int num2 = 0;
      bool flag = false;
      try
      {
        Core.CheckRights("ShTaxAuthorities", Core.CO_RIGHTS_ENUM.coRightsINSERT);
        Connection.BeginTrans("CoShTaxAuthority.InsertRecord", ref flag);
        // The new ID is taken from the counter for ShTaxAuthorities.TaxAuthorityID before the row
        // is written.
        num2 = (int) Core.GetCounter("ShTaxAuthorities", "TaxAuthorityID");
        SQLStatement sqlStatement = new SQLStatement();
        sqlStatement.Reset("ShTaxAuthorities");
        sqlStatement.addInt("TaxAuthorityID", num2);
        sqlStatement.addString("TaxAuthority", this.TaxAuthority);
        sqlStatement.addString("Description", this.Description);
        sqlStatement.addInt("LiabilityGLID", this.LiabilityGLID);
        sqlStatement.addDouble("Rate", this.Rate);
        sqlStatement.addString("State", this.State);
        sqlStatement.addInt("TaxFlags", this.TaxFlags);
        sqlStatement.addZNInt("InvoiceExceptionID", this.InvoiceExceptionID);
        sqlStatement.addZNInt("AuthorityTypeID", this.AuthorityTypeID);
        sqlStatement.addZNString("AuthorityLinkID", this.AuthorityLinkID);
        sqlStatement.addZNInt("VendorID", this.VendorID);
        sqlStatement.addBool("Active", this.Active);
        sqlStatement.addString("CreatorID", Common.AppUserName);
        sqlStatement.addString("UpdatorID", Common.AppUserName);
        sqlStatement.addInt("TaxConsumptionTypeID", this.TaxConsumptionTypeID);
        sqlStatement.addZNInt("VatInputLiabilityGLID", this.VatInputLiabilityGLID);
        sqlStatement.addZNInt("TaxBillingCycleID", this.TaxBillingCycleID);
        sqlStatement.addZNDate("TaxCycleStart", this.TaxCycleStart);
        sqlStatement.addZNDate("TaxCycleEnd", this.TaxCycleEnd);
        Connection.ExecuteStatement(sqlStatement, SQLStatement.StatementType.stInsertStatement, false);
        sqlStatement = (SQLStatement) null;
        // Every detail, including those marked deleted, gets the new authority ID and is saved.
        // Each detail's Save decides whether to insert, update, delete or skip it.
        for (int index = 0; index < this.Details.Count; ++index)
        {
          this.Details[index].TaxAuthorityID = num2;
          this.Details[index].Save();
        }
        // The ID is stored only after all writes succeed, so an exception leaves the object still
        // treated as new.
        this._iTaxAuthorityID = num2;
        num1 = num2;
        Connection.CommitTrans("CoShTaxAuthority.InsertRecord", ref flag);
      }
      finally
      {
        if (flag)
          Connection.RollbackTrans("CoShTaxAuthority.InsertRecord", flag);
      }
      return num1;
    }

    /// <summary>
    /// Unlike the insert, this writes no CreatorID and sets LastUpdate with the server's GETDATE().
    /// </summary>
    private void UpdateRecord(int lTaxAuthorityID)
    {
      bool flag = false;
      try
      {
        Core.CheckRights("ShTaxAuthorities", Core.CO_RIGHTS_ENUM.coRightsUPDATE);
        Connection.BeginTrans("CoShTaxAuthority.UpdateRecord", ref flag);
        SQLStatement sqlStatement = new SQLStatement();
        sqlStatement.Reset("ShTaxAuthorities");
        sqlStatement.addString("TaxAuthority", this.TaxAuthority);
        sqlStatement.addString("Description", this.Description);
        sqlStatement.addInt("LiabilityGLID", this.LiabilityGLID);
        sqlStatement.addDouble("Rate", this.Rate);
        sqlStatement.addString("State", this.State);
        sqlStatement.addInt("TaxFlags", this.TaxFlags);
        sqlStatement.addZNInt("InvoiceExceptionID", this.InvoiceExceptionID);
        sqlStatement.addZNInt("AuthorityTypeID", this.AuthorityTypeID);
        sqlStatement.addZNString("AuthorityLinkID", this.AuthorityLinkID);
        sqlStatement.addZNInt("VendorID", this.VendorID);
        sqlStatement.addBool("Active", this.Active);
        sqlStatement.addString("UpdatorID", Common.AppUserName);
        sqlStatement.addPreparedString("LastUpdate", "GETDATE()");
        sqlStatement.addInt("TaxConsumptionTypeID", this.TaxConsumptionTypeID);
        sqlStatement.addZNInt("VatInputLiabilityGLID", this.VatInputLiabilityGLID);
        sqlStatement.addZNInt("TaxBillingCycleID", this.TaxBillingCycleID);
        sqlStatement.addZNDate("TaxCycleStart", this.TaxCycleStart);
        sqlStatement.addZNDate("TaxCycleEnd", this.TaxCycleEnd);
        sqlStatement.Where.Append("TaxAuthorityID = [@TaxAuthorityID]");
        sqlStatement.Where.addInt("@TaxAuthorityID", lTaxAuthorityID);
        Connection.ExecuteStatement(sqlStatement, SQLStatement.StatementType.stUpdateStatement, false);
        sqlStatement = (SQLStatement) null;
        // The details keep whatever TaxAuthorityID they already hold; Load and AddNoneTaxFlag set
        // it.
        for (int index = 0; index < this.Details.Count; ++index)
          this.Details[index].Save();
        Connection.CommitTrans("CoShTaxAuthority.UpdateRecord", ref flag);
      }
      finally
      {
        if (flag)
          Connection.RollbackTrans("CoShTaxAuthority.UpdateRecord", flag);
      }
    }

    /// <summary>
    /// Works on the ID passed in, not on this object's ID. The flag rows are deleted before the
    /// authority row, in one transaction, and the in-memory Details collection is not touched.
    /// </summary>
    public void Delete(int lTaxAuthorityID)
    {
      string str = string.Empty;
      bool flag = false;
      try
      {
        Core.CheckRights("ShTaxAuthorities", Core.CO_RIGHTS_ENUM.coRightsDELETE);
        Connection.BeginTrans("CoShTaxAuthority.Delete", ref flag);
        str = "DELETE FROM SHTaxAuthorityTaxFlags Where TaxAuthorityID = " + lTaxAuthorityID.ToString();
        Connection.Execute(str);
        str = "DELETE FROM ShTaxAuthorities WHERE TaxAuthorityID = " + lTaxAuthorityID.ToString();
        Connection.Execute(str);
        Connection.CommitTrans("CoShTaxAuthority.Delete", ref flag);
      }
      finally
      {
        if (flag)
          Connection.RollbackTrans("CoShTaxAuthority.Delete", flag);
      }
    }
  }
}
