/*
 * Saves one service call row from a CoSCCall and then brings its related data in line. UpdateCall
 * inserts the call when its ID is unset and updates it otherwise, both through one SQLStatement
 * whose shared columns are added before the branch. It then runs the status library for the
 * requested status, equipment remarks, the call's report and the callback flag, all keyed on the
 * resolved call ID. It ends by writing that ID back onto the call object.
 */
using System;
using DG.DB;
using DG.Utils;
using DG.DB.Utils;

namespace DG.EA.BL
{
    public class CoScWOSvc : ICoScWOSvc
    {
        #region Private Varibles

        private DG.DB.SQLStatement st = new DG.DB.SQLStatement();

        /// <summary>
        /// Used only to save the call's report, keyed on the resolved call ID, after the call row
        /// is written.
        /// </summary>
        private ICoscCallSvc CallService = new CoScCallsSvc();

        #endregion

        #region Methods

        /// <summary>
        /// Updates a service order.
        /// </summary>
        public int UpdateCall(int lngWOID, ref int lBillToID, CoSCCall oCall, double ServerTimeZoneBias)
        {
            // s is reused for each ad hoc query in the method (call number check, CallOrder,
            // contract flags) and is reset between uses; rs holds whichever result set was opened
            // last.
            SQLString s = new SQLString();
            Results rs = null;
            SQLStatement st = null;
            int lCallID = 0;
            // This is ten below Int32.MaxValue, so calls parked at Int32.MaxValue are left out of
            // the MAX used below to number a technician's next call.
            const int MAX_CALL_ORDER = 2147483637;
            bool booExists = false;

            st = new SQLStatement();
            st.Reset("SCCalls");
            st.addZNInt("EquipmentID", oCall.EquipmentID);
            st.addZNInt("ItemID", oCall.ItemID);
            st.addInt("LocationID", oCall.LocationID);
            st.addBool("AutoGenerateEquipOnInvoice", oCall.AutoGenerateEquipOnInvoice);
            st.addZNInt("EquipModelID", oCall.EquipModelID);
            st.addString("EquipSerialNumber", oCall.EquipSerialNumber);
            st.addString("EquipDescription", oCall.EquipItemDescription);
            st.addInt("CustomerID", oCall.CustomerID);
            st.addZNInt("CustomerTimeZoneCodeID", oCall.CustomerTimeZoneCodeID);
            st.addZNDouble("CustomerTimeZoneBias", oCall.CustomerTimeZoneBias);
            st.addBool("CustomerTimezoneDST", oCall.CustomerTimezoneDST);
            st.addZNDouble("ServerTimezoneBias", ServerTimeZoneBias);
            st.addZNInt("ServiceHourCodeID", oCall.CallServiceHourCodeID);
            st.addZNInt("SLACodeID", oCall.ISLACodeID);
            st.addInt("BillToID", lBillToID);
            st.addZNInt("ContractID", oCall.ContractID);
            st.addZNInt("ContractDetailID", oCall.ContractDetailID);
            st.addZNInt("BillCodeID", oCall.BillCodeID);
            st.addString("Caller", oCall.Caller);
            st.addZNInt("CallerContactID", oCall.CallerContactID);
            st.addDateTime("Date", oCall.TransDate);
            st.addDateTime("ReqDate", oCall.ReqDate);
            st.addDateTime("EstStartDate", oCall.EstStartDate);
            st.addString("PONumber", oCall.PONumber);
            st.addInt("TechnicianID", oCall.TechnicianID);
            st.addString("Description", oCall.Description);
            st.addInt("CallTypeID", oCall.CallTypeID);
            st.addInt("EstDuration", oCall.EstDuration);
            st.addInt("PriorityID", oCall.PriorityID);
            st.addString("Notes", oCall.Notes);
            st.addString("AddressStreet", oCall.CallAddress.Street);
            st.addString("AddressCity", oCall.CallAddress.City);
            st.addString("AddressState", oCall.CallAddress.State);
            st.addString("AddressZip", oCall.CallAddress.Zip);
            st.addString("AddressCountry", oCall.CallAddress.Country);
            st.addBool("CallBack", oCall.PCallBack);
            st.addZNInt("CallBackCallID", oCall.CallBackCallID);
            st.addString("CallBackOverriddenByID", oCall.CallBackOverriddenByID);
            st.addBool("CallAlert", oCall.CallAlert);
            st.addString("CallAlertOverriddenByID", oCall.CallAlertOverriddenByID);
            st.addInt("BranchID", oCall.BranchID);
            st.addZNInt("JobID", oCall.JobID);
            // The message is trimmed and then cut to its first 1024 characters before it is
            // stored.
            string osMessage = oCall.Message.Trim();
            if (osMessage.Length > 1024) {
                osMessage = osMessage.Substring(0, 1024);
            }
            st.addString("Message", osMessage);
            st.addZNInt("NoteID", oCall.NoteID);
            st.addInt("NoteFlag", oCall.NoteFlag);
            // Columns added before the branch go into both the INSERT and the UPDATE, so the
            // updator and last-update stamp are written either way.
            st.addString("UpdatorID", DG.Environment.Common.AppUserName);
            st.addPreparedString("LastUpdate", "GetDate()");

            // An unset ID selects the insert path, which takes a fresh CallID from the counter
            // table.
            if (oCall.ID == Basic.IDNull) {
                lCallID = Core.GetCounter("SCCalls", "CallID");

                //---check for unique call number and if call number not unique RETRY
                if (Consts.IsNextRegCounterKey(oCall.CallNumber)) {
                    // The loop draws a new number from the registry counter and repeats while a
                    // call already holds it. It stops when the existence query returns false, so
                    // the number stored is the first drawn number that query did not find.
                    booExists = true;
                    s.Append("SELECT 1 FROM SCCalls WHERE CallNumber = [@CallNumber]");
                    while (booExists) {
                        s.ResetParams();
                        oCall.CallNumber = Core.GetRegCounterEZ(Core.REG_SUBKEY_ENUM.COUNTERS, "C");
                        s.addString("@CallNumber", oCall.CallNumber);
                        if (!Connection.ExecuteSQLStringWithRs(s, out rs)) {
                            booExists = false;
                        }
                        Connection.CloseResults(rs);
                    }
                }

                // A pending call that was requested on hold with an on-hold code set is inserted
                // as H directly.
                if (oCall.TempStatus == "H" && oCall.OnHoldCodeID != Basic.IDNull && oCall.Status.Trim() == "P") {
                    oCall.Status = "H";
                }

                st.addInt("CallID", lCallID);
                st.addInt("WorkOrderID", lngWOID);
                st.addZNInt("MasterCallID", oCall.MasterCallID);
                st.addString("CallNumber", oCall.CallNumber);
                st.addInt("StartPriorityID", oCall.PriorityID);
                st.addString("Status", oCall.Status);
                st.addZNInt("RescheduledCallID", oCall.RescheduledCallID);
                //UntilDue calculation
                st.addZNDouble("DesiredResponseTime", oCall.DesiredResponseTime());
                st.addZNInt("UntilDue", oCall.UntilDue);
                st.addDateTime("UntilDueLastCalcDate", oCall.TransDate);
                st.addString("CreatorID", DG.Environment.Common.AppUserName);
                st.addPreparedString("CreateDate", "GetDate()");

                // CallOrder depends on the requested status. P and S take one past the
                // technician's highest order below MAX_CALL_ORDER, or 1 if there is none; for
                // example, with orders 3 and Int32.MaxValue the new call gets 4. H writes no
                // CallOrder. Every other status parks the call at Int32.MaxValue.
                switch (oCall.TempStatus) {
                    case "P":
                    case "S":
                        s.Reset();
                        s.Append("SELECT COALESCE(MAX(CallOrder) + 1, 1) FROM SCCalls WHERE (CallOrder < " + MAX_CALL_ORDER.ToString() + ") AND (TechnicianID = [@TechnicianID])");
                        s.addInt("@TechnicianID", oCall.TechnicianID);

                        //---get next number for calldefault order
                        if (Connection.ExecuteSQLStringWithRs(s, out rs)) {
                            st.addInt("CallOrder", rs.FieldValueInt(0));
                        }
                        break;
                    case "H":
                        break;
                    default:
                        st.addInt("CallOrder", Int32.MaxValue);
                        break;
                }

                Connection.ExecuteStatement(st, SQLStatement.StatementType.CO_INSERT, false);
                Connection.CloseResults(rs);

                //----INSERT CALL ASSIGNMENT
                st.Reset("SCCallTechnicians");
                // Reset clears the call columns, so this statement inserts only the assignment row
                // for the call's technician, marked as not an assist.
                st.addInt("CallID", lCallID);
                st.addInt("TechnicianID", oCall.TechnicianID);
                st.addBool("Assist", false);
                st.addString("CreatorID", DG.Environment.Common.AppUserName);
                st.addString("UpdatorID", DG.Environment.Common.AppUserName);
                Connection.ExecuteStatement(st, SQLStatement.StatementType.CO_INSERT, false);
                if (oCall.Messages != null) {
                    oCall.Messages.UpdateOneTimeMessages();
                }
                // CloseDate is set on the call object so that the status step below can pass it to
                // SC_MarkCallOKtoBill. It comes from the report if there is one and from the
                // server date otherwise.
                if (oCall.TempStatus == "OKB") {
                    if (oCall.Report != null) {
                        oCall.CloseDate = oCall.Report.CloseDate;
                        st.addDateTime("CloseDate", oCall.CloseDate);
                    } else {
                        oCall.CloseDate = General.GetServerDate();
                    }
                }
            } else {
                lCallID = oCall.ID;
                //---UNTIL DUE
                if (oCall.TransOrReqDateChanged) {
                    st.addZNDouble("DesiredResponseTime", oCall.DesiredResponseTime());
                    st.addPreparedString("UntilDueLastCalcDate", "NULL");
                }
                // CMP, C and OKB set CloseDate on the object and park the call at Int32.MaxValue.
                // The date column is written only when a report supplies it. H applies the hold
                // only for on-hold codes 2 and 3, and other codes leave the status columns as they
                // are. Every other status clears CloseDate.
                switch (oCall.TempStatus) {
                    case "CMP":
                    case "C":
                    case "OKB":
                        if (oCall.Report != null) {
                            oCall.CloseDate = oCall.Report.CloseDate;
                            st.addDateTime("CloseDate", oCall.CloseDate);
                        } else {
                            oCall.CloseDate = General.GetServerDate();
                        }
                        st.addInt("CallOrder", Int32.MaxValue);
                        break;
                    case "H":
                        switch (oCall.OnHoldCodeID) {
                            case 2:
                            case 3:
                                st.addString("Status", "H");
                                st.addZNInt("OnHoldCodeID", oCall.OnHoldCodeID);
                                st.addPreparedString("CloseDate", "NULL");
                                break;
                        }
                        break;
                    default:
                        st.addPreparedString("CloseDate", "NULL");
                        break;
                }
                st.addString("BadSynchData", oCall.BadSynchData);
                // The update is limited to this call's row by its CallID.
                st.Where.Append("CallID = [@CallID]");
                st.Where.addInt("@CallID", lCallID);
                Connection.ExecuteStatement(st, SQLStatement.StatementType.CO_UPDATE, false);
            }
            st = null;

            //----Do Status Flag Updates
            if (oCall.TempStatus == "OKB" && oCall.Status.Trim() != "OKB") {
                if (SCLibrary.SC_MarkCallOKtoBill(lCallID, oCall.CloseDate)) {
                    oCall.Status = "OKB";
                }
            } else {
                if (oCall.TempStatus == "C" && oCall.Status.Trim() != "C") {
                    if (SCLibrary.SC_MarkCallCleared(lCallID, oCall.CloseDate)) {
                        oCall.Status = "C";
                    }
                } else {
                    if ((oCall.TempStatus != "OKB" && oCall.TempStatus != "C") && (oCall.Status.Trim() == "OKB" || oCall.Status.Trim() == "C")) {
                        if (SCLibrary.SC_UnMarkCallOKtoBill(lCallID)) {
                            oCall.Status = "CMP";
                        }
                    } else {
                        if (oCall.TempStatus == "CMP" && oCall.Status.Trim() != "CMP") {
                            if (SCLibrary.SC_MarkCallComplete(lCallID, oCall.CloseDate)) {
                                oCall.Status = "CMP";
                            }
                        }
                    }
                }
            }
            //End Do Status Flag Updates

            //UPDATE EQUIPMENT REMARKS
            if ((oCall.EquipRemarksEdited) && (oCall.EquipmentID > Basic.IDNull)) {
                SCLists.SC_UpdateEquipmentRemarks(oCall.EquipmentID, oCall.EquipNotes);
            }

            //UPDATE REPORT
            if ((oCall.Report != null)) {
                if ((oCall.Report.BillCodeID != oCall.BillCodeID)) {
                    oCall.Report.BillCodeID = oCall.BillCodeID;
                }
                if ((oCall.Report.ContractID != oCall.ContractID)) {
                    oCall.Report.ContractID = oCall.ContractID;
                }
                CallService.UpdateReport(lCallID, oCall.CallNumber, oCall.Report);

            } else if ((oCall.ID > 0 && oCall.UpdateSCQReport)) {
                st = new SQLStatement();
                st.Reset("SCQReports");
                st.addZNInt("BillCodeID", oCall.BillCodeID);
                if (oCall.ContractChanged) {
                    st.addZNInt("ContractID", oCall.ContractID);
                    // The flags are read from the contract when it bills for services and the ID
                    // is positive, and are otherwise all set to false. If the read returns false,
                    // none of the flags are written.
                    if ((oCall.ContractBSABillForServices && oCall.ContractID > 0)) {
                        s.Reset();
                        s.Append("SELECT BSABillforServices, BSALaborDiscount ,BSAMaterialsDiscount " + "   FROM SCContracts WHERE ContractID = [@ContractID]");
                        s.addInt("@ContractID", oCall.ContractID);
                        if (Connection.ExecuteSQLStringWithRs(s, out rs)) {
                            st.addBool("BSABillForServices", rs.FieldValueBool("BSABillForServices"));
                            st.addBool("BSALaborDiscount", rs.NZFieldValueBool("BSALaborDiscount"));
                            st.addBool("BSAMaterialsDiscount", rs.NZFieldValueBool("BSAMaterialsDiscount"));
                        }
                        Connection.CloseResults(rs);
                    } else {
                        st.addBool("BSABillForServices", false);
                        st.addBool("BSALaborDiscount", false);
                        st.addBool("BSAMaterialsDiscount", false);
                    }
                }
                st.Where.Append("CallID = [@CallID]");
                st.Where.addInt("@CallID", oCall.ID);
                Connection.ExecuteStatement(st, SQLStatement.StatementType.CO_UPDATE);
            }

            //---POST CALCULATED CALLBACK FLAG IF THEY DON'T MATCH (SO DB CAN USE SIMPLER SETUP)
            bool lbBool = oCall.PCallBack;
            // The stored PCallBack is saved before CallBack(true) runs. When the two differ, the
            // row is rewritten with PCallBack and CallBackCallID as they stand after that call.
            bool lbCalc = oCall.CallBack(true);
            if (lbCalc != lbBool) {
                st = new SQLStatement();
                st.Reset("SCCalls");
                st.addBool("CallBack", oCall.PCallBack);
                st.addZNInt("CallBackCallID", oCall.CallBackCallID);
                st.Where.Append("CallID = [@CallID]");
                st.Where.addInt("@CallID", lCallID);
                Connection.ExecuteStatement(st, SQLStatement.StatementType.CO_UPDATE);
            }

            // Storing the ID means a later UpdateCall on the same object takes the update path.
            oCall.ID = lCallID;
            return lCallID;
        }

        #endregion
    }
}
