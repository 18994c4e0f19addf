namespace DG.EA.BL
{
	internal class ShLists
	{
		//Module name used for error handling
		private const string ME_NAME = "ShLists";

		/// <summary>
		/// Returns false when the procedure call fails; rs is filled only on success.
		/// </summary>
		public static bool SH_GetTaxCodeList(string sState, string sCounty, string sCity, string sZipCode, bool bUseExtDB, 
			ref DG.DB.Results rs)
		{
			bool retVal = false;

			DG.DB.Command cmd = null;

			retVal = false;

			cmd = new DG.DB.Command();

			cmd.SetProcedure("SH_GetTaxCodes", 5);
			cmd.AddString("@vs_State", sState, 64);
			cmd.AddString("@vs_County", sCounty, 64);
			cmd.AddString("@vs_City", sCity, 128);
			cmd.AddString("@vs_Zip", sZipCode, 10);
			cmd.AddBool("@vb_UseExtDB", bUseExtDB);
			
			if (DG.DB.Connection.ExecuteCommandWithRs(cmd, out rs))
			{
				retVal = true;
			}

			cmd = null;

			return retVal;
		}

		/// <summary>
		/// Returns the existing TaxCodeID when the external link is already known; otherwise builds
		/// the tax code and its authorities from the external data, saves them and returns the new
		/// ID.
		/// </summary>
		public static int Sh_CreateFindTaxCodeInfo(string sLinkID)
		{
			int functionReturnValue = 0;
			DG.DB.Command cmd = null;
			DG.DB.Results rs = null;

			string sSQl = string.Empty;

			CoShTaxAuthority TaxAuthority = null;
			CoSHTaxAuthorityTaxFlag TaxFlag = null;

			//Local variables

			CoShTaxCode pObj_TaxCode = null;

			cmd = new DG.DB.Command();

			cmd.SetProcedure("SH_GetTaxCodeInfoFromExtDB", 1);
			cmd.AddString("@vs_LinkID",sLinkID, 15);

			// The first result set carries the "New" flag and the tax code row, and the second
			// lists its tax authorities.
			if (DG.DB.Connection.ExecuteNestedCommandWithRs(cmd, out rs))
			{
				if (rs.FieldValueBool("New"))
				{
					if (rs.HasMoreRecords())
					{
						pObj_TaxCode = new CoShTaxCode();

						pObj_TaxCode.TaxCode = rs.FieldValueString("TaxCode");

						pObj_TaxCode.Description = rs.FieldValueString("Description");
						pObj_TaxCode.State = rs.FieldValueString("State");
						pObj_TaxCode.County = rs.FieldValueString("County");
						pObj_TaxCode.City = rs.FieldValueString("City");
						pObj_TaxCode.LinkID = rs.FieldValueString("LinkID");
						pObj_TaxCode.Active = true;
					}
				}
				else
				{
					// Known tax code: no authorities are read and nothing is saved.
					functionReturnValue = rs.FieldValueInt("TaxCodeID");

					DG.DB.Connection.CloseResults(rs);
					cmd = null;

					return functionReturnValue;
				}

				// Records here are read into pObj_TaxCode, which is set only when the first result
				// set had a row.
				rs.NextResults();
				while (rs.HasMoreRecords())
				{
					TaxAuthority = new CoShTaxAuthority();

					if (rs.FieldValueBool("New"))
					{
						TaxAuthority.TaxAuthority = rs.FieldValueString("TaxAuthority");
						TaxAuthority.Description = rs.FieldValueString("Description");
						TaxAuthority.LiabilityGLID = rs.FieldValueInt("LiabilityGLID");
						TaxAuthority.Rate = rs.FieldValueDouble("Rate");
						TaxAuthority.TaxFlags = rs.FieldValueInt("TaxFlags");
						TaxAuthority.Active = true;
						TaxAuthority.AuthorityLinkID = rs.FieldValueString("LinkID");
						TaxAuthority.AuthorityTypeID = rs.FieldValueInt("AuthorityTypeID");
						TaxAuthority.State = rs.FieldValueString("State");
						TaxAuthority.VendorID = rs.NZFieldValueInt("VendorID");

						// New authorities always get consumption type 1.
						TaxAuthority.TaxConsumptionTypeID = 1;

						// One tax flag detail is added for each cached flag whose bit is set in
						// the authority's TaxFlags; for example, TaxFlags 5 matches cached bits 1
						// and 4.
						for (int i = 0; i < DG.EA.BL.CoDBUtilities.ClientRegistry.TaxFlagsCache.Count; i++)
						{
							if ((DG.EA.BL.CoDBUtilities.ClientRegistry.TaxFlagsCache[i].BitValue & TaxAuthority.TaxFlags) != 0)
							{
								TaxFlag = new CoSHTaxAuthorityTaxFlag();
								TaxFlag.TaxFlag = DG.EA.BL.CoDBUtilities.ClientRegistry.TaxFlagsCache[i].BitValue;
								TaxFlag.TaxFlagID = DG.EA.BL.CoDBUtilities.ClientRegistry.TaxFlagsCache[i].TaxFlagID;
								TaxAuthority.Details.Add(TaxFlag);
							}
						}

						TaxAuthority.Save();

					}
					else
					{
						// Authorities already present are loaded by ID rather than created.
						TaxAuthority.Load(rs.FieldValueInt("TaxAuthorityID"));
					}

					pObj_TaxCode.Details.Add(TaxAuthority);

					rs.MoveNext();
				}

				DG.DB.Connection.CloseResults(rs);

				// The return value is whatever Save returns for the new tax code.
				functionReturnValue = pObj_TaxCode.Save();
			}

			cmd = null;

			return functionReturnValue;

		}

		public static CoShTaxDetails Sh_GetTaxDetails(int lTaxCodeID)
		{
			DG.DB.Results rs = null;
			CoShTaxDetails TaxDetails = new CoShTaxDetails();
			CoShTaxDetail TaxDetail = null;
			string sSQL = string.Empty;
			double dOverrideRate = 0;
			int iOverrideRateType = 0;

			// Reset is followed by a Count check, so details are queried only when the collection
			// is empty after the reset.
			TaxDetails.Reset();

			if (TaxDetails.Count == 0)
			{
				sSQL = "EXEC SH_GetTaxDetails " + lTaxCodeID.ToString();
				if (DG.DB.Connection.GetResults(sSQL, out rs))
				{
					while (rs.HasMoreRecords())
					{
						TaxDetail = new CoShTaxDetail();
						TaxDetail.TaxAuthorityID = rs.FieldValueInt("TaxAuthorityID");
						TaxDetail.TaxAuthorityDescription = rs.NZFieldValueString("TaxAuthorityDescription");
						TaxDetail.TaxCodeID = lTaxCodeID;
						TaxDetail.LiabilityGLID = rs.FieldValueInt("LiabilityGLID");
						dOverrideRate = rs.NZFieldValueDouble("OverrideRate");
						iOverrideRateType = rs.NZFieldValueInt("RateType");
						TaxDetail.Rate = rs.FieldValueDouble("Rate");

						// A positive override wins: a rate-type override multiplies the base rate,
						// for example 0.5 times 8 gives 4; any other type replaces it outright.
						if (dOverrideRate > 0)
						{
							if (iOverrideRateType == (int)CoVariousLists.OverrideRateType.vlTaxRateTypeRate)
							{
								TaxDetail.Rate = dOverrideRate * TaxDetail.Rate;
							}
							else
							{
								TaxDetail.Rate = dOverrideRate;
							}
						}

						TaxDetail.TaxFlags = rs.FieldValueInt("TaxFlag");
						TaxDetail.TaxFlagID = rs.FieldValueInt("TaxFlagID");
						TaxDetail.TaxFlagCode = rs.NZFieldValueString("TaxFlagCode");
						TaxDetail.ItemUnitExceptionID = rs.NZFieldValueInt("ItemUnitExceptionID");
						TaxDetail.TaxFlagExceptionID = rs.NZFieldValueInt("TaxFlagExceptionID");
						TaxDetail.InvoiceExceptionID = rs.NZFieldValueInt("InvoiceExceptionID");
						TaxDetail.DetailType = (int)CoVariousLists.TaxDetailType.vlTaxDetailNormal;
						TaxDetail.VatInputLiabilityGLID = rs.NZFieldValueInt("VatInputLiabilityGLID");
						TaxDetail.TaxConsumptionTypeID = rs.NZFieldValueInt("TaxConsumptionTypeID");

						// Each detail is stored under its key and a separate copy goes into Cache.
						TaxDetails.Add(TaxDetail, TaxDetail.GetKey);

						TaxDetails.Cache.Add(TaxDetail.CopyOf());

						rs.MoveNext();
					}
				}

				// Called even when GetResults failed and rs may still be null.
				DG.DB.Connection.CloseResults(rs);
			}

			return TaxDetails;
		}

		/// <summary>
		/// Get TaxDetails for multiple TaxCodes
		/// </summary>
		/// <param name="TaxCodeIDs">Comma separated list of TaxCodeIDs (string)</param>
		/// <returns></returns>
		public static CoShTaxDetails Sh_GetTaxDetailsForMultipleTaxCodes(string TaxCodeIDs)
		{
			//Queries for tax details
			DG.DB.Results rs = null;
			CoShTaxDetails TaxDetails = new CoShTaxDetails();
			CoShTaxDetail TaxDetail = null;
			string sSQL = string.Empty;
			double dOverrideRate = 0;
			int iOverrideRateType = 0;

			// The whole comma-separated ID list goes in as one quoted string argument.
			sSQL = "EXEC SH_GetMultipleTaxDetails " + DG.DB.Utils.Basic.SQLQuotedString(TaxCodeIDs);
			if (DG.DB.Connection.GetResults(sSQL, out rs))
			{
				while (rs.HasMoreRecords())
				{
					TaxDetail = new CoShTaxDetail();
					TaxDetail.TaxCodeID = rs.FieldValueInt("TaxCodeID");
					TaxDetail.TaxAuthorityID = rs.FieldValueInt("TaxAuthorityID");
					TaxDetail.TaxAuthorityDescription = rs.NZFieldValueString("TaxAuthorityDescription");
					TaxDetail.LiabilityGLID = rs.FieldValueInt("LiabilityGLID");
					dOverrideRate = rs.NZFieldValueDouble("OverrideRate");
					iOverrideRateType = rs.NZFieldValueInt("RateType");
					TaxDetail.Rate = rs.FieldValueDouble("Rate");

					// Same override rule as for a single tax code: multiply for a rate-type
					// override, otherwise replace.
					if (dOverrideRate > 0)
					{
						if (iOverrideRateType == (int)CoVariousLists.OverrideRateType.vlTaxRateTypeRate)
						{
							TaxDetail.Rate = dOverrideRate * TaxDetail.Rate;
						}
						else
						{
							TaxDetail.Rate = dOverrideRate;
						}
					}

					TaxDetail.TaxFlags = rs.FieldValueInt("TaxFlag");
					TaxDetail.TaxFlagID = rs.FieldValueInt("TaxFlagID");
					TaxDetail.TaxFlagCode = rs.NZFieldValueString("TaxFlagCode");
					TaxDetail.ItemUnitExceptionID = rs.NZFieldValueInt("ItemUnitExceptionID");
					TaxDetail.TaxFlagExceptionID = rs.NZFieldValueInt("TaxFlagExceptionID");
					TaxDetail.InvoiceExceptionID = rs.NZFieldValueInt("InvoiceExceptionID");
					TaxDetail.DetailType = (int)CoVariousLists.TaxDetailType.vlTaxDetailNormal;
					TaxDetail.VatInputLiabilityGLID = rs.NZFieldValueInt("VatInputLiabilityGLID");
					TaxDetail.TaxConsumptionTypeID = rs.NZFieldValueInt("TaxConsumptionTypeID");

					TaxDetails.Add(TaxDetail, TaxDetail.GetKey);

					TaxDetails.Cache.Add(TaxDetail.CopyOf());

					rs.MoveNext();
				}
			}

			DG.DB.Connection.CloseResults(rs);
			TaxDetail = null;

			return TaxDetails;
		}


		/// <summary>
		/// Discount date is the transaction date plus the discount days; for example 1 March plus
		/// 10 gives 11 March.
		/// </summary>
		public static System.DateTime Sh_TermDiscountDate(System.DateTime p_txn_date, int p_days)
		{
			return p_txn_date.AddDays(p_days);
		}

		/// 
		///<summary>Adapted from EA ASP routine</summary>
		///<param name="p_invoice_date">(required) - Invoice date to base payment on.</param>
		///<param name="iDuePeriod">Time before payment due in days. If specified this will be the sole calculator for the due date irrespective of other parameters.</param>
		///<param name="iDueDay">(optional) - The day of the month payment is due.</param>
		///<param name="iDueMonths">(optional) - The number of months to add to the invoice's month before use in
		///calculating the date payment is due.</param>
		///<param name="iDueMinPeriod">(optional) - The min periods before payment is due.</param>
		///<returns></returns>
		public static System.DateTime Sh_TermDueDate(System.DateTime p_invoice_date, int iDuePeriod, int iDueDay, int iDueMonths, int iDueMinPeriod)
		{
			// With neither a period nor a day of month, the invoice date itself is due.
			if (iDuePeriod == 0 && iDueDay == 0)
			{
				return p_invoice_date;
			}

			if (iDuePeriod > 0)
			{
				//If due period filled in, take that as given and ignore the others
				return p_invoice_date.AddDays(iDuePeriod);
			}
			else
			{
				//due period not specified
				//get the date part of the invoice date
				int invoiceDay = p_invoice_date.Day;
				int invoiceMonth = p_invoice_date.Month;
				int invoiceYear = p_invoice_date.Year;

				//due date defaults to the specified date.

				//if months to add was specified, add it to the invoice date
				//to get the month that the day of the month (rather than the
				//invoice day) will be paid in.
				invoiceMonth = invoiceMonth + iDueMonths;
				//if the due date exceeds 12, carry the remainder to the next
				//year and increment the year.
				if (invoiceMonth > 12)
				{
					// Only one year of carry is handled, so month values above 24 reach
					// DaysInMonth out of range.
					invoiceYear = invoiceYear + 1;
					invoiceMonth = invoiceMonth - 12;
				}

				//find out how many days the specified moth has
				int daysInMonth = System.DateTime.DaysInMonth(invoiceYear, invoiceMonth);

				//adjust the due date to use the specified day for the date.

				//if the specified day exceeded the number of days in the month
				//(e.g. specified 31 in feb), then take the number of days in that
				//month (e.g. 28) as the due date.
				if (iDueDay > daysInMonth)
				{
					invoiceDay = daysInMonth;
				}
				else
				{
					//specified day falls within month range, simple, take it
					invoiceDay = iDueDay;
				}

				//we have the due date now so construct it
				System.DateTime dueDate = new System.DateTime(invoiceYear, invoiceMonth, invoiceDay);

				//determine the days between the due date and the invoice date to
				//determine the due period.
				System.TimeSpan difference = dueDate - p_invoice_date;
				// The time of day on the invoice date counts, and the cast truncates toward zero.
				int period = (int)(difference.TotalDays);

				//HACK!!!! The below is a quick and dirty attempt to add extra functionality for
				//one customer, try not to allow this to leak into the general code as often as possible.
				//used here to allow a min due date of n days from invoice date
				//uses iDueMinPeriod to specify minimum number of due days
				if (period < iDueMinPeriod)
				{
					//take the min date as the due date
					dueDate = p_invoice_date.Date.AddDays(iDueMinPeriod);
					// invoiceDay here is the due day already clamped to the first month's length.
					if (dueDate.Day < invoiceDay)
					{
						//if the calculated due date day precedes the specified day
						//then the minimum number of days would have it occurring in the
						//same month as the invoce date, modify it so that it paid on the
						//specified day.
						dueDate = new System.DateTime(dueDate.Year, dueDate.Month, System.Math.Min(invoiceDay, System.DateTime.DaysInMonth(dueDate.Year, dueDate.Month)));
					}
					else if (dueDate.Day > invoiceDay)
					{
						//if the calculated due date exceeds the specified day, then
						//it will end up being paid in the following month. Modify it
						//so that it actually gets paid in the specified day in the
						//following month. Then check that the specified day fits the
						//days of the month (if it doesn't use number of days in month.)
						dueDate = dueDate.AddMonths(1);

						// Days are recounted for the month after the shift, since that month may
						// be shorter; for example, a due day of 31 becomes 30 in April.
						daysInMonth = System.DateTime.DaysInMonth(dueDate.Year, dueDate.Month);

						//adjust the due date to use the specified day for the date.
						//if the specified day exceeded the number of days in the month
						//(e.g. specified 31 in feb), then take the number of days in that
						//month (e.g. 28) as the due date.
						if (iDueDay > daysInMonth)
						{
							invoiceDay = daysInMonth;
						}
						else
						{
							//specified day falls within month range, simple, take it
							invoiceDay = iDueDay;
						}

						//we have the due date now so construct it
						dueDate = new System.DateTime(dueDate.Year, dueDate.Month, invoiceDay);
					}
				}

				return dueDate;
			}
		}
	}
}
