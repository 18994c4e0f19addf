/*
 * Maps one row of the POOrderTypes table onto an object. Load reads a row by OrderTypeID into the
 * private fields. Save writes those fields back, inserting when the ID is still IDNull and
 * updating otherwise. Delete removes a row by ID. The properties expose the same fields, so
 * callers either Load an existing type or set properties on a new instance and then call Save; the
 * ID set by Save's insert is what later updates and deletes key on.
 */
using System;
using System.Runtime.InteropServices;
namespace DG.EA.BL
{
	[ProgId("CoPOOrderType_NET.CoPOOrderType")]
    public class CoPOOrderType
	{
		private const string ME_NAME = "CoPOOrderType";
        private string _sOrderType = string.Empty;
        private string _sDescription = string.Empty;
        /// <summary>
        /// IDNull marks the category and base type as unset until Load or a setter fills them; Save
        /// writes them with addInt exactly as they stand.
        /// </summary>
        private int _nOrderTypeCategoryID = DG.DB.Utils.Basic.IDNull;
        private bool _bActive = true;
        /// <summary>
        /// Filled only by Load: there is no setter and Save does not write this column, so it
        /// always reflects the row last loaded.
        /// </summary>
        private bool _bIsSystemType;
        private int _lBaseTypeID = DG.DB.Utils.Basic.IDNull;
        private int _lID;

        public bool Load(int lOrderTypeID)
        {
            DG.DB.Results m_rs = null;

            // An IDNull argument returns false at once without querying the database, and every
            // field keeps its value.
            if (lOrderTypeID == DG.DB.Utils.Basic.IDNull)
            {
                return false;
            }
            
            // Returns false when no row matches; in that case the fields keep their current values.
            bool found = DG.DB.Connection.GetResults("SELECT * FROM POOrderTypes WHERE OrderTypeID = " + lOrderTypeID.ToString(), out m_rs);
            if (found)
            {
                _lID = m_rs.FieldValueInt("OrderTypeID");
                _sOrderType = m_rs.FieldValueString("OrderType");
                _sDescription = m_rs.FieldValueString("Description");
                _nOrderTypeCategoryID = m_rs.FieldValueInt("OrderTypeCategoryID");
                _bActive = m_rs.FieldValueBool("Active");
                _bIsSystemType = m_rs.FieldValueBool("IsSystemType");
                _lBaseTypeID = m_rs.FieldValueInt("BaseTypeID");
            }

            DG.DB.Connection.CloseResults(m_rs);

            return found;
        }

        public int Save()
        {
            int m_lID = DG.DB.Utils.Basic.IDNull;
            bool success = false;
            bool m_newRecord = false;
            DG.DB.SQLStatement m_SQLStmt = new DG.DB.SQLStatement();

            try
            {
                DG.DB.Connection.BeginTrans("CoPOOrderType_Save", ref success);
                m_SQLStmt.Reset("POOrderTypes");
                m_SQLStmt.addString("OrderType", _sOrderType);
                m_SQLStmt.addString("Description", _sDescription);
                m_SQLStmt.addInt("OrderTypeCategoryID", _nOrderTypeCategoryID);
                m_SQLStmt.addBool("Active", _bActive);
                m_SQLStmt.addInt("BaseTypeID", _lBaseTypeID);
                m_SQLStmt.addString("UpdatorID", DG.Environment.Common.AppUserName);
                // LastUpdate comes from the server's GETDATE() and UpdatorID from the current
                // application user, on both the insert and the update path.
                m_SQLStmt.addPreparedString("LastUpdate", "GETDATE()");

                // IDNull in _lID marks a record not yet stored: the insert adds the creator
                // columns and keeps the ID returned by ExecuteStatement as this object's ID, while
                // any other value updates the existing row matched by OrderTypeID.
                if (_lID == DG.DB.Utils.Basic.IDNull)
                {
                    m_newRecord = true;
                    m_SQLStmt.addString("CreatorID", DG.Environment.Common.AppUserName);
                    m_SQLStmt.addPreparedString("CreateDate", "GETDATE()");
                    _lID = DG.DB.Connection.ExecuteStatement(m_SQLStmt, DG.DB.SQLStatement.StatementType.STMT_INSERT);
                }
                else
                {
                    m_newRecord = false;
                    m_SQLStmt.Where.Append("OrderTypeID = [@OrderTypeID]");
                    m_SQLStmt.Where.addInt("@OrderTypeID", _lID);
                    DG.DB.Connection.ExecuteStatement(m_SQLStmt, DG.DB.SQLStatement.StatementType.STMT_UPDATE);
                }

                DG.DB.Connection.CommitTrans("CoPOOrderType_Save", ref success);
                // The return value is copied only after CommitTrans, so the method returns the
                // saved ID once the transaction has committed.
                m_lID = _lID;
                m_SQLStmt = null;
            }
            finally
            {
                if (success)
                {
                    if (m_newRecord)
                    {
                        _lID = DG.DB.Utils.Basic.IDNull;
                    }
                    DG.DB.Connection.RollbackTrans("CoPOOrderType_Save", success);
                }
            }

            return m_lID;
        }

        public bool Delete(int lOrderTypeID)
        {
            // An IDNull argument deletes the row of the object's current ID; any other value first
            // replaces this object's ID, so the object afterwards refers to the deleted row.
            if (lOrderTypeID != DG.DB.Utils.Basic.IDNull)
            {
                ID = lOrderTypeID;
            }
            DG.DB.Connection.Execute("DELETE FROM POOrderTypes WHERE OrderTypeID = " + ID.ToString());
            // Returns true whenever Execute returns without throwing; it does not report whether a
            // matching row existed.
            return true;
        }

        public int ID
        {
            set
            {
                _lID = value;
            }
            get
            {
                return _lID;
            }
        }

        public string OrderType
        {
            set
            {
                _sOrderType = value;
            }
            get
            {
                return _sOrderType;
            }
        }

        public string Description
        {
            set
            {
                _sDescription = value;
            }
            get
            {
                return _sDescription;
            }
        }

        public int OrderTypeCategoryID
        {
            set
            {
                _nOrderTypeCategoryID = value;
            }
            get
            {
                return _nOrderTypeCategoryID;
            }
        }

        public bool Active
        {
            set
            {
                _bActive = value;
            }
            get
            {
                return _bActive;
            }
        }

        public bool IsSystemType
        {
            get
            {
                return _bIsSystemType;
            }
        }

        public int BaseTypeID
        {
            set
            {
                _lBaseTypeID = value;
            }
            get
            {
                return _lBaseTypeID;
            }
        }
    }
}
