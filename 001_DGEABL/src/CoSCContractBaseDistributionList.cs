/*
 * Internal wrapper that passes count, add, removal by key or index, clear and indexed reads of
 * base distribution codes to a CoCollection. The collection is created on first access through
 * _col, and Add returns the count after insertion.
 */
using DG.Utils;

namespace DG.EA.BL
{
	internal class CoSCContractBaseDistributionList
	{
		#region Private variables
		private CoCollection<CoSCContractBaseDistribution> _m_col = null;
		#endregion

		#region Private properties
		/// <summary>
		/// Creates the collection when _m_col is null, so members never see a null.
		/// </summary>
		private CoCollection<CoSCContractBaseDistribution> _col 
		{
			get	
			{
				if (_m_col == null)
				{
					_m_col = new CoCollection<CoSCContractBaseDistribution>();
				}
				return _m_col;
			}
			
			set
			{
				_m_col = value;
			}
		}
		#endregion
		#region Public properties
		public int Count
		{
			get { return _col.Count;}
		}
		#endregion

		#region Public methods

		public int Add(CoSCContractBaseDistribution detail)
		{
			_col.Add(detail);
			return _col.Count;
		}

		public void Remove(string k)
		{
			_col.Remove(k);
		}
		public void Remove(int i)
		{
			_col.Remove(i);
		}

		public void Clear()
		{
			_col.Clear();
		}

		public CoSCContractBaseDistribution this[int i]	
		{
			get 
			{
				return _col[i];
			}
		}

		#endregion
	}
}
