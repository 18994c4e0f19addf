/*
 * Holds permission entries in a list that is created on first use. Each entry has a rights
 * bitmask, a denials bitmask and the ID of the object they secure.
 */
using System;
using System.Runtime;

using DG.Utils;
using DG.DB;
using DG.Environment;

namespace DG.EA.BL
{
    /// <summary>
    /// Permission information 
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoPermission_NET.CoPermission")]
    public class CoPermission : ICoCollectable
    {
        /// <summary>
        /// Rights bitmask value
        /// </summary>
        public int Rights { get; set; }

        /// <summary>
        /// Denials bitmask value
        /// </summary>
        public int Denials { get; set; }

        /// <summary>
        /// Secured object ID
        /// </summary>
        public string SecuredObjectID { get; set; } = String.Empty;
    }

    [System.Runtime.InteropServices.ProgId("CoPermissions_NET.CoPermissions")]
    public class CoPermissions
    {
        private CoCollection<CoPermission> _m_col = null;
        /// <summary>
        /// Creates the collection the first time it is read, so Count, Add, Remove and Clear work
        /// on a fresh object without needing a constructor.
        /// </summary>
        private CoCollection<CoPermission> _col
        {
            get
            {
                if (this._m_col == null)
                {
                    this._m_col = new CoCollection<CoPermission>();
                }
                return this._m_col;
            }
            set
            {
                this._m_col = value;
            }
        }
        public int Count
        {
            get { return (this._col.Count); }
        }
        public CoPermission this[int i]
        {
            get { return (_m_col[i]); }
        }
        /// <summary>
        /// Returns the count after adding, so the first Add on an empty list gives 1.
        /// </summary>
        public int Add(CoPermission p)
        {
            this._col.Add(p);

            return this._col.Count;
        }
        public void Remove(int vIndex)
        {
            this._col.Remove(vIndex);
        }
        /// <summary>
        /// Empties the list in place and keeps the lazily created collection for reuse.
        /// </summary>
        public void Clear()
        {
            this._col.Clear();
        }
    }
}
