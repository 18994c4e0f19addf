/*
 * Exposes service-call and contract-billing operations, registered for COM as CoSC_NET.CoSC. Most
 * public methods check a named right with Core.CheckRights and then forward to the SCLists,
 * SCLibrary, SCBillings and SCAccruals helpers or to a stored procedure. The larger methods work
 * on the database directly: status changes read SCCalls and refuse the wrong status, VoidBilling
 * rebuilds a posted invoice as a negated CoSCBilling and posts it through PostVoidBilling, and the
 * reassign and dispatch methods move calls, material bins and assistants between technicians
 * inside named transactions. Queue workers get StepRecord lists from
 * GetProgressIndicatorRecordsFromQuery, report progress on each step change, and send the gathered
 * IDs to procedures as comma lists, while the tax steps handle one billing at a time. When posting
 * ready billings fails, pending remote tax transactions are cancelled before the error is
 * rethrown, and the only instance state is three lazily created sub-objects.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Data;
using DG.DB;
using DG.DB.Utils;
using static DG.Environment.eAutomate;
using DG.Exceptions;
using DG.Utils;
using static DG.DB.Utils.Basic;
using static DG.Resources.Strings;
using static DG.Utils.ProgressIndicatorUtils;

namespace DG.EA.BL
{
    /// <summary>
    /// Root class to service calls.
    /// </summary>
    [ProgId("CoSC_NET.CoSC")]
    public class CoSC
    {
        /// <summary>
        /// Section name passed to MessageStringGet and StringGet, so progress texts such as "XofY",
        /// "CalculatingTaxes" and "RemovingOverages" are looked up under this class's resource
        /// entries; renaming it changes which strings are found.
        /// </summary>
        private const string ME_NAME = "CoSC";

        /// <summary>
        /// Filled by the Contracts property on first read and kept for the life of this CoSC;
        /// nothing here resets it, so every caller of the property shares one object.
        /// </summary>
        private CoSCContracts _objContracts;

        /// <summary>
        /// Cached by CallStatusTypes on first read and reused afterwards, in the same way as the
        /// contracts object.
        /// </summary>
        private CoSCCallStatusTypes _objCallStatusTypes;

        /// <summary>
        /// Cached by WorkOrders on first read; like the other two cached members it is never
        /// released or rebuilt by this class.
        /// </summary>
        private CoSCWorkOrders _objWorkOrders;

        #region Destruction

        /// <summary>
        /// Finalizer with an empty body; it frees nothing itself, and the cached sub-objects are
        /// left to the garbage collector.
        /// </summary>
        ~CoSC()
        {
        }

        #endregion Destruction

        #region Interface

        /// <summary>
        /// Creates the contracts object the first time it is read and returns that same instance on
        /// every later read from this CoSC, so state held inside it carries over between callers.
        /// </summary>
        public CoSCContracts Contracts
        {
            get
            {
                // Not live because cached data
                if (_objContracts == null)
                {
                    _objContracts = new CoSCContracts();
                }
                return _objContracts;
            }
        }

        /// <summary>
        /// Same lazy pattern as Contracts: one CoSCWorkOrders per CoSC instance, created on first
        /// read.
        /// </summary>
        public CoSCWorkOrders WorkOrders
        {
            get
            {
                // Not live because cached data
                if (_objWorkOrders == null)
                {
                    _objWorkOrders = new CoSCWorkOrders();
                }
                return _objWorkOrders;
            }
        }

        /// <summary>
        /// Same lazy pattern again; the call status types object is created once and then reused.
        /// </summary>
        public CoSCCallStatusTypes CallStatusTypes
        {
            get
            {
                // Not live because cached data
                if (_objCallStatusTypes == null)
                {
                    _objCallStatusTypes = new CoSCCallStatusTypes();
                }
                return _objCallStatusTypes;
            }
        }

        /// <summary>
        /// Returns a new CoSCReturnedItem with no rights check and no database work; each call
        /// gives a separate instance.
        /// </summary>
        public CoSCReturnedItem CreateReturnedItem()
        {
            CoSCReturnedItem objReturnedItem = new CoSCReturnedItem();
            
            return objReturnedItem;
        }

        /// <summary>
        /// The Create factories that follow return a new, unsaved object of their type; rights are
        /// checked only by the matching Insert, Update or Delete methods.
        /// </summary>
        public CoSCContractAdjustmentCode CreateContractAdjustmentCode()
        {
            return new CoSCContractAdjustmentCode();
        }

        public CoSCTerritory CreateTerritory()
        {
            return new CoSCTerritory();
        }

        /// <summary>
        /// Checks the NEW right on SCTerritories before SCLists.SC_InsertTerritory runs, and
        /// returns the ID that helper gives back.
        /// </summary>
        public int InsertTerritory(CoSCTerritory terr)
        {
            Core.CheckRights("SCTerritories", Core.CO_RIGHTS_ENUM.CO_RIGHTS_NEW);
            return SCLists.SC_InsertTerritory(terr);
        }

        /// <summary>
        /// Update pairs the UPDATE right with the same SCTerritories key used by insert and delete;
        /// the ID names the row and the object supplies the new values.
        /// </summary>
        public void UpdateTerritory(int lTerritoryID, CoSCTerritory terr)
        {
            Core.CheckRights("SCTerritories", Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE);
            SCLists.SC_UpdateTerritory(lTerritoryID, terr);
        }

        /// <summary>
        /// Deletion by ID only; the DELETE right on SCTerritories is checked before SCLists is
        /// called.
        /// </summary>
        public void DeleteTerritory(int lTerritoryID)
        {
            Core.CheckRights("SCTerritories", Core.CO_RIGHTS_ENUM.CO_RIGHTS_DELETE);
            SCLists.SC_DeleteTerritory(lTerritoryID);
        }
        
        /// <summary>
        /// Factory only: the returned technician exists just in memory until the caller saves it.
        /// </summary>
        public CoSCTechnician CreateTechnician()
        {
            return new CoSCTechnician();
        }
        
        /// <summary>
        /// Checks DELETE on SCTechnicians, then passes the ID to SCLists.
        /// </summary>
        public void DeleteTechnician(int lTechnicianID)
        {
            Core.CheckRights("SCTechnicians", Core.CO_RIGHTS_ENUM.CO_RIGHTS_DELETE);
            SCLists.SC_DeleteTechnician(lTechnicianID);
        }

        public CoSCBillCode CreateBillCode()
        {
            return new CoSCBillCode();
        }
        
        /// <summary>
        /// Inserts a bill code, optionally as a revision of lRevOfBillCodeID. bc is passed by ref
        /// to SC_InsertBillCode; if the helper swaps the reference, only this method's parameter
        /// changes, while changes made to the object itself still reach the caller's instance.
        /// </summary>
        public int InsertBillCode(CoSCBillCode bc, int lRevOfBillCodeID)
        {
            Core.CheckRights("SCBillCodes", Core.CO_RIGHTS_ENUM.CO_RIGHTS_NEW);
            return SCLists.SC_InsertBillCode(ref bc, lRevOfBillCodeID);
        }

        /// <summary>
        /// Inserts with no revision link by passing Basic.IDNull as lRevOfBillCodeID; the rights
        /// check happens in the overload it calls.
        /// </summary>
        public int InsertBillCode(CoSCBillCode bc)
        {
            return InsertBillCode(bc, Basic.IDNull);
        }
        
        /// <summary>
        /// Same by-ref pattern as the insert: SC_UpdateBillCode receives bc by ref, and any
        /// replacement reference stays local to this method.
        /// </summary>
        public void UpdateBillCode(int lBillCodeID, CoSCBillCode bc)
        {
            Core.CheckRights("SCBillCodes", Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE);
            SCLists.SC_UpdateBillCode(lBillCodeID, ref bc);
        }
        
        public void DeleteBillCode(int lBillCodeID)
        {
            Core.CheckRights("SCBillCodes", Core.CO_RIGHTS_ENUM.CO_RIGHTS_DELETE);
            SCLists.SC_DeleteBillCode(lBillCodeID);
        }
        
        /// <summary>
        /// The labor, travel, parts-coverage and supply-coverage deletes below share the parameter
        /// name lBillCodeID, but each checks DELETE on its own rights key and calls its own SCLists
        /// helper.
        /// </summary>
        public void DeleteBillingLaborCode(int lBillCodeID)
        {
            Core.CheckRights("SCBillingLaborCodes", Core.CO_RIGHTS_ENUM.CO_RIGHTS_DELETE);
            SCLists.SC_DeleteBillingLaborCode(lBillCodeID);
        }
        
        public void DeleteBillingTravelCode(int lBillCodeID)
        {
            Core.CheckRights("SCBillingTravelCodes", Core.CO_RIGHTS_ENUM.CO_RIGHTS_DELETE);
            SCLists.SC_DeleteBillingTravelCode(lBillCodeID);
        }
        
        public void DeleteBillingPartsCoverageCode(int lBillCodeID)
        {
            Core.CheckRights("SCBillingPartsCoverageCodes", Core.CO_RIGHTS_ENUM.CO_RIGHTS_DELETE);
            SCLists.SC_DeleteBillingPartsCoverageCode(lBillCodeID);
        }

        public void DeleteBillingSupplyCoverageCode(int lBillCodeID)
        {
            Core.CheckRights("SCBillingSupplyCoverageCodes", Core.CO_RIGHTS_ENUM.CO_RIGHTS_DELETE);
            SCLists.SC_DeleteBillingSupplyCoverageCode(lBillCodeID);
        }


        /// <summary>
        /// Factory for a contract bill group; insert, update and delete follow with the
        /// SCContractBillGroups rights key.
        /// </summary>
        public CoSCContractBillGroup CreateContractBillGroup()
        {
            return new CoSCContractBillGroup();
        }

        public void DeleteContractBillGroup(int lGroupID)
        {
            Core.CheckRights("SCContractBillGroups", Core.CO_RIGHTS_ENUM.CO_RIGHTS_DELETE);
            SCLists.SC_DeleteContractBillGroup(lGroupID);
        }

        /// <summary>
        /// Returns the new group ID produced by SCLists after the NEW right is checked.
        /// </summary>
        public int InsertContractBillGroup(CoSCContractBillGroup bg)
        {
            Core.CheckRights("SCContractBillGroups", Core.CO_RIGHTS_ENUM.CO_RIGHTS_NEW);
            return SCLists.SC_InsertContractBillGroup(bg);
        }

        public void UpdateContractBillGroup(int lGroupID, CoSCContractBillGroup bg)
        {
            Core.CheckRights("SCContractBillGroups", Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE);
            SCLists.SC_UpdateContractBillGroup(lGroupID, bg);
        }

        public CoSCEquipment CreateEquipment()
        {
            return new CoSCEquipment();
        }

        /// <summary>
        /// Checks DELETE on SCEquipments before handing the ID to SCLists.
        /// </summary>
        public void DeleteEquipment(int lEquipmentID)
        {
            Core.CheckRights("SCEquipments", Core.CO_RIGHTS_ENUM.CO_RIGHTS_DELETE);
            SCLists.SC_DeleteEquipment(lEquipmentID);
        }
        
        /// <summary>
        /// DispatchReassign calls the same SCLists remarks and location helpers directly for each
        /// equipment entry it receives, inside its own transaction.
        /// </summary>
        public void UpdateEquipmentRemarks(int lEquipmentID, string strRemarks)
        {
            SCLists.SC_UpdateEquipmentRemarks(lEquipmentID, strRemarks);
        }

        public void UpdateEquipmentLocation(int lEquipmentID, string strLocation)
        {
            SCLists.SC_UpdateEquipmentLocation(lEquipmentID, strLocation);
        }

        public void UpdateEquipmentAddresses(int locID, CoAddress theAddress)
        {
            //
            // Loads address info into the Equipment, Contract Detail MGs, 
            // and Orphanage tables
            //
            SCLists.SC_UpdateEquipmentAddresses(locID, theAddress);
        }

        public CoSCBillingCycle CreateBillingCycle()
        {
            return new CoSCBillingCycle();
        }

        /// <summary>
        /// Billing cycles follow the usual pattern: NEW, UPDATE or DELETE on SCBillingCycles, then
        /// the matching SCLists helper, with the insert returning the new ID.
        /// </summary>
        public int InsertBillingCycle(CoSCBillingCycle bc)
        {
            Core.CheckRights("SCBillingCycles", Core.CO_RIGHTS_ENUM.CO_RIGHTS_NEW);
            return SCLists.SC_InsertBillingCycle(bc);
        }

        public void UpdateBillingCycle(int lBillingCycleID, CoSCBillingCycle bc)
        {
            Core.CheckRights("SCBillingCycles", Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE);
            SCLists.SC_UpdateBillingCycle(lBillingCycleID, bc);
        }
        
        public void DeleteBillingCycle(int lBillingCycleID)
        {
            Core.CheckRights("SCBillingCycles", Core.CO_RIGHTS_ENUM.CO_RIGHTS_DELETE);
            SCLists.SC_DeleteBillingCycle(lBillingCycleID);
        }

        /// <summary>
        /// Returns dt advanced by the billing cycle identified by lBillingCycleID, as computed in
        /// SCLists; SubBillingCycleFromDate below is the matching backward step.
        /// </summary>
        public DateTime AddBillingCycleToDate(DateTime dt, int lBillingCycleID)
        {
            return SCLists.SC_AddBillingCycleToDate(dt, lBillingCycleID);
        }

        public DateTime SubBillingCycleFromDate(DateTime dt, int lBillingCycleID)
        {
            return SCLists.SC_SubBillingCycleFromDate(dt, lBillingCycleID);
        }
        
        public CoSCOverageTable CreateOverageTable()
        {
            return new CoSCOverageTable();
        }

        /// <summary>
        /// Overage tables use the SCOverageTables rights key for insert, update and delete, with
        /// the insert returning the new ID.
        /// </summary>
        public int InsertOverageTable(CoSCOverageTable ot)
        {
            Core.CheckRights("SCOverageTables", Core.CO_RIGHTS_ENUM.CO_RIGHTS_NEW);
            return SCLists.SC_InsertOverageTable(ot);
        }

        public void UpdateOverageTable(int lOverageTableID, CoSCOverageTable ot)
        {
            Core.CheckRights("SCOverageTables", Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE);
            SCLists.SC_UpdateOverageTable(lOverageTableID, ot);
        }

        public void DeleteOverageTable(int lOverageTableID)
        {
            Core.CheckRights("SCOverageTables", Core.CO_RIGHTS_ENUM.CO_RIGHTS_DELETE);
            SCLists.SC_DeleteOverageTable(lOverageTableID);
        }
        
        public CoSCContractCode CreateContractCode()
        {
            return new CoSCContractCode();
        }

        public CoSCContract CreateContract()
        {
            return new CoSCContract();
        }
        
        /// <summary>
        /// Remarks and bill-flag updates both require UPDATE on SCContracts and pass the contract
        /// ID and the new value to SCLists.
        /// </summary>
        public void UpdateContractRemarks(int lContractID, string strRemarks)
        {
            Core.CheckRights("SCContracts", Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE);
            SCLists.SC_UpdateContractRemarks(lContractID, strRemarks);
        }

        public void UpdateContractBillFlag(int lContractID, bool blnBillFlag)
        {
            Core.CheckRights("SCContracts", Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE);
            SCLists.SC_UpdateContractBillFlag(lContractID, blnBillFlag);
        }

        /// <summary>
        /// Unlike the other deletes, this one creates a CoSCContractAdjustmentCode and calls its
        /// own Delete with the ID, so the deletion logic lives in that class rather than in
        /// SCLists.
        /// </summary>
        public void DeleteContractAdjustmentCode(int lContractAdjustmentCodeID)
        {
            Core.CheckRights("SCContractAdjustmentCodes", Core.CO_RIGHTS_ENUM.CO_RIGHTS_DELETE);
            CoSCContractAdjustmentCode cal = null;
            cal = CreateContractAdjustmentCode();
            // Delete is called on a fresh object with only the ID, so nothing has to be loaded
            // first.
            cal.Delete(lContractAdjustmentCodeID);
            cal = null;
        }

        public CoSCCallType CreateCallType()
        {
            return new CoSCCallType();
        }

        /// <summary>
        /// Call types, cancel codes, problem codes, repair codes and interrupt codes below all
        /// follow the same shape: a rights check on their own key, then SCLists, with inserts
        /// returning the new ID.
        /// </summary>
        public int InsertCallType(CoSCCallType ct)
        {
            Core.CheckRights("SCCallTypes", Core.CO_RIGHTS_ENUM.CO_RIGHTS_NEW);
            return SCLists.SC_InsertCallType(ct);
        }

        public void UpdateCallType(int lCallTypeID, CoSCCallType ct)
        {
            Core.CheckRights("SCCallTypes", Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE);
            SCLists.SC_UpdateCallType(lCallTypeID, ct);
        }

        public void DeleteCallType(int lCallTypeID)
        {
            Core.CheckRights("SCCallTypes", Core.CO_RIGHTS_ENUM.CO_RIGHTS_DELETE);
            SCLists.SC_DeleteCallType(lCallTypeID);
        }

        public CoSCCancelCode CreateCancelCode()
        {
            return new CoSCCancelCode();
        }

        public int InsertCancelCode(CoSCCancelCode cc)
        {
            Core.CheckRights("SCCancelCodes", Core.CO_RIGHTS_ENUM.CO_RIGHTS_NEW);
            return SCLists.SC_InsertCancelCode(cc);
        }

        public void UpdateCancelCode(int lCancelCodeID, CoSCCancelCode cc)
        {
            Core.CheckRights("SCCancelCodes", Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE);
            SCLists.SC_UpdateCancelCode(lCancelCodeID, cc);
        }

        public void DeleteCancelCode(int lCancelCodeID)
        {
            Core.CheckRights("SCCancelCodes", Core.CO_RIGHTS_ENUM.CO_RIGHTS_DELETE);
            SCLists.SC_DeleteCancelCode(lCancelCodeID);
        }

        public CoSCProblemCode CreateProblemCode()
        {
            return new CoSCProblemCode();
        }

        public int InsertProblemCode(CoSCProblemCode pc)
        {
            Core.CheckRights("SCProblemCodes", Core.CO_RIGHTS_ENUM.CO_RIGHTS_NEW);
            return SCLists.SC_InsertProblemCode(pc);
        }

        public void UpdateProblemCode(int lProblemCodeID, CoSCProblemCode pc)
        {
            Core.CheckRights("SCProblemCodes", Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE);
            SCLists.SC_UpdateProblemCode(lProblemCodeID, pc);
        }

        public void DeleteProblemCode(int lProblemCodeID)
        {
            Core.CheckRights("SCProblemCodes", Core.CO_RIGHTS_ENUM.CO_RIGHTS_DELETE);
            SCLists.SC_DeleteProblemCode(lProblemCodeID);
        }

        public CoSCRepairCode CreateRepairCode()
        {
            return new CoSCRepairCode();
        }

        public int InsertRepairCode(CoSCRepairCode rc)
        {
            Core.CheckRights("SCRepairCodes", Core.CO_RIGHTS_ENUM.CO_RIGHTS_NEW);
            return SCLists.SC_InsertRepairCode(rc);
        }

        public void UpdateRepairCode(int lRepairCodeID, CoSCRepairCode rc)
        {
            Core.CheckRights("SCRepairCodes", Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE);
            SCLists.SC_UpdateRepairCode(lRepairCodeID, rc);
        }

        public void DeleteRepairCode(int lRepairCodeID)
        {
            Core.CheckRights("SCRepairCodes", Core.CO_RIGHTS_ENUM.CO_RIGHTS_DELETE);
            SCLists.SC_DeleteRepairCode(lRepairCodeID);
        }

        public CoSCInterruptCode CreateInterruptCode()
        {
            return new CoSCInterruptCode();
        }

        public int InsertInterruptCode(CoSCInterruptCode c)
        {
            Core.CheckRights("SCInterruptCodes", Core.CO_RIGHTS_ENUM.CO_RIGHTS_NEW);
            return SCLists.SC_InsertInterruptCode(c);
        }

        public void UpdateInterruptCode(int lInterruptCodeID, CoSCInterruptCode c)
        {
            Core.CheckRights("SCInterruptCodes", Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE);
            SCLists.SC_UpdateInterruptCode(lInterruptCodeID, c);
        }

        public void DeleteInterruptCode(int lInterruptCodeID)
        {
            Core.CheckRights("SCInterruptCodes", Core.CO_RIGHTS_ENUM.CO_RIGHTS_DELETE);
            SCLists.SC_DeleteInterruptCode(lInterruptCodeID);
        }

        public CoSCIncompleteCode CreateIncompleteCode()
        {
            return new CoSCIncompleteCode();
        }

        public int InsertIncompleteCode(CoSCIncompleteCode c)
        {
            Core.CheckRights("SCIncompleteCodes", Core.CO_RIGHTS_ENUM.CO_RIGHTS_NEW);

            // SC_InsertIncompleteCode takes the object by ref, like the bill-code helpers; a
            // replacement reference made there stays inside this method.
            return SCLists.SC_InsertIncompleteCode(ref c);
        }

        public void UpdateIncompleteCode(int lIncompleteCodeID, CoSCIncompleteCode c)
        {
            Core.CheckRights("SCIncompleteCodes", Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE);

            // The update also passes c by ref, with the same local effect as the insert.
            SCLists.SC_UpdateIncompleteCode(lIncompleteCodeID, ref c);
        }

        public void DeleteIncompleteCode(int lIncompleteCodeID)
        {
            Core.CheckRights("SCIncompleteCodes", Core.CO_RIGHTS_ENUM.CO_RIGHTS_DELETE);

            SCLists.SC_DeleteIncompleteCode(lIncompleteCodeID);
        }

        public CoSCEquipmentSubComponent CreateEquipmentSubComponent()
        {
            return new CoSCEquipmentSubComponent();
        }

        public CoSCWorkOrder CreateWorkOrder()
        {
            return new CoSCWorkOrder();
        }

        public CoSCCall CreateCall()
        {
            return new CoSCCall();
        }

        /// <summary>
        /// Call updates go through SCLibrary rather than SCLists and check rights under the SCCalls
        /// key.
        /// </summary>
        public void UpdateCall(int lCallID, CoSCCall c)
        {
            Core.CheckRights("SCCalls", Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE);
            SCLibrary.SC_UpdateCall(lCallID, c);
        }
        
        /// <summary>
        /// Deletes a call through SCLibrary after the DELETE right on SCCalls is checked.
        /// </summary>
        public void DeleteCall(int lCallID)
        {
            Core.CheckRights("SCCalls", Core.CO_RIGHTS_ENUM.CO_RIGHTS_DELETE);

            SCLibrary.SC_DeleteCall(lCallID);
        }

        /// <summary>
        /// Records a dispatch of lCallID to lTechnicianID at dt; DispatchReassign posts the same
        /// way but first checks SCDispatches so a technician is not posted twice for one call.
        /// </summary>
        public void PostDispatch(int lTechnicianID, int lCallID, DateTime dt)
        {
            Core.CheckRights("SCCalls", Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE);

            SCLibrary.SC_PostDispatch(lTechnicianID, lCallID, dt);
        }
        
        /// <summary>
        /// Voids by technician ID alone, with no call ID; DispatchReassign uses a two-argument
        /// SCLibrary overload of the same helper when it undispatches a call's previous technician.
        /// </summary>
        public void VoidDispatch(int lTechnicianID)
        {
            Core.CheckRights("SCCalls", Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE);

            SCLibrary.SC_VoidDispatch(lTechnicianID);
        }

        /// <summary>
        /// Records arrival for lCallID at dt, passing lReportLaborID through to SCLibrary
        /// unchanged.
        /// </summary>
        public void PostArrival(int lCallID, DateTime dt, int lReportLaborID)
        {
            Core.CheckRights("SCCalls", Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE);

            SCLibrary.SC_PostArrival(lCallID, dt, lReportLaborID);
        }

        /// <summary>
        /// Full completion call that also records dispatch, arrival and departure times and a labor
        /// report ID; the short overload below fills those in with null markers.
        /// </summary>
        public void MarkCallComplete(
            int lCallID,
            DateTime dCloseDate,
            int lReportLaborID,
            DateTime dDispatchDate,
            DateTime dArrivalDate, 
            DateTime dDepartureDate)
        {
            Core.CheckRights("SCCalls", Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE);

            SCLibrary.SC_MarkCallComplete(
                lCallID, 
                dCloseDate, 
                lReportLaborID, 
                dDispatchDate, 
                dArrivalDate, 
                dDepartureDate);
        }

        /// <summary>
        /// Completes a call with only a close date: the labor ID becomes IDNull and the three other
        /// dates DateNull, and the rights check happens in the full overload.
        /// </summary>
        public void MarkCallComplete(int lCallID, DateTime dCloseDate)
        {
            MarkCallComplete(lCallID, dCloseDate, IDNull, DateNull, DateNull, DateNull);
        }

        /// <summary>
        /// Builds the calls returned by SC_GetCallSQLStatement, with 1 as its first argument, for
        /// the work order and customer of lCallID. It reads WorkOrderID and CustomerID for the
        /// call, gets the command from SCLibrary and loads a CoSCCalls from it. When the call row
        /// is not found the result is null rather than an empty collection, so callers must test
        /// for null.
        /// </summary>
        public CoSCCalls GetDispatchableCalls(int lCallID)
        {
            CoSCCalls objCalls = null;
            CoSCCalls objWOCalls = new CoSCCalls();
            int lWorkOrderID = 0;
            int lCustomerID = 0;
            Results rs = null;

            Core.CheckRights("SCCalls", Core.CO_RIGHTS_ENUM.CO_RIGHTS_RETRIEVE);

            if (Connection.GetResults("SELECT WorkOrderID , CustomerID FROM SCCalls WHERE Callid = " + lCallID, out rs))
            {
                lWorkOrderID = rs.FieldValueInt("WorkOrderID");
                lCustomerID = rs.FieldValueInt("CustomerID");
                
                Command cmd = SCLibrary.SC_GetCallSQLStatement(1, lWorkOrderID, lCustomerID);

                // InitData fills the collection from the command; the local references are then
                // dropped and objCalls keeps the filled collection.
                objWOCalls.InitData(cmd, false);
                objCalls = objWOCalls;
                cmd = null;
                objWOCalls = null;
            }
            // Results are closed on both paths; when GetResults returned false, objCalls is still
            // null here.
            Connection.CloseResults(rs);

            return objCalls;
        }

        /// <summary>
        /// Moves a call from pending to scheduled. It reads Status, trims and upper-cases it, and
        /// only "P" passes; anything else, including a missing call, throws an
        /// InformationalException quoting the status. For a missing call the status is empty, so
        /// the message shows ''.
        /// </summary>
        public void ScheduleCall(int lCallID)
        {
            bool bIsPending = false;
            int lTechnicianID = 0;
            string strStatus = string.Empty;

            Core.CheckRights("SCCalls", Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE);

            Results rs = null;
            SQLString sq = new SQLString();
            // Parameterized read of the current status; TechnicianID is read too, but the decision
            // uses only Status.
            sq.Append("SELECT Status, TechnicianID FROM SCCalls WHERE CallID = [@CallID] ");
            sq.addInt("@CallID", lCallID);
            
            if (Connection.ExecuteSQLStringWithRs(sq, out rs))
            {
                strStatus = rs.FieldValueString("Status").Trim().ToUpper();
                bIsPending = strStatus == "P";
                lTechnicianID = rs.FieldValueInt("TechnicianID");
            }

            Connection.CloseResults(rs);
            sq = null;
            
            if (!bIsPending)
            {
                // The message shows the trimmed, upper-cased status as read, for example 'S' or
                // 'H'.
                throw new InformationalException("This call has status of '" + strStatus + "'. Only 'PENDING' calls can be scheduled");
            }

            if (bIsPending)
            {
                SCLibrary.SC_ScheduleCall(lCallID);
            }
        }

        /// <summary>
        /// Mirror of ScheduleCall for the reverse move: only a trimmed, upper-cased status of "S"
        /// is accepted, and SC_UnScheduleCall runs only after that check passes.
        /// </summary>
        public void UnscheduleCall(int lCallID)
        {
            bool bIsScheduled = false;
            int lTechnicianID = 0;
            string strStatus = string.Empty;

            Core.CheckRights("SCCalls", Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE);

            Results rs = null;
            SQLString sq = new SQLString();
            sq.Append("SELECT Status, TechnicianID FROM SCCalls WHERE CallID = [@CallID] ");
            sq.addInt("@CallID", lCallID);

            if (Connection.ExecuteSQLStringWithRs(sq, out rs))
            {
                strStatus = rs.FieldValueString("Status").Trim().ToUpper();
                bIsScheduled = strStatus == "S";
                lTechnicianID = rs.FieldValueInt("TechnicianID");
            }

            Connection.CloseResults(rs);
            sq = null;
            
            if (!bIsScheduled)
            {
                throw new InformationalException("This call has status of '" + strStatus + "'. Only 'SCHEDULED' calls can be unscheduled");
            }

            if (bIsScheduled)
            {
                SCLibrary.SC_UnScheduleCall(lCallID);
            }
        }

        /// <summary>
        /// Puts a call on hold with lOnHoldCodeID at dtSetTime, but only when its status is "P" or
        /// "S". A stored " s " passes because the value is trimmed and upper-cased first, while "H"
        /// or a missing row throws before SCLibrary is called.
        /// </summary>
        public void OnHoldSetCall(int lCallID, int lOnHoldCodeID, DateTime dtSetTime)
        {
            bool bIsPending = false;
            bool bIsScheduled = false;
            string strStatus = string.Empty;
            Core.CheckRights("SCCalls", Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE);
            
            Results rs = null;
            SQLString sq = new SQLString();
            sq.Append("SELECT Status FROM SCCalls WHERE CallID = [@CallID] ");
            sq.addInt("@CallID", lCallID);

            if (Connection.ExecuteSQLStringWithRs(sq, out rs))
            {
                strStatus = rs.FieldValueString("Status").Trim().ToUpper();
                bIsPending = strStatus == "P";
                bIsScheduled = strStatus == "S";
            }

            Connection.CloseResults(rs);
            sq = null;
            
            if (!bIsPending && !bIsScheduled)
            {
                throw new InformationalException("This call has status of '" + strStatus + "'. Only 'PENDING' and 'SCHEDULED' calls can be set to 'On Hold'");
            }
            SCLibrary.SC_OnHoldSetCall(lCallID, lOnHoldCodeID, dtSetTime);
        }

        /// <summary>
        /// Releases a call whose status is "H". Besides the status it reads DesiredResponseTime,
        /// CustomerTimeZoneCodeID and ReportHoldID and passes them to SC_OnHoldReleaseCall; the
        /// response time and time-zone code go by ref, but values written back land only in locals.
        /// lServiceHourCodeID is by ref on both levels, so whatever the helper sets reaches the
        /// caller.
        /// </summary>
        public void OnHoldReleaseCall(int lCallID, string strReleaserID, DateTime dtmReleaseDate, 
                                        DateTime dtmResponseTimeCalcDate, bool bUseForResponseTimeCalcs, 
                                        ref int lServiceHourCodeID)
        {
            bool bIsOnHold = false;
            string strStatus = string.Empty;
            double dblResponseTime = 0;
            int lCodeID = 0;
            // Starts as IDNull but is replaced from ReportHoldID whenever the row is found; a
            // missing row throws before this value is used.
            int lHoldID = IDNull;

            Core.CheckRights("SCCalls", Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE);

            Results rs = null;
            SQLString sq = new SQLString();
            sq.Append("SELECT Status, DesiredResponseTime, CustomerTimeZoneCodeID, ReportHoldID FROM SCCalls WHERE CallID = [@CallID] ");
            sq.addInt("@CallID", lCallID);

            if (Connection.ExecuteSQLStringWithRs(sq, out rs))
            {
                strStatus = rs.FieldValueString("Status").Trim().ToUpper();
                dblResponseTime = rs.NZFieldValueDouble("DesiredResponseTime");
                lCodeID = rs.NZFieldValueInt("CustomerTimeZoneCodeID");
                lHoldID = rs.NZFieldValueInt("ReportHoldID");
                bIsOnHold = strStatus == "H";
            }

            Connection.CloseResults(rs);
            sq = null;
            
            if (!bIsOnHold)
            {
                throw new InformationalException("This call has status of '" + strStatus + "'. Only 'ON HOLD' calls can be released from 'On Hold'");
            }

            SCLibrary.SC_OnHoldReleaseCall(lCallID, strReleaserID, dtmReleaseDate, dtmResponseTimeCalcDate, 
                                    bUseForResponseTimeCalcs, lHoldID,
                                            ref lServiceHourCodeID, ref dblResponseTime, ref lCodeID);
        }

        /// <summary>
        /// Reactivates a call through SCLibrary after the UPDATE right on SCCalls is checked.
        /// </summary>
        public void ReactivateCall(int lngCallID)
        {
            Core.CheckRights("SCCalls", Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE);
            SCLibrary.SC_ReactivateCall(lngCallID);
        }

        /// <summary>
        /// Cancels a call with a cancel code, date and comments through SCLibrary; VoidCancel below
        /// undoes it by call ID alone.
        /// </summary>
        public void PostCancel(int lCallID, int lCancelCodeID, DateTime dCancelDate, string strComments)
        {
            Core.CheckRights("SCCalls", Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE);

            SCLibrary.SC_PostCancel(lCallID, lCancelCodeID, dCancelDate, strComments);
        }
        
        public void VoidCancel(int lCallID)
        {
            Core.CheckRights("SCCalls", Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE);

            SCLibrary.SC_VoidCancel(lCallID);
        }

        public CoSCReport CreateReport()
        {
            return new CoSCReport();
        }

        public void AccrualPopulateDistributions(CoSCBillingContract oAccrualContract)
        {
            // Load distributions for G/L and job
            SCAccruals.SC_AccrualPopulateDistributions(oAccrualContract);
        }

        public CoSCReportBillGroup CreateReportBillGroup()
        {
            return new CoSCReportBillGroup();
        }

        public CoSCBilling CreateBilling()
        {
            return new CoSCBilling();
        }
        
        public CoSCBillingEquipment CreateBillingEquipment()
        {
            return new CoSCBillingEquipment();
        }

        /// <summary>
        /// Returns a queued accrual object; arrays of these are what PostVoidBilling and
        /// VoidBilling pass on to SCBillings.
        /// </summary>
        public CoSCQAccrual CreateAccrual()
        {
            return new CoSCQAccrual();
        }

        /// <summary>
        /// Validates a billing before SCBillings.SC_PostVoidBilling posts it and returns the posted
        /// ID. For each contract the base distributions must add up exactly to BaseAmount +
        /// MGBaseAmount + ContractAdjBaseAmount: base 100.00, meter-group base 20.00 and adjustment
        /// -5.00 require distributions totalling 115.00. When SumIndividualBaseRates is set, the
        /// equipment base amounts must also total BaseAmount alone. Either mismatch throws an
        /// InformationalException before anything is posted.
        /// </summary>
        public int PostVoidBilling(CoSCBilling b, bool blnReset, int lngVoidID, CoSCQAccrual[] oAccruals, string sVoidNotes, string sVoidRemarks)
        {
            //
            // Verify that base amounts equals sum of base distributions
            //
            currency curTemp = (currency)0;

            // The NEW right on SCBillings is required for both ordinary and void postings;
            // VoidBilling also checks DELETE before it calls this.
            Core.CheckRights("SCBillings", Core.CO_RIGHTS_ENUM.CO_RIGHTS_NEW);

            for (int i = 0; i < b.Contracts.Count; i++)
            {
                // Reset for each contract so every contract's total is compared on its own; the
                // comparison is exact currency equality, so a one-cent difference fails.
                curTemp = (currency)0;
                for (int j = 0; j < b.Contracts[i].BaseDistributions.Count; j++)
                {
                    curTemp += b.Contracts[i].BaseDistributions[j].Amount;
                }

                if (curTemp != b.Contracts[i].BaseAmount + b.Contracts[i].MGBaseAmount + b.Contracts[i].ContractAdjBaseAmount)
                {
                    throw new InformationalException("Base amount does not equal sum of base distributions.");
                }

                if (b.Contracts[i].SumIndividualBaseRates)
                {
                    curTemp = (currency)0;
                    for (int j = 0; j < b.Contracts[i].Equipments.Count; j++)
                    {
                        curTemp += b.Contracts[i].Equipments[j].BaseAmount;
                    }

                    if (curTemp != b.Contracts[i].BaseAmount)
                    {
                        throw new InformationalException("Base amount does not equal sum of individual equipment base amounts.");
                    }
                }
            }

            // Reached only after every contract passes both checks; the returned ID comes from
            // SCBillings.
            return SCBillings.SC_PostVoidBilling(b, blnReset, lngVoidID, oAccruals, sVoidNotes, sVoidRemarks);
        }

        /// <summary>
        /// Short overload: queues billings for the given contracts in date-range mode with no
        /// progress listener; the full overload does the rights check.
        /// </summary>
        public int InsertAutoQBillings(DateTime dtBilling, int lGLID, List<int> colContractIDs)
        {
            return InsertAutoQBillings(dtBilling, lGLID, colContractIDs, Consts.enumBilling_Q_Modes.enumBilling_Q_Mode_DateRange);
        }

        /// <summary>
        /// Passes a null listener and a step size of 0, so no progress is reported.
        /// </summary>
        public int InsertAutoQBillings(DateTime dtBilling, int lGLID, List<int> colContractIDs, Consts.enumBilling_Q_Modes qMode)
        {
            return InsertAutoQBillings(dtBilling, lGLID, colContractIDs, qMode, null, 0);
        }

        /// <summary>
        /// Checks NEW on SCBillings, then queues billings for dtBilling and the listed contracts
        /// through SCBillings and returns the helper's result.
        /// </summary>
        public int InsertAutoQBillings(DateTime dtBilling, int lGLID, List<int> colContractIDs, Consts.enumBilling_Q_Modes qMode,
                                       IProgressIndicator oProgressListener, int iSizeOfProgressSteps)
        {
            Core.CheckRights("SCBillings", Core.CO_RIGHTS_ENUM.CO_RIGHTS_NEW);

            return SCBillings.SC_InsertAutoQBillings(dtBilling, lGLID, colContractIDs, qMode, oProgressListener, iSizeOfProgressSteps);
        }

        /// <summary>
        /// Clears invoice previews through SCBillings after the NEW right on SCBillings is checked.
        /// </summary>
        public void CleanupInvoicePreviews()
        {
            Core.CheckRights("SCBillings", Core.CO_RIGHTS_ENUM.CO_RIGHTS_NEW);
            
            SCBillings.SC_CleanupInvoicePreviews();
        }

        /// <summary>
        /// Returns the IDs SCBillings gives for a preview of lContractID at dtBilling; the right
        /// checked is NEW, as for the other queue methods, not RETRIEVE.
        /// </summary>
        public List<int> SC_GetPreviewBillingGroup(DateTime dtBilling, int lContractID)
        {
            Core.CheckRights("SCBillings", Core.CO_RIGHTS_ENUM.CO_RIGHTS_NEW);

            return SCBillings.SC_GetPreviewBillingGroup(dtBilling, lContractID);
        }

        /// <summary>
        /// Returns the next billing date SCBillings computes for a preview of the contract, after a
        /// RETRIEVE check.
        /// </summary>
        public DateTime SC_GetPreviewBillingNextBillingDate(int lContractID)
        {
            Core.CheckRights("SCBillings", Core.CO_RIGHTS_ENUM.CO_RIGHTS_RETRIEVE);

            return SCBillings.SC_GetPreviewBillingNextBillingDate(lContractID);
        }

        /// <summary>
        /// Short overload: no precomputed records and no listener, so the full overload builds the
        /// record list from strFrom and strWhere itself.
        /// </summary>
        public int PostQBillingsToBillings(DateTime dt, int lDatePeriod, int lPeriod, string strBatch,
                                        string strFrom, string strWhere, int lNewStatusID, bool bFromProposal)
        {
            return PostQBillingsToBillings(dt, lDatePeriod, lPeriod, strBatch, 
                                        strFrom, strWhere, lNewStatusID, bFromProposal, null, null);
        }

        /// <summary>
        /// Posts ready queue billings in three stages: build the StepRecord list when none was
        /// given, recalculate final taxes through CalcTaxesInReady, then let
        /// SCBillings.SC_PostQBillingsToBillings post them and return its result. If the tax or
        /// posting stage throws, pending remote tax transactions found by strFrom and strWhere are
        /// cancelled and the original exception is reissued.
        /// </summary>
        public int PostQBillingsToBillings(DateTime dt, int lDatePeriod, int lPeriod, string strBatch,
                                        string strFrom, string strWhere, int lNewStatusID, bool bFromProposal, 
                                        List<StepRecord> oBillingRecords, IProgressIndicator oProgressListener)
        {
            Core.CheckRights("SCBillings", Core.CO_RIGHTS_ENUM.CO_RIGHTS_NEW);

            if (oBillingRecords == null)
            {
                // The step size comes from a server registry value; zero or below falls back to 10
                // billings per progress step.
                int iSizeOfProgressStep = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.REG_SERVER_ONLINE_PATH, "ContractBillingPostInvoicesSizeOfProgressStep");
                if (iSizeOfProgressStep <= 0)
                {
                    //
                    // Default to 10 objects per step
                    //
                    iSizeOfProgressStep = 10;
                }

                // Selects distinct q.BillingID values whose qc.Status is 'R' and whose contract
                // status is not the proposal status, so the list built here leaves proposals out.
                oBillingRecords = GetProgressIndicatorRecordsForPostQBillingsToBillings(strFrom, strWhere, iSizeOfProgressStep);
            }

            // Only the tax and posting stages sit inside this try; the record list built above is
            // outside it, so a failure there is not followed by a cancellation pass.
            try
            {
                //
                // Calculate the final taxes on the ready billings
                //
                CalcTaxesInReady(dt, oBillingRecords, oProgressListener, true);

                //
                // finally post
                //
                return SCBillings.SC_PostQBillingsToBillings(dt, lDatePeriod, lPeriod, strBatch, lNewStatusID, bFromProposal,
                oBillingRecords, oProgressListener);
            }
            catch (System.Exception ex)
            {
                //
                // Revert the pending remote tax transactions before the error bubbles up
                //
                try
                {
                    // Don't puke if this fails
                    Results rsAva = AvalaraPendingTaxDataGet(strFrom, strWhere);
                    // Cancels each pending transaction the lookup returns. Both the lookup and the
                    // cancel can throw, for example when strWhere is empty or some cancellations
                    // fail, and either case lands in the catch below.
                    AvalaraPendingTaxDataCancel(rsAva);
                }
                #region Really Try to Avoid This
                catch (System.Exception exci)
                {
                    // Logging is wrapped in its own try so a failure to trace or to write the
                    // activity log cannot replace the exception about to be reissued.
                    try
                    {
                        System.Diagnostics.Trace.Write(exci.ToString());
                        Common.Diagnostics.EventLog.ActivityLogEntry(System.Diagnostics.EventLogEntryType.FailureAudit,
                            "2nd level failure occurred while attempting to revert remote tax system data after local error.  The inner exception was suppressed: ", exci.ToString());
                    }
                    catch { }
                }
                #endregion
                // Reissues the posting failure, not the cancellation failure, so callers see the
                // original cause; a cancellation failure is only logged.
                throw Exceptions.Utils.ReissuedException(ex);
            }
        }

        /// <summary>
        /// Posts ready billings to proposals through SCBillings. There is no tax recalculation and
        /// no remote tax cancellation on this path, and the record list is passed on as given,
        /// which may be null.
        /// </summary>
        public int PostQBillingsToProposals(DateTime dt,
                                        string strBatch, List<StepRecord> oBillingRecords, IProgressIndicator oProgressListener)
        {
            Core.CheckRights("SCBillings", Core.CO_RIGHTS_ENUM.CO_RIGHTS_NEW);

            
            return SCBillings.SC_PostQBillingsToProposals(dt, strBatch, oBillingRecords, oProgressListener);
        }

        /// <summary>
        /// Removes the listed queued billings after the DELETE right on SCBillings is checked.
        /// </summary>
        public void DeleteSomeQBillingsbyBillingID(List<int> colBillIDs)
        {
            Core.CheckRights("SCBillings", Core.CO_RIGHTS_ENUM.CO_RIGHTS_DELETE);
            SCBillings.SC_DeleteSomeQBillingsbyBillingID(colBillIDs);
        }

        /// <summary>
        /// Clears the whole billing queue through SCBillings; ValidateSCQBillings reports an empty
        /// queue if posting is attempted after this.
        /// </summary>
        public void DeleteAllQBillings()
        {
            SCBillings.SC_DeleteAllQBillings();
        }

        /// <summary>
        /// Queues accruals for dtAccrual and the listed contracts after the NEW right on SCAccruals
        /// is checked.
        /// </summary>
        public int InsertAutoQAccruals(DateTime dtAccrual, List<int> colContractIDs)
        {
            Core.CheckRights("SCAccruals", Core.CO_RIGHTS_ENUM.CO_RIGHTS_NEW);

            return SCAccruals.SC_InsertAutoQAccruals(dtAccrual, colContractIDs);
        }

        public int PostQAccrualsToAccruals(DateTime dt, int lDatePeriod, int lPeriod, string strBatch)
        {
            Core.CheckRights("SCAccruals", Core.CO_RIGHTS_ENUM.CO_RIGHTS_NEW);

            // strBatch goes by ref to the helper, but this method's own parameter is not ref, so a
            // batch value the helper assigns does not reach the caller.
            return SCAccruals.SC_PostQAccrualsToAccruals(dt, lDatePeriod, lPeriod, ref strBatch);
        }

        public void DeleteAllQAccruals()
        {
            SCAccruals.SC_DeleteAllQAccruals();
        }

        /// <summary>
        /// Runs SC_EstimateMeterReadings to add estimated meter readings to the billing queue and
        /// returns the count the procedure reports. The history-day arguments arrive as doubles but
        /// are sent as integers through Convert.ToInt32, which rounds half to even: 30.5 becomes
        /// 30, 31.5 becomes 32 and 29.6 becomes 30.
        /// </summary>
        public int BillingQueueInsertMeterEstimates(int lMeterSourceID, int nNumberOfAllowedEstimatesInARow,
                                        double nMinDaysOfHistory, double nPrefDaysOfHistory,
                                        double nMaxDaysOfHistory, int nMaxDaysBetweenBillingDateAndLastReading,
                                        string strWhere)
        {
            int nCount = 0;
            Command cmd = null;

            cmd = new Command();
            cmd.SetProcedure("SC_EstimateMeterReadings");
            // The user name parameter is sized at 32 characters here, while
            // CalcFinalAfterTaxCalculations and RefreshMeters send the same name sized at 8.
            cmd.AddString("@vs_UserID", Environment.Common.AppUserName, 32);
            cmd.AddInt("@vi_MeterSourceID", lMeterSourceID);
            cmd.AddInt("@vi_NumberOfAllowedEstimatesInARow", nNumberOfAllowedEstimatesInARow);
            cmd.AddInt("@vi_MinDaysOfHistory", Convert.ToInt32(nMinDaysOfHistory));
            cmd.AddInt("@vi_PrefDaysOfHistory", Convert.ToInt32(nPrefDaysOfHistory));
            cmd.AddInt("@vi_MaxDaysOfHistory", Convert.ToInt32(nMaxDaysOfHistory));
            cmd.AddInt("@vi_MaxDaysBetweenBillingDateAndLastReading", nMaxDaysBetweenBillingDateAndLastReading);
            // strWhere goes to the procedure as the @vs_QBillingMetersWhere text, sized at 1000
            // characters.
            cmd.AddString("@vs_QBillingMetersWhere", strWhere, 1000);
            // Declared input/output with a starting value of 0 so the procedure can report its
            // count; ParameterInt reads it after ExecuteCommand returns.
            cmd.AddInt("@ri_NumberOfMeterReadingsInserted", 0, Command.ParameterDirection.paramInputOutput);
            Connection.ExecuteCommand(cmd);
            nCount = cmd.ParameterInt("@ri_NumberOfMeterReadingsInserted");
            cmd = null;
            return nCount;
        }

        public bool GetContractError()
        {
            return SCBillings.SC_GetContractError();
        }

        /// <summary>
        /// Decides whether an item is covered for a piece of equipment. The bill code is the
        /// override when lngOverrideBillCodeID is non-zero, otherwise the code found for the
        /// equipment on the contract; that code goes back through lBillCodeID and is then tested by
        /// IsItemCoveredByBillCode. The contract and equipment IDs are used only on the lookup
        /// path, so with an override of 42 they are ignored.
        /// </summary>
        public bool IsItemUnderContract(int lngContractID, int lngItemID, int lngEquipmentID, int lngOverrideBillCodeID, ref int lBillCodeID)
        {
            int lBillCodeID1 = 0;

            //
            // Start by determining the BillCodeID (either via the EquipmentID or
            // BillCodeID already sent for Contract/Item covering)
            //
            if (lngOverrideBillCodeID == 0)
            {
                // When no contract detail matches, the lookup returns 0, and 0 is what the
                // coverage check then receives.
                lBillCodeID1 = GetBillcodeIDForEquipmentOnContract(lngContractID, lngEquipmentID);
            }
            else
            {
                lBillCodeID1 = lngOverrideBillCodeID;
            }

            lBillCodeID = lBillCodeID1;

            //
            // If we found a valid contract and billcode, does the BillCode cover the item?
            //
            return IsItemCoveredByBillCode(lngItemID, lBillCodeID1);
        }

        /// <summary>
        /// Same check, discarding the bill code that was used.
        /// </summary>
        public bool IsItemUnderContract(int lngContractID, int lngItemID, int lngEquipmentID, int lngOverrideBillCodeID)
        {
            int lTemp = 0;
            return IsItemUnderContract(lngContractID, lngItemID, lngEquipmentID, lngOverrideBillCodeID, ref lTemp);
        }

        /// <summary>
        /// Passes 0 as the override, so the bill code is always looked up from the contract and
        /// equipment.
        /// </summary>
        public bool IsItemUnderContract(int lngContractID, int lngItemID, int lngEquipmentID)
        {
            int lTemp = 0;
            return IsItemUnderContract(lngContractID, lngItemID, lngEquipmentID, 0, ref lTemp);
        }

        /// <summary>
        /// Thin wrapper over SCLibrary's coverage test; all IsItemUnderContract overloads end here.
        /// </summary>
        public bool IsItemCoveredByBillCode(int lngItemID, int lngBillCodeID)
        {
            return SCLibrary.SC_IsItemCoveredByBillCode(lngItemID, lngBillCodeID);
        }

        /// <summary>
        /// Voids a proposal in one named transaction: marks the SCProposals row void and clears its
        /// BillingID, marks its SCProposalContracts rows void, sets ContractStatusID to 3 on each
        /// linked contract, and deletes the queued billing that was linked to the proposal. It
        /// returns true on success; any failure rolls back and propagates, so false is never
        /// returned.
        /// </summary>
        public bool VoidProposal(int lProposalID)
        {
            bool bInTrans = false;
            try
            {
                SQLStatement sq = null;

                // We have to look this up before we delete the proposal
                int lngBillingID = Connection.GetSingleDBValueNZInt("BillingID", "SCProposals", " ProposalID = " + lProposalID);

                // BeginTrans sets bInTrans to true and CommitTrans clears it through the ref, so
                // the finally block rolls back only when something threw between the two.
                Connection.BeginTrans("VoidProposal", ref bInTrans);

                //Update the SCProposal table
                sq = new SQLStatement();
                sq.Reset("SCProposals");
                sq.addBool("Void", true);
                // Clears the link with addZNInt and 0; after this write the ID read before the
                // transaction is the only remaining record of which queued billing to delete.
                sq.addZNInt("BillingID", 0);
                sq.Where.Append("ProposalID = [@ProposalID]");
                sq.Where.addInt("@ProposalID", lProposalID);
                Connection.ExecuteStatement(sq, SQLStatement.StatementType.stUpdate);

                //Update the SCProposalContracts table
                sq.Reset("SCProposalContracts");
                sq.addBool("Void", true);
                sq.Where.Append("ProposalID = [@ProposalID]");
                sq.Where.addInt("@ProposalID", lProposalID);
                Connection.ExecuteStatement(sq, SQLStatement.StatementType.stUpdate);

                // Change the ContractStatus of the proposal contracts.
                sq.Reset("SCContracts");
                // 3 is the same literal that the progress-record queries bind as @ProposalStatus.
                sq.addInt("ContractStatusID", 3);
                sq.Where.Append("ContractID IN ([@Contracts])");
                // The subquery text is inserted as prepared SQL, with the proposal ID joined into
                // it as an integer.
                sq.Where.addPreparedString("@Contracts", "SELECT ContractID FROM SCProposalContracts WHERE ProposalID = " + lProposalID);
                // The queued billing is deleted before the prepared contract update executes; both
                // are inside the same transaction, so a failure in either undoes both.
                if (lngBillingID > 0)
                {
                    SCBillings.SC_DeleteQBilling(lngBillingID);
                }
                Connection.ExecuteStatement(sq, SQLStatement.StatementType.stUpdate);

                Connection.CommitTrans("VoidProposal", ref bInTrans);
                return true;
            }
            finally
            {
                if (bInTrans)
                {
                    Connection.RollbackTrans("VoidProposal", bInTrans);
                }
            }
        }

        /// <summary>
        /// Voids a posted contract invoice by rebuilding it as a reversed CoSCBilling and posting
        /// that through PostVoidBilling. A lease guard first allows only the latest invoiced
        /// amortization row of a lease link to be voided. It then loads the AR header, tax details
        /// and, for each billed contract, cycle charges, distributions, misc charges, equipment
        /// with their own charges, and overage minimums, negating money and quantity fields as it
        /// copies them. After posting it releases the amortization row and may unlock the lease; it
        /// returns the new void ID, or 0 when the invoice is not found.
        /// </summary>
        public int VoidBilling(int lInvoiceID, bool bReset, int lngOverridePeriod, CoSCQAccrual[] oAccruals, DateTime dtVoidDate,  string sVoidNotes, string sVoidRemarks)
        {
            int lngVoidID = 0;
            CoSCBilling poSCOrigBilling = null;
            CoShTaxDetail poTaxDetail = null;
            CoSCBillingContract poBillingContract = null;
            CoSCBillingDistribution poBillingDistribution = null;
            CoSCBillingEquipment poBillingEquipment = null;
            CoSCBillingContractBaseCycleCharge poBillingContractBaseCycleCharge = null;
            CoSCBillingEquipmentBaseCycleCharge poBillingEquipmentBaseCycleCharge = null;
            SQLString sq = null;
            Results rs = null;
            Results rsDetails = null;
            Results rsLeaseInfo = null;
            Results rsCycleCharges = null;
            Results rsLease = null;
            string lstrLeaseQuery = string.Empty;
            CoGL moGL = null;
            int llinkLeaseAmortID = 0;
            int lLeaseID = 0;
            
            // Two rights are required before anything is read: DELETE on SCBillings and NEW on
            // ARCreditMemos.
            Core.CheckRights("SCBillings", Core.CO_RIGHTS_ENUM.CO_RIGHTS_DELETE);
            Core.CheckRights("ARCreditMemos", Core.CO_RIGHTS_ENUM.CO_RIGHTS_NEW);

            sq = new SQLString();
            // Finds the lease link, if any, that amortizes this invoice; no row means the invoice
            // has no lease link and the guard is skipped.
            sq.Append("SELECT LinkID FROM SCLeaseAmortizations WHERE InvoiceID = [@InvoiceID]");
            sq.addInt("@InvoiceID", lInvoiceID);
            lstrLeaseQuery = "SELECT LinkID ";
            lstrLeaseQuery = lstrLeaseQuery + "FROM SCLeaseAmortizations ";
            lstrLeaseQuery = lstrLeaseQuery + "Where InvoiceID = " + lInvoiceID;
            if (Connection.ExecuteSQLStringWithRs(sq, out rsLease))
            {
                llinkLeaseAmortID = rsLease.FieldValueInt("LinkID");
                Connection.CloseResults(rsLease);
                sq.Reset();
                // Among the link's rows that carry an invoice, takes the one with the highest
                // [Order]; only if that row is this invoice may the void go on. With rows 1, 2 and
                // 3 invoiced as 501, 502 and 503, voiding 503 proceeds while 502 throws.
                sq.Append("SELECT TOP 1 LeaseAmortizationID, InvoiceID FROM SCLeaseAmortizations WHERE LinkID = [@LinkID] AND InvoiceID IS NOT NULL ORDER BY [Order] DESC");
                sq.addInt("@LinkID", llinkLeaseAmortID);
                if (Connection.ExecuteSQLStringWithRs(sq, out rsLease))
                {
                    // lLeaseID is kept for the clean-up after posting; it stays 0 when there is no
                    // lease link.
                    if (rsLease.FieldValueInt("InvoiceID") == lInvoiceID)
                    {
                        lLeaseID = rsLease.FieldValueInt("LeaseAmortizationID");
                    }
                    else
                    {
                        lLeaseID = 0;
                        throw new InformationalException("This contract is linked to a lease that is using amortization. You can only void the most recent invoice.");
                    }
                }
            }
            // Closes whichever lease result is still open; the first one was closed before the
            // second query reused rsLease.
            Connection.CloseResults(rsLease);


            //Start void process.
            poSCOrigBilling = CreateBilling();
            sq.Reset();
            // Joins ARInvoices to SCBillings so the header and the SC batch come from one row; an
            // invoice with no SCBillings row counts as not found, and the method returns 0.
            sq.Append("SELECT ar.*, sc.Batch FROM ARInvoices ar INNER JOIN SCBillings sc ON sc.InvoiceID = ar.InvoiceID WHERE ar.InvoiceID = [@InvoiceID]");
            sq.addInt("@InvoiceID", lInvoiceID);
            if (Connection.ExecuteSQLStringWithRs(sq, out rs))
            {
                // A VoidID above zero marks an invoice that already has a void; the AR library is
                // given that ID and the invoice type.
                if (rs.NZFieldValueInt("VoidID") > 0)
                {
                    ARLibrary.AR_VoidedInvoiceVoidMsg(rs.FieldValueInt("VoidID"), rs.FieldValueString("Type"));
                }

                //Add Bill Master Info
                poSCOrigBilling.InvoiceNumber = "(Next)";
                // Flips the document type after trimming: an original "CM" is reversed with "DM",
                // and any other value, for example "IN", is reversed with "CM".
                poSCOrigBilling.InvoiceType = ((rs.FieldValueString("Type").Trim() == "CM") ? "DM" : "CM");
                poSCOrigBilling.CustomerID = rs.FieldValueInt("CustomerID");
                poSCOrigBilling.BillToID = rs.FieldValueInt("BillToID");
                // The reversing document's ApplyToID is the invoice being voided.
                poSCOrigBilling.ApplyToID = rs.FieldValueInt("InvoiceID");
                // Description is cut to 255 characters after the prefix "Void - ", type and number
                // are added, so a long original description loses its tail.
                poSCOrigBilling.Description = Utils.StringUtils.Left("Void - " + rs.FieldValueString("Type") + " " + rs.FieldValueString("InvoiceNumber") + " " + rs.FieldValueString("Description"), 255);
                //Reverses no matter what
                poSCOrigBilling.TransDate = dtVoidDate;
                // The original invoice date is kept separately, while TransDate carries the void
                // date.
                poSCOrigBilling.VoidTransDateOrig = rs.FieldValueDateTime("Date");
                // DueDate is set to the void date here and then replaced below by the original
                // invoice's DueDate, so the stored value is the original one.
                poSCOrigBilling.DueDate = dtVoidDate;
                // The date period is built from the AR post period and the void date, and the
                // posting period below is derived from it unless an override is given.
                poSCOrigBilling.DatePeriod = CoConnection.Instance.GL.MakeDatePeriod(CoConnection.Instance.AR.GetPostPeriod(), dtVoidDate);
                
                moGL = new CoGL();
                // A positive lngOverridePeriod is used as is; otherwise the period comes from the
                // GL period setting for the AR module combined with the date period just computed.
                if (lngOverridePeriod > 0)
                {
                    poSCOrigBilling.Period = lngOverridePeriod;
                }
                else
                {
                    poSCOrigBilling.Period = moGL.MakePostPeriod(CoDBUtilities.GL_GetPeriod(CoDBUtilities.GL_PERIOD_MODULE_ENUM.AR), poSCOrigBilling.DatePeriod);
                }
                moGL = null;
                poSCOrigBilling.PONumber = rs.FieldValueString("PONumber");
                poSCOrigBilling.TermID = rs.NZFieldValueInt("TermID");
                poSCOrigBilling.TermDiscountRate = rs.FieldValueDouble("TermDiscountRate");
                poSCOrigBilling.TermDiscountDate = rs.NZFieldValueDateTime("TermDiscountDate");
                poSCOrigBilling.DueDate = rs.FieldValueDateTime("DueDate");
                poSCOrigBilling.SalesRepID = rs.NZFieldValueInt("SalesRepID");
                poSCOrigBilling.MailToAttn = rs.FieldValueString("MailToAttn");
                poSCOrigBilling.MailToName = rs.FieldValueString("MailToName");
                poSCOrigBilling.MailToAddress = rs.FieldValueString("MailToAddress");
                poSCOrigBilling.MailToCity = rs.FieldValueString("MailToCity");
                poSCOrigBilling.MailToState = rs.FieldValueString("MailToState");
                poSCOrigBilling.MailToZip = rs.FieldValueString("MailToZip");
                poSCOrigBilling.MailToCountry = rs.FieldValueString("MailToCountry");
                poSCOrigBilling.ShipToAttn = rs.FieldValueString("ShipToAttn");
                poSCOrigBilling.ShipToName = rs.FieldValueString("ShipToName");
                poSCOrigBilling.ShipToAddress = rs.FieldValueString("ShipToAddress");
                poSCOrigBilling.ShipToCity = rs.FieldValueString("ShipToCity");
                poSCOrigBilling.ShipToState = rs.FieldValueString("ShipToState");
                poSCOrigBilling.ShipToZip = rs.FieldValueString("ShipToZip");
                poSCOrigBilling.ShipToCountry = rs.FieldValueString("ShipToCountry");
                poSCOrigBilling.Remarks = rs.FieldValueString("Remarks");
                poSCOrigBilling.Taxable = rs.FieldValueBool("Taxable");
                poSCOrigBilling.GLID = rs.FieldValueInt("GLID");
                poSCOrigBilling.BranchID = rs.FieldValueInt("BranchID");
                poSCOrigBilling.ARBranchID = rs.FieldValueInt("ARBranchID");
                // Batch is the only field taken from the SCBillings side of the join.
                poSCOrigBilling.Batch = rs.FieldValueString("Batch");
                // The header results are closed here so rs can be reused for the tax detail query.
                Connection.CloseResults(rs);
                //Basic info loaded

                //Add tax details
                sq.Reset();
                sq.Append("SELECT * FROM ARInvoiceTaxDetails ");
                sq.Append(" WHERE InvoiceID = [@InvoiceID]");
                // Orders by the same fields that are set on the key object below, so rows with one
                // key arrive next to each other; the grouping loop depends on that order.
                sq.Append(" ORDER BY TaxCodeID, TaxAuthorityID, TaxFlagID, TaxFlags, DetailType, Taxable, TaxExemptCodeID, BranchID, DetailID");
                sq.addInt("@InvoiceID", lInvoiceID);
                if (Connection.ExecuteSQLStringWithRs(sq, out rs))
                {
                    // Tax rows are grouped by key: consecutive rows with one key become a single
                    // CoShTaxDetail whose header values come from the group's first row, and each
                    // row adds its own negated distribution. Keys K1, K1, K2 give two details, K1
                    // with two distributions and K2 with one.
                    poSCOrigBilling.TaxDetails = new CoShTaxDetails();
                    CoShTaxDetail poPrevTaxDetail = null;
                    poSCOrigBilling.TaxDetails.Clear();
                    string lstrDetailKey = "";
                    string lstrPrevKey = "";
                    // The loop checks for records before reading, so an invoice with no tax rows
                    // leaves an empty TaxDetails collection.
                    while (rs.HasMoreRecords())
                    {
                        CoShTaxDetail poKeyTaxDetail;
                        // A throwaway detail is filled only to compute GetKey for this row and is
                        // dropped right after.
                        poKeyTaxDetail = new CoShTaxDetail();
                        poKeyTaxDetail.TaxAuthorityID = rs.FieldValueInt("TaxAuthorityID");
                        poKeyTaxDetail.TaxCodeID = rs.FieldValueInt("TaxCodeID");
                        poKeyTaxDetail.TaxExemptCodeID = rs.NZFieldValueInt("TaxExemptCodeID");
                        poKeyTaxDetail.TaxFlags = rs.FieldValueInt("TaxFlags");
                        poKeyTaxDetail.TaxFlagID = rs.NZFieldValueInt("TaxFlagID");
                        poKeyTaxDetail.DetailType = rs.FieldValueInt("DetailType");
                        poKeyTaxDetail.Taxable = rs.FieldValueBool("Taxable");
                        poKeyTaxDetail.BranchID = rs.FieldValueInt("BranchID");
                        lstrDetailKey = poKeyTaxDetail.GetKey;
                        poKeyTaxDetail = null;
                        // A new key closes the previous group: the finished detail is added under
                        // its key and a new one is started from this row.
                        if (lstrDetailKey != lstrPrevKey)
                        {
                            if (poPrevTaxDetail != null)
                            {
                                poSCOrigBilling.TaxDetails.Add(poPrevTaxDetail, lstrPrevKey);
                            }
                            // Blanked while a new group is built; it is set to the current key at
                            // the end of the loop body.
                            lstrPrevKey = "";
                            poPrevTaxDetail = new CoShTaxDetail();
                            poPrevTaxDetail.LiabilityGLID = rs.FieldValueInt("GLID");
                            poPrevTaxDetail.Rate = rs.FieldValueDouble("Rate");
                            poPrevTaxDetail.TaxAuthorityID = rs.FieldValueInt("TaxAuthorityID");
                            poPrevTaxDetail.TaxCodeID = rs.FieldValueInt("TaxCodeID");
                            poPrevTaxDetail.TaxExemptCodeID = rs.NZFieldValueInt("TaxExemptCodeID");
                            poPrevTaxDetail.TaxFlags = rs.FieldValueInt("TaxFlags");
                            poPrevTaxDetail.TaxFlagID = rs.NZFieldValueInt("TaxFlagID");
                            poPrevTaxDetail.InvoiceExceptionID = rs.NZFieldValueInt("InvoiceExceptionID");
                            poPrevTaxDetail.ItemUnitExceptionID = rs.NZFieldValueInt("ItemUnitExceptionID");
                            poPrevTaxDetail.TaxFlagExceptionID = rs.NZFieldValueInt("TaxFlagExceptionID");
                            // Header amounts are the first row's values negated; later rows of the
                            // same key add distributions but do not change these.
                            poPrevTaxDetail.Amount = -(rs.FieldValueCurrency("Amount"));
                            poPrevTaxDetail.Taxed = -(rs.FieldValueCurrency("Taxed"));
                            poPrevTaxDetail.NonTaxed = -(rs.FieldValueCurrency("NonTaxed"));
                            poPrevTaxDetail.DetailType = rs.FieldValueInt("DetailType");
                            poPrevTaxDetail.Taxable = rs.FieldValueBool("Taxable");
                        }

                        //
                        // Reverse the distribution of this tax detail line
                        //
                        CoShTaxDetail poTaxDistribution = new CoShTaxDetail();
                        poTaxDistribution.BranchID = rs.FieldValueInt("BranchID");
                        poTaxDistribution.DivisionID = rs.FieldValueInt("DivisionID");
                        // Each distribution needs a balance sheet group for its branch and
                        // division; GetBalanceSheetGroupIDOrThrow gets the table name for its
                        // message, and the same call repeats for every table loaded below.
                        poTaxDistribution.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(poTaxDistribution.BranchID, poTaxDistribution.DivisionID, "ARInvoiceTaxDetails");
                        poTaxDistribution.Amount = -(rs.FieldValueCurrency("Amount"));
                        poTaxDistribution.Taxed = -(rs.FieldValueCurrency("Taxed"));
                        poTaxDistribution.NonTaxed = -(rs.FieldValueCurrency("NonTaxed"));
                        poTaxDistribution.DetailType = rs.FieldValueInt("DetailType");
                        poTaxDistribution.Taxable = rs.FieldValueBool("Taxable");
                        // Added to the current group's distributions, which is why the group
                        // object must exist before the first row is processed.
                        poPrevTaxDetail.Distributions.Add(poTaxDistribution);
                        poTaxDistribution = null;
                        lstrPrevKey = lstrDetailKey;
                        rs.MoveNext();
                    }
                    // The last open group has not been added when the loop ends; it is added here
                    // when both keys are non-empty, which holds once a row with a non-empty key
                    // has been read.
                    if (lstrPrevKey != "" && lstrDetailKey != "")
                    {
                        poSCOrigBilling.TaxDetails.Add(poPrevTaxDetail, lstrDetailKey);
                    }
                }
                Connection.CloseResults(rs);

                //Add SC Billing Contracts
                sq.Reset();
                sq.Append("SELECT * FROM SCBillingContracts ");
                sq.Append(" WHERE InvoiceID = [@InvoiceID]");
                // Billed contracts in contract detail order; the do/while below reads the first
                // row without checking, relying on the query having returned true.
                sq.Append(" ORDER BY ContractDetailID");
                sq.addInt("@InvoiceID", lInvoiceID);
                if (Connection.ExecuteSQLStringWithRs(sq, out rs))
                {
                    poSCOrigBilling.Contracts.Clear();
                    do
                    {
                        // Each billed contract is built from its SCBillingContracts row and added
                        // to Contracts only at the end of the iteration, after its child
                        // collections are filled.
                        poBillingContract = poSCOrigBilling.CreateBillingContract();
                        poBillingContract.ContractID = rs.FieldValueInt("ContractID");
                        poBillingContract.ContractDetailID = rs.FieldValueInt("ContractDetailID");
                        poBillingContract.PONumber = rs.FieldValueString("PONumber");
                        poBillingContract.TaxCodeID = rs.NZFieldValueInt("TaxCodeID");
                        poBillingContract.TaxExemptCodeID = rs.NZFieldValueInt("TaxExemptCodeID");
                        poBillingContract.Taxable = rs.NZFieldValueBool("Taxable");
                        poBillingContract.ExtendedTypeID = rs.NZFieldValueInt("ExtendedTypeID");
                        poBillingContract.BaseFromDate = rs.NZFieldValueDateTime("BaseFromDate");
                        poBillingContract.BaseToDate = rs.NZFieldValueDateTime("BaseToDate");
                        poBillingContract.BaseCyclesBilled = rs.FieldValueInt("BaseCyclesBilled");
                        poBillingContract.SumIndividualBaseRates = rs.FieldValueBool("SumIndividualBaseRates");
                        poBillingContract.BaseBillingTypeID = rs.FieldValueInt("BaseBillingTypeID");
                        // Amounts pass through double to be negated and then back to currency; the
                        // other money fields use either this form or negate the currency value
                        // directly.
                        poBillingContract.BaseAmount = (currency) (- (double) rs.FieldValueCurrency("BaseAmount"));
                        poBillingContract.MGBaseAmount = (currency) (- (double) rs.NZFieldValueCurrency("MGBaseAmount"));
                        poBillingContract.DiscAmount = rs.FieldValueCurrency("DiscAmount");
                        poBillingContract.BillForServices = rs.FieldValueBool("BillForServices");
                        poBillingContract.BaseEarnedAmount = (currency) (- (double) rs.FieldValueCurrency("BaseEarnedAmount"));
                        poBillingContract.DiscountEarnedAmount = (currency) (- (double) rs.FieldValueCurrency("DiscountEarnedAmount"));
                        poBillingContract.MinimumBilling = (currency) (- (double) rs.FieldValueCurrency("MinimumBilling"));
                        poBillingContract.OverageFromDate = rs.NZFieldValueDateTime("OverageFromDate");
                        poBillingContract.OverageToDate = rs.NZFieldValueDateTime("OverageToDate");
                        poBillingContract.OverageCyclesBilled = rs.FieldValueInt("OverageCyclesBilled");
                        // Copy counts are negated like the amounts, so the void carries the
                        // opposite sign of the original.
                        poBillingContract.Copies = -(rs.NZFieldValueDouble("Copies"));
                        poBillingContract.ExpCopies = -(rs.NZFieldValueDouble("ExpCopies"));
                        poBillingContract.AccumulatedCopies = -(rs.NZFieldValueDouble("AccumulatedCopies"));
                        poBillingContract.SalesRepID = rs.NZFieldValueInt("SalesRepID");
                        poBillingContract.JobID = rs.NZFieldValueInt("JobID");
                        poBillingContract.OverageAmount = (currency) (- (double) rs.NZFieldValueCurrency("OverageAmount"));
                        poBillingContract.MiscChargeAmount = (currency) (- (double) rs.FieldValueCurrency("MiscChargeAmount"));
                        poBillingContract.MiscChargeDescription = rs.FieldValueString("MiscChargeDescription");
                        poBillingContract.MiscChargeTaxFlagID = rs.FieldValueInt("MiscChargeTaxFlagID");
                        poBillingContract.MiscChargeTaxFlag = rs.FieldValueInt("MiscChargeTaxFlag");
                        poBillingContract.MiscChargeDeptID = rs.NZFieldValueInt("MiscChargeDeptID");
                        poBillingContract.MiscChargeGLID = rs.NZFieldValueInt("MiscChargeGLID");
                        poBillingContract.MiscContinuous = rs.FieldValueBool("MiscContinuous");
                        poBillingContract.MiscChargeBillCycleFlag = rs.FieldValueInt("MiscChargeBillCycleFlag");
                        poBillingContract.ContractAdjDescription = rs.NZFieldValueString("ContractAdjDescription");
                        poBillingContract.ContractAdjBaseAmount = (currency) (- (double) rs.NZFieldValueCurrency("ContractAdjBaseAmount"));
                        poBillingContract.ContractAdjBaseGLID = rs.NZFieldValueInt("ContractAdjBaseGLID");
                        poBillingContract.ContractAdjBaseDeptID = rs.NZFieldValueInt("ContractAdjBaseDeptID");
                        poBillingContract.ContractAdjBaseTaxFlagID = rs.FieldValueInt("ContractAdjBaseTaxFlagID");
                        poBillingContract.ContractAdjBaseTaxFlag = rs.FieldValueInt("ContractAdjBaseTaxFlag");
                        poBillingContract.ContractAdjOverageAmount = (currency) (- (double) rs.NZFieldValueCurrency("ContractAdjOverageAmount"));
                        poBillingContract.ContractAdjOverageGLID = rs.NZFieldValueInt("ContractAdjOverageGLID");
                        poBillingContract.ContractAdjOverageDeptID = rs.NZFieldValueInt("ContractAdjOverageDeptID");
                        poBillingContract.ContractAdjOverageTaxFlagID = rs.FieldValueInt("ContractAdjOverageTaxFlagID");
                        poBillingContract.ContractAdjOverageTaxFlag = rs.FieldValueInt("ContractAdjOverageTaxFlag");
                        poBillingContract.UseIndividualTaxCodes = rs.FieldValueBool("UseIndividualTaxCodes");

                        //lease fields

                        poBillingContract.LeaseAmount = (currency) (-(double)rs.NZFieldValueCurrency("LeaseAmount"));
                        poBillingContract.LeaseDeptID = rs.NZFieldValueInt("LeaseDeptID");
                        poBillingContract.LeaseGLID = rs.NZFieldValueInt("LeaseGLID");
                        poBillingContract.LeaseTaxFlagID = rs.NZFieldValueInt("LeaseTaxFlagID");
                        poBillingContract.LeaseTaxFlag = rs.NZFieldValueInt("LeaseTaxFlag");
                        poBillingContract.LeaseSumIndividualAmounts = rs.FieldValueBool("LeaseSumIndividualAmounts");
                        poBillingContract.LeaseUseIndividualTaxCodes = rs.FieldValueBool("LeaseUseIndividualTaxCodes");

                        //No BSAID on SCBillingContract because each individual billing level has its own BSAID.
                        poBillingContract.BranchID = rs.NZFieldValueInt("BranchID");
                        poBillingContract.DivisionID = rs.NZFieldValueInt("DivisionID");
                        // The contract-level balance sheet group comes from its branch and
                        // division; the lease group below pairs the same branch with
                        // LeaseDivisionID.
                        poBillingContract.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(poBillingContract.BranchID, poBillingContract.DivisionID, "SCBillingContracts");

                        poBillingContract.LeaseDivisionID = rs.NZFieldValueInt("LeaseDivisionID");
                        poBillingContract.LeaseBalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(poBillingContract.BranchID, poBillingContract.LeaseDivisionID, "SCBillingContracts.Lease");

                        // These flags are copied without change.
                        poBillingContract.Accrual = rs.FieldValueBool("Accrual");
                        poBillingContract.ProrateBillNowBase = rs.FieldValueBool("ProrateBillNow");
                        poBillingContract.ProrateBillNowOverages = rs.FieldValueBool("ProrateBillNowOverages");
                        

                        
                        //
                        // SCBillingContractBaseCycleCharges
                        sq.Reset();
                        // Each child query is scoped by this invoice and the current row's
                        // ContractDetailID, read again from rs every time because sq is reset and
                        // reused for each query while rs stays open.
                        sq.Append("SELECT * FROM SCBillingContractBaseCycleCharges ");
                        sq.Append(" WHERE InvoiceID = [@InvoiceID]");
                        sq.Append(" AND ContractDetailID = [@ContractDetailID]");
                        sq.Append(" ORDER BY CycleChargeDetailID ");
                        sq.addInt("@InvoiceID", lInvoiceID);
                        sq.addInt("@ContractDetailID", rs.FieldValueInt("ContractDetailID"));
                        if (Connection.ExecuteSQLStringWithRs(sq, out rsDetails))
                        {
                            poBillingContract.BaseCycleCharges.Clear();
                            do
                            {
                                // Cycle charges are created with true passed to their constructor;
                                // dates and rate period are copied while the amount fields are
                                // negated.
                                poBillingContractBaseCycleCharge = new CoSCBillingContractBaseCycleCharge(true);
                                poBillingContractBaseCycleCharge.CycleChargeDetailID = rsDetails.FieldValueInt("CycleChargeDetailID");
                                poBillingContractBaseCycleCharge.BaseFromDate = rsDetails.NZFieldValueDateTime("BaseFromDate");
                                poBillingContractBaseCycleCharge.BaseToDate = rsDetails.NZFieldValueDateTime("BaseToDate");
                                poBillingContractBaseCycleCharge.BaseAmount = -(rsDetails.FieldValueCurrency("BaseAmount"));
                                poBillingContractBaseCycleCharge.NonAdjustedBaseAmount = -(rsDetails.FieldValueCurrency("NonAdjustedBaseAmount"));
                                poBillingContractBaseCycleCharge.LeaseAmount = -(rsDetails.FieldValueCurrency("LeaseAmount"));
                                poBillingContractBaseCycleCharge.NonAdjustedLeaseAmount = -(rsDetails.FieldValueCurrency("NonAdjustedLeaseAmount"));
                                poBillingContractBaseCycleCharge.BaseRatePeriod = rsDetails.NZFieldValueInt("BaseRatePeriod");
                                // The stored integer is cast straight to the enum; a value outside
                                // the enum is kept as an unnamed enum value rather than rejected.
                                poBillingContractBaseCycleCharge.BaseRatePeriodType = (CoSCContract.enumBaseRatePeriodType) rsDetails.FieldValueInt("BaseRatePeriodType");
                                poBillingContractBaseCycleCharge.NonAdjustedBaseFromDate = rsDetails.NZFieldValueDateTime("NonAdjustedBaseFromDate");
                                poBillingContractBaseCycleCharge.NonAdjustedBaseToDate = rsDetails.NZFieldValueDateTime("NonAdjustedBaseToDate");
                                poBillingContractBaseCycleCharge.BaseBillingStartDate = rsDetails.NZFieldValueDateTime("BaseBillingStartDate");
                                poBillingContract.BaseCycleCharges.Add(poBillingContractBaseCycleCharge);
                                poBillingContractBaseCycleCharge = null;
                                rsDetails.MoveNext();
                            } while (rsDetails.HasMoreRecords());
                        }
                        Connection.CloseResults(rsDetails);


                        //
                        // SCBillingBases
                        sq.Reset();
                        // Base distributions, whose total PostVoidBilling later compares with
                        // BaseAmount + MGBaseAmount + ContractAdjBaseAmount; all four are negated
                        // in this method, so the comparison is made on negated values.
                        sq.Append("SELECT * FROM SCBillingBases ");
                        sq.Append(" WHERE InvoiceID = [@InvoiceID]");
                        sq.Append(" AND ContractDetailID = [@ContractDetailID]");
                        sq.addInt("@InvoiceID", lInvoiceID);
                        sq.addInt("@ContractDetailID", rs.FieldValueInt("ContractDetailID"));
                        if (Connection.ExecuteSQLStringWithRs(sq, out rsDetails))
                        {
                            poBillingContract.BaseDistributions.Clear();
                            do
                            {
                                poBillingDistribution = poBillingContract.CreateBillingDistribution();
                                poBillingDistribution.GLID = rsDetails.FieldValueInt("GLID");
                                poBillingDistribution.DeptID = rsDetails.NZFieldValueInt("DeptID");
                                poBillingDistribution.BillingGLID = rsDetails.NZFieldValueInt("BillingGLID");
                                poBillingDistribution.BillingDeptID = rsDetails.NZFieldValueInt("BillingDeptID");
                                poBillingDistribution.Distribution = rsDetails.FieldValueDouble("Distribution");
                                // Negated so the loaded distributions still add up to the negated
                                // contract base.
                                poBillingDistribution.Amount = (currency) (- (double) rsDetails.FieldValueCurrency("Amount"));
                                poBillingDistribution.DiscGLID = rsDetails.NZFieldValueInt("DiscGLID");
                                poBillingDistribution.DiscAmount = (currency) (- (double) rsDetails.FieldValueCurrency("DiscAmount"));
                                poBillingDistribution.TaxFlagID = rsDetails.FieldValueInt("TaxFlagID");
                                poBillingDistribution.TaxFlag = rsDetails.FieldValueInt("TaxFlag");
                                poBillingDistribution.TaxCodeID = rsDetails.NZFieldValueInt("TaxCodeID");
                                poBillingDistribution.TaxExemptCodeID = rsDetails.NZFieldValueInt("TaxExemptCodeID");
                                poBillingDistribution.Taxable = rsDetails.NZFieldValueBool("Taxable");
                                poBillingDistribution.LocationID = rsDetails.NZFieldValueInt("LocationID");
                                poBillingDistribution.Address = rsDetails.FieldValueString("Address");
                                poBillingDistribution.City = rsDetails.FieldValueString("City");
                                poBillingDistribution.State = rsDetails.FieldValueString("State");
                                poBillingDistribution.Zip = rsDetails.FieldValueString("Zip");
                                poBillingDistribution.County = rsDetails.FieldValueString("County");
                                poBillingDistribution.Country = rsDetails.FieldValueString("Country");
                                poBillingDistribution.DistCodeID = rsDetails.FieldValueInt("DistCodeID");
                                poBillingDistribution.BranchID = rsDetails.NZFieldValueInt("BranchID");
                                poBillingDistribution.DivisionID = rsDetails.NZFieldValueInt("DivisionID");
                                poBillingDistribution.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(poBillingDistribution.BranchID, poBillingDistribution.DivisionID, "SCBillingBases");
                                // BaseLevel is copied as stored; overage rows below fill the same
                                // property from their OverageLevel column.
                                poBillingDistribution.BaseLevel = rsDetails.FieldValueInt("BaseLevel");
                                poBillingDistribution.Accrual = rsDetails.FieldValueBool("Accrual");
                                poBillingContract.BaseDistributions.Add(poBillingDistribution);
                                poBillingDistribution = null;
                                rsDetails.MoveNext();
                            } while (rsDetails.HasMoreRecords());
                        }
                        Connection.CloseResults(rsDetails);

                        sq.Reset();
                        // Lease distributions use the same distribution object as the base ones
                        // but go to LeaseDistributions and also carry a DistCodeDetailTypeID.
                        sq.Append("SELECT * FROM SCBillingLeases ");
                        sq.Append(" WHERE InvoiceID = [@InvoiceID]");
                        sq.Append(" AND ContractDetailID = [@ContractDetailID] ");
                        sq.addInt("@InvoiceID", lInvoiceID);
                        sq.addInt("@ContractDetailID", rs.FieldValueInt("ContractDetailID"));
                        if (Connection.ExecuteSQLStringWithRs(sq, out rsDetails))
                        {
                            poBillingContract.LeaseDistributions.Clear();
                            do
                            {
                                poBillingDistribution = poBillingContract.CreateBillingDistribution();
                                poBillingDistribution.GLID = rsDetails.FieldValueInt("GLID");
                                poBillingDistribution.DeptID = rsDetails.NZFieldValueInt("DeptID");
                                poBillingDistribution.Amount = (currency) (- (double) rsDetails.FieldValueCurrency("Amount"));
                                poBillingDistribution.TaxFlagID = rsDetails.FieldValueInt("TaxFlagID");
                                poBillingDistribution.TaxFlag = rsDetails.FieldValueInt("TaxFlag");
                                poBillingDistribution.TaxCodeID = rsDetails.NZFieldValueInt("TaxCodeID");
                                poBillingDistribution.TaxExemptCodeID = rsDetails.NZFieldValueInt("TaxExemptCodeID");
                                poBillingDistribution.Taxable = rsDetails.NZFieldValueBool("Taxable");
                                poBillingDistribution.LocationID = rsDetails.NZFieldValueInt("LocationID");
                                poBillingDistribution.Address = rsDetails.FieldValueString("Address");
                                poBillingDistribution.City = rsDetails.FieldValueString("City");
                                poBillingDistribution.State = rsDetails.FieldValueString("State");
                                poBillingDistribution.Zip = rsDetails.FieldValueString("Zip");
                                poBillingDistribution.County = rsDetails.FieldValueString("County");
                                poBillingDistribution.Country = rsDetails.FieldValueString("Country");
                                poBillingDistribution.BranchID = rsDetails.NZFieldValueInt("BranchID");
                                poBillingDistribution.DivisionID = rsDetails.NZFieldValueInt("DivisionID");
                                poBillingDistribution.DistCodeID = rsDetails.NZFieldValueInt("DistCodeID");
                                poBillingDistribution.Accrual = rsDetails.FieldValueBool("Accrual");
                                poBillingDistribution.Distribution = rsDetails.FieldValueDouble("Distribution");
                                poBillingDistribution.DistCodeDetailTypeID = (CoSCContractBaseDistributionDetail.enumDistCodeDetailType) rsDetails.FieldValueInt("DistCodeDetailTypeID");
                                poBillingDistribution.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(poBillingDistribution.BranchID, poBillingDistribution.DivisionID, "SCBillingLeases");
                                poBillingContract.LeaseDistributions.Add(poBillingDistribution);
                                poBillingDistribution = null;
                                rsDetails.MoveNext();
                            } while (rsDetails.HasMoreRecords());
                        }
                        Connection.CloseResults(rsDetails);

                        //
                        // SCBillingOverages
                        sq.Reset();
                        // Overage distributions fill OverageDistributions, with their level read
                        // from OverageLevel.
                        sq.Append("SELECT * FROM SCBillingOverages ");
                        sq.Append(" WHERE InvoiceID = [@InvoiceID]");
                        sq.Append(" AND ContractDetailID = [@ContractDetailID]");
                        sq.addInt("@InvoiceID", lInvoiceID);
                        sq.addInt("@ContractDetailID", rs.FieldValueInt("ContractDetailID"));
                        if (Connection.ExecuteSQLStringWithRs(sq, out rsDetails))
                        {
                            poBillingContract.OverageDistributions.Clear();
                            do
                            {
                                poBillingDistribution = poBillingContract.CreateBillingDistribution();
                                poBillingDistribution.GLID = rsDetails.FieldValueInt("GLID");
                                poBillingDistribution.DeptID = rsDetails.NZFieldValueInt("DeptID");
                                poBillingDistribution.Distribution = rsDetails.FieldValueDouble("Distribution");
                                poBillingDistribution.Amount = (currency) (- (double) rsDetails.FieldValueCurrency("Amount"));
                                poBillingDistribution.TaxFlagID = rsDetails.FieldValueInt("TaxFlagID");
                                poBillingDistribution.TaxFlag = rsDetails.FieldValueInt("TaxFlag");
                                poBillingDistribution.TaxCodeID = rsDetails.NZFieldValueInt("TaxCodeID");
                                poBillingDistribution.TaxExemptCodeID = rsDetails.NZFieldValueInt("TaxExemptCodeID");
                                poBillingDistribution.Taxable = rsDetails.NZFieldValueBool("Taxable");
                                poBillingDistribution.LocationID = rsDetails.NZFieldValueInt("LocationID");
                                poBillingDistribution.Address = rsDetails.FieldValueString("Address");
                                poBillingDistribution.City = rsDetails.FieldValueString("City");
                                poBillingDistribution.State = rsDetails.FieldValueString("State");
                                poBillingDistribution.Zip = rsDetails.FieldValueString("Zip");
                                poBillingDistribution.County = rsDetails.FieldValueString("County");
                                poBillingDistribution.Country = rsDetails.FieldValueString("Country");
                                poBillingDistribution.BranchID = rsDetails.NZFieldValueInt("BranchID");
                                poBillingDistribution.DivisionID = rsDetails.NZFieldValueInt("DivisionID");
                                poBillingDistribution.BaseLevel = rsDetails.NZFieldValueInt("OverageLevel");
                                poBillingDistribution.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(poBillingDistribution.BranchID, poBillingDistribution.DivisionID, "SCBillingOverages");
                                poBillingContract.OverageDistributions.Add(poBillingDistribution);
                                poBillingDistribution = null;
                                rsDetails.MoveNext();
                            } while (rsDetails.HasMoreRecords());
                        }
                        Connection.CloseResults(rsDetails);

                        //
                        // SCBillingMiscCharges
                        sq.Reset();
                        // Contract misc charges; this query has no ORDER BY, so charges are added
                        // in the order the database returns them.
                        sq.Append("SELECT * FROM SCBillingContractMiscCharges ");
                        sq.Append(" WHERE InvoiceID = [@InvoiceID]");
                        sq.Append("AND ContractDetailID = [@ContractDetailID]");
                        sq.addInt("@InvoiceID", lInvoiceID);
                        sq.addInt("@ContractDetailID", rs.FieldValueInt("ContractDetailID"));
                        // Declared here but assigned only in the overage-minimum section further
                        // down.
                        CoSCBillingContractOverageMinimums poMins;
                        if (Connection.ExecuteSQLStringWithRs(sq, out rsDetails))
                        {
                            do
                            {
                                CoSCBillingContractMiscCharge poMisc;
                                poMisc = new CoSCBillingContractMiscCharge();
                                poMisc.ContractMiscChargeID = rsDetails.NZFieldValueInt("ContractMiscChargeID");
                                poMisc.BaseFromDate = rsDetails.NZFieldValueDateTime("BaseFromDate");
                                poMisc.BaseToDate = rsDetails.NZFieldValueDateTime("BaseToDate");
                                poMisc.OverageFromDate = rsDetails.NZFieldValueDateTime("OverageFromDate");
                                poMisc.OverageToDate = rsDetails.NZFieldValueDateTime("OverageToDate");
                                poMisc.ChargeCodeID = rsDetails.NZFieldValueInt("MiscChargeCodeID");
                                poMisc.Description = rsDetails.NZFieldValueString("Description");
                                poMisc.Quantity = -(rsDetails.NZFieldValueDouble("Quantity"));
                                poMisc.Rate = rsDetails.NZFieldValueDouble("Rate");
                                poMisc.BranchID = rsDetails.NZFieldValueInt("BranchID");
                                poMisc.BillWithID = (MiscChargeBillWiths) rsDetails.NZFieldValueInt("BillWithID");
                                poMisc.BillFrequencyID = (MiscChargeBillFrequencies) rsDetails.NZFieldValueInt("BillFrequencyID");
                                poMisc.GLID = rsDetails.NZFieldValueInt("GLID");
                                poMisc.DeptID = rsDetails.NZFieldValueInt("DeptID");
                                poMisc.BranchID = rsDetails.NZFieldValueInt("BranchID");
                                poMisc.DivisionID = rsDetails.NZFieldValueInt("DivisionID");
                                poMisc.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(poMisc.BranchID, poMisc.DivisionID, "SCBillingContractMiscCharges");
                                poMisc.TaxCodeID = rsDetails.NZFieldValueInt("TaxCodeID");
                                poMisc.TaxExemptCodeID = rsDetails.NZFieldValueInt("TaxExemptCodeID");
                                poMisc.Taxable = rsDetails.NZFieldValueBool("Taxable");
                                poMisc.LocationID = rsDetails.NZFieldValueInt("LocationID");
                                poMisc.Address = rsDetails.FieldValueString("Address");
                                poMisc.City = rsDetails.FieldValueString("City");
                                poMisc.State = rsDetails.FieldValueString("State");
                                poMisc.Zip = rsDetails.FieldValueString("Zip");
                                poMisc.County = rsDetails.FieldValueString("County");
                                poMisc.Country = rsDetails.FieldValueString("Country");
                                poMisc.TaxFlagID = rsDetails.NZFieldValueInt("TaxFlagID");
                                poMisc.TaxFlag = rsDetails.NZFieldValueInt("TaxFlag");
                                poMisc.Method = rsDetails.FieldValueInt("Method");
                                // IsSet keeps the column's null state apart from the amount read
                                // on the next line.
                                poMisc.PercentMinimumAmountIsSet = !rsDetails.FieldValueIsNull("PercentMinimumAmount");
                                poMisc.PercentMinimumAmount = rsDetails.NZFieldValueCurrency("PercentMinimumAmount");
                                poMisc.PercentMaximumAmountIsSet = !rsDetails.FieldValueIsNull("PercentMaximumAmount");
                                poMisc.PercentMaximumAmount = rsDetails.NZFieldValueCurrency("PercentMaximumAmount");
                                // Quantity and Amount are negated, while Rate keeps its stored
                                // sign.
                                poMisc.Amount = -(rsDetails.FieldValueCurrency("Amount"));

                                //
                                //SCBillingContractMiscChargeCycleCharges
                                sq.Reset();
                                // Cycle charges of this misc charge, found by its
                                // BillingContractMiscChargeID; rsLeaseInfo is a third open result
                                // while rs and rsDetails are still being read.
                                sq.Append("SELECT * FROM SCBillingContractMiscChargeCycleCharges ");
                                sq.Append(" WHERE BillingContractMiscChargeID = [@BillingContractMiscChargeID]");
                                sq.Append(" ORDER BY BillingContractMiscChargeCycleChargeID ");
                                sq.addInt("@BillingContractMiscChargeID", rsDetails.FieldValueInt("BillingContractMiscChargeID"));
                                if (Connection.ExecuteSQLStringWithRs(sq, out rsLeaseInfo))
                                {
                                    do
                                    {
                                        CoSCBillingContractMiscChargeCycleCharge poMiscCC;
                                        poMiscCC = new CoSCBillingContractMiscChargeCycleCharge();
                                        poMiscCC.CycleChargeDetailID = rsLeaseInfo.FieldValueInt("CycleChargeDetailID");
                                        poMiscCC.Quantity = -(rsLeaseInfo.FieldValueDouble("Quantity"));
                                        poMiscCC.Rate = rsLeaseInfo.FieldValueDouble("Rate");
                                        poMiscCC.Amount = -(rsLeaseInfo.FieldValueCurrency("Amount"));
                                        poMiscCC.NonAdjustedAmount = -(rsLeaseInfo.FieldValueCurrency("NonAdjustedAmount"));
                                        poMiscCC.FromDate = rsLeaseInfo.FieldValueDateTime("FromDate");
                                        poMiscCC.ToDate = rsLeaseInfo.FieldValueDateTime("ToDate");
                                        poMiscCC.BillWithID = (MiscChargeBillWiths) rsLeaseInfo.FieldValueInt("BillWithID");
                                        poMisc.CycleCharges.Add(poMiscCC);
                                        poMiscCC = null;
                                        rsLeaseInfo.MoveNext();
                                    } while (rsLeaseInfo.HasMoreRecords());
                                }
                                Connection.CloseResults(rsLeaseInfo);
                                
                                poBillingContract.MiscCharges.Add(poMisc);
                                poMisc = null;
                                rsDetails.MoveNext();
                            } while (rsDetails.HasMoreRecords());
                        }
                        Connection.CloseResults(rsDetails);


                        //
                        // SCBillingEquipments
                        //
                        sq.Reset();
                        // Billed equipment in BillingEquipmentID order; each row loads its own
                        // base cycle charges and misc charges, whose cycle charges are loaded in
                        // turn, so up to four results (rs, rsDetails, rsLeaseInfo, rsCycleCharges)
                        // are open at once.
                        sq.Append("SELECT * FROM SCBillingEquipments ");
                        sq.Append(" WHERE InvoiceID = [@InvoiceID]");
                        sq.Append(" AND ContractDetailID = [@ContractDetailID] ");
                        sq.Append(" ORDER BY BillingEquipmentID ");
                        sq.addInt("@InvoiceID", lInvoiceID);
                        sq.addInt("@ContractDetailID", rs.FieldValueInt("ContractDetailID"));
                        if (Connection.ExecuteSQLStringWithRs(sq, out rsDetails))
                        {
                            poBillingContract.Equipments.Clear();
                            do
                            {
                                poBillingEquipment = poBillingContract.CreateBillingEquipment();
                                poBillingEquipment.EquipmentID = rsDetails.NZFieldValueInt("EquipmentID");
                                // Equipment base amounts are negated; when the contract sums
                                // individual rates, PostVoidBilling requires them to total the
                                // contract's BaseAmount.
                                poBillingEquipment.BaseAmount = (currency) (- (double) rsDetails.FieldValueCurrency("BaseAmount"));
                                poBillingEquipment.EquipmentDetailID = rsDetails.FieldValueInt("EquipmentDetailID");
                                poBillingEquipment.ContractDetailID = rsDetails.FieldValueInt("ContractDetailID");
                                poBillingEquipment.ContractDetailTypeID = rsDetails.FieldValueInt("ContractDetailTypeID");
                                poBillingEquipment.SCContractDetailID = rsDetails.NZFieldValueInt("SCContractDetailID");
                                poBillingEquipment.ParentSCContractDetailID = rsDetails.NZFieldValueInt("ParentSCContractDetailID");
                                poBillingEquipment.CombineWithParentBaseAmount = rsDetails.FieldValueBool("CombineWithParentBaseAmount");
                                poBillingEquipment.ItemID = rsDetails.NZFieldValueInt("ItemID");
                                poBillingEquipment.Description = rsDetails.NZFieldValueString("Description");
                                poBillingEquipment.SCContractDetailInstance = rsDetails.FieldValueDouble("SCContractDetailInstance");
                                poBillingEquipment.MeterCount = rsDetails.FieldValueInt("MeterCount");
                                poBillingEquipment.BaseFromDate = rsDetails.NZFieldValueDateTime("BaseFromDate");
                                poBillingEquipment.BaseToDate = rsDetails.NZFieldValueDateTime("BaseToDate");
                                poBillingEquipment.BillBaseFromDate = rsDetails.NZFieldValueDateTime("BillBaseFromDate");
                                poBillingEquipment.BillBaseToDate = rsDetails.NZFieldValueDateTime("BillBaseToDate");
                                poBillingEquipment.OverageFromDate = rsDetails.NZFieldValueDateTime("OverageFromDate");
                                poBillingEquipment.OverageToDate = rsDetails.NZFieldValueDateTime("OverageToDate");
                                poBillingEquipment.ProrateStart = rsDetails.FieldValueBool("ProrateStart");
                                poBillingEquipment.ProrateEnd = rsDetails.FieldValueBool("ProrateEnd");
                                poBillingEquipment.PrevBaseFromDate = rsDetails.NZFieldValueDateTime("PrevBaseFromDate");
                                poBillingEquipment.PrevBaseToDate = rsDetails.NZFieldValueDateTime("PrevBaseToDate");
                                // Previous and current base amounts are negated as well, next to
                                // the billed base.
                                poBillingEquipment.PrevBaseAmount = (currency) (- (double) rsDetails.FieldValueCurrency("PrevBaseAmount"));
                                poBillingEquipment.CurrentBaseAmount = (currency) (- (double) rsDetails.FieldValueCurrency("CurrentBaseAmount"));
                                poBillingEquipment.BaseBillingTypeID = rsDetails.FieldValueInt("BaseBillingTypeID");
                                poBillingEquipment.LocationID = rsDetails.FieldValueInt("LocationID");
                                poBillingEquipment.LocationName = rsDetails.FieldValueString("LocationName");
                                poBillingEquipment.Address = rsDetails.FieldValueString("Address");
                                poBillingEquipment.City = rsDetails.FieldValueString("City");
                                poBillingEquipment.State = rsDetails.FieldValueString("State");
                                poBillingEquipment.Zip = rsDetails.FieldValueString("Zip");
                                poBillingEquipment.Country = rsDetails.FieldValueString("Country");
                                poBillingEquipment.LocationNotes = rsDetails.FieldValueString("LocationNotes");
                                poBillingEquipment.TaxCodeID = rsDetails.NZFieldValueInt("TaxCodeID");
                                poBillingEquipment.TaxExemptCodeID = rsDetails.NZFieldValueInt("TaxExemptCodeID");
                                poBillingEquipment.Taxable = rsDetails.NZFieldValueBool("Taxable");
                                // Copies is read as an integer here, while the contract-level copy
                                // counts above are read as doubles.
                                poBillingEquipment.Copies = -(rsDetails.FieldValueInt("Copies"));
                                poBillingEquipment.LeaseAmount = -(rsDetails.FieldValueCurrency("LeaseAmount"));
                                poBillingEquipment.DistTaxAmount = -(rsDetails.FieldValueCurrency("DistTaxAmount"));
                                poBillingEquipment.DistMGBaseAmount = -(rsDetails.FieldValueCurrency("DistMGBaseAmount"));
                                poBillingEquipment.DistContractAdjBaseAmount = -(rsDetails.FieldValueCurrency("DistContractAdjBaseAmount"));
                                poBillingEquipment.Quantity = -(rsDetails.FieldValueDouble("Quantity"));
                                poBillingEquipment.UnitBaseAmount = rsDetails.FieldValueCurrency("UnitBaseAmount");
                                poBillingEquipment.BaseDistCodeID = rsDetails.FieldValueInt("DistCodeID");
                                poBillingEquipment.BranchID = rsDetails.NZFieldValueInt("BranchID");
                                poBillingEquipment.DivisionID = rsDetails.NZFieldValueInt("DivisionID");
                                // Equipment rows get their own balance sheet group from their
                                // branch and division.
                                poBillingEquipment.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(poBillingEquipment.BranchID, poBillingEquipment.DivisionID, "SCBillingEquipments");

                                poBillingEquipment.LeaseDivisionID = rsDetails.NZFieldValueInt("LeaseDivisionID");
                                poBillingEquipment.LeaseBalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(poBillingEquipment.BranchID, poBillingContract.LeaseDivisionID, "SCBillingEquipments.Lease");

                                //
                                // SCBillingEquipmentBaseCycleCharges
                                sq.Reset();
                                // Equipment base cycle charges are keyed by BillingEquipmentID
                                // alone; that ID comes from an equipment row already filtered by
                                // this invoice.
                                sq.Append("SELECT * FROM SCBillingEquipmentBaseCycleCharges ");
                                sq.Append(" WHERE BillingEquipmentID = [@BillingEquipmentID]");
                                sq.Append(" ORDER BY CycleChargeDetailID ");
                                sq.addInt("@BillingEquipmentID", rsDetails.FieldValueInt("BillingEquipmentID"));
                                if (Connection.ExecuteSQLStringWithRs(sq, out rsLeaseInfo))
                                {
                                    do
                                    {
                                        poBillingEquipmentBaseCycleCharge = new CoSCBillingEquipmentBaseCycleCharge(true);
                                        poBillingEquipmentBaseCycleCharge.CycleChargeDetailID = rsLeaseInfo.FieldValueInt("CycleChargeDetailID");
                                        poBillingEquipmentBaseCycleCharge.DistCodeDetailTypeID = (CoSCContractBaseDistributionDetail.enumDistCodeDetailType) rsLeaseInfo.FieldValueInt("DistCodeDetailTypeID");
                                        poBillingEquipmentBaseCycleCharge.BaseFromDate = rsLeaseInfo.NZFieldValueDateTime("BaseFromDate");
                                        poBillingEquipmentBaseCycleCharge.BaseToDate = rsLeaseInfo.NZFieldValueDateTime("BaseToDate");
                                        poBillingEquipmentBaseCycleCharge.Quantity = rsLeaseInfo.FieldValueDouble("Quantity");
                                        poBillingEquipmentBaseCycleCharge.UnitBaseAmount = -(rsLeaseInfo.FieldValueCurrency("UnitBaseAmount"));
                                        poBillingEquipmentBaseCycleCharge.BaseAmount = -(rsLeaseInfo.FieldValueCurrency("BaseAmount"));
                                        poBillingEquipmentBaseCycleCharge.NonAdjustedBaseAmount = -(rsLeaseInfo.FieldValueCurrency("NonAdjustedBaseAmount"));
                                        poBillingEquipmentBaseCycleCharge.Bill = rsLeaseInfo.FieldValueBool("Bill");
                                        poBillingEquipmentBaseCycleCharge.LeaseAmount = -(rsLeaseInfo.FieldValueCurrency("LeaseAmount"));
                                        poBillingEquipmentBaseCycleCharge.NonAdjustedLeaseAmount = -(rsLeaseInfo.FieldValueCurrency("NonAdjustedLeaseAmount"));
                                        poBillingEquipmentBaseCycleCharge.InterestAmount = -(rsLeaseInfo.FieldValueCurrency("InterestAmount"));
                                        poBillingEquipmentBaseCycleCharge.PrincipalAmount = -(rsLeaseInfo.FieldValueCurrency("PrincipalAmount"));
                                        poBillingEquipmentBaseCycleCharge.BaseRatePeriod = rsLeaseInfo.NZFieldValueInt("BaseRatePeriod");
                                        poBillingEquipmentBaseCycleCharge.BaseRatePeriodType = (CoSCContract.enumBaseRatePeriodType) rsLeaseInfo.FieldValueInt("BaseRatePeriodType");
                                        poBillingEquipmentBaseCycleCharge.NonAdjustedBaseFromDate = rsLeaseInfo.NZFieldValueDateTime("NonAdjustedBaseFromDate");
                                        poBillingEquipmentBaseCycleCharge.NonAdjustedBaseToDate = rsLeaseInfo.NZFieldValueDateTime("NonAdjustedBaseToDate");
                                        poBillingEquipmentBaseCycleCharge.BaseBillingStartDate = rsLeaseInfo.NZFieldValueDateTime("BaseBillingStartDate");
                                        poBillingEquipment.BaseCycleCharges.Add(poBillingEquipmentBaseCycleCharge);
                                        poBillingEquipmentBaseCycleCharge = null;
                                        rsLeaseInfo.MoveNext();
                                    } while (rsLeaseInfo.HasMoreRecords());
                                }
                                Connection.CloseResults(rsLeaseInfo);
                                
                                //
                                //SCBillingEquipmentMiscCharges
                                sq.Reset();
                                // Equipment misc charges reuse the contract misc-charge class but
                                // fill ContractDetailMiscChargeID instead of ContractMiscChargeID.
                                sq.Append("SELECT * FROM SCBillingEquipmentMiscCharges ");
                                sq.Append(" WHERE BillingEquipmentID = [@BillingEquipmentID]");
                                sq.addInt("@BillingEquipmentID", rsDetails.FieldValueInt("BillingEquipmentID"));
                                if (Connection.ExecuteSQLStringWithRs(sq, out rsLeaseInfo))
                                {
                                    do
                                    {
                                        CoSCBillingContractMiscCharge poMiscE;
                                        poMiscE = new CoSCBillingContractMiscCharge();
                                        
                                        poMiscE.ContractDetailMiscChargeID = rsLeaseInfo.NZFieldValueInt("ContractDetailMiscChargeID");
                                        poMiscE.BaseFromDate = rsLeaseInfo.NZFieldValueDateTime("BaseFromDate");
                                        poMiscE.BaseToDate = rsLeaseInfo.NZFieldValueDateTime("BaseToDate");
                                        poMiscE.OverageFromDate = rsLeaseInfo.NZFieldValueDateTime("OverageFromDate");
                                        poMiscE.OverageToDate = rsLeaseInfo.NZFieldValueDateTime("OverageToDate");
                                        poMiscE.ChargeCodeID = rsLeaseInfo.NZFieldValueInt("MiscChargeCodeID");
                                        poMiscE.Description = rsLeaseInfo.NZFieldValueString("Description");
                                        poMiscE.Quantity = -(rsLeaseInfo.NZFieldValueDouble("Quantity"));
                                        poMiscE.Rate = rsLeaseInfo.NZFieldValueDouble("Rate");
                                        poMiscE.BranchID = rsLeaseInfo.NZFieldValueInt("BranchID");
                                        poMiscE.BillWithID = (MiscChargeBillWiths) rsLeaseInfo.NZFieldValueInt("BillWithID");
                                        poMiscE.BillFrequencyID = (MiscChargeBillFrequencies) rsLeaseInfo.NZFieldValueInt("BillFrequencyID");
                                        poMiscE.GLID = rsLeaseInfo.NZFieldValueInt("GLID");
                                        poMiscE.DeptID = rsLeaseInfo.NZFieldValueInt("DeptID");
                                        poMiscE.BranchID = rsLeaseInfo.NZFieldValueInt("BranchID");
                                        poMiscE.DivisionID = rsLeaseInfo.NZFieldValueInt("DivisionID");
                                        poMiscE.BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupIDOrThrow(poMiscE.BranchID, poMiscE.DivisionID, "SCBillingEquipmentMiscCharges");
                                        poMiscE.LocationID = rsLeaseInfo.NZFieldValueInt("LocationID");
                                        poMiscE.Address = rsLeaseInfo.FieldValueString("Address");
                                        poMiscE.City = rsLeaseInfo.FieldValueString("City");
                                        poMiscE.State = rsLeaseInfo.FieldValueString("State");
                                        poMiscE.Zip = rsLeaseInfo.FieldValueString("Zip");
                                        poMiscE.County = rsLeaseInfo.FieldValueString("County");
                                        poMiscE.Country = rsLeaseInfo.FieldValueString("Country");
                                        poMiscE.TaxCodeID = rsLeaseInfo.NZFieldValueInt("TaxCodeID");
                                        poMiscE.TaxExemptCodeID = rsLeaseInfo.NZFieldValueInt("TaxExemptCodeID");
                                        poMiscE.Taxable = rsLeaseInfo.NZFieldValueBool("Taxable");
                                        poMiscE.TaxFlagID = rsLeaseInfo.NZFieldValueInt("TaxFlagID");
                                        poMiscE.TaxFlag = rsLeaseInfo.NZFieldValueInt("TaxFlag");
                                        poMiscE.Method = rsLeaseInfo.FieldValueInt("Method");
                                        poMiscE.PercentMinimumAmountIsSet = !rsLeaseInfo.FieldValueIsNull("PercentMinimumAmount");
                                        poMiscE.PercentMinimumAmount = rsLeaseInfo.NZFieldValueCurrency("PercentMinimumAmount");
                                        poMiscE.PercentMaximumAmountIsSet = !rsLeaseInfo.FieldValueIsNull("PercentMaximumAmount");
                                        poMiscE.PercentMaximumAmount = rsLeaseInfo.NZFieldValueCurrency("PercentMaximumAmount");
                                        poMiscE.Amount = -(rsLeaseInfo.FieldValueCurrency("Amount"));

                                        //
                                        //SCBillingEquipmentMiscChargeCycleCharges
                                        sq.Reset();
                                        // Deepest level: cycle charges of one equipment misc
                                        // charge, read into rsCycleCharges while the three outer
                                        // results stay open.
                                        sq.Append("SELECT * FROM SCBillingEquipmentMiscChargeCycleCharges ");
                                        sq.Append(" WHERE BillingEquipmentMiscChargeID = [@BillingEquipmentMiscChargeID]");
                                        sq.Append(" ORDER BY BillingEquipmentMiscChargeCycleChargeID ");
                                        sq.addInt("@BillingEquipmentMiscChargeID", rsLeaseInfo.FieldValueInt("BillingEquipmentMiscChargeID"));
                                        if (Connection.ExecuteSQLStringWithRs(sq, out rsCycleCharges))
                                        {
                                            do
                                            {
                                                CoSCBillingContractMiscChargeCycleCharge poMiscCCE;
                                                poMiscCCE = new CoSCBillingContractMiscChargeCycleCharge();

                                                poMiscCCE.CycleChargeDetailID = rsCycleCharges.FieldValueInt("CycleChargeDetailID");
                                                poMiscCCE.Quantity = -(rsCycleCharges.FieldValueDouble("Quantity"));
                                                poMiscCCE.Rate = rsCycleCharges.FieldValueDouble("Rate");
                                                poMiscCCE.Amount = -(rsCycleCharges.FieldValueCurrency("Amount"));
                                                poMiscCCE.NonAdjustedAmount = -(rsCycleCharges.FieldValueCurrency("NonAdjustedAmount"));
                                                poMiscCCE.FromDate = rsCycleCharges.FieldValueDateTime("FromDate");
                                                poMiscCCE.ToDate = rsCycleCharges.FieldValueDateTime("ToDate");
                                                poMiscCCE.BillWithID = (MiscChargeBillWiths) rsCycleCharges.FieldValueInt("BillWithID");
                                                poMiscE.CycleCharges.Add(poMiscCCE);
                                                poMiscCCE = null;
                                                rsCycleCharges.MoveNext();
                                            } while (rsCycleCharges.HasMoreRecords());
                                        }
                                        Connection.CloseResults(rsCycleCharges);
                                        
                                        poBillingEquipment.MiscCharges.Add(poMiscE);
                                        poMiscE = null;
                                        rsLeaseInfo.MoveNext();
                                    } while (rsLeaseInfo.HasMoreRecords());
                                }
                                Connection.CloseResults(rsLeaseInfo);

                                poBillingContract.Equipments.Add(poBillingEquipment);
                                poBillingEquipment = null;
                                rsDetails.MoveNext();
                            } while (rsDetails.HasMoreRecords());
                        }
                        Connection.CloseResults(rsDetails);


                        sq.Reset();
                        // Overage minimums are keyed by invoice, contract detail and contract;
                        // when a row exists a CoSCBillingContractOverageMinimums is loaded and its
                        // distributions, details and meter groups follow. With no row,
                        // BilledContractOverageMinimums is not assigned for this contract.
                        sq.Append("SELECT * FROM SCBillingContractOverageMinimums ");
                        sq.Append(" WHERE InvoiceID = [@InvoiceID]");
                        sq.Append(" AND ContractDetailID = [@ContractDetailID]");
                        sq.Append("AND ContractID = [@ContractID]");
                        sq.addInt("@InvoiceID", lInvoiceID);
                        sq.addInt("@ContractDetailID", rs.FieldValueInt("ContractDetailID"));
                        sq.addInt("@ContractID", rs.FieldValueInt("ContractID"));
                        poMins = null;

                        if (Connection.ExecuteSQLStringWithRs(sq, out rsDetails))
                        {

                            poMins = new CoSCBillingContractOverageMinimums();
                            // Load reads the header from rsDetails itself; no negation is applied
                            // in this method to overage-minimum data.
                            poMins.Load(rsDetails);
                            
                            //Add distributions
                            sq.Reset();
                            sq.Append("SELECT * FROM SCBillingContractOverageMinimumDistributions ");
                            sq.Append(" WHERE InvoiceID = [@InvoiceID]");
                            sq.Append(" AND ContractDetailID = [@ContractDetailID]");
                            sq.Append("AND ContractID = [@ContractID]");
                            sq.addInt("@InvoiceID", lInvoiceID);
                            sq.addInt("@ContractDetailID", rs.FieldValueInt("ContractDetailID"));
                            sq.addInt("@ContractID", rs.FieldValueInt("ContractID"));

                            // The distribution, detail and meter group queries reuse rsLease,
                            // closing it inside each branch before the next query.
                            if (Connection.ExecuteSQLStringWithRs(sq, out rsLease))
                            {
                                do
                                {
                                    CoSCBillingContractOverageMinimumDistributions poMinDist;
                                    poMinDist = new CoSCBillingContractOverageMinimumDistributions();
                                    poMinDist.Load(rsLease);
                                    poMins.OverageMinimumDistributions.Add(poMinDist);
                                    rsLease.MoveNext();
                                } while (rsLease.HasMoreRecords());
                                Connection.CloseResults(rsLease);
                            }

                            //add Details
                            sq.Reset();
                            sq.Append("SELECT InvoiceID, ContractID, DetailID, ContractDetailID, Amount FROM SCBillingContractOverageMinimumDetails ");
                            sq.Append(" WHERE InvoiceID = [@InvoiceID]");
                            sq.Append(" AND ContractDetailID = [@ContractDetailID]");
                            sq.Append("AND ContractID = [@ContractID]");
                            sq.addInt("@InvoiceID", lInvoiceID);
                            sq.addInt("@ContractDetailID", rs.FieldValueInt("ContractDetailID"));
                            sq.addInt("@ContractID", rs.FieldValueInt("ContractID"));
                            if (Connection.ExecuteSQLStringWithRs(sq, out rsLease))
                            {
                                do
                                {
                                    CoSCBillingContractOverageMinimumDetails poMinDetails;
                                    poMinDetails = new CoSCBillingContractOverageMinimumDetails();
                                    poMinDetails.Load(rsLease);
                                    poMins.OverageMinimumBillingDetails.Add(poMinDetails);
                                    rsLease.MoveNext();
                                } while (rsLease.HasMoreRecords());
                                Connection.CloseResults(rsLease);
                            }

                            //add MeterGroups
                            sq.Reset();
                            sq.Append("SELECT InvoiceID, ContractID, DetailID, ContractDetailID, MeterGroupID FROM SCBillingContractOverageMinimumMeterGroups ");
                            sq.Append(" WHERE InvoiceID = [@InvoiceID]");
                            sq.Append(" AND ContractDetailID = [@ContractDetailID]");
                            sq.Append("AND ContractID = [@ContractID]");
                            sq.addInt("@InvoiceID", lInvoiceID);
                            sq.addInt("@ContractDetailID", rs.FieldValueInt("ContractDetailID"));
                            sq.addInt("@ContractID", rs.FieldValueInt("ContractID"));
                            if (Connection.ExecuteSQLStringWithRs(sq, out rsLease))
                            {
                                do
                                {
                                    CoSCBillingContractOverageMinimumMeterGroups poGroup;
                                    poGroup = new CoSCBillingContractOverageMinimumMeterGroups();
                                    poGroup.Load(rsLease);

                                    // A meter group is attached to every loaded detail with the
                                    // same DetailID; a group whose DetailID matches no detail is
                                    // read but not kept.
                                    foreach (CoSCBillingContractOverageMinimumDetails det in poMins.OverageMinimumBillingDetails)
                                    {
                                        if (det.DetailID == poGroup.DetailID)
                                        {
                                            det.OverageMinimumBillingMeterGroups.Add(poGroup);
                                        }
                                    }

                                    rsLease.MoveNext();
                                } while (rsLease.HasMoreRecords());
                                Connection.CloseResults(rsLease);
                            }

                            // Assigned only after distributions, details and meter groups are
                            // attached.
                            poBillingContract.BilledContractOverageMinimums = poMins;

                        }
                        Connection.CloseResults(rsDetails);

                        poSCOrigBilling.Contracts.Add(poBillingContract);
                        poBillingContract = null;
                        rs.MoveNext();
                    } while (rs.HasMoreRecords());
                }
                Connection.CloseResults(rs);
            }
            else
            {
                // Invoice not found or not joined to SCBillings: nothing is voided and 0 is
                // returned.
                poSCOrigBilling = null;
                Connection.CloseResults(rs);
                return lngVoidID;
            }

            //Mark it as void
            poSCOrigBilling.IsVoid = true;

            //Do the void
            lngVoidID = PostVoidBilling(poSCOrigBilling, bReset, lInvoiceID, oAccruals, sVoidNotes, sVoidRemarks);

            // Lease clean-up runs only when the guard at the top matched this invoice; it follows
            // the posted void and has no transaction of its own here.
            SQLStatement ssAmort = null;
            if (lLeaseID != 0)
            {
                ssAmort = new SQLStatement();
                ssAmort.Reset("SCLeaseAmortizations");
                // Clears InvoiceID on the amortization row so it no longer counts as invoiced.
                ssAmort.addZNInt("InvoiceID", 0);
                ssAmort.Where.Append("LeaseAmortizationID = [@LeaseAmortID]");
                ssAmort.Where.addInt("@LeaseAmortID", lLeaseID);
                Connection.ExecuteStatement(ssAmort, SQLStatement.StatementType.stUpdate, false);
                // Remove the lease lock.
                sq.Reset();
                // Counts the link's rows that still carry an invoice; when this was the only
                // invoiced row the count is 0 and Locked is set to false.
                sq.Append("SELECT COUNT(LeaseAmortizationID) [RemainingInvoices] FROM SCLeaseAmortizations WHERE LinkID = [@LeaseID] AND InvoiceID IS NOT NULL");
                sq.addInt("@LeaseID", llinkLeaseAmortID);
                if (Connection.ExecuteSQLStringWithRs(sq, out rsLeaseInfo))
                {
                    if (rsLeaseInfo.FieldValueInt("RemainingInvoices") <= 0)
                    {
                        ssAmort.Reset("SCLeaseAmortizations");
                        ssAmort.addBool("Locked", false);
                        ssAmort.Where.Append("ContractLeaseID = [@LeaseID]");
                        ssAmort.Where.addInt("@LeaseID", llinkLeaseAmortID);
                        Connection.ExecuteStatement(ssAmort, SQLStatement.StatementType.stUpdate, false);
                    }
                }
                Connection.CloseResults(rsLeaseInfo);
                ssAmort = null;
            }


            if (poSCOrigBilling.TaxDetails != null)
            {
                poSCOrigBilling.TaxDetails.Clear();
            }
            poSCOrigBilling.TaxDetails = null;
            poSCOrigBilling = null;
            
            sq = null;

            // Returns the ID produced by PostVoidBilling.
            return lngVoidID;
        }

        /// <summary>
        /// Returns the bill code for an equipment on a contract, preferring the contract detail's
        /// own BillCodeID when it is above zero and otherwise the contract's. Detail 0 with
        /// contract 12 gives 12; detail 7 with contract 12 gives 7. BSABillForServices comes back
        /// through the ref argument; with no matching row the result is 0 and the flag is left as
        /// passed. When several detail rows match, the first returned row is used.
        /// </summary>
        public int GetBillcodeIDForEquipmentOnContract(int lngContractID, int lngEquipmentID, ref bool bBSABillForServices)
        {
            int functionReturnValue = 0;
            SQLString sq = null;
            Results rs = null;

            sq = new SQLString();

            sq.Append("SELECT ");
            sq.Append("   cd.BillCodeID [cdBillCodeID], ");
            sq.Append("   c.BillCodeID, ");
            sq.Append("   c.BSABillForServices ");
            sq.Append("FROM SCContracts c ");
            sq.Append("   INNER JOIN SCContractDetails cd ON c.ContractID = cd.ContractID ");
            sq.Append("WHERE c.ContractID = [@ContractID] ");
            sq.Append("AND cd.EquipmentID = [@EquipmentID]");
            sq.addInt("@ContractID", lngContractID);
            sq.addInt("@EquipmentID", lngEquipmentID);

            if (Connection.ExecuteSQLStringWithRs(sq, out rs))
            {
                bBSABillForServices = rs.FieldValueBool("BSABillForServices");
                functionReturnValue = rs.NZFieldValueInt("cdBillCodeID") > 0
                                          ? rs.NZFieldValueInt("cdBillCodeID")
                                          : rs.FieldValueInt("BillCodeID");
            }
            Connection.CloseResults(rs);

            sq = null;

            return functionReturnValue;
        }

        /// <summary>
        /// Same lookup, discarding the BSABillForServices flag.
        /// </summary>
        public int GetBillcodeIDForEquipmentOnContract(int lngContractID, int lngEquipmentID)
        {
            bool bTemp = false;
            return GetBillcodeIDForEquipmentOnContract(lngContractID, lngEquipmentID, ref bTemp);
        }

        /// <summary>
        /// Runs SC_BillingCalcFinalAfterTaxCalculations_Batch for one billing inside a named
        /// transaction; CalcTaxesOnBilling calls it after saving each recalculated billing, and any
        /// failure rolls back in the finally block and propagates.
        /// </summary>
        public void CalcFinalAfterTaxCalculations(int iBillingID, DateTime dTransDate)
        {
            bool bInTrans = false;

            try
            {
                Command cmd = null;

                Connection.BeginTrans("CoSC.CalcFinalAfterTaxCalculations", ref bInTrans);

                cmd = new Command();
                cmd.SetProcedure("SC_BillingCalcFinalAfterTaxCalculations_Batch", 3);
                cmd.AddInt("@vi_BillingID", iBillingID);
                cmd.AddString("@vs_UserID", Environment.Common.AppUserName, 8);
                cmd.AddDateTime("@vd_TransDate", dTransDate);
                Connection.ExecuteCommand(cmd);
                cmd = null;
                Connection.CommitTrans("CoSC.CalcFinalAfterTaxCalculations", ref bInTrans);

            }
            finally
            {
                if (bInTrans)
                {
                    Connection.RollbackTrans("CoSC.CalcFinalAfterTaxCalculations", bInTrans);
                }
            }
        }

        /// <summary>
        /// Throws an InformationalException when SCQBillings has no rows at all, checked with a TOP
        /// 1 read; status and filters are not looked at, so any queued row satisfies it.
        /// </summary>
        public void ValidateSCQBillings()
        {
            bool bExitSub = false;
            Results rs = null;
            SQLString sq = new SQLString();
            sq.Append("SELECT TOP 1 BillingID FROM SCQBillings ");
            if (!Connection.ExecuteSQLStringWithRs(sq, out rs))
            {
                bExitSub = true;
            }
            Connection.CloseResults(rs);
            sq = null;

            if (bExitSub)
            {
                throw new InformationalException("Current billing queue is empty.  Use new billing list function before posting billings.");
            }
        }

        /// <summary>
        /// Turns a query's RecordID column into StepRecords that drive the progress loops:
        /// StepValue is the step index and StepStartDisplayValue the display position of that
        /// step's first record. The counter moves only when iStepSize already equals the step size,
        /// so the first step holds one more record than later ones: with size 3, records 1-4 get
        /// step 0 (display 0), 5-7 step 1 (display 3) and 8-10 step 2 (display 6). An empty result
        /// gives an empty list.
        /// </summary>
        public List<StepRecord> GetProgressIndicatorRecordsFromQuery(SQLString sq, int iSizeOfProgressStep)
        {
            List<StepRecord> colRecords = new List<StepRecord>();

            Results rs = null;

            int iStepCount = 0;
            int iStepSize = 0;
            int iCurrentProgressValue = 0;
            int iStartDisplayValue = 0;
            //
            // Add the contracts in this batch
            //
            if (Connection.ExecuteSQLStringWithRs(sq, out rs))
            {
                while (rs.HasMoreRecords())
                {
                    iStepCount = iStepCount + 1;
                    // Fields are set on default(StepRecord), which works because StepRecord is a
                    // value type; each Add stores a copy.
                    StepRecord ProgressRecord = default(StepRecord);

                    ProgressRecord.ID = rs.FieldValueInt("RecordID");
                    ProgressRecord.StepValue = iCurrentProgressValue;
                    ProgressRecord.StepStartDisplayValue = iStartDisplayValue;
                    colRecords.Add(ProgressRecord);

                    if (iStepSize == iSizeOfProgressStep)
                    {
                        iStepSize = 1;
                        iCurrentProgressValue = iCurrentProgressValue + 1;
                        iStartDisplayValue = iStartDisplayValue + iSizeOfProgressStep;
                    }
                    else
                    {
                        iStepSize = iStepSize + 1;
                    }

                    rs.MoveNext();
                }
            }
            Connection.CloseResults(rs);
            return colRecords;
        }

        public List<StepRecord> GetProgressIndicatorRecordsForPostQBillingsToBillings(string strSQLFrom, string strWhere, int iSizeOfProgressStep)
        {
            SQLString sq = new SQLString();

            //
            // Form the contract list SQL
            //
            sq.Append("SELECT DISTINCT q.BillingID [RecordID] ");
            sq.Append(strSQLFrom);
            //
            // Exclude proposals from posting to billing and add an extra check for Receivable
            //
            sq.Append(" [@Where] ");
            sq.Append(" AND qc.Status = 'R' AND qc.ContractStatusID <> [@ProposalStatus] ");
            // strWhere is inserted as prepared text, so it becomes part of the SQL as written.
            sq.addPreparedString("@Where", strWhere);
            sq.addInt("@ProposalStatus", 3);


            return GetProgressIndicatorRecordsFromQuery(sq, iSizeOfProgressStep);
        }



        /// <summary>
        /// Same query shape as the billing version but keeps only rows whose contract status equals
        /// the proposal status, so for the same FROM and WHERE the two lists do not overlap.
        /// </summary>
        public List<StepRecord> GetProgressIndicatorRecordsForPostQBillingsToProposals(string strSQLFrom, string strWhere, int iSizeOfProgressStep)
        {
            SQLString sq = new SQLString();

            //
            // Form the contract list SQL
            //
            sq.Append("SELECT DISTINCT q.BillingID [RecordID] ");
            sq.Append(strSQLFrom);
            sq.Append(" [@Where] ");
            sq.Append(" AND qc.Status = 'R' AND qc.ContractStatusID = [@ProposalStatus] ");
            sq.addPreparedString("@Where", strWhere);
            sq.addInt("@ProposalStatus", 3);


            return GetProgressIndicatorRecordsFromQuery(sq, iSizeOfProgressStep);
        }


        /// <summary>
        /// Selects billings with qc.Status 'V' for MoveValidatedToReady; there is no proposal
        /// filter here.
        /// </summary>
        public List<StepRecord> GetProgressIndicatorRecordsForMoveValidatedToReady(string strSQLFrom, string strWhere, int iSizeOfProgressStep)
        {
            SQLString sq = new SQLString();

            //
            // Form the contract list SQL
            //
            sq.Append("SELECT DISTINCT q.BillingID [RecordID] ");
            sq.Append(strSQLFrom);
            sq.Append(" [@Where] ");
            sq.Append(" AND qc.Status = 'V' ");
            sq.addPreparedString("@Where", strWhere);
       
            return GetProgressIndicatorRecordsFromQuery(sq, iSizeOfProgressStep);
        }

        /// <summary>
        /// With IDNull the list covers queued billings whose qc.Status is null or not 'R'. With a
        /// specific billing meter the query is skipped and one default StepRecord (ID 0, step 0) is
        /// returned, so the workers run their procedures once with the ID list "0," and the meter
        /// ID alongside it.
        /// </summary>
        public List<StepRecord> GetProgressIndicatorRecordsForRefreshMeterReadingsAndValidate(int iBillingMeterID, string strSQLFrom, string strWhere, int iSizeOfProgressStep)
        {
            SQLString sq = new SQLString();

            if (iBillingMeterID == IDNull)
            {
                //
                // The caller intends to not specify a specific meter but rather any reading that needs to be refreshed
                //
                sq.Append("SELECT DISTINCT q.BillingID [RecordID] ");
                sq.Append(strSQLFrom);
                sq.Append(" [@Where] ");
                sq.Append(" AND (qc.Status IS NULL OR qc.Status <> 'R') ");
                sq.addPreparedString("@Where", strWhere);

                return GetProgressIndicatorRecordsFromQuery(sq, iSizeOfProgressStep);
            }
            else
            {
                //
                // Since we are not using a query to get our records, we will fake it by making one empty record.
                //
                List<StepRecord> colRecords = new List<StepRecord>();
                colRecords.Add(default(StepRecord));

                return colRecords;
            }
        }

        public List<StepRecord> GetProgressIndicatorRecordsAcknowledgeMessages(string strSQLFrom, string strWhere, int iSizeOfProgressStep)
        {
            SQLString sq = new SQLString();

            //
            // Form the contract list SQL
            //
            sq.Append("SELECT DISTINCT qc.BillingContractID [RecordID] ");
            sq.Append(strSQLFrom);
            sq.Append(" [@Where] ");
            sq.Append(" AND qc.MessageAcknowledgeFlag = 2 ");
            sq.addPreparedString("@Where", strWhere);

            return GetProgressIndicatorRecordsFromQuery(sq, iSizeOfProgressStep);
        }

        /// <summary>
        /// Contract-level IDs with qc.Status 'W', fed to the override-warnings worker.
        /// </summary>
        public List<StepRecord> GetProgressIndicatorRecordsOverrideWarnings(string strSQLFrom, string strWhere, int iSizeOfProgressStep)
        {
            SQLString sq = new SQLString();

            //
            // Form the contract list SQL
            //
            sq.Append("SELECT DISTINCT qc.BillingContractID [RecordID] ");
            sq.Append(strSQLFrom);
            sq.Append(" [@Where] ");
            sq.Append(" AND qc.Status = 'W' ");
            sq.addPreparedString("@Where", strWhere);

            return GetProgressIndicatorRecordsFromQuery(sq, iSizeOfProgressStep);
        }

        /// <summary>
        /// Contract-level IDs whose qc.Status is null or not 'R', fed to the remove-overages
        /// worker; the filter matches the refresh one but returns BillingContractID instead of
        /// BillingID.
        /// </summary>
        public List<StepRecord> GetProgressIndicatorRecordsRemoveOverages(string strSQLFrom, string strWhere, int iSizeOfProgressStep)
        {
            SQLString sq = new SQLString();

            //
            // Form the contract list SQL
            //
            sq.Append("SELECT DISTINCT qc.BillingContractID [RecordID] ");
            sq.Append(strSQLFrom);
            sq.Append(" [@Where] ");
            sq.Append(" AND (qc.Status IS NULL OR qc.Status <> 'R') ");
            sq.addPreparedString("@Where", strWhere);

            return GetProgressIndicatorRecordsFromQuery(sq, iSizeOfProgressStep);
        }

        /// <summary>
        /// Overload for callers that have FROM and WHERE text: the record list is built inside and
        /// no progress is shown.
        /// </summary>
        public void MoveValidatedToReady(string strSQLFrom, string strWhere, DateTime dtBillingDate)
        {
            MoveValidatedToReady(strSQLFrom, strWhere, dtBillingDate, null, null);
        }

        /// <summary>
        /// Overload for callers that already hold a record list; empty FROM and WHERE strings are
        /// passed because they are used only when the list is null.
        /// </summary>
        public void MoveValidatedToReady(DateTime dtBillingDate, List<StepRecord> oBillingRecords, IProgressIndicator oProgressListener)
        {
            MoveValidatedToReady("", "", dtBillingDate, oBillingRecords, oProgressListener);
        }

        /// <summary>
        /// Recalculates taxes for each listed billing with bFinal false, one billing at a time, and
        /// saves it through SaveForPhase2 with the status "R", reporting progress as it goes.
        /// Errors are reissued with the contract number when CalcTaxesOnBilling had filled it in
        /// before failing.
        /// </summary>
        private void MoveValidatedToReady(string strSQLFrom, string strWhere, DateTime dtBillingDate, List<StepRecord> oBillingRecords, IProgressIndicator oProgressListener)
        {
            string strContractNumber = "";

            try
            {
                
                if (oBillingRecords == null)
                {
                    // Reads its own registry step size; zero or below falls back to 10.
                    int iSizeOfProgressStep = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.REG_SERVER_ONLINE_PATH, "ContractBillingMoveValidatedToReadySizeOfProgressStep");
                    if (iSizeOfProgressStep <= 0)
                    {
                        //
                        // Default to 10 objects per step
                        //
                        iSizeOfProgressStep = 10;
                    }

                    oBillingRecords = GetProgressIndicatorRecordsForMoveValidatedToReady(strSQLFrom, strWhere, iSizeOfProgressStep);
                }

                // An empty list, whether built here or supplied, does nothing.
                if (oBillingRecords.Count > 0)
                {
                    int iField = -1;
                    //
                    // Calc taxes on all of the contracts
                    //
                    int iProgressCount = 0;

                    for (int i = 0; i < oBillingRecords.Count; i++)
                    {
                        string strProgressBarAdditionalSteps = "";

                        // The "XofY" text uses the step's starting display position and the total
                        // record count, so every record within one step shows the same X.
                        string strMessageXofY = MessageStringGet(ME_NAME,
                                                                 "XofY",
                                                                 oBillingRecords[i].StepStartDisplayValue.ToString(),
                                                                 oBillingRecords.Count.ToString());

                        if (oProgressListener != null)
                        {
                            // On a step change the progress count goes up by one and the listener
                            // gets the moving message; every record then shows the tax message
                            // with that count.
                            if (iField != oBillingRecords[i].StepValue)
                            {
                                iProgressCount = iProgressCount + 1;
                                strProgressBarAdditionalSteps = MessageStringGet(ME_NAME, "MovingBillingsToTheReadingToInvoiceQueue") + strMessageXofY;
                                oProgressListener.AdvanceStep(strProgressBarAdditionalSteps, iProgressCount);
                            }

                            iField = oBillingRecords[i].StepValue;
                            oProgressListener.AdvanceStep(StringGet(ME_NAME, "CalculatingTaxes") + strMessageXofY, iProgressCount);
                        }

                        // Cleared before each billing so an error names only the contract of the
                        // billing that failed.
                        strContractNumber = "";

                        //
                        // Calc taxes
                        //
                        CalcTaxesOnBilling(dtBillingDate, oBillingRecords[i].ID, "R", ref strContractNumber, false);

                        // Puts back the text built for this record; when the record did not start
                        // a new step that text is empty.
                        if (oProgressListener != null)
                        {
                            //put the bar back to where it was
                            oProgressListener.AdvanceStep(strProgressBarAdditionalSteps, iProgressCount);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // A non-empty contract number is added to the reissued message; otherwise the
                // exception is reissued as it was.
                if (strContractNumber.Length > 0)
                    throw Exceptions.Utils.ReissuedException(ex, " Contract: " + strContractNumber + " ");
                throw Exceptions.Utils.ReissuedException(ex);
            }
        }
        /// <summary>
        /// Loads one queued billing for the second phase and, unless this is a final pass whose tax
        /// engine does not delay calculation, recalculates it: each contract's pricing and
        /// distributions are redone, the minimum billing and tax are computed, the billing is saved
        /// with sQStatus, and the after-tax batch procedure runs. In a final pass where
        /// TaxEngine.EngineCalcDelayed returns false only the load happens. The load fills
        /// sContractNumber so callers can name the contract on error.
        /// </summary>
        private void CalcTaxesOnBilling(DateTime dtBillingDate, int iBillingID, string sQStatus, ref string sContractNumber, bool bFinal)
        {
            CoSCQBilling o4Phase2 = new CoSCQBilling();

            o4Phase2.LoadForPhase2(iBillingID, ref sContractNumber);

            // MoveValidatedToReady passes bFinal false and so always recalculates;
            // PostQBillingsToBillings passes true, so the work is done only for billings whose
            // engine delays calculation.
            if (!bFinal || TaxEngine.EngineCalcDelayed(o4Phase2))
            {
                for (int i = 0; i < o4Phase2.Contracts.Count; i++)
                {
                    //
                    // Recalculation of the pricing model is necessary
                    //
                    SCBillings.SC_CalcBillingForContract_Phase2(o4Phase2.Contracts[i]);

                    // Distributions are rebuilt right after each contract's recalculation, before
                    // the billing-level minimum and tax steps that follow the loop.
                    o4Phase2.PopulateDistributions(o4Phase2.Contracts[i], o4Phase2);
                }

                o4Phase2.TransDate = dtBillingDate;
                // TransDate and FinalTax are set before CalculateMinimumBillingAmount and
                // CalculateTax are called.
                o4Phase2.FinalTax = bFinal;

                o4Phase2.CalculateMinimumBillingAmount();

                o4Phase2.CalculateTax();

                // Saved with the status passed in and the final flag, then the after-tax procedure
                // runs.
                o4Phase2.SaveForPhase2(sQStatus, bFinal);

                // Called through the shared CoConnection.Instance.SC rather than this instance, in
                // its own named transaction after the save.
                CoConnection.Instance.SC.CalcFinalAfterTaxCalculations(iBillingID, dtBillingDate);

            }
            o4Phase2 = null;

        }

        /// <summary>
        /// Runs CalcTaxesOnBilling with status "R" for each record, passing bFinal through, and
        /// shows the tax message once per step; a null or empty list does nothing. Unlike
        /// MoveValidatedToReady it does not add the contract number to errors, so a failure
        /// propagates as thrown.
        /// </summary>
        private void CalcTaxesInReady(DateTime dtBillingDate, List<StepRecord> oBillingRecords, IProgressIndicator oProgressListener, bool bFinal)
        {


            if (oBillingRecords != null && oBillingRecords.Count > 0)
            {
                int iField = -1;


                string strProgressMessage = MessageStringGet(ME_NAME, "CalculatingTaxes");

                for (int i = 0; i < oBillingRecords.Count; i++)
                {
                    if (oProgressListener != null)
                    {
                        // The one-argument AdvanceStep is used here, with no step counter, and
                        // only on a step change.
                        if (iField != oBillingRecords[i].StepValue)
                        {
                            oProgressListener.AdvanceStep(strProgressMessage + " " +
                                MessageStringGet(ME_NAME,
                                                  "XofY",
                                                  oBillingRecords[i].StepStartDisplayValue.ToString(),
                                                  oBillingRecords.Count.ToString()));
                        }
                        iField = oBillingRecords[i].StepValue;
                    }

                    string strContractNumber = "";
                    CalcTaxesOnBilling(dtBillingDate, oBillingRecords[i].ID, "R", ref strContractNumber, bFinal);
                }
            }
        }

        /// <summary>
        /// Calls SC_BillingChangeQueueStatus to move rows matching strWhere from one queue status
        /// to another. Source and status codes are one-character parameters and the WHERE text may
        /// be up to 4000 characters. The catch only drops the command reference and rethrows the
        /// same exception.
        /// </summary>
        public void ChangeQueueStatus(string strQueueSource, string strFromStatus, string strToStatus, string strWhere)
        {
            Command cmd = null;
            try
            {
                cmd = new Command();
                cmd.SetProcedure("SC_BillingChangeQueueStatus", 4);
                cmd.AddString("@vs_QueueSource", strQueueSource, 1);
                cmd.AddString("@vs_FromStatus", strFromStatus, 1);
                cmd.AddString("@vs_ToStatus", strToStatus, 1);
                cmd.AddString("@vs_Where", strWhere, 4000);
                Connection.ExecuteCommand(cmd);
                cmd = null;
            }
            catch (Exception)
            {
                cmd = null;
                throw;
            }
        }

        /// <summary>
        /// Overload for a supplied record list; FROM and WHERE are passed empty because they are
        /// used only when the list is null.
        /// </summary>
        public void RefreshMeters(int lBillingMeterID, List<StepRecord> oBillingRecords, IProgressIndicator oProgressListener)
        {
            RefreshMeters(lBillingMeterID, "", "", oBillingRecords, oProgressListener);
        }

        /// <summary>
        /// Overload that builds the record list from FROM and WHERE and shows no progress.
        /// </summary>
        public void RefreshMeters(int lBillingMeterID, string strFrom, string strWhere)
        {
            RefreshMeters(lBillingMeterID, strFrom, strWhere, null, null);
        }

        /// <summary>
        /// Refreshes meter readings and then validates the listed billings, in one batch per
        /// progress step. IDs are gathered into a comma list with a trailing comma; when a record
        /// starts a new step, the list so far goes to SC_BillingRefreshMeterReadings and then
        /// SC_BillingValidate, and whatever remains after the loop is sent the same way. Records
        /// 101 and 102 in step 0 and 103 in step 1 give the lists "101,102," and then "103,".
        /// </summary>
        private void RefreshMeters(int lBillingMeterID, string strSQLFrom, string strWhere, List<StepRecord> oBillingRecords, IProgressIndicator oProgressListener)
        {
            Command cmd = null;
            try
            {
                //
                // Set up defaults
                //
                if (oBillingRecords == null)
                {
                    //
                    // Unspecified progress indicator records
                    //
                    int iSizeOfProgressStep = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.REG_SERVER_ONLINE_PATH, "ContractBillingRefreshMeterReadingsSizeOfProgressStep");
                    // Zero or below falls back to 10 billings per step.
                    if (iSizeOfProgressStep <= 0)
                    {
                        //
                        // Default to 10 objects per step
                        //
                        iSizeOfProgressStep = 10;
                    }

                    oBillingRecords = GetProgressIndicatorRecordsForRefreshMeterReadingsAndValidate(lBillingMeterID, strSQLFrom, strWhere, iSizeOfProgressStep);
                }

                if (oBillingRecords.Count > 0)
                {
                    //
                    // Loop through each record on the query
                    //
                    int iField = -1;
                    int iProgressCount = 0;
                    string strIDs = "";

                    for (int i = 0; i < oBillingRecords.Count; i++)
                    {
                        // Progress is reported before the previous step's batch runs, so the
                        // message names the step about to be gathered while the database work is
                        // for the one just finished.
                        if (iField != oBillingRecords[i].StepValue)
                        {
                            if (oProgressListener != null)
                            {
                                iProgressCount = iProgressCount + 1;
                                oProgressListener.AdvanceStep(MessageStringGet(ME_NAME, "RefreshingMeterReadingsAndValidating") +
                                    MessageStringGet(ME_NAME,
                                                      "XofY",
                                                      oBillingRecords[i].StepStartDisplayValue.ToString(),
                                                      oBillingRecords.Count.ToString()), iProgressCount);
                            }
                            //
                            // Not on same step, run procs
                            //
                            if (strIDs.Length > 0)
                            {
                                cmd = new Command();
                                cmd.SetProcedure("SC_BillingRefreshMeterReadings", 3);
                                // Each batch list is sent in a 4000-character parameter; batching
                                // by step keeps every list to about one step's worth of IDs.
                                cmd.AddString("@vs_BillingIDs", strIDs, 4000);
                                cmd.AddString("@vs_UserID", Environment.Common.AppUserName, 8);
                                cmd.AddID("@vi_BillingMeterID", lBillingMeterID);
                                Connection.ExecuteCommand(cmd);
                                cmd = null;

                                cmd = new Command();
                                cmd.SetProcedure("SC_BillingValidate", 3);
                                cmd.AddString("@vs_BillingIDs", strIDs, 4000);
                                cmd.AddString("@vs_BillingContractIDs", "", 4000);
                                // Validation follows the refresh for the same list, so it runs on
                                // the refreshed readings; no billing contract IDs are given.
                                cmd.AddInt("@vi_BillingMeterID", lBillingMeterID);
                                Connection.ExecuteCommand(cmd);
                                cmd = null;
                                strIDs = "";
                            }
                        }
                        // The ID is added after any flush, so the record that starts a new step
                        // opens the next batch.
                        strIDs = strIDs + oBillingRecords[i].ID.ToString() + ",";
                        iField = oBillingRecords[i].StepValue;
                    }

                    // Sends the last batch, which the in-loop flush never reaches because that
                    // flush fires only on a step change.
                    if (strIDs.Length > 0)
                    {
                        cmd = new Command();
                        cmd.SetProcedure("SC_BillingRefreshMeterReadings", 3);
                        cmd.AddString("@vs_BillingIDs", strIDs, 4000);
                        cmd.AddString("@vs_UserID", Environment.Common.AppUserName, 8);
                        cmd.AddID("@vi_BillingMeterID", lBillingMeterID);
                        Connection.ExecuteCommand(cmd);
                        cmd = null;

                        cmd = new Command();
                        cmd.SetProcedure("SC_BillingValidate", 3);
                        cmd.AddString("@vs_BillingIDs", strIDs, 4000);
                        cmd.AddString("@vs_BillingContractIDs", "", 4000);
                        cmd.AddInt("@vi_BillingMeterID", lBillingMeterID);
                        Connection.ExecuteCommand(cmd);
                        cmd = null;
                        strIDs = "";
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void ValidateBillingQueue(int lBillingMeterID, List<StepRecord> oBillingRecords, IProgressIndicator oProgressListener)
        {
            ValidateBillingQueue(lBillingMeterID, "", "", oBillingRecords, oProgressListener);

        }

        public void ValidateBillingQueue(int lBillingMeterID, string strSQLFrom, string strWhere)
        {
            ValidateBillingQueue(lBillingMeterID, strSQLFrom, strWhere, null, null);

        }

        /// <summary>
        /// Same batching as RefreshMeters but runs only SC_BillingValidate. It reads the same
        /// registry key as RefreshMeters yet falls back to 50 per step rather than 10 when that
        /// value is zero or below.
        /// </summary>
        private void ValidateBillingQueue(int lBillingMeterID, string strSQLFrom, string strWhere, List<StepRecord> oBillingRecords, IProgressIndicator oProgressListener)
        {

            Command cmd = null;
            try
            {
                //
                // Set up defaults
                //
                if (oBillingRecords == null)
                {
                    //
                    // Unspecified progress indicator records
                    //
                    int iSizeOfProgressStep = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.REG_SERVER_ONLINE_PATH, "ContractBillingRefreshMeterReadingsSizeOfProgressStep");
                    if (iSizeOfProgressStep <= 0)
                    {
                        //
                        // Default to 50 objects per step
                        //
                        iSizeOfProgressStep = 50;
                    }

                    oBillingRecords = GetProgressIndicatorRecordsForRefreshMeterReadingsAndValidate(lBillingMeterID, strSQLFrom, strWhere, iSizeOfProgressStep);
                }

                if (oBillingRecords.Count > 0)
                {
                    //
                    // Loop through each record on the query
                    //
                    int iField = -1;
                    int iProgressCount = 0;
                    string strIDs = "";

                    for (int i = 0; i < oBillingRecords.Count; i++)
                    {
                        if (iField != oBillingRecords[i].StepValue)
                        {
                            if (oProgressListener != null)
                            {
                                iProgressCount = iProgressCount + 1;
                                oProgressListener.AdvanceStep(MessageStringGet(ME_NAME, "ValidatingBillingQueue") +MessageStringGet(ME_NAME,
                                                  "XofY",
                                                  oBillingRecords[i].StepStartDisplayValue.ToString(),
                                                  oBillingRecords.Count.ToString()), iProgressCount);
                            }
                            //
                            // Not on same step, run procs
                            //
                            if (strIDs.Length > 0)
                            {
                                cmd = new Command();
                                cmd.SetProcedure("SC_BillingValidate", 3);
                                cmd.AddString("@vs_BillingIDs", strIDs, 4000);
                                cmd.AddString("@vs_BillingContractIDs", "", 4000);
                                cmd.AddInt("@vi_BillingMeterID", lBillingMeterID);
                                // Runs one validation per finished step, then starts a new list.
                                Connection.ExecuteCommand(cmd);
                                cmd = null;
                                strIDs = "";
                            }
                        }
                        strIDs = strIDs + oBillingRecords[i].ID.ToString() + ",";
                        iField = oBillingRecords[i].StepValue;
                    }

                    if (strIDs.Length > 0)
                    {
                        cmd = new Command();
                        cmd.SetProcedure("SC_BillingValidate", 3);
                        cmd.AddString("@vs_BillingIDs", strIDs, 4000);
                        cmd.AddString("@vs_BillingContractIDs", "", 4000);
                        cmd.AddInt("@vi_BillingMeterID", lBillingMeterID);
                        // Final flush for the IDs gathered after the last step change.
                        Connection.ExecuteCommand(cmd);
                        cmd = null;
                        strIDs = "";
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

        }

        public void AcknowledgeMessagesInBillingQueue(List<StepRecord> oBillingRecords, IProgressIndicator oProgressListener)
        {
            AcknowledgeMessagesInBillingQueue("", "", oBillingRecords, oProgressListener);
        }

        public void AcknowledgeMessagesInBillingQueue(string strSQLFrom, string strWhere)
        {
            AcknowledgeMessagesInBillingQueue(strSQLFrom, strWhere, null, null);
        }

        /// <summary>
        /// Sends billing contract IDs in per-step batches to SC_BillingAcknowledgeMessageInQueue.
        /// Its step size comes from the registry key named for overriding warnings, with 50 as
        /// fallback, so changing that key affects this and OverrideWarningsInBillingQueue alike.
        /// </summary>
        private void AcknowledgeMessagesInBillingQueue(string strSQLFrom, string strWhere, List<StepRecord> oBillingRecords, IProgressIndicator oProgressListener)
        {

            try
            {
                //
                // Set up defaults
                //
                if (oBillingRecords == null)
                {
                    //
                    // Unspecified progress indicator records
                    //
                    int iSizeOfProgressStep = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.REG_SERVER_ONLINE_PATH, "ContractBillingOverrideWarningsSizeOfProgressStep");
                    if (iSizeOfProgressStep <= 0)
                    {
                        //
                        // Default to 50 objects per step
                        //
                        iSizeOfProgressStep = 50;
                    }

                    oBillingRecords = GetProgressIndicatorRecordsAcknowledgeMessages(strSQLFrom, strWhere, iSizeOfProgressStep);
                }

                if (oBillingRecords.Count > 0)
                {
                    //
                    // Loop through each record on the query
                    //
                    int iField = -1;
                    int iProgressCount = 0;
                    string strIDs = "";

                    for (int i = 0; i < oBillingRecords.Count; i++)
                    {
                        if (iField != oBillingRecords[i].StepValue)
                        {
                            if (oProgressListener != null)
                            {
                                iProgressCount = iProgressCount + 1;
                                oProgressListener.AdvanceStep(MessageStringGet(ME_NAME, "AcknowledgeMessages") + MessageStringGet(ME_NAME,
                                                  "XofY",
                                                  oBillingRecords[i].StepStartDisplayValue.ToString(),
                                                  oBillingRecords.Count.ToString()), iProgressCount);
                            }
                            //
                            // Not on same step, run procs
                            //
                            if (strIDs.Length > 0)
                            {
                                // Each batch uses a fresh command that holds only the contract ID
                                // list.
                                Command cmd1 = new Command();

                                cmd1.SetProcedure("SC_BillingAcknowledgeMessageInQueue", 1);
                                cmd1.AddString("@vs_BillingContractIDs", strIDs, 4000);
                                Connection.ExecuteCommand(cmd1);
                                cmd1 = null;
                                strIDs = "";
                            }
                        }
                        strIDs = strIDs + oBillingRecords[i].ID.ToString() + ",";
                        iField = oBillingRecords[i].StepValue;
                    }

                    if (strIDs.Length > 0)
                    {
                        Command cmd = new Command();

                        cmd.SetProcedure("SC_BillingAcknowledgeMessageInQueue", 1);
                        cmd.AddString("@vs_BillingContractIDs", strIDs, 4000);
                        Connection.ExecuteCommand(cmd);
                        cmd = null;
                        strIDs = "";
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void OverrideWarningsInBillingQueue(List<StepRecord> oBillingRecords, IProgressIndicator oProgressListener)
        {
            OverrideWarningsInBillingQueue("", "", oBillingRecords, oProgressListener);
        }

        public void OverrideWarningsInBillingQueue(string strSQLFrom, string strWhere)
        {
            OverrideWarningsInBillingQueue(strSQLFrom, strWhere, null, null);
        }

        /// <summary>
        /// Per-step batches of billing contract IDs with status 'W' go to
        /// SC_BillingOverrideWarningsInQueue, in the same flush-on-step-change pattern as the other
        /// queue workers.
        /// </summary>
        private void OverrideWarningsInBillingQueue(string strSQLFrom, string strWhere, List<StepRecord> oBillingRecords, IProgressIndicator oProgressListener)
        {

            try
            {
                //
                // Set up defaults
                //
                if (oBillingRecords == null)
                {
                    //
                    // Unspecified progress indicator records
                    //
                    int iSizeOfProgressStep = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.REG_SERVER_ONLINE_PATH, "ContractBillingOverrideWarningsSizeOfProgressStep");
                    if (iSizeOfProgressStep <= 0)
                    {
                        //
                        // Default to 50 objects per step
                        //
                        iSizeOfProgressStep = 50;
                    }

                    oBillingRecords = GetProgressIndicatorRecordsOverrideWarnings(strSQLFrom, strWhere, iSizeOfProgressStep);
                }

                if (oBillingRecords.Count > 0)
                {
                    //
                    // Loop through each record on the query
                    //
                    int iField = -1;
                    int iProgressCount = 0;
                    string strIDs = "";

                    for (int i = 0; i < oBillingRecords.Count; i++)
                    {
                        if (iField != oBillingRecords[i].StepValue)
                        {
                            if (oProgressListener != null)
                            {
                                iProgressCount = iProgressCount + 1;
                                oProgressListener.AdvanceStep(MessageStringGet(ME_NAME, "OverridingWarnings") + MessageStringGet(ME_NAME,
                                                  "XofY",
                                                  oBillingRecords[i].StepStartDisplayValue.ToString(),
                                                  oBillingRecords.Count.ToString()), iProgressCount);
                            }
                            //
                            // Not on same step, run procs
                            //
                            if (strIDs.Length > 0)
                            {
                                Command cmd1 = new Command();

                                // Flushes the contracts gathered for the finished step before the
                                // current record is added.
                                cmd1.SetProcedure("SC_BillingOverrideWarningsInQueue", 1);
                                cmd1.AddString("@vs_BillingContractIDs", strIDs, 4000);
                                Connection.ExecuteCommand(cmd1);
                                cmd1 = null;
                                strIDs = "";
                            }
                        }
                        strIDs = strIDs + oBillingRecords[i].ID.ToString() + ",";
                        iField = oBillingRecords[i].StepValue;
                    }

                    if (strIDs.Length > 0)
                    {
                        Command cmd = new Command();

                        cmd.SetProcedure("SC_BillingOverrideWarningsInQueue", 1);
                        cmd.AddString("@vs_BillingContractIDs", strIDs, 4000);
                        Connection.ExecuteCommand(cmd);
                        cmd = null;
                        strIDs = "";
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void RemoveOveragesFromBillingQueue(List<StepRecord> oBillingRecords, IProgressIndicator oProgressListener)
        {
            RemoveOveragesFromBillingQueue("", "", oBillingRecords, oProgressListener);
        }

        public void RemoveOveragesFromBillingQueue(string strSQLFrom, string strWhere)
        {
            RemoveOveragesFromBillingQueue(strSQLFrom, strWhere, null, null);
        }

        /// <summary>
        /// Sends billing contract IDs in per-step batches to SC_BillingRemoveOveragesInQueue; it
        /// has its own registry key for the step size, with 50 as fallback.
        /// </summary>
        private void RemoveOveragesFromBillingQueue(string strSQLFrom, string strWhere, List<StepRecord> oBillingRecords, IProgressIndicator oProgressListener)
        {

            try
            {
                //
                // Set up defaults
                //
                if (oBillingRecords == null)
                {
                    //
                    // Unspecified progress indicator records
                    //
                    int iSizeOfProgressStep = Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.REG_SERVER_ONLINE_PATH, "ContractBillingRemoveOveragesSizeOfProgressStep");
                    if (iSizeOfProgressStep <= 0)
                    {
                        //
                        // Default to 50 objects per step
                        //
                        iSizeOfProgressStep = 50;
                    }

                    oBillingRecords = GetProgressIndicatorRecordsRemoveOverages(strSQLFrom, strWhere, iSizeOfProgressStep);
                }

                if (oBillingRecords.Count > 0)
                {
                    //
                    // Loop through each record on the query
                    //
                    int iField = -1;
                    int iProgressCount = 0;
                    string strIDs = "";

                    for (int i = 0; i < oBillingRecords.Count; i++)
                    {
                        if (iField != oBillingRecords[i].StepValue)
                        {
                            if (oProgressListener != null)
                            {
                                iProgressCount = iProgressCount + 1;
                                oProgressListener.AdvanceStep(MessageStringGet(ME_NAME, "RemovingOverages") + MessageStringGet(ME_NAME,
                                                  "XofY",
                                                  oBillingRecords[i].StepStartDisplayValue.ToString(),
                                                  oBillingRecords.Count.ToString()), iProgressCount);
                            }
                            //
                            // Not on same step, run procs
                            //
                            if (strIDs.Length > 0)
                            {
                                Command cmd1 = new Command();

                                // Same flush as in the other workers: one procedure call per
                                // finished step, then the list restarts empty.
                                cmd1.SetProcedure("SC_BillingRemoveOveragesInQueue", 1);
                                cmd1.AddString("@vs_BillingContractIDs", strIDs, 4000);
                                Connection.ExecuteCommand(cmd1);
                                cmd1 = null;
                                strIDs = "";
                            }
                        }
                        strIDs = strIDs + oBillingRecords[i].ID.ToString() + ",";
                        iField = oBillingRecords[i].StepValue;
                    }

                    if (strIDs.Length > 0)
                    {
                        Command cmd = new Command();
                        cmd.SetProcedure("SC_BillingRemoveOveragesInQueue", 1);
                        cmd.AddString("@vs_BillingContractIDs", strIDs, 4000);
                        Connection.ExecuteCommand(cmd);
                        cmd = null;
                        strIDs = "";
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Checks RETRIEVE on the "SA" key, then passes field, label, include flag and rank to
        /// SCLibrary.
        /// </summary>
        public void UpdateTextMsgFormat(string strField, string strLabel, bool bInclude, string strRank)
        {
            Core.CheckRights("SA", Core.CO_RIGHTS_ENUM.CO_RIGHTS_RETRIEVE);
            SCLibrary.SC_UpdateTextMsgFormat(strField, strLabel, bInclude, strRank);
        }

        /// <summary>
        /// Builds a call's text message body for the customer's time zone code through SCLibrary;
        /// the e-mail and subject variants below take only the call ID.
        /// </summary>
        public string GetTextMsgMessage(int lCallID, int lCustomerTimeZoneCodeID)
        {
            return SCLibrary.SC_GetTextMsgMessage(lCallID, lCustomerTimeZoneCodeID);
        }

        public string GetEmailCallMsgMessage(int lCallID)
        {
            return SCLibrary.SC_GetEmailCallMsgMessage(lCallID);
        }

        public string GetTextMsgSubject(int lCallID)
        {
            return SCLibrary.SC_GetTextMsgSubject(lCallID);
        }

        /// <summary>
        /// Returns the tax code of the work order behind a call and hands back its customer and
        /// bill-to IDs through the ref arguments, CustomerID from the call and BillToID from the
        /// work order. With no matching call the tax code is 0 and both ref values stay as the
        /// caller passed them.
        /// </summary>
        public int GetTaxCodeForCall(int lCallID, ref int lCustomerID, ref int lBillToID)
        {
            int TaxCodeID = 0;
            Results rs = null;
            SQLString sq = null;

            sq = new SQLString();
            sq.Append("SELECT w.TaxCodeID, c.CustomerID, w.BillToID FROM SCWorkOrders w ");
            sq.Append("INNER JOIN SCCalls c ON c.WorkOrderID = w.WorkOrderID ");
            sq.Append("WHERE CallID = [@CallID]");
            sq.addInt("@CallID", lCallID);
            if (Connection.ExecuteSQLStringWithRs(sq, out rs))
            {
                TaxCodeID = rs.NZFieldValueInt("TaxCodeID");
                lCustomerID = rs.FieldValueInt("CustomerID");
                lBillToID = rs.FieldValueInt("BillToID");
            }
            Connection.CloseResults(rs);
            sq = null;
            return TaxCodeID;
        }

        /// <summary>
        /// Moves a call to another work order inside one named transaction. A positive
        /// NewWorkOrderID is used as given; zero or below clones the call's current work order
        /// header under a new unique number and a new ID with status "P", then points the call at
        /// it. Any failure rolls back the clone and the call update together.
        /// </summary>
        public void ChangeWorkOrderID(int CallID, int NewWorkOrderID)
        {
            bool bInTrans = false;
            try
            {
                Results rs = null;
                bool bWOIDExists = false;
                int lngOldWorkOrderID = 0;
                string strWOId = string.Empty;
                string strOld = string.Empty;
                double dTermDiscountRate = 0;
                SQLString sq = null;
                SQLStatement ss = null;

                Core.CheckRights("SCCalls", Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE);

                Connection.BeginTrans("ChangeWorkOrderID", ref bInTrans);

                ss = new SQLStatement();

                if (NewWorkOrderID <= 0)
                {
                    bWOIDExists = true;
                    sq = new SQLString();
                    //
                    // Ensure the work order number is unique
                    //
                    while (bWOIDExists)
                    {
                        // Each pass draws the next number from the registry counter and checks
                        // SCWorkOrders; numbers already taken are skipped, so the loop ends at the
                        // first free one.
                        strWOId = Core.GetRegCounter(0, "Config\\S/C", "SCWorkOrderNumber");

                        sq.Reset();
                        sq.Append("SELECT 1 FROM SCWorkOrders WHERE WorkOrderNumber = [@WorkOrderNumber]");
                        sq.addString("@WorkOrderNumber", strWOId);
                        if (!Connection.ExecuteSQLStringWithRs(sq, out rs))
                        {
                            bWOIDExists = false;
                        }
                        Connection.CloseResults(rs);
                    }


                    sq.Reset();
                    // Finds the call's current work order, whose header is the source of the
                    // clone.
                    sq.Append("SELECT WorkOrderID FROM SCCalls WHERE CallID = [@CallID]");
                    sq.addInt("@CallID", CallID);
                    if (Connection.ExecuteSQLStringWithRs(sq, out rs))
                    {
                        lngOldWorkOrderID = rs.FieldValueInt("WorkOrderID");
                    }
                    Connection.CloseResults(rs);

                    //Retrieve the old work orders info.
                    sq.Reset();
                    sq.Append("SELECT * FROM SCWorkOrders WHERE WorkOrderID = [@WorkOrderID]");
                    sq.addInt("@WorkOrderID", lngOldWorkOrderID);
                    if (Connection.ExecuteSQLStringWithRs(sq, out rs))
                    {
                        dTermDiscountRate = rs.NZFieldValueDouble("TermDiscountRate");
                        //
                        // Create a new (cloned) work order.
                        //
                        NewWorkOrderID = Core.GetCounter("SCWorkOrders", "WorkOrderID");
                        // Header fields are copied; the new row gets status "P" and the current
                        // user as both creator and updator.
                        ss.Reset("SCWorkOrders");
                        ss.addInt("WorkOrderID", NewWorkOrderID);
                        ss.addString("WorkOrderNumber", strWOId);
                        ss.addString("Description", rs.FieldValueString("Description"));
                        ss.addDateTime("TransDate", rs.FieldValueDateTime("TransDate"));
                        ss.addInt("CustomerID", rs.FieldValueInt("CustomerID"));
                        ss.addInt("BillToID", rs.FieldValueInt("BillToID"));
                        ss.addString("Status", "P");
                        ss.addZNInt("TermID", rs.NZFieldValueInt("TermID"));
                        ss.addZNDouble("TermDiscountRate", rs.NZFieldValueDouble("TermDiscountRate"));
                        ss.addString("MailToAttn", rs.FieldValueString("MailToAttn"));
                        ss.addString("MailToName", rs.FieldValueString("MailToName"));
                        ss.addString("MailToAddress", rs.FieldValueString("MailToAddress"));
                        ss.addString("MailToCity", rs.FieldValueString("MailToCity"));
                        ss.addString("MailToState", rs.FieldValueString("MailToState"));
                        ss.addString("MailToZip", rs.FieldValueString("MailToZip"));
                        ss.addString("MailToCountry", rs.FieldValueString("MailToCountry"));
                        ss.addString("ShipToAttn", rs.FieldValueString("ShipToAttn"));
                        ss.addString("ShipToName", rs.FieldValueString("ShipToName"));
                        ss.addString("ShipToAddress", rs.FieldValueString("ShipToAddress"));
                        ss.addString("ShipToCity", rs.FieldValueString("ShipToCity"));
                        ss.addString("ShipToState", rs.FieldValueString("ShipToState"));
                        ss.addString("ShipToZip", rs.FieldValueString("ShipToZip"));
                        ss.addString("ShipToCountry", rs.FieldValueString("ShipToCountry"));
                        ss.addZNInt("TaxCodeID", rs.NZFieldValueInt("TaxCodeID"));
                        ss.addZNInt("BranchID", rs.NZFieldValueInt("BranchID"));
                        ss.addZNInt("ARBranchID", rs.NZFieldValueInt("ARBranchID"));
                        ss.addString("CreatorID", Environment.Common.AppUserName);
                        ss.addString("UpdatorID", Environment.Common.AppUserName);
                        // Inserted inside the transaction, so a failure while updating the call
                        // afterwards removes the clone too.
                        Connection.ExecuteStatement(ss, SQLStatement.StatementType.stInsert, false);
                    }
                    Connection.CloseResults(rs);
                }
                // Runs on both paths, pointing the call at either the given ID or the newly
                // created clone.
                ss.Reset("SCCalls");
                ss.addInt("WorkOrderID", NewWorkOrderID);

                ss.Where.Append("CallID = [@CallID]");
                ss.Where.addInt("@CallID", CallID);
                Connection.ExecuteStatement(ss, SQLStatement.StatementType.stUpdate, false);

                ss = null;
                sq = null;
                Connection.CommitTrans("ChangeWorkOrderID", ref bInTrans);
            }
            finally
            {
                if (bInTrans)
                {
                    Connection.RollbackTrans("ChangeWorkOrderID", bInTrans);
                }
            }
        }

        /// <summary>
        /// Deletes every SCCallTechnicians row for this call and technician without looking at the
        /// Assist flag, so a row with Assist false for the same pair is removed too.
        /// </summary>
        public void RemoveAssistant(int CallID, int TechID)
        {
            Core.CheckRights("SCCalls", Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE);

            SQLStatement ss = null;
            ss = new SQLStatement();
            ss.Reset("SCCallTechnicians");

            ss.Where.Append("CallID = [@CallID] AND TechnicianID = [@TechnicianID]");
            ss.Where.addInt("@CallID", CallID);
            ss.Where.addInt("@TechnicianID", TechID);

            Connection.ExecuteStatement(ss, SQLStatement.StatementType.stDelete, false);
            ss = null;
        }

        /// <summary>
        /// Adds the technician as an assistant (Assist true) unless an assistant row for this call
        /// and technician exists; a row with Assist false does not count, so one technician can end
        /// up with both kinds of row.
        /// </summary>
        public void AddAssistant(int CallID, int TechID)
        {
            Core.CheckRights("SCCalls", Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE);

            bool blnRecordExists = false;

            Results rs = null;
            SQLString sq = null;

            sq = new SQLString();

            sq.Append("SELECT CallID FROM SCCallTechnicians WHERE CallID = [@CallID] AND TechnicianID = [@TechID] AND Assist = 1");
            sq.addInt("@CallID", CallID);
            sq.addInt("@TechID", TechID);
                
            // A returned row means an assistant row already exists; the result is closed straight
            // away and only the flag is kept.
            blnRecordExists = Connection.ExecuteSQLStringWithRs(sq, out rs);

            Connection.CloseResults(rs);
            rs = null;
            sq = null;

            SQLStatement ss = null;
            
            if (!blnRecordExists)
            {
                ss = new SQLStatement();
                ss.Reset("SCCallTechnicians");
                ss.addInt("CallID", CallID);
                ss.addInt("TechnicianID", TechID);
                ss.addBool("Assist", true);
                ss.addString("CreatorID", Environment.Common.AppUserName);
                ss.addString("UpdatorID", Environment.Common.AppUserName);

                Connection.ExecuteStatement(ss, SQLStatement.StatementType.stInsert, false);
                ss = null;
            }
        }
        

        /// <summary>
        /// Applies dispatch changes in one named transaction. For each call in objCalls it may void
        /// the previous dispatch, reassigns the call when the technician changed, replaces its
        /// assistants, may schedule it back to back from a computed start time, and saves its
        /// description; then it posts dispatches for lngDispatchCallID and each assistant and
        /// writes equipment remarks and locations. Call entries are read by "ID", "Undispatch",
        /// "Description" and "EstDuration", equipment entries by "ID", "Remarks", "Location" and
        /// "ContractDetailID".
        /// </summary>
        public void DispatchReassign(List<Dictionary<string, object>> objCalls, 
                                        int lngTechnicianID, 
                                        CoLongs objAssistants, 
                                        int lngDispatchCallID, 
                                        DateTime dtmDispatchDate, 
                                        List<Dictionary<string, object>> objEquipments, 
                                        ScheduleActionType scheduleMode,
                                        int lDispatchedCallDuration)
        {
            string strTmp = string.Empty;
            bool bInTrans = false;
            DateTime dtUiStartDT = DateNull;
            SQLStatement ss = null;
            string strLookupComb = string.Empty;
            CoLongs colUsedIDsForDispatch = new CoLongs();
            int lngOldTechnicianID = 0;

            try
            {
                //Compute the start date/time for next dispatched call
                dtUiStartDT = TimeZones.DBToUI(dtmDispatchDate);
                // Scheduling starts where the dispatched call ends: the dispatch time in UI time
                // plus lDispatchedCallDuration minutes. Dispatch 15:30 plus 120 minutes gives
                // 17:30, whose hour 17 is past 16, so the start moves to 8:00 the next day, or to
                // Monday 8:00 when that next day is a Saturday.
                dtUiStartDT = dtUiStartDT.AddMinutes(lDispatchedCallDuration);
                if (dtUiStartDT.Hour > 16)
                {
                    dtUiStartDT = new DateTime(dtUiStartDT.Year, dtUiStartDT.Month, dtUiStartDT.Day, 8, 0, 0);
                    dtUiStartDT = dtUiStartDT.AddDays(1);
                    if (dtUiStartDT.DayOfWeek == DayOfWeek.Saturday)
                    {
                        dtUiStartDT = dtUiStartDT.AddDays(2);
                    }
                }
                // Converted back to database time before it goes to SCLibrary; the hour checks are
                // done in UI time.
                dtUiStartDT = TimeZones.UIToDB(dtUiStartDT);

                // The rights check comes after the time arithmetic but before any database write.
                Core.CheckRights("SCCalls", Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE);

                // Returns before the transaction, so equipment entries are not applied when there
                // are no calls.
                if (objCalls.Count == 0)
                {
                    return;
                }

                ss = new SQLStatement();

                Connection.BeginTrans("DispatchReassign", ref bInTrans);

                for (int i = 0; i < objCalls.Count; i++)
                {
                    //
                    // Check if the call is already dispatched, if so then Undispatch it.
                    //
                    lngOldTechnicianID = Connection.GetSingleDBValueNZInt("TechnicianID", "SCCalls", "CallID = " + Convert.ToInt32(objCalls[i]["ID"]).ToString());
                    // The old technician is read before any change, so the void and the reassign
                    // decision both use the technician on record.
                    if (Convert.ToString(objCalls[i]["Undispatch"]) == "Yes")
                    {
                        // The two-argument SCLibrary overload is given true here, while the public
                        // VoidDispatch passes only the technician ID.
                        SCLibrary.SC_VoidDispatch(lngOldTechnicianID, true);
                    }

                    //
                    // Reassign the call to the new technician
                    //
                    if (lngTechnicianID != lngOldTechnicianID)
                    {
                        // Passes -1 as the old technician and null dates, so ReassignTechCalls
                        // selects by call ID and moves the call's materials and paperwork to
                        // lngTechnicianID; it begins its own named transaction while this one is
                        // open.
                        ReassignTechCalls(lngTechnicianID, -1, DateNull, DateNull, Convert.ToInt32(objCalls[i]["ID"]), Convert.ToString(objCalls[i]["Description"]));
                    }

                    //
                    // Delete all assistants for the call
                    //
                    ss.Reset("SCCallTechnicians");
                    // Assistant rows are removed and then re-added from objAssistants, so the call
                    // ends with exactly the listed assistants.
                    ss.Where.Append("CallID = [@CallID] AND Assist = 1");
                    ss.Where.addInt("@CallID", Convert.ToInt32(objCalls[i]["ID"]));
                    Connection.ExecuteStatement(ss, SQLStatement.StatementType.stDelete, false);

                    if (objAssistants != null)
                    {
                        for (int j = 0; j < objAssistants.Count; j++)
                        {
                            AddAssistant(Convert.ToInt32(objCalls[i]["ID"]), objAssistants[j]);
                        }
                    }

                    //
                    // Do Not Schedule the dispatched call
                    //
                    if ((lngDispatchCallID > 0 && lngDispatchCallID != Convert.ToDouble(objCalls[i]["ID"])) || scheduleMode != ScheduleActionType.Unspecified)
                    {
                        // A call is scheduled when a dispatched call is given and this is a
                        // different call, or whenever scheduleMode is not Unspecified; WithReset
                        // passes true to SC_ScheduleCall. With lngDispatchCallID 0 and Unspecified
                        // no call is scheduled, and with 500 and Unspecified call 500 itself is
                        // skipped.
                        SCLibrary.SC_ScheduleCall(Convert.ToInt32(objCalls[i]["ID"]), dtUiStartDT,
                            scheduleMode == ScheduleActionType.WithReset ? true : false);

                        //
                        // Add the scheduled call duration to the new time
                        //
                        dtUiStartDT = dtUiStartDT.AddMinutes(Convert.ToDouble(objCalls[i]["EstDuration"]));

                        //
                        // If past 5pm move to 8am the next day.
                        //
                        if (dtUiStartDT.Hour > 16)
                        {
                            // Same 17:00 rollover as at the top, applied after each call's
                            // duration so the next call starts at 8:00 the following day, or on
                            // Monday when that day is a Saturday.
                            dtUiStartDT = new DateTime(dtUiStartDT.Year, dtUiStartDT.Month, dtUiStartDT.Day, 8, 0, 0);
                            dtUiStartDT = dtUiStartDT.AddDays(1);
                            if (dtUiStartDT.DayOfWeek == DayOfWeek.Saturday)
                            {
                                dtUiStartDT = dtUiStartDT.AddDays(2);
                            }
                        }
                    }
                    // Description is written for every call, scheduled or not; ReassignTechCalls
                    // may already have written it when the technician changed.
                    ss.Reset("SCCalls");
                    ss.addString("Description", objCalls[i]["Description"].ToString());
                    ss.Where.Append("CallID = [@CallID]");
                    ss.Where.addID("@CallID", Convert.ToInt32(objCalls[i]["ID"]));
                    Connection.ExecuteStatement(ss, SQLStatement.StatementType.stUpdate);
                }

                //
                //Post the dispatch to the real technician
                //
                if (lngDispatchCallID > 0)
                {
                    // Posts the dispatch only when SCDispatches has no row for this technician and
                    // call, so a call already dispatched to the technician is not posted again;
                    // assistants get the same check.
                    if (Connection.GetSingleDBValueIsNull("CallID", "SCDispatches", "TechnicianID = "
                                                                                    + lngTechnicianID.ToString()
                                                                                    + " AND CallID = "
                                                                                    + lngDispatchCallID.ToString()))
                    {
                        SCLibrary.SC_PostDispatch(lngTechnicianID, lngDispatchCallID, dtmDispatchDate);
                    }

                    if (objAssistants != null)
                    {
                        for (int i = 0; i < objAssistants.Count; i++)
                        {
                            if (Connection.GetSingleDBValueIsNull("CallID", "SCDispatches", "TechnicianID = "
                                                                                        + objAssistants[i].ToString()
                                                                                        + " AND CallID = "
                                                                                        + lngDispatchCallID.ToString()))
                            {
                                SCLibrary.SC_PostDispatch(objAssistants[i], lngDispatchCallID, dtmDispatchDate);
                            }
                        }
                    }
                }

                //
                // Post Equipment Adjustments (Remarks and Locations)
                //
                for (int i = 0; i < objEquipments.Count; i++)
                {
                    // Remarks are written for every equipment entry; the location goes to the
                    // equipment when its ID is positive, otherwise to the contract detail named by
                    // ContractDetailID.
                    SCLists.SC_UpdateEquipmentRemarks(Convert.ToInt32(objEquipments[i]["ID"]), Convert.ToString(objEquipments[i]["Remarks"]));
                    if (Convert.ToInt32(objEquipments[i]["ID"]) > 0)
                    {
                        SCLists.SC_UpdateEquipmentLocation(Convert.ToInt32(objEquipments[i]["ID"]), Convert.ToString(objEquipments[i]["Location"]));
                    }
                    else
                    {
                        SCLists.SC_UpdateContractDetailLocation(Convert.ToInt32(objEquipments[i]["ContractDetailID"]), Convert.ToString(objEquipments[i]["Location"]));
                    }

                }
                Connection.CommitTrans("DispatchReassign", ref bInTrans);

                ss = null;
            }
            finally
            {
                if (bInTrans)
                {
                    Connection.RollbackTrans("DispatchReassign", bInTrans);
                }
            }
        }

        /// <summary>
        /// Chooses where the bill-to comes from: with a contract ID above zero and the server
        /// setting UseEquipmentBillToVersusContractBillTo at 0, the contract's BillToID is used;
        /// otherwise the equipment's. Contract 15 with the setting at 1 reads SCEquipments. No
        /// matching row returns 0.
        /// </summary>
        public int GetBillToIDForEquipment(int lEquipmentID, int lContractID)
        {
            int lBillToID = 0;
            Results rs = null;
            SQLString sq = null;

            sq = new SQLString();
            if (lContractID > 0 && Core.GetRegValueEZInt(Core.REG_SUBKEY_ENUM.REG_SERVER_ONLINE_PATH, "UseEquipmentBillToVersusContractBillTo") == 0)
            {
                //
                //Check for the Bill To on the Contract first
                sq.Append("SELECT BillToID FROM SCContracts WHERE ContractID = [@ContractID]");
                sq.addInt("@ContractID", lContractID);
                if (Connection.ExecuteSQLStringWithRs(sq, out rs))
                {
                    lBillToID = rs.FieldValueInt("BillToID");
                }
                Connection.CloseResults(rs);
            }
            else
            {
                sq.Append("SELECT BillToID FROM SCEquipments WHERE EquipmentID = [@EquipmentID]");
                sq.addInt("@EquipmentID", lEquipmentID);
                if (Connection.ExecuteSQLStringWithRs(sq, out rs))
                {
                    lBillToID = rs.FieldValueInt("BillToID");
                }
                Connection.CloseResults(rs);
            }
            sq = null;

            return lBillToID;
        }

        /// <summary>
        /// Returns the contract's BranchID when lContractID is above zero, otherwise the
        /// equipment's; there is no registry switch here. The local named lBillToID holds the
        /// branch ID, and no matching row returns 0.
        /// </summary>
        public int GetBranchIDForEquipment(int lEquipmentID, int lContractID)
        {
            int lBillToID = 0;
            Results rs = null;
            SQLString sq = null;

            sq = new SQLString();
            if (lContractID > 0)
            {
                //
                //Check for the Branch on the Contract first
                sq.Append("SELECT BranchID FROM SCContracts WHERE ContractID = [@ContractID]");
                sq.addInt("@ContractID", lContractID);
                if (Connection.ExecuteSQLStringWithRs(sq, out rs))
                {
                    lBillToID = rs.FieldValueInt("BranchID");
                }
                Connection.CloseResults(rs);
            }
            else
            {
                sq.Append("SELECT BranchID FROM SCEquipments WHERE EquipmentID = [@EquipmentID]");
                sq.addInt("@EquipmentID", lEquipmentID);
                if (Connection.ExecuteSQLStringWithRs(sq, out rs))
                {
                    lBillToID = rs.FieldValueInt("BranchID");
                }
                Connection.CloseResults(rs);
            }
            sq = null;

            return lBillToID;
        }

        /// <summary>
        /// True when some equipment with this item and serial number is the parent of at least one
        /// SCEquipmentSubcomponents row; equipment without subcomponents is excluded by the inner
        /// join.
        /// </summary>
        public bool DoAccessoriesExistForThisSerialNumber(int iItemID, string sSerialNumber)
        {
            bool bSubCompFound = false;

            Results rs = null;
            SQLString sq = null;

            sq = new SQLString();
            sq.Append("SELECT e.EquipmentID ");
            sq.Append("FROM SCEquipments e  ");
            sq.Append("  INNER JOIN SCEquipmentSubcomponents es ON es.ParentEquipmentID = e.EquipmentID ");
            sq.Append("WHERE e.ItemID = [@ItemID] AND e.SerialNumber = [@SerialNumber] ");
            sq.addInt("@ItemID", iItemID);
            sq.addString("@SerialNumber", sSerialNumber);

            if (Connection.ExecuteSQLStringWithRs(sq, out rs))
            {
                bSubCompFound = true;
            }

            Connection.CloseResults(rs);
            sq = null;

            return bSubCompFound;
        }

        public CoSCMeterSource CreateMeterSource()
        {
            return new CoSCMeterSource();
        }

        /// <summary>
        /// Refuses IDs below 100 with an InformationalException, as its message calls them system
        /// defined, then deletes the row; a delete the database rejects surfaces as an exception,
        /// so true is the only value returned.
        /// </summary>
        public bool DeleteMeterSource(int MeterSourceID)
        {
            SQLStatement ss = null;


            Core.CheckRights("SCMeterSources", Core.CO_RIGHTS_ENUM.CO_RIGHTS_DELETE);
            
            if (MeterSourceID < 100)
            {
                throw new InformationalException("This is a system defined meter source and cannot be deleted.");
            }
            
            //
            //If it is being used by an Equipment then this will fail
            //
            //ref integrity
            ss = new SQLStatement();
            ss.Reset("SCMeterSources");
            ss.Where.Append("MeterSourceID = [@MeterSourceID]");
            ss.Where.addInt("@MeterSourceID", MeterSourceID);
            Connection.ExecuteStatement(ss, SQLStatement.StatementType.stDelete, false);
            ss = null;

            return true;
        }

        /// <summary>
        /// Loads the equipment and contract pairing for dDate and returns its CurrentAndActive
        /// flag; when both IDs are IDNull nothing is loaded and the result is false.
        /// </summary>
        public bool IsContractCurrentForEquipment(int lEquipmentID, int lContractID, DateTime dDate)
        {
            bool bCurrent = false;

            if (lEquipmentID != IDNull || lContractID != IDNull)
            {
                CoSCEquipItemContract poContract = new CoSCEquipItemContract();

                // The item argument to Load is IDNull here, so only the equipment, the date and
                // the contract select the pairing.
                poContract.Load(lEquipmentID, IDNull, dDate, lContractID);

                bCurrent = poContract.CurrentAndActive;

                poContract = null;
            }
            return bCurrent;
        }

        /// <summary>
        /// Moves calls between technicians in a named transaction, selecting one call when lCallID
        /// is above zero, otherwise the old technician's calls with status P, S or H whose
        /// EstStartDate lies between the two dates. First pass: material bins of those calls held
        /// in the old technician's warehouse move to the new technician's bin, open PO and
        /// transfer-order links follow, and a transfer order may be built for stock already moved.
        /// Second pass: each call gets the new technician, a new CallOrder and a fresh primary
        /// SCCallTechnicians row. Returns true or throws.
        /// </summary>
        private bool ReassignTechCalls(int lNewTechID, int lOldTechID, int lCallID, DateTime dStartDate, DateTime dEndDate, string strDescription, DateTime dEstStartDate)
        {
            bool functionReturnValue = false;
            SQLStatement ss = null;
            
            bool bInTrans = false;
            try
            {
                CoSCTechnician objNewTech = null;
                SQLString sq = null;
                Results rs = null;
                CoICDetailBin objNewBin = null;
                string strDBAllocated = string.Empty;
                int lPrevCallID = 0;
                CoICTransferOrder objUsedTrans = null;
                CoICTransferOrderDetail objUsedTransDetail = null;


                sq = new SQLString();
                sq.Reset();
                // The material query skips materials with UsageStatusID 1 and bins in
                // customer-site warehouses (the value bound as @CustomerSiteWarehouse), and
                // computes the PO and transfer-order quantities still open, with ISNULL turning
                // missing links into 0.
                sq.Append("SELECT DISTINCT c.CallID, c.CallNumber, c.TechnicianID,c.BranchID, m.UM, mb.*, w.WarehouseTypeID, ");
                sq.Append("ISNULL(pd.Quantity,0) [POLinkedQty],  ISNULL(td.Quantity,0) [TOLinkedQty], ");
                sq.Append("ISNULL(pd.Received,0) [ReceivedQty], ISNULL(td.Transfered,0) [TransferedQty],  ");
                sq.Append("ISNULL(td.Picketed,0) [PicketedQty], ");
                sq.Append("ISNULL(pd.Quantity-(pd.Canceled + pd.Received),0) [PORemainingLink], ");
                sq.Append("ISNULL(pd.PODetailBinID,0) [PODetailBinID], ");
                sq.Append("ISNULL(td.Quantity-(td.Canceled + td.Picketed + td.Transfered),0) [TORemainingLink], ");
                sq.Append("ISNULL(td.DetailID,0) [TODetailBinID], ");
                // OldTechWarehouseID is the branch default warehouse when the technician's
                // BinDefaultFlag is 2, otherwise the technician's own WarehouseID.
                sq.Append("CASE WHEN t.BinDefaultFlag = 2 THEN b.DefaultWarehouseID ELSE t.WarehouseID END [OldTechWarehouseID] ");
                sq.Append("FROM SCCalls c ");
                sq.Append(" INNER JOIN SCQReportMaterials m ON m.CallID = c.CallID ");
                sq.Append(" INNER JOIN SCQReportMaterialBins mb ON mb.CallID = c.CallID AND mb.DetailID = m.DetailID  ");
                sq.Append(" INNER JOIN ICWarehouses w ON w.WarehouseID = mb.WarehouseID  ");
                sq.Append(" INNER JOIN SCTechnicians t ON t.TechnicianID = c.TechnicianID  ");
                sq.Append(" INNER JOIN GLBranches b ON b.BranchID = c.BranchID  ");
                sq.Append(" LEFT JOIN POOrderDetailBins pd ON pd.CallID = mb.CallID AND pd.CallMaterialBinID = mb.CallMaterialBinID  ");
                sq.Append(" LEFT JOIN ICTransferOrderDetails td ON td.CallID = mb.CallID AND td.CallMaterialBinID = mb.CallMaterialBinID  ");
                sq.Append("WHERE m.UsageStatusID <> 1 AND w.WarehouseTypeID <> [@CustomerSiteWarehouse] ");

                // A positive call ID selects that call alone; otherwise the date range and status
                // list apply to the old technician's calls, which is the path the -1 from some
                // overloads takes.
                if (lCallID > 0)
                {
                    sq.Append("AND c.CallID = [@CallID] ");
                    sq.addInt("@CallID", lCallID);
                }
                else
                {
                    sq.Append(" AND c.TechnicianID = [@TechnicianID] AND c.Status IN ('P','S','H') ");
                    sq.Append(" AND c.EstStartDate BETWEEN  [@StartDate] AND [@EndDate] ");
                    sq.addInt("@TechnicianID", lOldTechID);
                    sq.addDateTime("@StartDate", dStartDate);
                    sq.addDateTime("@EndDate", dEndDate);
                }

                sq.addInt("@CustomerSiteWarehouse", 2);
                ss = new SQLStatement();
                objNewTech = new CoSCTechnician();
                
                // The new technician is loaded before the transaction starts; its detail bins are
                // looked up per item and stock type in the loop.
                objNewTech.Load(lNewTechID);
                Connection.BeginTrans("ReassignCall", ref bInTrans);

                if (Connection.ExecuteNestedSQLStringWithRs(sq, out rs))
                {
                    // The transfer-order header takes its branch and source warehouse from the
                    // first material row and its destination from that row's new bin; later rows
                    // add lines to the same header.
                    objNewBin = objNewTech.GetDetailBin(rs.FieldValueInt("ItemID"), rs.FieldValueInt("StockTypeID"), 0);
                    objUsedTrans = new CoICTransferOrder();
                    objUsedTrans.TONumber = "(Next)";
                    objUsedTrans.AgentID = 0;
                    objUsedTrans.BranchID = rs.FieldValueInt("BranchID");
                    objUsedTrans.SourceWarehouseID = rs.NZFieldValueInt("WarehouseID");
                    objUsedTrans.DestWarehouseID = objNewBin.WarehouseID;
                    objUsedTrans.ShipToTypeID = 0;
                    objUsedTrans.ShipToID = 0;
                    // Transfer and request dates use the server's date.
                    objUsedTrans.TransDate = General.GetServerDate();
                    objUsedTrans.Description = "";
                    objUsedTrans.ReqDate = General.GetServerDate();
                    objUsedTrans.Remarks = "";
                    objUsedTrans.ShipToName = "";
                    objUsedTrans.ShipToAttn = "";
                    objUsedTrans.ShipToAddress = "";
                    objUsedTrans.ShipToCity = "";
                    objUsedTrans.ShipToState = "";
                    objUsedTrans.ShipToZip = "";
                    objUsedTrans.ShipToCountry = "";
                    objUsedTrans.NoteID = 0;
                    objUsedTrans.NoteFlag = 0;
                    while (rs.HasMoreRecords())
                    {
                        // The bin fetched before the loop serves the first row; it is cleared at
                        // the end of every iteration, so each later row fetches its own.
                        if (objNewBin == null)
                        {
                            objNewBin = objNewTech.GetDetailBin(rs.FieldValueInt("ItemID"), rs.FieldValueInt("StockTypeID"), 0);
                        }
                        // Nothing moves when the new technician has no bin for the item (BinID 0
                        // or below) or the material already sits in that bin.
                        if (objNewBin.BinID != rs.FieldValueInt("BinID") && objNewBin.BinID > 0)
                        {
                            if (rs.FieldValueInt("WarehouseID") == rs.FieldValueInt("OldTechWarehouseID"))
                            {
                                // Only when the server setting CreateTransferOrdersOnReassign is
                                // "1" and some quantity was already received, transferred or
                                // picked does the call get a transfer-order line and go on hold.
                                // Received 2, transferred 1 and picked 0 give a line of 3 with
                                // OrigDBAllocated 3.
                                if (Convert.ToString(Core.GetRegValueEZ(Core.REG_SUBKEY_ENUM.REG_SERVER_ONLINE_PATH, "CreateTransferOrdersOnReassign")) == "1")
                                {
                                    if (rs.FieldValueDouble("ReceivedQty") != 0 || rs.FieldValueDouble("TransferedQty") != 0 || rs.FieldValueDouble("PicketedQty") != 0)
                                    {
                                        objUsedTransDetail = new CoICTransferOrderDetail();
                                        objUsedTransDetail.QMode = false;
                                        objUsedTransDetail.DetailID = 0;
                                        objUsedTransDetail.ItemID = rs.FieldValueInt("ItemID");
                                        objUsedTransDetail.Quantity = rs.FieldValueDouble("ReceivedQty") + rs.FieldValueDouble("TransferedQty") + rs.FieldValueDouble("PicketedQty");
                                        objUsedTransDetail.Canceled = 0;
                                        objUsedTransDetail.Transfered = 0;
                                        objUsedTransDetail.Picketed = 0;
                                        objUsedTransDetail.UM = rs.FieldValueString("UM");

                                        objUsedTransDetail.WarehouseID = objNewBin.WarehouseID;
                                        objUsedTransDetail.BinID = objNewBin.BinID;

                                        objUsedTransDetail.RequestID = 0;
                                        objUsedTransDetail.RequestDetailID = 0;
                                        objUsedTransDetail.SOID = 0;
                                        objUsedTransDetail.CallID = rs.NZFieldValueInt("CallID");
                                        objUsedTransDetail.SODetailBinID = 0;
                                        objUsedTransDetail.CallMaterialBinID = rs.NZFieldValueInt("CallMaterialBinID");
                                        objUsedTransDetail.LinkedTransactionNumber = rs.FieldValueString("CallNumber");

                                        objUsedTransDetail.OrigDBAllocated = objUsedTransDetail.Quantity - objUsedTransDetail.Transfered - objUsedTransDetail.Canceled;
                                        objUsedTransDetail.OrigDBWarehouseID = objUsedTransDetail.WarehouseID;

                                        objUsedTrans.Details.Add(objUsedTransDetail);
                                        objUsedTransDetail = null;

                                        ss.Reset("SCCalls");
                                        ss.addInt("OnHoldCodeID", 2); //Warehouse/Transfer OnHold Code ID
                                        // Setting the status to "H" also means the call keeps its
                                        // CallOrder in the second pass.
                                        ss.addString("Status", "H");
                                        ss.Where.Append(" CallID = [@CallID] ");
                                        ss.Where.addInt("@CallID", rs.FieldValueInt("CallID"));
                                        Connection.ExecuteStatement(ss, SQLStatement.StatementType.stUpdate, false);
                                    }
                                }

                                // Open PO and transfer-order links, those with a remaining
                                // quantity, are repointed to the new warehouse and bin.
                                if (rs.FieldValueDouble("PORemainingLink") != 0)
                                {
                                    ss.Reset("POOrderDetailBins");
                                    ss.addInt("WarehouseID", objNewBin.WarehouseID);
                                    ss.addZNInt("BinID", objNewBin.BinID);
                                    ss.Where.Append(" CallID = [@CallID] AND CallMaterialBinID = [@CallMaterialBinID] ");
                                    ss.Where.addInt("@CallID", rs.FieldValueInt("CallID"));
                                    ss.Where.addInt("@CallMaterialBinID", rs.FieldValueInt("CallMaterialBinID"));
                                    Connection.ExecuteStatement(ss, SQLStatement.StatementType.stUpdate, false);
                                }
                                if (rs.FieldValueDouble("TORemainingLink") != 0)
                                {
                                    ss.Reset("ICTransferOrderDetails");
                                    ss.addInt("WarehouseID", objNewBin.WarehouseID);
                                    ss.addZNInt("BinID", objNewBin.BinID);
                                    ss.Where.Append(" CallID = [@CallID] AND CallMaterialBinID = [@CallMaterialBinID] ");
                                    ss.Where.addInt("@CallID", rs.FieldValueInt("CallID"));
                                    ss.Where.addInt("@CallMaterialBinID", rs.FieldValueInt("CallMaterialBinID"));
                                    Connection.ExecuteStatement(ss, SQLStatement.StatementType.stUpdate, false);
                                }
                                // The call's material bin row moves whenever the bin and warehouse
                                // checks pass, whether or not a transfer-order line was made.
                                ss.Reset("SCQReportMaterialBins");
                                ss.addInt("WarehouseID", objNewBin.WarehouseID);
                                ss.addInt("BinID", objNewBin.BinID);
                                ss.Where.Append(" CallID = [@CallID] AND CallMaterialBinID = [@CallMaterialBinID] ");
                                ss.Where.addInt("@CallID", rs.FieldValueInt("CallID"));
                                ss.Where.addInt("@CallMaterialBinID", rs.FieldValueInt("CallMaterialBinID"));
                                Connection.ExecuteStatement(ss, SQLStatement.StatementType.stUpdate, false);
                            }
                        }
                        objNewBin = null;
                        rs.MoveNext();
                    }
                    // The transfer order is saved once, and only if at least one line was added.
                    if (objUsedTrans.Details.Count > 0)
                    {
                        objUsedTrans.Save();
                    }
                }
                Connection.CloseResults(rs);

                // The second pass reselects calls with the same selection as the first; in
                // single-call mode this includes a call with no materials.
                sq.Reset();
                sq.Append("SELECT CallID FROM SCCalls c ");
                if (lCallID > 0)
                {
                    sq.Append(" WHERE c.CallID = [@CallID] ");
                    sq.addInt("@CallID", lCallID);
                }
                else
                {
                    sq.Append(" WHERE c.TechnicianID = [@TechnicianID] AND c.Status IN ('P','S','H') ");
                    sq.Append("  AND c.EstStartDate BETWEEN  [@StartDate] AND [@EndDate] ");
                    sq.addInt("@TechnicianID", lOldTechID);
                    sq.addDateTime("@StartDate", dStartDate);
                    sq.addDateTime("@EndDate", dEndDate);
                }
                if (Connection.ExecuteNestedSQLStringWithRs(sq, out rs))
                {
                    while (rs.HasMoreRecords())
                    {
                        lPrevCallID = rs.FieldValueInt("CallID");

                        //
                        // Set the new tech on the paperwork
                        //
                        ss.Reset("SCCalls");
                        ss.addInt("TechnicianID", lNewTechID);
                        //
                        // If they passed in an Estimated Start Date assign it to the call.
                        // 
                        if (!IsDateNull(dEstStartDate))
                        {
                            // An estimated start date is written only when one was given; DateNull
                            // leaves the call's current value.
                            ss.addDateTime("EstStartDate", dEstStartDate);
                        }
                        // CheckOutTime is cleared and LastUpdate set from the database clock
                        // through prepared SQL.
                        ss.addPreparedString("CheckOutTime", "NULL");
                        ss.addString("UpdatorID", Environment.Common.AppUserName);
                        ss.addPreparedString("LastUpdate", "GETDATE()");
                        // On-hold calls keep their CallOrder; others go to the end of the new
                        // technician's list, one above the highest CallOrder below 2147483637, or
                        // 1 if there is none. Existing orders 3 and 7 give 8.
                        ss.addPreparedString("CallOrder", "CASE WHEN Status = 'H' THEN CallOrder ELSE (SELECT COALESCE(MAX(CallOrder) + 1, 1) FROM SCCalls WHERE (CallOrder < 2147483637) AND (TechnicianID = " + lNewTechID.ToString() + ")) END");
                        //
                        // Send the Description along.
                        //
                        if (strDescription != "")
                        {
                            ss.addString("Description", strDescription);
                        }
                        ss.Where.Append(" CallID = [@CallID] ");
                        ss.Where.addInt("@CallID", lPrevCallID);
                        Connection.ExecuteStatement(ss, SQLStatement.StatementType.stUpdate, false);

                        //
                        // Blow away the existing Tech involved with the paperwork
                        //
                        ss.Reset("SCCallTechnicians");
                        // Every technician row for the call is deleted, assistants included, and
                        // the new technician is inserted as the only row with Assist false;
                        // DispatchReassign re-adds assistants after it calls this.
                        ss.Where.Append(" CallID = [@CallID] ");
                        ss.Where.addInt("@CallID", lPrevCallID);
                        Connection.ExecuteStatement(ss, SQLStatement.StatementType.stDelete, false);

                        //
                        // Assign the paperwork to the tech in the primary tech field
                        // as well.
                        ss.addInt("CallID", lPrevCallID);
                        ss.addInt("TechnicianID", lNewTechID);
                        ss.addBool("Assist", false);
                        ss.addString("CreatorID", Environment.Common.AppUserName);
                        ss.addString("UpdatorID", Environment.Common.AppUserName);
                        Connection.ExecuteStatement(ss, SQLStatement.StatementType.stInsert, false);

                        rs.MoveNext();
                    }
                }
                ss.Reset("SCCalls");
                ss = null;
                sq = null;
                Connection.CloseResults(rs);

                functionReturnValue = true;
                Connection.CommitTrans("ReassignCall", ref bInTrans);
            }
            finally
            {
                if (bInTrans)
                {
                    Connection.RollbackTrans("ReassignCall", bInTrans);
                }
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Public form with the call ID after the dates; it forwards to the private overload, which
        /// takes the call ID third.
        /// </summary>
        public bool ReassignTechCalls(int lNewTechID, int lOldTechID, DateTime dStartDate, DateTime dEndDate, int lCallID, string strDescription, DateTime dEstStartDate)
        {

            return ReassignTechCalls(lNewTechID, lOldTechID, lCallID, dStartDate, dEndDate, strDescription, dEstStartDate);
        }

        /// <summary>
        /// Single-call form: null dates, no description and no start date, so only lCallID selects.
        /// </summary>
        public bool ReassignTechCalls(int lNewTechID, int lOldTechID, int lCallID)
        {
            DateTime dtmNull = DateNull;
            return ReassignTechCalls(lNewTechID, lOldTechID, lCallID, dtmNull, dtmNull, "", dtmNull);
        }

        /// <summary>
        /// Adds a description but no estimated start date.
        /// </summary>
        public bool ReassignTechCalls(int lNewTechID, int lOldTechID, DateTime dStartDate, DateTime dEndDate, int lCallID, string strDescription)
        {
            DateTime dtmNull = DateNull;
            return ReassignTechCalls(lNewTechID, lOldTechID, dStartDate, dEndDate, lCallID, strDescription, dtmNull);
        }

        public bool ReassignTechCalls(int lNewTechID, int lOldTechID, DateTime dStartDate, DateTime dEndDate, int lCallID)
        {
            DateTime dtmNull = DateNull;
            return ReassignTechCalls(lNewTechID, lOldTechID, dStartDate, dEndDate, lCallID, "", dtmNull);
        }

        /// <summary>
        /// Date-range form: passes -1 as the call ID so the old technician's calls in the range are
        /// moved.
        /// </summary>
        public bool ReassignTechCalls(int lNewTechID, int lOldTechID, DateTime dStartDate, DateTime dEndDate)
        {
            DateTime dtmNull = DateNull;
            return ReassignTechCalls(lNewTechID, lOldTechID, dStartDate, dEndDate, -1, "", dtmNull);
        }

        /// <summary>
        /// Convenience overload that discards the limit level.
        /// </summary>
        public bool IsOverContractItemLimits(int lEquipmentID, int lContractID, int lItemID,
                                            double dblQuantity, double dblEquipQuantity, 
                                            ref double dblMaxQuantityAllowed, ref int lContractItemLimitID)
        {
            int lLevel = 0;
            
            return IsOverContractItemLimits(lEquipmentID, lContractID, lItemID, dblQuantity, 
                                            dblEquipQuantity, ref dblMaxQuantityAllowed, ref lContractItemLimitID, 
                                            ref lLevel);
        }

        /// <summary>
        /// Determines if item quantity being added to call exceeds limit for contract.
        /// </summary>
        /// <param name="lEquipmentID"></param>
        /// <param name="lContractID"></param>
        /// <param name="lItemID"></param>
        /// <param name="dblQuantity"></param>
        /// <param name="dblEquipQuantity"></param>
        /// <param name="dblMaxQuantityAllowed"></param>
        /// <param name="lContractItemLimitID"></param>
        /// <param name="ContractItemLimitLevel"></param>
        /// <returns>Returns True if the calls will exceed the Contract Item Limits. Returns False if no limit or limit not exceeded</returns>
        /// <remarks></remarks>
        public bool IsOverContractItemLimits(int lEquipmentID, int lContractID, int lItemID,
                                        double dblQuantity, double dblEquipQuantity, 
                                        ref double dblMaxQuantityAllowed, ref int lContractItemLimitID, 
                                        ref int ContractItemLimitLevel)
        {
            bool bIsOver = false;
            Command cmd = new Command();

            // SC_CheckUsageLimitOnItem receives the equipment and transaction quantities and
            // returns the over-limit flag, the limit found, its level and the maximum allowed
            // through output parameters; the ref arguments are overwritten from those outputs even
            // when the result is false.
            cmd.SetProcedure("SC_CheckUsageLimitOnItem", 7);
            cmd.AddInt("@vi_EquipmentID", lEquipmentID);
            cmd.AddInt("@vi_ContractID", lContractID);
            cmd.AddInt("@vi_ItemID", lItemID);
            cmd.AddDouble("@vd_EquipQuantity", dblEquipQuantity);
            cmd.AddDouble("@vd_TransQuantity", dblQuantity);
            cmd.AddBool("@rb_IsOverLimit", false, Command.ParameterDirection.paramOutput);
            cmd.AddInt("@ri_ContractItemLimitID", 0, Command.ParameterDirection.paramOutput);
            cmd.AddInt("@ri_ContractItemLimitLevel", 0, Command.ParameterDirection.paramOutput);
            cmd.AddDouble("@rd_MaxAllowed", 0, Command.ParameterDirection.paramOutput);
            
            Connection.ExecuteCommand(cmd);
            
            bIsOver = cmd.ParameterBool("@rb_IsOverLimit");
            dblMaxQuantityAllowed = cmd.NZParameterDouble("@rd_MaxAllowed");
            lContractItemLimitID = cmd.NZParameterInt("@ri_ContractItemLimitID");
            ContractItemLimitLevel = cmd.NZParameterInt("@ri_ContractItemLimitLevel");
            cmd = null;

            return bIsOver;
        }

        /// <summary>
        /// Forwards to SCBillings' proration percentage; bProrated is set by the helper and
        /// returned as an out value.
        /// </summary>
        public double CalcBaseProratedPercent(
            DateTime dtStartDate,
            DateTime dtEndDate,
            DateTime dtCycleStartDate,
            DateTime dtCycleEndDate,
            DateTime dtBaseBillingStartDate,
            int iCycleMonths,
            int iCycleDays,
            double dblBaseRatePeriod,
            CoSCContract.enumBaseRatePeriodType enBaseRatePeriodType,
            out bool bProrated)
        {
            return SCBillings.SC_CalcBaseProratedPercent(dtStartDate,
                                                            dtEndDate,
                                                            dtCycleStartDate,
                                                            dtCycleEndDate,
                                                            dtBaseBillingStartDate,
                                                            iCycleMonths,
                                                            iCycleDays,
                                                            dblBaseRatePeriod,
                                                            enBaseRatePeriodType,
                                                            out bProrated);
        }

        /// <summary>
        /// Amount form of the same proration, taking the full amount in cAmount and returning the
        /// prorated amount from SCBillings.
        /// </summary>
        public currency CalcBaseProratedAmount(
            DateTime dtStartDate,
            DateTime dtEndDate,
            DateTime dtCycleStartDate,
            DateTime dtCycleEndDate,
            DateTime dtBaseBillingStartDate,
            int iCycleMonths,
            int iCycleDays,
            double dblBaseRatePeriod,
            CoSCContract.enumBaseRatePeriodType enBaseRatePeriodType,
            currency cAmount)
        {
            return SCBillings.SC_CalcBaseProratedAmount(dtStartDate,
                                                           dtEndDate,
                                                           dtCycleStartDate,
                                                           dtCycleEndDate,
                                                           dtBaseBillingStartDate,
                                                           iCycleMonths,
                                                           iCycleDays,
                                                           dblBaseRatePeriod,
                                                           enBaseRatePeriodType,
                                                           cAmount);
        }

        /// <summary>
        /// Returns the share of a cycle covered by the start and end dates, as computed in
        /// SCBillings.
        /// </summary>
        public double CalcBasePercentOfCycle(DateTime dtStartDate, DateTime dtEndDate, DateTime dtCycleStartDate, DateTime dtCycleEndDate)
        {
            return SCBillings.SC_CalcPercentOfCycle(dtStartDate, dtEndDate, dtCycleStartDate, dtCycleEndDate);
        }
        
        /// <summary>
        /// Preview forwarders: the plain contract form passes false for first-cycle-only and null
        /// for both detail and meter group, while the detail and meter-group forms fill only their
        /// own argument.
        /// </summary>
        public CoSCBillingContract PreviewCalcBillingForContract(CoSCContract oContract, DateTime dtCutoffDate)
        {
            return SCBillings.SC_PreviewCalcBillingForContract(oContract, dtCutoffDate, false, null, null);
        }

        public CoSCBillingContract PreviewCalcAccrualForContract(CoSCContract oContract, DateTime dtCutoffDate)
        {
            return SCBillings.SC_PreviewCalcAccrualForContract(oContract, dtCutoffDate, null, null);
        }

        public CoSCBillingContract PreviewCalcBillingForContractDetail(CoSCContract oContract, DateTime dtCutoffDate, bool bFirstCycleOnly, CoSCContractDetail oContractDetail)
        {
            return SCBillings.SC_PreviewCalcBillingForContract(oContract, dtCutoffDate, bFirstCycleOnly, oContractDetail, null);
        }

        public CoSCBillingContract PreviewCalcAccrualForContractDetail(CoSCContract oContract, DateTime dtCutoffDate, CoSCContractDetail oContractDetail)
        {
            return SCBillings.SC_PreviewCalcAccrualForContract(oContract, dtCutoffDate, oContractDetail, null);
        }

        public CoSCBillingContract PreviewCalcBillingForContractMeterGroup(CoSCContract oContract, DateTime dtCutoffDate, CoSCContractMeterGroup oContractMeterGroup)
        {
            return SCBillings.SC_PreviewCalcBillingForContract(oContract, dtCutoffDate, false, null, oContractMeterGroup);
        }

        public CoSCBillingContract PreviewCalcAccrualForContractMeterGroup(CoSCContract oContract, DateTime dtCutoffDate, CoSCContractMeterGroup oContractMeterGroup)
        {
            return SCBillings.SC_PreviewCalcAccrualForContract(oContract, dtCutoffDate, null, oContractMeterGroup);
        }

        /// <summary>
        /// Returns the distinct pending remote tax reference numbers and company codes for queue
        /// rows picked by strFrom and strWhere. An empty strFrom falls back to the SQLFrom stored
        /// for the SC_BILLING_READY list dialog, which must define alias q. An empty strWhere
        /// throws AssertionFailedException, and a given one must begin the WHERE clause because "
        /// AND q.TaxTempTransRefNumber IS NOT NULL" follows it.
        /// </summary>
        public static Results AvalaraPendingTaxDataGet(string strFrom, string strWhere)
        {
            Core.CheckRights("SCBillings", Core.CO_RIGHTS_ENUM.CO_RIGHTS_RETRIEVE);

            Results rsAva;

            SQLString sq = new SQLString(@"
SELECT DISTINCT q.TaxTempTransRefNumber, q.TaxCompanyCode [@FROM] [@WHERE] AND q.TaxTempTransRefNumber IS NOT NULL
");
            if (string.IsNullOrEmpty(strFrom))
                strFrom = Connection.GetSingleDBValueString("SELECT SQLFrom FROM ListDialogTypes WHERE DialogType = 'SC_BILLING_READY'");

            if (string.IsNullOrEmpty(strWhere))
                throw new Exceptions.AssertionFailedException("WHERE condition is required in order to query the correct billing records.");

            sq.addPreparedString("@FROM", strFrom);
            sq.addPreparedString("@WHERE", strWhere);

            // The result is returned open; the caller must close it, which
            // AvalaraPendingTaxDataCancel does at its end.
            Connection.ExecuteSQLStringWithRs(sq, out rsAva);
            return rsAva;
        }
        /// <summary>
        /// Walks the pending results and asks TaxEngine to cancel each transaction with the Avalara
        /// engine, carrying on past failures. Successful reference numbers then have
        /// TaxTempTransRefNumber cleared in SCQBillings, and the failures are listed in one
        /// InformationalException.
        /// </summary>
        public static void AvalaraPendingTaxDataCancel(Results rsAva)
        {
            Core.CheckRights("SCBillings", Core.CO_RIGHTS_ENUM.CO_RIGHTS_RETRIEVE);
            // With no pending rows only the close at the end runs.
            if (rsAva.HasMoreRecords())
            {
                System.Text.StringBuilder sbFailed = new System.Text.StringBuilder();
                //
                // Make note of the partial availability of our tax engine.
                //
                System.Text.StringBuilder sbSuccess = new System.Text.StringBuilder();
                // Cancel the pending transactions
                while (rsAva.HasMoreRecords())
                {
                    string strTax = "";
                    try
                    {
                        strTax = "";
                        strTax = rsAva.FieldValueString("TaxTempTransRefNumber");
                        TaxEngine.CancelTax(TaxEngine.TaxEngines.AVALARA, strTax, rsAva.FieldValueString("TaxCompanyCode"));
                        // Successful numbers pass through Basic.PrepareStringSQL before being
                        // gathered, since they are placed into SQL text later; failed ones are
                        // kept as read, for the message.
                        sbSuccess.Append(Basic.PrepareStringSQL(strTax));
                        sbSuccess.Append(',');
                    }
                    catch (System.Exception ex)
                    {
                        if (!String.IsNullOrEmpty(strTax))
                        {
                            sbFailed.Append(strTax);
                            sbFailed.Append(',');
                        }
                        // Each failure is traced with its reference number and the loop moves on
                        // to the next row.
                        System.Diagnostics.Trace.WriteLine("Failure cancelling trans {" + strTax + "}: " + ex.ToString());
                    }

                    // Continue to the next until they're all attempted.
                    rsAva.MoveNext();
                }
                //
                // Clear the successful transactions' remote record ids from the local SCQBillings
                // allows for another push later, also forces a recalc so the engine is valid.
                //
                if (sbSuccess.Length > 0)
                {
                    try
                    {
                        // Turns the gathered list into a quoted IN list: "A,B," loses its trailing
                        // comma, is split, and is joined back as "'A','B'".
                        string strCommaSeparatedWithDelimitersAndNoLeadingComma = "'" + String.Join("','", sbSuccess.ToString().Remove(sbSuccess.Length - 1).Split(',')) + "'";
                        DG.DB.SQLString sq = new SQLString("UPDATE SCQBillings SET TaxTempTransRefNumber = NULL WHERE TaxTempTransRefNumber IN([@TaxTempTransRefNumbers])");
                        sq.addPreparedString("@TaxTempTransRefNumbers", strCommaSeparatedWithDelimitersAndNoLeadingComma);
                        // A failure of this clean-up update is swallowed, so it does not replace
                        // the cancellation result reported next.
                        Connection.ExecuteSQLString(sq);
                    }
                    catch {}
                }

                if (sbFailed.Length > 0)
                {
                    // Drops the trailing comma before the failed numbers are listed in the
                    // message.
                    string strTaxDataLost = sbFailed.ToString().Remove(sbFailed.Length - 1);
                    string strMessage = "The following tax records failed to cancel in Avalara, they will show uncommitted in the Avalara admin console: " + strTaxDataLost;
                    throw new Exceptions.InformationalException(strMessage);
                }
            }
            Connection.CloseResults(rsAva);
        }

        #endregion

        /// <summary>
        /// Tells DispatchReassign how to schedule: with Unspecified, calls are scheduled only when
        /// a dispatched call is given, and that call itself is skipped; either other value
        /// schedules every listed call, with WithReset passing true to SC_ScheduleCall.
        /// </summary>
        public enum ScheduleActionType
        {
            Unspecified,
            justStartDate,
            WithReset
        }

    }
}
