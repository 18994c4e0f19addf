/*
 * Holds one meter type record and reads, writes and deletes it through the MT_MeterTypes stored
 * procedures. Load fills the fields either from MT_MeterTypes_Load or from the current row of a
 * result set passed in by a list loader, and it closes only what it opened. Save chooses insert or
 * update by whether ID is still Basic.IDNull and stores the key returned on insert. A static
 * helper looks up a type's ID by its name with a parameterized SQL query.
 */
using System;
using DG.DB;
using DG.Utils;
using DG.Exceptions;
using DG.Resources;
using DG.DB.Utils;

namespace DG.EA.BL
{
    /// <summary>
    /// Provides access to individual meter type entries.
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoMTMeterType_NET.CoMTMeterType")]
    public class CoMTMeterType : ICoCollectable
    {
        private const string ME_NAME = "CoMTMeterType";

        /// <summary>
        /// Basic.IDNull means the type is not yet stored; Save inserts for as long as ID holds it.
        /// </summary>
        private int _lID = Basic.IDNull;
        private string _sMeterType = string.Empty;
        private string _sDescription = string.Empty;
        private bool _bIsSystemType;
        private int _lPrecision;   //0-whole number >1-Decimal precision
        private bool _bActive = true;
        private bool _bDeleted = false;

        /// <summary>
        /// Stays Basic.IDNull until Load or the setter assigns a category, and is sent to the
        /// database as it is.
        /// </summary>
        private int _lMeterTypeCategoryID = Basic.IDNull;

        /// <summary>
        /// Standard load
        /// </summary>
        /// <param name="lMeterTypeID"></param>
        /// <param name="oRsIN"></param>
        /// <returns></returns>
        public bool Load(int lMeterTypeID, Results oRsIN)
        {
            Command modCommand = null;
            Results modResults = null;

            // An ID of Basic.IDNull returns false at once, and so does a failed load call. When
            // oRsIN is supplied, this reads only the current row and leaves moving and closing to
            // the caller.
            if (lMeterTypeID == Basic.IDNull)
            {
                return false;
            }

            if (oRsIN != null)
            {
                modResults = oRsIN;
            }
            else
            {
                //standard load method
                modCommand = new Command();
                modCommand.SetProcedure("MT_MeterTypes_Load", 1);
                modCommand.AddInt("@vi_MeterTypeID", lMeterTypeID);
                if (!(Connection.ExecuteCommandWithRs(modCommand, out modResults)))
                {
                    modResults = null;
                    return false;
                }
                modCommand = null;
            }

            // ID is taken from the row, so a result set positioned on another record overwrites
            // the requested ID.
            this.ID = modResults.FieldValueInt("MeterTypeID");
            this.MeterType = modResults.FieldValueString("MeterType");
            this.Description = modResults.FieldValueString("Description");
            this.IsSystemType = modResults.FieldValueBool("IsSystemType");
            this.Precision = modResults.FieldValueInt("Precision");
            this.MeterTypeCategoryID = modResults.FieldValueInt("MeterTypeCategoryID");
            this.Active = modResults.FieldValueBool("Active");

            // Only a result set opened by this method is closed, which keeps a caller's loop over
            // a shared set intact.
            if (oRsIN == null)
            {
                Connection.CloseResults(modResults);
            }
            return true;
        }

        public bool Load(int lMeterTypeID)
        {
            return this.Load(lMeterTypeID, null);
        }

        public int Save()
        {
            Command modCommand = null;
            bool isInsert = false;
            string procName = String.Empty;

            isInsert = (this.ID == Basic.IDNull);

            // Use a Stored Procedure
            if (isInsert)
            {
                procName = "MT_MeterTypes_Insert";
            }
            else
            {
                procName = "MT_MeterTypes_Update";
            }

            modCommand = new Command();
            // The 8 matches the number of parameters added below.
            modCommand.SetProcedure(procName, 8);

            // Always need the table key to make SQL work
            if (isInsert)
            {
                // On insert the key parameter is output-only and starts at Basic.IDNull; the
                // procedure's value is read back after execution.
                modCommand.AddInt("@vi_MeterTypeID", Basic.IDNull, Command.ParameterDirection.dmPOutput);   // insert returns the newly created primary key value as an OUTPUT parameter
            }
            else
            {
                modCommand.AddInt("@vi_MeterTypeID", this.ID);
            }

            modCommand.AddString("@vs_MeterType", this.MeterType, 15);
            modCommand.AddString("@vs_Description", this.Description, 50);
            modCommand.AddBool("@vb_IsSystemType", this.IsSystemType);
            modCommand.AddInt("@vi_Precision", this.Precision);
            modCommand.AddInt("@vi_MeterTypeCategoryID", this.MeterTypeCategoryID);
            modCommand.AddBool("@vb_Active", this.Active);
            modCommand.AddString("@vs_UpdatorID", DG.Environment.Common.AppUserName, 8);

            Connection.ExecuteCommand(modCommand);

            if (isInsert)
            {
                // Example: a new type saved once gets the inserted key here, so a second Save
                // finds a real ID and runs the update procedure instead.
                this.ID = modCommand.ParameterInt("@vi_MeterTypeID");
            }

            modCommand = null;

            return this.ID;
        }

        public bool Delete(int lMeterTypeID)
        {
            bool retVal = false;
            Command modCommand = null;
            string procName = String.Empty;

            if (lMeterTypeID != Basic.IDNull)
            {
                this.ID = lMeterTypeID;
            }

            // Use the stored procedure
            procName = "MT_MeterTypes_Delete";
            modCommand = new Command();
            modCommand.SetProcedure(procName, 2);
            modCommand.AddBool("@vb_Success", false, Command.ParameterDirection.dmPOutput);
            modCommand.AddInt("@vi_MeterTypeID", ID);
            Connection.ExecuteCommand(modCommand);
            retVal = modCommand.ParameterBool("@vb_Success");

            modCommand = null;

            return retVal;
        }

        public bool Delete()
        {
            return this.Delete(Basic.IDNull);
        }

        public string Name
        {
            get
            {
                return this.MeterType;
            }
        }
        public int ID
        {
            get { return _lID; }
            set { _lID = value; }
        }
        public string MeterType
        {
            get { return _sMeterType; }
            set { _sMeterType = value; }
        }
        public string Description
        {
            get { return _sDescription; }
            set { _sDescription = value; }
        }
        public bool IsSystemType
        {
            get { return _bIsSystemType; }
            set { _bIsSystemType = value; }
        }
        public int Precision
        {
            get { return _lPrecision; }
            set { _lPrecision = value; }
        }
        public bool Active
        {
            get { return _bActive; }
            set { _bActive = value; }
        }

        /// <summary>
        /// Example: Precision 0 gives true, and Precision 2 gives false.
        /// </summary>
        public bool IsWholeNumber
        {
            get { return this.Precision == 0; }
        }

        public bool Deleted
        {
            get { return _bDeleted; }
            set { _bDeleted = value; }
        }
        public int MeterTypeCategoryID
        {
            get { return _lMeterTypeCategoryID; }
            set { _lMeterTypeCategoryID = value; }
        }


        #region "Static Utility Methods"

        /// <summary>
        /// Returns the MeterTypeID corresponding to the meter type name passed in.
        /// </summary>
        /// <param name="sMeterType"></param>
        /// <returns></returns>
        public static int GetIdForNumber(string sMeterType)
        {
            // Returns Basic.IDNull when the query does not run; otherwise it returns the
            // MeterTypeID of the current row. The finally block closes the result set on both
            // returns and on exceptions.
            Results rs = null;
            try
            {
                SQLString sqlSearch = new SQLString();        
                // The name is passed as the @MeterType parameter instead of being joined into the
                // SQL text.
                sqlSearch.Append(" SELECT MeterTypeID  FROM MTMeterTypes  WHERE MeterType = [@MeterType]");
                sqlSearch.addString("@MeterType", sMeterType);
                if (Connection.ExecuteSQLStringWithRs(sqlSearch, out rs))
                {
                    return rs.FieldValueID("MeterTypeID");
                }

                return Basic.IDNull;
            }
            finally
            {
                Connection.CloseResults(rs);
            }
        }
        #endregion
    }
}
