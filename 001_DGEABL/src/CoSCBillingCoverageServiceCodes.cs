/*
 * Holds one service code with its description and coverage flags; IsAllowed defaults to true and
 * IsCovered to false.
 */
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
	public class CoSCBillingCoverageServiceCodes
	{
		public int ServiceCodeID 	{ get; set; }
		public string ServiceCode 	{ get; set; } = string.Empty;
		public string Description 	{ get; set; } = string.Empty;
		public bool IsCovered 		{ get; set; }
		public bool IsAllowed 		{ get; set; } = true;
	} // End Class: Coverage Service Codes
}
