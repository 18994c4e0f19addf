namespace DG.Common.Utils {
    public static class Format {
        /// <summary>A number format with group separators and iDecimals decimals, e.g. "#,##0.00" for 2.</summary>
        public static string DecimalFormatString(int iDecimals) {
            return iDecimals > 0 ? "#,##0." + new string('0', iDecimals) : "#,##0";
        }
    }
}
