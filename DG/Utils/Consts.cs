using System;

namespace DG.Utils {
    /// <summary>Constants and enums shared by the business classes.</summary>
    public static class Consts {
        /// <summary>The position returned when an item is not in a list.</summary>
        public const int INDEX_INVALID = -1;
        public const int ID_INVALID = -1;

        /// <summary>Display-mode flags of a tracking dialog; CO_COLLECT | CO_UPDATE (3) is the usual mode.</summary>
        public const int CO_COLLECT = 1;
        public const int CO_UPDATE = 2;

        /// <summary>Rights bits, as Core.GetRights returns them.</summary>
        public const int CO_RIGHT_SELECT = 1;
        public const int CO_RIGHT_INSERT = 2;
        public const int CO_RIGHT_UPDATE = 4;

        /// <summary>The ShTrackingGroups row of the system's base entry attributes.</summary>
        public const int CoBASEAttributeGroupEASENTRY = 1;

        /// <summary>The registry key under which the client keeps its settings (ends with a separator).</summary>
        public const string EAUTOMATE_HOME_REGKEY = @"Software\DG\EA\";

        /// <summary>The range of the SQL Server datetime type.</summary>
        public static readonly DateTime SQLSERVER_MIN_DATE = new DateTime(1753, 1, 1);
        public static readonly DateTime SQLSERVER_MAX_DATE = new DateTime(9999, 12, 31, 23, 59, 59, 997);

        /// <summary>True for "(Next)", the text a new document number holds until the next counter value is drawn for it.</summary>
        public static bool IsNextRegCounterKey(string sNumber) =>
            sNumber != null && string.Equals(sNumber.Trim(), "(Next)", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// How a dialog or tracking object is opened. The names of one kind share a value. The
        /// names that records pass to collect their tracking properties (Edit, Modal, eRead, ...)
        /// are CO_OPENADDNEW, the mode in which CoTG loads a record's configuration and values and
        /// saves new ones; CoShTGEntryTypes.Save tells Add (an update) apart from Edit.
        /// </summary>
        public enum DialogOpenMode {
            Invalid = -1,
            CO_OPENADDNEW = 0, CO_ADD_MODE = CO_OPENADDNEW, MODE_ADD = CO_OPENADDNEW,
            CreateNew = CO_OPENADDNEW, DIALOG_OPEN_INSERT = CO_OPENADDNEW,
            Edit = CO_OPENADDNEW, DialogEdit = CO_OPENADDNEW, Modal = CO_OPENADDNEW, TG_FULL_DIALOG_MODE = CO_OPENADDNEW,
            AllowApply = CO_OPENADDNEW, eRead = CO_OPENADDNEW,
            CO_UPDATE = 1, Add = CO_UPDATE, CO_EDIT_MODE = CO_UPDATE, DIALOG_OPEN_UPDATE = CO_UPDATE,
            CO_OPENREADONLY = 2, View = CO_OPENREADONLY, CO_VIEW_MODE = CO_OPENREADONLY,
            CO_CONFIGURE = 3,
            DIALOG_OPEN_COPY = 4,
            DIALOG_OPEN_REVERTASSIGNED = 5,
            CO_DELETE_MODE = 6,
            AssociateRecords = 7,
        }

        /// <summary>A yes/no setting that may not be worked out yet (Old: not worked out).</summary>
        public enum DGTriState { Old }

        /// <summary>
        /// The kind of tracking dialog (display mode); CO_ADD_IN is CO_UPDATE, the mode in which
        /// CoTG creates and saves a tracking configuration.
        /// </summary>
        public enum CeDialogSpecialization { CO_DEFINE = 1, CO_ADD_IN = 2, CO_COLLECT = 3 }

        /// <summary>ShAttributes.ShAttributeDataTypeID.</summary>
        public enum enmControlDataType { etUNKNOWN = 0, CO_NUMERIC = 2, CO_HIDDEN = 6, etReading = 7 }

        /// <summary>ShAttributes.SystemDefinitionID.</summary>
        public enum SystemDefinitions { CoGCTrackingDefTypeUSER = 1, CoGCTrackingDefTypeMETERREADING = 3 }

        /// <summary>MTMeterReadingGroups.MeterSourceID.</summary>
        public enum enmMeterSource { meterSrcIncome = 2 }

        /// <summary>The company's home country (registry Config\CompanyCountry).</summary>
        public enum Countries { HOME_COUNTRY_INVALID = 0, US = 1, CA = 2, UK = 3, IE = 4 }

        /// <summary>How consumption tax is worked out (registry Config\ConsumptionTaxType).</summary>
        public enum TaxConsumptionTypes { TAX_CONSUMPTION_TYPE_INVALID = 0 }

        /// <summary>The modules whose documents a branch lets queue (GLBranches.AllowQueueing).</summary>
        [Flags]
        public enum eDocQModule { }

        /// <summary>How meter-group covered copies are counted (SCContractMeterGroups.CoveredCopiesPer).</summary>
        public enum enmCoveredCopiesPer { }

        /// <summary>The owner of a contract rate schedule (SCContractRateSchedules.RelatedTo).</summary>
        public enum enmContractRelatedTo { rateBaseMeterGroup = 3, rateOvgMeterGroup = 4 }

        public enum ContractCycleTypes {
            ctctBase = 1, BaseCycle = ctctBase,
            ctctOverage = 2, OverageCycle = ctctOverage,
            ctctAccrual = 3, AccrualCycle = ctctAccrual,
            ctctBSABase = 4,
        }

        public enum enumRateSchedulerType {
            stCoSCContract_BaseSchedule = 1,
            stCoSCContract_OvgSchedule = 2,
            stCoSCContract_MGBaseSchedule = 3,
            stCoSCContract_MeterLevelBaseSchedule = 4,
            stCoSCContract_MeterLevelOvgSchedule = 5,
            stCoSCContractDetail_BaseSchedule = 6,
        }

        public enum enumCustomDistributionType {
            CompanyWide = 0, Contract = 1, DealByDeal = 2, OverageMinimum = 3, Billing = 4,
            cdtContractLevel = 5, cdtEquipmentLevel = 6, cdtMeterLevelBase = 7, cdtMeterLevelOverage = 8,
        }

        public enum enumBilling_Q_Modes { eqBilling_Mode_Standard = 0, eqBilling_Mode_Secure = 1, enumBilling_Q_Mode_DateRange = 2 }

        /// <summary>Where attached files are uploaded (registry DBFilesLocation).</summary>
        public enum enumTarget_Upload_Location { DATABASE = 0, NETWORK_LOCATION = 1, LOCATION_FILESYSTEM = NETWORK_LOCATION }

        /// <summary>Where the content of one attached file is stored.</summary>
        public enum enumFile_Content_Storage_Location { UNDEFINED = 0, DB = 1, LOCAL_NETWORK = 2 }

        /// <summary>The state of an attached file in its list (CoShDBFile.State).</summary>
        public static class enumState {
            public const int CLEAN = 0;
            public const int INSERT = 1;
            public const int UPDATE = 2;
            public const int DELETE = 3;
        }

        /// <summary>The level of a file message; a higher level is the more serious.</summary>
        public static class enuMsgMessageLevel {
            public const int MSG_INFO = 1;
            public const int MSG_COMPLETE = 2;
            public const int MSG_ERROR = 3;
        }

        /// <summary>ShSpecialMessages source module; the same values as Globals.SpecialMessageModuleFilter.</summary>
        public enum CO_SH_SPECIAL_MESSAGE_ENUM { shSrcPurchaseOrder = 4 }

        /// <summary>MessageTypeID of a purchase order's messages.</summary>
        public enum CO_SH_MESSAGE_TYPE_ENUM { shPOInternal = 1 }
    }
}
