/*
 * Fifty string constants give each column name one spelling, so code that passes a ColumnName
 * member instead of a literal follows any change made here. Changing a value changes the column
 * that every such caller reads or writes, so each value must stay the name the column really has.
 * The class holds no state and no logic, only these constants.
 */
namespace DG.EA.BL {
    /// <summary>Names of the columns that the counters and statements of the AR and CB libraries use.</summary>
    public static class ColumnName {
        /// <summary>
        /// Members run in alphabetical order and each value spells its member's name exactly; keep
        /// new members in that order and in that form.
        /// </summary>
        public const string Amount = "Amount";
        public const string AppliedID = "AppliedID";
        public const string AppliedReceivablePayableID = "AppliedReceivablePayableID";
        public const string ApplyToReceiptID = "ApplyToReceiptID";
        public const string BalanceSheetGroupID = "BalanceSheetGroupID";
        public const string BranchID = "BranchID";
        public const string CardExpDate = "CardExpDate";
        public const string CardNumber = "CardNumber";
        public const string CashbookBalanceSheetGroupID = "CashbookBalanceSheetGroupID";
        public const string ChargeAccountInfo = "ChargeAccountInfo";
        public const string CheckDate = "CheckDate";
        public const string CheckNumber = "CheckNumber";
        public const string CreatorID = "CreatorID";
        public const string CustomerID = "CustomerID";
        /// <summary>
        /// Date, Period and DatePeriod are three separate column names; none is built from the
        /// others.
        /// </summary>
        public const string Date = "Date";
        public const string DatePeriod = "DatePeriod";
        public const string Description = "Description";
        public const string DetailID = "DetailID";
        public const string DivisionID = "DivisionID";
        public const string EFTReference = "EFTReference";
        public const string Fee = "Fee";
        /// <summary>
        /// Fee and TermDiscount each have companion columns named by adding DeptID and GLID to the
        /// same stem; Unapplied has only the GLID one.
        /// </summary>
        public const string FeeDeptID = "FeeDeptID";
        public const string FeeGLID = "FeeGLID";
        public const string GLID = "GLID";
        public const string InstantCheckID = "InstantCheckID";
        public const string InvoiceID = "InvoiceID";
        public const string LastUpdate = "LastUpdate";
        public const string Method = "Method";
        public const string Module = "Module";
        public const string NoteFlag = "NoteFlag";
        public const string NoteID = "NoteID";
        public const string OpenAmount = "OpenAmount";
        public const string Period = "Period";
        public const string ReceiptID = "ReceiptID";
        public const string ReceiptNumber = "ReceiptNumber";
        public const string ReceivablePayableID = "ReceivablePayableID";
        public const string Reference = "Reference";
        public const string SalesTaxCreditMemoID = "SalesTaxCreditMemoID";
        public const string Source = "Source";
        public const string SubType = "SubType";
        public const string TermDiscount = "TermDiscount";
        public const string TermDiscountDeptID = "TermDiscountDeptID";
        public const string TermDiscountGLID = "TermDiscountGLID";
        public const string TransactionTypeID = "TransactionTypeID";
        /// <summary>
        /// Type, SubType and TransactionTypeID are distinct names and one cannot stand in for
        /// another.
        /// </summary>
        public const string Type = "Type";
        public const string Unapplied = "Unapplied";
        public const string UnappliedGLID = "UnappliedGLID";
        public const string UpdatorID = "UpdatorID";
        public const string Void = "Void";
        public const string VoidID = "VoidID";
    }
}
