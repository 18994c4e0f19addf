/*
 * Exposes application settings, most read lazily from registry subkeys through the
 * DG.DB.Utils.Core helpers and a few from database queries. Each setting has a value field and a
 * "cached" flag. The getter reads the source only while the flag is false, stores the result, sets
 * the flag and returns the stored value after that. ClearCache resets the flags and drops the
 * loaded tax-flag, merchant-service and vault objects, so later reads go back to the registry or
 * database. The default warehouse works in two layers: a session value kept only in memory, and a
 * permanent value under HKCU, which Init copies into the session value.
 */
using System;
using Microsoft.Win32;
using DG.DB;
using DG.DB.Utils;
using DG.Utils.Obsolete.Conversion;
using static DG.DB.Utils.Core;

namespace DG.EA.BL
{
	/// <summary>
	/// Construction reads nothing; every setting is fetched on first access of its getter, so the
	/// cost of a registry or database read falls on the first caller of each property.
	/// </summary>
	public class CoClientRegistry
	{
		#region members
		/// <summary>
		/// Value name read and written under DEF_WH_REGKEY by PermanentDefWarehouseID.
		/// </summary>
		private const string			DEF_WH = "WarehouseID";
        /// <summary>
        /// Built by appending "Inventory" directly to EAUTOMATE_HOME_REGKEY with no separator added
        /// here, so the full path depends on how that constant ends; it is opened under HKCU.
        /// </summary>
        private static readonly string DEF_WH_REGKEY = DG.Utils.Consts.EAUTOMATE_HOME_REGKEY + @"Inventory";
		/// <summary>
		/// Session-only default warehouse; set by Init, by the DefWarehouseID setter and by a
		/// successful PermanentDefWarehouseID write, and never persisted by itself.
		/// </summary>
		private int						_lngDefWarehouseID;
        /// <summary>
        /// Starts empty; after the first DBFilesLocationPath read it holds whatever string the
        /// registry helper returned.
        /// </summary>
        private string                  _sDBFilesLocationPath = String.Empty;
        /// <summary>
        /// Starts at IDNull and is overwritten by the first DefaultEquipmentSLACode read;
        /// ClearCache resets only the flag, so this keeps its last value until the next read
        /// replaces it.
        /// </summary>
        private int                     _nDefaultEquipmentSLACodeID = DG.DB.Utils.Basic.IDNull;
        /// <summary>
        /// The five ReadOnly* strings are cached with flags named without the "ReadOnly" prefix
        /// (_bServerValueCached, _bCompanyValueCached, and so on).
        /// </summary>
        private string                  _strReadOnlyServer = String.Empty;
        private string                  _strReadOnlyCompany = String.Empty;
        private string                  _strReadOnlyCompanyDatabase = String.Empty;
        private string                  _strReadOnlyDGServer = String.Empty;
        private string                  _strReadOnlyDGServerPort = String.Empty;

		#region Cached members

		/// <summary>
		/// Pattern used by every pair below: the value field is meaningful only while its ...Cached
		/// flag is true; a false flag means the next getter call reads the source again and
		/// overwrites the value.
		/// </summary>
		private bool					_bReconcileAndAdjustTaxCalculations	= false;
		private bool					_bReconcileAndAdjustTaxCalculationsValueCached		= false;

		private bool					_bEnableEditOfContractNumber		= false;
		private bool					_bEnableEditOfContractNumberValueCached				= false;
		private bool					_bEnableEditOfCustomerNumber		= false;
		private bool					_bEnableEditOfCustomerNumberValueCached				= false;
		private bool					_bEnableEditOfEmployeeNumber		= false;
		private bool					_bEnableEditOfEmployeeNumberValueCached				= false;
		private bool					_bEnableEditOfEquipmentNumber		= false;
		private bool					_bEnableEditOfEquipmentNumberValueCached			= false;
		private bool					_bEnableEditOfItemNumber			= false;
		private bool					_bEnableEditOfItemNumberValueCached					= false;
		private bool					_bEnableEditOfVendorNumber			= false;
		private bool					_bEnableEditOfVendorNumberValueCached				= false;

		private bool					_bRequireChargeMethodOnCalls		= false;
		private bool					_bRequireChargeMethodOnCallsValueCached				= false;
		private bool					_bRequireChargeMethodInSales		= false;
		private bool					_bRequireChargeMethodInSalesValueCached				= false;

		/// <summary>
		/// The DBFiles settings are all read from the Sales subkey and are returned raw, with no
		/// range checks here.
		/// </summary>
		private int						_nDBFilesLocation				= 0;
		private bool					_bDBFilesLocationValueCached	= false;
		private bool					_bDBFilesLocationPathValueCached	= false;
		private double					_dDBFilesMaxSize = 0;
		private bool					_bDBFilesMaxSizeValueCached		= false;
		private int						_nDBFilesNumOfRevisions = 0;
		private bool					_bDBFilesNumOfRevisionsValueCached		= false;
		private bool					_bDefaultEquipmentSLACodeValueCached	= false;
		
		private bool					_bEnableServicePartners = false;
		private bool					_bEnableServicePartnersValueCached		= false;

		private double					_dDelayCodeResponseHours		= 0;
		private bool					_bDelayCodeResponseHoursValueCached		= false;

		/// <summary>
		/// Holds the value after mapping through TaxFlagsCache.GetBitValue, not the raw registry
		/// integer.
		/// </summary>
		private int						_nSCCallMiscChargeTaxFlag		= 0;
		private bool					_bSCCallMiscChargeTaxFlagCached = false;

        /// <summary>
        /// Raw integer from the NegativeInventoryWarning registry value; its meaning is left to
        /// callers.
        /// </summary>
        private int						_nNegativeInventoryFlag		= 0;
		private bool					_bNegativeInventoryFlagCached = false;

		private bool					_bServerValueCached					= false;
		private bool					_bCompanyValueCached				= false;
		private bool					_bCompanyDatabaseValueCached		= false;
		private bool					_bDGServerValueCached				= false;
		private bool					_bDGServerPortValueCached			= false;
		/// <summary>
		/// These flags and the value fields for vendor cost, custom properties and
		/// equipment-before-invoicing follow the same lazy pattern as the fields above.
		/// </summary>
		private bool					_bVendorCostByDefaultValueCached	= false;
		private bool					_bVendorCostByDefaultValue			= false;
		private bool					_bEnableCustomPropertiesValueCached		= false;
		private bool					_bEnableCustomPropertiesValue	= false;
		private bool					_bWarrantyEnabledValueCached		= false;
		private bool					_bWarrantyEnabledValue			= false;
		private bool					_bRequireEquipmentPriorToInvoicingValueCached		= false;
		private bool					_bRequireEquipmentPriorToInvoicingValue			= false;

		#region Contracting Settings

		/// <summary>
		/// Contracting settings below come from the Service subkey unless a getter names another
		/// source.
		/// </summary>
		private bool					_bSCDBContractPushBalancesForwardValueCached		= false;
		private bool					_bSCDBContractPushBalancesForwardValue	= false;
		private bool					_bSCAccrueBaseGreaterOrEqualXMonthsValueCached		= false;
		/// <summary>
		/// Holds an int despite its "b" prefix; the same holds for the accrual start day, accrual
		/// cycle ID and overage method ID fields that follow.
		/// </summary>
		private int						_bSCAccrueBaseGreaterOrEqualXMonthsValue	= 0;
		private bool					_bSCAccrualStartDayValueCached		= false;
		private int						_bSCAccrualStartDayValue	= 0;
		private bool					_bSCDefaultAccrualCycleIDValueCached		= false;
		private int						_bSCDefaultAccrualCycleIDValue	= 0;
		private bool					_bSCAllowAccrualDistributionsValueCached		= false;
		private bool					_bSCAllowAccrualDistributionsValue	= false;
		private bool					_bSCAccrualDefaultsAllowChangeValueCached		= false;
		private bool					_bSCAccrualDefaultsAllowChangeValue	= false;
		private bool					_bEquipmentTrackingEnabledValueCached		= false;
		private bool					_bEquipmentTrackingEnabledValue = false;
		private bool					_bSCDefaultOverageMethodIDValueCached		= false;
		/// <summary>
		/// Filled from the SCOverageMethods table, not the registry; 0 means no single active row
		/// was found.
		/// </summary>
		private int						_bSCDefaultOverageMethodIDValue = 0;
		private int						_nBillingMeterToleranceBeforeValue		= 0;
		private bool					_bBillingMeterToleranceBeforeCached = false;
		private int						_nBillingMeterToleranceAfterValue		= 0;
		private bool					_bBillingMeterToleranceAfterCached = false;
		private bool					_bContractCPPBreakDownEnabledValue		= false;
		private bool					_bContractCPPBreakDownEnabledCached = false;
		private double					_dblContractCPPDefaultServiceRateValue		= 0;
		private bool					_bContractCPPDefaultServiceRateCached = false;
        /// <summary>
        /// Filled from a row count on SCExtendedContractTypes rather than from the registry.
        /// </summary>
        private bool                    _bExtendedContractTypesEnabledValue = false;
        private bool                    _bExtendedContractTypesEnabledCached = false;
		private double					_dblSCCallEstStartTimePercentResponseTimeValue		= 0;
		private bool					_bSCCallEstStartTimePercentResponseTimeCached = false;
		private double					_dblSCCallEstStartTimeAbsoluteValue		= 0;
		private bool					_bSCCallEstStartTimeAbsoluteCached = false;
		#endregion Contracting Settings
		#region Billing Settings

		/// <summary>
		/// Billing settings; most come from the Service subkey, and the sales-items costing flag
		/// comes from the SalesOrder subkey.
		/// </summary>
		private bool					_bEnableItemContractRatesValue = false;
		private bool					_bEnableItemContractRatesCached = false;
		private bool					_bEnableItemContractRates_AutoUpdateWhenBillingValue = false;
		private bool					_bEnableItemContractRates_AutoUpdateWhenBillingCached = false;
		private bool					_bEnableCostingOnNonInventorySalesItemsValue = false;
		private bool					_bEnableCostingOnNonInventorySalesItemsCached = false;
		private bool					_bEnableCostingOnNonInventoryServiceItemsValue = false;
		private bool					_bEnableCostingOnNonInventoryServiceItemsCached = false;
		private bool					_bEnableAccrualByUsageValue = false;
		private bool					_bEnableAccrualByUsageCached = false;
		#endregion Billing Settings
		/// <summary>
		/// Read from the Browser subkey under a value name with an "SC" prefix.
		/// </summary>
		private bool					_bIncludeNonBillableItemsOnTaxDetails = false;
		private bool					_bIncludeNonBillableItemsOnTaxDetailsValueCached = false;
		/// <summary>
		/// Unlike most settings this ID has a setter; changing it clears _oMerchantService so the
		/// next MerchantService read loads the new ID.
		/// </summary>
		private int						_iMerchantServiceIDValue = 0;
		private bool					_bMerchantServiceIDCached				= false;
		/// <summary>
		/// Loaded object for the current MerchantServiceID; null until MerchantService loads it,
		/// and reset to null by the setter or ClearCache.
		/// </summary>
		private CoARMerchantService		_oMerchantService = null;
		private int						_iCCVaultIDValue	= 0;
		private bool					_bCCVaultIDCached		= false;
		/// <summary>
		/// Loaded object for CCVaultID; only positive IDs cause a load.
		/// </summary>
		private CoARCCVault				_oCCVault = null;

		/// <summary>
		/// Null means "not loaded yet": TaxFlagsCache creates and loads an instance on the next
		/// access, and ClearCache sets it back to null to force a fresh load.
		/// </summary>
		private CoSHTaxFlags		_oTaxFlags = null;

		#endregion Cached members
		#endregion members

		#region constructors

		/// <summary>
		/// Reads the registry on every call and copies the permanent warehouse into the session
		/// value, discarding any temporary choice made earlier; if the key does not exist the
		/// session value becomes 0.
		/// </summary>
		internal void Init()
		{
			DefWarehouseID = PermanentDefWarehouseID;
		}
		#endregion constructors

		#region public

		#region Extended Properties

		#region "Cache Clear()"

		/// <summary>
		/// Clears all cached system parameters
		/// </summary>
		public void ClearCache()
		{
			// Resets flags so each getter re-reads its source; the stale values stay in their
			// fields until that read replaces them. The merchant-service and vault IDs are also
			// zeroed and their objects nulled, so both the IDs and the loaded objects come back
			// fresh from the registry.
			_bBillingMeterToleranceAfterCached = false;
			_bBillingMeterToleranceBeforeCached = false;
			_bCompanyDatabaseValueCached	= false;
			_bCompanyValueCached = false;
			_bContractCPPBreakDownEnabledCached = false;
			_bContractCPPDefaultServiceRateCached = false;
			_bDBFilesLocationPathValueCached	= false;
			_bDBFilesLocationValueCached	= false;
			_bDBFilesMaxSizeValueCached		= false;
			_bDBFilesNumOfRevisionsValueCached		= false;
			_bDefaultEquipmentSLACodeValueCached		= false;
			_bDelayCodeResponseHoursValueCached		= false;
			_bDGServerPortValueCached = false;
			_bDGServerValueCached = false;
			_bEnableCustomPropertiesValueCached		= false;
			_bEnableEditOfContractNumberValueCached	= false;
			_bEnableEditOfCustomerNumberValueCached	= false;
			_bEnableEditOfEmployeeNumberValueCached	= false;
			_bEnableEditOfEquipmentNumberValueCached	= false;
			_bEnableEditOfItemNumberValueCached		= false;
			_bEnableEditOfVendorNumberValueCached	= false;
			_bEnableItemContractRatesCached = false;
			_bEnableServicePartnersValueCached		= false;
            _bExtendedContractTypesEnabledCached    = false;
			_bNegativeInventoryFlagCached			= false;
			_bReconcileAndAdjustTaxCalculationsValueCached		= false;
			_bRequireChargeMethodInSalesValueCached	= false;
			_bRequireChargeMethodOnCallsValueCached	= false;
			_bSCCallEstStartTimePercentResponseTimeCached = false;
			_bSCCallMiscChargeTaxFlagCached		= false;
			_bSCDefaultOverageMethodIDValueCached		= false;
			_bServerValueCached						= false;
			_bVendorCostByDefaultValueCached		= false;
			_bWarrantyEnabledValueCached			= false;
			_bRequireEquipmentPriorToInvoicingValueCached	= false;
			_bSCDBContractPushBalancesForwardValueCached	= false;
			_bSCAccrueBaseGreaterOrEqualXMonthsValueCached	= false;
			_bSCAccrualStartDayValueCached	= false;
			_bSCDefaultAccrualCycleIDValueCached		= false;
			_bSCAllowAccrualDistributionsValueCached		= false;
			_bSCAccrualDefaultsAllowChangeValueCached		= false;
			_bEquipmentTrackingEnabledValueCached		= false;
			_bEnableItemContractRatesCached = false;
			_bEnableItemContractRates_AutoUpdateWhenBillingCached = false;
			_bEnableCostingOnNonInventorySalesItemsCached = false;
			_bEnableCostingOnNonInventoryServiceItemsCached = false;
			// Forces TaxFlagsCache to build and Load a new CoSHTaxFlags on its next access.
			_oTaxFlags = null;
			// Zeroing the ID together with its flag means the next MerchantServiceID read comes
			// from the registry, and nulling the object makes MerchantService load again for that
			// ID.
			_iMerchantServiceIDValue = 0;
			_bMerchantServiceIDCached = false;
			_oMerchantService = null;
			_iCCVaultIDValue = 0;
			_bCCVaultIDCached = false;
			_oCCVault = null;

		}

		#endregion


		#region "WarruantyEnabled"

		public bool WarrantyEnabled
		{
			// Returns false on every call; it reads neither the registry nor the warranty fields
			// declared above.
			get {return false;}
		}

		#endregion

		#region "DefWarehouseID"

		/// <summary>
		/// The DefWarehouseID is a temp value until the user closes and reopens the program.  PermanentDefWarehouseID reads/saves the value to the registry.  convenient when user does not want to SELECT the correct warehouse.  Good for Customer Service
		/// </summary>

		public int DefWarehouseID
		{
			// No lazy read here: the value is whatever Init or a setter last stored, 0 if neither
			// has run.
			get {return _lngDefWarehouseID;}
			set {_lngDefWarehouseID = value;}
		}

		/// <summary>
		/// Reads/writes the value to the registry
		/// </summary>

		public int PermanentDefWarehouseID
		{
			get
			{
				// Stays 0 when the key does not exist, so a missing registry entry reads as
				// warehouse 0.
				int lngWHID = 0;

				// OpenSubKey without a write flag opens read-only and returns null when the key is
				// absent, which the null check below handles.
				RegistryKey regKey = Registry.CurrentUser.OpenSubKey(DEF_WH_REGKEY);
				if (regKey != null)
				{
					// The raw value passes through ConvertNull.Nz before Convert.ToInt32; a stored
					// string that is not numeric would make Convert.ToInt32 throw, and the
					// exception would leave this getter before Close runs.
					lngWHID = Convert.ToInt32(ConvertNull.Nz(regKey.GetValue(DEF_WH)));
					regKey.Close();
				}

				return lngWHID;
			}

			set
			{
				// CreateSubKey opens the key for writing, or creates it first, so the first save
				// on a machine also makes the key.
				RegistryKey regKey = Registry.CurrentUser.CreateSubKey(DEF_WH_REGKEY);
				if (regKey != null)
				{
					// Passing an int makes RegistryKey.SetValue store a DWORD value.
					regKey.SetValue(DEF_WH, value);
					// Keeps the session value in step with the saved one, but only when the key
					// could be opened; if CreateSubKey returned null neither the registry nor
					// DefWarehouseID changes.
					DefWarehouseID = value;
					regKey.Close();
				}
			}
		}

		#endregion

		#region "ReconcileAndAdjustTaxCalculations"

		public bool ReconcileAndAdjustTaxCalculations
		{
			get {
				// Lazy read: the first call fetches the Sales subkey value and sets the flag, and
				// later calls return the field until ClearCache.
				if(_bReconcileAndAdjustTaxCalculationsValueCached == false )
				{
					_bReconcileAndAdjustTaxCalculations	= DG.DB.Utils.Core.GetRegValueEZBool(REG_SUBKEY_ENUM.SalesRegKey, "ReconcileAndAdjustTaxCalculations");
					_bReconcileAndAdjustTaxCalculationsValueCached		= true;
				}
				return _bReconcileAndAdjustTaxCalculations;}
		}

		#endregion

		#region "EnableEditOfContractNumber"

		public bool EnableEditOfContractNumber
		{
			get {
				if(_bEnableEditOfContractNumberValueCached == false )
				{
					// The registry stores a "read-only" switch, so the result is inverted: a true
					// reading gives false (editing disabled) and a false reading gives true.
					_bEnableEditOfContractNumber		= (!DG.DB.Utils.Core.GetRegValueEZBool(REG_SUBKEY_ENUM.ServiceRegKey, "SetContractNumberReadOnly"));
					_bEnableEditOfContractNumberValueCached	= true;
				}
				return _bEnableEditOfContractNumber;}
		}

		#endregion

		#region "EnableEditOfCustomerNumber"

		public bool EnableEditOfCustomerNumber
		{
			get {
				if(_bEnableEditOfCustomerNumberValueCached == false )
				{
					// Same inversion as the contract number, but read from the AR subkey.
					_bEnableEditOfCustomerNumber		= (!DG.DB.Utils.Core.GetRegValueEZBool(REG_SUBKEY_ENUM.ARRegKey, "SetCustomerNumberReadOnly"));
					_bEnableEditOfCustomerNumberValueCached		= true;
				}
				return _bEnableEditOfCustomerNumber;}
		}

		#endregion

		#region "EnableEditOfEmployeeNumber"

		public bool EnableEditOfEmployeeNumber
		{
			get {
				if(_bEnableEditOfEmployeeNumberValueCached == false )
				{
					// Inverted read-only switch from the Common subkey.
					_bEnableEditOfEmployeeNumber		= (!DG.DB.Utils.Core.GetRegValueEZBool(REG_SUBKEY_ENUM.CommonRegKey, "SetEmployeeNumberReadOnly"));
					_bEnableEditOfEmployeeNumberValueCached		= true;
				}
				return _bEnableEditOfEmployeeNumber;}
		}

		#endregion

		#region "EnableEditOfEquipmentNumber"

		public bool EnableEditOfEquipmentNumber
		{
			get {
				if(_bEnableEditOfEquipmentNumberValueCached == false )
				{
					// Inverted read-only switch from the Service subkey.
					_bEnableEditOfEquipmentNumber		= (!DG.DB.Utils.Core.GetRegValueEZBool(REG_SUBKEY_ENUM.ServiceRegKey, "SetEquipmentNumberReadOnly"));
					_bEnableEditOfEquipmentNumberValueCached	= true;
				}
				return _bEnableEditOfEquipmentNumber;}
		}

		#endregion

		#region "EnableEditOfItemNumber"

		public bool EnableEditOfItemNumber
		{
			get {
				if(_bEnableEditOfItemNumberValueCached == false )
				{
					// Inverted read-only switch from the Inventory subkey.
					_bEnableEditOfItemNumber		= (!DG.DB.Utils.Core.GetRegValueEZBool(REG_SUBKEY_ENUM.InventoryRegKey, "SetItemNumberReadOnly"));
					_bEnableEditOfItemNumberValueCached = true;
				}
				return _bEnableEditOfItemNumber;}
		}

		#endregion

		#region "EnableEditOfVendorNumber"

		public bool EnableEditOfVendorNumber
		{
			get {
				if(_bEnableEditOfVendorNumberValueCached == false )
				{
					// Inverted read-only switch from the AP subkey.
					_bEnableEditOfVendorNumber		= (!DG.DB.Utils.Core.GetRegValueEZBool(REG_SUBKEY_ENUM.APRegKey, "SetVendorNumberReadOnly"));
					_bEnableEditOfVendorNumberValueCached		= true;
				}
				return _bEnableEditOfVendorNumber;}
		}

		#endregion

		#region "RequireChargeMethodOnCalls"

		public bool RequireChargeMethodOnCalls
		{
			get {
				if(_bRequireChargeMethodOnCallsValueCached == false )
				{
					// Not inverted: a true registry value means a charge method is required on
					// calls.
					_bRequireChargeMethodOnCalls		= DG.DB.Utils.Core.GetRegValueEZBool(REG_SUBKEY_ENUM.ServiceRegKey, "RequireChargeMethodOnCalls");
					_bRequireChargeMethodOnCallsValueCached		= true;
				}
				return _bRequireChargeMethodOnCalls;}
		}

		#endregion

		#region "RequireChargeMethodInSales"

		public bool RequireChargeMethodInSales
		{
			get {
				if(_bRequireChargeMethodInSalesValueCached == false )
				{
					// Read from the SalesOrder subkey, not the Sales subkey used by most
					// sales-related settings here.
					_bRequireChargeMethodInSales		= DG.DB.Utils.Core.GetRegValueEZBool(REG_SUBKEY_ENUM.SalesOrderRegKey, "RequireChargeMethodInSales");
					_bRequireChargeMethodInSalesValueCached		= true;
				}
				return _bRequireChargeMethodInSales;}
		}

		#endregion

		#region "DBFilesLocation"

		public int DBFilesLocation
		{
			get {
				if(_bDBFilesLocationValueCached == false )
				{
					// Returned as the raw integer; this class gives the codes no meaning.
					_nDBFilesLocation		= DG.DB.Utils.Core.GetRegValueEZInt(REG_SUBKEY_ENUM.SalesRegKey, "DBFilesLocation");
					_bDBFilesLocationValueCached	= true;
				}
				return _nDBFilesLocation;}
		}

		#endregion

		#region "DBFilesLocationPath"

		public string DBFilesLocationPath
		{
			get {
				if(_bDBFilesLocationPathValueCached == false )
				{
					// Read with GetRegValueEZString, not the NZ variant used by the ReadOnly*
					// strings, and stored without any path validation.
					_sDBFilesLocationPath	= DG.DB.Utils.Core.GetRegValueEZString(REG_SUBKEY_ENUM.SalesRegKey, "DBFilesLocationPath");
					_bDBFilesLocationPathValueCached	= true;
				}
				return _sDBFilesLocationPath;}
		}

		#endregion

		#region "DBFilesMaxSize"

		public double DBFilesMaxSize
		{
			get {
				if(_bDBFilesMaxSizeValueCached == false )
				{
					// Stored as a double exactly as read; no unit conversion is applied here.
					_dDBFilesMaxSize		= DG.DB.Utils.Core.GetRegValueEZDouble(REG_SUBKEY_ENUM.SalesRegKey, "DBFilesMaxSize");
					_bDBFilesMaxSizeValueCached		= true;
				}
				return _dDBFilesMaxSize;}
		}

		#endregion

		#region "DBFilesNumOfRevisions"

		public int DBFilesNumOfRevisions
		{
			get {
				if(_bDBFilesNumOfRevisionsValueCached == false )
				{
					_nDBFilesNumOfRevisions		= DG.DB.Utils.Core.GetRegValueEZInt(REG_SUBKEY_ENUM.SalesRegKey, "DBFilesNumOfRevisions");
					_bDBFilesNumOfRevisionsValueCached	= true;
				}
				return _nDBFilesNumOfRevisions;}
		}

		#endregion

		#region "DefaultEquipmentSLACode"

		public int DefaultEquipmentSLACode
		{
			get {
				if(_bDefaultEquipmentSLACodeValueCached == false )
				{
					// Reads the DefaultEquipSLACode value, whose name differs from the property
					// name, and replaces the IDNull starting value.
					_nDefaultEquipmentSLACodeID		= DG.DB.Utils.Core.GetRegValueEZInt(REG_SUBKEY_ENUM.ServiceRegKey, "DefaultEquipSLACode");
					_bDefaultEquipmentSLACodeValueCached	= true;
				}
				return _nDefaultEquipmentSLACodeID;}
		}

		#endregion

		#region "EnableServicePartners"

		public bool EnableServicePartners
		{
			get {
				if(_bEnableServicePartnersValueCached == false )
				{
					_bEnableServicePartners		= DG.DB.Utils.Core.GetRegValueEZBool(REG_SUBKEY_ENUM.ServiceRegKey, "EnableServicePartners");
					_bEnableServicePartnersValueCached	= true;
				}
				return _bEnableServicePartners;}
		}

		#endregion

		#region "DelayCodeResponseHours"

		public double DelayCodeResponseHours
		{
			get {
				if(_bDelayCodeResponseHoursValueCached == false )
				{
					// Stored as a double in hours as read, so fractional hours such as 1.5 pass
					// through unchanged.
					_dDelayCodeResponseHours		= DG.DB.Utils.Core.GetRegValueEZDouble(REG_SUBKEY_ENUM.ServiceRegKey, "DelayCodeResponseHours");
					_bDelayCodeResponseHoursValueCached	= true;
				}
				return _dDelayCodeResponseHours;}
		}

		#endregion
		#region "SCCallMiscChargeTaxFlag"

		public int SCCallMiscChargeTaxFlag
		{
			get 
			{
				if(_bSCCallMiscChargeTaxFlagCached == false )
				{
					// Reads the raw DefaultTaxFlagMisc integer from the Browser subkey, then maps
					// it through GetBitValue on the TaxFlagsCache of CoDBUtilities.ClientRegistry
					// instead of this instance's own cache. The first call can therefore trigger a
					// CoSHTaxFlags load on that object. The mapped result is what gets cached.
					_nSCCallMiscChargeTaxFlag					= CoDBUtilities.ClientRegistry.TaxFlagsCache.GetBitValue(DG.DB.Utils.Core.GetRegValueEZInt(REG_SUBKEY_ENUM.BrowserRegKey, "DefaultTaxFlagMisc"));
					_bSCCallMiscChargeTaxFlagCached		= true;
				}
				return _nSCCallMiscChargeTaxFlag;
			}
		}

		#endregion
		
        #region "NegativeInventoryFlag"

		public int NegativeInventoryFlag
		{
			get 
			{
				if(_bNegativeInventoryFlagCached == false )
				{
					// The registry value name is NegativeInventoryWarning although the property is
					// NegativeInventoryFlag.
					_nNegativeInventoryFlag					= DG.DB.Utils.Core.GetRegValueEZInt(REG_SUBKEY_ENUM.InventoryRegKey, "NegativeInventoryWarning");
					_bNegativeInventoryFlagCached		= true;
				}
				return _nNegativeInventoryFlag;
			}
		}

		#endregion

		#region "ReadOnlyServer"

		public string ReadOnlyServer
		{
			get {
				if(_bServerValueCached == false )
				{
					// Uses the NZ helper variant from the Browser subkey; the four ReadOnly*
					// getters after it follow the same form, each with its own flag.
					_strReadOnlyServer		= DG.DB.Utils.Core.NZGetRegValueEZString(REG_SUBKEY_ENUM.BrowserRegKey, "ReadOnlyServer");
					_bServerValueCached		= true;
				}
				return _strReadOnlyServer;}
		}

		#endregion

		#region "ReadOnlyCompany"

		public string ReadOnlyCompany
		{
			get {
				if(_bCompanyValueCached == false )
				{
					_strReadOnlyCompany		= DG.DB.Utils.Core.NZGetRegValueEZString(REG_SUBKEY_ENUM.BrowserRegKey, "ReadOnlyCompany");
					_bCompanyValueCached	= true;
				}
				return _strReadOnlyCompany;}
		}

		#endregion

		#region "ReadOnlyCompanyDatabase"

		public string ReadOnlyCompanyDatabase
		{
			get {
				if(_bCompanyDatabaseValueCached == false )
				{
					_strReadOnlyCompanyDatabase		= DG.DB.Utils.Core.NZGetRegValueEZString(REG_SUBKEY_ENUM.BrowserRegKey, "ReadOnlyCompanyDatabase");
					_bCompanyDatabaseValueCached	= true;
				}
				return _strReadOnlyCompanyDatabase;}
		}

		#endregion

		#region "ReadOnlyDGServer"

		public string ReadOnlyDGServer
		{
			get {
				if(_bDGServerValueCached == false )
				{
					_strReadOnlyDGServer		= DG.DB.Utils.Core.NZGetRegValueEZString(REG_SUBKEY_ENUM.BrowserRegKey, "ReadOnlyDGServer");
					_bDGServerValueCached	= true;
				}
				return _strReadOnlyDGServer;}
		}

		#endregion

		#region "ReadOnlyDGServerPort"

		public string ReadOnlyDGServerPort
		{
			get {
				if(_bDGServerPortValueCached == false )
				{
					_strReadOnlyDGServerPort		= DG.DB.Utils.Core.NZGetRegValueEZString(REG_SUBKEY_ENUM.BrowserRegKey, "ReadOnlyDGServerPort");
					_bDGServerPortValueCached	= true;
				}
				return _strReadOnlyDGServerPort;}
		}

		#endregion

		#region "UpdateVendorCostByDefault"

		public bool UpdateVendorCostByDefault
		{
			get {
				if(_bVendorCostByDefaultValueCached == false )
				{
					// Read from the Purchasing subkey.
					_bVendorCostByDefaultValue	= DG.DB.Utils.Core.GetRegValueEZBool(REG_SUBKEY_ENUM.PurchasingRegKey, "UpdateVendorCostByDefault");
					_bVendorCostByDefaultValueCached	= true;
				}
				return _bVendorCostByDefaultValue;}
		}

		#endregion

		#region "EnableCustomProperties"

		public bool EnableCustomProperties
		{
			get {
				if(_bEnableCustomPropertiesValueCached == false )
				{
					// Read from the Sales subkey.
					_bEnableCustomPropertiesValue	= DG.DB.Utils.Core.GetRegValueEZBool(REG_SUBKEY_ENUM.SalesRegKey, "EnableCustomProperties");
					_bEnableCustomPropertiesValueCached	= true;
				}
				return _bEnableCustomPropertiesValue;}
		}

		#endregion

		#region "RequireEquipmentPriorToInvoicing"

		public bool RequireEquipmentPriorToInvoicing
		{
			get {
				if(_bRequireEquipmentPriorToInvoicingValueCached == false )
				{
					// The registry value name is RequireEquipOnCallsPriorToInvoicing, which
					// differs from the property name.
					_bRequireEquipmentPriorToInvoicingValue = DG.DB.Utils.Core.GetRegValueEZBool(REG_SUBKEY_ENUM.ServiceRegKey, "RequireEquipOnCallsPriorToInvoicing");
					_bRequireEquipmentPriorToInvoicingValueCached	= true;
				}
				return _bRequireEquipmentPriorToInvoicingValue;
			}
		}

		#endregion


		#region Contracting Settings

		#region "SCDBContractPushBalancesForward"

		public bool SCDBContractPushBalancesForward
		{
			get
			{
				if(_bSCDBContractPushBalancesForwardValueCached == false)
				{
					// The registry value name keeps the "SCDB" prefix, and the value comes from
					// the Service subkey.
					_bSCDBContractPushBalancesForwardValue = DG.DB.Utils.Core.GetRegValueEZBool(REG_SUBKEY_ENUM.ServiceRegKey, "SCDBContractPushBalancesForward");
					_bSCDBContractPushBalancesForwardValueCached = true;
				}
				return _bSCDBContractPushBalancesForwardValue;
			}
		}

		#endregion

		#region "SCAccrueBaseGreaterOrEqualXMonths"

		public int SCAccrueBaseGreaterOrEqualXMonths
		{
			get
			{
				if(_bSCAccrueBaseGreaterOrEqualXMonthsValueCached == false)
				{
					// The registry value name contains a ">" character and must match it exactly;
					// the property name spells it out as GreaterOrEqual.
					_bSCAccrueBaseGreaterOrEqualXMonthsValue = DG.DB.Utils.Core.GetRegValueEZInt(REG_SUBKEY_ENUM.ServiceRegKey, "AccrueBase>XMonths");
					_bSCAccrueBaseGreaterOrEqualXMonthsValueCached = true;
				}
				return _bSCAccrueBaseGreaterOrEqualXMonthsValue;
			}
		}

		#endregion
		#region "SCAccrualStartDay"

		public int SCAccrualStartDay
		{
			get
			{
				if(_bSCAccrualStartDayValueCached == false)
				{
					// Returned as the raw integer day; no range check against valid days is made
					// here.
					_bSCAccrualStartDayValue = DG.DB.Utils.Core.GetRegValueEZInt(REG_SUBKEY_ENUM.ServiceRegKey, "AccrualStartDay");
					_bSCAccrualStartDayValueCached = true;
				}
				return _bSCAccrualStartDayValue;
			}
		}

		#endregion
		#region "SCDefaultAccrualCycleID"

		public int SCDefaultAccrualCycleID
		{
			get
			{
				if(_bSCDefaultAccrualCycleIDValueCached == false)
				{
					// Raw cycle ID from the registry; it is not checked against any table here.
					_bSCDefaultAccrualCycleIDValue = DG.DB.Utils.Core.GetRegValueEZInt(REG_SUBKEY_ENUM.ServiceRegKey, "DefaultAccrualCycleID");
					_bSCDefaultAccrualCycleIDValueCached = true;
				}
				return _bSCDefaultAccrualCycleIDValue;
			}
		}

		#endregion
		#region "SCAllowAccrualDistributions"

		public bool SCAllowAccrualDistributions
		{
			get
			{
				if(_bSCAllowAccrualDistributionsValueCached == false)
				{
					// Read from the Service subkey as a plain boolean.
					_bSCAllowAccrualDistributionsValue = DG.DB.Utils.Core.GetRegValueEZBool(REG_SUBKEY_ENUM.ServiceRegKey, "AllowAccrualDistributions");
					_bSCAllowAccrualDistributionsValueCached = true;
				}
				return _bSCAllowAccrualDistributionsValue;
			}
		}

		#endregion
		#region "SCAccrualDefaultsAllowChange"

		public bool SCAccrualDefaultsAllowChange
		{
			get
			{
				if(_bSCAccrualDefaultsAllowChangeValueCached == false)
				{
					// Read from the Service subkey as a plain boolean.
					_bSCAccrualDefaultsAllowChangeValue = DG.DB.Utils.Core.GetRegValueEZBool(REG_SUBKEY_ENUM.ServiceRegKey, "AccrualDefaultsAllowChange");
					_bSCAccrualDefaultsAllowChangeValueCached = true;
				}
				return _bSCAccrualDefaultsAllowChangeValue;
			}
		}

		#endregion
		#region "EquipmentTrackingEnabled"
		public bool EquipmentTrackingEnabled
		{
			get
			{
				if(_bEquipmentTrackingEnabledValueCached == false)
				{
					// Filed under contracting but read from the Sales subkey under the value name
					// EnableTracking.
					_bEquipmentTrackingEnabledValue = DG.DB.Utils.Core.GetRegValueEZBool(REG_SUBKEY_ENUM.SalesRegKey, "EnableTracking");
					_bEquipmentTrackingEnabledValueCached = true;
				}
				return _bEquipmentTrackingEnabledValue;
			}
		}
		#endregion
		#region "SCDefaultOverageMethodID"

		public int SCDefaultOverageMethodID
		{
			get
			{
				// Declared outside the cache check so the results can be closed on the same path
				// whether the query succeeds or fails.
				Results db = null;
				SQLString sbCmd;

				if(_bSCDefaultOverageMethodIDValueCached == false)
				{
					// Reset before querying so a failed or ambiguous query leaves 0 rather than a
					// value from an earlier load.
					_bSCDefaultOverageMethodIDValue = 0;

					// if only 1 active row exists in the table, use it as default.
					sbCmd = new SQLString();
					// MIN plus COUNT always yields one row, and with exactly one active row MIN is
					// that row's ID. Examples: active IDs {4} give Cnt 1 and result 4; {2,7} give
					// Cnt 2 and result 0; no active rows give Cnt 0 and result 0.
					sbCmd.Append("SELECT MIN(OverageMethodID) [OverageMethodID], COUNT(OverageMethodID) [Cnt]");
					sbCmd.Append(" FROM SCOverageMethods ");
					sbCmd.Append(" WHERE Active = 1");
					// When execution reports failure, the field keeps the 0 set above.
					if (Connection.ExecuteSQLStringWithRs(sbCmd, out db) == true)
					{
						if (db.FieldValueInt("Cnt") == 1)
						{
							// Read with FieldValueID rather than FieldValueInt, the helper used
							// for the count.
							_bSCDefaultOverageMethodIDValue = db.FieldValueID("OverageMethodID");
						}
					}
					Connection.CloseResults(db);

					// Set even after a failed query or a count other than 1, so the result,
					// including 0, is not retried until ClearCache.
					_bSCDefaultOverageMethodIDValueCached = true;
				}
				return _bSCDefaultOverageMethodIDValue;

			}
		}

		#endregion

		#region "BillingMeterToleranceBefore"
		public int BillingMeterToleranceBefore
		{
			get
			{
				if (_bBillingMeterToleranceBeforeCached == false)
				{
					// Raw integer tolerance from the Service subkey; no sign or range rule is
					// enforced here.
					_nBillingMeterToleranceBeforeValue = DG.DB.Utils.Core.GetRegValueEZInt(REG_SUBKEY_ENUM.ServiceRegKey, "BillingMeterToleranceBefore");
					_bBillingMeterToleranceBeforeCached = true;
				}
				return _nBillingMeterToleranceBeforeValue;
			}
		}
		#endregion
		#region "BillingMeterToleranceAfter"
		public int BillingMeterToleranceAfter
		{
			get
			{
				if (_bBillingMeterToleranceAfterCached == false)
				{
					// Raw integer from the Service subkey, read separately from the "before"
					// tolerance.
					_nBillingMeterToleranceAfterValue = DG.DB.Utils.Core.GetRegValueEZInt(REG_SUBKEY_ENUM.ServiceRegKey, "BillingMeterToleranceAfter");
					_bBillingMeterToleranceAfterCached = true;
				}
				return _nBillingMeterToleranceAfterValue;
			}
		}
		#endregion
		#region "ContractCPPBreakDownEnabled"
		public bool ContractCPPBreakDownEnabled
		{
			get
			{
				if (_bContractCPPBreakDownEnabledCached == false)
				{
					// Registry value name is CPPBreakDownEnabled, without the "Contract" prefix.
					_bContractCPPBreakDownEnabledValue = DG.DB.Utils.Core.GetRegValueEZBool(REG_SUBKEY_ENUM.ServiceRegKey, "CPPBreakDownEnabled");
					_bContractCPPBreakDownEnabledCached = true;
				}
				return _bContractCPPBreakDownEnabledValue;
			}
		}
		#endregion
		#region "ContractCPPDefaultServiceRate"
		public double ContractCPPDefaultServiceRate
		{
			get
			{
				if (_bContractCPPDefaultServiceRateCached == false)
				{
					// Stored as a double exactly as read from CPPDefaultServiceRate.
					_dblContractCPPDefaultServiceRateValue = DG.DB.Utils.Core.GetRegValueEZDouble(REG_SUBKEY_ENUM.ServiceRegKey, "CPPDefaultServiceRate");
					_bContractCPPDefaultServiceRateCached = true;
				}
				return _dblContractCPPDefaultServiceRateValue;
			}
		}

        #endregion

        #region "ExtendedContractTypesEnabled"

        /// <summary>
        /// Indicates whether Extended Types Contracts are to be used.
        /// </summary>
        public bool ExtendedContractTypesEnabled
        {
            get
            {
                if (_bExtendedContractTypesEnabledCached == false )
                {
                    // Counts rows in SCExtendedContractTypes whose ID is 3 or 5; any nonzero count
                    // enables the setting. For example, rows with IDs 1, 3 and 4 give a count of 1
                    // and true, and rows with IDs 1 and 2 give 0 and false.
                    if (Connection.GetSingleDBValueInt("COUNT(*)", "SCExtendedContractTypes"
                              ,"ExtendedContractTypeID IN (3,5)") == 0)
                    {
                        _bExtendedContractTypesEnabledValue = false;
                    }
                    else
                    {
                        _bExtendedContractTypesEnabledValue = true;
                    }
                    // Cached after one query; rows added later are not seen until ClearCache.
                    _bExtendedContractTypesEnabledCached = true;
                }
                return _bExtendedContractTypesEnabledValue;
            }
        }

        #endregion

		#region "IncludeNonBillableItemsOnTaxDetails"

		/// <summary>
		/// Indicates whether non-billable items should be included on the tax details window.
		/// </summary>
		public bool IncludeNonBillableItemsOnTaxDetails
		{
			get
			{
				if(_bIncludeNonBillableItemsOnTaxDetailsValueCached == false)
				{
					// Read from the Browser subkey under a value name carrying an "SC" prefix.
					_bIncludeNonBillableItemsOnTaxDetails = DG.DB.Utils.Core.GetRegValueEZBool
								(REG_SUBKEY_ENUM.BrowserRegKey, "SCIncludeNonBillableItemsOnTaxDetails");
					_bIncludeNonBillableItemsOnTaxDetailsValueCached = true;
				}
				return _bIncludeNonBillableItemsOnTaxDetails;
			}
		}

		#endregion

		#region "SCCallEstStartTimePercentResponseTime"

		public double SCCallEstStartTimePercentResponseTime
		{
			get
			{
				if(_bSCCallEstStartTimePercentResponseTimeCached == false)
				{
					// Stored as the raw double; this getter does not scale it.
					_dblSCCallEstStartTimePercentResponseTimeValue = DG.DB.Utils.Core.GetRegValueEZDouble(REG_SUBKEY_ENUM.ServiceRegKey, "SCCallEstStartTimePercentResponseTime");
					_bSCCallEstStartTimePercentResponseTimeCached = true;
				}
				return _dblSCCallEstStartTimePercentResponseTimeValue;
			}
		}

		#endregion
		#region "SCCallEstStartTimeAbsolute"

		public double SCCallEstStartTimeAbsolute
		{
			get
			{
				if(_bSCCallEstStartTimeAbsoluteCached == false)
				{
					// Raw double from the Service subkey, read independently of the percentage
					// setting above.
					_dblSCCallEstStartTimeAbsoluteValue = DG.DB.Utils.Core.GetRegValueEZDouble(REG_SUBKEY_ENUM.ServiceRegKey, "SCCallEstStartTimeAbsolute");
					_bSCCallEstStartTimeAbsoluteCached = true;
				}
				return _dblSCCallEstStartTimeAbsoluteValue;
			}
		}


		#endregion

		#endregion Contracting Settings
		#region Billing Settings
		#region "EnableItemContractRates"

		public bool EnableItemContractRates
		{
			get 
			{
				if(_bEnableItemContractRatesCached == false )
				{
                    // Read from the Service subkey as a plain boolean.
                    _bEnableItemContractRatesValue = DG.DB.Utils.Core.GetRegValueEZBool(REG_SUBKEY_ENUM.ServiceRegKey, "EnableItemContractRates");
					_bEnableItemContractRatesCached = true;
				}
				return _bEnableItemContractRatesValue;
			}
		}

		#endregion

		#region "EnableItemContractRates_AutoUpdateWhenBilling"

		public bool EnableItemContractRates_AutoUpdateWhenBilling
		{
			get 
			{
				if(_bEnableItemContractRates_AutoUpdateWhenBillingCached == false )
				{
					// Read separately from EnableItemContractRates; this getter does not consult
					// that flag.
					_bEnableItemContractRates_AutoUpdateWhenBillingValue = DG.DB.Utils.Core.GetRegValueEZBool(REG_SUBKEY_ENUM.ServiceRegKey, "EnableItemContractRates_AutoUpdateWhenBilling");
					_bEnableItemContractRates_AutoUpdateWhenBillingCached = true;
				}
				return _bEnableItemContractRates_AutoUpdateWhenBillingValue;	
			}
		}

		#endregion
		#region "EnableCostingOnNonInventorySalesItems"

		public bool EnableCostingOnNonInventorySalesItems
		{
			get 
			{
				if(_bEnableCostingOnNonInventorySalesItemsCached == false )
				{
					// Read from the SalesOrder subkey, while the service-items version below reads
					// the Service subkey.
					_bEnableCostingOnNonInventorySalesItemsValue = DG.DB.Utils.Core.GetRegValueEZBool(REG_SUBKEY_ENUM.SalesOrderRegKey, "EnableCostingOnNonInventorySalesItems");
					_bEnableCostingOnNonInventorySalesItemsCached = true;
				}
				return _bEnableCostingOnNonInventorySalesItemsValue;
			}
		}

		#endregion
		#region "EnableCostingOnNonInventoryServiceItems"

		public bool EnableCostingOnNonInventoryServiceItems
		{
			get 
			{
				if(_bEnableCostingOnNonInventoryServiceItemsCached == false )
				{
					// Read from the Service subkey as a plain boolean.
					_bEnableCostingOnNonInventoryServiceItemsValue = DG.DB.Utils.Core.GetRegValueEZBool(REG_SUBKEY_ENUM.ServiceRegKey, "EnableCostingOnNonInventoryServiceItems");
					_bEnableCostingOnNonInventoryServiceItemsCached = true;
				}
				return _bEnableCostingOnNonInventoryServiceItemsValue;
			}
		}

		#endregion

		#region "EnableAccrualByUsage"

		public bool EnableAccrualByUsage
		{
			get 
			{
				if(_bEnableAccrualByUsageCached == false )
				{
					// Read from the Service subkey as a plain boolean.
					_bEnableAccrualByUsageValue = DG.DB.Utils.Core.GetRegValueEZBool(REG_SUBKEY_ENUM.ServiceRegKey, "EnableAccrualByUsage");
					_bEnableAccrualByUsageCached = true;
				}
				return _bEnableAccrualByUsageValue;	
			}
		}
		#endregion

		#endregion Billing Settings

		#region "TaxFlagsCache"

		public CoSHTaxFlags TaxFlagsCache
		{
			get
			{
				// A null field is the "not loaded" marker, so ClearCache setting it to null is
				// enough to force a reload.
				if(_oTaxFlags == null)
				{
					_oTaxFlags = new CoSHTaxFlags();
					// The field is assigned before Load runs, so if Load throws, later accesses
					// return this same instance without calling Load again.
					_oTaxFlags.Load();
				}
				return _oTaxFlags;
			}
		}

		#endregion

		#region "MerchantServiceID/MerchantService"

		public int MerchantServiceID
		{
			get
			{
				if(_bMerchantServiceIDCached == false)
				{
					// Lazy read of the AR subkey value, skipped once the setter or an earlier read
					// has set the flag.
					_iMerchantServiceIDValue = DG.DB.Utils.Core.GetRegValueEZInt(REG_SUBKEY_ENUM.ARRegKey, "MerchantServiceID");
					_bMerchantServiceIDCached = true;
				}
				return _iMerchantServiceIDValue;
			}
			set
			{
				// Acts only when the value differs from the field. Setting the value the field
				// already holds, such as 0 before any read, changes nothing and leaves the flag
				// false, so the next get still reads the registry.
				if(_iMerchantServiceIDValue != value)
				{
					// The new ID is kept in memory only and marked cached, so it overrides the
					// registry until ClearCache; nothing is written back.
					_iMerchantServiceIDValue = value;
					_bMerchantServiceIDCached = true;
					_oMerchantService = null;// Clear cached object to force reload of data of changed ID value.
				}
			}
		}

		public CoARMerchantService MerchantService
		{
			get
			{
				// Loads only for a non-IDNull ID with no loaded object; reading MerchantServiceID
				// here can itself trigger the registry read. With an IDNull ID it returns the
				// current field as is.
				if(MerchantServiceID != DG.DB.Utils.Basic.IDNull && _oMerchantService == null)
				{
					_oMerchantService = new CoARMerchantService();
					// The instance is stored before Load, so a throwing Load leaves an unloaded
					// object that later calls return without retrying.
					_oMerchantService.Load(MerchantServiceID);
				}
				return _oMerchantService;
			}
		}

		#endregion

		#region "CCVaultIsReferenceOnly"

		/// <summary>
		/// An IDNull argument falls back to the CCVaultID setting; any other argument is itself
		/// compared with the ReferenceOnly enum value. For example, passing IDNull while CCVaultID
		/// equals ReferenceOnly gives true.
		/// </summary>
		public bool CCVaultIsReferenceOnly(int iVaultID)
		{
			if(iVaultID == DG.DB.Utils.Basic.IDNull)
				return this.CCVaultID == (int)ArCustCCVaultFlagEnum.ReferenceOnly; // Use registry value
			else // user vault property
				return iVaultID == (int)ArCustCCVaultFlagEnum.ReferenceOnly;
		}

		#endregion
		#region "CCVaultID/CCVault"

		public int CCVaultID
		{
			get
			{
				if(_bCCVaultIDCached == false)
				{
					// Lazy read of the AR subkey value, skipped once the setter or an earlier read
					// has set the flag.
					_iCCVaultIDValue = DG.DB.Utils.Core.GetRegValueEZInt(REG_SUBKEY_ENUM.ARRegKey, "CCVaultID");
					_bCCVaultIDCached = true;
				}
				return _iCCVaultIDValue;
			}
			set
			{
				// Same rule as MerchantServiceID: only a different value updates the field, marks
				// it cached and drops the loaded vault so it reloads for the new ID.
				if(_iCCVaultIDValue != value)
				{
					_iCCVaultIDValue = value;
					_bCCVaultIDCached = true;
					_oCCVault = null;// Clear cached object to force reload of data of changed ID value.
				}
			}
		}

		public CoARCCVault CCVault
		{
			get
			{
				// Loads only for positive IDs, a stricter test than the IDNull check used for
				// MerchantService; zero or negative IDs return the current field without loading.
				if(CCVaultID > 0 && _oCCVault == null)
				{
					_oCCVault = new CoARCCVault();
					// The instance is stored before Load, so a throwing Load leaves an unloaded
					// vault that later accesses return as is.
					_oCCVault.Load(CCVaultID);
				}
				return _oCCVault;
			}
		}

		#endregion

		#endregion Extended Properties

		#endregion public

	}
}
