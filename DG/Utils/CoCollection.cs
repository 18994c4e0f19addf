using System;
using System.Collections;
using System.Collections.Generic;

namespace DG.Utils {
    /// <summary>
    /// An ordered list of business objects, read by position (0-based) and, once keyed access is
    /// enabled or an item is added with a key, by a case-insensitive text key. It can keep one saved
    /// state of the whole list (by reference or by value) and one of chosen positions, to roll an
    /// edit back.
    /// </summary>
    public class CoCollection<T> : IEnumerable<T> where T : ICoCollectable {
        private List<T> _items = new List<T>();
        private List<string> _keys;
        private List<T> _stateItems;
        private List<string> _stateKeys;
        private Dictionary<int, T> _stateByIndex;

        public int Count => _items.Count;

        [System.Runtime.CompilerServices.IndexerName("Items")]
        public T this[int i] {
            get => _items[i];
            set => _items[i] = value;
        }

        /// <summary>The item with this key; an unknown key throws KeyNotFoundException.</summary>
        [System.Runtime.CompilerServices.IndexerName("Items")]
        public T this[string sKey] => ItemByKey(sKey);

        public T Item(int i) => _items[i];
        public T get_Item(int i) => _items[i];
        public void set_Item(int i, T obj) => _items[i] = obj;

        /// <summary>Adds at the end and returns the new count, which is the item's 1-based position.</summary>
        public int Add(T obj) {
            _items.Add(obj);
            _keys?.Add(null);
            return _items.Count;
        }

        /// <summary>Adds under a key; a key that is already used throws ArgumentException.</summary>
        public int Add(T obj, string sKey) {
            if (sKey == null) return Add(obj);
            EnableKeyedAccess();
            if (IndexByKey(sKey) >= 0)
                throw new ArgumentException("The key '" + sKey + "' is already in the collection.", nameof(sKey));
            _items.Add(obj);
            _keys.Add(sKey);
            return _items.Count;
        }

        /// <summary>Puts the item at position i (0-based), moving the later ones up.</summary>
        public void Insert(T obj, int i) {
            _items.Insert(i, obj);
            _keys?.Insert(i, null);
        }

        public void Remove(int i) {
            _items.RemoveAt(i);
            _keys?.RemoveAt(i);
        }

        public void RemoveAt(int i) => Remove(i);

        /// <summary>Removes the item with this key; an unknown key throws KeyNotFoundException.</summary>
        public void Remove(string sKey) => Remove(IndexOfKeyOrThrow(sKey));

        public void Clear() {
            _items.Clear();
            _keys?.Clear();
        }

        /// <summary>Starts keeping keys for the items (those already in hold none).</summary>
        public void EnableKeyedAccess() {
            if (_keys == null) {
                _keys = new List<string>(_items.Count);
                for (int i = 0; i < _items.Count; i++) _keys.Add(null);
            }
        }

        /// <summary>The position of the item with this key, or -1.</summary>
        public int IndexByKey(string sKey) {
            if (_keys == null || sKey == null) return -1;
            for (int i = 0; i < _keys.Count; i++)
                if (string.Equals(_keys[i], sKey, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }

        public bool ContainsKey(string sKey) => IndexByKey(sKey) >= 0;

        /// <summary>The item with this key; an unknown key throws KeyNotFoundException.</summary>
        public T ItemByKey(string sKey) => _items[IndexOfKeyOrThrow(sKey)];
        public T get_ItemByKey(string sKey) => ItemByKey(sKey);

        public void ChangeKey(string sOldKey, string sNewKey) {
            int i = IndexOfKeyOrThrow(sOldKey);
            int j = IndexByKey(sNewKey);
            if (j >= 0 && j != i)
                throw new ArgumentException("The key '" + sNewKey + "' is already in the collection.", nameof(sNewKey));
            _keys[i] = sNewKey;
        }

        private int IndexOfKeyOrThrow(string sKey) {
            int i = IndexByKey(sKey);
            if (i < 0) throw new KeyNotFoundException("The key '" + sKey + "' is not in the collection.");
            return i;
        }

        /// <summary>Saves the list as it is (the same objects) for RollbackState.</summary>
        public void BeginStateRef() {
            _stateItems = new List<T>(_items);
            _stateKeys = _keys == null ? null : new List<string>(_keys);
        }

        /// <summary>Saves the list with a copy of each item that can clone itself, for RollbackState.</summary>
        public void BeginState() {
            BeginStateRef();
            for (int i = 0; i < _stateItems.Count; i++) _stateItems[i] = Copy(_stateItems[i]);
        }

        /// <summary>Puts back the list saved by BeginState or BeginStateRef; without one it does nothing.</summary>
        public void RollbackState() {
            if (_stateItems == null) return;
            _items = _stateItems;
            _keys = _stateKeys;
            CommitState();
        }

        public void CommitState() {
            _stateItems = null;
            _stateKeys = null;
        }

        /// <summary>Saves a copy of the items at these positions for RollbackState_ByIndexes.</summary>
        public void BeginState_ByIndexes(List<int> oIndexes) {
            _stateByIndex = new Dictionary<int, T>();
            foreach (int i in oIndexes) BeginState_ByIndexes_AppendTo(i);
        }

        public void BeginState_ByIndexes_AppendTo(int iAdditionalIndex) {
            if (_stateByIndex == null) _stateByIndex = new Dictionary<int, T>();
            _stateByIndex[iAdditionalIndex] = Copy(_items[iAdditionalIndex]);
        }

        public void CommitState_ByIndexes() => _stateByIndex = null;

        /// <summary>Puts the saved copies back at their positions (those still in the list).</summary>
        public void RollbackState_ByIndexes() {
            if (_stateByIndex == null) return;
            foreach (KeyValuePair<int, T> kv in _stateByIndex)
                if (kv.Key < _items.Count) _items[kv.Key] = kv.Value;
            _stateByIndex = null;
        }

        private static T Copy(T item) => item is IClonableObject c ? (T)c.Clone() : item;

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
    }
}
