/*
 * Holds one report-definition entry of an AR invoice report group: the report definition, its
 * description, an export format, and system and custom-folder flags.
 */
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;
using DG.Utils;

namespace DG.EA.BL
{
    public class CoARInvoiceReportDefinitionGroupDetails : ICoCollectable
    {
        #region Variable Declarations
        public bool IsSystem { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// The constructor calls ResetValues so a new instance starts in the same state as a reset
        /// one.
        /// </summary>
        public CoARInvoiceReportDefinitionGroupDetails()
        {
            ResetValues();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Sets every field back to IDNull, an empty string or false, except UseCustomReportFolder,
        /// which keeps its current value.
        /// </summary>
        public void ResetValues() 
        {
            this.InvoiceReportDefinitionGroupDetailID = Basic.IDNull;
            this.InvoiceID = Basic.IDNull;
            this.ReportDefinitionID = Basic.IDNull;
            this.ReportDefinition = "";
            this.Description = "";
            this.CrystalExportFormatID = Basic.IDNull;
            this.FormatName = "";
            this.IsSystem = false;
        }
        #endregion

        #region Public Properties

        public int InvoiceReportDefinitionGroupDetailID { get; set; }  = Basic.IDNull;
        public int InvoiceID { get; set; }  = Basic.IDNull;
        public int ReportDefinitionID { get; set; }  = Basic.IDNull;
        public string ReportDefinition { get; set; }  = "";
        public string Description { get; set; }  = "";
        public int CrystalExportFormatID { get; set; }  = Basic.IDNull;
        public string FormatName { get; set; }  = "";
        /// <summary>
        /// Starts true and is not changed by ResetValues.
        /// </summary>
        public bool UseCustomReportFolder { get; set; }  = true;

        #endregion
    }
}
