/*
 * Represents one GLDepts row with load, save, delete and number lookup. Load fills the fields from
 * a row, or sets new-record defaults when given Basic.IDNull. Save checks insert or update rights,
 * then either inserts with a new counter ID or updates by DeptID inside a transaction, and returns
 * the ID. ID, TextID and Description expose the key, number and name read-only. Delete and
 * GetIDForNumber are static and work directly on the table.
 */
using System;
using DG.DB;
using DG.DB.Utils;
using DG.Utils.Obsolete;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgId("CoGLDept_NET.CoGLDept")]
    public class CoGLDept : CoObject
    {
        private const string ME_NAME = "CoGLDept";
        /// <summary>
        /// Basic.IDNull marks a department that is not yet saved; Save uses this to choose between
        /// insert and update.
        /// </summary>
        private Int32 _lngDeptID = Basic.IDNull;
        private string _strDeptNumber = string.Empty;
        private string _strDeptName = string.Empty;
        private string _strRemarks = string.Empty;
        private bool _blnActive;
        private Int32 _lNoteID = Basic.IDNull;
        private Int32 _lNoteFlag = Basic.IDNull;

        public Int32 ID
        {
            get { return _lngDeptID; }
        }

        public string TextID
        {
            get { return _strDeptNumber; }
        }

        public string DeptNumber
        {
            get { return _strDeptNumber; }
            set { _strDeptNumber = value; }
        }

        /// <summary>
        /// Returns the same value as DeptName, without a setter.
        /// </summary>
        public string Description
        {
            get { return _strDeptName; }
        }

        public string DeptName
        {
            get { return _strDeptName; }
            set { _strDeptName = value; }
        }

        public string Remarks
        {
            get { return _strRemarks; }
            set { _strRemarks = value; }
        }

        public bool Active
        {
            get { return _blnActive; }
            set { _blnActive = value; }
        }

        public Int32 NoteID
        {
            get { return _lNoteID; }
            set { _lNoteID = value; }
        }

        public Int32 NoteFlag
        {
            get { return _lNoteFlag; }
            set { _lNoteFlag = value; }
        }

        #region Object Methods

        /// <summary>
        /// Basic.IDNull resets to new-record defaults, with Active true and both note fields 0
        /// rather than IDNull. For any other ID, fields are overwritten only if the query returns a
        /// row; otherwise earlier values, including the old ID, stay.
        /// </summary>
        public void Load( Int32 iID )
        {

            if ( iID == Basic.IDNull )
            {
                _lngDeptID = Basic.IDNull;
                _strDeptNumber = "";
                _strDeptName = "";
                _strRemarks = "";
                _blnActive = true;
                _lNoteID = 0;
                _lNoteFlag = 0;
                return;
            }

            Results objResults = null;
            string sSQL = "SELECT * FROM GLDepts WHERE DeptID = " + Convert.ToString( iID );

            try
            {

                if ( Connection.GetResults( sSQL, out objResults ) )
                {

                    _lngDeptID = objResults.FieldValueInt( "DeptID" );
                    _strDeptNumber = DG.Utils.Obsolete.Conversion.ConvertNull.Zns( objResults.FieldValueString( "DeptNumber" ) );
                    _strDeptName = DG.Utils.Obsolete.Conversion.ConvertNull.Zns( objResults.FieldValueString( "DeptName" ) );
                    _strRemarks = DG.Utils.Obsolete.Conversion.ConvertNull.Zns( objResults.FieldValueString( "Remarks" ) );
                    _blnActive = objResults.FieldValueBool( "Active" );
                    _lNoteID = objResults.NZFieldValueInt( "NoteID" );
                    _lNoteFlag = objResults.FieldValueInt( "NoteFlag" );
                }

            }
            finally
            {
                Connection.CloseResults( objResults );
            }

        }

        public int Save()
        {

            bool blnIsLocalTransaction = false;

            try
            {

                // Which right is checked depends on whether the department has an ID yet: insert
                // for a new one, update for an existing one.
                if ( _lngDeptID == Basic.IDNull )
                    DG.DB.Utils.Core.CheckRights( "GLDepts", Core.CO_RIGHTS_ENUM.CO_RIGHTS_INSERT );
                else
                    Core.CheckRights( "GLDepts", Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE );

                SQLStatement objStatement = new SQLStatement();

                objStatement.Reset( "GLDepts" );
                objStatement.addString( "DeptNumber", _strDeptNumber );
                objStatement.addString( "DeptName", _strDeptName );
                objStatement.addString( "Remarks", _strRemarks );
                objStatement.addBool( "Active", _blnActive );
                objStatement.addZNInt( "NoteID", _lNoteID );
                objStatement.addString( "UpdatorID", Environment.Common.AppUserName );

                // The flag is passed by ref so BeginTrans and CommitTrans can change it; the
                // finally block rolls back only while it is still true.
                DG.DB.Connection.BeginTrans( "GLDept", ref blnIsLocalTransaction );

                if ( _lngDeptID == Basic.IDNull )
                {
                    // The new ID is stored on the object only after the insert statement runs, so
                    // an exception before then leaves the department still marked as new.
                    Int32 newID = DG.DB.Utils.Core.GetCounter( "GLDepts", "DeptID" );

                    objStatement.addInt( "DeptID", newID );
                    // NoteFlag and CreatorID are written only on insert; an update leaves those
                    // columns as they were.
                    objStatement.addInt( "NoteFlag", _lNoteFlag );
                    objStatement.addString( "CreatorID", Environment.Common.AppUserName );
                    Connection.ExecuteStatement( objStatement, SQLStatement.StatementType.SS_INSERT, false );

                    _lngDeptID = newID;
                }
                else
                {
                    // LastUpdate is set from the database's GETDATE() on updates only.
                    objStatement.addPreparedString( "LastUpdate", "GETDATE()" );
                    objStatement.Where.Append( "DeptID = [@DeptID]" );
                    objStatement.Where.addInt( "@DeptID", _lngDeptID );
                    Connection.ExecuteStatement( objStatement, SQLStatement.StatementType.SS_UPDATE );
                }

                DG.DB.Connection.CommitTrans( "GLDept", ref blnIsLocalTransaction );

                objStatement = null;

                return _lngDeptID;

            }
            finally
            {
                //Rollback transaction if it  was not completed
                if ( blnIsLocalTransaction )
                    DG.DB.Connection.RollbackTrans( "GLDept", blnIsLocalTransaction );
            }
        }

        /// <summary>
        /// Checks delete rights, then removes the row by ID without first checking that it exists.
        /// </summary>
        public static void Delete( Int32 iID )
        {
            DG.DB.Utils.Core.CheckRights( "GLDepts", DG.DB.Utils.Core.CO_RIGHTS_ENUM.CO_RIGHTS_DELETE );

            string sSQL = "DELETE FROM GLDepts WHERE DeptID = " + iID.ToString();

            Connection.Execute( sSQL );
        }


        /// <summary>
        /// Matches DeptNumber exactly through a parameter, and returns Basic.IDNull when no row
        /// comes back, e.g. for an unused number.
        /// </summary>
        public static Int32 GetIDForNumber( string sDeptNum )
        {

            Results objRs = null;

            try
            {

                SQLString objString = new SQLString();

                objString.Append( " SELECT DeptID FROM GLDepts WHERE DeptNumber = [@DeptNumber]" );
                objString.addString( "@DeptNumber", sDeptNum );

                if ( Connection.ExecuteSQLStringWithRs( objString, out objRs ) )
                {
                    return objRs.FieldValueInt( "DeptID" );
                }

                return Basic.IDNull;

            }
            finally
            {
                // Results are closed in finally, which also covers the early return of the found
                // ID.
                Connection.CloseResults( objRs );
            }

        }


        #endregion

    }
}
