namespace DG.EA.BL {
    /// <summary>Names of the tables that the counters and statements of the AR and CB libraries use.</summary>
    public static class TableName {
        public const string ARInvoices = "ARInvoices";
        public const string ARReceiptDetails = "ARReceiptDetails";
        public const string ARReceipts = "ARReceipts";
        public const string CBInstantCheckAudit = "CBInstantCheckAudit";
        public const string SHInvoiceTypes = "SHInvoiceTypes";
    }
}
