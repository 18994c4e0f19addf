/*
 * Keeps the list of cost code assignments for one agent and moves it to and from the
 * ARSalesRepOutCostCodes table. Load clears the list, reads each assignment for the agent joined
 * with its code and group, and remembers the agent ID. AddOutCostCode and UpdateOutCostCode look
 * up a code's details and mark entries dirty. Save then writes the pending changes in one
 * transaction. Save writes the agent ID kept by Load, or set through AgentID, as SalesRepID, so
 * one of them must come first.
 */
using System;
using System.Runtime.InteropServices;

using DG.Utils;

namespace DG.EA.BL
{
    [ProgId("CoSHAgentOutCostCodes_NET.CoSHAgentOutCostCodes")]
    public class CoSHAgentOutCostCodes : ICoCollection<CoSHAgentOutCostCode>
    {
        private const string ME_NAME = "CoSHAgentOutCostCodes";

        /// <summary>
        /// Backing store for _col, created on first use so the list is never null.
        /// </summary>
        private CoCollection<CoSHAgentOutCostCode> _m_col;
        private int _lAgentID = 0;

        private CoCollection<CoSHAgentOutCostCode> _col { get { if (_m_col == null) { _m_col = new CoCollection<CoSHAgentOutCostCode>(); } return _m_col; } set { _m_col = value; } }

        public int Count { get { return _col.Count; } }
        public int AgentID { get => _lAgentID; set { _lAgentID = value; } }

        public CoSHAgentOutCostCode this[int vIndex] { get { return _col[vIndex]; } }

        /// <summary>
        /// Returns the count after adding, which is the new entry's 1-based position. For example,
        /// adding to a list of two returns 3.
        /// </summary>
        public int Add(CoSHAgentOutCostCode Detail)
        {
            _col.Add(Detail);
            return _col.Count;
        }

        /// <summary>
        /// Keyed storage is not supported for this list; both this overload and ChangeKey throw.
        /// </summary>
        public int Add(CoSHAgentOutCostCode Detail, string key)
        {
            throw new NotImplementedException("Add with key not implemented.");
        }

        public void Remove(int vIndex)
        {
            _col.Remove(vIndex);
        }

        public void ChangeKey(string sOldKey, string sNewKey)
        {
            throw new NotImplementedException("Change key not implemented.");
        }

        public void Clear()
        {
            _col.Clear();
        }

        /// <summary>
        /// Entries read here keep IsDirty false, so a Save straight after Load writes nothing for
        /// them.
        /// </summary>
        public void Load(ref int lAgentID)
        {
            this.Clear();

            DG.DB.SQLString sSQL = null;
            sSQL = new DG.DB.SQLString();
            DG.DB.Results rs = null;
            sSQL.Append("SELECT s.SalesRepOutCostCodeID, s.OutCostCodeID, c.OutCostCode, c.Description, c.Rate, cc.OutCostGroup, cc.OutCostGroupID, s.StartDate, s.ExpDate");
            sSQL.Append(" FROM ARSalesRepOutCostCodes s");
            sSQL.Append(" INNER JOIN ICOutCostCodes c ON s.OutCostCodeID = c.OutCostCodeID");
            sSQL.Append(" INNER JOIN ICOutCostGroups cc ON c.OutCostGroupID = cc.OutCostGroupID");
            sSQL.Append(" WHERE SalesRepID = [@AgentID]");
            sSQL.addInt("@AgentID", lAgentID);
            CoSHAgentOutCostCode oCost = null;

            // When the query returns no rows the list stays empty, yet the agent ID is still
            // stored at the end.
            if (DG.DB.Connection.ExecuteSQLStringWithRs(sSQL, out rs) == true)
            {
                while (rs.HasMoreRecords())
                {
                    oCost = new CoSHAgentOutCostCode();
                    oCost.ID = rs.FieldValueInt("SalesRepOutCostCodeID");
                    oCost.OutCostCodeID = rs.FieldValueInt("OutCostCodeID");
                    oCost.OutCostCode = rs.FieldValueString("OutCostCode");
                    oCost.Description = rs.FieldValueString("Description");
                    oCost.Rate = rs.FieldValueSingle("Rate");
                    oCost.Group = rs.FieldValueString("OutCostGroup");
                    oCost.GroupID = rs.FieldValueInt("OutCostGroupID");
                    oCost.StartDate = rs.FieldValueDateTime("StartDate");
                    oCost.EndDate = rs.NZFieldValueDateTime("ExpDate");
                    this.Add(oCost);
                    oCost = null;
                    rs.MoveNext();
                }
            }
            DG.DB.Connection.CloseResults(rs);
            rs = null;
            sSQL = null;
            // Stored last, so that Save later writes entries against this agent.
            _lAgentID = lAgentID;
        }

        public void Save()
        {
            bool bNestedTran = false;

            try
            {
                DG.DB.SQLStatement sSQL = null;
                sSQL = new DG.DB.SQLStatement();
                // All inserts, updates and deletes share one transaction. CommitTrans receives
                // bNestedTran by ref, and the finally block rolls back only if the flag is still
                // true after the try.
                DG.DB.Connection.BeginTrans("CoSHAgentOutCostCodesSave", ref bNestedTran);

                for (int i = 0; i < this.Count; i++)
                {
                    // Entries that are dirty and not deleted are written: an ID above zero means
                    // an update of that row, and zero means an insert. For example, an entry from
                    // AddOutCostCode has ID 0 and is inserted, and its new key is stored back so a
                    // later pass updates it.
                    if (this[i].Deleted == false && this[i].IsDirty == true)
                    {
                        sSQL.Reset("ARSalesRepOutCostCodes");
                        sSQL.addInt("SalesRepID", _lAgentID);
                        sSQL.addInt("OutCostCodeID", this[i].OutCostCodeID);
                        sSQL.addDate("StartDate", this[i].StartDate);
                        sSQL.addZNDate("ExpDate", Convert.ToDateTime(DG.Utils.Obsolete.Conversion.ConvertNull.Nz(this[i].EndDate)));
                        sSQL.addString("UpdatorID", DG.Environment.Common.AppUserName);
                        sSQL.addPreparedString("LastUpdate", "GETDATE()");

                        if (this[i].ID > 0)
                        {
                            sSQL.Where.Append("SalesRepOutCostCodeID = [@ID]");
                            sSQL.Where.addInt("@ID", this[i].ID);
                            DG.DB.Connection.ExecuteStatement(sSQL, DG.DB.SQLStatement.StatementType.stUPDATE, false);
                        }
                        else
                        {
                            // Creator columns are set only on insert, so updates leave them as
                            // first written.
                            sSQL.addString("CreatorID", DG.Environment.Common.AppUserName);
                            sSQL.addPreparedString("CreateDate", "GETDATE()");
                            this[i].ID = DG.DB.Connection.ExecuteStatement(sSQL, DG.DB.SQLStatement.StatementType.stINSERT, true);
                        }
                    }

                    // A deleted entry with ID zero was never stored, so nothing is sent for it.
                    // Deleted entries stay in the list in either case.
                    if (this[i].Deleted == true && this[i].ID > 0)
                    {
                        sSQL.Reset("ARSalesRepOutCostCodes");
                        sSQL.Where.Append("SalesRepOutCostCodeID = [@ID]");
                        sSQL.Where.addInt("@ID", this[i].ID);
                        DG.DB.Connection.ExecuteStatement(sSQL, DG.DB.SQLStatement.StatementType.stDELETE, false);
                    }
                }
                sSQL = null;

                DG.DB.Connection.CommitTrans("CoSHAgentOutCostCodesSave", ref bNestedTran);
            }
            finally
            {
                if (bNestedTran == true)
                {
                    DG.DB.Connection.RollbackTrans("CoSHAgentOutCostCodesSave", bNestedTran);
                }
            }
        }

        /// <summary>
        /// Builds a new unsaved entry from the code's details in ICOutCostCodes and its group. ID 0
        /// and IsDirty true make the next Save insert it.
        /// </summary>
        public void AddOutCostCode(int OutCostCodeID, DateTime StartDate, DateTime EndDate)
        {
            DG.DB.SQLString sSQL = null;
            sSQL = new DG.DB.SQLString();
            DG.DB.Results rs = null;
            sSQL.Append("SELECT c.OutCostCode, c.Description, c.Rate, cc.OutCostGroup, cc.OutCostGroupID");
            sSQL.Append(" FROM ICOutCostCodes c");
            sSQL.Append(" INNER JOIN ICOutCostGroups cc ON c.OutCostGroupID = cc.OutCostGroupID");
            sSQL.Append(" WHERE c.OutCostCodeID = [@OutCostCodeID] ");
            sSQL.addInt("@OutCostCodeID", OutCostCodeID);

            CoSHAgentOutCostCode oCost = null;

            DG.DB.Connection.ExecuteSQLStringWithRs(sSQL, out rs);
            oCost = new CoSHAgentOutCostCode();
            oCost.ID = 0;
            oCost.OutCostCodeID = OutCostCodeID;
            oCost.OutCostCode = rs.FieldValueString("OutCostCode");
            oCost.Description = rs.FieldValueString("Description");
            oCost.Rate = rs.FieldValueSingle("Rate");
            oCost.Group = rs.FieldValueString("OutCostGroup");
            oCost.GroupID = rs.FieldValueInt("OutCostGroupID");            
            oCost.StartDate = StartDate;
            oCost.EndDate = EndDate;
            oCost.IsDirty = true;
            this.Add(oCost);
            oCost = null;
            DG.DB.Connection.CloseResults(rs);
            rs = null;
            sSQL = null;
        }

        /// <summary>
        /// Replaces the code and dates of the entry at Index and marks it dirty; if the lookup
        /// finds no row, the entry is left unchanged. Save then updates an entry whose ID is above
        /// zero and inserts one whose ID is 0.
        /// </summary>
        public void UpdateOutCostCode(int Index, int OutCostCodeID, DateTime StartDate, DateTime EndDate)
        {
            DG.DB.SQLString sSQL = null;
            sSQL = new DG.DB.SQLString();
            DG.DB.Results rs = null;
            sSQL.Append("SELECT c.OutCostCode, c.Description, c.Rate, cc.OutCostGroup, cc.OutCostGroupID");
            sSQL.Append(" FROM ICOutCostCodes c");
            sSQL.Append(" INNER JOIN ICOutCostGroups cc ON c.OutCostGroupID = cc.OutCostGroupID");
            sSQL.Append(" WHERE c.OutCostCodeID = [@OutCostCodeID] ");
            sSQL.addInt("@OutCostCodeID", OutCostCodeID);

            if (DG.DB.Connection.ExecuteSQLStringWithRs(sSQL, out rs) == true)
            {
                this[Index].OutCostCodeID = OutCostCodeID;
                this[Index].OutCostCode = rs.FieldValueString("OutCostCode");
                this[Index].Description = rs.FieldValueString("Description");
                this[Index].Rate = rs.FieldValueSingle("Rate");
                this[Index].Group = rs.FieldValueString("OutCostGroup");
                this[Index].GroupID = rs.FieldValueInt("OutCostGroupID");
                this[Index].StartDate = StartDate;
                this[Index].EndDate = EndDate;
                this[Index].IsDirty = true;
            }
            DG.DB.Connection.CloseResults(rs);
            rs = null;
            sSQL = null;
        }
    }
}
