/*
 * Holds one coverage exception row for an item under a model, with display text beside each ID;
 * IsAllowed starts true and IsCovered starts false.
 */
using DG.DB;
using DG.DB.Utils;

namespace DG.EA.BL
{
	public class CoSCBillingCoverageItemExceptions
	{
		public int ModelID 					{ get; set; }
		public string Model 				{ get; set; } = string.Empty;
		public int ItemID 					{ get; set; }
		public string Item 					{ get; set; } = string.Empty;
		public string ItemDescription 		{ get; set; } = string.Empty;
		public int ItemServiceCodeID 		{ get; set; }
		public string ItemServiceCode 		{ get; set; } = string.Empty;
		public bool IsCovered 				{ get; set; }
		public bool IsAllowed 				{ get; set; } = true;
	} // End Class: Coverage Item Exceptions
}
