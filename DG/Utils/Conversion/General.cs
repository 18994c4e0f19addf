using System;
using System.Globalization;

namespace DG.Utils.Conversion {
    public static class General {
        /// <summary>Shown in place of a text that has no value.</summary>
        public const string Dashes = "--";

        /// <summary>The US English culture, for text stored in that form (period names, "Jan 2024").</summary>
        public static readonly CultureInfo enUSCulture = CultureInfo.GetCultureInfo("en-US");

        /// <summary>-1 (no value) becomes 0; any other value stays.</summary>
        public static int NegOneToZero(int i) => i == -1 ? 0 : i;

        /// <summary>0 (no value) becomes -1; any other value stays.</summary>
        public static int ZeroToNegOne(int i) => i == 0 ? -1 : i;

        /// <summary>"1, 2,3" gives {1, 2, 3}; empty entries are skipped.</summary>
        public static int[] ConvertCommaSepStringToIntArray(string s) {
            string[] parts = (s ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            int[] result = new int[parts.Length];
            for (int i = 0; i < parts.Length; i++) result[i] = int.Parse(parts[i].Trim(), CultureInfo.InvariantCulture);
            return result;
        }

        /// <summary>"True"/"False", or a number (non-zero is true), as VB's CBool reads it.</summary>
        public static bool ConvertToBool(string s) =>
            bool.TryParse(s, out bool b) ? b : Microsoft.VisualBasic.CompilerServices.Conversions.ToBoolean(s);
    }
}
