using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;
using DG.Utils;

namespace DG.EA.BL
{
	#region CoSCEquipmentTWList

    /// <summary>
    /// This class creates a list of warranty trackables by group of same item. Details about the
    /// the item are resolved in the CoSCEquipmentTWItemType class. If an item
    /// has both labor, part, labor usage, and part usage coverage the quantity passed to the CoSCEquipmentTW
    /// class. The labor, part, labor usage, and part usage booleans will be set to true as well in the individual
    /// warranty tracking item. When the quantity is checked in the CoMeterWarranties class the individual item
    /// will be split apart according to the coverage boolean and the actual covered coverage
    /// (i.e. if the user requests 10 qty of an item that has labor, part, labor usage, and part usage coverage, 10
    /// warranty items of labor, part, labor usage, and part usage coverage will be checked against with each
    /// warranty item being checked for the usage as well. Maybe 7/10 labor forms, 3/10 labor usage forms, 5/10 part
    /// forms, and 2/10 part usage forms will be covered. In this case the CoMeterWarranties class will create 14
    /// warranty items to save back to the database).
    /// </summary>
    [ProgId("CoSCEquipmentTWList_NET.CoSCEquipmentTWList")]
	public class CoSCEquipmentTWList
	{
		#region Private Variables

		private DG.Utils.CoCollection<CoICTransactionWarranty> _m_oTWList = null;
        private DG.Utils.CoCollection<CoSCEquipmentTWItemType> _m_oTWItemTypeList = null;
		private int[] _aryItemsAttemptedToLoad = null;
		private CoSCEquipmentWarranties _oParent = null;

        #region PrivateClasses
        private DG.Utils.CoCollection<CoICTransactionWarranty> _oTWList
        {
            get
            {
                // Created on first use, so callers never see a null list, even after Clear or
                // Dispose.
                if (_m_oTWList == null)
                    _m_oTWList = new DG.Utils.CoCollection<CoICTransactionWarranty>();
                return _m_oTWList;
            }
            set { _m_oTWList = value; }
        }

        private DG.Utils.CoCollection<CoSCEquipmentTWItemType> _oTWItemTypeList
        {
            get
            {
                if (_m_oTWItemTypeList == null)
                    _m_oTWItemTypeList = new DG.Utils.CoCollection<CoSCEquipmentTWItemType>();
                return _m_oTWItemTypeList;
            }
            set { _m_oTWItemTypeList = value; }
        }
        #endregion PrivateClasses
        #endregion Private Variables

        #region Constants

        private const string ME_NAME = "CoSCEquipmentTWList";

        #region ConfigurationRequirements
		/// <summary>
		/// The -1 value matches the default of CoSCEquipmentTWItemType.ConfigurationRequirements
		/// and means the check has not run yet.
		/// </summary>
		private enum enumConfigurationRequirementCheck
		{
			WARRANTY_CONFIGURATION_CHECKS_INITIALIZED = -1,
			WARRANTY_CONFIGURATION_CHECKS_PASSED = 1,
			WARRANTY_CONFIGURATION_CHECKS_FAILED = 0
		}
        #endregion ConfigurationRequirements

        #region HasMeterReading
		/// <summary>
		/// The -1 value matches the default of CoSCEquipmentTWItemType.HasMeterReading and means no
		/// reading check has run yet.
		/// </summary>
		private enum enumHasMeterReadingCheck
		{
			WARRANTY_HASMETERREADING_CHECKS_INITIALIZED = -1,
			WARRANTY_HASMETERREADING_CHECKS_PASSED = 1,
			WARRANTY_HASMETERREADING_CHECKS_FAILED = 0
		}
        #endregion HasMeterReading
        #endregion Constants

        #region Properties

        public CoICTransactionWarranty this[int lIndex]
		{
			get { return _oTWList.get_Item(lIndex); }
		}

		public CoICTransactionWarranty get_ItemByItemID(int lItemID, int lIndex)
		{
			CoICTransactionWarranty oTW = null;

			GetCurrentItemTypeIndex(lItemID);

			return oTW;
		}

		public bool get_PartCoverage(int lItemID)
		{
			bool bRetVal = false;

			GetCurrentItemTypeIndex(lItemID);

			return bRetVal;
		}

		public bool get_LaborCoverage(int lItemID)
		{
			bool bRetVal = false;

			GetCurrentItemTypeIndex(lItemID);

			return bRetVal;
		}

		public bool get_Expired(int lItemID)
		{
			bool bRetVal = false;

			GetCurrentItemTypeIndex(lItemID);

			return bRetVal;
		}

		public bool get_PartUsageCoverage(int lItemID)
		{
			bool bRetVal = false;

			GetCurrentItemTypeIndex(lItemID);

			return bRetVal;
		}

		public bool get_InvalidMeterConfiguration(int lItemID)
		{
			bool bRetVal = false;

			GetCurrentItemTypeIndex(lItemID);

			return bRetVal;
		}

		/// <summary>
		/// This property is used by the Service Programming 
		/// when an explanaation for Invalid coinfiguration should be shown
		/// to the end user. The property will be blank otherwise.
		/// </summary>
		/// <param name="lItemID"></param>
		/// <returns></returns>
		public string get_InvalidConfigurationNotes(int lItemID)
		{
			string sRetVal = string.Empty;

			return sRetVal;
		}

		public bool get_LaborUsageCoverage(int lItemID)
		{
			bool bRetVal = false;

			GetCurrentItemTypeIndex(lItemID);

			return bRetVal;
		}

		public bool get_WarrantyMeterTypeID(int lItemID)
		{
			bool bRetVal = false;

			GetCurrentItemTypeIndex(lItemID);

			return bRetVal;
		}

		public bool get_WarrantiesExpireByUsage(int lItemID)
		{
			bool bRetVal = false;

			GetCurrentItemTypeIndex(lItemID);

			return bRetVal;
		}

		public int Count
		{
			get { return _oTWList.Count; }
		}

		public int get_CountByItemID(int lItemID, bool bAttemptLoad)
		{
			int lRetVal = 0;
			return lRetVal;
		}

		public int get_CountByItemID(int lItemID)
		{
			// Counts without attempting a load.
			return get_CountByItemID(lItemID, false);
		}

        #endregion Properties

        #region Functions
		/// <summary>
		/// Get the index to the current warranty item type.
		/// </summary>
		/// <param name="lItemID">The part id.</param>
		private void GetCurrentItemTypeIndex(int lItemID, bool bRaiseError, bool bAttemptLoad)
		{
		}

		/// <summary>
		/// Get the index to the current warranty item type.
		/// <param name="lItemID">The part id.</param>
		/// </summary>
		private void GetCurrentItemTypeIndex(int lItemID, bool bRaiseError)
		{
			GetCurrentItemTypeIndex(lItemID, bRaiseError, false);
		}

		/// <summary>
		/// Get the index to the current warranty item type.
		/// <param name="lItemID">The part id.</param>
		/// </summary>
		private void GetCurrentItemTypeIndex(int lItemID)
		{
			// Raises an error by default and does not attempt a load.
			GetCurrentItemTypeIndex(lItemID, true, false);
		}

		private bool Load(int lItemID)
		{
            bool bLoaded = false;
            bool bFunctionReturn = false;

            bLoaded = false;
            bFunctionReturn = false;
            // Each item ID is requested from the parent at most once per list instance. The
            // attempted IDs are kept here, and Clear does not reset them. The array starts with
            // one zero slot, so item ID 0 counts as already attempted and never triggers a load.
            int upperArray = _aryItemsAttemptedToLoad.GetUpperBound(0);
            for (int i = 0; i <= upperArray; i++)
            {
                if (_aryItemsAttemptedToLoad[i] == lItemID)
                    bLoaded = true;
            }
            if (!bLoaded)
            {
                // We have not attempted to load this parts information

                // Increase the array size by 1 and reuse the upper boundary
                int[] newArray;
                newArray = new int[upperArray + 2];
                Array.Copy(_aryItemsAttemptedToLoad, newArray, Math.Min(_aryItemsAttemptedToLoad.Length, newArray.Length));
                _aryItemsAttemptedToLoad = newArray;
                _aryItemsAttemptedToLoad[upperArray + 1] = lItemID;
                // Init must have set the parent first. The parent's Load clears its group list
                // before reading, so this replaces the parent's groups with those of this item
                // alone.
                _oParent.LoadItemWarranties(lItemID);
                // True only when this call made the request. A repeated ID returns false even
                // though its warranties were loaded before.
                bFunctionReturn = true;
            }
            // Indicate if we got the warranties for this item id
            return bFunctionReturn;
		}

		private void AssignValues(CoICTransactionWarranty oTW, CoSCEquipmentTWItemType oEquipTWItemType)
		{
			// The item type's coverage setters only turn flags on. Calling this for every warranty
			// of an item therefore accumulates coverage, and the meter type becomes 0 once two
			// warranties disagree.
			oEquipTWItemType.PartCoverage = oTW.PartCoverage;
			oEquipTWItemType.LaborCoverage = oTW.LaborCoverage;
			oEquipTWItemType.PartUsageCoverage = oTW.PartUsageCoverage;
			oEquipTWItemType.LaborUsageCoverage = oTW.LaborUsageCoverage;
			oEquipTWItemType.WarrantyMeterTypeID = oTW.WarrantyMeterTypeID;
		}

		public int InternalAdd(ref CoICTransactionWarranty oTW)
		{
            int lFunctionReturn = 0;

            lFunctionReturn = 0;
			return lFunctionReturn;
		}

		private void UpdateIndexes(int lFactor)
		{
		}

		private void UpdateIndexes()
		{
			UpdateIndexes(1);
		}

		public void InternalRemove(CoICTransactionWarranty oTW)
		{
		}

		public bool CanTrackWarrantiesByItemID(int lItemID)
		{
			bool bRetVal = false;
			return bRetVal;
		}

		/// <summary>
		/// Check for the MeterReadingGroup having all of the Meter Types outlined in the Item's
		/// Warranty Set Up.
		/// </summary>
		/// <param name="lItemID"></param>
		/// <returns>Always false.</returns>
		private bool MeterReadingGroupHasWarrantyMeters(int lItemID)
		{
            return false;
		}

		/// <summary>
		/// HasMeterReading checks all the specified meter types for a meter reading.
		/// </summary>
		/// <param name="lItemID">The ItemID whose warranty configuration will be checked for meter readings.</param>
		/// <returns>Always false.</returns>
		public bool HasMeterReading(int lItemID)
		{
			bool bRetVal = false;
			return bRetVal;
		}

        #region Terminate

        /// <summary>
        /// This subroutine is used when the parent equipment warranty object is terminate.
        /// </summary>
        public void Dispose()
        {
            // Only the parent link is released; the warranty and item type lists keep their
            // contents. Load must not run afterwards, because it calls back into the parent.
            _oParent = null;
        }

        #endregion Terminate
        #endregion Functions

        #region Methods

        #region New

        /// <summary>
        /// This constructor will instantiate this class.
        /// </summary>
        public CoSCEquipmentTWList()
        {
            // Initialize the class
            _aryItemsAttemptedToLoad = new int[1];
        }

        ~CoSCEquipmentTWList()
        {
        }
        #endregion New

        #region Clear:
        /// <summary>
        /// This subroutine clears all the local warranty and item type lists.
        /// </summary>
        public void Clear()
        {
            // Initiatlize the local variables.
            _oTWList.Clear();
            // The attempted-load list is kept, so items requested before Clear are not requested
            // again.
            _oTWItemTypeList.Clear();
        }
        #endregion Clear
        #region Init
        /// <summary>
        /// Must be called before any item load. CoSCEquipmentWarranties calls it right after
        /// creating the list, both in its Init and in the EquipmentTWList getter.
        /// </summary>
        public void Init(CoSCEquipmentWarranties oParent)
        {
            // Store the parent object
            _oParent = oParent;
        }
        #endregion Init

        #region ItemType
        /// <summary>
        /// Retrieve a single item type.
        /// <param name="lIndex">The index of the item type to get.</param>
        /// </summary>
        private CoSCEquipmentTWItemType ItemType(int lIndex)
        {
            return _oTWItemTypeList.get_Item(lIndex);
        }
        #endregion ItemType

        #region UpdateMeters:

        public void UpdateMeters(ref int lMeterTypeID)
        {
        }
        #endregion UpdateMeter

        #endregion Methods

    }
	#endregion CoSCEquipmentTWList

}
