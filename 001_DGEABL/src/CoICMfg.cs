/*
 * Represents one manufacturing or refurbishing transaction in inventory: a built item with its
 * quantity, serial number, GL accounts and departments, plus child collections of sub-assemblies,
 * materials, labor lines and bin splits that load only when first read. InitNew or InitData must
 * run first, because they create the CoGL used by the account lookups and fill the fields through
 * Load, which also drops every cached object so it reloads on demand. Costs are derived rather
 * than stored: Amount is Material plus Labor plus quantity times the standard overhead rate, and
 * Material and Labor are summed from the loaded lines when those are present.
 * UpdateAndValidateAllIncludingSubAssemblies pushes shared header values down the sub-assembly
 * tree and assigns intercompany accounts. Save then checks rights and, in one transaction, inserts
 * the tree through the recursive Store before running the IC_PostMfg procedure.
 */
using System;
using System.Runtime.InteropServices;
using DG.DB;
using DG.Exceptions;
using DG.Resources;
using DG.Utils;
using DG.DB.Utils;
using DG.Utils.Obsolete.Conversion;

namespace DG.EA.BL
{
    /// <summary>
    /// Implements ICoCollectable so it can sit in collections such as CoICMfgs, with ID and TextID
    /// exposing the numeric key and the manufacture number. An instance is either a root, with the
    /// persist flag set and able to call Save, or a non-root that refuses Save and is written
    /// through its parent's Store.
    /// </summary>
    [ProgId("CoICMfg_NET.CoICMfg")]
    public class CoICMfg : DG.Utils.ICoCollectable
    {
        /// <summary>
        /// Used as the resource section when the serial number message text is looked up.
        /// </summary>
        private const string ME_NAME = "CoICMfg";

        #region Required

        /// <summary>
        /// Work order collection created on first use by WorkOrderID_Obj and kept for later lookups
        /// on this instance.
        /// </summary>
        private CoICWorkOrders _objWorkOrders = null;
        /// <summary>
        /// Created by InitNew and InitData. The GL account getters index its Accounts, so they need
        /// one of those calls first.
        /// </summary>
        private CoGL _objGL = null;
        /// <summary>
        /// Save runs only when this is true. It is set by the Init methods.
        /// </summary>
        private bool _blnPersist = false;

        #endregion

        #region Local Storage

        /// <summary>
        /// IDNull marks a record not yet stored. The child loaders test it to choose between an
        /// empty collection and a database query.
        /// </summary>
        private int _lngMfgID = DG.DB.Utils.Basic.IDNull;
        private string _strMfgNumber = String.Empty;
        private DateTime _dtmTransDate = DG.DB.Utils.Basic.DateNull;
        private int _lngWorkOrderID = DG.DB.Utils.Basic.IDNull;
        private int _lngBranchID = DG.DB.Utils.Basic.IDNull;
        private string _strDescription = String.Empty;
        private int _lngItemID = DG.DB.Utils.Basic.IDNull;
        private string _strSerialNumber = String.Empty;
        /// <summary>
        /// Not read by Load. It stays at IDNull unless set through StockTypeID before Store writes
        /// it.
        /// </summary>
        private int _lStockTypeID = DG.DB.Utils.Basic.IDNull;
        private int _lngInventoryGLID = DG.DB.Utils.Basic.IDNull;
        private int _lngInventoryDeptID = DG.DB.Utils.Basic.IDNull;
        private int _lngAdjGLID = DG.DB.Utils.Basic.IDNull;
        private int _lngAdjDeptID = DG.DB.Utils.Basic.IDNull;
        /// <summary>
        /// Read from the AdjAmount column and subtracted in InventoryAmount. This class has no
        /// setter for it.
        /// </summary>
        private currency _curAdjAmount = 0;
        /// <summary>
        /// Stored material total. Material returns it only while the material lines are not loaded.
        /// </summary>
        private currency _curMaterial = 0;
        private int _lngLaborGLID = DG.DB.Utils.Basic.IDNull;
        private int _lngLaborDeptID = DG.DB.Utils.Basic.IDNull;
        /// <summary>
        /// Stored labor total. Labor returns it only while the labor lines are not loaded.
        /// </summary>
        private currency _curLabor = 0;
        /// <summary>
        /// Per-unit overhead rate, which Overhead multiplies by the quantity.
        /// </summary>
        private currency _curStdOverhead = 0;
        private int _lngOverheadGLID = DG.DB.Utils.Basic.IDNull;
        private int _lngOverheadDeptID = DG.DB.Utils.Basic.IDNull;
        private int _lngJobID = DG.DB.Utils.Basic.IDNull;
        private eMfgType _eMfgType = CoICMfg.eMfgType.mfgAS;
        private int _lngDatePeriod = 0;
        private int _lngPeriod = 0;
        /// <summary>
        /// Quantity manufactured. Store requires the bin quantities to add up to it.
        /// </summary>
        private double _dblQuantity = 0;
        private int _lngPreAssemblyWarehouseID = DG.DB.Utils.Basic.IDNull;
        private int _lngPostAssemblyWarehouseID = DG.DB.Utils.Basic.IDNull;

        #endregion

        #region Dependent Storage

        /// <summary>
        /// Child collections stay null until first read through their properties. Store writes only
        /// those that are non-null.
        /// </summary>
        private CoICMfgs _objSubAssemblies = null;
        private CoICMfgMaterials _objMaterials = null;
        private CoICMfgLabors _objLabors = null;
        private CoICDetailBins _objDetailBins = null;
        /// <summary>
        /// Cached lookup objects that match the ID fields. Each is cleared when its ID changes and
        /// rebuilt on the next _Obj read.
        /// </summary>
        private CoICWorkOrder _objWorkOrderID = null;
        private CoICItem _objItemID = null;
        private CoGLAccount _objInventoryGLID = null;
        private CoGLDept _objInventoryDeptID = null;
        private CoGLAccount _objAdjGLID = null;
        private CoGLDept _objAdjDeptID = null;
        private CoGLAccount _objLaborGLID = null;
        private CoGLDept _objLaborDeptID = null;
        private CoGLAccount _objOverheadGLID = null;
        private CoGLDept _objOverheadDeptID = null;
        private CoICJob _objJobID = null;

        #endregion

        #region Friendly Functions

        #region Private

        /// <summary>
        /// Maps the type to the code stored in the Type column, which is also the prefix key for
        /// the number counter. mfgUNK gives an empty string.
        /// </summary>
        private String MfgTypeGetString(CoICMfg.eMfgType eMT)
        {
            switch (eMT)
            {
                case CoICMfg.eMfgType.mfgAS:
                    return "AS";
                case CoICMfg.eMfgType.mfgRF:
                    return "RF";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Inverse of MfgTypeGetString. Any other code, including a padded one, gives mfgUNK, which
        /// is why Load trims the column first.
        /// </summary>
        private CoICMfg.eMfgType MfgTypeSetFromString(String strMfgType)
        {
            switch (strMfgType)
            {
                case "AS":
                    return CoICMfg.eMfgType.mfgAS;
                case "RF":
                    return CoICMfg.eMfgType.mfgRF;
                default:
                    return CoICMfg.eMfgType.mfgUNK;
            }
        }

        /// <summary>
        /// Fills the fields from the current row of rs, or with new-record defaults when rs is
        /// null. In both cases it then drops every cached object and child collection so they
        /// reload for the new state.
        /// </summary>
        private void Load(DG.DB.Results rs)
        {
            if (rs == null)
            {
                _lngMfgID = DG.DB.Utils.Basic.IDNull;
                // Placeholder number for a new record. Store replaces the number with a fresh one
                // when Utils.Consts.IsNextRegCounterKey accepts the current value.
                _strMfgNumber = "(Next)";
                _eMfgType = CoICMfg.eMfgType.mfgAS;
                _dtmTransDate = DG.DB.Utils.Basic.DateNull;
                _lngDatePeriod = 0;
                _lngPeriod = 0;
                _lngWorkOrderID = DG.DB.Utils.Basic.IDNull;
                _lngBranchID = DG.DB.Utils.Basic.IDNull;
                _strDescription = "";
                _lngItemID = DG.DB.Utils.Basic.IDNull;
                _strSerialNumber = "";
                _dblQuantity = 0;
                _lngInventoryGLID = DG.DB.Utils.Basic.IDNull;
                _lngInventoryDeptID = DG.DB.Utils.Basic.IDNull;
                _lngAdjGLID = DG.DB.Utils.Basic.IDNull;
                _lngAdjDeptID = DG.DB.Utils.Basic.IDNull;
                _curAdjAmount = 0;
                _curMaterial = 0;
                _lngLaborGLID = DG.DB.Utils.Basic.IDNull;
                _lngLaborDeptID = DG.DB.Utils.Basic.IDNull;
                _curLabor = 0;
                _lngOverheadGLID = DG.DB.Utils.Basic.IDNull;
                _lngOverheadDeptID = DG.DB.Utils.Basic.IDNull;
                _lngJobID = DG.DB.Utils.Basic.IDNull;
                _lngPreAssemblyWarehouseID = DG.DB.Utils.Basic.IDNull;
                _lngPostAssemblyWarehouseID = DG.DB.Utils.Basic.IDNull;
                AssetID = DG.DB.Utils.Basic.IDNull;
                AssetGLID = DG.DB.Utils.Basic.IDNull;
                AccumDeprGLID = DG.DB.Utils.Basic.IDNull;
            }
            else
            {
                _lngMfgID = rs.FieldValueInt("MfgID");
                _strMfgNumber = rs.FieldValueString("MfgNumber");
                // Trimmed so that a padded code still maps; for example, "AS " becomes "AS" and
                // gives mfgAS.
                _eMfgType = MfgTypeSetFromString(rs.FieldValueString("Type").Trim());
                _lngDatePeriod = rs.FieldValueInt("DatePeriod");
                _lngPeriod = rs.FieldValueInt("Period");
                // NZFieldValueInt is used for the optional link columns (work order, departments,
                // job, asset), while the required columns use FieldValueInt.
                _lngWorkOrderID = rs.NZFieldValueInt("WorkOrderID");
                _lngInventoryGLID = rs.FieldValueInt("InventoryGLID");
                _lngInventoryDeptID = rs.NZFieldValueInt("InventoryDeptID");
                _lngAdjGLID = rs.FieldValueInt("AdjGLID");
                _lngAdjDeptID = rs.NZFieldValueInt("AdjDeptID");
                _curAdjAmount = rs.FieldValueCurrency("AdjAmount");
                _curStdOverhead = rs.FieldValueCurrency("StdOverhead");
                _lngLaborGLID = rs.FieldValueInt("LaborGLID");
                _lngLaborDeptID = rs.NZFieldValueInt("LaborDeptID");
                _curLabor = rs.FieldValueCurrency("Labor");
                _lngOverheadGLID = rs.FieldValueInt("OverheadGLID");
                _lngOverheadDeptID = rs.NZFieldValueInt("OverheadDeptID");
                _dtmTransDate = rs.FieldValueDateTime("Date");
                _strSerialNumber = rs.FieldValueString("SerialNumber");
                _lngBranchID = rs.FieldValueInt("BranchID");
                _strDescription = ConvertNull.Zns(rs.FieldValueString("Description"));
                _lngItemID = rs.FieldValueInt("ItemID");
                _curMaterial = rs.FieldValueCurrency("Material");
                _dblQuantity = rs.FieldValueDouble("Quantity");
                _lngJobID = rs.NZFieldValueInt("JobID");
                AssetID = rs.NZFieldValueInt("AssetID");
                AssetGLID = rs.NZFieldValueInt("AssetGLID");
                AccumDeprGLID = rs.NZFieldValueInt("AccumDeprGLID");
            }
            // Cleared after every load so that no lookup or child list from an earlier record
            // survives. The properties reload them on their next access.
            _objWorkOrderID = null;
            _objItemID = null;
            _objInventoryGLID = null;
            _objInventoryDeptID = null;
            _objAdjGLID = null;
            _objAdjDeptID = null;
            _objLaborGLID = null;
            _objLaborDeptID = null;
            _objOverheadGLID = null;
            _objOverheadDeptID = null;
            _objJobID = null;
            _objSubAssemblies = null;
            _objMaterials = null;
            _objLabors = null;
            _objDetailBins = null;
        }
        /// <summary>
        /// Builds the sub-assembly collection: empty for an unsaved record, otherwise the ICMfgs
        /// rows named as SubAssemblyID by this record's material rows, which Store creates when
        /// binding a child to its parent.
        /// </summary>
        private void LoadSubAssemblies()
        {
            DG.DB.SQLString objSQLStringA = null;

            _objSubAssemblies = new CoICMfgs();

            if (_lngMfgID == DG.DB.Utils.Basic.IDNull)
            {
                _objSubAssemblies.InitNew(_eMfgType);
            }
            else
            {
                objSQLStringA = new  DG.DB.SQLString();
                objSQLStringA.Append("SELECT * FROM ICMfgs ");
                objSQLStringA.Append("WHERE MfgID IN (SELECT SubAssemblyID FROM ICMfgMaterials ");
                // The ID is an int, so it is appended as plain digits. SubAssemblyID IS NOT NULL
                // keeps only the rows that link child manufactures.
                objSQLStringA.Append("WHERE MfgID = " + _lngMfgID.ToString() + " AND SubAssemblyID IS NOT NULL)");

                _objSubAssemblies.InitData(_eMfgType, objSQLStringA.Value);
            }
        }
        /// <summary>
        /// Loads only ordinary material lines. Rows with a SubAssemblyID belong to sub-assemblies
        /// and are excluded, so the same ICMfgMaterials table feeds both collections without
        /// overlap.
        /// </summary>
        private void LoadMaterials()
        {
            DG.DB.SQLString objSQLStringA = null;

            _objMaterials = new CoICMfgMaterials();

            if (_lngMfgID == DG.DB.Utils.Basic.IDNull)
            {
                _objMaterials.InitNew(_eMfgType, _lngMfgID);
            }
            else
            {
                objSQLStringA = new  DG.DB.SQLString();
                objSQLStringA.Append("SELECT * FROM ICMfgMaterials ");
                objSQLStringA.Append("WHERE MfgID = " + _lngMfgID.ToString() + " AND SubAssemblyID IS NULL");
                _objMaterials.InitData(_eMfgType, _lngMfgID, objSQLStringA.Value);
            }
        }
        /// <summary>
        /// Gives an empty collection for an unsaved record, otherwise every ICMfgLabors row for
        /// this MfgID.
        /// </summary>
        private void LoadLabors()
        {
            DG.DB.SQLString objSQLStringA = null;

            _objLabors = new CoICMfgLabors();

            if (_lngMfgID == DG.DB.Utils.Basic.IDNull)
            {
                _objLabors.InitNew();
            }
            else
            {
                objSQLStringA = new  DG.DB.SQLString();
                objSQLStringA.Append("SELECT * FROM ICMfgLabors ");
                objSQLStringA.Append("WHERE MfgID = " + _lngMfgID.ToString());
                _objLabors.InitData(objSQLStringA.Value);
            }
        }
        /// <summary>
        /// Reads the bin split of the finished quantity, with warehouse and bin names joined in. An
        /// unsaved record gets an empty collection, which matters to Store: with no bins the
        /// distributed total is 0, so any nonzero quantity is rejected.
        /// </summary>
        private void LoadBinDetails()
        {
            DG.DB.SQLString objSQLString = null;
            CoICDetailBin objDetailBin = null;
            DG.DB.Results objRs= null;

            _objDetailBins = new CoICDetailBins();

            if (_lngMfgID != DG.DB.Utils.Basic.IDNull)
            {
                objSQLString = new  DG.DB.SQLString();
                objSQLString.Append("SELECT m.Quantity, w.WarehouseID, w.Warehouse, WarehouseDesc = w.Description, ");
                objSQLString.Append("b.BinID, b.Bin, BinDesc = b.Description ");
                objSQLString.Append("FROM ICMfgBins m ");
                objSQLString.Append("INNER JOIN ICWarehouses w ON w.WarehouseID = m.WarehouseID ");
                objSQLString.Append("INNER JOIN ICBins b ON b.BinID = m.BinID ");
                objSQLString.Append(" WHERE m.MfgID = " + _lngMfgID.ToString());

                if (DG.DB.Connection.GetResults(objSQLString, out objRs))
                {
                    // Only warehouse, bin, descriptions and quantity are read here. The branch,
                    // division, balance sheet group and intercompany values that Store writes for
                    // each bin are not filled by this loader.
                    while (objRs.HasMoreRecords())
                    {
                        objDetailBin = new CoICDetailBin();
                        objDetailBin.WarehouseID = objRs.FieldValueInt("WarehouseID");
                        objDetailBin.Warehouse = objRs.FieldValueString("Warehouse");
                        objDetailBin.WarehouseDesc = objRs.FieldValueString("WarehouseDesc");
                        objDetailBin.BinID = objRs.FieldValueInt("BinID");
                        objDetailBin.Bin = objRs.FieldValueString("Bin");
                        objDetailBin.BinDesc = objRs.FieldValueString("BinDesc");
                        objDetailBin.Quantity = objRs.FieldValueDouble("Quantity");

                        _objDetailBins.Add(objDetailBin);
                        objDetailBin = null;

                        objRs.MoveNext();
                    }
                }

                // Runs whether or not GetResults succeeded, so the result set is released on both
                // paths.
                DG.DB.Connection.CloseResults(objRs);
            }
        }

        #endregion

        #region Init

        /// <summary>
        /// Sets up a new, unsaved manufacture of the given type.
        /// </summary>
        internal void InitNew(CoICMfg.eMfgType eType, bool blnPersist)
        {
            _eMfgType = eType;
            _blnPersist = blnPersist;

            _objGL = new CoGL();

            Load(null);
            // Repeated because Load(null) resets the type to mfgAS. Without it, a new refurbishing
            // record would become an assembly.
            _eMfgType = eType;
        }
        /// <summary>
        /// Fills the record from the current row of RS. The type read from the row replaces eType.
        /// </summary>
        internal void InitData(CoICMfg.eMfgType eType, bool blnPersist, DG.DB.Results RS)
        {
            _eMfgType = eType;
            _blnPersist = blnPersist;
            _objGL = new CoGL();

            Load(RS);
        }

        #endregion

        #region Data

        /// <summary>
        /// The enum's numeric value, for example 46 for mfgAS. Store writes it to the
        /// TransactionTypeID column.
        /// </summary>
        public Int32 TransactionTypeID
        {
            get
            {
                return ((int)_eMfgType);
            }
        }

        /// <summary>
        /// ID and MfgID return the same key. It stays IDNull until Save assigns the new one.
        /// </summary>
        public Int32 ID
        {
            get
            {
                return (_lngMfgID);
            }
        }

        public String TextID
        {
            get
            {
                return (_strMfgNumber);
            }
        }

        public Int32 MfgID
        {
            get
            {
                return (_lngMfgID);
            }
        }

        public String MFGNumber
        {
            get
            {
                return (_strMfgNumber);
            }
            set
            {
                _strMfgNumber = value;
            }
        }

        /// <summary>
        /// Not read by Load. UpdateAndValidateAllIncludingSubAssemblies sets it, and Store writes
        /// it.
        /// </summary>
        public int DivisionID { get; set; } = DG.DB.Utils.Basic.IDNull;

        public CoICMfg.eMfgType MfgType
        {
            get
            {
                return (_eMfgType);
            }
            set
            {
                _eMfgType = value;
            }
        }

        public System.DateTime TransDate
        {
            get
            {
                return (_dtmTransDate);
            }
            set
            {
                _dtmTransDate = value;
            }
        }

        public Int32 DatePeriod
        {
            get
            {
                return (_lngDatePeriod);
            }
            set
            {
                _lngDatePeriod = value;
            }
        }

        public Int32 Period
        {
            get
            {
                return (_lngPeriod);
            }
            set
            {
                _lngPeriod = value;
            }
        }

        /// <summary>
        /// Setting a different ID drops the cached work order; setting the same ID keeps it.
        /// </summary>
        public Int32 WorkOrderID
        {
            get
            {
                return (_lngWorkOrderID);
            }
            set
            {
                if (_lngWorkOrderID != value)
                {
                    _lngWorkOrderID = value;
                    _objWorkOrderID = null;
                }
            }
        }

        /// <summary>
        /// On first read, when the ID is set, looks up the work order through the shared
        /// _objWorkOrders collection. Setting null clears the ID, and setting an object copies its
        /// ID.
        /// </summary>
        public CoICWorkOrder WorkOrderID_Obj
        {
            get
            {
                if ((_lngWorkOrderID != DG.DB.Utils.Basic.IDNull) && (_objWorkOrderID == null))
                {
                    if (_objWorkOrders == null)
                    {
                        _objWorkOrders = new CoICWorkOrders();
                    }
                    _objWorkOrderID = (CoICWorkOrder)_objWorkOrders[_lngWorkOrderID];
                }

                return (_objWorkOrderID);
            }
            set
            {
                _objWorkOrderID = value;

                if (_objWorkOrderID == null)
                {
                    _lngWorkOrderID = DG.DB.Utils.Basic.IDNull;
                }
                else
                {
                    _lngWorkOrderID = _objWorkOrderID.ID;
                }
            }
        }

        public Int32 BranchID
        {
            get
            {
                return (_lngBranchID);
            }
            set
            {
                _lngBranchID = value;
            }
        }

        public String Description
        {
            get
            {
                return (_strDescription);
            }
            set
            {
                _strDescription = value;
            }
        }

        public Int32 ItemID
        {
            get
            {
                return (_lngItemID);
            }
            set
            {
                if (_lngItemID != value)
                {
                    _lngItemID = value;
                    _objItemID = null;
                }
            }
        }

        /// <summary>
        /// Each first lookup builds a fresh CoICItems collection and indexes it by the ID. The
        /// result is cached until ItemID changes.
        /// </summary>
        public CoICItem ItemID_Obj
        {
            get
            {
                if ((_lngItemID != DG.DB.Utils.Basic.IDNull) && (_objItemID == null))
                {
                    CoICItems objItems = new  CoICItems();
                    _objItemID = (CoICItem)objItems[_lngItemID];
                    objItems = null;
                }

                return (_objItemID);
            }
            set
            {
                _objItemID = value;

                if (_objItemID == null)
                {
                    _lngItemID = DG.DB.Utils.Basic.IDNull;
                }
                else
                {
                    _lngItemID = _objItemID.ID;
                }
            }
        }

        public String SerialNumber
        {
            get
            {
                return (_strSerialNumber);
            }
            set
            {
                _strSerialNumber = value;
            }
        }

        public double Quantity
        {
            get
            {
                return (_dblQuantity);
            }
            set
            {
                _dblQuantity = value;
            }
        }

        public Int32 StockTypeID
        {
            get
            {
                return (_lStockTypeID);
            }
            set
            {
                _lStockTypeID = value;
            }
        }

        /// <summary>
        /// Per-unit cost: Amount divided by quantity, or 0 when quantity is 0. For example,
        /// material 100, labor 50, quantity 10 and an overhead rate of 2 give an Amount of 170 and
        /// a Cost of 17.
        /// </summary>
        public currency Cost
        {
            get
            {
                if (_dblQuantity != 0)
                {
                    return ((currency)(((double)Amount) / _dblQuantity));
                }
                else
                {
                    return ((currency)0);
                }
            }
        }

        public Int32 InventoryGLID
        {
            get
            {
                return (_lngInventoryGLID);
            }
            set
            {
                if (_lngInventoryGLID != value)
                {
                    _lngInventoryGLID = value;
                    _objInventoryGLID = null;
                }
            }
        }

        /// <summary>
        /// Resolved through _objGL.Accounts, so InitNew or InitData must have run before the first
        /// read. The same holds for the adjustment, labor and overhead account getters.
        /// </summary>
        public CoGLAccount InventoryGLID_Obj
        {
            get
            {
                if ((_lngInventoryGLID != DG.DB.Utils.Basic.IDNull) && (_objInventoryGLID == null))
                {
                    _objInventoryGLID = _objGL.Accounts[_lngInventoryGLID];
                }

                return (_objInventoryGLID);
            }
            set
            {
                _objInventoryGLID = value;

                if (_objInventoryGLID == null)
                {
                    _lngInventoryGLID = DG.DB.Utils.Basic.IDNull;
                }
                else
                {
                    _lngInventoryGLID = _objInventoryGLID.ID;
                }
            }
        }

        public Int32 InventoryDeptID
        {
            get
            {
                return (_lngInventoryDeptID);
            }
            set
            {
                if (_lngInventoryDeptID != value)
                {
                    _lngInventoryDeptID = value;
                    _objInventoryDeptID = null;
                }
            }
        }

        /// <summary>
        /// Departments are loaded one at a time through a new CoGLDept's Load, not through a
        /// collection.
        /// </summary>
        public CoGLDept InventoryDeptID_Obj
        {
            get
            {
                if ((_lngInventoryDeptID != DG.DB.Utils.Basic.IDNull) && (_objInventoryDeptID == null))
                {
                    _objInventoryDeptID = new CoGLDept();
                    _objInventoryDeptID.Load(_lngInventoryDeptID);
                }

                return (_objInventoryDeptID);
            }
            set
            {
                _objInventoryDeptID = value;

                if (_objInventoryDeptID == null)
                {
                    _lngInventoryDeptID = DG.DB.Utils.Basic.IDNull;
                }
                else
                {
                    _lngInventoryDeptID = _objInventoryDeptID.ID;
                }
            }
        }

        /// <summary>
        /// Amount less the adjustment; for example, an Amount of 170 and an AdjAmount of 5 give
        /// 165.
        /// </summary>
        public currency InventoryAmount
        {
            get
            {
                return (Amount - _curAdjAmount);
            }
        }

        public Int32 AdjGLID
        {
            get
            {
                return (_lngAdjGLID);
            }
            set
            {
                if (_lngAdjGLID != value)
                {
                    _lngAdjGLID = value;
                    _objAdjGLID = null;
                }
            }
        }

        public CoGLAccount AdjGLID_Obj
        {
            get
            {
                if ((_lngAdjGLID != DG.DB.Utils.Basic.IDNull) && (_objAdjGLID == null))
                {
                    _objAdjGLID = _objGL.Accounts[_lngAdjGLID];
                }

                return (_objAdjGLID);
            }
            set
            {
                _objAdjGLID = value;

                if (_objAdjGLID == null)
                {
                    _lngAdjGLID = DG.DB.Utils.Basic.IDNull;
                }
                else
                {
                    _lngAdjGLID = _objAdjGLID.ID;
                }
            }
        }

        public Int32 AdjDeptID
        {
            get
            {
                return (_lngAdjDeptID);
            }
            set
            {
                if (_lngAdjDeptID != value)
                {
                    _lngAdjDeptID = value;
                    _objAdjDeptID = null;
                }
            }
        }

        public CoGLDept AdjDeptID_Obj
        {
            get
            {
                if ((_lngAdjDeptID != DG.DB.Utils.Basic.IDNull) && (_objAdjDeptID == null))
                {
                    _objAdjDeptID = new CoGLDept();
                    _objAdjDeptID.Load(_lngAdjDeptID);
                }

                return (_objAdjDeptID);
            }
            set
            {
                _objAdjDeptID = value;

                if (_objAdjDeptID == null)
                {
                    _lngAdjDeptID = DG.DB.Utils.Basic.IDNull;
                }
                else
                {
                    _lngAdjDeptID = _objAdjDeptID.ID;
                }
            }
        }

        public currency AdjAmount
        {
            get
            {
                return (_curAdjAmount);
            }
        }

        /// <summary>
        /// Sums the amounts of the loaded material lines; until Materials has been read, it returns
        /// the stored total from Load instead. For example, two loaded lines of 40 and 60 give 100,
        /// whatever the stored total is.
        /// </summary>
        public currency Material
        {
            get
            {
                currency curMaterial = 0;

                if (_objMaterials == null)
                {
                    return (_curMaterial);
                }

                for (int i = 0; i < _objMaterials.Count; i++)
                {
                    curMaterial += _objMaterials[i].Amount;
                }

                return (curMaterial);
            }
        }

        public Int32 LaborGLID
        {
            get
            {
                return (_lngLaborGLID);
            }
            set
            {
                if (_lngLaborGLID != value)
                {
                    _lngLaborGLID = value;
                    _objLaborGLID = null;
                }
            }
        }

        public CoGLAccount LaborGLID_Obj
        {
            get
            {
                if ((_lngLaborGLID != DG.DB.Utils.Basic.IDNull) && (_objLaborGLID == null))
                {
                    _objLaborGLID = _objGL.Accounts[_lngLaborGLID];
                }
                return (_objLaborGLID);
            }
            set
            {
                _objLaborGLID = value;

                if (_objLaborGLID == null)
                {
                    _lngLaborGLID = DG.DB.Utils.Basic.IDNull;
                }
                else
                {
                    _lngLaborGLID = _objLaborGLID.ID;
                }
            }
        }

        public Int32 LaborDeptID
        {
            get
            {
                return (_lngLaborDeptID);
            }
            set
            {
                if (_lngLaborDeptID != value)
                {
                    _lngLaborDeptID = value;
                    _objLaborDeptID = null;
                }
            }
        }

        public CoGLDept LaborDeptID_Obj
        {
            get
            {
                if ((_lngLaborDeptID != DG.DB.Utils.Basic.IDNull) && (_objLaborDeptID == null))
                {
                    _objLaborDeptID = new CoGLDept();
                    _objLaborDeptID.Load(_lngLaborDeptID);
                }

                return (_objLaborDeptID);
            }
            set
            {
                _objLaborDeptID = value;

                if (_objLaborDeptID == null)
                {
                    _lngLaborDeptID = DG.DB.Utils.Basic.IDNull;
                }
                else
                {
                    _lngLaborDeptID = _objLaborDeptID.ID;
                }
            }
        }

        /// <summary>
        /// Follows the same rule as Material: the sum of the loaded labor lines, or the stored
        /// total while Labors has not been read.
        /// </summary>
        public currency Labor
        {
            get
            {
                currency curLabor = 0;

                if (_objLabors == null)
                {
                    return (_curLabor);
                }

                for (int i = 0; i < _objLabors.Count; i++)
                {
                    curLabor += _objLabors[i].Amount;
                }

                return (curLabor);
            }
        }

        /// <summary>
        /// Loaded from the StdOverhead column and written back by Store. It is a per-unit rate, not
        /// a total.
        /// </summary>
        public currency StdOverhead
        {
            get
            {
                return (_curStdOverhead);
            }
            set
            {
                _curStdOverhead = value;
            }
        }

        public Int32 OverheadGLID
        {
            get
            {
                return (_lngOverheadGLID);
            }
            set
            {
                if (_lngOverheadGLID != value)
                {
                    _lngOverheadGLID = value;
                    _objOverheadGLID = null;
                }
            }
        }

        public CoGLAccount OverheadGLID_Obj
        {
            get
            {
                if ((_lngOverheadGLID != DG.DB.Utils.Basic.IDNull) && (_objOverheadGLID == null))
                {
                    _objOverheadGLID = _objGL.Accounts[_lngOverheadGLID];
                }

                return (_objOverheadGLID);
            }
            set
            {
                _objOverheadGLID = value;

                if (_objOverheadGLID == null)
                {
                    _lngOverheadGLID = DG.DB.Utils.Basic.IDNull;
                }
                else
                {
                    _lngOverheadGLID = _objOverheadGLID.ID;
                }
            }
        }

        public Int32 OverheadDeptID
        {
            get
            {
                return (_lngOverheadDeptID);
            }
            set
            {
                if (_lngOverheadDeptID != value)
                {
                    _lngOverheadDeptID = value;
                    _objOverheadDeptID = null;
                }
            }
        }

        public CoGLDept OverheadDeptID_Obj
        {
            get
            {
                if ((_lngOverheadDeptID != DG.DB.Utils.Basic.IDNull) && (_objOverheadDeptID == null))
                {
                    _objOverheadDeptID = new CoGLDept();
                    _objOverheadDeptID.Load(_lngOverheadDeptID);
                }
                return (_objOverheadDeptID);
            }
            set
            {
                _objOverheadDeptID = value;

                if (_objOverheadDeptID == null)
                {
                    _lngOverheadDeptID = DG.DB.Utils.Basic.IDNull;
                }
                else
                {
                    _lngOverheadDeptID = _objOverheadDeptID.ID;
                }
            }
        }

        /// <summary>
        /// Quantity times the per-unit rate, computed in double and cast back; for example,
        /// quantity 10 at 2.50 gives 25.00. Store writes this computed value.
        /// </summary>
        public currency Overhead
        {
            get
            {
                return ((currency) (_dblQuantity * (double)_curStdOverhead));
            }
        }

        /// <summary>
        /// Total cost used by Cost and InventoryAmount. Material and Labor each follow the
        /// loaded-or-stored rule.
        /// </summary>
        public currency Amount
        {
            get
            {
                return (Material + Labor + Overhead);
            }
        }

        public Int32 JobID
        {
            get
            {
                return (_lngJobID);
            }
            set
            {
                if (_lngJobID != value)
                {
                    _objJobID = null;
                    _lngJobID = value;
                }
            }
        }

        public CoICJob JobID_Obj
        {
            get
            {
                if ((_lngJobID != DG.DB.Utils.Basic.IDNull) && (_objJobID == null))
                {
                    CoICJobs objJobs = null;
                    objJobs = new  CoICJobs();
                    _objJobID = (CoICJob)objJobs[_lngJobID];
                    objJobs = null;
                }

                return (_objJobID);
            }
            set
            {
                _objJobID = value;

                if (_objJobID == null)
                {
                    _lngJobID = DG.DB.Utils.Basic.IDNull;
                }
                else
                {
                    _lngJobID = _objJobID.ID;
                }
            }
        }

        /// <summary>
        /// Loaded on first read. Once non-null, Store saves each sub-assembly recursively under
        /// this record.
        /// </summary>
        public CoICMfgs SubAssemblies
        {
            get
            {
                if (_objSubAssemblies == null)
                {
                    LoadSubAssemblies();
                }

                return (_objSubAssemblies);
            }
        }

        /// <summary>
        /// Loaded on first read. Once loaded, Material switches from the stored total to the sum of
        /// these lines, and Store writes each line.
        /// </summary>
        public CoICMfgMaterials Materials
        {
            get
            {
                if (_objMaterials == null)
                {
                    LoadMaterials();
                }

                return (_objMaterials);
            }
        }

        /// <summary>
        /// Loaded on first read. Once loaded, Labor switches to the sum of these lines, and Store
        /// writes each line.
        /// </summary>
        public CoICMfgLabors Labors
        {
            get
            {
                if (_objLabors == null)
                {
                    LoadLabors();
                }

                return (_objLabors);
            }
        }

        /// <summary>
        /// Loaded on first read. Store sums these quantities and rejects the save when they differ
        /// from Quantity.
        /// </summary>
        public CoICDetailBins Bins
        {
            get
            {
                if (_objDetailBins == null)
                {
                    LoadBinDetails();
                }
                return (_objDetailBins);
            }
        }

        public int PreAssemblyWarehouseID
        {
            get
            {
                return _lngPreAssemblyWarehouseID;
            }
            set
            {
                _lngPreAssemblyWarehouseID = value;
            }
        }

        public int PostAssemblyWarehouseID
        {
            get
            {
                return _lngPostAssemblyWarehouseID;
            }
            set
            {
                _lngPostAssemblyWarehouseID = value;
            }
        }

        /// <summary>
        /// Resolved from branch and division in UpdateAndValidateAllIncludingSubAssemblies. When it
        /// comes back as IDNull, that method returns false.
        /// </summary>
        public int BalanceSheetGroupID { get; set; } = DG.DB.Utils.Basic.IDNull;

        /// <summary>
        /// Header intercompany accounts, filled when a bin's balance sheet group differs from this
        /// record's.
        /// </summary>
        public int IntercompanyGLID { get; set; } = DG.DB.Utils.Basic.IDNull;
        public int MaterialIntercompanyGLID { get; set; } = DG.DB.Utils.Basic.IDNull;

        /// <summary>
        /// The asset fields are read with NZ calls in Load and written with addZNInt in Store.
        /// </summary>
        public int AssetID { get; set; } = DG.DB.Utils.Basic.IDNull;

        public int AssetGLID { get; set; } = DG.DB.Utils.Basic.IDNull;

        public int AccumDeprGLID { get; set; } = DG.DB.Utils.Basic.IDNull;

        #endregion

        #region Worker Functions

        /// <summary>
        /// Inserts this manufacture and its loaded children inside the caller's transaction and
        /// returns a counter to the caller. When lngParentID equals IDNull, it returns the new
        /// MfgID; otherwise it also adds a material row and bins on the parent and returns that
        /// row's DetailID, lngParentCounter + 1. It throws on a bin quantity mismatch and leaves
        /// the rollback to the caller.
        /// </summary>
        internal int Store(Int32 lngParentID, Int32 lngParentCounter)
        {
            Int32 lngMfgID = DG.DB.Utils.Basic.IDNull;
            Int32 lngCounter = DG.DB.Utils.Basic.IDNull;
            bool blnFound = false;
            Int32 lngMaxCounter = 0;
            Int32 lngReturnCounter = DG.DB.Utils.Basic.IDNull;
            double dblDetQuantity = 0;
            DG.DB.Results objRs= null;
            DG.DB.SQLStatement objSQLStatement = null;
            DG.DB.SQLString objSQLString = null;

            #region Determine the mfg number

            // A fresh number is drawn only when the current one is the next-number key; a number
            // set by the caller is stored as it is.
            if (Utils.Consts.IsNextRegCounterKey(_strMfgNumber))
            {
                objSQLString = new DG.DB.SQLString();
                blnFound = true;
                objSQLString.Append("SELECT 1 FROM ICMfgs WHERE MfgNumber = [@MfgNumber]");
                // Keeps drawing from the counter for this type's prefix until it finds a number
                // with no ICMfgs row. A result set from the probe query means the number is
                // already taken.
                while (blnFound)
                {
                    // Parameters are cleared on each pass so the probe binds only the latest
                    // candidate.
                    objSQLString.ResetParams();
                    _strMfgNumber = DG.DB.Utils.Core.GetRegCounterEZ(DG.DB.Utils.Core.REG_SUBKEY_ENUM.TransPrefix, MfgTypeGetString(_eMfgType));
                    objSQLString.addString("@MfgNumber", _strMfgNumber);
                    if (DG.DB.Connection.ExecuteSQLStringWithRs(objSQLString, out objRs))
                    {
                        blnFound = true;
                    }
                    else
                    {
                        blnFound = false;
                    }
                    // Closed on every pass, including the last one, when no row matched.
                    DG.DB.Connection.CloseResults(objRs);
                }
                objSQLString = null;
            }

            #endregion

            #region ICMfgs

            // The new key comes from the counter, not from any existing _lngMfgID, so each call
            // inserts a new row.
            lngMfgID = DG.DB.Utils.Core.GetCounter("ICMfgs", "MfgID");

            objSQLStatement = new  DG.DB.SQLStatement();
            objSQLStatement.Reset("ICMfgs");
            objSQLStatement.addInt("MfgID", lngMfgID);
            objSQLStatement.addString("MfgNumber", _strMfgNumber);
            objSQLStatement.addString("Type", MfgTypeGetString(_eMfgType));
            objSQLStatement.addInt("TransactionTypeID", TransactionTypeID);
            objSQLStatement.addDate("Date", _dtmTransDate);
            objSQLStatement.addInt("DatePeriod", _lngDatePeriod);
            objSQLStatement.addInt("Period", _lngPeriod);
            // The ZN variants are used for the same optional columns that Load reads with NZ
            // calls.
            objSQLStatement.addZNInt("WorkOrderID", _lngWorkOrderID);
            objSQLStatement.addInt("BranchID", _lngBranchID);
            objSQLStatement.addInt("DivisionID", DivisionID);
            objSQLStatement.addInt("BalanceSheetGroupID", BalanceSheetGroupID);
            objSQLStatement.addZNInt("IntercompanyGLID", IntercompanyGLID);
            objSQLStatement.addZNInt("MaterialIntercompanyGLID", MaterialIntercompanyGLID);
            objSQLStatement.addString("Description", _strDescription);
            objSQLStatement.addInt("ItemID", _lngItemID);
            objSQLStatement.addString("SerialNumber", _strSerialNumber);
            objSQLStatement.addDouble("Quantity", _dblQuantity);
            objSQLStatement.addInt("StockTypeID", _lStockTypeID);
            objSQLStatement.addInt("InventoryGLID", _lngInventoryGLID);
            objSQLStatement.addZNInt("InventoryDeptID", _lngInventoryDeptID);
            objSQLStatement.addInt("AdjGLID", _lngAdjGLID);
            objSQLStatement.addZNInt("AdjDeptID", _lngAdjDeptID);
            objSQLStatement.addInt("LaborGLID", _lngLaborGLID);
            objSQLStatement.addZNInt("LaborDeptID", _lngLaborDeptID);
            objSQLStatement.addCurrency("StdOverhead", _curStdOverhead);
            objSQLStatement.addInt("OverheadGLID", _lngOverheadGLID);
            objSQLStatement.addZNInt("OverheadDeptID", _lngOverheadDeptID);
            // Labor and Overhead are the computed property values, so the loaded labor lines and
            // the current quantity decide what is written.
            objSQLStatement.addCurrency("Labor", Labor);
            objSQLStatement.addCurrency("Overhead", Overhead);
            objSQLStatement.addZNInt("JobID", _lngJobID);
            objSQLStatement.addZNInt("AssetID", AssetID);
            objSQLStatement.addZNInt("AssetGLID", AssetGLID);
            objSQLStatement.addZNInt("AccumDeprGLID", AccumDeprGLID);
            // Creator and updater both take the current application user, as on every row this
            // method inserts.
            objSQLStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
            objSQLStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);

            DG.DB.Connection.ExecuteStatement(objSQLStatement, DG.DB.SQLStatement.StatementType.Insert, false);

            #endregion

            #region Sub-Assemblies

            // Sub-assemblies are numbered first. Each child's Store writes a parent material row
            // with a DetailID one past the counter it is given and returns it, and the largest
            // return is kept. For example, two children get DetailIDs 1 and 2, and the counter
            // ends at 2.
            if (_objSubAssemblies != null)
            {
                lngCounter = 0;
                for (int i = 0; i < _objSubAssemblies.Count; i++)
                {
                    lngReturnCounter = _objSubAssemblies[i].Store(lngMfgID, lngCounter);
                    if (lngReturnCounter > lngCounter)
                    {
                        lngCounter = lngReturnCounter;
                    }
                }
            }

            #endregion

            #region Material

            // Material lines continue from the counter the sub-assemblies left, so their DetailIDs
            // follow in the same ICMfgMaterials sequence. Again, only the largest return is kept.
            if (_objMaterials != null)
            {
                for (int i = 0; i < _objMaterials.Count; i++)
                {
                    lngReturnCounter = _objMaterials[i].Store(lngMfgID, lngCounter);
                    if (lngReturnCounter > lngCounter)
                    {
                        lngCounter = lngReturnCounter;
                    }
                }
            }

            #endregion

            #region Labor

            if (_objLabors != null)
            {
                // Labor numbering restarts at 0, independent of the material sequence.
                lngCounter = 0;
                for (int i = 0; i < _objLabors.Count; i++)
                {
                    lngReturnCounter = _objLabors[i].Store(lngMfgID, lngCounter);
                    if (lngReturnCounter > lngCounter)
                    {
                        lngCounter = lngReturnCounter;
                    }
                }
            }

            #endregion

            #region Bin Details

            // Each bin row records where the finished quantity is placed, and the quantities are
            // summed for the check below. With no bins loaded, the sum stays 0.
            dblDetQuantity = 0;
            if (_objDetailBins != null)
            {
                // Save Main Bin Details
                for (int i = 0; i < _objDetailBins.Count; i++)
                {
                    dblDetQuantity += _objDetailBins[i].Quantity;
                    // Reset points the reused statement at ICMfgBins for each row.
                    objSQLStatement.Reset("ICMfgBins");
                    objSQLStatement.addInt("MfgID", lngMfgID);
                    objSQLStatement.addInt("WarehouseID", _objDetailBins[i].WarehouseID);
                    objSQLStatement.addInt("BinID", _objDetailBins[i].BinID);
                    objSQLStatement.addInt("BranchID", _objDetailBins[i].BranchID);
                    objSQLStatement.addInt("DivisionID", _objDetailBins[i].DivisionID);
                    objSQLStatement.addInt("BalanceSheetGroupID", _objDetailBins[i].BalanceSheetGroupID);
                    objSQLStatement.addZNInt("IntercompanyGLID", _objDetailBins[i].IntercompanyGLID);
                    objSQLStatement.addDouble("Quantity", _objDetailBins[i].Quantity);
                    objSQLStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
                    objSQLStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
                    DG.DB.Connection.ExecuteStatement(objSQLStatement, DG.DB.SQLStatement.StatementType.Insert, false);
                }
            }

            // Bin quantities must add up to _dblQuantity. The sums are compared as decimals, so
            // fractional splits such as tenths add up exactly.
            // The exception is meant to abort the caller's transaction.
            if ((decimal)_dblQuantity != (decimal)dblDetQuantity)
            {
                // For example, a quantity of 5 with bins of 2 and 3 passes, while bins of 2 and 2
                // throw here.
                throw new InformationalException("The quantity of the bin distributions does not match the quantity manufactured.");
            }

            #endregion

            #region Bind to Parent

            // Binds a sub-assembly to its parent by adding a material row on the parent whose
            // SubAssemblyID points to the new record. That row is how LoadSubAssemblies finds the
            // child later, and it is why LoadMaterials filters such rows out.
            if (lngParentID != DG.DB.Utils.Basic.IDNull)
            {
                // DetailID is one past the counter the parent passed in; for example, 3 when the
                // parent's counter is 2.
                lngMaxCounter = lngParentCounter + 1;
                objSQLStatement.Reset("ICMfgMaterials");
                objSQLStatement.addInt("MfgID", lngParentID);
                objSQLStatement.addInt("DetailID", lngMaxCounter);
                objSQLStatement.addInt("SubAssemblyID", lngMfgID);
                objSQLStatement.addInt("ItemID", _lngItemID);
                objSQLStatement.addString("SerialNumber", _strSerialNumber);
                objSQLStatement.addDouble("Quantity", _dblQuantity);
                objSQLStatement.addInt("StockTypeID", _lStockTypeID);
                // The child's inventory account and department become the GL and department on the
                // parent's material row.
                objSQLStatement.addInt("GLID", _lngInventoryGLID);
                objSQLStatement.addZNInt("DeptID", _lngInventoryDeptID);
                objSQLStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
                objSQLStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
                DG.DB.Connection.ExecuteStatement(objSQLStatement, DG.DB.SQLStatement.StatementType.Insert, false);

                // The same bin split is copied to ICMfgMaterialBins under the parent's DetailID,
                // and its sum is checked again against the quantity.
                dblDetQuantity = 0;
                if (this._objDetailBins != null)
                {
                    for (int i = 0; i < this._objDetailBins.Count; i++)
                    {
                        dblDetQuantity += _objDetailBins[i].Quantity;
                        objSQLStatement.Reset("ICMfgMaterialBins");
                        objSQLStatement.addInt("MfgID", lngParentID);
                        objSQLStatement.addInt("DetailID", lngMaxCounter);
                        objSQLStatement.addInt("WarehouseID", _objDetailBins[i].WarehouseID);
                        objSQLStatement.addInt("BinID", _objDetailBins[i].BinID);
                        objSQLStatement.addInt("BranchID", _objDetailBins[i].BranchID);
                        objSQLStatement.addInt("DivisionID", _objDetailBins[i].DivisionID);
                        objSQLStatement.addInt("BalanceSheetGroupID", _objDetailBins[i].BalanceSheetGroupID);
                        objSQLStatement.addZNInt("IntercompanyGLID", _objDetailBins[i].IntercompanyGLID);
                        objSQLStatement.addDouble("Quantity", _objDetailBins[i].Quantity);
                        objSQLStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
                        objSQLStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
                        DG.DB.Connection.ExecuteStatement(objSQLStatement, DG.DB.SQLStatement.StatementType.Insert);
                    }
                }

                if ((decimal)_dblQuantity != (decimal)dblDetQuantity)
                {
                    throw new InformationalException("The quantity of the bin distributions does not match the material used.");
                }

                // The parent uses this value to advance its detail counter.
                lngReturnCounter = lngMaxCounter;
            }
            else
            {
                // For a root, the caller receives the new key.
                lngReturnCounter = lngMfgID;
            }

            #endregion

            objSQLStatement = null;

            return (lngReturnCounter);
        }

        /// <summary>
        /// Root-only entry point. It checks the persist flag and the add right for the type, then
        /// in one transaction inserts the whole tree and runs IC_PostMfg on the new ID. On success
        /// it keeps the new ID and drops the material, labor and bin lists; any failure rolls back
        /// and rethrows as a reissued exception.
        /// </summary>
        public Int32 Save()
        {
            bool blnTransaction = false;
            Int32 lngMfgID = DG.DB.Utils.Basic.IDNull;
            DG.DB.Command objCommand = null;

            try
            {
                if (_blnPersist == false)
                {
                    throw new ApplicationException("This work order is not a root persistant work order.");
                }

                switch (_eMfgType)
                {
                    case (CoICMfg.eMfgType.mfgAS):
                        // Assembly and refurbishing are guarded by separate rights. mfgUNK has no
                        // right and is rejected before any write.
                        DG.DB.Utils.Core.CheckRights("ICManufacturing", DG.DB.Utils.Core.CO_RIGHTS_ENUM.coRightsADD);
                        break;
                    case (CoICMfg.eMfgType.mfgRF):
                        DG.DB.Utils.Core.CheckRights("ICRefurbishing", DG.DB.Utils.Core.CO_RIGHTS_ENUM.coRightsADD);
                        break;
                    default:
                        throw new ApplicationException("'" + MfgTypeGetString(_eMfgType) + "' is not a valid mfg type.");
                }

                // blnTransaction is passed by reference so that the catch can hand the same flag
                // to RollbackTrans.
                DG.DB.Connection.BeginTrans("CoICMfg.Save", ref blnTransaction);

                // Store's return is taken as the new MfgID; Store returns the MfgID only when its
                // parent ID equals IDNull.
                lngMfgID = Store(0, 0);

                objCommand = new DG.DB.Command();
                // Runs after Store inside the same transaction, so a failure here also rolls back
                // the inserted rows.
                objCommand.SetProcedure("IC_PostMfg");
                objCommand.AddID("@vi_mfgID", lngMfgID);
                DG.DB.Connection.ExecuteCommand(objCommand);
                objCommand = null;

                DG.DB.Connection.CommitTrans("CoICMfg.Save", ref blnTransaction);

                // Set only after the commit, so a failed save leaves the instance still marked as
                // unsaved.
                _lngMfgID = lngMfgID;
                // Dropped so that the next access reloads them from the saved rows under the new
                // ID.
                _objMaterials = null;
                _objLabors = null;
                _objDetailBins = null;
                return (_lngMfgID);
            }
            catch (Exception e)
            {
                objCommand = null;
                DG.DB.Connection.RollbackTrans("CoICMfg.Save", blnTransaction);
                throw (DG.Exceptions.Utils.ReissuedException(e));
            }
        }

        /// <summary>
        /// Copies the given period, date, labor and overhead accounts, branch and division onto
        /// this record and each sub-assembly, assigns intercompany accounts for bins in other
        /// balance sheet groups, and checks serial numbers. It returns false with strErrorMessage
        /// set on a validation failure, and any exception is shown through ErrMod.DisplayError and
        /// also gives false.
        /// </summary>
        public Boolean UpdateAndValidateAllIncludingSubAssemblies(Int32 lngPeriod, Int32 lngDatePeriod, System.DateTime dtmTransDate, Int32 iLaborGLID, Int32 iLaborDeptID, Int32 iOverheadGLID, Int32 iOverheadDeptID, Int32 iBranchID, Int32 iDivisionID, ref String strErrorMessage)
        {
            try
            {
                BranchID = iBranchID;
                DivisionID = iDivisionID;
                // The lookup fills strErrorMessage when no group matches, and IDNull stops
                // validation here.
                BalanceSheetGroupID = CoConnection.Instance.GL.BalanceSheetGroups.GetBalanceSheetGroupID(BranchID, DivisionID, ref strErrorMessage);
                if (BalanceSheetGroupID == DG.DB.Utils.Basic.IDNull)
                {
                    return false;
                }
                Period = lngPeriod;
                DatePeriod = lngDatePeriod;
                TransDate = dtmTransDate;
                LaborGLID = iLaborGLID;
                LaborDeptID = iLaborDeptID;
                OverheadGLID = iOverheadGLID;
                OverheadDeptID = iOverheadDeptID;

                // Reading Materials and each line's Bins loads them if needed, so Store will also
                // write them.
                for (int i = 0; i < Materials.Count; i++)
                {
                    for (int j = 0; j < Materials[i].Bins.Count; j++)
                    {
                        CoICDetailBin bin = Materials[i].Bins[j];
                        // Only bins drawn from another balance sheet group get intercompany
                        // accounts. The first returned account goes to the header's
                        // MaterialIntercompanyGLID, so when several such bins exist, the last one
                        // sets it.
                        if (BalanceSheetGroupID != bin.BalanceSheetGroupID)
                        {
                            int materialintercompanyglid = DG.DB.Utils.Basic.IDNull;
                            int intercompanyglid = DG.DB.Utils.Basic.IDNull;
                            CoConnection.Instance.GL.BalanceSheetGroups.GetIntercompanyAccounts(true, BalanceSheetGroupID, bin.BalanceSheetGroupID, ref materialintercompanyglid, ref intercompanyglid);
                            MaterialIntercompanyGLID = materialintercompanyglid;
                            bin.IntercompanyGLID = intercompanyglid;
                        }
                    }
                }

                // Does the same for this record's own output bins, passing false as the first
                // argument. The header's IntercompanyGLID takes the first returned account.
                for (int i = 0; i < Bins.Count; i++)
                {
                    CoICDetailBin bin = Bins[i];
                    if (BalanceSheetGroupID != bin.BalanceSheetGroupID)
                    {
                        int materialintercompanyglid = DG.DB.Utils.Basic.IDNull;
                        int intercompanyglid = DG.DB.Utils.Basic.IDNull;
                        CoConnection.Instance.GL.BalanceSheetGroups.GetIntercompanyAccounts(false, BalanceSheetGroupID, bin.BalanceSheetGroupID, ref materialintercompanyglid, ref intercompanyglid);
                        IntercompanyGLID = materialintercompanyglid;
                        bin.IntercompanyGLID = intercompanyglid;
                    }
                }

                // A serialized item needs a non-empty serial number. If ItemID is IDNull,
                // ItemID_Obj returns null, and reading Serialized throws into the catch below.
                if (ItemID_Obj.Serialized && SerialNumber == "")
                {
                    // The message text is fetched by key from resources, with the item number and
                    // description as arguments.
                    strErrorMessage = DG.Resources.Strings.MessageStringGet(ME_NAME, "TheFollowingSubAssemblyRequiresASerialNumberRNRNItemNumberTObjmfgItemidObjItemRNItemDescTObjmfgItemidObjDescriptionRNRNPleaseEnterASerialNumber", new object[] { ItemID_Obj.Item, ItemID_Obj.Description });
                    return false;
                }

                // Recurses with the same arguments, so the whole tree shares the header values.
                // The first failing child stops the loop, and its message is returned.
                for (Int32 i = 0; i < SubAssemblies.Count; i++)
                {
                    if (!SubAssemblies[i].UpdateAndValidateAllIncludingSubAssemblies(lngPeriod, lngDatePeriod, dtmTransDate, iLaborGLID, iLaborDeptID, iOverheadGLID, iOverheadDeptID, iBranchID, iDivisionID, ref strErrorMessage))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                // Errors are shown here rather than rethrown, so callers see only false.
                ErrMod.DisplayError(e);
            }
            return false;
        }
        #endregion

        #endregion

        #region Nested Classes

        /// <summary>
        /// The numeric values are the transaction type IDs that Store writes. mfgUNK marks an
        /// unrecognized Type code, and Save refuses it.
        /// </summary>
        public enum eMfgType
        {
            mfgUNK = 0,
            mfgAS = 46,
            mfgRF = 48
        }

        #endregion
    }
}
