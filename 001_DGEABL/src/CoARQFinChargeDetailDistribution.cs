/*
 * Holds one line of a finance-charge detail: the source receivable/payable and its dates,
 * reference and labels, plus due, average-daily, calculated and final amounts.
 */
using System;

using DG.Utils;
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
    public class CoARQFinChargeDetailDistribution : ICoCollectable
    {
        /// <summary>
        /// IDs start at IDNull, dates at DateNull, text at an empty string and amounts at zero.
        /// </summary>
        public int ReceivablePayableID { get; set; }  = Basic.IDNull;
        public DateTime TransDate { get; set; }  = Basic.DateNull;
        public DateTime DueDate { get; set; }  = Basic.DateNull;
        public string Reference { get; set; }  = "";
        public string TransactionType { get; set; }  = "";
        public string Branch { get; set; }  = "";
        public string Division { get; set; }  = "";
        public currency Due { get; set; }  = 0;
        public currency AverageDaily { get; set; }  = 0;
        public currency CalcAmount { get; set; }  = 0;
        public currency Amount { get; set; }  = 0;
    }
}
