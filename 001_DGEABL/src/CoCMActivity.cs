/*
 * Holds one CRM activity in memory, fills it from a result row via Load, and writes it back via
 * Save as an insert or an update. The private ID field picks the path. Zero means Save inserts
 * under a new counter value and keeps that ID after commit. A nonzero ID means Save updates the
 * row with that ID. The creator and updater fields are filled only by Load and feed the read-only
 * display properties, which return "---" until the ID is positive.
 */
using System;
using System.Runtime.InteropServices;
using DG.DB;
using static DG.DB.Utils.Basic;
using static DG.Environment.Common;
using static DG.Utils.Obsolete.Format;
using static DG.DB.Utils.Core;
using DG.Exceptions;

namespace DG.EA.BL {

	/// <summary>
	/// The CoCMActivity.
	/// </summary>
	[ProgId("CoCMActivity_NET.CoCMActivity")]
	public class CoCMActivity
    {
		#region "Variables"

		/// <summary>
		/// Zero marks an activity not yet saved. It is set by Load from the row and by Save after a
		/// successful commit, and ID and every display property read it.
		/// </summary>
		private int _lngActivityID;
		private string _strCreator = string.Empty;
		/// <summary>
		/// Compared with _dLastUpdate by UpdatedBy and UpdatedDate to decide whether the record
		/// counts as ever updated.
		/// </summary>
		private DateTime _dCreateDate = DateNull;
		private string _strUpdator = string.Empty;
		private DateTime _dLastUpdate = DateNull;

		private const string ME_NAME = "CoCMActivity";

		#endregion

		#region "Properties"

		/// <summary>
		/// The scheduled date of the activity.
		/// </summary>
		public DateTime ScheduledDate {
            get;
            set;
        } = DateNull;

		/// <summary>
		/// The completed date of the activity.
		/// </summary>
		public DateTime CompletedDate {
            get;
            set;
        } = DateNull;

		/// <summary>
		/// Activity notes.
		/// </summary>
		public string ActivityNotes {
            get;
            set;
        } = string.Empty;

        /// <summary>
        /// Contact ID.
        /// </summary>
        public int ContactID {
            get;
            set;
        }

        /// <summary>
        /// Customer ID.
        /// </summary>
        public int CustomerID {
            get;
            set;
        }

        /// <summary>
        /// Invoice ID.
        /// </summary>
        public int InvoiceID {
            get;
            set;
        }

        /// <summary>
        /// Receipt ID.
        /// </summary>
        public int ReceiptID {
            get;
            set;
        }

        /// <summary>
        /// Activity Type ID.
        /// </summary>
        public int ActivityTypeID {
            get;
            set;
        }

        /// <summary>
        /// Assigned to.
        /// </summary>
        public int AssignedToID {
            get;
            set;
        }

        /// <summary>
        /// Followup Task ID.
        /// </summary>
        public int FollowupTaskID {
            get;
            set;
        }

        /// <summary>
        /// Followup Date.
        /// </summary>
        public DateTime FollowUpDate {
            get;
            set;
        } = DateNull;

        /// <summary>
        /// Parent task ID.
        /// </summary>
        public int ParentTaskID {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Loads the activity object.
        /// </summary>
        /// <param name="rs"></param>
        public void Load(Results rs) {
            // A null result set leaves every field as it was, so the object keeps its previous or
            // default values.
            if (rs != null) {
                this._lngActivityID = rs.FieldValueInt("ActivityID");
                this.ContactID = rs.NZFieldValueInt("ContactID");
                this.AssignedToID = rs.NZFieldValueInt("AssignedToID");
                this.CustomerID = rs.NZFieldValueInt("CustomerID");
                this.InvoiceID = rs.NZFieldValueInt("InvoiceID");
                this.ReceiptID = rs.NZFieldValueInt("ReceiptID");
                this.ActivityTypeID = rs.FieldValueInt("ActivityTypeID");
                ScheduledDate = rs.FieldValueDateTime("ScheduledDate");
                CompletedDate = rs.NZFieldValueDateTime("CompletedDate");
                ActivityNotes = rs.FieldValueString("ActivityNotes");
                // EnteredBy and UpdatedBy are the aliased columns of the activity query, which
                // give the user name or fall back to the stored CreatorID and UpdatorID.
                this._strCreator = rs.FieldValueString("EnteredBy");
                this._dCreateDate = rs.FieldValueDateTime("CreateDate");
                this._strUpdator = rs.FieldValueString("UpdatedBy");
                this._dLastUpdate = rs.FieldValueDateTime("LastUpdate");
                // FollowupID and FollowUpDate come from the query's subselects on child
                // activities, while ParentID is this row's own link to its parent.
                this.FollowupTaskID = rs.NZFieldValueInt("FollowupID");
                FollowUpDate = rs.NZFieldValueDateTime("FollowUpDate");
                this.ParentTaskID = rs.NZFieldValueInt("ParentID");
            }
        }

        /// <summary>
        /// Returns our primary key.
        /// </summary>
        public int ID {
			get {
				return this._lngActivityID;
			}
		}

		/// <summary>
		/// The person who created this Activity.
		/// </summary>
		public string EnteredBy {
			get {
				// An unsaved or unloaded activity (ID 0) shows "---" instead of an empty creator.
				if ( this._lngActivityID > 0 ) {
					return this._strCreator;
				}
				return "---";
			}
		}

		/// <summary>
		/// When this activity was created.
		/// </summary>
		public string EnteredDate {
			get {
				if ( this._lngActivityID > 0 ) {
					return Co_FormatDateTime(this._dCreateDate);
				}
				return "---";
			}
		}

		/// <summary>
		/// The person who last updated this Activity.
		/// </summary>
		public string UpdatedBy {
			get {
				// A row whose LastUpdate equals its CreateDate is treated as never updated. For
				// example, a loaded activity with both dates the same shows "---" here and in
				// UpdatedDate.
				if ( this._lngActivityID > 0 && this._dCreateDate != this._dLastUpdate ) {
					return this._strUpdator;
				}
				return "---";
			}
		}

		/// <summary>
		/// When this activity was last updated.
		/// </summary>
		public string UpdatedDate {
			get {
				if ( this._lngActivityID > 0 && this._dCreateDate != this._dLastUpdate ) {
					return Co_FormatDateTime(this._dLastUpdate);
				}
				return "---";
			}
		}

		/// <summary>
		/// Saves the Activity.
		/// </summary>
		public void Save() {
			bool blnInTrans = false;
			int lNewID = 0;
			SQLStatement? objSql = null;
			
			try {
				// Insert rights are checked for a new activity and update rights for an existing
				// one, before any SQL is built.
				if ( this._lngActivityID == 0 ) {
					CheckRights("CMActivities" , CO_RIGHTS_ENUM.coRgInsert);
				} else {
					CheckRights("CMActivities" , CO_RIGHTS_ENUM.coRgUpdate);
				}

				// Validation runs before the transaction opens, so a failure here throws without
				// touching the database. For example, an activity with all four links at 0 is
				// rejected.
				if ( this.ContactID <= 0 && this.CustomerID <= 0 && this.InvoiceID <= 0 && this.ReceiptID <= 0) {
                    throw new InformationalException("An activity must be attached to a contact, customer, invoice, or payment.");
                }
                
				objSql = new SQLStatement();
				objSql.Reset("CMActivities");
				objSql.addZNInt("ContactID" , this.ContactID);
				objSql.addZNInt("AssignedToID" , this.AssignedToID);
				objSql.addZNInt("CustomerID" , this.CustomerID);
				objSql.addZNInt("InvoiceID" , this.InvoiceID);
				objSql.addZNInt("ReceiptID" , this.ReceiptID);
				objSql.addInt("ActivityTypeID" , this.ActivityTypeID);
				objSql.addDateTime("ScheduledDate" , this.ScheduledDate);
				objSql.addZNDateTime("CompletedDate" , this.CompletedDate);
				objSql.addString("ActivityNotes" , this.ActivityNotes);
				// UpdatorID is written on both paths, while CreatorID is added only on the insert
				// path below.
				objSql.addString("UpdatorID" , AppUserName);
				objSql.addZNInt("ParentID" , this.ParentTaskID);
				// The transaction opens only after the statement's columns are complete, so the
				// insert or update and its ID lookup share one transaction.
				Connection.BeginTrans("CoCMActivity.Save" , ref blnInTrans);

				if ( this._lngActivityID == 0 ) {
					// Inserting a new activity.
					lNewID = GetCounter("CMActivities" , "ActivityID");
					objSql.addInt("ActivityID" , lNewID);
					objSql.addString("CreatorID" , AppUserName);
					Connection.ExecuteStatement(objSql , SQLStatement.StatementType.Insert , false);
				} else {
					// Updating an existing activity.
					lNewID = this._lngActivityID;
					// LastUpdate is set with the server's GETDATE() only when updating.
					objSql.addPreparedString("LastUpdate" , "GETDATE()");
					objSql.Where.Append("ActivityID = [@ActivityID]");
					objSql.Where.addInt("@ActivityID" , lNewID);
					Connection.ExecuteStatement(objSql , SQLStatement.StatementType.Update);
				}
				objSql = null;

				Connection.CommitTrans("CoCMActivity.Save" , ref blnInTrans);
				// The ID is stored only after commit. If the execute or commit throws,
				// _lngActivityID stays 0, so calling Save again inserts rather than updates.
				_lngActivityID = lNewID;
			}
			finally {
				// blnInTrans is passed by reference to BeginTrans and CommitTrans. If it is still
				// set here, the method left before finishing the commit, and the work is rolled
				// back while the exception keeps propagating.
				if ( blnInTrans ) {
					Connection.RollbackTrans("CoCMActivity.Save" , blnInTrans);
				}
			}
		}
	}
}
