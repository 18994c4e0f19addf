using System.Runtime.InteropServices;
using DG.Utils;
using DG.DB;
using static DG.DB.Utils.Basic;
using static DG.Environment.Common;
using static DG.Utils.Obsolete.Conversion.ConvertNull;
using static DG.DB.Utils.Core;

namespace DG.EA.BL {
	/// <summary>
	/// The CoCMActivityType.
	/// </summary>
	[ProgId("CoCMActivityType_NET.CoCMActivityType")]
	public class CoCMActivityType : ICoCollectable {
		#region "Variables"
		/// <summary>
		/// IDNull, not 0, marks an unsaved type here. Load and Save both test against IDNull.
		/// </summary>
		private int _iActivityTypeID = IDNull;

		private const string ME_NAME = "CoCMActivityType";
		#endregion

		#region "Properties"
		/// <summary>
		/// The type of activity we are recording.
		/// </summary>
		public string ActivityType {
			get;
            set;
        } = string.Empty;

		/// <summary>
		/// The text used to describe this activity type.
		/// </summary>
		public string Description {
			get;
            set;
        } = string.Empty;

		/// <summary>
		/// Whether we use this activity type.
		/// </summary>
		public bool Active {
			get;
            set;
        } = true;

        /// <summary>
        /// The secured object id.
        /// </summary>
        public string SecuredObjectID {
            get;
            set;
        } = string.Empty;
        #endregion

        #region "ReadOnly Properties"
        /// <summary>
        /// The unique identifier for this item.
        /// </summary>
        public int ActivityTypeID {
			get {
				return this._iActivityTypeID;
			}
		}
		#endregion

		#region "Public Methods"

		/// <summary>
		/// Loads this Activity Type.
		/// </summary>
		/// <param name="iItemID">The ActivityType ID to load.</param>
		public void Load(int iItemID) {
			Results rs = null;
			string strSQL = string.Empty;

			// Loading IDNull resets the fields to their defaults without a query, which leaves
			// Active true.
			if (iItemID == IDNull) {
                _iActivityTypeID = IDNull;
                ActivityType = "";
				this.Description = "";
				this.Active = true;
                this.SecuredObjectID = "";
				return;
			}

			try {
				strSQL = "SELECT ActivityType, Description, Active, SecuredObjectID FROM CMActivityTypes WHERE ActivityTypeID = " + iItemID;
				// When no row matches, the fields and the ID keep their previous values, so a
				// missed Load leaves the object as it was.
				if (Connection.GetResults(strSQL , out rs)) {
                    ActivityType = rs.FieldValueString("ActivityType");
					this.Description = Zns(rs.FieldValueString("Description"));
					this.Active = rs.FieldValueBool("Active");
					this.SecuredObjectID = rs.NZFieldValueString("SecuredObjectID");

					// The ID is set last, only after every column has been read.
					this._iActivityTypeID = iItemID;
				}
			}
			finally {
				Connection.CloseResults(rs);
			}
		}

		/// <summary>
		/// Saves this Activity Type object.
		/// </summary>
		public int Save() {
			// The same name is given to Begin, Commit and Rollback so the three calls refer to one
			// transaction.
			string strProc = ME_NAME + ".Save";
			bool blnInTrans = false;
			SQLStatement objSql;

			try {
				objSql = new SQLStatement();
				objSql.Reset("CMActivityTypes");
				objSql.addString("ActivityType" , this.ActivityType);
				objSql.addString("Description" , this.Description);
				objSql.addZNString("SecuredObjectID" , this.SecuredObjectID);
				objSql.addBool("Active" , this.Active);
				objSql.addString("UpdatorID" , AppUserName);

				Connection.BeginTrans(strProc, ref blnInTrans);
				// An ID still at IDNull means insert. Any other value updates the row with that
				// ID.
				if (this._iActivityTypeID == IDNull) {
					// Inserting a new record.
					int iNewID = GetCounter("CMActivityTypes" , "ActivityTypeID");
					objSql.addInt("ActivityTypeID" , iNewID);
					objSql.addString("CreatorID" , AppUserName);
					Connection.ExecuteStatement(objSql , SQLStatement.StatementType.Insert , false);
					// The new ID is assigned right after the insert, inside the transaction, and
					// is the value Save returns.
					this._iActivityTypeID = iNewID;
				} else {
					// Updating an existing record.
					objSql.addPreparedString("LastUpdate" , "getdate()");
					objSql.Where.Append("ActivityTypeID = [@ActivityTypeID]");
					objSql.Where.addInt("@ActivityTypeID" , this._iActivityTypeID);
					Connection.ExecuteStatement(objSql , SQLStatement.StatementType.Update);
				}
				Connection.CommitTrans(strProc, ref blnInTrans);
			}
			finally {
				if (blnInTrans) {
					Connection.RollbackTrans(strProc, blnInTrans);
				}
			}
			// The caller receives the row's ID, whether it was new or existing.
			return this._iActivityTypeID;
		}

		/// <summary>
		/// Deletes the ActivityType with the ID passed in.
		/// </summary>
		/// <param name="iActivityTypeID">The ID to delete.</param>
		public void Delete(int iActivityTypeID) {
			string strProc = ME_NAME + ".Delete";
			bool blnInTrans = false;
			string strSQL = string.Empty;

			try {
				// The delete runs in its own transaction and is rolled back in the finally block
				// if it fails before the commit.
				Connection.BeginTrans(strProc, ref blnInTrans);
				strSQL = "DELETE CMActivityTypes WHERE ActivityTypeID = " + iActivityTypeID;
				Connection.Execute(strSQL);
				Connection.CommitTrans(strProc, ref blnInTrans);
			}
			finally {
				if (blnInTrans) {
					Connection.RollbackTrans(strProc, blnInTrans);
				}
			}
		}
		#endregion
	}

}
