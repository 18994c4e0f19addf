/*
 * Maps one row of SCReportMaterialWarranties: the report and detail it belongs to, the warranty
 * and its type, and end dates and meter readings for parts, labor and the whole warranty. Load
 * fetches a row by ID and hands it to LoadRS, which can also fill the object from an open result
 * set. Save uses the Deleted flag and the ID to choose delete, insert or update, and runs the
 * statement inside a transaction. Clone and Assign copy the warranty values and the ID but not the
 * audit fields. Equal matches two objects on their saved ID alone.
 */
using System;
using DG.Utils;
using DG.DB;
using DG.Utils.Obsolete.Conversion;

namespace DG.EA.BL
{
    [System.Runtime.InteropServices.ProgIdAttribute("CoSCReportMaterialWarranty_NET.CoSCReportMaterialWarranty")]
    public class CoSCReportMaterialWarranty
    {
        private const string ME_NAME = "CoSCReportMaterialWarranty";

        /// <summary>
        /// Zero means no row exists yet; Save inserts in that case and keeps the ID returned by the
        /// insert.
        /// </summary>
        private int _lSCReportMaterialWarrantyID = 0;
        private int _lReportID = 0;
        private int _lDetailID = 0;
        private int _lWarrantyID = 0;
        private int _lItemWarrantyTypeID = 0;
        private int _lWarrantyMeterTypeID = 0;
        /// <summary>
        /// DateNull marks "no date"; InitializeValues puts these fields back to it.
        /// </summary>
        private DateTime _dtPartEndDate = DG.DB.Utils.Basic.DateNull;
        private double _dblPartEndMeter = 0.0;
        private DateTime _dtLaborEndDate = DG.DB.Utils.Basic.DateNull;
        private double _dblLaborEndMeter = 0.0;
        private DateTime _dtWarrantyEndDate = DG.DB.Utils.Basic.DateNull;
        private double _dblWarrantyEndMeter = 0.0;
        private bool _bActive = false;
        /// <summary>
        /// The audit fields are only filled by LoadRS; Save writes the current application user and
        /// GETDATE() instead of reading them.
        /// </summary>
        private string _sCreatorID = string.Empty;
        private string _sUpdatorID = string.Empty;
        private DateTime _dtCreateDate = DG.DB.Utils.Basic.DateNull;
        private DateTime _dtLastUpdate = DG.DB.Utils.Basic.DateNull;
        /// <summary>
        /// When set, the next Save deletes the row by ID and writes no values.
        /// </summary>
        private bool _bDeleted = false;
        private bool _bIsDirty = false;

        /// <summary>
        /// Same value as SCReportMaterialWarrantyID.
        /// </summary>
        public int ID { get { return SCReportMaterialWarrantyID; } }

        public int SCReportMaterialWarrantyID
        {
            get
            {
                return _lSCReportMaterialWarrantyID;
            }
            set
            {
                _lSCReportMaterialWarrantyID = value;
            }
        }

        public int ReportID
        {
            get
            {
                return _lReportID;
            }
            set
            {
                _lReportID = value;
            }
        }

        public int DetailID
        {
            get
            {
                return _lDetailID;
            }
            set
            {
                _lDetailID = value;
            }
        }

        public int WarrantyID
        {
            get
            {
                return _lWarrantyID;
            }
            set
            {
                _lWarrantyID = value;
            }
        }

        public int ItemWarrantyTypeID
        {
            get
            {
                return _lItemWarrantyTypeID;
            }
            set
            {
                _lItemWarrantyTypeID = value;
            }
        }

        public int WarrantyMeterTypeID
        {
            get
            {
                return _lWarrantyMeterTypeID;
            }
            set
            {
                _lWarrantyMeterTypeID = value;
            }
        }

        public DateTime PartEndDate
        {
            get
            {
                return _dtPartEndDate;
            }
            set
            {
                _dtPartEndDate = value;
            }
        }

        public double PartEndMeter
        {
            get
            {
                return _dblPartEndMeter;
            }
            set
            {
                _dblPartEndMeter = value;
            }
        }

        public DateTime LaborEndDate
        {
            get
            {
                return _dtLaborEndDate;
            }
            set
            {
                _dtLaborEndDate = value;
            }
        }

        public double LaborEndMeter
        {
            get
            {
                return _dblLaborEndMeter;
            }
            set
            {
                _dblLaborEndMeter = value;
            }
        }

        public DateTime WarrantyEndDate
        {
            get
            {
                return _dtWarrantyEndDate;
            }
            set
            {
                _dtWarrantyEndDate = value;
            }
        }

        public double WarrantyEndMeter
        {
            get
            {
                return _dblWarrantyEndMeter;
            }
            set
            {
                _dblWarrantyEndMeter = value;
            }
        }

        public bool Active
        {
            get
            {
                return _bActive;
            }
            set
            {
                _bActive = value;
            }
        }

        public bool Deleted
        {
            get
            {
                return _bDeleted;
            }
            set
            {
                _bDeleted = value;
            }
        }

        public bool IsDirty
        {
            get
            {
                return _bIsDirty;
            }
        }

        /// <summary>
        /// The clone gets its values through Assign, so its Deleted flag, dirty flag and audit
        /// fields start at their defaults.
        /// </summary>
        public CoSCReportMaterialWarranty Clone()
        {
            CoSCReportMaterialWarranty oClone = null;

            oClone = new CoSCReportMaterialWarranty();
            oClone.Assign(this);

            return oClone;
        }

        /// <summary>
        /// True only when both IDs match and are positive: IDs 5 and 5 give true, but two unsaved
        /// objects with ID 0 give false even if every value matches. A null argument throws on the
        /// property read.
        /// </summary>
        public bool Equal(CoSCReportMaterialWarranty oRVal)
        {
            bool _EqualRet = false;

            _EqualRet = false;

            if ((oRVal.SCReportMaterialWarrantyID == _lSCReportMaterialWarrantyID) && (_lSCReportMaterialWarrantyID > 0))
            {
                _EqualRet = true;
            }

            return _EqualRet;
        }

        /// <summary>
        /// Copies the ID and all warranty values, but not the audit fields, Deleted or the dirty
        /// flag, so those keep the target's own values.
        /// </summary>
        public void Assign(CoSCReportMaterialWarranty oRVal)
        {
            _lSCReportMaterialWarrantyID = oRVal.SCReportMaterialWarrantyID;
            _lReportID = oRVal.ReportID;
            _lDetailID = oRVal.DetailID;
            _lWarrantyID = oRVal.WarrantyID;
            _lItemWarrantyTypeID = oRVal.ItemWarrantyTypeID;
            _lWarrantyMeterTypeID = oRVal.WarrantyMeterTypeID;
            _dtPartEndDate = oRVal.PartEndDate;
            _dblPartEndMeter = oRVal.PartEndMeter;
            _dtLaborEndDate = oRVal.LaborEndDate;
            _dblLaborEndMeter = oRVal.LaborEndMeter;
            _dtWarrantyEndDate = oRVal.WarrantyEndDate;
            _dblWarrantyEndMeter = oRVal.WarrantyEndMeter;
            _bActive = oRVal.Active;
        }

        ~CoSCReportMaterialWarranty()
        {
        }

        public void Dispose()
        {
            return;
        }

        /// <summary>
        /// Returns the object to the unsaved state with ID 0. Deleted and the dirty flag are left
        /// as they were.
        /// </summary>
        public void InitializeValues()
        {
            _lSCReportMaterialWarrantyID = 0;
            _lReportID = 0;
            _lDetailID = 0;
            _lWarrantyID = 0;
            _lItemWarrantyTypeID = 0;
            _lWarrantyMeterTypeID = 0;
            _dtPartEndDate = DG.DB.Utils.Basic.DateNull;
            _dblPartEndMeter = 0;
            _dtLaborEndDate = DG.DB.Utils.Basic.DateNull;
            _dblLaborEndMeter = 0;
            _dtWarrantyEndDate = DG.DB.Utils.Basic.DateNull;
            _dblWarrantyEndMeter = 0;
            _bActive = false;
            _sCreatorID = "";
            _sUpdatorID = "";
            _dtCreateDate = DG.DB.Utils.Basic.DateNull;
            _dtLastUpdate = DG.DB.Utils.Basic.DateNull;
        }

        /// <summary>
        /// Reads the current row of oRs. The columns read with the NZ accessors are the same ones
        /// Save writes with the ZN adders. The dirty and deleted flags are cleared because the
        /// object now matches the stored row. Always returns true.
        /// </summary>
        public bool LoadRS(Results oRs)
        {
            _lSCReportMaterialWarrantyID = oRs.FieldValueInt("SCReportMaterialWarrantyID");
            _lReportID = oRs.FieldValueInt("ReportID");
            _lDetailID = oRs.FieldValueInt("DetailID");
            _lWarrantyID = oRs.FieldValueInt("WarrantyID");
            _lItemWarrantyTypeID = oRs.FieldValueInt("ItemWarrantyTypeID");
            _lWarrantyMeterTypeID = oRs.NZFieldValueInt("WarrantyMeterTypeID");
            _dtPartEndDate = oRs.NZFieldValueDateTime("PartEndDate");
            _dblPartEndMeter = oRs.NZFieldValueDouble("PartEndMeter");
            _dtLaborEndDate = oRs.NZFieldValueDateTime("LaborEndDate");
            _dblLaborEndMeter = oRs.NZFieldValueDouble("LaborEndMeter");
            _dtWarrantyEndDate = oRs.NZFieldValueDateTime("WarrantyEndDate");
            _dblWarrantyEndMeter = oRs.NZFieldValueDouble("WarrantyEndMeter");
            _bActive = oRs.FieldValueBool("Active");
            _sCreatorID = oRs.FieldValueString("CreatorID");
            _sUpdatorID = oRs.FieldValueString("UpdatorID");
            _dtCreateDate = oRs.FieldValueDateTime("CreateDate");
            _dtLastUpdate = oRs.FieldValueDateTime("LastUpdate");

            _bIsDirty = false;
            _bDeleted = false;

            return true;
        }

        /// <summary>
        /// An ID below 1 resets the object and returns false without querying. A failed query also
        /// resets it and returns false; only a found row returns the result of LoadRS.
        /// </summary>
        public bool Load(int lID)
        {
            bool _LoadRet = false;

            string sSQL = string.Empty;
            Results oRs = null;

            if (lID < 1)
            {
                InitializeValues();
            }
            else
            {
                sSQL = "SELECT * FROM SCReportMaterialWarranties WHERE SCReportMaterialWarrantyID = " + lID.ToString();
                if (Connection.GetResults(sSQL, out oRs))
                {
                    _LoadRet = LoadRS(oRs);
                }
                else
                {
                    InitializeValues();
                    _LoadRet = false;
                }
            }
            // Reached on every path, including the reset path where oRs is still null.
            Connection.CloseResults(oRs);
            return _LoadRet;
        }

        /// <summary>
        /// Returns 0 after a delete, the new ID after an insert, and the existing ID after an
        /// update. The column list is built only for insert and update, because a delete needs just
        /// the ID filter.
        /// </summary>
        public int Save()
        {
            int _SaveRet = 0;

            bool bInsert = false;
            bool bTransOpen = false;
            SQLStatement oSQLStatement = new SQLStatement();

            try
            {
                bInsert = false;

                oSQLStatement.Reset("SCReportMaterialWarranties");
                if (!_bDeleted)
                {
                    oSQLStatement.addInt("ReportID", _lReportID);
                    oSQLStatement.addInt("DetailID", _lDetailID);
                    oSQLStatement.addInt("WarrantyID", _lWarrantyID);
                    oSQLStatement.addInt("ItemWarrantyTypeID", _lItemWarrantyTypeID);
                    oSQLStatement.addZNInt("WarrantyMeterTypeID", _lWarrantyMeterTypeID);
                    oSQLStatement.addZNDateTime("PartEndDate", _dtPartEndDate);
                    oSQLStatement.addZNDouble("PartEndMeter", _dblPartEndMeter);
                    oSQLStatement.addZNDateTime("LaborEndDate", _dtLaborEndDate);
                    oSQLStatement.addZNDouble("LaborEndMeter", _dblLaborEndMeter);
                    oSQLStatement.addZNDateTime("WarrantyEndDate", _dtWarrantyEndDate);
                    oSQLStatement.addZNDouble("WarrantyEndMeter", _dblWarrantyEndMeter);
                    oSQLStatement.addBool("Active", _bActive);
                    oSQLStatement.addString("UpdatorID", DG.Environment.Common.AppUserName);
                    // LastUpdate takes the database server's time through GETDATE() rather than a
                    // client clock value.
                    oSQLStatement.addPreparedString("LastUpdate", "GETDATE()");
                }

                Connection.BeginTrans("CoSCReportMaterialWarranty_Save", ref bTransOpen);

                if (_bDeleted)
                {
                    oSQLStatement.Where.Append("SCReportMaterialWarrantyID = [@SCReportMaterialWarrantyID]");
                    oSQLStatement.Where.addInt("@SCReportMaterialWarrantyID", _lSCReportMaterialWarrantyID);
                    Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.stDelete);
                    // The delete keeps both the ID and the Deleted flag, so calling Save again
                    // issues another delete for the same ID.
                    _SaveRet = 0;
                }
                else if (_lSCReportMaterialWarrantyID == 0)
                {
                    bInsert = true;
                    // Creator and create date are added only on the insert path, so updates never
                    // change them.
                    oSQLStatement.addString("CreatorID", DG.Environment.Common.AppUserName);
                    oSQLStatement.addPreparedString("CreateDate", "GETDATE()");
                    // The value returned by the insert becomes the object's ID, which later saves
                    // use as the update key.
                    _lSCReportMaterialWarrantyID = Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.stInsert);
                    _SaveRet = _lSCReportMaterialWarrantyID;
                }
                else
                {
                    oSQLStatement.Where.Append("SCReportMaterialWarrantyID = [@SCReportMaterialWarrantyID]");
                    oSQLStatement.Where.addInt("@SCReportMaterialWarrantyID", _lSCReportMaterialWarrantyID);
                    Connection.ExecuteStatement(oSQLStatement, SQLStatement.StatementType.stUpdate);
                    _SaveRet = _lSCReportMaterialWarrantyID;
                }

                Connection.CommitTrans("CoSCReportMaterialWarranty_Save", ref bTransOpen);
                oSQLStatement = null;
            }
            finally
            {
                // If bTransOpen is still true when the try block is left, an insert's ID goes back
                // to 0 so a later Save inserts again, and the transaction is rolled back. With no
                // catch here, the exception still reaches the caller.
                if (bTransOpen == true)
                {
                    if ((bInsert == true)) { _lSCReportMaterialWarrantyID = 0; }
                    Connection.RollbackTrans("CoSCReportMaterialWarranty_Save", bTransOpen);
                }
            }

            return _SaveRet;
        }
    }
}
