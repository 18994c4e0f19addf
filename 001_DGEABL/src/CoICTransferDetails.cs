/*
 * Wraps a lazily created CoCollection of transfer detail lines behind the ICoCollection interface,
 * forwarding count, indexing, adding, removing and clearing to it. The keyed operations are not
 * supported and throw NotImplementedException.
 */
using System;
using DG.DB.Utils;
using DG.Utils;
using DG.Resources;

namespace DG.EA.BL
{
    #region CLASS CoICTransferDetails

    /// <summary>
    /// Implements CoICTransferDetails
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoICTransferDetails_NET.CoICTransferDetails")]
    public class CoICTransferDetails : ICoCollection<CoICTransferDetail>
    {
        #region private declarations
        private const string ME_NAME = "CoICTransferDetails";

        private CoCollection<CoICTransferDetail> _m_col = null;
        #endregion

        #region private fields and property
        /// <summary>
        /// Created on first use, so Count on a fresh wrapper returns 0 and Clear works without any
        /// prior Add.
        /// </summary>
        private CoCollection<CoICTransferDetail> _col
        {
            get
            {
                if (_m_col == null)
                {
                    _m_col = new CoCollection<CoICTransferDetail>();
                }
                return _m_col;
            }
            set
            {
                _m_col = value;
            }
        }
        #endregion

        #region public Methods

        /// <summary>
        /// Method Count
        /// </summary>
        public int Count
        {
            get
            {
                return _col.Count;
            }
        }

        /// <summary>
        /// Method this
        /// </summary>
        public CoICTransferDetail this[int i]
        {
            get
            {
                return _col[i];
            }
        }

        /// <summary>
        /// Method Add
        /// </summary>
        public int Add(CoICTransferDetail Detail)
        {
            // Returns the count after adding, which is the one-based position of the new line;
            // adding to a list of two lines returns 3.
            _col.Add(Detail);
            return _col.Count;
        }

        /// <summary>
        /// Method Add
        /// </summary>
        public int Add(CoICTransferDetail Detail, string key)
        {
            // Every call throws; lines can only be added without a key.
            throw new System.NotImplementedException("Add with key not implemented.");
        }

        /// <summary>
        /// Method Remove
        /// </summary>
        public void Remove(int lIndex)
        {
            _col.Remove(lIndex);
        }

        /// <summary>
        /// Method ChangeKey
        /// </summary>
        public void ChangeKey(string sOldKey, string sNewKey)
        {
            // Every call throws, because lines carry no keys to rename.
            throw new System.NotImplementedException("Change key not implemented.");
        }

        /// <summary>
        /// Method Clear
        /// </summary>
        public void Clear()
        {
            _col.Clear();
        }
        #endregion
    }
    #endregion
}
