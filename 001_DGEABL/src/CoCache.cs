using System.Collections.Generic;

namespace DG.EA.BL {
    /// <summary>Objects kept by key for the life of their owner (divisions, branches, codes, time zones).</summary>
    public class CoCache {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>The object kept under sKey; null when there is none.</summary>
        public object ReadValue(string sKey) {
            object o;
            return _values.TryGetValue(sKey, out o) ? o : null;
        }

        /// <summary>Keeps oValue under sKey, replacing what was there; false for a null key.</summary>
        public bool WriteValue(string sKey, object oValue) {
            if (sKey == null) return false;
            _values[sKey] = oValue;
            return true;
        }

        public void Clear() {
            _values.Clear();
        }
    }
}
