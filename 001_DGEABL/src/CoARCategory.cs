/*
 * Maps one row of the ARCategories table to an object. Load reads a row by its ID into private
 * fields, the properties expose and edit those fields, and Save writes them back. Save chooses
 * insert or update by comparing the held ID with Basic.IDNull, and the object takes its new ID
 * only after the commit.
 */
namespace DG.EA.BL {
    using System.Runtime.InteropServices;
    using DG.DB;
    using DG.DB.Utils;
    using DG.Utils.Obsolete.Conversion;
    using DG.Environment;

    [ProgId("CoARCategory_NET.CoARCategory")]
    public class CoARCategory {
        private int _lngCategoryID;
        private bool _blnActive;
        private const string ME_NAME = "CoARCategory";
        private string _strCategory = string.Empty;
        private string _strDescription = string.Empty;

        /// <summary>
        /// A new category starts active, the same default Load applies when no row is found.
        /// </summary>
        public CoARCategory() {
            _blnActive = true;
        }

        public void Load(int lCategoryID) {
            string l_Query;
            Results l_results;

            l_Query = "SELECT CategoryID, Category, Description, Active " +
                        "FROM ARCategories " +
                        "WHERE CategoryID = " + lCategoryID.ToString();
            // When no row comes back, the fields are reset rather than kept, so a failed Load
            // clears earlier values; the results are closed on both paths.
            if (Connection.GetResults(l_Query, out l_results)) {
                _lngCategoryID = l_results.FieldValueInt("CategoryID");
                _strCategory = ConvertNull.Zns(l_results.FieldValueString("Category"));
                _strDescription = ConvertNull.Zns(l_results.FieldValueString("Description"));
                _blnActive = l_results.FieldValueBool("Active");
            } else {
                _lngCategoryID = 0;
                _strCategory = "";
                _strDescription = "";
                _blnActive = true;
            }
            Connection.CloseResults(l_results);
        }

        /// <summary>
        /// ID and CategoryID return the same field and TextID returns the category text; none of
        /// the three can be set from outside.
        /// </summary>
        public int ID {
            get { return _lngCategoryID; }
        }

        public int CategoryID {
            get { return _lngCategoryID; }
        }

        public string TextID {
            get { return _strCategory; }
        }

        public string Category {
            get { return _strCategory; }
            set { _strCategory = value; }
        }

        public string Description {
            get { return _strDescription; }
            set { _strDescription = value; }
        }

        public bool Active {
            get { return _blnActive; }
            set { _blnActive = value; }
        }

        public void Save() {
            bool l_blnTranStarted = false;
            int l_lngCategoryID;
            SQLStatement l_objSQL;

            try {
                // Adding and editing need different rights, and CheckRights runs before any SQL is
                // built or a transaction opened.
                if (_lngCategoryID == Basic.IDNull) {
                    Core.CheckRights("ARCategories", Core.CO_RIGHTS_ENUM.co_allow_add);
                } else {
                    Core.CheckRights("ARCategories", Core.CO_RIGHTS_ENUM.co_allow_edit);
                }

                l_objSQL = new SQLStatement();
                l_objSQL.Reset("ARCategories");
                l_objSQL.addString("Category", Category);
                l_objSQL.addString("Description", Description);
                l_objSQL.addBool("Active", Active);
                // These columns are written on both insert and update; the creator columns below
                // are added only on insert.
                l_objSQL.addString("UpdatorID", Common.AppUserName);
                l_objSQL.addPreparedString("LastUpdate", "GETDATE()");

                Connection.BeginTrans("CoARCategory.Save", ref l_blnTranStarted);
                if (_lngCategoryID == Basic.IDNull) {
                    // The new ID is taken from Core.GetCounter after BeginTrans, so reading the
                    // counter and the insert happen inside the same transaction.
                    l_lngCategoryID = Core.GetCounter("ARCategories", "CategoryID");
                    l_objSQL.addInt("CategoryID", l_lngCategoryID);
                    l_objSQL.addString("CreatorID", Common.AppUserName);
                    l_objSQL.addPreparedString("CreateDate", "GETDATE()");
                    Connection.ExecuteStatement(l_objSQL, SQLStatement.StatementType.co_insert, false);
                } else {
                    l_lngCategoryID = _lngCategoryID;
                    l_objSQL.Where.Append("CategoryID = [@CategoryID]");
                    l_objSQL.Where.addInt("@CategoryID", _lngCategoryID);
                    Connection.ExecuteStatement(l_objSQL, SQLStatement.StatementType.co_update);
                }
                l_objSQL = null;
                Connection.CommitTrans("CoARCategory.Save", ref l_blnTranStarted);
                // The field changes only after commit, so if the insert throws, the object still
                // counts as new and a later Save takes the insert path again.
                _lngCategoryID = l_lngCategoryID;

            } finally {
                // The flag is passed by ref to BeginTrans and CommitTrans; if it is still set
                // here, for example because an exception skipped the commit, the transaction is
                // rolled back.
                if (l_blnTranStarted)
                    Connection.RollbackTrans("CoARCategory.Save", l_blnTranStarted);
            }
        }
    }
}
