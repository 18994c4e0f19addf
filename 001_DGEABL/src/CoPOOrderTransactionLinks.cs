using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
namespace DG.EA.BL
{
	/// <summary>
	/// POOrderTransactionLinks.
	/// </summary>
	/// <remarks>
	/// Internal Details:
	/// Methods of interfacing to this object; VBA references, other
	/// direct references, Lists oCoPOOrderTransactionLink
	/// External Inputs: Description and purpose of inputs from other
	/// objects, forms and user
	/// External Outputs: Description and purpose of outputs to other
	/// objects, forms and user
	/// </remarks>
	[ProgId("CoPOOrderTransactionLinks_NET.CoPOOrderTransactionLinks")]
	public class  CoPOOrderTransactionLinks
	{
		private const string ME_NAME = "CoPOOrderTransactionLinks";
		/// <summary>
		/// Created eagerly, so Count is zero rather than failing before any Add.
		/// </summary>
		private CoCollection<CoPOOrderTransactionLink> _col = new CoCollection<CoPOOrderTransactionLink>();
		/// <summary>
		/// Returns the count
		/// </summary>
		public int Count
		{ get {return _col.Count;}	}
		/// <summary>
		/// Returns the i'th item
		/// </summary>
		public CoPOOrderTransactionLink this[int i]
		{
			get { return _col[i]; }
		}
		/// <summary>
		/// The detail is passed by reference, but only the object it points to is stored; the
		/// caller's variable is not changed.
		/// </summary>
		public int Add(ref CoPOOrderTransactionLink detail)
		{
			_col.Add(detail);
			// Returns the new count; the added link sits at index count minus one.
			return _col.Count;
		}
        /// <summary>
        /// Removes a link.
        /// </summary>
        /// <param name="vIndex"></param>
        public void Remove(object vIndex)
        {
            // The index arrives as an object and is converted to an int first, so a string such as
            // "2" also works; input that cannot be converted throws.
            _col.Remove(Convert.ToInt32(vIndex));
        }
    }
}
