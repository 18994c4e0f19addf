using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using DG.Utils;

namespace DG.EA.BL
{
	/// <summary>
	/// The ProgId is the name COM callers use to create this class, so renaming it breaks them.
	/// </summary>
	[ProgId("CoICTransactionWarranties_NET.CoICTransactionWarranties")]
	public class CoICTransactionWarranties : ICoCollectable, ICoCollection<CoICTransactionWarranty>
	{
		#region Definitions and Methods
		private const string ME_NAME = "CoICTransactionWarranties";

		private CoCollection<CoICTransactionWarranty> _oTransactionWarranty;
		private CoICTransactionWarrantyGroup _oParentGroup;

		/// <summary>
		/// Only the collection's state is marked here. Each warranty tracks its own previous state.
		/// </summary>
		public void BeginStateRef()
		{
			_oTransactionWarranty.BeginStateRef();
			// we do not need to do the _prevState because the child
			// Transaction Warranty item does this at itme lvl.
		}

		public void CommitState()
		{
			_oTransactionWarranty.CommitState();
		}

		public void RollbackState()
		{
			_oTransactionWarranty.RollbackState();
		}
		#endregion
		#region public

		public CoICTransactionWarrantyGroup ParentGroup
		{
			get { return _oParentGroup; }
			set { _oParentGroup = value; }
		}

		public CoICTransactionWarranty this[int lIndex]
		{
			get { return _oTransactionWarranty[lIndex]; }
		}
		public int Count
		{
			get { return _oTransactionWarranty.Count; }
		}

		/// <summary>
		/// The new warranty gets the parent group but is not added. Call Add to put it in the
		/// collection.
		/// </summary>
		public CoICTransactionWarranty CreateTransactionWarranty()
		{
			CoICTransactionWarranty oTransactionWarranty = new CoICTransactionWarranty();
			oTransactionWarranty.ParentGroup = _oParentGroup;

			return (oTransactionWarranty);
		}

		/// <summary>
		/// Saves all transaction warranty information
		/// </summary>
		/// <param name="eSaveLocation">
		/// The enumerator for the save location.  For details see CoICTransactionWarrantyGroup.eWarrantySaveLocation.
		/// </param>
		/// <param name="lTransactionID">
		/// The ID number of the owning record in the "IC_<SaveLocation>.  This may be upadated
		/// for new records to reflect the new ID number.
		/// </param>
		/// <param name="lTransactionDetailID">
		/// The ID number of the details record in the "IC_<SaveLocation>.  This may be updated
		/// for new records to reflect the new ID number.  Ignored (and not required) if
		/// eSaveLocation is PediatricProduction or AdultAssemblyProduction
		/// </param>
		/// <returns>Always returns 0.</returns>
		public int Save(	CoICTransactionWarrantyGroup.enumWarrantySaveLocation eSaveLocation,
							ref int lTransactionID,
							ref int lTransactionDetailID)
		{
			// Warranties save in index order with the same ref IDs, so an ID written back by one
			// save carries into the next.
			int i = 0;
			while ( i < _oTransactionWarranty.Count )
			{
				this[i].Save(	eSaveLocation,
								ref lTransactionID,
								ref lTransactionDetailID);

				i = i + 1;
			}

			return 0;
		}

		/// <summary>
		/// Same as Save(....) but allows you not to update the TransactionDetailID.  This would
		/// be required for Peds and Adult assembly production.  Please see notes above for details
		/// about Save(....)
		/// </summary>
		/// <param name="eSaveLocation"></param>
		/// <param name="lTransactionID"></param>
		/// <returns>Always returns 0.</returns>
		public int Save(	CoICTransactionWarrantyGroup.enumWarrantySaveLocation eSaveLocation,
							ref int lTransactionID)
		{
			// Zero stands in for the detail ID, and whatever is written back to it is discarded.
			int lTranDetailID = 0;
			return Save( eSaveLocation, ref lTransactionID, ref lTranDetailID);
		}

		public int Save(	CoICTransactionWarrantyGroup.enumWarrantySaveLocation eSaveLocation )
		{
			int lTransID = 0;
			int lTranDetailID = 0;
			return Save( eSaveLocation, ref lTransID, ref lTranDetailID);
		}


		/// <summary>
		/// Not implemented sinceyou don't manually add transaction warranties to
		/// a transaction warranties collection
		/// </summary>
		public int Add(CoICTransactionWarranty oTW, string sKey)
		{
			throw new NotImplementedException("Add with key is not implemented.");
		}

		public void ChangeKey(string sOldKey, string sNewKey)
		{
			throw new NotImplementedException("Change key is not implemented.");
		}

		/// <summary>
		/// The order is: add, attach the parent group, find the meter only when the group has a
		/// meter reading group, then notify the owner. The result is the owner's return value, or
		/// -1 when there is no group or owner.
		/// </summary>
		public int Add(CoICTransactionWarranty oTW)
		{
			// this is something we havn't implimented since we have the ChangeKey method
			// with 2 keys we would not know which key to change too
			_oTransactionWarranty.Add(oTW);

			// let the warranty access us so we can do something if need be.
			oTW.ParentGroup = _oParentGroup;

			if(_oParentGroup != null && _oParentGroup.MeterReadingGroup != null)
			{
				oTW.FindRequiredMeter();
			}

			// let the owner know we have added a TW so i can do something things.
			if (_oParentGroup != null && _oParentGroup.Parent != null)
			{
				return _oParentGroup.Parent.InteralAddTransactionWarranty(ref oTW);
			}

			return -1;
		}
		/// <summary>
		/// The owner is told before removal, while the index still points at the warranty. This
		/// step is skipped when there is no parent group.
		/// </summary>
		public void Remove(int lIndex)
		{
			if (_oParentGroup != null && _oParentGroup.Parent != null)
			{
				CoICTransactionWarranty oTransactionWarranty = _oTransactionWarranty[lIndex];
				_oParentGroup.Parent.InteralRemoveTransactionWarranty(ref oTransactionWarranty);
			}
			_oTransactionWarranty.Remove(lIndex);
		}

		/// <summary>
		/// Each warranty is disposed, then the collection is dropped. After Dispose, members that
		/// use the collection can no longer be called.
		/// </summary>
		public void Dispose()
		{
			if (_oTransactionWarranty != null)
			{
				for(int i=0; i<_oTransactionWarranty.Count; i++)
				{
					_oTransactionWarranty[i].Dispose();
				}
				_oTransactionWarranty = null;
			}
			_oTransactionWarranty = null;
		}
		public CoICTransactionWarranties()
        {
			_oTransactionWarranty = new CoCollection<CoICTransactionWarranty>();
			_oParentGroup	= null;
		}

		~CoICTransactionWarranties()
		{
		}
		/// <summary>
		/// Unlike Remove, Clear neither tells the owner nor disposes the warranties.
		/// </summary>
		public void Clear()
		{
			_oTransactionWarranty.Clear();
		}
		#endregion
	}
}
