using System;
using System.Text;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Utils;
using DG.Utils.Obsolete;
using static DG.Environment.eAutomate;
using System.Collections.Generic;

namespace DG.EA.BL
{
    using DG.Environment;
    /// <summary>
    /// eAutomate Service subsystem service procedures and functions
    /// </summary>
    internal class SCLibrary
    {
        #region Constants
            //represents the default date used when calculating service hours by converting the user entered work hours to a work date and time.
            private const string WORKDATEBASE = "01/07/1900";
            //represents the number of minutes in work week used when calculating service hours by converting the user entered work hours to a work date and time.
            private const int MINUTESINAWORKWEEK = 2700;
            //represents the number of minutes in a work day used when calculating service hours by converting the user entered work hours to a work date and time.
            private const int MINUTESINAWORKDAY = 540;
            //represents the number of minutes before 8 am used when calculating service hours by converting the user entered work hours to a work date and time.
            private const int MINUTESBEFORE8AM = 480;
            /// the ME_NAME of this class
            private const string ME_NAME = "SCLibrary";
        #endregion

        /// <summary>
        /// This sub routine updates the customer, location, territory, technician, ... of SCEquipments for each EquipmentID in a given list of them
        /// using the values of the base equipment.
        /// </summary>
        /// <param name="lEquipmentID">equipment ID to use as base</param>
        /// <param name="strIn">comma separated list of the equipment IDs to update</param>
        public static void UpdateEquipmentPosterity(int lEquipmentID, string strIn)
        {
            // If no SCEquipments row matches lEquipmentID, these defaults are what gets written to
            // every listed equipment.
            int lCustomerID = Basic.IDNull;
            int lLocationID = Basic.IDNull;
            int lTerritoryID = Basic.IDNull;
            int lTechnicianID = Basic.IDNull;
            int lBranchID = Basic.IDNull;
            int lStatusID = Basic.IDNull;
            int lBillToID = Basic.IDNull;
            string strAddress = string.Empty;
            string strCity = string.Empty;
            string strState = string.Empty;
            string strZip = string.Empty;
            string strCountry = string.Empty;
            int lBillCodeID = Basic.IDNull;
            string strPSQL = string.Empty;

            strPSQL = "SELECT * FROM SCEquipments WHERE EquipmentID=" + lEquipmentID.ToString();

            Results Rs = null;
            if (Connection.GetResults(strPSQL, out Rs))
            {
                lCustomerID = Rs.NZFieldValueInt("CustomerID");
                lLocationID = Rs.NZFieldValueInt("LocationID");
                lTerritoryID = Rs.NZFieldValueInt("TerritoryID");
                lTechnicianID = Rs.FieldValueInt("TechnicianID");
                lBranchID = Rs.NZFieldValueInt("BranchID");
                lStatusID = Rs.NZFieldValueInt("StatusID");
                strAddress = Rs.NZFieldValueString("Address");
                strCity = Rs.NZFieldValueString("City");
                strState = Rs.NZFieldValueString("State");
                strZip = Rs.NZFieldValueString("Zip");
                strCountry = Rs.NZFieldValueString("Country");
                lBillCodeID = Rs.NZFieldValueInt("BillCodeID");
                lBillToID = Rs.NZFieldValueInt("BillToID");
            }

            // Closed on both paths, whether or not a row came back.
            Connection.CloseResults(Rs);

            //only numeric equipment IDs are put into the statement
            List<string> lstIDs = new List<string>();
            // A null strIn is treated as empty. Each entry is trimmed of spaces and single quotes,
            // so "'12', 7,abc" yields 12 and 7. Non-numeric entries are dropped without notice,
            // and duplicates are kept.
            foreach (string strID in (strIn ?? string.Empty).Split(','))
            {
                int lID;
                if (int.TryParse(strID.Trim().Trim('\''), out lID))
                {
                    // The parsed value is written back rather than the raw text, so "007" goes
                    // into the statement as 7.
                    lstIDs.Add(lID.ToString());
                }
            }

            SQLStatement Stmt = new SQLStatement();
            Stmt.Reset("SCEquipments");
            Stmt.addZNInt("CustomerID", lCustomerID);
            Stmt.addZNInt("LocationID", lLocationID);
            Stmt.addZNInt("TerritoryID", lTerritoryID);
            Stmt.addZNInt("TechnicianID", lTechnicianID);
            Stmt.addZNInt("BranchID", lBranchID);
            Stmt.addZNInt("StatusID", lStatusID);
            Stmt.addZNInt("BillToID", lBillToID);
            Stmt.addZNInt("BillCodeID", lBillCodeID);
            Stmt.addString("Address", strAddress);
            Stmt.addString("City", strCity);
            Stmt.addString("State", strState);
            Stmt.addString("Zip", strZip);
            Stmt.addString("Country", strCountry);
            Stmt.Where.Append("EquipmentID IN ( " + string.Join(",", lstIDs) + ")");

            Connection.ExecuteStatement(Stmt, SQLStatement.StatementType.Update);
            Stmt = null;

        }

        /// <summary>
        /// Returns the meter reading group of the first history attribute whose SystemDefinitionID
        /// is 3. Returns null when oEquipment is null, it has no history properties, or none match.
        /// The collection's cursor is left on the match, or past the end when nothing matches.
        /// </summary>
        public static CoMTMeterReadingGroup SC_GetEquipmentHistoryTrackingMeterReadingGroup(CoSCEquipment oEquipment)
        {
            CoShTGAttributes oHistoryTGAttrib = null;
            CoMTMeterReadingGroup oMeterRdg = null;

            if (oEquipment != null)
            {
                // Use the history properties to get the History System Definition Attribute
                if (oEquipment.TGHistoryProperties() != null)
                {
                    oEquipment.TGHistoryProperties().MoveFirst();
                    while (!oEquipment.TGHistoryProperties().EOF())
                    {
                        oHistoryTGAttrib = oEquipment.TGHistoryProperties().CurrentNode;

                        // Tracking Meter Reading Group is underneath a History System definition. Grab the very first one
                        if (oHistoryTGAttrib.SystemDefinitionID == 3)
                        {
                            break;
                        }
                        else
                        {
                            // Cleared so that running off the end returns null instead of the last
                            // non-matching node.
                            oHistoryTGAttrib = null;
                            oEquipment.TGHistoryProperties().MoveNext();
                        }
                    }
                    if (oHistoryTGAttrib == null) { oMeterRdg = null; }
                    else
                    {
                        oMeterRdg = oHistoryTGAttrib.MeterReadingGroup;
                    }
                }
            }
            return oMeterRdg;
        }
        /// <summary>
        /// Finds the equipment linked to an item and loads its history properties into oSCEquipment.
        /// </summary>
        /// <param name="bFirstEquipCalled">Set to true after the first call so the lookup is done only once for a line item.</param>
        /// <param name="oSCEquipment">Receives the linked equipment, or null if none is found.</param>
        public static void SC_GetLinkedEquipment(int lItemID, int lSerialized_EntryTypeID, ref bool bFirstEquipCalled, ref CoSCEquipment oSCEquipment, string sSerialNumber, int lLookupID, int lEquipmentID, string sReferenceNumb)
        {
            int lOutEquipID = Basic.IDNull;
            CoTG oTG = null;
            int lEquipmentHistoryID = Basic.IDNull;
            int lTransActionTypeID = Basic.IDNull;

            // Works only while no equipment is held and the flag is false. Callers share the flag
            // across line items, so only the first item triggers a lookup, and later calls return
            // at once.
            if (oSCEquipment == null && !bFirstEquipCalled)
            {
                //create one instance
                oTG = new CoTG();

                // An item already linked to an equipment skips GetLinkedEquipmentEx and the
                // reference-number history lookup below. Unlike the lookup path, oSCEquipment is
                // kept here whatever Load returns.
                if (lEquipmentID != Basic.IDNull)
                {
                    //  Item is already linked to an SCEquipment; load it directly so the
                    //  TGHistoryProperties collection is built from that equipment.
                    oSCEquipment = new CoSCEquipment();
                    oSCEquipment.Load(lEquipmentID);
                    oSCEquipment.TGHistoryProperties(lSerialized_EntryTypeID);
                    bFirstEquipCalled = true; //so we only call this function once for first line item
                    oTG = null;
                    return;
                }

                // When the lookup fails, oSCEquipment ends as null, but the flag below is still
                // set, so later calls do not retry.
                if (oTG.GetLinkedEquipmentEx(lItemID, ref lOutEquipID, false, lLookupID, sSerialNumber))
                {
                    //we always deal with an SCEquipment object in original form and it either has a serial number or not
                    oSCEquipment = new CoSCEquipment();
                    // IDNull means no equipment record exists for this item. ItemID and
                    // SerialNumber are assigned before Load is called, and an empty serial number
                    // leaves SerialNumber unset.
                    if (lOutEquipID == Basic.IDNull)
                    {
                        oSCEquipment.ItemID = lItemID;
                        if (sSerialNumber != "")
                        {
                            oSCEquipment.SerialNumber = sSerialNumber;
                        }
                        //Fill the SCEquipment object with the business object, or unload it
                        if (!oSCEquipment.Load(lOutEquipID, true))
                        {
                            oSCEquipment.Clear();
                            oSCEquipment = null;
                        }
                    }
                    else if (!oSCEquipment.Load(lOutEquipID))
                    {
                        oSCEquipment.Clear();
                        oSCEquipment = null;
                    }
                    else if (!oSCEquipment.SerialNumberIDLocked)
                    {
                        oSCEquipment.GetSerialNumberIDOnSave = true;
                    }
                }
                else
                {
                    oSCEquipment = null;
                }
                if (oSCEquipment != null)
                {
                    // With no reference number, or for equipment without an ID, the history is
                    // built from the entry type alone. Otherwise the code looks for the history
                    // row that matches the equipment, the reference and the entry type's
                    // transaction type.
                    if (sReferenceNumb == "" || oSCEquipment.ID == Basic.IDNull)
                    {
                        oSCEquipment.TGHistoryProperties(lSerialized_EntryTypeID);
                    }
                    else
                    {
                        lTransActionTypeID = Connection.GetSingleDBValueNZInt("TransActionTypeID", "ShEntryTypes", "ShEntryTypeID = " + lSerialized_EntryTypeID.ToString());
                        lEquipmentHistoryID = Connection.GetSingleDBValueNZInt("SCEquipmentHistoryID", "SCEquipmentHistory", "EquipmentID = " + oSCEquipment.ID.ToString() + " AND Reference = " + Basic.SQLQuotedString(sReferenceNumb) + " AND TransActionTypeID = " + lTransActionTypeID.ToString());
                        // If either lookup comes back as IDNull, the plain entry-type load is
                        // used.
                        if (lTransActionTypeID != Basic.IDNull && lEquipmentHistoryID != Basic.IDNull)
                        {
                            oSCEquipment.TGHistoryProperties(lSerialized_EntryTypeID, lEquipmentHistoryID);
                        }
                        else
                        {
                            oSCEquipment.TGHistoryProperties(lSerialized_EntryTypeID);
                        }
                    }
                }

                // Set even when no equipment was found.
                bFirstEquipCalled = true; //so we only call this function once for first
                oTG = null;
            }
        }
        /********************************************************************
        '  Function Name:  SC_GetLinkedEquipment
        '  Note:           Gets Serial Number if there is one
        '*******************************************************************/
        public static void SC_GetLinkedEquipment(int lItemID, int lSerialized_EntryTypeID, ref bool bFirstEquipCalled, ref CoSCEquipment oSCEquipment, string sSerialNumber, int lLookupID, int lEquipmentID)
        {
            // An empty reference number always takes the plain entry-type history load.
            SC_GetLinkedEquipment(lItemID, lSerialized_EntryTypeID, ref bFirstEquipCalled, ref oSCEquipment, sSerialNumber, lLookupID, lEquipmentID, "");
        }

        public static void SC_GetLinkedEquipment(int lItemID, int lSerialized_EntryTypeID, ref bool bFirstEquipCalled, ref CoSCEquipment oSCEquipment, string sSerialNumber, int lLookupID)
        {
            SC_GetLinkedEquipment(lItemID, lSerialized_EntryTypeID, ref bFirstEquipCalled, ref oSCEquipment, sSerialNumber, lLookupID, Basic.IDNull, "");

        }

        public static void SC_GetLinkedEquipment(int lItemID, int lSerialized_EntryTypeID, ref bool bFirstEquipCalled, ref CoSCEquipment oSCEquipment, string sSerialNumber)
        {
            SC_GetLinkedEquipment(lItemID, lSerialized_EntryTypeID, ref bFirstEquipCalled, ref oSCEquipment, sSerialNumber, Basic.IDNull, Basic.IDNull, "");

        }
        /********************************************************************
        '  Function Name:  SC_GetLinkedEquipment
        '  Note:           Gets the serial number for the first item
        ' line in the invoice
        '*******************************************************************/
        public static void SC_GetLinkedEquipment(int lItemID, int lSerialized_EntryTypeID, ref bool bFirstEquipCalled, ref CoSCEquipment oSCEquipment)
        {
            SC_GetLinkedEquipment(lItemID, lSerialized_EntryTypeID, ref bFirstEquipCalled, ref oSCEquipment, "", Basic.IDNull, Basic.IDNull, "");

        }

        /// <summary>
        /// Saves the call based on the information provided in the call object
        /// </summary>
        /// <param name="lCallID">ID of the call to save.  If lCallID is Basic.IDNull then an insert will be performed else the call will be updated.</param>
        /// <param name="c">Call information to save</param>
        /// <returns> lCallID</returns>
        private static int SC_SaveCall(int lCallID, CoSCCall c)
        {
            //local variables
            bool bToDBrollback = false;
            SQLStatement Stmt;
            Results rs;
            bool callNumberExists;
            SQLString psqlString;
            int ret;
            try
            {
                //build the call
                Stmt = new SQLStatement();
                Stmt.Reset("SCCalls");
                // Every column is set before the transaction begins. Insert-only columns are added
                // in the branch below, and LastUpdate only on update.
                Stmt.addString("CallNumber", c.CallNumber);
                Stmt.addZNInt("EquipmentID", c.EquipmentID);
                Stmt.addInt("CustomerID", c.CustomerID);
                Stmt.addInt("BillToID", c.BillToID);
                Stmt.addZNInt("ContractID", c.ContractID);
                Stmt.addZNInt("BillCodeID", c.BillCodeID);
                Stmt.addString("Caller", c.Caller);
                Stmt.addDateTime("Date", c.TransDate);
                Stmt.addDateTime("ReqDate", c.ReqDate);
                Stmt.addDateTime("EstStartDate", c.EstStartDate);
                Stmt.addString("PONumber", c.PONumber);
                Stmt.addInt("TechnicianID", c.TechnicianID);
                Stmt.addString("Description", c.Description);
                Stmt.addInt("CallTypeID", c.CallTypeID);
                Stmt.addInt("EstDuration", c.EstDuration);
                Stmt.addInt("PriorityID", c.PriorityID);
                Stmt.addString("Notes", c.Notes);
                Stmt.addString("AddressStreet", c.CallAddress.Street);
                Stmt.addString("AddressCity", c.CallAddress.City);
                Stmt.addString("AddressState", c.CallAddress.State);
                Stmt.addString("AddressZip", c.CallAddress.Zip);
                Stmt.addString("AddressCountry", c.CallAddress.Country);
                Stmt.addString("UpdatorID", Common.AppUserName);

                // bToDBrollback is handed by ref to BeginTrans and CommitTrans. The finally block
                // rolls back only while it is still set, so an exception thrown anywhere after
                // BeginTrans ends in a rollback. The same pattern is used in every posting method
                // below.
                Connection.BeginTrans("SC_SaveCall", ref bToDBrollback);
                //if this is an insert
                if (lCallID == Basic.IDNull)
                {
                    rs = null;  //local
                    callNumberExists = false;  //True = there is a CallNumber.

                    //see if the CallNumber already exists.
                    //If it does, then grab the next CallNumber.
                    if (Consts.IsNextRegCounterKey(c.CallNumber)) 
                    {
                        callNumberExists = true;
                        psqlString = new SQLString();
                        psqlString.Append("SELECT 1 FROM SCCalls WHERE CallNumber = [@CallNumber]");
                        while (callNumberExists)
                        {
                            c.CallNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.SC, "C");
                            psqlString.ResetParams();
                            psqlString.addString("@CallNumber", c.CallNumber);

                            //if the Call Number exists then continue checking.  Otherwise we've found a good CallNumber.
                            if (!Connection.ExecuteSQLStringWithRs(psqlString, out rs))
                            {
                                callNumberExists = false;  // found a good CallNumber
                            }
                            Connection.CloseResults(rs);  //-release
                        }
                        psqlString = null;  //-release
                    }

                    //Grab the next counter for the new CallID
                    lCallID = Core.GetCounter("SCCalls", "CallID");
                    Stmt.addInt("CallID", lCallID);
                    // New calls always start in status P. Scheduling and putting on hold only move
                    // calls out of P (or S).
                    Stmt.addString("Status", "P");

                    //Calculate the call order for the callID by TechnicianID.
                    Stmt.addPreparedString("CallOrder", "(SELECT COALESCE(MAX(CallOrder)+1,1) FROM SCCalls WHERE TechnicianID = " + c.TechnicianID.ToString() + " AND CallOrder < " + (Int32.MaxValue - 10).ToString() + ")");
                    Stmt.addString("CreatorID", Common.AppUserName);

                    Connection.ExecuteStatement(Stmt, SQLStatement.StatementType.Insert, false);
                    //else an update
                }
                else
                {
                    Stmt.addPreparedString("LastUpdate", "GETDATE()");
                    Stmt.Where.Append("CallID=[@CallID]");
                    Stmt.Where.addInt("@CallID", lCallID);
                    Connection.ExecuteStatement(Stmt, SQLStatement.StatementType.Update);
                }

                Stmt = null;  //-release

                Connection.CommitTrans("SC_SaveCall", ref bToDBrollback);
                ret = lCallID;   //the return
            }
            finally
            {
                if (bToDBrollback)
                {
                    Connection.RollbackTrans("SC_SaveCall", bToDBrollback);
                }
            }
            return ret;
        }

        //Inserts a new call
        public static int SC_InsertCall1(CoSCCall c)
        {   
            return SC_SaveCall(Basic.IDNull, c);
        }

        /* SC_UpdateCall: Method to update call
         * Calls SC_SaveCall with the lCallID */
        public static void SC_UpdateCall(int lCallID, CoSCCall c)
        {
            //call internal save
            SC_SaveCall(lCallID, c);
        }

        /********************************************************************
        '  Function Name:  SC_DeleteCall
        '*******************************************************************/
        public static void SC_DeleteCall(int lCallID)
        {
            bool bToDBrollback = false;

            try
            {
                Connection.BeginTrans("SC_Deletecall", ref bToDBrollback);
                Connection.Execute("DELETE FROM SCCalls WHERE CallID = " + lCallID.ToString() + "");
                Connection.CommitTrans("SC_Deletecall", ref bToDBrollback);
            }
            finally
            {
                if (bToDBrollback)
                {
                    Connection.RollbackTrans("SC_Deletecall", bToDBrollback);
                }
            }
        }
        /********************************************************************
        '  Function Name:  SC_PostDispatch
        '*******************************************************************/
        public static void SC_PostDispatch(int lTechnicianID, int lCallID, DateTime dt)
        {
            Command oCommand = new Command();
            bool bToDBrollback = false;

            try
            {
                Connection.BeginTrans("SC_PostDispatch", ref bToDBrollback);

                // The count given to SetProcedure equals the number of parameters added after it,
                // here 5. Keep the two in step when adding parameters. The same holds for every
                // SetProcedure call in this class.
                oCommand.SetProcedure("SC_PostDispatch", 5);
                oCommand.AddString("@vs_UserID", Common.AppUserName, 8);
                oCommand.AddInt("@vi_TechnicianID", lTechnicianID);
                oCommand.AddInt("@vi_CallID", lCallID);
                oCommand.AddDateTime("@vd_Date", dt);

                // The output ReportLaborID is declared but not read back here.
                oCommand.AddInt("@ri_ReportLaborID", Basic.IDNull, Command.ParameterDirection.Output);

                Connection.ExecuteCommand(oCommand);

                oCommand = null;

                Connection.CommitTrans("SC_PostDispatch", ref bToDBrollback);
            }
            finally
            {
                if (bToDBrollback)
                {
                    Connection.RollbackTrans("SC_PostDispatch", bToDBrollback);
                }
            }
        }
        /********************************************************************
        '  Function Name: SC_VoidDispatch
        '*******************************************************************/
        public static void SC_VoidDispatch(int lTechnicianID, bool bAllTechsOnCall)
        {
            Command oCommand = new Command();
            bool bToDBrollback = false;

            try
            {
                Connection.BeginTrans("SC_VoidDispatch", ref bToDBrollback);

                // This method is also called from inside the transactions of SC_MarkCallCleared,
                // SC_MarkCallComplete and SC_ScheduleCall. There its BeginTrans is nested in
                // theirs.
                oCommand.SetProcedure("SC_VoidDispatch", 3);
                oCommand.AddString("@vs_UserID", Common.AppUserName, 8);
                oCommand.AddInt("@vi_TechnicianID", lTechnicianID);
                oCommand.AddBool("@vb_AllTechsOnCall", bAllTechsOnCall);

                Connection.ExecuteCommand(oCommand);

                oCommand = null;

                Connection.CommitTrans("SC_VoidDispatch", ref bToDBrollback);
            }
            finally
            {
                if (bToDBrollback)
                {
                    Connection.RollbackTrans("SC_VoidDispatch", bToDBrollback);
                }
            }
        }
        // Overload with less args
        public static void SC_VoidDispatch(int lTechnicianID)
        {
            SC_VoidDispatch(lTechnicianID, false);
        }

        /********************************************************************
        '  Function Name:  SC_PostArrival
        '*******************************************************************/
        public static void SC_PostArrival(int lCallID, DateTime arrivalDateTime, int lReportLaborID)
        {
            SQLStatement Stmt = new SQLStatement();
            Results rs = null;
            bool bToDBrollback = false;
            bool bResponded = true;
            int lServiceHourCodeID = Basic.IDNull;
            int lCustomerTimeZoneCodeID = Basic.IDNull;
            DateTime dtDate = Basic.DateNull;
            // Reads Responded from the report labor's activity code, plus the call's service hour
            // code, call date and the customer's time zone. With no row, bResponded stays true and
            // the other values stay null.
            string service_type = @"
                SELECT ac.Responded,
                    c.ServiceHourCodeID,
                    c.Date,
                    cust.TimeZoneCodeID
                FROM PRActivityCodes ac 
                INNER JOIN SCQReportLabors l ON l.ActivityCodeID = ac.ActivityCodeID
                    AND ReportLaborID = " + lReportLaborID.ToString() + @"
                INNER JOIN SCCalls c ON c.CallID = l.CallID
                INNER JOIN ARCustomers cust ON cust.CustomerID = c.CustomerID";

            if (Connection.GetResults(service_type, out rs))
            {
                bResponded = rs.FieldValueBool("Responded");
                lServiceHourCodeID = rs.NZFieldValueID("ServiceHourCodeID");
                dtDate = rs.FieldValueDateTime("Date");
                lCustomerTimeZoneCodeID = rs.NZFieldValueID("TimeZoneCodeID");
            }
            Connection.CloseResults(rs);

            CoShServiceHours oSH = null;
            // The lookup above runs before the transaction opens. Only the two updates are inside
            // it.
            try
            {
            Connection.BeginTrans("SC_PostArrival", ref bToDBrollback);

            Stmt.Reset("SCQReportLabors");
            Stmt.addDateTime("ArrivalDate", arrivalDateTime);
            Stmt.addBool("Responded", bResponded);
            Stmt.Where.Append("ReportLaborId = [@ReportLaborID]");
            Stmt.Where.addInt("@ReportLaborID", lReportLaborID);

            Connection.ExecuteStatement(Stmt, SQLStatement.StatementType.Update);

            oSH = CoConnection.Instance.SH.CreateServiceHours();

            //response time in hours, based on the customer's service hours
            double dCustomerWorkResponseTime = Math.Round(oSH.CustomerWorkDateDiff(lServiceHourCodeID, dtDate, arrivalDateTime, lCustomerTimeZoneCodeID) / 60.0, 4);

            // Every SCQReports row with this CallID receives the same ResponseHours.
            Stmt.Reset("SCQReports");
            Stmt.addDouble("ResponseHours", dCustomerWorkResponseTime);
            Stmt.Where.Append("CallID = [@CallID]");
            Stmt.Where.addInt("@CallID", lCallID);
            Connection.ExecuteStatement(Stmt, SQLStatement.StatementType.Update);

            Connection.CommitTrans("SC_PostArrival", ref bToDBrollback);
            }
            finally
            {
                if (bToDBrollback)
                {
                    Connection.RollbackTrans("SC_PostArrival", bToDBrollback);
                }

            // Disposed in the finally block, whether the commit happened or not.
            if (oSH != null)
            {
                oSH.Dispose();
                oSH = null;
            }
            }

            Stmt = null;

        }
        /********************************************************************
        '  Function Name:  SC_MarkCallCleared
        '*******************************************************************/
        public static bool SC_MarkCallCleared(int lCallID, DateTime dCloseDate)
        {
            bool ret = false;
            string sSQL = string.Empty;
            bool bToDBrollback = false;
            Results rs = null;
            bool bCallExists = false;
            bool bCallStatusTechnitian = false;
            int lCallTechnicianID = Basic.IDNull;

            try
            {
                Connection.BeginTrans("SC_MarkCallCleared", ref bToDBrollback);
                bCallExists = false;
                if (Connection.GetResults("SELECT Status, TechnicianID FROM SCCalls WHERE CallID = " + lCallID.ToString(), out rs))
                {
                    bCallExists = true;
                    // True only when the call's status is D. Its technicians' dispatch is then
                    // voided before the call is cleared.
                    bCallStatusTechnitian = rs.FieldValueString("Status").Trim().ToUpper() == "D";
                    lCallTechnicianID = rs.FieldValueInt("TechnicianID");
                }
                Connection.CloseResults(rs);

                if (bCallStatusTechnitian)
                {
                    SC_VoidDispatch(lCallTechnicianID, true);
                }
                // When the call does not exist nothing is updated, yet the method still returns
                // true.
                if (bCallExists)
                {
                    sSQL = "UPDATE SCCalls SET ";
                    sSQL = sSQL + "Status = " + Basic.SQLQuotedString("C") + ", ";
                    // Int32.MaxValue parks the cleared call after every open call in the
                    // technician's order.
                    sSQL = sSQL + "CallOrder = " + Int32.MaxValue + ", ";
                    sSQL = sSQL + "CloseDate = " + Basic.SQLQuotedDateString(dCloseDate) + " ";
                    sSQL = sSQL + "WHERE CallID = " + lCallID.ToString() + "";

                    Connection.Execute(sSQL);
                }
                Connection.CommitTrans("SC_MarkCallCleared", ref bToDBrollback);

                ret = true;
            }
            finally
            {
                if (bToDBrollback)
                {
                    Connection.RollbackTrans("SC_MarkCallCleared", bToDBrollback);
                }
            }
            return ret;
        }
        /********************************************************************
        '  Function Name:  SC_MarkCallComplete
        '*******************************************************************/
        public static bool SC_MarkCallComplete(int lCallID, DateTime dCloseDate, int lReportLaborID, DateTime dDispatchDate, DateTime dArrivalDate, DateTime dDepartureDate)
        {
            SQLStatement Stmt = null;
            bool bToDBrollback = false;
            Results rs = null;
            bool bCallExists = false;
            bool bCallStatusTechnitian = false;
            int lCallTechnicianID = Basic.IDNull;
            try
            {
                Connection.BeginTrans("SC_MarkCallComplete", ref bToDBrollback);
                bCallExists = false;
                if (Connection.GetResults("SELECT Status, TechnicianID FROM SCCalls WHERE CallID = " + lCallID.ToString(), out rs))
                {
                    bCallExists = true;
                    bCallStatusTechnitian = rs.FieldValueString("Status").Trim().ToUpper() == "D";
                    lCallTechnicianID = rs.FieldValueInt("TechnicianID");
                }
                Connection.CloseResults(rs);

                // A call whose status is not D still counts as dispatched when an SCDispatches row
                // exists for it.
                if (bCallStatusTechnitian == false)
                {
                    if (Connection.GetResults("SELECT TechnicianID FROM SCDispatches WHERE CallID = " + lCallID.ToString(), out rs))
                    {
                        bCallExists = true;
                        bCallStatusTechnitian = true;
                        lCallTechnicianID = rs.FieldValueInt("TechnicianID");
                    }
                    Connection.CloseResults(rs);
                }
                if (bCallStatusTechnitian)
                {
                    SC_VoidDispatch(lCallTechnicianID, true);
                }
                if (bCallExists)
                {
                    // Report labor dates are written only when a report labor ID is given. The
                    // two-argument overload passes IDNull and skips this.
                    if (lReportLaborID != Basic.IDNull)
                    {
                        Stmt = new SQLStatement();
                        Stmt.Reset("SCQReportLabors");
                        Stmt.addDateTime("DispatchDate", dDispatchDate);
                        Stmt.addDateTime("ArrivalDate", dArrivalDate);
                        Stmt.addDateTime("DepartureDate", dDepartureDate);

                        Stmt.Where.Append("ReportLaborID = [@ReportLaborID]");
                        Stmt.Where.addInt("@ReportLaborID", lReportLaborID);

                        Connection.ExecuteStatement(Stmt, SQLStatement.StatementType.Update);

                        Stmt = null;
                    }
                    Stmt = new SQLStatement();
                    Stmt.Reset("SCCalls");
                    Stmt.addString("Status", "CMP");
                    // Int32.MaxValue parks the completed call after every open call in the
                    // technician's order.
                    Stmt.addInt("CallOrder", Int32.MaxValue);
                    Stmt.addDateTime("CloseDate", dCloseDate);

                    Stmt.Where.Append("CallID = [@CallID]");
                    Stmt.Where.addInt("@CallID", lCallID);

                    Connection.ExecuteStatement(Stmt, SQLStatement.StatementType.Update);

                    Stmt = null;
                }
                Connection.CommitTrans("SC_MarkCallComplete", ref bToDBrollback);

                // Returns true whenever no exception occurs, including when the call was not
                // found.
                return true;
            }
            finally
            {
                if (bToDBrollback)
                {
                    Connection.RollbackTrans("SC_MarkCallComplete", bToDBrollback);
                }
            }
        }

        // Overload without the report labor dates
        public static bool SC_MarkCallComplete(int lCallID, DateTime dCloseDate)
        {
            return SC_MarkCallComplete(lCallID, dCloseDate, Basic.IDNull, Basic.DateNull, Basic.DateNull, Basic.DateNull);

        }
				


        /********************************************************************
        '  Function Name:  SC_ScheduleCall
        '*******************************************************************/
        public static void SC_ScheduleCall(int lCallID,DateTime dt, bool resetResponseTime)
        {
            //local variables
            string sSQL = string.Empty;
            bool bToDBrollback = false;
            bool bCallStatusTechnitian = false;
            int lCallTechnicianID = Basic.IDNull;
            int lServiceHourCodeID = 0;
            Results rs = null;
            //Begin transaction
            try
            {
                Connection.BeginTrans("SC_ScheduleCall", ref bToDBrollback);
                if (Connection.GetResults("SELECT Status, TechnicianID, ServiceHourCodeID FROM SCCalls WHERE CallID = " + lCallID.ToString(), out rs))
                {
                    bCallStatusTechnitian = rs.FieldValueString("Status").Trim().ToUpper() == "D";
                    lCallTechnicianID = rs.FieldValueInt("TechnicianID");
                    lServiceHourCodeID = rs.FieldValueInt("ServiceHourCodeID");
                }
                Connection.CloseResults(rs);

                //if status is D-ispatch
                if (bCallStatusTechnitian)
                {
                    SC_VoidDispatch(lCallTechnicianID, true);
                }
                //if a schedule date is given and the response time should be reset
                if (!(Basic.IsDateNull(dt)) & resetResponseTime)
                {
                    CoShOnHoldCode objShOnHoldCode = new CoShOnHoldCode();
                    // The hold code flagged for reset-on-schedule is used only when it is active
                    // and uses release time for response calculation. The call is put on hold now
                    // and released at once with dt as the response date. That recomputes ReqDate
                    // and the response time from the scheduled date.
                    objShOnHoldCode.LoadResetResponseOnScheduleRecord();
                    if (objShOnHoldCode.UseReleaseTimeForResponseCalc && objShOnHoldCode.Active)
                    {
                        DateTime dtmReleaseDate = dt;
                        int lHoldID = 0;
                        // dblWorkHours starts at 0 and goes by ref as the response time passed to
                        // CustomerWorkDateAdd during the release.
                        double dblWorkHours = 0;
                        int lCustomerTimeZoneCodeID = 0;
                        // SC_OnHoldSetCall only holds a call in status P or S, and
                        // SC_OnHoldReleaseCall only releases a call in H. Both open their own
                        // named transactions inside this one.
                        SC_OnHoldSetCall(lCallID, objShOnHoldCode.ID, System.DateTime.Now);
                        // The hold ID is read back from SCCalls, where SC_OnHoldSetCall stored it,
                        // so the release closes that same SCQReportHolds row.
                        lHoldID = Connection.GetSingleDBValueInt("ReportHoldID", "SCCalls","CallID=" + lCallID);
                        SC_OnHoldReleaseCall(lCallID, Common.AppUserName, dtmReleaseDate, dtmReleaseDate, true, lHoldID, ref lServiceHourCodeID, ref dblWorkHours, ref lCustomerTimeZoneCodeID);
                    }
                }
                //mark the pending call as scheduled
                sSQL = "UPDATE SCCalls SET ";
                sSQL = sSQL + "Status = " + Basic.SQLQuotedString("S");
                // A null date leaves EstStartDate unchanged.
                if (!Basic.IsDateNull(dt))
                {
                    sSQL = sSQL + ", EstStartDate = " + Basic.SQLQuotedDateString(dt);
                }
                // Only a call still in status P becomes S, and calls in any other status are left
                // as they are.
                sSQL = sSQL + " WHERE CallID = " + lCallID.ToString() + " AND Status =" + Basic.SQLQuotedString("P") + "";
                Connection.Execute(sSQL);
                //commit transaction
                Connection.CommitTrans("SC_ScheduleCall", ref bToDBrollback);
            }
            finally
            {
                if (bToDBrollback)
                {
                    Connection.RollbackTrans("SC_ScheduleCall", bToDBrollback);
                }
            }
        }
        /* SC_ScheduleCall: Method to schedule a call
         * Overload without dt */
        public static void SC_ScheduleCall(int lCallID)
        {
            //call schedule call with null date and reset response time = false
            SC_ScheduleCall(lCallID, Basic.DateNull, false);
        }

        /********************************************************************
        '  Function Name:  SC_UnScheduleCall
        '*******************************************************************/
        public static void SC_UnScheduleCall(int lCallID)
        {
            string SQL = string.Empty;

            bool bToDBrollback = false;

            try
            {
                Connection.BeginTrans("SC_UnScheduleCall", ref bToDBrollback);

                SQL = "UPDATE SCCalls SET ";
                SQL = SQL + "Status = " + Basic.SQLQuotedString("P") + " ";
                SQL = SQL + "WHERE CallID = " + lCallID.ToString() + " AND Status = " + Basic.SQLQuotedString("S");

                Connection.Execute(SQL);

                // Assisting technicians are removed even when the status update above matched no
                // row.
                SQL = "DELETE FROM SCCallTechnicians WHERE CallID = " + lCallID.ToString() + " AND Assist = 1 ";

                Connection.Execute(SQL);

                Connection.CommitTrans("SC_UnScheduleCall", ref bToDBrollback);
            }
            finally
            {
                if (bToDBrollback)
                {
                    Connection.RollbackTrans("SC_UnScheduleCall", bToDBrollback);
                }
            }
        }
        /********************************************************************
        '  Function Name:  SC_OnHoldSetCall
        '*******************************************************************/
        public static void SC_OnHoldSetCall(int lCallID, int lOnHoldCodeID, DateTime dtSetTime)
        {
            string SQL = string.Empty;
            bool bToDBrollback = false;
            SQLStatement oStmt = null;
            int lReportHoldID = Basic.IDNull;
            try
            {
                // Get On Hold Code to determine if it has ReleaseTimeForResponseCalc
                CoShOnHoldCode oShOnHoldCode = new CoShOnHoldCode();
                // The hold code is loaded before the transaction. Its two exclusion flags are
                // copied onto the new hold row.
                oShOnHoldCode.Load(lOnHoldCodeID);

                Connection.BeginTrans("SC_OnHoldSetCall", ref bToDBrollback);

                oStmt = new SQLStatement();
                oStmt.Reset("SCQReportHolds");  //Insert Call On Hold Information
                oStmt.addInt("CallID", lCallID);
                oStmt.addInt("OnHoldCodeID", lOnHoldCodeID);
                oStmt.addZNDateTime("SetTime", dtSetTime);
                // ReleaseTime stays null until SC_OnHoldReleaseCall closes the hold.
                oStmt.addZNDateTime("ReleaseTime", Basic.DateNull);
                oStmt.addBool("ExcludeFromResponseTime", oShOnHoldCode.UseReleaseTimeForResponseCalc);
                oStmt.addBool("ExcludeFromResolutionTime", oShOnHoldCode.ExcludeFromResolutionTime);
                oStmt.addString("UpdatorID", Common.AppUserName);
                oStmt.addPreparedString("LastUpdate", "GETDATE()");
                oStmt.addString("CreatorID", Common.AppUserName);
                oStmt.addPreparedString("CreateDate", "GETDATE()");

                // An insert run with true returns the new ReportHoldID, which is stored on the
                // call below.
                lReportHoldID = Connection.ExecuteStatement(oStmt, SQLStatement.StatementType.Insert, true);


                oStmt.Reset("SCCalls"); //Update Call Status
                oStmt.addString("Status", "H");
                // A held call is parked near the top of the order range: Int32.MaxValue - 2 when
                // the hold code has AllowTechRelease = 1, otherwise Int32.MaxValue - 1. Both sit
                // above the Int32.MaxValue - 10 cutoff used when numbering new or released calls,
                // so neither value is ever reused as a base.
                oStmt.addPreparedString("CallOrder", "CASE WHEN (SELECT AllowTechRelease FROM SHOnHoldCodes WHERE OnHoldCodeID = "
                    + lOnHoldCodeID + ") = 1 THEN " + (Int32.MaxValue - 2).ToString() + " ELSE " + (Int32.MaxValue - 1).ToString() + " END ");
                oStmt.addInt("OnHoldCodeID", lOnHoldCodeID);
                oStmt.addInt("ReportHoldID", lReportHoldID);
                oStmt.addString("UpdatorID", Common.AppUserName);
                oStmt.addPreparedString("LastUpdate", "GETDATE()");
                // Only calls in P or S go on hold. The SCQReportHolds row above is inserted even
                // when this update matches no call.
                oStmt.Where.Append("CallID = [@CallID] AND Status IN ([@Status])");
                oStmt.Where.addInt("@CallID", lCallID);
                oStmt.Where.addPreparedString("@Status", Basic.SQLQuotedString("P") + "," + Basic.SQLQuotedString("S"));
                Connection.ExecuteStatement(oStmt, SQLStatement.StatementType.Update, false); 
                oStmt = null;

                Connection.CommitTrans("SC_OnHoldSetCall", ref bToDBrollback);
            }
            finally
            {
                if (bToDBrollback)
                {
                    Connection.RollbackTrans("SC_OnHoldSetCall", bToDBrollback);
                }
            }

        }

        /// <summary>
        /// lServiceHourCodeID and lCustomerTimeZoneCodeID are only read. dResponseTime goes by ref
        /// into CustomerWorkDateAdd.
        /// </summary>
        public static void SC_OnHoldReleaseCall(int lCallID, string strReleaserID, DateTime dtmReleaseDate, DateTime dtmResponseTimeCalcDate, bool bUseForResponseTimeCalcs, int lReportHoldID, ref int lServiceHourCodeID, ref double dResponseTime, ref int lCustomerTimeZoneCodeID)
        {
            string SQL = string.Empty;

            string strExtraStatusSQL = "P";

            bool bToDBrollback = false;

            CoShServiceHours oServiceHours = null;
            SQLStatement oStmt = null;

            // Both dates are read before the transaction opens.
            System.DateTime overrideDate = Connection.GetSingleDBValueNZDateTime("ResponseCalcOverrideDate", "SCCalls", "CallID = " + lCallID);
            System.DateTime estStartDate = Connection.GetSingleDBValueNZDateTime("EstStartDate", "SCCalls", "CallID = " + lCallID);

            try
            {
                Connection.BeginTrans("SC_OnHoldReleaseCall", ref bToDBrollback);

                // With IDNull no hold row is closed. The row's ReleaseTime gets the response
                // calculation date, not dtmReleaseDate.
                if (lReportHoldID != Basic.IDNull)
                {
                    oStmt = new SQLStatement();
                    oStmt.Reset("SCQReportHolds");
                    oStmt.addZNDateTime("ReleaseTime", dtmResponseTimeCalcDate);
                    oStmt.addString("UpdatorID", Common.AppUserName);
                    oStmt.addPreparedString("LastUpdate", "GETDATE()");
                    oStmt.Where.Append("CallID = [@CallID] AND ReportHoldID = [@ReportHoldID]");
                    oStmt.Where.addInt("@CallID", lCallID);
                    oStmt.Where.addInt("@ReportHoldID", lReportHoldID);
                    Connection.ExecuteStatement(oStmt, SQLStatement.StatementType.Update, false);
                }
                oStmt = null;
                SQL = "UPDATE SCCalls SET ";
                // The released call moves off its parked on-hold order to the technician's next
                // free slot below Int32.MaxValue - 10, using the same rule as a new call. Example:
                // with open orders 3 and 4, it becomes 5.
                SQL = SQL + "CallOrder = (SELECT COALESCE(MAX(CallOrder)+1,1) FROM SCCalls WHERE TechnicianID = (SELECT TechnicianID FROM SCCalls WHERE CallID = " + lCallID.ToString() + ") AND CallOrder < " + (Int32.MaxValue - 10).ToString() + "), ";
                SQL = SQL + "OnHoldReleaseDate = " + AuSQL.Au_ExpDate(dtmReleaseDate) + ",";
                SQL = SQL + "OnHoldReleaserID = " + Basic.SQLQuotedString(strReleaserID) + ",";
                SQL = SQL + "ReportHoldID = null, ";
                SQL = SQL + "UpdatorID = " + Basic.SQLQuotedString(Common.AppUserName) + ",";
                SQL = SQL + "LastUpdate = GETDATE() ";

                DateTime dtReqDate = Basic.DateNull;

                if (bUseForResponseTimeCalcs == true)
                {
                    oServiceHours = new CoShServiceHours();

                    // ReqDate is the response calculation date plus dResponseTime in the
                    // customer's service hours and time zone.
                    dtReqDate = oServiceHours.CustomerWorkDateAdd(lServiceHourCodeID, dtmResponseTimeCalcDate, ref dResponseTime, lCustomerTimeZoneCodeID);

                    oServiceHours = null;

                    // An override date still in the future returns the call to S instead of P.
                    if (overrideDate > System.DateTime.Now)
                    {
                        strExtraStatusSQL = "S";
                    }

                    // An earlier override date moves forward to the calculation date. EstStartDate
                    // moves too, but only when it is set and earlier.
                    if (overrideDate < dtmResponseTimeCalcDate)
                    {
                        SQL = SQL + ",ResponseCalcOverrideDate = " + AuSQL.Au_ExpDate(dtmResponseTimeCalcDate);
                        if (estStartDate != Basic.DateNull && estStartDate < dtmResponseTimeCalcDate)
                        {
                            SQL = SQL + ",EstStartDate = " + AuSQL.Au_ExpDate(dtmResponseTimeCalcDate);
                        }
                    }
                    SQL += ",UntilDueLastCalcDate = NULL ";
                    //reset priority
                    SQL += ",PriorityID = ISNULL(StartPriorityID,PriorityID) ";
                    SQL = SQL + ",ReqDate  = " + AuSQL.Au_ExpDate(dtReqDate);

                }
                SQL = SQL + ",Status = " + Basic.SQLQuotedString(strExtraStatusSQL);

                // Only a call in H is changed. The hold row above is updated even when this
                // matches nothing.
                SQL = SQL + " WHERE CallID = " + lCallID.ToString() + " AND Status IN (" + Basic.SQLQuotedString("H") + ")";
                Connection.Execute(SQL);

                if (bUseForResponseTimeCalcs)
                {
                    // Runs after the call row is updated, inside the same transaction.
                    Connection.Execute("EXEC SC_CallUpdateResponseTime " + lCallID.ToString());
                }
                Connection.CommitTrans("SC_OnHoldReleaseCall", ref bToDBrollback);
            }
            finally
            {
                if (bToDBrollback)
                {
                    Connection.RollbackTrans("SC_OnHoldReleaseCall", bToDBrollback);
                }
            }
        }
        /********************************************************************
        '  Function Name:  SC_MarkCallOKtoBill
        '*******************************************************************/
        public static bool SC_MarkCallOKtoBill(int lCallID, DateTime dCloseDate)
        {
            string SQL = string.Empty;

            bool bToDBrollback = false;
            Results rs = null;
            bool bCallExists = false;

            string strStatus = string.Empty;
            int lCallTechnicianID = Basic.IDNull;

            try
            {
                // The status is read and any dispatch voided before this method's transaction
                // opens.
                if (Connection.GetResults("SELECT Status FROM SCCalls WHERE CallID = " + lCallID.ToString(), out rs))
                {
                    strStatus = rs.FieldValueString("Status").Trim().ToUpper();
                    // bCallExists is true only when the status is D.
                    bCallExists = strStatus == "D";
                }
                Connection.CloseResults(rs);

                if (bCallExists)
                {
                    if (Connection.GetResults("SELECT TechnicianID FROM SCDispatches WHERE CallID = " + lCallID.ToString(), out rs))
                    {
                        lCallTechnicianID = rs.FieldValueInt("TechnicianID");
                    }
                    Connection.CloseResults(rs);

                    // No SCDispatches row means no dispatch is voided.
                    if (lCallTechnicianID != Basic.IDNull)
                    {
                        SC_VoidDispatch(lCallTechnicianID, true);
                    }
                }
                // Invoiced (I) or canceled (X) calls raise an InformationalException before any
                // update. The WHERE clause below excludes them again.
                if (((strStatus == "X") || (strStatus == "I")))
                {
                    throw new InformationalException("Call cannot be invoiced or canceled");
                }


                Connection.BeginTrans("SC_MarkCallOKtoBill", ref bToDBrollback);

                SQL = "UPDATE SCCalls SET ";
                SQL = SQL + "Status = " + Basic.SQLQuotedString("OKB") + ", ";
                SQL = SQL + "CallOrder = " + Int32.MaxValue.ToString() + ", ";
                SQL = SQL + "CloseDate = " + Basic.SQLQuotedDateString(dCloseDate) + " ";
                SQL = SQL + "WHERE CallID = " + lCallID.ToString() + " AND Status NOT IN (" + Basic.SQLQuotedString("I") + "," + Basic.SQLQuotedString("X") + ")";

                Connection.Execute(SQL);

                Connection.CommitTrans("SC_MarkCallOKtoBill", ref bToDBrollback);

                // A CallID with no row reads an empty status, updates nothing, and still returns
                // true.
                return true;
            }

            finally
            {
                if (bToDBrollback)
                {
                    Connection.RollbackTrans("SC_MarkCallOKtoBill", bToDBrollback);
                }
            }
        }

        /********************************************************************
        '  Function Name:  SC_UnMarkCallOKtoBill
        '*******************************************************************/
        public static bool SC_UnMarkCallOKtoBill(int lCallID)
        {
            bool bRetval = false;

            string SQL = string.Empty;

            bool bToDBrollback = false;
            Results rs = null;

            string strStatus = string.Empty;

            try
            {
                if (Connection.GetResults("SELECT Status FROM SCCalls WHERE CallID = " + lCallID.ToString(), out rs))
                {
                    strStatus = rs.FieldValueString("Status").Trim().ToUpper();
                }
                Connection.CloseResults(rs);

                // Only OKB or C calls are reverted to CMP. Any other status returns false without
                // touching the database.
                if ((strStatus != "OKB") && (strStatus != "C")) { return bRetval; }

                Connection.BeginTrans("SC_UnMarkCallOKtoBill", ref bToDBrollback);

                SQL = "UPDATE SCCalls SET ";
                SQL = SQL + "Status = " + Basic.SQLQuotedString("CMP") + " ";
                SQL = SQL + "WHERE CallID = " + lCallID.ToString() + " AND Status IN (" + Basic.SQLQuotedString("OKB") + "," + Basic.SQLQuotedString("C") + ")";

                Connection.Execute(SQL);

                Connection.CommitTrans("SC_UnMarkCallOKtoBill", ref bToDBrollback);

                return true;
            }
            finally
            {
                if (bToDBrollback)
                {
                    Connection.RollbackTrans("SC_UnMarkCallOKtoBill", bToDBrollback);
                }
            }
        }
        /********************************************************************
        '  Function Name: SC_ReactivateCall
        '*******************************************************************/
        public static void SC_ReactivateCall(int lngCallID)
        {
            string SQL = string.Empty;

            bool bToDBrollback = false;

            try
            {
                Connection.BeginTrans("SC_ReactivateCall", ref bToDBrollback);

                Command oCommand = new Command();

                oCommand.SetProcedure("SC_ReactivateCall", 1);
                oCommand.AddInt("@vi_CallID", lngCallID);

                Connection.ExecuteCommand(oCommand);

                oCommand = null;

                Connection.CommitTrans("SC_ReactivateCall", ref bToDBrollback);
            }

            finally
            {
                if (bToDBrollback)
                {
                    Connection.RollbackTrans("SC_ReactivateCall", bToDBrollback);
                }
            }
        }

        /// <summary>
        /// Post the cancel to the database
        /// </summary>
        /// <param name="lCallID">call ID to cancel</param>
        /// <param name="lCancelCodeID">Cancel code ID to cancel the call</param>
        /// <param name="dCancelDate">Cancel date</param>
        /// <param name="strComments">Comments to save on the cancel</param>
        public static void SC_PostCancel(int lCallID, int lCancelCodeID, DateTime dCancelDate, string strComments)
        {
            Command oCommand = new Command();
            bool bToDBrollback = false;

            try
            {
                Connection.BeginTrans("SC_PostCancel", ref bToDBrollback);

                oCommand.SetProcedure("SC_PostCancel", 5);
                oCommand.AddString("@vs_UserID", Common.AppUserName, 8);
                oCommand.AddInt("@vi_CallID", lCallID);
                oCommand.AddInt("@vi_CancelCodeID", lCancelCodeID);
                oCommand.AddDateTime("@vd_CancelDate", dCancelDate);
                oCommand.AddString("@vs_Comments", strComments, 512);

                Connection.ExecuteCommand(oCommand);
                oCommand = null;

                Connection.CommitTrans("SC_PostCancel", ref bToDBrollback);
            }
            finally
            {
                if (bToDBrollback)
                {
                    Connection.RollbackTrans("SC_PostCancel", bToDBrollback);
                }
            }
        }
        /********************************************************************
        '  Function Name:  SC_VoidCancel
        '*******************************************************************/
        public static void SC_VoidCancel(int lCallID)
        {
            Command oCommand = new Command();
            bool bToDBrollback = false;

            try
            {
                Connection.BeginTrans("SC_VoidCancel", ref bToDBrollback);

                oCommand.SetProcedure("SC_VoidCancel", 2);
                oCommand.AddString("@vs_UserID", Common.AppUserName, 8);
                oCommand.AddInt("@vi_CallID", lCallID);

                Connection.ExecuteCommand(oCommand);
                oCommand = null;

                Connection.CommitTrans("SC_VoidCancel", ref bToDBrollback);
            }
            finally
            {
                if (bToDBrollback)
                {
                    Connection.RollbackTrans("SC_VoidCancel", bToDBrollback);
                }
            }
        }
        /// <summary>
        /// Update the PM's
        /// </summary>
        /// <param name="lEquipmentID">Equipment ID to update</param>
        /// <param name="dDate">Date to update the record with</param>
        /// <param name="oMRG">Used to pass the meter reading group information</param>
        /// <param name="strCallNumber">Call number</param>
       
        public static void SC_UpdateEquipmentPMs(int lEquipmentID, DateTime dDate, CoMTMeterReadingGroup oMRG, string strCallNumber)
        {
            string SQL = "";
            bool bToDBrollback = false;
            try
            {
                //#1 Update PMDueClicks for all PMMeterTypes attached to Equipement and its PMDateDue
                if (oMRG != null)
                {
                    // All meter updates and the date update are joined into one SQL string and run
                    // in a single transaction. PMDueClicks becomes the current reading plus the
                    // interval, so a reading of 12000 with an interval of 5000 gives 17000.
                    for (int i = 0; i < oMRG.Count; i++)
                    {
                        SQL = SQL + " UPDATE MTMeters SET PMDueClicks = " + oMRG[i].Display.ToString() +
                                                    " + PMIntervalClicks WHERE DoPMByClicks <> 0 and MeterID = " + oMRG[i].MeterID.ToString() + "  \r\n";
                    }
                }
                //#2 Update PMDateDue, rolled from the current PMDateDue or from the given date
                if (Core.GetRegValueEZDouble(Core.REG_SUBKEY_ENUM.SC, "RollPMDateFromPMDueDate") == 1)
                {
                    SQL = SQL + " UPDATE SCEquipments SET PMDateDue = DATEADD(day, PMDateInterval,ISNULL(PMDateDue," + Basic.SQLQuotedDateString(dDate) + ")) WHERE PMUseDate <> 0 AND EquipmentID = " + lEquipmentID.ToString() + "";
                }
                else
                {
                    SQL = SQL + " UPDATE SCEquipments SET PMDateDue = DATEADD(day, PMDateInterval," + Basic.SQLQuotedDateString(dDate) + ") WHERE PMUseDate <> 0 AND EquipmentID = " + lEquipmentID.ToString() + "";
                }

                Connection.BeginTrans("SC_UpdateEquipmentPMs", ref bToDBrollback);
                Connection.Execute(SQL);
                Connection.CommitTrans("SC_UpdateEquipmentPMs", ref bToDBrollback);

            }
            finally
            {
                if (bToDBrollback)
                {
                    Connection.RollbackTrans("SC_UpdateEquipmentPMs", bToDBrollback);
                }
            }
        }

        /// <summary>
        /// Update SCMessageFormat
        /// </summary>
        /// <param name="strField">Name of the field</param>
        /// <param name="strLabel">Label</param>
        /// <param name="bInclude">whether to include</param>
        /// <param name="strRank">Rank</param>
       
        public static void SC_UpdateTextMsgFormat(string strField, string strLabel, bool bInclude, string strRank)
        {
            bool bToDBrollback = false;
            try
            {
                Connection.BeginTrans("SC_UpdateTextMsgFormat", ref bToDBrollback);

                string SQL = "UPDATE SCMessageFormat";
                SQL = SQL + " SET Label = " + Basic.SQLQuotedString(strLabel);
                // Include is stored as 1 or 0, and only rows with 1 are read by the message
                // builders.
                SQL = SQL + ", Include = " + ((bInclude == true) ? 1 : 0).ToString();
                SQL = SQL + ", Rank = " + Basic.SQLQuotedString(strRank);
                SQL = SQL + " WHERE Description = " + Basic.SQLQuotedString(strField);
                Connection.Execute(SQL);

                Connection.CommitTrans("SC_UpdateTextMsgFormat", ref bToDBrollback);
            }
            finally
            {
                if (bToDBrollback)
                {
                    Connection.RollbackTrans("SC_UpdateTextMsgFormat", bToDBrollback);
                }
            }
        }
        /*
        Gets the text to send in the text message
        */
        public static string SC_GetTextMsgMessage(int lCallID, int lCustomerTimeZoneCodeID)
        {
            string SQL = string.Empty;
            Results rs = null;
            string strFieldDelimiter = string.Empty;
            StringBuilder sbTextMsgMessage = new StringBuilder();
            List<String> aLabel = new List<String>();
            List<String> aFields = new List<String>();

            //get the list of fields to include in the text message
            SQL = "SELECT * FROM SCMessageFormat WHERE Include = 1 ORDER BY Rank ASC";
            // Labels and query aliases are parallel lists in Rank order, so index i of each
            // belongs to the same entry.
            if (Connection.GetResults(SQL, out rs))
            {
                while (rs.HasMoreRecords())
                {
                    aLabel.Add(rs.FieldValueString("Label"));
                    aFields.Add(rs.FieldValueString("QueryAlias"));
                    rs.MoveNext();
                }
            }
            Connection.CloseResults(rs);

            strFieldDelimiter = Core.GetRegValueEZString(Core.REG_SUBKEY_ENUM.SC, "FieldDelimiter");
            // With FieldDelimiterCrLf on, each delimiter is preceded by a newline.
            if (Core.GetRegValueEZBool(Core.REG_SUBKEY_ENUM.SC, "FieldDelimiterCrLf"))
            {
                strFieldDelimiter = System.Environment.NewLine + strFieldDelimiter;
            }

            //now get text message information
            SQL = "EXEC SC_GetDataForTextMsg " + lCallID.ToString();
            string strField = string.Empty;
            DateTime dtSource = Basic.DateNull;
            // Only the first row of the procedure's result is used.
            if (Connection.GetResults(SQL, out rs))
            {
                sbTextMsgMessage = new StringBuilder("");
                strField = "";
                for (int i = 0; i < aLabel.Count; i++)
                {
                    for (int j = 0; j < rs.ColumnCount(); j++)
                    {
                        // An alias must equal a column name exactly, since the comparison is
                        // case-sensitive. An unmatched alias adds nothing, but the delimiter after
                        // it is still added.
                        if (rs.FieldName(j) == aFields[i])
                        {
                            switch (rs.FieldName(j))
                            {
                                case "EstStartDate":
                                case "Date":
                                    dtSource = rs.FieldValueDateTime(j);
                                    // Date columns are converted from database time to the
                                    // customer's time zone before formatting.
                                    strField = TimeZones.DBToCustomer(dtSource, lCustomerTimeZoneCodeID).ToString().Trim();
                                    break;
                                default:
                                    strField = rs.FieldValueString(j);
                                    break;
                            }
                            sbTextMsgMessage.Append(aLabel[i] + strField);
                            break;
                        }
                    }
                    // The delimiter goes between entries, not after the last: three fields with
                    // "|" give "A1|B2|C3". An empty value still gets its label.
                    if (i != aLabel.Count - 1)
                    {
                        sbTextMsgMessage.Append(strFieldDelimiter);
                    }
                }
            }
            Connection.CloseResults(rs);
            return sbTextMsgMessage.ToString();
        }

        /*
        Gets the call info to send in the email message
        */
        public static string SC_GetEmailCallMsgMessage(int lCallID)
        {
            string SQL = string.Empty;
            Results rs = null;
            string strFieldDelimiter = string.Empty;
            StringBuilder sbTextMsgMessage = new StringBuilder();
            string strField = string.Empty;
            List<String> aLabel = new List<String>();
            List<String> aFields = new List<String>();

            //get the list of fields to include in the text message
            SQL = "SELECT * FROM SCMessageFormat WHERE Include = 1 ORDER BY Rank ASC";
            if (Connection.GetResults(SQL, out rs))
            {
                while (rs.HasMoreRecords())
                {
                    aLabel.Add(rs.FieldValueString("Label"));
                    aFields.Add(rs.FieldValueString("QueryAlias"));
                    rs.MoveNext();
                }
            }
            Connection.CloseResults(rs);

            //separate fields in email message with newline
            strFieldDelimiter = System.Environment.NewLine;

            //now get text message information
            SQL = "EXEC SC_GetDataForTextMsg " + lCallID.ToString();
            if (Connection.GetResults(SQL, out rs))
            {
                for (int i = 0; i < aLabel.Count; i++)
                {
                    for (int j = 0; j < rs.ColumnCount(); j++)
                    {
                        if (rs.FieldName(j) == aFields[i])
                        {
                            // Unlike the text message, empty values are skipped along with their
                            // label. Dates are not converted to the customer's time zone. Every
                            // entry, including the last, ends with a newline.
                            strField = ((object)rs.FieldValue(j)).ToString().Trim();
                            if (strField == "")
                            {
                                break;
                            }
                            else
                            {
                                sbTextMsgMessage.Append(aLabel[i] + strField + strFieldDelimiter);
                                break;
                            }
                        }
                    }
                }
            }
            Connection.CloseResults(rs);
            return sbTextMsgMessage.ToString();
        }

        /*
        Gets the text to use as the subject of the email sent
        */
        public static string SC_GetTextMsgSubject(int lCallID)
        {
            //local variables
            StringBuilder sbTextMsgSubject = new StringBuilder();
            SQLString oStmt = new SQLString();
            Results rs = null;
            string strField = string.Empty;
            string strFieldName = string.Empty;

            //get the subject field
            strFieldName = Core.GetRegValueEZString(Core.REG_SUBKEY_ENUM.SC, "SubjectField");

            //find the query name of the subject
            oStmt.Append("SELECT TOP 1 QueryAlias FROM SCMessageFormat WHERE Description = [@Description] ORDER BY Rank ASC");
            oStmt.addString("@Description", strFieldName);
            strField = Connection.GetSingleDBValueNZString(oStmt.getSQLString());

            //now get text message subject for this call
            oStmt.Reset();
            oStmt.Append(@"
SELECT c.CallNumber, cu.CustomerName, cu.CustomerNumber, loc.CustomerName as LocCustomerName, loc.CustomerNumber as LocCustomerNumber, c.EstStartDate, e.Contact, e.ContactPhone, c.Caller, 
    c.AddressStreet, c.AddressCity, c.AddressState, c.AddressZip, c.AddressCountry, e.EquipmentNumber, e.SerialNumber, 
    Priority = p.Description, CallType = ct.Description, CallDescription = c.Description, 
    bc.BillCode, BillCodeDescription = bc.Description, Territory, TerritoryDescription = t.Description 
FROM SCCalls c 
    INNER JOIN ARCustomers cu ON c.CustomerID = cu.CustomerID     
    INNER JOIN SCPriorities p ON c.PriorityID = p.PriorityID 
    INNER JOIN SCCallTypes ct ON c.CallTypeID = ct.CallTypeID 
    LEFT JOIN SCEquipments e ON c.EquipmentID = e.EquipmentID 
	LEFT JOIN ARCustomers loc ON e.LocationID = loc.CustomerID
    LEFT JOIN SCBillCodes bc ON c.BillCodeID = bc.BillCodeID 
    LEFT JOIN SCTerritories t ON e.TerritoryID = t.TerritoryID 
WHERE c.CallID = [@CallID]");
            oStmt.addInt("@CallID", lCallID);

            string strLabel = string.Empty;
            if (Connection.ExecuteSQLStringWithRs(oStmt, out rs))
            {
                strLabel = Core.NZGetRegValueEZString(Core.REG_SUBKEY_ENUM.SC, "SubjectLabel");
                if (strLabel.Length > 0)
                {
                    // The last character of the label is dropped, so "Call: " becomes "Call:".
                    sbTextMsgSubject = new System.Text.StringBuilder(strLabel.Substring(0, strLabel.Length - 1));
                }
                // Only the matching column's value is appended. With no match the subject is the
                // label alone, and an unknown call gives an empty subject.
                for (int j = 0; j < rs.ColumnCount(); j++)
                {
                    if (rs.FieldName(j) == strField)
                    {
                        sbTextMsgSubject.Append(rs.NZFieldValueString(j));
                        break;
                    }
                }
            }
            Connection.CloseResults(rs);

            return sbTextMsgSubject.ToString();
        }
        /// <summary>
        /// This sub routine creates the command object for the SC_GetCallInfo procedure
        /// </summary>
        /// <param name="iIndex">specifies which statement of the procedure to use</param>
        /// <param name="iWorkOrderID">ID of a work order</param>
        /// <param name="iCustomerID">ID of a customer</param>
        /// <param name="iReportBillGroupID">ID of a report bill group</param>
        /// <param name="iEquipID">ID of an SCEquipment</param>
        /// <param name="iItemID">ID of an ICItem inventory item</param>
        /// <param name="iLocationID">ID of the location customer</param>
        /// <returns>the command</returns>
       
        public static Command SC_GetCallSQLStatement(int iIndex, int iWorkOrderID, int iCustomerID, int iReportBillGroupID, int iEquipID, int iItemID, int iLocationID)
        {   
            Command oCommand = new Command();
            //set the procedure
            oCommand.SetProcedure("SC_GetCallInfo", 7);
            //set the parameters
            oCommand.AddInt("@v_iIndex", iIndex);
            oCommand.AddInt("@v_iWorkOrderID", iWorkOrderID);
            oCommand.AddInt("@v_iCustomerID", iCustomerID);
            oCommand.AddInt("@v_iBillGroupID", iReportBillGroupID);
            oCommand.AddInt("@v_iEquipmentID", iEquipID);
            oCommand.AddInt("@v_iItemID", iItemID);
            oCommand.AddInt("@v_iLocationID", iLocationID);
            return oCommand;
        }

        /*******************
        * Description: calls SC_GetCallSQLStatement(iIndex, iWorkOrderID, iCustomerID, iReportBillGroupID, iEquipID, iItemID, iLocationID)
        */
        public static Command SC_GetCallSQLStatement(int lIndex, int lWorkOrderID, int lCustomerID, int lReportBillGroupID)
        {
            // Missing IDs are passed as Basic.IDNull.
            return SC_GetCallSQLStatement(lIndex, lWorkOrderID, lCustomerID, lReportBillGroupID, Basic.IDNull, Basic.IDNull, Basic.IDNull);
        }
        /*******************
         * Description: calls SC_GetCallSQLStatement(iIndex, iWorkOrderID, iCustomerID, iReportBillGroupID, iEquipID, iItemID, iLocationID)
         * */
        public static Command SC_GetCallSQLStatement(int lIndex, int lWorkOrderID, int lCustomerID)
        {
            return SC_GetCallSQLStatement(lIndex, lWorkOrderID, lCustomerID, Basic.IDNull, Basic.IDNull, Basic.IDNull, Basic.IDNull);
        }
        /*******************
         * Description: calls SC_GetCallSQLStatement(iIndex, iWorkOrderID, iCustomerID, iReportBillGroupID, iEquipID, iItemID, iLocationID)
         * */
        public static Command SC_GetCallSQLStatement(int lIndex, int lWorkOrderID)
        {
            return SC_GetCallSQLStatement(lIndex, lWorkOrderID, Basic.IDNull, Basic.IDNull, Basic.IDNull, Basic.IDNull, Basic.IDNull);
        }
        /*******************
        * Description: calls SC_GetCallSQLStatement(iIndex, iWorkOrderID, iCustomerID, iReportBillGroupID, iEquipID, iItemID, iLocationID)
        * */
        public static Command SC_GetCallSQLStatement(int lIndex)
        {
            return SC_GetCallSQLStatement(lIndex, Basic.IDNull, Basic.IDNull, Basic.IDNull, Basic.IDNull, Basic.IDNull, Basic.IDNull);
        }

        /// <summary>
        /// Checks to see if an itemID is covered by a billcode
        /// </summary>
        /// <param name="lngItemID">Item ID to check</param>
        /// <param name="lngBillCodeID">Billcode ID to check</param>
        /// <returns></returns>
        /// 
        public static bool SC_IsItemCoveredByBillCode(int lngItemID, int lngBillCodeID)
        {
            bool bRetval = false;

            int lngItemSupplyCoverageCodeID = Basic.IDNull;
            int lngItemPartsCoverageCodeID = Basic.IDNull;

            Results rs = null;
            string strSql = string.Empty;
            if (Connection.GetResults("SELECT ServiceCodeID FROM ICItems WHERE ItemID = " + lngItemID.ToString(), out rs))
            {
                lngItemSupplyCoverageCodeID = rs.NZFieldValueInt("ServiceCodeID");

                if (lngItemSupplyCoverageCodeID == Basic.IDNull)
                {
                    bRetval = false;
                    Connection.CloseResults(rs);
                    return bRetval;
                }
            }
            Connection.CloseResults(rs);

            // Checks if item is covered
            strSql = " SELECT 1 " +
                     " FROM   SCBillingSupplyCoverageCodeItemExceptions cc " +
                             " INNER JOIN SCBillCodes bc ON bc.SupplyCoverageCodeID = cc.SupplyCoverageCodeID AND bc.BillCodeID = " + lngBillCodeID.ToString() +
                     " WHERE  cc.IsCovered = 0 " +
                              " AND cc.ItemID = " + lngItemID.ToString() +
                     " UNION ALL " +
                     " SELECT 1 " +
                     " FROM   SCBillingPartsCoverageCodeItemExceptions cc " +
                              " INNER JOIN SCBillCodes bc ON bc.PartsCoverageCodeID = cc.PartsCoverageCodeID AND bc.BillCodeID = " + lngBillCodeID.ToString() +
                     " WHERE  cc.IsCovered = 0 " +
                              " AND cc.ItemID = " + lngItemID.ToString();
            if (Connection.GetResults(strSql, out rs))
            {
                bRetval = false;
                Connection.CloseResults(rs);
                return bRetval;
            }

            //check if item is excepted
            strSql = " SELECT 1 " +
                     " FROM   SCBillingSupplyCoverageCodeItemExceptions cc " +
                              " INNER JOIN SCBillCodes bc ON bc.SupplyCoverageCodeID = cc.SupplyCoverageCodeID AND bc.BillCodeID = " + lngBillCodeID.ToString() +
                     " WHERE  cc.IsCovered = 1 " +
                              " AND cc.ItemID = " + lngItemID.ToString() +
                     " UNION ALL " +
                     " SELECT 1 " +
                     " FROM   SCBillingPartsCoverageCodeItemExceptions cc " +
                              " INNER JOIN SCBillCodes bc ON bc.PartsCoverageCodeID = cc.PartsCoverageCodeID AND bc.BillCodeID = " + lngBillCodeID.ToString() +
                     " WHERE  cc.IsCovered = 1 " +
                              " AND cc.ItemID = " + lngItemID.ToString();
            if (Connection.GetResults(strSql, out rs))
            {
                bRetval = true;
                Connection.CloseResults(rs);
                return bRetval;
            }

            // item not found in exception
            strSql = " SELECT 1 " +
                     " FROM   SCBillingSupplyCoverageCodeServiceCodeOptions cc " +
                              " INNER JOIN SCBillCodes bc ON bc.SupplyCoverageCodeID = cc.SupplyCoverageCodeID AND bc.BillCodeID = " + lngBillCodeID.ToString() +
                              " INNER JOIN ICItems i ON i.ServiceCodeID = cc.ServiceCodeID AND i.ItemID = " + lngItemID.ToString() +
                     " WHERE  cc.IsCovered = 0 " +
                     " UNION ALL " +
                     " SELECT 1 " +
                     " FROM   SCBillingPartsCoverageCodeServiceCodeOptions cc " +
                              " INNER JOIN SCBillCodes bc ON bc.PartsCoverageCodeID = cc.PartsCoverageCodeID AND bc.BillCodeID = " + lngBillCodeID.ToString() +
                              " INNER JOIN ICItems i ON i.ServiceCodeID = cc.ServiceCodeID AND i.ItemID = " + lngItemID.ToString() +
                     " WHERE  cc.IsCovered = 0 ";
            // Reached only when no item-level exception exists for either coverage code, so these
            // rows apply through the item's service code.
            if (Connection.GetResults(strSql, out rs))
            {
                bRetval = false;
                Connection.CloseResults(rs);
                return bRetval;
            }

            strSql = " SELECT 1 " +
                     " FROM   SCBillingSupplyCoverageCodeServiceCodeOptions cc " +
                              " INNER JOIN SCBillCodes bc ON bc.SupplyCoverageCodeID = cc.SupplyCoverageCodeID AND bc.BillCodeID = " + lngBillCodeID.ToString() +
                              " INNER JOIN ICItems i ON i.ServiceCodeID = cc.ServiceCodeID AND i.ItemID = " + lngItemID.ToString() +
                     " WHERE  cc.IsCovered = 1 " +
                     " UNION ALL " +
                     " SELECT 1 " +
                     " FROM   SCBillingPartsCoverageCodeServiceCodeOptions cc " +
                              " INNER JOIN SCBillCodes bc ON bc.PartsCoverageCodeID = cc.PartsCoverageCodeID AND bc.BillCodeID = " + lngBillCodeID.ToString() +
                              " INNER JOIN ICItems i ON i.ServiceCodeID = cc.ServiceCodeID AND i.ItemID = " + lngItemID.ToString() +
                     " WHERE  cc.IsCovered = 1 ";
            if (Connection.GetResults(strSql, out rs))
            {
                bRetval = true;
                Connection.CloseResults(rs);
                return bRetval;
            }
            Connection.CloseResults(rs);
            return bRetval;
        }
        /********************************************************************
        '  Function Name:  SC_CopyToSCQReports
        '*******************************************************************/
        public static void SC_CopyToSCQReports(int lReportBillGroupID)
        {
            bool bToDBrollback = false;
            try
            {
                Connection.BeginTrans("SC_CopyToSCQReports", ref bToDBrollback);

                Command oCommand = new Command();
                oCommand.SetProcedure("SC_CopyToSCQReports", 3);
                oCommand.AddString("@vs_UserID", Common.AppUserName, 8);
                oCommand.AddInt("@li_ReportBillGroupID", lReportBillGroupID);
                // @vb_TempMove is always passed as true from here.
                oCommand.AddBool("@vb_TempMove", true);

                Connection.ExecuteCommand(oCommand);
                oCommand = null;

                Connection.CommitTrans("SC_CopyToSCQReports", ref bToDBrollback);
            }
            finally
            {
                if (bToDBrollback)
                {
                    Connection.RollbackTrans("SC_CopyToSCQReports", bToDBrollback);
                }
            }
        }
        /********************************************************************
        '  Function Name:  SC_DeleteFromSCQReports
        '*******************************************************************/
        public static void SC_DeleteFromSCQReports(int lReportBillGroupID)
        {
            bool bToDBrollback = false;
            try
            {
                Connection.BeginTrans("SC_DeleteFromSCQReports", ref bToDBrollback);

                Command oCommand = new Command();
                oCommand.SetProcedure("SC_DeleteFromSCQReports", 1);
                oCommand.AddInt("@li_ReportBillGroupID", lReportBillGroupID);

                Connection.ExecuteCommand(oCommand);
                oCommand = null;

                Connection.CommitTrans("SC_DeleteFromSCQReports", ref bToDBrollback);
            }
            finally
            {
                if (bToDBrollback)
                {
                    Connection.RollbackTrans("SC_DeleteFromSCQReports", bToDBrollback);
                }
            }
        }
        /* SC_ContractGetTotalPendingAmounts.
         * Returns total amount of pending billings for a specific contract.
         */
        public static currency SC_ContractGetTotalPendingAmounts(int lContractID)
        {
            // Runs outside a transaction, unlike the posting methods above.
            currency mTotalAmount = (currency)0;
            //create command

            Command Cmd = new Command();

            //set procedure

            Cmd.SetProcedure("SC_ContractBSAGetPendingAmounts", 2);

            //add parameters.
            Cmd.AddInt("@vi_ContractID", lContractID);
            Cmd.AddCurrency("@vm_Amount", (currency)0, Command.ParameterDirection.Output);

            //Execute the cmd.
            Connection.ExecuteCommand(Cmd);

            mTotalAmount = Cmd.NZParameterCurrency("@vm_Amount");

            Cmd = null;
            return mTotalAmount;
        }

    }
}
