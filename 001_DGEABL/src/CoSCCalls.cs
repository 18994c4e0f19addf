/*
 * Keeps an in-memory list of CoSCCall objects. The list is filled from a database command, where
 * Load makes one call per record, or through Add and Copy. Create builds new unsaved calls without
 * adding them to the list. CreateClone makes a snapshot copy and keeps it in _oClone, and IsDirty
 * reports changes against that snapshot, so CreateClone must run after loading for change tracking
 * to work. Copy builds a follow-up call from an existing one, either as a plain duplicate or as
 * the rescheduled call of an incomplete one.
 */
using DG.DB;
using DG.Utils;
using System;
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
    [ProgId("CoSCCalls_NET.CoSCCalls")]
    public class CoSCCalls
    {
        #region "------ Private Declarations ------"

        private const string ME_NAME = "CoSCCalls";
        /// <summary>
        /// Created on first use by the _col getter, so Count, Add and the indexer work before any
        /// load.
        /// </summary>
        private CoCollection<CoSCCall> _m_col;
        private CoSCCalls _oClone;

        #endregion

        #region "------ General Properties ------"

        private CoCollection<CoSCCall> _col
        {
            get
            {
                if (_m_col == null)
                {
                    _m_col = new CoCollection<CoSCCall>();
                }
                return _m_col;
            }
            set
            {
                _m_col = value;
            }
        }

        public int Count
        {
            get
            {
                return _col.Count;
            }
        }

        #endregion

        #region "------ Private Methods ------"

        /// <summary>
        /// Replaces the list with a new collection, discarding any calls already held. The do/while
        /// reads the current record before calling HasMoreRecords, so each true result from
        /// ExecuteCommandWithRs yields at least one call.
        /// </summary>
        private void Load(Command oCmd, bool bAllData, int lReportBillGroupID)
        {
            Results oRS = null;
            CoSCCall oCall = null;

            _col = new CoCollection<CoSCCall>();

            if (Connection.ExecuteCommandWithRs(oCmd, out oRS))
            {
                do
                {
                    oCall = new CoSCCall();
                    oCall.InitData(oRS, bAllData, lReportBillGroupID);
                    _col.Add(oCall);
                    oCall = null;
                    oRS.MoveNext();
                } while (oRS.HasMoreRecords());
            }

            Connection.CloseResults(oRS);
        }

        #endregion

        #region "------ Public Methods ------"

        internal void InitNew()
        {

        }

        internal void InitData(Command oCmd, bool bAllData, int lReportBillGroupID)
        {
            Load(oCmd, bAllData, lReportBillGroupID);
        }

        /// <summary>
        /// These overloads supply the defaults bAllData = false and lReportBillGroupID = 0.
        /// </summary>
        internal void InitData(Command oCmd, bool bAllData)
        {
            InitData(oCmd, bAllData, 0);
        }

        internal void InitData(Command oCmd)
        {
            InitData(oCmd, false, 0);
        }
        
        /// <summary>
        /// Returns the new count, which is the 1-based position. Adding to a list of 2 returns 3,
        /// while the zero-based indexer reaches the new call at 2.
        /// </summary>
        public int Add(CoSCCall entry)
        {
            _col.Add(entry);
            return _col.Count;
        }

        /// <summary>
        /// The new call is not added to this list; the caller must pass it to Add.
        /// </summary>
        public CoSCCall Create(int lEquipmentID, int lCustomerID)
        {
            CoSCCall oCall = new CoSCCall();

            oCall.InitNew(lEquipmentID, lCustomerID);

            return oCall;
        }

        internal CoSCCall Create(int lEquipmentID, int itemID, int lCustomerID)
        {
            CoSCCall oCall = new CoSCCall();

            oCall.InitNew(lEquipmentID, itemID, lCustomerID);

            return oCall;
        }

        /// <summary>
        /// Create(lEquipmentID) passes customer 0, and Create() passes 0 for both equipment and
        /// customer.
        /// </summary>
        public CoSCCall Create(int lEquipmentID)
        {
            return Create(lEquipmentID, 0);
        }

        public CoSCCall Create()
        {
            return Create(0, 0);
        }

        public CoSCCall this[int i]
        {
            get
            {
                return _col[i];
            }
        }

        /// <summary>
        /// Removal by string key or by index is passed straight to the underlying collection.
        /// </summary>
        public void Remove(string k)
        {
            _col.Remove(k);
        }

        public void Remove(int i)
        {
            _col.Remove(i);
        }

        /// <summary>
        /// Sets the remarks on every call whose EquipmentID matches the call at index i, including
        /// that call itself. With equipment IDs 7, 9, 7 and i = 0, the calls at indices 0 and 2
        /// change.
        /// </summary>
        public void EquipmentRemarksChanged(int i, string strEquipmentRemarks)
        {
            int lCurItem = 0;
            int lCItem = 0;

            lCurItem = this[i].EquipmentID;
            for (lCItem = 0; lCItem < this.Count; lCItem++)
            {
                if (this[lCItem].EquipmentID == lCurItem)
                {
                    this[lCItem].EquipNotes = strEquipmentRemarks;
                }
            }
            return;
        }

        /// <summary>
        /// Same matching as EquipmentRemarksChanged, applied to EquipLocation.
        /// </summary>
        public void EquipmentLocationChanged(int i, string strEquipmentLocation)
        {
            int lCurItem = 0;
            int lCItem = 0;

            lCurItem = this[i].EquipmentID;
            for (lCItem = 0; lCItem < this.Count; lCItem++)
            {
                if (this[lCItem].EquipmentID == lCurItem)
                {
                    this[lCItem].EquipLocation = strEquipmentLocation;
                }
            }
            return;
        }

        /// <summary>
        /// Builds a new call from the call at vIndex, copying its address, caller, type,
        /// description, PO, contract, location, job and bill-to. When bIncompletingCall is true, it
        /// also links the new call back to the source and works out a pending or on-hold status.
        /// </summary>
        public CoSCCall Copy(int vIndex, bool bIncompletingCall)
        {
            CoSCCall oCall = null;
            int lCallPos = 0;
            Results oRS = null;
            CoSCCall oNewCall = null;
            string strSQL = String.Empty;

            oNewCall = Create(this[vIndex].EquipmentID, this[vIndex].ItemID, this[vIndex].CustomerID);
            lCallPos = this.Count;       // index of our new call (after .Add)

            oNewCall.CallAddress.Attention = this[vIndex].CallAddress.Attention;
            oNewCall.CallAddress.Street = this[vIndex].CallAddress.Street;
            oNewCall.CallAddress.City = this[vIndex].CallAddress.City;
            oNewCall.CallAddress.State = this[vIndex].CallAddress.State;
            oNewCall.CallAddress.Zip = this[vIndex].CallAddress.Zip;
            oNewCall.CallAddress.Country = this[vIndex].CallAddress.Country;

            oNewCall.CallerContactID = this[vIndex].CallerContactID;
            oNewCall.Caller = this[vIndex].Caller;
            oNewCall.CallTypeID = this[vIndex].CallTypeID;
            oNewCall.Description = this[vIndex].Description;
            oNewCall.PONumber = this[vIndex].PONumber;
            oNewCall.PriorityID = this[vIndex].PriorityID;
            // A rescheduled call goes to the UnassignedTech registry value only when the
            // AutoAssign setting is on. Otherwise, and for every plain copy, the source call's
            // technician is kept.
            if (bIncompletingCall && DG.DB.Utils.Core.GetRegValueEZBool(DG.DB.Utils.Core.REG_SUBKEY_ENUM.Calls, "AutoAssignUnassignedTechToRescheduledCall"))
            {
                oNewCall.TechnicianID = DG.DB.Utils.Core.GetRegValueEZInt(DG.DB.Utils.Core.REG_SUBKEY_ENUM.Calls, "UnassignedTech");
            }
            else
            {
                oNewCall.TechnicianID = this[vIndex].TechnicianID;
            }
            if (bIncompletingCall)
            {
                if (this[vIndex].MasterCallID > 0)
                {
                    // Seasonal/Ticketed Calls
                    //         load call, master = master of cloned call
                    oNewCall.MasterCallID = this[vIndex].MasterCallID;
                }
                else
                {
                    // Regular Service Calls
                    //         load call, master = completing call
                    oNewCall.MasterCallID = this[vIndex].ID;
                }
                // Links the new call back to the source call it reschedules.
                oNewCall.RescheduledCallID = this[vIndex].ID;
            }
            oNewCall.ContractID = this[vIndex].ContractID;
            oNewCall.LocationID = this[vIndex].LocationID;
            oNewCall.JobID = this[vIndex].JobID;
            oNewCall.BillToID = this[vIndex].BillToID;
            // The priority fallback comes after CalcStartPriority, so the source priority is used
            // only if PriorityID is still 0 at that point. Dates are reset from the new call's
            // TransDate.
            oNewCall.CalcStartPriority();
            oNewCall.ResetReqDateAndEstStartDate(oNewCall.TransDate);
            if ((oNewCall.PriorityID == 0))
            {
                oNewCall.PriorityID = this[vIndex].PriorityID;     //If the priority isn't set check if it has one
            }

            if (bIncompletingCall)
            {
                // Looks up the on-hold code mapped to the incomplete code on the source call's
                // report.
                strSQL = "SELECT hc.OnHoldCodeID, hc.Description [OnHoldCode] FROM ShOnHoldCodes hc INNER JOIN SCIncompleteCodes ic ON ic.OnHoldCodeID=hc.OnHoldCodeID WHERE ic.IncompleteCodeID=" + this[vIndex].Report.IncompleteCodeID.ToString();

                // if we got OnHoldCode then "Pending Tech", otherwise "Pending"
                if (Connection.GetResults(strSQL, out oRS))
                {
                    oNewCall.OnHoldCodeID = oRS.NZFieldValueInt("OnHoldCodeID");
                    oNewCall.OnHoldCode = oRS.NZFieldValueString("OnHoldCode");
                    // A row whose OnHoldCodeID equals IDNull gives "P". Any other ID gives "H",
                    // and that code is recorded with AddOnHoldCode.
                    oNewCall.TempStatus = oRS.NZFieldValueID("OnHoldCodeID") == DG.DB.Utils.Basic.IDNull ? "P" : "H";
                    oNewCall.SetStatus(oNewCall.TempStatus);

                    oNewCall.AddOnHoldCode(oNewCall.OnHoldCodeID, oNewCall.TransDate, true);
                }
                else
                {
                    // With no row, a source status of "H" is kept along with its on-hold code, and
                    // any other status becomes "P". For example, a source of "S" gives "P" with no
                    // on-hold code.
                    oNewCall.TempStatus = this[vIndex].TempStatus == "H"
                                      ? this[vIndex].TempStatus
                                      : "P";
                    oNewCall.SetStatus(oNewCall.TempStatus);
                    if (this[vIndex].TempStatus == "H")
                    {
                        oNewCall.OnHoldCodeID = this[vIndex].OnHoldCodeID;
                        oNewCall.OnHoldCode = this[vIndex].OnHoldCode;
                        oNewCall.AddOnHoldCode(oNewCall.OnHoldCodeID, oNewCall.TransDate, true);
                    }
                }
                // Closes the results on both branches.
                Connection.CloseResults(oRS);
            }
            // Report fields are copied only when the source call has a report.
            if (this[vIndex].ReportExists)
            {
                oNewCall.Report.ContractID = this[vIndex].Report.ContractID;
                oNewCall.Report.BillCodeID = this[vIndex].Report.BillCodeID;
                oNewCall.Report.SalesRepID = this[vIndex].Report.SalesRepID;
                oNewCall.Report.TaxCodeID = this[vIndex].Report.TaxCodeID;
                oNewCall.BillCodeID = this[vIndex].Report.BillCodeID;   //from CoSCCallHeader.Load
            }

            // call is cloned to glCalls in frmCall (will eventually be added), don't need to add here
            if (bIncompletingCall == false)
            {
                Add(oNewCall);
            }                               // bIncompletingCall
            else
            {
                oCall = oNewCall;
            }

            oNewCall = null;

            return oCall;
        }

        /// <summary>
        /// Appends a clone of each call in oCalls to this list, keeping their order.
        /// </summary>
        internal void CloneOf(CoSCCalls oCalls)
        {
            int lEO = 0;

            for (lEO = 0; lEO < oCalls.Count; lEO++)
            {
                _col.Add(oCalls[lEO].CreateClone());
            }
        }

        /// <summary>
        /// Stores the clone on this object as the baseline for IsDirty. Calling it again replaces
        /// that baseline.
        /// </summary>
        public CoSCCalls CreateClone()
        {
            _oClone = new CoSCCalls();
            _oClone.CloneOf(this);
            return _oClone;
        }

        /// <summary>
        /// Returns true when no snapshot exists or the counts differ. Otherwise it asks each call
        /// for its own IsDirty rather than comparing it with the snapshot's items.
        /// </summary>
        public bool IsDirty()
        {
            int lEO = 0;

            if ((_oClone == null) || (_col.Count != _oClone.Count))
            {
                return true;
            }
            else
            {
                // Compare each item
                for (lEO = 0; lEO < _col.Count; lEO++)
                {
                    if (_col[lEO].IsDirty())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Joins the equipment IDs with commas. For example, 5 and 8 give "5,8". The trailing comma
        /// is trimmed, since a single item "5," already has length 2, and an empty list returns "".
        /// </summary>
        public string GetEquipmentIDList()
        {
            string strID = "";

            for (int i = 0; i < _col.Count; i++)
            {
                strID = strID + _col[i].EquipmentID.ToString() + ",";
            }
            if (strID.Length > 1)
            {
                strID = strID.Substring(0, strID.Length - 1);
            }
            return strID;
        }
        #endregion
    }
}
