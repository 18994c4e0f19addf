using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
namespace DG.EA.BL
{
	// <summary>
	// POQReceiptDetails.
	// </summary>
	// <remarks>
	// Internal Details :
	// Methods of interfacing to this object; VBA references, other
	// direct references, Lists CoPOQReceiptDetail
	// External Inputs: Description and purpose of inputs from other
	// objects, forms and user
	// External Outputs: Description and purpose of outputs to other
	// objects, forms and user
	// </remarks>
	[ProgId("CoPOQReceiptDetails_NET.CoPOQReceiptDetails")]
	public class CoPOQReceiptDetails
	{
		private const string ME_NAME = "CoPOQReceiptDetails";
		private CoCollection<CoPOQReceiptDetail> _m_col;
        private int _lPOID;

		private CoCollection<CoPOQReceiptDetail> _col
		{
			get
			{
				if (_m_col == null)
					_m_col = new CoCollection<CoPOQReceiptDetail>();

				return _m_col;
			}
            set { _m_col = value; }
		}

        /// <summary>
        /// (Read Only) The POID of the owner 'Order'.
        /// </summary>
        public int POID
        {
            // Set only by LoadDetails; zero until then.
            get { return _lPOID; }
        }

        // <summary>
        // Read Only. Returns the Count.
        // </summary>
        public int Count
		{ get {return _col.Count;}	}
		// <summary>
		// Returns the vIndex'th item.
		// </summary>
		// <param name="vIndex"></param>
		// <returns></returns>
		public CoPOQReceiptDetail Item(int vIndex)
		{ return _col[vIndex];	}

		// <summary>
		// Returns the Item for specified Item ID
		// </summary>
		// <param name="lItemID">Based on record found</param>
		// <param name="iIndex">Based on record found</param>
		// <returns></returns>
        public CoPOQReceiptDetail ItemByItemID(int lItemID, ref int iIndex)
        {
            // Returns the first match. iIndex is written only when a match is found, so a caller
            // must test for null and not read iIndex alone.
            bool bFound = false;
            for (int i = 0; i < _col.Count; i++)
            {
                if (Item(i).ItemID == lItemID)
                {
                    bFound = true;
                    iIndex = i;
                    break;
                }
            }
            if (bFound)
                return _col[iIndex];
            else
                return null;
		}

		// <summary>
		// Adds a detail.
		// </summary>
		// <param name="d">A detail</param>
		// <returns>New count. Sequence is NOT returned (compatibility with VB6)</returns>
		public int Add(CoPOQReceiptDetail d)
		{
			_col.Add(d);
			return _col.Count;
		}
		// <summary>
		// Removes a detail.
		// </summary>
		// <param name="vIndex"></param>
		public void Remove(int vIndex)
		{
			_col.Remove(vIndex);
		}
		// <summary>
		// Clears the collection
		// </summary>
		public void Clear()
		{
			_col.Clear();
		}
        /// <summary>
        /// Rows are sorted by ItemID so that each item's serial number rows come in a run and can
        /// be folded into one detail.
        /// </summary>
        public void LoadDetails(ref int POID)
        {
            CoPOQReceiptDetail m_Detail = null;
            int m_lItemID = 0;
            Results m_rs = null;
            SQLString m_SQLStr = null;

            m_SQLStr = new SQLString();
            // POID is recorded before the query runs, so it is set even when no rows come back.
            _lPOID = POID;

            m_SQLStr.Append("SELECT * FROM POQReceiptDetails WHERE POID = [@POID] ORDER BY ItemID ");
            m_SQLStr.addInt("@POID", POID);
            if (Connection.ExecuteSQLStringWithRs(m_SQLStr, out m_rs))
            {
                // Zero is the starting marker for the previous item; this assumes no real ItemID
                // is zero, or the first row would update a null detail.
                m_lItemID = 0;
                while (m_rs.HasMoreRecords())
                {
                    // A repeat of the previous ItemID counts one more unit and adds its serial
                    // number. For example, three rows for item 5 with serials A, B and C become
                    // one detail with Qty 3.
                    if (m_lItemID == m_rs.FieldValueInt("ItemID"))
                    {
                        m_Detail.Qty = m_Detail.Qty + 1;
                        m_Detail.SerialNumbers.Add(m_rs.FieldValueString("SerialNumber"));
                        m_Detail.Serialized = true;
                    }
                    else
                    {
                        m_Detail = new CoPOQReceiptDetail();
                        m_Detail.ItemID = m_rs.FieldValueInt("ItemID");
                        // A row with an empty serial number is non-serialized and takes its
                        // Quantity column as is.
                        if (m_rs.FieldValueString("SerialNumber") == "")
                        {
                            m_Detail.Qty = m_rs.FieldValueInt("Quantity");
                            m_Detail.Serialized = false;
                        }
                        else
                        {
                            // Each serialized row stands for one unit.
                            m_Detail.Qty = 1;
                            m_Detail.SerialNumbers.Add(m_rs.FieldValueString("SerialNumber"));
                            m_Detail.Serialized = true;
                        }

                        this.Add(m_Detail);
                        // Remember this item so the rows that follow for the same item are merged
                        // into this detail.
                        m_lItemID = m_rs.FieldValueInt("ItemID");
                    }
                    m_rs.MoveNext();
                }
                m_Detail = null;
            }
            Connection.CloseResults(m_rs);
            m_rs = null;
            m_SQLStr = null;
		}

        /// <summary>
        /// The finalizer clears the list of details, not the database rows.
        /// </summary>
        ~CoPOQReceiptDetails()
        { Clear(); }
	}
}
