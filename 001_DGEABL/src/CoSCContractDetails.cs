/*
 * Holds the service-contract detail lines of one contract and tracks, alongside the list, which
 * equipment IDs have been added or removed since loading. Load fills the list from a record set
 * and records the contract ID. Add, Delete and Remove keep the two tracking arrays in step so that
 * get_EquipmentOnContractSQLStatement can build a SQL filter combining the saved contract rows
 * with pending edits. SetToCopyMode prunes deleted or expired lines, together with their sub-lease
 * child entries and meters, and then switches each remaining line to copy mode. The other methods
 * total or date-scan the sub-lease lines, and the state methods forward to the inner collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using DG.DB;
using DG.Utils;
using DG.DB.Utils;

namespace DG.EA.BL
{
    [ProgId("CoSCContractDetails_NET.CoSCContractDetails")]
    public class CoSCContractDetails : IListRemovableObject, ICoCollection<CoSCContractDetail>, System.Collections.Generic.IEnumerable<CoSCContractDetail>
    {
        private const string ME_NAME = "CoSCContractDetails";
        /// <summary>
        /// Starting column count for both tracking arrays; with it each array starts with upper
        /// bound 1, which the resize checks in UpdateAddedList and UpdateRemovedList rely on.
        /// </summary>
        private const int REMOVE_ARRAY_WIDTH = 2;
        /// <summary>
        /// Row indexes into _arrRemovedEquipment; row 0 is allocated but never written by this
        /// class.
        /// </summary>
        private const int COL_EQUIPID = 1;
        private const int COL_CONTRACTDETAILID = 2;
        #region "Private Members"
        /// <summary>
        /// Pending removals: each column holds an equipment ID in row COL_EQUIPID and its contract
        /// detail ID in row COL_CONTRACTDETAILID. Every reader treats a zero entry as empty.
        /// </summary>
        private int[,] _arrRemovedEquipment = new int[3, REMOVE_ARRAY_WIDTH];
        /// <summary>
        /// Pending additions, one equipment ID per slot, with zero meaning empty. It has no
        /// initializer, so InitArrays must allocate it before Add or Remove is used.
        /// </summary>
        private int[] _arrAddedEquipment;
        /// <summary>
        /// Set by Load from the parent contract and used only in the SQL built by
        /// get_EquipmentOnContractSQLStatement.
        /// </summary>
        private int _lContractID = 0;
        #endregion

        #region "Public Properties"

        /// <summary>
        /// When false, this is the contract's own top-level list, and Add and Load flag child
        /// details placed in it.
        /// </summary>
        public bool IsChildCollection { get; set; }

        private CoCollection<CoSCContractDetail> _m_col = null;
        /// <summary>
        /// Created on first read, so members can use _col without a null check.
        /// </summary>
        private CoCollection<CoSCContractDetail> _col
        {
            get
            {
                if (_m_col == null)
                    _m_col = new CoCollection<CoSCContractDetail>();

                return _m_col;
            }
            set
            {
                _m_col = value;
            }
        }

        public CoSCContractDetails ParentContractDetails { get; set; }

        private CoSCContractDetailMeters _oAvailableMeters = null;

        /// <summary>
        /// Created empty on first read, so SetToCopyMode can loop over it before any meters are
        /// loaded.
        /// </summary>
        public CoSCContractDetailMeters AvailableMeters
        {
            get
            {
                if (_oAvailableMeters == null)
                    _oAvailableMeters = new CoSCContractDetailMeters();

                return _oAvailableMeters;
            }
        }

        public int Count
        {
            get
            {
                return _col.Count;
            }
        }

        /// <summary>
        /// Counts details whose IsCurrent is set, whether or not they are marked deleted.
        /// </summary>
        public int CurrentCount
        {
            get
            {
                int iCurrentCt = 0;

                for (int i = 0; i < _col.Count; i++)
                {
                    if (_col[i].IsCurrent)
                    {
                        iCurrentCt += 1;
                    }
                }

                return iCurrentCt;
            }
        }

        /// <summary>
        /// Builds a WHERE fragment on EquipmentID. Without bReverse it matches equipment on an open
        /// (EndDate null) detail row of this contract in the database, minus pending removals, plus
        /// pending additions. With bReverse it matches the complement: equipment not on the
        /// contract and not added, plus removed equipment. The lists are inlined as comma-separated
        /// integers.
        /// </summary>
        public string get_EquipmentOnContractSQLStatement(bool bReverse)
        {
            string sAdded = string.Empty;
            string sRemoved = string.Empty;

            sAdded = GetAddedEquipmentIDs();
            sRemoved = GetRemovedEquipmentIDs();

            // An empty list becomes "0" so that no IN clause is ever empty, which SQL Server would
            // reject as a syntax error.
            if (sAdded == "")
                sAdded = "0";

            if (sRemoved == "")
                sRemoved = "0";

            if (bReverse)
                return "  ((EquipmentID NOT IN ( SELECT EquipmentID FROM SCContractDetails WHERE EquipmentID IS NOT NULL AND EndDate IS NULL AND ContractID = " + _lContractID + " )AND EquipmentID NOT IN (" + sAdded + ") ) OR EquipmentID IN (" + sRemoved + ") )";
            else
                return "  ((EquipmentID IN ( SELECT EquipmentID FROM SCContractDetails WHERE EquipmentID IS NOT NULL AND EndDate IS NULL AND ContractID = " + _lContractID + " ) AND EquipmentID NOT IN (" + sRemoved + ") ) OR EquipmentID IN (" + sAdded + ") )";
        }

        #endregion

        #region "Public Methods"

        public void LoadAvailableMeters(ref Results rs)
        {
            if (_oAvailableMeters == null)
                _oAvailableMeters = new CoSCContractDetailMeters();

            _oAvailableMeters.LoadContractAvailableMeters(ref rs, this);
        }

        /// <summary>
        /// Prepares the details for copying the contract. It walks the list from the end because
        /// Remove shifts later items down. A detail is dropped if it is marked deleted, or, on a
        /// renewal, if it has an end date on or before dStartDate; its sub-lease entry under its
        /// parent and its meters go with it. Every other detail is put into copy mode itself.
        /// </summary>
        public void SetToCopyMode(CoSCContract oContract, bool bRenewal, DateTime dStartDate)
        {
            for (int j = 0; j < AvailableMeters.Count; j++)
            {
                AvailableMeters[j].ContractDetailID = 0; // reset the contractdetailid so it is recognized as a copy
            }

            for (int i = (_col.Count - 1); i >= 0; i--)
            {
                // remove the deleted ones
                if ((this[i].Deleted) || (bRenewal && (this[i].EndDate != Basic.DateNull) && (this[i].EndDate <= dStartDate)))
                {
                    string sSubLeaseNum = this[i].SubLeaseNumber;
                    int lEquipmentID = this[i].EquipmentID;
                    double dInstance = this[i].DetailInstance;
                    bool bFound = false;

                    // if "this" is a child detail whos parent is being removed
                    // also find the parent and remove the childs data
                    if (this[i].ContractDetailTypeID == (int)CONTRACTDETAILTYPES.SUBLEASE)
                    {
                        // The parent is the detail whose ContractDetailID equals this one's
                        // ParentContractDetailID. Its matching child entry is identified by
                        // sub-lease number, equipment ID and detail instance together, and only
                        // the first match is removed.
                        for (int j = (_col.Count - 1); j >= 0; j--)
                        {
                            if (this[j].ContractDetailID == this[i].ParentContractDetailID)
                            {
                                for (int k = this[j].ContractDetailChildrenDetails.Count - 1; k >= 0; k--)
                                {
                                    var sCLeaseNum = this[j].ContractDetailChildrenDetails[k].SubLeaseNumber;
                                    var lCEquipId = this[j].ContractDetailChildrenDetails[k].EquipmentID;
                                    var dCInstance = this[j].ContractDetailChildrenDetails[k].DetailInstance;
                                    if ((sCLeaseNum == sSubLeaseNum) && (lCEquipId == lEquipmentID) && (dCInstance == dInstance))
                                    {
                                        this[j].ContractDetailChildrenDetails.Remove(k);
                                        bFound = true;
                                        break;
                                    }
                                }
                            }

                            if (bFound)
                                break;
                        }
                    }

                    // remove from available meters
                    for (int j = (AvailableMeters.Count - 1); j >= 0; j--)
                    {
                        var oContractMeter = AvailableMeters[j];
                        // A meter matches only when both its equipment ID and its detail's
                        // instance equal the dropped detail's, so other instances of the same
                        // equipment keep their meters.
                        if ((oContractMeter.oMeter.EquipmentID == lEquipmentID) && (oContractMeter.ContractDetail.DetailInstance == dInstance))
                            AvailableMeters.Remove(j);

                        oContractMeter = null;
                    }

                    // remove from contract meter groups
                    for (int j = (oContract.ContractMeterGroups.Count - 1); j >= 0; j--)
                    {
                        var oContractMeterGroup = oContract.ContractMeterGroups[j];
                        for (int k = (oContractMeterGroup.Meters.Count - 1); k >= 0; k--)
                        {
                            if ((oContractMeterGroup.Meters[k].EquipmentID == lEquipmentID) && (oContractMeterGroup.Meters[k].ContractDetail.DetailInstance == dInstance))
                                oContractMeterGroup.Meters.Remove(k);
                        }

                        oContractMeterGroup = null;
                    }

                    // Done last, after the related entries are gone; Remove also records the
                    // equipment in the removed list.
                    Remove(i);
                }
                else
                {
                    // set it to copy
                    this[i].SetToCopyMode(bRenewal, dStartDate);
                }
            }
        }

        /// <summary>
        /// These overloads pass DateNull as the start date; the one at 200 also makes a non-renewal
        /// copy.
        /// </summary>
        public void SetToCopyMode(CoSCContract oContract, bool bRenewal)
        {
            this.SetToCopyMode(oContract, bRenewal, Basic.DateNull);
        }

        public void SetToCopyMode(CoSCContract oContract)
        {
            this.SetToCopyMode(oContract, false, Basic.DateNull);
        }

        /// <summary>
        /// Returns a new detail initialized from no record; it is not added to this collection.
        /// </summary>
        public CoSCContractDetail Create()
        {
            CoSCContractDetail oItem = new CoSCContractDetail();
            oItem.InitData(null);
            return oItem;
        }

        public int Add(CoSCContractDetail Item, string sKey)
        {
            throw new NotImplementedException("Add with key not implemented.");
        }

        public void ChangeKey(string sOldKey, string sNewKey)
        {
            throw new NotImplementedException("Change key not implemented.");
        }

        public CoSCContractDetail this[int i]
        {
            get
            {
                return _col[i];
            }
        }

        /// <summary>
        /// Appends the detail and returns the new count, which is its 1-based position. Only a
        /// non-child detail with an equipment ID enters the added list, which also cancels any
        /// pending removal of that equipment.
        /// </summary>
        public int Add(CoSCContractDetail detail)
        {
            int returnValue = 0;

            _col.Add(detail);
            returnValue = _col.Count;

            if (!IsChildCollection && detail.IsChild)
            {
                detail.HasBeenAddedToDetailsCollectionOfTheContract = true;
            }

            if (!detail.IsChild && detail.EquipmentID != Basic.IDNull)
            {
                UpdateAddedList(detail.EquipmentID);
            }

            return returnValue;
        }

        /// <summary>
        /// Cancels any pending removal of the equipment, then stores it in the added list. Example
        /// with the initial two slots: the first call writes slot 1; the next finds slot 1 filled,
        /// grows the array to three slots and writes slot 2. From then on the upper bound exceeds
        /// 1, so each call appends a slot, and Array.Copy keeps the earlier IDs.
        /// </summary>
        private void UpdateAddedList(int iEquipmentID)
        {
            int iCount = 0;
            iCount = _arrRemovedEquipment.GetUpperBound(1);

            // first clear any removed meters..
            for (int i = 0; i <= iCount; i++)
            {
                if (_arrRemovedEquipment[COL_EQUIPID, i] != 0)
                {
                    if (_arrRemovedEquipment[COL_EQUIPID, i] == iEquipmentID)
                    {
                        _arrRemovedEquipment[COL_EQUIPID, i] = 0;
                        _arrRemovedEquipment[COL_CONTRACTDETAILID, i] = 0;
                    }
                }
            }

            iCount = _arrAddedEquipment.GetUpperBound(0);

            // resize the array if need be
            if ((iCount > 1) || (_arrAddedEquipment[iCount] != 0))
            {
                iCount += 1;
                int[] arrTempArray = new int[iCount + 1];
                Array.Copy(_arrAddedEquipment, arrTempArray, Math.Min(_arrAddedEquipment.Length, arrTempArray.Length));
                _arrAddedEquipment = arrTempArray;
            }

            // set the new value
            _arrAddedEquipment[iCount] = iEquipmentID;
        }

        /// <summary>
        /// Mirror of UpdateAddedList for the detail at index i: clears that equipment from the
        /// added list, then writes its equipment and contract detail IDs into a new column. It must
        /// run before the detail leaves _col, since it reads _col[i].
        /// </summary>
        private void UpdateRemovedList(int i)
        {
            int iCount = 0;
            iCount = _arrAddedEquipment.GetUpperBound(0);

            // first clear any added equipment..
            for (int j = 0; j <= iCount; j++)
            {
                if (_arrAddedEquipment[j] != 0)
                {
                    if (_arrAddedEquipment[j] == _col[i].EquipmentID)
                    {
                        _arrAddedEquipment[j] = 0;
                    }
                }
            }

            iCount = _arrRemovedEquipment.GetUpperBound(1);

            // resize the array if need be
            if ((iCount > 1) || (_arrRemovedEquipment[2, iCount] != 0))
            {
                iCount += 1;
                // Values are copied slot by slot so that adding a column keeps each value in its
                // own row and slot.
                var arrTempArray = new int[3, iCount + 1];
                for (int r = 0; r <= _arrRemovedEquipment.GetUpperBound(0); r++)
                    for (int c = 0; c <= _arrRemovedEquipment.GetUpperBound(1); c++)
                        arrTempArray[r, c] = _arrRemovedEquipment[r, c];
                _arrRemovedEquipment = arrTempArray;
            }

            // set the removed value
            _arrRemovedEquipment[COL_EQUIPID, iCount] = _col[i].EquipmentID;
            _arrRemovedEquipment[COL_CONTRACTDETAILID, iCount] = _col[i].ContractDetailID;
        }

        /// <summary>
        /// Marks the detail deleted but keeps it in the list; a non-child detail is recorded as
        /// removed even when it has no equipment ID.
        /// </summary>
        public void Delete(int i)
        {
            if (!_col[i].IsChild)
            {
                UpdateRemovedList(i);
            }

            _col[i].Deleted = true;
        }

        /// <summary>
        /// Takes the detail out of the list. Children store their position in the contract's list,
        /// so each child entry of the following details that points at i or later moves down by
        /// one. For example, after index 2 is removed, a stored index of 5 becomes 4.
        /// </summary>
        public void Remove(int i)
        {
            if (!_col[i].IsChild && _col[i].EquipmentID != Basic.IDNull)
            {
                UpdateRemovedList(i);
            }

            _col.Remove(i);

            // we need to tell any subsequent child details their index is off now.
            int iStart = i;
            for (int j = iStart; j < _col.Count; j++)
            {
                for (int k = 0; k < _col[j].ContractDetailChildrenDetails.Count; k++)
                {
                    if (_col[j].ContractDetailChildrenDetails[k].MyIndexInTheDetailsCollectionOfTheContract >= i)
                    {
                        _col[j].ContractDetailChildrenDetails[k].MyIndexInTheDetailsCollectionOfTheContract -= 1;
                    }
                }
            }
        }

        /// <summary>
        /// Empties the list and replaces both tracking arrays with fresh two-column ones, dropping
        /// all pending additions and removals.
        /// </summary>
        public void Clear()
        {
            _col.Clear();

            if (_arrRemovedEquipment != null)
            {
                Array.Clear(_arrRemovedEquipment, 0, _arrRemovedEquipment.Length);
            }

            if (_arrAddedEquipment != null)
            {
                Array.Clear(_arrAddedEquipment, 0, _arrAddedEquipment.Length);
            }

            InitArrays();
        }

        /// <summary>
        /// Lists the contract detail IDs of pending removals as "a, b", skipping zero entries;
        /// returns an empty string when there are none.
        /// </summary>
        public string GetRemovedContractDetailIDs()
        {
            int iCount = 0;

            var returnValue = new System.Text.StringBuilder(string.Empty);
            returnValue = new System.Text.StringBuilder("");

            iCount = _arrRemovedEquipment.GetUpperBound(1);
            for (int i = 0; i <= iCount; i++)
            {
                if (_arrRemovedEquipment[COL_CONTRACTDETAILID, i] != 0)
                {
                    if (returnValue.Length > 0)
                    {
                        returnValue.Append(", ");
                    }
                    returnValue.Append(_arrRemovedEquipment[COL_CONTRACTDETAILID, i].ToString());
                }
            }

            return returnValue.ToString();
        }

        /// <summary>
        /// Returns pending removed equipment IDs in a form such as "12,15": each non-zero ID is
        /// written with a trailing comma, and the last comma is then cut off.
        /// </summary>
        public string GetRemovedEquipmentIDs()
        {
            System.Text.StringBuilder returnValue = new System.Text.StringBuilder(string.Empty);

            returnValue = new System.Text.StringBuilder("");

            var iCount = _arrRemovedEquipment.GetUpperBound(1);
            for (int i = 0; i <= iCount; i++)
            {
                if (_arrRemovedEquipment[COL_EQUIPID, i] != 0)
                {
                    returnValue.Append(_arrRemovedEquipment[COL_EQUIPID, i].ToString() + ",");
                }
            }

            if (returnValue.ToString().Length > 0)
            {
                returnValue = new System.Text.StringBuilder(returnValue.ToString().Substring(0, returnValue.ToString().Length - 1));
            }

            return returnValue.ToString();
        }

        /// <summary>
        /// Same format as GetRemovedEquipmentIDs, built from the added list.
        /// </summary>
        public string GetAddedEquipmentIDs()
        {
            var returnValue = new System.Text.StringBuilder(string.Empty);
            returnValue = new System.Text.StringBuilder("");

            var iCount = _arrAddedEquipment.GetUpperBound(0);
            for (int i = 0; i <= iCount; i++)
            {
                if (_arrAddedEquipment[i] != 0)
                {
                    returnValue.Append(_arrAddedEquipment[i].ToString() + ",");
                }
            }

            if (returnValue.ToString().Length > 0)
            {
                returnValue = new System.Text.StringBuilder(returnValue.ToString().Substring(0, returnValue.ToString().Length - 1));
            }

            return returnValue.ToString();
        }

        /// <summary>
        /// Sums LeaseAmountFinanced over sub-lease details that are not deleted and are current.
        /// </summary>
        public currency GetTotalSubLeaseFinancedAmounts()
        {
            // loop through the details and add up the amounts
            var returnValue = (currency)0;

            for (int i = 0; i < _col.Count; i++)
            {
                if ((_col[i].ContractDetailTypeID == (int)CONTRACTDETAILTYPES.SUBLEASE) && !_col[i].Deleted && _col[i].IsCurrent)
                {
                    returnValue += (currency)_col[i].LeaseAmountFinanced;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Same filter as GetTotalSubLeaseFinancedAmounts, summing LeasePaymentAmount instead.
        /// </summary>
        public currency GetTotalSubLeasePaymentAmounts()
        {
            // loop through the details and add up the amounts
            var returnValue = (currency)0;

            for (int i = 0; i < _col.Count; i++)
            {
                if ((_col[i].ContractDetailTypeID == (int)CONTRACTDETAILTYPES.SUBLEASE) && !_col[i].Deleted && _col[i].IsCurrent)
                {
                    returnValue += (currency)_col[i].LeasePaymentAmount;
                }
            }

            return returnValue;
        }

        public currency GetCurrentMonthLeaseAmount()
        {
            return GetCurrentMonthLeaseAmount(_col.ToList());
        }

        /// <summary>
        /// Returns the payment amount of the non-deleted sub-lease in details that falls in the
        /// contract's current billing period. When several qualify, the one with the latest start
        /// date wins; when none does, 0 is returned. The contract is taken from the first detail,
        /// so an empty list checks no lease and returns 0.
        /// </summary>
        public currency GetCurrentMonthLeaseAmount(List<CoSCContractDetail> details)
        {
            currency returnValue = (currency)0;

            var leases = details.Where(cd => cd.ContractDetailTypeID == (int)CONTRACTDETAILTYPES.SUBLEASE && !cd.Deleted);
            var contract = details.Select(p => p.ParentContract).FirstOrDefault();
            // A lease ends at its own end date, else at the contract's expiry date, else on 1
            // January 2099, which acts as open-ended.
            Func<CoSCContractDetail, DateTime> LeaseEndDate = lease =>
            {
                DateTime leaseEnd = new DateTime(2099, 1, 1);
                if (lease.EndDate != Basic.DateNull)
                    leaseEnd = lease.EndDate;
                else if (contract.ExpDate != Basic.DateNull)
                    leaseEnd = contract.ExpDate;
                return leaseEnd;
            };
            // A lease qualifies in three cases: it uses the contract lease and the last billing
            // date lies between its start and the day before its end; or the next billing date is
            // after its start and no later than its end; or it lies wholly between the last and
            // next billing dates. Example: start 1 January, no end, no expiry, last billing 1
            // March, next 1 April, so the second test passes.
            var currentMonthLeases = leases.Where(lease =>
                    (lease.UseContractLease && contract.BaseLastBillingDate >= lease.StartDate && contract.BaseLastBillingDate <= LeaseEndDate(lease).AddDays(-1))
                        || (contract.BaseNextBillingDate > lease.StartDate && contract.BaseNextBillingDate <= LeaseEndDate(lease))
                        || (lease.StartDate >= contract.BaseLastBillingDate && LeaseEndDate(lease) <= contract.BaseNextBillingDate))
                    .OrderByDescending(d => d.StartDate);

            var lastlease = currentMonthLeases.FirstOrDefault();

            if (lastlease != null)
                returnValue = (currency)lastlease.LeasePaymentAmount;

            return returnValue;
        }

        /// <summary>
        /// Earliest MinStartDate among non-deleted sub-lease details. DateNull marks that no value
        /// has been found yet, and it is returned when there are none.
        /// </summary>
        public DateTime GetMinSubLeaseStartDate()
        {
            var dtRetVal = Basic.DateNull;

            for (int i = 0; i < _col.Count; i++)
            {
                if ((_col[i].ContractDetailTypeID == (int)CONTRACTDETAILTYPES.SUBLEASE) && !_col[i].Deleted)
                {
                    if ((_col[i].MinStartDate < dtRetVal) || (dtRetVal == Basic.DateNull))
                    {
                        dtRetVal = _col[i].MinStartDate;
                    }
                }
            }

            return dtRetVal;
        }

        /// <summary>
        /// Latest MaxEndDate among non-deleted sub-lease details. The scan starts at index 1, so
        /// the first detail is not considered, and it returns DateNull when nothing is later than
        /// that.
        /// </summary>
        public DateTime GetMaxSubLeaseEndDate()
        {
            var dtRetVal = Basic.DateNull;

            for (int i = 1; i < _col.Count; i++)
            {
                if ((_col[i].ContractDetailTypeID == (int)CONTRACTDETAILTYPES.SUBLEASE) && !_col[i].Deleted)
                {
                    if (_col[i].MaxEndDate > dtRetVal)
                    {
                        dtRetVal = _col[i].MaxEndDate;
                        // No date can be later than the SQL Server maximum, so the scan stops
                        // here.
                        if (dtRetVal == Consts.SQLSERVER_MAX_DATE)
                            break;
                    }
                }
            }

            return dtRetVal;
        }

        /// <summary>
        /// Latest LeasePaymentEndDate among non-deleted sub-lease details that have a positive
        /// number of monthly terms.
        /// </summary>
        public DateTime GetMaxSubLeaseTermEndDate()
        {
            var dtRetVal = Basic.DateNull;

            // NOTE: SKIP OFF THE FIRST ONE, since we calc the total monthly pymt from the rest.
            for (int i = 1; i < _col.Count; i++)
            {
                if ((_col[i].ContractDetailTypeID == (int)CONTRACTDETAILTYPES.SUBLEASE) && !_col[i].Deleted)
                {
                    if ((_col[i].LeasePaymentEndDate > dtRetVal) && (_col[i].LeaseMonthlyTerms > 0))
                    {
                        dtRetVal = _col[i].LeasePaymentEndDate;
                    }
                }
            }

            return dtRetVal;
        }

        private IEnumerable<CoSCContractDetail> GetLeaseDetails()
        {
            return _col.Where(t => t.ContractDetailTypeID == (int)CONTRACTDETAILTYPES.SUBLEASE && t.Deleted == false);
        }

        /// <summary>
        /// Sums the base prorated amount from SCBillings.SC_CalcBaseProratedAmount over the
        /// non-deleted sub-lease details. Each call uses the lease's payment and the parent
        /// contract's billing dates, cycle and rate period, and falls back to the contract expiry
        /// when the lease has no end date. Amounts are summed as double and converted back to
        /// currency.
        /// </summary>
        public currency CalcLeaseBillingAmountCurrent()
        {
            return (currency)GetLeaseDetails().Sum(l => (double)SCBillings.SC_CalcBaseProratedAmount(
                l.StartDate, l.EndDate != Basic.DateNull ? l.EndDate : l.ParentContract.ExpDate, l.ParentContract.BaseLastBillingDate, l.ParentContract.BaseNextBillingDate,
                l.ParentContract.BaseBillingStartDate, l.ParentContract.BaseBillingCycle.NumberOfMonths(), l.ParentContract.BaseBillingCycle.Days, (double)l.ParentContract.BaseRatePeriod,
                l.ParentContract.BaseRatePeriodType, (currency)l.LeasePaymentAmount));
        }

        /// <summary>
        /// Reads every remaining record of rs into a new detail tied to oParentContract, and stores
        /// the contract ID for the SQL filter. With bNewCollection the list is replaced; otherwise
        /// records are appended. Records go straight into _col rather than through Add, so loaded
        /// equipment is not entered in the added list.
        /// </summary>
        public void Load(Results rs, bool bNewCollection, CoSCContract oParentContract)
        {
            CoSCContractDetail oItem = null;
            _lContractID = oParentContract.ContractID;

            if (bNewCollection || _col == null)
                _col = new CoCollection<CoSCContractDetail>();

            while (rs.HasMoreRecords())
            {
                oItem = new CoSCContractDetail() { ParentContract = oParentContract, ParentContractID = oParentContract.ContractID };
                oItem.InitData(rs);
                _col.Add(oItem);
                if (!IsChildCollection && oItem.IsChild)
                {
                    oItem.HasBeenAddedToDetailsCollectionOfTheContract = true;
                }
                rs.MoveNext();
            }
        }

        #endregion

        #region "Private Methods"

        /// <summary>
        /// Allocates both tracking arrays at REMOVE_ARRAY_WIDTH columns.
        /// </summary>
        private void InitArrays()
        {
            _arrRemovedEquipment = new int[3, REMOVE_ARRAY_WIDTH];
            _arrAddedEquipment = new int[REMOVE_ARRAY_WIDTH];
        }

        /// <summary>
        /// These state methods forward to the inner collection; BeginState_ByIndex wraps its single
        /// index in a list first.
        /// </summary>
        public void BeginState_ByIndexes(List<int> oIndexes)
        {
            _col.BeginState_ByIndexes(oIndexes);
        }

        public void BeginState_ByIndex(int iIndex)
        {
            List<int> oIndexes = new List<int> { iIndex };
            _col.BeginState_ByIndexes(oIndexes);
            oIndexes = null;
        }

        public void BeginState_ByIndexes_AppendTo(int iAdditionalIndex)
        {
            _col.BeginState_ByIndexes_AppendTo(iAdditionalIndex);
        }

        public void CommitState_ByIndexes()
        {
            _col.CommitState_ByIndexes();
        }

        public void RollbackState_ByIndexes()
        {
            _col.RollbackState_ByIndexes();
        }

        /// <summary>
        /// Enumerates through _col, like the other members.
        /// </summary>
        public System.Collections.Generic.IEnumerator<CoSCContractDetail> GetEnumerator()
        {
            return _col.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _col.GetEnumerator();
        }

        #endregion

        #region "Constructor/Finalize/Dispose"

        /// <summary>
        /// InitArrays must run here, because UpdateAddedList and UpdateRemovedList read
        /// _arrAddedEquipment, which has no field initializer.
        /// </summary>
        public CoSCContractDetails()
        {
            InitArrays();
        }

        ~CoSCContractDetails()
        {
            _oAvailableMeters = null;

            if (_arrRemovedEquipment != null)
            {
                Array.Clear(_arrRemovedEquipment, 0, _arrRemovedEquipment.Length);
            }

            if (_arrAddedEquipment != null)
            {
                Array.Clear(_arrAddedEquipment, 0, _arrAddedEquipment.Length);
            }
        }

        #endregion
    }
}
