/*
 * Groups wizard material lines that share one item ID and one equipment ID. It totals their
 * quantity after conversion and records whether the call's equipment warranty list offers part or
 * labor coverage for the item itself or for the whole equipment. The first AddMaterial fixes the
 * group's item, equipment, invalid-configuration messages and owning wizard; later adds must match
 * the same item and equipment or they throw. Locked is derived from ValidWarrantiesCount, which
 * the wizard sets after attaching warranties. The coverage flags feed the text properties used in
 * a report.
 */
using System;
using System.Runtime.InteropServices;

using DG;

namespace DG.EA.BL
{
    [ProgId("CoSCEqWarrantyMaterialGroup_NET.CoSCEqWarrantyMaterialGroup")]
    public class CoSCEqWarrantyMaterialGroup : DG.Utils.ICoCollectable
    {
        private const string ME_NAME = "CoSCEqWarrantyMaterialGroup";

        /// <summary>
        /// Detail lines added by AddMaterial, created on first read through _ColDetail.
        /// </summary>
        private DG.Utils.CoCollection<CoSCEqWarrantyMaterial> _m_ColDetail = null;

        /// <summary>
        /// Zero means no material has been added yet; AddMaterial uses this as its first-add test.
        /// </summary>
        private int _lItemID = 0;
        private int _lEquipmentID = 0;
        private string _sEquipmentNumber = string.Empty;
        private bool _bSelected = false;
        /// <summary>
        /// Set by the wizard from the latest material's warranty count; zero makes Locked true.
        /// </summary>
        private int _lValidWarrantiesCount = 0;
        /// <summary>
        /// Running total of each material's Quantity times ConvFactor, converted to int at every
        /// add.
        /// </summary>
        private int _lQuantity = 0;
        private bool _bInvalidEquipmentConfiguration = false; // shows whether the equipment mpa is configured correctly.
        private bool _bInvalidMaterialConfiguration = false; // shows whether the material mpa is configured correctly.
        /// <summary>
        /// Invalid-configuration messages taken from the first add only; InvalidConfigurationNotes
        /// joins them.
        /// </summary>
        private string _sMaterialInvalid = string.Empty;
        private string _sEquipmentInvalid = string.Empty;
        private bool _bItemWarrantyPartCoverage = false;
        private bool _bItemWarrantyLaborCoverage = false;
        private bool _bEquipmentWarrantyPartCoverage = false;
        private bool _bEquipmentWarrantyLaborCoverage = false;
        private CoSCEqWarrantyWizard _oParent = null;

        //Public Properties
        //-----------------
        private DG.Utils.CoCollection<CoSCEqWarrantyMaterial> _ColDetail
        {
            get
            {
                if (_m_ColDetail == null)
                {
                    _m_ColDetail = new DG.Utils.CoCollection<CoSCEqWarrantyMaterial>();
                }
                return _m_ColDetail;
            }
            set
            {
                _m_ColDetail = value;
            }
        }

        public string InvalidConfigurationNotes
        {
            // The equipment message comes first, then a comma, then the material message. Either
            // one alone is returned unchanged, and both empty give "". For example, "E1" and "M1"
            // give "E1,M1".
            get
            {
                string sMessage = string.Empty;
                if (this._sEquipmentInvalid.Length == 0 && this._sMaterialInvalid.Length == 0)
                {
                    sMessage = "";
                }
                else if (this._sEquipmentInvalid.Length == 0)
                {
                    if (this._sMaterialInvalid.Length != 0)
                    {
                        sMessage = this._sMaterialInvalid;
                    }
                }
                else
                {
                    sMessage = this._sEquipmentInvalid;
                    if (this._sMaterialInvalid.Length != 0)
                    {
                        sMessage = sMessage + "," + this._sMaterialInvalid;
                    }
                }
                
                return sMessage;
            }
        }

        //Is Locked if not valid for warranty purposes.
        public bool Locked
        {
            // A group with no valid warranties attached is locked.
            get { return this._lValidWarrantiesCount == 0; }
        }

        public bool Selected
        {
            get { return this._bSelected; }
            set { this._bSelected = value; }
        }

        public bool InvalidEquipmentConfiguration
        {
            get { return this._bInvalidEquipmentConfiguration; }
            set { this._bInvalidEquipmentConfiguration = value; }
        }

        public bool InvalidMaterialConfiguration
        {
            get { return this._bInvalidMaterialConfiguration; }
            set { this._bInvalidMaterialConfiguration = value; }
        }

        public int Quantity
        {
            get { return this._lQuantity; }
        }

        public int ValidWarrantiesCount
        {
            get { return _lValidWarrantiesCount; }
            set { _lValidWarrantiesCount = value; }
        }

        //Used for Report
        public string ItemWarrantyCoverage
        {
            get
            {
                // Builds "Parts", "Labor", "Parts/Labor" or an empty string; the slash is added
                // only when both flags are set.
                string sValue = string.Empty;

                if (_bItemWarrantyPartCoverage == true)
                {
                    sValue = "Parts";
                }
                if (_bItemWarrantyPartCoverage == true && _bItemWarrantyLaborCoverage == true)
                {
                    sValue = sValue + "/";
                }
                if (_bItemWarrantyLaborCoverage == true)
                {
                    sValue = sValue + "Labor";
                }
                return sValue; 
            }
        }

        public string EquipmentWarrantyCoverage
        {
            get
            {
                // Same text rules as ItemWarrantyCoverage, applied to the equipment-wide flags.
                string sValue = string.Empty;

                if (_bEquipmentWarrantyPartCoverage == true)
                {
                    sValue = "Parts";
                }
                if (_bEquipmentWarrantyPartCoverage == true && _bEquipmentWarrantyLaborCoverage == true)
                {
                    sValue = sValue + "/";
                }
                if (_bEquipmentWarrantyLaborCoverage == true)
                {
                    sValue = sValue + "Labor";
                }

                return sValue; 
           }
        }

        public bool ItemWarrantyPartCoverage
        {
            get { return _bItemWarrantyPartCoverage; } 
        }

        public bool ItemWarrantyLaborCoverage
        {
            get { return _bItemWarrantyLaborCoverage; }
        }

        public bool EquipmentWarrantyPartCoverage
        {
            get { return _bEquipmentWarrantyPartCoverage; }
        }

        public bool EquipmentWarrantyLaborCoverage
        {
            get { return _bEquipmentWarrantyLaborCoverage; }
        }

        public int ItemID
        {
            get { return _lItemID; }
        }

        public int EquipmentID
        {
            get { return _lEquipmentID; }
        }

        public string EquipmentNumber
        {
            get { return _sEquipmentNumber;}
        }

        public int ID
        {
            // Returns the item ID, so ID and ItemID always agree.
            get { return _lItemID; }
        }

        public CoSCEqWarrantyMaterial AddMaterial(ref CoSCQReportMaterial oMaterial, ref CoSCCall oCall, CoSCEqWarrantyWizard oEQW, string sEquipmentInvalid, string sMaterialInvalid)
        {
            // Creates and initialises a detail line for the material, adds its converted quantity
            // and refreshes the coverage flags. It then appends the detail and returns that same
            // instance.
            CoSCEqWarrantyMaterial oDetail;

            oDetail = new CoSCEqWarrantyMaterial();

            // On the first add, the group takes its item and equipment identity, both messages and
            // the parent wizard from this call. Later adds keep these values and ignore the
            // message arguments.
            if (_lItemID == 0)         // on first add?          
                {
                    _lItemID = oMaterial.ItemID;
                    _lEquipmentID = oCall.EquipmentID;
                    _sEquipmentNumber = oCall.EquipNumber;
                    _sMaterialInvalid = sMaterialInvalid;
                    _sEquipmentInvalid = sEquipmentInvalid;
                    
            	_oParent = oEQW ;
                }
            else
            {
                // Has to be same item and equipment on first add?          
                if (_lItemID != oMaterial.ItemID || _lEquipmentID != oCall.EquipmentID)
                {
                        // A material for a different item or equipment is rejected before anything
                        // is changed, so the group's total and detail list stay as they were.
                        throw new Exception(32768 + ", "
                                    + ", ItemID does not match the group."
                                    + ", " + ", ");
                }
            }

            oDetail.Init(oMaterial, oCall, this);

            // Each add contributes Quantity times ConvFactor; a quantity of 3 with a factor of 12
            // adds 36.
            _lQuantity = System.Convert.ToInt32(_lQuantity + (oMaterial.Quantity * oMaterial.ConvFactor));

            //The following are summary fields to say whether part/labor is available as warranty for either
            //the specific item or the equipment as a whole - used during the report


            //only update these fields if necessary ie. only if they are not already
            //set for this material, and if the warranty part is not blank


            //if part is blank, leave false
            //otherwise, if correct part used for warranty, available = true
            if (this._bItemWarrantyPartCoverage == false &&
                oCall.Report.Warranties.EquipmentTWList.get_CountByItemID(oMaterial.ItemID) > 0)
            {
                //IC fields are bools, so save the or'ing here
                this._bItemWarrantyPartCoverage = this._bItemWarrantyPartCoverage ||
                    oCall.Report.Warranties.EquipmentTWList.get_PartCoverage(oMaterial.ItemID)
                    ;
                // The labor flag is refreshed only inside the part-coverage guard. Once part
                // coverage is true, later materials no longer change the item labor flag.
                this._bItemWarrantyLaborCoverage = this._bItemWarrantyLaborCoverage ||
                    oCall.Report.Warranties.EquipmentTWList.get_LaborCoverage(oMaterial.ItemID)
                    ;
            }
            // Item ID 0 asks the warranty list for warranties on the equipment as a whole rather
            // than on one item. The guard works the same way as the item check above.
            if (this._bEquipmentWarrantyPartCoverage == false &&
                oCall.Report.Warranties.EquipmentTWList.get_CountByItemID(0) > 0)
            {
                    this._bEquipmentWarrantyPartCoverage = this._bEquipmentWarrantyPartCoverage ||
                    oCall.Report.Warranties.EquipmentTWList.get_PartCoverage(0)
                    ;
                    this._bEquipmentWarrantyLaborCoverage = this._bEquipmentWarrantyLaborCoverage ||
                    oCall.Report.Warranties.EquipmentTWList.get_LaborCoverage(0)
                    ;
            }
            // The detail is stored only after the identity check and flag updates have succeeded.
            this._ColDetail.Add(oDetail);
            return oDetail;
        }

        public CoSCEqWarrantyMaterial Item(int lIndex)
        {
            // Returns the detail at the given position, in the order the materials were added.
            return _ColDetail[lIndex];
        }

        public int Count
        {
            get { return _ColDetail.Count; }
        }
        //Public Functions/Methods
        //------------------------
        public CoSCEqWarrantyMaterialGroup()
        {
            // The constructor runs the same reset as InitializeValues, so a new group starts with
            // item ID 0 and takes the first-add branch.
            InitializeValues();
        }

        ~CoSCEqWarrantyMaterialGroup()
        {
        }

        public void InitializeValues()
        {
            // Resets the item ID, selection, the four coverage flags and the quantity. The
            // equipment fields, messages, parent and detail list are not touched here.
            _lItemID = 0;
            _bSelected = false;
            _bItemWarrantyPartCoverage = false;
            _bItemWarrantyLaborCoverage = false;
            _bEquipmentWarrantyPartCoverage = false;
            _bEquipmentWarrantyLaborCoverage = false;
            _lQuantity = 0;
        }

        public void Dispose()
        {
           // Setting the detail collection to null means a later Count or Item call works on a
           // new, empty collection.
           _ColDetail = null;
           _oParent = null;
        }

    }
}
