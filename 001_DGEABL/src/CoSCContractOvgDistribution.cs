/*
 * Holds one contract overage type (name, description, active flag and custom-distribution flag)
 * and reads and writes it through the SC_ContractOverageTypes stored procedures. Its distribution
 * detail lines live in a child CoSCContractOvgDistributionDetailList that is created and loaded
 * only when first read. Most property setters raise a shared dirty flag when the value changes,
 * and the child list raises the same flag through SetIsDirty. Save does nothing while that flag is
 * clear. Otherwise, in one transaction it deletes, updates or inserts the header, then rewrites
 * the child details under the resulting ID when the list has been read. A separate check validates
 * distribution values against the custom-distribution flag.
 */
using System;
using System.Linq;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using DG.Resources;
using static DG.DB.Utils.Core;

namespace DG.EA.BL
{
    using DG.Environment;
    // ContractOvgType object instance
    [System.Runtime.InteropServices.ProgId("CoSCContractOvgType_NET.CoSCContractOvgType")]
    public class CoSCContractOvgDistribution
    {
        // Member Variables
        private const string ME_NAME = "CoSCContractOvgType";
        /// <summary>
        /// Basic.IDNull marks a record with no stored row: Save inserts while the ID holds it and
        /// updates otherwise, and Load(Basic.IDNull) resets the object to this state.
        /// </summary>
        private int _lContractOvgTypeID = Basic.IDNull;
        private string _sContractOvgType = string.Empty;
        private string _sDescription = string.Empty;
        private bool _bActive;
        /// <summary>
        /// Stays null until OverageDistributions is first read, and Load sets it back to null. Save
        /// rewrites details only when it is non-null, so stored details are left alone unless the
        /// list was touched.
        /// </summary>
        private CoSCContractOvgDistributionDetailList _oOverageDistributions;
        private bool _bDeleted;
        /// <summary>
        /// Raised by setters when a value changes and by the child list through SetIsDirty. Load
        /// clears it, and Save skips all database work while it is false.
        /// </summary>
        private bool _bIsDirty;
        private bool _bShowCustomDistribution;
        /// <summary>
        /// Passed to the detail list when the list is first loaded. A later change does not reach
        /// details that are already loaded.
        /// </summary>
        private double _baseRate;

        // Properties ******************************************
        /// <summary>
        ///  Get or Set the Distribution Code ID
        /// </summary>
        public int ContractOvgTypeID
        {
            get
            {
                return _lContractOvgTypeID;
            }

            set
            {
                // Comparing before assigning means that writing the same value back leaves the
                // record clean.
                if (value != this._lContractOvgTypeID) {  _bIsDirty = true; }
                this._lContractOvgTypeID = value;
            }
        }

        /// <summary>
        /// Gets or sets the delete flag for this Contract Code
        /// </summary>
        public bool Deleted
        {
            get
            {
                return _bDeleted;
            }
            set
            {
                if (value != this._bDeleted)
                {
                    // Deleted goes through SetIsDirty, which has the same effect as the direct
                    // assignment the other setters use.
                    this.SetIsDirty(true);
                }
                this._bDeleted = value;
            }
        }

        public string ContractOvgType
        {
            get
            {
                return _sContractOvgType;
            }
            set
            {
                if (value != this._sContractOvgType){  _bIsDirty = true; }
                this._sContractOvgType = value;
            }
        }
        public string Description
        {
            get 
            {
                return _sDescription;
            }
            set 
            {
                if (value != this._sDescription){  _bIsDirty = true; }
                this._sDescription = value;
            }
        }

        public bool Active
        {
            get
            {
                return _bActive;
            }
            set
            {
                if (value != this._bActive) { _bIsDirty = true; }
                this._bActive = value;
            }
        }

        public double BaseRate
        {
            get { return _baseRate; }
            // No dirty marking here, so a change to BaseRate alone does not make Save write
            // anything.
            set { _baseRate = value; }
        }

        public CoSCContractOvgDistributionDetailList OverageDistributions
        {
            get
            {
                // On first access the list is created and linked back through Parent before it
                // loads, so its IsDirty changes can reach this record. It then loads the stored
                // details for the current ID, using the current BaseRate.
                if (_oOverageDistributions == null)
                {
                    _oOverageDistributions = new CoSCContractOvgDistributionDetailList();
                    _oOverageDistributions.Parent = this;
                    _oOverageDistributions.Load(_lContractOvgTypeID, BaseRate);
                }
                return _oOverageDistributions;
            }
        }

        public bool IsCustomDistributionCode
        {
            get { return _bShowCustomDistribution; }
            set
            {
                if (value != this._bShowCustomDistribution)
                {
                    _bIsDirty = true;
                }
                this._bShowCustomDistribution = value;
            }
        }
        public void Load(int lContractOvgTypeID)
        {
            Results oRs = null;
            Command oCmd = null;
            // The null ID resets the header to a blank, active, clean record without calling the
            // database, and drops any cached detail list.
            if (lContractOvgTypeID == Basic.IDNull)
            {
                _lContractOvgTypeID = Basic.IDNull;
                _sContractOvgType = "";
                _bActive = true;
                _sDescription = "";
                _oOverageDistributions = null;
                _bDeleted = false;
                _bIsDirty = false;
                return;
            }
            try
            {
                oCmd = new Command();
                oCmd.SetProcedure("SC_ContractOverageTypes_Load", 1);
                oCmd.AddID("@vi_ContractOverageTypeID", lContractOvgTypeID);
                // Fields are copied only when the call reports a result set. On false, the object
                // keeps whatever values it had before.
                if (Connection.ExecuteCommandWithRs(oCmd, out oRs))
                {
                    _lContractOvgTypeID = lContractOvgTypeID;
                    _sContractOvgType = oRs.FieldValueString("ContractOverageType");
                    _sDescription = oRs.FieldValueString("Description");
                    _bActive = oRs.FieldValueBool("Active");
                    _bShowCustomDistribution = oRs.NZFieldValueBool("IsCustomDistributionCode");
                    // Clearing the cached list makes the next OverageDistributions read reload the
                    // details for the ID just loaded.
                    _oOverageDistributions = null;
                    _bDeleted = false;
                    _bIsDirty = false;
                }
            }
            catch (Exception ex)
            {
                // Failures are rethrown through ReissuedException, and the finally block still
                // closes the result set.
                throw Exceptions.Utils.ReissuedException(ex);
            }
            finally
            {
                oCmd = null;
                Connection.CloseResults(oRs);
            }
        }


        /// <summary>
        /// Factory method to create a Contract Overage Distribution child object
        /// </summary>
        /// <returns></returns>
        public CoSCContractOvgDistributionDetail CreateContractOvgTypeDistribution()
        {
            // The new detail belongs to no list yet; it must be added to OverageDistributions
            // before Save will write it.
            return new CoSCContractOvgDistributionDetail();

        }


        /// <summary>
        /// This function look at the flags and call the appropriate save handler.
        /// If the deleted flag is selected and the distribution Code is not new then
        /// the record is removed from the database
        /// If it is not deleted then the insert or update is called.  If the call is
        /// an insert then the distro code is saved to the distro code member variable
        /// so that it can be returned to the user of the object.  
        /// This function uses a transaction because the child distributions
        /// are saved together with it;
        /// this is also the reason that the function use the flags to commit or rollback
        /// the transaction.
        /// </summary>
        /// <returns></returns>
        public int Save()
        {
            // Set by BeginTrans when this call opens the transaction, and cleared again through
            // ref by CommitTrans. The finally block therefore rolls back only when an exception
            // skipped the commit.
            bool bLocalTrans = false;
            bool bIsNew = false;
            string sProcName = ME_NAME + ".Save";
            try
            {
                if (this._bIsDirty)
                {
                    Connection.BeginTrans(sProcName, ref bLocalTrans);
                    // *** Perform the save operation ***
                    // if the deleted flag is set for this Contract Code, just delete it and be done.
                    if (this.Deleted && (this.ContractOvgTypeID != DG.DB.Utils.Basic.IDNull))
                    {
                        this.Delete(this.ContractOvgTypeID);
                    }
                    else if (!this.Deleted)
                    {
                        if (this.ContractOvgTypeID != DG.DB.Utils.Basic.IDNull)
                        {
                            this.Update();
                        }
                        else
                        {
                            bIsNew = true;
                            // The new ID is stored before the details are saved, so ClearAndSave
                            // writes them under the new key.
                            this._lContractOvgTypeID = this.Insert();
                        }
                        if (this._oOverageDistributions != null)
                            this._oOverageDistributions.ClearAndSave(this._lContractOvgTypeID);
                    }
                    // The header and detail writes commit together: if any of them throws, the
                    // commit is skipped and the finally block rolls all of them back.
                    Connection.CommitTrans(sProcName, ref bLocalTrans);
                }
                return this._lContractOvgTypeID;
            }
            finally
            {
                if (bLocalTrans)
                {
                    // A rolled-back insert leaves no row, so the ID goes back to IDNull and the
                    // next Save inserts again instead of updating a row that does not exist.
                    if (bIsNew)
                        this._lContractOvgTypeID = Basic.IDNull;
                    Connection.RollbackTrans(sProcName, bLocalTrans);
                }
            }
        }
        /// <summary>
        /// Inserts a SCContractOverageTypes record and returns the new ID
        /// </summary>
        /// <returns></returns>
        private int Insert()
        {
            Command oCmd = new Command();
            oCmd.SetProcedure("SC_ContractOverageTypes_Insert", 6);
            // Declared as the return value. The ID the procedure assigns is read back from this
            // parameter after execution.
            oCmd.AddID("@vi_ContractOverageTypeID", 0, Command.ParameterDirection.ReturnValue);
            oCmd.AddString("@vi_ContractOverageType", this.ContractOvgType, 46);
            oCmd.AddString("@vs_Description", this.Description, 64);
            oCmd.AddBool("@vb_Active", this.Active);
            oCmd.AddString("@vs_UpdatorID", Common.AppUserName, 8);
            oCmd.AddBool("@vb_IsCustomDistributionCode", this.IsCustomDistributionCode);
            Connection.ExecuteCommand(oCmd);
            return oCmd.ParameterInt("@vi_ContractOverageTypeID");
        }

        /// <summary>
        /// Updates the SCContractOverageTypes table
        /// </summary>
        private void Update()
        {
            Command oCmd = new Command();
            oCmd.SetProcedure("SC_ContractOverageTypes_Update", 6);
            oCmd.AddID("@vi_ContractOverageTypeID", this._lContractOvgTypeID);
            oCmd.AddString("@vi_ContractOverageType", this.ContractOvgType, 46);
            oCmd.AddString("@vs_Description", this.Description, 64);
            oCmd.AddBool("@vb_Active", this.Active);
            oCmd.AddString("@vs_UpdatorID", Common.AppUserName, 8);
            oCmd.AddBool("@vb_IsCustomDistributionCode", this.IsCustomDistributionCode);
            Connection.ExecuteCommand(oCmd);
        }

        /// <summary>
        /// Deleted Contract Distribution Codes
        /// </summary>
        /// <returns></returns>
        public void Delete(int iContractOvgTypeID)
        {
            bool bLocalTrans = false;
            try
            {
                // Delete is public and can be called with any ID. It does not reset this object's
                // fields or its Deleted and dirty flags.
                Connection.BeginTrans("SC_DeleteOverageTypes", ref bLocalTrans);

                Command oCmd = new Command();
                oCmd.SetProcedure("SC_ContractOverageTypes_Delete", 1);
                oCmd.AddID("@vi_ContractOverageTypeID", iContractOvgTypeID);
                Connection.ExecuteCommand(oCmd);

                Connection.CommitTrans("SC_DeleteOverageTypes", ref bLocalTrans);

            }
            finally
            {
                if (bLocalTrans)
                {
                    Connection.RollbackTrans("SC_DeleteOverageTypes", bLocalTrans);
                }
            }

        }
        internal void SetIsDirty(bool pValue)
        {
            this._bIsDirty = pValue;
        }
        internal bool GetIsDirty()
        {
            return this._bIsDirty;
        }
        /// <summary>
        /// Negative values always fail, and positive values always pass. Zero fails when the code
        /// is not custom. It also fails for a custom code whose ContractOvgTypeID is exactly 0, so
        /// 0 passes only for a custom code with a non-zero ID. For example, -1 fails, 0 on a
        /// non-custom code fails, and 0.5 passes. Any failure fills message from the string
        /// resources.
        /// </summary>
        public bool ValidateOvgDistributionEitherEqualOrGreaterThanZero(double distribution, out string message)
        {bool isValid = true;
            message = "";
            if (distribution < 0)
            {
                isValid = false;
            }
            if(distribution == 0 && !IsCustomDistributionCode)
            {
                isValid = false;
            }
            if (distribution == 0 && ContractOvgTypeID == 0 && IsCustomDistributionCode) 
            {
                isValid = false;
            }
            if (isValid == false) 
            {
                message = Strings.MessageStringGet(ME_NAME, "DistributionMustBeGreaterThanZero");
            }
            return isValid;
        }}
}
