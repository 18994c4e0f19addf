/*
 * Loads, saves and deletes a return code through the IC_ReturnCodes stored procedures, and answers
 * two questions for it: which warehouse a branch uses and whether cost may be overridden. Load
 * fills the fields from IC_ReturnCodes_Load. Save inserts when the ID is 0 or less and otherwise
 * updates, reading a new ID back from an output parameter. GetWarehouseIDFromBranchID keeps the
 * last branch lookup and the last default warehouse's costing type in private fields, so repeated
 * calls for the same branch or default warehouse skip the database.
 */
using System;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgId("CoICReturnCode_NET.CoICReturnCode")]
    public class CoICReturnCode
    {
        private const string ME_NAME = "CoICReturnCode";

        private int _lReturnCodeID;
        private string _strReturnCode = String.Empty;
        private string _strDescription = String.Empty;
        private int _lStockTypeID;
        private bool _bAllowCostOverride;
        private bool _bActive = true;
        private int _lCostingTypeFlag;

        /// <summary>
        /// Lookup cache for GetWarehouseIDFromBranchID; the branch result is keyed by branch ID
        /// alone, not by the return code ID its query uses.
        /// </summary>
        private int _lLastBranchID;
        private int _lLastWarehouseID;
        private int _lLastDefaultWarehouseID;
        private int _lLastDefaultWarehouseCostingTypeID;

        public bool Load(int lReturnCodeID)
        {
            bool bRetVal = false;
            DG.DB.Results rs = null;
            // When no row comes back, the fields keep their previous values and false is returned;
            // the results are closed in both cases.
            if (DG.DB.Connection.GetResults("EXEC IC_ReturnCodes_Load " + lReturnCodeID, out rs))
            {
                this._lReturnCodeID = rs.FieldValueInt("ReturnCodeID");
                this._strReturnCode = rs.FieldValueString("ReturnCode");
                this._strDescription = rs.FieldValueString("Description");
                this._lStockTypeID = rs.FieldValueInt("StockTypeID");
                this._bAllowCostOverride = rs.FieldValueBool("AllowCostOverride");
                this._bActive = rs.FieldValueBool("Active");
                this._lCostingTypeFlag = rs.FieldValueInt("CostingTypeFlag");
                bRetVal = true;
            }
            DG.DB.Connection.CloseResults(rs);
            return bRetVal;
        }

        public int Save()
        {
            DG.DB.Command dgCmd = null;
            bool bIsNew = false;
            string sProcName = String.Empty;

            // An ID of 0 or less marks an unsaved code, so a freshly constructed object is
            // inserted.
            bIsNew = (this._lReturnCodeID <= 0);
            if (bIsNew == true)
            {
                sProcName = "IC_ReturnCodes_Insert";
            }
            else
            {
                sProcName = "IC_ReturnCodes_Update";
            }
            dgCmd = new DG.DB.Command();
            // The second argument equals the number of parameters added below: eight here and one
            // in Delete.
            dgCmd.SetProcedure(sProcName, 8);

            if (bIsNew == true)
            {
                // On insert the ID goes in as an output parameter and is read back after the
                // command runs.
                dgCmd.AddID("@vi_ReturnCodeID", 0, DG.DB.Command.ParameterDirection.pdOutput);
            }
            else
            {
                dgCmd.AddID("@vi_ReturnCodeID", this._lReturnCodeID);
            }
            // The last argument of each AddString is the size given to the parameter: 15, 50 and 8
            // characters.
            dgCmd.AddString("@vi_ReturnCode", this._strReturnCode, 15);
            dgCmd.AddString("@vs_Description", this._strDescription, 50);
            dgCmd.AddInt("@vi_StockTypeID", _lStockTypeID);
            dgCmd.AddBool("@vb_AllowCostOverride", this._bAllowCostOverride);
            dgCmd.AddBool("@vb_Active", this._bActive);
            dgCmd.AddInt("@vi_CostingTypeFlag", _lCostingTypeFlag);
            dgCmd.AddString("@vs_UpdatorID", DG.Environment.Common.AppUserName, 8);

            DG.DB.Connection.ExecuteCommand(dgCmd);
            if (bIsNew == true)
            {
                this._lReturnCodeID = dgCmd.ParameterID("@vi_ReturnCodeID");
            }
            dgCmd = null;
            return this._lReturnCodeID;
        }

        /// <summary>
        /// An ID below 1 means this object's own code is deleted, and that ID is written back to
        /// the caller through ref. The method returns true once ExecuteCommand returns, and it
        /// leaves this object's fields unchanged.
        /// </summary>
        public bool Delete(ref int lReturnCodeID)
        {
            bool bRetVal = false;

            if (lReturnCodeID < 1)
            {
                lReturnCodeID = this._lReturnCodeID;
            }
            DG.DB.Command dgCmd = new DG.DB.Command();
            dgCmd.SetProcedure("IC_ReturnCodes_Delete", 1);
            dgCmd.AddID("@vi_ReturnCodeID", lReturnCodeID);
            DG.DB.Connection.ExecuteCommand(dgCmd);
            bRetVal = true;
            dgCmd = null;
            return bRetVal;
        }

        public bool Delete()
        {
            int lForId = 0;
            return Delete(ref lForId);
        }

        public int GetWarehouseIDFromBranchID(int lBranchID, int lDefaultWarehouseID)
        {
            // Only a change of branch runs the GLBranchWarehouses lookup; a first call with branch
            // 0 matches the initial cache and returns 0 without a query.
            if (this._lLastBranchID != lBranchID)
            {
                this._lLastWarehouseID = DG.DB.Connection.GetSingleDBValueNZInt("WarehouseID", "GLBranchWarehouses", "BranchID = " + lBranchID.ToString() + " AND TypeID = 1 AND LinkID = " + this._lReturnCodeID.ToString());
                this._lLastBranchID = lBranchID;
            }

            int lWarehouseID = this._lLastWarehouseID;

            // The default warehouse is used only when the branch has no warehouse and a default is
            // given. Example: CostingTypeFlag 6 and a flag of 2 for the default's costing type
            // give 6 & 2 = 2, so the default is returned. A flag of 1 gives 0, and the branch
            // result is returned unchanged.
            if ((this._lLastWarehouseID <= 0) && (lDefaultWarehouseID > 0))
            {
                if (this._lLastDefaultWarehouseID != lDefaultWarehouseID)
                {
                    this._lLastDefaultWarehouseCostingTypeID = DG.DB.Connection.GetSingleDBValueNZInt("WarehouseCostingTypeID", "ICWarehouses", "WarehouseID = " + lDefaultWarehouseID.ToString());
                    this._lLastDefaultWarehouseID = lDefaultWarehouseID;
                }
                if ((this._lCostingTypeFlag & (DG.EA.BL.CoDBUtilities.GetWarehouseCostingTypeFlag(this._lLastDefaultWarehouseCostingTypeID))) != 0)
                {
                    // The default applies to this call only; the cached branch result is kept, so
                    // later calls for the same branch check their own default again.
                    lWarehouseID = lDefaultWarehouseID;
                }
            }

            return lWarehouseID;
        }

        public int GetWarehouseIDFromBranchID(int lBranchID)
        {
            // Passing 0 as the default means the fallback never applies, so only the branch lookup
            // result is returned.
            return this.GetWarehouseIDFromBranchID(lBranchID, 0);
        }

        public bool CostCanBeOverridden(int lWarehouseCostingTypeID, bool bSerialized)
        {
            // Only type 1 depends on this code's settings, and it needs both AllowCostOverride and
            // a serialized item. Type 2 always allows an override; 4 and any other value never do.
            switch (lWarehouseCostingTypeID)
            {
                case 1:
                    return (this.AllowCostOverride && bSerialized);
                case 2:
                    return true;
                case 4:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Read-only here; only Load and an inserting Save set it.
        /// </summary>
        public int ReturnCodeID
        {
            get
            {
                return this._lReturnCodeID;
            }
        }

        public string ReturnCode
        {
            get
            {
                return this._strReturnCode;
            }
            set
            {
                this._strReturnCode = value;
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

        public int StockTypeID
        {
            get
            {
                return this._lStockTypeID;
            }
            set
            {
                this._lStockTypeID = value;
            }
        }

        public int CostingTypeFlag
        {
            get
            {
                return this._lCostingTypeFlag;
            }
            set
            {
                this._lCostingTypeFlag = value;
            }
        }

        public bool AllowCostOverride
        {
            get
            {
                return this._bAllowCostOverride;
            }
            set
            {
                this._bAllowCostOverride = value;
            }
        }

        public bool Active
        {
            get
            {
                return this._bActive;
            }
            set
            {
                this._bActive = value;
            }
        }
    }
}
