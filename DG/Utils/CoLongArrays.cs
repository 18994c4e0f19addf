using System.Collections.Generic;

namespace DG.Utils {
    /// <summary>An ordered list of ID tuples (int arrays), looked up by their first value.</summary>
    public class CoLongArrays : List<int[]> {
        /// <summary>Removes the entry at position i.</summary>
        public void Remove(int i) => RemoveAt(i);

        /// <summary>The position of the first entry whose first value is lValue, or -1.</summary>
        public int ValueIsInMe(int lValue) => FindIndex(a => a != null && a.Length > 0 && a[0] == lValue);

        /// <summary>Inserts arr right after position x and leaves x on the new entry.</summary>
        public void AddAfterItem(int[] arr, ref int x) {
            Insert(x + 1, arr);
            x++;
        }
    }
}
