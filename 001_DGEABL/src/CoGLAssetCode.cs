/*
 * Keeps one GLAssetCodes row in memory and writes it back. Load fills the fields from the row for
 * an ID, or resets them to defaults for IDNull, and the properties expose them for editing. Save
 * checks add or edit rights, then inside a named transaction either updates the row for the
 * current ID or inserts a new row and adopts the ID returned. Static helpers delete a row by ID
 * and find an ID from its AssetCode text.
 */
using System;
using DG.EA.BL;
using DG.DB;
using System.Runtime.InteropServices;
using DG.DB.Utils;

namespace DG.EA.BL
{
	[ProgId("CoGLAssetCode_NET.CoGLAssetCode")]
	public class CoGLAssetCode
	{
		#region Properties
		private const string ME_NAME = "CoGLAssetCode";
		/// <summary>
		/// IDNull marks a record not yet in the table; both Load and Save branch on this value.
		/// </summary>
		private int _lngAssetCodeID = DG.DB.Utils.Basic.IDNull;
		private string _strAssetCode = String.Empty;
		private string _strDescription = String.Empty;
		/// <summary>
		/// Starts at 1, and Load(IDNull) restores the same 1 rather than IDNull.
		/// </summary>
		private int _lngAssetDeprMethodID = 1;
		private int _lngAssetGLID = DG.DB.Utils.Basic.IDNull;
		private int _lngAccumDeprGLID = DG.DB.Utils.Basic.IDNull;
		private int _lngAssetDeprCodeID = DG.DB.Utils.Basic.IDNull;
		private bool _blnActive = true;
		private int _lngDeprCycleID = DG.DB.Utils.Basic.IDNull;
		/// <summary>
		/// No initializer, so it starts at 0, the same value Load(IDNull) sets.
		/// </summary>
		private int _lngRecoveryPeriod;
		private int _lngDeprConventionID = DG.DB.Utils.Basic.IDNull;
		#endregion
		/// <summary>
		/// Load data from the DB 
		/// </summary>
		public void Load(int lID)
		{
			DG.DB.Results rs = null;
			// An IDNull argument skips the query and only resets the fields.
			if (lID != DG.DB.Utils.Basic.IDNull)
			{
				try
				{
					// If no row matches, the block is skipped and every field, ID included, keeps
					// its previous value.
					if (DG.DB.Connection.GetResults("SELECT * FROM GLAssetCodes WHERE AssetCodeID = " + lID, out rs))
					{
						_lngAssetCodeID = rs.FieldValueInt("AssetCodeID");
						_strAssetCode = rs.NZFieldValueString("AssetCode");
						_strDescription = rs.NZFieldValueString("Description");
						_lngAssetDeprMethodID = rs.FieldValueInt("AssetDeprMethodID");
						_lngAssetGLID = rs.FieldValueInt("AssetGLID");
						_lngAccumDeprGLID = rs.FieldValueInt("AccumDeprGLID");
						_lngAssetDeprCodeID = rs.FieldValueInt("AssetDeprCodeID");
						_blnActive = rs.FieldValueBool("Active");
						_lngDeprCycleID = rs.NZFieldValueInt("DeprCycleID");
						_lngRecoveryPeriod = rs.FieldValueInt("RecoveryPeriod");
						_lngDeprConventionID = rs.NZFieldValueInt("DeprConventionID");
					}
				}
				finally
				{
					// Runs whether the reads succeed or throw, so the result set is closed on both
					// paths.
					DG.DB.Connection.CloseResults(rs);
				}
			}
			else
			{
				// Mirrors the field initializers so one object can be reused for a new record.
				_lngAssetCodeID = DG.DB.Utils.Basic.IDNull;
				_strAssetCode = "";
				_strDescription = "";
				_lngAssetDeprMethodID = 1;
				_lngAssetGLID = DG.DB.Utils.Basic.IDNull;
				_lngAccumDeprGLID = DG.DB.Utils.Basic.IDNull;
				_lngAssetDeprCodeID = DG.DB.Utils.Basic.IDNull;
				_blnActive = true;
				_lngDeprCycleID = DG.DB.Utils.Basic.IDNull;
				_lngRecoveryPeriod = 0;
				_lngDeprConventionID = DG.DB.Utils.Basic.IDNull;
			}
		}
		// ------- Properties -----------
		/// <summary>
		///  get id.
		/// </summary>
		public int ID
		{
			get
			{
				return _lngAssetCodeID;
			}
			set
			{
				_lngAssetCodeID = value;
			}
		}
		public string AssetCode
		{
			get
			{
				return _strAssetCode;
			}
			set
			{
				_strAssetCode = value;
			}
		}
		public string Description
		{
			get
			{
				return _strDescription;
			}
			set
			{
				_strDescription = value;
			}
		}
		public int AssetDeprMethodID
		{
			get
			{
				return _lngAssetDeprMethodID;
			}
			set
			{
				_lngAssetDeprMethodID = value;
			}
		}
		public bool Active
		{
			get
			{
				return _blnActive;
			}
			set
			{
				_blnActive = value;
			}
		}
		public int AssetGLID
		{
			get
			{
				return _lngAssetGLID;
			}
			set
			{
				_lngAssetGLID = value;
			}
		}
		public int AccumDeprGLID
		{
			get
			{
				return _lngAccumDeprGLID;
			}
			set
			{
				_lngAccumDeprGLID = value;
			}
		}
		public int DeprCycleID
		{
			get
			{
				return _lngDeprCycleID;
			}
			set
			{
				_lngDeprCycleID = value;
			}
		}
		public int AssetDeprCodeID
		{
			get
			{
				return _lngAssetDeprCodeID;
			}
			set
			{
				_lngAssetDeprCodeID = value;
			}
		}
		public int RecoveryPeriod
		{
			get
			{
				return _lngRecoveryPeriod;
			}
			set
			{
				_lngRecoveryPeriod = value;
			}
		}
		public int DeprConventionID
		{
			get
			{
				return _lngDeprConventionID;
			}
			set
			{
				_lngDeprConventionID = value;
			}
		}
		/// <summary>
		/// Insert or update the data in the database
		/// </summary>
		public void Save()
		{
			bool blnWrap = false;
			SQLStatement objSQL = new SQLStatement();
			// The same IDNull test later chooses update or insert, so the right checked here
			// matches the statement that runs.
			if (_lngAssetCodeID == DG.DB.Utils.Basic.IDNull)
			{
				Core.CheckRights("GLAssetCodes", Core.CO_RIGHTS_ENUM.cwCORIGHTS_ADD);
			}
			else
			{
				Core.CheckRights("GLAssetCodes", Core.CO_RIGHTS_ENUM.cwCORIGHTS_EDIT);
			}
			try
			{
				// BeginTrans sets blnWrap by reference; the finally block rolls back whenever it
				// is still true on exit.
				Connection.BeginTrans("GLAssetCode", ref blnWrap);
				objSQL.Reset("GLAssetCodes");
				objSQL.addString("AssetCode", _strAssetCode);
				objSQL.addString("Description", _strDescription);
				objSQL.addInt("AssetDeprMethodID", _lngAssetDeprMethodID);
				objSQL.addInt("AssetGLID", _lngAssetGLID);
				objSQL.addInt("AccumDeprGLID", _lngAccumDeprGLID);
				objSQL.addInt("AssetDeprCodeID", _lngAssetDeprCodeID);
				// DeprCycleID is the only ID written with addZNInt; the other IDs go through
				// addInt.
				objSQL.addZNInt("DeprCycleID", _lngDeprCycleID);
				objSQL.addInt("RecoveryPeriod", _lngRecoveryPeriod);
				objSQL.addInt("DeprConventionID", _lngDeprConventionID);
				objSQL.addBool("Active", _blnActive);
				// Updator and LastUpdate are written on both paths, while Creator and CreateDate
				// are added only on the insert path below.
				objSQL.addString("UpdatorID", DG.Environment.Common.AppUserName);
				objSQL.addDateTime("LastUpdate", DG.DB.Utils.General.GetServerDate());
				if (_lngAssetCodeID != DG.DB.Utils.Basic.IDNull)
				{
					// The key goes in as the [@AssetCodeID] parameter in the WHERE clause, so only
					// that row is updated.
					objSQL.Where.Append(" AssetCodeID = [@AssetCodeID]");
					objSQL.Where.addInt("@AssetCodeID", _lngAssetCodeID);
					Connection.ExecuteStatement(objSQL, DG.DB.SQLStatement.StatementType.SQLST_UPDATE, false);
				}
				else
				{
					// Insert path: after the creator fields, ExecuteStatement is called with true
					// and its return value becomes this object's ID, so the next Save takes the
					// update branch.
					objSQL.addString("CreatorID", DG.Environment.Common.AppUserName);
					objSQL.addDateTime("CreateDate", DG.DB.Utils.General.GetServerDate());
					// Insert new code
					_lngAssetCodeID = Connection.ExecuteStatement(objSQL, DG.DB.SQLStatement.StatementType.SQLST_INSERT, true);
				}
				objSQL = null;
				Connection.CommitTrans("GLAssetCode", ref blnWrap);
			}
			finally
			{
				if (blnWrap)
				{
					Connection.RollbackTrans("GLAssetCode", blnWrap);
				}
			}
		}
		/// <summary>
		/// Delete a row in the database
		/// </summary>
		public static bool Delete(int lItemID)
		{
			// Delete rights are checked before the DELETE statement runs.
			Core.CheckRights("GLAssetCodes", Core.CO_RIGHTS_ENUM.CO_DELETE);
			// lItemID is concatenated straight into the SQL. This method runs outside any
			// transaction.
			Connection.Execute("DELETE FROM GLAssetCodes WHERE AssetCodeID = " + lItemID);
			return false;
		}
		/// <summary>
		/// Gets the ID for a particular asset code
		/// </summary>
		public static int GetIDForNumber(string sAssetCode)
		{
			SQLString objSQL;
			Results rs = null;
			try
			{
				objSQL = new SQLString();
				// The code text is bound through the [@AssetCode] parameter rather than joined
				// into the SQL.
				objSQL.Append(" SELECT AssetCodeID " + " FROM GLAssetCodes " + " WHERE AssetCode = [@AssetCode]");
				objSQL.addString("@AssetCode", sAssetCode);
				if (Connection.ExecuteSQLStringWithRs(objSQL, out rs))
				{
					// Returns the AssetCodeID of the row the result set is on; with no match the
					// method returns IDNull.
					return rs.FieldValueID("AssetCodeID");
				}
				return Basic.IDNull;
			}
			finally
			{
				// Runs after either return, so the result set is closed on both.
				Connection.CloseResults(rs);
			}
		}
	}
}
