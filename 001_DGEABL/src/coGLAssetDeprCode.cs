/*
 * Keeps one GLAssetDeprCodes header row and its detail rows. Load reads the header fields, and
 * Details loads the children only the first time it is read. Save checks rights, then in one
 * transaction updates or inserts the header and, only when Details was accessed, deletes the
 * stored detail rows and saves each item in memory under the header ID. Static Delete removes the
 * detail rows and then the header; GetIDForNumber finds an ID from the code text.
 */
using System;

using DG.DB;

using DG.DB.Utils;
using DG.EA.BL;

using System.Runtime.InteropServices;
// Manages the GLAssetDeprCodes table and its detail table.

namespace DG.EA.BL
{
	using DG.Environment;
	[ProgId("coGLAssetDeprCode_NET.coGLAssetDeprCode")]
	public class coGLAssetDeprCode
	{
		#region Properties
		private const string ME_NAME = "CoGLAssetDeprCode";

		private int _lngAssetDeprCodeID = DG.DB.Utils.Basic.IDNull;
		private string _strAssetDeprCode = String.Empty;
		private string _strDescription = String.Empty;
		private bool _blnActive;
		/// <summary>
		/// Null until Details is read; Save uses this to decide whether the child rows are
		/// rewritten.
		/// </summary>
		private CoGLAssetDeprCodeDetails _objDetails;
		#endregion
		/// <summary>
		/// loads data from the database
		/// </summary>
		public void Load(int lID)
		{
			Results rs = null;
			// An IDNull argument resets the header fields and returns without a query.
			if (lID == Basic.IDNull)
			{
				_lngAssetDeprCodeID = Basic.IDNull;
				_strAssetDeprCode = "";
				_strDescription = "";
				_blnActive = true;
				return;
			}
			else
			{
				try
				{
					if (Connection.GetResults("SELECT * FROM GLAssetDeprCodes WHERE AssetDeprCodeID = " + lID, out rs))
					{
						_lngAssetDeprCodeID = rs.FieldValueInt("AssetDeprCodeID");
						// Clearing the details when a row loads makes the next Details read fetch
						// the children for this ID.
						_objDetails = null;
						_strAssetDeprCode = rs.NZFieldValueString("AssetDeprCode");
						_strDescription = rs.NZFieldValueString("Description");
						_blnActive = rs.FieldValueBool("Active");
					}
				}
				finally
				{
					Connection.CloseResults(rs);
				}
			}
		}
		// ------- Properties -----------
		public CoGLAssetDeprCodeDetails Details
		{
			get
			{
				// A new code with an IDNull ID gets an empty collection instead of a query.
				if (_objDetails == null)
				{
					_objDetails = new CoGLAssetDeprCodeDetails();
					if (_lngAssetDeprCodeID != Basic.IDNull)
					{
						_objDetails.Load(_lngAssetDeprCodeID);
					}
				}
				return _objDetails;
			}
		}
		/// <summary>
		/// Read-only; the ID changes only through Load or Save.
		/// </summary>
		public int ID
		{
			get
			{
				return _lngAssetDeprCodeID;
			}
		}
		public string AssetDeprCode
		{
			get
			{
				return _strAssetDeprCode;
			}
			set
			{
				_strAssetDeprCode = value;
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
		/// <summary>
		/// insert/update the edited data to the database.
		/// </summary>
		public void Save()
		{
			bool blnWrap = false;
			// Holds the header ID that is passed to the child saves: the current ID on update, or
			// the value returned by the insert.
			int lngID = Basic.IDNull;
			SQLStatement objSQL = new SQLStatement();
			try
			{
				if (_lngAssetDeprCodeID == Basic.IDNull)
				{
					Core.CheckRights("GLAssetDeprCodes", Core.CO_RIGHTS_ENUM.cwCORIGHTS_ADD);
				}
				else
				{
					lngID = _lngAssetDeprCodeID;
					Core.CheckRights("GLAssetDeprCodes", Core.CO_RIGHTS_ENUM.cwCORIGHTS_EDIT);
				}
				objSQL.Reset("GLAssetDeprCodes");
				objSQL.addString("AssetDeprCode", _strAssetDeprCode);
				objSQL.addString("Description", _strDescription);
				objSQL.addBool("Active", _blnActive);
				objSQL.addString("UpdatorID", Common.AppUserName);
				objSQL.addDateTime("LastUpdate", General.GetServerDate());
				// The transaction opens only after the rights check and the header statement are
				// built.
				Connection.BeginTrans("GLAssetDeprCode", ref blnWrap);
				if (_lngAssetDeprCodeID != Basic.IDNull)
				{
					objSQL.Where.Append(" AssetDeprCodeID = [@AssetDeprCodeID]");
					objSQL.Where.addInt("@AssetDeprCodeID", _lngAssetDeprCodeID);
					Connection.ExecuteStatement(objSQL, SQLStatement.StatementType.SQLST_UPDATE, false);
				}
				else
				{
					objSQL.addString("CreatorID", Common.AppUserName);
					objSQL.addDateTime("CreateDate", General.GetServerDate());
					lngID = Connection.ExecuteStatement(objSQL, SQLStatement.StatementType.SQLST_INSERT, true);
				}
				objSQL = null;

				// Detail rows are deleted and rewritten only if Details was read since the last
				// Load; otherwise the stored rows stay untouched.
				if (_objDetails != null)
				{
					// Delete existing child records
					Connection.Execute("DELETE FROM GLAssetDeprCodeDetails WHERE AssetDeprCodeID = " + _lngAssetDeprCodeID);

					// Insert/Update child records
					for (int i = 0; i < _objDetails.Count; i++)
					{
						// Every detail item is inserted under lngID inside the same transaction as
						// the header.
						_objDetails[i].Save(lngID);
					}
				}
				Connection.CommitTrans("GLAssetDeprCode", ref blnWrap);

				// The object takes the new ID only after the commit call returns.
				_lngAssetDeprCodeID = lngID;
			}
			finally
			{
				if (blnWrap)
				{
					Connection.RollbackTrans("GLAssetDeprCode", blnWrap);
				}
			}
		}

		/// <summary>
		/// Deletes data from the database. Child records are deleted first, due to database constraints.
		/// </summary>
		public static bool Delete(int lItemID)
		{
			// The rights check comes before the delete, and both DELETE statements go out in a
			// single Execute call.
			Core.CheckRights("GLAssetDeprCodes", Core.CO_RIGHTS_ENUM.CO_DELETE);
			//Do delete
			Connection.Execute("DELETE FROM GLAssetDeprCodeDetails WHERE AssetDeprCodeID = " + lItemID + " " +
								"DELETE FROM GLAssetDeprCodes WHERE AssetDeprCodeID = " + lItemID);
			return false;
		}
		/// <summary>
		/// Returns the ID for the Fixed Asset Depreciation Code
		/// </summary>
		public static int GetIDForNumber(string sAssetDeprCode)
		{
			SQLString objSQL;
			Results rs = null;
			try
			{
				objSQL = new SQLString();
				// The code text is bound as the [@AssetDeprCode] parameter; no match returns
				// IDNull.
				objSQL.Append(" SELECT AssetDeprCodeID " + " FROM GLAssetDeprCodes " + " WHERE AssetDeprCode = [@AssetDeprCode]");
				objSQL.addString("@AssetDeprCode", sAssetDeprCode);
				if (Connection.ExecuteSQLStringWithRs(objSQL, out rs))
				{
					return rs.FieldValueID("AssetDeprCodeID");
				}
				return Basic.IDNull;
			}
			finally
			{
				Connection.CloseResults(rs);
			}
		}
	}
}
