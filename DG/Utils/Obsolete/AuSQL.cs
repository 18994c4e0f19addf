using System;
using System.Globalization;
using DG.DB.Utils;

namespace DG.Utils.Obsolete {
    /// <summary>Values written as SQL literals.</summary>
    public static class AuSQL {
        /// <summary>'2024-03-01 10:00:00' ; an unset date gives NULL.</summary>
        public static string Au_ExpDate(DateTime d) => Basic.SQLQuotedDateString(d);

        /// <summary>The number in invariant form (1234.5); null or DBNull give NULL.</summary>
        public static string Au_ExpNumber(object v) =>
            v == null || v is DBNull ? "NULL" : Convert.ToDouble(v, CultureInfo.CurrentCulture).ToString("R", CultureInfo.InvariantCulture);
    }
}
