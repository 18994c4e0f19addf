/*
 * Holds an in-memory list of special messages loaded for equipment, customers, sales orders and
 * purchase orders, and reports whether any were found. Each Load method first checks the list for
 * messages with the same source ID and skips the query if one is present. Otherwise it appends one
 * CoSHSpecialMessage per returned row and sets the HasMessages and HasUnreadMessages flags when
 * the list grew. Callers mark items read through get_Message. GetReadMessagesString and
 * UpdateOneTimeMessages act only on messages with MarkedRead set, so marking must come first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Linq;
using DG.DB.Utils;

namespace DG.EA.BL
{
    [ProgId("coSHSpecialMessages_NET.coSHSpecialMessages")]
    public class coSHSpecialMessages
    {
        private const string ME_NAME = "CoSHSpecialMessages";
        private List<CoSHSpecialMessage> _oMessages = new List<CoSHSpecialMessage>();
        private bool _bHasMessages;
        private bool _bHasUnreadMessages;
        private string _sFullMessage = string.Empty;

        /// <summary>
        /// Both flag getters reset both flags to false when the list is empty; otherwise they
        /// return what a Load method or a caller last stored.
        /// </summary>
        public bool HasMessages
        {
            get
            {
                if (_oMessages.Count == 0)
                {
                    _bHasMessages = false;
                    _bHasUnreadMessages = false;
                }
                return _bHasMessages;
            }
            set { _bHasMessages = value; }
        }

        public bool HasUnreadMessages
        {
            get
            {
                if (_oMessages.Count == 0)
                {
                    _bHasMessages = false;
                    _bHasUnreadMessages = false;
                }
                return _bHasUnreadMessages;
            }
            set { _bHasUnreadMessages = value; }
        }

        public string FullMessage
        {
            get { return _sFullMessage; }
            set { _sFullMessage = value; }
        }

        /// <summary>
        /// Zero-based index in load order; an out-of-range index makes List throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public CoSHSpecialMessage get_Message(int lIndex)
        {
            return (_oMessages[lIndex]);
        }

        public int GetLength()
        {
            return _oMessages.Count;
        }

        /// <summary>
        /// Joins the display text of every message marked read. GetMessageString(true) flags each
        /// one as added, so a message appears in at most one call's result and comes back empty
        /// afterwards.
        /// </summary>
        public string GetReadMessagesString()
        {
            var oMessage = new StringBuilder();
            oMessage.Append(string.Empty);

            foreach (CoSHSpecialMessage oMessages in _oMessages)
            {
                if (oMessages.MarkedRead == true)
                {
                    oMessage.Append(oMessages.GetMessageString(true));
                }
            }

            return oMessage.ToString();
        }

        /// <summary>
        /// Loads current equipment messages for lEquipmentID and, when bLoadLocationMessage is set,
        /// customer messages for the equipment's location. Returns true only if equipment rows were
        /// added; location rows do not change the result, though they do raise the flags.
        /// </summary>
        public bool LoadEquipmentMessages(int lEquipmentID, int lMessageType, bool bLoadLocationMessage)
        {
            bool bRetVal = false;
            DG.DB.Results oRs = null;
            int iStartingCount = 0;

            bRetVal = false;

            // Any loaded message carrying this EquipmentID counts as already loaded, so repeat
            // calls for the same equipment return false without a query.
            if (EquipmentMessagesLoaded(lEquipmentID))
            {
                return bRetVal;
            }

            // The count is taken before UnloadMessages(1) drops earlier equipment messages of type
            // 1, and the flag check below compares against it.
            iStartingCount = _oMessages.Count;
            UnloadMessages(1);

            if (lEquipmentID > 0)
            {
                // DATEADD(d,1,ExpDate) keeps a message through its whole expiry day: an ExpDate at
                // midnight stays loaded until the following midnight.
                if (DG.DB.Connection.GetResults("SELECT * FROM SCEquipmentMessages WHERE EquipmentID = " 
                    + lEquipmentID + " AND MessageTypeID = " + lMessageType + 
                    " AND (ExpDate IS NULL OR DATEADD(d,1,ExpDate) > GETDATE()) ", out oRs))
                {
                    while (oRs.HasMoreRecords())
                    {
                        CoSHSpecialMessage oMsg = new CoSHSpecialMessage();

                        oMsg.ID = oRs.FieldValueInt("MessageID");
                        oMsg.EquipmentID = oRs.FieldValueInt("EquipmentID");
                        oMsg.Subject = oRs.FieldValueString("Subject");
                        oMsg.Message = oRs.FieldValueString("Message");
                        // MessageTypeID is 1 whatever lMessageType was, which is the type
                        // UnloadMessages(1) removes on the next equipment load.
                        oMsg.MessageTypeID = 1;
                        oMsg.CreatorID = oRs.FieldValueString("CreatorID").Trim();
                        oMsg.CreateDate = oRs.FieldValueDateTime("CreateDate");
                        oMsg.Recurring = oRs.FieldValueBool("Recurring");
                        oMsg.MarkedRead = false;
                        oMsg.EquipmentMessage = true;
                        _oMessages.Add(oMsg);
                        oRs.MoveNext();
                        bRetVal = true;
                    }
                }
                DG.DB.Connection.CloseResults(oRs);

                // The location ID read from SCEquipments is passed as a customer ID, and this
                // overload sends no extra location customer.
                if (bLoadLocationMessage)
                    LoadCustomerMessages(GetLocationCustomerID(lEquipmentID), lMessageType);

                if (iStartingCount < _oMessages.Count)
                {
                    _bHasMessages = true;
                    _bHasUnreadMessages = true;
                }
            }

            return bRetVal;
        }

        public bool LoadEquipmentMessages(int lEquipmentID, int lMessageType)
        {
            return LoadEquipmentMessages(lEquipmentID, lMessageType, true);
        }

        /// <summary>
        /// Loads current customer messages for lCustomerID and, when lLocationCustomerID is
        /// positive, for that location customer in the same query. The skip check looks only at
        /// lCustomerID. Each message gets MessageTypeID 2 regardless of lMessageType.
        /// </summary>
        public bool LoadCustomerMessages(int lCustomerID, int lMessageType, int lLocationCustomerID)
        {
            bool bRetVal = false;
            DG.DB.Results oRs = null;
            int iStartingCount = 0;
            string sCustomers = string.Empty;

            bRetVal = false; 

            if (CustomerMessageExists(lCustomerID))
            {
                return bRetVal;
            }

            // Example: customer 15 with location 22 gives "CustomerID IN ( 15,22)"; with no
            // location it gives "CustomerID = 15".
            if (lLocationCustomerID > 0)
                sCustomers = "IN ( " + lCustomerID + "," + lLocationCustomerID + ")";
            else
                sCustomers = " = " + lCustomerID;

            iStartingCount = _oMessages.Count;
            //We can't unload .. we still need to check the "base" one

            if (lCustomerID > 0)
            {
                if (DG.DB.Connection.GetResults("SELECT DISTINCT * FROM ARCustomerMessages WHERE CustomerID " + sCustomers +
                    " AND MessageTypeID = " + lMessageType +
                    " AND (ExpDate IS NULL OR DATEADD(d,1,ExpDate) > GETDATE()) ", out oRs))
                {
                    while (oRs.HasMoreRecords())
                    {
                        CoSHSpecialMessage oMsg = new CoSHSpecialMessage();
                        oMsg.ID = oRs.FieldValueInt("MessageID");
                        oMsg.CustomerID = oRs.FieldValueInt("CustomerID");
                        oMsg.Subject = oRs.FieldValueString("Subject");
                        oMsg.Message = oRs.FieldValueString("Message");
                        oMsg.MessageTypeID = 2;
                        oMsg.CreatorID = oRs.FieldValueString("CreatorID");
                        oMsg.CreateDate = oRs.FieldValueDateTime("CreateDate");
                        oMsg.Recurring = oRs.FieldValueBool("Recurring");
                        oMsg.MarkedRead = false;
                        oMsg.CustomerMessage = true;
                        _oMessages.Add(oMsg);
                        oRs.MoveNext();
                        bRetVal = true;
                    }
                }
                DG.DB.Connection.CloseResults(oRs);

                if (iStartingCount < _oMessages.Count)
                {
                    _bHasMessages = true;
                    _bHasUnreadMessages = true;
                }
            }

            return bRetVal;
        }

        public bool LoadCustomerMessages(int lCustomerID, int lMessageType)
        {
            return LoadCustomerMessages(lCustomerID, lMessageType, 0);
        }

        /// <summary>
        /// Loads current sales-order or purchase-order messages for lID, as chosen by iModule,
        /// through a parameterised SQLString. The skip check matches SOID or POID only for the
        /// requested module. Returns true when at least one row was added.
        /// </summary>
        public bool LoadOtherMessages(int lID, int iModule, int lMessageType)
        {
            if (OtherMessageExists(lID, iModule))
            {
                return false;
            }

            bool bRetVal = false;
            int iStartingCount = 0;
            DG.DB.SQLString oSQL = new DG.DB.SQLString();
            DG.DB.Results oRs = null;

            iStartingCount = _oMessages.Count;

            if (iModule == (int)Globals.SpecialMessageModuleFilter.Order)
            {
                oSQL.Append("SELECT DISTINCT m.*, o.SONumber FROM SOOrderMessages m " +
                    "INNER JOIN SOOrders o ON o.SOID = m.SOID WHERE " +
                    "m.SOID = [@SOID] AND m.MessageTypeID = [@MessageTypeID] " +
                    "AND (m.ExpDate IS NULL OR DATEADD(d,1,m.ExpDate) > GETDATE()) ");
                oSQL.addInt("@SOID", lID);
                oSQL.addInt("@MessageTypeID", lMessageType);
            }
            else if (iModule == (int)Globals.SpecialMessageModuleFilter.PO)
            {
                oSQL.Append("SELECT DISTINCT m.*, o.PONumber FROM POOrderMessages m " +
                    "INNER JOIN POOrders o ON o.POID = m.POID WHERE " +
                    "m.POID = [@POID] AND m.MessageTypeID = [@MessageTypeID] " +
                    "AND (m.ExpDate IS NULL OR DATEADD(d,1,m.ExpDate) > GETDATE()) ");
                oSQL.addInt("@POID", lID);
                oSQL.addInt("@MessageTypeID", lMessageType);
            }

            if (lID > 0)
            {
                if (DG.DB.Connection.ExecuteSQLStringWithRs(oSQL, out oRs))
                {
                    while (oRs.HasMoreRecords())
                    {
                        CoSHSpecialMessage oMsg = new CoSHSpecialMessage();
                        oMsg.ID = oRs.FieldValueInt("MessageID");

                        // The subject starts with the order number from the joined order table,
                        // and a stored subject follows after a colon: number 1001 with subject
                        // "Call first" gives "1001: Call first".
                        if (iModule == (int)Globals.SpecialMessageModuleFilter.Order)
                        {
                            oMsg.SOID = oRs.FieldValueInt("SOID");
                            oMsg.SOMessage = true;
                            oMsg.Subject = oRs.FieldValueString("SONumber");
                        }
                        else if (iModule == (int)Globals.SpecialMessageModuleFilter.PO)
                        {
                            oMsg.POID = oRs.FieldValueInt("POID");
                            oMsg.POMessage = true;
                            oMsg.Subject = oRs.FieldValueString("PONumber");
                        }

                        if (oRs.FieldValueString("Subject").Length > 0)
                            oMsg.Subject += ": " + oRs.FieldValueString("Subject");

                        oMsg.Message = oRs.FieldValueString("Message");
                        // Unlike the equipment and customer loaders, this keeps the requested
                        // type.
                        oMsg.MessageTypeID = lMessageType;
                        oMsg.CreatorID = oRs.FieldValueString("CreatorID");
                        oMsg.CreateDate = oRs.FieldValueDateTime("CreateDate");
                        oMsg.Recurring = oRs.FieldValueBool("Recurring");
                        oMsg.MarkedRead = false;
                        _oMessages.Add(oMsg);
                        oRs.MoveNext();
                        bRetVal = true;
                    }
                }
                DG.DB.Connection.CloseResults(oRs);

                if (iStartingCount < _oMessages.Count)
                {
                    _bHasMessages = true;
                    _bHasUnreadMessages = true;
                }
            }

            oSQL = null;
            oRs = null;

            return bRetVal;
        }

        /// <summary>
        /// Uses message type 1.
        /// </summary>
        public bool LoadOtherMessages(int lID, int iModule)
        {
            return LoadOtherMessages(lID, iModule, 1);
        }

        public void UnloadMessages()
        {
            _oMessages.Clear();
        }

        /// <summary>
        /// Removes only equipment messages of the given type, leaving customer and order messages
        /// in place.
        /// </summary>
        private void UnloadMessages(int iMessageTypeID)
        {
            _oMessages.RemoveAll(cmp => cmp.EquipmentMessage && cmp.MessageTypeID == iMessageTypeID);
        }

        /// <summary>
        /// Deletes from the database each customer or equipment message that is marked read and not
        /// recurring; order messages are left alone, and the in-memory list is not changed.
        /// </summary>
        public void UpdateOneTimeMessages()
        {
            string sSQL = string.Empty;
            string sEquipmentIDs = string.Empty;
            var sCustomerIDs = new StringBuilder();
            sCustomerIDs.Append(string.Empty);

            foreach (CoSHSpecialMessage oMessage in _oMessages)
            {
                if (oMessage.MarkedRead == true && oMessage.Recurring == false)
                {
                    if (oMessage.CustomerMessage)
                        sCustomerIDs.Append(oMessage.ID + ", ");
                    else if (oMessage.EquipmentMessage)
                        sEquipmentIDs += oMessage.ID + ", ";
                }
            }

            // Each ID was added with a trailing ", ", so the last two characters are cut: IDs 12
            // and 15 build "12, 15, " and become "IN (12, 15)".
            if (sEquipmentIDs != "")
            {
                sSQL = "DELETE FROM SCEquipmentMessages WHERE MessageID IN (" +
                    sEquipmentIDs.Substring(0, sEquipmentIDs.Length - 2) + ")";
                DG.DB.Connection.Execute(sSQL);
            }

            if (sCustomerIDs.ToString() != "")
            {
                sSQL = "DELETE FROM ARCustomerMessages WHERE MessageID IN (" +
                    sCustomerIDs.ToString().Substring(0, sCustomerIDs.ToString().Length - 2) + ")";
                DG.DB.Connection.Execute(sSQL);
            }
        }

        /// <summary>
        /// These checks match the ID field alone, not the kind; messages of other kinds hold 0
        /// there, so a lookup for ID 0 matches them.
        /// </summary>
        private bool CustomerMessageExists(int OldCustomerID)
        {
            var lCount = _oMessages.FindAll(cmp => cmp.CustomerID == OldCustomerID).Count;
            return lCount > 0;
        }

        private bool EquipmentMessagesLoaded(int lEquipmentID)
        {
            var lCount = _oMessages.FindAll(cmp => cmp.EquipmentID == lEquipmentID).Count;
            return lCount > 0;
        }

        private bool OtherMessageExists(int lOldID, int iModule)
        {
            var lCount = _oMessages.FindAll(cmp => (iModule == (int)Globals.SpecialMessageModuleFilter.Order && cmp.SOID == lOldID) ||
                (iModule == (int)Globals.SpecialMessageModuleFilter.PO && cmp.POID == lOldID)).Count;
            return lCount > 0;
        }

        /// <summary>
        /// Reads the equipment row's LocationID from SCEquipments; LoadEquipmentMessages passes it
        /// on as a customer ID.
        /// </summary>
        private int GetLocationCustomerID(int lEquipmentID)
        {
            return DG.DB.Connection.GetSingleDBValueNZInt("LocationID", "SCEquipments",
                "EquipmentID = " + lEquipmentID);
        }

        /// <summary>
        /// Dispose has an empty body, so finalization does no cleanup.
        /// </summary>
        ~coSHSpecialMessages()
        {
            Dispose();
        }

        public void Dispose()
        {
        }
    }
}
