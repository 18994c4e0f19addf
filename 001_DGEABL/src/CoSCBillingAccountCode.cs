/*
 * Holds one billing account code: a header row in SCBillingAccountCodes with default GL account
 * and department IDs for labor, travel, mileage, misc and included COGS, plus two child lists,
 * includes keyed by service code and labors keyed by activity code. Load fills the fields and
 * rebuilds both lists from joined queries. Callers then change properties and lists, and Save
 * writes everything back in one transaction: it deletes all child rows, inserts or updates the
 * header, and reinserts the lists. Delete refuses while SCBillCodes still points at the code.
 * SetLaborGLAccounts gives a report labor line its accounts, preferring a matching labor row over
 * the header defaults.
 */
using DG.DB;
using DG.Utils;
using DG.Utils.Conversion;
using System.Runtime.InteropServices;
using static DG.DB.Utils.Core;

namespace DG.EA.BL
{
    using DG.Environment;
    /// <summary>
    /// The ProgId makes the class creatable from COM clients. The object keeps no change tracking,
    /// so Save always rewrites the whole record, header and children alike.
    /// </summary>
    [ProgId("CoSCBillingAccountCode_NET.CoSCBillingAccountCode")]
    public class CoSCBillingAccountCode
    {
        #region "Members"

        /// <summary>
        /// Header defaults, one GL account ID and one department ID per charge type. Load reads
        /// each from the column of the same name and Save writes each back. All start at 0 on a new
        /// object. The six labor values are also what SetLaborGLAccounts falls back to when no
        /// labor row matches.
        /// </summary>
        private int _lLaborGLID;
        private int _lLaborDeptID;
        private int _lLaborCostGLID;
        private int _lLaborCostDeptID;
        private int _lLaborCostAppliedGLID;
        private int _lLaborCostAppliedDeptID;
        private int _lTravelGLID;
        private int _lTravelDeptID;
        private int _lTravelCostGLID;
        private int _lTravelCostDeptID;
        private int _lTravelCostAppliedGLID;
        private int _lTravelCostAppliedDeptID;
        private int _lMileageGLID;
        private int _lMileageDeptID;
        private int _lMileageCostGLID;
        private int _lMileageCostDeptID;
        private int _lMileageCostAppliedGLID;
        private int _lMileageCostAppliedDeptID;
        private int _lMiscGLID;
        private int _lMiscDeptID;
        /// <summary>
        /// Save passes this GL ID through General.NegOneToZero like the department IDs, while the
        /// labor, travel, mileage and misc GL IDs go to addZNInt unchanged.
        /// </summary>
        private int _lIncludedCOGSGLID;
        private int _lIncludedDeptID;
        /// <summary>
        /// The child lists. Load replaces both with new collections once the header row is found,
        /// and the Includes and Labors getters create empty ones on first access. Save reinserts
        /// whatever they hold at that moment.
        /// </summary>
        private CoSCBillingAccountCodeIncludes _oIncludes;
        private CoSCBillingAccountCodeLabors _oLabors;

        //protection members
        private CoGLAcctProtection _objAcctProtection_LaborGLID;
        /// <summary>
        /// Protection objects are cached in these fields. Each stays null until its AcctProtection_
        /// property is first read, which creates and loads it once for its column and returns the
        /// same instance afterwards.
        /// </summary>
        private CoGLAcctProtection _objAcctProtection_LaborCostGLID;
        private CoGLAcctProtection _objAcctProtection_LaborCostAppliedGLID;
        private CoGLAcctProtection _objAcctProtection_TravelGLID;
        private CoGLAcctProtection _objAcctProtection_TravelCostGLID;
        private CoGLAcctProtection _objAcctProtection_TravelCostAppliedGLID;
        private CoGLAcctProtection _objAcctProtection_MiscGLID;
        private CoGLAcctProtection _objAcctProtection_IncludedCOGSGLID;

        private const string ME_NAME = "SCBillingAccountCode";

        /// <summary>
        /// 0 marks a record not yet stored: Save inserts when it is 0 and otherwise updates the row
        /// with this ID. BillingAccountCodeID exposes the same value.
        /// </summary>
        public int _lBillingAccountCodeID { get; set; }
        /// <summary>
        /// Code and description are reachable both here and through BillingAccountCode and
        /// Description. They start empty rather than null.
        /// </summary>
        public string _sBillingAccountCode { get; set; } = string.Empty;
        public string _sDescription { get; set; } = string.Empty;
        /// <summary>
        /// New codes start active. Load overwrites this from the Active column.
        /// </summary>
        private bool _bActive = true;

        #endregion

        #region Subroutines
        /// <summary>
        /// Fills this object from the header row with the given ID, then rebuilds the include and
        /// labor lists from their child tables. Nothing is returned, so a caller can spot a miss
        /// only by BillingAccountCodeID staying unchanged.
        /// </summary>
        public void Load(int lBillingAccountCodeID)
        {
            string sSQL = string.Empty;
            Results oRst = null;
            CoSCBillingAccountCodeInclude oInclude = null;
            CoSCBillingAccountCodeLabor oLabor = null;
            // IDs of 0 or below are ignored, and every field keeps its current value.
            if (lBillingAccountCodeID > 0)
            {
                // If no header row comes back, the fields and both lists keep their previous
                // values. Loading a missing ID into a used object therefore does not clear it.
                if (Connection.GetResults("SELECT * FROM SCBillingAccountCodes b WHERE BillingAccountCodeID = " + lBillingAccountCodeID.ToString(), out oRst))
                {
                    // The ID is set only after the row is found, so a later Save updates this row
                    // instead of inserting.
                    _lBillingAccountCodeID = lBillingAccountCodeID;

                    _sBillingAccountCode = oRst.FieldValueString("BillingAccountCode");
                    _sDescription = oRst.FieldValueString("Description");
                    _bActive = oRst.FieldValueBool("Active");

                    _lLaborGLID = oRst.NZFieldValueInt("LaborGLID");
                    _lLaborDeptID = oRst.NZFieldValueInt("LaborDeptID");
                    _lLaborCostGLID = oRst.NZFieldValueInt("LaborCostGLID");
                    _lLaborCostDeptID = oRst.NZFieldValueInt("LaborCostDeptID");
                    _lLaborCostAppliedGLID = oRst.NZFieldValueInt("LaborCostAppliedGLID");
                    _lLaborCostAppliedDeptID = oRst.NZFieldValueInt("LaborCostAppliedDeptID");

                    _lTravelGLID = oRst.FieldValueInt("TravelGLID");
                    _lTravelDeptID = oRst.NZFieldValueInt("TravelDeptID");
                    _lTravelCostGLID = oRst.FieldValueInt("TravelCostGLID");
                    _lTravelCostDeptID = oRst.NZFieldValueInt("TravelCostDeptID");
                    _lTravelCostAppliedGLID = oRst.FieldValueInt("TravelCostAppliedGLID");
                    _lTravelCostAppliedDeptID = oRst.NZFieldValueInt("TravelcostAppliedDeptID");

                    _lMileageGLID = oRst.FieldValueInt("MileageGLID");
                    _lMileageDeptID = oRst.NZFieldValueInt("MileageDeptID");
                    _lMileageCostGLID = oRst.FieldValueInt("MileageCostGLID");
                    _lMileageCostDeptID = oRst.NZFieldValueInt("MileageCostDeptID");
                    _lMileageCostAppliedGLID = oRst.FieldValueInt("MileageCostAppliedGLID");
                    _lMileageCostAppliedDeptID = oRst.NZFieldValueInt("MileagecostAppliedDeptID");

                    _lMiscGLID = oRst.NZFieldValueInt("MiscGLID");
                    _lMiscDeptID = oRst.NZFieldValueInt("MiscDeptID");

                    _lIncludedCOGSGLID = oRst.NZFieldValueInt("IncludedCOGSGLID");
                    _lIncludedDeptID = oRst.NZFieldValueInt("IncludedDeptID");

                    // The header reader is closed before oRst is reused for the two child queries.
                    Connection.CloseResults(oRst);

                    // The INNER JOIN to ICServiceCodes drops include rows whose service code no
                    // longer exists. Such rows are missing from the list, so the next Save does
                    // not reinsert them. The LEFT JOINs keep rows whose account or department is
                    // missing; their names come back null.
                    sSQL = "SELECT bi.ServiceCodeID, bi.COGSGLID, bi.DeptID, sc.ServiceCode, sc.Description, a.AccountName, d.DeptName FROM SCBillingAccountCodeIncludes bi INNER JOIN ICServiceCodes sc on bi.ServiceCodeID = sc.ServiceCodeID LEFT JOIN GLAccounts a on bi.COGSGLID = a.AccountID LEFT JOIN GLDepts d on bi.DeptID = d.DeptID WHERE bi.BillingAccountCodeID = " + lBillingAccountCodeID.ToString();
                    // A fresh collection is made before the query runs, so a code with no includes
                    // ends with an empty list rather than the previous one.
                    _oIncludes = new CoSCBillingAccountCodeIncludes();
                    if (Connection.GetResults(sSQL, out oRst))
                    {
                        // Each row becomes one include, in query order. The loop depends on
                        // MoveNext at the end of the body to advance the reader.
                        while (oRst.HasMoreRecords())
                        {
                            oInclude = new CoSCBillingAccountCodeInclude();
                            oInclude.ServiceCodeID = oRst.FieldValueInt("ServiceCodeID");
                            oInclude.ServiceCode = oRst.FieldValueString("ServiceCode");
                            oInclude.ServiceCodeDesc = oRst.FieldValueString("Description");
                            oInclude.COGSGLID = oRst.FieldValueInt("COGSGLID");
                            oInclude.COGSAccountName = oRst.FieldValueString("AccountName");
                            oInclude.DeptID = oRst.NZFieldValueInt("DeptID");
                            oInclude.DeptName = oRst.NZFieldValueString("DeptName");
                            _oIncludes.Add(oInclude);
                            oInclude = null;
                            oRst.MoveNext();
                        }
                    }
                    Connection.CloseResults(oRst);

                    // Joins each labor row to PRActivityCodes and to three account and three
                    // department lookups. The aliases a1–a3 and d1–d3 keep the labor, labor cost
                    // and labor cost applied names apart. As with includes, the INNER JOIN drops
                    // rows whose activity code is gone.
                    sSQL = "SELECT bl.ActivityCodeID, bl.LaborGLID, bl.LaborDeptID, bl.LaborCostGLID, bl.LaborCostDeptID, bl.LaborCostAppliedGLID, bl.LaborCostAppliedDeptID, ac.ActivityCode, ac.Description, a1.AccountName as LaborAccountName, d1.DeptName as LaborDeptName, a2.AccountName as LaborCostAccountName, d2.DeptName as LaborCostDeptName, a3.AccountName as LaborCostAppliedAccountName, d3.DeptName as LaborCostAppliedDeptName FROM SCBillingAccountCodeLabors bl INNER JOIN PRActivityCodes ac on bl.ActivityCodeID = ac.ActivityCodeID LEFT JOIN GLAccounts a1 on bl.LaborGLID = a1.AccountID LEFT JOIN GLDepts d1 on bl.LaborDeptID = d1.DeptID LEFT JOIN GLAccounts a2 on bl.LaborCostGLID = a2.AccountID LEFT JOIN GLDepts d2 on bl.LaborCostDeptID = d2.DeptID LEFT JOIN GLAccounts a3 on bl.LaborCostAppliedGLID = a3.AccountID LEFT JOIN GLDepts d3 on bl.LaborCostAppliedDeptID = d3.DeptID WHERE bl.BillingAccountCodeID = " + lBillingAccountCodeID.ToString();
                    // Replaced before the query, so an activity-free code ends with an empty labor
                    // list.
                    _oLabors = new CoSCBillingAccountCodeLabors();
                    if (Connection.GetResults(sSQL, out oRst))
                    {
                        while (oRst.HasMoreRecords())
                        {
                            // Each labor carries its own three GL and three department IDs plus
                            // their display names, all read from the aliased columns above.
                            oLabor = new CoSCBillingAccountCodeLabor();
                            oLabor.ActivityCodeID = oRst.FieldValueInt("ActivityCodeID");
                            oLabor.ActivityCode = oRst.FieldValueString("ActivityCode");
                            oLabor.Description = oRst.FieldValueString("Description");
                            oLabor.LaborGLID = oRst.FieldValueInt("LaborGLID");
                            oLabor.LaborName = oRst.FieldValueString("LaborAccountName");
                            oLabor.LaborDeptID = oRst.NZFieldValueInt("LaborDeptID");
                            oLabor.LaborDeptName = oRst.NZFieldValueString("LaborDeptName");
                            oLabor.LaborCostGLID = oRst.FieldValueInt("LaborCostGLID");
                            oLabor.LaborCostName = oRst.FieldValueString("LaborCostAccountName");
                            oLabor.LaborCostDeptID = oRst.NZFieldValueInt("LaborCostDeptID");
                            oLabor.LaborCostDeptName = oRst.NZFieldValueString("LaborCostDeptName");
                            oLabor.LaborCostAppliedGLID = oRst.FieldValueInt("LaborCostAppliedGLID");
                            oLabor.LaborCostAppliedName = oRst.FieldValueString("LaborCostAppliedAccountName");
                            oLabor.LaborCostAppliedDeptID = oRst.NZFieldValueInt("LaborCostAppliedDeptID");
                            oLabor.LaborCostAppliedDeptName = oRst.NZFieldValueString("LaborCostAppliedDeptName");

                            _oLabors.Add(oLabor);
                            oLabor = null;
                            oRst.MoveNext();
                        }
                    }
                    Connection.CloseResults(oRst);
                }
                Connection.CloseResults(oRst);
            }
        }

        /// <summary>
        /// Writes the header and both lists in one transaction and returns the record's ID. If an
        /// exception occurs, the finally block rolls back and the exception propagates. Children
        /// are replaced wholesale: existing include and labor rows are deleted, and every item now
        /// in Includes and Labors is inserted again. If a list was never loaded or set, its getter
        /// yields an empty one and the stored rows of that kind are removed.
        /// </summary>
        public int Save()
        {
            int functionReturnValue = 0;
            bool bNew = false;
            bool bTrans = false;
            SQLStatement oSt = new SQLStatement();

            try
            {
                // The flag passed by ref here is the same one the finally block checks to decide
                // on a rollback.
                Connection.BeginTrans("SCBillingAccountCode_Save", ref bTrans);

                //clear the deferent tables
                oSt.Reset("SCBillingAccountCodeLabors");
                // Child rows are cleared before the header is written. For an existing code these
                // are its old rows; for a new code the ID is still 0 at this point.
                oSt.Where.addInt("@BillingAccountCodeID", _lBillingAccountCodeID);
                oSt.Where.Append("BillingAccountCodeID = [@BillingAccountCodeID]");
                Connection.ExecuteStatement(oSt, SQLStatement.StatementType.stDelete);

                oSt.Reset("SCBillingAccountCodeIncludes");
                oSt.Where.addInt("@BillingAccountCodeID", _lBillingAccountCodeID);
                oSt.Where.Append("BillingAccountCodeID = [@BillingAccountCodeID]");
                Connection.ExecuteStatement(oSt, SQLStatement.StatementType.stDelete);

                // The header's column values are collected on the same statement object after
                // Reset.
                oSt.Reset("SCBillingAccountCodes");
                oSt.addString("BillingAccountCode", _sBillingAccountCode);
                oSt.addString("Description", _sDescription);

                // Each GL ID goes to addZNInt as stored, while each department ID passes through
                // General.NegOneToZero first.
                oSt.addZNInt("LaborGLID", _lLaborGLID);
                oSt.addZNInt("LaborDeptID", General.NegOneToZero(_lLaborDeptID));
                oSt.addZNInt("LaborCostGLID", _lLaborCostGLID);
                oSt.addZNInt("LaborCostDeptID", General.NegOneToZero(_lLaborCostDeptID));
                oSt.addZNInt("LaborCostAppliedGLID", _lLaborCostAppliedGLID);
                oSt.addZNInt("LaborCostAppliedDeptID", General.NegOneToZero(_lLaborCostAppliedDeptID));

                oSt.addZNInt("TravelGLID", _lTravelGLID);
                oSt.addZNInt("TravelDeptID", General.NegOneToZero(_lTravelDeptID));
                oSt.addZNInt("TravelCostGLID", _lTravelCostGLID);
                oSt.addZNInt("TravelCostDeptID", General.NegOneToZero(_lTravelCostDeptID));
                oSt.addZNInt("TravelCostAppliedGLID", _lTravelCostAppliedGLID);
                oSt.addZNInt("TravelCostAppliedDeptID", General.NegOneToZero(_lTravelCostAppliedDeptID));

                oSt.addZNInt("MileageGLID", _lMileageGLID);
                oSt.addZNInt("MileageDeptID", General.NegOneToZero(_lMileageDeptID));
                oSt.addZNInt("MileageCostGLID", _lMileageCostGLID);
                oSt.addZNInt("MileageCostDeptID", General.NegOneToZero(_lMileageCostDeptID));
                oSt.addZNInt("MileageCostAppliedGLID", _lMileageCostAppliedGLID);
                oSt.addZNInt("MileageCostAppliedDeptID", General.NegOneToZero(_lMileageCostAppliedDeptID));

                oSt.addZNInt("MiscGLID", _lMiscGLID);
                oSt.addZNInt("MiscDeptID", General.NegOneToZero(_lMiscDeptID));

                oSt.addZNInt("IncludedCOGSGLID", General.NegOneToZero(_lIncludedCOGSGLID));
                oSt.addZNInt("IncludedDeptID", General.NegOneToZero(_lIncludedDeptID));

                oSt.addBool("Active", _bActive);
                // UpdatorID is the current application user. The LastUpdate timestamp comes from
                // the SQL function GETDATE() rather than from the client.
                oSt.addString("UpdatorID", Common.AppUserName);
                oSt.addPreparedString("LastUpdate", "GETDATE()");

                // An ID of 0 selects an insert. CreatorID and CreateDate are added only in that
                // case, and the value ExecuteStatement returns becomes the ID the child rows below
                // are tied to.
                if (_lBillingAccountCodeID == 0)
                {
                    bNew = true;
                    oSt.addString("CreatorID", Common.AppUserName);
                    oSt.addPreparedString("CreateDate", "GETDATE()");
                    _lBillingAccountCodeID = Connection.ExecuteStatement(oSt, SQLStatement.StatementType.stInsert);
                }
                else
                {
                    bNew = false;
                    // Updates key on the current ID. CreatorID and CreateDate are left out, so an
                    // update keeps the stored values.
                    oSt.Where.addInt("@BillingAccountCodeID", _lBillingAccountCodeID);
                    oSt.Where.Append("BillingAccountCodeID = [@BillingAccountCodeID]");
                    Connection.ExecuteStatement(oSt, SQLStatement.StatementType.stUpdate);
                }

                //now save labors
                for (int x = 0; x < Labors.Count; x++)
                {
                    // Each labor becomes a new row under this code's ID. Creator and updater are
                    // both the current user, because the earlier rows were deleted above.
                    oSt.Reset("SCBillingAccountCodeLabors");
                    oSt.addInt("BillingAccountCodeID", _lBillingAccountCodeID);
                    oSt.addInt("ActivityCodeID", Labors[x].ActivityCodeID);
                    oSt.addZNInt("LaborGLID", Labors[x].LaborGLID);
                    oSt.addZNInt("LaborDeptID", General.NegOneToZero(Labors[x].LaborDeptID));
                    oSt.addZNInt("LaborCostGLID", Labors[x].LaborCostGLID);
                    oSt.addZNInt("LaborCostDeptID", General.NegOneToZero(Labors[x].LaborCostDeptID));
                    oSt.addZNInt("LaborCostAppliedGLID", Labors[x].LaborCostAppliedGLID);
                    oSt.addZNInt("LaborCostAppliedDeptID", General.NegOneToZero(Labors[x].LaborCostAppliedDeptID));
                    oSt.addString("CreatorID", Common.AppUserName);
                    oSt.addString("UpdatorID", Common.AppUserName);
                    oSt.addPreparedString("LastUpdate", "GETDATE()");
                    oSt.addPreparedString("CreateDate", "GETDATE()");
                    Connection.ExecuteStatement(oSt, SQLStatement.StatementType.stInsert, false);
                }

                //now save includes
                for (int x = 0; x < Includes.Count; x++)
                {
                    // Each include becomes a new row. Unlike the labor GL IDs, its COGSGLID passes
                    // through General.NegOneToZero.
                    oSt.Reset("SCBillingAccountCodeIncludes");
                    oSt.addInt("BillingAccountCodeID", _lBillingAccountCodeID);
                    oSt.addInt("ServiceCodeID", Includes[x].ServiceCodeID);
                    oSt.addZNInt("COGSGLID", General.NegOneToZero(Includes[x].COGSGLID));
                    oSt.addZNInt("DeptID", General.NegOneToZero(Includes[x].DeptID));
                    oSt.addString("CreatorID", Common.AppUserName);
                    oSt.addString("UpdatorID", Common.AppUserName);
                    oSt.addPreparedString("LastUpdate", "GETDATE()");
                    oSt.addPreparedString("CreateDate", "GETDATE()");
                    Connection.ExecuteStatement(oSt, SQLStatement.StatementType.stInsert, false);
                }

                // The commit comes only after the header and every child row are written, so all
                // of them belong to the same transaction.
                Connection.CommitTrans("SCBillingAccountCode_Save", ref bTrans);

                functionReturnValue = _lBillingAccountCodeID;
                oSt = null;
            }
            finally
            {
                // If the transaction flag is still set when the method exits, the transaction is
                // rolled back.
                if (bTrans)
                {
                    if (bNew)
                    {
                        // A new record's ID is put back to 0 because the rollback undoes the
                        // inserted row. A retry of Save then inserts again instead of updating a
                        // missing row.
                        _lBillingAccountCodeID = 0;
                    }
                    Connection.RollbackTrans("SCBillingAccountCode_Save", bTrans);
                }
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Deletes the code with the given ID, or this object's own ID when the argument is 0 or
        /// less, together with its include and labor rows, all in one transaction. Returns false
        /// and deletes nothing when any SCBillCodes row refers to the code. This object's fields,
        /// including its ID, are left as they were either way.
        /// </summary>
        public bool Delete(int lBillingAccountCodeID)
        {
            bool functionReturnValue = false;
            bool bTrans = false;
            try
            {
                // Example: on an object loaded with ID 17, Delete(0) removes 17 and Delete(42)
                // removes 42.
                int lVal = _lBillingAccountCodeID;
                if (lBillingAccountCodeID > 0)
                {
                    lVal = lBillingAccountCodeID;
                }

                Connection.BeginTrans("SCBillingAccountCode_Delete", ref bTrans);
                DG.DB.Results oRST = null;

                // A result from this query means at least one bill code still uses this billing
                // account code, and that blocks the delete.
                if (Connection.GetResults("SELECT BillCodeID FROM SCBillCodes WHERE BillingAccountCodeID = " + lVal.ToString(), out oRST))
                {
                    // The user is told through ErrMod.DisplayInfo; the transaction below is then
                    // committed with nothing written.
                    ErrMod.DisplayInfo("This billing account code is in use and cannot be deleted.");
                    functionReturnValue = false;
                }
                else
                {
                    // Child rows are removed before the header row.
                    Connection.Execute("DELETE FROM SCBillingAccountCodeIncludes WHERE BillingAccountCodeID = " + lVal.ToString());
                    Connection.Execute("DELETE FROM SCBillingAccountCodeLabors WHERE BillingAccountCodeID = " + lVal.ToString());
                    Connection.Execute("DELETE FROM SCBillingAccountCodes WHERE BillingAccountCodeID = " + lVal.ToString());
                    functionReturnValue = true;
                }
                // The reader is closed on both branches before the commit.
                Connection.CloseResults(oRST);
                oRST = null;
                Connection.CommitTrans("SCBillingAccountCode_Delete", ref bTrans);
            }
            finally
            {
                // If the flag is still set on exit, the delete statements are rolled back.
                if (bTrans)
                {
                    Connection.RollbackTrans("SCBillingAccountCode_Delete", bTrans);
                }
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Deletes this object's own record by passing 0, which Delete(int) swaps for the current
        /// ID.
        /// </summary>
        public bool Delete()
        {
            return Delete(0);
        }

        #endregion

        #region "Protection Properties"

        /// <summary>
        /// Loads the protection settings for the LaborGLID column of SCBillingAccountCodes once per
        /// object and returns the same instance on every later read. The other AcctProtection_
        /// properties follow this pattern, each for its own column.
        /// </summary>
        public CoGLAcctProtection AcctProtection_LaborGLID
        {
            get
            {
                if (_objAcctProtection_LaborGLID == null)
                {
                    _objAcctProtection_LaborGLID = new CoGLAcctProtection();
                    _objAcctProtection_LaborGLID.Load("SCBillingAccountCodes", "LaborGLID");
                }
                return _objAcctProtection_LaborGLID;
            }
        }

        /// <summary>
        /// Same lazy load and cache, for the LaborCostGLID column.
        /// </summary>
        public CoGLAcctProtection AcctProtection_LaborCostGLID
        {
            get
            {
                if (_objAcctProtection_LaborCostGLID == null)
                {
                    _objAcctProtection_LaborCostGLID = new CoGLAcctProtection();
                    _objAcctProtection_LaborCostGLID.Load("SCBillingAccountCodes", "LaborCostGLID");
                }
                return _objAcctProtection_LaborCostGLID;
            }
        }

        /// <summary>
        /// Same lazy load and cache, for the LaborCostAppliedGLID column.
        /// </summary>
        public CoGLAcctProtection AcctProtection_LaborCostAppliedGLID
        {
            get
            {
                if (_objAcctProtection_LaborCostAppliedGLID == null)
                {
                    _objAcctProtection_LaborCostAppliedGLID = new CoGLAcctProtection();
                    _objAcctProtection_LaborCostAppliedGLID.Load("SCBillingAccountCodes", "LaborCostAppliedGLID");
                }
                return _objAcctProtection_LaborCostAppliedGLID;
            }
        }

        /// <summary>
        /// Same lazy load and cache, for the TravelGLID column.
        /// </summary>
        public CoGLAcctProtection AcctProtection_TravelGLID
        {
            get
            {
                if (_objAcctProtection_TravelGLID == null)
                {
                    _objAcctProtection_TravelGLID = new CoGLAcctProtection();
                    _objAcctProtection_TravelGLID.Load("SCBillingAccountCodes", "TravelGLID");
                }
                return _objAcctProtection_TravelGLID;
            }
        }

        /// <summary>
        /// Same lazy load and cache, for the TravelCostGLID column.
        /// </summary>
        public CoGLAcctProtection AcctProtection_TravelCostGLID
        {
            get
            {
                if (_objAcctProtection_TravelCostGLID == null)
                {
                    _objAcctProtection_TravelCostGLID = new CoGLAcctProtection();
                    _objAcctProtection_TravelCostGLID.Load("SCBillingAccountCodes", "TravelCostGLID");
                }
                return _objAcctProtection_TravelCostGLID;
            }
        }

        /// <summary>
        /// Same lazy load and cache, for the TravelCostAppliedGLID column.
        /// </summary>
        public CoGLAcctProtection AcctProtection_TravelCostAppliedGLID
        {
            get
            {
                if (_objAcctProtection_TravelCostAppliedGLID == null)
                {
                    _objAcctProtection_TravelCostAppliedGLID = new CoGLAcctProtection();
                    _objAcctProtection_TravelCostAppliedGLID.Load("SCBillingAccountCodes", "TravelCostAppliedGLID");
                }
                return _objAcctProtection_TravelCostAppliedGLID;
            }
        }

        /// <summary>
        /// Same lazy load and cache, for the MiscGLID column.
        /// </summary>
        public CoGLAcctProtection AcctProtection_MiscGLID
        {
            get
            {
                if (_objAcctProtection_MiscGLID == null)
                {
                    _objAcctProtection_MiscGLID = new CoGLAcctProtection();
                    _objAcctProtection_MiscGLID.Load("SCBillingAccountCodes", "MiscGLID");
                }
                return _objAcctProtection_MiscGLID;
            }
        }

        /// <summary>
        /// The protection of the code's cost of goods sold account (IncludedCOGSGLID).
        /// </summary>
        public CoGLAcctProtection AcctProtection_IncludedCOGSGLID
        {
            // Loaded on first read and cached like the other protection properties.
            get
            {
                if (_objAcctProtection_IncludedCOGSGLID == null)
                {
                    _objAcctProtection_IncludedCOGSGLID = new CoGLAcctProtection();
                    _objAcctProtection_IncludedCOGSGLID.Load("SCBillingAccountCodes", "IncludedCOGSGLID");
                }
                return _objAcctProtection_IncludedCOGSGLID;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Setting this to 0 makes the next Save insert a new row. Setting another ID makes Save
        /// update that row and replace its children.
        /// </summary>
        public int BillingAccountCodeID
        {
            get
            {
                return _lBillingAccountCodeID;
            }

            set
            {
                _lBillingAccountCodeID = value;
            }
        }

        public string BillingAccountCode
        {
            get
            {
                return _sBillingAccountCode;
            }

            set
            {
                _sBillingAccountCode = value;
            }
        }

        public string Description
        {
            get
            {
                return _sDescription;
            }

            set
            {
                _sDescription = value;
            }
        }

        public int LaborGLID
        {
            get
            {
                return _lLaborGLID;
            }

            set
            {
                _lLaborGLID = value;
            }
        }

        public int LaborDeptID
        {
            get
            {
                return _lLaborDeptID;
            }

            set
            {
                _lLaborDeptID = value;
            }
        }

        public int LaborCostGLID
        {
            get
            {
                return _lLaborCostGLID;
            }

            set
            {
                _lLaborCostGLID = value;
            }
        }

        public int LaborCostDeptID
        {
            get
            {
                return _lLaborCostDeptID;
            }

            set
            {
                _lLaborCostDeptID = value;
            }
        }

        public int LaborCostAppliedGLID
        {
            get
            {
                return _lLaborCostAppliedGLID;
            }

            set
            {
                _lLaborCostAppliedGLID = value;
            }
        }

        public int LaborCostAppliedDeptID
        {
            get
            {
                return _lLaborCostAppliedDeptID;
            }

            set
            {
                _lLaborCostAppliedDeptID = value;
            }
        }

        public int TravelGLID
        {
            get
            {
                return _lTravelGLID;
            }

            set
            {
                _lTravelGLID = value;
            }
        }

        public int TravelDeptID
        {
            get
            {
                return _lTravelDeptID;
            }

            set
            {
                _lTravelDeptID = value;
            }
        }

        public int TravelCostGLID
        {
            get
            {
                return _lTravelCostGLID;
            }

            set
            {
                _lTravelCostGLID = value;
            }
        }

        public int TravelCostDeptID
        {
            get
            {
                return _lTravelCostDeptID;
            }

            set
            {
                _lTravelCostDeptID = value;
            }
        }

        public int TravelCostAppliedGLID
        {
            get
            {
                return _lTravelCostAppliedGLID;
            }

            set
            {
                _lTravelCostAppliedGLID = value;
            }
        }

        public int TravelCostAppliedDeptID
        {
            get
            {
                return _lTravelCostAppliedDeptID;
            }

            set
            {
                _lTravelCostAppliedDeptID = value;
            }
        }

        public int MileageGLID
        {
            get
            {
                return _lMileageGLID;
            }

            set
            {
                _lMileageGLID = value;
            }
        }

        public int MileageDeptID
        {
            get
            {
                return _lMileageDeptID;
            }

            set
            {
                _lMileageDeptID = value;
            }
        }

        public int MileageCostGLID
        {
            get
            {
                return _lMileageCostGLID;
            }

            set
            {
                _lMileageCostGLID = value;
            }
        }

        public int MileageCostDeptID
        {
            get
            {
                return _lMileageCostDeptID;
            }

            set
            {
                _lMileageCostDeptID = value;
            }
        }

        public int MileageCostAppliedGLID
        {
            get
            {
                return _lMileageCostAppliedGLID;
            }

            set
            {
                _lMileageCostAppliedGLID = value;
            }
        }

        public int MileageCostAppliedDeptID
        {
            get
            {
                return _lMileageCostAppliedDeptID;
            }

            set
            {
                _lMileageCostAppliedDeptID = value;
            }
        }

        public int MiscGLID
        {
            get
            {
                return _lMiscGLID;
            }

            set
            {
                _lMiscGLID = value;
            }
        }

        public int MiscDeptID
        {
            get
            {
                return _lMiscDeptID;
            }

            set
            {
                _lMiscDeptID = value;
            }
        }

        public int IncludedCOGSGLID
        {
            get
            {
                return _lIncludedCOGSGLID;
            }

            set
            {
                _lIncludedCOGSGLID = value;
            }
        }

        public int IncludedDeptID
        {
            get
            {
                return _lIncludedDeptID;
            }

            set
            {
                _lIncludedDeptID = value;
            }
        }

        public bool Active
        {
            get
            {
                return _bActive;
            }

            set
            {
                _bActive = value;
            }
        }

        /// <summary>
        /// Never returns null: a missing list, including one set to null, is replaced by a new
        /// empty collection on the next read.
        /// </summary>
        public CoSCBillingAccountCodeIncludes Includes
        {
            get
            {
                if (_oIncludes == null)
                {
                    _oIncludes = new CoSCBillingAccountCodeIncludes();
                }
                return _oIncludes;
            }

            set
            {
                _oIncludes = value;
            }
        }

        /// <summary>
        /// Never returns null, as with Includes. SetLaborGLAccounts reads the field directly
        /// instead, so it never creates a list.
        /// </summary>
        public CoSCBillingAccountCodeLabors Labors
        {
            get
            {
                if (_oLabors == null)
                {
                    _oLabors = new CoSCBillingAccountCodeLabors();
                }
                return _oLabors;
            }

            set
            {
                _oLabors = value;
            }
        }

        #endregion

        #region "Functions"

        /// <summary>
        /// Fills a report labor line with its six labor account and department IDs. The first labor
        /// whose ActivityCodeID matches supplies them. With no match, or with no labor list at all,
        /// the header's labor defaults are used.
        /// </summary>
        public void SetLaborGLAccounts(CoSCQReportLabor oReportLabor)
        {
            // Reads the field rather than Labors, so calling this does not create an empty list.
            if (_oLabors != null)
            {
                for (int x = 0; x < _oLabors.Count; x++)
                {
                    // Example: with labors for activities 5 and 9, a line with activity 9 gets the
                    // second labor's accounts, and a line with activity 3 gets the header
                    // defaults.
                    if (oReportLabor.ActivityCodeID == _oLabors[x].ActivityCodeID)
                    {
                        // This also overwrites the header's own LaborGLID with the matched value.
                        // A later fallback for another activity, and a later Save, then use that
                        // GL account alongside the original department and cost accounts.
                        this.LaborGLID = _oLabors[x].LaborGLID;
                        oReportLabor.GLID = _oLabors[x].LaborGLID;
                        oReportLabor.DeptID = _oLabors[x].LaborDeptID;
                        oReportLabor.CostGLID = _oLabors[x].LaborCostGLID;
                        oReportLabor.CostDeptID = _oLabors[x].LaborCostDeptID;
                        oReportLabor.CostAppliedGLID = _oLabors[x].LaborCostAppliedGLID;
                        oReportLabor.CostAppliedDeptID = _oLabors[x].LaborCostAppliedDeptID;
                        // Returning here stops at the first match, so a repeated activity code
                        // later in the list is never used.
                        return;
                    }
                }
            }
            // Header values are copied even when they are 0.
            oReportLabor.GLID = _lLaborGLID;
            oReportLabor.DeptID = _lLaborDeptID;
            oReportLabor.CostGLID = _lLaborCostGLID;
            oReportLabor.CostDeptID = _lLaborCostDeptID;
            oReportLabor.CostAppliedGLID = _lLaborCostAppliedGLID;
            oReportLabor.CostAppliedDeptID = _lLaborCostAppliedDeptID;
        }

        #endregion

    }


}
