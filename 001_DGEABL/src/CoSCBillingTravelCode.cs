using System;
using System.Linq;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgId("CoSCBillingTravelCode_NET.CoSCBillingTravelCode")]
    public class CoSCBillingTravelCode : DG.Utils.ICoCollectable
    {
        private const string ME_NAME = nameof(CoSCBillingTravelCode);

        /// <summary>
        /// Identifiers of the encouraged incremental billing methods
        /// </summary>
        public enum IncrementalBillingOptions
        {
            BillActual,
            BillIncrements,
        };

        /// <summary>
        /// Identifiers of the supported incremental rounding options
        /// </summary>
        public enum IncrementalRoundingOption
        {
            Nearest,
            NextHighest,
            NextLowest
        };

        /// <summary>
        /// Unique Billing Travel Code Identifier
        /// </summary>
        public int BillingTravelCodeID { get; set; }

        /// <summary>
        /// The Billing Travel Code - Billing department friendly alias for the travel entry
        /// </summary>
        public string BillingTravelCode { get; set; } = string.Empty;

        /// <summary>
        /// Description of what the travel code pertains - Little more descriptive then the Code
        /// </summary>
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Specified base rate of this travel entry, Base Rate xN = Total
        /// </summary>
        public DG.DB.currency BaseRate { get; set; } = 0;

        /// <summary>
        /// Specified hourly rate of this travel entry, Hourly Rate xN = Total
        /// </summary>
        public DG.DB.currency HourlyRate { get; set; } = 0;

        /// <summary>
        /// Specified mileage rate of this travel entry, Mileage Rate xN = Total
        /// </summary>
        public DG.DB.currency MileageRate { get; set; } = 0;

        /// <summary>
        /// A flag to denote whether or not this travel entry is active.
        /// </summary>
        public bool Active { get; set; } = true;

        /// <summary>
        /// The incremental billing method to use
        /// </summary>
        public IncrementalBillingOptions IncrementalBillingOption { get; set; }

        /// <summary>
        /// The number of hours this encouraged billing preference is based off of - ie 0.25 (15 min), or 0.50 (30 min)
        /// </summary>
        public double TravelIncrementPeriod { get; set; }

        /// <summary>
        /// The rounding option to use from actual hours to incremental hours
        /// </summary>
        public IncrementalRoundingOption TravelRoundingOption { get; set; }
        
        /// <summary>
        /// This method is called to load this instances properties from
        /// the database.
        /// </summary>
        /// <param name="lBillingTravelCodeID">Unique identifier of the travel code to load</param>
        public void Load(int lBillingTravelCodeID)
        {
            // Load leaves every property unchanged when the ID is zero or negative, or when the
            // query returns no result set.
            DG.DB.Results oRs = null;
            DG.DB.SQLString sqlString = null;

            if (lBillingTravelCodeID > 0)
            {
                sqlString = new DG.DB.SQLString();
                sqlString.Reset();
                // The column list here must stay in step with the fields read below and with the
                // columns written by Save.
                sqlString.Append("SELECT b.BillingTravelCode, b.Description, b.BaseTravelRate, b.HourlyTravelRate, b.MileageTravelRate, b.Active, b.IncrementalBillingOption, b.TravelIncrementPeriod, b.TravelRoundingOption FROM SCBillingTravelCodes b WHERE BillingTravelCodeID = [@BillingTravelCodeID]");
                sqlString.addInt("@BillingTravelCodeID", lBillingTravelCodeID);

                if (DG.DB.Connection.ExecuteSQLStringWithRs(sqlString, out oRs))
                {
                    {
                        BillingTravelCodeID = lBillingTravelCodeID;
                        BillingTravelCode = oRs.FieldValueString("BillingTravelCode");
                        Description = oRs.FieldValueString("Description");
                        BaseRate = oRs.FieldValueCurrency("BaseTravelRate");
                        HourlyRate = oRs.FieldValueCurrency("HourlyTravelRate");
                        MileageRate = oRs.FieldValueCurrency("MileageTravelRate");
                        // The stored integers are cast straight to the enums, so the enum member
                        // values must match what is stored; values with no matching member are not
                        // rejected.
                        IncrementalBillingOption = (IncrementalBillingOptions)oRs.FieldValueInt("IncrementalBillingOption");
                        // The NZ readers are used only for the increment period and rounding
                        // option, so these two columns may be null.
                        TravelIncrementPeriod = oRs.NZFieldValueDouble("TravelIncrementPeriod");
                        TravelRoundingOption = (IncrementalRoundingOption)oRs.NZFieldValueInt("TravelRoundingOption");
                        Active = oRs.FieldValueBool("Active");
                    }
                }
                // Results are closed even when the query failed, so the handle does not stay open.
                DG.DB.Connection.CloseResults(oRs);
                sqlString = null;
            }
        }


        /// <summary>
        /// Performs a save of the travel code
        /// </summary>
        public int Save()
        {
            // Becomes true once the transaction is open and is reset by CommitTrans; the finally
            // block rolls back only while it is still set.
            bool lTrans = false;
            try
            {
                DG.DB.SQLStatement sqlStmt = new DG.DB.SQLStatement();
                sqlStmt.Reset("SCBillingTravelCodes");
                sqlStmt.addString("BillingTravelCode", this.BillingTravelCode);
                sqlStmt.addString("Description", this.Description);
                sqlStmt.addCurrency("BaseTravelRate", this.BaseRate);
                sqlStmt.addCurrency("HourlyTravelRate", this.HourlyRate);
                sqlStmt.addCurrency("MileageTravelRate", this.MileageRate);
                sqlStmt.addInt("IncrementalBillingOption", (int)this.IncrementalBillingOption);
                sqlStmt.addDouble("TravelIncrementPeriod", this.TravelIncrementPeriod);
                sqlStmt.addInt("TravelRoundingOption", (int)this.TravelRoundingOption);
                sqlStmt.addBool("Active", this.Active);
                sqlStmt.addString("UpdatorID", DG.Environment.Common.AppUserName);
                // The major code copies the travel code and the minor code is always "0", so each
                // saved row is written as the current revision.
                sqlStmt.addString("BillingTravelCodeMajor", this.BillingTravelCode);
                sqlStmt.addString("BillingTravelCodeMinor", "0");
                sqlStmt.addBool("CurrentRev", true);
                // Prepared strings pass GETDATE() as SQL, so the database server's clock stamps
                // the update rather than the client's.
                sqlStmt.addPreparedString("LastUpdate", "GETDATE()");

                // The same transaction name is used for begin, commit and rollback so the calls
                // pair up.
                DG.DB.Connection.BeginTrans(ME_NAME + "Save" + "SCBillingTravelCode", ref lTrans);
                // An ID equal to the null-ID sentinel means a new row; any other value updates the
                // existing row by ID.
                if (this.BillingTravelCodeID != DG.DB.Utils.Basic.IDNull)
                {
                    sqlStmt.Where.Append("BillingTravelCodeID = [@BillingTravelCodeID]");
                    sqlStmt.Where.addInt("@BillingTravelCodeID", BillingTravelCodeID);

                    DG.DB.Connection.ExecuteStatement(sqlStmt, DG.DB.SQLStatement.StatementType.ESQLUpdate, false);
                }
                else
                {
                    // Creator and create date are written only on insert, so updates keep the
                    // original creation stamp.
                    sqlStmt.addString("CreatorID", DG.Environment.Common.AppUserName);
                    sqlStmt.addPreparedString("CreateDate", "GETDATE()");
                    // The insert returns the new identity, which is stored here so a later Save
                    // updates this row instead of inserting again.
                    this.BillingTravelCodeID = DG.DB.Connection.ExecuteStatement(sqlStmt, DG.DB.SQLStatement.StatementType.ESQLInsert, true);
                }
                sqlStmt = null;
                DG.DB.Connection.CommitTrans(ME_NAME + "Save" + "SCBillingTravelCode", ref lTrans);

            }
            finally
            {
                // Reached with the flag still set only if an exception escaped before the commit;
                // the exception still propagates after the rollback.
                if (lTrans)
                    DG.DB.Connection.RollbackTrans(ME_NAME + "Save" + "SCBillingTravelCode", true);
            }
            // Returns the ID, which is newly assigned after an insert and unchanged after an
            // update.
            return BillingTravelCodeID;
        }
    }
}
