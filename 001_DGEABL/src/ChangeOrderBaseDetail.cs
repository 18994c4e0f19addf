/*
 * Base for one change-order detail line: it holds the owning change order and detail IDs and a
 * deleted flag, and subclasses supply database loading and saving.
 */
namespace DG.EA.BL
{
	public abstract class ChangeOrderBaseDetail : DG.Utils.ICoCollectable
	{
		protected int _iChangeOrderID = DG.DB.Utils.Basic.IDNull;
		public int ChangeOrderID { get { return _iChangeOrderID; } }

		protected int _iDetailID = DG.DB.Utils.Basic.IDNull;
		public int DetailID { get { return _iDetailID; } }

		protected bool _bDeleted = false;
		public bool Deleted { get { return _bDeleted; } }

		public virtual void Delete()
		{
			_bDeleted = true;
		}

		public abstract int Save(int iChangeOrderID);
		public abstract void Load(DG.DB.Results rs);
	}
}
