/*
 * Holds one process-wide connection object and the business logic around it. CoConnection lazily
 * builds a CoConnectionInstance and runs InitOpen on it. Callers then reach module objects, group
 * and template security, and per-user options through that instance. InitOpen and InitClose reset
 * the lazily created module objects and register or unregister the instance with CoDBUtilities,
 * while _bInit stops InitOpen from rerunning until InitClose. Group reads build a CoGroup from
 * several queries in a fixed order, writes check rights through Core.CheckRights before handing
 * off to CoLists, and user options map onto a key tree under Users plus the application user name.
 */
using System;

namespace DG.EA.BL
{
    using System.Collections.Generic;
    using DG.DB;
    using DG.DB.Utils;
    using DG.Utils;
    using DG.Environment;
    using static DG.DB.Utils.Core;
    using Collections = System.Collections;  // for SortedList

    #region CoConnection
    public static class CoConnection
    {
        /// <summary>
        /// Shared by every caller in the process; it is null until Instance is first read, or after
        /// Instance is set to null.
        /// </summary>
        private static CoConnectionInstance _cocon;

        public static CoConnectionInstance Instance
        {
            get
            {
                // The first read both creates and opens the instance. An instance assigned through
                // the setter is returned as it is, and InitOpen is never called for it here.
                if(_cocon == null)
                {
                    _cocon = new CoConnectionInstance();
                    _cocon.InitOpen();
                }
                return _cocon ;
            }
            set 
            {
                _cocon = value;
            }
        }

        // Instance alone does not poll the DB, so this null check is not strictly necessary; it is kept for callers that still use it
        public static bool InstanceIsNull
        {
            // Reads the field directly, so the check does not create and open an instance as a
            // side effect.
            get { return (_cocon == null); }
        }
    }
    #endregion

    #region CoConnectionInstance
    /// <summary>
    /// Per-session object that hands out module objects, reads and writes security groups and
    /// templates, and stores per-user options. InitOpen registers it through CoDBUtilities.Setcocn
    /// and InitClose clears that registration.
    /// </summary>
    public class CoConnectionInstance
    {
        #region Private Declarations
        private const string ME_NAME = "CoConnection";
        /// <summary>
        /// Separates the levels of a user option key path, both in the subkey strings passed in and
        /// in the paths built below.
        /// </summary>
        private const string KEY_SEP = @"\";
        /// <summary>
        /// Top-level key under which each application user has a key named after
        /// Common.AppUserName.
        /// </summary>
        private const string USER_ROOT = "Users";
        /// <summary>
        /// Set by InitOpen and cleared by InitClose; while it is set, InitOpen returns at once.
        /// </summary>
        private bool _bInit;

        private CoAP _oAP;
        private CoAR _oAR;
        private CoCB _oCB;
        private CoCM _oCM;
        private CoGL _oGL;
        private CoIC _oIC;
        private CoPO _oPO;
        private CoPR _oPR;
        private CoPS _oPS;
        private CoSC _oSC;
        private CoSh _oSH;
        private CoSO _oSO;
        private CoTM _oTM;
        private CoWF _oWF;
        private CoTG _oTG;
        #endregion

        #region properties

        /// <summary>
        /// Every module property follows the same pattern. The getter creates the object when its
        /// field is null, and the setter may swap in another object or null, in which case the next
        /// read creates a new one. InitOpen and InitClose null all of them together.
        /// </summary>
        public CoAP AP
        {
            get
            {
                if (_oAP == null)
                {
                    _oAP = new CoAP();
                }
                return _oAP;
            }

            set
            {
                _oAP = value;
            }
        }

        public CoAR AR
        {
            get
            {
                if (_oAR == null)
                {
                    _oAR = new CoAR();
                }
                return _oAR;
            }

            set
            {
                _oAR = value;
            }
        }

        public CoCB CB
        {
            get
            {
                if (_oCB == null)
                {
                    _oCB = new CoCB();
                }
                return _oCB;
            }

            set
            {
                _oCB = value;
            }
        }

        public CoCM CM
        {
            get
            {
                if (_oCM == null)
                {
                    _oCM = new CoCM();
                }
                return _oCM;
            }

            set
            {
                _oCM = value;
            }
        }

        /// <summary>
        /// GL is the only module object that InitOpen creates eagerly. After InitClose it is null,
        /// but the next read still recreates it.
        /// </summary>
        public CoGL GL
        {
            get
            {
                if (_oGL == null)
                {
                    _oGL = new CoGL();
                }
                return _oGL;
            }

            set
            {
                _oGL = value;
            }
        }

        public CoIC IC
        {
            get
            {
                if (_oIC == null)
                {
                    _oIC = new CoIC();
                }
                return _oIC;
            }
            set
            {
                _oIC = value;
            }
        }

        public CoPO PO
        {
            get
            {
                if (_oPO == null)
                {
                    _oPO = new CoPO();
                }
                return _oPO;
            }

            set
            {
                _oPO = value;
            }
        }

        public CoPR PR
        {
            get
            {
                if (_oPR == null)
                {
                    _oPR = new CoPR();
                }
                return _oPR;
            }

            set
            {
                _oPR = value;
            }
        }

        public CoPS ps
        {
            get
            {
                if (_oPS == null)
                {
                    _oPS = new CoPS();
                }
                return _oPS;
            }

            set
            {
                _oPS = value;
            }
        }

        public CoSC SC
        {
            get
            {
                if (_oSC == null)
                {
                    _oSC = new CoSC();
                }
                return _oSC;
            }

            set
            {
                _oSC = value;
            }
        }

        public CoSh SH
        {
            get
            {
                if (_oSH == null)
                {
                    _oSH = new CoSh();
                }
                return _oSH;
            }

            set
            {
                _oSH = value;
            }
        }

        public CoSO SO
        {
            get
            {
                if (_oSO == null)
                {
                    _oSO = new CoSO();
                }
                return _oSO;
            }

            set
            {
                _oSO = value;
            }
        }

        public CoTM TM
        {
            get
            {
                if (_oTM == null)
                {
                    _oTM = new CoTM();
                }
                return _oTM;
            }

            set
            {
                _oTM = value;
            }
        }

        public CoWF WF
        {
            get
            {
                if (_oWF == null)
                {
                    _oWF = new CoWF();
                }
                return _oWF;
            }

            set
            {
                _oWF = value;
            }
        }

        public CoTG TG
        {
            get
            {
                if (_oTG == null)
                {
                    _oTG = new CoTG();
                }
                return _oTG;
            }

            set
            {
                _oTG = value;
            }
        }

        #endregion

        #region public methods

        ~CoConnectionInstance()
        {
        }

        public ConnectionClass CreateLookUpConnection() { return Connection.GetInstance(); }

        public void CloseConnection()
        {
        }


        public void InitOpen()
        {
            // Repeated calls are ignored until InitClose clears _bInit, so module objects created
            // or assigned after the first open survive later calls.
            if (_bInit)
            {
                return;
            }

            // Clearing temp objects
            _oAP = null;
            _oAR = null;
            _oCB = null;
            _oCM = null;
            _oGL = null;
            _oIC = null;
            _oPO = null;
            _oPR = null;
            _oPS = null;
            _oSC = null;
            _oSH = null;
            _oSO = null;
            _oTM = null;
            _oWF = null;
            _oTG = null;

            // GL is created after the reset above, so it is ready as soon as InitOpen returns.
            _oGL = new CoGL();

            // Registration and the cache clear happen before _bInit is set. If either call throws,
            // _bInit stays false and the next InitOpen runs the whole sequence again.
            CoDBUtilities.Setcocn(this);
            // Settings cached for the company of the last login are read again.
            CoDBUtilities.ClearCache();

            _bInit = true;
        }

        /// <summary>
        /// Undoes InitOpen: it drops every module object, unregisters the instance from
        /// CoDBUtilities and clears _bInit. CoConnection only calls InitOpen on an instance it
        /// creates itself and keeps returning this same object, so reopening this instance takes an
        /// explicit InitOpen call.
        /// </summary>
        public void InitClose()
        {
            // Clearing temp objects
            _oAP = null;
            _oAR = null;
            _oCB = null;
            _oCM = null;
            _oGL = null;
            _oIC = null;
            _oPO = null;
            _oPR = null;
            _oPS = null;
            _oSC = null;
            _oSH = null;
            _oSO = null;
            _oTM = null;
            _oWF = null;
            _oTG = null;

            _oGL = null;

            CoDBUtilities.Setcocn(null);
            _bInit = false;
        }

        /// <summary>
        /// Runs the given SQL text unchanged through Connection.Execute and opens no transaction of
        /// its own.
        /// </summary>
        public void UpdateCreditOverrider(string sql)
        {
            Connection.Execute(sql);
        }

        public CoStrings CreateStrings()
        {
            CoStrings t = new CoStrings();
            return t;
        }

        public CoLongs CreateLongs()
        {
            CoLongs t = new CoLongs();
            return t;
        }

        public CoPermission CreatePermission()
        {
            CoPermission t = new CoPermission();
            return t;
        }

        public CoPermissions CreatePermissions()
        {
            return new CoPermissions();
        }

        public CoGroupTypes CreateGroupTypes()
        {
            return new CoGroupTypes();
        }

        public CoGroupType CreateGroupType()
        {
            CoGroupType t = new CoGroupType();
            return t;
        }

        public CoGroup CreateGroup()
        {
            CoGroup t = new CoGroup();
            // New groups are marked "U", which is the only group type UpdateGroup accepts.
            t.GroupType = "U";
            return t;
        }

        /// <summary>
        /// Builds a CoGroup by running queries in order: the CoGroups row, CoGroupRights into
        /// Permissions, CoUserGroups into Users, FLS-enabled interface objects as DialogRights
        /// keys, and finally each object's field level rights for this group. A missing group
        /// throws ApplicationException before any later query runs. GroupType is set to "U" without
        /// being read from the row.
        /// </summary>
        public CoGroup GetGroup(string strGroupID, string strGroupType)
        {
            Results rs = null;
            CoGroup grp = new CoGroup();
            CoPermission perm = null;

            if (Connection.GetResults("SELECT GroupID, Description, Active " +
                                        "FROM CoGroups " +
                                        "WHERE GroupID = " + Basic.SQLQuotedString(strGroupID),
                                        out rs))
            {
                grp.GroupType = "U";
                grp.Description = rs.FieldValueString("Description");
                grp.Active = rs.FieldValueBool("Active");
            }
            else
            {
                throw new ApplicationException("Group " + Basic.SQLQuotedString(strGroupID) + " does not exist");
            }
            DG.DB.Connection.CloseResults(rs);

            // Standard permissions
            if (Connection.GetResults("SELECT SecuredObjectID, Rights " +
                                        "FROM CoGroupRights " +
                                        "WHERE GroupID = " + Basic.SQLQuotedString(strGroupID),
                                        out rs))
            {
                while (rs.HasMoreRecords())
                {
                    perm = new CoPermission();
                    perm.SecuredObjectID = rs.FieldValueString("SecuredObjectID");
                    perm.Rights = rs.FieldValueInt("Rights");

                    grp.Permissions.Add(perm);

                    rs.MoveNext();
                    perm = null;
                }
            }
            DG.DB.Connection.CloseResults(rs);

            // Users
            if (Connection.GetResults("SELECT UserID " +
                                        "FROM CoUserGroups " +
                                        "WHERE GroupID = " + Basic.SQLQuotedString(strGroupID),
                                        out rs))
            {
                while (rs.HasMoreRecords())
                {
                    // User IDs are trimmed of surrounding spaces before they are added.
                    grp.Users.Add(rs.FieldValueString("UserID").Trim());
                    rs.MoveNext();
                }
            }
            DG.DB.Connection.CloseResults(rs);

            // Interface Objects that support FLS setup.
            if (Connection.GetResults("SELECT InterfaceObjectID " +
                                        "FROM dbo.SHInterfaceObjects " +
                                        "WHERE IsFieldLevelSecurityEnabled = 1", out rs))
            {
                while (rs.HasMoreRecords())
                {
                    // Each FLS-enabled object starts with an empty SortedList that the loop below
                    // fills by field control ID. DialogRights is a Dictionary, so a duplicate
                    // InterfaceObjectID makes Add throw ArgumentException.
                    grp.DialogRights.Add(rs.FieldValueID("InterfaceObjectID"), new Collections.SortedList());
                    rs.MoveNext();
                }
            }
            DG.DB.Connection.CloseResults(rs);

            // For each of those Interface Objects, query the distinct user group field level rights
            Results rsF = null;
            // The loop changes only the SortedList values and never the dictionary, so enumerating
            // Keys stays valid.
            foreach (int lInterfaceObjectID in grp.DialogRights.Keys)
            {
                // UNION ALL combines the group's flags that match this form's modify flags with
                // those that match its view flags. A flag in both sets comes back twice, which the
                // OR below absorbs.
                string strFLSRightsSQL =
                @"SELECT DISTINCT grr.ResourceRightsFlag  -- Modify Rights
                    FROM dbo.CoUserGroupsSecurityResourceRights grr
                    INNER JOIN dbo.CoSecurityResourceRights rr ON rr.ModifyRightsFlag = grr.ResourceRightsFlag
	                    AND rr.FormID = " + lInterfaceObjectID + @"
                    WHERE grr.GroupID = " + Basic.SQLQuotedString(strGroupID) + @"

                    UNION ALL

                    SELECT DISTINCT grr.ResourceRightsFlag -- View Rights
                    FROM dbo.CoUserGroupsSecurityResourceRights grr
                    INNER JOIN dbo.CoSecurityResourceRights rr ON rr.ViewRightsFlag = grr.ResourceRightsFlag
	                    AND rr.FormID = " + lInterfaceObjectID + @"
                    WHERE grr.GroupID = " + Basic.SQLQuotedString(strGroupID);

                Collections.SortedList FLSRights = grp.DialogRights[lInterfaceObjectID];

                if (Connection.GetResults(strFLSRightsSQL, out rsF))
                {
                    while (rsF.HasMoreRecords())
                    {
                        long lFLSRights = rsF.NZFieldValueLong("ResourceRightsFlag");
                        ulong lRightsSoFar = 0;
                        ulong lNewRights = 0;
                        // The low 16 bits of a flag name the field control, and the whole flag is
                        // ORed into that control's entry. For example, flags 0x10005 and then
                        // 0x20005 both map to control 5, whose entry ends at 0x30005.
                        int   lFieldControlID = (int)lFLSRights & 0xFFFF;


                        if (FLSRights.ContainsKey(lFieldControlID))
                        {
                            // Entries are only ever stored as boxed ulong, which this unboxing
                            // cast requires; a value of any other numeric type would throw
                            // InvalidCastException.
                            lRightsSoFar = (ulong)FLSRights[lFieldControlID];
                        }
                        lNewRights = lRightsSoFar | (ulong)lFLSRights;
                        FLSRights[lFieldControlID] = lNewRights;

                        rsF.MoveNext();
                    }
                }
                DG.DB.Connection.CloseResults(rsF);
            }

            return grp;
        }

        public CoGroup GetGroup(string strGroupID)
        {
            return GetGroup(strGroupID, "U");
        }

        /// <summary>
        /// Builds the same per-form, per-field-control map as GetGroup, but from every rights flag
        /// defined for each form rather than the flags granted to a group. Zero flags are filtered
        /// out in SQL. The CoGroup only serves to hold DialogRights, which is returned.
        /// </summary>
        public Dictionary<int, Collections.SortedList> GetGroupDefaultDialogRights()
        {
            Results rs = null;
            CoGroup grp = new CoGroup();
            CoPermission perm = null;

            // Interface Objects that support FLS setup.
            if (Connection.GetResults("SELECT InterfaceObjectID " +
                                        "FROM dbo.SHInterfaceObjects " +
                                        "WHERE IsFieldLevelSecurityEnabled = 1", out rs))
            {
                while (rs.HasMoreRecords())
                {
                    grp.DialogRights.Add(rs.FieldValueID("InterfaceObjectID"), new Collections.SortedList());
                    rs.MoveNext();
                }
            }
            DG.DB.Connection.CloseResults(rs);

            // For each of those Interface Objects, query the distinct FLS rights
            Results rsF = null;
            foreach (int lInterfaceObjectID in grp.DialogRights.Keys)
            {
                string strFLSRightsSQL =
                @"SELECT DISTINCT ResourceRightsFlag = ModifyRightsFlag
                    FROM dbo.CoSecurityResourceRights
                    WHERE FormID = " + lInterfaceObjectID + @"
                        AND ModifyRightsFlag <> 0

                    UNION ALL

                    SELECT DISTINCT ResourceRightsFlag = ViewRightsFlag
                    FROM dbo.CoSecurityResourceRights
                    WHERE FormID = " + lInterfaceObjectID + @"
                        AND ViewRightsFlag <> 0";

                Collections.SortedList FLSRights = grp.DialogRights[lInterfaceObjectID];

                if (Connection.GetResults(strFLSRightsSQL, out rsF))
                {
                    while (rsF.HasMoreRecords())
                    {
                        long lFLSRights = rsF.NZFieldValueLong("ResourceRightsFlag");
                        ulong lRightsSoFar = 0;
                        ulong lNewRights = 0;
                        int   lFieldControlID = (int)lFLSRights & 0xFFFF;

                        if (FLSRights.ContainsKey(lFieldControlID))
                        {
                            lRightsSoFar = (ulong)FLSRights[lFieldControlID];
                        }
                        lNewRights = lRightsSoFar | (ulong)lFLSRights;
                        FLSRights[lFieldControlID] = lNewRights;

                        rsF.MoveNext();
                    }
                }
                DG.DB.Connection.CloseResults(rsF);
            }

            return grp.DialogRights;
        }

        private static string QuoteDatabaseName(string strDBName)
        {
            // Wraps a database name in square brackets and doubles any closing bracket so it stays
            // one identifier; for example, Data]X becomes [Data]]X]. A null name is treated as
            // empty.
            return "[" + (strDBName ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Reads a group from the database named by strDBName, using database..table names. It
        /// follows GetGroup step by step, except that it never queries CoUserGroups, so Users stays
        /// as the new CoGroup created it.
        /// </summary>
        public CoGroup GetForeignGroup(string strGroupID, string strDBName)
        {
            // The name is quoted once here and reused in every query below.
            strDBName = QuoteDatabaseName(strDBName);
            Results rs = null;
            CoGroup grp = new CoGroup();
            CoPermission perm = null;

            if (Connection.GetResults("SELECT GroupID, Description, Active " +
                                        "FROM " + strDBName + "..CoGroups " +
                                        "WHERE GroupID = " + Basic.SQLQuotedString(strGroupID),
                                        out rs))
            {
                grp.GroupType = "U";
                grp.Description = rs.FieldValueString("Description");
                grp.Active = rs.FieldValueBool("Active");
            }
            else
            {
                throw new ApplicationException("Group " + Basic.SQLQuotedString(strGroupID) + " does not exist");
            }
            Connection.CloseResults(rs);

            // Standard permissions
            if (Connection.GetResults("SELECT SecuredObjectID, Rights " +
                                        "FROM " + strDBName + "..CoGroupRights " +
                                        "WHERE GroupID = " + Basic.SQLQuotedString(strGroupID),
                                        out rs))
            {
                while (rs.HasMoreRecords())
                {
                    perm = new CoPermission();
                    perm.SecuredObjectID = rs.FieldValueString("SecuredObjectID");
                    perm.Rights = rs.FieldValueInt("Rights");

                    grp.Permissions.Add(perm);
                    perm = null;

                    rs.MoveNext();
                }
            }
            DG.DB.Connection.CloseResults(rs);

            // Interface Objects that support FLS setup.
            if (Connection.GetResults("SELECT InterfaceObjectID " +
                                        "FROM " + strDBName + "..SHInterfaceObjects " +
                                        "WHERE IsFieldLevelSecurityEnabled = 1", out rs))
            {
                while (rs.HasMoreRecords())
                {
                    grp.DialogRights.Add(rs.FieldValueID("InterfaceObjectID"), new Collections.SortedList());
                    rs.MoveNext();
                }
            }
            DG.DB.Connection.CloseResults(rs);

            // For each of those Interface Objects, query the distinct user group field level rights
            Results rsF = null;
            foreach (int lInterfaceObjectID in grp.DialogRights.Keys)
            {
                string strFLSRightsSQL =
                @"SELECT DISTINCT grr.ResourceRightsFlag  -- Modify Rights
                    FROM " + strDBName + @"..CoUserGroupsSecurityResourceRights grr
                    INNER JOIN " + strDBName + @"..CoSecurityResourceRights rr ON rr.ModifyRightsFlag = grr.ResourceRightsFlag
	                    AND rr.FormID = " + lInterfaceObjectID + @"
                    WHERE grr.GroupID = " + Basic.SQLQuotedString(strGroupID) + @"

                    UNION ALL

                    SELECT DISTINCT grr.ResourceRightsFlag -- View Rights
                    FROM " + strDBName + @"..CoUserGroupsSecurityResourceRights grr
                    INNER JOIN " + strDBName + @"..CoSecurityResourceRights rr ON rr.ViewRightsFlag = grr.ResourceRightsFlag
	                    AND rr.FormID = " + lInterfaceObjectID + @"
                    WHERE grr.GroupID = " + Basic.SQLQuotedString(strGroupID);

                Collections.SortedList FLSRights = grp.DialogRights[lInterfaceObjectID];

                if (Connection.GetResults(strFLSRightsSQL, out rsF))
                {
                    while (rsF.HasMoreRecords())
                    {
                        long lFLSRights = rsF.NZFieldValueLong("ResourceRightsFlag");
                        ulong lRightsSoFar = 0;
                        ulong lNewRights = 0;
                        int   lFieldControlID = (int)lFLSRights & 0xFFFF;

                        if (FLSRights.ContainsKey(lFieldControlID))
                        {
                            lRightsSoFar = (ulong)FLSRights[lFieldControlID];
                        }
                        lNewRights = lRightsSoFar | (ulong)lFLSRights;
                        FLSRights[lFieldControlID] = lNewRights;

                        rsF.MoveNext();
                    }
                }
                DG.DB.Connection.CloseResults(rsF);
            }

            return grp;
        }

        public void InsertGroup(string strGroupID, CoGroup grp, bool bIncludeUserGroups)
        {
            // Rights are checked before CoLists is called to write anything.
            Core.CheckRights("CoGroups", Core.CO_RIGHTS_ENUM.CO_INSERT);

            CoLists.Co_InsertGroup(strGroupID, grp, bIncludeUserGroups);
        }

        // Overload method, with default for bIncludeUserGroups
        public void InsertGroup(string strGroupID, CoGroup grp)
        {
            InsertGroup(strGroupID, grp, true);
        }

        public void UpdateGroup(string strGroupID, CoGroup grp)
        {
            // The sa user may edit the Administrators group without a rights check
            if (!(grp.Description == "Administrators") || !(Common.SqlUserName == "sa"))
            {
                Core.CheckRights("CoGroups", Core.CO_RIGHTS_ENUM.CO_UPDATE);
            }

            if (grp.GroupType != "U")
            {
                throw new DG.Exceptions.InformationalException("Non user-defined groups cannot be edited.");
            }

            CoLists.Co_UpdateGroup(strGroupID, grp);
        }

        public void DeleteGroup(string strGroupID)
        {
            // This test runs before the rights check and is case-sensitive, so only the exact ID
            // Admins is refused here.
            if (strGroupID == "Admins")
            {
                throw new DG.Exceptions.InformationalException(@"Group 'Admins' cannot be deleted.");
            }
            Core.CheckRights("CoGroups", Core.CO_RIGHTS_ENUM.CO_DELETE);

            CoLists.Co_DeleteGroup(strGroupID);
        }

        public CoTemplate CreateTemplate()
        {
            CoTemplate t = new CoTemplate();
            return t;
        }

        /// <summary>
        /// Reads from the CoSystem database rather than the company database. A missing template
        /// throws ApplicationException before its permissions are read.
        /// </summary>
        public CoTemplate GetTemplate(string strTemplateName, bool bUserDefined)
        {
            Results rs = null;
            CoTemplate tmplt = new CoTemplate();
            CoPermission perm = null;

            if (Connection.GetResults("SELECT TemplateName, Description, Active, UserDefined " +
                                        "FROM CoSystem..CoTemplates " +
                                        "WHERE TemplateName = " + Basic.SQLQuotedString(strTemplateName.Trim()),
                                        out rs))
            {
                tmplt.UserDefined = rs.FieldValueBool("UserDefined");
                tmplt.Description = rs.FieldValueString("Description");
                tmplt.Active = rs.FieldValueBool("Active");
            }
            else
            {
                throw new ApplicationException("Template " + Basic.SQLQuotedString(strTemplateName) + " does not exist");
            }
            Connection.CloseResults(rs);

            if (Connection.GetResults("SELECT SecuredObjectID, Rights " +
                                        "FROM CoSystem..CoTemplateRights " +
                                        "WHERE TemplateName = " + Basic.SQLQuotedString(strTemplateName),
                                        out rs))
            {
                while (rs.HasMoreRecords())
                {
                    perm = new CoPermission();
                    perm.SecuredObjectID = rs.FieldValueString("SecuredObjectID");
                    perm.Rights = rs.FieldValueInt("Rights");

                    tmplt.Permissions.Add(perm);
                    perm = null;

                    rs.MoveNext();
                }
            }
            Connection.CloseResults(rs);

            return tmplt;
        }

        public CoTemplate GetTemplate(string strTemplateName)
        {
            return GetTemplate(strTemplateName, true);
        }

        public void InsertTemplate(ref string strTemplate, CoTemplate tmplt)
        {
            // Template writes check rights on the CoGroups object, just as group writes do.
            Core.CheckRights("CoGroups", Core.CO_RIGHTS_ENUM.CO_INSERT);

            CoLists.Co_InsertTemplate(strTemplate, tmplt);
        }

        public void UpdateTemplate(ref string strTemplateName, CoTemplate tmplt)
        {
            Core.CheckRights("CoGroups", Core.CO_RIGHTS_ENUM.CO_UPDATE);

            if (!tmplt.UserDefined)
            {
                throw new DG.Exceptions.InformationalException("Non user-defined templates cannot be edited.");
            }

            CoLists.Co_UpdateTemplate(strTemplateName, tmplt);
        }

        public void DeleteTemplate(string strTemplateName)
        {
            Core.CheckRights("CoGroups", Core.CO_RIGHTS_ENUM.CO_DELETE);

            CoLists.Co_DeleteTemplate(strTemplateName);
        }

        public CoCompany CreateCompany()
        {
            return new CoCompany();
        }

        public void SetUserOption(string strSubKey, string strName, string strValue)
        {
            int lID = 0;
            int lNextID = 0;
            string strTempSubKey = string.Empty;
            string strToken = string.Empty;

            // Locate the UserID for the key
            if (strSubKey.Length > 0)
            {
                strTempSubKey = strSubKey;

                // The walk starts from the ID of this user's key.
                lID = Core.GetRegKeyID(0, USER_ROOT + KEY_SEP + Common.AppUserName);

                while (strTempSubKey.Length > 0)
                {
                    // StrToken returns the next segment and leaves the rest in strTempSubKey; the
                    // loop ends once that remainder is empty.
                    strToken = Utils.Token.StrToken(strTempSubKey, KEY_SEP, ref strTempSubKey);
                    lNextID = Connection.GetSingleDBValueNZInt("KeyID",
                                                                "CoRegKeys",
                                                                "ParentID = " + lID + " AND " +
                                                                "Name = " + Basic.SQLQuotedString(strToken));
 
                    // If we couldn't locate the key creates it
                    if (lNextID == 0)
                    {
                        // A result of 0 is taken to mean there is no key with this name under the
                        // parent. The ID of the inserted key becomes the parent for the next
                        // segment.
                        lNextID = Core.InsertRegKey(lID, strToken);
                    }

                    lID = lNextID;
                }

                // The separator is prefixed only when there is a subkey, so an empty subkey
                // addresses the user's key itself.
                strSubKey = KEY_SEP + strSubKey;
            }

            Core.SetRegValueString(0, USER_ROOT + KEY_SEP + Common.AppUserName + strSubKey, strName, strValue);
        }

        public void DeleteUserOption(string strSubKey, string strName)
        {
            if (strSubKey.Length > 0)
            {
                // Builds the same path as SetUserOption, but no key rows are created here.
                strSubKey = KEY_SEP + strSubKey;
            }

            Core.DeleteRegValue(0, USER_ROOT + KEY_SEP + Common.AppUserName + strSubKey, strName);
        }

        /// <summary>
        /// This function was written for VBA passing because the default values are not retained when passed back to a COM function,
        /// that is, the default value has to be passed in every time.  
        /// </summary>
        public object GetUserOption(string strSubKey, string strName, object vntDefaultValue)
        {
            if (strSubKey.Length > 0)
            {
                strSubKey = KEY_SEP + strSubKey;
            }
            var vntValue = Core.GetRegValue(0, USER_ROOT + KEY_SEP + Common.AppUserName + strSubKey, strName);

            // Only a null registry value falls back to the default; any non-null stored value is
            // returned as it is.
            if (Object.Equals(vntValue, null))
            {
                vntValue = vntDefaultValue;
            }

            return vntValue;
        }

        public object GetUserOption(string strSubKey, string strName)
        {
            // Passes null as the default, so a missing option returns null.
            return GetUserOption(strSubKey, strName, null);
        }


        /// <summary>
        /// Returns the User Registry default warehouse if it is set; otherwise, gets the branch from GLBranches; if it is not set either, returns 0.
        /// </summary>
        /// <param name="lBranchID"></param>
        /// <returns></returns>
        public int GetDefaultWarehouseID(int lBranchID)
        {
            int vntWHID = 0;

            vntWHID = CoDBUtilities.ClientRegistry.DefWarehouseID;

            // Zero and negative values count as unset and fall through to the branch lookup.
            if (vntWHID <= 0)
            {
                vntWHID = GL.Branches.GetDefaultWarehouseID(lBranchID);
            }

            return vntWHID;
        }

        /// <summary>
        /// Returns the User Registry default warehouse if it is set; otherwise, the default warehouse without a branch.
        /// </summary>
        public int GetDefaultWarehouseID()
        {
            return GetDefaultWarehouseID(-1);
        }

        /// <summary>
        /// Returns the RTV warehouse of the branch.
        /// </summary>
        public int GetDefaultRTVWarehouseID(int lBranchID)
        {
            return GL.Branches.GetRTVWarehouseID(lBranchID);
        }

        /// <summary>
        /// Returns the RTV warehouse without a branch.
        /// </summary>
        public int GetDefaultRTVWarehouseID()
        {
            return GetDefaultRTVWarehouseID(Basic.IDNull);
        }
        #endregion

    }
    #endregion

}
