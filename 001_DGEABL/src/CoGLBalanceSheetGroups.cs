/*
 * Serves balance sheet group lookups: the main group's ID and object, cached group objects by ID,
 * intercompany receivable and payable accounts, and the group that a branch and division pair
 * belongs to. The constructor finds the main group ID and reads a registry flag. Only when that
 * flag is on does it load the detail rows of active groups into _Details, which
 * GetBalanceSheetGroupID then searches. That search keeps the last matched pair in three fields,
 * so repeated lookups of the same pair skip the list. CoGLBalanceSheetGroup calls
 * RefreshBalanceSheetGroups after Save and Delete, which reloads _Details and resets the last
 * match.
 */
using System;
using System.Collections.Generic;
using DG.DB;
using DG.DB.Utils;
using DG.Environment;
using DG.Exceptions;
using DG.Resources;
using DG.Utils;
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
    /// <summary>
    /// Main collection object for multiple Balance Sheet Groups
    /// </summary>
    [ProgId("CoGLBalanceSheetGroups_NET.CoGLBalanceSheetGroups")]
    public class CoGLBalanceSheetGroups
    {
        private const string ME_NAME = "CoGLBalanceSheetGroups";
        /// <summary>
        /// Fallback main group ID, used when no row has IsMainBalanceSheetGroup = 1.
        /// </summary>
        private const int MAIN_BALANCE_SHEET_GROUP_ID = 1;

        bool _multipleBanaceSheetEnabled;
        private CoGLBalanceSheetGroup _objBalanceSheetGroup;
        /// <summary>
        /// Group objects other than the main one, keyed by the ID's string form. The cache is
        /// created on first use and dropped as a whole by ClearCache.
        /// </summary>
        private CoCache _oBalanceSheetGroups;
        private int _mainBalanceSheetGroupID = Basic.IDNull;

        private List<CoGLBalanceSheetGroupDetail> _Details = new List<CoGLBalanceSheetGroupDetail>();
        /// <summary>
        /// Last branch and division pair that matched, and its group. The shortcut in
        /// GetBalanceSheetGroupID also needs _lastBalanceSheetGroupID to differ from IDNull.
        /// </summary>
        private int _lastBranchID = Basic.IDNull;
        private int _lastDivisionID = Basic.IDNull;
        private int _lastBalanceSheetGroupID = Basic.IDNull;

        public CoGLBalanceSheetGroups()
        {
            try
            {
                // An exception from this lookup leaves the ID at IDNull, which the check below
                // replaces with 1.
                _mainBalanceSheetGroupID = Connection.GetSingleDBValueNZInt("BalanceSheetGroupID", "GLBalanceSheetGroups", "IsMainBalanceSheetGroup = 1");
            }
            catch { }

            if (_mainBalanceSheetGroupID == Basic.IDNull)
            {
                _mainBalanceSheetGroupID = MAIN_BALANCE_SHEET_GROUP_ID;
            }

            // When the flag is off, the constructor leaves _Details empty, and
            // GetBalanceSheetGroupID returns the main ID without searching it.
            _multipleBanaceSheetEnabled = Core.GetRegValueEZBool(Core.REG_SUBKEY_ENUM.Reg_UseMultipleBalanceSheets, "UseMultipleBalanceSheets");
            if (_multipleBanaceSheetEnabled)
            {
                LoadAllBalanceSheetGroupDetails();
            }
        }

        public int MainBalanceSheetGroupID
        {
            get { return _mainBalanceSheetGroupID; }
        }

        public CoGLBalanceSheetGroup MainBalanceSheetGroup_obj
        {
            get
            {
                // The held object is discarded when its ID differs from the main ID, and a full
                // Load for the main ID replaces it. The first read of this property therefore goes
                // to the database.
                if (_objBalanceSheetGroup != null && _objBalanceSheetGroup.BalanceSheetGroupID != _mainBalanceSheetGroupID)
                {
                    _objBalanceSheetGroup = null;
                }
                if (_objBalanceSheetGroup == null)
                {
                    _objBalanceSheetGroup = new CoGLBalanceSheetGroup();
                    _objBalanceSheetGroup.Load(false, _mainBalanceSheetGroupID);
                }

                return _objBalanceSheetGroup;
            }
        }

        /// <summary>
        /// Returns true if the balance sheet group is enabled, false otherwise
        /// </summary>
        /// <seealso cref="ShowMultipleBalanceSheetGroups"/>
        public bool Enabled
        {
            get
            {
                return _multipleBanaceSheetEnabled;
            }
        }

        /// <summary>
        /// Returns true if the balance sheet groups are enabled
        /// </summary>
        /// <seealso cref="Enabled"/>
        public bool ShowMultipleBalanceSheetGroups
        {
            get { return _multipleBanaceSheetEnabled; }
        }

        /// <summary>
        /// Clears the collection's cache
        /// </summary>
        /// <seealso cref="ClearCache(Int32)"/>
        public void ClearCache()
        {
            // Zero takes the branch that clears everything.
            ClearCache(0);
        }

        /// <summary>
        /// Clears the collection's cache, optionally just the requested object
        /// </summary>
        public void ClearCache(Int32 iBalanceSheetGroupID)
        {
            // A positive ID drops the main object only when it is that group; zero or below drops
            // it unconditionally. The per-ID cache is emptied whole in both cases, so
            // ClearCache(5) with main group 1 keeps the main object but forgets every other group.
            if (iBalanceSheetGroupID > 0)
            {
                if (_objBalanceSheetGroup != null && _objBalanceSheetGroup.BalanceSheetGroupID == iBalanceSheetGroupID)
                {
                    _objBalanceSheetGroup = null;
                }
            }
            else
            {
                _objBalanceSheetGroup = null;
            }

            if (_oBalanceSheetGroups != null)
            {
                _oBalanceSheetGroups.Clear();
                _oBalanceSheetGroups = null;
            }
        }

        /// <summary>
        /// Returns a new Balance Sheet Group object
        /// </summary>
        public CoGLBalanceSheetGroup Create()
        {
            return new CoGLBalanceSheetGroup();
        }

        /// <summary>
        /// Return a balance Group
        /// </summary>
        /// <returns>CoGLBalanceSheetGroup object</returns>
        /// <seealso cref="GetBalanceSheetGroup(Int32)"/>
        public CoGLBalanceSheetGroup GetBalanceSheetGroup()
        {
            // Looks up Basic.IDNull itself, which takes the cache path like any other ID unless
            // the main group's ID equals it.
            return GetBalanceSheetGroup(Basic.IDNull);
        }

        /// <summary>
        /// Returns the CoGLBalanceSheetGroup object for the requested ID from the collection.
        /// </summary>
        /// <param name="iBalanceSheetGroupID"></param>
        /// <returns></returns>
        public CoGLBalanceSheetGroup GetBalanceSheetGroup(Int32 iBalanceSheetGroupID)
        {
            CoGLBalanceSheetGroup oBalanceSheetGroup = null;

            // Reading MainBalanceSheetGroup_obj loads the main group on first use, even when
            // another ID is requested.
            if (MainBalanceSheetGroup_obj.BalanceSheetGroupID == iBalanceSheetGroupID)
            {
                return MainBalanceSheetGroup_obj;
            }

            if (_oBalanceSheetGroups == null)
            {
                _oBalanceSheetGroups = new CoCache();
            }

            oBalanceSheetGroup = (CoGLBalanceSheetGroup)_oBalanceSheetGroups.ReadValue(iBalanceSheetGroupID.ToString());

            // On a miss, the group is fully loaded and stored. An ID with no header row is stored
            // too, with empty fields, and is returned again on later calls until ClearCache.
            if (oBalanceSheetGroup == null)
            {
                oBalanceSheetGroup = new CoGLBalanceSheetGroup();
                oBalanceSheetGroup.Load(false, iBalanceSheetGroupID);
                _oBalanceSheetGroups.WriteValue(iBalanceSheetGroupID.ToString(), oBalanceSheetGroup);
            }

            return oBalanceSheetGroup;
        }

        public void GetIntercompanyAccounts(bool NumberOneIsOwedMoney, Int32 iBalanceSheetGroupID1,
            Int32 iBalanceSheetGroupID2, ref Int32 iIntercompanyGLID1, ref Int32 iIntercompanyGLID2)
        {
            // Example: with groups 3 and 7 and NumberOneIsOwedMoney true, GLID1 gets the
            // receivable account of group 7 and GLID2 the payable account of group 3; false swaps
            // receivable and payable. The lookups go through the shared CoConnection.Instance
            // collection.
            if (NumberOneIsOwedMoney)
            {
                iIntercompanyGLID1 = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroup(iBalanceSheetGroupID2).GLReceivableAccountID;
                iIntercompanyGLID2 = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroup(iBalanceSheetGroupID1).GLPayableAccountID;
            }
            else
            {
                iIntercompanyGLID1 = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroup(iBalanceSheetGroupID2).GLPayableAccountID;
                iIntercompanyGLID2 = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroup(iBalanceSheetGroupID1).GLReceivableAccountID;
            }
        }

        public String GetBalanceSheetGroupName(Int32 iBalanceSheetGroupID)
        {
            return GetBalanceSheetGroup(iBalanceSheetGroupID).BalanceSheetGroupName;
        }

        public String GetBalanceSheetGroupName()
        {
            return GetBalanceSheetGroupName(Basic.IDNull);
        }

        /// <summary>
        /// Appends to _Details, so RefreshBalanceSheetGroups supplies a new list first. The inner
        /// join keeps only rows whose group has Active = 1, and no branch or division names are
        /// read.
        /// </summary>
        private void LoadAllBalanceSheetGroupDetails()
        {
            Results oResults = null;
            {
                // Details
                String strSQL = " SELECT gd.* ";
                strSQL += "FROM GLBalanceSheetGroupDetails gd ";
                strSQL += "INNER JOIN GLBalanceSheetGroups g ON g.BalanceSheetGroupID = gd.BalanceSheetGroupID AND g.Active = 1 ";
                if (Connection.GetResults(strSQL, out oResults))
                {
                    while (oResults.HasMoreRecords())
                    {
                        CoGLBalanceSheetGroupDetail oDetail = new CoGLBalanceSheetGroupDetail();
                        oDetail.BalanceSheetGroupDetailID = oResults.NZFieldValueInt("BalanceSheetGroupDetailID");
                        oDetail.BalanceSheetGroupID = oResults.NZFieldValueInt("BalanceSheetGroupID");
                        oDetail.BranchID = oResults.NZFieldValueInt("BranchID");
                        oDetail.DivisionID = oResults.NZFieldValueInt("DivisionID");
                        _Details.Add(oDetail);
                        oDetail = null;
                        oResults.MoveNext();
                    }
                }
            }
        }

        public Int32 GetBalanceSheetGroupIDOrThrow(Int32 iBranchID, Int32 iDivisionID, String strAdditionalContext)
        {
            string strErrorMessage = "";

            // The error text is discarded; with the throw flag set, a missing pair surfaces as an
            // InformationalException instead.
            return GetBalanceSheetGroupID(iBranchID, iDivisionID, ref strErrorMessage, true, strAdditionalContext);
        }

        public Int32 GetBalanceSheetGroupID(Int32 iBranchID, Int32 iDivisionID, ref String strErrorMessage)
        {
            // Never throws for a missing pair; the caller gets IDNull with the reason in
            // strErrorMessage.
            return GetBalanceSheetGroupID(iBranchID, iDivisionID, ref strErrorMessage, false, "");
        }

        private Int32 GetBalanceSheetGroupID(Int32 iBranchID, Int32 iDivisionID, ref String strErrorMessage, bool bThrowErrorMessage, String strAdditionalContext)
        {
            // With multiple balance sheets off, every pair maps to the main group, before any
            // defaults or search.
            if (!_multipleBanaceSheetEnabled)
            {
                return _mainBalanceSheetGroupID;
            }

            // Cache the last assignment (loop extremely tight!)
            if (iBranchID == _lastBranchID && iDivisionID == _lastDivisionID &&
                _lastBalanceSheetGroupID != Basic.IDNull)
            {
                return _lastBalanceSheetGroupID;
            }

            // Defaults are applied after the shortcut, while the stored pair holds defaulted IDs.
            // A call passing IDNull for either ID therefore skips the shortcut and is defaulted
            // and searched again.
            if (iBranchID == Basic.IDNull)
            {
                iBranchID = CoConnection.Instance.GL.Branches.DefaultBranchID;
            }
            if (iDivisionID == Basic.IDNull)
            {
                iDivisionID = CoConnection.Instance.GL.Divisions.MainDivisionID;
            }

            // Find the BalanceSheetGroupID
            CoGLBalanceSheetGroupDetail oBalanceSheetGroupDetail = _Details.Find(
                delegate(CoGLBalanceSheetGroupDetail d)
                {
                    // Find returns the first matching row in load order, so if a pair appears
                    // under two groups, the first one loaded wins.
                    return d.BranchID == iBranchID && d.DivisionID == iDivisionID;
                });

            if (oBalanceSheetGroupDetail == null)
            {
                // The message names whichever of branch and division the application shows; with
                // neither shown, it reports that the main group cannot be found.
                bool bBranchesOn = CoConnection.Instance.GL.Branches.get_ShowBranching();
                bool bDivisionsOn = CoConnection.Instance.GL.Divisions.ShowDivisions;
                if (bBranchesOn && bDivisionsOn)
                {
                    strErrorMessage = Strings.MessageStringGet(ME_NAME, "BranchAndDivisionNotOnBalanceSheetGroup");
                    strErrorMessage +=
                        "\r\n" + Strings.StringGet(ME_NAME, "Branch") + " " +
                            CoConnection.Instance.GL.Branches.GetBranch(iBranchID).BranchNumber + " - " +
                            CoConnection.Instance.GL.Branches.GetBranch(iBranchID).BranchName +
                        "\r\n" + Strings.StringGet(ME_NAME, "Division") + " " +
                            CoConnection.Instance.GL.Divisions.GetDivision(iDivisionID).DivisionNumber + " - " +
                            CoConnection.Instance.GL.Divisions.GetDivision(iDivisionID).DivisionName;
                }
                else if (bBranchesOn)
                {
                    strErrorMessage = Strings.MessageStringGet(ME_NAME, "BranchNotOnBalanceSheetGroup");
                    strErrorMessage += "\r\n" + Strings.StringGet(ME_NAME, "Branch") + " " +
                            CoConnection.Instance.GL.Branches.GetBranch(iBranchID).BranchNumber + " - " +
                            CoConnection.Instance.GL.Branches.GetBranch(iBranchID).BranchName;
                }
                else if (bDivisionsOn)
                {
                    strErrorMessage = Strings.MessageStringGet(ME_NAME, "DivisionNotOnBalanceSheetGroup");
                    strErrorMessage +=
                    "\r\n" + Strings.StringGet(ME_NAME, "Division") + " " +
                        CoConnection.Instance.GL.Divisions.GetDivision(iDivisionID).DivisionNumber + " - " +
                        CoConnection.Instance.GL.Divisions.GetDivision(iDivisionID).DivisionName;
                }
                else
                {
                    strErrorMessage = Strings.MessageStringGet(ME_NAME, "UnableToFindMainBalanceSheetGroup");
                }

                // Throwing needs both the flag and a non-empty message. Otherwise IDNull is
                // returned and the last-match fields stay unchanged.
                if (bThrowErrorMessage && strErrorMessage.Length > 0)
                {
                    throw new InformationalException(strErrorMessage);
                }

                return Basic.IDNull;
            }

            // Cache the assignment 
            _lastBranchID = iBranchID;
            _lastDivisionID = iDivisionID;
            _lastBalanceSheetGroupID = oBalanceSheetGroupDetail.BalanceSheetGroupID;

            // A matched row whose group ID is IDNull is still stored and returned, with the
            // message set for callers of the ref overload. Because _lastBalanceSheetGroupID is
            // then IDNull, the shortcut will not answer from it.
            if (_lastBalanceSheetGroupID == Basic.IDNull)
            {
                strErrorMessage = Strings.MessageStringGet(ME_NAME, "UnableToFindMainBalanceSheetGroup");
            }

            return oBalanceSheetGroupDetail.BalanceSheetGroupID;
        }

        /// <summary>
        /// The last match cache is reset, so a combination found before a refresh is looked up
        /// again in the reloaded details.
        /// </summary>
        public void RefreshBalanceSheetGroups()
        {
            _lastBalanceSheetGroupID = Basic.IDNull;
            // A new list replaces the old one because LoadAllBalanceSheetGroupDetails appends.
            // This reload runs whether or not multiple balance sheets are enabled.
            _Details = new List<CoGLBalanceSheetGroupDetail>();
            LoadAllBalanceSheetGroupDetails();
        }

    }
}
