namespace DG.EA.BL
{
	/// ;Collection of CoARReceipt objects.
	[System.Runtime.InteropServices.ProgId("CoARReceipts_NET.CoARReceipts")]
	public class CoARReceipts
	{
		private DG.Utils.CoCollection<CoARReceipt> _m_col;
		private DG.Utils.CoCollection<CoARReceipt> _col
		{
			get
			{
				// The collection is created on first use, so Count is 0 rather than throwing on a
				// fresh instance.
				if (_m_col == null)
				{
					_m_col = new DG.Utils.CoCollection<CoARReceipt>();
				}
				return _m_col;
			}
			set
			{
				_m_col = value;
			}
		}
		
		public int Count
		{
			get
			{
				return _col.Count;
			}
		}
		
		public CoARReceipt this[int i]
		{
			get
			{
				return _col[i];
			}
		}
		
		
		/// <summary>This method adds an existing CoARReceipt object to the receipt collection.
		/// The item is appended to the end of the collection.</summary>
		/// <param name="detail">An  object</param>
		/// <returns>The number of items in the collection</returns>
		public int Add(CoARReceipt detail)
		{
			//Add an existing CoARReceipt object to the collection
			_col.Add(detail);
			//Return the count for the caller
			return _col.Count;
		}
		
		/// <summary>This method creates an object of type CoARReceipt.
		/// This method will return a CoARReceipt object and populate
		/// all the objects properties with default values.</summary>
		/// <returns>CoARReceipt object</returns>
		/// <remarks>
		/// This method only returns an initialized CoARReceipt object.
		/// The object is NOT added to this collection.
		/// </remarks>
		public CoARReceipt Create()
		{
			//Create a default CoARReceipt object
			CoARReceipt oReceipt = new CoARReceipt();

		    //Return the CoARReceipt
			return oReceipt;
        }
	
		/// <summary>ARReceipts.Type: payment, refund, advance deposit, advance invoice.</summary>
		public enum ReceiptTypeCode { P, R, AD, AI }
	}
}
