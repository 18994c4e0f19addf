/*
 * Posts a receivables finance-charge run from the queued balances in Details. Invoice building
 * happens first, outside any transaction: for each customer one query returns the customer's
 * address and its queued charges summed per branch and division, and from those the method builds
 * a CoARInvoice and attaches it to the balance. Save then opens one transaction. It writes an
 * ARFinCharges header row, then for each balance it saves the invoice, writes an
 * ARFinChargeDetails row and copies the customer's queued distributions. Last it empties both
 * queue tables and stores the cutoff date as a company setting. Callers set the dates, periods,
 * accounts, batch and rates and fill Details before calling Save.
 */
using System;
using DG.DB;
using DG.DB.Utils;
using static DG.DB.Utils.Core;
using DG.Utils;

namespace DG.EA.BL
{
  using DG.Environment;
  /// -----------------------------------------------------------------------------
  /// <summary> CoARFinCharge </summary>
  /// -----------------------------------------------------------------------------
  [System.Runtime.InteropServices.ProgId("CoARFinCharge_NET.CoARFinCharge")]
  public class CoARFinCharge
  {
    #region private member variables
    private int						_lngDatePeriod;
    private int						_lngPeriod;
    private int						_lngARAccountID;
    private int						_lngFCAccountID;
    private int						_lngFCDeptID;
    private double					_dblAnnualRate;
    private double					_dblPeriodicRate;
    /// <summary>
    /// Starts as Basic.DateNull. Save uses it as the header Date and the invoice TransDate, and
    /// also as the invoice DueDate.
    /// </summary>
    private System.DateTime _dtmTransDate = Basic.DateNull;

    /// <summary>
    /// Assigned only after CommitTrans succeeds in Save, so it stays at its default whenever Save
    /// returns early or throws.
    /// </summary>
    private int						_lngFinChargeID;
    private string					_strBatch = System.String.Empty;
    /// <summary>
    /// MinCharge and MaxCharge are only written to the ARFinCharges header row; nothing in this
    /// class applies them to any amount.
    /// </summary>
    private currency				_curMinCharge = 0;
    private currency				_curMaxCharge = 0;
    private System.DateTime	_dtmStartDate = Basic.DateNull;
    private System.DateTime	_dtmCutoffDate = Basic.DateNull;
      
    /// <summary>
    /// Both protection objects are built lazily by their properties and then cached for the life of
    /// this instance.
    /// </summary>
    private CoGLAcctProtection _objAcctProtection_ARAccountID;
    private CoGLAcctProtection _objAcctProtection_FCAccountID;
    private CoARQFinChargeDetails _objDetails;
    #endregion
    #region public properties
    /// <summary>
    /// On first read this creates the protection object and loads it for the GLID column of
    /// ARInvoices. Later reads return the cached object.
    /// </summary>
    public CoGLAcctProtection AcctProtection_ARAccountID 
    {
      get
      {
        if (_objAcctProtection_ARAccountID == null)
        {
          _objAcctProtection_ARAccountID = new CoGLAcctProtection();
          _objAcctProtection_ARAccountID.Load("ARInvoices", "GLID");
        }
        return _objAcctProtection_ARAccountID;
      }
    }
    /// <summary>
    /// Loaded for the GLID column of ARInvoiceDetails on first read, then cached.
    /// </summary>
    public CoGLAcctProtection AcctProtection_FCAccountID 
    {
      get
      {
        if (_objAcctProtection_FCAccountID == null)
        {
          _objAcctProtection_FCAccountID = new CoGLAcctProtection();
          _objAcctProtection_FCAccountID.Load("ARInvoiceDetails", "GLID");
        }
        return _objAcctProtection_FCAccountID;
      }
    }
    /// <summary>
    /// Read lazily, so an unset or nulled Details yields a new empty collection. With no entries
    /// Save still writes a header row and still clears the queue tables.
    /// </summary>
    public CoARQFinChargeDetails Details
    {
      get
      {
        if (_objDetails == null) 
        {
          _objDetails = new CoARQFinChargeDetails();
        }
        return _objDetails;
      }
      set
      {
        _objDetails = value;
      }
    }
    /// <summary>
    /// The annual and periodic rates are only recorded on the header row. The charge amounts arrive
    /// already calculated on each detail.
    /// </summary>
    public double AnnualRate 
    {
      get 
      {
        return _dblAnnualRate;
      }
      set
      {
        _dblAnnualRate = value;
      }
    }
    public double PeriodicRate 
    {
      get 
      {
        return _dblPeriodicRate;
      }
      set
      {
        _dblPeriodicRate = value;
      }
    }

    public currency MinCharge 
    {
      get 
      {
        return _curMinCharge;
      }
      set
      {
        _curMinCharge = value;
      }
    }
    public currency MaxCharge 
    {
      get 
      {
        return _curMaxCharge;
      }
      set
      {
        _curMaxCharge = value;
      }
    }
    /// <summary>
    /// Appears in each invoice description along with StartDate. It is also saved as the
    /// FCLastCutoffDate company setting just before commit.
    /// </summary>
    public System.DateTime CutoffDate 
    {
      get 
      {
        return _dtmCutoffDate;
      }
      set
      {
        _dtmCutoffDate = value;
      }
    }
    public System.DateTime StartDate 
    {
      get 
      {
        return _dtmStartDate;
      }
      set
      {
        _dtmStartDate = value;
      }
    }
    public System.DateTime TransDate
    {
      get 
      {
        return _dtmTransDate;
      }
      set
      {
        _dtmTransDate = value;
      }
    }
    /// <summary>
    /// Becomes the GLID of every generated invoice and the GLID of the header row.
    /// </summary>
    public int ARAccountID 
    {
      get 
      {
        return _lngARAccountID;
      }
      set
      {
        _lngARAccountID = value;
      }
    }
    /// <summary>
    /// Set as the GLID of every invoice detail line and as the header CreditGLID. FCDeptID is the
    /// DeptID of each line and the header CreditDeptID.
    /// </summary>
    public int FCAccountID 
    {
      get 
      {
        return _lngFCAccountID;
      }
      set
      {
        _lngFCAccountID = value;
      }
    }
    public int FCDeptID 
    {
      get 
      {
        return _lngFCDeptID;
      }
      set
      {
        _lngFCDeptID = value;
      }
    }
    public int DatePeriod
    {
      get 
      {
        return _lngDatePeriod;
      }
      set
      { 
        _lngDatePeriod = value;
      }
    }
    public int Period
    {
      get 
      { 
        return _lngPeriod;
      }
      set
      { 
        _lngPeriod = value;
      }
    }
    /// <summary>
    /// Stored as the header Batch and as each invoice Reference.
    /// </summary>
    public string Batch
    {
      get 
      {
        return _strBatch;
      }
      set
      {
        _strBatch = value;
      }
    }
    #endregion

    /// <summary>
    /// Used to label the BeginTrans, CommitTrans and RollbackTrans calls in Save.
    /// </summary>
    private const string ME_NAME = "CoARFinCharge";
    /// -----------------------------------------------------------------------------
    /// <summary> Ensures that there is an AR Invoice on each Detail object
    /// </summary>
    /// <returns>True if success</returns>
    /// -----------------------------------------------------------------------------
    private bool PopulateInvoiceObjectOnAllDetails(IProgressIndicator oProgressListener)
    {
      // The progress counter cycles 1..100 and a step is reported only when it is 1. Index 0 bumps
      // it twice, so with 250 details the steps are reported at items 1, 100 and 200.
      int		 lngProgress = 1;
      int		 lngProgressIndex = 0;
      for (int lngIndex = 0; lngIndex < this.Details.Count; lngIndex++)
      {
        CoARQFinChargeDetail objBalance = this.Details[lngIndex];

        if (oProgressListener != null && lngProgress == 1)
        {
          lngProgressIndex++;
          oProgressListener.AdvanceStep("Preparing finance charges (" + (lngIndex + 1) + " of " + this.Details.Count + ")", lngProgressIndex);
          if (lngIndex == 0) { lngProgress++; }
        }
        if (lngProgress == 100) { lngProgress = 1; } else { lngProgress++; }

        // One batch gives two result sets. The first holds the customer's single address row. The
        // second holds the queued distribution amounts summed per branch and division.
        SQLString strSQL = new SQLString();
        strSQL.Append("SELECT c.CustomerName [MailToName], ");
        // When UseBillToAddress is 0 the mail-to fields come from the main address, otherwise from
        // the BillTo columns. The ship-to fields always use the main address.
        strSQL.Append("CASE WHEN c.UseBillToAddress = 0 THEN c.Attn ELSE c.BillToAttn END [MailToAttn], ");
        strSQL.Append("CASE WHEN c.UseBillToAddress = 0 THEN c.Address ELSE c.BillToAddress END [MailToAddress], ");
        strSQL.Append("CASE WHEN c.UseBillToAddress = 0 THEN c.City ELSE c.BillToCity END [MailToCity], ");
        strSQL.Append("CASE WHEN c.UseBillToAddress = 0 THEN c.State ELSE c.BillToState END [MailToState], ");
        strSQL.Append("CASE WHEN c.UseBillToAddress = 0 THEN c.Zip ELSE c.BillToZip END [MailToZip], ");
        strSQL.Append("CASE WHEN c.UseBillToAddress = 0 THEN c.Country ELSE c.BillToCountry END [MailToCountry],  ");
        strSQL.Append("c.CustomerName [ShipToName], c.Attn [ShipToAttn], c.Address [ShipToAddress], ");
        strSQL.Append("c.City [ShipToCity], c.State [ShipToState], c.Zip [ShipToZip], c.Country [ShipToCountry],  ");
        strSQL.Append("c.BranchID ");
        strSQL.Append(" FROM ARCustomers c ");
        strSQL.Append(" WHERE c.CustomerID = [@CustomerID] ");
        strSQL.Append(" \r\n");

        // The identity column gives each grouped row an ordinal, and the final SELECT returns rows
        // in that insertion order.
        strSQL.Append("DECLARE @ARInvoiceDetails TABLE( ");
        strSQL.Append("DetailID INT IDENTITY(1,1) NOT NULL, ");
        strSQL.Append("Branch VARCHAR(255) NOT NULL, ");
        strSQL.Append("Division VARCHAR(255) NOT NULL, ");
        strSQL.Append("BranchID INT NOT NULL, ");
        strSQL.Append("DivisionID INT NOT NULL, ");
        strSQL.Append("Amount MONEY NOT NULL)");
        strSQL.Append(" \r\n");

        strSQL.Append("INSERT INTO @ARInvoiceDetails( ");
        strSQL.Append("Branch, ");
        strSQL.Append("Division, ");
        strSQL.Append("BranchID, ");
        strSQL.Append("DivisionID, ");
        strSQL.Append("Amount ");
        strSQL.Append(") ");
        strSQL.Append("SELECT ");
        strSQL.Append("Branch = b.BranchName, ");
        strSQL.Append("Division = d.DivisionName, ");
        strSQL.Append("fcdd.BranchID, ");
        strSQL.Append("fcdd.DivisionID, ");
        strSQL.Append("Amount = SUM(fcdd.Amount) ");
        strSQL.Append("FROM ARQFinChargeDetailDistributions fcdd ");
        // The inner joins drop distribution rows whose branch or division has no match in
        // GLBranches or GLDivisions.
        strSQL.Append("  INNER JOIN GLBranches b ON b.BranchID = fcdd.BranchID ");
        strSQL.Append("  INNER JOIN GLDivisions d ON d.DivisionID = fcdd.DivisionID ");
        strSQL.Append("WHERE fcdd.CustomerID = [@CustomerID] ");
        strSQL.Append("GROUP BY fcdd.BranchID, fcdd.DivisionID, b.BranchName, d.DivisionName ");
        strSQL.Append("SELECT * ");
        strSQL.Append("FROM @ARInvoiceDetails ");
        strSQL.Append("ORDER BY DetailID ");

        // One parameter value serves both the customer query and the distribution query in the
        // batch.
        strSQL.addInt("@CustomerID", objBalance.CustomerID);

        Results objResults;
        // When the query fails, no invoice can be attached to this customer, so false is
        // returned and Save posts nothing.
        if (Connection.GetNestedResults(strSQL.getSQLString(), out objResults))
        {
          // The customer also fills BillToID and LocationID. Terms, sales rep and tax are cleared,
          // and Total, AdjTotal and Due all take the balance's Amount.
          CoARInvoice objInvoice = new CoARInvoice();
          objInvoice.InvoiceType		= "I";	//invoice
          objInvoice.Description		= "Finance Charge for period from " + _dtmStartDate.ToShortDateString() + " to " + _dtmCutoffDate.ToShortDateString();
          objInvoice.CustomerID		= objBalance.CustomerID;
          objInvoice.BillToID			= objBalance.CustomerID;
          objInvoice.LocationID		= objBalance.CustomerID;
          objInvoice.PONumber			= "";
          objInvoice.TermID			= Basic.IDNull;
          objInvoice.SalesRepID		= Basic.IDNull;			
          objInvoice.MailToAttn		= objResults.FieldValueString("MailToAttn");
          objInvoice.MailToName		= objResults.FieldValueString("MailToName");
          objInvoice.MailToAddress	= objResults.FieldValueString("MailToAddress");
          objInvoice.MailToCity		= objResults.FieldValueString("MailToCity");
          objInvoice.MailToState		= objResults.FieldValueString("MailToState");
          objInvoice.MailToZip		= objResults.FieldValueString("MailToZip");
          objInvoice.MailToCountry	= objResults.FieldValueString("MailToCountry");
          objInvoice.ShipToName		= objResults.FieldValueString("ShipToName");
          objInvoice.ShipToAttn		= objResults.FieldValueString("ShipToAttn");
          objInvoice.ShipToAddress	= objResults.FieldValueString("ShipToAddress");
          objInvoice.ShipToCity		= objResults.FieldValueString("ShipToCity");
          objInvoice.ShipToState		= objResults.FieldValueString("ShipToState");
          objInvoice.ShipToZip		= objResults.FieldValueString("ShipToZip");
          objInvoice.ShipToCountry	= objResults.FieldValueString("ShipToCountry");
          objInvoice.TaxCodeID		= Basic.IDNull;
          objInvoice.Taxable			= false;
          objInvoice.TaxExemptCodeID	= Basic.IDNull;
          objInvoice.GLID				= this._lngARAccountID;
          // The AR branch is derived from the customer's own BranchID in the first result set, not
          // from the distribution rows.
          objInvoice.ARBranchID       = CoConnection.Instance.GL.Branches.GetARBranchID(objResults.FieldValueInt("BranchID"));
          objInvoice.Module			= "A/R";
          objInvoice.Source			= "FC";
          objInvoice.Remarks			= "";
          objInvoice.Reference		= _strBatch;
          objInvoice.Total			= objBalance.Amount;
          objInvoice.AdjTotal			= objInvoice.Total;
          objInvoice.Tax				= 0; 
          objInvoice.Due				= objInvoice.Total;
          objInvoice.ReceivablePayable = new CoARAPReceivablePayable();

          // Switch to the second result set. If it has no rows, the invoice gets no detail lines.
          objResults.NextResults();
          while (objResults.HasMoreRecords())
          {
            CoARInvoiceDetail objDetail = new CoARInvoiceDetail();
            objDetail.BranchID = objResults.FieldValueInt("BranchID");
            objDetail.DivisionID = objResults.FieldValueInt("DivisionID");
            // The balance sheet group is resolved per branch/division pair. The pair also lets
            // Save match this line back to the queued distributions.
            objDetail.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(objDetail.BranchID, objDetail.DivisionID, "ARQFinChargeDetailDistributions");

            // The description names only the enabled GL segments. When neither branches nor
            // divisions are enabled, this code leaves Description unset.
            if (CoConnection.Instance.GL.Branches.Enabled && CoConnection.Instance.GL.Divisions.Enabled)
            {
              objDetail.Description = "Finance Charge: " + objResults.FieldValueString("Branch") + " - " + objResults.FieldValueString("Division");
            }
            else if (CoConnection.Instance.GL.Branches.Enabled)
            {
              objDetail.Description = "Finance Charge: " + objResults.FieldValueString("Branch");
            }
            else if (CoConnection.Instance.GL.Divisions.Enabled)
            {
              objDetail.Description = "Finance Charge: " + objResults.FieldValueString("Division");
            }

            objDetail.GLID			= this._lngFCAccountID;
            objDetail.DeptID		= this._lngFCDeptID;
            objDetail.Amount		= objResults.FieldValueCurrency("Amount");

            // The invoice BranchID is taken from the first detail line, and only while it still
            // equals IDNull.
            if (objInvoice.BranchID == DG.DB.Utils.Basic.IDNull) { objInvoice.BranchID = objDetail.BranchID; }

            objInvoice.Details.Add(objDetail);
            objDetail = null;

            objResults.MoveNext();
          }

          // A lone line gets the plain "Finance Charge" text, replacing any branch/division
          // wording.
          if (objInvoice.Details.Count == 1) { objInvoice.Details[0].Description = "Finance Charge"; }
          objInvoice.InvoiceNumber	= "(Next)";
          objInvoice.TransDate		= this._dtmTransDate;
          objInvoice.DatePeriod		= this._lngDatePeriod;
          objInvoice.Period			= this._lngPeriod;
          objInvoice.TermDiscountRate = 0;
          objInvoice.TermDiscountDate = Basic.DateNull;
          // No terms and a zero discount rate make the invoice due on its transaction date.
          objInvoice.DueDate			= this._dtmTransDate;

          // Save dereferences Invoice on every balance, so this method must finish for all of
          // Details before posting begins.
          objBalance.Invoice = objInvoice;
          objInvoice = null;
        }
        else { return false; }
      }
      return true;
    }

    /// <summary>
    /// Exceptions are not caught here. They pass to the caller after the finally block rolls back
    /// any open transaction.
    /// </summary>
    public void Save(IProgressIndicator oProgressListener)
    {
      bool booTrans = false;
      int lngFinChargeID;
      SQLStatement objStatement = new SQLStatement();
      SQLString strSQL = new SQLString();

      try
      {
        //CheckRights
        Core.CheckRights("ARFinCharges", CO_RIGHTS_ENUM.CO_ADD);

        // Ensure that there is an AR Invoice on each Detail object
        if (!this.PopulateInvoiceObjectOnAllDetails(oProgressListener)) { return; }

        // BeginTrans sets booTrans through ref. The finally block rolls back only while booTrans
        // is still true, which it is after any exception raised between here and CommitTrans.
        Connection.BeginTrans(ME_NAME + ".Save", ref booTrans);

        // The new run id is taken inside the transaction and keys the header, the detail rows and
        // the distribution rows.
        lngFinChargeID = Core.GetCounter("ARFinCharges", "FinChargeID");
        objStatement.Reset("ARFinCharges");
        objStatement.addInt("FinChargeID", lngFinChargeID);
        objStatement.addDate("Date", this._dtmTransDate);
        objStatement.addInt("DatePeriod", this._lngDatePeriod);
        objStatement.addInt("Period", this._lngPeriod);
        objStatement.addString("Batch", this._strBatch);
        objStatement.addInt("GLID", this._lngARAccountID);
        objStatement.addInt("CreditGLID", this._lngFCAccountID);
        objStatement.addZNInt("CreditDeptID", this._lngFCDeptID);
        objStatement.addCurrency("MinCharge", this._curMinCharge);
        objStatement.addCurrency("MaxCharge", this._curMaxCharge);
        objStatement.addDouble("AnnualRate", this._dblAnnualRate);
        objStatement.addDouble("PeriodicRate", this._dblPeriodicRate);
        objStatement.addDate("BeginDate", this._dtmStartDate);
        objStatement.addDate("CutoffDate", this._dtmCutoffDate);
        // The current application user is stamped as both creator and updator. The detail and
        // distribution rows do the same.
        objStatement.addString("CreatorID", Common.AppUserName);
        objStatement.addString("UpdatorID", Common.AppUserName);
        Connection.ExecuteStatement(objStatement);

        int		 lngProgress = 1;
        int		 lngProgressIndex = 0;
        
        // Uses the same 1..100 progress throttling as the preparation loop, but with a "Posting"
        // label.
        for (int lngIndex = 0; lngIndex < Details.Count; lngIndex++)
        {
          CoARQFinChargeDetail objBalance = Details[lngIndex];

          if (oProgressListener != null && lngProgress == 1)
          {
            lngProgressIndex++;
            oProgressListener.AdvanceStep("Posting finance charges (" + (lngIndex + 1) + " of " + Details.Count + ")", lngProgressIndex);
            if (lngIndex == 0) { lngProgress++; }
          }
          if (lngProgress == 100) { lngProgress = 1; } else { lngProgress++; }

          int lngInvoiceID = Basic.IDNull;
          // The id returned by saving the invoice links the ARFinChargeDetails row and drives the
          // distribution join below.
          lngInvoiceID = objBalance.Invoice.Save();

          // objStatement is reused for each table, and Reset switches its target before the new
          // values are added.
          objStatement.Reset("ARFinChargeDetails");
          objStatement.addInt("FinChargeID", lngFinChargeID);
          objStatement.addInt("CustomerID", objBalance.CustomerID);
          objStatement.addCurrency("AverageDaily", objBalance.AverageDaily);
          objStatement.addCurrency("Amount", objBalance.Amount);
          objStatement.addCurrency("CalcAmount", objBalance.CalcAmount);
          objStatement.addInt("InvoiceID", lngInvoiceID);
          objStatement.addBool("Forgiven", objBalance.Forgiven);
          objStatement.addBool("DoFinCharges", objBalance.DoFinCharges);
          objStatement.addString("Notes", objBalance.Notes);
          objStatement.addString("CreatorID", Common.AppUserName);
          objStatement.addString("UpdatorID", Common.AppUserName);
          Connection.ExecuteStatement(objStatement);

          // Save details for this customer
          strSQL.Reset();
          // The queued distributions are copied into the permanent table, taking
          // BalanceSheetGroupID from the invoice line with the same branch and division. Queue
          // rows with no matching line are left out by the inner join.
          strSQL.Append("INSERT INTO ARFinChargeDetailDistributions(FinChargeID, CustomerID, InvoiceID, ReceiptID, ReceivablePayableID, ReceivablePayableDistributionID, ");
          strSQL.Append("Description, Due, AvgDaily, CalcAmount, Amount, BranchID, DivisionID, BalanceSheetGroupID, CreatorID, UpdatorID) ");
          strSQL.Append("SELECT [@FinChargeID], [@CustomerID], fcdd.InvoiceID, fcdd.ReceiptID, fcdd.ReceivablePayableID, fcdd.ReceivablePayableDistributionID, ");
          strSQL.Append("fcdd.Description, fcdd.Due, fcdd.AvgDaily, fcdd.CalcAmount, fcdd.Amount, fcdd.BranchID, fcdd.DivisionID, arid.BalanceSheetGroupID, [@UserID], [@UserID] ");
          strSQL.Append("FROM ARQFinChargeDetailDistributions fcdd ");
          strSQL.Append("  INNER JOIN ARInvoiceDetails arid ON arid.InvoiceID = [@InvoiceID] AND arid.BranchID = fcdd.BranchID AND arid.DivisionID = fcdd.DivisionID ");
          strSQL.Append("WHERE fcdd.CustomerID = [@CustomerID] ");
          strSQL.addID("@FinChargeID", lngFinChargeID);
          strSQL.addID("@CustomerID", objBalance.CustomerID);
          strSQL.addID("@InvoiceID", lngInvoiceID);
          strSQL.addString("@UserID", Common.AppUserName);
          Connection.ExecuteSQLString(strSQL);
        }

        // The statement is reset with no values and run with IgnoreWhere, so it deletes every row
        // of each queue table, not only the customers posted here. Distributions are cleared
        // before their parent detail rows.
        objStatement.Reset("ARQFinChargeDetailDistributions");
        Connection.ExecuteStatementIgnoreWhere(objStatement, SQLStatement.StatementType.DELETE);

        objStatement.Reset("ARQFinChargeDetails");
        Connection.ExecuteStatementIgnoreWhere(objStatement, SQLStatement.StatementType.DELETE);

        // Save the last cutoff date for Finance charges
        Core.SetRegValueEZDateTime(REG_SUBKEY_ENUM.CompanyConnectionSettings, "FCLastCutoffDate", this._dtmCutoffDate);

        Connection.CommitTrans(ME_NAME + ".Save", ref booTrans);
        // The id is kept only once the commit has gone through.
        _lngFinChargeID = lngFinChargeID;
      }
      finally
      {
        if (booTrans) { Connection.RollbackTrans(ME_NAME + ".Save", booTrans); }
      }
    }
  }
}
