/*
 * Holds one line of a report definition group: which report definition it uses and which export
 * format, plus their names for display. The constructor calls ResetValues, which sets the same
 * defaults as the property initializers.
 */
using DG.Utils;
using DG.DB.Utils;

namespace DG.EA.BL {
	public class CoSHReportDefinitionGroupDetails : ICoCollectable {
		#region "Properties"
		public int ReportDefinitionGroupDetailID { get; set; } = Basic.IDNull;

		public int ReportDefinitionGroupID { get; set; } = Basic.IDNull;

		public int ReportDefinitionID { get; set; } = Basic.IDNull;

		public string ReportDefinition { get; set; } = "";

		public string Description { get; set; } = "";

		public int CrystalExportFormatID { get; set; } = Basic.IDNull;

		public string FormatName { get; set; } = "";
		#endregion

		#region "Constructor"
		public CoSHReportDefinitionGroupDetails() {
			ResetValues();
    }
    #endregion

    #region "Methods"
    /// <summary>
    /// Resets every field to IDNull or an empty string, so an instance can be reused as a blank
    /// detail.
    /// </summary>
    public void ResetValues() {
      ReportDefinitionGroupDetailID = Basic.IDNull;
      ReportDefinitionGroupID = Basic.IDNull;
      ReportDefinitionID = Basic.IDNull;
      ReportDefinition = "";
      Description = "";
      CrystalExportFormatID = Basic.IDNull;
      FormatName = "";
    }
    #endregion
  }
}
