using System;
using DG.DB;
using DG.DB.Utils;
using static DG.DB.Utils.Core;

namespace DG.EA.BL
{
    /// <summary>
    /// Summary description for CoICExpenseCode.
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoICExpenseCode_NET.CoICExpenseCode")]
    public class CoICExpenseCode
    {
        #region Member Variables
        private int _iExpenseCodeID = Basic.IDNull;
        #endregion

        #region Properties

        /// <summary>
        /// The in memory item code data.
        /// </summary>
        public string ExpenseCode { get; set; } = string.Empty;

        /// <summary>
        /// The in memory item code description.
        /// </summary>
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// The in memory item code general ledger account associated with it.
        /// </summary>
        public int ExpenseGLID { get; set; }

        /// <summary>
        /// The in memory item code default department.
        /// </summary>
        public int ExpenseDeptID { get; set; }

        /// <summary>
        /// The in memory Item Code active flag.
        /// </summary>
        public bool Active { get; set; }
        #endregion

        #region Populate Methods

        /// <summary>
        /// Load Item Code information into this object by ItemCodeID.
        /// </summary>
        public void Load(int iServiceCodeID)
        {
            // A null Results makes the other overload query by ID. Passing Basic.IDNull resets the
            // object to empty values.
            Load(null, iServiceCodeID);
        }

        /// <summary>
        /// Load the item code data from a specified results set corresponding to a valid row.
        /// </summary>
        /// <param name="rs">The results set to load the data from.</param>
        public void Load(Results rs, int lExpenseCodeID)
        {
            bool bCloseRS = false;

            // With no results and no ID, every field is reset and the database is not touched.
            if (rs == null && lExpenseCodeID == Basic.IDNull)
            {
                bCloseRS = false;
                _iExpenseCodeID = Basic.IDNull;
                ExpenseCode = "";
                Description = "";
                ExpenseGLID = Basic.IDNull;
                ExpenseDeptID = Basic.IDNull;
                Active = false;
                return;
            }

            // An ID takes precedence over any passed rs, which is replaced by a fresh query that
            // this method closes. A caller's rs is left open.
            if (lExpenseCodeID != Basic.IDNull)
            {
                bCloseRS = true;
                // The ID is an int, so building the SQL by concatenation gives only a number.
                Connection.GetResults("SELECT * FROM ICExpenseCodes WHERE ExpenseCodeID = " + lExpenseCodeID.ToString(), out rs);
            }

            _iExpenseCodeID = rs.NZFieldValueInt("ExpenseCodeID");
            ExpenseCode = rs.FieldValueString("ExpenseCode").Trim();
            Description = rs.FieldValueString("Description").Trim();
            ExpenseGLID = rs.NZFieldValueInt("ExpenseGLID");
            ExpenseDeptID = rs.NZFieldValueInt("ExpenseDeptID");
            Active = rs.FieldValueBool("Active");

            if (bCloseRS == true)
            {
                Connection.CloseResults(rs);
            }
        }

        public void Load(Results rs) 
        {
            Load(rs, DG.DB.Utils.Basic.IDNull);
        }

        public void Load() 
        {
            Load(null, DG.DB.Utils.Basic.IDNull);
        }

        #endregion

        #region Protection Object Accessors

        /// <summary>
        /// The handle to the ExpenseGLID gl account entity.
        /// </summary>

        private CoGLAcctProtection _objAcctProtection_ExpenseGLID;

        /// <summary>
        /// Loaded once on first access and then cached for the life of this object.
        /// </summary>
        public CoGLAcctProtection AcctProtection_ExpenseGLID
        {
            get
            {
                if (_objAcctProtection_ExpenseGLID == null)
                {
                    _objAcctProtection_ExpenseGLID = new CoGLAcctProtection();
                    _objAcctProtection_ExpenseGLID.Load("ICExpenseCodes", "ExpenseGLID");
                }

                return _objAcctProtection_ExpenseGLID;
            }
        }

        #endregion

        #region Static Overloads for GetIdForXXXXXX

        /// <summary>
        /// Returns the ID of the code that matches exactly, or Basic.IDNull; the results are always
        /// closed.
        /// </summary>
        public static int GetIDForNumber(string sExpenseCode)
        {
            Results oRS = null;
            try
            {
                SQLString oSQL = new SQLString();
                oSQL.Append(" ");
                oSQL.Append("SELECT ExpenseCodeID ");
                oSQL.Append(" FROM ICExpenseCodes ");
                oSQL.Append(" WHERE ExpenseCode = [@ExpenseCode]");
                oSQL.addString("@ExpenseCode", sExpenseCode);

                if (Connection.ExecuteSQLStringWithRs(oSQL, out oRS))
                {
                    return oRS.FieldValueID("ExpenseCodeID");
                }
                else
                {
                    return Basic.IDNull;
                }
            }
            finally
            {
                Connection.CloseResults(oRS);
            }
        }

        #endregion
    }
}
