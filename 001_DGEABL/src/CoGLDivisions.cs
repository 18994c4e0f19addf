/*
 * Gives access to divisions with caching. The main division's ID is found once at construction and
 * its object is loaded on demand, while other divisions are loaded once and kept in a CoCache
 * keyed by the ID as text. ClearCache drops cached objects so later reads reload them. Whether
 * divisions are in use comes from a registry value read once in the constructor, and
 * LoadAllDivisions reads the whole table without caching.
 */
using DG.EA.BL;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Utils;
using System.Runtime.InteropServices;

namespace DG.EA.BL {
    [ProgId("CoGLDivisions_NET.CoGLDivisions")]
    public class CoGLDivisions {
        private const string ME_NAME = "CoGLDivisions";
        private int _iMainDivisionID = Basic.IDNull;
        private const int MAIN_DIVISION_ID = 1;
        private bool _bDivisionsEnabled;
        private CoGLDivision _objDivision;
        private CoCache _oDivisions;

        public CoGLDivisions() {
            try {

                // Any exception from the lookup is swallowed; if the ID is still IDNull
                // afterwards, MAIN_DIVISION_ID is used instead.
                _iMainDivisionID = Connection.GetSingleDBValueNZInt("DivisionID", "GLDivisions", "IsMainDivision = 1");

            } catch { }

            if (_iMainDivisionID == Basic.IDNull)
                _iMainDivisionID = MAIN_DIVISION_ID; // 1

            _bDivisionsEnabled = Core.GetRegValueEZBool(Core.REG_SUBKEY_ENUM.kRegGlobal, "UseDivisions");
        }
        public int MainDivisionID {
            get {
                return _iMainDivisionID;
            }
        }

        /// <summary>
        /// Lazily loads the main division and reuses it; a cached object whose DivisionID no longer
        /// matches the main ID is dropped and reloaded.
        /// </summary>
        public CoGLDivision MainDivision_obj {
            get {
                if (_objDivision != null) {
                    if (_objDivision.DivisionID != _iMainDivisionID)
                        _objDivision = null;
                }
                if (_objDivision == null) {
                    _objDivision = new CoGLDivision();
                    _objDivision.Load(_iMainDivisionID);
                }
                return _objDivision;
            }
        }

        public bool Enabled {
            get {
                return _bDivisionsEnabled;
            }
        }

        public bool ShowDivisions => _bDivisionsEnabled;

        public void ClearCache() {
            ClearCache(0);
        }
        /// <summary>
        /// A positive ID clears the main object only when it is that division; zero or below always
        /// clears it. In every case the whole per-division cache is discarded, not just one entry.
        /// </summary>
        public void ClearCache(int iDivisionID) {
            if (iDivisionID > 0) {
                //if the cached divison is the one we are trying to clear, clear the object
                if (_objDivision != null && _objDivision.DivisionID == iDivisionID) {
                    _objDivision = null;
                }
            } else {
                //no divison passed in - clear the main object
                _objDivision = null;
            }
            if ((_oDivisions != null)) {
                _oDivisions.Clear();
                _oDivisions = null;
            }
        }

        public CoGLDivision Create() {
            return new CoGLDivision();
        }

        /// <summary>
        /// Passes IDNull through the normal path, which caches an object for IDNull unless that
        /// equals the main ID.
        /// </summary>
        public CoGLDivision GetDivision() {
            return GetDivision(Basic.IDNull);
        }

        /// <summary>
        /// Checks the main division first, which may load it. Other IDs are looked up in the cache
        /// by their string form. A miss loads and stores the object even when no row exists, so an
        /// unknown ID stays cached as an object with that ID and blank fields until ClearCache is
        /// called.
        /// </summary>
        public CoGLDivision GetDivision(int iDivisionID) {
            CoGLDivision objDivision = null;

            if (MainDivision_obj.DivisionID == iDivisionID) {
                return MainDivision_obj;
            }

            if ((_oDivisions == null)) {
                _oDivisions = new CoCache();
            }

            objDivision = (CoGLDivision)_oDivisions.ReadValue(iDivisionID.ToString());

            if (objDivision == null) {
                objDivision = new CoGLDivision();
                objDivision.Load(iDivisionID);
                _oDivisions.WriteValue(iDivisionID.ToString(), objDivision);
            }
            return objDivision;
        }

        public string GetDivisionName(int iDivisionID) {
            return GetDivision(iDivisionID).DivisionName;
        }

        public string GetDivisionName() {
            return GetDivisionName(Basic.IDNull);
        }

        //========================================================================
        // Load all divisions and return as a CoCollection
        //========================================================================

        public static CoCollection<CoGLDivision> LoadAllDivisions() {
            // Every call runs a fresh query over all rows, active or not, in no stated order; the
            // results are not added to either cache.
            CoCollection<CoGLDivision> oCol = new CoCollection<CoGLDivision>();
            Results rs = null;
            string strSQL = "SELECT d.* FROM GLDivisions d ";
            try {
            if (Connection.GetResults(strSQL, out rs)) {
                while (rs.HasMoreRecords()) {
                    CoGLDivision od = new CoGLDivision();
                    od.DivisionID = rs.FieldValueInt("DivisionID");
                    od.DivisionName = rs.FieldValueString("DivisionName");
                    od.DivisionNumber = rs.FieldValueString("DivisionNumber");
                    od.NoteFlag = rs.NZFieldValueInt("NoteFlag");
                    od.NoteID = rs.NZFieldValueID("NoteID");
                    od.Active = rs.FieldValueBool("Active");
                    oCol.Add(od);
                    od = null;
                    rs.MoveNext();
                }
            }
            } finally {
                Connection.CloseResults(rs);
            }
            return oCol;
        }
    }
}
