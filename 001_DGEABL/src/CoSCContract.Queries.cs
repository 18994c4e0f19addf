/*
 * Holds database lookups, cached query results, copy counting and configuration checks for a
 * contract object. Several methods keep a query result in fields next to a "queried" flag, so
 * repeated calls reuse the value until the key ID changes or a refresh is forced. Copies counted
 * toward expiration come from two paths: a stored procedure that returns the totals, or an
 * in-memory walk of meter groups and their start and end readings. The validation methods stop at
 * the first broken rule, return false and pass a resource message back through a ref string. The
 * static helpers look up an ID or build report SQL without needing an instance.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using System.Text;

namespace DG.EA.BL
{
	public partial class CoSCContract : ITGParent, CoObject, ICoSCContractBaseRateScheduler, ICoSCContractOvgRateScheduler, ICoDirtyable
	{
		/// <summary>
		/// Returns whether the contract has any meter group set to use overages. An unsaved
		/// contract (ID 0 or below) whose groups are not loaded returns false without a query.
		/// </summary>
		public bool HasOverageMeterGroups()
		{
            int iOverageMeterGroupCount = 0;

			// - This method is supposed to find out if the contract in the database
			//       has any useable meter groups.
	        // - It runs in loops all over the program.
            // - Hence, it has been optimized (i.e., it works directly against the 
            //       database) so it is very fast.
	        // - Trust the NULL.  We know what we are doing.
            if (_oContractMeterGroups == null)
                if (_lngContractID > 0)
                {
                    // Counts the contract's saved meter-group rows flagged UseOverages = 1: a
                    // count of 3 returns true and a count of 0 returns false.
                    iOverageMeterGroupCount = Connection.GetSingleDBValueNZInt("COUNT(m.UseOverages)", "SCContractMeterGroups m ", "m.UseOverages = 1 " + "AND m.ContractID = " + _lngContractID);
                    return iOverageMeterGroupCount > 0;
                }
                else
                    return false;
            // Actually, it is faster to check and see if the
            // contract has been instantiated and is in memory,
            // than to track down it's SQL query code.
            else
                return ContractMeterGroups.AtLeaseOneNonDeletedUseOverageMeterGroupExists;
		}

        /// <summary>
        /// Caches whether the base distribution code is marked Accrual, keyed by the last code ID
        /// queried. bRequery is ref: it is set to true whenever the ID differs from the cached one,
        /// and the caller sees that value after the call.
        /// </summary>
        public bool AccrualAcctsExist(int lBaseDistributionCodeID, ref bool bRequery)
        {

            if (lLastBaseDistributionCodeID_AccrualAcctsExist != lBaseDistributionCodeID)
                bRequery = true;

            // A non-positive ID never queries and returns the value held from the last query.
            // Asking for code 5 and then 7 runs two queries, and asking for 7 again reuses the
            // cached answer.
            if (lBaseDistributionCodeID > 0 && (!bQueried_AccrualAcctsExist || bRequery))
            {
                bExists_AccrualAcctsExist = Connection.GetSingleDBValueBool("Accrual", "SCContractBaseDistCodes", "BaseDistributionCodeID = " + lBaseDistributionCodeID);
                bQueried_AccrualAcctsExist = true;
                lLastBaseDistributionCodeID_AccrualAcctsExist = lBaseDistributionCodeID;
            }
            
            return bExists_AccrualAcctsExist;
        }

        /// <summary>
        /// Overload that discards the requery flag; caching still applies.
        /// </summary>
        public bool AccrualAcctsExist(int lBaseDistributionCodeID)
        {
            bool argbRequery = false;
            return AccrualAcctsExist(lBaseDistributionCodeID, ref argbRequery);
        }



        /// <summary>
        /// Unlike AccrualAcctsExist, bRequery here is a plain input that forces a query. The cached
        /// value is the largest billing discount GL ID among the code's detail rows.
        /// </summary>
        public bool BillingDiscAcctsExist(int lBaseDistributionCodeID, bool bRequery)
        {
            if (lBaseDistributionCodeID > 0)
            {
                if (!bQueried_BillingDiscAcctsExist || bRequery || ID_BillingDiscAcctsExist != lBaseDistributionCodeID)
                {
                    // ISNULL(MAX(...),0) gives 0 when there is no detail row or every GL ID is
                    // null. Rows with GL IDs null and 42 give 42, so the result is true.
                    lGLID_BillingDiscAcctsExist = Connection.GetSingleDBValueInt("ISNULL(MAX(BillingDiscGLID),0)", "SCContractBaseDistCodeDetails", "BaseDistributionCodeID = " + lBaseDistributionCodeID);
                    bQueried_BillingDiscAcctsExist = true;
                    ID_BillingDiscAcctsExist = lBaseDistributionCodeID;
                }
            }
            else
            {
                lGLID_BillingDiscAcctsExist = 0; // effectively = false
            }
           
            // Any positive GL ID counts as the accounts existing. A non-positive code ID clears
            // the cached GL ID, so the result is false.
            return lGLID_BillingDiscAcctsExist > 0;
        }

        /// <summary>
        /// Reuses the cache unless the code ID has changed.
        /// </summary>
        public bool BillingDiscAcctsExist(int lBaseDistributionCodeID)
        {
            return BillingDiscAcctsExist(lBaseDistributionCodeID, false);
        }




	    /// <summary>
	    /// Returns the amount of the contract's most recent non-void billing, cached after the
	    /// first successful read for the life of the object.
	    /// </summary>
	    public DB.currency LastBilledAmount(int iType)
        {
            // iType = 0 Total Billed Amount
            // iType = 1 Base Billed Amount

            Results oResults = null;
            SQLString oSQLString = null;

            // An unsaved contract skips the query and returns whatever the cached amount fields
            // hold. The flag is set only when a row is read, so a contract with no billing yet is
            // queried again on each call.
            if (_lngContractID > 0 && !bQueried_LastBilledAmount)
			{
                oSQLString = new SQLString();
                oSQLString.Append("SELECT TOP 1 Amount, DiscAmount ");
                oSQLString.Append("FROM SCBillingContracts ");
                oSQLString.Append("WHERE Void = 0 ");
                oSQLString.Append("AND ContractID = [@ContractID] ");
                // The highest InvoiceID is taken as the latest billing.
                oSQLString.Append("ORDER BY InvoiceID DESC ");
                
                // The contract ID goes in as a parameter, not as text joined into the statement.
                oSQLString.addInt("@ContractID", _lngContractID);

                // A false return is treated as no row, and the cached amounts keep their previous
                // values.
                if ( Connection.ExecuteSQLStringWithRs(oSQLString, out oResults) )
				{ 
					cAmount_LastBilledAmount = oResults.FieldValueCurrency("Amount");
					cDiscAmount_LastBilledAmount = oResults.FieldValueCurrency("DiscAmount");
                    bQueried_LastBilledAmount = true;
				}

                // Runs on both outcomes so the result set is released before the method returns.
                Connection.CloseResults(oResults);

                oSQLString = null;
			}

            // Type 0 adds the discount to the amount: Amount 100 and DiscAmount 15 return 115, and
            // any other type returns 100.
            if (iType == 0)
                return cAmount_LastBilledAmount + cDiscAmount_LastBilledAmount;
            else
                return cAmount_LastBilledAmount;

		}





	    /// <summary>
	    /// Gets the copies accumulated toward copy-based expiration from the
	    /// SC_GetContractsForEquipment procedure. The count and the latest reading date are cached
	    /// until bForceRefresh is set, and the two ref dates are outputs.
	    /// </summary>
	    public int GetExpCopiesAccumCopiesFromDB(DateTime dCutOffDate, int lExpCopies, ref DateTime dtMaxExpCopyReadingDate, ref DateTime dtExpCopiesActualExpDate, bool bForceRefresh)
        {
            Results oResults = null;
            Command oCommand = null;

            // Only a saved contract is queried. The cache is not keyed by cutoff date, so a call
            // with a different cutoff and bForceRefresh false returns the earlier figures.
            if (_lngContractID > 0 && (!bQueried_GetExpCopiesAccumCopiesFromDB || bForceRefresh))
			{
				// SC_GetContractsForEquipment 
				// For the given cutoff date (dCutOffDate), secify how a contract can be restricted.
				// I.e., lets not ever take this contract out of the existing hands.
				// So ... use a custom where clause.

                oCommand = new Command();
				oCommand.SetProcedure("SC_GetContractsForEquipment");
				oCommand.AddDate("@vd_Date",dCutOffDate);
				oCommand.AddInt("@vi_EquipmentID",0);
				// Equipment is selected with a filter over this contract's detail rows rather than
				// a single ID, which is sent as 0. The filter parameter is sized to 1000
				// characters.
				oCommand.AddString("@vs_EquipmentWhere","EquipmentID IN (SELECT EquipmentID FROM SCContractDetails WHERE ContractID = " + _lngContractID + ")",1000);
				oCommand.AddInt("@vi_ContractID", _lngContractID);
				oCommand.AddString("@vs_ContractWhere", "",1000);
				
				// Only the first row's AccumCopies and MaxExpCopyReadingDate are read. On failure
				// the flag stays unset, so the next call queries again.
				if ( Connection.ExecuteCommandWithRs(oCommand, out oResults) )
				{ 
					lAccumCopies_GetExpCopiesAccumCopiesFromDB = oResults.FieldValueForceInt("AccumCopies");
					dtMaxExpCopyReadingDateCached_GetExpCopiesAccumCopiesFromDB = oResults.NZFieldValueDateTime("MaxExpCopyReadingDate");
					bQueried_GetExpCopiesAccumCopiesFromDB = true;
				}

                Connection.CloseResults(oResults);
                
                oCommand = null;
			}

            // The max reading date is copied out on every call, including cache hits.
            dtMaxExpCopyReadingDate = dtMaxExpCopyReadingDateCached_GetExpCopiesAccumCopiesFromDB;

			// The actual expiration date is written only once the target is reached. A target of
			// 50000 with 52000 accumulated copies the max reading date; with 48000 accumulated,
			// the caller's value is left as it was.
			if (lExpCopies <= lAccumCopies_GetExpCopiesAccumCopiesFromDB ) {
				dtExpCopiesActualExpDate = dtMaxExpCopyReadingDateCached_GetExpCopiesAccumCopiesFromDB;
			}

			return lAccumCopies_GetExpCopiesAccumCopiesFromDB;
		}

        /// <summary>
        /// This overload and the shorter ones always force a fresh query; only the five-argument
        /// form can use the cache.
        /// </summary>
        public int GetExpCopiesAccumCopiesFromDB(DateTime dCutOffDate, int lExpCopies, ref DateTime dtMaxExpCopyReadingDate, ref DateTime dtExpCopiesActualExpDate)
        {
            return GetExpCopiesAccumCopiesFromDB(dCutOffDate, lExpCopies, ref dtMaxExpCopyReadingDate, ref dtExpCopiesActualExpDate, true);
        }

	    /// <summary>
	    /// The actual expiration date output is discarded through a local that starts as DateNull.
	    /// </summary>
	    public int GetExpCopiesAccumCopiesFromDB(DateTime dCutOffDate, int lExpCopies, ref DateTime dtMaxExpCopyReadingDate)
	    {
	        DateTime dtDummy = DB.Utils.Basic.DateNull;
            return GetExpCopiesAccumCopiesFromDB(dCutOffDate, lExpCopies, ref dtMaxExpCopyReadingDate, ref dtDummy, true); 
	    }

	    public int GetExpCopiesAccumCopiesFromDB(DateTime dCutOffDate, int lExpCopies)
	    {
	        DateTime dtDummy = DB.Utils.Basic.DateNull;
	        DateTime dtDummy2 = DB.Utils.Basic.DateNull;
            return GetExpCopiesAccumCopiesFromDB(dCutOffDate, lExpCopies, ref dtDummy, ref dtDummy2, true); 
	    }




	    /// <summary>
	    /// Computes accumulated copies in memory by walking the loaded meter groups. For each meter
	    /// in a group flagged ApplyToExpiration, it finds a start reading and an end reading and
	    /// adds the increase between them. Each group's total is stored on its AccumCopies and the
	    /// overall total is returned. dtMaxExpCopyReadingDate tracks the latest end-reading date
	    /// found, starting from the value the caller passed in.
	    /// </summary>
	    public int GetExpCopiesAccumCopies(DateTime dCutOffDate, int lExpCopies, ref DateTime dtMaxExpCopyReadingDate, ref DateTime dtExpCopiesActualExpDate)
		{
            CoMTMeterReadingGroup oReadingGroup;
            CoMTMeterReading oMeterReading;
		    CoSCContractDetailMeter oContractDetailMeter;

			DateTime dtSearchDate;
			double dOldReading;
			double dNewReading;
			DateTime dtDefault;
			DateTime dtPeriod;
			int lAccumCopies = 0;
		    DateTime dActualOldReadingDate = DB.Utils.Basic.DateNull;
		    DateTime dActualNewReadingDate = DB.Utils.Basic.DateNull;

		    // Every group is reset first, including groups skipped below, so those groups read 0
		    // afterwards.
		    for (int i = 0; i < ContractMeterGroups.Count; i++)
		    {
		        ContractMeterGroups[i].AccumCopies = 0;
		    }

		    for (int i = 0; i < ContractMeterGroups.Count; i++)
		    {
		        if (ContractMeterGroups[i].ApplyToExpiration)
		        {
		            for (int j = 0; j < ContractMeterGroups[i].Meters.Count; j++)
		            {
		                // Initialize variables
		                dOldReading = -1.0;
		                // -1.0 marks a reading as not found. A meter adds copies only when both
		                // readings have replaced that value.
		                dNewReading = -1.0;
		                oContractDetailMeter = ContractMeterGroups[i].Meters[j];

		                // Find the oldest reading
		                if (DB.Utils.Basic.IsDateNull(oContractDetailMeter.ContractDetail.StartMeterReadingDate))
		                {
		                    // With no start meter reading date on the detail, no reading group is
		                    // used and the start reading is looked up by date further down.
		                    oReadingGroup = null;
		                }
		                else
		                {
		                    oReadingGroup = oContractDetailMeter.ContractDetail.GetStartMeterReadingGroup();
		                }

		                // Get a reading within the contract start and end date plus/minus tolerances
		                if (!DB.Utils.Basic.IsDateNull(oContractDetailMeter.ContractDetail.StartDate))
		                {
		                    // The window is the detail start date widened by the registry
		                    // tolerances. Tolerances of 5 before and 7 after give dtDefault as
		                    // start minus 5 days and dtPeriod as start plus 7 days.
		                    dtSearchDate = oContractDetailMeter.ContractDetail.StartDate;
		                    dtDefault = dtSearchDate.AddDays(-CoDBUtilities.ClientRegistry.BillingMeterToleranceBefore);
		                    dtPeriod = dtSearchDate.AddDays(CoDBUtilities.ClientRegistry.BillingMeterToleranceAfter);
		                }
		                else
		                {
		                    // Without a detail start date, the contract start date is used with no
		                    // tolerance. The period then runs to the detail end date, else the
		                    // contract expiration date, else SQL Server's maximum date.
		                    dtSearchDate = StartDate;
		                    dtDefault = StartDate;
		                    if (!DB.Utils.Basic.IsDateNull(oContractDetailMeter.ContractDetail.EndDate))
		                    {
		                        dtPeriod = oContractDetailMeter.ContractDetail.EndDate;
		                    }
		                    else if (!DB.Utils.Basic.IsDateNull(ExpDate))
		                    {
		                        dtPeriod = ExpDate;
		                    }
		                    else
		                    {
		                        dtPeriod = Utils.Consts.SQLSERVER_MAX_DATE;
		                    }
		                }

		                // A stored start reading is used as it is when it is valid and not -1;
		                // otherwise it is looked up by date. If the group holds no reading for
		                // this meter, dOldReading stays -1 and the meter adds nothing.
		                if (oReadingGroup != null)
		                {
		                    oMeterReading = oReadingGroup.GetMeterReadingByMeterID(oContractDetailMeter.MeterID);
		                    if (oMeterReading != null)
		                    {
		                        if (!(oMeterReading.IsValid) || oMeterReading.Actual == -1.0)
		                        {
		                            oMeterReading.GetReadingByDate(dtSearchDate, dtDefault, dtPeriod, false, false, ref dOldReading, ref dActualOldReadingDate);
		                        }
		                        else
		                        {
		                            dOldReading = oMeterReading.Actual;
		                            dActualOldReadingDate = oReadingGroup.ReadingDate;
		                        }
		                    }
		                    oMeterReading = null;
		                }
		                else
		                {
		                    // With no start group, a temporary reading object for this meter ID
		                    // performs the date lookup.
		                    oMeterReading = new CoMTMeterReading();
		                    oMeterReading.MeterID = oContractDetailMeter.MeterID;
		                    oMeterReading.GetReadingByDate(dtSearchDate, dtDefault, dtPeriod, false, false, ref dOldReading, ref dActualOldReadingDate);
		                    oMeterReading = null;
		                }

		                // Find the newest reading
                        oReadingGroup = oContractDetailMeter.ContractDetail.GetEndMeterReadingGroup();
                        // The end reading group is fetched whether or not a start group existed. A
                        // DateNull old date becomes SQL Server's minimum date, so the next line
                        // can add a day. The new reading's default is the day after the old
                        // reading's date, which keeps the end lookup after the start.
                        if (dActualOldReadingDate == DB.Utils.Basic.DateNull)
                        {
                            dActualOldReadingDate = Utils.Consts.SQLSERVER_MIN_DATE;
                        }
                        dtDefault = dActualOldReadingDate.AddDays(1);

                        // Get a reading within the contract start and end date plus/minus tolerances
		                if (!DB.Utils.Basic.IsDateNull(oContractDetailMeter.ContractDetail.EndDate))
		                {
		                    // End search date: the detail end date, with the period extended by
		                    // the after tolerance. Failing that, the expiration date plus that
		                    // tolerance is used for both values. Failing that, SQL Server's
		                    // maximum date is used.
		                    dtSearchDate = oContractDetailMeter.ContractDetail.EndDate;
		                    dtPeriod = dtSearchDate.AddDays(CoDBUtilities.ClientRegistry.BillingMeterToleranceAfter);
		                }
		                else if (!DB.Utils.Basic.IsDateNull(ExpDate))
		                {
		                    dtSearchDate = ExpDate.AddDays(CoDBUtilities.ClientRegistry.BillingMeterToleranceAfter);
		                    dtPeriod = dtSearchDate;
		                }
		                else
		                {
		                    dtSearchDate = Utils.Consts.SQLSERVER_MAX_DATE;
		                    dtPeriod = dtSearchDate;
		                }
		                if (dtSearchDate > dCutOffDate)
		                {
		                    // Both dates are capped at the cutoff. A detail end 10 days past the
		                    // cutoff is searched at the cutoff itself, so readings after it are
		                    // not used.
		                    dtSearchDate = dCutOffDate;
		                }
		                if (dtPeriod > dCutOffDate)
		                {
		                    dtPeriod = dCutOffDate;
		                }

		                // A stored end reading is taken directly only if its group's reading date
		                // is on or before the cutoff. A valid reading dated after the cutoff
		                // leaves dNewReading at -1.
		                if (oReadingGroup != null)
		                {
		                    oMeterReading = oReadingGroup.GetMeterReadingByMeterID(oContractDetailMeter.MeterID);
		                    if (oMeterReading != null)
		                    {
		                        if (!(oMeterReading.IsValid) || oMeterReading.Actual == -1.0)
		                        {
		                            oMeterReading.GetReadingByDate(dtSearchDate, dtDefault, dtPeriod, false, false, ref dNewReading, ref dActualNewReadingDate);
		                        }
		                        else if (oReadingGroup.ReadingDate <= dCutOffDate)
		                        {
		                            dNewReading = oMeterReading.Actual;
		                            dActualNewReadingDate = oReadingGroup.ReadingDate;
		                        }
		                    }
		                    oMeterReading = null;
		                }
		                else
		                {
		                    oMeterReading = new CoMTMeterReading();
		                    oMeterReading.MeterID = oContractDetailMeter.MeterID;
		                    oMeterReading.GetReadingByDate(dtSearchDate, dtDefault, dtPeriod, false, false, ref dNewReading, ref dActualNewReadingDate);
		                    oMeterReading = null;
		                }

		                // Compare readings and calculate the number of accumulated copies
		                if (dNewReading > dOldReading && dOldReading != -1.0 && dNewReading != -1.0)
		                {
		                    // Only an increase counts: old 12000 and new 15500 add 3500 to both
		                    // the group and the total, while an equal or lower new reading adds
		                    // nothing. Convert.ToInt32 rounds the double sum to the nearest
		                    // integer, with ties going to even.
		                    ContractMeterGroups[i].AccumCopies = Convert.ToInt32(ContractMeterGroups[i].AccumCopies + (dNewReading - dOldReading));
		                    lAccumCopies = Convert.ToInt32(lAccumCopies + (dNewReading - dOldReading));
		                }

		                // Check for maximum date
		                if (dActualNewReadingDate > dtMaxExpCopyReadingDate)
		                {
		                    // Updated even when the readings produced no copies, as long as the
		                    // new reading date is later than the running maximum.
		                    dtMaxExpCopyReadingDate = dActualNewReadingDate;
		                }

		                oReadingGroup = null;
		                oContractDetailMeter = null;
		            }
		        }
		    }

            // Any lExpCopies of 0 or less always qualifies, since the total never goes negative.
            // If the contract has an expiration date and the incoming dtExpCopiesActualExpDate is
            // later than it, the expiration date is used. Otherwise the result is the day after
            // the latest reading date: latest reading R gives R plus one day.
            if (lExpCopies <= lAccumCopies)
            {
                if (!DB.Utils.Basic.IsDateNull(ExpDate))
                {
                    if (dtExpCopiesActualExpDate > ExpDate)
                    {
                        dtExpCopiesActualExpDate = ExpDate;
                    }
                    else
                    {
                        dtExpCopiesActualExpDate = dtMaxExpCopyReadingDate.AddDays(1);
                    }
                }
                else
                {
                    dtExpCopiesActualExpDate = dtMaxExpCopyReadingDate.AddDays(1);
                }
            }

            return lAccumCopies;
		}

        /// <summary>
        /// Discards the actual expiration date output.
        /// </summary>
        public int GetExpCopiesAccumCopies(DateTime dCutOffDate, int lExpCopies, ref DateTime dtMaxExpCopyReadingDate)
        {
            DateTime dtDummy = DB.Utils.Basic.DateNull;
            return GetExpCopiesAccumCopies(dCutOffDate, lExpCopies, ref dtMaxExpCopyReadingDate, ref dtDummy);

        }

        /// <summary>
        /// Discards both date outputs; the max reading date starts from DateNull.
        /// </summary>
        public int GetExpCopiesAccumCopies(DateTime dCutOffDate, int lExpCopies)
        {
            DateTime dtDummy = DB.Utils.Basic.DateNull;
            DateTime dtDummy2 = DB.Utils.Basic.DateNull;
            return GetExpCopiesAccumCopies(dCutOffDate, lExpCopies, ref dtDummy, ref dtDummy2);

        }




        /// <summary>
        /// Looks up a contract ID by contract number with a parameterized query. Returns the first
        /// row's ID, or IDNull when execution reports false. The finally block closes the result
        /// set even if the read throws.
        /// </summary>
        public static int GetIdForNumber(string sContract)
        {
            Results oResults = null;
            try
            {
                SQLString oSQLString = new SQLString();

                oSQLString.Append("SELECT ContractID ");
                oSQLString.Append("FROM SCContracts ");
                oSQLString.Append("WHERE ContractNumber = [@ContractNumber]");

                oSQLString.addString("@ContractNumber", sContract);

                if (Connection.ExecuteSQLStringWithRs(oSQLString, out oResults))
                {
                    return oResults.FieldValueID("ContractID");
                }
                else
                {
                    return DB.Utils.Basic.IDNull;
                }
            }
            finally
            {
                Connection.CloseResults(oResults);
            }
        }


        /// <summary>
        /// Only builds SQL text; nothing is run. It lists unearned balances per contract detail,
        /// with equipment, item and location, for accrual contracts that sum individual base rates.
        /// </summary>
        public static string GetQueryContractWithUnearnedBalanceAndEquipment(bool bNoResults)
        {
            var oSQLString = new System.Text.StringBuilder();
            oSQLString.Append("SELECT c.ContractNumber, e.EquipmentNumber, i.Item, cus.CustomerNumber [Location], cd.UnearnedBalance [Unearned Balance Adjustment] ");
            oSQLString.Append(" FROM SCContracts c ");
            oSQLString.Append("     INNER JOIN SCContractDetails cd ON c.ContractID = cd.ContractID");
            // LEFT JOINs keep details that have no equipment, item or location, and those columns
            // come back null.
            oSQLString.Append("     LEFT JOIN SCEquipments e ON cd.EquipmentID = e.EquipmentID");
            oSQLString.Append("     LEFT JOIN ICItems i ON cd.ItemID = i.ItemID");
            oSQLString.Append("     LEFT JOIN ARCustomers cus on cd.LocationID = cus.CustomerID");
            oSQLString.Append(" WHERE c.SumIndividualBaseRates = 1 And c.Accrual = 1 ");
            // bNoResults adds a filter on ContractID -1, which keeps the same column layout but
            // returns no rows unless a contract has that ID.
            if (bNoResults)
            {
                oSQLString.Append(" AND c.ContractID = -1 ");
            }
            oSQLString.Append(" ORDER BY c.ContractNumber, e.EquipmentNumber ");
            return oSQLString.ToString();
        }

        /// <summary>
        /// Meter-group variant: one row per meter group billed with a group base amount on an
        /// accrual contract, with no filter on SumIndividualBaseRates.
        /// </summary>
        public static string GetQueryContractWithUnearnedBalanceAndMeterGroups(bool bNoResults)
        {
            var oSQLString = new System.Text.StringBuilder();
            oSQLString.Append("SELECT c.ContractNumber, cmg.ContractMeterGroup, cmg.UnearnedBalance [Unearned Balance Adjustment] ");
            oSQLString.Append(" FROM SCContracts c ");
            oSQLString.Append("     INNER JOIN SCContractMeterGroups cmg ON c.ContractID = cmg.ContractID");
            oSQLString.Append(" WHERE c.Accrual = 1 AND cmg.BillMeterGroupBaseAmount = 1 ");
            if (bNoResults)
            {
                oSQLString.Append(" AND c.ContractID = -1 ");
            }
            oSQLString.Append(" ORDER BY c.ContractNumber, cmg.ContractMeterGroup ");
            return oSQLString.ToString();
        }

        /// <summary>
        /// Contract-level variant for accrual contracts that do not sum individual base rates. By
        /// that flag, each accrual contract falls into either this query or the equipment one.
        /// </summary>
        public static string GetQueryContractWithUnearnedBalance(bool bNoResults)
        {
            var oSQLString = new System.Text.StringBuilder();
            oSQLString.Append("SELECT c.ContractNumber, c.UnearnedBalance [Unearned Balance Adjustment] ");
            oSQLString.Append(" FROM SCContracts c ");
            oSQLString.Append(" WHERE c.SumIndividualBaseRates = 0 And c.Accrual = 1 ");
            if (bNoResults)
            {
                oSQLString.Append(" AND c.ContractID = -1 ");
            }
            oSQLString.Append(" ORDER BY c.ContractNumber ");
            return oSQLString.ToString();
        }




     
		/// <summary>
		/// Moves a meter from the contract's available meters into a meter group. The first
		/// available meter matching both meter ID and detail instance is copied, given the volume
		/// and covered-copy settings, removed from the available list and added to the group.
		/// Returns false and changes nothing when no meter matches.
		/// </summary>
		public bool AddMeterToMeterGroup(int iMeterID, double dDetailInstance, CoSCContractMeterGroup oMeterGroup, double dblExpectedMonthlyVolume, bool bAutoCalculate, double dblStartEndCoveredCopies, double dblProratedStartEndCoveredCopies, bool bStartMode)
		{
			bool bMeterAdded = false;
			for(int i = 0; i < Details.AvailableMeters.Count; i++)
			{
                CoSCContractDetailMeter contractDetailMeter = Details.AvailableMeters[i];
				// DetailInstance is compared as an exact double.
				if(contractDetailMeter.MeterID == iMeterID && contractDetailMeter.ContractDetail.DetailInstance == dDetailInstance)
				{
                    CoSCContractDetailMeter oNewDetailMeter = new CoSCContractDetailMeter();
					// The group receives a new object copied from the available one, not the
					// available object itself.
					oNewDetailMeter.Assign(contractDetailMeter);
					oNewDetailMeter.ExpectedMonthlyVolume = dblExpectedMonthlyVolume;
					// bStartMode picks whether the covered copies and prorate settings fill the
					// start fields or the end fields. The other side keeps what Assign copied.
					if(bStartMode == true)
					{
						oNewDetailMeter.StartCoveredCopies = dblStartEndCoveredCopies;
						oNewDetailMeter.ProrateStartAutoCalculate = bAutoCalculate;
						oNewDetailMeter.ProrateStartCoveredCopies = dblProratedStartEndCoveredCopies;
					}
					else
					{
						oNewDetailMeter.EndCoveredCopies = dblStartEndCoveredCopies;
						oNewDetailMeter.ProrateEndAutoCalculate = bAutoCalculate;
						oNewDetailMeter.ProrateEndCoveredCopies = dblProratedStartEndCoveredCopies;
					}

                    // Removal shifts later items down, so the loop stops right afterwards; the
                    // break makes sure at most one meter is moved.
                    Details.AvailableMeters.Remove(i);
					oMeterGroup.Meters.Add(oNewDetailMeter, true);

                    oNewDetailMeter = null;
                    contractDetailMeter = null;

					bMeterAdded = true;
					break;
				}
               
			}

			return bMeterAdded;
		}


	    /// <summary>
	    /// Checks a meter group's overage cycle against the contract's. On failure it returns
	    /// false, with strErrorMessage naming the group.
	    /// </summary>
	    public bool ValidateMeterGroupOverageCycles(CoSCContractMeterGroup oContractMeterGroup, ref string strErrorMessage)
        {
            bool ValidateMeterGroupOverageCycles = false;
            // Not using overages so don't check for anything
            if (oContractMeterGroup.OverageBillingCycleID != DB.Utils.Basic.IDNull)
            {
                // && binds before ||, so this check fails when the contract's overage cycle has
                // both days and months, or when the group uses the same cycle ID as the contract.
                if (OverageBillingCycle.Days > 0 &&
                    OverageBillingCycle.NumberOfMonths() > 0 ||
                    OverageBillingCycleID == oContractMeterGroup.OverageBillingCycleID)
                {
                    // The contract is misconfigured so don't allow any overage billings
                    strErrorMessage = DG.Resources.Strings.MessageStringGet(ME_NAME, "ContractMeterGroupsOverageBillingCycleIsNotValid") + ":    " + oContractMeterGroup.ContractMeterGroup;
                    return false;
                }
                // The modulo requires the group's day count to be a whole multiple of the
                // contract's: contract 30 and group 60 pass, while group 45 fails. The else branch
                // applies the same rule to months: contract 1 and group 3 pass.
                if (OverageBillingCycle.Days > 0)
                {
                    // The contract overage cycle is day based
					// The meter group cycle must be day based and must be a factor of the main billing cycle
					if(oContractMeterGroup.OverageBillingCycle.Days == 0 ||
					oContractMeterGroup.OverageBillingCycle.Days % OverageBillingCycle.Days != 0)
					{
						strErrorMessage = DG.Resources.Strings.MessageStringGet(ME_NAME, "ContractMeterGroupsOverageBillingCycleIsNotValid") + ":    " + oContractMeterGroup.ContractMeterGroup;
						return false;
					}
                }
				else
				{
					// The contract overage cycle is month based
					// The meter group cycle must be month based and must be a factor of the main billing cycle
                    if (oContractMeterGroup.OverageBillingCycle.NumberOfMonths() == 0 ||
                    oContractMeterGroup.OverageBillingCycle.NumberOfMonths() % OverageBillingCycle.NumberOfMonths() != 0)
					{
						strErrorMessage = DG.Resources.Strings.MessageStringGet(ME_NAME, "ContractMeterGroupsOverageBillingCycleIsNotValid") + ":    " + oContractMeterGroup.ContractMeterGroup;
						return false;
					}
				}
                // A group whose last overage billing date equals the contract's own passes at
                // once.
                if(OverageLastBillingDate == oContractMeterGroup.OverageLastBillingDate)
                {
                    // End of cycle date is ok because it matches the contract date
                    strErrorMessage = "";
                    return true;
                }
                // Otherwise the group's date must equal one of MeterGroupOverageCycleDates. The
                // date error is set on each pass and cleared on a match, and an empty list yields
                // false.
                for (int i = 0; i < MeterGroupOverageCycleDates.Count; i++)
                {
                    ValidateMeterGroupOverageCycles = false;
					// Assume the end of cycle dates don't match
					strErrorMessage = DG.Resources.Strings.MessageStringGet(ME_NAME, "ContractMeterGroupsOverageBillingDateIsNotValid") + ":    " + oContractMeterGroup.ContractMeterGroup;
                    if (MeterGroupOverageCycleDates[i] == oContractMeterGroup.OverageLastBillingDate)
					{
                        // End of cycle date is ok because it matches one of the allowed dates from the main contract
						strErrorMessage = "";
                        ValidateMeterGroupOverageCycles = true;
                        break;
					}
				}
			}
			else
			{
				// Not using overages at all so don't check for anything
				ValidateMeterGroupOverageCycles = true;
				return ValidateMeterGroupOverageCycles;
			}

			return ValidateMeterGroupOverageCycles;
		}

        /// <summary>
        /// Checks, in order, that the contract can bill meter-group base amounts. The first failing
        /// rule sets its message and returns false.
        /// </summary>
        public bool ValidateMeterGroupBaseRates(ref string strErrorMessage)
        {
            // To assign a meter group base rate the contract must have a valid base and overage schedule
            if (!BaseBillingIsSetup)
            {
                strErrorMessage = DG.Resources.Strings.MessageStringGet(ME_NAME, "BaseBillingMustBeConfiguredIfBillingMeterGroupBaseAmounts");
                return false;
            }
            if (!OverageBillingIsSetup)
            {
                strErrorMessage = DG.Resources.Strings.MessageStringGet(ME_NAME, "OverageBillingMustBeConfiguredIfBillingMeterGroupBaseAmounts");
                return false;
            }
            // A cycle with both days and months set is rejected, so each cycle must be purely day
            // based or purely month based.
            if (BaseBillingCycle.Days != 0 &&
                BaseBillingCycle.NumberOfMonths() != 0)
            {
                strErrorMessage = DG.Resources.Strings.MessageStringGet(ME_NAME, "BaseCycleMustBeEitherMonthlyBasedOrDailyBasedIfBillingMeterGroupBaseAmounts");
                return false;
            }
            if (OverageBillingCycle.Days != 0 &&
                OverageBillingCycle.NumberOfMonths() != 0)
            {
                strErrorMessage = DG.Resources.Strings.MessageStringGet(ME_NAME, "OverageCycleMustBeEitherMonthlyBasedOrDailyBasedIfBillingMeterGroupBaseAmounts");
                return false;
            }
            if (BaseAccrualsAreSetup)
            {
                if (BaseAccrualCycle.Days != 0 &&
                    BaseAccrualCycle.NumberOfMonths() != 0)
                {
                    strErrorMessage = DG.Resources.Strings.MessageStringGet(ME_NAME, "AccrualCycleMustBeEitherMonthlyBasedOrDailyBasedIfBillingMeterGroupBaseAmounts");
                    return false;
                }
            }
            // Base and overage cycles must use the same unit: a monthly base with a daily overage
            // fails, and so does the reverse.
            if (BaseBillingCycle.NumberOfMonths() != 0 && OverageBillingCycle.Days != 0 ||
                OverageBillingCycle.NumberOfMonths() != 0 && BaseBillingCycle.Days != 0)
            {
                strErrorMessage = DG.Resources.Strings.MessageStringGet(ME_NAME, "BaseAndOverageCyclesMustBeEitherMonthlyBasedOrDailyBasedIfBillingMeterGroupBaseAmounts");
                return false;
            }
            // Lengths are compared only within one unit: a 3-month base against a 1-month overage
            // fails while 1 against 3 passes, and a 14-day base against a 7-day overage fails.
            if (BaseBillingCycle.NumberOfMonths() > OverageBillingCycle.NumberOfMonths() && 
                BaseBillingCycle.Days == 0 && 
                OverageBillingCycle.Days == 0)
            {
                strErrorMessage = DG.Resources.Strings.MessageStringGet(ME_NAME, "BaseCycleCannotBeLongerThanTheOverageCycleIfBillingMeterGroupBaseAmounts");
                return false;
            }
            if (BaseBillingCycle.Days > OverageBillingCycle.Days && 
                BaseBillingCycle.NumberOfMonths() == 0 && 
                OverageBillingCycle.NumberOfMonths() == 0)
            {
                strErrorMessage = DG.Resources.Strings.MessageStringGet(ME_NAME, "BaseCycleCannotBeLongerThanTheOverageCycleIfBillingMeterGroupBaseAmounts");
                return false;
            }

            // When accruals are set up, the accrual cycle must not be longer than the overage
            // cycle either, using the same unit-matched comparison.
            if (BaseAccrualsAreSetup)
            {
                if (BaseAccrualCycle.NumberOfMonths() > OverageBillingCycle.NumberOfMonths() && 
                    BaseAccrualCycle.Days == 0 && 
                    OverageBillingCycle.Days == 0)
                {
                    strErrorMessage = DG.Resources.Strings.MessageStringGet(ME_NAME, "AccrualCycleCannotBeLongerThanTheOverageCycleIfBillingMeterGroupBaseAmounts");
                    return false;
                }
                if (BaseAccrualCycle.Days > OverageBillingCycle.Days && 
                    BaseAccrualCycle.NumberOfMonths() == 0 && 
                    OverageBillingCycle.NumberOfMonths() == 0)
                {
                    strErrorMessage = DG.Resources.Strings.MessageStringGet(ME_NAME, "AccrualCycleCannotBeLongerThanTheOverageCycleIfBillingMeterGroupBaseAmounts");
                    return false;
                }
            }
            // For monthly base cycles only the day of month of the two last billing dates is
            // compared: days 15 and 17 pass, while 10 and 20 fail.
            if (BaseBillingCycle.NumberOfMonths() > 0)
            {
                if (Math.Abs(BaseLastBillingDate.Day - OverageLastBillingDate.Day) > 3)
                {
                    strErrorMessage = DG.Resources.Strings.MessageStringGet(ME_NAME, "BaseAndOverageCycleMustBillWithin3DaysOfOneAnotherIfBillingMeterGroupBaseAmounts");
                    return false;
                }
            }

            return true;
        }



        /// <summary>
        /// Checks one cycle type's billed or accrued thru dates; a cycle that is not set up passes.
        /// Returns false with a message in sMsg on failure, and true otherwise.
        /// </summary>
        public bool VerifyBilledOrAccruedThruDate(Utils.Consts.ContractCycleTypes nCycleType, ref string sMsg)
        {
            bool VerifyBilledOrAccruedThruDate = true;

            // Verifies that either the "billed" (or accrued) dates are properly cleared or
            //   not.  The function is called in both directions:  when a contract is "cleared",
            //   and "thru" dates can't exist, and when a contract is "finalized", the "thru"
            //   dates must exist.

            DateTime dBilledThruDate = DB.Utils.Basic.DateNull;
            DateTime dBilledThruInitialDate = DB.Utils.Basic.DateNull;
            DateTime dLastBillingDate = DB.Utils.Basic.DateNull;


            // Copies the thru date, its initial value and the last billing or accrual date for the
            // chosen cycle. Other cycle types leave all three as DateNull, so no rule below fires
            // and the method returns true.
            switch (nCycleType)
            {
                case Utils.Consts.ContractCycleTypes.ctctBase:
                    if (!BaseBillingIsSetup)
                        return true;
                    dBilledThruDate = BaseBilledThruDate;
                    dBilledThruInitialDate = BaseBilledThruDateInitial;
                    dLastBillingDate = BaseLastBillingDate;
                    break;
                case Utils.Consts.ContractCycleTypes.ctctOverage:
                    if (!OverageBillingIsSetup)
                        return true;
                    dBilledThruDate = OverageBilledThruDate;
                    dBilledThruInitialDate = OverageBilledThruDateInitial;
                    dLastBillingDate = OverageLastBillingDate;
                    break;
                case Utils.Consts.ContractCycleTypes.ctctAccrual:
                    if (!BaseBillingIsSetup ||
                        !BaseAccrualsAreSetup)
                        return true;
                    dBilledThruDate = BaseAccruedThruDate;
                    dBilledThruInitialDate = BaseAccruedThruDateInitial;
                    dLastBillingDate = BaseLastAccrualDate;
                    break;
                case Utils.Consts.ContractCycleTypes.ctctBSABase:
                    if (!BSABaseBillingIsSetup)
                        return true;
                    dBilledThruDate = BSABaseBilledThruDate;
                    dBilledThruInitialDate = BSABaseBilledThruDateInitial;
                    dLastBillingDate = BSABaseLastBillingDate;
                    break;
            }

            // The rules apply only when an initial thru date exists and the current thru date is
            // DateNull.
            if (dBilledThruInitialDate != DB.Utils.Basic.DateNull &&
                dBilledThruDate == DB.Utils.Basic.DateNull)
            {
                // The initial thru date must be the day before the last billing date: last billing
                // date D passes only with an initial date of D minus one day.
                if (dBilledThruInitialDate.AddDays(1) != dLastBillingDate)
                {
                    switch (nCycleType)
                    {
                        case Utils.Consts.ContractCycleTypes.ctctBase:
                        case Utils.Consts.ContractCycleTypes.ctctBSABase:
                            sMsg = DG.Resources.Strings.MessageStringGet(ME_NAME, "TheBaseBilledThruDateMustBeOneDayBeforeTheCurrentBillingPeriod");
                            break;
                        case Utils.Consts.ContractCycleTypes.ctctOverage:
                            sMsg = DG.Resources.Strings.MessageStringGet(ME_NAME, "TheOverageBilledThruDateMustBeOneDayBeforeTheCurrentBillingPeriod");
                            break;
                        case Utils.Consts.ContractCycleTypes.ctctAccrual:
                            sMsg = DG.Resources.Strings.MessageStringGet(ME_NAME, "TheBaseAccruedThruDateMustBeOneDayBeforeTheCurrentAccrualPeriod");
                            break;
                    }
                    VerifyBilledOrAccruedThruDate = false;
                }
                else if (StartDate > dLastBillingDate)
                {
                    // A contract starting after the last billing date also fails. The BSA base
                    // cycle shares the base messages.
                    switch (nCycleType)
                    {
                        case Utils.Consts.ContractCycleTypes.ctctBase:
                        case Utils.Consts.ContractCycleTypes.ctctBSABase:
                            sMsg = DG.Resources.Strings.MessageStringGet(ME_NAME, "TheBaseBilledThruDateNeedsToBeClearedSinceTheContractStartDateIsNotBeforeTheCurrentBillingPeriod");
                            break;
                        case Utils.Consts.ContractCycleTypes.ctctOverage:
                            sMsg = DG.Resources.Strings.MessageStringGet(ME_NAME, "TheOverageBilledThruDateNeedsToBeClearedSinceTheContractStartDateIsNotBeforeTheCurrentBillingPeriod");
                            break;
                        case Utils.Consts.ContractCycleTypes.ctctAccrual:
                            sMsg = DG.Resources.Strings.MessageStringGet(ME_NAME, "TheBaseAccruedThruDateNeedsToBeClearedSinceTheContractStartDateIsNotBeforeTheCurrentAccrualPeriod");
                            break;
                    }
                    VerifyBilledOrAccruedThruDate = false;
                }
            }

            return VerifyBilledOrAccruedThruDate;
        }


        /// <summary>
        /// Returns by ref the date range for unearned opening balances, chosen by whether base
        /// billing is in arrears.
        /// </summary>
        public void GetDatesForUnearnedOpeningBalances(ref DateTime dFromDate, ref DateTime dToDate)
        {
            // For advance billing, the range starts at the last accrual date and ends the day
            // before the earliest non-void billing's BaseFromDate: an earliest BaseFromDate of D
            // gives D minus one day.
            if (!BaseArrears)  // advance
            {
                dFromDate = BaseLastAccrualDate;
                DateTime dMinBillFromDate = DB.Utils.Basic.DateNull;

                SQLString oSQLStr = new SQLString();
                Results rstContract = null;
                oSQLStr.Append("SELECT MIN(bc.BaseFromDate) [BaseFromDate] ");
                oSQLStr.Append("FROM SCBillingContracts bc ");
                oSQLStr.Append("     INNER JOIN SCContracts c ON c.ContractID = bc.ContractID ");
                oSQLStr.Append("WHERE bc.Void = 0 ");
                oSQLStr.Append("AND   c.ContractID = [@ContractID] ");
                oSQLStr.addInt("@ContractID", ContractID);

                if (Connection.ExecuteSQLStringWithRs(oSQLStr, out rstContract))
                {
                    dMinBillFromDate = rstContract.NZFieldValueDateTime("BaseFromDate");
                }

                Connection.CloseResults(rstContract);


                // Companies were commonly using the From/To dates to work backwards and reset
                //    the unearned balance when bahavior was not as it should be
                // To be conservative, if there are no billings then return the Last Billing Date
                //    instead of the Last Accrual Date so that no gap between date ranges will exist

                if (dMinBillFromDate != DB.Utils.Basic.DateNull) 
                {
                    dToDate = dMinBillFromDate.AddDays(-1);
                }
                else
                {
                    dToDate = BaseLastBillingDate.AddDays(-1);
                }
            }
            else
            { // arrears
                // Arrears billing runs from the last billing date to the day before the last
                // accrual date.
                dFromDate = BaseLastBillingDate;
                dToDate = BaseLastAccrualDate.AddDays(-1);
            }
        }

        /// <summary>
        /// Returns by ref the range for principal opening balances: the contract start date through
        /// the latest LeasePaymentEndDate on its details.
        /// </summary>
        public void GetDatesForPrincipalOpeningBalances(ref DateTime dFromDate, ref DateTime dToDate)
        {

            SQLString sqlstr = new SQLString();
            Results rstContract = null;

            dFromDate = StartDate;

            sqlstr.Append("SELECT MAX(LeasePaymentEndDate) [LeasePaymentEndDate] ");
            sqlstr.Append("FROM SCContractDetails ");
            sqlstr.Append("WHERE ContractID = [@ContractID]");
            sqlstr.addInt("@ContractID", ContractID);

            // If execution reports false, dToDate keeps the value the caller passed in, and the
            // DateNull check below applies only to that value.
            if (Connection.ExecuteSQLStringWithRs(sqlstr, out rstContract))
            {
                dToDate = rstContract.NZFieldValueDateTime("LeasePaymentEndDate");
            }

            Connection.CloseResults(rstContract);

            if (dToDate == DB.Utils.Basic.DateNull)
            {
                // The Contract Expiration Date from the Lease terms page did not produce a value
                // Use the Contract Expiration Date from the ending page if possible
                // Finally, use the software's current date 
                dToDate = DB.Utils.Basic.DateCoalesce(ExpDate, DateTime.Now.Date); 
            }

        }

        /// <summary>
        /// Saves the contract's overage minimum. An existing record is updated, and a new one is
        /// written only when a minimum type above 0 is set; either write then saves the detail rows
        /// with the contract ID. With no record and a type of 0 or less, nothing is written.
        /// </summary>
        private void ContractOverageMinimumSave(int contractID)
        {
            if (_oContractOverageMinimums.IsRecordExists(contractID))
            {
                _oContractOverageMinimums.Update(contractID);
                ContractOverageMinimumDetailsSave(_oContractOverageMinimums.OverageMinimumDetails , contractID);
            }
            else  
            {
                if (_oContractOverageMinimums.MinimumTypeID > 0)
                {
                    _oContractOverageMinimums.Save(contractID);
                    ContractOverageMinimumDetailsSave(_oContractOverageMinimums.OverageMinimumDetails , contractID);
                }
            }
        }       
    }
}
