/*
 * Reads, saves and deletes one sales order status row in the SOStatuses table. Load copies the
 * row's columns into fields. Save runs inside a transaction and inserts when the ID is still
 * Basic.IDNull, otherwise updates. Delete removes a row by ID. IsSystemStatus is filled only by
 * Load and is never written back.
 */
namespace DG.EA.BL
{
    using System;
    using System.Runtime.InteropServices;
    using DG.DB;
    using DG.DB.Utils;
    using DG.Environment;    

    [ProgId("CoSOStatus_NET.CoSOStatus")]
    public class CoSOStatus
    {
        private const string ME_NAME = "CoSOStatus";

        /// <summary>
        /// Basic.IDNull marks a status that has not been saved; Save uses it to choose an insert
        /// over an update.
        /// </summary>
        private int _lID = DG.DB.Utils.Basic.IDNull;
        private string _sStatus = string.Empty;        
        private string _sDescription = string.Empty;
        private int _nTypeFlag = -1;
        private bool _bActive = true;
        private bool _bIsSystemStatus = false;
    
        /// <summary>
        /// A negative ID returns false without running a query. Any other ID returns true even when
        /// no row matched, in which case the fields keep their previous values.
        /// </summary>
        public bool Load(int lStatusID)
        {
            Results clsRS = null;
        
            if (lStatusID < 0)
            {
                return false;
            }
        
            if (Connection.GetResults("SELECT * FROM SOStatuses WHERE StatusID = " + System.Convert.ToString(lStatusID), out clsRS))
            {
                _lID = clsRS.FieldValueInt("StatusID");
                _sStatus = clsRS.FieldValueString("Status");
                _sDescription = clsRS.FieldValueString("Description");
                _nTypeFlag = clsRS.FieldValueInt("TypeFlag");
                _bActive = clsRS.FieldValueBool("Active");
                _bIsSystemStatus = clsRS.FieldValueBool("IsSystemStatus");
            }
        
            Connection.CloseResults(clsRS);
        
            return true;
        }

        /// <summary>
        /// Returns the saved ID. Status, Description, TypeFlag and Active are written along with
        /// UpdatorID and LastUpdate. An insert also sets CreatorID and CreateDate and stores the
        /// generated ID in _lID.
        /// </summary>
        public int Save()
        {
            int lngResultID = 0;
            bool blnCreate = false;
            bool blnInitiatedTransaction = false;
            
            try
            {
                Connection.BeginTrans("CoSOStatus_Save", ref blnInitiatedTransaction);
            
                SQLStatement lpSQL = new SQLStatement();
                // init the type of save we need
                lpSQL.Reset("SOStatuses");

                lpSQL.addString("Status", _sStatus);
                lpSQL.addString("Description", _sDescription);
                lpSQL.addInt("TypeFlag", _nTypeFlag);
                lpSQL.addBool("Active", _bActive);
                lpSQL.addString("UpdatorID", Common.AppUserName);
                lpSQL.addPreparedString("LastUpdate", "GETDATE()");                         

                if (_lID == Basic.IDNull)
                {
                    blnCreate = true;
                    lpSQL.addString("CreatorID", Common.AppUserName);
                    lpSQL.addPreparedString("CreateDate", "GETDATE()");
                    _lID = Connection.ExecuteStatement(lpSQL, SQLStatement.StatementType.stInsertRecord);
                }
                else
                {
                    blnCreate = false;
                    lpSQL.Where.Append("StatusID = [@StatusID]");
                    lpSQL.Where.addInt("@StatusID", _lID);
                    Connection.ExecuteStatement(lpSQL, SQLStatement.StatementType.stUpdateRecords);
                }
            
                Connection.CommitTrans("CoSOStatus_Save", ref blnInitiatedTransaction);
                lngResultID = _lID;

                lpSQL = null;
            }
            finally
            {
                // When blnInitiatedTransaction is still set on leaving the try block, an ID
                // assigned by an insert is put back to Basic.IDNull so a later Save inserts again,
                // and the transaction is rolled back.
                if (blnInitiatedTransaction)
                {
                    if (blnCreate)
                    {
                        _lID = Basic.IDNull;
                    }
                    Connection.RollbackTrans("CoSOStatus_Save", blnInitiatedTransaction);
                }
            }           

            return lngResultID;
        }

        /// <summary>
        /// Passing Basic.IDNull deletes by the current ID; any other value first replaces the
        /// current ID and then deletes by it. The method returns true regardless of what the
        /// statement affected.
        /// </summary>
        public bool Delete(int lStatusID)
        {
            if (lStatusID != Basic.IDNull)
            {
                ID = lStatusID;
            }
            Connection.Execute("DELETE FROM SOStatuses WHERE StatusID = " + System.Convert.ToString(ID));
            return true;
        }
    
        public bool Delete()                         
        {
            return Delete(0);
        }
    
        public int ID
        {
            get { return _lID; }
            set { _lID = value; }
        }

        public string Status
        {
            get { return _sStatus; }
            set { _sStatus = value; }
        }
    
        public string Description
        {
            get { return _sDescription; }
            set { _sDescription = value; }
        }
    
        public int TypeFlag
        {
            get { return _nTypeFlag; }
            set { _nTypeFlag = value; }
        }
    
        public bool Active
        {
            get { return _bActive; }
            set  { _bActive = value; }
        }
    
        /// <summary>
        /// Read-only here; it is set only by Load.
        /// </summary>
        public bool IsSystemStatus
        {
            get { return _bIsSystemStatus; }
        }
    }
}
