/*
 * Keeps the detail groups of a fulfillment in an index-ordered CoCollection. Groups can be
 * created, added, read and removed only by position; the keyed Add and ChangeKey throw
 * NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DG.Utils;

namespace DG.EA.BL
{
    [ProgId("CoSOFulfillDetailGroups_NET.CoSOFulfillDetailGroups")]
    public class CoSOFulfillDetailGroups : ICoCollection<CoSOFulfillDetailGroup>
    {
        #region Constants

        private const string ME_NAME = "CoSOFulfillDetailGroups";

        #endregion
        #region Private Properties

        private CoCollection<CoSOFulfillDetailGroup> _col = new CoCollection<CoSOFulfillDetailGroup>();

        #endregion
        #region Public Properties

        public int Count
        {
            get
            {
                return _col.Count;
            }
        }

        #endregion
        #region Public Subs and Functions

        /// <summary>
        /// Returns a new group that is not yet in the collection; pass it to Add to keep it.
        /// </summary>
        public CoSOFulfillDetailGroup Create()
        {
            return new CoSOFulfillDetailGroup();
        }
        public CoSOFulfillDetailGroup this[int i]
        {
            get
            {
                return _col[i];
            }
        }

        /// <summary>
        /// Returns the Count after adding, so the first group added returns 1.
        /// </summary>
        public int Add(CoSOFulfillDetailGroup obj)
        {
            _col.Add(obj);

            return _col.Count;
        }

        /// <summary>
        /// Keys are not supported here; callers must use Add without a key.
        /// </summary>
        public int Add(CoSOFulfillDetailGroup obj, string sKey)
        {
            throw new NotImplementedException("Add with key not implemented.");
        }

        public void ChangeKey(string sOldKey, string sNewKey)
        {
            throw new NotImplementedException("Change key not implemented.");
        }

        public void Remove(int i)
        {
            _col.Remove(i);
        }

        public void Dispose()
        {
            try
            {
                CoCollection<CoSOFulfillDetailGroup> _oLocalCol = _col;
                _oLocalCol = null;
            }
            catch { }
        }

        public void Clear()
        {
            _col.Clear();
        }

        ~CoSOFulfillDetailGroups()
        {
            Dispose();
        }

        #endregion
    }
}
