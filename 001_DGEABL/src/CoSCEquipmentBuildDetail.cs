/*
 * One line of an equipment build: an item or equipment component with quantity, serial, location
 * and cost, filled by CoSCEquipmentBuild.Load and written by its Save. Its entry type depends on
 * whether the line carries equipment, the sign of Quantity and whether an order bin is linked.
 * That type is passed to SC_GetLinkedEquipment when the linked equipment is first fetched and
 * cached. CoSCEquipmentBuild.LoadTrackingEquipments reads that equipment for each line with an
 * EquipmentID above 0.
 */
using System;
using DG.Utils;
using System.Data.SqlClient;

using DG.DB;
using DG.DB.Utils;
using DG.Environment;
using DG.Exceptions;

using static DG.DB.Utils.Basic;

namespace DG.EA.BL
{
    /// <summary>
    /// Equipment build details
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoSCEquipmentBuildDetail_NET.CoSCEquipmentBuildDetail")]
    public class CoSCEquipmentBuildDetail : ICoCollectable
    {
        #region "     Structure:  Constructors, Destructor, & Regions    "

        //-</ Private CONSTANTS >------------------------------------------

        private const string ME_NAME = "CoSCEquipmentBuildDetail";

        //-</ Private Variables, Local to Instance >------------------------

        private int _lBuildID;
        /// <summary>
        /// Greater than 0 marks a line tied to equipment: Load then shows the equipment's serial,
        /// and Serialized_EntryTypeID and tracking treat the line as equipment.
        /// </summary>
        private int _lEquipmentID;
        private int _lItemID;
        private int _lQuantity;
        private string _sSerialNumber = string.Empty;
        private bool _bConsumed;
        private int _lWarehouseID;
        private int _lMfgMaterialDetailID;
        private int _lTransferDetailID;
        private int _lBinID;
        private int _lDestBinID;
        private currency _cCost = (currency)0;
        public int StockTypeID { get; set; }

        /// <summary>
        /// Public auto-property backing SODetailBinID; both read and write the same value, and
        /// IDNull means no order link.
        /// </summary>
        public int _iSODetailBinID { get; set; } = IDNull;
        /// <summary>
        /// Cached result of get_Equipment, kept until ClearEquipment.
        /// </summary>
        private CoSCEquipment _oSCEquipment;
        /// <summary>
        /// Passed by reference to SC_GetLinkedEquipment; set by get_Equipment(true) and reset by
        /// ClearEquipment.
        /// </summary>
        private bool _bFirstEquipCalled;

        #endregion //Structure

        #region "     Properties    "
        public int BuildID
        {
            get
            {
                return _lBuildID;
            }
            set
            {
                _lBuildID = value;
            }
        }

        public int EquipmentID
        {
            get
            {
                return _lEquipmentID;
            }
            set
            {
                _lEquipmentID = value;
            }
        }

        public int ItemID
        {
            get
            {
                return _lItemID;
            }
            set
            {
                _lItemID = value;
            }
        }

        public int Quantity
        {
            get
            {
                return _lQuantity;
            }
            set
            {
                _lQuantity = value;
            }
        }

        public string SerialNumber
        {
            get
            {
                return _sSerialNumber;
            }
            set
            {
                _sSerialNumber = value;
            }
        }

        public bool Consumed
        {
            get
            {
                return _bConsumed;
            }
            set
            {
                _bConsumed = value;
            }
        }

        public int WarehouseID
        {
            get
            {
                return _lWarehouseID;
            }
            set
            {
                _lWarehouseID = value;
            }
        }

        public int BinID
        {
            get
            {
                return _lBinID;
            }
            set
            {
                _lBinID = value;
            }
        }

        public int DestBinID
        {
            get
            {
                return _lDestBinID;
            }
            set
            {
                _lDestBinID = value;
            }
        }

        public currency Cost
        {
            get
            {
                return _cCost;
            }
            set
            {
                _cCost = value;
            }
        }


        public int MfgMaterialDetailID
        {
            get
            {
                return _lMfgMaterialDetailID;
            }
            set
            {
                _lMfgMaterialDetailID = value;
            }
        }

        public int TransferDetailID
        {
            get
            {
                return _lTransferDetailID;
            }
            set
            {
                _lTransferDetailID = value;
            }
        }

        public int SODetailBinID
        {
            get
            {
                return _iSODetailBinID;
            }
            set
            {
                _iSODetailBinID = value;
            }
        }

        public string Item { get; set; } = string.Empty;

        public string ItemDescription { get; set; } = string.Empty;

        public string EquipmentNumber { get; set; } = string.Empty;

        public string MakeName { get; set; } = string.Empty;

        public string ModelName { get; set; } = string.Empty;

        public string WarehouseDesc { get; set; } = string.Empty;

        public string BinDesc { get; set; } = string.Empty;

        /// <summary>
        /// Example: EquipmentID 5 with Quantity 1 and no order bin gives 111; Quantity -1 with
        /// SODetailBinID set gives 115; EquipmentID 0 gives IDNull whatever the quantity. Quantity
        /// 0 counts as non-negative.
        /// </summary>
        public int Serialized_EntryTypeID
        {
            get
            {
                if (_lEquipmentID > 0)  // Must be equipment
                {
                    if (Quantity >=0)
                    {
                        // Exisiting Entry Type 
                        if (SODetailBinID == Basic.IDNull)
                        {
                            return 111;
                        }
                        else
                        {
                            return 114;
                        }
                    }
                    else
                    {
                        // They are trying to remove equipment! Debit equipment
                        if (SODetailBinID == Basic.IDNull)
                        {
                            return 112;
                        }
                        else
                        {
                            return 115;
                        }
                    }
                }
                else
                {
                    return IDNull;
                }
            }
        }

        #endregion // Properties


        #region "     Methods: Public    "

        /// <summary>
        /// Fetches the linked equipment once by ItemID, SerialNumber, EquipmentID and the current
        /// entry type, then returns the cache; changing those values later has no effect until
        /// ClearEquipment is called.
        /// </summary>
        public CoSCEquipment  get_Equipment(bool bPosting)
        {
            if (bPosting)
            {
                _bFirstEquipCalled = true;
            }
            if (null == _oSCEquipment)
            {
                SCLibrary.SC_GetLinkedEquipment(ItemID, Serialized_EntryTypeID, ref _bFirstEquipCalled, ref _oSCEquipment, SerialNumber, Basic.IDNull, _lEquipmentID, "");
            }
            return _oSCEquipment;
        }
        public CoSCEquipment get_Equipment()
        {
            return get_Equipment(false);
        }

        /// <summary>
        /// Calls Clear on the cached equipment before dropping it and resets the flag, so the next
        /// get_Equipment fetches again.
        /// </summary>
        public void ClearEquipment()
        {
            if (null != _oSCEquipment)
            {
                _oSCEquipment.Clear();
            }
            _oSCEquipment = null;
            _bFirstEquipCalled = false;
        }

        #endregion // Methods

        #region "Destructor  "

        /// <summary>
        /// Finalizer: only clears the cached equipment.
        /// </summary>
        ~CoSCEquipmentBuildDetail()
        {
            ClearEquipment();
        }

        #endregion
    }
}
