/*
 * Reads and writes one RPPresConfiguration row. Its key is held privately and exposed read-only
 * through ID, so only Load, Save and Copy change it. Load either fills the fields from the row or
 * resets them all when none is found; Save inserts when the key is IDNull and updates otherwise.
 * Copy duplicates a configuration through a stored procedure and then loads the copy into this
 * object. Delete removes the configuration's RPPresMappings rows before the configuration itself.
 */
using static DG.DB.SQLStatement;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Utils;

using System.Runtime.InteropServices;

namespace DG.EA.BL {
    [ProgId("CoGLPresConfig_NET.CoGLPresConfig")]
    public class CoGLPresConfig {
        private const string ME_NAME = "CoGLPresConfig";

        /// <summary>
        /// IDNull means the configuration has not been saved or loaded; Save uses this to choose
        /// insert over update.
        /// </summary>
        private int _lConfigID = Basic.IDNull;

        public string ConfigName { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public int PresTypeID { get; set; } = Basic.IDNull;
        public double SalesRepCount { get; set; }
        public double SalesMgrCount { get; set; }
        public double SalesSupCount { get; set; }
        public double ServiceTechCount { get; set; }
        public double ServiceMgrCount { get; set; }
        public double ServiceDispCount { get; set; }
        public double AdminCount { get; set; }
        public double AdminWarehouseCount { get; set; }
        public bool Active { get; set; }
        public int ID {
            get {
                return _lConfigID;
            }
        }

        /// <summary>
        /// Returns true when any mapping row references this configuration; an ID not greater than
        /// IDNull skips the query and returns false.
        /// </summary>
        public bool HasMappedItems() {
            if (ID > Basic.IDNull) {
                return (Connection.GetSingleDBValueNZInt("TOP 1 MapID", "RPPresMappings", "ConfigurationID = " + _lConfigID) > 0);
            }
            else {
                return false;
            }
        }

        public bool Load(int lConfigurationID) {
            bool bLoad = false;
            string strSQLString = string.Empty;
            SQLString StrSQLSTR = new SQLString();
            Results rs = null;
            StrSQLSTR.Reset();

            StrSQLSTR.Append("SELECT * FROM RPPresConfiguration WHERE ConfigurationID = [@ConfigID]");
            StrSQLSTR.addInt("@ConfigID", lConfigurationID);

            // On a miss every field is reset, with ID set to IDNull and Active to true, so the
            // object keeps no data from an earlier load; the caller gets false.
            if (!Connection.ExecuteSQLStringWithRs(StrSQLSTR, out rs)) {
                bLoad = false;

                _lConfigID = Basic.IDNull;
                this.ConfigName = string.Empty;
                this.Description = string.Empty;
                this.PresTypeID = Basic.IDNull;
                this.SalesRepCount = 0;
                this.SalesMgrCount = 0;
                this.SalesSupCount = 0;
                this.ServiceTechCount = 0;
                this.ServiceMgrCount = 0;
                this.ServiceDispCount = 0;
                this.AdminCount = 0;
                this.AdminWarehouseCount = 0;
                this.Active = true;
            } else {
                bLoad = true;

                _lConfigID = rs.FieldValueID("ConfigurationID");
                this.ConfigName = rs.FieldValueString("ConfigName");
                this.Description = rs.FieldValueString("Description");
                this.PresTypeID = rs.FieldValueID("PresTypeID");
                // Counts are read through FieldValueInt and assigned to the double properties.
                this.SalesRepCount = rs.FieldValueInt("SalesRepCount");
                this.SalesMgrCount = rs.FieldValueInt("SalesMgrCount");
                this.SalesSupCount = rs.FieldValueInt("SalesSupCount");
                this.ServiceTechCount = rs.FieldValueInt("ServiceTechCount");
                this.ServiceMgrCount = rs.FieldValueInt("ServiceMgrCount");
                this.ServiceDispCount = rs.FieldValueInt("ServiceDispCount");
                this.AdminCount = rs.FieldValueInt("AdminCount");
                this.AdminWarehouseCount = rs.FieldValueInt("AdminWarehouseCount");
                this.Active = rs.FieldValueBool("Active");
            }
            Connection.CloseResults(rs);

            return bLoad;
        }

        /// <summary>
        /// Runs RPPresMappingsCopy with the source ID and reads the new ID from the output
        /// parameter, which is seeded with -1. The copy is then loaded into this object, replacing
        /// its fields. The new ID is returned when that load finds the row, and IDNull otherwise.
        /// </summary>
        public int Copy(int lConfigurationID) {
            string strSQLString = string.Empty;
            int lNewConfigurationID = Basic.IDNull;
            Command cmdStore = new Command();

            cmdStore.SetProcedure("RPPresMappingsCopy");
            cmdStore.AddInt("@vi_ConfigurationID", lConfigurationID);
            cmdStore.AddInt("@vi_NewConfigID", -1, Command.ParameterDirection.kOutputParameter);
            Connection.ExecuteCommand(cmdStore);
            lNewConfigurationID = cmdStore.ParameterID("@vi_NewConfigID");

            if (this.Load(lNewConfigurationID)) {
                return lNewConfigurationID;
            } else {
                return Basic.IDNull;// send back an invalid ID
            }
        }

        public int Save() {
            string strSQLString = string.Empty;
            bool bTransStarted = false;
            SQLStatement StrSTMT = new SQLStatement();

            try {
                StrSTMT.Reset("RPPresConfiguration");
                StrSTMT.addString("ConfigName", this.ConfigName);
                StrSTMT.addString("Description", this.Description);
                StrSTMT.addInt("PresTypeID", this.PresTypeID);
                StrSTMT.addDouble("SalesRepCount", this.SalesRepCount);
                StrSTMT.addDouble("SalesMgrCount", this.SalesMgrCount);
                StrSTMT.addDouble("SalesSupCount", this.SalesSupCount);
                StrSTMT.addDouble("ServiceTechCount", this.ServiceTechCount);
                StrSTMT.addDouble("ServiceMgrCount", this.ServiceMgrCount);
                StrSTMT.addDouble("ServiceDispCount", this.ServiceDispCount);
                StrSTMT.addDouble("AdminCount", this.AdminCount);
                StrSTMT.addDouble("AdminWarehouseCount", this.AdminWarehouseCount);
                StrSTMT.addBool("Active", this.Active);

                // The flag is passed by ref to BeginTrans and CommitTrans. The finally block runs
                // after the return value is computed and rolls back only if the flag is still set,
                // so an exception in the insert or update undoes it.
                Connection.BeginTrans("CoGLPresConfig.Save", ref bTransStarted);
                if (_lConfigID == Basic.IDNull) {
                    // Passing true returns the generated key, which becomes this object's ID so
                    // that a second Save updates instead of inserting again.
                    _lConfigID = Connection.ExecuteStatement(StrSTMT, StGenTypeInsert, true);
                } else {
                    StrSTMT.Where.Append("ConfigurationID = [@ConfigID]");
                    StrSTMT.Where.addInt("@ConfigID", _lConfigID);
                    Connection.ExecuteStatement(StrSTMT, StGenTypeUpdate, false);
                }

                Connection.CommitTrans("CoGLPresConfig.Save", ref bTransStarted);

                return _lConfigID;
            } finally {
                if (bTransStarted) {
                    Connection.RollbackTrans("CoGLPresConfig.Save", bTransStarted);
                }
            }
        }

        /// <summary>
        /// Mapping rows are deleted before the configuration they reference. The two deletes run
        /// without a transaction, and this object's ID and fields are left as they are.
        /// </summary>
        public void Delete(int lID) {
            SQLStatement StrSTMT = new SQLStatement();

            StrSTMT.Reset("RPPresMappings");
            StrSTMT.Where.Append("ConfigurationID = [@ConfigurationID] ");
            StrSTMT.Where.addInt("@ConfigurationID", lID);
            Connection.ExecuteStatement(StrSTMT, StGenTypeDelete, false);
            StrSTMT.Reset("RPPresConfiguration");
            StrSTMT.Where.Append("ConfigurationID = [@ConfigurationID] ");
            StrSTMT.Where.addInt("@ConfigurationID", lID);
            Connection.ExecuteStatement(StrSTMT, StGenTypeDelete, false);
        }
    }
}
