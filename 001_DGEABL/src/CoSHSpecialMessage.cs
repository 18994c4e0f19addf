/*
 * Models one special message attached to a customer, equipment item, sales order or purchase
 * order, and moves it to and from the matching message table. One shared module code, set through
 * the four boolean kind properties, decides which table and foreign-key column every query uses.
 * Load fills the object from a stored row, GetMessageString formats it for display, and Save
 * writes it back. Setting Delete to true queues a DELETE and blanks the fields but keeps the
 * module code, so a later Save can still run the queued statement. Callers must set Dirty
 * themselves, since no setter here does.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using DG.Utils;

namespace DG.EA.BL
{
    [ProgId("CoSHSpecialMessage_NET.CoSHSpecialMessage")]
    public class CoSHSpecialMessage
    {
        private string _sSubject = string.Empty;
        private string _sMessage = string.Empty;
        /// <summary>
        /// DateNull marks "no date"; GetMessageString and GetCreateDate compare against it rather
        /// than against default(DateTime).
        /// </summary>
        private DateTime _dExpDate = DG.DB.Utils.Basic.DateNull;
        private string _sCreatorID = string.Empty;
        private DateTime _dCreateDate = DG.DB.Utils.Basic.DateNull;
        /// <summary>
        /// Collects one DELETE line per deletion request, each ending in a line break; Save
        /// executes the whole text in one call.
        /// </summary>
        private string _sDeleteSQL = string.Empty;

        private const string ME_NAME = "CoSHSpecialMessage";
        /// <summary>
        /// Placeholders that the Delete setter and Load replace with a real table or column name by
        /// string Replace.
        /// </summary>
        private const string TABLE_NAME = "%Table_Name%";
        private const string SOURCE_TABLE = "%Source_Table%";
        private const string SOURCE_FIELD = "%Source_Field%";

        private const string CUST_MES_TBL = "ARCustomerMessages";
        private const string EQUP_MES_TBL = "SCEquipmentMessages";
        private const string SO_MES_TBL = "SOOrderMessages";
        private const string PO_MES_TBL = "POOrderMessages";
 
        private int _lMessageID;
        private int _lCustomerID;
        private int _lEquipmentID;
        private int _lSOID;
        private int _lPOID;
        private int _lMessageTypeID;
        private bool _bRecurring;
        private bool _bMarkedRead;
        private bool _bDirty;
        /// <summary>
        /// Shared by the four kind properties; holds one SpecialMessageModuleFilter value, or 0
        /// after a kind flag was set to false.
        /// </summary>
        private int _iModule;
        private bool _bDelete;
        /// <summary>
        /// Set once this message has gone into a combined text; from then on GetMessageString
        /// returns an empty string, and nothing in this class resets it.
        /// </summary>
        private bool _bAddedToFullMessage;

        public int ID
        {
            get { return _lMessageID; }
            set { _lMessageID = value; }
        }

        public int CustomerID
        {
            get { return _lCustomerID; }
            set { _lCustomerID = value; }
        }

        public int EquipmentID
        {
            get { return _lEquipmentID; }
            set { _lEquipmentID = value; }
        }

        public int SOID
        {
            get { return _lSOID; }
            set { _lSOID = value; }
        }

        public int POID
        {
            get { return _lPOID; }
            set { _lPOID = value; }
        }

        public int MessageTypeID
        {
            get { return _lMessageTypeID; }
            set { _lMessageTypeID = value; }
        }

        public string Subject
        {
            get { return _sSubject; }
            set { _sSubject = value; }
        }

        public string Message
        {
            get { return _sMessage; }
            set { _sMessage = value; }
        }

        public bool Recurring
        {
            get { return _bRecurring; }
            set { _bRecurring = value; }
        }

        public DateTime ExpDate
        {
            get { return _dExpDate; }
            set { _dExpDate = value; }
        }

        public bool MarkedRead
        {
            get { return _bMarkedRead; }
            set { _bMarkedRead = value; }
        }

        public string CreatorID
        {
            get { return _sCreatorID; }
            set { _sCreatorID = value; }
        }

        public DateTime CreateDate
        {
            get { return _dCreateDate; }
            set { _dCreateDate = value; }
        }

        public bool Dirty
        {
            get { return _bDirty; }
            set { _bDirty = value; }
        }

        /// <summary>
        /// Each kind flag reads true only while _iModule holds its own filter value, so setting one
        /// to true overwrites any kind chosen before. Setting any of the four to false writes 0,
        /// which drops whatever kind was selected, not only this one.
        /// </summary>
        public bool CustomerMessage
        {
            get { return _iModule == (int)Globals.SpecialMessageModuleFilter.Customer; }
            set { _iModule = value ? (int)Globals.SpecialMessageModuleFilter.Customer : 0; }
        }

        public bool EquipmentMessage
        {
            get { return _iModule == (int)Globals.SpecialMessageModuleFilter.Equipment; }
            set { _iModule = value ? (int)Globals.SpecialMessageModuleFilter.Equipment : 0; }
        }

        public bool SOMessage
        {
            get { return _iModule == (int)Globals.SpecialMessageModuleFilter.Order; }
            set { _iModule = value ? (int)Globals.SpecialMessageModuleFilter.Order : 0; }
        }

        public bool POMessage
        {
            get { return _iModule == (int)Globals.SpecialMessageModuleFilter.PO; }
            set { _iModule = value ? (int)Globals.SpecialMessageModuleFilter.PO : 0; }
        }

        /// <summary>
        /// On a message never saved (ID 0), true just blanks the fields. On a saved one it appends
        /// a DELETE for its ID and fills in the table from the current kind, e.g. a customer
        /// message with ID 42 queues "DELETE FROM ARCustomerMessages WHERE MessageID = 42". The
        /// Replace runs over the whole queued text, so any placeholder still in it also gets this
        /// kind's table.
        /// </summary>
        public bool Delete
        {
            get { return _bDelete; }
            set
            {
                _bDelete = value;
                if (!value)
                    return;
                if (ID == 0)
                {
                    ClearAll();
                    return;
                }
                _sDeleteSQL += "DELETE FROM " + TABLE_NAME + " WHERE MessageID = " + ID + "\r\n";
                if (CustomerMessage)
                    _sDeleteSQL = _sDeleteSQL.Replace(TABLE_NAME, CUST_MES_TBL);
                else if (EquipmentMessage)
                    _sDeleteSQL = _sDeleteSQL.Replace(TABLE_NAME, EQUP_MES_TBL);
                else if (SOMessage)
                    _sDeleteSQL = _sDeleteSQL.Replace(TABLE_NAME, SO_MES_TBL);
                else if (POMessage)
                    _sDeleteSQL = _sDeleteSQL.Replace(TABLE_NAME, PO_MES_TBL);

                // Blanking Message, Subject and Dirty while _bDelete stays true lets Save pass its
                // early returns and run the queued delete without an insert or update.
                ClearAll();
            }
        }

        /// <summary>
        /// Builds an Entered line, an optional Expired line and a Subject line, followed by the
        /// body. It returns empty when the message was already added to a full message or has no
        /// ID, subject or body. Passing true marks it as added, so every later call returns empty.
        /// </summary>
        public string GetMessageString(bool bAddingToFullmessage)
        {
            string sMessage = string.Empty;
            string sExpDate = string.Empty;

            if (_bAddedToFullMessage)
                return sMessage;

            if (ID > 0 || Message != "" || Subject != "")
            {
                // The Expired line appears only for a recurring message whose expiry date is set
                // and earlier than today.
                if (_bRecurring && _dExpDate != DG.DB.Utils.Basic.DateNull)
                {
                    if (_dExpDate < DateTime.Today.Date)
                        sExpDate = "Expired:      '" + _dExpDate + "'\r\n";
                }
                sMessage = "Entered:     " + GetCreatorID() + "  ---  " + GetCreateDate() + "\r\n" + sExpDate
                    + "Subject:      " + Subject + "\r\n\r\n" + Message + "\r\n\r\n";

                if (bAddingToFullmessage)
                    _bAddedToFullMessage = true;
            }
            else
            {
                sMessage = "";
            }
            return sMessage;
        }

        public string GetMessageString()
        {
            return GetMessageString(false);
        }

        /// <summary>
        /// Unsaved messages have no creator or create date, so these fall back to the current
        /// application user and to the current date and time.
        /// </summary>
        private string GetCreatorID()
        {
            if (CreatorID != "")
                return CreatorID;
            return DG.Environment.Common.AppUserName;
        }

        private string GetCreateDate()
        {
            if (CreateDate != DG.DB.Utils.Basic.DateNull)
                return CreateDate.ToString();

            return DateTime.Today.ToShortDateString() + " " + DateTime.Now.ToLongTimeString();
        }

        /// <summary>
        /// The module code starts at its default of 0 until a kind property or Load sets it.
        /// </summary>
        public CoSHSpecialMessage()
        {
            ClearAll();
        }

        /// <summary>
        /// Returns without database work when there is no text and no delete request, or when
        /// nothing is dirty and no delete is requested. lSourceID becomes the owning record's ID
        /// only when the current kind has none yet. Queued deletes run first, outside the
        /// transaction; then, if Dirty, the row is updated when ID differs from IDNull, or inserted
        /// with ID taken from the insert's return value.
        /// </summary>
        public void Save(int lSourceID)
        {
            string sSQL = string.Empty;
            bool bTransStarted = false;
            try
            {
                if (Message == "" && Subject == "" && Delete == false)
                {
                    return;
                }

                if (Dirty == false && Delete == false)
                {
                    return;
                }

                if (GetSourceID() <= 0)
                {
                    if (CustomerMessage)
                        CustomerID = lSourceID;
                    else if (EquipmentMessage)
                        EquipmentID = lSourceID;
                    else if (SOMessage)
                        SOID = lSourceID;
                    else if (POMessage)
                        POID = lSourceID;
                }

                // Trim removes the line break after the last queued statement.
                if (_sDeleteSQL.Length > 0)
                    DG.DB.Connection.Execute(_sDeleteSQL.Trim());

                DG.DB.SQLStatement oStatement = null;
                if (Dirty)
                {
                    oStatement = new DG.DB.SQLStatement();

                    if (CustomerMessage)
                        oStatement.Reset(CUST_MES_TBL);
                    else if (EquipmentMessage)
                        oStatement.Reset(EQUP_MES_TBL);
                    else if (SOMessage)
                        oStatement.Reset(SO_MES_TBL);
                    else if (POMessage)
                        oStatement.Reset(PO_MES_TBL);

                    oStatement.addZNInt(GetFKField(), GetSourceID());
                    oStatement.addInt("MessageTypeID", MessageTypeID);
                    oStatement.addString("Subject", Subject);
                    oStatement.addString("Message", Message);
                    oStatement.addBool("Recurring", Recurring);
                    oStatement.addZNDate("ExpDate", ExpDate);
                    oStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);

                    // The transaction covers only the insert or update below, not the deletes
                    // above.
                    DG.DB.Connection.BeginTrans("SHSpecialMessage", ref bTransStarted);

                    // An existing row gets LastUpdate from the server clock and is matched by
                    // MessageID; a new row also records the current user as creator.
                    if (ID != DG.DB.Utils.Basic.IDNull)
                    {
                        oStatement.addPreparedString("LastUpdate", "GETDATE()");
                        oStatement.Where.Append("MessageID = [@MessageID]");
                        oStatement.Where.addInt("@MessageID", ID);

                        DG.DB.Connection.ExecuteStatement(oStatement, 
                            DG.DB.SQLStatement.StatementType.UPDATE, false);
                    }
                    else
                    {
                        oStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
                        ID = DG.DB.Connection.ExecuteStatement(oStatement, 
                            DG.DB.SQLStatement.StatementType.INSERT, true);
                    }

                    DG.DB.Connection.CommitTrans("SHSpecialMessage", ref bTransStarted);
                }
            }
            finally
            {
                // If the flag is still true here, for example because ExecuteStatement threw
                // before CommitTrans, the transaction is rolled back.
                if (bTransStarted)
                    DG.DB.Connection.RollbackTrans("SHSpecialMessage", bTransStarted);
            }
        }

        /// <summary>
        /// Chooses the kind from iModule, stores lID as that kind's source ID, then reads an active
        /// row of lMessageTypeID for it. Only the current result row is copied, and when GetResults
        /// returns false the fields keep their earlier values. An iModule outside the four filter
        /// values leaves the kind as it was.
        /// </summary>
        public void Load(int lID, int iModule, int lMessageTypeID)
        {
            DG.DB.Results oRs = null;
            string sSQL = string.Empty;

            switch (iModule)
            {
                case (int)Globals.SpecialMessageModuleFilter.Customer:
                    CustomerID = lID;
                    CustomerMessage = true;
                    break;
                case (int)Globals.SpecialMessageModuleFilter.Equipment:
                    EquipmentID = lID;
                    EquipmentMessage = true;
                    break;
                case (int)Globals.SpecialMessageModuleFilter.Order:
                    SOID = lID;
                    SOMessage = true;
                    break;
                case (int)Globals.SpecialMessageModuleFilter.PO:
                    POID = lID;
                    POMessage = true;
                    break;
            }

            // Example: customer source 7 with type 2 becomes "SELECT * FROM ARCustomerMessages
            // WHERE Active = 1 AND CustomerID = 7 AND MessageTypeID = 2".
            sSQL = "SELECT * FROM " + TABLE_NAME + " WHERE Active = 1 AND "
                + SOURCE_FIELD + " = " + lID + " AND MessageTypeID = " + lMessageTypeID;
            if (CustomerMessage)
            {
                sSQL = sSQL.Replace(TABLE_NAME, CUST_MES_TBL);
                sSQL = sSQL.Replace(SOURCE_FIELD, "CustomerID");
            }
            else if (EquipmentMessage)
            {
                sSQL = sSQL.Replace(TABLE_NAME, EQUP_MES_TBL);
                sSQL = sSQL.Replace(SOURCE_FIELD, "EquipmentID");
            }
            else if (SOMessage)
            {
                sSQL = sSQL.Replace(TABLE_NAME, SO_MES_TBL);
                sSQL = sSQL.Replace(SOURCE_FIELD, "SOID");
            }
            else if (POMessage)
            {
                sSQL = sSQL.Replace(TABLE_NAME, PO_MES_TBL);
                sSQL = sSQL.Replace(SOURCE_FIELD, "POID");
            }
            if (DG.DB.Connection.GetResults(sSQL, out oRs))
            {
                ID = oRs.FieldValueInt("MessageID");
                MessageTypeID = oRs.FieldValueInt("MessageTypeID");
                Subject = oRs.FieldValueString("Subject");
                Message = oRs.FieldValueString("Message");
                Recurring = oRs.FieldValueBool("Recurring");
                ExpDate = oRs.NZFieldValueDateTime("ExpDate");
                // CreatorID comes from the UpdatorID column, so the shown creator is whoever last
                // saved the row.
                CreatorID = oRs.FieldValueString("UpdatorID");
                CreateDate = oRs.FieldValueDateTime("CreateDate");
            }
            DG.DB.Connection.CloseResults(oRs);
        }

        /// <summary>
        /// Returns the source ID of the current kind, or 0 when no kind matches; Save treats 0 or
        /// less as "fill in lSourceID".
        /// </summary>
        private int GetSourceID()
        {
            int lID1 = 0;
            if (CustomerMessage)
                lID1 = CustomerID;
            else if (EquipmentMessage)
                lID1 = EquipmentID;
            else if (SOMessage)
                lID1 = SOID;
            else if (POMessage)
                lID1 = POID;
            return lID1;
        }

        /// <summary>
        /// Column name paired with GetSourceID, used as the foreign-key column in Save; empty when
        /// no kind matches.
        /// </summary>
        private string GetFKField()
        {
            var fkField = string.Empty;
            if (CustomerMessage)
                fkField = "CustomerID";
            else if (EquipmentMessage)
                fkField = "EquipmentID";
            else if (SOMessage)
                fkField = "SOID";
            else if (POMessage)
                fkField = "POID";
            return fkField;
        }

        /// <summary>
        /// Leaves _iModule, _bDelete, _sDeleteSQL and _bAddedToFullMessage alone, which the Delete
        /// setter and Save depend on.
        /// </summary>
        private void ClearAll()
        {
            ID = 0;
            CustomerID = 0;
            EquipmentID = 0;
            SOID = 0;
            POID = 0;
            MessageTypeID = 0;
            Subject = "";
            Message = "";
            Recurring = false;
            ExpDate = DG.DB.Utils.Basic.DateNull;
            MarkedRead = false;
            CreatorID = "";
            CreateDate = DG.DB.Utils.Basic.DateNull;
            Dirty = false;
        }
    }
}
