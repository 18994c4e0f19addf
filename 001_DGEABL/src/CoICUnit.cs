/*
 * Holds one unit-of-measure record from ICUnits and moves it between the object and the table.
 * Load fills every field in one of three ways: from a row the caller supplies, from a query by ID,
 * or with defaults when neither gives a row. Save checks create or update rights depending on
 * whether ID is zero. Inside a transaction it writes all columns plus audit columns as one insert
 * or update. After an insert Save stores the new counter ID, so a later Save on the same object
 * updates that row. An ID of 0 therefore marks a unit not yet stored.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;

using DG.DB;
using DG.DB.Utils;
using DG.Environment;

namespace DG.EA.BL
{
    [ProgId("CoICUnit_NET.CoICUnit")]
    public class CoICUnit
    {
        private string _strTextID = String.Empty;
        private string _strDescription = String.Empty;
        private string _strUnitType = String.Empty;
        private string _sUnits = String.Empty;
        private string _sRoundUnits = String.Empty;
        private string _sSetNameSingular = String.Empty;
        private string _sSetNamePlural = String.Empty;
        private string _sPieceNameSingular = String.Empty;
        private string _sPieceNamePlural = String.Empty;

        private const String ME_NAME = "CoICUnit";

        /// <summary>
        /// Set only by Load and by Save after an insert; 0 means unsaved, and it is also the value
        /// after a default load.
        /// </summary>
        private int _lngID;
        private bool _blnActive;

        private bool _bUseAreaCalculations;

        private bool _bUseRounding;
        private bool _bRoundDirection;
        private float _dRoundFraction;

        private bool _bUseSetCalculations;
        
        /// <summary>
        /// A supplied row takes precedence. lUMID is used only when rs is null and lUMID is greater
        /// than zero. For example, Load(null, 5) queries ID 5, while Load(rs, 5) ignores the 5.
        /// </summary>
        public void Load(Results rs, int lUMID)
        {
            SQLString sql = null;

            if (rs == null && lUMID > 0)
            {
                sql = new SQLString();
                sql.Append("SELECT * FROM ICUnits WHERE ID = [@ID]");
                sql.addInt("@ID", lUMID);

                // On query failure the results are closed and rs and sql are cleared. That makes
                // the defaults apply below and stops the closing step at the end from running.
                if (!Connection.ExecuteNestedSQLStringWithRs(sql, out rs))
                {
                    Connection.CloseResults(rs);
                    rs = null;
                    sql = null;
                }
            }

            // Defaults: ID 0, active, no area, rounding or set calculations, round fraction 1,
            // RoundDirection true, and set and piece names Copy/Copies and Original/Originals.
            if (rs == null)
            {
                //  No recordset, so initialize to invalid values
                _lngID = 0;

                _strTextID = "";
                _strDescription = "";
                _strUnitType = "";

                _blnActive = true;

                _bUseAreaCalculations = false;
                _sUnits = "";

                _bUseRounding = false;
                _bRoundDirection = true;
                _dRoundFraction = 1;
                _sRoundUnits = "";

                _bUseSetCalculations = false;

                _sSetNameSingular = "Copy";
                _sSetNamePlural = "Copies";
                _sPieceNameSingular = "Original";
                _sPieceNamePlural = "Originals";
            }
            else
            {
                //  We have a valid recordset, so read from it
                _lngID = rs.FieldValueInt("ID");

                _strTextID = rs.NZFieldValueString("TextID");
                _strDescription = rs.NZFieldValueString("Description");
                _strUnitType = rs.NZFieldValueString("Type");

                _blnActive = rs.FieldValueBool("Active");

                _bUseAreaCalculations = rs.FieldValueBool("UseAreaCalculations");
                _sUnits = rs.FieldValueString("Units");

                _bUseRounding = rs.FieldValueBool("UseRounding");
                _bRoundDirection = rs.FieldValueBool("RoundDirection");
                _dRoundFraction = rs.FieldValueSingle("RoundFraction");
                _sRoundUnits = rs.FieldValueString("RoundUnits");

                _bUseSetCalculations = rs.FieldValueBool("UseSetCalculations");

                _sSetNameSingular = rs.FieldValueString("SetNameSingular");
                _sSetNamePlural = rs.FieldValueString("SetNamePlural");
                _sPieceNameSingular = rs.FieldValueString("PieceNameSingular");
                _sPieceNamePlural = rs.FieldValueString("PieceNamePlural");
            }

            // sql is non-null only when this method ran the query itself. So it closes only
            // results it opened and leaves a caller's row set open for the caller.
            if (sql != null)
            {
                Connection.CloseResults(rs);
                rs = null;
                sql = null;
            }
        }

        public void Load(Results rs)
        {
            this.Load(rs, Basic.IDNull);
        }

        public void Load()
        {
            this.Load(null, Basic.IDNull);
        }

        public int ID
        {
            get
            {
                return _lngID;
            }
        }

        public string TextID
        {
            get
            {
                return _strTextID;
            }
            set
            {
                _strTextID = value;
            }
        }

        public string Description
        {
            get
            {
                return _strDescription;
            }
            set
            {
                _strDescription = value;
            }
        }

        public string UnitType
        {
            get
            {
                return _strUnitType;
            }
            set
            {
                _strUnitType = value;
            }
        }


        public bool Active
        {
            get
            {
                return _blnActive;
            }
            set
            {
                _blnActive = value;
            }
        }

        public bool UseAreaCalculations
        {
            get
            {
                return _bUseAreaCalculations;
            }
            set
            {
                _bUseAreaCalculations = value;
            }
        }

        public string Units
        {
            get
            {
                return _sUnits;
            }
            set
            {
                _sUnits = value;
            }
        }

        public bool UseRounding
        {
            get
            {
                return _bUseRounding;
            }
            set
            {
                _bUseRounding = value;
            }
        }

        public bool RoundDirection
        {
            get
            {
                return _bRoundDirection;
            }
            set
            {
                _bRoundDirection = value;
            }
        }

        /// <summary>
        /// Held as a single-precision float in memory and written back with addSingle in Save.
        /// </summary>
        public float RoundFraction
        {
            get
            {
                return _dRoundFraction;
            }
            set
            {
                _dRoundFraction = value;
            }
        }

        public string RoundUnits
        {
            get
            {
                return _sRoundUnits;
            }
            set
            {
                _sRoundUnits = value;
            }
        }

        public bool UseSetCalculations
        {
            get
            {
                return _bUseSetCalculations;
            }
            set
            {
                _bUseSetCalculations = value;
            }
        }

        public string SetNameSingular
        {
            get
            {
                return _sSetNameSingular;
            }
            set
            {
                _sSetNameSingular = value;
            }
        }

        public string SetNamePlural
        {
            get
            {
                return _sSetNamePlural;
            }
            set
            {
                _sSetNamePlural = value;
            }
        }

        public string PieceNameSingular
        {
            get
            {
                return _sPieceNameSingular;
            }
            set
            {
                _sPieceNameSingular = value;
            }
        }

        public string PieceNamePlural
        {
            get
            {
                return _sPieceNamePlural;
            }
            set
            {
                _sPieceNamePlural = value;
            }
        }

        /// <summary>
        /// Chooses insert or update from whether the ID is zero, so a unit loaded from a row always
        /// updates its own row.
        /// </summary>
        public void Save()
        {
            bool blnTransactionSuccess = false;
            int lngNewID;

            try
            {
                // The required right follows the same zero-ID test as the insert/update choice
                // below.
                if (_lngID == 0)
                {
                    //new unit
                    Core.CheckRights("ICUnits", Core.CO_RIGHTS_ENUM.cor_CREATE);
                }
                else
                {
                    //existing unit
                    Core.CheckRights("ICUnits", Core.CO_RIGHTS_ENUM.cor_UPDATE);
                }


                // blnTransactionSuccess is passed by reference to both BeginTrans and CommitTrans
                // and checked in the finally block.
                Connection.BeginTrans("CoICUnit.Save", ref blnTransactionSuccess);

                SQLStatement SQLState = new SQLStatement();
                // One statement object collects the column values for either an insert or an
                // update on ICUnits. The later branch decides which.
                SQLState.Reset("ICUnits");

                SQLState.addString("TextID", _strTextID);
                SQLState.addString("Description", _strDescription);
                SQLState.addString("Type", _strUnitType);

                SQLState.addBool("UseAreaCalculations", _bUseAreaCalculations);
                SQLState.addString("Units", _sUnits);

                SQLState.addBool("UseRounding", _bUseRounding);
                SQLState.addBool("RoundDirection", _bRoundDirection);
                SQLState.addSingle("RoundFraction", _dRoundFraction);
                SQLState.addString("RoundUnits", _sRoundUnits);

                SQLState.addBool("UseSetCalculations", _bUseSetCalculations);

                SQLState.addString("SetNameSingular", _sSetNameSingular);
                SQLState.addString("SetNamePlural", _sSetNamePlural);
                SQLState.addString("PieceNameSingular", _sPieceNameSingular);
                SQLState.addString("PieceNamePlural", _sPieceNamePlural);


                SQLState.addBool("Active", _blnActive);
                // UpdatorID and LastUpdate are written on both insert and update. LastUpdate is
                // set from the database's GETDATE() rather than from a client-side time.
                SQLState.addString("UpdatorID", DG.Environment.Common.AppUserName);
                SQLState.addPreparedString("LastUpdate", "GETDATE()");

                if (_lngID == 0)
                {
                    // The new ID is taken from the counter inside the same transaction as the
                    // insert.
                    lngNewID = Core.GetCounter("ICUnits", "ID");

                    SQLState.addInt("ID", lngNewID);

                    // Creator fields are added only on insert, so an update leaves the stored
                    // creator and create date unchanged.
                    SQLState.addString("CreatorID", DG.Environment.Common.AppUserName);
                    SQLState.addPreparedString("CreateDate", "GETDATE()");

                    Connection.ExecuteStatement(SQLState, SQLStatement.StatementType.stInsert, false);

                    // The object's ID changes only after the insert statement has run. If
                    // ExecuteStatement throws, the object keeps ID 0, and the next Save inserts
                    // again with a fresh counter value.
                    _lngID = lngNewID;
                }
                else
                {
                    // The update rewrites every listed column of the row whose ID matches this
                    // object's.
                    SQLState.Where.Append("ID = [@ID]");
                    SQLState.Where.addInt("@ID", _lngID);

                    Connection.ExecuteStatement(SQLState, SQLStatement.StatementType.stUpdate, false);
                }

                SQLState = null;

                Connection.CommitTrans("CoICUnit.Save", ref blnTransactionSuccess);
            }
            finally
            {
                if (blnTransactionSuccess)
                    Connection.RollbackTrans("CoICUnit.Save", blnTransactionSuccess);
            }

        }
    }
}
