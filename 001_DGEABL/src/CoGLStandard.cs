/*
 * Holds a general ledger standard entry as header fields plus a collection of CoGLJournalDetail
 * lines, and moves it between these fields and either the GLStandards tables or, when the Q mode
 * flag is set, the GLQJournal tables. Load picks LoadGLStandard or LoadGLQJournal. Each runs one
 * two-statement batch that fills the header from the first result set and appends detail lines
 * from the second. Save picks SaveStandard or SaveQJournal, which write the header and then
 * rewrite every detail row inside one transaction. StandardID is the key in both modes, so it must
 * be set before loading. ResetValues and ResetForCopy restore defaults between uses.
 */
using System;
using System.Runtime.InteropServices;

using DG.Utils;
using DG.DB;
using DG.DB.Utils;


namespace  DG.EA.BL
	{
	using DG.Environment;

	#region CoGLStandard Class

	/// <summary>
	/// The ProgId attribute gives the class a name that COM clients can use to create it.
	/// </summary>
	[ProgId("CoGLStandard_NET.CoGLStandard")]
	public class CoGLStandard
		{
		/// <summary>
		/// Journal lines, kept in collection order. ResetValues and the two-argument Load replace
		/// this with a new empty collection, and the private loaders append to it.
		/// </summary>
		public CoCollection<CoGLJournalDetail>Details;
		/// <summary>
		/// Serves as both GLStandards.StandardID and GLQJournal.QJournalID. Both save methods treat
		/// a value below 1 as a new record.
		/// </summary>
		public int		StandardID      { get; set; } = Basic.IDNull;
		public string	StandardNumber  { get; set; } = string.Empty;
    public string	Source          { get; set; } = string.Empty;
    public string	Reference       { get; set; } = string.Empty;
    public string	Description     { get; set; } = string.Empty;
    public bool Reversing    { get; set; }
    /// <summary>
    /// PostingCycleID, NextDate, EndDate, AllowEAgentPosting and TargetDay are read and written
    /// only in standard mode; Q-mode load and save leave them untouched.
    /// </summary>
    public int		PostingCycleID  { get; set; } = Basic.IDNull;
    public DateTime	NextDate        { get; set; } = Basic.DateNull;
    public DateTime	EndDate         { get; set; } = Basic.DateNull;
    public bool AllowEAgentPosting { get; set; }
    public int TargetDay { get; set; }

    private const string	ME_NAME	= "CoGLStandard";

		public
			CoGLStandard()
			{
			// Runs the full reset, so a new instance starts with the same defaults that
			// ResetValues gives.
			ResetValues();
			}

		public void
		ResetValues()
			{
      // ResetForCopy clears the identity fields first, and the lines below then clear the lines,
      // description and posting schedule. TargetDay is not touched here.
      ResetForCopy();

      Details   = new CoCollection<CoGLJournalDetail>();
			Description       = string.Empty;
			PostingCycleID    = Basic.IDNull;
			NextDate          = Basic.DateNull;
			EndDate           = Basic.DateNull;
			AllowEAgentPosting  = false;

			}
      
    /// <summary>
    /// Clears only the ID, number, reference, reversing flag and source. Details, Description and
    /// the posting schedule stay in place on an object that has no ID or number.
    /// </summary>
    public void
    ResetForCopy()
      {
			StandardID      = Basic.IDNull;
			StandardNumber  = string.Empty;
			Reference       = "(Next)";
			Reversing       = false;
			Source          = "GJ";
      }

		/// <summary>
		/// Returns a new, empty detail without adding it to Details; the loaders add each one after
		/// filling it.
		/// </summary>
		public CoGLJournalDetail
		CreateJournalDetail()
		{
		CoGLJournalDetail	Detail	= new CoGLJournalDetail();
		return Detail;
		}

    /// <summary>
    /// Starts from an empty Details collection and reloads the record whose key is already in
    /// StandardID.
    /// </summary>
    public void 
    Load(bool bPartialLoad, bool bQMode)
      {
      Details   = new CoCollection<CoGLJournalDetail>();
      Load(bPartialLoad, bQMode, StandardID);
      }

		/// <summary>
		/// Stores the key and dispatches on bQMode. Unlike the two-argument overload, it does not
		/// replace Details, so loaded lines are appended to whatever the collection already holds.
		/// </summary>
		public void 
		Load(bool bPartialLoad, bool bQMode, int iStandardID)
			{
      StandardID = iStandardID;
      if(bQMode)
        LoadGLQJournal(bPartialLoad);
      else
        LoadGLStandard(bPartialLoad);
			}

    /// <summary>
    /// Reads one standard by StandardID. With bPartialLoad true the lookup joins are skipped, so
    /// only the IDs, description and amount of each line are filled and the number and name fields
    /// stay unset.
    /// </summary>
    private void 
    LoadGLStandard(bool bPartialLoad)
      {
      CoGLJournalDetail Detail        = null;
      Results m_rsRS                  = null;

      SQLString strSQL                = new SQLString();

      // First statement of the batch, which returns the header row.
      strSQL.Append("SELECT * FROM GLStandards WHERE StandardID = [@StandardID];");

      strSQL.Append("SELECT sd.* ");
      // The comma before the joined columns is appended only in full mode, so the partial query
      // stays a valid SELECT sd.* FROM statement.
      if(!bPartialLoad)
        {
        strSQL.Append(", ");
        strSQL.Append(" s.AccountNumber, ");
        strSQL.Append(" s.AccountName, ");
        strSQL.Append(" d.DeptNumber, ");
        strSQL.Append(" d.DeptName, ");
        strSQL.Append(" b.BranchNumber, ");
        strSQL.Append(" b.BranchName, ");
        strSQL.Append(" div.DivisionNumber, ");
        strSQL.Append(" div.DivisionName, ");
        strSQL.Append(" bsg.BalanceSheetGroupNumber, ");
        strSQL.Append(" bsg.BalanceSheetGroupName, ");
        strSQL.Append(" c.CustomerNumber, ");
        strSQL.Append(" c.CustomerName, ");
        strSQL.Append(" j.JobNumber ");
        }
      strSQL.Append("FROM GLStandardDetails sd ");
      if(!bPartialLoad)
        {
        // In full mode, the INNER JOIN drops any detail whose GLID has no GLAccounts row. The LEFT
        // JOINs keep lines whose optional IDs are null and return null for those names.
        strSQL.Append("   INNER JOIN GLAccounts s ON sd.GLID = s.AccountID ");
        strSQL.Append("   LEFT JOIN GLDepts d ON sd.DeptID = d.DeptID ");
        strSQL.Append("   LEFT JOIN GLBranches b ON b.BranchID = sd.BranchID ");
        strSQL.Append("   LEFT JOIN GLDivisions div ON div.DivisionID = sd.DivisionID ");
        strSQL.Append("   LEFT JOIN GLBalanceSheetGroups bsg ON bsg.BalanceSheetGroupID = sd.BalanceSheetGroupID ");
        strSQL.Append("   LEFT JOIN ARCustomers c ON c.CustomerID = sd.CustomerID ");
        strSQL.Append("   LEFT JOIN ICJobs j ON j.JobID = sd.JobID ");
        }
      strSQL.Append("WHERE sd.StandardID = [@StandardID];");

      // Both statements in the batch share this one @StandardID parameter.
      strSQL.addInt("@StandardID", StandardID);

      if(Connection.ExecuteSQLStringWithRs(strSQL, out m_rsRS)) 
        {

        // If no header row matches, the header properties keep their current values and the detail
        // result set is still read.
        if(m_rsRS.HasMoreRecords())
          {
          StandardNumber      = m_rsRS.FieldValueString("StandardNumber");
          Source              = m_rsRS.FieldValueString("Source");
          Reference           = m_rsRS.FieldValueString("Reference");
          Description         = m_rsRS.FieldValueString("Description");
          Reversing           = m_rsRS.FieldValueBool("Reversing");
          PostingCycleID      = m_rsRS.NZFieldValueInt("PostingCycleID");
          NextDate            = m_rsRS.NZFieldValueDateTime("NextDate");
          EndDate             = m_rsRS.NZFieldValueDateTime("EndDate");
          AllowEAgentPosting  = m_rsRS.FieldValueBool("AllowEAgentPosting");
          TargetDay           = m_rsRS.NZFieldValueInt("TargetDay");
          }

        // Moves to the second statement's result set. Lines are added in the order the rows
        // arrive, and that order becomes the DetailID sequence on the next save.
        if(m_rsRS.NextResults())
          {
          while(m_rsRS.HasMoreRecords())
            {
            Detail                        = CreateJournalDetail();
            Detail.GLID                   = m_rsRS.FieldValueInt("GLID");
            Detail.DeptID                 = m_rsRS.NZFieldValueInt("DeptID");
            Detail.BranchID               = m_rsRS.NZFieldValueInt("BranchID");
            Detail.DivisionID             = m_rsRS.NZFieldValueInt("DivisionID");
            Detail.BalanceSheetGroupID    = m_rsRS.NZFieldValueInt("BalanceSheetGroupID");
            Detail.Description            = m_rsRS.FieldValueString("Description");
            Detail.Amount                 = m_rsRS.FieldValueCurrency("Amount");
            Detail.CustomerID             = m_rsRS.NZFieldValueInt("CustomerID");
            Detail.JobID                  = m_rsRS.NZFieldValueInt("JobID");

            // These columns exist only in the full query, so they are read only when bPartialLoad
            // is false.
            if(!bPartialLoad)
              {
              Detail.AcctNumber                   = m_rsRS.FieldValueString("AccountNumber");
              Detail.AcctName                     = m_rsRS.FieldValueString("AccountName");
              Detail.DeptNumber                   = m_rsRS.NZFieldValueString("DeptNumber");
              Detail.DeptName                     = m_rsRS.NZFieldValueString("DeptName");
              Detail.BranchNumber                 = m_rsRS.NZFieldValueString("BranchNumber");
              Detail.BranchName                   = m_rsRS.NZFieldValueString("BranchName");
              Detail.DivisionNumber               = m_rsRS.NZFieldValueString("DivisionNumber");
              Detail.DivisionName                 = m_rsRS.NZFieldValueString("DivisionName");
              Detail.BalanceSheetGroupNumber      = m_rsRS.NZFieldValueString("BalanceSheetGroupNumber");
              Detail.BalanceSheetGroupName        = m_rsRS.NZFieldValueString("BalanceSheetGroupName");
              Detail.CustomerNumber               = m_rsRS.NZFieldValueString("CustomerNumber");
              Detail.CustomerName                 = m_rsRS.NZFieldValueString("CustomerName");
              Detail.JobNumber                    = m_rsRS.NZFieldValueString("JobNumber");
              }

            Details.Add(Detail);
            
            m_rsRS.MoveNext();
            }
          }

        }
      // This runs whether or not the execute call succeeded, so the results are released on both
      // paths.
      Connection.CloseResults(m_rsRS);
      m_rsRS    = null;
      strSQL    = null;
      }

    /// <summary>
    /// Follows the same two-statement pattern as LoadGLStandard against GLQJournal and
    /// GLQJournalDetails. Only five header fields are read; the posting cycle, dates, eAgent flag
    /// and TargetDay keep their current values.
    /// </summary>
    public void 
    LoadGLQJournal(bool bPartialLoad)
      {
      SQLString strSQL                = null;
      CoGLJournalDetail Detail        = null;
      Results m_rsRS                  = null;
			
      strSQL = new SQLString();

      strSQL.Append("SELECT * FROM GLQJournal WHERE QJournalID = [@QJournalID];");

      strSQL.Append("SELECT jd.* ");
      if(!bPartialLoad)
        {
        strSQL.Append(", ");
        strSQL.Append(" s.AccountNumber, ");
        strSQL.Append(" s.AccountName, ");
        strSQL.Append(" d.DeptNumber, ");
        strSQL.Append(" d.DeptName, ");
        strSQL.Append(" b.BranchNumber, ");
        strSQL.Append(" b.BranchName, ");
        strSQL.Append(" div.DivisionNumber, ");
        strSQL.Append(" div.DivisionName, ");
        strSQL.Append(" bsg.BalanceSheetGroupNumber, ");
        strSQL.Append(" bsg.BalanceSheetGroupName, ");
        strSQL.Append(" c.CustomerNumber, ");
        strSQL.Append(" c.CustomerName, ");
        strSQL.Append(" j.JobNumber ");
        }
      strSQL.Append("FROM GLQJournalDetails jd ");
      if(!bPartialLoad)
        {
        strSQL.Append("   INNER JOIN GLAccounts s ON jd.GLID = s.AccountID ");
        strSQL.Append("   LEFT JOIN GLDepts d ON jd.DeptID = d.DeptID ");
        strSQL.Append("   LEFT JOIN GLBranches b ON b.BranchID = jd.BranchID ");
        strSQL.Append("   LEFT JOIN GLDivisions div ON div.DivisionID = jd.DivisionID ");
        strSQL.Append("   LEFT JOIN GLBalanceSheetGroups bsg ON bsg.BalanceSheetGroupID = jd.BalanceSheetGroupID ");
        strSQL.Append("   LEFT JOIN ARCustomers c ON c.CustomerID = jd.CustomerID ");
        strSQL.Append("   LEFT JOIN ICJobs j ON j.JobID = jd.JobID ");
        }
      strSQL.Append("WHERE jd.QJournalID = [@QJournalID];");

      // StandardID supplies the QJournalID key for both statements.
      strSQL.addInt("@QJournalID", StandardID);
			
      if(Connection.ExecuteSQLStringWithRs(strSQL, out m_rsRS)) 
        {
        if(m_rsRS.HasMoreRecords())
          {
          StandardNumber            = m_rsRS.FieldValueString("StandardNumber");
          Source                    = m_rsRS.FieldValueString("Source");
          Reference                 = m_rsRS.FieldValueString("Reference");
          Description               = m_rsRS.FieldValueString("Description");
          Reversing                 = m_rsRS.FieldValueBool("Reversing");
          }

        if(m_rsRS.NextResults())
          {
          while(m_rsRS.HasMoreRecords())
            {
            Detail                        = CreateJournalDetail();
            Detail.GLID                   = m_rsRS.FieldValueInt("GLID");
            Detail.DeptID                 = m_rsRS.NZFieldValueInt("DeptID");
            Detail.BranchID               = m_rsRS.NZFieldValueInt("BranchID");
            Detail.DivisionID             = m_rsRS.NZFieldValueInt("DivisionID");
            Detail.BalanceSheetGroupID    = m_rsRS.NZFieldValueInt("BalanceSheetGroupID");
            Detail.Description            = m_rsRS.FieldValueString("Description");
            Detail.Amount                 = m_rsRS.FieldValueCurrency("Amount");
            Detail.CustomerID             = m_rsRS.NZFieldValueInt("CustomerID");
            Detail.JobID                  = m_rsRS.NZFieldValueInt("JobID");

            if(!bPartialLoad)
              {
              Detail.AcctNumber                   = m_rsRS.FieldValueString("AccountNumber");
              Detail.AcctName                     = m_rsRS.FieldValueString("AccountName");
              Detail.DeptNumber                   = m_rsRS.NZFieldValueString("DeptNumber");
              Detail.DeptName                     = m_rsRS.NZFieldValueString("DeptName");
              Detail.BranchNumber                 = m_rsRS.NZFieldValueString("BranchNumber");
              Detail.BranchName                   = m_rsRS.NZFieldValueString("BranchName");
              Detail.DivisionNumber               = m_rsRS.NZFieldValueString("DivisionNumber");
              Detail.DivisionName                 = m_rsRS.NZFieldValueString("DivisionName");
              Detail.BalanceSheetGroupNumber      = m_rsRS.NZFieldValueString("BalanceSheetGroupNumber");
              Detail.BalanceSheetGroupName        = m_rsRS.NZFieldValueString("BalanceSheetGroupName");
              Detail.CustomerNumber               = m_rsRS.NZFieldValueString("CustomerNumber");
              Detail.CustomerName                 = m_rsRS.NZFieldValueString("CustomerName");
              Detail.JobNumber                    = m_rsRS.NZFieldValueString("JobNumber");
              }
            
            Details.Add(Detail);
            m_rsRS.MoveNext();
            }
          }
        }
      Connection.CloseResults(m_rsRS);

      m_rsRS    = null;
      strSQL    = null;

      }

    /// <summary>
    /// QMode true saves to the GLQJournal tables and false saves to GLStandards. Either way the
    /// method returns the saved key.
    /// </summary>
    public int
    Save(bool QMode)
      {
      if(QMode)
        return SaveQJournal();
      else
        return SaveStandard();
      }

    /// <summary>
    /// Defaults to standard mode.
    /// </summary>
    public int 
    Save()
      {
      return Save(false);
      }

		/// <summary>
		/// Writes the header and all detail lines in one transaction and returns StandardID once
		/// the commit is reached. An exception from any step propagates after the finally block has
		/// run.
		/// </summary>
		private int 
		SaveStandard()
			{
			int         iStandardID     = 0;
      SQLStatement m_sqlQ             = null;
			bool        bConnectionOpen = false;
			bool        bAddMode        = false;

			try
				{

        //Set add mode flag
        if(StandardID < 1)
          {
          // A new record needs AddNew rights and an existing one needs Edit rights. The check runs
          // before the transaction is opened.
          Core.CheckRights("GLStandards", Core.CO_RIGHTS_ENUM.AddNew);
          bAddMode = true;
          } 
        else	//Edit mode
          {
          Core.CheckRights("GLStandards", Core.CO_RIGHTS_ENUM.Edit);
          bAddMode = false;
          }

				// Every write below shares this transaction. bConnectionOpen is passed by ref so
				// the finally block can tell whether a rollback is still due.
				Connection.BeginTrans("GL_Standard_Save", ref bConnectionOpen);

        m_sqlQ = new SQLStatement();

        if(bAddMode == true)
          {
          // In add mode the key comes from the counter before any insert, so the header and its
          // details carry the same value.
          StandardID = Core.GetCounter("GLStandards", "StandardID");
          } 
        else
          {
          // In edit mode all existing detail rows are deleted and the current lines are reinserted
          // below, so lines removed from Details also disappear from the table.
          m_sqlQ.Reset("GLStandardDetails");
          m_sqlQ.Where.Append("StandardID = [@StandardID]");
          m_sqlQ.Where.addInt("@StandardID", StandardID);
          Connection.ExecuteStatement(m_sqlQ, SQLStatement.StatementType.Delete, false);
          }

				// The same statement object is reused for the header. The column list below serves
				// both insert and update, and the insert-only columns are added afterwards.
				m_sqlQ.Reset("GLStandards");
				m_sqlQ.addString("StandardNumber",      StandardNumber);
        m_sqlQ.addString("Source",              Source);
        m_sqlQ.addString("Reference",           Reference);
        m_sqlQ.addString("Description",         Description);
        m_sqlQ.addBool("Reversing",             Reversing);
        m_sqlQ.addZNInt("PostingCycleID",       PostingCycleID);
        m_sqlQ.addZNDate("NextDate",            NextDate);
        m_sqlQ.addZNDate("EndDate",             EndDate);
        m_sqlQ.addBool("AllowEAgentPosting",    AllowEAgentPosting);
        m_sqlQ.addZNInt("TargetDay",            TargetDay);
        m_sqlQ.addString("UpdatorID",           Common.AppUserName);
        // LastUpdate is passed as the expression GETDATE(), so its time comes from the database
        // server rather than the client.
        m_sqlQ.addPreparedString("LastUpdate",  "GETDATE()");

        if(bAddMode == true)
					{
					// StandardID and the creator columns are written only on insert; an update
					// leaves the stored values as they are.
					m_sqlQ.addInt("StandardID",     StandardID);
          m_sqlQ.addString("CreatorID",   Common.AppUserName);
          m_sqlQ.addPreparedString("CreateDate",  "GETDATE()");

          Connection.ExecuteStatement(m_sqlQ, SQLStatement.StatementType.Insert, false);
					}
				else
					{
          m_sqlQ.Where.Append("StandardID = [@StandardID]");
          m_sqlQ.Where.addInt("@StandardID", StandardID);
          Connection.ExecuteStatement(m_sqlQ, SQLStatement.StatementType.Update, false);
					}

        // DetailID is renumbered from 1 in collection order, so three lines get 1, 2 and 3
        // whatever their earlier IDs were. CreatorID is written on every save because the detail
        // rows are always newly inserted.
        for(int J=0; J < Details.Count; J++)
          {
          m_sqlQ.Reset("GLStandardDetails");
          m_sqlQ.addInt("StandardID",             StandardID);
          m_sqlQ.addInt("DetailID",               J + 1);
          m_sqlQ.addString("Description",         Details[J].Description);
          m_sqlQ.addInt("GLID",                   Details[J].GLID);
          m_sqlQ.addZNInt("DeptID",               Details[J].DeptID);
          m_sqlQ.addZNInt("BranchID",             Details[J].BranchID);
          m_sqlQ.addZNInt("DivisionID",           Details[J].DivisionID);
          m_sqlQ.addZNInt("BalanceSheetGroupID",  Details[J].BalanceSheetGroupID);
          m_sqlQ.addCurrency("Amount",            Details[J].Amount);
          m_sqlQ.addZNInt("CustomerID",           Details[J].CustomerID);
          m_sqlQ.addZNInt("JobID",                Details[J].JobID);
          m_sqlQ.addString("CreatorID",           Common.AppUserName);
          m_sqlQ.addString("UpdatorID",           Common.AppUserName);
          Connection.ExecuteStatement(m_sqlQ, SQLStatement.StatementType.Insert, false);
          }

        m_sqlQ        = null;
        // Captured before the commit; this is the value the method returns.
        iStandardID   = this.StandardID;

				Connection.CommitTrans("GL_Standard_Save", ref bConnectionOpen);

				}
			finally
				{
				// The rollback runs only if the flag is still true after the try block. On a
				// failed add, StandardID is set back to 0 so the object does not keep a key whose
				// rows were rolled back.
				if(bConnectionOpen)
					{
					Connection.RollbackTrans("GL_Standard_Save", bConnectionOpen);
					if(bAddMode)
            {
						this.StandardID = 0;
            }
					}
				}
			return iStandardID;
			}

    /// <summary>
    /// Q-mode counterpart of SaveStandard, and it checks the same GLStandards rights. On add, the
    /// key is the value returned by the header insert rather than a counter. The header carries
    /// only the five fields that LoadGLQJournal reads.
    /// </summary>
    private int 
    SaveQJournal()
			{
			int         iStandardID     = 0;
      SQLStatement m_sqlQ             = null;
			bool        bConnectionOpen = false;
			bool        bAddMode        = false;

			try
				{

        //Set add mode flag
        if(StandardID < 1)
          {
          Core.CheckRights("GLStandards", Core.CO_RIGHTS_ENUM.AddNew);
          bAddMode = true;
          } 
        else	//Edit mode
          {
          Core.CheckRights("GLStandards", Core.CO_RIGHTS_ENUM.Edit);
          bAddMode = false;
          }

				Connection.BeginTrans("GL_QJournal_Save", ref bConnectionOpen);

        m_sqlQ = new SQLStatement();

        // Only edit mode has existing detail rows to clear first.
        if(bAddMode == false)
          {
          m_sqlQ.Reset("GLQJournalDetails");
          m_sqlQ.Where.Append("QJournalID = [@QJournalID]");
          m_sqlQ.Where.addInt("@QJournalID", StandardID);
          Connection.ExecuteStatement(m_sqlQ, SQLStatement.StatementType.Delete, false);
          }

				m_sqlQ.Reset("GLQJournal");
				m_sqlQ.addString("StandardNumber",      StandardNumber);
				m_sqlQ.addString("Source",              Source);
				m_sqlQ.addString("Reference",           Reference);
				m_sqlQ.addString("Description",         Description);
        m_sqlQ.addBool("Reversing",             Reversing);
				m_sqlQ.addString("UpdatorID",           Common.AppUserName);
				m_sqlQ.addPreparedString("LastUpdate",  "GETDATE()");

        if(bAddMode == true)
					{
          m_sqlQ.addString("CreatorID",       Common.AppUserName);
          m_sqlQ.addPreparedString("CreateDate",  "GETDATE()");

          // With the last argument true, the insert's return value is taken as the new key. The
          // detail loop below writes that key into every line.
          StandardID = Connection.ExecuteStatement(m_sqlQ, SQLStatement.StatementType.Insert, true);
					}
				else
					{
          m_sqlQ.Where.Append("QJournalID = [@QJournalID]");
          m_sqlQ.Where.addInt("@QJournalID", StandardID);
          Connection.ExecuteStatement(m_sqlQ, SQLStatement.StatementType.Update, false);
					}

        for(int J=0; J < Details.Count; J++)
          {
          m_sqlQ.Reset("GLQJournalDetails");
          // QJournalID and DetailID follow the same 1-based renumbering as in SaveStandard.
          m_sqlQ.addInt("QJournalID",             StandardID);
          m_sqlQ.addInt("DetailID",               J + 1);
          m_sqlQ.addString("Description",         Details[J].Description);
          m_sqlQ.addInt("GLID",                   Details[J].GLID);
          m_sqlQ.addZNInt("DeptID",               Details[J].DeptID);
          m_sqlQ.addZNInt("BranchID",             Details[J].BranchID);
          m_sqlQ.addZNInt("DivisionID",           Details[J].DivisionID);
          m_sqlQ.addZNInt("BalanceSheetGroupID",  Details[J].BalanceSheetGroupID);
          m_sqlQ.addCurrency("Amount",            Details[J].Amount);
          m_sqlQ.addZNInt("CustomerID",           Details[J].CustomerID);
          m_sqlQ.addZNInt("JobID",                Details[J].JobID);
          m_sqlQ.addString("CreatorID",           Common.AppUserName);
          m_sqlQ.addString("UpdatorID",           Common.AppUserName);
          Connection.ExecuteStatement(m_sqlQ, SQLStatement.StatementType.Insert, false);
          }
        m_sqlQ        = null;
        iStandardID   = this.StandardID;
				Connection.CommitTrans("GL_QJournal_Save", ref bConnectionOpen);
				}
			finally
				{
				if(bConnectionOpen)
					{
					// As in SaveStandard, a failed add clears the key that the insert assigned.
					Connection.RollbackTrans("GL_QJournal_Save", bConnectionOpen);
					if(bAddMode)
						this.StandardID = 0;
					}
				}
			return iStandardID;
			}

		/// <summary>
		/// Checks Delete rights, then removes one standard's detail rows and its header in one
		/// transaction. The details are deleted first, so no detail row remains pointing at a
		/// removed header.
		/// </summary>
		public static void 
		Delete(int lStandardID)
			{
			bool m_bConnOpen  = false;
      SQLStatement m_sqlQ =  null;

			try 
				{
				Core.CheckRights("GLStandards", Core.CO_RIGHTS_ENUM.Delete);
				
        m_sqlQ = new SQLStatement();
				Connection.BeginTrans("GL_DeleteStandard", ref m_bConnOpen);

        m_sqlQ.Reset("GLStandardDetails");
        m_sqlQ.Where.Append("StandardID = [@StandardID]");
        m_sqlQ.Where.addInt("@StandardID", lStandardID);
        Connection.ExecuteStatement(m_sqlQ, SQLStatement.StatementType.Delete, false);

        m_sqlQ.Reset("GLStandards");
        m_sqlQ.Where.Append("StandardID = [@StandardID]");
        m_sqlQ.Where.addInt("@StandardID", lStandardID);
        Connection.ExecuteStatement(m_sqlQ, SQLStatement.StatementType.Delete, false);

        m_sqlQ  = null;
				Connection.CommitTrans("GL_DeleteStandard", ref m_bConnOpen);

				} 
			finally 
				{
				// Rolls back if the flag is still set after the try block, as in the save methods.
				if (m_bConnOpen)
					Connection.RollbackTrans("GL_DeleteStandard", m_bConnOpen);
      }
			}
		}
	#endregion
	}
