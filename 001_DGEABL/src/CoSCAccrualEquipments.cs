/*
 * Wraps a CoCollection of CoSCAccrualEquipment items and exposes it through ICoCollection and
 * IListRemovableObject. The inner collection is created lazily on first access.
 */
using System;
using System.Runtime.InteropServices;

using DG.DB;
using DG.Utils;
using DG.DB.Utils;
using DG.Environment;

// CoSCAccrualEquipments_NET.CoSCAccrualEquipments
namespace DG.EA.BL
{
	[ProgId("CoSCAccrualEquipments_NET.CoSCAccrualEquipments")]
	public class CoSCAccrualEquipments : DG.Utils.ICoCollection<CoSCAccrualEquipment>, DG.Utils.IListRemovableObject
	{
		#region Properties:
		private CoCollection<CoSCAccrualEquipment> _m_col;
		private CoCollection<CoSCAccrualEquipment> _col
		{
			get
			{
				if (_m_col == null)
					_m_col = new CoCollection<CoSCAccrualEquipment>();
				return _m_col;
			}
			set
			{
				_m_col = value;
			}
		}
		#endregion
		#region Public Methods
		public int Count
		{
			get
			{
				return _col.Count;
			}
		}
		public CoSCAccrualEquipment this[int i]
		{
			get
			{
				return _col[i];
			}
		}
		/// <summary>
		/// Always throws NotSupportedException, so the only way to store items is the unkeyed Add
		/// further down.
		/// </summary>
		public int Add(CoSCAccrualEquipment obj, string str)
		{
			throw new NotSupportedException("Add with key not implemented.");
		}
		/// <summary>
		/// Always throws NotSupportedException, so keys cannot be changed through this wrapper.
		/// </summary>
		public void ChangeKey(string str1, string str2)
		{
			throw new NotSupportedException("Change key not implemented.");
		}
		public int Add(CoSCAccrualEquipment detail)
		{
			_col.Add(detail);
			return _col.Count;
		}
		/// <summary>
		/// Removal by key is passed through even though items cannot be added here with a key.
		/// </summary>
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
		#endregion
	}
}
