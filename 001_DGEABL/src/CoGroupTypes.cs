/*
 * Wraps a lazily created collection of CoGroupType entries, offering add, remove by index, count
 * and clear.
 */
using System.Runtime.InteropServices;

using DG.Utils;

namespace DG.EA.BL
	{
	[ProgId("CoGroupTypes_NET.CoGroupTypes")]
	public class CoGroupTypes
    {
    /// <summary>
    /// Creates the collection on first access, so Add, Count, Remove and Clear work on a fresh
    /// instance.
    /// </summary>
    private CoCollection<CoGroupType> _col
      {
      get {
        if(_m_col == null)
          _m_col = new CoCollection<CoGroupType>();
        return _m_col;
        }
      set
        {
        _m_col = value;
        }
      }

    private CoCollection<CoGroupType> _m_col;
    public CoGroupType this[int i]
      {
        get {return (_m_col[i]);}
      }

		/// <summary>
		/// Returns the count after adding, which is 1 for the first entry.
		/// </summary>
		public int Add(CoGroupType detail)
      {
      _col.Add(detail);
      return _col.Count;
      }

		public void Remove(int vIndex)
			{
      _col.Remove(vIndex);
			}

		public int Count
      {
      get {return _col.Count; }
      }

		public void Clear()
			{
      _col.Clear();
			}


		}

	}
