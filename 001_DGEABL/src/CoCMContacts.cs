/*
 * Provides a list wrapper for contact objects and data access for contact types, plus lookups that
 * turn a contact number or a contact type code into its database ID. CoCMContacts passes Count,
 * indexing, Add, Remove and Clear through to a collection it creates on first use. CoCMContactType
 * keeps one CMContactTypes row in memory. Load fills that row or resets it, Save inserts when the
 * ID is 0 and updates otherwise, and Delete removes a row by the ID it is given. Both lookups
 * return Basic.IDNull when no row matches.
 */
namespace DG.EA.BL
{
	//////////////////////////////////////////////////////////////////////
	//
	// Module CoCMContacts
	//
	// External Class Name:
	//   CoCMContacts
	// Interface:
	//   CoCMContacts
	//
	// External Class Name:
	//   CoCMContact
	// Interface:
	//   CoCMContact

    using System.Runtime.InteropServices;
	using DG.Environment;
    using DG.Exceptions;
    using DG.DB;
    using DG.DB.Utils;

	//////////////////////////////////////////////////////////////////////
	//
	// CoCMContacts
	//
	[ ProgIdAttribute("CoCMContacts_NET.CoCMContacts") ]
	public class CoCMContacts
	{
		/// <summary>
		/// Backing store for _col; it stays null until _col is first read.
		/// </summary>
		DG.Utils.CoCollection <CoCMContact> _m_col = null;
        DG.Utils.CoCollection<CoCMContact> _col
        {
            get
            {
                // The collection is created on first access, so every member can use _col without
                // a null check. Assigning null through the setter makes the next read build a
                // fresh empty collection.
                if ((null == _m_col))
                {
                    _m_col = new DG.Utils.CoCollection <CoCMContact>();

                }
                return _m_col;
            }
            set
            {
                _m_col = value;
            }
        }
        
        public int Count 
        {
			get
            {
				return _col.Count;
            }
		}

        public CoCMContact this[int i]
        {
            get
            {
                return _col[i];
            }
        }

		/// <summary>
		/// Returns Count after the add, so adding to an empty list returns 1.
		/// </summary>
		public int Add(CoCMContact detail)
		{
			_col.Add(detail);
			return _col.Count;
		}
		
		
		public void Remove(int vIndex)
		{
			_col.Remove(vIndex);
		}
		
		public void Clear()
		{
			_col.Clear();
		}

        /// <summary>
        /// Looks up ContactID by an exact ContactNumber match. It returns the ContactID of the
        /// result's current row, or Basic.IDNull when the query reports no rows. The results are
        /// closed in finally on both paths and also when the query throws.
        /// </summary>
        public static int GetIDForNumber(string sContact)
        {
            Results rs = null;
            try
            {
                SQLString sqlStr = new SQLString();
                sqlStr.Append(" SELECT ContactID "); 
                sqlStr.Append(" FROM CMContacts "); 
                sqlStr.Append(" WHERE ContactNumber = [@Contact]");
                sqlStr.addString("@Contact", sContact);

                if (Connection.ExecuteSQLStringWithRs(sqlStr, out rs))
                {
                    return rs.FieldValueID("ContactID");
                }

                else
                {
                    return Basic.IDNull;
                }
            }
            finally
            {
                DG.DB.Connection.CloseResults(rs);
            }
        }
    }

    //////////////////////////////////////////////////////////////////////
    //
    // CoCMContactType
    //
    [ProgIdAttribute("CoCMContactType_NET.CoCMContactType")]
    public class CoCMContactType
    {

        /// <summary>
        /// Prefix for the transaction names that Save passes to BeginTrans, CommitTrans and
        /// RollbackTrans.
        /// </summary>
        private const string ME_NAME = "CoCMContactType";

        /// <summary>
        /// A value of 0 marks an object that is not yet stored; Save inserts in that case and
        /// updates otherwise.
        /// </summary>
        private int _lContactTypeID;
        public string ContactType { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public bool Active { get; set; }

        public CoCMContactType()
        {
            Reset();
        }

        public void Load(int lContactTypeID)
        {
            Results rsContactType = null;

            // When no row matches, Reset leaves the object as a new one with ID 0, so a later Save
            // inserts rather than updates.
            if (Connection.GetResults("SELECT * FROM CMContactTypes WHERE ContactTypeID = " + lContactTypeID, out rsContactType))
            {
                _lContactTypeID = lContactTypeID;
                ContactType = rsContactType.FieldValueString("ContactType");
                Description = rsContactType.FieldValueString("Description");
                Active = rsContactType.FieldValueBool("Active");
            }
            else
            {
                Reset();
            }

            Connection.CloseResults(rsContactType);
        }

        public int ContactTypeID => _lContactTypeID;

        public void Save()
        {
            bool bInATran = false;
            string strSQL = string.Empty;
            int lID = 0;

            try
            {
                Connection.BeginTrans(ME_NAME + ".Save", ref bInATran);


                if (_lContactTypeID == 0)
                {
                    // A new row gets its ID from the CMContactTypes counter rather than from the
                    // database on insert.
                    lID = Core.GetCounter("CMContactTypes", "ContactTypeID");

                    strSQL = "INSERT INTO CMContactTypes (ContactTypeID, ContactType, Description, Active, CreatorID, UpdatorID) VALUES (";
                    strSQL = strSQL + lID + ",";
                    strSQL = strSQL + Basic.SQLQuotedString(ContactType) + ",";
                    strSQL = strSQL + Basic.SQLQuotedString(Description) + ",";
                    // Active is written as -1 for true and 0 for false, both here and in the
                    // update branch.
                    strSQL = strSQL + (Active ? -1 : 0) + ",";

                    strSQL = strSQL + Basic.SQLQuotedString(Common.AppUserName) + ",";
                    strSQL = strSQL + Basic.SQLQuotedString(Common.AppUserName) + ")";
                }
                else
                {
                    strSQL = "UPDATE CMContactTypes SET ";
                    strSQL = strSQL + "ContactType = " + Basic.SQLQuotedString(ContactType) + ",";
                    strSQL = strSQL + "Description = " + Basic.SQLQuotedString(Description) + ",";
                    strSQL = strSQL + "Active = " + (Active ? -1 : 0) + ",";
                    strSQL = strSQL + "UpdatorID = " + Basic.SQLQuotedString(Common.AppUserName) + ",";
                    strSQL += "LastUpdate = getdate() ";
                    strSQL = strSQL + "WHERE ContactTypeID = " + _lContactTypeID;
                }

                Connection.Execute(strSQL);
                Connection.CommitTrans(ME_NAME + ".Save", ref bInATran);

                // The new ID is kept only after the commit. If Execute or the commit throws, the
                // object keeps ID 0, and a retried Save calls GetCounter again and inserts again.
                if (_lContactTypeID == 0)
                {
                    _lContactTypeID = lID;
                }
            }
            finally
            {
                // bInATran is passed by ref to BeginTrans and CommitTrans. Whenever it is still
                // true here, the transaction is rolled back, and with no catch block any exception
                // still propagates to the caller.
                if (bInATran)
                {
                    Connection.RollbackTrans(ME_NAME + ".Save", bInATran);
                }
            }
        }

        /// <summary>
        /// Checks delete rights on CMContactTypes first, then deletes by the lContactTypeID
        /// argument; the object's own fields are left unchanged.
        /// </summary>
        public void Delete(int lContactTypeID)
        {
            string strSQL = string.Empty;

            Core.CheckRights("CMContactTypes", Core.CO_RIGHTS_ENUM.CO_DELETE);

            strSQL = "DELETE CMContactTypes WHERE ContactTypeID = " + lContactTypeID;
            Connection.Execute(strSQL);
        }

        /// <summary>
        /// Matches the argument against the ContactType column and returns that row's
        /// ContactTypeID, or Basic.IDNull when nothing matches.
        /// </summary>
        public static int GetIdForNumber(string sContactTypeID)
        {
            Results rs = null;

            try
            {
                SQLString sqlStr = new SQLString();
                sqlStr.Append(" SELECT ContactTypeID "); 
                sqlStr.Append(" FROM CMContactTypes ");
                sqlStr.Append(" WHERE ContactType = [@ContactType]");
                sqlStr.addString("@ContactType", sContactTypeID);

                if (Connection.ExecuteSQLStringWithRs(sqlStr, out rs))
                {
                    return rs.FieldValueID("ContactTypeID");
                }
                else
                {
                    return Basic.IDNull;
                }
            }
            finally
            {
                Connection.CloseResults(rs);
            }
        }

        /// <summary>
        /// Active defaults to true, so new objects and failed loads start out active.
        /// </summary>
        private void Reset()
        {
            _lContactTypeID = 0;
            ContactType = "";
            Description = "";
            Active = true;
        }
    }
}
