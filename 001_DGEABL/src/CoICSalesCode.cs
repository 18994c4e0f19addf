/*
 * Reads and writes one ICSalesCodes row: its code, description, active flag, and the GL accounts
 * and departments used for sales, sales adjustments, cost of goods, cost of goods applied, point
 * of sale and unearned revenue. Load fills the fields either from a result row supplied by the
 * caller or by querying the row together with its sales account's protection type, which sets
 * IsLeaseReceivableItem. Save inserts when SalesCodeID is IDNull, taking a new ID from a counter,
 * and otherwise updates; both paths run inside a transaction. The static Delete and GetIDForNumber
 * work by ID and by code without an instance. Protection settings for five account columns load
 * lazily, once per object, on first read.
 */
using System;
using System.Linq;
using static DG.DB.Utils.Core;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgId("CoICSalesCode_NET.CoICSalesCode")]
    public class CoICSalesCode
    {
        /// <summary>
        /// Every ID field starts at IDNull, so Save treats a new object as unsaved and its accounts
        /// and departments as unset.
        /// </summary>
        private int _lngSalesCodeID = DG.DB.Utils.Basic.IDNull;
        private string _strSalesCode = string.Empty;
        private string _strDescription = string.Empty;
        private int _lngSalesGLID = DG.DB.Utils.Basic.IDNull;
        private int _lngSalesDeptID = DG.DB.Utils.Basic.IDNull;
        private int _lngSalesAdjGLID = DG.DB.Utils.Basic.IDNull;
        private int _lngCostOfGoodsGLID = DG.DB.Utils.Basic.IDNull;
        private int _lngCostOfGoodsAppliedGLID = DG.DB.Utils.Basic.IDNull;
        private int _lngPOSDeptID = DG.DB.Utils.Basic.IDNull;
        private int _lUnearnedRevenueGLID = DG.DB.Utils.Basic.IDNull;
        private bool _blnActive = false;
        private bool _bIsLeaseReceivableItem = false;

        /// <summary>
        /// One protection object per account column; each is created and loaded on the first read
        /// of its property and then kept for the life of the object. SalesDeptID and POSDeptID have
        /// none.
        /// </summary>
        private DG.DB.Utils.Core.CoGLAcctProtection _objAcctProtection_SalesGLID;
        private DG.DB.Utils.Core.CoGLAcctProtection _objAcctProtection_SalesAdjGLID;
        private DG.DB.Utils.Core.CoGLAcctProtection _objAcctProtection_CostOfGoodsGLID;
        private DG.DB.Utils.Core.CoGLAcctProtection _objAcctProtection_UnearnedRevenueGLID;
        private DG.DB.Utils.Core.CoGLAcctProtection _objAcctProtection_CostOfGoodsAppliedGLID;

        private const string ME_NAME = "CoICSalesCode";

        public CoGLAcctProtection AcctProtection_SalesGLID
        {
            get
            {
                if (this._objAcctProtection_SalesGLID == null)
                {
                    this._objAcctProtection_SalesGLID = new CoGLAcctProtection();
                    // Only the table and column names are passed, none of this object's values, so
                    // reloading a different sales code does not refresh it.
                    this._objAcctProtection_SalesGLID.Load("ICSalesCodes", "SalesGLID");
                }
                return this._objAcctProtection_SalesGLID;
            }
        }

        public CoGLAcctProtection AcctProtection_SalesAdjGLID
        {
            get
            {
                if (this._objAcctProtection_SalesAdjGLID == null)
                {
                    this._objAcctProtection_SalesAdjGLID = new CoGLAcctProtection();
                    this._objAcctProtection_SalesAdjGLID.Load("ICSalesCodes", "SalesAdjGLID");
                }
                return this._objAcctProtection_SalesAdjGLID;
            }
        }

        public CoGLAcctProtection AcctProtection_CostOfGoodsGLID
        {
            get
            {
                if (this._objAcctProtection_CostOfGoodsGLID == null)
                {
                    this._objAcctProtection_CostOfGoodsGLID = new CoGLAcctProtection();
                    this._objAcctProtection_CostOfGoodsGLID.Load("ICSalesCodes", "CostOfGoodsGLID");
                }
                return this._objAcctProtection_CostOfGoodsGLID;
            }
        }

        public CoGLAcctProtection AcctProtection_UnearnedRevenueGLID
        {
            get
            {
                if (this._objAcctProtection_UnearnedRevenueGLID == null)
                {
                    this._objAcctProtection_UnearnedRevenueGLID = new CoGLAcctProtection();
                    this._objAcctProtection_UnearnedRevenueGLID.Load("ICSalesCodes", "UnearnedRevenueGLID");
                }
                return this._objAcctProtection_UnearnedRevenueGLID;
            }
        }

        public CoGLAcctProtection AcctProtection_CostOfGoodsAppliedGLID
        {
            get
            {
                if (this._objAcctProtection_CostOfGoodsAppliedGLID == null)
                {
                    this._objAcctProtection_CostOfGoodsAppliedGLID = new CoGLAcctProtection();
                    this._objAcctProtection_CostOfGoodsAppliedGLID.Load("ICSalesCodes", "CostOfGoodsAppliedGLID");
                }
                return this._objAcctProtection_CostOfGoodsAppliedGLID;
            }
        }

        public int SalesCodeID
        {
            get
            {
                return this._lngSalesCodeID;
            }
        }

        /// <summary>
        /// Set only by Load, from the protection type of the sales account; there is no setter, and
        /// Save does not write it.
        /// </summary>
        public bool IsLeaseReceivableItem
        {
            get
            {
                return this._bIsLeaseReceivableItem;
            }
        }

        public string SalesCode
        {
            get
            {
                return this._strSalesCode;
            }
            set
            {
                this._strSalesCode = value;
            }
        }

        public string Description
        {
            get
            {
                return this._strDescription;
            }
            set
            {
                this._strDescription = value;
            }
        }

        public int SalesGLID
        {
            get
            {
                return this._lngSalesGLID;
            }
            set
            {
                this._lngSalesGLID = value;
            }
        }

        public int SalesDeptID
        {
            get
            {
                return this._lngSalesDeptID;
            }
            set
            {
                this._lngSalesDeptID = value;
            }
        }

        public int SalesAdjGLID
        {
            get
            {
                return this._lngSalesAdjGLID;
            }
            set
            {
                this._lngSalesAdjGLID = value;
            }
        }

        public int CostOfGoodsGLID
        {
            get
            {
                return this._lngCostOfGoodsGLID;
            }
            set
            {
                this._lngCostOfGoodsGLID = value;
            }
        }

        public int CostOfGoodsAppliedGLID
        {
            get
            {
                return this._lngCostOfGoodsAppliedGLID;
            }
            set
            {
                this._lngCostOfGoodsAppliedGLID = value;
            }
        }

        public int POSDeptID
        {
            get
            {
                return this._lngPOSDeptID;
            }
            set
            {
                this._lngPOSDeptID = value;
            }
        }

        public int UnearnedRevenueGLID
        {
            get
            {
                return this._lUnearnedRevenueGLID;
            }
            set
            {
                this._lUnearnedRevenueGLID = value;
            }
        }

        public bool Active
        {
            get
            {
                return this._blnActive;
            }
            set
            {
                this._blnActive = value;
            }
        }

        public void Load(DG.DB.Results rs)
        {
            // A null row resets the object to a new, unsaved state with Active true and
            // IsLeaseReceivableItem false.
            if (rs == null)
            {
                this._lngSalesCodeID = DG.DB.Utils.Basic.IDNull;
                this._strSalesCode = "";
                this._strDescription = "";
                this._lngSalesGLID = DG.DB.Utils.Basic.IDNull;
                this._lngSalesDeptID = DG.DB.Utils.Basic.IDNull;
                this._lngSalesAdjGLID = DG.DB.Utils.Basic.IDNull;
                this._lngCostOfGoodsGLID = DG.DB.Utils.Basic.IDNull;
                this._lngCostOfGoodsAppliedGLID = DG.DB.Utils.Basic.IDNull;
                this._lngPOSDeptID = DG.DB.Utils.Basic.IDNull;
                this._lUnearnedRevenueGLID = DG.DB.Utils.Basic.IDNull;
                this._blnActive = true;
                this._bIsLeaseReceivableItem = false;
            }
            else
            {
                // Codes and descriptions are trimmed. The protection type below comes from the
                // SalesGLIDProtectionTypeID column, which the query in Load(int) adds through its
                // join.
                this._lngSalesCodeID = rs.NZFieldValueInt("SalesCodeID");
                this._strSalesCode = rs.FieldValueString("SalesCode").Trim();
                this._strDescription = rs.FieldValueString("Description").Trim();
                this._lngSalesGLID = rs.NZFieldValueInt("SalesGLID");
                this._lngSalesDeptID = rs.NZFieldValueInt("SalesDeptID");
                this._lngSalesAdjGLID = rs.NZFieldValueInt("SalesAdjGLID");
                this._lngCostOfGoodsGLID = rs.NZFieldValueInt("CostOfGoodsGLID");
                this._lngCostOfGoodsAppliedGLID = rs.NZFieldValueInt("CostOfGoodsAppliedGLID");
                this._lngPOSDeptID = rs.NZFieldValueInt("POSDeptID");
                this._lUnearnedRevenueGLID = rs.NZFieldValueInt("UnearnedRevenueGLID");
                this._blnActive = rs.FieldValueBool("Active");

                // Which account type is bound to this item's sales account:
                // 15: Is Lease Receivable Account 
                int iSalesAccountProtectionTypeID = rs.NZFieldValueInt("SalesGLIDProtectionTypeID");
                this._bIsLeaseReceivableItem = (iSalesAccountProtectionTypeID == 15);
            }
        }

        public void Load(int lSaleCodeID)
        {
            // IDNull resets the fields without querying the database, with Active true.
            if (lSaleCodeID == DG.DB.Utils.Basic.IDNull)
            {
                this._lngSalesCodeID = DG.DB.Utils.Basic.IDNull;
                this._strSalesCode = "";
                this._strDescription = "";
                this._lngSalesGLID = DG.DB.Utils.Basic.IDNull;
                this._lngSalesDeptID = DG.DB.Utils.Basic.IDNull;
                this._lngSalesAdjGLID = DG.DB.Utils.Basic.IDNull;
                this._lngCostOfGoodsGLID = DG.DB.Utils.Basic.IDNull;
                this._lngCostOfGoodsAppliedGLID = DG.DB.Utils.Basic.IDNull;
                this._lngPOSDeptID = DG.DB.Utils.Basic.IDNull;
                this._lUnearnedRevenueGLID = DG.DB.Utils.Basic.IDNull;
                this._blnActive = true;
            }
            else
            {
                DG.DB.Results objRS = null;
                try
                {
                    // The inner join with GLAccounts returns no row when SalesGLID has no matching
                    // account, and then nothing is loaded. The extra column is named
                    // SalesGLIDProtectionTypeID, the same name Load(DG.DB.Results) reads.
                    string sSQL = @"SELECT sc.*
                                        , a.AcctProtectionTypeID [SalesGLIDProtectionTypeID]
                                    FROM ICSalesCodes sc
                                        INNER JOIN GLAccounts a
                                            ON a.AccountID = sc.SalesGLID
                                    WHERE sc.SalesCodeID = " + lSaleCodeID;
                    // When no row is found, every field keeps its previous value, including
                    // SalesCodeID.
                    if (DG.DB.Connection.GetResults(sSQL, out objRS))
                    {
                        this._strSalesCode = objRS.FieldValueString("SalesCode").Trim();
                        this._strDescription = objRS.FieldValueString("Description").Trim();
                        this._lngSalesGLID = objRS.NZFieldValueInt("SalesGLID");
                        this._lngSalesDeptID = objRS.NZFieldValueInt("SalesDeptID");
                        this._lngSalesAdjGLID = objRS.NZFieldValueInt("SalesAdjGLID");

                        this._lngCostOfGoodsGLID = objRS.NZFieldValueInt("CostOfGoodsGLID");
                        this._lngCostOfGoodsAppliedGLID = objRS.NZFieldValueInt("CostOfGoodsAppliedGLID");
                        this._lngPOSDeptID = objRS.NZFieldValueInt("POSDeptID");
                        this._lUnearnedRevenueGLID = objRS.NZFieldValueInt("UnearnedRevenueGLID");
                        this._blnActive = objRS.FieldValueBool("Active");

                        // The ID is taken from the argument, not from the row, and only once a row
                        // has been found.
                        this._lngSalesCodeID = lSaleCodeID;

                        // Which account type is bound to this item's sales account:
                        // 15: Is Lease Receivable Account 
                        int iSalesAccountProtectionTypeID = objRS.NZFieldValueInt("SalesGLIDProtectionTypeID");
                        this._bIsLeaseReceivableItem = (iSalesAccountProtectionTypeID == 15);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception is passed through ReissuedException and thrown again; the
                    // finally block still closes the results.
                    throw DG.Exceptions.Utils.ReissuedException(ex);
                }
                finally
                {
                    DG.DB.Connection.CloseResults(objRS);
                }
            }
        }

        public int Save()
        {
            // bTransStarted starts false and is passed by ref to the transaction calls. The
            // finally block rolls back whenever it is still true on leaving, such as after an
            // exception between BeginTrans and the commit.
            bool bTransStarted = false;
            int lInsertID = DG.DB.Utils.Basic.IDNull;
            DG.DB.SQLStatement objSQLStatement = new DG.DB.SQLStatement();
            try
            {
                // The shared columns are set before the transaction opens. SalesCodeID, CreatorID
                // and CreateDate are added only for an insert.
                objSQLStatement.Reset("ICSalesCodes");
                objSQLStatement.addString("SalesCode", this._strSalesCode);
                objSQLStatement.addString("Description", this._strDescription);
                objSQLStatement.addInt("SalesGLID", this._lngSalesGLID);
                objSQLStatement.addZNInt("SalesDeptID", this._lngSalesDeptID);
                objSQLStatement.addInt("SalesAdjGLID", this._lngSalesAdjGLID);
                objSQLStatement.addInt("CostOfGoodsGLID", this._lngCostOfGoodsGLID);
                objSQLStatement.addZNInt("CostOfGoodsAppliedGLID", this._lngCostOfGoodsAppliedGLID);
                objSQLStatement.addZNInt("POSDeptID", this._lngPOSDeptID);
                objSQLStatement.addZNInt("UnearnedRevenueGLID", this._lUnearnedRevenueGLID);
                objSQLStatement.addBool("Active", this._blnActive);
                objSQLStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
                // GETDATE() is passed as an SQL expression, so the timestamp is produced by the
                // database, not by the client.
                objSQLStatement.addPreparedString("LastUpdate", "GETDATE()");

                DG.DB.Connection.BeginTrans("CoICSalesCode.Save", ref bTransStarted);

                // Only IDNull marks a new code; any other value leads to an update of the row with
                // that ID.
                if (this._lngSalesCodeID == DG.DB.Utils.Basic.IDNull)
                {
                    // The new ID comes from GetCounter for ICSalesCodes.SalesCodeID and is written
                    // as an ordinary column, not generated by the insert.
                    lInsertID = DG.DB.Utils.Core.GetCounter("ICSalesCodes", "SalesCodeID");

                    objSQLStatement.addInt("SalesCodeID", lInsertID);
                    objSQLStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
                    objSQLStatement.addPreparedString("CreateDate", "GETDATE()");

                    DG.DB.Connection.ExecuteStatement(objSQLStatement, DG.DB.SQLStatement.StatementType.stInsert, false);

                    // The field is set only after the insert statement returns. A failed insert
                    // therefore leaves the object at IDNull, and a later Save inserts again.
                    this._lngSalesCodeID = lInsertID;
                }
                else
                {
                    lInsertID = this._lngSalesCodeID;

                    // The ID goes in through the [@SalesCodeID] placeholder with an int parameter.
                    objSQLStatement.Where.Append("SalesCodeID = [@SalesCodeID]");
                    objSQLStatement.Where.addInt("@SalesCodeID", lInsertID);

                    DG.DB.Connection.ExecuteStatement(objSQLStatement, DG.DB.SQLStatement.StatementType.stUpdate);
                }
                DG.DB.Connection.CommitTrans("CoICSalesCode.Save", ref bTransStarted);

                // The same ID is returned for both insert and update.
                return _lngSalesCodeID;
            }
            finally
            {
                if (bTransStarted == true)
                {
                    DG.DB.Connection.RollbackTrans("CoICSalesCode.Save", bTransStarted);
                }
                objSQLStatement = null;
            }
        }

        /// <summary>
        /// Deletes by ID inside its own transaction. An ID with no row deletes nothing, and any
        /// object still holding this code keeps its fields.
        /// </summary>
        public static void Delete(int lSalesCodeID)
        {
            bool bTransStarted = false;
            string sProcedureName = "CoICSalesCode.Delete";
            try
            {
                DG.DB.Connection.BeginTrans(sProcedureName, ref bTransStarted);

                string sSQL = @"DELETE FROM ICSalesCodes WHERE SalesCodeID = " + lSalesCodeID + "; ";
                DG.DB.Connection.Execute(sSQL);
                DG.DB.Connection.CommitTrans(sProcedureName, ref bTransStarted);
            }
            finally
            {
                if (bTransStarted == true)
                {
                    DG.DB.Connection.RollbackTrans(sProcedureName, bTransStarted);
                }
            }
        }

        /// <summary>
        /// Obtains the SalesCodeID based on a particular SalesCode.
        /// </summary>
        /// <param name="sSalesCode"></param>
        /// <returns>SalesCodeID</returns>
        public static int GetIDForNumber(string sSalesCode)
        {
            DG.DB.Results objRS = null;
            try
            {
                DG.DB.SQLString objSQLString = new DG.DB.SQLString();
                objSQLString.Append(" SELECT SalesCodeID ");
                objSQLString.Append(" FROM ICSalesCodes ");
                objSQLString.Append(" WHERE SalesCode = [@SalesCode]");
                objSQLString.addString("@SalesCode", sSalesCode);
                // The code is passed as a parameter. When no row matches, IDNull is returned, and
                // the finally block closes the results on every path, including an exception.
                if (DG.DB.Connection.ExecuteSQLStringWithRs(objSQLString, out objRS))
                {
                    return objRS.FieldValueID("SalesCodeID");
                }
                else
                {
                    return DG.DB.Utils.Basic.IDNull;
                }
            }
            finally
            {
                DG.DB.Connection.CloseResults(objRS);
            }
        }
    }
}
