namespace DG.EA.BL {
    /// <summary>Document and serial numbers that are drawn later.</summary>
    public static class CoConstDocNum {
        /// <summary>A number that the next counter value replaces on save (Consts.IsNextRegCounterKey).</summary>
        public const string DOCNUMBER_NEXT = "(Next)";
        /// <summary>The DOCUMENTS counter of receipt numbers.</summary>
        public const string DOCNUMTYPE_RECEIPT = "ReceiptNumber";
        public const string SERIALNUMBER_NEXT = "(Next)";
        /// <summary>A serial number that the user must still enter (the placeholder that the serial checks look for).</summary>
        public const string SERIALNUMBER_MANUAL = "?????????";
    }
}
