using DG.EA.BL;
using DG.DB;
using System.Runtime.InteropServices;
using DG.DB.Utils;
// Manages the GLAssetDeprCodeDetails table.

namespace DG.EA.BL
{
	using DG.Environment;
	/// <summary>
	/// One distribution line of a depreciation code: a GL account, an optional department and a
	/// distribution share.
	/// </summary>
	[ProgId("CoGLAssetDeprCodeDetail_NET.CoGLAssetDeprCodeDetail")]
	public class CoGLAssetDeprCodeDetail : DG.Utils.ICoCollectable
	{
		#region Properties
		private const string ME_NAME = "CoGLAssetDeprCodeDetail";
		private int _lngGLID;
		private int _lngDeptID;
		private double _dblDistribution;
		#endregion
		// ------- Properties -----------


		public int GLID
		{
			get
			{
				return _lngGLID;
			}
			set
			{
				_lngGLID = value;
			}
		}
		public int DeptID
		{
			get
			{
				return _lngDeptID;
			}
			set
			{
				_lngDeptID = value;
			}
		}
		public double Distribution
		{
			get
			{
				return _dblDistribution;
			}
			set
			{
				_dblDistribution = value;
			}
		}
		/// <summary>
		/// Insert/update the data into the database.
		/// </summary>
		public void Save(int lAssetDeprCodeID)
		{
			bool blnWrap = false;
			SQLStatement objSQL = new SQLStatement();
			try
			{
				// When the caller already has a transaction open, this joins the outer one.
				Connection.BeginTrans(ME_NAME, ref blnWrap);
				//No rights checking here due to fact it is done when firm b4 main table
				objSQL.Reset("GLAssetDeprCodeDetails");
				objSQL.addInt("AssetDeprCodeID", lAssetDeprCodeID);
				objSQL.addInt("GLID", _lngGLID);
				// addZNInt is used for DeptID, matching the way Load reads DeptID with
				// NZFieldValueInt.
				objSQL.addZNInt("DeptID", _lngDeptID);
				objSQL.addDouble("Distribution", _dblDistribution);
				objSQL.addString("UpdatorID", Common.AppUserName);
				objSQL.addDateTime("LastUpdate", General.GetServerDate());
				// Only include elements for an insert
				objSQL.addString("CreatorID", Common.AppUserName);
				objSQL.addDateTime("CreateDate", General.GetServerDate());
				Connection.ExecuteStatement(objSQL, SQLStatement.StatementType.SQLST_INSERT, false);
				objSQL = null;
				Connection.CommitTrans(ME_NAME, ref blnWrap);


			}
			finally
			{
				if (blnWrap)
				{
					Connection.RollbackTrans(ME_NAME, blnWrap);
				}
			}
		}

		// --- The additional following props are there to display additional info in the VB's ListView
		public string GLAccountNumber
		{
			get;
			set;
		} = string.Empty;
		public string GLAccountName
		{
			get;
			set;
		} = string.Empty;
		public string DeptNumber
		{
			get;
			set;
		} = string.Empty;
		public string DeptName
		{
			get;
			set;
		} = string.Empty;
		// ------ End of additional properties display


	}
}
