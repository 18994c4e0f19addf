/*
 * Builds and queries a month-by-month amortization schedule for a financed contract.
 * CalcLeaseTermStartAndEndDates walks billing cycles from the contract's billing start to find the
 * payment start, the target day and a month offset. The target day and offset are the inputs
 * CalculateAmortizationSchedule takes to step its period dates. CalculateAmortizationSchedule
 * rebuilds Details, one entry per period up to the term or buyout date, and sets the buyout
 * fields. The two Find methods then look up a period by its from or to date with a two-day
 * tolerance.
 */
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using System;

namespace DG.EA.BL
{
	public class CoSCContractAmortization
	{
		private const string ME_NAME = "CoSCContractAmortization";
        /// <summary>
        /// Backing field for Details, created lazily on first read.
        /// </summary>
        private CoCollection<CoSCContractAmortizationDetail> _m_col = null;
		public int AmortizationID { get; set; } = Basic.IDNull;
		public DateTime FundingDate { get; set; } = Basic.DateNull;
		public currency FinancedAmount { get; set; } = 0;
		public currency PaymentAmount { get; set; } = 0;
		public DateTime PaymentStartDate { get; set; } = Basic.DateNull;
		public DateTime PaymentEndDate { get; set; } = Basic.DateNull;
		public int Term { get; set; } = 0;
		public double InterestRate { get; set; } = 0.0;
		public currency InterestTotal { get; set; } = 0;
		public currency PaymentBalance { get; set; } = 0;
		public DateTime LastPaymentDate { get; set; } = Basic.DateNull;
		public DateTime NextPaymentDate { get; set; } = Basic.DateNull;
		public DateTime TerminationDate { get; set; } = Basic.DateNull;
		public int AmortizationTerminationCodeID { get; set; } = Basic.IDNull;
		public currency InterestBalance { get; set; } = 0;
		public currency FinancedBalance { get; set; } = 0;
		public currency BuyoutAmount { get; set; } = 0;
		public currency BuyoutPrincipalAmount { get; set; } = 0;
		public currency BuyoutInterestAmount { get; set; } = 0;
		public int FinancedGLID { get; set; } = Basic.IDNull;

		/// <summary>
		/// The setter accepts null; the next read then creates a fresh empty collection in its
		/// place.
		/// </summary>
		public CoCollection<CoSCContractAmortizationDetail> Details
		{
			get
			{
				if (_m_col == null)
				{
					_m_col = new CoCollection<CoSCContractAmortizationDetail>();
				}
				return _m_col;
			}
			set
			{
				_m_col = value;
			}
		}

		/// <summary>
		/// Each period's interest is the monthly rate times the balance carried from the previous
		/// period, and principal is the payment minus that interest. The first period is prorated
		/// when funding comes before the payment start, and a period crossing the buyout date is
		/// prorated and treated as a balloon.
		/// </summary>
		public void CalculateAmortizationSchedule(
					DateTime dFundingDate, //ActionDate
					DateTime dPaymentStartDate,
					DateTime dPaymentTargetDay,
					int iCycles,
					int iTerm,
					double dblAnnualInterestRate, //CoSCContractContractPayment.AnnualInterestRate
					currency cPaymentAmount, 
					currency cAmountFinanced, 
					DateTime dBuyOutDate )
		{
			// An annual rate of 0.06 gives 0.005 per month.
			double MonthlyInterestRate = dblAnnualInterestRate / 12;

			currency cTempBalance = cAmountFinanced;

			DateTime dPaymentDate = dPaymentStartDate.AddMonths(1);
			DateTime dFirstOfMonth = dPaymentStartDate;
			DateTime dEndOfMonth = Basic.DateNull;
			int iDetailID = 0;

			bool bBalloonPayment = false;
			bool bLastUpdatedDay = false;


			currency cInterestAmount = 0;
			currency cPrincipalAmount = 0;
			currency cBalanceAmount = 0;

			currency cTotalPayments = 0;
			currency cTotalInterest = 0;
			// Starts at the full scheduled total, for example 250.00 x 36 = 9000.00, and drops by
			// each period's payment.
			currency cRemainingPaymentBalance = (currency)(cPaymentAmount * iTerm);

			// Buyout fields are reset, so a schedule with no buyout period leaves them at 0.
			BuyoutAmount = 0;
			BuyoutPrincipalAmount = 0;
			BuyoutInterestAmount = 0;

			// With no buyout date given, it defaults to the payment start plus the term in months,
			// which is the end of the full term.
			if ( dBuyOutDate == Basic.DateNull )
			{
				dBuyOutDate = dPaymentStartDate.AddMonths( iTerm );
			}
			// Details is cleared, so each call replaces the schedule rather than appending to it.
			Details.Clear();
			for (iDetailID = 0; iDetailID < iTerm; iDetailID++)
			{
				//** only run through the terms up until the buyout date *//
				if (dPaymentDate < (dBuyOutDate.AddMonths(1)))
				{
					//** check for a funding date prior to the first payment date to calc a partial period - if found end-date will not be updated*//
					//** if not just calc a normal monthly payment cycle *//
					if (iDetailID == 0 && dFundingDate < dPaymentStartDate)
					{
						// Partial first period: whole days between funding and payment start
						// divided by 30.41667 gives fractional months, for example 30 days gives
						// about 0.986 months of interest.
						TimeSpan t = dPaymentStartDate.Subtract(dFundingDate);
						double dblMonths = t.Days / 30.41667;
						cInterestAmount = (currency)(MonthlyInterestRate * cAmountFinanced * dblMonths);
						cInterestAmount = (currency)System.Math.Round(cInterestAmount, 2);
						cPrincipalAmount = (currency)(cPaymentAmount - cInterestAmount);
						cBalanceAmount = (currency)(cAmountFinanced - cPrincipalAmount);
					}
					else if (dPaymentDate <= dBuyOutDate)
					{
						// Regular period with full monthly interest on the carried balance.
						cInterestAmount = (currency)(MonthlyInterestRate * cAmountFinanced);
						cInterestAmount = (currency)System.Math.Round(cInterestAmount, 2);
						cPrincipalAmount = (currency)(cPaymentAmount - cInterestAmount);
						cBalanceAmount = (currency)(cAmountFinanced - cPrincipalAmount);
					}
					else
					{
						//* have reached the buyout date for the last partial monthly period *//
						double dblPortion = 0.0;
						DateTime tempDate;
						int iTempCheck;
						// Finds the last day of the month holding the day before the buyout. For a
						// 15 Mar buyout this is 14 Mar, then 1 Mar, then 31 Mar, so iTempCheck is
						// 31.
						tempDate = dBuyOutDate.AddDays(-1);
						tempDate = tempDate.AddDays(1 - tempDate.Day);
						tempDate = tempDate.AddMonths(1).AddDays(-1);
						iTempCheck = tempDate.Day;

						if (dBuyOutDate.Day == dPaymentDate.Day)
						{
							dblPortion = 1;
						}
						else
						{
							// The share of the month kept is (days in month - days from buyout to
							// payment date) / days in month. A 15 Mar buyout with a 20 Mar payment
							// date gives (31 - 5) / 31, about 0.839.
							dblPortion = ((double)(iTempCheck) - (dPaymentDate.Subtract(dBuyOutDate).Days)) / iTempCheck;
						}
						cInterestAmount = (currency)(MonthlyInterestRate * cAmountFinanced * dblPortion);
						cInterestAmount = (currency)System.Math.Round(cInterestAmount, 2);
						// The payment itself is scaled by the same portion and overwrites
						// cPaymentAmount for the rest of the loop.
						cPaymentAmount = (currency)System.Math.Round(cPaymentAmount * dblPortion, 2);
						cPrincipalAmount = (currency)(cPaymentAmount - cInterestAmount);
						cBalanceAmount = (currency)(cAmountFinanced - cPrincipalAmount);
						dPaymentDate = dBuyOutDate;
						if (dblPortion != 1.0)
						{
							bLastUpdatedDay = true;
						}
						bBalloonPayment = true;
					}
					// cTotalPayments sums principal only, which is what the final-period check
					// compares with the amount financed.
					cTotalPayments += cPrincipalAmount;
					cTotalInterest += cInterestAmount;
					cRemainingPaymentBalance -= cPaymentAmount;

					//** if last period - recalc the principal and interest amounts to make the balance = 0 *//
					if (iDetailID == iTerm - 1 && !bBalloonPayment)
					{
						if (cTotalPayments != cTempBalance)
						{
							if (cTotalPayments > cTempBalance)
							{
								cPrincipalAmount = (currency)(cPrincipalAmount - System.Math.Abs(cTempBalance - cTotalPayments));
								cInterestAmount = (currency)(cInterestAmount + System.Math.Abs(cTempBalance - cTotalPayments));
							}
							else
							{
								cPrincipalAmount = (currency)(cPrincipalAmount + System.Math.Abs(cTempBalance - cTotalPayments));
								cInterestAmount = (currency)(cInterestAmount - System.Math.Abs(cTempBalance - cTotalPayments));
							}
						}
						cBalanceAmount = 0;
					}

					CoSCContractAmortizationDetail oAmort_Detail = new CoSCContractAmortizationDetail();

					// DetailID is 1-based. Date is the day before the payment date, and
					// PeriodToDate is the payment date itself.
					oAmort_Detail.DetailID = iDetailID + 1;
					oAmort_Detail.Date = dPaymentDate.AddDays(-1);
					oAmort_Detail.PeriodFromDate = dFirstOfMonth;
					oAmort_Detail.PeriodToDate = oAmort_Detail.Date.AddDays(1);
					oAmort_Detail.PaymentAmount = cPaymentAmount;
					oAmort_Detail.InterestAmount = cInterestAmount;
					oAmort_Detail.PrincipalAmount = cPrincipalAmount;
					oAmort_Detail.BalanceAmount = cBalanceAmount;
					oAmort_Detail.RemainingPaymentBalanceAmount = cRemainingPaymentBalance;
					// Buyout principal and interest are recorded only when the buyout period was a
					// true fraction of a month.
					if (bLastUpdatedDay)
					{
						BuyoutPrincipalAmount = cPrincipalAmount;
						BuyoutInterestAmount = cInterestAmount;
					}

					// The closing balance becomes the base for the next period's interest.
					cAmountFinanced = cBalanceAmount;
					Details.Add(oAmort_Detail);
					oAmort_Detail = null;
					if (bBalloonPayment)
					{
						BuyoutAmount = cBalanceAmount;
					}
					//** update the dates for the next run *//
                    dFirstOfMonth = dPaymentTargetDay.AddMonths(iCycles + iDetailID + 1);
                    dPaymentDate = dPaymentTargetDay.AddMonths(iCycles + iDetailID + 2);
				}
			}
		}

		/// <summary>
		/// Returns the first detail whose period start is within 2 whole days of the given date in
		/// either direction, or null if none is.
		/// </summary>
		public CoSCContractAmortizationDetail FindDetailByPeriodFromDate(DateTime dPeriodFromDate)
		{
			for (int iIdx = 0; iIdx < Details.Count; iIdx++)
			{
				if (Math.Abs(Details[iIdx].PeriodFromDate.Subtract(dPeriodFromDate).Days) <= 2)
				{
					return Details[iIdx];
				}
			}
			return null;
		}

		/// <summary>
		/// Same tolerance as FindDetailByPeriodFromDate, matched on the period end date.
		/// </summary>
		public CoSCContractAmortizationDetail FindDetailByPeriodToDate(DateTime dPeriodToDate)
		{
			for (int iIdx = 0; iIdx < Details.Count; iIdx++)
			{
				if (Math.Abs(Details[iIdx].PeriodToDate.Subtract(dPeriodToDate).Days) <= 2)
				{
					return Details[iIdx];
				}
			}
			return null;
		}

		public void CalcLeaseTermStartAndEndDates(
					CoSCBillingCycle oBillingCycle,
					DateTime dContractBaseLastBillingDate,
					DateTime dContractBaseBillingStartDate,
					DateTime dStartDate,
					int iMonthlyTerm,
					ref DateTime dPaymentStartDate,
					ref DateTime dPaymentTargetDay,
					ref int iPaymentTargetDateCycles,
					ref DateTime dLeaseTermStartDate,
					ref DateTime dLeaseTermEndDate)
		{
			DateTime dEndDate = Basic.DateNull;
			iPaymentTargetDateCycles = 0;
			// The billing start date is preferred, and the last billing date is used only when the
			// start is DateNull.
			dPaymentStartDate = (dContractBaseBillingStartDate == Basic.DateNull) ? dContractBaseLastBillingDate : dContractBaseBillingStartDate;
			dPaymentTargetDay = dPaymentStartDate;
			// Only the date part of dStartDate is compared. Forward stepping counts each cycle
			// moved, and backward stepping counts down each cycle that still lands on or after the
			// start date.
			if (dPaymentStartDate < dStartDate.Date)
			{
				while (dPaymentStartDate < dStartDate.Date)
				{
					oBillingCycle.GetNextCycleDates(dPaymentTargetDay, ref dPaymentStartDate, ref dEndDate, 1);
					iPaymentTargetDateCycles++;
				}
			}
			else
			{
				DateTime dTempPaymentStartDate = dPaymentStartDate;
				// The loop ends only once GetPrevCycleDates moves the temporary date to or before
				// dStartDate.Date. Only moves that stay on or after that date update the payment
				// start.
				while (dTempPaymentStartDate > dStartDate.Date)
				{
					oBillingCycle.GetPrevCycleDates(dPaymentTargetDay, ref dTempPaymentStartDate, ref dEndDate);
					if (dTempPaymentStartDate >= dStartDate.Date)
					{
						dPaymentStartDate = dTempPaymentStartDate;
						iPaymentTargetDateCycles = 
							iPaymentTargetDateCycles - 1;
					}
				}
			}

			// Cycles are turned into months. Two cycles forward with NumberOfMonths of 3 gives an
			// offset of 6, and the lease runs from target + 6 to target + 6 + iMonthlyTerm months.
			iPaymentTargetDateCycles = iPaymentTargetDateCycles * oBillingCycle.NumberOfMonths();

			dLeaseTermStartDate = dPaymentTargetDay.AddMonths(iPaymentTargetDateCycles);
			dLeaseTermEndDate = dPaymentTargetDay.AddMonths(iMonthlyTerm + iPaymentTargetDateCycles);
		}
	}
}
