/*
 * Represents a general journal header with its detail lines and optional attached files. The
 * constructor calls ResetValues, which uses ResetForCopy for the ID, references, reversing fields
 * and source, then clears dates, description, module, details and any file object. Load reads the
 * header row, then reads every GLJournalDetails row for the journal into a new Details collection,
 * optionally joining names and numbers. DBFiles creates the file object on demand from the
 * header's DBFileHeaderID. get_HasDBFiles reports whether files exist, either by creating that
 * object or by checking the header ID alone.
 */
using System;

using DG.DB;
using DG.DB.Utils;
using DG.Utils;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgId("CoGLJournal_NET.CoGLJournal")]
    public class CoGLJournal : CoObject
    {
        private const string ME_NAME = "CoGLJournal";

        /// <summary>
        /// Basic.IDNull until a journal is loaded.
        /// </summary>
        public int JournalID { get; set; } = Basic.IDNull;

        public DateTime TransDate { get; set; } = Basic.DateNull;

        public int DatePeriod { get; set; }

        public int Period { get; set; }

        public string Source { get; set; } = string.Empty;

        public string Reference { get; set; } = string.Empty;

        public string VoidReference { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public int ReversingID { get; set; } = Basic.IDNull;

        public bool Reversing { get; set; }

        public string Module { get; set; } = string.Empty;

        public int TransactionTypeID { get; set; } = Basic.IDNull;

        /// <summary>Journal Details</summary>
        public CoCollection<CoGLJournalDetail> Details;

        public bool ReduceIntercompanyBalances { get; set; }

        /// <summary>Collection of Journal Intercompany Details</summary>
        public CoCollection<CoGLJournalDetail> IntercompanyDetails;

        /// <summary>
        /// 1 is the starting header ID; get_HasDBFiles, when not allowed to create the file object,
        /// treats any other value as meaning files are linked.
        /// </summary>
        private int _lDBFileHeaderID = 1;

        /// <summary>
        /// Becomes true only when DBFiles creates the file object, and is reset by ResetValues.
        /// </summary>
        private bool _bHasDBFiles;
        private CoSHDBFiles _oDBFiles;

        /// <summary>
        /// The explicit CoObject members expose the journal ID, its text form and the description.
        /// </summary>
        int CoObject.ID
        {
            get { return JournalID; }
        }

        string CoObject.TextID
        {
            get { return JournalID.ToString(); }
        }

        string CoObject.Description
        {
            get { return Description; }
        }

        public CoGLJournal()
        {
            ResetValues();
        }

        /// <summary>
        /// ReduceIntercompanyBalances, TransactionTypeID and IntercompanyDetails are not touched
        /// here, so they keep whatever values they held before.
        /// </summary>
        public void ResetValues()
        {
            ResetForCopy();
            TransDate = Basic.DateNull;
            DatePeriod = 0;
            Period = 0;
            Description = string.Empty;
            Module = string.Empty;
            Details = new CoCollection<CoGLJournalDetail>();
            if (_oDBFiles != null)
            {
                // The file object is disposed before it is dropped, and the header ID returns to
                // 1, so get_HasDBFiles(false) afterwards reports false.
                _oDBFiles.Dispose();
                _oDBFiles = null;
            }
            _bHasDBFiles = false;
            _lDBFileHeaderID = 1;
        }

        /// <summary>
        /// Leaves dates, description, module and details in place, changing only the identity,
        /// reference, reversing and source fields.
        /// </summary>
        public void ResetForCopy()
        {
            JournalID = Basic.IDNull;
            Reference = "(Next)";
            VoidReference = "(Next)";
            ReversingID = Basic.IDNull;
            Reversing = false;
            Source = "GJ";
        }

        #region Methods

        public CoGLJournalDetail CreateJournalDetail()
        {
            return new CoGLJournalDetail();
        }


        /// <summary>Loads a journal with journal details.</summary>
        public void Load(bool bPartialLoad)
        {
            // Reloads the journal using the current JournalID.
            Load(bPartialLoad, JournalID);
        }

        /// <summary>Load a journal and all its transactions (if bPartialLoad=True then don't load account, department, branch, division, balance sheet group, customer and job numbers and names).</summary>
        public void Load(bool bPartialLoad, int iJournalID)
        {
            Results oRsGLJournal=null;
            SQLString oSQLGLJournal = new SQLString();
            // JournalID is set before the query runs, so it keeps the requested value even when no
            // header row exists. In that case the header fields keep their earlier values while
            // Details is still rebuilt.
            JournalID = iJournalID;

            oSQLGLJournal.Append("SELECT * FROM GLJournal WHERE JournalID = ");
            oSQLGLJournal.Append(JournalID.ToString());

            if (Connection.ExecuteSQLStringWithRs(oSQLGLJournal, out oRsGLJournal))
            {
                TransDate = oRsGLJournal.FieldValueDateTime("Date");
                DatePeriod = oRsGLJournal.FieldValueInt("DatePeriod");
                Period = oRsGLJournal.FieldValueInt("Period");
                Source = oRsGLJournal.FieldValueString("Source");
                Reference = oRsGLJournal.FieldValueString("Reference");
                Description = oRsGLJournal.FieldValueString("Description");
                Reversing = oRsGLJournal.FieldValueBool("Reversing");
                ReversingID = oRsGLJournal.NZFieldValueID("ReversingID");
                Module = oRsGLJournal.FieldValueString("Module");
                ReduceIntercompanyBalances = oRsGLJournal.FieldValueBool("ReduceIntercompanyBalances");
                TransactionTypeID = oRsGLJournal.FieldValueID("TransactionTypeID");
                _lDBFileHeaderID = oRsGLJournal.FieldValueInt("DBFileHeaderID"); 
            }
            Connection.CloseResults(oRsGLJournal);

            // Details is replaced rather than appended to, so loading twice does not duplicate
            // lines.
            Details = new CoCollection<CoGLJournalDetail>();
            //Commence loading journal details.
            Results oRsGLJournalDetails = null;
            string sSQLGLJournalDetails = " SELECT jd.* ";
                // For a full load, aliased name and number columns are added; every piece ends in
                // a comma except JobNumber, which must come last before FROM.
                if (!bPartialLoad)
                {
                    sSQLGLJournalDetails += ", AccountNumber = a.AccountNumber, ";
                    sSQLGLJournalDetails += " AccountName = a.AccountName, ";
                    sSQLGLJournalDetails += " DepartmentNumber = d.DeptNumber, ";
                    sSQLGLJournalDetails += " DepartmentName = d.DeptName, ";
                    sSQLGLJournalDetails += " BranchNumber = b.BranchNumber, ";
                    sSQLGLJournalDetails += " BranchName = b.BranchName, ";
                    sSQLGLJournalDetails += " DivisionNumber = div.DivisionNumber, ";
                    sSQLGLJournalDetails += " DivisionName = div.DivisionName, ";
                    sSQLGLJournalDetails += " BalanceSheetGroupNumber = bsg.BalanceSheetGroupNumber, ";
                    sSQLGLJournalDetails += " BalanceSheetGroupName = bsg.BalanceSheetGroupName, ";
                    sSQLGLJournalDetails += " CustomerNumber = c.CustomerNumber, ";
                    sSQLGLJournalDetails += " CustomerName = c.CustomerName, ";
                    sSQLGLJournalDetails += " JobNumber = j.JobNumber ";
                }
                sSQLGLJournalDetails += "FROM GLJournalDetails jd ";
                if (!bPartialLoad)
                {
                    // The account lookup is an inner join, so in a full load a line whose GLID
                    // matches no GLAccounts row is left out. The other lookups are left joins and
                    // keep the line. A partial load has no joins and returns every line.
                    sSQLGLJournalDetails += " INNER JOIN GLAccounts a ON a.AccountID = jd.GLID ";
                    sSQLGLJournalDetails += "   LEFT JOIN GLDepts d ON d.DeptID = jd.DeptID ";
                    sSQLGLJournalDetails += "   LEFT JOIN GLBranches b ON b.BranchID = jd.BranchID ";
                    sSQLGLJournalDetails += "   LEFT JOIN GLDivisions div ON div.DivisionID = jd.DivisionID ";
                    sSQLGLJournalDetails += "   LEFT JOIN GLBalanceSheetGroups bsg ON bsg.BalanceSheetGroupID = jd.BalanceSheetGroupID ";
                    sSQLGLJournalDetails += "   LEFT JOIN ARCustomers c ON c.CustomerID = jd.CustomerID ";
                    sSQLGLJournalDetails += "   LEFT JOIN ICJobs j ON j.JobID = jd.JobID ";
                }
                // For example, JournalID 42 gives "... WHERE jd.JournalID = 42;".
                sSQLGLJournalDetails = sSQLGLJournalDetails + " WHERE jd.JournalID = " + JournalID.ToString() + ";";

                if (Connection.GetResults(sSQLGLJournalDetails, out oRsGLJournalDetails))
                {
                    while (oRsGLJournalDetails.HasMoreRecords())
                    {
                        CoGLJournalDetail oGLJournalDetail = new CoGLJournalDetail();

                        oGLJournalDetail.Description = oRsGLJournalDetails.NZFieldValueString("Description");
                        oGLJournalDetail.GLID = oRsGLJournalDetails.NZFieldValueInt("GLID");
                        oGLJournalDetail.DeptID = oRsGLJournalDetails.NZFieldValueInt("DeptID");
                        oGLJournalDetail.BranchID = oRsGLJournalDetails.NZFieldValueInt("BranchID");
                        oGLJournalDetail.DivisionID = oRsGLJournalDetails.NZFieldValueInt("DivisionID");
                        oGLJournalDetail.BalanceSheetGroupID = oRsGLJournalDetails.NZFieldValueInt("BalanceSheetGroupID");
                        oGLJournalDetail.CustomerID = oRsGLJournalDetails.NZFieldValueInt("CustomerID");
                        oGLJournalDetail.JobID = oRsGLJournalDetails.NZFieldValueInt("JobID");
                        // The amount is read as a double and then cast to currency.
                        oGLJournalDetail.Amount = (currency)oRsGLJournalDetails.NZFieldValueDouble("Amount");
                        oGLJournalDetail.IntercompanyBalanceSheetGroupID = oRsGLJournalDetails.NZFieldValueInt("IntercompanyBalanceSheetGroupID");
                        // Names and numbers are filled only for a full load; in a partial load
                        // they stay as the empty strings a new CoGLJournalDetail starts with.
                        if (!bPartialLoad)
                        {
                            oGLJournalDetail.AcctNumber = oRsGLJournalDetails.NZFieldValueString("AccountNumber");
                            oGLJournalDetail.AcctName = oRsGLJournalDetails.NZFieldValueString("AccountName");
                            oGLJournalDetail.DeptNumber = oRsGLJournalDetails.NZFieldValueString("DepartmentNumber");
                            oGLJournalDetail.DeptName = oRsGLJournalDetails.NZFieldValueString("DepartmentName");
                            oGLJournalDetail.BranchNumber = oRsGLJournalDetails.NZFieldValueString("BranchNumber");
                            oGLJournalDetail.BranchName = oRsGLJournalDetails.NZFieldValueString("BranchName");
                            oGLJournalDetail.DivisionNumber = oRsGLJournalDetails.NZFieldValueString("DivisionNumber");
                            oGLJournalDetail.DivisionName = oRsGLJournalDetails.NZFieldValueString("DivisionName");
                            oGLJournalDetail.BalanceSheetGroupNumber = oRsGLJournalDetails.NZFieldValueString("BalanceSheetGroupNumber");
                            oGLJournalDetail.BalanceSheetGroupName = oRsGLJournalDetails.NZFieldValueString("BalanceSheetGroupName");
                            oGLJournalDetail.CustomerNumber = oRsGLJournalDetails.NZFieldValueString("CustomerNumber");
                            oGLJournalDetail.CustomerName = oRsGLJournalDetails.NZFieldValueString("CustomerName");
                            oGLJournalDetail.JobNumber = oRsGLJournalDetails.NZFieldValueString("JobNumber");
                        }

                        Details.Add(oGLJournalDetail);
                        oGLJournalDetail = null;
                        oRsGLJournalDetails.MoveNext();
                    }
                }
                Connection.CloseResults(oRsGLJournalDetails);
        }

        /// <summary>
        /// There are three cases. If no files have been created and init is allowed, DBFiles
        /// creates them and the result is true. If they were already created, the result is true.
        /// If init is not allowed, the result is whether the header ID differs from 1, without
        /// creating anything; e.g. header ID 1 gives false.
        /// </summary>
        public bool get_HasDBFiles(bool bEnableInit)
        {
            bool bReturnValue = false;

            if (_bHasDBFiles == false & bEnableInit == true)
            {
                this.DBFiles(bEnableInit);
                bReturnValue = _bHasDBFiles;
            }
            else if (_bHasDBFiles == true)
            {
                bReturnValue = _bHasDBFiles;
            }
            else if (!bEnableInit)
            {
                bReturnValue = _lDBFileHeaderID != 1;
            }
            return bReturnValue;
        }

        /// <summary>
        /// Creates and initialises the file object only on the first call with bEnableInit true, as
        /// a general-journal link under this journal's header ID. With false, it returns the
        /// existing object, or null if none was created.
        /// </summary>
        public CoSHDBFiles DBFiles(bool bEnableInit)
        {
            if (_oDBFiles == null & bEnableInit == true)
            {
                _oDBFiles = new CoSHDBFiles();
                _oDBFiles.InitData(CoSHDBFiles.enmLinkType.GeneralJournal, this, _lDBFileHeaderID);
                _bHasDBFiles = true;
            }
            return _oDBFiles;
        }


        #endregion
    }
}
