/*
 * Saves a service call report and its child rows to SQL tables, building each write with a
 * DB.SQLStatement that is Reset to a new table before every row. UpdateReport is the whole-report
 * path. It writes the SCQReports row, then labors and their interrupts, materials, problem and
 * repair codes, holds (and the resulting SCCalls hold status), tax details and meter readings, all
 * inside one named transaction. UpdateLabor can also be called alone for one labor line. Callers
 * must clear a call's interrupts with DeleteInterupts before re-saving its labors, because
 * UpdateLabor only inserts interrupt rows.
 */
namespace DG.EA.BL
{
    using System;

    public class CoScCallsSvc : BL.ICoscCallSvc
    {
        /// <summary>
        /// Used as the prefix of the transaction name in UpdateReport. UpdateLabor uses the plain
        /// name "Store" instead.
        /// </summary>
        private string ME_NAME = "CoSCQReport";

        public CoScCallsSvc()
        {
        }

        /// <summary>
        /// Inserts a new SCQReportLabors row when oLabor.ReportLaborID is 0 or less, taking the new
        /// ID from GetCounter; otherwise it updates that row. It then inserts one
        /// SCQReportInterrupts row per interrupt and, after commit, writes the ID back to oLabor.
        /// Existing interrupt rows are not removed here, so the caller must delete them first, as
        /// UpdateReport does through DeleteInterupts.
        /// </summary>
        public void UpdateLabor(int lCallID, CoSCQReportLabor oLabor, string AppUserName)
        {
            // Passed by reference to BeginTrans and CommitTrans. The finally block rolls back only
            // if it is still true after the try.
            bool flag = false;
            try
            {
                int lngReportLaborID = 0;
                DB.SQLStatement statement = null;
                statement = new DB.SQLStatement();
                // A positive ID marks a saved row. Otherwise lngReportLaborID stays 0, which
                // selects the insert branch below.
                if (oLabor.ReportLaborID > 0)
                {
                    lngReportLaborID = oLabor.ReportLaborID;
                }
                statement.Reset("SCQReportLabors");
                statement.addInt("CallID", lCallID);
                statement.addInt("TechnicianID", oLabor.TechnicianID);
                statement.addBool("Assist", oLabor.Assist);
                statement.addZNDateTime("DispatchDate", oLabor.DispatchDate);
                statement.addZNDateTime("ArrivalDate", oLabor._dtArrivalDate);
                statement.addZNDateTime("DepartureDate", oLabor.DepartureDate);
                statement.addDouble("TravelHours", oLabor.TravelHours);
                // -1.0 stands for no reading and is written as a literal SQL NULL; any other value
                // is written as its ToString text. Example: -1.0 becomes NULL, and 1234.5 becomes
                // 1234.5.
                statement.addPreparedString("BeginOdometer", ((oLabor.BeginOdometer == -1.0) ? "NULL" : oLabor.BeginOdometer.ToString()));
                statement.addPreparedString("EndOdometer", ((oLabor.EndOdometer == -1.0) ? "NULL" : oLabor.EndOdometer.ToString()));
                // Rollover is kept only when both readings are present (0 or more). Example: Begin
                // -1, End 500 stores false whatever oLabor.Rollover holds.
                if ((oLabor.BeginOdometer >= 0.0) && (oLabor.EndOdometer >= 0.0))
                {
                    statement.addBool("Rollover", oLabor.Rollover);
                }
                else
                {
                    statement.addBool("Rollover", false);
                }
                statement.addDouble("Mileage", oLabor.Mileage);
                statement.addDouble("BillableMileage", oLabor.BillableMileage);
                statement.addDouble("LaborHours", oLabor.LaborHours);
                statement.addCurrency("LaborRate", oLabor.LaborRate);
                statement.addDouble("ActualHours", oLabor.ActualHours);
                statement.addDouble("InterruptHours", oLabor.InterruptHours);
                statement.addDouble("OvertimeHours", oLabor.OvertimeHours);
                statement.addCurrency("OvertimeRate", oLabor.OvertimeRate);
                statement.addCurrency("BurdenRate", oLabor.BurdenRate);
                statement.addInt("TaxFlagID", oLabor.TaxFlagID);
                statement.addInt("TaxFlag", oLabor.TaxFlag);
                statement.addString("Dispatcher", oLabor.Dispatcher);
                statement.addBool("IsWarrantied", oLabor.IsWarrantied);
                statement.addInt("ActivityCodeID", oLabor.ActivityCodeID);
                statement.addCurrency("Amount", oLabor.Amount);
                statement.addString("Remarks", oLabor.Remarks);
                statement.addString("Notes", oLabor.Notes);
                statement.addBool("ReCalcNeeded", false);
                statement.addZNInt("LaborGroupID", oLabor.LaborGroupID);
                statement.addBool("Responded", oLabor.Responded);
                statement.addString("UpdatorID", AppUserName);
                // The transaction starts only after every column is set, so the counter fetch and
                // the insert or update run inside it.
                DB.Connection.BeginTrans("Store", ref flag);
                if (lngReportLaborID <= 0)
                {
                    // A new row gets its ID from the counter. CreatorID is added only on insert
                    // and is taken from DG.Environment.Common.AppUserName, not from the
                    // AppUserName argument used for UpdatorID.
                    lngReportLaborID = DG.DB.Utils.Core.GetCounter("SCQReportLabors", "ReportLaborID");
                    statement.addInt("ReportLaborID", lngReportLaborID);
                    statement.addString("CreatorID", DG.Environment.Common.AppUserName);
                    DB.Connection.ExecuteStatement(statement, DB.SQLStatement.StatementType.Insert, false);
                }
                else
                {
                    // On update, LastUpdate is set to the server's GETDATE() through a prepared
                    // string, and the row is matched by ReportLaborID.
                    statement.addPreparedString("LastUpdate", "GETDATE()");
                    statement.Where.Append("ReportLaborID = [@ReportLaborID]");
                    statement.Where.addInt("@ReportLaborID", lngReportLaborID);
                    DB.Connection.ExecuteStatement(statement, DB.SQLStatement.StatementType.Update);
                }
                // Each interrupt gets DetailID i + 1, so the first one is 1. Reset switches the
                // shared statement to the interrupts table for every row.
                for (int i = 0; i < oLabor.GetInterrupts().Count; i++)
                {
                    statement.Reset("SCQReportInterrupts");
                    statement.addInt("ReportLaborID", lngReportLaborID);
                    statement.addInt("DetailID", i + 1);
                    statement.addString("Description", oLabor.GetInterrupts()[i].Description);
                    statement.addInt("InterruptCodeID", oLabor.GetInterrupts()[i].InterruptCodeID);
                    statement.addDouble("Hours", oLabor.GetInterrupts()[i].Hours);
                    statement.addString("UpdatorID", DG.Environment.Common.AppUserName);
                    statement.addString("CreatorID", DG.Environment.Common.AppUserName);
                    DB.Connection.ExecuteStatement(statement, DB.SQLStatement.StatementType.Insert, false);
                }
                DB.Connection.CommitTrans("Store", ref flag);
                // Written back only after commit, so an exception earlier leaves the object's ID
                // unchanged.
                oLabor.ReportLaborID = lngReportLaborID;
            }
            finally
            {
                if (flag)
                {
                    DB.Connection.RollbackTrans("Store", flag);
                }
            }
        }

        /// <summary>
        /// Saves a full report in one transaction named ME_NAME + ".Store". It copies the default
        /// meter reading onto the report, works out whether the report row exists, inserts or
        /// updates SCQReports, and then rewrites each child set that is present. When holds are
        /// present it also updates the call's hold status and runs SC_CallUpdateResponseTime. At
        /// the end oReport.CallID holds the call ID used for all child rows.
        /// </summary>
        public void UpdateReport(int lCallID, string strCallNumber, CoSCQReport oReport)
        {
            bool flag = false;
            try
            {
                string cSQL = string.Empty;
                int num3 = 0;
                DB.SQLStatement statement = null;
                statement = new DB.SQLStatement();
                int detailID = 0;
                // The first meter marked IsDefault supplies the report's display, actual and
                // credits values. MeterOverride is true when that reading is not valid, and the
                // break stops at the first default. With no default meter, the report keeps its
                // previous meter values.
                if (oReport.PMeterReadingGroup != null)
                {
                    for (int i = 0; i < oReport.PMeterReadingGroup.Count; i++)
                    {
                        if (oReport.PMeterReadingGroup[i].Meter.IsDefault)
                        {
                            oReport.MeterDisplay = (int)oReport.PMeterReadingGroup[i].Display;
                            oReport.MeterActual = (int)oReport.PMeterReadingGroup[i].Actual;
                            oReport.MeterOverride = !oReport.PMeterReadingGroup[i].IsValid;
                            oReport.CopyCredits = oReport.PMeterReadingGroup[i].Credits;
                            break;
                        }
                    }
                }
                // If the report has no CallID yet, the caller's ID is looked up in SCQReports. The
                // value returned decides between insert (0) and update below.
                if ((oReport.CallID == 0) && (lCallID > 0))
                {
                    oReport.CallID = DB.Connection.GetSingleDBValueNZInt("CallID", "SCQReports", "CallID = " + lCallID.ToString());
                }
                statement = new DB.SQLStatement();
                statement.Reset("SCQReports");
                statement.addInt("CallID", lCallID);
                statement.addString("ReportNumber", oReport.ReportNumber);
                statement.addZNInt("ContractID", oReport.ContractID);
                statement.addBool("BSABillForServices", oReport.BSABillForServices);
                // Discounts are written only when billing for services. Otherwise both are written
                // as 0.0 through addZNDouble.
                if (oReport.BSABillForServices)
                {
                    statement.addDouble("BSALaborDiscount", oReport.BSALaborDisc);
                    statement.addDouble("BSAMaterialsDiscount", oReport.BSAMaterialsDisc);
                }
                else
                {
                    statement.addZNDouble("BSALaborDiscount", 0.0);
                    statement.addZNDouble("BSAMaterialsDiscount", 0.0);
                }
                statement.addZNInt("BillCodeID", oReport.BillCodeID);
                statement.addDate("Date", oReport.TransDate);
                statement.addZNInt("SalesRepID", oReport.SalesRepID);
                // The meter date falls back to TransDate when the reading group has a null date,
                // and the same date goes to both date columns.
                if (oReport.PMeterReadingGroup != null)
                {
                    oReport.MeterDate = DB.Utils.Basic.IsDateNull(oReport.PMeterReadingGroup.ReadingDate) ? oReport.TransDate : oReport.PMeterReadingGroup.ReadingDate;
                    statement.addDate("MeterReadingDate", oReport.MeterDate);
                    statement.addDate("MeterDate", oReport.MeterDate);
                }
                else
                {
                    statement.addZNDate("MeterReadingDate", DB.Utils.Basic.DateNull);
                    statement.addZNDate("MeterDate", DB.Utils.Basic.DateNull);
                }
                // -1 means no reading and is written as SQL NULL, as for labor odometers.
                statement.addPreparedString("MeterDisplay", (oReport.MeterDisplay == -1) ? "NULL" : oReport.MeterDisplay.ToString());
                statement.addPreparedString("MeterActual", (oReport.MeterActual == -1) ? "NULL" : oReport.MeterActual.ToString());
                statement.addBool("MeterOverride", oReport.MeterOverride);
                statement.addDouble("CopyCredits", oReport.CopyCredits);
                statement.addString("IncompleteDescription", oReport.IncompleteDescription);
                statement.addZNInt("IncompleteCodeID", oReport.IncompleteCodeID);
                statement.addDouble("ResponseHours", oReport.ResponseHours);
                statement.addDouble("RepairHours", oReport.RepairHours);
                statement.addDouble("TravelHours", oReport.TravelHours);
                statement.addDouble("DownHours", oReport.DownHours);
                statement.addDouble("NetResolutionHours", oReport.NetResolutionHours);
                statement.addDateTime("CloseDate", oReport.CloseDate);
                statement.addDateTime("OpenDate", oReport.OpenDate);
                statement.addCurrency("TravelBase", oReport.TravelBase);
                statement.addCurrency("TravelRate", oReport.TravelRate);
                statement.addCurrency("MileageRate", oReport.MileageRate);
                statement.addBool("UseBurdenRate", oReport.UseBurdenRate);
                statement.addCurrency("TravelCostPerHour", oReport.TravelCostPerHour);
                statement.addCurrency("TravelCostPerMile", oReport.TravelCostPerMile);
                statement.addString("MiscDescription", oReport.MiscDescription);
                // Each amount is cast through double to DB.currency and passed through
                // RoundCurrency before storage. MiscEarnedAmount is written as 0 every time.
                statement.addCurrency("MiscAmount", DG.Utils.Numeric.RoundCurrency((DB.currency)(double)oReport.MiscAmount));
                statement.addCurrency("MiscEarnedAmount", (DB.currency)0);
                statement.addBool("UseStandardAdjustment", oReport.UseStandardAdjustment);
                statement.addZNInt("TaxCodeID", oReport.TaxCodeID);
                statement.addCurrency("LaborAmount", DG.Utils.Numeric.RoundCurrency((DB.currency)(double)oReport.LaborAmount));
                statement.addCurrency("MaterialAmount", DG.Utils.Numeric.RoundCurrency((DB.currency)(double)oReport.MaterialAmount));
                statement.addCurrency("TravelAmount", DG.Utils.Numeric.RoundCurrency((DB.currency)(double)oReport.TravelAmount));
                statement.addCurrency("TaxAmount", DG.Utils.Numeric.RoundCurrency((DB.currency)(double)oReport.TaxAmount));
                statement.addBool("PreventativeMaintenance", oReport.PreventativeMaintenance);
                statement.addZNInt("DelayCodeID", oReport.DelayCodeID);
                statement.addBool("ReCalcNeeded", false);
                statement.addString("UpdatorID", DG.Environment.Common.AppUserName);
                // The meter copy and the CallID lookup above run before the transaction begins.
                DB.Connection.BeginTrans(this.ME_NAME + ".Store", ref flag);
                // CallID 0 inserts a row under the caller's lCallID. Otherwise the row is updated,
                // and lCallID is replaced by oReport.CallID, so every child row below uses that
                // ID.
                if (oReport.CallID == 0)
                {
                    statement.addString("CreatorID", DG.Environment.Common.AppUserName);
                    DB.Connection.ExecuteStatement(statement, DB.SQLStatement.StatementType.Insert, false);
                }
                else
                {
                    lCallID = oReport.CallID;
                    statement.Where.Append("CallID = [@CallID]");
                    statement.Where.addInt("@CallID", lCallID);
                    DB.Connection.ExecuteStatement(statement, DB.SQLStatement.StatementType.Update);
                }
                // Labor rows are rewritten only when the collection is dirty. All interrupts for
                // the call are deleted first, because UpdateLabor re-inserts them with DetailIDs
                // starting at 1. Items removed from the collection are deleted next, then each
                // remaining labor is either deleted or saved. UpdateLabor begins its own "Store"
                // transaction while this one is open.
                if ((oReport.Labors != null) && oReport.Labors.IsDirty())
                {
                    this.DeleteInterupts(lCallID);
                    for (int j = 0; j < oReport.Labors.DeletedCount; j++)
                    {
                        this.DeleteLabor(oReport.Labors.DeletedItem(j).ReportLaborID);
                    }
                    for (int k = 0; k < oReport.Labors.Count; k++)
                    {
                        if (oReport.Labors[k].Deleted)
                        {
                            this.DeleteLabor(oReport.Labors[k].ReportLaborID);
                        }
                        else
                        {
                            this.UpdateLabor(lCallID, oReport.Labors[k], DG.Environment.Common.AppUserName);
                        }
                    }
                }
                detailID = 0;
                if (oReport.Materials != null)
                {
                    // Removed materials are deleted even when the collection is not dirty.
                    for (int l = 0; l < oReport.Materials.DeletedCount; l++)
                    {
                        oReport.Materials.DeletedItem(l).Delete();
                    }
                    if (oReport.Materials.IsDirty())
                    {
                        // detailID becomes the highest DetailID among current materials. It seeds
                        // the running number that Store receives and returns.
                        for (int m = 0; m < oReport.Materials.Count; m++)
                        {
                            if (oReport.Materials[m].DetailID > detailID)
                            {
                                detailID = oReport.Materials[m].DetailID;
                            }
                        }
                        num3 = detailID;
                        // Each Store call gets the number returned by the previous one. After
                        // material n is stored, every material from index n onward whose
                        // MoveOrderLinkedDetailIndex equals n takes the returned number as its
                        // MoveOrderLinkedDetailID. Example: if item 1 links to index 0 and storing
                        // item 0 returns 7, item 1 gets 7 before it is stored. A link to a later
                        // index is not resolved by this loop.
                        for (int n = 0; n < oReport.Materials.Count; n++)
                        {
                            num3 = oReport.Materials[n].Store(lCallID, num3, strCallNumber);
                            for (int num9 = n; num9 < oReport.Materials.Count; num9++)
                            {
                                if (oReport.Materials[num9].MoveOrderLinkedDetailIndex == n)
                                {
                                    oReport.Materials[num9].MoveOrderLinkedDetailID = num3;
                                }
                            }
                        }
                    }
                }
                // A deleted code is removed by CallID and ProblemCodeID, and a dirty code is
                // inserted. Codes that are neither are left alone, and there is no update path.
                if (oReport.ProblemCodes != null)
                {
                    for (int num10 = 0; num10 < oReport.ProblemCodes.Count; num10++)
                    {
                        if (oReport.ProblemCodes[num10].Deleted)
                        {
                            statement.Reset("SCQReportProblemCodes");
                            statement.Where.Append("CallID = [@CallID]");
                            statement.Where.addInt("@CallID", lCallID);
                            statement.Where.Append("AND ProblemCodeID = [@ProblemCodeID]");
                            statement.Where.addInt("@ProblemCodeID", oReport.ProblemCodes[num10].ProblemCodeID);
                            DB.Connection.ExecuteStatement(statement, DB.SQLStatement.StatementType.Delete, false);
                        }
                        else if (oReport.ProblemCodes[num10].IsDirty)
                        {
                            statement.Reset("SCQReportProblemCodes");
                            statement.addInt("CallID", lCallID);
                            statement.addInt("ProblemCodeID", oReport.ProblemCodes[num10].ProblemCodeID);
                            statement.addString("UpdatorID", DG.Environment.Common.AppUserName);
                            statement.addString("CreatorID", DG.Environment.Common.AppUserName);
                            DB.Connection.ExecuteStatement(statement, DB.SQLStatement.StatementType.Insert, false);
                        }
                    }
                }
                // Same delete-or-insert handling as problem codes, keyed by RepairCodeID.
                if (oReport.RepairCodes != null)
                {
                    for (int num11 = 0; num11 < oReport.RepairCodes.Count; num11++)
                    {
                        if (oReport.RepairCodes[num11].Deleted)
                        {
                            statement.Reset("SCQReportRepairCodes");
                            statement.Where.Append("CallID = [@CallID]");
                            statement.Where.addInt("@CallID", lCallID);
                            statement.Where.Append("AND RepairCodeID = [@RepairCodeID]");
                            statement.Where.addInt("@RepairCodeID", oReport.RepairCodes[num11].RepairCodeID);
                            DB.Connection.ExecuteStatement(statement, DB.SQLStatement.StatementType.Delete, false);
                        }
                        else if (oReport.RepairCodes[num11].IsDirty)
                        {
                            statement.Reset("SCQReportRepairCodes");
                            statement.addInt("CallID", lCallID);
                            statement.addInt("RepairCodeID", oReport.RepairCodes[num11].RepairCodeID);
                            statement.addString("UpdatorID", DG.Environment.Common.AppUserName);
                            statement.addString("CreatorID", DG.Environment.Common.AppUserName);
                            DB.Connection.ExecuteStatement(statement, DB.SQLStatement.StatementType.Insert, false);
                        }
                    }
                }
                // minimumDate tracks the latest ReleaseTime among saved holds whose hold code has
                // UseReleaseTimeForResponseCalc. flag3 records that such a hold was deleted or
                // saved, and flag2 holds the per-hold lookup.
                DateTime minimumDate = DB.Utils.Basic.DateNull;
                DateTime serverDate = DB.Utils.General.GetServerDate();
                bool flag2 = false;
                bool flag3 = false;
                if ((oReport.Holds != null) && (oReport.Holds.Count > 0))
                {
                    for (int num12 = 0; num12 < oReport.Holds.Count; num12++)
                    {
                        flag2 = DB.Connection.GetSingleDBValueBool("UseReleaseTimeForResponseCalc", "ShOnHoldCodes", "OnHoldCodeID = " + oReport.Holds[num12].OnHoldCodeID.ToString());
                        if (oReport.Holds[num12].Deleted)
                        {
                            statement.Reset("SCQReportHolds");
                            statement.Where.Append("CallID = [@CallID]");
                            statement.Where.addInt("@CallID", lCallID);
                            statement.Where.Append("AND ReportHoldID = [@ReportHoldID]");
                            statement.Where.addInt("@ReportHoldID", oReport.Holds[num12].ReportHoldID);
                            DB.Connection.ExecuteStatement(statement, DB.SQLStatement.StatementType.Delete, false);
                            // Deleting a qualifying hold clears minimumDate only if no qualifying
                            // hold has set flag3 before it. A later saved hold can raise
                            // minimumDate again.
                            if (flag2 && !flag3)
                            {
                                minimumDate = DB.Utils.Basic.DateNull;
                                flag3 = true;
                            }
                        }
                        else
                        {
                            // A hold with no SetTime takes the call's TransDate before it is
                            // saved.
                            if (oReport.Holds[num12].SetTime == DB.Utils.Basic.DateNull)
                            {
                                oReport.Holds[num12].SetTime = oReport.Call.TransDate;
                            }
                            statement.Reset("SCQReportHolds");
                            statement.addInt("CallID", lCallID);
                            statement.addInt("OnHoldCodeID", oReport.Holds[num12].OnHoldCodeID);
                            statement.addDateTime("SetTime", oReport.Holds[num12].SetTime);
                            statement.addZNDateTime("ReleaseTime", oReport.Holds[num12].ReleaseTime);
                            statement.addBool("ExcludeFromResolutionTime", oReport.Holds[num12].ExcludeFromResolutionTime);
                            statement.addBool("ExcludeFromResponseTime", oReport.Holds[num12].ExcludeFromResponseTime);
                            statement.addString("UpdatorID", DG.Environment.Common.AppUserName);
                            statement.addPreparedString("LastUpdate", "GETDATE()");
                            // A hold whose ID is IDNull is inserted with the returning flag set to
                            // true, and the value returned becomes its ReportHoldID. Any other
                            // hold is updated by that ID.
                            if (oReport.Holds[num12].ReportHoldID == DB.Utils.Basic.IDNull)
                            {
                                statement.addString("CreatorID", DG.Environment.Common.AppUserName);
                                statement.addPreparedString("CreateDate", "GETDATE()");
                                oReport.Holds[num12].ReportHoldID = DB.Connection.ExecuteStatement(statement, DB.SQLStatement.StatementType.Insert, true);
                            }
                            else
                            {
                                statement.Where.Append("ReportHoldID = [@ReportHoldID]");
                                statement.Where.addInt("@ReportHoldID", oReport.Holds[num12].ReportHoldID);
                                DB.Connection.ExecuteStatement(statement, DB.SQLStatement.StatementType.Update, false);
                            }
                            // The comparison starts from DateNull, so the first qualifying
                            // ReleaseTime is taken, then any later one.
                            if (flag2 && (minimumDate < oReport.Holds[num12].ReleaseTime))
                            {
                                minimumDate = oReport.Holds[num12].ReleaseTime;
                                flag3 = true;
                            }
                        }
                    }
                    // The call's stored hold is compared with the primary hold that
                    // CalcPrimaryOnHoldCode picks from the current holds. IDNull stands in when
                    // there is none.
                    int reportHoldID = oReport.Call.ReportHoldID;
                    CoSCReportHold hold = oReport.Call.CalcPrimaryOnHoldCode();
                    int num14 = (hold != null) ? hold.ReportHoldID : DB.Utils.Basic.IDNull;
                    int onHoldCodeID = oReport.Call.OnHoldCodeID;
                    DateTime responseCalcOverrideDate = DB.Utils.Basic.DateNull;
                    DB.Results results = null;
                    // If the query fails, the stored override date stays DateNull. The results are
                    // closed in either case.
                    DB.SQLString sqlStatement = new DB.SQLString("SELECT ResponseCalcOverrideDate FROM SCCalls WHERE CallID = " + lCallID.ToString());
                    if (DB.Connection.ExecuteSQLStringWithRs(sqlStatement, out results))
                    {
                        responseCalcOverrideDate = results.NZFieldValueDateTime("ResponseCalcOverrideDate");
                    }
                    DB.Connection.CloseResults(results);
                    // Set when any SCCalls column is added, so the update below runs only when
                    // something changed.
                    bool flag4 = false;
                    statement.Reset("SCCalls");
                    // When the primary hold changes, Status becomes "P" with no primary hold and
                    // "H" otherwise. CallOrder is chosen on the server from one of two constants
                    // by AllowTechRelease of the call's OnHoldCodeID.
                    if (num14 != reportHoldID)
                    {
                        statement.addString("Status", (num14 == DB.Utils.Basic.IDNull) ? "P" : "H");
                        statement.addPreparedString("CallOrder", "CASE WHEN (SELECT AllowTechRelease FROM SHOnHoldCodes WHERE OnHoldCodeID = " + onHoldCodeID.ToString() + ") = 1 THEN " + 0x7ffffffd.ToString() + " ELSE " + 0x7ffffffe.ToString() + " END ");
                        statement.addZNInt("OnHoldCodeID", onHoldCodeID);
                        statement.addZNInt("ReportHoldID", num14);
                        flag4 = true;
                    }
                    // The primary hold is gone while the call still had one, so the release is
                    // stamped with the server date and the current user.
                    if ((num14 == DB.Utils.Basic.IDNull) && (reportHoldID != DB.Utils.Basic.IDNull))
                    {
                        statement.addDateTime("OnHoldReleaseDate", serverDate);
                        statement.addString("OnHoldReleaserID", DG.Environment.Common.AppUserName);
                        flag4 = true;
                    }
                    // A computed release time earlier than the first arrival is discarded.
                    if (minimumDate < oReport.FirstArrivalDate)
                    {
                        minimumDate = DB.Utils.Basic.DateNull;
                    }
                    // Override fields are written only when a qualifying hold was seen and the
                    // stored date differs from oReport.Call.ResponseCalcOverrideDate. PriorityID
                    // is reset from StartPriorityID when that column is not null.
                    if (flag3 && (responseCalcOverrideDate != oReport.Call.ResponseCalcOverrideDate))
                    {
                        statement.addZNDate("UntilDueLastCalcDate", DB.Utils.Basic.DateNull);
                        statement.addPreparedString("PriorityID", "ISNULL(StartPriorityID,PriorityID)");
                        statement.addZNDateTime("ResponseCalcOverrideDate", minimumDate);
                        flag4 = true;
                        flag2 = true;
                    }
                    else
                    {
                        flag2 = false;
                    }
                    if (flag4)
                    {
                        statement.addString("UpdatorID", DG.Environment.Common.AppUserName);
                        statement.addPreparedString("LastUpdate", "GETDATE()");
                        statement.Where.Append("CallID = [@CallID]");
                        statement.Where.addInt("@CallID", lCallID);
                        DB.Connection.ExecuteStatement(statement, DB.SQLStatement.StatementType.Update, false);
                    }
                    // Runs whenever holds are present, whether or not SCCalls was updated.
                    DB.Connection.Execute("EXEC SC_CallUpdateResponseTime " + lCallID.ToString());
                }
                // Tax details are replaced as a set: all rows for the call are deleted, then
                // re-inserted with DetailID 1..n. A non-null but empty list just clears them.
                if (oReport.TaxDetails != null)
                {
                    cSQL = "DELETE FROM SCQReportTaxDetails WHERE CallID = " + lCallID.ToString();
                    DB.Connection.Execute(cSQL);
                    for (int num15 = 0; num15 < oReport.TaxDetails.Count; num15++)
                    {
                        statement.Reset("SCQReportTaxDetails");
                        statement.addInt("CallID", lCallID);
                        statement.addInt("DetailID", num15 + 1);
                        statement.addInt("TaxAuthorityID", oReport.TaxDetails[num15].TaxAuthorityID);
                        statement.addInt("TaxCodeID", oReport.TaxDetails[num15].TaxCodeID);
                        statement.addZNInt("TaxExemptCodeID", oReport.TaxDetails[num15].TaxExemptCodeID);
                        statement.addBool("Taxable", oReport.TaxDetails[num15].Taxable);
                        statement.addDouble("Rate", oReport.TaxDetails[num15].Rate);
                        statement.addInt("TaxFlags", oReport.TaxDetails[num15].TaxFlags);
                        statement.addZNInt("TaxFlagID", oReport.TaxDetails[num15].TaxFlagID);
                        statement.addInt("GLID", oReport.TaxDetails[num15].LiabilityGLID);
                        statement.addInt("DetailType", oReport.TaxDetails[num15].DetailType);
                        statement.addCurrency("NonTaxed", oReport.TaxDetails[num15].NonTaxed);
                        statement.addCurrency("Amount", oReport.TaxDetails[num15].Amount);
                        statement.addCurrency("Taxed", oReport.TaxDetails[num15].Taxed);
                        statement.addInt("BranchID", oReport.TaxDetails[num15].BranchID);
                        statement.addInt("DivisionID", oReport.TaxDetails[num15].DivisionID);
                        statement.addInt("BalanceSheetGroupID", oReport.TaxDetails[num15].BalanceSheetGroupID);
                        statement.addString("UpdatorID", DG.Environment.Common.AppUserName);
                        statement.addString("CreatorID", DG.Environment.Common.AppUserName);
                        DB.Connection.ExecuteStatement(statement, DB.SQLStatement.StatementType.Insert, false);
                    }
                }
                // Meter readings are replaced only when the group is dirty and has an equipment ID
                // above 0. A Display or Actual of -1 goes through addZNDouble with 0.0 instead of
                // the value.
                if (((oReport.PMeterReadingGroup != null) && oReport.PMeterReadingGroup.IsDirty) && (oReport.PMeterReadingGroup.EquipmentID > 0))
                {
                    cSQL = "DELETE FROM SCQReportMeterReadings WHERE CallID = " + lCallID.ToString();
                    DB.Connection.Execute(cSQL);
                    for (int num16 = 0; num16 < oReport.PMeterReadingGroup.Count; num16++)
                    {
                        statement.Reset("SCQReportMeterReadings");
                        statement.addInt("CallID", lCallID);
                        statement.addInt("MeterID", oReport.PMeterReadingGroup[num16].MeterID);
                        if (oReport.PMeterReadingGroup[num16].Display == -1.0)
                        {
                            statement.addZNDouble("Display", 0.0);
                        }
                        else
                        {
                            statement.addDouble("Display", oReport.PMeterReadingGroup[num16].Display);
                        }
                        if (oReport.PMeterReadingGroup[num16].Actual == -1.0)
                        {
                            statement.addZNDouble("Actual", 0.0);
                        }
                        else
                        {
                            statement.addDouble("Actual", oReport.PMeterReadingGroup[num16].Actual);
                        }
                        statement.addZNDouble("Credits", oReport.PMeterReadingGroup[num16].Credits);
                        statement.addString("Remarks", oReport.PMeterReadingGroup[num16].Remarks);
                        statement.addBool("IsValidForBilling", oReport.PMeterReadingGroup[num16].IsValidForBilling);
                        statement.addBool("IsEstimate", oReport.PMeterReadingGroup[num16].IsEstimate);
                        statement.addBool("WasReset", oReport.PMeterReadingGroup[num16].WasReset);
                        statement.addDouble("ResetValue", oReport.PMeterReadingGroup[num16].ResetValue);
                        statement.addBool("IsRollOver", oReport.PMeterReadingGroup[num16].IsRollOver);
                        statement.addBool("IsValid", oReport.PMeterReadingGroup[num16].IsValid);
                        DB.Connection.ExecuteStatement(statement, DB.SQLStatement.StatementType.Insert, false);
                    }
                }
                statement = null;
                // The final call ID is copied back to the report before the commit.
                oReport.CallID = lCallID;
                DB.Connection.CommitTrans(this.ME_NAME + ".Store", ref flag);
            }
            finally
            {
                if (flag)
                {
                    DB.Connection.RollbackTrans(this.ME_NAME + ".Store", flag);
                }
            }
        }

        /// <summary>
        /// Deletes interrupt rows for every labor of the call through a subquery on
        /// SCQReportLabors. It starts no transaction of its own and runs inside whichever one is
        /// open.
        /// </summary>
        public void DeleteInterupts(int lCallID)
        {
            string cSQL = "DELETE FROM SCQReportInterrupts WHERE ReportLaborID IN (SELECT ReportLaborID FROM SCQReportLabors WHERE CallID = " + lCallID.ToString() + ")\r\n";
            DB.Connection.Execute(cSQL);
        }

        /// <summary>
        /// IDs of 0 or less are skipped, since those labors were never saved. Interrupt rows are
        /// not touched here, and UpdateReport removes them beforehand.
        /// </summary>
        public void DeleteLabor(int lngReportLaborID)
        {
            if (lngReportLaborID > 0)
            {
                DB.SQLStatement statement = null;
                statement = new DB.SQLStatement();
                statement.Reset("SCQReportLabors");
                statement.Where.Append("ReportLaborID = [@ReportLaborID]");
                statement.Where.addInt("@ReportLaborID", lngReportLaborID);
                DB.Connection.ExecuteStatement(statement, DB.SQLStatement.StatementType.Delete);
            }
        }
    }
}
