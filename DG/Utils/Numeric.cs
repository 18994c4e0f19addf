using System;
using DG.DB;

namespace DG.Utils {
    /// <summary>Rounding and number tests.</summary>
    public static class Numeric {
        /// <summary>Rounds to cents, halves away from zero (2.345 gives 2.35).</summary>
        public static currency RoundCurrency(currency cValue) =>
            new currency(Math.Round((decimal)cValue, 2, MidpointRounding.AwayFromZero));

        /// <summary>The number of decimals the value carries, kept within iMin..iMax (1.250 gives 2).</summary>
        public static int GetDecimalPrecision(double dValue, int iMin = 0, int iMax = 4) {
            decimal d = Math.Abs((decimal)dValue);
            int iScale = (decimal.GetBits(d / 1.000000000000000000000000000000000m)[3] >> 16) & 0xFF;
            return Math.Max(iMin, Math.Min(iMax, iScale));
        }

        /// <summary>Of two amounts, the one nearer zero (the first on a tie).</summary>
        public static currency MinAbs(currency c1, currency c2) => Math.Abs((decimal)c2) < Math.Abs((decimal)c1) ? c2 : c1;

        /// <summary>True when the text is a number in the current culture (as VB's IsNumeric).</summary>
        public static bool IsNumeric(string sValue) => Microsoft.VisualBasic.Information.IsNumeric(sValue);

        /// <summary>The value rounded to the nearest multiple of iIncrement (halves go up); an increment of 0 or less leaves it.</summary>
        public static int RoundIntToNearestIncrement(int iIncrement, int iValue) =>
            iIncrement <= 0 ? iValue : (int)Math.Round((double)iValue / iIncrement, MidpointRounding.AwayFromZero) * iIncrement;

        /// <summary>The value rounded up to a multiple of iIncrement; an increment of 0 or less leaves it.</summary>
        public static int RoundIntUpToIncrement(int iIncrement, int iValue) =>
            iIncrement <= 0 ? iValue : (int)Math.Ceiling((double)iValue / iIncrement) * iIncrement;

        /// <summary>The value rounded down to a multiple of iIncrement; an increment of 0 or less leaves it.</summary>
        public static int RoundIntDownToIncrement(int iIncrement, int iValue) =>
            iIncrement <= 0 ? iValue : (int)Math.Floor((double)iValue / iIncrement) * iIncrement;
    }
}
