/*
 * Keeps one note type from SHNoteTypes in memory and, for encrypted types, the users allowed to
 * read its notes. Load fills the fields from one row and, when the row holds a stored user list,
 * decrypts it into SelectedUsers and builds a NOT IN fragment. LoadAvailableUsers then reads users
 * into AvailableUsers, skipping any whose ID is already a SelectedUsers key. Save writes the row
 * and rebuilds the SHNoteTypeUsers link rows in one transaction, storing the selected IDs as an
 * encrypted comma list. SelectedUsers is keyed by trimmed lower-case user ID, and both
 * LoadSelectedUsers and LoadAvailableUsers use that form.
 */
namespace DG.EA.BL
{
    using System;
    using System.Data;
    using System.Runtime.InteropServices;
    using System.Text;
    using DG.Common.Utils.Encryption;
    using DG.DB;
    using DG.DB.Utils;
    using DG.Environment;
    using DG.Exceptions;
    using DG.Utils;

    /// <summary>
    /// Business Logic class for the noteType components of ShNotes.
    /// </summary>
    [ProgId("CoSHNoteType_NET.CoSHNoteType")]
    public class CoSHNoteType
    {
        private const string ME_NAME="CoSHNoteType";
        /// <summary>
        /// Basic.IDNull marks an unsaved note type; Save inserts while the ID holds it and updates
        /// otherwise.
        /// </summary>
        private int _lID = Basic.IDNull;
        private string _sNoteType = string.Empty;
        private string _sDescription = string.Empty;
        private bool _bSelectable;
        private bool _bSystem;
        private bool _bEditable;
        private bool _bActive = true;
        private bool _bIsEncrypted;
        private bool _bPermitAllUsers;
        private CoCollection<CoSHNoteTypeUser> _selectedUsers;
        private CoCollection<CoSHNoteTypeUser> _availableUsers;
        /// <summary>
        /// Decrypted PermittedUsers text from the last Load; left empty when all users are
        /// permitted or nothing is stored.
        /// </summary>
        private string _sPermittedUsers = string.Empty;
        /// <summary>
        /// Fragment such as "NOT IN ('amy', 'bob')" that LoadAvailableUsers appends after "WHERE
        /// u.UserID"; it stays empty until Load decrypts a stored user list.
        /// </summary>
        private string _sPermittedWhereClause = string.Empty;
        /// <summary>
        /// Save uses it to encrypt the comma-joined user list, and Load uses it to decrypt the
        /// stored column.
        /// </summary>
        private RijndaelHelper _encrypter = new RijndaelHelper("CoSHNoteType");

        public int ID 
        {
            get { return _lID; }
            set { _lID = value; }
        }

        public string NoteType
        {
            get { return _sNoteType; }
            set { _sNoteType = value; }
        }

        public string Description 
        {
            get { return _sDescription; }
            set { _sDescription = value; }
        }

        /// <summary>
        /// Indicates whether this note type can have new notes added with it.
        /// True if new notes can be added.
        /// </summary>
        public bool IsEditable 
        {
            get { return _bEditable; }
            set { _bEditable = value; }
        }

        /// <summary>
        /// True if this note type can not be edited or deleted
        /// though the user interace.
        /// </summary>
        public bool IsSystem 
        {
            get { return _bSystem; }
            set { _bSystem = value; }
        }

        /// <summary>
        /// True if the note type shows up in the user interface
        /// of eSupportHD.  In some cases it is useful to have a
        /// note type which can be used behind the scenes but 
        /// isn't visible to the user.
        /// </summary>
        public bool IsSelectable 
        {
            get { return _bSelectable; }
            set { _bSelectable = value; }
        }

        public bool Active 
        {
            get { return _bActive; }
            set { _bActive = value; }
        }

        /// <summary>
        /// Is this a secure/private note type.  Access should be restricted to only specific users.
        /// </summary>
        public bool IsEncrypted
        {
            get { return _bIsEncrypted; }
            set { _bIsEncrypted = value; }
        }

        /// <summary>
        /// All users have access to this note type.
        /// </summary>
        public bool PermitAllUsers
        {
            get { return _bPermitAllUsers; }
            set { _bPermitAllUsers = value; }
        }

        /// <summary>
        /// Users who are permitted to view notes of this type.
        /// </summary>
        public CoCollection<CoSHNoteTypeUser> SelectedUsers
        {
            // Created on first read with keyed access enabled, so that Add(item, key) in
            // LoadSelectedUsers and ContainsKey in LoadAvailableUsers can work; a collection
            // assigned through the setter gets no such call.
            get
            {
                if (_selectedUsers == null)
                {
                    _selectedUsers = new();
                    _selectedUsers.EnableKeyedAccess();
                }

                return _selectedUsers;
            }
            set { _selectedUsers = value; }
        }

        /// <summary>
        /// Users who are available to have the access to notes of this type.
        /// </summary>
        public CoCollection<CoSHNoteTypeUser> AvailableUsers
        {
            // Created on first read; unlike SelectedUsers it is not given keyed access.
            get
            {
                if (_availableUsers == null)
                {
                    _availableUsers = new();
                }

                return _availableUsers;
            }
            set { _availableUsers = value; }
        }

        public bool Load(int lNoteTypeID)
        {
            // The null ID returns false at once, without querying and without changing any field.
            if (lNoteTypeID == Basic.IDNull)
            {
                return false;
            }

            SQLString sqlString = null;
            sqlString = new SQLString();
            Results rs = null;

            sqlString.Append("SELECT * FROM SHNoteTypes WHERE NoteTypeID = [@NoteTypeID]");
            sqlString.addInt("@NoteTypeID", lNoteTypeID);

            // Fields are set only when the query yields a row; otherwise the object keeps its
            // previous values.
            if (Connection.ExecuteSQLStringWithRs(sqlString, out rs))
            {
                ID = rs.FieldValueInt("NoteTypeID");
                NoteType = rs.FieldValueString("NoteType");
                Description = rs.FieldValueString("Description");
                IsEditable = rs.FieldValueBool("IsEditable");
                IsSelectable = rs.FieldValueBool("IsSelectable");
                IsSystem = rs.FieldValueBool("IsSystemType");
                Active = rs.FieldValueBool("Active");
                IsEncrypted = rs.FieldValueBool("IsEncrypted");
                PermitAllUsers = rs.FieldValueBool("PermitAllUsers");

                // With permit-all or an empty stored list, SelectedUsers and the exclusion
                // fragment are not touched, so on a fresh object LoadAvailableUsers runs with no
                // WHERE filter.
                if (PermitAllUsers || (rs.NZFieldValueString("PermittedUsers").Length == 0))
                {
                    _sPermittedUsers = string.Empty;
                }
                else
                {
                    string storedUsers = rs.FieldValueString("PermittedUsers");
                    // The column holds the ciphertext written by Save; the decrypted text feeds
                    // both the selected-user list and the exclusion fragment.
                    _sPermittedUsers = _encrypter.Decrypt(storedUsers);
                    LoadSelectedUsers(_sPermittedUsers);
                    DefineUserExclusionList(_sPermittedUsers);
                }
            }

            Connection.CloseResults(rs);
            sqlString = null;

            return true;
        }

        public int Save()
        {
            int lID = Basic.IDNull;
            bool bTrans = false;
            SQLStatement sqlStatement = new SQLStatement();

            try
            {
                // BeginTrans sets bTrans through ref, and the finally block rolls back whenever
                // bTrans is still set after the try, as when an exception skips CommitTrans.
                Connection.BeginTrans("CoSHNoteType_Save", ref bTrans);

                // For an existing note type every link row is removed first and the current
                // selection is reinserted below, so deselected users lose their rows; a new type
                // has no rows to remove.
                if (this._lID != Basic.IDNull)
                {
                    SQLString sqlDel=new SQLString("DELETE FROM SHNoteTypeUsers WHERE NoteTypeID = "+this._lID.ToString());
                    Connection.ExecuteSQLString(sqlDel);
                }

                sqlStatement.Reset("SHNoteTypes");
                sqlStatement.addString("NoteType", this._sNoteType);
                sqlStatement.addString("Description", this._sDescription);
                sqlStatement.addBool("IsEditable", this._bEditable);
                sqlStatement.addBool("IsSystemType", this._bSystem);
                sqlStatement.addBool("IsSelectable", this._bSelectable);
                sqlStatement.addBool("Active", this._bActive);
                sqlStatement.addBool("IsEncrypted", this._bIsEncrypted);
                sqlStatement.addBool("PermitAllUsers", this._bPermitAllUsers);
                sqlStatement.addString("UpdatorID", Common.AppUserName);
                sqlStatement.addPreparedString("LastUpdate", "GETDATE()");

                // The count is read through the property, which creates the collection when
                // SelectedUsers was never touched.
                if (this._bIsEncrypted == true && PermitAllUsers == false && this.SelectedUsers.Count > 0)
                {
                    StringBuilder sbUsers = new StringBuilder();
                    string cipheredString = null;

                    // Joins the UserIDs of users not marked Deleted with commas; for amy, bob
                    // (Deleted) and cal, the plain text is "amy,cal" before encryption.
                    for (int ixUser = 0; ixUser < this._selectedUsers.Count; ixUser++)
                    {
                        CoSHNoteTypeUser selectedUser = this._selectedUsers[ixUser];

                        if (selectedUser.Deleted == false)
                        {
                            if (sbUsers.Length > 0)
                            {
                                sbUsers.Append(",");
                            }

                            sbUsers.Append(selectedUser.UserID);
                        }
                    }

                    cipheredString = this._encrypter.Encrypt(sbUsers.ToString());
                    sqlStatement.addString("PermittedUsers", cipheredString);
                }
                else
                {
                    // Every other case stores null, so a later Load sees no stored list.
                    sqlStatement.addString("PermittedUsers", null);
                }

                if (_lID == Basic.IDNull)
                {
                    sqlStatement.addString("CreatorID", Common.AppUserName);
                    sqlStatement.addPreparedString("CreateDate", "GETDATE()");

                    // The insert returns the new key, which is kept in _lID so that the link rows
                    // below reference it.
                    _lID = Connection.ExecuteStatement(sqlStatement, SQLStatement.StatementType.stInsert);
                }
                else
                {
                    sqlStatement.Where.Append("NoteTypeID = [@NoteTypeID]");
                    sqlStatement.Where.addInt("@NoteTypeID", _lID);
                    Connection.ExecuteStatement(sqlStatement, SQLStatement.StatementType.stUpdate, false);
                }

                // Same two flags as the PermittedUsers branch above, whose SelectedUsers read has
                // already created _selectedUsers, so the field is not null here.
                if (this._bIsEncrypted == true && this._bPermitAllUsers == false)
                {
                    for (int ixSelected = 0; ixSelected < _selectedUsers.Count; ixSelected++)
                    {
                        CoSHNoteTypeUser selectedUser = this._selectedUsers[ixSelected];

                        if (selectedUser.Deleted == false)
                        {
                            // The one statement object is switched back to SHNoteTypeUsers before
                            // each link row.
                            sqlStatement.Reset("SHNoteTypeUsers");
                            sqlStatement.addInt("NoteTypeID", this._lID);
                            sqlStatement.addString("UserID", selectedUser.UserID);
                            sqlStatement.addString("CreatorID", Common.AppUserName);
                            sqlStatement.addString("UpdatorID", Common.AppUserName);
                            sqlStatement.addPreparedString("CreateDate", "GETDATE()");
                            sqlStatement.addPreparedString("LastUpdate", "GETDATE()");
                            Connection.ExecuteStatement(sqlStatement, SQLStatement.StatementType.stInsert, false);
                        }
                    }
                }

                Connection.CommitTrans("CoSHNoteType_Save", ref bTrans);
                // lID is set only after the commit; if an exception occurs, it propagates after
                // the rollback and nothing is returned.
                lID = _lID;
                sqlStatement = null;
            }
            finally
            {
                if (bTrans)
                {
                    Connection.RollbackTrans("CoSHNoteType_Save", bTrans);
                }
            }
            return lID;
        }

        /// <summary>
        /// When passed IDNull, deletes the SHNoteTypes row for this object's own ID; it returns
        /// true once the statement has run.
        /// </summary>
        public bool Delete(int lNoteTypeID)
        {
            if (lNoteTypeID == Basic.IDNull)
            {
                lNoteTypeID = this.ID;
            }

            SQLStatement sqlStatement = null;
            sqlStatement = new SQLStatement();

            sqlStatement.Reset("SHNoteTypes");
            sqlStatement.Where.Append("NoteTypeID = [@NoteTypeID]");
            sqlStatement.Where.addInt("@NoteTypeID", lNoteTypeID);

            Connection.ExecuteStatement(sqlStatement, SQLStatement.StatementType.stDelete, false);

            return true;
        }

        public bool Delete()
        {
            return Delete(Basic.IDNull);
        }

        /// <summary>
        /// Splits the text on ';', wraps each piece in single quotes with any embedded quote
        /// doubled, and joins the pieces with ", "; for example "amy;o'hara" gives NOT IN ('amy',
        /// 'o''hara').
        /// </summary>
        private void DefineUserExclusionList(string selectedUserList)
        {
            string[] usersToExclude = selectedUserList.Split(';');
            StringBuilder sbDatabaseFriendlyList = new();
            bool needsDelimiter = false;

            foreach (String userID in usersToExclude)
            {
                if (needsDelimiter == true)
                {
                    sbDatabaseFriendlyList.Append(", ");
                }

                sbDatabaseFriendlyList.Append("'");
                sbDatabaseFriendlyList.Append(userID.Replace("'", "''"));
                sbDatabaseFriendlyList.Append("'");

                needsDelimiter = true;
            }

            this._sPermittedWhereClause=("NOT IN (" + sbDatabaseFriendlyList.ToString() + ")");
        }

        /// <summary>
        /// Splits the decrypted text on commas and adds one CoSHNoteTypeUser per piece, numbered
        /// from 1 and tagged with the current ID, keyed by the trimmed lower-case piece; "Amy, Bob"
        /// gives the keys "amy" and "bob".
        /// </summary>
        private void LoadSelectedUsers(string selectedUserList)
        {
            string[] users = selectedUserList.Split(',');
            int userCounter = 1;
            CoSHNoteTypeUser selectedUser = null;

            foreach (String userID in users)
            {
                selectedUser = new CoSHNoteTypeUser(userCounter, ID, userID);
                this.SelectedUsers.Add(selectedUser, userID.Trim().ToLower());
                userCounter++;
            }
        }

        /// <summary>
        /// Reads every user with optional agent, active-employee, department and active-technician
        /// data; the LEFT JOINs keep users that have no agent row, and IsEmployee and IsTech are 1
        /// only when a matching active row exists. noteTypeID is written into each row as a
        /// constant column, and RowID numbers the rows in UserID order.
        /// </summary>
        public void LoadAvailableUsers(int noteTypeID)
        {
            string strSQL=
                $"SELECT CAST(ROW_NUMBER() OVER(ORDER BY u.UserID) AS INTEGER) AS RowID, {noteTypeID} AS NoteTypeID, u.UserID, u.UserName, a.AgentID, a.AgentNumber, d.DeptNumber, " +
                $"CAST(CASE WHEN e.EmployeeID IS NOT NULL THEN 1 ELSE 0 END AS BIT) AS IsEmployee, CAST(CASE WHEN t.TechnicianID IS NOT NULL THEN 1 ELSE 0 END AS BIT) AS IsTech" + Environment.NewLine +
                "FROM      CoUsers       u" + Environment.NewLine +
                "LEFT JOIN ShAgents      a ON a.UserID = u.UserID" + Environment.NewLine +
                "LEFT JOIN PREmployees   e ON e.EmployeeID = a.AgentID AND e.Active = 1" + Environment.NewLine +
                "LEFT JOIN GLDepts       d ON d.DeptID = e.DeptID" + Environment.NewLine +
                "LEFT JOIN SCTechnicians t ON t.TechnicianID = a.AgentID AND t.Active = 1";

            if (this._sPermittedWhereClause.Length > 0)
            {
                strSQL += Environment.NewLine + "WHERE u.UserID " + this._sPermittedWhereClause;
            }

            try
            {
                if (Connection.GetResults(strSQL, out Results rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        // Normalised the same way as the keys that LoadSelectedUsers adds, so
                        // users who are already selected are skipped.
                        string userID = rs.FieldValueString("UserID").Trim().ToLower();

                        if (SelectedUsers.ContainsKey(userID) == false)
                        {
                            CoSHNoteTypeUser availableUser = new();

                            // A user is added only when LoadRS reports success for the current
                            // row.
                            if (availableUser.LoadRS(rs))
                            {
                                AvailableUsers.Add(availableUser);
                            }
                        }

                        rs.MoveNext();
                    }
                }

                Connection.CloseResults(rs);
            }
            catch (Exception ex)
            {
                // On any failure the partly filled list is emptied before the exception is
                // rethrown.
                this.AvailableUsers.Clear();
                throw ex.ReissuedException();
            }
        }
    }
}
