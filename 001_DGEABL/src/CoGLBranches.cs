/*
 * Serves branch lookups relative to a default branch. The constructor takes the login branch from
 * the environment, falling back to 1, and reads from the registry whether branching is used.
 * GetBranch turns Basic.IDNull into that default and returns the separately held default
 * CoGLBranch when the IDs match; any other branch is loaded once into a CoCache keyed by ID. The
 * GetXxx pairs call GetBranch and read one property, with each parameterless form passing
 * Basic.IDNull. ClearCache drops the held default and/or the cache, so the next lookup reloads
 * from the database.
 */
using System;

using DG.DB;
using DG.DB.Utils;
using DG.Utils;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgId("CoGLBranches_NET.CoGLBranches")]
    public class CoGLBranches
    {
        private const string ME_NAME = "CoGLBranches";

        /// <summary>
        /// Fallback used when the environment branch ID is zero or negative.
        /// </summary>
        private const int DEFAULT_BRANCHID = 1;

        /// <summary>
        /// Set only in the constructor, so DefaultBranchID and BranchLogin both return this same
        /// value for the object's lifetime.
        /// </summary>
        private int _lDefaultBranchID;

        /// <summary>
        /// Read once at construction; later registry changes are not seen by this instance.
        /// </summary>
        private bool _bBranchingEnabled;

        /// <summary>
        /// The default branch is loaded lazily and kept outside the cache of other branches.
        /// </summary>
        private CoGLBranch _objbranch;

        /// <summary>
        /// Created on the first GetBranch call for a non-default branch and keyed by the branch ID
        /// as text.
        /// </summary>
        private CoCache _oBranches;

        #region I N I T I A L I Z E   C L A S S

        public CoGLBranches()
        {
            // For example, environment branch 4 gives 4, while 0 or -1 gives 1.
            _lDefaultBranchID = DG.Environment.Common.BranchID > 0 ? DG.Environment.Common.BranchID : DEFAULT_BRANCHID;
            _bBranchingEnabled = Core.GetRegValueEZBool(Core.REG_SUBKEY_ENUM.REG_SUBKEY_BRANCH, "UseBranches");
        }

        #endregion

        public Int32 DefaultBranchID
        {
            get { return _lDefaultBranchID; }
        }

        public CoGLBranch DefaultBranch_obj
        {
            get
            {
                // A held object whose BranchID differs from the default is dropped and loaded
                // again for the default ID.
                if (_objbranch != null && _objbranch.BranchID != _lDefaultBranchID)
                {
                    _objbranch = null;
                }
                if (_objbranch == null)
                {
                    _objbranch = new CoGLBranch();
                    _objbranch.Load(_lDefaultBranchID);
                }
                return _objbranch;

            }
        }

        #region Branching Enabled or Not

        public bool get_ShowBranching()
        {
            return _bBranchingEnabled;
        }

        /// <summary>
        /// The form and lookup names are ignored; the result is the same registry flag as the
        /// parameterless overload.
        /// </summary>
        public bool get_ShowBranching(string sFrmName, string slkupName)
        {
            return _bBranchingEnabled;
        }

        public bool Enabled
        {
            get { return _bBranchingEnabled; }
        }

        #endregion

        public int BranchLogin
        {
            get { return _lDefaultBranchID; }
        }

        /// <summary>
        /// A positive ID drops the held default only if it is that branch, while zero or less drops
        /// it regardless. In every case the whole cache of other branches is emptied, not just one
        /// entry. For example, ClearCache(7) with default branch 1 keeps branch 1 but empties the
        /// cache.
        /// </summary>
        public void ClearCache(Int32 lBranchID)
        {
            if (lBranchID > 0)
            {
                if (_objbranch != null && _objbranch.BranchID == lBranchID)
                {
                    _objbranch = null;
                }
            }
            else
            {
                _objbranch = null;
            }
            if (_oBranches != null)
            {
                _oBranches.Clear();
                _oBranches = null;
            }
        }

        public void ClearCache()
        {
            ClearCache(0);
        }

        public CoGLBranch Create()
        {
            return new CoGLBranch();
        }

        /// <summary>
        /// Inserts a CoUserBranches row linking the user to the branch. The user ID is passed
        /// through Basic.SQLQuotedString and the branch ID is appended as a number. There is no
        /// check for an existing row, so a repeated call attempts a second identical insert.
        /// </summary>
        public void ResetBranchUser(string sUserID, Int32 lBranchID)
        {
            string sSQL = string.Empty;

            sSQL = "INSERT INTO CoUserBranches (UserID, BranchID)";
            sSQL = sSQL + " VALUES(" + Basic.SQLQuotedString(sUserID) + "," + lBranchID.ToString() + ")";

            Connection.Execute(sSQL);
        }

        /// <summary>
        /// Removes the links of every user to this branch, not just one user's link.
        /// </summary>
        public void EliminateUserBranches(int lBranchID)
        {
            string sSQL = string.Empty;

            sSQL = "DELETE FROM CoUserBranches WHERE BranchID = " + lBranchID.ToString();
            Connection.Execute(sSQL);
        }

        public Int32 GetARBranchID(Int32 lBranchID)
        {
            return GetBranch(lBranchID).DefaultARBranchID;
        }

        public Int32 GetRemitBranchID(Int32 lBranchID)
        {
            return GetBranch(lBranchID).DefaultPORemitBranchID;
        }

        public Int32 GetRemitBranchID()
        {
            return GetRemitBranchID(Basic.IDNull);
        }

        public Int32 GetDefaultWarehouseID(Int32 lBranchID)
        {
            return GetBranch(lBranchID).DefaultWarehouseID;
        }

        public Int32 GetDefaultWarehouseID()
        {
            return GetDefaultWarehouseID(Basic.IDNull);
        }

        public string GetBranchNameExternal(Int32 lBranchID)
        {
            return GetBranch(lBranchID).BranchNameExternal;
        }

        public string GetBranchNameExternal()
        {
            return GetBranchNameExternal(Basic.IDNull);
        }

        /// <summary>
        /// With default branch 1, GetBranch(IDNull) and GetBranch(1) both return the held default.
        /// GetBranch(5) loads branch 5 on its first call and stores it under key "5"; later calls
        /// return that same object until ClearCache.
        /// </summary>
        public CoGLBranch GetBranch(Int32 lBranchID)
        {
            CoGLBranch oBranch = null;

            if (lBranchID == Basic.IDNull)
            {
                lBranchID = BranchLogin;
            }

            // Reading DefaultBranch_obj here loads the default branch on the first GetBranch call,
            // even when another branch is requested.
            if (DefaultBranch_obj.BranchID == lBranchID)
            {
                return DefaultBranch_obj;
            }

            if (_oBranches == null)
            {
                _oBranches = new CoCache();
            }

            oBranch = (CoGLBranch)_oBranches.ReadValue(lBranchID.ToString());
            // A null read is treated as a cache miss. The loaded branch is then written under the
            // same key, so later requests skip the database.
            if (oBranch == null)
            {
                oBranch = new CoGLBranch();
                oBranch.Load(lBranchID);
                _oBranches.WriteValue(lBranchID.ToString(), oBranch);
            }

            return oBranch;
        }

        public CoGLBranch GetBranch()
        {
            return GetBranch(Basic.IDNull);
        }

        public string GetBranchName(Int32 lBranchID)
        {
            return GetBranch(lBranchID).BranchName;
        }

        public string GetBranchName()
        {
            return GetBranchName(Basic.IDNull);
        }

        public Int32 GetTimeZoneCodeID(Int32 lBranchID)
        {
            return GetBranch(lBranchID).TimeZoneCodeID;
        }

        public Int32 GetTimeZoneCodeID()
        {
            return GetTimeZoneCodeID(Basic.IDNull);
        }

        public Int32 GetServiceHourCodeID(Int32 lBranchID)
        {
            return GetBranch(lBranchID).ServiceHourCodeID;
        }

        public Int32 GetServiceHourCodeID()
        {
            return GetServiceHourCodeID(Basic.IDNull);
        }

        public Int32 GetPreAssemblyWarehouseID(Int32 lBranchID)
        {
            return GetBranch(lBranchID).PreAssemblyWarehouseID;
        }

        public Int32 GetPreAssemblyWarehouseID()
        {
            return GetPreAssemblyWarehouseID(Basic.IDNull);
        }

        public Int32 GetPostAssemblyWarehouseID(Int32 lBranchID)
        {
            return GetBranch(lBranchID).PostAssemblyWarehouseID;
        }

        public Int32 GetPostAssemblyWarehouseID()
        {
            return GetPostAssemblyWarehouseID(Basic.IDNull);
        }

        public Int32 GetDropShipWarehouseID(Int32 lBranchID)
        {
            return GetBranch(lBranchID).DropShipWarehouseID;
        }

        public Int32 GetDropShipWarehouseID()
        {
            return GetDropShipWarehouseID(Basic.IDNull);
        }

        public Int32 GetReturnsWarehouseID(Int32 lBranchID)
        {
            return GetBranch(lBranchID).ReturnsWarehouseID;
        }

        public Int32 GetReturnsWarehouseID()
        {
            return GetReturnsWarehouseID(Basic.IDNull);
        }

        public Int32 GetReturnsUVWarehouseID(Int32 lBranchID)
        {
            return GetBranch(lBranchID).ReturnsUVWarehouseID;
        }

        public Int32 GetReturnsUVWarehouseID()
        {
            return GetReturnsUVWarehouseID(Basic.IDNull);
        }

        public Int32 GetRTVWarehouseID(Int32 lBranchID)
        {
            return GetBranch(lBranchID).RTVWarehouseID;
        }

        public Int32 GetRTVWarehouseID()
        {
            return GetRTVWarehouseID(Basic.IDNull);
        }

        public Int32 GetDisposalWarehouseID(Int32 lBranchID)
        {
            return GetBranch(lBranchID).DisposalWarehouseID;
        }

        public Int32 GetDisposalWarehouseID()
        {
            return GetDisposalWarehouseID(Basic.IDNull);
        }

        /// <summary>
        /// Maps a warehouse type to the matching default on the branch. The normal type and any
        /// unlisted value fall through to DefaultWarehouseID; for example, an unknown type 99
        /// returns the branch's default warehouse.
        /// </summary>
        public Int32 GetDefaultWarehouseByWarehouseType(Int32 lWarehouseTypeID, Int32 lBranchID)
        {
            switch (lWarehouseTypeID)
            {
                case (int)ICWarehouseTypeEnum.ICWARHOUSE_DROPSHIP:
                    return GetBranch(lBranchID).DropShipWarehouseID;
                case (int)ICWarehouseTypeEnum.ICWAREHOUSE_DISPOSAL:
                    return GetBranch(lBranchID).DisposalWarehouseID;
                case (int)ICWarehouseTypeEnum.ICWAREHOUSE_RTV:
                    return GetBranch(lBranchID).RTVWarehouseID;
                case (int)ICWarehouseTypeEnum.ICWAREHOUSE_RETURNS:
                    return GetBranch(lBranchID).ReturnsWarehouseID;
                case (int)ICWarehouseTypeEnum.ICWAREHOUSE_RETURNS_UV:
                    return GetBranch(lBranchID).ReturnsUVWarehouseID;
                case (int)ICWarehouseTypeEnum.ICWAREHOUSE_NORMAL:
                default:
                    return GetBranch(lBranchID).DefaultWarehouseID;
            }
        }

        public Int32 GetDefaultWarehouseByWarehouseType(Int32 lWarehouseTypeID)
        {
            return GetDefaultWarehouseByWarehouseType(lWarehouseTypeID, Basic.IDNull);
        }

        /// <summary>
        /// Static and uncached, it reads every GLBranches row. Only ID, name, number, note fields
        /// and Active are filled, so other CoGLBranch properties keep their initial values. It
        /// returns an empty collection when GetResults fails.
        /// </summary>
        public static CoCollection<CoGLBranch> LoadAllBranches()
        {
            CoCollection<CoGLBranch> col = new CoCollection<CoGLBranch>();

            Results rs = default(Results);
            string sSQL = "SELECT b.* FROM GLBranches b ";

            if (Connection.GetResults(sSQL, out rs))
            {
                try
                {
                while (rs.HasMoreRecords())
                {
                    CoGLBranch objBranch = new CoGLBranch();
                    objBranch.BranchID = rs.FieldValueID("BranchID");
                    objBranch.BranchName = rs.FieldValueString("BranchName");
                    objBranch.BranchNumber = rs.FieldValueString("BranchNumber");
                    objBranch.NoteFlag = rs.NZFieldValueInt("NoteFlag");
                    objBranch.NoteID = rs.NZFieldValueID("NoteID");
                    objBranch.Active = rs.FieldValueBool("Active");

                    col.Add(objBranch);

                    objBranch = null;

                    rs.MoveNext();
                }
                }
                finally
                {
                    // Results are closed even if building a branch item throws.
                    Connection.CloseResults(rs);
                }
            }

            return col;
        }
    }
}
