/*
 * Loads, validates and writes one tax code row in ShTaxCodes together with its links to tax
 * authorities in ShTaxCodeDetails. Load fills the properties and Details from one two-statement
 * batch; Create and Save both call Validate first, which rejects a TaxCode that
 * General.ValidateUnique reports as taken. Create always inserts under a new counter ID and writes
 * every column, while Save inserts or updates depending on the current ID and, for system codes,
 * writes only Active and the audit columns and leaves links alone. TaxCodeID has no setter and
 * changes only through Load, Create or Save.
 */
using System;
using System.Runtime.InteropServices;

using DG.Resources;

using DG.DB;
using DG.DB.Utils;
using static DG.DB.Utils.Core;

using DG.Exceptions;

using DG.Utils;

namespace DG.EA.BL
{
    [ProgId("CoShTaxCode_NET.CoShTaxCode")]
    public class CoShTaxCode
    {
        private const string ME_NAME = "CoShTaxCode";

        /// <summary>
        /// Backing field with no public setter, so only this class's methods change the ID.
        /// </summary>
        int _iTaxCodeID = Basic.IDNull;
        public int TaxCodeID => _iTaxCodeID;
        public string TaxCode { get; set; } = String.Empty;
        public string Description { get; set; } = String.Empty;
        public string State { get; set; } = String.Empty;
        public string County { get; set; } = String.Empty;
        public string City { get; set; } = String.Empty;
        public string LinkID { get; set; } = String.Empty;
        public bool Active { get; set; }
        public bool SystemCode { get; set; }
        public CoShTaxAuthorities Details { get; set; } = new CoShTaxAuthorities();
        /// <summary>
        /// Basic.IDNull resets the object to a new-code state: empty strings, Active true,
        /// SystemCode false and an empty Details collection.
        /// </summary>
        public void Load(int lTaxCodeID)
        {
            if (lTaxCodeID == Basic.IDNull)
            {
                this._iTaxCodeID = Basic.IDNull;
                this.TaxCode = "";
                this.Description = "";
                this.State = "";
                this.County = "";
                this.City = "";
                this.LinkID = "";
                this.Active = true;
                this.SystemCode = false;
                this.Details = new CoShTaxAuthorities();
                return;
            }

            // The ID is concatenated as integer text into two statements: the code row, then each
            // authority linked to it through ShTaxCodeDetails.
            string sql = "SELECT * FROM ShTaxCodes WHERE TaxCodeID = " + lTaxCodeID.ToString() + ";";
            sql += "SELECT ta.TaxAuthorityID, ta.TaxAuthority, ta.Description, ta.Rate, ta.State FROM ShTaxAuthorities ta, ShTaxCodeDetails tcd, ShTaxCodes tc WHERE ta.TaxAuthorityID = tcd.TaxAuthorityID " +
                    "AND tcd.TaxCodeID = tc.TaxCodeID AND tc.TaxCodeID = " + lTaxCodeID.ToString();
            Results rs = null;
            try
            {
                // When GetResults reports failure nothing is assigned, so TaxCodeID and Details
                // keep their previous contents.
                if (Connection.GetResults(sql, out rs))
                {
                    this.TaxCode = rs.FieldValueString("TaxCode");
                    this.Description = rs.FieldValueString("Description");
                    this.State = rs.NZFieldValueString("State");
                    this.County = rs.NZFieldValueString("County");
                    this.City = rs.NZFieldValueString("City");
                    this.LinkID = rs.NZFieldValueString("LinkID");
                    this.Active = rs.FieldValueBool("Active");
                    this.SystemCode = rs.FieldValueBool("SystemCode");

                    // Details is not cleared first, so authorities are appended to any already
                    // loaded.
                    if (rs.NextResults())
                    {
                        CoShTaxAuthority Detail = null;
                        while (rs.HasMoreRecords())
                        {
                            Detail = new CoShTaxAuthority(rs.FieldValueID("TaxAuthorityID"));
                            Detail.TaxAuthority = rs.FieldValueString("TaxAuthority");
                            Detail.Description = rs.FieldValueString("Description");
                            Detail.Rate = rs.FieldValueDouble("Rate");
                            Detail.State = rs.NZFieldValueString("State");
                            this.Details.Add(Detail);
                            Detail = null;
                            rs.MoveNext();
                        }
                    }
                    // The ID is set only after the header and links are read, so it stays
                    // unchanged if no header row came back or reading throws.
                    this._iTaxCodeID = lTaxCodeID;
                }
            }
            finally
            {
                // Results are closed even when reading throws.
                Connection.CloseResults(rs);
            }
        }
        /// <summary>
        /// Passes the ID column, table, a filter on the quoted TaxCode and the current TaxCodeID to
        /// General.ValidateUnique; a false result raises an InformationalException with the
        /// duplicate-code message.
        /// </summary>
        public void Validate()
        {
            if (!General.ValidateUnique("TaxCodeID", "ShTaxCodes", "TaxCode = " + Basic.SQLQuotedString(TaxCode), TaxCodeID))
            {
                throw new InformationalException(Strings.MessageStringGet(ME_NAME, "ThisTaxCodeIsAlreadyInUse"));
            }
        }
        /// <summary>
        /// Validation and the column list are prepared before the transaction starts; the counter
        /// ID, header insert and link rows are all inside it, and the object gets the new ID only
        /// after commit. The existing TaxCodeID is ignored, so calling Create on a loaded code adds
        /// another row.
        /// </summary>
        public int Create()
        {
            this.Validate();
            string MHW = "CoShTaxCode.Create";
            bool bBeganTrans = false;
            try
            {
                SQLStatement rs = this.StatementArgumentsForInsert();
                Connection.BeginTrans(MHW, ref bBeganTrans);
                int iNewId = Core.GetCounter("ShTaxCodes", "TaxCodeID");
                rs.addInt("TaxCodeID", iNewId);
                Connection.ExecuteStatement(rs);
                // Links for the new ID are deleted before being inserted, so the detail rows end
                // up matching Details exactly.
                DeleteTaxCodeDetails(iNewId);
                CreateTaxCodeDetails(iNewId);
                Connection.CommitTrans(MHW, ref bBeganTrans);
                this._iTaxCodeID = iNewId;
            }
            finally
            {
                // The rollback runs only while bBeganTrans is still true, so leaving a committed
                // transaction alone depends on CommitTrans updating the flag through its ref
                // parameter.
                if (bBeganTrans) { Connection.RollbackTrans(MHW, bBeganTrans); }
            }
            return _iTaxCodeID;
        }
        /// <summary>
        /// Unlike Create, this never writes the SystemCode column; for a system code only Active,
        /// UpdatorID and LastUpdate are set.
        /// </summary>
        public int Save()
        {
            this.Validate();
            string MHW = "CoShTaxCode.Save";
            bool bBeganTrans = false;
            try
            {
                SQLStatement rsMain = new SQLStatement();
                rsMain.Reset("ShTaxCodes");
                if (!this.SystemCode)
                {
                    rsMain.addString("TaxCode", this.TaxCode);
                    rsMain.addString("Description", this.Description);
                    rsMain.addString("State", this.State);
                    rsMain.addString("County", this.County);
                    rsMain.addString("City", this.City);
                    rsMain.addString("LinkID", this.LinkID);
                }
                rsMain.addBool("Active", this.Active);
                rsMain.addString("UpdatorID", Environment.Common.AppUserName);
                rsMain.addPreparedString("LastUpdate", "GETDATE()");
                Connection.BeginTrans(MHW, ref bBeganTrans);
                if (this._iTaxCodeID == Basic.IDNull)
                {
                    // A new system code is not inserted at all, and Save then returns
                    // Basic.IDNull.
                    if (!this.SystemCode)
                    {
                        int iNewId = Core.GetCounter("ShTaxCodes", "TaxCodeID");
                        rsMain.addInt("TaxCodeID", iNewId);
                        rsMain.addString("CreatorID", Environment.Common.AppUserName);

                        Connection.ExecuteStatement(rsMain);
                        this._iTaxCodeID = iNewId;
                    }
                }
                else
                {
                    rsMain.Where.Append("TaxCodeID = [@TaxCodeID]");
                    rsMain.Where.addInt("@TaxCodeID", this._iTaxCodeID);

                    Connection.ExecuteStatement(rsMain, SQLStatement.StatementType.Update);
                }
                // Links are replaced wholesale: all rows for the code are deleted and one is
                // inserted per Details entry, so an empty Details leaves the code with no
                // authorities.
                if (!this.SystemCode)
                {
                    // Remove all the current relations to the TaxCode
                    string strSql = "DELETE FROM ShTaxCodeDetails WHERE TaxCodeID = " + this._iTaxCodeID.ToString();
                    Connection.Execute(strSql);

                    // Add all the new or exisiting relations
                    for (int i = 0; i < this.Details.Count; i++)
                    {
                        rsMain.Reset("ShTaxCodeDetails");
                        rsMain.addInt("TaxCodeID", this._iTaxCodeID);
                        rsMain.addInt("TaxAuthorityID", this.Details[i].TaxAuthorityID);
                        rsMain.addString("CreatorID", Environment.Common.AppUserName);
                        rsMain.addString("UpdatorID", Environment.Common.AppUserName);

                        Connection.ExecuteStatement(rsMain);
                    }
                }
                Connection.CommitTrans(MHW, ref bBeganTrans);
            }
            finally
            {
                if (bBeganTrans) { Connection.RollbackTrans(MHW, bBeganTrans); }
            }
            return _iTaxCodeID;
        }
        /// <summary>
        /// Removes the links before the code row inside one transaction; it takes only an ID, so
        /// SystemCode is not checked.
        /// </summary>
        public static void Delete(int lTaxCodeID)
        {
            bool bBeganTrans = false;
            string MHW = "CoShTaxCode.Delete";
            try
            {
                Connection.BeginTrans(MHW, ref bBeganTrans);
                string strSql = "DELETE FROM ShTaxCodeDetails WHERE TaxCodeID = " + lTaxCodeID.ToString();
                Connection.Execute(strSql);
                strSql = "DELETE FROM ShTaxCodes WHERE TaxCodeID = " + lTaxCodeID.ToString();
                Connection.Execute(strSql);
                Connection.CommitTrans(MHW, ref bBeganTrans);
            }
            finally
            {
                if (bBeganTrans) { Connection.RollbackTrans(MHW, bBeganTrans); }
            }
        }
        /// <summary>
        /// Looks up the ID by code with a parameterized query and returns Basic.IDNull when
        /// ExecuteSQLStringWithRs reports no result.
        /// </summary>
        public static int GetIDForNumber(string sTaxCode)
        {
            Results rs = null;
            try
            {
                SQLString strSql = new SQLString();
                strSql.Append(" SELECT TaxCodeID FROM SHTaxCodes WHERE TaxCode = [@TaxCode]");
                strSql.addString("@TaxCode", sTaxCode);

                bool bOK = Connection.ExecuteSQLStringWithRs(strSql, out rs);

                if (bOK) { return rs.FieldValueInt("TaxCodeID"); }
                else { return Basic.IDNull; }
            }
            finally { Connection.CloseResults(rs); }
        }
        /// <summary>
        /// Inserts one link per Details entry with no duplicate check, so a repeated authority
        /// yields repeated rows.
        /// </summary>
        private void CreateTaxCodeDetails(int taxCodeID)
        {
            for (int i = 0; i < Details.Count; i++)
            {
                SQLStatement rs = new SQLStatement("ShTaxCodeDetails");
                rs.addInt("TaxAuthorityID", Details[i].TaxAuthorityID);
                rs.addInt("TaxCodeID", taxCodeID);
                rs.addString("CreatorID", Environment.Common.AppUserName);
                rs.addString("UpdatorID", Environment.Common.AppUserName);
                Connection.ExecuteStatement(rs);
            }
        }
        /// <summary>
        /// Removes links before the code row but opens no transaction of its own.
        /// </summary>
        private void DeleteTaxCode(int taxCodeID)
        {
            DeleteTaxCodeDetails(taxCodeID);
            Connection.Execute("DELETE FROM ShTaxCodes WHERE TaxCodeID = " + taxCodeID.ToString());
        }
        private void DeleteTaxCodeDetails(int taxCodeID)
        {
            Connection.Execute("DELETE FROM ShTaxCodeDetails WHERE TaxCodeID = " + taxCodeID.ToString());
        }
        /// <summary>
        /// Insert columns are the update columns plus CreatorID.
        /// </summary>
        private SQLStatement StatementArgumentsForInsert()
        {
            SQLStatement rs = this.StatementArgumentsForUpdate();
            rs.addString("CreatorID", Environment.Common.AppUserName);
            return rs;
        }
        /// <summary>
        /// Builds every ShTaxCodes column, including SystemCode, with no WHERE clause; Create adds
        /// TaxCodeID to it before executing.
        /// </summary>
        private SQLStatement StatementArgumentsForUpdate()
        {
            SQLStatement rs = new SQLStatement("ShTaxCodes");
            rs.addBool("Active", this.Active);
            rs.addBool("SystemCode", this.SystemCode);
            rs.addPreparedString("LastUpdate", "GETDATE()");
            rs.addString("City", this.City);
            rs.addString("County", this.County);
            rs.addString("Description", this.Description);
            rs.addString("LinkID", this.LinkID);
            rs.addString("State", this.State);
            rs.addString("TaxCode", this.TaxCode);
            rs.addString("UpdatorID", Environment.Common.AppUserName);
            return rs;
        }
    }
}
