using System;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Utils;
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
    /// <summary>
    /// Represents an component use to record the condition of equipment
    /// </summary>
    [ProgId("CoSCEquipmentCondition_NET.CoSCEquipmentCondition")]
    public partial class CoSCEquipmentCondition
    {

        #region "Structure:  Constructors, Destructor, & Regions"

        //-</ Private CONSTANTS >------------------------------------------

        private const string ME_NAME = "CoSCEquipmentCondition";


        //-</ Private Variables, Local to Instance >------------------------

        private int _lID;
        private bool _bActive;
        private string _sName = string.Empty;
        private string _sDescription = string.Empty;

        /// <summary>
        /// Starts with IDNull and active set to true, so Save creates a new active condition unless
        /// Load or ID set an existing one.
        /// </summary>
        public CoSCEquipmentCondition()
        {
            Init();
        }
        
        public void Init()
        {
            _lID = Basic.IDNull;
            _sName = "";
            _sDescription = "";
            _bActive = true;
        }
        #endregion //Structure

        #region "     Methods: Public    "

        public void Load(int lConditionID)
        {
            Results oRS = null;
            try
            {
                SQLString oSQL = new SQLString();
                oSQL.Append("SELECT * FROM SCEquipmentConditions WHERE SCEquipmentConditionID = [@ConditionID]");
                oSQL.addInt("@ConditionID", lConditionID);
                // If no row matches, the fields keep their previous values; callers cannot tell a
                // miss from a hit except by ID.
                if (Connection.ExecuteSQLStringWithRs(oSQL, out oRS))
                {
                    _lID = oRS.FieldValueInt("SCEquipmentConditionID");
                    _sName = oRS.FieldValueString("ConditionName");
                    _sDescription = oRS.FieldValueString("Description");
                    _bActive = oRS.FieldValueBool("IsActive");
                }
                Connection.CloseResults(oRS);
            }
            catch (Exception ex)
            {
                Connection.CloseResults(oRS);
                throw DG.Exceptions.Utils.ReissuedException(ex);
            }
        }

        public int Save()
        {
            int lRtn = 0;      // Return code
            bool bTrans = false;      // Transfer code set to off

            try
            {
                Command oCmd = null;  // Make sure it is empty
                // Create a Transaction to ensure the integrity of the save
                Connection.BeginTrans("CoSCEquipmentCondition.Save", ref bTrans);
                oCmd = new Command();
                // Call the appropriate stored procedure for saving the condition
                oCmd.SetProcedure("SC_SaveEquipmentCondition", 5);
                // Prepare the parameter for the result
                oCmd.AddID("@SCEquipmentConditionID", 0, Command.ParameterDirection.Output);
                // AddZNID sends IDNull/zero as NULL, which the procedure's output ID depends on to
                // tell insert from update.
                oCmd.AddZNID("@vi_SCEquipmentConditionID", _lID);
                // Name and description are trimmed to 50 and 255 characters to fit the parameter
                // sizes rather than failing.
                oCmd.AddString("@vs_Name", Basic.EnsureLength(_sName, 50), 50);
                oCmd.AddString("@vs_Description", Basic.EnsureLength(_sDescription, 255), 255);
                oCmd.AddBool("@vb_Active", _bActive);
                // Execute and fetch the result
                Connection.ExecuteCommand(oCmd);
                // The returned ID is copied into _lID once committed, so a second Save on the same
                // object updates the same row.
                lRtn = oCmd.ParameterID("@SCEquipmentConditionID");
                // Release held resources
                oCmd = null;
                // Commit the transaction
                Connection.CommitTrans("CoSCEquipmentCondition.Save", ref bTrans);
                _lID = lRtn;
            }
            finally
            {
                // Send Transaction for rollback, if the condition was not saved            
                if (bTrans)
                {
                    Connection.RollbackTrans("CoSCEquipmentCondition.Save", bTrans);
                }
            }
            return lRtn;
        }

        /// <summary>
        /// Deletes by the current ID and always returns true; call ConditionInUse first, since this
        /// does no usage check itself.
        /// </summary>
        public bool Delete()
        {
            SQLString oSQL = new SQLString();
            oSQL.Append("DELETE FROM SCEquipmentConditions WHERE SCEquipmentConditionID = [@ConditionID]");
            oSQL.addInt("@ConditionID", _lID);
            Connection.ExecuteSQLString(oSQL);
            return true;
        }

        public bool ConditionInUse()
        {
            Results oRS = null;
            bool bRtn = false;

            try
            {
                SQLString oSQL = new SQLString();
                // Each branch stops at one row, so the check costs at most three single-row
                // probes; any row in equipment, history or profile history counts as in use.
                oSQL.Append("SELECT TOP 1 * FROM(SELECT Top 1 EquipmentID [lID] FROM SCEquipments AS e " +
                   "WHERE e.ConditionID = [@ConditionID] UNION ALL " +
                   "SELECT Top 1 SCEquipmentHistoryID [lID] from SCEquipmentHistory AS h " +
                   "WHERE h.ConditionID = [@ConditionID] UNION ALL " +
                   "SELECT Top 1 EquipmentProfileHistoryID [lID] FROM SCEquipmentProfileHistory AS p " +
                   "WHERE p.ConditionID = [@ConditionID]) c");
                oSQL.addInt("@ConditionID", ID);
                bRtn = Connection.ExecuteSQLStringWithRs(oSQL, out oRS);
                Connection.CloseResults(oRS);
            }

            catch (Exception ex)
            {
                Connection.CloseResults(oRS);
                throw DG.Exceptions.Utils.ReissuedException(ex);
            }
            return bRtn;
        }
        #endregion // public methods

        #region "     Properties    "

        /// <summary>
        /// The id of the report condition
        /// </summary>
        public int ID
        {
            get
            {
                return _lID;
            }
            set
            {
                _lID = value;
            }
        }

        /// <summary>
        /// Gets or sets the equipment condition name
        /// </summary>
        public string Name
        {
            get
            {
                return _sName;
            }
            set
            {
                _sName = value;
            }
        }

        /// <summary>
        /// Gets or sets the equipment condition description
        /// </summary>
        public string Description
        {
            get
            {
                return _sDescription;
            }
            set
            {
                _sDescription = value;
            }
        }

        /// <summary>
        /// Gets or sets if the condition is active
        /// </summary>
        public bool Active
        {
            get
            {
                return _bActive;
            }
            set
            {
                _bActive = value;
            }
        }

        #endregion //Properties
    }
}
