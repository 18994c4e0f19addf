using System.Runtime.InteropServices;
namespace DG.EA.BL
{
	/// <summary>
	/// PO Quote Details
	/// </summary>
	/// <remarks>
	/// Internal Details:
	/// Methods of interfacing to this object; VBA references, other
	/// direct references, Lists
	/// External Inputs: Description and purpose of inputs from other
	/// objects, forms and user
	/// External Outputs: Description and purpose of outputs to other
	/// objects, forms and user
	/// </remarks>
	[ProgId("CoPOQuoteDetails_NET.CoPOQuoteDetails")]
	public class CoPOQuoteDetails
	{
		/// <summary>
		/// Backing field for _col; created on first use.
		/// </summary>
		private DG.Utils.CoCollection<CoPOQuoteDetail> _m_col;

		private DG.Utils.CoCollection<CoPOQuoteDetail> _col
		{
			get
			{
				// Lazy creation, so Count is zero on a new Details collection.
				if (_m_col == null)
					_m_col = new DG.Utils.CoCollection<CoPOQuoteDetail>();

				return _m_col;
			}
			set { _m_col = value; }
		}
		// <summary>
		// Returns the count
		// </summary>
		public int Count
		{ get {return _col.Count;}	}
		// <summary>
		// Returns the i'th item.
		// </summary>
		public CoPOQuoteDetail this[int i]
		{
			get { return _col[i]; }
		}
		// <summary>
		// Adds a detail.
		// </summary>
		// <param name="qd"></param>
		// <returns></returns>
		public int Add(CoPOQuoteDetail qd)
		{
			_col.Add(qd);
			// Returns the new count; the added line sits at index count minus one, and Save uses
			// that order for DetailID.
			return _col.Count;
		}
		// <summary>
		// Removes a detail.
		// </summary>
		public void Remove(int i)
		{
			// Removes by position; the lines after it shift down, and so do their DetailIDs on the
			// next save.
			_col.Remove(i);
		}
		// <summary>
		// Clears the collection
		// </summary>
		public void Clear()
		{
			_col.Clear();
		}
	}
}
