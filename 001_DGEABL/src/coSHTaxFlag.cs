/*
 * Represents one row of SHTaxFlags, with load by ID or by name, save, delete and helper queries
 * about the flag. LoadByTaxFlagName only looks up the ID and then delegates to Load, which fills
 * the properties. Save writes the current properties inside a named transaction: as an update when
 * TaxFlagID differs from IDNull, and as an insert otherwise, keeping the new ID. GetNextTaxFlag
 * proposes the next bit value by doubling the largest one in use. The two Assigned methods report
 * where the flag is still referenced.
 */
using DG.DB.Utils;
using DG.Utils;
using System.Text;

namespace DG.EA.BL
{
    using DG.Environment;
    [System.Runtime.InteropServices.ProgId("CoSHTaxFlag_NET.CoSHTaxFlag")]
    public class CoSHTaxFlag : ICoCollectable
    {
        private const string ME_NAME = "CoShTaxFlag";

        /// <summary>
        /// If no row matches the name, Load is not called and every property keeps its prior value;
        /// CoSHTaxFlags compares TaxFlag with the requested name to detect this.
        /// </summary>
        public void LoadByTaxFlagName(string sTaxFlag)
        {
            DG.DB.Results results = null;
            DG.DB.SQLString sql = new DG.DB.SQLString();

            sql.Append("SELECT TaxFlagID FROM SHTaxFlags WHERE TaxFlag = [@TaxFlag]");

            sql.addString("@TaxFlag", sTaxFlag);

            try
            {
                if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out results))
                {
                    Load(results.FieldValueInt(0));
                }
            }
            finally
            {
                DG.DB.Connection.CloseResults(results);
            }
        }

        /// <summary>
        /// Properties are assigned only when ExecuteSQLStringWithRs returns true; the finally block
        /// closes the results even when a field read throws.
        /// </summary>
        public void Load(int iTaxFlagID)
        {
            DG.DB.Results results = null;
            DG.DB.SQLString sql = new DG.DB.SQLString();

            try
            {
                sql.Append("SELECT * FROM SHTaxFlags WHERE TaxFlagID = [@TaxFlagID]");

                sql.addID("@TaxFlagID", iTaxFlagID);

                if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out results))
                {
                    TaxFlagID = results.FieldValueID("TaxFlagID");
                    TaxFlag = results.FieldValueString("TaxFlag");
                    Description = results.FieldValueString("Description");
                    Active = results.FieldValueBool("Active");
                    BitValue = results.FieldValueInt("BitValue");
                    FlagType = (enFlagType)results.FieldValueInt("FlagType");
                    BaseFlagID = results.NZFieldValueInt("BaseFlagID");
                }

            }
            finally
            {
                DG.DB.Connection.CloseResults(results);
            }


        }

        /// <summary>
        /// Values are collected into the statement before the transaction begins; UpdatorID is
        /// written on both paths, while CreatorID is added only for an insert.
        /// </summary>
        public int Save()
        {
            string sSource = "CoShTaxFlag.Save";
            bool bND = false;

            try
            {
                DG.DB.SQLStatement stmt = new DG.DB.SQLStatement();

                stmt.Reset("SHTaxFlags");

                stmt.addString("TaxFlag", TaxFlag);
                stmt.addString("Description", Description);
                stmt.addBool("Active", Active);
                stmt.addInt("BitValue", BitValue);
                stmt.addInt("FlagType", (int)FlagType);
                stmt.addZNInt("BaseFlagID", BaseFlagID);
                stmt.addString("UpdatorID", Common.AppUserName);
                stmt.addPreparedString("LastUpdate", "GETDATE()");

                DG.DB.Connection.BeginTrans(sSource, ref bND);

                // An ID equal to IDNull marks an unsaved flag; for it, the value returned by the
                // insert becomes TaxFlagID, and Save returns TaxFlagID on either path.
                if (TaxFlagID != DG.DB.Utils.Basic.IDNull)
                {
                    stmt.Where.Append("TaxFlagID = [@TaxFlagID]");
                    stmt.Where.addInt("@TaxFlagID", TaxFlagID);

                    DG.DB.Connection.ExecuteStatement(stmt, DG.DB.SQLStatement.StatementType.Update, false);
                }
                else
                {
                    stmt.addString("CreatorID", Common.AppUserName);

                    TaxFlagID = DG.DB.Connection.ExecuteStatement(stmt, DG.DB.SQLStatement.StatementType.Insert, true);
                }

                DG.DB.Connection.CommitTrans(sSource, ref bND);
            }
            finally
            {
                // Rollback happens only when bND is true as the finally block runs; there is no
                // catch, so errors still reach the caller.
                if (bND)
                {
                    DG.DB.Connection.RollbackTrans(sSource, bND);
                }
            }

            return TaxFlagID;
        }

        /// <summary>
        /// Deletes the row for the given ID, which need not be this object's own TaxFlagID, and
        /// leaves the object's properties untouched.
        /// </summary>
        public void Delete(int lTaxFlagID)
        {
            bool bND = false;
            string sSource = "CoShTaxFlag.Delete";

            try
            {
                DG.DB.Connection.BeginTrans(sSource, ref bND);

                string sSql = "DELETE FROM ShTaxFlags WHERE TaxFlagID = " + lTaxFlagID.ToString();

                DG.DB.Connection.Execute(sSql);

                DG.DB.Connection.CommitTrans(sSource, ref bND);
            }
            finally
            {
                if (bND)
                {
                    DG.DB.Connection.RollbackTrans(sSource, bND);
                }
            }
        }

        public string TaxFlag { set; get; } = "";

        public string Description { set; get; } = "";

        public bool Active { set; get; } = true;

        public int TaxFlagID { set; get; }

        public enFlagType FlagType { get; set; }

        /// <summary>
        /// SUB flags name their parent through BaseFlagID, which CoSHTaxFlags uses to build display
        /// names.
        /// </summary>
        public enum enFlagType
        {
            NOTSET = 0,
            BASE = 1,
            SUB = 2,
        }

        public int BaseFlagID { set; get; }

        /// <summary>
        /// GetNextTaxFlag derives new values by doubling the highest BitValue stored in the table.
        /// </summary>
        public int BitValue { set; get; }

        public int GetNextTaxFlag()
        {
            long lBit = 0;
            DG.DB.Results results = null;
            int iBit = DG.DB.Utils.Basic.IDNull;

            try
            {
                DG.DB.SQLString sql = new DG.DB.SQLString();

                sql.Append(" SELECT MAX(bitvalue) as MaxBit from ShTaxFlags ");

                if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out results))
                {
                    // Example: a highest BitValue of 1024 gives 2048; a doubled value at or above
                    // int.MaxValue returns -1 instead, and a failed query leaves the IDNull
                    // result.
                    lBit = results.FieldValueID("MaxBit") * 2;
                    if (lBit < int.MaxValue)
                    {
                        iBit = (int)lBit;
                    }
                    else
                    {
                        iBit = -1; // assume you have the maximum.
                    }
                }
            }
            finally
            {
                DG.DB.Connection.CloseResults(results);
            }

            return iBit;
        }

        /// <summary>
        /// Returns an empty string when no authority uses the flag; otherwise each authority
        /// description is on its own line.
        /// </summary>
        public string AssignedToAuthorities()
        {
            DG.DB.Results results = null;
            StringBuilder stringB = new StringBuilder();

            try
            {
                DG.DB.SQLString sql = new DG.DB.SQLString();

                sql.Append("SELECT a.Description from ShTaxAuthorityTaxFlags sa  ");
                sql.Append(" INNER JOIN ShTaxAuthorities a on a.TaxAuthorityID = sa.TaxAuthorityID");
                sql.Append(" WHERE TaxFlagID = [@TaxFlagID]");
                sql.addID("@TaxFlagID", TaxFlagID);

                if (DG.DB.Connection.ExecuteSQLStringWithRs(sql, out results))
                {
                    while (results.HasMoreRecords())
                    {
                        stringB.AppendLine(results.FieldValueString("Description"));
                        results.MoveNext();

                        // if you got here limit to 10 items
                        if (results.RecordCount() == 10)
                        {
                            stringB.AppendLine("...");
                            break;
                        }
                    }
                }
            }
            finally
            {
                DG.DB.Connection.CloseResults(results);
            }

            return stringB.ToString();
        }

        public bool AssignedToCompanyDefaults()
        {
            // Each of the six company default settings is read on every call, and the first match
            // stops the rest; any match means the flag is one of the company defaults.
            return (TaxFlagID == Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.COMPANY, "DefaultTaxFlagStandard"))
            || (TaxFlagID == Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.COMPANY, "DefaultTaxFlagItem"))
            || (TaxFlagID == Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.COMPANY, "DefaultTaxFlagFreight"))
            || (TaxFlagID == Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.COMPANY, "DefaultTaxFlagLabor"))
            || (TaxFlagID == Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.COMPANY, "DefaultTaxFlagMisc"))
            || (TaxFlagID == Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.COMPANY, "DefaultTaxFlagTravel")); ;
        }
    }
}
