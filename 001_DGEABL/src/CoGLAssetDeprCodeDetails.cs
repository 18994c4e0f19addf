/*
 * Holds the detail rows of one asset depreciation code in a lazily created collection, with Add,
 * Remove, Clear, Count and an indexer passed through to it. Load reads every detail row for a code
 * ID, along with account and department names for display.
 */
using DG.DB;
using DG.Utils;
using System.Runtime.InteropServices;
// Manages the collection of AssetDeprCodeDetails objects.

namespace DG.EA.BL
{
	[ProgId("CoGLAssetDeprCodeDetails_NET.CoGLAssetDeprCodeDetails")]
	public class CoGLAssetDeprCodeDetails
	{
		#region Properties
		private const string ME_NAME = "CoGLAssetDeprCodeDetails";
		private CoCollection<CoGLAssetDeprCodeDetail> _m_col;
		/// <summary>
		/// Creates the collection on first access, so members never see a null collection.
		/// </summary>
		private CoCollection<CoGLAssetDeprCodeDetail> _col
		{
			get
			{
				if (_m_col == null)
				{
					_m_col = new CoCollection<CoGLAssetDeprCodeDetail>();
				}

				return _m_col;
			}
			set
			{
				_m_col = value;
			}
		}
		#endregion
		public void Add(CoGLAssetDeprCodeDetail obj)
		{
			_col.Add(obj);
		}


		public int Count
		{
			get
			{
				return _col.Count;
			}
		}

		public CoGLAssetDeprCodeDetail this[int i]
		{
			get
			{
				return _col[i];
			}
		}
		public void Remove(int vIndex)
		{
			_col.Remove(vIndex);
		}
		public void Clear()
		{
			_col.Clear();
		}
		/// <summary>
		/// Loads from the database.
		/// </summary>
		public void Load(int lngID)
		{
			Results rs = null;
			CoGLAssetDeprCodeDetail obj = null;
			// INNER JOIN to GLAccounts drops detail rows with no matching account, while LEFT JOIN
			// to GLDepts keeps rows with no department.
			if (DG.DB.Connection.GetResults("SELECT d.*, a.AccountNumber, a.AccountName, de.DeptNumber, de.DeptName " +
				"FROM GLAssetDeprCodeDetails d " + "INNER JOIN GLAccounts a ON a.AccountID = d.GLID " + "LEFT JOIN GLDepts de ON de.DeptID = d.DeptID " +
				"WHERE d.AssetDeprCodeID = " + lngID, out rs))
			{
				while (rs.HasMoreRecords())
				{
					obj = new CoGLAssetDeprCodeDetail();
					obj.GLID = rs.FieldValueInt("GLID");
					obj.DeptID = rs.NZFieldValueInt("DeptID");
					obj.Distribution = rs.FieldValueDouble("Distribution");
					// the following additional properties are used by the ListView:
					obj.GLAccountName = rs.FieldValueString("AccountName");
					obj.GLAccountNumber = rs.FieldValueString("AccountNumber");
					obj.DeptName = rs.NZFieldValueString("DeptName");
					obj.DeptNumber = rs.NZFieldValueString("DeptNumber");
					// Load appends to whatever is already in the collection, so calling it twice
					// without Clear gives duplicate items.
					_col.Add(obj);
					obj = null;
					rs.MoveNext();
				}
			}
			DG.DB.Connection.CloseResults(rs);
		}
	}
}
