/*
 * Numeric codes that Core's registry, rights and document code pass around: the registry root
 * parent, a data-type code, the module settings keys, rights bits, and IDs held in order, send,
 * file-link and tracking-link columns. REG_SUBKEY_ENUM and CO_RIGHTS_ENUM give one value many
 * names, so a switch or bit test matches whichever alias a caller used.
 */
namespace DG.DB.Utils
{
    public static partial class Core
    {
        /// <summary>Parent ID of the registry's root key (the former HKEY_LOCAL_MACHINE).</summary>
        public static class REG_ROOT
        {
            /// <summary>
            /// The EZ registry helpers, SystemRequiresStrongPassword and EALogin's UserLeaseID
            /// counter all pass this 0 as the parent from which the subkey path is walked.
            /// </summary>
            public const int HKEY_LOCAL_MACHINE = 0;
        }

        public static class REG_CLASS_ENUM
        {
            /// <summary>
            /// Another name for the same parent 0, so code using either reaches the same keys.
            /// </summary>
            public const int HKEY_MACHINE_LOCAL = REG_ROOT.HKEY_LOCAL_MACHINE;
        }

        public enum REG_DATATYPE
        {
            /// <summary>
            /// GetRegValue with iDataType 1 returns any stored value as invariant-culture text, so
            /// a stored int 42 comes back as "42"; any other iDataType returns the value as stored.
            /// </summary>
            REG_SZ = 1
        }

        /// <summary>
        /// The company settings keys under Config, one value per module; the other names are the
        /// callers' names for the same keys. GetRegSubKeyText gives the path.
        /// </summary>
        public enum REG_SUBKEY_ENUM
        {
            /// <summary>
            /// GL starts at 1 and the rest count up, so AP is 2 and SH is 10; GetRegSubKeyText maps
            /// each of these ten to its Config path and throws ArgumentOutOfRangeException for any
            /// other value, such as 0.
            /// </summary>
            GL = 1, AP, AR, CB, PR, IC, PO, SO, SC, SH,

            /// <summary>
            /// An alias has its module's value, so GetRegSubKeyText(REG_SUBKEY_BRANCH) gives
            /// "Config\G/L", the key FilterByBranches reads UseBranches from.
            /// </summary>
            knGL = GL, GLPosting = GL, kRegGlobal = GL, REG_SUBKEY_BRANCH = GL, Reg_UseMultipleBalanceSheets = GL,
            CO_REG_COUNTERS = GL, GainLossGLID = GL,

            APRegKey = AP, APGLID = AP, EAGLSetup = AP, JOURNAL_ENTRIES = AP, REG_SUBKEY_AP_GLOBALS = AP, RegSubKey_UserInfo = AP,

            /// <summary>
            /// Every name on these lines equals AR; none selects a path of its own.
            /// </summary>
            ar_invoices = AR, ARRegKey = AR, SettingsAR = AR, Common = AR, CompanyConnectionSettings = AR, csrlkArApiRootKey = AR,
            RSK_AR = AR, REG_SUBKEY_SALES = AR, COREG_ApplicationDefaults = AR, SalesSettingsDef = AR, CO_SUBKEY_CONSOLIDATEDBILLING = AR,

            CASHBOOK = CB, REG_SUBKEY_CB = CB,

            CommonRegKey = PR, rsPRPaymentNumber = PR,

            /// <summary>
            /// All of these equal IC, so settings read through any of them share Config\I/C.
            /// </summary>
            InventoryRegKey = IC, INV_ADMIN = IC, EAMODULEOPTIONS = IC, AUTO = IC, GENERAL = IC, CUSTOMBUSRULES = IC, INVENTORY = IC,
            SUBKEY_CO = IC, IN_CLIENT = IC, CO_REG_OE_MODULE = IC, CO_REG_SUBKEY_ENUM_IC = IC, TransPrefix = IC, COMPANY_PARAMETERS = IC,
            JOURNAL_NUM_COUNTERS = IC, SYS_ENUM = IC, sksSystemConfiguration = IC,

            REG_SUBKEY_PO = PO, PurchasingRegKey = PO, kwPOQUOTENUM = PO, REG_SUBKEY_PORTV = PO, DOCUMENTS = PO, CO_DATA_ENTRY_COUNTERS = PO,

            so_misc = SO, so_RAMNumber = SO, SalesQtinDef = SO, SalesOrderRegKey = SO, coSOOrderKey = SO, materialShipmentNumbering = SO,
            COUNTERS = SO,

            /// <summary>
            /// AcctProtectSubKey and the rest equal SC and read Config\S/C.
            /// </summary>
            SERVICECALL = SC, ServiceRegKey = SC, Calls = SC, ACCRUAL_PAGE = SC, COMPANY_SEARCH = SC, coSCAccrual = SC, AcctProtectSubKey = SC,
            COMPANY_CONFIG_DIR = SC, REG_SERVER_ONLINE_PATH = SC, REG_SUBKEY_SC = SC, REG_SUBKEY_DISPATCHER = SC, REG_SUBKEY_EA = SC,
            SettingsCustomCalcs = SC, WebSettings = SC, reskECMBILLINGS = SC, COAPP_CO = SC, ROOT_DGI_DG_COSH = SC, MULTITREK = SC,
            PPV_ServiceRegistry = SC, EquipmentBuild = SC, EQUIPMENT_COUNTER_KEY_ENUM = SC, SCEA_ASSETS = SC, System_Core = SC,
            PREFERENCES = SC, ST = SC,

            /// <summary>
            /// All of these equal SH and read Config\S/H.
            /// </summary>
            COMPANY = SH, COREG_BitFlags = SH, Invoice = SH, TrEntrySettingsDef = SH, so_orders = SH, IC_ENUM = SH, REG_SUBKEY_SHARED_ID = SH,
            AP_DEFAULT = SH, BrowserRegKey = SH, SalesRegKey = SH, CO_ConfigCOMPANYCOUNTRY = SH, CO_ConfigCONSUMPTIONTAXTYPE = SH,
            DocumentAttachmentSubKey = SH, TRACKING_GROUPS = SH, MODULEOPTIONS = SH, PPV_Administration = SH, REG_SUBKEY_CONTROL = SH,
            SH_ENUM = SH, Global__Settings__Tech_Preferences = SH, CHANGE_ORDER = SH
        }

        /// <summary>
        /// Rights bits of a secured object (CoGroupRights.Rights, CoUserRights.Rights/Denials); the
        /// other names are the callers' names for the same bits.
        /// </summary>
        public enum CO_RIGHTS_ENUM
        {
            /// <summary>
            /// Each base right is one bit, so rights combine by OR: insert plus update is 2 | 4 =
            /// 6. HasRights ANDs the user's bits with the request and needs every requested bit, so
            /// a user with 6 fails a CO_SELECT (1) check.
            /// </summary>
            CO_SELECT = 1, CO_INSERT = 2, CO_UPDATE = 4, CO_DELETE = 8, CO_VOID = 16, CO_POST = 32,

            /// <summary>
            /// All equal 1, so a check with any of them asks for the select bit.
            /// </summary>
            CO_READ = CO_SELECT, CO_RIGHTS_RETRIEVE = CO_SELECT, READ = CO_SELECT, Read = CO_SELECT, View = CO_SELECT, VIEW = CO_SELECT,
            SEL = CO_SELECT, RO = CO_SELECT, Browse = CO_SELECT, coRgBrowse = CO_SELECT, coRgView = CO_SELECT, cor_READ = CO_SELECT,
            co_read = CO_SELECT, coRightsRead = CO_SELECT, CORIGHTS_ENUM_READ = CO_SELECT, ecoRightsToDoOrView = CO_SELECT,

            /// <summary>
            /// All equal 2; a check with CO_COMMIT or coSave is the same insert check.
            /// </summary>
            CO_ADD = CO_INSERT, CO_CREATE = CO_INSERT, CO_RIGHTS_NEW = CO_INSERT, CO_RIGHTS_INSERT = CO_INSERT, CO_RIGHTS_ADD = CO_INSERT,
            CORIGHTS_ADD = CO_INSERT, CO_A = CO_INSERT, CO_AR_APPS_INSERT = CO_INSERT, CO_COMMIT = CO_INSERT, CO_RIGHTS_REPORT_ADD = CO_INSERT,
            Add = CO_INSERT, ADD = CO_INSERT, AddNew = CO_INSERT, Create = CO_INSERT, CREATE = CO_INSERT, coAdd = CO_INSERT, co_add = CO_INSERT,
            coInsert = CO_INSERT, coRgInsert = CO_INSERT, coRightsAdd = CO_INSERT, coRightsADD = CO_INSERT, coRightsINSERT = CO_INSERT,
            conrAdd = CO_INSERT, cor_CREATE = CO_INSERT, cwCORIGHTS_ADD = CO_INSERT, co_allow_add = CO_INSERT, canAdd = CO_INSERT,
            eAdd = CO_INSERT, RightAdd = CO_INSERT, rightCANCREATE = CO_INSERT, RIGHT_INSERT = CO_INSERT, securityInsert = CO_INSERT,
            OBJ_ADDONLY = CO_INSERT, ad_AddTransactions = CO_INSERT, coSave = CO_INSERT,

            /// <summary>
            /// All equal 4, the update bit.
            /// </summary>
            CO_MODIFY = CO_UPDATE, CO_EDIT = CO_UPDATE, CO_EE = CO_UPDATE, CO_RIGHTS_UPDATE = CO_UPDATE, CO_RIGHTS_EDIT = CO_UPDATE,
            CORIGHTS_UPDATE = CO_UPDATE, cCO_RIGHTS_UPDATE = CO_UPDATE, CO_RIGHT_WRITE = CO_UPDATE, CO_RIGHTS_REPORT = CO_UPDATE,
            CR_WRITE = CO_UPDATE, CR_UPDATE = CO_UPDATE, Update = CO_UPDATE, Edit = CO_UPDATE, EDIT = CO_UPDATE, MODIFY = CO_UPDATE,
            WRITE = CO_UPDATE, coWrite = CO_UPDATE, coModify = CO_UPDATE, coUpdate = CO_UPDATE, co_update = CO_UPDATE, coEdit = CO_UPDATE,
            coChange = CO_UPDATE, coRgUpdate = CO_UPDATE, coRightsUPDATE = CO_UPDATE, coRightsMODIFY = CO_UPDATE, coRightsWRITE = CO_UPDATE,
            coRightsChange = CO_UPDATE, conrModify = CO_UPDATE, cor_UPDATE = CO_UPDATE, cwCORIGHTS_EDIT = CO_UPDATE, co_allow_edit = CO_UPDATE,
            canUpdate = CO_UPDATE, eUpdate = CO_UPDATE, RightEdit = CO_UPDATE, rightCANUPDATE = CO_UPDATE, RIGHT_UPDATE = CO_UPDATE,
            OBJ_UPDATEONLY = CO_UPDATE, ad_ChangeTransactions = CO_UPDATE,

            /// <summary>
            /// All equal 8, the delete bit.
            /// </summary>
            CO_RIGHTS_DELETE = CO_DELETE, CORIGHTS_DELETE = CO_DELETE, CORIGHTS_ENUM_DELETE = CO_DELETE, cCO_RIGHTS_DELETE = CO_DELETE,
            CR_DELETE = CO_DELETE, Delete = CO_DELETE, DELETE = CO_DELETE, DEL = CO_DELETE, du = CO_DELETE, coDelete = CO_DELETE,
            co_delete = CO_DELETE, coRightsDELETE = CO_DELETE, coRightsDelete = CO_DELETE, conrDelete = CO_DELETE, cor_DELETE = CO_DELETE,
            eDelete = CO_DELETE, OBJ_DELETEONLY = CO_DELETE,

            /// <summary>
            /// CO_POST (32) has no other name.
            /// </summary>
            CO_RIGHTS_VOID = CO_VOID
        }

        /// <summary>BaseTypeID of POOrders rows made as purchase orders (RTV orders are 2).</summary>
        public static class BaseTypes
        {
            /// <summary>
            /// Compared with POOrders.BaseTypeID to pick out purchase orders.
            /// </summary>
            public const int btPO = 1;
        }

        /// <summary>BaseTypeID of SOOrders rows.</summary>
        public static class CO_BASE_TYPE_ENUM
        {
            /// <summary>
            /// SO and RMA rows share SOOrders and are told apart by this ID.
            /// </summary>
            public const int SO_BASE_TYPE = 1;
            public const int RMA_BASE_TYPE = 2;
        }

        /// <summary>POOrders.StatusID; a new order gets status 1.</summary>
        public enum PO_ORDER_STATUS_TYPES
        {
            /// <summary>
            /// The canceled status is the one status named here.
            /// </summary>
            OSTCanceled = 2
        }

        /// <summary>SendMethodID; an unset method is saved as 1 (print).</summary>
        public enum CO_SEND_METHODS_ENUM
        {
            smPrint = 1,
            /// <summary>
            /// The other method besides print.
            /// </summary>
            smSend = 2
        }

        /// <summary>SendStatusID; 0 is not sent.</summary>
        public enum CO_SEND_STATUSES_ENUM
        {
            /// <summary>
            /// Marks a document as sent; 0 means not sent.
            /// </summary>
            ssSendComplete = 1
        }

        /// <summary>DBFileLinkTypeID of SHDBFiles (items 6, contracts 7, equipment 8, SO 11, RMA 13).</summary>
        public enum SH_DB_FILE_SOURCES_ENUM
        {
            /// <summary>
            /// Values 10 and 14 fall between the types the summary lists.
            /// </summary>
            shFPOReceipts = 10,
            shFRTV = 14
        }

        public enum FILEPARENTTYPE_ENUM
        {
            /// <summary>
            /// The same number, 6, as the items type that SH_DB_FILE_SOURCES_ENUM lists.
            /// </summary>
            FILEPARENTTYPE_ICITEM = 6
        }

        /// <summary>ShTrackingGroupID of ShTrackingConfigLinks (items 1, equipment 4, PO 13, GL 15).</summary>
        public enum LINK_TYPES_ENUM
        {
            /// <summary>
            /// Vendors are their own tracking group, 12, one below the PO group.
            /// </summary>
            PO_Vendors = 12
        }
    }
}
