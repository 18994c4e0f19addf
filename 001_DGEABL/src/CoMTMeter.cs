/*
 * Represents one meter, either attached to equipment or defined on a model, and reads and writes
 * it through stored procedures chosen by IsModelMeter and by whether ID is positive. A meter is
 * virtual when MeterFormula is non-empty. The formula is a comma list: the first element is an
 * expression with ? placeholders, and the later elements are meter type IDs that are resolved
 * against the sibling meters in ParentList. The meter type, meter info and most recent reading are
 * loaded on first access and then cached. The deletion checks run a query on each access, except
 * MeterHasHistory, which caches its answer.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using DG.DB;
using DG.Exceptions;
using DG.Resources;
using DG.Utils;

namespace DG.EA.BL
{
    using DG.Environment;
    [ProgId("CoMTMeter_NET.CoMTMeter")]
    public class CoMTMeter : ICoCollectable
    {
        private const string ME_NAME = "CoMTMeter";
        private int _lID;
        private int _lEquipmentID;
        private int _lModelID;
        private int _lMeterTypeID;
        private string _sDescription = string.Empty;
        private int _lMeterDigits;
        private bool _bRequireReading;
        private double _dWarrantyClicks;
        private bool _bDoPMbyClicks;
        private double _dPMIntervalClicks;
        private double _dPMDueClicks;
        private string _sMeterFormula = string.Empty;
        private bool _bIsDefault;
        private bool _bActive;
        private double _dAvgMonthlyVolume3Mo;
        private double _dAvgMonthlyVolume6Mo;
        private double _dAvgMonthlyVolume12Mo;
        private double _dAvgMonthlyVolumeInstall;
        private double _dMfgSuggestedMonthlyVolume;
        private double _dTargetMonthlyVolume;
        /// <summary>
        /// Values below 1 mean there is no recent reading; SetAsCopy sets this to -1.
        /// </summary>
        private int _lMostRecentMeterReadingID;
        private bool _bDeleted;
        private bool _bIsVirtualMeter;
        private bool _bIsModelMeter;
        private bool _bMeterHasHistory;
        private bool _bSequentialMeter;
        private string _sInterfaceName = string.Empty;
        private CoMTMeterInfo _oMeterInfo;
        private CoMTMeterType _oMeterType;
        private CoMTMeterReadingGroups _oMeterReadingGroups;
        private CoMTMeters _oVirtualMeters;
        /// <summary>
        /// The sibling meters of the same equipment or model; the formula and virtual-membership
        /// members look up component meters here by type ID.
        /// </summary>
        private CoMTMeters _oParentList;
        private CoMTMeterReading _oMostRecentMeterReading;
        private bool _bIncludeInMeterRequests;

        /// <summary>
        /// The formula split on commas, including the expression at index 0, built once on the
        /// first call to VirtualMeter.
        /// </summary>
        private CoCollection<DGObject<string>> _oVirtualMeter;
        /// <summary>
        /// Marks that MeterHasHistory has already run its query, so later reads return the cached
        /// _bMeterHasHistory.
        /// </summary>
        private bool _bHasBeenCalled;

        /// <summary>
        /// Built from whatever MeterFormula holds at the first call and reused after that. An empty
        /// formula gives an empty collection. For "?+?,3,5" it gives three entries: "?+?", "3" and
        /// "5".
        /// </summary>
        public CoCollection<DGObject<string>> VirtualMeter()
        {
            string[] sTempArr = null;

            if (_oVirtualMeter == null)
            {
                _oVirtualMeter = new CoCollection<DGObject<string>>();
                if (_sMeterFormula.Length > 0)
                {
                    sTempArr = _sMeterFormula.Split(',');
                    for (int i = 0; i < sTempArr.Length; i++)
                    {
                        _oVirtualMeter.Add(sTempArr[i]);
                    }
                }
            }

            return _oVirtualMeter;
        }

        public bool MeterTypeInFormula(int lMeterTypeID)
        {
            bool bRetVal = false;

            if ((_bIsVirtualMeter == false) || (_sMeterFormula.Length < 1))
            {
                return bRetVal;
            }
            // Starts at 1 so the expression at index 0 is never compared as a type ID.
            for (int i = 1; i < VirtualMeter().Count; i++)
            {
                if (lMeterTypeID == Convert.ToInt32((string)VirtualMeter()[i]))
                {
                    bRetVal = true;
                    break;
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// When oRsIN is given, fields are read from its current row and the caller keeps ownership
        /// of it; otherwise the meter is fetched with MT_Meters_Load and the result set is closed
        /// here. IDs of zero or below return false without a query.
        /// </summary>
        public bool LoadMeter(int lMeterID, Results oRsIN)
        {
            Command oCmd = null;
            Results oRs = null;

            if (lMeterID <= 0)
            {
                return false;
            }

            if (oRsIN != null)
            {
                oRs = oRsIN;
            }
            else
            {
                oCmd = new Command();
                oCmd.SetProcedure("MT_Meters_Load");
                oCmd.AddID("@vi_MeterID", lMeterID);

                // A failed fetch returns false and leaves the fields unchanged.
                if (!(Connection.ExecuteCommandWithRs(oCmd, out oRs)))
                {
                    oRs = null;
                    return false;
                }
                oCmd = null;
            }

            ID = oRs.FieldValueInt("MeterID");
            EquipmentID = oRs.FieldValueInt("EquipmentID");
            MeterTypeID = oRs.FieldValueInt("MeterTypeID");
            Description = oRs.FieldValueString("Description");
            MeterDigits = oRs.FieldValueInt("MeterDigits");
            RequireReading = oRs.FieldValueBool("RequireReading");
            WarrantyClicks = oRs.FieldValueDouble("WarrantyClicks");
            DoPMbyClicks = oRs.FieldValueBool("DoPMbyClicks");
            PMIntervalClicks = oRs.FieldValueDouble("PMIntervalClicks");
            PMDueClicks = oRs.FieldValueDouble("PMDueClicks");
            MeterFormula = oRs.FieldValueString("MeterFormula");

            // The MeterFormula setter already sets this flag; this line sets it again from the
            // loaded formula.
            IsVirtualMeter = (MeterFormula.Length > 0);

            IsDefault = oRs.FieldValueBool("IsDefault");
            InterfaceName = oRs.NZFieldValueString("InterfaceName");
            Active = oRs.FieldValueBool("Active");
            AvgMonthlyVolume3Mo = oRs.FieldValueDouble("AvgMonthlyVolume3Mo");
            AvgMonthlyVolume6Mo = oRs.FieldValueDouble("AvgMonthlyVolume6Mo");
            AvgMonthlyVolume12Mo = oRs.FieldValueDouble("AvgMonthlyVolume12Mo");
            AvgMonthlyVolumeInstall = oRs.FieldValueDouble("AvgMonthlyVolumeInstall");
            MfgSuggestedMonthlyVolume = oRs.FieldValueDouble("MfgSuggestedMonthlyVolume");
            TargetMonthlyVolume = oRs.FieldValueDouble("TargetMonthlyVolume");
            // Only equipment meters load this ID; LoadModelMeter leaves it untouched.
            _lMostRecentMeterReadingID = oRs.NZFieldValueInt("MostRecentMeterReadingID");
            IncludeInMeterRequests = oRs.FieldValueBool("IncludeInMeterRequests");
            _bSequentialMeter = oRs.FieldValueBool("SequentialMeter");

            // Loads the meter type at once instead of waiting for the lazy MeterType getter.
            _oMeterType = new CoMTMeterType();
            _oMeterType.Load(MeterTypeID);

            if (oRsIN == null)
            {
                Connection.CloseResults(oRs);
            }
            oRs = null;
            return true;
        }

        public bool LoadMeter(int lMeterID)
        {
            return LoadMeter(lMeterID, null);
        }

        /// <summary>
        /// Does the same as LoadMeter, but for a model meter through MT_ModelMeters_Load. Setting
        /// ModelID to a positive value marks the object as a model meter. Unlike LoadMeter, an ID
        /// of 0 is still queried, and only negative IDs are rejected.
        /// </summary>
        public bool LoadModelMeter(int lModelMeterID, Results oRsIN)
        {
            Command oCmd = null;
            Results oRs = null;

            if (lModelMeterID < 0)
            {
                return false;
            }

            if (oRsIN != null)
            {
                oRs = oRsIN;
            }
            else
            {
                oCmd = new Command();
                oCmd.SetProcedure("MT_ModelMeters_Load");
                oCmd.AddID("@vi_ModelMeterID", lModelMeterID);

                if (!(Connection.ExecuteCommandWithRs(oCmd, out oRs)))
                {
                    oRs = null;
                    return false;
                }
                oCmd = null;
            }

            ID = oRs.FieldValueInt("ModelMeterID");
            ModelID = oRs.FieldValueInt("ModelID");
            MeterTypeID = oRs.FieldValueInt("MeterTypeID");
            Description = oRs.FieldValueString("Description");
            MeterDigits = oRs.FieldValueInt("MeterDigits");
            RequireReading = oRs.FieldValueBool("RequireReading");
            WarrantyClicks = oRs.FieldValueDouble("WarrantyClicks");
            DoPMbyClicks = oRs.FieldValueBool("DoPMbyClicks");
            PMIntervalClicks = oRs.FieldValueDouble("PMIntervalClicks");
            PMDueClicks = oRs.FieldValueDouble("PMDueClicks");
            MeterFormula = oRs.FieldValueString("MeterFormula");
            IsDefault = oRs.FieldValueBool("IsDefault");
            InterfaceName = oRs.NZFieldValueString("InterfaceName");
            Active = oRs.FieldValueBool("Active");
            AvgMonthlyVolume3Mo = oRs.FieldValueDouble("AvgMonthlyVolume3Mo");
            AvgMonthlyVolume6Mo = oRs.FieldValueDouble("AvgMonthlyVolume6Mo");
            AvgMonthlyVolume12Mo = oRs.FieldValueDouble("AvgMonthlyVolume12Mo");
            AvgMonthlyVolumeInstall = oRs.FieldValueDouble("AvgMonthlyVolumeInstall");
            MfgSuggestedMonthlyVolume = oRs.FieldValueDouble("MfgSuggestedMonthlyVolume");
            TargetMonthlyVolume = oRs.FieldValueDouble("TargetMonthlyVolume");
            IncludeInMeterRequests = oRs.FieldValueBool("IncludeInMeterRequests");
            _bSequentialMeter = oRs.FieldValueBool("SequentialMeter");

            _oMeterType = new CoMTMeterType();
            _oMeterType.Load(MeterTypeID);
            if (oRsIN == null)
            {
                Connection.CloseResults(oRs);
            }
            oRs = null;
            return true;
        }

        public bool LoadModelMeter(int lModelMeterID)
        {
            return LoadModelMeter(lModelMeterID, null);
        }

        public int Delete()
        {
            Command oCmd = null;
            string sSQL = string.Empty;

            if (IsModelMeter == false)
            {
                sSQL = "MT_Meters_Delete";
            }
            else
            {
                sSQL = "MT_ModelMeters_Delete";
            }
            oCmd = new Command();
            oCmd.SetProcedure(sSQL);

            switch (sSQL)
            {
                case "MT_ModelMeters_Delete":
                    oCmd.AddBool("@vb_Success", false, Command.ParameterDirection.OUTPUT);
                    oCmd.AddID("@vi_ModelMeterID", ID);
                    break;
                case "MT_Meters_Delete":
                    oCmd.AddBool("@vb_Success", false, Command.ParameterDirection.OUTPUT);
                    oCmd.AddID("@vi_MeterID", ID);
                    break;
            }

            Connection.ExecuteCommand(oCmd);
            oCmd = null;

            return 0;
        }

        /// <summary>
        /// Inserts when ID is zero or below, and updates otherwise. A meter flagged Deleted is
        /// removed from the database if it has an ID; if not, it is skipped. Both deletion paths
        /// return 0. A successful insert or update returns the meter's ID.
        /// </summary>
        public int Save()
        {
            Command oCmd = null;
            bool bAdding = false;
            string strProcName = string.Empty;

            bAdding = (ID <= 0);

            if (Deleted && ID > 0)
            {
                Delete();
                return 0;
            }
            else if (Deleted)
            {
                return 0;
            }

            if (IsModelMeter)
            {
                if (bAdding)
                {
                    strProcName = "MT_ModelMeters_Insert";
                }
                else
                {
                    strProcName = "MT_ModelMeters_Update";
                }
            }
            else
            {
                if (bAdding)
                {
                    strProcName = "MT_Meters_Insert";
                }
                else
                {
                    strProcName = "MT_Meters_Update";
                }
            }

            oCmd = new Command();
            oCmd.SetProcedure(strProcName, 23);

            switch (strProcName)
            {
                case "MT_ModelMeters_Insert":
                    // The output ID is added first so that ParameterInt(0) below can read the new
                    // ID back; adding any parameter ahead of it would change what is read.
                    oCmd.AddID("@vi_ModelMeterID", 0, Command.ParameterDirection.OUTPUT);
                    oCmd.AddID("@vi_ModelID", ModelID);
                    break;
                case "MT_ModelMeters_Update":
                    oCmd.AddID("@vi_ModelMeterID", ID);
                    oCmd.AddID("@vi_ModelID", ModelID);
                    break;
                case "MT_Meters_Insert":
                    oCmd.AddID("@vi_MeterID", 0, Command.ParameterDirection.OUTPUT);
                    oCmd.AddID("@vi_EquipmentID", EquipmentID);
                    break;
                case "MT_Meters_Update":
                    oCmd.AddID("@vi_MeterID", ID);
                    oCmd.AddID("@vi_EquipmentID", EquipmentID);
                    break;
            }
            oCmd.AddID("@vi_MeterTypeID", MeterTypeID);
            oCmd.AddString("@vs_Description", Description, 50);
            oCmd.AddInt("@vi_MeterDigits", MeterDigits);
            oCmd.AddBool("@vb_RequireReading", RequireReading);
            oCmd.AddDouble("@vd_WarrantyClicks", WarrantyClicks);
            oCmd.AddBool("@vb_DoPMbyClicks", DoPMbyClicks);
            oCmd.AddDouble("@vd_PMIntervalClicks", PMIntervalClicks);
            oCmd.AddDouble("@vd_PMDueClicks", PMDueClicks);
            oCmd.AddString("@vs_MeterFormula", MeterFormula, 255);
            oCmd.AddBool("@vb_IsDefault", IsDefault);
            oCmd.AddString("@vs_InterfaceName", InterfaceName, 64);
            oCmd.AddBool("@vb_Active", Active);
            oCmd.AddDouble("@vd_AvgMonthlyVolume3Mo", AvgMonthlyVolume3Mo);
            oCmd.AddDouble("@vd_AvgMonthlyVolume6Mo", AvgMonthlyVolume6Mo);
            oCmd.AddDouble("@vd_AvgMonthlyVolume12Mo", AvgMonthlyVolume12Mo);
            oCmd.AddDouble("@vd_AvgMonthlyVolumeInstall", AvgMonthlyVolumeInstall);
            oCmd.AddDouble("@vd_MfgSuggestedMonthlyVolume", MfgSuggestedMonthlyVolume);
            oCmd.AddBool("@vb_IncludeInMeterRequests", IncludeInMeterRequests);

            oCmd.AddDouble("@vd_TargetMonthlyVolume", TargetMonthlyVolume);
            oCmd.AddBool("@vb_SequentialMeter", SequentialMeter);
            // The updater is taken from Common.AppUserName and is limited to 8 characters, as
            // Description is limited to 50 and MeterFormula to 255.
            oCmd.AddString("@vs_UpdatorID", Common.AppUserName, 8);

            Connection.ExecuteCommand(oCmd);

            if (bAdding)
            {
                // Stores the new database ID only for inserts, so a later Save on this object
                // takes the update path.
                ID = oCmd.ParameterInt(0);
            }

            oCmd = null;

            return ID;
        }

        /// <summary>
        /// Fills _oVirtualMeters with one meter for each type ID listed after the expression in
        /// MeterFormula. With no ParentList, it creates unsaved meters that only carry the type and
        /// the same ModelID or EquipmentID. With a ParentList, it uses the sibling of that type and
        /// throws if none exists. int.Parse throws on any non-numeric ID.
        /// </summary>
        private void LoadVirtualMeters()
        {
            string sMeterTypeList = string.Empty;
            string[] sMeterTypeArr = null;
            CoMTMeter oListMeter = null;

            if (MeterFormula == "")
            {
                return;
            }

            if (_oVirtualMeters == null)
            {
                _oVirtualMeters = new CoMTMeters();
            }
            // Index 0 is the expression, so the loop starts at 1.
            sMeterTypeArr = MeterFormula.Split(',');
            string sMeasures = sMeterTypeArr[0];
            for (int i = 1; i < sMeterTypeArr.Length; i++)
            {
                if (_oParentList == null)
                {
                    oListMeter = new CoMTMeter();
                    oListMeter.MeterTypeID = int.Parse(sMeterTypeArr[i]);
                    if (IsModelMeter)
                    {
                        oListMeter.ModelID = ModelID;
                    }
                    else
                    {
                        oListMeter.EquipmentID = EquipmentID;
                    }
                }
                else
                {
                    oListMeter = _oParentList.GetMeterByTypeID(int.Parse(sMeterTypeArr[i]));
                    if (oListMeter == null)
                    {
                        throw new ApplicationException("Meter Type is not on the object.");
                    }
                }
                _oVirtualMeters.Add(oListMeter);
                oListMeter = null;
            }
        }

        /// <summary>
        /// Example: type name "Black", virtual, description "Main" gives "Black * (Main)".
        /// MeterTypeID must be above zero, because MeterType is null otherwise.
        /// </summary>
        public string Name => MeterType.Name
+ (IsVirtualMeter ? " *" : "")
+ (Description.Length > 0 ? " (" + Description + ")" : "");

        public bool SequentialMeter
        {
            get { return _bSequentialMeter; }
            set { _bSequentialMeter = value; }
        }

        public int ID
        {
            get { return _lID; }
            set { _lID = value; }
        }

        /// <summary>
        /// Setting a positive equipment ID on a model meter turns it into an equipment meter. ID
        /// and ModelID are cleared, so the next Save inserts a new equipment meter rather than
        /// updating the model meter. Zero or negative values only store the number.
        /// </summary>
        public int EquipmentID
        {
            get { return _lEquipmentID; }
            set
            {
                if (IsModelMeter && value > 0)
                {
                    ID = 0;
                    ModelID = 0;
                    // Here value is positive, so this always clears the model flag, which ModelID
                    // = 0 has already done.
                    _bIsModelMeter = (value <= 0);
                }
                _lEquipmentID = value;
            }
        }

        public int ModelID
        {
            get { return _lModelID; }
            set
            {
                _lModelID = value;
                // The model flag follows ModelID: any positive ModelID marks a model meter, and
                // zero or below marks an equipment meter.
                _bIsModelMeter = (value > 0);
            }
        }

        public int MeterTypeID
        {
            get { return _lMeterTypeID; }
            // Only a real change drops the cached meter type, so the next MeterType read reloads
            // it for the new ID.
            set
            {
                if (value != _lMeterTypeID)
                {
                    _lMeterTypeID = value;
                    _oMeterType = null;
                }
            }
        }

        public string Description
        {
            get { return _sDescription; }
            set { _sDescription = value; }
        }

        public int MeterDigits
        {
            get { return _lMeterDigits; }
            set { _lMeterDigits = value; }
        }

        public bool RequireReading
        {
            get { return _bRequireReading; }
            set { _bRequireReading = value; }
        }

        public double WarrantyClicks
        {
            get { return _dWarrantyClicks; }
            set { _dWarrantyClicks = value; }
        }

        public bool DoPMbyClicks
        {
            get { return _bDoPMbyClicks; }
            set { _bDoPMbyClicks = value; }
        }

        public double PMIntervalClicks
        {
            get { return _dPMIntervalClicks; }
            set { _dPMIntervalClicks = value; }
        }

        public double PMDueClicks
        {
            get { return _dPMDueClicks; }
            set { _dPMDueClicks = value; }
        }

        public string MeterFormula
        {
            get { return _sMeterFormula; }
            // Keeps IsVirtualMeter in step with the formula; a null value throws here because
            // Length is read.
            set { _sMeterFormula = value; _bIsVirtualMeter = (value.Length > 0); }
        }

        public bool IsDefault
        {
            get { return _bIsDefault; }
            set { _bIsDefault = value; }
        }

        public bool Active
        {
            get { return _bActive; }
            set { _bActive = value; }
        }

        public double AvgMonthlyVolume3Mo
        {
            get { return _dAvgMonthlyVolume3Mo; }
            set { _dAvgMonthlyVolume3Mo = value; }
        }

        public double AvgMonthlyVolume6Mo
        {
            get { return _dAvgMonthlyVolume6Mo; }
            set { _dAvgMonthlyVolume6Mo = value; }
        }

        public double AvgMonthlyVolume12Mo
        {
            get { return _dAvgMonthlyVolume12Mo; }
            set { _dAvgMonthlyVolume12Mo = value; }
        }

        public double AvgMonthlyVolumeInstall
        {
            get { return _dAvgMonthlyVolumeInstall; }
            set { _dAvgMonthlyVolumeInstall = value; }
        }

        public double MfgSuggestedMonthlyVolume
        {
            get { return _dMfgSuggestedMonthlyVolume; }
            set { _dMfgSuggestedMonthlyVolume = value; }
        }

        public double TargetMonthlyVolume
        {
            get { return _dTargetMonthlyVolume; }
            set { _dTargetMonthlyVolume = value; }
        }

        public bool Deleted
        {
            get { return _bDeleted; }
            set { _bDeleted = value; }
        }

        public bool IsVirtualMeter
        {
            get { return _bIsVirtualMeter; }
            set { _bIsVirtualMeter = value; }
        }

        public bool IsModelMeter
        {
            get { return _bIsModelMeter; }
            set { _bIsModelMeter = value; }
        }

        /// <summary>
        /// This is the inverse view of the same flag as IsModelMeter, so setting either one changes
        /// both.
        /// </summary>
        public bool IsEquipmentMeter
        {
            get { return !_bIsModelMeter; }
            set { _bIsModelMeter = !value; }
        }

        public bool IncludeInMeterRequests
        {
            get { return _bIncludeInMeterRequests; }
            set { _bIncludeInMeterRequests = value; }
        }

        /// <summary>
        /// Loads the type on first access; stays null while MeterTypeID is zero or below.
        /// </summary>
        public CoMTMeterType MeterType
        {
            get
            {
                if (_oMeterType == null)
                {
                    if (MeterTypeID > 0)
                    {
                        _oMeterType = new CoMTMeterType();
                        _oMeterType.Load(MeterTypeID);
                    }
                }
                return _oMeterType;
            }
        }

        /// <summary>
        /// Loaded with the ID the meter has at first access and then cached, so a later ID change
        /// does not reload it.
        /// </summary>
        public CoMTMeterInfo MeterInfo
        {
            get
            {
                if (_oMeterInfo == null)
                {
                    _oMeterInfo = new CoMTMeterInfo();
                    _oMeterInfo.Load(_lID);
                }
                return _oMeterInfo;
            }
        }

        public CoMTMeters ParentList
        {
            get { return _oParentList; }
            set { _oParentList = value; }
        }

        public int MostRecentMeterReadingID => _lMostRecentMeterReadingID;
        public string InterfaceName
        {
            get { return _sInterfaceName; }
            set { _sInterfaceName = value; }
        }

        /// <summary>
        /// Returns null while the stored reading ID is below 1. Otherwise it loads the reading
        /// once, loads its reading group, and attaches that group as ParentGroup before caching the
        /// reading.
        /// </summary>
        public CoMTMeterReading MostRecentMeterReading
        {
            get
            {
                CoMTMeterReadingGroup oGroup = null;

                if (_lMostRecentMeterReadingID < 1)
                {
                    return null;
                }

                if (_oMostRecentMeterReading == null)
                {
                    _oMostRecentMeterReading = new CoMTMeterReading();
                    _oMostRecentMeterReading.Load(_lMostRecentMeterReadingID);

                    oGroup = new CoMTMeterReadingGroup();
                    oGroup.Load(_oMostRecentMeterReading.MeterReadingGroupID, null, true, true);
                    _oMostRecentMeterReading.ParentGroup = oGroup;
                    oGroup = null;

                }
                return _oMostRecentMeterReading;
            }
        }

        public string FormulaByName(bool bShowQuotes, bool bAddFx)
        {
            string strErrorMessage = string.Empty;
            return FormulaByName(bShowQuotes, bAddFx, out strErrorMessage);
        }

        /// <summary>
        /// Rewrites the formula with meter type names in place of IDs. Each listed ID fills the
        /// first remaining ? in order. Example: "?+?,3,5" with sibling types 3 "Black" and 5
        /// "Color" gives " "Black" + "Color" ", or " Black + Color " when bShowQuotes is false. The
        /// expression needs at least as many ? as listed IDs, because IndexOf then returns -1 and
        /// Remove throws.
        /// </summary>
        public string FormulaByName(bool bShowQuotes, bool bAddFx, out string strErrorMessage)
        {
            string sStringToReturn = string.Empty;
            string[] sTempArr = null;
            string sTempReturn = string.Empty;
            strErrorMessage = "";

            if (MeterFormula.Length < 1)
            {
                return string.Empty;
            }

            // A non-empty formula can only be resolved against siblings, so calling without a
            // ParentList throws instead of returning a partial result.
            if (ParentList == null)
            {
                throw new AssertionFailedException("Technical error:  ParentList is null, you can't call this method from this context.");
            }

            sTempArr = MeterFormula.Split(',');
            sStringToReturn = sTempArr[0];
            for (int i = 1; i < sTempArr.Length; i++)
            {
                int question = sStringToReturn.IndexOf("?");
                int iTempValue = 0;
                // An ID that does not parse becomes 0, which then goes through the same lookup as
                // any other ID.
                int.TryParse(sTempArr[i].Trim(), out iTempValue);
                DG.EA.BL.CoMTMeter oCompMeter = this.ParentList.GetMeterByTypeID(iTempValue);
                if (oCompMeter != null)
                {
                    sStringToReturn = sStringToReturn.Remove(question, 1).Insert(question, "\"" + oCompMeter.MeterType.Name + "\"");

                }
                else
                {
                    // When no sibling has the type, the error message is set but the ? stays in
                    // place, so the next listed ID fills that same placeholder.
                    strErrorMessage = DG.Resources.Strings.MessageStringGet(ME_NAME, "TheVirtualMeterFormulaIsInvalid");

                }
                oCompMeter = null;
            }

            // Pads the result with spaces and puts spaces around each operator; every -, + , * and
            // / in the text is padded, including any inside substituted names.
            sStringToReturn = " " + sStringToReturn + " ";
            sStringToReturn = sStringToReturn.Replace("+", " + ");
            sStringToReturn = sStringToReturn.Replace("-", " - ");
            sStringToReturn = sStringToReturn.Replace("*", " * ");
            sStringToReturn = sStringToReturn.Replace("/", " / ");
            if (!bShowQuotes)
            {
                sStringToReturn = sStringToReturn.Replace("\"", "");
            }
            if (bAddFx)
            {
                sStringToReturn = " " + Strings.StringGet(ME_NAME, "fx=") + sStringToReturn;
            }
            return sStringToReturn;
        }

        public string FormulaByName(bool bShowQuotes)
        {
            return FormulaByName(bShowQuotes, false);
        }

        public string FormulaByName()
        {
            return FormulaByName(true, false);
        }

        /// <summary>
        /// Returns false with no message for model meters. For equipment meters it collects one
        /// message for each blocker: valid readings, billing, or contract meter groups. The first
        /// message overwrites strMsg and the later ones append. Callers must pass a non-null
        /// string, and any text already in it also makes the result false.
        /// </summary>
        public bool CanBeDeleted(ref string strMsg)
        {
            if (IsModelMeter)
            {
                return false;
            }
            if (MeterHasValidHistory)
            {
                strMsg = Strings.MessageStringGet(ME_NAME, "ThisMeterHasValidMeterReadings");
            }
            if (MeterHasBeenBilled)
            {
                strMsg += Strings.MessageStringGet(ME_NAME, "ThisMeterHasBeenBilled");
            }
            if (MeterIsOnContractMeterGroup)
            {
                strMsg += Strings.MessageStringGet(ME_NAME, "ThisMeterIsOnAtLeastOneContractMeterGroup");
            }

            if (strMsg.Length > 0)
            {
                return false;
            }

            return true;
        }

        public bool MeterHasHistory
        {
            get
            {
                bool bRetVal = false;
                Results oRs = null;
                if (IsModelMeter)
                {
                    return bRetVal;
                }
                // Queries once, only for saved equipment meters. The answer is whether GetResults
                // reports rows for this meter, and it is cached through _bHasBeenCalled for the
                // life of the object.
                if (_bHasBeenCalled == false && _lID > 0 && _bIsModelMeter == false)
                {
                    _bHasBeenCalled = true;
                    _bMeterHasHistory = Connection.GetResults("SELECT 1 FROM MTMeterReadings WHERE MeterID = " + _lID.ToString(), out oRs);
                    Connection.CloseResults(oRs);
                }

                return _bMeterHasHistory;
            }
        }

        public bool MeterHasValidHistory
        {
            get
            {
                if (IsModelMeter)
                {
                    return false;
                }
                // Counts only readings with IsValid = 1, and runs the query on every access.
                if (Connection.GetSingleDBValueInt("COUNT(*)", "MTMeterreadings",
                    "IsValid = 1 AND MeterID = " + _lID.ToString()) == 0)
                {
                    return false;
                }
                return true;
            }
        }

        public bool MeterHasBeenBilled
        {
            get
            {

                if (IsModelMeter)
                {
                    return false;
                }
                string sCond = string.Empty;
                // A billing row counts as billed when any copy count is nonzero or when any begin
                // or end reading field is set.
                sCond = "MeterID = " + _lID.ToString()
                    + " AND ( DifferenceCopies <> 0 "
                    + " OR CountedCopies <> 0 "
                    + " OR CreditCopies <> 0 "
                    + " OR BeginMeterReadingID IS NOT NULL "
                    + " OR EndMeterReadingID IS NOT NULL "
                    + " OR BeginMeterDisplay IS NOT NULL "
                    + " OR EndMeterDisplay IS NOT NULL "
                    + " OR BeginMeterDate IS NOT NULL "
                    + " OR EndMeterDate IS NOT NULL )";
                if (Connection.GetSingleDBValueInt("COUNT(*)", "SCBillingMeters", sCond) == 0)
                {
                    return false;
                }
                return true;
            }
        }

        public bool MeterIsOnContractMeterGroup
        {
            get
            {

                if (IsModelMeter)
                {
                    return false;
                }
                // Uses the NZ variant of the single-value query; only rows that have a
                // ContractMeterGroupID count.
                if (Connection.GetSingleDBValueNZInt("COUNT(*)", "SCContractDetailMeters",
                    "ContractMeterGroupID IS NOT NULL AND MeterID = " + _lID.ToString()) == 0)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// For model meters only: true when any equipment whose item uses this ModelID already has
        /// a meter of this MeterTypeID. Equipment meters always get false.
        /// </summary>
        public bool ModelMeterExistsOnEquip
        {
            get
            {
                Results oRs = null;
                bool bRetVal = false;
                if (IsModelMeter == false)
                {
                    return bRetVal;
                }

                if (Connection.GetResults(
                    "SELECT 1 FROM SCEquipments sc"
                    + " INNER JOIN MTMeters mt ON mt.EquipmentID = sc.EquipmentID"
                    + " INNER JOIN ICItems ic on ic.ItemID = sc.ItemID"
                    + " WHERE ic.ModelID = " + ModelID.ToString()
                    + " AND mt.MeterTypeID = " + MeterTypeID.ToString(),
                                                out oRs))
                {
                    bRetVal = true;
                }

                Connection.CloseResults(oRs);
                return bRetVal;
            }
        }

        /// <summary>
        /// Returns the MeterTypeIDs of non-deleted sibling virtual meters of another type whose
        /// formula lists this meter's type. Example: a sibling of type 7 with formula "?+?,3,4",
        /// read from a type 3 meter, gives {"7"}. With no match, or with no ParentList, the result
        /// is a one-element array holding an empty string. A sibling that lists the type twice
        /// appears twice, because the inner loop does not break.
        /// </summary>
        public string[] IsIncludedInVirtuals
        {
            get
            {

                string[] sVirtualMeterList = null;

                var res = new StringBuilder();
                res.Append(string.Empty);
                res = new StringBuilder("");
                if (_oParentList == null)
                {
                    return new string[] { "" };
                }

                for (int i = 0; i < ParentList.Count; i++)
                {
                    if (ParentList[i].MeterFormula.Length > 0
                        && ParentList[i].MeterTypeID != MeterTypeID)
                    {
                        sVirtualMeterList = ParentList[i].MeterFormula.Split(',');
                        for (int j = 1; j <= sVirtualMeterList.GetUpperBound(0); j++)
                        {
                            // int.Parse throws if any sibling formula holds a non-numeric ID.
                            if (MeterTypeID == int.Parse(sVirtualMeterList[j].Trim())
                                && !ParentList[i].Deleted)
                            {
                                if (res.ToString().Length == 0)
                                {
                                    res.Append(ParentList[i].MeterTypeID.ToString());
                                }
                                else
                                {
                                    res.Append("," + ParentList[i].MeterTypeID.ToString());
                                }
                            }
                        }
                    }
                }

                return res.ToString().Split(',');
            }
        }

        /// <summary>
        /// Scans the same siblings as IsIncludedInVirtuals but returns text: one "\r\n    - Name"
        /// line per matching sibling. The break stops each sibling from being added more than once.
        /// The result is empty when there is no match or no ParentList.
        /// </summary>
        public string IsInVirtual
        {
            get
            {

                string[] sVirtualMeterList = null;

                var res = new StringBuilder();
                res.Append(string.Empty);
                res = new StringBuilder("");
                if (_oParentList == null)
                {
                    return "";
                }

                for (int i = 0; i < ParentList.Count; i++)
                {
                    if (ParentList[i].MeterFormula.Length > 0
                        && ParentList[i].MeterTypeID != MeterTypeID)
                    {
                        sVirtualMeterList = ParentList[i].MeterFormula.Split(',');
                        for (int j = 1; j <= sVirtualMeterList.GetUpperBound(0); j++)
                        {
                            if (MeterTypeID == int.Parse(sVirtualMeterList[j].Trim())
                                && !ParentList[i].Deleted)
                            {
                                res.Append("\r\n    - " + ParentList[i].Name);
                                break;
                            }
                        }
                    }
                }

                return res.ToString();
            }
        }

        /// <summary>
        /// Prepares the object to be saved as a new equipment meter. ID 0 makes Save insert. The
        /// volume averages are cleared, and the reading ID of -1 makes MostRecentMeterReading
        /// return null. EquipmentID 0 does not change the model flag, because the setter only acts
        /// on positive values.
        /// </summary>
        public void SetAsCopy()
        {
            ID = 0;
            EquipmentID = 0;
            AvgMonthlyVolume3Mo = 0.00;
            AvgMonthlyVolume6Mo = 0.00;
            AvgMonthlyVolume12Mo = 0.00;
            AvgMonthlyVolumeInstall = 0.00;
            _lMostRecentMeterReadingID = -1;
        }

        /// <summary>
        /// New meters start active and sequential; every other flag starts false.
        /// </summary>
        public CoMTMeter()
        {
            _bActive = true;
            _bSequentialMeter = true;
        }

        /// <summary>
        /// Drops cached references. Only the most recent reading has Dispose called on it, and the
        /// parent list is released but not disposed.
        /// </summary>
        public void Dispose()
        {
            if (_oMeterInfo != null)
            {
                _oMeterInfo = null;
            }
            if (_oMeterType != null)
            {
                _oMeterType = null;
            }
            if (_oMeterReadingGroups != null)
            {
                _oMeterReadingGroups = null;
            }
            if (_oVirtualMeters != null)
            {
                _oVirtualMeters = null;
            }
            _oParentList = null;
            if (_oMostRecentMeterReading != null)
            {
                _oMostRecentMeterReading.Dispose();
                _oMostRecentMeterReading = null;
            }
        }

        ~CoMTMeter()
        {

        }
    }
}
