/*
 * Deletes a stored billing together with all of its child rows in one transaction, and works out
 * the next rate of a contract billing line. SC_DeleteQBilling forwards to the private
 * DeleteQBilling. DeleteQBilling builds a single batch of DELETE statements, binds one BillingID
 * parameter and runs the batch between BeginTrans and CommitTrans. CalcNextRate chooses its
 * formula from a method code. For percent increases it rounds with RoundRate or RoundUpRate,
 * depending on a registry setting. For the contract detail method it calls a stored procedure once
 * per equipment object, and later calls for that object keep the current rate.
 */
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using System;

namespace DG.EA.BL
{
    internal partial class SCBillings
    {
        #region DeleteQBilling
        /// <summary>
        /// Deletes Contract Billing by BillingID.
        /// </summary>
        public static void SC_DeleteQBilling(int lBillingID)
        {
            // Public entry point with no logic of its own; the work and the transaction handling
            // happen in DeleteQBilling.
            DeleteQBilling(lBillingID);
        }

        /// <summary>
        /// Deletes Contract Billing by BillingID.
        /// </summary>
        private static void DeleteQBilling(int lBillingID)
        {
            // BeginTrans and CommitTrans update this flag by reference, and the finally block
            // rolls back whenever it is still true, so its value after CommitTrans decides whether
            // a rollback follows.
            bool bTransNested = false;

            try
            {
                Connection.BeginTrans("DeleteQBilling", ref bTransNested);

                //BillingMisc Tax and Charges
                SQLString SqlString = new SQLString(); //SQL String Creation and Execution
                // The statements run in the order they are appended, and child tables are emptied
                // before the tables their filters depend on.
                SqlString.Append("DELETE SCQBillingTaxDetails WHERE BillingID = [@BillingID] ");
                SqlString.Append("DELETE SCQBillingOverages WHERE BillingID = [@BillingID] ");
                SqlString.Append("DELETE SCQBillingBases WHERE BillingID = [@BillingID] ");

                //Leases
                SqlString.Append("DELETE SCQBillingLeases WHERE BillingID = [@BillingID] ");

                //Meter Groups
                SqlString.Append("DELETE FROM SCQBillingMeterGroupOverages WHERE BillingMeterGroupID IN (SELECT BillingMeterGroupID FROM SCQBillingMeterGroups WHERE BillingID = [@BillingID]) ");
                // These deletes find their rows through SCQBillingMeterGroups, so they must run
                // before the meter groups are deleted further down; otherwise the subquery matches
                // nothing and the rows are left behind.
                SqlString.Append("DELETE FROM SCQBillingMeterBaseCycleCharges WHERE BillingMeterGroupID IN (SELECT BillingMeterGroupID FROM SCQBillingMeterGroups WHERE BillingID = [@BillingID]) ");
                SqlString.Append("DELETE FROM SCQBillingMeters WHERE BillingMeterGroupID IN (SELECT BillingMeterGroupID FROM SCQBillingMeterGroups WHERE BillingID = [@BillingID]) ");

                //Equipment
                SqlString.Append("DELETE SCQBillingEquipmentMiscChargeCycleCharges WHERE BillingEquipmentID IN (SELECT BillingEquipmentID FROM SCQBillingEquipments WHERE BillingID = [@BillingID])  ");
                // Filtered through SCQBillingEquipments, so it has to come before the
                // SCQBillingEquipments delete two lines below.
                SqlString.Append("DELETE SCQBillingEquipmentMiscCharges  WHERE BillingEquipmentID IN (SELECT BillingEquipmentID FROM SCQBillingEquipments WHERE BillingID = [@BillingID])  ");
                SqlString.Append("DELETE SCQBillingEquipmentBaseCycleCharges WHERE BillingID = [@BillingID] ");
                SqlString.Append("DELETE SCQBillingEquipments WHERE BillingID = [@BillingID] ");

                // Also selects through SCQBillingMeterGroups, which is why it sits above the meter
                // group delete.
                SqlString.Append("DELETE FROM SCQBillingOvgCharges WHERE BillingMeterGroupID IN (SELECT BillingMeterGroupID FROM SCQBillingMeterGroups WHERE BillingID = [@BillingID]) ");
                SqlString.Append("DELETE SCQBillingMeterGroupOverageCycleCharges WHERE BillingID = [@BillingID] ");
                SqlString.Append("DELETE SCQBillingMeterGroupBaseCycleCharges WHERE BillingID = [@BillingID] ");

                //Meter Groups
                SqlString.Append("DELETE SCQBillingMeterGroups WHERE BillingID = [@BillingID] ");

                //Contract Misc Charges
                SqlString.Append("DELETE SCQBillingContractMiscChargeCycleCharges WHERE BillingID = [@BillingID] ");
                SqlString.Append("DELETE SCQBillingContractMiscCharges  WHERE BillingID = [@BillingID] ");
                SqlString.Append("DELETE SCQBillingContractBaseCycleCharges WHERE BillingID = [@BillingID] ");

                //Overage Minimum
                SqlString.Append("DELETE SCQBillingContractOverageMinimumDistributions WHERE BillingID = [@BillingID] ");
                SqlString.Append("DELETE SCQBillingContractOverageMinimumMeterGroups WHERE BillingID = [@BillingID] ");
                SqlString.Append("DELETE SCQBillingContractOverageMinimumDetails WHERE BillingID = [@BillingID] ");
                SqlString.Append("DELETE SCQBillingContractOverageMinimums WHERE BillingID = [@BillingID] ");

                //Contract
                SqlString.Append("DELETE SCQBillingContracts WHERE BillingID = [@BillingID] ");

                //Q Billing
                SqlString.Append("DELETE SCQBillings WHERE BillingID = [@BillingID] ");

                // A single parameter value serves every [@BillingID] placeholder in the batch.
                SqlString.addInt("@BillingID", lBillingID);

                // The whole batch runs in one call; if it throws, CommitTrans is skipped and the
                // finally block decides on rollback.
                Connection.ExecuteSQLString(SqlString);
                SqlString = null;

                Connection.CommitTrans("DeleteQBilling", ref bTransNested);

            }
            finally
            {
                if (bTransNested) { Connection.RollbackTrans("DeleteQBilling", bTransNested); }
            }
        }

        #endregion

        #region CalcNextRate

        /// <summary>
        /// Calculate the next rate according to the percent or the next rate was got from the contract detail object
        /// </summary>
        private static currency CalcNextRate(double dbCurRate, double dbCurUnitRate, int iRateDetailID, int iMethod, double dbRateIncreaseValue, int iRoundNoDigits, int lContractDetailID, double dblQuantity, CoSCBillingContract oBillingContract, CoSCBillingEquipment oBillingEquipment = null)
        {
            currency dbRate = (currency)0;
            DG.DB.Command oDGCommand = null;

            // Quantity counts only above 1, or at exactly 1 with a nonzero unit rate, and only
            // when a rate detail ID is set. For example, quantity 3 gives true, quantity 1 with
            // unit rate 0 gives false, and quantity 0.5 gives false.
            bool blHasQuantity = ((dblQuantity > 1 || (dblQuantity == 1 && dbCurUnitRate != 0)) && iRateDetailID != Basic.IDNull);

            switch (iMethod)
            {
                case ((int)NextRateMethodTypes.AmountUnitValue):    // Amount
                    if (blHasQuantity)
                    {   // If we have quantity and the unit rate <> 0, new rate = current rate + (value * quantity)
                        // Example: current rate 100, increase 5, quantity 3 gives 100 + 15 = 115.
                        dbRate = (currency)(dbCurRate + (dbRateIncreaseValue * dblQuantity));
                    }
                    else
                    {   // Other case
                        // Example: current rate 100, increase 5 gives 105.
                        dbRate = (currency)(dbCurRate + dbRateIncreaseValue);
                    }
                    break;
                case ((int)NextRateMethodTypes.FixedValue): // Fixed value
                    // The current rate is ignored; the increase value becomes the new rate.
                    dbRate = (currency)dbRateIncreaseValue;

                    break;
                case ((int)NextRateMethodTypes.PercentOfUnitRate): // Percent

                    // When it has Quantity then divide first, because unit rate is always kept NOT divided in database, after that multiply (quantity * rate)
                    currency dblCurUnitRate = (currency)dbCurRate;

                    if (blHasQuantity)
                    {
                        // Example: a current rate of 300 for quantity 3 becomes a unit rate of
                        // 100.
                        dblCurUnitRate = (currency)(dbCurRate / dblQuantity);
                    }

                    // round up or down...
                    if (DG.DB.Utils.Core.GetRegValueEZBool(DG.DB.Utils.Core.REG_SUBKEY_ENUM.SC, "EnableContractBillingsRoundUp"))
                    {
                        // The increase value is a fraction, so 0.05 means 5%. For example, 100 *
                        // 1.05 = 105, rounded up to iRoundNoDigits places.
                        dbRate = RoundUpRate((currency)((double)dblCurUnitRate * (1 + dbRateIncreaseValue)), iRoundNoDigits);
                    }
                    else
                    {
                        // Same product as above, rounded to nearest with RoundRate.
                        dbRate = RoundRate((currency)((double)dblCurUnitRate * (1 + dbRateIncreaseValue)), iRoundNoDigits);
                    }

                    // multiply with quantity...
                    if (blHasQuantity)
                    {
                        // Scales the rounded unit rate back up, so 105 with quantity 3 gives 315.
                        // Rounding is applied per unit, not to the total.
                        dbRate = (currency)((double)dbRate * (double)dblQuantity);
                    }

                    break;
                case ((int)NextRateMethodTypes.ContractDetail):  // Contract Detail
                    // The lookup runs only for equipment lines not yet marked as updated.
                    // Contract-level calls and repeat calls fall to the else branch and keep the
                    // current rate.
                    if (oBillingEquipment != null && !oBillingEquipment.UpdatedToCurrentItemContractRate)
                    {
                        oDGCommand = new DG.DB.Command();
                        oDGCommand.SetProcedure("SC_Contract_GetCurrentItemRate");
                        // Falls back to the equipment's item ID when no item ID is set.
                        oDGCommand.AddInt("@vi_ItemID", oBillingEquipment.ItemID != Basic.IDNull ? oBillingEquipment.ItemID : oBillingEquipment.EquipmentItemID);
                        oDGCommand.AddInt("@vi_BillCodeID", oBillingEquipment.BillCodeID);
                        oDGCommand.AddInt("@vi_BillingCycleID", oBillingContract.BaseBillingCycleID);
                        oDGCommand.AddInt("@vi_BaseRatePeriod", (int)oBillingContract.BaseRatePeriod);
                        oDGCommand.AddInt("@vi_BaseRatePeriodType", (int)oBillingContract.BaseRatePeriodType);
                        oDGCommand.AddInt("@vi_ServiceHourCodeID", oBillingEquipment.ServiceHourCodeID);
                        oDGCommand.AddCurrency("@vm_CurrentBaseRate", (currency)dbCurRate);
                        oDGCommand.AddInt("@vi_ContractDetailID", lContractDetailID);
                        oDGCommand.AddCurrency("@rm_NextRate", (currency)0, DG.DB.Command.ParameterDirection.Output);
                        oDGCommand.AddInt("@ri_ItemContractRateID", 0, DG.DB.Command.ParameterDirection.Output);
                        oDGCommand.AddBool("@rb_RateFound", false, DG.DB.Command.ParameterDirection.Output);
                        // After this call the output parameters hold the found rate, its rate ID
                        // and whether a rate was found.
                        Connection.ExecuteCommand(oDGCommand);

                        // Default to 1
                        if (dblQuantity == 0)
                        {
                            // Treats zero quantity as one, so a found rate is not multiplied down
                            // to zero.
                            dblQuantity = 1;
                        }

                        // When we get rate by Item Contract Rate table, then use the getting rate times with quantity.
                        if (oDGCommand.NZParameterBool("@rb_RateFound"))
                        {
                            // Example: a found rate of 40 with quantity 2.5 gives 100, then
                            // rounded as currency.
                            dbRate = Numeric.RoundCurrency((currency)((double)oDGCommand.NZParameterCurrency("@rm_NextRate") * dblQuantity));
                        }
                        else
                        {
                            dbRate = (currency)dbCurRate;
                        }

                        // The flag is set even when no rate was found, so later calls for this
                        // equipment do not query again.
                        oBillingEquipment.UpdatedToCurrentItemContractRate = true;

                        oDGCommand = null;
                    }
                    else
                    {
                        dbRate = (currency)dbCurRate;
                    }

                    break;
            }

            // Stays 0 when iMethod matches none of the four cases.
            return dbRate;
        }

        /// <summary>
        /// A negative iDigits rounds to tens, hundreds and so on. For example, 1234 with iDigits -1
        /// becomes 123.4, then 123, then 1230. Otherwise Math.Round uses its default
        /// midpoint-to-even rule.
        /// </summary>
        private static currency RoundRate(currency cRate, int iDigits)
        {
            if (iDigits < 0)
            {
                cRate = ((currency)((double)cRate * Math.Pow(10, iDigits)));
                cRate = (currency)Math.Round((double)cRate);
                cRate = ((currency)((double)cRate / Math.Pow(10, iDigits)));
            }
            else
            {
                cRate = (currency)Math.Round((double)cRate, iDigits);
            }
            return cRate;
        }

        /// <summary>
        /// Rounds toward positive infinity at iDigits places, for positive and negative iDigits
        /// alike. For example, 12.341 with iDigits 2 becomes 1234.1, then 1235, then 12.35.
        /// </summary>
        private static currency RoundUpRate(currency cRate, int iDigits)
        {
            cRate = ((currency)((double)cRate * Math.Pow(10, iDigits)));
            cRate = (currency)Math.Ceiling((double)cRate);
            cRate = ((currency)((double)cRate / Math.Pow(10, iDigits)));

            return cRate;
        }
        #endregion
    }
}
