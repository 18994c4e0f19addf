/*
 * Builds and checks an installment schedule that splits a total amount into dated payments.
 * CreateSchedule replaces the payment list with evenly spaced, equal payments, and the last
 * payment absorbs the rounding remainder. ValidateSchedule checks the current list, which callers
 * may have edited, against the total and the date range, and reports error keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DG.EA.BL
{
    public class CoARAPSchedule : DG.Utils.ICoCollectable
    {
        List<CoARAPSchedulePayment> _Payments;
        public List<CoARAPSchedulePayment> Payments
        {
            get { return _Payments; }
        }

        public int NumberOfPayments { get { return _Payments.Count; } }

        public CoARAPSchedule()
        {
            _Payments = new List<CoARAPSchedulePayment>();
        }

        /// <summary>
        /// Rejects counts outside 1..60 and totals that are zero or less. Each payment is the total
        /// divided by the count, cut down to whole cents. Dates step by (dueDate - createDate) /
        /// count days, cut to whole days, and the last payment falls on dueDate itself. Example:
        /// 100.00 in 3 payments over 30 days gives 33.33 on day 10 and day 20, then 33.34 on
        /// dueDate once the remainder is added.
        /// </summary>
        public bool CreateSchedule(int numberOfPayments, DateTime createDate, DateTime dueDate, DB.currency totalAmount)
        {
            if (numberOfPayments < 1 || numberOfPayments > 60) return false;
            // A due date before the create date is allowed only for a single payment, which then
            // falls on dueDate.
            if (dueDate < createDate && numberOfPayments != 1) return false;
            if (totalAmount <= 0) return false;

            double days = (dueDate - createDate).TotalDays;
            double days_per_payment = days / numberOfPayments;
            DB.currency payment_amount = (DB.currency)(Math.Floor((double)totalAmount / numberOfPayments * 100.0) / 100.0);
            _Payments = new List<CoARAPSchedulePayment>();
            for (int i = 0; i < numberOfPayments; i++)
            {
                DateTime date;

                //If it's last payment, date = dueDate
                //else date = createdate + days
                date = createDate.Date.AddDays(days_per_payment * (i + 1)).Date;
                if (i == (numberOfPayments - 1)) date = dueDate;

                _Payments.Add(new CoARAPSchedulePayment()
                {
                    NthPayment = i + 1,
                    Date = date,
                    Amount = payment_amount
                });
            }

            // The sum is taken in double. Any difference from totalAmount, such as 0.01 left after
            // truncation, is moved onto the last payment.
            DB.currency theSum = (DB.currency)Payments.Sum(x => (double)x.Amount);
            if (theSum != totalAmount)
            {
                //We need to add/subtract some money from the last payment
                Payments.Last().Amount += totalAmount - theSum;
            }
            return true;
        }

        /// <summary>
        /// Returns true when no error key was added, so an empty list always passes. nthpayment is
        /// set only for the first payment, in NthPayment order, whose date is earlier than the one
        /// before it.
        /// </summary>
        public bool ValidateSchedule(DateTime createDate, DateTime dueDate, DB.currency totalAmount, ref List<string> errors, ref int nthpayment)
        {
            errors = new List<string>();
            if (_Payments.Count > 0)
            {
                DB.currency theSum = (DB.currency)Payments.Sum(x => (double)x.Amount);
                if (totalAmount != theSum) errors.Add("ScheduleAmountsDoNotEqualTotalAmount");

                DateTime last_date = DateTime.MinValue;
                foreach (var payment in _Payments.OrderBy(x => x.NthPayment))
                {
                    if (last_date > payment.Date)
                    {
                        errors.Add("DueDateForPaymentNumberXIsNotSequential");
                        nthpayment = payment.NthPayment;
                        break;
                    }
                    last_date = payment.Date;
                }

                // No dupes
                var q = from p in _Payments
                        group p by p.Date into g
                        where g.Count() > 1
                        select g;
                if (q.Count() > 0)
                    errors.Add("PaymentDateDuplicatedInSchedule");

                if (Payments.Min(x => x.Date) < createDate) errors.Add("ScheduledPaymentsCannotBeDuePriorToInvoiceDate");
                if (Payments.Max(x => x.Date) > dueDate) errors.Add("AllScheduledPaymentsMustBeBeforeDueDate");
            }

            return (errors.Count == 0);
        }
    }

    public class CoARAPSchedulePayment
    {
        public int NthPayment { get; set; } = 1;
        public DateTime Date { get; set; } = DateTime.MinValue;
        public DB.currency Amount { get; set; } = 0;
        public bool Edited { get; set; }
    }
}
