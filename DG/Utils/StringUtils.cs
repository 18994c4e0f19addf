using System.Collections.Generic;

namespace DG.Utils {
    public static class StringUtils {
        /// <summary>At most the first iLength characters; null gives "".</summary>
        public static string Left(string s, int iLength) =>
            s == null ? string.Empty : s.Length <= iLength ? s : s.Substring(0, iLength);

        /// <summary>The text cut to iLength characters, as a column of that size holds it.</summary>
        public static string TrimString(string s, int iLength) => Left(s, iLength);

        /// <summary>The keys joined with commas, for an SQL IN list.</summary>
        public static string GetKeysAsStringList<TKey, TValue>(IDictionary<TKey, TValue> d) => GetListAsStringList(d.Keys);

        /// <summary>The items joined with commas, for an SQL IN list.</summary>
        public static string GetListAsStringList<T>(IEnumerable<T> list) => string.Join(",", list);
    }
}
