namespace DG.EA.BL
{
    /// <summary>
    /// Placeholders of document and serial numbers that are drawn on save, and the counter names
    /// (registry Documents key) they are drawn from.
    /// </summary>
    public static class CoConstDocNum
    {
        public const string DOCNUMBER_NEXT = "(Next)";
        /// <summary>The serial number is drawn automatically when the line is saved.</summary>
        public const string SERIALNUMBER_NEXT = "(Next)";
        /// <summary>The serial number is still to be typed in.</summary>
        public const string SERIALNUMBER_MANUAL = "?????????";
        public const string DOCNUMTYPE_RECEIPT = "ReceiptNumber";
    }
}
