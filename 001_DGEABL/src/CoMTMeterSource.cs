/*
 * Holds one meter source record and moves it to and from the database through the MT_MeterSources
 * stored procedures. Load either runs MT_MeterSources_Load for an ID or copies the current row of
 * a result set supplied by a collection loader, and it closes only a result set it opened itself.
 * Save chooses insert or update by whether ID still equals Basic.IDNull, and on insert it writes
 * the new key back into ID. Delete reports success only through the procedure's output flag.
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
    /// Provides access to individual meter source entries
    /// </summary>
    [System.Runtime.InteropServices.ProgId("CoMTMeterSource_NET.CoMTMeterSource")]
    public class CoMTMeterSource : ICoCollectable
    {
        private const string ME_NAME = "CoMTMeterSource";

        /// <summary>The system meter sources (MeterSourceID below 100).</summary>
        public enum ENUM { MTMeterSourceContract = 2 }

        /// <summary>
        /// Basic.IDNull marks an object that has not been stored yet, which makes the next Save an
        /// insert.
        /// </summary>
        private int _lID = Basic.IDNull;
        private string _sSource = string.Empty;
        private string _sDescription = string.Empty;
        private bool _bIsSystemSource;
        /// <summary>
        /// IsSelectable has no setter, so this value changes only through Load; a newly built
        /// source is saved as selectable.
        /// </summary>
        private bool _bIsSelectable = true;
        private bool _bActive = true;
        private bool _bDeleted = false;

        /// <summary>
        /// Returns false without touching the database when the ID is Basic.IDNull or when the load
        /// procedure cannot run. When oRsIN is given, the caller owns its position and lifetime,
        /// and this method only reads the current row.
        /// </summary>
        public bool Load(int lMeterSourceID, Results oRsIN)
        {
            Command modCommand = null;
            Results modResults = null;

            if (lMeterSourceID == Basic.IDNull)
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
                modCommand.SetProcedure("MT_MeterSources_Load", 1);
                modCommand.AddInt("@vi_MeterSourceID", lMeterSourceID);
                if (!(Connection.ExecuteCommandWithRs(modCommand, out modResults)))
                {
                    modResults = null;
                    return false;
                }
                modCommand = null;
            }

            // The ID comes from the row, not from the argument, so with a shared result set the
            // row's own key wins.
            this.ID = modResults.FieldValueInt("MeterSourceID");
            this.Source = modResults.FieldValueString("MeterSource");
            this.Description = modResults.FieldValueString("Description");
            this.IsSystemSource = modResults.FieldValueBool("IsSystemSource");
            _bIsSelectable = modResults.FieldValueBool("IsSelectable");
            this.Active = modResults.FieldValueBool("Active");


            // Closing a caller's result set here would end the caller's loop, so only a set opened
            // above is closed.
            if (oRsIN == null)
            {
                Connection.CloseResults(modResults);
            }
            return true;
        }

        public bool Load(int lMeterSourceID)
        {
            return this.Load(lMeterSourceID, null);
        }

        public int Save()
        {
            Command modCommand = null;
            bool isInsert = false;
            string procName = String.Empty;

            // Example: a freshly constructed source has ID Basic.IDNull and is inserted; after
            // that Save its ID holds the new key, and a second Save runs the update instead.
            isInsert = (this.ID == Basic.IDNull);

            // Use a Stored Procedure
            if (isInsert)
            {
                procName = "MT_MeterSources_Insert";
            }
            else
            {
                procName = "MT_MeterSources_Update";
            }

            modCommand = new Command();
            // The 7 matches the number of parameters added below.
            modCommand.SetProcedure(procName, 7);

            // Always need the table key to make SQL work
            if (isInsert)
            {
                modCommand.AddID("@vi_MeterSourceID", 0, Command.ParameterDirection.dmPOutput);   // insert returns the newly created primary key value as an OUTPUT parameter
            }
            else
            {
                modCommand.AddID("@vi_MeterSourceID", this.ID);
            }

            // The lengths 15, 50 and 8 are the declared sizes of the string parameters.
            modCommand.AddString("@vi_MeterSource", this.Source, 15);
            modCommand.AddString("@vs_Description", this.Description, 50);
            modCommand.AddBool("@vb_IsSystemSource", this.IsSystemSource);
            modCommand.AddBool("@vb_IsSelectable", this.IsSelectable);
            modCommand.AddBool("@vb_Active", this.Active);
            modCommand.AddString("@vs_UpdatorID", DG.Environment.Common.AppUserName, 8);

            Connection.ExecuteCommand(modCommand);

            if (isInsert)
            {
                // Read only after ExecuteCommand has run, because the insert procedure fills this
                // output parameter with the new key.
                this.ID = modCommand.ParameterInt("@vi_MeterSourceID");
            }

            modCommand = null;

            return this.ID;
        }

        public bool Delete(int lMeterSourceID)
        {
            bool retVal = false;
            Command modCommand = null;
            string procName = String.Empty;

            if (lMeterSourceID != Basic.IDNull)
            {
                this.ID = lMeterSourceID;
            }

            // Use the stored procedure
            procName = "MT_MeterSources_Delete";
            modCommand = new Command();
            modCommand.SetProcedure(procName, 2);
            modCommand.AddBool("@vb_Success", false, Command.ParameterDirection.dmPOutput);
            modCommand.AddInt("@vi_MeterSourceID", ID);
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
            get { return this.Source; }
        }
        public int ID
        {
            get { return _lID; }
            set { _lID = value; }
        }
        public string Source
        {
            get { return _sSource; }
            set { _sSource = value; }
        }
        public string Description
        {
            get { return _sDescription; }
            set { _sDescription = value; }
        }
        public bool IsSystemSource
        {
            get { return _bIsSystemSource; }
            set { _bIsSystemSource = value; }
        }
        public bool IsSelectable
        {
            get { return _bIsSelectable; }
        }
        public bool Active
        {
            get { return _bActive; }
            set { _bActive = value; }
        }
        public bool Deleted
        {
            get { return _bDeleted; }
            set { _bDeleted = value; }
        }
    }
}
