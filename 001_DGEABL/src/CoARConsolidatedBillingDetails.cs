/*
 * Owns the detail list of one consolidated billing. Init must run before any other member, since
 * the collection is created only there. Load turns the current result-set row into a detail owned
 * by this list but does not advance the row, so the caller's loop calls MoveNext.
 */
using DG.DB;
using DG.Utils;

namespace DG.EA.BL
{
	[System.Runtime.InteropServices.ProgId("CoARConsolidatedBillingDetails_NET.CoARConsolidatedBillingDetails")]
	public class CoARConsolidatedBillingDetails
	{
		private const string ME_NAME = "CoARConsolidatedBillingDetails";
		private CoCollection<CoARConsolidatedBillingDetail> _colARConsolidatedBillingDetails;

		public void Init()
		{
			_colARConsolidatedBillingDetails = new CoCollection<CoARConsolidatedBillingDetail>();
		}
        
		public void Load(ref Results rs)
		{
			CoARConsolidatedBillingDetail detail = null;
			int iIndex = 0;

			detail = new CoARConsolidatedBillingDetail();
			detail.InitData(this, rs);
			iIndex = Add(detail);

			detail = null;
		}
        
		internal bool IsDirty
		{
			get
			{
				// Returns false for an empty list and stops at the first dirty detail.
				bool bDirty = false;
				for (var i = 0; i < Count; i++)
				{
					bDirty = this[i].GetIsDirty();
					if (bDirty)
					{
						break;
					}
				}

				return bDirty;
			}
		}
        
		public int Count
		{
			get { return _colARConsolidatedBillingDetails.Count; }
		}

		public CoARConsolidatedBillingDetail this[int i]
		{
			get { return _colARConsolidatedBillingDetails[i]; }
		}

		public int Add(CoARConsolidatedBillingDetail detail)
		{
			int iRetVal = 0;
			_colARConsolidatedBillingDetails.Add(detail);
			iRetVal = _colARConsolidatedBillingDetails.Count;
			// Every added detail is marked dirty, overriding the flag its Load set from
			// ConsolidatedBillingID.
			_colARConsolidatedBillingDetails[Count - 1].SetIsDirty(true);
			return iRetVal;
		}

		public void Remove(int vIndex)
		{
			_colARConsolidatedBillingDetails.Remove(vIndex);
		}

		public void Clear()
		{
			_colARConsolidatedBillingDetails.Clear();
		}
	}
}
