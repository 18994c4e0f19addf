/*
 * Holds one miscellaneous charge of a service contract and moves it between memory and the
 * database. The charge belongs either to the contract itself or to one equipment line, and each
 * case uses its own table. Load fills the fields from the current row of a result set. Save
 * inserts or updates the row inside a transaction and keeps the new key. Assign and Clone copy
 * values between instances, and IsCurrent decides from the billing switch, frequency and dates
 * whether the charge still bills. IsRelatedToEquipment chooses the table and ParentID supplies the
 * parent key, so both must be set before Save; Load sets neither.
 */
using System;
using System.Linq;
using DG.Utils;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Resources;

namespace DG.EA.BL
{
    using DG.Environment;
    /// <summary>
    /// CoSCMiscChargeDetail is an object version of a row record in the SCContractMiscCharges table.
    /// </summary>
    public class CoSCMiscChargeDetail : ICoCollectable, IClonableObject
    {
        /// <summary>
        /// In Save, true selects SCContractDetailMiscCharges keyed by ContractDetailID and false
        /// selects SCContractMiscCharges keyed by ContractID. Load leaves it untouched, so whoever
        /// loads the charge must set it.
        /// </summary>
        public bool IsRelatedToEquipment { get; set; }
        /// <summary>
        /// Zero means the row is not stored yet. Save then inserts and keeps the new key here, so a
        /// later Save on the same instance updates instead.
        /// </summary>
        public int MiscChargeID { get; set; }
        /// <summary>
        /// Written to ContractID or ContractDetailID depending on IsRelatedToEquipment; Load does
        /// not read it back.
        /// </summary>
        public int ParentID { get; set; }
        public int ChargeCodeID { get; set; }
        /// <summary>
        /// Filled by Load from the MiscChargeCode column and never written by Save.
        /// </summary>
        public string ChargeCode { get; set; }
        public string Description { get; set; }
        public double Quantity { get; set; }
        public double Rate { get; set; }
        public int BranchID { get; set; }
        public string BranchNumber { get; set; }
        public string BranchName { get; set; }
        public int DivisionID { get; set; }
        public string DivisionNumber { get; set; }
        public string DivisionName { get; set; }
        public int BalanceSheetGroupID { get; set; }
        public string BalanceSheetGroupNumber { get; set; }
        public string BalanceSheetGroupName { get; set; }
        public int TaxCodeID { get; set; }
        public int TaxExemptCodeID { get; set; }
        public Boolean Taxable { get; set; }
        public Boolean OverrideTaxable { get; set; }
        public string TaxCode { get; set; }
        public Boolean BillingEnabled { get; set; }
        public MiscChargeBillWiths BillWithID { get; set; }
        /// <summary>
        /// Display text for BillWithID. Base and any value outside the listed cases both give
        /// "Base".
        /// </summary>
        public string BillWith
        {
            get
            {
                switch (BillWithID)
                {
                    case MiscChargeBillWiths.Overage:
                        return "Overage";
                    case MiscChargeBillWiths.BaseAndOverage:
                        return "Base and Overage";
                    case MiscChargeBillWiths.Lease:
                        return "Lease";
                    case MiscChargeBillWiths.LeaseAndBase:
                        return "Base and Lease";
                    case MiscChargeBillWiths.LeaseAndOverage:
                        return "Lease and Overage";
                    case MiscChargeBillWiths.BaseAndOverageAndLease:
                        return "Base, Overage and Lease";
                    case MiscChargeBillWiths.Base:
                    default:
                        return "Base";
                }
            }
        }
        public MiscChargeBillFrequencies BillFrequencyID { get; set; }
        /// <summary>
        /// Save does not write this text and Load does not fill it; only BillFrequencyID is stored.
        /// </summary>
        public string BillFrequency { get; set; }
        public DateTime BillStartDate { get; set; }
        public DateTime BillEndDate { get; set; }
        /// <summary>
        /// Saved and loaded but not copied by Assign. IsCurrent compares it against BillEndDate.
        /// </summary>
        public DateTime BilledThruDate { get; set; }
        /// <summary>
        /// Stored in PercentMinimumAmount only when MinChargeSet is true. Load puts 0 here whenever
        /// that column is NULL.
        /// </summary>
        public currency MinimumCharge { get; set; } = 0;
        public currency MaximumCharge { get; set; } = 0;
        public string Notes { get; set; }
        public string CreatorID { get; set; }
        /// <summary>
        /// Neither stored by Save nor copied by Assign. The owning collection reads it to choose
        /// between saving the row and deleting it.
        /// </summary>
        public bool Deleted { get; set; }
        public int Method { get; set; }
        /// <summary>
        /// Tells Save whether MinimumCharge is written. Load sets it from whether
        /// PercentMinimumAmount is NULL, so a stored 0 still counts as set.
        /// </summary>
        public bool MinChargeSet { get; set; }
        public bool MaxChargeSet { get; set; }
        
        /// <summary>
        /// Initializes a new instance of the CoSCMiscChargeDetail class.
        /// </summary>
        public CoSCMiscChargeDetail()
        {
            // Applies the defaults below. MiscChargeID stays 0, so a fresh instance is treated as
            // new by Save.
            ResetValues();
        }

        /// <summary>
        /// Set all member variables to their default values.  
        /// </summary>
        private void ResetValues()
        {
            // Quantity starts at 1 and Rate at 0. The ID fields start at Basic.IDNull, which the
            // collection's Validate reports as a missing charge code.
            BillingEnabled       = true;
            BillWithID           = MiscChargeBillWiths.Base;
            BillFrequencyID      = MiscChargeBillFrequencies.BillAlways;
            ChargeCodeID         = Basic.IDNull;
            Description          = string.Empty;
            Quantity             = 1;
            Rate                 = 0;
            BranchID             = Basic.IDNull;
            TaxCodeID            = Basic.IDNull;
            TaxExemptCodeID      = Basic.IDNull;
            Taxable              = false;
            OverrideTaxable      = false;
            Notes                = string.Empty;
        }

        /// <summary>
        /// Save this Misc. Charge to the database.
        /// </summary>
        public bool Save()
        {
            // Passed by reference to BeginTrans and CommitTrans; the finally block rolls back only
            // while it is still true.
            Boolean bTransStarted = false;
            SQLStatement oSQLStatement = null;

            // A missing charge code throws before any database work, so there is nothing to roll
            // back.
            try
            {
                //check required fields
                if (ChargeCodeID <= 0)
                    throw new InformationalException("A Miscellaneous Charge must have a Charge Code.");

                oSQLStatement = new SQLStatement();

                //The type of contract determines the table we save to.
                if (this.IsRelatedToEquipment == false)
                {
                    // Reset names the target table. The parent key column differs by table:
                    // ContractID here and ContractDetailID below.
                    oSQLStatement.Reset("SCContractMiscCharges");
                    oSQLStatement.addInt("ContractID", this.ParentID);
                }
                else
                {
                    oSQLStatement.Reset("SCContractDetailMiscCharges");
                    oSQLStatement.addInt("ContractDetailID", this.ParentID);
                }

                //Make sure required fields are added here before saving.
                oSQLStatement.addInt("ChargeCodeID", this.ChargeCodeID);

                //set up our save fields
                oSQLStatement.addString("Description", this.Description);
                oSQLStatement.addDouble("Quantity", this.Quantity);
                oSQLStatement.addDouble("Rate", this.Rate);
                oSQLStatement.addZNInt("BranchID", this.BranchID);
                oSQLStatement.addZNInt("DivisionID", this.DivisionID);
                oSQLStatement.addZNInt("BalanceSheetGroupID", this.BalanceSheetGroupID);
                oSQLStatement.addZNInt("TaxCodeID", this.TaxCodeID);
                oSQLStatement.addZNInt("TaxExemptCodeID", this.TaxExemptCodeID);
                oSQLStatement.addBool("Taxable", this.Taxable);
                oSQLStatement.addBool("OverrideTaxable", this.OverrideTaxable);
                oSQLStatement.addBool("BillingEnabled", this.BillingEnabled);
                // Both enums are stored as their integer values and cast back in Load.
                oSQLStatement.addInt("BillWithID", (int)this.BillWithID);
                oSQLStatement.addInt("BillFrequencyID", (int)this.BillFrequencyID);
                oSQLStatement.addZNDate("BillStartDate", this.BillStartDate);
                oSQLStatement.addZNDate("BillEndDate", this.BillEndDate);
                oSQLStatement.addZNDate("BilledThruDate", this.BilledThruDate);
                oSQLStatement.addString("Notes", this.Notes);
                
                oSQLStatement.addInt("Method", this.Method);
                // An unset minimum is written through the ZN currency variant with 0 instead of
                // MinimumCharge. Example: MinChargeSet false with MinimumCharge 50 writes none of
                // the 50. Load reads a NULL column as unset.
                if (this.MinChargeSet)
                    oSQLStatement.addCurrency("PercentMinimumAmount", this.MinimumCharge);
                else
                    oSQLStatement.addZNCurrency("PercentMinimumAmount", 0);
                if (this.MaxChargeSet)
                    oSQLStatement.addCurrency("PercentMaximumAmount", this.MaximumCharge);
                else
                    oSQLStatement.addZNCurrency("PercentMaximumAmount", 0);
                // Opened only after the field list is complete, so the transaction holds just the
                // insert or update.
                Connection.BeginTrans("SCContractMiscCharges.Save", ref bTransStarted);
                //Auomatically set "update" (and create if new record) values when saving. 
                if (this.MiscChargeID == 0)
                {
                    oSQLStatement.addString("CreatorID", Common.AppUserName);
                    oSQLStatement.addString("UpdatorID", Common.AppUserName);
                    // Both timestamps come from GETDATE() through addPreparedString, not from a
                    // client-side value.
                    oSQLStatement.addPreparedString("CreateDate", "GETDATE()");
                    oSQLStatement.addPreparedString("LastUpdate", "GETDATE()");

                    // The returned value becomes MiscChargeID, so the next Save on this instance
                    // takes the update branch.
                    MiscChargeID = Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.Insert, true);
                }
                else
                {
                    oSQLStatement.addPreparedString("LastUpdate", "GETDATE()");
                    oSQLStatement.addString("UpdatorID", Common.AppUserName);
                    // The update is keyed by MiscChargeID alone. The parent key column is still
                    // rewritten from ParentID.
                    oSQLStatement.Where.Append("MiscChargeID = [@MiscChargeID]");
                    oSQLStatement.Where.addInt("@MiscChargeID", MiscChargeID);
                    Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.Update);
                }
                Connection.CommitTrans("SCContractMiscCharges.Save", ref bTransStarted);
                // Every path that reaches here returns true; failures surface as exceptions, not
                // as false.
                return true;
            }
            finally
            {
                // Runs on success as well. It rolls back only if the flag still shows an open
                // transaction, which covers an exception from either ExecuteStatement.
                if (bTransStarted == true)
                    Connection.RollbackTrans("SCContractMiscCharges.Save", bTransStarted);
            }
        }
        /// <summary>
        /// Load in a Misc. Charge from the database using the current cursor position from the passed in results object.
        /// </summary>
        /// <param name="rs"></param>
        internal void Load(Results rs)
        {
            // Reads the row under the cursor without moving it; the caller advances. Most integer
            // and text columns use the NZ readers, while Taxable, OverrideTaxable, BillingEnabled
            // and Method use the plain readers.
            MiscChargeID    = rs.NZFieldValueInt("MiscChargeID");
            ChargeCodeID    = rs.NZFieldValueInt("ChargeCodeID");
            ChargeCode      = rs.NZFieldValueString("MiscChargeCode");
            Description     = rs.NZFieldValueString("Description");
            Quantity        = rs.NZFieldValueDouble("Quantity");
            Rate            = rs.NZFieldValueDouble("Rate");
            BranchID        = rs.NZFieldValueInt("BranchID");
            BranchName      = rs.NZFieldValueString("BranchName");
            BranchNumber    = rs.NZFieldValueString("BranchNumber");
            DivisionID      = rs.NZFieldValueInt("DivisionID");
            DivisionName    = rs.NZFieldValueString("DivisionName");
            DivisionNumber  = rs.NZFieldValueString("DivisionNumber");
            BalanceSheetGroupID     = rs.NZFieldValueInt("BalanceSheetGroupID");
            BalanceSheetGroupName   = rs.NZFieldValueString("BalanceSheetGroupName");
            BalanceSheetGroupNumber = rs.NZFieldValueString("BalanceSheetGroupNumber");
            TaxCodeID               = rs.NZFieldValueInt("TaxCodeID");
            TaxExemptCodeID         = rs.NZFieldValueInt("TaxExemptCodeID");
            Taxable                 = rs.FieldValueBool("Taxable");
            OverrideTaxable         = rs.FieldValueBool("OverrideTaxable");
            TaxCode                 = rs.NZFieldValueString("TaxCode");
            BillingEnabled          = rs.FieldValueBool("BillingEnabled");
            // Integers are cast straight to the enums. A value with no named member stays as that
            // number, and BillWith then shows "Base".
            BillWithID              = (MiscChargeBillWiths)rs.NZFieldValueInt("BillWithID");
            BillFrequencyID         = (MiscChargeBillFrequencies) rs.NZFieldValueInt("BillFrequencyID");
            BillStartDate           = rs.NZFieldValueDateTime("BillStartDate");
            BillEndDate             = rs.NZFieldValueDateTime("BillEndDate");
            BilledThruDate          = rs.NZFieldValueDateTime("BilledThruDate");
            Notes                   = rs.NZFieldValueString("Notes");
            CreatorID               = rs.NZFieldValueString("CreatorID");
            Method                  = rs.FieldValueInt("Method");
            // NULL here means no minimum was set. A stored 0 still sets MinChargeSet, so 0 and
            // unset stay distinct.
            if (rs.FieldValueIsNull("PercentMinimumAmount"))
            {
                MinChargeSet = false;
                MinimumCharge = 0;
            }
            else
            {
                MinChargeSet = true;
                MinimumCharge = rs.FieldValueCurrency("PercentMinimumAmount");
            }
            // The maximum follows the same NULL-means-unset rule.
            if (rs.FieldValueIsNull("PercentMaximumAmount"))
            {
                MaxChargeSet = false;
                MaximumCharge = 0;
            }
            else
            {
                MaxChargeSet = true;
                MaximumCharge = rs.FieldValueCurrency("PercentMaximumAmount");
            }
        }

        /// <summary>
        /// Copies values field by field from oRVal into this instance. ParentID, BilledThruDate and
        /// Deleted are not among them, so those keep whatever this instance already held.
        /// </summary>
        public void Assign(CoSCMiscChargeDetail oRVal)
        {
            MiscChargeID = oRVal.MiscChargeID;
            ChargeCodeID = oRVal.ChargeCodeID;
            ChargeCode = oRVal.ChargeCode;
            Description = oRVal.Description;
            Quantity = oRVal.Quantity;
            Rate = oRVal.Rate;

            BranchID = oRVal.BranchID;
            BranchNumber = oRVal.BranchNumber;
            BranchName = oRVal.BranchName;

            DivisionID = oRVal.DivisionID;
            DivisionNumber = oRVal.DivisionNumber;
            DivisionName = oRVal.DivisionName;
	
	        BalanceSheetGroupID = oRVal.BalanceSheetGroupID;
            BalanceSheetGroupNumber = oRVal.BalanceSheetGroupNumber;
            BalanceSheetGroupName = oRVal.BalanceSheetGroupName;

            TaxCodeID = oRVal.TaxCodeID;
            TaxExemptCodeID = oRVal.TaxExemptCodeID;
            Taxable = oRVal.Taxable;
            OverrideTaxable = oRVal.OverrideTaxable;
            TaxCode = oRVal.TaxCode;

            BillingEnabled = oRVal.BillingEnabled;
            BillWithID = oRVal.BillWithID;
            BillFrequencyID = oRVal.BillFrequencyID;
            BillStartDate = oRVal.BillStartDate;
            BillEndDate = oRVal.BillEndDate;

            Notes = oRVal.Notes;
            CreatorID = oRVal.CreatorID;

            IsRelatedToEquipment = oRVal.IsRelatedToEquipment;
            Method = oRVal.Method;

            MaxChargeSet = oRVal.MaxChargeSet;
            MaximumCharge = oRVal.MaximumCharge;
            MinChargeSet = oRVal.MinChargeSet;
            MinimumCharge = oRVal.MinimumCharge;
        }

        /// <summary>
        /// Builds a fresh instance through the constructor and copies this one into it. The fields
        /// Assign skips therefore come out as 0, the default date and false.
        /// </summary>
        public Object Clone()
        {
            CoSCMiscChargeDetail obj = new CoSCMiscChargeDetail();
            obj.Assign(this);
            return obj;
        }
        /// <summary>
        /// Disabled billing always gives false. Always and once frequencies count as current. A
        /// period charge stops only after its end date has passed and billing has reached the day
        /// before that end date.
        /// </summary>
        public bool IsCurrent()
        {
            if (!this.BillingEnabled)
                return false;
            if (BillFrequencyID == MiscChargeBillFrequencies.BillAlways || BillFrequencyID == MiscChargeBillFrequencies.BillOnce)
                return true;
            // A period charge whose end date is Basic.DateNull never expires, and any frequency
            // not named above also falls through to true.
            if (BillFrequencyID == MiscChargeBillFrequencies.BillForPeriod && BillEndDate != Basic.DateNull)
            {
                // The end date is compared by day against today, while BilledThruDate is compared
                // with its time included. Example: with the end date ten days ago, billing through
                // the day before it gives false, and billing through twenty days ago gives true.
                if (BillEndDate.Date < System.DateTime.Today.Date)
                    if (BilledThruDate >= BillEndDate.AddDays(-1))
                        return false;
            }
            return true;
        }
    }
}
