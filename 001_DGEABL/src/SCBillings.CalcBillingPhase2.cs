/*
 * Computes the second phase of billing for one contract held in memory. It fetches accumulated
 * copies, has meter group base rates calculated, prices each meter group's overage through its
 * rate tiers, and derives the contract-level adjustments. It then spreads contract and group
 * amounts down to meter groups, meters and equipment, and finally totals the misc charges. The
 * public Phase2 overloads drive the sequence and call DistributeToEquipmentAndMeters only after
 * overage amounts and ContractAdjOverageAmount are set, because it splits them, and before the
 * misc charges, which read the distributed equipment amounts. All state lives on the contract
 * object and its child collections, which are changed in place, and several totals are added to
 * rather than reset. Every split follows one pattern: proportional rounded shares, with the
 * rounding leftover placed on the largest recipient so the parts sum exactly to the whole.
 */
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using System;

namespace DG.EA.BL
{
    partial class SCBillings
    {
        /// <summary>
        /// Splits ContractAdjOverageAmount across meter groups. For each group it then splits
        /// overage, the adjustment share, billable copies and used covered copies across the
        /// group's meters, and may true up meter-level base charges. Last, it splits
        /// ContractAdjBaseAmount across parent equipment. Results go into the Dist fields on
        /// groups, meters, equipment and base cycle charges, and iMode is not read here. In preview
        /// mode the base true-up is skipped, and a group with no meters ends the whole method
        /// early.
        /// </summary>
        public static void SC_CalcBillingForContract_Phase2_DistributeToEquipmentAndMeters(CoSCBillingContract oBillingContract, bool bPreviewMode, int iMode)
        {
            //distribute some record-level details to equipment and/or meters
            if (oBillingContract.ContractAdjOverageAmount != 0)
            {
                // Running sum of the rounded group shares, compared with the whole afterwards so
                // the rounding leftover can be placed.
                currency totalContractAdjOverageDist = 0;
                //next section handles the MAIN reason for having to distribute to the meter group because we need to 
                //know how much $ should be added to each equipment within a meter group
                double largestMeterCount = 0;
                int largestMeterGroupIndex = Consts.INDEX_INVALID;
                for (int i = 0; i < oBillingContract.MeterGroups.Count; i++)
                {
                    CoSCBillingMeterGroup mg = oBillingContract.MeterGroups[i];
                    double distPercent = 0;
                    // Groups share by counted copies: with contract Copies of 100 and groups of 60
                    // and 40, an adjustment of 10.00 splits into 6.00 and 4.00.
                    if (oBillingContract.Copies != 0)
                    {
                        distPercent = mg.CountedCopies / oBillingContract.Copies;
                    }
                    else
                    {
                        // With no contract copies at all, the split is even, so three groups each
                        // get a third.
                        distPercent = (double)1 / oBillingContract.MeterGroups.Count;
                    }
                    //next section checks for perpage stuff to the meter group
                    mg.DistContractAdjOverageAmount = Numeric.RoundCurrency(distPercent * oBillingContract.ContractAdjOverageAmount);

                    totalContractAdjOverageDist += mg.DistContractAdjOverageAmount;
                    // Because the test is >=, ties go to the later group, and a group with zero
                    // counted copies still beats the starting value of 0.
                    if (mg.CountedCopies >= largestMeterCount)
                    {
                        largestMeterCount = mg.CountedCopies;
                        largestMeterGroupIndex = i;
                    }
                }
                // If the rounded shares miss the whole, for example thirds of 10.00 rounding to
                // 3.33 each for 9.99, the 0.01 gap is added to the group with the most counted
                // copies so the group shares total exactly ContractAdjOverageAmount.
                if (oBillingContract.ContractAdjOverageAmount != totalContractAdjOverageDist)
                {
                    oBillingContract.MeterGroups[largestMeterGroupIndex].DistContractAdjOverageAmount =
                            oBillingContract.MeterGroups[largestMeterGroupIndex].DistContractAdjOverageAmount +
                            oBillingContract.ContractAdjOverageAmount - totalContractAdjOverageDist;
                }
            }

            // Second pass, per group: spreads the group values over its meters with the same
            // share-and-leftover pattern, and gathers what the base true-up needs.
            for (int i = 0; i < oBillingContract.MeterGroups.Count; i++)
            {
                CoSCBillingMeterGroup mg = oBillingContract.MeterGroups[i];

                // Per-group sums of the rounded meter shares, each compared with its group value
                // after the meter loop.
                currency totalMeterOverageDist = 0;
                currency totalMeterContractAdjOverageDist = 0;
                double totalMeterBillableCopiesDist = 0;
                double totalMeterUsedCoveredCopiesDist = 0;

                // bDidTrueup comes from the group true-up call, and bBaseNeedsTrueup is filled by
                // that call through ref and later decides which base cycle charge is reused.
                // bApplyMetersBaseTrueup is set when a meter's distributed covered copies differ
                // from its billed balance.
                bool bDidTrueup = false;
                bool bBaseNeedsTrueup = false;
                bool bApplyMetersBaseTrueup = false;
                // Sum of the meters' TempBilledCoveredCopiesBalance. The true-up below runs only
                // when this equals the group's UsedCoveredCopies, which makes the per-meter copy
                // differences net to zero.
                double tempMeterAmountNeedingTrueup = 0;

                //we added the PreviewMode because UsedCoveredCopies can be wrong in preview mode because record stuff still has to happen
                //so trying to test for UsedCoveredCopies vs TempBilledCoveredCopies will always fail because that data has not been persisted yet
                //this means we need to skip the equipment balance checks and this means that we may get to this point without have anymore data to distribute
                if (!bPreviewMode)
                {
                    // Called only outside preview, so in preview bDidTrueup stays false and no
                    // meter base true-up happens for any group.
                    bDidTrueup = mg.DoMeterGroupBaseAmountTrueUpOnMeters(oBillingContract, ref bBaseNeedsTrueup);
                }

                // This leaves the whole method, not just this group, so later groups and the
                // contract base adjustment split at the end are not processed.
                if (mg.Meters.Count == 0 && bPreviewMode)
                {
                    return;
                }
                
                // The meter loop is skipped when the group has nothing to spread. The leftover
                // checks below still run and compare against zero totals.
                if (mg.CountedCopies != 0 || mg.OverageAmount != 0 || mg.BillableCopies != 0 || mg.UsedCoveredCopies != 0 || mg.DistContractAdjOverageAmount != 0)
                {
                    for (int j = 0; j < mg.Meters.Count; j++)
                    {
                        CoSCBillingMeter m = new CoSCBillingMeter();
                        m = mg.Meters[j];
                        if (mg.CountedCopies != 0)
                        {
                            // The meter's share of the group by counted copies, e.g. 300 of 1200
                            // copies gives 0.25.
                            m.DistPercent = m.CountedCopies / mg.CountedCopies;
                        }
                        else
                        {
                            // Even split by MeterCount when the group counted nothing.
                            m.DistPercent = (double)1 / mg.MeterCount;
                        }

                        // The meter's rounded overage share is also added onto its equipment's
                        // DistOverageAmount, so equipment with several meters accumulates the sum
                        // of their shares.
                        m.DistOverageAmount = Numeric.RoundCurrency(m.DistPercent * mg.OverageAmount);
                        //next section checks for perpage stuff to the equipment
                        m.BillingEquipment.DistOverageAmount = m.BillingEquipment.DistOverageAmount + m.DistOverageAmount;
                        //next section checks for percent stuff to the contract adj
                        m.DistContractAdjOverageAmount = Numeric.RoundCurrency(m.DistPercent * mg.DistContractAdjOverageAmount);
                        //next section checks for percent stuff to the counted copies
                        m.DistBillableCopies = Math.Round(m.DistPercent * mg.BillableCopies);
                        // Copy shares are rounded to whole copies with Math.Round, whose default
                        // sends halves to the even number, so 2.5 becomes 2 and 3.5 becomes 4.
                        m.DistUsedCoveredCopies = Math.Round(m.DistPercent * mg.UsedCoveredCopies);
                        
                        // The rounded shares are accumulated so the leftover can be measured once
                        // the loop ends.
                        totalMeterOverageDist += m.DistOverageAmount;
                        totalMeterContractAdjOverageDist += m.DistContractAdjOverageAmount;
                        totalMeterBillableCopiesDist += m.DistBillableCopies;
                        totalMeterUsedCoveredCopiesDist += m.DistUsedCoveredCopies;

                        // Tracks the meter with the most counted copies on the group itself. The
                        // test starts from whatever LargestCountedCopiesMeterValue already holds,
                        // and >= lets later meters win ties. The stored index receives the
                        // leftovers below.
                        if (m.CountedCopies >= mg.LargestCountedCopiesMeterValue)
                        {
                            mg.LargestCountedCopiesMeterValue = m.CountedCopies;
                            mg.LargestCountedCopiesIndex = j;
                        }

                        tempMeterAmountNeedingTrueup += m.TempBilledCoveredCopiesBalance;

                        // Flags the meter base true-up only when the group true-up ran and at
                        // least one meter's rounded covered-copy share differs from the covered
                        // copies already billed to it.
                        if (bDidTrueup && m.DistUsedCoveredCopies != m.TempBilledCoveredCopiesBalance)
                        {
                            bApplyMetersBaseTrueup = true;
                        }
                    }
                }
                // Each of these four checks puts the rounding leftover on the meter with the
                // largest counted copies so the meter shares sum exactly to the group value; e.g.
                // overage of 10.00 over three equal meters at 3.33 each leaves 0.01 for that
                // meter.
                if (mg.OverageAmount != totalMeterOverageDist)
                {
                    mg.Meters[mg.LargestCountedCopiesIndex].DistOverageAmount =
                            mg.Meters[mg.LargestCountedCopiesIndex].DistOverageAmount +
                            mg.OverageAmount - totalMeterOverageDist;
                }
                if (mg.DistContractAdjOverageAmount != totalMeterContractAdjOverageDist)
                {
                    mg.Meters[mg.LargestCountedCopiesIndex].DistContractAdjOverageAmount =
                            mg.Meters[mg.LargestCountedCopiesIndex].DistContractAdjOverageAmount +
                            mg.DistContractAdjOverageAmount - totalMeterContractAdjOverageDist;
                }
                // Billable copies work the same way: 100 copies over three equal meters round to
                // 33 each, and the extra copy lands on the largest meter.
                if (mg.BillableCopies != totalMeterBillableCopiesDist)
                {
                    mg.Meters[mg.LargestCountedCopiesIndex].DistBillableCopies =
                            mg.Meters[mg.LargestCountedCopiesIndex].DistBillableCopies +
                            mg.BillableCopies - totalMeterBillableCopiesDist;
                }
                // The true-up check below depends on this: once applied, the meters'
                // DistUsedCoveredCopies sum exactly to UsedCoveredCopies.
                if (mg.UsedCoveredCopies != totalMeterUsedCoveredCopiesDist && !bPreviewMode)
                {
                    mg.Meters[mg.LargestCountedCopiesIndex].DistUsedCoveredCopies =
                            mg.Meters[mg.LargestCountedCopiesIndex].DistUsedCoveredCopies +
                            mg.UsedCoveredCopies - totalMeterUsedCoveredCopiesDist;
                }
                // Running totals of the copies and money placed during the true-up. Both must be
                // back at zero after the last meter, or the exception below is thrown.
                double distTotalDistributedThusFarOnBaseTrueUp = 0;
                double distTotalDistributedSumMoneyThusFarOnBaseTrueUp = 0;
                // Runs only when a difference was flagged and the billed balances add up to the
                // group's covered copies, so the copy differences across meters sum to zero.
                if (bApplyMetersBaseTrueup && tempMeterAmountNeedingTrueup == mg.UsedCoveredCopies)
                {
                    for (int j = 0; j < mg.Meters.Count; j++)
                    {
                        CoSCBillingMeter m = mg.Meters[j];
                        CoSCBillingEquipment e = m.BillingEquipment;
                        // Meters whose share already matches their billed balance get nothing.
                        if (m.DistUsedCoveredCopies != m.TempBilledCoveredCopiesBalance)
                        {
                            double distCopies = 0;
                            currency distAmount = 0;
                            // Positive when the meter's share exceeds what was billed and negative
                            // when it falls short; e.g. a share of 120 against a balance of 100
                            // gives 20 copies, and at a BaseRatePerCopy of 0.01 that is 0.20.
                            distCopies = m.DistUsedCoveredCopies - m.TempBilledCoveredCopiesBalance;
                            distAmount = Numeric.RoundCurrency(distCopies * mg.BaseRatePerCopy);

                            CoSCBillingMeterBaseCycleCharge newBaseCycleCharge = null;
                            // Reuses the true-up charge recorded on an earlier pass and clears its
                            // Dist values first, since the amounts below are added with +=.
                            if (m.TrueUpBaseCycleChargeDetailIndex != Consts.INDEX_INVALID)
                            {
                                newBaseCycleCharge = m.BaseCycleCharges[m.TrueUpBaseCycleChargeDetailIndex];
                                newBaseCycleCharge.DistBaseAmount = 0;
                                newBaseCycleCharge.DistBilledCoveredCopies = 0;
                                newBaseCycleCharge.DistPercent = 0;
                            }
                            else if (bBaseNeedsTrueup)
                            {
                                // Otherwise, when the group true-up reported that base needs
                                // truing up, the charge whose base dates match the equipment's
                                // overage period is reused.
                                for (int k = 0; k < m.BaseCycleCharges.Count; k++)
                                {
                                    if (m.BaseCycleCharges[k].BaseFromDate == e.OverageFromDate && 
                                        m.BaseCycleCharges[k].BaseToDate == e.OverageToDate)
                                    {
                                        newBaseCycleCharge = m.BaseCycleCharges[k];
                                        break;
                                    }
                                }
                            }
                            // If no charge was found, one is built and appended. Its ID and list
                            // position are recorded on the meter, so the next pass takes the reuse
                            // branch above.
                            if (newBaseCycleCharge == null)
                            {
                                newBaseCycleCharge = new CoSCBillingMeterBaseCycleCharge();
                                // Without a base period on the equipment, a one-day range is used
                                // that ends at EndDateEx, or at BaseBilledThruDate when EndDateEx
                                // is empty; e.g. an EndDateEx of the 10th gives the 9th to the
                                // 10th.
                                if (e.BaseFromDate == Basic.DateNull)
                                {
                                    newBaseCycleCharge.BaseFromDate = e.EndDateEx == Basic.DateNull ? e.BaseBilledThruDate.AddDays(-1) : e.EndDateEx.AddDays(-1);
                                    newBaseCycleCharge.BaseToDate = e.EndDateEx == Basic.DateNull ? e.BaseBilledThruDate : e.EndDateEx;
                                }
                                else
                                {
                                    newBaseCycleCharge.BaseFromDate = e.BaseFromDate;
                                    newBaseCycleCharge.BaseToDate = e.BaseToDate;
                                }
                                newBaseCycleCharge.Accrual = oBillingContract.Accrual;
                                //NOTE!!! - Must start at 2 because when the equipment records are created 1 is always inserted above this point
                                // if you do -> newBaseCycleCharge.CycleChargeDetailID = m.BaseCycleCharges.Count + 1;
                                // you end up with ID's of 1 and 9999 come from the proc as a marker of the first and second record
                                // the processor converts 9999's to the newly created max identity
                                // so you end up with 1 and 2 instead of 1 and 3 because it thinks the ID's 1 and 2 are unique when they are not
                                if (m.BaseCycleCharges.Count > 0)
                                {
                                    // The next ID is one past the last charge's ID, so IDs 1 and 2
                                    // lead to 3, and an empty list starts at 1.
                                    newBaseCycleCharge.CycleChargeDetailID = m.BaseCycleCharges[m.BaseCycleCharges.Count-1].CycleChargeDetailID + 1;
                                }
                                else
                                {
                                    newBaseCycleCharge.CycleChargeDetailID = 1;
                                }
                                m.TrueUpBaseCycleChargeDetailID = newBaseCycleCharge.CycleChargeDetailID;
                                m.TrueUpBaseCycleChargeDetailIndex = m.BaseCycleCharges.Count;
                                m.BaseCycleCharges.Add(newBaseCycleCharge);
                            }

                            //this section checks for adjustment code to stick base to the last meter with a change in distributions
                            if (distTotalDistributedThusFarOnBaseTrueUp + distCopies == 0 && 
                                ((currency)distTotalDistributedSumMoneyThusFarOnBaseTrueUp + distAmount) != 0)
                            {
                                // When the copies placed so far come back to zero but the money
                                // does not, this meter takes exactly the negative of the money so
                                // far instead of its own rounded amount. For example, meters of
                                // +1, +1 and -2 copies whose amounts round to 0.01, 0.01 and -0.01
                                // give the third meter -0.02, so the money also nets to zero.
                                distAmount = (currency)(-distTotalDistributedSumMoneyThusFarOnBaseTrueUp);
                            }

                            // The meter, its equipment's meter group base and the chosen cycle
                            // charge all receive the same copies and amount, which keeps the three
                            // levels in step.
                            m.DistBilledCoveredCopies += distCopies;
                            m.DistBaseAmount += distAmount;

                            m.BillingEquipment.DistMGBaseAmount += distAmount;
                            //WE DO NOT CHANGE ANY EQUIPMENT LEVEL COUNTS ON PURPOSE!!!!
                            //We do not have to decrement base because that happens on the overage cycle and will net out when the cycles true up
                            newBaseCycleCharge.DistBaseAmount += distAmount;
                            newBaseCycleCharge.DistBilledCoveredCopies += distCopies;
                            newBaseCycleCharge.DistPercent = 0;
                        
                            distTotalDistributedThusFarOnBaseTrueUp += distCopies;
                            // The money total is held as a double, but each step is added in
                            // currency before it is converted back.
                            distTotalDistributedSumMoneyThusFarOnBaseTrueUp = (double)((currency)distTotalDistributedSumMoneyThusFarOnBaseTrueUp + distAmount);
                        }
                    }
                    // Both totals must be zero after all meters. Anything left means the
                    // differences did not balance, and billing stops with the contract and group
                    // named in the message.
                    if (distTotalDistributedThusFarOnBaseTrueUp != 0 || distTotalDistributedSumMoneyThusFarOnBaseTrueUp != 0)
                    {
                        throw new ApplicationException("True up of meter group base rates has some issues for " + 
                            System.Environment.NewLine + "Contract: " + oBillingContract.ContractNumber +
                            System.Environment.NewLine + "Meter Group: " + mg.ContractMeterGroup +
                            System.Environment.NewLine + "Undistributed Copies: " + distTotalDistributedThusFarOnBaseTrueUp.ToString() +
                            System.Environment.NewLine + "Undistributed Amount: " + distTotalDistributedSumMoneyThusFarOnBaseTrueUp.ToString());
                    }
                }
            }

            // Third pass: spreads the contract base adjustment over equipment. This happens only
            // when base rates are summed per item or when the base comes solely from meter groups.
            if (oBillingContract.ContractAdjBaseAmount != 0)
            {
                if (oBillingContract.SumIndividualBaseRates ||
                    (oBillingContract.MGBaseAmount != 0 && oBillingContract.BaseAmount == 0))
                {
                    currency totalContractAdjBaseAmountDist = 0;

                    double largestBaseAmountEquipment = 0;
                    int largestBaseAmountEquipmentIndex = Consts.INDEX_INVALID;
                    for (int i = 0; i < oBillingContract.Equipments.Count; i++)
                    {
                        CoSCBillingEquipment e = oBillingContract.Equipments[i];  //CoSCBillingEquipment
                        // Child equipment is left out, so only parent items receive a share.
                        if (e.ContractDetailTypeID != Types.EquimentRecordTypes.CHILD_EQUIPMENT)
                        {
                            double distPercent = 0;
                            currency sumEquipBaseAmountAndSumMGBaseAmounts = oBillingContract.BaseAmount + oBillingContract.MGBaseAmount;  //currency
                            if (sumEquipBaseAmountAndSumMGBaseAmounts != 0)
                            {
                                // The share is the equipment's own base plus its distributed meter
                                // group base, divided by the contract's combined base; e.g. 150.00
                                // of 600.00 gives 0.25, so an adjustment of 20.00 yields 5.00.
                                distPercent = (double)(e.BaseAmount + e.DistMGBaseAmount) / (double)sumEquipBaseAmountAndSumMGBaseAmounts;
                            }
                            else
                            {
                                // With no base at all, the split is even over
                                // CountOfParentEquipment.
                                distPercent = (double)1 / oBillingContract.CountOfParentEquipment;
                            }
                            e.DistContractAdjBaseAmount = Numeric.RoundCurrency(distPercent * oBillingContract.ContractAdjBaseAmount);

                            totalContractAdjBaseAmountDist += e.DistContractAdjBaseAmount;
                            if (Math.Abs((double)sumEquipBaseAmountAndSumMGBaseAmounts) >= Math.Abs(largestBaseAmountEquipment))
                            {
                                largestBaseAmountEquipment = Math.Abs((double)sumEquipBaseAmountAndSumMGBaseAmounts);
                                largestBaseAmountEquipmentIndex = i;
                            }
                        }
                    }

                    // The rounding leftover goes onto the equipment at the index recorded in the
                    // loop, so the parts add up to ContractAdjBaseAmount.
                    if (oBillingContract.ContractAdjBaseAmount != totalContractAdjBaseAmountDist)
                    {
                        oBillingContract.Equipments[largestBaseAmountEquipmentIndex].DistContractAdjBaseAmount = 
                                oBillingContract.Equipments[largestBaseAmountEquipmentIndex].DistContractAdjBaseAmount +
                                oBillingContract.ContractAdjBaseAmount - totalContractAdjBaseAmountDist;
                    }
                }
            }
        }

        /// <summary>
        /// Shortcut for the overload below with preview mode off.
        /// </summary>
        public static void SC_CalcBillingForContract_Phase2(CoSCBillingContract oBillingContract)
        {
            SC_CalcBillingForContract_Phase2(oBillingContract, false);
        }

        /// <summary>
        /// Runs the phase in order: accumulated copies, meter group base rates, overage pricing per
        /// group, contract adjustments, distribution to meters and equipment, then misc charges.
        /// Later steps read what earlier steps write. For example, distribution needs
        /// ContractAdjOverageAmount, and the equipment misc charges read distributed amounts.
        /// </summary>
        public static void SC_CalcBillingForContract_Phase2(CoSCBillingContract oBillingContract, bool bPreviewMode)
        {
            // Accumulated copies are fetched only when the contract has expected copies; otherwise
            // AccumulatedCopies keeps its current value.
            if (oBillingContract.ExpCopies != 0)
            {
                // The procedure is queried as of the overage end date, falling back to the base
                // start date when there is no overage period.
                DateTime calcDate = oBillingContract.OverageToDate;
                if (calcDate == Basic.DateNull)
                {
                    calcDate = oBillingContract.BaseFromDate;
                }
                Command cmd = new Command();
                cmd.SetProcedure("SC_BillingContractAccumulatedCopies", 3);
                cmd.AddDate("@vd_Date", calcDate);
                cmd.AddID("@vi_ContractID", oBillingContract.ContractID);
                // Output parameter, read back once the command has executed.
                cmd.AddDouble("@rm_AccumulatedCopies", 0, Command.ParameterDirection.ParmOut);
                Connection.ExecuteCommand(cmd);
                oBillingContract.AccumulatedCopies = cmd.ParameterDouble("@rm_AccumulatedCopies");
                cmd = null;
            }

            //calc Meter Group base rates
            SC_CalcBillingForContract_Phase2_CalcMeterGroupBaseRatesForContract(oBillingContract, bPreviewMode, 1);

            // Prices overage per meter group. A group is skipped unless the contract bills overage
            // cycles and the group is flagged for billing.
            for (int m = 0; m < oBillingContract.MeterGroups.Count; m++)
            {
                //billing meter group lvl calcs
                CoSCBillingMeterGroup mg = oBillingContract.MeterGroups[m];

                if (oBillingContract.BillOverageCycles && mg.BillThisMeterGroup)
                {
                    switch (mg.OverageMethodID)
                    {
                        // Taking counted 1000 with covered 1200, and counted 1500 with covered
                        // 1200, this method gives 0 and 300. A method ID not listed here leaves
                        // BillableCopies as it was.
                        case (int)Types.BillingContractOverageMethod.USED_SUBTRACT_COVERED:
                            //choose larger of two numbers as zero, there can never be negative copies here
                            if ((mg.CountedCopies - mg.UsedCoveredCopies) < 0)
                            {
                                mg.BillableCopies = 0;
                            }
                            else
                            {
                                mg.BillableCopies = mg.CountedCopies - mg.UsedCoveredCopies;
                            }
                            break;
                        // Gives 1200 and 1500: when usage falls below coverage the covered copies
                        // are billed, and otherwise every counted copy is billed.
                        case (int)Types.BillingContractOverageMethod.ALL_USED_IF_NEGATIVE_CREDIT:
                            if ((mg.CountedCopies - mg.UsedCoveredCopies) < 0)
                            {
                                mg.BillableCopies = mg.UsedCoveredCopies;
                            }
                            else
                            {
                                mg.BillableCopies = mg.CountedCopies;
                            }
                            break;
                        // Gives -200 and 300. Negative billable copies are priced at the tier
                        // credit rate further down.
                        case (int)Types.BillingContractOverageMethod.ONLY_USE_TOP:
                            mg.BillableCopies = mg.CountedCopies - mg.UsedCoveredCopies;
                            break;
                    }
                    //Handle the implications of what the model will look like after rollover occurs since we calc on contract Phase 2.5 which comes after rollover
                    if (mg.NextOvgMethod != (int)Types.BillingContractOvgRollover.NONE)
                    {
                        for (int i = 0; i < mg.OvgCharges.Count; i++)
                        {
                            CoSCBillingOvgCharge ovg = mg.OvgCharges[i];
                            // Each tier's NextOvgRate is derived from its current OverageRate and
                            // the group's rollover method, increase value and rounding digits.
                            ovg.NextOvgRate = (double)CalcNextRate(ovg.OverageRate, 0, (int)Types.BillingContractOvgRateModificationMethod.NEW_RATE, mg.NextOvgMethod, mg.NextOvgRateIncreaseValue, mg.NextOvgRoundNoDigits, Basic.IDNull, 1, oBillingContract);
                        }
                    }
                    // tiersBilled counts the tiers that took copies and decides how EffectiveRate
                    // is set. bKeepLooping ends the tier walk after the tier that reaches the
                    // counted copies.
                    int tiersBilled = 0;
                    bool bKeepLooping = true;
                    int lastTierBilledIndex = Consts.INDEX_INVALID;
                    for (int i = 0; i < mg.OvgCharges.Count; i++)
                    {
                        CoSCBillingOvgCharge ovg = mg.OvgCharges[i];
                        CoSCBillingOvgCharge ovgNext = null;
                        // BilledCopies is cleared for each tier as the loop reaches it; tiers
                        // after an early break are not touched.
                        ovg.BilledCopies = 0;
                        if (mg.OvgCharges.Count > (i + 1))
                        {
                            ovgNext = mg.OvgCharges[i+1];
                        }

                        switch (mg.OvgChargeType)
                        {
                            // Single mode requires exactly one tier and gives it all billable
                            // copies.
                            case Types.BillingContractOvgChargeType.SINGLE:
                                if (mg.OvgCharges.Count == 0)
                                {
                                    throw new ApplicationException("Contract number: " + oBillingContract.ContractNumber + 
                                        " Missing its overage rates on meter group: " + mg.ContractMeterGroup);
                                }
                                if (mg.OvgCharges.Count > 1)
                                {
                                    throw new ApplicationException("Contract number: " + oBillingContract.ContractNumber + 
                                        " More than one rate tier but is set to single tier mode on meter group: " + mg.ContractMeterGroup);
                                }
                                ovg.BilledCopies = mg.BillableCopies;
                                tiersBilled = 1;
                                bKeepLooping = false;
                                break;
                            case Types.BillingContractOvgChargeType.TIERED:
                                // First tier example: a range ending at 1000, with counted 1500
                                // and covered 200, bills 1000 - 200 = 800. If the counted copies
                                // stay inside the tier, it bills all billable copies.
                                if (i == 0)
                                {
                                    tiersBilled++;
                                    if (mg.OverageMethodID != (int)Types.BillingContractOverageMethod.ALL_USED_IF_NEGATIVE_CREDIT)
                                    {
                                        if (ovg.RangeEnding <= mg.CountedCopies)
                                        {
                                            ovg.BilledCopies = ovg.RangeEnding - mg.UsedCoveredCopies;
                                        }
                                        else
                                        {
                                            ovg.BilledCopies = mg.BillableCopies;
                                        }
                                    }
                                    else
                                    {
                                        // Under ALL_USED_IF_NEGATIVE_CREDIT, the first tier bills
                                        // the billable copies capped at its range end.
                                        if (ovg.RangeEnding > mg.BillableCopies)
                                        {
                                            ovg.BilledCopies = mg.BillableCopies;
                                        }
                                        else
                                        {
                                            ovg.BilledCopies = ovg.RangeEnding;
                                        }
                                    }
                                }
                                else
                                {
                                    // Later tiers bill the part of the counted copies inside their
                                    // range. Continuing the example, a tier from 1000 to 2000
                                    // bills 1500 - 1000 = 500, for 1300 in total, which equals
                                    // counted minus covered.
                                    if (mg.CountedCopies > ovg.RangeStarting)
                                    {
                                        tiersBilled++;
                                        if (ovg.RangeEnding <= mg.CountedCopies)
                                        {
                                            ovg.BilledCopies = ovg.RangeEnding - ovg.RangeStarting;
                                        }
                                        else
                                        {
                                            ovg.BilledCopies = mg.CountedCopies - ovg.RangeStarting;
                                        }
                                    }
                                }
                                // The walk ends at the first tier whose range reaches the counted
                                // copies.
                                if (ovg.RangeEnding >= mg.CountedCopies)
                                {
                                    bKeepLooping = false;
                                }
                                break;
                            case Types.BillingContractOvgChargeType.COMBO:
                                // Combo bills all billable copies at one rate: the rate of the
                                // first tier whose range end reaches the counted copies, or of the
                                // last tier. Earlier tiers keep zero.
                                if (tiersBilled == 0)
                                {
                                    if (ovgNext == null || ovg.RangeEnding >= mg.CountedCopies)
                                    {
                                        ovg.BilledCopies = mg.BillableCopies;
                                        tiersBilled = 1;
                                        bKeepLooping = false;
                                    }
                                }
                                break;
                        }
                        // Set for every tier visited, so after the loop it holds the last tier
                        // visited rather than the last tier with copies.
                        lastTierBilledIndex = i;
                        if (ovg.BilledCopies != 0)
                        {
                            // Negative billable copies are priced at the credit rate only under
                            // ONLY_USE_TOP; the other methods bill nothing for them.
                            if (mg.BillableCopies < 0)
                            {
                                if (mg.OverageMethodID == (int)Types.BillingContractOverageMethod.ONLY_USE_TOP)
                                {
                                    ovg.AmountBilled = Numeric.RoundCurrency(ovg.CreditRate * ovg.BilledCopies);
                                }
                                else
                                {
                                    ovg.AmountBilled = 0;
                                }
                            }
                            else
                            {
                                ovg.AmountBilled = Numeric.RoundCurrency(ovg.OverageRate * ovg.BilledCopies);
                            }
                            // Added to the group and contract totals, which this method does not
                            // reset first.
                            mg.OverageAmount = mg.OverageAmount + ovg.AmountBilled;
                            oBillingContract.OverageAmount = oBillingContract.OverageAmount + ovg.AmountBilled;
                            // Also counted toward minimum billing when the group takes part and
                            // the contract has overage minimums.
                            if (mg.ApplyToMinimumBilling && oBillingContract.ContractOverageMinimums != null)
                            {
                                mg.OverageAmountForMinimum = mg.OverageAmountForMinimum + ovg.AmountBilled;
                                oBillingContract.OverageAmountForMinimum = oBillingContract.OverageAmountForMinimum + ovg.AmountBilled;
                            }
                        }
                        else
                        {
                            ovg.AmountBilled = 0;
                        }
                        if (bKeepLooping == false)
                            break;  //break out of loop
                    }
                    // With exactly one tier billed, the effective rate is that tier's rate, or its
                    // credit rate for negative copies under ONLY_USE_TOP.
                    if (tiersBilled == 1)
                    {
                        if (mg.BillableCopies < 0 && mg.OverageMethodID == (int)Types.BillingContractOverageMethod.ONLY_USE_TOP)
                        {
                            mg.EffectiveRate = mg.OvgCharges[lastTierBilledIndex].CreditRate;
                        }
                        else
                        {
                            mg.EffectiveRate = mg.OvgCharges[lastTierBilledIndex].OverageRate;
                        }
                    }
                    else if (mg.BillableCopies > 0)
                    {
                        // With several tiers, the rate is a blend; e.g. 800 copies at 0.01 and 500
                        // at 0.008 give 8.00 + 4.00 = 12.00, and 12.00 / 1300 is about 0.0092.
                        mg.EffectiveRate = (double)mg.OverageAmount / mg.BillableCopies;
                    }
                    else
                    {
                        mg.EffectiveRate = 0;
                    }
                }
                mg = null;
            }

            // Contract adjustments are computed only when an adjustment code is set.
            if (oBillingContract.ContractAdjCodeID != Basic.IDNull)
            {
                if (oBillingContract.BillBaseCycles)
                {
                    if (oBillingContract.BaseCyclesBilled > 0)
                    {
                        // A flat rate per billed base cycle plus a rounded percent of all base,
                        // clamped to the fee range; e.g. 5.00 × 2 cycles + 2% of 500.00 = 20.00,
                        // which is cut to a 15.00 maximum.
                        oBillingContract.ContractAdjBaseAmount = 
                            oBillingContract.ContractAdjBaseRate * oBillingContract.BaseCyclesBilled +
                            Numeric.RoundCurrency(oBillingContract.ContractAdjBasePercent * 
                                                  (oBillingContract.BaseAmount + oBillingContract.MGBaseAmount));
                        if (oBillingContract.ContractAdjBaseAmount > oBillingContract.ContractAdjBaseMaximumFee)
                        {
                            oBillingContract.ContractAdjBaseAmount = oBillingContract.ContractAdjBaseMaximumFee;
                        }
                        else if (oBillingContract.ContractAdjBaseAmount < oBillingContract.ContractAdjBaseMinimumFee)
                        {
                            oBillingContract.ContractAdjBaseAmount = oBillingContract.ContractAdjBaseMinimumFee;
                        }
                    }
                    else if (oBillingContract.BaseCycleCharges.Count > 0)
                    {
                        // Credit path for when no base cycles were billed but cycle charges exist.
                        if (oBillingContract.IssueCredit || oBillingContract.ProrateBillNowBase)
                        {
                            if (oBillingContract.IssueCredit)
                            {
                                // With IssueCredit, the amount starts from minus the rate times
                                // all billed base cycles. With only ProrateBillNowBase, the
                                // percent part is added to the value ContractAdjBaseAmount already
                                // holds.
                                oBillingContract.ContractAdjBaseAmount = 
                                    -(oBillingContract.ContractAdjBaseRate * oBillingContract.AllBaseCyclesBilled);
                            }
                            oBillingContract.ContractAdjBaseAmount += Numeric.RoundCurrency(oBillingContract.ContractAdjBasePercent * 
                                                                                            (oBillingContract.BaseAmount + oBillingContract.MGBaseAmount));
                            // Negating before and after the clamp applies the fee limits to the
                            // size of the credit: e.g. -19.00 becomes 19.00, is cut to a 15.00
                            // maximum, and comes back as -15.00.
                            oBillingContract.ContractAdjBaseAmount = -oBillingContract.ContractAdjBaseAmount;
                            if (oBillingContract.ContractAdjBaseAmount > oBillingContract.ContractAdjBaseMaximumFee)
                            {
                                oBillingContract.ContractAdjBaseAmount = oBillingContract.ContractAdjBaseMaximumFee;
                            }
                            else if (oBillingContract.ContractAdjBaseAmount < oBillingContract.ContractAdjBaseMinimumFee)
                            {
                                oBillingContract.ContractAdjBaseAmount = oBillingContract.ContractAdjBaseMinimumFee;
                            }
                            oBillingContract.ContractAdjBaseAmount = -oBillingContract.ContractAdjBaseAmount;
                        }
                    }
                }
                if (oBillingContract.BillOverageCycles && oBillingContract.OverageCyclesBilled > 0)
                {
                    // Overage uses the same formula: a rate per billed overage cycle plus a
                    // rounded percent of the contract OverageAmount totalled above, clamped to the
                    // overage fee range.
                    oBillingContract.ContractAdjOverageAmount = 
                        oBillingContract.ContractAdjOverageRate * oBillingContract.OverageCyclesBilled +
                        Numeric.RoundCurrency(oBillingContract.ContractAdjOveragePercent * oBillingContract.OverageAmount);
                    if (oBillingContract.ContractAdjOverageAmount > oBillingContract.ContractAdjOverageMaximumFee)
                    {
                        oBillingContract.ContractAdjOverageAmount = oBillingContract.ContractAdjOverageMaximumFee;
                    }
                    else if (oBillingContract.ContractAdjOverageAmount < oBillingContract.ContractAdjOverageMinimumFee)
                    {
                        oBillingContract.ContractAdjOverageAmount = oBillingContract.ContractAdjOverageMinimumFee;
                    }
                }
            }

            //now distribute to equipment and more recently added because we need the Meters to have the distributed bits at this step
            SC_CalcBillingForContract_Phase2_DistributeToEquipmentAndMeters(oBillingContract, bPreviewMode, 1);

            // The contract misc totals are rebuilt from scratch. Both contract-level and
            // equipment-level charges add to them below.
            oBillingContract.MiscChargeAmount = 0;
            oBillingContract.MiscChargeDescription = String.Empty;

            //billing contract lvl misc charges
            for (int i = 0; i < oBillingContract.MiscCharges.Count; i++)
            {
                CoSCBillingContractMiscCharge mc = oBillingContract.MiscCharges[i];

                // Percent charges are recomputed from their cycle charges; charges with other
                // methods keep the Amount already on them.
                if (mc.Method == (int)Types.BillingContractCycleCalcMethod.PERCENT)
                {
                    mc.Amount = 0;
                    for (int j = 0; j < mc.CycleCharges.Count; j++)
                    {
                        CoSCBillingContractMiscChargeCycleCharge cc = mc.CycleCharges[j];

                        cc.Amount = 0;
                        // BillWithID is a bit mask, and each set flag adds Rate times its amount;
                        // e.g. BASE and OVERAGE with rate 0.05, base 200.00 and overage 100.00
                        // give 10.00 + 5.00 = 15.00.
                        if (((int)cc.BillWithID & (int)Types.BillingContractCycleType.BASE) == (int)Types.BillingContractCycleType.BASE)
                        {
                            // With zero base and a minimum configured, the minimum amount is used
                            // in place of the percent.
                            if (oBillingContract.BaseAmount + oBillingContract.MGBaseAmount == 0 && mc.PercentMinimumAmountIsSet)
                            {
                                cc.Amount = cc.Amount + mc.PercentMinimumAmount;
                            }
                            else
                            {
                                cc.Amount = cc.Amount + Numeric.RoundCurrency(mc.Rate * 
                                                                              (oBillingContract.BaseAmount + oBillingContract.MGBaseAmount));
                            }
                        }
                        if (((int)cc.BillWithID & (int)Types.BillingContractCycleType.LEASE) == (int)Types.BillingContractCycleType.LEASE)
                        {
                            cc.Amount = cc.Amount + Numeric.RoundCurrency(mc.Rate * oBillingContract.LeaseAmount);
                        }
                        if (((int)cc.BillWithID & (int)Types.BillingContractCycleType.OVERAGE) == (int)Types.BillingContractCycleType.OVERAGE)
                        {
                            cc.Amount = cc.Amount + Numeric.RoundCurrency(mc.Rate * oBillingContract.OverageAmount);
                        }
                        mc.Amount = mc.Amount + cc.Amount;
                    }
                }

                // Zero amounts are skipped entirely, so they neither go through the min/max logic
                // nor reach the description.
                if (mc.Amount != 0)
                {
                    mc.ApplyMinMaxLogic(oBillingContract.IssueCredit);
                    oBillingContract.MiscChargeAmount = oBillingContract.MiscChargeAmount + mc.Amount;
                    oBillingContract.UpdateMiscChargeDescription(mc);
                }
            }

            // Equipment misc charges use the equipment's own amounts, including the Dist values
            // set during distribution, which is why this loop runs after it.
            for (int i = 0; i < oBillingContract.Equipments.Count; i++)
            {
                //billing equip lvl calcs
                CoSCBillingEquipment e = oBillingContract.Equipments[i];
                e.MiscChargeAmount = 0;

                for (int j = 0; j < e.MiscCharges.Count; j++)
                {
                    CoSCBillingContractMiscCharge mc = e.MiscCharges[j];

                    if (mc.Method == (int)Types.BillingContractCycleCalcMethod.PERCENT)
                    {
                        mc.Amount = 0;
                        for (int k = 0; k < mc.CycleCharges.Count; k++)
                        {
                            CoSCBillingContractMiscChargeCycleCharge cc = mc.CycleCharges[k];

                            cc.Amount = 0;
                            // Unlike the contract level, there is no minimum-amount case for zero
                            // base here.
                            if (((int)cc.BillWithID & (int)Types.BillingContractCycleType.BASE) == (int)Types.BillingContractCycleType.BASE)
                            {
                                cc.Amount = cc.Amount + Numeric.RoundCurrency(mc.Rate * 
                                                                              (e.BaseAmount + e.DistMGBaseAmount));
                            }
                            if (((int)cc.BillWithID & (int)Types.BillingContractCycleType.LEASE) == (int)Types.BillingContractCycleType.LEASE)
                            {
                                cc.Amount = cc.Amount + Numeric.RoundCurrency(mc.Rate * e.TotalLeaseAmount);
                            }
                            if (((int)cc.BillWithID & (int)Types.BillingContractCycleType.OVERAGE) == (int)Types.BillingContractCycleType.OVERAGE)
                            {
                                cc.Amount = cc.Amount + Numeric.RoundCurrency(mc.Rate * e.DistOverageAmount);
                            }
                            mc.Amount = mc.Amount + cc.Amount;
                        }
                    }
                    
                    if (mc.Amount != 0)
                    {
                         // The flag passed to the min/max logic is also true for flat-billed
                         // equipment.
                         mc.ApplyMinMaxLogic(oBillingContract.IssueCredit || e.BaseBillingTypeID == (int)Types.EquipmentCalcMethodID.FLAT);
                        e.MiscChargeAmount = e.MiscChargeAmount + mc.Amount;
                        // Equipment charges go into the equipment total and also into the contract
                        // total and description.
                        oBillingContract.MiscChargeAmount = oBillingContract.MiscChargeAmount + mc.Amount;
                        oBillingContract.UpdateMiscChargeDescription(mc);
                    }
                }
            }

            // The description is cut to its first 255 characters.
            if (oBillingContract.MiscChargeDescription != null && oBillingContract.MiscChargeDescription.Length > 255)
            {
                oBillingContract.MiscChargeDescription = StringUtils.Left(oBillingContract.MiscChargeDescription, 255);
            }
        }
    }
}
