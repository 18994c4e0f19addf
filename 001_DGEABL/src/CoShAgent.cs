/*
 * Holds one agent row from ShAgents together with the role rows that share its ID: purchaser
 * (APPurchasers), sales rep (ARSalesReps), employee (PREmployees), technician (SCTechnicians) and
 * the agent's TMDevices. Load reads the ShAgents row first and then each role table keyed by the
 * same ID. Save runs inside one transaction: it writes ShAgents first to get the ID, then inserts,
 * updates or deletes each role row according to that role's Active flag. Qualifications,
 * unavailable dates and out cost codes load lazily on first property access, and they are saved
 * only if they were loaded. Custom tracking properties are built on demand through CoTG and are
 * saved after the transaction commits.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;
using DG.Utils.Obsolete.Conversion;
using Newtonsoft.Json.Linq;

namespace DG.EA.BL
{
    using DG.Environment;
    /// <summary>
    /// Exposes the class to COM under this ProgID. The class also implements ITGParent, which is
    /// why it can be set as the Parent of its own tracking entry set in TGProperties and Save.
    /// </summary>
    [ProgId("CoShAgent_NET.CoShAgent")]
    public class CoShAgent: ITGParent
    {
        private const string ME_NAME = "CoShAgent";

        /// <summary>
        /// Primary key of the ShAgents row, and also the key of every role row. It is 0 for an
        /// agent that has not been saved yet. Save uses 0 to choose between the add right and the
        /// modify right, and SaveAgent uses it to choose between INSERT and UPDATE. It is assigned
        /// only after a successful commit.
        /// </summary>
        private int _lngAgentID;

        private string _strAgentNumber = string.Empty;
        private string _strLastName = string.Empty;
        private string _strFirstName = string.Empty;
        private string _strMiddleName = string.Empty;
        private string _strPrefName = string.Empty;
        private string _strPrefFullName = string.Empty;
        /// <summary>
        /// Holds the SSN in whatever form Load produced. SaveAgent requires it to be empty or a
        /// 0x-prefixed hex literal, otherwise it throws.
        /// </summary>
        private string _strSSN = string.Empty;
        private string _strAddress = string.Empty;
        private string _strCity = string.Empty;
        private string _strState = string.Empty;
        private string _strZip = string.Empty;
        private string _strCountry = string.Empty;
        private string _strHomePhone = string.Empty;
        private string _strWorkPhone = string.Empty;
        private string _strEmail = string.Empty;
        private string _strRemarks = string.Empty;
        private bool _blnActive;
        private int _lngBranchID;
        private bool _bShowInAllBranches;
        private bool _bIsManager;
        private int _lManagerID;

        private string _strUserID = string.Empty;
        private int _lNoteID;
        private int _lNoteFlag;

        /// <summary>
        /// Set to true by the PrefFullName, Address, City, State, Zip and Country setters when the
        /// new value differs from the old one. When it is true, an update in SaveAgent also copies
        /// these fields into synced ICWarehouses rows.
        /// </summary>
        private bool _bDirtyAddress;

        /// <summary>
        /// Stays null until TechnicianQualifications is first read. SaveQualificationsForTech does
        /// nothing while it is still null.
        /// </summary>
        private CoCollection<CoSCTechnicianQualification> _oTechnicianQualifications;
        /// <summary>
        /// Stays null until UnavailableDates is first read. SaveAvailability skips it while it is
        /// null, so dates that were never loaded are never rewritten.
        /// </summary>
        private CoCollection<CoSHAgentUnavailableDate> _oUnavailableDates;

        /// <summary>
        /// Stays null until OutCostCodes is first read. Save writes it only when it is loaded and
        /// ActiveSalesRep is true.
        /// </summary>
        private CoSHAgentOutCostCodes _oOutCostCodes;

        /// <summary>
        /// Role flags filled by LoadPurchaser and LoadSalesRep. On Save, false deletes the role row
        /// (or deactivates it if the delete fails), and true inserts or activates it.
        /// </summary>
        public bool ActivePurchaser { get; set; }
        public bool ActiveSalesRep { get; set; }

        /// <summary>
        /// Employee fields that map to PREmployees columns. They are read by LoadEmployee and
        /// written by SaveEmployee only while ActiveEmployee is true.
        /// </summary>
        public bool ActiveEmployee { get; set; }
        public int DeptID { get; set; }
        public currency PayRate { get; set; } = 0;
        public currency BurdenRate { get; set; } = 0;
        public bool Salary { get; set; }
        public bool Fulltime { get; set; }
        public double BillablePercent { get; set; }
        public bool AllowTCExport { get; set; }
        public int PayrollGroupID { get; set; }

        /// <summary>
        /// Technician fields that map to SCTechnicians columns, including the RT-prefixed call
        /// display settings. They are read by LoadTechnician and written by SaveTechnician only
        /// while ActiveTechnician is true.
        /// </summary>
        public bool ActiveTechnician { get; set; }

        public int WarehouseID { get; set; }
        public int BinID { get; set; }
        public int TerritoryID { get; set; }
        public string PagerNumber { get; set; } = string.Empty;
        public int BinDefaultFlag { get; set; }
        public int BackupTechnicianID { get; set; }
        public int ServiceHourCodeID { get; set; }
        public int DeliveryMethodID { get; set; }
        public bool SortCalls { get; set; }
        public int CallsToShow { get; set; }
        public int CallsToEdit { get; set; }
        public bool ShowScheduledSeparately { get; set; }
        /// <summary>
        /// Defaults to true for a new object. LoadTechnician overwrites it only when an
        /// SCTechnicians row exists.
        /// </summary>
        public bool ShowOnHold { get; set; } = true;
        public bool ShowOnlyReleasableOnHold { get; set; }
        public bool HideTechInEInfo { get; set; }

        /// <summary>
        /// Filled by LoadTMDevices during Load. SaveTMDevices deletes every stored device for the
        /// agent and then reinserts this collection, so the collection must hold all the devices,
        /// not only changed ones.
        /// </summary>
        public CoTMDevices Devices { get; set; } = new CoTMDevices();

        /// <summary>
        /// Becomes true once TGProperties or the TrackingConfigID setter has produced a non-null
        /// entry set. Save writes tracking properties only when it is true. The TGProperties getter
        /// also uses it so that it builds the entry set at most once.
        /// </summary>
        private bool _bCreateTGPropertiesCalled;
        /// <summary>
        /// Copied from the first entry set that the TGProperties getter builds. The
        /// TrackingConfigID setter compares against it to decide whether the value group ID is
        /// passed along or -1 is used instead.
        /// </summary>
        private int _lDefaultConfigID;
        private CoShTGEntryTypes _oTGProperties;
        /// <summary>
        /// Loaded from the ShTrackingConfigID column. The TrackingConfigID getter returns it, and
        /// the setter below does not change it.
        /// </summary>
        private int _lShTrackingConfigID;
        public int TrackingValueGroupID { get; set; }
        public int DefaultConfig
        {
            get
            {
                return _lDefaultConfigID;
            }
        }

        #region Properties

        /// <summary>
        /// LinkID, ID and AgentID all return the same _lngAgentID value. TextID returns the agent
        /// number and Description returns the preferred full name.
        /// </summary>
        public int LinkID
        {
            get { return _lngAgentID; }
        }

        /// <summary>
        /// Builds the tracking entry set lazily through CoTG.CreateEntryType, using the current
        /// TrackingValueGroupID and TrackingConfigID and this agent's ID. If the call returns null,
        /// the flag stays false and the next read tries again. Once the flag is set and the entry
        /// set is later cleared (TrackingConfigID = -1), this getter returns null instead of
        /// rebuilding it.
        /// </summary>
        public CoShTGEntryTypes TGProperties
        {
            get
            {
                CoTG oTG = null;

                if (this._oTGProperties == null && !_bCreateTGPropertiesCalled)
                {
                    oTG = new CoTG();
                    _oTGProperties = oTG.CreateEntryType((int)TG_CONSTANTS.CONTAINER_SH, Consts.DialogOpenMode.TG_FULL_DIALOG_MODE, TG_CONSTANTS.GROUP_SH_AGENT, this.TrackingValueGroupID, this.TrackingConfigID, (int)TG_CONSTANTS.ENTITY_AGENT, this._lngAgentID);
                    if (_oTGProperties != null)
                    {
                        _oTGProperties.Parent = this;
                        _bCreateTGPropertiesCalled = true;
                        // Remembers which config the first entry set resolved to. The
                        // TrackingConfigID setter treats this as the default config.
                        _lDefaultConfigID = _oTGProperties.TrackingConfigID;
                    }
                    oTG = null;
                }

                return this._oTGProperties;
            }
        }
        /// <summary>
        /// Rebuilds the tracking entry set for a chosen config. Passing -1 only drops the entry set
        /// and leaves _bCreateTGPropertiesCalled as it was. For example, if the properties had been
        /// built, TrackingConfigID = -1 makes TGProperties return null, and Save then calls
        /// UpdateTrackingConfigLink with Basic.IDNull, which clears the stored values but keeps the
        /// link.
        /// </summary>
        public int TrackingConfigID
        {
            set
            {
                CoTG oTG = null;

                if (value == -1)
                { // -1 is set to cause last config to be cleared
                    _oTGProperties = null;
                    return;
                }

                // For the default config, the entry set is rebuilt only when there is none yet or
                // the existing one belongs to a different config, so values already edited under
                // the default are kept.
                if (value == _lDefaultConfigID)
                {
                    if (_oTGProperties != null)
                    {
                        if (_oTGProperties.TrackingConfigID != _lDefaultConfigID)
                        {
                            oTG = new CoTG();
                            _oTGProperties = oTG.CreateEntryType((int)TG_CONSTANTS.CONTAINER_SH, Consts.DialogOpenMode.TG_FULL_DIALOG_MODE, 
                                TG_CONSTANTS.GROUP_SH_AGENT, this.TrackingValueGroupID, value, (int)TG_CONSTANTS.ENTITY_AGENT, this._lngAgentID);
                            if (_oTGProperties != null)
                            {
                                _oTGProperties.Parent = this;
                            }
                        }
                    }
                    else
                    {
                        oTG = new CoTG();
                        _oTGProperties = oTG.CreateEntryType((int)TG_CONSTANTS.CONTAINER_SH, Consts.DialogOpenMode.TG_FULL_DIALOG_MODE, 
                            TG_CONSTANTS.GROUP_SH_AGENT, this.TrackingValueGroupID, value, (int)TG_CONSTANTS.ENTITY_AGENT, this._lngAgentID);
                        if (_oTGProperties != null)
                        {
                            _oTGProperties.Parent = this;
                        }
                    }
                }
                else
                {
                    // For a non-default config, the value group is passed as -1 rather than
                    // TrackingValueGroupID.
                    oTG = new CoTG();
                   _oTGProperties = oTG.CreateEntryType((int)TG_CONSTANTS.CONTAINER_SH, Consts.DialogOpenMode.TG_FULL_DIALOG_MODE, 
                       TG_CONSTANTS.GROUP_SH_AGENT, -1, value, (int)TG_CONSTANTS.ENTITY_AGENT, this._lngAgentID);
                }
                // Setting the flag only when an entry set exists means a failed build leaves
                // Save's tracking step disabled, unless an earlier build had already set the flag.
                if (_oTGProperties != null)
                {
                    _bCreateTGPropertiesCalled = true;
                }
            }
            get
            {
                return _lShTrackingConfigID;
            }
        }
        /// <summary>
        /// Loads on the first read only. For an unsaved agent (ID 0) the loader still creates an
        /// empty collection, so later reads return that empty collection and do not query again,
        /// even after the agent has been saved.
        /// </summary>
        public CoCollection<CoSCTechnicianQualification> TechnicianQualifications
        {
            get
            {
                if (_oTechnicianQualifications == null)
                    LoadQualificationsForTech(ref _lngAgentID);

                return _oTechnicianQualifications;
            }
        }

        /// <summary>
        /// Loads on the first read, the same way as TechnicianQualifications, with an empty
        /// collection when the ID is 0. Because SaveAgent calls SaveAvailability only on the update
        /// path, dates added before the first save are not written by that save.
        /// </summary>
        public CoCollection<CoSHAgentUnavailableDate> UnavailableDates
        {
            get
            {
                if (_oUnavailableDates == null)
                {
                    LoadUnavailableDates();
                }

                return _oUnavailableDates;
            }
        }

        /// <summary>
        /// Creates and loads the out cost codes for the current ID on the first read. A later
        /// change to the agent ID does not reload them, but SaveOutCostCodes stamps the saved ID
        /// before it writes.
        /// </summary>
        public CoSHAgentOutCostCodes OutCostCodes
        {
            get
            {
                if (_oOutCostCodes == null)
                {
                    _oOutCostCodes = new CoSHAgentOutCostCodes();
                    _oOutCostCodes.Load(ref _lngAgentID);
                }

                return _oOutCostCodes;
            }
        }

        public int ID
        {
            get { return _lngAgentID; }
        }
        public string TextID
        {
            get { return _strAgentNumber; }
        }
        public string Description
        {
            get { return _strPrefFullName; }
        }

        public int AgentID
        {
            get
            {
                return _lngAgentID;
            }
        }

        public string AgentNumber
        {
            get
            {
                return _strAgentNumber;
            }
            set
            {
                _strAgentNumber = value;
            }
        }

        public string LastName
        {
            get
            {
                return _strLastName;
            }
            set
            {
                _strLastName = value;
            }
        }

        public string FirstName
        {
            get
            {
                return _strFirstName;
            }
            set
            {
                _strFirstName = value;
            }
        }

        public string MiddleName
        {
            get
            {
                return _strMiddleName;
            }
            set
            {
                _strMiddleName = value;
            }
        }

        public string PrefName
        {
            get
            {
                return _strPrefName;
            }
            set
            {
                _strPrefName = value;
            }
        }

        /// <summary>
        /// PrefFullName counts as part of the address because SaveAgent copies it to
        /// ICWarehouses.NameExternal together with the address fields.
        /// </summary>
        public string PrefFullName
        {
            get
            {
                return _strPrefFullName;
            }
            set
            {
                if(value != _strPrefFullName)
                {
                    _bDirtyAddress = true;
                }
                _strPrefFullName = value;
            }
        }

        public string SSN
        {
            get
            {
                return _strSSN;
            }
            set
            {
                _strSSN = value;
            }
        }

        public string Address
        {
            get
            {
                return _strAddress;
            }
            set
            {
                if(value != _strAddress)
                {
                    _bDirtyAddress = true;
                }
                _strAddress = value;
            }
        }

        public string City
        {
            get
            {
                return _strCity;
            }
            set
            {
                if(value != _strCity)
                {
                    _bDirtyAddress = true;
                }
                _strCity = value;
            }
        }

        public string State
        {
            get
            {
                return _strState;
            }
            set
            {
                if(value != _strState)
                {
                    _bDirtyAddress = true;
                }
                _strState = value;
            }
        }

        public string Zip
        {
            get
            {
                return _strZip;
            }
            set
            {
                if(value != _strZip)
                {
                    _bDirtyAddress = true;
                }
                _strZip = value;
            }
        }

        public string Country
        {
            get
            {
                return _strCountry;
            }
            set
            {
                if(value != _strCountry)
                {
                    _bDirtyAddress = true;
                }
                _strCountry = value;
            }
        }

        public string HomePhone
        {
            get
            {
                return _strHomePhone;
            }
            set
            {
                _strHomePhone = value;
            }
        }

        public string WorkPhone
        {
            get
            {
                return _strWorkPhone;
            }
            set
            {
                _strWorkPhone = value;
            }
        }

        public string Email
        {
            get
            {
                return _strEmail;
            }
            set
            {
                _strEmail = value;
            }
        }

        public string Remarks
        {
            get
            {
                return _strRemarks;
            }
            set
            {
                _strRemarks = value;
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

        public int BranchID
        {
            get
            {
                return _lngBranchID;
            }
            set
            {
                _lngBranchID = value;
            }
        }

        public bool ShowInAllBranches
        {
            get
            {
                return _bShowInAllBranches;
            }
            set
            {
                _bShowInAllBranches = value;
            }
        }

        public bool IsManager
        {
            get
            {
                return _bIsManager;
            }
            set
            {
                _bIsManager = value;
            }
        }

        public int ManagerID
        {
            get
            {
                return _lManagerID;
            }
            set
            {
                _lManagerID = value;
            }
        }

        public string UserID
        {
            get
            {
                return _strUserID;
            }
            set
            {
                _strUserID = value;
            }
        }

        public int NoteID
        {
            get
            {
                return _lNoteID;
            }
            set
            {
                _lNoteID = value;
            }
        }

        public int NoteFlag
        {
            get
            {
                return _lNoteFlag;
            }
            set
            {
                _lNoteFlag = value;
            }
        }
        #endregion

        /// <summary>
        /// Only clears the tracking entry set. Field values and lazily loaded collections are left
        /// as they are.
        /// </summary>
        public void Clear()
        {
            this.ClearTGProperties();
        }

        /// <summary>
        /// Clears the entry set's contents and drops the reference. Whether TGProperties can
        /// rebuild it afterwards depends on _bCreateTGPropertiesCalled.
        /// </summary>
        public void ClearTGProperties()
        {
            if (_oTGProperties != null)
            {
                _oTGProperties.Clear();
                _oTGProperties = null;
            }
        }

        /// <summary>
        /// Reads the ShAgents row and then each role table keyed by the same ID, and returns true
        /// only when the agent row exists. If the row is missing, the method calls InitNew and
        /// returns false. Role rows that are missing do not cause a false result; each loader falls
        /// back to defaults instead.
        /// </summary>
        public bool Load(int lAgentID)
        {
            bool blnLoaded = false;
            CoProcess oProc = new CoProcess();
            Results rs = null;
            string strSQL = string.Empty;

            // The ID is an int, so the text added to the query can only be digits and an optional
            // minus sign.
            strSQL = "SELECT * FROM ShAgents WHERE AgentID = " + lAgentID.ToString();

            if (Connection.GetResults(strSQL, out rs))
            {
                blnLoaded = true;
                _lngAgentID = rs.FieldValueInt("AgentID");
                _strAgentNumber = ConvertNull.Zns(rs.FieldValueString("AgentNumber"));
                _strLastName = ConvertNull.Zns(rs.FieldValueString("LastName"));
                _strFirstName = ConvertNull.Zns(rs.FieldValueString("FirstName"));
                _strMiddleName = ConvertNull.Zns(rs.FieldValueString("MiddleName"));
                _strPrefName = ConvertNull.Zns(rs.FieldValueString("PrefName"));
                _strPrefFullName = ConvertNull.Zns(rs.FieldValueString("PrefFullName"));
                _strAddress = ConvertNull.Zns(rs.FieldValueString("Address"));
                _strCity = ConvertNull.Zns(rs.FieldValueString("City"));
                _strState = ConvertNull.Zns(rs.FieldValueString("State"));
                _strZip = ConvertNull.Zns(rs.FieldValueString("Zip"));
                _strCountry = ConvertNull.Zns(rs.FieldValueString("Country"));
                _strHomePhone = ConvertNull.Zns(rs.FieldValueString("HomePhone"));
                _strWorkPhone = ConvertNull.Zns(rs.FieldValueString("WorkPhone"));
                _strEmail = ConvertNull.Zns(rs.FieldValueString("Email"));
                _strRemarks = ConvertNull.Zns(rs.FieldValueString("Remarks"));
                _blnActive = rs.FieldValueBool("Active");
                _lngBranchID = rs.NZFieldValueInt("BranchID");
                _bShowInAllBranches = rs.FieldValueBool("ShowInAllBranches");
                _bIsManager = rs.FieldValueBool("IsManager");
                _lManagerID = rs.NZFieldValueInt("ManagerID");
                // NZ-prefixed readers are used for columns that can be null, such as BranchID,
                // ManagerID, UserID and NoteID. UserID is also trimmed.
                _strUserID = rs.NZFieldValueString("UserID").Trim();
                _lNoteID = rs.NZFieldValueInt("NoteID");
                _lNoteFlag = rs.FieldValueInt("NoteFlag");
                ServiceHourCodeID = rs.NZFieldValueInt("ServiceHourCodeID");
                _lShTrackingConfigID = rs.NZFieldValueInt("ShTrackingConfigID");

                // SSCrpType records how the SSN was stored. Type 0 reads the SSN column through
                // CoProcess.process. Type 1 reads the BnSSN binary column as a hex string. Any
                // other value gives an empty SSN. SaveAgent always writes type 1, so after a save,
                // the next Load takes the second case.
                switch (rs.FieldValueForceInt("SSCrpType"))
                {
                    case 0:
                        // Unless this result is an empty string or a 0x hex literal, a later Save
                        // throws in SaveAgent, and the transaction is rolled back.
                        _strSSN = oProc.process(rs.FieldValueString("SSN"));
                        break;
                    case 1:
                        _strSSN = Connection.LoadBinaryToHex("SELECT BnSSN From SHAgents WHERE AgentID = " + lAgentID.ToString());
                        break;
                    default:
                        _strSSN = "";  // SSCrpType is an unknown value
                        break;
                }

                // These loaders query by _lngAgentID, so they must run after the field has been
                // set from the row above.
                LoadPurchaser();
                LoadSalesRep();
                LoadEmployee();
                LoadTechnician();
                LoadTMDevices();
            }
            else
            {
                blnLoaded = false;
                // On a missing row the object is reset to a new agent (ID 0), so a following Save
                // inserts instead of updating.
                InitNew();
            }
            Connection.CloseResults(rs);
            rs = null;
            oProc = null;
            return blnLoaded;
        }

        /// <summary>
        /// Resets the ShAgents fields and three employee flags to their new-agent defaults: active,
        /// salaried and full-time. Other public properties, such as the technician fields,
        /// ActivePurchaser, ActiveSalesRep and Devices, keep whatever values they had.
        /// </summary>
        public void InitNew()
        {
            _lngAgentID = 0;
            _strAgentNumber = "";
            _strLastName = "";
            _strFirstName = "";
            _strMiddleName = "";
            _strPrefName = "";
            _strPrefFullName = "";
            _strSSN = "";
            _strAddress = "";
            _strCity = "";
            _strState = "";
            _strZip = "";
            _strCountry = "";
            _strHomePhone = "";
            _strWorkPhone = "";
            _strEmail = "";
            _strRemarks = "";
            _lngBranchID = 0;
            _bShowInAllBranches = false;
            _blnActive = true;
            _bIsManager = false;
            _lManagerID = 0;
            _strUserID = "";
            _lNoteID = 0;
            _lNoteFlag = 0;
            ActiveEmployee = true;
            Salary = true;
            Fulltime = true;
        }

        /// <summary>
        /// A missing APPurchasers row means the agent is not a purchaser. An existing row supplies
        /// its Active column.
        /// </summary>
        private void LoadPurchaser()
        {
            string sSQL = string.Empty;
            Results rsPurchaser = null;

            sSQL = "SELECT Active FROM APPurchasers WHERE PurchaserID = " + _lngAgentID.ToString();

            if (Connection.GetResults(sSQL, out rsPurchaser))
            {
                this.ActivePurchaser = rsPurchaser.FieldValueBool("Active");
            }
            else
            {
                this.ActivePurchaser = false;
            }
            Connection.CloseResults(rsPurchaser);
        }

        /// <summary>
        /// Works the same way as LoadPurchaser, against ARSalesReps.
        /// </summary>
        private void LoadSalesRep()
        {
            string sSQL = string.Empty;
            Results rsSalesRep = null;

            sSQL = "SELECT Active FROM ARSalesReps WHERE SalesRepID = " + _lngAgentID.ToString();

            if (Connection.GetResults(sSQL, out rsSalesRep))
            {
                this.ActiveSalesRep = rsSalesRep.FieldValueBool("Active");
            }
            else
            {
                this.ActiveSalesRep = false;
            }
            Connection.CloseResults(rsSalesRep);
        }

        /// <summary>
        /// Reads PREmployees through a parameterised SQLString. If there is no row, the employee
        /// fields get defaults that match InitNew's salaried and full-time flags, with
        /// ActiveEmployee false.
        /// </summary>
        private void LoadEmployee()
        {
            Results rsEmployee = null;
            SQLString sSQL = null;

            sSQL = new SQLString();

            sSQL.Append("SELECT * FROM PREmployees WHERE EmployeeID = [@EmployeeID] ");
            sSQL.addInt("@EmployeeID", _lngAgentID);
            if (Connection.ExecuteSQLStringWithRs(sSQL, out rsEmployee))
            {
                this.ActiveEmployee = rsEmployee.FieldValueBool("Active");
                this.DeptID = rsEmployee.NZFieldValueInt("DeptID");
                this.PayRate = rsEmployee.FieldValueCurrency("PayRate");
                this.BurdenRate = rsEmployee.FieldValueCurrency("BurdenRate");
                this.Salary = rsEmployee.FieldValueBool("Salary");
                this.Fulltime = rsEmployee.FieldValueBool("FullTime");
                this.BillablePercent = rsEmployee.FieldValueDouble("BillablePercent");
                this.AllowTCExport = rsEmployee.FieldValueBool("AllowTCExport");
                this.PayrollGroupID = rsEmployee.NZFieldValueInt("PayrollGroupID");
            }
            else
            {
                this.ActiveEmployee = false;
                this.DeptID = 0;
                this.PayRate = 0;
                this.BurdenRate = 0;
                this.Salary = true;
                this.Fulltime = true;
                this.BillablePercent = 0;
                this.AllowTCExport = false;
                this.PayrollGroupID = 0;
            }
            Connection.CloseResults(rsEmployee);
            sSQL = null;
        }

        /// <summary>
        /// Reads SCTechnicians for the same ID. If there is no row, the listed fields are reset and
        /// DeliveryMethodID defaults to 1. SortCalls, CallsToShow, CallsToEdit and the
        /// ShowScheduledSeparately, ShowOnHold and ShowOnlyReleasableOnHold flags are not reset in
        /// that case.
        /// </summary>
        private void LoadTechnician()
        {
            SQLString sSQL = null;
            Results rsTech = null;

            sSQL = new SQLString();

            sSQL.Append("SELECT * FROM SCTechnicians WHERE TechnicianID = [@TechnicianID] ");
            sSQL.addInt("@TechnicianID", _lngAgentID);
            if (Connection.ExecuteSQLStringWithRs(sSQL, out rsTech))
            {
                this.ActiveTechnician = rsTech.FieldValueBool("Active");
                this.WarehouseID = rsTech.FieldValueInt("WarehouseID");
                this.BackupTechnicianID = rsTech.NZFieldValueInt("BackupTechnicianID");
                this.BinID = rsTech.FieldValueInt("BinID");
                this.TerritoryID = rsTech.FieldValueInt("TerritoryID");
                this.PagerNumber = rsTech.FieldValueString("PagerNumber");
                this.BinDefaultFlag = rsTech.FieldValueInt("BinDefaultFlag");
                this.DeliveryMethodID = rsTech.FieldValueInt("DeliveryMethodID");
                this.SortCalls = rsTech.FieldValueBool("RTSortCallsForTech");
                this.CallsToShow = rsTech.FieldValueInt("RTSortedCallsToShow");
                this.CallsToEdit = rsTech.FieldValueInt("RTEditableCalls");
                this.ShowScheduledSeparately = rsTech.FieldValueBool("RTShowScheduledSeparately");
                this.ShowOnHold = rsTech.FieldValueBool("RTShowOnHold");
                this.ShowOnlyReleasableOnHold = rsTech.FieldValueBool("RTShowOnlyReleasableOnHold");
                this.HideTechInEInfo = rsTech.FieldValueBool("HideInEinfo");
            }
            else
            {
                this.ActiveTechnician = false;
                this.WarehouseID = 0;
                this.BackupTechnicianID = 0;
                this.BinID = 0;
                this.TerritoryID = 0;
                this.PagerNumber = "";
                this.BinDefaultFlag = 0;
                this.DeliveryMethodID = 1;
                this.HideTechInEInfo = false;
            }
            Connection.CloseResults(rsTech);
            sSQL = null;
        }

        private bool LoadQualificationsForTech(ref int lTechnicianID)
        {
            SQLString sSQL = null;
            Results rsQuals = null;
            CoSCTechnicianQualification oQual = null;

            sSQL = new SQLString();
            // The collection is created before the ID check, so callers always get a non-null
            // collection, which is empty for an unsaved agent.
            _oTechnicianQualifications = new CoCollection<CoSCTechnicianQualification>();

            if (_lngAgentID == 0) return false;

            sSQL.Append(" SELECT q.QualificationCode, q.Description, tq.* ");
            sSQL.Append(" FROM SCTechnicianQualifications tq ");
            // The join adds the qualification code and description to each technician
            // qualification row before CoSCTechnicianQualification.LoadRS reads it.
            sSQL.Append(" INNER JOIN SCQualificationCodes q ON q.QualificationCOdeID = tq.QualificationCodeID ");
            sSQL.Append(" WHERE tq.TechnicianID = [@TechnicianID] ");
            sSQL.addInt("@TechnicianID", lTechnicianID);

            if (Connection.ExecuteSQLStringWithRs(sSQL, out rsQuals))
            {
                while (rsQuals.HasMoreRecords())
                {
                    oQual = new CoSCTechnicianQualification();
                    oQual.LoadRS(rsQuals);
                    this._oTechnicianQualifications.Add(oQual);
                    oQual = null;
                    rsQuals.MoveNext();
                }
            }
            Connection.CloseResults(rsQuals);
            sSQL = null;

            return true;
        }

        private bool LoadUnavailableDates()
        {
            SQLString sSQL = null;
            Results rs = null;
            CoSHAgentUnavailableDate u = null;

            // As with qualifications, the collection exists even when the method returns early for
            // ID 0.
            _oUnavailableDates = new CoCollection<CoSHAgentUnavailableDate>();

            if (_lngAgentID == 0) return false;

            sSQL = new SQLString();
            // The LEFT JOIN keeps rows that have no backup technician, with BackupTechnician null.
            // The INNER JOIN on PRActivityCodes drops history rows whose activity code has no
            // match.
            sSQL.Append("SELECT h.*, ac.Description [ActivityCodeDescription], a.PrefFullName [BackupTechnician] ");
            sSQL.Append("FROM SHAgentUnavailableHistory h ");
            sSQL.Append("INNER JOIN PRActivityCodes ac on h.ActivityCodeID = ac.ActivityCodeID ");
            sSQL.Append("LEFT JOIN SHAgents a ON a.AgentID = h.BackupTechnicianID ");
            sSQL.Append("Where h.AgentID = [@AgentID]");
            sSQL.addInt("@AgentID", _lngAgentID);

            if (Connection.ExecuteSQLStringWithRs(sSQL, out rs))
            {
                while (rs.HasMoreRecords())
                {
                    u = new CoSHAgentUnavailableDate();
                    u.LoadRS(rs);
                    _oUnavailableDates.Add(u);
                    u = null;
                    rs.MoveNext();
                }
            }
            Connection.CloseResults(rs);

            return true;
        }

        /// <summary>
        /// Appends one CoTMDevice per stored device, with the device type description joined in. It
        /// adds to the existing Devices collection and does not empty it first.
        /// </summary>
        private void LoadTMDevices()
        {
            string strSQL = string.Empty;
            Results rs = null;
            CoTMDevice oDevice = null;

            strSQL = "SELECT d.*, DeviceTypeDescription = dt.Description FROM TMDevices d, TMDeviceTypes dt WHERE d.DeviceTypeID = dt.DeviceTypeID AND AgentID = " + _lngAgentID.ToString();
            if (Connection.GetResults(strSQL, out rs))
            {
                while (rs.HasMoreRecords())
                {
                    oDevice = CreateTMDevice();
                    oDevice.Description = rs.FieldValueString("Description");
                    oDevice.DefaultDevice = rs.FieldValueBool("DefaultDevice");
                    oDevice.Identification = rs.FieldValueString("Identification");
                    oDevice.DeviceTypeID = rs.FieldValueInt("DeviceTypeID");
                    oDevice.DeviceTypeDescription = rs.FieldValueString("DeviceTypeDescription");
                    this.Devices.Add(oDevice);
                    oDevice = null;
                    rs.MoveNext();
                }
            }
            Connection.CloseResults(rs);
        }

        /// <summary>
        /// Requires the add right for a new agent and the modify right for an existing one, then
        /// writes the agent and all role rows in one transaction. Tracking properties are saved
        /// after the commit, so a failure there does not undo the agent save.
        /// </summary>
        public void Save()
        {
            bool blnTransStarted = false;
            int lAgentID = 0;
            CoTG oTG = null;

            // first make sure they are allowed to save to ShAgents, then after saving ShAgents, check rights for
            // the supporting ID cards...this way if they are allowed to save to ShAgents, but not the 
            // supporting cards, we will not reverse their ShAgents save.

            try
            {
                if (_lngAgentID == 0)
                {
                    Core.CheckRights("ShAgents", Core.CO_RIGHTS_ENUM.CO_ADD);
                }
                else
                {
                    Core.CheckRights("ShAgents", Core.CO_RIGHTS_ENUM.CO_MODIFY);
                }

                // BeginTrans and CommitTrans take blnTransStarted by ref. The finally block rolls
                // back only while that flag is still true, so any exception thrown between these
                // calls undoes every write in the transaction.
                Connection.BeginTrans("SH_Agent_Save", ref blnTransStarted);

                // SaveAgent must run first because it returns the ID (a new counter value for a
                // new agent) that every following step keys its rows on.
                lAgentID = this.SaveAgent();
                this.SavePurchaser(lAgentID);
                this.SaveSalesRep(lAgentID);
                this.SaveEmployee(lAgentID);
                this.SaveTechnician(lAgentID);
                this.SaveTMDevices(lAgentID);
                // Out cost codes are written only for an active sales rep. SaveOutCostCodes also
                // does nothing unless OutCostCodes was read at some point.
                if (ActiveSalesRep) this.SaveOutCostCodes(lAgentID);

                Connection.CommitTrans("SH_Agent_Save", ref blnTransStarted);

                // The ID is stored only after the commit. If the save fails, a new agent keeps ID
                // 0, and a retry takes a fresh counter value and inserts again.
                _lngAgentID = lAgentID;

                // Tracking properties are saved only when the S/H registry setting
                // EnableCustomProperties is greater than 0.
                if (Convert.ToDouble(Core.GetRegValue(0, "Config\\S/H", "EnableCustomProperties")) > 0)
                {
                    // The flag is set only once TGProperties or the TrackingConfigID setter has
                    // built an entry set. An agent whose properties were never touched therefore
                    // leaves its stored values alone.
                    if (this._bCreateTGPropertiesCalled)
                    {
                        if (this.TGProperties != null)
                        {
                            // Parent is set again before saving, so the entry set refers to this
                            // agent after a new agent has just received its ID.
                            this.TGProperties.Parent = this;
                            this.TGProperties.Save();
                        }
                        else
                        {
                            // Delete the property values but the link must remain, null tracking configid
                            oTG = new CoTG();
                            oTG.UpdateTrackingConfigLink(Basic.IDNull, lAgentID, (int)TG_CONSTANTS.ENTITY_AGENT);
                            oTG = null;
                        }
                    }
                }
            }
            finally
            {
                if (blnTransStarted)
                {
                    Connection.RollbackTrans("SH_Agent_Save", blnTransStarted);
                }
            }
        }

        /// <summary>
        /// The delete right is checked even for an unsaved agent. The row deletes are then skipped
        /// when the ID is 0 or negative. All six statements go to the database as one batch: the
        /// role tables first, then ShAgents, then TMDevices.
        /// </summary>
        public void Delete()
        {
            string strSQL = string.Empty;

            Core.CheckRights("ShAgents", Core.CO_RIGHTS_ENUM.CO_DELETE);

            if (_lngAgentID > 0)
            {
                strSQL = "DELETE FROM APPurchasers WHERE PurchaserID = " + _lngAgentID.ToString();
                strSQL += " DELETE FROM ARSalesReps WHERE SalesRepID = " + _lngAgentID.ToString();
                strSQL += " DELETE FROM SCTechnicians WHERE TechnicianID = " + _lngAgentID.ToString();
                strSQL += " DELETE FROM PREmployees WHERE EmployeeID = " + _lngAgentID.ToString();
                strSQL += " DELETE FROM ShAgents WHERE AgentID = " + _lngAgentID.ToString();
                strSQL += " DELETE FROM TMDevices WHERE AgentID = " + _lngAgentID.ToString();
                Connection.Execute(strSQL);
            }
        }

        /// <summary>
        /// Builds one SQLStatement for ShAgents and returns the agent ID: a new counter value when
        /// inserting, or the existing ID when updating. On update it also syncs warehouse addresses
        /// and saves unavailable dates. Those steps do not run on insert.
        /// </summary>
        private int SaveAgent()
        {
            int lAgentID = 0;
            CoProcess oproc = new CoProcess();
            SQLStatement stmt = null;

            stmt = new SQLStatement();
            stmt.Reset("ShAgents");
            stmt.addString("AgentNumber", _strAgentNumber);
            stmt.addString("LastName", _strLastName);
            stmt.addString("FirstName", _strFirstName);
            stmt.addString("MiddleName", _strMiddleName);
            stmt.addString("PrefName", _strPrefName);
            stmt.addString("PrefFullName", _strPrefFullName);
            // The SSN column always receives this fixed string. The real value goes to BnSSN.
            stmt.addString("SSN", "XXXXXXXXX");
            // An empty SSN becomes the literal 0x. IsHexLiteral accepts it, since it requires no
            // digits after the prefix.
            string sBnSSN = (_strSSN == "" ? "0x" : _strSSN);
            if (!IsHexLiteral(sBnSSN))
            {
                throw new ArgumentException("SSN must be a hexadecimal binary literal.");
            }
            // addPreparedString places the value into the SQL unquoted. That is why IsHexLiteral
            // must accept it first: for example 0x1A2B passes, while 12-34 is rejected with
            // ArgumentException before anything is written.
            stmt.addPreparedString("BnSSN", sBnSSN);    // _strSSN has hex.  Don't wrap quotes. Set explicitly to '0x'
            stmt.addInt("SSCrpType", 1); // Sets encryption type to binary/hex represenation for new rows.
            stmt.addString("Address", _strAddress);
            stmt.addString("City", _strCity);
            stmt.addString("State", _strState);
            stmt.addString("Zip", _strZip);
            stmt.addString("Country", _strCountry);
            stmt.addString("HomePhone", _strHomePhone);
            stmt.addString("WorkPhone", _strWorkPhone);
            stmt.addString("Email", _strEmail);
            stmt.addString("Remarks", _strRemarks);
            stmt.addBool("Active", _blnActive);
            stmt.addInt("BranchID", _lngBranchID);
            stmt.addBool("ShowInAllBranches", _bShowInAllBranches);
            stmt.addBool("IsManager", _bIsManager);
            stmt.addZNInt("ManagerID", _lManagerID);
            stmt.addZNString("UserID", _strUserID);
            stmt.addZNInt("ServiceHourCodeID", this.ServiceHourCodeID);
            stmt.addZNInt("NoteID", this.NoteID);
            stmt.addString("UpdatorID", Common.AppUserName);
            oproc = null;

            if (_lngAgentID == 0)
            {
                // NoteFlag, AgentID and CreatorID are added only on insert, so an update never
                // changes them.
                lAgentID = Core.GetCounter("ShAgents", "AgentID");
                stmt.addInt("NoteFlag", this.NoteFlag);
                stmt.addInt("AgentID", lAgentID);
                stmt.addString("CreatorID", Common.AppUserName);
                Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Insert, false);
            }
            else
            {
                lAgentID = _lngAgentID;
                stmt.addPreparedString("LastUpdate", "GETDATE()");
                stmt.Where.Append("AgentID = [@AgentID] ");
                stmt.Where.addInt("@AgentID", lAgentID);
                Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Update);

                // Only warehouses linked to this agent that have SyncAddress set and whose sync
                // source is the agent get the new name and address. The same statement object is
                // reused after Reset.
                if (_bDirtyAddress)
                {
                    stmt.Reset("ICWarehouses");
                    stmt.addString("NameExternal", _strPrefFullName);
                    stmt.addString("Address", _strAddress);
                    stmt.addString("City", _strCity);
                    stmt.addString("State", _strState);
                    stmt.addString("Zip", _strZip);
                    stmt.addString("Country", _strCountry);
                    stmt.Where.Append("AgentID = [@AgentID] AND SyncAddress = 1 AND SyncAddressSource = " + ((int)CoSH_Constants.WarehouseAddressSource.Agent).ToString());
                    stmt.Where.addInt("@AgentID", lAgentID);
                    Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Update);
                }

                SaveAvailability(lAgentID);
            }

            stmt = null;
            return lAgentID;
        }

        /// <summary>
        /// Accepts a string made of 0x or 0X followed by zero or more hex digits. Examples: 0x
        /// gives true, 0xAbC gives true (an odd digit count is allowed), 1A gives false, 0xG1 gives
        /// false, and null gives false.
        /// </summary>
        private static bool IsHexLiteral(string sValue)
        {
            if (sValue == null || sValue.Length < 2 || sValue[0] != '0' || (sValue[1] != 'x' && sValue[1] != 'X'))
                return false;

            for (int i = 2; i < sValue.Length; i++)
            {
                if (!Uri.IsHexDigit(sValue[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Stamps every loaded unavailable date with the agent ID before saving it. If
        /// UnavailableDates was never read, nothing is written.
        /// </summary>
        public void SaveAvailability(int lngAgentID)
        {
            if (this._oUnavailableDates != null)
            {
                for (int i=0; i < _oUnavailableDates.Count; i++)
                {
                    _oUnavailableDates[i].AgentID = lngAgentID;
                    _oUnavailableDates[i].Save();
                }
            }
        }

        /// <summary>
        /// Checks for an existing APPurchasers row before acting on the flag. When ActivePurchaser
        /// is false, the row is deleted, or deactivated if the delete throws. When it is true, a
        /// missing row is inserted with Active 1 and empty remarks, and an existing row is updated
        /// through ActivatePurchaser.
        /// </summary>
        private void SavePurchaser(int lngAgentID)
        {
            Results rsAgent = null;
            string sSQL = string.Empty;
            bool bRecordExists = false;

            sSQL = "SELECT * FROM APPurchasers WHERE PurchaserID = " + lngAgentID.ToString();

            if (Connection.GetResults(sSQL, out rsAgent))
            {
                bRecordExists = true;
            }
            Connection.CloseResults(rsAgent);

            if (!this.ActivePurchaser)
            {
                DeletePurchaser(lngAgentID);
                return;
            }

            if (!bRecordExists)
            {
                sSQL = "INSERT INTO APPurchasers (PurchaserID, Remarks, Active, CreatorID, UpdatorID) VALUES (";
                sSQL = sSQL + lngAgentID.ToString() + ",";
                sSQL = sSQL + "''" + ",";
                sSQL = sSQL + "1" + ",";
                sSQL = sSQL + Basic.SQLQuotedString(Common.AppUserName) + ",";
                sSQL = sSQL + Basic.SQLQuotedString(Common.AppUserName) + ")";
                Connection.Execute(sSQL);
            }
            else
            {
                ActivatePurchaser(lngAgentID, true);
            }
        }

        /// <summary>
        /// Works the same way as SavePurchaser, against ARSalesReps keyed by SalesRepID.
        /// </summary>
        private void SaveSalesRep(int lngAgentID)
        {
            Results rsAgent = null;
            string sSQL = string.Empty;
            bool bRecordExists = false;

            sSQL = "SELECT * FROM ARSalesReps WHERE SalesRepID = " + lngAgentID.ToString();

            if (Connection.GetResults(sSQL, out rsAgent))
            {
                bRecordExists = true;
            }
            Connection.CloseResults(rsAgent);

            if (!this.ActiveSalesRep)
            {
                DeleteSalesRep(lngAgentID);
                return;
            }

            if (!bRecordExists)
            {
                sSQL = "INSERT INTO ARSalesReps (SalesRepID, Remarks, Active, CreatorID, UpdatorID) VALUES (";
                sSQL = sSQL + lngAgentID.ToString() + ",";
                sSQL = sSQL + "''" + ",";
                sSQL = sSQL + "1" + ",";
                sSQL = sSQL + Basic.SQLQuotedString(Common.AppUserName) + ",";
                sSQL = sSQL + Basic.SQLQuotedString(Common.AppUserName) + ")";
                Connection.Execute(sSQL);
            }
            else
            {
                ActivateSalesRep(lngAgentID, true);
            }
        }

        /// <summary>
        /// When ActiveEmployee is false, the method tries to delete the PREmployees row. Any
        /// exception from the delete is caught, and the row is marked inactive instead. When it is
        /// true, every employee field is written, with an INSERT that adds the ID, creator and
        /// creation date if no row exists, or an UPDATE otherwise.
        /// </summary>
        private void SaveEmployee(int lngAgentID)
        {
            Results rsEmployee = null;
            bool blnRecordExists = false;
            SQLString sSQL = null;
            SQLStatement stmt = null;

            stmt = new SQLStatement();
            sSQL = new SQLString();

            if (!this.ActiveEmployee)
            {
                try
                {
                    // delete the employee, if we get an error constraint this must get reactivated...
                    stmt.Reset("PREmployees");
                    stmt.Where.Append("EmployeeID = [@EmployeeID] ");
                    stmt.Where.addInt("@EmployeeID", lngAgentID);
                    Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Delete);
                }
                catch
                {
                    // could not delete the employee, so reactivate it...
                    ActivateEmployee(lngAgentID, false);
                }
                return;
            }
            else
            {
                sSQL.Append("SELECT * FROM PREmployees WHERE EmployeeID = [@AgentID] ");
                sSQL.addInt("@AgentID", lngAgentID);

                blnRecordExists = Connection.ExecuteSQLStringWithRs(sSQL, out rsEmployee);

                Connection.CloseResults(rsEmployee);
                stmt.Reset("PREmployees");
                stmt.addZNInt("DeptID", this.DeptID);
                stmt.addCurrency("PayRate", this.PayRate);
                stmt.addCurrency("BurdenRate", this.BurdenRate);
                stmt.addBool("Salary", this.Salary);
                stmt.addBool("FullTime", this.Fulltime);
                stmt.addDouble("BillablePercent", this.BillablePercent);
                stmt.addBool("AllowTCExport", this.AllowTCExport);
                stmt.addString("Remarks", "");
                stmt.addZNInt("PayrollGroupID", this.PayrollGroupID);
                stmt.addBool("Active", this.ActiveEmployee);
                stmt.addString("UpdatorID", Common.AppUserName);
                stmt.addPreparedString("LastUpdate", "GETDATE()");

                if (blnRecordExists == false)
                {
                    stmt.addInt("EmployeeID", lngAgentID);
                    stmt.addString("CreatorID", Common.AppUserName);
                    stmt.addPreparedString("CreateDate", "GETDATE()");
                    Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Insert, false);
                }
                else
                {
                    stmt.Where.Append("EmployeeID = [@EmployeeID] ");
                    stmt.Where.addInt("@EmployeeID", lngAgentID);
                    Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Update);
                }
            }

            stmt = null;
            sSQL = null;
        }

        /// <summary>
        /// Mirrors SaveEmployee for SCTechnicians, with a delete-or-deactivate step when the flag
        /// is false and an insert-or-update when it is true. Qualifications are saved afterwards in
        /// every case, including after a delete.
        /// </summary>
        private void SaveTechnician(int lngAgentID)
        {
            Results rsTechnician = null;
            bool blnRecordExists = false;
            SQLString sSQL = null;
            SQLStatement stmt = null;

            stmt = new SQLStatement();
            sSQL = new SQLString();

            if (!this.ActiveTechnician)
            {
                try
                {
                    // delete the technician, if we get an error constraint this must get reactivated...
                    stmt.Reset("SCTechnicians");
                    stmt.Where.Append("TechnicianID = [@TechnicianID] ");
                    stmt.Where.addInt("@TechnicianID", lngAgentID);
                    Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Delete);
                }
                catch
                {
                    // could not delete the technician, so reactivate it...
                    ActivateTechnician(lngAgentID, false);
                }
            }
            else
            {
                sSQL.Reset();
                sSQL.Append("SELECT * FROM SCTechnicians WHERE TechnicianID = [@AgentID] ");
                sSQL.addInt("@AgentID", lngAgentID);

                blnRecordExists = Connection.ExecuteSQLStringWithRs(sSQL, out rsTechnician);

                Connection.CloseResults(rsTechnician);
                stmt.Reset("SCTechnicians");
                stmt.addInt("WarehouseID", this.WarehouseID);
                stmt.addInt("BinID", this.BinID);
                stmt.addInt("TerritoryID", this.TerritoryID);
                stmt.addString("PagerNumber", this.PagerNumber);
                stmt.addInt("BinDefaultFlag", this.BinDefaultFlag);
                stmt.addZNInt("BackupTechnicianID", this.BackupTechnicianID);
                stmt.addInt("DeliveryMethodID", this.DeliveryMethodID);
                stmt.addBool("Active", this.ActiveTechnician);
                stmt.addString("UpdatorID", Common.AppUserName);
                stmt.addBool("RTSortCallsForTech", this.SortCalls);
                stmt.addInt("RTSortedCallsToShow", this.CallsToShow);
                stmt.addInt("RTEditableCalls", this.CallsToEdit);
                stmt.addBool("RTShowScheduledSeparately", this.ShowScheduledSeparately);
                stmt.addBool("RTShowOnHold", this.ShowOnHold);
                stmt.addBool("RTShowOnlyReleasableOnHold", this.ShowOnlyReleasableOnHold);
                stmt.addBool("HideInEInfo", this.HideTechInEInfo);

                if (blnRecordExists == false)
                {
                    stmt.addInt("TechnicianID", lngAgentID);
                    stmt.addString("Remarks", "");
                    stmt.addString("CreatorID", Common.AppUserName);
                    Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Insert, false);
                }
                else
                {
                    stmt.addPreparedString("LastUpdate", "GETDATE()");
                    stmt.Where.Append("TechnicianID = [@AgentID]");
                    stmt.Where.addInt("@AgentID", lngAgentID);
                    // LastUpdate is set only on update. The insert path leaves that column out.
                    Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Update, false);
                }
            }

            stmt = null;
            sSQL = null;

            SaveQualificationsForTech(ref lngAgentID);
        }

        private void SaveQualificationsForTech(ref int lAgentID)
        {
            // Qualifications that were never loaded are not saved, so stored rows stay untouched.
            if (this._oTechnicianQualifications == null) return;

            for (int i = 0; i < _oTechnicianQualifications.Count; i++)
            {
                _oTechnicianQualifications[i].Save(lAgentID);
            }
        }

        /// <summary>
        /// Replaces the agent's stored devices: it deletes every TMDevices row for the ID, then
        /// inserts one row per entry in Devices. An empty collection therefore leaves the agent
        /// with no devices.
        /// </summary>
        private void SaveTMDevices(int lngAgentID)
        {
            SQLStatement stmt = new SQLStatement();

            stmt.Reset("TMDevices");
            stmt.Where.Append("AgentID = [@AgentID]");
            stmt.Where.addInt("@AgentID", lngAgentID);
            Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Delete);

            for (int iCounter = 0; iCounter < Devices.Count; iCounter++)
            {
                stmt.Reset("TMDevices");
                stmt.addString("Description", this.Devices[iCounter].Description);
                stmt.addBool("DefaultDevice", this.Devices[iCounter].DefaultDevice);
                stmt.addString("Identification", this.Devices[iCounter].Identification);
                stmt.addInt("DeviceTypeID", this.Devices[iCounter].DeviceTypeID);
                stmt.addInt("AgentID", lngAgentID);
                stmt.addZNInt("ContactID", 0);
                stmt.addString("CreatorID", Common.AppUserName);
                stmt.addString("UpdatorID", Common.AppUserName);
                Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Insert, false);
            }
            stmt = null;
        }

        private void SaveOutCostCodes(int lngAgentID)
        {
            if (_oOutCostCodes != null)
            {
                _oOutCostCodes.AgentID = lngAgentID;
                _oOutCostCodes.Save();
            }
        }

        /// <summary>
        /// The catch swallows the delete error. The row is then kept and its Active flag is
        /// cleared.
        /// </summary>
        private void DeletePurchaser(int lngAgentID)
        {
            string sSQL = "DELETE FROM APPurchasers WHERE PurchaserID = " + lngAgentID.ToString();
            try
            {
                Connection.Execute(sSQL);
            }
            catch
            {
                ActivatePurchaser(lngAgentID, false);
            }
        }

        /// <summary>
        /// Active is written as -1 for true and 0 for false. UpdatorID and LastUpdate are stamped
        /// in the same UPDATE.
        /// </summary>
        private void ActivatePurchaser(int lngAgentID, bool blnActive)
        {
            string sSQL = string.Empty;

            sSQL = "UPDATE APPurchasers SET ";
            sSQL = sSQL + " Active = " + (blnActive ? -1 : 0).ToString() + ",";
            sSQL = sSQL + "UpdatorID = " + Basic.SQLQuotedString(Common.AppUserName) + ",";
            sSQL += "LastUpdate = getdate() ";
            sSQL = sSQL + "WHERE PurchaserID = " + lngAgentID.ToString();
            Connection.Execute(sSQL);
        }

        /// <summary>
        /// Works the same way as DeletePurchaser: if the delete fails, the sales rep row is
        /// deactivated instead.
        /// </summary>
        private void DeleteSalesRep(int lngAgentID)
        {
            string sSQL = "DELETE FROM ARSalesReps WHERE SalesRepID = " + lngAgentID.ToString();
            try
            {
                Connection.Execute(sSQL);
            }
            catch
            {
                ActivateSalesRep(lngAgentID, false);
            }
        }

        private void ActivateSalesRep(int lngAgentID, bool blnActive)
        {
            string sSQL = string.Empty;

            sSQL = "UPDATE ARSalesReps SET ";
            sSQL = sSQL + " Active = " + (blnActive ? -1 : 0).ToString() + ",";
            sSQL = sSQL + "UpdatorID = " + Basic.SQLQuotedString(Common.AppUserName) + ",";
            sSQL += "LastUpdate = getdate() ";
            sSQL = sSQL + "WHERE SalesRepID = " + lngAgentID.ToString();
            Connection.Execute(sSQL);
        }

        /// <summary>
        /// Unlike ActivatePurchaser, this builds the UPDATE through SQLStatement.addBool. Only
        /// Active, UpdatorID and LastUpdate change.
        /// </summary>
        private void ActivateTechnician(int lngAgentID, bool blnActive)
        {
            SQLStatement stmt = null;

            stmt = new SQLStatement();
            stmt.Reset("SCTechnicians");
            stmt.addBool("Active", blnActive);
            stmt.addString("UpdatorID", Common.AppUserName);
            stmt.addPreparedString("LastUpdate", "GETDATE()");
            stmt.Where.Append("TechnicianID=[@TechnicianID]");
            stmt.Where.addInt("@TechnicianID", lngAgentID);
            Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Update);
            stmt = null;
        }

        private void ActivateEmployee(int lngAgentID, bool blnActive)
        {
            SQLStatement stmt = null;

            stmt = new SQLStatement();
            stmt.Reset("PREmployees");
            stmt.addBool("Active", blnActive);
            stmt.addString("UpdatorID", Common.AppUserName);
            stmt.addPreparedString("LastUpdate", "GETDATE()");
            stmt.Where.Append("EmployeeID=[@EmployeeID]");
            stmt.Where.addInt("@EmployeeID", lngAgentID);
            Connection.ExecuteStatement(stmt, SQLStatement.StatementType.Update);
            stmt = null;
        }

        public CoTMDevice CreateTMDevice()
        {
            return new CoTMDevice();
        }

        /// <summary>
        /// Runs when the garbage collector finalizes the object. It clears the lazily loaded
        /// collections and the tracking entry set, and drops the references to them.
        /// </summary>
        ~CoShAgent()
        {
            if (this._oTechnicianQualifications != null)
            {
                this._oTechnicianQualifications.Clear();
                this._oTechnicianQualifications = null;
            }

            if (this._oUnavailableDates != null)
            {
                this._oUnavailableDates.Clear();
                this._oUnavailableDates = null;
            }

            if (this._oOutCostCodes != null)
            {
                this._oOutCostCodes.Clear();
                this._oOutCostCodes = null;
            }

            if (this.Devices != null)
            {
                this.Devices = null;
            }

            if (this._oTGProperties != null)
            {
                this._oTGProperties.Clear();
            }
        }

        /// <summary>
        /// Looks up the agent ID for an agent number with a parameterised query. It returns
        /// Basic.IDNull when no row matches. The finally block closes the results on every path,
        /// including when rs is still null.
        /// </summary>
        public static int GetIdForNumber(string sAgentID)
        {
            Results rs = null;
            try
            {
                SQLString sSQL = new SQLString();
                sSQL.Append(" SELECT AgentID ");
                sSQL.Append(" FROM SHAgents ");
                sSQL.Append(" WHERE AgentNumber = [@AgentNumber]");
                sSQL.addString("@AgentNumber", sAgentID);                
             
                if (Connection.ExecuteSQLStringWithRs(sSQL, out rs))
                {
                    return rs.FieldValueID("AgentID");
                }
                else return Basic.IDNull;
            }
            finally
            {
                Connection.CloseResults(rs);
            }
        }
    }
}
