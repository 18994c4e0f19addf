/*
 * Keeps rows of the SHDocumentQueue table in step with this object's properties and with the
 * documents those rows point to. Callers set the properties, then QueueDocument inserts a row, or
 * UpdateQueuedDocument rewrites the contact, send method and address of an existing row.
 * RemoveFromQueue and MoveToHistory start from a queue ID and reload the properties from that row
 * first. Each of these write paths ends in UpdateDocumentRecord, which reads TypeID and DocumentID
 * from the properties to set the send status on the source document, so those two must describe
 * the queued document when it runs. Approval and error updates touch only the queue row.
 */
using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using DG.Utils.Conversion;
using General = DG.Utils.Conversion.General;
using DG.Resources;

namespace DG.EA.BL
{
	using DG.Environment;
	/// <summary>
	///	The CoSHDocumentQueuer object handles the queuing and de-queuing of
	///	Service Hub related documents. The class is a partner to the SHDocumentQueue
	/// physical table in the database.
	/// </summary>
	[ProgId("CoSHDocumentQueuer_NET.CoSHDocumentQueuer")]
	public class CoSHDocumentQueuer {
		/// <summary>
		/// This class only handles single instances of queued documents.
		/// </summary>
		public byte TypeID { // previously: DocumentTypeEnum
			get;
			set;
		}

		/// <summary>
		/// Identifies the source row that UpdateDocumentRecord changes; for TypeID 9 it is matched
		/// against POOrders.POID.
		/// </summary>
		public int DocumentID	{
			get;
			set;
		}

		public int ContactID {
			get;
			set;
		}

		/// <summary>
		/// A value of 4 makes QueueDocument look up the vendor's export module; any value above
		/// zero is also written to the source document, together with the Locked flag.
		/// </summary>
		public byte DocSendMethodID { // previously CO_DOC_SEND_METHOD_ENUM
			get;
			set;
		}

		public int CustomerID {
			get;
			set;
		}

		public int VendorID	{
			get;
			set;
		}

		public int BranchID {
			get;
			set;
		}

		/// <summary>
		/// Filled from the vendor's APVendors row when DocSendMethodID is 4; otherwise it keeps
		/// whatever the caller or a load set.
		/// </summary>
		public int ExportModuleID {
			get;
			set;
		}

		public string Reference {
			get;
			set;
		} = string.Empty;

		public string Address {
			get;
			set;
		} = string.Empty;

		/// <summary>
		/// Resource section name passed to Strings.StringGet to fetch localized error text.
		/// </summary>
		private const string ME_NAME = "CoSHDocumentQueuer";

		/// <summary>
		/// This function will queue a new document with the currently loaded attributes.
		/// The function will return the new QueueID.
		/// </summary>
		/// <remarks>
		/// Previously in ScShare: CoSHDocumentQueuer.QueueDocument
		/// </remarks>
		public int QueueDocument(bool bApprove) {
			int lID = 0;

			// When the caller does not ask for approval, the default branch's AutoApproveQueue
			// setting decides, so a false argument can still produce an approved row.
			if (!bApprove) {
				bApprove = Convert.ToBoolean(CoDBUtilities.cocn.GL.Branches.DefaultBranch_obj.AutoApproveQueue);
			}

			// Send method 4 takes the export module from the vendor and uses that module's Name as
			// the queue Address, overwriting any Address the caller set. If the vendor has no
			// module, a GeneralException ends the call before any transaction starts.
			if (DocSendMethodID == 4) {
				ExportModuleID =
					Connection.GetSingleDBValueNZInt("ExportModuleID", "APVendors", "VendorID = " + VendorID.ToString());
				Address =
					Connection.GetSingleDBValueNZString("Name", "SHExportModules", "SHExportModuleID = " + ExportModuleID.ToString());
				if(ExportModuleID == DB.Utils.Basic.IDNull) {
					throw new Exceptions.GeneralException(Strings.StringGet(ME_NAME, "ExportModuleIsNotSetUpOnTheVendorForThisPurchaseOrder"));
				}
			}

			// bStarted is passed by ref to BeginTrans and CommitTrans, and the finally block rolls
			// back only while it is still set. A failure after BeginTrans therefore undoes both
			// the insert and the document update.
			bool bStarted = false;
			try {
				SQLStatement objDQ = null;

				objDQ = new SQLStatement();
				objDQ.Reset("SHDocumentQueue");
				objDQ.addBool("Approved", bApprove);
				objDQ.addInt("TypeID", TypeID);
				objDQ.addString("Reference", Reference);
				objDQ.addZNInt("DocumentID", DG.Utils.Conversion.General.NegOneToZero(DocumentID));
				objDQ.addZNInt("ContactID", DG.Utils.Conversion.General.NegOneToZero(ContactID));
				objDQ.addInt("DocSendMethodID", DocSendMethodID);
				objDQ.addString("Address", Address);
				objDQ.addZNInt("CustomerID", DG.Utils.Conversion.General.NegOneToZero(CustomerID));
				objDQ.addZNInt("VendorID", DG.Utils.Conversion.General.NegOneToZero(VendorID));
				objDQ.addZNInt("ExportModuleID", DG.Utils.Conversion.General.NegOneToZero(ExportModuleID));
				objDQ.addInt("BranchID", BranchID);
				objDQ.addString("UpdatorID", Common.AppUserName);
				objDQ.addPreparedString("LastUpdate", "GETDATE()");
				objDQ.addString("CreatorID", Common.AppUserName);
				objDQ.addPreparedString("CreateDate", "GETDATE()");

				Connection.BeginTrans("QueueDocument", ref bStarted);

				// The value ExecuteStatement returns for this INSERT (third argument true) is what
				// the method hands back as the queue ID.
				lID = Connection.ExecuteStatement(objDQ, SQLStatement.StatementType.INSERT, true);
				// Marks the source document with send status 2 and the chosen send method inside
				// the same transaction as the insert.
				UpdateDocumentRecord(2, DocSendMethodID);

				Connection.CommitTrans("QueueDocument", ref bStarted);
				objDQ = null;

				return lID;
			}
			finally {
				if (bStarted) {
					Connection.RollbackTrans("QueueDocument", bStarted);
				}
			}
		}

		/// <summary>
		/// Leaves approval to the default branch's AutoApproveQueue setting.
		/// </summary>
		public int QueueDocument() {
			return QueueDocument(false);
		}
		
		/// <summary>
		///	This function will update an existing queued doc with the attributes
		///	as we have them at the moment.
		/// </summary>
		public bool UpdateQueuedDocument(int QueueID) {
			bool bStarted = false;

			try {
				SQLStatement objDQ = null;

				objDQ = new SQLStatement();
				objDQ.Reset("SHDocumentQueue");
				objDQ.addZNInt("ContactID", DG.Utils.Conversion.General.NegOneToZero(ContactID));
				objDQ.addInt("DocSendMethodID", DocSendMethodID);
				objDQ.addString("Address", Address);
				objDQ.addString("UpdatorID", Common.AppUserName);
				objDQ.addPreparedString("LastUpdate", "GETDATE()");
				// Only ContactID, DocSendMethodID, Address and the updator fields change; the
				// queued row's type, reference and party IDs keep their stored values.
				objDQ.Where.Append("DocumentQueueID = [@QueueID]");
				objDQ.Where.addInt("@QueueID", QueueID);

				Connection.BeginTrans("updateQueuedDocument", ref bStarted);

				Connection.ExecuteStatement(objDQ, SQLStatement.StatementType.UPDATE, false);
				// Uses TypeID and DocumentID from this object rather than from the queue row, so
				// they must already match the queued document or a different document, or none,
				// gets marked.
				UpdateDocumentRecord(2, DocSendMethodID);

				Connection.CommitTrans("updateQueuedDocument", ref bStarted);
				objDQ = null;

				return false;
			}
			finally {
				if (bStarted) {
					Connection.RollbackTrans("updateQueuedDocument", bStarted);
				}
			}
		}

		/// <summary>
		/// This function will remove a queued document via the QueueID. The queue
		/// properties will be loaded so the documents are updated correctly.
		/// </summary>
		public bool RemoveFromQueue(int QueueID) {
			bool bStarted = false;

			try {
				// Loading first sets TypeID and DocumentID from the row about to be deleted, which
				// UpdateDocumentRecord needs to find the source document once the row is gone.
				LoadPropertiesFromQueueRecords(QueueID);

				SQLStatement objDQ = new SQLStatement();
				objDQ.Reset("SHDocumentQueue");
				objDQ.Where.Append("DocumentQueueID = [@QueueID]");
				objDQ.Where.addInt("@QueueID", QueueID);

				Connection.BeginTrans("RemoveFromQueue", ref bStarted);

				Connection.ExecuteStatement(objDQ, SQLStatement.StatementType.DELETE, false);
				// Status 1 with method 0 changes only SendStatusID and the updator fields, leaving
				// the document's SendMethodID and Locked as they were.
				UpdateDocumentRecord(1, 0);

				Connection.CommitTrans("RemoveFromQueue", ref bStarted);
				objDQ = null;

				return false;
			}

			finally {
				if (bStarted) {
					Connection.RollbackTrans("RemoveFromQueue", bStarted);
				}
			}
		}

		/// <summary>
		/// This function will load the class with properties from a queued document.
		/// </summary>
		private void LoadPropertiesFromQueueRecords(int iQueueID) {
			Results objRs = null;

			SQLString ssSQL = new SQLString();
			ssSQL.Append("SELECT * FROM SHDocumentQueue WHERE DocumentQueueID = [@QueueID]");
			ssSQL.addInt("@QueueID", iQueueID);

			// If no row matches, the properties keep their previous values; the results are closed
			// either way.
			if (Connection.ExecuteSQLStringWithRs(ssSQL, out objRs)) {
				TypeID = (byte)objRs.FieldValueForceInt("TypeID");
				Reference = objRs.FieldValueString("Reference");
				DocumentID = objRs.NZFieldValueInt("DocumentID");
				ContactID = objRs.NZFieldValueInt("ContactID");
				DocSendMethodID = (byte)objRs.FieldValueForceInt("DocSendMethodID");
				Address = objRs.FieldValueString("Address");
				CustomerID = objRs.NZFieldValueInt("CustomerID");
				VendorID = objRs.NZFieldValueInt("VendorID");
				ExportModuleID = objRs.NZFieldValueInt("ExportModuleID");
				BranchID = objRs.FieldValueInt("BranchID");
			}

			Connection.CloseResults(objRs);
		}

		/// <summary>
		/// This function will copy a document record from the SHDocumentQueueHistory table back
		/// into the queue and update the document record.
		/// </summary>
		public bool ReQueueFromHistory(int HistoryID)
		{
			bool bResult = false;
			Results objRs = null;
			SQLString objSQL = null;

			objSQL = new SQLString();
			objSQL.Append("SELECT * FROM SHDocumentQueueHistory WHERE DocumentQueueHistoryID = [@HistoryID]");
			objSQL.addInt("@HistoryID", HistoryID);

			// Copies the history row into the properties, then queues it as already approved, so
			// the branch auto-approve setting plays no part.
			if (Connection.ExecuteSQLStringWithRs(objSQL, out objRs))
			{
				TypeID = (byte)objRs.FieldValueForceInt("TypeID");
				Reference = objRs.FieldValueString("Reference");
				DocumentID = objRs.NZFieldValueInt("DocumentID");
				ContactID = objRs.NZFieldValueInt("ContactID");
				DocSendMethodID = (byte)objRs.FieldValueForceInt("DocSendMethodID");
				Address = objRs.FieldValueString("Address");
				CustomerID = objRs.NZFieldValueInt("CustomerID");
				VendorID = objRs.NZFieldValueInt("VendorID");
				ExportModuleID = objRs.NZFieldValueInt("ExportModuleID");
				BranchID = objRs.FieldValueInt("BranchID");

				QueueDocument(true);
				UpdateDocumentRecord(2, DocSendMethodID);
			}
			else
			{
				bResult = false;
			}

			Connection.CloseResults(objRs);
			objRs = null; objSQL = null;

			return bResult;
		}

		/// <summary>
		///	This function will approve an existing queued document.
		/// </summary>
		public bool ApproveDocument(int QueueID, bool Approve) {
			SQLStatement objDQ = null;

			objDQ = new SQLStatement();
			objDQ.Reset("SHDocumentQueue");
			objDQ.addBool("Approved", Approve);
			objDQ.Where.Append("DocumentQueueID = [@QueueID]");
			objDQ.Where.addInt("@QueueID", QueueID);

			// Writes only the Approved flag, with no transaction and no change to the source
			// document.
			Connection.ExecuteStatement(objDQ, SQLStatement.StatementType.UPDATE, false);
			objDQ = null;

			return false;
		}

		public bool ApproveDocument(int QueueID) {
			return ApproveDocument(QueueID, true);
		}

		/// <summary>
		/// This function will approve a batch of docs in the queue based on an extra "where clause" thrown in by the UI
		/// </summary>
		public bool ApproveDocumentBatch(string strWhere, bool Approve, int nMode) {
			SQLString objSQL = new SQLString();
			objSQL.Reset();
			// nMode 1 joins through v_SHDocQueueCustomer and any other value through
			// v_SHDocQueueVendor. strWhere is appended verbatim after the join, so it must be
			// complete SQL and may refer to the aliases dq and dq1.
			objSQL.Append("UPDATE dq1 SET Approved = [@Approved] FROM SHDocumentQueue dq1 INNER JOIN [@v_SHDocQueue] dq ON dq.DocumentQueueID = dq1.DocumentQueueID ");
			objSQL.Append(strWhere);
			objSQL.addBool("@Approved", Approve);
			if (nMode == 1)
				objSQL.addPreparedString("@v_SHDocQueue", "v_SHDocQueueCustomer");
			else
				objSQL.addPreparedString("@v_SHDocQueue", "v_SHDocQueueVendor");

			Connection.ExecuteSQLString(objSQL);
			objSQL = null;
			return false;
		}

		/// <summary>
		/// Copies the queue row into SHDocumentQueueHistory with the current user and server time
		/// as creator and date, then deletes it through RemoveFromQueue, all under the
		/// DQ_MoveToHistory transaction. True is returned only after the commit has run; an
		/// exception propagates after the rollback.
		/// </summary>
		public bool MoveToHistory(int QueueID)
		{
			bool bResult = false;
			bool bStarted = false;

			try {
				Connection.BeginTrans("DQ_MoveToHistory", ref bStarted);

				SQLString objSQL = null;
				objSQL = new SQLString();
				objSQL.Reset();
				// Approved and Error are not among the copied columns.
				objSQL.Append("INSERT INTO SHDocumentQueueHistory (TypeID, Reference, DocumentID, ContactID, DocSendMethodID, Address, CustomerID, VendorID, ExportModuleID, BranchID, CreatorID, CreateDate) SELECT TypeID, Reference, DocumentID, ContactID, DocSendMethodID, Address, CustomerID, VendorID, ExportModuleID, BranchID, [@CreatorID], [@CreateDate] FROM SHDocumentQueue WHERE DocumentQueueID = [@QueueID] ");
				objSQL.addString("@CreatorID", Common.AppUserName);
				objSQL.addPreparedString("@CreateDate", "GETDATE()");
				objSQL.addInt("@QueueID", QueueID);

				Connection.ExecuteSQLString(objSQL);
				objSQL = null;

				// RemoveFromQueue opens its own named transaction while this one is active, and
				// also sets the source document back to send status 1.
				RemoveFromQueue(QueueID);

				Connection.CommitTrans("DQ_MoveToHistory", ref bStarted);
				bResult = true;
			}
			finally {
				if (bStarted) {
					Connection.RollbackTrans("DQ_MoveToHistory", bStarted);
				}
			}
			return bResult;
		}

		/// <summary>
		/// This function will update an existing queued document with an error.
		/// </summary>
		public bool PostError(int QueueID, string strError)	{
			SQLStatement objDQ = null;

			objDQ = new SQLStatement();
			objDQ.Reset("SHDocumentQueue");
			// Only the first 255 characters of the message are stored.
			objDQ.addString("Error", StringUtils.Left(strError, 255));
			objDQ.Where.Append("DocumentQueueID = [@QueueID]");
			objDQ.Where.addInt("@QueueID", QueueID);

			Connection.ExecuteStatement(objDQ, SQLStatement.StatementType.UPDATE, false);
			objDQ = null;

			return false;
		}

		/// <summary>
		/// This function fits into no category specifically.
		/// </summary>
		/// <remarks>
		/// Previously in ScShare: CoSHDocumentQueuer.UpdateDocumentRecord
		/// </remarks>
		private void UpdateDocumentRecord(int iSendStatusID, int iSendMethodID) {
			SQLStatement objSQLst = new SQLStatement();
			string strTable = "";
			string strID = "";

			// Only TypeID 9 maps to a table (POOrders keyed by POID); for every other type the
			// method returns without writing anything.
			switch (TypeID) {
				case 9: // purchase order
					strTable = "POOrders";
					strID = "POID";
					break;
				default:
					return;
			}

			objSQLst.Reset(strTable);
			objSQLst.addInt("SendStatusID", iSendStatusID);
			// A positive method ID also records the method and locks the document; RemoveFromQueue
			// passes 0, so the lock is left untouched.
			if (iSendMethodID > 0) {
				objSQLst.addInt("SendMethodID", iSendMethodID);
				objSQLst.addBool("Locked", true);
			}
			objSQLst.addString("UpdatorID", Common.AppUserName);
			objSQLst.addPreparedString("LastUpdate", "GETDATE()");
			objSQLst.Where.Append(strID + " = [@ID]");
			// DocumentID comes from this object's state, not from a parameter.
			objSQLst.Where.addInt("@ID", DocumentID);

			Connection.ExecuteStatement(objSQLst, SQLStatement.StatementType.UPDATE, false);
		}
	}
}
