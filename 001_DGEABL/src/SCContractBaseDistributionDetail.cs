/*
 * Holds one detail line of a contract base distribution code (billing, billing discount, accrual
 * and accrual discount accounts, department, branch, division and a distribution share) and a list
 * type that reads and rewrites all lines for one code. The list's Load runs one query over
 * SCContractBaseDistCodeDetails, optionally joining lookup tables for display names, and passes
 * each row to the detail's Load. ClearAndSave deletes every stored line for the code, then
 * reinserts the list in its current order through each detail's Save, numbering the lines from 1.
 * A baseRate given to both Load and Save converts between the stored share and a fixed amount.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using static DG.DB.Utils.Core;
using DG.DB;
using DG.DB.Utils;
using DG.Resources; // Strings
using DG.Utils; // CoCollection

namespace DG.EA.BL
{
    using DG.Environment;
    [ProgId("CoSCContractCodeBase_NET.CoSCContractCodeBase")]
    public class CoSCContractBaseDistributionDetail : CoSCContractGLDistParent, ICoCollectable
    {
        private const string ME_NAME = "CoSCContractBaseDist";
        public currency Amount { get; set; } = 0;
        public currency DiscAmount { get; set; } = 0;
        /// <summary>
        /// Starts as enBase, so a detail created without a type is saved as a base line.
        /// </summary>
        private enumDistCodeDetailType _iBaseDistCodeDetailTypeID = enumDistCodeDetailType.enBase;
        public string BaseDistributionCodeType { get; set; } = string.Empty;
        public string BillingDiscAcctNumber { get; set; } = string.Empty;
        public string BillingDiscAcctName { get; set; } = string.Empty;
        public string AccrualAcctNumber { get; set; } = string.Empty;
        public string AccrualAcctName { get; set; } = string.Empty;
        public string AccrualDeptNumber { get; set; } = string.Empty;
        public string AccrualDeptName { get; set; } = string.Empty;
        public string AccrualDiscAcctNumber { get; set; } = string.Empty;
        public string AccrualDiscAcctName { get; set; } = string.Empty;
        /// <summary>
        /// New details take the default branch and main division from the global GL settings.
        /// </summary>
        public CoSCContractBaseDistributionDetail() : base()
        {
            BranchID = CoDBUtilities.cocn.GL.Branches.DefaultBranchID;
            DivisionID = CoDBUtilities.cocn.GL.Divisions.MainDivisionID;
        }

        /// <summary>
        /// NOT for production use - intended for testing only.
        /// </summary>
        [Obsolete("This internal constructor is intended for testing only. Required fields are not set. Do not use in production code.", false)]
        internal CoSCContractBaseDistributionDetail(enumDistCodeDetailType type) : base()
        {
            BaseDistCodeDetailTypeID = type;
        }
        public int ContractID { get; set; }
        public enum enumDistCodeDetailType
        {
            enBase = 1,
            enLease = 2,
            enInterestPrincipal = 3,
            enPrincipal = 4,
            enInterest = 5,
            enLeasePostTerm = 6,
            enOverage = 7
        }
        public enumDistCodeDetailType BaseDistCodeDetailTypeID
        {
            get { return _iBaseDistCodeDetailTypeID; }
            set { _iBaseDistCodeDetailTypeID = value; }
        }
        public int BillingDiscGLID { get; set; }
        public int AccrualGLID { get; set; }
        public int AccrualDeptID { get; set; }
        public int AccrualDiscGLID { get; set; }
        /// <summary>
        /// Built on first read and cached for the life of the instance. The base class's
        /// distribution GL maps to the BillingGLID column, as Load and Save show, so the protection
        /// is loaded for that column.
        /// </summary>
        public override CoGLAcctProtection AcctProtection_DistributionGLID
        {
            get
            {
                if (_objAcctProtection_BillingGLID == null)
                {
                    _objAcctProtection_BillingGLID = new CoGLAcctProtection();
                    _objAcctProtection_BillingGLID.Load("SCContractCodeBases", "BillingGLID");
                }

                return _objAcctProtection_BillingGLID;
            }
        }
        /// <summary>
        /// Built on first read and then reused by this instance, like the other protection
        /// properties below.
        /// </summary>
        public CoGLAcctProtection AcctProtection_AccrualGLID
        {
            get
            {
                if (_objAcctProtection_AccrualGLID == null)
                {
                    _objAcctProtection_AccrualGLID = new CoGLAcctProtection();
                    _objAcctProtection_AccrualGLID.Load("SCContractCodeBases", "AccrualGLID");
                }

                return _objAcctProtection_AccrualGLID;
            }
        }
        public CoGLAcctProtection AcctProtection_AccrualDiscGLID
        {
            get
            {
                if (_objAcctProtection_AccrualDiscGLID == null)
                {
                    _objAcctProtection_AccrualDiscGLID = new CoGLAcctProtection();
                    _objAcctProtection_AccrualDiscGLID.Load("SCContractCodeBases", "AccrualDiscGLID");
                }

                return _objAcctProtection_AccrualDiscGLID;
            }
        }
        public CoGLAcctProtection AcctProtection_BillingDiscGLID
        {
            get
            {
                if (_objAcctProtection_BillingDiscGLID == null)
                {
                    _objAcctProtection_BillingDiscGLID = new CoGLAcctProtection();
                    _objAcctProtection_BillingDiscGLID.Load("SCContractCodeBases", "BillingDiscGLID");
                }

                return _objAcctProtection_BillingDiscGLID;
            }
        }

        private CoGLAcctProtection _objAcctProtection_BillingGLID;
        private CoGLAcctProtection _objAcctProtection_AccrualGLID;
        private CoGLAcctProtection _objAcctProtection_AccrualDiscGLID;
        private CoGLAcctProtection _objAcctProtection_BillingDiscGLID;
        /// <summary>
        /// Returns the display label for a detail type. Every type except enInterestPrincipal is
        /// looked up in the string resources under this class's resource name; enInterestPrincipal
        /// returns a fixed literal. enOverage and any value outside the enum fall to the default
        /// and return an empty string.
        /// </summary>
        public static string GetTextForDistCodeDetailType(enumDistCodeDetailType eType)
        {
            switch (eType)
            {
                case enumDistCodeDetailType.enBase:
                    return Strings.StringGet(ME_NAME, "Base");
                case enumDistCodeDetailType.enLease:
                    return Strings.StringGet(ME_NAME, "Lease");
                case enumDistCodeDetailType.enInterestPrincipal:
                    return "Interest/Principal";
                case enumDistCodeDetailType.enPrincipal:
                    return Strings.StringGet(ME_NAME, "Principal");
                case enumDistCodeDetailType.enInterest:
                    return Strings.StringGet(ME_NAME, "Interest");
                case enumDistCodeDetailType.enLeasePostTerm:
                    return Strings.StringGet(ME_NAME, "LeasePostTerm");
                default:
                    return "";
            }
        }
        /// <summary>
        /// Copies one result row into this detail; a null rs leaves the object unchanged. The ID
        /// columns are always read, but the account, department, branch and division numbers and
        /// names are read only when baseRecordOnly is false, because only then does the list's
        /// query join the tables that supply them.
        /// </summary>
        public void Load(Results rs, bool baseRecordOnly, double baseRate = 0)
        {
            if (rs != null)
            {
                Description = rs.FieldValueString("Description");
                DistributionGLID = rs.FieldValueInt("BillingGLID");
                DistributionDeptID = rs.NZFieldValueInt("BillingDeptID");
                BillingDiscGLID = rs.NZFieldValueInt("BillingDiscGLID");
                AccrualGLID = rs.NZFieldValueInt("AccrualGLID");
                AccrualDeptID = rs.NZFieldValueInt("AccrualDeptID");
                AccrualDiscGLID = rs.NZFieldValueInt("AccrualDiscGLID");
                DistributionBranchID = rs.NZFieldValueInt("BillingBranchID");
                DistributionDivisionID = rs.NZFieldValueInt("BillingDivisionID");

                if (!baseRecordOnly)
                {
                    DistributionGLAccountNumber = rs.FieldValueString("BillingAcctNumber");
                    DistributionGLAccountName = rs.FieldValueString("BillingAcctName");
                    DistributionDeptNumber = rs.NZFieldValueString("BillingDeptNumber");
                    DistributionDeptName = rs.NZFieldValueString("BillingDeptName");
                    BillingDiscAcctNumber = rs.NZFieldValueString("BillingDiscAcctNumber");
                    BillingDiscAcctName = rs.NZFieldValueString("BillingDiscAcctName");
                    AccrualAcctNumber = rs.NZFieldValueString("AccrualAcctNumber");
                    AccrualAcctName = rs.NZFieldValueString("AccrualAcctName");
                    AccrualDeptNumber = rs.NZFieldValueString("AccrualDeptNumber");
                    AccrualDeptName = rs.NZFieldValueString("AccrualDeptName");
                    AccrualDiscAcctNumber = rs.NZFieldValueString("AccrualDiscAcctNumber");
                    AccrualDiscAcctName = rs.NZFieldValueString("AccrualDiscAcctName");
                    BaseDistributionCodeType = rs.FieldValueString("BaseDistCodeDetailType");
                    DistributionBranchName = rs.NZFieldValueString("BillingBranchName");
                    DistributionBranchNumber = rs.NZFieldValueString("BillingBranchNumber");
                    DistributionDivisionName = rs.NZFieldValueString("BillingDivisionName");
                    DistributionDivisionNumber = rs.NZFieldValueString("BillingDivisionNumber");
                }
                // The fixed amount is derived from the stored share rather than read from the row:
                // Distribution 0.25 with baseRate 1000 gives 250.00. With the default baseRate of
                // 0 it is always 0.
                Distribution = rs.FieldValueDouble("Distribution");
                DistributionFixedAmount = Math.Round(Distribution * baseRate,2);
                TaxFlagID = rs.FieldValueInt("TaxFlagID");
                TaxFlag = rs.FieldValueInt("TaxFlag");
                // The stored integer is cast straight to the enum without a range check.
                BaseDistCodeDetailTypeID = (CoSCContractBaseDistributionDetail.enumDistCodeDetailType)rs.FieldValueInt("BaseDistCodeDetailTypeID");
            }
        }
        /// <summary>
        /// Inserts this detail as a new row under baseDistributionCodeID with the given detailID.
        /// The list deletes existing rows for the code first, so Save is not called on its own to
        /// update a row.
        /// </summary>
        public void Save(int baseDistributionCodeID, int detailID, bool allowAccruals, bool isCustomDistribution, double baseRate)
        {
            SQLStatement oCmd = new SQLStatement();

            oCmd.Reset("SCContractBaseDistCodeDetails");

            oCmd.addInt("BaseDistributionCodeID", baseDistributionCodeID);
            oCmd.addInt("BaseDistributionCodeDetailID", detailID);
            oCmd.addString("Description", Description);
            oCmd.addInt("BillingGLID", DistributionGLID);
            oCmd.addZNInt("BillingDeptID", DistributionDeptID);
            oCmd.addZNInt("BillingDiscGLID", BillingDiscGLID);
            oCmd.addZNInt("AccrualGLID", (allowAccruals ? AccrualGLID : 0)); // Accrual columns must be nulled out if accruals are not allowed
            oCmd.addZNInt("AccrualDeptID", (allowAccruals ? AccrualDeptID : 0)); // Accrual columns must be nulled out if accruals are not allowed
            oCmd.addZNInt("AccrualDiscGLID", (allowAccruals ? AccrualDiscGLID : 0)); // Accrual discount column must be nulled out if accruals are not allowed

            // Bug-3066: Convert fixed back to percentage when saving to database
            if (isCustomDistribution && DistributionFixedAmount != 0 && baseRate > 0)
            {
                double convertedPercentage = Math.Round(DistributionFixedAmount / baseRate,6);
                oCmd.addDouble("Distribution", convertedPercentage);
            }
            else
            {
                oCmd.addDouble("Distribution", Distribution);
            }

            oCmd.addInt("TaxFlagID", TaxFlagID);
            oCmd.addInt("TaxFlag", TaxFlag);
            // Because every save is a fresh insert, creator, updator and both dates are all set to
            // the current user and the database's current time.
            oCmd.addString("CreatorID", Common.AppUserName);
            oCmd.addString("UpdatorID", Common.AppUserName);
            oCmd.addPreparedString("CreateDate", "GETDATE()");
            oCmd.addPreparedString("LastUpdate", "GETDATE()");
            oCmd.addInt("BaseDistCodeDetailTypeID", (int)BaseDistCodeDetailTypeID);

            oCmd.addZNInt("BillingBranchID", DistributionBranchID);
            oCmd.addZNInt("BillingDivisionID", DistributionDivisionID);

            Connection.ExecuteStatement(oCmd);
        }
    }


    /// <summary>
    /// Ordered list of distribution details for one base distribution code, backed by a lazily
    /// created collection.
    /// </summary>
    [ProgId("CoSCContractCodeBases_NET.CoSCContractCodeBases")]
    public class CoSCContractBaseDistributionDetailList : IEnumerable<CoSCContractBaseDistributionDetail>
    {
        private CoCollection<CoSCContractBaseDistributionDetail> _m_col;
        /// <summary>
        /// Created on first access, so members never see a null collection.
        /// </summary>
        private CoCollection<CoSCContractBaseDistributionDetail> _col
        {
            get
            {
                if (_m_col == null)
                {
                    _m_col = new CoCollection<CoSCContractBaseDistributionDetail>();
                }
                return _m_col;
            }
            set
            {
                _m_col = value;
            }
        }
        public IEnumerator<CoSCContractBaseDistributionDetail> GetEnumerator()
        {
            return _col.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _col.GetEnumerator();
        }

        public int Count
        {
            get { return _col.Count; }
        }
        public CoSCContractBaseDistributionDetail this[int i]
        {
            get { return _col[i]; }
        }
        /// <summary>
        /// Returns the new count, which is the new item's 1-based position.
        /// </summary>
        public int Add(CoSCContractBaseDistributionDetail detail)
        {
            _col.Add(detail);
            return _col.Count;
        }
        public void Remove(string k)
        {
            _col.Remove(k);
        }
        public void Remove(int i)
        {
            _col.Remove(i);
        }
        public void Clear()
        {
            _col.Clear();
        }
        /// <summary>
        /// Load Contract Base Distribution Detail
        /// </summary>
        public void Load(int baseDistributionCodeID, bool baseRecordOnly, double baseRate = 0)
        {
            string strSql = " SELECT d.* ";

            if (baseRecordOnly == false)
            {
                strSql += ", BillingAcctNumber = a1.AccountNumber, BillingAcctName = a1.AccountName, "
                    + "BillingDeptNumber = d1.DeptNumber, BillingDiscAcctNumber = a3.AccountNumber, BillingDiscAcctName = a3.AccountName, BillingDeptName = d1.DeptName,  "
                    + "AccrualAcctNumber = a2.AccountNumber, AccrualAcctName = a2.AccountName, AccrualDeptNumber = d2.DeptNumber, AccrualDeptName = d2.DeptName, AccrualDiscAcctNumber = a4.AccountNumber, AccrualDiscAcctName = a4.AccountName,  "
                    + "t.BaseDistCodeDetailType, BillingBranchName = b2.BranchName, BillingBranchNumber = b2.BranchNumber,  "
                    + "BillingDivisionName = b3.DivisionName, BillingDivisionNumber = b3.DivisionNumber ";
            }

            strSql += "FROM SCContractBaseDistCodeDetails d ";
            if (baseRecordOnly == false)
            {
                // The two INNER JOINs drop any detail whose billing account or type has no
                // matching row, so the full load can return fewer lines than the base-only load;
                // the other lookups are LEFT JOINs and yield null names when missing.
                strSql += " INNER JOIN GLAccounts a1 ON d.BillingGLID = a1.AccountID " +
                 "   LEFT JOIN GLDepts d1 ON d.BillingDeptID = d1.DeptID " +
                 "   LEFT JOIN GLAccounts a2 ON d.AccrualGLID = a2.AccountID " +
                 "   LEFT JOIN GLDepts d2 ON d.AccrualDeptID = d2.DeptID " +
                 "   LEFT JOIN GLAccounts a3 ON d.BillingDiscGLID = a3.AccountID " +
                 "   LEFT JOIN GLAccounts a4 ON d.AccrualDiscGLID = a4.AccountID " + // Join for accrual discount GL
                 "   INNER JOIN SCContractBaseDistCodeDetailTypes t ON d.BaseDistCodeDetailTypeID = t.BaseDistCodeDetailTypeID " +
                 "   LEFT JOIN GLBRANCHES b2 ON d.BillingBranchID = b2.BranchID " +
                 "   LEFT JOIN GLDivisions b3 ON d.BillingDivisionID = b3.DivisionID ";

            }
            // This ordering sets the order of the collection, and so the detail IDs that
            // ClearAndSave later assigns.
            strSql += " WHERE d.BaseDistributionCodeID = [@BaseDistributionCodeID] ORDER BY d.AccrualGLID, d.AccrualDeptID, d.BillingDiscGLID, d.AccrualDiscGLID ;";

            SQLString sql = new SQLString(strSql);
            sql.addID("@BaseDistributionCodeID", baseDistributionCodeID);
            Results rs = null;
            // When the query fails nothing is added, and the result set is still closed below.
            if (Connection.ExecuteSQLStringWithRs(sql, out rs))
            {
                while (rs.HasMoreRecords())
                {
                    CoSCContractBaseDistributionDetail oDetail = new CoSCContractBaseDistributionDetail();
                    oDetail.Load(rs, baseRecordOnly, baseRate);
                    _col.Add(oDetail);
                    rs.MoveNext();
                }
            }
            Connection.CloseResults(rs);
        }
        /// <summary>
        /// Replaces every stored detail of the code with the current list. The loop indexes the
        /// collection from 0 and passes i + 1, so the first detail is saved with ID 1, the second
        /// with ID 2, and so on, whatever IDs were used before.
        /// </summary>
        public void ClearAndSave(int baseDistributionCodeID, bool allowAccruals, bool isCustomDistribution, double baseRate)
        {
            DeleteAllDetails(baseDistributionCodeID);

            for (int i = 0; i < _col.Count; i++)
            {
                _col[i].Save(baseDistributionCodeID, i + 1, allowAccruals, isCustomDistribution, baseRate);
            }

        }
        /// <summary>
        /// Deletes every detail row of the given code, leaving the code with no detail lines until
        /// the inserts run.
        /// </summary>
        private void DeleteAllDetails(int baseDistributionCodeID)
        {

            SQLStatement oCmd = new SQLStatement();

            oCmd.Reset("SCContractBaseDistCodeDetails");
            oCmd.Where.Append("BaseDistributionCodeID = [@BaseDistributionCodeID]");
            oCmd.Where.addInt("@BaseDistributionCodeID", baseDistributionCodeID);
            Connection.ExecuteStatement(oCmd, SQLStatement.StatementType.sqlDelete);
        }
    }
}
