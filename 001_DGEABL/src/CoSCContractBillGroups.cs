/*
 * Wraps a CoCollection of bill groups that is created on first access. The members count, fetch,
 * add, remove and clear entries on that collection.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;
using Utils = DG.DB.Utils.Basic;
using DGConsts = DG.Utils.Consts;
using EnvCommon = DG.Environment.Common;
using Conn = DG.DB.Connection;
using Microsoft.VisualBasic;
using Core = DG.DB.Utils.Core;
using DG.Utils;

namespace DG.EA.BL
{
	[ProgId("CoSCContractBillGroups_NET.CoSCContractBillGroups")]
	public class CoSCContractBillGroups
	{
		CoCollection<CoSCContractBillGroup> _m_col;

		CoCollection<CoSCContractBillGroup> _col
		{
			get
			{
				if (_m_col == null)
				{
					_m_col = new CoCollection<CoSCContractBillGroup>();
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

		/// <summary>
		/// The index is a byte, so only positions up to 255 can be reached.
		/// </summary>
		public CoSCContractBillGroup Item(byte vIndex)
		{
			return _col[vIndex];
		}

		public int Add(CoSCContractBillGroup detail)
		{
			_col.Add(detail);
			// Returns the count after the add.
			return _col.Count;
		}

		public void Remove(byte vIndex)
		{
			_col.Remove(vIndex);
		}

		public void Clear()
		{
			_col.Clear();
		}

	}

}
