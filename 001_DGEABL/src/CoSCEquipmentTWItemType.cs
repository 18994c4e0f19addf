using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;

namespace DG.EA.BL
{
	#region CoSCEquipmentTWItemType

	///<summary>
	///Stepup equipment transaction item type class. This class is used by the CoSCEquipmentTWList class.
	///</summary>
	[ProgId("CoSCEquipmentTWItemType_NET.CoSCEquipmentTWItemType")]
	public class CoSCEquipmentTWItemType : ICoCollectable
	{
		/// <summary>
		/// The ProgId gives COM clients a stable name for this type.
		/// </summary>
		private const string ME_NAME = "CoSCEquipmentTWItemType";

		private int _lItemID = 0;
		private int _lStartIndex = 0;
		private int _lEndIndex = 0;
		// Has part coverage for this item type
		private bool _bPartCoverage = false;
		// Has labor coverage for this item type
		private bool _bLaborCoverage = false;
		// Has part hours usage conditions?
		private bool _bPartUsageCoverage = false;
		// Has labor hours usage conditions?
		private bool _bLaborUsageCoverage = false;
		// Warranty track meter type id
		private int _lWarrantyMeterTypeID = -1;
		// Has the configuration requirements been checked and passed
		private int _iConfigurationRequirements = -1;
		private string _sInvalidConfigurationNotes = string.Empty;
		private bool _bInvalidMeterConfiguration = false;
		/// <summary>
		/// Tri-state like the configuration check above. -1 means not checked yet; the list class
		/// names 1 as passed and 0 as failed.
		/// </summary>
		private int _iHasMeterReading = -1;
		private CoMTMeterReading _oMTMeterReading = null;
		private int[] _arylMeterTypes = null;

		public CoSCEquipmentTWItemType()
		{
			InitializeValues();
		}

		~CoSCEquipmentTWItemType()
		{
		}

		public void Dispose()
		{
			// Only the meter reading reference is released; coverage flags and meter data stay as
			// they were.
			_oMTMeterReading = null;
		}

		public void InitializeValues()
		{
			_lItemID = 0;
			_lStartIndex = 0;
			_lEndIndex = 0;
			_bPartCoverage = false;
			_bLaborCoverage = false;
			_bPartUsageCoverage = false;
			_bLaborUsageCoverage = false;
			_lWarrantyMeterTypeID = -1;
			_iConfigurationRequirements = -1;
			_sInvalidConfigurationNotes = "";
			_bInvalidMeterConfiguration = false;
            _iHasMeterReading = -1;
            _oMTMeterReading = null;
            // The list starts with one slot holding 0, and AddMeterType appends after it, so
            // adding 3 and then 8 gives {0, 3, 8}.
            _arylMeterTypes = new int[1];
		}

		///<summary>This method clears the part and labor coverage also. </summary>
		public void ClearValues()
		{
            // Resets the same fields as InitializeValues except ItemID, StartIndex and EndIndex,
            // so the entry keeps its item and its position in the list.
            _bPartCoverage = false;
            _bLaborCoverage = false;
            _bPartUsageCoverage = false;
            _bLaborUsageCoverage = false;
            _lWarrantyMeterTypeID = -1;
            _iConfigurationRequirements = -1;
            _sInvalidConfigurationNotes = "";
            _bInvalidMeterConfiguration = false;
            _iHasMeterReading = -1;
            _oMTMeterReading = null;
            _arylMeterTypes = new int[1];
		}

		///<summary>Clears all configuration, meter warranty, and warranty extensibilities.
		///The part, labor, part, and labor usage coverage are meter related. Optional warranties
		///on the selected item are not cleared. </summary>
		public void ClearValuesMeterUpdate()
		{
			// Resets only the four coverage flags and HasMeterReading. The meter type ID,
			// configuration result, notes, meter reading and meter type list are kept.
			_bPartCoverage = false;
			_bLaborCoverage = false;
			_bPartUsageCoverage = false;
			_bLaborUsageCoverage = false;
			_iHasMeterReading = -1;
        }

        #region Properties
        public int EndIndex
        {
            get { return _lEndIndex; }
            set { _lEndIndex = value; }
        }

        public int StartIndex
        {
            get { return _lStartIndex; }
            set { _lStartIndex = value; }
        }

        public int ItemID
        {
            get { return _lItemID; }
            set { _lItemID = value; }
        }

        public bool Expired
        {
            // Only part and labor coverage decide expiry; the usage coverage flags are not
            // consulted.
            get	{ return !_bPartCoverage && !_bLaborCoverage; }
        }

        public bool PartCoverage
        {
            get { return _bPartCoverage; }
            // The coverage setters only ever turn a flag on, so assigning false to a flag that is
            // already true leaves it true. This lets AssignValues run once per warranty of an
            // item, so the type is covered if any of its warranties covers it. Only
            // InitializeValues, ClearValues and ClearValuesMeterUpdate turn the flags off.
            set	{ _bPartCoverage = value || _bPartCoverage; }
        }

        public bool LaborCoverage
        {
            get { return _bLaborCoverage; }
            set	{ _bLaborCoverage = value || _bLaborCoverage; }
        }

        public bool PartUsageCoverage
        {
            get { return _bPartUsageCoverage; }
            set	{ _bPartUsageCoverage = value || _bPartUsageCoverage; }
        }

        public bool LaborUsageCoverage
        {
            get { return _bLaborUsageCoverage; }
            set { _bLaborUsageCoverage = value || _bLaborUsageCoverage; }
        }

        public int WarrantyMeterTypeID
        {
            get	{ return _lWarrantyMeterTypeID; }
            set
            {
                // -1 means no meter type has been assigned yet. The first value is kept, and a
                // later different value collapses it to 0, which then stays 0 for any nonzero
                // value. Example: 5 then 5 keeps 5; 5 then 7 gives 0; a further 5 still gives 0.
                if (_lWarrantyMeterTypeID == -1)
                    _lWarrantyMeterTypeID = value;
                else
                    if (_lWarrantyMeterTypeID != value)
                        _lWarrantyMeterTypeID = 0;
            }
        }

        public int ConfigurationRequirements
        {
            get { return _iConfigurationRequirements; }
            set { _iConfigurationRequirements = value; }
        }

        public int HasMeterReading
        {
            get { return _iHasMeterReading; }
            set { _iHasMeterReading = value; }
        }

        public bool InvalidMeterConfiguration
        {
            get	{ return _bInvalidMeterConfiguration; }
            set { _bInvalidMeterConfiguration = value; }
        }

        /// <summary>
        /// This property is set when an explanation for invalid configuration should be
        /// shown to the end user. The property will be blank otherwise.
        /// </summary>
        /// <returns>A string containing a note on an invalid configuration (for specialized warranties).</returns>
        public string InvalidConfigurationNotes
        {
            get { return _sInvalidConfigurationNotes; }
            set { _sInvalidConfigurationNotes = value; }
        }

        /// <summary>
        /// A structure may have more than one meter. If more than one
        /// meter is related to a warranty, then there is no expiring by
        /// one meter type.
        /// </summary>
        /// <returns>True indicates warranty expiration by one meter type.
        /// False indicates warranty expiration by more than one meter.</returns>
        public bool ChildrenExpireByOneMeterType
        {
            // -1 (nothing assigned) also reports true; only the collapsed value 0 reports false.
            get { if (_lWarrantyMeterTypeID == 0) return false; else return true; }
        }

        public CoMTMeterReading MeterReading
        {
            get	{ return _oMTMeterReading; }
            set { _oMTMeterReading = value; }
        }

        public bool WarrantiesExpireByUsage
        {
            get	{ return _bLaborUsageCoverage || _bPartUsageCoverage; }
        }

        /// <summary>
        /// Check to see if this warranty uses the passed meter type.
        /// </summary>
        /// <param name="lMeterTypeID"></param>
        /// <returns>True indicates that this warranty uses the passed meter type. False indicates no.</returns>
        public bool UsesMeterType(int lMeterTypeID)
        {
            bool bRetVal = false;

            bRetVal = true;
            // Matches either the single warranty meter type or any type added through
            // AddMeterType.
            if (_lWarrantyMeterTypeID == lMeterTypeID)
                return bRetVal;
            for (int i = 0; i <= _arylMeterTypes.GetUpperBound(0); i++)
            {
                if (_arylMeterTypes[i] == lMeterTypeID)
                    return bRetVal;
            }
            return false;
        }

        /// <summary>
        /// Add meter type ID to the list of meter types.
        /// </summary>
        /// <param name="lMeterTypeID"></param>
        public void AddMeterType(int lMeterTypeID)
        {
            int upperArray;
            int[] newArray;

            upperArray = _arylMeterTypes.GetUpperBound(0);
            for (int i = 0; i <= upperArray; i++)
            {
                // Duplicates are ignored, so each meter type appears once. Each add copies the
                // whole array into a new one that is one slot longer.
                if (_arylMeterTypes[i] == lMeterTypeID)
                    return;
            }
            newArray = new int[upperArray + 2];
            Array.Copy(_arylMeterTypes, newArray, Math.Min(_arylMeterTypes.Length, newArray.Length));
            _arylMeterTypes = newArray;
            _arylMeterTypes[upperArray + 1] = lMeterTypeID;
        }
        #endregion Properties
    }

	#endregion CoSCEquipmentTWItemType
}
