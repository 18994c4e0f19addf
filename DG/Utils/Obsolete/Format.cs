using System;
using System.Globalization;
using DG.DB;
using DG.DB.Utils;

namespace DG.Utils.Obsolete {
    /// <summary>Values as the user reads them, in the current culture; an unset date gives "".</summary>
    public static class Format {
        public static string Co_FormatDate(DateTime d) => Basic.IsDateNull(d) ? string.Empty : d.ToString("d", CultureInfo.CurrentCulture);
        public static string Co_FormatDateTime(DateTime d) => Basic.IsDateNull(d) ? string.Empty : d.ToString("g", CultureInfo.CurrentCulture);
        public static string Co_FormatDouble(double d, int iDecimals) => d.ToString("N" + iDecimals, CultureInfo.CurrentCulture);
        public static string Co_FormatCurrency(currency c, int iDecimals = 2) => ((decimal)c).ToString("C" + iDecimals, CultureInfo.CurrentCulture);
    }
}
