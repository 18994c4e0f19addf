/*
 * Finds, creates and deletes GLAccounts rows and returns them as CoGLAccount objects filled
 * through InitNew or InitData. Lookups by ID or by SQL text return null when no row comes back,
 * while lookups by account number return IDNull.
 */
using DG.Utils;
using DG.DB;
using DG.DB.Utils;
using System.Runtime.InteropServices;
using DG.Exceptions;


namespace DG.EA.BL
{
    [ProgId("CoGLAccounts_NET.CoGLAccounts")]
    public class CoGLAccounts
    {
        private const string ME_NAME = "CoGLAccounts";


        /// <summary>
        /// The account gets the Load(null) defaults, so its ID of 0 makes a later Save insert a new
        /// row.
        /// </summary>
        public CoGLAccount Create()
        {
            CoGLAccount oGLAccount = new CoGLAccount();
            oGLAccount.InitNew();
            return oGLAccount;
        }

        #region Public Methods And Properties ------------------------

        public CoGLAccount this[int i]
        {
            get
            {
                return GetFromID(i);
            }

        }

        /// <summary>
        /// s is run as the whole query, and the account is filled from the row it returns. The
        /// result is null when nothing comes back.
        /// </summary>
        public CoGLAccount this[string s]
        {
            get
            {
                Results rs = null;
                CoGLAccount oGLAccount = null;

                if (Connection.GetResults(s, out rs))
                {
                    oGLAccount = new CoGLAccount();
                    oGLAccount.InitData(rs);
                }

                Connection.CloseResults(rs);
                return oGLAccount;
            }
        }

        /// <summary>
        /// Needs delete rights. Custom property rows are deleted first in the same batch, before
        /// the account row itself.
        /// </summary>
        public void Delete(int vntKey)
        {
            string strAccountSql = string.Empty;

            DB.Utils.Core.CheckRights("GLAccounts", DB.Utils.Core.CO_RIGHTS_ENUM.CR_DELETE);

            strAccountSql = "DELETE FROM GLAccountCustomProperties WHERE AccountID = " + vntKey.ToString() +
                        "\r\n\r\nDELETE FROM GLAccounts WHERE AccountID = " + vntKey.ToString();

            Connection.Execute(strAccountSql);
        }

        /// <summary>
        /// Selects every column so InitData has all the fields Load reads. Returns null if no row
        /// matches.
        /// </summary>
        public static CoGLAccount GetFromID(int iGLAccountID)
        {
            Results rs = null;
            CoGLAccount oGLAccount = null;
            string strAccountSql = "SELECT * FROM GLAccounts WHERE AccountID = " + iGLAccountID.ToString();

            if (Connection.GetResults(strAccountSql, out rs))
            {
                oGLAccount = new CoGLAccount();
                oGLAccount.InitData(rs);
            }

            Connection.CloseResults(rs);

            return oGLAccount;
        }

        /// <summary>
        /// Returns IDNull when no row has that account number.
        /// </summary>
        public static int GetIDForNumber(string sAccountNumber)
        {
            DB.Results rs = null;
            try
            {
                SQLString sq = new SQLString();
                sq.Append(" SELECT AccountID " +
                          " FROM GLAccounts " +
                          " WHERE AccountNumber = [@AccountNumber]");
                sq.addString("@AccountNumber", sAccountNumber);
                if (DB.Connection.ExecuteSQLStringWithRs(sq, out rs))
                {
                    return rs.FieldValueID("AccountID");
                }

                return Basic.IDNull;
            }
            finally
            {
                DB.Connection.CloseResults(rs);
            }

        }

        public static int GetIDForNumber(string sAccountNumber, int iAcctProtectionTypeID)
        {
            DB.SQLString sq = null;
            DB.Results rs = null;
            try
            {
                // IDNull selects only accounts with no protection type, so ("1000", IDNull) skips
                // a "1000" row that has one. Any other value must match exactly.
                if (iAcctProtectionTypeID == Basic.IDNull)
                {
                    sq = new SQLString("SELECT AccountID FROM GLAccounts WHERE AccountNumber = [@AccountNumber] AND AcctProtectionTypeID IS NULL");
                    sq.addString("@AccountNumber", sAccountNumber);
                }
                else
                {
                    sq = new SQLString("SELECT AccountID FROM GLAccounts WHERE AccountNumber = [@AccountNumber] AND AcctProtectionTypeID = [@AcctProtectionTypeID]");
                    sq.addString("@AccountNumber", sAccountNumber);
                    sq.addZNInt("@AcctProtectionTypeID", iAcctProtectionTypeID);
                }
                if (DB.Connection.ExecuteSQLStringWithRs(sq, out rs))
                {
                    return rs.FieldValueID("AccountID");
                }

                return Basic.IDNull;
            }
            finally
            {
                DB.Connection.CloseResults(rs);
            }

        }
        #endregion
    }
}
