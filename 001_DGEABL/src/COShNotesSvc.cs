#region

using System;

using DG.DB;
using DG.DB.Utils;
using DG.Common.Utils.Encryption;
using DG.Environment;

#endregion

namespace DG.EA.BL {
    /// <summary>
    /// A class that is used to save notes
    /// </summary>
    public class CoShNotesSvc {
        
        /// <summary>
        /// These three fields hold the table naming for the current save. Every public save method
        /// sets all three before calling NoteSave or RemarkSave, and those methods read them rather
        /// than taking parameters.
        /// </summary>
        private string sNotesModule;
        private string sNotesModuleWithS;
        private string sPKField;


        #region Public Methods
        /// <summary>
        /// Saves a note for ARInvoice.
        /// </summary>
        /// <param name="note">The info for the CoShNote object.</param>
        /// <param name="iRecordID">The InvoiceID to save the note under.</param>
        /// <returns>The NoteID saved.</returns>
        public int SaveNoteForARInvoice(CoShNote note, int iRecordID) {

            // With IDNull as the additional ID, only the one parent row named by iRecordID is
            // linked and updated.
            return this.SaveNoteForARInvoice(note, iRecordID, DG.DB.Utils.Basic.IDNull);
        }
        public int SaveNoteForARInvoice(CoShNote note,int iRecordID, int iAdditionalRecordID) {
            
            this.sNotesModule = "ARInvoice";
            this.sNotesModuleWithS = "ARInvoices";
            this.sPKField = "InvoiceID";

            // isRemark picks the path. Notes get their own rows in the module's Notes tables,
            // while remarks are appended to the parent row's Remarks column.
            if (!note.isRemark)
                return this.NoteSave(note, iRecordID, iAdditionalRecordID);
            else
                return this.RemarkSave(note, iRecordID, iAdditionalRecordID);
        }
        /// <summary>
        /// Saves a note for SCContractInvoice.
        /// </summary>
        /// <param name="note">The info for the CoShNote object.</param>
        /// <param name="iRecordID">The InvoiceID to save the note under.</param>
        /// <returns>The NoteID saved.</returns>
        public int SaveNoteForSCContractInvoice(CoShNote note, int iRecordID) {

            return this.SaveNoteForSCContractInvoice(note, iRecordID, DG.DB.Utils.Basic.IDNull);
        }

        // Bug #3888, for selected contracts add contract notes to new invoice
        public int SaveNoteForSCContractInvoice(CoShNote note, int iRecordID, int iAdditionalRecordID) {
            
            // Contract invoice notes use the ARInvoice tables, so iRecordID must be an InvoiceID.
            this.sNotesModule = "ARInvoice";
            this.sNotesModuleWithS = "ARInvoices";
            this.sPKField = "InvoiceID";

            if (!note.isRemark)
                return this.NoteSave(note, iRecordID, iAdditionalRecordID);
            else
                return this.RemarkSave(note, iRecordID, iAdditionalRecordID);
        }

        /// <summary>
        /// Saves a note for SCServiceInvoice.
        /// </summary>
        /// <param name="note">The info for the CoShNote object.</param>
        /// <param name="iRecordID">The SCServiceInvoiceID to save the note under.</param>
        /// <returns>The NoteID saved.</returns>
        public int SaveNoteForSCServiceInvoice(CoShNote note, int iRecordID) {

            return this.SaveNoteForSCServiceInvoice(note, iRecordID, DG.DB.Utils.Basic.IDNull);
        }
        public int SaveNoteForSCServiceInvoice(CoShNote note, int iRecordID, int iAdditionalRecordID) {
            
            // Service invoice notes also use the ARInvoice tables keyed by InvoiceID.
            this.sNotesModule = "ARInvoice";
            this.sNotesModuleWithS = "ARInvoices";
            this.sPKField = "InvoiceID";

            if (!note.isRemark)
                return this.NoteSave(note, iRecordID, iAdditionalRecordID);
            else
                return this.RemarkSave(note, iRecordID, iAdditionalRecordID);
        }
   
        /// <summary>
        /// Saves a note for SOFulfill.
        /// </summary>
        /// <param name="note">The info for the CoShNote object.</param>
        /// <param name="iRecordID">The SOFulfillID to save the note under.</param>
        /// <returns>The NoteID saved.</returns>
        public int SaveNoteForSOFulfill(CoShNote note, int iRecordID) {

            return this.SaveNoteForSOFulfill(note, iRecordID, DG.DB.Utils.Basic.IDNull);
        }
        public int SaveNoteForSOFulfill(CoShNote note, int iRecordID, int iAdditionalRecordID) {
            
            this.sNotesModule = "SOFulfill";
            this.sNotesModuleWithS = "SOFulfills";
            this.sPKField = "FulfillID";

            if (!note.isRemark)
                return this.NoteSave(note, iRecordID, iAdditionalRecordID);
            else
                return this.RemarkSave(note, iRecordID, iAdditionalRecordID);
        }
        public int SaveRemarkForSOFulfill(CoShNote note, int iRecordID) {
            

            return this.SaveRemarkForSOFulfill(note, iRecordID, DG.DB.Utils.Basic.IDNull);
        }
        /// <summary>
        /// Despite the method name, this writes to ARInvoices by InvoiceID and always takes the
        /// remark path, whatever note.isRemark says.
        /// </summary>
        public int SaveRemarkForSOFulfill(CoShNote note, int iRecordID, int iAddtionalRecordID) {

            this.sNotesModule = "ARInvoice";
            this.sNotesModuleWithS = "ARInvoices";
            this.sPKField = "InvoiceID";


            return this.RemarkSave(note,iRecordID, iAddtionalRecordID);
        }
        /// <summary>
        /// Saves a note for ARReceipt.
        /// </summary>
        /// <param name="note">The info for the CoShNote object.</param>
        /// <param name="iRecordID">The ReceiptID to save the note under.</param>
        /// <returns>The NoteID saved.</returns>
        public int SaveNoteForARReceipt(CoShNote note, int iRecordID) {

            return this.SaveNoteForARReceipt(note, iRecordID, DG.DB.Utils.Basic.IDNull);
        }
        public int SaveNoteForARReceipt(CoShNote note, int iRecordID, int iAdditionalRecordID) {
            
            this.sNotesModule = "ARReceipt";
            this.sNotesModuleWithS = "ARReceipts";
            this.sPKField = "ReceiptID";

            if (!note.isRemark)
                return this.NoteSave(note, iRecordID, iAdditionalRecordID);
            else
                return this.RemarkSave(note, iRecordID, iAdditionalRecordID);
        }

        /// <summary>
        /// Saves a note for APPayment.
        /// </summary>
        /// <param name="note">The info for the CoShNote object.</param>
        /// <param name="iRecordID">The PaymentID to save the note under.</param>
        /// <returns>The NoteID saved.</returns>
        public int SaveNoteForAPPayment(CoShNote note, int iRecordID) {

            return this.SaveNoteForAPPayment(note, iRecordID, DG.DB.Utils.Basic.IDNull);
        }
        public int SaveNoteForAPPayment(CoShNote note, int iRecordID, int iAdditionalRecordID) {
            
            this.sNotesModule = "APPayment";
            this.sNotesModuleWithS = "APPayments";
            this.sPKField = "PaymentID";

            if (!note.isRemark)
                return this.NoteSave(note, iRecordID, iAdditionalRecordID);
            else
                return this.RemarkSave(note, iRecordID, iAdditionalRecordID);
        }

        /// <summary>
        /// Saves a note for APVoucher.
        /// </summary>
        /// <param name="note">The info for the CoShNote object.</param>
        /// <param name="iRecordID">The VoucherID to save the note under.</param>
        /// <returns>The NoteID saved.</returns>
        public int SaveNoteForAPVoucher(CoShNote note, int iRecordID) {

            return this.SaveNoteForAPVoucher(note, iRecordID, DG.DB.Utils.Basic.IDNull);
        }
        public int SaveNoteForAPVoucher(CoShNote note, int iRecordID, int iAdditionalRecordID) {
            
            this.sNotesModule = "APVoucher";
            this.sNotesModuleWithS = "APVouchers";
            this.sPKField = "VoucherID";

            if (!note.isRemark)
                return this.NoteSave(note, iRecordID, iAdditionalRecordID);
            else
                return this.RemarkSave(note, iRecordID, iAdditionalRecordID);
        }

        /// <summary>
        /// Table names are built from these strings, e.g. "APVoucher" gives APVoucherNotes and
        /// APVoucherNoteDetails. sNotesModS names the parent table and sPKF its key column. This
        /// overload always saves a note, never a remark, and links a single parent.
        /// </summary>
        public int SaveNoteWithModule(CoShNote note, int iRecordID, string sNotesMod, string sNotesModS, string sPKF) {
            this.sNotesModule = sNotesMod;
            this.sNotesModuleWithS = sNotesModS;
            this.sPKField = sPKF;

            return this.NoteSave(note, iRecordID, DG.DB.Utils.Basic.IDNull);
        }

        #endregion
        /// <summary>
        /// Saves notes for the current module.
        /// </summary>
        /// <remarks>Used by the public methods.</remarks>
        /// <param name="note">The info for the CoShNote object.</param>
        /// <param name="iRecordID">The ID to save the note under.</param>
        /// <returns>The NoteID saved.</returns>
        private int NoteSave(CoShNote note, int iRecordID, int iAdditionalRecordID) {
            CoSHNoteType oNoteType = new CoSHNoteType();
            string sNoteToSave = "";
            // Lowercased only for the "admin" and SelectedUsers checks, so SelectedUsers keys must
            // be lowercase to match.
            string sUsername = DG.Environment.Common.AppUserName.ToLower();


            oNoteType.Load(note.NType);
            if (oNoteType.IsEncrypted)
            {
                // Bug #3997 and #3988
                // Add key to encrypt/decrypt based on user's username
                DG.Common.Utils.Encryption.RijndaelHelper rHelper =
                    new DG.Common.Utils.Encryption.RijndaelHelper(DG.Environment.Common.AppUserName);

                // The helper is built from AppUserName as it stands, not lowercased, so reading
                // the text back depends on that same name.
                sNoteToSave = rHelper.Encrypt(note.Note);
            }
            else
                sNoteToSave = note.Note;

            // Unencrypted types are always saved. Encrypted types are saved only for all-users
            // types, the admin user, or listed users. Anyone else gets IDNull and nothing is
            // written.
            if (!oNoteType.IsEncrypted ||
                oNoteType.PermitAllUsers ||
                sUsername.Equals("admin") ||   // Bug #4089
                oNoteType.SelectedUsers.ContainsKey(sUsername))
            {
                SQLStatement oStmt = null;

                oStmt = new SQLStatement();

                // A note without an ID gets a new header row, linked to its parents. A note that
                // already has an ID only gains another detail row, and its parent links are left
                // as they are.
                if (note.NoteID == Basic.IDNull) {
                    if (note.NoteID == Basic.IDNull)
                        oStmt.Reset(this.sNotesModule + "Notes");

                    // The header row keeps an empty Note. The text, encrypted or not, lives only
                    // in NoteDetails.
                    oStmt.addString("Note", "");
                    oStmt.addString("CreatorID", DG.Environment.Common.AppUserName);
                    oStmt.addPreparedString("CreateDate", "GetDate()");
                    oStmt.addString("UpdatorID", DG.Environment.Common.AppUserName);
                    oStmt.addPreparedString("LastUpdate", "GetDate()");

                    // The insert returns the new ID, and it is written back into the caller's
                    // note. Saving the same object again therefore adds a detail row under this
                    // header instead of making a new one.
                    note.NoteID = Connection.ExecuteStatement(oStmt, SQLStatement.StatementType.Insert, true);

                    // With no parent ID, the header is created but linked to nothing.
                    if (iRecordID != Basic.IDNull) {
                        oStmt.Reset(this.sNotesModuleWithS);
                        oStmt.addInt("NoteID", note.NoteID);
                        // Gives "InvoiceID IN (5)" for one record, or "InvoiceID IN (5,9)" when an
                        // additional ID of 9 is given, so both parents share one NoteID.
                        oStmt.Where.Append(this.sPKField + " IN (" + iRecordID.ToString() + (iAdditionalRecordID == Basic.IDNull ? ")" : "," + iAdditionalRecordID.ToString() + ")")); //#3239
                        Connection.ExecuteStatement(oStmt, SQLStatement.StatementType.Update, false);
                    }
                }

                // Each save inserts a new detail row, so earlier text under the same NoteID is
                // kept, not overwritten.
                oStmt.Reset(this.sNotesModule + "NoteDetails");
                oStmt.addInt("NoteID", note.NoteID);
                oStmt.addString("Note", sNoteToSave);
                oStmt.addInt("TypeID", note.NType);
                oStmt.addString("CreatorID", DG.Environment.Common.AppUserName);
                oStmt.addPreparedString("CreateDate", "GetDate()");
                oStmt.addString("UpdatorID", DG.Environment.Common.AppUserName);
                oStmt.addPreparedString("LastUpdate", "GetDate()");
                Connection.ExecuteStatement(oStmt, SQLStatement.StatementType.Insert, false);
                oStmt = null;

                // Runs after the detail insert so the new row is included in the count.
                UpdateParentNoteCount(iRecordID, note.NoteID, this.sNotesModule, this.sNotesModuleWithS, this.sPKField, iAdditionalRecordID); //#3239
                
                return note.NoteID;
            }

            // note.NoteID is left unchanged on this path.
            return Basic.IDNull;
        }

        /// <summary>
        /// Updates the note count for the related module.
        /// </summary>
        /// <param name="iRecordID">The ID to save the note under.</param>
        /// <param name="iNoteID">The ID of the note to save.</param>
        private void UpdateParentNoteCount(int iRecordID, int iNoteID, string sNotesModule, string sNotesModuleWithS, string sPKField, int iAdditionalRecordID) {

            // Need to specify ParentID
            if (iRecordID != Basic.IDNull) {
                // Update NoteCount of parent record.
                int iNoteCount = Connection.GetSingleDBValueNZInt(@"
SELECT COUNT(*)
FROM " + sNotesModule + @"NoteDetails
WHERE TypeID NOT IN (1,2)
    AND NoteID = " + iNoteID.ToString());

                // The count covers only this note's detail rows whose TypeID is not 1 or 2. For
                // example, details typed 1, 5 and 7 give 2. The same count is written to every
                // parent row in the IN list.
                SQLStatement oStmt = new SQLStatement(sNotesModuleWithS);
                oStmt.addInt("NoteCount", iNoteCount);
                oStmt.Where.Append(sPKField + " IN (" + iRecordID.ToString() + (iAdditionalRecordID == Basic.IDNull ? ")" : "," + iAdditionalRecordID.ToString() + ")"));
                Connection.ExecuteStatement(oStmt, SQLStatement.StatementType.Update);
            }
        }
        /// <summary>
        /// Saves remarks for the current module.
        /// </summary>
        /// <param name="note">The info for the CoShNote object.</param>
        /// <param name="iRecordID">The ID to save the note under.</param>
        /// <returns>The NoteID saved.</returns>
        private int RemarkSave(CoShNote note, int iRecordID, int iAdditionalRecordID) {
            bool bTrans = false;
            try {
                SQLStatement oStmt = null;

                // All remark updates share one transaction. bTrans is passed by ref so the commit
                // or rollback sees the state set by BeginTrans.
                Connection.BeginTrans("UpdateRemarks", ref bTrans);

                // With no parent ID, the transaction commits without any update.
                if (iRecordID != Basic.IDNull) {
                    oStmt = new SQLStatement(this.sNotesModuleWithS);

                    // The text is added after the existing Remarks, with a CR LF between them only
                    // when Remarks already has content. The note is passed through
                    // PrepareStringSQL because it sits inside a quoted SQL literal.
                    oStmt.addPreparedString("Remarks", "Remarks + CASE WHEN LEN(Remarks) > 0 THEN CHAR(13) + CHAR(10) ELSE '' END + '" + Basic.PrepareStringSQL(note.Note) + "'");
                    oStmt.Where.Append(this.sPKField + " IN (" + iRecordID.ToString() + (iAdditionalRecordID == Basic.IDNull ? ")" : "," + iAdditionalRecordID.ToString() + ")")); //#3239
                    Connection.ExecuteStatement(oStmt, SQLStatement.StatementType.Update);
                }

                Connection.CommitTrans("UpdateRemarks", ref bTrans);
                // Remarks create no note rows, so this returns whatever NoteID the caller passed
                // in.
                return note.NoteID;
            }
            catch {
                // Any exception is swallowed after rollback, and the caller sees only IDNull.
                Connection.RollbackTrans("UpdateRemarks", bTrans);
                return Basic.IDNull;
            }
        }
    }
}
