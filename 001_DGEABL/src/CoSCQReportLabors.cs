/*
 * Keeps a list of CoSCQReportLabor items, filled from a Results cursor through InitData or built
 * one at a time with Create and Add. Delete removes an item, keeps it in a separate deleted list
 * when its ID is non-empty, and counts the deletion. CreateClone copies each item into a new
 * collection that is kept as a snapshot. IsDirty reports changes using that snapshot's item count,
 * the deletion count and each live item's own IsDirty. Dispose releases the live items, the
 * snapshot and the deleted items.
 */
using System;
using System.Runtime.InteropServices;

using DG.DB;
using DG.Utils;

namespace DG.EA.BL {
	[ProgId("CoSCQReportLabors_NET.CoSCQReportLabors")]

	public class CoSCQReportLabors {

		#region Variables

		private const string ME_NAME= "CoSCQReportLabors";
		
		private CoCollection<CoSCQReportLabor>	_m_col;

		private CoSCQReportLabors _oClone = null;

        /// <summary>
        /// Counts every Delete call, including items with an empty ID that are not kept in the
        /// deleted list; IsDirty treats any nonzero value as a change.
        /// </summary>
        private double _nDeletedCount = 0;
		private CoCollection<CoSCQReportLabor> _m_colDeleted;
		#endregion

		#region Properties

		/// <summary>
		/// The list is created on first read, so code that goes through this property gets an empty
		/// list rather than null.
		/// </summary>
		private CoCollection<CoSCQReportLabor>	_col{
            get {
				 if (_m_col == null){
						_m_col = new CoCollection<CoSCQReportLabor>();
				 }
				 return _m_col;
			}
			set {
				 _m_col = value;
			}
		}

		private CoCollection<CoSCQReportLabor> _colDeleted{
            get {
				 if (_m_colDeleted == null){
						_m_colDeleted = new CoCollection<CoSCQReportLabor>();
				 }
				 return _m_colDeleted;
			}
			set {
				 _m_colDeleted = value;
			}
		}
		#endregion

		#region Public Methods
		public int Count {
			get {
				return _col.Count;
			}
		}

		public int DeletedCount{
			get {
				return _colDeleted.Count;
			}
		}

		public CoSCQReportLabor this[int i] {
			get {
				return _col[i];
			}
		}

		/// <summary>
		/// Returns the count after adding, so adding to a list of 2 items returns 3.
		/// </summary>
		public int Add(CoSCQReportLabor entry)
		{
			_col.Add(entry);
			return _col.Count;
		}

		public void Delete(int i)
		{
			// Only items with a non-empty ID are kept in the deleted list; all others are simply
			// removed.
			if (_col[i].ID.Length>0)
			{
				_colDeleted.Add(this[i]);
			}
			_col.Remove(i);
			_nDeletedCount++;
		}

		public CoSCQReportLabor DeletedItem(int vIndex)
		{
			return _colDeleted[vIndex];
		}


		public void Dispose(){
			if (this._col != null) 
			{
				for (int k=0; k<this._col.Count; k++)
				{
					if (_col[k] != null)
						this._col[k].Dispose();
				}
			}
			if (_oClone != null){
				_oClone.Dispose();
				_oClone = null;
			}
			if (this._colDeleted != null) 
			{
				for (int k=0; k<this._colDeleted.Count; k++)
				{
					if (_colDeleted[k] != null)
						this._colDeleted[k].Dispose();
				}
			}
		}

		public void Clear()
		{
			_col.Clear();
		}

		/// <summary>
		/// The new item is initialised but not added to this collection; the caller must pass it to
		/// Add.
		/// </summary>
		public CoSCQReportLabor Create(int lTechnicianID, CoSCBillCode oBillCode, int lCallTypeID) {
            CoSCQReportLabor oCoSCQReportLabor = null;

			CoSCQReportLabor _coSCQReportLabor = new CoSCQReportLabor();
			    
			_coSCQReportLabor.InitNew(lTechnicianID,oBillCode,lCallTypeID);
			oCoSCQReportLabor = _coSCQReportLabor;
			_coSCQReportLabor = null;


			    
				return oCoSCQReportLabor;
		}
		#endregion

		#region Internal methods.
		/// <summary>
		/// Loads the items of this instance from the given results.
		/// </summary>
		internal void InitData(Results rs)
		{
			Load(rs);
		}

		#endregion

		#region PrivateMethods

		private void Load(Results rs){

			CoSCQReportLabor _co = null;
			
			   if (_col == null) {
					_col = new CoCollection<CoSCQReportLabor>();
			   }
			   
			   // Reads from the cursor's current position to its end and appends to any items
			   // already present.
			   while (rs.HasMoreRecords()) {
					
				  _co = new CoSCQReportLabor();
				  _co.InitData(rs);
				  
				  this._col.Add(_co);
				  _co = null;
				  rs.MoveNext();
			   }
		}
		#endregion

		#region Constructors

		public CoSCQReportLabors() {
		}

		~CoSCQReportLabors() {
			Dispose();
		}
		#endregion

		#region clone

		/// <summary>
		/// <para>Clones the content of oLabors to the current collection of CoSCQReportLabor.</para>
		/// <para>To create a new Clone you must clear all items: this.Clear(); before call this method</para>
		/// </summary>
		/// <param name="oLabors">    Current collection of CoSCQReportLabor to be cloned.</param>
		internal void CloneOf(CoSCQReportLabors oLabors)
		{
			for (int i=0; i< oLabors.Count; i++){
				this._col.Add(oLabors[i].CreateClone());
			}
		}

		/// <summary>
		/// Create the clone.
		/// </summary>
		public CoSCQReportLabors CreateClone(){
			// The returned collection is also kept as the snapshot that IsDirty compares against.
			this._oClone = new CoSCQReportLabors();
			this._oClone.CloneOf(this);
			return _oClone;
		
		}

		/// <summary>
		/// <para>Return true if the  Clone is different of the original. </para>
		/// </summary>
		public bool IsDirty(){
			
			if (this._oClone == null){
				return true;
			}
			else {
				if (this._col.Count != this._oClone.Count) {
					return true;
				}
				// Example: with a 3-item snapshot, deleting one item and adding another keeps the
				// count at 3, but the deletion count of 1 still reports dirty.
				if (this._nDeletedCount!= 0) {
					return true;
				}
			}

			// Each live item is checked through its own IsDirty, not against the matching snapshot
			// item.
			for (int i=0; i<this._col.Count; i++)
			{
				if (_col[i].IsDirty()){
					return true;
				}
			}
			return false;
			
		}
		#endregion

	}
}
