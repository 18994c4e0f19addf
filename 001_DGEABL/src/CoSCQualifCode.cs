/*
 * Loads, saves and deletes a row of SCQualificationCodes together with two kinds of detail rows:
 * the call types and the models linked to the code. Load reads the header, then LoadDetails fills
 * CallTypeDetails and ModelDetails. LoadAvailableDetails separately fills lists of the call types
 * and models not yet linked. Save writes the header first and then calls SaveDetails inside one
 * transaction, because each detail is saved with the header's key, which an insert has only just
 * assigned. When AllCallTypes or AllModels is set, SaveDetails deletes every stored detail row of
 * that kind instead of saving the in-memory list.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using DG.DB;
using DG.DB.Utils;

using DG.Utils;
using DG.Exceptions;

using DG.Environment;

namespace DG.EA.BL
{
    /// <summary>
    /// Exposes the class to COM under this ProgId.
    /// </summary>
    [ProgId("CoSCQualifCode_NET.CoSCQualifCode")]
    public class CoSCQualifCode
    {
        /// <summary>
        /// Prefix for the transaction names used by Delete and Save.
        /// </summary>
        private const string ME_NAME = "CoSCQualifCode";
        #region Fields

        /// <summary>
        /// Key of the header row. Zero means the code is unsaved, which makes Save insert.
        /// </summary>
        private int _lQualificationCodeID;
        private string _sQualificationCode = string.Empty;
        private string _sDescription = string.Empty;
        private bool _bAllCallTypes;
        private bool _bAllModels;
        private bool _bActive;
        private string _sCreatorID = string.Empty;
        private string _sUpdatorID = string.Empty;
        private DateTime _dtCreateDate = Basic.DateNull;
        private DateTime _dtLastUpdate = Basic.DateNull;

        /// <summary>
        /// Details currently linked to the code. LoadDetails fills them and SaveDetails writes
        /// them.
        /// </summary>
        CoCollection<CoSCQualifCodeModelDT> _ModelDetails;
        CoCollection<CoSCQualifCodeCallTypeDT> _CallTypeDetails;

        /// <summary>
        /// Call types and models not linked yet, filled by LoadAvailableDetails. SaveDetails does
        /// not write these lists.
        /// </summary>
        CoCollection<CoSCQualifCodeModelDT> _AvailableModelDetails;
        CoCollection<CoSCQualifCodeCallTypeDT> _AvailableCallTypeDetails;
        #endregion

        #region Properties

		/// <summary>
		/// Each detail list is created on first access, so the getters never return null. A setter
		/// can replace the list, even with null, and the next get then turns that into a new empty
		/// list.
		/// </summary>
		public CoCollection<CoSCQualifCodeModelDT> ModelDetails
		{
			get 
			{
                if (_ModelDetails == null)
                {
                    _ModelDetails = new CoCollection<CoSCQualifCodeModelDT>();
                }
                return _ModelDetails;
			}
			set { _ModelDetails = (CoCollection<CoSCQualifCodeModelDT>)value; }
        }

		public CoCollection<CoSCQualifCodeCallTypeDT> CallTypeDetails
        {
			get 
			{
                if (_CallTypeDetails == null)
                {
                    _CallTypeDetails = new CoCollection<CoSCQualifCodeCallTypeDT>();
                }
                return _CallTypeDetails;
			}
			set { _CallTypeDetails = (CoCollection<CoSCQualifCodeCallTypeDT>)value; }
        }

		public CoCollection<CoSCQualifCodeModelDT> AvailableModelDetails
		{
			get
			{
                if (_AvailableModelDetails == null)
                {
                    _AvailableModelDetails = new CoCollection<CoSCQualifCodeModelDT>();
                }
                return _AvailableModelDetails;
			}
			set { _AvailableModelDetails = (CoCollection<CoSCQualifCodeModelDT>)value; }
        }

		public CoCollection<CoSCQualifCodeCallTypeDT> AvailableCallTypeDetails
        {
			get 
			{
                if (_AvailableCallTypeDetails == null)
                {
                    _AvailableCallTypeDetails = new CoCollection<CoSCQualifCodeCallTypeDT>();
                }
                return _AvailableCallTypeDetails;
			}
			set { _AvailableCallTypeDetails = (CoCollection<CoSCQualifCodeCallTypeDT>)value; }
        }

        public int QualificationCodeID
        {
            get
            {
                return _lQualificationCodeID;
            }
            set
            {
                _lQualificationCodeID = value;
            }
        }

        public string QualificationCode
        {
            get
            {
                return _sQualificationCode;
            }
            set
            {
                _sQualificationCode = value;
            }
        }

        public string Description
        {
            get
            {
                return _sDescription;
            }
            set
            {
                _sDescription = value;
            }
        }

        public bool AllCallTypes
        {
            get
            {
                return _bAllCallTypes;
            }
            set
            {
                _bAllCallTypes = value;
            }
        }

        public bool AllModels
        {
            get
            {
                return _bAllModels;
            }
            set
            {
                _bAllModels = value;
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

		public int ID
		{
			get
			{
				return QualificationCodeID;
			}
		}
		#endregion

        #region Constructor/Destructor

        public CoSCQualifCode()
        {

        }

        ~CoSCQualifCode()
        {

        }

        private void Dispose()
        {

        }

		#endregion

		#region Methods
		/// <summary>
		/// Walks all four detail lists and calls Delete on each item it visits. When
		/// bDestroyCollect is true, it also removes that item from its list as it goes.
		/// </summary>
		private void DeleteDetails(bool bDestroyCollect)
        {
            CoSCQualifCodeCallTypeDT oCallTypeDetails;
            CoSCQualifCodeModelDT oModelDetails;

            /* Mark All Details as Deactive */
            for (int i = 0; i < CallTypeDetails.Count; i++)
            {
                oCallTypeDetails = CallTypeDetails[i];
                oCallTypeDetails.Delete();
                if (bDestroyCollect)
                {
                    CallTypeDetails.Remove(i);
                }
            }

            for (int i = 0; i < this.AvailableCallTypeDetails.Count; i++)
            {
                oCallTypeDetails = AvailableCallTypeDetails[i];
                oCallTypeDetails.Delete();
                if (bDestroyCollect)
                {
                    AvailableCallTypeDetails.Remove(i);
                }
            }

            for (int i = 0; i < ModelDetails.Count; i++)
            {
                oModelDetails = ModelDetails[i];
                oModelDetails.Delete();
                if (bDestroyCollect)
                {
                    ModelDetails.Remove(i);
                }
            }


            for (int i = 0; i < AvailableModelDetails.Count; i++)
            {
                oModelDetails = AvailableModelDetails[i];
                oModelDetails.Delete();
                if (bDestroyCollect)
                {
                    AvailableModelDetails.Remove(i);
                }
            }
        }

        /// <summary>
        /// Runs DeleteDetails without removing anything from the lists.
        /// </summary>
        private void DeleteDetails()
        {
            DeleteDetails(false);
        }

        /// <summary>
        /// Deletes the header row by key in one transaction, after DeleteDetails has run on the
        /// detail lists. Exceptions propagate; the finally block rolls back if the commit was not
        /// reached.
        /// </summary>
        public void Delete()
        {
            bool bInTransaction = false;
            string sSQL = string.Empty;
            SQLStatement Stmt = new SQLStatement();

            try
            {
                Stmt.Reset("SCQualificationCodes");

                // The WHERE clause is bound to the current key before the transaction starts;
                // nothing is written until ExecuteStatement runs.
                Stmt.Where.Append("QualificationCodeID = [@QualificationCodeID]");
                Stmt.Where.addInt("@QualificationCodeID", _lQualificationCodeID);


                Connection.BeginTrans(ME_NAME + "_Delete", ref bInTransaction);

                DeleteDetails();


                Connection.ExecuteStatement(Stmt, SQLStatement.StatementType.stDelete);

                Connection.CommitTrans(ME_NAME + "_Delete", ref bInTransaction);

                Stmt = null;
            }
            finally
            {
                if (bInTransaction)
                {
                    Connection.RollbackTrans(ME_NAME + "_Delete", bInTransaction);
                }
            }
        }

        /// <summary>
        /// Clears the header fields. Description and all four detail lists keep their contents.
        /// </summary>
        public void InitializeValues()
        {
            _lQualificationCodeID = 0;
            _sQualificationCode = "";
            _bActive = false;
            _bAllModels = false;
            _bAllCallTypes = false;
            _sCreatorID = "";
            _sUpdatorID = "";
            _dtCreateDate = Basic.DateNull;
            _dtLastUpdate = Basic.DateNull;
        }

        /// <summary>
        /// Adds the stored call-type and model details to CallTypeDetails and ModelDetails. The
        /// lists are not cleared first, so each call appends to what they already hold.
        /// </summary>
        private void LoadDetails()
        {
            string sSQL = string.Empty;
            Results oRs = null;
            CoSCQualifCodeModelDT oModelRS = null;
            CoSCQualifCodeCallTypeDT oCallTypeRS = null;

            try
            {
                // The join adds the call type's code, description and category to each detail row
                // for LoadRS.
                sSQL =
                    "SELECT ct.CallType, ct.Description, ct.Category, dt.* FROM SCQualificationCodeCallTypeDetails dt INNER JOIN SCCallTypes ct ON ct.CallTypeID = dt.CallTypeID " +
                    "WHERE QualificationCodeID = " + _lQualificationCodeID.ToString();
                if (Connection.GetResults(sSQL, out oRs))
                {
                    while (oRs.HasMoreRecords())
                    {
                        oCallTypeRS = new CoSCQualifCodeCallTypeDT();
                        // Rows that LoadRS rejects are skipped, and the cursor still advances.
                        if (oCallTypeRS.LoadRS(oRs))
                        {
                            CallTypeDetails.Add(oCallTypeRS);
                        }
                        oCallTypeRS = null;
                        oRs.MoveNext();
                    }
                }
                Connection.CloseResults(oRs);

                // The joins add the model name, description, model category and make to each model
                // detail.
                sSQL = "SELECT md.Model, md.Description, mc.ModelCategory, ma.Make, dt.* FROM SCQualificationCodeModelDetails dt INNER JOIN ICModels md ON dt.ModelID = md.ModelID INNER JOIN ICModelCategories mc on md.ModelCategoryID = mc.ModelCategoryID INNER JOIN ICMakes ma on md.MakeID = ma.MakeID Where QualificationCodeID = " + _lQualificationCodeID.ToString();
                if (Connection.GetResults(sSQL, out oRs))
                {
                    while (oRs.HasMoreRecords())
                    {
                        oModelRS = new CoSCQualifCodeModelDT();
                        if (oModelRS.LoadRS(oRs))
                        {
                            ModelDetails.Add(oModelRS);
                        }
                        oModelRS = null;
                        oRs.MoveNext();
                    }
                }
                Connection.CloseResults(oRs);
            }
            catch (Exception ex)
            {
                // On any failure, both linked lists are emptied so a partly loaded set is not left
                // behind. The exception is then rethrown through ReissuedException.
                CallTypeDetails.Clear();
                ModelDetails.Clear();
                throw DG.Exceptions.Utils.ReissuedException(ex);
            }
        }

        /// <summary>
        /// Fills the available lists with call types and models that have no detail row for this
        /// code. Like LoadDetails, it appends without clearing first.
        /// </summary>
        public void LoadAvailableDetails()
        {
            string sSQL = string.Empty;
            Results oRs = null;
            CoSCQualifCodeModelDT oModelRS = null;
            CoSCQualifCodeCallTypeDT oCallTypeRS = null;

            try
            {
                // DetailID is selected as 0 and QualificationCodeID as this code's key, so each
                // row loads as an unsaved detail that already points at this code.
                sSQL = "SELECT DetailID = 0, QualificationCodeID = " + _lQualificationCodeID.ToString() + ", ct.* FROM SCCallTypes ct WHERE Ct.CallTypeID Not In (SELECT CallTypeID From SCQualificationCodeCallTypeDetails WHERE QualificationCodeID = " + _lQualificationCodeID.ToString() + ")";
                if (Connection.GetResults(sSQL, out oRs))
                {
                    while (oRs.HasMoreRecords())
                    {
                        oCallTypeRS = new CoSCQualifCodeCallTypeDT();
                        if (oCallTypeRS.LoadRS(oRs))
                        {
                            AvailableCallTypeDetails.Add(oCallTypeRS);
                        }
                        oCallTypeRS = null;
                        oRs.MoveNext();
                    }
                }
                Connection.CloseResults(oRs);

                // Models follow the same pattern: the NOT IN subquery leaves out models already
                // linked, and the joins supply the category and make.
                sSQL = "SELECT DetailID = 0, QualificationCodeID = " + _lQualificationCodeID.ToString() + ", md.ModelID, md.Model , md.Description, mc.ModelCategory, ma.Make FROM ICModels md INNER JOIN ICModelCategories mc on md.ModelCategoryID = mc.ModelCategoryID INNER JOIN ICMakes ma on md.MakeID = ma.MakeID WHERE md.ModelID Not In (SELECT ModelID From SCQualificationCodeModelDetails WHERE QualificationCodeID = " + _lQualificationCodeID.ToString() + ")";
                if (Connection.GetResults(sSQL, out oRs))
                {
                    while (oRs.HasMoreRecords())
                    {
                        oModelRS = new CoSCQualifCodeModelDT();
                        if (oModelRS.LoadRS(oRs))
                        {
                            AvailableModelDetails.Add(oModelRS);
                        }
                        oModelRS = null;
                        oRs.MoveNext();
                    }
                }
                Connection.CloseResults(oRs);
            }
            catch (Exception ex)
            {
                // A failure empties both available lists before the exception is rethrown.
                AvailableCallTypeDetails.Clear();
                AvailableModelDetails.Clear();
                throw DG.Exceptions.Utils.ReissuedException(ex);
            }
        }

        /// <summary>
        /// Loads the header with key lID and then its linked details. A key of 0 or below, or a
        /// failed query, resets the header fields through InitializeValues and returns false.
        /// </summary>
        public bool Load(int lID)
        {
            bool bValue = false;
            string sSQL = string.Empty;
            Results oRs = null;

            bValue = false;

			if (lID <= 0)
			{
				InitializeValues();
				return false;
			}

            sSQL = "SELECT * FROM SCQualificationCodes WHERE QualificationCodeID = " + lID.ToString();
            if (Connection.GetResults(sSQL, out oRs))
            {
                bValue = true;

                _lQualificationCodeID = oRs.FieldValueInt("QualificationCodeID");
                _sQualificationCode = oRs.FieldValueString("QualificationCode");
                _sDescription = oRs.FieldValueString("Description");
                _bAllModels = oRs.FieldValueBool("AllModels");
                _bAllCallTypes = oRs.FieldValueBool("AllCallTypes");
                _bActive = oRs.FieldValueBool("Active");
                _sCreatorID = oRs.FieldValueString("CreatorID");
                _sUpdatorID = oRs.FieldValueString("UpdatorID");
                _dtCreateDate = oRs.FieldValueDateTime("CreateDate");
                _dtLastUpdate = oRs.FieldValueDateTime("LastUpdate");

                // LoadDetails runs while the header's result set is still open; that result set is
                // closed below on both paths.
                LoadDetails();
            }
            else
            {
                InitializeValues();
            }

            Connection.CloseResults(oRs);

            return bValue;
        }

        /// <summary>
        /// Runs inside Save's transaction, after the header has its key.
        /// </summary>
        private void SaveDetails()
        {
            CoSCQualifCodeCallTypeDT oCallTypeDet;
            CoSCQualifCodeModelDT oModelDet;
            SQLStatement oSQLSt = null;

            // With AllCallTypes set, every stored call-type detail of this code is deleted in one
            // statement and CallTypeDetails is not written. The in-memory list itself is left
            // unchanged.
            if (AllCallTypes == true)
            {
                oSQLSt = new SQLStatement();
                oSQLSt.Reset("SCQualificationCodeCallTypeDetails");

                oSQLSt.Where.Append("QualificationCodeID = [@QualificationCodeID]");
                oSQLSt.Where.addInt("@QualificationCodeID", QualificationCodeID);

                Connection.ExecuteStatement(oSQLSt, SQLStatement.StatementType.stDelete);
                oSQLSt = null;
            }
            else
            {
                for (int i = 0; i < CallTypeDetails.Count; i++)
                {
                    oCallTypeDet = CallTypeDetails[i];
                    // Each detail receives the header key, which an insert set in Save just before
                    // this call.
                    oCallTypeDet.Save(_lQualificationCodeID);
                    oCallTypeDet = null;
                }
            }
            // Models follow the same rule under AllModels.
            if (AllModels == true)
            {
                oSQLSt = new SQLStatement();
                oSQLSt.Reset("SCQualificationCodeModelDetails");

                oSQLSt.Where.Append("QualificationCodeID = [@QualificationCodeID]");
                oSQLSt.Where.addInt("@QualificationCodeID", QualificationCodeID);

                Connection.ExecuteStatement(oSQLSt, SQLStatement.StatementType.stDelete);
                oSQLSt = null;
            }
            else
            {
                for (int i = 0; i < ModelDetails.Count; i++)
                {
                    oModelDet = ModelDetails[i];
                    oModelDet.Save(_lQualificationCodeID);
                    oModelDet = null;
                }
            }


        }

        /// <summary>
        /// Writes the header and its details in one transaction and returns the key on success.
        /// Exceptions propagate after the finally block rolls back.
        /// </summary>
        public int Save()
        {
            bool bAddMode = false;
            SQLStatement SQLStmt = new SQLStatement();
            bool bInTransaction = false;

            try
            {
                // The transaction starts before the statement is built, so the header write and
                // SaveDetails share it.
                Connection.BeginTrans(ME_NAME + "_Save", ref bInTransaction);
                SQLStmt.Reset("SCQualificationCodes");

                SQLStmt.addString("QualificationCode", _sQualificationCode);
                SQLStmt.addString("Description", _sDescription);
                SQLStmt.addBool("AllCallTypes", _bAllCallTypes);
                SQLStmt.addBool("AllModels", _bAllModels);
                SQLStmt.addBool("Active", _bActive);

                // The updator and update time are stamped on every save, from the application user
                // and the database's GETDATE() expression.
                SQLStmt.addString("UpdatorID", DG.Environment.Common.AppUserName);
                SQLStmt.addPreparedString("LastUpdate", "GETDATE()");


                if (QualificationCodeID == 0)
                {
                    bAddMode = true;
                    // Creator and create time are written only on insert.
                    SQLStmt.addString("CreatorID", DG.Environment.Common.AppUserName);
                    SQLStmt.addPreparedString("CreateDate", "GETDATE()");
                    // The new key is stored at once, because SaveDetails passes it to each detail.
                    this._lQualificationCodeID = Connection.ExecuteStatement(SQLStmt, SQLStatement.StatementType.stInsert);
                }
                else
                {
                    bAddMode = false;
                    SQLStmt.Where.Append("QualificationCodeID = [@QualificationCodeID]");
                    SQLStmt.Where.addInt("@QualificationCodeID", this.QualificationCodeID);
                    Connection.ExecuteStatement(SQLStmt, SQLStatement.StatementType.stUpdate);
                }

                SQLStmt = null;

                // Details are saved after the header, so an inserted header already has its key.
                SaveDetails();

                Connection.CommitTrans(ME_NAME + "_Save", ref bInTransaction);
            }
            finally
            {
                // bInTransaction is still true only if the commit was not reached. In that case an
                // insert's key is set back to 0, so the next Save inserts again instead of
                // updating a rolled-back row. For example, the insert returns 12 and a detail save
                // throws; the key goes back to 0 and the exception propagates.
                if (bInTransaction)
                {
                    if (bAddMode)
                    {
                        this._lQualificationCodeID = 0;
                    }
                    Connection.RollbackTrans(ME_NAME + "_Save", bInTransaction);
                }
                SQLStmt = null;
            }
            return _lQualificationCodeID;
        }
        #endregion
    }//end of class CoSCQualifCode

}
