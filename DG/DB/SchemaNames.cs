/*
 * Keeps the table and column names that the data layer writes into SQL text as string constants,
 * each equal to its own identifier through nameof. Callers pass them to SQLStatement and
 * SQLString, and to the Results readers when they read columns back.
 */
namespace DG.DB {
    /// <summary>Names of the tables that the code names through constants.</summary>
    public static class TableName {
        /// <summary>
        /// Because nameof yields the identifier itself, renaming a constant also changes the name
        /// sent to the database. SQLStatement.Build writes the table name as given, with no
        /// brackets.
        /// </summary>
        public const string ARInvoices = nameof(ARInvoices), ARReceiptDetails = nameof(ARReceiptDetails), ARReceipts = nameof(ARReceipts);
        public const string CBInstantCheckAudit = nameof(CBInstantCheckAudit), SHInvoiceTypes = nameof(SHInvoiceTypes);
    }

    /// <summary>Names of the columns that the code names through constants.</summary>
    public static class ColumnName {
        /// <summary>
        /// SQLStatement wraps these names in brackets through its Column helper, so names such as
        /// Date or Type stay plain column names there. SQL text written by hand through SQLString
        /// gets no brackets added. The Results readers look a column up by the name string, and one
        /// missing from the result throws in the FieldValue readers.
        /// </summary>
        public const string Amount = nameof(Amount), AppliedID = nameof(AppliedID), AppliedReceivablePayableID = nameof(AppliedReceivablePayableID);
        public const string ApplyToReceiptID = nameof(ApplyToReceiptID), BalanceSheetGroupID = nameof(BalanceSheetGroupID), BranchID = nameof(BranchID);
        public const string CardExpDate = nameof(CardExpDate), CardNumber = nameof(CardNumber), CashbookBalanceSheetGroupID = nameof(CashbookBalanceSheetGroupID);
        public const string ChargeAccountInfo = nameof(ChargeAccountInfo), CheckDate = nameof(CheckDate), CheckNumber = nameof(CheckNumber);
        public const string CreatorID = nameof(CreatorID), CustomerID = nameof(CustomerID), Date = nameof(Date);
        public const string DatePeriod = nameof(DatePeriod), Description = nameof(Description), DetailID = nameof(DetailID);
        public const string DivisionID = nameof(DivisionID), EFTReference = nameof(EFTReference), Fee = nameof(Fee);
        public const string FeeDeptID = nameof(FeeDeptID), FeeGLID = nameof(FeeGLID), GLID = nameof(GLID);
        public const string InstantCheckID = nameof(InstantCheckID), InvoiceID = nameof(InvoiceID), LastUpdate = nameof(LastUpdate);
        public const string Method = nameof(Method), Module = nameof(Module), NoteFlag = nameof(NoteFlag);
        public const string NoteID = nameof(NoteID), OpenAmount = nameof(OpenAmount), Period = nameof(Period);
        public const string ReceiptID = nameof(ReceiptID), ReceiptNumber = nameof(ReceiptNumber), ReceivablePayableID = nameof(ReceivablePayableID);
        public const string Reference = nameof(Reference), SalesTaxCreditMemoID = nameof(SalesTaxCreditMemoID), Source = nameof(Source);
        public const string SubType = nameof(SubType), TermDiscount = nameof(TermDiscount), TermDiscountDeptID = nameof(TermDiscountDeptID);
        public const string TermDiscountGLID = nameof(TermDiscountGLID), TransactionTypeID = nameof(TransactionTypeID), Type = nameof(Type);
        public const string Unapplied = nameof(Unapplied), UnappliedGLID = nameof(UnappliedGLID), UpdatorID = nameof(UpdatorID);
        public const string Void = nameof(Void), VoidID = nameof(VoidID);
    }
}
