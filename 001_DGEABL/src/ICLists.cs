/*
 * Saves inventory-control records to the database: jobs and their contact links, inventory,
 * expense and equipment codes, categories, makes, models, adjustment codes and physical-inventory
 * lines. Each method opens a transaction through Connection, runs one or more INSERT, UPDATE or
 * DELETE statements, and commits. A boolean passed by reference, together with a finally block,
 * rolls the work back if the method leaves without reaching the commit. New keys come from
 * Core.GetCounter, keyed by table and column name, and the insert methods return that value. Some
 * methods build SQL with SQLStatement objects and others with StringBuilder text; both stamp
 * CreatorID and UpdatorID with Common.AppUserName and the dates with the server's GETDATE().
 */
using System.Linq;
using DG.EA.BL;
using DG.Utils.Obsolete;
using DG.Utils.Obsolete.Conversion;
using DG.DB;
using DG.DB.Utils;
using System.Text;
using DG.Utils;
using Newtonsoft.Json;
using Microsoft.VisualBasic;

namespace DG.EA.BL
{
    using DG.Environment;
    /// <summary>
    /// Static-only class, so it holds no instance state between calls. Every method works only
    /// through Connection's transaction calls and the shared Common.AppUserName, so two calls
    /// affect each other only through the database.
    /// </summary>
    internal class ICLists
    {
        private const string ME_NAME = "ICList";
        ///*****************************************************************
        ///Function:ic_InsertJob
        ///Purpose:Inserts a new job
        ///Arguments:objJob - Job to add
        ///*****************************************************************
        public static int IC_InsertJob(CoICJob objJob)
        {
            // Stays 0 until the job row has been written. There is no catch block, so a failed
            // insert ends in an exception, and the caller never receives the 0.
            int lngID = 0;
            // Passed by reference to BeginTrans and CommitTrans. The finally block calls
            // RollbackTrans only while this flag is still true, whether the try block ends
            // normally or by exception.
            bool blnStatementStart = false;

            try
            {
                // The method name passed here is passed again to CommitTrans and RollbackTrans, so
                // each begin has a matching end under the same label.
                Connection.BeginTrans("IC_InsertJob", ref blnStatementStart);

                // The key is taken before any SQL runs, so the same number can be written as JobID
                // on the job row and on every contact row below. It is also the method's return
                // value.
                int lngCounter = (int)(Core.GetCounter("ICJobs", "JobID"));

                SQLStatement SQLInsertJob = new SQLStatement("ICJobs");
                // JobID is written explicitly from the counter rather than generated by the
                // database, so the counter and the table stay in step only while every job insert
                // goes through this path.
                SQLInsertJob.addInt("JobID", lngCounter);
                SQLInsertJob.addString("JobNumber", objJob.JobNumber);
                SQLInsertJob.addString("Description", objJob.Description);
                SQLInsertJob.addString("PONumber", objJob.PONumber);
                // All five job dates go through addZNDateTime, the same helper IC_UpdateJob uses,
                // so both methods store dates in the same way.
                SQLInsertJob.addZNDateTime("ReqDate", objJob.ReqDate);
                SQLInsertJob.addZNDateTime("EstOpenDate", objJob.EstOpenDate);
                SQLInsertJob.addZNDateTime("EstCloseDate", objJob.EstCloseDate);
                SQLInsertJob.addZNDateTime("OpenDate", objJob.OpenDate);
                SQLInsertJob.addZNDateTime("CloseDate", objJob.CloseDate);
                SQLInsertJob.addInt("CompanyID", objJob.CompanyID);
                SQLInsertJob.addInt("BillToID", objJob.BillToID);
                SQLInsertJob.addBool("Active", objJob.Active);
                // On insert, CreatorID and UpdatorID both get the current application user.
                // IC_UpdateJob later changes only UpdatorID and LastUpdate.
                SQLInsertJob.addString("CreatorID", Common.AppUserName);
                // addPreparedString puts GETDATE() into the SQL as text rather than as a quoted
                // value, so the time comes from the database server, not from the client clock.
                SQLInsertJob.addPreparedString("CreateDate", "GETDATE()");
                SQLInsertJob.addString("UpdatorID", Common.AppUserName);
                SQLInsertJob.addPreparedString("LastUpdate", "GETDATE()");
                Connection.ExecuteStatement(SQLInsertJob, SQLStatement.StatementType.Insert, false);
            
                // Set only after the job row's execute has returned, so lngID holds a real key
                // only once that row exists.
                lngID = lngCounter;

                // Adds one ICJobContacts row per entry in objJob.Contacts, in list order. An empty
                // list adds no link rows, and a ContactID that appears twice in the list is
                // inserted twice.
                for (int x = 0; x < objJob.Contacts.Count; x++)
                {
                    // Reset points the same statement object at the link table for each pass, so
                    // nothing from the job row or from an earlier contact is carried into the next
                    // insert.
                    SQLInsertJob.Reset("ICJobContacts");
                    SQLInsertJob.addInt("JobID", lngCounter);
                    SQLInsertJob.addInt("ContactID", objJob.Contacts[x].ContactID);
                    SQLInsertJob.addString("CreatorID", Common.AppUserName);
                    SQLInsertJob.addPreparedString("CreateDate", "GETDATE()");
                    SQLInsertJob.addString("UpdatorID", Common.AppUserName);
                    SQLInsertJob.addPreparedString("LastUpdate", "GETDATE()");
                    Connection.ExecuteStatement(SQLInsertJob, SQLStatement.StatementType.Insert, false);
                }

               // The commit comes only after every contact row, so the job and all of its links
               // are saved together or, on any failure, rolled back together.
               Connection.CommitTrans("IC_InsertJob", ref blnStatementStart);
            }
            finally
            {
                if (blnStatementStart)
                {
                    // Reached only if the commit above did not run, for example because GetCounter
                    // or one of the inserts threw.
                    Connection.RollbackTrans("IC_InsertJob", blnStatementStart);
                }
            }
            // Returns the counter value taken at the start, which is the new job's JobID.
            return lngID;
        }

        ///*****************************************************************
        ///Procedure:ic_UpdateJob
        ///Purpose:Updates a job
        ///Arguments:objJob - Job to update;
        ///*****************************************************************
        public static void IC_UpdateJob(int lngJobID, CoICJob objJob)
        {
            // Same begin, commit and finally-rollback pattern as IC_InsertJob.
            bool blnStatementStart = false;

            try
            {
                Connection.BeginTrans("IC_UpdateJob", ref blnStatementStart);
          
                // The contact links are replaced rather than merged. Every existing link for the
                // job is deleted first, then the current list is inserted. For example, stored
                // contacts 5 and 7 and a new list of 7 and 9 give a delete of both rows and fresh
                // inserts for 7 and 9, so contact 7 also gets a new CreateDate.
                SQLStatement SQLInsertJob = new SQLStatement("ICJobContacts");
                SQLInsertJob.Where.Append("JobID = [@JobID]");
                SQLInsertJob.Where.addID("@JobID", lngJobID);
                // This delete runs inside the transaction, so if a later step fails, the old links
                // are restored when the transaction rolls back.
                Connection.ExecuteStatement(SQLInsertJob, SQLStatement.StatementType.Delete);

                // The same statement object is reused for the job row update. Only updatable
                // fields and the Updator audit fields are set, so CreatorID and CreateDate keep
                // their original values.
                SQLInsertJob.Reset("ICJobs");
                SQLInsertJob.addString("JobNumber", objJob.JobNumber);
                SQLInsertJob.addString("Description", objJob.Description);
                SQLInsertJob.addString("PONumber", objJob.PONumber);
                SQLInsertJob.addZNDateTime("ReqDate", objJob.ReqDate);
                SQLInsertJob.addZNDateTime("EstOpenDate", objJob.EstOpenDate);
                SQLInsertJob.addZNDateTime("EstCloseDate", objJob.EstCloseDate);
                SQLInsertJob.addZNDateTime("OpenDate", objJob.OpenDate);
                SQLInsertJob.addZNDateTime("CloseDate", objJob.CloseDate);
                SQLInsertJob.addInt("CompanyID", objJob.CompanyID);
                SQLInsertJob.addInt("BillToID", objJob.BillToID);
                SQLInsertJob.addBool("Active", objJob.Active);
                SQLInsertJob.addString("UpdatorID", Common.AppUserName);
                SQLInsertJob.addPreparedString("LastUpdate", "GETDATE()");
                
                // The key comes from the lngJobID argument, not from objJob, so the caller decides
                // which row is overwritten with objJob's values.
                SQLInsertJob.Where.Append("JobID = [@JobID]");
                SQLInsertJob.Where.addID("@JobID", lngJobID);
                // The code does not check how many rows the update changed. A JobID that does not
                // exist updates nothing and raises no error here, and the contact inserts below
                // still run.
                Connection.ExecuteStatement(SQLInsertJob, SQLStatement.StatementType.Update);

                // Link rows are written under lngJobID, the same key used in the WHERE clauses
                // above, so they belong to the row just updated.
                for (int x = 0; x < objJob.Contacts.Count; x++)
                {
                    SQLInsertJob.Reset("ICJobContacts");
                    SQLInsertJob.addInt("JobID", lngJobID);
                    SQLInsertJob.addInt("ContactID", objJob.Contacts[x].ContactID);
                    SQLInsertJob.addString("CreatorID", Common.AppUserName);
                    SQLInsertJob.addPreparedString("CreateDate", "GETDATE()");
                    SQLInsertJob.addString("UpdatorID", Common.AppUserName);
                    SQLInsertJob.addPreparedString("LastUpdate", "GETDATE()");
                    Connection.ExecuteStatement(SQLInsertJob, SQLStatement.StatementType.Insert, false);
                }

                // The delete, the update and the new links are all committed together.
                Connection.CommitTrans("IC_UpdateJob", ref blnStatementStart);
            }
            finally
            {
                if (blnStatementStart)
                {
                    Connection.RollbackTrans("IC_UpdateJob", blnStatementStart);
                }
            }
        }

        ///*****************************************************************
        ///Function:IC_InsertInventoryCode
        ///Purpose:Inserts a new InventoryCode
        ///Arguments:IC - Inventory Code to add
        ///*****************************************************************
        public static int IC_InsertInventoryCode(CoICInventoryCode IC)
        {
            bool blnStatementStart = false;

            try
            {
                // The transaction is opened before the counter is taken, so reading the counter
                // and the insert fall inside the same transaction.
                Connection.BeginTrans("IC_InsertInventoryCode", ref blnStatementStart);

                int lngCounter = (int)(Core.GetCounter("ICInventoryCodes", "InventoryCodeID"));

                // Built as plain SQL text. The column list and the VALUES list must stay in the
                // same order and have the same count, 11 each, because values are matched to
                // columns by position.
                StringBuilder strSQL = new StringBuilder();
                strSQL.Append("INSERT INTO ICInventoryCodes (InventoryCodeID, InventoryCode, Description, InventoryGLID, InventoryDeptID,");
                strSQL.Append(" AdjGLID, Active, CreatorID, UpdatorID, CreateDate, LastUpdate) VALUES (");
                // The counter value goes into the first column, InventoryCodeID, so the new row's
                // key is the number this method returns.
                strSQL.Append(lngCounter.ToString() + ",");
                // Text values are wrapped by Basic.SQLQuotedString before they are appended, and
                // the numbers are written as their ToString form.
                strSQL.Append(Basic.SQLQuotedString(IC.InventoryCode) + ",");
                strSQL.Append(Basic.SQLQuotedString(IC.Description) + ",");
                strSQL.Append(IC.InventoryGLID.ToString() + ",");
                // InventoryDeptID is written through Basic.IDToString, while the two GL IDs on
                // either side use ToString directly.
                strSQL.Append(Basic.IDToString(IC.InventoryDeptID) + ",");
                strSQL.Append(IC.AdjGLID.ToString() + ",");
                // Booleans are written as -1 for true and 0 for false, and every Active or flag
                // column in this class follows that rule.
                strSQL.Append((IC.Active ? -1 : 0).ToString() + ",");
                strSQL.Append(Basic.SQLQuotedString(Common.AppUserName) + ",");
                strSQL.Append(Basic.SQLQuotedString(Common.AppUserName) + ",");
                // The two getdate() calls fill CreateDate and LastUpdate, the last two columns in
                // the list, and the closing parenthesis ends the VALUES list.
                strSQL.Append("getdate(),");
                strSQL.Append("getdate()); ");
                Connection.Execute(strSQL.ToString());

                // The commit comes before the return. The finally block still runs after the
                // return, but the rollback only fires when the commit was not reached.
                Connection.CommitTrans("IC_InsertInventoryCode", ref blnStatementStart);

                // Returns the counter used as InventoryCodeID for the new row.
                return lngCounter;
            }
            finally
            {
                if (blnStatementStart)
                {
                    Connection.RollbackTrans("IC_InsertInventoryCode", blnStatementStart);
                }
            }
        }

        ///*****************************************************************
        ///Procedure:IC_UpdateInventoryCode
        ///Purpose:Updates an Inventory Code
        ///Arguments:IC - Inventory Code to update;
        ///*****************************************************************
        public static void IC_UpdateInventoryCode(int lInventoryCodeID, CoICInventoryCode IC)
        {
            bool blnStatementStart = false;

            try
            {
                Connection.BeginTrans("IC_UpdateInventoryCode", ref blnStatementStart);

                // The SET list overwrites every editable column from IC, so a caller must pass a
                // fully filled object, not only the fields it wants to change.
                StringBuilder strSQL = new StringBuilder();
                strSQL.Append("UPDATE ICInventoryCodes SET ");
                strSQL.Append(" InventoryCode = " + Basic.SQLQuotedString(IC.InventoryCode) + ",");
                strSQL.Append(" Description = " + Basic.SQLQuotedString(IC.Description) + ",");
                strSQL.Append(" InventoryGLID = " + IC.InventoryGLID.ToString() + ",");
                // InventoryDeptID goes through Basic.IDToString here as well, so insert and update
                // write this column in the same way.
                strSQL.Append(" InventoryDeptID = " + Basic.IDToString(IC.InventoryDeptID) + ",");
                strSQL.Append(" AdjGLID = " + IC.AdjGLID.ToString() + ",");
                strSQL.Append(" Active = " + (IC.Active ? -1 : 0).ToString() + ",");
                strSQL.Append("UpdatorID = " + Basic.SQLQuotedString(Common.AppUserName) + ",");
                strSQL.Append("LastUpdate = getdate() ");
                // Rows are matched on the numeric ID argument alone. An ID with no matching row
                // changes nothing, and the code does not detect that case.
                strSQL.Append("WHERE InventoryCodeID = " + lInventoryCodeID.ToString() + "; ");
                Connection.Execute(strSQL.ToString());

                Connection.CommitTrans("IC_UpdateInventoryCode", ref blnStatementStart);
            }
            finally
            {
                if (blnStatementStart)
                {
                    Connection.RollbackTrans("IC_UpdateInventoryCode", blnStatementStart);
                }
            }
        }

        ///*****************************************************************
        ///Procedure:IC_DeleteInventoryCode
        ///Purpose:Deletes an Inventory Code
        ///Arguments:lInventoryCodeID - InventoryCodeID to delete
        ///*****************************************************************
        public static void IC_DeleteInventoryCode(int lInventoryCodeID)
        {
            bool blnStatementStart = false;

            try
            {
                Connection.BeginTrans("IC_DeleteInventoryCode", ref blnStatementStart);

                // Removes only the ICInventoryCodes row. Nothing else is deleted in this batch.
                string strSQL = "DELETE FROM ICInventoryCodes WHERE InventoryCodeID = " + lInventoryCodeID.ToString() + "; ";
                Connection.Execute(strSQL);

                Connection.CommitTrans("IC_DeleteInventoryCode", ref blnStatementStart);
            }
            finally
            {
                if (blnStatementStart)
                {
                    Connection.RollbackTrans("IC_DeleteInventoryCode", blnStatementStart);
                }
            }
        }

        ///*****************************************************************
        /// Function:	IC_InsertExpenseCode
        ///Purpose:	Inserts a new ExpenseCode
        ///Arguments:	pc - ExpenseCode to add
        /// Returns:	the new ExpenseCodeID
        ///*****************************************************************
        public static int IC_InsertExpenseCode(CoICExpenseCode pc)
        {
            int lngCounter = 0;
            bool blnStatementStart = false;

            try
            {
                // Unlike the other insert methods, the counter is read and the statement is built
                // before BeginTrans, so only the execute below falls inside this method's
                // transaction.
                lngCounter = (int)(Core.GetCounter("ICExpenseCodes", "ExpenseCodeID"));

                // Created empty and then Reset to the table, whereas IC_InsertJob passes the table
                // name to the constructor; both leave the statement pointed at the table.
                SQLStatement SQLInsert = new SQLStatement();
                SQLInsert.Reset("ICExpenseCodes");
                SQLInsert.addInt("ExpenseCodeID", lngCounter);
                SQLInsert.addString("ExpenseCode", pc.ExpenseCode);
                SQLInsert.addString("Description", pc.Description);
                SQLInsert.addInt("ExpenseGLID", pc.ExpenseGLID);
                // ExpenseDeptID goes through addZNInt, while ExpenseGLID above uses addInt, so the
                // two IDs are passed to the statement by different helpers.
                SQLInsert.addZNInt("ExpenseDeptID", pc.ExpenseDeptID);
                SQLInsert.addBool("Active", pc.Active);
                SQLInsert.addString("UpdatorID", Common.AppUserName);
                SQLInsert.addString("CreatorID", Common.AppUserName);
                SQLInsert.addPreparedString("CreateDate", "GETDATE()");
                SQLInsert.addPreparedString("LastUpdate", "GETDATE()");

                // The transaction is opened here, just before the execute, and covers only that
                // one statement.
                Connection.BeginTrans("IC_InsertExpenseCode", ref blnStatementStart);
                Connection.ExecuteStatement(SQLInsert, SQLStatement.StatementType.Insert, false);

                SQLInsert = null;
                Connection.CommitTrans("IC_InsertExpenseCode", ref blnStatementStart);
            }
            finally
            {
                if (blnStatementStart)
                {
                    Connection.RollbackTrans("IC_InsertExpenseCode", blnStatementStart);
                }
            }
            // lngCounter was assigned before the transaction began and is returned after the
            // finally block has run.
            return lngCounter;
        }

        ///*****************************************************************
        ///Procedure:IC_UpdateExpenseCode
        ///Purpose:Updates a ExpenseCode
        ///Arguments:pc - ExpenseCode to update;
        ///*****************************************************************
        public static void IC_UpdateExpenseCode(int lExpenseCodeID, CoICExpenseCode pc)
        {
            bool blnStatementStart = false;

            try
            {
                // The statement is built outside the transaction, and only the execute is wrapped
                // by BeginTrans and CommitTrans.
                SQLStatement SQLUpdate = new SQLStatement();
                SQLUpdate.Reset("ICExpenseCodes");
                SQLUpdate.addString("ExpenseCode", pc.ExpenseCode);
                SQLUpdate.addString("Description", pc.Description);
                SQLUpdate.addInt("ExpenseGLID", pc.ExpenseGLID);
                SQLUpdate.addZNInt("ExpenseDeptID", pc.ExpenseDeptID);
                SQLUpdate.addBool("Active", pc.Active);
                SQLUpdate.addString("UpdatorID", Common.AppUserName);
                SQLUpdate.addPreparedString("LastUpdate", "GETDATE()");

                // The key is bound as a parameter through Where.addID, unlike the inventory and
                // equipment updates, which append the number to the SQL text.
                SQLUpdate.Where.Append("ExpenseCodeID = [@ExpenseCodeID]");
                SQLUpdate.Where.addID("@ExpenseCodeID", lExpenseCodeID);
                Connection.BeginTrans("IC_UpdateExpenseCode", ref blnStatementStart);
                // Every editable field is overwritten from pc, so a partially filled object clears
                // the fields it leaves empty.
                Connection.ExecuteStatement(SQLUpdate, SQLStatement.StatementType.Update, false);

                SQLUpdate = null;
                Connection.CommitTrans("IC_UpdateExpenseCode", ref blnStatementStart);
            }
            finally
            {
                if (blnStatementStart)
                {
                    Connection.RollbackTrans("IC_UpdateExpenseCode", blnStatementStart);
                }
            }
        }

        ///*****************************************************************
        /// Function:	IC_DeleteExpenseCode
        ///Purpose:	Deletes a ExpenseCode
        ///Arguments:	lExpenseCodeID - ExpenseCodeID to delete
        /// Returns:	nothing
        ///*****************************************************************
        public static void IC_DeleteExpenseCode(int lExpenseCodeID)
        {
            bool blnStatementStart = false;

            try
            {
                Connection.BeginTrans("IC_DeleteExpenseCode", ref blnStatementStart);

                // Deletes the single ICExpenseCodes row with the given ID. An ID that does not
                // exist deletes nothing, and the code does not report it.
                string strSQL = "DELETE FROM ICExpenseCodes WHERE ExpenseCodeID = " + lExpenseCodeID.ToString() + "; ";
                Connection.Execute(strSQL);

                Connection.CommitTrans("IC_DeleteExpenseCode", ref blnStatementStart);
            }
            finally
            {
                if (blnStatementStart)
                {
                    Connection.RollbackTrans("IC_DeleteExpenseCode", blnStatementStart);
                }
            }
        }

        ///*****************************************************************
        ///Function:IC_DeleteMake
        ///Purpose:Deletes a Make
        ///Arguments:lMakeID - Make ID to delete
        ///*****************************************************************
        public static void IC_DeleteMake(int lMakeID)
        {
            bool blnStatementStart = false;

            try
            {
                Connection.BeginTrans("IC_DeleteMake", ref blnStatementStart);

                // Two DELETE statements are sent in one Execute call, separated by blank lines.
                // The make's custom-property rows are removed before the make row itself, and both
                // deletes fall inside the same transaction.
                string strSQL =
                "DELETE FROM ICMakeCustomProperties WHERE MakeID = " + lMakeID.ToString() + "\r\n\r\n" +
                "DELETE FROM ICMakes WHERE MakeID = " + lMakeID.ToString();
                // If either statement in the batch fails, the commit is skipped and the finally
                // block rolls back both deletes.
                Connection.Execute(strSQL);

                Connection.CommitTrans("IC_DeleteMake", ref blnStatementStart);
            }
            finally
            {
                if (blnStatementStart)
                {
                    Connection.RollbackTrans("IC_DeleteMake", blnStatementStart);
                }
            }
        }

        ///*****************************************************************
        ///Function:IC_DeleteModel
        ///Purpose:Deletes a Model
        ///Arguments:lModelID - Model ID to delete
        ///*****************************************************************
        public static void IC_DeleteModel(int lModelID)
        {
            bool blnStatementStart = false;

            try
            {
                Connection.BeginTrans("IC_DeleteModel", ref blnStatementStart);

                // Same two-step batch as IC_DeleteMake: the model's custom-property rows are
                // deleted first, then the ICModels row, in one call.
                string strSQL =
                "DELETE FROM ICModelCustomProperties WHERE ModelID = " + lModelID.ToString() + "\r\n\r\n" +
                "DELETE FROM ICModels WHERE ModelID = " + lModelID.ToString();
                Connection.Execute(strSQL);

                // The commit happens before the file links are removed, so the link cleanup below
                // runs outside this method's transaction, and the model delete is already
                // committed by the time it starts.
                Connection.CommitTrans("IC_DeleteModel", ref blnStatementStart);

                // Delete All Model File Links

                CoSHDBFiles objSHDBF;
                objSHDBF = new CoSHDBFiles();
                // Asks CoSHDBFiles to remove every file link of type ICMODEL that points at this
                // model ID.
                objSHDBF.DeleteAllFiles(CoSHDBFiles.enmLinkType.ICMODEL, lModelID);
                // Disposed as soon as the links are removed, because the object is only needed for
                // this one call.
                objSHDBF.Dispose();
                objSHDBF = null;
            }
            finally
            {
                if (blnStatementStart)
                {
                    Connection.RollbackTrans("IC_DeleteModel", blnStatementStart);
                }
            }
        }

        ///*****************************************************************
        /// Function:	IC_InsertEquipmentCode
        ///Purpose:	Inserts a new EquipmentCode
        ///Arguments:	ec - EquipmentCode to add
        /// Returns:	the new EquipmentCodeID
        ///*****************************************************************
        public static int IC_InsertEquipmentCode(CoICEquipmentCode ec)
        {
            int lngCounter = 0;
            bool blnStatementStart = false;

            try
            {
                // The transaction is opened before the counter is read, as in
                // IC_InsertInventoryCode and IC_InsertCategory.
                Connection.BeginTrans("IC_InsertEquipmentCode", ref blnStatementStart);

                lngCounter = (int)(Core.GetCounter("ICEquipmentCodes", "EquipmentCodeID"));

                // Eight columns are matched by position to eight values, so adding a column means
                // adding its value at the same place in both lists.
                StringBuilder strSQL = new StringBuilder();
                strSQL.Append("INSERT INTO ICEquipmentCodes (EquipmentCodeID, EquipmentCode, Description,");
                strSQL.Append(" Active, CreatorID, UpdatorID, CreateDate, LastUpdate) VALUES (");
                strSQL.Append(lngCounter.ToString() + ",");
                strSQL.Append(Basic.SQLQuotedString(ec.EquipmentCode) + ",");
                strSQL.Append(Basic.SQLQuotedString(ec.Description) + ",");
                // Active is the only flag column in this table, and it is written with the same -1
                // and 0 encoding as the other tables.
                strSQL.Append((ec.Active ? -1 : 0).ToString() + ",");
                strSQL.Append(Basic.SQLQuotedString(Common.AppUserName) + ",");
                strSQL.Append(Basic.SQLQuotedString(Common.AppUserName) + ",");
                strSQL.Append("getdate(),");
                strSQL.Append("getdate()); ");
                Connection.Execute(strSQL.ToString());

               Connection.CommitTrans("IC_InsertEquipmentCode", ref blnStatementStart);
            }
            finally
            {
                if (blnStatementStart)
                {
                    Connection.RollbackTrans("IC_InsertEquipmentCode", blnStatementStart);
                }
            }
            // Returns the counter written as EquipmentCodeID, after the finally block has run.
            return lngCounter;
        }

        ///*****************************************************************
        ///Procedure:IC_UpdateEquipmentCode
        ///Purpose:Updates a EquipmentCode
        ///Arguments:ec - EquipmentCode to update;
        ///*****************************************************************
        public static void IC_UpdateEquipmentCode(int lEquipmentCodeID, CoICEquipmentCode ec)
        {
            bool blnStatementStart = false;

            try
            {
               Connection.BeginTrans("IC_UpdateEquipmentCode", ref blnStatementStart);

                StringBuilder strSQL = new StringBuilder();
                strSQL.Append("UPDATE ICEquipmentCodes SET ");
                strSQL.Append(" EquipmentCode = " + Basic.SQLQuotedString(ec.EquipmentCode) + ",");
                strSQL.Append(" Description = " + Basic.SQLQuotedString(ec.Description) + ",");
                strSQL.Append(" Active = " + (ec.Active ? -1 : 0).ToString() + ",");
                strSQL.Append("UpdatorID = " + Basic.SQLQuotedString(Common.AppUserName) + ",");
                strSQL.Append("LastUpdate = getdate() ");
                // The WHERE clause uses the numeric ID argument. No rows are matched if it does
                // not exist, and the code does not check for that.
                strSQL.Append("WHERE EquipmentCodeID = " + lEquipmentCodeID.ToString() + "; ");
                Connection.Execute(strSQL.ToString());

                Connection.CommitTrans("IC_UpdateEquipmentCode", ref blnStatementStart);
            }
            finally
            {
                if (blnStatementStart)
                {
                    Connection.RollbackTrans("IC_UpdateEquipmentCode", blnStatementStart);
                }
            }
        }

        ///*****************************************************************
        /// Function:	IC_DeleteEquipmentCode
        ///Purpose:	Deletes a EquipmentCode
        ///Arguments:	lEquipmentCodeID - EquipmentCodeID to delete
        /// Returns:	nothing
        ///*****************************************************************
        public static void IC_DeleteEquipmentCode(int lEquipmentCodeID)
        {
            bool blnStatementStart = false;

            try
            {
                Connection.BeginTrans("IC_DeleteEquipmentCode", ref blnStatementStart);

                // Removes only the ICEquipmentCodes row for this ID, with no related tables
                // deleted in the same batch.
                string strSQL = "DELETE FROM ICEquipmentCodes WHERE EquipmentCodeID = " + lEquipmentCodeID.ToString() + "; ";
                Connection.Execute(strSQL);

                Connection.CommitTrans("IC_DeleteEquipmentCode", ref blnStatementStart);
            }
            finally
            {
                if (blnStatementStart)
                {
                    Connection.RollbackTrans("IC_DeleteEquipmentCode", blnStatementStart);
                }
            }
        }

        ///*****************************************************************
        /// Function:	IC_InsertCategory
        ///Purpose:	Inserts a new Category
        ///Arguments:	ec - Category to add
        /// Returns:	the new CategoryID
        ///*****************************************************************
        public static int IC_InsertCategory(CoICCategory ec)
        {
            bool blnStatementStart = false;

            try
            {
                Connection.BeginTrans("IC_InsertCategory", ref blnStatementStart);

                // The counter is read inside the transaction that was just opened, and it becomes
                // the CategoryID returned below.
                int lngCounter = (int)(Core.GetCounter("ICCategories", "CategoryID"));

                // Ten columns, three of them flag columns: WebEnabled, CustomerPricingEnabled and
                // Active. Each is written by its own ternary, in the same order as the column
                // list.
                StringBuilder strSQL = new StringBuilder();
                strSQL.Append("INSERT INTO ICCategories (CategoryID, Category, Description, WebEnabled, CustomerPricingEnabled, ");
                strSQL.Append(" Active, CreatorID, UpdatorID, CreateDate, LastUpdate) VALUES (");
                strSQL.Append(lngCounter.ToString() + ",");
                strSQL.Append(Basic.SQLQuotedString(ec.Category) + ",");
                strSQL.Append(Basic.SQLQuotedString(ec.Description) + ",");
                strSQL.Append((ec.WebEnabled ? -1 : 0).ToString() + ",");
                strSQL.Append((ec.CustomerPricingEnabled ? -1 : 0).ToString() + ",");
                strSQL.Append((ec.Active ? -1 : 0).ToString() + ",");
                strSQL.Append(Basic.SQLQuotedString(Common.AppUserName) + ",");
                strSQL.Append(Basic.SQLQuotedString(Common.AppUserName) + ",");
                strSQL.Append("getdate(),");
                strSQL.Append("getdate()); ");
                Connection.Execute(strSQL.ToString());

                Connection.CommitTrans("IC_InsertCategory", ref blnStatementStart);

                // Returns from inside the try block, so the finally check runs after the commit
                // has already been made.
                return lngCounter;
            }
            finally
            {
                if (blnStatementStart)
                {
                    Connection.RollbackTrans("IC_InsertCategory", blnStatementStart);
                }
            }
        }

        ///*****************************************************************
        ///Procedure:IC_UpdateCategory
        ///Purpose:Updates a Category
        ///Arguments:ec - Category to update;
        ///*****************************************************************
        public static void IC_UpdateCategory(int lCategoryID, CoICCategory ec)
        {
            bool blnStatementStart = false;

            try
            {
                Connection.BeginTrans("IC_UpdateCategory", ref blnStatementStart);

                // Rewrites every editable column, including both extra flags, so a category loaded
                // without its flag values would have those flags set to 0.
                StringBuilder strSQL = new StringBuilder();
                strSQL.Append("UPDATE ICCategories SET ");
                strSQL.Append(" Category = " + Basic.SQLQuotedString(ec.Category) + ",");
                strSQL.Append(" Description = " + Basic.SQLQuotedString(ec.Description) + ",");
                strSQL.Append(" WebEnabled = " + (ec.WebEnabled ? -1 : 0).ToString() + ",");
                strSQL.Append(" CustomerPricingEnabled = " + (ec.CustomerPricingEnabled ? -1 : 0).ToString() + ",");
                strSQL.Append(" Active = " + (ec.Active ? -1 : 0).ToString() + ",");
                strSQL.Append("UpdatorID = " + Basic.SQLQuotedString(Common.AppUserName) + ",");
                strSQL.Append("LastUpdate = getdate() ");
                // The row is matched on the lCategoryID argument, not on any ID held in ec.
                strSQL.Append("WHERE CategoryID = " + lCategoryID.ToString() + "; ");
                Connection.Execute(strSQL.ToString());

               Connection.CommitTrans("IC_UpdateCategory", ref blnStatementStart);
            }
            finally
            {
                if (blnStatementStart)
                {
                    Connection.RollbackTrans("IC_UpdateCategory", blnStatementStart);
                }
            }
        }

        ///*****************************************************************
        /// Function:	IC_DeleteCategory
        ///Purpose:	Deletes a Category
        ///Arguments:	lCategoryID - CategoryID to delete
        /// Returns:	nothing
        ///*****************************************************************
        public static void IC_DeleteCategory(int lCategoryID)
        {
            bool blnStatementStart = false;

            try
            {
                Connection.BeginTrans("IC_DeleteCategory", ref blnStatementStart);

                // Deletes only the ICCategories row, with no related tables removed in the same
                // batch.
                string strSQL = "DELETE FROM ICCategories WHERE CategoryID = " + lCategoryID.ToString() + "; ";
                Connection.Execute(strSQL);

                Connection.CommitTrans("IC_DeleteCategory", ref blnStatementStart);
            }
            finally
            {
                if (blnStatementStart)
                {
                    Connection.RollbackTrans("IC_DeleteCategory", blnStatementStart);
                }
            }
        }

        ///*****************************************************************
        /// Function:	IC_DeleteAdjustmentCode
        ///Purpose:	Deletes a AdjustmentCode
        ///Arguments:	lAdjustmentCodeID - AdjustmentCodeID to delete
        /// Returns:	nothing
        ///*****************************************************************
        public static void IC_DeleteAdjustmentCode(int lAdjustmentCodeID)
        {
            bool blnStatementStart = false;

            try
            {
                Connection.BeginTrans("IC_DeleteAdjustmentCode", ref blnStatementStart);

                // Removes one ICAdjustmentCodes row by its numeric ID, inside its own transaction.
                string strSQL = "DELETE FROM ICAdjustmentCodes WHERE AdjustmentCodeID = " + lAdjustmentCodeID.ToString() + "; ";
                Connection.Execute(strSQL);

                Connection.CommitTrans("IC_DeleteAdjustmentCode", ref blnStatementStart);
            }
            finally
            {
                if (blnStatementStart)
                {
                    Connection.RollbackTrans("IC_DeleteAdjustmentCode", blnStatementStart);
                }
            }
        }

        ///*****************************************************************
        ///Procedure:IC_UpdatePhysInv
        ///Purpose:Updates a Physical Inventory
        ///Arguments:pi - PhysInv to update;
        ///*****************************************************************
        public static void IC_UpdatePhysInv(int lTag, CoICPhysInv pi)
        {
            bool blnStatementStart = false;

            try
            {
                Connection.BeginTrans("IC_UpdatePhysInv", ref blnStatementStart);

                // A physical-inventory row is identified by the pair PhysicalInventoryNo and
                // DetailID, both taken from pi. The lTag argument plays no part in the statement.
                StringBuilder strSQL = new StringBuilder();
                strSQL.Append("UPDATE ICPhysicalInventory SET ");
                // QuantityCounted passes through ConvertNull.Zn and then AuSQL.Au_ExpNumber,
                // instead of the plain ToString used for numbers elsewhere in this class.
                strSQL.Append(" QuantityCounted = " + AuSQL.Au_ExpNumber(ConvertNull.Zn(pi.QuantityCounted)) + ",");
                strSQL.Append(" InventoriedBy = " + Basic.SQLQuotedString(pi.InventoriedBy) + ",");
                // Posted is written as a quoted string, not with the -1 and 0 encoding used for
                // the flag columns in the other tables.
                strSQL.Append(" Posted = " + Basic.SQLQuotedString(pi.Posted) + ",");
                strSQL.Append("UpdatorID = " + Basic.SQLQuotedString(Common.AppUserName) + ",");
                strSQL.Append("LastUpdate = getdate() ");
                // The inventory number is quoted as text, while DetailID is appended as a number.
                // Both must match for the row to be updated.
                strSQL.Append("WHERE PhysicalInventoryNo = " + Basic.SQLQuotedString(pi.PhysicalInventoryNo) + " ");
                strSQL.Append("AND DetailID = " + pi.DetailID.ToString());
                // Only the counted quantity, the counter's name, Posted and the Updator audit
                // fields change. CreatorID and CreateDate keep their existing values.
                Connection.Execute(strSQL.ToString());

                Connection.CommitTrans("IC_UpdatePhysInv", ref blnStatementStart);
            }
            finally
            {
                if (blnStatementStart)
                {
                    Connection.RollbackTrans("IC_UpdatePhysInv", blnStatementStart);
                }
            }
        }

    }
}
