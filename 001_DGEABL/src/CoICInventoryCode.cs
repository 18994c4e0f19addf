using System;
using DG.DB;
using DG.DB.Utils;
using static DG.DB.Utils.Core;

namespace DG.EA.BL
{
    /// <summary>
    /// Summary description for CoICInventoryCode.
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoICInventoryCode_NET.CoICInventoryCode")]
    public class CoICInventoryCode
    {
        private const string ME_NAME = "CoICInventoryCode";

        #region Member Variables
        private CoGLAcctProtection _objAcctProtection_InventoryGLID;
        
        private CoGLAcctProtection _objAcctProtection_AdjGLID;
        
        #endregion

        #region Properties

        /// <summary>
        /// The in memory item code data.
        /// </summary>
        public string InventoryCode { get; set; } = string.Empty;

        /// <summary>
        /// The in memory item code description.
        /// </summary>
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// The in memory item code id.
        /// </summary>
        public int InventoryCodeID { get; set; }

        /// <summary>
        /// The in memory item code general ledger account associated with it.
        /// </summary>
        public int InventoryGLID { get; set; }

        /// <summary>
        /// The in memory item code default department.
        /// </summary>
        public int InventoryDeptID { get; set; }

        /// <summary>
        /// The in memory item code adjustment general ledger account.
        /// </summary>
        public int AdjGLID { get; set; }

        /// <summary>
        /// The in memory Item Code active flag.
        /// </summary>
        public bool Active { get; set; }
        #endregion

        #region Populate Methods

        /// <summary>
        /// Load the item code data from a specified results set corresponding to a valid row.
        /// </summary>
        /// <param name="rs">The results set to load the data from.</param>
        public void Load(Results rs, int lInventoryCodeID)
        {
            bool bCloseRS = false;

            // Here an ID of zero or less counts as none, where CoICExpenseCode uses Basic.IDNull.
            // The reset also sets IDs to 0, not Basic.IDNull.
            if (rs == null && lInventoryCodeID <= 0)
            {
                InventoryCodeID = 0;
                InventoryCode = "";
                Description = "";
                InventoryGLID = 0;
                InventoryDeptID = 0;
                AdjGLID = 0;
                Active = false;
                return;
            }

            // A positive ID overrides any passed rs; only results opened here are closed.
            if (lInventoryCodeID > 0)
            {
                bCloseRS = true;
                Connection.GetResults("SELECT * FROM ICInventoryCodes WHERE InventoryCodeID = " + lInventoryCodeID.ToString(), out rs);
            }

            InventoryCodeID = rs.NZFieldValueInt("InventoryCodeID");
            InventoryCode = rs.FieldValueString("InventoryCode").Trim();
            Description = rs.FieldValueString("Description").Trim();
            InventoryGLID = rs.NZFieldValueInt("InventoryGLID");
            InventoryDeptID = rs.NZFieldValueInt("InventoryDeptID");
            AdjGLID = rs.NZFieldValueInt("AdjGLID");
            // Any non-zero numeric value counts as active.
            Active = (Convert.ToDouble(rs.FieldValue("Active")) == 0) ? false : true;

            if (bCloseRS == true)
            {
                Connection.CloseResults(rs);
            }
        }

        /// <summary>
        /// Uses 0 as the "no ID" value, so only the passed rs is read.
        /// </summary>
        public void Load(Results rs)
        {
            Load(rs, 0);
        }

        #endregion

        #region Protection Object Accessors

        /// <summary>
        /// The handle to the InventoryGLID gl account entity.
        /// </summary>
        public CoGLAcctProtection AcctProtection_InventoryGLID
        {
            // Loaded once on first access and then cached; Dispose releases it and clears the
            // field.
            get
            {
                if (_objAcctProtection_InventoryGLID == null)
                {
                    _objAcctProtection_InventoryGLID = new CoGLAcctProtection();
                    _objAcctProtection_InventoryGLID.Load("ICInventoryCodes" , "InventoryGLID");
                }

                return _objAcctProtection_InventoryGLID;
            }
        }

        /// <summary>
        /// The handle to the AdjGLID gl account entity.
        /// </summary>
        public CoGLAcctProtection AcctProtection_AdjGLID
        {
            get
            {
                if (_objAcctProtection_AdjGLID == null)
                {
                    _objAcctProtection_AdjGLID = new CoGLAcctProtection();
                    _objAcctProtection_AdjGLID.Load("ICInventoryCodes" , "AdjGLID");
                }

                return _objAcctProtection_AdjGLID;
            }
        }

        #endregion

        #region Dispose/Finalize

        /// <summary>
        /// The finalizer calls Dispose, so it may run after an explicit Dispose. The null checks
        /// and field resets make a second call a no-op.
        /// </summary>
        ~CoICInventoryCode()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (_objAcctProtection_AdjGLID != null)
            {
                _objAcctProtection_AdjGLID.Dispose();
                _objAcctProtection_AdjGLID = null;
            }

            if (_objAcctProtection_InventoryGLID != null)
            {
                _objAcctProtection_InventoryGLID.Dispose();
                _objAcctProtection_InventoryGLID = null;
            }
        }

        #endregion

        #region Static Overloads for GetIdForXXXXXX

        /// <summary>
        /// Returns the matching InventoryCodeID, or Basic.IDNull when the query fails; the results
        /// are closed on every path.
        /// </summary>
        public static int GetIDForNumber(string sInventoryCode)
        {
            Results oRS = null;
            try
            {
                SQLString oSQL = new SQLString();
                oSQL.Append(" ");
                oSQL.Append("SELECT InventoryCodeID ");
                oSQL.Append(" FROM ICInventoryCodes ");
                oSQL.Append(" WHERE InventoryCode = [@InventoryCode]");
                oSQL.addString("@InventoryCode", sInventoryCode);

                if (Connection.ExecuteSQLStringWithRs(oSQL, out oRS))
                {
                    return oRS.FieldValueID("InventoryCodeID");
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
