using System.Runtime.InteropServices;
using DG.DB.Utils;
using DG.DB;
using DG.Utils;
using static DG.Environment.Common;
using static DG.DB.Utils.Core;

namespace DG.EA.BL {
	/// <summary>
	/// The CoCMCategory.
	/// </summary>
	[ProgId("CoCMCategory_NET.CoCMCategory")]
	public class CoCMCategory : ICoCollectable {
		#region "Variables"
		private const string ME_NAME = "CoCMCategory";
		private int _lCategoryID;
		#endregion

		/// <summary>
		/// Creates a new category with its values reset.
		/// </summary>
		public CoCMCategory() {
			// Reset runs so a new category starts with ID 0, empty text and Active true.
			this.Reset();
		}

		#region "Properties"

		/// <summary>
		/// The name of the category.
		/// </summary>
		public string Category { get; set; } = string.Empty;

		/// <summary>
		/// The description of the category.
		/// </summary>
		public string Description { get; set; } = string.Empty;

		/// <summary>
		/// If the category is active.
		/// </summary>
		public bool Active { get; set; }

		#endregion

		#region "Public Methods"

		/// <summary>
		/// Loads a CoCMCategory object.
		/// </summary>
		/// <param name="lCategoryID">The CategoryID to load.</param>
		public void Load(int lCategoryID) {
			Results? rs = null;

			// A missed Load resets the object, which sets the ID back to 0. A Save after that
			// inserts a new row.
			if (Connection.GetResults("SELECT * FROM CMCategories WHERE CategoryID = " + lCategoryID, out rs)) {
				this._lCategoryID = lCategoryID;
                Category = rs.FieldValueString("Category");
				this.Description = rs.FieldValueString("Description");
				this.Active = rs.FieldValueBool("Active");
			} else {
				this.Reset();
			}
			Connection.CloseResults(rs);
		}

		/// <summary>
		/// The CategoryID that we are referencing.
		/// </summary>
		public int CategoryID {
			get {
				return this._lCategoryID;
			}
			set {
				this._lCategoryID = value;
			}
		}

		/// <summary>
		/// Saves the CoCMCategory.
		/// </summary>
		public void Save() {
			bool blnInTrans = false;
			int lNewID = 0;
			string strSQL = string.Empty;

			try {
				Connection.BeginTrans("CoCMCategory.Save", ref blnInTrans);

				// ID 0 means insert, and the new key comes from GetCounter inside this
				// transaction.
				if (this._lCategoryID == 0) {
					// adding
					lNewID = GetCounter("CMCategories", "CategoryID");
					strSQL = "INSERT INTO CMCategories (CategoryID, Category, Description, Active, CreatorID, UpdatorID) VALUES (";
					strSQL = strSQL + lNewID + ",";
					strSQL = strSQL + Basic.SQLQuotedString(Category) + ",";
					strSQL = strSQL + Basic.SQLQuotedString(Description) + ",";
					// Active is written as -1 for true and 0 for false, so a true value inserts
					// -1.
					strSQL = strSQL + (Active ? -1 : 0) + ",";
					strSQL = strSQL + Basic.SQLQuotedString(AppUserName) + ",";
					strSQL = strSQL + Basic.SQLQuotedString(AppUserName) + ")";
				} else {
					// updating
					strSQL = "UPDATE CMCategories SET ";
					strSQL = strSQL + "Category = " + Basic.SQLQuotedString(Category) + ",";
					strSQL = strSQL + "Description = " + Basic.SQLQuotedString(Description) + ",";
					strSQL = strSQL + "Active = " + (Active ? -1 : 0) + ",";
					strSQL = strSQL + "UpdatorID = " + Basic.SQLQuotedString(AppUserName) + ",";
					strSQL += "LastUpdate = getdate() ";
					strSQL = strSQL + "WHERE CategoryID = " + this._lCategoryID;
				}
				Connection.Execute(strSQL);

				Connection.CommitTrans("CoCMCategory.Save", ref blnInTrans);

				// The object takes its new ID only after the commit, so a failed insert leaves it
				// at 0.
				if (this._lCategoryID == 0) {
					this._lCategoryID = lNewID;
				}
			}
			finally {
				if (blnInTrans) {
					Connection.RollbackTrans("CoCMCategory.Save", blnInTrans);
				}
			}
		}

		/// <summary>
		/// Deletes the category with the ID passed in.
		/// </summary>
		/// <param name="lCategoryID">The CategoryID to delete.</param>
		public void Delete(int lCategoryID) {
			string strSQL = string.Empty;

			// The rights check runs before the DELETE, so a failed check never reaches the
			// database.
			CheckRights("CMCategories" , CO_RIGHTS_ENUM.CO_DELETE);

			strSQL = "DELETE CMCategories WHERE CategoryID = " + lCategoryID;
			Connection.Execute(strSQL);
		}
		#endregion

		#region "Public Functions"
		/// <summary>
		/// Reset local values to their nulls.
		/// </summary>
		private void Reset() {
			// These are the defaults used both by the constructor and by a Load that finds no row.
			_lCategoryID = 0;
            Category = "";
			this.Description = "";
			this.Active = true;
		}
		#endregion
	}
}
