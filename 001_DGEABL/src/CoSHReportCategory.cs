/*
 * Loads, saves and deletes one row of RPReportGroups, keyed by GroupID, and keeps its name and ID
 * between calls. Load fills the name and ID only when the query returns a row. Save inserts when
 * the held ID is 0, taking a new ID from Core.GetCounter, and updates otherwise. Delete removes
 * the row for the ID it is given, or for the held one. Rights are checked against
 * RPReportCategories before each write.
 */
using DG.Environment;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;

namespace DG.EA.BL {
	[ProgId("CoSHReportCategory_NET.CoSHReportCategory")]
	public class CoSHReportCategory {
		#region "Constants and Enums"

		private const string ME_NAME = "CoSHReportCategory";

		#endregion

		private string _sName = string.Empty;

		#region "Properties"

		private int _lReportCategoryID = 0;


		public string Name {
			get {
				return _sName;
			}
			set {
				_sName = value;
			}
		}

		public int ID {
			get {
				return _lReportCategoryID;
			}
		}

		#endregion

		#region "Public Routines"

		/// <summary>
		/// Returns true whether or not a row was found, so callers check ID or Name to know if
		/// anything loaded. When no row comes back, the earlier values stay.
		/// </summary>
		public bool Load(int ReportCategoryID) {
			Results oResults = null;
			bool blnResults = false;
			SQLString oSQLString = new SQLString();
			oSQLString.Append("SELECT GroupName ");
			oSQLString.Append("FROM RPReportGroups ");
			oSQLString.Append("WHERE GroupID = " + ReportCategoryID.ToString());

			blnResults = Connection.GetResults(oSQLString.ToString(), out oResults);

			if (blnResults == true) {
				_sName = oResults.FieldValueString("GroupName");
				_lReportCategoryID = ReportCategoryID;
			}

			Connection.CloseResults(oResults);

			return true;
		}

		public int Save() {
			SQLStatement oStatement = new SQLStatement();

			oStatement.Reset("RPReportGroups");
			oStatement.addString("GroupName", _sName);

			// An ID of 0 means the category has not been saved yet. The counter value is kept so
			// later calls update this same row.
			if (_lReportCategoryID == 0) {
				Core.CheckRights("RPReportCategories", Core.CO_RIGHTS_ENUM.CO_RIGHTS_INSERT);

				_lReportCategoryID = Core.GetCounter("RPReportGroups", "GroupID");

				oStatement.addInt("GroupID", _lReportCategoryID);

				Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.stInsert, false);
			} else {
				Core.CheckRights("RPReportCategories", Core.CO_RIGHTS_ENUM.CO_RIGHTS_UPDATE);

				oStatement.Where.Append("GroupID = [@ReportCategoryID]");
				oStatement.Where.addInt("@ReportCategoryID", _lReportCategoryID);

				Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.stUpdate);
			}

			return _lReportCategoryID;
		}

		public bool Delete(int lReportCategoryID) {
			bool bReturn = false;

			SQLStatement oStatement = new SQLStatement();
			oStatement.Reset("RPReportGroups");

			// The rights check runs before the ID is looked at, so a denied caller fails even when
			// there is nothing to delete.
			Core.CheckRights("RPReportCategories", Core.CO_RIGHTS_ENUM.CO_RIGHTS_DELETE);

			// A non-positive argument falls back to the held ID. Delete() passes 0, so it deletes
			// whatever category this object last loaded or saved.
			if (lReportCategoryID > 0) {
				_lReportCategoryID = lReportCategoryID;
			}

			oStatement.Where.Append("GroupID = [@ReportCategoryID]");
			oStatement.Where.addInt("@ReportCategoryID", _lReportCategoryID);
			Connection.ExecuteStatement(oStatement, SQLStatement.StatementType.stDelete);
			bReturn = true;

			return bReturn;

		}

		public bool Delete() {
			return Delete(0);
		}

		#endregion

	}
}
