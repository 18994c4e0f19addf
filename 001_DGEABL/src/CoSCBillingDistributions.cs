namespace DG.EA.BL
{
    using System.Runtime.InteropServices;

	using DG.DB;
	using DG.DB.Utils;
	using static DG.DB.Utils.Core;
	using DG.Environment;
	using DG.Exceptions;
	using DG.Utils;


	/// <summary>
	/// NOTE: The Billing Distribution distributes to a particular amount on the Scheule detail level, because the amounts
	/// and number of billing periods are deterimend for each schedule and can be variable.
	/// The amount to be distributed by "ScheduleDetailID" is identified on the SCSchedule
	/// </summary>
	[ProgId("CoSCBillingDistributions_NET.CoSCBillingDistributions")]
	public class CoSCBillingDistributions
	{
		const string ME_NAME = "CoSCBillingDistributions";

		/// <summary>
		/// The list is created on first access through _col and is never null when read.
		/// </summary>
		CoCollection<CoSCBillingDistribution> _m_col = null;

		CoCollection<CoSCBillingDistribution> _col
		{
			get
			{
				if (_m_col == null)
				{
					_m_col = new CoCollection<CoSCBillingDistribution>();
				}
				return _m_col;
			}
			set { _m_col = value; }
		}
		public int Count { get { return _col.Count; } }
		public CoSCBillingDistribution this[int i] { get { return _col[i]; } }
		/// <summary>
		/// Returns the count after adding, so the first item added returns 1.
		/// </summary>
		public int Add(CoSCBillingDistribution detail)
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
	}
}
