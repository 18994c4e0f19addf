/*
 * Holds one period of an amortization schedule: its dates, the payment split into principal and
 * interest, the balance left, and the remaining scheduled payment total.
 */
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using System;

namespace DG.EA.BL
{
	public class CoSCContractAmortizationDetail : ICoCollectable
	{
		/// <summary>
		/// CalculateAmortizationSchedule numbers these from 1.
		/// </summary>
		public int DetailID { get; set; }
		public DateTime Date { get; set; } = Basic.DateNull;
		public DateTime PeriodFromDate { get; set; } = Basic.DateNull;
		public DateTime PeriodToDate { get; set; } = Basic.DateNull;
		public currency PaymentAmount { get; set; } = 0;
		public currency PrincipalAmount { get; set; } = 0;
		public currency InterestAmount { get; set; } = 0;
		public currency BalanceAmount { get; set; } = 0;
		public currency RemainingPaymentBalanceAmount { get; set; } = 0;
		/// <summary>
		/// CalculateAmortizationSchedule does not set this flag.
		/// </summary>
		public bool BuyOutDetail { get; set; }
	}
}
