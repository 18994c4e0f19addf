using System;
using System.Collections.Generic;
using DG.Utils;
using DG.DB;
using DG.DB.Utils;
using DG.Resources;

namespace DG.EA.BL
{
    /// <summary>
    /// CoSCMiscChargeDetails is a collection of CoSCMiscChargeDetail objects.
    /// </summary>
    public class CoSCMiscChargeDetails : ICoCollection<CoSCMiscChargeDetail>
    {
        //Add the static constants here.
        private const string ME_NAME = "CoSCContractMiscCharges";
        /// member variables
        private CoCollection<CoSCMiscChargeDetail> _colContractMiscCharges = new CoCollection<CoSCMiscChargeDetail>();
        /// <summary>
        /// Sticky: SetIsDirty cannot clear it, and Save does not reset it after a successful write.
        /// </summary>
        private bool _bIsDirty;

        /// <summary>
        /// Check whether this object is dirty and need to be saved.
        /// </summary>
        /// <returns></returns>
        public bool GetIsDirty()
        {
            return _bIsDirty;
        }

        /// <summary>
        /// Marks this collection as dirty; once set, the flag stays set.
        /// </summary>
        /// <param name="bIsDirty"></param>
        public void SetIsDirty(bool bIsDirty)
        {
            // Only raises the flag, so SetIsDirty(false) has no effect once the collection is
            // dirty.
            if (!_bIsDirty)
                _bIsDirty = bIsDirty;
        }

        /// <summary>
        /// Gets the number of items in the collection.
        /// </summary>
        public int Count
        {
            get
            {
                return _colContractMiscCharges.Count;
            }
        }

        /// <summary>
        /// Gets the specified item from the collection.
        /// </summary>
        /// <param name="iIndex">The zero-based index of the item.</param>
        /// <returns>A CoSCMiscChargeDetail object.</returns>
        public CoSCMiscChargeDetail this[int iIndex]
        {
            get
            {
                return _colContractMiscCharges[iIndex];
            }
        }

        /// <summary>
        /// Adds a new CoSCMiscChargeDetail to the collection.
        /// </summary>
        /// <param name="value">ByVal value As CoSCMiscChargeDetail - The object to add.</param>
        /// <returns>An Integer value representing the index of the newly-added object in the collection (1-based).</returns>
        public int Add(CoSCMiscChargeDetail value)
        {
            SetIsDirty(true);
            // The returned index is the new Count, so it is 1-based.
            return Add_Internally(value);
        }

        /// <summary>
        /// Private helper function to handle adding a new CoSCMiscChargeDetail to the collection.
        /// </summary>
        /// <param name="value">ByVal value As CoSCMiscChargeDetail - The object to add.</param>
        /// <returns>An Integer value representing the index of the newly-added object in the collection (1-based).</returns>
        private int Add_Internally(CoSCMiscChargeDetail value)
        {
            _colContractMiscCharges.Add(value);
            return _colContractMiscCharges.Count;
        }

        /// <summary>
        /// Keyed adds are not supported by this collection.
        /// </summary>
        /// <param name="value">ByVal value As CoSCMiscChargeDetail - The object to add to the collection.</param>
        /// <param name="key">ByVal key As String - The key to use for the newly-added object in the collection.</param>
        /// <returns>Never returns.</returns>
        public int Add(CoSCMiscChargeDetail value, string key)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Removes the specified item from the collection based on index.
        /// </summary>
        /// <param name="iIndex">ByVal indexValue As Object - Number of the object to remove (1-based).</param>
        public void Remove(int iIndex)
        {
            SetIsDirty(true);
            _colContractMiscCharges.Remove(iIndex);
        }

        /// <summary>
        /// Changing keys is not supported by this collection.
        /// </summary>
        /// <param name="sOldKey">ByVal oldKey As String - The current key to change.</param>
        /// <param name="sNewKey">ByVal newKey As String - The new key value for the object.</param>
        public void ChangeKey(string sOldKey, string sNewKey)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Clears the collection.
        /// </summary>
        public void Clear()
        {
            // Does not touch the dirty flag, so clearing the list alone does not trigger a save.
            _colContractMiscCharges.Clear();
        }

        /// <summary>
        /// Loads a collection of CoSCMiscChargeDetail objects.  This function assumes the passed in results are not empty.
        /// </summary>
        /// <param name="rs"></param>
        public void Load(ref Results rs, Boolean bEquipmentMode)
        {
            CoSCMiscChargeDetail obj = null;
            while (rs.HasMoreRecords())
            {
                obj = new CoSCMiscChargeDetail();
                obj.IsRelatedToEquipment = bEquipmentMode;
                obj.Load(rs);
                Add_Internally(obj);
                rs.MoveNext();
            }
        }

        /// <summary>
        /// Saves all new, modified, or deleted misc. charges in the collection.
        /// </summary>
        public void Save(int lParentID)
        {
            bool bTransStarted = false;

            try
            {
                if (GetIsDirty() == true)
                {
                    Connection.BeginTrans(ME_NAME + ".Save", ref bTransStarted);

                    CoSCMiscChargeDetail oMiscCharge;
                    SQLString oSQLString = new SQLString();

                    for (int i = 0; i < _colContractMiscCharges.Count; i++)
                    {
                        oMiscCharge = (CoSCMiscChargeDetail)_colContractMiscCharges[i];
                        // Set before Save or delete so that every item, including clones, points
                        // at the parent being saved.
                        oMiscCharge.ParentID = lParentID;

                        if (oMiscCharge.Deleted == false)
                        {
                            oMiscCharge.Save();
                        }
                        else
                        {
                            //if this record is deleted, we delete it from the database. (unlike the other equipment's collections where we simly save deleted records)
                            oSQLString.Reset();
                            // The delete table follows each item's own equipment flag, not a flag
                            // of the collection.
                            if (oMiscCharge.IsRelatedToEquipment == true)
                            {
                                oSQLString.Append("DELETE FROM SCContractDetailMiscCharges ");
                                oSQLString.Append("WHERE MiscChargeID = [@MiscChargeID] \r\n");
                            }
                            else
                            {
                                oSQLString.Append("DELETE FROM SCContractMiscCharges ");
                                oSQLString.Append("WHERE MiscChargeID = [@MiscChargeID] \r\n");
                            }
                            oSQLString.addInt("@MiscChargeID", oMiscCharge.MiscChargeID);
                            // Each item's own Save opens its transaction while this one is open;
                            // the outer commit or rollback decides the whole batch.
                            Connection.ExecuteSQLString(oSQLString);
                        }
                    }
                    Connection.CommitTrans(ME_NAME + ".Save", ref bTransStarted);
                }
            }
            finally
            {
                if (bTransStarted)
                    Connection.RollbackTrans(ME_NAME + ".Save", bTransStarted);
            }
        }

        /// <summary>
        /// Starts state monitoring on all items in the collection.
        /// </summary>
        public void BeginStateRef()
        {
            _colContractMiscCharges.BeginStateRef();
        }

        /// <summary>
        /// Starts state monitoring on all items in the collection by value.
        /// </summary>
        public void BeginState()
        {
            _colContractMiscCharges.BeginState();
        }

        /// <summary>
        /// Commits state across all items in the collection.
        /// </summary>
        public void CommitState()
        {
            _colContractMiscCharges.CommitState();
        }

        /// <summary>
        /// Rolls back state across all items in the collection.
        /// </summary>
        public void RollbackState()
        {
            _colContractMiscCharges.RollbackState();
        }

        /// <summary>
        /// Starts state monitoring on specified items in the collection.
        /// </summary>
        /// <param name="oIndexes">By reference, the list of indexes of items to start state monitoring on.</param>
        public void BeginState_ByIndexes(List<int> oIndexes)
        {
            _colContractMiscCharges.BeginState_ByIndexes(oIndexes);
        }

        /// <summary>
        /// Commits state on specific items in the collection.
        /// </summary>
        public void CommitState_ByIndexes()
        {
            _colContractMiscCharges.CommitState_ByIndexes();
        }

        /// <summary>
        /// Rolls back state on specific items in the collection.
        /// </summary>
        public void RollbackState_ByIndexes()
        {
            _colContractMiscCharges.RollbackState_ByIndexes();
        }

        /// <summary>
        /// Loads only the charges for contract equipment (ContractDetailID), marking each as
        /// related to equipment. The Amount column in the query is not read by Load.
        /// </summary>
        internal void Load(int nContractDetailID)
        {
            Clear();

            Results rs = null;
            string sSQL = @"
	SELECT cmc.MiscChargeID, 
                    cmc.ChargeCodeID, 
                    mcc.MiscChargeCode + ' - ' + mcc.Description MiscChargeCode, 
                    cmc.Description, 
                    cmc.BillStartDate, 
                    cmc.BillEndDate, 
                    cmc.BilledThruDate,
                    cmc.BranchID, 
                    br.BranchNumber, 
                    br.BranchName, 
                    cmc.DivisionID, 
                    div.DivisionNumber, 
                    div.DivisionName, 
                    cmc.BalanceSheetGroupID, 
                    bsg.BalanceSheetGroupNumber, 
                    bsg.BalanceSheetGroupName, 
					cmc.TaxCodeID, 
                    cmc.TaxExemptCodeID, 
                    cmc.Taxable,
                    cmc.OverrideTaxable,
                    tax.TaxCode, 
                    cmc.BillingEnabled, 
                    cmc.BillWithID, 
                    cmc.BillFrequencyID, 
                    cmc.Quantity, 
                    cmc.Rate, 
                    (cmc.Quantity * cmc.Rate) Amount,
					cmc.Notes, 
                    cmc.CreatorID,
                    cmc.Method,
                    cmc.PercentMaximumAmount,
                    cmc.PercentMinimumAmount
                FROM SCContractDetailMiscCharges cmc
                LEFT JOIN SCContractMiscChargeCodes mcc ON mcc.MiscChargeCodeID = cmc.ChargeCodeID
                LEFT JOIN GLBranches br ON br.BranchID = cmc.BranchID
                LEFT JOIN GLDivisions div ON div.DivisionID = cmc.DivisionID
                LEFT JOIN GLBalanceSheetGroups bsg ON bsg.BalanceSheetGroupID = cmc.BalanceSheetGroupID
                LEFT JOIN ShTaxCodes tax ON tax.TaxCodeID = cmc.TaxCodeID
                WHERE cmc.ContractDetailID = " + nContractDetailID.ToString();

            // Load runs only when GetResults reports rows; CloseResults is called either way.
            if (Connection.GetResults(sSQL, out rs) == true)
            {
                Load(ref rs, true);
            }
            Connection.CloseResults(rs);
        }

        /// <summary>
        /// Validates any data for this collection before the user is allowed to save the document.
        /// </summary>
        /// <param name="sErrorMessage">By reference, will contain the validation message, or an empty string
        /// when the data is valid.</param>
        /// <returns></returns>
        public bool Validate(ref string sErrorMessage)
        {
            sErrorMessage = "";

            //The charge code must be set when there is a misc. charge record in the list.
            for (int iIndex = 0; iIndex < this.Count; iIndex++)
            {
                // Only the first item missing a charge code is reported; the loop stops there.
                if (this[iIndex].ChargeCodeID == Basic.IDNull)
                {
                    sErrorMessage = Strings.MessageStringGet(ME_NAME, "ThereIsAtLeastOneMiscChargeThatIsMissingAChargeCode");
                    break;
                }
            }

            return (sErrorMessage.Length == 0);
        }

        /// <summary>
        /// Assigns an existing CoSCMiscChargeDetails to this object.
        /// </summary>
        /// <param name="oMiscChargeDetails">The CoSCMiscChargeDetails object to copy</param>
        public void Assign(CoSCMiscChargeDetails oMiscChargeDetails)
        {
            // Deep copy: each item is cloned through Assign, so later edits do not reach the
            // source. The dirty flag is copied only when it is set.
            this.Clear();

            //Transfer the dirty flag.
            if (oMiscChargeDetails.GetIsDirty() == true)
                this._bIsDirty = true;

            for (int i = 0; i < oMiscChargeDetails.Count; i++)
            {
                CoSCMiscChargeDetail oContractMiscCharge = new CoSCMiscChargeDetail();
                oContractMiscCharge.Assign(oMiscChargeDetails[i]);
                Add_Internally(oContractMiscCharge);
                oContractMiscCharge = null;
            }
        }
    }
}
