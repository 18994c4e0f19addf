/*
 * Keeps CoShTaxAuthority items in a CoCollection created on first use, offering count, index
 * access, add, remove and clear.
 */
using System.Collections.Generic;
using DG.DB;
using System.Runtime.InteropServices;
using DG.Utils;

namespace DG.EA.BL
{
    [ProgId("CoShTaxAuthorities_NET.CoShTaxAuthorities")]
	public class CoShTaxAuthorities
    {
		private CoCollection<CoShTaxAuthority> _m_col = null;
    	/// <summary>
    	/// Recreates the collection whenever it is null, so every member works on a non-null one.
    	/// </summary>
    	private CoCollection<CoShTaxAuthority> _col
    	{
    		set{_m_col=value;}
    		get
    		{
    			if (this._m_col == null)
    			{
    				this._m_col = new CoCollection<CoShTaxAuthority>();
    			}
    			return _m_col;
    		}
    	}
    	public int Count
        {
            get { return this._col.Count; }
        }

        public CoShTaxAuthority this[int i]
        {
            get { return this._col[i]; }
        }
        
        /// <summary>
        /// Returns the collection's Count after the item is added.
        /// </summary>
        public int Add(CoShTaxAuthority detail)
        {
			this._col.Add(detail);
			return this._col.Count;
        }
        
        public void Remove(int vIndex)
        {
			this._col.Remove(vIndex);
        }
        
        public void Clear()
        {
			this._col.Clear();
        }
    }
}
