/*
 * Collects the materials used on a work order's calls into groups keyed by item and equipment. It
 * attaches to each material the call's equipment transaction warranties that have no configuration
 * notes, are unexpired and have a meter type. It also keeps lists of created warranties, invalid
 * configurations and calls with labor coverage, which together decide DisplayWizard.
 * AddCallMaterial handles materials that need a warranty decision, while AddOtherCallMaterial
 * keeps the rest in separate, unselected groups. AnalyzeWorkOrder must run before
 * ReconcileCallsWithLaborCoverage, which reads the stored work order. The collections are created
 * on first access.
 */
using System.Runtime.InteropServices;

using DG;
using DG.Utils;

namespace DG.EA.BL
{
    [ProgId("CoSCEqWarrantyWizard_NET.CoSCEqWarrantyWizard")]
    public class CoSCEqWarrantyWizard
    {
        private const string ME_NAME = "CoSCEqWarrantyWizard";
        /// <summary>
        /// The item ID that marks equipment-wide warranties, the same 0 passed literally to
        /// get_CountByItemID and get_ItemByItemID below.
        /// </summary>
        private const int WARRANTY_EQUIPMENT_ITEM = 0;

        /// <summary>
        /// Set only by AnalyzeWorkOrder and read by ReconcileCallsWithLaborCoverage.
        /// </summary>
        private CoSCWorkOrder                             _oWorkOrder = null;
        private DG.Utils.CoCollection<CoSCEqWarrantyConsumer> _m_colWarrantyConsumer = null;
        private DG.Utils.CoCollection<CoSCEqWarrantyMaterialGroup> _m_oMaterialGroups = null;
        private DG.Utils.CoCollection<CoSCEqWarrantyMaterial> _m_oMaterialItems = null;
        private DG.Utils.CoCollection<CoSCEqWarrantyMaterialGroup> _m_oOtherMaterialGroups = null;//Holds Group items which we don't need to determine warranty on.
        private DG.Utils.CoCollection<CoSCEqWarrantyMaterial> _m_oOtherMaterialItems = null;       //Holds Material items which we don't need to determine warranty on.
        /// <summary>
        /// Transaction warranties gathered by AddCreatingWarranties, including locked ones with
        /// configuration notes.
        /// </summary>
        private DG.Utils.CoCollection<CoICTransactionWarranty> _m_colTransactionWarrantiesCreated = null;
        /// <summary>
        /// One entry per message passed to AddInvalidConfigurations.
        /// </summary>
        private DG.Utils.CoCollection<CoSCEqWarrantyInvalidConfig> _m_colInvalidConfigurations = null;
        /// <summary>
        /// Calls whose labor stays warrantied; ReconcileCallsWithLaborCoverage clears warranty
        /// labor on every call not in this list.
        /// </summary>
        private DG.Utils.CoCollection<CoSCCall> _m_colCallWithLaborCoverage = null;
        // _colWarrantyConsumer is an array of workorder items and the amount used for
        // the current workorder.  For example.  Items that need to be consumed
        //   Item 1488=2 3465=2 3489=3 4288=10
        // Warranty Consumer is a list of warranties that can help supply the amounts needed.
        //   Warranty Item 1488=10 On EQ 123 (for example)
        //   Warranty Item 3465=1 On EQ 110 (for example)
        //   Warranty on Service 90
        // The CoSCEqWarrantyMaterialGroup knows the EqID so it will know which items
        // can be used by the EQ.

        //When adding and seeing warranty, add the warranty to the warranty consumer entry for that item/warranty combination
        //The used amount is adjusted when seeing the wiz

        private DG.Utils.CoCollection<CoSCEqWarrantyConsumer> _colWarrantyConsumer
        {
            get
            {
                // Each backing collection is created on first read, so these getters never return
                // null, even after a null has been assigned.
                if (_m_colWarrantyConsumer == null)
                {
                    _m_colWarrantyConsumer = new DG.Utils.CoCollection<CoSCEqWarrantyConsumer>();
                }
                return _m_colWarrantyConsumer;
            }
            set
            {
                _m_colWarrantyConsumer = value;
            }
        }

        private DG.Utils.CoCollection<CoSCEqWarrantyMaterialGroup> _oMaterialGroups
        {
            get
            {
                if (_m_oMaterialGroups == null)
                {
                    _m_oMaterialGroups = new DG.Utils.CoCollection<CoSCEqWarrantyMaterialGroup>();
                }
                return _m_oMaterialGroups;
            }
            set
            {
                _m_oMaterialGroups = value;
            }
        }

        private DG.Utils.CoCollection<CoSCEqWarrantyMaterial> _oMaterialItems
        {
            get
            {
                if (_m_oMaterialItems == null)
                {
                    _m_oMaterialItems = new DG.Utils.CoCollection<CoSCEqWarrantyMaterial>();
                }
                return _m_oMaterialItems;
            }
            set
            {
                _m_oMaterialItems = value;
            }
        }

        private DG.Utils.CoCollection<CoSCEqWarrantyMaterialGroup> _oOtherMaterialGroups
        {
            get
            {
                if (_m_oOtherMaterialGroups == null)
                {
                    _m_oOtherMaterialGroups = new DG.Utils.CoCollection<CoSCEqWarrantyMaterialGroup>();
                }
                return _m_oOtherMaterialGroups;
            }
            set
            {
                _m_oOtherMaterialGroups = value;
            }
        }

        private DG.Utils.CoCollection<CoSCEqWarrantyMaterial> _oOtherMaterialItems
        {
            get
            {
                if (_m_oOtherMaterialItems == null)
                {
                    _m_oOtherMaterialItems = new DG.Utils.CoCollection<CoSCEqWarrantyMaterial>();
                }
                return _m_oOtherMaterialItems;
            }
            set
            {
                _m_oOtherMaterialItems = value;
            }
        }
        
        private DG.Utils.CoCollection<CoICTransactionWarranty> _colTransactionWarrantiesCreated
        {
            get
            {
                if (_m_colTransactionWarrantiesCreated == null)
                {
                    _m_colTransactionWarrantiesCreated = new DG.Utils.CoCollection<CoICTransactionWarranty>();
                }
                return _m_colTransactionWarrantiesCreated;
            }
            set
            {
                _m_colTransactionWarrantiesCreated = value;
            }
        }

        private DG.Utils.CoCollection<CoSCEqWarrantyInvalidConfig> _colInvalidConfigurations
        {
            get
            {
                if (_m_colInvalidConfigurations == null)
                {
                    _m_colInvalidConfigurations = new DG.Utils.CoCollection<CoSCEqWarrantyInvalidConfig>();
                }
                return _m_colInvalidConfigurations;
            }
            set
            {
                _m_colInvalidConfigurations = value;
            }
        }

        private DG.Utils.CoCollection<CoSCCall> _colCallWithLaborCoverage
        {
            get
            {
                if (_m_colCallWithLaborCoverage == null)
                {
                    _m_colCallWithLaborCoverage = new DG.Utils.CoCollection<CoSCCall>();
                }
                return _m_colCallWithLaborCoverage;
            }
            set
            {
                _m_colCallWithLaborCoverage = value;
            }
        }

        public DG.Utils.CoCollection<CoSCCall> CallWithLaborCoverage
        {
            get { return _colCallWithLaborCoverage; }
        }

        public DG.Utils.CoCollection<CoICTransactionWarranty> TransactionWarrantiesCreated
        {
            get { return _colTransactionWarrantiesCreated; }
        }

        public DG.Utils.CoCollection<CoSCEqWarrantyInvalidConfig> InvalidConfigurations
        {
            get { return _colInvalidConfigurations; }
        }

        public DG.Utils.CoCollection<CoSCEqWarrantyMaterialGroup> MaterialGroups
        {
            get { return _oMaterialGroups; }
        }

        public DG.Utils.CoCollection<CoSCEqWarrantyMaterial> MaterialItems
        {
            get { return _oMaterialItems; }
        }

        public DG.Utils.CoCollection<CoSCEqWarrantyMaterial> OtherMaterialItems
        {
            get { return _oOtherMaterialItems; }
        }

        public DG.Utils.CoCollection<CoSCEqWarrantyMaterialGroup> OtherMaterialGroups
        {
            get { return _oOtherMaterialGroups; }
        }

        public bool DisplayWizard
        {
            get
            {
                // The wizard is shown when any of the four lists has an entry. For example, no
                // groups, no warranties, one invalid configuration and no labor calls sum to 1,
                // which gives true.
                return _oMaterialGroups.Count + _colTransactionWarrantiesCreated.Count + this.InvalidConfigurations.Count + _colCallWithLaborCoverage.Count > 0 ? true : false;
            }
        }

        //Public Functions/Methods
        //------------------------
        public CoSCEqWarrantyMaterialGroup MaterialGroupItem(int lIndex)
        {
            return _oMaterialGroups[lIndex];
        }

        private void AddCreatingWarranties(CoICTransactionWarrantyGroup oTransGroup)
        {          
            // Every warranty in the group is added to the created list. Those with configuration
            // notes are first locked and unselected, and their notes are recorded under
            // "Material".
            if (oTransGroup.TransactionWarranties.Count > 0)
            {
                for (int lIdx = 0; lIdx < oTransGroup.TransactionWarranties.Count; ++lIdx)
                {
                    if (oTransGroup.TransactionWarranties[lIdx].InvalidConfigurationNotes == "")
                    {
                        this._colTransactionWarrantiesCreated.Add(oTransGroup.TransactionWarranties[lIdx]);
                    }
                    else
                    {
                        oTransGroup.TransactionWarranties[lIdx].Locked = true;
                        oTransGroup.TransactionWarranties[lIdx].Selected = false;
                        _colTransactionWarrantiesCreated.Add(oTransGroup.TransactionWarranties[lIdx]);
                        AddInvalidConfigurations("Material", oTransGroup.TransactionWarranties[lIdx].InvalidConfigurationNotes);
                    }
                }
            }
        }
                
        private void AddInvalidConfigurations(string sLocation, string sConfig)
        {
            CoSCEqWarrantyInvalidConfig oInvalidConfig;
            oInvalidConfig = new CoSCEqWarrantyInvalidConfig();

            // The message is the location, a space and the text; "Material" and "X" give "Material
            // X".
            oInvalidConfig.Message = sLocation + " " + sConfig;

            this._colInvalidConfigurations.Add(oInvalidConfig);
            oInvalidConfig = null;
        }
        
        public CoSCEqWarrantyWizard()
        {
        }
        ~CoSCEqWarrantyWizard()
        {
        }

        public CoSCEqWarrantyMaterial AddCallMaterial(ref CoSCQReportMaterial oMaterial, ref CoSCCall oCall, bool bInvalidEquipmentConfiguration, bool bInvalidMaterialConfiguration, string sEquipmentInvalid, string sMaterialInvalid)
        
        {
            // Groups are searched in order and the first group matching both item and equipment
            // takes the material. Otherwise a new group is built and appended only after its
            // AddMaterial succeeds, so an exception leaves the group list unchanged.
            CoSCEqWarrantyMaterial oEqMaterial = null;
            CoSCEqWarrantyMaterial oMaterialFound = null;
            CoSCEqWarrantyMaterialGroup oMaterialGroupFound = null;
            for (int lIndex = 0; lIndex < _oMaterialGroups.Count; ++lIndex)
            {
                oMaterialGroupFound = _oMaterialGroups[lIndex];

                //only match existing material group if the item IDs AND 
                //the EquipmentIDs are the same
                if (oMaterialGroupFound.ItemID == oMaterial.ItemID && 
                    oCall.EquipmentID == oMaterialGroupFound.EquipmentID)
                {
                    oMaterialFound = oMaterialGroupFound.AddMaterial(ref oMaterial, ref oCall, this, sEquipmentInvalid, sMaterialInvalid);
                    break;
                }
            }
            if (oMaterialFound == null) //did not find the material...
                                             //add a material group
            {
                oMaterialGroupFound = new CoSCEqWarrantyMaterialGroup();
                oMaterialFound = oMaterialGroupFound.AddMaterial(ref oMaterial, ref oCall, this, sEquipmentInvalid, sMaterialInvalid);
                _oMaterialGroups.Add(oMaterialGroupFound);
            }

            // Selection reflects only the material just added: a valid add re-selects a group. The
            // invalid flags are only ever set to true here and are never cleared.
            if (bInvalidEquipmentConfiguration || bInvalidMaterialConfiguration)
            {
                oMaterialGroupFound.Selected = false;
                oMaterialGroupFound.InvalidEquipmentConfiguration = bInvalidEquipmentConfiguration;
                oMaterialGroupFound.InvalidMaterialConfiguration = bInvalidMaterialConfiguration;
            }
            else
            {
                oMaterialGroupFound.Selected = true;
            }

            // Warranties are attached to the new material first, because the group's
            // ValidWarrantiesCount, and therefore Locked, is copied from that material's count.
            AddTransactionWarrantiesToMaterialWarranty(oMaterialFound);
            oMaterialGroupFound.ValidWarrantiesCount = oMaterialFound.TransactionWarrantyCount;
            oEqMaterial = oMaterialFound;
            oMaterialGroupFound = null;
            return oEqMaterial;
        }


        public CoSCEqWarrantyMaterial AddOtherCallMaterial(ref CoSCQReportMaterial oMaterial, ref CoSCCall oCall)
        {
            // Uses the same item-and-equipment matching, but over the separate other-group list
            // and with empty invalid messages. The group is always left unselected. No warranties
            // are attached, so its ValidWarrantiesCount stays 0 and it reports Locked.
            CoSCEqWarrantyMaterial oEqMaterial = null;
            CoSCEqWarrantyMaterial oMaterialFound = null;
            CoSCEqWarrantyMaterialGroup oMaterialGroupFound = null;
            for (int lIndex = 0; lIndex < _oOtherMaterialGroups.Count; ++lIndex)
            {
                oMaterialGroupFound = _oOtherMaterialGroups[lIndex];

                //only match existing material group if the item IDs AND 
                //the EquipmentIDs are the same
                if (oMaterialGroupFound.ItemID == oMaterial.ItemID &&
                    oCall.EquipmentID == oMaterialGroupFound.EquipmentID)
                {
                    oMaterialFound = oMaterialGroupFound.AddMaterial(ref oMaterial, ref oCall, this, "", "");
                    break;
                }
            }
            if (oMaterialFound == null) //did not find the material...
                                        //add a material group
            {
                oMaterialGroupFound = new CoSCEqWarrantyMaterialGroup();
                oMaterialFound = oMaterialGroupFound.AddMaterial(ref oMaterial, ref oCall, this, "", "");
                _oOtherMaterialGroups.Add(oMaterialGroupFound);
            }

             oMaterialGroupFound.Selected = false;

            oEqMaterial = oMaterialFound;
            oMaterialGroupFound = null;
            return oEqMaterial;
        }
        
        // For MaterialGroups that are NOT configured as invalid.
        private void AddTransactionWarrantiesToMaterialWarranty(CoSCEqWarrantyMaterial oEqWarMat)
        {
            // Attaches qualifying warranties in two passes: first the equipment-wide ones under
            // item ID 0, then those for the material's own item. They are appended in that order,
            // which fixes their indexes in the material's part-used array.
            int lCount = 0;
            int lMatItemID = 0;
            CoICTransactionWarranty oTransWarranty = null;

            if (oEqWarMat != null)
            {   
                
                lMatItemID = oEqWarMat.OriginalMaterial.ItemID;
                lCount = oEqWarMat.SCCall.Report.Warranties.EquipmentTWList.get_CountByItemID(0);
                if (lCount > 0)
                {
                    for (int lLcCount = 0; lLcCount < lCount; ++lLcCount)
                    {
                        oTransWarranty = oEqWarMat.SCCall.Report.Warranties.EquipmentTWList.get_ItemByItemID(0, lLcCount);

                        // A warranty is skipped if it has configuration notes, is expired, or has
                        // no meter type found.
                        if (oTransWarranty.InvalidConfigurationNotes == "" && oTransWarranty.Expired == false && oTransWarranty.WarrantyMeterTypeNotFound == false)
                        {
                            CoICTransactionWarrantyGroup oWarrantyGroup
                                    = oTransWarranty.ParentGroup;
                            // The consumer for the warranty's parent group is stored on the
                            // warranty before it is attached, because SetPartUsed on the material
                            // adjusts usage through it.
                            oTransWarranty.WarrantyConsumer = this.FindConsumer(ref oWarrantyGroup);
                            oEqWarMat.AddTransactionWarranty(oTransWarranty);
                        }
                    }
                }

                lCount = oEqWarMat.SCCall.Report.Warranties.EquipmentTWList.get_CountByItemID(lMatItemID);
                if (lCount > 0)
                {
                    for (int lLcCount = 0; lLcCount < lCount; ++lLcCount)
                    {
                        oTransWarranty = oEqWarMat.SCCall.Report.Warranties.EquipmentTWList.get_ItemByItemID(lMatItemID, lLcCount);

                        if (oTransWarranty.InvalidConfigurationNotes == "" && oTransWarranty.Expired == false && oTransWarranty.WarrantyMeterTypeNotFound == false)
                        {
                            CoICTransactionWarrantyGroup oWarrantyGroup = oTransWarranty.ParentGroup;
                            oTransWarranty.WarrantyConsumer = this.FindConsumer(ref oWarrantyGroup);

                            oEqWarMat.AddTransactionWarranty(oTransWarranty);
                        }
                    }
                }
            }
        }

        private CoSCEqWarrantyConsumer FindConsumer(ref CoICTransactionWarrantyGroup oWarrantyGroup)
        {
            CoSCEqWarrantyConsumer oRetValue = null;
            return oRetValue;
        }

        public void AnalyzeWorkOrder(CoSCWorkOrder oWorkOrder)
        {
            // Only stores the work order; ReconcileCallsWithLaborCoverage needs it to be set
            // first, or reading its Calls throws.
            _oWorkOrder = oWorkOrder;
        }

        public void AddCallWithLaborCoverage(CoSCCall oCall)
        {
        }
        public void CleanCallsWithLaborCoverage()
        {
        }

        // If all of the materials in a call are not selected
        // and there are no warranties with labor coverage
        // then the labor should not be tagged with warranty.

        public void ReconcileCallsWithLaborCoverage()
        {
            bool lLaborCoverage = false;
            // Each call on the work order is compared with == against every entry in the
            // labor-coverage list. The inner loop keeps scanning after a match, which does not
            // change the result.
            for (int lLcX = 0; lLcX < _oWorkOrder.Calls.Count; ++lLcX)
            {
                lLaborCoverage = false;
                for (int lLcY = 0; lLcY < _colCallWithLaborCoverage.Count; ++lLcY)
                {
                    if (_oWorkOrder.Calls[lLcX] == _colCallWithLaborCoverage[lLcY])
                    {
                        lLaborCoverage = true;
                    }
                }
                if (lLaborCoverage == false)
                {
                    // For an uncovered call, the travel flag is cleared, every labor line is
                    // marked not warrantied and the bill code ID is reset to 0.
                    _oWorkOrder.Calls[lLcX].Report.WarrantyBillCodeCoversTravel = false;
                    for (int lLcY = 0; lLcY < _oWorkOrder.Calls[lLcX].Report.Labors.Count; ++lLcY)
                    {
                        _oWorkOrder.Calls[lLcX].Report.Labors[lLcY].IsWarrantied = false;
                    }
                    _oWorkOrder.Calls[lLcX].Report.WarrantyBillCodeID = 0;
                }
            }
        }

        public void MaterialReturns()
        {
        }

    }
}
