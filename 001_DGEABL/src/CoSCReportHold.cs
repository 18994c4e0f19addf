/*
 * Defines a service report hold record with a cloning helper, and item contract rates grouped
 * under their item. CoICItemContractRates.Load reads the item's contract-rate header from ICItems
 * and its rate rows from ICItemContractRates into a collection created on first use. Callers then
 * edit rows, add new ones or call Remove, which drops unsaved rows and flags saved ones as
 * Deleted; ConflictsExist checks for repeated bill code, billing cycle and service hour code
 * combinations. Save updates the header and then lets each rate delete, insert or update itself
 * inside one transaction, writing back the returned ID for rows that remain.
 */
using System;

using DG.Resources;

using DG.DB;
using DG.DB.Utils;

using DG.Exceptions;

using DG.Utils;

namespace DG.EA.BL
{
    public class CoSCReportHold
    {
        /// <summary>
        /// Neither flag is set by this class itself; callers set them and Clone carries both to the
        /// copy.
        /// </summary>
        private bool _bIsDirty;
        private bool _bDeleted;

        #region Properties

        public int ReportHoldID { get; set; } = Basic.IDNull;

        public int OnHoldCodeID { get; set; } = Basic.IDNull;

        public string OnHoldCode { get; set; } = String.Empty;

        public string Description { get; set; } = String.Empty;

        public DateTime SetTime { get; set; } = Basic.DateNull;

        public DateTime ReleaseTime { get; set; } = Basic.DateNull;

        public bool ExcludeFromResponseTime { get; set; }

        public bool ExcludeFromResolutionTime { get; set; }


        public bool Deleted
        {
            get => _bDeleted;
            set => _bDeleted = value;
        }

        public bool IsDirty
        {
            get => _bIsDirty;
            set => _bIsDirty = value;
        }
        #endregion

        /// <summary>
        /// Builds a new hold with every property copied, including IsDirty and Deleted; OnHoldCode
        /// and Description must not be null, since String.Copy throws ArgumentNullException on
        /// null.
        /// </summary>
        public CoSCReportHold Clone()
        {
            var clone = new CoSCReportHold {ReportHoldID = this.ReportHoldID,
                                            OnHoldCodeID = this.OnHoldCodeID,
                                            OnHoldCode = String.Copy(this.OnHoldCode),
                                            Description = String.Copy(this.Description), 
                                            SetTime = this.SetTime,
                                            ReleaseTime = this.ReleaseTime, 
                                            ExcludeFromResponseTime = this.ExcludeFromResponseTime,
                                            ExcludeFromResolutionTime = this.ExcludeFromResolutionTime,
                                            IsDirty = this.IsDirty, 
                                            Deleted = this.Deleted};
            return clone;
        }

    }

    /// <summary>
    /// One contract rate for an item, identified by billing cycle, bill code and service hour code;
    /// the three Desc fields are filled only when Load runs with bLoadAll true.
    /// </summary>
    public class CoICItemContractRate : ICoCollectable
    {
        public int ItemContractRateID { get; set; } = Basic.IDNull;
        public int BillingCycleID { get; set; } = Basic.IDNull;
        public int BillCodeID { get; set; } = Basic.IDNull;
        public int ServiceHourCodeID { get; set; } = Basic.IDNull;
        public string BillingCycleDesc { get; set; } = "";
        public string BillCodeDesc { get; set; } = "";
        public string ServiceHourCodeDesc { get; set; } = "";
        public currency Rate { get; set; } = (currency)0;
        public bool Deleted { get; set; }

        private const string ME_NAME = "CoICItemContractRate";

        private const int METHOD_ABSOLUTE = 0;
        private const int METHOD_PERCENTAGE = 1;

        /// <summary>
        /// Returns the row ID for the collection to keep: Basic.IDNull after a delete, whatever
        /// ExecuteStatement returns for an insert with its third argument true, or the unchanged
        /// ItemContractRateID after an update.
        /// </summary>
        public int Save(int nItemID)
        {
            int nRetval = Basic.IDNull;
            SQLStatement objSQL = null;
            try
            {
                // The DELETE is keyed only on ItemContractRateID; Remove in the collection flags
                // only rows that already have one, dropping unsaved rows instead.
                if (Deleted)
                {
                    objSQL = new SQLStatement();
                    objSQL.Reset("ICItemContractRates");
                    objSQL.Where.Append("ItemContractRateID = [@ItemContractRateID]");
                    objSQL.Where.addInt("@ItemContractRateID", ItemContractRateID);
                    Connection.ExecuteStatement(objSQL, SQLStatement.StatementType.Delete);
                    return Basic.IDNull;
                }

                objSQL = new SQLStatement();
                objSQL.Reset("ICItemContractRates");
                // ItemID comes from the caller, not from this object, so the owning collection
                // decides which item the row belongs to.
                objSQL.addInt("ItemID", nItemID);
                objSQL.addInt("BillingCycleID", BillingCycleID);
                objSQL.addInt("BillCodeID", BillCodeID);
                objSQL.addInt("ServiceHourCodeID", ServiceHourCodeID);
                objSQL.addCurrency("Rate", Rate);

                // UpdatorID and LastUpdate are written for both insert and update, CreatorID and
                // CreateDate only for a new row.
                objSQL.addString("UpdatorID", Environment.Common.AppUserName);
                objSQL.addPreparedString("LastUpdate", "GETDATE()");
                // An ID still at Basic.IDNull means the row has never been stored, so it is
                // inserted; any other ID is updated in place.
                if (ItemContractRateID == Basic.IDNull)
                {
                    objSQL.addString("CreatorID", Environment.Common.AppUserName);
                    objSQL.addPreparedString("CreateDate", "GETDATE()");
                    nRetval = Connection.ExecuteStatement(objSQL, SQLStatement.StatementType.Insert, true);
                }
                else
                {
                    nRetval = ItemContractRateID;
                    objSQL.Where.Append("ItemContractRateID = [@ItemContractRateID]");
                    objSQL.Where.addInt("@ItemContractRateID", ItemContractRateID);
                    Connection.ExecuteStatement(objSQL, SQLStatement.StatementType.Update);
                }
                objSQL = null;
                return nRetval;
            }
            catch
            {
                throw;
            }
        }
    }

    public class CoICItemContractRates : ICoCollection<CoICItemContractRate>
    {
        /// <summary>
        /// The item whose header and rates this collection holds; Save uses it both in the ICItems
        /// WHERE clause and as each rate's ItemID.
        /// </summary>
        public int _nItemID { get; set; } = Basic.IDNull;
        public currency ContractRate { get; set; } = (currency)0;
        public int ContractRateCycleID { get; set; } = Basic.IDNull;
        public int ContractRateRoundNoDigits { get; set; }
        public int ContractRateFlag { get; set; } = 0;

        private const string ME_NAME = "CoICItemContractRates";
        private CoCollection<CoICItemContractRate> _m_col;


        /// <summary>
        /// Created on first access so Count and the indexer work before Load; assigning null makes
        /// the next read create an empty collection.
        /// </summary>
        private CoCollection<CoICItemContractRate> m_col
        {
            get
            {
                if (_m_col == null)
                {
                    _m_col = new CoCollection<CoICItemContractRate>();
                }
                return _m_col;
            }
            set
            {
                _m_col = value;
            }
        }

        /// <summary>
        /// A row with no ID yet is dropped at once; a stored row stays in the collection with
        /// Deleted set so Save can remove it, which means Count and the indexer still include it.
        /// </summary>
        public void Remove(int i)
        {
            if (m_col[i].ItemContractRateID == Basic.IDNull)
            {
                m_col.Remove(i);
            }
            else
                m_col[i].Deleted = true;
        }
        /// <summary>
        /// Drops every row, including rows flagged Deleted, so their DELETE statements are never
        /// issued by a later Save.
        /// </summary>
        public void Clear()
        {
            m_col.Clear();
        }
        public int Count
        {
            get
            {
                return m_col.Count;
            }
        }
        public CoICItemContractRate this[int i]
        {
            get
            {
                return m_col[i];
            }
        }
        public int Add(CoICItemContractRate Detail)
        {
            m_col.Add(Detail);
            return m_col.Count;
        }
        public CoICItemContractRate Create()
        {
            CoICItemContractRate objObject = new CoICItemContractRate();
            return objObject;
        }

        /// <summary>
        /// Keyed access is not supported; this and ChangeKey always throw NotImplementedException.
        /// </summary>
        public int Add(CoICItemContractRate obj, string sKey)
        {
            throw new NotImplementedException("Add with key not implemented.");
        }

        public void ChangeKey(string sOldKey, string sNewKey)
        {
            throw new NotImplementedException("Change key not implemented.");
        }

        /// <summary>
        /// Load all the EntityContractRate Terms for a given Item.
        /// Note: bLoadAll will load all the descriptions for the ID's - slower but convenient.
        /// </summary>
        /// <param name="lItemID"></param>
        /// <param name="bLoadAll"></param>
        /// <returns></returns>
        public bool Load(int lItemID, bool bLoadAll)
        {
            bool bRetval = false;
            SQLString strSql = null;
            CoICItemContractRate item = null;
            Results rs = null;

            // The item header is read first; its success alone decides the return value, and the
            // rate query still runs when it fails.
            strSql = new SQLString();
            strSql.Append("SELECT * FROM ICItems WHERE ItemID = [@ItemID] ");
            strSql.addID("@ItemID", lItemID);
            // On failure the header is reset, with _nItemID set to 0 rather than its Basic.IDNull
            // default.
            if (!Connection.ExecuteSQLStringWithRs(strSql, out rs))
            {
                bRetval = false;
                this._nItemID = 0;
                this.ContractRate = (currency)0;
                this.ContractRateCycleID = Basic.IDNull;
                this.ContractRateRoundNoDigits = 0;
                this.ContractRateFlag = 0;
            }
            else
            {
                bRetval = true;
                this._nItemID = rs.FieldValueInt("ItemID");
                this.ContractRate = rs.FieldValueCurrency("ContractRate");
                this.ContractRateCycleID = rs.NZFieldValueID("ContractRateCycleID");
                this.ContractRateRoundNoDigits = rs.FieldValueInt("ContractRateRoundNoDigits");
                this.ContractRateFlag = rs.FieldValueInt("ContractRateFlag");
            }
            Connection.CloseResults(rs);

            strSql.Reset();
            // With bLoadAll the INNER JOINs return only rates whose bill code, billing cycle and
            // service hour code each match a row in their lookup table; the plain query returns
            // every rate for the item.
            if (bLoadAll)
            {
                strSql.Append("SELECT cr.*, ");
                strSql.Append(" bc.Description [BillCodeDesc], ");
                strSql.Append(" bcy.Description [BillingCycleDesc], ");
                strSql.Append(" hc.Description [ServiceHourCodeDesc] ");
                strSql.Append(" FROM ICItemContractRates cr ");
                strSql.Append(" INNER JOIN SCBillCodes bc ON bc.BillCodeID = cr.BillCodeID ");
                strSql.Append(" INNER JOIN SCBillingCycles bcy ON bcy.BillingCycleID = cr.BillingCycleID ");
                strSql.Append(" INNER JOIN ShServiceHourCodes hc ON hc.ServiceHourCodeID = cr.ServiceHourCodeID ");
                strSql.Append("WHERE ItemID = [@ItemID] ");
            }
            else
            {
                strSql.Append("SELECT * FROM ICItemContractRates WHERE ItemID = [@ItemID] ");
            }
            strSql.addID("@ItemID", lItemID);
            if (Connection.ExecuteSQLStringWithRs(strSql, out rs))
            {
                // Rows are appended to whatever the collection already holds, since Load does not
                // clear it first.
                while (rs.HasMoreRecords())
                {
                    item = new CoICItemContractRate();
                    item.ItemContractRateID = rs.FieldValueID("ItemContractRateID");
                    item.BillingCycleID = rs.FieldValueID("BillingCycleID");
                    item.BillCodeID = rs.FieldValueID("BillCodeID");
                    item.ServiceHourCodeID = rs.FieldValueID("ServiceHourCodeID");
                    item.Rate = rs.FieldValueCurrency("Rate");
                    if (bLoadAll)
                    {
                        item.BillCodeDesc = rs.FieldValueString("BillCodeDesc");
                        item.BillingCycleDesc = rs.FieldValueString("BillingCycleDesc");
                        item.ServiceHourCodeDesc = rs.FieldValueString("ServiceHourCodeDesc");
                    }
                    this.m_col.Add(item);
                    item = null;
                    rs.MoveNext();
                }
            }
            Connection.CloseResults(rs);

            return bRetval;
        }
        /// <summary>
        /// A function to determine if conflicts (duplicate billcodeid and serviceid) exist in the collection
        /// </summary>
        /// <param name="iIndex">A ref parameter that returns the index of the conflict</param>
        /// <returns></returns>
        public bool ConflictsExist(ref int iIndex)
        {
            // Compares each non-deleted row with every later non-deleted row and stops at the
            // first pair sharing all three IDs, returning true and the lower index of that pair;
            // Rate is not compared. For rows 0, 1 and 2 where rows 0 and 2 match, iIndex is 0. An
            // empty or one-row collection skips the loop and returns false with iIndex at
            // Consts.INDEX_INVALID.
            bool bOK = false;

            iIndex = Consts.INDEX_INVALID;
            // The outer loop stops one short of Count because the last row has no later partner;
            // the inner break only leaves the inner loop, so bOK ends the outer one.
            for (int i = 0; i < (this.m_col.Count - 1); i++)
            {
                CoICItemContractRate item = (CoICItemContractRate)this.m_col[i];
                if (!item.Deleted)
                {
                    for (int j = i + 1; j < this.m_col.Count; j++)
                    {
                        CoICItemContractRate secondItem = (CoICItemContractRate)this.m_col[j];
                        if (!secondItem.Deleted)
                        {
                            if ((item.BillCodeID == secondItem.BillCodeID) &&
                                (item.BillingCycleID == secondItem.BillingCycleID) &&
                                (item.ServiceHourCodeID == secondItem.ServiceHourCodeID))
                            {
                                iIndex = i;
                                bOK = true;
                                break;
                            }
                        }
                    }
                }
                if (bOK) { break; }
            }
            return bOK;
        }
        /// <summary>
        /// Updates the ICItems header first and then saves each rate inside one transaction named
        /// by MHW, so a failure in any row rolls back the header too; it returns _nItemID.
        /// </summary>
        public int Save()
        {
            SQLStatement objSQL = null;
            bool bBeganTrans = false;
            const string MHW = "CoICItemContractRates.Save";
            try
            {
                Connection.BeginTrans(MHW, ref bBeganTrans);

                // Save Header
                objSQL = new SQLStatement();
                objSQL.Reset("ICItems");
                objSQL.addCurrency("ContractRate", this.ContractRate);
                objSQL.addZNInt("ContractRateCycleID", this.ContractRateCycleID);
                objSQL.addInt("ContractRateRoundNoDigits", this.ContractRateRoundNoDigits);
                objSQL.addInt("ContractRateFlag", this.ContractRateFlag);
                objSQL.addString("UpdatorID", Environment.Common.AppUserName);
                objSQL.addPreparedString("LastUpdate", "GETDATE()");
                objSQL.Where.Append("ItemID = [@ItemID]");
                // _nItemID is 0 after a failed Load, so the header update then targets ItemID 0.
                objSQL.Where.addInt("@ItemID", this._nItemID);
                Connection.ExecuteStatement(objSQL, SQLStatement.StatementType.Update);
                objSQL = null;
                for (int i = 0; i < this.m_col.Count; i++)
                {
                    // Save Details
                    CoICItemContractRate objRate = (CoICItemContractRate)this.m_col[i];
                    int nRateID = objRate.Save(this._nItemID);
                    // Deleted rows keep their old ID and stay in the collection, so they are still
                    // counted after Save returns.
                    if (!objRate.Deleted) objRate.ItemContractRateID = nRateID;
                }

                Connection.CommitTrans(MHW, ref bBeganTrans);
                return this._nItemID;
            }
            catch
            {
                Connection.RollbackTrans(MHW, bBeganTrans);
                throw;
            }
        }
    }
}
