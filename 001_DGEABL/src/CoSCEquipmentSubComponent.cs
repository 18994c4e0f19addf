/*
 * Represents one row of SCEquipmentSubcomponents: a child, given either as a piece of equipment or
 * as an inventory item, attached to a parent equipment with a quantity, serial number, consumed
 * flag and cost. LoadFromSubcmpID or LoadFromChildEquipID fill it and record the loaded quantity,
 * consumed flag and ID as originals, so ChangeQuantity, ConsumptionHasChanged and IsDirty can
 * report edits. Save sends the current values and the quantity change to SC_SaveSubComponent
 * inside a transaction and takes back the returned identity. The child equipment and its own
 * subcomponents are loaded lazily and released by Clear, while Assign and Clone copy state between
 * instances.
 */
using System;
using DG.DB.Utils;
using DG.DB;
using DG.Utils;
using DG.Exceptions;
using System.Runtime.InteropServices;

namespace DG.EA.BL
{
    [ProgId("CoSCEquipmentSubComponent_NET.CoSCEquipmentSubComponent")]
    public class CoSCEquipmentSubComponent : ICoCollectable
    {
        private const string ME_NAME = "CoSCSubcomponents";
        private int _lSubcomponentID;
        /// <summary>
        /// Copy of the ID taken at load or by SetOrigSubComponentID, so RevertSubComponentID can
        /// restore it after Save replaces _lSubcomponentID.
        /// </summary>
        private int _lOrigSubcomponentID;
        /// <summary>
        /// Starts at 1 for a new object; the load methods overwrite it from the Quantity column.
        /// </summary>
        private int _iQuantity = 1;
        private int _lParentEquipmentID;
        private int _lChildEquipmentID;
        private int _lChildItemID;
        private bool _bPermanent;
        /// <summary>
        /// Quantity as loaded, the base for ChangeQuantity; a new object has 0 here, so with the
        /// default quantity of 1 its ChangeQuantity is 1.
        /// </summary>
        private int _iOrigQuantity;
        private string _sSerialNumber = string.Empty;
        private bool _bDeleted;
        private bool _bAdded;
        private bool _bUpdated;

        // bunch of properties we need for the PFG
        private string _sModelName = string.Empty;
        private string _sMakeName = string.Empty;
        private string _sItemDescription = string.Empty;
        private string _sItem = string.Empty;
        private string _sEquipmentNumber = string.Empty;
        private bool _bSerialized;
        private int _lSerialID;
        private bool _bStocked;
        private bool _bConsumed;
        private bool _bOrigConsumed;
        private currency _cCost = (currency)0;
        private int _lWarehouseID;
        /// <summary>
        /// WarehouseTypeID and BranchID start at Basic.IDNull rather than 0.
        /// </summary>
        private int _lWarehouseTypeID = Basic.IDNull;
        private int _lBinID;
        private int _lAssetID;
        private double _dblMatchedQuantity;
        private int _iBranchID = Basic.IDNull;
        private double _dblSOShippedQuantity;
        /// <summary>
        /// Lazily loaded child objects, kept until Clear releases them.
        /// </summary>
        private CoSCEquipment _ChildEquipment;
        private CoSCEquipmentSubComponents _ChildSubcomponents;
        private string _sLinkedTransactionNumber = "";
        private int _iSOID = Basic.IDNull;
        private int _iSODetailBinID = Basic.IDNull;
        public bool OverrideCost { get; set; } = false;
        public currency InventoryRemovalCost { get; set; } = (currency)0;
        public currency AssetCostOrBasisRemovalCost { get; set; } = (currency)0;
        public currency AssetAccumDeprRemovalCost { get; set; } = (currency)0;

        public CoSCEquipment ChildEquipment
        {
            get
            {
                // Loads only when a child equipment ID is set, so with ChildEquipmentID 0 this
                // returns null. The loaded object is kept and returned on later reads without
                // reloading, even if ChildEquipmentID changes afterwards.
                if ((_ChildEquipment == null) && (_lChildEquipmentID != 0))
                {
                    _ChildEquipment = CoDBUtilities.cocn.SC.CreateEquipment();
                    _ChildEquipment.Load(_lChildEquipmentID);

                }
                return _ChildEquipment;
            }
        }
        /// <summary>
        /// Returns the child equipment's own subcomponents, or null. On the first call it loads
        /// them for _lChildEquipmentID; a non-empty result is cached, and an empty one is cached
        /// only when bCreateIfEmpty is true, otherwise it is dropped so the next call queries
        /// again. Example: a first call with true on a child that has none returns an empty
        /// collection, and every later call takes the cached-empty branch and returns null.
        /// </summary>
        public CoSCEquipmentSubComponents get_ChildSubcomponents(bool bCreateIfEmpty)
        {
            CoSCEquipmentSubComponents ret = null;
            if (_ChildSubcomponents != null)
            {
                if (_ChildSubcomponents.Count > 0)
                {
                    ret = _ChildSubcomponents;
                }
                else
                {
                    // An empty cached collection returns null, whatever bCreateIfEmpty was.
                    ret = null;
                }
            }
            else
            {
                _ChildSubcomponents = new CoSCEquipmentSubComponents();
                // A failed Load leaves nothing cached, so the next call tries again.
                if (!_ChildSubcomponents.Load(_lChildEquipmentID)) _ChildSubcomponents = null;
                // The | is a non-short-circuit OR on two bools; both sides are evaluated, but the
                // result is the same as with ||.
                if (_ChildSubcomponents != null && (_ChildSubcomponents.Count > 0 | bCreateIfEmpty))
                {
                    ret = _ChildSubcomponents;
                }
                else if (_ChildSubcomponents != null)
                {
                    _ChildSubcomponents.Clear();
                    _ChildSubcomponents = null;
                }
            }
            return ret;
        }
        /// <summary>
        /// Same as passing false: an empty result comes back as null and is not cached.
        /// </summary>
        public CoSCEquipmentSubComponents get_ChildSubcomponents()
            { return get_ChildSubcomponents(false);}
        public bool Serialized
        {
            get { return _bSerialized; }
            set { _bSerialized = value; }
        }
        public bool Stocked
        {
            get { return _bStocked; }
            set { _bStocked = value; }
        }
        public bool Permanent
        {
            get { return _bPermanent; }
            set { _bPermanent = value; }
        }
        public int Quantity
        {
            get { return _iQuantity; }
            set { _iQuantity = value; }
        }
        public int OrigQuantity
        {
            get { return _iOrigQuantity; }
            set { _iOrigQuantity = value; }
        }
        public int ChangeQuantity
        {
            // Positive when the quantity rose since load: loaded as 3 and set to 5 gives 2, set to
            // 1 gives -2. Save passes this to the procedure along with the new quantity.
            get { return (this.Quantity - _iOrigQuantity); }
        }
        public int AssetID
        {
            get { return _lAssetID; }
            set { _lAssetID = value; }
        }
        public string ModelName
        {
            get { return _sModelName; }
            set { _sModelName = value; }
        }
        public string MakeName
        {
            get { return _sMakeName; }
            set { _sMakeName = value; }
        }
        public string ItemDescription
        {
            get { return _sItemDescription; }
            set { _sItemDescription = value; }
        }
        public string SerialNumber
        {
            get { return _sSerialNumber; }
            set { _sSerialNumber = value; }
        }
        public string EquipmentNumber
        {
            get { return _sEquipmentNumber; }
            set { _sEquipmentNumber = value; }
        }
        public string Item
        {
            get { return _sItem; }
            set { _sItem = value; }
        }
        public bool Deleted
        {
            get { return _bDeleted; }
            set { _bDeleted = value; }
        }
        public bool Added
        {
            get { return _bAdded; }
            set { _bAdded = value; }
        }
        public bool Updated
        {
            get { return _bUpdated; }
            set { _bUpdated = value; }
        }
        public int SubComponentID
        {
            get { return _lSubcomponentID; }
            set { _lSubcomponentID = value; }
        }
        public int ParentEquipmentID
        {
            get { return _lParentEquipmentID; }
            set { _lParentEquipmentID = value; }
        }
        public int ChildEquipmentID
        {
            get { return _lChildEquipmentID; }
            set { _lChildEquipmentID = value; }
        }
        public int ChildItemID
        {
            get { return _lChildItemID; }
            set { _lChildItemID = value; }
        }
        public bool Consumed
        {
            get { return _bConsumed; }
            set { _bConsumed = value; }
        }
        public bool OrigConsumed
        {
            get { return _bOrigConsumed; }
            set { _bOrigConsumed = value; }
        }
        public bool ConsumptionHasChanged
        {
            get { return (_bConsumed != _bOrigConsumed) ? true : false; }
        }
        public currency Cost
        {
            get { return _cCost; }
            set { _cCost = value; }
        }
        public int WarehouseID
        {
            get { return _lWarehouseID; }
            set { _lWarehouseID = value; }
        }
        public int WarehouseTypeID 
        {
            get { return _lWarehouseTypeID; }
            set { _lWarehouseTypeID = value; }
        }
        public int BinID
        {
            get { return _lBinID; }
            set { _lBinID = value; }
        }
        public int BranchID
        {
            get { return _iBranchID; }
            set { _iBranchID = value; }
        }
        public int SerialID
        {
            get { return _lSerialID; }
            set { _lSerialID = value; }
        }
        public int SOID
        {
            get { return _iSOID; }
            set { _iSOID = value; }
        }
        public int SODetailBinID
        {
            get { return _iSODetailBinID; }
            set { _iSODetailBinID = value; }
        }
        public double SOShippedQuantity
        {
            get { return _dblSOShippedQuantity; }
            set { _dblSOShippedQuantity = value; }
        }
        public string LinkedTransactionNumber
        {
            get { return _sLinkedTransactionNumber; }
            set { _sLinkedTransactionNumber = value; }
        }
        public double MatchedQuantity
        {
            get { return _dblMatchedQuantity; }
            set { _dblMatchedQuantity = value; }
        }
        public bool IsDirty
        {
            // Any of the three flags or a non-zero ChangeQuantity makes the object dirty;
            // ConsumptionHasChanged and Cost are not part of this test, so toggling Consumed alone
            // leaves IsDirty false.
            get { return (Deleted || Added || Updated || ChangeQuantity != 0); }
        }
        public void Clear()
        {
            // Calls each cached child's own Clear before dropping the reference, so the next read
            // of ChildEquipment or get_ChildSubcomponents loads again.
            if (_ChildEquipment != null)
            {
                _ChildEquipment.Clear();
                _ChildEquipment = null;
            }
            if (_ChildSubcomponents != null)
            {
                _ChildSubcomponents.Clear();
                _ChildSubcomponents = null;
            }
        }
        /// <summary>
        /// Loads by subcomponent key and returns true when a row was read. A child equipment ID
        /// found by the first query hands the load to LoadFromChildEquipID; otherwise the row is
        /// read with item, make and model details, so a row with ChildEquipmentID 0 and ChildItemID
        /// 88 takes its text from ICItems item 88.
        /// </summary>
        public bool LoadFromSubcmpID(int lSubcomponentID)
        {
            bool bRet = false;
            Results rs = null;

            try
            {

                string sSql = string.Empty;
                bRet = false;
                // This first query reads only the child IDs, to choose which of the two load paths
                // applies.
                sSql = "SELECT sub.ChildEquipmentID, sub.ChildItemID FROM SCEquipmentSubcomponents sub "
                     + "WHERE sub.SubcomponentID=" + lSubcomponentID.ToString();

                if (DG.DB.Connection.GetResults(sSql, out rs))
                {

                    // When no row comes back these fields are not assigned and keep their earlier
                    // values, which then decide the branch below.
                    _lChildEquipmentID = rs.NZFieldValueInt("ChildEquipmentID");
                    _lChildItemID = rs.NZFieldValueInt("ChildItemID");

                }
                Connection.CloseResults(rs);

                if (_lChildEquipmentID > 0)
                {
                    // This path looks the row up again by ChildEquipmentID and reads the item
                    // through the equipment's ItemID.
                    bRet = LoadFromChildEquipID(_lChildEquipmentID);
                }
                else
                {
                    // This select lists SubcomponentID, so the NZ read below sets the ID from the
                    // row.
                    sSql = "SELECT sub.SubcomponentID,"
                         + " sub.ParentEquipmentID,"
                         + " sub.ChildItemID,"
                         + " sub.Permanent,"
                         + " sub.Quantity,"
                         + " sub.SerialNumber,"
                         + " i.Item,"
                         + " i.Serialized,"
                         + " i.Description,"
                         + " i.InventoryCodeID,"
                         + " ma.Make,"
                         + " mo.Model,"
                         + " sub.Consumed,"
                         + " sub.Cost"
                         + " FROM SCEquipmentSubcomponents sub"
                         + " INNER JOIN ICItems i ON i.ItemID = sub.ChildItemID"
                         + " LEFT JOIN ICModels mo ON i.ModelID = mo.ModelID"
                         + " LEFT JOIN ICMakes ma ON ma.MakeID = mo.MakeID"
                        + " WHERE sub.SubcomponentID=" + lSubcomponentID.ToString();

                    if (DG.DB.Connection.GetResults(sSql, out rs))
                    {
                        _lSubcomponentID = rs.NZFieldValueInt("SubcomponentID");
                        _lOrigSubcomponentID = _lSubcomponentID;
                        _lParentEquipmentID = rs.NZFieldValueInt("ParentEquipmentID");
                        _lChildItemID = rs.FieldValueInt("ChildItemID");
                        // An item child has no equipment, so the equipment number is blanked
                        // rather than left from an earlier load.
                        _sEquipmentNumber = "";
                        _sItem = rs.FieldValueString("Item");
                        _sItemDescription = rs.FieldValueString("Description");
                        _sMakeName = rs.NZFieldValueString("Make");
                        _sModelName = rs.NZFieldValueString("Model");

                        _sSerialNumber = rs.NZFieldValueString("SerialNumber");
                        // The loaded quantity and consumed flag are also stored as originals, so
                        // directly after a load ChangeQuantity is 0 and ConsumptionHasChanged is
                        // false.
                        _iQuantity = rs.NZFieldValueInt("Quantity");
                        _iOrigQuantity = _iQuantity;
                        _bPermanent = rs.FieldValueBool("Permanent");
                        _bSerialized = rs.FieldValueBool("Serialized");
                        // An item counts as stocked when its InventoryCodeID is not NULL.
                        _bStocked = !rs.FieldValueIsNull("InventoryCodeID");
                        _bConsumed = rs.FieldValueBool("Consumed");
                        _bOrigConsumed = _bConsumed;
                        _cCost = rs.FieldValueCurrency("Cost");
                        bRet = true;
                    }
                    Connection.CloseResults(rs);
                }

            }
            catch (Exception ex)
            {
                Connection.CloseResults(rs);
                throw DG.Exceptions.Utils.ReissuedException(ex);
            }
            return bRet;
        }
        /// <summary>
        /// Reads the subcomponent whose ChildEquipmentID matches, taking the item text through the
        /// child equipment's ItemID; only the first returned row is used. Returns false and changes
        /// no field when no row comes back.
        /// </summary>
        public bool LoadFromChildEquipID(int lChildEquipmentID)
        {
            bool bRet = false;
            Results rs = null;

            try
            {

                string sSql = string.Empty;
                bRet = false;
                sSql = "SELECT sub.*, i.Item, i.Serialized, i.Description, i.InventoryCodeID, e.EquipmentNumber,"
                    + " e.SerialNumber, ma.Make, mo.Model"
                    + " FROM SCEquipmentSubcomponents sub"
                    + " INNER JOIN SCEquipments e ON sub.ChildEquipmentID = e.EquipmentID"
                    + " INNER JOIN ICItems i ON i.ItemID = e.ItemID"
                    + " LEFT JOIN ICModels mo ON i.ModelID = mo.ModelID"
                    + " LEFT JOIN ICMakes ma ON ma.MakeID = mo.MakeID"
                    + " WHERE sub.ChildEquipmentID=" + lChildEquipmentID.ToString();

                if (DG.DB.Connection.GetResults(sSql, out rs))
                {
                    _lSubcomponentID = rs.NZFieldValueInt("SubcomponentID");
                    _lOrigSubcomponentID = _lSubcomponentID;
                    _lParentEquipmentID = rs.NZFieldValueInt("ParentEquipmentID");
                    _lChildEquipmentID = rs.NZFieldValueInt("ChildEquipmentID");
                    _lChildItemID = rs.NZFieldValueInt("ChildItemID");
                    _sEquipmentNumber = rs.NZFieldValueString("EquipmentNumber");
                    _sItem = rs.FieldValueString("Item");
                    _sItemDescription = rs.FieldValueString("Description");
                    _sMakeName = rs.NZFieldValueString("Make");
                    _sModelName = rs.NZFieldValueString("Model");

                    _sSerialNumber = rs.NZFieldValueString("SerialNumber");
                    _iQuantity = rs.NZFieldValueInt("Quantity");
                    _iOrigQuantity = _iQuantity;
                    _bPermanent = rs.FieldValueBool("Permanent");
                    _bSerialized = rs.FieldValueBool("Serialized");
                    _bStocked = !rs.FieldValueIsNull("InventoryCodeID");
                    _bConsumed = rs.FieldValueBool("Consumed");
                    _bOrigConsumed = _bConsumed;
                    _cCost = rs.FieldValueCurrency("Cost");
                    bRet = true;
                }
                Connection.CloseResults(rs);

            }
            catch (Exception ex)
            {
                Connection.CloseResults(rs);
                throw DG.Exceptions.Utils.ReissuedException(ex);
            }
            return bRet;
        }
        /// <summary>
        /// Sends all current values to SC_SaveSubComponent in its own transaction and stores the
        /// identity the procedure returns as SubComponentID. Deleted goes along as a parameter, so
        /// deletions also pass through this call. Save does not reset Added, Updated, Deleted or
        /// OrigQuantity, so IsDirty and ChangeQuantity keep their values until the caller resets
        /// them.
        /// </summary>
        public void Save()
        {
            bool bTrans = false;
            try
            {
                Command cmd = null;
                string sSql = string.Empty;
                string ParmValue = string.Empty;
                string ReturnValue = string.Empty;

                cmd = new Command();
                cmd.SetProcedure("SC_SaveSubComponent", 12);
                // The 12 given to SetProcedure matches the twelve parameters added here, the
                // return value included.
                cmd.AddID("@vi_Identity", 0, Command.ParameterDirection.ReturnValue);
                cmd.AddZNID("@vi_lSubcomponentID", _lSubcomponentID);
                cmd.AddZNID("@vi_lParentEquipmentID", _lParentEquipmentID);
                cmd.AddZNID("@vi_lChildEquipmentID", _lChildEquipmentID);
                cmd.AddZNID("@vi_lChildItemID", _lChildItemID);
                cmd.AddInt("@vi_lQuantity", this.Quantity);
                cmd.AddInt("@vi_lChangeQuantity", this.ChangeQuantity);
                cmd.AddBool("@vi_bPermanent", _bPermanent);
                // The serial number is passed with a size of 30.
                cmd.AddString("@vs_SerialNumber", _sSerialNumber, 30);
                cmd.AddBool("@vi_bConsumed", _bConsumed);
                cmd.AddCurrency("@vi_cCost", _cCost);
                cmd.AddBool("@vi_bDeleted", _bDeleted);

                // The transaction starts only after the command is built, so an error while
                // building it leaves no transaction open.
                Connection.BeginTrans("CoSCSubcomponents.Save", ref bTrans);

                Connection.ExecuteCommand(cmd);
                // The returned identity replaces _lSubcomponentID but not _lOrigSubcomponentID, so
                // a row loaded as 40 and saved as 55 goes back to 40 on RevertSubComponentID.
                _lSubcomponentID = cmd.NZParameterID("@vi_Identity");

                cmd = null;
                Connection.CommitTrans("CoSCSubcomponents.Save", ref bTrans);
            }
            finally
            {
                // There is no catch, so any exception still reaches the caller after this block;
                // the rollback runs only when bTrans is true at that point.
                if (bTrans)
                {
                    Connection.RollbackTrans("CoSCSubcomponents.Save", bTrans);
                }
            }
        }

        /// <summary>
        /// Adopts the current ID as the original, for example after a Save whose new identity
        /// should survive a later RevertSubComponentID.
        /// </summary>
        public void SetOrigSubComponentID()
        {
            _lOrigSubcomponentID = _lSubcomponentID;
        }
        public void RevertSubComponentID()
        {
            _lSubcomponentID = _lOrigSubcomponentID;
        }
        /// <summary>
        /// Clears the original ID too, so neither the copy nor a later RevertSubComponentID brings
        /// back the source row's key.
        /// </summary>
        public void SetForCopy()
        {
            // Reset the subcomponentID as it represents a PK
            _lSubcomponentID = Basic.IDNull;
            _lOrigSubcomponentID = Basic.IDNull;
        }
        /// <summary>
        /// Copies field by field from oRVal, including the original quantity, the original consumed
        /// flag and the Deleted, Added and Updated flags, so the target reports the same changes.
        /// The original subcomponent ID, MatchedQuantity, WarehouseTypeID, BranchID, OverrideCost,
        /// the three removal costs and the cached child objects are not copied and keep the
        /// target's values.
        /// </summary>
        public void Assign(CoSCEquipmentSubComponent oRVal)
        {
            _lSubcomponentID = oRVal.SubComponentID;
            _lParentEquipmentID = oRVal.ParentEquipmentID;
            _lChildEquipmentID = oRVal.ChildEquipmentID;
            _lChildItemID = oRVal.ChildItemID;
            _bPermanent = oRVal.Permanent;
            _iQuantity = oRVal.Quantity;
            _iOrigQuantity = oRVal.OrigQuantity;
            _sSerialNumber = oRVal.SerialNumber;
            _bDeleted = oRVal.Deleted;
            _bAdded = oRVal.Added;
            _bUpdated = oRVal.Updated;

            _sModelName = oRVal.ModelName;
            _sMakeName = oRVal.MakeName;
            _sItemDescription = oRVal.ItemDescription;
            _sItem = oRVal.Item;
            _sEquipmentNumber = oRVal.EquipmentNumber;
            _bSerialized = oRVal.Serialized;
            _lSerialID = oRVal.SerialID;
            _bStocked = oRVal.Stocked;
            _bConsumed = oRVal.Consumed;
            _bOrigConsumed = oRVal.OrigConsumed;
            _cCost = oRVal.Cost;
            _lWarehouseID = oRVal.WarehouseID;
            _lBinID = oRVal.BinID;
            _lAssetID = oRVal.AssetID;
            _sLinkedTransactionNumber = oRVal.LinkedTransactionNumber;
            _iSOID = oRVal.SOID;
            _iSODetailBinID = oRVal.SODetailBinID;
            _dblSOShippedQuantity = oRVal.SOShippedQuantity;
        }
        /// <summary>
        /// Builds a new instance and runs Assign on it, so fields that Assign skips stay at their
        /// defaults in the clone; the result is typed object and needs a cast.
        /// </summary>
        public object Clone()
        {
            CoSCEquipmentSubComponent tmpSub = new CoSCEquipmentSubComponent();
            tmpSub.Assign(this);
            return tmpSub;
        }
    }
}
