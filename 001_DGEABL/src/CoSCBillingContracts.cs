using System.Collections.Generic;
using DG.DB;
using DG.Utils;

namespace DG.EA.BL
{
	/// <summary>
	/// The contracts of one billing or accrual queue record, in the order they were added (zero
	/// based, as the billing details' ContractDetailID - 1 reads them back).
	/// </summary>
	public class CoSCBillingContracts : IEnumerable<CoSCBillingContract>
	{
		private CoCollection<CoSCBillingContract> _col = new CoCollection<CoSCBillingContract>();

		public int Count
		{
			get { return _col.Count; }
		}

		public CoSCBillingContract this[int i]
		{
			get { return _col[i]; }
		}

		/// <summary>Returns the new count.</summary>
		public int Add(CoSCBillingContract contract)
		{
			_col.Add(contract);
			return _col.Count;
		}

		public void Clear()
		{
			_col.Clear();
		}

		/// <summary>The sum of every contract's distributed amounts.</summary>
		public currency TotalDistributions()
		{
			currency total = 0;
			foreach (CoSCBillingContract contract in _col)
			{
				total += contract.TotalOfAllDistributions;
			}
			return total;
		}

		public IEnumerator<CoSCBillingContract> GetEnumerator()
		{
			return _col.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return _col.GetEnumerator();
		}
	}
}
