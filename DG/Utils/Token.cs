namespace DG.Utils {
    public static class Token {
        /// <summary>
        /// The text before the first sSep; sRest gets the text after it. Without sSep the whole
        /// text is returned and sRest becomes empty.
        /// </summary>
        public static string StrToken(string sText, string sSep, ref string sRest) {
            sText = sText ?? string.Empty;
            int i = string.IsNullOrEmpty(sSep) ? -1 : sText.IndexOf(sSep, System.StringComparison.Ordinal);
            if (i < 0) {
                sRest = string.Empty;
                return sText;
            }
            sRest = sText.Substring(i + sSep.Length);
            return sText.Substring(0, i);
        }
    }
}
